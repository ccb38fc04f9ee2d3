// Stand-in for UnityEngine.AnimationClip: an animation's length and wrap mode (a placeholder clip lasts 0 s unless StandInEngine.SetClipLength says otherwise).
using System;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		[NonSerialized] internal float _Length;
		[NonSerialized] private WrapMode _WrapMode = WrapMode.Default;

		public AnimationClip()
		{
		}

		public float length
		{
			get { return _Length; }
		}

		public WrapMode wrapMode
		{
			get { return _WrapMode; }
			set { _WrapMode = value; }
		}

		internal override void _CopyFrom(Object source, Func<object, object> remap)
		{
			AnimationClip src = (AnimationClip)source;
			_Length = src._Length;
			_WrapMode = src._WrapMode;
		}
	}
}
