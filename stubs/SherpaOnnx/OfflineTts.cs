// Stand-in for SherpaOnnx's OfflineTts and OfflineTtsGeneratedAudio (the sherpa-onnx native TTS
// engine, which no registry here serves). Instead of running the VITS model it hands the text to
// Debian's espeak-ng, with the voice named by the locale folder that holds the model
// (voices/<locale>/), and returns the samples of the WAV that espeak-ng writes.
using System.Diagnostics;
using System.Text;

namespace SherpaOnnx;

public sealed class OfflineTts : IDisposable
{
    /// <summary>espeak-ng's speaking rate (words per minute) at speed 1 and LengthScale 1.</summary>
    private const int BaseWordsPerMinute = 175;

    private readonly string _voice;
    private readonly string _dataPath;
    private readonly float _lengthScale;
    private bool _disposed;

    public OfflineTts(OfflineTtsConfig config)
    {
        var vits = config.Model.Vits;
        if (!File.Exists(vits.Model))
            throw new FileNotFoundException("model not found", vits.Model);
        if (!File.Exists(vits.Tokens))
            throw new FileNotFoundException("tokens not found", vits.Tokens);
        if (!Directory.Exists(vits.DataDir))
            throw new DirectoryNotFoundException("espeak-ng data not found: " + vits.DataDir);

        var voiceDir = Path.GetDirectoryName(Path.GetFullPath(vits.Model))!;
        _voice = Path.GetFileName(voiceDir);
        _dataPath = Path.GetDirectoryName(Path.GetFullPath(vits.DataDir).TrimEnd(Path.DirectorySeparatorChar))!;
        _lengthScale = vits.LengthScale > 0f ? vits.LengthScale : 1f;
    }

    public OfflineTtsGeneratedAudio Generate(string text, float speed, int speakerId)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        var wordsPerMinute = (int)Math.Round(BaseWordsPerMinute * (speed > 0f ? speed : 1f) / _lengthScale);

        var start = new ProcessStartInfo("espeak-ng")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            StandardInputEncoding = new UTF8Encoding(false),
        };
        start.ArgumentList.Add("--stdout");
        start.ArgumentList.Add("--path=" + _dataPath);
        start.ArgumentList.Add("-v");
        start.ArgumentList.Add(_voice);
        start.ArgumentList.Add("-s");
        start.ArgumentList.Add(wordsPerMinute.ToString(System.Globalization.CultureInfo.InvariantCulture));

        using var process = Process.Start(start)
            ?? throw new InvalidOperationException("espeak-ng could not be started");
        var errors = process.StandardError.ReadToEndAsync();
        process.StandardInput.Write(text);
        process.StandardInput.Close();

        using var wav = new MemoryStream();
        process.StandardOutput.BaseStream.CopyTo(wav);
        process.WaitForExit();
        if (process.ExitCode != 0)
            throw new InvalidOperationException("espeak-ng failed: " + errors.Result.Trim());

        return OfflineTtsGeneratedAudio.FromWav(wav.ToArray());
    }

    public void Dispose() => _disposed = true;
}

public sealed class OfflineTtsGeneratedAudio : IDisposable
{
    private OfflineTtsGeneratedAudio(float[] samples, int sampleRate)
    {
        Samples = samples;
        SampleRate = sampleRate;
    }

    /// <summary>Mono samples in [-1, 1].</summary>
    public float[] Samples { get; private set; }

    public int SampleRate { get; }

    public void Dispose() => Samples = [];

    /// <summary>
    /// Reads a 16-bit PCM WAV. espeak-ng writing to a pipe leaves the RIFF and data sizes at a
    /// placeholder, so the data chunk is read up to the end of the bytes when its size runs past them.
    /// </summary>
    internal static OfflineTtsGeneratedAudio FromWav(byte[] wav)
    {
        if (wav.Length < 12 || Encoding.ASCII.GetString(wav, 0, 4) != "RIFF" || Encoding.ASCII.GetString(wav, 8, 4) != "WAVE")
            throw new InvalidDataException("espeak-ng did not return a WAV");

        int sampleRate = 0, channels = 1, bits = 0;
        var offset = 12;
        while (offset + 8 <= wav.Length)
        {
            var id = Encoding.ASCII.GetString(wav, offset, 4);
            var size = BitConverter.ToInt32(wav, offset + 4);
            var body = offset + 8;
            if (id == "fmt ")
            {
                channels = BitConverter.ToInt16(wav, body + 2);
                sampleRate = BitConverter.ToInt32(wav, body + 4);
                bits = BitConverter.ToInt16(wav, body + 14);
            }
            else if (id == "data")
            {
                if (bits != 16 || channels < 1)
                    throw new InvalidDataException($"unsupported WAV: {bits}-bit, {channels} channel(s)");
                var length = size < 0 || body + size > wav.Length ? wav.Length - body : size;
                var frames = length / (2 * channels);
                var samples = new float[frames];
                for (var i = 0; i < frames; i++)
                    samples[i] = BitConverter.ToInt16(wav, body + i * 2 * channels) / 32768f;
                return new OfflineTtsGeneratedAudio(samples, sampleRate);
            }

            offset = body + size + (size & 1);
        }

        throw new InvalidDataException("WAV has no data chunk");
    }
}
