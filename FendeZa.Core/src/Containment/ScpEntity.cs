/*
 * Describes an SCP's static definition, a runtime map instance that keeps a short position trail,
 * and a registry keyed by definition Id. Register normalizes each definition before storing it. It
 * infers the entity kind and fills an empty room Id, an unset zone and an empty containment
 * measure list from helper lookups. It also adds the Predatory flag by threat rules. It stores a
 * modified copy, so Get returns the normalized record, not the caller's object. Map instances
 * refer to a definition only through its Id string, which links them to the registry.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Containment;

/// <summary>
/// SCP（Secure, Contain, Protect）定义 — 生物类/物件类/概念类的完整描述
/// </summary>
public sealed record ScpDefinition
{
    /// <summary>SCP 编号（如 "SCP-049", "SCP-173"）</summary>
    public required string Id { get; init; }

    /// <summary>SCP 名称</summary>
    public required string Name { get; init; }

    /// <summary>物件类型（Safe/Euclid/Keter/Thaumiel）</summary>
    public required string ObjectClass { get; init; }

    /// <summary>威胁等级（1-5）</summary>
    public int ThreatLevel { get; init; }

    /// <summary>容器等级需求（1+）</summary>
    public int RequiredContainmentLevel { get; init; }

    /// <summary>描述</summary>
    public string Description { get; init; } = "";

    /// <summary>SCP-级容器手册文本（Euclid / Keter / Thaumiel 使用）</summary>
    public string ContainmentProcedures { get; init; } = "";

    /// <summary>研究里程碑（完成后解锁更多信息/效果）</summary>
    public int[] ResearchMilestones { get; init; } = new[] { 200, 600, 1500, 3500 };

    /// <summary>SCP 专属房间 ID（如 "D-049", "D-173"）</summary>
    public string DedicatedRoomId { get; init; } = "";

    /// <summary>偏好所在区域（不指定则根据 ObjectClass 自动分配）</summary>
    public SiteZone PreferredZone { get; init; }

    /// <summary>Mod ID（用于模式校验：非 Mod SCP 不能放入 Mod 容器）</summary>
    public string? ModId { get; init; }

    /// <summary>行为标志</summary>
    public ScpBehaviorFlags BehaviorFlags { get; init; }

    /// <summary>实体类型（实体/物件/设备）；为 Unknown 时注册时推断</summary>
    public ScpEntityKind EntityKind { get; init; }

    /// <summary>移动方式 — 决定是否寻路</summary>
    public ScpMovementKind MovementKind { get; init; }

    /// <summary>受控状态下的速度倍率</summary>
    public float ContainedSpeedMultiplier { get; init; } = 1.0f;

    /// <summary>脱逃状态下的速度倍率</summary>
    public float LooseSpeedMultiplier { get; init; } = 1.0f;

    /// <summary>无拥抱时的平静速度倍率</summary>
    public float CalmSpeedMultiplier { get; init; } = 0.15f;

    /// <summary>发怒速度倍率</summary>
    public float EnragedSpeedMultiplier { get; init; } = 3.5f;

    /// <summary>潜伏状态速度倍率</summary>
    public float LurkSpeedMultiplier { get; init; } = 0.5f;

    /// <summary>狩猎状态速度倍率</summary>
    public float HuntSpeedMultiplier { get; init; } = 2.2f;

    /// <summary>发怒是否会摧毁可破坏门</summary>
    public bool BreaksDoorsWhenEnraged { get; init; }

    /// <summary>可穿墙（SCP-106）</summary>
    public bool PhasesThroughClosedDoors { get; init; }

    /// <summary>此 SCP 需要的容器措施 ID 列表（要求全部满足）</summary>
    public string[] ContainmentMeasureIds { get; init; } = Array.Empty<string>();

    /// <summary>能否在核弹头引爆中存活</summary>
    public bool CanSurviveWarhead { get; init; }

    /// <summary>是否需要模因防护房间</summary>
    public bool RequiresMemeticRoom { get; init; }

    /// <summary>是否需要网络隔离房间</summary>
    public bool RequiresNetworkIsolatedRoom { get; init; }

    /// <summary>是否需要相邻生物密封设施</summary>
    public bool RequiresBioSealedAdjacency { get; init; }

    /// <summary>是否需要相邻声学阻尼设施</summary>
    public bool RequiresAcousticDampeningAdjacency { get; init; }

    /// <summary>是否需要地下水监测</summary>
    public bool RequiresGroundwaterMonitoring { get; init; }

    /// <summary>是否需要冷链</summary>
    public bool RequiresColdChain { get; init; }

    /// <summary>是否需要活体回收</summary>
    public bool RequiresLiveRecovery { get; init; }

    /// <summary>是否需要定期进行 D 级测试</summary>
    public bool RequiresPeriodicDClassTest { get; init; }

    /// <summary>D 级测试间隔天数</summary>
    public int DClassTestIntervalDays { get; init; } = 21;

    /// <summary>偏好D级背景</summary>
    public DClassBackground PreferredTestBackground { get; init; }
}

/// <summary>
/// 实体类型推断辅助。
/// </summary>
public static class ScpEntityKindHelper
{
    /// <summary>
    /// 若未显式指定 EntityKind，则根据移动方式与行为标志推断。
    /// NetworkBound → Apparatus；Stationary + MemeticHazard + 需要记忆抗制房 → Entity；其他 Stationary → Object；其余 → Entity。
    /// </summary>
    public static ScpEntityKind InferEntityKind(ScpDefinition scp)
    {
        // Any other kind wins; Entity, the default, counts as unset, so an explicit Entity is
        // inferred too.
        if (scp.EntityKind != ScpEntityKind.Entity) return scp.EntityKind;

        // NetworkBound is tested before any flag, so such an SCP becomes Apparatus whatever its
        // behavior flags say.
        if (scp.MovementKind == ScpMovementKind.NetworkBound) return ScpEntityKind.Apparatus;
        if (scp.MovementKind == ScpMovementKind.Stationary)
        {
            // Both conditions must hold: a stationary memetic SCP without RequiresMemeticRoom
            // still falls through to Object.
            if (scp.BehaviorFlags.HasFlag(ScpBehaviorFlags.MemeticHazard) && scp.RequiresMemeticRoom)
                return ScpEntityKind.Entity;
            return ScpEntityKind.Object;
        }

        // Covers every movement kind other than NetworkBound and Stationary.
        return ScpEntityKind.Entity;
    }
}

/// <summary>
/// SCP 在地图上的运行时实体实例
/// </summary>
public sealed class ScpMapEntity
{
    /// <summary>
    /// Fixed capacity of both trail arrays; TrailCount never exceeds it.
    /// </summary>
    public const int TrailLength = 8;

    /// <summary>关联的 ScpDefinition.Id</summary>
    public required string ScpDefinitionId { get; init; }

    /// <summary>实例唯一 ID</summary>
    public Guid InstanceId { get; init; } = Guid.NewGuid();

    /// <summary>数据包绑定 ID（null = 主 SCP）</summary>
    public Guid? PackId { get; set; }

    /// <summary>当前所在楼层</summary>
    public SiteFloor Floor { get; set; } = SiteFloor.Middle;

    /// <summary>当前位置 X</summary>
    public float PosX { get; set; }

    /// <summary>当前位置 Y</summary>
    public float PosY { get; set; }

    /// <summary>目标位置 X（走向）</summary>
    public float TargetX { get; set; }

    /// <summary>目标位置 Y（走向）</summary>
    public float TargetY { get; set; }

    /// <summary>是否已脱逃/不受控</summary>
    public bool IsLoose { get; set; }

    /// <summary>是否处于化学休眠受控状态</summary>
    public bool IsChemStasis { get; set; }

    /// <summary>脱逃开始的游戏分钟数</summary>
    public long LooseSinceMinute { get; set; }

    /// <summary>突破后混乱窗口结束的游戏分钟</summary>
    public long BreachChaosUntilMinute { get; set; }

    /// <summary>逃脱阶段（0=未逃脱, 1=第一阶段, 2=第二阶段, 3=全面逃脱）</summary>
    public int EscalationStage { get; set; }

    /// <summary>移动状态</summary>
    public ScpMovementPhase MovementPhase { get; set; }

    /// <summary>发怒结束游戏分钟（0 = 不在发怒）</summary>
    public long EnragedUntilMinute { get; set; }

    /// <summary>目击求助结束游戏分钟</summary>
    public long DistressUntilMinute { get; set; }

    /// <summary>目击者 ID（目击-求助槽：主）</summary>
    public Guid? PrimaryWitnessId { get; set; }

    /// <summary>目击者 ID（目击-求助槽：副）</summary>
    public Guid? SecondaryWitnessId { get; set; }

    /// <summary>瞬移冷却（SCP-173 等 Warp 类）</summary>
    public float TeleportCooldown { get; set; }

    /// <summary>不规则路径冷却</summary>
    public float ErraticCooldown { get; set; }

    /// <summary>狩猎目标的人员 ID</summary>
    public Guid? HuntTargetPersonId { get; set; }

    /// <summary>当前所在容器房间 ID（运行时同步）</summary>
    public Guid? ContainmentRoomId { get; set; }

    /// <summary>位置踪迹环形缓冲（最近 N 步）</summary>
    public float[] TrailX { get; } = new float[TrailLength];

    /// <summary>位置踪迹环形缓冲（Y）</summary>
    public float[] TrailY { get; } = new float[TrailLength];

    /// <summary>踪迹当前填充长度</summary>
    public int TrailCount { get; set; }

    /// <summary>记录实体的最新位置</summary>
    public void RecordTrailPosition()
    {
        // Fill phase: until eight positions exist, each call appends at index TrailCount, so index
        // 0 holds the oldest sample and TrailCount - 1 the newest.
        if (TrailCount < TrailLength)
        {
            TrailX[TrailCount] = PosX;
            TrailY[TrailCount] = PosY;
            TrailCount++;
        }
        else
        {
            // 移位，丢弃最旧
            for (int i = 0; i < TrailLength - 1; i++)
            {
                // Once full, every call shifts all entries one slot toward index 0 instead of
                // wrapping an index, keeping oldest-first order. After the ninth call the first
                // position is gone and samples 2 to 9 sit at indices 0 to 7.
                TrailX[i] = TrailX[i + 1];
                TrailY[i] = TrailY[i + 1];
            }

            TrailX[TrailLength - 1] = PosX;
            TrailY[TrailLength - 1] = PosY;
        }
    }

    /// <summary>重置踪迹缓冲（在 TP 或其他大跳跃时调用）</summary>
    public void ClearTrail()
    {
        // Only the count is reset; old values stay in the arrays until later calls overwrite them,
        // so readers must stop at TrailCount.
        TrailCount = 0;
    }
}

/// <summary>
/// SCP 注册表 — 管理所有已定义的 SCP
/// </summary>
public sealed class ScpRegistry
{
    /// <summary>
    /// Keyed by ScpDefinition.Id with the default case-sensitive string comparison.
    /// </summary>
    private readonly Dictionary<string, ScpDefinition> _scps = new();

    /// <summary>
    /// A read-only view of the live dictionary, so it reflects later Register and Unregister calls.
    /// </summary>
    public IReadOnlyDictionary<string, ScpDefinition> All => _scps;

    public void Register(ScpDefinition scp)
    {
        // A duplicate Id throws rather than replacing the entry; call Unregister first to redefine
        // an SCP.
        if (_scps.ContainsKey(scp.Id)) throw new InvalidOperationException(
            $"SCP ID 已存在: {scp.Id}");

        // Computed from the caller's record before the copy is built, so the stored EntityKind is
        // never the unset default unless inference yields Entity.
        var inferredEntityKind = ScpEntityKindHelper.InferEntityKind(scp);

        // Null and empty both count as unset and derive the room Id from the SCP Id.
        var dedicatedRoomId = string.IsNullOrEmpty(scp.DedicatedRoomId)
            ? ScpZoneHelper.GetDedicatedRoomId(scp.Id)
            : scp.DedicatedRoomId;
        // The zero value of SiteZone counts as unset, so a definition that asks for that zone
        // explicitly still gets the helper's choice from ObjectClass and ThreatLevel.
        var preferredZone = scp.PreferredZone == default
            ? ScpZoneHelper.GetPreferredZone(scp.ObjectClass, scp.ThreatLevel)
            : scp.PreferredZone;

        // The with-expression stores a new record; the caller's instance keeps its original
        // values. An empty measure list is replaced by the built-in lookup for this Id.
        _scps[scp.Id] = scp with
        {
            EntityKind = inferredEntityKind,
            DedicatedRoomId = dedicatedRoomId,
            PreferredZone = preferredZone,
            ContainmentMeasureIds = scp.ContainmentMeasureIds.Length > 0
                ? scp.ContainmentMeasureIds
                : BuiltinContainmentMeasures.GetMeasureIdsForScp(scp.Id),
            BehaviorFlags = ApplyPredatoryFlag(scp.BehaviorFlags, scp.ThreatLevel),
        };
    }

    /// <summary>
    /// Rules are checked in order, and the first match decides. With flags set to none, threat 4
    /// adds Predatory and threat 3 leaves flags unchanged. MoraleBoost without AggressiveEntity
    /// returns at once, even at threat 5.
    /// </summary>
    private static ScpBehaviorFlags ApplyPredatoryFlag(ScpBehaviorFlags flags, int threatLevel)
    {
        // 非敌对的 MoraleBoost 实体不标记为 Predatory
        if (flags.HasFlag(ScpBehaviorFlags.MoraleBoost) &&
            !flags.HasFlag(ScpBehaviorFlags.AggressiveEntity))
        {
            // Returned as given, so an explicit Predatory flag stays and none is added, whatever
            // the threat level.
            return flags;
        }

        // 显式设为 Predatory 或敌对 → 始终保留
        if (flags.HasFlag(ScpBehaviorFlags.Predatory) ||
            flags.HasFlag(ScpBehaviorFlags.AggressiveEntity))
        {
            // ORing is harmless when Predatory is already set and adds it for aggressive entities
            // of any threat level.
            return flags | ScpBehaviorFlags.Predatory;
        }

        // 其他高危威胁规则
        if (threatLevel < 4) return flags;
        // Reached only at threat level 4 or above.
        return flags | ScpBehaviorFlags.Predatory;
    }

    /// <summary>
    /// An unknown Id gives null; a null Id makes the dictionary throw ArgumentNullException.
    /// </summary>
    public ScpDefinition? Get(string id) => _scps.TryGetValue(id, out var scp) ? scp : null;

    /// <summary>注销单个 SCP</summary>
    public void Unregister(string id) => _scps.Remove(id);

    /// <summary>按 ModId 注销该模组注册的全部 SCP</summary>
    public int UnregisterMod(string modId)
    {
        // Keys are copied to a list first, because removing entries while enumerating the
        // dictionary would throw. A null modId matches SCPs that have no ModId.
        var toRemove = _scps.Where(kv => kv.Value.ModId == modId).Select(kv => kv.Key).ToList();
        foreach (var id in toRemove) _scps.Remove(id);
        // Number of SCPs removed, zero when the mod registered none.
        return toRemove.Count;
    }

    public static void RegisterBuiltin(ScpRegistry registry)
    {
        // Fills the given registry with the built-in set held by BuiltinScpDefinitions.
        BuiltinScpDefinitions.RegisterAll(registry);
    }
}
