/*
 * Projects the power gap once per in-game day and warns when it is large. On ticks where
 * GameMinute is a whole multiple of 1440, Update stores load minus generation on the power
 * network, then, if the gap exceeds the threshold and the weekly cooldown has passed, logs an
 * event; the CASSIE announcement and the engineering mail follow only when the CASSIE response key
 * is also off cooldown. ComputeProjectedLoad and ComputeProjectedGeneration build the two sides
 * from current figures plus expected changes.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

/// <summary>尖峰负荷预报：提前发出电力缺口预警并记录日志。</summary>
public static class PeakLoadForecastSystem
{
    /// <summary>MTF 紧急出动预估额外电力占用（单位）。</summary>
    public const int MtfRecallSurgeDraw = 60;

    /// <summary>仅当预期缺口超过此阈值时发出预警（单位）。</summary>
    public const int GapWarningThreshold = 50;

    private const int WarningCooldownDays = 7;

    public static void Update(GameWorld world, int deltaMinutes)
    {
        // Acts only on ticks landing exactly on a whole day.
        if (world.GameMinute % 1440L != 0)
            return;

        var load = ComputeProjectedLoad(world);
        var generation = ComputeProjectedGeneration(world);
        // Load 400 and generation 330 give a gap of 70, which warns; a gap of exactly 50 does not.
        // A negative gap is a surplus and is still stored.
        var gap = load - generation;
        world.PowerNetwork.ProjectedPowerGap = gap;

        if (gap <= GapWarningThreshold)
            return;

        var day = world.GameDay;
        // With the last warning on day 3, day 9 (6 days later) is silent and day 10 warns.
        if (day - world.PowerNetwork.PeakLoadLastWarningDay < WarningCooldownDays)
            return;

        world.PowerNetwork.PeakLoadLastWarningDay = day;
        world.AddEvent(
            "尖峰负荷预警",
            $"预测月末电力缺口约 {gap} 单位（负载 {load} / 出力 {generation}）。",
            GameEventSeverity.Warning,
            GameEventCategory.Unknown);

        // 10080 minutes is 7 days of 1440; if CASSIE is on cooldown the event above is already
        // logged but the announcement and mail are skipped.
        if (world.Cassie.IsOnResponseCooldown("pwr:fcst", world.GameMinute, 10080))
            return;

        world.Cassie.MarkResponseCooldown("pwr:fcst", world.GameMinute);
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = "PWR-FCST-01",
            Headline = "警告。",
            Message = $"尖峰负荷预警：预测月末电力缺口约 {gap} 单位。请评估扩建发电或推迟施工。",
            Priority = CassiePriority.Warning,
            GameMinute = world.GameMinute,
            HoldSeconds = 6f,
            AutonomousAction = "尖峰负荷预警"
        }, "pwr:fcst", 10080);

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.pwr.forecast.{world.GameMinute}",
            Sender = "设施工程部",
            Subject = "月末电力负荷预测",
            Body = $"站点 {"SCP-CN-465"} 主管：\n\n" +
                   $"根据当前 SCP 收容负载、施工队列与 MTF 战备状态，预测月末电力缺口约 {gap} 单位。\n" +
                   $"建议：评估核电检修窗口、地热维护编制，或暂缓 HCZ 扩建。\n\n{"设施工程部"}",
            GameMinute = world.GameMinute
        });
    }

    /// <summary>
    /// Current consumption plus the positive effective draw of each pending construction site, plus
    /// a flat 60 when at least one MTF deployment is active, however many there are.
    /// </summary>
    public static int ComputeProjectedLoad(GameWorld world)
    {
        var load = world.PowerConsumed;

        foreach (var (cell, _) in ConstructionSystem.GetPendingSites(world))
        {
            var def = world.RoomRegistry.GetRoom(cell.DefinitionId);
            if (def is null)
                continue;
            var draw = UpgradeSystem.GetEffectivePowerDraw(def, cell);
            if (draw > 0)
                load += draw;
        }

        if (world.ActiveMtfDeployments.Count > 0)
            load += MtfRecallSurgeDraw;

        return load;
    }

    /// <summary>
    /// Current generation plus the rated output of every finished nuclear plant that is not
    /// generating now, plus for each powered geothermal plant below full efficiency the missing
    /// share of its rated output.
    /// </summary>
    public static int ComputeProjectedGeneration(GameWorld world)
    {
        var gen = world.PowerGenerated;

        foreach (var cell in world.GetAllRooms())
        {
            if (cell.DefinitionId != "room.power.nuclear" || cell.IsUnderConstruction)
                continue;
            if (NuclearMaintenanceSystem.IsGenerating(world, cell))
                continue;
            var def = world.RoomRegistry.GetRoom(cell.DefinitionId);
            if (def is not null)
                gen += PowerSystem.GetRatedGeneration(def, cell);
        }

        foreach (var (cellId, efficiency) in world.PowerNetwork.GeothermalEfficiency)
        {
            if (efficiency >= 1f)
                continue;
            var cell = world.FindStructure(cellId);
            if (cell is null || !cell.Powered)
                continue;
            var def = world.RoomRegistry.GetRoom(cell.DefinitionId);
            if (def is null)
                continue;
            var rated = PowerSystem.GetRatedGeneration(def, cell);
            // Rated 100 at efficiency 0.65 adds 35 back.
            gen += (int)Math.Round(rated * (1f - efficiency));
        }

        return gen;
    }
}
