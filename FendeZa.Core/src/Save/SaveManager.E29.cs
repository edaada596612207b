/*
 * Moves one group of SCP state between a live GameWorld and its save records, in both directions.
 * ExportWaveE29 and ExportWaveE29C build snapshots: lists are copied into new lists with ToList or
 * Select, dictionaries are flattened into records that carry their key, and FeedingMode is stored
 * as a string. LoadWaveE29 reverses the E29 snapshot. Trackers that expose Reset are reset and
 * then filled, dictionaries are cleared and rebuilt by key, and six nested sections are applied
 * only when present. When one of those sections is missing, that part of the world stays as it
 * was.
 */
using System.Linq;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Save;

public static partial class SaveManager
{
    /// <summary>
    /// Every collection in the snapshot is a new list: MemberInstanceIds through ToList, and the
    /// conversions and corridor cells through Select. Later adds or removals in the world's
    /// collections therefore do not change a snapshot already taken. Each scent, flesh and
    /// sleep-deprivation cell keeps its dictionary key, and SCP-053 disabled rooms become pairs of
    /// room id and until-minute. List order follows the dictionaries' enumeration order. SCP-610 is
    /// reduced to its streak and last active day.
    /// </summary>
    private static ScpWaveE29Save ExportWaveE29(GameWorld world) => new()
    {
        Scp939Pack = new Scp939PackSave
        {
            PackId = world.Scp939Pack.PackId,
            MemberInstanceIds = world.Scp939Pack.MemberInstanceIds.ToList(),
            SilentHuntCooldownUntilMinute = world.Scp939Pack.SilentHuntCooldownUntilMinute,
            PackEncirclementAlertSent = world.Scp939Pack.PackEncirclementAlertSent,
            ScentTrackingAlertSent = world.Scp939Pack.ScentTrackingAlertSent,
        },
        Scp049Horde = new Scp049HordeSave
        {
            OriginSectorKey = world.Scp049Horde.OriginSectorKey,
            OriginRoomId = world.Scp049Horde.OriginRoomId,
            ActiveMinionCount = world.Scp049Horde.ActiveMinionCount,
            HordeAlertSent = world.Scp049Horde.HordeAlertSent,
            SectorSaturatedAlertSent = world.Scp049Horde.SectorSaturatedAlertSent,
            PendingConversions = world.Scp049Horde.PendingConversions.Select(p => new Scp049ConversionPendingSave
            {
                PersonId = p.PersonId,
                ConvertAfterMinute = p.ConvertAfterMinute,
            }).ToList(),
        },
        Scp610Flesh = new Scp610FleshSummarySave
        {
            PurifiedStreakDays = world.Scp610Flesh.PurifiedStreakDays,
            LastActiveCellDay = world.Scp610Flesh.LastActiveCellDay,
        },
        ScentCorridorCells = world.ScentCorridorCells.Select(kv => new ScentCellSave
        {
            Key = kv.Key,
            Intensity = kv.Value.Intensity,
            PackId = kv.Value.PackId,
            LastUpdatedDay = kv.Value.LastUpdatedDay,
        }).ToList(),
        FleshCorridorCells = world.FleshCorridorCells.Select(kv => new FleshCellSave
        {
            Key = kv.Key,
            Progress = kv.Value.Progress,
            SourceRoomId = kv.Value.SourceRoomId,
            WorkRequiredMinutes = kv.Value.WorkRequiredMinutes,
            WorkDoneMinutes = kv.Value.WorkDoneMinutes,
            SuppressQueued = kv.Value.SuppressQueued,
        }).ToList(),
        Scp053 = new Scp053Save
        {
            AdultExposureMinutes = world.Scp053.AdultExposureMinutes,
            EquipmentFailureCooldownUntilMinute = world.Scp053.EquipmentFailureCooldownUntilMinute,
            LastHostilityMinute = world.Scp053.LastHostilityMinute,
            VisitorMinutesToday = world.Scp053.VisitorMinutesToday,
            LastVisitorDay = world.Scp053.LastVisitorDay,
            DisabledRooms = world.Scp053.DisabledRooms.Select(kv => new DisabledRoomSave
            {
                RoomId = kv.Key, UntilMinute = kv.Value,
            }).ToList(),
        },
        Scp054 = new Scp054Save
        {
            HydrologyStress = world.Scp054.HydrologyStress,
            LastFountainCheckDay = world.Scp054.LastFountainCheckDay,
            PlantDownDays = world.Scp054.PlantDownDays,
            UnpoweredSinceMinute = world.Scp054.UnpoweredSinceMinute,
            EscapeWarningSent = world.Scp054.EscapeWarningSent,
        },
        Scp3002 = new Scp3002Save
        {
            Bound = world.Scp3002.Bound,
            HolderId = world.Scp3002.HolderId,
            HolderName = world.Scp3002.HolderName,
            BoundSinceMinute = world.Scp3002.BoundSinceMinute,
            LeftRoomSinceMinute = world.Scp3002.LeftRoomSinceMinute,
            InterviewClarity = world.Scp3002.InterviewClarity,
            LastInterviewDay = world.Scp3002.LastInterviewDay,
            InterviewProtocolUnlocked = world.Scp3002.InterviewProtocolUnlocked,
        },
        Scp1425 = new Scp1425Save
        {
            CirculationIndex = world.Scp1425.CirculationIndex,
            LastProgressDay = world.Scp1425.LastProgressDay,
            CmaMediaWatchUnlocked = world.Scp1425.CmaMediaWatchUnlocked,
            OphiuchusTriggered = world.Scp1425.OphiuchusTriggered,
            OphiuchusMailStage = world.Scp1425.OphiuchusMailStage,
        },
        Scp966Sleep = new Scp966SleepSave
        {
            LastSleepCheckDay = world.Scp966Sleep.LastSleepCheckDay,
            LastDeprivationAlertMinute = world.Scp966Sleep.LastDeprivationAlertMinute,
            LastInfraredFailAlertMinute = world.Scp966Sleep.LastInfraredFailAlertMinute,
            RadarRevealActive = world.Scp966Sleep.RadarRevealActive,
        },
        Scp3199Hatch = new Scp3199HatchSave
        {
            OriginSectorKey = world.Scp3199Hatch.OriginSectorKey,
            OriginRoomId = world.Scp3199Hatch.OriginRoomId,
            ActiveJuvenileCount = world.Scp3199Hatch.ActiveJuvenileCount,
            HatchAlertSent = world.Scp3199Hatch.HatchAlertSent,
        },
        SleepDeprivationCells = world.SleepDeprivationCells.Select(kv => new SleepDeprivationCellSave
        {
            Key = kv.Key,
            Intensity = kv.Value.Intensity,
            LastUpdatedDay = kv.Value.LastUpdatedDay,
        }).ToList(),
    };

