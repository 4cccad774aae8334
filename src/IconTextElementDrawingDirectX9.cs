/*
 * Draws an element made of an optional icon with a one-pixel border and an optional text block,
 * using Direct3D 9. The icon adds 4 textured vertices and the border adds 5 coloured vertices
 * after the base class's vertices. The overridden count properties include these extra vertices,
 * so the base buffers get the room for them. Render fills that space, and Draw draws from it. The
 * font comes from the shared font manager and the icon from the shared texture manager. Both are
 * released on Dispose, and the icon is released again on device loss.
 */
using SlimDX.Direct3D9;
using System.Drawing;

namespace torneTec.Visualization.Instruments.XChart
{
	public class IconTextElementDrawingDirectX9 : DrawingDirectX9
	{
		/// <summary>
		/// A font handle from the font manager; it is replaced whenever the element's font changes.
		/// </summary>
		SlimDX.Direct3D9.Font m_TextFont;
		Texture m_IconTexture;
		/// <summary>
		/// Set to 4 while an icon texture exists and 0 otherwise; it is added to the base
		/// textured-vertex count.
		/// </summary>
		int m_VertexBufferSizeIcon;
		/// <summary>
		/// Set to 5 while an icon exists, for the closed line strip around the icon.
		/// </summary>
		int m_VertexBufferSizeBorder;

		public IconTextElementDrawingDirectX9(BaseElement baseElement)
			: base(baseElement)
		{
			// Subscribes to font-manager changes so the font handle is fetched again and the
			// element redrawn; Dispose removes the handler.
			this.DirectXAccess.FontManager.OnFontChanged += new OnDirectXFontChangedDelegate(FontManager_OnFontChanged);
			m_TextFont = this.DirectXAccess.FontManager.RegisterFont(this.TextElement.Font);
		}

		IconTextElement TextElement
		{
			get { return this.BaseElement as IconTextElement; }
		}

		void FontManager_OnFontChanged()
		{
			// Fetches a new handle and invalidates so the next frame uses it.
			m_TextFont = this.DirectXAccess.FontManager.RegisterFont(this.TextElement.Font);
			this.TextElement.Invalidate();
		}

		public override void FontChanged(ChartFontType fontType)
		{
			if (fontType == ChartFontType.TextFont)
			{
				// The old handle is unregistered before a new one is registered from the element's
				// current Font.
				this.DirectXAccess.FontManager.UnregisterFont(m_TextFont);
				m_TextFont = this.DirectXAccess.FontManager.RegisterFont(this.TextElement.Font);
			}
		}

		public override void Draw(Rectangle rect, UpdateReason updateReason)
		{
			// In SaveResourcesMode nothing is drawn, not even the base.
			if (SaveResourcesMode)
				return;

			base.Draw(rect, updateReason);

			IconTextElement textElement = this.TextElement;

			// The icon is drawn only when it is both switched on and loaded.
			if (textElement.ShowIcon && m_IconTexture != null)
			{

                this.DirectXAccess.SetVertexDeclarationPositionColorTexture();

				this.DirectXAccess.Device.SetStreamSource(0, VertexBufferPositionColorTexture, 0, DirectXAccess.SizeofColoredTexturedVertex);
				this.DirectXAccess.Device.SetTexture(0, m_IconTexture);

				// Two triangles from the 4 icon vertices, which start right after the base's
				// textured vertices.
				this.DirectXAccess.Device.DrawPrimitives(PrimitiveType.TriangleStrip, base.VertexBufferCountPositionColorTexture, 2);

				// Switches to the coloured-vertex layout with no texture so the border is drawn
				// untextured.
				this.DirectXAccess.SetVertexDeclarationPositionColor();

				this.DirectXAccess.Device.SetStreamSource(0, VertexBufferPositionColor, 0, DirectXAccess.SizeofColoredVertex);
				this.DirectXAccess.Device.SetTexture(0, null);

				// Four line segments join the 5 border vertices into a closed outline.
				this.DirectXAccess.Device.DrawPrimitives(SlimDX.Direct3D9.PrimitiveType.LineStrip, base.VertexBufferCountPositionColor, 4);
			}

			if (textElement.ShowText)
			{
				Sprite fontSprite = this.DirectXAccess.FontSprite;

				// The text box is derived from Position with the negated Margin; when the icon is
				// shown it is moved right and narrowed by IconSize so the text sits beside the
				// icon.
				Rectangle textPosition = textElement.Position.AddInflate(-textElement.Margin);

				if (textElement.ShowIcon)
				{
					textPosition.X += textElement.IconSize;
					textPosition.Width -= textElement.IconSize;
				}

				// Word wrapping is always on; one horizontal and one vertical alignment flag are
				// added, and a value outside the cases adds none.
				DrawTextFormat align = DrawTextFormat.WordBreak;

				switch (textElement.TextAlignmentHorizontal)
				{
					case AlignmentHorizontal.Left:
						align |= DrawTextFormat.Left;
						break;
					case AlignmentHorizontal.Right:
						align |= DrawTextFormat.Right;
						break;
					case AlignmentHorizontal.Center:
						align |= DrawTextFormat.Center;
						break;
				}

				switch (textElement.TextAlignmentVertical)
				{
					case AlignmentVertical.Bottom:
						align |= DrawTextFormat.Bottom;
						break;
					case AlignmentVertical.Top:
						align |= DrawTextFormat.Top;
						break;
					case AlignmentVertical.Center:
						align |= DrawTextFormat.VerticalCenter;
						break;
				}

				// With ObjectSpace the sprite uses the device's current transforms, so the text is
				// placed in the same coordinates as the rest of the chart.
				fontSprite.Begin(SpriteFlags.ObjectSpace);
				m_TextFont.DrawString(fontSprite, textElement.Text, textPosition, align, textElement.TextColor);

				fontSprite.End();
			}
		}

