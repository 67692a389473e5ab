/*
 * Loads a packed sprite sheet from a content stream and splits its flat frame table into one
 * PackedImage per image. ImagePackReader fills the arrays and then calls Initialize, which slices
 * Frames by StartFrame. Images are found by position or by the name stored in the stream. All of
 * them share the one texture, which Dispose releases.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Microsoft.Xna.Framework.Content;

namespace Belvefen.Toolchain.ImagePacker
{
	public class ImagePack : System.IDisposable
	{
		public Texture2D Image 								{ get; set; }
		/// <summary>
		/// Index into Frames of each image's first frame; each entry after the first adds the
		/// previous image's FramesWide times FramesHigh.
		/// </summary>
		public int[] StartFrame;
		public int FrameCount 								{ get; set; }
		public Measurement[] Frames							{ get; set; }
		public int[] FramesWide 							{ get; set; }
		public int[] FramesHigh								{ get; set; }
		public int[] FrameWidths 							{ get; set; }
		public int[] FrameHeights 							{ get; set; }
		/// <summary>
		/// Rotation code per frame, set only for frames that reuse another frame's rectangle.
		/// </summary>
		public int[] Rotations								{ get; set; }

		/// <summary>
		/// Maps an image name to its position in packedImages; images with an empty name get no
		/// entry.
		/// </summary>
		protected internal Dictionary<string, int> dictionary = new Dictionary<string, int>();
		protected PackedImage[] packedImages;
		private bool disposed;

		/// <summary>
		/// Retrieves the number of individual PackedImages stored
		/// in this ImagePack.
		/// </summary>
		public int PackCount
		{
			get { return packedImages.Length; }
		}

		/// <summary>
		/// Retrieves a PackedImage using its index.
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public PackedImage this[int index]
		{
			get { return packedImages[index]; }
		}

		/// <summary>
		/// Retrieves a PackedImage stored in this pack using its name.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public PackedImage this[string name]
		{
			// A name that is not in the dictionary throws KeyNotFoundException.
			get { return this[dictionary[name]]; }
		}

		/// <summary>
		/// Creates all the individual PackedImages within this pack.
		/// </summary>
		internal void Initialize()
		{
			packedImages = new PackedImage[StartFrame.Length];

			for (int i = 0; i < packedImages.Length; i++)
			{
				PackedImage packedImage = new PackedImage();
				int start = StartFrame[i];
				// The last frame of image i is the one before the next image's start, or the
				// pack's last frame for the final image; StartFrame {0, 6} with FrameCount 10
				// gives frames 0 to 5 and 6 to 9.
				int end = i + 1 < StartFrame.Length ? StartFrame[i + 1] - 1 : FrameCount - 1;

				packedImage.Image = Image;
				packedImage.FramesWide = FramesWide[i];
				packedImage.FramesHigh = FramesHigh[i];
				packedImage.FrameWidth = FrameWidths[start];
				packedImage.FrameHeight = FrameHeights[start];

				int count = end - start + 1;
				packedImage.Frames = new Measurement[count];

				Array.Copy(Frames, start, packedImage.Frames, 0, count);
				packedImages[i] = packedImage;
			}
		}

		public void Dispose()
		{
			if (disposed)
				return;

			// Every PackedImage shares this texture, so it is released once here.
			Image.Dispose();
			Image = null;

			foreach (PackedImage image in packedImages)
				image.Dispose();

			disposed = true;
		}
	}
	#region Reader

	public class ImagePackReader : ContentTypeReader<ImagePack>
	{
		private const int RotationMask = 0x07;

		protected override ImagePack Read(ContentReader input, ImagePack existingInstance)
		{
			ImagePack imagePack = new ImagePack();
			imagePack.Image = input.ReadObject<Texture2D>();

			// Frame Sizes
			int frameSizeCount = input.ReadInt32();
			int[] frameSizesWide = new int[frameSizeCount];
			int[] frameSizesHigh = new int[frameSizeCount];

			for (int i = 0; i < frameSizeCount; i++)
			{
				frameSizesWide[i] = input.ReadInt32();
				frameSizesHigh[i] = input.ReadInt32();
			}

			// Packed Image Info
			int markerCount = input.ReadInt32();

			imagePack.FramesWide = new int[markerCount];
			imagePack.FramesHigh = new int[markerCount];
			imagePack.StartFrame = new int[markerCount];

			int start = 0;

			for (int i = 0; i < markerCount; i++)
			{
				// Dictionary.Add throws on a repeated name, so names within one pack must be
				// unique.
				string name = input.ReadString();
				if (name.Length != 0)
					imagePack.dictionary.Add(name, i);

				imagePack.FramesWide[i] = input.ReadInt32();
				imagePack.FramesHigh[i] = input.ReadInt32();

				// Image 0 keeps the array's default start of 0.
				if (i > 0)
				{
					start += imagePack.FramesWide[i - 1] * imagePack.FramesHigh[i - 1];
					imagePack.StartFrame[i] = start;
				}
			}

			// Frame Info
			imagePack.FrameCount = input.ReadInt32();
			imagePack.FrameWidths = new int[imagePack.FrameCount];
			imagePack.FrameHeights = new int[imagePack.FrameCount];
			imagePack.Frames = new Measurement[imagePack.FrameCount];
			imagePack.Rotations = new int[imagePack.FrameCount];

			for (int i = 0; i < imagePack.Frames.Length; i++)
			{
				int info = input.ReadInt32();
				imagePack.Frames[i] = new Measurement();

				// When bit 7 of info is clear, the frame carries its own size index and rectangle.
				// When it is set, the frame reuses an earlier frame's rectangle and keeps the low
				// three bits as a rotation.
				if ((info >> 7 & 0x01) == 0)
				{
					int sizeIndex = input.ReadInt32();
					imagePack.FrameWidths[i] = frameSizesWide[sizeIndex];
					imagePack.FrameHeights[i] = frameSizesHigh[sizeIndex];
					imagePack.Frames[i].Position.X = input.ReadInt32();
					imagePack.Frames[i].Position.Y = input.ReadInt32();
					imagePack.Frames[i].Width = input.ReadInt32();
					imagePack.Frames[i].Height = input.ReadInt32();
				}
				else 
				{
					// index must name a frame already read in this loop, since later entries are
					// not filled yet.
					int index = input.ReadInt32();
					imagePack.Rotations[i] = info & RotationMask;
					imagePack.FrameWidths[i] = imagePack.FrameWidths[index];
					imagePack.FrameHeights[i] = imagePack.FrameHeights[index];
					imagePack.Frames[i].Position = imagePack.Frames[index].Position;
					imagePack.Frames[i].Width = imagePack.Frames[index].Width;
					imagePack.Frames[i].Height = imagePack.Frames[index].Height;
				}

				// The offset is stored Y first, then X, after either branch.
				imagePack.Frames[i].Offset.Y = input.ReadInt32();
				imagePack.Frames[i].Offset.X = input.ReadInt32();
			}

			imagePack.Initialize();

			return imagePack;
		}
	}
	#endregion
}
