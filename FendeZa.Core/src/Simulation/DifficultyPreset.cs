/*
 * Difficulty presets with explicit values; Archivist is 3, placed after Custom at 2.
 */
namespace FendeZa.Core.Simulation;

public enum DifficultyPreset
{
    Standard = 0,
    KeterDirector = 1,
    Custom = 2,
    Archivist = 3
}
