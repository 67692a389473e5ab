/*
 * Loads PNG textures from the content folder as premultiplied-alpha copies, caches them by name
 * and keeps their pixels across graphics device resets. LoadTexture2D decodes the file and hands
 * it to LoadPNG, which draws it into a render target and registers that target under its device.
 * The first texture for a device hooks DeviceResetting, which reads every registered texture's
 * pixels, and DeviceReset, which writes them back. TextureDisposing removes a texture from that
 * registry when it is disposed.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;

namespace Belvefen.Toolchain.PngLoader
{
	public class PngLoader
	{
		public static Texture2D LoadTexture2D(String loc, ContentManager content, GraphicsDevice graphicsDevice)
		{
			// A cached texture that has since been disposed is loaded again and replaces its cache
			// entry.
			if (assets.ContainsKey(loc) && !assets[loc].IsDisposed)
				return assets[loc];

			// The device is also the lock the reset handlers take while they save or restore
			// pixels.
			lock (graphicsDevice)
			{
				try
				{
					// Reads RootDirectory/loc.png. If the file is missing, the content pipeline
					// asset is loaded instead, and that result is not cached here.
					// The decoded file is only the source of the premultiplied copy.
					using (Stream stream = TitleContainer.OpenStream(content.RootDirectory + "/" + loc + ".png"))
					using (Texture2D file = Texture2D.FromStream(graphicsDevice, stream))
					{
						Texture2D asset = LoadPNG(file, graphicsDevice);
						assets[loc] = asset;

						return asset;
					}
				}
				catch (System.IO.FileNotFoundException)
				{
					return content.Load<Texture2D>(loc);
				}
			}
		}

		static Texture2D LoadPNG(Texture2D file, GraphicsDevice graphicsDevice)
		{
			RenderTarget2D newTex = new RenderTarget2D(graphicsDevice, file.Width, file.Height);
			graphicsDevice.SetRenderTarget(newTex);

			graphicsDevice.Clear(Color.Black);

			BlendState blendState = new BlendState();
			// The first pass writes only RGB, each channel multiplied by the source alpha, so a
			// pixel of (200, 100, 0) at alpha 0.5 becomes (100, 50, 0).
			blendState.ColorWriteChannels = ColorWriteChannels.Red | ColorWriteChannels.Green | ColorWriteChannels.Blue;
			blendState.AlphaDestinationBlend = Blend.Zero;
			blendState.ColorDestinationBlend = Blend.Zero;
			blendState.AlphaSourceBlend = Blend.SourceAlpha;
			blendState.ColorSourceBlend = Blend.SourceAlpha;

			SpriteBatch spritebatch = new SpriteBatch(graphicsDevice);
			spritebatch.Begin(SpriteSortMode.Immediate, blendState);
			spritebatch.Draw(file, file.Bounds, Color.White);
			spritebatch.End();

			BlendState blendState2 = new BlendState();
			// The second pass writes only the alpha channel, copied unchanged, which leaves
			// premultiplied color with its original alpha.
			blendState2.ColorWriteChannels = ColorWriteChannels.Alpha;
			blendState2.AlphaDestinationBlend = Blend.Zero;
			blendState2.ColorDestinationBlend = Blend.Zero;
			blendState2.AlphaSourceBlend = Blend.One;
			blendState2.ColorSourceBlend = Blend.One;

			spritebatch.Begin(SpriteSortMode.Immediate, blendState2);
			spritebatch.Draw(file, file.Bounds, Color.White);
			spritebatch.End();
			spritebatch.Dispose();
			blendState.Dispose();


			graphicsDevice.SetRenderTarget(null);
			TextureInfo info = new TextureInfo();

			info.texture = newTex;
			if (!deviceMappedAssets.ContainsKey(graphicsDevice))
			{
				List<TextureInfo> texList = new List<TextureInfo>();
				texList.Add(info);
				deviceMappedAssets[graphicsDevice] = texList;
				// The handlers are attached once per device, when its list is first created.
				graphicsDevice.DeviceResetting += DeviceResetting;
				graphicsDevice.DeviceReset += DeviceReset;
			}
			else
				deviceMappedAssets[graphicsDevice].Add(info);
			// Lets the registry forget this texture once it is disposed, so later resets no longer
			// touch it.
			newTex.Disposing += TextureDisposing;

			return newTex;
		}

		static void TextureDisposing(object sender, EventArgs a)
		{
			Texture2D texture = sender as Texture2D;
			foreach (KeyValuePair<GraphicsDevice, List<TextureInfo>> kvp in deviceMappedAssets)
			{
				List<TextureInfo> texList = kvp.Value;
				foreach (TextureInfo info in texList)
				{
					// Returns right after Remove, so the list is not enumerated again after it
					// changes.
					if (info.texture == texture)
					{
						texList.Remove(info);
						return;
					}
				}
			}
		}

		static void DeviceResetting(object sender, EventArgs a)
		{
			try
			{
				GraphicsDevice device = sender as GraphicsDevice;
				if (!deviceMappedAssets.ContainsKey(device))
				{
					return;
				}

				lock (device)
				{
					List<TextureInfo> texList = deviceMappedAssets[device];
					// TextureInfo is a struct, so setting data changes only the local copy; the
					// list is rebuilt from those copies so that the saved pixels are kept.
					List<TextureInfo> newTexList = new List<TextureInfo>();

					while (texList.Count > 0)
					{
						TextureInfo info = texList[texList.Count - 1];
						texList.RemoveAt(texList.Count - 1);
						info.data = new Color[info.texture.Width * info.texture.Height];
						// A texture whose pixels can't be read stays tracked and the others are still
						// saved.
						try
						{
							info.texture.GetData(info.data);
						}
						catch (System.InvalidOperationException)
						{
						}
						newTexList.Add(info);
					}
					deviceMappedAssets[device] = newTexList;
				}
			}
			catch (System.InvalidOperationException)
			{
			}
		}

		static void DeviceReset(object sender, EventArgs a)
		{
			try
			{
				GraphicsDevice device = sender as GraphicsDevice;
				if (!deviceMappedAssets.ContainsKey(device))
				{
					return;
				}

				lock (device)
				{
					List<TextureInfo> texList = deviceMappedAssets[device];
					List<TextureInfo> newTexList = new List<TextureInfo>();

					while (texList.Count > 0)
					{
						TextureInfo info = texList[texList.Count - 1];
						texList.RemoveAt(texList.Count - 1);
						// A texture that can't be written stays tracked and the others are still
						// restored.
						try
						{
							info.texture.SetData(info.data);
						}
						catch (System.InvalidOperationException)
						{
						}
						// The saved pixels are dropped once they are written back and are saved
						// again at the next reset.
						info.data = null;
						newTexList.Add(info);
					}
					deviceMappedAssets[device] = newTexList;
				}
			}
			catch (System.InvalidOperationException)
			{
			}
		}

		static Dictionary<string, Texture2D> assets = new Dictionary<string, Texture2D>();
		static Dictionary<GraphicsDevice, List<TextureInfo>> deviceMappedAssets = new Dictionary<GraphicsDevice, List<TextureInfo>>();
	}

	/// <summary>
	/// Pairs a registered texture with the pixels saved for it during a device reset; data is null
	/// outside a reset.
	/// </summary>
	struct TextureInfo
	{
		public Texture2D texture;
		public Color[] data;
	}
}
