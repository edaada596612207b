/*
 * Builds the nine built-in warhead definitions and the string ids tied to them. TypeToKey turns
 * each WarheadType into a lowercase key, and that key feeds the definition Id and the silo room
 * and tech ids, so all three stay in step for a given type. RegisterAll calls the private Make
 * factory once per type and hands each result to WarheadRegistry.Register, which indexes it by
 * type and by id. The fixed intro, protocol, seal, institute and chem-array ids are separate from
 * the per-type silo ids.
 */
using FendeZa.Core.Containment;

namespace FendeZa.Core.Warhead;

public static class BuiltinWarheadDefinitions
{
    public const string IntroTechId = "tech.warhead.intro";

    public const string O5ProtocolTechId = "tech.warhead.o5_protocol";

    public const string ChemicalSealTechId = "tech.warhead.chemical_seal";

    public const string InstituteRoomId = "room.warhead.institute";

    public const string ChemArrayRoomId = "room.warhead.chem_array";

    /// <summary>
    /// Maps each named type to its lowercase key. Any other value, such as an undefined integer
    /// cast to WarheadType, falls back to "alpha" and so gets Alpha's id and silo ids.
    /// </summary>
    public static string TypeToKey(WarheadType type) => type switch
    {
        WarheadType.Alpha   => "alpha",
        WarheadType.Beta    => "beta",
        WarheadType.Gamma   => "gamma",
        WarheadType.Omega   => "omega",
        WarheadType.Delta   => "delta",
        WarheadType.Zeta    => "zeta",
        WarheadType.Lambda  => "lambda",
        WarheadType.Sigma   => "sigma",
        WarheadType.Omicron => "omicron",
        _ => "alpha"
    };

    /// <summary>
    /// Gamma gives room.warhead.silo.gamma and tech.warhead.gamma.silo. Make builds the same
    /// strings inline, so if one format changes without the other, WarheadRegistry.GetBySiloRoomId
    /// stops matching ids built here.
    /// </summary>
    public static string SiloRoomId(WarheadType type) => $"room.warhead.silo.{TypeToKey(type)}";
    public static string SiloTechId(WarheadType type) => $"tech.warhead.{TypeToKey(type)}.silo";

    /// <summary>
    /// Holds the same nine types that RegisterAll registers, in the same order.
    /// </summary>
    public static readonly WarheadType[] AllTypes =
    {
        WarheadType.Alpha, WarheadType.Beta, WarheadType.Gamma, WarheadType.Omega,
        WarheadType.Delta, WarheadType.Zeta, WarheadType.Lambda, WarheadType.Sigma, WarheadType.Omicron
    };

