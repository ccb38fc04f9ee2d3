using BelviMex.CoreClasses;
using UnityEngine;

namespace BelviMex.AudioManager
{
	/// <summary>
	/// One pooled sound channel with its own AudioSource; the null state means the channel is idle.
	/// </summary>
	public class LgAudioChannelFsm : LgPersistentFsm
	{
		const float INTERUPT_TRANSITION_SPEED = 0.15f;

		private GameObject sourceGameObject;
		private AudioSource source;
		private LgSfxBank.SfxSettings _instance;
		private bool bVolumeOverride;
		private static GameObject parent;

		public LgAudioChannelFsm(string name) : base(null)
		{
			sourceGameObject = new GameObject();
			sourceGameObject.name = name;
			source = sourceGameObject.AddComponent<AudioSource>();
			// The channel object and its shared parent outlive scene loads, so the pool stays
			// valid.
			GameObject.DontDestroyOnLoad(sourceGameObject); 

			// The parent is static and shared by every channel, so it is only created once.
			if(parent == null)
			{
				parent = new GameObject ();
				parent.name = "LgAudioManager";
				GameObject.DontDestroyOnLoad(parent);
			}

			sourceGameObject.transform.parent = parent.transform;

		}

		// Handle mute/unmute audio.
		public void Mute(bool bMute)
		{
			source.mute = bMute;
		}

		// Play a sound on this channel.
		public void Play(LgSfxBank.SfxSettings clip)
		{
			if(IsNullState() && instance != null)
			{
				if(instance.thisClip != null)
				{
					LgBaseClass.LogWarning("Why didnt this get nulled " + instance.thisClip.name);
				}
				else
				{
					LgBaseClass.LogWarning("Strange non-null sound instance!");
				}
			}

			// A channel must be idle before Play; otherwise the settings of the running sound get
			// replaced.
			LgBaseClass.DebugAssert(IsNullState(), "Don't call play on a playing channel!", 2);

			if(LgBaseClass.IsEditor())
			{
				LgBaseClass.DebugAssert(clip != null && clip.thisClip != null, "Invalid params for playing a sound", 2);
			}

			if(clip != null && clip.thisClip != null)
			{
				// The clone keeps per-play values (age, final volume, pitch) off the shared bank
				// settings.
				_instance = clip.Clone();
				
				// Setup source
				if(_instance.AudioCutoff == 0.0f && _instance.thisClip != null)
				{
					// A cut-off of 0 means "use 90% of the clip", e.g. a 2 s clip stops at 1.8 s.
					_instance.AudioCutoff = _instance.thisClip.length * 0.9f;
				}
				
				float unclampedVolume = LgRandom.RandomFloat( clip.Volume - clip.VolumeRandom, clip.Volume + clip.VolumeRandom);

				// For some reason I override the volume elsewhere (obvious from name)
				if(!bVolumeOverride)
				{
					// After SetVolume has run, the random volume is not applied; that override
					// flag is cleared when the channel stops.
					_instance.finalVolume = Mathf.Clamp(unclampedVolume , 0, 1.0f);
				}
					
				_instance.finalPitch = LgRandom.RandomFloat( clip.Pitch - clip.PitchRandom, clip.Pitch + clip.PitchRandom);
				_instance.age = 0.0f;
				
				SwapState(new PlayingState());
			}
	

		}

		public void Interrupt()
		{
			if ( IsPlaying() && IsCurrentState(typeof(PlayingState)) && !IsExitingState())
			{
				_instance.bWasInterrupted = true;
				
				// Halving the volume right away softens the cut before the terminate state halves
				// it again.
				source.volume /= 2.0f;
				
				SwapState(new TerminateState());
			}
		}

		public void Terminate()
		{
			SwapState(null);
		}

		// Stop the sound, fade out quickly. This method does not really have to be called. 
		// Use this only if you want to stop the audio fast, but than will pop.
		public void StopSound()
		{
			if(IsCurrentState(typeof(PlayingState)) && !IsStopping())
			{
				SwapState(new FadeOutState());
			}
		}

		// Only use this on sound that was just played...
		public void SetVolume(float volume)
		{
			if(_instance != null)
			{
				_instance.finalVolume = volume;
				bVolumeOverride = true;
			}
		}

		// gets the timer with % complete
		public  float GetPlaybackNormalizedTime()
		{
			// Progress runs from 0 to 1, e.g. 22050 of 44100 samples gives 0.5. This needs a sound
			// to be playing, because _instance is dereferenced.
			return source.timeSamples / (float)_instance.thisClip.samples;
		}

		// Determine's if the sound is stopping.
		public bool IsStopping()
		{
			return( IsCurrentState(typeof(FadeOutState)) || IsExitingState() || IsCurrentState(typeof(TerminateState)) );
		}

		// Determines if the audio channel is playing a sound.
		public bool IsPlaying()
		{
			// A channel counts as playing until the terminate state clears _instance on exit, even
			// while fading out.
			return _instance != null;
		}

		public LgSfxBank.SfxSettings instance
		{
			get {return _instance;}
			private set {}
		}


