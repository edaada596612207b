/*
 * Upgrades saves older than version 27 by creating one idle standard squad, selecting it for both
 * dispatch and recall, and mailing a notice. The registry is ensured for every save version.
 */
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Mtf;

/// <summary>存档从旧版遗留「总部派遣」升级到 MTF 编队体系。</summary>
public static class MtfSaveMigration
{
    public static void Apply(GameWorld world, int saveVersion)
    {
        MtfHelper.EnsureRegistry();

        if (saveVersion >= 27)
            return;

        // Skipping when squads already exist stops a repeated application from adding a second
        // squad.
        if (world.MtfSquads.Count > 0)
            return;

        // The seed is the game minute cast to int, so the same minute produces the same
        // designation.
        var rng = new Random((int)world.GameMinute);
        var squad = new MtfSquad
        {
            Designation = MtfDesignationGenerator.Generate(rng),
            Kind = MtfTaskForceKind.Standard,
            Status = MtfSquadStatus.Idle
        };
        world.MtfSquads.Add(squad);
        world.SelectedDispatchSquadId = squad.Id;
        world.SelectedRecallSquadId = squad.Id;

        world.Mails.Add(new Simulation.MailMessage
        {
            Id = $"mail.mtf.migration.{world.GameMinute}",
            Sender = "MTF 指挥部",
            Subject = "站点特遣队编制调整通知",
            Body = "O5 议会已批准站点自主培养 MTF 特遣队的试点方案。原「总部派遣」模式已废止。\n\n请完成「站点特遣队计划」科研并建设 MTF 营房、训练场与指挥室。从安保部队提拔候选队员，\n组建就绪编队后方可执行外勤捕获与紧急召回。\n\n当前已预留编队番号，待补充队员与就绪度后方能出动。",
            GameMinute = world.GameMinute
        });
    }
}
