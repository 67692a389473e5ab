/*
 * Draws frames of a sprite sheet whose frames were trimmed of empty edges and packed into one
 * texture. The Draw overloads fill in defaults and pass the call along until it reaches the last
 * overload. That overload takes a destination, an optional source, a frame column and row, and an
 * origin, looks up the frame's Measurement, and maps a request in untrimmed frame coordinates onto
 * the trimmed pixels. Frames is indexed row by row with FramesWide columns, so FramesWide,
 * FrameWidth, FrameHeight and Frames must match the texture before any draw. Dispose releases the
 * texture once.
 */
using System;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;


namespace Belvefen.Toolchain.ImagePacker
{
	public class PackedImage : IDisposable
	{
		public Texture2D Image { get; set; }
		/// <summary>
		/// Width and Height report the untrimmed frame size, not the size of the texture or of a
		/// trimmed frame.
		/// </summary>
		public int Width { get { return FrameWidth; } }
		public int Height { get { return FrameHeight; } }
		public int FramesWide { get; set; }
		public int FramesHigh { get; set; }
		public int FrameWidth { get; set; }
		public int FrameHeight { get; set; }
		public Measurement[] Frames { get; set; }


		public void Draw( SpriteBatch spriteBatch, Rectangle rect, Color color )
		{
			Draw( spriteBatch, rect, color, 0, SpriteEffects.None );
		}


		public void Draw( SpriteBatch spriteBatch, int x, int y, Color color )
		{
			Draw( spriteBatch, x, y, 0, 0, color );
		}


		public void Draw( SpriteBatch spriteBatch, int x, int y, int x_frame, int y_frame, Color color )
		{
			Draw( spriteBatch, new Vector2( x, y ), x_frame, y_frame, color, 0, Vector2.Zero, 1.0f, SpriteEffects.None );
		}

		public void Draw( SpriteBatch spriteBatch, Vector2 position, Color color, float rotation, float scale, SpriteEffects effects )
		{
			Draw( spriteBatch, position, 0, 0, color, rotation, Vector2.Zero, scale, effects );
		}

		public void Draw( SpriteBatch spriteBatch, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects )
		{
			Draw( spriteBatch, position, 0, 0, color, rotation, origin, scale, effects );
		}

		/// <summary>
		/// The position is rounded to whole pixels and the untrimmed frame size is scaled and then
		/// truncated, so a 64x64 frame at scale 1.5 gives a 96x96 destination. Passing null as the
		/// source makes the last overload use the whole frame.
		/// </summary>
		public void Draw( SpriteBatch spriteBatch, Vector2 position, int x_frame, int y_frame, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects )
		{
			Rectangle dest = new Rectangle(
				(int)Math.Round( position.X ),
				(int)Math.Round( position.Y ),
				(int)( FrameWidth * scale ),
				(int)( FrameHeight * scale )
			);

			Draw( spriteBatch, dest, null, x_frame, y_frame, color, rotation, origin, effects );
		}

		public void Draw( SpriteBatch spriteBatch, Rectangle destination, Color color, float rotation, SpriteEffects effects )
		{
			Draw( spriteBatch, destination, 0, 0, color, rotation, effects );
		}

		public void Draw( SpriteBatch spriteBatch, Rectangle destination, Rectangle source, Color color, float rotation, SpriteEffects effects )
		{
			Draw( spriteBatch, destination, source, 0, 0, color, rotation, Vector2.Zero, effects );
		}

		public void Draw( SpriteBatch spriteBatch, Rectangle destination, int x_frame, int y_frame, Color color, float rotation, SpriteEffects effects )
		{
			Draw( spriteBatch, destination, null, x_frame, y_frame, color, rotation, effects );
		}

		public void Draw( SpriteBatch spriteBatch, Rectangle destination, Rectangle? source, int x_frame, int y_frame, Color color, float rotation, SpriteEffects effects )
		{
			Draw( spriteBatch, destination, source, x_frame, y_frame, color, rotation, Vector2.Zero, effects );
		}

		/// <summary>
		/// Frames is row-major, so with FramesWide 4, column 1 of row 2 is index 9. Nothing here
		/// checks the index, so a frame outside Frames throws IndexOutOfRangeException.
		/// </summary>
		public void Draw( SpriteBatch spriteBatch, Rectangle destination, Rectangle? source, int x_frame, int y_frame, Color color, float rotation, Vector2 origin, SpriteEffects effects )
		{
			int index = x_frame + ( y_frame * FramesWide );
			Measurement m = Frames[index];

			// A given source is in untrimmed frame coordinates, and no source means the whole
			// untrimmed frame.
			if( !source.HasValue )
				source = new Rectangle( 0, 0, FrameWidth, FrameHeight );

			// The columns and rows trimmed away. A 64-wide frame trimmed to 50 gives 14.
			int trimmed_width = FrameWidth - m.Width;
			int trimmed_height = FrameHeight - m.Height;
			// Moves the request onto the frame's packed pixels and shrinks it by the trimmed
			// amount. A full 64-wide request on a frame trimmed to 50 reads 50 texture columns
			// starting at Position.X.
			Rectangle real_source = new Rectangle(
				m.Position.X + source.Value.X,
				m.Position.Y + source.Value.Y,
				source.Value.Width - trimmed_width,
				source.Value.Height - trimmed_height
			);

			// Shrinks the destination by the trimmed columns and rows, scaled to screen size, so
			// drawn pixels stay the size they would be untrimmed. Drawing a 64-wide frame trimmed
			// to 50 into 128 pixels gives a ratio of 2, and the destination becomes 128 - 28 = 100
			// wide.
			float width_ratio = (float)destination.Width / source.Value.Width;
			float height_ratio = (float)destination.Height / source.Value.Height;
			destination.Width = destination.Width - (int)( trimmed_width * width_ratio );
			destination.Height = destination.Height - (int)( trimmed_height * height_ratio );

			// Subtracting Offset from the origin shifts the trimmed pixels to where they sat
			// inside the untrimmed frame. The result is truncated to whole pixels.
			spriteBatch.Draw(
				Image,
				destination,
				real_source,
				color,
				rotation,
				new Vector2( (int)( origin.X - m.Offset.X ), (int)( origin.Y - m.Offset.Y ) ),
				effects,
				0f
			);
		}

		/// <summary>
		/// Takes a flat index into Frames rather than a column and row. It returns the trimmed
		/// frame's area in the texture, ignoring Offset.
		/// </summary>
		public Rectangle GetSourceRectangle( int frame )
		{
			Measurement m = Frames[frame];
			return new Rectangle( m.Position.X, m.Position.Y, m.Width, m.Height );
		}

		/// <summary>
		/// The flag makes every call after the first return at once, so the texture is disposed and
		/// cleared only one time.
		/// </summary>
		bool disposed = false;
		public void Dispose()
		{
			if( disposed )
				return;
			
			Image.Dispose();
			Image = null;

			disposed = true;
		}
	}
}
