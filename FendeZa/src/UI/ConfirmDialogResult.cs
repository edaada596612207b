/*
 * Dialog outcome, where None means the user has not chosen yet.
 */
namespace FendeZa.UI;

public enum ConfirmDialogResult
{
    None,
    Confirmed,
    Cancelled
}
