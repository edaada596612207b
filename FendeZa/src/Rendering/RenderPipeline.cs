/*
 * Draws the playing phase each frame in two passes. Map sprites are gathered into one RenderQueue,
 * then UI contributions are gathered into a second queue and flushed in layer order. When GPU
 * lighting is enabled and the effects are available, the map is first drawn into an offscreen
 * scene target and lights are drawn additively into a light target. The two are then combined into
 * the map viewport. Otherwise the map is drawn directly, with the viewport as scissor. The
 * pipeline also acts as the UI's scissor scope, restarting the SpriteBatch with clipping only
 * while the UI pass is open.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.Input;
using FendeZa.Platform;
using FendeZa.UI;

namespace FendeZa.Rendering;

public sealed class RenderPipeline : IRenderScissorScope, IDisposable
{
    /// <summary>
    /// Used only inside WithScissor. The default rasterizer a SpriteBatch otherwise gets has the
    /// scissor test off, so the device's ScissorRectangle would be ignored.
    /// </summary>
    private static readonly RasterizerState ScissorRasterizer = new()
    {
        ScissorTestEnable = true,
    };

    /// <summary>
    /// Map pass rasterizer: no culling, with the scissor test enabled so map sprites stay inside
    /// the map viewport.
    /// </summary>
    private static readonly RasterizerState MapRasterizer = new()
    {
        CullMode = CullMode.None,
        ScissorTestEnable = true,
    };

    /// <summary>
    /// Fallback composite blend: the light texture's colour is multiplied by the scene already in
    /// the backbuffer (result = dest × src), while alpha is taken from the light texture. A light
    /// pixel of (0.5, 0.5, 0.5) over a scene pixel of (1, 0.8, 0.4) gives (0.5, 0.4, 0.2).
    /// </summary>
    private static readonly BlendState MultiplyBlend = new()
    {
        ColorSourceBlend = Blend.DestinationColor,
        ColorDestinationBlend = Blend.Zero,
        AlphaSourceBlend = Blend.One,
        AlphaDestinationBlend = Blend.Zero,
    };

    private readonly GraphicsDevice _device;
    private readonly SpriteBatch _spriteBatch;
    private readonly RenderTargetPool _renderTargets;
    private readonly EffectLibrary _effects;
    private readonly MapLightingSystem _lighting;
    private readonly Texture2D _pixel;
    /// <summary>
    /// Tracks whether the map or UI SpriteBatch is open. The End methods use it to do nothing when
    /// no batch was begun, and WithScissor uses it to decide whether it may restart the batch.
    /// </summary>
    private bool _mapPassActive;
    private bool _uiPassActive;

    /// <summary>
    /// Both queues are reused across frames. The map queue is cleared before each fill, and both
    /// are emptied by Flush.
    /// </summary>
    private readonly RenderQueue _mapQueue = new();
    private readonly RenderQueue _uiQueue = new();

    /// <summary>
    /// The pipeline creates and owns the render target pool, effect library and lighting system.
    /// The device, sprite batch and pixel texture come from the caller and are not disposed here.
    /// </summary>
    public RenderPipeline(GraphicsDevice device, SpriteBatch spriteBatch, Texture2D pixel)
    {
        _device = device;
        _spriteBatch = spriteBatch;
        _pixel = pixel;
        _renderTargets = new RenderTargetPool(device);
        _effects = new EffectLibrary(device);
        _lighting = new MapLightingSystem(pixel);
    }

    public void Initialize()
    {
        _effects.Load();
        _lighting.Initialize(_device);
    }

    public void UpdateLighting(float deltaSeconds, Core.Simulation.GameWorld world, VisualSettings settings)
    {
        _lighting.Update(deltaSeconds, world, settings);
    }

    public void DrawPlayingPhase(PlayingDrawContext ctx, Color clearColor)
    {
        var mapVp = ctx.MapViewport;
        // Needs both the user setting and loaded effects. If either is missing, the frame takes
        // the direct, unlit map path.
        var gpuLighting = ctx.GameSettings.GpuLightingEnabled && _effects.IsAvailable;

        if (gpuLighting)
        {
            // Must run before DrawMapWithLighting, whose SceneTarget and LightTarget accessors
            // throw until the targets exist. It reallocates only when the viewport size has
            // changed.
            _renderTargets.EnsureSize(mapVp.Width, mapVp.Height);
        }

        var mapDrawCtx = new MapDrawContext
        {
            World = ctx.World,
            Preview = ctx.Preview,
            Labels = ctx.MapLabels,
            ModTextures = ctx.ModTextures,
            Markers = ctx.MarkerTextures,
            VisualSettings = ctx.VisualSettings,
            SelectedStaffId = ctx.Ui.SelectedStaffId,
            SelectedScpId = ctx.Ui.SelectedMapScpId,
            SelectedRoomId = ctx.Ui.SelectedRoomId,
            SelectedStaffIds = ctx.StaffSelection,
            ZonePaintActive = ctx.Ui.IsZonePaintActive,
            PaintZone = ctx.Ui.SelectedPaintZone,
            BrushSize = ctx.Ui.ZoneBrushSize,
            BrushGridX = ctx.BrushGridX,
            BrushGridY = ctx.BrushGridY,
        };

        // The map renderer rebuilds the map draw commands from scratch each frame.
        _mapQueue.Clear();
        ctx.MapRenderer.EnqueueDraws(_mapQueue, mapDrawCtx);

        if (gpuLighting)
        {
            DrawMapWithLighting(ctx, clearColor);
        }
        else
        {
            DrawMapDirect(ctx);
        }

        // UI pass
        BeginUiPass(ctx.ScreenWidth, ctx.ScreenHeight);
        // UI draw delegates run during the flush below and may call WithScissor through this
        // scope. The scope is detached afterwards.
        ctx.Ui.SetScissorScope(this);
        EnqueueUiDraws(ctx);
        _uiQueue.Flush(_spriteBatch);
        ctx.Ui.SetScissorScope(null);
        EndUiPass();
    }

    private void DrawMapDirect(PlayingDrawContext ctx)
    {
        // Clips map sprites to the viewport. MapRasterizer enables the scissor test that makes
        // this rectangle take effect. The full-screen rectangle is restored afterwards.
        _device.ScissorRectangle = ctx.MapViewport;
        // The map transform yields viewport-local positions, so the viewport origin is added. With
        // a viewport at X=300, Y=40, a point the map transform puts at (10, 20) lands at (310,
        // 60).
        var mapMat = ctx.MapTransform * Matrix.CreateTranslation(ctx.MapViewport.X, ctx.MapViewport.Y, 0f);
        BeginMapPass(mapMat);
        _mapQueue.Flush(_spriteBatch);
        EndMapPass();
        _device.ScissorRectangle = new Rectangle(0, 0, ctx.ScreenWidth, ctx.ScreenHeight);
    }

    private void DrawMapWithLighting(PlayingDrawContext ctx, Color clearColor)
    {
        var sceneTarget = _renderTargets.SceneTarget;
        var lightTarget = _renderTargets.LightTarget;
        var mapTransform = ctx.MapTransform;

        // Draw scene to render target
        _device.SetRenderTarget(sceneTarget);
        // The transparent clear leaves unpainted areas empty in the scene target. The scissor
        // covers the whole target because the target is already viewport-sized.
        _device.Clear(Color.Transparent);
        _device.ScissorRectangle = new Rectangle(0, 0, sceneTarget.Width, sceneTarget.Height);

        // No viewport translation is applied here, because the target's origin corresponds to the
        // viewport's top-left corner.
        BeginMapPass(mapTransform);
        _mapQueue.Flush(_spriteBatch);
        EndMapPass();

        // Draw lights to light render target
        _device.SetRenderTarget(lightTarget);
        // Black means zero light. Lights are summed on top with additive blending, so areas
        // without lights come out dark once multiplied with the scene.
        _device.Clear(Color.Black);

        BeginLightPass(mapTransform);
        _lighting.Draw(_spriteBatch, ctx.World, ctx.VisualSettings,
            ctx.World.Map.CellSize);
        EndLightPass();

        // Composite back to backbuffer
        _device.SetRenderTarget(null);
        // Switching back to the backbuffer, it is cleared with the frame's clear colour, and the
        // scissor then confines the composite to the viewport.
        _device.Clear(clearColor);
        _device.ScissorRectangle = ctx.MapViewport;

        CompositeMap(sceneTarget, lightTarget, ctx.MapViewport);

        // Reset scissor to full screen
        _device.ScissorRectangle = new Rectangle(0, 0, ctx.ScreenWidth, ctx.ScreenHeight);
    }

    private void CompositeMap(RenderTarget2D scene, RenderTarget2D light, Rectangle dest)
    {
        // With the composite effect, one white pixel stretched over the destination gives the
        // shader a quad to fill, and the shader samples both bound textures. Parameters missing
        // from the effect are skipped by the null-conditional calls.
        var composite = _effects.SceneComposite;
        if (composite is not null)
        {
            composite.Parameters["SceneTexture"]?.SetValue(scene);
            composite.Parameters["LightTexture"]?.SetValue(light);

            _spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque,
                SamplerState.PointClamp, DepthStencilState.None,
                RasterizerState.CullNone, effect: composite);
            _spriteBatch.Draw(_pixel, dest, Color.White);
            _spriteBatch.End();
            return;
        }

        // Fallback without the shader: the scene is drawn opaque, then the light target is
        // multiplied over it with MultiplyBlend. This gives scene colour times light colour in two
        // batches.
        _spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque,
            SamplerState.PointClamp, null, null, null);
        _spriteBatch.Draw(scene, dest, Color.White);
        _spriteBatch.End();

        _spriteBatch.Begin(SpriteSortMode.Deferred, MultiplyBlend,
            SamplerState.LinearClamp, null, null, null);
        _spriteBatch.Draw(light, dest, Color.White);
        _spriteBatch.End();
    }

    private void EnqueueUiDraws(PlayingDrawContext ctx)
    {
        // Delegates are only queued here and run later in Flush. Draw order comes from each
        // entry's layer and order, not from the order of these Enqueue calls.
        _uiQueue.Enqueue(RenderLayer.MapLabels, sb =>
        {
            MapLabelOverlay.Draw(sb, ctx.Fonts, ctx.MapLabels, ctx.MapViewport, ctx.MapTransform);
        });

        ctx.Ui.EnqueueDraws(_uiQueue, ctx.Fonts, ctx.World,
            ctx.BuildController, ctx.ModLoader, ctx.MapViewport, ctx.MapTransform, ctx.ScreenWidth, ctx.ScreenHeight);

        _uiQueue.Enqueue(RenderLayer.ScreenEffects, sb =>
        {
            ctx.ScreenEffects.Draw(sb, ctx.World, ctx.MapViewport, ctx.VisualSettings);
        });

        _uiQueue.Enqueue(RenderLayer.Interaction, sb =>
        {
            ctx.MapInteraction.Draw(sb, ctx.Fonts, ctx.MousePosition);
        });

        _uiQueue.Enqueue(RenderLayer.Tutorial, sb =>
        {
            // Mobile uses the layout factory supplied in the context. Other platforms build the
            // standard sidebar layout for the current screen size.
            ctx.Tutorial.Draw(sb, ctx.Fonts, ctx.World, ctx.ScreenWidth, ctx.ScreenHeight,
                GamePlatform.IsMobile
                    ? ctx.CreateMobileTutorialLayout(ctx.ScreenWidth, ctx.ScreenHeight)
                    : SidebarLayout.Create(ctx.ScreenWidth, ctx.ScreenHeight), ctx.Ui);
        });

        _uiQueue.Enqueue(RenderLayer.Modal, sb =>
        {
            ctx.ReturnMenuConfirm.Draw(sb, ctx.Fonts, ctx.ScreenWidth, ctx.ScreenHeight);
        });

        // The quick pad is queued only while open. It sits in the same Modal layer as the
        // return-to-menu dialog but with order 1, so it is drawn after that dialog's order-0
        // entry.
        if (ctx.CassieQuickPadOpen)
        {
            _uiQueue.Enqueue(RenderLayer.Modal, sb =>
            {
                // A new UiRenderer is built from the context's pixel texture each time this
                // delegate runs.
                var renderer = new UiRenderer(ctx.Pixel);
                ctx.CassieQuickPad.Draw(sb, ctx.Fonts, ctx.ScreenWidth, ctx.ScreenHeight, renderer, ctx.QuickPadHit);
            }, order: 1);
        }
    }

    private void BeginMapPass(Matrix transform)
    {
        _mapPassActive = true;
        // Immediate mode submits each sprite as it is drawn. Point sampling keeps texels
        // unfiltered when the map is scaled.
        _spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend,
            samplerState: SamplerState.PointClamp,
            depthStencilState: DepthStencilState.None,
            rasterizerState: MapRasterizer,
            effect: null,
            transformMatrix: transform);
    }

    private void EndMapPass()
    {
        if (!_mapPassActive)
        {
            return;
        }
        _spriteBatch.End();
        _mapPassActive = false;
    }

    private void BeginLightPass(Matrix transform)
    {
        // Additive blending sums overlapping lights into the black-cleared light target. No
        // rasterizer is given, so the light pass does not apply the scissor test.
        _spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive,
            samplerState: SamplerState.LinearClamp,
            transformMatrix: transform);
    }

    private void EndLightPass()
    {
        _spriteBatch.End();
    }

    private void BeginUiPass(int screenWidth, int screenHeight)
    {
        _uiPassActive = true;
        // The UI pass starts unclipped. The UI batch uses the default rasterizer state, so only
        // WithScissor turns clipping on.
        _device.ScissorRectangle = new Rectangle(0, 0, screenWidth, screenHeight);
        _spriteBatch.Begin(
            sortMode: SpriteSortMode.Deferred,
            blendState: BlendState.AlphaBlend,
            samplerState: SamplerState.LinearClamp);
    }

    private void EndUiPass()
    {
        if (!_uiPassActive)
        {
            return;
        }
        _spriteBatch.End();
        _uiPassActive = false;
    }

    /// <summary>
    /// Runs drawContent clipped to scissor. The current batch is ended first, which submits
    /// everything already queued under the unclipped state. A batch with ScissorRasterizer then
    /// draws the content and is ended while the scissor is set, so that content is submitted
    /// clipped. Finally a batch with the UI pass's settings is reopened and the previous rectangle
    /// restored. Outside an active UI pass, the content is drawn without clipping.
    /// </summary>
    public void WithScissor(SpriteBatch sb, Rectangle scissor, Action drawContent)
    {
        if (!_uiPassActive)
        {
            drawContent();
            return;
        }

        var backup = _device.ScissorRectangle;
        _device.ScissorRectangle = scissor;
        sb.End();
        sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend,
            samplerState: SamplerState.LinearClamp,
            depthStencilState: DepthStencilState.None,
            rasterizerState: ScissorRasterizer);
        drawContent();
        sb.End();
        sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend,
            samplerState: SamplerState.LinearClamp);
        _device.ScissorRectangle = backup;
    }

    /// <summary>
    /// Releases only the objects this pipeline created. The queues hold only delegates.
    /// </summary>
    public void Dispose()
    {
        _renderTargets.Dispose();
        _effects.Dispose();
        _lighting.Dispose();
    }
}
