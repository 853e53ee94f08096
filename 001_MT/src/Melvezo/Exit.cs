using System.Collections;

namespace Melvezo
{
    /// yield return Exit.X(...) in a chore: do X, then end the chore.
    public static class Exit
    {
        public static ChoreInstruction Reply(RequestBase req)
        {
            var i = ChoreInstructionDepot.ExitableAction;
            i.Action = () => req.Reply();
            return i;
        }

        public static ChoreInstruction ReplyResult(SuccessRequestBase req, bool success)
        {
            var i = ChoreInstructionDepot.ExitableAction;
            i.Action = () => req.ReplyResult(success);
            return i;
        }

        public static ChoreInstruction SwitchTo<TState>(FSM<TState> fsm, TState state, bool recurrentable = false) where TState : struct
        {
            var i = ChoreInstructionDepot.ExitableSwitchTo;
            i.Switch = () => fsm.SwitchTo(state, recurrentable);
            return i;
        }

        public static ChoreInstruction AndContinue(IEnumerator routine)
        {
            var i = ChoreInstructionDepot.ExitAndContinue;
            i.Enumerator = routine;
            return i;
        }

        /// Ends the whole chore, every nested routine with it.
        public static ChoreInstruction AllChoreChain()
        {
            return ChoreInstructionDepot.Exit;
        }
    }
}
