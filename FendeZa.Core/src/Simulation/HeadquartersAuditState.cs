/*
 * Holds the mutable state of the headquarters audit team. It covers the current deployment window,
 * the cooldown before another deployment, and the counters that trigger deployment. Day fields use
 * -1 to mean unset, and Reset restores every field to these defaults.
 */
namespace FendeZa.Core.Simulation;

/// <summary>总部特派审计状态（ENT-4）。</summary>
public sealed class HeadquartersAuditState
{
    public bool Active { get; set; }
    /// <summary>
    /// A value of -1 means no deployment is in progress.
    /// </summary>
    public int DeployedDay { get; set; } = -1;
    public int ExpiresDay { get; set; } = -1;
    public HeadquartersAuditDeployReason DeployReason { get; set; } = HeadquartersAuditDeployReason.None;
    public int CooldownUntilDay { get; set; } = -1;
    public int AuditRatingAtDeploy { get; set; }
    /// <summary>
    /// Together with BreachWindowStartDay, this counts breaches since the start of the current
    /// window.
    /// </summary>
    public int BreachCountWindow { get; set; }
    public int BreachWindowStartDay { get; set; } = -1;
    /// <summary>
    /// Counts consecutive daily checks with a low audit rating.
    /// </summary>
    public int LowAuditStreakDays { get; set; }
    public int FoundationReviewCountWindow { get; set; }
    public int FoundationReviewWindowStartDay { get; set; } = -1;
    /// <summary>
    /// Prevents the expiry reminder from being sent more than once per deployment.
    /// </summary>
    public bool ReminderSent { get; set; }

    public void Reset()
    {
        Active = false;
        DeployedDay = -1;
        ExpiresDay = -1;
        DeployReason = HeadquartersAuditDeployReason.None;
        CooldownUntilDay = -1;
        AuditRatingAtDeploy = 0;
        BreachCountWindow = 0;
        BreachWindowStartDay = -1;
        LowAuditStreakDays = 0;
        FoundationReviewCountWindow = 0;
        FoundationReviewWindowStartDay = -1;
        ReminderSent = false;
    }
}
