
/*
 * Compile-time string constants naming research tree nodes as dotted ids.
 */
namespace FendeZa.Core.Research;

public static class AppliedResearchNodeIds
{
    public const string AdvancedUps = "tech.applied.ups.advanced";
    public const string EnhancedAcoustic = "tech.applied.acoustic.enhanced";
    /// <summary>
    /// SeniorBio, SeniorCounter and Mechanical use the tech.senior prefix, while the other five ids
    /// use tech.applied.
    /// </summary>
    public const string SeniorBio = "tech.senior.bio";
    public const string SeniorCounter = "tech.senior.counter";
    public const string Mechanical = "tech.senior.mechanical";
    public const string FleshSynthesis = "tech.applied.flesh.synthesis";
    public const string AwcyMemeticSample = "tech.applied.awcy.memetic";
    public const string RealityAnchor = "tech.applied.reality.anchor";
}
