/*
 * Once per in-game day, this raises world.Scp1425.CirculationIndex for each secure, powered
 * scp-1425 room with an active project or procedure node, capped at 100. It then reacts by band: a
 * mail from 60 up to 85, and a breach with a critical alert at 85 or more outside a memetic room.
 * Otherwise it may run Protocol Ophiuchus at 95, CMA copy recovery, and a warning broadcast from
 * 40. OnProcedureComplete unlocks the CMA watch, which halves growth and enables recovery.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Research;

namespace FendeZa.Core.Simulation;

/// <summary>
/// SCP-1425 Star Signals：流通指数累积、CMA 监控、Protocol Ophiuchus。
/// </summary>
public static class Scp1425PublicationSystem
{
    private const string Scp1425Id = "scp-1425";
    private const float ProgressPerResearchDay = 3.5f;
    private const float WarningThreshold = 60f;
    private const float EscalationThreshold = 85f;
    private const float OphiuchusThreshold = 95f;

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        if (world.GameMinute % 1440L != 0)
        {
            return;
        }

        foreach (var room in world.GetAllRooms())
        {
            if (room.AssignedScpId != Scp1425Id || room.ContainmentStatus != ContainmentStatus.Secure || !room.Powered)
            {
                continue;
            }

            var activeResearch = world.ActiveResearchProgress.ContainsKey(ResearchNodeIds.Project(Scp1425Id))
                                 || world.ActiveResearchProgress.ContainsKey(ResearchNodeIds.Procedure(Scp1425Id));
            if (!activeResearch)
            {
                continue;
            }

            var inMemeticRoom = MemeticContainmentSystem.IsInMemeticRoom(world, room);
            var compliant = ContainmentMeasureHelper.AreAllMeasuresActive(world, room, Scp1425Id);
            // Worked values: base 3.5; memetic room 1.225; non-compliant 8.75 outside or about
            // 3.06 inside a memetic room; CMA halves any of these. Unlike SCP-140, the firewall
            // factor applies without any unlock.
            var delta = ProgressPerResearchDay;
            if (inMemeticRoom)
            {
                delta *= 0.35f;
            }

            if (!compliant)
            {
                delta *= 2.5f;
            }

            if (world.Scp1425.CmaMediaWatchUnlocked)
            {
                delta *= 0.5f;
            }

            delta *= MemeticFirewallSystem.GetMentalReductionMultiplier(world);
            world.Scp1425.CirculationIndex = Math.Min(100f, world.Scp1425.CirculationIndex + delta);
            world.Scp1425.LastProgressDay = world.GameDay;

            // A new mail is added on every daily tick while the index stays in the 60 to 85 band,
            // and the minute in the id keeps each one distinct.
            if (world.Scp1425.CirculationIndex >= WarningThreshold && world.Scp1425.CirculationIndex < EscalationThreshold)
            {
                world.Mails.Add(new MailMessage
                {
                    Id = $"mail.scp1425.warn.{world.GameMinute}",
                    Sender = "伦理委员会",
                    Subject = "SCP-1425 流通指数预警",
                    Body = $"Star Signals 流通指数已达 {world.Scp1425.CirculationIndex:F0}%。请限制研究并启用 CMA 监控。",
                    GameMinute = world.GameMinute,
                });
            }

            // Outside a memetic room at 85 or more, this branch runs every day and skips the else
            // block, so Ophiuchus, CMA recovery and the 40 broadcast are reached there only below
            // 85.
            if (world.Scp1425.CirculationIndex >= EscalationThreshold && !inMemeticRoom)
            {
                ScpBreachRouter.TriggerBreach(world, room, Scp1425Id, "SCP-1425 流通指数突破模因阈值，Star Signals 危害升级。");
                CassieAlertHelper.Broadcast(world, "MEM-1425-02", CassiePriority.Critical,
                    "SCP-1425 circulation threshold exceeded. Memetic escalation.", "mem:1425:02", 720);
            }
            else
            {
                // Because 95 is above 85, this is reached only for a memetic room.
                if (world.Scp1425.CirculationIndex >= OphiuchusThreshold && !world.Scp1425.OphiuchusTriggered)
                {
                    TriggerOphiuchus(world);
                }

                // A 12% daily chance to cut 8 points, floored at 0; it runs after the Ophiuchus
                // check, so recovery cannot prevent Ophiuchus on the same tick.
                if (world.Scp1425.CmaMediaWatchUnlocked && rng.NextDouble() < 0.12)
                {
                    world.Scp1425.CirculationIndex = Math.Max(0f, world.Scp1425.CirculationIndex - 8f);
                    world.AddEvent("1425 副本回收", "CMA 监控回收一批 Star Signals 副本，流通指数下降。", GameEventSeverity.Info, GameEventCategory.Unknown);
                }

                // Checked after recovery, so a cut from 45 to 37 suppresses this broadcast.
                if (world.Scp1425.CirculationIndex >= 40f)
                {
                    CassieAlertHelper.Broadcast(world, "MEM-1425-01", CassiePriority.Warning,
                        "SCP-1425 Star Signals circulation rising. Restrict research access.", "mem:1425:01", 480);
                }
            }
        }
    }

    public static void OnProcedureComplete(GameWorld world)
    {
        world.Scp1425.CmaMediaWatchUnlocked = true;
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.scp1425.cma.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "CMA 媒体监控已部署",
            Body = "SCP-1425 研究流通指数增速减半。全国广播关键词监控已上线。",
            GameMinute = world.GameMinute,
        });
    }

    public static string GetStatusLabel(GameWorld world) =>
        $"流通指数 {world.Scp1425.CirculationIndex:F0}%{(world.Scp1425.CmaMediaWatchUnlocked ? " · CMA 监控" : "")}{(world.Scp1425.OphiuchusTriggered ? " · Ophiuchus" : "")}";

    private static void TriggerOphiuchus(GameWorld world)
    {
        world.Scp1425.OphiuchusTriggered = true;
        // The stage numbers each catalog mail starting at 1 and ends one past the number of mails
        // sent.
        world.Scp1425.OphiuchusMailStage = 1;
        foreach (var (subject, body) in NarrativeCatalog.Scp1425OphiuchusMails())
        {
            world.Mails.Add(new MailMessage
            {
                Id = $"mail.scp1425.ophiuchus.{world.Scp1425.OphiuchusMailStage}.{world.GameMinute}",
                Sender = "O5 议会",
                Subject = subject,
                Body = body,
                GameMinute = world.GameMinute,
            });
            world.Scp1425.OphiuchusMailStage++;
        }

        EthicsSystem.OpenMemeticComplianceCase(world, "SCP-1425");
        AuditSystem.AdjustRating(world, -10, "SCP-1425 Protocol Ophiuchus");
        world.AddEvent("Protocol Ophiuchus", "SCP-1425 流通指数临界，O5 启动 Ophiuchus 协议。", GameEventSeverity.Critical, GameEventCategory.Unknown);
    }
}
