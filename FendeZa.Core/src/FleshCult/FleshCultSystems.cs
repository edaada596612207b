/*
 * Runs a staged cult storyline tied to SCP-610. Once per game day, Update advances a state machine
 * held in world.FleshCult, sending a whisper, contact, ritual-proposal or convergence mail when
 * that stage's conditions hold. The player's answer to each mail comes back through the matching
 * TryApply…Choice method. That method records the choice, moves the stage or meter, and sets the
 * flags that gate the next daily step. An accepted rite runs as a timed effect ticked each day,
 * and Announce queues Cassie alerts under per-code cooldowns.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.FleshCult;

/// <summary>
/// Tuning values for the cult storyline. Meter thresholds and adjustments are in cult-meter points,
/// which the status label shows against 100, and costs are deducted from world.Balance.
/// </summary>
public static class FleshBalance
{
    public const int MinutesPerGameDay = 1440;
    public const int MinGameDay = 75;
    public const float Stage1DailyChance = 0.06f;
    public const int Stage2MeterThreshold = 10;
    public const int Stage3MeterThreshold = 25;
    public const int Stage4MinGameDay = 100;
    public const int RiteDurationDays = 14;
    public const float RiteCrossContamApproachPerDay = 0.3f;
    public const float RiteCrossContamTarget = 2.5f;
    public const float RiteInfectionMultiplier = 1.5f;
    public const float BioSealMissingExtraMultiplier = 1.2f;
    public const int PatrolMeterReduction = 3;
    public static readonly decimal PatrolCostPerDay = 8000m;
    public const int WhispersMeterIncrease = 5;
    public const int SacrificeMeterIncrease = 12;
    public const int SacrificeAuditPenalty = 5;
    public const float SacrificeObservationMultiplier = 1.1f;
    public const int MtfSweepMeterReduction = 20;
    public static readonly decimal MtfSweepCost = 45000m;
    public const float FleshSynthesisBioMultiplier = 1.2f;
    public const float FleshSynthesisCrossContamMultiplier = 1.15f;
    public const float PurgeCrossContamMultiplier = 0.7f;
    public const int PurgeDurationDays = 7;
    public const int CassieCooldownMinutes = 720;
}

public static class FleshCultSystem
{
    /// <summary>
    /// Does work only on the exact minute that starts a game day, so a tick that skips past a day
    /// boundary does nothing for that day. The rite is ticked before the Resolved check, so a rite
    /// started by an accepted proposal keeps counting down after the storyline is resolved. Each
    /// stage then tries at most one transition per day.
    /// </summary>
    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0 || world.Outcome != GameOutcome.Playing)
        {
            return;
        }

        if (world.GameMinute % GameCalendar.MinutesPerDay != 0)
        {
            return;
        }

        if (world.FleshCult.ActiveRite)
        {
            TickRite(world);
        }

        if (world.FleshCult.Resolved)
        {
            return;
        }

        if (!FleshHelper.IsUnlocked(world))
        {
            return;
        }

        // No case handles Convergence, so once the convergence mail has been sent the daily
        // machine stops advancing.
        switch (world.FleshCult.Stage)
        {
            case FleshStage.None:
                TryStage1Whispers(world);
                break;
            case FleshStage.Whispers:
                // Contact is only attempted after the whisper mail has been answered, since
                // answering it is what sets Stage1Handled.
                if (world.FleshCult.Stage1Handled)
                {
                    TryStage2Contact(world);
                }
                break;
            case FleshStage.Contact:
                TryStage3Ritual(world);
                break;
            case FleshStage.RitualOffer:
                // Only the Accept path sets Embraced without setting Resolved, so only a player
                // who accepted the rite reaches the convergence decision.
                if (world.FleshCult.ResolvedPath == FleshResolvedPath.Embraced)
                {
                    TryStage4Convergence(world);
                }
                break;
        }
    }

    /// <summary>
    /// Answers the whisper mail. Dismiss adds WhispersMeterIncrease to the meter, and any other
    /// choice pays PatrolCostPerDay for a PatrolMeterReduction drop. Returns false with a reason
    /// for a wrong mail type, a second answer, or too little balance.
    /// </summary>
    public static bool TryApplyWhisperChoice(GameWorld world, MailMessage mail, FleshWhisperChoice choice, out string? reason)
    {
        reason = null;
        if (!mail.IsFleshWhisperMail)
        {
            reason = "非欲肉低语函。";
            return false;
        }

        if (mail.FleshChoiceTaken)
        {
            reason = "已作出答复。";
            return false;
        }

        // The mail is marked answered before the cost check. On the failure path only
        // FleshChoiceTaken is cleared, so the mail can be answered again, while the choice kind,
        // Stage1Handled and Stage set here stay as they are.
        mail.FleshChoiceTaken = true;
        mail.FleshWhisperChoiceKind = choice;
        world.FleshCult.Stage1Handled = true;
        world.FleshCult.Stage = FleshStage.Whispers;

        if (choice == FleshWhisperChoice.Dismiss)
        {
            world.FleshCult.CultMeter += FleshBalance.WhispersMeterIncrease;
        }
        else
        {
            if (world.Balance >= FleshBalance.PatrolCostPerDay)
            {
                world.Balance -= FleshBalance.PatrolCostPerDay;
                // Clamped at zero, e.g. a meter of 2 becomes max(0, 2 - 3) = 0.
                world.FleshCult.CultMeter = Math.Max(0, world.FleshCult.CultMeter - FleshBalance.PatrolMeterReduction);
            }
            else
            {
                reason = $"余额不足（需 ¥{FleshBalance.PatrolCostPerDay:N0}）。";
                mail.FleshChoiceTaken = false;
                return false;
            }
        }

        return true;
    }

    public static bool TryApplyContactChoice(GameWorld world, MailMessage mail, FleshContactChoice choice, out string? reason)
    {
        reason = null;
        if (!mail.IsFleshCultContact)
        {
            reason = "非欲肉教派接触函。";
            return false;
        }

        if (mail.FleshChoiceTaken)
        {
            reason = "已作出答复。";
            return false;
        }

        mail.FleshChoiceTaken = true;
        mail.FleshContactChoiceKind = choice;
        // Set for every choice, which also lets Get610ObservationMultiplier apply once the meter
        // reaches its threshold.
        world.FleshCult.Stage = FleshStage.Contact;

        switch (choice)
        {
            case FleshContactChoice.Listen:
                EthicsSystem.OpenFleshCultInquiry(world);
                break;
            case FleshContactChoice.Sacrifice:
                world.FleshCult.CultMeter += FleshBalance.SacrificeMeterIncrease;
                AuditSystem.AdjustRating(world, -FleshBalance.SacrificeAuditPenalty, "欲肉样本献祭");
                break;
            case FleshContactChoice.Refuse:
                // Refuse lowers the meter by 5, clamped at zero.
                world.FleshCult.CultMeter = Math.Max(0, world.FleshCult.CultMeter - 5);
                break;
        }

        return true;
    }

    public static bool TryApplyRitualChoice(GameWorld world, MailMessage mail, FleshRitualChoice choice, out string? reason)
    {
        reason = null;
        if (!mail.IsFleshRitualProposal)
        {
            reason = "非仪式提案。";
            return false;
        }

        if (mail.FleshChoiceTaken)
        {
            reason = "已作出答复。";
            return false;
        }

        mail.FleshChoiceTaken = true;
        mail.FleshRitualChoiceKind = choice;
        // Cleared before the switch. If MtfSweep then fails for funds, the mail stays unanswered,
        // and that unanswered mail keeps TryStage3Ritual from sending a second proposal.
        world.FleshCult.ProposalPending = false;

        switch (choice)
        {
            case FleshRitualChoice.Accept:
                StartRite(world);
                // Accept leaves Resolved false, so the daily machine can go on to the convergence
                // stage.
                world.FleshCult.ResolvedPath = FleshResolvedPath.Embraced;
                world.FleshCult.Stage = FleshStage.RitualOffer;
                Announce(world, "FLESH-RITE", "Sarkic rite active near SCP-610 containment.");
                break;
            case FleshRitualChoice.Purge:
                world.FleshCult.CultMeter = 0;
                // Purge and a paid MtfSweep both end the storyline through Resolved. Purge zeroes
                // the meter, while MtfSweep subtracts MtfSweepMeterReduction clamped at zero.
                world.FleshCult.Resolved = true;
                world.FleshCult.ResolvedPath = FleshResolvedPath.Purged;
                AuditSystem.AdjustRating(world, 3, "清洗欲肉教派");
                world.AddEvent("欲肉教派", "2 名 D 级在清洗行动中失踪（非战斗伤亡记录）。", GameEventSeverity.Warning, GameEventCategory.Unknown);
                Announce(world, "FLESH-PURGE", "Internal purge of Sarkic cult influence completed.");
                break;
            case FleshRitualChoice.MtfSweep:
                if (world.Balance >= FleshBalance.MtfSweepCost)
                {
                    world.Balance -= FleshBalance.MtfSweepCost;
                    world.FleshCult.CultMeter = Math.Max(0, world.FleshCult.CultMeter - FleshBalance.MtfSweepMeterReduction);
                    world.FleshCult.Resolved = true;
                    world.FleshCult.ResolvedPath = FleshResolvedPath.MtfSweep;
                    AuditSystem.AdjustRating(world, 1, "MTF 扫荡欲肉教派");
                }
                else
                {
                    reason = $"余额不足（需 ¥{FleshBalance.MtfSweepCost:N0}）。";
                    mail.FleshChoiceTaken = false;
                    return false;
                }
                break;
        }

        return true;
    }

    public static bool TryApplyConvergenceChoice(GameWorld world, MailMessage mail, FleshConvergenceChoice choice, out string? reason)
    {
        reason = null;
        if (!mail.IsFleshConvergenceMail)
        {
            reason = "非收敛分叉函。";
            return false;
        }

        if (mail.FleshChoiceTaken)
        {
            reason = "已作出答复。";
            return false;
        }

        mail.FleshChoiceTaken = true;
        mail.FleshConvergenceChoiceKind = choice;
        // Either answer ends the storyline, so afterwards Update only ticks any remaining rite.
        world.FleshCult.Resolved = true;

        if (choice == FleshConvergenceChoice.Embrace)
        {
            world.FleshCult.FleshSynthesisUnlocked = true;
            world.UnlockedTechs.Add("tech.applied.flesh.synthesis");
            world.AddEvent("欲肉收敛", "血肉合成 applied 节点已解锁。", GameEventSeverity.Warning, GameEventCategory.Unknown);
        }
        else
        {
            // The purge window is seven game days from now, stored as an absolute minute.
            world.FleshCult.PurgeUntilMinute = world.GameMinute + GameCalendar.MinutesPerDay * 7;
            world.AddEvent("欲肉收敛", "一次性净化仪式降低交叉污染乘数（7 日）。", GameEventSeverity.Info, GameEventCategory.Unknown);
        }

        return true;
    }

    /// <summary>
    /// Returns 1.1 while the meter is at least Stage2MeterThreshold and the stage is Contact or
    /// later, else 1. The comparison relies on FleshStage values rising with the stage order.
    /// </summary>
    public static float Get610ObservationMultiplier(GameWorld world)
    {
        return world.FleshCult.CultMeter >= FleshBalance.Stage2MeterThreshold
            && world.FleshCult.Stage >= FleshStage.Contact
            ? FleshBalance.SacrificeObservationMultiplier
            : 1f;
    }

    private static void TryStage1Whispers(GameWorld world)
    {
        if (!FleshHelper.Has610Milestone2(world))
        {
            return;
        }

        if (world.Mails.Any(m => m.IsFleshWhisperMail && !m.FleshChoiceTaken))
        {
            return;
        }

        // Seeding with the current minute makes the daily roll repeatable for the same game state,
        // e.g. replaying the same minute gives the same outcome.
        var rng = new Random((int)world.GameMinute);
        float chance = FleshBalance.Stage1DailyChance;
        if (FleshHelper.HasBioTriggerBonus(world))
        {
            // The base 0.06 becomes 0.08 with the bio trigger bonus, and the roll succeeds only
            // when NextDouble falls below it.
            chance += 0.02f;
        }

        if (rng.NextDouble() >= chance)
        {
            return;
        }

        // Moving to Whispers means Update never calls this method again, so only one whisper mail
        // is sent and the next step waits for its answer.
        world.FleshCult.Stage = FleshStage.Whispers;
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.flesh.whisper.{world.GameMinute}",
            Sender = "站点安保部",
            Subject = "610 检疫区 — 异常低语报告",
            Body = NarrativeCatalog.FormatFleshWhisperMail(),
            GameMinute = world.GameMinute,
            IsFleshWhisperMail = true
        });
        Announce(world, "FLESH-01", "Anomalous whispers reported near SCP-610.");
    }

    private static void TryStage2Contact(GameWorld world)
    {
        // Checked every day while in Whispers, so a meter that reaches 10 later still triggers
        // contact.
        if (world.FleshCult.CultMeter < FleshBalance.Stage2MeterThreshold)
        {
            return;
        }

        if (world.Mails.Any(m => m.IsFleshCultContact && !m.FleshChoiceTaken))
        {
            return;
        }

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.flesh.contact.{world.GameMinute}",
            Sender = "未知（血肉符文）",
            Subject = "欲肉教派 — 610 邻域接触",
            Body = NarrativeCatalog.FormatFleshContactMail(),
            GameMinute = world.GameMinute,
            IsFleshCultContact = true
        });
        world.AddEvent("欲肉教派", "收到欲肉教派接触函。", GameEventSeverity.Warning, GameEventCategory.Unknown);
    }

    private static void TryStage3Ritual(GameWorld world)
    {
        if (world.FleshCult.ProposalPending)
        {
            return;
        }

        if (world.Mails.Any(m => m.IsFleshRitualProposal && !m.FleshChoiceTaken))
        {
            return;
        }

        bool bioEvent = world.Finance.SponsorshipBioBreachThisMonth;
        // A bio-breach sponsorship flag this month bypasses the meter threshold of 25.
        if (world.FleshCult.CultMeter < FleshBalance.Stage3MeterThreshold && !bioEvent)
        {
            return;
        }

        // ProposalPending blocks repeats until TryApplyRitualChoice clears it.
        world.FleshCult.ProposalPending = true;
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.flesh.ritual.{world.GameMinute}",
            Sender = "欲肉教派信使（截获）",
            Subject = "血肉仪式提案 — 610 协同",
            Body = NarrativeCatalog.FormatFleshRitualMail(),
            GameMinute = world.GameMinute,
            IsFleshRitualProposal = true
        });
    }

    private static void TryStage4Convergence(GameWorld world)
    {
        // Game day 100 is the earliest convergence; before then the Embraced path just waits while
        // the rite runs or after it ends.
        if (world.GameDay < FleshBalance.Stage4MinGameDay)
        {
            return;
        }

        if (world.Mails.Any(m => m.IsFleshConvergenceMail && !m.FleshChoiceTaken))
        {
            return;
        }

        // Setting Convergence leaves no matching case in Update, so this mail is sent once.
        world.FleshCult.Stage = FleshStage.Convergence;
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.flesh.convergence.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "O5 指令 — 欲肉收敛决策",
            Body = NarrativeCatalog.FormatFleshConvergenceMail(),
            GameMinute = world.GameMinute,
            IsFleshConvergenceMail = true
        });
    }

    private static void StartRite(GameWorld world)
    {
        world.FleshCult.ActiveRite = true;
        // Expiry is an absolute minute 14 game days ahead, and the bonus restarts at zero for this
        // rite.
        world.FleshCult.RiteUntilMinute = world.GameMinute + GameCalendar.MinutesPerDay * FleshBalance.RiteDurationDays;
        world.FleshCult.RiteCrossContamBonus = 0f;
        world.AddEvent("欲肉仪式", "血肉仪式已启动，610 邻域交叉污染风险上升（14 日）。", GameEventSeverity.Critical, GameEventCategory.Unknown);
    }

    private static void TickRite(GameWorld world)
    {
        // The rite ends on the first daily tick at or past its expiry minute, with no bonus added
        // that day.
        if (world.GameMinute >= world.FleshCult.RiteUntilMinute)
        {
            world.FleshCult.ActiveRite = false;
            return;
        }

        if (world.GameMinute % GameCalendar.MinutesPerDay == 0)
        {
            // Adds 0.3 per daily tick up to 1.5, so the bonus goes 0.3, 0.6, 0.9, 1.2, 1.5 and
            // then holds until expiry.
            world.FleshCult.RiteCrossContamBonus = Math.Min(
                1.5f,
                world.FleshCult.RiteCrossContamBonus + FleshBalance.RiteCrossContamApproachPerDay);
        }
    }

    /// <summary>
    /// Shows the rite bonus and meter while a rite runs, the meter alone when it is above zero, and
    /// an empty string otherwise. The "0.#" format prints 1.5 as 1.5 and 0 as 0.
    /// </summary>
    public static string GetStatusLabel(GameWorld world)
    {
        if (world.FleshCult.ActiveRite)
        {
            return $"欲肉仪式进行中 · 交叉污染 +{world.FleshCult.RiteCrossContamBonus:0.#} · Cult {world.FleshCult.CultMeter:0}/100";
        }

        if (world.FleshCult.CultMeter > 0)
        {
            return $"欲肉活动 {world.FleshCult.CultMeter:0}/100";
        }

        return "";
    }

    private static void Announce(GameWorld world, string code, string message)
    {
        // Skips the announcement while the "flesh."-prefixed key is on its 720-minute cooldown;
        // the same key and length are handed to Enqueue.
        if (world.Cassie.IsOnResponseCooldown("flesh." + code, world.GameMinute, FleshBalance.CassieCooldownMinutes))
        {
            return;
        }

        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = code,
            Headline = "生物危害警报",
            Message = message,
            Priority = CassiePriority.Attention,
            GameMinute = world.GameMinute
        }, "flesh." + code, FleshBalance.CassieCooldownMinutes);
    }
}
