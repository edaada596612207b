/*
 * Runs the O5 contract loop. On each simulation tick, Update advances the day-based breach and
 * balance streaks, lets the related negotiation, downgrade, KPI, renewal and bankruptcy systems
 * run, scores the active mission, and checks win and loss conditions before possibly offering a
 * new mission. Only one mission is held at a time, in world.ActiveMission. Completing or failing
 * it pays out, sends mail, notifies mods and reputation, and either queues the next chain step or
 * ends the chain. New offers come either from a queued chain step once its delay passes, or from a
 * random roll that tries gamble, SCP priority, new chain and secret variants before falling back
 * to a weighted standard template. The breach streak, the mission id counter and the same-tick
 * suppression flag are static and outlive any one world, so Reset or RestoreState has to run when
 * a game starts or loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.RandomCrises;
using FendeZa.Core.Modding;
using FendeZa.Core.Personnel;
using FendeZa.Core.Platform;
using FendeZa.Core.Research;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Simulation;

public static class MissionSystem
{
    /// <summary>
    /// Minimum balance a MaintainBalance mission needs at each daily check; a day below it resets
    /// the mission's streak to zero.
    /// </summary>
    public const int MaintainBalanceThreshold = 200_000;
    /// <summary>
    /// Streak length for the balance mission. It is also reused as the 30-day deadline for the
    /// expansion, research and SCP priority contracts, and as the breach-free day count that
    /// CheckOutcome requires.
    /// </summary>
    public const int MaintainBalanceStreakDays = 30;

    /// <summary>
    /// Whole game days since the last breach, counted at day boundaries. It drives NoBreachDays and
    /// ObservationCompliance progress and the milestone check, and it is one shared count rather
    /// than one per mission.
    /// </summary>
    private static int _daysSinceLastBreach;
    /// <summary>
    /// Counter behind mission ids. ActivateMission pre-increments it, so the first id is mission.1,
    /// and RestoreState persists it so ids stay unique after loading.
    /// </summary>
    private static int _missionCounter;
    /// <summary>
    /// Set when a mission completes or fails during the current Update, so that no random mission
    /// is offered on that same tick; it is cleared at the start of each Update.
    /// </summary>
    private static bool _suppressRandomOffer;

    /// <summary>
    /// Clears all static state; a new game needs this because these fields outlive any single
    /// GameWorld.
    /// </summary>
    public static void Reset()
    {
        _daysSinceLastBreach = 0;
        _missionCounter = 0;
        _suppressRandomOffer = false;
    }

    /// <summary>
    /// Loads saved counters and clamps negative values to zero; the suppression flag is not part of
    /// the saved state and keeps its current value.
    /// </summary>
    public static void RestoreState(int daysSinceLastBreach, int missionCounter)
    {
        _daysSinceLastBreach = Math.Max(0, daysSinceLastBreach);
        _missionCounter = Math.Max(0, missionCounter);
    }

    public static int GetDaysSinceLastBreach() => _daysSinceLastBreach;

    public static int GetMissionCounter() => _missionCounter;

    /// <summary>
    /// For Secret missions that have a cover text, the briefing shows that text and hides the real
    /// objective until CompleteMission reveals it by mail; every other mission shows its real
    /// description.
    /// </summary>
    public static string GetBriefingDescription(ActiveMission mission) =>
        mission.Flags.HasFlag(MissionFlags.Secret) && !string.IsNullOrEmpty(mission.PublicDescription)
            ? mission.PublicDescription
            : mission.Description;

    /// <summary>
    /// Order matters here: the streaks are updated before UpdateActiveMission reads them, and
    /// CheckOutcome runs after mission payouts and penalties have changed the balance. Nothing runs
    /// once the game is won or lost.
    /// </summary>
    public static void Update(GameWorld world, Random rng, int deltaMinutes)
    {
        if (world.Outcome != GameOutcome.Playing)
            return;

        // Cleared here so that only a completion or failure later in this same tick can block the
        // random offer below.
        _suppressRandomOffer = false;
        UpdateBreachStreak(world, deltaMinutes);
        UpdateBalanceStreak(world, deltaMinutes);
        MissionNegotiationSystem.Update(world);
        UpdateActiveMission(world);
        MissionDowngradeSystem.Update(world);
        MissionKpiSystem.Update(world, deltaMinutes);
        RenewalContractSystem.Update(world, deltaMinutes);
        BankruptcyReorganizationSystem.Update(world);
        CheckOutcome(world);

        // A due chain step takes priority, and when one is offered the random roll is skipped for
        // this tick.
        if (TryOfferPendingChainStep(world, rng))
            return;

        // No random offers while a mission is active, during the first three game days, or on the
        // tick that just closed a mission.
        if (_suppressRandomOffer || world.ActiveMission != null || world.GameDay < 3)
            return;

        // While a chain is running, its next step arrives only through the pending chain offer,
        // never through the random roll.
        if (!string.IsNullOrEmpty(world.ActiveMissionChainId))
            return;

        // The per-minute offer probability is scaled by tick length: at rating 80 with a 10-minute
        // tick the chance is 0.02 × 10 = 0.2. With a long enough tick the product reaches 1 and an
        // offer is certain.
        double offerChance = world.SiteAuditRating switch
        {
            >= 80 => 0.02,
            >= 50 => 0.015,
            _ => 0.008
        };
        if (rng.NextDouble() >= offerChance * deltaMinutes)
            return;

        OfferMission(world, rng);
    }

    /// <summary>
    /// Restarts the breach-free streak at zero, which also drops NoBreachDays and
    /// ObservationCompliance progress on the next update. It then takes 15 audit points before
    /// notifying the morale, audit team and black star systems.
    /// </summary>
    public static void OnBreach(GameWorld world)
    {
        _daysSinceLastBreach = 0;
        AuditSystem.AdjustRating(world, -15, "收容失效");
        SiteMoraleSystem.OnBreach(world);
        HeadquartersAuditTeamSystem.OnBreach(world);
        FoundationBlackStarSystem.OnBreach(world);
    }

    /// <summary>
    /// A recontainment restores 5 audit points but does not restore the breach streak.
    /// </summary>
    public static void OnRecontain(GameWorld world)
    {
        AuditSystem.AdjustRating(world, 5, "重新收容");
    }

    /// <summary>
    /// Public failure path, also used by FailMissionByDeadline. The guard makes a second call for
    /// the same mission do nothing, so the penalty and the income cut are applied once.
    /// </summary>
    public static void FailMissionImmediate(GameWorld world, ActiveMission mission, string auditReason, int auditDelta)
    {
        if (mission.IsComplete || mission.IsFailed)
            return;

        mission.IsFailed = true;
        // The stated penalty passes through the audit team system, which may change the amount
        // actually deducted; that effective amount is what gets charged, mailed and recorded in
        // the KPI.
        decimal penalty = HeadquartersAuditTeamSystem.GetEffectiveMissionPenalty(world, mission.Penalty);
        world.Balance -= penalty;
        AuditSystem.AdjustRating(world, auditDelta, auditReason);
        // Each failure lowers monthly income by a further 10,000 on top of the one-off penalty.
        world.MonthlyIncomePenalty += 10_000m;
        MissionKpiSystem.RecordOutcome(world, mission, false, penalty);
        world.AddEvent("合同失败", $"{mission.Title} — 罚款 ¥{penalty:N0}，月度拨款下调。", GameEventSeverity.Critical, GameEventCategory.Unknown);
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.mission.fail.{mission.Id}.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = mission.Flags.HasFlag(MissionFlags.HighStakes) ? "对赌合同违约通知" : "O5 合同违约通知",
            Body = NarrativeCatalog.FormatO5MissionFailed(mission.Title, penalty),
            GameMinute = world.GameMinute
        });
        ModHookRegistry.InvokeMissionCompleted(world, mission, false);
        FendeZaReputationSystem.OnMissionComplete(world, mission, false);
        HeadquartersAuditTeamSystem.OnMissionFailed(world);
        // Chain cleanup runs before the active mission is cleared, because it reads the mission's
        // ChainId.
        HandleChainFailure(world, mission);
        _suppressRandomOffer = true;
        // Clearing the mission and both pending offer flags lets a new mission be offered later;
        // the suppression flag set above keeps that from happening on this tick.
        world.ActiveMission = null;
        world.MissionDowngradeOfferPending = false;
        world.MissionNegotiationOfferPending = false;
    }

    /// <summary>
    /// Counts one breach-free day only on a tick whose game minute is an exact multiple of 1440, so
    /// a tick that jumps past that minute counts no day. A day with any loose SCP adds nothing but
    /// does not reset the streak; only OnBreach does that.
    /// </summary>
    private static void UpdateBreachStreak(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0)
            return;

        if (world.GameMinute % 1440 != 0)
            return;

        if (world.ScpEntities.All(e => !e.IsLoose))
        {
            _daysSinceLastBreach++;
            int streak = _daysSinceLastBreach;
            // The current streak is passed to the tracker for each kind, and the tracker does the
            // threshold checks.
            SteamAchievementTracker.Notify(world, AchievementEventKind.RenewalMilestone2, streak);
            SteamAchievementTracker.Notify(world, AchievementEventKind.ZeroBreach60, streak);
            SteamAchievementTracker.Notify(world, AchievementEventKind.ZeroBreach90, streak);
        }
    }

    /// <summary>
    /// Uses the same day-boundary rule as the breach streak, but the count lives on the active
    /// MaintainBalance mission. For example, a balance of 250,000 on three consecutive day
    /// boundaries gives BalanceStreakDays 3, and a single day at 150,000 drops it back to 0.
    /// </summary>
    private static void UpdateBalanceStreak(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0)
            return;

        if (world.GameMinute % 1440 != 0)
            return;

        ActiveMission? active = world.ActiveMission;
        if (active == null || active.Type != MissionType.MaintainBalance)
            return;

        if (world.Balance >= MaintainBalanceThreshold)
        {
            active.BalanceStreakDays++;
        }
        else
        {
            active.BalanceStreakDays = 0;
        }
    }

    /// <summary>
    /// Recomputes progress from world state each tick instead of adding to it, so progress can fall
    /// as well as rise. Completion is checked before the deadline, so reaching the target on the
    /// last tick still counts.
    /// </summary>
    private static void UpdateActiveMission(GameWorld world)
    {
        ActiveMission? mission = world.ActiveMission;
        if (mission == null || mission.IsComplete || mission.IsFailed)
            return;

        // A ContainScp mission with a target scores 0 or 1; without a target it counts every room
        // with an assigned SCP, whether or not that SCP is loose. Types not listed keep whatever
        // progress they already had.
        mission.Progress = mission.Type switch
        {
            MissionType.ContainScp => !string.IsNullOrEmpty(mission.TargetScpId)
                ? (IsTargetScpContained(world, mission.TargetScpId) ? 1 : 0)
                : world.GetAllRooms().Count(r => !string.IsNullOrEmpty(r.AssignedScpId)),
            MissionType.NoBreachDays => _daysSinceLastBreach,
            MissionType.ResearchTech => world.UnlockedTechs.Contains(mission.TargetTechId ?? "") ? 1 : 0,
            MissionType.MaintainBalance => mission.BalanceStreakDays,
            MissionType.ObservationCompliance => HasObservationScpContained(world) ? _daysSinceLastBreach : 0,
            MissionType.SecurityStaff => world.Personnel.Count(p => p.Type == PersonnelType.Security),
            MissionType.HeadcountGrant => HeadcountAuthorizationSystem.GetPermanentStaffCount(world) >= world.AuthorizedStaffCap ? 1 : 0,
            _ => mission.Progress
        };

        // The audit team system can alter the target, so progress is compared against its
        // effective value rather than TargetValue. The deadline check uses a strict greater-than,
        // so the deadline minute itself is still in time.
        if (mission.Progress >= HeadquartersAuditTeamSystem.GetEffectiveMissionTarget(world, mission))
            CompleteMission(world, mission);
        else if (world.GameMinute > mission.DeadlineMinute)
        {
            // The negotiation system may take over a missed deadline; if it does, the mission
            // stays active this tick.
            if (MissionNegotiationSystem.TryInterceptDeadlineFail(world, mission))
                return;

            FailMissionByDeadline(world, mission);
        }
    }

    /// <summary>
    /// The reward is scaled by the ethics discipline multiplier, for example 100,000 × 0.8 = 80,000
    /// credited. The event text and mail quote mission.Reward, while the KPI records the scaled
    /// amount.
    /// </summary>
    private static void CompleteMission(GameWorld world, ActiveMission mission)
    {
        mission.IsComplete = true;
        decimal reward = mission.Reward * (decimal)EthicsPublicDisciplineSystem.GetMissionRewardMultiplier(world);
        world.Balance += reward;
        AuditSystem.AdjustRating(world, 10, "O5 合同完成");
        O5SpecialGrantSystem.TryAwardGrant(world, mission);
        HeadcountAuthorizationSystem.OnMissionComplete(world, mission);
        MissionKpiSystem.RecordOutcome(world, mission, true, reward);
        world.AddEvent("合同完成", $"{mission.Title} — 奖励 ¥{mission.Reward:N0}。");
        // Secret missions get a reveal body that discloses the real description withheld by
        // GetBriefingDescription.
        string body = mission.Flags.HasFlag(MissionFlags.Secret)
            ? NarrativeCatalog.FormatSecretMissionRevealed(mission.Title, mission.Description, mission.Reward)
            : NarrativeCatalog.FormatO5MissionComplete(mission.Title, mission.Reward);
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.mission.done.{mission.Id}",
            Sender = "O5 议会",
            Subject = mission.Flags.HasFlag(MissionFlags.HighStakes)
                ? "对赌合同完成确认"
                : mission.Flags.HasFlag(MissionFlags.Secret)
                    ? "机密合同验收 — 目标解密"
                    : "O5 合同完成确认",
            Body = body,
            GameMinute = world.GameMinute
        });
        ModHookRegistry.InvokeMissionCompleted(world, mission, true);
        FendeZaReputationSystem.OnMissionComplete(world, mission, true);
        // Must run before ActiveMission is cleared, because it reads ChainId and ChainStep from
        // the mission.
        HandleChainProgress(world, mission);
        _suppressRandomOffer = true;
        world.ActiveMission = null;
        world.MissionDowngradeOfferPending = false;
        world.MissionNegotiationOfferPending = false;
    }

    /// <summary>
    /// A missed deadline on a high-stakes contract costs 35 audit points instead of 20.
    /// </summary>
    internal static void FailMissionByDeadline(GameWorld world, ActiveMission mission)
    {
        int auditDelta = mission.Flags.HasFlag(MissionFlags.HighStakes) ? -35 : -20;
        FailMissionImmediate(world, mission, "O5 合同失败", auditDelta);
    }

    /// <summary>
    /// Checks only the first room assigned to the SCP. If any loose entity shares that definition
    /// id, the target is not contained; otherwise the room must be Secure. Ids compare
    /// case-insensitively, and no assigned room means false.
    /// </summary>
    private static bool IsTargetScpContained(GameWorld world, string scpId)
    {
        foreach (PlacedStructure room in world.GetAllRooms())
        {
            if (!string.Equals(room.AssignedScpId, scpId, StringComparison.OrdinalIgnoreCase))
                continue;

            if (world.ScpEntities.Any(e => e.IsLoose && string.Equals(e.ScpDefinitionId, scpId, StringComparison.OrdinalIgnoreCase)))
                return false;

            return room.ContainmentStatus == ContainmentStatus.Secure;
        }

        return false;
    }

    /// <summary>
    /// True when any room houses an SCP whose definition needs observation; unknown definition ids
    /// are skipped.
    /// </summary>
    private static bool HasObservationScpContained(GameWorld world)
    {
        foreach (PlacedStructure room in world.GetAllRooms())
        {
            if (string.IsNullOrEmpty(room.AssignedScpId))
                continue;

            ScpDefinition? def = world.ScpRegistry.Get(room.AssignedScpId);
            if (def != null && def.BehaviorFlags.HasFlag(ScpBehaviorFlags.RequiresObservation))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Offers the queued chain step once its delay has passed. The pending fields are cleared
    /// before the step is resolved, so the offer is used up once even if the step index turns out
    /// to be out of range; an unknown chain id is dropped the same way.
    /// </summary>
    private static bool TryOfferPendingChainStep(GameWorld world, Random rng)
    {
        if (world.ActiveMission != null)
            return false;

        if (string.IsNullOrEmpty(world.PendingChainOfferId))
            return false;

        if (world.GameMinute < world.PendingChainOfferAfterMinute)
            return false;

        MissionChainDefinition? chain = MissionChainRegistry.Get(world.PendingChainOfferId);
        if (chain == null)
        {
            world.PendingChainOfferId = null;
            return false;
        }

        // PendingChainOfferStep is the zero-based index of the next step, which equals the
        // one-based ChainStep of the mission just completed.
        int stepIndex = world.PendingChainOfferStep;
        world.PendingChainOfferId = null;
        world.PendingChainOfferAfterMinute = 0;
        world.PendingChainOfferStep = 0;

        if (stepIndex >= chain.Steps.Count)
            return false;

        MissionChainStep step = MissionChainRegistry.ResolveStep(chain, stepIndex, world);
        OfferFromStep(world, chain, stepIndex, step, rng, isChainContinuation: true);
        return true;
    }

    /// <summary>
    /// Tries the special offer kinds in a fixed order, each behind its own roll; a kind whose roll
    /// passes but which cannot build a mission falls through to the next. If none is offered, a
    /// weighted standard template is activated. The gamble chance is 0.25 at an audit rating of 65
    /// or more, otherwise 0.15.
    /// </summary>
    private static void OfferMission(GameWorld world, Random rng)
    {
        if (rng.NextDouble() < GetGambleOfferChance(world) && TryOfferGamble(world, rng))
            return;

        if (rng.NextDouble() < 0.25 && TryOfferScpPriority(world, rng))
            return;

        if (rng.NextDouble() < 0.30 && TryOfferNewChain(world, rng))
            return;

        if (rng.NextDouble() < 0.18 && TryOfferSecret(world, rng))
            return;

        List<MissionTemplate> templates = BuildStandardTemplates(world);
        MissionTemplate chosen = PickWeightedTemplate(world, templates, rng);
        ActivateMission(world, chosen, rng, null, 0);
    }

    /// <summary>
    /// Needs an audit rating of at least 55. Wraps a standard template with a cover text and the
    /// Secret flag, keeping its target, deadline, reward and penalty.
    /// </summary>
    private static bool TryOfferSecret(GameWorld world, Random rng)
    {
        if (world.SiteAuditRating < 55)
            return false;

        List<MissionTemplate> candidates = BuildStandardTemplates(world);
        if (candidates.Count == 0)
            return false;

        MissionTemplate baseMission = PickWeightedTemplate(world, candidates, rng);
        MissionTemplate secret = baseMission with
        {
            Title = "秘密指令 — " + baseMission.Title,
            PublicDescription = "O5 理事会已下达 [REDACTED] 级 KPI 指令，具体指标见加密附件（完成验收后解密）。",
            Flags = baseMission.Flags | MissionFlags.Secret
        };
        ActivateMission(world, secret, rng, null, 0);
        return true;
    }

    /// <summary>
    /// Sets the chain as active at step zero before activating; ActivateMission then overwrites
    /// that step with the one-based value 1.
    /// </summary>
    private static bool TryOfferNewChain(GameWorld world, Random rng)
    {
        MissionChainDefinition? chain = MissionChainRegistry.PickNewChain(world, rng);
        if (chain == null)
            return false;

        world.ActiveMissionChainId = chain.Id;
        world.ActiveMissionChainStep = 0;
        MissionChainStep step = MissionChainRegistry.ResolveStep(chain, 0, world);
        OfferFromStep(world, chain, 0, step, rng, isChainContinuation: false);
        return true;
    }

    /// <summary>
    /// Doubles a standard template's reward and penalty. Flags is replaced with HighStakes alone
    /// rather than combined with the base flags.
    /// </summary>
    private static bool TryOfferGamble(GameWorld world, Random rng)
    {
        List<MissionTemplate> candidates = BuildStandardTemplates(world);
        if (candidates.Count == 0)
            return false;

        MissionTemplate baseMission = PickWeightedTemplate(world, candidates, rng);
        MissionTemplate gamble = baseMission with
        {
            Title = "对赌指令 — " + baseMission.Title,
            Reward = baseMission.Reward * 2m,
            Penalty = baseMission.Penalty * 2m,
            Flags = MissionFlags.HighStakes
        };
        ActivateMission(world, gamble, rng, null, 0);
        return true;
    }

    /// <summary>
    /// Builds a ContainScp contract with target 1 for the chosen SCP and a 30-day deadline, reusing
    /// MaintainBalanceStreakDays as the day count.
    /// </summary>
    private static bool TryOfferScpPriority(GameWorld world, Random rng)
    {
        string? target = PickPriorityScpTarget(world);
        if (target == null)
            return false;

        ScpDefinition? def = world.ScpRegistry.Get(target);
        if (def == null)
            return false;

        MissionTemplate priority = new(
            "专项收容指令 — " + def.Name,
            $"30 天内须将 {def.Name} 分配至收容单元并保持 Secure。",
            MissionType.ContainScp,
            1,
            MaintainBalanceStreakDays,
            95_000m,
            48_000m,
            TargetScpId: target);
        ActivateMission(world, priority, rng, null, 0);
        return true;
    }

    /// <summary>
    /// Prefers the pending SCP with the highest threat level, without checking whether it already
    /// sits in a room. Otherwise it picks the highest-threat registered SCP not assigned to any
    /// room, or null when every one is assigned.
    /// </summary>
    private static string? PickPriorityScpTarget(GameWorld world)
    {
        var contained = world.GetAllRooms()
            .Where(r => !string.IsNullOrEmpty(r.AssignedScpId))
            .Select(r => r.AssignedScpId!)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        string? pending = world.PendingScpIds
            .Select(id => world.ScpRegistry.Get(id))
            .Where(s => s != null)
            .OrderByDescending(s => s!.ThreatLevel)
            .Select(s => s!.Id)
            .FirstOrDefault();

        if (pending != null)
            return pending;

        return world.ScpRegistry.All.Values
            .Where(s => !contained.Contains(s.Id))
            .OrderByDescending(s => s.ThreatLevel)
            .Select(s => s.Id)
            .FirstOrDefault();
    }

    /// <summary>
    /// Builds a fresh list on each call. The six fixed templates are always present, and a
    /// ResearchTech template is added for the first registered tech not yet unlocked, so the list
    /// is never empty.
    /// </summary>
    private static List<MissionTemplate> BuildStandardTemplates(GameWorld world)
    {
        List<MissionTemplate> templates = new()
        {
            new MissionTemplate(
                "收容扩容指令",
                "30 天内至少收容 2 个 SCP。",
                MissionType.ContainScp,
                2,
                MaintainBalanceStreakDays,
                100_000m,
                50_000m),
            new MissionTemplate(
                "零突破维持",
                "连续 14 天无收容失效。",
                MissionType.NoBreachDays,
                14,
                21,
                80_000m,
                40_000m),
            new MissionTemplate(
                "财政稳健",
                $"连续 {MaintainBalanceStreakDays} 天余额不低于 ¥{MaintainBalanceThreshold:N0}。",
                MissionType.MaintainBalance,
                MaintainBalanceStreakDays,
                MaintainBalanceStreakDays,
                60_000m,
                30_000m),
            new MissionTemplate(
                "观察规程维持",
                "7 天内视线观察类 SCP 无收容突破。",
                MissionType.ObservationCompliance,
                7,
                14,
                70_000m,
                35_000m),
            new MissionTemplate(
                "安保编制达标",
                "站点安保人员编制须达到 4 人。",
                MissionType.SecurityStaff,
                4,
                21,
                55_000m,
                25_000m),
            new MissionTemplate(
                "编制扩张核准",
                "在编内人员达到当前 O5 核准编制上限。",
                MissionType.HeadcountGrant,
                1,
                21,
                65_000m,
                30_000m)
        };

        // Takes the first match in the registry's enumeration order, not a random pick.
        TechDefinition? tech = world.TechRegistry.All.Values
            .FirstOrDefault(t => !world.UnlockedTechs.Contains(t.Id));
        if (tech != null)
        {
            templates.Add(new MissionTemplate(
                "研究框架部署",
                $"解锁科技「{tech.Name}」。",
                MissionType.ResearchTech,
                1,
                MaintainBalanceStreakDays,
                90_000m,
                45_000m,
                TargetTechId: tech.Id));
        }

        return templates;
    }

    /// <summary>
    /// Turns a resolved chain step into a template. stepIndex is zero-based while ChainStep is
    /// stored one-based, so the first step shows as 1/N.
    /// </summary>
    private static void OfferFromStep(
        GameWorld world,
        MissionChainDefinition chain,
        int stepIndex,
        MissionChainStep step,
        Random rng,
        bool isChainContinuation)
    {
        MissionTemplate template = new(
            step.Title,
            step.Description,
            step.Type,
            step.Target,
            step.Days,
            step.Reward,
            step.Penalty,
            TargetTechId: step.TargetTechId,
            ChainId: chain.Id,
            ChainStep: stepIndex + 1,
            ChainTotal: chain.Steps.Count);

        ActivateMission(world, template, rng, chain.Id, stepIndex + 1);
    }

    /// <summary>
    /// Creates and announces the active mission, replacing world.ActiveMission outright.
    /// </summary>
    private static void ActivateMission(
        GameWorld world,
        MissionTemplate template,
        Random rng,
        string? chainId,
        int chainStep)
    {
        string id = $"mission.{++_missionCounter}";
        DirectorStyleAxis directorStyle = world.HrDeep.DominantDirectorStyle;
        // The deadline is Days converted to minutes: 30 days from minute 10,000 gives 10,000 +
        // 43,200 = 53,200. An explicit chainId or a positive chainStep argument overrides the
        // template's chain fields.
        world.ActiveMission = new ActiveMission
        {
            Id = id,
            Title = template.Title,
            Description = template.Description,
            PublicDescription = template.PublicDescription,
            Type = template.Type,
            TargetValue = template.Target,
            DeadlineMinute = world.GameMinute + template.Days * 60L * 24L,
            Reward = template.Reward,
            Penalty = template.Penalty,
            TargetScpId = template.TargetScpId,
            TargetTechId = template.TargetTechId,
            Flags = template.Flags,
            ChainId = chainId ?? template.ChainId,
            ChainStep = chainStep > 0 ? chainStep : template.ChainStep,
            ChainTotal = template.ChainTotal
        };

        // Keeps the world's active chain pointer in step with the mission, so the random offer
        // stays blocked until the chain ends.
        if (!string.IsNullOrEmpty(chainId))
        {
            world.ActiveMissionChainId = chainId;
            world.ActiveMissionChainStep = chainStep;
        }

        // Subject precedence is HighStakes, then Secret, then chain step or SCP priority. The body
        // below checks HighStakes and Secret the same way but tests TargetScpId before the chain.
        string subject = template.Flags.HasFlag(MissionFlags.HighStakes)
            ? "对赌指令合同"
            : template.Flags.HasFlag(MissionFlags.Secret)
                ? "O5 机密指令合同"
                : string.IsNullOrEmpty(template.TargetScpId)
                    ? template.ChainTotal > 0
                        ? $"O5 合同链 ({template.ChainStep}/{template.ChainTotal})"
                        : "O5 指令合同"
                    : "O5 专项收容指令";

        string body = template.Flags.HasFlag(MissionFlags.HighStakes)
            ? NarrativeCatalog.FormatGambleMissionBody(id, template.Description, template.Days, template.Reward, template.Penalty, directorStyle)
            : template.Flags.HasFlag(MissionFlags.Secret)
                ? NarrativeCatalog.FormatSecretMissionBody(id, template.Days, template.Reward, template.Penalty, directorStyle)
                : !string.IsNullOrEmpty(template.TargetScpId)
                    ? NarrativeCatalog.FormatScpPriorityMissionBody(id, template.Description, template.Days, template.Reward, template.Penalty)
                    : template.ChainTotal > 0
                        ? NarrativeCatalog.FormatMissionChainStepBody(id, template.Description, template.Days, template.Reward, template.Penalty, template.ChainStep, template.ChainTotal, directorStyle)
                        : NarrativeCatalog.FormatO5MissionBody(id, template.Description, template.Days, template.Reward, template.Penalty, directorStyle);

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.mission.{id}",
            Sender = "O5 议会",
            Subject = subject,
            Body = body,
            GameMinute = world.GameMinute
        });

        world.AddEvent("新合同", template.Title);
        // Mods are told after the mission is stored, so they see it as world.ActiveMission.
        ModHookRegistry.InvokeMissionOffered(world, world.ActiveMission!);

        // Only gamble and secret offers get an announcer broadcast, keyed by mission id with a
        // one-week (10,080-minute) cooldown.
        if (template.Flags.HasFlag(MissionFlags.HighStakes))
        {
            Cassie.CassieAlertHelper.Broadcast(
                world,
                "O5-MSN-GMB",
                Cassie.CassiePriority.Attention,
                "High-stakes O5 contract issued.",
                $"o5:gmb:{id}",
                cooldownMinutes: 10080,
                holdSeconds: 5f);
        }
        else if (template.Flags.HasFlag(MissionFlags.Secret))
        {
            Cassie.CassieAlertHelper.Broadcast(
                world,
                "O5-MSN-SEC",
                Cassie.CassiePriority.Attention,
                "Classified O5 directive issued.",
                $"o5:sec:{id}",
                cooldownMinutes: 10080,
                holdSeconds: 5f);
        }
    }

    /// <summary>
    /// On the final step this awards the chain completion bonus once per chain id and clears the
    /// active chain; otherwise it queues the next step 2,880 minutes later. With three steps,
    /// finishing ChainStep 1 queues index 1 (the second step), and finishing ChainStep 3 completes
    /// the chain.
    /// </summary>
    private static void HandleChainProgress(GameWorld world, ActiveMission mission)
    {
        if (string.IsNullOrEmpty(mission.ChainId))
            return;

        MissionChainDefinition? chain = MissionChainRegistry.Get(mission.ChainId);
        // A chain that no longer resolves ends with no bonus and no event.
        if (chain == null)
        {
            world.ActiveMissionChainId = null;
            world.ActiveMissionChainStep = 0;
            return;
        }

        if (mission.ChainStep >= chain.Steps.Count)
        {
            // Pays the bonus only the first time a chain id completes.
            if (!world.CompletedMissionChainIds.Contains(chain.Id))
            {
                world.CompletedMissionChainIds.Add(chain.Id);
                world.Balance += chain.CompletionReward;
                AuditSystem.AdjustRating(world, chain.CompletionAuditBonus, "O5 合同链完成");
                world.AddEvent("合同链完成", $"{chain.DisplayName} 全部完成，奖励 ¥{chain.CompletionReward:N0}。");
                world.Mails.Add(new MailMessage
                {
                    Id = $"mail.chain.complete.{chain.Id}.{world.GameMinute}",
                    Sender = "O5 议会",
                    Subject = "合同链完成 — " + chain.DisplayName,
                    Body = NarrativeCatalog.FormatMissionChainComplete(chain.DisplayName, chain.CompletionReward),
                    GameMinute = world.GameMinute
                });
            }

            world.ActiveMissionChainId = null;
            world.ActiveMissionChainStep = 0;
            return;
        }

        world.PendingChainOfferId = chain.Id;
        world.PendingChainOfferStep = mission.ChainStep;
        world.PendingChainOfferAfterMinute = world.GameMinute + 2880;
    }

    /// <summary>
    /// Any failure inside a chain ends it outright: the active chain and any queued step are
    /// cleared, so the remaining steps are never offered.
    /// </summary>
    private static void HandleChainFailure(GameWorld world, ActiveMission mission)
    {
        if (string.IsNullOrEmpty(mission.ChainId))
            return;

        world.ActiveMissionChainId = null;
        world.ActiveMissionChainStep = 0;
        world.PendingChainOfferId = null;
        world.PendingChainOfferAfterMinute = 0;
        world.PendingChainOfferStep = 0;

        world.AddEvent("合同链中断", $"合同链「{MissionChainRegistry.Get(mission.ChainId)?.DisplayName ?? mission.ChainId}」因违约中断。", GameEventSeverity.Warning, GameEventCategory.Unknown);
    }

    private static double GetGambleOfferChance(GameWorld world)
    {
        return world.SiteAuditRating >= 65 ? 0.25 : 0.15;
    }

    /// <summary>
    /// Weights come from the reputation system for each mission type and are doubled for
    /// MaintainBalance and NoBreachDays under an Aggressive director. A roll in [0, total) walks
    /// the running sum: with weights 1, 2, 1 and a roll of 2.5, the sum passes 1 and then reaches
    /// 3, so the second template is picked.
    /// </summary>
    private static MissionTemplate PickWeightedTemplate(GameWorld world, List<MissionTemplate> templates, Random rng)
    {
        List<float> weights = templates.Select(t =>
        {
            float weight = FendeZaReputationSystem.GetMissionWeight(world, t.Type);
            if (t.Type is MissionType.MaintainBalance or MissionType.NoBreachDays
                && world.HrDeep.DominantDirectorStyle == DirectorStyleAxis.Aggressive)
            {
                weight *= 2f;
            }

            return weight;
        }).ToList();

        float total = weights.Sum();
        // With no positive weight the pick is uniform; an empty list would throw here.
        if (total <= 0f)
            return templates[rng.Next(templates.Count)];

        double roll = rng.NextDouble() * total;
        double accumulator = 0.0;
        for (int i = 0; i < templates.Count; i++)
        {
            accumulator += weights[i];
            if (roll <= accumulator)
                return templates[i];
        }

        // Fallback for float rounding leaving the roll just above the final sum.
        return templates[^1];
    }

    /// <summary>
    /// Loss is checked first and ends the method. Bankruptcy needs the balance below the effective
    /// threshold with no reorganization shield in place, and three or more qualifying loose SCPs
    /// also lose the game. When both hold, the cause is recorded as bankruptcy.
    /// </summary>
    private static void CheckOutcome(GameWorld world)
    {
        if (world.Outcome != GameOutcome.Playing)
            return;

        int looseCount = ScpBreachQuery.CountGameOverLooseEntities(world);

        decimal bankruptcyThreshold = BankruptcyReorganizationSystem.GetEffectiveBankruptcyThreshold(world);
        bool bankrupt = world.Balance < bankruptcyThreshold
            && !BankruptcyReorganizationSystem.ShouldPreventBankruptcy(world);
        if (bankrupt || looseCount >= 3)
        {
            world.Outcome = GameOutcome.Lost;
            world.LossCause = bankrupt ? LossCause.Bankruptcy : LossCause.SiteOverrun;
            world.AddEvent("站点失控", "站点已失去控制，主管职务被撤销。", GameEventSeverity.Critical, GameEventCategory.Unknown);
            NarrativeTimelineRecorder.RecordTermination(world,
                bankrupt ? "财政崩溃 — 任期终止" : "全面失控 — 任期终止");
            return;
        }

        int containedRooms = world.GetAllRooms().Count(r => !string.IsNullOrEmpty(r.AssignedScpId));
        // Techs whose id starts with research.scp- are left out of the all-research requirement.
        bool allResearch = world.TechRegistry.All.Values
            .Where(t => !t.Id.StartsWith("research.scp-", StringComparison.Ordinal))
            .All(t => world.UnlockedTechs.Contains(t.Id));

        // This block runs on every tick while its conditions hold. Whether the milestone and
        // achievement calls fire more than once is up to TryGrant and Notify; the event is logged
        // only on the tick that grants the milestone.
        if (containedRooms >= 3 && allResearch && _daysSinceLastBreach >= MaintainBalanceStreakDays)
        {
            bool granted = NarrativeMilestoneSystem.TryGrant(world, NarrativeMilestone.StandardOperationsComplete);
            SteamAchievementTracker.Notify(world, AchievementEventKind.Victory);
            if (_daysSinceLastBreach >= 90)
                SteamAchievementTracker.Notify(world, AchievementEventKind.IronDiscipline);

            if (granted)
                world.AddEvent("运营里程碑",
                    NarrativeCatalog.GetVictoryEventMessage(world.SiteAuditRating, world.RenewalContractComplete));
        }
    }

    /// <summary>
    /// Template used by every offer path. It is positional so that with-expressions can derive the
    /// gamble and secret variants, and its chain fields stay zero or null for standalone missions.
    /// </summary>
    private sealed record MissionTemplate(
        string Title,
        string Description,
        MissionType Type,
        int Target,
        int Days,
        decimal Reward,
        decimal Penalty,
        string? TargetTechId = null,
        string? TargetScpId = null,
        MissionFlags Flags = MissionFlags.None,
        string? PublicDescription = null,
        string? ChainId = null,
        int ChainStep = 0,
        int ChainTotal = 0);
}
