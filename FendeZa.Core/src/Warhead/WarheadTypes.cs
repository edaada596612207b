using System.Diagnostics.CodeAnalysis;
using System.Linq;
using FendeZa.Core.SerpentsHand;
using FendeZa.Core.Simulation;
using FendeZa.Core.Simulation.Combat;

namespace FendeZa.Core.Warhead;

/// <summary>
/// Design doc taxonomy — roster data wins when loaded; enum keeps save IDs stable.
/// </summary>
public enum WarheadType
{
    /// <summary>
    /// Saves rely on these numbers, so add new types only at the end.
    /// </summary>
    Alpha = 0,
    Beta,
    Gamma,
    Omega,
    Delta,
    Zeta,
    Lambda,
    Sigma,
    /// <summary>Omicron — delayed fixed-charge trigger (doctrine-extensions Part III).</summary>
    Omicron
}

/// <summary>rw-v1 §5.2 — scope from roster.</summary>
public enum WarheadDetonationScope
{
    /// <summary>
    /// FullUnderground is zero and so is the default scope. Add new scopes at the end.
    /// </summary>
    FullUnderground = 0,
    Floor,
    Sector,
    CellAdjacent,
    AllLooseScp,
    /// <summary>OW-1 single-site kill at agent epicentre (cm-demo).</summary>
    SingleTarget,
    /// <summary>OH-6 kill all entities with catScopeTag.</summary>
    InfoHazard,
    /// <summary>OB-7 kill all entities with catScopeTag within 1 cell of epicentre.</summary>
    BioHazard,
    /// <summary>OA-14 kill all entities in catScopeTags (defeats Keter-class).</summary>
    Apollyon
}
