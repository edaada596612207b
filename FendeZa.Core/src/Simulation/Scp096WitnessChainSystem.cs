/*
 * Tracks who has seen the loose SCP-096, drives its move from distress to enraged pursuit, and
 * announces each exposure through CASSIE and the event log. Each tick, Update refreshes the
 * site-wide face-cover order, finds people newly exposed (directly, near the entity, or linked by
 * sector and corridor to existing witnesses), and may pick a secondary target. It then enrages the
 * entity once the distress window has run out, and drops witnesses who are gone. The witness list
 * on the world is the shared state: BeginDistress sets the entity's phase, timer and target, and
 * the detection steps read that phase to decide whether chain exposure applies. When no loose
 * SCP-096 exists, the list is emptied.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

public static class Scp096WitnessChainSystem
{
    private const float DirectWitnessRange = 300f;
    private const float ChainWitnessRange = 200f;
    private const int DistressLeadMinutes = 2;
    private const int SectorChainMaxSteps = 3;

    private static int GetSectorChainMaxSteps(GameWorld world) => ReverseEngineeringSystem.Get096SectorChainMaxSteps(world);

    public static void Update(GameWorld world, int deltaMinutes)
    {
        // Runs first so every face-protection check below sees this tick's face-cover order.
        SiteWideFaceCoverOrderSystem.Update(world);

        var loose = world.ScpEntities.FirstOrDefault(e => e.ScpDefinitionId == "scp-096" && e.IsLoose);
        if (loose is null)
        {
            // With no loose instance, old witnesses are dropped, so a later breach starts with an
            // empty chain.
            if (world.Scp096WitnessChain.Count > 0)
                world.Scp096WitnessChain.Clear();
            return;
        }

        var scp = world.ScpRegistry.Get("scp-096");
        if (scp is null) return;

        DetectDirectWitnesses(world, loose, scp);
        DetectChainWitnesses(world, loose, scp);
        DetectSectorChainWitnesses(world, loose, scp);
        ProcessChainEscalation(world, loose);
        ProcessDistressTransition(world, loose, scp);
        CleanupDeadWitnesses(world);
    }

    public static void RegisterMediaWitness(GameWorld world, StaffMember person)
    {
        AddOrUpdateWitness(world, person.Id, WitnessExposureSource.Media);
        BeginDistress(world, person.Id);
    }

    /// <summary>
    /// A person is protected in any of three ways: the site-wide face-cover order covers them; they
    /// are Security and some powered SCP-096 room has its FaceSensitive measures satisfied; or
    /// their memetic resistance is Advanced or higher.
    /// </summary>
    public static bool PersonHasFaceProtection(GameWorld world, StaffMember person)
    {
        if (SiteWideFaceCoverOrderSystem.ProvidesFaceProtection(world, person))
            return true;

        if (person.Type == PersonnelType.Security)
        {
            var zonalProtected = world.GetAllRooms().Any(r =>
                r.AssignedScpId == "scp-096" &&
                r.Powered &&
                ContainmentMeasureHelper.GetSatisfiedFlags(world, r, "scp-096")
                    .HasFlag(ScpBehaviorFlags.FaceSensitive));
            if (zonalProtected)
                return true;
        }

        return person.MemeticResistanceTier >= MemeticResistanceTier.Advanced;
    }

    private static void DetectDirectWitnesses(
        GameWorld world,
        ScpMapEntity entity,
        ScpDefinition scp)
    {
        foreach (var person in world.Personnel.Where(p => !p.Evacuated && p.Floor == entity.Floor))
        {
            if (PersonHasFaceProtection(world, person)) continue;
            // Strict comparison: someone exactly 300 units away is not a direct witness.
            if (SectorHelper.Distance(entity, person) >= DirectWitnessRange) continue;
            // People already in the chain are skipped, so each person triggers trauma, distress
            // and the broadcast only once.
            if (world.Scp096WitnessChain.Any(w => w.PersonId == person.Id)) continue;

            AddOrUpdateWitness(world, person.Id, WitnessExposureSource.Direct);
            TraumaChainSystem.ApplyTrauma(world, person, scp.Id, TraumaSeverity.Acute);
            // While the entity is still in distress, each new direct witness restarts the
            // two-minute window and becomes the primary target.
            BeginDistress(world, person.Id);
            CassieAlertHelper.Broadcast(
                world,
                "SCP-096-01",
                CassiePriority.Attention,
                "SCP-096 facial exposure detected. Emotional distress phase initiated.",
                "scp:096:01",
                15);
        }
    }

    private static void DetectChainWitnesses(
        GameWorld world,
        ScpMapEntity entity,
        ScpDefinition scp)
    {
        // Secondary exposure only spreads while the entity is in distress or enraged.
        if (entity.MovementPhase != ScpMovementPhase.Enraged &&
            entity.MovementPhase != ScpMovementPhase.Distress)
            return;

        foreach (var person in world.Personnel.Where(p => !p.Evacuated && p.Floor == entity.Floor))
        {
            if (PersonHasFaceProtection(world, person)) continue;
            // The primary witness is never re-registered as a chain witness.
            if (entity.PrimaryWitnessId == person.Id) continue;
            if (world.Scp096WitnessChain.Any(w => w.PersonId == person.Id)) continue;
            if (SectorHelper.Distance(entity, person) >= ChainWitnessRange) continue;
            RegisterChainWitness(world, entity, scp, person);
        }
    }

    private static void DetectSectorChainWitnesses(
        GameWorld world,
        ScpMapEntity entity,
        ScpDefinition scp)
    {
        if (entity.MovementPhase != ScpMovementPhase.Enraged &&
            entity.MovementPhase != ScpMovementPhase.Distress)
            return;

        // An active face-cover order stops sector spread, though the nearer chain detection above
        // still runs.
        if (SiteWideFaceCoverOrderSystem.IsActive(world))
            return;

        var witnesses = world.Scp096WitnessChain
            .Select(w => world.Personnel.FirstOrDefault(p => p.Id == w.PersonId))
            .Where(p => p is not null && !p.Evacuated)
            .Cast<StaffMember>()
            .ToList();

        if (witnesses.Count == 0) return;

        // When the order has been widened to the full floor, people on other floors are also
        // considered, and corridor linkage decides the outcome.
        var expanded = world.SiteWideFaceCoverOrder.ExpandedToFullFloor;

        foreach (var person in world.Personnel.Where(p => !p.Evacuated))
        {
            if (PersonHasFaceProtection(world, person)) continue;
            if (entity.PrimaryWitnessId == person.Id) continue;
            if (world.Scp096WitnessChain.Any(w => w.PersonId == person.Id)) continue;

            if (!expanded && person.Floor != entity.Floor)
                continue;

            var personSector = SectorHelper.BuildSectorKey(world, person.Floor, person.PosX, person.PosY);
            // The conditional binds looser than ||, so this reads as (same sector || expanded) ?
            // (same floor ? corridor-connected within the step limit : expanded) : false. Without
            // expansion, a link needs a shared sector plus a corridor path. With expansion,
            // same-floor pairs still need the path, and any other-floor witness links at once.
            var linkedViaCorridor = witnesses.Any(w =>
                SectorHelper.BuildSectorKey(world, w.Floor, w.PosX, w.PosY) == personSector ||
                expanded
                    ? w.Floor == person.Floor
                        ? SectorHelper.IsCorridorConnectedWithinSteps(
                            world,
                            person.Floor,
                            w.PosX, w.PosY,
                            person.PosX, person.PosY,
                            GetSectorChainMaxSteps(world))
                        : expanded
                    : false);

            if (!linkedViaCorridor)
                continue;

            RegisterChainWitness(world, entity, scp, person, sectorChain: true);
        }
    }

    private static void RegisterChainWitness(
        GameWorld world,
        ScpMapEntity entity,
        ScpDefinition scp,
        StaffMember person,
        bool sectorChain = false)
    {
        AddOrUpdateWitness(world, person.Id, WitnessExposureSource.Chain);
        TraumaChainSystem.ApplyTrauma(world, person, scp.Id, TraumaSeverity.Acute);
        world.AddEvent(
            "目击链传播",
            $"{person.Name} 目击 SCP-096 情绪激化，已加入追踪链。",
            GameEventSeverity.Critical);
        // The sector flag only changes the CASSIE id, text and key. Trauma and the Chain source
        // are the same for both paths.
        var cassieId = sectorChain ? "SCP-096-04" : "SCP-096-02";
        CassieAlertHelper.Broadcast(
            world,
            cassieId,
            CassiePriority.Warning,
            sectorChain
                ? "SCP-096 sector witness chain propagation. Corridor-linked secondary exposure."
                : "SCP-096 witness chain propagation. Secondary exposure registered.",
            sectorChain ? "scp:096:04" : "scp:096:02",
            10);
    }

    private static void ProcessChainEscalation(GameWorld world, ScpMapEntity entity)
    {
        // Picking a secondary target is suspended while the face-cover order is active.
        if (SiteWideFaceCoverOrderSystem.IsActive(world))
            return;

        if (entity.MovementPhase != ScpMovementPhase.Enraged) return;

        // Only Chain-sourced witnesses who are alive and not evacuated count. At least three are
        // needed.
        var witnessIds = world.Scp096WitnessChain
            .Where(w => w.Source == WitnessExposureSource.Chain)
            .Select(w => w.PersonId)
            .Where(id => world.Personnel.Any(p => p.Id == id && p.Health > 0 && !p.Evacuated))
            .ToList();

        if (witnessIds.Count < 3) return;

        // A secondary target that is still alive and present is kept. A new one is drawn only when
        // the slot is empty or its holder is gone.
        if (entity.SecondaryWitnessId is { } existing &&
            world.Personnel.Any(p => p.Id == existing && p.Health > 0 && !p.Evacuated))
            return;

        // The seed mixes the game minute with the id's hash, so repeated draws in the same minute
        // within a run pick the same witness.
        var rng = new Random((int)(world.GameMinute ^ entity.ScpDefinitionId.GetHashCode()));
        entity.SecondaryWitnessId = witnessIds[rng.Next(witnessIds.Count)];
    }

    private static void ProcessDistressTransition(
        GameWorld world,
        ScpMapEntity entity,
        ScpDefinition scp)
    {
        if (entity.MovementPhase != ScpMovementPhase.Distress) return;
        // Example: distress that begins at minute 100 sets DistressUntilMinute to 102, and this
        // proceeds at minute 102.
        if (world.GameMinute < entity.DistressUntilMinute) return;

        var target = entity.PrimaryWitnessId;
        // Enrage is triggered even when no primary witness is set. The cross-floor alert below
        // needs a target.
        ScpMovementSystem.TriggerEnrage(world, entity, scp, target);

        if (target is { } id)
        {
            var person = world.Personnel.FirstOrDefault(p => p.Id == id);
            if (person is not null && person.Floor != entity.Floor)
            {
                CassieAlertHelper.Broadcast(
                    world,
                    "SCP-096-03",
                    CassiePriority.Critical,
                    "SCP-096 cross-level pursuit active. Target tracking across vertical links.",
                    "scp:096:03",
                    20);
            }
        }
    }

    public static void BeginDistress(GameWorld world, Guid witnessId)
    {
        var entity = world.ScpEntities.FirstOrDefault(e =>
            e.ScpDefinitionId == "scp-096" && e.IsLoose);
        if (entity is null) return;
        // Once enraged, new witnesses do not reset the phase, timer or target.
        if (entity.MovementPhase == ScpMovementPhase.Enraged) return;

        entity.MovementPhase = ScpMovementPhase.Distress;
        entity.DistressUntilMinute = world.GameMinute + DistressLeadMinutes;
        entity.PrimaryWitnessId = witnessId;
        entity.HuntTargetPersonId = witnessId;
    }

    private static void AddOrUpdateWitness(GameWorld world, Guid personId, WitnessExposureSource source)
    {
        var existing = world.Scp096WitnessChain.FirstOrDefault(w => w.PersonId == personId);
        // An existing entry keeps its original source and only gets a fresh timestamp. For
        // example, a direct witness later reached through media stays Direct.
        if (existing is not null)
        {
            existing.SinceMinute = world.GameMinute;
            return;
        }

        world.Scp096WitnessChain.Add(new Scp096WitnessExposure
        {
            PersonId = personId,
            Source = source,
            SinceMinute = world.GameMinute,
        });
    }

    private static void CleanupDeadWitnesses(GameWorld world)
    {
        // An entry is removed when no person matches its id, or the matching person is dead or
        // evacuated.
        world.Scp096WitnessChain.RemoveAll(w =>
            world.Personnel.All(p => p.Id != w.PersonId || p.Health <= 0 || p.Evacuated));
    }
}

/// <summary>
/// One person's exposure record. Source is init-only, so the first way the person was exposed is
/// kept.
/// </summary>
public sealed class Scp096WitnessExposure
{
    public Guid PersonId { get; init; }

    public WitnessExposureSource Source { get; init; }

    public long SinceMinute { get; set; }
}
