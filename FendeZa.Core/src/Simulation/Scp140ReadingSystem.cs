/*
 * Once per in-game day, this raises world.Scp140.ReadingProgress for each secure, powered scp-140
 * room while its project or procedure research node is active, capped at 100. Progress slows in a
 * memetic room, speeds up when measures are inactive, and is scaled by the memetic firewall once
 * OnProcedureComplete unlocks the bookmark. Outside a memetic room, progress from 20 brings a
 * daily audit penalty and from 80 a breach. OnTouchViolation adds a fixed jump.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Research;

namespace FendeZa.Core.Simulation;

/// <summary>
/// SCP-140：异端之书阅读进度——非模因隔离阅读推进累计阈值；规程节点完成后减缓。
/// </summary>
public static class Scp140ReadingSystem
{
    private const string Scp140Id = "scp-140";
    private const float ProgressPerResearchDay = 4f;
    private const float MemeticRoomMultiplier = 0.35f;
    private const float EscalationThreshold = 80f;

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        if (world.GameMinute % 1440L != 0)
        {
            return;
        }

        foreach (var room in world.GetAllRooms())
        {
            if (room.AssignedScpId != Scp140Id || room.ContainmentStatus != ContainmentStatus.Secure || !room.Powered)
            {
                continue;
            }

            // Only an ActiveResearchProgress entry for either node id counts; with neither entry
            // there is no progress.
            var activeResearch = world.ActiveResearchProgress.ContainsKey(ResearchNodeIds.Project(Scp140Id))
                                 || world.ActiveResearchProgress.ContainsKey(ResearchNodeIds.Procedure(Scp140Id));
            if (!activeResearch || world.ScpRegistry.Get(Scp140Id) == null)
            {
                continue;
            }

            var inMemeticRoom = MemeticContainmentSystem.IsInMemeticRoom(world, room);
            var compliant = ContainmentMeasureHelper.AreAllMeasuresActive(world, room, Scp140Id);
            // Worked values before any firewall factor: base 4; memetic room 4 × 0.35 = 1.4;
            // non-compliant outside a memetic room 4 × 2.5 = 10; both together 3.5.
            var delta = ProgressPerResearchDay;
            if (inMemeticRoom)
            {
                delta *= MemeticRoomMultiplier;
            }

            if (!compliant)
            {
                delta *= 2.5f;
            }

            if (world.Scp140.BookmarkUnlocked)
            {
                delta *= MemeticFirewallSystem.GetMentalReductionMultiplier(world);
            }

            // Every matching room adds its own delta to this one shared counter on the same day.
            world.Scp140.ReadingProgress = Math.Min(100f, world.Scp140.ReadingProgress + delta);
            world.Scp140.LastProgressDay = world.GameDay;

            // Repeats on every daily tick while the condition holds, costing 2 rating points each
            // time.
            if (!inMemeticRoom && world.Scp140.ReadingProgress >= 20f)
            {
                AuditSystem.AdjustRating(world, -2, "SCP-140 非模因隔离阅读");
                world.AddEvent("140 阅读进度", "SCP-140 在非隔离环境被研究，模因泄露风险上升。", GameEventSeverity.Warning, GameEventCategory.Unknown);
            }

            // A room inside memetic containment never escalates, however high progress gets.
            if (world.Scp140.ReadingProgress >= EscalationThreshold && !inMemeticRoom)
            {
                ScpBreachRouter.TriggerBreach(world, room, Scp140Id, "SCP-140 阅读进度突破模因阈值，异端之书危害升级。");
                CassieAlertHelper.Broadcast(world, "MEM-140-01", CassiePriority.Critical,
                    "SCP-140 memetic reading threshold exceeded.", "mem:140:01", 720);
            }
        }
    }

    public static void OnProcedureComplete(GameWorld world)
    {
        world.Scp140.BookmarkUnlocked = true;
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.scp140.bookmark.{world.GameMinute}",
            Sender = "异常研究部",
            Subject = "SCP-140 逆模因书签",
            Body = "科研完成 SCP-140 规程节点，已部署逆模因书签协议，阅读进度增速减缓。",
            GameMinute = world.GameMinute,
        });
    }

    public static void OnTouchViolation(GameWorld world, PlacedStructure room)
    {
        // Adds 15 points, capped at 100; for example 90 becomes 100.
        world.Scp140.ReadingProgress = Math.Min(100f, world.Scp140.ReadingProgress + 15f);
        EthicsSystem.OpenMemeticComplianceCase(world, "SCP-140");
        AuditSystem.AdjustRating(world, -6, "SCP-140 禁触违规");
        world.AddEvent("140 禁触违规", "人员违反 SCP-140 禁触规程，阅读进度异常跳涨。", GameEventSeverity.Critical, GameEventCategory.Unknown);
    }

    public static string GetProgressLabel(GameWorld world) =>
        $"阅读进度 {world.Scp140.ReadingProgress:F0}%{(world.Scp140.BookmarkUnlocked ? " · 书签已解锁" : "")}";
}
