/*
 * Rebuilds a PackedImage from compiled content: the texture, four grid integers, then a
 * count-prefixed array of frame measurements, read in the exact order the writer emitted them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using FengShui;
using Belvefen.Toolchain.ImagePacker;


namespace Belvefen.Toolchain.ImagePacker
{
    public class PackedImageReader : ContentTypeReader<PackedImage>
    {
        protected override PackedImage Read(ContentReader input, PackedImage existingInstance)
        {
			PackedImage pack = new PackedImage();
			pack.Image = input.ReadObject<Texture2D>();
			pack.FramesWide = input.ReadInt32();
			pack.FramesHigh = input.ReadInt32();
			pack.FrameWidth = input.ReadInt32();
			pack.FrameHeight = input.ReadInt32();
			
			// The frame count comes from the stream; a count of zero leaves an empty Frames array.
			int n = input.ReadInt32();
			pack.Frames = new Measurement[n];
			
			for(int i=0; i<n; i++)
			{
				Measurement m = new Measurement();
				m.Offset = input.ReadObject<Point>();
				m.Position = input.ReadObject<Point>();
				m.Width = input.ReadInt32();
				m.Height = input.ReadInt32();
				pack.Frames[i] = m;
			}
			
			return pack;
		}
    }
}
