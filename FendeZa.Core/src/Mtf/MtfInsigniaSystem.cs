/*
 * Assigns an insignia id to a squad and sends a one-time filing mail. The mail goes out the first
 * time any squad moves from the exact default id to another id, and a world flag then blocks it
 * for the rest of the game. A squad whose previous id was null or was any non-default id does not
 * trigger the mail.
 */
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Mtf;

public static class MtfInsigniaSystem
{
    public static bool TrySetInsignia(GameWorld world, MtfSquad squad, string? insigniaId)
    {
        if (MtfInsigniaRegistry.Get(insigniaId) is null)
            return false;

        var wasDefault = squad.InsigniaId == MtfInsigniaRegistry.DefaultId;
        // The id is stored exactly as given, so an unknown id is kept and displays as the standard
        // insignia through the registry fallback.
        squad.InsigniaId = insigniaId;

        if (wasDefault && insigniaId != MtfInsigniaRegistry.DefaultId &&
            !world.MtfInsigniaIntroMailSent)
        {
            world.MtfInsigniaIntroMailSent = true;
            world.Mails.Add(new MailMessage
            {
                Id = $"mail.mtf.insignia.{world.GameMinute}",
                Sender = "O5 议会",
                Subject = "特遣队 insignia 定制 — 备案确认",
                Body = $"""
                        站点主管已为编队 {squad.Designation} 指定定制 insignia（{MtfInsigniaRegistry.GetDisplayName(insigniaId)}）。

                        此变更为纯标识备案，不影响作战编制与预算。相关纹章将出现在任务报告与邮件抬头。

                        请确保 insignia 不违反基金会对外保密规范。
                        """.Replace("\r", "").Trim(),
                GameMinute = world.GameMinute
            });
        }

        return true;
    }
}
