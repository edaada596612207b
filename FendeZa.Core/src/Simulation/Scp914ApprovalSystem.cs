/*
 * Holds each weekly SCP-914 batch behind two signatures, ethics and research, which count only
 * when both are set and for 1440 minutes after the second one. Update reads the output clock kept
 * by Scp914OutputSystem and mails reminders during the last day before a batch is due. It suspends
 * output if the batch falls due unsigned. OnOutputApplied clears everything after each completed
 * batch, and the dial and target hooks send an O5 mail or apply an audit penalty when changes are
 * made without approval.
 */
using System.Linq;

namespace FendeZa.Core.Simulation;

/// <summary>SCP-914 运行审批：每 7 天产出前须伦理+科研双签（有效期 1 个游戏日）。</summary>
public static class Scp914ApprovalSystem
{
    private const long SignatureWindowMinutes = 1440L;
    private const long OutputIntervalMinutes = 10080L;

    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (!Scp914OutputSystem.Is914Contained(world))
        {
            return;
        }

        var approval = world.Scp914Approval;
        long lastOutput = world.Logistics.LastScp914OutputMinute;
        // A negative value means no batch cycle has started; Scp914OutputSystem seeds it on its
        // first operational tick.
        if (lastOutput < 0)
        {
            return;
        }

        // Example: a last output at minute 0 puts the next batch at 10080 and the reminder window
        // at [8640, 10080).
        long nextOutput = lastOutput + OutputIntervalMinutes;
        long renewWindowStart = nextOutput - SignatureWindowMinutes;
        if (world.GameMinute >= renewWindowStart && world.GameMinute < nextOutput)
        {
            if (!IsFullyApproved(world))
            {
                // Reminders need more than 720 minutes since the previous one; the Id embeds the
                // minute so each mail is distinct.
                if (world.GameMinute - approval.LastReminderMinute > 720L)
                {
                    approval.LastReminderMinute = world.GameMinute;
                    world.Mails.Add(new MailMessage
                    {
                        Id = $"mail.914.approval.{world.GameMinute}",
                        Sender = "伦理委员会",
                        Subject = "SCP-914 运行审批待签",
                        Body = "下一批 SCP-914 精炼产出前须完成伦理委员会与科研主管双签。未签批将暂停产出。",
                        GameMinute = world.GameMinute
                    });
                }
            }
        }

        if (world.GameMinute >= nextOutput)
        {
            // Suspends only when the validity window ends before the due minute and a signature
            // flag is missing; if both flags are set but have expired, ApplyOutput's
            // IsFullyApproved check decides instead.
            if (approval.SignaturesValidUntilMinute < nextOutput)
            {
                if (!approval.EthicsSigned || !approval.ResearchSigned)
                {
                    world.Logistics.Scp914OutputSuspended = true;
                    approval.LastOutputBlockedMinute = world.GameMinute;
                }
            }
        }
    }

    /// <summary>
    /// Always returns true; the validity window starts only once the research signature is also
    /// present, so signing order does not matter.
    /// </summary>
    public static bool TrySignEthics(GameWorld world)
    {
        world.Scp914Approval.EthicsSigned = true;
        RefreshSignatureWindow(world);
        world.AddEvent("914 审批", "伦理委员会已签署 SCP-914 运行许可。", Events.GameEventSeverity.Info);
        return true;
    }

    public static bool TrySignResearch(GameWorld world)
    {
        world.Scp914Approval.ResearchSigned = true;
        RefreshSignatureWindow(world);
        world.AddEvent("914 审批", "科研主管已签署 SCP-914 运行许可。", Events.GameEventSeverity.Info);
        return true;
    }

    public static void OnDialChanged(GameWorld world, Scp914Dial newDial)
    {
        if (newDial != Scp914Dial.VeryFine)
        {
            return;
        }

        if (Scp914OutputSystem.CanUseVeryFine(world))
        {
            return;
        }

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.914.veryfine.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "SCP-914 Very Fine 档位申请",
            Body = "Very Fine 档位运行须科研 procedure 解锁、伦理+科研双签与 O5 批准。请在财政面板确认 O5 许可。",
            GameMinute = world.GameMinute
        });
    }

    /// <summary>
    /// Returns false only when the SCP-914 procedure has not been researched; ApplyOutput clears
    /// this approval after each completed batch.
    /// </summary>
    public static bool TryApproveVeryFineO5(GameWorld world)
    {
        if (!Scp914OutputSystem.IsVeryFineUnlocked(world))
        {
            return false;
        }

        world.Logistics.Scp914VeryFineO5Approved = true;
        world.AddEvent("914 审批", "O5 已批准 SCP-914 Very Fine 下一批次运行。", Events.GameEventSeverity.Info);
        return true;
    }

    public static bool IsFullyApproved(GameWorld world)
    {
        var a = world.Scp914Approval;
        // The end is inclusive: signatures valid until 10940 still count at minute 10940.
        return a.EthicsSigned && a.ResearchSigned && world.GameMinute <= a.SignaturesValidUntilMinute;
    }

    public static void OnTargetChanged(GameWorld world, Scp914OutputTarget newTarget)
    {
        // Switching to None never costs anything. Each other unapproved change costs 4 audit
        // points and opens research oversight again.
        if (newTarget == Scp914OutputTarget.None)
        {
            return;
        }

        if (IsFullyApproved(world))
        {
            return;
        }

        world.Scp914Approval.TargetChangeWithoutApproval = true;
        AuditSystem.AdjustRating(world, -4, "SCP-914 未审批切换产出");
        EthicsSystem.OpenResearchOversight(world, "scp-914", "SCP-914 产出审批");
    }

    public static void OnOutputApplied(GameWorld world)
    {
        world.Scp914Approval.EthicsSigned = false;
        world.Scp914Approval.ResearchSigned = false;
        // Setting -1 keeps IsFullyApproved false until both signatures are given again.
        world.Scp914Approval.SignaturesValidUntilMinute = -1;
        world.Logistics.Scp914OutputSuspended = false;
        world.Scp914Approval.TargetChangeWithoutApproval = false;
    }

    public static string GetApprovalStatusLabel(GameWorld world)
    {
        if (!Scp914OutputSystem.Is914Contained(world))
        {
            return "914 未收容";
        }

        if (world.Logistics.Scp914OutputSuspended)
        {
            return "产出暂停 · 待双签";
        }

        var a = world.Scp914Approval;
        // Only the two flags are checked here, not SignaturesValidUntilMinute.
        if (a.EthicsSigned && a.ResearchSigned)
        {
            return "双签有效";
        }

        var parts = new System.Collections.Generic.List<string>();
        if (!a.EthicsSigned)
        {
            parts.Add("伦理待签");
        }

        if (!a.ResearchSigned)
        {
            parts.Add("科研待签");
        }

        // With neither signed, both parts are joined, giving 伦理待签 · 科研待签.
        return string.Join(" · ", parts);
    }

    private static void RefreshSignatureWindow(GameWorld world)
    {
        var approval = world.Scp914Approval;
        if (!approval.EthicsSigned || !approval.ResearchSigned)
        {
            return;
        }

        // Example: ethics signed at 9000 and research at 9500 give validity until 10940 and lift
        // any suspension.
        approval.SignaturesValidUntilMinute = world.GameMinute + SignatureWindowMinutes;
        world.Logistics.Scp914OutputSuspended = false;
    }
}
