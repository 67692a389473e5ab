using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Belvefen.Toolchain.ImagePacker;

namespace FengShui
{
	/// <summary>
	/// items[0] is drawn last, so it appears on top, and it is also tested first for touches. Draw
	/// order and hit order therefore agree.
	/// </summary>
	public class Menu
	{
		#region State Constants
		/// <summary>
		/// Constant indicating State is in transition
		/// </summary>
		public const int STATE_TRANSITION_IN = 0;
		public const int STATE_IDLE = 1;
		public const int STATE_TRANSITION_OUT = 2;
		
		/// <summary>
		/// The amount is accumulated drag in pixels. The velocity is in fixed point, 256 times
		/// pixels per unit of touch time.
		/// </summary>
		public const int SCROLL_AMT_THRESHOLD = 20;
		public const int SCROLL_VELOCITY_THRESHOLD = 100;
		#endregion

		#region Common Access
		
		/// <summary>
		/// Identifier
		/// </summary>
		public String name;
		
		/// <summary>
		/// Main Title
		/// </summary>
		public String title;
		
		/// <summary>
		/// Main Text
		/// </summary>
		public String text;
		
		/// <summary>
		/// The currently focused item, if any
		/// </summary>
		public MenuItem selectedItem;

		/// <summary>
		/// Parent controller
		/// </summary>
		public MenuSystem parent;
		
		/// <summary>
		/// Indicates the assets of this menu were unloaded and must be reloaded before display
		/// </summary>
		public bool WasUnloaded { get; set; }
		#endregion

		#region Private Vars

		/// <summary>
		/// Touch latest known position
		/// </summary>
		public int prevTouchX, prevTouchY;
		
		/// <summary>
		/// Used while detecting a scroll gesture
		/// </summary>
		public int touchDragX, touchDragY;

		/// <summary>
		/// Current dynamic state of menu
		/// </summary>
		public int state;

		/// <summary>
		/// Indicates a specific style of menu to display, if set
		/// </summary>
		public int style;

		/// <summary>
		/// Velocity (scroll_distance/touchDuration) in x/y axis
		/// </summary>
		public long touchVelocityX, touchVelocityY;
		
		/// <summary>
		/// Time touch started
		/// </summary>
		public long touchStartTime;
		
		/// <summary>
		/// Time touch has been pressed
		/// </summary>
		public long touchDuration;
		
		/// <summary>
		/// True when no items are in motion
		/// </summary>
		public bool isIdle = false;

		/// <summary>
		/// indicates the screen is currently being held down
		/// </summary>
		public bool isTouched;
		
		/// <summary>
		/// Object in charge of loading assets for this menu
		/// </summary>
		public ContentManager Content { get; protected set; }
		
		#endregion

		#region Public Vars

		/// <summary>
		/// All items, in Z order
		/// </summary>
		public List<MenuItem> items;

		/// <summary>
		/// Items keyed by unique identifier String
		/// </summary>
		public Dictionary<String, MenuItem> itemsKeyed;
		
		/// <summary>
		/// Used to set loaded images, fonts that are specific to this menu
		/// </summary>
		public Dictionary<String, Object> localAssets;
		
		/// <summary>
		/// Indicates if this menu should be rendered
		/// </summary>
		public bool visible;
		#endregion

		#region Initialization

		/// <summary>
		/// Nullary constructor
		/// </summary>
		public Menu ()
		{
			// Leaves parent and Content null.
			init ();
		}
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="parent"></param>
		/// <param name="content"></param>
		public Menu(MenuSystem parent, ContentManager content)
		{
			this.parent = parent;
			Content = content;
			init ();
		}
		
		/// <summary>
		/// initialize
		/// </summary>
		void init()
		{
			visible = false;
			items = new List<MenuItem>();
			itemsKeyed = new Dictionary<string, MenuItem>();
			localAssets = new Dictionary<String, object>();
		}
		
		/// <summary>
		/// Called by the MenuSystem before parsing and instantiating the MenuItems for this menu
		/// </summary>
		public virtual void preload()
		{
		}
		
		/// <summary>
		/// Called by the MenuSystem after parsing and instantiating the MenuItems for this menu
		/// </summary>
		public virtual void hasLoaded()
		{
		}
		
		public virtual void initialize()
		{
		}
		
