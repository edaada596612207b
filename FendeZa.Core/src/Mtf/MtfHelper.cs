/*
 * Provides shared queries and state changes for mobile task force squads. It counts powered MTF
 * rooms by tag, totals barracks capacity, averages operative readiness, and computes
 * infrastructure and specialist bonuses from room counts and task force definitions. Squads pass
 * through a recovery cycle: BeginRecovery marks a squad Recovering with an availability minute,
 * TickSquadRecovery returns it to Idle once the clock reaches that minute, and GetReadySquads
 * yields only Idle squads past that minute whose readiness meets a threshold. Readiness is stored
 * on each personnel record, so squad readiness is read and drained through the world's personnel
 * list by operative id.
 */
using System.Linq;
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Mtf;

public static class MtfHelper
{
    public const string BarracksRoomId = "room.mtf.barracks";
    public const string TrainingRoomId = "room.mtf.training";
    public const string RangeRoomId = "room.mtf.range";
    public const string CommandRoomId = "room.mtf.command";

    public static void EnsureRegistry()
    {
        MtfTaskForceRegistry.EnsureInitialized();
    }

    /// <summary>
    /// A room counts only when it is powered and its definition id resolves in the room registry,
    /// so rooms whose definition is missing are dropped. A definition that carries other tags
    /// besides the requested one still matches.
    /// </summary>
    public static IEnumerable<PlacedStructure> GetPoweredMtfRooms(GameWorld world, RoomTags tag) =>
        world.GetAllRooms()
            .Where(r => r.Powered && world.RoomRegistry.GetRoom(r.DefinitionId) is { } def && def.Tags.HasFlag(tag));

    /// <summary>
    /// Each powered barracks adds its definition's capacity, or 8 when that capacity is zero or
    /// negative. For example, one barracks of capacity 12 and one of capacity 0 give 12 + 8 = 20.
    /// </summary>
    public static int GetBarracksCapacity(GameWorld world) =>
        GetPoweredMtfRooms(world, RoomTags.MtfBarracks)
            .Sum(r => world.RoomRegistry.GetRoom(r.DefinitionId)?.Capacity is > 0 ? world.RoomRegistry.GetRoom(r.DefinitionId)!.Capacity : 8);

    /// <summary>
    /// Full operatives and candidates are counted together.
    /// </summary>
    public static int CountMtfPersonnel(GameWorld world) =>
        world.Personnel.Count(p => p.Type is PersonnelType.Mtf or PersonnelType.MtfCandidate);

    public static bool HasCommandRoom(GameWorld world) =>
        GetPoweredMtfRooms(world, RoomTags.MtfCommand).Any();

    /// <summary>
    /// Averages over every listed id, including ids with no matching personnel, which add nothing
    /// to the sum: readiness 0.6 and 0.9 plus one missing id give 1.5 / 3 = 0.5. An empty squad
    /// returns 0 instead of dividing by zero.
    /// </summary>
    public static float GetSquadReadiness(GameWorld world, MtfSquad squad)
    {
        if (squad.OperativeIds.Count == 0)
            return 0f;

        var sum = 0f;
        foreach (var id in squad.OperativeIds)
        {
            var op = world.Personnel.FirstOrDefault(p => p.Id == id);
            if (op != null)
                sum += op.MtfReadiness;
        }

        return sum / squad.OperativeIds.Count;
    }

    /// <summary>
    /// Each powered training or command room adds 0.02 and each powered range adds 0.03, with no
    /// cap. Two training rooms, one range and one command room give 0.04 + 0.03 + 0.02 = 0.09.
    /// </summary>
    public static float GetInfraBonus(GameWorld world)
    {
        var training = GetPoweredMtfRooms(world, RoomTags.MtfTraining).Count();
        var range = GetPoweredMtfRooms(world, RoomTags.MtfRange).Count();
        var command = GetPoweredMtfRooms(world, RoomTags.MtfCommand).Count();
        return training * 0.02f + range * 0.03f + command * 0.02f;
    }

