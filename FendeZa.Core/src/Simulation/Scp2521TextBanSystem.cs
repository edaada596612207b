/*
 * Enforces the SCP-2521 text ban. Filtering is on while an SCP-2521 room is secure, powered and
 * complete, or while memetic escalation forces expunged UI. The display helpers pass that flag to
 * InfohazardTextFilter. Unread mails in Update and text given to OnUnfilteredTextExposure are
 * checked for violations. Each hit goes to TriggerViolation, which may be blocked by the firewall
 * roll and otherwise applies the penalties.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>SCP-2521 文字禁令：UI 过滤、违规惩罚与记忆界面联动。</summary>
public static class Scp2521TextBanSystem
{
    private const string Scp2521Id = "scp-2521";

    public static bool Is2521ContainedSecure(GameWorld world)
    {
        return world.GetAllRooms().Any(r =>
            r.AssignedScpId == Scp2521Id
            && r.ContainmentStatus == ContainmentStatus.Secure
            && r.Powered
            && !r.IsUnderConstruction);
    }

    public static bool ShouldFilterUi(GameWorld world)
    {
        return Is2521ContainedSecure(world) || MemeticBreachEscalationSystem.ShouldForceExpungeUi(world);
    }

    public static string FilterDisplayText(GameWorld world, string text)
    {
        return Filter2521(text, world);
    }

    public static string Filter2521(string text, GameWorld world)
    {
        return InfohazardTextFilter.Filter2521(text, ShouldFilterUi(world));
    }

    public static string FilterScpName(GameWorld world, string scpId, string name)
    {
        if (scpId != Scp2521Id || !ShouldFilterUi(world))
            return name;
        // Reaching this line means filtering is on, so containedOnSite is passed as true.
        return InfohazardTextFilter.Filter2521Symbol(name, containedOnSite: true);
    }

    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (!ShouldFilterUi(world))
            return;

        // At most one violation fires per update. The mail is not marked or changed here, so the
        // same unread mail is checked again on every later update.
        foreach (var mail in world.Mails.Where(m => !m.IsRead))
        {
            if (!InfohazardTextFilter.Contains2521Violation(mail.Body))
                continue;
            TriggerViolation(world, "邮件系统检测到关于 ●●●● 的明文描述。");
            return;
        }
    }

    public static void OnUnfilteredTextExposure(GameWorld world, string source)
    {
        if (!ShouldFilterUi(world))
            return;
        if (!InfohazardTextFilter.Contains2521Violation(source))
            return;
        TriggerViolation(world, $"未过滤文本暴露：{InfohazardTextFilter.Filter2521(source, true)}");
    }

    private static void TriggerViolation(GameWorld world, string detail)
    {
        var scp2521Room = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == Scp2521Id);
        // When the satisfied flags include MemeticHazard, only 30% of violations go through.
        // Otherwise NextDouble, which is below 1, never exceeds 1.0, so every violation proceeds.
        float firewallChance = scp2521Room is not null
            && ContainmentMeasureHelper.GetSatisfiedFlags(world, scp2521Room, Scp2521Id)
                .HasFlag(ScpBehaviorFlags.MemeticHazard)
                ? 0.3f
                : 1.0f;
        if (Random.Shared.NextDouble() > firewallChance)
            return;

        world.Scp2521Ban.ViolationCount++;
        world.Scp2521Ban.LastViolationMinute = world.GameMinute;

        // The target is the non-evacuated, non-D-Class staff member with the longest time since
        // hire.
        var ethics = world.Personnel
            .Where(p => !p.Evacuated && p.Type != PersonnelType.DClass)
            .OrderByDescending(p => world.GameMinute - p.HiredAtMinute)
            .FirstOrDefault();
        if (ethics is not null)
        {
            // The base loss is 30 times the firewall multiplier; a multiplier of 0.5 gives 15,
            // floored at 0.
            float penalty = 30f * MemeticFirewallSystem.GetViolationPenaltyMultiplier(world);
            ethics.MentalState = Math.Max(0f, ethics.MentalState - penalty);
        }

        AuditSystem.AdjustRating(world, -5, "2521 文字禁令违规");
        world.AddEvent("信息危害", $"SCP-2521 文字禁令违规：{detail}",
            GameEventSeverity.Critical, GameEventCategory.Unknown);
        Cassie.CassieAlertHelper.Broadcast(
            world,
            "INF-2521-01",
            Cassie.CassiePriority.Critical,
            "Infohazard text violation detected. SCP-2521 response imminent.",
            "inf:2521:01",
            cooldownMinutes: 360);

        // From the second violation on, every violation calls OpenMemeticComplianceCase again.
        if (world.Scp2521Ban.ViolationCount >= 2)
            EthicsSystem.OpenMemeticComplianceCase(world, "SCP-2521");
    }
}
