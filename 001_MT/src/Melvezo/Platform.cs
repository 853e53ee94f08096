/*
 * Looks up a Platform_<name> class in the script assembly and invokes its public static Initialize
 * method. The public entry always passes "Android", and a missing class is skipped silently.
 */
using System.Reflection;

namespace Melvezo
{
  public class Platform
  {
    public static void Initialize()
    {
      Initialize("Android");
    }



    static void Initialize(string platformName)
    {
      var platformClassName = "Platform_" + platformName;
      var type = UnityAssembly.Script.GetType(platformClassName, false);
      if (type == null)
        return;

      // Framework
      var m = type.GetMethod(MethodName.Initialize, BindingFlags.Static | BindingFlags.Public);
      m.Invoke(null, Reflection.ZERO_PARAMS_ARRAY);
    }
  }
}
