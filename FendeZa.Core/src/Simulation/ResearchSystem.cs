/*
 * Advances, starts, cancels and completes tech research stored in world.ActiveResearchProgress, a
 * map from tech id to accumulated points. Update takes the elapsed minutes, builds a shared base
 * rate from ethics and staffing, scales it per node by crisis and SCP multipliers, and completes
 * nodes that reach ResearchCost. StartResearch gates entry through ResearchVisibility.
 * GetStartFailureReason gives the player-facing reason for those gates. CompleteResearch unlocks
 * the tech and then triggers containment, MTF, ethics and mail follow-ups.
 */
using FendeZa.Core.Events;
using FendeZa.Core.Research;

namespace FendeZa.Core.Simulation;

public static class ResearchSystem
{
    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (world.ActiveResearchProgress.Count == 0)
            return;

        float ethicsMul = ResearchVisibility.GetEthicsAdjustedMultiplier(world);
        // An ethics multiplier of zero or less halts all research for the tick.
        if (ethicsMul <= 0f)
            return;

        float staffMul = StaffQuotaSystem.GetResearchEfficiency(world);

        // The base is 3 points per minute. Truncation can zero it: 1 minute × 3 × 0.5 × 0.5 =
        // 0.75, which becomes 0, so nothing advances.
        int pointsPerActive = (int)(deltaMinutes * 3 * ethicsMul * staffMul);
        if (pointsPerActive <= 0)
            return;

