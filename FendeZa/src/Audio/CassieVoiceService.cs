/*
 * Speaks CASSIE announcements with an offline Sherpa-ONNX VITS synthesizer loaded from a
 * per-locale voices folder, and falls back to a procedural stinger when synthesis is off or
 * unavailable. Configure finds the voices root and loads the model; Enqueue and PlayPreview push
 * (tier, text) items onto a concurrent queue and start a background worker. The worker dequeues an
 * item, synthesizes it under _ttsLock, converts the float samples into a 16-bit mono WAV held in
 * memory and plays it through SoundEffect. ReinitializeLocale and Dispose take the same lock, so
 * the synthesizer is swapped or freed only between lines. _settings is written by callers and read
 * on the worker thread.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Xna.Framework.Audio;
using SherpaOnnx;
using FendeZa.Core.Cassie;
using FendeZa.Settings;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("FendeZa.Tests")]

namespace FendeZa.Audio;

/// <summary>CASSIE 公告：Sherpa-ONNX 离线合成（无网络）。</summary>
public sealed class CassieVoiceService : IDisposable
{
    /// <summary>
    /// Null until TryInitializeSherpa succeeds; IsSherpaAvailable reports exactly this.
    /// </summary>
    private OfflineTts? _tts;
    /// <summary>
    /// Held while the worker synthesizes and while the synthesizer is replaced or disposed, so it
    /// is never freed under a running Generate call.
    /// </summary>
    private readonly object _ttsLock = new();
    private Thread? _worker;
    /// <summary>
    /// Volatile so that the worker sees Dispose's false without taking a lock; it is checked once
    /// per loop pass, so a line already being synthesized finishes first.
    /// </summary>
    private volatile bool _running;
    /// <summary>
    /// Filled from caller threads and drained by the single worker or by ClearQueue.
    /// </summary>
    private readonly ConcurrentQueue<(CassieVoiceTier Tier, string Text)> _queue = new();
    private string? _initError;
    private string? _voicesRoot;
    /// <summary>
    /// Latest settings from any public call; the worker skips items while it is null and reads the
    /// voice volume from it at playback.
    /// </summary>
    private GameSettings? _settings;

    /// <summary>
    /// Raised on the worker thread with each synthesized line's samples and sample rate, before
    /// they are played (lets tests see the synthesis without a sound device).
    /// </summary>
    internal event Action<float[], int>? Synthesized;

    public bool IsSherpaAvailable => _tts is not null;
    public string? InitError => _initError;
    public string? VoicesRoot => _voicesRoot;

    public void Configure(string gameRoot, GameSettings settings)
    {
        _settings = settings;
        // Once a synthesizer exists, later calls only replace the settings; while it is null, each
        // call resolves the root again and retries loading.
        if (_tts is not null)
            return;

        _voicesRoot = ResolveVoicesRoot(gameRoot);
        TryInitializeSherpa(settings.CassieVoiceLocale);
    }

    public void UpdateSettings(GameSettings settings)
    {
        _settings = settings;
    }

    /// <summary>模型文件是否已就绪。</summary>
    public bool IsLocaleModelReady(string locale)
    {
        // Runs the same file checks as TryInitializeSherpa without loading anything: a locale
        // folder holding at least one .onnx file, tokens.txt and an espeak-ng-data folder.
        if (_voicesRoot is null)
            return false;

        var dir = Path.Combine(_voicesRoot, locale);
        if (!Directory.Exists(dir))
            return false;

        var onnx = Directory.GetFiles(dir, "*.onnx").FirstOrDefault();
        if (onnx is null)
            return false;

        var tokens = Path.Combine(dir, "tokens.txt");
        var espeak = Path.Combine(dir, "espeak-ng-data");
        return File.Exists(tokens) && Directory.Exists(espeak);
    }

    public void ReinitializeLocale(string locale)
    {
        // Under the lock, so the worker is never inside Generate while the old synthesizer is
        // disposed; lines queued for the old locale are dropped. If loading fails, _tts stays
        // null, InitError is set and later lines use the stinger.
        lock (_ttsLock)
        {
            _tts?.Dispose();
            _tts = null;
            _initError = null;
            ClearQueue();
            TryInitializeSherpa(locale);
        }
    }

    public void PlayPreview(GameSettings settings)
    {
        _settings = settings;
        var text = CassieMessageCatalog.GetPreviewLine(settings.CassieVoiceLocale);
        // The preview skips the CassieVoiceEnabled and tier checks that Enqueue applies.
        if (settings.CassieSyntheticVoiceEnabled && IsSherpaAvailable)
        {
            _queue.Enqueue((CassieVoiceTier.Info, text));
            EnsureWorker();
            return;
        }

        PlayTierStinger(CassieVoiceTier.Info, settings);
    }

    public void Enqueue(CassieAnnouncement announcement, GameSettings settings)
    {
        if (!settings.CassieVoiceEnabled)
            return;

        var tier = CassieVoiceTierMapping.FromPriority(announcement.Priority);
        if (!settings.IsVoiceTierEnabled(tier))
            return;

        _settings = settings;

        if (settings.CassieSyntheticVoiceEnabled && IsSherpaAvailable)
        {
            // A Critical line drops every pending line so it is spoken next; a line already being
            // synthesized still plays.
            if (tier == CassieVoiceTier.Critical)
                ClearQueue();

            var text = announcement.Message;
            // The localized message replaces the raw one only when the catalog provides it.
            if (CassieMessageCatalog.TryLocalizeAnnouncement(announcement, settings.CassieVoiceLocale, out var localized))
                text = localized.Message;

            _queue.Enqueue((tier, text));
            EnsureWorker();
            return;
        }

        // The fallback stinger plays on the caller's thread.
        PlayTierStinger(tier, settings);
    }

    public void Dispose()
    {
        _running = false;
        // Waits at most 500 ms for the worker; if it is still synthesizing, the lock below blocks
        // until that Generate returns before the synthesizer is freed.
        _worker?.Join(500);
        lock (_ttsLock)
        {
            _tts?.Dispose();
            _tts = null;
        }
    }

    private void EnsureWorker()
    {
        // After Dispose the worker exits its loop, so the next queued line starts a new thread and
        // sets _running again.
        if (_worker is { IsAlive: true })
            return;

        _running = true;
        _worker = new Thread(WorkerLoop) { IsBackground = true, Name = "CassieVoice" };
        _worker.Start();
    }

    private void WorkerLoop()
    {
        while (_running)
        {
            if (!_queue.TryDequeue(out var item))
            {
                // Polls every 20 ms while idle instead of blocking, which lets the loop notice
                // _running turning false.
                Thread.Sleep(20);
                continue;
            }

            lock (_ttsLock)
            {
                // Leaving here discards the dequeued item; it is not put back on the queue.
                if (_tts is null || _settings is null)
                    continue;

                try
                {
                    // Generate with speed 1 and speaker id 0.
                    var audio = _tts.Generate(item.Text, 1f, 0);
                    Synthesized?.Invoke(audio.Samples, audio.SampleRate);
                    // Playback starts while the lock is still held; PlayPcm returns once Play has
                    // started, not when the sound ends.
                    PlayPcm(audio.Samples, audio.SampleRate, item.Tier);
                    audio.Dispose();
                }
                catch (Exception ex)
                {
                    // A failed line is only logged; the worker carries on with the next item.
                    Console.WriteLine("[CASSIE 语音] 合成失败：" + ex.Message);
                }
            }
        }
    }

    private void PlayPcm(float[] samples, int sampleRate, CassieVoiceTier tier)
    {
        if (_settings is null || samples.Length == 0)
            return;

        var volume = _settings.CassieVoiceVolume;
        var pcm = new byte[samples.Length * 2];

        for (var i = 0; i < samples.Length; i++)
        {
            // E.g. sample 0.5 at volume 0.8 gives 0.5 × 0.8 × 32767 = 13106.8, truncated to 13106;
            // the clamp keeps results within short range for volumes up to 1.
            var sample = (short)(Math.Clamp(samples[i], -1f, 1f) * volume * 32767f);
            // Little-endian order: the low byte first, then the high byte.
            pcm[i * 2] = (byte)(sample & 0xFF);
            pcm[i * 2 + 1] = (byte)((sample >> 8) & 0xFF);
        }

        using var stream = BuildWavStream(pcm, sampleRate);
        // The volume scales the samples and is also passed to Play, so a setting of 0.8 yields
        // about 0.64 of full scale.
        SoundEffect.FromStream(stream).Play(volume, 0f, 0f);
    }

    private static System.IO.MemoryStream BuildWavStream(byte[] pcmData, int sampleRate)
    {
        // Header fields for 16-bit mono PCM: bytes per second = rate × 2 and block align = 2; e.g.
        // 22050 Hz gives 44100 bytes per second.
        var byteRate = sampleRate * 16 / 8;
        var blockAlign = 1 * 16 / 8;
        var memory = new System.IO.MemoryStream(44 + pcmData.Length);
        using (var writer = new System.IO.BinaryWriter(memory, Encoding.UTF8, leaveOpen: true))
        {
            writer.Write(Encoding.ASCII.GetBytes("RIFF"));
            // RIFF size is the whole file minus its first 8 bytes: 4 for "WAVE", 24 for the fmt
            // chunk and 8 for the data header, plus the samples.
            writer.Write(36 + pcmData.Length);
            writer.Write(Encoding.ASCII.GetBytes("WAVE"));
            writer.Write(Encoding.ASCII.GetBytes("fmt "));
            // A 16-byte fmt chunk, format 1 (PCM), 1 channel.
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)1);
            writer.Write(sampleRate);
            writer.Write(byteRate);
            writer.Write((short)blockAlign);
            writer.Write((short)16);
            writer.Write(Encoding.ASCII.GetBytes("data"));
            writer.Write(pcmData.Length);
            writer.Write(pcmData);
            // Rewound so FromStream reads from the header; leaveOpen keeps the stream usable after
            // the writer is disposed.
            memory.Position = 0;
            return memory;
        }
    }

    private void PlayTierStinger(CassieVoiceTier tier, GameSettings settings)
    {
        // The fallback stinger is created for each call and left to the collector, since
        // disposing it would stop the sound that Play has just started.
        var effect = tier switch
        {
            CassieVoiceTier.Warning => ProceduralSound.CreateWarningAlert(0.42f),
            CassieVoiceTier.Critical => ProceduralSound.CreateCriticalAlert(0.52f),
            _ => ProceduralSound.CreateAttentionAlert(0.38f)
        };
        effect.Play(settings.CassieVoiceVolume, 0f, 0f);
    }

    private void ClearQueue()
    {
        while (_queue.TryDequeue(out _)) { }
    }

    private void TryInitializeSherpa(string locale)
    {
        // Each failed check records a message in InitError and leaves _tts null; later checks are
        // skipped.
        if (_voicesRoot is null)
        {
            _initError = "未找到 voices 目录";
            return;
        }

        var voiceDir = Path.Combine(_voicesRoot, locale);
        if (!Directory.Exists(voiceDir))
        {
            _initError = $"未找到 {locale} 语音模型目录";
            return;
        }

        // When several .onnx files exist, the first one returned by GetFiles is used.
        var onnx = Directory.GetFiles(voiceDir, "*.onnx").FirstOrDefault();
        if (onnx is null)
        {
            _initError = $"未找到 {locale} 语音模型（*.onnx）";
            return;
        }

        var tokens = Path.Combine(voiceDir, "tokens.txt");
        var espeakDataDir = Path.Combine(voiceDir, "espeak-ng-data");
        if (!File.Exists(tokens) || !Directory.Exists(espeakDataDir))
        {
            _initError = "缺少 tokens.txt 或 espeak-ng-data";
            return;
        }

        try
        {
            // One CPU thread, and at most one sentence per synthesis batch.
            var config = new OfflineTtsConfig
            {
                Model = new OfflineTtsModelConfig
                {
                    Vits = new OfflineTtsVitsModelConfig
                    {
                        Model = onnx,
                        Tokens = tokens,
                        DataDir = espeakDataDir,
                        NoiseScale = 0.667f,
                        NoiseScaleW = 0.8f,
                        LengthScale = 1.0f
                    },
                    NumThreads = 1,
                    Provider = "cpu"
                },
                MaxNumSentences = 1
            };

            _tts = new OfflineTts(config);
        }
        catch (Exception ex)
        {
            _initError = ex.Message;
            _tts = null;
        }
    }

    private static string? ResolveVoicesRoot(string gameRoot)
    {
        // Takes the first candidate folder that exists, in this order: game root, application
        // base, then Content under the application base.
        return new[]
        {
            Path.Combine(gameRoot, "voices"),
            Path.Combine(AppContext.BaseDirectory, "voices"),
            Path.Combine(AppContext.BaseDirectory, "Content", "voices")
        }.FirstOrDefault(Directory.Exists);
    }
}
