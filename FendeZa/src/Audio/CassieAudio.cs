/*
 * Plays procedurally generated alert stingers when a CASSIE announcement starts, and scales their
 * volume by the highest-priority alert still active. Initialize builds six sound effects once.
 * PlayAnnouncementStart plays a radio-open click and then a stinger chosen by tier and priority;
 * it records the alert with an expiry time on an internal mix clock and, when priority mixing is
 * on, keeps the instance in a bounded list. UpdateMix must be called each frame with elapsed time:
 * it advances the clock, drops expired alerts, recomputes the highest priority, re-scales playing
 * instances and disposes finished ones. A failure during setup or playback turns Enabled off
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendeZa.Core.Cassie;
using FendeZa.Core.Simulation;
using Microsoft.Xna.Framework.Audio;

namespace FendeZa.Audio;

/// <summary>CASSIE 进场提示音（按优先级占位音效）。</summary>
public sealed class CassieAudio : ICassieAlertMixSource, IDisposable
{
    /// <summary>
    /// Cap on tracked stinger instances: PlayTrackedStinger evicts entries until the count is below
    /// this before it adds one, so at most five are tracked at once.
    /// </summary>
    private const int InstancePoolSize = 5;

    /// <summary>
    /// Created by Initialize and disposed in Dispose; each stays null until its creation succeeds.
    /// </summary>
    private SoundEffect? _routine;
    private SoundEffect? _attention;
    private SoundEffect? _warning;
    private SoundEffect? _emergency;
    private SoundEffect? _critical;
    private SoundEffect? _radioOpen;

    /// <summary>
    /// Set only after all six effects were created; UpdateMix and PlayAnnouncementStart do nothing
    /// while it is false.
    /// </summary>
    private bool _initialized;
    private string? _initError;
    private bool _runtimeMuted;
    /// <summary>
    /// Sum of the deltaSeconds passed to UpdateMix. Alert expiry times are measured against it, so
    /// alerts never expire unless UpdateMix keeps being called.
    /// </summary>
    private float _mixClock;

    public float Volume { get; set; } = 0.85f;
    /// <summary>单局声道开关；关闭后音效完全静音，但状态仍会更新。</summary>
    public bool Enabled { get; set; } = true;
    public bool IsAvailable => _initialized;
    public string? InitError => _initError;

    /// <summary>当前活跃公告里的最高优先级（混音判定依据）。</summary>
    public CassiePriority? ActiveHighestPriority { get; private set; }

    /// <summary>暂停/测试状态下的强制静音（不依赖 <see cref="Enabled"/>）。</summary>
    public void SetRuntimeMuted(bool muted) => _runtimeMuted = muted;

    public void SetPriorityMixEnabled(bool enabled) => _priorityMixEnabled = enabled;

    private bool _priorityMixEnabled = true;

    /// <summary>
    /// One entry per announcement played, duplicates included; ExpiresAt is the _mixClock time
    /// after which the entry stops counting towards ActiveHighestPriority.
    /// </summary>
    private readonly List<(CassiePriority Priority, float ExpiresAt)> _activeAlerts = new();
    /// <summary>
    /// Owned here: each instance is disposed on eviction, after it stops playing, or in Dispose.
    /// </summary>
    private readonly List<PlayingStinger> _playingStingers = new();

    private sealed class PlayingStinger
    {
        public required SoundEffectInstance Instance { get; init; }
        public required CassiePriority Priority { get; init; }
        /// <summary>
        /// Volume set at play time, which already includes the duck multiplier of that moment;
        /// later ducking scales this stored value, not the instance's current volume.
        /// </summary>
        public float BaseVolume { get; init; }
    }

    public void Initialize()
    {
        // Calls after a successful setup are no-ops; after a failure _initialized stays false, so
        // calling again retries creation.
        if (_initialized)
            return;

        try
        {
            _routine = ProceduralSound.CreateChime(0.28f);
            _attention = ProceduralSound.CreateAttentionAlert(0.38f);
            _warning = ProceduralSound.CreateWarningAlert(0.42f);
            _emergency = ProceduralSound.CreateEmergencyAlert(0.48f);
            _critical = ProceduralSound.CreateCriticalAlert(0.52f);
            _radioOpen = ProceduralSound.CreateRadioOpen(0.12f);
            _initialized = true;
        }
        catch (NoAudioHardwareException ex)
        {
            // A missing device is recorded in InitError and switches Enabled off; IsAvailable
            // stays false.
            _initError = ex.Message;
            Enabled = false;
            Console.WriteLine("[音频] 音效已禁用：未检测到可用音频设备。");
        }
        catch (Exception ex)
        {
            _initError = ex.Message;
            Enabled = false;
            Console.WriteLine("[音频] 音效初始化失败，已禁用：" + ex.Message);
        }
    }

    public void UpdateMix(float deltaSeconds)
    {
        if (!_initialized)
            return;

        _mixClock += deltaSeconds;
        // Order matters: pruning comes before reconciling so that expired alerts no longer count,
        // and re-scaling uses the freshly computed highest priority before finished instances are
        // disposed.
        PruneExpiredAlerts();
        ReconcileActiveHighest();
        ApplyDuckingToPlayingInstances();
        CleanupFinishedInstances();
    }

    public void PlayAnnouncementStart(
        CassiePriority priority,
        bool cassieEnabled,
        CassieVoiceTier? tierOverride = null,
        float pan = 0f)
    {
        // Any of these conditions also suppresses the radio-open click.
        if (!Enabled || !cassieEnabled || !_initialized || _runtimeMuted)
            return;

        try
        {
            var panClamped = Math.Clamp(pan, -1f, 1f);
            // The click is untracked and never ducked; it plays at 55% of Volume with a narrowed
            // pan, e.g. pan 2 clamps to 1 and plays at 0.6.
            _radioOpen?.Play(Volume * 0.55f, 0f, panClamped * 0.6f);

            // An explicit tier replaces the mapping from priority.
            var tier = tierOverride ?? CassieVoiceTierMapping.FromPriority(priority);
            var effect = ResolveEffect(tier, priority);
            if (effect is null)
                return;

            // The alert is registered before the duck is computed, so ActiveHighestPriority
            // already includes this priority when it is compared against it.
            RegisterAlert(priority);

            // With mixing off or no active priority the multiplier is 1, i.e. full Volume.
            var duck = _priorityMixEnabled && ActiveHighestPriority is { } activeHighest
                ? AlertPriorityMixPolicy.GetDuckMultiplier(activeHighest, priority)
                : 1f;
            var volume = Volume * duck;
            if (_priorityMixEnabled)
            {
                // Only tracked instances can be re-scaled by later UpdateMix calls; the untracked
                // Play below cannot.
                PlayTrackedStinger(effect, priority, volume, panClamped);
            }
            else
            {
                effect.Play(volume, 0f, panClamped);
            }
        }
        catch (Exception ex)
        {
            // One failed playback leaves Enabled false until a caller sets it again.
            Enabled = false;
            Console.WriteLine("[音频] 播放失败，已禁用音效：" + ex.Message);
        }
    }

    private SoundEffect? ResolveEffect(CassieVoiceTier tier, CassiePriority priority)
    {
        // Warning and Critical tiers choose by tier; every other tier falls back to priority:
        // Attention, Emergency, or the routine chime for any other value.
        return tier switch
        {
            CassieVoiceTier.Warning => _warning,
            CassieVoiceTier.Critical => _critical,
            _ => priority switch
            {
                CassiePriority.Attention => _attention,
                CassiePriority.Emergency => _emergency,
                _ => _routine
            }
        };
    }

    private void RegisterAlert(CassiePriority priority)
    {
        // E.g. clock 10 s with a hold of 3 s expires at 13 and is pruned on the first UpdateMix
        // where the clock reaches 13.
        var expiresAt = _mixClock + AlertPriorityMixPolicy.GetAlertHoldSeconds(priority);
        _activeAlerts.Add((priority, expiresAt));
        // An incremental merge here; ReconcileActiveHighest rebuilds the same value from the full
        // list on every update.
        ActiveHighestPriority = AlertPriorityMixPolicy.MergeHighest(ActiveHighestPriority, priority);
    }

    private void PruneExpiredAlerts()
    {
        // Iterates backwards so that RemoveAt does not shift unvisited entries.
        for (var i = _activeAlerts.Count - 1; i >= 0; i--)
        {
            if (_activeAlerts[i].ExpiresAt <= _mixClock)
                _activeAlerts.RemoveAt(i);
        }
    }

    private void ReconcileActiveHighest()
    {
        // Stays null when no alert is active, in which case ApplyDuckingToPlayingInstances returns
        // early and playing instances keep their last volume.
        ActiveHighestPriority = null;
        foreach (var (priority, _) in _activeAlerts)
            ActiveHighestPriority = AlertPriorityMixPolicy.MergeHighest(ActiveHighestPriority, priority);
    }

    private void ApplyDuckingToPlayingInstances()
    {
        if (!_priorityMixEnabled || ActiveHighestPriority is not { } activeHighest)
            return;

        foreach (var stinger in _playingStingers)
        {
            // Instances that are not playing are left for CleanupFinishedInstances.
            if (stinger.Instance.State != SoundState.Playing)
                continue;

            var duck = AlertPriorityMixPolicy.GetDuckMultiplier(activeHighest, stinger.Priority);
            stinger.Instance.Volume = stinger.BaseVolume * duck;
        }
    }

    private void CleanupFinishedInstances()
    {
        for (var i = _playingStingers.Count - 1; i >= 0; i--)
        {
            var stinger = _playingStingers[i];
            // Any state other than Playing, including Paused, counts as finished and is disposed.
            if (stinger.Instance.State == SoundState.Playing)
                continue;

            stinger.Instance.Dispose();
            _playingStingers.RemoveAt(i);
        }
    }

    private void PlayTrackedStinger(SoundEffect effect, CassiePriority priority, float volume, float pan)
    {
        // Eviction picks the smallest CassiePriority value first and, among equal priorities, a
        // non-playing instance (key 0) before a playing one (key 1).
        while (_playingStingers.Count >= InstancePoolSize)
        {
            var candidate = _playingStingers
                .OrderBy(s => s.Priority)
                .ThenBy(s => s.Instance.State == SoundState.Playing ? 1 : 0)
                .First();

            candidate.Instance.Stop();
            candidate.Instance.Dispose();
            _playingStingers.Remove(candidate);
        }

        var instance = effect.CreateInstance();
        instance.Volume = volume;
        instance.Pan = pan;
        instance.Play();

        _playingStingers.Add(new PlayingStinger
        {
            Instance = instance,
            Priority = priority,
            BaseVolume = volume
        });
    }

    /// <summary>
    /// Instances are disposed before the effects they were created from; clearing _initialized
    /// makes later UpdateMix and playback calls no-ops.
    /// </summary>
    public void Dispose()
    {
        foreach (var stinger in _playingStingers)
            stinger.Instance.Dispose();
        _playingStingers.Clear();

        _routine?.Dispose();
        _attention?.Dispose();
        _warning?.Dispose();
        _emergency?.Dispose();
        _critical?.Dispose();
        _radioOpen?.Dispose();
        _initialized = false;
    }
}
