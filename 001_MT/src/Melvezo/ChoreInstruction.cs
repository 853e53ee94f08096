/*
 * Defines the instruction objects a routine yields to tell DoStepExecute how to wait or exit, and
 * a depot that hands out instances of them. Instructions without data are single static objects
 * shared by every depot. Instructions that carry data, such as a wait time, a continuation or an
 * exitable action, exist once per depot. Each depot is reached through Cord.Current, and every
 * access returns the same object.
 */
using System;
using JetBrains.Annotations;

namespace Melvezo
{
    public class ChoreInstruction
    {
        /// <summary>
        /// DoStepExecute switches on this tag and casts to the matching subclass. For example, the
        /// WaitForSeconds tag is cast to WaitForSecondsInstruction.
        /// </summary>
        public readonly ChoreInstructionType Type;
        public ChoreInstruction(ChoreInstructionType type) { Type = type; }
    }

    public class WaitForSecondsInstruction : ChoreInstruction
    {
        /// <summary>
        /// Seconds to wait. This is added to TimeEx.Time when a chore yields the instruction.
        /// </summary>
        public float Time;
        public WaitForSecondsInstruction() : base(ChoreInstructionType.WaitForSeconds) { }
    }

    public class ChoreInstructionDepot
    {
        internal static ChoreInstruction WaitForUpdate = new ChoreInstruction(ChoreInstructionType.WaitForUpdate);
        internal static ChoreInstruction WaitForFixedUpdate = new ChoreInstruction(ChoreInstructionType.WaitForFixedUpdate);
        internal static ChoreInstruction WaitForOnDisplaying = new ChoreInstruction(ChoreInstructionType.WaitForOnDisplaying);
        internal static ChoreInstruction Exit = new ChoreInstruction(ChoreInstructionType.Exit);

        private WaitForSecondsInstruction waitForSecond = new WaitForSecondsInstruction();
        private ExitAndContinueInstrution exitAndContinue = new ExitAndContinueInstrution();
        private ExitableAction exitableAction = new ExitableAction();
        private ExitableDispatch exitableDispatch = new ExitableDispatch();
        private ExitableCleanupEntity exitableCleanupEntity = new ExitableCleanupEntity();
        private ExitableSwitchTo exitableSwitchTo = new ExitableSwitchTo();
        /// <summary>
        /// Holds the value stored by ChoreReturnEnumerator, which is read back through
        /// ChoreReturn.Result.
        /// </summary>
        private ValueDepot choreReturnDepot = new ValueDepot();

        /// <summary>
        /// Each accessor looks up the depot of Cord.Current, so the instance returned depends on
        /// which Cord is current at the time of the call.
        /// </summary>
        internal static WaitForSecondsInstruction WaitForSeconds { get { return Cord.Current.GetChoreInstuctionDepot().waitForSecond; } }
        internal static ExitAndContinueInstrution ExitAndContinue { get { return Cord.Current.GetChoreInstuctionDepot().exitAndContinue; } }
        internal static ExitableAction ExitableAction { get { return Cord.Current.GetChoreInstuctionDepot().exitableAction; } }
        internal static ExitableDispatch ExitableDispatch { get { return Cord.Current.GetChoreInstuctionDepot().exitableDispatch; } }
        internal static ExitableCleanupEntity ExitableCleanupEntity { get { return Cord.Current.GetChoreInstuctionDepot().exitableCleanupEntity; } }
        internal static ExitableSwitchTo ExitableSwitchTo { get { return Cord.Current.GetChoreInstuctionDepot().exitableSwitchTo; } }
        internal static ValueDepot ChoreReturnDepot { get { return Cord.Current.GetChoreInstuctionDepot().choreReturnDepot; } }

        public ExitableDispatch GetExitableDispatch() { return exitableDispatch; }
    }
}
