/*
 * Holds the frame and animation tables of a sprite, read either from a raw file by the filename
 * constructor or field by field by vSpriteDataReader. Frame tables are parallel arrays indexed by
 * frame number, and animation tables are indexed by animation number. Each animation also has
 * per-frame byte arrays of its own length. pFileData and pAnimData are set only by the reader;
 * init, cleanup and Dispose clear just those two.
 */
using System;

using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using MonopolyContentLibrary;

namespace MonopolyContentLibrary
{
	public class vSpriteData
	{
		/// <summary>
		/// A file must carry this value as its third header byte to be accepted.
		/// </summary>
		private const Int32 _SPRITE_DATA_VERSION_ = 0x75;

		public Byte[]   pFileData;
		public Byte[][] pAnimData;

		public UInt16[] pImageSrcX;
		public UInt16[] pImageSrcY;
		public UInt16[] pImageSrcWidth;
		public UInt16[] pImageSrcHeight;

		public UInt16[] pImageFrameX;
		public UInt16[] pImageFrameY;
		public UInt16[] pImageFrameWidth;
		public UInt16[] pImageFrameHeight;
		public Int16[]  pImageRefX;
		public Int16[]  pImageRefY;

		public UInt16[] pAnimWidth;
		public UInt16[] pAnimHeight;
		public Int16[]  pAnimRefX;
		public Int16[]  pAnimRefY;

		public Byte[]   pAnimLength;
		public Byte[]   pAnimFlags;
		/// <summary>
		/// Jagged per-animation arrays; row i has pAnimLength[i] entries.
		/// </summary>
		public Byte[][] ppAnimFrameID;
		public Byte[][] ppAnimFrameFlags;
		public Byte[][] ppAnimFrameX;
		public Byte[][] ppAnimFrameY;

		/// <summary>
		/// Stored as bytes, so a file holds at most 255 frames and 255 animations.
		/// </summary>
		public Byte     uiFrameCount;
		public Byte     uiAnimCount;

		public vSpriteData()
		{
			pFileData = null;
			pAnimData = null;
		}

