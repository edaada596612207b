/*
 * Protocol presets; FoundationStandard is zero, the value of an unset preset.
 */
namespace FendeZa.Core.Cassie;

public enum CassieProtocolPreset
{
    FoundationStandard = 0,
    Conservative = 1,
    SuggestOnly = 2,
}
