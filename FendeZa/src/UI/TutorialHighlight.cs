/*
 * UI areas that a tutorial step can highlight; None highlights nothing.
 */
namespace FendeZa.UI;

public enum TutorialHighlight
{
    None,
    NavTab,
    BriefingPanel,
    MailRow,
    MapViewport,
    TimeControls,
    StatsBar,
    QuickSave,
    BuildPalette,
    FloorTabs,
    DetailPanel
}
