/*
 * One witness exposure: the person Guid, a since minute, and source text defaulting to Direct.
 */
using System;

namespace FendeZa.Core.Save;

public sealed class Scp096WitnessExposureSave
{
    public Guid PersonId { get; set; }
    public long SinceMinute { get; set; }
    public string Source { get; set; } = "Direct";
}
