using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Belvefen.Toolchain.ImagePacker;

namespace FengShui

{
	/*
		NOTES:
		states - idle, transitioning (in trans), idle, transitioning (out trans)
	 
	*/
	[Flags]
	public enum Alignment : int
	{
		/// <summary>
		/// The values are distinct bits and can be combined, e.g. HCENTER | VCENTER == 3.
		/// </summary>
		HCENTER	 = (1 << 0),
		VCENTER  = (1 << 1),
		LEFT	 = (1 << 2),
		RIGHT	 = (1 << 3),
		TOP		 = (1 << 4),
		BOTTOM	 = (1 << 5),
		BASELINE = (1 << 6),
	}

	public enum AnimationStyle : int
	{
		ANIM_NORMAL,
		ANIM_REVERSE,
	}

	public enum TransitionEffect : int
	{
		SLIDE,
		EASE,
		EASE_BEGIN,
		EASE_END,
		BOUNCE_BEGIN,
		BOUNCE_END,
		FADE
	}

	public enum TransitionStyle : int
	{
		/// <summary>
		/// Values run from 0 to 14 implicitly, so inserting a member renumbers every member after
		/// it.
		/// </summary>
		TRANSITION_NONE,
		TRANSITION_SLIDE_UP,
		TRANSITION_EASE_UP,
		TRANSITION_BOUNCE_UP,
		TRANSITION_SLIDE_DOWN,
		TRANSITION_EASE_DOWN,
		TRANSITION_BOUNCE_DOWN,
		TRANSITION_SLIDE_LEFT,
		TRANSITION_EASE_LEFT,
		TRANSITION_BOUNCE_LEFT,
		TRANSITION_SLIDE_RIGHT,
		TRANSITION_EASE_RIGHT,
		TRANSITION_BOUNCE_RIGHT,
		TRANSITION_FADE,
		TRANSITION_CUSTOM
	}

	public enum MenuItemType : int
	{
		/// <summary>
		/// Because this is -1, the implicit values after it start at 0: TYPE_IMAGE is 0 and
		/// TYPE_BUTTON is 5.
		/// </summary>
		TYPE_PLACEMENT = -1,
		TYPE_IMAGE,
		TYPE_PACKED,
		TYPE_TEXT,
		TYPE_MARQUEE_TEXT,
		TYPE_WRAPPED_TEXT,
		TYPE_BUTTON
	}

	public enum MenuItemState : int
	{
		STATE_TRANSITION_IN,
		STATE_IDLE,
		STATE_TRANSITION_OUT,
		STATE_TRANSITIONING
	}

	/// <summary>
	/// One element of a menu: an image, a packed image, a button, text or a bare placement, with
	/// its children, transitions, animation and touch handling.
	/// </summary>
	public class MenuItem
	{
		#region Identification
		
		/// <summary>
		/// Identifier
		/// </summary>
		public String name;
		
		/// <summary>
		/// Key into the MenuSystem's text dictionary
		/// </summary>
		public String text_key;
		
		/// <summary>
		/// Name of the image, pack or font asset
		/// </summary>
		public String img_name;
		
		/// <summary>
		/// Kind of content this item shows
		/// </summary>
		public MenuItemType type;
		
		/// <summary>
		/// The item this one is a child of, if any
		/// </summary>
		public MenuItem parent;
		
		/// <summary>
		/// Child items, in Z order
		/// </summary>
		public List<MenuItem> children;
		
		/// <summary>
		/// Child items keyed by name; the first child with a name keeps the key
		/// </summary>
		public Dictionary<String, MenuItem> childrenKeyed;
		#endregion
		
		#region Flags
		
		/// <summary>
		/// Visibility the item is loaded and prepared with
		/// </summary>
		public bool initialVisibility;
		
		/// <summary>
		/// Indicates if this item is drawn
		/// </summary>
		public bool visible;
		
		/// <summary>
		/// Set by hide, cleared by show
		/// </summary>
		public bool isHidden;
		
		/// <summary>
		/// Disabled items receive no touches
		/// </summary>
		public bool enabled;
		
		/// <summary>
		/// Clip the children to this item's rectangle
		/// </summary>
		public bool mask;
		
		/// <summary>
		/// The item may take the focus
		/// </summary>
		public bool allowFocus;
		
		/// <summary>
		/// The children scroll when the item is dragged
		/// </summary>
		public bool scrolling;
		
		/// <summary>
		/// Step through the pack's frames
		/// </summary>
		public bool isAnimating;
		
		public bool isPriceless;
		#endregion
		
