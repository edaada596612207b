/*
 * Converts game state to and from save records for difficulty, the save-slot browser, the CASSIE
 * subsystems and the warhead protocol. Serialize methods copy live world objects into save
 * records, writing enums as their names and lists as copies. Load methods mostly reset the world
 * subsystem first, then copy values back only when the save version reaches a given threshold, so
 * older saves come out in the reset state. Enum strings are read with TryParse: entries whose key
 * enum fails are dropped, and an unknown wing falls back to CassieWing.All. Slot listing
 * deserializes each slot file into a summary and shows any unreadable file as an empty slot.
 */
using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Serialization;
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Cassie.Protocol;
using FendeZa.Core.Mtf;
using FendeZa.Core.Simulation;
using FendeZa.Core.Warhead;

namespace FendeZa.Core.Save;

public static partial class SaveManager
{
    /// <summary>
    /// Saves from version 99 on that carry a difficulty section get that profile back. Anything
    /// older, or a save with no difficulty section, gets the default profile and an unseeded
    /// Random.
    /// </summary>
    private static void RestoreDifficulty(GameWorld world, GameSave save)
    {
        if (save.Version >= 99 && save.Difficulty != null)
        {
            world.Difficulty = save.Difficulty.ToProfile();
            // A GameSeed of 0 means no fixed seed, so the RNG is seeded from
            // Environment.TickCount. With a nonzero seed such as 12345, a reloaded game replays
            // the same random sequence.
            world.Rng = new Random(world.Difficulty.GameSeed != 0 ? world.Difficulty.GameSeed : Environment.TickCount);
        }
        else
        {
            world.Difficulty = DifficultyProfile.CreateDefault();
            world.Rng = new Random();
        }

        // The breach counter exists only from version 99, so older saves start it at 0.
        world.DailyChallengeBreachCount = save.Version >= 99 ? save.DailyChallengeBreachCount : 0;
    }

    /// <summary>
    /// Fixed slots come first, in the order SavePaths.AllSlots returns them, and the rotated
    /// autosaves are appended after them. FindBestContinueSlot sorts this combined list, so rotated
    /// autosaves can win "continue".
    /// </summary>
    public static IReadOnlyList<SaveSlotInfo> ListSlots(string gameRoot)
    {
        var slots = SavePaths.AllSlots(gameRoot)
            .Select(slot => ReadSlotInfoFromPath(slot.Label, slot.Path))
            .ToList();
        foreach (var rotated in AutosaveRotator.ListRotatedSlots(gameRoot))
            slots.Add(rotated);
        return slots;
    }

    /// <summary>
    /// Same as ListSlots but without the rotated autosaves.
    /// </summary>
    public static IReadOnlyList<SaveSlotInfo> ListFixedSlots(string gameRoot) =>
        SavePaths.AllSlots(gameRoot)
            .Select(slot => ReadSlotInfoFromPath(slot.Label, slot.Path))
            .ToList();

    /// <summary>
    /// Builds the menu summary for one slot file. A missing file returns Exists = false without any
    /// read. Any exception during the read or the deserialization is swallowed and the slot is
    /// reported as empty, so a corrupt file looks the same as a missing one.
    /// </summary>
    public static SaveSlotInfo ReadSlotInfoFromPath(string label, string path)
    {
        if (!File.Exists(path))
            return new SaveSlotInfo { Label = label, Path = path, Exists = false };

        try
        {
            var json = SaveFileWriter.ReadGameSave(path);
            var save = JsonSerializer.Deserialize<GameSave>(json, SerializerOptions);
            // Deserialize returns null when the JSON is the literal null, and that case is also
            // treated as an empty slot.
            if (save == null)
                return EmptySlot(label, path);

            // When the save carries no timestamp (default DateTime), the file's last write time
            // stands in, so sorting by SavedAtUtc still has a usable value.
            var savedAt = save.SavedAtUtc == default ? File.GetLastWriteTimeUtc(path) : save.SavedAtUtc;

            // GameDay is 1-based and counts 1440 minutes per day. GameMinute 0 gives day 1, and
            // 2000 gives 2000/1440 = 1, so day 2. Mod count, player tags and difficulty fields are
            // read only from the versions that introduced them (91, 98, 99). A preset name that
            // fails to parse is shown as Standard.
            return new SaveSlotInfo
            {
                Label = label,
                Path = path,
                Exists = true,
                GameDay = (int)(save.GameMinute / 1440) + 1,
                Balance = save.Balance,
                SiteThreatLevel = save.SiteThreatLevel,
                SiteSubDesignation = save.NarrativeCampaign?.SiteSubDesignation,
                SavedAtUtc = savedAt,
                ModCount = save.Version >= 91 ? save.LoadedMods.Count : 0,
                SaveSlotId = save.SaveSlotId,
                PlayerTags = save.Version >= 98 ? save.PlayerTags : new List<string>(),
                DifficultyPresetLabel = save.Version >= 99 && save.Difficulty != null
                    ? DifficultyModifierSystem.GetPresetDisplayName(Enum.TryParse<DifficultyPreset>(save.Difficulty.Preset, out var slotPreset)
                        ? slotPreset
                        : DifficultyPreset.Standard)
                    : null,
                IronmanEnabled = save.Version >= 99 && save.Difficulty != null && save.Difficulty.IronmanEnabled
            };
        }
        catch
        {
            // Deliberately broad catch: any failure reading a slot must not break the whole slot
            // list.
            return EmptySlot(label, path);
        }
    }

