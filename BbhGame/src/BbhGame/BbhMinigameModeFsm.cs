/*
 * Runs one minigame session from bundle download to payout and teardown, as a chain of states that
 * each swap in the next one. The constructor registers the instance as Bbh.MiniGameModeFsm, picks
 * the gun and, after a one-second delay, starts LoadMiniGameBundleState. That state polls the
 * bundle loads every frame. InitState then builds the environment, player, gun, target pools, the
 * per-type sub-FSM and the HUD, and MinigameIntroState waits for IntroFinished before PlayingState
 * adds up play time until MiniGameEnd arrives. MiniGameReportState scores the run, pays or records
 * it and shows the results and a popup, and LeaveModeState unloads the bundle and calls Destroy.
 * During play, other FSMs call the public methods, which update the shared Bbh.CurrentMinigame
 * counters and the target pools held on this instance.
 */
using UnityEngine;
using BelviMex;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmHelperStates;
using System.Collections.Generic;

namespace BbhGame
{
  // Finite State Machine for BbhMinigameModeFsm
	public class BbhMinigameModeFsm : LgFsm
	{
		/// <summary>
		/// When true, the report stores the score in SafariProgress at the current hunt index
		/// instead of sending cash to the server.
		/// </summary>
		private bool _bIsSafari;
		/// <summary>
		/// InitState fills at most one of these sub-FSM fields, the one matching
		/// Bbh.CurrentMinigame.MinigameType, and the others stay null. TargetObjectHit only calls
		/// the field for the current type.
		/// </summary>
		private BbhMiniGame_PappysGameFsm _PappysGameFsm;
		private BbhMiniGame_DuckHunterGameFsm _DuckHuntGameFsm;
		private BbhMiniGame_TireFireGameFsm _TireFireGameFsm;
		private BbhMiniGame_SodaPultFsm _SodaPultGameFsm;
		private BbhMiniGame_NightOfTheGnomesFsm _NightOfTheGnomesFsm;
		/// <summary>
		/// Set in LoadMiniGameBundleState.EnterState and used again by LeaveModeState to unload the
		/// same bundle.
		/// </summary>
		private string _MiniGameBundleName;
		/// <summary>
		/// Wrapper root of the instantiated environment prefab, assigned in InstantiatePrefabs.
		/// </summary>
		private GameObject _MinigameEnvironment;
		/// <summary>
		/// Wrapper root of the instantiated "Player" prefab. SetPlayerAvatar reparents it under
		/// _PlayerContainer.
		/// </summary>
		private GameObject _PlayerAvatar;
		/// <summary>
		/// Found by UID while the environment entry is instantiated, so it is only valid after
		/// InstantiatePrefabs has run.
		/// </summary>
		private GameObject _PlayerContainer;
		/// <summary>
		/// Prefab template the targets pool clones. Its layer is set to "Minigame_Target" before
		/// the pool is built.
		/// </summary>
		private GameObject _TargetObject;
		private GameObject _TargetHitEffect;
		/// <summary>
		/// Null until InitState creates it, so AllTargetsDestroyed and AlmostAllTargetsDestroyed
		/// must not be called before then, while GetTargetFromPool returns null.
		/// </summary>
		public LgGameObjectPool _TargetsPool;
		/// <summary>
		/// Pool of hit effects that TargetObjectHit draws from and positions at the target that was
		/// hit.
		/// </summary>
		private LgGameObjectPool _TargetsHitPool;
		/// <summary>
		/// Camera found under the player avatar by SetPlayerAvatar. SetCamFOV needs it.
		/// </summary>
		private Camera _MinigameCamera;
		/// <summary>
		/// Set through SkipMiniGame. MiniGameReportState reads it to skip the results screen and
		/// popup and go straight to Leave.
		/// </summary>
		private bool _SkipMiniGame;
		private bool _MiniGameStarted;
		/// <summary>
		/// Multi-hit tallies that CountMultiHitScore fills and GetMultiHtTotalScore turns into
		/// bonus points. Each instance starts them at zero.
		/// </summary>
		private int doubleHitCount;
		private int tripleHitCount;
		private int quadrupleHitCount;
		private int megaHitCount;
		private int ultraHitCount;
		private int tacularHitCount;
		/// <summary>
		/// Wrapper roots created by InstantiatePrefabs. Destroy calls Object.Destroy on each one
		/// that is still alive.
		/// </summary>
		private List<GameObject> _DestroyList = new List<GameObject>();
		/// <summary>
		/// Asset name mapped to bundle name. It is filled and emptied inside one InstantiatePrefabs
		/// call, and the Clear matters because Dictionary.Add throws on a duplicate key if the
		/// entries were left behind.
		/// </summary>
		private Dictionary<string, string> _AssetsToInstantiate_Dict = new Dictionary<string, string>();
		private float _MiniGameMaxTime = 30f;
		private List<BelviMex.AudioManager.LgSfxBank.SfxSettings> _TargetsHitSoundBank = new List<BelviMex.AudioManager.LgSfxBank.SfxSettings>();
		private List<GameObject> _TargetLocationContainer = new List<GameObject>();

		/// <summary>
		/// When a minigame mode FSM is already registered globally, the constructor does nothing:
		/// no gun is set and no state is swapped in, so this instance stays idle.
		/// </summary>
		public BbhMinigameModeFsm(bool bIsSafari = false)
		{
			// The registration is cleared again in Destroy, which lets the next session's
			// constructor go through.
			if (Bbh.MiniGameModeFsm == null)
			{
				Bbh.MiniGameModeFsm = this;
				_bIsSafari = bIsSafari;

				// Pick the weapon used by this minigame
				switch (Bbh.CurrentMinigame.MinigameType)
				{
					// Pappys, ShootingShack and TireFire use the player's primary weapon.
					// DuckHunt, SodaPult and NightOfTheGnomes use the secondary one.
					case ActivityType.Minigame_Pappys:
						Bbh.CurrentGun = Bbh.CurrentPlayer.GetOurGunById(Bbh.CurrentPlayer.PrimaryWeaponId);
						break;
					case ActivityType.Minigame_DuckHunt:
						Bbh.CurrentGun = Bbh.CurrentPlayer.GetOurGunById(Bbh.CurrentPlayer.SecondaryWeaponId);
						break;
					case ActivityType.Minigame_SodaPult:
						Bbh.CurrentGun = Bbh.CurrentPlayer.GetOurGunById(Bbh.CurrentPlayer.SecondaryWeaponId);
						break;
					case ActivityType.Minigame_NightOfTheGnomes:
						Bbh.CurrentGun = Bbh.CurrentPlayer.GetOurGunById(Bbh.CurrentPlayer.SecondaryWeaponId);
						break;
					case ActivityType.Minigame_ShootingShack:
						Bbh.CurrentGun = Bbh.CurrentPlayer.GetOurGunById(Bbh.CurrentPlayer.PrimaryWeaponId);
						break;
					case ActivityType.Minigame_TireFire:
						Bbh.CurrentGun = Bbh.CurrentPlayer.GetOurGunById(Bbh.CurrentPlayer.PrimaryWeaponId);
						break;
					default:
						// An unlisted type only asserts. Bbh.CurrentGun is left as it was, and the
						// state machine still starts below.
						LgBaseClass.DebugAssert(false, "Add support for this minigame type: " + Bbh.CurrentMinigame.MinigameType);
						break;
				}

				// Bundle loading begins after a one-second delay.
				SwapState(new DelaySwapState(new LoadMiniGameBundleState(), 1f));
			}
		}

		public bool IsSafari()
		{
			return _bIsSafari;
		}

