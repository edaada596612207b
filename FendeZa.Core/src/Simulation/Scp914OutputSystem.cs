/*
 * Produces a weekly SCP-914 batch while a secure, finished 914 room exists, a powered 914 room
 * exists and output is not suspended. Update seeds the output clock on the first operational tick.
 * After that it calls ApplyOutput once at least 10080 minutes have passed, moving the clock first,
 * so a blocked batch still restarts the interval. ApplyOutput checks Scp914ApprovalSystem's
 * signatures and the Very Fine permissions and may cause a Very Fine accident breach. Otherwise it
 * adds resources for the chosen target, scaled by the dial multiplier, and then resets approvals
 * for the next cycle.
 */
using System;
using System.Linq;

namespace FendeZa.Core.Simulation;

/// <summary>SCP-914 设施内置运行 — 每周按档位产出资源，可选目标物品。</summary>
public static class Scp914OutputSystem
{
    private const long OutputIntervalMinutes = 10080L; // 7 days
    private const string Scp914Id = "scp-914";
    private const float VeryFineAccidentChance = 0.12f;
    private const long AccidentSuspendMinutes = 20160L; // 14 days

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        if (!Is914Operational(world))
        {
            return;
        }

        long lastOutput = world.Logistics.LastScp914OutputMinute;
        if (lastOutput < 0)
        {
            // Seeding produces nothing, so the first batch arrives a full interval after SCP-914
            // first becomes operational.
            world.Logistics.LastScp914OutputMinute = world.GameMinute;
            return;
        }

        if (world.GameMinute - lastOutput < OutputIntervalMinutes)
        {
            return;
        }

