/*
 * Holds the built-in special task force definitions in a static dictionary keyed by Id and answers
 * lookup and unlock queries against a GameWorld. The dictionary is filled lazily: Get,
 * GetUnlockedSpecialForces and GetReservedNicknames each call EnsureInitialized first, so callers
 * need no setup step. Unlocking compares a definition's tech ID and procedure IDs against the
 * world's UnlockedTechs set. Nickname reservation lets other code avoid reusing a roster nickname.
 */
using FendeZa.Core.Containment;
using FendeZa.Core.Research;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Mtf;

/// <summary>
/// MTF 编队定义注册表。
///
/// 按 Task Force ID 注册编队：新编队只需在此注册并配置 UnlockTechId / UnlockProcedureIds。
/// </summary>
public static class MtfTaskForceRegistry
{
    /// <summary>
    /// Set before the registrations run, so any later call skips straight to return and the roster
    /// is registered only once per process.
    /// </summary>
    private static bool _initialized;

    /// <summary>
    /// Keyed by definition Id; registering an Id that already exists replaces the earlier entry.
    /// </summary>
    private static readonly Dictionary<string, MtfTaskForceDefinition> _special = new();

    /// <summary>
    /// Reading this does not run EnsureInitialized, so it stays empty until EnsureInitialized or
    /// one of the members that calls it has run.
    /// </summary>
    public static IReadOnlyDictionary<string, MtfTaskForceDefinition> SpecialForces => _special;

    /// <summary>首次访问时注册内置编队。幂等 — 二次调用直接返回。</summary>
    public static void EnsureInitialized()
    {
        if (_initialized) return;
        _initialized = true;
        // Fields left out of an initializer keep the record defaults: 6 to 12 operatives, one
        // squad per site, no threat floor and no specialty flags or IDs.
        RegisterSpecial(new MtfTaskForceDefinition
        {
            Id = "mtf.epsilon-11",
            GreekCode = "Epsilon-11",
            Nickname = "Nine-Tailed Fox",
            DisplayName = "MTF Epsilon-11（九尾狐）",
            Classification = MtfTaskForceClassification.Combat,
            UnlockTechId = "tech.mtf.tactics",
            CaptureBonus = 0.08f,
            RecallBonus = 0.25f,
            PreferRecall = true,
            MinOperatives = 4,
            MaxOperatives = 8,
        });
        // Nu-7 has no tech requirement, so it unlocks once either listed procedure ID is in the
        // world's UnlockedTechs; it is the only entry here with a MinThreatLevel.
        RegisterSpecial(new MtfTaskForceDefinition
        {
            Id = "mtf.nu-7",
            GreekCode = "Nu-7",
            Nickname = "Hammer Down",
            DisplayName = "MTF Nu-7（落锤）",
            Classification = MtfTaskForceClassification.Combat,
            UnlockProcedureIds =
            [
                ResearchNodeIds.Procedure("scp-682"),
                ResearchNodeIds.Procedure("scp-076"),
            ],
            SpecialtyFlags = ScpBehaviorFlags.AggressiveEntity,
            MinThreatLevel = 7,
            CaptureBonus = 0.3f,
            RecallBonus = 0.3f,
            MaxSquadsPerSite = 1,
            MinOperatives = 6,
            MaxOperatives = 12,
        });
        RegisterSpecial(new MtfTaskForceDefinition
        {
            Id = "mtf.eta-10",
            GreekCode = "Eta-10",
            Nickname = "See No Evil",
            DisplayName = "MTF Eta-10（非礼勿视）",
            Classification = MtfTaskForceClassification.Esoteric,
            UnlockProcedureIds =
            [
                ResearchNodeIds.Procedure("scp-096"),
            ],
            SpecialtyFlags = ScpBehaviorFlags.FaceSensitive | ScpBehaviorFlags.MemeticHazard,
            SpecialtyScpIds = ["scp-096", "scp-173", "scp-012"],
            CaptureBonus = 0.35f,
            RecallBonus = 0.2f,
        });
        RegisterSpecial(new MtfTaskForceDefinition
        {
            Id = "mtf.beta-7",
            GreekCode = "Beta-7",
            Nickname = "Maz Hatters",
            DisplayName = "MTF Beta-7（迷宫帽）",
            Classification = MtfTaskForceClassification.Containment,
            UnlockProcedureIds =
            [
                ResearchNodeIds.Procedure("scp-008"),
                ResearchNodeIds.Procedure("scp-610"),
            ],
            SpecialtyFlags = ScpBehaviorFlags.InfectionRisk
                | ScpBehaviorFlags.PlagueDoctor
                | ScpBehaviorFlags.CrystallizationRisk,
            SpecialtyScpIds = ["scp-008", "scp-610", "scp-409"],
            CaptureBonus = 0.3f,
            RecallBonus = 0.15f,
        });
        RegisterSpecial(new MtfTaskForceDefinition
        {
            Id = "mtf.zeta-9",
            GreekCode = "Zeta-9",
            Nickname = "Mole Rats",
            DisplayName = "MTF Zeta-9（鼹鼠）",
            Classification = MtfTaskForceClassification.Tracking,
            UnlockProcedureIds = [ResearchNodeIds.Procedure("scp-087")],
            SpecialtyScpIds = ["scp-087"],
            CaptureBonus = 0.4f,
            RecallBonus = 0.15f,
        });
        RegisterSpecial(new MtfTaskForceDefinition
        {
            Id = "mtf.eta-11",
            GreekCode = "Eta-11",
            Nickname = "Savage Beasts",
            DisplayName = "MTF Eta-11（野蛮节拍）",
            Classification = MtfTaskForceClassification.Esoteric,
            UnlockProcedureIds = [ResearchNodeIds.Procedure("scp-066")],
            SpecialtyScpIds = ["scp-066"],
            CaptureBonus = 0.35f,
            RecallBonus = 0.15f,
        });
        RegisterSpecial(new MtfTaskForceDefinition
        {
            Id = "mtf.mu-4",
            GreekCode = "Mu-4",
            Nickname = "Debuggers",
            DisplayName = "MTF Mu-4（调试员）",
            Classification = MtfTaskForceClassification.Engineering,
            UnlockProcedureIds = [ResearchNodeIds.Procedure("scp-079")],
            SpecialtyFlags = ScpBehaviorFlags.NetworkIsolated,
            SpecialtyScpIds = ["scp-079"],
            CaptureBonus = 0.35f,
            RecallBonus = 0.15f,
        });
        RegisterSpecial(new MtfTaskForceDefinition
        {
            Id = "mtf.xi-3",
            GreekCode = "Xi-3",
            Nickname = "Body Snatchers",
            DisplayName = "MTF Xi-3（夺体者）",
            Classification = MtfTaskForceClassification.Undercover,
            UnlockProcedureIds =
            [
                ResearchNodeIds.Procedure("scp-035"),
                ResearchNodeIds.Procedure("scp-3114"),
            ],
            SpecialtyFlags = ScpBehaviorFlags.IdentityTheftRisk,
            SpecialtyScpIds = ["scp-035", "scp-3114"],
            CaptureBonus = 0.3f,
            RecallBonus = 0.3f,
        });
    }

