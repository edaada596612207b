using System;

namespace FendeZa.Core.Simulation;

public enum PollutionSource
{
    /// <summary>
    /// No explicit values; add new sources at the end.
    /// </summary>
    Demolition,
    BreachContamination,
    HazardousWaste,
    DClassTest,
    /// <summary>Single-epicentre nuclear detonation fallout (NRW rw-v1 §8.2).</summary>
    NuclearFallout,
    /// <summary>SCP/epidemic chemical release — PT/FB seal (doctrine Part IX).</summary>
    ChemicalContamination
}
