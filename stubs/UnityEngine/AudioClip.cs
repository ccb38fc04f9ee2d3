// Stand-in for UnityEngine.AudioClip: a sound's length (no samples are kept; a placeholder clip lasts 0 s unless StandInEngine.SetClipLength says otherwise).
using System;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		internal const int _Frequency = 44100;
		[NonSerialized] internal float _Length;

		internal AudioClip()
		{
		}

		public float length
		{
			get { return _Length; }
		}

		/// <summary>Sample frames in the clip, at 44.1 kHz.</summary>
		public int samples
		{
			get { return (int)(_Length * _Frequency); }
		}

		internal override void _CopyFrom(Object source, Func<object, object> remap)
		{
			_Length = ((AudioClip)source)._Length;
		}
	}
}
