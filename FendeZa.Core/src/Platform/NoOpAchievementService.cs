/*
 * Stands in for the platform achievement service by doing nothing and reporting itself
 * unavailable. One shared Instance is enough, since it holds no state.
 */
namespace FendeZa.Core.Platform;

public sealed class NoOpAchievementService : IPlatformAchievementService
{
    public static readonly NoOpAchievementService Instance = new();
    public bool IsAvailable => false;
    public void Unlock(string apiName) { }
    public void SetProgress(string apiName, int current, int max) { }
    public void SetStat(string statName, int value) { }
    public void AddStat(string statName, int delta) { }
    public void Flush() { }
}
