/*
 * Draws one floor of the site map from a GameWorld with a one-pixel white texture scaled into
 * rectangles. Draw packs its arguments into a MapDrawContext, EnqueueDraws files one callback per
 * visual pass under a RenderLayer, and flushing the queue runs those callbacks in a fixed stack:
 * floor grid, zone tints, corridors, hazard overlays, gate doors, rooms, upgrade overlays,
 * checkpoint doors, status overlay, staff and SCP markers, then build and zone-brush previews.
 * Text is not drawn here; passes add labels to a MapLabelCollector that EnqueueDraws clears first.
 * Update advances the timer that drives every dash, pulse and flash, and also advances the child
 * renderers.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;
using FendeZa.Modding;
using FendeZa.UI;

namespace FendeZa.Rendering;

public sealed class MapRenderer
{
    /// <summary>
    /// One-by-one white texture. Fill scales it to any rectangle and tints it, and it is also
    /// passed to the overlay and door renderers, so all of them draw with this one texture.
    /// </summary>
    private readonly Texture2D _pixel;
    private readonly MapStatusOverlay _statusOverlay;
    private readonly GateDoorRenderer _gateDoors;
    private readonly CheckpointDoorRenderer _checkpointDoors;
    /// <summary>
    /// Seconds accumulated by Update and never reset. Dash phases use (int)(_animTimer * 40) % 12,
    /// and pulses use MathF.Sin of it at rates from 5 to 18.
    /// </summary>
    private float _animTimer;

    /// <summary>
    /// Needs a GraphicsDevice to create the pixel texture, so construct it only once the device
    /// exists.
    /// </summary>
    public MapRenderer(GraphicsDevice device)
    {
        // SetData fills the single texel with white, so the Color passed to each draw call becomes
        // the final color unchanged.
        _pixel = new Texture2D(device, 1, 1);
        _pixel.SetData([Color.White]);
        _statusOverlay = new MapStatusOverlay(_pixel);
        _gateDoors = new GateDoorRenderer(_pixel);
        _checkpointDoors = new CheckpointDoorRenderer(_pixel);
    }

    /// <summary>
    /// Call once per frame before Draw. Without it, dashed borders stand still and SCP and preview
    /// pulses freeze, and the child renderers get no time.
    /// </summary>
    public void Update(float deltaSeconds)
    {
        _animTimer += deltaSeconds;
        _statusOverlay.Update(deltaSeconds);
        _gateDoors.Update(deltaSeconds);
        _checkpointDoors.Update(deltaSeconds);
    }

    /// <summary>
    /// Convenience entry point that uses a fresh queue for each call. Callers that merge map draws
    /// with other layers can call EnqueueDraws on their own queue instead.
    /// </summary>
    public void Draw(
        SpriteBatch sb,
        GameWorld world,
        BuildPreview? preview,
        MapLabelCollector labels,
        ModTextureCache? modTextures = null,
        MarkerTextureCache? markers = null,
        VisualSettings? visualSettings = null,
        Guid? selectedStaffId = null,
        string? selectedScpId = null,
        Guid? selectedRoomId = null,
        IReadOnlyCollection<Guid>? selectedStaffIds = null,
        bool zonePaintActive = false,
        SiteZone paintZone = SiteZone.Unassigned,
        int brushSize = 1,
        int brushGridX = 0,
        int brushGridY = 0)
    {
        var ctx = new MapDrawContext
        {
            World = world,
            Preview = preview,
            Labels = labels,
            ModTextures = modTextures,
            Markers = markers,
            VisualSettings = visualSettings,
            SelectedStaffId = selectedStaffId,
            SelectedScpId = selectedScpId,
            SelectedRoomId = selectedRoomId,
            SelectedStaffIds = selectedStaffIds,
            ZonePaintActive = zonePaintActive,
            PaintZone = paintZone,
            BrushSize = brushSize,
            BrushGridX = brushGridX,
            BrushGridY = brushGridY
        };

        // The callbacks enqueued below do not touch the sprite batch until Flush runs them, so
        // every pass uses this same sb.
        var queue = new RenderQueue();
        EnqueueDraws(queue, ctx);
        queue.Flush(sb);
    }

    /// <summary>
    /// Queues every map pass without drawing. Each lambda captures world, ctx and the shared
    /// corridor set, and reads them when the queue invokes it. The trailing integers 1 to 10 give
    /// passes that share a layer distinct, increasing numbers in the order they are listed.
    /// </summary>
    public void EnqueueDraws(RenderQueue queue, MapDrawContext ctx)
    {
        // Labels are rebuilt on every call. The collector holds only what the queued callbacks
        // add, and stays empty until the queue runs them.
        ctx.Labels.Clear();
        // A missing VisualSettings falls back to a default instance, so the legend and colorblind
        // checks below never see null.
        VisualSettings settings = ctx.VisualSettings ?? new VisualSettings();
        var world = ctx.World;
        var map = world.Map;
        int cell = map.CellSize;
        // Built once so that the fill pass and the highlight pass walk the same cell set without
        // scanning structures twice.
        var corridorCells = BuildCorridorCellSet(world);

        queue.Enqueue(RenderLayer.Floor, sb => DrawFloor(sb, map, cell));
        // The zone tint, its landmark labels and the compliance overlay are all tied to the legend
        // setting. With the legend hidden, none of them is queued.
        if (settings.MapLegendVisible)
        {
            queue.Enqueue(RenderLayer.ZoneOverlay, sb => DrawZoneOverlay(sb, world, cell, ctx.Labels, settings));
            queue.Enqueue(RenderLayer.ZoneOverlay, sb => DrawZoneComplianceOverlay(sb, world, cell), 1);
        }
        queue.Enqueue(RenderLayer.Corridors, sb => DrawCorridors(sb, world, corridorCells, cell));
        queue.Enqueue(RenderLayer.Corridors, sb => DrawTopologyCorridorHighlights(sb, world, corridorCells, cell), 1);
        // Hazard passes share one layer, with order numbers 0 to 10. Each one except sealed
        // corridors tints whole cells with a translucent color, so later passes blend over earlier
        // ones.
        queue.Enqueue(RenderLayer.HazardOverlay, sb => DrawPollutionOverlay(sb, world, cell));
        queue.Enqueue(RenderLayer.HazardOverlay, sb => DrawIsolationZoneOverlay(sb, world, cell), 1);
        queue.Enqueue(RenderLayer.HazardOverlay, sb => DrawCrystallizationOverlay(sb, world, cell), 2);
        queue.Enqueue(RenderLayer.HazardOverlay, sb => DrawFireOverlay(sb, world, cell), 3);
        queue.Enqueue(RenderLayer.HazardOverlay, sb => DrawFleshOverlay(sb, world, cell), 4);
        queue.Enqueue(RenderLayer.HazardOverlay, sb => DrawScentOverlay(sb, world, cell), 5);
        queue.Enqueue(RenderLayer.HazardOverlay, sb => DrawSleepDeprivationOverlay(sb, world, cell), 6);
        queue.Enqueue(RenderLayer.HazardOverlay, sb => DrawCorrosionTrailOverlay(sb, world, cell), 7);
        queue.Enqueue(RenderLayer.HazardOverlay, sb => DrawRealityWeakenedOverlay(sb, world, cell), 8);
        queue.Enqueue(RenderLayer.HazardOverlay, sb => DrawTerrainAnomalyOverlay(sb, world, cell), 9);
        queue.Enqueue(RenderLayer.HazardOverlay, sb => DrawSealedCorridors(sb, world, cell), 10);
        queue.Enqueue(RenderLayer.GateDoors, sb => _gateDoors.Draw(sb, world, cell));
        queue.Enqueue(RenderLayer.Structures, sb => DrawRooms(sb, world, ctx.Labels, ctx.ModTextures, ctx.SelectedRoomId));
        queue.Enqueue(RenderLayer.Structures, sb => DrawUpgradeOverlays(sb, world, cell, ctx.SelectedRoomId), 1);
        queue.Enqueue(RenderLayer.CheckpointDoors, sb => _checkpointDoors.Draw(sb, world, cell));
        queue.Enqueue(RenderLayer.StatusOverlay, sb => _statusOverlay.Draw(sb, world, settings, null));
        // Entities go after the status overlay so staff and SCP markers sit above room and hazard
        // tints.
        queue.Enqueue(RenderLayer.Entities, sb => DrawEntities(sb, world, ctx.Labels, ctx.Markers, ctx.SelectedStaffId, ctx.SelectedScpId, ctx.SelectedStaffIds));

        // The build preview and the zone brush share the Preview layer. The brush gets order 1, so
        // it lands over a build preview when both are active.
        if (ctx.Preview != null)
        {
            queue.Enqueue(RenderLayer.Preview, sb => DrawPreview(sb, ctx.Preview, cell, ctx.Labels));
        }

        if (ctx.ZonePaintActive)
        {
            queue.Enqueue(RenderLayer.Preview, sb =>
                DrawZoneBrushPreview(sb, world, cell, ctx.PaintZone, ctx.BrushSize, ctx.BrushGridX, ctx.BrushGridY), 1);
        }
    }

    /// <summary>
    /// Cells form a checkerboard by the parity of x + y, so (0,0) is dark and (1,0) light. Grid
    /// lines are 1 px strips drawn on top.
    /// </summary>
    private void DrawFloor(SpriteBatch sb, SiteMap map, int cell)
    {
        for (int y = 0; y < map.Height; y++)
        {
            for (int x = 0; x < map.Width; x++)
            {
                var color = (x + y) % 2 == 0 ? MapVisualStyle.FloorDark : MapVisualStyle.FloorLight;
                Fill(sb, new Rectangle(x * cell, y * cell, cell, cell), color);
            }
        }

        // Width + 1 vertical lines close the right edge as well. Every fifth line, counting from
        // 0, uses the major color. On a 12-wide map that is x = 0, 5 and 10.
        for (int x = 0; x <= map.Width; x++)
        {
            var lineColor = x % 5 == 0 ? MapVisualStyle.GridMajor : MapVisualStyle.GridLine;
            Fill(sb, new Rectangle(x * cell, 0, 1, map.Height * cell), lineColor);
        }

        for (int y = 0; y <= map.Height; y++)
        {
            var lineColor = y % 5 == 0 ? MapVisualStyle.GridMajor : MapVisualStyle.GridLine;
            Fill(sb, new Rectangle(0, y * cell, map.Width * cell, 1), lineColor);
        }
    }

    /// <summary>
    /// Gathers every cell covered by a corridor structure into a set keyed by absolute grid
    /// position. Overlapping or adjacent corridors merge into one set, and a cell appears only once
    /// however many structures cover it.
    /// </summary>
    private static HashSet<(int X, int Y)> BuildCorridorCellSet(GameWorld world)
    {
        var cells = new HashSet<(int X, int Y)>();
        foreach (var s in world.Map.Structures.Where(s => s.IsCorridor))
        {
            for (int y = 0; y < s.Height; y++)
            {
                for (int x = 0; x < s.Width; x++)
                {
                    cells.Add((s.GridX + x, s.GridY + y));
                }
            }
        }

        return cells;
    }

    /// <summary>
    /// Runs in two passes: all cell fills first, then all connector lines. Each line therefore lies
    /// above every neighbouring fill, and no later fill can cut a line between cells.
    /// </summary>
    private void DrawCorridors(SpriteBatch sb, GameWorld world, HashSet<(int X, int Y)> cells, int cell)
    {
        foreach (var (cx, cy) in cells)
        {
            var placed = world.Map.GetStructureAt(cx, cy);
            if (placed is null)
            {
                continue;
            }

            var def = world.RoomRegistry.GetCorridor(placed.DefinitionId);
            // A corridor whose definition blocks movement is styled as a powerline. With a null
            // definition, the cell falls back to the plain corridor colors.
            bool powerline = def?.BlocksMovement ?? false;
            bool composite = def?.Tags.HasFlag(RoomTags.CompositeCorridor) == true;
            var fill = powerline
                ? MapVisualStyle.CorridorFillPowerline
                : composite ? MapVisualStyle.CorridorFillComposite : MapVisualStyle.CorridorFill;
            // A shorted powerline is tinted 55% toward red, and this takes precedence over the
            // unpowered grey. Only cells that are not shorted powerlines get 35% grey when
            // unpowered.
            if (powerline && PowerlineAgingSystem.IsShorted(world, placed.InstanceId))
            {
                fill = Color.Lerp(fill, UiTheme.AccentRed, 0.55f);
            }
            else if (!placed.Powered)
            {
                fill = Color.Lerp(fill, Color.Gray, 0.35f);
            }

            Fill(sb, new Rectangle(cx * cell, cy * cell, cell, cell), fill);
        }

        // Unlike the fill pass, this pass does not skip cells with no structure; they get a null
        // definition and the plain corridor line.
        foreach (var (cx, cy) in cells)
        {
            var placed = world.Map.GetStructureAt(cx, cy);
            var def = placed is not null ? world.RoomRegistry.GetCorridor(placed.DefinitionId) : null;
            bool powerline = def?.BlocksMovement ?? false;
            bool composite = def?.Tags.HasFlag(RoomTags.CompositeCorridor) == true;
            var line = powerline
                ? MapVisualStyle.CorridorPowerlineLine
                : composite ? MapVisualStyle.CorridorUtilityLine : MapVisualStyle.CorridorLine;
            // mx and my are the cell centre in pixels. With cell = 32 and cx = 2, mx = 64 + 16 =
            // 80.
            int mx = cx * cell + cell / 2;
            int my = cy * cell + cell / 2;

            bool left = cells.Contains((cx - 1, cy));
            bool right = cells.Contains((cx + 1, cy));
            bool up = cells.Contains((cx, cy - 1));
            bool down = cells.Contains((cx, cy + 1));

            // The horizontal bar runs from the centre to each edge that has a corridor neighbour.
            // With only a left neighbour and cell = 32 at cx = 2, it spans x 64 to 80, 3 px thick
            // at my - 1, leaving a stub that ends at the centre.
            if (left || right)
            {
                int x1 = left ? cx * cell : mx;
                int x2 = right ? (cx + 1) * cell : mx;
                Fill(sb, new Rectangle(x1, my - 1, x2 - x1, 3), line);
            }
            else if (!up && !down)
            {
                // A cell with no neighbour in either axis gets a full-width bar here and a
                // full-height bar below, forming a plus sign.
                Fill(sb, new Rectangle(cx * cell, my - 1, cell, 3), line);
            }

            if (up || down)
            {
                int y1 = up ? cy * cell : my;
                int y2 = down ? (cy + 1) * cell : my;
                Fill(sb, new Rectangle(mx - 1, y1, 3, y2 - y1), line);
            }
            else if (!left && !right)
            {
                Fill(sb, new Rectangle(mx - 1, cy * cell, 3, cell), line);
            }

            // When the cell connects in both axes, a 5 by 5 square covers the centre so corners
            // and T-junctions join without a notch.
            if ((left || right) && (up || down))
            {
                Fill(sb, new Rectangle(mx - 2, my - 2, 5, 5), line);
            }

            // Three small offset squares stacked diagonally around the centre form a bolt glyph in
            // translucent yellow.
            if (powerline)
            {
                var bolt = new Color(255, 235, 120, 200);
                Fill(sb, new Rectangle(mx - 1, my - 5, 3, 4), bolt);
                Fill(sb, new Rectangle(mx - 3, my - 1, 3, 3), bolt);
                Fill(sb, new Rectangle(mx + 1, my + 1, 3, 4), bolt);
            }
        }
    }

    /// <summary>
    /// Adds tag tints and a blocked-cell border over corridors already drawn. Cells with no
    /// corridor definition are skipped entirely, so they get neither.
    /// </summary>
    private void DrawTopologyCorridorHighlights(SpriteBatch sb, GameWorld world, HashSet<(int X, int Y)> cells, int cell)
    {
        foreach (var (cx, cy) in cells)
        {
            var placed = world.Map.GetStructureAt(cx, cy);
            var def = placed is null ? null : world.RoomRegistry.GetCorridor(placed.DefinitionId);
            if (def is null)
            {
                continue;
            }

            Color? overlay = null;
            // Tags are checked in this order, and only the first match sets a tint, so a corridor
            // that is both bio-sealed and a throttle valve shows only the bio-sealed green.
            if (def.Tags.HasFlag(RoomTags.BioSealedCorridor))
            {
                overlay = new Color(47, 133, 90, 55);
            }
            else if (def.Tags.HasFlag(RoomTags.AcousticDampening))
            {
                overlay = new Color(85, 60, 154, 55);
            }
            else if (def.Tags.HasFlag(RoomTags.EvacuationBackup))
            {
                overlay = new Color(56, 161, 105, 45);
            }
            else if (def.Tags.HasFlag(RoomTags.ThrottleValve))
            {
                // A throttle valve shows at alpha 70 when it is normally closed and at 40
                // otherwise.
                overlay = new Color(116, 66, 16, placed.ThrottleNormallyClosed ? 70 : 40);
            }

            if (overlay is { } col)
            {
                Fill(sb, new Rectangle(cx * cell, cy * cell, cell, cell), col);
            }

            // The blocked check is independent of the tag tint, so any corridor cell with a
            // definition can get the 2 px red border.
            if (CorridorThrottleSystem.IsCellBlocked(world, world.Site.ViewFloor, cx, cy))
            {
                DrawBorder(sb, new Rectangle(cx * cell, cy * cell, cell, cell), UiTheme.AccentRed, 2);
            }
        }
    }

    /// <summary>
    /// Only zones on the viewed floor are drawn. Each cell gets its own 1 px border, so the cell
    /// grid stays visible inside a multi-cell zone.
    /// </summary>
    private void DrawIsolationZoneOverlay(SpriteBatch sb, GameWorld world, int cell)
    {
        var viewFloor = world.Site.ViewFloor;
        foreach (var zone in world.ActiveIsolationZones)
        {
            if (zone.Floor != viewFloor)
            {
                continue;
            }

            foreach (var (x, y) in zone.Cells)
            {
                // Deployed zones use alpha 70, and zones still deploying use 40.
                int alpha = zone.DeployComplete ? 70 : 40;
                Fill(sb, new Rectangle(x * cell, y * cell, cell, cell), new Color(140, 80, 200, alpha));
                DrawBorder(sb, new Rectangle(x * cell, y * cell, cell, cell), new Color(180, 120, 255, 180), 1);
            }
        }
    }

    /// <summary>
    /// Each key is read as three colon-separated parts: floor, x, y. A key with any other part
    /// count is skipped. A part that is not an integer makes int.Parse throw instead of being
    /// skipped.
    /// </summary>
    private void DrawPollutionOverlay(SpriteBatch sb, GameWorld world, int cell)
    {
        var viewFloor = world.Site.ViewFloor;
        foreach (var kv in world.PollutedCells)
        {
            var parts = kv.Key.Split(':');
            if (parts.Length != 3)
            {
                continue;
            }

            // The floor part is clamped before it is compared, so an out-of-range floor number
            // counts as the nearest valid floor rather than being dropped.
            if (SiteFloorHelper.Clamp(int.Parse(parts[0])) != viewFloor)
            {
                continue;
            }

            int x = int.Parse(parts[1]);
            int y = int.Parse(parts[2]);
            // Cells with pending work get alpha 90 and the rest 50. Breach contamination is
            // orange-brown, and every other source is purple.
            int alpha = kv.Value.HasPendingWork ? 90 : 50;
            var color = kv.Value.Source == PollutionSource.BreachContamination
                ? new Color(180, 90, 40, alpha)
                : new Color(128, 60, 180, alpha);
            Fill(sb, new Rectangle(x * cell, y * cell, cell, cell), color);
        }
    }

    /// <summary>
    /// Uses the same floor:x:y key format and floor filter as the pollution overlay.
    /// </summary>
    private void DrawFireOverlay(SpriteBatch sb, GameWorld world, int cell)
    {
        var viewFloor = world.Site.ViewFloor;
        foreach (var kv in world.BurningCorridorCells)
        {
            var parts = kv.Key.Split(':');
            if (parts.Length != 3)
            {
                continue;
            }

            if (SiteFloorHelper.Clamp(int.Parse(parts[0])) != viewFloor)
            {
                continue;
            }

            int x = int.Parse(parts[1]);
            int y = int.Parse(parts[2]);
            // Opacity grows with burn progress: a base of 50 plus half the progress, so progress
            // 80 gives alpha 90.
            int alpha = 50 + (kv.Value.Progress / 2);
            Fill(sb, new Rectangle(x * cell, y * cell, cell, cell), new Color(255, 120, 40, alpha));
        }
    }

    /// <summary>
    /// Same key parsing as the fire overlay, with the part-count and floor checks merged into one
    /// condition.
    /// </summary>
    private void DrawFleshOverlay(SpriteBatch sb, GameWorld world, int cell)
    {
        var viewFloor = world.Site.ViewFloor;
        foreach (var kv in world.FleshCorridorCells)
        {
            var parts = kv.Key.Split(':');
            if (parts.Length != 3 || SiteFloorHelper.Clamp(int.Parse(parts[0])) != viewFloor)
            {
                continue;
            }

            int x = int.Parse(parts[1]);
            int y = int.Parse(parts[2]);
            // Base alpha 45 plus half the progress, so progress 60 gives 75.
            int alpha = 45 + (kv.Value.Progress / 2);
            Fill(sb, new Rectangle(x * cell, y * cell, cell, cell), new Color(140, 30, 50, alpha));
        }
    }

    /// <summary>
    /// Same key parsing and floor filter. Opacity here comes from an intensity level rather than a
    /// progress value.
    /// </summary>
    private void DrawScentOverlay(SpriteBatch sb, GameWorld world, int cell)
    {
        var viewFloor = world.Site.ViewFloor;
        foreach (var kv in world.ScentCorridorCells)
        {
            var parts = kv.Key.Split(':');
            if (parts.Length != 3 || SiteFloorHelper.Clamp(int.Parse(parts[0])) != viewFloor)
            {
                continue;
            }

            int x = int.Parse(parts[1]);
            int y = int.Parse(parts[2]);
            // Each intensity step adds 20 alpha to a base of 35, so intensity 3 gives 95.
            int alpha = 35 + kv.Value.Intensity * 20;
            Fill(sb, new Rectangle(x * cell, y * cell, cell, cell), new Color(200, 80, 80, alpha));
        }
    }

    /// <summary>
    /// Same key parsing and floor filter as the other per-cell overlays.
    /// </summary>
    private void DrawSleepDeprivationOverlay(SpriteBatch sb, GameWorld world, int cell)
    {
        var viewFloor = world.Site.ViewFloor;
        foreach (var kv in world.SleepDeprivationCells)
        {
            var parts = kv.Key.Split(':');
            if (parts.Length != 3 || SiteFloorHelper.Clamp(int.Parse(parts[0])) != viewFloor)
            {
                continue;
            }

            int x = int.Parse(parts[1]);
            int y = int.Parse(parts[2]);
            // Base 30 plus 18 per intensity step, so intensity 2 gives 66.
            int alpha = 30 + kv.Value.Intensity * 18;
            Fill(sb, new Rectangle(x * cell, y * cell, cell, cell), new Color(120, 60, 180, alpha));
        }
    }

    /// <summary>
    /// Same key parsing and floor filter as the other per-cell overlays.
    /// </summary>
    private void DrawCorrosionTrailOverlay(SpriteBatch sb, GameWorld world, int cell)
    {
        var viewFloor = world.Site.ViewFloor;
        foreach (var kv in world.CorrosionTrailCells)
        {
            var parts = kv.Key.Split(':');
            if (parts.Length != 3 || SiteFloorHelper.Clamp(int.Parse(parts[0])) != viewFloor)
            {
                continue;
            }

            int x = int.Parse(parts[1]);
            int y = int.Parse(parts[2]);
            // Base 40 plus 18 per intensity step, so intensity 2 gives 76.
            int alpha = 40 + kv.Value.Intensity * 18;
            Fill(sb, new Rectangle(x * cell, y * cell, cell, cell), new Color(90, 55, 25, alpha));
        }
    }

    /// <summary>
    /// Same key parsing and floor filter. The pass is queued at order 2, right after isolation
    /// zones.
    /// </summary>
    private void DrawCrystallizationOverlay(SpriteBatch sb, GameWorld world, int cell)
    {
        var viewFloor = world.Site.ViewFloor;
        foreach (var kv in world.CrystallizedCells)
        {
            var parts = kv.Key.Split(':');
            if (parts.Length != 3 || SiteFloorHelper.Clamp(int.Parse(parts[0])) != viewFloor)
            {
                continue;
            }

            int x = int.Parse(parts[1]);
            int y = int.Parse(parts[2]);
            // Base 60 plus half the progress, so progress 50 gives 85.
            int alpha = 60 + kv.Value.Progress / 2;
            Fill(sb, new Rectangle(x * cell, y * cell, cell, cell), new Color(120, 190, 230, alpha));
        }
    }

    /// <summary>
    /// Draws a flat 55-alpha red over each listed cell on the viewed floor. The stored value is not
    /// read.
    /// </summary>
    private void DrawRealityWeakenedOverlay(SpriteBatch sb, GameWorld world, int cell)
    {
        var viewFloor = world.Site.ViewFloor;
        foreach (var kv in world.RealityWeakenedCells)
        {
            var parts = kv.Key.Split(':');
            if (parts.Length != 3 || SiteFloorHelper.Clamp(int.Parse(parts[0])) != viewFloor)
            {
                continue;
            }

            int x = int.Parse(parts[1]);
            int y = int.Parse(parts[2]);
            Fill(sb, new Rectangle(x * cell, y * cell, cell, cell), new Color(255, 80, 80, 55));
        }
    }

    /// <summary>
    /// Draws a flat 50-alpha violet over each listed cell on the viewed floor. The stored value is
    /// not read.
    /// </summary>
    private void DrawTerrainAnomalyOverlay(SpriteBatch sb, GameWorld world, int cell)
    {
        var viewFloor = world.Site.ViewFloor;
        foreach (var kv in world.TerrainAnomalyCells)
        {
            var parts = kv.Key.Split(':');
            if (parts.Length != 3 || SiteFloorHelper.Clamp(int.Parse(parts[0])) != viewFloor)
            {
                continue;
            }

            int x = int.Parse(parts[1]);
            int y = int.Parse(parts[2]);
            Fill(sb, new Rectangle(x * cell, y * cell, cell, cell), new Color(160, 100, 220, 50));
        }
    }

    /// <summary>
    /// Evaluates compliance for the whole world on every draw. When the ratio is 0.05 or less
    /// nothing is drawn, so a ratio of 0.05 shows no overlay and 0.06 shows one.
    /// </summary>
    private void DrawZoneComplianceOverlay(SpriteBatch sb, GameWorld world, int cell)
    {
        var eval = ZoneIdentificationComplianceSystem.EvaluateCompliance(world);
        // Above the cutoff, every non-compliant cell of the viewed floor's zone map is checked and
        // marked, not only a sample.
        if (eval.Ratio <= 0.05)
        {
            return;
        }

        var floor = world.Site.ViewFloor;
        var zones = world.Site.GetZoneMap(floor);
        for (int y = 0; y < zones.Height; y++)
        {
            for (int x = 0; x < zones.Width; x++)
            {
                // Non-compliant cells get a faint red fill plus a stronger 1 px red border from
                // the same base color.
                if (!ZoneIdentificationComplianceSystem.IsCellCompliant(world, floor, x, y))
                {
                    Fill(sb, new Rectangle(x * cell, y * cell, cell, cell), new Color(220, 80, 80, 45));
                    DrawBorder(sb, new Rectangle(x * cell, y * cell, cell, cell), new Color(220, 80, 80, 120), 1);
                }
            }
        }
    }

    /// <summary>
    /// Outlines sealed cells with a 2 px red border. It draws only while Cassie is enabled and its
    /// isolation floor is the viewed floor.
    /// </summary>
    private void DrawSealedCorridors(SpriteBatch sb, GameWorld world, int cell)
    {
        if (!world.Cassie.Enabled)
        {
            return;
        }

        // The floor enum is cast to int so it can be compared with the stored isolation floor
        // number.
        if (world.Cassie.ResponseState.IsolationFloor != (int)world.Site.ViewFloor)
        {
            return;
        }

        foreach (var (x, y) in world.Cassie.ResponseState.SealedCorridorCells)
        {
            // The set also mirrors zone cells from other floors; only cells sealed on this floor are drawn.
            if (!world.Cassie.ResponseState.IsCorridorSealed((int)world.Site.ViewFloor, x, y))
                continue;
            var r = new Rectangle(x * cell, y * cell, cell, cell);
            DrawBorder(sb, r, UiTheme.AccentRed, 2);
        }
    }

    /// <summary>
    /// Draws each room's fill, border, glow rings and labels in one loop, in the order GetRooms
    /// returns them. Later rooms paint over earlier ones where footprints overlap.
    /// </summary>
    private void DrawRooms(SpriteBatch sb, GameWorld world, MapLabelCollector labels, ModTextureCache? modTextures, Guid? selectedRoomId)
    {
        int cell = world.Map.CellSize;
        foreach (var s in world.Map.GetRooms())
        {
            var def = world.RoomRegistry.GetRoom(s.DefinitionId);
            var border = MapVisualStyle.GetRoomBorderColor(def);
            // Tag-based borders override the style default in a fixed order: Cassie, then
            // checkpoint, then vertical power link, then shelter. Only the first match applies.
            if (def is not null && def.Tags.HasFlag(RoomTags.Cassie))
            {
                border = new Color(180, 50, 50);
            }
            else if (def is not null && def.Tags.HasFlag(RoomTags.Checkpoint))
            {
                border = new Color(113, 128, 150);
            }
            else if (def is not null && def.Tags.HasFlag(RoomTags.VerticalPowerLink))
            {
                border = new Color(40, 120, 70);
            }
            else if (def is not null && def.Tags.HasFlag(RoomTags.Shelter))
            {
                border = new Color(50, 100, 180);
            }
            // Only rooms with a positive power draw count as powered rooms. Rooms with zero draw
            // never get the grey border or the green glow.
            bool poweredRoom = def is not null && def.PowerDraw > 0;
            if (poweredRoom && !s.Powered)
            {
                border = Color.Lerp(border, Color.Gray, 0.45f);
            }

            int px = s.GridX * cell;
            int py = s.GridY * cell;
            int pw = s.Width * cell;
            int ph = s.Height * cell;
            bool selected = selectedRoomId == s.InstanceId;
            bool tempIso = def?.Tags.HasFlag(RoomTags.TemporaryContainment) == true;
            // A room under construction always gets the tan fill, whatever its power state.
            // Otherwise a room that needs no power, or has power, gets the powered fill, and only
            // an unpowered powered room gets the plain fill.
            var fill = s.IsUnderConstruction
                ? new Color(120, 113, 88, 90)
                : !poweredRoom || s.Powered ? MapVisualStyle.RoomFillPowered : MapVisualStyle.RoomFill;

            Fill(sb, new Rectangle(px, py, pw, ph), fill);

            // Power bus rooms with a link group show a bolt plus their linked-floor count out of
            // 3. The count is green at 3, amber at 2 and muted below. Other vertical connectors
            // show the same count without the bolt.
            if (VerticalConnectorSystem.IsPowerBus(def) && s.LinkGroupId is { } logicalId)
            {
                int linked = VerticalConnectorSystem.CountLinkedFloors(world, logicalId);
                labels.AddTopLeft($"⚡{linked}/3", px + 2, py + 2,
                    linked >= 3 ? UiTheme.AccentGreen : linked >= 2 ? UiTheme.AccentAmber : UiTheme.TextMuted);
            }
            else if (def is not null && def.Tags.HasFlag(RoomTags.VerticalConnector) && s.LinkGroupId is { } shaftId)
            {
                int linked = VerticalConnectorSystem.CountLinkedFloors(world, shaftId);
                labels.AddTopLeft($"{linked}/3", px + 2, py + 2,
                    linked >= 3 ? UiTheme.AccentGreen : linked >= 2 ? UiTheme.AccentAmber : UiTheme.TextMuted);
            }

            // Gate D connectors get a second label at the bottom-left, green with the two-way
            // glyph once 2 or more floors are linked, red otherwise. CountLinkedFloors receives
            // LinkGroupId here even when it is null.
            if (VerticalConnectorSystem.IsGateDConnector(s))
            {
                int linked = VerticalConnectorSystem.CountLinkedFloors(world, s.LinkGroupId);
                labels.AddTopLeft(linked >= 2 ? "D↕" : "D—", px + 2, py + ph - 14,
                    linked >= 2 ? UiTheme.AccentGreen : UiTheme.AccentRed);
            }

            // Selection overrides the border color with blue and thickens it from 2 to 3 px,
            // including the dashed temporary-containment border.
            int borderThickness = selected ? 3 : 2;
            var borderColor = selected ? UiTheme.AccentBlue : border;
            if (tempIso)
            {
                // Temporary containment uses an animated dashed border. With _animTimer = 1.3 the
                // phase is 52 % 12 = 4.
                int dashPhase = (int)(_animTimer * 40f) % 12;
                var isoColor = selected ? UiTheme.AccentBlue : UiTheme.AccentAmber;
                DrawDashedBorder(sb, new Rectangle(px, py, pw, ph), isoColor, borderThickness, dashPhase);
            }
            else
            {
                DrawBorder(sb, new Rectangle(px, py, pw, ph), borderColor, borderThickness);
            }

            // The countdown shows only for a selected temporary containment room with a positive
            // expiry. Math.Max keeps it at 0 once the game minute passes the expiry.
            if (selected && tempIso && s.TempContainmentExpiresAtMinute > 0)
            {
                long remain = Math.Max(0, s.TempContainmentExpiresAtMinute - world.GameMinute);
                labels.AddTopLeft($"{remain}分", px + 2, py + ph - 14, UiTheme.AccentAmber);
            }

            // Powered rooms that are not temporary containment get a 1 px halo just outside the
            // border, blended 35% toward green at half opacity.
            if (s.Powered && poweredRoom && !tempIso)
            {
                var glow = Color.Lerp(border, new Color(120, 255, 80), 0.35f) * 0.5f;
                DrawBorder(sb, new Rectangle(px - 1, py - 1, pw + 2, ph + 2), glow, 1);
            }

            // Selection adds two faint blue rings, 3 and 4 px outside the room, on top of the
            // thicker blue border.
            if (selected)
            {
                var selectedGlow = Color.Lerp(UiTheme.AccentBlue, Color.White, 0.15f) * 0.45f;
                DrawBorder(sb, new Rectangle(px - 3, py - 3, pw + 6, ph + 6), selectedGlow, 1);
                DrawBorder(sb, new Rectangle(px - 4, py - 4, pw + 8, ph + 8), UiTheme.AccentBlue * 0.25f, 1);
            }

            // Checkpoint rooms get a fixed label in place of their definition name. Rooms
            // without a definition get no label.
            if (def is not null && !def.Tags.HasFlag(RoomTags.Checkpoint))
            {
                labels.AddCenteredInBounds(def.Name, new Rectangle(px, py, pw, ph), UiTheme.TextMuted);
            }
            else if (def is not null && def.Tags.HasFlag(RoomTags.Checkpoint))
            {
                labels.AddCenteredInBounds("检查点", new Rectangle(px, py, pw, ph), UiTheme.TextMuted * 0.85f);
            }
        }
    }

    /// <summary>
    /// First marks every structure with pending work, then previews the selected room's next
    /// upgrade footprint. All dashed borders here share one phase, so they move in step.
    /// </summary>
    private void DrawUpgradeOverlays(SpriteBatch sb, GameWorld world, int cell, Guid? selectedRoomId)
    {
        int dashPhase = (int)(_animTimer * 40f) % 12;
        foreach (var s in world.Map.Structures)
        {
            // Structures with pending work that are neither under construction nor upgrading fall
            // through both branches and get nothing.
            if (!s.HasPendingWork)
            {
                continue;
            }

            int px = s.GridX * cell;
            int py = s.GridY * cell;
            int pw = s.Width * cell;
            int ph = s.Height * cell;
            // The progress ratio sets how many subgrid cells are drawn in the darker completed
            // color.
            float ratio = ConstructionSystem.GetProgressRatio(s);
            if (s.IsUnderConstruction)
            {
                Fill(sb, new Rectangle(px, py, pw, ph), new Color(214, 180, 90, 50));
                DrawConstructionSubgrid(sb, px, py, pw, ph, s.Width, s.Height, ratio,
                    new Color(214, 180, 90, 50), new Color(180, 150, 70, 200));
                DrawDashedBorder(sb, new Rectangle(px, py, pw, ph), new Color(180, 140, 60), 2, dashPhase);
            }
            else if (s.IsUpgrading)
            {
                Fill(sb, new Rectangle(px, py, pw, ph), new Color(245, 158, 11, 55));
                DrawConstructionSubgrid(sb, px, py, pw, ph, s.Width, s.Height, ratio,
                    new Color(245, 158, 11, 55), new Color(217, 119, 6, 210));
                DrawDashedBorder(sb, new Rectangle(px, py, pw, ph), UiTheme.AccentAmber, 2, dashPhase);
            }
        }

        // Only a selected room id leads to the footprint preview. A selection that resolves to
        // nothing or to a corridor returns early.
        if (selectedRoomId is not { } roomId)
        {
            return;
        }

        var selected = world.FindStructure(roomId);
        if (selected is null || selected.IsCorridor)
        {
            return;
        }

        // No next tier means the room is already at its last tier, so no footprint is drawn.
        var nextTier = UpgradeSystem.GetNextTier(world, selected);
        if (nextTier is null)
        {
            return;
        }

        // The target footprint is anchored at the room's current top-left cell, so a larger tier
        // extends right and down from the existing room.
        var (nextW, nextH) = UpgradeSystem.GetTargetSize(selected, nextTier);
        int fx = selected.GridX * cell;
        int fy = selected.GridY * cell;
        int fw = nextW * cell;
        int fh = nextH * cell;
        Fill(sb, new Rectangle(fx, fy, fw, fh), new Color(96, 165, 250, 35));
        DrawDashedBorder(sb, new Rectangle(fx, fy, fw, fh), UiTheme.AccentBlue * 0.85f, 2, dashPhase);
    }

    /// <summary>
    /// Splits a structure's pixel rectangle into a cols by rows grid of small tiles and colors the
    /// first filled tiles as complete. Tile counts come from ConstructionVisualHelper, and zero or
    /// negative counts draw nothing.
    /// </summary>
    private void DrawConstructionSubgrid(
        SpriteBatch sb,
        int px,
        int py,
        int pw,
        int ph,
        int widthCells,
        int heightCells,
        float ratio,
        Color scaffold,
        Color complete)
    {
        var (cols, rows) = ConstructionVisualHelper.GetSubgridSize(widthCells, heightCells);
        if (cols <= 0 || rows <= 0)
        {
            return;
        }

        int filled = ConstructionVisualHelper.GetFilledSubcellCount(ratio, cols, rows);
        int gap = 1;
        // Tile size divides the space left after the 1 px gaps, rounded down, with a minimum of 1.
        // For pw = 96 and cols = 4, (96 - 5) / 4 = 22, so tiles start at px + 1, 23, 45 and 67,
        // and 7 px remain at the right.
        int inner = Math.Max(1, (pw - gap * (cols + 1)) / cols);
        int innerY = Math.Max(1, (ph - gap * (rows + 1)) / rows);
        for (int row = 0; row < rows; row++)
        {
            for (int col = 0; col < cols; col++)
            {
                // Tiles are indexed row-major, so completion fills the top row left to right
                // before moving down.
                int index = row * cols + col;
                int cx = px + gap + col * (inner + gap);
                int cy = py + gap + row * (innerY + gap);
                Color fill = index < filled ? complete : scaffold;
                Fill(sb, new Rectangle(cx, cy, inner, innerY), fill);
            }
        }
    }

    /// <summary>
    /// Draws staff, then SCP entities, for the viewed floor only, so SCP markers land above staff
    /// markers.
    /// </summary>
    private void DrawEntities(
        SpriteBatch sb,
        GameWorld world,
        MapLabelCollector labels,
        MarkerTextureCache? markers,
        Guid? selectedStaffId,
        string? selectedScpId,
        IReadOnlyCollection<Guid>? selectedStaffIds)
    {
        var viewFloor = world.Site.ViewFloor;
        foreach (var p in world.Personnel.Where(p => p.Floor == viewFloor))
        {
            // A staff member counts as selected if it is in the multi-selection or matches the
            // single selected id. Either is enough.
            bool selected = (selectedStaffIds is not null && selectedStaffIds.Contains(p.Id))
                || selectedStaffId == p.Id;
            DrawStaffMarker(sb, labels, markers, p.PosX, p.PosY, p.Type, p.Name, selected);
        }

        foreach (var scp in world.ScpEntities.Where(e => e.Floor == viewFloor))
        {
            var def = world.ScpRegistry.Get(scp.ScpDefinitionId);
            string name = def?.Name ?? scp.ScpDefinitionId;
            // Selection matches on definition id, so every entity sharing the selected definition
            // is highlighted.
            bool selected = selectedScpId == scp.ScpDefinitionId;
            DrawScpMarker(sb, labels, markers, scp, def, name, selected);
        }
    }

    /// <summary>
    /// Draws a 12 px square centred on the world position, with a border, a selection ring and a
    /// name label above.
    /// </summary>
    private void DrawStaffMarker(SpriteBatch sb, MapLabelCollector labels, MarkerTextureCache? markers, float x, float y, PersonnelType type, string name, bool selected)
    {
        var color = GetStaffColor(type);
        // Subtracting 6 centres the 12 px square on the position, so a staff member at (100, 50)
        // covers 94 to 105 by 44 to 55.
        int dx = (int)x - 6;
        int dy = (int)y - 6;
        // With marker textures the square is the Square12 texture, tinted, plus a darker 3 px
        // stripe on its left edge. Without them it is a plain tinted square.
        if (markers is not null)
        {
            sb.Draw(markers.Square12, new Rectangle(dx, dy, 12, 12), color);
            Fill(sb, new Rectangle(dx, dy, 3, 12), Color.Lerp(color, Color.Black, 0.35f));
        }
        else
        {
            Fill(sb, new Rectangle(dx, dy, 12, 12), color);
        }
        DrawBorder(sb, new Rectangle(dx, dy, 12, 12), Color.Black * 0.5f, 1);
        // The selection ring needs marker textures, but the full-name label above is drawn either
        // way.
        if (selected)
        {
            if (markers is not null)
            {
                sb.Draw(markers.Ring24, new Rectangle((int)x - 12, (int)y - 12, 24, 24), UiTheme.AccentBlue * 0.9f);
            }

            if (name.Length > 0)
            {
                labels.AddAboveCenter(name, x, y, 20f, color);
            }
        }
        else if (name.Length > 0)
        {
            // Unselected markers show at most the first four characters, set 16 px above instead
            // of 20. An empty name gets no label.
            string shortName = name.Length > 4 ? name[..4] : name;
            labels.AddAboveCenter(shortName, x, y, 16f, color);
        }
    }

    /// <summary>
    /// Maps each personnel type to a fixed marker color. Any type not listed here is drawn white.
    /// </summary>
    private static Color GetStaffColor(PersonnelType type) => type switch
    {
        PersonnelType.Scientist => new Color(245, 245, 245),
        PersonnelType.Security => new Color(140, 140, 145),
        PersonnelType.Engineer => new Color(139, 90, 43),
        PersonnelType.DClass => new Color(255, 153, 0),
        PersonnelType.Medic => new Color(100, 200, 220),
        _ => Color.White
    };

    /// <summary>
    /// Builds the SCP marker from the entity state and the animation timer: size pulse, body color,
    /// phase halo, movement trail, diamond body, border, selection ring and label.
    /// </summary>
    private void DrawScpMarker(SpriteBatch sb, MapLabelCollector labels, MarkerTextureCache? markers, ScpMapEntity scp, ScpDefinition? def, string name, bool selected)
    {
        // Only loose entities of the Entity kind, or with no definition, get loose styling.
        bool loose = scp.IsLoose && (def?.EntityKind == ScpEntityKind.Entity || def == null);
        // Names follow the enum values as they stand: Frozen sets burrowing, Enraged sets fleeing,
        // Lurking sets concealing.
        bool burrowing = scp.MovementPhase == ScpMovementPhase.Frozen;
        bool fleeing = scp.MovementPhase == ScpMovementPhase.Enraged;
        bool concealing = scp.MovementPhase == ScpMovementPhase.Lurking;
        bool blinkFlash =
            def?.MovementKind == ScpMovementKind.ObservationTeleport && scp.TeleportCooldown > 0.55f;

        // Loose markers start at 16 px and others at 14. The loose pulse factor swings between 0.7
        // and 1.0 at 5 radians per second.
        int baseSize = loose ? 16 : 14;
        // blinkFlash then multiplies by a further 0.95 to 1.35. For a loose entity with both sines
        // at 1, size = (int)(16 * 1.0 * 1.35) = 21.
        float pulse = loose ? 0.85f + 0.15f * MathF.Sin(_animTimer * 5f) : 1f;
        if (blinkFlash)
        {
            pulse *= 1.15f + 0.2f * MathF.Sin(_animTimer * 18f);
        }

        // The marker is re-centred on the position after sizing, so the pulse grows and shrinks it
        // about its centre.
        int size = (int)(baseSize * pulse);
        var bodyColor = burrowing
            ? new Color(140, 140, 145)
            : loose
                ? new Color(255, 40, 40)
                : new Color(180, 30, 30);
        int x = (int)scp.PosX - size / 2;
        int y = (int)scp.PosY - size / 2;

        // Fleeing and concealing are mutually exclusive halos. Fleeing gets a red square of
        // half-size 14 ± 4 at 8 rad/s, and concealing a grey square of half-size 12 ± 3.
        if (fleeing)
        {
            int bladeSize = 14 + (int)(4f * MathF.Sin(_animTimer * 8f));
            Fill(sb, new Rectangle((int)scp.PosX - bladeSize, (int)scp.PosY - bladeSize, bladeSize * 2, bladeSize * 2), new Color(255, 30, 30, 45));
        }
        else if (concealing)
        {
            int fogSize = 12 + (int)(3f * MathF.Sin(_animTimer * 5f));
            Fill(sb, new Rectangle((int)scp.PosX - fogSize, (int)scp.PosY - fogSize, fogSize * 2, fogSize * 2), new Color(160, 160, 170, 40));
        }

        // Only loose markers draw a trail. Trail samples come from TrailX and TrailY up to
        // TrailCount.
        if (loose && scp.TrailCount > 0)
        {
            for (int i = 0; i < scp.TrailCount; i++)
            {
                // Fade runs from 1 / TrailCount up to 1, so higher indices are more opaque and, at
                // 3 + i / 2 px, larger. With 4 samples, the last is 4 px at 0.5 opacity of the
                // body color.
                float fade = (float)(i + 1) / scp.TrailCount;
                int trailSize = 3 + i / 2;
                var trailColor = blinkFlash
                    ? new Color(220, 220, 230) * (0.25f + 0.45f * fade)
                    : bodyColor * (0.15f + 0.35f * fade);
                Fill(sb, new Rectangle((int)scp.TrailX[i] - trailSize / 2, (int)scp.TrailY[i] - trailSize / 2, trailSize, trailSize), trailColor);
            }
        }

        // Loose markers use the 18 px diamond texture and others the 14 px one. Either is
        // stretched to the pulsed size, and with no textures a filled square is drawn instead.
        var texture = markers is null
            ? null
            : loose
                ? markers.Diamond18
                : markers.Diamond14;
        if (texture is not null)
        {
            sb.Draw(texture, new Rectangle(x, y, size, size), bodyColor);
        }
        else
        {
            Fill(sb, new Rectangle(x, y, size, size), bodyColor);
        }

        DrawBorder(sb, new Rectangle(x, y, size, size), loose ? Color.Yellow : Color.Black, 1);
        if (selected && markers is not null)
        {
            sb.Draw(markers.Ring24, new Rectangle((int)scp.PosX - 12, (int)scp.PosY - 12, 24, 24), Color.Yellow * 0.9f);
        }

        // Selected SCPs get no text label. Unselected loose ones show their full name in red, and
        // others are cut to six characters in the label color.
        if (!selected)
        {
            string shortName = loose ? name : name.Length > 6 ? name[..6] : name;
            labels.AddBelowLeft(shortName, x, y + size + 2, loose ? Color.Red : MapVisualStyle.LabelColor);
        }
    }

    /// <summary>
    /// Shows a planned placement: green with an animated dashed border when valid, red with a solid
    /// border when invalid, plus a message under the footprint.
    /// </summary>
    private void DrawPreview(SpriteBatch sb, BuildPreview preview, int cell, MapLabelCollector labels)
    {
        int px = preview.GridX * cell;
        int py = preview.GridY * cell;
        int pw = preview.Width * cell;
        int ph = preview.Height * cell;
        bool valid = preview.IsValid;
        // pulse maps the sine to 0..1. Only valid previews use it, lightening the green border by
        // up to 40%.
        float pulse = (MathF.Sin(_animTimer * 6f) * 0.5f) + 0.5f;

        var fill = valid ? new Color(0, 200, 120, 60) : new Color(240, 70, 70, 60);
        var border = valid
            ? Color.Lerp(new Color(52, 211, 153), new Color(120, 255, 200), pulse * 0.4f)
            : new Color(248, 113, 113);

        Fill(sb, new Rectangle(px, py, pw, ph), fill);
        if (valid)
        {
            DrawDashedBorder(sb, new Rectangle(px, py, pw, ph), border, 2, (int)(_animTimer * 40f) % 12);
        }
        else
        {
            DrawBorder(sb, new Rectangle(px, py, pw, ph), border, 2);
        }

        // An invalid preview shows only its error message and a valid one only its info message.
        // An empty or null message leaves no label.
        if (!valid && !string.IsNullOrEmpty(preview.ErrorMessage))
        {
            labels.AddPreviewBelow(preview.ErrorMessage, px, py, pw, ph, new Color(248, 113, 113));
        }
        else if (valid && !string.IsNullOrEmpty(preview.InfoMessage))
        {
            labels.AddPreviewBelow(preview.InfoMessage, px, py, pw, ph, UiTheme.TextMuted);
        }
    }

    /// <summary>
    /// Four dashed strips inside the rectangle's edges share one phase. They start together at the
    /// top-left corner and move in step.
    /// </summary>
    private void DrawDashedBorder(SpriteBatch sb, Rectangle rect, Color color, int thickness, int phase)
    {
        DrawDashedLine(sb, rect.X, rect.Y, rect.Width, true, color, thickness, phase);
        DrawDashedLine(sb, rect.X, rect.Bottom - thickness, rect.Width, true, color, thickness, phase);
        DrawDashedLine(sb, rect.X, rect.Y, rect.Height, false, color, thickness, phase);
        DrawDashedLine(sb, rect.Right - thickness, rect.Y, rect.Height, false, color, thickness, phase);
    }

    /// <summary>
    /// Dashes are 6 px with 4 px gaps, so the pattern repeats every 10 px.
    /// </summary>
    private void DrawDashedLine(SpriteBatch sb, int x, int y, int length, bool horizontal, Color color, int thickness, int phase)
    {
        const int dashLength = 6;
        const int gapLength = 4;
        const int pattern = dashLength + gapLength;
        // Starting at -phase shifts the whole pattern backward, so the first dash can begin up to
        // phase pixels before x or y.
        for (int i = -phase; i < length; i += pattern)
        {
            // The last dash is cut to the remaining length. For length 15 at phase 0, dashes start
            // at 0 and 10, and the second is 5 px long.
            int drawLength = Math.Min(dashLength, length - i);
            if (drawLength <= 0)
            {
                continue;
            }

            var dash = horizontal
                ? new Rectangle(x + i, y, drawLength, thickness)
                : new Rectangle(x, y + i, thickness, drawLength);
            if (dash.Width > 0 && dash.Height > 0)
            {
                Fill(sb, dash, color);
            }
        }
    }

    /// <summary>
    /// Every rectangle here ends up as this one call. Empty or negative sizes return early, so
    /// callers can pass a computed width of zero without a check.
    /// </summary>
    private void Fill(SpriteBatch sb, Rectangle rect, Color color)
    {
        if (rect.Width <= 0 || rect.Height <= 0)
        {
            return;
        }

        // The 1 by 1 white pixel is scaled by the rectangle's size, so the tint color fills
        // exactly the rectangle's area at its top-left.
        sb.Draw(_pixel, new Vector2(rect.X, rect.Y),
            sourceRectangle: null, color, rotation: 0f, origin: Vector2.Zero,
            scale: new Vector2(rect.Width, rect.Height),
            effects: SpriteEffects.None, layerDepth: 0f);
    }

    /// <summary>
    /// Four strips inside the rectangle's edges. Strips overlap at the corners, so translucent
    /// colors look denser at the four corners.
    /// </summary>
    private void DrawBorder(SpriteBatch sb, Rectangle rect, Color color, int thickness)
    {
        Fill(sb, new Rectangle(rect.X, rect.Y, rect.Width, thickness), color);
        Fill(sb, new Rectangle(rect.X, rect.Bottom - thickness, rect.Width, thickness), color);
        Fill(sb, new Rectangle(rect.X, rect.Y, thickness, rect.Height), color);
        Fill(sb, new Rectangle(rect.Right - thickness, rect.Y, thickness, rect.Height), color);
    }

    /// <summary>
    /// Tints each assigned zone cell and then adds landmark labels. Cells whose zone maps to
    /// Transparent, including Unassigned, are skipped.
    /// </summary>
    private void DrawZoneOverlay(SpriteBatch sb, GameWorld world, int cell, MapLabelCollector labels, VisualSettings settings)
    {
        var zones = world.ZoneMap;
        for (int y = 0; y < zones.Height; y++)
        {
            for (int x = 0; x < zones.Width; x++)
            {
                var zone = zones.GetZone(x, y);
                var color = zone switch
                {
                    SiteZone.Administrative => MapVisualStyle.ZoneAdministrative,
                    SiteZone.Support => MapVisualStyle.ZoneSupport,
                    SiteZone.LightContainment => MapVisualStyle.ZoneLightContainment,
                    SiteZone.HeavyContainment => MapVisualStyle.ZoneHeavyContainment,
                    SiteZone.Entrance => MapVisualStyle.ZoneEntrance,
                    _ => Color.Transparent
                };

                // Pattern drawing is delegated to ZonePatternRenderer along with the
                // colorblind-pattern setting, so this method only picks the color.
                if (color.A > 0)
                {
                    var rect = new Rectangle(x * cell, y * cell, cell, cell);
                    var zoneType = zones.GetZone(x, y);
                    bool patterns = settings.ColorblindZonePatternsEnabled;
                    ZonePatternRenderer.DrawZoneCell(sb, _pixel, rect, zoneType, color, patterns);
                }
            }
        }

        DrawZoneLandmarks(sb, world, cell, labels);
    }

    /// <summary>
    /// Labels the administrative, support, light and heavy containment zones at their centroids.
    /// Entrance is not in the list and gets no landmark label.
    /// </summary>
    private void DrawZoneLandmarks(SpriteBatch sb, GameWorld world, int cell, MapLabelCollector labels)
    {
        var landmarkZones = new[]
        {
            SiteZone.Administrative,
            SiteZone.Support,
            SiteZone.LightContainment,
            SiteZone.HeavyContainment
        };

        foreach (var zone in landmarkZones)
        {
            // A zone with zero capacity has no centroid to label and is skipped.
            if (world.ZoneMap.GetZoneCapacity(zone) == 0)
            {
                continue;
            }

            var (cx, cy) = world.ZoneMap.GetZoneCentroid(zone);
            var name = SiteZoneHelper.GetDisplayName(zone);
            labels.AddTopLeft(name, cx * cell + 8, cy * cell + 8, MapVisualStyle.LabelColor);
        }
    }

    /// <summary>
    /// Draws the zone-paint brush footprint in the target zone's color, clipped to the map, with a
    /// white outline of the full brush size.
    /// </summary>
    private void DrawZoneBrushPreview(SpriteBatch sb, GameWorld world, int cell, SiteZone zone, int brushSize, int cx, int cy)
    {
        // The brush is a square of brushSize cells starting half a brush up and left of the cursor
        // cell. Size 3 at (10, 4) covers x 9 to 11 and y 3 to 5. Size 4 at (10, 4) covers x 8 to
        // 11 and y 2 to 5, with one more cell before the cursor than after it.
        int half = brushSize / 2;
        var fill = zone switch
        {
            SiteZone.Administrative => new Color(66, 126, 234, 90),
            SiteZone.Support => new Color(160, 174, 192, 90),
            SiteZone.LightContainment => new Color(72, 187, 120, 100),
            SiteZone.HeavyContainment => new Color(155, 44, 44, 110),
            SiteZone.Entrance => new Color(236, 201, 75, 90),
            _ => new Color(120, 120, 120, 70)
        };

        int startX = cx - half;
        int startY = cy - half;
        for (int dy = 0; dy < brushSize; dy++)
        {
            for (int dx = 0; dx < brushSize; dx++)
            {
                int gx = startX + dx;
                int gy = startY + dy;
                // Cells off the map are skipped, but the outline below still uses the unclipped
                // extent, so near an edge it can run past the map.
                if (gx < 0 || gy < 0 || gx >= world.Map.Width || gy >= world.Map.Height)
                {
                    continue;
                }

                Fill(sb, new Rectangle(gx * cell, gy * cell, cell, cell), fill);
            }
        }

        var outline = new Rectangle(startX * cell, startY * cell, brushSize * cell, brushSize * cell);
        DrawBorder(sb, outline, Color.White * 0.75f, 2);
    }
}
