using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace SkinnedModel
{
    /// <summary>
    /// Describes the position of a single bone at a single point in time.
    /// </summary>
    public class Keyframe
    {
		public Keyframe(int bone, TimeSpan time, Matrix transform)
		{
			Bone = bone;
			Time = time;
			Transform = transform;
		}
		
		/// <summary>
		/// The private parameterless constructor and private setters let the content serializer
		/// create instances and fill the [ContentSerializer] properties.
		/// </summary>
		private Keyframe()
		{
			
		}
		
		/// <summary>
		/// Index of the animated bone, into SkinningData's bone-indexed lists.
		/// </summary>
		[ContentSerializer]
		public int Bone { get; private set; }
		
		/// <summary>
		/// Time offset from the start of the animation.
		/// </summary>
		[ContentSerializer]
		public TimeSpan Time { get; private set; }
		
		/// <summary>
		/// Bone transform for this keyframe.
		/// </summary>
		[ContentSerializer]
		public Matrix Transform { get; private set; }
    }
}