		public override void Destroy()
		{
			base.Destroy();
			if(sourceGameObject != null)
			{
				GameObject.Destroy( sourceGameObject );
				sourceGameObject = null;
			}
		}
		
		
		//////////
		
		public class AudioFsmState : LgFsmState<LgAudioChannelFsm>
		{
		}
		
		
		public class PlayingState : LgAudioChannelFsm.AudioFsmState
		{
			float interpValue;

			public void HfqUpdate()
			{
				// Wrap up
				if ( (parentFsm.source.clip == null || parentFsm.source.isPlaying == false))
				{
					SwapState(new TerminateState());
				}
				else
				{
					// tick
					parentFsm._instance.age += Time.deltaTime;
					
					// Volume
					if ( Mathf.Abs( parentFsm.source.volume - parentFsm._instance.finalVolume) >= LgAudioManagerImplementation.THRESHOLD )
					{

						// Each frame closes 30% of the gap to the target volume, e.g. 0 to 1 gives
						// 0.3, then 0.51. It stops once the gap is under THRESHOLD.
						parentFsm.source.volume += (parentFsm._instance.finalVolume - parentFsm.source.volume) * LgAudioManagerImplementation.VOLUME_CHANGE_SPEED;
					}

					// Autocutof
					if(parentFsm.source.loop == false && parentFsm._instance.age >= parentFsm._instance.AudioCutoff )
					{
						SwapState(new TerminateState());
					}

				}
			}
			




			protected override void EnterState()
			{
				// Setup callbacks
				SetHighFrequencyUpdateHandler( new LgFsmStateBase.UpdateHandler(HfqUpdate) );


				// Setup the audio
				parentFsm.source.clip = parentFsm._instance.thisClip;
				parentFsm.source.pitch = parentFsm._instance.finalPitch;
				
				// interrupt at the end of the sound, don't stack sounds
				if (parentFsm._instance.Loop == false && parentFsm._instance.bWasInterrupted == false)
				{	
					// The age is wound back by 0.15 s, but never below 0.
					parentFsm._instance.age = Mathf.Clamp( parentFsm._instance.age - INTERUPT_TRANSITION_SPEED, 0, parentFsm._instance.age);
				}
				
				// evil hack to set the time
				parentFsm.source.time = parentFsm._instance.age;
				parentFsm.source.loop = parentFsm._instance.Loop;
				
				// Sometimes interrupt on non noticable sounds, kind of intentional
				parentFsm.source.Play();
				parentFsm._instance.bWasInterrupted = false;
				
				// Lerp in
				if(parentFsm._instance.age > LgAudioManagerImplementation.VOLUME_THRESHOLD_IN || parentFsm._instance.Loop == true)
				{
					parentFsm.source.volume = 0.0f;
				}
				else
				{
					parentFsm.source.volume = parentFsm._instance.finalVolume;
				}
				
			}
			
		}
		
		
		//////////
		
		// IN: instance, age
		// OUT: temp
		public class FadeOutState : LgAudioChannelFsm.AudioFsmState
		{		
			float interpValue;
			float deltaTime;
			float startVolume;
			public void HfqUpdate()
			{
				
				deltaTime += Time.deltaTime;
				float currVol = parentFsm.source.volume;
				// Linear ramp from the volume at entry down to 0 over FadeOutLength seconds.
				parentFsm.source.volume = LgMath.InterpOnType(LgMath.InterpType.Linear, startVolume, 0.0f, (deltaTime/ parentFsm._instance.FadeOutLength), true);
				
				// Need this here due to rounding errors
				if(parentFsm.source.volume < 0.01f)
				{
					SwapState(new TerminateState());
				}
				
			}
			
			protected override void EnterState()
			{
				// Setup callbacks
				SetHighFrequencyUpdateHandler( new LgFsmStateBase.UpdateHandler(HfqUpdate) );
				
				deltaTime = 0;
				startVolume = parentFsm.source.volume;
			}			
		}
		
		//////////
		
		
		public class TerminateState : LgAudioChannelFsm.AudioFsmState
		{
			public bool bWasInterrupted;
			public void HfqUpdate()
			{

				// Halves the volume every frame while the terminate state is still active.
				parentFsm.source.volume /= 2.0f;
			}

			protected override void EnterState()
			{
				// Setup callbacks
				SetHighFrequencyUpdateHandler( new LgFsmStateBase.UpdateHandler(HfqUpdate) );

				parentFsm.source.volume /= 2.0f;
				// Lets skip a frame, allows a voluume to fade to zero
				SwapState(null);
			}
			
			protected override void ExitState()
			{
				if(parentFsm._instance != null)
				{
					if(parentFsm._instance.bWasInterrupted)
					{

					}
					// Clearing _instance is what makes IsPlaying false and lets the manager pool
					// the channel again.
					parentFsm._instance = null;
					parentFsm.bVolumeOverride = false;
				}
				
				
				parentFsm.source.Stop();
				parentFsm.source.clip = null;

				
			}
		}
		

		
	}
}
