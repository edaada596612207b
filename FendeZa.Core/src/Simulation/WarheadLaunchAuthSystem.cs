/*
 * Runs the two-step authorization that a manual nuclear launch or O5 salvo must pass before it
 * fires. A Try-begin call records a pending single or salvo request in world.WarheadLaunchAuth.
 * TryConfirmDirector then issues two six-digit codes, mails them and opens a 15-minute window. A
 * C.A.S.S.I.E co-sign or a correct code pair, typed or read back from the inbox, sets the co-sign
 * flag and calls TryExecuteAuthorizedLaunch. That method clears the shared request before handing
 * it to WarheadProtocolSystem, while Update and the expiry checks cancel late requests with a
 * small audit penalty.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Goc;
using FendeZa.Core.Warhead;

namespace FendeZa.Core.Simulation;

/// <summary>主管 + C.A.S.S.I.E / 双 O5 邮件授权（仅核弹协议）。</summary>
public static class WarheadLaunchAuthSystem
{
    /// <summary>
    /// Window length in game minutes: a director confirmation at minute 100 gives an expiry of 115.
    /// </summary>
    private const long AuthWindowMinutes = 15;
    private const int TimeoutAuditPenalty = 3;

    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (world.Outcome != GameOutcome.Playing) return;
        var auth = world.WarheadLaunchAuth;
        if (!auth.IsPending) return;
        // Expiry is only checked once the director has confirmed, because the expiry minute is set
        // at that point; an unconfirmed request stays pending. The test is >=, so with expiry 115
        // the request is cancelled at minute 115 itself.
        if (auth.DirectorConfirmed && world.GameMinute >= auth.CodesExpiresAtMinute)
            CancelPending(world, "核弹授权窗口超时，发射已废止。", applyAuditPenalty: true);
    }

    public static bool TryBeginPendingSingle(
        GameWorld world,
        WarheadType type,
        string commandId,
        string? targetSectorKey,
        out string? message)
    {
        message = null;
        // With logEvent false, a refusal here is not written to the event log; the same check runs
        // again with logging when the launch finally happens.
        if (!WarheadProtocolSystem.CanTriggerManual(world, type, out message, logEvent: false)) return false;
        var def = world.WarheadRegistry.Get(type);
        // A scope that needs a sector is refused when no key is given, so no pending request is
        // recorded.
        if (WarheadSectorSystem.RequiresSectorTarget(def.DetonationScope) && string.IsNullOrEmpty(targetSectorKey))
        {
            message = "须先在地图上点选目标扇区。";
            return false;
        }
        // BeginPending resets the shared request first, so this replaces any earlier pending
        // request.
        BeginPending(world, WarheadLaunchPendingKind.Single, type, commandId, targetSectorKey, null);
        message = $"已登记 {def.DisplayName} 发射请求，请完成主管授权与联签。";
        return true;
    }

    public static bool TryBeginPendingSalvo(GameWorld world, string commandId, out string? message)
    {
        message = null;
        if (!WarheadProtocolSystem.CanTriggerO5Salvo(world, out message)) return false;
        // The salvo launch path routes on PendingKind and does not read the stored warhead type;
        // the salvo label in TryConfirmDirector also comes from the kind.
        BeginPending(world, WarheadLaunchPendingKind.O5Salvo, WarheadType.Alpha, commandId, null, null);
        message = "已登记 O5 全面毁灭协议，请完成主管授权与联签。";
        return true;
    }

    public static bool TryConfirmDirector(GameWorld world, out string? message)
    {
        message = null;
        var auth = world.WarheadLaunchAuth;
        if (!auth.IsPending)
        {
            message = "无待授权的核弹发射请求。";
            return false;
        }
        if (GocObserverSystem.BlocksNuclearUse(world, out message)) return false;
        if (CriticalPostRedundancySystem.BlocksWarheadPrep(world))
        {
            message = "总控室主岗与 B 角均缺员，无法授权核弹协议。";
            return false;
        }

        // A second call while already confirmed is not refused: it draws new codes, sends new
        // mails and restarts the window from the current minute.
        auth.DirectorConfirmed = true;
        // Each code is drawn independently from a cryptographic random source.
        auth.O5CodeAlpha = GenerateCode(world);
        auth.O5CodeBravo = GenerateCode(world);
        auth.CodesExpiresAtMinute = world.GameMinute + AuthWindowMinutes;

        // For a single launch the label falls back to a generic name when the registry returns no
        // definition.
        var label = auth.PendingKind == WarheadLaunchPendingKind.O5Salvo
            ? "O5 全面毁灭协议"
            : world.WarheadRegistry.Get(auth.PendingWarheadType)?.DisplayName ?? "核弹协议";
        NarrativeCatalog.SendWarheadAuthCodeMails(world, auth.O5CodeAlpha, auth.O5CodeBravo, label);

        CassieAlertHelper.Broadcast(world, "RNW-AUTH-01", CassiePriority.Critical,
            "Director authorization recorded. C.A.S.S.I.E co-sign or dual O5 mail codes required within 15 minutes.",
            "rnw:auth:01", 5, 5f);

        world.AddEvent("核弹授权", $"主管已授权 {label}。请在 15 游戏分钟内完成 C.A.S.S.I.E 联签（auth_warhead）或提交双 O5 密钥。",
            GameEventSeverity.Critical, GameEventCategory.Unknown);
        message = "主管授权已记录。请执行 ACT-DUAL 联签或输入 O5 邮件密钥。";
        return true;
    }

    public static bool TryCassieCoSign(GameWorld world, out string? message)
    {
        message = null;
        var auth = world.WarheadLaunchAuth;
        if (!auth.IsPending || !auth.DirectorConfirmed)
        {
            message = "须先完成主管授权。";
            return false;
        }
        // Co-sign and code submission each recheck expiry themselves, so an action that arrives
        // after expiry but before the next Update is still refused, and it cancels the request
        // with the penalty.
        if (world.GameMinute >= auth.CodesExpiresAtMinute)
        {
            CancelPending(world, "授权窗口已过期。", applyAuditPenalty: true);
            message = "授权窗口已过期。";
            return false;
        }
        auth.CassieCoSigned = true;
        return TryExecuteAuthorizedLaunch(world, out message);
    }

    public static bool TrySubmitMailCodes(GameWorld world, string alpha, string bravo, out string? message)
    {
        message = null;
        var auth = world.WarheadLaunchAuth;
        if (!auth.IsPending || !auth.DirectorConfirmed)
        {
            message = "须先完成主管授权。";
            return false;
        }
        if (world.GameMinute >= auth.CodesExpiresAtMinute)
        {
            CancelPending(world, "授权窗口已过期。", applyAuditPenalty: true);
            message = "授权窗口已过期。";
            return false;
        }
        // Input is trimmed and then compared ordinally. A mismatch leaves the request pending and
        // the window running.
        if (!string.Equals(alpha.Trim(), auth.O5CodeAlpha, StringComparison.Ordinal) ||
            !string.Equals(bravo.Trim(), auth.O5CodeBravo, StringComparison.Ordinal))
        {
            message = "O5 密钥不匹配。";
            return false;
        }
        auth.CassieCoSigned = true;
        return TryExecuteAuthorizedLaunch(world, out message);
    }

    /// <summary>从保存的 O5 邮件正文自动提取双密钥。</summary>
    public static bool TrySubmitMailCodesFromInbox(GameWorld world, out string? message)
    {
        message = null;
        var auth = world.WarheadLaunchAuth;
        if (!auth.IsPending || !auth.DirectorConfirmed)
        {
            message = "须先完成主管授权。";
            return false;
        }
        // LastOrDefault takes the latest mail with each prefix, so codes from an earlier
        // confirmation are passed over when a newer mail exists. Expiry is checked by
        // TrySubmitMailCodes, not here.
        var alphaMail = world.Mails.LastOrDefault(m => m.Id.StartsWith("mail.o5.auth.alpha.", StringComparison.Ordinal));
        var bravoMail = world.Mails.LastOrDefault(m => m.Id.StartsWith("mail.o5.auth.bravo.", StringComparison.Ordinal));
        if (alphaMail == null || bravoMail == null)
        {
            message = "未找到 O5 第二密钥邮件。";
            return false;
        }
        var alpha = ExtractSixDigitCode(alphaMail.Body);
        var bravo = ExtractSixDigitCode(bravoMail.Body);
        if (alpha == null || bravo == null)
        {
            message = "无法从邮件解析 6 位密钥。";
            return false;
        }
        return TrySubmitMailCodes(world, alpha, bravo, out message);
    }

    /// <summary>
    /// Scans left to right and returns the first six consecutive digit characters, so in "code
    /// 1234567" it returns "123456". A body shorter than six characters returns null, and
    /// char.IsDigit also accepts non-ASCII decimal digits.
    /// </summary>
    private static string? ExtractSixDigitCode(string body)
    {
        for (var i = 0; i <= body.Length - 6; i++)
        {
            var slice = body.AsSpan(i, 6).ToArray();
            if (slice.All(char.IsDigit))
                return body.Substring(i, 6);
        }
        return null;
    }

    public static bool TryExecuteAuthorizedLaunch(GameWorld world, out string? message)
    {
        message = null;
        var auth = world.WarheadLaunchAuth;
        if (!auth.IsPending || !auth.DirectorConfirmed || !auth.CassieCoSigned)
        {
            message = "双密钥授权尚未完成。";
            return false;
        }

        CassieAlertHelper.Broadcast(world, "RNW-AUTH-02", CassiePriority.Critical,
            "Dual authorization confirmed. Warhead countdown initiated.",
            "rnw:auth:02", 5, 5f);

        // Kind and targets are copied out because auth.Reset() clears them. Since the reset
        // happens before the launch, a launch that then fails still leaves no request pending, and
        // the RNW-AUTH-02 broadcast above has already gone out.
        var sector = auth.TargetSectorKey;
        var scpId = auth.TargetScpId;
        var kind = auth.PendingKind;
        var type = auth.PendingWarheadType;
        auth.Reset();

        // An unrecognised kind returns false with message left null.
        return kind switch
        {
            WarheadLaunchPendingKind.Single => LaunchManualAfterAuth(world, type, sector, scpId, out message),
            WarheadLaunchPendingKind.O5Salvo =>
                WarheadProtocolSystem.TryTriggerO5Salvo(world, WarheadProtocolTrigger.O5Manual,
                    "主管双密钥授权 O5 全面毁灭协议。", out message),
            _ => false,
        };
    }

    private static bool LaunchManualAfterAuth(
        GameWorld world,
        WarheadType type,
        string? targetSectorKey,
        string? targetScpId,
        out string? message)
    {
        message = null;
        // Logging is enabled here, so a rejection at launch time is recorded. The request was reset
        // just before, so it does not block.
        if (!WarheadProtocolSystem.CanTriggerManual(world, type, out message, logEvent: true))
            return false;
        // The -40 rating change comes before the silo lookup, so it stands even when no powered
        // silo is found.
        AuditSystem.AdjustRating(world, -40, "手动启动核弹协议");
        var silo = WarheadSelector.FindPoweredSilo(world, type);
        if (silo == null)
        {
            message = "无可用核弹井。";
            return false;
        }
        WarheadProtocolSystem.TriggerSingle(world, type, silo.InstanceId, targetScpId, targetSectorKey,
            WarheadProtocolTrigger.Manual, "主管双密钥授权核弹协议已启动。");
        // The cooldown is 10,080 minutes times the C.A.S.S.I.E multiplier, truncated: a multiplier
        // of 1.5 gives the current minute plus 15,120.
        world.WarheadProtocol.ManualCooldownUntil = world.GameMinute + (long)(10_080f
            * CriticalPostRedundancySystem.GetCassieCooldownMultiplier(world));
        message = $"{world.WarheadRegistry.Get(type)?.DisplayName} 已启动。";
        return true;
    }

    public static void CancelPending(GameWorld world, string reason, bool applyAuditPenalty = false)
    {
        // Returns early when nothing is pending, so a repeated call adds no penalty or event.
        if (!world.WarheadLaunchAuth.IsPending) return;
        world.WarheadLaunchAuth.Reset();
        if (applyAuditPenalty)
            AuditSystem.AdjustRating(world, -TimeoutAuditPenalty, "核弹授权超时废止");
        world.AddEvent("核弹授权", reason, GameEventSeverity.Warning, GameEventCategory.Unknown);
    }

    public static bool NeedsSectorSelection(WarheadType type, GameWorld world)
    {
        var def = world.WarheadRegistry.Get(type);
        return def != null &&
               WarheadSectorSystem.RequiresSectorTarget(def.DetonationScope);
    }

    public static bool IsAwaitingDirectorConfirm(GameWorld world) =>
        world.WarheadLaunchAuth.IsPending && !world.WarheadLaunchAuth.DirectorConfirmed;

    /// <summary>
    /// True only between director confirmation and co-sign; TryExecuteAuthorizedLaunch resets the
    /// request, so it reads false again after a launch attempt.
    /// </summary>
    public static bool IsAwaitingCoSign(GameWorld world) =>
        world.WarheadLaunchAuth.IsPending &&
        world.WarheadLaunchAuth.DirectorConfirmed &&
        !world.WarheadLaunchAuth.CassieCoSigned;

    private static void BeginPending(
        GameWorld world,
        WarheadLaunchPendingKind kind,
        WarheadType type,
        string commandId,
        string? targetSectorKey,
        string? targetScpId)
    {
        world.WarheadLaunchAuth.Reset();
        var auth = world.WarheadLaunchAuth;
        auth.PendingKind = kind;
        auth.PendingWarheadType = type;
        auth.PendingCommandId = commandId;
        auth.TargetSectorKey = targetSectorKey;
        auth.TargetScpId = targetScpId;
    }

    public static void SetPendingSector(GameWorld world, string sectorKey) =>
        world.WarheadLaunchAuth.TargetSectorKey = sectorKey;

    private static string GenerateCode(GameWorld world)
    {
        // The result is always in 100000..999999, so six digits, matching ExtractSixDigitCode.
        // Each call draws a fresh value that does not depend on game state.
        var seed = RandomNumberGenerator.GetInt32(100_000, 1_000_000);
        return seed.ToString();
    }
}
