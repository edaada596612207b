using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace FendeZa.UI;

public sealed partial class GameUi
{
    /// <summary>设置卡片布局。</summary>
    private readonly partial record struct SettingsLayout(
        Rectangle SaveRect,
        Rectangle LoadRect,
        int SpeedLabelY,
        Rectangle Speed1Rect,
        Rectangle Speed2Rect,
        Rectangle Speed3Rect,
        Rectangle LaborRect,
        Rectangle ScreenFxRect,
        Rectangle CognitiveFxRect,
        Rectangle MapLegendRect,
        Rectangle HighContrastRect,
        Rectangle ColorblindPatternsRect,
        Rectangle CustomAlertsRect,
        Rectangle AddAlertPresetRect,
        Rectangle CycleAlertRuleRect,
        Rectangle ToggleAlertRuleRect,
        int AccessibilityPreviewY,
        Rectangle RestartTutorialRect,
        Rectangle RestartMtfTutorialRect,
        Rectangle RestartEthicsTutorialRect,
        Rectangle UiScaleRect,
        Rectangle MasterVolumeRect,
        Rectangle AmbientVolumeRect,
        Rectangle Scp096SilenceRect,
        Rectangle MemeticAudioSafeRect,
        Rectangle ZoneAmbientRect,
        Rectangle GateDoorSfxRect,
        Rectangle AlertPriorityMixRect,
        int HintsPanelY,
        int ContentBottom);

    /// <summary>单条建造候选。</summary>
    private readonly record struct BuildItem(
        string Id,
        string Name,
        int Cost,
        bool IsCorridor,
        string UnlockTechId,
        string Subtitle = null,
        bool Highlight = false,
        string DisabledReason = null);
}