		/// <summary>
		/// Works in two passes. The first pass runs the per-type reaction and decides whether the
		/// hit counts, since hits on the Pappy model in Pappys or the spinning rim in TireFire only
		/// play sounds. The second pass updates counters, recycles the target and places a hit
		/// effect. TargetHitCount grows on every counted hit, but AccuracyTargetsHit grows only
		/// when alreadyHitTarget is false. For example, one target hit twice with the flag true the
		/// second time yields TargetHitCount 2 and AccuracyTargetsHit 1.
		/// </summary>
		public void TargetObjectHit(GameObject _target, bool alreadyHitTarget)
		{
			bool bCountsAsTarget = true;
			LgBaseClass.LogError("shooting target " + _target.name);

			switch (Bbh.CurrentMinigame.MinigameType)
			{
				case ActivityType.Minigame_Pappys:
					if (_target.name.Contains("PappyFbx"))
					{
						bCountsAsTarget = false;
						_PappysGameFsm.PlayHitPappySfx();
					}
					else
					{
						_PappysGameFsm.PlayPappyReactionSfx();
					}
					break;
				case ActivityType.Minigame_DuckHunt:
					// Each duck hit also advances the DuckHunt sub-FSM's tier count before the
					// shared counters are touched.
					_DuckHuntGameFsm.AddTierCount();
					break;
				case ActivityType.Minigame_NightOfTheGnomes:
					break;
				case ActivityType.Minigame_ShootingShack:
					break;
				case ActivityType.Minigame_SodaPult:
					break;
				case ActivityType.Minigame_TireFire:
					if (_target.name.Contains("SpinningRim"))
					{
						bCountsAsTarget = false;
						_TireFireGameFsm.PlayRimGettingHit();
					}
					break;
				default:
					LgBaseClass.DebugAssert(false, "Add support for this minigame type: " + Bbh.CurrentMinigame.MinigameType.ToString());
					break;
			}

			if (bCountsAsTarget)
			{
				if (!alreadyHitTarget)
				{
					Bbh.CurrentMinigame.AccuracyTargetsHit++;
				}
				Bbh.CurrentMinigame.TargetHitCount++;

				// Position and transform are read before the target goes back to the pool, so the
				// effect uses the target's state at the moment of the hit.
				Vector3 hitPosition = _target.transform.position;
				Transform targetTransform = _target.transform;
				GameObject hitEffect = null;

				switch (Bbh.CurrentMinigame.MinigameType)
				{
					case ActivityType.Minigame_Pappys:
						_TargetsPool.ReturnElement(_target);
						hitEffect = _TargetsHitPool.UseElement();
						_PappysGameFsm.PlayTargetHitSfx();
						break;
					case ActivityType.Minigame_DuckHunt:
						// DuckHunt removes the target from its own spawned list before returning
						// it to the pool, so the sub-FSM stops tracking the object the pool may
						// hand out again.
						_DuckHuntGameFsm.RemoveTargetObjectFromSpawnedList(_target);
						_TargetsPool.ReturnElement(_target);
						hitEffect = _TargetsHitPool.UseElement();
						_DuckHuntGameFsm.PlayTargetHitSfx();
						break;
					case ActivityType.Minigame_TireFire:
						_TargetsPool.ReturnElement(_target);
						hitEffect = _TargetsHitPool.UseElement();
						break;
					// NightOfTheGnomes targets are counted but not returned to the pool, and no
					// hit effect is drawn, so hitEffect stays null.
					case ActivityType.Minigame_NightOfTheGnomes:
						break;
					case ActivityType.Minigame_SodaPult:
						_TargetsPool.ReturnElement(_target);
						hitEffect = _TargetsHitPool.UseElement();
						_SodaPultGameFsm.PlayTargetHitSfx();
						break;
					case ActivityType.Minigame_ShootingShack:
						_TargetsPool.ReturnElement(_target);
						hitEffect = _TargetsHitPool.UseElement();
						break;
					default:
						LgBaseClass.DebugAssert(false, "Add support for this minigame type: " + Bbh.CurrentMinigame.MinigameType.ToString());
						break;
				}

				// This is skipped for NightOfTheGnomes and for any case where the pool handed back
				// null.
				if (hitEffect != null)
				{
					hitEffect.transform.position = hitPosition;
					// Gives each effect a random rotation of 0 to 359 degrees about its own up
					// axis, centred on the hit point.
					float randomAngle = LgRandom.RandomFloat(0f, 359f);
					hitEffect.transform.RotateAround(hitPosition, hitEffect.transform.up, randomAngle);
					// Parented to the target's parent, so the effect shares the target's space
					// instead of following the pooled target object.
					hitEffect.transform.parent = targetTransform.parent;
				}
			}
		}

		/// <summary>
		/// Counts of 1 or less are ignored, 2 through 6 each have their own tally, and anything
		/// from 7 up goes to the tacular tally. For example, hitCount 9 adds one tacular hit and
		/// scores the same bonus as 7.
		/// </summary>
		public void CountMultiHitScore(int hitCount)
		{
			if (hitCount > 1)
			{
				switch (hitCount)
				{
					case 2:
						doubleHitCount++;
						break;
					case 3:
						tripleHitCount++;
						break;
					case 4:
						quadrupleHitCount++;
						break;
					case 5:
						megaHitCount++;
						break;
					case 6:
						ultraHitCount++;
						break;
					default:
						tacularHitCount++;
						break;
				}
			}
		}

		/// <summary>
		/// True when 0 or 1 pooled targets are still active, so it also holds once every target is
		/// gone.
		/// </summary>
		public bool AlmostAllTargetsDestroyed()
		{
			bool bAlmostAllDestroyed = false;
			if (_TargetsPool.GetActiveCount() <= 1)
			{
				bAlmostAllDestroyed = true;
			}
			return bAlmostAllDestroyed;
		}

		public void SkipMiniGame()
		{
			_SkipMiniGame = true;
		}

		/// <summary>
		/// True only when no pooled target is active.
		/// </summary>
		public bool AllTargetsDestroyed()
		{
			bool bAllDestroyed = false;
			if (_TargetsPool.GetActiveCount() == 0)
			{
				bAllDestroyed = true;
			}
			return bAllDestroyed;
		}

		/// <summary>
		/// Returns null until InitState has created the pool, and otherwise returns whatever
		/// UseElement hands out.
		/// </summary>
		public GameObject GetTargetFromPool()
		{
			GameObject target = null;
			if (_TargetsPool != null)
			{
				target = _TargetsPool.UseElement();
			}
			return target;
		}

		/// <summary>
		/// The null check uses Unity's overloaded comparison, so an avatar that has been destroyed
		/// comes back as a real null.
		/// </summary>
		public GameObject GetAvatar()
		{
			GameObject avatar = null;
			if (_PlayerAvatar != null)
			{
				avatar = _PlayerAvatar;
			}
			return avatar;
		}

		/// <summary>
		/// Like GetAvatar, this returns null both before SetPlayerAvatar runs and after the camera
		/// object is destroyed.
		/// </summary>
		public Camera GetMinigameCamera()
		{
			Camera minigameCamera = null;
			if (_MinigameCamera != null)
			{
				minigameCamera = _MinigameCamera;
			}
			return minigameCamera;
		}

		public void StartMiniGameTimer()
		{
			_MiniGameStarted = true;
		}

		public GameObject Get_PlayerContainer()
		{
			GameObject playerContainer = null;
			if (_PlayerContainer != null)
			{
				playerContainer = _PlayerContainer;
			}
			return playerContainer;
		}

