/*
 * Drives the looping ambience and a distress heartbeat from per-frame game state. Initialize
 * builds one looping instance per zone kind plus the heartbeat. After that, Update turns settings,
 * silence-cue phase and alert ducking into a target bus volume, ramps the current volume toward
 * it, and splits that volume across zone loops by crossfade weights. Nothing plays until
 * Initialize succeeds. Stop zeroes all volumes, and Dispose releases every instance and effect and
 * marks the service uninitialized.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using FendeZa.Core.Simulation;
using FendeZa.Settings;

namespace FendeZa.Audio;

public sealed class AtmosphereAudioService : IDisposable
{
    private const float CrossfadeSeconds = 2f;

    /// <summary>
    /// One looping instance per registered zone kind; kinds with no entry simply have no ambience.
    /// </summary>
    private readonly Dictionary<ZoneAmbientKind, SoundEffectInstance?> _loops = new();
    /// <summary>
    /// Keeps the source effects so Dispose can release them after their instances.
    /// </summary>
    private readonly List<SoundEffect> _ambientEffects = new();
    private SoundEffect? _heartbeatEffect;
    private SoundEffectInstance? _heartbeatLoop;
    private bool _initialized;
    /// <summary>
    /// Bus volume actually applied this frame; it only moves toward _targetVolume at a limited
    /// rate.
    /// </summary>
    private float _currentVolume;
    private float _targetVolume;
    private float _heartbeatVolume;
    private bool _forceMuted;
    /// <summary>
    /// Phase seen on the previous Update, used to detect the step from a quiet phase back to
    /// Normal.
    /// </summary>
    private Scp096SilencePhase _lastPhase = Scp096SilencePhase.Normal;
    private bool _inRecovery;
    private ZoneAmbientKind _activeKind = ZoneAmbientKind.Generic;
    /// <summary>
    /// Crossfade weight per zone kind, from 0 to 1; loop volume is bus volume times this weight.
    /// </summary>
    private readonly Dictionary<ZoneAmbientKind, float> _loopCrossfade = new();
    private ICassieAlertMixSource? _alertMixSource;

    public bool IsAvailable => _initialized;
    public float CurrentVolume => _currentVolume;

    public void SetAlertMixSource(ICassieAlertMixSource? source) => _alertMixSource = source;

    public void Initialize()
    {
        // A second call does nothing, so loops are never registered twice while initialized.
        if (_initialized)
            return;

        try
        {
            RegisterLoop(ZoneAmbientKind.Generic, ProceduralSound.CreateSiteAmbientHum(0.12f));
            RegisterLoop(ZoneAmbientKind.Lcz, ProceduralSound.CreateLczAmbientLoop(0.11f));
            RegisterLoop(ZoneAmbientKind.Hcz, ProceduralSound.CreateHczAmbientLoop(0.13f));
            RegisterLoop(ZoneAmbientKind.Admin, ProceduralSound.CreateAdminAmbientLoop(0.10f));

            _heartbeatEffect = ProceduralSound.CreateDistressHeartbeat(0.04f);
            _heartbeatLoop = _heartbeatEffect.CreateInstance();
            _heartbeatLoop.IsLooped = true;

            // Starts fully on Generic with every other kind silent, so the first zone change fades
            // in from nothing.
            foreach (ZoneAmbientKind kind in Enum.GetValues<ZoneAmbientKind>())
                _loopCrossfade[kind] = kind == ZoneAmbientKind.Generic ? 1f : 0f;

            _initialized = true;
        }
        catch (NoAudioHardwareException)
        {
            // A machine without audio hardware leaves the service quietly unavailable instead of
            // logging.
            _initialized = false;
        }
        catch (Exception ex)
        {
            Console.WriteLine("[音频] 氛围音效初始化失败：" + ex.Message);
            _initialized = false;
        }
    }

    private void RegisterLoop(ZoneAmbientKind kind, SoundEffect effect)
    {
        _ambientEffects.Add(effect);
        var instance = effect.CreateInstance();
        instance.IsLooped = true;
        _loops[kind] = instance;
    }

    public void ForceMute(bool muted) => _forceMuted = muted;

    public void Update(
        Microsoft.Xna.Framework.GameTime gameTime,
        GameWorld world,
        GameSettings settings,
        float cameraCenterWorldX,
        float cameraCenterWorldY)
    {
        if (!_initialized)
            return;

        // Early returns leave all volumes and loops as they were, so a paused game keeps its
        // current mix.
        if (world.IsPaused)
            return;

        float delta = (float)gameTime.ElapsedGameTime.TotalSeconds;
        // The alert mix advances before its ActiveHighestPriority is read for ducking below.
        _alertMixSource?.UpdateMix(delta);

        float master = Math.Clamp(settings.MasterVolume, 0f, 1f);
        // Ambient is capped well below full scale; for example master 0.5 and ambient 1.0 give 0.5
        // × 0.5... rather 1.0 × 0.5 × 0.12 = 0.06.
        float ambientBase = Math.Clamp(settings.AmbientVolume, 0f, 1f) * master * 0.12f;

        if (_forceMuted || MemeticResearchAudioPolicy.ShouldSuppressGameAudio(world, settings.MemeticResearchAudioSafeModeEnabled))
        {
            // Mute or memetic safe mode silences both ambience and heartbeat, ahead of any cue
            // logic.
            _targetVolume = 0f;
            _heartbeatVolume = 0f;
        }
        else if (settings.Scp096SilenceCueEnabled)
        {
            var phase = Scp096SilenceCueQuery.GetPhase(world);

            // Leaving the DistressFade or Silent phase for Normal starts a recovery phase that
            // holds until the volume returns near normal or a new phase begins.
            if (phase == Scp096SilencePhase.Normal && _lastPhase is Scp096SilencePhase.DistressFade
                    or Scp096SilencePhase.Silent)
                _inRecovery = true;

            // Recovery overrides a Normal phase with Recovering, but any new non-Normal phase
            // cancels it at once.
            if (_inRecovery)
            {
                if (phase != Scp096SilencePhase.Normal)
                    _inRecovery = false;
                else
                    phase = Scp096SilencePhase.Recovering;
            }

            _lastPhase = phase;

            float phaseMultiplier = Scp096SilenceCueQuery.GetAmbientVolumeMultiplier(phase);
            _targetVolume = ambientBase * phaseMultiplier;

            // Recovery ends once the ramped volume reaches 92% of the base, for example 0.0552
            // when the base is 0.06. The comparison uses last frame's volume.
            if (_inRecovery && _currentVolume >= ambientBase * 0.92f)
                _inRecovery = false;

            bool wantHeartbeat = Scp096SilenceCueQuery.ShouldPlayHeartbeat(world);
            // Heartbeat level follows master volume only, not the ambient slider.
            _heartbeatVolume = wantHeartbeat ? master * 0.04f : 0f;
        }
        else
        {
            // Resetting the phase keeps a stale quiet phase from starting recovery when the cue is
            // turned back on.
            _lastPhase = Scp096SilencePhase.Normal;
            _targetVolume = ambientBase;
            _heartbeatVolume = 0f;
        }

        if (settings.AlertPriorityMixEnabled)
        {
            // Ducking multiplies whatever target the branches above chose, so it stacks with the
            // phase multiplier.
            float duck = AlertPriorityMixPolicy.GetAmbientDuckMultiplier(_alertMixSource?.ActiveHighestPriority);
            _targetVolume *= duck;
        }

        var kind = ZoneAmbientQuery.GetAmbientKindAtCamera(
            world,
            world.Site.ViewFloor,
            cameraCenterWorldX,
            cameraCenterWorldY,
            settings.ZoneAmbientEnabled);

        if (kind != _activeKind)
        {
            _activeKind = kind;
            UpdateCrossfadeTargets();
        }

        AdvanceCrossfade(delta);

        // Volume rises at 0.4 per second and falls at about 0.56 per second. At 60 fps a rising
        // step is about 0.0067, so 0 to 0.12 takes about 0.3 s.
        float rate = _targetVolume > _currentVolume ? 0.4f : 1f / 1.8f;
        float maxStep = rate * delta;

        _currentVolume = Approach(_currentVolume, _targetVolume, maxStep);
        UpdateAmbientLoops(_currentVolume);
        UpdateHeartbeat(_heartbeatVolume);
    }

    private void UpdateCrossfadeTargets()
    {
        // Only fills in missing kinds with weight 0; the actual targets come from _activeKind in
        // AdvanceCrossfade, whose indexer read needs every kind present.
        foreach (ZoneAmbientKind kind in Enum.GetValues<ZoneAmbientKind>())
            _loopCrossfade.TryAdd(kind, 0f);
    }

    private void AdvanceCrossfade(float delta)
    {
        // A full swap between two zones takes CrossfadeSeconds, and both loops are audible while
        // their weights pass each other.
        float step = delta / CrossfadeSeconds;
        foreach (ZoneAmbientKind kind in Enum.GetValues<ZoneAmbientKind>())
        {
            float target = kind == _activeKind ? 1f : 0f;
            _loopCrossfade[kind] = Approach(_loopCrossfade[kind], target, step);
        }
    }

    private void UpdateAmbientLoops(float busVolume)
    {
        foreach (var (kind, loop) in _loops)
        {
            if (loop == null)
                continue;

            float kindVolume = busVolume * _loopCrossfade.GetValueOrDefault(kind);
            // Near-silent loops are stopped rather than left playing at a tiny volume. They
            // restart with Play once their share rises again.
            if (kindVolume <= 0.001f)
            {
                if (loop.State == SoundState.Playing)
                    loop.Stop();
                continue;
            }

            if (loop.State != SoundState.Playing)
                loop.Play();

            loop.Volume = kindVolume;
        }
    }

    /// <summary>
    /// Zeroing the volumes makes the next Update ramp up from silence. The service stays
    /// initialized.
    /// </summary>
    public void Stop()
    {
        foreach (var loop in _loops.Values)
            loop?.Stop();
        _heartbeatLoop?.Stop();
        _currentVolume = 0f;
        _targetVolume = 0f;
        _heartbeatVolume = 0f;
    }

    private void UpdateHeartbeat(float target)
    {
        if (_heartbeatLoop == null)
            return;

        if (target <= 0.001f)
        {
            if (_heartbeatLoop.State == SoundState.Playing)
                _heartbeatLoop.Stop();
            return;
        }

        if (_heartbeatLoop.State != SoundState.Playing)
            _heartbeatLoop.Play();

        _heartbeatLoop.Volume = target;
    }

    /// <summary>
    /// Moves toward target by at most maxDelta without overshooting; for example 0.05 toward 0.06
    /// with step 0.02 gives 0.06.
    /// </summary>
    private static float Approach(float current, float target, float maxDelta) =>
        current < target
            ? Math.Min(current + maxDelta, target)
            : Math.Max(current - maxDelta, target);

    public void Dispose()
    {
        // Instances are disposed before the effects that created them.
        foreach (var loop in _loops.Values)
            loop?.Dispose();
        _loops.Clear();

        foreach (var effect in _ambientEffects)
            effect.Dispose();
        _ambientEffects.Clear();

        _heartbeatLoop?.Dispose();
        _heartbeatEffect?.Dispose();
        // Update becomes a no-op afterward, and Initialize can build everything again.
        _initialized = false;
    }
}
