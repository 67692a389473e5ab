using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameMedia.Tests
{
	/// <summary>
	/// One real Game with its device, owned by one thread: MonoGame's GL calls from any other
	/// thread wait forever, so every test runs its device work through Run.
	/// </summary>
	static class TestGame
	{
		public static Game game;
		static readonly BlockingCollection<Action> work = StartThread();

		static BlockingCollection<Action> StartThread()
		{
			BlockingCollection<Action> queue = new BlockingCollection<Action>();
			new Thread(() => { foreach (Action action in queue.GetConsumingEnumerable()) action(); }) { IsBackground = true }.Start();
			return queue;
		}

		public static GraphicsDevice device { get { return game.GraphicsDevice; } }

		public static void Run(Action action)
		{
			ExceptionDispatchInfo error = null;
			using (ManualResetEventSlim done = new ManualResetEventSlim())
			{
				work.Add(() =>
				{
					try
					{
						if (game == null)
						{
							game = new Game();
							new GraphicsDeviceManager(game);
							game.Content.RootDirectory = "Content";
							game.RunOneFrame();
						}
						action();
					}
					catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
					done.Set();
				});
				done.Wait();
			}
			error?.Throw();
		}

		/// <summary>
		/// A file under the Content folder of the test output, where the game looks.
		/// </summary>
		public static string ContentFile(string name)
		{
			string path = Path.Combine(AppContext.BaseDirectory, "Content", name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			return path;
		}

		/// <summary>
		/// Writes a PNG of one colour through MonoGame's own encoder.
		/// </summary>
		public static void Png(string asset, Color color, int width, int height)
		{
			using (Texture2D texture = new Texture2D(device, width, height))
			using (Stream stream = File.Create(ContentFile(asset + ".png")))
			{
				Color[] pixels = new Color[width * height];
				Array.Fill(pixels, color);
				texture.SetData(pixels);
				texture.SaveAsPng(stream, width, height);
			}
		}

		/// <summary>
		/// Draws into a render target and returns its pixels.
		/// </summary>
		public static Color[] Draw(int width, int height, Action<SpriteBatch> draw)
		{
			using (RenderTarget2D target = new RenderTarget2D(device, width, height))
			using (SpriteBatch spriteBatch = new SpriteBatch(device))
			{
				device.SetRenderTarget(target);
				device.Clear(Color.Transparent);
				draw(spriteBatch);
				device.SetRenderTarget(null);
				Color[] pixels = new Color[width * height];
				target.GetData(pixels);
				return pixels;
			}
		}
	}

	/// <summary>
	/// Writes an XNB file as the content pipeline would: the header, the list of readers, then
	/// the body that the test writes through w.
	/// </summary>
	class Xnb
	{
		public const string C = "Microsoft.Xna.Framework.Content.";
		public readonly BinaryWriter w = new BinaryWriter(new MemoryStream());
		readonly string[] readers;

		public Xnb(params string[] readers)
		{
			this.readers = readers;
		}

		/// <summary>
		/// The 1-based reader index that ContentReader.ReadObject reads first.
		/// </summary>
		public Xnb Obj(int reader)
		{
			w.Write7BitEncodedInt(reader);
			return this;
		}

		/// <summary>
		/// A Texture2DReader body of one colour.
		/// </summary>
		public void Texture(int width, int height, params Color[] columns)
		{
			w.Write(0);
			w.Write(width);
			w.Write(height);
			w.Write(1);
			w.Write(width * height * 4);
			for (int i = 0; i < width * height; i++)
				w.Write(columns[i % width * columns.Length / width].PackedValue);
		}

		public string Save(string asset)
		{
			MemoryStream head = new MemoryStream();
			BinaryWriter h = new BinaryWriter(head);
			h.Write7BitEncodedInt(readers.Length);
			foreach (string reader in readers)
			{
				h.Write(reader);
				h.Write(0);
			}
			h.Write7BitEncodedInt(0);
			byte[] body = ((MemoryStream)w.BaseStream).ToArray();
			using (BinaryWriter file = new BinaryWriter(File.Create(TestGame.ContentFile(asset + ".xnb"))))
			{
				file.Write("XNBd"u8);
				file.Write((byte)5);
				file.Write((byte)0);
				file.Write((int)(10 + head.Length + body.Length));
				file.Write(head.ToArray());
				file.Write(body);
			}
			return asset;
		}
	}
}
