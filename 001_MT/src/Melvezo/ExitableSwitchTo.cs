/*
 * Calls the stored state switch, clearing it before the call; null does nothing.
 */
using System;

namespace Melvezo
{
    public class ExitableSwitchTo : ExitableInstrution
    {
        public Action Switch;

        protected override void OnExecute()
        {
            var sw = Switch; Switch = null;
            if (sw != null) sw();
        }
    }
}
