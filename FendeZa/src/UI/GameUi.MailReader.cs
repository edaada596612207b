/*
 * Routes a finished mail-reader interaction to the game system that owns the mail's decision, then
 * reports the outcome on the status line and closes the reader. A handled result either deletes a
 * mail by id, or finds the mail by id in the world's mail list and maps the chosen action to one
 * static call that receives the world and that mail. Each call reports success as a bool, and most
 * also return an optional message through an out parameter. The code picks either that message or
 * a fixed text for SetStatus. After any handled result the selection in _selectedMailId is
 * cleared, and the close notification runs only when the mail was not deleted.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FendeZa.Core;
using FendeZa.Core.Save;
using FendeZa.Core.Simulation;

namespace FendeZa.UI;

public sealed partial class GameUi
{
    /// <summary>
    /// Reads Handled, Deleted, MailId and Action from the result, plus McdGoods or ModMailChoiceId
    /// for the actions that need them. All game-state changes happen inside the called systems.
    /// This method only chooses the system call, writes the status text, sets the factory flag on
    /// the mail, and does the selection cleanup at the end.
    /// </summary>
    private void HandleMailReaderUpdate(MailReaderUpdateResult result, FendeZa.Core.Simulation.GameWorld world)
    {
        // An unhandled result returns before anything changes. The current mail stays selected and
        // no close notification is sent. Only handled results reach the cleanup after the switch.
        if (!result.Handled)
        {
            return;
        }

        // Deletion takes priority over Action. When Deleted is set with an id, the switch is
        // skipped, so one result cannot both delete a mail and apply a choice. If Deleted is set
        // but MailId is null, neither branch runs, yet the selection is still cleared below and,
        // because Deleted is true, no close notification is sent.
        if (result.Deleted && result.MailId is not null)
        {
            DeleteMail(world, result.MailId);
        }
        else if (result.MailId is not null)
        {
            // Takes the first mail whose Id equals the result's id. If ids repeat, later matches
            // are never reached. If nothing matches, msg is null and no action runs, but the
            // cleanup after the switch still clears the selection and notifies the close.
            var msg = world.Mails.FirstOrDefault(m => m.Id == result.MailId);
            if (msg is not null)
            {
                // The switch has no default branch. An Action value without a case leaves the
                // status line unchanged, yet the reader is still closed afterwards like any other
                // handled result.
                switch (result.Action)
                {
                    // The three propaganda actions share one pattern. On success they show a fixed
                    // confirmation and ignore the out text. On failure they show the system's
                    // error, or a fixed fallback when that error is null.
                    case MailReaderAction.VerifyPropaganda:
                        // verifyErr is only read in the failure branch. Any text the system
                        // returns alongside a true result is never shown.
                        if (FendeZa.Core.ChaosInsurgency.CiPropagandaMailSystem.TryRequestVerification(world, msg, out var verifyErr))
                        {
                            // The success text names a waiting time in game days, but nothing here
                            // schedules or checks that delay. The text is shown exactly as written
                            // whenever the request call returns true.
                            SetStatus("已向 O5 发送核实请求（约 2 游戏日）。");
                        }
                        else
                        {
                            // The ?? fallback means a failing call that returns no message still
                            // gives the player feedback instead of a null status.
                            SetStatus(verifyErr ?? "无法核实。");
                        }

                        break;
                    // Same shape as the verification case, with a different entry point on the
                    // propaganda system and a different fixed confirmation.
                    case MailReaderAction.ExecutePropaganda:
                        if (FendeZa.Core.ChaosInsurgency.CiPropagandaMailSystem.TryExecutePropagandaAction(world, msg, out var execErr))
                        {
                            SetStatus("已执行邮件指令。");
                        }
                        else
                        {
                            SetStatus(execErr ?? "无法执行。");
                        }

                        break;
                    // Archiving goes through its own propaganda entry point and again shows only
                    // fixed text on success.
                    case MailReaderAction.ArchivePropaganda:
                        if (FendeZa.Core.ChaosInsurgency.CiPropagandaMailSystem.TryArchiveAsPropaganda(world, msg, out var archErr))
                        {
                            SetStatus("已归档为 CI 宣传邮件。");
                        }
                        else
                        {
                            SetStatus(archErr ?? "无法归档。");
                        }

                        break;
                    // The UN choices differ from the propaganda ones: the success branch also
                    // prefers the out string. The system can therefore replace the default
                    // confirmation with its own message. For example, a true result with a message
                    // shows that message, and a true result with null shows the fixed reply
                    // confirmation.
                    case MailReaderAction.UnCooperate:
                        if (FendeZa.Core.Goc.UnAnomalyContactSystem.TryApplyChoice(world, msg, FendeZa.Core.Goc.UnDiplomaticChoice.Cooperate, out var unCoopErr))
                        {
                            // The same variable feeds both branches, so one message field serves
                            // as both the success note and the error text.
                            SetStatus(unCoopErr ?? "已答复 UN。");
                        }
                        else
                        {
                            SetStatus(unCoopErr ?? "无法答复。");
                        }

                        break;
                    // Same dispatch as the cooperation case; only the UnDiplomaticChoice value
                    // passed to TryApplyChoice changes.
                    case MailReaderAction.UnCoverUp:
                        if (FendeZa.Core.Goc.UnAnomalyContactSystem.TryApplyChoice(world, msg, FendeZa.Core.Goc.UnDiplomaticChoice.CoverUp, out var unCoverErr))
                        {
                            SetStatus(unCoverErr ?? "已答复 UN。");
                        }
                        else
                        {
                            SetStatus(unCoverErr ?? "无法答复。");
                        }

                        break;
                    // The third UN option, again passed as a different UnDiplomaticChoice value
                    // with identical message handling.
                    case MailReaderAction.UnInvokeImmunity:
                        if (FendeZa.Core.Goc.UnAnomalyContactSystem.TryApplyChoice(world, msg, FendeZa.Core.Goc.UnDiplomaticChoice.InvokeImmunity, out var unImmErr))
                        {
                            SetStatus(unImmErr ?? "已答复 UN。");
                        }
                        else
                        {
                            SetStatus(unImmErr ?? "无法答复。");
                        }

                        break;
                    // Ransom replies use the out-first pattern on both branches. A system message
                    // always wins over the fixed payment confirmation or the fixed failure text.
                    case MailReaderAction.GocRansomPay:
                        if (FendeZa.Core.Goc.GocDiplomaticRansomSystem.TryApplyChoice(
                                world,
                                msg,
                                FendeZa.Core.Goc.GocRansomChoice.Pay,
                                out var ransomPayErr))
                        {
                            SetStatus(ransomPayErr ?? "已支付赎金。");
                        }
                        else
                        {
                            SetStatus(ransomPayErr ?? "无法支付。");
                        }

                        break;
                    // Declining goes through the same TryApplyChoice as paying, distinguished only
                    // by GocRansomChoice.Decline.
                    case MailReaderAction.GocRansomDecline:
                        if (FendeZa.Core.Goc.GocDiplomaticRansomSystem.TryApplyChoice(
                                world,
                                msg,
                                FendeZa.Core.Goc.GocRansomChoice.Decline,
                                out var ransomDeclineErr))
                        {
                            SetStatus(ransomDeclineErr ?? "已拒绝赎金协议。");
                        }
                        else
                        {
                            SetStatus(ransomDeclineErr ?? "无法答复。");
                        }

                        break;
                    // The three information-sharing actions call one entry point with a
                    // GocInfoShareChoice value. On success and on failure they show the out
                    // message if present, else fixed text.
                    case MailReaderAction.GocInfoShareLimited:
                        if (FendeZa.Core.Goc.GocInformationSharingSystem.TryApplyChoice(
                                world,
                                msg,
                                FendeZa.Core.Goc.GocInfoShareChoice.Limited,
                                out var infoLimitedErr))
                        {
                            SetStatus(infoLimitedErr ?? "已签署有限共享协议。");
                        }
                        else
                        {
                            SetStatus(infoLimitedErr ?? "无法签署。");
                        }

                        break;
                    // Deep sharing differs from the limited case only in the choice value and the
                    // fixed confirmation.
                    case MailReaderAction.GocInfoShareDeep:
                        if (FendeZa.Core.Goc.GocInformationSharingSystem.TryApplyChoice(
                                world,
                                msg,
                                FendeZa.Core.Goc.GocInfoShareChoice.Deep,
                                out var infoDeepErr))
                        {
                            SetStatus(infoDeepErr ?? "已签署深度共享协议。");
                        }
                        else
                        {
                            SetStatus(infoDeepErr ?? "无法签署。");
                        }

                        break;
                    // The decline option uses the same call. Its failure fallback is the generic
                    // reply-failure text rather than the signing-failure text used by the two
                    // agreement options.
                    case MailReaderAction.GocInfoShareDecline:
                        if (FendeZa.Core.Goc.GocInformationSharingSystem.TryApplyChoice(
                                world,
                                msg,
                                FendeZa.Core.Goc.GocInfoShareChoice.Decline,
                                out var infoDeclineErr))
                        {
                            SetStatus(infoDeclineErr ?? "已拒绝信息共享。");
                        }
                        else
                        {
                            SetStatus(infoDeclineErr ?? "无法答复。");
                        }

                        break;
                    // Accepting a catalog offer needs a selected item. The `is { } mcdAccept`
                    // pattern null-checks and unwraps McdGoods in one step. When no goods were
                    // picked, the trade system is never called, so no trade takes place and the
                    // player is only prompted to choose.
                    case MailReaderAction.McdCatalogAccept:
                        if (result.McdGoods is { } mcdAccept)
                        {
                            // The unwrapped goods value is passed straight through, so the item
                            // traded is exactly the one the reader sent.
                            if (FendeZa.Core.MarshallCarter.McdTradeSystem.TryApplyChoice(
                                    world,
                                    msg,
                                    FendeZa.Core.MarshallCarter.McdCatalogChoice.Accept,
                                    mcdAccept,
                                    out var mcdAcceptErr))
                            {
                                // The success text is built from GetGoodsLabel for the same goods
                                // value, not from the out string. Any message the trade system
                                // returns on success is discarded.
                                SetStatus(
                                    "MC&D 交易完成：" + FendeZa.Core.MarshallCarter.McdTradeSystem.GetGoodsLabel(mcdAccept));
                            }
                            else
                            {
                                SetStatus(mcdAcceptErr ?? "无法交易。");
                            }
                        }
                        else
                        {
                            // Reached only when McdGoods is null. This prompt is the same one the
                            // negotiate case uses.
                            SetStatus("须选择目录商品。");
                        }

                        break;
                    // Negotiating has the same precondition as accepting: a null McdGoods skips
                    // the call and shows the selection prompt.
                    case MailReaderAction.McdCatalogNegotiate:
                        if (result.McdGoods is { } mcdNeg)
                        {
                            if (FendeZa.Core.MarshallCarter.McdTradeSystem.TryApplyChoice(
                                    world,
                                    msg,
                                    FendeZa.Core.MarshallCarter.McdCatalogChoice.Negotiate,
                                    mcdNeg,
                                    out var mcdNegErr))
                            {
                                // As with acceptance, the confirmation names the negotiated item
                                // through GetGoodsLabel rather than using the system message.
                                SetStatus("MC&D 压价成交：" + FendeZa.Core.MarshallCarter.McdTradeSystem.GetGoodsLabel(mcdNeg));
                            }
                            else
                            {
                                SetStatus(mcdNegErr ?? "无法谈判。");
                            }
                        }
                        else
                        {
                            SetStatus("须选择目录商品。");
                        }

                        break;
                    // Declining needs no item, so null is passed for the goods argument and there
                    // is no selection check. Unlike accept and negotiate, a success message from
                    // the system is preferred over the fixed text.
                    case MailReaderAction.McdCatalogDecline:
                        if (FendeZa.Core.MarshallCarter.McdTradeSystem.TryApplyChoice(
                                world,
                                msg,
                                FendeZa.Core.MarshallCarter.McdCatalogChoice.Decline,
                                null,
                                out var mcdDeclineErr))
                        {
                            SetStatus(mcdDeclineErr ?? "已拒绝 MC&D 目录。");
                        }
                        else
                        {
                            SetStatus(mcdDeclineErr ?? "无法答复。");
                        }

                        break;
                    // The three contact responses go through TryApplyContactChoice with a
                    // CogContactChoice value. Success shows fixed text and ignores the out string.
                    // Failure shows the out string or the generic reply-failure text.
                    case MailReaderAction.CogContactArchive:
                        if (FendeZa.Core.BrokenGod.CogIdeologySystem.TryApplyContactChoice(
                                world,
                                msg,
                                FendeZa.Core.BrokenGod.CogContactChoice.Archive,
                                out var cogArchErr))
                        {
                            SetStatus("已归档破碎之神联络。");
                        }
                        else
                        {
                            SetStatus(cogArchErr ?? "无法答复。");
                        }

                        break;
                    // Same contact entry point, passing SecurityMark; only the confirmation text
                    // differs.
                    case MailReaderAction.CogContactSecurityMark:
                        if (FendeZa.Core.BrokenGod.CogIdeologySystem.TryApplyContactChoice(
                                world,
                                msg,
                                FendeZa.Core.BrokenGod.CogContactChoice.SecurityMark,
                                out var cogMarkErr))
                        {
                            SetStatus("已标记安保。");
                        }
                        else
                        {
                            SetStatus(cogMarkErr ?? "无法答复。");
                        }

                        break;
                    // The ignore response is still a real call into the system, so it can fail and
                    // show an error like the other two contact choices.
                    case MailReaderAction.CogContactIgnore:
                        if (FendeZa.Core.BrokenGod.CogIdeologySystem.TryApplyContactChoice(
                                world,
                                msg,
                                FendeZa.Core.BrokenGod.CogContactChoice.Ignore,
                                out var cogIgnoreErr))
                        {
                            SetStatus("已忽略联络。");
                        }
                        else
                        {
                            SetStatus(cogIgnoreErr ?? "无法答复。");
                        }

                        break;
                    // Infiltration responses use a separate entry point,
                    // TryApplyInfiltrationChoice, with its own CogInfiltrationChoice enum. Each
                    // action must call the method that matches its choice type.
                    case MailReaderAction.CogInfiltrationInvestigate:
                        if (FendeZa.Core.BrokenGod.CogIdeologySystem.TryApplyInfiltrationChoice(
                                world,
                                msg,
                                FendeZa.Core.BrokenGod.CogInfiltrationChoice.Investigate,
                                out var cogInvErr))
                        {
                            SetStatus("已启动渗透调查。");
                        }
                        else
                        {
                            SetStatus(cogInvErr ?? "无法答复。");
                        }

                        break;
                    // The second infiltration option, with the same fixed-success and
                    // error-fallback handling.
                    case MailReaderAction.CogInfiltrationSuppress:
                        if (FendeZa.Core.BrokenGod.CogIdeologySystem.TryApplyInfiltrationChoice(
                                world,
                                msg,
                                FendeZa.Core.BrokenGod.CogInfiltrationChoice.Suppress,
                                out var cogSupErr))
                        {
                            SetStatus("已压制渗透迹象。");
                        }
                        else
                        {
                            SetStatus(cogSupErr ?? "无法答复。");
                        }

                        break;
                    // Ideology proposals use a third entry point, TryApplyIdeologyChoice, and its
                    // CogIdeologyChoice enum.
                    case MailReaderAction.CogIdeologyEmbrace:
                        if (FendeZa.Core.BrokenGod.CogIdeologySystem.TryApplyIdeologyChoice(
                                world,
                                msg,
                                FendeZa.Core.BrokenGod.CogIdeologyChoice.Embrace,
                                out var cogEmErr))
                        {
                            SetStatus("已接纳齿轮科研协议。");
                        }
                        else
                        {
                            SetStatus(cogEmErr ?? "无法答复。");
                        }

                        break;
                    // Rejection goes through the same ideology call; the only change is the choice
                    // value and the confirmation.
                    case MailReaderAction.CogIdeologyReject:
                        if (FendeZa.Core.BrokenGod.CogIdeologySystem.TryApplyIdeologyChoice(
                                world,
                                msg,
                                FendeZa.Core.BrokenGod.CogIdeologyChoice.Reject,
                                out var cogRejErr))
                        {
                            SetStatus("已拒绝意识形态提案。");
                        }
                        else
                        {
                            SetStatus(cogRejErr ?? "无法答复。");
                        }

                        break;
                    // Reporting to O5 is the third ideology option and is handled exactly like
                    // embrace and reject.
                    case MailReaderAction.CogIdeologyReportO5:
                        if (FendeZa.Core.BrokenGod.CogIdeologySystem.TryApplyIdeologyChoice(
                                world,
                                msg,
                                FendeZa.Core.BrokenGod.CogIdeologyChoice.ReportO5,
                                out var cogO5Err))
                        {
                            SetStatus("已上报 O5。");
                        }
                        else
                        {
                            SetStatus(cogO5Err ?? "无法答复。");
                        }

                        break;
                    // Whisper reports go through TryApplyWhisperChoice. Success text is fixed, and
                    // failure shows the system error or the generic fallback.
                    case MailReaderAction.FleshWhisperDismiss:
                        if (FendeZa.Core.FleshCult.FleshCultSystem.TryApplyWhisperChoice(
                                world,
                                msg,
                                FendeZa.Core.FleshCult.FleshWhisperChoice.Dismiss,
                                out var fw1Err))
                        {
                            SetStatus("已记录低语报告。");
                        }
                        else
                        {
                            SetStatus(fw1Err ?? "无法答复。");
                        }

                        break;
                    // The patrol option uses the same whisper entry point with
                    // FleshWhisperChoice.Patrol.
                    case MailReaderAction.FleshWhisperPatrol:
                        if (FendeZa.Core.FleshCult.FleshCultSystem.TryApplyWhisperChoice(
                                world,
                                msg,
                                FendeZa.Core.FleshCult.FleshWhisperChoice.Patrol,
                                out var fw2Err))
                        {
                            SetStatus("已加强 bio-seal 巡逻。");
                        }
                        else
                        {
                            SetStatus(fw2Err ?? "无法答复。");
                        }

                        break;
                    // Contact responses use TryApplyContactChoice on FleshCultSystem, which is a
                    // different call from the whisper one, with its own FleshContactChoice values.
                    case MailReaderAction.FleshContactRefuse:
                        if (FendeZa.Core.FleshCult.FleshCultSystem.TryApplyContactChoice(
                                world,
                                msg,
                                FendeZa.Core.FleshCult.FleshContactChoice.Refuse,
                                out var fc1Err))
                        {
                            SetStatus("已拒绝教派接触。");
                        }
                        else
                        {
                            SetStatus(fc1Err ?? "无法答复。");
                        }

                        break;
                    // Listening is the middle contact option; message handling matches refusal.
                    case MailReaderAction.FleshContactListen:
                        if (FendeZa.Core.FleshCult.FleshCultSystem.TryApplyContactChoice(
                                world,
                                msg,
                                FendeZa.Core.FleshCult.FleshContactChoice.Listen,
                                out var fc2Err))
                        {
                            SetStatus("已启动聆听审查。");
                        }
                        else
                        {
                            SetStatus(fc2Err ?? "无法答复。");
                        }

                        break;
                    // The sacrifice option is dispatched the same way. Whatever it costs is
                    // decided inside FleshCultSystem, not here.
                    case MailReaderAction.FleshContactSacrifice:
                        if (FendeZa.Core.FleshCult.FleshCultSystem.TryApplyContactChoice(
                                world,
                                msg,
                                FendeZa.Core.FleshCult.FleshContactChoice.Sacrifice,
                                out var fc3Err))
                        {
                            SetStatus("已献祭样本。");
                        }
                        else
                        {
                            SetStatus(fc3Err ?? "无法答复。");
                        }

                        break;
                    // Ritual responses use TryApplyRitualChoice with a FleshRitualChoice value and
                    // the usual fixed-success, error-fallback text.
                    case MailReaderAction.FleshRitualAccept:
                        if (FendeZa.Core.FleshCult.FleshCultSystem.TryApplyRitualChoice(
                                world,
                                msg,
                                FendeZa.Core.FleshCult.FleshRitualChoice.Accept,
                                out var fr1Err))
                        {
                            SetStatus("血肉仪式已启动。");
                        }
                        else
                        {
                            SetStatus(fr1Err ?? "无法答复。");
                        }

                        break;
                    // Purging is the second ritual option through the same call.
                    case MailReaderAction.FleshRitualPurge:
                        if (FendeZa.Core.FleshCult.FleshCultSystem.TryApplyRitualChoice(
                                world,
                                msg,
                                FendeZa.Core.FleshCult.FleshRitualChoice.Purge,
                                out var fr2Err))
                        {
                            SetStatus("教派已清洗。");
                        }
                        else
                        {
                            SetStatus(fr2Err ?? "无法答复。");
                        }

                        break;
                    // The third ritual option. Its confirmation is fixed text shown whenever the
                    // call returns true.
                    case MailReaderAction.FleshRitualMtfSweep:
                        if (FendeZa.Core.FleshCult.FleshCultSystem.TryApplyRitualChoice(
                                world,
                                msg,
                                FendeZa.Core.FleshCult.FleshRitualChoice.MtfSweep,
                                out var fr3Err))
                        {
                            SetStatus("MTF 扫荡完成。");
                        }
                        else
                        {
                            SetStatus(fr3Err ?? "无法答复。");
                        }

                        break;
                    // Convergence responses have their own entry point, TryApplyConvergenceChoice,
                    // with two choices.
                    case MailReaderAction.FleshConvergenceEmbrace:
                        if (FendeZa.Core.FleshCult.FleshCultSystem.TryApplyConvergenceChoice(
                                world,
                                msg,
                                FendeZa.Core.FleshCult.FleshConvergenceChoice.Embrace,
                                out var fc4Err))
                        {
                            SetStatus("血肉合成路径已解锁。");
                        }
                        else
                        {
                            SetStatus(fc4Err ?? "无法答复。");
                        }

                        break;
                    // The purify option through the convergence call, handled like embrace.
                    case MailReaderAction.FleshConvergencePurify:
                        if (FendeZa.Core.FleshCult.FleshCultSystem.TryApplyConvergenceChoice(
                                world,
                                msg,
                                FendeZa.Core.FleshCult.FleshConvergenceChoice.Purify,
                                out var fc5Err))
                        {
                            SetStatus("净化仪式已执行。");
                        }
                        else
                        {
                            SetStatus(fc5Err ?? "无法答复。");
                        }

                        break;
                    // Authorizing a joint operation uses the out-first pattern on success, so a
                    // system message replaces the fixed authorization text.
                    case MailReaderAction.GocJointOpAuthorize:
                        if (FendeZa.Core.Goc.GocJointOperationSystem.TryApplyChoice(
                                world,
                                msg,
                                FendeZa.Core.Goc.GocJointOpChoice.Authorize,
                                out var jointAuErr))
                        {
                            SetStatus(jointAuErr ?? "GOC 联合作战已授权。");
                        }
                        else
                        {
                            SetStatus(jointAuErr ?? "无法授权。");
                        }

                        break;
                    // The decline option uses the same call but ignores the out string on success
                    // and always shows fixed text, unlike the authorize case.
                    case MailReaderAction.GocJointOpDecline:
                        if (FendeZa.Core.Goc.GocJointOperationSystem.TryApplyChoice(
                                world,
                                msg,
                                FendeZa.Core.Goc.GocJointOpChoice.Decline,
                                out var jointDecErr))
                        {
                            SetStatus("已拒绝联合作战。");
                        }
                        else
                        {
                            SetStatus(jointDecErr ?? "无法答复。");
                        }

                        break;
                    // The nuisance responses pass an AwcyChoice to one TryApplyChoice call.
                    // Success shows fixed text per choice. Failure uses the out error or a
                    // choice-specific fallback.
                    case MailReaderAction.AwcyDemolish:
                        if (FendeZa.Core.Awcy.AwcyNuisanceSystem.TryApplyChoice(
                                world,
                                msg,
                                FendeZa.Core.Awcy.AwcyChoice.Demolish,
                                out var awcyDemolishErr))
                        {
                            SetStatus("装置已拆除。");
                        }
                        else
                        {
                            SetStatus(awcyDemolishErr ?? "无法拆除。");
                        }

                        break;
                    // Archiving the installation uses the same call with AwcyChoice.Archive.
                    case MailReaderAction.AwcyArchive:
                        if (FendeZa.Core.Awcy.AwcyNuisanceSystem.TryApplyChoice(
                                world,
                                msg,
                                FendeZa.Core.Awcy.AwcyChoice.Archive,
                                out var awcyArchiveErr))
                        {
                            SetStatus("装置已封存。");
                        }
                        else
                        {
                            SetStatus(awcyArchiveErr ?? "无法封存。");
                        }

                        break;
                    // The cover-up option completes the three nuisance responses with the same
                    // handling.
                    case MailReaderAction.AwcyCoverUp:
                        if (FendeZa.Core.Awcy.AwcyNuisanceSystem.TryApplyChoice(
                                world,
                                msg,
                                FendeZa.Core.Awcy.AwcyChoice.CoverUp,
                                out var awcyCoverErr))
                        {
                            SetStatus("公关掩盖完成。");
                        }
                        else
                        {
                            SetStatus(awcyCoverErr ?? "无法掩盖。");
                        }

                        break;
                    // The epidemic crisis exposes three quarantine choices through one
                    // TryApplyChoice with an EpidemicChoice value. Each has a fixed confirmation
                    // and its own failure fallback.
                    case MailReaderAction.EpidemicStandard:
                        if (FendeZa.Core.RandomCrises.EpidemicQuarantineSystem.TryApplyChoice(
                                world,
                                msg,
                                FendeZa.Core.RandomCrises.EpidemicChoice.Standard,
                                out var epiStdErr))
                        {
                            SetStatus("已维持标准检疫。");
                        }
                        else
                        {
                            SetStatus(epiStdErr ?? "无法答复。");
                        }

                        break;
                    // The accelerated purge follows the same pattern; its fallback says the plan
                    // could not be started rather than answered.
                    case MailReaderAction.EpidemicAcceleratedPurge:
                        if (FendeZa.Core.RandomCrises.EpidemicQuarantineSystem.TryApplyChoice(
                                world,
                                msg,
                                FendeZa.Core.RandomCrises.EpidemicChoice.AcceleratedPurge,
                                out var epiPurgeErr))
                        {
                            SetStatus("加速净化方案已启动。");
                        }
                        else
                        {
                            SetStatus(epiPurgeErr ?? "无法启动。");
                        }

                        break;
                    // Requesting the O5 team is the third epidemic choice; its failure fallback
                    // refers to an application.
                    case MailReaderAction.EpidemicO5BioTeam:
                        if (FendeZa.Core.RandomCrises.EpidemicQuarantineSystem.TryApplyChoice(
                                world,
                                msg,
                                FendeZa.Core.RandomCrises.EpidemicChoice.O5BioTeam,
                                out var epiBioErr))
                        {
                            SetStatus("O5 生物特遣队已接管。");
                        }
                        else
                        {
                            SetStatus(epiBioErr ?? "无法申请。");
                        }

                        break;
                    // The dream outbreak crisis maps three actions onto DreamMemeticChoice values.
                    // Note that the action names (Rest, Sedation) are shorter than the enum names
                    // (MandatoryRest, SedationProtocol).
                    case MailReaderAction.DreamMemeticRest:
                        if (FendeZa.Core.RandomCrises.DreamMemeticOutbreakSystem.TryApplyChoice(
                                world,
                                msg,
                                FendeZa.Core.RandomCrises.DreamMemeticChoice.MandatoryRest,
                                out var dmRestErr))
                        {
                            SetStatus("强制休息令已发布。");
                        }
                        else
                        {
                            SetStatus(dmRestErr ?? "无法答复。");
                        }

                        break;
                    // The sedation option through the same outbreak call.
                    case MailReaderAction.DreamMemeticSedation:
                        if (FendeZa.Core.RandomCrises.DreamMemeticOutbreakSystem.TryApplyChoice(
                                world,
                                msg,
                                FendeZa.Core.RandomCrises.DreamMemeticChoice.SedationProtocol,
                                out var dmSedErr))
                        {
                            SetStatus("模因镇静协议已启动。");
                        }
                        else
                        {
                            SetStatus(dmSedErr ?? "无法启动。");
                        }

                        break;
                    // Choosing neglect is still sent to the system, so it records the decision and
                    // can fail like the active options.
                    case MailReaderAction.DreamMemeticNeglect:
                        if (FendeZa.Core.RandomCrises.DreamMemeticOutbreakSystem.TryApplyChoice(
                                world,
                                msg,
                                FendeZa.Core.RandomCrises.DreamMemeticChoice.Neglect,
                                out var dmNegErr))
                        {
                            SetStatus("已记录暂不处置。");
                        }
                        else
                        {
                            SetStatus(dmNegErr ?? "无法答复。");
                        }

                        break;
                    // Convoy ambush responses map to ConvoyAmbushChoice. The MTF action passes
                    // MtfEscort.
                    case MailReaderAction.ConvoyAmbushMtf:
                        if (FendeZa.Core.RandomCrises.ConvoyAmbushCrisisSystem.TryApplyChoice(
                                world,
                                msg,
                                FendeZa.Core.RandomCrises.ConvoyAmbushChoice.MtfEscort,
                                out var cvMtfErr))
                        {
                            SetStatus("MTF 护卫已派遣。");
                        }
                        else
                        {
                            SetStatus(cvMtfErr ?? "无法派遣。");
                        }

                        break;
                    // Rerouting goes through the same ambush call with ConvoyAmbushChoice.Reroute.
                    case MailReaderAction.ConvoyAmbushReroute:
                        if (FendeZa.Core.RandomCrises.ConvoyAmbushCrisisSystem.TryApplyChoice(
                                world,
                                msg,
                                FendeZa.Core.RandomCrises.ConvoyAmbushChoice.Reroute,
                                out var cvReroErr))
                        {
                            SetStatus("补给车队已改道。");
                        }
                        else
                        {
                            SetStatus(cvReroErr ?? "无法改道。");
                        }

                        break;
                    // The abandon action maps to AbandonEscort. Its failure fallback asks for
                    // confirmation rather than saying a dispatch failed.
                    case MailReaderAction.ConvoyAmbushAbandon:
                        if (FendeZa.Core.RandomCrises.ConvoyAmbushCrisisSystem.TryApplyChoice(
                                world,
                                msg,
                                FendeZa.Core.RandomCrises.ConvoyAmbushChoice.AbandonEscort,
                                out var cvAbandErr))
                        {
                            SetStatus("已放弃护卫。");
                        }
                        else
                        {
                            SetStatus(cvAbandErr ?? "无法确认。");
                        }

                        break;
                    // Rift responses pass a RealityRiftChoice. Here the research action maps to
                    // ResearchSeal.
                    case MailReaderAction.RealityRiftResearch:
                        if (FendeZa.Core.RandomCrises.RealityRiftCrisisSystem.TryApplyChoice(
                                world,
                                msg,
                                FendeZa.Core.RandomCrises.RealityRiftChoice.ResearchSeal,
                                out var rrResErr))
                        {
                            SetStatus("已启动科研封补。");
                        }
                        else
                        {
                            SetStatus(rrResErr ?? "无法启动。");
                        }

                        break;
                    // The engineer action maps to EngineerEmergency in the same rift call.
                    case MailReaderAction.RealityRiftEngineer:
                        if (FendeZa.Core.RandomCrises.RealityRiftCrisisSystem.TryApplyChoice(
                                world,
                                msg,
                                FendeZa.Core.RandomCrises.RealityRiftChoice.EngineerEmergency,
                                out var rrEngErr))
                        {
                            SetStatus("工程师应急封补已启动。");
                        }
                        else
                        {
                            SetStatus(rrEngErr ?? "无法启动。");
                        }

                        break;
                    // The third rift option, O5Stabilizer, handled like the other two.
                    case MailReaderAction.RealityRiftO5Stabilizer:
                        if (FendeZa.Core.RandomCrises.RealityRiftCrisisSystem.TryApplyChoice(
                                world,
                                msg,
                                FendeZa.Core.RandomCrises.RealityRiftChoice.O5Stabilizer,
                                out var rrO5Err))
                        {
                            SetStatus("O5 现实稳定剂已投放。");
                        }
                        else
                        {
                            SetStatus(rrO5Err ?? "无法执行。");
                        }

                        break;
                    // Time-loop resolutions pass a TimeLoopResolutionChoice whose names differ
                    // from the actions (ArchiveSeal152 for TimeLoopArchive152).
                    case MailReaderAction.TimeLoopArchive152:
                        if (FendeZa.Core.RandomCrises.TimeLoopCrisisSystem.TryApplyChoice(
                                world,
                                msg,
                                FendeZa.Core.RandomCrises.TimeLoopResolutionChoice.ArchiveSeal152,
                                out var tlArchErr))
                        {
                            SetStatus("SCP-152 矛盾条目已封存。");
                        }
                        else
                        {
                            SetStatus(tlArchErr ?? "无法处置。");
                        }

                        break;
                    // The abort action maps to Abort087Review; its failure fallback refers to
                    // aborting.
                    case MailReaderAction.TimeLoopAbort087:
                        if (FendeZa.Core.RandomCrises.TimeLoopCrisisSystem.TryApplyChoice(
                                world,
                                msg,
                                FendeZa.Core.RandomCrises.TimeLoopResolutionChoice.Abort087Review,
                                out var tlAbErr))
                        {
                            SetStatus("087 探索已中止并复核。");
                        }
                        else
                        {
                            SetStatus(tlAbErr ?? "无法中止。");
                        }

                        break;
                    // The ethics action maps to EthicsTimeAnomaly, the third resolution value.
                    case MailReaderAction.TimeLoopEthicsCase:
                        if (FendeZa.Core.RandomCrises.TimeLoopCrisisSystem.TryApplyChoice(
                                world,
                                msg,
                                FendeZa.Core.RandomCrises.TimeLoopResolutionChoice.EthicsTimeAnomaly,
                                out var tlEthErr))
                        {
                            SetStatus("伦理时间异常案已提交。");
                        }
                        else
                        {
                            SetStatus(tlEthErr ?? "无法提交。");
                        }

                        break;
                    // From here on, several systems return only a bool with no out message.
                    // Failure text is therefore always fixed and cannot say why the call was
                    // rejected.
                    case MailReaderAction.SiteTransferAccept:
                        if (FendeZa.Core.Simulation.SiteTransferContinuitySystem.TryAccept(world, msg))
                        {
                            SetStatus("已接受姐妹站点转运续营方案。");
                        }
                        else
                        {
                            SetStatus("无法接受转运方案。");
                        }

                        break;
                    // Declining the transfer uses the separate TryDecline method rather than a
                    // choice value.
                    case MailReaderAction.SiteTransferDecline:
                        if (FendeZa.Core.Simulation.SiteTransferContinuitySystem.TryDecline(world, msg))
                        {
                            SetStatus("已拒绝转运方案。");
                        }
                        else
                        {
                            SetStatus("无法答复。");
                        }

                        break;
                    // The supervision failure text names low balance as a possible cause. The call
                    // gives no reason, so the text only suggests it.
                    case MailReaderAction.GocSupervisionAccept:
                        if (FendeZa.Core.Simulation.GocSupervisionContinuitySystem.TryAccept(world, msg))
                        {
                            SetStatus("GOC 监管续营协议已生效。");
                        }
                        else
                        {
                            SetStatus("无法接受监管协议（可能余额不足）。");
                        }

                        break;
                    // Declining supervision uses TryDecline and shows a generic failure text.
                    case MailReaderAction.GocSupervisionDecline:
                        if (FendeZa.Core.Simulation.GocSupervisionContinuitySystem.TryDecline(world, msg))
                        {
                            SetStatus("已拒绝 GOC 监管协议。");
                        }
                        else
                        {
                            SetStatus("无法答复。");
                        }

                        break;
                    // The three vote actions pass an O5VoteStance to TryApplyStance. All failures
                    // share one fixed text.
                    case MailReaderAction.O5VoteRenewStatement:
                        if (FendeZa.Core.Simulation.O5CouncilVoteSystem.TryApplyStance(world, msg, FendeZa.Core.Simulation.O5VoteStance.RenewStatement))
                        {
                            SetStatus("O5 续任陈述已提交，站点继续运营。");
                        }
                        else
                        {
                            SetStatus("无法提交表决立场。");
                        }

                        break;
                    // The observation period stance goes through the same call with its own
                    // confirmation.
                    case MailReaderAction.O5VoteObservationPeriod:
                        if (FendeZa.Core.Simulation.O5CouncilVoteSystem.TryApplyStance(world, msg, FendeZa.Core.Simulation.O5VoteStance.ObservationPeriod))
                        {
                            SetStatus("观察期请求已受理。");
                        }
                        else
                        {
                            SetStatus("无法提交表决立场。");
                        }

                        break;
                    // Abstaining is also submitted as a stance, so it can fail with the shared
                    // failure text.
                    case MailReaderAction.O5VoteAbstain:
                        if (FendeZa.Core.Simulation.O5CouncilVoteSystem.TryApplyStance(world, msg, FendeZa.Core.Simulation.O5VoteStance.Abstain))
                        {
                            SetStatus("O5 表决弃权已记录。");
                        }
                        else
                        {
                            SetStatus("无法提交表决立场。");
                        }

                        break;
                    // The five sub-designation actions pass a SiteSubDesignationChoice to one
                    // TryApplyChoice and share a single failure text. Each success confirmation
                    // names the chosen designation.
                    case MailReaderAction.SubDesignationSilentMeridian:
                        if (FendeZa.Core.Simulation.SiteSubDesignationSystem.TryApplyChoice(world, msg, FendeZa.Core.Simulation.SiteSubDesignationChoice.SilentMeridian))
                        {
                            SetStatus("副代号「静默子午线」已登记。");
                        }
                        else
                        {
                            SetStatus("无法登记副代号。");
                        }

                        break;
                    // Same call with DeepWellObservatory; note that the action name is shorter
                    // than the enum name.
                    case MailReaderAction.SubDesignationDeepWell:
                        if (FendeZa.Core.Simulation.SiteSubDesignationSystem.TryApplyChoice(world, msg, FendeZa.Core.Simulation.SiteSubDesignationChoice.DeepWellObservatory))
                        {
                            SetStatus("副代号「深井观测站」已登记。");
                        }
                        else
                        {
                            SetStatus("无法登记副代号。");
                        }

                        break;
                    // The Legacy422 choice, handled like the other designations.
                    case MailReaderAction.SubDesignationLegacy422:
                        if (FendeZa.Core.Simulation.SiteSubDesignationSystem.TryApplyChoice(world, msg, FendeZa.Core.Simulation.SiteSubDesignationChoice.Legacy422))
                        {
                            SetStatus("副代号「422 遗脉」已登记。");
                        }
                        else
                        {
                            SetStatus("无法登记副代号。");
                        }

                        break;
                    // The ContainmentFrontline choice with the same shared failure text.
                    case MailReaderAction.SubDesignationContainmentFrontline:
                        if (FendeZa.Core.Simulation.SiteSubDesignationSystem.TryApplyChoice(world, msg, FendeZa.Core.Simulation.SiteSubDesignationChoice.ContainmentFrontline))
                        {
                            SetStatus("副代号「收容前线」已登记。");
                        }
                        else
                        {
                            SetStatus("无法登记副代号。");
                        }

                        break;
                    // Keeping the default is sent as a choice too, so the system sees an explicit
                    // decision rather than no reply.
                    case MailReaderAction.SubDesignationKeepDefault:
                        if (FendeZa.Core.Simulation.SiteSubDesignationSystem.TryApplyChoice(world, msg, FendeZa.Core.Simulation.SiteSubDesignationChoice.KeepDefault))
                        {
                            SetStatus("已保持默认站点代号。");
                        }
                        else
                        {
                            SetStatus("无法登记副代号。");
                        }

                        break;
                    // Inbound escort proposals use TryAcceptProposal and TryDeclineProposal. The
                    // acceptance failure text names low balance or an invalid state as possible
                    // causes.
                    case MailReaderAction.SisterSiteInboundAccept:
                        if (FendeZa.Core.RegionalNetwork.SisterSiteInboundTransferSystem.TryAcceptProposal(world, msg))
                        {
                            SetStatus("已接受姐妹站入境押运。");
                        }
                        else
                        {
                            SetStatus("无法接受（余额不足或状态无效）。");
                        }

                        break;
                    // Declining the inbound proposal uses its own method and a generic failure
                    // text.
                    case MailReaderAction.SisterSiteInboundDecline:
                        if (FendeZa.Core.RegionalNetwork.SisterSiteInboundTransferSystem.TryDeclineProposal(world, msg))
                        {
                            SetStatus("已拒绝入境押运邀约。");
                        }
                        else
                        {
                            SetStatus("无法答复。");
                        }

                        break;
                    // Eight inbound-event actions map onto InboundEventChoice values in pairs for
                    // four event kinds: CI ambush, container, memetic and GOC checkpoint. This
                    // call also returns only a bool.
                    case MailReaderAction.InboundEventCiMtf:
                        if (FendeZa.Core.RegionalNetwork.SisterSiteInboundTransferSystem.TryApplyEventChoice(
                                world,
                                msg,
                                FendeZa.Core.RegionalNetwork.InboundEventChoice.CiMtfEscort))
                        {
                            SetStatus("已派遣 MTF 护卫押运车队。");
                        }
                        else
                        {
                            SetStatus("无法处置（余额不足）。");
                        }

                        break;
                    // The reroute option for the CI ambush event, with a generic failure text.
                    case MailReaderAction.InboundEventCiReroute:
                        if (FendeZa.Core.RegionalNetwork.SisterSiteInboundTransferSystem.TryApplyEventChoice(
                                world,
                                msg,
                                FendeZa.Core.RegionalNetwork.InboundEventChoice.CiReroute))
                        {
                            SetStatus("押运车队已改道绕行。");
                        }
                        else
                        {
                            SetStatus("无法处置。");
                        }

                        break;
                    // The third CI ambush option maps to CiAbandonEscort.
                    case MailReaderAction.InboundEventCiAbandon:
                        if (FendeZa.Core.RegionalNetwork.SisterSiteInboundTransferSystem.TryApplyEventChoice(
                                world,
                                msg,
                                FendeZa.Core.RegionalNetwork.InboundEventChoice.CiAbandonEscort))
                        {
                            SetStatus("已放弃护卫。");
                        }
                        else
                        {
                            SetStatus("无法处置。");
                        }

                        break;
                    // Container stabilization is one of two event options whose failure text names
                    // low balance; the other is the MTF escort.
                    case MailReaderAction.InboundEventContainerStabilize:
                        if (FendeZa.Core.RegionalNetwork.SisterSiteInboundTransferSystem.TryApplyEventChoice(
                                world,
                                msg,
                                FendeZa.Core.RegionalNetwork.InboundEventChoice.ContainerStabilize))
                        {
                            SetStatus("工程师已 stabilize 容器。");
                        }
                        else
                        {
                            SetStatus("无法处置（余额不足）。");
                        }

                        break;
                    // Accepting the container risk maps to ContainerAcceptRisk, with generic
                    // failure text.
                    case MailReaderAction.InboundEventContainerRisk:
                        if (FendeZa.Core.RegionalNetwork.SisterSiteInboundTransferSystem.TryApplyEventChoice(
                                world,
                                msg,
                                FendeZa.Core.RegionalNetwork.InboundEventChoice.ContainerAcceptRisk))
                        {
                            SetStatus("已接受容器风险。");
                        }
                        else
                        {
                            SetStatus("无法处置。");
                        }

                        break;
                    // The memetic event pair starts here; the protocol option maps to
                    // MemeticProtocol.
                    case MailReaderAction.InboundEventMemeticProtocol:
                        if (FendeZa.Core.RegionalNetwork.SisterSiteInboundTransferSystem.TryApplyEventChoice(
                                world,
                                msg,
                                FendeZa.Core.RegionalNetwork.InboundEventChoice.MemeticProtocol))
                        {
                            SetStatus("反模因协议已执行。");
                        }
                        else
                        {
                            SetStatus("无法处置。");
                        }

                        break;
                    // The rush option maps to MemeticRush in the same event call.
                    case MailReaderAction.InboundEventMemeticRush:
                        if (FendeZa.Core.RegionalNetwork.SisterSiteInboundTransferSystem.TryApplyEventChoice(
                                world,
                                msg,
                                FendeZa.Core.RegionalNetwork.InboundEventChoice.MemeticRush))
                        {
                            SetStatus("押运车队加速通过。");
                        }
                        else
                        {
                            SetStatus("无法处置。");
                        }

                        break;
                    // The GOC checkpoint pair starts here; the pass option maps to
                    // GocDiplomaticPass.
                    case MailReaderAction.InboundEventGocPass:
                        if (FendeZa.Core.RegionalNetwork.SisterSiteInboundTransferSystem.TryApplyEventChoice(
                                world,
                                msg,
                                FendeZa.Core.RegionalNetwork.InboundEventChoice.GocDiplomaticPass))
                        {
                            SetStatus("外交通行已批准。");
                        }
                        else
                        {
                            SetStatus("无法处置。");
                        }

                        break;
                    // The detour option maps to GocDetour, the last inbound-event value handled.
                    case MailReaderAction.InboundEventGocDetour:
                        if (FendeZa.Core.RegionalNetwork.SisterSiteInboundTransferSystem.TryApplyEventChoice(
                                world,
                                msg,
                                FendeZa.Core.RegionalNetwork.InboundEventChoice.GocDetour))
                        {
                            SetStatus("押运车队已绕行 GOC 检查站。");
                        }
                        else
                        {
                            SetStatus("无法处置。");
                        }

                        break;
                    // Merge proposals use TryAccept and TryDecline on SiteMergeSystem, with fixed
                    // texts on both outcomes.
                    case MailReaderAction.SiteMergeAccept:
                        if (FendeZa.Core.RegionalNetwork.SiteMergeSystem.TryAccept(world, msg))
                        {
                            SetStatus("站点编制合并已生效，继续运营。");
                        }
                        else
                        {
                            SetStatus("无法接受合并提案。");
                        }

                        break;
                    // Declining the merge reports only the generic reply failure if the call
                    // returns false.
                    case MailReaderAction.SiteMergeDecline:
                        if (FendeZa.Core.RegionalNetwork.SiteMergeSystem.TryDecline(world, msg))
                        {
                            SetStatus("已拒绝编制合并。");
                        }
                        else
                        {
                            SetStatus("无法答复。");
                        }

                        break;
                    // Personnel loans use TryAcceptOffer and TryDeclineOffer. The acceptance
                    // failure text names low balance as the cause.
                    case MailReaderAction.SisterSiteLoanAccept:
                        if (FendeZa.Core.RegionalNetwork.SisterSitePersonnelLoanSystem.TryAcceptOffer(world, msg))
                        {
                            SetStatus("姐妹站专家借调已生效。");
                        }
                        else
                        {
                            SetStatus("无法接受借调（余额不足）。");
                        }

                        break;
                    // Declining the loan uses the offer-decline method with generic failure text.
                    case MailReaderAction.SisterSiteLoanDecline:
                        if (FendeZa.Core.RegionalNetwork.SisterSitePersonnelLoanSystem.TryDeclineOffer(world, msg))
                        {
                            SetStatus("已拒绝借调邀约。");
                        }
                        else
                        {
                            SetStatus("无法答复。");
                        }

                        break;
                    // Joint breach responses pass a JointBreachChoice. Only the MTF support
                    // failure text mentions balance; the other two are generic.
                    case MailReaderAction.JointBreachMtf:
                        if (FendeZa.Core.RegionalNetwork.ExternalBreachContagionSystem.TryApplyChoice(
                                world,
                                msg,
                                FendeZa.Core.RegionalNetwork.JointBreachChoice.MtfSupport))
                        {
                            SetStatus("MTF 远程支援已派遣。");
                        }
                        else
                        {
                            SetStatus("无法响应（余额不足）。");
                        }

                        break;
                    // Sharing intel uses the same breach call with ShareIntel.
                    case MailReaderAction.JointBreachIntel:
                        if (FendeZa.Core.RegionalNetwork.ExternalBreachContagionSystem.TryApplyChoice(
                                world,
                                msg,
                                FendeZa.Core.RegionalNetwork.JointBreachChoice.ShareIntel))
                        {
                            SetStatus("已与外站共享情报。");
                        }
                        else
                        {
                            SetStatus("无法响应。");
                        }

                        break;
                    // Declining the breach request is sent through the same call with
                    // JointBreachChoice.Decline.
                    case MailReaderAction.JointBreachDecline:
                        if (FendeZa.Core.RegionalNetwork.ExternalBreachContagionSystem.TryApplyChoice(
                                world,
                                msg,
                                FendeZa.Core.RegionalNetwork.JointBreachChoice.Decline))
                        {
                            SetStatus("已拒绝外站支援请求。");
                        }
                        else
                        {
                            SetStatus("无法响应。");
                        }

                        break;
                    // Evacuation uses TryAccept and TryDecline on BackupSiteEvacuationSystem, with
                    // fixed texts for both outcomes.
                    case MailReaderAction.BackupEvacAccept:
                        if (FendeZa.Core.RegionalNetwork.BackupSiteEvacuationSystem.TryAccept(world, msg))
                        {
                            SetStatus("备用站撤离完成，站点继续运营。");
                        }
                        else
                        {
                            SetStatus("无法执行撤离。");
                        }

                        break;
                    // Declining evacuation reports the generic reply failure on a false return.
                    case MailReaderAction.BackupEvacDecline:
                        if (FendeZa.Core.RegionalNetwork.BackupSiteEvacuationSystem.TryDecline(world, msg))
                        {
                            SetStatus("已拒绝备用站撤离方案。");
                        }
                        else
                        {
                            SetStatus("无法答复。");
                        }

                        break;
                    // Factory feeding is the only group that does not pass the mail. Instead the
                    // third argument merges the mail's own flag with the world's ChoiceTaken. For
                    // example, a mail flag of false with world ChoiceTaken true passes true, and
                    // so does a mail flag of true with the world flag false.
                    case MailReaderAction.FactoryFeedBlessing:
                        if (FendeZa.Core.Simulation.Scp001ExFactorySystem.TryApplyChoice(
                                world,
                                FactoryFeedingMode.Blessing,
                                msg.FactoryFeedingChoiceTaken || world.Scp001ExFactory.ChoiceTaken,
                                out var ffBlessErr))
                        {
                            // The flag is set only after a successful call, so a failed attempt
                            // leaves this mail's flag unchanged. It is written on the mail object
                            // taken from world.Mails, so later reads of that mail see it.
                            msg.FactoryFeedingChoiceTaken = true;
                            // Success prefers the out message, so the factory system can replace
                            // the fixed confirmation.
                            SetStatus(ffBlessErr ?? "已恢复供奉产线。");
                        }
                        else
                        {
                            SetStatus(ffBlessErr ?? "无法答复。");
                        }

                        break;
                    // The curse mode follows the blessing case exactly: same combined flag, same
                    // flag update on success, same out-first status text.
                    case MailReaderAction.FactoryFeedCurse:
                        if (FendeZa.Core.Simulation.Scp001ExFactorySystem.TryApplyChoice(
                                world,
                                FactoryFeedingMode.Curse,
                                msg.FactoryFeedingChoiceTaken || world.Scp001ExFactory.ChoiceTaken,
                                out var ffCurseErr))
                        {
                            // Marking the mail here means a later attempt on the same mail passes
                            // true as the third argument, whatever the world flag says.
                            msg.FactoryFeedingChoiceTaken = true;
                            SetStatus(ffCurseErr ?? "已维持封存诅咒。");
                        }
                        else
                        {
                            SetStatus(ffCurseErr ?? "无法答复。");
                        }

                        break;
                    // Mod-defined choices need a non-empty choice id. Because && short-circuits,
                    // TryTakeChoice is never called for a null or empty id. Random.Shared is the
                    // process-wide shared Random, so any randomness in the outcome is not seeded
                    // or repeatable from here.
                    case MailReaderAction.ModMailChoice:
                        if (!string.IsNullOrEmpty(result.ModMailChoiceId)
                            && FendeZa.Core.Modding.Declarative.ModMailChoiceSystem.TryTakeChoice(
                                world,
                                msg,
                                result.ModMailChoiceId,
                                Random.Shared,
                                out var modChoiceResult))
                        {
                            // On success the text returned by the mod choice system is shown, with
                            // a fixed reply confirmation when it is null.
                            SetStatus(modChoiceResult ?? "已记录答复。");
                        }
                        else
                        {
                            // Reached both for an empty choice id and for a false return. Either
                            // way the player sees the same fixed failure text, and no message from
                            // the mod system is shown.
                            SetStatus("无法答复。");
                        }

                        break;
                }
            }
        }

        // Cleared on every handled path: after deletion, after any action, and when the mail id
        // matched nothing. The reader never stays pointed at a mail once a result has been
        // handled.
        _selectedMailId = null;
        // Skipped after a deletion. In that path DeleteMail is the only other call made here, so a
        // deleted mail never triggers this close notification.
        if (!result.Deleted)
        {
            NotifyMailReaderClosed(world);
        }
    }
}
