/*
 * Records a consumption sample on each update and compares the site's actual draw with an expected
 * figure rebuilt from powered rooms. A lasting overrun raises a warning event and a CASSIE
 * announcement. Update adds to the capped ConsumptionHistory, then tracks an overrun streak in
 * PowerNetworkState.AnomalyStreakStartMinute, where 0 means no streak. TryAlert runs once the
 * streak reaches 120 minutes and is rate-limited through LastAnomalyAlertMinute, while
 * BuildAnomalyMessage picks the wording from site state.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

/// <summary>耗电曲线基线与 SCP-457 / 反叛类异常告警。</summary>
public static class PowerAnomalyDetectionSystem
{
    /// <summary>
    /// Actual must exceed expected by more than 12%: with expected 1000, only draw above 1120
    /// counts as an overrun.
    /// </summary>
    private const float AnomalyRatioThreshold = 1.12f;
    private const int AnomalyStreakMinutes = 120;
    private const int AlertCooldownDays = 3;

    public static void Update(GameWorld world, int deltaMinutes)
    {
        var network = world.PowerNetwork;
        var expected = ComputeExpectedConsumption(world);
        var actual = world.PowerConsumed;

        network.ConsumptionHistory.Add(new PowerConsumptionSample
        {
            GameMinute = world.GameMinute,
            Actual = actual,
            Expected = expected,
        });
        // The oldest samples are dropped first, so the history never holds more than
        // ConsumptionHistoryMax entries.
        while (network.ConsumptionHistory.Count > PowerNetworkState.ConsumptionHistoryMax)
        {
            network.ConsumptionHistory.RemoveAt(0);
        }

        // The sample is still recorded, but with no expected load the ratio test is skipped and
        // any open streak is left untouched.
        if (expected <= 0)
        {
            return;
        }

        if (actual > expected * AnomalyRatioThreshold)
        {
            // A start minute of 0 marks no streak, so the first over-threshold update only opens
            // one.
            if (network.AnomalyStreakStartMinute <= 0)
            {
                network.AnomalyStreakStartMinute = world.GameMinute;
            }
            else if (world.GameMinute - network.AnomalyStreakStartMinute >= AnomalyStreakMinutes)
            {
                // If TryAlert returns early on cooldown, it leaves the streak open, so the alert
                // is retried on every later update while the overrun lasts.
                TryAlert(world, actual, expected);
            }
        }
        else
        {
            // Any update at or under the threshold breaks the streak, so the 120 minutes must be
            // continuous.
            network.AnomalyStreakStartMinute = 0;
        }
    }

    /// <summary>
    /// Sums the positive effective draw of powered, finished rooms; negative draws (generators) add
    /// nothing. Power-bus rooms are skipped in the loop because their load is added once, as a
    /// total from VerticalConnectorSystem.
    /// </summary>
    public static int ComputeExpectedConsumption(GameWorld world)
    {
        var total = 0;
        foreach (var room in world.GetAllRooms())
        {
            if (!room.Powered || room.IsUnderConstruction)
            {
                continue;
            }

            var def = world.RoomRegistry.GetRoom(room.DefinitionId);
            if (def is null || VerticalConnectorSystem.IsPowerBus(def))
            {
                continue;
            }

            var draw = UpgradeSystem.GetEffectivePowerDraw(def, room);
            if (draw > 0)
            {
                total += draw;
            }
        }

        total += VerticalConnectorSystem.GetTotalPowerBusConsumption(world);
        return total;
    }

    /// <summary>
    /// True while a streak has lasted at least 120 minutes; it falls back to false as soon as
    /// TryAlert resets the streak.
    /// </summary>
    public static bool IsAnomalyActive(GameWorld world) =>
        world.PowerNetwork.AnomalyStreakStartMinute > 0
        && world.GameMinute - world.PowerNetwork.AnomalyStreakStartMinute >= AnomalyStreakMinutes;

    private static void TryAlert(GameWorld world, int actual, int expected)
    {
        var network = world.PowerNetwork;
        // 3 days of 1440 minutes gives a 4320-minute cooldown, used both for the event check and
        // for the CASSIE key.
        var cooldown = AlertCooldownDays * PowerNetworkState.MinutesPerGameDay;
        if (network.LastAnomalyAlertMinute > 0
            && world.GameMinute - network.LastAnomalyAlertMinute < cooldown)
        {
            return;
        }

        network.LastAnomalyAlertMinute = world.GameMinute;
        // Resetting the streak here means the next alert needs a fresh, unbroken 120-minute
        // overrun.
        network.AnomalyStreakStartMinute = 0;

        var message = BuildAnomalyMessage(world, actual, expected);
        world.AddEvent(
            "异常耗电侦测",
            message,
            GameEventSeverity.Warning,
            GameEventCategory.Unknown);

        if (world.Cassie.IsOnResponseCooldown("pwr:anom", world.GameMinute, cooldown))
        {
            return;
        }

        world.Cassie.MarkResponseCooldown("pwr:anom", world.GameMinute);
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = "PWR-ANOM-01",
            Headline = "警告。",
            Message = message,
            Priority = CassiePriority.Warning,
            GameMinute = world.GameMinute,
            HoldSeconds = 6f,
            AutonomousAction = "异常耗电侦测",
        }, "pwr:anom", cooldown);
    }

    private static string BuildAnomalyMessage(GameWorld world, int actual, int expected)
    {
        var delta = actual - expected;
        // The SCP-457 wording wins over the threat-level wording when both apply. It needs a
        // non-breached SCP-457 room and generation below consumption at call time.
        var hasScp457 = HasScp457Contained(world);
        if (hasScp457 && world.PowerGenerated < world.PowerConsumed)
        {
            return $"全站耗电异常偏高（+{delta}），疑似 SCP-457 温控失控或通风过载，请排查 HCZ 电力。";
        }

        if (world.SiteThreatLevel >= 6 || world.ChaosInsurgencyModActive)
        {
            return $"全站耗电曲线异常（实际 {actual} / 预期 {expected}），疑似内部渗透或隐蔽负载，建议安保排查。";
        }

        return $"全站耗电曲线异常（+{delta}），未发现对应新增设施，建议工程与安保联合排查。";
    }

    private static bool HasScp457Contained(GameWorld world) =>
        world.GetAllRooms().Any(r => r.AssignedScpId == "scp-457"
                                     && r.ContainmentStatus != ContainmentStatus.Breach);
}

public sealed class PowerConsumptionSample
{
    public long GameMinute { get; set; }

    public int Actual { get; set; }

    public int Expected { get; set; }
}
