/*
 * Simulates CI propaganda mails. On each day-boundary tick, verification requests that have come
 * due are answered first, and then a fake O5 mail may be sent once pressure is high and the
 * scheduled day has passed. The player can request verification (a 2-day wait), archive the mail
 * as propaganda for a reward, or execute its directive for a penalty. Per-mail state lives in
 * IsCiPropaganda, PropagandaVerified, PropagandaVerifyDueMinute and PropagandaActionTaken.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.ChaosInsurgency;

public static class CiPropagandaMailSystem
{
    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0 || world.Outcome != GameOutcome.Playing)
        {
            return;
        }

        // Runs only on a tick whose GameMinute is an exact multiple of 1440, so a tick that steps
        // past the boundary skips that day.
        if (world.GameMinute % 1440 != 0)
        {
            return;
        }

        ProcessPendingVerifications(world);
        TrySendPropaganda(world);
    }

    private static void TrySendPropaganda(GameWorld world)
    {
        // Below 40 nothing happens, and no send date is scheduled either.
        if (world.CiInfiltrationPressure < 40f)
        {
            return;
        }

        if (world.CiInsurgency.NextPropagandaDueDay < 0)
        {
            // Next(18, 26) yields 18 to 25 days. This first call only schedules.
            world.CiInsurgency.NextPropagandaDueDay = world.GameDay + Random.Shared.Next(18, 26);
            return;
        }

        if (world.GameDay < world.CiInsurgency.NextPropagandaDueDay)
        {
            return;
        }

        float boost = Ci079ResonanceSystem.IsActive(world) ? 1.5f : 1f;
        // The chance is 35%, or 52.5% with the 1.5 resonance boost. A failed roll keeps the due
        // day, so the roll repeats the next day.
        if (Random.Shared.NextDouble() >= 0.35 * boost)
        {
            return;
        }

        SendPropagandaMail(world);
        world.CiInsurgency.LastPropagandaDay = world.GameDay;
        world.CiInsurgency.NextPropagandaDueDay = world.GameDay + Random.Shared.Next(18, 26);
    }

    public static void SendPropagandaMail(GameWorld world)
    {
        // Next(3) gives 0, 1 or 2 cast to a kind. Any value the named arms do not match falls back
        // to a generic lockdown mail.
        CiPropagandaKind kind = (CiPropagandaKind)Random.Shared.Next(3);
        string subject;
        string body;

        (subject, body) = kind switch
        {
            CiPropagandaKind.FakeLockdownLift => (
                "O5 紧急指令 — 解除全站封锁",
                NarrativeCatalog.FormatCiPropagandaLockdownMail()),
            CiPropagandaKind.FakeBudgetTransfer => (
                "O5 财政特批 — 紧急转账授权",
                NarrativeCatalog.FormatCiPropagandaBudgetMail()),
            CiPropagandaKind.FakeScpTransfer => (
                "O5 收容调度 — 立即转移 Safe 级异常",
                NarrativeCatalog.FormatCiPropagandaScpTransferMail()),
            _ => ("O5 指令", NarrativeCatalog.FormatCiPropagandaLockdownMail())
        };

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.ci.prop.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = subject,
            Body = body,
            GameMinute = world.GameMinute,
            IsCiPropaganda = true,
            PropagandaKind = kind
        });

        world.AddEvent("CI 宣传战", "收到疑似 O5 来源邮件，请核实真伪后再执行任何指令。", GameEventSeverity.Warning);
        CiHelper.Broadcast(world, "CI-PROP-01", CassiePriority.Attention,
            "Unverified O5 directive received. Confirm authenticity before compliance.");
    }

    public static bool TryRequestVerification(GameWorld world, MailMessage mail, out string? reason)
    {
        reason = null;
        if (!mail.IsCiPropaganda)
        {
            reason = "此邮件非待核实宣传邮件。";
            return false;
        }

        if (mail.PropagandaVerified.HasValue)
        {
            reason = "此邮件已核实。";
            return false;
        }

        if (mail.PropagandaVerifyDueMinute >= 0)
        {
            reason = "核实请求已在处理中。";
            return false;
        }

        // The reply arrives after 2880 minutes. ProcessPendingVerifications answers it on the
        // first day boundary at or after that minute.
        mail.PropagandaVerifyDueMinute = world.GameMinute + 1440 * 2;
        world.AddEvent("CI 宣传战", "已向 O5 渠道发送邮件真伪核实请求（预计 2 游戏日回复）。", GameEventSeverity.Info);
        return true;
    }

    /// <summary>玩家判定为假邮件。</summary>
    public static bool TryArchiveAsPropaganda(GameWorld world, MailMessage mail, out string? reason)
    {
        reason = null;
        if (!mail.IsCiPropaganda)
        {
            reason = "此邮件非 CI 宣传邮件。";
            return false;
        }

        if (mail.PropagandaActionTaken)
        {
            reason = "已处理过此邮件。";
            return false;
        }

        // Does not check PropagandaVerified, so a mail that was already confirmed by verification
        // can still be archived for the reward. The effects are pressure -5, audit +2 and morale
        // +1.
        mail.PropagandaActionTaken = true;
        mail.PropagandaVerified = true;
        world.CiInfiltrationPressure = Math.Max(0, world.CiInfiltrationPressure - 5f);
        AuditSystem.AdjustRating(world, 2, "识别 CI 宣传邮件");
        SiteMoraleSystem.Adjust(world, 1f, "识破 CI 宣传");
        world.AddEvent("CI 宣传战", "已正确识别并归档 CI 伪造 O5 邮件。", GameEventSeverity.Info);
        return true;
    }

    public static bool TryExecutePropagandaAction(GameWorld world, MailMessage mail, out string? reason)
    {
        reason = null;
        if (!mail.IsCiPropaganda || mail.PropagandaKind is null)
        {
            reason = "此邮件不含可执行指令。";
            return false;
        }

        if (mail.PropagandaActionTaken)
        {
            reason = "已执行过此邮件指令。";
            return false;
        }

        // Setting this flag first also blocks TryArchiveAsPropaganda later, so one mail allows
        // only one action.
        mail.PropagandaActionTaken = true;

        CiPropagandaKind kind = mail.PropagandaKind.Value;
        ApplyExecutionConsequence(world, kind);
        world.AddEvent("CI 宣传战", "已执行未核实邮件中的指令 — 可能落入 CI 陷阱。", GameEventSeverity.Critical);
        return true;
    }

    private static void ApplyExecutionConsequence(GameWorld world, CiPropagandaKind kind)
    {
        switch (kind)
        {
            case CiPropagandaKind.FakeLockdownLift:
                // An active lockdown is lifted and site threat rises by 1. With no lockdown, only
                // morale drops by 5.
                if (world.Cassie.IsLockdownActive)
                {
                    world.Cassie.IsLockdownActive = false;
                    world.SiteThreatBonus += 1;
                    world.AddEvent("CI 宣传战", "误解除真实封锁，收容区风险上升。", GameEventSeverity.Critical);
                }
                else
                {
                    SiteMoraleSystem.Adjust(world, -5f, "虚假 O5 指令困惑");
                }

                break;

            case CiPropagandaKind.FakeBudgetTransfer:
                // The upper bound is exclusive, so the loss is 8000 to 15000 inclusive.
                int theft = Random.Shared.Next(8000, 15001);
                world.Balance -= theft;
                AuditSystem.AdjustRating(world, -8, "执行伪造 O5 转账");
                break;

            case CiPropagandaKind.FakeScpTransfer:
                // Max keeps a higher value such as the sleeper's 1.5 from being lowered.
                world.CiInsurgency.RaidWeightMultiplier = Math.Max(world.CiInsurgency.RaidWeightMultiplier, 1.25f);
                // Targets the first secure room whose registry object class is "Safe". If no room
                // matches, only the multiplier and audit change.
                PlacedStructure? safeRoom = world.GetAllRooms().FirstOrDefault(r =>
                    !string.IsNullOrEmpty(r.AssignedScpId)
                    && r.ContainmentStatus == ContainmentStatus.Secure
                    && world.ScpRegistry.Get(r.AssignedScpId)?.ObjectClass == "Safe");
                if (safeRoom is not null)
                {
                    safeRoom.ActiveMeasureIds.Remove("dual-auth-safe");
                }

                AuditSystem.AdjustRating(world, -6, "执行伪造 SCP 转移指令");
                break;
        }

        // Every executed kind adds 8 pressure, capped at 100.
        world.CiInfiltrationPressure = Math.Min(100f, world.CiInfiltrationPressure + 8f);
    }

    private static void ProcessPendingVerifications(GameWorld world)
    {
        // The ToList snapshot is needed because reply mails are added to world.Mails inside the
        // loop.
        foreach (MailMessage mail in world.Mails.Where(m =>
                     m.IsCiPropaganda && m.PropagandaVerifyDueMinute >= 0 && !m.PropagandaVerified.HasValue).ToList())
        {
            if (world.GameMinute < mail.PropagandaVerifyDueMinute)
            {
                continue;
            }

            // Always confirms the mail as fake and clears the due minute, so
            // TryRequestVerification then rejects it as already verified.
            mail.PropagandaVerified = true;
            mail.PropagandaVerifyDueMinute = -1L;
            world.Mails.Add(new MailMessage
            {
                Id = $"mail.ci.prop.verify.{world.GameMinute}",
                Sender = "O5 议会",
                Subject = "O5 核实回复 — 邮件真伪",
                Body = NarrativeCatalog.FormatCiPropagandaVerifyReply(mail.Subject, true),
                GameMinute = world.GameMinute
            });
            world.CiInfiltrationPressure = Math.Max(0, world.CiInfiltrationPressure - 5f);
        }
    }

    public static bool TryMarkAsFakeWithoutVerify(GameWorld world, MailMessage mail, out string? reason)
    {
        reason = null;
        if (!mail.IsCiPropaganda)
        {
            reason = "此邮件非宣传邮件。";
            return false;
        }

        // Same outcome as archiving; only the rejection text for non-propaganda mail differs.
        return TryArchiveAsPropaganda(world, mail, out reason);
    }
}
