using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>
/// 关键岗位冗余与人事脆弱性：总控室与伦理办的主岗/B 角及缺员影响。
/// </summary>
public static class CriticalPostRedundancySystem
{
    public const string ControlRoomId = "room.management.control";
    public static readonly string EthicsRoomId = "room.admin.ethics";
    /// <summary>
    /// Game day of the last announcement, where -1 means none has been made yet.
    /// </summary>
    private static int _lastAlertDay = -1;

    public static void Reset() => _lastAlertDay = -1;

    /// <summary>
    /// Validates the room, its kind and the staff type before changing anything. It then clears any
    /// other backup of that room instance, so each instance has at most one backup. A staff member
    /// holds a single backup field, so this also replaces any earlier backup assignment they had to
    /// another room.
    /// </summary>
    public static bool TrySetBackup(GameWorld world, StaffMember staff, Guid roomInstanceId, out string? message)
    {
        message = null;
        var room = world.FindStructure(roomInstanceId);
        if (room is null)
        {
            message = "设施不存在。";
            return false;
        }

        if (room.DefinitionId != ControlRoomId && room.DefinitionId != EthicsRoomId)
        {
            message = "仅总控室与伦理办可指定 B 角。";
            return false;
        }

        if (staff.Type == PersonnelType.DClass)
        {
            message = "D 级人员不可担任关键岗位 B 角。";
            return false;
        }

        foreach (var other in world.Personnel.Where(p => p.CriticalBackupForRoomId == roomInstanceId))
            other.CriticalBackupForRoomId = null;

        staff.CriticalBackupForRoomId = roomInstanceId;
        var roomName = world.RoomRegistry.GetRoom(room.DefinitionId)?.Name ?? room.DefinitionId;
        message = $"已将 {staff.Name} 设为 {roomName} B 角。";
        world.AddEvent("关键岗位", message, GameEventSeverity.Info);
        return true;
    }

    public static void ClearBackup(StaffMember staff)
        => staff.CriticalBackupForRoomId = null;

    /// <summary>
    /// Takes the first person whose home room is any instance of the given definition. When several
    /// people qualify, the primary depends on personnel order.
    /// </summary>
    public static StaffMember? GetPrimary(GameWorld world, string roomDefinitionId)
        => world.Personnel.FirstOrDefault(p =>
            p.HomeRoomId != null
            && world.FindStructure(p.HomeRoomId.Value)?.DefinitionId == roomDefinitionId);

    public static StaffMember? GetBackup(GameWorld world, string roomDefinitionId)
    {
        // Only the first room instance of the definition is looked at, so a backup assigned to a
        // second instance of the same kind is not found here.
        var room = world.GetAllRooms().FirstOrDefault(r => r.DefinitionId == roomDefinitionId);
        if (room is null)
            return null;
        return world.Personnel.FirstOrDefault(p => p.CriticalBackupForRoomId == room.InstanceId);
    }

    /// <summary>
    /// Fails for a missing, evacuated, dead or critically injured person, or one whom trauma keeps
    /// off duty. Medics count as available even when off shift, while everyone else must be on
    /// duty.
    /// </summary>
    public static bool IsStaffAvailable(StaffMember? person, GameWorld world)
    {
        if (person is null || person.Evacuated)
            return false;
        if (person.Health <= 0f || person.Injury >= InjuryLevel.Critical)
            return false;
        if (TraumaChainSystem.BlocksDuty(person))
            return false;
        if (!ShiftScheduleSystem.IsOnDuty(person, world) && person.Type != PersonnelType.Medic)
            return false;
        return true;
    }

    public static bool IsControlRoomUnderstaffed(GameWorld world)
    {
        // Without a powered control room there is nothing to staff, so the room is not counted as
        // understaffed.
        var haveRoom = world.GetAllRooms().Any(r => r.DefinitionId == ControlRoomId && r.Powered);
        if (!haveRoom)
            return false;

        var primary = GetPrimary(world, ControlRoomId);
        var backup = GetBackup(world, ControlRoomId);
        return !IsStaffAvailable(primary, world) && !IsStaffAvailable(backup, world);
    }

    public static bool IsEthicsOfficeUnderstaffed(GameWorld world)
    {
        if (!EthicsSystem.HasEthicsOffice(world))
            return false;

        var primary = GetPrimary(world, EthicsRoomId);
        var backup = GetBackup(world, EthicsRoomId);
        return !IsStaffAvailable(primary, world) && !IsStaffAvailable(backup, world);
    }

    /// <summary>CASSIE 冷却倍率。</summary>
    public static float GetCassieCooldownMultiplier(GameWorld world)
        => IsControlRoomUnderstaffed(world) ? 1.5f : 1f;

    /// <summary>总控室缺员时阻止弹头准备。</summary>
    public static bool BlocksWarheadPrep(GameWorld world)
        => IsControlRoomUnderstaffed(world);

    /// <summary>伦理办缺员时截止期限缩短（天）。</summary>
    public static int GetEthicsDeadlineReductionDays(GameWorld world)
        => IsEthicsOfficeUnderstaffed(world) ? 3 : 0;

    /// <summary>
    /// Acts only when the game clock sits exactly on a multiple of 1440 minutes. Example:
    /// GameMinute 2880 is checked, but a tick landing on 2890 is not.
    /// </summary>
    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0)
            return;

        if (world.GameMinute % 1440 != 0L)
            return;

        var cassieBad = IsControlRoomUnderstaffed(world);
        var ethicsBad = IsEthicsOfficeUnderstaffed(world);
        if (!cassieBad && !ethicsBad)
            return;

        // Stops a second announcement from being queued within the same game day.
        if (_lastAlertDay == world.GameDay)
            return;

        _lastAlertDay = world.GameDay;
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = "HR-RED-01",
            Headline = "人事通告",
            Message = "关键岗位主岗与 B 角均缺员，站点运营效率下降。",
            Priority = CassiePriority.Warning,
            GameMinute = world.GameMinute
        }, "hr.red.understaff", 1440);
    }

    public static string GetRoomRedundancySummary(GameWorld world, string roomDefinitionId)
    {
        var primary = GetPrimary(world, roomDefinitionId);
        var backup = GetBackup(world, roomDefinitionId);
        var primaryOk = IsStaffAvailable(primary, world);
        var backupOk = IsStaffAvailable(backup, world);
        // The primary shows a name only when available and shows the understaffed marker
        // otherwise. The backup shows its name whether available or not, and shows the
        // not-assigned text only when none is set.
        return $"主岗 {(primaryOk ? primary?.Name ?? "—" : "缺员")} · B角 {(backupOk ? backup?.Name ?? "—" : backup?.Name ?? "未指定")}";
    }
}
