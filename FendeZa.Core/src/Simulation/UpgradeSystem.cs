/*
 * Manages room upgrades: it picks a room's next tier, checks whether the room may and can grow
 * into its rotated target size, charges the cost up front, and hands the work to
 * ConstructionSystem. When the work is done, CompletePendingUpgrade resizes the map footprint,
 * adds the tier's bonuses, and refreshes power and projected income. If the area is blocked at
 * completion time, work is rolled back by one day's worth of minutes for a retry. Effective power,
 * maintenance and staffing values are the definition's base plus the bonuses added over completed
 * tiers.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

public static class UpgradeSystem
{
    private const int RetryDelayMinutes = 1440;

    /// <summary>需「中层扩建协议」（tech.site.expansion）后才能指派升级的设施。</summary>
    private static readonly HashSet<string> ExpansionGatedUpgradeRooms = new(StringComparer.Ordinal)
    {
        "room.utility.water",
        "room.storage.warehouse",
        "room.medical.clinic",
        "room.security.post",
        "room.power.hydro",
    };

    /// <summary>
    /// UpgradeLevel doubles as the index of the next tier, so level 0 builds tier 0 and a level
    /// equal to the tier count means fully upgraded.
    /// </summary>
    public static RoomUpgradeTier? GetNextTier(GameWorld world, PlacedStructure room)
    {
        var def = world.RoomRegistry.GetRoom(room.DefinitionId);
        if (def == null || def.UpgradeTiers.Length == 0)
            return null;
        if (room.UpgradeLevel >= def.UpgradeTiers.Length)
            return null;
        return def.UpgradeTiers[room.UpgradeLevel];
    }

    public static (int width, int height) GetTargetSize(PlacedStructure room, RoomUpgradeTier tier)
    {
        return BuildService.GetRotatedSize(tier.TargetWidth, tier.TargetHeight, room.Rotation);
    }

    /// <summary>
    /// Tests the rotated target size at the room's current grid origin, passing the room's own
    /// instance id to CanPlace.
    /// </summary>
    public static bool CanFitExpansion(GameWorld world, PlacedStructure room, RoomUpgradeTier tier)
    {
        var (w, h) = GetTargetSize(room, tier);
        var floor = world.GetStructureFloor(room.InstanceId);
        var map = world.Site.GetMap(floor);
        return map.CanPlace(room.DefinitionId, room.GridX, room.GridY, w, h, room.IsCorridor, room.InstanceId);
    }

    /// <summary>
    /// Checks run in a fixed order and the first failure's message is returned: corridor, already
    /// upgrading, max tier, tech gate, space, then balance. Passing checkBalance false skips only
    /// the cost check.
    /// </summary>
    public static (bool ok, string? error) CanUpgrade(GameWorld world, PlacedStructure room, bool checkBalance = true)
    {
        if (room.IsCorridor)
            return (false, "走廊无法升级。");
        if (room.IsUpgrading)
            return (false, "设施正在升级中。");

        var tier = GetNextTier(world, room);
        if (tier == null)
            return (false, "已达最高等级。");

        if (ExpansionGatedUpgradeRooms.Contains(room.DefinitionId) &&
            !world.UnlockedTechs.Contains("tech.site.expansion"))
        {
            return (false, "需先研究「中层扩建协议」。");
        }

        if (!CanFitExpansion(world, room, tier))
            return (false, "扩建空间不足，请清理目标区域后再试。");

        if (checkBalance && world.Balance < tier.Cost)
            return (false, $"余额不足（需要 ¥{tier.Cost:N0}）。");
        return (true, null);
    }

    public static bool TryStartUpgrade(GameWorld world, Guid roomId)
    {
        var room = world.FindStructure(roomId);
        if (room == null)
            return false;

        var (ok, error) = CanUpgrade(world, room);
        if (!ok)
        {
            if (error != null)
                world.AddEvent("设施升级", error, GameEventSeverity.Warning, GameEventCategory.Unknown);
            return false;
        }

        var tier = GetNextTier(world, room)!;

        // The balance is reduced by whatever the budget system returns for this construction
        // spend, before any work happens.
        world.Balance -= ProjectBudgetSystem.DeductSpend(
            world,
            ProjectBudgetCategory.Construction,
            tier.Cost);
        ConstructionSystem.BeginUpgrade(room, tier.DurationMinutes);

        var (w, h) = GetTargetSize(room, tier);
        var def = world.RoomRegistry.GetRoom(room.DefinitionId);
        world.AddEvent("设施升级",
            $"{def?.Name ?? "设施"} 开始扩建至 {w}×{h}，需工程组施工 {FormatDuration(tier.DurationMinutes)}。",
            GameEventSeverity.Info, GameEventCategory.Unknown);
        return true;
    }

    public static void CompletePendingUpgrade(GameWorld world, PlacedStructure room)
    {
        CompleteUpgrade(world, room);
    }

    /// <summary>
    /// Applies the tier at the current UpgradeLevel, the same one that was paid for, and increments
    /// the level only after the bonuses are added.
    /// </summary>
    private static void CompleteUpgrade(GameWorld world, PlacedStructure room)
    {
        var tier = GetNextTier(world, room);
        // With no tier left, the construction state is cleared without applying anything.
        if (tier == null)
        {
            room.ConstructionKind = ConstructionKind.None;
            room.WorkRequiredMinutes = 0;
            room.WorkDoneMinutes = 0;
            room.UpgradeCompleteAtMinute = 0;
            return;
        }

        if (!CanFitExpansion(world, room, tier))
        {
            // Leaves 1440 work minutes remaining, so a job needing 2880 restarts at 1440 done;
            // jobs shorter than 1440 go back to zero.
            room.WorkDoneMinutes = Math.Max(0, room.WorkRequiredMinutes - RetryDelayMinutes);
            var def0 = world.RoomRegistry.GetRoom(room.DefinitionId);
            world.AddEvent("设施升级受阻",
                $"{def0?.Name ?? "设施"} 扩建区域被占用，工程组将在 1 游戏日后重试。请清理周围空间。",
                GameEventSeverity.Warning, GameEventCategory.Unknown);
            return;
        }

        var (newW, newH) = GetTargetSize(room, tier);
        var floor = world.GetStructureFloor(room.InstanceId);
        var map = world.Site.GetMap(floor);
        // Resizing can still fail after the fit check, so it uses the same rollback.
        if (!map.ResizeStructure(room.InstanceId, newW, newH, room.InstanceId))
        {
            room.WorkDoneMinutes = Math.Max(0, room.WorkRequiredMinutes - RetryDelayMinutes);
            world.AddEvent("设施升级受阻", "扩建失败，工程组将在 1 游戏日后重试。",
                GameEventSeverity.Warning, GameEventCategory.Unknown);
            return;
        }

        // Bonuses accumulate across tiers and feed the GetEffective* helpers below.
        room.BonusPowerDraw += tier.PowerDrawBonus;
        room.BonusMaintenance += tier.MaintenanceBonus;
        room.BonusStaffRequired += tier.StaffRequiredBonus;
        room.BonusResearchSpeed += tier.ResearchSpeedBonus;
        room.UpgradeLevel++;
        room.ConstructionKind = ConstructionKind.None;
        room.WorkRequiredMinutes = 0;
        room.WorkDoneMinutes = 0;
        room.UpgradeCompleteAtMinute = 0;

        AssetDepreciationSystem.OnStructureUpgraded(world, room);

        var def = world.RoomRegistry.GetRoom(room.DefinitionId);
        world.AddEvent("设施升级完成",
            $"{def?.Name ?? "设施"} 已扩建至 {newW}×{newH}。",
            GameEventSeverity.Info, GameEventCategory.Unknown);
        // Power and projected income are recomputed only after the size and bonuses have changed.
        PowerSystem.Update(world);
        IncomeBreakdownSystem.UpdateProjectedIncome(world);
    }

    public static int GetEffectivePowerDraw(RoomDefinition def, PlacedStructure room) =>
        def.PowerDraw + room.BonusPowerDraw;

    public static int GetEffectiveMaintenance(RoomDefinition def, PlacedStructure room) =>
        def.MaintenanceCost + room.BonusMaintenance;

    public static int GetEffectiveStaffRequired(RoomDefinition def, PlacedStructure room) =>
        def.StaffRequired + room.BonusStaffRequired;

    /// <summary>
    /// Returns 0 when no upgrade is in progress; otherwise the estimate comes from
    /// ConstructionSystem.
    /// </summary>
    public static int GetRemainingMinutes(GameWorld world, PlacedStructure room)
    {
        if (!room.IsUpgrading)
            return 0;
        return ConstructionSystem.EstimateRemainingMinutes(world, room);
    }

    /// <summary>
    /// Truncates to the largest whole unit: 2000 minutes gives 1 game day, 90 gives 1 hour, 45
    /// gives 45 minutes.
    /// </summary>
    public static string FormatDuration(int minutes)
    {
        var days = minutes / 1440;
        if (days >= 1)
            return $"{days} 游戏日";
        var hours = minutes / 60;
        if (hours < 1)
            return $"{minutes} 分钟";
        return $"{hours} 小时";
    }
}
