/*
 * Kind of a ChoreInstruction: a wait, an exit, or an exitable action.
 */
namespace Melvezo
{
    public enum ChoreInstructionType
    {
        WaitForUpdate,
        WaitForFixedUpdate,
        WaitForOnDisplaying,
        WaitForSeconds,
        Exit,
        ExitAndContinue,
        Exitable,
    }
}
