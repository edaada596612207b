/*
 * Holds the state of one dream memetic outbreak, which DreamMemeticOutbreakSystem reads and
 * updates. Reset returns every field to its idle default, including LastCooldownDay, so a caller
 * that wants to keep the cooldown must restore that field afterward.
 */
namespace FendeZa.Core.RandomCrises;

public sealed class DreamMemeticOutbreakState
{
    public bool Active { get; set; }
    public long StartedMinute { get; set; } = -1;
    public long EndsAtMinute { get; set; } = -1;
    /// <summary>
    /// A value of -1 means no outbreak has started yet, which makes the trigger skip the cooldown
    /// check.
    /// </summary>
    public int LastCooldownDay { get; set; } = -1;
    public bool StartAlertSent { get; set; }
    public bool ChoiceTaken { get; set; }
    public DreamMemeticChoice Choice { get; set; }
    public int NeglectDays { get; set; }
    public int EthicsCaseOpened { get; set; }
    public int LastBroadcastStage { get; set; }
    public int StableMentalDays { get; set; }

    public void Reset()
    {
        Active = false;
        StartedMinute = -1;
        EndsAtMinute = -1;
        LastCooldownDay = -1;
        StartAlertSent = false;
        ChoiceTaken = false;
        Choice = DreamMemeticChoice.None;
        NeglectDays = 0;
        EthicsCaseOpened = 0;
        LastBroadcastStage = 0;
        StableMentalDays = 0;
    }
}
