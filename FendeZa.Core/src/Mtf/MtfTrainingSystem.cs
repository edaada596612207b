/*
 * Advances MTF training each simulation tick: candidates gain training progress and readiness in
 * powered training rooms until they graduate to operatives, and operatives regain readiness in
 * barracks or on the range. Update first ensures the registry and ticks squad recovery, then
 * computes one audit multiplier and the powered room lists shared by every person in that tick.
 * Squad status decides what an operative may do, and graduation hands off to the replacement
 * system and sends a mail.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Mtf;

public static class MtfTrainingSystem
{
    public static void Update(GameWorld world, int deltaMinutes)
    {
        MtfHelper.EnsureRegistry();
        MtfHelper.TickSquadRecovery(world);

        // Audit multiplier scales every gain below: 70 or more gives 1.0, 40 to 69 gives 0.85,
        // below 40 gives 0.7; a rating of 50 cuts a 10-minute candidate gain from 8 to 6.8.
        var auditFactor = world.SiteAuditRating >= 70 ? 1.0f
            : world.SiteAuditRating >= 40 ? 0.85f
            : 0.7f;

        // Materialized once so each person's checks reuse the same lists within the tick.
        var trainingRooms = MtfHelper.GetPoweredMtfRooms(world, RoomTags.MtfTraining).ToList();
        var rangeRooms = MtfHelper.GetPoweredMtfRooms(world, RoomTags.MtfRange).ToList();
        var barracksRooms = MtfHelper.GetPoweredMtfRooms(world, RoomTags.MtfBarracks).ToList();

        foreach (var person in world.Personnel)
        {
            if (person.Type == PersonnelType.MtfCandidate)
            {
                UpdateCandidate(world, person, deltaMinutes, trainingRooms, auditFactor);
            }
            else if (person.Type == PersonnelType.Mtf)
            {
                // A candidate that graduates this tick is not also updated as an operative,
                // because of the else-if.
                UpdateOperative(world, person, deltaMinutes, rangeRooms, barracksRooms, auditFactor);
            }
        }
    }

    private static void UpdateCandidate(GameWorld world, StaffMember person, int deltaMinutes,
        List<PlacedStructure> trainingRooms, float auditFactor)
    {
        if (trainingRooms.Count == 0) return;

        // A set AssignedRoomId takes precedence, so HomeRoomId matters only when no assignment
        // exists.
        var assigned = person.AssignedRoomId ?? person.HomeRoomId;
        var working = assigned != null && trainingRooms.Any(r => r.InstanceId == assigned);
        // Only people with no home room are placed automatically, in the first powered training
        // room; one homed elsewhere gets no progress.
        if (!working && person.HomeRoomId == null)
        {
            person.HomeRoomId = trainingRooms[0].InstanceId;
            working = true;
        }

        if (!working) return;

        // Example: 10 minutes at factor 1.0 adds 8 progress, or 12 for a replacement trainee, so a
        // normal candidate needs 125 minutes to graduate.
        var rate = deltaMinutes * 0.8f * auditFactor;
        if (person.MtfReplacementTrainee)
            rate *= 1.5f;
        person.MtfTrainingProgress += rate;
        person.MtfReadiness = Math.Min(100f, person.MtfReadiness + deltaMinutes * 0.2f * auditFactor);

        if (person.MtfTrainingProgress < 100f) return;

        // The type changes before OnCandidateGraduated runs, so that handler sees an operative;
        // progress is clamped to 100 and readiness raised to at least 55.
        person.Type = PersonnelType.Mtf;
        person.MtfTrainingProgress = 100f;
        person.MtfReadiness = Math.Max(person.MtfReadiness, 55f);
        // Truncated to int, so 1000 becomes 1400.
        person.Salary = (int)(person.Salary * 1.4f);
        person.State = PersonnelState.Working;
        world.AddEvent("MTF 毕业", $"{person.Name} 完成特遣队基础训练，可编入作战编队。",
            Events.GameEventSeverity.Info);
        MtfReplacementSystem.OnCandidateGraduated(world, person);
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.mtf.graduate.{person.Id}.{world.GameMinute}",
            Sender = "MTF 指挥部",
            Subject = "特遣队员结业通知",
            Body = $"{person.Name} 已通过站点特遣队基础课程。请在指挥室将其编入待命编队。",
            GameMinute = world.GameMinute,
        });
    }

    private static void UpdateOperative(GameWorld world, StaffMember person, int deltaMinutes,
        List<PlacedStructure> rangeRooms, List<PlacedStructure> barracksRooms, float auditFactor)
    {
        var squad = person.MtfSquadId is { } sid ? MtfHelper.GetSquad(world, sid) : null;

        // A recovering squad's members regain readiness only if their home room is a powered
        // barracks, and they skip range training and the rest calls below either way.
        if (squad?.Status == MtfSquadStatus.Recovering)
        {
            if (person.HomeRoomId != null && barracksRooms.Any(r => r.InstanceId == person.HomeRoomId))
                person.MtfReadiness = Math.Min(100f, person.MtfReadiness + deltaMinutes * 0.4f * auditFactor);
            return;
        }

        // Deployed or drilling squads gain nothing here.
        if (squad?.Status is MtfSquadStatus.FieldDeploy or MtfSquadStatus.OnSiteDeploy
            or MtfSquadStatus.TacticalDrill)
            return;

        if (squad != null)
        {
            MtfFatigueSystem.OnRecoveryRest(world, squad, deltaMinutes);
            MtfFatigueSystem.ResetConsecutiveIfRested(squad);
        }

        // Members without a squad can still train here; range gains need the assigned room, not
        // the home room, to be a powered range.
        if (person.AssignedRoomId != null && rangeRooms.Any(r => r.InstanceId == person.AssignedRoomId)
            && rangeRooms.Count > 0)
        {
            person.MtfReadiness = Math.Min(100f, person.MtfReadiness + deltaMinutes * 0.5f * auditFactor);
        }
    }
}
