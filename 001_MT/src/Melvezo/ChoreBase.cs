/*
 * Base for chores written as subclasses. Start is the resettable factory, and End runs after every
 * finish or cancel.
 */
using System;
using System.Collections;
using JetBrains.Annotations;

namespace Melvezo
{
    public abstract class ChoreBase : Chore
    {
        public abstract IEnumerator Start();

        protected ChoreBase() : base((Func<IEnumerator>)null)
        {
            // SetFactory calls Start immediately, before the derived constructor body has run.
            SetFactory(Start);
            // End is hooked to OnFinished, so it runs after every finish or cancel.
            OnFinished += End;
        }

        public virtual void End(Chore chore)
        {
        }
    }
}