		/// <summary>
		/// Teardown runs in this order: base cleanup, environment and player wrappers, any live
		/// hunt instance FSM, the global registration, the asset notice, both pools, and finally a
		/// ScreenClosed broadcast under this FSM's default name so listeners learn the mode has
		/// closed.
		/// </summary>
		public override void Destroy()
		{
			base.Destroy();

			for (int i = 0; i < _DestroyList.Count; i++)
			{
				if (_DestroyList[i] != null)
				{
					Object.Destroy(_DestroyList[i]);
				}
			}

			// A hunt instance FSM that is still alive is destroyed too, and the reference is
			// cleared so the hunt data holds no destroyed FSM.
			if (Bbh.CurrentHunt.HuntInstanceFsm != null && !Bbh.CurrentHunt.HuntInstanceFsm.WasDestroyed())
			{
				Bbh.CurrentHunt.HuntInstanceFsm.Destroy();
				Bbh.CurrentHunt.HuntInstanceFsm = null;
			}

			// Clearing the global here is what lets a later BbhMinigameModeFsm constructor
			// register and start a new session.
			Bbh.MiniGameModeFsm = null;
			_DestroyList.Clear();
			// Runs after the wrappers are destroyed, so the asset manager is told only once the
			// instantiated objects are gone.
			AssetManager.NotifyAssetsDeleted();

			if (_TargetsPool != null)
			{
				_TargetsPool.Destroy();
			}
			if (_TargetsHitPool != null)
			{
				_TargetsHitPool.Destroy();
			}

			BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(LgObject.GetDefaultName<BbhMinigameModeFsm>(), false));
		}

		#region State Implementations

		/**
		  Helper class for BbhMinigameModeFsm states to derive from.
		  */
		private class BaseState : LgFsmState<BbhMinigameModeFsm>
		{
            protected void SetCamFOV()
            {
                float aspectRatio = ((float)Screen.width) / ((float)Screen.height);
                // Field of view grows as the screen gets narrower than 16:9 and shrinks as it gets
                // wider, at 20 degrees per unit of aspect ratio. At 1.7777 it is 33, at 4:3
                // (1.3333) it is about 41.9, and at 21:9 (2.3333) it is about 21.9. It needs
                // _MinigameCamera, so it can only run after SetPlayerAvatar.
                parentFsm._MinigameCamera.fieldOfView = 33.0f + (20) * (1.7777f - aspectRatio); // With aspect ratio of 1.7777 field of view is 33 degrees
            }
		}

    // Load the minigame bundle and disply load progress
    private class LoadMiniGameBundleState : BaseState
    {
      /// <summary>
      /// Makes sure LoadBundle is requested at most once after it first succeeds.
      /// </summary>
      private bool bRequestedBundleLoad = false;
      /// <summary>
      /// Downloaded byte count seen on the first frame with a non-zero amount. Progress is measured
      /// from this baseline, so the bar starts near zero even if part of the data was already
      /// fetched.
      /// </summary>
      private uint _StartSize;

		  protected override void EnterState()
		  {
            // Set render settings so that the scene isn't really dark when the bundle pops in
            RenderSettings.ambientLight = Color.white;

            // There is no default branch, so an unlisted type leaves _MiniGameBundleName unset and
            // the load checks below use that value.
            switch (Bbh.CurrentMinigame.MinigameType)
            {
                case ActivityType.Minigame_DuckHunt:
                    parentFsm._MiniGameBundleName = "BundleName_MiniGame_DuckHunt";
                    break;
                case ActivityType.Minigame_NightOfTheGnomes:
                    parentFsm._MiniGameBundleName = "BundleName_MiniGame_NightOfTheGnomes";
                    break;
                case ActivityType.Minigame_TireFire:
                    parentFsm._MiniGameBundleName = "BundleName_MiniGame_TireFire";
                    break;
                case ActivityType.Minigame_Pappys:
                    parentFsm._MiniGameBundleName = "BundleName_MiniGame_Pappy";
                    break;
                case ActivityType.Minigame_ShootingShack:
                    parentFsm._MiniGameBundleName = "BundleName_MiniGame_ShootingShack";
                    break;
                case ActivityType.Minigame_SodaPult:
                    parentFsm._MiniGameBundleName = "BundleName_MiniGame_SodaPult";
                    break;

            }
      }

      protected override void FrameUpdate()
      {
          base.FrameUpdate();

          bool bIsDownloading = false;
          

          // Short-circuiting means LoadBundle is only called while the bundle is unloaded and no
          // request has succeeded yet. If LoadBundle returns false, the request is tried again on
          // the next frame.
          if (!BundleManager.IsBundleLoaded(parentFsm._MiniGameBundleName)  && !bRequestedBundleLoad && BundleManager.LoadBundle(parentFsm._MiniGameBundleName))
          {
              LgBaseClass.LogError("Requested bundle load");
              bRequestedBundleLoad = true;
          }

          // Calculate current overall download progress
          uint totalSize;
          uint downloadedSoFar;

          // Fills totalSize and downloadedSoFar from the background downloader for this frame's
          // progress estimate.
          Bbh.BackgroundDownloader.GetProgressToBundle("BundleName_MiniGame_DuckHunt", out totalSize, out downloadedSoFar);
          bIsDownloading = true;
          // NOTE: Since download target size refects approximate bundle size, the following inceases total size with amount of
          //       downloaded bundles.
          totalSize += BundleManager.GetBundleSize(parentFsm._MiniGameBundleName);

          // The baseline is taken once, the first time a non-zero downloaded amount is seen.
          // Because it is unsigned, a zero reading keeps the check open for the next frame.
          if (_StartSize == 0)
          {
              _StartSize = downloadedSoFar;
          }

          int currSize;
          int currDownloaded;
          string currBundle = BundleManager.GetCurrentBundleDownloadedProgress(out currDownloaded, out currSize);
          // Bytes of the bundle in flight are only added when that bundle is the minigame's own.
          if (currBundle == parentFsm._MiniGameBundleName)
          {
              downloadedSoFar += (uint)currDownloaded;
          }

          // Fraction of the remaining work done since the baseline. For example, with a baseline
          // of 200, 700 downloaded and a total of 1200, progress is 500 / 1000 = 0.5.
          BbhBoardTransitionFsm._CurrentProgress = (float)(downloadedSoFar - _StartSize) / (float)(totalSize - _StartSize);

          // Both the minigame bundle and the shared bundle must be loaded, because
          // InstantiatePrefabs takes the "Player" prefab and the gun prefab from the shared one.
          if (BundleManager.IsBundleLoaded(parentFsm._MiniGameBundleName) && BundleManager.IsBundleLoaded("BundleName_SharedHuntStuff"))
          {
              // The frame handler is cleared before the swap so no further polling runs on this
              // state.
              SetFrameUpdateHandler( null );
              Leave();
          }
      }

      private void Leave()
		  {
			  // Reaching this point implies the bundle is loaded, since FrameUpdate checks it
			  // first. The assert guards that link.
			  LgBaseClass.Assert(BundleManager.IsBundleLoaded(parentFsm._MiniGameBundleName), "how is our bundle not loaded: " + parentFsm._MiniGameBundleName) ;

            // Initialize player and start the intro action
			  SwapState(new InitState());
		  }
    }
		
