/*
 * Gathers one wave's per-object state into ScpWaveE28Save. Most child records are created on
 * construction and lists start empty. Scp294PendingOrder alone has no initializer, so it is null
 * until an order is set. Only the dial, the accident minute and a few ledger and zero-stock fields
 * sit directly on the record.
 */
using System.Collections.Generic;

namespace FendeZa.Core.Save;

/// <summary>Cross-cutting SCP wave E28 runtime state (SCP-914 / SCP-500 / equipment / item budget helpers).</summary>
public sealed class ScpWaveE28Save
{
    /// <summary>
    /// The dial is a string starting at "OneToOne", not an enum.
    /// </summary>
    public string Scp914Dial { get; set; } = "OneToOne";
    public long Scp914AccidentUntilMinute { get; set; } = -1L;
    public bool Scp914VeryFineO5Approved { get; set; }

    public Scp294PendingOrderSave Scp294PendingOrder { get; set; }

    public List<Scp500LedgerEntrySave> Scp500Ledger { get; set; } = new();
    public int Scp500LastAuditDay { get; set; } = -1;
    public bool Scp500LedgerMismatch { get; set; }

    public Scp127Save Scp127 { get; set; } = new();
    public Scp140Save Scp140 { get; set; } = new();

    public Scp1609Save Scp1609 { get; set; } = new();
    public Scp217Save Scp217 { get; set; } = new();

    /// <summary>
    /// Zero-stock days is an int counter kept beside the suspended flag and is not derived from it
    /// here.
    /// </summary>
    public int Scp178ZeroStockDays { get; set; }
    public bool Scp178TestsSuspended { get; set; }
    public List<Scp178WearerSave> Scp178ActiveWearers { get; set; } = new();

    public Scp261Save Scp261 { get; set; } = new();
    public Scp207Save Scp207 { get; set; } = new();

    public Scp572Save Scp572 { get; set; } = new();
    public Scp1162Save Scp1162 { get; set; } = new();
    public Scp198Save Scp198 { get; set; } = new();

    public Scp1875Save Scp1875 { get; set; } = new();
    public Scp220Save Scp220 { get; set; } = new();

    public Scp221Save Scp221 { get; set; } = new();
    public Scp109Save Scp109 { get; set; } = new();

    public Scp102Save Scp102 { get; set; } = new();
    public Scp423Save Scp423 { get; set; } = new();
    public Scp135Save Scp135 { get; set; } = new();
    public Scp398Save Scp398 { get; set; } = new();
}