		public override void Dispose()
		{
			// The base clears DirectXAccess, so the font and icon are released before it.
			if (this.DirectXAccess != null)
			{
                // The handler is removed together with the font release, so a later font change
                // cannot reach this disposed object.
                if (m_TextFont != null && this.DirectXAccess != null)
                {
                    this.DirectXAccess.FontManager.OnFontChanged -= new OnDirectXFontChangedDelegate(FontManager_OnFontChanged);
                    this.DirectXAccess.FontManager.UnregisterFont(m_TextFont);
                    m_TextFont = null;
                }

				if (m_IconTexture != null)
				{
					this.DirectXAccess.TextureManager.UnRegisterTexture(m_IconTexture);
					m_IconTexture = null;
				}
			}
            base.Dispose();
		}

		/// <summary>
		/// Returns the loaded icon's size, or Size.Empty when the file does not exist or no texture
		/// was registered.
		/// </summary>
		public override Size UpdateIconResources(string iconPath)
		{
			Size returnSize = Size.Empty;
			bool resizeVertexBuffer = true;

			if(System.IO.File.Exists(iconPath))
			{
				// Replacing an existing icon leaves the buffers as they are, because they already
				// have room for the icon vertices.
				if(m_IconTexture != null)
				{
					this.DirectXAccess.TextureManager.UnRegisterTexture(m_IconTexture);
					m_IconTexture = null;
					resizeVertexBuffer = false;
				}
				if (m_IconTexture == null)
				{
					// Loaded through the chart container's resource callback and keyed by the
					// path, so other elements using the same path share the texture.
					m_IconTexture = this.DirectXAccess.TextureManager.RegisterTexture(this.TextElement.ChartContainer.ResourceCallback, iconPath);
					if (m_IconTexture != null)
					{
						returnSize = ((ChartImageInfo)m_IconTexture.Tag).Size;
					}

					if (resizeVertexBuffer)
					{
						m_VertexBufferSizeIcon = 4;
						m_VertexBufferSizeBorder = 5;

						// The coloured buffer grows first, because resizing the textured one renders
						// the border into it.
						this.ResizeVertexBufferPositionColor();
						this.ResizeVertexBufferPositionColorTexture();
					}
				}
			}
			else if (m_IconTexture != null)
			{
				this.DirectXAccess.TextureManager.UnRegisterTexture(m_IconTexture);
				m_IconTexture = null;

				m_VertexBufferSizeIcon = 0;
				m_VertexBufferSizeBorder = 0;

				this.ResizeVertexBufferPositionColorTexture();
				this.ResizeVertexBufferPositionColor();
			}
			return returnSize;
		}

		protected override  int VertexBufferCountPositionColorTexture
		{
			// The base count plus the icon's 4 vertices; the base sizes its buffer from this
			// value.
			get { return base.VertexBufferCountPositionColorTexture + m_VertexBufferSizeIcon; }
		}

		protected override  int VertexBufferCountPositionColor
		{
			get { return base.VertexBufferCountPositionColor + m_VertexBufferSizeBorder; }
		}

		public override void Render(Rectangle rect, UpdateReason updateReason)
		{
			// Nothing is rebuilt while the layout is locked, and the icon vertices are written
			// only when a texture is loaded.
			if (SaveResourcesMode || this.BaseElement.ChartContainer.LayoutLocked)
				return;

			base.Render(rect, updateReason);

			if (m_IconTexture == null)
				return;

			this.FillVertexBufferIcons(rect);
		}

