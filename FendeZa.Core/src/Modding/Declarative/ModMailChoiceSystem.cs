/*
 * Applies a reply to a mod mail at most once. It checks that the mail has choices, is unanswered
 * and has a choice with the given ordinal id, then marks it answered and runs that choice's
 * effects. Each failed check returns false with a reason message.
 */
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Modding.Declarative;

public static class ModMailChoiceSystem
{
    public static bool TryTakeChoice(GameWorld world, MailMessage mail, string choiceId, Random rng, out string? reason)
    {
        reason = null;
        if (mail.ModMailChoices.Count == 0)
        {
            reason = "此邮件无可选答复。";
            return false;
        }

        if (mail.ModMailChoiceTaken)
        {
            reason = "已作出答复。";
            return false;
        }

        var choice = mail.ModMailChoices.FirstOrDefault(c =>
            string.Equals(c.Id, choiceId, StringComparison.Ordinal));
        if (choice == null)
        {
            reason = "无效选项。";
            return false;
        }

        // The mail is marked before the effects run, so if an effect throws the mail still counts
        // as answered.
        mail.ModMailChoiceTaken = true;
        mail.ModMailSelectedChoiceId = choiceId;

        // ModId falls back to the package id; the package's own ModId replaces it only when the
        // world has both state and a registry entry for that package.
        var modId = mail.ModMailPackageId;
        EventPackageInstanceState? pkgState = null;
        if (!string.IsNullOrEmpty(mail.ModMailPackageId) &&
            world.EventPackageStates.TryGetValue(mail.ModMailPackageId, out var s))
        {
            pkgState = s;
            if (world.EventPackageRegistry.TryGet(mail.ModMailPackageId, out var pkg))
                modId = pkg.ModId ?? mail.ModMailPackageId;
        }

        var ctx = new ScriptEvaluationContext
        {
            World = world,
            Rng = rng,
            DeltaMinutes = 3,
            ModId = modId,
            PackageId = mail.ModMailPackageId,
            PackageState = pkgState
        };
        EffectExecutor.ExecuteList(choice.Effects, ctx);

        reason = "已记录答复。";
        return true;
    }
}
