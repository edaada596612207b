/*
 * Runs a single pending SCP-294 drink order through placement, optional sign-off and delayed
 * execution. TryPlaceOrder stores the order in world.Logistics.Scp294PendingOrder with a due
 * minute and pre-filled approval flags. The approve methods flip those flags. Update resolves the
 * order once it is due: it either executes the recipe's effect or penalises the site for an
 * unapproved recipe. In both cases it clears the slot. GetRequiredApproval is the one mapping from
 * recipe to approval kind, and placement, status text and the execution check all read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendeZa.Core.Build;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>SCP-294 点单：配方种类与审批门槛。</summary>
public static class Scp294OrderSystem
{
    private const string Scp294Id = "scp-294";
    private const long ApprovalWindowMinutes = 1440;

    public static void Update(GameWorld world, int deltaMinutes)
    {
        var order = world.Logistics.Scp294PendingOrder;
        if (order == null) return;
        // The order waits untouched until its due minute, so approvals can still arrive during the
        // window.
        if (world.GameMinute < order.ExecuteAfterMinute) return;

        // A failed check discards the order instead of retrying, so the player must place a new
        // one.
        if (!IsRecipeApproved(world, order.Recipe, order))
        {
            EthicsSystem.OpenResearchOversight(world, Scp294Id, "SCP-294 未审批危险配方");
            AuditSystem.AdjustRating(world, -6, "SCP-294 未审批危险配方");
            world.Logistics.Scp294PendingOrder = null;
            return;
        }

        ExecuteOrder(world, order.Recipe);
        world.Logistics.Scp294PendingOrder = null;
    }

    public static bool TryPlaceOrder(GameWorld world, Scp294RecipeId recipe)
    {
        // Orders are only accepted while a room holding SCP-294 is Secure and finished building.
        if (!Is294Contained(world)) return false;
        var approval = GetRequiredApproval(recipe);
        // This assignment replaces whatever order was pending, so only one order exists at a time.
        world.Logistics.Scp294PendingOrder = new Scp294PendingOrder
        {
            Recipe = recipe,
            OrderedMinute = world.GameMinute,
            ExecuteAfterMinute = world.GameMinute + (approval == Scp294ApprovalKind.Auto ? 60 : ApprovalWindowMinutes),
            ResearchApproved = approval != Scp294ApprovalKind.Research && approval != Scp294ApprovalKind.Dual,
            EthicsApproved = approval != Scp294ApprovalKind.Dual
        };
        world.AddEvent("SCP-294 订单", $"已登记 SCP-294 配方订单：{GetRecipeLabel(recipe)}。");
        return true;
    }

    public static bool TryApproveResearch(GameWorld world)
    {
        var order = world.Logistics.Scp294PendingOrder;
        if (order == null) return false;
        // The flag is set whatever the recipe, and it only matters for Research and Dual kinds.
        order.ResearchApproved = true;
        world.AddEvent("294 审批", "科研主管已批准 SCP-294 危险配方订单。");
        return true;
    }

    public static bool TryApproveEthics(GameWorld world)
    {
        var order = world.Logistics.Scp294PendingOrder;
        if (order == null) return false;
        order.EthicsApproved = true;
        world.AddEvent("294 审批", "伦理委员会已批准 SCP-294 危险配方订单。");
        return true;
    }

    /// <summary>
    /// A match needs Secure status and no construction in progress, and any one such room is
    /// enough.
    /// </summary>
    public static bool Is294Contained(GameWorld world) =>
        world.GetAllRooms().Any(r => r.AssignedScpId == Scp294Id &&
                                     r.ContainmentStatus == ContainmentStatus.Secure &&
                                     !r.IsUnderConstruction);

    /// <summary>
    /// Unlisted enum values fall back to the enum name.
    /// </summary>
    public static string GetRecipeLabel(Scp294RecipeId recipe) => recipe switch
    {
        Scp294RecipeId.Water => "普通水",
        Scp294RecipeId.Coffee => "咖啡",
        Scp294RecipeId.Acid => "强酸",
        Scp294RecipeId.Antimatter => "反物质（概念）",
        Scp294RecipeId.Memetic => "模因液体",
        _ => recipe.ToString()
    };

    public static string GetOrderStatusLabel(GameWorld world)
    {
        var order = world.Logistics.Scp294PendingOrder;
        if (order == null) return "无待处理订单";
        // Integer division rounds down, so 1439 minutes left shows as 23h. Math.Max shows 0h once
        // the due minute has passed but Update has not yet run.
        long hoursLeft = Math.Max(0, (order.ExecuteAfterMinute - world.GameMinute) / 60);
        var parts = new List<string> { GetRecipeLabel(order.Recipe), $"约 {hoursLeft}h" };
        // Only Research and Dual kinds show pending signatures. Memetic's staff requirement is not
        // shown here.
        if (GetRequiredApproval(order.Recipe) == Scp294ApprovalKind.Research && !order.ResearchApproved)
            parts.Add("科研待签");
        if (GetRequiredApproval(order.Recipe) == Scp294ApprovalKind.Dual)
        {
            if (!order.ResearchApproved) parts.Add("科研待签");
            if (!order.EthicsApproved) parts.Add("伦理待签");
        }
        return string.Join(" · ", parts);
    }

    private static void ExecuteOrder(GameWorld world, Scp294RecipeId recipe)
    {
        // Unlike Is294Contained, this lookup ignores containment status, so a room left under
        // construction still receives the effect.
        var room = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == Scp294Id);
        if (room == null) return;

        switch (recipe)
        {
            case Scp294RecipeId.Water:
                // Water is capped at the logistics stock cap. With a cap of 100 and 98 in stock,
                // the result is 100, not 103.
                world.CleanWater = Math.Min(LogisticsSystem.GetStockCap(world), world.CleanWater + 5);
                world.AddEvent("SCP-294 产出", "294 产出清洁水 +5。");
                break;
            case Scp294RecipeId.Coffee:
                SiteMoraleSystem.Adjust(world, 2f, "294 咖啡订单");
                world.AddEvent("SCP-294 产出", "294 咖啡订单完成，站点士气小幅提升。");
                break;
            case Scp294RecipeId.Acid:
                ApplyAcidIncident(world, room);
                break;
            case Scp294RecipeId.Antimatter:
                ScpBreachRouter.TriggerBreach(world, room, Scp294Id, "SCP-294 反物质概念液体溢出收容区。");
                AuditSystem.AdjustRating(world, -8, "SCP-294 反物质配方事故");
                break;
            case Scp294RecipeId.Memetic:
                ApplyMemeticLiquid(world, room);
                break;
        }
    }

    private static void ApplyAcidIncident(GameWorld world, PlacedStructure room)
    {
        // The first non-evacuated D-class is hurt. If there is none, the first non-evacuated
        // person of any type is hurt instead.
        var target = world.Personnel.FirstOrDefault(p => !p.Evacuated && p.Type == PersonnelType.DClass)
                     ?? world.Personnel.FirstOrDefault(p => !p.Evacuated);
        if (target != null)
        {
            // Health is clamped at zero, so a person at 20 drops to 0 rather than -10.
            target.Health = Math.Max(0f, target.Health - 30f);
            target.Injury = InjuryLevel.Serious;
            target.State = FendeZa.Core.Personnel.PersonnelState.Medical;
        }

        // The room loses power even when nobody was available to injure.
        room.Powered = false;
        world.AddEvent("294 强酸事故", "SCP-294 强酸配方造成单元 debuff 与人员受伤。", GameEventSeverity.Warning);
        AuditSystem.AdjustRating(world, -3, "SCP-294 强酸配方事故");
    }

    private static void ApplyMemeticLiquid(GameWorld world, PlacedStructure room)
    {
        // The ethics case and rating penalty only apply when no one on site has memetic training,
        // but the mental hit below happens either way.
        if (!HasMemeticTrainedStaff(world))
        {
            EthicsSystem.OpenMemeticComplianceCase(world, "SCP-294");
            AuditSystem.AdjustRating(world, -5, "SCP-294 模因液体未培训取用");
        }

        var floor = world.GetStructureFloor(room.InstanceId);
        // Everyone still on site on the SCP-294 room's floor loses 10 mental state, with a floor
        // of zero.
        foreach (var person in world.Personnel.Where(p => !p.Evacuated && p.Floor == floor))
            person.MentalState = Math.Max(0f, person.MentalState - 10f);

        world.AddEvent("294 模因液体", "SCP-294 模因液体订单完成，同层人员 mental 下降。", GameEventSeverity.Warning);
    }

    /// <summary>
    /// The memetic requirement is checked at execution time, not when the order is placed, so
    /// training gained or lost during the wait counts.
    /// </summary>
    private static bool IsRecipeApproved(GameWorld world, Scp294RecipeId recipe, Scp294PendingOrder order)
    {
        return GetRequiredApproval(recipe) switch
        {
            Scp294ApprovalKind.Auto => true,
            Scp294ApprovalKind.Research => order.ResearchApproved,
            Scp294ApprovalKind.Dual => order.ResearchApproved && order.EthicsApproved,
            Scp294ApprovalKind.MemeticTraining => HasMemeticTrainedStaff(world),
            _ => false
        };
    }

    /// <summary>
    /// Unknown recipes default to Auto, which gives them the 60-minute wait and no sign-off.
    /// </summary>
    private static Scp294ApprovalKind GetRequiredApproval(Scp294RecipeId recipe) => recipe switch
    {
        Scp294RecipeId.Water or Scp294RecipeId.Coffee => Scp294ApprovalKind.Auto,
        Scp294RecipeId.Acid => Scp294ApprovalKind.Research,
        Scp294RecipeId.Antimatter => Scp294ApprovalKind.Dual,
        Scp294RecipeId.Memetic => Scp294ApprovalKind.MemeticTraining,
        _ => Scp294ApprovalKind.Auto
    };

    private static bool HasMemeticTrainedStaff(GameWorld world) =>
        world.Personnel.Any(p => !p.Evacuated && (int)p.MemeticResistanceTier >= 1);

    private enum Scp294ApprovalKind
    {
        Auto,
        Research,
        Dual,
        MemeticTraining
    }
}
