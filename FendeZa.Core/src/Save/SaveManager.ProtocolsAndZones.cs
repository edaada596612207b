/*
 * Converts several parts of GameWorld state to and from their save records: warhead launch
 * authorization, chemical seal, radiation recon, warhead and facility protocols, zone maps, power
 * network, alert rules, ethics cases, monthly settlements and Chaos Insurgency state, plus two
 * migrations applied to a loaded world. Each Load method first resets or clears its target, and
 * all but the power loader return early on a null record, so a missing record leaves that
 * subsystem in its reset state. Enums are stored as names and read back with Enum.TryParse, so an
 * unreadable name is skipped or given a fixed fallback instead of throwing. Some loaders read
 * certain fields only from saves at or above a given version number.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using FendeZa.Core.ChaosInsurgency;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Research;
using FendeZa.Core.Simulation;
using FendeZa.Core.Build;
using FendeZa.Core.Warhead;
using System;

namespace FendeZa.Core.Save;

public static partial class SaveManager
{
    /// <summary>
    /// Rebuilds the launch authorization from its save record; with no record the state stays
    /// exactly as Reset left it.
    /// </summary>
    private static void LoadWarheadLaunchAuth(GameWorld world, WarheadLaunchAuthSave? save)
    {
        // Reset runs before the null check so stale authorization from a previous world never
        // survives a load.
        world.WarheadLaunchAuth.Reset();
        if (save == null)
        {
            return;
        }

        // A pending kind that fails to parse, including a null string, leaves the value Reset
        // assigned.
        if (Enum.TryParse<WarheadLaunchPendingKind>(save.PendingKind, out var pk))
        {
            world.WarheadLaunchAuth.PendingKind = pk;
        }

        if (Enum.TryParse<FendeZa.Core.Warhead.WarheadType>(save.PendingWarheadType, out var pt))
        {
            world.WarheadLaunchAuth.PendingWarheadType = pt;
        }

        // The remaining fields are copied as stored, so confirmations, O5 codes and their expiry
        // minute come back unchanged.
        world.WarheadLaunchAuth.PendingCommandId = save.PendingCommandId;
        world.WarheadLaunchAuth.TargetSectorKey = save.TargetSectorKey;
        world.WarheadLaunchAuth.TargetScpId = save.TargetScpId;
        world.WarheadLaunchAuth.DirectorConfirmed = save.DirectorConfirmed;
        world.WarheadLaunchAuth.CassieCoSigned = save.CassieCoSigned;
        world.WarheadLaunchAuth.O5CodeAlpha = save.O5CodeAlpha;
        world.WarheadLaunchAuth.O5CodeBravo = save.O5CodeBravo;
        world.WarheadLaunchAuth.CodesExpiresAtMinute = save.CodesExpiresAtMinute;
        // Auth mode is applied last and, like the other enums, only when its name parses.
        if (Enum.TryParse<FendeZa.Core.Simulation.WarheadAuthMode>(save.AuthMode, out var am))
        {
            world.WarheadLaunchAuth.AuthMode = am;
        }
    }
    /// <summary>
    /// Captures the five seal fields into a new record; LoadChemicalSeal writes the same five back,
    /// so the two must change together.
    /// </summary>
    private static ChemicalSealSave SerializeChemicalSeal(GameWorld world)
    {
        var s = world.ChemicalSeal;
        return new ChemicalSealSave
        {
            Active = s.Active,
            CountdownEndMinute = s.CountdownEndMinute,
            ManualCooldownUntil = s.ManualCooldownUntil,
            LastSurvivalRate = s.LastSurvivalRate,
            EvacuationActive = s.EvacuationActive,
        };
    }

    /// <summary>
    /// Mirror of SerializeChemicalSeal: reset first, then copy each saved field if a record exists.
    /// </summary>
    private static void LoadChemicalSeal(GameWorld world, ChemicalSealSave? save)
    {
        world.ChemicalSeal.Reset();
        if (save == null)
        {
            return;
        }

        world.ChemicalSeal.Active = save.Active;
        world.ChemicalSeal.CountdownEndMinute = save.CountdownEndMinute;
        world.ChemicalSeal.ManualCooldownUntil = save.ManualCooldownUntil;
        world.ChemicalSeal.LastSurvivalRate = save.LastSurvivalRate;
        world.ChemicalSeal.EvacuationActive = save.EvacuationActive;
    }

    /// <summary>
    /// ToList and the new dictionary give the save record its own collections, so later changes to
    /// the live recon state do not alter a record already built; keys are compared ordinally.
    /// </summary>
    private static RadiationReconSave SerializeRadiationRecon(GameWorld world)
    {
        var r = world.RadiationRecon;
        return new RadiationReconSave
        {
            PendingSectorKeys = r.PendingSectorKeys.ToList(),
            SectorRetryCount = new Dictionary<string, int>(r.SectorRetryCount, StringComparer.Ordinal),
            ActiveSquadId = r.ActiveSquadId,
            ActiveSectorKey = r.ActiveSectorKey,
            CompleteAtMinute = r.CompleteAtMinute,
            IntroMailSent = r.IntroMailSent,
        };
    }

    /// <summary>
    /// Restores the recon queue in saved order and merges retry counts into the reset dictionary.
    /// </summary>
    private static void LoadRadiationRecon(GameWorld world, RadiationReconSave? save)
    {
        world.RadiationRecon.Reset();
        if (save == null)
        {
            return;
        }

        // AddRange appends to the list as it stands after Reset, keeping the saved sector order.
        world.RadiationRecon.PendingSectorKeys.AddRange(save.PendingSectorKeys);
        foreach (var kv in save.SectorRetryCount)
        {
            // Indexer assignment means a key repeated in the saved data keeps its last value
            // instead of throwing.
            world.RadiationRecon.SectorRetryCount[kv.Key] = kv.Value;
        }

        world.RadiationRecon.ActiveSquadId = save.ActiveSquadId;
        world.RadiationRecon.ActiveSectorKey = save.ActiveSectorKey;
        world.RadiationRecon.CompleteAtMinute = save.CompleteAtMinute;
        world.RadiationRecon.IntroMailSent = save.IntroMailSent;
    }
    /// <summary>
    /// Restores the warhead protocol; saveVersion defaults to 82 so callers that omit it get full
    /// reading, including target sector keys.
    /// </summary>
    private static void LoadWarheadProtocol(GameWorld world, WarheadProtocolSave? save, int saveVersion = 82)
    {
        // Reset clears previous protocol state before anything is added to LaunchOrder or
        // ActiveWarheads below.
        world.WarheadProtocol.Reset();
        if (save == null)
        {
            return;
        }

        world.WarheadProtocol.Active = save.Active;
        if (Enum.TryParse<WarheadProtocolMode>(save.Mode, out var mode))
        {
            world.WarheadProtocol.Mode = mode;
        }

        if (Enum.TryParse<WarheadProtocolTrigger>(save.Trigger, out var trigger))
        {
            world.WarheadProtocol.Trigger = trigger;
        }

        world.WarheadProtocol.ManualCooldownUntil = save.ManualCooldownUntil;
        world.WarheadProtocol.EvacuationActive = save.EvacuationActive;
        world.WarheadProtocol.FailedSingleAttempts = save.FailedSingleAttempts;
        world.WarheadProtocol.LastTriggerReason = save.LastTriggerReason;
        world.WarheadProtocol.BannerIntroStartedAtMinute = save.BannerIntroStartedAtMinute;
        world.WarheadProtocol.LastSurvivalRate = save.LastSurvivalRate;
        // Launch order entries whose warhead type name does not parse are dropped, so the order
        // may come back shorter than saved.
        foreach (var s in save.LaunchOrder)
        {
            if (Enum.TryParse<WarheadType>(s, out var wt))
            {
                world.WarheadProtocol.LaunchOrder.Add(wt);
            }
        }

        foreach (var aw in save.ActiveWarheads)
        {
            // An active warhead with an unknown type is skipped entirely rather than restored with
            // a default type.
            if (!Enum.TryParse<WarheadType>(aw.Type, out var t))
            {
                continue;
            }

            world.WarheadProtocol.ActiveWarheads.Add(new ActiveWarheadEntry
            {
                Type = t,
                SiloRoomId = aw.SiloRoomId,
                CountdownEndMinute = aw.CountdownEndMinute,
                TargetScpId = aw.TargetScpId,
                TargetSectorKey = saveVersion >= 82 ? aw.TargetSectorKey : null,
                Detonated = aw.Detonated,
            });
        }

        // Evacuated staff are handed to EvacuationSystem after the rest of the protocol is in
        // place.
        EvacuationSystem.RestoreFromSave(world, save.EvacuatedStaffIds);
    }

    /// <summary>
    /// Reads the older facility protocol record into WarheadProtocol; only the manual cooldown and
    /// evacuated staff are carried over.
    /// </summary>
    private static void LoadFacilityProtocolLegacy(GameWorld world, FacilityProtocolSave? save, int version)
    {
        world.WarheadProtocol.Reset();
        if (save == null)
        {
            return;
        }

        // An active protocol from a save below version 20 is not restored at all; the player gets
        // a mail and the protocol stays reset.
        if (save.Active && version < 20)
        {
            world.Mails.Add(new MailMessage
            {
                Id = $"mail.warhead.migrate.{world.GameMinute}",
                Sender = "O5 议会",
                Subject = "核弹协议状态重置",
                Body = "读档检测到旧版设施毁灭协议状态，已按新版核弹体系重置。请重新评估站点态势。",
                GameMinute = world.GameMinute,
            });
            // Returning here also skips the cooldown and evacuee restore below.
            return;
        }

        // For inactive protocols, or versions 20 and up, just these two pieces of state are
        // restored; trigger and countdown in the record are not read.
        world.WarheadProtocol.ManualCooldownUntil = save.ManualCooldownUntil;
        EvacuationSystem.RestoreFromSave(world, save.EvacuatedStaffIds);
    }

    /// <summary>
    /// Writes WarheadProtocol in the older facility record shape, using TriggerLegacy for the
    /// trigger name.
    /// </summary>
    private static FacilityProtocolSave SerializeFacilityProtocol(GameWorld world)
    {
        var p = world.WarheadProtocol;
        return new FacilityProtocolSave
        {
            Active = p.Active,
            Trigger = p.TriggerLegacy.ToString(),
            CountdownEndMinute = p.CountdownEndMinute,
            ManualCooldownUntil = p.ManualCooldownUntil,
            EvacuationActive = p.EvacuationActive,
            EvacuatedStaffIds = p.EvacuatedStaffIds.ToList(),
        };
    }

    /// <summary>
    /// Produces a sparse list of zone cells across every floor; Unassigned cells are left out, so
    /// an empty map saves as an empty list.
    /// </summary>
    private static List<ZoneCellSave> SerializeZoneCells(GameWorld world)
    {
        var cells = new List<ZoneCellSave>();
        foreach (var floor in SiteFloorHelper.All())
        {
            var zoneMap = world.Site.GetZoneMap(floor);
            for (var y = 0; y < zoneMap.Height; y++)
            {
                for (var x = 0; x < zoneMap.Width; x++)
                {
                    var zone = zoneMap.GetZone(x, y);
                    // Skipping Unassigned keeps the list small; LoadZoneCells relies on Clear to
                    // restore those cells.
                    if (zone == SiteZone.Unassigned)
                    {
                        continue;
                    }

                    // Floor is stored as its integer value and zone as its enum name.
                    cells.Add(new ZoneCellSave { X = x, Y = y, Floor = (int)floor, Zone = zone.ToString() });
                }
            }
        }

        return cells;
    }

    /// <summary>
    /// Clears every floor's zone map, then repaints only the saved cells.
    /// </summary>
    private static void LoadZoneCells(GameWorld world, List<ZoneCellSave>? cells)
    {
        foreach (var floor in SiteFloorHelper.All())
        {
            // Clearing happens before the null check, so a null list yields fully cleared maps.
            world.Site.GetZoneMap(floor).Clear();
        }

        if (cells == null)
        {
            return;
        }

        foreach (var cell in cells)
        {
            // Cells with an unknown zone name, or explicitly Unassigned, are ignored.
            if (!Enum.TryParse<SiteZone>(cell.Zone, out var zone) || zone == SiteZone.Unassigned)
            {
                continue;
            }

            // The stored floor number is passed through SiteFloorHelper.Clamp before use instead
            // of being cast directly.
            var floor = SiteFloorHelper.Clamp(cell.Floor);
            world.Site.GetZoneMap(floor).SetZone(cell.X, cell.Y, zone);
        }
    }

    /// <summary>
    /// Removes solar and wind rooms from a loaded site, refunds them to Balance and drops the
    /// renewable tech unlock.
    /// </summary>
    private static void MigrateDeprecatedStructures(GameWorld world)
    {
        // Definition ids are matched exactly, with ordinal comparison.
        var removedIds = new HashSet<string>(StringComparer.Ordinal)
        {
            "room.power.solar",
            "room.power.wind",
        };
        var removedCount = 0;
        decimal refund = 0;
        // ToList takes a snapshot so that removing structures from the map inside the loop does
        // not change the sequence being enumerated.
        foreach (var entry in world.Site.AllStructures().ToList())
        {
            var s = entry.Structure;
            if (!removedIds.Contains(s.DefinitionId))
            {
                continue;
            }

            // Only the first item of the refund tuple is used; the rate is discarded.
            // For example, two removed rooms refunded at 1,500 and 2,000 give a Balance gain of
            // 3,500 and one event that reads "2 处".
            var (refundAmount, _) = DemolitionRefundSystem.CalculateRefund(s, world.RoomRegistry);
            // Each structure is removed from the map of the floor it was found on.
            var map = world.Site.GetMap(entry.Floor);
            map.Remove(s.InstanceId);
            refund += refundAmount;
            removedCount++;
        }

        // The balance change and the info event happen only when at least one room was removed.
        if (removedCount > 0)
        {
            world.Balance += refund;
            world.AddEvent("设施调整", $"已移除 {removedCount} 处已停用的可再生能源设施，回收 ¥{refund:N0}。", GameEventSeverity.Info);
        }

        // The tech is removed on every call, even when no matching rooms existed.
        world.UnlockedTechs.Remove("tech.power.renewable");
    }
    /// <summary>
    /// Copies all twelve settlement fields one to one into the save record.
    /// </summary>
    private static MonthlySettlementRecordSave SerializeSettlementRecord(MonthlySettlementRecord record)
    {
        return new MonthlySettlementRecordSave
        {
            GameDay = record.GameDay,
            WeeklyIncomeTotal = record.WeeklyIncomeTotal,
            MonthlyGrant = record.MonthlyGrant,
            SupplyBonus = record.SupplyBonus,
            IncomePenalty = record.IncomePenalty,
            Maintenance = record.Maintenance,
            Salary = record.Salary,
            Power = record.Power,
            RiskSurcharge = record.RiskSurcharge,
            InsurancePremium = record.InsurancePremium,
            TotalExpenses = record.TotalExpenses,
            NetGain = record.NetGain,
        };
    }

    /// <summary>
    /// Arguments are positional, so their order must match the MonthlySettlementRecord constructor
    /// exactly.
    /// </summary>
    private static MonthlySettlementRecord DeserializeSettlementRecord(MonthlySettlementRecordSave save)
    {
        return new MonthlySettlementRecord(
            save.GameDay,
            save.WeeklyIncomeTotal,
            save.MonthlyGrant,
            save.SupplyBonus,
            save.IncomePenalty,
            save.Maintenance,
            save.Salary,
            save.Power,
            save.RiskSurcharge,
            save.InsurancePremium,
            save.TotalExpenses,
            save.NetGain);
    }
    /// <summary>
    /// Saves a rule with both of its conditions; either condition may be null.
    /// </summary>
    private static AlertRuleSave SerializeAlertRule(AlertRuleDefinition rule)
    {
        return new AlertRuleSave
        {
            Id = rule.Id,
            Name = rule.Name,
            Enabled = rule.Enabled,
            CooldownMinutes = rule.CooldownMinutes,
            LastTriggeredMinute = rule.LastTriggeredMinute,
            Primary = SerializeAlertCondition(rule.Conditions.Primary),
            Secondary = SerializeAlertCondition(rule.Conditions.Secondary),
        };
    }

    /// <summary>
    /// A null condition stays null; otherwise metric and comparison are stored by enum name.
    /// </summary>
    private static AlertConditionSave? SerializeAlertCondition(AlertCondition? condition)
    {
        return condition == null
            ? null
            : new AlertConditionSave
            {
                Metric = condition.Metric.ToString(),
                Compare = condition.Compare.ToString(),
                Threshold = condition.Threshold,
            };
    }

    /// <summary>
    /// Rebuilds a rule; a saved Guid.Empty id is replaced with a fresh Guid so every loaded rule
    /// has a non-empty id.
    /// </summary>
    private static AlertRuleDefinition DeserializeAlertRule(AlertRuleSave save)
    {
        return new AlertRuleDefinition
        {
            Id = save.Id == Guid.Empty ? Guid.NewGuid() : save.Id,
            Name = save.Name,
            Enabled = save.Enabled,
            CooldownMinutes = save.CooldownMinutes,
            LastTriggeredMinute = save.LastTriggeredMinute,
            Conditions =
            {
                Primary = DeserializeAlertCondition(save.Primary),
                Secondary = DeserializeAlertCondition(save.Secondary),
            },
        };
    }

    /// <summary>
    /// Returns null for a missing record or when either enum name fails to parse.
    /// </summary>
    private static AlertCondition? DeserializeAlertCondition(AlertConditionSave? save)
    {
        if (save == null)
        {
            return null;
        }

        // Both names must parse; a valid metric with an unknown comparison still drops the whole
        // condition.
        if (!Enum.TryParse<AlertMetric>(save.Metric, out var metric) ||
            !Enum.TryParse<AlertCompare>(save.Compare, out var compare))
        {
            return null;
        }

        // The threshold is passed through unchecked.
        return new AlertCondition(metric, compare, save.Threshold);
    }

    /// <summary>
    /// Stores enum fields as names; an unset SelectedStatement is stored as null through the
    /// null-conditional ToString.
    /// </summary>
    private static EthicsCaseSave SerializeEthicsCase(EthicsCase ethicsCase)
    {
        return new EthicsCaseSave
        {
            Id = ethicsCase.Id,
            Type = ethicsCase.Type.ToString(),
            Title = ethicsCase.Title,
            Description = ethicsCase.Description,
            DeadlineMinute = ethicsCase.DeadlineMinute,
            Severity = ethicsCase.Severity.ToString(),
            SourceEvent = ethicsCase.SourceEvent,
            RelatedScpId = ethicsCase.RelatedScpId,
            RelatedTechId = ethicsCase.RelatedTechId,
            RelatedPersonName = ethicsCase.RelatedPersonName,
            ContextValue = ethicsCase.ContextValue,
            RequiresHearing = ethicsCase.RequiresHearing,
            SelectedStatement = ethicsCase.SelectedStatement?.ToString(),
            IsResolved = ethicsCase.IsResolved,
            Resolution = ethicsCase.Resolution.ToString(),
            OpenedAtMinute = ethicsCase.OpenedAtMinute,
        };
    }

    /// <summary>
    /// Inverse of SerializeEthicsCase, field for field.
    /// </summary>
    private static EthicsCase DeserializeEthicsCase(EthicsCaseSave save)
    {
        // Unknown case type, severity and resolution names fall back to DClassActivation,
        // Warning and None. An unknown or null statement becomes null.
        return new EthicsCase
        {
            Id = save.Id,
            Type = Enum.TryParse<EthicsCaseType>(save.Type, out var type) ? type : EthicsCaseType.DClassActivation,
            Title = save.Title,
            Description = save.Description,
            DeadlineMinute = save.DeadlineMinute,
            Severity = Enum.TryParse<GameEventSeverity>(save.Severity, out var sev) ? sev : GameEventSeverity.Warning,
            SourceEvent = save.SourceEvent,
            RelatedScpId = save.RelatedScpId,
            RelatedTechId = save.RelatedTechId,
            RelatedPersonName = save.RelatedPersonName,
            ContextValue = save.ContextValue,
            RequiresHearing = save.RequiresHearing,
            SelectedStatement = Enum.TryParse<EthicsHearingStatement>(save.SelectedStatement, out var stmt) ? stmt : null,
            IsResolved = save.IsResolved,
            Resolution = Enum.TryParse<EthicsResolution>(save.Resolution, out var res) ? res : EthicsResolution.None,
            OpenedAtMinute = save.OpenedAtMinute,
        };
    }
    /// <summary>
    /// Rebuilds the power network from the flat fields of the whole save; each block of fields is
    /// read only when the save version is high enough to contain it.
    /// </summary>
    private static void LoadPowerNetworkState(GameWorld world, GameSave save)
    {
        var state = world.PowerNetwork;
        // Reset runs first so fields a save is too old to hold stay at their reset values.
        state.Reset();

        // Shed order, diesel, nuclear maintenance, Keter UPS and black start come from version 31
        // on.
        if (save.Version >= 31)
        {
            foreach (var key in save.PowerShedOrder)
            {
                // Keys PowerShedCategoryHelper cannot parse are skipped.
                if (PowerShedCategoryHelper.TryParse(key, out var category))
                {
                    state.ShedOrder.Add(category);
                }
            }

            // Called after the parsed categories are added, so it works on the restored order.
            state.EnsureDefaultShedOrder();
            state.DieselFuelReserve = save.DieselFuelReserve;
            state.ForceHczShedding = save.ForceHczShedding;
            foreach (var n in save.NuclearMaintenance)
            {
                // Keyed by room id; a room id repeated in the save keeps its last entry.
                state.Nuclear[n.RoomId] = new NuclearMaintenanceState
                {
                    NextDueMinute = n.NextDueMinute,
                    ScheduledStartMinute = n.ScheduledStartMinute,
                    InMaintenanceUntilMinute = n.InMaintenanceUntilMinute,
                    ForcedShutdownUntilMinute = n.ForcedShutdownUntilMinute,
                    Warning14Sent = n.Warning14Sent,
                    Warning7Sent = n.Warning7Sent,
                    Warning3Sent = n.Warning3Sent,
                };
            }

            foreach (var k in save.KeterUps)
            {
                state.KeterUpsMinutes[k.RoomId] = k.Minutes;
            }

            if (Enum.TryParse<BlackStartPhase>(save.BlackStartPhase, out var black))
            {
                state.BlackStart = black;
            }

            state.BlackStartPenaltyUntil = save.BlackStartPenaltyUntil;
            state.BlackoutSinceMinute = save.BlackoutSinceMinute;
        }

        // Geothermal, relay, floor bus, consumption history and anomaly tracking come from version
        // 32 on.
        if (save.Version >= 32)
        {
            foreach (var g in save.GeothermalEfficiency)
            {
                state.GeothermalEfficiency[g.RoomId] = g.Efficiency;
            }

            foreach (var d in save.RelayDisabled)
            {
                state.RelayDisabledUntil[d.RoomId] = d.DisabledUntilMinute;
            }

            foreach (var e in save.FloorBusSource)
            {
                if (Enum.TryParse<FloorBusSource>(e.Source, out var fbs))
                {
                    // The stored floor integer is cast straight to SiteFloor here, unlike the
                    // clamped read in LoadZoneCells.
                    state.FloorBusSource[(SiteFloor)e.Floor] = fbs;
                }
            }

            // Samples are appended in saved order.
            foreach (var sample in save.PowerConsumptionHistory)
            {
                state.ConsumptionHistory.Add(new PowerConsumptionSample
                {
                    GameMinute = sample.GameMinute,
                    Actual = sample.Actual,
                    Expected = sample.Expected,
                });
            }

            state.PeakLoadLastWarningDay = save.PeakLoadLastWarningDay;
            state.ProjectedPowerGap = save.ProjectedPowerGap;
            state.AnomalyStreakStartMinute = save.AnomalyStreakStartMinute;
            state.LastAnomalyAlertMinute = save.LastAnomalyAlertMinute;
        }

        // Powerline segment state comes from version 33 on, keyed by structure id.
        if (save.Version >= 33)
        {
            foreach (var segment in save.PowerlineSegments)
            {
                state.PowerlineSegments[segment.StructureId] = new PowerlineSegmentState
                {
                    BuiltAtMinute = segment.BuiltAtMinute,
                    IsShorted = segment.IsShorted,
                    RepairQueued = segment.RepairQueued,
                    WorkRequiredMinutes = segment.WorkRequiredMinutes,
                    WorkDoneMinutes = segment.WorkDoneMinutes,
                };
            }
        }

        // Capacity is recalculated before the reserve check so InitializeDieselReserve sees the
        // current capacity.
        state.RecalculateDieselCapacity(world);
        // The reserve is initialized when the save predates diesel data or holds none; e.g.
        // version 30, or version 35 with reserve 0, both trigger it.
        if (save.Version < 31 || state.DieselFuelReserve <= 0f)
        {
            state.InitializeDieselReserve(world);
        }

        // Any nuclear room without maintenance state, such as one from a pre-31 save, is
        // registered so it gets a schedule.
        foreach (var room in world.GetAllRooms())
        {
            if (room.DefinitionId == "room.power.nuclear" && !state.Nuclear.ContainsKey(room.InstanceId))
            {
                NuclearMaintenanceSystem.RegisterNewNuclear(world, room.InstanceId);
            }
        }

        // These registrations run after all saved state is in place, so they see the restored
        // dictionaries.
        GeothermalMaintenanceSystem.EnsureRegistered(world);
        PowerlineAgingSystem.EnsureRegistered(world);
        AssetDepreciationSystem.EnsureRegistered(world);
    }
    /// <summary>
    /// Puts back loose SCPs whose definition is not of the Entity kind and marks their containment
    /// room as breached.
    /// </summary>
    private static void MigrateLegacyObjectLooseEntities(GameWorld world)
    {
        // ToList snapshots the loose set before IsLoose is changed inside the loop.
        foreach (var entity in world.ScpEntities.Where(e => e.IsLoose).ToList())
        {
            var def = world.ScpRegistry.Get(entity.ScpDefinitionId);
            // Unknown definitions and Entity-kind SCPs are left loose and untouched.
            if (def == null || def.EntityKind == ScpEntityKind.Entity)
            {
                continue;
            }

            // 旧存档把物件/实体当人型特工跑；一律视为尚未放出
            entity.IsLoose = false;
            // Escalation, hunt target and trail are zeroed together with IsLoose.
            entity.EscalationStage = 0;
            entity.LooseSinceMinute = 0;
            entity.HuntTargetPersonId = null;
            entity.TrailCount = 0;

            // The room is looked up first by the entity's containment room id, then by the first
            // room assigned to this SCP definition.
            var room = entity.ContainmentRoomId is { } rid ? world.FindStructure(rid) : null;
            room ??= world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == entity.ScpDefinitionId);
            if (room != null)
            {
                room.ContainmentStatus = ContainmentStatus.Breach;
                // An existing assignment is kept; the SCP is assigned only to a room that had
                // none.
                room.AssignedScpId ??= entity.ScpDefinitionId;
                if (room.ObjectFailureKind == ObjectFailureKind.None)
                {
                    // A failure kind already set is kept; only None becomes Malfunction.
                    room.ObjectFailureKind = ObjectFailureKind.Malfunction;
                }
            }
        }
    }
    /// <summary>
    /// Flattens Chaos Insurgency state into a save record; enums are stored by name, raid phase as
    /// its integer value.
    /// </summary>
    private static CiInsurgencySave SerializeCiInsurgency(GameWorld world)
    {
        var ci = world.CiInsurgency;
        return new CiInsurgencySave
        {
            LastReviewStartedMinute = ci.LastReviewStartedMinute,
            ActiveReview = ci.ActiveReview.ToString(),
            LastCompletedReviewDepth = ci.LastCompletedReviewDepth.ToString(),
            ReviewCompleteMinute = ci.ReviewCompleteMinute,
            ReviewLockedPersonId = ci.ReviewLockedPersonId,
            PendingAccusationPersonId = ci.PendingAccusationPersonId,
            RaidWeightMultiplier = ci.RaidWeightMultiplier,
            SuccessfulThefts = ci.SuccessfulThefts,
            SoftLoseVariantTriggered = ci.SoftLoseVariantTriggered,
            LastRetroactivePlantDay = ci.LastRetroactivePlantDay,
            LastRaidEndMinute = ci.LastRaidEndMinute,
            PressurePeak = ci.PressurePeak,
            LastPoisonDay = ci.LastPoisonDay,
            LastPropagandaDay = ci.LastPropagandaDay,
            LastDefectionDay = ci.LastDefectionDay,
            NextPropagandaDueDay = ci.NextPropagandaDueDay,
            PendingDoubleAgentInquiryPersonId = ci.PendingDoubleAgentInquiryPersonId,
            DoubleAgentRevealMinute = ci.DoubleAgentRevealMinute,
            PendingDoubleAgentPersonName = ci.PendingDoubleAgentPersonName,
            DecoySleeperPending = ci.DecoySleeperPending,
            DecoySleeperRevealMinute = ci.DecoySleeperRevealMinute,
            ActiveRaid = ci.ActiveRaid == null
                ? null
                : new CiArmedRaidSave
                {
                    Phase = (int)ci.ActiveRaid.Phase,
                    RaidHp = ci.ActiveRaid.RaidHp,
                    StartedMinute = ci.ActiveRaid.StartedMinute,
                    PhaseStartedMinute = ci.ActiveRaid.PhaseStartedMinute,
                    GateASealed = ci.ActiveRaid.GateASealed,
                    EmpTriggered = ci.ActiveRaid.EmpTriggered,
                    LowHpAlertSent = ci.ActiveRaid.LowHpAlertSent,
                    CiPerimeterHp = ci.ActiveRaid.CiPerimeterHp,
                },
            ActiveBomb = ci.ActiveBomb == null
                ? null
                : new CiBombThreatSave
                {
                    TargetRoomId = ci.ActiveBomb.TargetRoomId,
                    DeadlineMinute = ci.ActiveBomb.DeadlineMinute,
                    DefuseProgress = ci.ActiveBomb.DefuseProgress,
                    AssignedEngineerId = ci.ActiveBomb.AssignedEngineerId,
                    AssignedGuardIds = ci.ActiveBomb.AssignedGuardIds.ToList(),
                    StartedMinute = ci.ActiveBomb.StartedMinute,
                },
            ActiveTheft = ci.ActiveTheft == null
                ? null
                : new CiTheftObjectiveSave
                {
                    TargetScpId = ci.ActiveTheft.TargetScpId,
                    TargetRoomId = ci.ActiveTheft.TargetRoomId,
                    WindowEndMinute = ci.ActiveTheft.WindowEndMinute,
                    StartedMinute = ci.ActiveTheft.StartedMinute,
                    Resolved = ci.ActiveTheft.Resolved,
                },
            ActivePoison = ci.ActivePoison == null
                ? null
                : new CiSupplyPoisonSave
                {
                    Category = ci.ActivePoison.Category.ToString(),
                    Detected = ci.ActivePoison.Detected,
                    Investigating = ci.ActivePoison.Investigating,
                    InvestigationProgress = ci.ActivePoison.InvestigationProgress,
                    StartedMinute = ci.ActivePoison.StartedMinute,
                    ResolveDeadlineMinute = ci.ActivePoison.ResolveDeadlineMinute,
                    InjuryCount = ci.ActivePoison.InjuryCount,
                },
        };
    }
}
