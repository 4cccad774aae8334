using System;
using System.Collections.Generic;
using SlimDX.Direct3D9;

namespace torneTec.Visualization.Instruments.XChart
{
  /// <summary>
  /// Manages a compbination of Gui and D3D Fonts.
  /// </summary>
  public class DirectXFontManager : IDisposable
  {
    /// <summary>
    /// Parallel lists: index i of the Direct3D list and the GDI list describe the same font; the
    /// Direct3D font's Tag is its reference count.
    /// </summary>
    private List<SlimDX.Direct3D9.Font> m_DxFontList = new List<SlimDX.Direct3D9.Font>();
    private List<System.Drawing.Font> m_GdiFontList = new List<System.Drawing.Font>();
    private DirectXAccess m_DirectXAccess;

    /// <summary>
    /// Gets or sets the font quality of the created fonts.
    /// </summary>
    private SlimDX.Direct3D9.FontQuality m_FontQuality = SlimDX.Direct3D9.FontQuality.Proof;
    public SlimDX.Direct3D9.FontQuality FontQuality
    {
      get
      {
        return m_FontQuality;
      }
      set
      {
        if (m_FontQuality != value)
        {
          m_FontQuality = value;
          ModifyFontQuality();
        }
      }
    }

    public event OnDirectXFontChangedDelegate OnFontChanged;
    public DirectXFontManager(DirectXAccess directXAccess)
    {
      m_DirectXAccess = directXAccess;
    }

    /// <summary>
    /// Registers a Gui font by adding or, if tha font already exists, increasing the font reference counter.
    /// The D3D font is returned.
    /// </summary>
    /// <param name="gdiFontToRegister">The GUI font.</param>
    /// <returns>The D3D font.</returns>
    public SlimDX.Direct3D9.Font RegisterFont(System.Drawing.Font gdiFontToRegister)
    {
      if (gdiFontToRegister == null)
        return null;

      SlimDX.Direct3D9.Font returnFont = null;
      for (int i = 0; i < m_GdiFontList.Count; i++)
      {
        System.Drawing.Font gdiFont = m_GdiFontList[i];
        SlimDX.Direct3D9.Font dxFont = m_DxFontList[i];
        // Matching uses Font.Equals, so a separate but equal GDI font shares the existing Direct3D
        // font.
        if (gdiFont.Equals(gdiFontToRegister))
        {
          // The count is held as a boxed int in Tag.
          dxFont.Tag = ((int)dxFont.Tag) + 1; //the additional 1 reference
          returnFont = dxFont;
          break;
        }
      }

      if (returnFont == null)
      {
        returnFont = GetFont(m_DirectXAccess.Device, gdiFontToRegister, m_FontQuality);
        returnFont.Tag = 1; //the 1 reference
        m_DxFontList.Add(returnFont);
        // The GDI font is only kept for matching; it stays the caller's.
        m_GdiFontList.Add(gdiFontToRegister);
      }
      return returnFont;
    }

    /// <summary>
    /// Unregisters a Direct3d font by decreasing the reference counter and disposing the D3D Font.
    /// </summary>
    /// <param name="dxFontToUnregister">The font.</param>
    public void UnregisterFont(SlimDX.Direct3D9.Font dxFontToUnregister)
    {
      if (dxFontToUnregister == null)
        return;

      System.Drawing.Font gdiFont = null;
      SlimDX.Direct3D9.Font dxFont = null;
      for (int i = 0; i < m_DxFontList.Count; i++)
      {
        dxFont = m_DxFontList[i];
        if (dxFont.Equals(dxFontToUnregister))
        {
          dxFont.Tag = ((int)dxFont.Tag) - 1;
          if ((int)dxFont.Tag <= 0)
          {
            // Removed from both lists at the same index so the pairing stays aligned.
            m_DxFontList.Remove(dxFontToUnregister);
            dxFontToUnregister.Dispose();
            dxFontToUnregister = null;
            gdiFont = m_GdiFontList[i];
            m_GdiFontList.Remove(gdiFont);
            gdiFont = null;
          }
          break;
        }
      }
    }

    private SlimDX.Direct3D9.Font GetModifiedFont(SlimDX.Direct3D9.Font originalFont, SlimDX.Direct3D9.FontQuality fontQuality)
    {
      SlimDX.Direct3D9.Font retFont = new SlimDX.Direct3D9.Font(
        m_DirectXAccess.Device,
        originalFont.Description.Height,
        originalFont.Description.Width,
        originalFont.Description.Weight,
        originalFont.Description.MipLevels,
          originalFont.Description.Italic,
        originalFont.Description.CharSet,
          SlimDX.Direct3D9.Precision.String,
        fontQuality,
        originalFont.Description.PitchAndFamily,
        originalFont.Description.FaceName
      );

      originalFont.Dispose();
      originalFont = null;
      return retFont;
    }

    /// <summary>
    /// A temporary font built from the GDI font supplies the description; the returned one has the
    /// requested quality and string precision.
    /// </summary>
    private SlimDX.Direct3D9.Font GetFont(Device device, System.Drawing.Font formsFont, FontQuality fontQuality)
    {
      SlimDX.Direct3D9.Font font = new SlimDX.Direct3D9.Font(device, formsFont);

      SlimDX.Direct3D9.Font returnFont = new SlimDX.Direct3D9.Font(
        device,
        font.Description.Height,
        font.Description.Width,
        font.Description.Weight,
        font.Description.MipLevels,
        font.Description.Italic,
        font.Description.CharSet,
        SlimDX.Direct3D9.Precision.String,
        fontQuality,
        font.Description.PitchAndFamily,
        font.Description.FaceName
      );
      // Preloads glyphs 0 to 255 so they are not built on the first draw.
      returnFont.PreloadCharacters(0, 255);

      font.Dispose();
      font = null;
      return returnFont;
    }

    /// <summary>
    /// Every font is disposed and forgotten; listeners must register again because all previously
    /// returned fonts are now disposed.
    /// </summary>
    private void ModifyFontQuality()
    {
      if (m_DxFontList != null)
      {
        for (int i = 0; i < m_DxFontList.Count; i++)
        {
          m_DxFontList[i].Dispose();
          m_DxFontList[i] = null;
        }
        m_DxFontList.Clear();
        m_GdiFontList.Clear();
      }
      if (OnFontChanged != null)
        OnFontChanged();
    }

    /// <summary>
    /// Disposes the Direct3D fonts, not the callers' GDI fonts; the lists become null afterwards.
    /// </summary>
    public void Dispose()
    {
      if (m_DxFontList != null)
      {
        for (int i = 0; i < m_DxFontList.Count; i++)
        {
          m_DxFontList[i].Dispose();
          m_DxFontList[i] = null;
          m_GdiFontList[i] = null;
        }
        m_DxFontList.Clear();
        m_DxFontList = null;
        m_GdiFontList.Clear();
        m_GdiFontList = null;
      }
    }
  }
}
