using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Belvefen.Toolchain.ImagePacker;
using Belvefen.Toolchain.PngLoader;


namespace FengShui
{
	public class MenuSystem
	{
		
		#region Variables
		
		/// <summary>
		/// These are static, so every MenuSystem shares one screen size, and Width and Height read
		/// and write the shared values.
		/// </summary>
		public static int SCREEN_W = 0; 
		public static int SCREEN_H = 0;
		
		public int Width { get { return SCREEN_W; } set { SCREEN_W = value; } }
		public int Height { get { return SCREEN_H; } set { SCREEN_H = value; } }
		
		/// <summary>
		/// The base path for assets belonging to the framework
		/// </summary>
		public String AssetPath { get; set; }
		
		/// <summary>
		/// Host game
		/// </summary>
		public Game Game { get; protected set; }
		
		/// <summary>
		/// Object in charge of loading assets
		/// </summary>
		public ContentManager Content { get; protected set; }
		
		/// <summary>
		/// Text dictionary
		/// </summary>
		public Dictionary<String, String> Text { get; protected set; }

/// <summary>
			/// Current active menu
			/// </summary>
			public Menu currentMenu;
			
			/// <summary>
			/// Menu queued for activation
			/// </summary>
			public Menu nextMenu;

			/// <summary>
			/// stores assets that were loaded by the MenuSystem
			/// </summary>
			public Dictionary<String, Object> assets;

			/// <summary>
			/// keeps track of menus that were activated prior to the current menu
			/// </summary>
			public List<Menu> previousMenus;
		
		#endregion
		
		#region Initialization
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="game"></param>
		/// <param name="content"></param>
		/// <param name="text"></param>
		public MenuSystem(Game game, ContentManager content, Dictionary<String, String> text, int width, int height)
		{
			// init runs first so previousMenus and assets exist before anything else. The
			// constructor sets the screen size last, overwriting the shared values.
			init ();
			Game = game;
			Text = text;
			Content = content;
			SCREEN_W = width;
			SCREEN_H = height;
		}
		
		/// <summary>
		/// initialize
		/// </summary>
		void init()
		{
			previousMenus = new List<Menu>();
			assets = new Dictionary<string, object>();
		}
		
		/// <summary>
		/// called immediately before loading the initial menu, so that
		/// the menu system may preload any resources that it wants to use first
		/// </summary>
		public virtual void preloadAssets()
		{
		}
		
		#endregion
		
		#region Methods Menu Loading
		
		/// <summary>
		/// Instantiate a menu. This could be a custom subclass of Menu.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public virtual Menu createMenu(String name)
		{
			// Each menu gets its own ContentManager rooted at "Content", separate from the Content
			// used for shared assets.
			return new Menu(this, new ContentManager(Game.Services, "Content"));
		}
		
		/// <summary>
		/// Loads a menu from the content pipeline.
		/// </summary>
		/// <param name="menu_name"></param>
		public Menu load(String menu_name)
		{
			// preload runs before any item is loaded, so assets it puts in localAssets take
			// precedence over the shared cache in loadMenuItem.
			Menu menu = createMenu(menu_name);
			menu.name = menu_name;
			menu.preload();//allow the menu to load some assets early
			
			MenuData data = Content.Load<MenuData>(AssetPath + menu_name);
			
			for(int i=0; i<data.items.Count; i++)
			{
				MenuItem menu_item = data.items[i];
				// Items come from createMenuItem and copy the loaded data, so a Menu subclass can
				// supply its own MenuItem type.
				MenuItem item = menu.createMenuItem(menu_item.name);
				item.copy(menu, menu_item);
				menu.items.Add(item);
				loadMenuItem(menu, item);
			}
			
			// prepareItems and hasLoaded run only after every item and child is loaded and
			// measured. Initial focus is notified last.
			menu.prepareItems();
			
			menu.hasLoaded();
			
			//notify initially focused item
			if(menu.selectedItem != null)
			{
				menu.selectedItem.gotFocus();
			}
			
			return menu;
		}
		
