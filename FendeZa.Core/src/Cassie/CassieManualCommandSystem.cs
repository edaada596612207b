/*
 * Holds the fixed catalog of manual C.A.S.S.I.E commands and routes a command id through
 * availability checks, permission checks and the subsystem that carries it out. The catalog is
 * built once. It holds hand-written commands, then one command per warhead type, then the
 * authorization, O5 and chemical seal entries. GetStatus and TryExecute share one gate order:
 * Evaluate (world-state rules), then CassiePermissionSystem, then either a ready subtitle or the
 * dispatch switch. Only successful executions are written to the command history. Warhead and O5
 * launches are refused by TryExecute. They move instead through TryBeginWarheadAuthorization,
 * TryAdvanceWarheadAuthorization and then the auth_warhead co-sign. Squad selection ids on
 * GameWorld are read and rotated here.
 */
using FendeZa.Core.Containment;
using FendeZa.Core.Goc;
using FendeZa.Core.SerpentsHand;
using FendeZa.Core.Warhead;
using FendeZa.Core.Build;
using FendeZa.Core.Mtf;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Cassie;

public static class CassieManualCommandSystem
{
    /// <summary>
    /// Warhead command ids are this prefix plus BuiltinWarheadDefinitions.TypeToKey of the type;
    /// TryParseWarheadCommandId strips it again to recover the type.
    /// </summary>
    private const string WarheadCommandPrefix = "warhead_";
    private const string WarheadHint = "总控室供电 · 需对应核弹井 · 7 日冷却";

    /// <summary>
    /// Built once when the class is first used, so every GetCommands call and every id lookup sees
    /// the same array in build order.
    /// </summary>
    private static readonly CassieManualCommand[] Commands = BuildCommands();

    /// <summary>
    /// Hands out the shared catalog array itself, typed as a read-only list.
    /// </summary>
    public static IReadOnlyList<CassieManualCommand> GetCommands() => Commands;

    /// <summary>
    /// True only when the id has the prefix and its suffix equals the key of a type in
    /// BuiltinWarheadDefinitions.AllTypes; the prefix alone is not enough.
    /// </summary>
    public static bool IsWarheadCommand(string commandId) => TryParseWarheadCommandId(commandId, out _);

    /// <summary>
    /// Produces the enabled flag, subtitle and reason for one command, using the same gate order as
    /// TryExecute.
    /// </summary>
    public static CassieCommandStatus GetStatus(GameWorld world, string commandId)
    {
        // Ids are not checked for uniqueness, so the first catalog entry with a matching id wins;
        // ids outside the catalog stop here with an empty subtitle.
        var def = Commands.FirstOrDefault(c => c.Id == commandId);
        if (def == null)
            return new CassieCommandStatus(false, string.Empty, "未知指令。");

        // World-state rules run before permissions, so when both would block, the player sees the
        // state reason rather than the permission reason.
        var (canExecute, reason) = Evaluate(world, commandId);
        // A blocked command shows its reason as the subtitle, falling back to the catalog hint
        // when Evaluate gave no reason.
        if (!canExecute)
            return new CassieCommandStatus(false, reason ?? def.Hint ?? "不可用", reason);

        if (!CassiePermissionSystem.CanExecute(world, commandId, out var permissionReason))
            return new CassieCommandStatus(false, permissionReason ?? "权限不足", permissionReason);

        // Ready commands prefer a live subtitle such as squad, cost or countdown; when
        // GetReadySubtitle returns null, the static hint is shown instead.
        var subtitle = GetReadySubtitle(world, commandId) ?? def.Hint ?? "可执行";
        return new CassieCommandStatus(true, subtitle, null);
    }

