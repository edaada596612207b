using System;

namespace FendeZa.Core.Simulation;

/// <summary>is-v1 §3.2 + mw-v1 — authorization mode for warhead launch.</summary>
public enum WarheadAuthMode
{
    /// <summary>Legacy CI co-sign + L3 keys.</summary>
    CassieCoSign = 0,
    /// <summary>O5 mail codes only (mw-v1).</summary>
    MailCodes
}

/// <summary>HC3 PT holds for O5 second verification window.</summary>
public enum WarheadLaunchPendingKind
{
    /// <summary>
    /// Zero means no launch is held pending.
    /// </summary>
    None = 0,
    Single,
    O5Salvo
}
