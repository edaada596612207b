/*
 * Draws a collapsible panel of saved map camera bookmarks and turns clicks on it into save, jump
 * and delete actions. The draw methods record every clickable rectangle in fields, and Update
 * hit-tests clicks against the rectangles from the latest draw, so a draw pass has to come first.
 * Update reads bookmarks through the read-only list and changes them through mutableBookmarks,
 * using one index for both, so the two must list the same items in the same order.
 */
using System;
using System.Collections.Generic;
using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.Core.Build;
using FendeZa.Core.Simulation;
using FendeZa.Settings;

namespace FendeZa.UI;

/// <summary>用户本地地图书签：保存/跳转到自定义视角位置。</summary>
public sealed class MapBookmarkPanel
{
    bool _expanded;
    public bool IsExpanded => _expanded;

    Rectangle _toggleRect = Rectangle.Empty;
    Rectangle _saveRect = Rectangle.Empty;
    readonly List<Rectangle> _rowRects = new List<Rectangle>();
    readonly List<Rectangle> _deleteRects = new List<Rectangle>();

    public void Toggle() => _expanded = !_expanded;

    public void DrawToggle(SpriteBatch sb, FontSet fonts, UiRenderer ui, Rectangle anchor, UiHitTest hit)
    {
        // The toggle sits at the anchor's top-left corner and is 100 by 24 before scaling.
        _toggleRect = new Rectangle(anchor.X, anchor.Y, UiScale.S(100), UiScale.S(24));
        ui.DrawButton(sb, fonts, _toggleRect, "书签 (F8)", hit.Hover(_toggleRect),
            _expanded, true, UiTheme.AccentBlue);
    }

    public int DrawList(SpriteBatch sb, FontSet fonts, UiRenderer ui, Rectangle body, GameWorld world,
        IReadOnlyList<MapBookmark> bookmarks, int y, int padX, UiHitTest hit, out bool consumedClick)
    {
        consumedClick = false;
        // Both lists are rebuilt on every draw, so index i always refers to the i-th bookmark as
        // it was drawn.
        _rowRects.Clear();
        _deleteRects.Clear();

        // Falls back to the primary font, and the null-conditional call below skips the text if
        // both fonts are null.
        var tiny = fonts.Tiny ?? fonts.Primary;
        bool canAdd = MapBookmarkValidator.CanAdd(bookmarks.Count);
        _saveRect = new Rectangle(body.X + padX, y, body.Width - padX * 2, UiScale.S(26));
        ui.DrawButton(sb, fonts, _saveRect, canAdd ? "保存当前视图" : "书签已满 (8/8)", hit.Hover(_saveRect),
            false, canAdd, canAdd ? UiTheme.AccentGreen : UiTheme.TextMuted);
        // 26 for the button plus a 4-pixel gap, both before scaling.
        y += UiScale.S(30);

        if (bookmarks.Count == 0)
        {
            tiny?.DrawText(sb, "暂无书签。保存后可在列表中快速跳转。",
                new Vector2(body.X + padX, y),
                UiTheme.TextMuted);
            // With no bookmarks the row lists stay empty, so Update finds no rows to test.
            return y + UiScale.S(20);
        }

        foreach (var bm in bookmarks)
        {
            int rowH = UiScale.S(30);
            // Leaves 34 for a 4 gap and the 30-wide delete button, e.g. width 300 and padX 10 at
            // scale 1 give nameW 246, and the delete button ends at body.X + 290, exactly padX
            // from the right edge.
            int nameW = body.Width - padX * 2 - UiScale.S(34);
            var row = new Rectangle(body.X + padX, y, nameW, rowH);
            var del = new Rectangle(row.Right + UiScale.S(4), y, UiScale.S(30), rowH);
            _rowRects.Add(row);
            _deleteRects.Add(del);

            ui.DrawListRow(sb, fonts, row, bm.Name,
                $"{SiteFloorHelper.GetDisplayName(bm.Floor)} ({bm.GridX},{bm.GridY})",
                false, hit.Hover(row), UiTheme.TextSecondary);
            ui.DrawButton(sb, fonts, del, "删", hit.Hover(del), false, true, UiTheme.AccentRed);
            y += rowH + UiScale.S(4);
        }

        return y;
    }

    public bool Update(GameWorld world, IReadOnlyList<MapBookmark> bookmarks, IList<MapBookmark> mutableBookmarks,
        UiHitTest hit, SiteFloor viewFloor, Point gridCenter,
        Action<SiteFloor, int, int>? onFocus, Action<string>? setStatus, Action? onSaved)
    {
        // The toggle is tested even while collapsed, and returning true marks the click as
        // handled.
        if (hit.Click(_toggleRect))
        {
            _expanded = !_expanded;
            return true;
        }

        // While collapsed, rectangles left over from an earlier expanded draw are never tested.
        if (!_expanded)
            return false;

        // The capacity check is repeated here because a click on the disabled button still lands
        // inside _saveRect.
        if (hit.Click(_saveRect) && MapBookmarkValidator.CanAdd(bookmarks.Count))
        {
            // The default name is numbered from the current count, e.g. a third bookmark becomes
            // "标记 3".
            string name = $"标记 {bookmarks.Count + 1}";
            if (!MapBookmarkValidator.TryValidate(name, viewFloor, gridCenter.X, gridCenter.Y,
                    world.Map.Width, world.Map.Height, out string? err))
            {
                setStatus?.Invoke(err ?? "无法保存书签。");
                return true;
            }

            mutableBookmarks.Add(new MapBookmark
            {
                Name = name,
                Floor = viewFloor,
                GridX = gridCenter.X,
                GridY = gridCenter.Y,
            });
            // Runs only after the new bookmark has been added to the list.
            MapBookmarkBroadcastSystem.TryBroadcastOnFirstSave(world);
            setStatus?.Invoke("已保存书签：" + name);
            onSaved?.Invoke();
            return true;
        }

        // Bounded by both counts, since the list may have changed size since the last draw.
        for (int i = 0; i < _rowRects.Count && i < bookmarks.Count; i++)
        {
            // Returns right after RemoveAt, so the loop never reads indices that have shifted.
            if (hit.Click(_deleteRects[i]))
            {
                mutableBookmarks.RemoveAt(i);
                setStatus?.Invoke("已删除书签。");
                return true;
            }

            if (hit.Click(_rowRects[i]))
            {
                var bm = bookmarks[i];
                onFocus?.Invoke(bm.Floor, bm.GridX, bm.GridY);
                setStatus?.Invoke("跳转至 " + bm.Name);
                return true;
            }
        }

        // Only reachable when expanded, so an open panel reports input as handled even when
        // nothing inside it was clicked.
        return _expanded;
    }
}