		/// <summary>
		/// Called after the out transition finishes
		/// </summary>
		public virtual void finished()
		{
		}
		
		#endregion
		
		#region Menu Item Access
		
		/// <summary>
		/// Use this to create menu items, instead of instantiating the MenuItem class directly
		/// This method allows subclasses of Menu and MenuItem to be used instead.
		/// </summary>
		/// <param name="name"></param>
		public virtual MenuItem createMenuItem(String name)
		{
			return new MenuItem(name);
		}
		#endregion
		
		#region Update
		
		/// <summary>
		/// Process incremental changes to positional, rotation, color values
		/// </summary>
		/// <param name="gameTime"></param>
		public virtual void update(GameTime gameTime)
		{
			//check to see if all child items are finished updating and set menu to
			//finish in-transition once they are all idle
			isIdle = true;
			// Every item is updated each frame. The menu becomes STATE_IDLE as soon as none is
			// busy, whether it was transitioning in or out, and stays idle until the next
			// transition starts.
			for(int i=0; i < items.Count; i++)
			{
				items[i].update(gameTime);
				if(items[i].isBusy ())
				{
					isIdle = false;
				}
			}
			
			if(isIdle)
			{
				state = Menu.STATE_IDLE;
			}
		}
		
		#endregion
		
		#region Scene Management
		
		public virtual bool handleTouch(TouchEvent touch)
		{
			// All touches are ignored during transitions, including a release, so isTouched can
			// stay set.
			if(state != Menu.STATE_IDLE)
			{
				//don't do anything while not in idle state
				return false;
			}
			// Move distances are summed as absolute values per axis, so dragging back and forth
			// still counts toward the scroll threshold.
			if(touch.type == TouchEvent.PRESS)
			{
				isTouched = true;
				prevTouchX = touch.x;
				prevTouchY = touch.y;
				touchStartTime = touch.time;
				touchDuration = 0;
				touchDragX = 0;
				touchDragY = 0;
			}
			else if(touch.type == TouchEvent.DRAG)
			{
				//accumulated drag distance
				touchDragX += System.Math.Abs (touch.x - prevTouchX);
				touchDragY += System.Math.Abs (touch.y - prevTouchY);
				touchDuration = touch.time - touchStartTime;
				
				prevTouchX = touch.x;
				prevTouchY = touch.y;
			}
			else if(touch.type == TouchEvent.RELEASE)
			{
				isTouched = false;
				// Math.Max guards against division by zero on an instant tap. For example, a 30 px
				// drag over 100 time units gives (30 << 8) / 100 = 76, below the velocity
				// threshold of 100.
				touchVelocityX = (touchDragX << 8) / System.Math.Max(touchDuration, 1);
				touchVelocityY = (touchDragY << 8) / System.Math.Max(touchDuration, 1);
				touchDuration = 0;
			}
			
			
			//support nested scrollable menu items (scroll vertical and horizontal at the same time)
			//we should provide enough user feedback to indicate which item is scrolling
			MenuItem prevFocus = selectedItem;
			// Focus is recomputed from scratch on every touch event. The first item in list order
			// that claims the touch wins.
			selectedItem = null;
			bool handled = false;
			for(int i=0; i < items.Count; i++)
			{
				MenuItem checkItem = items[i];
				// Disabled, hidden and fully transparent items never receive touches.
				if(checkItem.enabled && checkItem.visible && checkItem.alpha > 0)
				{
					MenuItem focusedItem = checkItem.handleTouch(touch, 0, 0);
					if(focusedItem != null)
					{
						selectedItem = focusedItem;
						break;
					}
				}
			}
			//if the focus has changed, send notifications
			if((selectedItem == null && prevFocus != null) 
				|| (prevFocus == null && selectedItem != null) 
				|| (selectedItem != null && prevFocus != null && (selectedItem != prevFocus || !selectedItem.hasFocus)))
			{
				// An item that keeps the focus is not notified again; one that lost it on a
				// release gets it back on the next press.
				if(prevFocus != null)
				{
					prevFocus.lostFocus();
				}
				if(selectedItem != null)
				{
					selectedItem.gotFocus();
				}
			}
			
			// On release over an idle item, focus is dropped first, then activation is considered.
			if(touch.type == TouchEvent.RELEASE && selectedItem != null && selectedItem.state == MenuItemState.STATE_IDLE)
			{
				selectedItem.lostFocus();
				//only select the item if:
				//	- it's not currently in-motion
				// - it is visible (alpha is not 0)
				// - we are not in a transition effect
				// - we are moving very little (< scroll threshold), or track is not scrolling
				if(!selectedItem.isMoving && selectedItem.alpha > 0 && state == Menu.STATE_IDLE)
				{					
					// An item outside any scrolling parent activates on every release. Inside one,
					// drag must stay under 20 px and velocity under 100 on both axes, so a scroll
					// is not taken as a tap.
					if(!selectedItem.hasScrollingParent ()
						|| (touchDragX < SCROLL_AMT_THRESHOLD && touchDragY < SCROLL_AMT_THRESHOLD
								&& touchVelocityX < SCROLL_VELOCITY_THRESHOLD && touchVelocityY < SCROLL_VELOCITY_THRESHOLD))
					{
						itemWasActivated(selectedItem);
						// itemWasActivated runs before the item's nav_select action is dispatched.
						handled = parent.actionHandler(this, selectedItem, selectedItem.nav_select);
					}
				}
			}
			// A focusable item under the touch counts as handled even when no action ran.
			if(selectedItem != null && selectedItem.allowFocus)
			{
				handled = true;
			}
			return handled;
		}
		