		/// <summary>
		/// Writes the icon quad and its border into the space after the base's vertices.
		/// </summary>
		void FillVertexBufferIcons(Rectangle rect)
		{
			IconTextElement textElement = this.TextElement;

			// A shown icon with no positive size writes no vertices.
			if (textElement.ShowIcon && textElement.IconSize <= 0)
				return;

			Rectangle iconPosition = textElement.Position.AddInflate(-textElement.Margin);
			iconPosition.Width = textElement.IconSize;
			iconPosition.Height = textElement.IconSize;

			// FORE STREAM POSITION COLOR TEXTURE
			DataStream stream = this.VertexBufferPositionColorTexture.Lock(base.VertexBufferCountPositionColorTexture * DirectXAccess.SizeofColoredTexturedVertex,
														   4 * DirectXAccess.SizeofColoredTexturedVertex, LockFlags.NoOverwrite);
			if (stream != null)
			{
				// The order top-left, bottom-left, top-right, bottom-right forms a triangle strip;
				// for an icon at (10,20) of size 16 the corners are x 10 to 25 and y 20 to 35.
				TextureColorVertex v = new TextureColorVertex();
				v.Z = 0.0f;
				v.Color = textElement.IconColor.ToArgb();

				v.X = iconPosition.X;
				v.Y = iconPosition.Y;
				v.U = 0;
				v.V = 0;
				stream.Write(v);

				v.X = iconPosition.X;
				v.Y = iconPosition.Y + iconPosition.Height - 1;
				v.U = 0;
				v.V = 1;
				stream.Write(v);

				v.X = iconPosition.X + iconPosition.Width - 1;
				v.Y = iconPosition.Y;
				v.U = 1;
				v.V = 0;
				stream.Write(v);

				v.X = iconPosition.X + iconPosition.Width - 1;
				v.Y = iconPosition.Y + iconPosition.Height - 1;
				v.U = 1;
				v.V = 1;
				stream.Write(v);

				this.VertexBufferPositionColorTexture.Unlock();
			}

			// FORE STREAM POSITION COLOR 
			stream = this.VertexBufferPositionColor.Lock(base.VertexBufferCountPositionColor * DirectXAccess.SizeofColoredVertex,
														  5 * DirectXAccess.SizeofColoredVertex, LockFlags.NoOverwrite);
			if (stream != null)
			{
				ColoredVertex v = new ColoredVertex();
				v.Color = textElement.IconBorderColor.ToArgb();
				v.Z = 0.0f;

				// For the same icon, shrinking by 1 gives X=11, Y=21, W=14, H=14, so the border
				// vertices are (10,21), (25,21), (25,35), (11,35) and (11,21).
				iconPosition.Inflate(-1, -1);

				v.X = iconPosition.X - 1;
				v.Y = iconPosition.Y;
				stream.Write(v);

				v.X = iconPosition.X + iconPosition.Width;
				v.Y = iconPosition.Y;
				stream.Write(v);

				v.X = iconPosition.X + iconPosition.Width;
				v.Y = iconPosition.Y + iconPosition.Height;
				stream.Write(v);

				v.X = iconPosition.X;
				v.Y = iconPosition.Y + iconPosition.Height;
				stream.Write(v);

				v.X = iconPosition.X;
				v.Y = iconPosition.Y;
				stream.Write(v);

				this.VertexBufferPositionColor.Unlock();
			}
		}
	
		protected override bool AdditionalImageDrawingEnabled
		{
			// Tells the base that this element draws an extra image only while an icon is loaded.
			get { return m_IconTexture != null; }
		}

		protected override void OnRecreateDeviceResources(Device device)
		{
	        if (m_IconTexture != null)
	        {
				// The icon is released first so UpdateIconResources sees no texture and resizes
				// the buffers while loading it again.
				this.DirectXAccess.TextureManager.UnRegisterTexture(m_IconTexture);
				m_IconTexture = null;
	        }
			this.UpdateIconResources(this.TextElement.IconPath);

			base.OnRecreateDeviceResources(device);
		}

		protected override void OnDisposeDeviceResources()
		{
			base.OnDisposeDeviceResources();

			// The texture manager may be gone already, in which case the icon is not released
			// here.
			if (m_IconTexture != null && this.DirectXAccess.TextureManager != null)
			{
				this.DirectXAccess.TextureManager.UnRegisterTexture(m_IconTexture);
				m_IconTexture = null;
			}
		}
	}
}
