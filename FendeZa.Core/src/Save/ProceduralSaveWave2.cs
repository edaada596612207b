/*
 * Plain serializable state records with no behaviour. The only nesting is Scp398Save, which holds
 * a list of Scp398TeaGuestSave keyed by person id. Text-valued states such as "Journal423" and
 * "Calm" are kept as strings.
 */
using System;
using System.Collections.Generic;

namespace FendeZa.Core.Save;

public sealed class Scp423Save
{
    public string CurrentHost { get; set; } = "Journal423";
    public int ShelfBookCount { get; set; }
    public int NightCurfewViolations { get; set; }
    public bool EscortApproved { get; set; }
    /// <summary>
    /// Starts at -1, which is distinct from minute 0.
    /// </summary>
    public long DocumentPollutionUntilMinute { get; set; } = -1;
    public bool BookInTransit { get; set; }
    public bool ElectronicNotesMandate { get; set; }
    public bool IncineratorAutomated { get; set; }
}

public sealed class Scp135Save
{
    public string Frequency { get; set; } = "Calm";
    public long PowerOutSinceMinute { get; set; } = -1;
    public int LastBenefitDay { get; set; } = -1;
    public bool ZoneDebuffActive { get; set; }
    public int DebuffDays { get; set; }
    public int StimulateDaysWithoutRotation { get; set; }
}

public sealed class Scp398TeaGuestSave
{
    public Guid PersonId { get; set; }
    public bool DClassEthicsApproved { get; set; }
}

public sealed class Scp398Save
{
    /// <summary>
    /// Starts true, unlike every other flag in these records.
    /// </summary>
    public bool SilverLockActive { get; set; } = true;
    public int MismatchCount { get; set; }
    public List<Scp398TeaGuestSave> TeaGuests { get; set; } = new();
    public int LastServiceDay { get; set; } = -1;
    public bool ServiceProtocolUnlocked { get; set; }
}
