/*
 * Models SCP-109's water supply: a channel that can be switched on to add clean water each tick
 * while its draw counts against a daily quota, plus a daily audit and dare roll. Update does
 * nothing unless the room is secure and fully built. It resets the day's tally and runs the
 * supplement, and only on exact day-boundary minutes does it settle a pending over-extraction
 * audit and roll the D-class dare. RecordExtraction is the shared tally for the supplement and the
 * dare, and it alone raises the audit flag. A dare at or over quota breaches the room and pauses
 * the supplement until OnObjectRecovery clears the pause.
 */
using System;
using System.Linq;
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

public static class Scp109CanteenSystem
{
    private const string Scp109Id = "scp-109";
    private const string PedestalMeasureId = "measure.scp-109.pedestal-upright";
    private const int SupplementOutputPerTick = 1;

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        if (!Is109Contained(world))
            return;

        // Resetting before the supplement runs makes the first tick of a new day count from zero.
        ResetDailyCounter(world);
        TickSupplement(world, deltaMinutes);

        if (world.GameMinute % 1440 != 0)
            return;

        // The flag is cleared first, so one flagged overage yields a single rating hit, mail and
        // alert at the next day boundary.
        if (world.Scp109.OverExtractAuditPending)
        {
            world.Scp109.OverExtractAuditPending = false;
            AuditSystem.AdjustRating(world, -5, "SCP-109 过度取水台账");
            world.Mails.Add(new MailMessage
            {
                Id = $"mail.109.audit.{world.GameMinute}",
                Sender = "站点后勤部",
                Subject = "SCP-109 取水台账异常",
                Body = $"本月 SCP-109 取水超出登记配额（{world.Scp109.DailyQuota}/日）。后勤部要求提交取水审计材料。",
                GameMinute = world.GameMinute
            });

            CassieAlertHelper.Broadcast(world, "H2O-109-01", CassiePriority.Warning,
                "SCP-109 extraction quota exceeded. Logistics audit required.",
                "h2o:109:01", cooldownMinutes: 720, holdSeconds: 5f);
        }

        // The dare has a 4% daily roll and is skipped while the pedestal measure is active.
        if (rng.NextDouble() > 0.04)
            return;

        if (IsPedestalActive(world))
            return;

        var room = Get109Room(world);
        if (room is null)
            return;

        TriggerDClassDare(world, room, rng);
    }

    public static bool Is109Contained(GameWorld world) =>
        world.GetAllRooms().Any(r =>
            r.AssignedScpId == Scp109Id &&
            r.ContainmentStatus == ContainmentStatus.Secure &&
            !r.IsUnderConstruction);

    public static bool TryToggleSupplement(GameWorld world)
    {
        // A paused channel cannot be switched either way, and only OnObjectRecovery clears the
        // pause.
        if (!Is109Contained(world) || world.Scp109.SupplementPaused)
            return false;

        world.Scp109.SupplementEnabled = !world.Scp109.SupplementEnabled;
        world.AddEvent("SCP-109", world.Scp109.SupplementEnabled
                ? "109 补水通道已启用。"
                : "109 补水通道已关闭。",
            GameEventSeverity.Info, GameEventCategory.Unknown);
        return true;
    }

    public static void RecordExtraction(GameWorld world, int amount)
    {
        if (!Is109Contained(world))
            return;

        // Resetting here as well keeps extraction recorded outside Update on the correct day.
        ResetDailyCounter(world);
        world.Scp109.DailyExtracted += amount;

        if (world.Scp109.DailyExtracted <= world.Scp109.DailyQuota)
            return;

        // Months are 30-day blocks of GameDay. An exemption for the current block suppresses the
        // audit flag for any overage in it.
        int month = world.GameDay / 30;
        if (world.Scp109.AuditExemptionMonth == month)
            return;

        world.Scp109.OverExtractAuditPending = true;
    }

    public static void OnProcedureComplete(GameWorld world)
    {
        world.Scp109.ControlledExtractionUnlocked = true;
    }

    public static void OnObjectRecovery(GameWorld world)
    {
        world.Scp109.SupplementPaused = false;
        world.Scp109.SupplementEnabled = false;
        world.Scp109.DailyExtracted = 0;
    }

    public static string GetStatusLabel(GameWorld world)
    {
        if (world.Scp109.SupplementPaused)
            return "补水暂停 · 失控取水复位中";

        int quota = world.Scp109.DailyQuota;
        return $"今日取水 {world.Scp109.DailyExtracted}/{quota}" +
               (world.Scp109.SupplementEnabled ? " · 补水 ON" : " · 补水 OFF");
    }

    private static void TickSupplement(GameWorld world, int deltaMinutes)
    {
        if (!world.Scp109.SupplementEnabled || world.Scp109.SupplementPaused)
            return;

        var room = Get109Room(world);
        if (room is null || !room.Powered)
            return;

        int cap = LogisticsSystem.GetStockCap(world);
        // Output is one unit per elapsed minute, halved and truncated without the pedestal. A
        // 30-minute tick gives 30, or 15 without it.
        int output = deltaMinutes;
        if (!IsPedestalActive(world))
            output = (int)(output * 0.5f);

        // The stored water is capped at the stock limit, but the full output is still recorded as
        // extraction.
        world.CleanWater = Math.Min(cap, world.CleanWater + output);
        RecordExtraction(world, output);
    }

    private static void ResetDailyCounter(GameWorld world)
    {
        int today = (int)(world.GameMinute / 1440);
        if (world.Scp109.LastExtractDay == today)
            return;
        world.Scp109.LastExtractDay = today;
        world.Scp109.DailyExtracted = 0;
    }

    private static void TriggerDClassDare(GameWorld world, PlacedStructure room, Random rng)
    {
        // A dare at or over quota breaches the room. Below quota, a forced draw of 15 is recorded
        // instead, and that draw can push the tally over quota and flag an audit.
        if (world.Scp109.DailyExtracted >= world.Scp109.DailyQuota)
        {
            ScpBreachRouter.TriggerBreach(world, room, Scp109Id, "SCP-109 D 级 dare 失控取水，水壶未直立封存。");
            CassieAlertHelper.Broadcast(world, "H2O-109-02", CassiePriority.Critical,
                "SCP-109 uncontrolled extraction incident.", "h2o:109:02", cooldownMinutes: 360, holdSeconds: 5f);
            world.Scp109.SupplementPaused = true;
            return;
        }

        RecordExtraction(world, 15);
        world.AddEvent("109 dare", "D 级人员被 dare 从 SCP-109 大量取水，已登记审计。",
            GameEventSeverity.Warning, GameEventCategory.Unknown);
    }

    private static bool IsPedestalActive(GameWorld world)
    {
        var room = Get109Room(world);
        // The pedestal counts only when its own measure is listed on the room and the helper
        // reports all of the room's measures active.
        return room is not null &&
               room.ActiveMeasureIds.Contains(PedestalMeasureId) &&
               ContainmentMeasureHelper.AreAllMeasuresActive(world, room, Scp109Id);
    }

    private static PlacedStructure? Get109Room(GameWorld world) =>
        world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == Scp109Id);
}
