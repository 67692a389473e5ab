/*
 * Turns a compiled menu definition into a MenuData: a top-level item count, then each item read
 * depth-first with its children nested inside it. readMenuItem recurses for children, sets their
 * parent links, and registers every item at any depth in one shared name dictionary. Only the
 * first item read under a given name is keyed; later duplicates stay in the lists but not in the
 * dictionaries. The field order in readMenuItem must match the writer byte for byte.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace FengShui
{
	public class MenuData
	{
		public List<MenuItem> items;
		
		public Dictionary<String, MenuItem> itemsKeyed;
		
		public MenuData ()
		{
			items = new List<MenuItem>();
			itemsKeyed = new Dictionary<string, MenuItem>();
		}
	}
	
    public class FengShuiReader : ContentTypeReader<MenuData>
    {
        protected override MenuData Read(ContentReader input, MenuData existingInstance)
        {
			MenuData data = new MenuData();
			// A count of zero yields a MenuData with empty lists.
			int count = input.ReadInt32 ();
			for(int i=0; i < count; i++)
			{
				data.items.Add(readMenuItem(input, data.itemsKeyed));
			}
			return data;
		}
		
		MenuItem readMenuItem(ContentReader input, Dictionary<String, MenuItem> itemsKeyed)
		{
			MenuItem item = new MenuItem();
			//identification
			item.name = input.ReadString();
			
			item.initialVisibility = input.ReadBoolean();
			item.visible = item.initialVisibility;
			item.enabled = input.ReadBoolean();
			item.mask = input.ReadBoolean();
			item.allowFocus = input.ReadBoolean();
			item.scrolling = input.ReadBoolean();
			// The type and transition styles are stored as 16-bit values and cast to their enums
			// with no range check.
			item.type = (MenuItemType)input.ReadInt16 ();
			item.text_key = input.ReadString();
			
			//flags
			item.isHidden = !item.visible;
						 
			//animation
			item.trans_in = (TransitionStyle)input.ReadInt16 ();
			item.trans_in_delay = input.ReadInt64 ();
			item.trans_in_duration = input.ReadInt64 ();
			item.trans_out = (TransitionStyle)input.ReadInt16 ();
			item.trans_out_delay = input.ReadInt64 ();
			item.trans_out_duration = input.ReadInt64 ();
			item.bounce_amt = input.ReadInt16 ();
			item.isAnimating = input.ReadBoolean ();
			item.anim_delay = input.ReadInt32 ();
			item.anim_speed = input.ReadInt32 ();
			item.rotation_speed = input.ReadInt32 ();

			//navigation
			item.nav_up = input.ReadString();
			item.nav_right = input.ReadString ();
			item.nav_down = input.ReadString ();
			item.nav_left = input.ReadString ();
			item.nav_select = input.ReadString ();
			item.softkey1 = input.ReadString();
			item.softkey2 = input.ReadString();
			
			//positioning
			item.placement_x = input.ReadInt32 ();
			item.x = item.placement_x;
			item.placement_y = input.ReadInt32 ();
			item.y = item.placement_y;
			item.placement_width = input.ReadInt32 ();
			item.placement_height = input.ReadInt32 ();
			item.alignment = (Alignment)input.ReadInt16 ();
			item.anchor = input.ReadInt16 ();
			item.rotation = input.ReadInt32 ();
			item.initial_rotation = item.rotation;
			item.isPriceless = input.ReadBoolean ();
			
			//visuals
			item.color = readColor(input);
			item.img_name = input.ReadString ();
			
			//read in child items
			int childCount = input.ReadInt32 ();
			for(int i=0; i < childCount; i++)
			{
				// Children are read recursively before the parent is added to itemsKeyed, so a
				// child is keyed first, and a parent that shares a child's name is left out.
				MenuItem child = readMenuItem(input, itemsKeyed);
				child.parent = item;
				item.children.Add (child);
				if(!item.childrenKeyed.ContainsKey(child.name))
				{
					item.childrenKeyed.Add (child.name, child);
				}
			}
			
			if(!itemsKeyed.ContainsKey(item.name))
			{
				itemsKeyed.Add (item.name, item);
			}
			
			return item;
		}
		
		/// <summary>
		/// Extract color components from binary and convert them to a
		/// Color
		/// </summary>
		/// <param name="input"></param>
		/// <returns></returns>
		Color readColor(ContentReader input)
		{
			// The int is laid out as ARGB. For example, 0x80FF0000 gives alpha 128, red 255, green
			// 0 and blue 0; the shift sign-extends, but the 0xff mask keeps alpha in 0-255.
			int rgba = input.ReadInt32 ();
			byte red = (byte)((rgba >> 16) & 0xff);
			byte green = (byte)((rgba >> 8) & 0xff);
			byte blue = (byte)(rgba & 0xff);
			byte alpha = (byte)((rgba >> 24) & 0xff);
			return new Color(red, green, blue, alpha);
		}
    }
}
