/*
 * Bundles one frame's game state, settings, UI components, caches and screen geometry into one
 * object that RenderPipeline.DrawPlayingPhase reads while drawing. Every property is required and
 * init-only, so a context is fully populated when created and cannot change while the map and UI
 * passes use it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.Core.Simulation;
using FendeZa.Input;
using FendeZa.Modding;
using FendeZa.Settings;
using FendeZa.UI;

namespace FendeZa.Rendering;

/// <summary>
/// All data needed to draw the playing phase, passed to RenderPipeline for execution.
/// </summary>
public sealed class PlayingDrawContext
{
    public required GameWorld World { get; init; }
    public required BuildController BuildController { get; init; }
    public required ModLoader ModLoader { get; init; }
    public required MapRenderer MapRenderer { get; init; }
    public required MapLabelCollector MapLabels { get; init; }
    public required ModTextureCache ModTextures { get; init; }
    public required MarkerTextureCache MarkerTextures { get; init; }
    public required VisualSettings VisualSettings { get; init; }
    public required GameSettings GameSettings { get; init; }
    public required GameUi Ui { get; init; }
    public required FontSet Fonts { get; init; }
    public required ScreenEffects ScreenEffects { get; init; }
    public required MapInteractionController MapInteraction { get; init; }
    public required TutorialOverlay Tutorial { get; init; }
    public required ConfirmDialog ReturnMenuConfirm { get; init; }
    public required CassieQuickPadOverlay CassieQuickPad { get; init; }
    public required UiHitTest QuickPadHit { get; init; }
    public required Texture2D Pixel { get; init; }
    /// <summary>
    /// Maps map space into the map viewport's local space. The pipeline adds a translation by
    /// MapViewport's origin only when drawing straight to the backbuffer. It uses this matrix alone
    /// when drawing into a viewport-sized render target.
    /// </summary>
    public required Matrix MapTransform { get; init; }
    public required Rectangle MapViewport { get; init; }
    public required int ScreenWidth { get; init; }
    public required int ScreenHeight { get; init; }
    public required Point MousePosition { get; init; }
    public required BuildPreview Preview { get; init; }
    public required IReadOnlyCollection<Guid> StaffSelection { get; init; }
    public required int BrushGridX { get; init; }
    public required int BrushGridY { get; init; }
    public required Func<int, int, SidebarLayout> CreateMobileTutorialLayout { get; init; }
    public required bool CassieQuickPadOpen { get; init; }
}
