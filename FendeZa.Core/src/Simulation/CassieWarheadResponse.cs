/*
 * Lets C.A.S.S.I.E launch a warhead by itself when SCPs are out of control. TryAutoRespond first
 * passes several gates: C.A.S.S.I.E enabled, GOC not blocking nuclear use, auto-warhead
 * permission, and a five-minute throttle. It then triggers the O5 salvo when both WarheadSelector
 * and controllableShouldEscalate call for it. Otherwise it aims a type-specific warhead from a
 * powered silo at the single worst uncontrollable SCP and mails the O5 notice. The throttle is a
 * static field, so every GameWorld in the process shares it.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Goc;
using FendeZa.Core.Warhead;

namespace FendeZa.Core.Simulation;

/// <summary>
/// C.A.S.S.I.E 在不可恢复失控时自主建议载入弹药。
/// 优先轻量核弹处理局部失控，全面毁灭保留给站点级灾难。
/// </summary>
public static class CassieWarheadResponse
{
    /// <summary>
    /// Starts at -1 so the first check passes; being static, it is not reset when a new world is
    /// created.
    /// </summary>
    private static long _lastAutoCheckMinute = -1;

    public static void TryAutoRespond(GameWorld world)
    {
        if (!world.Cassie.Enabled)
            return;
        if (GocObserverSystem.BlocksNuclearUse(world, out _))
            return;
        if (!Cassie.CassiePermissionSystem.AllowsAutoWarhead(world))
            return;
        // With the last check at 100, minute 103 is skipped and minute 105 runs; if the game
        // minute drops below the stored value, the first condition fails and the check runs.
        if (world.GameMinute >= _lastAutoCheckMinute && world.GameMinute - _lastAutoCheckMinute < 5)
            return;
        _lastAutoCheckMinute = world.GameMinute;

        if (WarheadSelector.ShouldEscalateToO5Salvo(world))
        {
            var uncontrollable = WarheadSelector.GetUncontrollableScps(world).ToList();
            if (controllableShouldEscalate(world, uncontrollable))
            {
                WarheadProtocolSystem.TryTriggerO5Salvo(world, WarheadProtocolTrigger.CassieAuto,
                    "站点收容态势不可恢复，C.A.S.S.I.E 启动 O5 全面毁灭协议。", out _);
                return;
            }
        }

        var uncontrollableList = WarheadSelector.GetUncontrollableScps(world).ToList();
        if (uncontrollableList.Count == 0)
            return;

        // Picks the highest ThreatLevel and breaks ties by EscalationStage; First cannot fail
        // because the list was shown to be non-empty.
        var worst = uncontrollableList
            .OrderByDescending(u => u.Def.ThreatLevel)
            .ThenByDescending(u => u.Entity.EscalationStage)
            .First();

        var warheadType = WarheadSelector.SelectForScp(world, worst.Entity, worst.Def);
        // No warhead type suits this anomaly, so manual handling is requested; the keyed 30-minute
        // cooldown stops this warning from repeating every check.
        if (warheadType == null)
        {
            world.Cassie.Enqueue(new CassieAnnouncement
            {
                Code = "WRN-WHD",
                Headline = "警告。",
                Message = $"检测到 {worst.Def.Name} 收容失控，但无可用专用核弹井。请立即人工处置。",
                Priority = CassiePriority.Emergency,
                GameMinute = world.GameMinute,
                HoldSeconds = 8f
            }, $"wrn:warhead:{worst.Def.Id}", cooldownMinutes: 30);
            return;
        }

        var silo = WarheadSelector.FindPoweredSilo(world, warheadType.Value);
        // With no powered silo of the chosen type nothing is announced, and the next attempt waits
        // for the throttle.
        if (silo == null)
            return;

        var warheadDef = world.WarheadRegistry.Get(warheadType.Value);
        var scp = worst.Entity;
        var sectorKey = SectorHelper.BuildSectorKey(world, scp.Floor, scp.PosX, scp.PosY);
        WarheadProtocolSystem.TriggerSingle(world, warheadType.Value, silo.InstanceId, worst.Entity.ScpDefinitionId, sectorKey,
            WarheadProtocolTrigger.CassieAuto,
            $"C.A.S.S.I.E 检测到 {worst.Def.ObjectClass} 级收容失效，启动 {warheadDef.DisplayName}。");

        // The mail Id is built from the game minute, so launches in different minutes get distinct
        // Ids.
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.o5.warhead.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "C.A.S.S.I.E 自动核弹授权",
            Body = $"站点 {worst.Def.Name} 突破收容且态势不可控。C.A.S.S.I.E 已自动启动 {warheadDef.DisplayName}。" +
                   "请立即组织全员进入行政避难所。",
            GameMinute = world.GameMinute
        });
    }

    private static bool controllableShouldEscalate(GameWorld world,
        List<(ScpMapEntity Entity, ScpDefinition Def)> uncontrollable)
    {
        // Escalates when two or more uncontrollable SCPs span at least two object classes, e.g.
        // one Keter plus one Euclid.
        if (uncontrollable.Count >= 2 &&
            uncontrollable.Select(u => u.Def.ObjectClass).Distinct().Count() >= 2)
            return true;

        // Max is evaluated only when the audit rating is 25 or lower, because && short-circuits.
        if (world.SiteAuditRating <= 25 &&
            uncontrollable.Max(u => u.Entity.EscalationStage) >= 3)
            return true;

        return false;
    }
}