    /// <summary>
    /// Private alias that forwards straight to ReadSlotInfoFromPath.
    /// </summary>
    private static SaveSlotInfo ReadSlotInfo(string label, string path) =>
        ReadSlotInfoFromPath(label, path);

    /// <summary>按<see cref="SaveSlotInfo.SavedAtUtc"/>最新的存档，可用于主菜单「继续游戏」。</summary>
    public static SaveSlotInfo? FindBestContinueSlot(string gameRoot) =>
        ListSlots(gameRoot)
            .Where(s => s.Exists)
            .OrderByDescending(s => s.SavedAtUtc)
            .FirstOrDefault();

    /// <summary>
    /// Checks only that the fixed slot files exist on disk. It neither reads them nor looks at
    /// rotated autosaves, so it can disagree with ListSlots when a file exists but is unreadable.
    /// </summary>
    public static bool AnySaveExists(string gameRoot) =>
        SavePaths.AllSlots(gameRoot).Any(slot => File.Exists(slot.Path));

    /// <summary>
    /// Shared empty result, used both for a null deserialization and for read failures.
    /// </summary>
    private static SaveSlotInfo EmptySlot(string label, string path) =>
        new() { Label = label, Path = path, Exists = false };

    /// <summary>
    /// Runs the versioned CASSIE restore, then patches the startup-announcement flag for saves that
    /// never stored it as true. If the save has no Cassie section, the three-argument overload
    /// returns early and the flag keeps whatever value the world already had.
    /// </summary>
    private static void LoadCassieState(GameWorld world, GameSave save)
    {
        LoadCassieState(world, save.Cassie, save.Version);
        // 旧档兼容：已有模拟记录时不再补播【站点就绪】
        if (!world.Cassie.HasPlayedStartupAnnouncement)
        {
            // Any elapsed game time is enough on its own. The event-title check also catches a
            // save still at minute 0 that already logged the announcement.
            if (save.GameMinute > 0 || save.Events.Any(e => e.Title == "站点就绪"))
                world.Cassie.HasPlayedStartupAnnouncement = true;
        }
    }

