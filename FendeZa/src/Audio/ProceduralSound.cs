/*
 * Synthesizes short 16-bit mono sounds at 44100 Hz and wraps them in XNA SoundEffect objects, so
 * no audio files are needed. Alert and chime cues pass a list of (frequency, duration, gap) tuples
 * to CreateToneSequence, which shapes each sine tone with GetAttackReleaseEnvelope. Ambient loops,
 * radio, gate and heartbeat sounds fill their own buffers from sums of sines, decays and noise
 * from a fixed-seed Random, so each call produces identical data. Every generator writes through
 * WriteSample, which stores one sample as two little-endian bytes. The file also declares a small
 * interface for sources that report the top active Cassie priority and update a mix each frame.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using FendeZa.Core.Cassie;

namespace FendeZa.Audio;

internal static class ProceduralSound
{
    /// <summary>
    /// Used both to convert seconds into sample counts and as the playback rate passed to
    /// SoundEffect, so the two must stay equal.
    /// </summary>
    private const int SampleRate = 44100;

    public static SoundEffect CreateToneSequence(
        IReadOnlyList<(float Hz, float DurationSeconds, float GapAfter)> tones,
        float volume = 0.35f)
    {
        // Both totals truncate each tone and gap separately, the same way the write loop does, so
        // the buffer length matches the offsets the write loop reaches.
        var totalSamples = 0;
        var totalGapSamples = 0;
        foreach (var tone in tones)
        {
            var duration = tone.DurationSeconds;
            var gap = tone.GapAfter;
            totalGapSamples += (int)(gap * SampleRate);
            totalSamples += (int)(duration * SampleRate);
        }

        // An empty tone list would give zero samples, and the one-sample minimum keeps the buffer
        // from being empty.
        totalSamples = Math.Max(1, totalSamples + totalGapSamples);
        // Two bytes per 16-bit sample; bytes nobody writes stay zero, which is how gaps become
        // silence.
        var data = new byte[totalSamples * 2];
        var offset = 0;

        foreach (var tone in tones)
        {
            var hz = tone.Hz;
            var duration = tone.DurationSeconds;
            var gap = tone.GapAfter;
            var samples = (int)(duration * SampleRate);
            // The offset < totalSamples check stops writing past the buffer if per-tone rounding
            // ever disagrees with the precomputed total.
            for (var i = 0; i < samples && offset < totalSamples; i++, offset++)
            {
                // t restarts at zero for each tone, so the envelope and the sine phase are
                // measured from the tone's own start.
                var t = i / (float)SampleRate;
                var envelope = GetAttackReleaseEnvelope(t, duration);
                var sample = (short)(MathF.Sin(2f * MathF.PI * hz * t) * envelope * volume * short.MaxValue);
                WriteSample(data, offset, sample);
            }

            // Skipping ahead, rather than writing zeros, leaves the zeroed bytes as the gap.
            offset += (int)(gap * SampleRate);
        }

        return new SoundEffect(data, SampleRate, AudioChannels.Mono);
    }

    public static SoundEffect CreateChime(float volume = 0.28f)
    {
        // For example, the 0.09 s first tone gives about 3969 samples at 44100 Hz, followed by
        // roughly 882 silent samples.
        return CreateToneSequence(new[]
        {
            (523f, 0.09f, 0.02f),
            (659f, 0.11f, 0f)
        }, volume);
    }

    /// <summary>Single notification alert.</summary>
    public static SoundEffect CreateAttentionAlert(float volume = 0.38f)
    {
        return CreateToneSequence(new[]
        {
            (880f, 0.08f, 0.03f),
            (660f, 0.12f, 0f)
        }, volume);
    }

    public static SoundEffect CreateWarningAlert(float volume = 0.42f)
    {
        return CreateToneSequence(new[]
        {
            (784f, 0.07f, 0.02f),
            (622f, 0.07f, 0.02f),
            (494f, 0.13f, 0f)
        }, volume);
    }

    public static SoundEffect CreateEmergencyAlert(float volume = 0.48f)
    {
        return CreateToneSequence(new[]
        {
            (1046f, 0.06f, 0.015f),
            (784f, 0.06f, 0.015f),
            (523f, 0.14f, 0f)
        }, volume);
    }

    /// <summary>Strongest procedural cue for queued critical alerts.</summary>
    public static SoundEffect CreateCriticalAlert(float volume = 0.52f)
    {
        return CreateToneSequence(new[]
        {
            (1175f, 0.05f, 0.01f),
            (880f, 0.05f, 0.01f),
            (659f, 0.05f, 0.02f),
            (440f, 0.16f, 0f)
        }, volume);
    }

    public static SoundEffect CreateRadioOpen(float volume = 0.12f)
    {
        // The noise and the 180 Hz tone share an exp(-18t) decay, which falls to about 0.04 by the
        // end at 0.18 s.
        var duration = 0.18f;
        var samples = (int)(duration * SampleRate);
        var data = new byte[samples * 2];
        // The fixed seed makes the noise burst the same on every call.
        var rng = new Random(42);
        for (var i = 0; i < samples; i++)
        {
            var t = i / (float)SampleRate;
            var env = MathF.Exp(-t * 18f);
            var noise = (rng.NextSingle() * 2f - 1f) * env * volume;
            var tone = MathF.Sin(2f * MathF.PI * 180f * t) * env * volume * 0.25f;
            WriteSample(data, i, (short)((noise + tone) * short.MaxValue));
        }

        return new SoundEffect(data, SampleRate, AudioChannels.Mono);
    }

    public static SoundEffect CreateSiteAmbientHum(float volume = 0.12f)
    {
        var duration = 4f;
        var samples = (int)(duration * SampleRate);
        var data = new byte[samples * 2];
        var rng = new Random(96);
        for (var i = 0; i < samples; i++)
        {
            var t = i / (float)SampleRate;
            // With the default volume, the peak is at most (0.35+0.22+0.15+0.08)×0.12 ≈ 0.096 of
            // full scale, so the short cast stays in range.
            var low = MathF.Sin(2f * MathF.PI * 50f * t) * 0.35f;
            var mid = MathF.Sin(2f * MathF.PI * 90f * t) * 0.22f;
            var upper = MathF.Sin(2f * MathF.PI * 120f * t) * 0.15f;
            var noise = (rng.NextSingle() * 2f - 1f) * 0.08f;
            var sample = (short)((low + mid + upper + noise) * volume * short.MaxValue);
            WriteSample(data, i, sample);
        }

        return new SoundEffect(data, SampleRate, AudioChannels.Mono);
    }

    public static SoundEffect CreateLczAmbientLoop(float volume = 0.11f)
    {
        var duration = 5f;
        var samples = (int)(duration * SampleRate);
        var data = new byte[samples * 2];
        var rng = new Random(120);
        for (var i = 0; i < samples; i++)
        {
            var t = i / (float)SampleRate;
            var low = MathF.Sin(2f * MathF.PI * 70f * t) * 0.28f;
            var mid = MathF.Sin(2f * MathF.PI * 140f * t) * 0.18f;
            // At 0.35 Hz this term is a slow swell rather than a pitch, and it covers about 1.75
            // cycles over the 5 s buffer.
            var upper = MathF.Sin(2f * MathF.PI * 0.35f * t) * 0.06f;
            var noise = (rng.NextSingle() * 2f - 1f) * 0.06f;
            var sample = (short)((low + mid + upper + noise) * volume * short.MaxValue);
            WriteSample(data, i, sample);
        }

        return new SoundEffect(data, SampleRate, AudioChannels.Mono);
    }

    public static SoundEffect CreateHczAmbientLoop(float volume = 0.13f)
    {
        var duration = 6f;
        var samples = (int)(duration * SampleRate);
        var data = new byte[samples * 2];
        var rng = new Random(220);
        for (var i = 0; i < samples; i++)
        {
            var t = i / (float)SampleRate;
            var low = MathF.Sin(2f * MathF.PI * 45f * t) * 0.38f;
            var mid = MathF.Sin(2f * MathF.PI * 90f * t) * 0.2f;
            // t % 2.4 restarts the decay every 2.4 s, so the 320 Hz blip sounds at 0, 2.4 and 4.8
            // s in the 6 s buffer.
            var pulse = MathF.Sin(2f * MathF.PI * 320f * t) * MathF.Exp(-(t % 2.4f) * 8f) * 0.04f;
            var noise = (rng.NextSingle() * 2f - 1f) * 0.07f;
            var sample = (short)((low + mid + pulse + noise) * volume * short.MaxValue);
            WriteSample(data, i, sample);
        }

        return new SoundEffect(data, SampleRate, AudioChannels.Mono);
    }

    public static SoundEffect CreateAdminAmbientLoop(float volume = 0.1f)
    {
        var duration = 4.5f;
        var samples = (int)(duration * SampleRate);
        var data = new byte[samples * 2];
        var rng = new Random(310);
        for (var i = 0; i < samples; i++)
        {
            var t = i / (float)SampleRate;
            var hum = MathF.Sin(2f * MathF.PI * 80f * t) * 0.25f;
            var mid = MathF.Sin(2f * MathF.PI * 160f * t) * 0.12f;
            // Noise gain rises from 0.008 to 0.03 only while the 2.1 Hz sine is above 0.92, which
            // gives short crackle bursts about twice a second.
            var noise = (rng.NextSingle() * 2f - 1f) * (MathF.Sin(2f * MathF.PI * 2.1f * t) > 0.92f ? 0.03f : 0.008f);
            var sample = (short)((hum + mid + noise) * volume * short.MaxValue);
            WriteSample(data, i, sample);
        }

        return new SoundEffect(data, SampleRate, AudioChannels.Mono);
    }

    public static SoundEffect CreateGateOpenHeavy(float weight = 1f, float volume = 0.42f)
    {
        var duration = 0.72f;
        var samples = (int)(duration * SampleRate);
        var data = new byte[samples * 2];
        // Weight is clamped to 0.5–1.2 only for loudness, while the pitch terms below use the
        // unclamped weight; at weight 1 the gain is 0.42, the rumble 46 Hz and the clank 480 Hz.
        var gain = volume * Math.Clamp(weight, 0.5f, 1.2f);
        for (var i = 0; i < samples; i++)
        {
            var t = i / (float)SampleRate;
            var env = MathF.Exp(-t * 4.5f);
            var low = MathF.Sin(2f * MathF.PI * (38f + weight * 8f) * t) * env * 0.55f;
            var clank = MathF.Sin(2f * MathF.PI * (420f + weight * 60f) * t) * MathF.Exp(-t * 18f) * 0.45f;
            var sample = (short)((low + clank) * gain * short.MaxValue);
            WriteSample(data, i, sample);
        }

        return new SoundEffect(data, SampleRate, AudioChannels.Mono);
    }

    public static SoundEffect CreateGateCloseHeavy(float weight = 1f, float volume = 0.44f)
    {
        var duration = 0.85f;
        var samples = (int)(duration * SampleRate);
        var data = new byte[samples * 2];
        // At weight 1 the thud is 65 Hz, the lock tone 1000 Hz, and the gain 0.44.
        var gain = volume * Math.Clamp(weight, 0.5f, 1.2f);
        for (var i = 0; i < samples; i++)
        {
            var t = i / (float)SampleRate;
            var thud = MathF.Sin(2f * MathF.PI * (55f + weight * 10f) * t) * MathF.Exp(-t * 6f) * 0.6f;
            var lockTone = MathF.Sin(2f * MathF.PI * (880f + weight * 120f) * t) * MathF.Exp(-t * 12f) * 0.25f;
            var sample = (short)((thud + lockTone) * gain * short.MaxValue);
            WriteSample(data, i, sample);
        }

        return new SoundEffect(data, SampleRate, AudioChannels.Mono);
    }

    /// <summary>Low heartbeat for critical-state pressure.</summary>
    public static SoundEffect CreateDistressHeartbeat(float volume = 0.04f)
    {
        var duration = 1.2f;
        var samples = (int)(duration * SampleRate);
        var data = new byte[samples * 2];
        for (var i = 0; i < samples; i++)
        {
            var t = i / (float)SampleRate;
            // The 0.6 s period gives two beats in the 1.2 s buffer; each rises linearly for 80 ms,
            // then falls linearly to zero over 520 ms.
            var beat = t % 0.6f;
            var env = beat < 0.08f ? beat / 0.08f : MathF.Max(0f, 1f - (beat - 0.08f) / 0.52f);
            // The overall exp(-0.8t) decay makes the second beat quieter: at its peak (t = 0.68 s)
            // the factor is about 0.58.
            env *= MathF.Exp(-t * 0.8f);
            var tone = MathF.Sin(2f * MathF.PI * 38f * t) * env * volume;
            WriteSample(data, i, (short)(tone * short.MaxValue));
        }

        return new SoundEffect(data, SampleRate, AudioChannels.Mono);
    }

    /// <summary>
    /// Linear 12 ms fade-in and 40 ms fade-out, which soften the tone edges. The attack test comes
    /// first, so a 0.05 s tone returns 0.917 at t = 0.011 and then switches to release, giving
    /// (0.05−0.012)/0.04 = 0.95 at t = 0.012.
    /// </summary>
    private static float GetAttackReleaseEnvelope(float t, float duration)
    {
        const float attack = 0.012f;
        const float release = 0.04f;
        if (t < attack)
            return t / attack;
        if (t > duration - release)
            return MathF.Max(0f, (duration - t) / release);

        return 1f;
    }

    /// <summary>
    /// index counts samples, not bytes; the low byte is stored first (little-endian), as 16-bit PCM
    /// for SoundEffect requires.
    /// </summary>
    private static void WriteSample(byte[] data, int index, short sample)
    {
        data[index * 2] = (byte)(sample & 0xFF);
        data[index * 2 + 1] = (byte)((sample >> 8) & 0xFF);
    }
}

public interface ICassieAlertMixSource
{
    /// <summary>
    /// Nullable, so an implementer can report that no priority is active.
    /// </summary>
    CassiePriority? ActiveHighestPriority { get; }

    void UpdateMix(float deltaSeconds);
}
