/*
 * Each containment wing holds a response mode, stored on world.CassieAutomation, that controls how
 * C.A.S.S.I.E acts there. Full auto lets automatic actions run. Advisory-only turns them into
 * pending advisories that a supervisor can adopt, which then triggers the matching manual action.
 * Manual-only blocks automation; observation dispatch, for example, skips such zones. Zones for
 * loose SCPs are derived through CassieZoneScope from their containment room or the nearest room.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Cassie;

/// <summary>
/// BF-024 C.A.S.S.I.E 分区政策 —— C段（仅科技解锁）。
/// 按 LCZ/HCZ × 东/西翼管理 demo 行动权限：全自动 / 仅建议 / 手动。
/// </summary>
public static class CassieZonePolicySystem
{
    public const string ZonePolicyTechId = "tech.cassie.zone.policy";

    public static bool IsUnlocked(GameWorld world) => world.UnlockedTechs.Contains(ZonePolicyTechId);

    public static CassieZoneResponseMode GetMode(GameWorld world, CassieZoneScope scope)
        => world.CassieAutomation.GetZoneMode(scope);

    /// <summary>
    /// Rotates the mode FullAuto → AdvisoryOnly → ManualOnly → FullAuto, and any unknown mode goes
    /// to FullAuto. Nothing changes until the zone-policy tech is unlocked.
    /// </summary>
    public static void CycleMode(GameWorld world, CassieZoneScope scope)
    {
        if (!IsUnlocked(world))
            return;

        var current = GetMode(world, scope);
        var next = current switch
        {
            CassieZoneResponseMode.FullAuto => CassieZoneResponseMode.AdvisoryOnly,
            CassieZoneResponseMode.AdvisoryOnly => CassieZoneResponseMode.ManualOnly,
            _ => CassieZoneResponseMode.FullAuto,
        };
        world.CassieAutomation.SetZoneMode(scope, next);
    }

    /// <summary>demo 执行权：仅该分区模式为全自动时自动封锁/拦截生效。</summary>
    public static bool AllowsAutoExecution(GameWorld world, CassieZoneScope scope)
        => GetMode(world, scope) == CassieZoneResponseMode.FullAuto;

    public static bool IsManualOnly(GameWorld world, CassieZoneScope scope)
        => GetMode(world, scope) == CassieZoneResponseMode.ManualOnly;

    /// <summary>封锁执行：任一散逸收容目标所在分区模式为全自动则全站封锁（设计 P4-006）。</summary>
    public static bool ShouldExecuteLockdown(GameWorld world, IEnumerable<CassieZoneScope> affectedScopes)
    {
        // With no roaming SCPs, lockdown is always allowed. Otherwise it is allowed only if at
        // least one roaming SCP sits in a full-auto zone. SCPs with no resolvable zone are
        // ignored. For example, one SCP with an unassigned zone plus one in an advisory-only HCZ
        // east wing gives false.
        var roaming = ScpBreachQuery.GetRoamingEntities(world).ToList();
        if (roaming.Count == 0)
            return true;

        foreach (var entity in roaming)
        {
            var scope = CassieZoneScope.FromEntity(world, entity);
            if (scope.Zone == SiteZone.Unassigned)
                continue;
            if (AllowsAutoExecution(world, scope))
                return true;
        }

        return false;
    }

    public static void EnqueueAdvisory(
        GameWorld world,
        CassieZoneScope scope,
        string actionLabel,
        string detail,
        string code = "SUG-ZONE-01")
    {
        // Advisories only apply in advisory-only zones; in other modes the call does nothing.
        if (GetMode(world, scope) != CassieZoneResponseMode.AdvisoryOnly)
            return;

        var auto = world.CassieAutomation;
        // One pending advisory per scope and action label prevents duplicates while a supervisor
        // has not yet responded.
        if (auto.PendingAdvisories.Any(a => a.Scope.Equals(scope) && a.ActionLabel == actionLabel))
            return;

        auto.PendingAdvisories.Add(new CassiePendingAdvisory
        {
            GameMinute = world.GameMinute,
            Scope = scope,
            ActionLabel = actionLabel,
            Detail = detail,
            Code = code,
        });

        // The announcement's cooldown key combines zone, wing and label, so the same suggestion is
        // not re-announced within 30 minutes.
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = code,
            Headline = "建议通报。",
            Message = $"{scope.GetDisplayName()}：{detail}（建议模式 · 待主管确认）",
            Priority = CassiePriority.Warning,
            GameMinute = world.GameMinute,
            HoldSeconds = 6f,
            AutonomousAction = $"建议：{actionLabel}",
        }, cooldownKey: $"sug:zone:{scope.Zone}:{scope.Wing}:{actionLabel}", cooldownMinutes: 30);
    }

    public static bool TryAdoptAdvisory(GameWorld world, Guid advisoryId, out string? message)
    {
        message = null;
        // An id not found in the pending list is reported as expired.
        var advisory = world.CassieAutomation.PendingAdvisories.FirstOrDefault(a => a.Id == advisoryId);
        if (advisory == null)
        {
            message = "建议已过期。";
            return false;
        }

        // The advisory's label selects the manual action to run. An unrecognised label returns
        // false and leaves message null.
        bool ok = advisory.ActionLabel switch
        {
            "全站封锁" => CassieResponseSystem.TryManualLockdown(world, out message),
            "事故区隔离" => CassieIsolationResponse.TryManualSeal(world, out message),
            "安保拦截" => CassieResponseSystem.TryManualDispatchSecurity(world, out message),
            _ => false,
        };

        // The advisory is removed only when the manual action succeeds, so a failed adoption stays
        // pending and can be retried.
        if (ok)
            world.CassieAutomation.PendingAdvisories.Remove(advisory);
        return ok;
    }

    public static string GetModeLabel(CassieZoneResponseMode mode) => mode switch
    {
        CassieZoneResponseMode.FullAuto => "全自动",
        CassieZoneResponseMode.AdvisoryOnly => "仅建议",
        CassieZoneResponseMode.ManualOnly => "手动",
        _ => "—",
    };

    public static IEnumerable<CassieZoneScope> GetScopesForLooseEntities(GameWorld world)
    {
        // The HashSet relies on the record struct's value equality, so several SCPs in one wing
        // produce a single scope.
        var set = new HashSet<CassieZoneScope>();
        foreach (var entity in ScpBreachQuery.GetRoamingEntities(world))
        {
            var scope = CassieZoneScope.FromEntity(world, entity);
            if (scope.Zone != SiteZone.Unassigned)
                set.Add(scope);
        }

        return set;
    }
}
