/*
 * Rebuilds a vSpriteData from compiled content with one ReadObject call per field.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MonopolyContentLibrary
{
    public class vSpriteDataReader : ContentTypeReader<vSpriteData>
	{
		/// <summary>
		/// Fields are read in a fixed order that must match the order they were written in, since a
		/// change on one side misaligns every later field. existingInstance is not used, so each
		/// read returns a new object.
		/// </summary>
		protected override vSpriteData Read(ContentReader input, vSpriteData existingInstance)
		{
			vSpriteData data = new vSpriteData();

			data.pFileData           = input.ReadObject<Byte[]>();
			// These two buffers are set only here; the filename constructor leaves them null.
			data.pAnimData           = input.ReadObject<Byte[][]>();

			data.pImageSrcX          = input.ReadObject<UInt16[]>();
			data.pImageSrcY          = input.ReadObject<UInt16[]>();
			data.pImageSrcWidth      = input.ReadObject<UInt16[]>();
			data.pImageSrcHeight     = input.ReadObject<UInt16[]>();
								     
			data.pImageFrameX        = input.ReadObject<UInt16[]>();
			data.pImageFrameY        = input.ReadObject<UInt16[]>();
			data.pImageFrameWidth    = input.ReadObject<UInt16[]>();
			data.pImageFrameHeight   = input.ReadObject<UInt16[]>();
			data.pImageRefX          = input.ReadObject<Int16[]>();
			data.pImageRefY          = input.ReadObject<Int16[]>();
								     
			data.pAnimWidth          = input.ReadObject<UInt16[]>();
			data.pAnimHeight         = input.ReadObject<UInt16[]>();
			data.pAnimRefX           = input.ReadObject<Int16[]>();
			data.pAnimRefY           = input.ReadObject<Int16[]>();
			
			data.pAnimLength         = input.ReadObject<Byte[]>();
			data.pAnimFlags          = input.ReadObject<Byte[]>();
			data.ppAnimFrameID       = input.ReadObject<Byte[][]>();
			data.ppAnimFrameFlags    = input.ReadObject<Byte[][]>();
			data.ppAnimFrameX        = input.ReadObject<Byte[][]>();
			data.ppAnimFrameY        = input.ReadObject<Byte[][]>();
            						 
			// The counts come last here, whereas the raw file stores them before the tables, and
			// they are not checked against the array lengths.
			data.uiFrameCount        = input.ReadObject<Byte>();
			data.uiAnimCount         = input.ReadObject<Byte>();

			return data;
		}
	}
}