    /// <summary>
    /// Only special squads whose task force id resolves can earn a bonus. The SCP qualifies when
    /// its id is in the specialty list (case-insensitive), when it shares any behavior flag with
    /// the task force, or when its threat level reaches a positive minimum. Any one match is
    /// enough, and the recall argument picks the recall or capture bonus.
    /// </summary>
    public static float GetSpecialBonus(MtfSquad squad, ScpDefinition scp, bool recall)
    {
        if (squad.Kind != MtfTaskForceKind.Special || squad.SpecialTaskForceId == null)
            return 0f;

        var tf = MtfTaskForceRegistry.Get(squad.SpecialTaskForceId);
        if (tf == null)
            return 0f;

        var specialty = tf.SpecialtyScpIds.Contains(scp.Id, StringComparer.OrdinalIgnoreCase);
        if (!specialty && tf.SpecialtyFlags != ScpBehaviorFlags.None && (scp.BehaviorFlags & tf.SpecialtyFlags) != 0)
            specialty = true;
        if (!specialty && tf.MinThreatLevel > 0 && scp.ThreatLevel >= tf.MinThreatLevel)
            specialty = true;
        if (!specialty)
            return 0f;

        return recall ? tf.RecallBonus : tf.CaptureBonus;
    }

    /// <summary>
    /// Matches the special task force id by exact string equality and leaves out squads still in
    /// Training; a null id counts squads with no special task force.
    /// </summary>
    public static int CountSquadsOfType(GameWorld world, string specialId) =>
        world.MtfSquads.Count(s => s.SpecialTaskForceId == specialId && s.Status != MtfSquadStatus.Training);

    public static MtfSquad? GetSquad(GameWorld world, Guid squadId) =>
        world.MtfSquads.FirstOrDefault(s => s.Id == squadId);

    /// <summary>
    /// Yields lazily, in list order, the squads that are Idle, past their availability minute,
    /// non-empty and at or above the readiness threshold.
    /// </summary>
    public static IEnumerable<MtfSquad> GetReadySquads(GameWorld world, bool recall, float readinessThreshold)
    {
        foreach (var squad in world.MtfSquads)
        {
            if (squad.Status != MtfSquadStatus.Idle)
                continue;
            if (world.GameMinute < squad.AvailableAfterMinute)
                continue;
            if (squad.OperativeIds.Count == 0)
                continue;
            if (GetSquadReadiness(world, squad) < readinessThreshold)
                continue;

            if (recall && squad.Kind == MtfTaskForceKind.Special && squad.SpecialTaskForceId != null)
            {
                var tf = MtfTaskForceRegistry.Get(squad.SpecialTaskForceId);
                if (tf is { PreferRecall: false })
                {
                    var dummy = new ScpDefinition { Id = "", Name = "", ObjectClass = "", ThreatLevel = 10 };
                    GetSpecialBonus(squad, dummy, true);
                }
            }

            yield return squad;
        }
    }

    /// <summary>
    /// With a helipad gate the time is cut by 1440 minutes but never below 1440, and the helipad
    /// activity hook fires on each such call: 4320 becomes 2880, and 2000 becomes 1440. Without the
    /// gate the base time is returned unchanged.
    /// </summary>
    public static long ApplyHelipadRecoveryBonus(GameWorld world, long baseMinutes)
    {
        if (!GateSystem.HasGate(world, "room.surface.helipad"))
            return baseMinutes;

        SurfaceDisguiseSystem.OnHelipadActivity(world);
        return Math.Max(1440, baseMinutes - 1440);
    }

    /// <summary>
    /// Every operative found loses the same amount, clamped at 0; ids with no personnel are
    /// skipped.
    /// </summary>
    public static void DrainSquadReadiness(GameWorld world, MtfSquad squad, float amount)
    {
        foreach (var id in squad.OperativeIds)
        {
            var op = world.Personnel.FirstOrDefault(p => p.Id == id);
            if (op != null)
                op.MtfReadiness = Math.Max(0f, op.MtfReadiness - amount);
        }
    }

    /// <summary>
    /// The recovery length counts from the current game minute; TickSquadRecovery later turns the
    /// squad back to Idle.
    /// </summary>
    public static void BeginRecovery(GameWorld world, MtfSquad squad, long baseMinutes)
    {
        squad.Status = MtfSquadStatus.Recovering;
        squad.AvailableAfterMinute = world.GameMinute + ApplyHelipadRecoveryBonus(world, baseMinutes);
    }

    /// <summary>
    /// Only Recovering squads change, and one that has reached its availability minute becomes
    /// Idle, so GetReadySquads can return it again.
    /// </summary>
    public static void TickSquadRecovery(GameWorld world)
    {
        foreach (var squad in world.MtfSquads)
        {
            if (squad.Status != MtfSquadStatus.Recovering)
                continue;
            if (world.GameMinute < squad.AvailableAfterMinute)
                continue;
            squad.Status = MtfSquadStatus.Idle;
        }
    }
}
