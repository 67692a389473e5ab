/*
 * Holds a version string, loaded either from a raw file or through the XNA content pipeline, whose
 * reader reads a single string.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.Content;

namespace MonopolyContentLibrary
{
	public class SVNString 
	{
		public string version;

		public SVNString()
		{
		}

		public SVNString(string filename)
		{
			using(BinaryReader reader = new BinaryReader(new FileStream(filename,FileMode.Open,FileAccess.Read)))
			{
				// Takes the first five characters as they are, then appends characters while
				// Char.IsNumber holds, so "abcde123x" gives "abcde123". The first non-digit is
				// consumed and dropped, and a file that ends during the digits throws
				// EndOfStreamException.
				version = new string(reader.ReadChars (5));
				char c = reader.ReadChar ();
				while (Char.IsNumber(c))
				{
					version += c;
					c = reader.ReadChar ();
				}
			}
		}
	}

	public class SVNStringReader : ContentTypeReader<SVNString>
	{
		protected override SVNString Read(ContentReader input, SVNString existingInstance)
		{
			SVNString svnstring = new SVNString ();
			svnstring.version = input.ReadString ();
			return svnstring;
		}
	}
}