    /// <summary>
    /// Returns null for an unknown Id instead of throwing.
    /// </summary>
    public static MtfTaskForceDefinition? Get(string id)
    {
        EnsureInitialized();
        return _special.GetValueOrDefault(id);
    }

    /// <summary>
    /// 编队是否已解锁（科技 或 任一过程）
    /// </summary>
    public static bool IsUnlocked(GameWorld world, MtfTaskForceDefinition def)
    {
        // A set tech ID is mandatory: missing it fails even if a listed procedure is unlocked.
        if (!string.IsNullOrEmpty(def.UnlockTechId) && !world.UnlockedTechs.Contains(def.UnlockTechId))
            return false;
        // Procedure IDs are looked up in the same UnlockedTechs set as techs, and one match is
        // enough.
        if (def.UnlockProcedureIds.Length > 0 &&
            !def.UnlockProcedureIds.Any(id => world.UnlockedTechs.Contains(id)))
            return false;
        // A definition with no tech and no procedures is never unlocked. Example: Epsilon-11
        // passes once "tech.mtf.tactics" is unlocked; a definition with both a tech and procedures
        // needs the tech plus at least one procedure.
        return !string.IsNullOrEmpty(def.UnlockTechId) || def.UnlockProcedureIds.Length > 0;
    }

    /// <summary>
    /// An unknown Id counts as locked.
    /// </summary>
    public static bool IsUnlocked(GameWorld world, string taskForceId)
    {
        var def = Get(taskForceId);
        return def != null && IsUnlocked(world, def);
    }

    /// <summary>
    /// Runs lazily as an iterator, so initialization and the unlock checks happen during
    /// enumeration rather than at the call, and they reflect world state at that time.
    /// </summary>
    public static IEnumerable<MtfTaskForceDefinition> GetUnlockedSpecialForces(GameWorld world)
    {
        EnsureInitialized();
        foreach (var (_, def) in _special)
        {
            if (IsUnlocked(world, def))
                yield return def;
        }
    }

    /// <summary>已占用的编队绰号（候选人生成时避免重名）。</summary>
    public static HashSet<string> GetReservedNicknames()
    {
        // Builds a new case-insensitive set on each call, so callers may modify it freely.
        EnsureInitialized();
        return _special.Values
            .Select(d => d.Nickname)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
    }

    private static void RegisterSpecial(MtfTaskForceDefinition def) => _special[def.Id] = def;
}
