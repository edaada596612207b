/*
 * Maps a room id to a stored geothermal efficiency value.
 */
namespace FendeZa.Core.Save;

public sealed class GeothermalEfficiencySave
{
    public Guid RoomId { get; set; }
    public float Efficiency { get; set; }
}
