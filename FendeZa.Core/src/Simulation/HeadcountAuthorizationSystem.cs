/*
 * Keeps an authorized cap on permanent staff, meaning personnel who are neither D-class nor
 * contractors. The cap starts at the larger of 6 and the current permanent count, and it grows
 * each time a mission completes. Staff above the cap add a per-person surcharge. At a day boundary
 * while over the cap, the site also takes one audit penalty per game day and a CASSIE announcement
 * is queued.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>O5 编制令与核准编制（O5-1）。</summary>
public static class HeadcountAuthorizationSystem
{
    /// <summary>
    /// Completed missions grant 2 positions, and missions of type HeadcountGrant grant 3 instead.
    /// </summary>
    public const int GrantPerMission = 2;
    public const int HeadcountGrantBonus = 3;
    public const decimal OverstaffSurchargePerPerson = 3500m;

    public static void InitializeForNewGame(GameWorld world)
    {
        // A new game never starts overstaffed: 4 permanent staff give a cap of 6, and 9 give a cap
        // of 9.
        world.AuthorizedStaffCap = Math.Max(6, GetPermanentStaffCount(world));
        world.HeadcountGrantsFromContracts = 0;
    }

    /// <summary>非 D 级、非临时工的编内常驻人员。</summary>
    public static int GetPermanentStaffCount(GameWorld world)
        => world.Personnel.Count(p => p.Type != PersonnelType.DClass && !p.IsContractor);

    public static int GetOverstaffCount(GameWorld world)
    {
        var over = GetPermanentStaffCount(world) - world.AuthorizedStaffCap;
        // When staff are under the cap the difference is negative, so it is clamped to 0.
        return Math.Max(0, over);
    }

    public static bool IsOverstaffed(GameWorld world) => GetOverstaffCount(world) > 0;

    public static void OnMissionComplete(GameWorld world, ActiveMission mission)
    {
        var grant = mission.Type == MissionType.HeadcountGrant ? HeadcountGrantBonus : GrantPerMission;
        world.AuthorizedStaffCap += grant;
        // The contract tally rises by the same grant that is added to the cap.
        world.HeadcountGrantsFromContracts += grant;
        world.AddEvent("编制扩张", $"O5 编制令生效：核准编内上限 +{grant}（当前 {world.AuthorizedStaffCap}）。", GameEventSeverity.Info);
    }

    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0)
            return;

        // This runs only on a tick that lands exactly on a minute that is a multiple of 1440, so a
        // tick that steps past midnight skips that day's check.
        if (world.GameMinute % 1440 != 0)
            return;

        if (!IsOverstaffed(world))
            return;

        // Recording the day makes the penalty apply at most once per GameDay.
        if (world.LastHeadcountPenaltyDay == world.GameDay)
            return;

        world.LastHeadcountPenaltyDay = world.GameDay;
        AuditSystem.AdjustRating(world, -3, "编内超编");
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = "HR-HDC-01",
            Headline = "人事通告",
            Message = $"编内人员超 O5 核准编制 {GetOverstaffCount(world)} 人，月工资附加费已计入。",
            Priority = CassiePriority.Attention,
            GameMinute = world.GameMinute
        }, "hr.hdc.overstaff", 1440);
    }

    public static decimal ComputeOverstaffSurcharge(GameWorld world)
    {
        var over = GetOverstaffCount(world);
        // For example, 2 people over the cap cost 2 × 3500 = 7000.
        return over * OverstaffSurchargePerPerson;
    }

    public static string Summary(GameWorld world)
        => $"编内 {GetPermanentStaffCount(world)} / 核准 {world.AuthorizedStaffCap}";
}
