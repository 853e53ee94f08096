using System.Collections;

namespace Melvezo
{
    /// Ends the current routine and goes on with Enumerator in its place.
    public class ExitAndContinueInstrution : ChoreInstruction
    {
        public IEnumerator Enumerator;
        public ExitAndContinueInstrution() : base(ChoreInstructionType.ExitAndContinue) { }
    }
}
