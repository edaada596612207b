/*
 * Keeps one unrest pressure value, from 0 to 100, for the D-class staff as a whole, and moves it
 * by the elapsed game minutes on each Update call. Pressure rises while any D-class is on the
 * roster, faster during a water crisis, with loose anomalies or with a lone laborer, and decays
 * otherwise; reaching 70 raises a throttled warning with an audit loss.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>
/// D 级人员动荡压力：在岗 D 级人员整体的不满度。
/// 独立于 <see cref="UnrestSystem"/>（D 级舱起义）；压力过高时发出预警并扣减审计分（设计书 15.1）。
/// </summary>
public static class DClassUnrestSystem
{
    /// <summary>每游戏分钟的压力积累量。</summary>
    private const float PressureGainPerMinute = 0.008f;

    /// <summary>无水荒、无脱逃收容物时的每游戏分钟消散量。</summary>
    private const float PressureDecayPerMinute = 0.012f;

    /// <summary>高压阈值：跨越时触发预警。</summary>
    private const float HighPressureThreshold = 70f;

    /// <summary>高压预警的最小间隔（游戏日）。</summary>
    private const int HighAlertCooldownDays = 7;

    /// <summary>每个有效游戏分钟结算一次 D 级人员动荡压力。</summary>
    public static void Update(GameWorld world, int deltaMinutes)
    {
        // 在岗 D 级人员数量。
        var staffCount = world.Personnel.Where(p => p.Type == PersonnelType.DClass).ToList().Count;
        // 泄漏实体数
        var leakedCount = world.ScpEntities.Count(e => e.IsLoose);
        // Without any D-class only decay applies.
        if (staffCount == 0)
        {
            // 单位内无 D 级人员 → 自然消散
            DecayPressure(world, deltaMinutes);
            return;
        }

        // Base gain is 0.008 per minute: 60 minutes with a water crisis and 2 loose anomalies
        // gives 0.48 × 2.5 × 1.5 = 1.8.
        var pressure = PressureGainPerMinute * deltaMinutes;
        if (world.Logistics.WaterCrisisActive)
        {
            pressure *= 2.5f;
        }
        // 每个脱逃的收容物使压力积累加快 25%。
        if (leakedCount > 0)
        {
            pressure *= 1f + leakedCount * 0.25f;
        }
        // A lone D-class under labor builds pressure 1.8 times faster.
        if (staffCount == 1 && world.DClassLaborEnabled)
        {
            pressure *= 1.8f;
        }
        world.Logistics.DClassUnrestPressure = Math.Min(100f, world.Logistics.DClassUnrestPressure + pressure);

        // Decay follows gain in the same call, so in calm conditions the net change is 0.008 −
        // 0.012 = −0.004 per minute, while a lone laborer's 0.0144 still nets +0.0024.
        if (!world.Logistics.WaterCrisisActive && leakedCount == 0)
        {
            DecayPressure(world, deltaMinutes);
        }

        TryHighPressureAlert(world);
    }

    private static void DecayPressure(GameWorld world, int deltaMinutes)
    {
        world.Logistics.DClassUnrestPressure = Math.Max(
            0f,
            world.Logistics.DClassUnrestPressure - PressureDecayPerMinute * deltaMinutes);
    }

    private static void TryHighPressureAlert(GameWorld world)
    {
        if (world.Logistics.DClassUnrestPressure < HighPressureThreshold)
        {
            return;
        }

        var day = world.GameDay;
        // At most one warning per 7 game days while pressure stays at or above 70.
        if (day - world.Logistics.DClassUnrestHighAlertDay < HighAlertCooldownDays)
        {
            return;
        }

        world.Logistics.DClassUnrestHighAlertDay = day;
        world.AddEvent(
            "D级骚动预警",
            "D 级人员动荡压力过高，劳务区纪律濒临失控。",
            GameEventSeverity.Warning,
            GameEventCategory.Unknown);
        AuditSystem.AdjustRating(world, -3, "D级骚动预警");
    }
}
