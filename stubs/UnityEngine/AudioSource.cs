// Stand-in for UnityEngine.AudioSource: plays a clip silently; isPlaying lasts the clip's length (over at the next frame for a 0 s placeholder) unless looping.
using System;

namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		[NonSerialized] private AudioClip _Clip;
		[NonSerialized] private bool _bPlaying;
		[NonSerialized] private float _Time;
		[NonSerialized] private bool _bLoop;
		[NonSerialized] private bool _bMute;
		[NonSerialized] private float _Pitch = 1f;
		[NonSerialized] private float _Volume = 1f;

		internal override bool _bWantsTick
		{
			get { return true; }
		}

		public AudioClip clip
		{
			get { return _Clip; }
			set { _Clip = value; }
		}

		public bool isPlaying
		{
			get { return _bPlaying; }
		}

		public bool loop
		{
			get { return _bLoop; }
			set { _bLoop = value; }
		}

		public bool mute
		{
			get { return _bMute; }
			set { _bMute = value; }
		}

		public float pitch
		{
			get { return _Pitch; }
			set { _Pitch = value; }
		}

		public float volume
		{
			get { return _Volume; }
			set { _Volume = Mathf.Clamp01(value); }
		}

		/// <summary>Playback position in seconds.</summary>
		public float time
		{
			get { return _Time; }
			set { _Time = Math.Max(0f, value); }
		}

		/// <summary>Playback position in sample frames.</summary>
		public int timeSamples
		{
			// Counts at a fixed 44.1 kHz in this stub, while Unity uses the clip's own frequency.
			get { return (int)(_Time * AudioClip._Frequency); }
		}

		public void Play()
		{
			if ((object)_Clip == null || _Clip._bDestroyed)
			{
				return;
			}
			_bPlaying = true;
			_Time = 0f;
		}

		public void Stop()
		{
			_bPlaying = false;
			_Time = 0f;
		}

		internal override void _Tick(float deltaTime)
		{
			if (!_bPlaying)
			{
				return;
			}
			float length = (object)_Clip != null && !_Clip._bDestroyed ? _Clip._Length : 0f;
			// A negative pitch moves time forward here just as a positive one does, unlike Unity,
			// where it plays the clip backwards.
			_Time += deltaTime * Math.Abs(_Pitch);
			if (_Time >= length)
			{
				if (_bLoop && length > 0f)
				{
					_Time %= length;
				}
				else if (!_bLoop)
				{
					_bPlaying = false;
					_Time = 0f;
				}
				else
				{
					_Time = 0f;
				}
			}
		}

		internal override void _CopyFrom(Object source, Func<object, object> remap)
		{
			AudioSource src = (AudioSource)source;
			_Clip = (AudioClip)remap(src._Clip);
			_bLoop = src._bLoop;
			_bMute = src._bMute;
			_Pitch = src._Pitch;
			_Volume = src._Volume;
		}
	}
}