    /// <summary>
    /// Captures CASSIE's flags, response state, isolation data and cooldown tables. Legacy sealed
    /// corridor cells are each stamped with the single IsolationFloor. Cells inside an isolation
    /// zone are stamped with that zone's own floor, and enums are stored as their names.
    /// </summary>
    private static CassieStateSave SerializeCassieState(GameWorld world)
    {
        var c = world.Cassie;
        var state = c.ResponseState;
        return new CassieStateSave
        {
            Enabled = c.Enabled,
            HasPlayedStartupAnnouncement = c.HasPlayedStartupAnnouncement,
            IsLockdownActive = c.IsLockdownActive,
            LoadSheddingActive = state.LoadSheddingActive,
            EmergencyPowerBoost = state.EmergencyPowerBoost,
            EmergencyPowerUntil = state.EmergencyPowerUntil,
            EmergencyPowerAvailableAfter = state.EmergencyPowerAvailableAfter,
            PowerStableSince = state.PowerStableSince,
            IsolationOriginRoomId = state.IsolationOriginRoomId,
            IsolationFloor = state.IsolationFloor,
            SealedCorridorCells = state.SealedCorridorCells.Select(c => new SealedCellSave
            {
                X = c.X, Y = c.Y, Floor = state.IsolationFloor
            }).ToList(),
            IsolationZones = state.IsolationZones.Select(z => new CassieIsolationZoneSave
            {
                EntryId = z.EntryId,
                OriginRoomId = z.OriginRoomId,
                Floor = (int)z.Floor,
                Zone = z.Scope.Zone.ToString(),
                Wing = z.Scope.Wing.ToString(),
                ActivatedMinute = z.ActivatedMinute,
                SealedCells = z.SealedCells.Select(c => new SealedCellSave
                {
                    X = c.X, Y = c.Y, Floor = (int)z.Floor
                }).ToList()
            }).ToList(),
            StabilizedRooms = state.StabilizedRooms.Select(kv => new StabilizedRoomSave
            {
                RoomId = kv.Key,
                UntilMinute = kv.Value
            }).ToList(),
            LastReportedDay = c.GetLastReportedDay(),
            Cooldowns = c.ExportCooldowns(),
            ResponseCooldowns = c.ExportResponseCooldowns(),
            SeenEventIds = c.ExportSeenEventIds(),
            NodeMode = state.NodeMode.ToString(),
            PrimaryOfflineUntil = state.PrimaryOfflineUntil,
            CompromisedReason = state.CompromisedReason,
            PrimaryRepairQueued = state.PrimaryRepairQueued,
            PrimaryRepairCompleteMinute = state.PrimaryRepairCompleteMinute
        };
    }

    /// <summary>
    /// Unlike the other loaders, this one does not reset CASSIE first. A null section returns at
    /// once and leaves all CASSIE state as it was. Otherwise the sealed-cell, zone and
    /// stabilized-room collections are cleared before they are refilled, so reloading into an
    /// existing world does not duplicate entries.
    /// </summary>
    private static void LoadCassieState(GameWorld world, CassieStateSave? save, int saveVersion)
    {
        if (save == null)
            return;

        var c = world.Cassie;
        c.Enabled = save.Enabled;
        c.HasPlayedStartupAnnouncement = save.HasPlayedStartupAnnouncement;
        c.IsLockdownActive = save.IsLockdownActive;
        var state = c.ResponseState;
        state.LoadSheddingActive = save.LoadSheddingActive;
        state.EmergencyPowerBoost = save.EmergencyPowerBoost;
        state.EmergencyPowerUntil = save.EmergencyPowerUntil;
        state.EmergencyPowerAvailableAfter = save.EmergencyPowerAvailableAfter;
        state.PowerStableSince = save.PowerStableSince;
        state.IsolationOriginRoomId = save.IsolationOriginRoomId;
        // A stored floor of 0 or below is replaced by floor 1. For example, a save from before the
        // field existed deserializes to 0 and restores as floor 1.
        state.IsolationFloor = save.IsolationFloor > 0 ? save.IsolationFloor : 1;
        state.SealedCorridorCells.Clear();
        state.IsolationZones.Clear();

        // From version 65, the per-zone list is used when it has entries. A version-65 save with
        // no zones falls through to the legacy flat cell list instead. SyncLegacyIsolationFields
        // runs only on the zone path.
        if (saveVersion >= 65 && save.IsolationZones.Count > 0)
        {
            foreach (var z in save.IsolationZones)
            {
                // A zone name that fails to parse drops the whole isolation entry together with
                // its sealed cells.
                if (!Enum.TryParse<SiteZone>(z.Zone, out var zone))
                    continue;
                var wing = Enum.TryParse<CassieWing>(z.Wing, out var w) ? w : CassieWing.All;
                // An empty Guid is replaced with a fresh one so that every restored entry has an
                // id.
                var entry = new CassieIsolationZoneEntry
                {
                    EntryId = z.EntryId == Guid.Empty ? Guid.NewGuid() : z.EntryId,
                    OriginRoomId = z.OriginRoomId,
                    Floor = (SiteFloor)z.Floor,
                    Scope = new CassieZoneScope(zone, wing),
                    ActivatedMinute = z.ActivatedMinute
                };
                foreach (var cell in z.SealedCells)
                    entry.SealedCells.Add((cell.X, cell.Y));
                state.IsolationZones.Add(entry);
            }
            state.SyncLegacyIsolationFields();
        }
        else
        {
            foreach (var cell in save.SealedCorridorCells)
                state.SealedCorridorCells.Add((cell.X, cell.Y));
        }

        // Rooms are keyed by id. If the save lists a room twice, the later UntilMinute wins.
        state.StabilizedRooms.Clear();
        foreach (var room in save.StabilizedRooms)
            state.StabilizedRooms[room.RoomId] = room.UntilMinute;

        // Cooldowns, the last reported day and the seen event ids are stored only from version 14.
        // Older saves keep whatever these tables held before the load.
        if (saveVersion >= 14)
        {
            c.RestorePersistentState(
                save.LastReportedDay,
                save.Cooldowns,
                save.ResponseCooldowns,
                save.SeenEventIds);
        }

        // Node-mode fields start at version 64. An unparseable mode keeps the current NodeMode,
        // while the other four fields are copied regardless.
        if (saveVersion >= 64)
        {
            if (Enum.TryParse<CassieNodeMode>(save.NodeMode, out var mode))
                state.NodeMode = mode;
            state.PrimaryOfflineUntil = save.PrimaryOfflineUntil;
            state.CompromisedReason = save.CompromisedReason;
            state.PrimaryRepairQueued = save.PrimaryRepairQueued;
            state.PrimaryRepairCompleteMinute = save.PrimaryRepairCompleteMinute;
        }
    }

