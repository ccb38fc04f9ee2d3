/*
 * Pools twenty audio channels made up front. Play gives the first idle channel the sound, moves it
 * to the playing list and returns its instance id, which Stop, SetVolume and AudioChannelIsPlaying
 * later resolve through the core's object lookup. Each frame the update state returns channels
 * that are back in their null state to the idle list. Loading a sound bank queues the bundle name
 * with a false flag and switches to a loading state; once every flag is true, control goes back to
 * the update state.
 */
using System;
using BelviMex.CoreClasses;
using BelviMex.AssetManager;
using System.Collections.Generic;
using BelviMex.BundleManager;
using BelviMex.CoroutineManager;
using UnityEngine;

namespace BelviMex.AudioManager
{
	internal class LgAudioManagerImplementation : ILgAudioManager
	{

		// how many channels are created
		const int MaxSimultaneousSounds = 20;
		// Threshold is the change in volume, before it stops fading.
		public const float THRESHOLD = 0.001f;
		/// <summary>
		/// Each high-frequency update of a playing channel closes this fraction of the gap to its
		/// target volume: going from 0 toward 1 it reads 0.3, then 0.51, then 0.657, and stops once
		/// within THRESHOLD.
		/// </summary>
		public const float VOLUME_CHANGE_SPEED = 0.30f;
		/// <summary>
		/// A channel entering its playing state starts silent and fades in if its age exceeds this
		/// many seconds or it loops; otherwise it starts at its target volume.
		/// </summary>
		public const float VOLUME_THRESHOLD_IN = 0.1f;

		/// <summary>
		/// These lists run in parallel: index i of each describes the same queued bundle, and a
		/// name queued twice gets two entries.
		/// </summary>
		public List<bool>  bundleHaveToBeLoaded = new List<bool>();
		public List<string> bundleNamesNeedingToBeLoaded = new List<string>();

		
		// Manages the current playing sounds
		List<LgAudioChannelFsm> _IdleAudioChannels;
		List<LgAudioChannelFsm> _PlayingAudioChannels;
		



		public LgAudioManagerImplementation(): base()
		{
			// initialize the sound objects
			_PlayingAudioChannels = new List<LgAudioChannelFsm>();
			_IdleAudioChannels = new List<LgAudioChannelFsm>();
			
			for(int i = 0; i < MaxSimultaneousSounds; i++)
			{
				_IdleAudioChannels.Add(new LgAudioChannelFsm("Channel" + i));
			}
			SwapState(new InitState());
		}


		public override void Destroy()
		{

			base.Destroy();
		}



		////


		public override int Play(LgSfxBank.SfxSettings sound)
		{
			int ret = -1;
				if(_IdleAudioChannels.Count > 0)
				{
					// Get free channel
					LgAudioChannelFsm channel = _IdleAudioChannels[0];
					// The handle is read before Play. If the sound or its clip is null, Play
					// leaves the channel in its null state and the next update returns it to the
					// idle list.
					ret = channel.InstanceId;
					_IdleAudioChannels.RemoveAt(0);

					channel.Play(sound);
					_PlayingAudioChannels.Add(channel);
				}
				else
				{
					LgBaseClass.LogError("There are no idle audio channels!");
				}

			return ret;
		}

		
		public override void Stop(int reference)
		{
			LgAudioChannelFsm audioChannelFsm = Core.TryGetObjectById<LgAudioChannelFsm>(reference) as LgAudioChannelFsm;
			// A sound that has already finished also fails this test and logs the error below; a
			// playing channel fades out over its FadeOutLength.
			if(audioChannelFsm != null && audioChannelFsm.WasDestroyed() == false && audioChannelFsm.IsPlaying())
			{ 
				// Lets let the channel, do that
				audioChannelFsm.StopSound();
			}
			else

			{
				LgBaseClass.LogError("Couldn't find audioChannelFsm, " + reference);	
			}
		}

		// Checks if the channel is playing with this ID.
		public override bool AudioChannelIsPlaying(int reference)
		{
			bool bValid = false;

			LgAudioChannelFsm audioChannelFsm = Core.TryGetObjectById<LgAudioChannelFsm>(reference) as LgAudioChannelFsm;
			if(audioChannelFsm != null && audioChannelFsm.WasDestroyed() == false && audioChannelFsm.IsPlaying())
			{ 
				bValid = true;
			}
			return bValid;
		}
		

		//Change the volume of the sound that is being played for one of the playlist objects...
		public override void SetVolume(int fsmId, float volume)
		{
			LgAudioChannelFsm audioChannelFsm = Core.TryGetObjectById<LgAudioChannelFsm>(fsmId) as LgAudioChannelFsm;
			
			// The volume becomes the channel's target, reached gradually, and replaces its random
			// volume until the sound ends.
			if(audioChannelFsm != null && audioChannelFsm.WasDestroyed() == false && audioChannelFsm.IsPlaying())
			{ 			
				// only want to change this on the current channel...
				audioChannelFsm.SetVolume(volume);
			}
		}

