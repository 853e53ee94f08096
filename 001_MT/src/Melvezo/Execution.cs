/*
 * Message types that InitialExecution dispatches through GameSystem for Unity lifecycle events;
 * the pause and focus messages carry Unity's flag.
 */
namespace Melvezo
{
  public class Execution
  {
    public class Awaked : MessageBase
    {}



    public class Started : MessageBase
    {}



    public class Paused : MessageBase
    {
      public bool Pause = false;
    }



    public class Focused : MessageBase
    {
      public bool Focus = false;
    }



    public class Quitting : MessageBase
    {}



    public class EditorQuitting : MessageBase
    {}
  }
}
