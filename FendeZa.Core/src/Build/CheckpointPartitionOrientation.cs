/*
 * Two checkpoint partition orientations; Vertical is zero, hence the default.
 */
namespace FendeZa.Core.Build;

public enum CheckpointPartitionOrientation
{
    Vertical = 0,
    Horizontal = 1,
}
