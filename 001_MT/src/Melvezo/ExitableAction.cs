/*
 * Runs the stored action, clearing the field before the call; null does nothing.
 */
using System;

namespace Melvezo
{
    public class ExitableAction : ExitableInstrution
    {
        public Action Action;

        protected override void OnExecute()
        {
            var action = Action; Action = null;
            if (action != null) action();
        }
    }
}
