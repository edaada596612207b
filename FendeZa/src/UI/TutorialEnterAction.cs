/*
 * Follow-up action when a tutorial step is entered; None does nothing.
 */
namespace FendeZa.UI;

public enum TutorialEnterAction
{
    None,
    OpenBriefing,
    OpenBuildWithCorridor
}
