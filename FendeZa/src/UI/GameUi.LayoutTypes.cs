using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.Core.Build;
using FendeZa.Core.Simulation;

namespace FendeZa.UI;

public sealed partial class GameUi
{
    /// <summary>
    /// Shared state with scissor testing on, for batches that must clip to a ScissorRectangle; one
    /// static instance avoids building a new state object each frame.
    /// </summary>
    private static readonly RasterizerState ScissorRasterizer = new()
    {
        ScissorTestEnable = true,
    };

    /// <summary>
    /// Collects a coloured line for later drawing; null or empty text is dropped, so callers can
    /// pass optional strings without checking them first.
    /// </summary>
    static void AddTextLine(string? text, Color color, ref TextListBuilder builder)
    {
        if (string.IsNullOrEmpty(text))
        {
            return;
        }

        builder.list.Add((text, color));
    }

    /// <summary>
    /// The selection is matched by Id, so it still holds when the case list is rebuilt with new
    /// objects.
    /// </summary>
    bool IsSelectedEthicsCase(EthicsCase c) => c.Id == _selectedEthicsCaseId;

    /// <summary>
    /// Draws one row 14 px inside the body's left edge and advances context.y so the caller can
    /// stack rows; null or empty labels draw nothing and leave y unchanged.
    /// </summary>
    static void DrawTinyLine(string? label, Color color, ref TinyLineContext context)
    {
        if (string.IsNullOrEmpty(label))
        {
            return;
        }

        // Tiny is preferred and Primary is the fallback, so a missing Tiny font still renders text
        // at the primary size.
        SpriteFontBase? font = context.fonts.Tiny ?? context.fonts.Primary;
        if (font != null)
        {
            font.DrawText(context.sb, label, new Vector2(context.body.X + 14, context.y), color);
        }

        // Advances by the line height even when no font is available, so the following rows keep
        // their positions when nothing is drawn.
        context.y += UiText.LineHeight(context.fonts.Tiny ?? context.fonts.Primary, 16);
    }

    /// <summary>
    /// The list AddTextLine appends its coloured lines to.
    /// </summary>
    private struct TextListBuilder
    {
        public List<(string Text, Color Color)> list;
    }

    /// <summary>
    /// What DrawTinyLine draws with: the batch, the fonts, the body whose left edge it indents
    /// from, and the running y it advances.
    /// </summary>
    private struct TinyLineContext
    {
        public SpriteBatch sb;
        public FontSet fonts;
        public Rectangle body;
        public int y;
    }

    /// <summary>
    /// Order here is the on-screen button order. The Unassigned entry acts as the eraser, so
    /// painting with it clears the zone assignment.
    /// </summary>
    private static readonly (SiteZone Zone, string Label)[] ZonePaintOptions =
    {
        (SiteZone.Administrative, "行政"),
        (SiteZone.LightContainment, "LCZ"),
        (SiteZone.HeavyContainment, "HCZ"),
        (SiteZone.Support, "后勤"),
        (SiteZone.Entrance, "入口"),
        (SiteZone.Unassigned, "清除"),
    };

    /// <summary>
    /// Full tab list in display order; adding a DepartmentTab value does not show it until it is
    /// added here.
    /// </summary>
    private static readonly (DepartmentTab Tab, string Label)[] NavItems =
    {
        (DepartmentTab.Briefing, "简报"),
        (DepartmentTab.Finance, "财政"),
        (DepartmentTab.Ethics, "伦理"),
        (DepartmentTab.Build, "建造"),
        (DepartmentTab.Personnel, "人事"),
        (DepartmentTab.Research, "科研"),
        (DepartmentTab.Containment, "收容"),
        (DepartmentTab.Cassie, "CASSIE"),
        (DepartmentTab.Settings, "设置"),
        (DepartmentTab.Mods, "模组"),
    };

