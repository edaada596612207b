namespace FendeZa.Core.RandomCrises;

public enum ConvoyAmbushChoice
{
    /// <summary>
    /// None is 0, so an unset choice is never read as an escort decision.
    /// </summary>
    None = 0,

    /// <summary>Accept ambush risk to recover PERSONNEL specimen and protect the specimen shipment (no MtfTaskForce-engagement path before the residual window).</summary>
    MtfEscort = 1,

    /// <summary>Divert back to the site; shatter timer ticks down instead.</summary>
    Reroute = 2,

    /// <summary>Abandon escort duty during the outsourced window; escort outcome is Failure. Reserved for post-foundation.</summary>
    AbandonEscort = 3,
}

public enum DreamMemeticChoice
{
    /// <summary>
    /// None is 0; the choices are 1 to 3, so an unset value picks none of them.
    /// </summary>
    None = 0,

    /// <summary>Start a mandatory rest course for the dreaming staff (existing corpus path).</summary>
    MandatoryRest = 1,

    /// <summary>Sedation (-1.5 Work Effective) routed through the sedation policy.</summary>
    SedationProtocol = 2,

    /// <summary>Haven note ignored; informal infection case continues.</summary>
    Neglect = 3,
}
