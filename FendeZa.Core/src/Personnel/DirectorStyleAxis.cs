namespace FendeZa.Core.Personnel;

public enum DirectorStyleAxis
{
    Pragmatic = 0,
    Ethical = 1,
    Aggressive = 2,
    Bureaucratic = 3,
}
