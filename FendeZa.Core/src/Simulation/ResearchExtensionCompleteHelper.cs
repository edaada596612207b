/*
 * Applies the one-off effects when a research tech finishes: an announcement for classified
 * results, then per-tech events, mails, broadcasts or hooks into other systems, then generic
 * handling for joint, reverse-engineering and SCP procedure nodes. The classified broadcast comes
 * first, so it fires even for the failed-sample archive protocol, which hands off to
 * FailedSampleLibrarySystem and returns before any later step. The specific-id branches form one
 * else-if chain, so at most one of them runs per call. The three trailing checks are independent,
 * and more than one can apply to the same tech.
 */
using System;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Research;

namespace FendeZa.Core.Simulation;

public static class ResearchExtensionCompleteHelper
{
    /// <summary>
    /// Takes the world and the finished tech; every effect is applied immediately and nothing is
    /// returned.
    /// </summary>
    public static void OnTechCompleted(GameWorld world, TechDefinition tech)
    {
        // 机密研究完成后广播 C.A.S.S.I.E 公告（不更新可见描述字段）
        if (ResearchDescriptionResolver.IsClassified(tech))
        {
            CassieAlertHelper.Broadcast(
                world,
                "RSH-CLS-01",
                CassiePriority.Attention,
                "Classified research outcome declassified.",
                $"rsh:cls:01:{tech.Id}",
                10080);
        }

        // Early return: this tech gets none of the chain, joint, reverse or procedure handling
        // below.
        if (tech.Id == "tech.failed.sample.protocol")
        {
            FailedSampleLibrarySystem.OnArchiveProtocolCompleted(world, tech);
            return;
        }

        // ResearchAccidentSystem reads this tech from UnlockedTechs for its 0.85 accident factor.
        // This branch only posts the event, mail and broadcast.
        if (tech.Id == "tech.memetic.firewall")
        {
            world.AddEvent("模因防火墙", "全站模因防火墙已部署，012/2521/1981/055 相关危害显著降低。",
                GameEventSeverity.Info, GameEventCategory.Unknown);
            // The mail id joins a fixed prefix with the current game minute, so completions in
            // different minutes get distinct ids.
            world.Mails.Add(new MailMessage
            {
                Id = $"mail.memetic.firewall.{world.GameMinute}",
                Sender = "研究部",
                Subject = "模因防火墙部署完成",
                Body = "模因危害过滤层已接入 C.A.S.S.I.E 与编内终端。模因突破阶段 mental 消耗、泄漏伤亡与 2521 违规惩罚均获得减伤。",
                GameMinute = world.GameMinute
            });
            CassieAlertHelper.Broadcast(world, "MEM-FW-01", CassiePriority.Attention,
                "Memetic firewall deployment complete. Cognitive hazard mitigation active.", "mem:fw:01", 10080);
        }
        else if (tech.Id == "tech.senior.memetic")
        {
            // Posts an event only, with no mail or broadcast.
            world.AddEvent("模因防火墙", "模因防火墙预备协议已生效，编内终端获得初级过滤。",
                GameEventSeverity.Info, GameEventCategory.Unknown);
        }
        else if (tech.Id == "tech.senior.bio")
        {
            world.AddEvent("高级研究", "生物异常协同已完成，生物类 SCP 观察研究效率提升。",
                GameEventSeverity.Info, GameEventCategory.Unknown);
            world.Mails.Add(new MailMessage
            {
                Id = $"mail.senior.bio.{world.GameMinute}",
                Sender = "研究部",
                Subject = "生物异常协同 — 被动能力已激活",
                Body = "高级研究员牵头的生物异常协同协议已生效。008/610/409 等生物类 SCP 观察产出 ×1.15。",
                GameMinute = world.GameMinute
            });
        }
        else if (tech.Id == "tech.senior.counter")
        {
            world.AddEvent("高级研究", "逆异常规程已完成，非观察岗 SCP 自阶段 3 起计入里程碑。",
                GameEventSeverity.Info, GameEventCategory.Unknown);
            world.Mails.Add(new MailMessage
            {
                Id = $"mail.senior.counter.{world.GameMinute}",
                Sender = "研究部",
                Subject = "逆异常规程 — 被动能力已激活",
                Body = "自观察里程碑阶段 3 起，常规收容 SCP 的研究进度以 75% 计入里程碑（未解锁时为 50%）。",
                GameMinute = world.GameMinute
            });
        }
        else if (tech.Id == "tech.applied.ups.advanced")
        {
            world.AddEvent("应用型产出", "Keter UPS 深化已完成，Keter 单元 UPS 续航延长至 90 游戏分钟。",
                GameEventSeverity.Info, GameEventCategory.Unknown);
        }
        else if (tech.Id == "tech.applied.acoustic.enhanced")
        {
            world.AddEvent("应用型产出", "声学阻尼深化已完成，阻尼区声波感知半径额外降低。",
                GameEventSeverity.Info, GameEventCategory.Unknown);
        }
        else if (tech.Id == "tech.applied.reality.anchor")
        {
            // The reality-rift crisis system is notified before the event is posted.
            RandomCrises.RealityRiftCrisisSystem.OnSealResearchCompleted(world);
            world.AddEvent("现实锚定", "现实锚定协议已完成，局部 reality 裂缝已封补。",
                GameEventSeverity.Info, GameEventCategory.Unknown);
        }
        else if (tech.Id == "tech.research.lab3")
        {
            world.AddEvent("科研扩建", "深层科研实验室扩建已完成，全站可建造第三座科研实验室。",
                GameEventSeverity.Info, GameEventCategory.Unknown);
            world.Mails.Add(new MailMessage
            {
                Id = $"mail.lab3.{world.GameMinute}",
                Sender = "研究部",
                Subject = "第三科研实验室授权",
                Body = "深层翼区科研实验室扩建协议已生效。全站科研实验室上限提升至 3 座，并行研究槽位随设施增加。",
                GameMinute = world.GameMinute
            });
        }
        else if (tech.Id == "tech.mtf.loadout")
        {
            world.AddEvent("MTF 装备", "特遣队装备编制已解锁，编队可切换 Breach/Contain/Memetic 套件。",
                GameEventSeverity.Info, GameEventCategory.Unknown);
            world.Mails.Add(new MailMessage
            {
                Id = $"mail.mtf.loadout.{world.GameMinute}",
                Sender = "MTF 指挥部",
                Subject = "特遣队装备编制授权",
                Body = "三套标准装备编制（破门/活捉/模因）已入库。请在指挥室为各编队指定装备；任务将消耗 MTF 弹药库存。",
                GameMinute = world.GameMinute
            });
            CassieAlertHelper.Broadcast(world, "MTF-EQP-01", CassiePriority.Attention,
                "MTF equipment loadout protocols authorized.", "mtf:eqp:01", 10080);
        }
        else if (tech.Id == "tech.cassie.redundancy")
        {
            world.AddEvent("C.A.S.S.I.E", "冗余架构已授权，可在深层建造 C.A.S.S.I.E 冗余节点。",
                GameEventSeverity.Info, GameEventCategory.Unknown);
            world.Mails.Add(new MailMessage
            {
                Id = $"mail.cassie.redundancy.{world.GameMinute}",
                Sender = "O5 议会",
                Subject = "C.A.S.S.I.E 冗余节点授权",
                Body = "主 AI 中枢遭 079 渗透或电磁脉冲破坏时，已通电的冗余节点可接管有限协议功能。备用模式下禁止核弹与协同 MTF。",
                GameMinute = world.GameMinute
            });
        }
        else if (tech.Id == "tech.cassie.scripting")
        {
            // Handled entirely by the scripting system; no event or mail is posted here.
            Cassie.CassieProtocolScriptSystem.OnScriptingUnlocked(world);
        }
        else if (tech.Id == "tech.cassie.deception")
        {
            world.AddEvent("C.A.S.S.I.E", "通讯欺骗协议已授权，可对混沌分裂者播放虚假封锁广播。",
                GameEventSeverity.Info, GameEventCategory.Unknown);
            world.Mails.Add(new MailMessage
            {
                Id = $"mail.cassie.deception.{world.GameMinute}",
                Sender = "O5 议会",
                Subject = "通讯欺骗协议授权",
                Body = "在审计评级达标且站点无真实封锁时，主管可授权 C.A.S.S.I.E 对外播放虚假全站封锁状态，以误导混沌分裂者监听网络。欺骗期间若发生真实危机响应，将触发伦理审查。",
                GameMinute = world.GameMinute
            });
        }
        else if (tech.Id.StartsWith("tech.senior.", StringComparison.Ordinal))
        {
            // Fallback for any other id starting with tech.senior. The memetic, bio and counter
            // ids match earlier branches and never reach it.
            world.AddEvent("高级研究", $"{tech.Name} 已完成，站点获得对应被动能力。",
                GameEventSeverity.Info, GameEventCategory.Unknown);
        }

        // Runs for any joint node, including one that matched a branch above.
        if (JointResearchSystem.IsJointNode(tech.Id))
        {
            JointResearchSystem.ApplyCompletionEffects(world, tech);
        }

        // Needs both the reverse-node test and a parsed SCP id. The effects, event and mail are
        // keyed to that id, and the label falls back to the raw id when the registry has no entry.
        if (ResearchNodeIds.IsScpReverse(tech.Id) && ResearchNodeIds.TryParseScpId(tech.Id, out var scpId))
        {
            ReverseEngineeringSystem.ApplyReverseCompletionEffects(world, scpId);
            var label = world.ScpRegistry.Get(scpId)?.Name ?? scpId;
            world.AddEvent("逆向工程", $"{label} 逆向工程完成 — 站点对该异常的应对能力永久提升。",
                GameEventSeverity.Info, GameEventCategory.Unknown);
            world.Mails.Add(new MailMessage
            {
                Id = $"mail.reverse.complete.{scpId}.{world.GameMinute}",
                Sender = "研究部",
                Subject = $"逆向工程完成 — {label}",
                Body = $"基于失控回收样本的 {tech.Name} 课题已完成。相关收容与响应系统已获得永久优化。",
                GameMinute = world.GameMinute
            });
        }

        // Procedure completions dispatch by SCP id to that SCP's own system; ids not listed here
        // get no extra effect.
        if (ResearchNodeIds.IsScpProcedure(tech.Id) && ResearchNodeIds.TryParseScpId(tech.Id, out var procScpId))
        {
            // These are separate ifs, but the ids are distinct, so at most one hook runs per call.
            if (procScpId == "scp-140")
                Scp140ReadingSystem.OnProcedureComplete(world);
            if (procScpId == "scp-261")
                Scp261VendingSystem.UnlockDangerousTable(world);
            // An scp-221 procedure calls into the SCP-015 pipe-spread system, not an SCP-221
            // system.
            if (procScpId == "scp-221")
                Scp015PipeSpreadSystem.On221ProcedureComplete(world);
            if (procScpId == "scp-1875")
                Scp1875ChessMailSystem.OnProcedureComplete(world);
            if (procScpId == "scp-109")
                Scp109CanteenSystem.OnProcedureComplete(world);
            if (procScpId == "scp-102")
                Scp102ApartmentSystem.OnProcedureComplete(world);
            if (procScpId == "scp-423")
                Scp423FredBookSystem.OnElectronicNotesComplete(world);
            if (procScpId == "scp-398")
                Scp398TeaServiceSystem.OnServiceProtocolComplete(world);
            if (procScpId == "scp-3002")
                Scp3002WalkerSystem.OnProcedureComplete(world);
            if (procScpId == "scp-1425")
                Scp1425PublicationSystem.OnProcedureComplete(world);
            if (procScpId == "scp-001-ex")
                Scp001ExFactorySystem.OnProcedureComplete(world);
            if (procScpId == "scp-4000")
                Scp4000NamingSystem.OnProcedureComplete(world);
        }
    }
}
