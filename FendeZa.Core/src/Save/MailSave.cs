/*
 * Data holder for one mail item: header fields and a read flag, then groups that each pair an Is…
 * flag marking the mail's kind with a ChoiceTaken flag and a ChoiceKind string for the answer. No
 * code here keeps the groups exclusive. Outside code sets each value on its own, and a mail with
 * every Is… flag false is still valid to hold. Each group is independent of the others unless its
 * own fields link them.
 */
using System.Collections.Generic;

namespace FendeZa.Core.Save;

public sealed class MailSave
{
    public string Id { get; set; } = "";
    /// <summary>
    /// Sender and the other string properties with no initializer start as null rather than empty,
    /// unlike Subject and Body.
    /// </summary>
    public string Sender { get; set; }
    public string Subject { get; set; } = "";
    public string Body { get; set; } = "";
    public long GameMinute { get; set; }
    public bool IsRead { get; set; }
    public bool IsCiPropaganda { get; set; }
    public bool PropagandaActionTaken { get; set; }
    public string PropagandaKind { get; set; }
    /// <summary>
    /// Nullable bool with three states: null for unset, true or false.
    /// </summary>
    public bool? PropagandaVerified { get; set; }
    /// <summary>
    /// Starts at -1 rather than 0, so a fresh mail differs from one stamped at minute 0.
    /// </summary>
    public long PropagandaVerifyDueMinute { get; set; } = -1;
    public bool IsUnDiplomaticContact { get; set; }
    public bool UnChoiceTaken { get; set; }
    public string UnChoiceKind { get; set; }
    public bool IsGocDiplomaticRansom { get; set; }
    public string GocRansomTargetScpId { get; set; }
    public bool GocRansomChoiceTaken { get; set; }
    public string GocRansomChoiceKind { get; set; }
    public bool IsGocInfoShareProposal { get; set; }
    public bool GocInfoShareChoiceTaken { get; set; }
    public string GocInfoShareChoiceKind { get; set; }
    public bool IsShTheftWarning { get; set; }
    public string ShTheftTargetScpId { get; set; }
    public bool IsMcdCatalog { get; set; }
    public bool McdChoiceTaken { get; set; }
    public string McdChoiceKind { get; set; }
    public string McdSelectedGoods { get; set; }
    /// <summary>
    /// Starts as an empty list, so a fresh mail can be iterated without a null check.
    /// </summary>
    public List<string> McdCatalogEntries { get; set; } = new();
    public bool IsCogContactMail { get; set; }
    public bool IsCogInfiltrationMail { get; set; }
    public bool IsCogIdeologyProposal { get; set; }
    /// <summary>
    /// One flag is shared by the three Cog kinds, while each kind keeps its own ChoiceKind string.
    /// </summary>
    public bool CogChoiceTaken { get; set; }
    public string CogContactChoiceKind { get; set; }
    public string CogInfiltrationChoiceKind { get; set; }
    public string CogIdeologyChoiceKind { get; set; }

    public bool IsFleshWhisperMail { get; set; }
    public bool IsFleshCultContact { get; set; }
    public bool IsFleshRitualProposal { get; set; }
    public bool IsFleshConvergenceMail { get; set; }
    /// <summary>
    /// One flag covers all four Flesh kinds, while each kind keeps its own ChoiceKind string.
    /// </summary>
    public bool FleshChoiceTaken { get; set; }
    public string FleshWhisperChoiceKind { get; set; }
    public string FleshContactChoiceKind { get; set; }
    public string FleshRitualChoiceKind { get; set; }
    public string FleshConvergenceChoiceKind { get; set; }

    public bool IsGocJointOpProposal { get; set; }
    public string GocJointOpTargetScpId { get; set; }
    public bool GocJointOpChoiceTaken { get; set; }
    public string GocJointOpChoiceKind { get; set; }

    public bool IsAwcyInstallation { get; set; }
    public bool AwcyChoiceTaken { get; set; }
    public string AwcyChoiceKind { get; set; }

    public bool IsEpidemicQuarantine { get; set; }
    public bool EpidemicChoiceTaken { get; set; }
    public string EpidemicChoiceKind { get; set; }
    public bool IsDreamMemeticOutbreak { get; set; }
    public bool DreamMemeticChoiceTaken { get; set; }
    public string DreamMemeticChoiceKind { get; set; }
    public bool IsConvoyAmbushCrisis { get; set; }
    public bool ConvoyAmbushChoiceTaken { get; set; }
    public string ConvoyAmbushChoiceKind { get; set; }
    public bool IsRealityRiftCrisis { get; set; }
    public bool RealityRiftChoiceTaken { get; set; }
    public string RealityRiftChoiceKind { get; set; }
    public bool IsTimeLoopCrisis { get; set; }
    public bool TimeLoopChoiceTaken { get; set; }
    public string TimeLoopChoiceKind { get; set; }
    /// <summary>
    /// Mod mail fields hold a package id string, whether a choice was taken, the chosen id and the
    /// list of offered choices.
    /// </summary>
    public string ModMailPackageId { get; set; }
    public bool ModMailChoiceTaken { get; set; }
    public string ModMailSelectedChoiceId { get; set; }
    /// <summary>
    /// Starts empty; its element type comes from the modding namespace, not from this one.
    /// </summary>
    public List<FendeZa.Core.Modding.Declarative.ModMailChoiceSave> ModMailChoices { get; set; } = new();
}
