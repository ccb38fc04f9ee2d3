// Stand-in for UnityEngine.AnimationState: one clip on an Animation, with its time, speed and whether it plays.
namespace UnityEngine
{
	public class AnimationState
	{
		internal readonly AnimationClip _Clip;
		internal readonly string _Name;
		internal bool _bEnabled;

		internal AnimationState(AnimationClip clip, string name)
		{
			_Clip = clip;
			_Name = name;
			wrapMode = (object)clip != null ? clip.wrapMode : WrapMode.Default;
			speed = 1f;
		}

		public string name
		{
			get { return _Name; }
		}

		public AnimationClip clip
		{
			get { return _Clip; }
		}

		/// <summary>Whether the state is playing.</summary>
		public bool enabled
		{
			get { return _bEnabled; }
			set { _bEnabled = value; }
		}

		public float length
		{
			get { return (object)_Clip != null ? _Clip._Length : 0f; }
		}

		public float time { get; set; }
		public float speed { get; set; }
		public WrapMode wrapMode { get; set; }
	}
}
