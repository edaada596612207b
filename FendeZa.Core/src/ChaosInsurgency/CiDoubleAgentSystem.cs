/*
 * Resolves accusations raised by internal reviews and runs the delayed consequences that follow.
 * `TryResolveAccusationWithDepth` clears a confirmed sleeper or defector, or punishes a wrong
 * accusation. An innocent person with enough suspicion may instead be removed quietly, with an
 * ethics inquiry scheduled days later. A sleeper purge may also arm a decoy reveal that later
 * re-plants a sleeper. The delayed state lives in `world.CiInsurgency`, and `Update` checks it
 * once per game day.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.ChaosInsurgency;

public static class CiDoubleAgentSystem
{
    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0 || world.Outcome != GameOutcome.Playing)
        {
            return;
        }

        if (world.GameMinute % CiHelper.MinutesPerDay != 0)
        {
            return;
        }

        ProcessDelayedInquiry(world);
        ProcessDecoyReveal(world);
    }

    /// <summary>
    /// Returns false only when the id matches no staff member; every other path returns true. The
    /// pending accusation is cleared before any branch, so a rejected accusation also consumes it.
    /// </summary>
    public static bool TryResolveAccusationWithDepth(
        GameWorld world,
        Guid personId,
        bool confirmed,
        CiReviewDepth reviewDepth)
    {
        StaffMember? person = world.Personnel.FirstOrDefault(p => p.Id == personId);
        if (person is null)
        {
            return false;
        }

        world.CiInsurgency.PendingAccusationPersonId = null;

        if (!confirmed)
        {
            // Rejecting the accusation lowers suspicion by 10, floored at 0.
            person.SleeperSuspicionLevel = Math.Max(0, person.SleeperSuspicionLevel - 10);
            return true;
        }

        // Sleeper is checked before defector, so a person with both flags takes this branch and
        // both flags are cleared.
        if (person.IsCiSleeper)
        {
            CiSleeperSystem.ClearSleeper(person);
            CiDefectionSystem.ClearDefector(person);
            world.CiInfiltrationPressure = Math.Max(0f, world.CiInfiltrationPressure - 20f);
            world.CiInsurgency.RaidWeightMultiplier = 1f;
            AuditSystem.AdjustRating(world, 5, "清除 CI 潜伏者");

            world.AddEvent(
                "内部审查",
                $"经隔离审讯确认 {person.Name} 为混沌分裂者潜伏人员，已清除。",
                GameEventSeverity.Warning,
                GameEventCategory.Unknown);

            CiHelper.Broadcast(world, "CI-REV-OK", CassiePriority.Attention,
                "Confirmed hostile infiltrator removed from site personnel.", 30);

            // `CountSleepers` is evaluated after this person's sleeper flag is cleared. The decoy
            // arms with 12% chance only when that count is zero, with the reveal 5 to 7 days
            // later.
            if (Random.Shared.NextDouble() < 0.12f && CiHelper.CountSleepers(world) == 0)
            {
                world.CiInsurgency.DecoySleeperPending = true;
                world.CiInsurgency.DecoySleeperRevealMinute = world.GameMinute + Random.Shared.Next(5, 8) * 1440;
            }

            return true;
        }

        if (person.IsCiDefector)
        {
            CiDefectionSystem.ClearDefector(person);
            // Unlike the sleeper branch, clearing a defector leaves the raid multiplier untouched.
            world.CiInfiltrationPressure = Math.Max(0f, world.CiInfiltrationPressure - 15f);
            AuditSystem.AdjustRating(world, 4, "清除 CI 策反人员");
            world.AddEvent(
                "内部审查",
                $"确认 {person.Name} 为 CI 策反安保，已清除。",
                GameEventSeverity.Warning,
                GameEventCategory.Unknown);
            CiHelper.Broadcast(world, "CI-DEF-OK", CassiePriority.Attention,
                "Confirmed defection neutralized.", 30);
            return true;
        }

        var falseKillRate = GetFalseKillRate(reviewDepth);

        // Reached only for someone with neither flag. With suspicion of at least 40 and, for
        // example, an Interrogation review, a roll below 0.05 takes the silent-removal path with
        // no immediate rating loss. Otherwise the open wrongful-accusation penalties apply.
        if (person.SleeperSuspicionLevel >= 40 && Random.Shared.NextDouble() < falseKillRate)
        {
            ScheduleFalseKillInquiry(world, person);
            world.AddEvent(
                "内部审查",
                $"已清除 {person.Name}，人事档案标记待复核。",
                GameEventSeverity.Warning,
                GameEventCategory.Unknown);
            return true;
        }

        AuditSystem.AdjustRating(world, -12, "误指认编内人员");
        // Morale drops by 8, floored at 0.
        world.SiteMorale = Math.Max(0f, world.SiteMorale - 8f);
        EthicsSystem.OpenCiWrongfulAccusation(world, person.Name);

        world.AddEvent(
            "内部审查",
            $"对 {person.Name} 的指认经复核不成立，已引发伦理重案与士气打击。",
            GameEventSeverity.Critical,
            GameEventCategory.Unknown);

        CiHelper.Broadcast(world, "CI-REV-FAIL", CassiePriority.Critical,
            "Internal review wrongful accusation logged. Ethics investigation required.", 30);

        return true;
    }

    /// <summary>
    /// Deeper reviews mean fewer false kills. Any depth not listed falls back to the
    /// background-check rate of 0.35.
    /// </summary>
    public static float GetFalseKillRate(CiReviewDepth depth)
    {
        return depth switch
        {
            CiReviewDepth.BackgroundCheck => 0.35f,
            CiReviewDepth.CommMonitoring => 0.15f,
            CiReviewDepth.Interrogation => 0.05f,
            _ => 0.35f
        };
    }

    /// <summary>
    /// The person is removed from personnel at once. Only one pending inquiry slot exists, so a
    /// later call replaces an earlier one's name and reveal minute. The inquiry is due 3 to 5 days
    /// later.
    /// </summary>
    private static void ScheduleFalseKillInquiry(GameWorld world, StaffMember person)
    {
        world.Personnel.Remove(person);

        world.CiInsurgency.PendingDoubleAgentInquiryPersonId = person.Id;
        world.CiInsurgency.PendingDoubleAgentPersonName = person.Name;

        int inquiryDays = Random.Shared.Next(3, 6);
        world.CiInsurgency.DoubleAgentRevealMinute = world.GameMinute + inquiryDays * CiHelper.MinutesPerDay;
    }

    private static void ProcessDelayedInquiry(GameWorld world)
    {
        // A negative reveal minute means no inquiry is scheduled.
        if (world.CiInsurgency.DoubleAgentRevealMinute < 0)
        {
            return;
        }

        if (world.GameMinute < world.CiInsurgency.DoubleAgentRevealMinute)
        {
            return;
        }

        // While a double-agent case is already open, the state is kept and checked again at the
        // next day boundary.
        if (EthicsSystem.HasPendingCaseOfType(world, EthicsCaseType.CiDoubleAgentInquiry))
        {
            return;
        }

        // A fixed label is used if the name was never stored.
        string personName = world.CiInsurgency.PendingDoubleAgentPersonName ?? "编内人员";
        EthicsSystem.OpenCiDoubleAgentInquiry(world, personName);

        world.CiInsurgency.DoubleAgentRevealMinute = -1;
        world.CiInsurgency.PendingDoubleAgentInquiryPersonId = null;
        world.CiInsurgency.PendingDoubleAgentPersonName = null;

        var mail = new MailMessage
        {
            Id = $"mail.ci.double.{world.GameMinute}",
            Sender = "人事与编制办",
            Subject = "人事复核 — 清除人员档案异常",
            Body = NarrativeCatalog.FormatCiDoubleAgentMail(personName),
            GameMinute = world.GameMinute
        };
        world.Mails.Add(mail);
    }

    private static void ProcessDecoyReveal(GameWorld world)
    {
        if (!world.CiInsurgency.DecoySleeperPending)
        {
            return;
        }

        if (world.GameMinute < world.CiInsurgency.DecoySleeperRevealMinute)
        {
            return;
        }

        // The pending flag is cleared before anything else, so the reveal fires once.
        world.CiInsurgency.DecoySleeperPending = false;
        world.CiInsurgency.DecoySleeperRevealMinute = -1;

        world.CiInfiltrationPressure = Math.Min(100f, world.CiInfiltrationPressure + 15f);

        CiSleeperSystem.TryRetroactivePlantForced(world);

        world.AddEvent(
            "CI 反间计",
            "情报显示被清除目标仅为 CI 弃子，真实潜伏者仍在编内！",
            GameEventSeverity.Critical,
            GameEventCategory.Unknown);

        CiHelper.Broadcast(world, "CI-REV-DECOY", CassiePriority.Critical,
            "Eliminated asset was decoy. Hostile sleeper still active on site.", 30);

        // The reveal ends by starting a background check, which can lead to
        // `CiDefectionSystem.OnBackgroundCheckComplete`.
        CiInternalReviewSystem.TryStartBackgroundCheck(world);
    }
}
