/*
 * Queues a CASSIE announcement unless its cooldown key is still cooling down, choosing the
 * headline for the priority in the world's broadcast locale and preferring catalog text over the
 * caller's message.
 */
namespace FendeZa.Core.Cassie;

/// <summary>向 CASSIE 频道播发通告（带冷却，供各子系统调用）。</summary>
public static class CassieAlertHelper
{
    public static void Broadcast(
        Simulation.GameWorld world,
        string code,
        CassiePriority priority,
        string message,
        string cooldownKey,
        int cooldownMinutes = 30,
        float holdSeconds = 5f)
    {
        if (world.Cassie.IsOnResponseCooldown(cooldownKey, world.GameMinute, cooldownMinutes))
            return;

        // The cooldown is marked before the announcement is queued, so later calls with this key
        // are measured from the current game minute.
        world.Cassie.MarkResponseCooldown(cooldownKey, world.GameMinute);

        var locale = world.CassieBroadcastLocale;
        var headline = CassieMessageCatalog.GetHeadlineForPriority(priority, locale);
        // When the catalog has a template for this code, the caller's message is ignored and the
        // localized template text is used.
        var displayMessage = CassieMessageCatalog.HasTemplate(code)
            ? CassieMessageCatalog.GetMessage(code, locale)
            : message;

        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = code,
            Headline = headline,
            Message = displayMessage,
            Priority = priority,
            GameMinute = world.GameMinute,
            HoldSeconds = holdSeconds
        }, cooldownKey, cooldownMinutes);
    }
}
