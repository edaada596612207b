/*
 * Manages a finite pool of SCP-500 pills. CanUsePill decides eligibility from the injury and the
 * current allocation policy. TryUsePill spends a pill, heals and lowers the injury by one level,
 * writes a ledger entry and event, mails notices when the pool hits zero, and may open an ethics
 * case. UpdateMonthlyAudit summarises the ledger each 30-day month while the object is contained
 * and can open an inventory discrepancy; the remaining members report status from the same
 * Logistics state.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>
/// SCP-500 medical allocation pool and policy hooks (FUN-231 / FUN-118 bounded).
/// </summary>
public static class Scp500AllocationSystem
{
    public static bool TryUsePill(
        GameWorld world,
        StaffMember person,
        bool manualO5Approved = false)
    {
        // Pool exhaustion is checked before eligibility, so an empty pool fails even for a
        // qualifying person.
        if (world.Logistics.Scp500RemainingPills <= 0)
            return false;
        if (!CanUsePill(world, person, manualO5Approved))
            return false;

        world.Logistics.Scp500RemainingPills--;
        // The heal amount depends on policy. Unknown policies are rejected by CanUsePill, so the
        // 35 branch is reached only under DenyExceptO5. Example: a Critical patient at 20 health
        // under ReserveCritical ends at 65 health and Serious.
        var heal = world.Logistics.Scp500Policy switch
        {
            Scp500Policy.ReserveCritical => 45f,
            Scp500Policy.General => 25f,
            _ => 35f,
        };
        person.Health = Math.Min(100f, person.Health + heal);
        if (person.Injury >= InjuryLevel.Critical)
            person.Injury = InjuryLevel.Serious;
        else if (person.Injury >= InjuryLevel.Serious)
            person.Injury = InjuryLevel.Minor;
        else if (person.Injury >= InjuryLevel.Minor)
            person.Injury = InjuryLevel.None;
        // The critical-onset timestamp is cleared whenever the patient is no longer Critical after
        // the step-down.
        if (person.Injury != InjuryLevel.Critical)
            person.CriticalInjuryOnsetMinute = 0;

        var reason = manualO5Approved
            ? "O5 批准"
            : world.Logistics.Scp500O5ApprovalPending
                ? "O5 待批"
                : "自动";
        // The ledger records the injury after treatment, not the one that qualified the patient.
        world.Logistics.Scp500Ledger.Add(new Scp500LedgerEntry
        {
            PersonId = person.Id,
            PersonName = person.Name,
            GameMinute = world.GameMinute,
            Injury = person.Injury.ToString(),
            Policy = GetPolicyLabel(world.Logistics.Scp500Policy),
            Reason = $"重伤救治 · {reason}",
        });

        world.AddEvent(
            "SCP-500",
            $"已对 {person.Name} 使用 SCP-500 药片（剩余 {world.Logistics.Scp500RemainingPills}）。",
            GameEventSeverity.Info);

        // Both notices are sent only on the use that takes the count to exactly zero; later calls
        // return early at the pool check.
        if (world.Logistics.Scp500RemainingPills == 0)
        {
            world.Mails.Add(new MailMessage
            {
                Id = $"mail.scp500.depleted.{world.GameMinute}",
                Sender = "异常研究部",
                Subject = "SCP-500 库存耗尽",
                Body = "最后一枚 SCP-500 药片已登记取用。后续重伤救治将仅依赖常规医疗耗材。",
                GameMinute = world.GameMinute,
            });
            world.Mails.Add(new MailMessage
            {
                Id = $"mail.scp500.o5memo.{world.GameMinute}",
                Sender = "O5 议会",
                Subject = "O5 备忘 — SCP-500 库存归零",
                Body = "SCP-500 药罐已空。任何后续取用须走 O5 特批并提交完整台账审计。",
                GameMinute = world.GameMinute,
            });
        }

        // Under DenyExceptO5, CanUsePill already required approval, so this case opens only when
        // the use went through on pending approval alone for someone other than security staff.
        if (world.Logistics.Scp500Policy == Scp500Policy.DenyExceptO5
            && !manualO5Approved
            && person.Type != PersonnelType.Security)
        {
            EthicsSystem.OpenScp500MisuseCase(world, person.Name);
        }

        return true;
    }

    public static void UpdateMonthlyAudit(GameWorld world)
    {
        // The audit runs on the first day of each 30-day month, once per such day, and only while
        // SCP-500 is contained.
        if ((world.GameDay - 1) % 30 != 0 || world.GameDay == world.Logistics.Scp500LastAuditDay)
            return;
        if (!Is500Contained(world))
            return;

        world.Logistics.Scp500LastAuditDay = world.GameDay;
        // 43200 minutes is 30 days of 1440 minutes, so the count covers entries from the last 30
        // game days.
        var recent = world.Logistics.Scp500Ledger.Count(e =>
            e.GameMinute >= world.GameMinute - 43200);
        var summary =
            $"本月 SCP-500 台账摘要：登记取用 {recent} 次，剩余 {world.Logistics.Scp500RemainingPills} 片。";
        // The mismatch flag is set on every audit while the inventory is compromised. The
        // discrepancy fields are filled only when no discrepancy is already active, so an open one
        // is not overwritten.
        if (world.Logistics.Scp500InventoryCompromised)
        {
            summary +=
                " 警告：库存遭失窃突破，存在未登记缺口约 3 片。";
            world.Logistics.Scp500LedgerMismatch = true;
            if (!world.Logistics.AuditDiscrepancyActive)
            {
                world.Logistics.AuditDiscrepancyActive = true;
                world.Logistics.AuditCategory = InventoryAuditCategory.Medical;
                world.Logistics.AuditBookDelta = 3;
                world.Logistics.AuditOpenedDay = world.GameDay;
                world.Logistics.AuditCause = InventoryAuditCause.InternalTheft;
            }
        }

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.scp500.audit.{world.GameDay}",
            Sender = "伦理委员会",
            Subject = "SCP-500 月度台账",
            Body = summary,
            GameMinute = world.GameMinute,
        });
    }

    public static bool Is500Contained(GameWorld world) =>
        world.GetAllRooms().Any(r =>
            r.AssignedScpId == "scp-500"
            && r.ContainmentStatus == ContainmentStatus.Secure
            && !r.IsUnderConstruction);

    public static string GetLedgerSummary(GameWorld world)
    {
        var last = world.Logistics.Scp500Ledger.LastOrDefault();
        if (last == null)
            return $"剩余 {world.Logistics.Scp500RemainingPills} · 无取用记录";
        return $"剩余 {world.Logistics.Scp500RemainingPills} · 最近 {last.PersonName} · 共 {world.Logistics.Scp500Ledger.Count} 条";
    }

    /// <summary>
    /// Anything below Serious is never eligible. ReserveCritical also admits a Serious patient on
    /// the Deep floor, and DenyExceptO5 passes on manual or pending O5 approval.
    /// </summary>
    public static bool CanUsePill(GameWorld world, StaffMember person, bool manualO5Approved = false)
    {
        if (person.Injury < InjuryLevel.Serious)
            return false;
        return world.Logistics.Scp500Policy switch
        {
            Scp500Policy.ReserveCritical =>
                person.Injury >= InjuryLevel.Critical || person.Floor == SiteFloor.Deep,
            Scp500Policy.General => true,
            Scp500Policy.DenyExceptO5 => manualO5Approved || world.Logistics.Scp500O5ApprovalPending,
            _ => false,
        };
    }

    /// <summary>
    /// Returns 0.5 once the pool is empty, otherwise 1.
    /// </summary>
    public static float GetRecoveryMultiplier(GameWorld world)
    {
        if (world.Logistics.Scp500RemainingPills <= 0)
            return 0.5f;
        return 1f;
    }

    public static string GetPolicyLabel(Scp500Policy policy) =>
        policy switch
        {
            Scp500Policy.ReserveCritical => "危急保留",
            Scp500Policy.General => "通用分配",
            Scp500Policy.DenyExceptO5 => "O5 批准",
            _ => policy.ToString(),
        };
}
