using YamlDotNet.Serialization;

namespace FendeZa.Core.Simulation;

/// <summary>Authored oral statement path under Display.Hearings.</summary>
public enum EthicsHearingStatement
{
    /// <summary>
    /// FullCooperation is zero and so is the default statement.
    /// </summary>
    FullCooperation = 0,
    ProceduralDefense,
    NecessityDefense,
    ChallengeAuthority
}
