/*
 * Fixed UI ordering for desktop: each constant is a local order, and DesktopSequence pairs each
 * one with a render layer, going from chrome through panels and foreground overlays to modals. The
 * constants count up from 0 to 17 in the same order as the array, so an entry's index equals its
 * local order.
 */
namespace FendeZa.Rendering;

public static class UiRenderOrder
{
    public const int TopBar = 0;
    public const int PanelChrome = 1;
    public const int LeftTop = 2;
    public const int LeftBottom = 3;
    public const int RightTop = 4;
    public const int RightBottom = 5;
    public const int ResearchSheet = 6;
    public const int Toast = 7;
    public const int CassieOverlay = 8;
    public const int WarheadBanner = 9;
    public const int MapOverlay = 10;
    public const int OutcomeOverlay = 11;
    public const int MailReader = 12;
    public const int MemeticReader = 13;
    public const int MemeticAudioConfirm = 14;
    public const int CognitiveOverlay = 15;
    public const int MonitoringWall = 16;
    public const int InformationControl = 17;

    /// <summary>
    /// 18 entries, each constant exactly once: 2 UiChrome, 5 UiPanels, 5 UiForeground, 6 Modal.
    /// </summary>
    public static readonly (RenderLayer Layer, int LocalOrder)[] DesktopSequence =
    [
        (RenderLayer.UiChrome, TopBar),
        (RenderLayer.UiChrome, PanelChrome),
        (RenderLayer.UiPanels, LeftTop),
        (RenderLayer.UiPanels, LeftBottom),
        (RenderLayer.UiPanels, RightTop),
        (RenderLayer.UiPanels, RightBottom),
        (RenderLayer.UiPanels, ResearchSheet),
        (RenderLayer.UiForeground, Toast),
        (RenderLayer.UiForeground, CassieOverlay),
        (RenderLayer.UiForeground, WarheadBanner),
        (RenderLayer.UiForeground, MapOverlay),
        (RenderLayer.UiForeground, OutcomeOverlay),
        (RenderLayer.Modal, MailReader),
        (RenderLayer.Modal, MemeticReader),
        (RenderLayer.Modal, MemeticAudioConfirm),
        (RenderLayer.Modal, CognitiveOverlay),
        (RenderLayer.Modal, MonitoringWall),
        (RenderLayer.Modal, InformationControl)
    ];
}
