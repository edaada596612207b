// Stand-in for SherpaOnnx's offline TTS configuration (OfflineTtsConfig, OfflineTtsModelConfig,
// OfflineTtsVitsModelConfig): only the fields the game sets. The stand-in engine reads the voice
// folder (the parent of DataDir, whose name is the locale) and LengthScale; the rest are kept as given.
namespace SherpaOnnx;

public sealed class OfflineTtsConfig
{
    public OfflineTtsModelConfig Model { get; set; } = new();

    public int MaxNumSentences { get; set; } = 1;
}

public sealed class OfflineTtsModelConfig
{
    public OfflineTtsVitsModelConfig Vits { get; set; } = new();

    public int NumThreads { get; set; } = 1;

    public string Provider { get; set; } = "cpu";
}

public sealed class OfflineTtsVitsModelConfig
{
    /// <summary>Path of the model file (*.onnx); the stand-in only requires that it exists.</summary>
    public string Model { get; set; } = "";

    /// <summary>Path of tokens.txt; the stand-in only requires that it exists.</summary>
    public string Tokens { get; set; } = "";

    /// <summary>The espeak-ng-data folder; its parent folder is handed to espeak-ng as its data path.</summary>
    public string DataDir { get; set; } = "";

    public float NoiseScale { get; set; } = 0.667f;

    public float NoiseScaleW { get; set; } = 0.8f;

    /// <summary>Above 1 speaks slower, below 1 faster.</summary>
    public float LengthScale { get; set; } = 1f;
}