      /**
       * Leads to intro of a hunt
       * */
      private class InitState : BaseState
      {
		  /// <summary>
		  /// Order matters here. InstantiatePrefabs must run before SetPlayerAvatar, because
		  /// SetPlayerAvatar reads the avatar and container fields that InstantiatePrefabs sets.
		  /// The per-type UID lookups and pools come after the environment is instantiated.
		  /// SetCamFOV can only run once SetPlayerAvatar has found the camera.
		  /// </summary>
		  protected override void EnterState()
		  {
              // Reset the Minigame data object
              Bbh.CurrentMinigame.Reset();

            // Reset the hunt data object
              Bbh.CurrentHunt.bHuntHasStarted = false;

            // Play the bg music
              Bbh.SoundPlayer.MiniGameMusic(true);

              // Clears the per-hunt shot and spawning flags from any earlier run before the new
              // session starts.
              Bbh.CurrentHunt.bHaveShot = false;
              Bbh.CurrentHunt.bSpawningFinished = false;

              // instantiate our minigame environment
              InstantiatePrefabs();

              // get player avatar
              SetPlayerAvatar();

              BbhMiniGameAvatarFsm.Create();

              // Set minigame time limit
              Bbh.CurrentMinigame.StartingTimeLimit = GetStartingTimeLimit();

              // Target layer index that the jug object and the target template are both moved to.
              int huntTargetLayer = LayerMask.NameToLayer("Minigame_Target");

              switch (Bbh.CurrentMinigame.MinigameType)
              {
                  case ActivityType.Minigame_Pappys:

                      // Pappys grants the player a DoubleEspresso powerup each time this state is
                      // entered.
                      Bbh.CurrentPlayer.AddPowerup(PowerupData.GetPowerupByType(PowerupType.DoubleEspresso).UniqueId);
                      parentFsm._TargetObject = AssetManager.FindGameObjectByUID(1430324278);
                      parentFsm._TargetHitEffect = AssetManager.FindGameObjectByUID(1430325495);

                      // Pappys also puts this extra object on the target layer, alongside the
                      // pooled target template.
                      var jugTarget = AssetManager.FindGameObjectByUID(1430342260);
                    NGUITools.SetLayer(jugTarget, huntTargetLayer);

                    parentFsm._PappysGameFsm = BbhMiniGame_PappysGameFsm.Create();

                      break;
                  case ActivityType.Minigame_DuckHunt:
                      parentFsm._TargetObject = AssetManager.FindGameObjectByUID(1431098841);
                      parentFsm._TargetHitEffect = AssetManager.FindGameObjectByUID(1431098842);

                      parentFsm._DuckHuntGameFsm = BbhMiniGame_DuckHunterGameFsm.Create();

                      break;
                  case ActivityType.Minigame_TireFire:
                      parentFsm._TargetObject = AssetManager.FindGameObjectByUID(1438642775);
                      parentFsm._TargetHitEffect = AssetManager.FindGameObjectByUID(1438648306);

                      parentFsm._TireFireGameFsm = BbhMiniGame_TireFireGameFsm.Create();

                      break;
                  // ShootingShack uses the same target and hit-effect UIDs as TireFire and creates
                  // no sub-FSM, which matches TargetObjectHit calling no sub-FSM for that type.
                  case ActivityType.Minigame_ShootingShack:
                      parentFsm._TargetObject = AssetManager.FindGameObjectByUID(1438642775);
                      parentFsm._TargetHitEffect = AssetManager.FindGameObjectByUID(1438648306);
                      break;
                  case ActivityType.Minigame_SodaPult:
                      parentFsm._TargetObject = AssetManager.FindGameObjectByUID(1440794666);
                      parentFsm._TargetHitEffect = AssetManager.FindGameObjectByUID(1440794667);

                      parentFsm._SodaPultGameFsm = BbhMiniGame_SodaPultFsm.Create();

                      break;
                  case ActivityType.Minigame_NightOfTheGnomes:
                      parentFsm._TargetObject = AssetManager.FindGameObjectByUID(1444669927);
                      parentFsm._TargetHitEffect = AssetManager.FindGameObjectByUID(1444422912);

                      parentFsm._NightOfTheGnomesFsm = BbhMiniGame_NightOfTheGnomesFsm.Create();

                      break;
                  default:
                      LgBaseClass.DebugAssert(false, "Add support for this minigame type: " + Bbh.CurrentMinigame.MinigameType.ToString());
                      break;
              }

              // The layer is set on the template before the pools are built, so every pooled
              // target is created on the target layer.
              NGUITools.SetLayer(parentFsm._TargetObject, huntTargetLayer);
              // Pools are created only after the template and hit effect have been chosen for the
              // current type.
              parentFsm._TargetsPool = new LgGameObjectPool( "_TargetsPool",parentFsm._TargetObject, false, 10 ,100);
              parentFsm._TargetsHitPool = new LgGameObjectPool("_TargetsHitPool", parentFsm._TargetHitEffect, false, 10, 100);

              var bloomObj = AssetManager.FindGameObjectByUID(1437059185);
              var bloomFx = bloomObj.GetComponent<UnityStandardAssets.ImageEffects.Bloom>();

              // Bloom intensity is overridden only for web player and WebGL builds. Other
              // platforms keep the value the bloom component already has.
              if (LgBaseClass.IsWeb())
              {
                  bloomFx.bloomIntensity = Bbh.BloomIntensity_WebPlayer;
              }
              else if (LgBaseClass.IsWebGL())
              {
                  bloomFx.bloomIntensity = Bbh.BloomIntensity_WebGL;
              }

              BbhMiniGameHudFsm.Create();

              SetCamFOV();

              // A tiny delay before the intro state starts.
              SwapState(new DelaySwapState(new MinigameIntroState(),0.01f));
		  }

            /// <summary>
            /// Reads the per-type time limit from the game tunables, falling back to 60 seconds
            /// when the key is missing. An unlisted type asserts and returns 0.
            /// </summary>
            private float GetStartingTimeLimit()
		  {
                float baseLimit = 0f;

                switch (Bbh.CurrentMinigame.MinigameType)
                {
                    case ActivityType.Minigame_Pappys:
                        baseLimit = Bbh.GameTunables.GetValue<float>("Minigame_PappysTimeLimit", 60.0f);
                        break;
                    case ActivityType.Minigame_DuckHunt:
                        baseLimit = Bbh.GameTunables.GetValue<float>("Minigame_PappysTimeLimit", 60.0f);
                        break;
                    case ActivityType.Minigame_TireFire:
                        baseLimit = Bbh.GameTunables.GetValue<float>("Minigame_TireFireTimeLimit", 60.0f);
                        break;
                    case ActivityType.Minigame_SodaPult:
                        baseLimit = Bbh.GameTunables.GetValue<float>("Minigame_SodaPultTimeLimit", 60.0f);
                        break;
                    case ActivityType.Minigame_ShootingShack :
                        baseLimit = Bbh.GameTunables.GetValue<float>("Minigame_ShootingShackTimeLimit", 60.0f);
                        break;
                    case ActivityType.Minigame_NightOfTheGnomes :
                        baseLimit = Bbh.GameTunables.GetValue<float>("Minigame_NightOfTheGnomes", 60.0f);
                        break;
                    default:
                        LgBaseClass.DebugAssert(false, "Add support for this minigame type: " + Bbh.CurrentMinigame.MinigameType.ToString());
                        break;
                }

                return baseLimit;
          }

