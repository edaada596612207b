/*
 * Holds one in-game mail: an id, sender, subject, body, the game minute it carries and a read
 * flag, plus many groups of fields for the kinds of mail that ask the player to decide something.
 * In most groups an init-only Is… flag marks the kind, a settable …ChoiceTaken flag records that
 * an answer was given, and a settable choice field holds that answer. Some groups also carry
 * payload fixed at creation, such as a target SCP id, catalog entries or a source site. The kind
 * flags are independent booleans, and nothing here limits a mail to one of them.
 */
using FendeZa.Core.Awcy;
using FendeZa.Core.BrokenGod;
using FendeZa.Core.ChaosInsurgency;
using FendeZa.Core.FleshCult;
using FendeZa.Core.Goc;
using FendeZa.Core.MarshallCarter;
using FendeZa.Core.Modding.Declarative;
using FendeZa.Core.RandomCrises;
using FendeZa.Core.RegionalNetwork;
namespace FendeZa.Core.Simulation;
public sealed class MailMessage
{
    /// <summary>
    /// Required at creation along with Subject and Body.
    /// </summary>
    public required string Id { get; init; }
    public string? Sender { get; init; }
    public required string Subject { get; init; }
    public required string Body { get; init; }
    /// <summary>
    /// Stays 0 unless it is set at creation.
    /// </summary>
    public long GameMinute { get; init; }
    /// <summary>
    /// Along with the choice fields, this is one of the few values that can change after creation.
    /// </summary>
    public bool IsRead { get; set; }
    /// <summary>CI 造谣邮件（显示发件人但实为欺骗）。</summary>
    public bool IsCiPropaganda { get; init; }
    /// <summary>是否已处理造谣。</summary>
    public bool PropagandaActionTaken { get; set; }
    /// <summary>
    /// Left null unless it is set at creation.
    /// </summary>
    public CiPropagandaKind? PropagandaKind { get; init; }
    /// <summary>确认结果：伪造 / 未知。</summary>
    public bool? PropagandaVerified { get; set; }
    /// <summary>未知机构接触邮件。</summary>
    public bool IsUnDiplomaticContact { get; init; }
    /// <summary>
    /// Choice fields start at their enum's default value, so only the ChoiceTaken flag tells an
    /// unanswered mail from one answered with that value.
    /// </summary>
    public bool UnChoiceTaken { get; set; }
    public UnDiplomaticChoice UnChoiceKind { get; set; }
    /// <summary>GoC 外交赎回请求。</summary>
    public bool IsGocDiplomaticRansom { get; init; }
    /// <summary>
    /// Set at creation, and left null unless assigned there.
    /// </summary>
    public string? GocRansomTargetScpId { get; init; }
    public bool GocRansomChoiceTaken { get; set; }
    public GocRansomChoice GocRansomChoiceKind { get; set; }
    public bool IsGocInfoShareProposal { get; init; }
    public bool GocInfoShareChoiceTaken { get; set; }
    public GocInfoShareChoice GocInfoShareChoiceKind { get; set; }
    public bool IsShTheftWarning { get; init; }
    public string? ShTheftTargetScpId { get; init; }
    public bool IsMcdCatalog { get; init; }
    public bool McdChoiceTaken { get; set; }
    public McdCatalogChoice McdChoiceKind { get; set; }
    /// <summary>
    /// Starts as an empty list, not null.
    /// </summary>
    public List<string> McdCatalogEntries { get; init; } = [];
    /// <summary>
    /// Stays null until goods are selected.
    /// </summary>
    public McdCatalogGoods? McdSelectedGoods { get; set; }
    public bool IsCogContactMail { get; init; }
    public bool IsCogInfiltrationMail { get; init; }
    public bool IsCogIdeologyProposal { get; init; }
    /// <summary>造谣确认到期的游戏分钟（-1 表示未设置）。</summary>
    public long PropagandaVerifyDueMinute { get; set; } = -1;
    /// <summary>
    /// One taken flag shared by the three Cog mail flags above, each of which has its own choice
    /// field below.
    /// </summary>
    public bool CogChoiceTaken { get; set; }
    public CogContactChoice CogContactChoiceKind { get; set; }
    public CogInfiltrationChoice CogInfiltrationChoiceKind { get; set; }
    public CogIdeologyChoice CogIdeologyChoiceKind { get; set; }
    public bool IsFleshWhisperMail { get; init; }
    public bool IsFleshCultContact { get; init; }
    public bool IsFleshRitualProposal { get; init; }
    public bool IsFleshConvergenceMail { get; init; }
    /// <summary>
    /// One taken flag shared by the four flesh mail flags above, each with its own choice field.
    /// </summary>
    public bool FleshChoiceTaken { get; set; }
    public FleshWhisperChoice FleshWhisperChoiceKind { get; set; }
    public FleshContactChoice FleshContactChoiceKind { get; set; }
    public FleshRitualChoice FleshRitualChoiceKind { get; set; }
    public FleshConvergenceChoice FleshConvergenceChoiceKind { get; set; }
    public bool IsGocJointOpProposal { get; init; }
    public string? GocJointOpTargetScpId { get; init; }
    public bool GocJointOpChoiceTaken { get; set; }
    public GocJointOpChoice GocJointOpChoiceKind { get; set; }
    public bool IsAwcyInstallation { get; init; }
    public bool AwcyChoiceTaken { get; set; }
    public AwcyChoice AwcyChoiceKind { get; set; }
    public bool IsEpidemicQuarantine { get; init; }
    public bool EpidemicChoiceTaken { get; set; }
    public EpidemicChoice EpidemicChoiceKind { get; set; }
    public bool IsDreamMemeticOutbreak { get; init; }
    public bool DreamMemeticChoiceTaken { get; set; }
    public DreamMemeticChoice DreamMemeticChoiceKind { get; set; }
    public bool IsConvoyAmbushCrisis { get; init; }
    public bool ConvoyAmbushChoiceTaken { get; set; }
    public ConvoyAmbushChoice ConvoyAmbushChoiceKind { get; set; }
    public bool IsRealityRiftCrisis { get; init; }
    public bool RealityRiftChoiceTaken { get; set; }
    public RealityRiftChoice RealityRiftChoiceKind { get; set; }
    public bool IsTimeLoopCrisis { get; init; }
    public bool TimeLoopChoiceTaken { get; set; }
    public TimeLoopResolutionChoice TimeLoopChoiceKind { get; set; }
    /// <summary>
    /// This kind has no choice field; the taken flag is all that gets recorded.
    /// </summary>
    public bool IsSiteTransferProposal { get; init; }
    public bool SiteTransferChoiceTaken { get; set; }
    public bool IsGocSupervisionProposal { get; init; }
    public bool GocSupervisionChoiceTaken { get; set; }
    public string? GocSupervisionTargetScpId { get; init; }
    /// <summary>
    /// Like the site transfer kind, this records only whether a choice was taken.
    /// </summary>
    public bool IsO5CouncilVoteProposal { get; init; }
    public bool O5CouncilVoteChoiceTaken { get; set; }
    public bool IsSiteSubDesignationProposal { get; init; }
    public bool SiteSubDesignationChoiceTaken { get; set; }
    public bool IsSisterSiteInboundProposal { get; init; }
    public bool SisterSiteInboundChoiceTaken { get; set; }
    /// <summary>
    /// The answer here is stored as a yes/no bool, not as an enum choice.
    /// </summary>
    public bool SisterSiteInboundAccepted { get; set; }
    public string? SisterSiteInboundScpId { get; init; }
    /// <summary>入境已抵达时的接收/拒绝邮件。</summary>
    public bool IsSisterSiteInboundEvent { get; init; }
    public bool SisterSiteInboundEventChoiceTaken { get; set; }
    /// <summary>
    /// The event kind is fixed at creation, while the player's answer goes in the settable field
    /// below.
    /// </summary>
    public InboundTransferEventKind SisterSiteInboundEventKind { get; init; }
    public InboundEventChoice SisterSiteInboundEventChoice { get; set; }
    public bool IsSiteMergeProposal { get; init; }
    public bool SiteMergeChoiceTaken { get; set; }
    public SiteMergeChoice SiteMergeChoice { get; set; }
    public bool IsSisterSiteLoanProposal { get; init; }
    public bool SisterSiteLoanChoiceTaken { get; set; }
    public SisterSiteLoanChoice SisterSiteLoanChoice { get; set; }
    /// <summary>
    /// The offered expert kind and the source site are both fixed at creation.
    /// </summary>
    public SisterSiteLoanExpertKind SisterSiteLoanOfferKind { get; init; }
    public string? SisterSiteLoanSourceSite { get; init; }
    public bool IsJointBreachProposal { get; init; }
    public bool JointBreachChoiceTaken { get; set; }
    public JointBreachChoice JointBreachChoice { get; set; }
    public bool IsBackupEvacuationProposal { get; init; }
    public bool BackupEvacChoiceTaken { get; set; }
    /// <summary>
    /// Records the accept or decline answer once BackupEvacChoiceTaken is set.
    /// </summary>
    public bool BackupEvacAccepted { get; set; }

    /// <summary>模组声明式消息包 id。</summary>
    public string? ModMailPackageId { get; init; }
    /// <summary>模组消息已选择。</summary>
    public bool ModMailChoiceTaken { get; set; }
    /// <summary>模组消息已选项 id。</summary>
    public string? ModMailSelectedChoiceId { get; set; }
    /// <summary>模组声明式消息选项快照。</summary>
    public List<ModMailChoice> ModMailChoices { get; init; } = [];
    /// <summary>工厂喂食选择邮件。</summary>
    public bool IsFactoryFeedingChoice { get; init; }
    /// <summary>
    /// This kind has no choice field; only whether a choice was taken is stored.
    /// </summary>
    public bool FactoryFeedingChoiceTaken { get; set; }
}
