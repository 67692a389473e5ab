/*
 * Tests the FengShui menu system end to end. Layout and Write turn MenuItem trees into
 * FengShuiReader assets under menus/, and SharedContent adds the image, button pack and font that
 * those layouts name. LoggingSystem builds its menus as LoggingMenu so that lifecycle calls can be
 * checked. A test usually writes its layouts, then, inside TestGame.Run, creates a 200 x 100
 * MenuSystem and opens a menu with set or load. It advances the menu with process or update using
 * Ms times and feeds it touch events or action strings. The static written flag keeps shared
 * assets from being rewritten when several tests ask for them in one process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Belvefen.Toolchain.ImagePacker;
using FengShui;
using Xunit;

namespace GameMedia.Tests
{
	public class MenuTests
	{
		/// <summary>
		/// A game's Menu subclass, made by its MenuSystem subclass, that records its calls.
		/// </summary>
		class LoggingMenu : Menu
		{
			/// <summary>
			/// Records preload, initialize and finished in call order, so the navigation test can
			/// check what a menu went through when it was shown, replaced and brought back.
			/// </summary>
			public List<String> log = new List<String>();
			public LoggingMenu(MenuSystem parent, ContentManager content) : base(parent, content) { }
			public override void preload() { log.Add("preload"); }
			public override void initialize() { log.Add("initialize"); }
			public override void finished() { log.Add("finished"); }
		}

		class LoggingSystem : MenuSystem
		{
			/// <summary>
			/// The 200 x 100 screen matches the slide distances the transition tests expect: 100
			/// vertically and 200 horizontally. AssetPath makes names such as "navA" resolve to the
			/// menus/ assets that Layout writes.
			/// </summary>
			public LoggingSystem() : base(TestGame.game, TestGame.game.Content, MenuTests.Text, 200, 100) { AssetPath = "menus/"; }
			/// <summary>
			/// Each menu gets a fresh ContentManager instead of the game's shared one.
			/// </summary>
			public override Menu createMenu(String name) { return new LoggingMenu(this, new ContentManager(Game.Services, "Content")); }
		}

		/// <summary>
		/// Only "hello" has text; the load test uses a key that is missing here to get the
		/// placeholder text.
		/// </summary>
		static readonly Dictionary<String, String> Text = new Dictionary<String, String> { { "hello", "AAA" } };
		static bool written;

		/// <summary>
		/// Shared content: a 20 x 10 red PNG, a two-frame button pack (blue, then lime) and a font
		/// whose every character is 4 x 6.
		/// </summary>
		static void SharedContent()
		{
			if (!written)
			{
				TestGame.Png("menus/img", Color.Red, 20, 10);
				// The button pack is a 20 x 10 texture with two 10 x 10 frames at x 0 and x 10,
				// both under one 2 x 1 marker named "button". Frame 0 is blue and frame 1 is lime,
				// which is how the render and touch tests tell them apart.
				Xnb pack = new Xnb("Belvefen.Toolchain.ImagePacker.ImagePackReader, GameMedia", Xnb.C + "Texture2DReader");
				pack.Obj(1).Obj(2).Texture(20, 10, Color.Blue, Color.Lime);
				pack.w.Write(1); pack.w.Write(10); pack.w.Write(10);
				pack.w.Write(1); pack.w.Write("button"); pack.w.Write(2); pack.w.Write(1);
				pack.w.Write(2);
				for (int i = 0; i < 2; i++)
					foreach (int v in new[] { 0, 0, i * 10, 0, 10, 10, 0, 0 }) pack.w.Write(v);
				pack.Save("menus/button");
				Xnb font = new Xnb(Xnb.C + "SpriteFontReader", Xnb.C + "Texture2DReader",
					Xnb.C + "ListReader`1[[Microsoft.Xna.Framework.Rectangle, MonoGame.Framework]]", Xnb.C + "RectangleReader",
					Xnb.C + "ListReader`1[[System.Char]]", Xnb.C + "CharReader",
					Xnb.C + "ListReader`1[[Microsoft.Xna.Framework.Vector3, MonoGame.Framework]]", Xnb.C + "Vector3Reader");
				BinaryWriter w = font.w;
				// The font has one 4 x 6 glyph, 'A', with a 4-pixel advance and line spacing 6,
				// and 'A' is also the default character. Any string therefore measures 4 pixels
				// per character by 6; "AAA" gives 12 x 6.
				font.Obj(1).Obj(2).Texture(4, 6, Color.White);
				for (int i = 0; i < 2; i++) { font.Obj(3).w.Write(1); w.Write(0); w.Write(0); w.Write(4); w.Write(6); }
				font.Obj(5).w.Write(1); w.Write('A');
				w.Write(6); w.Write(0f);
				font.Obj(7).w.Write(1); w.Write(0f); w.Write(4f); w.Write(0f);
				w.Write(true); w.Write('A');
				font.Save("menus/font");
				written = true;
			}
		}

		static MenuSystem System()
		{
			// The shared assets are written before the system is built so that any menu it loads
			// can find them.
			SharedContent();
			return new LoggingSystem();
		}

		static MenuItem Item(String name, MenuItemType type, String img, params MenuItem[] children)
		{
			// Tests start from a visible, enabled, focusable white item and change only the fields
			// they care about.
			MenuItem item = new MenuItem(name) { type = type, img_name = img, initialVisibility = true, enabled = true, allowFocus = true, color = Color.White };
			item.children.AddRange(children);
			return item;
		}

		/// <summary>
		/// Writes a layout in FengShuiReader's order.
		/// </summary>
		static void Layout(String name, params MenuItem[] items)
		{
			// A layout asset is the item count followed by each item tree, depth first.
			Xnb x = new Xnb("FengShui.FengShuiReader, GameMedia");
			x.Obj(1).w.Write(items.Length);
			foreach (MenuItem item in items)
				Write(x.w, item);
			x.Save("menus/" + name);
		}

		static void Write(BinaryWriter w, MenuItem item)
		{
			// The order here must match what FengShuiReader reads; one field out of place shifts
			// everything after it.
			w.Write(item.name); w.Write(item.initialVisibility); w.Write(item.enabled); w.Write(item.mask); w.Write(item.allowFocus); w.Write(item.scrolling);
			// Null strings are written as "", because BinaryWriter.Write(string) rejects null.
			w.Write((short)item.type); w.Write(item.text_key ?? "");
			w.Write((short)item.trans_in); w.Write(item.trans_in_delay); w.Write(item.trans_in_duration);
			w.Write((short)item.trans_out); w.Write(item.trans_out_delay); w.Write(item.trans_out_duration);
			w.Write((short)item.bounce_amt); w.Write(item.isAnimating); w.Write(item.anim_delay); w.Write(item.anim_speed); w.Write(item.rotation_speed);
			foreach (String s in new[] { item.nav_up, item.nav_right, item.nav_down, item.nav_left, item.nav_select, item.softkey1, item.softkey2 })
				w.Write(s ?? "");
			w.Write(item.placement_x); w.Write(item.placement_y); w.Write(item.placement_width); w.Write(item.placement_height);
			w.Write((short)item.alignment); w.Write((short)item.anchor); w.Write(item.rotation); w.Write(item.isPriceless);
			// The colour is written as one ARGB int: Color(255, 0, 0, 128) gives 128 << 24 | 255
			// << 16, which is 0x80FF0000.
			w.Write(item.color.A << 24 | item.color.R << 16 | item.color.G << 8 | item.color.B);
			w.Write(item.img_name ?? "");
			// Children follow their parent, after their own count, so the reader rebuilds the tree
			// in the same shape.
			w.Write(item.children.Count);
			foreach (MenuItem child in item.children)
				Write(w, child);
		}

		static GameTime Ms(int ms)
		{
			// Only elapsed time is set; the tests advance menus by elapsed time alone while total
			// game time stays zero.
			return new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(ms));
		}

		[Fact]
		public void LayoutReadsEveryFieldAndKeysEveryDepth()
		{
			// Every public value or string field gets a non-default value so that the reflection
			// check below notices any field the reader drops or reads out of order. x, y and
			// initial_rotation are set equal to placement_x, placement_y and rotation because the
			// check compares them too.
			MenuItem all = new MenuItem("all")
			{
				isHidden = true, enabled = true, mask = true, scrolling = true, type = MenuItemType.TYPE_PACKED, text_key = "key",
				trans_in = TransitionStyle.TRANSITION_EASE_LEFT, trans_in_delay = 1, trans_in_duration = 2,
				trans_out = TransitionStyle.TRANSITION_CUSTOM, trans_out_delay = 3, trans_out_duration = 4,
				bounce_amt = 5, isAnimating = true, anim_delay = 6, anim_speed = 7, rotation_speed = -8,
				nav_up = "u", nav_right = "r", nav_down = "d", nav_left = "l", nav_select = "s", softkey1 = "1", softkey2 = "2",
				placement_x = 9, x = 9, placement_y = 10, y = 10, placement_width = 11, placement_height = 12,
				alignment = Alignment.HCENTER | Alignment.BOTTOM, anchor = 13, rotation = 45, initial_rotation = 45, isPriceless = true,
				color = new Color(255, 0, 0, 128), img_name = "img",
			};
			// Both children are named "dup" and the grandchild sits two levels down. This tests
			// which duplicate the keyed maps keep and whether keys reach every depth.
			all.children.Add(Item("dup", MenuItemType.TYPE_IMAGE, "", Item("grand", MenuItemType.TYPE_TEXT, "font")));
			all.children.Add(Item("dup", MenuItemType.TYPE_BUTTON, ""));
			Layout("fields", all);

			MenuData data = null;
			TestGame.Run(() => data = TestGame.game.Content.Load<MenuData>("menus/fields"));

			MenuItem read = data.items[0];
			// Reference fields such as children and parent are left to the explicit asserts that
			// follow.
			foreach (FieldInfo field in typeof(MenuItem).GetFields())
				if (field.FieldType.IsValueType || field.FieldType == typeof(String))
					Assert.True(Equals(field.GetValue(all), field.GetValue(read)), field.Name);
			Assert.Equal(2, read.children.Count);
			Assert.Same(read, read.children[1].parent);
			// Of the two "dup" children, the first is kept in both childrenKeyed and the menu-wide
			// itemsKeyed.
			Assert.Same(read.children[0], read.childrenKeyed["dup"]);
			Assert.Same(read.children[0], data.itemsKeyed["dup"]);
			Assert.Same(read.children[0].children[0], data.itemsKeyed["grand"]);
			Assert.Same(read, data.itemsKeyed["all"]);
		}

		[Fact]
		public void LoadBuildsMeasuresAndPreparesItems()
		{
			MenuItem known = Item("known", MenuItemType.TYPE_TEXT, "font");
			known.text_key = "hello";
			MenuItem unknown = Item("unknown", MenuItemType.TYPE_TEXT, "font");
			unknown.text_key = "nokey";
			MenuItem box = Item("box", MenuItemType.TYPE_IMAGE, "", Item("inner", MenuItemType.TYPE_IMAGE, "img"));
			box.placement_width = 40;
			box.placement_height = 30;
			box.children[0].placement_x = 10;
			box.children[0].placement_y = 25;
			Layout("build", Item("picture", MenuItemType.TYPE_IMAGE, "img"), Item("button", MenuItemType.TYPE_BUTTON, "button"),
				known, unknown, Item("blank", MenuItemType.TYPE_WRAPPED_TEXT, "font"), box);

			TestGame.Run(() =>
			{
				// This is a plain MenuSystem rather than LoggingSystem. SharedContent only has to
				// run before load, which reads the assets.
				MenuSystem ms = new MenuSystem(TestGame.game, TestGame.game.Content, Text, 200, 100);
				SharedContent();
				ms.AssetPath = "menus/";
				Menu menu = ms.load("build");
				MenuItem inner = menu.itemsKeyed["inner"];

				Assert.Equal("build", menu.name);
				Assert.Equal(20, menu.items[0].getWidth());
				Color[] pixels = new Color[200];
				menu.items[0].image.GetData(pixels);
				Assert.Equal(Color.Red, pixels[0]);
				// The button takes the "button" sub-pack from the same cached ImagePack that the
				// game's ContentManager returns, and its height is that pack's 10-pixel frame.
				Assert.Same(TestGame.game.Content.Load<ImagePack>("menus/button")[0], menu.items[1].pack);
				Assert.Equal(10, menu.items[1].getHeight());
				Assert.Equal("AAA", menu.items[2].text);
				// "AAA" is three 4-pixel glyphs, so it is 12 wide and 6 high.
				Assert.Equal(12, menu.items[2].getWidth());
				Assert.Equal(6, menu.items[2].getHeight());
				// A key missing from the text table becomes the visible marker "missing
				// [nokey]!!!", while a wrapped text item with no key at all gets an empty string.
				Assert.Equal("missing [nokey]!!!", menu.items[3].text);
				Assert.Equal("", menu.items[4].text);
				// An image item with no image name becomes TYPE_PLACEMENT and keeps its placement
				// width of 40. It measures its children: inner, at (10, 25) with the 20 x 10
				// image, reaches 30 across and 35 down.
				Assert.Equal(MenuItemType.TYPE_PLACEMENT, menu.items[5].type);
				Assert.Equal(40, menu.items[5].getWidth());
				Assert.Equal(30, menu.items[5].contentSizeWidth);
				Assert.Equal(35, menu.items[5].contentSizeHeight);
				Assert.Same(menu.items[5], inner.parent);
				Assert.Same(inner, menu.items[5].childrenKeyed["inner"]);
				// The menu works on copies of the items, so the MenuData cached by the
				// ContentManager keeps its own objects.
				Assert.NotSame(TestGame.game.Content.Load<MenuData>("menus/build").items[5].children[0], inner);
				Assert.Equal(10, inner.getX());
				// Loaded items start fully opaque, which is alpha 256 on this scale, and idle.
				Assert.Equal(256, inner.alpha);
				Assert.Equal(MenuItemState.STATE_IDLE, inner.state);
			});
		}

		[Fact]
		public void NavigationSwapsMenusOnceTheOutTransitionEnds()
		{
			// Only the out transition is set: a 100 ms slide up. Leaving a menu built from this
			// item therefore takes 100 ms of process time.
			MenuItem leaving = Item("leaving", MenuItemType.TYPE_IMAGE, "img");
			leaving.trans_out = TransitionStyle.TRANSITION_SLIDE_UP;
			leaving.trans_out_duration = 100;
			Layout("navA", leaving);
			Layout("navB", leaving);

			TestGame.Run(() =>
			{
				MenuSystem ms = System();
				ms.set("navA");
				LoggingMenu a = (LoggingMenu)ms.currentMenu;
				// The first process lets navA settle before set asks for navB.
				ms.process(Ms(16));
				ms.set("navB");
				LoggingMenu b = (LoggingMenu)ms.nextMenu;
				// Halfway through the 100 ms slide, the item is 50 pixels up and navB waits in
				// nextMenu.
				ms.process(Ms(50));
				Assert.Same(a, ms.currentMenu);
				Assert.Equal(-50, a.items[0].dy);
				// 50 + 60 = 110 ms passes the end of the 100 ms slide, so navB takes over. navA
				// goes onto previousMenus, is unloaded and hidden, and gets finished, while navB
				// has had preload and initialize.
				ms.process(Ms(60));
				Assert.Same(b, ms.currentMenu);
				Assert.Null(ms.nextMenu);
				Assert.Equal(new[] { a }, ms.previousMenus);
				Assert.True(a.WasUnloaded);
				Assert.False(a.visible);
				Assert.Equal(new[] { "preload", "initialize", "finished" }, a.log);
				Assert.Equal(new[] { "preload", "initialize" }, b.log);

				// x is moved to 999 to show that back reloads navA's layout rather than reusing
				// the old objects. x returns to its placement of 0, the image is loaded again, and
				// preload and initialize run a second time.
				a.items[0].x = 999;
				ms.back();
				ms.process(Ms(120));
				Assert.Same(a, ms.currentMenu);
				Assert.Empty(ms.previousMenus);
				Assert.False(a.WasUnloaded);
				Assert.Equal(new[] { "preload", "initialize", "finished", "preload", "initialize" }, a.log);
				Assert.Equal(0, a.items[0].x);
				Assert.NotNull(a.items[0].image);

				// Two pushes leave two entries on previousMenus; back with a name then leaves that
				// menu as nextMenu and empties the list.
				ms.push("navB");
				ms.push("navB");
				Assert.Equal(2, ms.previousMenus.Count);
				ms.back("navA");
				Assert.Same(a, ms.nextMenu);
				Assert.Empty(ms.previousMenus);
			});
		}

		[Fact]
		public void TouchScrollsFocusesAndActivates()
		{
			MenuItem button = Item("btn", MenuItemType.TYPE_BUTTON, "button");
			button.placement_x = 10;
			button.placement_y = 30;
			button.nav_select = "set touched";
			// tail, at y 190 and 10 high, makes the list's content 200 pixels tall inside a
			// 50-pixel view, so the list can scroll at most 150 pixels.
			MenuItem tail = Item("tail", MenuItemType.TYPE_IMAGE, "");
			tail.placement_y = 190;
			tail.placement_width = tail.placement_height = 10;
			MenuItem list = Item("list", MenuItemType.TYPE_IMAGE, "", button, tail);
			list.placement_width = 100;
			list.placement_height = 50;
			list.scrolling = list.mask = true;
			// The list takes no focus, yet a press on it still makes it the selected item.
			list.allowFocus = false;
			// bg, at (0, 0), overlaps the list, so a press there tests which item wins.
			Layout("touch", list, Item("bg", MenuItemType.TYPE_IMAGE, "img"));
			Layout("touched");

			TestGame.Run(() =>
			{
				MenuSystem ms = System();
				ms.set("touch");
				ms.process(Ms(16));
				Menu menu = ms.currentMenu;
				list = menu.items[0];
				button = list.children[0];

				// the first item wins where items overlap; drags are kept in range
				ms.handleTouch(new TouchEvent(5, 5, TouchEvent.PRESS, 0));
				Assert.Same(list, menu.selectedItem);
				// The drag runs 405 pixels up, far more than the 150 available. scroll_y stops at
				// -150 and keeps eight fraction bits, hence -150 << 8, and the vertical drag
				// leaves scroll_x at 0.
				ms.handleTouch(new TouchEvent(0, -400, TouchEvent.DRAG, 10));
				Assert.Equal(-150 << 8, list.scroll_y);
				Assert.Equal(0, list.scroll_x);
				// Dragging back down clamps at the top, 0.
				ms.handleTouch(new TouchEvent(0, 400, TouchEvent.DRAG, 20));
				Assert.Equal(0, list.scroll_y);
				ms.handleTouch(new TouchEvent(0, 400, TouchEvent.RELEASE, 30));

				// a drag past the threshold scrolls the list and does not activate
				ms.handleTouch(new TouchEvent(12, 32, TouchEvent.PRESS, 100));
				// The press lands on the button at (10, 30), selects it and shows its pressed
				// frame, 1.
				Assert.Same(button, menu.selectedItem);
				Assert.Equal(1, button.frame);
				// Moving 25 pixels up scrolls the list by 25, giving scroll_y -25 << 8. The
				// release leaves the button selected but back on frame 0, and starts no
				// navigation.
				ms.handleTouch(new TouchEvent(12, 7, TouchEvent.DRAG, 200));
				ms.handleTouch(new TouchEvent(12, 7, TouchEvent.RELEASE, 200));
				Assert.Equal(-25 << 8, list.scroll_y);
				Assert.Same(button, menu.selectedItem);
				Assert.Equal(0, button.frame);
				Assert.Null(ms.nextMenu);

				// a tap runs nav_select
				ms.handleTouch(new TouchEvent(12, 7, TouchEvent.PRESS, 300));
				// After that scroll, the button sits at (10, 5), so (12, 7) now hits it. A press
				// and release without moving run its nav_select, "set touched".
				ms.handleTouch(new TouchEvent(12, 7, TouchEvent.RELEASE, 320));
				Assert.Equal("touched", ms.nextMenu.name);
			});
		}

		[Fact]
		public void ActionsShowHideSelectActivateAndNavigate()
		{
			MenuItem b = Item("b", MenuItemType.TYPE_IMAGE, "img");
			b.nav_select = "hide c";
			MenuItem c = Item("c", MenuItemType.TYPE_IMAGE, "img");
			c.initialVisibility = false;
			// c starts hidden, and p holds k1 and k2 so that hideall can be seen reaching
			// children.
			Layout("acts", Item("a", MenuItemType.TYPE_IMAGE, "img"), b, c,
				Item("p", MenuItemType.TYPE_IMAGE, "", Item("k1", MenuItemType.TYPE_IMAGE, "img"), Item("k2", MenuItemType.TYPE_IMAGE, "img")));
			Layout("other");

			TestGame.Run(() =>
			{
				MenuSystem ms = System();
				ms.set("acts");
				ms.process(Ms(16));
				Menu menu = ms.currentMenu;
				Dictionary<String, MenuItem> items = menu.itemsKeyed;

				// Commands are comma separated, with or without a space after the comma. hide,
				// toggle and hideall change visibility, which the asserts read after the next
				// process.
				Assert.True(ms.actionHandler(menu, null, "hide a, toggle c,hideall p"));
				ms.process(Ms(16));
				Assert.False(items["a"].visible);
				Assert.True(items["c"].visible);
				Assert.False(items["c"].isHidden);
				Assert.False(items["k1"].visible);
				Assert.False(items["k2"].visible);
				Assert.True(ms.actionHandler(menu, null, "toggle c, show a"));
				ms.process(Ms(16));
				Assert.False(items["c"].visible);
				Assert.True(items["a"].visible);

				MenuItem focused = menu.selectedItem;
				// toggle with an unknown item name still counts as handled and changes nothing;
				// select with an unknown name leaves the focus where it was.
				Assert.True(ms.actionHandler(menu, null, "toggle nosuch"));
				ms.actionHandler(menu, null, "select nosuch");
				Assert.False(items["c"].visible);
				Assert.True(items["a"].visible);
				Assert.Same(focused, menu.selectedItem);
				menu.selectedItem = items["a"];
				// select moves focus and records the item it came from in prevFocus.
				Assert.True(ms.actionHandler(menu, null, "select b"));
				Assert.Same(items["b"], menu.selectedItem);
				Assert.Same(items["a"], items["b"].prevFocus);
				Assert.True(items["b"].hasFocus);
				Assert.False(items["a"].hasFocus);
				// activate runs the selected item's nav_select, here b's "hide c".
				Assert.True(ms.actionHandler(menu, null, "activate"));
				Assert.True(items["c"].isHidden);
				// An unknown verb returns false.
				Assert.False(ms.actionHandler(menu, null, "dance"));

				Assert.True(ms.actionHandler(menu, null, "set other"));
				Assert.Equal("other", ms.nextMenu.name);
				// back with the name of the current menu sets nextMenu to that same menu object.
				Assert.True(ms.actionHandler(menu, null, "back acts"));
				Assert.Same(menu, ms.nextMenu);
			});
		}

		[Fact]
		public void RenderDrawsStackAlignmentMaskAndAlpha()
		{
			MenuItem top = Item("top", MenuItemType.TYPE_IMAGE, "img");
			top.placement_x = 100;
			top.placement_y = 50;
			// Centred on (100, 50), the 20 x 10 image covers x 90 to 109 and y 45 to 54.
			top.alignment = Alignment.HCENTER | Alignment.VCENTER;
			MenuItem under = Item("under", MenuItemType.TYPE_BUTTON, "button");
			under.placement_x = 100;
			under.placement_y = 50;
			// Aligned right and bottom on (100, 50), the 10 x 10 button frame covers x 90 to 99
			// and y 40 to 49, so the two images overlap from x 90 to 99 and y 45 to 49.
			under.alignment = Alignment.RIGHT | Alignment.BOTTOM;
			MenuItem kid = Item("kid", MenuItemType.TYPE_IMAGE, "img");
			kid.placement_x = 40;
			MenuItem clip = Item("clip", MenuItemType.TYPE_IMAGE, "", kid);
			clip.placement_width = clip.placement_height = 50;
			// The 50 x 50 mask cuts kid, which spans x 40 to 59, at x 50.
			clip.mask = true;
			MenuItem faded = Item("faded", MenuItemType.TYPE_IMAGE, "img");
			faded.placement_y = 80;
			Layout("draw", top, under, clip, faded);
			MenuItem back = Item("back", MenuItemType.TYPE_IMAGE, "img");
			back.placement_x = 150;
			back.placement_y = 80;
			Layout("drawback", back);

			TestGame.Run(() =>
			{
				MenuSystem ms = System();
				Menu previous = ms.load("drawback");
				// The previous menu is made visible and put on previousMenus by hand so that
				// render draws it along with the current one.
				previous.visible = true;
				ms.previousMenus.Add(previous);
				ms.set("draw");
				ms.process(Ms(16));
				ms.currentMenu.itemsKeyed["faded"].alpha = 128;
				Color[] pixels = TestGame.Draw(200, 100, spriteBatch =>
				{
					ms.BeginDraw(spriteBatch);
					ms.render(spriteBatch);
					ms.EndDraw(spriteBatch);
				});
				Func<int, int, Color> at = (x, y) => pixels[y * 200 + x];

				// Red where top and under overlap shows that the earlier item is drawn on top;
				// blue at (91, 42) is under alone.
				Assert.Equal(Color.Red, at(91, 46));
				Assert.Equal(Color.Transparent, at(89, 46));
				Assert.Equal(Color.Red, at(95, 49));
				Assert.Equal(Color.Blue, at(91, 42));
				// Red at x 49 and nothing at x 51 show the mask edge at 50.
				Assert.Equal(Color.Red, at(49, 5));
				Assert.Equal(Color.Transparent, at(51, 5));
				// At alpha 128, the red comes out near half strength with R equal to A, as a
				// premultiplied colour.
				Assert.InRange(at(5, 85).R, 120, 135);
				Assert.Equal(at(5, 85).R, at(5, 85).A);
				// (160, 85) lies inside the previous menu's image at (150, 80).
				Assert.Equal(Color.Red, at(160, 85));
			});
		}

		[Fact]
		public void ItemsMoveThroughTransitionsAndAnimate()
		{
			MenuItem slide = Item("slide", MenuItemType.TYPE_IMAGE, "img");
			slide.trans_in = TransitionStyle.TRANSITION_SLIDE_UP;
			// slide waits 50 ms, then rises from 100 pixels below over 100 ms.
			slide.trans_in_delay = 50;
			slide.trans_in_duration = 100;
			MenuItem fade = Item("fade", MenuItemType.TYPE_IMAGE, "img");
			fade.trans_in = TransitionStyle.TRANSITION_FADE;
			fade.trans_in_duration = 100;
			MenuItem bounce = Item("bounce", MenuItemType.TYPE_IMAGE, "img");
			bounce.trans_in = TransitionStyle.TRANSITION_BOUNCE_LEFT;
			bounce.trans_out = TransitionStyle.TRANSITION_BOUNCE_RIGHT;
			bounce.trans_in_duration = bounce.trans_out_duration = 100;
			bounce.bounce_amt = 10;
			// spin animates the two-frame button pack with anim_delay 100, anim_speed 50 and
			// rotation_speed 720.
			MenuItem spin = Item("spin", MenuItemType.TYPE_PACKED, "button");
			spin.isAnimating = true;
			spin.anim_delay = 100;
			spin.anim_speed = 50;
			spin.rotation_speed = 720;
			Layout("motion", slide, fade, bounce, spin);

			TestGame.Run(() =>
			{
				Menu menu = System().load("motion");
				slide = menu.items[0];
				fade = menu.items[1];
				bounce = menu.items[2];
				spin = menu.items[3];

				menu.startTransitionIn();
				Assert.Equal(100, slide.dy);
				Assert.Equal(0, fade.alpha);
				// bounce starts 200 pixels to the right, the width of the screen.
				Assert.Equal(200, bounce.dx);
				menu.update(Ms(50));
				Assert.Equal(100, slide.dy);
				// The fade is at 50 of 100 ms: 256 x 50 / 100 = 128. slide is still in its delay,
				// so dy stays 100.
				Assert.Equal(128, fade.alpha);
				Assert.InRange(bounce.dx, 1, 100);
				menu.update(Ms(25));
				// At 75 ms, bounce overshoots past 0 by its bounce_amt of 10, then settles at 0 at
				// 100 ms.
				Assert.Equal(-10, bounce.dx);
				// slide has moved for 25 of its 100 ms: 100 - 25 = 75, then 50 at 100 ms.
				Assert.Equal(75, slide.dy);
				Assert.True(slide.isMoving);
				menu.update(Ms(25));
				Assert.Equal(0, bounce.dx);
				Assert.Equal(256, fade.alpha);
				Assert.Equal(50, slide.dy);
				Assert.True(slide.isBusy());
				Assert.NotEqual(Menu.STATE_IDLE, menu.state);
				Assert.Equal(0, spin.frame);
				// At 150 ms, slide is home and the menu is idle. spin is on frame 1, and
				// rotation_dx = 150 x 720 / 1000 = 108. At 200 ms it is 144 and the frame wraps
				// back to 0.
				menu.update(Ms(50));
				Assert.Equal(0, slide.dy);
				Assert.False(slide.isBusy());
				Assert.Equal(Menu.STATE_IDLE, menu.state);
				Assert.Equal(1, spin.frame);
				Assert.Equal(108, spin.rotation_dx);
				menu.update(Ms(50));
				Assert.Equal(0, spin.frame);
				Assert.Equal(144, spin.rotation_dx);
				Assert.False(slide.isMoving);

				// hide(0) starts the bounce out, which first moves 10 pixels the other way and
				// then goes off to the right at 200. After that, the item is hidden and idle.
				bounce.hide(0);
				menu.update(Ms(25));
				Assert.Equal(-10, bounce.dx);
				Assert.True(bounce.visible);
				menu.update(Ms(80));
				Assert.Equal(200, bounce.dx);
				Assert.False(bounce.visible);
				Assert.Equal(MenuItemState.STATE_IDLE, bounce.state);

				// each sliding style comes in from its side and leaves by the other
				foreach (TransitionStyle style in Enum.GetValues<TransitionStyle>())
				{
					if (style == TransitionStyle.TRANSITION_NONE || style >= TransitionStyle.TRANSITION_FADE)
						continue;
					// The sliding styles come in threes per direction, so (style - 1) / 3 picks
					// the start: below, above, right or left, at the 100- or 200-pixel screen
					// edge.
					int direction = ((int)style - 1) / 3;
					Point start = new[] { new Point(0, 100), new Point(0, -100), new Point(200, 0), new Point(-200, 0) }[direction];
					slide.trans_in = slide.trans_out = style;
					slide.startTransitionIn(0);
					Assert.Equal(start, new Point(slide.dx, slide.dy));
					slide.update(Ms(200));
					slide.startTransitionOut(0);
					slide.update(Ms(100));
					// After the out transition, the item sits at the edge opposite the one it came
					// in from.
					Assert.Equal(new Point(-start.X, -start.Y), new Point(slide.dx, slide.dy));
				}
			});
		}
	}
}
