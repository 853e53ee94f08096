using Melvezo;

/// <summary>
/// 디버그 메뉴 빌드에서 등록되는 슬랙 연동 모듈. 원격 로그 출력은 SlackLogOutput 이 맡는다.
/// </summary>
public class SlackModule : Module
{
}