    /// <summary>
    /// Reset runs before the version check, so saves older than 64 leave the protocol fully reset.
    /// The early return also skips EnsureDefaultPresets, which runs only after a
    /// version-64-or-later load has added its saved rules.
    /// </summary>
    private static void LoadCassieProtocolState(GameWorld world, GameSave save, int saveVersion)
    {
        world.CassieProtocol.Reset();
        if (saveVersion < 64)
            return;

        world.CassieProtocol.CustomProtocolEnabled = save.CassieCustomProtocolEnabled;

        foreach (var rule in save.CassieProtocolRules)
        {
            // A rule is skipped when either its condition or its action name no longer parses,
            // rather than being loaded half-filled.
            if (!Enum.TryParse<CassieProtocolConditionType>(rule.Condition, out var condition) ||
                !Enum.TryParse<CassieProtocolActionType>(rule.Action, out var action))
                continue;
            world.CassieProtocol.Rules.Add(new CassieProtocolRule
            {
                Id = rule.Id == Guid.Empty ? Guid.NewGuid() : rule.Id,
                Enabled = rule.Enabled,
                Condition = condition,
                Threshold = rule.Threshold,
                ScpId = rule.ScpId,
                Action = action,
                SortOrder = rule.SortOrder
            });
        }

        // History entries are copied as-is, with no parsing and nothing filtered out.
        foreach (var h in save.CassieProtocolHistory)
        {
            world.CassieProtocol.History.Add(new CassieProtocolExecutionEntry
            {
                GameMinute = h.GameMinute,
                RuleSummary = h.RuleSummary,
                ActionLabel = h.ActionLabel,
                Executed = h.Executed
            });
        }

        CassieProtocolScriptSystem.EnsureDefaultPresets(world);
    }

