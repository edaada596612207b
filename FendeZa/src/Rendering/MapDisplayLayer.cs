namespace FendeZa.Rendering;

/// <summary>Selects which containment-map tint overlay (if any) renders in the viewport.</summary>
public enum MapDisplayLayer
{
    /// <summary>
    /// First member, so an unset value selects Default.
    /// </summary>
    Default,
    Power,
    Threat,
    PersonnelVitals
}