		/// <summary>
		/// Recursive. Assets are looked up in the menu's localAssets, then the shared assets, and
		/// only then loaded and cached under img_name. When names repeat, the first item keeps the
		/// key.
		/// </summary>
		void loadMenuItem(Menu menu, MenuItem item)
		{
			//make sure it is added to the keyed dictionary
			if(!menu.itemsKeyed.ContainsKey(item.name))
			{
				menu.itemsKeyed.Add(item.name, item);
			}
			
			//force to placement data if there is not img associated
			if(item.img_name == null || item.img_name.Length == 0)
			{
				// An item with no image name becomes placement-only, and none of the cases below
				// load content for it.
				item.type = MenuItemType.TYPE_PLACEMENT;
			}
			
			//load the content needed by this item
			switch(item.type)
			{
				case MenuItemType.TYPE_IMAGE:
					if(menu.localAssets.ContainsKey(item.img_name))
					{
						item.image = (Texture2D)menu.localAssets[item.img_name];
					}
					else if(assets.ContainsKey(item.img_name))
					{
						item.image = (Texture2D)assets[item.img_name];
					}
					else
					{
						// Newly loaded assets go into the shared dictionary, not localAssets, so
						// later menus reuse them.
						item.image = PngLoader.LoadTexture2D(AssetPath + item.img_name, Content, Game.GraphicsDevice);
						assets.Add(item.img_name, item.image);
					}
					
					break;
					
				case MenuItemType.TYPE_PACKED:
				case MenuItemType.TYPE_BUTTON:
					if(menu.localAssets.ContainsKey(item.img_name))
					{
						item.pack = (PackedImage)menu.localAssets[item.img_name];
					}
					else if(assets.ContainsKey(item.img_name))
					{
						item.pack = (PackedImage)assets[item.img_name];
					}
					else
					{
						// Only the first image of the loaded pack is used.
						item.pack = Content.Load<ImagePack>(AssetPath + item.img_name)[0];
						assets.Add(item.img_name, item.pack);
					}
					
					break;
					
				case MenuItemType.TYPE_TEXT:
				case MenuItemType.TYPE_MARQUEE_TEXT:
				case MenuItemType.TYPE_WRAPPED_TEXT:
					if(menu.localAssets.ContainsKey(item.img_name))
					{
						item.font = (SpriteFont)menu.localAssets[item.img_name];
					}
					else if(assets.ContainsKey(item.img_name))
					{
						item.font = (SpriteFont)assets[item.img_name];
					}
					else
					{
						item.font = Content.Load<SpriteFont>(AssetPath + item.img_name);
						assets.Add(item.img_name, item.font);
					}
					
					// An empty key gives blank text. An unknown key shows a visible "missing
					// [key]!!!" placeholder instead of failing.
					if(item.text_key.Length == 0)
					{
						item.text = "";
					}
					else if(Text.ContainsKey(item.text_key))
					{
						item.text = Text[item.text_key];
					}
					else
					{
						item.text = String.Format("missing [{0}]!!!", item.text_key);
					}
					break;
			}
			
			//load children data
			for(int i=0; i < item.children.Count; i++)
			{
				MenuItem child_item = item.children[i];
				loadMenuItem(menu, child_item);
				// Children are also keyed under their own parent; the first child with a given
				// name keeps the key.
				if(!item.childrenKeyed.ContainsKey(child_item.name))
				{
					item.childrenKeyed.Add(child_item.name, child_item);
				}
			}
			
			// Measuring happens after this item's children are loaded.
			item.measure();
		}
		
		/// <summary>
		/// Dispose of a menu's assets
		/// </summary>
		/// <param name="menu"></param>
		public void unload(Menu menu)
		{
			// Only the menu's own ContentManager and localAssets go; the shared assets stay.
			menu.Content.Unload();
			menu.localAssets.Clear();
			menu.WasUnloaded = true;
		}
		#endregion
		
		#region Methods Menu System
		
		/// <summary>
		/// Push a new menu to the stack and display
		/// </summary>
		/// <param name="menu_name">Name of a menu to load()</param>
		public void push(String menu_name)
		{
			// Unlike set, this switches at once: no transition is started and initialize is not
			// called on the new menu.
			Menu menu = load (menu_name);
			if (currentMenu != null)
			{
				previousMenus.Push (currentMenu);
				currentMenu = menu;
			}
			else
			{
				currentMenu = menu;
			}

		}

