/*
 * Declares one alert test: a metric, a comparison and a decimal threshold.
 */
namespace FendeZa.Core.Simulation;

public sealed record AlertCondition(AlertMetric Metric, AlertCompare Compare, decimal Threshold);
