/*
 * Maps announcement priority to a voice tier and each tier to a colour: Attention and Warning map
 * to amber, Critical maps to red, and every other priority maps to Info and green.
 */
namespace FendeZa.Core.Cassie;

/// <summary>信息分层 → 颜色提示。</summary>
public static class CassieVoiceTierMapping
{
    public enum ColorBand
    {
        Green,
        Amber,
        Red
    }

    public static CassieVoiceTier FromPriority(CassiePriority priority) => priority switch
    {
        CassiePriority.Attention or CassiePriority.Warning => CassieVoiceTier.Warning,
        CassiePriority.Critical => CassieVoiceTier.Critical,
        _ => CassieVoiceTier.Info
    };

    public static ColorBand GetColorBand(CassieVoiceTier tier) => tier switch
    {
        CassieVoiceTier.Warning => ColorBand.Amber,
        CassieVoiceTier.Critical => ColorBand.Red,
        _ => ColorBand.Green
    };
}