    /// <summary>
    /// Scp939Pack, Scp049Horde, Scp610Flesh and all three cell lists are read without null checks,
    /// so they must be present. Only the six sections that follow them are optional.
    /// </summary>
    private static void LoadWaveE29(GameWorld world, ScpWaveE29Save e29)
    {
        // Reset runs before the copy. MemberInstanceIds is then appended to with AddRange and is
        // not cleared here, so any ids still in the list after Reset stay ahead of the saved ones.
        world.Scp939Pack.Reset();
        world.Scp939Pack.PackId = e29.Scp939Pack.PackId;
        world.Scp939Pack.MemberInstanceIds.AddRange(e29.Scp939Pack.MemberInstanceIds);
        world.Scp939Pack.SilentHuntCooldownUntilMinute = e29.Scp939Pack.SilentHuntCooldownUntilMinute;
        world.Scp939Pack.PackEncirclementAlertSent = e29.Scp939Pack.PackEncirclementAlertSent;
        world.Scp939Pack.ScentTrackingAlertSent = e29.Scp939Pack.ScentTrackingAlertSent;

        // Same pattern: the conversion loop below only adds after Reset and does no clear of its
        // own. Each saved record becomes a new Scp049ConversionPending with its person id and
        // convert-after minute.
        world.Scp049Horde.Reset();
        world.Scp049Horde.OriginSectorKey = e29.Scp049Horde.OriginSectorKey;
        world.Scp049Horde.OriginRoomId = e29.Scp049Horde.OriginRoomId;
        world.Scp049Horde.ActiveMinionCount = e29.Scp049Horde.ActiveMinionCount;
        world.Scp049Horde.HordeAlertSent = e29.Scp049Horde.HordeAlertSent;
        world.Scp049Horde.SectorSaturatedAlertSent = e29.Scp049Horde.SectorSaturatedAlertSent;
        foreach (var p in e29.Scp049Horde.PendingConversions)
            world.Scp049Horde.PendingConversions.Add(new Scp049ConversionPending
            {
                PersonId = p.PersonId,
                ConvertAfterMinute = p.ConvertAfterMinute,
            });

        // SCP-610 has no Reset or null guard here; both day values are overwritten from the save.
        world.Scp610Flesh.PurifiedStreakDays = e29.Scp610Flesh.PurifiedStreakDays;
        world.Scp610Flesh.LastActiveCellDay = e29.Scp610Flesh.LastActiveCellDay;

        // The scent map is emptied and refilled by key. If a save held the same key twice, the
        // indexer overwrites and the later record wins.
        world.ScentCorridorCells.Clear();
        foreach (var c in e29.ScentCorridorCells)
            world.ScentCorridorCells[c.Key] = new ScentCellState
            {
                Intensity = c.Intensity,
                PackId = c.PackId,
                LastUpdatedDay = c.LastUpdatedDay,
            };

        // Flesh cells follow the same clear-and-rebuild rule, so each cell's WorkDoneMinutes and
        // WorkRequiredMinutes resume from the saved values.
        world.FleshCorridorCells.Clear();
        foreach (var f in e29.FleshCorridorCells)
            world.FleshCorridorCells[f.Key] = new FleshCellState
            {
                Progress = f.Progress,
                SourceRoomId = f.SourceRoomId,
                WorkRequiredMinutes = f.WorkRequiredMinutes,
                WorkDoneMinutes = f.WorkDoneMinutes,
                SuppressQueued = f.SuppressQueued,
            };

        // When the save has no SCP-053 section, the world keeps its current values, the
        // disabled-room map included.
        if (e29.Scp053 is not null)
        {
            world.Scp053.AdultExposureMinutes = e29.Scp053.AdultExposureMinutes;
            world.Scp053.EquipmentFailureCooldownUntilMinute = e29.Scp053.EquipmentFailureCooldownUntilMinute;
            world.Scp053.LastHostilityMinute = e29.Scp053.LastHostilityMinute;
            world.Scp053.VisitorMinutesToday = e29.Scp053.VisitorMinutesToday;
            world.Scp053.LastVisitorDay = e29.Scp053.LastVisitorDay;
            // Cleared only inside the guard, then refilled as room id to until-minute. A room
            // listed twice keeps the later minute.
            world.Scp053.DisabledRooms.Clear();
            foreach (var d in e29.Scp053.DisabledRooms)
                world.Scp053.DisabledRooms[d.RoomId] = d.UntilMinute;
        }

        // Same optional-section rule for SCP-054 and the four sections after it: each one is
        // copied in full or not at all.
        if (e29.Scp054 is not null)
        {
            world.Scp054.HydrologyStress = e29.Scp054.HydrologyStress;
            world.Scp054.LastFountainCheckDay = e29.Scp054.LastFountainCheckDay;
            world.Scp054.PlantDownDays = e29.Scp054.PlantDownDays;
            world.Scp054.UnpoweredSinceMinute = e29.Scp054.UnpoweredSinceMinute;
            world.Scp054.EscapeWarningSent = e29.Scp054.EscapeWarningSent;
        }

        // When the section is present, the holder id, name, bound flag and minutes all come from
        // the save; none of them is kept from the world.
        if (e29.Scp3002 is not null)
        {
            world.Scp3002.Bound = e29.Scp3002.Bound;
            world.Scp3002.HolderId = e29.Scp3002.HolderId;
            world.Scp3002.HolderName = e29.Scp3002.HolderName;
            world.Scp3002.BoundSinceMinute = e29.Scp3002.BoundSinceMinute;
            world.Scp3002.LeftRoomSinceMinute = e29.Scp3002.LeftRoomSinceMinute;
            world.Scp3002.InterviewClarity = e29.Scp3002.InterviewClarity;
            world.Scp3002.LastInterviewDay = e29.Scp3002.LastInterviewDay;
            world.Scp3002.InterviewProtocolUnlocked = e29.Scp3002.InterviewProtocolUnlocked;
        }

        // OphiuchusMailStage and CirculationIndex are copied as stored, with no range check.
        if (e29.Scp1425 is not null)
        {
            world.Scp1425.CirculationIndex = e29.Scp1425.CirculationIndex;
            world.Scp1425.LastProgressDay = e29.Scp1425.LastProgressDay;
            world.Scp1425.CmaMediaWatchUnlocked = e29.Scp1425.CmaMediaWatchUnlocked;
            world.Scp1425.OphiuchusTriggered = e29.Scp1425.OphiuchusTriggered;
            world.Scp1425.OphiuchusMailStage = e29.Scp1425.OphiuchusMailStage;
        }

        // The alert minutes and the radar flag are restored as saved, with no recomputation from
        // the current world.
        if (e29.Scp966Sleep is not null)
        {
            world.Scp966Sleep.LastSleepCheckDay = e29.Scp966Sleep.LastSleepCheckDay;
            world.Scp966Sleep.LastDeprivationAlertMinute = e29.Scp966Sleep.LastDeprivationAlertMinute;
            world.Scp966Sleep.LastInfraredFailAlertMinute = e29.Scp966Sleep.LastInfraredFailAlertMinute;
            world.Scp966Sleep.RadarRevealActive = e29.Scp966Sleep.RadarRevealActive;
        }

        if (e29.Scp3199Hatch is not null)
        {
            world.Scp3199Hatch.OriginSectorKey = e29.Scp3199Hatch.OriginSectorKey;
            world.Scp3199Hatch.OriginRoomId = e29.Scp3199Hatch.OriginRoomId;
            world.Scp3199Hatch.ActiveJuvenileCount = e29.Scp3199Hatch.ActiveJuvenileCount;
            world.Scp3199Hatch.HatchAlertSent = e29.Scp3199Hatch.HatchAlertSent;
        }

        // Sleep-deprivation cells are cleared and rebuilt by key even when the saved list is
        // empty, which leaves the map empty.
        world.SleepDeprivationCells.Clear();
        foreach (var s in e29.SleepDeprivationCells)
            world.SleepDeprivationCells[s.Key] = new SleepDeprivationCellState
            {
                Intensity = s.Intensity,
                LastUpdatedDay = s.LastUpdatedDay,
            };
    }

