/*
 * Drives a four-stage escalation of a memetic breach for one SCP, with all progress kept in
 * world.MemeticBreach. BeginEscalation starts at stage one, sends the opening alert and applies
 * the stage-one effects. Update must then run each simulation step. It first finds the SCP's room
 * again and resets the state if that room is missing, no longer in breach, or breached for a
 * different failure kind. Every full 15 game minutes the stage rises by one, up to four, and
 * between ticks non-evacuated staff lose mental state at a rate that grows with the stage. The UI
 * helpers read the same stage to decide when to force expunged text and when to show the cognitive
 * overlay.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>技术手册 §14：模因突破 4 阶段升级。</summary>
public static class MemeticBreachEscalationSystem
{
    public static void BeginEscalation(GameWorld world, PlacedStructure room, ScpDefinition scp)
    {
        var state = world.MemeticBreach;
        // A repeated call for the SCP that is already escalating is ignored, so its stage and
        // start minute are not rewound. A call for a different SCP replaces the current
        // escalation.
        if (state.IsActive && state.ActiveScpId == scp.Id)
            return;

        state.ActiveScpId = scp.Id;
        state.Stage = 1;
        state.StartedMinute = world.GameMinute;
        state.LastTickMinute = world.GameMinute;
        state.Stage4EthicsOpened = false;

        CassieAlertHelper.Broadcast(
            world,
            "MEM-BRH-01",
            CassiePriority.Emergency,
            "Memetic breach escalation stage one. Site-wide cognitive hazard active.",
            "mem:brh:01",
            30,
            5f);

        // firstTick stops ApplyStageTick from sending its generic stage broadcast, because the
        // stage-one alert was just sent above with its own text.
        ApplyStageTick(world, room, scp, 1, firstTick: true);
    }

    public static void ClearIfResolved(GameWorld world, string scpId)
    {
        if (world.MemeticBreach.ActiveScpId != scpId)
            return;
        world.MemeticBreach.Reset();
    }

    /// <summary>
    /// The threshold is stage 2, or stage 3 at firewall tier 2. For example, a breach at stage 2
    /// forces the expunge UI without the deployed firewall but not with it.
    /// </summary>
    public static bool ShouldForceExpungeUi(GameWorld world)
        => world.MemeticBreach.IsActive
           && world.MemeticBreach.Stage >= (MemeticFirewallSystem.Softens2521Filter(world) ? 3 : 2);

    public static bool ShouldShowCognitiveOverlay(GameWorld world)
        => world.MemeticBreach.IsActive && world.MemeticBreach.Stage >= 3;

    public static void Update(GameWorld world, int deltaMinutes)
    {
        var state = world.MemeticBreach;
        if (!state.IsActive)
            return;

        var room = world.GetAllRoomsWithFloor()
            .FirstOrDefault(p => p.Item1.AssignedScpId == state.ActiveScpId).Item1;
        if (room == null
            || room.ContainmentStatus != ContainmentStatus.Breach
            || room.ObjectFailureKind != ObjectFailureKind.MemeticEscalation)
        {
            state.Reset();
            return;
        }

        var scp = world.ScpRegistry.Get(state.ActiveScpId!);
        if (scp == null)
        {
            state.Reset();
            return;
        }

        const int tickIntervalMinutes = 15;
        if (world.GameMinute - state.LastTickMinute < tickIntervalMinutes)
        {
            if (state.Stage >= 1)
                ApplyContinuousMentalDrain(world, scp, deltaMinutes);
            return;
        }

        // Integer division drops partial intervals. With LastTickMinute 100 and GameMinute 140,
        // two ticks apply and LastTickMinute becomes 140, so the 10 leftover minutes are not
        // carried forward.
        var elapsedTicks = (int)((world.GameMinute - state.LastTickMinute) / tickIntervalMinutes);
        state.LastTickMinute = world.GameMinute;

        for (int i = 0; i < elapsedTicks; i++)
        {
            // The stage caps at 4. After that, further ticks only let the drain continue.
            if (state.Stage >= 4)
                break;
            state.Stage++;
            ApplyStageTick(world, room, scp, state.Stage);
        }

        if (state.Stage >= 1)
            ApplyContinuousMentalDrain(world, scp, deltaMinutes);
    }

    private static void ApplyStageTick(
        GameWorld world,
        PlacedStructure room,
        ScpDefinition scp,
        int stage,
        bool firstTick = false)
    {
        var code = stage switch
        {
            1 => "MEM-BRH-01",
            2 => "MEM-BRH-02",
            3 => "MEM-BRH-03",
            _ => "MEM-BRH-04"
        };

        if (!firstTick)
        {
            CassieAlertHelper.Broadcast(
                world,
                code,
                CassiePriority.Emergency,
                $"Memetic breach escalation stage {stage}.",
                $"mem:brh:{stage:00}",
                20,
                5f);
        }

        if (stage == 2 && scp.Id == "scp-055")
            world.Scp055Memory.Clearness = Math.Max(0, world.Scp055Memory.Clearness - 1);

        // The Stage4EthicsOpened flag makes the rating penalty, the attention increase and the
        // ethics case happen once per escalation. BeginEscalation clears the flag.
        if (stage >= 4 && !world.MemeticBreach.Stage4EthicsOpened)
        {
            world.MemeticBreach.Stage4EthicsOpened = true;
            AuditSystem.AdjustRating(world, -3, $"{scp.Name} 模因突破阶段4");
            world.SatelliteAttention = Math.Min(100f, world.SatelliteAttention + 3f);
            EthicsSystem.OpenMemeticComplianceCase(world, scp.Name);
        }

        world.AddEvent(
            "模因突破",
            $"{scp.Name} 模因危害升级至阶段 {stage}。",
            GameEventSeverity.Critical);
    }

    private static void ApplyContinuousMentalDrain(GameWorld world, ScpDefinition scp, int deltaMinutes)
    {
        var stage = world.MemeticBreach.Stage;
        var filterBonus = MemeticFirewallSystem.GetStageReduction(world);
        var drainMult = MemeticFirewallSystem.GetMentalReductionMultiplier(world);
        // Each stage above one adds 35%, so stage 1 gives 1.0 and stage 4 gives 2.05.
        var stageMult = 1f + (stage - 1) * 0.35f;

        if (scp.Id == "scp-012")
        {
            var anyMemeticRoom = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == scp.Id);
            if (anyMemeticRoom != null && !MemeticContainmentSystem.IsInMemeticRoom(world, anyMemeticRoom))
                stageMult *= 1.3f;
        }

        foreach (var p in world.Personnel.Where(p => !p.Evacuated))
        {
            // Only scientists get training resistance. Every other type uses a rate of 3 with no
            // reduction.
            float ratePerMinute = p.Type == PersonnelType.Scientist ? 5f : 3f;
            float resist = p.Type == PersonnelType.Scientist
                ? MemeticTrainingSystem.GetCasualtyReduction(p)
                : 0f;
            // The rate is per 15 minutes. An untrained scientist at stage 3 (multiplier 1.7) over
            // 15 minutes loses 5 × 1.7 = 8.5 before the firewall multiplier, and the result is
            // floored at zero.
            float loss = ratePerMinute * stageMult * (1f - resist) * deltaMinutes / 15f;
            loss *= drainMult;
            p.MentalState = Math.Max(0f, p.MentalState - loss);
        }
    }
}
