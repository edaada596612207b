/*
 * Delivers a three-act origin story as mails after the tutorial ends. OnTutorialFinished only
 * raises a pending flag. The daily Update then sends act 1 and later checks day or progress
 * conditions for acts 2 and 3. TrySendAct advances the stage, adds the mail, unlocks a codex entry
 * if one exists, logs an event and broadcasts an alert.
 */
using System.Linq;
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

/// <summary>465 站点起源三幕叙事。</summary>
public static class Site465OriginChapterSystem
{
    private const long MinutesPerDay = 1440;

    public static void OnTutorialFinished(GameWorld world)
    {
        world.NarrativeCampaign.OriginChapterPending = true;
        world.NarrativeCampaign.OriginTutorialHookApplied = true;
    }

    public static void InitializeLegacyRooms(GameWorld world)
    {
        var state = world.NarrativeCampaign;
        // Runs once, since a filled list returns early; it collects at most two control or CASSIE
        // room ids, which may be of one kind.
        if (state.LegacyRoomIds.Count > 0)
            return;

        foreach (var (structure, _) in world.GetAllRoomsWithFloor())
        {
            if (structure.DefinitionId is "room.management.control" or "room.system.cassie")
                state.LegacyRoomIds.Add(structure.InstanceId);
            if (state.LegacyRoomIds.Count >= 2)
                break;
        }
    }

    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0)
            return;
        // Checked only at exact day boundaries.
        if (world.GameMinute % MinutesPerDay != 0)
            return;

        var state = world.NarrativeCampaign;
        if (state.OriginActStage >= 3)
            return;
        if (!world.TutorialFinished && !state.OriginChapterPending)
            return;

        if (state.OriginActStage == 0)
        {
            if (world.TutorialFinished || state.OriginChapterPending)
            {
                state.OriginChapterPending = false;
                TrySendAct(world, 1);
            }

            return;
        }

        var today = world.GameDay;
        if (state.OriginLastMailDay == today)
            return;

        var nextAct = state.OriginActStage + 1;
        // Act 2 needs day 12 or a completed active mission; act 3 needs day 28 or two rooms
        // holding an SCP. On day 5 with a finished mission, act 2 goes out.
        var ready = nextAct switch
        {
            2 => today >= 12 || world.ActiveMission is { IsComplete: true },
            3 => today >= 28 || world.GetAllRooms().Count(r => !string.IsNullOrEmpty(r.AssignedScpId)) >= 2,
            _ => false
        };

        if (ready)
            TrySendAct(world, nextAct);
    }

    private static void TrySendAct(GameWorld world, int act)
    {
        var state = world.NarrativeCampaign;
        // Rejects repeats and acts above 3, so the stage only moves forward.
        if (act <= state.OriginActStage || act > 3)
            return;
        if (state.OriginLastMailDay == world.GameDay)
            return;

        // Stage and day are stored first; these are what the guards here and in Update read.
        state.OriginActStage = act;
        state.OriginLastMailDay = world.GameDay;

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.origin465.act{act}.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = NarrativeCatalog.GetOriginChapterSubject(act),
            Body = NarrativeCatalog.FormatOriginChapterMail(act),
            GameMinute = world.GameMinute
        });

        var codexId = NarrativeCodexCatalog.GetCodexIdForOriginAct(act);
        if (codexId != null)
            NarrativeMilestoneSystem.UnlockCodex(world, codexId);

        world.AddEvent("465 起源章", $"收到站点起源档案（{act}/3）。", GameEventSeverity.Info);
        // The dedup key holds act and day, with a 10080-minute (7-day) cooldown.
        CassieAlertHelper.Broadcast(world,
            $"ORG-465-0{act}",
            CassiePriority.Routine,
            $"Site origin archive part {act} of 3 delivered.",
            $"origin465:{act}:{world.GameDay}",
            cooldownMinutes: 10080);
    }
}
