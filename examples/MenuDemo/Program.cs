using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using FengShui;

namespace MenuDemo
{
	/// <summary>
	/// The game's part of the menu system: it makes the MenuSystem, hands it the mouse as touch
	/// events, processes it each update and draws it each frame. Content/main.xnb and
	/// Content/options.xnb are the two menus.
	/// </summary>
	public class MenuDemoGame : Game
	{
		GraphicsDeviceManager graphics;
		SpriteBatch spriteBatch;
		MenuSystem menus;
		bool wasDown;
		int lastX, lastY;

		public MenuDemoGame()
		{
			graphics = new GraphicsDeviceManager(this);
			Content.RootDirectory = "Content";
			IsMouseVisible = true;
		}

		protected override void LoadContent()
		{
			spriteBatch = new SpriteBatch(GraphicsDevice);
			PresentationParameters pp = GraphicsDevice.PresentationParameters;
			menus = new MenuSystem(this, Content, new Dictionary<String, String>(), pp.BackBufferWidth, pp.BackBufferHeight);
			menus.set("main");
		}

		protected override void Update(GameTime gameTime)
		{
			if (Keyboard.GetState().IsKeyDown(Keys.Escape))
			{
				Exit();
			}

			// The left mouse button as touches: press, drag while held and moving, release.
			MouseState mouse = Mouse.GetState();
			long time = (long)gameTime.TotalGameTime.TotalMilliseconds;
			bool down = mouse.LeftButton == ButtonState.Pressed;
			if (down && !wasDown)
			{
				menus.handleTouch(new TouchEvent(mouse.X, mouse.Y, TouchEvent.PRESS, time));
			}
			else if (down && (mouse.X != lastX || mouse.Y != lastY))
			{
				menus.handleTouch(new TouchEvent(mouse.X, mouse.Y, TouchEvent.DRAG, time));
			}
			else if (!down && wasDown)
			{
				menus.handleTouch(new TouchEvent(mouse.X, mouse.Y, TouchEvent.RELEASE, time));
			}
			wasDown = down;
			lastX = mouse.X;
			lastY = mouse.Y;

			menus.process(gameTime);
			base.Update(gameTime);
		}

		protected override void Draw(GameTime gameTime)
		{
			GraphicsDevice.Clear(Color.CornflowerBlue);
			menus.BeginDraw(spriteBatch);
			menus.render(spriteBatch);
			menus.EndDraw(spriteBatch);
			base.Draw(gameTime);
		}

		static void Main()
		{
			using (MenuDemoGame game = new MenuDemoGame())
			{
				game.Run();
			}
		}
	}
}
