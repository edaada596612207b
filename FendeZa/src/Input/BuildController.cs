/*
 * Holds the build and demolish mode picked in the UI and turns a grid cell into a BuildPreview
 * with validity, error and info text. Placement and demolition go to BuildService, and the power
 * system is recomputed after each success. Preview checks run in a fixed order, and most later
 * checks run only while placement is still allowed. The checkpoint and budget checks then override
 * the result.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using FendeZa.Core.Build;
using FendeZa.Core.Simulation;
using FendeZa.Rendering;

namespace FendeZa.Input;

public sealed class BuildController
{
    private readonly BuildService _buildService = new();

    public string? SelectedDefinitionId { get; private set; }
    public bool IsCorridorMode { get; private set; }
    public int Rotation { get; private set; }
    public bool IsBuildMode { get; private set; }
    public bool IsDemolishMode { get; private set; }

    /// <summary>
    /// Each new selection starts unrotated and leaves demolish mode.
    /// </summary>
    public void SelectBuild(string definitionId, bool isCorridor)
    {
        SelectedDefinitionId = definitionId;
        IsCorridorMode = isCorridor;
        IsBuildMode = true;
        IsDemolishMode = false;
        Rotation = 0;
    }

    public void EnterDemolishMode()
    {
        IsDemolishMode = true;
        IsBuildMode = false;
        SelectedDefinitionId = null;
    }

    public void Cancel()
    {
        IsBuildMode = false;
        IsDemolishMode = false;
        SelectedDefinitionId = null;
    }

    /// <summary>
    /// Cycles through 0 to 3 quarter turns; 3 wraps to 0.
    /// </summary>
    public void Rotate() => Rotation = (Rotation + 1) % 4;

    public BuildPreview? GetPreview(GameWorld world, int gridX, int gridY)
    {
        if (!IsBuildMode || SelectedDefinitionId == null)
            return null;

        int w, h;
        RoomDefinition? roomDef = null;

        if (IsCorridorMode)
        {
            // Corridors always occupy a single cell and ignore rotation.
            w = h = 1;
        }
        else
        {
            roomDef = world.RoomRegistry.GetRoom(SelectedDefinitionId);
            if (roomDef == null) return null;
            (w, h) = BuildService.GetRotatedSize(roomDef.DefaultWidth, roomDef.DefaultHeight, Rotation);
        }

        bool canPlace = world.Map.CanPlace(SelectedDefinitionId, gridX, gridY, w, h, IsCorridorMode);
        string? error = null;
        bool isCheckpoint = roomDef?.Tags.HasFlag(RoomTags.Checkpoint) == true;

        if (roomDef != null)
        {
            // The per-site limit runs even when the map check failed, and replaces any error with
            // its reason.
            var sectorCheck = BuildAvailability.CheckMaxPerSite(world, roomDef);
            if (!sectorCheck.Ok)
            {
                canPlace = false;
                error = sectorCheck.Reason;
            }

            if (canPlace && roomDef.RequiredFloor is SiteFloor requiredFloor && requiredFloor != world.Site.ViewFloor)
            {
                canPlace = false;
                error = $"仅限{SiteFloorHelper.GetDisplayName(requiredFloor)}";
            }

            if (canPlace && roomDef.Tags.HasFlag(RoomTags.RequiresStorageAdjacency) &&
                !world.Map.HasAdjacentStorage(gridX, gridY, w, h, world.RoomRegistry))
            {
                canPlace = false;
                error = "需邻接仓储室";
            }

            if (canPlace)
            {
                var powerCheck = PowerPlacementHelper.Check(world, roomDef, world.Site.ViewFloor, gridX, gridY, w, h);
                if (!powerCheck.Ok)
                {
                    canPlace = false;
                    error = powerCheck.Error;
                }
            }

            if (canPlace && VerticalConnectorSystem.IsVerticalLink(roomDef) &&
                !VerticalConnectorSystem.CanPlaceConnector(world, SelectedDefinitionId, world.Site.ViewFloor, gridX, gridY))
            {
                canPlace = false;
                error = "该位置无法放置竖井";
            }
        }

        // For checkpoints the map's own result is replaced. The footprint must fully cover
        // corridor and then sit on a junction of two zones.
        if (isCheckpoint)
        {
            canPlace = CheckpointPlacementHelper.CanReplaceCorridorFootprint(world.Map, gridX, gridY, w, h);
            if (!canPlace) error = "需完整覆盖走廊";
            else if (!CheckpointPlacementHelper.IsZoneJunction(world.ZoneMap, gridX, gridY, w, h))
            {
                canPlace = false;
                error = "需位于两区域交界";
            }
        }
        else if (!canPlace)
        {
            // ??= keeps a more specific message set by an earlier room check.
            error ??= "无法放置于此";
        }
        else if (!IsCorridorMode)
        {
            // Corridor adjacency is only required once any corridor exists, so the first room can
            // go anywhere.
            bool hasCorridors = world.Map.Structures.Any(s => s.IsCorridor);
            if (hasCorridors && !world.Map.HasAdjacentCorridor(gridX, gridY, w, h))
            {
                canPlace = false;
                error = "需邻接走廊";
            }
        }

        // Budget is checked even for a blocked spot, and its message takes priority over all
        // others.
        bool hasBudget = HasBudget(world, gridX, gridY, w, h, roomDef);
        if (!hasBudget)
        {
            error = GetBudgetError(world, gridX, gridY, w, h, roomDef);
            canPlace = false;
        }

        int buildMinutes = ConstructionSystem.GetRequiredWorkMinutes(world, SelectedDefinitionId, IsCorridorMode);
        string? info = null;
        if (canPlace && hasBudget)
        {
            info = $"施工 {ConstructionSystem.FormatDuration(buildMinutes)} · 需工程组工作中推进";
            // A room that passes through several floors shows every floor and a build time per
            // floor.
            if (roomDef != null &&
                VerticalConnectorSystem.TryPlanVerticalPenetration(world, SelectedDefinitionId,
                    world.Site.ViewFloor, gridX, gridY, w, h, out var penPlan) &&
                penPlan.PlacementFloors.Count > 1)
            {
                var floors = string.Join("—",
                    penPlan.PlacementFloors.Select(SiteFloorHelper.GetDisplayName));
                info = $"贯通 {floors} · 施工 {ConstructionSystem.FormatDuration(buildMinutes)}/层 · 需工程组工作中推进";
            }
        }

        return new BuildPreview
        {
            GridX = gridX, GridY = gridY,
            Width = w, Height = h,
            IsValid = canPlace && hasBudget,
            ErrorMessage = error,
            InfoMessage = info
        };
    }

    public (string? Error, string? Warning) TryPlace(GameWorld world, int gridX, int gridY)
    {
        if (!IsBuildMode || SelectedDefinitionId == null)
            return (null, null);

        var result = _buildService.TryPlace(world, SelectedDefinitionId, gridX, gridY, Rotation, IsCorridorMode);
        // Power is recomputed only after a successful placement.
        if (result.Success)
            PowerSystem.Update(world);
        return result.Success ? (null, result.Warning) : (result.Error, null);
    }

    public bool TryDemolish(GameWorld world, int gridX, int gridY, out decimal refund)
    {
        refund = 0;
        // Demolition targets whatever structure covers the clicked cell, by instance id; an empty
        // cell returns false with refund 0.
        var structure = world.Map.GetStructureAt(gridX, gridY);
        if (structure == null) return false;

        bool success = _buildService.TryDemolish(world, structure.InstanceId, out refund);
        if (success)
            PowerSystem.Update(world);
        return success;
    }

    private bool HasBudget(GameWorld world, int gridX, int gridY, int width, int height, RoomDefinition? roomDef)
    {
        if (SelectedDefinitionId == null) return false;

        // An unknown definition costs int.MaxValue, so the balance check below fails.
        int baseCost = !IsCorridorMode
            ? roomDef?.Cost ?? int.MaxValue
            : world.RoomRegistry.GetCorridor(SelectedDefinitionId)?.Cost ?? int.MaxValue;

        if (roomDef != null &&
            VerticalConnectorSystem.TryPlanVerticalPenetration(world, SelectedDefinitionId,
                world.Site.ViewFloor, gridX, gridY, width, height, out var pen))
        {
            // Multi-floor placement pays per floor; for example a 5,000 room over 3 floors needs
            // 15,000.
            return world.Balance >= baseCost * pen.PlacementFloors.Count;
        }

        return world.Balance >= baseCost;
    }

    private string GetBudgetError(GameWorld world, int gridX, int gridY, int width, int height, RoomDefinition? roomDef)
    {
        if (SelectedDefinitionId == null) return "预算不足";
        // Cost is worked out the same way as in HasBudget so the message matches the check.
        int baseCost = !IsCorridorMode
            ? roomDef?.Cost ?? int.MaxValue
            : world.RoomRegistry.GetCorridor(SelectedDefinitionId)?.Cost ?? int.MaxValue;
        if (roomDef != null &&
            VerticalConnectorSystem.TryPlanVerticalPenetration(world, SelectedDefinitionId,
                world.Site.ViewFloor, gridX, gridY, width, height, out var pen) &&
            pen.PlacementFloors.Count > 1)
        {
            int total = baseCost * pen.PlacementFloors.Count;
            return $"预算不足（贯通 {pen.PlacementFloors.Count} 层需 ¥{total:N0}）";
        }

        return "预算不足";
    }
}