    /// <summary>
    /// Runs one manual command after re-checking the same gates as GetStatus. It returns the
    /// subsystem's result, and message is always non-null on return.
    /// </summary>
    public static bool TryExecute(GameWorld world, string commandId, out string? message)
    {
        // The out parameter must be assigned on every path, and the dispatch arms below overwrite
        // it.
        message = null;
        // Evaluate also covers unknown ids through its default arm, so no catalog lookup is needed
        // before this point.
        var (canExecute, reason) = Evaluate(world, commandId);
        if (!canExecute)
        {
            message = reason ?? "无法执行。";
            return false;
        }

        if (!CassiePermissionSystem.CanExecute(world, commandId, out var permissionMessage))
        {
            message = permissionMessage ?? "权限不足。";
            return false;
        }

        // Each arm forwards to the subsystem that performs the action and lets it fill message.
        // The warhead arm is guarded by a parse, so only known warhead keys reach TryWarhead; any
        // other id falls to false.
        var ok = commandId switch
        {
            "lockdown" => CassieResponseSystem.TryManualLockdown(world, out message),
            "unlock" => CassieResponseSystem.TryManualReleaseLockdown(world, out message),
            "isolate" => CassieIsolationResponse.TryManualSeal(world, out message),
            "release_iso" => CassieIsolationResponse.TryManualRelease(world, out message),
            "load_shed" => CassiePowerResponse.TryManualLoadShedding(world, out message),
            "backup_power" => CassiePowerResponse.TryManualEmergencyPower(world, out message),
            "end_power" => CassiePowerResponse.TryManualEndPowerProtocols(world, out message),
            "blackstart_begin" => BlackStartSystem.TryBegin(world, out message),
            "blackstart_advance" => BlackStartSystem.TryAdvance(world, out message),
            "blackstart_abort" => BlackStartSystem.TryAbort(world, out message),
            "bus_switch_mid" => BackupBusSwitchingSystem.TryCycleBusSource(world, SiteFloor.Middle, out message),
            "bus_switch_deep" => BackupBusSwitchingSystem.TryCycleBusSource(world, SiteFloor.Deep, out message),
            "emp_status" => TryEmpStatus(world, out message),
            "dispatch_security" => CassieResponseSystem.TryManualDispatchSecurity(world, out message),
            "dispatch_engineer" => CassieDispatchResponse.TryManualDispatchEngineers(world, out message),
            "mtf_dispatch" => TryMtfDispatch(world, out message),
            "mtf_emergency" => TryMtfEmergency(world, out message),
            "mtf_coordinated" => TryMtfCoordinated(world, out message),
            "mtf_squad_next" => TryCycleDispatchSquad(world, out message),
            "mtf_recall_squad_next" => TryCycleRecallSquad(world, out message),
            "face_cover_all" => SiteWideFaceCoverOrderSystem.TryIssue(world, out message),
            "deception_lockdown" => CassieDeceptionSystem.TryExecute(world, out message),
            "ci_gate_seal" => ChaosInsurgency.CiArmedRaidSystem.TrySealGateA(world, out message),
            "ci_repel_assault" => ChaosInsurgency.CiArmedRaidSystem.TryRepelAssault(world, out message),
            "ci_defuse_team" => TryCiDefuseTeam(world, out message),
            "surface_disguise" => Goc.GocSatelliteScanSystem.TryReinforceDisguise(world, out message),
            "surface_blackout" => Goc.GocSatelliteScanSystem.TrySurfaceBlackout(world, out message),
            "goc_intel_share" => Goc.GocInformationSharingSystem.TryRequestProposal(world, out message),
            "goc_joint_op" => Goc.GocJointOperationSystem.TryRequestActive(world, out message),
            "sh_perimeter_alert" => SerpentsHand.ShInterceptSystem.TryPerimeterAlert(world, out message),
            "sh_lock_sector" => SerpentsHand.ShInterceptSystem.TryLockSector(world, out message),
            "sh_intercept" => SerpentsHand.ShInterceptSystem.TryIntercept(world, out message),
            "auth_warhead" => WarheadLaunchAuthSystem.TryCassieCoSign(world, out message),
            "o5_protocol" => TryO5Protocol(world, out message),
            "chemical_seal" => Simulation.ChemicalSealProtocolSystem.TryTrigger(world, out message),
            _ when TryParseWarheadCommandId(commandId, out var warheadType) => TryWarhead(world, warheadType, out message),
            _ => false
        };

        // Handlers that succeed without a message still produce a generic confirmation text for
        // the history entry and the caller.
        if (ok && message == null)
            message = "指令已下达。";
        // Evaluate returns a null reason whenever it passes, so at this point the generic failure
        // text is the one used.
        if (!ok && message == null)
            message = reason ?? "无法执行。";

        // Only successful commands are recorded. The entry uses the catalog code and name, falling
        // back to the raw id, and the source tag is Manual.
        if (ok)
        {
            var def = Commands.FirstOrDefault(c => c.Id == commandId);
            CassieCommandHistorySystem.Record(
                world,
                def?.Code ?? commandId,
                "Manual",
                def?.Name ?? commandId,
                message);
        }

        return ok;
    }

