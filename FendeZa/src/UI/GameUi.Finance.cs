/*
 * Computes the hit rectangles for the finance panel's clickable controls without drawing anything.
 * BuildFinanceLayout walks a running y coordinate down the panel. It adds scaled gaps and text
 * line heights for each section, and counts optional lines and rows only when the world state
 * calls for them: breakdown flags, logistics flags, pending offers and which SCPs are contained.
 * It records where the insurance row lands and places the action buttons relative to it. It then
 * keeps advancing y while the BuildFinanceChipRects overloads lay out chip rows, each moving y
 * past its row through the ref parameter. A second coordinate, y2, restarts at the panel top to
 * place the income waterfall controls, and everything is returned in one FinanceLayout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using FendeZa.Core.MarshallCarter;
using FendeZa.Core.Simulation;
using Color = Microsoft.Xna.Framework.Color;

namespace FendeZa.UI;

public sealed partial class GameUi
{
    /// <summary>
    /// Every rectangle is placed from the sums below, so adding, removing or reordering a height
    /// step shifts every control placed after it. When applyScroll is true, _scrollOffset is
    /// subtracted from the start so rectangles follow the scrolled content. When it is false, they
    /// stay in unscrolled panel coordinates.
    /// </summary>
    private FinanceLayout BuildFinanceLayout(Rectangle body, GameWorld world, bool applyScroll)
    {
        // The running top starts S(4) below the body's top edge, minus the scroll offset when
        // applyScroll is set.
        var y = body.Y + UiScale.S(4) - (applyScroll ? _scrollOffset : 0);
        var w = body.Width;
        var breakdown = IncomeBreakdownSystem.GetBreakdown(world);
        // f falls back from the tiny font to the primary font, and is null when _currentFonts is
        // null. Every LineHeight call still receives it together with its numeric second argument.
        var f = _currentFonts?.Tiny ?? _currentFonts?.Primary;

        y += UiScale.S(84); // header + bank tiles
        y += UiText.LineHeight(_currentFonts?.Small ?? f, 24);
        y += UiText.LineHeight(f, 16) * 2; // site wallet lines
        y += UiText.LineHeight(f, 16) * 5; // site detail lines
        // Optional breakdown lines take space only when present: a supply bonus line, a penalty
        // line, and a capped-income notice measured with 18 instead of 16.
        if (breakdown.SupplyBonus > 0) y += UiText.LineHeight(f, 16);
        if (breakdown.Penalty > 0) y += UiText.LineHeight(f, 16);
        if (breakdown.IncomeCapped) y += UiText.LineHeight(f, 18);
        y += UiText.LineHeight(f, 18) * 2;
        // The foundation review notice adds one more 18-measured line only while the world is
        // under review.
        if (AuditSystem.IsUnderFoundationReview(world)) y += UiText.LineHeight(f, 18);

        y += UiScale.S(8) + UiText.LineHeight(_currentFonts?.Small ?? f, 22);
        y += UiText.LineHeight(f, 16) * 6;

        y += UiScale.S(6) + UiScale.S(10);
        y += UiText.LineHeight(_currentFonts?.Body ?? f, 24) * 3;

        y += UiScale.S(12) + UiScale.S(10);
        y += UiText.LineHeight(_currentFonts?.Small ?? f, 22) * 3;
        y += UiText.LineHeight(f, 16) * 2;
        if (world.ProjectedRiskSurcharge > 0) y += UiText.LineHeight(f, 16);
        // Expense detail adds four lines only when monthly expenses are positive. At zero or
        // below, nothing is reserved.
        if (world.MonthlyExpenses > 0) y += UiText.LineHeight(f, 16) * 4;

        // Expense policies block.
        y += UiScale.S(12) + UiScale.S(10);
        y += UiText.LineHeight(_currentFonts?.Small ?? f, 22);
        y += UiText.LineHeight(f, 16) * 3;
        y += UiText.LineHeight(f, 16);
        // The overspend penalty and leak fine lines each appear only when their last recorded
        // amount is above zero.
        if (world.Finance.LastBudgetOverspendPenalty > 0) y += UiText.LineHeight(f, 16);
        if (world.Finance.LastLeakFineTotal > 0) y += UiText.LineHeight(f, 16);

        // Performance appeal + research sponsorship blocks.
        y += UiScale.S(12) + UiScale.S(10);
        y += UiText.LineHeight(_currentFonts?.Small ?? f, 22);
        y += UiText.LineHeight(f, 16) * 8;
        // Three fixed S(14) gaps sit between the appeal and sponsorship parts, independent of
        // their content.
        y += UiScale.S(14) * 3;
        // A status line is reserved only when the label is neither null nor empty.
        if (!string.IsNullOrEmpty(PerformanceAppealSystem.GetStatusLabel(world)))
            y += UiText.LineHeight(f, 16);
        if (!string.IsNullOrEmpty(ResearchSponsorshipSystem.GetStatusLabel(world)))
            y += UiText.LineHeight(f, 16);
        // When a sponsorship offer can be accepted, a full chip row height is reserved before
        // insRow is taken, so the insurance row lands below that reserved space.
        if (ResearchSponsorshipSystem.CanAcceptOffer(world)) y += MeasureFinanceChipRowHeight();
        // insRow is captured now because y keeps growing through the sections below. The insurance
        // switch and submit buttons are later placed at this exact value.
        var insRow = y;
        // At scale 1, S(38) is one 32-pixel button (payH) plus a 6-pixel gap. A submittable appeal
        // takes a second such row.
        y += UiScale.S(38);
        if (PerformanceAppealSystem.CanSubmit(world)) y += UiScale.S(38);

        y += UiScale.S(12) + UiScale.S(10);
        y += UiText.LineHeight(_currentFonts?.Small ?? f, 22) * 3;
        if (world.Logistics.WaterCrisisActive) y += UiText.LineHeight(f, 16);
        // The unrest line appears only at a pressure of 40 or more. For example, 39.9 adds nothing
        // and 40 adds one line.
        if (world.Logistics.DClassUnrestPressure >= 40f) y += UiText.LineHeight(f, 16);

        y += UiScale.S(8) + UiScale.S(8);
        y += UiText.LineHeight(_currentFonts?.Small ?? f, 22);
        // The ration chip row is reserved with the shared chip measure, followed by two fixed
        // detail lines and up to three logistics warning lines.
        y += MeasureFinanceChipRowHeight();
        y += UiText.LineHeight(f, 16) * 2;
        if (world.Logistics.HazardousWasteStockpile > 0) y += UiText.LineHeight(f, 16);
        if (world.Logistics.ColdChainDisrupted) y += UiText.LineHeight(f, 16);
        if (world.Logistics.MedicalPriorityActive) y += UiText.LineHeight(f, 16);

        // Each contained SCP reserves its own block. A block is either a chip row plus one 38
        // button row, a single 38 row, a shorter fixed row, or one text line, depending on the
        // SCP.
        if (Scp914OutputSystem.Is914Contained(world))
        {
            y += MeasureFinanceChipRowHeight() + UiScale.S(38);
        }
        if (Scp261VendingSystem.Is261Contained(world))
        {
            y += MeasureFinanceChipRowHeight() + UiScale.S(38);
        }
        if (Scp207ColaSystem.Is207Contained(world))
        {
            y += UiScale.S(38); // research/ethics row
        }

        if (Scp1875ChessMailSystem.Is1875Contained(world))
        {
            y += MeasureFinanceChipRowHeight() + UiScale.S(38);
        }
        // The SCP-198 rescue row is reserved only when the SCP is contained and a rescue is
        // active, not on either condition alone.
        if (Scp198DoorSystem.Is198Contained(world) && world.Scp198.RescueActive)
        {
            y += UiScale.S(38);
        }
        if (Scp1162MirrorSystem.Is1162Contained(world))
        {
            y += UiScale.S(24);
        }
        if (Scp109CanteenSystem.Is109Contained(world))
        {
            y += UiScale.S(38);
        }
        if (Scp135MusicLightSystem.Is135Contained(world))
        {
            y += MeasureFinanceChipRowHeight() + UiScale.S(20);
        }
        if (Scp398TeaServiceSystem.Is398Contained(world))
        {
            y += UiScale.S(38);
        }
        // As with SCP-198, the SCP-102 row needs both containment and an active rescue.
        if (Scp102ApartmentSystem.Is102Contained(world) && world.Scp102.RescueActive)
        {
            y += UiScale.S(38);
        }
        if (Scp220GasLampSystem.Is220Contained(world))
        {
            y += UiText.LineHeight(f, 16);
        }
        // Any infested cell count above zero adds one line. Zero adds nothing.
        if (Scp015PipeSpreadSystem.GetInfestedCellCount(world) > 0)
        {
            y += UiText.LineHeight(f, 16);
        }
        if (Scp178GogglesSystem.Is178Contained(world))
        {
            y += UiText.LineHeight(f, 16);
        }

        // The closing chip row, then an optional audit line, a fixed S(32), and a 38 row only
        // while an inventory discrepancy is active.
        y += MeasureFinanceChipRowHeight();
        if (InventoryAuditDiscrepancySystem.IsActive(world))
        {
            y += UiText.LineHeight(f, 16);
        }
        y += UiScale.S(32);
        if (InventoryAuditDiscrepancySystem.IsActive(world))
        {
            y += UiScale.S(38);
        }

        // --- Rects ---

        var layout = new FinanceLayout();
        // Two half-width buttons share the width with an S(16) gap. At scale 1 with w = 400, halfW
        // is 192, the submit button starts at x+208 and ends at x+400.
        var halfW = (w - UiScale.S(16)) / 2;
        var payH = UiScale.S(32);
        layout.InsuranceSwitchRect = new Rectangle(body.X, insRow, halfW, payH);
        layout.InsuranceSubmitRect = new Rectangle(body.X + halfW + UiScale.S(16), insRow, halfW, payH);

        // actionRow starts one 6-pixel gap below the insurance buttons. Each optional full-width
        // button pushes it down by payH plus 6.
        var actionRow = insRow + payH + UiScale.S(6);
        if (PerformanceAppealSystem.CanSubmit(world))
        {
            layout.AppealSubmitRect = new Rectangle(body.X, actionRow, w, payH);
            actionRow += payH + UiScale.S(6);
        }
        if (ResearchSponsorshipSystem.CanAcceptOffer(world))
        {
            // sponsorY is a separate copy, so the chip builder's ref advance moves neither
            // actionRow nor y.
            var sponsorY = actionRow;
            layout.SponsorshipRects = BuildFinanceChipRects(body.X, ref sponsorY, w, new[]
            {
                ResearchSponsorshipDepartment.BioResearch,
                ResearchSponsorshipDepartment.AppliedPhysics,
                ResearchSponsorshipDepartment.AnomalousMaterials
            });
            // An extra S(26) follows the department chips before the collaboration buttons.
            sponsorY += UiScale.S(26);
            // Accept and terminate stack in that order. Terminate moves up into accept's slot when
            // no offer is open.
            if (CollaborativeResearchSystem.CanAcceptOffer(world))
            {
                layout.CollaborationAcceptRect = new Rectangle(body.X, sponsorY, w, payH);
                sponsorY += payH + UiScale.S(6);
            }
            if (world.Finance.CollaborationActive)
            {
                layout.CollaborationTerminateRect = new Rectangle(body.X, sponsorY, w, payH);
            }
        }
        else
        {
            // Without a sponsorship offer, the collaboration buttons start directly at actionRow
            // with no chip row above them.
            var collabRow = actionRow;
            if (CollaborativeResearchSystem.CanAcceptOffer(world))
            {
                layout.CollaborationAcceptRect = new Rectangle(body.X, collabRow, w, payH);
                collabRow += payH + UiScale.S(6);
            }
            if (world.Finance.CollaborationActive)
            {
                layout.CollaborationTerminateRect = new Rectangle(body.X, collabRow, w, payH);
            }
        }

        // Chip rows and SCP controls from here continue from y as left by the measuring pass, and
        // each builder advances y past its own row.
        layout.RationRects = BuildFinanceChipRects(body.X, ref y, w, new[]
        {
            RationLevel.Standard, RationLevel.Austerity, RationLevel.Wartime
        });
        // The ration detail and logistics warning lines are stepped over again so the next
        // controls sit below them.
        y += UiText.LineHeight(f, 16) * 2;
        if (world.Logistics.HazardousWasteStockpile > 0) y += UiText.LineHeight(f, 16);
        if (world.Logistics.ColdChainDisrupted) y += UiText.LineHeight(f, 16);
        if (world.Logistics.MedicalPriorityActive) y += UiText.LineHeight(f, 16);

        // SCP-914 chips.
        if (Scp914OutputSystem.Is914Contained(world))
        {
            layout.Scp914Rects = BuildFinanceChipRects(body.X, ref y, w, new[]
            {
                Scp914OutputTarget.Research,
                Scp914OutputTarget.Medical,
                Scp914OutputTarget.Mtf
            });
            // VeryFine is appended only when unlocked, which narrows every dial chip. At w = 400
            // and scale 1, four dials are 94 wide each, and five are 75.
            var dials = new List<Scp914Dial>
            {
                Scp914Dial.Rough, Scp914Dial.Coarse, Scp914Dial.OneToOne, Scp914Dial.Fine
            };
            if (Scp914OutputSystem.IsVeryFineUnlocked(world))
                dials.Add(Scp914Dial.VeryFine);
            layout.Scp914DialRects = BuildFinanceChipRects(body.X, ref y, w, dials.ToArray());
            var ethHalf = (w - UiScale.S(16)) / 2;
            var scpH = UiScale.S(32);
            // The ethics and research buttons split the width like the insurance pair, then y
            // moves one 32-pixel row plus 6.
            layout.Scp914EthicsRect = new Rectangle(body.X, y, ethHalf, scpH);
            layout.Scp914ResearchRect = new Rectangle(body.X + ethHalf + UiScale.S(16), y, ethHalf, scpH);
            y += scpH + UiScale.S(6);
            // The O5 row depends on the dial currently set, not on the unlock check above.
            if (world.Logistics.Scp914Dial == Scp914Dial.VeryFine)
            {
                layout.Scp914VeryFineO5Rect = new Rectangle(body.X, y, w, scpH);
                y += scpH + UiScale.S(6);
            }
        }

        if (Scp294OrderSystem.Is294Contained(world))
        {
            layout.Scp294RecipeRects = BuildFinanceChipRects(body.X, ref y, w, new[]
            {
                Scp294RecipeId.Water, Scp294RecipeId.Coffee,
                Scp294RecipeId.Acid, Scp294RecipeId.Antimatter,
                Scp294RecipeId.Memetic
            });
            // The research and ethics pair exists only while an order is pending. Otherwise y
            // moves past the recipe chips only.
            if (world.Logistics.Scp294PendingOrder is not null)
            {
                var scpH = UiScale.S(32);
                layout.Scp294ResearchRect = new Rectangle(body.X, y, (w - UiScale.S(16)) / 2, scpH);
                layout.Scp294EthicsRect = new Rectangle(body.X + (w - UiScale.S(16)) / 2 + UiScale.S(16), y, (w - UiScale.S(16)) / 2, scpH);
                y += scpH + UiScale.S(6);
            }
        }

        // SCP-500 policy chips.
        layout.Scp500Rects = BuildFinanceChipRects(body.X, ref y, w, new[]
        {
            Scp500Policy.ReserveCritical,
            Scp500Policy.General,
            Scp500Policy.DenyExceptO5
        });

        if (Scp261VendingSystem.Is261Contained(world))
        {
            // This uses the int overload, so each chip carries its coin value (100, 300 or 500)
            // and its width is capped at S(120).
            layout.Scp261CoinRects = BuildFinanceChipRects(body.X, ref y, w,
                new[] { 100, 300, 500 });
            y += UiScale.S(6);
            layout.Scp261ReviewRect = new Rectangle(body.X, y, w, UiScale.S(32));
            y += UiScale.S(38);
        }
        if (Scp207ColaSystem.Is207Contained(world))
        {
            var scpHalf = (w - UiScale.S(16)) / 2;
            var scpH = UiScale.S(32);
            layout.Scp207ResearchRect = new Rectangle(body.X, y, scpHalf, scpH);
            layout.Scp207EthicsRect = new Rectangle(body.X + scpHalf + UiScale.S(16), y, scpHalf, scpH);
            y += scpH + UiScale.S(6);
        }
        if (Scp1875ChessMailSystem.Is1875Contained(world))
        {
            layout.Scp1875SteamRects = BuildFinanceChipRects(body.X, ref y, w, new[]
            {
                Scp1875SteamSpeed.Idle, Scp1875SteamSpeed.Low, Scp1875SteamSpeed.Medium, Scp1875SteamSpeed.High
            });
            y += UiScale.S(6);
            layout.Scp1875FullSpeedRect = new Rectangle(body.X, y, w, UiScale.S(32));
            y += UiScale.S(38);
            var chess1875 = world.Scp1875.ActiveChessMatch;
            // Chess move chips carry the ints 0, 1 and 2 and appear only while a match exists and
            // is unresolved.
            if (chess1875 is not null && !chess1875.Resolved)
            {
                layout.Scp1875ChessRects = BuildFinanceChipRects(body.X, ref y, w, new[] { 0, 1, 2 });
            }
        }
        // Only the rescue flag is checked here; containment is not.
        if (world.Scp198.RescueActive)
        {
            layout.Scp198RescueRect = new Rectangle(body.X, y, w, UiScale.S(32));
            y += UiScale.S(38);
        }
        if (Scp109CanteenSystem.Is109Contained(world))
        {
            layout.Scp109ToggleRect = new Rectangle(body.X, y, w, UiScale.S(32));
            y += UiScale.S(38);
        }
        if (Scp135MusicLightSystem.Is135Contained(world))
        {
            layout.Scp135FreqRects = BuildFinanceChipRects(body.X, ref y, w, new[]
            {
                Scp135Frequency.Calm, Scp135Frequency.Focus, Scp135Frequency.Stimulate
            });
            // A 6-pixel gap follows the frequency chips, added on top of the builder's own
            // advance.
            y += UiScale.S(6);
        }
        if (Scp398TeaServiceSystem.Is398Contained(world))
        {
            var hw = (w - UiScale.S(16)) / 2;
            var sTh = UiScale.S(32);
            layout.Scp398AddGuestRect = new Rectangle(body.X, y, hw, sTh);
            layout.Scp398ClearGuestsRect = new Rectangle(body.X + hw + UiScale.S(16), y, hw, sTh);
            y += sTh + UiScale.S(6);
        }
        if (world.Scp102.RescueActive)
        {
            layout.Scp102RescueRect = new Rectangle(body.X, y, w, UiScale.S(32));
            y += UiScale.S(38);
        }
        if (Scp1162MirrorSystem.Is1162Contained(world))
        {
            layout.Scp1162VaultRect = new Rectangle(body.X, y, w, UiScale.S(32));
            y += UiScale.S(38);
        }

        var railW = (w - UiScale.S(16)) / 2;
        var railH = UiScale.S(32);
        layout.AirdropRect = new Rectangle(body.X, y, railW, railH);
        layout.BlackMarketRect = new Rectangle(body.X + railW + UiScale.S(16), y, railW, railH);
        y += railH + UiScale.S(6);
        // The contact button appears only when the catalog is unlocked. y advances by a full row
        // either way, so the audit buttons sit at the same height regardless.
        if (McdCatalogSystem.IsUnlocked(world))
        {
            layout.McdContactRect = new Rectangle(body.X, y, w, railH);
        }
        y += railH + UiScale.S(6);
        // The investigate and write-off buttons reuse the rail's half width and exist only while a
        // discrepancy is active.
        if (InventoryAuditDiscrepancySystem.IsActive(world))
        {
            layout.AuditInvestigateRect = new Rectangle(body.X, y, railW, railH);
            layout.AuditWriteOffRect = new Rectangle(body.X + railW + UiScale.S(16), y, railW, railH);
        }

        // Re-target back to finance.
        var y2 = body.Y + UiScale.S(4) - (applyScroll ? _scrollOffset : 0);
        y2 += UiScale.S(84);
        y2 += UiText.LineHeight(_currentFonts?.Small ?? f, 24);
        y2 += UiText.LineHeight(f, 16) * 2;
        y2 += UiText.LineHeight(f, 16) * 5;
        if (breakdown.SupplyBonus > 0) y2 += UiText.LineHeight(f, 16);
        if (breakdown.Penalty > 0) y2 += UiText.LineHeight(f, 16);
        if (breakdown.IncomeCapped) y2 += UiText.LineHeight(f, 18);
        y2 += UiText.LineHeight(f, 18) * 2;
        if (AuditSystem.IsUnderFoundationReview(world)) y2 += UiText.LineHeight(f, 18);
        y2 += UiScale.S(8) + UiText.LineHeight(_currentFonts?.Small ?? f, 22);
        y2 += UiText.LineHeight(f, 16) * 6;
        y2 += UiScale.S(6) + UiScale.S(10);
        y2 += UiText.LineHeight(_currentFonts?.Body ?? f, 24) * 3;
        y2 += UiText.LineHeight(f, 18);
        if (world.MonthlyExpenses > 0) y2 += UiText.LineHeight(f, 16) * (world.LastMaintenanceExpense > 0 ? 4 : 1);
        y2 += UiScale.S(8);
        // The waterfall toggle spans the full width, S(24) high, S(8) below the expense lines.
        layout.FinanceWaterfallToggleRect = new Rectangle(body.X, y2, w, UiScale.S(24));
        y2 += UiScale.S(28);
        // Split chip row into 3 mode buttons
        var waterfallModeW = (w - UiScale.S(16)) / 3;
        layout.FinanceWaterfallModeProjectedRect = new Rectangle(body.X, y2, waterfallModeW, UiScale.S(24));
        layout.FinanceWaterfallModeLastRect = new Rectangle(body.X + waterfallModeW + UiScale.S(8), y2, waterfallModeW, UiScale.S(24));
        layout.FinanceWaterfallModeHistoryRect = new Rectangle(body.X + (waterfallModeW + UiScale.S(8)) * 2, y2, waterfallModeW, UiScale.S(24));
        y2 += UiScale.S(28);
        // The history cycle row sits S(28) below the mode buttons.
        layout.FinanceWaterfallHistoryCycleRect = new Rectangle(body.X, y2, w, UiScale.S(22));
        y2 += _financeWaterfallExpanded ? UiScale.S(140) + UiScale.S(24) : UiScale.S(8);

        return layout;
    }

    /// <summary>
    /// Height of one chip row, measured with no font and 18 as LineHeight's second argument, plus
    /// S(30). The measuring pass uses it wherever a chip row will later be built.
    /// </summary>
    private static int MeasureFinanceChipRowHeight()
    {
        return UiText.LineHeight(null, 18) + UiScale.S(30);
    }

    /// <summary>
    /// Labelled chip style. Chips sit S(18) below y, leaving room for a label, are S(26) high, and
    /// y advances by S(44) (18 + 26 at scale 1).
    /// </summary>
    private static List<(Rectangle R, RationLevel Level)> BuildFinanceChipRects(int x, ref int y, int w,
        RationLevel[] values)
    {
        var list = new List<(Rectangle, RationLevel)>();
        // Callers pass non-empty arrays, since an empty one would divide by zero. At w = 400 and
        // scale 1 with three values, bw is 125 and the chips start at x+4, x+133 and x+262.
        var bw = (w - UiScale.S(24)) / values.Length;
        for (var i = 0; i < values.Length; i++)
        {
            var r = new Rectangle(x + UiScale.S(4) + i * (bw + UiScale.S(4)), y + UiScale.S(18),
                bw, UiScale.S(26));
            list.Add((r, values[i]));
        }

        y += UiScale.S(44);
        return list;
    }

    /// <summary>
    /// Same labelled geometry as the ration overload, keyed by output target.
    /// </summary>
    private static List<(Rectangle R, Scp914OutputTarget Target)> BuildFinanceChipRects(int x, ref int y, int w,
        Scp914OutputTarget[] values)
    {
        var list = new List<(Rectangle, Scp914OutputTarget)>();
        var bw = (w - UiScale.S(24)) / values.Length;
        for (var i = 0; i < values.Length; i++)
        {
            var r = new Rectangle(x + UiScale.S(4) + i * (bw + UiScale.S(4)), y + UiScale.S(18),
                bw, UiScale.S(26));
            list.Add((r, values[i]));
        }

        y += UiScale.S(44);
        return list;
    }

    /// <summary>
    /// Same labelled geometry, keyed by SCP-500 policy.
    /// </summary>
    private static List<(Rectangle R, Scp500Policy Policy)> BuildFinanceChipRects(int x, ref int y, int w,
        Scp500Policy[] values)
    {
        var list = new List<(Rectangle, Scp500Policy)>();
        var bw = (w - UiScale.S(24)) / values.Length;
        for (var i = 0; i < values.Length; i++)
        {
            var r = new Rectangle(x + UiScale.S(4) + i * (bw + UiScale.S(4)), y + UiScale.S(18),
                bw, UiScale.S(26));
            list.Add((r, values[i]));
        }

        y += UiScale.S(44);
        return list;
    }

    /// <summary>
    /// Same labelled geometry, so the chip width depends on whether four or five dials are passed.
    /// </summary>
    private static List<(Rectangle R, Scp914Dial Dial)> BuildFinanceChipRects(int x, ref int y, int w,
        Scp914Dial[] values)
    {
        var list = new List<(Rectangle, Scp914Dial)>();
        var bw = (w - UiScale.S(24)) / values.Length;
        for (var i = 0; i < values.Length; i++)
        {
            var r = new Rectangle(x + UiScale.S(4) + i * (bw + UiScale.S(4)), y + UiScale.S(18),
                bw, UiScale.S(26));
            list.Add((r, values[i]));
        }

        y += UiScale.S(44);
        return list;
    }

    /// <summary>
    /// Same labelled geometry. Five recipes at w = 400 and scale 1 give 75-wide chips.
    /// </summary>
    private static List<(Rectangle R, Scp294RecipeId Recipe)> BuildFinanceChipRects(int x, ref int y, int w,
        Scp294RecipeId[] values)
    {
        var list = new List<(Rectangle, Scp294RecipeId)>();
        var bw = (w - UiScale.S(24)) / values.Length;
        for (var i = 0; i < values.Length; i++)
        {
            var r = new Rectangle(x + UiScale.S(4) + i * (bw + UiScale.S(4)), y + UiScale.S(18),
                bw, UiScale.S(26));
            list.Add((r, values[i]));
        }

        y += UiScale.S(44);
        return list;
    }

    /// <summary>
    /// Compact chip style. Chips sit at y itself, are S(28) high with a width capped at S(120), and
    /// y advances by S(34) at scale 1. An empty array adds no chips but still advances y.
    /// </summary>
    private static List<(Rectangle R, int Value)> BuildFinanceChipRects(int x, ref int y, int w,
        int[] values)
    {
        var list = new List<(Rectangle, int)>();
        // The width reserves S(16) per gap, but the chips are spaced by S(8) below. For three
        // values at w = 400 and scale 1, bw = (400 − 32) / 3 = 122, capped to 120, so the chips
        // start at x, x+128 and x+256.
        var bw = (w - UiScale.S(16) * (values.Length - 1)) / Math.Max(1, values.Length);
        bw = Math.Min(bw, UiScale.S(120));
        var h = UiScale.S(28);
        var left = x;
        foreach (var v in values)
        {
            list.Add((new Rectangle(left, y, bw, h), v));
            left += bw + UiScale.S(8);
        }

        y += h + UiScale.S(6);
        return list;
    }

    /// <summary>
    /// Same compact geometry as the int overload, with the width capped at S(90).
    /// </summary>
    private static List<(Rectangle R, Scp1875SteamSpeed Speed)> BuildFinanceChipRects(int x, ref int y, int w,
        Scp1875SteamSpeed[] values)
    {
        var list = new List<(Rectangle, Scp1875SteamSpeed)>();
        var bw = (w - UiScale.S(16) * (values.Length - 1)) / Math.Max(1, values.Length);
        bw = Math.Min(bw, UiScale.S(90));
        var h = UiScale.S(28);
        var left = x;
        foreach (var v in values)
        {
            list.Add((new Rectangle(left, y, bw, h), v));
            left += bw + UiScale.S(8);
        }

        y += h + UiScale.S(6);
        return list;
    }

    /// <summary>
    /// Same compact geometry, with the width capped at S(90).
    /// </summary>
    private static List<(Rectangle R, Scp135Frequency Band)> BuildFinanceChipRects(int x, ref int y, int w,
        Scp135Frequency[] values)
    {
        var list = new List<(Rectangle, Scp135Frequency)>();
        var bw = (w - UiScale.S(16) * (values.Length - 1)) / Math.Max(1, values.Length);
        bw = Math.Min(bw, UiScale.S(90));
        var h = UiScale.S(28);
        var left = x;
        foreach (var v in values)
        {
            list.Add((new Rectangle(left, y, bw, h), v));
            left += bw + UiScale.S(8);
        }

        y += h + UiScale.S(6);
        return list;
    }

    /// <summary>
    /// Same labelled geometry as the ration overload, keyed by sponsorship department.
    /// </summary>
    private static List<(Rectangle R, ResearchSponsorshipDepartment Department)> BuildFinanceChipRects(int x, ref int y, int w,
        ResearchSponsorshipDepartment[] values)
    {
        var list = new List<(Rectangle, ResearchSponsorshipDepartment)>();
        var bw = (w - UiScale.S(24)) / values.Length;
        for (var i = 0; i < values.Length; i++)
        {
            var r = new Rectangle(x + UiScale.S(4) + i * (bw + UiScale.S(4)), y + UiScale.S(18),
                bw, UiScale.S(26));
            list.Add((r, values[i]));
        }

        y += UiScale.S(44);
        return list;
    }
}
