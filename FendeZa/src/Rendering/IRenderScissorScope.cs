using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FendeZa.Rendering;

/// <summary>Nested spritebatch scissor support for render-list panel clipping.</summary>
public interface IRenderScissorScope
{
    /// <summary>
    /// drawContent is the drawing to clip to the scissor rectangle.
    /// </summary>
    void WithScissor(SpriteBatch sb, Rectangle scissor, Action drawContent);
}
