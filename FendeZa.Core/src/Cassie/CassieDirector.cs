/*
 * Keeps CASSIE's announcement queue in priority order, along with per-key announcement and
 * response cooldowns and the IDs of game events already handled. Game events enter through
 * OnGameEvent and are translated. Critical ones go straight to the front, and the rest pass a
 * cooldown check and then priority insertion. Each tick, ObserveAndQueue compares facility state
 * with the previous snapshot to announce changes, and ExecuteResponses hands off to
 * CassieResponseSystem. Both set _tickWorld for the duration, so cooldowns pick up the redundancy
 * and fatigue multipliers. Consumers pull items with TryTakeNext or TryPreempt, and cooldowns and
 * seen IDs can be exported and restored.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Cassie;

public sealed class CassieDirector
{
    /// <summary>
    /// InsertByPriority keeps this in descending priority order, with equal priorities first-in
    /// first-out. RequeueFront and EnqueueImmediate place items at the head regardless of priority.
    /// </summary>
    private readonly Queue<CassieAnnouncement> _queue = new();
    /// <summary>
    /// Maps each announcement cooldown key to the game minute it was last accepted.
    /// </summary>
    private readonly Dictionary<string, long> _cooldowns = new();
    /// <summary>
    /// IDs of game events already translated, so a repeated event is ignored.
    /// </summary>
    private readonly HashSet<Guid> _seenEventIds = new();
    /// <summary>
    /// Facility values from the previous observation; announcements fire on changes measured
    /// against it.
    /// </summary>
    private FacilitySnapshot _snapshot = new();
    private int _lastReportedDay;
    /// <summary>
    /// Set only while ObserveAndQueue or ExecuteResponses is running. When it is null, cooldowns
    /// use their base length without multipliers.
    /// </summary>
    private GameWorld? _tickWorld;

    public bool Enabled { get; set; } = true;
    public CassieResponseState ResponseState { get; } = new();
    private readonly Dictionary<string, long> _responseCooldowns = new();
    /// <summary>
    /// Until SetHistoryContext supplies a world, queued announcements are not recorded in command
    /// history.
    /// </summary>
    private GameWorld? _historyWorld;

    public void SetHistoryContext(GameWorld world) => _historyWorld = world;

    public CassieAnnouncement? TryTakeNext()
    {
        if (_queue.Count == 0) return null;
        return _queue.Dequeue();
    }

    /// <summary>高优先级公告可打断低优先级播报。</summary>
    public CassieAnnouncement? TryPreempt(CassiePriority playingPriority)
    {
        if (_queue.Count == 0) return null;
        var queued = _queue.Peek();
        // Only strictly higher priority preempts, so an item of equal priority waits. Only the
        // queue head is examined.
        if ((int)queued.Priority <= (int)playingPriority) return null;
        return _queue.Dequeue();
    }

    public void RequeueFront(CassieAnnouncement announcement)
    {
        // Rebuilds the queue with the announcement first. This bypasses priority order, cooldowns
        // and the Backup-mode filter.
        var items = _queue.ToList();
        _queue.Clear();
        _queue.Enqueue(announcement);
        foreach (var item in items)
            _queue.Enqueue(item);
    }

    public int PendingCount => _queue.Count;
    public bool IsLockdownActive { get; set; }
    public bool IsManualLockdown { get; set; }
    public bool HasPlayedStartupAnnouncement { get; set; }

    public void Reset()
    {
        // Reset adds the flags and response state on top of ClearTransientState, which keeps
        // Enabled and the lockdown flags.
        ClearTransientState();
        Enabled = true;
        IsLockdownActive = false;
        IsManualLockdown = false;
        HasPlayedStartupAnnouncement = false;
        ResponseState.Reset();
    }

    /// <summary>清除队列与冷却等瞬时状态。</summary>
    public void ClearTransientState()
    {
        _queue.Clear();
        _cooldowns.Clear();
        _seenEventIds.Clear();
        _responseCooldowns.Clear();
        // A fresh snapshot holds zeros and false. The next observation therefore compares against
        // those, and it can announce conditions that already exist, such as a negative balance
        // crossing below 0.
        _snapshot = new FacilitySnapshot();
        _lastReportedDay = 0;
    }

    public void Enqueue(CassieAnnouncement announcement, string cooldownKey, int cooldownMinutes = 0)
    {
        if (!Enabled) return;
        // A positive cooldownMinutes drops the item if the same key was accepted within the
        // effective cooldown. Zero skips the check but still stamps the minute.
        if (cooldownMinutes > 0 && IsOnCooldown(cooldownKey, announcement.GameMinute, cooldownMinutes))
            return;

        // The minute is stamped before InsertByPriority, which can still discard a Routine item in
        // Backup mode.
        _cooldowns[cooldownKey] = announcement.GameMinute;
        InsertByPriority(announcement);
    }

    public void EnqueueImmediate(CassieAnnouncement announcement)
    {
        if (!Enabled) return;
        // No cooldown and no Backup filter apply here. History is recorded directly because
        // InsertByPriority is skipped.
        RequeueFront(announcement);
        if (_historyWorld != null)
            CassieCommandHistorySystem.RecordFromAnnouncement(_historyWorld, announcement, "Announcement");
    }

    public void OnGameEvent(GameWorld world, GameEvent evt)
    {
        // Because of short-circuiting, events that arrive while disabled are not marked seen.
        // HashSet.Add returns false for a repeated ID, so each event is handled once.
        if (!Enabled || !_seenEventIds.Add(evt.Id)) return;
        if (evt.Title == "站点就绪" && HasPlayedStartupAnnouncement) return;

        var announcement = CassieEventTranslator.Translate(world, evt);
        if (announcement == null) return;
        // The startup code marks startup as played, so later ready events are skipped by the title
        // check above.
        if (announcement.Code == "FAC-00")
            HasPlayedStartupAnnouncement = true;

        // Critical and higher skip the cooldown and jump the queue.
        if (announcement.Priority >= CassiePriority.Critical)
        {
            EnqueueImmediate(announcement);
            return;
        }

        // The cooldown key is per event title. Titles missing from GetEventCooldown get 0 and are
        // never throttled.
        Enqueue(announcement, "event:" + evt.Title, GetEventCooldown(evt.Title));
    }

    public void ExecuteResponses(GameWorld world, int deltaMinutes)
    {
        if (!Enabled) return;
        _tickWorld = world;
        // The finally block clears _tickWorld even if the response system throws, so later
        // cooldown checks do not use a stale world.
        try { CassieResponseSystem.ExecuteResponses(world, this, deltaMinutes); }
        finally { _tickWorld = null; }
    }

    public void ApplyOfflineEffects(GameWorld world)
    {
        // While the facility protocol or warhead evacuation is active, going offline changes
        // nothing.
        if (world.FacilityProtocol.Active || world.WarheadProtocol.EvacuationActive)
            return;
        IsLockdownActive = false;
        IsManualLockdown = false;
        CassieResponseSystem.ClearShelterDirectives(world);
        CassieResponseSystem.ClearInterceptDirectives(world);
        CassieIsolationResponse.ReleaseAllSealed(this);

        // Only staff carrying a directive are touched. Those left Resting or Patrolling return to
        // Working, while other states are kept.
        foreach (var staff in world.Personnel)
        {
            if (staff.CassieDirective == CassieDirective.None)
                continue;

            staff.CassieDirective = CassieDirective.None;
            staff.InterceptTargetInstanceId = null;
            if (staff.State is PersonnelState.Resting or PersonnelState.Patrolling)
                staff.State = PersonnelState.Working;
        }
    }

    public void ObserveAndQueue(GameWorld world, int deltaMinutes)
    {
        if (!Enabled) return;
        _tickWorld = world;
        try
        {
            ObserveFacilityState(world);
            CassieResponseSystem.ObserveResponses(world, this);
        }
        finally { _tickWorld = null; }
    }

    public bool IsOnResponseCooldown(string key, long minute, int cooldownMinutes)
    {
        if (!_responseCooldowns.TryGetValue(key, out var last))
            return false;
        // Same rule as announcement cooldowns, but kept in a separate dictionary with its own
        // keys.
        return minute - last < EffectiveCooldown(cooldownMinutes);
    }

    public void MarkResponseCooldown(string key, long minute)
        => _responseCooldowns[key] = minute;

    public CassieAnnouncement? DequeueNext() => TryTakeNext();

    public void ClearCurrent() { }

    private void ObserveFacilityState(GameWorld world)
    {
        var minute = world.GameMinute;
        // Positive when consumption exceeds generation.
        var powerDeficit = world.PowerConsumed - world.PowerGenerated;
        var unpowered = CountUnpoweredContainment(world);
        var looseScp = ScpBreachQuery.CountRoamingEntities(world);
        var objectFailures = ScpBreachQuery.CountInPlaceFailures(world);
        var securityStaff = world.Personnel.Count(p => p.Type == PersonnelType.Security);

        // Fires only on the transition into deficit. It is critical when the deficit exceeds
        // generation: 150 consumed against 60 generated gives a deficit of 90, which is more than
        // 60.
        if (!_snapshot.PowerDeficitActive && powerDeficit > 0)
        {
            Enqueue(new CassieAnnouncement
            {
                Code = "PWR-01",
                Headline = "注意。",
                Message = powerDeficit > world.PowerGenerated
                    ? $"站点电力严重不足，缺口 {powerDeficit} 单位。收容与安保系统可能失效。"
                    : $"站点电力供应不足，当前缺口 {powerDeficit} 单位。请检查发电机与中继网络。",
                Priority = powerDeficit > world.PowerGenerated ? CassiePriority.Critical : CassiePriority.Warning,
                GameMinute = minute,
                HoldSeconds = 6f,
            }, "pwr:deficit", cooldownMinutes: 240);
        }
        else if (_snapshot.PowerDeficitActive && powerDeficit <= 0)
        {
            // Fires only on the transition out of deficit.
            Enqueue(new CassieAnnouncement
            {
                Code = "PWR-02",
                Headline = "通知。",
                Message = "站点电力供应已恢复至正常水平。",
                Priority = CassiePriority.Attention,
                GameMinute = minute,
                HoldSeconds = 4f,
            }, "pwr:restored", cooldownMinutes: 30);
        }

        // Fires only when the unpowered count rises; a steady or falling count is silent.
        if (unpowered > _snapshot.UnpoweredContainmentCount && unpowered > 0)
        {
            Enqueue(new CassieAnnouncement
            {
                Code = "CNT-01",
                Headline = "警告。",
                Message = unpowered == 1
                    ? "检测到 1 处收容单元失去电力供应，收容完整性面临风险。"
                    : $"检测到 {unpowered} 处收容单元失去电力供应，请立即排查。",
                Priority = CassiePriority.Emergency,
                GameMinute = minute,
                HoldSeconds = 7f,
            }, "cnt:unpowered", cooldownMinutes: 120);
        }

        if (looseScp > _snapshot.LooseScpCount && looseScp > 0)
        {
            // Names up to three entities, falling back to the definition ID when the registry has
            // no entry. A suffix is added when more entities are loose than were named.
            var names = ScpBreachQuery.GetRoamingEntities(world)
                .Select(e => world.ScpRegistry.Get(e.ScpDefinitionId)?.Name ?? e.ScpDefinitionId)
                .Take(3)
                .ToList();
            var nameList = string.Join("、", names);
            var more = looseScp > names.Count ? " 等" : "";

            // Goes to the front with no cooldown, so every rise in the loose count is announced.
            EnqueueImmediate(new CassieAnnouncement
            {
                Code = "CNT-03",
                Headline = "紧急通报。",
                Message = securityStaff > 0
                    ? $"站点内检测到未收容异常实体：{nameList}{more}。安保部队正在响应。"
                    : $"站点内检测到未收容异常实体：{nameList}{more}。安保编制不足，请立即调配。",
                Priority = CassiePriority.Critical,
                GameMinute = minute,
                HoldSeconds = 8f,
            });
        }

        if (objectFailures > 0 && objectFailures > _snapshot.ObjectFailureCount)
        {
            // Empty names are filtered out, so the list may be shorter than the failure count or
            // even empty.
            var failedNames = ScpBreachQuery.GetInPlaceFailures(world)
                .Select(r => world.ScpRegistry.Get(r.AssignedScpId ?? "")?.Name ?? r.AssignedScpId)
                .Where(n => !string.IsNullOrEmpty(n))
                .Take(3)
                .ToList();
            var objList = string.Join("、", failedNames);
            Enqueue(new CassieAnnouncement
            {
                Code = "OBJ-FAIL-01",
                Headline = "警告。",
                Message = $"收容失效物品/装置：{objList}。请就地封存/复位。",
                Priority = CassiePriority.Warning,
                GameMinute = minute,
                HoldSeconds = 6f,
            }, "obj:fail:observe", cooldownMinutes: 120);
        }

        // Only one threat branch fires per tick. A rise to 8 or more is critical; otherwise a jump
        // of at least 2 warns; otherwise a drop to 4 or below notifies. For example, going from 5
        // to 7 gives THR-01, and going from 7 to 8 gives THR-02.
        if (world.SiteThreatLevel >= 8 && world.SiteThreatLevel > _snapshot.ThreatLevel)
        {
            Enqueue(new CassieAnnouncement
            {
                Code = "THR-02",
                Headline = "紧急通报。",
                Message = $"站点威胁等级已升至 {world.SiteThreatLevel} 级。建议启动应急协议并限制非必要人员活动。",
                Priority = CassiePriority.Critical,
                GameMinute = minute,
                HoldSeconds = 7f,
            }, "thr:critical", cooldownMinutes: 360);
        }
        else if (world.SiteThreatLevel - _snapshot.ThreatLevel >= 2)
        {
            Enqueue(new CassieAnnouncement
            {
                Code = "THR-01",
                Headline = "警告。",
                Message = $"站点威胁等级上升至 {world.SiteThreatLevel} 级，请加强巡查与收容检查。",
                Priority = CassiePriority.Warning,
                GameMinute = minute,
                HoldSeconds = 5f,
            }, "thr:elevated", cooldownMinutes: 180);
        }
        else if (world.SiteThreatLevel < _snapshot.ThreatLevel && world.SiteThreatLevel <= 4)
        {
            Enqueue(new CassieAnnouncement
            {
                Code = "THR-03",
                Headline = "通知。",
                Message = $"站点威胁等级已降至 {world.SiteThreatLevel} 级，态势趋于稳定。",
                Priority = CassiePriority.Attention,
                GameMinute = minute,
                HoldSeconds = 4f,
            }, "thr:reduced", cooldownMinutes: 120);
        }

        // Both finance alerts fire on crossing a threshold downward, and overdraft takes
        // precedence over the 50000 low-reserve warning.
        if (world.Balance < 0 && _snapshot.Balance >= 0)
        {
            Enqueue(new CassieAnnouncement
            {
                Code = "FIN-02",
                Headline = "紧急通报。",
                Message = "站点财政已透支。O5 议会可能介入审查，请立即削减开支或申请拨款。",
                Priority = CassiePriority.Critical,
                GameMinute = minute,
                HoldSeconds = 7f,
            }, "fin:negative", cooldownMinutes: 1440);
        }
        else if (world.Balance < 50000m && _snapshot.Balance >= 50000m)
        {
            Enqueue(new CassieAnnouncement
            {
                Code = "FIN-01",
                Headline = "注意。",
                Message = "站点储备资金低于安全阈值，请审查月度支出与收入结构。",
                Priority = CassiePriority.Warning,
                GameMinute = minute,
                HoldSeconds = 5f,
            }, "fin:low", cooldownMinutes: 4320);
        }

        // Fires when security staff drop to zero while loose entities remain.
        if (looseScp > 0 && securityStaff == 0 && _snapshot.SecurityCount > 0)
        {
            EnqueueImmediate(new CassieAnnouncement
            {
                Code = "SEC-01",
                Headline = "紧急通报。",
                Message = "安保岗位无人值守，且站点内存在失控异常实体。请立即补编安保力量。",
                Priority = CassiePriority.Critical,
                GameMinute = minute,
                HoldSeconds = 8f,
            });
        }

        // The snapshot is replaced only after every comparison, so all checks compare against the
        // previous tick's values.
        _snapshot = new FacilitySnapshot
        {
            PowerDeficitActive = powerDeficit > 0,
            UnpoweredContainmentCount = unpowered,
            LooseScpCount = looseScp,
            ObjectFailureCount = objectFailures,
            ThreatLevel = world.SiteThreatLevel,
            Balance = world.Balance,
            SecurityCount = securityStaff,
        };
    }

    public static int CountUnpoweredContainment(GameWorld world)
    {
        var count = 0;
        foreach (var room in world.GetAllRooms())
        {
            var definition = world.RoomRegistry.GetRoom(room.DefinitionId);
            // Counts containment-tagged rooms that have an assigned SCP ID and no power. Rooms
            // with an unknown definition are skipped.
            if (definition == null || !definition.Tags.HasFlag(RoomTags.Containment))
                continue;
            if (string.IsNullOrEmpty(room.AssignedScpId) || room.Powered)
                continue;
            count++;
        }
        return count;
    }

    private void InsertByPriority(CassieAnnouncement announcement)
    {
        // In Backup mode, Routine items are discarded without a history record.
        if (ResponseState.NodeMode == CassieNodeMode.Backup
            && announcement.Priority == CassiePriority.Routine)
        {
            return;
        }

        // History is also recorded on this empty-queue path.
        if (_queue.Count == 0)
        {
            _queue.Enqueue(announcement);
            if (_historyWorld != null)
                CassieCommandHistorySystem.RecordFromAnnouncement(_historyWorld, announcement, "Announcement");
            return;
        }

        // The new item goes before the first item of strictly lower priority. For example, a
        // Warning added to [Critical, Warning, Attention] lands after the existing Warning and
        // before Attention.
        var items = _queue.ToList();
        _queue.Clear();
        var inserted = false;
        foreach (var existing in items)
        {
            if (!inserted && announcement.Priority > existing.Priority)
            {
                _queue.Enqueue(announcement);
                inserted = true;
            }
            _queue.Enqueue(existing);
        }
        if (!inserted)
            _queue.Enqueue(announcement);

        if (_historyWorld != null)
            CassieCommandHistorySystem.RecordFromAnnouncement(_historyWorld, announcement, "Announcement");
    }

    private bool IsOnCooldown(string key, long minute, int cooldownMinutes)
    {
        if (!_cooldowns.TryGetValue(key, out var last))
            return false;
        return minute - last < EffectiveCooldown(cooldownMinutes);
    }

    /// <summary>
    /// Multiplies the base by the redundancy and fatigue multipliers and rounds up. For example, 30
    /// minutes with multipliers 1.5 and 1.0 gives 45.
    /// </summary>
    private int EffectiveCooldown(int cooldownMinutes)
    {
        if (_tickWorld == null)
            return cooldownMinutes;

        var redundancy = CassieNodeRedundancySystem.GetResponseCooldownMultiplier(_tickWorld);
        var fatigue = CassieLockdownFatigueSystem.GetFatigueCooldownMultiplier(_tickWorld);
        return (int)Math.Ceiling(cooldownMinutes * (redundancy * fatigue));
    }

    private static int GetEventCooldown(string title) => title switch
    {
        "站点就绪" => int.MaxValue / 2,
        "建造完成" or "拆除完成" => 15,
        "收容分配" => 30,
        "研究开始" => 45,
        _ => 0
    };

    public int GetLastReportedDay() => _lastReportedDay;

    /// <summary>
    /// Returns copies, so callers cannot change the live cooldown state.
    /// </summary>
    public Dictionary<string, long> ExportCooldowns() => new(_cooldowns);

    public Dictionary<string, long> ExportResponseCooldowns() => new(_responseCooldowns);

    public List<Guid> ExportSeenEventIds() => _seenEventIds.ToList();

    public void RestorePersistentState(
        int lastReportedDay,
        IReadOnlyDictionary<string, long>? cooldowns,
        IReadOnlyDictionary<string, long>? responseCooldowns,
        IReadOnlyCollection<Guid>? seenEventIds)
    {
        // Each collection is replaced, not merged, and a null argument leaves it empty. The queue
        // and snapshot are untouched, and a negative day is clamped to 0.
        _lastReportedDay = Math.Max(0, lastReportedDay);
        _cooldowns.Clear();
        if (cooldowns != null)
            foreach (var kv in cooldowns)
                _cooldowns[kv.Key] = kv.Value;

        _responseCooldowns.Clear();
        if (responseCooldowns != null)
            foreach (var kv in responseCooldowns)
                _responseCooldowns[kv.Key] = kv.Value;

        _seenEventIds.Clear();
        if (seenEventIds != null)
            foreach (var id in seenEventIds)
                _seenEventIds.Add(id);
    }

    /// <summary>
    /// Values from the previous ObserveFacilityState call, compared with the current ones to detect
    /// transitions.
    /// </summary>
    private sealed class FacilitySnapshot
    {
        public bool PowerDeficitActive;
        public int UnpoweredContainmentCount;
        public int LooseScpCount;
        public int ObjectFailureCount;
        public int ThreatLevel;
        public decimal Balance;
        public int SecurityCount;
    }
}
