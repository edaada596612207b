/*
 * Watches rooms holding SCPs that require memetic isolation and penalises containment outside a
 * memetic containment unit. OnScpAssigned sends a warning mail and event at assignment time.
 * Update rolls a leak chance each step for every powered, non-breached room whose SCP needs
 * isolation but sits in an ordinary unit. A leak costs research points and audit rating and
 * damages one random scientist. A per-room counter opens an ethics case on every third leak, and
 * moving the SCP into a memetic unit clears that counter. TriggerMemeticBreach is a separate,
 * heavier site-wide penalty.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>技术手册 §13.3·10：模因类 Keter 须运行在隔离收容单元内，否则有模因泄露风险。</summary>
public static class MemeticContainmentSystem
{
    /// <summary>每游戏分钟泄露概率基值（与规程风险乘数累乘）。</summary>
    private const double BaseLeakRatePerMinute = 0.00012;

    public static bool IsInMemeticRoom(GameWorld world, PlacedStructure room)
        => TopologyHelper.IsMemeticContainment(world.RoomRegistry.GetRoom(room.DefinitionId));

    public static void OnScpAssigned(GameWorld world, PlacedStructure room, ScpDefinition scp)
    {
        if (!scp.RequiresMemeticRoom)
            return;

        if (IsInMemeticRoom(world, room))
            return;

        // The mail id combines the SCP id and the game minute, so reassigning the same SCP in a
        // different minute produces a distinct id.
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.memetic.warn.{scp.Id}.{world.GameMinute}",
            Sender = "站点安保部",
            Subject = $"模因收容违规 — {scp.Name}",
            Body = $"{scp.Name} 已分配至非模因隔离单元。须迁入模因隔离收容单元（room.containment.memetic），否则可能触发模因泄露事件。",
            GameMinute = world.GameMinute
        });

        world.AddEvent(
            "模因收容",
            $"{scp.Name} 未处于模因隔离单元，泄露风险极高。",
            GameEventSeverity.Warning);
    }

    public static void Update(GameWorld world, Random rng, int deltaMinutes)
    {
        foreach (var room in world.GetAllRooms())
        {
            if (string.IsNullOrEmpty(room.AssignedScpId) || !room.Powered
                || room.ContainmentStatus == ContainmentStatus.Breach)
                continue;

            var scp = world.ScpRegistry.Get(room.AssignedScpId);
            if (scp == null || !scp.RequiresMemeticRoom)
                continue;

            if (IsInMemeticRoom(world, room))
            {
                world.MemeticLeakStreakDays.Remove(room.InstanceId.ToString());
                continue;
            }

            var protocolMult = ContainmentMeasureHelper.GetProtocolRiskMultiplier(world, room, scp.Id);
            protocolMult *= Scp055MemorySystem.GetMemeticLeakMultiplier(world);
            // The chance scales linearly with elapsed minutes. With both multipliers at 1 and a
            // 60-minute step, 0.00012 × 60 = 0.0072, about a 0.7% chance.
            var leakChance = BaseLeakRatePerMinute * protocolMult * deltaMinutes;
            // NextDouble returns values in [0,1), so a chance of zero or less never triggers a
            // leak.
            if (rng.NextDouble() >= leakChance)
                continue;

            TriggerMemeticLeak(world, room, scp);
        }
    }

    private static void TriggerMemeticLeak(GameWorld world, PlacedStructure room, ScpDefinition scp)
    {
        world.ResearchPoints = Math.Max(0, world.ResearchPoints - 15);
        AuditSystem.AdjustRating(world, -4, $"{scp.Name} 模因泄露");

        var researchers = world.Personnel.Where(p => p.Type == PersonnelType.Scientist && !p.Evacuated).ToList();
        if (researchers.Count > 0)
        {
            var victim = researchers[Random.Shared.Next(researchers.Count)];
            var reduction = MemeticTrainingSystem.GetCasualtyReduction(victim);
            // Training and consultant bonuses add together but are capped at 75%. For example,
            // advanced training (0.5) plus a bonus of 0.3 gives 0.75, so the loss is 25 × 0.25 =
            // 6.25 before the firewall multiplier.
            reduction = Math.Min(0.75f, reduction + ExpertConsultantSystem.GetMemeticCasualtyReductionBonus(world));
            var mentalLoss = 25f * (1f - reduction) * MemeticFirewallSystem.GetLeakReductionMultiplier(world);
            victim.MentalState = Math.Max(0f, victim.MentalState - mentalLoss);
            // Acute trauma applies only when the total reduction is under 50%, so advanced
            // training alone (exactly 0.5) avoids it.
            if (scp.Id == "scp-2521" && reduction < 0.5f)
                TraumaChainSystem.ApplyTrauma(world, victim, scp.Id, TraumaSeverity.Acute);
        }

        world.AddEvent("模因泄露", $"{scp.Name} 模因危害自非隔离单元扩散，研究人员认知受损。", GameEventSeverity.Critical);

        var ekey = room.InstanceId.ToString();
        // Counts leaks per room instance id, and a missing key starts at zero.
        var leakDays = world.MemeticLeakStreakDays.GetValueOrDefault(ekey) + 1;
        world.MemeticLeakStreakDays[ekey] = leakDays;
        if (leakDays >= 3)
        {
            EthicsSystem.OpenMemeticComplianceCase(world, scp.Name);
            world.MemeticLeakStreakDays[ekey] = 0;
        }
    }

    public static void TriggerMemeticBreach(GameWorld world, PlacedStructure room, ScpDefinition scp)
    {
        world.ResearchPoints = Math.Max(0, world.ResearchPoints - 30);
        AuditSystem.AdjustRating(world, -8, $"{scp.Name} 模因突破");
        foreach (var p in world.Personnel.Where(p => !p.Evacuated))
        {
            var reduction = p.Type == PersonnelType.Scientist
                ? MemeticTrainingSystem.GetCasualtyReduction(p)
                : 0f;
            // Scientists lose 20 scaled by their training, and everyone else loses a flat 10.
            // Unlike a leak, no consultant bonus or firewall multiplier applies here.
            var loss = (p.Type == PersonnelType.Scientist ? 20f : 10f) * (1f - reduction);
            p.MentalState = Math.Max(0f, p.MentalState - loss);
        }

        world.AddEvent("模因突破", $"{scp.Name} 模因危害升级，全站人员认知受损。", GameEventSeverity.Critical);
        EthicsSystem.OpenMemeticComplianceCase(world, scp.Name);
    }
}