            /// <summary>
            /// This is where we instantiate ALL environment prefabs because they are necessary for minigames.
            /// </summary>
            private void InstantiatePrefabs()
            {
                // EVERY prefab needs to be instantiated so that we can hit explosives or other stuff that isn't directly a target
                switch (Bbh.CurrentMinigame.MinigameType)
                {
                    // Each type adds exactly one environment entry, named after its minigame and
                    // paired with its own bundle.
                    case ActivityType.Minigame_DuckHunt:
                        parentFsm._AssetsToInstantiate_Dict.Add("MiniGame_DuckHunt_Environment", "BundleName_MiniGame_DuckHunt");
                        break;
                    case ActivityType.Minigame_Pappys:
                        parentFsm._AssetsToInstantiate_Dict.Add("MiniGame_Pappy_Environment", "BundleName_MiniGame_Pappy");
                        break;
                    case ActivityType.Minigame_TireFire:
                        parentFsm._AssetsToInstantiate_Dict.Add("MiniGame_TireFire_Environment", "BundleName_MiniGame_TireFire");
                        break;
                    case ActivityType.Minigame_ShootingShack:
                        parentFsm._AssetsToInstantiate_Dict.Add("MiniGame_ShootingShack_Environment", "BundleName_MiniGame_ShootingShack");
                        break;
                    case ActivityType.Minigame_SodaPult:
                        parentFsm._AssetsToInstantiate_Dict.Add("MiniGame_SodaPult_Environment", "BundleName_MiniGame_SodaPult");
                        break;
                    case ActivityType.Minigame_NightOfTheGnomes:
                        parentFsm._AssetsToInstantiate_Dict.Add("MiniGame_NightOfTheGnomes_Environment", "BundleName_MiniGame_NightOfTheGnomes");
                        break;
                    default:
                        LgBaseClass.DebugAssert(false, "Add support for this minigame type: " + Bbh.CurrentMinigame.MinigameType.ToString());
                        break;
                }
                // Instantiate the player avatar, this will be used in every minigame
                parentFsm._AssetsToInstantiate_Dict.Add("Player", "BundleName_SharedHuntStuff");

                // Each entry is loaded and instantiated, then wrapped in a fresh GameObject at the
                // origin with identity rotation and unit scale. The instance is reset to zero
                // local transform under that wrapper, so the wrapper is the object that gets moved
                // and destroyed.
                foreach (KeyValuePair<string, string> entry in parentFsm._AssetsToInstantiate_Dict)
                {
                    var obj = AssetManager.LoadObjectFromAssetBundle(entry.Value, entry.Key, typeof(GameObject));

                    GameObject badRootObj = AssetManager.InstantiatePrefab(obj);

                    // A new GameObject has no parent, so these local values are its world
                    // placement.
                    GameObject instantiatedObj = new GameObject();
                    instantiatedObj.transform.localPosition = Vector3.zero;
                    instantiatedObj.transform.localRotation = Quaternion.identity;
                    instantiatedObj.transform.localScale = Vector3.one;
                    badRootObj.transform.parent = instantiatedObj.transform;
                    badRootObj.transform.localPosition = Vector3.zero;
                    badRootObj.transform.localRotation = Quaternion.identity;
                    badRootObj.transform.localScale = Vector3.one;

                    //Scrub bad object hierarchies
                    badRootObj.name = "FbxObject";
                    // The wrapper takes the asset name, and its child is renamed "FbxObject".
                    instantiatedObj.name = entry.Key;

                    // Registered for Destroy so the wrapper and everything under it are removed
                    // when the mode closes.
                    parentFsm._DestroyList.Add(instantiatedObj);
                    // Layer 0 is used for any entry that is neither an environment nor "Player".
                    // The two checks below overwrite it for those.
                    int huntTargetLayer = 0;

                    //NOTE: setting all prefabs to this layer for now because it might prove useful for some collision stuff. 
                    //NOTE: could also cause a problem: in some minigames the environments should be hittable while the target are still on a 2d plane, need to check on this
                    if (entry.Key.EndsWith("_Environment"))
                    {
                        huntTargetLayer = LayerMask.NameToLayer("Hunt_Environment");
                        parentFsm._MinigameEnvironment = instantiatedObj;
                        // The player container is looked up by UID once the environment exists,
                        // because SetPlayerAvatar needs it straight after this method.
                        parentFsm._PlayerContainer = AssetManager.FindGameObjectByUID(1430251831);
                    }
                    if (entry.Key == "Player")
                    {
                        huntTargetLayer = LayerMask.NameToLayer("Hunt_Environment");
                        parentFsm._PlayerAvatar = instantiatedObj;

                        // Assumes the player prefab root carries HuntCameraDrift. GetComponent
                        // would return null without it and this line would throw.
                        badRootObj.GetComponent<HuntCameraDrift>().maxDistance = .5f;
                    }
                    NGUITools.SetLayer(instantiatedObj, huntTargetLayer);
                }
                
                // Empties the map so a later call can Add the same keys without an exception.
                parentFsm._AssetsToInstantiate_Dict.Clear();

                Object gunObj = null;
                GameObject gunInstantiated = null;
                GunData.GunInfo gunInfo = null;
                GunSetupHelper gunSetupHelper = null;

                // instantiate weapon
                if (Bbh.CurrentGun != null)
                {
                    gunInfo = GunData.GetGunById(Bbh.CurrentGun.UniqueId);
                    GameObject gunSlot = null;
                    // The gun goes into the primary slot when its id matches the player's primary
                    // weapon, and otherwise into the other slot.
                    if (gunInfo.UniqueId == Bbh.CurrentPlayer.PrimaryWeaponId)
                    {
                        // we're using the primary weapon so instantiate it on that slot in the player hierarchy
                        gunSlot = AssetManager.FindGameObjectByUID(1435611363);
                    }
                    else
                    {
                        gunSlot = AssetManager.FindGameObjectByUID(1435615321);
                    }
                    // Gun prefabs come from the shared bundle by the prefab name in the gun data,
                    // which is why the loading state waits for that bundle too.
                    gunObj = AssetManager.LoadObjectFromAssetBundle("BundleName_SharedHuntStuff", gunInfo.PrefabName, typeof(GameObject));
                    gunInstantiated = AssetManager.InstantiatePrefab(gunObj);
                    gunInstantiated.transform.parent = gunSlot.transform;
                    gunInstantiated.transform.localPosition = Vector3.zero;
                    gunInstantiated.transform.localRotation = Quaternion.identity;
                    gunInstantiated.transform.localScale = Vector3.one;
                    NGUITools.SetLayer(gunInstantiated, LayerMask.NameToLayer("Hunt_Environment"));

                    gunSetupHelper = gunInstantiated.GetComponent<GunSetupHelper>();
                    // The setup helper is optional. When it is present, it is configured from the
                    // player's own gun record for this id.
                    if (gunSetupHelper != null)
                    {
                        gunSetupHelper.SetupGun(Bbh.CurrentPlayer.GetOurGunById(gunInfo.UniqueId));
                    }
                }

            }

            /// <summary>
            /// Reparents the player wrapper under the environment's player container at zero local
            /// transform, then finds the camera by the child name "Player Camera". It throws if the
            /// avatar, the container or that child is missing.
            /// </summary>
            private void SetPlayerAvatar()
            {
                parentFsm._PlayerAvatar.transform.parent = parentFsm._PlayerContainer.transform;

                parentFsm._PlayerAvatar.transform.localPosition = Vector3.zero;
                parentFsm._PlayerAvatar.transform.localScale = Vector3.one;
                parentFsm._PlayerAvatar.transform.localRotation = Quaternion.identity;

               parentFsm._MinigameCamera = LgBaseClass.GameObjectFindChild(parentFsm._PlayerAvatar, "Player Camera").GetComponent<Camera>();
            }

      }

      private class MinigameIntroState : BaseState
	  {
		  /// <summary>
		  /// The FOV is reapplied, the intro is started by broadcast, and the state then waits for
		  /// IntroFinished before moving on.
		  /// </summary>
		  protected override void EnterState()
		  {
              SetCamFOV();

              BroadcastMessage(BbhFsmMessages.Minigame.StartIntro.Create());

              // We'll eventually need to listen to the intro of our mode before continuing
              AddMessageHandler<BbhFsmMessages.Minigame.IntroFinished>(IntroFinished);
		  }

            void IntroFinished(BbhFsmMessages.Minigame.IntroFinished m)
            {
                // The same short delay as the InitState swap, then play begins.
                SwapState(new DelaySwapState(new PlayingState(), 0.01f));
            }
	  }

      private class PlayingState : BaseState
      {
		  /// <summary>
		  /// Marks the minigame as started and tells listeners via MiniGameStart, then waits for
		  /// MiniGameEnd.
		  /// </summary>
		  protected override void EnterState()
		  {
              SetCamFOV();

              Bbh.CurrentMinigame.bHasStarted = true;
              BroadcastMessage(BbhFsmMessages.Minigame.MiniGameStart.Create());

              // We'll eventually need to listen for messages from children as well as the overall game mode...
              AddMessageHandler<BbhFsmMessages.Minigame.MiniGameEnd>(MiniGameEnd);
		  }