		/// <summary>
		/// Switch to a Menu, discarding the stack
		/// </summary>
		/// <param name="menu_name"></param>
		public void set(String menu_name)
		{
			set(load(menu_name));
		}
				
		/// <summary>
		/// Switch to another Menu
		/// </summary>
		/// <param name="menu"></param>
		public void set(Menu menu)
		{
			// The outgoing menu is pushed and the new one is queued. process() swaps them once the
			// out transition has finished.
			if(currentMenu != null)
			{
				previousMenus.Push (currentMenu);
				//we were called while a previous menu was still active.
				//first, wait for the current menu to unload
				nextMenu = menu;
				currentMenu.startTransitionOut();
			}
			else
			{
				//we were called out of the blue, just activate the new menu
				currentMenu = menu;
				// initialize runs before the in transition, the same order process() uses.
				menu.initialize ();
				currentMenu.startTransitionIn();
			}
		}
		
		/// <summary>
		/// Does nothing when the stack is empty. The current menu is not pushed, so it leaves the
		/// history.
		/// </summary>
		public void back()
		{
			if (previousMenus.Count > 0)
			{
				nextMenu = previousMenus.Pop();
				currentMenu.visible = true;
				currentMenu.startTransitionOut();
			}
		}
		
		/// <summary>
		/// Pops until a menu with this name is found. If none matches, the oldest menu on the stack
		/// becomes next, and every popped entry is discarded.
		/// </summary>
		public void back(String menu_name)
		{
			if (previousMenus.Count > 0)
			{
				nextMenu = previousMenus.Pop();
				while(previousMenus.Count > 0 && nextMenu.name.CompareTo(menu_name) != 0)
				{
					nextMenu = previousMenus.Pop ();
				}
				if(nextMenu != null)
				{
					currentMenu.visible = true;
					currentMenu.startTransitionOut ();
				}
			}
		}
		
		#endregion
		
		#region Methods Updating
		
		/// <summary>
		/// process movement of graphics, etc
		/// </summary>
		/// <param name="gameTime"></param>
		public virtual void process(GameTime gameTime)
		{
			// The swap happens only when a menu is queued and the current one has reached
			// STATE_IDLE. Order: hide, finished, unload, reload if needed, initialize, make
			// current, transition in, clear the queue.
			bool isIdle = true;
			if(currentMenu != null)
			{
				isIdle = processMenu(gameTime, currentMenu);
				
				if(nextMenu != null)
				{
					//once the current menu is done with it's out-transition, switch to the next menu
					if(isIdle)
					{
						currentMenu.visible = false;
						currentMenu.finished();
						unload(currentMenu);
						// A menu flagged WasUnloaded has its item assets loaded again and its
						// items prepared before reuse.
						if(nextMenu.WasUnloaded)
						{
							nextMenu.WasUnloaded = false;
							//re-preload menu assets
							nextMenu.preload();
							for(int i=0; i < nextMenu.items.Count; i++)
							{
								loadMenuItem(nextMenu, nextMenu.items[i]);
							}
							//re-prepare items
							foreach(MenuItem child in nextMenu.items)
							{
								child.prepare();
							}
						}
						//begin processing the next menu
						nextMenu.initialize();
						currentMenu = nextMenu;
						currentMenu.startTransitionIn();
						nextMenu = null;
					}
				}
			}
		}
		
		/// <summary>
		/// Concrete classes may override this to implement fancier transition effects.
		/// By default, menus are processed using just a fade-in or fade-out alpha channel manipulation
		/// </summary>
		/// <param name="gameTime"></param>
		/// <param name="menu"></param>
		public virtual bool processMenu(GameTime gameTime, Menu menu)
		{
			// Reports true once update() has set the state to STATE_IDLE. That happens after
			// either transition, once no item is busy.
			menu.update(gameTime);
			if(menu.state == Menu.STATE_IDLE)
			{
				return true;
			}
			else return false;
		}
		
		#endregion
		
		#region Input Handling
		
		/// <summary>
		/// Called by the parent Game class so that this MenuSystem can process touch events
		/// </summary>
		/// <param name="touch"></param>
		/// <returns></returns>
		public virtual bool handleTouch(TouchEvent touch)
		{
			// Requires a current menu.
			return currentMenu.handleTouch(touch);
		}
		
