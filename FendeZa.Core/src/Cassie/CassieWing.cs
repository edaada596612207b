/*
 * Wing selector; All is zero, so an unset wing reads as All.
 */
namespace FendeZa.Core.Cassie;

public enum CassieWing
{
    All = 0,
    East = 1,
    West = 2,
}