    /// <summary>
    /// Same as NavItems without Briefing; the two lists must keep matching labels for the tabs they
    /// share.
    /// </summary>
    private static readonly (DepartmentTab Tab, string Label)[] DesktopNavItems =
    {
        (DepartmentTab.Finance, "财政"),
        (DepartmentTab.Ethics, "伦理"),
        (DepartmentTab.Build, "建造"),
        (DepartmentTab.Personnel, "人事"),
        (DepartmentTab.Research, "科研"),
        (DepartmentTab.Containment, "收容"),
        (DepartmentTab.Cassie, "CASSIE"),
        (DepartmentTab.Settings, "设置"),
        (DepartmentTab.Mods, "模组"),
    };

    /// <summary>
    /// Categories are plain strings, so they must match the category names used by the build
    /// catalogue exactly or a tab will list nothing.
    /// </summary>
    private static readonly string[] BuildCategories =
    {
        "走廊",
        "地表设施",
        "垂直交通",
        "行政办公",
        "轻收容区",
        "重收容区",
        "后勤支援",
        "基础设施",
        "生产科研",
        "特遣队",
        "核弹",
    };

    /// <summary>CASSIE 日志页的事件筛选器。</summary>
    private static readonly string[] CassieHistoryFilters =
    {
        "全部",
        "封锁",
        "隔离",
        "MTF",
        "电力",
        "协议",
        "欺骗",
    };

    /// <summary>伦理页命中矩形。</summary>
    private sealed class EthicsLayout
    {
        /// <summary>
        /// These rectangles are filled while the page is drawn and read when a click is handled, so
        /// hit tests match the last drawn frame.
        /// </summary>
        public List<(Rectangle Rect, Guid MemberId)> LeaveOrderRects { get; } = new();
        /// <summary>
        /// Fixed at construction because the rows below are laid out from this offset.
        /// </summary>
        public int StartY { get; init; }
        public List<(Rectangle Rect, string CaseId)> CaseSelectRects { get; } = new();
        public Rectangle RequestDClassRect { get; set; }
        /// <summary>
        /// Nullable entries are null when that control was not drawn this frame, and a click must
        /// not match them.
        /// </summary>
        public Rectangle? ToggleDClassRect { get; set; }
        public Rectangle? ToggleVolunteerRect { get; set; }
        public List<(Rectangle Rect, string CaseId, EthicsHearingStatement Statement)> StatementRects { get; } = new();
        public List<(Rectangle Rect, string CaseId, EthicsResolution Resolution)> ResolutionRects { get; } = new();
        public Rectangle? AdvisorRequestRect { get; set; }
        public Rectangle? ResearchVetoRect { get; set; }
        public Rectangle? HrConfirmRect { get; set; }
        public Rectangle? CiBackgroundRect { get; set; }
        public Rectangle? CiCommRect { get; set; }
        public Rectangle? CiInterrogationRect { get; set; }
        public Rectangle? CiPoisonInvestigateRect { get; set; }
        public List<(Rectangle Rect, Guid MemberId)> CiAccuseRects { get; } = new();
    }

