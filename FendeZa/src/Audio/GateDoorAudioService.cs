/*
 * Plays procedural heavy open or close sounds when a gate room's door phase changes, for gates on
 * the viewed floor whose door position lies inside the viewport. Update runs each frame with the
 * world, camera and settings: it compares each phase from GateDoorSystem.AllRuntimes with the one
 * recorded for that gate in _lastPhases, plays a cue for transitions that GateDoorAudioCueQuery
 * maps to one, and then records the new phase. Entries for gates no longer listed are removed.
 * Initialize probes sound creation once, and Update does nothing until that succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using FendeZa.Core.Build;
using FendeZa.Core.Simulation;
using FendeZa.Settings;

namespace FendeZa.Audio;

/// <summary>GATE 重型闸门开关音效（程序合成）。</summary>
public sealed class GateDoorAudioService : IDisposable
{
    /// <summary>
    /// Last phase heard per gate. A gate seen for the first time is only recorded, so gates already
    /// present make no sound on first sight.
    /// </summary>
    private readonly Dictionary<Guid, GateDoorPhase> _lastPhases = new();
    private bool _initialized;

    public bool IsAvailable => _initialized;

    public void Initialize()
    {
        if (_initialized)
            return;

        try
        {
            // Creates and immediately disposes one sound to test that audio output works.
            using var _ = ProceduralSound.CreateGateOpenHeavy();
            _initialized = true;
        }
        catch (NoAudioHardwareException)
        {
            // With no audio device this stays silent and unavailable; a later Initialize retries.
            _initialized = false;
        }
        catch (Exception ex)
        {
            Console.WriteLine("[音频] GATE 音效初始化失败：" + ex.Message);
            _initialized = false;
        }
    }

    public void Update(
        GameWorld world,
        Vector2 cameraPosition,
        float zoom,
        int viewportWidth,
        int viewportHeight,
        GameSettings settings)
    {
        if (!_initialized)
            return;

        // These early returns come before any phase is recorded, so a transition that happened
        // while paused or muted can still be heard once Update runs again.
        if (world.IsPaused || !settings.GateDoorSfxEnabled)
            return;

        if (MemeticResearchAudioPolicy.ShouldSuppressGameAudio(world, settings.MemeticResearchAudioSafeModeEnabled))
            return;

        var masterVolume = Math.Clamp(settings.MasterVolume, 0f, 1f);
        // A master volume at or below 0.001 counts as muted.
        if (masterVolume <= 0.001f)
            return;

        var viewFloor = world.Site.ViewFloor;
        var cellSize = world.Site.GetMap(viewFloor).CellSize;
        var seen = new HashSet<Guid>();

        foreach (var (gateId, runtime) in GateDoorSystem.AllRuntimes)
        {
            seen.Add(gateId);
            var room = world.FindStructure(gateId);
            // Missing structures and non-gate rooms are skipped without a record.
            if (room is null || !GateDoorAudioCueQuery.IsGateRoom(room.DefinitionId))
                continue;

            var floor = world.GetStructureFloor(gateId);
            if (floor != viewFloor)
            {
                // Gates on other floors keep their phase current, so switching floors does not
                // replay transitions that happened there earlier.
                _lastPhases[gateId] = runtime.Phase;
                continue;
            }

            if (!_lastPhases.TryGetValue(gateId, out var lastPhase))
            {
                _lastPhases[gateId] = runtime.Phase;
                continue;
            }

            if (lastPhase != runtime.Phase)
            {
                var cue = GateDoorAudioCueQuery.TryGetCueFromTransition(lastPhase, runtime.Phase);
                if (cue is { } kind
                    && TryGetGateWorldCenter(world, room, floor, out var worldX, out var worldY)
                    && GateDoorAudioCueQuery.IsWithinViewport(
                        worldX,
                        worldY,
                        cameraPosition.X,
                        cameraPosition.Y,
                        zoom,
                        viewportWidth,
                        viewportHeight,
                        cellSize))
                {
                    PlayCue(kind, room.DefinitionId, masterVolume);
                }
            }

            // Recorded even when no cue played or the gate is off screen, so each transition is
            // heard at most once.
            _lastPhases[gateId] = runtime.Phase;
        }

        // Snapshot with ToList before removing, since the dictionary cannot be changed while its
        // keys are being enumerated.
        foreach (var removed in _lastPhases.Keys.Where(id => !seen.Contains(id)).ToList())
            _lastPhases.Remove(removed);
    }

    private void PlayCue(GateDoorAudioCueKind kind, string definitionId, float masterVolume)
    {
        var gateWeight = GateDoorAudioCueQuery.GetGateWeight(definitionId);
        var baseVolume = 0.45f;
        // E.g. master 0.8 with weight 1.5 gives 0.8 × 0.45 × 1.5 = 0.54; the weight also shapes
        // the generated sound.
        var volume = masterVolume * baseVolume * gateWeight;

        // Not disposed here: that would stop the cue that Play has just started.
        var effect = kind switch
        {
            GateDoorAudioCueKind.OpenStart => ProceduralSound.CreateGateOpenHeavy(gateWeight),
            _ => ProceduralSound.CreateGateCloseHeavy(gateWeight)
        };

        effect.Play(volume, 0f, 0f);
    }

    private static bool TryGetGateWorldCenter(
        GameWorld world,
        PlacedStructure room,
        SiteFloor floor,
        out float worldX,
        out float worldY)
    {
        worldX = 0f;
        worldY = 0f;
        var cellSize = world.Site.GetMap(floor).CellSize;
        var doorSlots = GateDoorSystem.GetDoorSlots(floor)
            .Where(s => s.GateInstanceId == room.InstanceId)
            .ToList();

        // Without door slots the room's centre is used, e.g. GridX 4, Width 3 and cell size 32
        // give (4 + 1.5) × 32 = 176.
        if (doorSlots.Count == 0)
        {
            worldX = (room.GridX + room.Width * 0.5f) * cellSize;
            worldY = (room.GridY + room.Height * 0.5f) * cellSize;
            return true;
        }

        // Averages the slot cells of this gate and then adds 0.5 to land on the centre of a cell;
        // this method returns true in every case.
        var cellX = (float)doorSlots.Average(s => s.DoorX);
        var cellY = (float)doorSlots.Average(s => s.DoorY);
        worldX = (cellX + 0.5f) * cellSize;
        worldY = (cellY + 0.5f) * cellSize;
        return true;
    }

    public void ResetTracking()
    {
        // After clearing, the next Update treats every gate as new and plays no cue for it.
        _lastPhases.Clear();
    }

    public void Dispose()
    {
        // Holds no audio resources; clearing the flag makes Update return at once.
        _initialized = false;
    }
}
