/*
 * Fills open squad slots by promoting an unassigned security member into an accelerated candidate
 * tied to that squad. TryRequestReplacement checks the squad's slots and prerequisites, picks one
 * candidate and promotes them through MtfPromotionSystem. Only after that does it tag the
 * candidate and consume a slot. When a tagged candidate graduates, OnCandidateGraduated clears the
 * tags and tries to place them in the target squad.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Mtf;

/// <summary>
/// 特遣队替补兵自动补员。
/// </summary>
public static class MtfReplacementSystem
{
    public static bool CanRequestReplacement(GameWorld world, MtfSquad squad, out string? reason)
    {
        reason = null;
        if (squad.PendingReplacementSlots <= 0)
        {
            reason = "无待补替补名额。";
            return false;
        }

        if (!world.UnlockedTechs.Contains("tech.mtf.program"))
        {
            reason = "尚未解锁站点特遣队计划。";
            return false;
        }

        if (!MtfHelper.GetPoweredMtfRooms(world, RoomTags.MtfTraining).Any())
        {
            reason = "需要通电的训练场。";
            return false;
        }

        if (!world.Personnel.Any(p => p.Type == PersonnelType.Security && p.MtfSquadId == null))
        {
            reason = "无可用安保人员提拔为替补候选。";
            return false;
        }

        return true;
    }

    public static bool TryRequestReplacement(GameWorld world, Guid squadId)
    {
        var squad = MtfHelper.GetSquad(world, squadId);
        if (squad == null)
            return false;

        if (!CanRequestReplacement(world, squad, out _))
            return false;

        // The highest SecurityRank wins, with MtfReadiness breaking ties; e.g. rank 3 at readiness
        // 20 beats rank 2 at readiness 90.
        var candidate = world.Personnel
            .Where(p => p.Type == PersonnelType.Security && p.MtfSquadId == null)
            .OrderByDescending(p => p.SecurityRank)
            .ThenByDescending(p => p.MtfReadiness)
            .FirstOrDefault();

        if (candidate == null)
            return false;

        // Promotion applies stricter checks, such as health, barracks capacity and the seven-day
        // wait, so it can fail here. In that case no slot is used, the candidate is not tagged and
        // no other candidate is tried.
        if (!MtfPromotionSystem.TryPromote(world, candidate.Id))
            return false;

        candidate.MtfReplacementTrainee = true;
        candidate.MtfReplacementTargetSquadId = squadId;
        squad.PendingReplacementSlots--;

        world.Mails.Add(new Simulation.MailMessage
        {
            Id = $"mail.mtf.replace.{world.GameMinute}.{candidate.Id}",
            Sender = "MTF 指挥部",
            Subject = $"{squad.Designation} — 替补训练申请已批准",
            Body = NarrativeCatalog.FormatMtfReplacementMail(candidate.Name, squad.Designation),
            GameMinute = world.GameMinute
        });
        world.AddEvent("MTF 替补", $"{candidate.Name} 已作为 {squad.Designation} 替补进入加速训练。", GameEventSeverity.Info, Events.GameEventCategory.Unknown);
        return true;
    }

    public static void OnCandidateGraduated(GameWorld world, StaffMember person)
    {
        if (!person.MtfReplacementTrainee || person.MtfReplacementTargetSquadId is not { } squadId)
            return;

        // Tags are cleared before the squad lookup, so if the squad is gone or not idle the
        // graduate stays unassigned and is not retried through this path.
        person.MtfReplacementTrainee = false;
        person.MtfReplacementTargetSquadId = null;

        var squad = MtfHelper.GetSquad(world, squadId);
        if (squad == null || squad.Status != MtfSquadStatus.Idle)
            return;

        // The event is posted only when the first element of the returned tuple is true.
        if (MtfSquadSystem.TryAssignOperative(world, squadId, person.Id).Item1)
            world.AddEvent("MTF 替补", $"{person.Name} 已完成替补训练并编入 {squad.Designation}。", GameEventSeverity.Info, Events.GameEventCategory.Unknown);
    }
}
