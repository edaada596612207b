/*
 * Three site floors ordered by value, from Surface at 0 to Deep at 2.
 */
namespace FendeZa.Core.Build;

public enum SiteFloor
{
    Surface = 0,
    Middle = 1,
    Deep = 2,
}