		public vSpriteData( String filename )
		{
			Boolean optimized;

			using ( BinaryReader br = new BinaryReader( new FileStream( filename, FileMode.Open, FileAccess.Read ) ) )
			{
				// The || chain stops at the first mismatch, so a bad header reads no further
				// before the plain Exception is thrown.
				if( br.ReadByte() != 'V' || br.ReadByte() != 'S' || br.ReadByte() != _SPRITE_DATA_VERSION_ )
				{
					throw new System.Exception();
				}

				optimized = !br.ReadBoolean();

				uiFrameCount = br.ReadByte();
				uiAnimCount = br.ReadByte();

				// Each table is stored as a whole block of uiFrameCount values, one table after
				// another, and BinaryReader reads each UInt16 little-endian.
				pImageSrcX = new UInt16[ uiFrameCount ];
				for( int i = 0; i < uiFrameCount; i++ )
					pImageSrcX[i] = br.ReadUInt16();

				pImageSrcY = new UInt16[ uiFrameCount ];
				for( int i = 0; i < uiFrameCount; i++ )
					pImageSrcY[i] = br.ReadUInt16();

				pImageSrcWidth = new UInt16[ uiFrameCount ];
				for( int i = 0; i < uiFrameCount; i++ )
					pImageSrcWidth[i] = br.ReadUInt16();

				pImageSrcHeight = new UInt16[ uiFrameCount ];
				for( int i = 0; i < uiFrameCount; i++ )
					pImageSrcHeight[i] = br.ReadUInt16();

				pImageFrameX = new UInt16[ uiFrameCount ];
				for( int i = 0; i < uiFrameCount; i++ )
					pImageFrameX[i] = br.ReadUInt16();

				pImageFrameY = new UInt16[ uiFrameCount ];
				for( int i = 0; i < uiFrameCount; i++ )
					pImageFrameY[i] = br.ReadUInt16();

				pImageFrameWidth = new UInt16[ uiFrameCount ];
				for( int i = 0; i < uiFrameCount; i++ )
					pImageFrameWidth[i] = br.ReadUInt16();

				pImageFrameHeight = new UInt16[ uiFrameCount ];
				for( int i = 0; i < uiFrameCount; i++ )
					pImageFrameHeight[i] = br.ReadUInt16();

				pImageRefX = new Int16[ uiFrameCount ];
				for( int i = 0; i < uiFrameCount; i++ )
					pImageRefX[i] = br.ReadInt16();

				pImageRefY = new Int16[ uiFrameCount ];
				for( int i = 0; i < uiFrameCount; i++ )
					pImageRefY[i] = br.ReadInt16();

				// With no animations these arrays stay null and nothing more is read from the
				// stream.
				if( uiAnimCount > 0 )
				{
					pAnimWidth = new UInt16[ uiAnimCount ];
					for( int i = 0; i < uiAnimCount; i++ )
						pAnimWidth[i] = br.ReadUInt16();

					pAnimHeight = new UInt16[ uiAnimCount ];
					for( int i = 0; i < uiAnimCount; i++ )
						pAnimHeight[i] = br.ReadUInt16();

					pAnimRefX = new Int16[ uiAnimCount ];
					for( int i = 0; i < uiAnimCount; i++ )
						pAnimRefX[i] = br.ReadInt16();

					pAnimRefY = new Int16[ uiAnimCount ];
					for( int i = 0; i < uiAnimCount; i++ )
						pAnimRefY[i] = br.ReadInt16();

					pAnimLength = new Byte[ uiAnimCount ];
					for( int i = 0; i < uiAnimCount; i++ )
						pAnimLength[i] = br.ReadByte();

					pAnimFlags = new Byte[ uiAnimCount ];
					for( int i = 0; i < uiAnimCount; i++ )
						pAnimFlags[i] = br.ReadByte();

					ppAnimFrameID    = new Byte[ uiAnimCount ][];
					ppAnimFrameFlags = new Byte[ uiAnimCount ][];
					ppAnimFrameX     = new Byte[ uiAnimCount ][];
					ppAnimFrameY     = new Byte[ uiAnimCount ][];

					// Each animation's four rows are stored together; lengths 3 and 1 read 3 IDs,
					// 3 flags, 3 X and 3 Y bytes, then one of each, 16 bytes in all.
					for( int i = 0; i < uiAnimCount; i++ )
					{
						ppAnimFrameID[i]    = new Byte[ pAnimLength[i] ];
						for( int j = 0; j < pAnimLength[i]; j++ )
							ppAnimFrameID[i][j]    = br.ReadByte();

						ppAnimFrameFlags[i] = new Byte[ pAnimLength[i] ];
						for( int j = 0; j < pAnimLength[i]; j++ )
							ppAnimFrameFlags[i][j] = br.ReadByte();

						ppAnimFrameX[i]     = new Byte[ pAnimLength[i] ];
						for( int j = 0; j < pAnimLength[i]; j++ )
							ppAnimFrameX[i][j]     = br.ReadByte();

						ppAnimFrameY[i]     = new Byte[ pAnimLength[i] ];
						for( int j = 0; j < pAnimLength[i]; j++ )
							ppAnimFrameY[i][j]     = br.ReadByte();
					}
				}
			}
		}

		/// <summary>
		/// pBytes is not read; this only clears the two data buffers.
		/// </summary>
		public void init( ref Byte[] pBytes )
		{
			pAnimData = null;
			pFileData = null;
		}

        public virtual void Dispose()
		{
			cleanup();
		}

		/// <summary>
		/// Only pFileData and pAnimData are released; the tables stay set.
		/// </summary>
		public void cleanup()
		{
			pAnimData = null;
			pFileData = null;
		}
	}
}
