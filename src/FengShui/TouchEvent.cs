/*
 * Records one touch sample: its position, a type matching PRESS, DRAG or RELEASE, and a time
 * value, all set by the constructor.
 */
using System.IO.IsolatedStorage;

namespace FengShui
{
	public class TouchEvent
	{
		public const int PRESS=0;
		public const int DRAG=1;
		public const int RELEASE=2;
		public int x;
		public int y;
		public int type;
		public long time;
		public TouchEvent(int x, int y, int type, long time)
		{
			this.x=x;
			this.y=y;
			this.type=type;
			this.time=time;
		}
	}
}
