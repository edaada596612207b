/*
 * Tracks where SCP-423's host text sits and applies daily effects while its room is Secure and
 * finished. At the start of each game day, research activity grows the shelf count and can move
 * the host to a shelf book. The curfew check then counts violations and escalates on every third
 * one, and random rolls start document pollution or pull the host back to the journal. Escort,
 * removal and recovery methods change the same world.Scp423 state from outside, while the status
 * label and research multiplier read it.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Simulation
{
    /// <summary>
    /// SCP-423 Guest Researcher Fred。
    /// </summary>
    public static class Scp423FredBookSystem
    {
        private const string Scp423Id = "scp-423";
        private const string JournalMeasureId = "measure.scp-423.journal-423";

        public static void Update(GameWorld world, int deltaMinutes, Random rng)
        {
            if (!Is423Contained(world))
            {
                return;
            }

            if (world.GameMinute % 1440 == 0)
            {
                TickResearchBooks(world);
            }

            // This condition reduces to GameMinute % 1440 == 0, so curfew is checked on the same
            // tick as the book tick and after it. A host moved to a shelf by TickResearchBooks
            // therefore counts as a violation that same midnight.
            if (world.GameMinute / 60 % 24 == 0 && world.GameMinute % 60 == 0)
            {
                CheckNightCurfew(world);
            }

            // All later rolls also run only once per day.
            if (world.GameMinute % 1440 != 0)
            {
                return;
            }

            // The electronic notes mandate cuts the daily pollution chance from 2% to 0.5%.
            double pollutionChance = world.Scp423.ElectronicNotesMandate ? 0.005 : 0.02;
            if (rng.NextDouble() < pollutionChance)
            {
                TriggerDocumentPollution(world);
            }

            // A shelf host returns to the journal with a 15% chance per day. The shelf count never
            // drops in this class, so once it passes 2, the next day with active research moves
            // the host back out.
            if (world.Scp423.CurrentHost == Scp423HostLocation.ShelfBook && rng.NextDouble() < 0.15)
            {
                world.Scp423.CurrentHost = Scp423HostLocation.Journal423;
            }
        }

        public static bool Is423Contained(GameWorld world)
        {
            // Unlike SCP-4000, power is not required.
            return world.GetAllRooms().Any(r =>
                r.AssignedScpId == Scp423Id &&
                r.ContainmentStatus == ContainmentStatus.Secure &&
                !r.IsUnderConstruction);
        }

        public static bool TryApproveEscort(GameWorld world)
        {
            // Only containment is checked; approving again while the book is in transit just sets
            // the same flags again.
            if (!Is423Contained(world))
            {
                return false;
            }

            world.Scp423.EscortApproved = true;
            world.Scp423.BookInTransit = true;
            world.Scp423.CurrentHost = Scp423HostLocation.InTransit;
            world.AddEvent("423 外运", "SCP-423 书籍外运已批准 escort。", GameEventSeverity.Info);
            return true;
        }

        public static bool TryCompleteEscortReturn(GameWorld world)
        {
            // Fails unless the book is in transit; a completed return always puts the host back in
            // the journal.
            if (!world.Scp423.BookInTransit)
            {
                return false;
            }

            world.Scp423.BookInTransit = false;
            world.Scp423.EscortApproved = false;
            world.Scp423.CurrentHost = Scp423HostLocation.Journal423;
            return true;
        }

        public static void TriggerUnauthorizedRemoval(GameWorld world, PlacedStructure room)
        {
            world.Scp423.CurrentHost = Scp423HostLocation.External;
            ScpBreachRouter.TriggerBreach(world, room, Scp423Id, "SCP-423 书籍未经批准离开收容单元，Fred 失窃。");
            CassieAlertHelper.Broadcast(world, "BK-423-01", CassiePriority.Critical,
                "SCP-423 book removed without authorization.", "bk:423:01", 360, 5f);
        }

        public static void OnElectronicNotesComplete(GameWorld world)
        {
            world.Scp423.ElectronicNotesMandate = true;
        }

        public static void OnIncineratorComplete(GameWorld world)
        {
            world.Scp423.IncineratorAutomated = true;
        }

        public static string GetStatusLabel(GameWorld world)
        {
            string host = world.Scp423.CurrentHost switch
            {
                Scp423HostLocation.Journal423 => "423 日志",
                Scp423HostLocation.ShelfBook => $"书架 ({world.Scp423.ShelfBookCount} 本)",
                Scp423HostLocation.InTransit => "外运中",
                Scp423HostLocation.External => "离单元",
                _ => "未知"
            };

            string curfew = world.Scp423.NightCurfewViolations > 0
                ? $" · 夜间违规 {world.Scp423.NightCurfewViolations}"
                : "";
            string pollution = world.GameMinute < world.Scp423.DocumentPollutionUntilMinute
                ? " · 文档污染"
                : "";
            return $"Fred @ {host}{curfew}{pollution}";
        }

        public static float GetResearchSpeedMultiplier(GameWorld world)
        {
            return world.GameMinute < world.Scp423.DocumentPollutionUntilMinute ? 0.95f : 1f;
        }

        public static void OnObjectRecovery(GameWorld world)
        {
            world.Scp423.CurrentHost = Scp423HostLocation.Journal423;
            world.Scp423.BookInTransit = false;
            world.Scp423.EscortApproved = false;
            world.Scp423.NightCurfewViolations = 0;
            // -1 puts the pollution end before minute 0, so pollution checks read false until
            // pollution is triggered again; ShelfBookCount is not reset.
            world.Scp423.DocumentPollutionUntilMinute = -1;
        }

        private static void TickResearchBooks(GameWorld world)
        {
            if (world.ActiveResearchProgress.Count == 0)
            {
                return;
            }

            // The shelf count grows by one per day with active research, capped at 12; the host
            // moves to a shelf from the third book on.
            world.Scp423.ShelfBookCount = Math.Min(12, world.Scp423.ShelfBookCount + 1);
            if (world.Scp423.CurrentHost == Scp423HostLocation.Journal423 && world.Scp423.ShelfBookCount > 2)
            {
                world.Scp423.CurrentHost = Scp423HostLocation.ShelfBook;
            }
        }

        private static void CheckNightCurfew(GameWorld world)
        {
            PlacedStructure? room = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == Scp423Id);
            if (room == null)
            {
                return;
            }

            bool bookInJournal = world.Scp423.CurrentHost == Scp423HostLocation.Journal423;
            // A night is a violation when the host is outside the journal, the journal measure is
            // missing, or any required measure is inactive.
            if (!bookInJournal || !room.ActiveMeasureIds.Contains(JournalMeasureId) ||
                !ContainmentMeasureHelper.AreAllMeasuresActive(world, room, Scp423Id))
            {
                world.Scp423.NightCurfewViolations++;
                // At the third violation, the case, rating penalty, mail and alert fire once and
                // the counter resets, so escalation repeats every three violating nights.
                if (world.Scp423.NightCurfewViolations >= 3)
                {
                    EthicsSystem.OpenMemeticComplianceCase(world, Scp423Id);
                    AuditSystem.AdjustRating(world, -2, "SCP-423 Guest Researcher Fred");
                    world.Mails.Add(new MailMessage
                    {
                        Id = $"mail.423.fred.{world.GameMinute}",
                        Sender = "研究部",
                        Subject = "Guest Researcher Fred 附注",
                        Body = "多名研究员笔记中出现未授权「Guest Researcher Fred」附注。请检查纸质材料并改用电子记录。",
                        GameMinute = world.GameMinute
                    });
                    CassieAlertHelper.Broadcast(world, "BK-423-02", CassiePriority.Warning,
                        "SCP-423 textual contamination detected in site documents.",
                        "bk:423:02", 480, 5f);
                    world.Scp423.NightCurfewViolations = 0;
                }
            }
        }

        private static void TriggerDocumentPollution(GameWorld world)
        {
            // Pollution lasts three days (4320 minutes) from the current minute; a new trigger
            // overwrites the end time rather than adding to it.
            world.Scp423.DocumentPollutionUntilMinute = world.GameMinute + 3 * 1440;
            world.AddEvent("423 污染", "Fred 疑似迁移至站点研究文档，同层科研效率下降。", GameEventSeverity.Warning);
        }
    }
}
