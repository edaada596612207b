namespace FendeZa.Rendering;

/// <summary>Placement rule for SDSCP-style map overlay labels.</summary>
public enum MapLabelKind
{
    /// <summary>Anchored at bounds top-left (default hologram label).</summary>
    TopLeft,

    /// <summary>Centered inside bounds (e.g. room catalogue names).</summary>
    CenteredInBounds,

    /// <summary>Centered above the inner tile area with black background.</summary>
    AboveCenter,

    /// <summary>Below bounds, left-aligned, no background.</summary>
    BelowLeft,

    /// <summary>Below placement preview, no background.</summary>
    PreviewBelow
}
