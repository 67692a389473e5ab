using System;
using System.Collections.Generic;

namespace FengShui
{
	/// <summary>
	/// Stack calls on the list of previous menus, which stays a list so that it can be drawn
	/// oldest first.
	/// </summary>
	public static class MenuStack
	{
		/// <summary>
		/// Adds a menu at the end, the top of the stack
		/// </summary>
		public static void Push(this List<Menu> menus, Menu menu)
		{
			menus.Add(menu);
		}
		
		/// <summary>
		/// Removes and returns the last menu, the top of the stack
		/// </summary>
		public static Menu Pop(this List<Menu> menus)
		{
			Menu menu = menus[menus.Count - 1];
			menus.RemoveAt(menus.Count - 1);
			return menu;
		}
	}
}
