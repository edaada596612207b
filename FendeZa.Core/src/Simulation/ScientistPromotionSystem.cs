/*
 * Decides and applies promotion of scientists to senior rank. CanPromote checks its conditions in
 * a fixed order and returns the first failing reason. TryPromote looks up the person by id and
 * reruns CanPromote. It then sets the rank, raises salary by 12% and logs an event. The counting
 * and label helpers treat a person as senior only when they are also of Scientist type.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>
/// 科研「高级研究员」轻量晋升（与 NPC 生命周期分离，仅存于 <see cref="StaffMember.ScientistRank"/>）。
/// 条件：留任期满 + 健康/心智达标 + 可用实验室（见 <see cref="CanPromote"/>）。
/// </summary>
public static class ScientistPromotionSystem
{
    private const int TenureDays = 21;
    private const int MinutesPerDay = 1440;

    /// <summary>
    /// 判定是否满足高级研究员提拔条件；<paramref name="reason"/> 返回人可读的未满足原因。
    /// </summary>
    public static bool CanPromote(GameWorld world, StaffMember scientist, out string reason)
    {
        // Reason stays null when every check passes.
        reason = null;
        if (scientist.Type != PersonnelType.Scientist)
        {
            reason = "仅科研人员可提拔为高级研究员。";
            return false;
        }
        if (scientist.ScientistRank == ScientistRank.Senior)
        {
            reason = "已是高级研究员。";
            return false;
        }
        if (scientist.Health < 70f || scientist.MentalState < 65f)
        {
            reason = "该科研人员健康或心智未达标。";
            return false;
        }
        if (TraumaChainSystem.BlocksDuty(scientist))
        {
            reason = "该科研人员处于创伤休假或康复期。";
            return false;
        }
        if (world.EthicsCensureLevel >= 2)
        {
            reason = "伦理训诫期间暂停科研晋升。";
            return false;
        }
        // Tenure is 21 × 1440 = 30240 minutes. Someone hired at minute 1000 qualifies from minute
        // 31240.
        if (world.GameMinute - scientist.HiredAtMinute < TenureDays * MinutesPerDay)
        {
            reason = $"科研在岗未满 {TenureDays} 天。";
            return false;
        }
        // At least one powered room must exist whose definition carries the Research tag. Rooms
        // whose definition lookup returns null do not count.
        if (!world.GetAllRooms().Any(r => r.Powered && world.RoomRegistry.GetRoom(r.DefinitionId) is { } d && d.Tags.HasFlag(RoomTags.Research)))
        {
            reason = "需要通电的科研实验室。";
            return false;
        }
        return true;
    }

    /// <summary>
    /// 尝试晋升科研人员为高级研究员；满足条件则应用晋升并触发对应研究特权。
    /// </summary>
    public static bool TryPromote(GameWorld world, Guid scientistId)
    {
        var person = world.Personnel.FirstOrDefault(p => p.Id == scientistId);
        if (person == null) return false;
        if (!CanPromote(world, person, out _)) return false;

        person.ScientistRank = ScientistRank.Senior;
        // The cast truncates the raise. 1000 becomes 1120, and 999 becomes 1118 (from 1118.88).
        person.Salary = (int)(person.Salary * 1.12f);
        world.AddEvent("科研晋升", $"{person.Name} 已晋升为高级研究员，可牵头特殊课题。", GameEventSeverity.Info);
        return true;
    }

    public static int CountSeniorScientists(GameWorld world) =>
        world.Personnel.Count(p => p.Type == PersonnelType.Scientist && p.ScientistRank == ScientistRank.Senior);

    public static bool HasSeniorScientist(GameWorld world) => CountSeniorScientists(world) > 0;

    public static string RankLabel(StaffMember person) =>
        person.Type == PersonnelType.Scientist && person.ScientistRank == ScientistRank.Senior
            ? "高级研究员"
            : "";
}
