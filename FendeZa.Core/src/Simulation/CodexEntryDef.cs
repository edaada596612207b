namespace FendeZa.Core.Simulation;

/// <summary>条目阅读展示模式。</summary>
#if DUPLICATE_COPY // a second declaration of this type; the built one is named in the README
public enum CodexDisplayMode
{
    /// <summary>正常排版。</summary>
    Standard,
    /// <summary>损毁效果。</summary>
    Corrupted,
    /// <summary>glitch 效果。</summary>
    Glitch
}
#endif

/// <summary>档案条目定义。</summary>
public sealed record CodexEntryDef(
    string Id,
    string Title,
    string Classification,
    string Body,
    string UnlockHint,
    CodexDisplayMode DisplayMode = CodexDisplayMode.Standard,
    bool RequiresMemeticAck = false);
