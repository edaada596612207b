/*
 * Kinds of narrative timeline event; Milestone = 0 is the default.
 */
using System.Text.Json.Serialization;

namespace FendeZa.Core.Simulation;

public enum NarrativeTimelineEventKind
{
    Milestone = 0,
    O5Vote,
    SubDesignation,
    Terminated
}
