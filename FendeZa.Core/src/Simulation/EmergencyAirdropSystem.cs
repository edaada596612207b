/*
 * Controls a one-off emergency resupply. A request is allowed only when the audit rating is below
 * 80, the 30-day cooldown has passed, and any stock or unrest level is at its crisis threshold.
 * GetUnavailableReason checks the same conditions in the same order and reports the first that
 * fails. TryRequest rechecks these and may lose the drop to a convoy ambush. Otherwise it stamps
 * the cooldown, charges audit rating, adds capped stock, and posts an event, a mail and a
 * rate-limited CASSIE notice.
 */
using FendeZa.Core;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

/// <summary>订阅.md：紧急空投（游戏机制说明.md 第 7.12 节）。</summary>
public static class EmergencyAirdropSystem
{
    /// <summary>
    /// 43200 minutes; a negative LastAirdropMinute means no airdrop yet, so no cooldown applies.
    /// </summary>
    private const long CooldownMinutes = 30 * 24 * 60;
    private const int AuditCost = 8;
    /// <summary>
    /// A rating at or above this refuses the request.
    /// </summary>
    private const int AuditRejectThreshold = 80;
    private const int WaterCrit = 10;
    private const int FoodCrit = 15;
    private const int MedicalCrit = 12;
    private const float UnrestThreshold = 70f;

    public static bool CanRequest(GameWorld world)
    {
        if (world.SiteAuditRating >= AuditRejectThreshold)
        {
            return false;
        }

        if (world.Logistics.LastAirdropMinute >= 0
            && world.GameMinute - world.Logistics.LastAirdropMinute < CooldownMinutes)
        {
            return false;
        }

        return IsCrisis(world);
    }

    public static string GetUnavailableReason(GameWorld world)
    {
        if (world.SiteAuditRating >= AuditRejectThreshold)
        {
            return "审计信用过高，无需紧急空投。";
        }

        if (world.Logistics.LastAirdropMinute >= 0
            && world.GameMinute - world.Logistics.LastAirdropMinute < CooldownMinutes)
        {
            // Integer division rounds down: 2000 minutes left reports 1 day.
            var left = (CooldownMinutes - (world.GameMinute - world.Logistics.LastAirdropMinute)) / 1440;
            return $"空投冷却中（剩余约 {left} 游戏日）。";
        }

        if (!IsCrisis(world))
        {
            return "当前未达危机阈值。";
        }

        return "";
    }

    public static bool TryRequest(GameWorld world)
    {
        if (!CanRequest(world))
        {
            return false;
        }

        var convoyAmbush = RandomCrises.ConvoyAmbushCrisisSystem.IsActive(world);
        if (convoyAmbush)
        {
            // 护送遭伏击期间 20% 概率空投在途中被截获
            if (Random.Shared.NextDouble() > 0.8)
            {
                return false;
            }
        }

        // The cooldown is stamped before stock is added, so even a drop fully clipped by the cap
        // starts the 30 days.
        world.Logistics.LastAirdropMinute = world.GameMinute;
        AuditSystem.AdjustRating(world, -AuditCost, "紧急空投");
        var cap = LogisticsSystem.GetStockCap(world);
        // Each stock is capped: with cap 100 and water at 85, water becomes 100, not 115.
        world.CleanWater = Math.Min(cap, world.CleanWater + 30);
        world.FoodRations = Math.Min(cap, world.FoodRations + 50);
        world.Logistics.MedicalSupplies = Math.Min(cap, world.Logistics.MedicalSupplies + 35);
        world.AddEvent(
            "紧急空投",
            "已向 O5 申请一次性补给空投：净水 +30、口粮 +50、医疗耗材 +35。消耗审计信用。",
            GameEventSeverity.Info);
        // The id includes GameMinute, so two drops never share one, given the 30-day cooldown.
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.o5.airdrop.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "紧急补给空投批准",
            Body = "O5 议会已批准本次一次性空投。请确保接收区安保，并注意此次申请已记入审计档案。",
            GameMinute = world.GameMinute
        });
        // The announcement is skipped when another went out under "log:air" within the last 720
        // minutes; the drop itself still succeeds.
        if (!world.Cassie.IsOnResponseCooldown("log:air", world.GameMinute, 720))
        {
            world.Cassie.MarkResponseCooldown("log:air", world.GameMinute);
            world.Cassie.Enqueue(new CassieAnnouncement
            {
                Code = "LOG-AIR-01",
                Headline = "通知。",
                Message = "O5 紧急空投已抵达。物资已入库。",
                Priority = CassiePriority.Attention,
                GameMinute = world.GameMinute,
                HoldSeconds = 5f
            }, "log:air", 720);
        }
        return true;
    }

    /// <summary>
    /// Any single condition is enough.
    /// </summary>
    private static bool IsCrisis(GameWorld world) =>
        world.CleanWater <= WaterCrit
        || world.FoodRations <= FoodCrit
        || world.Logistics.MedicalSupplies <= MedicalCrit
        || world.Logistics.DClassUnrestPressure >= UnrestThreshold;
}
