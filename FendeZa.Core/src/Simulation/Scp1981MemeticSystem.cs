/*
 * Rolls once per tick for a memetic video leak from SCP-1981 while it is being researched outside
 * a memetic room. A hit costs research points, audit rating and scientist mental state, and can
 * open an ethics case. Only powered, non-breached SCP-1981 rooms with a registry entry and an
 * active project or procedure node are considered.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Personnel;
using FendeZa.Core.Research;

namespace FendeZa.Core.Simulation;

/// <summary>SCP-1981：研究房模因录像触发与伦理案。</summary>
public static class Scp1981MemeticSystem
{
    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        foreach (var room in world.GetAllRooms())
        {
            if (room.AssignedScpId != "scp-1981" || !room.Powered ||
                room.ContainmentStatus == ContainmentStatus.Breach)
                continue;

            var scp = world.ScpRegistry.Get("scp-1981");
            if (scp == null)
                continue;

            var researching = world.ActiveResearchProgress.ContainsKey(
                                  ResearchNodeIds.Project("scp-1981")) ||
                              world.ActiveResearchProgress.ContainsKey(
                                  ResearchNodeIds.Procedure("scp-1981"));
            if (!researching || MemeticContainmentSystem.IsInMemeticRoom(world, room))
                continue;

            var mult = ContainmentMeasureHelper.GetProtocolRiskMultiplier(world, room, scp.Id);
            // The chance scales with the protocol risk multiplier and the tick length. For
            // example, a multiplier of 1 and a 10-minute tick give 0.0008 × 10 = 0.8%.
            if (rng.NextDouble() >= 0.0008 * mult * deltaMinutes)
                continue;

            // Example: a firewall multiplier of 0.5 gives (int)(20 × 0.5) = 10 research points
            // lost, with the total floored at zero.
            var loss = (int)(20 * MemeticFirewallSystem.GetMentalReductionMultiplier(world));
            world.ResearchPoints = Math.Max(0, world.ResearchPoints - loss);
            AuditSystem.AdjustRating(world, -5, "SCP-1981 模因录像泄露");

            foreach (var p in world.Personnel.Where(p => p.Type == PersonnelType.Scientist && !p.Evacuated))
                p.MentalState = Math.Max(0f, p.MentalState - 8f * MemeticFirewallSystem.GetMentalReductionMultiplier(world));

            world.AddEvent("模因录像", "SCP-1981 分裂画面录像在非隔离环境播放，研究人员出现生理异常反应。",
                Events.GameEventSeverity.Warning);
            Cassie.CassieAlertHelper.Broadcast(world, "MEM-1981-01", Cassie.CassiePriority.Warning,
                "SCP-1981 memetic video exposure detected. Cease playback immediately.", "mem:1981:01", 360);

            // Only 15% of leaks also open an ethics case and send a critical alert.
            if (rng.NextDouble() < 0.15)
            {
                EthicsSystem.OpenMemeticComplianceCase(world, "SCP-1981");
                Cassie.CassieAlertHelper.Broadcast(world, "MEM-1981-02", Cassie.CassiePriority.Critical,
                    "SCP-1981 research incident. Ethics review required.", "mem:1981:02", 720);
            }
        }
    }
}
