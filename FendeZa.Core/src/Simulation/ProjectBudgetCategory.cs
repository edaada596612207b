/*
 * Project budget categories Research, Construction and Mtf; Research is 0.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using FendeZa.Core.Research;

namespace FendeZa.Core.Simulation;

public enum ProjectBudgetCategory
{
    Research,
    Construction,
    Mtf
}
