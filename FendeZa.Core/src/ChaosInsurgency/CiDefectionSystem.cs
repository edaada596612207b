/*
 * Runs the security-staff defection cycle: each game day a low-morale guard may turn, gets a
 * seven-day defection window, and pushes up infiltration pressure and raid weighting while active.
 * When the window closes the person either becomes a sleeper or triggers an ethics inquiry.
 * `Update` expires finished windows first, then applies daily defector effects, then tries a new
 * defection, so a window ending at midnight gives no effect that day. Review completions call back
 * in to raise suspicion on active defectors, and `ClearDefector` resets one person.
 */
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.RandomCrises;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.ChaosInsurgency;

public static class CiDefectionSystem
{
    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0 || world.Outcome != GameOutcome.Playing)
        {
            return;
        }

        ExpireDefectors(world);
        TickDefectorActions(world);

        // Defections are only rolled on exact day boundaries (GameMinute a multiple of 1440);
        // other minutes stop here.
        if (world.GameMinute % CiHelper.MinutesPerDay != 0)
        {
            return;
        }

        TryTriggerDefection(world);
    }

    /// <summary>
    /// A negative `DefectorUntilMinute` means the window never ends. Otherwise the end minute is
    /// exclusive: with an end of 20160, minute 20159 is active and 20160 is not.
    /// </summary>
    public static bool IsDefectorActive(StaffMember person, long gameMinute)
    {
        return person.IsCiDefector
               && (person.DefectorUntilMinute < 0 || gameMinute < person.DefectorUntilMinute);
    }

    public static int CountActiveDefectors(GameWorld world)
    {
        return world.Personnel.Count(p => IsDefectorActive(p, world.GameMinute));
    }

    /// <summary>
    /// Every gate must pass before the roll: pressure at least 50, morale below 35, at least one
    /// available guard, 14 days since the last review, 20 days since the last defection (a negative
    /// day means none yet), and no defector already active, so at most one runs at a time.
    /// </summary>
    private static void TryTriggerDefection(GameWorld world)
    {
        if (world.CiInfiltrationPressure < 50f)
        {
            return;
        }

        if (world.SiteMorale >= 35f)
        {
            return;
        }

        if (CiHelper.CountSecurity(world) < 1)
        {
            return;
        }

        if (CiInternalReviewSystem.GetDaysSinceLastReview(world) < 14)
        {
            return;
        }

        if (world.CiInsurgency.LastDefectionDay >= 0 && world.GameDay - world.CiInsurgency.LastDefectionDay < 20)
        {
            return;
        }

        if (CountActiveDefectors(world) > 0)
        {
            return;
        }

        double strikeBoost = PayrollStrikeSystem.IsStrikeActive(world) ? 1.3 : 1.0;
        // The base daily chance is 0.12, and 0.156 while a payroll strike is active.
        double chance = 0.12 * strikeBoost;
        if (Random.Shared.NextDouble() >= chance)
        {
            return;
        }

        var candidates = world.Personnel
            .Where(p => p.Type == PersonnelType.Security && !p.Evacuated && !p.OnMandatoryLeave
                        && !p.IsCiSleeper && !p.IsCiDefector && p.MentalState < 45f)
            .ToList();
        if (candidates.Count == 0)
        {
            return;
        }

        var defector = candidates[Random.Shared.Next(candidates.Count)];
        defector.IsCiDefector = true;
        // 10080 minutes is seven days of 1440 minutes.
        defector.DefectorUntilMinute = world.GameMinute + 10080;
        // Suspicion is raised to at least 25 and never lowered here.
        defector.SleeperSuspicionLevel = Math.Max(defector.SleeperSuspicionLevel, 25);
        world.CiInsurgency.LastDefectionDay = world.GameDay;

        world.AddEvent(
            "CI 策反",
            $"低士气安保 {defector.Name} 疑似遭 CI 策反，须通讯监控核实。",
            GameEventSeverity.Critical,
            GameEventCategory.Unknown);

        var mail = new MailMessage
        {
            Id = $"mail.ci.defect.{world.GameMinute}",
            Sender = "内部安保部",
            Subject = "内部安全预警 — 策反嫌疑",
            Body = NarrativeCatalog.FormatCiDefectionMail(defector.Name),
            GameMinute = world.GameMinute
        };
        world.Mails.Add(mail);

        CiHelper.Broadcast(
            world,
            "CI-DEF-01",
            Cassie.CassiePriority.Critical,
            "Personnel defection suspected. Initiate communications monitoring.",
            30);
    }

    /// <summary>
    /// Each active defector adds 3 to 5 pressure (the upper bound of `Next` is exclusive), capped
    /// at 100. Two defectors stack the pressure, but the raid multiplier only ever rises to 1.3, or
    /// 1.4 on a 20% roll.
    /// </summary>
    private static void TickDefectorActions(GameWorld world)
    {
        if (world.GameMinute % CiHelper.MinutesPerDay != 0)
        {
            return;
        }

        foreach (var defector in world.Personnel.Where(p => IsDefectorActive(p, world.GameMinute)))
        {
            world.CiInfiltrationPressure = Math.Min(100f, world.CiInfiltrationPressure + Random.Shared.Next(3, 6));
            world.CiInsurgency.RaidWeightMultiplier = Math.Max(world.CiInsurgency.RaidWeightMultiplier, 1.3f);
            if (Random.Shared.NextDouble() < 0.20)
            {
                world.CiInsurgency.RaidWeightMultiplier = Math.Max(world.CiInsurgency.RaidWeightMultiplier, 1.4f);
            }
        }
    }

    /// <summary>
    /// Only elapsed, bounded windows are handled. Someone already a sleeper skips the coin flip and
    /// goes to the inquiry branch. Only one defection inquiry may be pending, so a second expiry
    /// while one is open opens nothing. Either way the defector flags are reset.
    /// </summary>
    private static void ExpireDefectors(GameWorld world)
    {
        foreach (var person in world.Personnel.Where(p => p.IsCiDefector))
        {
            if (person.DefectorUntilMinute < 0 || world.GameMinute < person.DefectorUntilMinute)
            {
                continue;
            }

            if (!person.IsCiSleeper && Random.Shared.NextDouble() < 0.50)
            {
                person.IsCiSleeper = true;
                person.SleeperLastActionMinute = world.GameMinute;
                world.AddEvent(
                    "CI 策反",
                    $"{person.Name} 策反窗口结束，已确认为长期 CI 潜伏人员。",
                    GameEventSeverity.Critical,
                    GameEventCategory.Unknown);
            }
            else if (!EthicsSystem.HasPendingCaseOfType(world, EthicsCaseType.CiDefectionInquiry))
            {
                EthicsSystem.OpenCiDefectionInquiry(world, person.Name);
            }

            person.IsCiDefector = false;
            person.DefectorUntilMinute = -1;
        }
    }

    /// <summary>
    /// Takes a `ToList` snapshot of active defectors. Each one is set to full suspicion, and the
    /// locked person id ends as the last one in the loop.
    /// </summary>
    public static void OnCommMonitoringComplete(GameWorld world)
    {
        foreach (var person in world.Personnel.Where(p => IsDefectorActive(p, world.GameMinute)).ToList())
        {
            person.SleeperSuspicionLevel = 100;
            world.CiInsurgency.ReviewLockedPersonId = person.Id;
            world.AddEvent(
                "CI 策反",
                $"通讯监控锁定策反安保：{person.Name}。",
                GameEventSeverity.Warning,
                GameEventCategory.Unknown);
        }
    }

    public static void OnBackgroundCheckComplete(GameWorld world)
    {
        foreach (var person in world.Personnel.Where(p => IsDefectorActive(p, world.GameMinute)).ToList())
        {
            // Each active defector is independently flagged with 60% probability, with suspicion
            // floored at 80.
            if (Random.Shared.NextDouble() >= 0.60f)
            {
                continue;
            }

            person.SleeperSuspicionLevel = Math.Max(person.SleeperSuspicionLevel, 80);
            world.CiInsurgency.ReviewLockedPersonId = person.Id;
        }
    }

    public static void ClearDefector(StaffMember person)
    {
        person.IsCiDefector = false;
        person.DefectorUntilMinute = -1;
        // Suspicion drops to zero as well, not just the defector flags.
        person.SleeperSuspicionLevel = 0;
    }
}
