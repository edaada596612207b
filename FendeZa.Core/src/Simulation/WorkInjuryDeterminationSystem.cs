/*
 * Tracks work-injury claims for non-D-class staff, from registration through HR confirmation to
 * ethics resolution. The state lives in static collections shared by every GameWorld and persists
 * until Reset clears it. RegisterDeferredClaim and OpenCase mark the staff member as
 * claim-blocked. OpenCase also opens an ethics case whose SourceEvent "workinjury.{id}" later lets
 * OnCaseResolved recover the staff id, lift the block and, on ConfirmCompensation, hand the stored
 * amount to insurance. Update penalises and closes cases whose deadline has passed.
 */
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>
/// 工伤认定流程（HR → 伦理）。
/// HR 确认后，理赔走伦理面板审批（确认赔付）或驳回。
/// </summary>
public static class WorkInjuryDeterminationSystem
{
    /// <summary>
    /// This value appears only in the case text; Update compares against each case's own
    /// DeadlineMinute.
    /// </summary>
    private const int DeadlineDays = 7;
    private const int MinutesPerDay = 1440;

    /// <summary>
    /// Staff whose claims IsClaimBlocked reports as blocked until their case is resolved.
    /// </summary>
    private static readonly HashSet<Guid> PendingClaimStaffIds = [];
    private static readonly HashSet<string> HrConfirmedCaseIds = [];
    /// <summary>
    /// Holds the claim amount per staff member; registering the same person again overwrites the
    /// earlier amount.
    /// </summary>
    private static readonly Dictionary<Guid, (PersonnelType Type, decimal Claim)> DeferredClaims = [];
    private static readonly decimal LawsuitCost = 25_000m;

    public static void Reset()
    {
        PendingClaimStaffIds.Clear();
        HrConfirmedCaseIds.Clear();
        DeferredClaims.Clear();
    }

    /// <summary>
    /// 阶段0：任务中止 → 立即存入理赔申请（保留来源，不重开 HR 工伤认定）。
    /// D 级人员不单独发起认定。
    /// </summary>
    public static void RegisterDeferredClaim(StaffMember person, decimal claim)
    {
        if (person.Type == PersonnelType.DClass) return;

        PendingClaimStaffIds.Add(person.Id);
        DeferredClaims[person.Id] = (person.Type, claim);
    }

    /// <summary>
    /// 阶段1：HR 工伤认定流程（失职伤亡 / 复活后）。
    /// </summary>
    public static void OpenCase(GameWorld world, StaffMember person, bool isDeath)
    {
        if (person.Type == PersonnelType.DClass) return;

        var sourceKey = $"workinjury.{person.Id}";
        // Allows only one unresolved case per staff member, but a new case can open once the
        // previous one is resolved.
        if (world.EthicsCases.Any(c => !c.IsResolved && c.SourceEvent == sourceKey))
            return;

        PendingClaimStaffIds.Add(person.Id);

        var headline = isDeath ? $"工伤认定 — {person.Name}（阵亡）" : $"工伤认定 — {person.Name}（重伤）";
        var body = isDeath
            ? $"{person.Name} 在站点行动中阵亡。人事与伦理委员会须在 {DeadlineDays} 日内完成工伤认定与理赔程序，否则将面临审计与诉讼风险。"
            : $"{person.Name} 受重伤。须启动 HR 工伤认定流程并在伦理面板备案。";

        EthicsSystem.OpenWorkInjuryCase(world, headline, body, person.Name, sourceKey);
    }

    public static bool TryHrConfirm(GameWorld world, string caseId)
    {
        // A repeated confirm returns false, so the HR event is logged once per case.
        if (HrConfirmedCaseIds.Contains(caseId))
            return false;

        var caseItem = world.EthicsCases.FirstOrDefault(c => c.Id == caseId && !c.IsResolved);
        // A missing or already-resolved case gives null here, which is not equal to
        // WorkInjuryDetermination, so the call returns false.
        if (caseItem?.Type != EthicsCaseType.WorkInjuryDetermination)
            return false;

        HrConfirmedCaseIds.Add(caseId);
        world.AddEvent("工伤认定", $"HR 已确认 {caseItem.RelatedPersonName} 工伤材料。", GameEventSeverity.Info);
        return true;
    }

    public static bool IsHrConfirmed(string caseId) => HrConfirmedCaseIds.Contains(caseId);

    public static bool IsClaimBlocked(Guid staffId) => PendingClaimStaffIds.Contains(staffId);

    public static void OnCaseResolved(GameWorld world, EthicsCase ethicsCase, EthicsResolution resolution)
    {
        if (ethicsCase.Type != EthicsCaseType.WorkInjuryDetermination)
            return;

        // Stripping the prefix recovers the staff Guid. A null or non-GUID SourceEvent leaves
        // staffId null, so only the HR flag is cleared.
        var staffIdStr = ethicsCase.SourceEvent?.Replace("workinjury.", "");
        Guid? staffId = Guid.TryParse(staffIdStr, out var parsed) ? parsed : null;

        HrConfirmedCaseIds.Remove(ethicsCase.Id);

        // For any other resolution, the deferred claim is discarded below without any payout.
        if (resolution == EthicsResolution.ConfirmCompensation && staffId.HasValue)
        {
            if (DeferredClaims.Remove(staffId.Value, out var deferred))
            {
                // 阶段0已登记：确认赔付后移交理赔
                InsuranceClaimsSystem.AddDeferredClaim(world, deferred.Claim);
            }
        }

        if (staffId.HasValue)
        {
            PendingClaimStaffIds.Remove(staffId.Value);
            DeferredClaims.Remove(staffId.Value);
        }
    }

    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0)
            return;

        // The list is materialised first so that resolving cases inside the loop does not change
        // the sequence being enumerated.
        var openCases = world.EthicsCases
            .Where(c => !c.IsResolved && c.Type == EthicsCaseType.WorkInjuryDetermination)
            .ToList();

        foreach (var caseItem in openCases)
        {
            // A case is overdue only once GameMinute passes DeadlineMinute; the deadline minute
            // itself still counts as on time.
            if (world.GameMinute <= caseItem.DeadlineMinute)
                continue;

            // Each overdue case costs 8 rating points and 25,000 balance once, because it is
            // resolved at the end of this iteration.
            AuditSystem.AdjustRating(world, -8, "工伤认定超期");
            world.Balance -= LawsuitCost;

            // The cooldown is keyed per case and lasts one day (1440 minutes).
            world.Cassie.Enqueue(new Cassie.CassieAnnouncement
            {
                Code = "HR-WIN-01",
                Headline = "人事通告",
                Message = $"{caseItem.RelatedPersonName} 工伤认定超期，审计与诉讼风险已触发。",
                Priority = Cassie.CassiePriority.Warning,
                GameMinute = world.GameMinute
            }, cooldownKey: $"hr.win.{caseItem.Id}", cooldownMinutes: MinutesPerDay);

            EthicsSystem.ResolveCase(world, caseItem.Id, EthicsResolution.DisputeLiability);
        }
    }
}
