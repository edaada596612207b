/*
 * Pairs a room id with a UPS reserve measured in minutes.
 */
namespace FendeZa.Core.Save;

public sealed class KeterUpsSave
{
    public Guid RoomId { get; set; }
    public float Minutes { get; set; }
}
