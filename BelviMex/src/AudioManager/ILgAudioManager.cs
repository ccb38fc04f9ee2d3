using BelviMex;
using BelviMex.CoreClasses;
using BelviMex.AssetManager;
using UnityEngine;

namespace BelviMex.AudioManager
{
	//
	// Interface
	//
	public abstract class ILgAudioManager : LgCoreManagerFsm
	{
		// Plays a sound or a music file from a folder
		public abstract int Play(LgSfxBank.SfxSettings sound);

		// Stops a sound
		public abstract void Stop(int reference);

		// Is the audio player playing this references sound?
		public abstract bool AudioChannelIsPlaying(int reference);

		//preload audio
		public abstract void LoadSoundBankFromBundle(string bundleName);

		// Change the playback volume of a sound that is already playing.
		public abstract void SetVolume(int fsmId, float volume);

		public abstract bool HasLoadedAssets();

		protected ILgAudioManager() { }

		/// <summary>
		/// Creates and registers the manager only once; later calls do nothing.
		/// </summary>
		public static void Load()
		{
			if(LgCoreLoader.GetCore().TryGetManager<ILgAudioManager>() == null) 
			{   
				LgAudioManagerImplementation audioManager = new LgAudioManagerImplementation();
				LgCoreLoader.GetCore().RegisterManager(audioManager);
			}
		}

	}
}
