namespace FendeZa.Core.ChaosInsurgency;

/// <summary>CRD-06 poisoning shape (CI-04 §6e/§6g): Food | Medical | Water.</summary>
public enum CiPoisonCategory
{
    /// <summary>
    /// Food is 0, so it is the default category.
    /// </summary>
    Food = 0,
    Medical = 1,
    Water = 2,
    /// <summary>
    /// Aimed at the staff rather than a stock: only the illness roll, no supply lost. Never rolled
    /// at random; a saved category that cannot be read restores as this.
    /// </summary>
    SitePersonnel = 3,
}

/// <summary>CRD-12 fake-command categories (CI-04 §6h).</summary>
public enum CiPropagandaKind
{
    FakeLockdownLift = 0,
    FakeBudgetTransfer = 1,
    FakeScpTransfer = 2,
}

/// <summary>CP-02 pressure tiers (CRD-01 shape).</summary>
public enum CiPressureTier
{
    /// <summary>
    /// Tiers line up with CiBalance cutoffs: Active at 35, Critical at 55, Imminent at 75, with
    /// Latent below 35.
    /// </summary>
    Latent = 0,
    Active = 1,
    Critical = 2,
    Imminent = 3,
}

/// <summary>CRD-03 three-phase structure.</summary>
public enum CiRaidPhase
{
    /// <summary>
    /// Phases start at 1, so a default CiRaidPhase value of 0 matches no member.
    /// </summary>
    PerimeterEngagement = 1,
    CoordinatedBreach = 2,
    GateContention = 3,
}

/// <summary>CRD-08 CP-04 deduction depth.</summary>
public enum CiReviewDepth
{
    None = 0,
    BackgroundCheck = 1,
    CommMonitoring = 2,
    Interrogation = 3,
}

/// <summary>Player-initiated CP-02/CP-04 review choice (runtime value = depth).</summary>
public enum CiReviewMode
{
    /// <summary>
    /// Same numbers as CiReviewDepth, with InterrogationPending at 3 in place of Interrogation.
    /// </summary>
    None = 0,
    BackgroundCheck = 1,
    CommMonitoring = 2,
    InterrogationPending = 3,
}
