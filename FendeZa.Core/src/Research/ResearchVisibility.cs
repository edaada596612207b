/*
 * Decides which tech-tree nodes a player can see and start, and how fast research runs. IsVisible
 * is the central gate. An unlocked node is always visible. A locked node must pass three checks in
 * turn: a powered research center must exist, each node-specific gate (mostly handled by other
 * systems) must pass, and all of its prerequisites must be unlocked. CanStart and GetVisibleNodes
 * build on IsVisible. The multiplier methods turn the first powered research center's bonus into a
 * research speed, then scale it by many site-wide factors. The class keeps no state of its own and
 * reads everything from the GameWorld passed in.
 */
using System.Collections.Generic;
using System.Linq;
using FendeZa.Core.BrokenGod;
using FendeZa.Core.RandomCrises;
using FendeZa.Core.Simulation;
using FendeZa.Core.Warhead;

namespace FendeZa.Core.Research;

public static class ResearchVisibility
{
    public static bool IsUnlocked(GameWorld world, TechDefinition node) =>
        world.UnlockedTechs.Contains(node.Id);

    /// <summary>
    /// A node with no prerequisites passes, since All over an empty sequence is true.
    /// </summary>
    public static bool ArePrerequisitesMet(GameWorld world, TechDefinition node) =>
        node.GetPrerequisiteIds().All(world.UnlockedTechs.Contains);

    /// <summary>Visible in tech tree (may still be locked/gated).</summary>
    public static bool IsVisible(GameWorld world, TechDefinition node)
    {
        // This check runs first, so completed research stays visible even if power or a later gate
        // is lost.
        if (IsUnlocked(world, node))
            return true;

        // Without any powered research center, no locked node is shown, whatever its other gates
        // say.
        if (!HasPoweredResearchCenter(world))
            return false;

        if (BuiltinSeniorResearchNodes.IsSeniorGated(node.Id) &&
            !ScientistPromotionSystem.HasSeniorScientist(world))
            return false;

        if (string.Equals(node.Category, "核弹", System.StringComparison.Ordinal) &&
            !WarheadSelector.HasPoweredInstitute(world))
            return false;

        // An SCP project stays hidden until that SCP has been reported; if the id cannot be
        // parsed, this gate is skipped and the node falls through to later checks.
        if (ResearchNodeIds.IsScpProject(node.Id))
        {
            if (ResearchNodeIds.TryParseScpId(node.Id, out var scpId) &&
                !ScpReportSystem.IsReported(world, scpId))
                return false;
        }

        // A procedure node needs the materials node for the same SCP id to be unlocked first.
        if (ResearchNodeIds.IsScpProcedure(node.Id) &&
            ResearchNodeIds.TryParseScpId(node.Id, out var matId) &&
            !world.UnlockedTechs.Contains(ResearchNodeIds.Materials(matId)))
            return false;

        // Reverse engineering needs two things: a recovered breach sample of that SCP, and its
        // procedure node already unlocked.
        if (ResearchNodeIds.IsScpReverse(node.Id) &&
            ResearchNodeIds.TryParseScpId(node.Id, out var revId))
        {
            if (!world.RecoveredBreachSamples.Contains(revId))
                return false;
            if (!world.UnlockedTechs.Contains(ResearchNodeIds.Procedure(revId)))
                return false;
        }

        if (JointResearchSystem.IsJointNode(node.Id) &&
            !JointResearchSystem.IsJointVisible(world, node))
            return false;

        if (node.Id == "tech.research.lab3" && !LabSlotSystem.MeetsLab3AuditGate(world))
            return false;

        if (node.Id == "tech.failed.sample.protocol" &&
            !FailedSampleLibrarySystem.IsArchiveProtocolVisible(world))
            return false;

        if (node.Id == "tech.senior.mechanical" &&
            !CogResearchBiasSystem.IsMechanicalNodeVisible(world, node))
            return false;

        // Either of the two listed techs is enough to open this node.
        if (node.Id == "tech.applied.reality.anchor" &&
            !world.UnlockedTechs.Contains("tech.senior.counter") &&
            !world.UnlockedTechs.Contains("tech.memetic.firewall"))
            return false;

        // Prerequisites are checked last, only after every gate above has passed.
        return ArePrerequisitesMet(world, node);
    }

