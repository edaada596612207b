/*
 * Runs several random site crises, each pairing a mutable state class held on the game world with
 * a static system that the simulation drives through Update and query helpers. The research race
 * opens from a research-start hook and advances a rival site's progress once per game day. It
 * closes when the player finishes the raced tech first, or when the rival reaches 100%, which
 * grants a timed research boost. The SCP-079 cascade is re-evaluated on every tick from the rooms
 * holding scp-079, and while active it randomly opens checkpoint doors and disables power relays
 * at minimum intervals. Surface weather rolls once per day to start heavy rain or a heatwave
 * lasting several days, exposing multipliers for other systems; each crisis reports through mail,
 * event log and CASSIE broadcasts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Research;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.RandomCrises;

/// <summary>方向 5 — 科研竞速</summary>
public sealed class ResearchRaceState
{
    /// <summary>
    /// Active and Resolved work as a pair: the daily tick, the completion hook and the status label
    /// only act while Active is true and Resolved is false.
    /// </summary>
    public bool Active { get; set; }
    public string TechId { get; set; } = "";
    public string PeerSite { get; set; } = "";
    public int PeerProgressPercent { get; set; }
    /// <summary>
    /// A value of -1 in this class means "not set"; the cooldown and catch-up checks test for a
    /// non-negative value before using these fields.
    /// </summary>
    public int StartedDay { get; set; } = -1;
    /// <summary>
    /// Game day on which a race last ended by win or loss; OnResearchStarted refuses a new race for
    /// 50 days after it.
    /// </summary>
    public int LastCooldownDay { get; set; } = -1;
    public bool Resolved { get; set; }
    public bool PlayerWon { get; set; }
    /// <summary>
    /// Last game day, inclusive, on which the catch-up speed bonus applies to CatchUpTechId.
    /// </summary>
    public int CatchUpUntilDay { get; set; } = -1;
    public string? CatchUpTechId { get; set; }

    /// <summary>
    /// Reset also clears the cooldown day and any running catch-up bonus, not just the current
    /// race.
    /// </summary>
    public void Reset()
    {
        Active = false;
        TechId = "";
        PeerSite = "";
        PeerProgressPercent = 0;
        StartedDay = -1;
        LastCooldownDay = -1;
        Resolved = false;
        PlayerWon = false;
        CatchUpUntilDay = -1;
        CatchUpTechId = null;
    }
}

/// <summary>
/// OnResearchStarted may open a race, Update advances the rival once per day, and either
/// OnResearchCompleted or the rival reaching 100% closes it.
/// </summary>
public static class ResearchRaceCrisisSystem
{
    private static readonly string[] PeerSites = ["Site-17", "Site-19", "Site-██"];

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        if (deltaMinutes <= 0 || world.Outcome != GameOutcome.Playing) return;
        if (!world.ResearchRace.Active || world.ResearchRace.Resolved) return;
        // The rival advances only on ticks whose GameMinute is an exact multiple of 1440, so at
        // most once per game day.
        if (world.GameMinute % 1440L != 0L) return;

        TickPeerProgress(world, rng);
    }

    public static void OnResearchStarted(GameWorld world, string techId, Random rng)
    {
        // Only one race can run at a time; a running, unresolved race blocks a new one.
        if (world.ResearchRace.Active && !world.ResearchRace.Resolved) return;
        if (world.GameDay < 25) return;
        // The cooldown applies only after a race has ended. Example: a loss on day 40 blocks new
        // races through day 89 and allows one from day 90.
        if (world.GameDay - world.ResearchRace.LastCooldownDay < 50
            && world.ResearchRace.LastCooldownDay >= 0)
            return;

        var tech = world.TechRegistry.Get(techId);
        // Unknown tech ids never start a race, and neither do techs with a ResearchCost below
        // 5000.
        if (tech is null || tech.ResearchCost < 5000) return;

        double chance = 0.18;
        // Each qualifying research start has an 18% chance to open a race; a roll of 0.18 or more
        // does nothing.
        if (rng.NextDouble() >= chance) return;

        var peer = PeerSites[rng.Next(PeerSites.Length)];
        var state = world.ResearchRace;
        state.Active = true;
        state.TechId = techId;
        state.PeerSite = peer;
        // Next(15, 45) excludes its upper bound, so the rival starts between 15% and 44%.
        state.PeerProgressPercent = rng.Next(15, 45);
        state.StartedDay = world.GameDay;
        state.Resolved = false;
        state.PlayerWon = false;

        var name = tech.Name;
        // The mail id embeds the current GameMinute, keeping it distinct from race mails sent at
        // other minutes.
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.research.race.{world.GameMinute}",
            Sender = "异常研究部",
            Subject = $"科研竞速通告 — {peer}",
            Body = $"{peer} 研究部通报：双方站点均在推进「{name}」课题。\n\n" +
                   $"对方抽象进度约 {state.PeerProgressPercent}%。抢先完成将获得 O5 表彰；落后则收到追赶通告与研究加速。",
            GameMinute = world.GameMinute
        });
        world.AddEvent("科研竞速", $"{peer} 与本站竞速课题：{name}。", GameEventSeverity.Info);
        // The broadcast carries a 10080-minute cooldown, which is seven game days.
        CassieAlertHelper.Broadcast(world, "RSH-RCE-01", CassiePriority.Attention,
            $"Research race initiated with {peer}. Complete {name} before peer site.",
            "rsh:rce:01",
            cooldownMinutes: 10080, holdSeconds: 5f);
    }

    public static void OnResearchCompleted(GameWorld world, TechDefinition tech)
    {
        var state = world.ResearchRace;
        // Completions of other techs, and completions after the race has closed, are ignored.
        if (!state.Active || state.Resolved || state.TechId != tech.Id) return;

        // The player wins when the raced tech finishes while the rival is still below 100%.
        if (state.PeerProgressPercent < 100)
            ResolvePlayerWin(world, tech);
    }

    /// <summary>
    /// The caught-up tech gets 1.12 while the boost window lasts; every other case gets 1. Example:
    /// the rival wins on day 40, so CatchUpUntilDay becomes 50, and that tech researches at ×1.12
    /// from day 40 through day 50 inclusive.
    /// </summary>
    public static float GetResearchSpeedMultiplier(GameWorld world, string techId)
    {
        var state = world.ResearchRace;
        if (state.CatchUpTechId != techId) return 1f;
        if (state.CatchUpUntilDay >= 0 && world.GameDay <= state.CatchUpUntilDay)
            return 1.12f;
        return 1f;
    }

    public static string GetStatusLabel(GameWorld world)
    {
        // An empty string means there is no label to show.
        if (!world.ResearchRace.Active || world.ResearchRace.Resolved) return "";
        // Falls back to the raw tech id when the registry has no entry for it.
        var techName = world.TechRegistry.Get(world.ResearchRace.TechId)?.Name ?? world.ResearchRace.TechId;
        return $"科研竞速 · {world.ResearchRace.PeerSite} · {techName} · 对方 {world.ResearchRace.PeerProgressPercent}%";
    }

    /// <summary>
    /// True exactly while a race is running and unresolved.
    /// </summary>
    public static bool IsForecastCandidate(GameWorld world) =>
        world.ResearchRace.Active && !world.ResearchRace.Resolved;

    private static void TickPeerProgress(GameWorld world, Random rng)
    {
        var state = world.ResearchRace;
        // If the raced tech is no longer in active research, the race closes with no winner and
        // sends no mail, rating change or broadcast.
        if (!world.ActiveResearchProgress.ContainsKey(state.TechId))
        {
            state.Active = false;
            state.Resolved = true;
            return;
        }

        // The rival gains 8 to 15 points per day, capped at 100. From a start of 15 to 44, it
        // finishes after 4 to 11 daily ticks (44 + 4×15 ≥ 100; 15 + 10×8 = 95, 15 + 11×8 = 103).
        state.PeerProgressPercent = Math.Min(100, state.PeerProgressPercent + rng.Next(8, 16));
        if (state.PeerProgressPercent < 100) return;
        ResolvePeerWin(world);
    }

    private static void ResolvePlayerWin(GameWorld world, TechDefinition tech)
    {
        var state = world.ResearchRace;
        // The race is marked closed before the side effects, so the daily tick and the completion
        // hook stop acting on it.
        state.Resolved = true;
        state.PlayerWon = true;
        state.Active = false;
        // Starts the 50-day cooldown that OnResearchStarted checks.
        state.LastCooldownDay = world.GameDay;
        // Finishing first raises the audit rating by 3.
        AuditSystem.AdjustRating(world, 3, "科研竞速领先");

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.research.race.win.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "科研竞速 — 本站领先",
            Body = $"本站先于 {state.PeerSite} 完成「{tech.Name}」。O5 研究委员会予以表彰。",
            GameMinute = world.GameMinute
        });
        world.AddEvent("科研竞速", $"先于 {state.PeerSite} 完成 {tech.Name}。", GameEventSeverity.Info);
        // The win and loss broadcasts share the RSH-RCE-02 alert id and differ in priority and
        // text.
        CassieAlertHelper.Broadcast(world, "RSH-RCE-02", CassiePriority.Attention,
            "Research race won. Peer site notified.",
            "rsh:rce:02",
            cooldownMinutes: 10080, holdSeconds: 5f);
    }

    private static void ResolvePeerWin(GameWorld world)
    {
        var state = world.ResearchRace;
        // The tech name is resolved before the state changes, falling back to the raw id.
        var techName = world.TechRegistry.Get(state.TechId)?.Name ?? state.TechId;
        state.Resolved = true;
        state.PlayerWon = false;
        state.Active = false;
        state.LastCooldownDay = world.GameDay;

        // Catch-up targets the raced tech for today plus 10 more days; GetResearchSpeedMultiplier
        // reads these two fields.
        state.CatchUpTechId = state.TechId;
        state.CatchUpUntilDay = world.GameDay + 10;

        // A loss lowers the audit rating by 2 while adding 3 site morale, capped at 100.
        AuditSystem.AdjustRating(world, -2, "科研竞速落后");
        world.SiteMorale = Math.Min(100f,
            world.SiteMorale + 3f);

        // The body prints the 1.12 multiplier formatted to two decimals, which matches the value
        // GetResearchSpeedMultiplier returns.
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.research.race.chase.{world.GameMinute}",
            Sender = "异常研究部",
            Subject = $"科研竞速 — {state.PeerSite} 抢先完成",
            Body = $"{state.PeerSite} 已抢先完成「{techName}」。\n\n" +
                   $"本站获得 10 日追赶加速（研究 ×{1.12f:0.00}）。" +
                   "请优先完成该节点以恢复区域 KPI。",
            GameMinute = world.GameMinute
        });
        world.AddEvent("科研竞速", $"{state.PeerSite} 抢先完成 {techName}，本站进入追赶阶段。", GameEventSeverity.Warning);
        CassieAlertHelper.Broadcast(world, "RSH-RCE-02", CassiePriority.Warning,
            $"Research race lost to {state.PeerSite}. Catch-up acceleration authorized.",
            "rsh:rce:02",
            cooldownMinutes: 10080, holdSeconds: 5f);
    }
}

/// <summary>方向 1 — 079 自律性系统崩溃</summary>
public sealed class Scp079CascadeState
{
    /// <summary>
    /// Update sets Active and BreachSeverity from EvaluateCascade. While Active stays true,
    /// BreachSeverity can only change from false to true.
    /// </summary>
    public bool Active { get; set; }
    /// <summary>
    /// Minute the current cascade began; -1 when there is none.
    /// </summary>
    public long StartedMinute { get; set; } = -1L;
    public bool BreachSeverity { get; set; }
    /// <summary>
    /// Minutes of the last door and relay events, used to enforce 45- and 90-minute gaps; -1 means
    /// no event has fired yet.
    /// </summary>
    public long LastDoorCascadeMinute { get; set; } = -1L;
    public long LastRelayCascadeMinute { get; set; } = -1L;
    /// <summary>
    /// Per-day counters shown in the status label, zeroed on each day-boundary tick.
    /// </summary>
    public int DoorEventsToday { get; set; }
    public int RelayEventsToday { get; set; }
    /// <summary>
    /// Game day of the last +1 site threat bump, which caps a breach cascade at one bump per day.
    /// </summary>
    public int LastThreatBumpDay { get; set; } = -1;
    /// <summary>
    /// Makes the start event and broadcast fire once per cascade.
    /// </summary>
    public bool StartAlertSent { get; set; }

    /// <summary>
    /// ClearCascade calls this, so ending a cascade also forgets its counters and event timestamps.
    /// </summary>
    public void Reset()
    {
        Active = false;
        BreachSeverity = false;
        StartedMinute = -1L;
        LastDoorCascadeMinute = -1L;
        LastRelayCascadeMinute = -1L;
        DoorEventsToday = 0;
        RelayEventsToday = 0;
        LastThreatBumpDay = -1;
        StartAlertSent = false;
    }
}

public static class Scp079CascadeSystem
{
    /// <summary>
    /// A compliant, unbreached scp-079 room still triggers a cascade once its remote-door streak
    /// reaches 2.
    /// </summary>
    private const int RemoteDoorStreakThreshold = 2;
    /// <summary>
    /// Streak at which a door event opens an ethics oversight case.
    /// </summary>
    private const int EthicsStreakDays = 2;

    public static void Update(GameWorld world, Random rng, int deltaMinutes)
    {
        if (deltaMinutes <= 0 || world.Outcome != GameOutcome.Playing) return;

        // Conditions are re-evaluated on every tick, not only at day boundaries, so a cascade
        // starts or ends as soon as room conditions change.
        var (shouldCascade, breach) = EvaluateCascade(world);
        var cascade = world.Scp079Cascade;

        if (!shouldCascade)
        {
            // When conditions are gone, an active cascade ends with an announcement; an inactive
            // one stays silent.
            if (cascade.Active)
                ClearCascade(world, cascade, announced: true);
            return;
        }

        if (!cascade.Active)
        {
            // A fresh cascade records its start minute and whether it began at breach severity.
            cascade.Active = true;
            cascade.BreachSeverity = breach;
            cascade.StartedMinute = world.GameMinute;
            cascade.StartAlertSent = false;
        }
        else if (breach && !cascade.BreachSeverity)
        {
            // Severity only escalates: if breach conditions later ease, breach severity stays
            // until the cascade clears.
            cascade.BreachSeverity = true;
        }

        // Counters reset on the day-boundary tick before this tick's door and relay rolls, so any
        // event fired on this tick counts toward the new day.
        if (world.GameMinute % 1440L == 0L)
        {
            cascade.DoorEventsToday = 0;
            cascade.RelayEventsToday = 0;
        }

        if (!cascade.StartAlertSent)
        {
            // The flag is set before announcing, so the start alert is sent only once per cascade.
            cascade.StartAlertSent = true;
            world.AddEvent("079 级联故障",
                breach
                    ? "SCP-079 系统渗透引发全站级联故障，门禁与电力中继故障率显著上升。"
                    : "SCP-079 网络隔离不合规，站点门禁与中继故障率上升。",
                GameEventSeverity.Critical);
            CassieAlertHelper.Broadcast(world, "NET-079-CASCADE", CassiePriority.Critical,
                "SCP-079 cascade failure detected. Door and relay malfunction rates elevated site-wide.",
                "net:079:cascade",
                cooldownMinutes: 240,
                holdSeconds: 7f);
        }

        // Breach severity multiplies the door chance by 2.5 and the relay chance by 2.
        float doorMult = cascade.BreachSeverity
            ? 2.5f
            : 1f;
        float relayMult = cascade.BreachSeverity
            ? 2f
            : 1f;

        // A joint-research multiplier below 1 is reduced further: 0.8 becomes 0.8 × 0.85 = 0.68.
        // This factor applies to door events only.
        var jointMult = JointResearchSystem.Get079RemoteDoorEventMultiplier(world);
        if (jointMult < 1f)
            jointMult *= 0.85f;

        // An active Chaos Insurgency resonance raises both the door and relay chances by 1.3.
        var ciResonance = FendeZa.Core.ChaosInsurgency.Ci079ResonanceSystem.IsActive(world)
            ? 1.3f
            : 1f;

        // Example: breach severity, a joint multiplier of 1 and active resonance give 2.5 × 1 ×
        // 1.3 = 3.25, so a 10-minute tick has a door chance of 0.0012 × 3.25 × 10 = 0.039.
        TryDoorCascade(world, rng, cascade, deltaMinutes, doorMult * jointMult * ciResonance);
        TryRelayCascade(world, rng, cascade, deltaMinutes, relayMult * ciResonance);

        // The threat bump happens only on day-boundary ticks and only while breach severity is
        // set.
        if (cascade.BreachSeverity && world.GameMinute % 1440L == 0L
            && cascade.LastThreatBumpDay != world.GameDay)
        {
            cascade.LastThreatBumpDay = world.GameDay;
            world.SiteThreatBonus += 1;
        }
    }

    public static bool IsActive(GameWorld world) => world.Scp079Cascade.Active;

    public static string GetStatusLabel(GameWorld world)
    {
        if (!world.Scp079Cascade.Active) return "";
        var severity = world.Scp079Cascade.BreachSeverity ? "突破级联" : "违规级联";
        return $"079 级联 · {severity} · 今日门禁 {world.Scp079Cascade.DoorEventsToday} / 中继 {world.Scp079Cascade.RelayEventsToday}";
    }

    /// <summary>
    /// Uses the same test as Update but changes no state.
    /// </summary>
    public static bool IsForecastCandidate(GameWorld world) => EvaluateCascade(world).shouldCascade;

    /// <summary>
    /// Scans scp-079 rooms and returns whether any triggers a cascade and whether any is breached;
    /// with no such rooms it returns (false, false).
    /// </summary>
    private static (bool shouldCascade, bool breach) EvaluateCascade(GameWorld world)
    {
        bool breach = false;
        bool anyTrigger = false;

        foreach (var room in world.GetAllRooms())
        {
            // Only rooms assigned scp-079 count, and all of them are skipped when the registry has
            // no scp-079 definition.
            if (room.AssignedScpId != "scp-079") continue;
            var scp = world.ScpRegistry.Get("scp-079");
            if (scp is null) continue;

            // A breach caused by network infiltration ends the scan immediately with breach
            // severity.
            if (room.ContainmentStatus == ContainmentStatus.Breach &&
                room.ObjectFailureKind == ObjectFailureKind.NetworkInfiltration)
                return (true, breach: true);

            // Any other breach also sets breach severity, but the scan continues over the
            // remaining rooms.
            if (room.ContainmentStatus == ContainmentStatus.Breach)
            {
                breach = true;
                anyTrigger = true;
                continue;
            }

            // Non-compliant network isolation triggers a cascade without breach severity.
            if (!NetworkIsolationSystem.IsCompliant(world, room, scp))
            {
                anyTrigger = true;
                continue;
            }

            // The streak dictionary is keyed by the room's InstanceId as a string.
            var key = room.InstanceId.ToString();
            if (world.ContainmentProcedures.NetworkIsolation.RemoteDoorEventStreakDays.GetValueOrDefault(key) >= RemoteDoorStreakThreshold)
                anyTrigger = true;
        }

        return (anyTrigger, breach);
    }

    private static void TryDoorCascade(GameWorld world, Random rng, Scp079CascadeState state, int deltaMinutes, float multiplier)
    {
        // Door events fire at least 45 game minutes apart.
        const long minIntervalMinutes = 45L;
        if (state.LastDoorCascadeMinute >= 0L && world.GameMinute - state.LastDoorCascadeMinute < minIntervalMinutes) return;

        // The chance scales linearly with tick length; with a multiplier of 1 and 1-minute ticks
        // it is 0.12% per tick.
        double chance = 0.0012 * multiplier * deltaMinutes;
        if (rng.NextDouble() >= chance) return;

        var doorIds = CheckpointDoorSystem.AllRuntimes.Keys.ToList();
        // With no checkpoint doors, nothing happens and no timestamp is recorded.
        if (doorIds.Count == 0) return;

        var doorId = doorIds[rng.Next(doorIds.Count)];
        // Opens one checkpoint door chosen uniformly from the known runtimes.
        CheckpointDoorSystem.ManualOpen(world, doorId);

        // Timestamps and counters are updated only after an event fires, so a failed roll can
        // retry on the next tick.
        state.LastDoorCascadeMinute = world.GameMinute;
        state.DoorEventsToday++;
        CassieAlertHelper.Broadcast(world, "NET-079-02", CassiePriority.Critical,
            "SCP-079 remote door anomaly detected. Checkpoint override engaged.",
            "net:079:02",
            cooldownMinutes: 240,
            holdSeconds: 5f);
        world.AddEvent("079 级联故障", "级联故障导致随机检查点遭远程开启。", GameEventSeverity.Critical);
        AuditSystem.AdjustRating(world, -1, "079 级联门禁故障");

        // Each door event raises every scp-079 room's streak by one; EvaluateCascade reads this
        // same dictionary for its streak test.
        foreach (var room in world.GetAllRooms().Where(r => r.AssignedScpId == "scp-079"))
        {
            var key = room.InstanceId.ToString();
            int streak = world.ContainmentProcedures.NetworkIsolation.RemoteDoorEventStreakDays.GetValueOrDefault(key) + 1;
            world.ContainmentProcedures.NetworkIsolation.RemoteDoorEventStreakDays[key] = streak;
            // Once a streak reaches 2, an ethics oversight case opens. LastEthicsCaseDay is shared
            // across all scp-079 rooms, so at most one case opens per game day.
            if (streak >= EthicsStreakDays && world.ContainmentProcedures.NetworkIsolation.LastEthicsCaseDay != world.GameDay)
            {
                world.ContainmentProcedures.NetworkIsolation.LastEthicsCaseDay = world.GameDay;
                EthicsSystem.OpenResearchOversight(world, "scp-079", "079 级联故障");
            }
        }
    }

    private static void TryRelayCascade(GameWorld world, Random rng, Scp079CascadeState state, int deltaMinutes, float multiplier)
    {
        // Relay events fire at least 90 game minutes apart.
        const long minIntervalMinutes = 90L;
        if (state.LastRelayCascadeMinute >= 0L && world.GameMinute - state.LastRelayCascadeMinute < minIntervalMinutes) return;

        // The base chance is 0.0008 per minute, scaled by breach severity and resonance but not by
        // joint research.
        double chance = 0.0008 * multiplier * deltaMinutes;
        if (rng.NextDouble() >= chance) return;

        // Candidates are finished power relay rooms; rooms still under construction are excluded.
        var relays = world.Site.AllRooms()
            .Where(p => p.Item1.DefinitionId == "room.power.relay" && !p.Item1.IsUnderConstruction)
            .Select(p => p.Item1)
            .ToList();
        if (relays.Count == 0) return;

        var relay = relays[rng.Next(relays.Count)];
        // Next(2, 5) yields 2 to 4 hours, so the relay is disabled for 120, 180 or 240 minutes.
        int durationHours = rng.Next(2, 5);
        EmpAftermathSystem.DisableRelay(world, relay.InstanceId, durationHours * 60, "079 级联故障");

        state.LastRelayCascadeMinute = world.GameMinute;
        state.RelayEventsToday++;
        CassieAlertHelper.Broadcast(world, "PWR-CASCADE-01", CassiePriority.Critical,
            "Cascade relay malfunction detected. Engineering dispatch required.",
            "pwr:cascade:01",
            cooldownMinutes: 180,
            holdSeconds: 5f);
    }

    /// <summary>
    /// Passing announced as false resets the state silently; the only call in this class passes
    /// true.
    /// </summary>
    private static void ClearCascade(GameWorld world, Scp079CascadeState state, bool announced)
    {
        state.Reset();
        if (!announced) return;
        world.AddEvent("079 级联故障", "SCP-079 已恢复合规收容，级联故障终止。", GameEventSeverity.Info);
        CassieAlertHelper.Broadcast(world, "NET-079-CLEAR", CassiePriority.Attention,
            "SCP-079 cascade failure cleared. Door and relay systems stabilizing.",
            "net:079:clear",
            cooldownMinutes: 120,
            holdSeconds: 5f);
    }
}

/// <summary>方向 3 — 地表气象</summary>
public sealed class SurfaceWeatherState
{
    /// <summary>
    /// A Kind of None means no weather; IsActive is derived from Kind alone.
    /// </summary>
    public SurfaceWeatherKind Kind { get; set; } = SurfaceWeatherKind.None;
    public int StartedDay { get; set; } = -1;
    /// <summary>
    /// ProcessActive ends the weather on the first tick where GameDay reaches this value.
    /// </summary>
    public int EndsAtDay { get; set; } = -1;
    public int LastCooldownDay { get; set; } = -1;
    /// <summary>
    /// Makes the start mail, event and broadcast go out once per weather period.
    /// </summary>
    public bool StartAlertSent { get; set; }
    public bool IsActive => Kind != SurfaceWeatherKind.None;

    public void Reset()
    {
        Kind = SurfaceWeatherKind.None;
        StartedDay = -1;
        EndsAtDay = -1;
        LastCooldownDay = -1;
        StartAlertSent = false;
    }
}

public static class SurfaceWeatherCrisisSystem
{
    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        if (deltaMinutes <= 0 || world.Outcome != GameOutcome.Playing) return;

        // While weather is active, every tick checks for the end day. New weather is rolled only
        // on day-boundary ticks with no active weather, so two periods never overlap.
        if (world.SurfaceWeather.IsActive)
        {
            ProcessActive(world);
            return;
        }

        if (world.GameMinute % 1440L != 0L) return;
        TryTrigger(world, rng);
    }

    public static bool IsActive(GameWorld world) => world.SurfaceWeather.IsActive;

    /// <summary>
    /// Heavy rain raises surface attention by 1.5, cuts mobility to 0.7 and closes the helipad; a
    /// heatwave affects only the silence-effect multiplier and the daily attention and fatigue
    /// changes.
    /// </summary>
    public static float GetSurfaceAttentionMultiplier(GameWorld world)
    {
        if (world.SurfaceWeather.Kind != SurfaceWeatherKind.HeavyRain) return 1f;
        return 1.5f;
    }

    public static float GetSurfaceMobilityMultiplier(GameWorld world)
    {
        if (world.SurfaceWeather.Kind != SurfaceWeatherKind.HeavyRain) return 1f;
        return 0.7f;
    }

    public static float GetSurfaceSilenceEffectMultiplier(GameWorld world)
    {
        if (world.SurfaceWeather.Kind != SurfaceWeatherKind.Heatwave) return 1f;
        return 1.2f;
    }

    public static bool IsHelipadOperational(GameWorld world)
    {
        if (world.SurfaceWeather.Kind == SurfaceWeatherKind.HeavyRain) return false;
        return true;
    }

    public static string GetStatusLabel(GameWorld world)
    {
        if (!world.SurfaceWeather.IsActive) return "";
        // Remaining days are floored at 0. Example: EndsAtDay 23 on day 21 shows 2.
        var left = Math.Max(0, world.SurfaceWeather.EndsAtDay - world.GameDay);
        return world.SurfaceWeather.Kind switch
        {
            SurfaceWeatherKind.HeavyRain => $"地表暴雨 · 剩余 {left} 日",
            SurfaceWeatherKind.Heatwave => $"地表热浪 · 剩余 {left} 日",
            _ => ""
        };
    }

    /// <summary>
    /// Also flags weather for forecasting when satellite attention is 40 or more, even with no
    /// weather active.
    /// </summary>
    public static bool IsForecastCandidate(GameWorld world) =>
        world.SurfaceWeather.IsActive || world.SatelliteAttention >= 40f;

    private static void TryTrigger(GameWorld world, Random rng)
    {
        var state = world.SurfaceWeather;
        // No weather can start before game day 15.
        if (world.GameDay < 15) return;
        if (world.GameDay - state.LastCooldownDay < 35
            && state.LastCooldownDay >= 0)
            return;

        // The daily base chance is 1%, or 1.4% at satellite attention of 40 or more, before the
        // coordinator scales it.
        double chance = 0.01;
        if (world.SatelliteAttention >= 40f)
            chance += 0.004;
        chance = RandomCrisisTriggerCoordinator.ScaleDailyChance(world, chance);

        if (rng.NextDouble() >= chance) return;
        // The coordinator is checked only after a successful roll; if it refuses, the roll is
        // discarded and nothing starts today.
        if (!RandomCrisisTriggerCoordinator.CanTriggerNewCrisisToday(world)) return;

        // 55% heavy rain, 45% heatwave.
        var kind = rng.NextDouble() < 0.55
            ? SurfaceWeatherKind.HeavyRain
            : SurfaceWeatherKind.Heatwave;

        // Next(3, 6) gives 3 to 5 days. Example: weather triggered on day 20 for 4 days gets
        // EndsAtDay 24 and clears on the first tick where GameDay is 24.
        int duration = rng.Next(3, 6);
        state.Kind = kind;
        state.StartedDay = world.GameDay;
        state.EndsAtDay = world.GameDay + duration;
        state.LastCooldownDay = world.GameDay;
        state.StartAlertSent = false;
        // Marks today with the coordinator after the state is set.
        RandomCrisisTriggerCoordinator.MarkTriggeredToday(world);

        SendStartAlert(world, kind, duration);
    }

    private static void ProcessActive(GameWorld world)
    {
        var state = world.SurfaceWeather;
        // Ending takes priority, so no daily effects apply on the tick that clears the weather.
        if (world.GameDay >= state.EndsAtDay)
        {
            ClearWeather(world);
            return;
        }

        // Each heatwave day-boundary tick adds 1.5 satellite attention, capped at 100, and applies
        // surface fatigue.
        if (state.Kind == SurfaceWeatherKind.Heatwave && world.GameMinute % 1440L == 0L)
        {
            world.SatelliteAttention = Math.Min(
                100f,
                world.SatelliteAttention + 1.5f);
            ApplySurfaceFatigue(world);
        }
    }

    private static void ApplySurfaceFatigue(GameWorld world)
    {
        // Only non-evacuated staff on the surface floor are affected; each gains 0.5 fatigue,
        // capped at 100.
        foreach (var staff in world.Personnel.Where(p => !p.Evacuated && p.Floor == SiteFloor.Surface))
            staff.Fatigue = Math.Min(100f, staff.Fatigue + 0.5f);
    }

    private static void SendStartAlert(GameWorld world, SurfaceWeatherKind kind, int duration)
    {
        var state = world.SurfaceWeather;
        if (state.StartAlertSent) return;
        state.StartAlertSent = true;

        // Any kind other than HeavyRain gets the heatwave text, and both kinds share the alert id
        // SUR-WTH-01.
        var (subject, body, cassie) = kind switch
        {
            SurfaceWeatherKind.HeavyRain => (
                "地表气象异常 — 持续性强降水",
                $"区域气象监测显示本站地表将出现 {duration} 游戏日强降雨。\n\n" +
                "· GATE/停机坪活动卫星关注度系数上升\n" +
                "· 地表 MTF 装甲车入场延迟\n" +
                "· 停机坪起降暂停\n\n" +
                "建议降低地表活动或启动伪装层加固。",
                "SUR-WTH-01"),
            _ => (
                "地表气象异常 — 极端热浪",
                $"区域气象监测显示本站地表将出现 {duration} 游戏日极端高温。\n\n" +
                "· 红外卫星侦测关注度日增\n" +
                "· 地表在岗人员疲劳加速\n" +
                "· 地表静默协议效果增强\n\n" +
                "建议控制 GATE/停机坪活动并评估伪装层。",
                "SUR-WTH-01"),
        };

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.weather.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = subject,
            Body = body,
            GameMinute = world.GameMinute
        });
        world.AddEvent("地表气象",
            kind == SurfaceWeatherKind.HeavyRain ? "地表进入强降雨周期。" : "地表进入极端热浪周期。",
            GameEventSeverity.Warning);
        // The CASSIE text depends on the kind and carries a one-day cooldown.
        CassieAlertHelper.Broadcast(world, cassie, CassiePriority.Warning,
            kind == SurfaceWeatherKind.HeavyRain
                ? "Surface weather alert: heavy precipitation. Limit GATE and helipad activity."
                : "Surface weather alert: extreme heat. Infrared surveillance risk elevated.",
            "sur:wth:01",
            cooldownMinutes: 1440,
            holdSeconds: 5f);
    }

    private static void ClearWeather(GameWorld world)
    {
        // The guard keeps a clear with no active weather from resetting or announcing anything.
        if (!world.SurfaceWeather.IsActive) return;
        world.SurfaceWeather.Reset();
        world.AddEvent("地表气象", "极端气象周期已结束。", GameEventSeverity.Info);
        CassieAlertHelper.Broadcast(world, "SUR-WTH-CLR", CassiePriority.Routine,
            "Surface weather advisory cleared.",
            "sur:wth:clr",
            cooldownMinutes: 4320,
            holdSeconds: 5f);
    }
}

/// <summary>方向 4 — 时间循环异常</summary>
public sealed class TimeLoopCrisisState
{
    /// <summary>
    /// Phase starts at None, and Reset returns it there.
    /// </summary>
    public TimeLoopCrisisPhase Phase { get; set; } = TimeLoopCrisisPhase.None;
    /// <summary>
    /// These minute fields hold the hint, activation and deadline times; -1 means unset.
    /// </summary>
    public long HintMinute { get; set; } = -1L;
    public long ActiveMinute { get; set; } = -1L;
    public long DeadlineMinute { get; set; } = -1L;
    public bool Completed { get; set; }
    /// <summary>
    /// ChoiceTaken records whether a resolution has been picked; Choice stays None until then.
    /// </summary>
    public bool ChoiceTaken { get; set; }
    public TimeLoopResolutionChoice Choice { get; set; } = TimeLoopResolutionChoice.None;
    public bool DuplicateEventLogged { get; set; }

    /// <summary>
    /// Returns every field to its initial value, including the phase, the choice and the
    /// logged-duplicate flag.
    /// </summary>
    public void Reset()
    {
        Phase = TimeLoopCrisisPhase.None;
        HintMinute = -1L;
        ActiveMinute = -1L;
        DeadlineMinute = -1L;
        Completed = false;
        ChoiceTaken = false;
        Choice = TimeLoopResolutionChoice.None;
        DuplicateEventLogged = false;
    }
}
