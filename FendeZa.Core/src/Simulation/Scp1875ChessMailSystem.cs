/*
 * Runs SCP-1875's per-tick risks and its daily chess-puzzle mail. While the object is securely
 * contained, Update refreshes the Faraday-cage flag and can trigger three things: an abort mail
 * when the cage is down and the network is under pressure, a breach when the steam engine runs at
 * Full without ethics approval, and a new puzzle. The puzzle's state stays in
 * world.Scp1875.ActiveChessMatch until TryAnswerChess resolves and clears it, moving LossCount up
 * or down. TrySetSteamSpeed and TryApproveFullSpeed gate the Full setting, and OnObjectRecovery
 * resets speed, approval and any pending puzzle.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>SCP-1875：棋局显式语义邮件、Faraday 笼与蒸汽过载。</summary>
public static class Scp1875ChessMailSystem
{
    private const string Scp1875Id = "scp-1875";
    private const string FaradayMeasureId = "measure.scp-1875.faraday-cage";
    private const long MinutesPerDay = 1440;

    /// <summary>
    /// Each entry holds three move options and the zero-based index of the correct one. The
    /// challenge mail labels the options A, B and C, so A is index 0.
    /// </summary>
    private static readonly (Scp1875ChessPuzzleId Id, string[] Options, int CorrectIndex, string Hint)[] Puzzles =
    {
        (Scp1875ChessPuzzleId.Fork, new[] { "Nc3+", "Qh5", "Bxf7+" }, 2, "双重攻击王与车"),
        (Scp1875ChessPuzzleId.Pin, new[] { "Re1", "Bg5", "Nd5" }, 1, "牵制后翼"),
        (Scp1875ChessPuzzleId.Skewer, new[] { "Qd1", "Rxh7", "Nf6+" }, 2, "串击"),
        (Scp1875ChessPuzzleId.BackRank, new[] { "Qh8+", "Rc8", "Qxc8#" }, 0, "底线杀"),
        (Scp1875ChessPuzzleId.Discovered, new[] { "Nxe5", "Bxf7+", "Qd4" }, 1, "闪击"),
    };

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        if (!Is1875Contained(world))
            return;

        world.Scp1875.FaradayIntact = IsFaradayActive(world);
        if (!world.Scp1875.FaradayIntact)
        {
            // This is a 2% roll per tick, taken only while the cage is down and either the 079
            // cascade is active or infiltration pressure exceeds 0.4. Each hit sends another mail
            // and costs 8 rating.
            if ((world.Scp079Cascade.Active || world.CiInfiltrationPressure > 0.4f) &&
                rng.NextDouble() < 0.02)
            {
                SendNovember77AbortMail(world);
            }
        }

        // This is a 5% roll on every tick spent at Full without approval.
        if (world.Scp1875.SteamSpeed == Scp1875SteamSpeed.Full &&
            !world.Scp1875.FullSpeedEthicsApproved &&
            rng.NextDouble() < 0.05)
        {
            TriggerMemeticBreach(world);
        }

        // The day index comes from integer division, so minute 4,500 is day 3. At most one
        // challenge is sent per day. LastChallengeDay is set only when mail goes out, so the 25%
        // roll repeats on every tick of the day until it succeeds. No new puzzle starts while one
        // is unanswered.
        var day = (int)(world.GameMinute / MinutesPerDay);
        if (world.Scp1875.LastChallengeDay == day)
            return;

        if (world.Scp1875.ActiveChessMatch is { Resolved: false })
            return;

        if (rng.NextDouble() > 0.25)
            return;

        world.Scp1875.LastChallengeDay = day;
        SendChessChallengeMail(world, rng);
    }

    public static bool Is1875Contained(GameWorld world) =>
        world.GetAllRooms().Any(r =>
            r.AssignedScpId == Scp1875Id && r.ContainmentStatus == ContainmentStatus.Secure &&
            !r.IsUnderConstruction);

    public static bool TrySetSteamSpeed(GameWorld world, Scp1875SteamSpeed speed)
    {
        if (!Is1875Contained(world))
            return false;
        if (speed == Scp1875SteamSpeed.Full && !world.Scp1875.FullSpeedEthicsApproved)
            return false;

        world.Scp1875.SteamSpeed = speed;
        world.AddEvent("1875 档位", $"SCP-1875 蒸汽引擎设为 {GetSpeedLabel(speed)}。");
        return true;
    }

    public static bool TryApproveFullSpeed(GameWorld world)
    {
        if (!Is1875Contained(world))
            return false;
        world.Scp1875.FullSpeedEthicsApproved = true;
        return true;
    }

    public static bool TryAnswerChess(GameWorld world, int moveIndex)
    {
        var match = world.Scp1875.ActiveChessMatch;
        // Returns false when no puzzle is pending, so a second answer to the same puzzle is
        // rejected.
        if (match == null || match.Resolved)
            return false;

        match.Resolved = true;
        // The answer is checked against the table entry for the stored puzzle id, not against the
        // match's CorrectMoveIndex. First throws if that id is not in Puzzles.
        var spec = Puzzles.First(p => p.Id == match.Puzzle);

        if (moveIndex == spec.CorrectIndex)
        {
            // A correct answer removes one loss, never going below zero.
            world.Scp1875.LossCount = Math.Max(0, world.Scp1875.LossCount - 1);
            world.AddEvent("1875 棋局", "SCP-1875 棋局：正确着法，研究人员 mental 稳定。");
        }
        else
        {
            world.Scp1875.LossCount++;
            foreach (var p in world.Personnel.Where(p => p.Type == PersonnelType.Scientist && !p.Evacuated))
                p.MentalState = Math.Max(0f, p.MentalState - 20f);
            world.AddEvent("1875 棋局", "SCP-1875 棋局：错误着法，研究岗 mental 受损。",
                GameEventSeverity.Warning);
            // Only correct answers reduce LossCount. Once it reaches 3, each further wrong answer
            // opens another compliance case.
            if (world.Scp1875.LossCount >= 3)
                EthicsSystem.OpenMemeticComplianceCase(world, "SCP-1875");
        }

        // Clearing the match lets Update issue the next puzzle on a later day.
        world.Scp1875.ActiveChessMatch = null;
        return true;
    }

    public static string GetStatusLabel(GameWorld world)
    {
        if (world.Scp1875.ActiveChessMatch is { Resolved: false })
            return "棋局邮件待应答";
        return $"蒸汽 {GetSpeedLabel(world.Scp1875.SteamSpeed)} · 败局 {world.Scp1875.LossCount}";
    }

    private static void SendChessChallengeMail(GameWorld world, Random rng)
    {
        var spec = Puzzles[rng.Next(Puzzles.Length)];
        world.Scp1875.ActiveChessMatch = new Scp1875ChessMatchState
        {
            Puzzle = spec.Id,
            CorrectMoveIndex = spec.CorrectIndex,
            SentMinute = world.GameMinute,
        };

        var body = $"国际象棋引擎 SCP-1875 发来三着战术题。\n" +
                   $"提示（研究进度）：{spec.Hint}\n\n" +
                   $"选项：\nA) {spec.Options[0]}\nB) {spec.Options[1]}\nC) {spec.Options[2]}\n\n" +
                   "请在财政/后勤面板或邮件中择一应答。错误着法将损害研究岗 mental。";
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.scp1875.chess.{world.GameMinute}",
            Sender = "Dr. ███ · 异常研究部主管",
            Subject = "SCP-1875 棋局挑战",
            Body = body,
            GameMinute = world.GameMinute,
        });
    }

    private static void SendNovember77AbortMail(GameWorld world)
    {
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.scp1875.n77.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "November-77 演习中止 — SCP-1875",
            Body = "Faraday 笼失效且站点网络遭渗透。SCP-1875 须立即断网隔离。",
            GameMinute = world.GameMinute,
        });
        AuditSystem.AdjustRating(world, -8, "SCP-1875 无线暴露风险");
    }

    private static void TriggerMemeticBreach(GameWorld world)
    {
        var room = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == Scp1875Id);
        if (room == null)
            return;
        ScpBreachRouter.TriggerBreach(world, room, Scp1875Id,
            "SCP-1875 全速运转未获伦理批准，模因危害升级。");
        Cassie.CassieAlertHelper.Broadcast(world, "MEM-1875-01", Cassie.CassiePriority.Critical,
            "SCP-1875 chess engine memetic breach. Cut steam to idle.", "mem:1875:01", 480);
    }

    private static bool IsFaradayActive(GameWorld world)
    {
        var room = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == Scp1875Id);
        // With no SCP-1875 room, the cage counts as intact.
        if (room == null)
            return true;
        return room.ActiveMeasureIds.Contains(FaradayMeasureId) &&
               ContainmentMeasureHelper.AreAllMeasuresActive(world, room, Scp1875Id);
    }

    public static void OnProcedureComplete(GameWorld world)
    {
        // While the object is contained, Update overwrites this flag with IsFaradayActive on every
        // tick, so the value set here lasts only until the next tick.
        world.Scp1875.FaradayIntact = true;
    }

    public static void OnObjectRecovery(GameWorld world)
    {
        world.Scp1875.SteamSpeed = Scp1875SteamSpeed.Idle;
        world.Scp1875.FullSpeedEthicsApproved = false;
        world.Scp1875.ActiveChessMatch = null;
    }

    public static string GetSpeedLabel(Scp1875SteamSpeed speed) => speed switch
    {
        Scp1875SteamSpeed.Idle => "Idle",
        Scp1875SteamSpeed.Low => "Low",
        Scp1875SteamSpeed.Medium => "Medium",
        Scp1875SteamSpeed.High => "High",
        Scp1875SteamSpeed.Full => "Full",
        _ => speed.ToString(),
    };
}
