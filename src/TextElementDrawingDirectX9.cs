/*
 * Draws a text element's string with a Direct3D font from the shared font manager, inside a
 * rectangle derived from the element's position and margin and aligned by OR-ed DrawTextFormat
 * flags. The font is registered on construction and again when the text font changes or the
 * manager rebuilds its fonts for a new quality; Dispose unsubscribes and unregisters it.
 */
using System.Drawing;
using SlimDX.Direct3D9;
using SlimDX;

namespace torneTec.Visualization.Instruments.XChart
{
  /// <summary>
  /// Drawing class for the <see cref="TextElement"/> class.
  /// </summary>
  public class TextElementDrawingDirectX9 : DrawingDirectX9
  {
    SlimDX.Direct3D9.Font m_TextFont;

    public TextElementDrawingDirectX9(BaseElement baseElement)
      :base(baseElement)
    {
      // Subscribing lets the element get a new font after a quality change, when the manager
      // disposes every font it holds.
      DirectXAccess.FontManager.OnFontChanged += new OnDirectXFontChangedDelegate(FontManager_OnFontChanged);
      m_TextFont = DirectXAccess.FontManager.RegisterFont(TextElement.Font);
    }

    private TextElement TextElement
    {
      get
      {
        return (BaseElement as TextElement);
      }
    }

    void FontManager_OnFontChanged()
    {
      // There is no unregister here, because the manager has already disposed its fonts and
      // emptied its lists; registering therefore creates a new font with count 1.
      m_TextFont = DirectXAccess.FontManager.RegisterFont(TextElement.Font);
      this.TextElement.Invalidate();
    }

    /// <summary>
    /// The font has changed.
    /// </summary>
    public override void FontChanged(ChartFontType fontType)
    {
      if (fontType == ChartFontType.TextFont)
      {
        // Unregistering first lowers the old font's count; if the new GDI font equals the old one
        // and the count reached 0, a new D3D font is created.
        DirectXAccess.FontManager.UnregisterFont(m_TextFont);
        m_TextFont = DirectXAccess.FontManager.RegisterFont(TextElement.Font);
      }
    }

    public override void Draw(Rectangle rect, UpdateReason updateReason)
    {
      base.Draw(rect, updateReason);
      TextElement textElement = TextElement;

      Sprite fontSprite = DirectXAccess.FontSprite;
      Rectangle textRect = Utils.AddInflate(textElement.Position, -textElement.Margin);

      // One horizontal and one vertical flag are OR-ed to WordBreak.
      DrawTextFormat textOptions = DrawTextFormat.WordBreak;
      switch (textElement.TextAlignmentHorizontal)
      {
        case AlignmentHorizontal.Left:
          textOptions |= DrawTextFormat.Left;
          break;
        case AlignmentHorizontal.Right:
          textOptions |= DrawTextFormat.Right;
          break;
        case AlignmentHorizontal.Center:
          textOptions |= DrawTextFormat.Center;
          break;
      }
      switch (textElement.TextAlignmentVertical)
      {
        case AlignmentVertical.Bottom:
          textOptions |= DrawTextFormat.Bottom;
          break;
        case AlignmentVertical.Top:
          textOptions |= DrawTextFormat.Top;
          break;
        case AlignmentVertical.Center:
          textOptions |= DrawTextFormat.VerticalCenter;
          break;
      }
      fontSprite.Begin(SpriteFlags.ObjectSpace);
      m_TextFont.DrawString(fontSprite, textElement.Text, textRect, textOptions, (Color4)textElement.TextColor);
      fontSprite.End();
    }

    public override void Dispose()
    {
      // The base clears DirectXAccess, so the font is released before it.
      if (m_TextFont != null && DirectXAccess != null)
      {
        // A new delegate wrapping the same method on this instance compares equal, so the handler
        // is removed.
        DirectXAccess.FontManager.OnFontChanged -= new OnDirectXFontChangedDelegate(FontManager_OnFontChanged);
        DirectXAccess.FontManager.UnregisterFont(m_TextFont);
      }
      base.Dispose();
    }
  }
}
