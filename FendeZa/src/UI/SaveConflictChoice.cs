/*
 * User's choice when local and remote saves conflict; None means undecided.
 */
namespace FendeZa.UI;

public enum SaveConflictChoice
{
    None,
    UseLocal,
    UseRemote,
    SaveAsNew
}
