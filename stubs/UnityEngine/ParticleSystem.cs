// Stand-in for UnityEngine.ParticleSystem: emitter settings kept; Play runs for the start delay plus the duration (0 s for a blank one), so it stops by itself.
using System;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		[NonSerialized] private bool _bPlaying;
		[NonSerialized] private float _Time;
		[NonSerialized] internal float _Duration;

		public int emissionRate { get; set; } = 10;
		public bool enableEmission { get; set; } = true;
		public int maxParticles { get; set; } = 1000;
		public float playbackSpeed { get; set; } = 1f;
		public float startDelay { get; set; }
		public float startSize { get; set; } = 1f;

		internal override bool _bWantsTick
		{
			get { return true; }
		}

		public bool isStopped
		{
			get { return !_bPlaying; }
		}

		public void Play()
		{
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
			_Time += deltaTime * playbackSpeed;
			if (_Time >= startDelay + _Duration)
			{
				_bPlaying = false;
				_Time = 0f;
			}
		}

		internal override void _CopyFrom(Object source, Func<object, object> remap)
		{
			_Duration = ((ParticleSystem)source)._Duration;
		}
	}
}
