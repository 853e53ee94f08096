/*
 * How a dialog was confirmed; the costume buy dialog's OK button reports Ok.
 */
namespace MT
{
    public enum DialogConfirmType
    {
        None,
        Ok,
        Other,
    }
}