		#region Navigation
		
		/// <summary>
		/// Actions run by navigation; nav_select runs when the item is activated
		/// </summary>
		public String nav_up, nav_right, nav_down, nav_left, nav_select;
		
		public String softkey1, softkey2;
		#endregion
		
		#region Animation
		
		/// <summary>
		/// Transitions, with delays and durations in milliseconds
		/// </summary>
		public TransitionStyle trans_in, trans_out;
		public long trans_in_delay, trans_in_duration;
		public long trans_out_delay, trans_out_duration;
		
		/// <summary>
		/// Pixels a bounce transition passes its end by, or pulls back before it leaves
		/// </summary>
		public int bounce_amt;
		
		/// <summary>
		/// Milliseconds before the first frame step, and between steps
		/// </summary>
		public int anim_delay, anim_speed;
		
		/// <summary>
		/// Degrees a second
		/// </summary>
		public int rotation_speed;
		#endregion
		
		#region Positioning
		
		/// <summary>
		/// Loaded layout, kept for prepare
		/// </summary>
		public int placement_x, placement_y, placement_width, placement_height;
		
		/// <summary>
		/// Live position, relative to the parent
		/// </summary>
		public int x, y;
		
		public int anchor;
		
		/// <summary>
		/// Degrees; initial_rotation is the loaded value
		/// </summary>
		public int rotation, initial_rotation;
		
		public Alignment alignment;
		#endregion
		
		#region Visuals
		
		public Color color;
		
		/// <summary>
		/// Content set by the MenuSystem, depending on type
		/// </summary>
		public Texture2D image;
		public PackedImage pack;
		public SpriteFont font;
		public String text;
		#endregion
		
		#region Live State
		
		public MenuItemState state;
		
		/// <summary>
		/// 0 to 256
		/// </summary>
		public int alpha;
		
		/// <summary>
		/// Offsets of the transition, added to the position
		/// </summary>
		public int dx, dy;
		
		/// <summary>
		/// Degrees turned so far by rotation_speed
		/// </summary>
		public int rotation_dx;
		
		/// <summary>
		/// Column and row drawn from the pack
		/// </summary>
		public int frame, animation;
		
		/// <summary>
		/// Furthest right and bottom edges of the children
		/// </summary>
		public int contentSizeWidth, contentSizeHeight;
		
		/// <summary>
		/// Scroll offsets of the children, with 8 fractional bits
		/// </summary>
		public long scroll_x, scroll_y;
		
		public bool hasFocus;
		
		/// <summary>
		/// True while dx or dy changes
		/// </summary>
		public bool isMoving;
		
		/// <summary>
		/// Item that had the focus before this one was selected
		/// </summary>
		public MenuItem prevFocus;
		
		int width, height;
		TransitionStyle transition;
		TimeSpan transitionTime, animTime, rotationTime;
		long transitionDelay, transitionDuration;
		bool hideAtEnd, isTouched;
		int touchX, touchY;
		#endregion
		
		#region Initialization
		
		/// <summary>
		/// Nullary constructor
		/// </summary>
		public MenuItem()
		{
			children = new List<MenuItem>();
			childrenKeyed = new Dictionary<String, MenuItem>();
		}
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="name"></param>
		public MenuItem(String name) : this()
		{
			this.name = name;
		}
		
		/// <summary>
		/// Take the layout of source; its children are copied into new items made by the menu
		/// </summary>
		public virtual void copy(Menu menu, MenuItem source)
		{
			name = source.name;
			text_key = source.text_key;
			img_name = source.img_name;
			type = source.type;
			initialVisibility = source.initialVisibility;
			visible = source.visible;
			isHidden = source.isHidden;
			enabled = source.enabled;
			mask = source.mask;
			allowFocus = source.allowFocus;
			scrolling = source.scrolling;
			isAnimating = source.isAnimating;
			isPriceless = source.isPriceless;
			nav_up = source.nav_up;
			nav_right = source.nav_right;
			nav_down = source.nav_down;
			nav_left = source.nav_left;
			nav_select = source.nav_select;
			softkey1 = source.softkey1;
			softkey2 = source.softkey2;
			trans_in = source.trans_in;
			trans_in_delay = source.trans_in_delay;
			trans_in_duration = source.trans_in_duration;
			trans_out = source.trans_out;
			trans_out_delay = source.trans_out_delay;
			trans_out_duration = source.trans_out_duration;
			bounce_amt = source.bounce_amt;
			anim_delay = source.anim_delay;
			anim_speed = source.anim_speed;
			rotation_speed = source.rotation_speed;
			placement_x = source.placement_x;
			placement_y = source.placement_y;
			placement_width = source.placement_width;
			placement_height = source.placement_height;
			x = source.x;
			y = source.y;
			anchor = source.anchor;
			rotation = source.rotation;
			initial_rotation = source.initial_rotation;
			alignment = source.alignment;
			color = source.color;
			
			foreach(MenuItem sourceChild in source.children)
			{
				MenuItem child = menu.createMenuItem(sourceChild.name);
				child.copy(menu, sourceChild);
				child.parent = this;
				children.Add(child);
				if(!childrenKeyed.ContainsKey(child.name))
				{
					childrenKeyed.Add(child.name, child);
				}
			}
		}
		
