/*
 * Event categories; Unknown at zero is what an unset category reads as.
 */
namespace FendeZa.Core.Events;

public enum GameEventCategory
{
    Unknown = 0,
    Research = 1,
    Breach = 2,
    Ethics = 3,
    Finance = 4,
    Personnel = 5,
    Cassie = 6,
    Logistics = 7,
    Containment = 8,
}
