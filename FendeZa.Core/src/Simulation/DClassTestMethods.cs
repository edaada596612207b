
/*
 * String identifiers for D-class test methods, the volunteer audit threshold, and the related tech
 * ids.
 */
namespace FendeZa.Core.Simulation;

public static class DClassTestMethods
{
    /// <summary>
    /// Each method id equals its constant's name; for example, LiveDClass is "LiveDClass".
    /// </summary>
    public const string LiveDClass = "LiveDClass";
    public const string RemoteProxy = "RemoteProxy";
    public const string VolunteerStaff = "VolunteerStaff";

    /// <summary>Minimum clearance-0 audit to reduce volunteer lab casualty severity.</summary>
    public const int VolunteerAuditThreshold = 80;

    public const string TestProtocolTechId = "tech.dclass.test.protocol";
    public const string AlternativeTestingTechId = "tech.dclass.alternative.testing";
}