    /// <summary>
    /// Snapshots lockdown-fatigue tracking, the lockdown episode history, per-zone response
    /// policies (stored as enum names) and advisories that are still pending.
    /// </summary>
    private static CassieAutomationSave SerializeCassieAutomation(GameWorld world)
    {
        var a = world.CassieAutomation;
        return new CassieAutomationSave
        {
            LockdownFatigueLevel = a.LockdownFatigueLevel,
            RollingLockdownCount7d = a.RollingLockdownCount7d,
            FalseAlarmCount7d = a.FalseAlarmCount7d,
            AutoObservationFillEnabled = a.AutoObservationFillEnabled,
            LockdownActiveTracked = a.LockdownActiveTracked,
            CurrentLockdownStartMinute = a.CurrentLockdownStartMinute,
            CurrentLockdownHadLooseAtStart = a.CurrentLockdownHadLooseAtStart,
            CurrentLockdownMaxLoose = a.CurrentLockdownMaxLoose,
            LastFatigueMoralePenaltyDay = a.LastFatigueMoralePenaltyDay,
            LastHighFatigueAlertMinute = a.LastHighFatigueAlertMinute,
            LockdownHistory = a.LockdownHistory.Select(e => new LockdownEpisodeSave
            {
                StartMinute = e.StartMinute,
                EndMinute = e.EndMinute,
                HadLooseAtStart = e.HadLooseAtStart,
                MaxLooseDuring = e.MaxLooseDuring,
                WasFalseAlarm = e.WasFalseAlarm
            }).ToList(),
            ZonePolicies = a.ZonePolicies.ToDictionary(kv => kv.Key, kv => kv.Value.ToString()),
            PendingAdvisories = a.PendingAdvisories.Select(adv => new CassiePendingAdvisorySave
            {
                Id = adv.Id,
                GameMinute = adv.GameMinute,
                Zone = adv.Scope.Zone.ToString(),
                Wing = adv.Scope.Wing.ToString(),
                ActionLabel = adv.ActionLabel,
                Detail = adv.Detail,
                Code = adv.Code
            }).ToList()
        };
    }

    /// <summary>
    /// After the reset, saves older than 65 or with no automation section keep default automation
    /// state.
    /// </summary>
    private static void LoadCassieAutomationState(GameWorld world, GameSave save, int saveVersion)
    {
        world.CassieAutomation.Reset();
        if (saveVersion < 65 || save.CassieAutomation == null)
            return;

        var a = world.CassieAutomation;
        var sa = save.CassieAutomation;
        a.LockdownFatigueLevel = sa.LockdownFatigueLevel;
        a.RollingLockdownCount7d = sa.RollingLockdownCount7d;
        a.FalseAlarmCount7d = sa.FalseAlarmCount7d;
        a.AutoObservationFillEnabled = sa.AutoObservationFillEnabled;
        a.LockdownActiveTracked = sa.LockdownActiveTracked;
        a.CurrentLockdownStartMinute = sa.CurrentLockdownStartMinute;
        a.CurrentLockdownHadLooseAtStart = sa.CurrentLockdownHadLooseAtStart;
        a.CurrentLockdownMaxLoose = sa.CurrentLockdownMaxLoose;
        a.LastFatigueMoralePenaltyDay = sa.LastFatigueMoralePenaltyDay;
        a.LastHighFatigueAlertMinute = sa.LastHighFatigueAlertMinute;

        foreach (var e in sa.LockdownHistory)
        {
            a.LockdownHistory.Add(new LockdownEpisode
            {
                StartMinute = e.StartMinute,
                EndMinute = e.EndMinute,
                HadLooseAtStart = e.HadLooseAtStart,
                MaxLooseDuring = e.MaxLooseDuring,
                WasFalseAlarm = e.WasFalseAlarm
            });
        }

        // Policies whose mode name fails to parse are omitted, so those zones have no entry in
        // ZonePolicies after loading.
        foreach (var kv in sa.ZonePolicies)
        {
            if (Enum.TryParse<CassieZoneResponseMode>(kv.Value, out var mode))
                a.ZonePolicies[kv.Key] = mode;
        }

        // An advisory with an unparseable zone is dropped. An unknown wing widens its scope to
        // CassieWing.All.
        foreach (var adv in sa.PendingAdvisories)
        {
            if (!Enum.TryParse<SiteZone>(adv.Zone, out var zone))
                continue;
            var wing = Enum.TryParse<CassieWing>(adv.Wing, out var w) ? w : CassieWing.All;
            a.PendingAdvisories.Add(new CassiePendingAdvisory
            {
                Id = adv.Id == Guid.Empty ? Guid.NewGuid() : adv.Id,
                GameMinute = adv.GameMinute,
                Scope = new CassieZoneScope(zone, wing),
                ActionLabel = adv.ActionLabel,
                Detail = adv.Detail,
                Code = adv.Code
            });
        }
    }

