/*
 * Binds SCP-3002 to one D-class holder and breaches the containment room if that holder goes
 * missing or stays outside it too long. All binding state lives in world.Scp3002. TryAssignHolder
 * fills it in, Update's isolation tick reads and updates it, and TriggerWearerRogue resets it
 * after a breach. Once OnProcedureComplete unlocks the interview protocol, active research slowly
 * lowers interview clarity and raises an alert when it gets low.
 */
using System;
using System.Linq;
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Research;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

/// <summary>SCP-3002 walker allocation and wearer isolation.</summary>
public static class Scp3002WalkerSystem
{
    private const string Scp3002Id = "scp-3002";
    private const int MaxAwayMinutes = 30;

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        // Update does nothing unless a Secure, finished SCP-3002 room exists and a holder is
        // bound.
        if (!Is3002Contained(world)) return;
        if (!world.Scp3002.Bound || world.Scp3002.HolderId == null) return;

        var room = Get3002Room(world);
        if (room == null) return;

        TickInterview(world, deltaMinutes);
        TickHolderIsolation(world, room);
    }

    public static bool TryAssignHolder(GameWorld world, StaffMember holder)
    {
        if (!Is3002Contained(world)) return false;
        if (world.Scp3002.Bound) return false;
        // Only D-class staff who are still on site can be bound, and only while no holder is
        // bound.
        if (holder.Type != PersonnelType.DClass) return false;
        if (holder.Evacuated) return false;

        world.Scp3002.Bound = true;
        world.Scp3002.HolderId = holder.Id;
        world.Scp3002.HolderName = holder.Name;
        world.Scp3002.BoundSinceMinute = world.GameMinute;
        // -1 means the holder is inside the room, so the away timer is not running.
        world.Scp3002.LeftRoomSinceMinute = -1;
        world.Scp3002.InterviewClarity = 100f;
        world.AddEvent("3002 绑定", $"{holder.Name} 已绑定 SCP-3002 助行器并进入使用者隔离。");
        return true;
    }

    public static void OnProcedureComplete(GameWorld world)
    {
        world.Scp3002.InterviewProtocolUnlocked = true;
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.scp3002.protocol.{world.GameMinute}",
            Sender = "异常研究部",
            Subject = "SCP-3002 记忆访谈协议已解锁",
            Body = "受试者记忆清晰度将随访谈递减（与 Wiki 访谈模糊化一致）。离室超过 30 分钟将触发佩戴者失控。",
            GameMinute = world.GameMinute
        });
    }

    public static string GetStatusLabel(GameWorld world)
    {
        if (!Is3002Contained(world)) return "未收容";
        if (!world.Scp3002.Bound) return "待指派 D 级使用者";
        // With the -1 sentinel the away time shows 0. Otherwise it shows minutes since the holder
        // left.
        int away = world.Scp3002.LeftRoomSinceMinute >= 0
            ? (int)(world.GameMinute - world.Scp3002.LeftRoomSinceMinute)
            : 0;
        return $"使用者 {world.Scp3002.HolderName} · 离室 {away}/{MaxAwayMinutes} 分 · 访谈清晰度 {world.Scp3002.InterviewClarity:F0}%";
    }

    private static void TickInterview(GameWorld world, int deltaMinutes)
    {
        if (!world.Scp3002.InterviewProtocolUnlocked) return;
        bool interviewing =
            world.ActiveResearchProgress.ContainsKey(ResearchNodeIds.Project(Scp3002Id)) ||
            world.ActiveResearchProgress.ContainsKey(ResearchNodeIds.Procedure(Scp3002Id));
        if (!interviewing) return;

        // Clarity falls by 0.15 points per full game day of interviewing. A 60-minute tick removes
        // 0.00625, so dropping from 100 to 25 takes 500 days.
        float decayRate = 0.15f * deltaMinutes / 1440f;
        world.Scp3002.InterviewClarity = Math.Max(0f, world.Scp3002.InterviewClarity - decayRate);

        // The warning is only considered on 720-minute boundaries below 25% clarity, with a
        // matching 720-minute broadcast cooldown.
        if (world.Scp3002.InterviewClarity < 25f && world.GameMinute % 720 == 0)
        {
            CassieAlertHelper.Broadcast(world, "WLK-3002-02", CassiePriority.Warning,
                "SCP-3002 interview clarity critical. Halt unapproved questioning.",
                "wlk:3002:02", cooldownMinutes: 720);
        }
    }

    private static void TickHolderIsolation(GameWorld world, PlacedStructure room)
    {
        var holder = world.Personnel.FirstOrDefault(p => p.Id == world.Scp3002.HolderId);
        // A holder id with no matching person is treated as a breach immediately, with no grace
        // period.
        if (holder == null)
        {
            TriggerWearerRogue(world, room, "使用者失踪");
            return;
        }

        float dist = RoomProximityHelper.DistanceToRoom(world, holder, room);
        // Being within 120 units of the room counts as inside. Returning clears the timer, so the
        // 30 minutes must be spent outside in one continuous stretch.
        bool inside = dist < 120f;

        if (inside)
        {
            world.Scp3002.LeftRoomSinceMinute = -1;
            return;
        }

        // The timer starts on the first tick the holder is found outside, not at the moment they
        // actually left.
        if (world.Scp3002.LeftRoomSinceMinute < 0)
            world.Scp3002.LeftRoomSinceMinute = world.GameMinute;

        long away = world.GameMinute - world.Scp3002.LeftRoomSinceMinute;
        // Leaving at minute 1000 triggers the breach on the first tick at or after minute 1030.
        if (away >= MaxAwayMinutes)
        {
            CassieAlertHelper.Broadcast(world, "WLK-3002-01", CassiePriority.Critical,
                "SCP-3002 user isolation breach. Walker wearer rogue event.",
                "wlk:3002:01", cooldownMinutes: 360);
            TriggerWearerRogue(world, room, $"{holder.Name} 离开隔离室超过 {MaxAwayMinutes} 分钟");
        }
    }

    private static void TriggerWearerRogue(GameWorld world, PlacedStructure room, string reason)
    {
        // If the room is already breached, nothing happens and the binding stays in place. Update
        // still stops, because the room is no longer Secure.
        if (room.ContainmentStatus == ContainmentStatus.Breach) return;
        ScpBreachRouter.TriggerBreach(world, room, Scp3002Id, $"SCP-3002 {reason}，佩戴者失控。");
        world.Scp3002.Reset();
    }

    public static bool Is3002Contained(GameWorld world) =>
        world.GetAllRooms().Any(r => r.AssignedScpId == Scp3002Id &&
                                     r.ContainmentStatus == ContainmentStatus.Secure &&
                                     !r.IsUnderConstruction);

    /// <summary>
    /// Unlike Is3002Contained, this lookup ignores containment status, so the isolation tick can
    /// run against any finished SCP-3002 room.
    /// </summary>
    private static PlacedStructure? Get3002Room(GameWorld world) =>
        world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == Scp3002Id && !r.IsUnderConstruction);
}
