/*
 * Bundles what a skinned model needs for animation: named animation clips, bind-pose and inverse
 * bind-pose matrices, and a skeleton hierarchy as integers. The properties can be set only inside
 * the class, either by the public constructor or by the content serializer.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace SkinnedModel
{
    public class SkinningData
    {
		public SkinningData(Dictionary<string, AnimationClip> animationClips, 
						List<Matrix> bindPose, 
						List<Matrix> inverseBindPose, 
						List<int> skeletonHierarchy)
		{
			// Keeps the caller's dictionary and lists by reference without copying them, so later
			// changes by the caller show through here.
			this.AnimationClips = animationClips;
			this.BindPose = bindPose;
			this.InverseBindPose = inverseBindPose;
			this.SkeletonHierarchy = skeletonHierarchy;
		}

		/// <summary>
		/// The content serializer uses this parameterless constructor and then fills the
		/// [ContentSerializer] properties through their private setters.
		/// </summary>
		private SkinningData() { }

        [ContentSerializer]
        public Dictionary<string, AnimationClip> AnimationClips { get; private set; }

        [ContentSerializer]
        public List<Matrix> BindPose { get; private set; }

        [ContentSerializer]
        public List<Matrix> InverseBindPose { get; private set; }

        [ContentSerializer]
        public List<int> SkeletonHierarchy { get; private set; }
    }
}
