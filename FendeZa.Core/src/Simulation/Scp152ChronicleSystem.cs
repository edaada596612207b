/*
 * Once per in-game day, while a room is assigned scp-152 and is not breached, this rebuilds a
 * seven-entry forecast in world.Scp152Forecast and mails it. Each entry draws a label from crisis
 * candidates gathered from current world state. Its accuracy flag is rolled against 0.72 when all
 * measures are active, or 0.58 otherwise. The same tick may request a time-loop hint and
 * re-broadcasts the archive alert.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.RandomCrises;

namespace FendeZa.Core.Simulation;

/// <summary>
/// SCP-152「时空年鉴」：未来七日异常摘要（档案馆镜像预报）。
/// </summary>
public static class Scp152ChronicleSystem
{
    private const long MinutesPerDay = 1440L;

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        if (world.GameMinute % MinutesPerDay != 0)
        {
            return;
        }

        // Only the first room assigned scp-152 is considered.
        var room152 = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == "scp-152");
        if (room152 == null || room152.ContainmentStatus == ContainmentStatus.Breach)
        {
            return;
        }

        var today = world.GameDay;
        // LastForecastDay prevents a second rebuild if the daily tick repeats within the same
        // GameDay.
        if (world.Scp152Forecast.LastForecastDay == today)
        {
            return;
        }

        world.Scp152Forecast.LastForecastDay = today;
        // Old entries are dropped, so the list always covers offsets 1 through 7 from today.
        world.Scp152Forecast.Entries.Clear();
        var accuracy = ContainmentMeasureHelper.AreAllMeasuresActive(world, room152, "scp-152") ? 0.72 : 0.58;
        for (var offset = 1; offset <= 7; offset++)
        {
            var entry = BuildForecastEntry(world, offset, rng, accuracy);
            world.Scp152Forecast.Entries.Add(entry);
        }

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.scp152.forecast.{world.GameMinute}",
            Sender = "基金会档案馆",
            Subject = "SCP-152 时空年鉴 — 未来七日摘要",
            Body = NarrativeCatalog.FormatScp152ForecastMail(world.Scp152Forecast.Entries),
            GameMinute = world.GameMinute,
        });

        // Needs the hint flag unset, an active SCP-087 descent, and a 25% roll; TryTriggerHint
        // decides the rest.
        if (!world.Scp152Forecast.TimeLoopHintTriggered && world.Scp087Descent.Active && rng.NextDouble() < 0.25)
        {
            TimeLoopCrisisSystem.TryTriggerHint(world, rng);
        }

        CassieAlertHelper.Broadcast(world, "ARC-152-01", CassiePriority.Attention,
            "SCP-152 chronicle updated. Review forecast mail in archives.", "arc:152:01", 1440);
    }

    private static CrisisForecastEntry BuildForecastEntry(GameWorld world, int offset, Random rng, double accuracy)
    {
        var candidates = CollectCandidates(world, offset);
        // With no candidates the entry is redacted and never accurate; 40% of the time it still
        // shows a censorship label instead of the all-clear.
        if (candidates.Count == 0)
        {
            return new CrisisForecastEntry
            {
                DayOffset = offset,
                Label = rng.NextDouble() < 0.4 ? "████ 审查阴云" : "无明显异常",
                IsRedacted = true,
                IsAccurate = false,
            };
        }

        // The first draw is kept when the accuracy roll succeeds. On failure with two or more
        // candidates, a fresh draw replaces it and can land on the same label; IsAccurate stays
        // false either way.
        var pick = candidates[rng.Next(candidates.Count)];
        var correct = rng.NextDouble() < accuracy;
        if (!correct && candidates.Count > 1)
        {
            pick = candidates[rng.Next(candidates.Count)];
        }

        return new CrisisForecastEntry
        {
            DayOffset = offset,
            Label = pick,
            IsRedacted = rng.NextDouble() < 0.15,
            IsAccurate = correct,
        };
    }

    private static List<string> CollectCandidates(GameWorld world, int offset)
    {
        var list = new List<string>();
        // The candidates depend only on current state and offset is not read, so every forecast
        // day draws from the same list.
        var load = PeakLoadForecastSystem.ComputeProjectedLoad(world);
        var gen = PeakLoadForecastSystem.ComputeProjectedGeneration(world);
        // Projected load must exceed generation by more than 50; a gap of exactly 50 adds nothing.
        if (load - gen > 50)
        {
            list.Add("电力阴云");
        }

        if (world.DClassTest.Schedules.Any(s => s.OverdueDays > 0))
        {
            list.Add("测试阴云");
        }

        // More than three infested cells, so four or more.
        if (world.PipeInfestationCells.Count > 3)
        {
            list.Add("管道阴云");
        }

        // Breach recency comes from a static MissionSystem call, not from the world argument.
        if (MissionSystem.GetDaysSinceLastBreach() < 7)
        {
            list.Add("突破阴云");
        }

        if (world.SiteAuditRating < 50)
        {
            list.Add("审计阴云");
        }

        if (world.Logistics.ColdChainDisrupted)
        {
            list.Add("冷链阴云");
        }

        if (Scp079CascadeSystem.IsForecastCandidate(world))
        {
            list.Add("079级联阴云");
        }

        if (EpidemicQuarantineSystem.IsForecastCandidate(world))
        {
            list.Add("检疫阴云");
        }

        if (O5SurpriseInspectionSystem.IsForecastCandidate(world))
        {
            list.Add("O5视察阴云");
        }

        if (DeviceAgingWaveSystem.IsForecastCandidate(world))
        {
            list.Add("老化阴云");
        }

        if (ElevatorFailureWaveSystem.IsForecastCandidate(world))
        {
            list.Add("电梯阴云");
        }

        if (DreamMemeticOutbreakSystem.IsForecastCandidate(world))
        {
            list.Add("梦境阴云");
        }

        if (PayrollStrikeSystem.IsForecastCandidate(world))
        {
            list.Add("罢工阴云");
        }

        if (ConvoyAmbushCrisisSystem.IsForecastCandidate(world))
        {
            list.Add("车队阴云");
        }

        if (FoundationBlackStarSystem.IsForecastCandidate(world))
        {
            list.Add("黑星阴云");
        }

        if (SurfaceWeatherCrisisSystem.IsForecastCandidate(world))
        {
            list.Add("天气阴云");
        }

        if (RandomSecurityAuditSystem.IsForecastCandidate(world))
        {
            list.Add("审查阴云");
        }

        if (ResearchRaceCrisisSystem.IsForecastCandidate(world))
        {
            list.Add("竞速阴云");
        }

        if (RealityRiftCrisisSystem.IsForecastCandidate(world))
        {
            list.Add("裂缝阴云");
        }

        if (TimeLoopCrisisSystem.IsForecastCandidate(world))
        {
            list.Add("循环阴云");
        }

        return list;
    }
}
