/*
 * One logged execution attempt: the game minute, the method used and a summary that is empty by
 * default.
 */
using System.Text.Json.Serialization;

namespace FendeZa.Core.Simulation;

/// <summary>单次处决尝试记录（累积威胁与进化）。</summary>
public sealed class Scp682ExecutionAttempt
{
    public long GameMinute { get; init; }
    public Scp682ExecutionMethod Method { get; init; }
    public string Summary { get; init; } = "";
}
