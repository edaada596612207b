/*
 * Command categories kept as string constants; matching them with == is case-sensitive, so
 * "manual" is not Manual.
 */
namespace FendeZa.Core.Cassie;

public static class CassieCommandCategory
{
    public const string Announcement = "Announcement";
    public const string AutoResponse = "AutoResponse";
    public const string Manual = "Manual";
    public const string Protocol = "Protocol";
    public const string Deception = "Deception";
}