    /// <summary>
    /// Builds the catalog in display order. Fixed entries come first, then one entry per warhead
    /// type, then the three closing facility protocols.
    /// </summary>
    private static CassieManualCommand[] BuildCommands()
    {
        var list = new List<CassieManualCommand>
        {
            new() { Id = "lockdown", Name = "全站封锁", Code = "ACT-02", Category = "应急响应", Hint = "威胁 ≥5 或存在失控异常" },
            new() { Id = "unlock", Name = "解除封锁", Code = "ACT-03", Category = "应急响应", Hint = "无失控异常且威胁 <7" },
            new() { Id = "isolate", Name = "事故区隔离", Code = "ACT-ISO-01", Category = "应急响应", Hint = "存在失控异常或收容突破" },
            new() { Id = "release_iso", Name = "解除隔离", Code = "ACT-ISO-02", Category = "应急响应", Hint = "无活跃事故且威胁 ≤4" },
            new() { Id = "load_shed", Name = "非关键负荷削减", Code = "ACT-PWR-01", Category = "电力协议", Hint = "电力缺口或失电收容单元" },
            new() { Id = "backup_power", Name = "备用电力协议", Code = "ACT-PWR-02", Category = "电力协议", Hint = "电力不足且未在冷却" },
            new() { Id = "end_power", Name = "解除电力应急", Code = "ACT-PWR-04", Category = "电力协议", Hint = "负荷削减或备用电力生效中" },
            new() { Id = "blackstart_begin", Name = "启动黑启动", Code = "PWR-BS-01", Category = "电力协议", Hint = "全站失电时手动启动" },
            new() { Id = "blackstart_advance", Name = "黑启动下一阶段", Code = "PWR-BS-02", Category = "电力协议", Hint = "当前阶段恢复≥80%" },
            new() { Id = "blackstart_abort", Name = "终止黑启动", Code = "PWR-BS-05", Category = "电力协议", Hint = "黑启动规程生效中" },
            new() { Id = "bus_switch_mid", Name = "中层备用母线", Code = "PWR-BUS-01", Category = "电力协议", Hint = "循环切换中层发电来源" },
            new() { Id = "bus_switch_deep", Name = "深层备用母线", Code = "PWR-BUS-02", Category = "电力协议", Hint = "循环切换深层发电来源" },
            new() { Id = "emp_status", Name = "中继故障状态", Code = "PWR-EMP-02", Category = "电力协议", Hint = "查询 EMP/跳闸离线中继数" },
            new() { Id = "dispatch_security", Name = "安保拦截调度", Code = "ACT-01", Category = "人员调度", Hint = "存在失控异常且编制安保" },
            new() { Id = "face_cover_all", Name = "全站蒙眼令", Code = "SCP-096-06", Category = "应急响应", Hint = "SCP-096 失控时发布面部遮蔽令" },
            new() { Id = "deception_lockdown", Name = "通讯欺骗协议", Code = "DEC-01", Category = "设施协议", Hint = "对外播放虚假封锁 · 审计≥40 · 7日冷却" },
            new() { Id = "dispatch_engineer", Name = "工程师抢修", Code = "ACT-DSP-01", Category = "人员调度", Hint = "失电收容或电力危机" },
            new() { Id = "mtf_dispatch", Name = "派遣 MTF 外勤", Code = "EXT-MTF-01", Category = "特遣队", Hint = "就绪编队 · 任务补给费" },
            new() { Id = "mtf_emergency", Name = "紧急 MTF 召回", Code = "EXT-MTF-02", Category = "特遣队", Hint = "失控异常 · breach 阶段≥3 · 地图实体" },
            new() { Id = "mtf_coordinated", Name = "协同 MTF 召回", Code = "EXT-MTF-05", Category = "特遣队", Hint = "≥2 实体 breach · 阶段≥2 · 双编队 · 费用×1.15" },
            new() { Id = "mtf_squad_next", Name = "切换派遣编队", Code = "EXT-MTF-03", Category = "特遣队", Hint = "轮换外勤编队" },
            new() { Id = "mtf_recall_squad_next", Name = "切换召回编队", Code = "EXT-MTF-04", Category = "特遣队", Hint = "轮换召回编队" },
            new() { Id = "ci_gate_seal", Name = "密封 GATE A", Code = "CI-RAID-GATE", Category = "应急响应", Hint = "CI 武装突袭期间密封主闸" },
            new() { Id = "ci_repel_assault", Name = "CI 反击编队", Code = "CI-RAID-RSP", Category = "应急响应", Hint = "武装突袭期间投入反击" },
            new() { Id = "ci_defuse_team", Name = "指派拆弹小组", Code = "CI-BOMB-DSP", Category = "应急响应", Hint = "CI 爆炸物威胁 · 工程+安保" },
            new() { Id = "surface_disguise", Name = "伪装层加固", Code = "SAT-DISG-01", Category = "地表协议", Hint = "卫星扫描窗口 · ¥25,000 · 工程岗" },
            new() { Id = "surface_blackout", Name = "地表静默", Code = "SAT-BLK-01", Category = "地表协议", Hint = "24h 暂停 GATE/停机坪/装甲车地表活动" },
            new() { Id = "goc_intel_share", Name = "GOC 情报共享提案", Code = "GOC-INTEL-01", Category = "外交协议", Hint = "GAI≥50 · 审计≥40 · 发起 PSYCHE 提案邮件" },
            new() { Id = "goc_joint_op", Name = "GOC 联合作战", Code = "GOC-JNT-01", Category = "外交协议", Hint = "单次 breach · GAI 50–80 · 观察员或情报共享 · 审计≥45" },
            new() { Id = "sh_perimeter_alert", Name = "蛇之手外围警戒", Code = "SH-PERIM-01", Category = "应急响应", Hint = "蛇之手渗透 · 外围阶段 · 2 名安保" },
            new() { Id = "sh_lock_sector", Name = "蛇之手区域封锁", Code = "SH-LOCK-01", Category = "应急响应", Hint = "蛇之手渗透 · 单元接近阶段 · 全站封锁" },
            new() { Id = "sh_intercept", Name = "蛇之手拦截", Code = "SH-INTERCEPT-01", Category = "应急响应", Hint = "蛇之手渗透 · 撤离阶段 · MTF 或 3 名安保" },
        };

        // Follows the order of BuiltinWarheadDefinitions.AllTypes. For example, Alpha gets the id
        // prefix plus its key, the name "ALPHA 核弹协议" and the code ACT-05A. Every generated entry
        // requires confirmation.
        foreach (var warheadType in BuiltinWarheadDefinitions.AllTypes)
        {
            var key = BuiltinWarheadDefinitions.TypeToKey(warheadType);
            list.Add(new CassieManualCommand
            {
                Id = WarheadCommandPrefix + key,
                Name = warheadType.ToString().ToUpperInvariant() + " 核弹协议",
                Code = WarheadCommandCode(warheadType),
                Category = "设施协议",
                Hint = WarheadHint,
                RequiresConfirm = true
            });
        }

        // The co-sign entry has no RequiresConfirm flag, unlike the warhead, O5 and chemical seal
        // entries.
        list.Add(new CassieManualCommand
        {
            Id = "auth_warhead",
            Name = "核弹发射联签",
            Code = "ACT-DUAL",
            Category = "设施协议",
            Hint = "主管授权后 · C.A.S.S.I.E 第二密钥"
        });
        list.Add(new CassieManualCommand
        {
            Id = "o5_protocol",
            Name = "O5 全面毁灭协议",
            Code = "ACT-O5",
            Category = "设施协议",
            Hint = "齐射全部通电核弹井",
            RequiresConfirm = true
        });
        list.Add(new CassieManualCommand
        {
            Id = "chemical_seal",
            Name = "全站化学封存",
            Code = "CHM-SEAL",
            Category = "设施协议",
            Hint = "化学阵列通电 · 非核止损 · 14日禁建",
            RequiresConfirm = true
        });

        return list.ToArray();
    }

