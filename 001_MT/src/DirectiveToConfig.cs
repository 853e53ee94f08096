using System;
using Melvezo;

/// <summary>
/// 실행 인수의 "Key=Value" 지시를 설정 변수로 옮긴다.
/// 설정 에셋보다 먼저 불리므로 (에셋은 덮어쓰지 않는다) 인수로 준 값이 우선한다.
/// </summary>
public static class DirectiveToConfig
{
  public static void Apply()
  {
    ConfigVariables config = GameSystem.Config;
    string[] args = Environment.GetCommandLineArgs();
    for (int i = 1; i < args.Length; ++i) {
      string arg = args[i];
      int slicePos = arg.IndexOf('=');
      if (slicePos <= 0 || arg[0] == '-') {
        continue;
      }
      string key = arg.Substring(0, slicePos).Trim();
      string value = arg.Substring(slicePos + 1).Trim();
      if (!key.IsNullOrEmpty()) {
        config[key] = value;
      }
    }
  }
}
