// Stand-in for UnityEngine.Animation: named clips played silently; a playing state lasts its clip's length (over at the next frame for a 0 s placeholder) unless it loops.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animation : Behaviour, IEnumerable
	{
		[NonSerialized] private readonly List<AnimationState> _States = new List<AnimationState>();
		[NonSerialized] private readonly List<string> _Queue = new List<string>();
		[NonSerialized] private AnimationClip _Clip;

		internal override bool _bWantsTick
		{
			get { return true; }
		}

		/// <summary>The default clip, played by Play().</summary>
		public AnimationClip clip
		{
			get { return _Clip; }
			set { _Clip = value; }
		}

		/// <summary>The state of the clip added under that name, or null.</summary>
		public AnimationState this[string name]
		{
			get { return Find(name); }
		}

		private AnimationState Find(string name)
		{
			for (int i = 0; i < _States.Count; i++)
			{
				if (_States[i]._Name == name)
				{
					return _States[i];
				}
			}
			return null;
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			if ((object)clip == null)
			{
				Debug.LogError("AddClip: the clip is null");
				return;
			}
			RemoveClip(newName);
			_States.Add(new AnimationState(clip, newName));
		}

		public void RemoveClip(string clipName)
		{
			_States.RemoveAll(s => s._Name == clipName);
			_Queue.RemoveAll(n => n == clipName);
		}

		public AnimationClip GetClip(string name)
		{
			AnimationState state = Find(name);
			return state != null ? state._Clip : null;
		}

		/// <summary>True while any clip plays or waits in the queue.</summary>
		public bool isPlaying
		{
			get { return _Queue.Count > 0 || _States.Exists(s => s._bEnabled); }
		}

		public bool IsPlaying(string name)
		{
			AnimationState state = Find(name);
			return state != null && state._bEnabled;
		}

		/// <summary>Plays the default clip.</summary>
		public bool Play()
		{
			if ((object)_Clip == null)
			{
				return false;
			}
			if (Find(_Clip.name) == null)
			{
				_States.Add(new AnimationState(_Clip, _Clip.name));
			}
			return Play(_Clip.name);
		}

		/// <summary>Plays the named clip from its start, stopping the others.</summary>
		public bool Play(string animation)
		{
			AnimationState state = Find(animation);
			if (state == null)
			{
				Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
				return false;
			}
			foreach (AnimationState s in _States)
			{
				if (s != state)
				{
					s._bEnabled = false;
					s.time = 0f;
				}
			}
			state._bEnabled = true;
			state.time = 0f;
			return true;
		}

		/// <summary>Switches to the named clip (at once: there is no blending to show).</summary>
		public void CrossFade(string animation, float fadeLength)
		{
			AnimationState state = Find(animation);
			if (state == null)
			{
				Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
				return;
			}
			if (!state._bEnabled)
			{
				Play(animation);
			}
			else
			{
				foreach (AnimationState s in _States)
				{
					if (s != state)
					{
						s._bEnabled = false;
					}
				}
			}
		}

		/// <summary>Plays the named clip once the others finish (CompleteOthers), or now (PlayNow).</summary>
		public AnimationState PlayQueued(string animation, QueueMode queue)
		{
			AnimationState state = Find(animation);
			if (state == null)
			{
				Debug.LogWarning("The animation state " + animation + " could not be queued because it couldn't be found!");
				return null;
			}
			if (queue == QueueMode.PlayNow || !isPlaying)
			{
				state._bEnabled = true;
				state.time = 0f;
			}
			else
			{
				_Queue.Add(animation);
			}
			return state;
		}

		public void Stop()
		{
			foreach (AnimationState s in _States)
			{
				s._bEnabled = false;
				s.time = 0f;
			}
			_Queue.Clear();
		}

		public void Rewind()
		{
			foreach (AnimationState s in _States)
			{
				s.time = 0f;
			}
		}

		/// <summary>Would pose the object at the current times; nothing is drawn here.</summary>
		public void Sample()
		{
		}

		public IEnumerator GetEnumerator()
		{
			return _States.ToArray().GetEnumerator();
		}

		internal override void _Tick(float deltaTime)
		{
			foreach (AnimationState s in _States.ToArray())
			{
				if (!s._bEnabled)
				{
					continue;
				}
				float length = s.length;
				s.time += deltaTime * s.speed;
				WrapMode wrap = s.wrapMode;
				bool bEnded = s.speed >= 0f ? s.time >= length : s.time <= 0f;
				if (!bEnded)
				{
					continue;
				}
				if ((wrap == WrapMode.Loop || wrap == WrapMode.PingPong) && length > 0f)
				{
					s.time = ((s.time % length) + length) % length;
				}
				else if (wrap == WrapMode.ClampForever)
				{
					s.time = s.speed >= 0f ? length : 0f;
				}
				else if (wrap != WrapMode.Loop && wrap != WrapMode.PingPong)
				{
					s._bEnabled = false;
					s.time = 0f;
				}
			}
			if (_Queue.Count > 0 && !_States.Exists(s => s._bEnabled))
			{
				string next = _Queue[0];
				_Queue.RemoveAt(0);
				AnimationState state = Find(next);
				if (state != null)
				{
					state._bEnabled = true;
					state.time = 0f;
				}
			}
		}

		internal override void _CopyFrom(Object source, Func<object, object> remap)
		{
			Animation src = (Animation)source;
			_Clip = (AnimationClip)remap(src._Clip);
			foreach (AnimationState s in src._States)
			{
				AnimationState copy = new AnimationState((AnimationClip)remap(s._Clip), s._Name);
				copy.speed = s.speed;
				copy.wrapMode = s.wrapMode;
				_States.Add(copy);
			}
		}
	}
}
