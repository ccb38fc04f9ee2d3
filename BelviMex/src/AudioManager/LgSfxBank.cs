/*
 * An abstract component that switches itself off on Start and defines the serializable per-sound
 * settings a channel clones and then fills with cutoff, age and randomized final volume and pitch.
 */
using System;
using UnityEngine;
using BelviMex.CoreClasses;


namespace BelviMex.AudioManager
{
	// LgSfxBank acts as a collection of sounds and
	// is not  meant to be played with
	public abstract class LgSfxBank : MonoBehaviour
	{
		void Start()
		{
			enabled = false;
		}

		[Serializable]
		public class SfxSettings
		{
			public AudioClip thisClip;
			public int Priority;

			public float Volume = 1.0f;
			public float VolumeRandom = 0.100f;
			public float Pitch = 1.0f;
			public float PitchRandom = 0.1f;
			public bool Loop;
			public float FadeOutLength = 0.1f;
			
			internal float AudioCutoff;
			internal bool bWasInterrupted;
			internal float age;
			
			internal float finalVolume = 1.0f;
			internal float finalPitch = 1.0f;

			public SfxSettings Clone()
			{
				// This is a shallow copy, so the clone shares the same AudioClip.
				return MemberwiseClone() as SfxSettings;
			}
		}
		
	}
}
