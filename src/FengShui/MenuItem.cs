using System;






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
}