		///////////////

		public override void LoadSoundBankFromBundle(string bundleName)
		{
			bundleNamesNeedingToBeLoaded.Add(bundleName);
			bundleHaveToBeLoaded.Add(false);
			// While the loading state runs, the update state does not, so finished channels stay
			// out of the idle pool until every queued bank has loaded.
			SwapState(new LoadSoundBankFromBundleState());
		}

		public override bool HasLoadedAssets()
		{
            bool bLoadedAssets = true;

            // With nothing queued this returns false, so assets count as loaded only after a bank
            // is queued and every flag is true; flags [true, false] give false.
            if (bundleHaveToBeLoaded.Count > 0)
            {
                for (int i = 0; i < bundleHaveToBeLoaded.Count; ++i)
                {
                    if (bundleHaveToBeLoaded[i] == false)
                    {
                        bLoadedAssets = false;
                        return bLoadedAssets;
                    }
                }
            }
            else
            {
                bLoadedAssets = false;
            }
            return bLoadedAssets;
		}
		
		///////////////


		// InitState
		// IN: N/A
		// OUT: EaseTime 
		private class InitState : LgFsmState<LgAudioManagerImplementation>
		{
			protected override void EnterState()
			{			
				SwapState(new UpdateState());
			}
		}

		private class LoadSoundBankFromBundleState : LgFsmState<LgAudioManagerImplementation>
		{
			protected override void FrameUpdate()
			{
				// Bundles the bundle manager does not yet report loaded are skipped and tried
				// again next frame.
				for(int i = 0; i < parentFsm.bundleNamesNeedingToBeLoaded.Count; i++)
				{

					if(BundleManager.IsBundleLoaded(parentFsm.bundleNamesNeedingToBeLoaded[i]) && parentFsm.bundleHaveToBeLoaded[i] == false)
					{
						RegenerateAssetsFromBundle(parentFsm.bundleNamesNeedingToBeLoaded[i],i);
					}
				}
				if(parentFsm.HasLoadedAssets())
				{
					LgBaseClass.Log("Finishing Loading bundles");
					SwapState(new UpdateState());
				}
			}
			

			protected void RegenerateAssetsFromBundle(string bundleName, int bundleNum)
			{
				if(BundleManager.IsBundleLoaded(bundleName))
				{
					GameObject loadedObject = null;
					GameObject instantiatedObject = null;
					// An existing active object named like the bundle counts as a bank already
					// present; if there are several, the last one found wins.
					GameObject[] allObjects = GameObject.FindObjectsOfType(typeof(GameObject)) as GameObject[];
					
					//check for the existance of the object already
					for(int i = 0; i < allObjects.Length; i++)
					{
						if(allObjects[i].name == bundleName)
						{
							loadedObject = allObjects[i];
						}
					}
					
					// In the editor an existing bank object is kept; in a build it is destroyed
					// and a fresh prefab instance takes its place.
					if(LgBaseClass.IsEditor())
					{
						if(loadedObject == null)
						{
							UnityEngine.Object loadedObj = AssetManager.LoadObjectFromAssetBundle(bundleName, bundleName, typeof(GameObject));
							loadedObject = AssetManager.InstantiatePrefab(loadedObj);
						}
						else
						{
							LgBaseClass.LogWarning("Sounds_Core object is already in the scene");
						}
					}
					else
					{
						if(loadedObject != null)
						{
							LgBaseClass.LogError("Sounds_Core object is already in the scene. Please remove if not editing settings.");	
							GameObject.Destroy(loadedObject);
						}
						UnityEngine.Object loadedObj = AssetManager.LoadObjectFromAssetBundle(bundleName, bundleName, typeof(GameObject));
						loadedObject = AssetManager.InstantiatePrefab(loadedObj);
					}
					// The flag is set only when an instance exists, so a null result leaves it
					// false and the bundle is retried next frame.
					if(loadedObject != null)
					{
						BroadcastMessage(LgFsmMessages.AudioManagerMessenger.FinishedLoadingBundle.Create(bundleName),false);
						LgBaseClass.Log("Finishing loading bundle : " + bundleName);
						parentFsm.bundleHaveToBeLoaded[bundleNum]  = true;
					}
				}
			}
			
		}

		
		// UpdateState
		// IN: temp 
		// OUT: N/A
		private class UpdateState : LgFsmState<LgAudioManagerImplementation>
		{	
			protected override void FrameUpdate()
			{
				base.FrameUpdate();

				for(int i = 0; i < parentFsm._PlayingAudioChannels.Count; i++)
				{
					LgAudioChannelFsm playingChannel = parentFsm._PlayingAudioChannels[i];
					
					if(playingChannel.IsNullState())
					{
						// Remove and put back into the pool...
						parentFsm._PlayingAudioChannels.RemoveAt(i--);
						parentFsm._IdleAudioChannels.Add(playingChannel);
					}					
				}
			}
		}
	}
}