    /// <summary>
    /// Being visible is not enough to start research. Already unlocked nodes are excluded, and
    /// ethics approval is checked last.
    /// </summary>
    public static bool CanStart(GameWorld world, TechDefinition node) =>
        IsVisible(world, node) && !IsUnlocked(world, node) &&
        EthicsSystem.IsResearchApproved(world, node.Id);

    public static bool HasPoweredResearchCenter(GameWorld world)
        => CountPrimaryCenters(world) > 0;

    public static int CountPrimaryCenters(GameWorld world) =>
        world.GetAllRooms().Count(r =>
            r.Powered && r.DefinitionId == "room.research.center");

    public static int CountLabs(GameWorld world) =>
        world.GetAllRooms().Count(r => r.Powered && r.DefinitionId == "room.research.lab");

    public static int GetMaxConcurrentResearch(GameWorld world) =>
        LabSlotSystem.GetMaxConcurrentResearch(world);

    public static int GetActiveResearchCount(GameWorld world) =>
        world.ActiveResearchProgress.Count;

    /// <summary>
    /// Zero slots blocks research outright. With 2 slots and 2 active projects, the result is
    /// false.
    /// </summary>
    public static bool CanStartMoreResearch(GameWorld world) =>
        GetMaxConcurrentResearch(world) > 0 &&
        GetActiveResearchCount(world) < GetMaxConcurrentResearch(world);

    /// <summary>
    /// Only the first powered research center found counts. A bonus of 0.25 gives 1.25, and no
    /// center gives 0.
    /// </summary>
    public static float GetEffectiveResearchMultiplier(GameWorld world)
    {
        var center = world.GetAllRooms().FirstOrDefault(r =>
            r.Powered && r.DefinitionId == "room.research.center");
        if (center == null)
            return 0f;
        return 1f + center.BonusResearchSpeed;
    }

    public static float GetEthicsAdjustedMultiplier(GameWorld world)
    {
        var tech = GetEffectiveResearchMultiplier(world);
        // A zero here means there is no powered center, so none of the other systems is queried.
        if (tech <= 0f)
            return 0f;
        // The factors multiply together. Any single zero stops research, and factors of 0.8 and
        // 0.9 together leave 0.72 of the base rate.
        return tech
            * EthicsSystem.GetResearchMultiplier(world)
            * ResearchSponsorshipSystem.GetTechTreeMultiplier(world)
            * CollaborativeResearchSystem.GetTechTreeMultiplier(world)
            * SiteMoraleSystem.GetResearchMultiplier(world)
            * CassieLockdownFatigueSystem.GetEfficiencyMultiplier(world)
            * DreamMemeticOutbreakSystem.GetEfficiencyMultiplier(world)
            * PayrollStrikeSystem.GetResearchEfficiencyMultiplier(world)
            * RandomSecurityAuditSystem.GetOperationEfficiencyMultiplier(world)
            * CogResearchBiasSystem.GetIdeologyApprovalMultiplier(world);
    }

    public static bool IsScpCaptureUnlocked(GameWorld world, string scpId) =>
        world.UnlockedTechs.Contains(ResearchNodeIds.Materials(scpId));

    /// <summary>
    /// Nodes are yielded lazily. The category match is ordinal, and a null category returns every
    /// visible node.
    /// </summary>
    public static IEnumerable<TechDefinition> GetVisibleNodes(GameWorld world, string? category = null)
    {
        foreach (var node in world.TechRegistry.All.Values)
        {
            if (category != null && !string.Equals(node.Category, category, System.StringComparison.Ordinal))
                continue;
            if (IsVisible(world, node))
                yield return node;
        }
    }
}