		/// <summary>
		/// Executes an action specified in a menu definition and configured in MenuSystem
		/// </summary>
		/// <param name="menu"></param>
		/// <param name="sourceItem"></param>
		/// <param name="action_txt"></param>
		public bool actionHandler(Menu menu, MenuItem sourceItem, String action_txt)
		{
			//an action may consist of multiple sub-actions separated by commas
			String[] actions = action_txt.Split(new char[] { ',' });
			
			// An empty action string splits into one empty sub-action. The result is true if any
			// sub-action was handled, by the menu first or otherwise by this system.
			bool handled = false;
			
			for(int i=0; i < actions.Length; i++)
			{
				String action = actions[i].Trim();
				//try overriden parent menu first
				if(menu.handleAction(sourceItem, action))
				{
					handled = true;
				}
				//try this MenuSystem
				else if(handleAction(menu, sourceItem, action))
				{
					handled = true;
				}
			}
			return handled;
		}
		
		public virtual bool handleAction(Menu menu, MenuItem sourceItem, String action)
		{
			//go back
			if(action.StartsWith("back"))
			{
				// "back" alone goes one step back. "back main" skips the five characters "back "
				// and goes back to "main".
				if(action.Length > 5)
				{
					String menu_name = action.Substring(5);
					back(menu_name);
				}
				else
				{
					back();
				}
				return true;
			}
			//set menu
			if(action.StartsWith("set "))
			{
				// "set main" gives "main"; the menu is freshly loaded each time.
				String menu_name = action.Substring(4);
				set(load(menu_name));
				return true;
			}
			//toggle visibility of item
			if(action.StartsWith("toggle "))
			{
				// Skips the seven characters of "toggle ".
				String item_name = action.Substring(7);
				MenuItem toggleItem = menu.itemsKeyed.GetValueOrDefault(item_name);
				if(toggleItem != null)
				{
					if(toggleItem.isHidden)
					{
						toggleItem.show(0);
					}
					else
					{
						toggleItem.hide(0);
					}
				}
				return true;
			}
			//select parent item
			if(action.StartsWith("select "))
			{
				// Skips the seven characters of "select ".
				String item_name = action.Substring(7);
				MenuItem selectItem = menu.itemsKeyed.GetValueOrDefault(item_name);
				if(selectItem != null)
				{
					// prevFocus is recorded so that Menu.hide can hand focus back to this item
					// later.
					selectItem.prevFocus = menu.selectedItem;
					menu.selectedItem.lostFocus();//item which had focus, but no longer does
					selectItem.gotFocus();
					menu.selectedItem = selectItem;
					if(!selectItem.visible)
					{
						menu.show(selectItem);
					}
				}
				return true;
			}
			//menu item select
			else if(action.CompareTo("activate") == 0)
			{
				// Re-enters actionHandler with the focused item's nav_select, so it may contain
				// several comma-separated actions.
				return actionHandler(menu, menu.selectedItem, menu.selectedItem.nav_select);
			}
			return false;
		}
		#endregion
		
		#region Display
		/// <summary>
		/// called prior to drawing the menu
		/// </summary>
		/// <param name="spriteBatch"></param>
		public virtual void BeginDraw(SpriteBatch spriteBatch)
		{
			spriteBatch.Begin ();
		}
		
		/// <summary>
		/// Draw the current state of the UI
		/// </summary>
		public virtual void render(SpriteBatch spriteBatch)
		{
			//draw underling menus that aren't currently active, but are visible
			for(int i=0; i < previousMenus.Count; i++)
			{
				// Stacked menus are drawn first, oldest first, so the current menu ends up on top.
				// 256 means full opacity on the 0–256 alpha scale.
				Menu prev = previousMenus[i];
				if(prev.visible)
				{
					prev.render (spriteBatch, 0, 0, 256);
				}
			}
			if(currentMenu != null)
			{
				currentMenu.render (spriteBatch, 0, 0, 256);
			}
			
		}
		
		/// <summary>
		/// called after drawing the menu
		/// </summary>
		/// <param name="spriteBatch"></param>
		public virtual void EndDraw(SpriteBatch spriteBatch)
		{
			spriteBatch.End();
		}
		#endregion
	}
}
