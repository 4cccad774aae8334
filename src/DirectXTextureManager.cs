/*
 * Shares Direct3D textures by name and counts how many holders each one has. Every managed texture
 * carries a ChartImageInfo in its Tag with the unique name and a reference count. The Register
 * methods search the list for that name, then either increment the count or build a new texture
 * starting at 1. UnRegisterTexture decrements the count and disposes the texture when it reaches
 * zero. Dispose releases whatever is still in the list.
 */
using SlimDX.Direct3D9;
using System.Collections.Generic;
using System.Drawing;
using SlimDX;

namespace torneTec.Visualization.Instruments.XChart
{
    public class DirectXTextureManager : TextureBitmapManager
    {
        /// <summary>
        /// Supplies the device that new textures are created on.
        /// </summary>
        DirectXAccess m_DirectXAccess;

        /// <summary>
        /// Searched linearly by name on every Register call.
        /// </summary>
        List<Texture> m_TextureList = new List<Texture>();
		// Textures -------------------------------------------------------------------

        public DirectXTextureManager(DirectXAccess directXAccess)
        {
            m_DirectXAccess = directXAccess;
        }

        public Texture RegisterPointTexture(SignalPointStyle pointStyle, int pointSize) 
        {
            Texture pointTexture = null;

			// Cache key built from style and size, for example "Style: Square, Size: 8", so each
			// combination is drawn only once.
			string uniqueName = "Style: " + pointStyle.ToString() + ", Size: " + pointSize.ToString();

			foreach(Texture texture in m_TextureList)
			{
				ChartImageInfo imageInfo = texture.Tag as ChartImageInfo;
				if(imageInfo != null)
				{
					// A match only adds a holder; the caller gets the same texture object as the
					// earlier callers.
					if (imageInfo.UniqueName != null && imageInfo.UniqueName == uniqueName)
					{
                        pointTexture = texture;
						imageInfo.RefCount++;
						break;
					}
				}
			}

            if (pointTexture == null)
            {
                // New entries start with a count of 1 for this caller.
                pointTexture = SignalPointHelper.CreatePointTexture(m_DirectXAccess.Device, pointStyle, pointSize);

                ChartImageInfo imageInfo = new ChartImageInfo();
                imageInfo.RefCount = 1;
                imageInfo.UniqueName = uniqueName;
                pointTexture.Tag = imageInfo;

                m_TextureList.Add(pointTexture);
            }

            return pointTexture;
        }

		public Texture RegisterTexture(ResourceCallbackDelegate resourceCallback, string identifier)
		{
			// With no callback there is no way to load the image, so nothing is registered.
			if (resourceCallback == null)
			{
				return null;
			}

			Texture createdTexture = null;

			foreach(Texture texture in m_TextureList)
			{
				ChartImageInfo imageInfo = texture.Tag as ChartImageInfo;
				if(imageInfo != null)
				{
					if (imageInfo.UniqueName != null && imageInfo.UniqueName == identifier)
					{
                        createdTexture = texture;
						imageInfo.RefCount++;
						break;
					}
				}
			}

			if (createdTexture == null)
			{
				// The key is taken before the callback runs, because the callback receives
				// identifier by ref and may change it.
				string uniqueName = identifier;

				Bitmap textureBitmap = resourceCallback(ref identifier);
				// A bitmap tagged "File" makes the texture load straight from the path in
				// identifier; any other bitmap is converted from its pixels.
				if (textureBitmap.Tag == (object)"File")
				{
					createdTexture = Texture.FromFile(m_DirectXAccess.Device, identifier);
				}
				else
				{
					createdTexture = DXUtils.TextureFromBitmap(m_DirectXAccess.Device, textureBitmap);
				}

				ChartImageInfo imageInfo = new ChartImageInfo();
				imageInfo.RefCount = 1;
				imageInfo.UniqueName = uniqueName;
                // The bitmap's size is kept because the bitmap is disposed right after and callers
                // read the size from the Tag.
                imageInfo.Size = textureBitmap.Size;

				textureBitmap.Dispose();
				textureBitmap = null;

				createdTexture.Tag = imageInfo;

				m_TextureList.Add(createdTexture);
			}

			return createdTexture;
		}

		public void UnRegisterTexture(Texture unregisterTexture)
		{
			if (unregisterTexture != null)
            {
				ChartImageInfo imageInfo = unregisterTexture.Tag as ChartImageInfo;

				if (imageInfo != null)
				{
					foreach (Texture texture in m_TextureList)
					{
						ChartImageInfo ii = texture.Tag as ChartImageInfo;
						if (ii != null)
						{
							// Matching is by UniqueName, so the count is shared by every holder of
							// that name.
							if (ii.UniqueName != null && ii.UniqueName == imageInfo.UniqueName)
							{
								ii.RefCount--;
								if (ii.RefCount == 0)
								{
									m_TextureList.Remove(unregisterTexture);

									unregisterTexture.Dispose();
									unregisterTexture = null;

									break;
								}
							}
						}
					}
				}
            }
		}
		//---------------------------------------------------------------------------

        public override void Dispose()
        {
            base.Dispose();

			// Textures are disposed whatever their count, and the list is set to null afterwards.
			if(m_TextureList != null)
			{
				for (int i = 0; i < m_TextureList.Count; i++)
				{
					m_TextureList[i].Dispose();
					m_TextureList[i] = null;
				}
				m_TextureList.Clear();
				m_TextureList = null;
			}
        }
    }
}
