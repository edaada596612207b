/*
 * Implements diplomatic pressure mechanics around the GOC and the UN. GocStrikeSystem reacts to a
 * new GOC lock through EvaluatePostLock, either ending the game at once or opening a 14-day
 * countdown held in world.GocStrikeCountdown. Its daily Update cancels that countdown on
 * containment or turns it into a strike on expiry. UnAnomalyContactSystem sends a UN inquiry mail
 * when its day, cooldown, attention and casualty gates all pass, and TryApplyChoice applies the
 * player's reply. The state classes hold persistent fields, use -1 for unset days, and Reset
 * restores those defaults.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Goc;

/// <summary>
/// Countdown toward a GOC strike on one SCP. ExpiresDay is the game day on which Update executes
/// the strike, or -1 when none is set.
/// </summary>
public sealed class GocStrikeCountdownState
{
    public bool Active { get; set; }
    public string? TargetScpId { get; set; }

    public int ExpiresDay { get; set; } = -1;

    public void Reset()
    {
        Active = false;
        TargetScpId = null;
        ExpiresDay = -1;
    }
}

/// <summary>
/// LastContactDay and ImmunityUntilDay use -1 for never. TryTriggerContact waits 60 days after
/// LastContactDay, and until ImmunityUntilDay, before another contact.
/// </summary>
public sealed class UnAnomalyContactState
{
    public bool ContactPending { get; set; }

    public int LastContactDay { get; set; } = -1;

    public int ImmunityUntilDay { get; set; } = -1;

    public void Reset()
    {
        ContactPending = false;
        LastContactDay = -1;
        ImmunityUntilDay = -1;
    }
}

/// <summary>
/// Ransom counts are keyed by SCP id with ordinal comparison, so ids differing only in case count
/// separately.
/// </summary>
public sealed class GocDiplomaticRansomState
{
    public Dictionary<string, int> RansomCountByScpId { get; } = new(StringComparer.Ordinal);

    public int LastRansomDay { get; set; } = -1;

    public void Reset()
    {
        RansomCountByScpId.Clear();
        LastRansomDay = -1;
    }
}

/// <summary>
/// Fields for an information-sharing arrangement; Reset returns the tier to None and clears the
/// leak debt and the pending proposal.
/// </summary>
public sealed class GocInformationSharingState
{
    public bool Active { get; set; }

    public int ExpiresDay { get; set; } = -1;

    public int LastProposalDay { get; set; } = -1;

    public GocInfoShareChoice ActiveTier { get; set; }

    public int IntelLeakDebt { get; set; }

    public bool ProposalPending { get; set; }

    public void Reset()
    {
        Active = false;
        ExpiresDay = -1;
        LastProposalDay = -1;
        ActiveTier = GocInfoShareChoice.None;
        IntelLeakDebt = 0;
        ProposalPending = false;
    }
}

public static class GocStrikeSystem
{
    /// <summary>
    /// Only acts on day-start minutes while a countdown is active. Containment of the target is
    /// checked before expiry, so containing it on the final day still cancels the strike.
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

        GocStrikeCountdownState state = world.GocStrikeCountdown;
        if (!state.Active)
        {
            return;
        }

        if (!string.IsNullOrEmpty(state.TargetScpId) && world.IsScpContained(state.TargetScpId))
        {
            CancelCountdown(world, "目标异常已完成收容，GOC 打击倒计时取消。");
            return;
        }

        // E.g. a countdown started on day 90 expires on day 104 and strikes on that day's tick.
        if (world.GameDay >= state.ExpiresDay)
        {
            // A null target id falls back to a generic label.
            ExecuteStrike(world, state.TargetScpId ?? "未知异常");
        }
    }

    /// <summary>
    /// Called after an SCP gets a GOC lock, with locksBeforeAdd counting the locks held before this
    /// one. An immediate strike takes priority. Otherwise a contained SCP gets no countdown, and an
    /// uncontained one starts one.
    /// </summary>
    public static void EvaluatePostLock(GameWorld world, string scpId, ScpDefinition? scp, int locksBeforeAdd)
    {
        if (world.Outcome != GameOutcome.Playing)
        {
            return;
        }

        if (ShouldStrikeImmediately(world, scpId, locksBeforeAdd))
        {
            ExecuteStrike(world, scp?.Name ?? scpId);
            return;
        }

        if (world.IsScpContained(scpId))
        {
            return;
        }

        // StartCountdown overwrites any countdown already running, even one for another SCP.
        StartCountdown(world, scpId, scp?.Name ?? scpId, scp);
    }

    /// <summary>
    /// Cancels only when the contained SCP is the countdown's target, compared ordinally.
    /// </summary>
    public static void OnScpContained(GameWorld world, string scpId)
    {
        GocStrikeCountdownState countdown = world.GocStrikeCountdown;
        if (!countdown.Active)
        {
            return;
        }

        if (!string.Equals(countdown.TargetScpId, scpId, StringComparison.Ordinal))
        {
            return;
        }

        CancelCountdown(world, $"{scpId} 已收容，GOC PHYSICS Division 打击授权已撤销。");
    }

    private static bool ShouldStrikeImmediately(GameWorld world, string scpId, int locksBeforeAdd)
    {
        // Any of three conditions strikes at once: a global anomaly index of 80 or more, two or
        // more locks already held so this is the third or later, or a roaming entity of this SCP
        // at escalation stage 4 or above.
        if (world.GlobalAnomalyIndex >= 80f)
        {
            return true;
        }

        if (locksBeforeAdd >= 2)
        {
            return true;
        }

        // Only the first roaming entity with this definition id is checked.
        ScpMapEntity? entity = ScpBreachQuery.GetRoamingEntities(world)
            .FirstOrDefault(e => e.ScpDefinitionId == scpId);
        return entity is not null && entity.EscalationStage >= 4;
    }

    private static void StartCountdown(GameWorld world, string scpId, string scpName, ScpDefinition? scp)
    {
        // The grace period is in game days and is compared against GameDay in Update.
        const int graceDays = 14;

        GocStrikeCountdownState countdown = world.GocStrikeCountdown;
        countdown.Active = true;
        countdown.TargetScpId = scpId;
        countdown.ExpiresDay = world.GameDay + graceDays;

        world.AddEvent(
            "GOC 打击预警",
            $"{scpName} 超期 70 日且 GOC 已锁定。PHYSICS Division 授权 {graceDays} 游戏日内完成收容，否则执行火力覆盖。",
            GameEventSeverity.Critical,
            category: GameEventCategory.Unknown);

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.goc.strike.countdown.{scpId}.{world.GameMinute}",
            Sender = "GOC 联络处",
            Subject = $"GOC 打击授权倒计时 — {scpName}",
            Body = NarrativeCatalog.FormatGocStrikeCountdownMail(scpName, scpId, graceDays),
            GameMinute = world.GameMinute
        });

        Announce(world, "GOC-STK-WARN", $"GOC strike authorization pending. {graceDays} days to contain {scpName}.");
        // Every countdown also triggers a ransom offer for the same SCP.
        GocDiplomaticRansomSystem.OfferRansom(world, scpId, scpName, scp);
    }

    private static void CancelCountdown(GameWorld world, string reason)
    {
        world.GocStrikeCountdown.Reset();
        world.AddEvent("GOC 打击", reason, GameEventSeverity.Info, category: GameEventCategory.Unknown);
    }

    /// <summary>
    /// Ends the run with a GocStrike loss. The Playing check keeps a second call from adding
    /// another event, mail and announcement.
    /// </summary>
    public static void ExecuteStrike(GameWorld world, string scpLabel)
    {
        if (world.Outcome != GameOutcome.Playing)
        {
            return;
        }

        // Clearing the countdown before setting Lost keeps Update from acting on it again.
        world.GocStrikeCountdown.Reset();
        world.Outcome = GameOutcome.Lost;
        world.LossCause = LossCause.GocStrike;

        world.AddEvent(
            "GOC 火力覆盖",
            $"全球超自然联盟 PHYSICS Division 对 {scpLabel} 执行火力覆盖。站点终止运营。",
            GameEventSeverity.Critical,
            category: GameEventCategory.Unknown);

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.goc.strike.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "紧急通报 — GOC 火力覆盖",
            Body = NarrativeCatalog.FormatGocStrikeMail(scpLabel, world.GlobalAnomalyIndex, world.GocLockedScpIds.Count),
            GameMinute = world.GameMinute
        });

        Announce(world, "GOC-STRIKE-01", "Global Occult Coalition PHYSICS Division strike authorized. Site operations terminated.");
    }

    private static void Announce(GameWorld world, string code, string message)
    {
        // The lowercased code is the cooldown key passed to Enqueue with 720 minutes; this method
        // does not check the cooldown itself.
        string template = code.ToLowerInvariant();
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = code,
            Headline = "GOC 通告。",
            Message = message,
            Priority = CassiePriority.Emergency,
            GameMinute = world.GameMinute,
            HoldSeconds = 6f
        }, template, 720);
    }
}

public static class UnAnomalyContactSystem
{
    /// <summary>
    /// Runs one contact check per game day. OnCasualtyThreshold can also run the same check at any
    /// minute.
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

        TryTriggerContact(world);
    }

    public static void OnCasualtyThreshold(GameWorld world)
    {
        TryTriggerContact(world);
    }

    /// <summary>
    /// Every gate must pass: no pending contact, day 30 or later, outside immunity, 60 days since
    /// the last contact, GOC attention of at least 75, at least 50 civilian casualties, and no
    /// unanswered UN mail. E.g. a contact on day 40 allows the next no earlier than day 100.
    /// </summary>
    private static void TryTriggerContact(GameWorld world)
    {
        UnAnomalyContactState state = world.UnAnomalyContact;
        if (state.ContactPending)
        {
            return;
        }

        if (world.GameDay < 30)
        {
            return;
        }

        if (world.GameDay < state.ImmunityUntilDay)
        {
            return;
        }

        if (state.LastContactDay >= 0 && world.GameDay - state.LastContactDay < 60)
        {
            return;
        }

        if (world.GocAttentionLevel < 75f)
        {
            return;
        }

        if (world.AbstractCivilianCasualties < 50)
        {
            return;
        }

        if (world.Mails.Any(m => m.IsUnDiplomaticContact && !m.UnChoiceTaken))
        {
            return;
        }

        SendContactMail(world);
    }

    private static void SendContactMail(GameWorld world)
    {
        UnAnomalyContactState state = world.UnAnomalyContact;
        // Setting pending and the day first makes any further check on the same day return early.
        state.ContactPending = true;
        state.LastContactDay = world.GameDay;

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.un.contact.{world.GameMinute}",
            Sender = "联合国异常事务联络处",
            Subject = "异常事务独立调查请求 — 需站点主管答复",
            Body = NarrativeCatalog.FormatUnAnomalyContactMail(
                world.AbstractCivilianCasualties,
                world.GocAttentionLevel),
            GameMinute = world.GameMinute,
            IsUnDiplomaticContact = true
        });

        world.AddEvent("外交接触", "联合国异常事务联络处就民间伤亡与 GOC 关注提出独立调查请求。", GameEventSeverity.Warning, category: GameEventCategory.Unknown);

        const string template = "un-contact-01";
        // Here the cooldown is checked and marked explicitly before enqueueing under the same key.
        if (!world.Cassie.IsOnResponseCooldown(template, world.GameMinute, 720))
        {
            world.Cassie.MarkResponseCooldown(template, world.GameMinute);
            world.Cassie.Enqueue(new CassieAnnouncement
            {
                Code = "UN-CONTACT-01",
                Headline = "外交函件。",
                Message = "United Nations anomalous affairs liaison requests fendeza response.",
                Priority = CassiePriority.Attention,
                GameMinute = world.GameMinute,
                HoldSeconds = 5f
            }, template, 720);
        }
    }

    /// <summary>
    /// Applies the reply. Cooperate trades audit rating for 15 less GOC attention, CoverUp pays
    /// 80,000 for 10 less, and InvokeImmunity blocks contacts for 60 days but forces a satellite
    /// scan. On success the reason text doubles as the logged event.
    /// </summary>
    public static bool TryApplyChoice(GameWorld world, MailMessage mail, UnDiplomaticChoice choice, out string? reason)
    {
        reason = null;
        if (!mail.IsUnDiplomaticContact)
        {
            reason = "非外交函件。";
            return false;
        }

        if (mail.UnChoiceTaken)
        {
            reason = "已作出答复。";
            return false;
        }

        mail.UnChoiceTaken = true;
        mail.UnChoiceKind = choice;
        // Pending is cleared up front so a new contact can follow once the other gates allow it.
        world.UnAnomalyContact.ContactPending = false;

        switch (choice)
        {
            case UnDiplomaticChoice.Cooperate:
                // Clamped at zero, e.g. attention 10 becomes 0 rather than -5.
                world.GocAttentionLevel = Math.Max(0f, world.GocAttentionLevel - 15f);
                AuditSystem.AdjustRating(world, -8, "配合 UN 独立调查");
                SurfaceDisguiseSystem.AddAttention(world, 10f, "UN 调查透明度");
                FendeZaReputationSystem.RecordDecision(world, DirectorStyleAxis.Ethical, 3);
                reason = "已配合 UN 独立调查。";
                break;
            case UnDiplomaticChoice.CoverUp:
                const decimal cost = 80000m;
                // With too little balance, the answered flag, choice kind and pending flag are all
                // restored, so the mail can be answered again.
                if (world.Balance < cost)
                {
                    mail.UnChoiceTaken = false;
                    mail.UnChoiceKind = UnDiplomaticChoice.None;
                    world.UnAnomalyContact.ContactPending = true;
                    reason = $"余额不足（需 ¥{cost:N0}）。";
                    return false;
                }

                world.Balance -= cost;
                world.GocAttentionLevel = Math.Max(0f, world.GocAttentionLevel - 10f);
                AuditSystem.AdjustRating(world, -3, "基金会公关封口");
                FendeZaReputationSystem.RecordDecision(world, DirectorStyleAxis.Pragmatic, 4);
                reason = "已启动公关封口方案。";
                break;
            case UnDiplomaticChoice.InvokeImmunity:
                // Immunity lasts 60 game days, which TryTriggerContact compares with GameDay.
                world.UnAnomalyContact.ImmunityUntilDay = world.GameDay + 60;
                GocSatelliteScanSystem.ForceStartScan(world);
                FendeZaReputationSystem.RecordDecision(world, DirectorStyleAxis.Bureaucratic, 3);
                reason = "已援引基金会外交豁免；卫星扫描窗口已强制开启。";
                break;
            default:
                mail.UnChoiceTaken = false;
                reason = "无效选项。";
                return false;
        }

        world.AddEvent("外交接触", reason, GameEventSeverity.Info, category: GameEventCategory.Unknown);
        return true;
    }
}
