/*
 * Decides whether a security staff member may become a task force candidate and, if so, converts
 * them. CanPromote runs its checks in a fixed order and reports the first failing one as the
 * reason. TryPromote looks the member up and reruns those checks. It then rewrites the member's
 * type, training and duty fields and posts an event.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Mtf;

public static class MtfPromotionSystem
{
    public static bool CanPromote(GameWorld world, StaffMember security, out string? reason)
    {
        reason = null;
        if (security.Type != PersonnelType.Security)
        {
            reason = "仅安保人员可提拔为特遣候选。";
            return false;
        }

        if (!world.UnlockedTechs.Contains("tech.mtf.program"))
        {
            reason = "需先完成「站点特遣队计划」科研。";
            return false;
        }

        if (MtfHelper.CountMtfPersonnel(world) >= MtfHelper.GetBarracksCapacity(world))
        {
            reason = "MTF 营房编制已满。";
            return false;
        }

        if (security.Health < 70f || security.MentalState < 60f)
        {
            reason = "该安保人员健康或心智未达标。";
            return false;
        }

        if (TraumaChainSystem.BlocksDuty(security))
        {
            reason = "该安保人员处于创伤休假或康复期。";
            return false;
        }

        if (world.EthicsCensureLevel >= 2)
        {
            reason = "伦理训诫期间暂停 MTF 提拔。";
            return false;
        }

        // A zero stamp is treated as unset. The first check that gets this far records the current
        // minute, so the seven-day wait counts from then, and a member who fails an earlier rule
        // is not stamped by that call.
        if (security.MtfPromotedAtMinute == 0)
        {
            security.MtfPromotedAtMinute = world.GameMinute;
        }

        // 10080 minutes is 7 × 1440, seven game days; e.g. a member stamped at minute 5000
        // qualifies from minute 15080.
        if (world.GameMinute - security.MtfPromotedAtMinute < 10080L)
        {
            reason = $"安保在岗未满 {7} 天。";
            return false;
        }

        if (!MtfHelper.GetPoweredMtfRooms(world, RoomTags.MtfTraining).Any())
        {
            reason = "需要通电的训练场。";
            return false;
        }

        return true;
    }

    public static bool TryPromote(GameWorld world, Guid securityId)
    {
        var member = world.Personnel.FirstOrDefault(p => p.Id == securityId);
        if (member == null)
            return false;

        if (!CanPromote(world, member, out _))
            return false;

        member.Type = PersonnelType.MtfCandidate;
        member.MtfTrainingProgress = 0f;
        member.MtfReadiness = 30f;
        member.State = PersonnelState.Working;
        member.CassieDirective = Cassie.CassieDirective.None;
        member.HasManualOrder = false;
        // If no powered barracks exists, HomeRoomId keeps its previous value.
        var barracks = MtfHelper.GetPoweredMtfRooms(world, RoomTags.MtfBarracks).FirstOrDefault();
        if (barracks != null)
            member.HomeRoomId = barracks.InstanceId;

        world.AddEvent("MTF 提拔", $"{member.Name} 已入选特遣队候选，前往训练场报到。", GameEventSeverity.Info, Events.GameEventCategory.Unknown);
        return true;
    }
}
