/*
 * Position and size of one trimmed frame inside a packed texture, plus the offset applied to its
 * origin when drawn.
 */
using Microsoft.Xna.Framework;


namespace Belvefen.Toolchain.ImagePacker
{
	public class Measurement
	{
		public Point Offset;
		public Point Position;
		public int Width;
		public int Height;
	}
}