        world.Logistics.LastScp914OutputMinute = world.GameMinute;
        ApplyOutput(world, rng);
    }

    public static bool Is914Contained(GameWorld world)
        => world.GetAllRooms().Any(r => r.AssignedScpId == Scp914Id
                                       && r.ContainmentStatus == Build.ContainmentStatus.Secure
                                       && !r.IsUnderConstruction);

    /// <summary>
    /// Containment and power are tested with separate Any calls, so different scp-914 rooms may
    /// satisfy each.
    /// </summary>
    private static bool Is914Operational(GameWorld world)
        => Is914Contained(world)
           && !world.Logistics.Scp914OutputSuspended
           && world.GetAllRooms().Any(r => r.AssignedScpId == Scp914Id
                                          && r.Powered
                                          && !r.IsUnderConstruction);

    public static bool IsVeryFineUnlocked(GameWorld world)
        => world.UnlockedTechs.Contains(Research.ResearchNodeIds.Procedure(Scp914Id));

    /// <summary>
    /// Unlike IsFullyApproved, this checks only the signature flags and ignores their expiry.
    /// </summary>
    public static bool CanUseVeryFine(GameWorld world)
        => IsVeryFineUnlocked(world)
           && world.Scp914Approval.EthicsSigned
           && world.Scp914Approval.ResearchSigned
           && world.Logistics.Scp914VeryFineO5Approved;

    private static void ApplyOutput(GameWorld world, Random rng)
    {
        // Each early return leaves Scp914OutputSuspended set, which stops Update until
        // RefreshSignatureWindow clears it.
        if (!Scp914ApprovalSystem.IsFullyApproved(world))
        {
            world.Logistics.Scp914OutputSuspended = true;
            world.AddEvent("SCP-914 产出", "914 精炼批次因未完成伦理+科研双签而暂停。",
                Events.GameEventSeverity.Warning);
            return;
        }

        var dial = world.Logistics.Scp914Dial;
        if (dial == Scp914Dial.VeryFine && !CanUseVeryFine(world))
        {
            world.Logistics.Scp914OutputSuspended = true;
            world.AddEvent("SCP-914 产出", "Very Fine 档位须科研 procedure 解锁、双签与 O5 批准。",
                Events.GameEventSeverity.Warning);
            return;
        }
        // A 12% accident roll applies per Very Fine batch. The breach return skips the reset at
        // the end, so signatures and O5 approval stay set. If no scp-914 room is found, the batch
        // proceeds normally.
        if (dial == Scp914Dial.VeryFine && rng.NextDouble() < VeryFineAccidentChance)
        {
            var scp914 = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == Scp914Id);
            if (scp914 is not null)
            {
                world.Logistics.Scp914OutputSuspended = true;
                world.Logistics.Scp914AccidentUntilMinute = world.GameMinute + AccidentSuspendMinutes;
                ScpBreachRouter.TriggerBreach(world, scp914, Scp914Id, "SCP-914 Very Fine 档位发生异常产出事故。");
                return;
            }
        }
        // Casts truncate: at Very Fine (1.5) medical gives 22 and MTF gives 37, each clamped to
        // the stock cap.
        float mult = GetOutputMultiplier(dial);

        int cap = LogisticsSystem.GetStockCap(world);
        switch (world.Logistics.Scp914Target)
        {
            case Scp914OutputTarget.Medical:
                int med = (int)(15 * mult);
                world.Logistics.MedicalSupplies = Math.Min(cap, world.Logistics.MedicalSupplies + med);
                world.AddEvent("SCP-914 产出", $"914 精炼批次完成（{GetDialLabel(dial)}），医疗耗材 +{med}。",
                    Events.GameEventSeverity.Info);
                break;
            case Scp914OutputTarget.Mtf:
                int mtf = (int)(25 * mult);
                world.Supplies = Math.Min(cap, world.Supplies + mtf);
                // Each MTF batch adds 0.03 times the multiplier to the discount, capped at 0.15,
                // for example 0.045 per Very Fine batch.
                world.Logistics.MtfSupplyDiscount = Math.Min(0.15f, world.Logistics.MtfSupplyDiscount + 0.03f * mult);
                Mtf.MtfSupplySystem.OnScp914MtfOutput(world);
                world.AddEvent("SCP-914 产出", $"914 精炼批次完成（{GetDialLabel(dial)}），MTF 通用物资 +{mtf}。",
                    Events.GameEventSeverity.Info);
                break;
            // Any other target, including None, takes this research branch, matching
            // GetTargetLabel's fallback.
            default:
                if (dial == Scp914Dial.VeryFine)
                {
                    // Very Fine gives 25 to 40 building materials under the workshop cap plus a
                    // flat ¥8,000 that the multiplier does not scale.
                    int mat = rng.Next(25, 41);
                    int matCap = WorkshopMaterialSystem.GetMaterialCap(world);
                    world.Logistics.BuildingMaterials = Math.Min(matCap, world.Logistics.BuildingMaterials + mat);
                    world.Balance += 8000;
                    world.AddEvent("SCP-914 产出",
                        $"914 Very Fine 批次完成，工坊建材 +{mat}，拨款 ¥8,000。", Events.GameEventSeverity.Info);
                }
                else
                {
                    // Example at Coarse (0.8): 96 research points and ¥4,000.
                    int rp = (int)(120 * mult);
                    int fp = (int)(5000 * mult);
                    world.ResearchPoints += rp;
                    world.Balance += fp;
                    world.AddEvent("SCP-914 产出", $"914 精炼批次完成（{GetDialLabel(dial)}），研究点 +{rp}，拨款 ¥{fp:N0}。",
                        Events.GameEventSeverity.Info);
                }
                break;
        }

        // Fine costs one audit rating point on every batch it produces.
        if (dial == Scp914Dial.Fine)
        {
            AuditSystem.AdjustRating(world, -1, "SCP-914 Fine 档滥用审查");
        }

        // Only completed batches get here; O5 approval and both signatures must be given again for
        // the next batch, and the suspension is lifted.
        world.Logistics.Scp914VeryFineO5Approved = false;
        Scp914ApprovalSystem.OnOutputApplied(world);
    }

    /// <summary>
    /// Unknown dial values fall back to 1:1 output.
    /// </summary>
    public static float GetOutputMultiplier(Scp914Dial dial)
        => dial switch
        {
            Scp914Dial.Rough => 0.6f,
            Scp914Dial.Coarse => 0.8f,
            Scp914Dial.OneToOne => 1f,
            Scp914Dial.Fine => 1.3f,
            Scp914Dial.VeryFine => 1.5f,
            _ => 1f
        };

    public static string GetTargetLabel(Scp914OutputTarget target)
        => target switch
        {
            Scp914OutputTarget.Medical => "医疗",
            Scp914OutputTarget.Mtf => "MTF",
            _ => "科研"
        };

    /// <summary>
    /// Unknown dial values are shown by their enum name.
    /// </summary>
    public static string GetDialLabel(Scp914Dial dial)
        => dial switch
        {
            Scp914Dial.Rough => "Rough",
            Scp914Dial.Coarse => "Coarse",
            Scp914Dial.OneToOne => "1:1",
            Scp914Dial.Fine => "Fine",
            Scp914Dial.VeryFine => "Very Fine",
            _ => dial.ToString()
        };
}