		/// <summary>
		/// Called right before processing the item's nav_select action
		/// </summary>
		/// <param name="item"></param>
		public virtual void itemWasActivated(MenuItem item)
		{
		}
		
		/// <summary>
		/// Handles actions particular to this menu, or redirect to parent MenuSystem to
		/// handle action
		/// </summary>
		/// <param name="item"></param>
		/// <param name="action"></param>
		public virtual bool handleAction(MenuItem item, String action)
		{
			//show something
			if(action.StartsWith("show "))
			{
				// "show x" gives "x". Unknown names are ignored by show(String), hide(String) and
				// hideChildren.
				String item_name = action.Substring(5);
				show(item_name);
				return true;
			}
			//hide something
			if(action.StartsWith("hide "))
			{
				String item_name = action.Substring(5);
				hide(item_name);
				return true;
			}
			//hide all children of a named parent menu item
			if(action.StartsWith("hideall "))
			{
				// Skips the eight characters of "hideall ".
				String item_name = action.Substring(8);
				hideChildren(item_name);
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Set flags to begin animation In
		/// </summary>
		/// <param name="itemName"></param>
		public void show(String itemName)
		{
			if(itemsKeyed.ContainsKey(itemName))
			{
				show(itemsKeyed[itemName]);
			}
		}
		
		/// <summary>
		/// Set flags to begin animation in
		/// </summary>
		/// <param name="item"></param>
		public void show(MenuItem item)
		{
			item.show(0);
		}
		
		/// <summary>
		/// Set flags to begin animation Out
		/// </summary>
		/// <param name="itemName"></param>
		public void hide(String itemName)
		{
			if(itemsKeyed.ContainsKey(itemName))
			{
				hide(itemsKeyed[itemName]);
			}
		}
		
		/// <summary>
		/// Set flags to begin animation out
		/// </summary>
		/// <param name="item"></param>
		public void hide(MenuItem item)
		{
			// Focus is returned to the item recorded in prevFocus, so this expects prevFocus to be
			// set whenever the item has focus.
			if(item.hasFocus)
			{
				item.prevFocus.gotFocus ();
				selectedItem = item.prevFocus;
			}
			item.hide(0);
		}
		
		/// <summary>
		/// activate, as if item::nav_select were selected
		/// </summary>
		/// <param name="item"></param>
		public void activate(MenuItem item)
		{
			// Only this menu's actions are tried; actions handled by MenuSystem are not reached
			// from here.
			handleAction(item, item.nav_select);
		}
		
		/// <summary>
		/// Collapse all children of a specific item
		/// </summary>
		/// <param name="name"></param>
		public void hideChildren(String name)
		{
			if(itemsKeyed.ContainsKey(name))
			{
				itemsKeyed[name].hideChildren(0);
			}
		}
		
		
		/// <summary>
		/// Transition in
		/// </summary>
		public void startTransitionIn()
		{
			// Only visible items are animated. Hidden items keep their current state.
			state = Menu.STATE_TRANSITION_IN;
			for(int i=0; i < items.Count; i++)
			{
				if(items[i].visible)
				{
					items[i].startTransitionIn(0);
				}
			}
		}
		
		/// <summary>
		/// Transition out
		/// </summary>
		public void startTransitionOut()
		{
			state = Menu.STATE_TRANSITION_OUT;
			for(int i=0; i < items.Count; i++)
			{
				if(items[i].visible)
				{
					items[i].startTransitionOut(0);
				}
			}
		}
		#endregion
		
		#region Preparation
		
		/// <summary>
		/// called by the MenuSystem after data has been physically instantiated
		/// and before display
		/// </summary>
		public virtual void prepareItems()
		{
			// Only top-level items are prepared here.
			foreach(MenuItem child in items)
			{
				child.prepare ();
			}
		}
		#endregion
		
		#region Drawing
		
		/// <summary>
		/// Draw all visible Menu items.
		/// This method updates values that may have changed in update() based on
		/// animation sub-frame frame rate values
		/// </summary>
		/// <param name="spriteBatch"></param>
		/// <param name="offset_x"></param>
		/// <param name="offset_y"></param>
		/// <param name="alpha"></param>
		public virtual void render(SpriteBatch spriteBatch, float offset_x, float offset_y, int alpha)
		{
			// Drawn in reverse so items[0] ends up on top, matching the touch hit order.
			for(int i = items.Count - 1; i >= 0; i--)
			{
				MenuItem item = items[i];
				if(item.visible)
				{
					renderContent (spriteBatch, item, offset_x, offset_y, alpha);
				}
			}
		}
		
		public virtual void renderContent(SpriteBatch spriteBatch, MenuItem item, float offset_x, float offset_y, int alpha)
		{
			float x = item.dx + offset_x;
			float y = item.dy + offset_y;
			// Alpha is on a 0–256 scale and is clamped at zero. Parent 256 with item 128 gives
			// 128. That value is passed to the children, so nested alphas multiply: 128 and 128
			// give 64.
			int a = (alpha * System.Math.Max(item.alpha, 0)) / 256;

			// The item's own angle is used for drawing. A parent's rotation moves the child's
			// position but does not turn it.
			float globalRotation = item.rotation + item.rotation_dx;
			
			//push us around the circle, if we have a parent we are in orbit around
			if(item.parent != null && item.parent.rotation + item.parent.rotation_dx != 0)
			{
				float half_W = item.parent.getWidth() / 2;
				float half_H = item.parent.getHeight() / 2;
				
				double rot_amt = item.parent.rotation + item.parent.rotation_dx;
				// Degrees to radians. The child is orbited around the parent's centre. For
				// example, in a 100×100 parent a child at (100, 50) turned 90 degrees lands at
				// (50, 100).
				double theta = (rot_amt * 2.0 * Math.PI) / 360.0;
				double ox = item.x - half_W;
				double oy = item.y - half_H;
				
				double currentAngle = Math.Atan2(oy, ox);
				double radius = Math.Sqrt(ox * ox + oy * oy);
				
				x += (float)(half_W + radius * Math.Cos(currentAngle + theta));
				y += (float)(half_H + radius * Math.Sin(currentAngle + theta));
			}
			else
			{
				x += item.x;
				y += item.y;
			}

			// HCENTER takes precedence over RIGHT, and VCENTER over BOTTOM.
			if((item.alignment & Alignment.HCENTER) != 0)
			{
				x -= item.getWidth() / 2;
			}
			else if((item.alignment & Alignment.RIGHT) != 0)
			{
				x -= item.getWidth();
			}
			if((item.alignment & Alignment.VCENTER) != 0)
			{
				y -= item.getHeight() / 2;
			}
			else if((item.alignment & Alignment.BOTTOM) != 0)
			{
				y -= item.getHeight();
			}
			float fa = a / 256.0f;
			drawMenuItem (spriteBatch, item, x, y, fa, 1.0f, globalRotation);
			// The starting viewport is kept so each child begins unclipped and it can be restored
			// afterwards.
			GraphicsDevice device = spriteBatch.GraphicsDevice;
			Viewport rootView = device.Viewport;
				
			//draw children
			if(item.children.Count > 0)
			{
				for(int i = item.children.Count - 1; i >= 0; i--)
				{
					// SpriteBatch draws queued sprites at End using the viewport current at that
					// time, so the batch is flushed before the viewport changes.
					if(device.Viewport.Bounds != rootView.Bounds)
					{
						spriteBatch.End ();
						spriteBatch.Begin();
					}
					device.Viewport = rootView;
					MenuItem child = item.children[i];
					if(child.visible)
					{
						// Scroll offsets have 8 fractional bits; 1280 is 5 px.
						int scroll_x = (int)(item.scroll_x >> 8);
						int scroll_y = (int)(item.scroll_y >> 8);
						
						float xx = x;
						float yy = y;
						
						//if we are masking our children, set appropriately
						if(item.mask)
						{
							//limit rendering to rectangle of parent
							Rectangle parentRect = new Rectangle(item.getX()+item.dx, item.getY()+item.dy, item.getWidth(), item.getHeight());
							// Clipping is the parent's rectangle intersected with the viewport. An
							// empty intersection skips the child, and inside the new viewport
							// coordinates restart at 0.
							Rectangle oldBounds = rootView.Bounds;
							Rectangle newBounds = Rectangle.Intersect(oldBounds, parentRect);
							//skip if this would cut off the child
							if(newBounds.Width == 0 || newBounds.Height == 0)
							{
								continue;
							}
							spriteBatch.End ();
							spriteBatch.Begin();
							device.Viewport = new Viewport(newBounds);
							xx = 0;
							yy = 0;
						}
						// The child receives this item's already scaled alpha.
						renderContent(spriteBatch, child, xx + scroll_x, yy + scroll_y, a);
					}
				}
				// The full viewport is restored so siblings and the scrollbar draw unclipped.
				if(device.Viewport.Bounds != rootView.Bounds)
				{
					spriteBatch.End ();
					spriteBatch.Begin ();
				}
				device.Viewport = rootView;
			}
			
			//scroll parent indicator
			if(item.scrolling)
			{
				// A scrollbar is drawn only when the content is larger than the item on some axis.
				// The default renderScrollbar draws nothing.
				if(item.contentSizeWidth > item.getWidth() ||
						item.contentSizeHeight > item.getHeight ())
				{
					renderScrollbar(spriteBatch, item, x, y, a);
				}
			}
		}
		
		public virtual void drawMenuItem(SpriteBatch spriteBatch, MenuItem item, float x, float y, float alpha, float scale, float rotation)
		{
			switch(item.type)
			{
				case MenuItemType.TYPE_IMAGE:
					// The origin is the image centre, so the destination is shifted by half the
					// size to keep the top-left at (x, y) while rotating around the centre.
					int half_W = item.image.Width / 2;
					int half_H = item.image.Height / 2;
					spriteBatch.Draw (item.image, 
									new Rectangle((int)x + half_W, (int)y + half_H, item.getWidth(), item.getHeight()),
									item.image.Bounds,
									item.color * alpha,
									MathHelper.ToRadians(rotation),
									new Vector2(half_W, half_H),
									SpriteEffects.None,
									0f);
					
					break;
				case MenuItemType.TYPE_PACKED:
				case MenuItemType.TYPE_BUTTON:
					// Same centring as for images, using the frame size.
					int half_W_2 = item.pack.FrameWidth / 2;
					int half_H_2 = item.pack.FrameHeight / 2;
					item.pack.Draw(spriteBatch, new Vector2(x + half_W_2, y + half_H_2), item.frame, item.animation,
				               	item.color * alpha,
								MathHelper.ToRadians(rotation),
							    new Vector2(half_W_2, half_H_2),
							    scale,
							    SpriteEffects.None);
					break;
					
				case MenuItemType.TYPE_TEXT:
				case MenuItemType.TYPE_MARQUEE_TEXT:
				case MenuItemType.TYPE_WRAPPED_TEXT:
					// Text ignores rotation and scale.
					spriteBatch.DrawString(item.font, item.text, new Vector2(x, y), item.color * alpha);
					break;
			}
		}
		
		public virtual void renderScrollbar(SpriteBatch spriteBatch, MenuItem item, float offset_x, float offset_y, int alpha)
		{
		}
		#endregion
	}
}