        // Iterates over a snapshot because unknown or completed entries are removed inside the
        // loop.
        foreach (string techId in world.ActiveResearchProgress.Keys.ToList())
        {
            TechDefinition? tech = world.TechRegistry.Get(techId);
            if (tech is null)
            {
                // Entries whose tech is no longer registered are dropped.
                world.ActiveResearchProgress.Remove(techId);
                continue;
            }

            // Nodes with unmet prerequisites keep their points but do not advance.
            if (!ResearchVisibility.ArePrerequisitesMet(world, tech))
                continue;

            float perNodeFailureMul = FailedSampleLibrarySystem.GetResearchSpeedMultiplier(world, techId);
            float memeticMul = MarshallCarter.McdTradeSystem.GetMemeticResearchMultiplier(world);
            int nodePoints = pointsPerActive;
            // A memetic multiplier below 1 becomes a bonus: 0.8 gives ×1.2, turning 30 points into
            // 36.
            if (memeticMul < 1f)
                nodePoints = (int)(nodePoints * (2f - memeticMul));
            // Each multiplier truncates separately, so small rates can lose points at every step.
            nodePoints = (int)(nodePoints * FendeZa.Core.RandomCrises.ResearchRaceCrisisSystem.GetResearchSpeedMultiplier(world, techId));
            nodePoints = (int)(nodePoints * Scp135MusicLightSystem.GetResearchMultiplier(world));
            nodePoints = (int)(nodePoints * Scp423FredBookSystem.GetResearchSpeedMultiplier(world));
            // An eligible node gains at least 1 point per tick, even when the failure multiplier
            // rounds its share to 0.
            world.ActiveResearchProgress[techId] += Math.Max(1, (int)(nodePoints * perNodeFailureMul));

            // Points past ResearchCost are lost because completion removes the entry.
            if (world.ActiveResearchProgress[techId] >= tech.ResearchCost)
                CompleteResearch(world, tech);
        }
    }

    public static bool StartResearch(GameWorld world, string techId)
    {
        if (world.UnlockedTechs.Contains(techId))
            return false;

        TechDefinition? tech = world.TechRegistry.Get(techId);
        if (tech is null)
            return false;

        if (!ResearchVisibility.CanStart(world, tech))
            return false;

        if (world.ActiveResearchProgress.ContainsKey(techId))
            return false;

        if (!ResearchVisibility.CanStartMoreResearch(world))
            return false;

        // New projects start at 0 points, and the research race crisis is notified using the
        // shared Random.
        world.ActiveResearchProgress[techId] = 0;
        FendeZa.Core.RandomCrises.ResearchRaceCrisisSystem.OnResearchStarted(world, techId, System.Random.Shared);
        world.AddEvent("研究开始", $"开始研究：{tech.Name}", GameEventSeverity.Info, GameEventCategory.Research);
        return true;
    }

    /// <summary>
    /// Cancelling discards accumulated progress. The event is still logged when the tech id is not
    /// registered.
    /// </summary>
    public static bool CancelResearch(GameWorld world, string techId)
    {
        if (!world.ActiveResearchProgress.Remove(techId))
            return false;

        TechDefinition? tech = world.TechRegistry.Get(techId);
        world.AddEvent("研究取消", tech is null ? "已取消进行中的研究。" : $"已取消研究：{tech.Name}", GameEventSeverity.Info, GameEventCategory.Research);
        return true;
    }

    /// <summary>点击研究节点时的可进性说明；null 表示可开始。</summary>
    public static string? GetStartFailureReason(GameWorld world, TechDefinition tech)
    {
        // Checks run in order and the first hit wins, so a completed node reports completion even
        // while it is on accident cooldown.
        if (world.UnlockedTechs.Contains(tech.Id))
            return "该项目已完成。";

        if (ResearchAccidentSystem.IsOnCooldown(world, tech.Id))
            return "该课题处于事故冷却期。";

        if (ResearchNodeIds.IsScpReverse(tech.Id)
            && ResearchNodeIds.TryParseScpId(tech.Id, out string? reverseScpId)
            && !world.RecoveredBreachSamples.Contains(reverseScpId))
            return "须先从失控行动中回收异常样本。";

        if (!ResearchVisibility.IsVisible(world, tech))
        {
            // Hidden nodes get a specific hint for the lab expansion audit gate and the two named
            // joint nodes, and the generic power-and-prerequisite hint otherwise.
            if (tech.Id == "tech.research.lab3" && !LabSlotSystem.MeetsLab3AuditGate(world))
                return "深层科研实验室扩建须站点审计 ≥75。";
            if (JointResearchSystem.IsJointNode(tech.Id))
            {
                string jointHint = tech.Id switch
                {
                    "research.joint.035-079" =>
                        "须同时收容 SCP-035 与 SCP-079 并完成双方收容规程。",
                    "research.joint.682-106" =>
                        "须同时收容 SCP-682 与 SCP-106 并完成双方收容规程。",
                    _ => "需通电科研中心并完成前置研究。"
                };
                return jointHint;
            }
            return "需通电科研中心并完成前置研究。";
        }

        if (!EthicsSystem.IsResearchApproved(world, tech.Id))
        {
            // An unapproved node reports, in order, a pending review, an unexpired denial, or that
            // a review must first be submitted.
            if (EthicsSystem.HasPendingResearchApproval(world, tech.Id))
                return "伦理立项审查进行中…";
            if (world.ResearchEthicsDeniedUntil.TryGetValue(tech.Id, out long deniedUntil) && world.GameMinute < deniedUntil)
                return "伦理委员会已否决立项，冷却期内不可申请。";
            return "须先提交伦理委员会立项审查。";
        }

        if (world.ActiveResearchProgress.ContainsKey(tech.Id))
            return "该项目已在研究中。";

        // Zero capacity is reported separately from a full set of slots.
        if (ResearchVisibility.GetMaxConcurrentResearch(world) <= 0)
            return "需至少 1 座通电科研中心或实验室。";

        if (!ResearchVisibility.CanStartMoreResearch(world))
        {
            int max = ResearchVisibility.GetMaxConcurrentResearch(world);
            return $"并行研究已达上限（{max}/{max}）。";
        }

        return null;
    }

    private static void CompleteResearch(GameWorld world, TechDefinition tech)
    {
        // The tech is unlocked and removed from progress before the hooks run, so every hook sees
        // it as finished.
        world.UnlockedTechs.Add(tech.Id);
        world.ActiveResearchProgress.Remove(tech.Id);
        FendeZa.Core.RandomCrises.ResearchRaceCrisisSystem.OnResearchCompleted(world, tech);
        ResearchExtensionCompleteHelper.OnTechCompleted(world, tech);
        // The SCP-055 hook runs for any node whose id yields an SCP id.
        if (ResearchNodeIds.TryParseScpId(tech.Id, out string? scpId))
            Scp055MemorySystem.OnResearchCompleted(world, tech.Id);

        // Procedure nodes return early, so they skip the generic completion event, the ethics
        // oversight check and the unlock mail.
        if (ResearchNodeIds.IsScpProcedure(tech.Id)
            && ResearchNodeIds.TryParseScpId(tech.Id, out string? procedureScpId))
        {
            Containment.ContainmentMeasureHelper.UnlockMeasuresFromResearch(world, procedureScpId);
            // Rooms already holding that SCP are resynced so the newly unlocked measures apply
            // there.
            foreach (Build.PlacedStructure room in world.GetAllRooms().Where(r => r.AssignedScpId == procedureScpId))
                Containment.ContainmentMeasureHelper.SyncMeasuresOnAssign(world, room, procedureScpId);

            string name = world.ScpRegistry.Get(procedureScpId)?.Name ?? procedureScpId;
            world.AddEvent("研究完成", $"{tech.Name} — 已解锁 {name} 正式收容措施。", GameEventSeverity.Info, GameEventCategory.Research);
            world.Mails.Add(new MailMessage
            {
                Id = $"mail.research.procedure.{tech.Id}.{world.GameMinute}",
                Sender = "研究部",
                Subject = $"收容规程：{tech.Name}",
                Body = $"经 O5 批准，{name} 的专属收容措施现已可部署。未解锁前突破风险显著升高。",
                GameMinute = world.GameMinute
            });
            if (!string.IsNullOrEmpty(tech.UnlockMtfTaskForceId))
                NotifyMtfUnlock(world, tech.UnlockMtfTaskForceId, name);
            return;
        }

        if (!string.IsNullOrEmpty(tech.UnlockMtfTaskForceId))
            NotifyMtfUnlock(world, tech.UnlockMtfTaskForceId, tech.Name);

        // Nodes that unlock SCPs list those ids. Other nodes fall back to their description.
        string result = tech.UnlockScpIds.Length > 0
            ? $"已解锁 MTF 捕获与收容建造：{string.Join("、", tech.UnlockScpIds)}"
            : tech.Description;
        world.AddEvent("研究完成", $"{tech.Name} — {result}", GameEventSeverity.Info, GameEventCategory.Research);

        // 检查是否需要上报伦理委员会审查
        if (tech.Description.Contains("伦理审查", StringComparison.Ordinal))
        {
            EthicsSystem.OpenResearchOversight(world, tech.Id, tech.Name);
        }

        // The permit mail is sent only when SCP ids were unlocked.
        if (tech.UnlockScpIds.Length > 0)
        {
            world.Mails.Add(new MailMessage
            {
                Id = $"mail.research.unlock.{tech.Id}.{world.GameMinute}",
                Sender = "研究部",
                Subject = $"收容许可：{tech.Name}",
                Body = $"经 O5 批准，站点现已获准捕获并建造以下异常的专用收容设施：\n\n{result}",
                GameMinute = world.GameMinute
            });
        }
    }

    private static void NotifyMtfUnlock(GameWorld world, string taskForceId, string context)
    {
        // The registry is initialised before lookup. An unknown task force id produces no event or
        // mail.
        Mtf.MtfTaskForceRegistry.EnsureInitialized();
        Mtf.MtfTaskForceDefinition? tf = Mtf.MtfTaskForceRegistry.Get(taskForceId);
        if (tf is null)
            return;
        world.AddEvent("特遣队解锁", $"已解锁 {tf.DisplayName} 编制授权。");
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.mtf.unlock.{taskForceId}.{world.GameMinute}",
            Sender = "MTF 指挥部",
            Subject = $"特遣队协同规程 — {tf.DisplayName}",
            Body = $"经研究部与 O5 联合批准，站点现已获准组建 {tf.DisplayName}。\n关联研究：{context}\n\n请前往特遣队指挥室组建编队，并指派经过训练的队员。",
            GameMinute = world.GameMinute
        });
    }
}