    /// <summary>财政页命中矩形。</summary>
    private sealed class FinanceLayout
    {
        /// <summary>
        /// The list setters allow a whole list to be swapped when the layout is rebuilt.
        /// </summary>
        public List<(Rectangle Rect, RationLevel Level)> RationRects { get; set; } = new();
        public List<(Rectangle Rect, Scp914OutputTarget Target)> Scp914Rects { get; set; } = new();
        public List<(Rectangle Rect, Scp914Dial Dial)> Scp914DialRects { get; set; } = new();
        public Rectangle Scp914EthicsRect { get; set; }
        public Rectangle Scp914ResearchRect { get; set; }
        public Rectangle Scp914VeryFineO5Rect { get; set; }
        public List<(Rectangle Rect, Scp500Policy Policy)> Scp500Rects { get; set; } = new();
        public List<(Rectangle Rect, Scp294RecipeId Recipe)> Scp294RecipeRects { get; set; } = new();
        public Rectangle Scp294ResearchRect { get; set; }
        public Rectangle Scp294EthicsRect { get; set; }
        public List<(Rectangle Rect, ResearchSponsorshipDepartment Department)> SponsorshipRects { get; set; } = new();
        public Rectangle AirdropRect { get; set; }
        public Rectangle BlackMarketRect { get; set; }
        public Rectangle McdContactRect { get; set; }
        public Rectangle AuditInvestigateRect { get; set; }
        public Rectangle AuditWriteOffRect { get; set; }
        public Rectangle InsuranceSwitchRect { get; set; }
        public Rectangle InsuranceSubmitRect { get; set; }
        public Rectangle AppealSubmitRect { get; set; }
        public Rectangle CollaborationAcceptRect { get; set; }
        public Rectangle CollaborationTerminateRect { get; set; }
        public Rectangle FinanceWaterfallToggleRect { get; set; }
        public Rectangle FinanceWaterfallModeProjectedRect { get; set; }
        public Rectangle FinanceWaterfallModeLastRect { get; set; }
        public Rectangle FinanceWaterfallModeHistoryRect { get; set; }
        public Rectangle FinanceWaterfallHistoryCycleRect { get; set; }
        /// <summary>
        /// The int is the coin count the button stands for, not an index.
        /// </summary>
        public List<(Rectangle Rect, int Coins)> Scp261CoinRects { get; set; } = new();
        public Rectangle Scp261ReviewRect { get; set; }
        public List<(Rectangle Rect, Scp1875SteamSpeed Speed)> Scp1875SteamRects { get; set; } = new();
        /// <summary>
        /// The int is the number of squares the button stands for.
        /// </summary>
        public List<(Rectangle Rect, int Squares)> Scp1875ChessRects { get; set; } = new();
        public Rectangle Scp207ResearchRect { get; set; }
        public Rectangle Scp207EthicsRect { get; set; }
        public Rectangle Scp1875FullSpeedRect { get; set; }
        public List<(Rectangle Rect, Scp135Frequency Frequency)> Scp135FreqRects { get; set; } = new();
        public Rectangle Scp198RescueRect { get; set; }
        public Rectangle Scp1162VaultRect { get; set; }
        public Rectangle Scp109ToggleRect { get; set; }
        public Rectangle Scp398AddGuestRect { get; set; }
        public Rectangle Scp398ClearGuestsRect { get; set; }
        public Rectangle Scp102RescueRect { get; set; }
    }

#if DUPLICATE_COPY // a second declaration of this type; the built one is named in the README
    /// <summary>设置页关键控件矩形。</summary>
    private readonly partial record struct SettingsLayout(
        Rectangle SaveRect, Rectangle LoadRect,
        int SpeedLabelY, Rectangle Speed1Rect, Rectangle Speed2Rect, Rectangle Speed3Rect,
        Rectangle LaborRect, Rectangle ScreenFxRect, Rectangle CognitiveFxRect, Rectangle MapLegendRect, Rectangle HighContrastRect, Rectangle ColorblindPatternsRect, Rectangle CustomAlertsRect, Rectangle AddAlertPresetRect, Rectangle CycleAlertRuleRect, Rectangle ToggleAlertRuleRect, int AccessibilityPreviewY,
        Rectangle RestartTutorialRect, Rectangle RestartMtfTutorialRect, Rectangle RestartEthicsTutorialRect, Rectangle UiScaleRect,
        Rectangle MasterVolumeRect, Rectangle AmbientVolumeRect, Rectangle Scp096SilenceRect,
        Rectangle MemeticAudioSafeRect, Rectangle ZoneAmbientRect, Rectangle GateDoorSfxRect, Rectangle AlertPriorityMixRect, int HintsPanelY, int ContentBottom);
#endif
}