          protected override void FrameUpdate()
          {
              // Play time grows only while this state is active. It feeds every score formula in
              // MiniGameReportState.
              Bbh.CurrentMinigame.Time += Time.deltaTime;
              // Recomputed every frame so a change in screen aspect is picked up during play.
              SetCamFOV();
          }

            /// <summary>
            /// Shows the finished HUD and stops the music, then waits 2.5 seconds before the
            /// report.
            /// </summary>
            void MiniGameEnd(BbhFsmMessages.Minigame.MiniGameEnd m)
		  {
                Bbh.MinigameHudFsm.ShowMinigameFinished();
                Bbh.SoundPlayer.MiniGameMusic(false);
                SwapState(new DelaySwapState(new MiniGameReportState(), 2.5f));
		  }
	  }

      private class MiniGameReportState : BaseState
      {
          int FinalScore = 0;

		  protected override void EnterState()
		  {
              // The cursor is shown again for the results UI.
              Cursor.visible = true;
              BroadcastMessage(BbhFsmMessages.Minigame.MiniGameEnd.Create());
              // Scoring, payout and save run before the skip check, so a skipped session is still
              // scored and saved.
              GetMiniGameScore();

              // The handler is registered before the results screen is created, so its
              // ScreenClosed message is caught.
              AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(ScreenClosed);
              if (parentFsm._SkipMiniGame)
              {
                  Leave();
              }
              else
              {
                  Bbh.SoundPlayer.MiniGameResult(true, true);
                  BbhMiniGameResultsFsm.Create();
              }
		  }

          /// <summary>
          /// A two-step close. When the results screen closes, a Pappy popup opens with a per-type
          /// body. When that popup closes, the mode leaves. ScreenClosed messages for any other
          /// screen are ignored.
          /// </summary>
          void ScreenClosed(BbhFsmMessages.Gui.ScreenClosed m)
		  {
              if (m.ScreenName == LgObject.GetDefaultName<BbhMiniGameResultsFsm>())
              {
                  string textToShow = Bbh.Strings.Lookup("TITLE_PAPPY");
                  string body = string.Empty;
                  string accept = Bbh.Strings.Lookup("OK");

                  switch (Bbh.CurrentMinigame.MinigameType)
                  {
                      case ActivityType.Minigame_DuckHunt:
                          body = Bbh.Strings.Lookup("ST_PAPPY_MINIDUCK4") + "\n" + Bbh.Strings.Lookup("ST_PAPPY_MINIDUCK5");
                          break;
                      case ActivityType.Minigame_TireFire:
                          body = Bbh.Strings.Lookup("ST_PAPPY_TIREFIRE2");
                          break;
                      case ActivityType.Minigame_ShootingShack:
                          body = Bbh.Strings.Lookup("ST_PAPPY_MINIDUCK4") + "\n" + Bbh.Strings.Lookup("ST_PAPPY_MINIDUCK5");
                          break;
                      case ActivityType.Minigame_NightOfTheGnomes:
                          body = Bbh.Strings.Lookup("ST_PAPPY_MINIDUCK4") + "\n" + Bbh.Strings.Lookup("ST_PAPPY_MINIDUCK5");
                          break;
                      case ActivityType.Minigame_SodaPult:
                          body = Bbh.Strings.Lookup("ST_PAPPY_SODAPULT2");
                          break;
                      case ActivityType.Minigame_Pappys:
                          body = Bbh.Strings.Lookup("ST_PAPPY_MINIJUGS3") + "\n" + Bbh.Strings.Lookup("ST_PAPPY_MINIJUGS4");
                          break;
                      default:
                          LgBaseClass.DebugAssert(false, "Add support for this minigame type: " + Bbh.CurrentMinigame.MinigameType.ToString());
                          break;
                  }
                  // CharacterType.Pappy is the popup's character, there is no second button label,
                  // and 0.25 is the last argument.
                  BbhCharacterPopupFsm.Create(CharacterType.Pappy, textToShow, body, accept, string.Empty, 0.25f);
              }
              else if (m.ScreenName == LgObject.GetDefaultName<BbhCharacterPopupFsm>())
              {
                  Leave();
              }
		  }