    /// <summary>
    /// Register overwrites by type and by id, so calling this twice on one registry replaces the
    /// entries rather than adding more. Positional arguments follow Make's order: countdown
    /// seconds, object classes, min and max threat, scope, launch message, subtitle, audit penalty,
    /// extra audit penalty, then flags. Only Omicron passes an accent color.
    /// </summary>
    public static void RegisterAll(WarheadRegistry registry)
    {
        registry.Register(Make(WarheadType.Alpha, "ALPHA 弹头",   "#C41E3A", null, 90, new[] { "Keter" },                 8, 10, WarheadDetonationScope.FullUnderground, "Alpha 级设施毁灭弹头已启动。所有人员立即进入行政避难所。", "设施净化 · 紧急撤离", 20, 0, ScpBehaviorFlags.None));
        registry.Register(Make(WarheadType.Beta,  "BETA 弹头",    "#E67E22", null, 75, new[] { "Keter" },                 7, 10, WarheadDetonationScope.Floor, "Beta 级分区毁灭弹头已启动。受影响层级全员撤离。", "分区净化 · 紧急撤离", 18, 0, ScpBehaviorFlags.AggressiveEntity));
        registry.Register(Make(WarheadType.Gamma, "GAMMA 弹头",   "#9ACD32", null, 60, new[] { "Euclid" },                3, 6,  WarheadDetonationScope.Sector, "Gamma 级扇区净化弹头已启动。辐射污染警告。", "扇区净化 · 辐射警告", 15, 5, ScpBehaviorFlags.None));
        registry.Register(Make(WarheadType.Omega, "OMEGA 弹头",   "#1B3A6B", null, 120,new[] { "Keter" },                 9, 10, WarheadDetonationScope.AllLooseScp, "Omega 级广域中和弹头已启动。全站威胁清除程序执行中。", "广域中和 · 紧急撤离", 22, 0, ScpBehaviorFlags.AggressiveEntity));
        registry.Register(Make(WarheadType.Delta, "DELTA 弹头",   "#7B2D8E", null, 45, new[] { "Keter" },                 7, 8,  WarheadDetonationScope.CellAdjacent, "Delta 级收容室毁灭弹头已启动。目标区域立即封锁。", "收容室净化 · 局部撤离", 12, 0, ScpBehaviorFlags.FaceSensitive | ScpBehaviorFlags.AggressiveEntity));
        registry.Register(Make(WarheadType.Zeta,  "ZETA 弹头",    "#00CED1", null, 50, new[] { "Euclid" },                3, 7,  WarheadDetonationScope.InfoHazard, "Zeta 级信息危害中和弹头已启动。模因/网络威胁清除中。", "信息中和 · 紧急撤离", 14, 0, ScpBehaviorFlags.NetworkIsolated | ScpBehaviorFlags.MemeticHazard));
        registry.Register(Make(WarheadType.Lambda,"LAMBDA 弹头",  "#C0C0C0", null, 30, new[] { "Safe" },                  1, 3,  WarheadDetonationScope.SingleTarget, "Lambda 级最小武力弹头已启动。", "最小武力 · 局部净化", 8, 0, ScpBehaviorFlags.None));
        registry.Register(Make(WarheadType.Sigma, "SIGMA 弹头",   "#FF1493", null, 55, new[] { "Euclid", "Keter" },       4, 10, WarheadDetonationScope.BioHazard, "Sigma 级生物危害净化弹头已启动。感染区检疫封锁。", "生物净化 · 检疫撤离", 16, 3, ScpBehaviorFlags.InfectionRisk | ScpBehaviorFlags.PlagueDoctor));
        registry.Register(Make(WarheadType.Omicron,"OMICRON 弹头", "#1A1A1A", "#D4AF37",100,new[] { "Keter" },                 9, 10, WarheadDetonationScope.Apollyon, "Omicron 级终极净化弹头已启动。所有站点人员立即撤离。", "终极净化 · 全面撤离", 25, 0, ScpBehaviorFlags.MemeticHazard | ScpBehaviorFlags.AggressiveEntity));
    }

    /// <summary>
    /// The subtitle fills both ProtocolTitle and BannerSubtitle. A null accentHex leaves
    /// AccentColor null instead of giving it a default. Hex strings go through
    /// WarheadThemeColor.FromHex, so a malformed one yields its fallback color or throws.
    /// </summary>
    private static WarheadDefinition Make(
        WarheadType type, string displayName, string colorHex, string? accentHex,
        int countdownSec, string[] objectClasses,
        int minThreat, int maxThreat,
        WarheadDetonationScope scope, string cassieMsg, string subtitle,
        int auditPenalty, int extraAudit, ScpBehaviorFlags flags)
        => new()
        {
            Type = type, Id = TypeToKey(type), DisplayName = displayName,
            ProtocolTitle = subtitle, ThemeColor = WarheadThemeColor.FromHex(colorHex),
            AccentColor = accentHex != null ? WarheadThemeColor.FromHex(accentHex) : null,
            CountdownSeconds = countdownSec, TargetObjectClasses = objectClasses,
            PreferredBehaviorFlags = flags, MinThreatLevel = minThreat, MaxThreatLevel = maxThreat,
            DetonationScope = scope, CassieLaunchMessage = cassieMsg, BannerSubtitle = subtitle,
            AuditPenalty = auditPenalty, ExtraAuditPenalty = extraAudit,
            SiloRoomId = $"room.warhead.silo.{TypeToKey(type)}", SiloTechId = $"tech.warhead.{TypeToKey(type)}.silo",
        };
}
