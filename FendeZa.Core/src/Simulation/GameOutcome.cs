/*
 * Overall game state, Playing, Won or Lost; Playing is the default.
 */
namespace FendeZa.Core.Simulation;

public enum GameOutcome
{
    Playing,
    Won,
    Lost
}
