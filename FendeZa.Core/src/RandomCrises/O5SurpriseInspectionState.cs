/*
 * Holds the mutable data of an O5 surprise inspection: its active flag, start and expiry minutes,
 * cooldown day, KPI ids, and breach and research-point figures captured at the start. A value of
 * -1 marks unset minutes and days, and Reset restores every field to its default, including the
 * cooldown.
 */
using System.Collections.Generic;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.RandomCrises;

public sealed class O5SurpriseInspectionState
{
    public bool Active { get; set; }
    public long StartedMinute { get; set; } = -1;
    public long ExpiresMinute { get; set; } = -1;
    public int CooldownUntilDay { get; set; } = -1;
    public List<string> KpiIds { get; } = new();
    public int BreachCountAtStart { get; set; }
    public int ResearchPointsAtStart { get; set; }
    public long LastReminderMinute { get; set; } = -1;
    public bool StartMailSent { get; set; }

    public void Reset()
    {
        Active = false;
        StartedMinute = -1;
        ExpiresMinute = -1;
        CooldownUntilDay = -1;
        KpiIds.Clear();
        BreachCountAtStart = 0;
        ResearchPointsAtStart = 0;
        LastReminderMinute = -1;
        StartMailSent = false;
    }
}