          /// <summary>
          /// Derives accuracy, a per-type score and the lifetime metrics, then picks the cash prize
          /// from the tunable cutoff table. That table lookup assigns CashEarned again, so its
          /// value is the one paid or skipped below. It ends by broadcasting MinigameComplete and
          /// saving.
          /// </summary>
          private void GetMiniGameScore()
          {
              Bbh.CurrentMinigame.Score = 0;

              // Score inputs are copied from the hit counter that TargetObjectHit maintains.
              Bbh.CurrentMinigame.NumOfTargetsHit = Bbh.CurrentMinigame.TargetHitCount;
              LgBaseClass.LogError("Number of targets hit: " + Bbh.CurrentMinigame.NumOfTargetsHit);

              // percentage of shots hit
              if (Bbh.CurrentMinigame.ShotCount != 0)
              {
                  // Hits on fresh targets divided by shots fired, so 8 of 10 gives 0.8. With zero
                  // shots, accuracy is 0 and the lifetime metrics are left untouched.
                  Bbh.CurrentMinigame.Accuracy = ((float)Bbh.CurrentMinigame.AccuracyTargetsHit / Bbh.CurrentMinigame.ShotCount);
                  Bbh.CurrentPlayer.Metrics.TotalNumberOfBulletsFiredInMiniGame += Bbh.CurrentMinigame.ShotCount;
                  Bbh.CurrentPlayer.Metrics.TotalNumberOfBulletsFiredThatHitInMiniGame += Bbh.CurrentMinigame.AccuracyTargetsHit;
                  Bbh.CurrentPlayer.Metrics.TotalNumberOfBulletsFiredThatMissedInMiniGame += (Bbh.CurrentMinigame.ShotCount - Bbh.CurrentMinigame.AccuracyTargetsHit);
                  // Lifetime accuracy is recomputed from the lifetime totals just updated, not
                  // averaged per game.
                  Bbh.CurrentPlayer.Metrics.PlayerTotalAccuracyInMiniGame = (float)(Bbh.CurrentPlayer.Metrics.TotalNumberOfBulletsFiredThatHitInMiniGame) / (float)(Bbh.CurrentPlayer.Metrics.TotalNumberOfBulletsFiredInMiniGame);
              }
              else
              {
                  Bbh.CurrentMinigame.Accuracy = 0f;
              }
              LgBaseClass.LogError("Accuracy: " + Bbh.CurrentMinigame.Accuracy.ToString("P2"));

              switch (Bbh.CurrentMinigame.MinigameType)
              {
                  case ActivityType.Minigame_DuckHunt:
                      int maxDuckHuntScore = 1000;
                      // The time factor drops to zero at 100 seconds and is clamped there. At 40
                      // seconds it is floor(1000 × 0.6) = 600. With 12 hits at 0.8 accuracy, the
                      // score is floor(600 × 9.6) = 5760 and this cash is floor(5000 × 5760 /
                      // 1000) = 28800.
                      int timeScore2 = Mathf.Max(Mathf.FloorToInt(maxDuckHuntScore * (1 - Bbh.CurrentMinigame.Time / 100f)), 0);
                      Bbh.CurrentMinigame.Score = Mathf.FloorToInt(timeScore2 * ((float)Bbh.CurrentMinigame.TargetHitCount * Bbh.CurrentMinigame.Accuracy));
                      Bbh.CurrentMinigame.CashEarned = Mathf.FloorToInt((float)5000 * ((float)Bbh.CurrentMinigame.Score / (float)maxDuckHuntScore));
                      Bbh.CurrentPlayer.Metrics.TotalDuckHuntGamePlayed += 1;
                      Bbh.CurrentPlayer.Metrics.TotalNumberOfDucksShot += Bbh.CurrentMinigame.NumOfTargetsHit;
                      // The comparison uses <=, so a tie still rewrites the record with the same
                      // value.
                      if (Bbh.CurrentPlayer.Metrics.MostDucksShotDuckHunt <= Bbh.CurrentMinigame.NumOfTargetsHit)
                      {
                          Bbh.CurrentPlayer.Metrics.MostDucksShotDuckHunt = Bbh.CurrentMinigame.NumOfTargetsHit;
                      }
                      if (Bbh.CurrentPlayer.Metrics.BestScoreDuckHunt <= Bbh.CurrentMinigame.Score)
                      {
                          Bbh.CurrentPlayer.Metrics.BestScoreDuckHunt = Bbh.CurrentMinigame.Score;
                      }
                      break;
                  case ActivityType.Minigame_Pappys:
                      //Pappy board
                      int maxScore = 20000;
                      // The time factor reaches zero at 61 seconds. At 30.5 seconds it is 10000,
                      // so 0.75 accuracy scores 7500 and this cash is floor(5000 × 7500 / 20000) =
                      // 1875.
                      int timeScore = Mathf.Max(Mathf.FloorToInt(maxScore * (1 - Bbh.CurrentMinigame.Time / 61f)), 0);
                      LgBaseClass.LogError("Time score: " + timeScore);
                      Bbh.CurrentMinigame.Score = Mathf.FloorToInt(timeScore * Bbh.CurrentMinigame.Accuracy);
                      Bbh.CurrentMinigame.CashEarned = Mathf.FloorToInt((float)5000 * ((float)Bbh.CurrentMinigame.Score / (float)maxScore));
                      Bbh.CurrentPlayer.Metrics.TotalPappyGamePlayed += 1;
                      Bbh.CurrentPlayer.Metrics.TotalNumberOfJugsShot += Bbh.CurrentMinigame.NumOfTargetsHit;
                      // A stored best time of 0 is treated as unset. The new time is truncated
                      // when stored, so 42.7 seconds is kept as 42.
                      if ((Bbh.CurrentPlayer.Metrics.BestTimePappys >= Bbh.CurrentMinigame.Time) || Bbh.CurrentPlayer.Metrics.BestTimePappys == 0)
                      {
                          Bbh.CurrentPlayer.Metrics.BestTimePappys = (int)Bbh.CurrentMinigame.Time;
                      }
                      if (Bbh.CurrentPlayer.Metrics.BestScorePappys <= Bbh.CurrentMinigame.Score)
                      {
                          Bbh.CurrentPlayer.Metrics.BestScorePappys = Bbh.CurrentMinigame.Score;
                      }
                      break;
                  case ActivityType.Minigame_TireFire:
                      //Tire fire
                      int maxScore2 = 20000;
                      // The same 20000-point, 61-second time formula as Pappys, scaled only by
                      // accuracy.
                      int timeScore3 = Mathf.Max(Mathf.FloorToInt(maxScore2 * (1 - Bbh.CurrentMinigame.Time / 61f)), 0);
                      Bbh.CurrentMinigame.Score = Mathf.FloorToInt(timeScore3 * Bbh.CurrentMinigame.Accuracy);
                      Bbh.CurrentMinigame.CashEarned = Mathf.FloorToInt((float)5000 * ((float)Bbh.CurrentMinigame.Score / (float)maxScore2));
                      Bbh.CurrentPlayer.Metrics.TotalTireFireGamePlayed += 1;
                      break;
                  case ActivityType.Minigame_ShootingShack:
                      int maxScore3 = 20000;
                      int timeScore4 = Mathf.Max(Mathf.FloorToInt(maxScore3 * (1 - Bbh.CurrentMinigame.Time / 61f)), 0);
                      //Score = 20000 x (percentage of bullets hit) x (1 - (TimeInSeconds/61))
                      Bbh.CurrentMinigame.Score = Mathf.FloorToInt(timeScore4 * Bbh.CurrentMinigame.Accuracy);
                      Bbh.CurrentMinigame.CashEarned = Mathf.FloorToInt((float)5000 * ((float)Bbh.CurrentMinigame.Score / (float)maxScore3));
                      Bbh.CurrentPlayer.Metrics.TotalShootingShackGamePlayed += 1;
                      break;
                  case ActivityType.Minigame_SodaPult:
                      int maxScore4 = 2000;
                      // Uses a 2000-point base. At 30.5 seconds the time factor is 1000, so 10
                      // hits at 0.5 accuracy give 5000, and the multi-hit bonus is added on top.
                      int timeScore5 = Mathf.Max(Mathf.FloorToInt(maxScore4 * (1 - Bbh.CurrentMinigame.Time / 61f)), 0);
                      //Score = ([2000 x (1 - Time in seconds/61)] x number of sodas shot x percent accuracy) + (*bonus points for MULTI HITS)
                      Bbh.CurrentMinigame.Score = Mathf.FloorToInt(timeScore5 * (Bbh.CurrentMinigame.TargetHitCount * Bbh.CurrentMinigame.Accuracy)) + GetMultiHtTotalScore();
                      Bbh.CurrentMinigame.CashEarned = Mathf.FloorToInt((float)5000 * ((float)Bbh.CurrentMinigame.Score / (float)maxScore4));
                      Bbh.CurrentPlayer.Metrics.TotalSodaPultGamePlayed += 1;
                      Bbh.CurrentPlayer.Metrics.TotalNumberOfSodaShot += Bbh.CurrentMinigame.NumOfTargetsHit;
                      if (Bbh.CurrentPlayer.Metrics.MostSodasShotSodaPult <= Bbh.CurrentMinigame.NumOfTargetsHit)
                      {
                          Bbh.CurrentPlayer.Metrics.MostSodasShotSodaPult = Bbh.CurrentMinigame.NumOfTargetsHit;
                      }
                      if (Bbh.CurrentPlayer.Metrics.BestScoreSodaPult <= Bbh.CurrentMinigame.Score)
                      {
                          Bbh.CurrentPlayer.Metrics.BestScoreSodaPult = Bbh.CurrentMinigame.Score;
                      }
                      break;
                  case ActivityType.Minigame_NightOfTheGnomes:
                      int maxScore5 = 20000;
                      // The same 20000-point, 61-second formula as Pappys and TireFire.
                      int timeScore6 = Mathf.Max(Mathf.FloorToInt(maxScore5 * (1 - Bbh.CurrentMinigame.Time / 61f)), 0);
                      Bbh.CurrentMinigame.Score = Mathf.FloorToInt(timeScore6 * Bbh.CurrentMinigame.Accuracy);
                      Bbh.CurrentMinigame.CashEarned = Mathf.FloorToInt((float)5000 * ((float)Bbh.CurrentMinigame.Score / (float)maxScore5));
                      Bbh.CurrentPlayer.Metrics.TotalSodaPultGamePlayed += 1;
                      break;
                  default:
                      LgBaseClass.DebugAssert(false, "Add support for this minigame type: " + Bbh.CurrentMinigame.MinigameType.ToString());
                      break;
              }
              //Mixpanel Stuff
              switch (Bbh.CurrentMinigame.MinigameType)
              {
                  case ActivityType.Minigame_Pappys:
                      // Pushes the updated lifetime play count for the type to the user metrics.
                      // NightOfTheGnomes sends nothing here.
                      Bbh.Metrics.UserMetrics_Set("TotalPappyPlays", Bbh.CurrentPlayer.Metrics.TotalPappyGamePlayed);
                      break;
                  case ActivityType.Minigame_ShootingShack:
                      Bbh.Metrics.UserMetrics_Set("TotalShootingShackPlays", Bbh.CurrentPlayer.Metrics.TotalShootingShackGamePlayed);
                      break;
                  case ActivityType.Minigame_SodaPult:
                      Bbh.Metrics.UserMetrics_Set("TotalSodapultPlays", Bbh.CurrentPlayer.Metrics.TotalSodaPultGamePlayed);
                      break;
                  case ActivityType.Minigame_TireFire:
                      Bbh.Metrics.UserMetrics_Set("TotalTireFirePlays", Bbh.CurrentPlayer.Metrics.TotalTireFireGamePlayed);
                      break;
                  case ActivityType.Minigame_DuckHunt:
                      Bbh.Metrics.UserMetrics_Set("TotalDuckHuntPlays", Bbh.CurrentPlayer.Metrics.TotalDuckHuntGamePlayed);
                      break;
                  case ActivityType.Minigame_NightOfTheGnomes:
                      break;
                  default:
                      LgBaseClass.DebugAssert(false, "Implement support for: " + Bbh.CurrentMinigame.MinigameType);
                      break;
              }
              //Mixpanel only count completed minigames
              Bbh.Metrics.IncrementMetaUserProperty("MiniGameCompleted", 1, "000000");
              LgBaseClass.LogError("Total score: " + Bbh.CurrentMinigame.Score);

              // Each type has its own pair of tunable keys, one for the score cutoffs and one for
              // the cash amounts.
              string prize_RewardsCutOffArrayKey = string.Empty;
              string prize_RewardsCashAmountArrayKey = string.Empty;
              switch (Bbh.CurrentMinigame.MinigameType)
              {
                  case ActivityType.Minigame_Pappys:
                      prize_RewardsCutOffArrayKey = "Minigame_Pappys_RewardsCutoffs";
                      prize_RewardsCashAmountArrayKey = "Minigame_Pappys_RewardsCashAmounts";
                      break;
                  case ActivityType.Minigame_DuckHunt:
                      prize_RewardsCutOffArrayKey = "Minigame_DuckHunt_RewardsCutoffs";
                      prize_RewardsCashAmountArrayKey = "Minigame_DuckHunt_RewardsCashAmounts";
                      break;
                  case ActivityType.Minigame_NightOfTheGnomes:
                      prize_RewardsCutOffArrayKey = "Minigame_NightOfTheGnomes_RewardsCutoffs";
                      prize_RewardsCashAmountArrayKey = "Minigame_NightOfTheGnomes_RewardsCashAmounts";
                      break;
                  case ActivityType.Minigame_ShootingShack:
                      prize_RewardsCutOffArrayKey = "Minigame_ShootingShack_RewardsCutoffs";
                      prize_RewardsCashAmountArrayKey = "Minigame_ShootingShack_RewardsCashAmounts";
                      break;
                  case ActivityType.Minigame_SodaPult:
                      prize_RewardsCutOffArrayKey = "Minigame_SodaPult_RewardsCutoffs";
                      prize_RewardsCashAmountArrayKey = "Minigame_SodaPult_RewardsCashAmounts";
                      break;
                  case ActivityType.Minigame_TireFire:
                      prize_RewardsCutOffArrayKey = "Minigame_TireFire_RewardsCutoffs";
                      prize_RewardsCashAmountArrayKey = "Minigame_TireFire_RewardsCashAmounts";
                      break;
                  default:
                      LgBaseClass.DebugAssert(false, "Add support for this minigame type: " + Bbh.CurrentMinigame.MinigameType);
                      break;
              }
              int[] cutOffsArray = Bbh.GameTunables.GetAsIntArray(prize_RewardsCutOffArrayKey);
              int[] prizesArray = Bbh.GameTunables.GetAsIntArray(prize_RewardsCashAmountArrayKey);

              // Scans cutoffs from index 1 up to the second-to-last and stops one step back at the
              // first cutoff above the score. With cutoffs [0,100,500,1000], a score of 50 gets
              // prize 0, 300 gets prize 1, and 700 or 2000 run off the loop end and get prize 3.
              // The last cutoff is never compared, and the prize array must be at least as long as
              // the cutoff array.
              int i = 1;
              for (; i < cutOffsArray.Length - 1; i++)
              {
                  if (Bbh.CurrentMinigame.Score < cutOffsArray[i])
                  {
                      i--;
                      break;
                  }
              }

              Bbh.CurrentMinigame.CashEarned = prizesArray[i];

              // Safari runs record the score at the current hunt index and advance that index, and
              // no cash is sent.
              if (parentFsm._bIsSafari)
              {
                  Bbh.CurrentPlayer.SafariProgress.SetGameScore(Bbh.CurrentMinigame.Score, Bbh.CurrentPlayer.SafariProgress.CurrentHuntIndex);
                  Bbh.CurrentPlayer.SafariProgress.CurrentHuntIndex++;
              }
              else 
              {
                  // Only add cash, if the player won any
                  if (Bbh.CurrentMinigame.CashEarned > 0)
                  {
                      // Cash is only sent when the table gave a positive amount, tagged with the
                      // minigame reason and the type name.
                      Bbh.Server.AddCash(parentFsm.InstanceId, Bbh.CurrentMinigame.CashEarned, IBbhNodeServerManager.CurrencyGainReason.Minigame, "minigame: " + Bbh.CurrentMinigame.MinigameType, true);
                  }
              }

              BroadcastMessage(BbhFsmMessages.Minigame.MinigameComplete.Create(Bbh.CurrentMinigame.MinigameType));
              
              // Saved after the completion broadcast, so changes made by its listeners are
              // included.
              Bbh.Server.SaveGame();
          }

