/*
 * Builds mail messages for breach, recontainment and post-mortem events and appends them to the
 * world's mail list. Each body comes from a NarrativeCatalog formatter. Message ids combine the
 * mail kind, an SCP name or id, and the game minute, so two mails of the same kind for the same
 * SCP in the same minute get the same id.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Containment;

namespace FendeZa.Core.Simulation;

/// <summary>N1：突破/再收容邮件与复盘线标记。</summary>
public static class IncidentNarrative
{
    public static void SendBreachMail(GameWorld world, string scpName, string reason)
    {
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.breach.{scpName}.{world.GameMinute}",
            Sender = "站点安保部",
            Subject = $"收容事故报告 — {scpName}",
            Body = NarrativeCatalog.FormatBreachIncidentMail(scpName, reason),
            GameMinute = world.GameMinute
        });
    }

    public static void SendRecontainMail(GameWorld world, string scpName, string location)
    {
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.recontain.{scpName}.{world.GameMinute}",
            Sender = "站点安保部",
            Subject = $"再收容确认 — {scpName}",
            Body = NarrativeCatalog.FormatRecontainMail(scpName, location),
            GameMinute = world.GameMinute
        });
    }

    /// <summary>
    /// This id is built from record.ScpId, while the subject uses ScpName.
    /// </summary>
    public static void SendPostMortemReport(GameWorld world, BreachIncidentRecord record)
    {
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.postmortem.{record.ScpId}.{world.GameMinute}",
            Sender = "站点安保部",
            Subject = $"突破复盘报告 — {record.ScpName}",
            Body = NarrativeCatalog.FormatPostMortemReport(record),
            GameMinute = world.GameMinute
        });
    }
}
