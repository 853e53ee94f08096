/*
 * Static framework mode flags. Calls to the two detect methods compile only where their ENV
 * symbols are defined, so otherwise the flags stay false.
 */
using System.Diagnostics;

namespace Melvezo
{
  public class FrameworkOption
  {
    public static bool DebugMode { get; private set; }
    public static bool PoolingOffMode { get; private set; }
    public static bool CordAwareDispatch = false;

    [Conditional(ENV.DEBUG)]
    static void DetectDebugMode()
    {
      DebugMode = true;
    }



    [Conditional(ENV.POOLING_OFF)]
    static void DetectPoolingOffMode()
    {
      PoolingOffMode = true;
    }
  }
}