          /// <summary>
          /// Gets the multi ht total score for adding bonus to sodapult games.
          /// </summary>
          private int GetMultiHtTotalScore()
          {
              // Each tier is worth its hit count × 200 per occurrence. For example, three doubles
              // and one triple give 3 × 400 + 600 = 1800. Every hit of 7 or more is priced at
              // 1400.
              int totalMultiHitScore = 0;
              int scoreMod = 200; //score = total * scoreMod * numOfTargetsHit

              int doubleHitScore = parentFsm.doubleHitCount * (scoreMod * 2);
              int tripleHitScore = parentFsm.tripleHitCount * (scoreMod * 3);
              int quadrupleHitScore = parentFsm.quadrupleHitCount * (scoreMod * 4);
              int megaHitScore = parentFsm.megaHitCount * (scoreMod * 5);
              int ultraHitScore = parentFsm.ultraHitCount * (scoreMod * 6);
              int tacularHitScore = parentFsm.tacularHitCount * (scoreMod * 7);

              totalMultiHitScore = doubleHitScore + tripleHitScore + quadrupleHitScore + megaHitScore + ultraHitScore + tacularHitScore;
              LgBaseClass.LogError("totalMultiHitScore: " + totalMultiHitScore);
              return totalMultiHitScore;
          }

          /// <summary>
          /// Plays the result sound, starts the board transition, then waits one second before
          /// LeaveModeState.
          /// </summary>
          private void Leave()
		  {
              Bbh.SoundPlayer.MiniGameResult(false, true);
            // Play board transition
            Bbh.BoardTransition.ShowBoardTransition(true, string.Empty);

              SwapState(new DelaySwapState(new LeaveModeState(),1.0f));
		  }
	  }

      private class LeaveModeState : BaseState
      {
		  /// <summary>
		  /// The bundle is unloaded before Destroy, which then removes the instantiated wrappers
		  /// and pools and clears the global registration.
		  /// </summary>
		  protected override void EnterState()
		  {
              // Unload the Mode's game bundle
              BundleManager.UnloadBundle(parentFsm._MiniGameBundleName);

              parentFsm.Destroy();
		  }
	  }

		#endregion
	}
}