		/// <summary>
		/// Size the item from its placement or content; children must be measured first
		/// </summary>
		public virtual void measure()
		{
			width = placement_width;
			height = placement_height;
			int naturalWidth = 0, naturalHeight = 0;
			switch(type)
			{
				case MenuItemType.TYPE_IMAGE:
					naturalWidth = image.Width;
					naturalHeight = image.Height;
					break;
				case MenuItemType.TYPE_PACKED:
				case MenuItemType.TYPE_BUTTON:
					naturalWidth = pack.FrameWidth;
					naturalHeight = pack.FrameHeight;
					break;
				case MenuItemType.TYPE_TEXT:
				case MenuItemType.TYPE_MARQUEE_TEXT:
				case MenuItemType.TYPE_WRAPPED_TEXT:
					Vector2 size = font.MeasureString(text);
					naturalWidth = (int)Math.Ceiling(size.X);
					naturalHeight = (int)Math.Ceiling(size.Y);
					break;
			}
			if(width <= 0)
			{
				width = naturalWidth;
			}
			if(height <= 0)
			{
				height = naturalHeight;
			}
			
			contentSizeWidth = 0;
			contentSizeHeight = 0;
			foreach(MenuItem child in children)
			{
				contentSizeWidth = Math.Max(contentSizeWidth, child.x + child.getWidth());
				contentSizeHeight = Math.Max(contentSizeHeight, child.y + child.getHeight());
			}
		}
		
		/// <summary>
		/// Return to the loaded layout, idle and unfocused
		/// </summary>
		public virtual void prepare()
		{
			x = placement_x;
			y = placement_y;
			rotation = initial_rotation;
			rotation_dx = 0;
			dx = 0;
			dy = 0;
			scroll_x = 0;
			scroll_y = 0;
			visible = initialVisibility;
			isHidden = !visible;
			alpha = 256;
			state = MenuItemState.STATE_IDLE;
			frame = 0;
			hasFocus = false;
			animTime = TimeSpan.Zero;
			rotationTime = TimeSpan.Zero;
			foreach(MenuItem child in children)
			{
				child.prepare();
			}
		}
		#endregion
		
		#region Geometry
		
		public int getWidth()
		{
			return width;
		}
		
		public int getHeight()
		{
			return height;
		}
		
		/// <summary>
		/// Screen left of the item as drawn, less its own dx
		/// </summary>
		public int getX()
		{
			int left = x - alignX();
			if(parent != null)
			{
				left += parent.getX() + parent.dx + (int)(parent.scroll_x >> 8);
			}
			return left;
		}
		
		/// <summary>
		/// Screen top of the item as drawn, less its own dy
		/// </summary>
		public int getY()
		{
			int top = y - alignY();
			if(parent != null)
			{
				top += parent.getY() + parent.dy + (int)(parent.scroll_y >> 8);
			}
			return top;
		}
		
		/// <summary>
		/// Shift of the left edge for the alignment, as Menu.renderContent applies it
		/// </summary>
		int alignX()
		{
			if((alignment & Alignment.HCENTER) != 0)
			{
				return getWidth() / 2;
			}
			return (alignment & Alignment.RIGHT) != 0 ? getWidth() : 0;
		}
		
		int alignY()
		{
			if((alignment & Alignment.VCENTER) != 0)
			{
				return getHeight() / 2;
			}
			return (alignment & Alignment.BOTTOM) != 0 ? getHeight() : 0;
		}
		
		/// <summary>
		/// True when some ancestor scrolls
		/// </summary>
		public bool hasScrollingParent()
		{
			for(MenuItem item = parent; item != null; item = item.parent)
			{
				if(item.scrolling)
				{
					return true;
				}
			}
			return false;
		}
		#endregion
		
		#region Update
		