    /// <summary>
    /// Only the active wave carries per-person targets. With no active wave, the save stores null,
    /// and loading leaves ActiveWave at its reset value.
    /// </summary>
    private static CassieBroadcastAckSave SerializeCassieBroadcastAck(GameWorld world)
    {
        var ack = world.CassieBroadcastAck;
        BroadcastAckWaveSave? waveSave = null;
        if (ack.ActiveWave is { } wave)
        {
            waveSave = new BroadcastAckWaveSave
            {
                Id = wave.Id,
                StartMinute = wave.StartMinute,
                TriggerCode = wave.TriggerCode,
                TriggerSummary = wave.TriggerSummary,
                Resolved = wave.Resolved,
                LateAlertSent = wave.LateAlertSent,
                LastLateAlertMinute = wave.LastLateAlertMinute,
                Targets = wave.Targets.Select(t => new PersonnelAckEntrySave
                {
                    PersonnelId = t.PersonnelId,
                    DueMinute = t.DueMinute,
                    Acknowledged = t.Acknowledged,
                    Overdue = t.Overdue,
                    DelayMinutes = t.DelayMinutes
                }).ToList()
            };
        }

        return new CassieBroadcastAckSave
        {
            ResponseDebuffMultiplier = ack.ResponseDebuffMultiplier,
            LastOverdueCount = ack.LastOverdueCount,
            LastResponseRate = ack.LastResponseRate,
            LastLateAlertMinute = ack.LastLateAlertMinute,
            ActiveWave = waveSave
        };
    }

    /// <summary>
    /// Flat copy of the deception timer, its cooldown and its penalty markers.
    /// </summary>
    private static CassieDeceptionSave SerializeCassieDeception(GameWorld world)
    {
        var d = world.CassieDeception;
        return new CassieDeceptionSave
        {
            Active = d.Active,
            StartedMinute = d.StartedMinute,
            ExpiresMinute = d.ExpiresMinute,
            LastUsedMinute = d.LastUsedMinute,
            ContradictionTriggered = d.ContradictionTriggered,
            LastMoralePenaltyDay = d.LastMoralePenaltyDay
        };
    }

    /// <summary>
    /// Resets command history, broadcast acks, deception, CI pressure and locale before the version
    /// check, so saves older than 66 load with these defaults. CiInsurgency is restored or reset
    /// only on the version-66-and-later path.
    /// </summary>
    private static void LoadCassieWaveCState(GameWorld world, GameSave save, int saveVersion)
    {
        world.CassieCommandHistory.Reset();
        world.CassieBroadcastAck.Reset();
        world.CassieDeception.Reset();
        world.CiInfiltrationPressure = 0f;
        world.CassieBroadcastLocale = "zh";

        if (saveVersion < 66)
            return;

        foreach (var h in save.CassieCommandHistory)
        {
            world.CassieCommandHistory.Entries.Add(new CassieCommandLogEntry
            {
                GameMinute = h.GameMinute,
                GameDay = h.GameDay,
                Code = h.Code,
                Category = h.Category,
                Summary = h.Summary,
                Detail = h.Detail,
                WasDeceptive = h.WasDeceptive
            });
        }

        // The trim is measured against whatever world.GameMinute holds at this point, so its
        // result depends on the world clock having been restored before this method runs.
        CassieCommandHistorySystem.Trim(world.CassieCommandHistory, world.GameMinute);

        // A missing ack section leaves the reset ack state in place, as does a missing deception
        // section below.
        if (save.CassieBroadcastAck is { } ackSave)
        {
            var ack = world.CassieBroadcastAck;
            ack.ResponseDebuffMultiplier = ackSave.ResponseDebuffMultiplier;
            ack.LastOverdueCount = ackSave.LastOverdueCount;
            ack.LastResponseRate = ackSave.LastResponseRate;
            ack.LastLateAlertMinute = ackSave.LastLateAlertMinute;
            if (ackSave.ActiveWave is { } w)
            {
                // A restored wave with an empty id gets a new Guid, the same rule the other
                // loaders apply.
                var wave = new BroadcastAckWave
                {
                    Id = w.Id == Guid.Empty ? Guid.NewGuid() : w.Id,
                    StartMinute = w.StartMinute,
                    TriggerCode = w.TriggerCode,
                    TriggerSummary = w.TriggerSummary,
                    Resolved = w.Resolved,
                    LateAlertSent = w.LateAlertSent,
                    LastLateAlertMinute = w.LastLateAlertMinute
                };
                foreach (var t in w.Targets)
                {
                    wave.Targets.Add(new PersonnelAckEntry
                    {
                        PersonnelId = t.PersonnelId,
                        DueMinute = t.DueMinute,
                        Acknowledged = t.Acknowledged,
                        Overdue = t.Overdue,
                        DelayMinutes = t.DelayMinutes
                    });
                }
                ack.ActiveWave = wave;
            }
        }

        if (save.CassieDeception is { } decSave)
        {
            var dec = world.CassieDeception;
            dec.Active = decSave.Active;
            dec.StartedMinute = decSave.StartedMinute;
            dec.ExpiresMinute = decSave.ExpiresMinute;
            dec.LastUsedMinute = decSave.LastUsedMinute;
            dec.ContradictionTriggered = decSave.ContradictionTriggered;
            dec.LastMoralePenaltyDay = decSave.LastMoralePenaltyDay;
        }

        // CI insurgency details exist only from version 70. Otherwise the insurgency is explicitly
        // reset, because the reset calls at the top of this method do not cover it.
        world.CiInfiltrationPressure = save.CiInfiltrationPressure;
        if (save.Version >= 70 && save.CiInsurgency != null)
            RestoreCiInsurgency(world, save.CiInsurgency);
        else
            world.CiInsurgency.Reset();
        // A blank or whitespace locale falls back to "zh", the same value set during the reset.
        world.CassieBroadcastLocale = string.IsNullOrWhiteSpace(save.CassieBroadcastLocale)
            ? "zh"
            : save.CassieBroadcastLocale;
    }

