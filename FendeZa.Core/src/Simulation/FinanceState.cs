/*
 * Holds mutable site finance state. It tracks monthly spend against caps for each budget category,
 * penalty and fine totals, peer rating, O5 grants, insurance, projected MTF costs, and the flags
 * and day markers for reorganization, surprise audits, appeals, sponsorships and collaborations.
 * Integer day fields default to -1 to mean "not yet happened", and callers must compare against
 * that sentinel. Reset clears only the monthly spend, penalty and leak-fine tracking; every other
 * field survives it.
 */
namespace FendeZa.Core.Simulation;

public sealed class FinanceState
{
    /// <summary>
    /// Spend fields count up through the month and pair with the Month…Cap fields below.
    /// </summary>
    public decimal MonthResearchSpent { get; set; }

    public decimal MonthWarheadResearchSpent { get; set; }

    public decimal MonthConventionalResearchSpent { get; set; }

    public decimal MonthConstructionSpent { get; set; }

    public decimal MonthMtfSpent { get; set; }

    /// <summary>
    /// Caps start at 0 until set; Reset clears the research, construction and MTF caps but not the
    /// warhead or conventional research caps.
    /// </summary>
    public decimal MonthResearchCap { get; set; }

    public decimal MonthWarheadResearchCap { get; set; }

    public decimal MonthConventionalResearchCap { get; set; }

    public decimal MonthConstructionCap { get; set; }

    public decimal MonthMtfCap { get; set; }

    /// <summary>
    /// Keys are matched ordinally, so the casing must match exactly; Reset empties the dictionary.
    /// </summary>
    public Dictionary<string, bool> LeakFinesApplied { get; } = new(StringComparer.Ordinal);

    /// <summary>
    /// -1 means no quota warning has been issued; Reset restores it.
    /// </summary>
    public int LastQuotaWarningDay { get; set; } = -1;

    public decimal LastBudgetOverspendPenalty { get; set; }

    public decimal LastLeakFineTotal { get; set; }

    public decimal LastRiskSurcharge { get; set; }

    /// <summary>预算绩效倍率（忠诚度维度影响预拨款）。</summary>
    public float BudgetPerformanceMultiplier { get; set; } = 1f;

    /// <summary>O5 对标比考核百分位（0-100）。</summary>
    public int PeerRankPercentile { get; set; } = 50;

    /// <summary>对标评级带来的预算倍率。</summary>
    public decimal PeerIncomeMultiplier { get; set; } = 1m;

    /// <summary>
    /// -1 means no peer rating has been taken yet; Reset leaves this and the other peer fields
    /// untouched.
    /// </summary>
    public int LastPeerRatingDay { get; set; } = -1;

    public string PeerRatingSummary { get; set; } = "";

    /// <summary>
    /// O5GrantRemaining pairs with O5GrantCategory, where null means the grant is tied to no
    /// category.
    /// </summary>
    public decimal O5GrantRemaining { get; set; }

    public ProjectBudgetCategory? O5GrantCategory { get; set; }

    /// <summary>
    /// New state starts on FoundationPooled.
    /// </summary>
    public InsurancePolicy InsurancePolicy { get; set; } = InsurancePolicy.FoundationPooled;

    public int LastInsurancePolicyChangeDay { get; set; } = -1;

    public decimal PendingClaimsTotal { get; set; }

    /// <summary>
    /// -1 means there is no claims backlog.
    /// </summary>
    public int ClaimsBacklogSinceDay { get; set; } = -1;

    public decimal LastInsurancePremium { get; set; }

    public decimal LastDepreciationSurcharge { get; set; }

    /// <summary>MTF 维护成本按下一笔支出单列，前端瀑布流使用。</summary>
    public decimal ProjectedMtfDispatchCost { get; set; }

    /// <summary>
    /// Projected MTF costs are not cleared by Reset.
    /// </summary>
    public decimal ProjectedMtfRecallCost { get; set; }

    public decimal ProjectedMtfCoordinatedCost { get; set; }

    public decimal ProjectedMtfReconCost { get; set; }

    public decimal ProjectedMtfAmmoResupplyCost { get; set; }

    public decimal ProjectedMtfVehicleSurcharge { get; set; }

    public decimal ProjectedMtfJointExerciseCost { get; set; }

    public bool ReorganizationActive { get; set; }

    /// <summary>
    /// Unlike the day fields, this is an absolute game minute and defaults to 0.
    /// </summary>
    public long ReorganizationUntilMinute { get; set; }

    public bool ReorganizationOfferPending { get; set; }

    /// <summary>
    /// Once set, this stays true; Reset does not clear it.
    /// </summary>
    public bool ReorganizationUsed { get; set; }

    public bool SurpriseAuditPending { get; set; }

    public int LastSurpriseAuditDay { get; set; } = -1;

    public bool AppealWindowOpen { get; set; }

    /// <summary>
    /// The appeal day fields default to -1; the snapshots keep the penalty and score at the moment
    /// the window opened.
    /// </summary>
    public int AppealWindowUntilDay { get; set; } = -1;

    public int AppealSettlementDay { get; set; } = -1;

    public decimal AppealPenaltySnapshot { get; set; }

    public bool AppealSubmittedThisWindow { get; set; }

    public int AppealLowScoreSnapshot { get; set; }

    /// <summary>
    /// Null means no sponsorship is active.
    /// </summary>
    public ResearchSponsorshipDepartment? ActiveSponsorship { get; set; }

    public int SponsorshipSignedDay { get; set; } = -1;

    public int SponsorshipCooldownUntilDay { get; set; } = -1;

    /// <summary>
    /// KPI baselines hold research points and the unlocked-tech count at signing, so progress can
    /// be measured as the difference.
    /// </summary>
    public int SponsorshipKpiBaselineResearchPoints { get; set; }

    public int SponsorshipKpiBaselineUnlockedTechs { get; set; }

    public bool SponsorshipOfferPending { get; set; }

    public bool SponsorshipBioBreachThisMonth { get; set; }

    public bool CollaborationOfferPending { get; set; }

    public bool CollaborationActive { get; set; }

    public int CollaborationUntilDay { get; set; }

    public int CollaborationSignedDay { get; set; } = -1;

    public int CollaborationCooldownUntilDay { get; set; } = -1;

    /// <summary>
    /// Collaboration fields, like sponsorship, are left untouched by Reset.
    /// </summary>
    public int CollaborationLeakRisk { get; set; }

    public int LastWarheadBudgetWarningDay { get; set; } = -1;

    public int InspectionBonusUntilDay { get; set; } = -1;

    /// <summary>
    /// Reset zeroes monthly spend and penalty totals and sets BudgetPerformanceMultiplier back to
    /// 1. It leaves the peer rating, grant, insurance, projections and every offer, appeal and
    /// cooldown field as they are.
    /// </summary>
    public void Reset()
    {
        MonthResearchSpent = 0m;
        MonthWarheadResearchSpent = 0m;
        MonthConventionalResearchSpent = 0m;
        MonthConstructionSpent = 0m;
        MonthMtfSpent = 0m;
        MonthResearchCap = 0m;
        MonthConstructionCap = 0m;
        MonthMtfCap = 0m;
        LastBudgetOverspendPenalty = 0m;
        BudgetPerformanceMultiplier = 1f;
        LastLeakFineTotal = 0m;
        LastRiskSurcharge = 0m;
        LeakFinesApplied.Clear();
        LastQuotaWarningDay = -1;
    }
}
