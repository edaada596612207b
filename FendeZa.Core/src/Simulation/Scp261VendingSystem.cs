/*
 * Simulates the SCP-261 vending machine. TryVend charges the balance for a coin, rolls a product
 * tier and stores it as the single pending product. TryReviewProduct must then apply that product
 * and clear it before the next vend. Update resets the daily use counter and breaches the room if
 * a product stays unreviewed too long. All of this state sits in world.Scp261.
 */
namespace FendeZa.Core.Simulation;

using FendeZa.Core.Build;
using FendeZa.Core.Events;
using FendeZa.Core.Research;

public static class Scp261VendingSystem
{
    private const string Scp261Id = "scp-261";
    private const int MaxUsesPerDay = 10;
    private const long MinutesPerDay = 1440;

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        if (!Is261Contained(world))
        {
            return;
        }

        // The day index is GameMinute / 1440, so minute 2900 is day 2. TryVend repeats this reset,
        // so whichever runs first on a new day starts the count at zero.
        var day = (int)(world.GameMinute / MinutesPerDay);
        if (world.Scp261.LastUseDay != day)
        {
            world.Scp261.UsesToday = 0;
            world.Scp261.LastUseDay = day;
        }

        var pending = world.Scp261.PendingProduct;
        // 2880 minutes is two days after VendedMinute. The accident clears the pending product, so
        // each unreviewed product triggers it only once.
        if (pending is { Reviewed: false } && world.GameMinute - pending.VendedMinute > 2880)
        {
            TriggerUnreviewedAccident(world);
        }
    }

    /// <summary>
    /// Needs at least one finished, Secure room assigned to SCP-261. While this is false, both
    /// Update and TryVend do nothing, which also pauses the unreviewed-product timer.
    /// </summary>
    public static bool Is261Contained(GameWorld world) =>
        world.GetAllRooms().Any(r =>
            r.AssignedScpId == Scp261Id &&
            r.ContainmentStatus == ContainmentStatus.Secure &&
            !r.IsUnderConstruction);

    public static bool IsDangerousTableUnlocked(GameWorld world) =>
        world.Scp261.DangerousTableUnlocked ||
        world.UnlockedTechs.Contains(ResearchNodeIds.Procedure(Scp261Id));

    public static bool TryVend(GameWorld world, int coinYen, Random rng)
    {
        if (!Is261Contained(world))
        {
            return false;
        }

        if (world.Scp261.PendingProduct is { Reviewed: false })
        {
            return false;
        }

        var day = (int)(world.GameMinute / MinutesPerDay);
        if (world.Scp261.LastUseDay != day)
        {
            world.Scp261.UsesToday = 0;
            world.Scp261.LastUseDay = day;
        }

        if (world.Scp261.UsesToday >= MaxUsesPerDay)
        {
            return false;
        }

        // Each accepted coin costs eight times its face value. Any other amount maps to zero and
        // is rejected below.
        var cost = coinYen switch
        {
            100 => 800m,
            300 => 2400m,
            500 => 4000m,
            _ => 0m,
        };

        if (cost <= 0 || world.Balance < cost)
        {
            return false;
        }

        world.Balance -= cost;
        world.Scp261.UsesToday++;

        // A streak of three or more makes rolls unstable. Alternating 500 and 100 coins from zero
        // never takes the streak past one.
        if (coinYen >= 500)
        {
            world.Scp261.UnstableStreak++;
        }
        else if (world.Scp261.UnstableStreak > 0)
        {
            world.Scp261.UnstableStreak--;
        }

        // UsesToday has already been incremented, so the eighth vend of a day rolls as unstable.
        var tier = RollProductTier(world, rng);
        world.Scp261.PendingProduct = new Scp261PendingProduct
        {
            Tier = tier,
            VendedMinute = world.GameMinute,
            CoinAmount = coinYen,
            Reviewed = false,
        };

        world.AddEvent("261 出货", $"SCP-261 产出 {GetTierLabel(tier)}，须 H&S 审查后分配。", GameEventSeverity.Info);
        return true;
    }

    public static bool TryReviewProduct(GameWorld world)
    {
        var pending = world.Scp261.PendingProduct;
        if (pending is null || pending.Reviewed)
        {
            return false;
        }

        pending.Reviewed = true;
        ApplyProductEffect(world, pending.Tier);
        world.Scp261.PendingProduct = null;
        world.AddEvent("261 审查", $"产物 {GetTierLabel(pending.Tier)} 已通过 H&S 审查。", GameEventSeverity.Info);
        return true;
    }

    public static void UnlockDangerousTable(GameWorld world) =>
        world.Scp261.DangerousTableUnlocked = true;

    public static string GetStatusLabel(GameWorld world)
    {
        var pending = world.Scp261.PendingProduct;
        if (pending is { Reviewed: false })
        {
            return $"待审查 · {GetTierLabel(pending.Tier)}";
        }

        return $"今日 {world.Scp261.UsesToday}/{MaxUsesPerDay} 次"
            + (world.Scp261.UnstableStreak >= 3 ? " · 不稳定" : "");
    }

    private static Scp261ProductTier RollProductTier(GameWorld world, Random rng)
    {
        // Stable rolls give a safe snack below 0.45, a research sample up to 0.75, and otherwise
        // fall to the last line. Unstable rolls give dangerous below 0.35 when the table is
        // unlocked, an audit trigger below 0.5, and a research sample up to 0.75. An unstable roll
        // never gives a safe snack.
        var unstable = world.Scp261.UnstableStreak >= 3 || world.Scp261.UsesToday >= 8;
        var dangerousUnlocked = IsDangerousTableUnlocked(world);
        var roll = rng.NextDouble();

        if (unstable && dangerousUnlocked && roll < 0.35)
        {
            return Scp261ProductTier.Dangerous;
        }

        if (unstable && roll < 0.5)
        {
            return Scp261ProductTier.AuditTrigger;
        }

        if (roll < 0.45)
        {
            return Scp261ProductTier.SafeSnack;
        }

        if (roll < 0.75)
        {
            return Scp261ProductTier.ResearchSample;
        }

        return dangerousUnlocked ? Scp261ProductTier.Dangerous : Scp261ProductTier.AuditTrigger;
    }

    private static void ApplyProductEffect(GameWorld world, Scp261ProductTier tier)
    {
        switch (tier)
        {
            case Scp261ProductTier.SafeSnack:
                world.FoodRations += 5;
                break;
            case Scp261ProductTier.ResearchSample:
                world.ResearchPoints += 40;
                world.Logistics.MedicalSupplies += 2;
                break;
            case Scp261ProductTier.Dangerous:
                EthicsSystem.OpenResearchOversight(world, "scp-261", "SCP-261 危险产物");
                AuditSystem.AdjustRating(world, -4, "SCP-261 危险产物");
                break;
            case Scp261ProductTier.AuditTrigger:
                AuditSystem.AdjustRating(world, -6, "SCP-261 异常产物审计");
                break;
        }
    }

    private static void TriggerUnreviewedAccident(GameWorld world)
    {
        // Takes the first room assigned to SCP-261, whatever its status, and clears the pending
        // product before routing the breach.
        var room = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == Scp261Id);
        if (room is null)
        {
            return;
        }

        world.Scp261.PendingProduct = null;
        ScpBreachRouter.TriggerBreach(world, room, Scp261Id, "SCP-261 未审查产物失控溢出收容区。");
        Cassie.CassieAlertHelper.Broadcast(
            world,
            "VND-261-01",
            Cassie.CassiePriority.Critical,
            "SCP-261 unreviewed product breach. Contain vending output.",
            "vnd:261:01",
            480);
    }

    /// <summary>
    /// Drops any pending product and the streak, but keeps the daily use count.
    /// </summary>
    public static void OnObjectRecovery(GameWorld world)
    {
        world.Scp261.PendingProduct = null;
        world.Scp261.UnstableStreak = 0;
    }

    public static string GetTierLabel(Scp261ProductTier tier) => tier switch
    {
        Scp261ProductTier.SafeSnack => "安全零食",
        Scp261ProductTier.ResearchSample => "科研样本",
        Scp261ProductTier.Dangerous => "危险产物",
        Scp261ProductTier.AuditTrigger => "审计异常物",
        _ => tier.ToString(),
    };
}