    /// <summary>
    /// Enum fields and the launch order are written as names. Evacuated staff ids and warhead
    /// entries are copied into new lists, so the save does not share live collections.
    /// </summary>
    private static WarheadProtocolSave SerializeWarheadProtocol(GameWorld world)
    {
        var w = world.WarheadProtocol;
        return new WarheadProtocolSave
        {
            Active = w.Active,
            Mode = w.Mode.ToString(),
            Trigger = w.Trigger.ToString(),
            ManualCooldownUntil = w.ManualCooldownUntil,
            EvacuationActive = w.EvacuationActive,
            FailedSingleAttempts = w.FailedSingleAttempts,
            LastTriggerReason = w.LastTriggerReason,
            BannerIntroStartedAtMinute = w.BannerIntroStartedAtMinute,
            LastSurvivalRate = w.LastSurvivalRate,
            EvacuatedStaffIds = w.EvacuatedStaffIds.ToList(),
            LaunchOrder = w.LaunchOrder.Select(t => t.ToString()).ToList(),
            ActiveWarheads = w.ActiveWarheads.Select(e => new ActiveWarheadEntrySave
            {
                Type = e.Type.ToString(),
                SiloRoomId = e.SiloRoomId,
                CountdownEndMinute = e.CountdownEndMinute,
                TargetScpId = e.TargetScpId,
                TargetSectorKey = e.TargetSectorKey,
                Detonated = e.Detonated
            }).ToList()
        };
    }

    /// <summary>
    /// Flat snapshot of the pending launch authorization, with each enum stored as its name.
    /// </summary>
    private static WarheadLaunchAuthSave SerializeWarheadLaunchAuth(GameWorld world)
    {
        var wa = world.WarheadLaunchAuth;
        return new WarheadLaunchAuthSave
        {
            PendingKind = wa.PendingKind.ToString(),
            PendingWarheadType = wa.PendingWarheadType.ToString(),
            PendingCommandId = wa.PendingCommandId,
            TargetSectorKey = wa.TargetSectorKey,
            TargetScpId = wa.TargetScpId,
            DirectorConfirmed = wa.DirectorConfirmed,
            CassieCoSigned = wa.CassieCoSigned,
            O5CodeAlpha = wa.O5CodeAlpha,
            O5CodeBravo = wa.O5CodeBravo,
            CodesExpiresAtMinute = wa.CodesExpiresAtMinute,
            AuthMode = wa.AuthMode.ToString()
        };
    }

}
