using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace SkinnedModel
{
    /// <summary>
    /// A collection of keyframes is grouped together into a clip representing
    /// a complete animation. In addition to the keyframes, we also record the duration.
    /// </summary>
    public class AnimationClip
    {
        public AnimationClip(TimeSpan duration, List<Keyframe> keyframes)
		{
			Duration = duration;
			Keyframes = keyframes;
		}
		
		/// <summary>
		/// The private parameterless constructor and private setters let the content serializer
		/// create instances and fill the [ContentSerializer] properties.
		/// </summary>
		private AnimationClip()
		{
			
		}
		
		/// <summary>
		/// Total length of the animation.
		/// </summary>
		[ContentSerializer]
		public TimeSpan Duration { get; private set; }
		
		/// <summary>
		/// List of keyframes making up the animation.
		/// </summary>
		[ContentSerializer]
		public List<Keyframe> Keyframes { get; private set; }
    }
}
