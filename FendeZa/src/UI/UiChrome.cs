using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FontStashSharp;

namespace FendeZa.UI
{
	/// <summary>Per-frame mouse state used for hit-testing UI rectangles.</summary>
	public sealed class UiHitTest
	{
		public Point MousePosition { get; private set; }

		public bool Clicked { get; private set; }

		public bool RightClicked { get; private set; }

		public void BeginFrame(MouseState mouse, MouseState prevMouse)
		{
			MousePosition = mouse.Position;
			// A click is counted only on the frame the left button goes from not pressed to
			// pressed, so holding the button fires Click once, not every frame.
			Clicked = mouse.LeftButton == ButtonState.Pressed && prevMouse.LeftButton != ButtonState.Pressed;
			RightClicked = mouse.RightButton == ButtonState.Pressed && prevMouse.RightButton != ButtonState.Pressed;
		}

		public bool Hover(Rectangle rect) => rect.Contains(MousePosition);

		public bool Click(Rectangle rect) => Clicked && rect.Contains(MousePosition);
	}

	/// <summary>
	/// One help bar shared across all content panels in a modal.
	/// Every "?" chip routes its tooltip text here.
	///
	/// Two display modes:
	///  - Hover: while the cursor is over a "?", the bar shows that tip.
	///  - Sticky: clicking the "?" toggles it into a persistent reading mode that
	///    survives mouse-leave.
	///
	/// At most one tip is shown at a time; a hovered tip beats the sticky one.
	/// </summary>
	public sealed class UiHelpTip
	{
		private string _hoverTip;

		private string _stickyId;

		private string _stickyTip;

		/// <summary>Call once at the start of each frame before drawing panels.</summary>
		public void BeginFrame() => _hoverTip = null;

		/// <summary>Drop any click-to-stick tip (e.g. when closing a modal).</summary>
		public void ClearSticky()
		{
			_stickyId = null;
			_stickyTip = null;
		}

		/// <summary>Register a tooltip for hover; the tooltip area is the supplied rect.</summary>
		public void Offer(UiHitTest hit, Rectangle area, string tip)
		{
			// Empty or whitespace tips and zero-size areas never register, so they cannot blank
			// out a sticky tip by winning the hover.
			if (!string.IsNullOrWhiteSpace(tip) && area.Width > 0 && area.Height > 0 && hit.Hover(area))
			{
				_hoverTip = tip;
			}
		}

		/// <summary>Draws a small "?" chip; clicking toggles this tip's sticky state. Returns the chip rect.</summary>
		public Rectangle DrawChip(UiRenderer ui, SpriteBatch sb, FontSet fonts, UiHitTest hit, int x, int y, string tip, string id)
		{
			var sz = UiScale.S(20);
			var r = new Rectangle(x, y, sz, sz);
			// Sticky state is keyed by id, not tip text, so two chips with the same text toggle
			// independently; ids must be unique per modal.
			var stuck = _stickyId == id;
			ui.DrawButton(sb, fonts, r, "?", hit.Hover(r), stuck, true, (stuck ? UiTheme.AccentCyan : UiTheme.TextMuted));
			// Offer runs before the click check, so the clicked chip's tip shows by hover on the
			// same frame it is stuck.
			Offer(hit, r, tip);
			if (hit.Click(r))
			{
				if (stuck)
				{
					ClearSticky();
				}
				else
				{
					_stickyId = id;
					_stickyTip = tip;
				}
			}

			return r;
		}

		/// <summary>The tip text currently being displayed (hover beats sticky).</summary>
		public string ActiveTip => _hoverTip ?? _stickyTip;

		/// <summary>Reserved height of the bar when a tip is active, in scaled pixels.</summary>
		public int BarHeight => UiScale.S(52);

		/// <summary>
		/// Draws the help bar across the bottom of <paramref name="panelBody" />. No-op when no
		/// tip is active. Returns the height that was actually consumed (0 or BarHeight) so
		/// callers can shrink their content area to match.
		/// </summary>
		public int DrawBar(
			UiRenderer ui,
			SpriteBatch sb,
			FontSet fonts,
			Rectangle panelBody)
		{
			var tip = ActiveTip;
			if (string.IsNullOrWhiteSpace(tip))
			{
				return 0;
			}

			var h = BarHeight;
			var bar = new Rectangle(panelBody.X, panelBody.Bottom - h, panelBody.Width, h);
			ui.DrawPanel(sb, bar, UiTheme.BgCard, false, true);
			// With no font the bar still takes its full height, so the caller's layout does not
			// jump.
			var font = fonts.Tiny ?? fonts.Primary;
			if (font == null)
			{
				return h;
			}

			// At most 3 wrapped lines are drawn.
			var pad = UiScale.S(8);
			// Floor of 8 keeps the wrap width positive when the panel is narrower than twice the
			// padding.
			var wrapW = Math.Max(8, bar.Width - (pad * 2));
			var lines = UiText.WrapToLines(font, tip, wrapW, int.MaxValue);
			var yp = bar.Y + UiScale.S(6);
			var lineH = UiText.LineHeight(font, 14);
			var drawn = 0;
			foreach (var line in lines)
			{
				// Lines past the third are dropped; at 52 scaled pixels the bar has no room for
				// more.
				if (drawn >= 3)
				{
					break;
				}

				font.DrawText(sb, line, new Vector2(bar.X + pad, yp), UiTheme.TextSecondary);
				yp += lineH;
				drawn++;
			}

			return h;
		}
	}
}
