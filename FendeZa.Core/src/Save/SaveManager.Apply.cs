/*
 * Rebuilds a live GameWorld from a deserialized GameSave in one long pass. Each block is gated on
 * save.Version: newer saves copy their stored fields, while older ones get fixed defaults, a
 * system reset or a migration helper. The pass runs in a set order. Scalar and subsystem state
 * comes first (logistics, finance, HR, containment, factions, missions, ethics), then structures
 * placed per floor, staff, MTF squads and deployments, SCP entities, mail and events, CASSIE,
 * warheads and doors, and finally derived figures are recomputed. Most collections are cleared and
 * refilled, and most enum names go through TryParse with a fallback. Some systems keep static
 * state outside the world, so they are restored through their own RestoreState or Reset calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Personnel;
using FendeZa.Core.Research;
using FendeZa.Core.Simulation;
using FendeZa.Core.Warhead;

namespace FendeZa.Core.Save;

public static partial class SaveManager
{
    /// <summary>
    /// Applies save to world in a fixed sequence, so later steps can read values set earlier, such
    /// as the game minute, the audit rating, the D-class labor flag and the placed structures. A
    /// block with no else branch leaves the world's current values for saves below its version.
    /// Report receives a progress label and a fraction that climbs through 0.32, 0.48, 0.6, 0.72,
    /// 0.84, 0.94 and 1 as the map, staff, SCPs, mail, system state and final sync are loaded.
    /// </summary>
    private static void ApplyGameSaveCore(GameWorld world, GameSave save, Action<string, float> Report)
    {
        // The game minute is restored first because later steps compare against it or fall back to
        // it: the upgrade conversion for saves before 22, the HiredAtMinute fallback for staff,
        // and loose SCP entities whose LooseSinceMinute is zero.
        world.GameMinute = save.GameMinute;
                    world.Balance = save.Balance;
                    world.SiteThreatLevel = save.SiteThreatLevel;
                    // Saves before version 25 have no stored bonus, so it starts at zero rather
                    // than keeping whatever the world held.
                    world.SiteThreatBonus = save.Version >= 25 ? save.SiteThreatBonus : 0;
                    world.SiteAuditRating = save.SiteAuditRating;
                    world.AuditReviewUntilMinute = save.AuditReviewUntilMinute;
                    world.Supplies = save.Supplies;
                    world.CleanWater = save.CleanWater;
                    world.FoodRations = save.FoodRations;
                    // Version 34 added medical supplies, D-class unrest and two alert days. Older
                    // saves derive medical stock from general supplies and mark both alert days as
                    // never fired with -1.
                    if (save.Version >= 34)
                    {
                        world.Logistics.MedicalSupplies = save.MedicalSupplies;
                        world.Logistics.DClassUnrestPressure = save.DClassUnrestPressure;
                        world.Logistics.DClassUnrestHighAlertDay = save.DClassUnrestHighAlertDay;
                        world.Logistics.LastLab01AlertDay = save.LastLab01AlertDay;
                    }
                    else
                    {
                        // Half the general supplies, but never below 30. A save with 100 supplies
                        // starts at 50 medical, and one with 40 supplies starts at 30, because 20
                        // is raised to the floor.
                        world.Logistics.MedicalSupplies = Math.Max(30, save.Supplies / 2);
                        world.Logistics.DClassUnrestPressure = 0f;
                        world.Logistics.DClassUnrestHighAlertDay = -1;
                        world.Logistics.LastLab01AlertDay = -1;
                    }

                    // Version 35 added spoilage, the supply convoy, ration and SCP-914/500
                    // policies, black-market bookkeeping and cold-chain state. Inside this branch
                    // each enum field is assigned only when the stored name parses, so an empty or
                    // unknown name leaves the world's current value in place. The else branch
                    // writes explicit starting values instead.
                    if (save.Version >= 35)
                    {
                        world.Logistics.FoodSpoilageAccumulator = save.FoodSpoilageAccumulator;
                        world.Logistics.MedicalSpoilageAccumulator = save.MedicalSpoilageAccumulator;
                        if (Enum.TryParse<SupplyConvoyPhase>(save.ConvoyPhase, out var cp))
                        {
                            world.Logistics.Convoy.Phase = cp;
                        }

                        // Convoy timing, pending cargo and the last event note are copied even
                        // when the phase name above failed to parse, so they can sit beside a
                        // phase left from before the load.
                        world.Logistics.Convoy.NextArrivalMinute = save.ConvoyNextArrivalMinute;
                        world.Logistics.Convoy.DelayedUntilMinute = save.ConvoyDelayedUntilMinute;
                        world.Logistics.Convoy.PendingFood = save.ConvoyPendingFood;
                        world.Logistics.Convoy.PendingMedical = save.ConvoyPendingMedical;
                        world.Logistics.Convoy.LastEventNote = save.ConvoyLastEventNote;
                        if (Enum.TryParse<RationLevel>(save.RationLevel, out var rl))
                        {
                            world.Logistics.RationLevel = rl;
                        }

                        if (Enum.TryParse<Scp914OutputTarget>(save.Scp914Target, out var scpTarget))
                        {
                            world.Logistics.Scp914Target = scpTarget;
                        }

                        if (Enum.TryParse<Scp500Policy>(save.Scp500Policy, out var scPolicy))
                        {
                            world.Logistics.Scp500Policy = scPolicy;
                        }

                        // The pill count and the security medical priority flag are copied as
                        // stored. The pre-35 branch sets them to 8 and true.
                        world.Logistics.Scp500RemainingPills = save.Scp500RemainingPills;
                        world.Logistics.MedicalPrioritySecurity = save.MedicalPrioritySecurity;
                        world.Logistics.BuildingMaterials = save.BuildingMaterials;
                        world.Logistics.HazardousWasteStockpile = save.HazardousWasteStockpile;
                        // Saves from 35 to 37 stored this debt in a smaller unit, and it is scaled
                        // by 50000 on load. A stored 3 becomes 150000, while saves from 38 on
                        // already hold the final amount and are copied unchanged.
                        world.Logistics.HiddenBlackMarketDebt = save.Version >= 38
                            ? save.HiddenBlackMarketDebt
                            : save.HiddenBlackMarketDebt * 50000m;
                        world.Logistics.BlackMarketPurchases = save.BlackMarketPurchases;
                        world.Logistics.LastAirdropMinute = save.LastAirdropMinute;
                        world.Logistics.LastBlackMarketMinute = save.LastBlackMarketMinute;
                        world.Logistics.LastScp914OutputMinute = save.LastScp914OutputMinute;
                        world.Logistics.MtfSupplyDiscount = save.MtfSupplyDiscount;
                        // Ammunition stock was first saved at version 61. Saves from 35 to 60
                        // start at 80.
                        world.Logistics.MtfAmmunitionStock = save.Version >= 61 ? save.MtfAmmunitionStock : 80;
                        // The resupply timestamp and recon intel arrive at version 62. Saves from
                        // 35 to 61 use -1 as the last resupply minute.
                        world.Logistics.LastMtfAmmoResupplyMinute = save.Version >= 62 ? save.LastMtfAmmoResupplyMinute : -1L;
                        // The saved intel is copied field by field into a new MtfReconIntel. A
                        // save before 62, or one whose intel entry is null, sets the pending intel
                        // to null, which drops any intel the world held.
                        world.Logistics.PendingMtfReconIntel = save.Version >= 62 && save.PendingMtfReconIntel != null
                            ? new FendeZa.Core.Mtf.MtfReconIntel
                            {
                                ScpDefinitionId = save.PendingMtfReconIntel.ScpDefinitionId,
                                CaptureBonus = save.PendingMtfReconIntel.CaptureBonus,
                                ExpiresAtMinute = save.PendingMtfReconIntel.ExpiresAtMinute
                            }
                            : null;
                        // Cold-chain state is copied as stored. Saves before 35 get no disruption,
                        // no spoiled samples and -1 as the start minute.
                        world.Logistics.ColdChainDisrupted = save.ColdChainDisrupted;
                        world.Logistics.ColdChainSpoiledSamples = save.ColdChainSpoiledSamples;
                        world.Logistics.ColdChainDisruptedSinceMinute = save.ColdChainDisruptedSinceMinute;
                    }
                    else
                    {
                        // Pre-35 defaults: empty spoilage accumulators, a reset convoy, standard
                        // rations, SCP-914 output aimed at Research, SCP-500 held for critical
                        // cases with 8 pills, security first in medical priority, no materials,
                        // waste or debt, and -1 for each last-event minute.
                        world.Logistics.FoodSpoilageAccumulator = 0f;
                        world.Logistics.MedicalSpoilageAccumulator = 0f;
                        world.Logistics.Convoy.Reset();
                        world.Logistics.RationLevel = RationLevel.Standard;
                        world.Logistics.Scp914Target = Scp914OutputTarget.Research;
                        world.Logistics.Scp500Policy = Scp500Policy.ReserveCritical;
                        world.Logistics.Scp500RemainingPills = 8;
                        world.Logistics.MedicalPrioritySecurity = true;
                        world.Logistics.BuildingMaterials = 0;
                        world.Logistics.HazardousWasteStockpile = 0;
                        world.Logistics.HiddenBlackMarketDebt = 0m;
                        world.Logistics.BlackMarketPurchases = 0;
                        world.Logistics.LastAirdropMinute = -1;
                        world.Logistics.LastBlackMarketMinute = -1;
                        world.Logistics.LastScp914OutputMinute = -1;
                        world.Logistics.MtfSupplyDiscount = 0f;
                        world.Logistics.ColdChainDisrupted = false;
                        world.Logistics.ColdChainSpoiledSamples = 0;
                        world.Logistics.ColdChainDisruptedSinceMinute = -1;
                    }

                    // Version 36 inventory-audit state. The else branch clears the active
                    // discrepancy and the investigation, zeroes progress, book delta and pending
                    // penalties, and sets the last trigger and spoilage days to -1.
                    if (save.Version >= 36)
                    {
                        world.Logistics.AuditDiscrepancyActive = save.AuditDiscrepancyActive;
                        // The category and the cause parse independently. Either can fail and keep
                        // its current value while the numeric audit fields beside it are still
                        // copied.
                        if (Enum.TryParse<InventoryAuditCategory>(save.AuditCategory, out var ac))
                        {
                            world.Logistics.AuditCategory = ac;
                        }

                        world.Logistics.AuditBookDelta = save.AuditBookDelta;
                        world.Logistics.AuditOpenedDay = save.AuditOpenedDay;
                        world.Logistics.AuditInvestigating = save.AuditInvestigating;
                        world.Logistics.AuditProgress = save.AuditProgress;
                        world.Logistics.AuditLastTriggerDay = save.AuditLastTriggerDay;
                        if (Enum.TryParse<InventoryAuditCause>(save.AuditCause, out var acause))
                        {
                            world.Logistics.AuditCause = acause;
                        }

                        world.Logistics.AuditPendingPenaltyCount = save.AuditPendingPenaltyCount;
                        world.Logistics.LastSpoilageEventDay = save.LastSpoilageEventDay;
                    }
                    else
                    {
                        world.Logistics.AuditDiscrepancyActive = false;
                        world.Logistics.AuditInvestigating = false;
                        world.Logistics.AuditProgress = 0f;
                        world.Logistics.AuditBookDelta = 0;
                        world.Logistics.AuditLastTriggerDay = -1;
                        world.Logistics.AuditCause = InventoryAuditCause.None;
                        world.Logistics.AuditPendingPenaltyCount = 0;
                        world.Logistics.LastSpoilageEventDay = -1;
                    }

                    // Version 37 monthly budget tracking: spend and cap per category, penalties,
                    // multipliers, leak fines and the quota warning day.
                    if (save.Version >= 37)
                    {
                        world.Finance.MonthResearchSpent = save.MonthResearchSpent;
                        world.Finance.MonthConstructionSpent = save.MonthConstructionSpent;
                        world.Finance.MonthMtfSpent = save.MonthMtfSpent;
                        world.Finance.MonthResearchCap = save.MonthResearchCap;
                        world.Finance.MonthConstructionCap = save.MonthConstructionCap;
                        world.Finance.MonthMtfCap = save.MonthMtfCap;
                        world.Finance.LastBudgetOverspendPenalty = save.LastBudgetOverspendPenalty;
                        // A zero or negative multiplier loads as the neutral 1. For example, 0
                        // becomes 1 and -0.2 becomes 1, while 0.8 stays 0.8.
                        world.Finance.BudgetPerformanceMultiplier = save.BudgetPerformanceMultiplier <= 0f
                            ? 1f
                            : save.BudgetPerformanceMultiplier;
                        world.Finance.LastLeakFineTotal = save.LastLeakFineTotal;
                        world.Finance.LastRiskSurcharge = save.LastRiskSurcharge;
                        // The fines map is cleared before copying, so fines from a world loaded
                        // earlier do not carry over. Each saved key is then written through the
                        // indexer.
                        world.Finance.LeakFinesApplied.Clear();
                        foreach (var kv in save.LeakFinesApplied)
                        {
                            world.Finance.LeakFinesApplied[kv.Key] = kv.Value;
                        }

                        world.Finance.LastQuotaWarningDay = save.LastQuotaWarningDay;
                    }
                    else
                    {
                        // Saves before 37 reset the finance state entirely and then have
                        // ProjectBudgetSystem recompute the monthly caps from the current world.
                        world.Finance.Reset();
                        ProjectBudgetSystem.RefreshMonthCaps(world);
                    }

                    // Version 38 covers the O5 grant, peer rating, insurance, projected MTF costs,
                    // reorganization and surprise audits. There is no else branch, so older saves
                    // keep what world.Finance already holds, which for saves before 37 is the
                    // reset state above.
                    if (save.Version >= 38)
                    {
                        world.Finance.O5GrantRemaining = save.O5GrantRemaining;
                        // An empty category string skips the parse, leaving the grant category as
                        // it was.
                        if (!string.IsNullOrEmpty(save.O5GrantCategory) &&
                            Enum.TryParse<ProjectBudgetCategory>(save.O5GrantCategory, out var og))
                        {
                            world.Finance.O5GrantCategory = og;
                        }

                        world.Finance.PeerRankPercentile = save.PeerRankPercentile;
                        // The decimal income multiplier follows the same neutral-default rule: 0
                        // or below loads as 1, and 1.15 stays 1.15.
                        world.Finance.PeerIncomeMultiplier = save.PeerIncomeMultiplier <= 0m
                            ? 1m
                            : save.PeerIncomeMultiplier;
                        world.Finance.LastPeerRatingDay = save.LastPeerRatingDay;
                        // A null summary becomes an empty string, so readers of PeerRatingSummary
                        // always get a non-null value.
                        world.Finance.PeerRatingSummary = save.PeerRatingSummary ?? "";
                        // An unknown policy name keeps the current insurance policy, while the
                        // claim and premium figures after it are still copied.
                        if (Enum.TryParse<InsurancePolicy>(save.InsurancePolicy, out var pol))
                        {
                            world.Finance.InsurancePolicy = pol;
                        }

                        world.Finance.PendingClaimsTotal = save.PendingClaimsTotal;
                        world.Finance.LastInsurancePremium = save.LastInsurancePremium;
                        world.Finance.LastInsurancePolicyChangeDay = save.LastInsurancePolicyChangeDay;
                        world.Finance.ClaimsBacklogSinceDay = save.ClaimsBacklogSinceDay;
                        world.Finance.LastDepreciationSurcharge = save.LastDepreciationSurcharge;
                        world.Finance.ProjectedMtfDispatchCost = save.ProjectedMtfDispatchCost;
                        world.Finance.ProjectedMtfRecallCost = save.ProjectedMtfRecallCost;
                        // Each projected MTF cost introduced after 38 is zeroed when the save
                        // predates its field: coordinated at 61, recon and ammo resupply at 62,
                        // vehicle surcharge and joint exercise at 63.
                        world.Finance.ProjectedMtfCoordinatedCost = save.Version >= 61 ? save.ProjectedMtfCoordinatedCost : 0m;
                        world.Finance.ProjectedMtfReconCost = save.Version >= 62 ? save.ProjectedMtfReconCost : 0m;
                        world.Finance.ProjectedMtfAmmoResupplyCost = save.Version >= 62 ? save.ProjectedMtfAmmoResupplyCost : 0m;
                        world.Finance.ProjectedMtfVehicleSurcharge = save.Version >= 63 ? save.ProjectedMtfVehicleSurcharge : 0m;
                        world.Finance.ProjectedMtfJointExerciseCost = save.Version >= 63 ? save.ProjectedMtfJointExerciseCost : 0m;
                        // Reorganization and surprise-audit flags and their days are copied as
                        // stored, for saves from 38.
                        world.Finance.ReorganizationActive = save.ReorganizationActive;
                        world.Finance.ReorganizationUntilMinute = save.ReorganizationUntilMinute;
                        world.Finance.ReorganizationOfferPending = save.ReorganizationOfferPending;
                        world.Finance.ReorganizationUsed = save.ReorganizationUsed;
                        world.Finance.LastSurpriseAuditDay = save.LastSurpriseAuditDay;
                        world.Finance.SurpriseAuditPending = save.SurpriseAuditPending;
                    }

                    // Version 39 appeal window and research sponsorship fields. There is no else
                    // branch, so older saves keep the current values.
                    if (save.Version >= 39)
                    {
                        world.Finance.AppealWindowOpen = save.AppealWindowOpen;
                        world.Finance.AppealWindowUntilDay = save.AppealWindowUntilDay;
                        world.Finance.AppealSettlementDay = save.AppealSettlementDay;
                        world.Finance.AppealPenaltySnapshot = save.AppealPenaltySnapshot;
                        world.Finance.AppealSubmittedThisWindow = save.AppealSubmittedThisWindow;
                        world.Finance.AppealLowScoreSnapshot = save.AppealLowScoreSnapshot;
                        // As with the grant category, an empty sponsorship name skips the parse
                        // and leaves the current department.
                        if (!string.IsNullOrEmpty(save.ActiveSponsorship) &&
                            Enum.TryParse<ResearchSponsorshipDepartment>(save.ActiveSponsorship, out var sp))
                        {
                            world.Finance.ActiveSponsorship = sp;
                        }

                        world.Finance.SponsorshipSignedDay = save.SponsorshipSignedDay;
                        // The KPI baselines are the research points and unlocked tech count
                        // recorded at signing, restored as stored.
                        world.Finance.SponsorshipKpiBaselineResearchPoints = save.SponsorshipKpiBaselineResearchPoints;
                        world.Finance.SponsorshipKpiBaselineUnlockedTechs = save.SponsorshipKpiBaselineUnlockedTechs;
                        world.Finance.SponsorshipOfferPending = save.SponsorshipOfferPending;
                        world.Finance.SponsorshipCooldownUntilDay = save.SponsorshipCooldownUntilDay;
                        world.Finance.SponsorshipBioBreachThisMonth = save.SponsorshipBioBreachThisMonth;
                    }

                    // Automatic shift rotation and its last day are restored from version 40.
                    // Older saves keep the world's current settings.
                    if (save.Version >= 40)
                    {
                        world.AutoShiftRotation = save.AutoShiftRotation;
                        world.LastShiftRotationDay = save.LastShiftRotationDay;
                    }

                    // Version 41 headcount and morale. Older saves run
                    // HeadcountAuthorizationSystem's new-game initializer instead of loading
                    // values.
                    if (save.Version >= 41)
                    {
                        world.AuthorizedStaffCap = save.AuthorizedStaffCap;
                        world.HeadcountGrantsFromContracts = save.HeadcountGrantsFromContracts;
                        world.SiteMorale = save.SiteMorale;
                        world.LastHeadcountPenaltyDay = save.LastHeadcountPenaltyDay;
                        world.LastMoraleRumorDay = save.LastMoraleRumorDay;
                    }
                    else
                    {
                        HeadcountAuthorizationSystem.InitializeForNewGame(world);
                    }

                    // Version 43 HR state: family housing policy, the consultant contract,
                    // recruitment and leak timers, director style scores and the recruitment pool.
                    if (save.Version >= 43)
                    {
                        if (Enum.TryParse<FamilyHousingPolicy>(save.FamilyHousingPolicy, out var fhc))
                        {
                            world.HrDeep.FamilyHousingPolicy = fhc;
                        }

                        world.HrDeep.Consultant.Active = save.ConsultantActive;
                        world.HrDeep.Consultant.OfferPending = save.ConsultantOfferPending;
                        world.HrDeep.Consultant.SignedDay = save.ConsultantSignedDay;
                        world.HrDeep.Consultant.ExpiresDay = save.ConsultantExpiresDay;
                        world.HrDeep.Consultant.CooldownUntilDay = save.ConsultantCooldownUntilDay;
                        world.HrDeep.Consultant.LastOfferDay = save.ConsultantLastOfferDay;
                        // The automatic and manual recruitment refresh days are stored separately
                        // and restored separately.
                        world.HrDeep.LastRecruitmentRefreshDay = save.LastRecruitmentRefreshDay;
                        world.HrDeep.LastManualRecruitmentRefreshDay = save.LastManualRecruitmentRefreshDay;
                        world.HrDeep.LastFileLeakDay = save.LastFileLeakDay;
                        world.HrDeep.LastFamilyRumorDay = save.LastFamilyRumorDay;
                        world.HrDeep.LastDirectorStyleMailDay = save.LastDirectorStyleMailDay;
                        // Each of the four style axes is written through the indexer, so the entry
                        // is created or replaced whatever the map held.
                        world.HrDeep.DirectorStyleScores[DirectorStyleAxis.Pragmatic] = save.DirectorStylePragmatic;
                        world.HrDeep.DirectorStyleScores[DirectorStyleAxis.Ethical] = save.DirectorStyleEthical;
                        world.HrDeep.DirectorStyleScores[DirectorStyleAxis.Aggressive] = save.DirectorStyleAggressive;
                        world.HrDeep.DirectorStyleScores[DirectorStyleAxis.Bureaucratic] = save.DirectorStyleBureaucratic;
                        // The dominant style is restored as saved rather than recomputed from the
                        // four scores, and an unparseable name keeps the current one.
                        if (Enum.TryParse<DirectorStyleAxis>(save.DominantDirectorStyle, out var fdStyle))
                        {
                            world.HrDeep.DominantDirectorStyle = fdStyle;
                        }

                        // The pool is cleared, then rebuilt in saved order. A candidate whose Type
                        // name does not parse is dropped. For the rest, an unparseable quality
                        // tier, security rank or specialty falls back to C, L1 or General.
                        world.HrDeep.RecruitmentPool.Clear();
                        foreach (var cs in save.RecruitmentPool)
                        {
                            if (Enum.TryParse<PersonnelType>(cs.Type, out var pt))
                            {
                                var tier = Enum.TryParse<RecruitmentQualityTier>(cs.QualityTier, out var qt)
                                    ? qt
                                    : RecruitmentQualityTier.C;
                                world.HrDeep.RecruitmentPool.Add(new RecruitmentCandidate
                                {
                                    Id = cs.Id,
                                    Type = pt,
                                    Name = cs.Name,
                                    PreviewSecurityRank = Enum.TryParse<SecurityRank>(cs.PreviewSecurityRank, out var sr)
                                        ? sr
                                        : SecurityRank.L1,
                                    PreviewSpecialty = Enum.TryParse<ResearchSpecialty>(cs.PreviewSpecialty, out var rs)
                                        ? rs
                                        : ResearchSpecialty.General,
                                    QualityTier = tier,
                                    HireCost = cs.HireCost
                                });
                            }
                        }
                    }
                    else
                    {
                        // Saves before 43 reset the HR state and then have RecruitmentPoolSystem
                        // generate a fresh pool instead of loading one.
                        world.HrDeep.Reset();
                        RecruitmentPoolSystem.RefreshPool(world);
                    }

                    // Version 44 covers the D-class source, replenish delay, riot state, lab alert
                    // days and the SCP test schedules and archive.
                    if (save.Version >= 44)
                    {
                        if (Enum.TryParse<DClassSourceKind>(save.DClassSource, out var dsk))
                        {
                            world.Logistics.DClassSource = dsk;
                        }

                        world.Logistics.DClassReplenishDelayedUntilDay = save.DClassReplenishDelayedUntilDay;
                        world.Logistics.DClassRiotActive = save.DClassRiotActive;
                        world.Logistics.RiotSuppressionProgress = save.RiotSuppressionProgress;
                        world.Logistics.RiotStartedDay = save.RiotStartedDay;
                        world.Logistics.LastRiotEndDay = save.LastRiotEndDay;
                        world.Logistics.LastLab02AlertDay = save.LastLab02AlertDay;
                        world.Logistics.LastRiotChaosDay = save.LastRiotChaosDay;
                        world.Logistics.LastRiotAuditDay = save.LastRiotAuditDay;
                        world.DClassTest.LastProcessedDay = save.DClassTestLastProcessedDay;
                        world.DClassTest.LastTst01AlertDay = save.LastTst01AlertDay;
                        // Schedules are rebuilt entry by entry in saved order, keeping each SCP's
                        // last test, next due day, overdue count and alert days.
                        world.DClassTest.Schedules.Clear();
                        foreach (var se in save.ScpTestSchedules)
                        {
                            world.DClassTest.Schedules.Add(new ScpTestScheduleEntry
                            {
                                ScpId = se.ScpId,
                                LastTestDay = se.LastTestDay,
                                NextDueDay = se.NextDueDay,
                                OverdueDays = se.OverdueDays,
                                LastOverduePenaltyDay = se.LastOverduePenaltyDay,
                                LastAutoAttemptDay = se.LastAutoAttemptDay,
                                LastDueAlertDay = se.LastDueAlertDay
                            });
                        }

                        // The archive is rebuilt in saved order. The loop variable sr shadows
                        // nothing else in this block, but the same name is used for the
                        // security-rank out variable in the recruitment pool above.
                        world.DClassTest.Archive.Clear();
                        foreach (var sr in save.DClassTestArchive)
                        {
                            world.DClassTest.Archive.Add(new DClassTestRecord
                            {
                                Day = sr.Day,
                                ScpId = sr.ScpId,
                                Outcome = sr.Outcome,
                                Manual = sr.Manual,
                                SubjectName = sr.SubjectName,
                                TestMethod = string.IsNullOrEmpty(sr.TestMethod) ? "LiveDClass" : sr.TestMethod,
                                IsolationCompliant = sr.IsolationCompliant,
                                AnomalyTriggered = sr.AnomalyTriggered,
                                SkillMatched = save.Version >= 46 && sr.SkillMatched
                            });
                        }
                    }

                    // Version 45 covers alternative testing, the casualty count, survivor threat,
                    // anomaly response and the mental debuff.
                    if (save.Version >= 45)
                    {
                        world.DClassTest.AlternativeTestingEnabled = save.AlternativeTestingEnabled;
                        world.DClassTest.MonthlyCasualtyCount = save.MonthlyCasualtyCount;
                        world.DClassTest.LastMonthlyReportMonth = save.LastMonthlyReportMonth;
                        world.DClassTest.SurvivorAnomalyThreatUntilDay = save.SurvivorAnomalyThreatUntilDay;
                        world.DClassTest.AnomalyResponseActive = save.AnomalyResponseActive;
                        world.DClassTest.AnomalyResponseProgress = save.AnomalyResponseProgress;
                        // A zero or negative requirement loads as 240 minutes. A stored 0 becomes
                        // 240, and a stored 180 stays 180.
                        world.DClassTest.AnomalyResponseRequiredMinutes = save.AnomalyResponseRequiredMinutes > 0f
                            ? save.AnomalyResponseRequiredMinutes
                            : 240f;
                        world.DClassTest.MentalDebuffUntilMinute = save.MentalDebuffUntilMinute;
                    }

                    // Volunteer testing was added at 46. Saves before 44 carry no schedules at
                    // all, so DClassTestScheduleSystem builds them for contained SCPs. Saves at 44
                    // and 45 keep the schedules restored above.
                    if (save.Version >= 46)
                    {
                        world.DClassTest.VolunteerTestingEnabled = save.VolunteerTestingEnabled;
                    }
                    else if (save.Version < 44)
                    {
                        DClassTestScheduleSystem.EnsureSchedulesForContainedScps(world);
                    }

                    // Both collections are cleared regardless of version, so saves before 47 load
                    // with no crystallized cells and no witness chain.
                    world.CrystallizedCells.Clear();
                    world.Scp096WitnessChain.Clear();
                    if (save.Version >= 47)
                    {
                        foreach (var c096 in save.CrystallizedCells)
                        {
                            // The map key comes from the clamped floor and the X and Y
                            // coordinates. Two saved cells with the same floor and coordinates
                            // collapse into one, the later overwriting the earlier. Every cell map
                            // in this method is keyed the same way.
                            var key096 = TopologyHelper.BuildPollutionCellKey(SiteFloorHelper.Clamp(c096.Floor), c096.X, c096.Y);
                            world.CrystallizedCells[key096] = new CrystallizationCellState
                            {
                                Progress = c096.Progress,
                                SourceRoomId = c096.SourceRoomId,
                                WorkRequiredMinutes = c096.WorkRequiredMinutes,
                                WorkDoneMinutes = c096.WorkDoneMinutes,
                                PurgeQueued = c096.PurgeQueued
                            };
                        }

                        // A null descent record leaves world.Scp087Descent as it was. Otherwise
                        // the trapped list is cleared before the saved ids are appended, so no
                        // earlier ids remain.
                        if (save.Scp087Descent != null)
                        {
                            world.Scp087Descent.Active = save.Scp087Descent.Active;
                            world.Scp087Descent.SourceRoomId = save.Scp087Descent.SourceRoomId;
                            world.Scp087Descent.DepthMeters = save.Scp087Descent.DepthMeters;
                            world.Scp087Descent.RescueDeadlineMinute = save.Scp087Descent.RescueDeadlineMinute;
                            world.Scp087Descent.TrappedPersonIds.Clear();
                            world.Scp087Descent.TrappedPersonIds.AddRange(save.Scp087Descent.TrappedPersonIds);
                            world.Scp087Descent.KnockingActive = save.Scp087Descent.KnockingActive;
                            world.Scp087Descent.LastKnockMinute = save.Scp087Descent.LastKnockMinute;
                            world.Scp087Descent.CompletedDescents = save.Scp087Descent.CompletedDescents;
                            world.Scp087Descent.Encountered0871 = save.Scp087Descent.Encountered0871;
                        }

                        foreach (var sw in save.Scp096WitnessChain)
                        {
                            world.Scp096WitnessChain.Add(new Scp096WitnessExposure
                            {
                                PersonId = sw.PersonId,
                                Source = Enum.TryParse<WitnessExposureSource>(sw.Source, out var ws) ? ws : WitnessExposureSource.Direct,
                                SinceMinute = sw.SinceMinute
                            });
                        }
                    }

                    // Version 48 covers sarcophagus integrity, replica counts and the confiscation
                    // queue. The two maps are keyed by the string form of each room id.
                    if (save.Version >= 48)
                    {
                        world.Scp076Sarcophagus.Clear();
                        foreach (var sp in save.Scp076Sarcophagus)
                        {
                            world.Scp076Sarcophagus[sp.RoomId.ToString()] = new Scp076SarcophagusState
                            {
                                Integrity = sp.Integrity,
                                LastBreachMinute = sp.LastBreachMinute,
                                BreachCooldownUntilMinute = sp.BreachCooldownUntilMinute,
                                MaintenanceQueued = sp.MaintenanceQueued,
                                MaintenanceWorkDone = sp.MaintenanceWorkDone
                            };
                        }

                        world.Scp1048ReplicaCount.Clear();
                        foreach (var rep in save.Scp1048Replicas)
                        {
                            world.Scp1048ReplicaCount[rep.RoomId.ToString()] = rep.ReplicaCount;
                        }

                        // The confiscation queue is cleared and refilled in saved order.
                        world.Scp1048ConfiscationQueued.Clear();
                        foreach (var cr in save.Scp1048ConfiscationQueued)
                        {
                            world.Scp1048ConfiscationQueued.Add(cr);
                        }
                    }

                    // Version 49 covers the retail anomaly record and pipe infestation cells. A
                    // null retail record leaves the world's state untouched.
                    if (save.Version >= 49)
                    {
                        if (save.Scp3008Retail != null)
                        {
                            world.Scp3008Retail.Active = save.Scp3008Retail.Active;
                            world.Scp3008Retail.SourceRoomId = save.Scp3008Retail.SourceRoomId;
                            world.Scp3008Retail.RescueDeadlineMinute = save.Scp3008Retail.RescueDeadlineMinute;
                            world.Scp3008Retail.TrappedPersonIds.Clear();
                            // The trapped ids replace the current list rather than merging with
                            // it.
                            world.Scp3008Retail.TrappedPersonIds.AddRange(save.Scp3008Retail.TrappedPersonIds);
                            world.Scp3008Retail.HostilePhase = save.Scp3008Retail.HostilePhase;
                        }

                        world.PipeInfestationCells.Clear();
                        foreach (var pi in save.PipeInfestationCells)
                        {
                            var piKey = TopologyHelper.BuildPollutionCellKey(SiteFloorHelper.Clamp(pi.Floor), pi.X, pi.Y);
                            world.PipeInfestationCells[piKey] = new PipeInfestationCellState
                            {
                                Floor = pi.Floor,
                                X = pi.X,
                                Y = pi.Y,
                                SpreadProgress = pi.SpreadProgress,
                                SealQueued = pi.SealQueued,
                                SealWorkDone = pi.SealWorkDone,
                                SourceScpId = save.Version >= 93 && !string.IsNullOrEmpty(pi.SourceScpId)
                                    ? pi.SourceScpId
                                    : "scp-015"
                            };
                        }
                    }

                    // Version 50 covers reality-weakened and terrain cells, the SCP-152 forecast,
                    // vaults and rituals. Each collection is cleared before refilling.
                    if (save.Version >= 50)
                    {
                        world.RealityWeakenedCells.Clear();
                        foreach (var rw in save.RealityWeakenedCells)
                        {
                            var rwKey = TopologyHelper.BuildPollutionCellKey(SiteFloorHelper.Clamp(rw.Floor), rw.X, rw.Y);
                            world.RealityWeakenedCells[rwKey] = new RealityWeakenedCellState
                            {
                                Floor = rw.Floor,
                                X = rw.X,
                                Y = rw.Y,
                                DaysActive = rw.ExtraInt,
                                Source = save.Version >= 79 && Enum.IsDefined(typeof(RealityCellSource), rw.Source) ? (RealityCellSource)rw.Source : default,
                                SealWorkRequired = save.Version >= 79 ? rw.SealWorkRequired : 0,
                                SealWorkDone = save.Version >= 79 ? rw.SealWorkDone : 0
                            };
                        }

                        world.TerrainAnomalyCells.Clear();
                        foreach (var ta in save.TerrainAnomalyCells)
                        {
                            var taKey = TopologyHelper.BuildPollutionCellKey(SiteFloorHelper.Clamp(ta.Floor), ta.X, ta.Y);
                            world.TerrainAnomalyCells[taKey] = new TerrainAnomalyCellState
                            {
                                Floor = ta.Floor,
                                X = ta.X,
                                Y = ta.Y
                            };
                        }

                        // A null forecast leaves the current one in place. Otherwise the day and
                        // hint flag are copied and the entries rebuilt in saved order.
                        if (save.Scp152Forecast != null)
                        {
                            world.Scp152Forecast.LastForecastDay = save.Scp152Forecast.LastForecastDay;
                            world.Scp152Forecast.TimeLoopHintTriggered = save.Scp152Forecast.TimeLoopHintTriggered;
                            world.Scp152Forecast.Entries.Clear();
                            foreach (var fe in save.Scp152Forecast.Entries)
                            {
                                world.Scp152Forecast.Entries.Add(new CrisisForecastEntry
                                {
                                    DayOffset = fe.DayOffset,
                                    Label = fe.Label,
                                    IsRedacted = fe.IsRedacted,
                                    IsAccurate = fe.IsAccurate
                                });
                            }
                        }

                        // Vaults and rituals are keyed by the string form of their room id, and
                        // each state also keeps the numeric RoomId.
                        world.Scp2700Vaults.Clear();
                        foreach (var yk in save.Scp2700Vaults)
                        {
                            world.Scp2700Vaults[yk.RoomId.ToString()] = new Scp2700VaultState
                            {
                                RoomId = yk.RoomId,
                                AssignedAtMinute = yk.AssignedAtMinute,
                                CountdownDaysRemaining = yk.CountdownDaysRemaining,
                                YkEventTriggered = yk.YkEventTriggered,
                                LastInspectionDay = yk.LastInspectionDay
                            };
                        }

                        world.Scp2845Rituals.Clear();
                        foreach (var ritual in save.Scp2845Rituals)
                        {
                            world.Scp2845Rituals[ritual.RoomId.ToString()] = new Scp2845RitualState
                            {
                                RoomId = ritual.RoomId,
                                ZoneDebuffDaysRemaining = ritual.ZoneDebuffDaysRemaining,
                                LastWindowEndDay = ritual.LastWindowEndDay
                            };
                        }
                    }

                    // Version 52 covers observation rotations, dual authorization, network
                    // isolation and burning corridor cells.
                    if (save.Version >= 52)
                    {
                        // ObservationProcedure and ContainmentProcedures are reset before
                        // refilling, so no rotations or pending authorizations from before the
                        // load remain.
                        world.ObservationProcedure.Reset();
                        foreach (var rot in save.ObservationRotations)
                        {
                            world.ObservationProcedure.Rotations.Add(new ObservationRotationEntry
                            {
                                ScpId = rot.ScpId,
                                RoomId = rot.RoomId,
                                CurrentObserverId = rot.CurrentObserverId,
                                ShiftEndsAtMinute = rot.ShiftEndsAtMinute,
                                ManualOverrideObserverId = rot.ManualOverrideObserverId,
                                VacancySinceMinute = rot.VacancySinceMinute,
                                LastAlertMinute = rot.LastAlertMinute
                            });
                        }

                        world.ContainmentProcedures.Reset();
                        foreach (var dual in save.DualAuthPending)
                        {
                            world.ContainmentProcedures.DualAuthPending.Add(new DualAuthPendingEntry
                            {
                                RoomId = dual.RoomId,
                                FirstSecurityId = dual.FirstSecurityId,
                                WindowEndsAtMinute = dual.WindowEndsAtMinute,
                                Reason = Enum.TryParse<DualAuthReason>(dual.Reason, out var dr)
                                    ? dr
                                    : DualAuthReason.ManualEntry,
                                ScpId = dual.ScpId
                            });
                        }

                        // Streak days are cleared and refilled per key, and the two timestamps
                        // after them are copied as stored.
                        world.ContainmentProcedures.NetworkIsolation.RemoteDoorEventStreakDays.Clear();
                        foreach (var kv in save.NetworkIsolationStreakDays)
                        {
                            world.ContainmentProcedures.NetworkIsolation.RemoteDoorEventStreakDays[kv.Key] = kv.Value;
                        }

                        world.ContainmentProcedures.NetworkIsolation.LastRemoteDoorEventMinute =
                            save.NetworkIsolationLastRemoteDoorMinute;
                        world.ContainmentProcedures.NetworkIsolation.LastEthicsCaseDay = save.NetworkIsolationLastEthicsCaseDay;
                        // Burning cells use the same floor-and-coordinate key as other cell maps,
                        // so duplicates collapse to the last one saved.
                        world.BurningCorridorCells.Clear();
                        foreach (var fc in save.BurningCorridorCells)
                        {
                            var fcKey = TopologyHelper.BuildPollutionCellKey(SiteFloorHelper.Clamp(fc.Floor), fc.X, fc.Y);
                            world.BurningCorridorCells[fcKey] = new FireCellState
                            {
                                Progress = fc.Progress,
                                SourceRoomId = fc.SourceRoomId,
                                WorkRequiredMinutes = fc.WorkRequiredMinutes,
                                WorkDoneMinutes = fc.WorkDoneMinutes,
                                SuppressQueued = fc.SuppressQueued
                            };
                        }
                    }

                    // Version 53 covers several SCP-specific states, corrosion trails and the
                    // SCP-178 goggles stock.
                    if (save.Version >= 53)
                    {
                        // A null memory record leaves the current clearness and timers unchanged.
                        if (save.Scp055Memory != null)
                        {
                            world.Scp055Memory.Clearness = save.Scp055Memory.Clearness;
                            world.Scp055Memory.LastDecayMinute = save.Scp055Memory.LastDecayMinute;
                            world.Scp055Memory.LastReviewAlertMinute = save.Scp055Memory.LastReviewAlertMinute;
                        }

                        world.Scp035Hosts.Clear();
                        foreach (var h35 in save.Scp035Hosts)
                        {
                            world.Scp035Hosts[h35.RoomId.ToString()] = new Scp035HostState
                            {
                                RoomId = h35.RoomId,
                                CurrentHostPersonId = h35.CurrentHostPersonId,
                                HostHealthPercent = h35.HostHealthPercent,
                                RotationDueDay = h35.RotationDueDay,
                                OverdueDays = h35.OverdueDays,
                                LastHealthCheckDay = h35.LastHealthCheckDay,
                                LastMentalSpreadDay = h35.LastMentalSpreadDay
                            };
                        }

                        // Reset runs even when the save carries no adaptive record, so a null
                        // entry loads as a fresh state rather than keeping the old one.
                        world.Scp682Adaptive.Reset();
                        if (save.Scp682Adaptive != null)
                        {
                            foreach (var exe in save.Scp682Adaptive.ExecutionAttempts)
                            {
                                world.Scp682Adaptive.ExecutionAttempts.Add(new Scp682ExecutionAttempt
                                {
                                    GameMinute = exe.GameMinute,
                                    Method = Enum.TryParse<Scp682ExecutionMethod>(exe.Method, out var m682)
                                        ? m682
                                        : Scp682ExecutionMethod.Electrocution,
                                    Summary = exe.Summary
                                });
                            }

                            // Resistance values for methods and MTF tactics are written per key
                            // into maps that Reset has just emptied.
                            foreach (var kv in save.Scp682Adaptive.MethodResistance)
                            {
                                world.Scp682Adaptive.MethodResistance[kv.Key] = kv.Value;
                            }

                            foreach (var kv in save.Scp682Adaptive.MtfTacticResistance)
                            {
                                world.Scp682Adaptive.MtfTacticResistance[kv.Key] = kv.Value;
                            }

                            world.Scp682Adaptive.AttemptsLast30Days = save.Scp682Adaptive.AttemptsLast30Days;
                            world.Scp682Adaptive.LastAttemptDay = save.Scp682Adaptive.LastAttemptDay;
                            world.Scp682Adaptive.ThreatBonusAccumulated = save.Scp682Adaptive.ThreatBonusAccumulated;
                            // The execution-window calendar fields exist from version 95. Saves
                            // from 53 to 94 keep whatever Reset produced for them.
                            if (save.Version >= 95)
                            {
                                world.Scp682Adaptive.NextExecutionWindowDay = save.Scp682Adaptive.NextExecutionWindowDay;
                                world.Scp682Adaptive.WindowOpenUntilDay = save.Scp682Adaptive.WindowOpenUntilDay;
                                world.Scp682Adaptive.WindowMissedCount = save.Scp682Adaptive.WindowMissedCount;
                                world.Scp682Adaptive.WindowOpen = save.Scp682Adaptive.WindowOpen;
                                world.Scp682Adaptive.WindowWarningMailSent = save.Scp682Adaptive.WindowWarningMailSent;
                                world.Scp682Adaptive.WindowMandateMailSent = save.Scp682Adaptive.WindowMandateMailSent;
                                world.Scp682Adaptive.WindowAttemptLoggedThisMonth =
                                    save.Scp682Adaptive.WindowAttemptLoggedThisMonth;
                                world.Scp682Adaptive.LastCalendarClosedDay = save.Scp682Adaptive.LastCalendarClosedDay;
                            }
                        }

                        // Same pattern as SCP-682: reset first, then copy signatures and timers
                        // only when a record exists.
                        world.Scp914Approval.Reset();
                        if (save.Scp914Approval != null)
                        {
                            world.Scp914Approval.EthicsSigned = save.Scp914Approval.EthicsSigned;
                            world.Scp914Approval.ResearchSigned = save.Scp914Approval.ResearchSigned;
                            world.Scp914Approval.SignaturesValidUntilMinute =
                                save.Scp914Approval.SignaturesValidUntilMinute;
                            world.Scp914Approval.LastOutputBlockedMinute = save.Scp914Approval.LastOutputBlockedMinute;
                            world.Scp914Approval.LastReminderMinute = save.Scp914Approval.LastReminderMinute;
                            world.Scp914Approval.TargetChangeWithoutApproval =
                                save.Scp914Approval.TargetChangeWithoutApproval;
                        }

                        // There is no reset here, so a null ban record keeps the current violation
                        // count and minute.
                        if (save.Scp2521Ban != null)
                        {
                            world.Scp2521Ban.ViolationCount = save.Scp2521Ban.ViolationCount;
                            world.Scp2521Ban.LastViolationMinute = save.Scp2521Ban.LastViolationMinute;
                        }

                        world.Scp3199Eggs.Clear();
                        foreach (var p3199 in save.Scp3199Eggs)
                        {
                            world.Scp3199Eggs[p3199.RoomId.ToString()] = new Scp3199EggState
                            {
                                RoomId = p3199.RoomId,
                                EggActivityPercent = p3199.EggActivityPercent,
                                NextScanDueDay = p3199.NextScanDueDay,
                                OverdueScanDays = p3199.OverdueScanDays,
                                LastScanDay = p3199.LastScanDay,
                                LastHighActivityAlertMinute = p3199.LastHighActivityAlertMinute,
                                MiniBreachWindowActive = p3199.MiniBreachWindowActive,
                                HatchCountdownHours = save.Version >= 96 ? p3199.HatchCountdownHours : 0,
                                HatchStage = save.Version >= 96 ? p3199.HatchStage : 0,
                                LastHatchRollDay = save.Version >= 96 ? p3199.LastHatchRollDay : -1L
                            };
                        }

                        // Corrosion cells keep intensity, creation minute and the neutralize flag,
                        // keyed like the other cell maps.
                        world.CorrosionTrailCells.Clear();
                        foreach (var ct in save.CorrosionTrailCells)
                        {
                            var ctKey = TopologyHelper.BuildPollutionCellKey(SiteFloorHelper.Clamp(ct.Floor), ct.X, ct.Y);
                            world.CorrosionTrailCells[ctKey] = new CorrosionTrailCellState
                            {
                                Floor = ct.Floor,
                                X = ct.X,
                                Y = ct.Y,
                                Intensity = ct.Intensity,
                                CreatedAtMinute = ct.CreatedAtMinute,
                                NeutralizeQueued = ct.NeutralizeQueued
                            };
                        }

                        // Goggles stock and capacity are restored as stored. Saves before 53 get
                        // them from Scp178GogglesSystem's new-game initializer.
                        world.Logistics.Scp178GogglesStock = save.Scp178GogglesStock;
                        world.Logistics.Scp178GogglesCapacity = save.Scp178GogglesCapacity;
                    }
                    else if (save.Version < 53)
                    {
                        Scp178GogglesSystem.InitializeNewGame(world);
                    }

                    // Version 54 SCP-066 playback, keyed by the string form of the room id. An
                    // unknown reason loads as Test.
                    if (save.Version >= 54)
                    {
                        world.Scp066Playback.Clear();
                        foreach (var p66 in save.Scp066Playback)
                        {
                            world.Scp066Playback[p66.RoomId.ToString()] = new Scp066PlaybackState
                            {
                                RoomId = p66.RoomId,
                                PlaybackEndsMinute = p66.PlaybackEndsMinute,
                                Reason = Enum.TryParse<Scp066PlaybackReason>(p66.Reason, out var r66)
                                    ? r66
                                    : Scp066PlaybackReason.Test,
                                EvacuationAlertSent = p66.EvacuationAlertSent,
                                CriticalAlertSent = p66.CriticalAlertSent,
                                PeakExposedCount = p66.PeakExposedCount,
                                HighExposureMinutes = p66.HighExposureMinutes
                            };
                        }
                    }

                    // Version 55 covers fallen sectors keyed by their own SectorKey, perimeter
                    // defense, the site-wide face cover order and multi-breach coordination
                    // timing.
                    if (save.Version >= 55)
                    {
                        world.FallenSectors.Clear();
                        foreach (var fs in save.FallenSectors)
                        {
                            world.FallenSectors[fs.SectorKey] = new FallenSectorState
                            {
                                SectorKey = fs.SectorKey,
                                FallenSinceMinute = fs.FallenSinceMinute,
                                CasualtyCount = fs.CasualtyCount,
                                BroadcastSent = fs.BroadcastSent,
                                PurgeDueMinute = fs.PurgeDueMinute,
                                PurgeQueued = fs.PurgeQueued
                            };
                        }

                        // The perimeter and face cover records are each copied only when present;
                        // a null leaves the world's current state.
                        if (save.PerimeterDefense != null)
                        {
                            world.PerimeterDefense.Active = save.PerimeterDefense.Active;
                            world.PerimeterDefense.ScpDefinitionId = save.PerimeterDefense.ScpDefinitionId;
                            world.PerimeterDefense.Hp = save.PerimeterDefense.Hp;
                            world.PerimeterDefense.EngagedSinceMinute = save.PerimeterDefense.EngagedSinceMinute;
                            world.PerimeterDefense.BreachAttempts = save.PerimeterDefense.BreachAttempts;
                            world.PerimeterDefense.LowHpAlertSent = save.PerimeterDefense.LowHpAlertSent;
                            world.PerimeterDefense.EngagementAlertSent = save.PerimeterDefense.EngagementAlertSent;
                        }

                        if (save.SiteWideFaceCoverOrder != null)
                        {
                            world.SiteWideFaceCoverOrder.Active = save.SiteWideFaceCoverOrder.Active;
                            world.SiteWideFaceCoverOrder.ActiveUntilMinute = save.SiteWideFaceCoverOrder.ActiveUntilMinute;
                            world.SiteWideFaceCoverOrder.IssuedAtMinute = save.SiteWideFaceCoverOrder.IssuedAtMinute;
                            world.SiteWideFaceCoverOrder.ExpandedToFullFloor = save.SiteWideFaceCoverOrder.ExpandedToFullFloor;
                            world.SiteWideFaceCoverOrder.ChainThresholdMetMinute = save.SiteWideFaceCoverOrder.ChainThresholdMetMinute;
                        }

                        world.LastMultiBreachCoordMinute = save.LastMultiBreachCoordMinute;
                    }

                    // Version 56 covers the breach incident archive, recontain adaptation, memetic
                    // breach, civilian casualties and GOC attention. The faction and crisis
                    // restores and resets for later versions are nested inside this block.
                    if (save.Version >= 56)
                    {
                        world.BreachIncidentArchive.Clear();
                        foreach (var ir in save.BreachIncidentArchive)
                        {
                            world.BreachIncidentArchive.Add(new BreachIncidentRecord
                            {
                                IncidentId = ir.IncidentId,
                                ScpId = ir.ScpId,
                                RoomId = ir.RoomId,
                                StartedMinute = ir.StartedMinute,
                                EndedMinute = ir.EndedMinute,
                                PeakEscalationStage = ir.PeakEscalationStage,
                                StaffCasualties = ir.StaffCasualties,
                                ResolutionMethod = Enum.IsDefined(typeof(BreachResolutionMethod), ir.ResolutionMethod)
                                    ? (BreachResolutionMethod)ir.ResolutionMethod
                                    : BreachResolutionMethod.Unknown,
                                FineAmount = ir.FineAmount,
                                SectorKey = ir.SectorKey,
                                IsClosed = ir.IsClosed,
                                ScpName = ir.ScpName
                            });
                        }

                        // Adaptive recontain state is keyed by SCP id, with a failure streak, a
                        // permanent threat bonus and two timestamps.
                        world.ScpRecontainAdaptive.Clear();
                        foreach (var adaptive in save.ScpRecontainAdaptive)
                        {
                            world.ScpRecontainAdaptive[adaptive.ScpId] = new ScpRecontainAdaptiveState
                            {
                                FailureStreak = adaptive.FailureStreak,
                                PermanentThreatBonus = adaptive.PermanentThreatBonus,
                                LastFailureMinute = adaptive.LastFailureMinute,
                                OperationStartedMinute = adaptive.OperationStartedMinute
                            };
                        }

                        // A null memetic breach record leaves the current stage and timers as they
                        // were.
                        if (save.MemeticBreach != null)
                        {
                            world.MemeticBreach.ActiveScpId = save.MemeticBreach.ActiveScpId;
                            world.MemeticBreach.Stage = save.MemeticBreach.Stage;
                            world.MemeticBreach.StartedMinute = save.MemeticBreach.StartedMinute;
                            world.MemeticBreach.LastTickMinute = save.MemeticBreach.LastTickMinute;
                            world.MemeticBreach.Stage4EthicsOpened = save.MemeticBreach.Stage4EthicsOpened;
                        }

                        world.AbstractCivilianCasualties = save.AbstractCivilianCasualties;
                        world.GocAttentionLevel = save.GocAttentionLevel;
                        // Version 73 adds the global anomaly index and GOC wave B. A null wave B
                        // record is skipped, leaving that state unchanged.
                        if (save.Version >= 73)
                        {
                            world.GlobalAnomalyIndex = save.GlobalAnomalyIndex;
                            if (save.GocWaveB != null)
                            {
                                RestoreGocWaveB(world, save.GocWaveB);
                            }
                        }

                        // Wave C is restored from 74 only when present. Saves before 74 leave it
                        // as it was.
                        if (save.Version >= 74 && save.GocWaveC != null)
                        {
                            RestoreGocWaveC(world, save.GocWaveC);
                        }

                        // There are three cases. From 75 with data, the faction wave is restored.
                        // Below 75, SerpentsHand and MarshallCarter are reset. From 75 with a null
                        // record, nothing changes.
                        if (save.Version >= 75 && save.FactionWave != null)
                        {
                            RestoreFactionWave(world, save.FactionWave);
                        }
                        else if (save.Version < 75)
                        {
                            world.SerpentsHand.Reset();
                            world.MarshallCarter.Reset();
                        }

                        // Saves before 76, 77 and 78 reset the systems first stored at those
                        // versions. Saves before 78 also set the random crisis trigger day to -1.
                        if (save.Version < 76)
                        {
                            world.BrokenGod.Reset();
                            world.FleshCult.Reset();
                            world.GocJointOperation.Reset();
                            world.Awcy.Reset();
                        }

                        if (save.Version < 77)
                        {
                            world.Scp079Cascade.Reset();
                            world.EpidemicQuarantine.Reset();
                            world.O5SurpriseInspection.Reset();
                        }

                        // The random crisis wave restore receives the save version as well as the
                        // record.
                        if (save.Version >= 77 && save.RandomCrisisWave != null)
                        {
                            RestoreRandomCrisisWave(world, save.RandomCrisisWave, save.Version);
                        }

                        if (save.Version < 78)
                        {
                            world.DeviceAgingWave.Reset();
                            world.ElevatorFailureWave.Reset();
                            world.DreamMemeticOutbreak.Reset();
                            world.PayrollStrike.Reset();
                            world.ConvoyAmbushCrisis.Reset();
                            world.FoundationBlackStar.Reset();
                            world.RandomCrisisLastTriggerDay = -1;
                        }

                        // From 72, a null observer or audit record resets that system instead of
                        // keeping the current state. Saves before 72 leave both untouched.
                        if (save.Version >= 72)
                        {
                            if (save.GocObserver != null)
                            {
                                RestoreGocObserver(world, save.GocObserver);
                            }
                            else
                            {
                                world.GocObserver.Reset();
                            }

                            if (save.HeadquartersAudit != null)
                            {
                                RestoreHeadquartersAudit(world, save.HeadquartersAudit);
                            }
                            else
                            {
                                world.HeadquartersAudit.Reset();
                            }
                        }

                        // Isolation zones are rebuilt with clamped floors, and each zone's cell
                        // list receives the saved points as X,Y tuples in saved order.
                        world.Stage5CivilianBaselineApplied = save.Stage5CivilianBaselineApplied;
                        world.ActiveIsolationZones.Clear();
                        foreach (var iz in save.ActiveIsolationZones)
                        {
                            var ziz = new IsolationZoneState
                            {
                                ZoneId = iz.ZoneId,
                                Floor = SiteFloorHelper.Clamp(iz.Floor),
                                DeployStartedMinute = iz.DeployStartedMinute,
                                ActiveUntilMinute = iz.ActiveUntilMinute,
                                DeployComplete = iz.DeployComplete,
                                ExpiryAlertSent = iz.ExpiryAlertSent
                            };
                            ziz.Cells.AddRange(iz.Cells.Select(c => (c.X, c.Y)));
                            world.ActiveIsolationZones.Add(ziz);
                        }
                    }

                    // Version 88 alert rules are rebuilt through DeserializeAlertRule in saved
                    // order, then the threat radar broadcast day is copied.
                    if (save.Version >= 88)
                    {
                        world.AlertRules.Clear();
                        foreach (var rule in save.AlertRules)
                        {
                            world.AlertRules.Add(DeserializeAlertRule(rule));
                        }

                        world.LastThreatRadarBroadcastDay = save.LastThreatRadarBroadcastDay;
                    }

                    // Version 89 covers the broadcast days and settlement history, rebuilt through
                    // DeserializeSettlementRecord.
                    if (save.Version >= 89)
                    {
                        world.LastFinanceWaterfallBroadcastDay = save.LastFinanceWaterfallBroadcastDay;
                        world.LastMapBookmarkBroadcastDay = save.LastMapBookmarkBroadcastDay;
                        world.SettlementHistory.Clear();
                        foreach (var sh in save.SettlementHistory)
                        {
                            world.SettlementHistory.Add(DeserializeSettlementRecord(sh));
                        }
                    }

                    // Version 90 mod state. The behavior graph runtime restores from the saved
                    // states, then the flag, cooldown and last-day maps are each cleared and
                    // refilled per key.
                    if (save.Version >= 90)
                    {
                        FendeZa.Core.Modding.Declarative.BehaviorGraphRuntime.Restore(world, save.BehaviorGraphStates);
                        world.ModScriptFlags.Clear();
                        foreach (var flag in save.ModScriptFlags)
                        {
                            world.ModScriptFlags[flag.Key] = flag.Value;
                        }

                        world.EventScriptCooldownUntil.Clear();
                        foreach (var cooldown in save.EventScriptCooldownUntil)
                        {
                            world.EventScriptCooldownUntil[cooldown.Key] = cooldown.Value;
                        }

                        world.EventScriptLastDay.Clear();
                        foreach (var last in save.EventScriptLastDay)
                        {
                            world.EventScriptLastDay[last.Key] = last.Value;
                        }
                    }

                    // Wave E28 loads from 92 and receives the save version. E29 loads from 95 and
                    // E29C from 97. Each loads only when its record is non-null.
                    if (save.Version >= 92 && save.WaveE28 != null)
                    {
                        LoadWaveE28(world, save.WaveE28, save.Version);
                    }

                    if (save.Version >= 95 && save.WaveE29 != null)
                    {
                        LoadWaveE29(world, save.WaveE29);
                    }

                    if (save.Version >= 97 && save.WaveE29C != null)
                    {
                        LoadWaveE29C(world, save.WaveE29C);
                    }

                    // Version 91 covers event package runtime state and the snapshot of mods
                    // recorded in the save: id, version, enabled flag and load order, in saved
                    // order.
                    if (save.Version >= 91)
                    {
                        FendeZa.Core.Modding.Declarative.EventPackageRuntime.Restore(world, save.EventPackageStates);
                        world.SaveModSnapshot.Clear();
                        foreach (var mod in save.LoadedMods)
                        {
                            world.SaveModSnapshot.Add(new FendeZa.Core.Modding.ModSaveEntry
                            {
                                Id = mod.Id,
                                Version = mod.Version,
                                Enabled = mod.Enabled,
                                LoadOrder = mod.LoadOrder
                            });
                        }
                    }

                    // The breach drill is restored from 57 only when recorded. Otherwise the
                    // current drill state stays.
                    if (save.Version >= 57 && save.BreachDrill != null)
                    {
                        world.BreachDrill.InProgress = save.BreachDrill.InProgress;
                        world.BreachDrill.StartedMinute = save.BreachDrill.StartedMinute;
                        world.BreachDrill.CompletesAtMinute = save.BreachDrill.CompletesAtMinute;
                        world.BreachDrill.ReadinessUntilMinute = save.BreachDrill.ReadinessUntilMinute;
                        world.BreachDrill.LastCompletedMinute = save.BreachDrill.LastCompletedMinute;
                        world.BreachDrill.CompletedCount = save.BreachDrill.CompletedCount;
                    }

                    // Version 63 covers the insignia intro flag and the joint exercise. The
                    // participating squad ids replace the current list.
                    if (save.Version >= 63)
                    {
                        world.MtfInsigniaIntroMailSent = save.MtfInsigniaIntroMailSent;
                        if (save.JointExercise != null)
                        {
                            world.JointExercise.InProgress = save.JointExercise.InProgress;
                            world.JointExercise.StartedMinute = save.JointExercise.StartedMinute;
                            world.JointExercise.CompletesAtMinute = save.JointExercise.CompletesAtMinute;
                            world.JointExercise.LastCompletedMinute = save.JointExercise.LastCompletedMinute;
                            world.JointExercise.AuditBuffUntilMinute = save.JointExercise.AuditBuffUntilMinute;
                            world.JointExercise.ParticipatingSquadIds.Clear();
                            world.JointExercise.ParticipatingSquadIds.AddRange(save.JointExercise.ParticipatingSquadIds);
                        }
                    }

                    // Version 58 research ethics and sample collections: two id sets and four
                    // per-key maps, each cleared before refilling.
                    if (save.Version >= 58)
                    {
                        world.EthicsApprovedResearchIds.Clear();
                        foreach (var id in save.EthicsApprovedResearchIds)
                        {
                            world.EthicsApprovedResearchIds.Add(id);
                        }

                        world.RecoveredBreachSamples.Clear();
                        foreach (var id in save.RecoveredBreachSamples)
                        {
                            world.RecoveredBreachSamples.Add(id);
                        }

                        world.ResearchAccidentCooldownUntil.Clear();
                        foreach (var kv in save.ResearchAccidentCooldownUntil)
                        {
                            world.ResearchAccidentCooldownUntil[kv.Key] = kv.Value;
                        }

                        world.FailedSampleLibrary.Clear();
                        foreach (var kv in save.FailedSampleLibrary)
                        {
                            world.FailedSampleLibrary[kv.Key] = kv.Value;
                        }

                        world.ScpReverseBreachRateMultiplier.Clear();
                        foreach (var kv in save.ScpReverseBreachRateMultiplier)
                        {
                            world.ScpReverseBreachRateMultiplier[kv.Key] = kv.Value;
                        }

                        world.ResearchEthicsDeniedUntil.Clear();
                        foreach (var kv in save.ResearchEthicsDeniedUntil)
                        {
                            world.ResearchEthicsDeniedUntil[kv.Key] = kv.Value;
                        }
                    }

                    // Version 59 covers warhead and conventional research budgets and the
                    // collaboration contract. The inspection bonus day needs version 77.
                    if (save.Version >= 59)
                    {
                        world.Finance.MonthWarheadResearchSpent = save.MonthWarheadResearchSpent;
                        world.Finance.MonthConventionalResearchSpent = save.MonthConventionalResearchSpent;
                        world.Finance.MonthWarheadResearchCap = save.MonthWarheadResearchCap;
                        world.Finance.MonthConventionalResearchCap = save.MonthConventionalResearchCap;
                        world.Finance.CollaborationOfferPending = save.CollaborationOfferPending;
                        world.Finance.CollaborationActive = save.CollaborationActive;
                        world.Finance.CollaborationSignedDay = save.CollaborationSignedDay;
                        world.Finance.CollaborationUntilDay = save.CollaborationUntilDay;
                        world.Finance.CollaborationLeakRisk = save.CollaborationLeakRisk;
                        world.Finance.CollaborationCooldownUntilDay = save.CollaborationCooldownUntilDay;
                        world.Finance.LastWarheadBudgetWarningDay = save.LastWarheadBudgetWarningDay;
                        if (save.Version >= 77)
                        {
                            world.Finance.InspectionBonusUntilDay = save.InspectionBonusUntilDay;
                        }
                    }
                    else
                    {
                        // Saves before 59 recompute month caps instead. For saves before 37 this
                        // is a second refresh after the one that followed Finance.Reset.
                        ProjectBudgetSystem.RefreshMonthCaps(world);
                    }

                    // Version 51 narrative flags for SCP-001, SCP-2317 and SCP-5000. Each record
                    // is optional, and a null record leaves its state unchanged.
                    if (save.Version >= 51)
                    {
                        if (save.CampaignFlags != null)
                        {
                            world.CampaignFlags.Scp001GateGuardianEnabled = save.CampaignFlags.Scp001GateGuardianEnabled;
                            world.CampaignFlags.Scp001MailStage = save.CampaignFlags.Scp001MailStage;
                            world.CampaignFlags.Scp001LastMailDay = save.CampaignFlags.Scp001LastMailDay;
                        }

                        if (save.Scp2317Narrative != null)
                        {
                            world.Scp2317Narrative.MailStage = save.Scp2317Narrative.MailStage;
                            world.Scp2317Narrative.LastMailDay = save.Scp2317Narrative.LastMailDay;
                        }

                        if (save.Scp5000Narrative != null)
                        {
                            world.Scp5000Narrative.Active = save.Scp5000Narrative.Active;
                            world.Scp5000Narrative.PartIndex = save.Scp5000Narrative.PartIndex;
                            world.Scp5000Narrative.NextPartDay = save.Scp5000Narrative.NextPartDay;
                            world.Scp5000Narrative.ChoiceResolved = save.Scp5000Narrative.ChoiceResolved;
                        }
                    }

                    // Full narrative campaign state comes from 85, and regional network state from
                    // 87.
                    if (save.Version >= 85)
                    {
                        RestoreNarrativeCampaign(world, save.NarrativeCampaign);
                    }

                    if (save.Version >= 87)
                    {
                        RestoreRegionalNetwork(world, save.RegionalNetwork);
                    }

                    world.ResearchPoints = save.ResearchPoints;
                    // An outcome name that cannot be parsed loads as Playing.
                    world.Outcome = Enum.TryParse<GameOutcome>(save.Outcome, out var outcome)
                        ? outcome
                        : GameOutcome.Playing;
                    if (save.Version >= 73)
                    {
                        // The loss cause is restored from 73 and falls back to None. Older saves
                        // keep the world's current value.
                        world.LossCause = Enum.TryParse<LossCause>(save.LossCause, out var lc)
                            ? lc
                            : LossCause.None;
                    }

                    // The D-class labor flag is set here because the pre-26 ethics branch below
                    // reads it.
                    world.DClassLaborEnabled = save.DClassLaborEnabled;
                    if (save.Version >= 24)
                    {
                        // Middle expansion level and work are restored from 24. The level is
                        // applied to the site map only after structures are placed.
                        world.MiddleExpansionLevel = save.MiddleExpansionLevel;
                        world.MiddleExpansionWorkDone = save.MiddleExpansionWorkDone;
                        world.MiddleExpansionWorkRequired = save.MiddleExpansionWorkRequired;
                    }

                    // MTF squads, deployments and selections are emptied for every version. They
                    // are refilled after personnel load, and only for saves from 27.
                    world.MtfSquads.Clear();
                    world.ActiveMtfDeployments.Clear();
                    world.SelectedDispatchSquadId = null;
                    world.SelectedRecallSquadId = null;
                    world.SelectedCoordinatedSquadBId = null;

                    // Pause, time scale, the Chaos Insurgency flag and the income penalty come
                    // from 14. Older saves run unpaused at normal speed with no penalty.
                    world.ChaosInsurgencyModActive = save.Version >= 14 && save.ChaosInsurgencyModActive;
                    world.MonthlyIncomePenalty = save.Version >= 14 ? save.MonthlyIncomePenalty : 0m;
                    world.IsPaused = save.Version >= 14 && save.IsPaused;
                    // Speed is clamped to the range 1 to 3. A stored 5 loads as 3, and a stored
                    // 0.5 as 1.
                    world.TimeScale = save.Version >= 14
                        ? Math.Clamp(save.TimeScale, 1f, 3f)
                        : 1f;
                    // Runs after the saved outcome and pause state are applied, since it reads and
                    // resets them.
                    if (save.Version < 85)
                    {
                        // Saves before 85 carry no narrative campaign record for
                        // RestoreNarrativeCampaign, so their victory state is converted by this
                        // migration instead.
                        NarrativeMilestoneSystem.MigrateLegacyVictory(world);
                    }

                    // Saves before 12 are treated as having finished the tutorial, at step 0.
                    if (save.Version >= 12)
                    {
                        world.TutorialFinished = save.TutorialFinished;
                        world.TutorialStep = save.TutorialStep;
                    }
                    else
                    {
                        world.TutorialFinished = true;
                        world.TutorialStep = 0;
                    }

                    // Unlocked techs and pending SCP ids are cleared and refilled for every
                    // version.
                    world.UnlockedTechs.Clear();
                    foreach (var techId in save.UnlockedTechs)
                    {
                        world.UnlockedTechs.Add(techId);
                    }

                    world.PendingScpIds.Clear();
                    foreach (var scpId in save.PendingScpIds)
                    {
                        world.PendingScpIds.Add(scpId);
                    }

                    // The four report collections are always cleared. Saves before 15 leave them
                    // empty here and rely on ScpReportSystem's compatibility pass near the end,
                    // while ScpNextReportAfterMinute keeps its current value.
                    world.ReportedScpIds.Clear();
                    world.ScpReportedAtMinute.Clear();
                    world.ScpOverdueEscalation.Clear();
                    world.GocLockedScpIds.Clear();
                    if (save.Version >= 15)
                    {
                        foreach (var scpId in save.ReportedScpIds)
                        {
                            world.ReportedScpIds.Add(scpId);
                        }

                        foreach (var pair in save.ScpReportedAtMinute)
                        {
                            world.ScpReportedAtMinute[pair.Key] = pair.Value;
                        }

                        foreach (var pair in save.ScpOverdueEscalation)
                        {
                            world.ScpOverdueEscalation[pair.Key] = pair.Value;
                        }

                        foreach (var scpId in save.GocLockedScpIds)
                        {
                            world.GocLockedScpIds.Add(scpId);
                        }

                        world.ScpNextReportAfterMinute = save.ScpNextReportAfterMinute;
                    }

                    world.ScpResearchProgress.Clear();
                    foreach (var pair in save.ScpResearchProgress)
                    {
                        world.ScpResearchProgress[pair.Key] = pair.Value;
                    }

                    world.ScpResearchReportLevel.Clear();
                    // The report level map can be null in the save, in which case it stays empty.
                    if (save.ScpResearchReportLevel is not null)
                    {
                        foreach (var pair in save.ScpResearchReportLevel)
                        {
                            world.ScpResearchReportLevel[pair.Key] = pair.Value;
                        }
                    }

                    // From 18, active research is a map of id to progress. Older saves stored one
                    // active id, which becomes a single entry with ResearchProgress; an empty id
                    // leaves no active research.
                    world.ActiveResearchProgress.Clear();
                    if (save.Version >= 18)
                    {
                        foreach (var pair in save.ActiveResearchProgress)
                        {
                            world.ActiveResearchProgress[pair.Key] = pair.Value;
                        }
                    }
                    else if (!string.IsNullOrEmpty(save.ActiveResearchId))
                    {
                        world.ActiveResearchProgress[save.ActiveResearchId] = save.ResearchProgress;
                    }

                    // MissionSystem holds its breach-free day count and mission counter outside
                    // world, so they are restored through a static call.
                    if (save.Version >= 13)
                    {
                        MissionSystem.RestoreState(save.DaysSinceLastBreach, save.MissionCounter);
                    }
                    else
                    {
                        // Saves before 13 derive the clean-day count from the active mission when
                        // its type is NoBreachDays or ObservationCompliance. Such a mission at
                        // progress 6 restores 6 days, and any other type, or no mission, restores
                        // 0. The mission counter restarts at 0.
                        var legacyCleanDays = save.ActiveMission is not null &&
                                              (save.ActiveMission.Type == "NoBreachDays" ||
                                               save.ActiveMission.Type == "ObservationCompliance")
                            ? save.ActiveMission.Progress
                            : 0;
                        MissionSystem.RestoreState(legacyCleanDays, 0);
                    }

                    if (save.Version >= 14)
                    {
                        // The event tick counter is restored from 14, and the last device fault
                        // minute from 16. Saves at 14 and 15 use -1 for the fault minute, and
                        // saves before 14 restart at 0 and -1.
                        var faultTime = save.Version >= 16 ? save.LastDeviceFaultGameMinute : -1L;
                        EventSystem.RestoreState(save.EventTickCounter, faultTime);
                    }
                    else
                    {
                        EventSystem.RestoreState(0, -1);
                    }

                    // Version 26 ethics: censure level, investigation, D-class approval, the cap
                    // and hearing tier, advisor and committee state, cases, and EthicsSystem's
                    // case counter and routine audit day.
                    if (save.Version >= 26)
                    {
                        world.EthicsCensureLevel = save.EthicsCensureLevel;
                        world.EthicsInvestigationUntilMinute = save.EthicsInvestigationUntilMinute;
                        world.DClassEthicsApproved = save.DClassEthicsApproved;
                        world.DClassApprovalPending = save.DClassApprovalPending;
                        if (save.Version >= 67)
                        {
                            world.EthicsApprovedDClassCap = save.EthicsApprovedDClassCap;
                            world.EthicsDClassCapHearingTier = save.EthicsDClassCapHearingTier;
                            world.DClassReplenishFrozenUntilMinute = save.DClassReplenishFrozenUntilMinute;
                        }
                        else
                        {
                            // Saves from 26 to 66 get a D-class cap of 12 with hearing tier 0 and
                            // no replenish freeze.
                            world.EthicsApprovedDClassCap = 12;
                            world.EthicsDClassCapHearingTier = 0;
                            world.DClassReplenishFrozenUntilMinute = 0L;
                        }

                        if (save.Version >= 68)
                        {
                            world.EthicsPublicDisciplineCount = save.EthicsPublicDisciplineCount;
                            world.HrDeep.EthicsAdvisor.Active = save.EthicsAdvisorActive;
                            world.HrDeep.EthicsAdvisor.SignedDay = save.EthicsAdvisorSignedDay;
                            world.HrDeep.EthicsAdvisor.ExpiresDay = save.EthicsAdvisorExpiresDay;
                            world.HrDeep.EthicsAdvisor.CooldownUntilDay = save.EthicsAdvisorCooldownUntilDay;
                        }

                        if (save.Version >= 69)
                        {
                            // An unknown committee bias keeps the current value. The bias end
                            // minute, schism flag, tech hash and mail day are still copied.
                            if (Enum.TryParse<EthicsCommitteeFactionBias>(save.EthicsCommitteeFactionBias, out var esBias))
                            {
                                world.EthicsCommitteeFactionBias = esBias;
                            }

                            world.EthicsCommitteeBiasUntilMinute = save.EthicsCommitteeBiasUntilMinute;
                            world.EthicsSchismResolved = save.EthicsSchismResolved;
                            world.EthicsResearchSupervisionTechHash = save.EthicsResearchSupervisionTechHash;
                            world.LastEthicsDisciplineMailDay = save.LastEthicsDisciplineMailDay;
                        }

                        world.EthicsCases.Clear();
                        foreach (var ecs in save.EthicsCases)
                        {
                            // Cases are rebuilt through DeserializeEthicsCase in saved order.
                            world.EthicsCases.Add(DeserializeEthicsCase(ecs));
                        }

                        EthicsSystem.RestoreState(save.EthicsCaseCounter, save.EthicsLastRoutineAuditDay);
                    }
                    else
                    {
                        // Saves before 26 reset the ethics system. D-class use counts as approved
                        // when labor was already enabled, as restored above, or the ethics mail
                        // had been sent.
                        EthicsSystem.Reset();
                        if (world.DClassLaborEnabled || save.EthicsMailSent)
                        {
                            world.DClassEthicsApproved = true;
                        }
                    }

                    // The gate breach record is restored from 14; otherwise GateSystem is reset.
                    if (save.Version >= 14)
                    {
                        GateSystem.RestoreState(save.GateABreachedScpIds);
                    }
                    else
                    {
                        GateSystem.Reset();
                    }

                    if (save.Version >= 14)
                    {
                        PersonnelBioDatabase.RestoreDClassCounter(save.DClassCounter);
                    }
                    else
                    {
                        // Saves before 14 restart the D-class numbering counter at 9000.
                        PersonnelBioDatabase.RestoreDClassCounter(9000);
                    }

                    // RestoreActiveMission reads from the whole save. When no mission was saved,
                    // none is active.
                    world.ActiveMission = save.ActiveMission is null ? null : RestoreActiveMission(save);
                    // Version 80 covers the renewal contract, mission chain progress, completed
                    // chain ids and the pending chain offer.
                    if (save.Version >= 80)
                    {
                        RestoreRenewalContract(world, save.RenewalContract);
                        world.RenewalContractComplete = save.RenewalContractComplete;
                        world.MissionDowngradeOfferPending = save.MissionDowngradeOfferPending;
                        world.ActiveMissionChainId = save.ActiveMissionChainId;
                        world.ActiveMissionChainStep = save.ActiveMissionChainStep;
                        world.CompletedMissionChainIds.Clear();
                        foreach (var id in save.CompletedMissionChainIds)
                        {
                            world.CompletedMissionChainIds.Add(id);
                        }

                        world.PendingChainOfferId = save.PendingChainOfferId;
                        world.PendingChainOfferAfterMinute = save.PendingChainOfferAfterMinute;
                        world.PendingChainOfferStep = save.PendingChainOfferStep;
                    }

                    // Version 81 covers mission negotiation, mission history in saved order, and
                    // the yearly KPI record.
                    if (save.Version >= 81)
                    {
                        world.MissionNegotiationOfferPending = save.MissionNegotiationOfferPending;
                        world.MissionNegotiationDecisionUntilMinute = save.MissionNegotiationDecisionUntilMinute;
                        world.MissionHistory.Clear();
                        foreach (var mh in save.MissionHistory)
                        {
                            world.MissionHistory.Add(new MissionHistoryRecord
                            {
                                Id = mh.Id,
                                Title = mh.Title,
                                Type = mh.Type,
                                Success = mh.Success,
                                GameDay = mh.GameDay,
                                RewardOrPenalty = mh.RewardOrPenalty,
                                Flags = mh.Flags,
                                ChainId = mh.ChainId
                            });
                        }

                        if (save.KpiYear != null)
                        {
                            world.KpiYear = new MissionKpiYearState
                            {
                                YearIndex = save.KpiYear.YearIndex,
                                CompletedCount = save.KpiYear.CompletedCount,
                                FailedCount = save.KpiYear.FailedCount,
                                BestBreachStreak = save.KpiYear.BestBreachStreak,
                                AuditAtYearStart = save.KpiYear.AuditAtYearStart
                            };
                        }
                        else
                        {
                            // A null KPI record, or any save before 81, starts a fresh KPI year
                            // from the current game day and the site audit rating restored at the
                            // top.
                            world.KpiYear = new MissionKpiYearState
                            {
                                YearIndex = MissionKpiSystem.GetYearIndex(world.GameDay),
                                AuditAtYearStart = world.SiteAuditRating
                            };
                        }
                    }
                    else
                    {
                        world.KpiYear = new MissionKpiYearState
                        {
                            YearIndex = MissionKpiSystem.GetYearIndex(world.GameDay),
                            AuditAtYearStart = world.SiteAuditRating
                        };
                    }

                    // The site is emptied and structures are placed floor by floor. savedVersion
                    // is captured once and used for the rest of the method.
                    world.Site.Clear();
                    var savedVersion = save.Version;
                    // The first progress report, at 0.32, marks the start of map loading.
                    Report.Invoke("正在加载地图…", 0.32f);
                    foreach (var savedStructure in save.Structures)
                    {
                        // v7 及更早存档无楼层字段；强制设施从基金会层起步
                        var floor = savedVersion < 8
                            ? SiteFloor.Middle
                            : SiteFloorHelper.Clamp(savedStructure.Floor);
                        // Each structure is placed on its floor's map. Fields from later versions
                        // load as zero or false, power as true before 14, construction and failure
                        // kinds as their zero member, and the evacuation grade as the definition's
                        // default before 29.
                        world.Site.GetMap(floor).Place(new PlacedStructure
                        {
                            InstanceId = savedStructure.InstanceId,
                            DefinitionId = savedStructure.DefinitionId,
                            GridX = savedStructure.GridX,
                            GridY = savedStructure.GridY,
                            Width = savedStructure.Width,
                            Height = savedStructure.Height,
                            Rotation = savedStructure.Rotation,
                            IsCorridor = savedStructure.IsCorridor,
                            AssignedScpId = savedStructure.AssignedScpId,
                            ContainmentStatus = savedStructure.ContainmentStatus,
                            Floor = floor,
                            LinkGroupId = savedStructure.LinkGroupId,
                            Powered = savedVersion >= 14 ? savedStructure.Powered : true,
                            UpgradeLevel = savedVersion >= 17 ? savedStructure.UpgradeLevel : 0,
                            UpgradeCompleteAtMinute = savedVersion >= 17 ? savedStructure.UpgradeCompleteAtMinute : 0,
                            ConstructionKind = (ConstructionKind)(savedVersion >= 22 ? savedStructure.ConstructionKind : 0),
                            WorkRequiredMinutes = savedVersion >= 22 ? savedStructure.WorkRequiredMinutes : 0,
                            WorkDoneMinutes = savedVersion >= 22 ? savedStructure.WorkDoneMinutes : 0,
                            BonusPowerDraw = savedVersion >= 17 ? savedStructure.BonusPowerDraw : 0,
                            BonusMaintenance = savedVersion >= 17 ? savedStructure.BonusMaintenance : 0,
                            BonusStaffRequired = savedVersion >= 17 ? savedStructure.BonusStaffRequired : 0,
                            BonusResearchSpeed = savedVersion >= 18 ? savedStructure.BonusResearchSpeed : 0f,
                            TempContainmentExpiresAtMinute =
                                savedVersion >= 19 ? savedStructure.TempContainmentExpiresAtMinute : 0,
                            TempDegradationLevel = savedVersion >= 52 ? savedStructure.TempDegradationLevel : 0,
                            EvacGrade = savedVersion >= 29
                                ? (EvacuationGrade)savedStructure.EvacGrade
                                : TopologyHelper.GetDefaultEvacGrade(savedStructure.DefinitionId),
                            ThrottleNormallyClosed = savedVersion >= 29 && savedStructure.ThrottleNormallyClosed,
                            HadBreachHistory = savedVersion >= 29 && savedStructure.HadBreachHistory,
                            ObjectFailureKind = (ObjectFailureKind)(savedVersion >= 42 ? savedStructure.ObjectFailureKind : 0),
                            BuiltAtMinute = savedVersion >= 38 ? savedStructure.BuiltAtMinute : 0
                        });

                        // From 21, the structure just placed is looked up by instance id and its
                        // measures are replaced with the saved ones. If the lookup finds nothing,
                        // the measures are skipped.
                        if (savedVersion >= 21)
                        {
                            var loaded = world.FindStructure(savedStructure.InstanceId);
                            if (loaded is not null)
                            {
                                loaded.ActiveMeasureIds.Clear();
                                foreach (var measureId in savedStructure.ActiveMeasureIds)
                                {
                                    loaded.ActiveMeasureIds.Add(measureId);
                                }
                            }
                        }

                        // For saves before 29, a grade of None is replaced by the definition's
                        // default, and a corridor whose definition is a throttle corridor becomes
                        // normally closed.
                        if (savedVersion < 29)
                        {
                            var structure = world.FindStructure(savedStructure.InstanceId);
                            if (structure is not null)
                            {
                                if (structure.EvacGrade == EvacuationGrade.None)
                                {
                                    structure.EvacGrade =
                                        TopologyHelper.GetDefaultEvacGrade(savedStructure.DefinitionId);
                                }

                                if (TopologyHelper.IsThrottleCorridor(
                                        world.RoomRegistry.GetCorridor(savedStructure.DefinitionId)))
                                {
                                    structure.ThrottleNormallyClosed = true;
                                }
                            }
                        }
                    }

                    // Deprecated structures are migrated once every structure from the save is on
                    // the map.
                    MigrateDeprecatedStructures(world);

                    // Saves before 22 stored a pending upgrade as a completion minute, and each
                    // one still pending is converted into work-based upgrade construction.
                    // Structures not found, saves before 17 and upgrades due by the saved game
                    // minute are skipped.
                    if (savedVersion < 22)
                    {
                        foreach (var savedStructure in save.Structures)
                        {
                            var structure = world.FindStructure(savedStructure.InstanceId);
                            if (structure is null ||
                                savedVersion < 17 ||
                                savedStructure.UpgradeCompleteAtMinute <= save.GameMinute)
                            {
                                continue;
                            }

                            var definition = world.RoomRegistry.GetRoom(savedStructure.DefinitionId);
                            var tiers = definition?.UpgradeTiers;
                            var level = savedVersion >= 17 ? savedStructure.UpgradeLevel : 0;
                            // No tier applies when the definition is unknown, has no tiers, or the
                            // level is at or past the tier count. Those structures keep the values
                            // loaded above.
                            if (tiers is null || tiers.Length == 0 || level >= tiers.Length)
                            {
                                continue;
                            }

                            var tier = tiers[level];
                            var remainingMinutes = savedStructure.UpgradeCompleteAtMinute - save.GameMinute;
                            structure.ConstructionKind = ConstructionKind.Upgrade;
                            structure.WorkRequiredMinutes = tier.DurationMinutes;
                            // Work done is the tier duration minus the minutes still left, never
                            // below zero. With a duration of 600, due at minute 1500 and saved at
                            // 1200, 300 minutes remain, so 300 are done. If 800 remained, done
                            // would be 0.
                            structure.WorkDoneMinutes = Math.Max(0, tier.DurationMinutes - remainingMinutes);
                            // The completion minute is cleared once the upgrade has been converted
                            // to work.
                            structure.UpgradeCompleteAtMinute = 0;
                        }
                    }

                    // Saves before 8 had no floors, so the view opens on the middle floor.
                    // Otherwise the saved floor is clamped.
                    world.Site.ViewFloor = savedVersion < 8
                        ? SiteFloor.Middle
                        : SiteFloorHelper.Clamp(save.ViewFloor);

                    // The middle expansion is applied after placement. Level 0 skips it.
                    if (save.Version >= 24 && world.MiddleExpansionLevel > 0)
                    {
                        world.Site.ApplyMiddleExpansionLevel(world.MiddleExpansionLevel);
                    }

                    // Staff are rebuilt one by one, with each later field defaulted by version
                    // before being added to world.Personnel.
                    world.Personnel.Clear();
                    Report.Invoke("正在加载人员…", 0.48f);
                    foreach (var savedStaff in save.Personnel)
                    {
                        // The personnel type must name a PersonnelType member, since Enum.Parse
                        // throws otherwise. Health and mental state default to 100 before 21, MTF
                        // readiness to 50 before 27, and the intercept target and critical injury
                        // onset appear only from 100.
                        var staff = new StaffMember
                        {
                            Id = savedStaff.Id,
                            Name = savedStaff.Name,
                            Type = Enum.Parse<PersonnelType>(savedStaff.Type),
                            Hunger = savedStaff.Hunger,
                            Fatigue = savedStaff.Fatigue,
                            Health = savedVersion >= 21 ? savedStaff.Health : 100f,
                            MentalState = savedVersion >= 21 ? savedStaff.MentalState : 100f,
                            Injury = savedVersion >= 21 && Enum.TryParse<InjuryLevel>(savedStaff.Injury, out var injury)
                                ? injury
                                : InjuryLevel.None,
                            Salary = savedStaff.Salary,
                            PosX = savedStaff.PosX,
                            PosY = savedStaff.PosY,
                            TargetX = savedStaff.TargetX,
                            TargetY = savedStaff.TargetY,
                            Floor = savedVersion < 8
                                ? SiteFloor.Middle
                                : SiteFloorHelper.Clamp(savedStaff.Floor),
                            Evacuated = savedStaff.Evacuated,
                            State = Enum.TryParse<PersonnelState>(savedStaff.State, out var personnelState)
                                ? personnelState
                                : PersonnelState.Idle,
                            AssignedRoomId = savedVersion < 14 ? null : savedStaff.AssignedRoomId,
                            HomeRoomId = savedVersion < 24 ? null : savedStaff.HomeRoomId,
                            HasManualOrder = savedVersion >= 14 && savedStaff.HasManualOrder,
                            CassieDirective = savedVersion >= 14 &&
                                              Enum.TryParse<CassieDirective>(savedStaff.CassieDirective, out var directive)
                                ? directive
                                : CassieDirective.None,
                            InterceptTargetInstanceId = savedVersion < 100 ? null : savedStaff.InterceptTargetInstanceId,
                            CriticalInjuryOnsetMinute = savedVersion >= 100 ? savedStaff.CriticalInjuryOnsetMinute : 0L,
                            MtfTrainingProgress = savedVersion >= 27 ? savedStaff.MtfTrainingProgress : 0f,
                            MtfReadiness = savedVersion >= 27 ? savedStaff.MtfReadiness : 50f,
                            MtfPromotedAtMinute = savedVersion >= 27 ? savedStaff.MtfPromotedAtMinute : 0,
                            MtfSquadId = savedVersion < 27 ? null : savedStaff.MtfSquadId
                        };

                        // Version 40 covers rank, specialty, trauma, leave and shift, and each
                        // enum is assigned only if it parses. Staff from older saves get defaults
                        // from StaffSpecializationSystem.
                        if (savedVersion >= 40)
                        {
                            if (Enum.TryParse<SecurityRank>(savedStaff.SecurityRank, out var rank))
                            {
                                staff.SecurityRank = rank;
                            }

                            if (Enum.TryParse<ResearchSpecialty>(savedStaff.Specialty, out var spec))
                            {
                                staff.Specialty = spec;
                            }

                            if (Enum.TryParse<TraumaSeverity>(savedStaff.Trauma, out var trauma))
                            {
                                staff.Trauma = trauma;
                            }

                            staff.TraumaSourceScpId = savedStaff.TraumaSourceScpId;
                            staff.TraumaOnsetMinute = savedStaff.TraumaOnsetMinute;
                            staff.TraumaTreatmentProgress = savedStaff.TraumaTreatmentProgress;
                            staff.OnMandatoryLeave = savedStaff.OnMandatoryLeave;
                            if (Enum.TryParse<WorkShift>(savedStaff.AssignedShift, out var shift))
                            {
                                staff.AssignedShift = shift;
                            }
                        }
                        else
                        {
                            StaffSpecializationSystem.ApplyDefaultsForLegacyStaff(staff);
                        }

                        if (savedVersion >= 41)
                        {
                            if (Enum.TryParse<ScientistRank>(savedStaff.ScientistRank, out var sRank))
                            {
                                staff.ScientistRank = sRank;
                            }

                            if (Enum.TryParse<MemeticResistanceTier>(savedStaff.MemeticResistanceTier, out var mtier))
                            {
                                staff.MemeticResistanceTier = mtier;
                            }

                            // The native floor is clamped like every other saved floor.
                            staff.NativeFloor = SiteFloorHelper.Clamp(savedStaff.NativeFloor);
                            staff.CrossFloorSinceMinute = savedStaff.CrossFloorSinceMinute;
                            staff.IsContractor = savedStaff.IsContractor;
                            staff.ContractExpiresMinute = savedStaff.ContractExpiresMinute;
                            staff.CriticalBackupForRoomId = savedStaff.CriticalBackupForRoomId;
                            // A hire minute of zero or less falls back to the current game minute,
                            // which is why GameMinute is restored first. A stored 0 becomes the
                            // save's game minute.
                            staff.HiredAtMinute = savedStaff.HiredAtMinute > 0
                                ? savedStaff.HiredAtMinute
                                : world.GameMinute;
                            staff.MemeticTrainingCompleteAtMinute = savedStaff.MemeticTrainingCompleteAtMinute;
                            // Ethics training, leave reason, leave end and low-mental tracking
                            // come from 69. An unknown leave reason keeps the staff member's
                            // default.
                            if (savedVersion >= 69)
                            {
                                staff.EthicsTrainingCompleteAtMinute = savedStaff.EthicsTrainingCompleteAtMinute;
                                if (Enum.TryParse<MandatoryLeaveReason>(savedStaff.LeaveReason, out var lr))
                                {
                                    staff.LeaveReason = lr;
                                }

                                staff.MandatoryLeaveUntilMinute = savedStaff.MandatoryLeaveUntilMinute;
                                staff.LowMentalSinceMinute = savedStaff.LowMentalSinceMinute;
                            }
                        }
                        else
                        {
                            // Before 41, the native floor is the floor the person stands on, and
                            // the hire minute is the loaded game minute.
                            staff.NativeFloor = staff.Floor;
                            staff.HiredAtMinute = world.GameMinute;
                        }

                        if (savedVersion >= 43)
                        {
                            if (Enum.TryParse<PersonnelFileClearance>(savedStaff.Clearance, out var clr))
                            {
                                staff.Clearance = clr;
                            }

                            // Classified exposure ids replace the list built with the staff
                            // member.
                            staff.ClassifiedScpExposure.Clear();
                            staff.ClassifiedScpExposure.AddRange(savedStaff.ClassifiedScpExposure);
                            staff.HasFamilyOnSite = savedStaff.HasFamilyOnSite;
                        }

                        // The background is parsed from 46 only, and only a valid name is
                        // assigned.
                        if (savedVersion >= 46 &&
                            Enum.TryParse<DClassBackground>(savedStaff.DClassBackground, out var dBg))
                        {
                            staff.Background = dBg;
                        }

                        // CI sleeper and defector fields come from 70 and 71. Older saves leave
                        // the staff member's defaults.
                        if (savedVersion >= 70)
                        {
                            staff.IsCiSleeper = savedStaff.IsCiSleeper;
                            staff.SleeperSuspicionLevel = savedStaff.SleeperSuspicionLevel;
                            staff.SleeperLastActionMinute = savedStaff.SleeperLastActionMinute;
                        }

                        if (savedVersion >= 71)
                        {
                            staff.IsCiDefector = savedStaff.IsCiDefector;
                            staff.DefectorUntilMinute = savedStaff.DefectorUntilMinute;
                        }

                        if (savedVersion >= 61)
                        {
                            staff.MtfReplacementTrainee = savedStaff.MtfReplacementTrainee;
                            staff.MtfReplacementTargetSquadId = savedStaff.MtfReplacementTargetSquadId;
                        }

                        // From 62, memetic combat completion and certified SCP ids are restored.
                        // An unknown commander trait keeps the default.
                        if (savedVersion >= 62)
                        {
                            staff.MtfMemeticCombatCompleteAtMinute = savedStaff.MtfMemeticCombatCompleteAtMinute;
                            staff.MtfMemeticCertifiedScpIds.Clear();
                            staff.MtfMemeticCertifiedScpIds.AddRange(savedStaff.MtfMemeticCertifiedScpIds);
                            if (Enum.TryParse<FendeZa.Core.Mtf.MtfCommanderTrait>(
                                    savedStaff.MtfCommanderTrait, out var trait))
                            {
                                staff.MtfCommanderTrait = trait;
                            }
                        }

                        world.Personnel.Add(staff);
                    }

                    // Version 27 squads. Fields from 61 to 63 default when absent: Breach loadout,
                    // no commander, zero fatigue, no drill or recon target, the
                    // "foundation.standard" insignia and no vehicle by default. Unknown kind and
                    // status names load as Standard and Idle.
                    if (savedVersion >= 27)
                    {
                        foreach (var squad in save.MtfSquads)
                        {
                            world.MtfSquads.Add(new FendeZa.Core.Mtf.MtfSquad
                            {
                                Id = squad.Id,
                                Designation = squad.Designation,
                                Kind = Enum.TryParse<FendeZa.Core.Mtf.MtfTaskForceKind>(squad.Kind, out var kind)
                                    ? kind
                                    : FendeZa.Core.Mtf.MtfTaskForceKind.Standard,
                                SpecialTaskForceId = squad.SpecialTaskForceId,
                                Status = Enum.TryParse<FendeZa.Core.Mtf.MtfSquadStatus>(squad.Status, out var status)
                                    ? status
                                    : FendeZa.Core.Mtf.MtfSquadStatus.Idle,
                                AvailableAfterMinute = squad.AvailableAfterMinute,
                                RenameRollsRemaining = squad.RenameRollsRemaining,
                                EquippedLoadout = savedVersion >= 61 &&
                                                  Enum.TryParse<FendeZa.Core.Mtf.MtfEquipmentLoadout>(
                                                      squad.EquippedLoadout, out var loadout)
                                    ? loadout
                                    : FendeZa.Core.Mtf.MtfEquipmentLoadout.Breach,
                                PendingReplacementSlots = savedVersion >= 61 ? squad.PendingReplacementSlots : 0,
                                CommanderId = savedVersion < 62 ? null : squad.CommanderId,
                                Fatigue = savedVersion >= 62 ? squad.Fatigue : 0f,
                                ConsecutiveMissions = savedVersion >= 62 ? squad.ConsecutiveMissions : 0,
                                LastMissionCompletedMinute = savedVersion >= 62 ? squad.LastMissionCompletedMinute : 0L,
                                DrillTargetScpId = savedVersion >= 62 ? squad.DrillTargetScpId : null,
                                DrillCompleteAtMinute = savedVersion >= 62 ? squad.DrillCompleteAtMinute : 0L,
                                IsReconMission = savedVersion >= 62 && squad.IsReconMission,
                                ReconTargetScpId = savedVersion >= 62 ? squad.ReconTargetScpId : null,
                                ReconCompleteAtMinute = savedVersion >= 62 ? squad.ReconCompleteAtMinute : 0L,
                                InsigniaId = savedVersion >= 63 ? squad.InsigniaId : "foundation.standard",
                                UseVehicleByDefault = savedVersion >= 63 && squad.UseVehicleByDefault
                            });

                            // The squad just added is the last element of the list. Its operative
                            // ids, and from 62 its drill bonuses, are appended to it.
                            var loaded = world.MtfSquads[^1];
                            loaded.OperativeIds.AddRange(squad.OperativeIds);
                            if (savedVersion >= 62)
                            {
                                foreach (var bonus in squad.DrillBonuses)
                                {
                                    loaded.DrillBonuses.Add(new FendeZa.Core.Mtf.MtfSquadDrillBonus
                                    {
                                        ScpDefinitionId = bonus.ScpDefinitionId,
                                        Bonus = bonus.Bonus,
                                        ExpiresAtMinute = bonus.ExpiresAtMinute
                                    });
                                }
                            }
                        }

                        // The dispatch and recall selections come from the save. The second
                        // coordinated squad is null before 61.
                        world.SelectedDispatchSquadId = save.SelectedDispatchSquadId;
                        world.SelectedRecallSquadId = save.SelectedRecallSquadId;
                        world.SelectedCoordinatedSquadBId = savedVersion < 61 ? null : save.SelectedCoordinatedSquadBId;
                        // Saves from 61 with at least one entry use the deployment list. Otherwise
                        // the single older deployment field is wrapped in a one-item list, or an
                        // empty list when it is null, so a 61+ save with an empty list still reads
                        // that single field.
                        var savedDeployments = savedVersion >= 61 && save.ActiveMtfDeployments.Count > 0
                            ? save.ActiveMtfDeployments
                            : save.ActiveMtfDeployment is null
                                ? new List<ActiveMtfDeploymentSave>()
                                : new List<ActiveMtfDeploymentSave> { save.ActiveMtfDeployment };
                        foreach (var dep in savedDeployments)
                        {
                            world.ActiveMtfDeployments.Add(new FendeZa.Core.Mtf.ActiveMtfDeployment
                            {
                                DeploymentId = dep.DeploymentId != Guid.Empty ? dep.DeploymentId : Guid.NewGuid(),
                                SquadId = dep.SquadId,
                                ScpDefinitionId = dep.ScpDefinitionId,
                                TargetRoomId = dep.TargetRoomId,
                                HoldSeconds = dep.HoldSeconds,
                                IsRecallMission = dep.IsRecallMission,
                                MissionKind = Enum.TryParse<FendeZa.Core.Mtf.MtfMissionKind>(dep.MissionKind, out var mk)
                                    ? mk
                                    : FendeZa.Core.Mtf.MtfMissionKind.Recall,
                                RescueDeadlineMinute = dep.RescueDeadlineMinute,
                                TrappedPersonIds = dep.TrappedPersonIds.ToList(),
                                CoordinatedBonus = savedVersion >= 61 ? dep.CoordinatedBonus : 0f,
                                IsCoordinatedMission = savedVersion >= 61 && dep.IsCoordinatedMission,
                                Phase = savedVersion >= 62 && Enum.TryParse<FendeZa.Core.Mtf.MtfDeploymentPhase>(
                                    dep.Phase, out var phase)
                                    ? phase
                                    : FendeZa.Core.Mtf.MtfDeploymentPhase.Engagement,
                                EntryDelayRemainingSeconds = savedVersion >= 62 ? dep.EntryDelayRemainingSeconds : 0f,
                                DeploymentStartedMinute = savedVersion >= 62 ? dep.DeploymentStartedMinute : 0L,
                                SustainedAmmoAccumulator = savedVersion >= 62 ? dep.SustainedAmmoAccumulator : 0f,
                                FriendlyFireCheckAccumulator = savedVersion >= 62 ? dep.FriendlyFireCheckAccumulator : 0f,
                                UseVehicle = savedVersion >= 63 && dep.UseVehicle,
                                VehicleAttentionApplied = savedVersion >= 63 && dep.VehicleAttentionApplied,
                                VehicleSurfaceAttentionApplied =
                                    savedVersion >= 63 && dep.VehicleSurfaceAttentionApplied
                            });
                        }
                    }

                    // MtfSaveMigration runs after squads and staff exist, for every version, with
                    // the saved version passed in.
                    FendeZa.Core.Mtf.MtfSaveMigration.Apply(world, savedVersion);

                    // The sector collections are cleared for every version. Saves before 28
                    // rebuild them with SectorCertificationSystem's new-game initializer.
                    world.CertifiedSectorKeys.Clear();
                    world.ZoneDensityReviewUntilMinute.Clear();
                    world.SectorCertificationAuditDay.Clear();
                    world.MemeticLeakStreakDays.Clear();
                    if (savedVersion >= 28)
                    {
                        foreach (var certified in save.CertifiedSectorKeys)
                        {
                            world.CertifiedSectorKeys.Add(certified);
                        }

                        foreach (var pair in save.ZoneDensityReviewUntilMinute)
                        {
                            world.ZoneDensityReviewUntilMinute[pair.Key] = pair.Value;
                        }

                        foreach (var pair in save.SectorCertificationAuditDay)
                        {
                            world.SectorCertificationAuditDay[pair.Key] = pair.Value;
                        }

                        foreach (var pair in save.MemeticLeakStreakDays)
                        {
                            world.MemeticLeakStreakDays[pair.Key] = pair.Value;
                        }
                    }
                    else
                    {
                        SectorCertificationSystem.InitializeForNewGame(world);
                    }

                    // Satellite attention and its decay minute start at zero before 29.
                    world.SatelliteAttention = savedVersion >= 29 ? save.SatelliteAttention : 0f;
                    world.LastSatelliteDecayMinute = savedVersion >= 29 ? save.LastSatelliteDecayMinute : 0;

                    // Assessment and pollution state start empty and inactive, and only saves from
                    // 29 fill them.
                    world.DeepStructuralAssessedKeys.Clear();
                    world.PollutedCells.Clear();
                    world.DeepStructuralAssessmentCompleteAtMinute = 0L;
                    world.DeepStructuralAssessmentInProgress = false;
                    if (savedVersion >= 29)
                    {
                        foreach (var assessed in save.DeepStructuralAssessedKeys)
                        {
                            world.DeepStructuralAssessedKeys.Add(assessed);
                        }

                        foreach (var pc in save.PollutedCells)
                        {
                            var pcKey = TopologyHelper.BuildPollutionCellKey(SiteFloorHelper.Clamp(pc.Floor), pc.X, pc.Y);
                            world.PollutedCells[pcKey] = new PollutionCellState
                            {
                                Intensity = pc.Intensity,
                                WorkRequiredMinutes = pc.WorkRequiredMinutes,
                                WorkDoneMinutes = pc.WorkDoneMinutes,
                                PurgeQueued = pc.PurgeQueued,
                                Source = savedVersion >= 56 && Enum.IsDefined(typeof(PollutionSource), pc.Source)
                                    ? (PollutionSource)pc.Source
                                    : PollutionSource.BreachContamination
                            };
                        }

                        world.DeepStructuralAssessmentCompleteAtMinute = save.DeepStructuralAssessmentCompleteAtMinute;
                        world.DeepStructuralAssessmentInProgress = save.DeepStructuralAssessmentInProgress;
                    }

                    // Zone compliance audit day and violation flag come from 30, defaulting to 0
                    // and false. Power network state is then loaded before the SCP entities.
                    world.ZoneComplianceLastAuditDay = savedVersion >= 30 ? save.ZoneComplianceLastAuditDay : 0L;
                    world.ZoneComplianceViolationActive = savedVersion >= 30 && save.ZoneComplianceViolationActive;
                    LoadPowerNetworkState(world, save);

                    world.ScpEntities.Clear();
                    // SCP entities are rebuilt from the save.
                    Report.Invoke("正在加载 SCP…", 0.6f);
                    foreach (var entity in save.ScpEntities)
                    {
                        var loaded = new FendeZa.Core.Containment.ScpMapEntity
                        {
                            InstanceId = savedVersion >= 95 && entity.InstanceId != Guid.Empty
                                ? entity.InstanceId
                                : Guid.NewGuid(),
                            PackId = savedVersion < 95 ? null : entity.PackId,
                            ScpDefinitionId = entity.ScpDefinitionId,
                            PosX = entity.PosX,
                            PosY = entity.PosY,
                            TargetX = entity.TargetX,
                            TargetY = entity.TargetY,
                            Floor = savedVersion < 8
                                ? SiteFloor.Middle
                                : SiteFloorHelper.Clamp(entity.Floor),
                            IsLoose = entity.IsLoose,
                            IsChemStasis = savedVersion >= 84 && entity.IsChemStasis,
                            LooseSinceMinute = entity.LooseSinceMinute,
                            BreachChaosUntilMinute = entity.BreachChaosUntilMinute,
                            EscalationStage = entity.EscalationStage,
                            ContainmentRoomId = entity.ContainmentRoomId,
                            HuntTargetPersonId = savedVersion < 21 ? null : entity.HuntTargetPersonId,
                            MovementPhase = (FendeZa.Core.Containment.ScpMovementPhase)(savedVersion >= 23
                                ? entity.MovementPhase
                                : 0),
                            EnragedUntilMinute = savedVersion >= 23 ? entity.EnragedUntilMinute : 0,
                            DistressUntilMinute = savedVersion >= 47 ? entity.DistressUntilMinute : 0,
                            PrimaryWitnessId = savedVersion < 47 ? null : entity.PrimaryWitnessId,
                            SecondaryWitnessId = savedVersion < 55 ? null : entity.SecondaryWitnessId,
                            TeleportCooldown = savedVersion >= 23 ? entity.TeleportCooldown : 0f,
                            ErraticCooldown = savedVersion >= 23 ? entity.ErraticCooldown : 0f
                        };
                        // From 14, at most 8 trail points are copied. Points beyond a shorter
                        // coordinate list repeat the entity's position. A count of 10 with 3 saved
                        // X values yields 8 points, the last 5 X values equal to PosX.
                        if (savedVersion >= 14 && entity.TrailCount > 0)
                        {
                            var trailCount = Math.Min(entity.TrailCount, 8);
                            for (var i = 0; i < trailCount; i++)
                            {
                                loaded.TrailX[i] = entity.TrailX.Count > i ? entity.TrailX[i] : loaded.PosX;
                                loaded.TrailY[i] = entity.TrailY.Count > i ? entity.TrailY[i] : loaded.PosY;
                            }

                            loaded.TrailCount = trailCount;
                        }

                        world.ScpEntities.Add(loaded);
                    }

                    // A loose SCP with a zero loose-since minute is stamped with the loaded game
                    // minute.
                    foreach (var entity in world.ScpEntities.Where(e => e.IsLoose && e.LooseSinceMinute == 0))
                    {
                        entity.LooseSinceMinute = world.GameMinute;
                    }

                    // Older representations of loose objects and of SCP-610 are migrated after all
                    // entities are in the world.
                    MigrateLegacyObjectLooseEntities(world);
                    Scp610FleshSpreadSystem.MigrateLegacyLoose610(world);

                    // If every staff member sits at 0,0, all positions are initialized. All
                    // returns true on an empty list, so a save with no staff also takes this
                    // branch. Otherwise an empty entity list is rebuilt by SyncScpEntities.
                    if (world.Personnel.All(p => p.PosX == 0f && p.PosY == 0f))
                    {
                        EntityPositionSystem.InitializePositions(world);
                    }
                    else if (world.ScpEntities.Count == 0)
                    {
                        EntityPositionSystem.SyncScpEntities(world);
                    }

                    // The SCP transfer is restored from 19, with the escort ids copied into a new
                    // list. Its movement resumes near the end through
                    // ScpTransferSystem.RestoreAfterLoad, once doors and routes are in place.
                    if (savedVersion >= 19 && save.ActiveScpTransfer is not null)
                    {
                        world.ActiveScpTransfer = new ScpTransferOperation
                        {
                            ScpId = save.ActiveScpTransfer.ScpId,
                            SourceRoomId = save.ActiveScpTransfer.SourceRoomId,
                            TargetRoomId = save.ActiveScpTransfer.TargetRoomId,
                            RequiredSecurity = save.ActiveScpTransfer.RequiredSecurity,
                            EscortStaffIds = save.ActiveScpTransfer.EscortStaffIds.ToList(),
                            ScpEnRoute = save.ActiveScpTransfer.ScpEnRoute
                        };
                    }
                    else
                    {
                        world.ActiveScpTransfer = null;
                    }

                    // The recontainment operation is restored from 21; otherwise none is active.
                    if (savedVersion >= 21 && save.ActiveRecontainment is not null)
                    {
                        world.ActiveRecontainment = new ActiveRecontainmentOperation
                        {
                            ScpDefinitionId = save.ActiveRecontainment.ScpDefinitionId,
                            TargetRoomId = save.ActiveRecontainment.TargetRoomId,
                            HoldSeconds = save.ActiveRecontainment.HoldSeconds
                        };
                    }
                    else
                    {
                        world.ActiveRecontainment = null;
                    }

                    // Manual recontain counts are always cleared. From 21, the counts and unlocked
                    // containment measures are refilled.
                    world.ScpManualRecontainCount.Clear();
                    if (savedVersion >= 21)
                    {
                        foreach (var counter in save.ScpManualRecontainCount)
                        {
                            world.ScpManualRecontainCount[counter.Key] = counter.Value;
                        }

                        world.UnlockedContainmentMeasures.Clear();
                        foreach (var measure in save.UnlockedContainmentMeasures)
                        {
                            world.UnlockedContainmentMeasures.Add(measure);
                        }
                    }

                    world.Mails.Clear();
                    Report.Invoke("正在加载邮件与事件…", 0.72f);
                    foreach (var mail in save.Mails)
                    {
                        // The propaganda kind stays null unless the save is 71 or later and names
                        // a valid kind.
                        FendeZa.Core.ChaosInsurgency.CiPropagandaKind? propKind = null;
                        if (savedVersion >= 71 && !string.IsNullOrEmpty(mail.PropagandaKind) &&
                            Enum.TryParse<FendeZa.Core.ChaosInsurgency.CiPropagandaKind>(mail.PropagandaKind, out var pk))
                        {
                            propKind = pk;
                        }

                        // Each mail flag is false, and each choice kind takes its enum's fallback
                        // member, when the save predates that field or the stored name is empty or
                        // invalid. The fallbacks differ per enum: some use None, others Ignore,
                        // Investigate, Embrace, Dismiss, Refuse or Accept. The verify due minute
                        // is -1 before 71, and mod choices are rebuilt from 91.
                        world.Mails.Add(new MailMessage
                        {
                            Id = mail.Id,
                            Sender = mail.Sender,
                            Subject = mail.Subject,
                            Body = mail.Body,
                            GameMinute = mail.GameMinute,
                            IsRead = mail.IsRead,
                            IsCiPropaganda = savedVersion >= 71 && mail.IsCiPropaganda,
                            PropagandaVerified = savedVersion < 71 ? null : mail.PropagandaVerified,
                            PropagandaActionTaken = savedVersion >= 71 && mail.PropagandaActionTaken,
                            PropagandaKind = propKind,
                            PropagandaVerifyDueMinute = savedVersion >= 71 ? mail.PropagandaVerifyDueMinute : -1L,
                            IsUnDiplomaticContact = savedVersion >= 73 && mail.IsUnDiplomaticContact,
                            UnChoiceTaken = savedVersion >= 73 && mail.UnChoiceTaken,
                            UnChoiceKind = savedVersion >= 73 && !string.IsNullOrEmpty(mail.UnChoiceKind) &&
                                           Enum.TryParse<FendeZa.Core.Goc.UnDiplomaticChoice>(
                                               mail.UnChoiceKind, out var unk)
                                ? unk
                                : FendeZa.Core.Goc.UnDiplomaticChoice.None,
                            IsGocDiplomaticRansom = savedVersion >= 74 && mail.IsGocDiplomaticRansom,
                            GocRansomTargetScpId = savedVersion >= 74 ? mail.GocRansomTargetScpId : null,
                            GocRansomChoiceTaken = savedVersion >= 74 && mail.GocRansomChoiceTaken,
                            GocRansomChoiceKind = savedVersion >= 74 && !string.IsNullOrEmpty(mail.GocRansomChoiceKind) &&
                                                  Enum.TryParse<FendeZa.Core.Goc.GocRansomChoice>(
                                                      mail.GocRansomChoiceKind, out var gRk)
                                ? gRk
                                : FendeZa.Core.Goc.GocRansomChoice.None,
                            IsGocInfoShareProposal = savedVersion >= 74 && mail.IsGocInfoShareProposal,
                            GocInfoShareChoiceTaken = savedVersion >= 74 && mail.GocInfoShareChoiceTaken,
                            GocInfoShareChoiceKind = savedVersion >= 74 && !string.IsNullOrEmpty(mail.GocInfoShareChoiceKind) &&
                                                     Enum.TryParse<FendeZa.Core.Goc.GocInfoShareChoice>(
                                                         mail.GocInfoShareChoiceKind, out var gInfoK)
                                ? gInfoK
                                : FendeZa.Core.Goc.GocInfoShareChoice.None,
                            IsShTheftWarning = savedVersion >= 75 && mail.IsShTheftWarning,
                            ShTheftTargetScpId = savedVersion >= 75 ? mail.ShTheftTargetScpId : null,
                            IsMcdCatalog = savedVersion >= 75 && mail.IsMcdCatalog,
                            McdChoiceTaken = savedVersion >= 75 && mail.McdChoiceTaken,
                            McdChoiceKind = savedVersion >= 75 && !string.IsNullOrEmpty(mail.McdChoiceKind) &&
                                            Enum.TryParse<FendeZa.Core.MarshallCarter.McdCatalogChoice>(
                                                mail.McdChoiceKind, out var mcdK)
                                ? mcdK
                                : FendeZa.Core.MarshallCarter.McdCatalogChoice.None,
                            McdSelectedGoods = savedVersion >= 75 && !string.IsNullOrEmpty(mail.McdSelectedGoods) &&
                                               Enum.TryParse<FendeZa.Core.MarshallCarter.McdCatalogGoods>(
                                                   mail.McdSelectedGoods, out var mcdG)
                                ? mcdG
                                : null,
                            McdCatalogEntries = savedVersion >= 75 ? mail.McdCatalogEntries : new List<string>(),
                            IsCogContactMail = savedVersion >= 76 && mail.IsCogContactMail,
                            IsCogInfiltrationMail = savedVersion >= 76 && mail.IsCogInfiltrationMail,
                            IsCogIdeologyProposal = savedVersion >= 76 && mail.IsCogIdeologyProposal,
                            CogChoiceTaken = savedVersion >= 76 && mail.CogChoiceTaken,
                            CogContactChoiceKind = savedVersion >= 76 && !string.IsNullOrEmpty(mail.CogContactChoiceKind) &&
                                                   Enum.TryParse<FendeZa.Core.BrokenGod.CogContactChoice>(
                                                       mail.CogContactChoiceKind, out var cogCk)
                                ? cogCk
                                : FendeZa.Core.BrokenGod.CogContactChoice.Ignore,
                            CogInfiltrationChoiceKind = savedVersion >= 76 && !string.IsNullOrEmpty(mail.CogInfiltrationChoiceKind) &&
                                                        Enum.TryParse<FendeZa.Core.BrokenGod.CogInfiltrationChoice>(
                                                            mail.CogInfiltrationChoiceKind, out var cogInk)
                                ? cogInk
                                : FendeZa.Core.BrokenGod.CogInfiltrationChoice.Investigate,
                            CogIdeologyChoiceKind = savedVersion >= 76 && !string.IsNullOrEmpty(mail.CogIdeologyChoiceKind) &&
                                                    Enum.TryParse<FendeZa.Core.BrokenGod.CogIdeologyChoice>(
                                                        mail.CogIdeologyChoiceKind, out var cogIk)
                                ? cogIk
                                : FendeZa.Core.BrokenGod.CogIdeologyChoice.Embrace,
                            IsFleshWhisperMail = savedVersion >= 76 && mail.IsFleshWhisperMail,
                            IsFleshCultContact = savedVersion >= 76 && mail.IsFleshCultContact,
                            IsFleshRitualProposal = savedVersion >= 76 && mail.IsFleshRitualProposal,
                            IsFleshConvergenceMail = savedVersion >= 76 && mail.IsFleshConvergenceMail,
                            FleshChoiceTaken = savedVersion >= 76 && mail.FleshChoiceTaken,
                            FleshWhisperChoiceKind = savedVersion >= 76 && !string.IsNullOrEmpty(mail.FleshWhisperChoiceKind) &&
                                                     Enum.TryParse<FendeZa.Core.FleshCult.FleshWhisperChoice>(
                                                         mail.FleshWhisperChoiceKind, out var ffk)
                                ? ffk
                                : FendeZa.Core.FleshCult.FleshWhisperChoice.Dismiss,
                            FleshContactChoiceKind = savedVersion >= 76 && !string.IsNullOrEmpty(mail.FleshContactChoiceKind) &&
                                                     Enum.TryParse<FendeZa.Core.FleshCult.FleshContactChoice>(
                                                         mail.FleshContactChoiceKind, out var fcc)
                                ? fcc
                                : FendeZa.Core.FleshCult.FleshContactChoice.Refuse,
                            FleshRitualChoiceKind = savedVersion >= 76 && !string.IsNullOrEmpty(mail.FleshRitualChoiceKind) &&
                                                    Enum.TryParse<FendeZa.Core.FleshCult.FleshRitualChoice>(
                                                        mail.FleshRitualChoiceKind, out var frk)
                                ? frk
                                : FendeZa.Core.FleshCult.FleshRitualChoice.Accept,
                            FleshConvergenceChoiceKind = savedVersion >= 76 && !string.IsNullOrEmpty(mail.FleshConvergenceChoiceKind) &&
                                                         Enum.TryParse<FendeZa.Core.FleshCult.FleshConvergenceChoice>(
                                                             mail.FleshConvergenceChoiceKind, out var fck)
                                ? fck
                                : FendeZa.Core.FleshCult.FleshConvergenceChoice.Embrace,
                            IsGocJointOpProposal = savedVersion >= 76 && mail.IsGocJointOpProposal,
                            GocJointOpTargetScpId = savedVersion >= 76 ? mail.GocJointOpTargetScpId : null,
                            GocJointOpChoiceTaken = savedVersion >= 76 && mail.GocJointOpChoiceTaken,
                            GocJointOpChoiceKind = savedVersion >= 76 && !string.IsNullOrEmpty(mail.GocJointOpChoiceKind) &&
                                                   Enum.TryParse<FendeZa.Core.Goc.GocJointOpChoice>(
                                                       mail.GocJointOpChoiceKind, out var gjk)
                                ? gjk
                                : FendeZa.Core.Goc.GocJointOpChoice.None,
                            IsAwcyInstallation = savedVersion >= 76 && mail.IsAwcyInstallation,
                            AwcyChoiceTaken = savedVersion >= 76 && mail.AwcyChoiceTaken,
                            AwcyChoiceKind = savedVersion >= 76 && !string.IsNullOrEmpty(mail.AwcyChoiceKind) &&
                                             Enum.TryParse<FendeZa.Core.Awcy.AwcyChoice>(mail.AwcyChoiceKind, out var awk)
                                ? awk
                                : FendeZa.Core.Awcy.AwcyChoice.None,
                            IsEpidemicQuarantine = savedVersion >= 77 && mail.IsEpidemicQuarantine,
                            EpidemicChoiceTaken = savedVersion >= 77 && mail.EpidemicChoiceTaken,
                            EpidemicChoiceKind = savedVersion >= 77 && !string.IsNullOrEmpty(mail.EpidemicChoiceKind) &&
                                                 Enum.TryParse<FendeZa.Core.RandomCrises.EpidemicChoice>(
                                                     mail.EpidemicChoiceKind, out var epk)
                                ? epk
                                : FendeZa.Core.RandomCrises.EpidemicChoice.None,
                            IsDreamMemeticOutbreak = savedVersion >= 78 && mail.IsDreamMemeticOutbreak,
                            DreamMemeticChoiceTaken = savedVersion >= 78 && mail.DreamMemeticChoiceTaken,
                            DreamMemeticChoiceKind = savedVersion >= 78 && !string.IsNullOrEmpty(mail.DreamMemeticChoiceKind) &&
                                                     Enum.TryParse<FendeZa.Core.RandomCrises.DreamMemeticChoice>(
                                                         mail.DreamMemeticChoiceKind, out var dmk)
                                ? dmk
                                : FendeZa.Core.RandomCrises.DreamMemeticChoice.None,
                            IsConvoyAmbushCrisis = savedVersion >= 78 && mail.IsConvoyAmbushCrisis,
                            ConvoyAmbushChoiceTaken = savedVersion >= 78 && mail.ConvoyAmbushChoiceTaken,
                            ConvoyAmbushChoiceKind = savedVersion >= 78 && !string.IsNullOrEmpty(mail.ConvoyAmbushChoiceKind) &&
                                                     Enum.TryParse<FendeZa.Core.RandomCrises.ConvoyAmbushChoice>(
                                                         mail.ConvoyAmbushChoiceKind, out var cak)
                                ? cak
                                : FendeZa.Core.RandomCrises.ConvoyAmbushChoice.None,
                            IsRealityRiftCrisis = savedVersion >= 79 && mail.IsRealityRiftCrisis,
                            RealityRiftChoiceTaken = savedVersion >= 79 && mail.RealityRiftChoiceTaken,
                            RealityRiftChoiceKind = savedVersion >= 79 && !string.IsNullOrEmpty(mail.RealityRiftChoiceKind) &&
                                                    Enum.TryParse<FendeZa.Core.RandomCrises.RealityRiftChoice>(
                                                        mail.RealityRiftChoiceKind, out var rrk)
                                ? rrk
                                : FendeZa.Core.RandomCrises.RealityRiftChoice.None,
                            IsTimeLoopCrisis = savedVersion >= 79 && mail.IsTimeLoopCrisis,
                            TimeLoopChoiceTaken = savedVersion >= 79 && mail.TimeLoopChoiceTaken,
                            TimeLoopChoiceKind = savedVersion >= 79 && !string.IsNullOrEmpty(mail.TimeLoopChoiceKind) &&
                                                 Enum.TryParse<FendeZa.Core.RandomCrises.TimeLoopResolutionChoice>(
                                                     mail.TimeLoopChoiceKind, out var tlk)
                                ? tlk
                                : FendeZa.Core.RandomCrises.TimeLoopResolutionChoice.None,
                            ModMailPackageId = savedVersion >= 91 ? mail.ModMailPackageId : null,
                            ModMailChoices = savedVersion >= 91
                                ? mail.ModMailChoices.Select(c => new FendeZa.Core.Modding.Declarative.ModMailChoice(c.Id, c.Label)
                                {
                                    Effects = c.Effects
                                }).ToList()
                                : new List<FendeZa.Core.Modding.Declarative.ModMailChoice>(),
                            ModMailChoiceTaken = savedVersion >= 91 && mail.ModMailChoiceTaken,
                            ModMailSelectedChoiceId = savedVersion >= 91 ? mail.ModMailSelectedChoiceId : null
                        });
                    }

                    // Events are rebuilt in saved order, and an empty id gets a new Guid.
                    world.EventLog.Clear();
                    foreach (var gameEvent in save.Events)
                    {
                        // Severity uses Enum.Parse, which throws on an unknown name. Category is
                        // Unknown before 60 or when it does not parse.
                        world.EventLog.Add(new FendeZa.Core.Events.GameEvent
                        {
                            Id = gameEvent.Id != Guid.Empty ? gameEvent.Id : Guid.NewGuid(),
                            Title = gameEvent.Title,
                            Message = gameEvent.Message,
                            Severity = Enum.Parse<FendeZa.Core.Events.GameEventSeverity>(gameEvent.Severity),
                            Category = savedVersion >= 60 &&
                                       Enum.TryParse<FendeZa.Core.Events.GameEventCategory>(gameEvent.Category, out var cat)
                                ? cat
                                : FendeZa.Core.Events.GameEventCategory.Unknown,
                            GameMinute = gameEvent.GameMinute
                        });
                    }

                    // CASSIE transient state is cleared before the four loaders run, and the
                    // permission system syncs from the world only after all of them.
                    world.Cassie.ClearTransientState();
                    Report.Invoke("正在恢复系统状态…", 0.84f);
                    LoadCassieState(world, save.Cassie, savedVersion);
                    LoadCassieProtocolState(world, save, savedVersion);
                    LoadCassieAutomationState(world, save, savedVersion);
                    LoadCassieWaveCState(world, save, savedVersion);
                    CassiePermissionSystem.SyncFromWorld(world);

                    // From 20 the warhead protocol is loaded. Older saves go through the facility
                    // protocol loader with their version.
                    if (savedVersion >= 20)
                    {
                        LoadWarheadProtocol(world, save.WarheadProtocol, savedVersion);
                    }
                    else
                    {
                        LoadFacilityProtocolLegacy(world, save.FacilityProtocol, savedVersion);
                    }

                    // Version 82 covers launch authorization and nuclear-damaged sectors keyed by
                    // SectorKey.
                    if (savedVersion >= 82)
                    {
                        LoadWarheadLaunchAuth(world, save.WarheadLaunchAuth);

                        world.NuclearDamagedSectors.Clear();
                        foreach (var ndmg in save.NuclearDamagedSectors)
                        {
                            // An unknown warhead type loads as Gamma.
                            var ndwt = Enum.TryParse<WarheadType>(ndmg.WarheadType, out var wt) ? wt : WarheadType.Gamma;
                            world.NuclearDamagedSectors[ndmg.SectorKey] = new NuclearSectorState
                            {
                                SectorKey = ndmg.SectorKey,
                                DetonatedAtMinute = ndmg.DetonatedAtMinute,
                                BuildBlockedUntilMinute = ndmg.BuildBlockedUntilMinute,
                                WarheadType = ndwt
                            };
                        }
                    }

                    // Silo maintenance is restored from 83, keyed by room id. Older saves register
                    // every room whose definition is a silo as a new silo.
                    if (savedVersion >= 83)
                    {
                        world.WarheadSilos.Clear();
                        foreach (var silo in save.WarheadSilos)
                        {
                            world.WarheadSilos[silo.RoomId] = new WarheadSiloMaintenanceState
                            {
                                NextDueMinute = silo.NextDueMinute,
                                ScheduledStartMinute = silo.ScheduledStartMinute,
                                InMaintenanceUntilMinute = silo.InMaintenanceUntilMinute,
                                Warning14Sent = silo.Warning14Sent,
                                Warning7Sent = silo.Warning7Sent,
                                Warning3Sent = silo.Warning3Sent,
                                Deactivated = silo.Deactivated
                            };
                        }
                    }
                    else
                    {
                        foreach (var room in world.GetAllRooms())
                        {
                            if (WarheadSiloMaintenanceSystem.IsWarheadSilo(room.DefinitionId))
                            {
                                WarheadSiloMaintenanceSystem.RegisterNewSilo(world, room.InstanceId);
                            }
                        }
                    }

                    // Version 84 covers the salvo veto flag, the chemical seal, chemically
                    // contaminated sectors, radiation recon and its contact sectors.
                    if (savedVersion >= 84)
                    {
                        world.O57SalvoVetoUsed = save.O57SalvoVetoUsed;
                        LoadChemicalSeal(world, save.ChemicalSeal);

                        world.ChemicalContaminatedSectors.Clear();
                        foreach (var chm in save.ChemicalContaminatedSectors)
                        {
                            world.ChemicalContaminatedSectors[chm.SectorKey] = new ChemicalContaminationState
                            {
                                SectorKey = chm.SectorKey,
                                SealedAtMinute = chm.SealedAtMinute,
                                BuildBlockedUntilMinute = chm.BuildBlockedUntilMinute
                            };
                        }

                        LoadRadiationRecon(world, save.RadiationRecon);

                        world.RadiationReconContactSectors.Clear();
                        foreach (var contact in save.RadiationReconContactSectors)
                        {
                            world.RadiationReconContactSectors.Add(contact);
                        }
                    }

                    // Announced vertical link groups are restored for every version.
                    world.AnnouncedVerticalLinkGroups.Clear();
                    foreach (var groupId in save.AnnouncedVerticalLinkGroups)
                    {
                        world.AnnouncedVerticalLinkGroups.Add(groupId);
                    }

                    // Evacuated staff ids are added to the facility protocol set after the
                    // protocol has loaded.
                    foreach (var staff in world.Personnel.Where(p => p.Evacuated))
                    {
                        world.FacilityProtocol.EvacuatedStaffIds.Add(staff.Id);
                    }

                    // Zone cells are loaded before the door systems sync from the world.
                    LoadZoneCells(world, save.ZoneCells);

                    // Both door systems sync from the placed structures first. Then, from 10 for
                    // gates and 11 for checkpoints, each saved door whose phase parses has its
                    // phase and open progress restored, and other doors keep the synced state.
                    GateDoorSystem.SyncFromWorld(world);
                    CheckpointDoorSystem.SyncFromWorld(world);
                    if (savedVersion >= 10)
                    {
                        foreach (var door in save.GateDoors)
                        {
                            if (Enum.TryParse<GateDoorPhase>(door.Phase, out var phase))
                            {
                                GateDoorSystem.RestoreState(door.InstanceId, phase, door.OpenProgress);
                            }
                        }
                    }

                    if (savedVersion >= 11)
                    {
                        foreach (var door in save.CheckpointDoors)
                        {
                            if (Enum.TryParse<GateDoorPhase>(door.Phase, out var phase))
                            {
                                CheckpointDoorSystem.RestoreState(door.InstanceId, phase, door.OpenProgress);
                            }
                        }
                    }

                    // Routes are restored after positions, doors and the transfer record are in
                    // place.
                    EntityPositionSystem.RestoreRoutesAfterLoad(world);
                    if (savedVersion >= 19 && save.ActiveScpTransfer is not null)
                    {
                        ScpTransferSystem.RestoreAfterLoad(world);
                    }

                    // Research node compatibility runs for every version, while the SCP report
                    // compatibility pass runs only for saves before 15.
                    BuiltinScpResearchNodes.EnsureLegacySaveCompatibility(world);
                    if (savedVersion < 15)
                    {
                        ScpReportSystem.EnsureLegacySaveCompatibility(world);
                    }

                    // Derived figures are computed last, once the world is fully restored: power,
                    // difficulty, projected income and site threat, before the final report at 1.
                    Report.Invoke("正在同步站点数据…", 0.94f);
                    PowerSystem.Update(world);
                    RestoreDifficulty(world, save);
                    IncomeBreakdownSystem.UpdateProjectedIncome(world);
                    SiteThreatSystem.Recalculate(world);
                    Report.Invoke("正在进入游戏…", 1f);

    }
}
