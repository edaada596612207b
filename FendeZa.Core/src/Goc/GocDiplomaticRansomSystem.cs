/*
 * Offers and settles a paid deferral of a GOC liquidation strike against one SCP. OfferRansom
 * posts an offer only if all of these hold: the strike countdown is running and aimed at that SCP,
 * that SCP has had fewer than two ransoms, thirty game days have passed since any ransom anywhere
 * on site, and no unanswered ransom mail for it exists. The offer is a mail, an event and a CASSIE
 * notice. TryApplyChoice later acts on the reply to that mail: paying repeats those checks,
 * charges the balance and pushes the countdown back fourteen days, while declining only closes the
 * mail. Both read the per-SCP counts and last-ransom day kept in world.GocDiplomaticRansom.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Goc;

/// <summary>GOC 外交赎金：倒计时期内推迟 Liquidation（扣款 + 延期）。</summary>
public static class GocDiplomaticRansomSystem
{
    /// <summary>
    /// Returns silently on any failed condition, so callers can invoke it whenever a strike
    /// countdown is running.
    /// </summary>
    public static void OfferRansom(GameWorld world, string scpId, string scpName, ScpDefinition scp)
    {
        if (world.Outcome != GameOutcome.Playing || !world.GocStrikeCountdown.Active)
            return;
        if (!string.Equals(world.GocStrikeCountdown.TargetScpId, scpId, StringComparison.Ordinal))
            return;

        var state = world.GocDiplomaticRansom;
        // Caps paid deferrals at two per SCP; counts rise only when TryApplyChoice takes a
        // payment, so a declined or ignored offer uses none.
        if (GetRansomCount(state, scpId) >= 2)
            return;
        // Site-wide cooldown: LastRansomDay below zero skips the check until the first payment,
        // and after a payment on day 40 offers resume on day 70.
        if (state.LastRansomDay >= 0 && world.GameDay - state.LastRansomDay < 30)
            return;
        // Blocks a second offer for the same SCP while an earlier ransom mail for it still awaits
        // an answer.
        if (world.Mails.Any(m => m.IsGocDiplomaticRansom && !m.GocRansomChoiceTaken
                                      && string.Equals(m.GocRansomTargetScpId, scpId, StringComparison.Ordinal)))
            return;

        // The quoted price is computed now, and payment recomputes it, so the charge can differ if
        // the SCP's threat data or the GOC lock count change before the reply.
        var cost = ComputeCost(world, scp);
        // Days left before the strike, floored at zero, for the mail body.
        var remainDays = Math.Max(0, world.GocStrikeCountdown.ExpiresDay - world.GameDay);
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.goc.ransom.{scpId}.{world.GameMinute}",
            Sender = "GOC PSYCHE Division（经由 O5 转发）",
            Subject = $"Liquidation Deferral 提案 — {scpName}",
            Body = NarrativeCatalog.FormatGocDiplomaticRansomMail(scpName, scpId, cost, remainDays),
            GameMinute = world.GameMinute,
            IsGocDiplomaticRansom = true,
            GocRansomTargetScpId = scpId
        });
        world.AddEvent("外交赎金", $"GOC PSYCHE Division 就 {scpName} 的 Liquidation 授权提出非正式延期协议（¥{cost:N0}）。",
            GameEventSeverity.Warning, GameEventCategory.Unknown);
        Announce(world, "GOC-RANSOM-01", "GOC PSYCHE liaison offers liquidation deferral. Review diplomatic mail.");
    }

    /// <summary>
    /// Returns false with a reason and changes nothing for a non-ransom mail, an answered mail, a
    /// mail without a target or an unknown choice; on success the mail is marked answered and the
    /// reason holds display text.
    /// </summary>
    public static bool TryApplyChoice(GameWorld world, MailMessage mail, GocRansomChoice choice, out string reason)
    {
        reason = null;
        if (!mail.IsGocDiplomaticRansom)
        {
            reason = "非赎金外交函件。";
            return false;
        }

        if (mail.GocRansomChoiceTaken)
        {
            reason = "已作出答复。";
            return false;
        }

        var targetId = mail.GocRansomTargetScpId;
        if (string.IsNullOrEmpty(targetId))
        {
            reason = "函件缺少目标异常。";
            return false;
        }

        var state = world.GocDiplomaticRansom;
        switch (choice)
        {
            case GocRansomChoice.Pay:
                // The countdown may have ended or moved to another SCP since the mail was sent, so
                // the offer's conditions are checked again at payment time.
                if (!world.GocStrikeCountdown.Active ||
                    !string.Equals(world.GocStrikeCountdown.TargetScpId, targetId, StringComparison.Ordinal))
                {
                    reason = "打击倒计时已结束或目标已变更。";
                    return false;
                }

                if (GetRansomCount(state, targetId) >= 2)
                {
                    reason = "该异常赎金次数已达上限（2 次）。";
                    return false;
                }

                if (state.LastRansomDay >= 0 && world.GameDay - state.LastRansomDay < 30)
                {
                    reason = "全站赎金冷却中（30 日）。";
                    return false;
                }

                // A null registry result still prices as threat level 5 in ComputeCost.
                var scp = world.ScpRegistry.Get(targetId);
                var cost = ComputeCost(world, scp);
                // Payment needs the full cost in the balance; nothing is charged when it falls
                // short.
                if (world.Balance < cost)
                {
                    reason = $"余额不足（需 ¥{cost:N0}）。";
                    return false;
                }

                world.Balance -= cost;
                // Example: a countdown that expired on day 50 now expires on day 64.
                world.GocStrikeCountdown.ExpiresDay += 14;
                state.RansomCountByScpId[targetId] = GetRansomCount(state, targetId) + 1;
                state.LastRansomDay = world.GameDay;
                // Each payment raises GOC attention by 5, capped at 100, and lowers the audit
                // rating by 5.
                world.GocAttentionLevel = Math.Min(100f, world.GocAttentionLevel + 5f);
                AuditSystem.AdjustRating(world, -5, "GOC 外交赎金");
                FendeZaReputationSystem.RecordDecision(world, DirectorStyleAxis.Pragmatic, 3);
                mail.GocRansomChoiceTaken = true;
                mail.GocRansomChoiceKind = choice;
                reason = $"已支付 PSYCHE 协调金 ¥{cost:N0}，打击倒计时延长 14 日。";
                world.AddEvent("外交赎金", reason, GameEventSeverity.Info, GameEventCategory.Unknown);
                Announce(world, "GOC-RANSOM-OK", "Liquidation deferral granted. Strike countdown extended 14 days.");
                return true;

            case GocRansomChoice.Decline:
                // Declining leaves the countdown, counts and cooldown unchanged and does not
                // require the countdown to be active.
                mail.GocRansomChoiceTaken = true;
                mail.GocRansomChoiceKind = choice;
                reason = "已拒绝 PSYCHE Division 非正式延期协议。";
                world.AddEvent("外交赎金", reason, GameEventSeverity.Info, GameEventCategory.Unknown);
                return true;

            // An unknown choice leaves the mail open so it can be answered again.
            default:
                reason = "无效选项。";
                return false;
        }
    }

    /// <summary>
    /// True while any ransom mail, for any SCP, is unanswered.
    /// </summary>
    public static bool HasPendingRansomOffer(GameWorld world) =>
        world.Mails.Any(m => m.IsGocDiplomaticRansom && !m.GocRansomChoiceTaken);

    /// <summary>
    /// Base 120,000 plus 35,000 per threat level plus 25,000 per GOC-locked SCP, with a null SCP
    /// counted as threat 5; threat 3 with two locked SCPs gives 120,000 + 105,000 + 50,000 =
    /// 275,000.
    /// </summary>
    public static decimal ComputeCost(GameWorld world, ScpDefinition scp)
    {
        var threat = scp?.ThreatLevel ?? 5;
        return new decimal(120_000) + threat * new decimal(35_000) + world.GocLockedScpIds.Count * new decimal(25_000);
    }

    /// <summary>
    /// An SCP with no entry reads as zero ransoms.
    /// </summary>
    private static int GetRansomCount(GocDiplomaticRansomState state, string scpId) =>
        state.RansomCountByScpId.GetValueOrDefault(scpId);

    private static void Announce(GameWorld world, string code, string message)
    {
        // The lower-cased code is the cooldown key, so each code is voiced at most once per 720
        // game minutes, half of a 1440-minute day.
        var cd = code.ToLowerInvariant();
        if (world.Cassie.IsOnResponseCooldown(cd, world.GameMinute, 720))
            return;

        world.Cassie.MarkResponseCooldown(cd, world.GameMinute);
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = code,
            Headline = "GOC 通告。",
            Message = message,
            Priority = CassiePriority.Attention,
            GameMinute = world.GameMinute,
            HoldSeconds = 5f
        }, cd, 720);
    }
}
