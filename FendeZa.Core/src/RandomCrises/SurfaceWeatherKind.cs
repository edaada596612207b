/*
 * Surface weather kinds; None = 0 is the unset default.
 */
using YamlDotNet.Serialization;

namespace FendeZa.Core.RandomCrises;

public enum SurfaceWeatherKind
{
    None = 0,
    HeavyRain,
    Heatwave
}
