using System.Collections;

namespace Melvezo
{
    /// yield return Exit.X(...) in a chore: do X, then end the chore.
    public static class Exit
    {
        public static ChoreInstruction Reply(RequestBase req)
        {
            return Ending(Exitable.Action(() => req.Reply()));
        }

        public static ChoreInstruction ReplyResult(SuccessRequestBase req, bool success)
        {
            return Ending(Exitable.Action(() => req.ReplyResult(success)));
        }

        public static ChoreInstruction SwitchTo<TState>(FSM<TState> fsm, TState state, bool recurrentable = false) where TState : struct
        {
            var i = ChoreInstructionDepot.ExitableSwitchTo;
            i.Switch = () => fsm.SwitchTo(state, recurrentable);
            return Ending(i);
        }

        public static ChoreInstruction AndContinue(IEnumerator routine)
        {
            var i = ChoreInstructionDepot.ExitAndContinue;
            i.Enumerator = routine;
            return i;
        }

        // The exitable step runs off the chore's stack, then the whole chore ends (once).
        private static ChoreInstruction Ending(ChoreInstruction exitable)
        {
            return AndContinue(ThenExit(exitable));
        }

        private static IEnumerator ThenExit(ChoreInstruction exitable)
        {
            yield return exitable;
            yield return AllChoreChain();
        }

        /// Ends the whole chore, every nested routine with it.
        public static ChoreInstruction AllChoreChain()
        {
            return ChoreInstructionDepot.Exit;
        }
    }
}
