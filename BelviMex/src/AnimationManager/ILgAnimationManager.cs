using System;

using UnityEngine;

using BelviMex.CoreClasses;

namespace BelviMex.AnimationManager
{
	/// <summary>
	/// An LgAnimationBank can (should be) used with the specific implementation to aide with where animations are stored and accessed.
	/// </summary>
	public abstract partial class LgAnimationBank : MonoBehaviour
	{
		/// <summary>
		/// Per-clip play settings, editable in the Inspector.
		/// </summary>
		[Serializable]
		public class AnimationSettings
		{
			// default settings:
			public AnimationClip clip;
			public bool 		playInReverse = false;
			public int 			fps = 24; 			// frame rate that this animation is supposed to play at
			public float 		absoluteLength = 1f; 	// in seconds, how long should the animation play for total
			public float		playSpeed = 1f; 		// play speed, 1 being normal, 0.5 being double time, 2 being half
			
			/// <summary>
			/// Shallow copy: the clone shares the same AnimationClip reference.
			/// </summary>
			public AnimationSettings Clone()
			{
				return this.MemberwiseClone() as AnimationSettings;
			}
		}
		protected LgAnimationBank() {}

		/// <summary>
		/// Disabled at start so its update never runs. The settings it holds stay readable.
		/// </summary>
		private void Start()
		{
			// turn off immediately - this only serves as a storage class
			enabled = false;
		}
	}
	
	/// <summary>
	/// An ILgAnimationManager plays and tracks animations on game objects.  
	/// </summary>
	public abstract class ILgAnimationManager : LgCoreManagerFsm
	{
	    /// <summary>
	    /// Registers the default implementation only when no manager is registered yet, so one
	    /// registered earlier takes precedence.
	    /// </summary>
	    public static void Load()
	    {
	        // slip in default auto-sleepers as needed
	        if (LgCoreLoader.GetCore().TryGetManager<ILgAnimationManager>() == null)
	        {
	            LgAnimationManagerImplementation animMan = new LgAnimationManagerImplementation();
	            LgCoreLoader.GetCore().RegisterManager(animMan);
	        }
	    }

		//--------------
		// Public interface:
		public abstract AnimationClip PlayAnimation(GameObject goObject, LgAnimationBank.AnimationSettings settings, bool bStopCurrent = false, bool bPlayedQueued = false, bool playBackwards = false, bool destroyParent = false);
		public abstract void SetAnimPlaySpeed(GameObject goObject, LgAnimationBank.AnimationSettings settings, float speed);
		public abstract AnimationClip ReverseIfPlayingOrPlayNewAnim(GameObject goObject, LgAnimationBank.AnimationSettings newAnimSettings);
		
		// returns true if info about the animation has changed so it could/should be played immediately 
		public abstract bool AddRandomOffset(GameObject goObject, AnimationClip thisClip);

		public abstract void StopAllAnimations(GameObject goObject);

		public abstract AnimationClip PlayCrossfadeAnimation(GameObject goObject, LgAnimationBank.AnimationSettings settings, float fadeLength = 0.5f);

		public abstract void WaitOnAnimationComplete(int receiverId, GameObject goObject, string clipName);
	    
	    protected ILgAnimationManager() {}
	}
}
