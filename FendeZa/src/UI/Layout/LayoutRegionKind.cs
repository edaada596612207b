namespace FendeZa.UI.Layout;

/// <summary>
/// Panel is zero and is what an unset region kind selects.
/// </summary>
public enum LayoutRegionKind
{
    Panel,
    Button,
    Label,
    Chrome,
    ScrollBody,
    /// <summary>Invisible hit target (log scroll, grid bounds, zone).</summary>
    HitOnly
}
