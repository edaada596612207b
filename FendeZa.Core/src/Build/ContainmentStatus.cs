/*
 * Three containment states; Empty is zero, so a new value starts as Empty.
 */
namespace FendeZa.Core.Build;

public enum ContainmentStatus
{
    Empty = 0,
    Secure = 1,
    Breach = 2,
}
