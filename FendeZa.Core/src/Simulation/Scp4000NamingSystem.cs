/*
 * Tracks a naming-hazard pressure value for SCP-4000 and turns text exposures into violations
 * while a filtering condition holds. ShouldFilterUi gates mail scanning in Update, text-exposure
 * checks and epithet recording, which all return early when it is false. Each violation raises
 * pressure, lowers the mental state of the longest-serving staff member and cuts the audit rating.
 * Update decays pressure once per game day and escalates to a breach when pressure reaches
 * PressureThreshold. The rotation index and the recent-hash list in world.Scp4000Naming are shared
 * by display, recording and the Eshu reset, which clears pressure, violation count and hash
 * history together.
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
    /// SCP-4000 命名危害：Fullname 禁令 + 花式描述（Eshu 轮询）+ 再收容协议。
    /// </summary>
    public static class Scp4000NamingSystem
    {
        private const string Scp4000Id = "scp-4000";
        /// <summary>
        /// Pressure never exceeds this value because TriggerViolation clamps to it, so the breach
        /// check in Update fires when pressure equals exactly 100.
        /// </summary>
        private const float PressureThreshold = 100f;
        private const int EpithetRepeatWindowDays = 7;

        /// <summary>
        /// True when at least one room holding scp-4000 is Secure, powered and finished; a
        /// breached, unpowered or under-construction room does not count.
        /// </summary>
        public static bool Is4000ContainedSecure(GameWorld world)
        {
            return world.GetAllRooms().Any(r =>
                r.AssignedScpId == Scp4000Id &&
                r.ContainmentStatus == ContainmentStatus.Secure &&
                r.Powered &&
                !r.IsUnderConstruction);
        }

        /// <summary>
        /// Filtering switches on in any of three ways: a securely contained room, pressure of at
        /// least 25, or an active memetic breach attributed to scp-4000. Once pressure passes 25,
        /// the rules keep applying even if the room loses power.
        /// </summary>
        public static bool ShouldFilterUi(GameWorld world)
        {
            return Is4000ContainedSecure(world)
                   || world.Scp4000Naming.NomenclaturePressure >= 25f
                   || (world.MemeticBreach.IsActive && world.MemeticBreach.ActiveScpId == Scp4000Id);
        }

        /// <summary>
        /// The rotation advances at most once per game day before the read, so repeated calls on
        /// the same day return the same epithet.
        /// </summary>
        public static string GetDisplayEpithet(GameWorld world)
        {
            AdvanceEpithetIfNeeded(world);
            return InfohazardTextFilter.GetRotatingEpithet(world.Scp4000Naming.EpithetRotationIndex);
        }

        public static string FilterDisplayText(GameWorld world, string text)
        {
            return InfohazardTextFilter.Filter4000(text, ShouldFilterUi(world), world.Scp4000Naming.EpithetRotationIndex);
        }

        /// <summary>
        /// Firewall tier 2 or higher cuts the per-violation mental penalty from 20 to 15 (20 *
        /// 0.75).
        /// </summary>
        public static float GetViolationPenaltyMultiplier(GameWorld world)
        {
            return MemeticFirewallSystem.GetTier(world) >= 2 ? 0.75f : 1f;
        }

        public static void Update(GameWorld world, int deltaMinutes, Random rng)
        {
            // When filtering is off, nothing below runs, including daily decay and breach
            // escalation, so pressure below 25 with no secure room stays at its last value.
            if (!ShouldFilterUi(world))
            {
                return;
            }

            // Only unread mail is scanned, and the loop stops at the first match, so one call
            // raises at most one mail violation; mails are not marked read here, so a matching
            // mail can be found again on a later call.
            foreach (MailMessage mail in world.Mails.Where(m => !m.IsRead))
            {
                if (InfohazardTextFilter.Contains4000ForbiddenTerm(mail.Body) ||
                    InfohazardTextFilter.Contains4000RepeatedEpithet(mail.Body, world.Scp4000Naming.RecentEpithetHashes))
                {
                    TriggerViolation(world, "邮件系统检测到命名危害违规。");
                    break;
                }
            }

            // Daily decay fires only on a call whose GameMinute is an exact multiple of 1440. Base
            // decay is 2, or 4 with the rotator, times 1.5 when every containment measure is
            // active: rotator plus full measures gives 6 per day, so pressure 50 falls to 44.
            if (world.Scp4000Naming.NomenclaturePressure > 0f && world.GameMinute % 1440 == 0)
            {
                float decay = world.Scp4000Naming.EpithetRotatorUnlocked ? 4f : 2f;
                PlacedStructure? room = Get4000Room(world);
                if (room != null && ContainmentMeasureHelper.AreAllMeasuresActive(world, room, Scp4000Id))
                {
                    decay *= 1.5f;
                }

                world.Scp4000Naming.NomenclaturePressure = Math.Max(0f, world.Scp4000Naming.NomenclaturePressure - decay);
            }

            // The warning band runs from 80 up to but not including 100; at 100 the breach path
            // below takes over instead.
            if (world.Scp4000Naming.NomenclaturePressure >= 80f && world.Scp4000Naming.NomenclaturePressure < PressureThreshold)
            {
                CassieAlertHelper.Broadcast(world, "NOM-4000-02", CassiePriority.Warning,
                    "Nomenclative hazard pressure critical. Initiate Protocol 4000-Eshu.",
                    "nom:4000:02", 480, 5f);
            }

            // TryTriggerMemeticBreach skips a room already in Breach, so staying at 100 does not
            // route a new breach on every call.
            if (world.Scp4000Naming.NomenclaturePressure >= PressureThreshold)
            {
                TryTriggerMemeticBreach(world);
            }
        }

        /// <summary>UI/邮件展示前扫描明文。</summary>
        public static void OnUnfilteredTextExposure(GameWorld world, string source)
        {
            if (!ShouldFilterUi(world))
            {
                return;
            }

            // Checks both forbidden terms and reuse of recently recorded epithets through the hash
            // history.
            if (InfohazardTextFilter.Contains4000ForbiddenTerm(source) ||
                InfohazardTextFilter.Contains4000RepeatedEpithet(source, world.Scp4000Naming.RecentEpithetHashes))
            {
                // The detail passes through FilterDisplayText, so the event log carries the
                // filtered form of the offending text rather than the raw one.
                TriggerViolation(world, $"未过滤命名文本：{FilterDisplayText(world, source)}");
            }
        }

        public static void RecordDisplayedEpithet(GameWorld world, string epithet)
        {
            if (!ShouldFilterUi(world))
            {
                return;
            }

            int hash = InfohazardTextFilter.GetEpithetHash(epithet);
            Scp4000NamingState state = world.Scp4000Naming;
            // Only an immediate repeat of the last recorded hash is a violation here, and the
            // repeated hash is not appended.
            if (state.RecentEpithetHashes.Count > 0 && state.RecentEpithetHashes[^1] == hash)
            {
                TriggerViolation(world, "连续两次使用相同花式描述。");
            }
            else
            {
                state.RecentEpithetHashes.Add(hash);
                // Keeps the eight most recent hashes: adding a ninth removes the oldest at index
                // 0.
                while (state.RecentEpithetHashes.Count > 8)
                {
                    state.RecentEpithetHashes.RemoveAt(0);
                }
            }

            // Set even on a violation; this also stops AdvanceEpithetIfNeeded from rotating again
            // on the same day.
            state.LastEpithetRecordDay = world.GameDay;
        }

        public static bool TryExecuteEshuProtocol(GameWorld world, out string? reason)
        {
            reason = null;
            PlacedStructure? room = Get4000Room(world);
            if (room == null)
            {
                reason = "未找到 SCP-4000 收容单元。";
                return false;
            }

            // Checks run in the order room, cooldown, engineer, so reason reports the first one
            // that fails, and no state changes on failure.
            if (world.GameMinute < world.Scp4000Naming.EshuProtocolCooldownUntil)
            {
                reason = "Protocol 4000-Eshu 冷却中。";
                return false;
            }

            // Only engineers in Working state who are not evacuated count; the protocol does not
            // assign or move them.
            int engineers = world.Personnel.Count(p => p.Type == PersonnelType.Engineer &&
                                                       p.State == PersonnelState.Working && !p.Evacuated);
            if (engineers < 1)
            {
                reason = "须至少 1 名工程师执行再收容。";
                return false;
            }

            world.Scp4000Naming.NomenclaturePressure = 0f;
            world.Scp4000Naming.ViolationCount = 0;
            world.Scp4000Naming.RecentEpithetHashes.Clear();
            // The cooldown is 240 minutes: if the protocol runs at minute 1000, it is refused
            // until minute 1240.
            world.Scp4000Naming.EshuProtocolCooldownUntil = world.GameMinute + 240;

            MemeticBreachEscalationSystem.ClearIfResolved(world, Scp4000Id);
            // Only a Breach status is restored to Secure; any other status is left as it was.
            if (room.ContainmentStatus == ContainmentStatus.Breach)
            {
                room.ContainmentStatus = ContainmentStatus.Secure;
            }

            world.AddEvent("Protocol 4000-Eshu", "命名危害再收容完成，压力归零。", GameEventSeverity.Info);
            reason = "Protocol 4000-Eshu 执行完成。";
            return true;
        }

        public static void OnProcedureComplete(GameWorld world)
        {
            // In this class the rotator lowers pressure per violation from 18 to 12 and doubles
            // the daily decay base from 2 to 4.
            world.Scp4000Naming.EpithetRotatorUnlocked = true;
            world.Mails.Add(new MailMessage
            {
                Id = $"mail.scp4000.rotator.{world.GameMinute}",
                Sender = "O5 议会",
                Subject = "epithet 自动轮换器已部署",
                Body = "SCP-4000 描述轮换终端已上线。重复指称违规率降低 50%，命名压力日衰减提升。",
                GameMinute = world.GameMinute
            });
        }

        public static string GetStatusLabel(GameWorld world)
        {
            // The not-secure label takes priority over any pressure reading, so a breached or
            // unpowered room never shows its pressure here.
            if (!Is4000ContainedSecure(world))
            {
                return "未安全收容";
            }

            float pressure = world.Scp4000Naming.NomenclaturePressure;
            string rot = world.Scp4000Naming.EpithetRotatorUnlocked ? " · 轮换器" : "";
            // Bands: 80 and up is high pressure, 40 to below 80 is pressure, and below 40 is
            // compliant. F0 rounds, so 79.6 prints as 80% under the middle label.
            if (pressure >= 80f)
            {
                return $"命名高压 {pressure:F0}%{rot}";
            }

            if (pressure >= 40f)
            {
                return $"命名压力 {pressure:F0}%{rot}";
            }

            return $"Eshu 合规{rot}";
        }

        private static void AdvanceEpithetIfNeeded(GameWorld world)
        {
            Scp4000NamingState state = world.Scp4000Naming;
            // Rotation is keyed on the game day, advancing the index once when the day differs
            // from the last recorded day. The day is set before recording because
            // RecordDisplayedEpithet returns early when filtering is off; the index still advances
            // then, but no hash is stored.
            if (state.LastEpithetRecordDay != world.GameDay)
            {
                state.EpithetRotationIndex++;
                state.LastEpithetRecordDay = world.GameDay;
                RecordDisplayedEpithet(world, InfohazardTextFilter.GetRotatingEpithet(state.EpithetRotationIndex));
            }
        }

        private static PlacedStructure? Get4000Room(GameWorld world)
        {
            // Returns the first room assigned scp-4000 whatever its status, unlike
            // Is4000ContainedSecure.
            return world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == Scp4000Id);
        }

        private static void TriggerViolation(GameWorld world, string detail)
        {
            PlacedStructure? room = Get4000Room(world);
            // With every measure active only 30% of violations take effect; otherwise the early
            // return below never happens, since NextDouble is always below 1. The roll draws from
            // Random.Shared, not from the rng passed to Update.
            float violationChance = room != null &&
                ContainmentMeasureHelper.AreAllMeasuresActive(world, room, Scp4000Id)
                    ? 0.3f
                    : 1f;

            if (Random.Shared.NextDouble() > violationChance)
            {
                return;
            }

            Scp4000NamingState state = world.Scp4000Naming;
            state.ViolationCount++;
            state.LastViolationMinute = world.GameMinute;
            // Adds 18 per violation, or 12 with the rotator, clamped to 100: pressure 90 plus 18
            // becomes 100, which the next Update call turns into a breach.
            state.NomenclaturePressure = Math.Min(PressureThreshold,
                state.NomenclaturePressure + (state.EpithetRotatorUnlocked ? 12f : 18f));

            // Picks the non-D-class, non-evacuated staff member with the largest time since
            // hiring, that is, the earliest hire.
            StaffMember? docSpeaker = world.Personnel
                .Where(p => !p.Evacuated && p.Type != PersonnelType.DClass)
                .OrderByDescending(p => world.GameMinute - p.HiredAtMinute)
                .FirstOrDefault();
            if (docSpeaker != null)
            {
                float mentalPenalty = 20f * GetViolationPenaltyMultiplier(world);
                docSpeaker.MentalState = Math.Max(0f, docSpeaker.MentalState - mentalPenalty);
            }

            AuditSystem.AdjustRating(world, -4, "SCP-4000 命名违规");
            world.AddEvent("命名危害", $"SCP-4000 命名违规：{detail}", GameEventSeverity.Critical);
            CassieAlertHelper.Broadcast(world, "NOM-4000-01", CassiePriority.Critical,
                "Nomenclative containment breach. Protocol 4000-Eshu required.",
                "nom:4000:01", 360, 5f);

            // ViolationCount is reset only by the Eshu protocol, so every violation from the
            // second one on opens a compliance case.
            if (state.ViolationCount >= 2)
            {
                EthicsSystem.OpenMemeticComplianceCase(world, "SCP-4000");
            }
        }

        private static void TryTriggerMemeticBreach(GameWorld world)
        {
            PlacedStructure? room = Get4000Room(world);
            if (room == null || room.ContainmentStatus == ContainmentStatus.Breach)
            {
                return;
            }

            ScpBreachRouter.TriggerBreach(world, room, Scp4000Id, "命名危害压力临界，Eshu 级收容失效。");
            CassieAlertHelper.Broadcast(world, "NOM-4000-03", CassiePriority.Critical,
                "SCP-4000 nomenclative breach escalation active.", "nom:4000:03", 720, 5f);
        }
    }
}
