/*
 * Each factory takes an instruction from ChoreInstructionDepot, fills in its fields and returns it
 * for the chore to yield; executing it clears those fields.
 */
using System;

namespace Melvezo
{
    /// yield return Exitable.X(...) in a chore: do X, then end the chore.
    public static class Exitable
    {
        public static ChoreInstruction Action(Action action)
        {
            var i = ChoreInstructionDepot.ExitableAction;
            i.Action = action;
            return i;
        }

        public static ChoreInstruction Cleanup(EntityBase entity)
        {
            var i = ChoreInstructionDepot.ExitableCleanupEntity;
            i.Entity = entity;
            return i;
        }

        public static ChoreInstruction Dispatch(MessageBase msg, object filter = null)
        {
            var i = ChoreInstructionDepot.ExitableDispatch;
            i.Message = msg;
            i.Filter = filter;
            return i;
        }

        public static ChoreInstruction DispatchTo(object receiver, MessageBase msg, object filter = null)
        {
            // Same instruction as Dispatch; a set Receiver makes execution call DispatchTo rather
            // than Cord.Dispatch.
            var i = ChoreInstructionDepot.ExitableDispatch;
            i.Receiver = receiver;
            i.Message = msg;
            i.Filter = filter;
            return i;
        }
    }
}