    /// <summary>
    /// Maps each named type to its display code; Omicron uses the letter M. Any type not listed
    /// gets the bare ACT-05, so two such types would share that code.
    /// </summary>
    private static string WarheadCommandCode(WarheadType type) => type switch
    {
        WarheadType.Alpha => "ACT-05A",
        WarheadType.Beta => "ACT-05B",
        WarheadType.Gamma => "ACT-05G",
        WarheadType.Omega => "ACT-05O",
        WarheadType.Delta => "ACT-05D",
        WarheadType.Zeta => "ACT-05Z",
        WarheadType.Lambda => "ACT-05L",
        WarheadType.Sigma => "ACT-05S",
        WarheadType.Omicron => "ACT-05M",
        _ => "ACT-05"
    };

    /// <summary>
    /// Reverses the id scheme by ordinal prefix match, then a linear search over AllTypes comparing
    /// keys. When it returns false, type is left as Alpha and must not be used.
    /// </summary>
    private static bool TryParseWarheadCommandId(string commandId, out WarheadType type)
    {
        type = WarheadType.Alpha;
        if (!commandId.StartsWith(WarheadCommandPrefix, StringComparison.Ordinal))
            return false;

        // Takes the remainder after the prefix with a range slice; this key is what is compared
        // against TypeToKey.
        var key = commandId[WarheadCommandPrefix.Length..];
        foreach (var candidate in BuiltinWarheadDefinitions.AllTypes)
        {
            if (BuiltinWarheadDefinitions.TypeToKey(candidate) == key)
            {
                type = candidate;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Maps each id to an availability tuple that carries a null reason on success, so callers can
    /// rely on reason being null when CanExecute is true. Arms that are not plain subsystem checks
    /// are the fixed ones. emp_status is always allowed. The bus switches only need C.A.S.S.I.E
    /// online. Squad cycling only needs one squad. CI, Serpent's Hand and co-sign commands check
    /// the current world phase directly.
    /// </summary>
    private static (bool CanExecute, string? Reason) Evaluate(GameWorld world, string commandId) => commandId switch
    {
        "lockdown" => CassieResponseSystem.CanManualLockdown(world, out var r) ? (true, null) : (false, r),
        "unlock" => CassieResponseSystem.CanManualReleaseLockdown(world, out var r) ? (true, null) : (false, r),
        "isolate" => CassieIsolationResponse.CanManualSeal(world, out var r) ? (true, null) : (false, r),
        "release_iso" => CassieIsolationResponse.CanManualRelease(world, out var r) ? (true, null) : (false, r),
        "load_shed" => CassiePowerResponse.CanManualLoadShedding(world, out var r) ? (true, null) : (false, r),
        "backup_power" => CassiePowerResponse.CanManualEmergencyPower(world, out var r) ? (true, null) : (false, r),
        "end_power" => CassiePowerResponse.CanManualEndPowerProtocols(world, out var r) ? (true, null) : (false, r),
        "blackstart_begin" => CanBlackStartBegin(world, out var blackBegin) ? (true, null) : (false, blackBegin),
        "blackstart_advance" => CanBlackStartAdvance(world, out var blackAdv) ? (true, null) : (false, blackAdv),
        "blackstart_abort" => CanBlackStartAbort(world, out var blackAbort) ? (true, null) : (false, blackAbort),
        "bus_switch_mid" => RequireCassieOnline(world, out var busMid) ? (true, null) : (false, busMid),
        "bus_switch_deep" => RequireCassieOnline(world, out var busDeep) ? (true, null) : (false, busDeep),
        "emp_status" => (true, null),
        "dispatch_security" => CassieResponseSystem.CanManualDispatchSecurity(world, out var r) ? (true, null) : (false, r),
        "face_cover_all" => CanFaceCoverAll(world, out var fcReason) ? (true, null) : (false, fcReason),
        "deception_lockdown" => CassieDeceptionSystem.CanExecute(world, out var dr) ? (true, null) : (false, dr),
        "dispatch_engineer" => CassieDispatchResponse.CanManualDispatchEngineers(world, out var r) ? (true, null) : (false, r),
        "mtf_dispatch" => MtfDispatchSystem.CanDispatch(world, out var dr) ? (true, null) : (false, dr),
        "mtf_emergency" => MtfEmergencyRecallSystem.CanRecall(world, out var er) ? (true, null) : (false, er),
        "mtf_coordinated" => CanMtfCoordinated(world, out var cr) ? (true, null) : (false, cr),
        "mtf_squad_next" => world.MtfSquads.Count > 0 ? (true, null) : (false, "无特遣编队。"),
        "mtf_recall_squad_next" => world.MtfSquads.Count > 0 ? (true, null) : (false, "无特遣编队。"),
        "ci_gate_seal" => world.CiInsurgency.ActiveRaid != null ? (true, null) : (false, "无 CI 武装突袭。"),
        "ci_repel_assault" => world.CiInsurgency.ActiveRaid != null ? (true, null) : (false, "无 CI 武装突袭。"),
        "ci_defuse_team" => world.CiInsurgency.ActiveBomb != null ? (true, null) : (false, "无爆炸物威胁。"),
        "surface_disguise" => CanSurfaceDisguise(world, out var sdr) ? (true, null) : (false, sdr),
        "surface_blackout" => CanSurfaceBlackout(world, out var sbr) ? (true, null) : (false, sbr),
        "goc_intel_share" => GocInformationSharingSystem.CanPropose(world, out var gisr) ? (true, null) : (false, gisr),
        "goc_joint_op" => GocJointOperationSystem.CanAuthorize(world, out var gjor) ? (true, null) : (false, gjor),
        "sh_perimeter_alert" => world.SerpentsHand.ActiveTheft?.Phase == ShTheftPhase.PerimeterBreach
            ? (true, null)
            : (false, "无蛇之手外围渗透。"),
        "sh_lock_sector" => world.SerpentsHand.ActiveTheft?.Phase == ShTheftPhase.UnitAccess
            ? (true, null)
            : (false, "非蛇之手单元接近阶段。"),
        "sh_intercept" => world.SerpentsHand.ActiveTheft?.Phase == ShTheftPhase.Exfiltration
            ? (true, null)
            : (false, "非蛇之手撤离阶段。"),
        "o5_protocol" => WarheadProtocolSystem.CanTriggerO5Salvo(world, out var o5r) ? (true, null) : (false, o5r),
        "chemical_seal" => ChemicalSealProtocolSystem.CanTrigger(world, out var chem) ? (true, null) : (false, chem),
        "auth_warhead" => WarheadLaunchAuthSystem.IsAwaitingCoSign(world)
            ? (true, null)
            : (false, WarheadLaunchAuthSystem.IsAwaitingDirectorConfirm(world) ? "须先完成主管授权。" : "无待联签的核弹发射请求。"),
        _ when TryParseWarheadCommandId(commandId, out var type) =>
            WarheadProtocolSystem.CanTriggerManual(world, type, out var r) ? (true, null) : (false, r),
        _ => (false, "未知指令。")
    };

    /// <summary>
    /// Chooses a live subtitle for a command that passed all gates; null means the caller falls
    /// back to the catalog hint. Arm order matters. While a warhead protocol countdown is active,
    /// warhead and O5 entries show it before any pending-authorization label. The chemical seal
    /// countdown and co-sign window appear only while those states are active.
    /// </summary>
    private static string? GetReadySubtitle(GameWorld world, string commandId)
    {
        return commandId switch
        {
            "mtf_dispatch" => FormatSquadSubtitle(world, world.SelectedDispatchSquadId, MtfDispatchSystem.GetDispatchCost(world)),
            "mtf_emergency" => FormatSquadSubtitle(world, world.SelectedRecallSquadId, MtfEmergencyRecallSystem.GetRecallCost(world)),
            "mtf_coordinated" => FormatCoordinatedSubtitle(world),
            "mtf_squad_next" => GetSquadLabel(world, world.SelectedDispatchSquadId),
            "mtf_recall_squad_next" => GetSquadLabel(world, world.SelectedRecallSquadId),
            "bus_switch_mid" => FloorBusSourceHelper.GetDisplayName(
                BackupBusSwitchingSystem.GetBusSource(world, SiteFloor.Middle)),
            "bus_switch_deep" => FloorBusSourceHelper.GetDisplayName(
                BackupBusSwitchingSystem.GetBusSource(world, SiteFloor.Deep)),
            "emp_status" => $"{EmpAftermathSystem.CountDisabledRelays(world)} 处中继离线",
            _ when (IsWarheadCommand(commandId) || commandId == "o5_protocol")
                && world.WarheadProtocol.Active => $"倒计时 {GetRemainingSeconds(world)} 秒",
            "chemical_seal" when world.ChemicalSeal.Active =>
                $"倒计时 {Math.Max(0, (int)((world.ChemicalSeal.CountdownEndMinute - world.GameMinute) * 60))} 秒",
            "auth_warhead" when WarheadLaunchAuthSystem.IsAwaitingCoSign(world) =>
                $"联签窗口 {GetAuthRemainingMinutes(world)} 分",
            _ when IsWarheadCommand(commandId)
                && world.WarheadLaunchAuth.IsPending
                && world.WarheadLaunchAuth.PendingCommandId == commandId =>
                $"{(world.WarheadLaunchAuth.DirectorConfirmed ? "待联签/输码" : "待主管授权")}",
            _ => null
        };
    }

    /// <summary>
    /// Clamps before converting, then truncates. For example, 0.99 minutes left gives 59.4, which
    /// shows as 59 seconds; a passed deadline shows 0.
    /// </summary>
    private static int GetRemainingSeconds(GameWorld world)
        => (int)(Math.Max(0, world.WarheadProtocol.CountdownEndMinute - world.GameMinute) * 60);

    /// <summary>
    /// Whole minutes left in the co-sign code window, truncated and clamped. For example, 3.7
    /// minutes left shows 3; an expired window shows 0.
    /// </summary>
    private static int GetAuthRemainingMinutes(GameWorld world)
    {
        var state = world.WarheadLaunchAuth;
        return (int)Math.Max(0, state.CodesExpiresAtMinute - world.GameMinute);
    }

    /// <summary>
    /// Covers exactly the ids that TryExecute always refuses and that must go through the dual-key
    /// flow below.
    /// </summary>
    public static bool IsWarheadAuthCommand(string commandId)
        => IsWarheadCommand(commandId) || commandId == "o5_protocol";

    /// <summary>
    /// Opens a pending launch request, the first step of the dual-key flow. O5 starts a salvo
    /// request without a target. A single warhead also passes the target sector key. Any other id
    /// is rejected without calling the auth system.
    /// </summary>
    public static bool TryBeginWarheadAuthorization(
        GameWorld world,
        string commandId,
        string? targetSectorKey,
        out string? message)
    {
        message = null;
        if (commandId == "o5_protocol")
            return WarheadLaunchAuthSystem.TryBeginPendingSalvo(world, commandId, out message);

        if (TryParseWarheadCommandId(commandId, out var type))
            return WarheadLaunchAuthSystem.TryBeginPendingSingle(world, type, commandId, targetSectorKey, out message);

        message = "未知核弹指令。";
        return false;
    }

    /// <summary>
    /// The second step only records director confirmation for the request that is pending under
    /// this exact id. Once the director has confirmed, it always returns false and points to the
    /// ACT-DUAL co-sign or the O5 key entry, which this method does not perform.
    /// </summary>
    public static bool TryAdvanceWarheadAuthorization(GameWorld world, string commandId, out string? message)
    {
        message = null;
        var state = world.WarheadLaunchAuth;
        if (!state.IsPending || state.PendingCommandId != commandId)
        {
            message = "无匹配的待授权核弹请求。";
            return false;
        }

        if (!state.DirectorConfirmed)
            return WarheadLaunchAuthSystem.TryConfirmDirector(world, out message);

        message = "主管授权已完成。请执行 ACT-DUAL 联签或在面板输入 O5 密钥。";
        return false;
    }

    /// <summary>
    /// Ignores its arguments and always refuses, so a warhead id passed to TryExecute never
    /// launches anything directly.
    /// </summary>
    private static bool TryWarhead(GameWorld world, WarheadType type, out string? message)
    {
        message = "请通过双密钥授权流程启动核弹。";
        return false;
    }

    /// <summary>
    /// Same as TryWarhead for the O5 salvo: it always refuses and directs the user to the
    /// authorization flow.
    /// </summary>
    private static bool TryO5Protocol(GameWorld world, out string? message)
    {
        message = "请通过双密钥授权流程启动 O5 齐射。";
        return false;
    }

    /// <summary>
    /// Sends the currently selected dispatch squad. The subsystem's bool is turned into a fixed
    /// success or failure text.
    /// </summary>
    private static bool TryMtfDispatch(GameWorld world, out string? message)
    {
        if (MtfDispatchSystem.TryDispatch(world, world.SelectedDispatchSquadId))
        {
            message = "MTF 外勤编队已出动。";
            return true;
        }

        message = "派遣失败。";
        return false;
    }

    /// <summary>
    /// Advances the dispatch selection by one and wraps. FindIndex gives -1 when nothing is
    /// selected or the id is gone, so the next index is 0, the first squad. With 3 squads and index
    /// 2 selected, (2+1)%3 wraps to 0.
    /// </summary>
    private static bool TryCycleDispatchSquad(GameWorld world, out string? message)
    {
        if (world.MtfSquads.Count == 0)
        {
            message = "无特遣编队。";
            return false;
        }

        var index = world.MtfSquads.FindIndex(s => s.Id == world.SelectedDispatchSquadId);
        index = (index + 1) % world.MtfSquads.Count;
        world.SelectedDispatchSquadId = world.MtfSquads[index].Id;
        message = "派遣编队：" + world.MtfSquads[index].Designation;
        return true;
    }

    /// <summary>
    /// Same rotation as TryCycleDispatchSquad, applied to the recall selection; the two selections
    /// are independent.
    /// </summary>
    private static bool TryCycleRecallSquad(GameWorld world, out string? message)
    {
        if (world.MtfSquads.Count == 0)
        {
            message = "无特遣编队。";
            return false;
        }

        var index = world.MtfSquads.FindIndex(s => s.Id == world.SelectedRecallSquadId);
        index = (index + 1) % world.MtfSquads.Count;
        world.SelectedRecallSquadId = world.MtfSquads[index].Id;
        message = "召回编队：" + world.MtfSquads[index].Designation;
        return true;
    }

    /// <summary>
    /// The cost uses N0 grouping under the current culture, for example "¥12,500". When no squad
    /// label exists, only the cost is shown.
    /// </summary>
    private static string FormatSquadSubtitle(GameWorld world, Guid? squadId, decimal cost)
    {
        var label = GetSquadLabel(world, squadId);
        return label == null ? $"¥{cost:N0}" : $"{label} · ¥{cost:N0}";
    }

    /// <summary>
    /// A null id means the first squad in the list. A set id is looked up through MtfHelper. The
    /// result is null when no squad is found.
    /// </summary>
    private static string? GetSquadLabel(GameWorld world, Guid? squadId)
    {
        var squad = squadId.HasValue ? MtfHelper.GetSquad(world, squadId.Value) : world.MtfSquads.FirstOrDefault();
        return squad?.Designation;
    }

    private static bool TryMtfEmergency(GameWorld world, out string? message)
    {
        if (MtfEmergencyRecallSystem.TryRecall(world, world.SelectedRecallSquadId))
        {
            message = "MTF 紧急召回编队已部署。";
            return true;
        }

        message = "召回失败。";
        return false;
    }

    /// <summary>
    /// Takes squad A from the default recall squad and squad B from the default coordinated
    /// partner. It fails without calling the coordination system when either squad is missing.
    /// </summary>
    private static bool TryMtfCoordinated(GameWorld world, out string? message)
    {
        var squadA = MtfSquadSystem.GetDefaultRecallSquad(world);
        var squadB = MtfMultiSquadCoordinationSystem.GetDefaultCoordinatedSquadB(world);
        if (squadA == null || squadB == null)
        {
            message = "无可用双编队。";
            return false;
        }

        if (MtfMultiSquadCoordinationSystem.TryBeginCoordinatedRecall(world, squadA, squadB))
        {
            message = squadA.Designation + " + " + squadB.Designation + " 协同召回已部署。";
            return true;
        }

        message = "协同召回失败。";
        return false;
    }

    /// <summary>
    /// Checks in this order, and the first failure sets the reason: backup node mode, the
    /// coordination system's own rules, presence of both default squads, recall readiness of each
    /// squad, then funds. For example, a balance of 100,000 against a cost estimate of 115,000
    /// fails on funds.
    /// </summary>
    private static bool CanMtfCoordinated(GameWorld world, out string reason)
    {
        if (CassieNodeRedundancySystem.GetNodeMode(world) == CassieNodeMode.Backup)
        {
            reason = "备用节点模式下禁止协同 MTF 召回。";
            return false;
        }

        // On failure the reason comes straight from the coordination system, which also assigns it
        // on success before the checks below.
        if (!MtfMultiSquadCoordinationSystem.CanCoordinate(world, out reason))
            return false;

        var squadA = MtfSquadSystem.GetDefaultRecallSquad(world);
        var squadB = MtfMultiSquadCoordinationSystem.GetDefaultCoordinatedSquadB(world);
        if (squadA == null || squadB == null)
        {
            reason = "无可用双编队。";
            return false;
        }

        if (!MtfSquadSystem.IsSquadDeployReady(world, squadA, recall: true))
        {
            reason = "编队 " + squadA.Designation + " 未就绪。";
            return false;
        }

        if (!MtfSquadSystem.IsSquadDeployReady(world, squadB, recall: true))
        {
            reason = "编队 " + squadB.Designation + " 未就绪。";
            return false;
        }

        var cost = MtfMultiSquadCoordinationSystem.GetCoordinatedCostEstimate(world);
        if (world.Balance < cost)
        {
            reason = $"资金不足（协同补给需 ¥{cost:N0}）。";
            return false;
        }

        return true;
    }

    /// <summary>
    /// Because GetSquadLabel treats a null id as the first squad, the fallback to the default
    /// partner only applies when the B id is set but not found, or when its label is null. Either
    /// missing label reduces the subtitle to the cost alone.
    /// </summary>
    private static string FormatCoordinatedSubtitle(GameWorld world)
    {
        var squadA = GetSquadLabel(world, world.SelectedRecallSquadId);
        var squadB = GetSquadLabel(world, world.SelectedCoordinatedSquadBId)
                     ?? MtfMultiSquadCoordinationSystem.GetDefaultCoordinatedSquadB(world)?.Designation;
        var cost = MtfMultiSquadCoordinationSystem.GetCoordinatedCostEstimate(world);
        return squadA == null || squadB == null
            ? $"¥{cost:N0}"
            : $"{squadA} + {squadB} · ¥{cost:N0}";
    }

    /// <summary>
    /// Allowed only while C.A.S.S.I.E is online, the whole site is blacked out, and no black start
    /// is in progress.
    /// </summary>
    private static bool CanBlackStartBegin(GameWorld world, out string reason)
    {
        reason = string.Empty;
        // The reason is overwritten by the online check even on success, so a passing check leaves
        // it empty.
        if (!RequireCassieOnline(world, out reason))
            return false;
        if (!BlackStartSystem.IsSiteBlackout(world))
        {
            reason = "当前并非全站失电。";
            return false;
        }

        if (world.PowerNetwork.BlackStart != BlackStartPhase.Idle)
        {
            reason = "黑启动已在进行。";
            return false;
        }

        return true;
    }

    /// <summary>
    /// Requires an active black start phase other than Complete, and a passed penalty deadline.
    /// While GameMinute is below BlackStartPenaltyUntil, advancing is refused.
    /// </summary>
    private static bool CanBlackStartAdvance(GameWorld world, out string reason)
    {
        reason = string.Empty;
        if (!RequireCassieOnline(world, out reason))
            return false;
        var phase = world.PowerNetwork.BlackStart;
        if (phase == BlackStartPhase.Idle || phase == BlackStartPhase.Complete)
        {
            reason = "黑启动规程未激活。";
            return false;
        }

        if (world.GameMinute < world.PowerNetwork.BlackStartPenaltyUntil)
        {
            reason = "黑启动顺序违规冷却中。";
            return false;
        }

        return true;
    }

    /// <summary>
    /// Any phase other than Idle can be aborted, including Complete.
    /// </summary>
    private static bool CanBlackStartAbort(GameWorld world, out string reason)
    {
        reason = string.Empty;
        if (!RequireCassieOnline(world, out reason))
            return false;
        if (world.PowerNetwork.BlackStart == BlackStartPhase.Idle)
        {
            reason = "黑启动规程未激活。";
            return false;
        }

        return true;
    }

    /// <summary>
    /// Needs at least one entity whose definition id is exactly "scp-096" and is loose, and the
    /// order must not already be active.
    /// </summary>
    private static bool CanFaceCoverAll(GameWorld world, out string reason)
    {
        reason = string.Empty;
        if (!RequireCassieOnline(world, out reason))
            return false;
        if (!world.ScpEntities.Any(e => e.ScpDefinitionId == "scp-096" && e.IsLoose))
        {
            reason = "SCP-096 未失控。";
            return false;
        }

        if (SiteWideFaceCoverOrderSystem.IsActive(world))
        {
            reason = "全站蒙眼令已生效。";
            return false;
        }

        return true;
    }

    /// <summary>
    /// A read-only query that always succeeds. As a result, every use passes the success path in
    /// TryExecute and is written to the command history.
    /// </summary>
    private static bool TryEmpStatus(GameWorld world, out string message)
    {
        var disabled = EmpAftermathSystem.CountDisabledRelays(world);
        message = disabled > 0
            ? $"当前 {disabled} 处电力中继因 EMP 或跳闸离线，请派遣工程师排查。"
            : "所有电力中继运行正常。";
        return true;
    }

    /// <summary>
    /// The subsystem's bool is turned into fixed texts; the failure text assumes the missing staff
    /// is the cause.
    /// </summary>
    private static bool TryCiDefuseTeam(GameWorld world, out string message)
    {
        if (ChaosInsurgency.CiBombThreatSystem.TryAssignDefuseTeam(world))
        {
            message = "拆弹小组已指派。";
            return true;
        }

        message = "无法指派拆弹小组（需要工程师与安保）。";
        return false;
    }

    /// <summary>
    /// Shared online gate used by several checks here. It fails first on a disabled C.A.S.S.I.E,
    /// then on a non-operational node, and leaves an empty reason on success.
    /// </summary>
    internal static bool RequireCassieOnline(GameWorld world, out string reason)
    {
        if (!world.Cassie.Enabled)
        {
            reason = "C.A.S.S.I.E 系统离线。";
            return false;
        }

        if (!CassieNodeRedundancySystem.IsOperational(world))
        {
            reason = "C.A.S.S.I.E 节点离线。";
            return false;
        }

        reason = string.Empty;
        return true;
    }

    /// <summary>
    /// Requires an ongoing game, a balance of at least 25,000, and no active reinforcement. It is
    /// active while DisguiseReinforcementUntilMinute is still later than the current game minute.
    /// </summary>
    private static bool CanSurfaceDisguise(GameWorld world, out string reason)
    {
        if (world.Outcome != GameOutcome.Playing)
        {
            reason = "游戏已结束。";
            return false;
        }

        if (world.Balance < 25000m)
        {
            reason = $"余额不足（需 ¥{25000m:N0}）。";
            return false;
        }

        if (world.SatelliteScan.DisguiseReinforcementUntilMinute > world.GameMinute)
        {
            reason = "伪装层加固已生效。";
            return false;
        }

        reason = string.Empty;
        return true;
    }

    /// <summary>
    /// Requires an ongoing game and no surface blackout already in effect; there is no balance or
    /// C.A.S.S.I.E online check.
    /// </summary>
    private static bool CanSurfaceBlackout(GameWorld world, out string reason)
    {
        if (world.Outcome != GameOutcome.Playing)
        {
            reason = "游戏已结束。";
            return false;
        }

        if (GocSatelliteScanSystem.IsSurfaceBlackoutActive(world))
        {
            reason = "地表静默协议已生效。";
            return false;
        }

        reason = string.Empty;
        return true;
    }
}
