/*
 * Derives a C.A.S.S.I.E command tier from the site audit rating and uses it to gate manual and
 * automatic commands. The last seen tier lives in one static field shared by every world. Without
 * Reset or SyncFromWorld, a new or loaded world is compared against the tier left by the previous
 * one. SyncFromWorld adopts the current tier without announcing anything. Update compares against
 * the stored tier on each call and posts broadcasts and mail only when the tier changes.
 */
using FendeZa.Core.Goc;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Cassie;

public static class CassiePermissionSystem
{
    private static CassiePermissionTier _lastTier;

    public static void Reset() => _lastTier = CassiePermissionTier.Full;

    public static void SyncFromWorld(GameWorld world) => _lastTier = GetTier(world);

    /// <summary>
    /// Thresholds are inclusive: 50 and up is Full, 35–49 Restricted, 20–34 Supervised, and below
    /// 20 Emergency. For example, a rating of 35 is Restricted and 34 is Supervised.
    /// </summary>
    public static CassiePermissionTier GetTier(GameWorld world)
    {
        if (world.SiteAuditRating >= 50)
            return CassiePermissionTier.Full;
        if (world.SiteAuditRating >= 35)
            return CassiePermissionTier.Restricted;
        if (world.SiteAuditRating >= 20)
            return CassiePermissionTier.Supervised;
        return CassiePermissionTier.Emergency;
    }

    public static string GetTierLabel(CassiePermissionTier tier) =>
        tier switch
        {
            CassiePermissionTier.Full => "完全授权",
            CassiePermissionTier.Restricted => "受限",
            CassiePermissionTier.Supervised => "监督",
            CassiePermissionTier.Emergency => "紧急",
            _ => "未知"
        };

    /// <summary>手动指令授权检查（审计越低，O5 权限越严）。</summary>
    public static bool CanExecute(GameWorld world, string commandId, out string? reason)
    {
        // Checks run in order: backup-node mode, then the GOC observer, then the audit tier. The
        // first check that blocks decides the result and its reason.
        reason = null;
        if (CassieNodeRedundancySystem.BlocksWarheadCommands(world) &&
            (CassieManualCommandSystem.IsWarheadCommand(commandId) || commandId == "o5_protocol"))
        {
            reason = "备用节点模式下禁止核弹协议。";
            return false;
        }

        // Here the observer check supplies the reason itself, and a denial also calls AnnounceDeny
        // to broadcast it.
        if (GocObserverSystem.BlocksNuclearUse(world, out reason) &&
            (CassieManualCommandSystem.IsWarheadCommand(commandId) || commandId == "o5_protocol"))
        {
            GocObserverSystem.AnnounceDeny(world);
            return false;
        }

        var tier = GetTier(world);
        if (tier == CassiePermissionTier.Full)
            return true;

        // Below Full every warhead command is refused; only the wording differs between Restricted
        // and the lower tiers.
        if (CassieManualCommandSystem.IsWarheadCommand(commandId))
        {
            if (tier == CassiePermissionTier.Restricted)
                reason = "审计 < 50，O5 未授权单弹头协议。";
            else
                reason = "审计过低，O5 已冻结全部弹头指令。";
            return false;
        }

        // Rules tighten by tier. o5_protocol and mtf_coordinated still pass at Restricted but fail
        // at Supervised or Emergency. mtf_emergency fails only at Emergency, and any other command
        // id passes at every tier.
        if (commandId == "o5_protocol" &&
            (tier is CassiePermissionTier.Supervised or CassiePermissionTier.Emergency))
        {
            reason = "审计 < 35，O5 未授权全面毁灭协议。";
            return false;
        }

        if (commandId == "mtf_coordinated" &&
            (tier is CassiePermissionTier.Supervised or CassiePermissionTier.Emergency))
        {
            reason = "审计 < 35，协同 MTF 召回需 O5 授权。";
            return false;
        }

        if (commandId == "mtf_emergency" && tier == CassiePermissionTier.Emergency)
        {
            reason = "审计 < 20，紧急 MTF 召回需 O5 授权。";
            return false;
        }

        return true;
    }

    /// <summary>
    /// Automatic warheads stay allowed down to Supervised, even though manual warhead commands
    /// already fail below Full. Emergency tier, backup-node mode or an observer block stops them.
    /// </summary>
    public static bool AllowsAutoWarhead(GameWorld world) =>
        GetTier(world) != CassiePermissionTier.Emergency &&
        !CassieNodeRedundancySystem.BlocksWarheadCommands(world) &&
        !GocObserverSystem.BlocksNuclearUse(world, out _);

    public static void Update(GameWorld world)
    {
        // A call with no tier change does nothing, so each broadcast fires once per transition.
        var tier = GetTier(world);
        if (tier == _lastTier)
            return;

        var previous = _lastTier;
        _lastTier = tier;

        // A tier with a larger enum value than the previous one takes the downgrade branch, so
        // this relies on the enum's declared order.
        if (tier > previous)
        {
            // Any drop out of Full, even straight to Emergency, sends AUTH-01 and the freeze mail
            // and then returns, so AUTH-02 is not also sent in that step.
            if (tier >= CassiePermissionTier.Restricted && previous == CassiePermissionTier.Full)
            {
                world.Cassie.Enqueue(new CassieAnnouncement
                {
                    Code = "AUTH-01",
                    Headline = "权限通告。",
                    Message = $"站点审计降至 {world.SiteAuditRating}。O5 已冻结单弹头手动协议，请优先恢复审计评级。",
                    Priority = CassiePriority.Warning,
                    GameMinute = world.GameMinute,
                    HoldSeconds = 6
                }, "auth:down:restricted", 720);
                world.Mails.Add(new MailMessage
                {
                    Id = $"mail.o5.auth.freeze.{world.GameMinute}",
                    Sender = "O5 议会",
                    Subject = "C.A.S.S.I.E 单弹头协议冻结",
            Body =
                $"因站点审计评级降至 {world.SiteAuditRating}，O5 议会已冻结全部单弹头手动启动权限。" +
                "全面毁灭协议与 MTF 调度仍受既有规程约束。请提交审计恢复计划。",
                    GameMinute = world.GameMinute
                });
                return;
            }

            // Reached only when the previous tier was not Full, so this fires on Restricted to
            // Supervised or Emergency. A drop from Supervised to Emergency announces nothing.
            if (tier >= CassiePermissionTier.Supervised && previous < CassiePermissionTier.Supervised)
            {
                world.Cassie.Enqueue(new CassieAnnouncement
                {
                    Code = "AUTH-02",
                    Headline = "权限通告。",
                    Message = "审计持续走低。O5 已限制 O5 齐射与协同 MTF 召回权限。",
                    Priority = CassiePriority.Emergency,
                    GameMinute = world.GameMinute,
                    HoldSeconds = 7
                }, "auth:down:supervised", 720);
            }

            return;
        }

        // Only a return to Full is announced. Climbing between lower tiers, for example Emergency
        // to Restricted, only updates the stored tier.
        if (tier == CassiePermissionTier.Full && previous > CassiePermissionTier.Full)
        {
            world.Cassie.Enqueue(new CassieAnnouncement
            {
                Code = "AUTH-03",
                Headline = "通知。",
                Message = "站点审计已恢复至授权阈值。C.A.S.S.I.E 指令权限已全面恢复。",
                Priority = CassiePriority.Attention,
                GameMinute = world.GameMinute,
                HoldSeconds = 5
            }, "auth:restored", 1440);
        }
    }
}
