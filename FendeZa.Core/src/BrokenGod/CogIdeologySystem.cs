/*
 * Runs the cog ideology line as a state machine that advances only at game-day starts. From None,
 * an 8% roll sends a contact mail; once that mail is answered an infiltration report follows; from
 * Infiltration, a proposal goes out when CogBias or the ethics committee state allows it. Each
 * reply goes through its own TryApply method, which moves Stage forward and may add CogBias. The
 * proposal reply marks the line Resolved, after which only the rejected path still acts, through
 * daily sabotage rolls.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.BrokenGod;
using FendeZa.Core.Simulation;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.BrokenGod;

/// <summary>GOC 意识形态注入线 — 破碎之神教派三段（HP:L 意识形态滑坡）。</summary>
public static class CogIdeologySystem
{
    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0 || world.Outcome != GameOutcome.Playing)
            return;

        // 仅在新游戏日开始时判定
        if (world.GameMinute % 1440 != 0) return;

        var bg = world.BrokenGod;
        // Rejected 后小规模破坏每日 5% 判定
        if (bg.Resolved && bg.ResolvedPath == CogResolvedPath.Rejected)
            TrySabotage(world);

        // Sabotage runs before this return, so it is the only part still active after resolution.
        if (bg.Resolved) return;
        if (!CogHelper.IsUnlocked(world)) return;

        // Contact waits for Stage1ContactHandled, which the contact reply sets. Stages not listed
        // here, such as ResearchBias, do nothing.
        switch (bg.Stage)
        {
            case CogStage.None: TryStage1Contact(world); break;
            case CogStage.Contact when bg.Stage1ContactHandled: TryStage2Infiltration(world); break;
            case CogStage.Infiltration: TryStage3Proposal(world); break;
        }
    }

    public static bool TryApplyContactChoice(GameWorld world, MailMessage mail, CogContactChoice choice,
        out string? reason)
    {
        reason = null;
        if (!mail.IsCogContactMail) { reason = "非破碎之神联络函。"; return false; }
        if (mail.CogChoiceTaken) { reason = "已作出答复。"; return false; }

        mail.CogChoiceTaken = true;
        mail.CogContactChoiceKind = choice;
        // Stage1Day records the reply day, and the infiltration report counts its 7-day wait from
        // it.
        world.BrokenGod.Stage1ContactHandled = true;
        world.BrokenGod.Stage1Day = world.GameDay;

        switch (choice)
        {
            case CogContactChoice.Archive:
                FendeZaReputationSystem.RecordDecision(world,
                    FendeZa.Core.Personnel.DirectorStyleAxis.Bureaucratic, 3);
                break;
            case CogContactChoice.SecurityMark:
                // Immunity runs 60 days from the reply day and costs 2 audit points.
                world.BrokenGod.ImmunityUntilDay = world.GameDay + 60;
                AuditSystem.AdjustRating(world, -2, "破碎之神联络安保标记");
                break;
            case CogContactChoice.Ignore:
                world.BrokenGod.CogBias += 3f; // 无视答复 → CogBias +3
                break;
        }

        world.BrokenGod.Stage = CogStage.Contact;
        return true;
    }

    public static bool TryApplyInfiltrationChoice(GameWorld world, MailMessage mail,
        CogInfiltrationChoice choice, out string? reason)
    {
        reason = null;
        if (!mail.IsCogInfiltrationMail) { reason = "非渗透迹象函。"; return false; }
        if (mail.CogChoiceTaken) { reason = "已作出答复。"; return false; }

        mail.CogChoiceTaken = true;
        mail.CogInfiltrationChoiceKind = choice;

        // Any choice other than Investigate adds 8 to CogBias. Combined with an earlier Ignore
        // this makes 3 + 8 = 11, still under the 15 needed for a proposal.
        if (choice == CogInfiltrationChoice.Investigate)
        { EthicsSystem.OpenCogInfiltrationAccountability(world); }
        else
        { world.BrokenGod.CogBias += 8f; } // 静观 → CogBias +8

        world.BrokenGod.Stage = CogStage.Infiltration;
        return true;
    }

    public static bool TryApplyIdeologyChoice(GameWorld world, MailMessage mail,
        CogIdeologyChoice choice, out string? reason)
    {
        reason = null;
        if (!mail.IsCogIdeologyProposal) { reason = "非意识形态提案。"; return false; }
        if (mail.CogChoiceTaken) { reason = "已作出答复。"; return false; }

        // Each of the three apply methods below sets Resolved, which ends staging in Update.
        mail.CogChoiceTaken = true;
        mail.CogIdeologyChoiceKind = choice;
        world.BrokenGod.ProposalPending = false;

        switch (choice)
        {
            case CogIdeologyChoice.Embrace: ApplyEmbrace(world); break;
            case CogIdeologyChoice.Reject: ApplyReject(world); break;
            case CogIdeologyChoice.ReportO5: ApplyReportO5(world); break;
        }

        return true;
    }

    private static void TryStage1Contact(GameWorld world)
    {
        // 并发检查：已有待注进站联络函
        if (world.Mails.Any(m => m.IsCogContactMail && !m.CogChoiceTaken))
            return;
        // 每日 8% (game minute seeded)
        var rng = new Random((int)world.GameMinute);
        // NextDouble returns a value in [0, 1), so samples below 0.08 send contact. The seed is
        // the game minute, so the same minute always repeats the same result.
        if (rng.NextDouble() >= 0.08f) return;

        // Stage becomes Contact as soon as the mail is sent, so the None case stops rolling even
        // before a reply arrives.
        world.BrokenGod.Stage = CogStage.Contact;
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.cog.contact.{world.GameMinute}",
            Sender = "匿名渠道（齿轮符号）",
            Subject = "破碎之神 — 图书馆联络处转递",
            Body = NarrativeCatalog.FormatCogContactMail(),
            GameMinute = world.GameMinute,
            IsCogContactMail = true
        });
        Announce(world, "COBG-01", "Anomalous ideological contact detected. Review secure mail.");
        world.AddEvent("破碎之神", "收到破碎之神教派匿名联络函。", GameEventSeverity.Warning, GameEventCategory.Unknown);
    }

    private static void TryStage2Infiltration(GameWorld world)
    {
        // A value of -1 means the contact mail has not been answered.
        if (world.BrokenGod.Stage1Day < 0) return;
        var daysSince = world.GameDay - world.BrokenGod.Stage1Day;
        if (daysSince < 7) return;
        // 已有待注进 → 不重复
        if (world.Mails.Any(m => m.IsCogInfiltrationMail && !m.CogChoiceTaken))
            return;

        // With no engineers, DefaultIfEmpty supplies one null, which is read as morale 100.
        var avgMorale = world.Personnel.Where(p => p.Type == PersonnelType.Engineer)
            .DefaultIfEmpty(null).Average(p => p?.MentalState ?? 100f);
        // Sends on days 7 to 14 only if engineer morale is below 40, and from day 15 onward
        // regardless. At day 10, morale 35 sends the report, while morale 60 waits until day 15.
        if (daysSince <= 14 && avgMorale >= 40f) return;

        // Stage is not advanced here; it becomes Infiltration only when this mail is answered, so
        // until then the pending-mail check prevents repeats.
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.cog.infiltration.{world.GameMinute}",
            Sender = "伦理委员会",
            Subject = "匿名举报 — 工程师区异常意识形态活动",
            Body = NarrativeCatalog.FormatCogInfiltrationMail(),
            GameMinute = world.GameMinute,
            IsCogInfiltrationMail = true
        });
        world.AddEvent("破碎之神", "伦理委员会收到齿轮教派渗透举报。", GameEventSeverity.Warning, GameEventCategory.Unknown);
    }

    private static void TryStage3Proposal(GameWorld world)
    {
        if (world.BrokenGod.ProposalPending) return;
        // 已有待注进提案 → 不重复
        if (world.Mails.Any(m => m.IsCogIdeologyProposal && !m.CogChoiceTaken))
            return;
        // A proposal goes out when CogBias reaches 15, or, whatever the bias, when the faction
        // bias is Humanitarian and the schism is resolved.
        var blocked = world.EthicsCommitteeFactionBias == EthicsCommitteeFactionBias.Humanitarian
            && world.EthicsSchismResolved;
        var hitBias = world.BrokenGod.CogBias >= 15f;
        if (!hitBias && !blocked) return;

        world.BrokenGod.ProposalPending = true;
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.cog.ideology.{world.GameMinute}",
            Sender = "破碎之神教派（加密）",
            Subject = "MEKHANE 重组协议 — 科研方向提案",
            Body = NarrativeCatalog.FormatCogIdeologyProposalMail(),
            GameMinute = world.GameMinute,
            IsCogIdeologyProposal = true
        });
        Announce(world, "COBG-02", "Ideological research fork proposal received.");
    }

    private static void ApplyEmbrace(GameWorld world)
    {
        var bg = world.BrokenGod;
        bg.Resolved = true;
        bg.ResolvedPath = CogResolvedPath.Embraced;
        bg.Stage = CogStage.ResearchBias;
        // 50,400 minutes is 35 days of 1,440 minutes each.
        bg.BiasUntilMinute = world.GameMinute + 50400L;
        world.UnlockedTechs.Add(CogResearchBiasSystem.MechanicalTechId);
        FendeZaReputationSystem.RecordDecision(world,
            FendeZa.Core.Personnel.DirectorStyleAxis.Pragmatic, 4);
        world.AddEvent("破碎之神", "站点主管接纳齿轮教派科研偏向协议（35 游戏日）。",
            GameEventSeverity.Warning, GameEventCategory.Unknown);
    }

    /// <summary>
    /// The Rejected path is what enables the daily sabotage rolls in Update.
    /// </summary>
    private static void ApplyReject(GameWorld world)
    {
        var bg = world.BrokenGod;
        bg.Resolved = true;
        bg.ResolvedPath = CogResolvedPath.Rejected;
        AuditSystem.AdjustRating(world, 2, "拒绝破碎之神提案");
        FendeZaReputationSystem.RecordDecision(world,
            FendeZa.Core.Personnel.DirectorStyleAxis.Ethical, 3);
        world.AddEvent("破碎之神", "已正式拒绝破碎之神教派提案。", GameEventSeverity.Info, GameEventCategory.Unknown);
        Announce(world, "COBG-DENY", "Cog ideology proposal rejected.");
    }

    private static void ApplyReportO5(GameWorld world)
    {
        var bg = world.BrokenGod;
        bg.Resolved = true;
        bg.ResolvedPath = CogResolvedPath.ReportedO5;
        // Immunity is pushed to int.MaxValue / 2, and the investigation lasts 20,160 minutes,
        // which is 14 days.
        bg.ImmunityUntilDay = int.MaxValue / 2;
        bg.O5InvestigationUntilMinute = world.GameMinute + 20160L;
        AuditSystem.AdjustRating(world, -5, "O5 调查破碎之神联络");
        world.AddEvent("破碎之神", "已上报 O5，站点进入 14 日意识形态调查窗口。",
            GameEventSeverity.Warning, GameEventCategory.Unknown);
    }

    private static void TrySabotage(GameWorld world)
    {
        // Once set, SabotagePending blocks further rolls; this class never clears it.
        if (world.BrokenGod.SabotagePending) return;
        // The roll is seeded by GameDay, so each day's result is fixed. Samples up to 0.05
        // trigger, which happens on about 5% of days.
        var rng = new Random(world.GameDay);
        if (rng.NextDouble() > 0.05) return;
        world.BrokenGod.SabotagePending = true;
        world.AddEvent("齿轮破坏", "拒绝教派后出现小规模机械破坏，须工程师 4 小时修复。",
            GameEventSeverity.Warning, GameEventCategory.Unknown);
    }

    private static void Announce(GameWorld world, string code, string message)
    {
        // The cooldown is keyed per code as cog.<code> and lasts 720 minutes, so repeats of one
        // code within 12 game hours are dropped.
        if (world.Cassie.IsOnResponseCooldown($"cog.{code}", world.GameMinute, 720))
            return;
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = code,
            Headline = "意识形态警报",
            Message = message,
            Priority = CassiePriority.Attention,
            GameMinute = world.GameMinute
        }, $"cog.{code}", 720);
    }
}
