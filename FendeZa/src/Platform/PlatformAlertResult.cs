/*
 * Two-way answer from a platform alert: No or Yes.
 */
namespace FendeZa.Platform;

public enum PlatformAlertResult
{
    No,
    Yes
}