    /// <summary>
    /// FeedingMode is written with ToString, which gives the member name, or the number for a value
    /// with no defined member. RecentEpithetHashes is copied into a new list with ToList, and every
    /// other field is copied as is.
    /// </summary>
    private static ScpWaveE29CSave ExportWaveE29C(GameWorld world) => new()
    {
        Scp001ExFactory = new Scp001ExFactorySave
        {
            MailStage = world.Scp001ExFactory.MailStage,
            LastMailDay = world.Scp001ExFactory.LastMailDay,
            ChoiceTaken = world.Scp001ExFactory.ChoiceTaken,
            FeedingMode = world.Scp001ExFactory.FeedingMode.ToString(),
            LastChoiceDay = world.Scp001ExFactory.LastChoiceDay,
            NextProposalDay = world.Scp001ExFactory.NextProposalDay,
            MonthlyEventCooldownDay = world.Scp001ExFactory.MonthlyEventCooldownDay,
            HiddenLiability = world.Scp001ExFactory.HiddenLiability,
            ChoiceMailSent = world.Scp001ExFactory.ChoiceMailSent,
            CrossNarrativeMailSent = world.Scp001ExFactory.CrossNarrativeMailSent,
        },
        Scp4000Naming = new Scp4000NamingSave
        {
            ViolationCount = world.Scp4000Naming.ViolationCount,
            LastViolationMinute = world.Scp4000Naming.LastViolationMinute,
            EpithetRotationIndex = world.Scp4000Naming.EpithetRotationIndex,
            NomenclaturePressure = world.Scp4000Naming.NomenclaturePressure,
            RecentEpithetHashes = world.Scp4000Naming.RecentEpithetHashes.ToList(),
            EshuProtocolCooldownUntil = world.Scp4000Naming.EshuProtocolCooldownUntil,
            EpithetRotatorUnlocked = world.Scp4000Naming.EpithetRotatorUnlocked,
            LastEpithetRecordDay = world.Scp4000Naming.LastEpithetRecordDay,
        },
    };
}