		/// <summary>
		/// Advance the transition, the frame animation and the rotation, then the children
		/// </summary>
		public virtual void update(GameTime gameTime)
		{
			int old_dx = dx, old_dy = dy;
			if(state == MenuItemState.STATE_TRANSITION_IN || state == MenuItemState.STATE_TRANSITION_OUT)
			{
				transitionTime += gameTime.ElapsedGameTime;
				double t = transitionTime.TotalMilliseconds - transitionDelay;
				if(t >= transitionDuration)
				{
					endTransition();
				}
				else if(t >= 0)
				{
					applyTransition((float)(t / transitionDuration));
				}
			}
			isMoving = dx != old_dx || dy != old_dy;
			
			if(isAnimating && pack != null && anim_speed > 0)
			{
				animTime += gameTime.ElapsedGameTime;
				while(animTime.TotalMilliseconds >= anim_delay + anim_speed)
				{
					animTime -= TimeSpan.FromMilliseconds(anim_speed);
					frame = (frame + 1) % pack.FramesWide;
				}
			}
			
			rotationTime += gameTime.ElapsedGameTime;
			rotation_dx = (int)((long)rotationTime.TotalMilliseconds * rotation_speed / 1000 % 360);
			
			foreach(MenuItem child in children)
			{
				child.update(gameTime);
			}
		}
		
		/// <summary>
		/// True while this item or a child is in transition
		/// </summary>
		public virtual bool isBusy()
		{
			if(state != MenuItemState.STATE_IDLE)
			{
				return true;
			}
			foreach(MenuItem child in children)
			{
				if(child.isBusy())
				{
					return true;
				}
			}
			return false;
		}
		#endregion
		
		#region Transitions
		
		/// <summary>
		/// Begin trans_in after its delay plus delay milliseconds, from its start position
		/// </summary>
		public virtual void startTransitionIn(int delay)
		{
			state = MenuItemState.STATE_TRANSITION_IN;
			startTransition(trans_in, trans_in_delay + delay, trans_in_duration);
			dx = 0;
			dy = 0;
			alpha = 256;
			applyTransition(0);
			foreach(MenuItem child in children)
			{
				if(child.visible)
				{
					child.startTransitionIn(delay);
				}
			}
		}
		
		/// <summary>
		/// Begin trans_out after its delay plus delay milliseconds; the item stays put until then
		/// </summary>
		public virtual void startTransitionOut(int delay)
		{
			state = MenuItemState.STATE_TRANSITION_OUT;
			startTransition(trans_out, trans_out_delay + delay, trans_out_duration);
			foreach(MenuItem child in children)
			{
				if(child.visible)
				{
					child.startTransitionOut(delay);
				}
			}
		}
		
		void startTransition(TransitionStyle style, long delay, long duration)
		{
			transition = style;
			transitionTime = TimeSpan.Zero;
			transitionDelay = delay;
			transitionDuration = duration;
			hideAtEnd = false;
		}
		
		void endTransition()
		{
			if(state == MenuItemState.STATE_TRANSITION_IN)
			{
				dx = 0;
				dy = 0;
				alpha = 256;
			}
			else
			{
				applyTransition(1);
				if(hideAtEnd)
				{
					visible = false;
				}
			}
			state = MenuItemState.STATE_IDLE;
		}
		
		/// <summary>
		/// Place the item at progress p, 0 to 1, of the current transition
		/// </summary>
		void applyTransition(float p)
		{
			bool goingIn = state == MenuItemState.STATE_TRANSITION_IN;
			if(transition == TransitionStyle.TRANSITION_FADE)
			{
				alpha = goingIn ? (int)(256 * p) : (int)(256 * (1 - p));
				return;
			}
			if(transition == TransitionStyle.TRANSITION_NONE || transition == TransitionStyle.TRANSITION_CUSTOM)
			{
				return;
			}
			// Styles come in threes (slide, ease, bounce) for up, down, left and right.
			int direction = ((int)transition - 1) / 3;
			int kind = ((int)transition - 1) % 3;
			TransitionEffect effect = TransitionEffect.SLIDE;
			if(kind == 1)
			{
				effect = goingIn ? TransitionEffect.EASE_END : TransitionEffect.EASE_BEGIN;
			}
			else if(kind == 2)
			{
				effect = goingIn ? TransitionEffect.BOUNCE_END : TransitionEffect.BOUNCE_BEGIN;
			}
			// Up and left travel towards negative values, down and right towards positive ones.
			int travel = direction % 2 == 0 ? -1 : 1;
			int size = direction < 2 ? MenuSystem.SCREEN_H : MenuSystem.SCREEN_W;
			float from = goingIn ? -travel * size : 0;
			float to = goingIn ? 0 : travel * size;
			int value = (int)Math.Round(move(effect, from, to, travel * bounce_amt, p));
			if(direction < 2)
			{
				dy = value;
			}
			else
			{
				dx = value;
			}
		}
		
