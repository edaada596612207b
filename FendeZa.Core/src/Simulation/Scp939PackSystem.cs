/*
 * Runs an SCP-939 pack: a breach assigns one shared pack id, and each Update call decays scent
 * cells once per game day, then works on the loose members that still carry the current pack id.
 * Scent cells are keyed per floor and grid cell in world.ScentCorridorCells and written through
 * MarkScentCell, which skips acoustically damped corridors and caps intensity at 3. On each Update
 * the pack's movement phase is set, members with no hunt target are steered toward the strongest
 * cell of their pack, and two one-shot CASSIE alerts are checked. All state lives in
 * world.Scp939Pack and the scent dictionary.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Personnel;
using FendeZa.Core.Research;

namespace FendeZa.Core.Simulation;

public static class Scp939PackSystem
{
    private const string Scp939Id = "scp-939";
    private const int DefaultPackSize = 3;
    private const int PreProcedurePackSize = 2;
    private const int ScentDecayPerDay = 1;
    private const int SilentHuntCooldownMinutes = 120;
    private const float ScentSpeedBonus = 1.5f;

    /// <summary>
    /// Pack size grows from 2 to 3 once the SCP-939 procedure research node is unlocked.
    /// </summary>
    public static int GetPackSize(GameWorld world)
    {
        return world.UnlockedTechs.Contains(ResearchNodeIds.Procedure(Scp939Id))
            ? DefaultPackSize
            : PreProcedurePackSize;
    }

    /// <summary>
    /// Starts a new pack and discards the previous one. A fresh Guid replaces the old pack id and
    /// the member list is rebuilt from members alone, so entities still tagged with an older id
    /// stop being returned by GetPackMembers.
    /// </summary>
    public static void OnBreach(
        GameWorld world,
        PlacedStructure room,
        IReadOnlyList<ScpMapEntity> members)
    {
        var packId = Guid.NewGuid();
        world.Scp939Pack.PackId = packId;
        world.Scp939Pack.MemberInstanceIds.Clear();

        foreach (var member in members)
        {
            member.PackId = packId;
            world.Scp939Pack.MemberInstanceIds.Add(member.InstanceId);
        }

        CassieAlertHelper.Broadcast(
            world,
            "PKT-939-01",
            CassiePriority.Critical,
            "SCP-939 pack breach. Do not respond to unknown voices in containment sectors.",
            "pkt:939:01",
            360,
            5f);
    }

    /// <summary>
    /// Decay runs before the member query, so scent keeps fading even when no pack member is loose.
    /// </summary>
    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (world.ScentCorridorCells.Count > 0)
        {
            TickScentDecay(world);
        }

        // Materialized once so that each of the steps below sees the same member set.
        var members = GetPackMembers(world).ToList();
        if (members.Count == 0)
        {
            return;
        }

        // The order sets movement phase first, then navigation targets, then the alert checks.
        ApplySilentHuntZones(world, members);
        ApplyScentNavigation(world, members);
        CheckPackEncirclement(world, members);
        CheckScentTrackingAlert(world);
    }

    /// <summary>
    /// A person's position leaves a mark of intensity 2, twice an entity's, so one pass over a
    /// fresh cell reaches the intensity at which GetScentSpeedMultiplier gives its full bonus.
    /// </summary>
    public static void MarkScentAtPerson(GameWorld world, StaffMember person, Guid packId)
    {
        var map = world.Site.GetMap(person.Floor);
        var gridX = (int)(person.PosX / map.CellSize);
        var gridY = (int)(person.PosY / map.CellSize);
        MarkScentCell(world, person.Floor, gridX, gridY, packId, intensity: 2);
    }

    public static void MarkScentAtEntity(GameWorld world, ScpMapEntity entity, Guid packId)
    {
        var map = world.Site.GetMap(entity.Floor);
        var gridX = (int)(entity.PosX / map.CellSize);
        var gridY = (int)(entity.PosY / map.CellSize);
        MarkScentCell(world, entity.Floor, gridX, gridY, packId, intensity: 1);
    }

    /// <summary>
    /// Speeds up pack members only on a cell marked by their own pack. Intensity 1 gives 1.2, and 2
    /// or 3 gives 1.5. Unpacked entities, unmarked cells and cells owned by another pack all give
    /// 1.
    /// </summary>
    public static float GetScentSpeedMultiplier(GameWorld world, ScpMapEntity entity)
    {
        if (entity.PackId is null)
        {
            return 1f;
        }

        var map = world.Site.GetMap(entity.Floor);
        var gridX = (int)(entity.PosX / map.CellSize);
        var gridY = (int)(entity.PosY / map.CellSize);
        var cellKey = TopologyHelper.BuildPollutionCellKey(entity.Floor, gridX, gridY);

        if (!world.ScentCorridorCells.TryGetValue(cellKey, out var state))
        {
            return 1f;
        }

        if (state.PackId != entity.PackId)
        {
            return 1f;
        }

        if (state.Intensity < 2)
        {
            return 1.2f;
        }

        return ScentSpeedBonus;
    }

    /// <summary>
    /// An empty list returns false rather than the vacuous true of All, so a pack with no members
    /// never counts as silenced.
    /// </summary>
    public static bool IsPackInSilentZone(GameWorld world, IReadOnlyList<ScpMapEntity> members)
    {
        if (members.Count == 0)
        {
            return false;
        }

        return members.All(member =>
            AcousticDampeningSystem.IsPersonInDampedCorridor(
                world,
                member.Floor,
                member.PosX,
                member.PosY));
    }

    /// <summary>
    /// Only loose SCP-939 entities whose nullable PackId equals the current pack id qualify; an
    /// entity with a null PackId never matches.
    /// </summary>
    private static IEnumerable<ScpMapEntity> GetPackMembers(GameWorld world)
    {
        return world.ScpEntities.Where(entity =>
            entity.IsLoose &&
            entity.ScpDefinitionId == Scp939Id &&
            entity.PackId == world.Scp939Pack.PackId);
    }

    /// <summary>
    /// Forces every member to Lurking while the whole pack stands in damped corridors, or while the
    /// game minute is still before the cooldown end. Otherwise, if all members are lurking and a
    /// cooldown value has been set before, a new 120-minute cooldown starts from the current
    /// minute.
    /// </summary>
    private static void ApplySilentHuntZones(GameWorld world, List<ScpMapEntity> members)
    {
        if (IsPackInSilentZone(world, members))
        {
            foreach (var member in members)
            {
                member.MovementPhase = ScpMovementPhase.Lurking;
            }

            return;
        }

        if (world.GameMinute < world.Scp939Pack.SilentHuntCooldownUntilMinute)
        {
            foreach (var member in members)
            {
                member.MovementPhase = ScpMovementPhase.Lurking;
            }

            return;
        }

        var allLurking = members.All(member => member.MovementPhase == ScpMovementPhase.Lurking);
        if (allLurking && world.Scp939Pack.SilentHuntCooldownUntilMinute > 0)
        {
            world.Scp939Pack.SilentHuntCooldownUntilMinute = world.GameMinute + SilentHuntCooldownMinutes;
        }
    }

    /// <summary>
    /// Picks the cell with the highest intensity among this pack's scent cells. On a tie the first
    /// one met in dictionary order wins, because the comparison is strictly greater.
    /// </summary>
    private static void ApplyScentNavigation(GameWorld world, List<ScpMapEntity> members)
    {
        if (world.Scp939Pack.PackId == Guid.Empty)
        {
            return;
        }

        ScentCellState? strongestState = null;
        string? strongestCellKey = null;

        foreach (var entry in world.ScentCorridorCells)
        {
            if (entry.Value.PackId != world.Scp939Pack.PackId)
            {
                continue;
            }

            if (strongestState is null || entry.Value.Intensity > strongestState.Intensity)
            {
                strongestState = entry.Value;
                strongestCellKey = entry.Key;
            }
        }

        if (strongestCellKey is null || strongestState is null)
        {
            return;
        }

        // Expects the key to split into floor, grid x and grid y. Keys of any other shape leave
        // targets unchanged.
        var parts = strongestCellKey.Split(':');
        if (parts.Length != 3)
        {
            return;
        }

        var floor = SiteFloorHelper.Clamp(int.Parse(parts[0]));
        var gridX = int.Parse(parts[1]);
        var gridY = int.Parse(parts[2]);
        var map = world.Site.GetMap(floor);
        // Converts the grid cell to the pixel centre of that cell. For example, with a cell size
        // of 16, cell 3 gives 3*16+8 = 56.
        var targetXPixels = gridX * map.CellSize + map.CellSize / 2f;
        var targetYPixels = gridY * map.CellSize + map.CellSize / 2f;

        // Members already hunting a person keep their own target, and members on another floor are
        // left alone.
        foreach (var member in members.Where(member => member.HuntTargetPersonId is null && member.Floor == floor))
        {
            member.TargetX = targetXPixels;
            member.TargetY = targetYPixels;
        }
    }

    /// <summary>
    /// Fires once per world, while PackEncirclementAlertSent is false. It needs at least two
    /// members hunting the same person. Two members each chasing a different person do not trigger
    /// it.
    /// </summary>
    private static void CheckPackEncirclement(GameWorld world, List<ScpMapEntity> members)
    {
        if (world.Scp939Pack.PackEncirclementAlertSent)
        {
            return;
        }

        if (members.Count < 2)
        {
            return;
        }

        var humanReasoningMembers = members
            .Where(member => member.HuntTargetPersonId is Guid)
            .ToList();

        if (humanReasoningMembers.Count < 2)
        {
            return;
        }

        var groupedByTarget = humanReasoningMembers
            .GroupBy(member => member.HuntTargetPersonId)
            .Where(group => group.Count() >= 2)
            .ToList();

        if (groupedByTarget.Count == 0)
        {
            return;
        }

        world.Scp939Pack.PackEncirclementAlertSent = true;
        CassieAlertHelper.Broadcast(
            world,
            "PKT-939-02",
            CassiePriority.Critical,
            "SCP-939 pack encirclement detected. Deploy acoustic dampening corridors.",
            "pkt:939:02",
            45,
            5f);
    }

    /// <summary>
    /// Counts cells at the cap of 3 across all packs. Two such cells raise the warning once, after
    /// which the flag suppresses it.
    /// </summary>
    private static void CheckScentTrackingAlert(GameWorld world)
    {
        if (world.Scp939Pack.ScentTrackingAlertSent)
        {
            return;
        }

        var strongScentCells = world.ScentCorridorCells.Values.Count(c => c.Intensity >= 3);
        if (strongScentCells < 2)
        {
            return;
        }

        world.Scp939Pack.ScentTrackingAlertSent = true;
        CassieAlertHelper.Broadcast(
            world,
            "PKT-939-03",
            CassiePriority.Warning,
            "SCP-939 scent markers active across multiple corridors.",
            "pkt:939:03",
            60,
            5f);
    }

    /// <summary>
    /// Proceeds only when GameMinute is an exact multiple of 1440. Cells already updated on the
    /// current day are skipped, so fresh marks do not lose intensity on the day they are laid. A
    /// cell at intensity 3 with no new marks is removed after three such day ticks.
    /// </summary>
    private static void TickScentDecay(GameWorld world)
    {
        if (world.GameMinute % 1440 != 0)
        {
            return;
        }

        var expiredKeys = new List<string>();
        // Iterates over a snapshot, and removals are deferred to the loop below, so the dictionary
        // is never changed while it is being enumerated.
        foreach (var entry in world.ScentCorridorCells.ToList())
        {
            var state = entry.Value;
            if (state.LastUpdatedDay >= world.GameDay)
            {
                continue;
            }

            state.Intensity -= ScentDecayPerDay;
            state.LastUpdatedDay = world.GameDay;

            if (state.Intensity <= 0)
            {
                expiredKeys.Add(entry.Key);
            }
        }

        foreach (var key in expiredKeys)
        {
            world.ScentCorridorCells.Remove(key);
        }
    }

    private static void MarkScentCell(
        GameWorld world,
        SiteFloor floor,
        int gridX,
        int gridY,
        Guid packId,
        int intensity)
    {
        var map = world.Site.GetMap(floor);
        var cellCenterX = gridX * map.CellSize + 8f;
        var cellCenterY = gridY * map.CellSize + 8f;

        // Marks falling inside a damped corridor are dropped entirely. This is how acoustic
        // dampening breaks scent trails.
        if (AcousticDampeningSystem.IsPersonInDampedCorridor(world, floor, cellCenterX, cellCenterY))
        {
            return;
        }

        var key = TopologyHelper.BuildPollutionCellKey(floor, gridX, gridY);

        // Re-marking adds to the existing intensity, capped at 3: an existing 2 plus a person's 2
        // becomes 3. The cell keeps the pack id it was first created with.
        if (world.ScentCorridorCells.TryGetValue(key, out var existing))
        {
            existing.Intensity = Math.Min(3, existing.Intensity + intensity);
            existing.LastUpdatedDay = world.GameDay;
            return;
        }

        world.ScentCorridorCells[key] = new ScentCellState
        {
            Intensity = intensity,
            PackId = packId,
            LastUpdatedDay = world.GameDay
        };
    }
}
