/*
 * Checks the game media library's content types against hand-built input: Xnb assembles .xnb
 * assets that Load reads through the test game's ContentManager, and RawFile writes binary files
 * that some types parse straight from a path. The tests write their bytes in the order the reader
 * consumes them, then assert on the fields that order fills, so a change to a reader's field order
 * has to be matched here. Work that needs the graphics device runs inside TestGame.Run, and the
 * PNG tests share TestGame.device.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Belvefen.Toolchain.ImagePacker;
using Belvefen.Toolchain.PngLoader;
using MonopolyContentLibrary;
using SkinnedModel;
using Xunit;

namespace GameMedia.Tests
{
	public class ContentTests
	{
		/// <summary>
		/// The delegate runs inside TestGame.Run and passes the loaded value out through the
		/// captured local; if it never assigns it, the caller gets default(T).
		/// </summary>
		static T Load<T>(string asset)
		{
			T result = default(T);
			TestGame.Run(() => result = TestGame.game.Content.Load<T>(asset));
			return result;
		}

		static string RawFile(string name, Action<BinaryWriter> write)
		{
			string path = TestGame.ContentFile("raw/" + name);
			// The using block closes the writer, and with it the file, before the path is handed
			// to a reader. File.Create truncates any file left by an earlier run.
			using (BinaryWriter w = new BinaryWriter(File.Create(path)))
				write(w);
			return path;
		}

		[Fact]
		public void ImagePackReadsFramesMarkersAndGroups()
		{
			// The numbers given to Obj pick readers by their position in this constructor's list:
			// 1 is the pack reader and 2 is Texture2DReader. The pack's own fields follow the
			// texture.
			Xnb x = new Xnb("Belvefen.Toolchain.ImagePacker.ImagePackReader, GameMedia", Xnb.C + "Texture2DReader");
			x.Obj(1).Obj(2).Texture(16, 8, Color.Red);
			BinaryWriter w = x.w;
			// size table
			w.Write(2); w.Write(8); w.Write(8); w.Write(4); w.Write(4);
			// markers: "a" 1x2, unnamed 1x1, "c" 2x1
			w.Write(3);
			// Marker sizes set how many frames each marker owns. A 1 x 2 marker gives "a" two
			// frames, the unnamed marker gets one and 2 x 1 gives "c" two, five in all. That is
			// why five frames follow and StartFrame comes out as 0, 2, 3.
			w.Write("a"); w.Write(1); w.Write(2);
			w.Write(""); w.Write(1); w.Write(1);
			w.Write("c"); w.Write(2); w.Write(1);
			// frames: own rectangle, or bit 7 with a rotation and an earlier frame's index
			w.Write(5);
			// Frame 0 is a full entry of eight ints; its last two values, 1 and 2, come back
			// swapped as Offset (2, 1).
			w.Write(0); w.Write(0); w.Write(0); w.Write(0); w.Write(8); w.Write(8); w.Write(1); w.Write(2);
			// Frame 1 sets bit 7 with rotation 3 and refers to frame 0, so it takes frame 0's
			// position and width 8. It brings only its own offset, 5 and 6, which is read back as
			// (6, 5).
			w.Write(0x80 | 3); w.Write(0); w.Write(5); w.Write(6);
			w.Write(0); w.Write(1); w.Write(8); w.Write(0); w.Write(4); w.Write(4); w.Write(0); w.Write(0);
			w.Write(0); w.Write(1); w.Write(12); w.Write(0); w.Write(4); w.Write(3); w.Write(0); w.Write(0);
			// Frame 4, 0x81, reuses frame 3 with rotation 1, so the second frame of "c" shares
			// frame 3's x of 12.
			w.Write(0x81); w.Write(3); w.Write(0); w.Write(0);

			ImagePack pack = Load<ImagePack>(x.Save("pack/groups"));

			Assert.Equal(3, pack.PackCount);
			Assert.Equal(new Point(2, 1), pack.Frames[0].Offset);
			Assert.Equal(3, pack.Rotations[1]);
			Assert.Equal(pack.Frames[0].Position, pack.Frames[1].Position);
			Assert.Equal(8, pack.Frames[1].Width);
			Assert.Equal(new Point(6, 5), pack.Frames[1].Offset);
			Assert.Equal(new[] { 0, 2, 3 }, pack.StartFrame);
			Assert.Equal(2, pack["a"].Frames.Length);
			// The frame widths match their frames: "a" holds frames 0 and 1, both 8 wide, while
			// the unnamed marker's single frame 2 is 4 wide.
			Assert.Equal(8, pack["a"].FrameWidth);
			Assert.Same(pack.Frames[2], pack[1].Frames[0]);
			Assert.Equal(4, pack[1].FrameWidth);
			Assert.Equal(new[] { pack.Frames[3], pack.Frames[4] }, pack["c"].Frames);
			// FramesWide is the first marker dimension, 2 for the 2 x 1 marker "c".
			Assert.Equal(2, pack["c"].FramesWide);
			Assert.Equal(12, pack["c"].Frames[1].Position.X);

			// The texture is kept before Dispose so the test can check that it was disposed and
			// not just dropped. The test also checks that sub-packs such as pack[2] no longer
			// return it.
			Texture2D image = pack.Image;
			TestGame.Run(pack.Dispose);
			Assert.Null(pack.Image);
			Assert.True(image.IsDisposed);
			Assert.Null(pack[2].Image);
		}

		[Fact]
		public void PackedImageDrawsTrimmedFrameWhereTheFullFrameWouldBe()
		{
			Xnb x = new Xnb("Belvefen.Toolchain.ImagePacker.PackedImageReader, GameMedia", Xnb.C + "Texture2DReader", Xnb.C + "PointReader");
			x.Obj(1).Obj(2).Texture(12, 4, Color.Red, Color.Lime, Color.Blue);
			// 2 x 2 frames of 8 x 8, each trimmed to 4 x 4 at offset (2, 4)
			x.w.Write(2); x.w.Write(2); x.w.Write(8); x.w.Write(8);
			x.w.Write(3);
			for (int i = 0; i < 3; i++)
			{
				// Each frame entry is two Points, offset (2, 4) then position (4 * i, 0), followed
				// by a 4 x 4 size, so frame i starts at x = 4 * i; the asserts find blue in frame
				// 2 and red in frame 0.
				x.Obj(3).w.Write(2); x.w.Write(4);
				x.Obj(3).w.Write(4 * i); x.w.Write(0);
				x.w.Write(4); x.w.Write(4);
			}
			PackedImage image = Load<PackedImage>(x.Save("pack/packed"));

			// Frame 2 is the third 4-pixel column, hence the source rectangle at x 8.
			Assert.Equal(new Rectangle(8, 0, 4, 4), image.GetSourceRectangle(2));
			Color[] pixels = null;
			TestGame.Run(() => pixels = TestGame.Draw(40, 40, spriteBatch =>
			{
				spriteBatch.Begin(samplerState: SamplerState.PointClamp);
				// frame (0, 1) is index 2 of the row-major list, drawn twice its size at (10, 10)
				image.Draw(spriteBatch, new Vector2(10, 10), 0, 1, Color.White, 0, Vector2.Zero, 2f, SpriteEffects.None);
				image.Draw(spriteBatch, 30, 30, Color.White);
				spriteBatch.End();
			}));
			// Scale 2 doubles the offset as well as the size: (10, 10) + 2 x (2, 4) = (14, 18).
			// The 4 x 4 frame, drawn at 8 x 8, covers x 14 to 21 and y 18 to 25. The checks just
			// outside and just inside the corners pin both the start and the end.
			Assert.Equal(Color.Transparent, pixels[17 * 40 + 13]);
			Assert.Equal(Color.Blue, pixels[18 * 40 + 14]);
			Assert.Equal(Color.Blue, pixels[25 * 40 + 21]);
			Assert.Equal(Color.Transparent, pixels[26 * 40 + 22]);
			// The int overload draws frame 0 at (30, 30) unscaled, so the trimmed red frame starts
			// at (32, 34) and the row above it stays empty.
			Assert.Equal(Color.Red, pixels[34 * 40 + 32]);
			Assert.Equal(Color.Transparent, pixels[33 * 40 + 32]);
		}

		[Fact]
		public void PngLoaderPremultipliesCachesReloadsAndFallsBack()
		{
			TestGame.Run(() =>
			{
				GraphicsDevice device = TestGame.device;
				TestGame.Png("png/half", new Color(200, 100, 50, 128), 4, 4);
				Texture2D texture = PngLoader.LoadTexture2D("png/half", TestGame.game.Content, device);
				Color[] pixels = new Color[16];
				texture.GetData(pixels);
				// Premultiplying scales each channel by alpha / 255. 200 x 128 / 255 is about
				// 100.4, 100 gives 50.2 and 50 gives 25.1, which round to the expected (100, 50,
				// 25, 128).
				Assert.Equal(new Color(100, 50, 25, 128), pixels[5]);
				// The device's BlendState must still be live after the load, because this device
				// is shared with the rest of the test run.
				Assert.False(device.BlendState.IsDisposed);
				// A second load of the same name returns the cached texture. Once that texture is
				// disposed, the next load builds a new one instead of handing back the disposed
				// object.
				Assert.Same(texture, PngLoader.LoadTexture2D("png/half", TestGame.game.Content, device));

				texture.Dispose();
				Texture2D reloaded = PngLoader.LoadTexture2D("png/half", TestGame.game.Content, device);
				Assert.NotSame(texture, reloaded);
				Assert.False(reloaded.IsDisposed);

				Xnb x = new Xnb(Xnb.C + "Texture2DReader");
				x.Obj(1).Texture(3, 2, Color.Lime);
				// With no PNG under that name, the loader falls back to the content pipeline. The
				// result is the same instance that the ContentManager caches.
				Texture2D fallback = PngLoader.LoadTexture2D(x.Save("png/onlyxnb"), TestGame.game.Content, device);
				Assert.Equal(3, fallback.Width);
				Assert.Same(fallback, TestGame.game.Content.Load<Texture2D>("png/onlyxnb"));
			});
		}

		[Fact]
		public void PngLoaderRestoresPixelsAcrossADeviceReset()
		{
			TestGame.Run(() =>
			{
				GraphicsDevice device = TestGame.device;
				TestGame.Png("png/reset", new Color(200, 100, 50, 128), 2, 2);
				Texture2D texture = PngLoader.LoadTexture2D("png/reset", TestGame.game.Content, device);
				// The handler overwrites the texture with zeroed pixels while the device resets.
				// The later read therefore shows premultiplied data only if the loader writes it
				// back after the reset.
				EventHandler<EventArgs> clobber = (sender, e) => texture.SetData(new Color[4]);
				device.DeviceResetting += clobber;
				try
				{
					device.Reset();
				}
				finally
				{
					// The handler is removed even if Reset throws, because TestGame.device is
					// shared and a leftover handler would wipe textures in other tests.
					device.DeviceResetting -= clobber;
				}
				Color[] pixels = new Color[4];
				texture.GetData(pixels);
				Assert.Equal(new Color(100, 50, 25, 128), pixels[3]);
			});
		}

		static void Effector(BinaryWriter w, int shape)
		{
			w.Write(shape);
			// The record is shape, six floats (the last three, 3.5, 4.5 and 5.5, become
			// m_vPoint2), force type 2, a float, the force vector, the ignore-orientation flag and
			// four shorts. The last short, -1, becomes m_iNumLoops.
			for (int i = 0; i < 6; i++) w.Write(i + 0.5f);
			w.Write(2); w.Write(1.5f); w.Write(0f); w.Write(-9.8f); w.Write(0f);
			w.Write(true); w.Write((short)10); w.Write((short)20); w.Write((short)30); w.Write((short)-1);
		}

		[Fact]
		public void ParticleEffectRawFileSkipsTheGapAndMapsBlendFactors()
		{
			string path = RawFile("effect.bin", w =>
			{
				// The first int, 99, appears in none of the asserted fields. 1500 and 7 become
				// duration and flags, and each of the three lists is a count of 1 followed by its
				// record.
				w.Write(99); w.Write(1500); w.Write(7);
				w.Write(1); Effector(w, 3);
				w.Write(1); Effector(w, 7);
				w.Write(1);
				w.Write(1); for (int i = 0; i < 6; i++) w.Write(1f);
				w.Write(30); w.Write(5); w.Write(0x11); w.Write((short)1); w.Write((short)2);
				w.Write(255); w.Write(128); w.Write(64); w.Write(32);
				// m_fDZDeviance is the last of these ten floats: 9 x 0.25 = 2.25.
				for (int i = 0; i < 10; i++) w.Write(i * 0.25f);
				w.Write(2000); w.Write(4); w.Write(2f); w.Write(-0.5f);
				// These 44 zero bytes are the gap the reader must step over. If it read them
				// instead, the shorts that follow would not come back as m_iStartTime 100 and
				// m_iNumLoops 3.
				w.Write(new byte[44]);
				w.Write((short)100); w.Write((short)200); w.Write((short)300); w.Write((short)3);
				w.Write(true);
				// SourceColor has no source mapping and DestinationColor no destination one
				w.Write((byte)BlendFactor.kBlendFactor_SourceColor);
				// With no mapping, the reader falls back to SourceAlpha for the source side and
				// InverseSourceAlpha for the destination side.
				w.Write((byte)BlendFactor.kBlendFactor_DestinationColor);
			});
			ParticleEffectData effect = new ParticleEffectData(path);

			Assert.Equal(1500, effect.m_iDuration);
			Assert.Equal(7, effect.m_iFlags);
			ParticleEffectorData effector = effect.m_apEffectorList[0];
			Assert.Equal(ParticleSystemShape.kParticleSystemShape_Box, effector.m_shape);
			Assert.Equal(new Vector3(3.5f, 4.5f, 5.5f), effector.m_vPoint2);
			Assert.Equal(ParticleSystemForceType.kParticleSystemForce_InverseSquareForce, effector.m_forceType);
			Assert.Equal(new Vector3(0, -9.8f, 0), effector.m_vForceVector);
			Assert.True(effector.m_bIgnoreOrientation);
			Assert.Equal(-1, effector.m_iNumLoops);
			Assert.Equal(ParticleSystemShape.kParticleSystemShape_Sphere, effect.m_apGeometryList[0].m_shape);
			ParticleEmitterData emitter = effect.m_apEmitterList[0];
			Assert.Equal(2, emitter.m_iGeometrySet);
			Assert.Equal(32, emitter.m_iA);
			Assert.Equal(2.25f, emitter.m_fDZDeviance);
			Assert.Equal(-0.5f, emitter.m_fDScale);
			Assert.Equal(100, emitter.m_iStartTime);
			Assert.Equal(3, emitter.m_iNumLoops);
			Assert.Equal(Blend.SourceAlpha, effect.m_SrcGLBlend);
			Assert.Equal(Blend.InverseSourceAlpha, effect.m_DestGLBlend);

			ParticleEffectData mapped = new ParticleEffectData(RawFile("mapped.bin", w =>
			{
				// This header has all three list counts at zero, and those lists come back null
				// rather than empty. The same two factors, swapped onto the sides that can map
				// them, come back as DestinationColor and SourceColor.
				w.Write(0); w.Write(1); w.Write(0); w.Write(0); w.Write(0); w.Write(0);
				w.Write(true);
				w.Write((byte)BlendFactor.kBlendFactor_DestinationColor);
				w.Write((byte)BlendFactor.kBlendFactor_SourceColor);
			}));
			Assert.Null(mapped.m_apEffectorList);
			Assert.Null(mapped.m_apGeometryList);
			Assert.Null(mapped.m_apEmitterList);
			Assert.Equal(Blend.DestinationColor, mapped.m_SrcGLBlend);
			Assert.Equal(Blend.SourceColor, mapped.m_DestGLBlend);
		}

		[Fact]
		public void ParticleEffectFromThePipeline()
		{
			// Each field in this asset is preceded by Obj naming its reader from this list. The
			// enums go through EnumReader, and the two blend values are read as Blend values
			// directly instead of being mapped from factor bytes.
			Xnb x = new Xnb("MonopolyContentLibrary.ParticleEffectDataReader, GameMedia", Xnb.C + "Int32Reader",
				Xnb.C + "EnumReader`1[[MonopolyContentLibrary.ParticleSystemShape, GameMedia]]", Xnb.C + "Vector3Reader",
				Xnb.C + "EnumReader`1[[MonopolyContentLibrary.ParticleSystemForceType, GameMedia]]", Xnb.C + "SingleReader",
				Xnb.C + "BooleanReader", Xnb.C + "Int16Reader", Xnb.C + "EnumReader`1[[Microsoft.Xna.Framework.Graphics.Blend, MonoGame.Framework]]");
			BinaryWriter w = x.w;
			x.Obj(1).Obj(2).w.Write(800);
			x.Obj(2).w.Write(3);
			x.Obj(2).w.Write(1);
			// The effector fields follow the raw order, each with its reader: shape 1 (Line),
			// points (1, 2, 3) and (4, 5, 6), force type 1, scalar 0.75, the vector, the flag, and
			// four shorts whose last, 4, is m_iNumLoops.
			x.Obj(3).w.Write(1);
			x.Obj(4).w.Write(1f); w.Write(2f); w.Write(3f);
			x.Obj(4).w.Write(4f); w.Write(5f); w.Write(6f);
			x.Obj(5).w.Write(1);
			x.Obj(6).w.Write(0.75f);
			x.Obj(4).w.Write(0f); w.Write(1f); w.Write(0f);
			x.Obj(7).w.Write(false);
			for (short i = 1; i <= 4; i++) x.Obj(8).w.Write(i);
			// Zero geometry and emitter counts leave those lists null.
			x.Obj(2).w.Write(0);
			x.Obj(2).w.Write(0);
			x.Obj(7).w.Write(true);
			x.Obj(9).w.Write((int)Blend.One);
			x.Obj(9).w.Write((int)Blend.InverseSourceColor);

			ParticleEffectData effect = Load<ParticleEffectData>(x.Save("particle/effect"));

			Assert.Equal(800, effect.m_iDuration);
			Assert.Equal(ParticleSystemShape.kParticleSystemShape_Line, effect.m_apEffectorList[0].m_shape);
			Assert.Equal(new Vector3(4, 5, 6), effect.m_apEffectorList[0].m_vPoint2);
			Assert.Equal(0.75f, effect.m_apEffectorList[0].m_fForceScalar);
			Assert.Equal(4, effect.m_apEffectorList[0].m_iNumLoops);
			Assert.Null(effect.m_apGeometryList);
			Assert.Null(effect.m_apEmitterList);
			Assert.Equal(Blend.One, effect.m_SrcGLBlend);
			Assert.Equal(Blend.InverseSourceColor, effect.m_DestGLBlend);
		}

		[Fact]
		public void SpriteDataChecksItsHeaderAndReadsColumns()
		{
			string path = RawFile("sprite.bin", w =>
			{
				// The header is the two bytes "VS", the byte 0x75 and a flag; the last check shows
				// that a file with 0x74 in that place is refused.
				w.Write("VS"u8); w.Write((byte)0x75); w.Write(false);
				w.Write((byte)2); w.Write((byte)2);
				// Frame data is stored in columns, each field for every frame in turn. With two
				// frames, these 16 values form eight pairs: the second pair (3, 4) is pImageSrcY
				// and the eighth (15, 16) is pImageFrameHeight.
				for (ushort i = 1; i <= 16; i++) w.Write(i);
				w.Write((short)-3); w.Write((short)4); w.Write((short)-5); w.Write((short)6);
				for (ushort i = 1; i <= 4; i++) w.Write(i);
				for (short i = 1; i <= 4; i++) w.Write(i);
				// The first pair, 2 and 0, fits per-animation frame counts: animation 0 gets
				// two-entry arrays from the bytes below and animation 1 gets empty ones. The
				// second pair, 9 and 8, is pAnimFlags.
				w.Write((byte)2); w.Write((byte)0); w.Write((byte)9); w.Write((byte)8);
				// Animation 0's two frames take four columns of two bytes, with IDs (0, 1) first
				// and Y values (20, 21) last.
				w.Write(new byte[] { 0, 1, 0, 0, 10, 11, 20, 21 });
			});
			vSpriteData sprite = new vSpriteData(path);

			Assert.Equal(2, sprite.uiFrameCount);
			Assert.Equal(new ushort[] { 3, 4 }, sprite.pImageSrcY);
			Assert.Equal(new ushort[] { 15, 16 }, sprite.pImageFrameHeight);
			Assert.Equal(new short[] { -3, 4 }, sprite.pImageRefX);
			Assert.Equal(new short[] { -5, 6 }, sprite.pImageRefY);
			Assert.Equal(new ushort[] { 3, 4 }, sprite.pAnimHeight);
			Assert.Equal(new byte[] { 9, 8 }, sprite.pAnimFlags);
			Assert.Equal(new byte[] { 0, 1 }, sprite.ppAnimFrameID[0]);
			Assert.Equal(new byte[] { 20, 21 }, sprite.ppAnimFrameY[0]);
			Assert.Empty(sprite.ppAnimFrameID[1]);

			Assert.ThrowsAny<Exception>(() => new vSpriteData(RawFile("bad.bin", w => w.Write(new byte[] { (byte)'V', (byte)'S', 0x74, 0, 0, 0 }))));
		}

		[Fact]
		public void SpriteDataFromThePipeline()
		{
			Xnb x = new Xnb("MonopolyContentLibrary.vSpriteDataReader, GameMedia", Xnb.C + "ArrayReader`1[[System.Byte]]",
				Xnb.C + "ArrayReader`1[[System.Byte[]]]", Xnb.C + "ArrayReader`1[[System.UInt16]]", Xnb.C + "ArrayReader`1[[System.Int16]]",
				Xnb.C + "ByteReader", Xnb.C + "UInt16Reader", Xnb.C + "Int16Reader");
			BinaryWriter w = x.w;
			// The columns come in the same order as in the raw file, but every array carries a
			// count and a reader. They start with pFileData (7, 8), then pAnimData holding one
			// array containing 5.
			x.Obj(1).Obj(2).w.Write(2); w.Write((byte)7); w.Write((byte)8);
			x.Obj(3).w.Write(1); x.Obj(2).w.Write(1); w.Write((byte)5);
			// These are eight one-element ushort columns holding 1 to 8; pImageFrameHeight is the
			// eighth, hence 8.
			for (int i = 0; i < 8; i++) { x.Obj(4).w.Write(1); w.Write((ushort)(i + 1)); }
			for (int i = 0; i < 2; i++) { x.Obj(5).w.Write(1); w.Write((short)-i); }
			for (int i = 0; i < 2; i++) { x.Obj(4).w.Write(1); w.Write((ushort)(i + 20)); }
			// The second of these short columns is pAnimRefY: -30 + 1 = -29.
			for (int i = 0; i < 2; i++) { x.Obj(5).w.Write(1); w.Write((short)(i - 30)); }
			for (int i = 0; i < 2; i++) { x.Obj(2).w.Write(1); w.Write((byte)(i + 1)); }
			// These are four columns of one byte array each, holding 40 to 43; ppAnimFrameY is the
			// last, so its first entry is 43.
			for (int i = 0; i < 4; i++) { x.Obj(3).w.Write(1); x.Obj(2).w.Write(1); w.Write((byte)(i + 40)); }
			x.Obj(6).w.Write((byte)1);
			x.Obj(6).w.Write((byte)1);

			vSpriteData sprite = Load<vSpriteData>(x.Save("sprite/data"));

			Assert.Equal(new byte[] { 7, 8 }, sprite.pFileData);
			Assert.Equal(5, sprite.pAnimData[0][0]);
			Assert.Equal(8, sprite.pImageFrameHeight[0]);
			Assert.Equal(-1, sprite.pImageRefY[0]);
			Assert.Equal(-29, sprite.pAnimRefY[0]);
			Assert.Equal(2, sprite.pAnimFlags[0]);
			Assert.Equal(43, sprite.ppAnimFrameY[0][0]);
			Assert.Equal(1, sprite.uiAnimCount);
			// cleanup drops pFileData and pAnimData but keeps parsed columns such as
			// pImageFrameHeight.
			sprite.cleanup();
			Assert.Null(sprite.pFileData);
			Assert.Null(sprite.pAnimData);
			Assert.Equal(8, sprite.pImageFrameHeight[0]);
		}

		[Fact]
		public void VersionStringTakesPrefixAndDigits()
		{
			// The version keeps the prefix and digits and drops the trailing " $".
			string path = RawFile("version.txt", w => w.Write("Rev: 4711 $"u8));
			// as in a write-protected install
			File.SetAttributes(path, FileAttributes.ReadOnly);
			Assert.Equal("Rev: 4711", new SVNString(path).version);
			// The attribute is cleared so that File.Create in RawFile can overwrite the file on
			// the next run.
			File.SetAttributes(path, FileAttributes.Normal);

			// The pipeline form stores the finished string, so nothing is left to trim.
			Xnb x = new Xnb("MonopolyContentLibrary.SVNStringReader, GameMedia");
			x.Obj(1).w.Write("Rev: 4711");
			Assert.Equal("Rev: 4711", Load<SVNString>(x.Save("version/svn")).version);
		}

		[Fact]
		public void SkinningDataThroughTheReflectiveReader()
		{
			const string R = "Microsoft.Xna.Framework.Content.ReflectiveReader`1[[SkinnedModel.";
			// Every nested object is preceded by its reader's index. The bytes 3 and 4 written by
			// hand below do the same job as Obj, for StringReader and for the AnimationClip
			// reflective reader.
			Xnb x = new Xnb(R + "SkinningData, GameMedia]]", Xnb.C + "DictionaryReader`2[[System.String],[SkinnedModel.AnimationClip, GameMedia]]",
				Xnb.C + "StringReader", R + "AnimationClip, GameMedia]]", Xnb.C + "TimeSpanReader",
				Xnb.C + "ListReader`1[[SkinnedModel.Keyframe, GameMedia]]", R + "Keyframe, GameMedia]]", Xnb.C + "Int32Reader",
				Xnb.C + "MatrixReader", Xnb.C + "ListReader`1[[Microsoft.Xna.Framework.Matrix, MonoGame.Framework]]",
				Xnb.C + "ListReader`1[[System.Int32]]");
			BinaryWriter w = x.w;
			// Writes a matrix as the 16 floats of Matrix.ToFloatArray, the order that MatrixReader
			// gives back here.
			Action<Matrix> matrix = m => { foreach (float f in Matrix.ToFloatArray(m)) w.Write(f); };
			x.Obj(1).Obj(2).w.Write(1);
			w.Write((byte)3); w.Write("walk");
			// Duration goes in as raw ticks with no reader index in front: 2 s = 20,000,000 ticks.
			w.Write((byte)4); w.Write(TimeSpan.FromSeconds(2).Ticks);
			x.Obj(6).w.Write(2);
			for (int bone = 0; bone < 2; bone++)
			{
				// Each Keyframe carries bone, time and transform in the order of its properties.
				// Its private parameterless constructor and its ContentSerializer properties with
				// private setters let the reflective reader build and fill it.
				x.Obj(7).w.Write(bone);
				w.Write(TimeSpan.FromSeconds(bone).Ticks);
				matrix(Matrix.CreateTranslation(bone, 2, 3));
			}
			// BindPose gets two matrices, InverseBindPose gets one, and SkeletonHierarchy gets the
			// indices -1 and 0.
			x.Obj(10).w.Write(2); matrix(Matrix.Identity); matrix(Matrix.CreateScale(2));
			x.Obj(10).w.Write(1); matrix(Matrix.CreateScale(0.5f));
			x.Obj(11).w.Write(2); w.Write(-1); w.Write(0);

			SkinningData data = Load<SkinningData>(x.Save("skin/data"));

			AnimationClip clip = data.AnimationClips["walk"];
			Assert.Equal(TimeSpan.FromSeconds(2), clip.Duration);
			Assert.Equal(1, clip.Keyframes[1].Bone);
			Assert.Equal(TimeSpan.FromSeconds(1), clip.Keyframes[1].Time);
			Assert.Equal(Matrix.CreateTranslation(1, 2, 3), clip.Keyframes[1].Transform);
			Assert.Equal(Matrix.CreateScale(2), data.BindPose[1]);
			Assert.Equal(Matrix.CreateScale(0.5f), data.InverseBindPose[0]);
			Assert.Equal(new[] { -1, 0 }, data.SkeletonHierarchy);
		}
	}
}
