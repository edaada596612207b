/*
 * Runs one MTF field dispatch from departure to return in a single call. TryDispatch picks a squad
 * and checks it through CanDispatch. It charges GetDispatchCost, then uses a seeded Random to
 * choose between a supply run and a capture attempt on a target from PickUncapturedScp. Each
 * branch sets a result and report text that go into a mail, after which the squad enters recovery,
 * fatigue is updated and mod hooks learn the outcome. CanDispatch and GetDispatchCost also serve
 * callers that want a reason or a price beforehand.
 */
using System;
using System.Linq;
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Modding;
using FendeZa.Core.Research;
using FendeZa.Core.Simulation;
using FendeZa.Core.RegionalNetwork;

namespace FendeZa.Core.Mtf;

public static class MtfDispatchSystem
{
    public static bool TryDispatch(GameWorld world, Guid? squadId = null)
    {
        // An explicit id is looked up directly; otherwise the default dispatch squad is used. A
        // null squad returns false before anything is charged.
        var squad = squadId.HasValue ? MtfHelper.GetSquad(world, squadId.Value) : MtfSquadSystem.GetDefaultDispatchSquad(world);
        if (squad == null)
            return false;

        if (!CanDispatch(world, squad, out _))
            return false;

        if (world.Cassie.IsLockdownActive && !GateSystem.AllowsMtfDuringLockdown(world))
            return false;

        var cost = GetDispatchCost(world, squad);
        if (world.Balance < cost)
            return false;

        // The balance falls by the value DeductSpend returns for the Mtf budget category, while
        // the affordability test above compares against the raw cost.
        world.Balance -= ProjectBudgetSystem.DeductSpend(world, ProjectBudgetCategory.Mtf, cost);

        MtfEquipmentSystem.TryConsumeAmmunition(world, squad.EquippedLoadout ?? MtfEquipmentLoadout.Breach, out _);
        squad.Status = MtfSquadStatus.FieldDeploy;
        MtfCommanderSystem.EnsureCommander(world, squad);
        // Seeded from the game minute and squad id, so the same squad dispatched in the same
        // minute draws the same sequence of rolls.
        var rng = new Random((int)world.GameMinute ^ squad.Id.GetHashCode());
        string? capturedScpId = null;
        var designation = squad.Designation;
        // Centres readiness on 50: readiness 90 gives (90 − 50) / 200 = 0.2, readiness 50 gives 0,
        // readiness 10 gives −0.2.
        var readinessBonus = (MtfHelper.GetSquadReadiness(world, squad) - 50f) / 200f;
        var infraBonus = MtfHelper.GetInfraBonus(world);
        MtfDispatchResult result;
        string reportText;

        // About 40% of dispatches skip targeting and return with supplies, rations and medical
        // stock; the rest try a capture.
        if (rng.NextDouble() < 0.4f)
        {
            world.Supplies += 50;
            world.FoodRations += 30;
            world.Logistics.MedicalSupplies += 20;
            result = MtfDispatchResult.Supplies;
            reportText = NarrativeCatalog.FormatMtfReportSupplies(designation, squad.InsigniaId);
            world.AddEvent("MTF 返程", $"{designation} 带回物资补给、口粮与医疗耗材。", GameEventSeverity.Info);
        }
        else
        {
            // When no SCP qualifies the squad still returns, but with a smaller supply haul and no
            // rations.
            var target = PickUncapturedScp(world, rng);
            if (target != null)
            {
                // Adds bonuses and penalties from other systems to a base of 0.35. Multiplication
                // binds tighter than addition, so the specialty multiplier scales only the special
                // bonus, not the whole sum. Fatigue and the GOC anomaly index are subtracted,
                // while the night-combat value is added as returned.
                var chance = 0.35f + readinessBonus + infraBonus +
                             MtfHelper.GetSpecialBonus(squad, target, false)
                             * MtfMemeticCombatSystem.GetEta10SpecialtyMultiplier(world, squad, target)
                             + MtfEquipmentSystem.GetLoadoutModifier(world, squad, target, false)
                             + MtfMemeticCombatSystem.GetMemeticModifierPenalty(world, squad, target)
                             + MtfTacticalDrillSystem.GetCombinedTacticalBonus(world, squad, target.Id)
                             + MtfReconSystem.GetIntelBonus(world, target.Id)
                             + MtfCommanderSystem.GetSuccessBonus(world, squad, target)
                             + SisterSitePersonnelLoanSystem.GetMtfCaptureBonus(world)
                             - MtfFatigueSystem.GetSuccessPenalty(squad)
                             + MtfNightCombatSystem.GetDispatchPenalty(world)
                             - FendeZa.Core.Goc.GocGlobalAnomalyIndexSystem.GetMtfCapturePenalty(world);
                MtfEquipmentSystem.TryConsumeAmmunition(world, squad.EquippedLoadout ?? MtfEquipmentLoadout.Breach, out var loadoutPenalty);
                chance += MtfEquipmentSystem.GetShortagePenalty(loadoutPenalty);
                // Keeps every attempt between 5% and 95%: a raw sum of 1.2 becomes 0.95 and −0.1
                // becomes 0.05.
                chance = Math.Clamp(chance, 0.05f, 0.95f);
                if (rng.NextDouble() < chance)
                {
                    capturedScpId = target.Id;
                    result = MtfDispatchResult.ScpCaptured;
                    reportText = NarrativeCatalog.FormatMtfReportCapture(designation, target.Name, target.Id, squad.InsigniaId);
                    world.AddEvent("MTF 返程", $"{designation} 成功捕获 {target.Name}，待分配收容室。", GameEventSeverity.Info);
                    // Once the id is pending, PickUncapturedScp excludes it, so later dispatches
                    // cannot target the same SCP.
                    world.PendingScpIds.Add(target.Id);
                    MtfHelper.DrainSquadReadiness(world, squad, 25f);
                    // Drill and recon bonuses for this target are consumed only on success; a
                    // failed attempt leaves them in place.
                    MtfTacticalDrillSystem.ConsumeDrillBonus(squad, target.Id);
                    MtfReconSystem.ConsumeIntel(world, target.Id);
                }
                else
                {
                    result = MtfDispatchResult.Refund;
                    reportText = NarrativeCatalog.FormatMtfReportFailed(designation, target.Name, squad.InsigniaId);
                    world.AddEvent("MTF 返程", $"{designation} 未能捕获 {target.Name}。", GameEventSeverity.Warning);
                    MtfHelper.DrainSquadReadiness(world, squad, 40f);
                    // A failure returns a third of the cost and records it as negative Mtf spend:
                    // a 27,000 dispatch refunds 9,000.
                    var refund = cost / 3;
                    world.Balance += refund;
                    ProjectBudgetSystem.RecordSpend(world, ProjectBudgetCategory.Mtf, -refund);
                }
            }
            else
            {
                world.Supplies += 30;
                world.Logistics.MedicalSupplies += 10;
                result = MtfDispatchResult.Supplies;
                reportText = NarrativeCatalog.FormatMtfReportSupplies(designation, squad.InsigniaId);
                world.AddEvent("MTF 返程", $"{designation} 无外勤目标，带回部分补给。", GameEventSeverity.Info);
            }
        }

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.mtf.{world.GameMinute}.{squad.Id}",
            Sender = "MTF 指挥部",
            Subject = $"{designation} — 外勤报告",
            Body = reportText,
            GameMinute = world.GameMinute
        });

        // Recovery lasts 5760 minutes, four of the 1440-minute periods on which MtfFatigueSystem
        // applies rest.
        MtfHelper.BeginRecovery(world, squad, 5760L);
        // Only a failed capture counts as an unsuccessful mission for fatigue; both supply
        // outcomes count as success.
        MtfFatigueSystem.OnMissionCompleted(world, squad, result == MtfDispatchResult.ScpCaptured || result == MtfDispatchResult.Supplies);
        ModHookRegistry.InvokeMtfReturn(world, result, capturedScpId, squad.Id, squad.SpecialTaskForceId);
        return true;
    }

    public static bool CanDispatch(GameWorld world) => CanDispatch(world, MtfSquadSystem.GetDefaultDispatchSquad(world), out _);

    public static bool CanDispatch(GameWorld world, out string? reason) =>
        CanDispatch(world, MtfSquadSystem.GetDefaultDispatchSquad(world), out reason);

    /// <summary>
    /// Checks run in a fixed order and the first failing one sets reason, so an offline
    /// C.A.S.S.I.E. masks a missing squad and funds are checked last. On success reason stays null.
    /// </summary>
    public static bool CanDispatch(GameWorld world, MtfSquad? squad, out string? reason)
    {
        reason = null;

        if (!world.Cassie.Enabled)
        {
            reason = "C.A.S.S.I.E 系统离线。";
            return false;
        }

        if (squad == null)
        {
            reason = "无特遣编队。请先建设指挥室并组建编队。";
            return false;
        }

        if (!MtfHelper.HasCommandRoom(world))
        {
            reason = "需要通电的特遣队指挥室。";
            return false;
        }

        if (!MtfSquadSystem.IsSquadDeployReady(world, squad, recall: false))
        {
            reason = $"编队 {squad.Designation} 未就绪（需足够队员与就绪度 ≥{60f:0}）。";
            return false;
        }

        if (world.Cassie.IsLockdownActive && !GateSystem.AllowsMtfDuringLockdown(world))
        {
            reason = "全站封锁中，需 GATE C 或等效应急通道。";
            return false;
        }

        var cost = GetDispatchCost(world, squad);
        if (world.Balance < cost)
        {
            reason = $"资金不足（任务补给需 ¥{cost:N0}）。";
            return false;
        }

        return true;
    }

    public static decimal GetDispatchCost(GameWorld world) =>
        GetDispatchCost(world, MtfSquadSystem.GetDefaultDispatchSquad(world));

    public static decimal GetDispatchCost(GameWorld world, MtfSquad? squad)
    {
        // A null squad is priced as four operatives. Example: four operatives cost 20,000 + 4 ×
        // 2,500 = 30,000. A supply discount of 0.1 brings this to 27,000, and a commander
        // multiplier of 1 leaves it there. The discount is clamped so it never exceeds 15%.
        var members = squad?.OperativeIds.Count ?? 4;
        var baseCost = 20000m + members * 2500m;
        var discount = 1m - (decimal)Math.Clamp(world.Logistics.MtfSupplyDiscount, 0f, 0.15f);
        var commanderMult = squad != null ? MtfCommanderSystem.GetDispatchCostMultiplier(world, squad) : 1m;
        return baseCost * discount * commanderMult;
    }

    private static ScpDefinition? PickUncapturedScp(GameWorld world, Random rng)
    {
        // Ids already assigned to rooms, together with pending ids, are never offered. A candidate
        // must also be reported, not locked by GOC, and capture-unlocked by research.
        var contained = world.GetAllRooms()
                             .Where(r => !string.IsNullOrEmpty(r.AssignedScpId))
                             .Select(r => r.AssignedScpId!)
                             .ToHashSet();

        var pending = world.PendingScpIds.ToHashSet();

        var candidates = world.ScpRegistry.All.Values
                              .Where(s => !contained.Contains(s.Id) && !pending.Contains(s.Id))
                              .Where(s => ScpReportSystem.IsReported(world, s.Id))
                              .Where(s => !world.GocLockedScpIds.Contains(s.Id))
                              .Where(s => ResearchVisibility.IsScpCaptureUnlocked(world, s.Id))
                              .ToList();

        // Picks uniformly with the dispatch's seeded Random, or returns null when nothing
        // qualifies.
        return candidates.Count > 0 ? candidates[rng.Next(candidates.Count)] : null;
    }
}