		/// <summary>
		/// Value between from and to at progress p; bounce is the signed overshoot or pull-back
		/// </summary>
		static float move(TransitionEffect effect, float from, float to, float bounce, float p)
		{
			switch(effect)
			{
				case TransitionEffect.EASE_END:
					return from + (to - from) * (1 - (1 - p) * (1 - p));
				case TransitionEffect.EASE_BEGIN:
					return from + (to - from) * p * p;
				case TransitionEffect.BOUNCE_END:
					return p < 0.75f ? move(TransitionEffect.EASE_END, from, to + bounce, 0, p / 0.75f)
						: move(TransitionEffect.EASE_END, to + bounce, to, 0, (p - 0.75f) / 0.25f);
				case TransitionEffect.BOUNCE_BEGIN:
					return p < 0.25f ? move(TransitionEffect.EASE_END, from, from - bounce, 0, p / 0.25f)
						: move(TransitionEffect.EASE_BEGIN, from - bounce, to, 0, (p - 0.25f) / 0.75f);
				default:
					return from + (to - from) * p;
			}
		}
		
		/// <summary>
		/// Make visible and transition in
		/// </summary>
		public virtual void show(int delay)
		{
			visible = true;
			isHidden = false;
			startTransitionIn(delay);
		}
		
		/// <summary>
		/// Transition out, invisible at its end
		/// </summary>
		public virtual void hide(int delay)
		{
			isHidden = true;
			startTransitionOut(delay);
			hideAtEnd = true;
		}
		
		/// <summary>
		/// Hide every visible child
		/// </summary>
		public virtual void hideChildren(int delay)
		{
			foreach(MenuItem child in children)
			{
				if(child.visible)
				{
					child.hide(delay);
				}
			}
		}
		#endregion
		
		#region Input
		
		/// <summary>
		/// Called when the item takes the focus; a button shows its second frame
		/// </summary>
		public virtual void gotFocus()
		{
			hasFocus = true;
			if(type == MenuItemType.TYPE_BUTTON && pack.Frames.Length > 1)
			{
				frame = 1;
			}
		}
		
		/// <summary>
		/// Called when the item loses the focus
		/// </summary>
		public virtual void lostFocus()
		{
			hasFocus = false;
			if(type == MenuItemType.TYPE_BUTTON && pack.Frames.Length > 1)
			{
				frame = 0;
			}
		}
		
		/// <summary>
		/// Returns the item under the touch that takes it, children first, or null. A scrolling
		/// item pressed on follows the drag.
		/// </summary>
		/// <param name="touch"></param>
		/// <param name="offset_x">screen position of the parent's content</param>
		/// <param name="offset_y"></param>
		public virtual MenuItem handleTouch(TouchEvent touch, int offset_x, int offset_y)
		{
			int left = offset_x + dx + x - alignX();
			int top = offset_y + dy + y - alignY();
			bool inside = new Rectangle(left, top, getWidth(), getHeight()).Contains(touch.x, touch.y);
			
			if(scrolling)
			{
				if(touch.type == TouchEvent.PRESS)
				{
					isTouched = inside;
				}
				else if(touch.type == TouchEvent.DRAG && isTouched)
				{
					if(contentSizeWidth > getWidth())
					{
						scroll_x = Math.Clamp(scroll_x + ((long)(touch.x - touchX) << 8), -((long)(contentSizeWidth - getWidth()) << 8), 0);
					}
					if(contentSizeHeight > getHeight())
					{
						scroll_y = Math.Clamp(scroll_y + ((long)(touch.y - touchY) << 8), -((long)(contentSizeHeight - getHeight()) << 8), 0);
					}
				}
				else
				{
					isTouched = false;
				}
				touchX = touch.x;
				touchY = touch.y;
			}
			
			if(inside || !mask)
			{
				foreach(MenuItem child in children)
				{
					if(child.enabled && child.visible && child.alpha > 0)
					{
						MenuItem focusedItem = child.handleTouch(touch, left + (int)(scroll_x >> 8), top + (int)(scroll_y >> 8));
						if(focusedItem != null)
						{
							return focusedItem;
						}
					}
				}
			}
			
			if(inside && (allowFocus || scrolling))
			{
				return this;
			}
			return null;
		}
		#endregion
	}
}
