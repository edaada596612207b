/*
 * Runs once per game day to raise staff file clearances from SCP exposure and to roll for file
 * leaks, and exposes read-only helpers for counts, labels and bios. Update first raises clearances
 * from trauma sources and from the SCPs assigned to each person's home and duty rooms, then may
 * pick one Secret-or-higher person and open a leak case, which hurts the audit rating and morale,
 * queues an announcement and logs an event. Clearance is only ever raised here, never lowered.
 * OnLeakCaseResolved is the hook that turns the outcome of a leak case into a reputation decision.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

public static class PersonnelFileClassificationSystem
{
    /// <summary>
    /// Leak cooldown is measured in game days, and the announcement cooldown in game minutes.
    /// </summary>
    private const int LeakCooldownDays = 30;
    private const int MinutesPerGameDay = 1440;
    private const int CassieCooldownMinutes = 720;

    /// <summary>
    /// Trauma sources in this list are matched case-insensitively and raise clearance to at least
    /// Confidential.
    /// </summary>
    private static readonly string[] HighTraumaScpIds = ["scp-096", "scp-106", "scp-682"];

    /// <summary>
    /// Work happens only when a tick lands exactly on a day boundary. For example, GameMinute 2880
    /// runs and 2881 skips, so a tick that steps over the boundary skips that day.
    /// </summary>
    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        if (deltaMinutes <= 0)
            return;
        if (world.GameMinute % MinutesPerGameDay != 0)
            return;

        UpdateClearances(world);
        TryTriggerLeak(world, rng);
    }

    /// <summary>
    /// Clearance comparisons rely on the enum order Confidential &lt; Secret &lt; TopSecret, so
    /// this counts every file at Confidential or above.
    /// </summary>
    public static int CountElevatedStaff(GameWorld world) =>
        world.Personnel.Count(p => p.Clearance >= PersonnelFileClearance.Confidential);

    public static bool HasPendingLeakCase(GameWorld world) =>
        EthicsSystem.HasPendingCaseOfType(world, EthicsCaseType.PersonnelFileLeak);

    /// <summary>
    /// The pending figure is only ever 0 or 1, because it comes from a yes/no check.
    /// </summary>
    public static string SiteSummary(GameWorld world)
    {
        var cleared = CountElevatedStaff(world);
        var pending = HasPendingLeakCase(world) ? 1 : 0;
        return $"提密档案 {cleared} 人 · 待调查 {pending}";
    }

    public static string ClearanceLabel(PersonnelFileClearance clearance) =>
        clearance switch
        {
            PersonnelFileClearance.Confidential => "机密",
            PersonnelFileClearance.Secret => "秘密",
            PersonnelFileClearance.TopSecret => "绝密",
            _ => "一般",
        };

    /// <summary>
    /// A bio is redacted only for TopSecret staff, and only while the audit rating is below 70.
    /// </summary>
    public static string GetDisplayBio(StaffMember staff, GameWorld world)
    {
        var bio = PersonnelBioDatabase.GetBio(staff);
        if (staff.Clearance < PersonnelFileClearance.TopSecret)
            return bio;

        if (world.SiteAuditRating >= 70)
            return bio;

        return RedactBio(bio);
    }

    /// <summary>
    /// Cooperating records an Ethical decision of weight 4 and a delay records a Bureaucratic one
    /// of weight 3. Any other resolution records nothing.
    /// </summary>
    public static void OnLeakCaseResolved(GameWorld world, EthicsResolution resolution)
    {
        if (resolution == EthicsResolution.CooperateInvestigation)
        {
            FendeZaReputationSystem.RecordDecision(
                world,
                DirectorStyleAxis.Ethical,
                weight: 4);
            return;
        }

        if (resolution == EthicsResolution.RequestInvestigationDelay)
        {
            FendeZaReputationSystem.RecordDecision(
                world,
                DirectorStyleAxis.Bureaucratic,
                weight: 3);
        }
    }

    /// <summary>
    /// D-Class staff are skipped entirely, so their clearance and exposure list never change here.
    /// </summary>
    private static void UpdateClearances(GameWorld world)
    {
        foreach (var person in world.Personnel)
        {
            if (person.Type == PersonnelType.DClass)
                continue;

            if (!string.IsNullOrEmpty(person.TraumaSourceScpId) &&
                HighTraumaScpIds.Contains(person.TraumaSourceScpId, StringComparer.OrdinalIgnoreCase))
            {
                Elevate(person, PersonnelFileClearance.Confidential, person.TraumaSourceScpId);
            }

            // A room id that does not resolve to a structure becomes null, and CheckRoomExposure
            // then ignores it.
            var homeRoom = person.HomeRoomId is Guid homeId ? world.FindStructure(homeId) : null;
            var dutyRoom = person.ObservationDutyRoomId is Guid dutyId ? world.FindStructure(dutyId) : null;

            CheckRoomExposure(world, person, homeRoom);
            CheckRoomExposure(world, person, dutyRoom);
        }
    }

    private static void CheckRoomExposure(GameWorld world, StaffMember person, PlacedStructure? room)
    {
        if (room == null || string.IsNullOrEmpty(room.AssignedScpId))
            return;

        var scp = world.ScpRegistry.Get(room.AssignedScpId!);
        if (scp == null)
            return;

        person.ClassifiedScpExposure.Add(scp.Id);

        // The memetic case returns early, so the Secret branch is never reached for it. Elevate
        // would not lower TopSecret anyway.
        if (scp.RequiresMemeticRoom || scp.BehaviorFlags.HasFlag(ScpBehaviorFlags.MemeticHazard))
        {
            Elevate(person, PersonnelFileClearance.TopSecret, scp.Id);
            return;
        }

        if (scp.ThreatLevel >= 4)
        {
            Elevate(person, PersonnelFileClearance.Secret, scp.Id);
        }
    }

    /// <summary>
    /// Only raises: a person already at or above the level keeps their clearance.
    /// </summary>
    private static void Elevate(StaffMember person, PersonnelFileClearance level, string scpId)
    {
        if (person.Clearance < level)
            person.Clearance = level;

        if (!person.ClassifiedScpExposure.Contains(scpId, StringComparer.OrdinalIgnoreCase))
            person.ClassifiedScpExposure.Add(scpId);
    }

    /// <summary>
    /// A leak needs all of the following: audit rating below 50, no open leak case, the cooldown
    /// elapsed, at least one Secret-or-higher person, and an active threat. Only then is the random
    /// roll made.
    /// </summary>
    private static void TryTriggerLeak(GameWorld world, Random rng)
    {
        if (world.SiteAuditRating >= 50)
            return;
        if (HasPendingLeakCase(world))
            return;
        // A negative LastFileLeakDay means no leak yet. Example: last leak on day 10 blocks days
        // 11 to 39 and allows day 40.
        if (world.HrDeep.LastFileLeakDay >= 0 &&
            world.GameDay - world.HrDeep.LastFileLeakDay < LeakCooldownDays)
        {
            return;
        }

        var cleared = world.Personnel.Where(p => p.Clearance >= PersonnelFileClearance.Secret).ToList();
        if (cleared.Count == 0)
            return;

        var hasThreat =
            world.GetAllRooms().Any(r => r.ContainmentStatus == ContainmentStatus.Breach && !string.IsNullOrEmpty(r.AssignedScpId)) ||
            world.ScpEntities.Any(e => e.IsLoose && e.EscalationStage >= 2);

        if (!hasThreat)
            return;

        // Example: 10 cleared staff, 3 of them with family on site under the Permitted policy,
        // gives 0.02 + 0.003 = 0.023 per daily roll.
        var chance = cleared.Count * 0.002f;
        if (world.HrDeep.FamilyHousingPolicy == FamilyHousingPolicy.Permitted)
            chance += cleared.Count(p => p.HasFamilyOnSite) * 0.001f;

        if (rng.NextDouble() >= chance)
            return;

        var target = cleared[Random.Shared.Next(cleared.Count)];
        TriggerLeak(world, target);
    }

    private static void TriggerLeak(GameWorld world, StaffMember person)
    {
        // Setting LastFileLeakDay first starts the 30-day cooldown, and the opened case blocks new
        // leaks until it is resolved.
        world.HrDeep.LastFileLeakDay = world.GameDay;
        AuditSystem.AdjustRating(world, -8, "人员档案泄密");
        SiteMoraleSystem.Adjust(world, -5f, "档案泄密");
        EthicsSystem.OpenPersonnelFileLeakCase(world, person.Name, person.Clearance);
        Announce(world, "HR-FLE-01", $"检测到 {ClearanceLabel(person.Clearance)} 级人员档案异常访问。内部安保部已启动审查。");
        world.AddEvent(
            "档案泄密",
            $"{person.Name} 的 {ClearanceLabel(person.Clearance)} 档案疑似泄露，内部审查已启动。",
            GameEventSeverity.Critical);
    }

    /// <summary>
    /// Bios of 8 characters or fewer become four blocks. Longer ones keep the first half and then
    /// add up to 12 blocks. For example, length 30 shows 15 characters plus 12 blocks, and length 9
    /// shows 4 plus 4 blocks.
    /// </summary>
    private static string RedactBio(string bio)
    {
        if (bio.Length <= 8)
            return "████";
        var visible = bio.Length / 2;
        return bio[..visible] + new string('█', Math.Min(visible, 12));
    }

    /// <summary>
    /// The lower-cased code and the 720-minute cooldown are passed to Enqueue along with the
    /// announcement.
    /// </summary>
    private static void Announce(GameWorld world, string code, string message)
    {
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = code,
            Headline = "人事安全",
            Message = message,
            Priority = CassiePriority.Warning,
            GameMinute = world.GameMinute,
        }, code.ToLowerInvariant(), CassieCooldownMinutes);
    }
}
