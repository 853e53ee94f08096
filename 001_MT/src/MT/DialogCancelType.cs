/*
 * How a dialog was cancelled; the costume buy dialog's close button reports Cancel.
 */
namespace MT
{
    public enum DialogCancelType
    {
        None,
        Cancel,
        Close,
        Background,
    }
}
