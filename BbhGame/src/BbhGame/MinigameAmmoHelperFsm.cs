/*
 * Tracks the current gun's ammo slots for the minigame HUD and animates them as rounds are fired
 * and restored. The slot lists live on the controlling HUD FSM: firing appends the next unfired
 * slot to the used list, and reloading removes slots from the end of that list one at a time.
 * UseAmmo runs per shot. DoReload only raises a flag, which IdleState picks up on its next frame
 * to swap into ReloadState. ReloadState alternates between a timed wait and a one-round reload,
 * spreading the gun's reload speed over the rounds that were spent when it began, and holds
 * _bReloading true while it runs.
 */
using UnityEngine;
using System;
using BelviMex;
using BelviMex.CoreClasses;
using BelviMex.AnimationManager;

namespace BbhGame {
	class MinigameAmmoHelperFsm : LgFsm {
		/// <summary>
		/// True from ReloadState entry until its exit, and readable from outside this class.
		/// </summary>
		public bool _bReloading;
		/// <summary>
		/// HUD FSM that owns the ammo spot lists, the reload flags, the cancel flag and the reload
		/// button that this helper reads and writes.
		/// </summary>
		BbhMiniGameHudFsm		_ControllingFsm;
		/// <summary>
		/// Set by DoReload and consumed by IdleState.FrameUpdate. It is cleared on every IdleState
		/// entry, so a request made during a reload is dropped when that reload ends.
		/// </summary>
		bool			_bDoReload;
		/// <summary>
		/// Looked up on each IdleState entry and may be null, so UseAmmo checks it before animating
		/// it.
		/// </summary>
		GameObject _ReloadHint;

		//===================================================================================================//
		//                                        PUBLIC METHODS                                             //
		//===================================================================================================//
		public MinigameAmmoHelperFsm(BbhMiniGameHudFsm controllingFsm) {
			_ControllingFsm = controllingFsm;
			// Starts in IdleState, whose entry clears the reload request and looks up the reload
			// hint.
			SwapState(new IdleState());
		}

		/// <summary>
		/// Always clears the controlling FSM's cancel flag. It requests a reload only when the
		/// current gun has at least one spent round; the reload itself starts on IdleState's next
		/// frame.
		/// </summary>
		public void DoReload() {
			_ControllingFsm._bCancelReloading = false;
			if(_ControllingFsm._Shotgun_UsedAmmoSpot_List.Count > 0 && Bbh.MiniGameAvatarFsm.GetCurrentGunType() == GunType.Shotgun) {
				_bDoReload = true;
			}
			else if(_ControllingFsm._Rifle_UsedAmmoSpot_List.Count > 0 && Bbh.MiniGameAvatarFsm.GetCurrentGunType() == GunType.Rifle) {
				_bDoReload = true;
			}
		}
		
		/// <summary>
		/// Returns true only when a round was fired. It returns false on an empty magazine, which
		/// plays the reload hint instead, or on an unsupported gun type.
		/// </summary>
		public bool UseAmmo() {
			bool bUsedAmmo = false;
			GameObject currentSpot = null;

            switch (Bbh.MiniGameAvatarFsm.GetCurrentGunType())
            {
                case GunType.Shotgun:
                    if (_ControllingFsm._Shotgun_UsedAmmoSpot_List.Count < _ControllingFsm._Shotgun_AmmoSpot_List.Count)
                    {
                        // The used count is the index of the next unfired slot, because slots are
                        // fired in list order and reloaded from the end. Example: with 5 slots and
                        // 2 used, slot index 2 fires and the used count becomes 3.
                        currentSpot = _ControllingFsm._Shotgun_AmmoSpot_List[_ControllingFsm._Shotgun_UsedAmmoSpot_List.Count];
                        _ControllingFsm._bCanReload_Shotgun = true;
                        _ControllingFsm._Shotgun_UsedAmmoSpot_List.Add(currentSpot);

                        //The ammo has been fired.
                        GameObject fireSprite = LgBaseClass.GameObjectFindChild(currentSpot, "FireSprite");
                        // Showing FireSprite and hiding ReloadSprite makes the slot display as
                        // spent. Reload reverses both.
                        fireSprite.SetActive(true);
                        LgBaseClass.GameObjectFindChild(currentSpot, "ReloadSprite").SetActive(false);
                        AnimationManager.PlayAnimation(fireSprite, BbhGuiAnimBank.Animations.AmmoFade_Out, false, false);
                        UISpriteAnimation ammoAnimation = fireSprite.GetComponent<UISpriteAnimation>();
                        // The component is added on the first shot from this slot and reused
                        // afterwards.
                        if (ammoAnimation == null)
                        {
                            ammoAnimation = fireSprite.AddComponent<UISpriteAnimation>();
                        }
                        ammoAnimation.loop = false;
                        // Owning the rented shotgun powerup selects the special sprite frame
                        // prefix for the fire animation.
                        if (Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.RentedShotgun).UniqueId))
                        {
                            ammoAnimation.namePrefix = "SpecialAmmo_Fire_";
                        }
                        else
                        {
                            ammoAnimation.namePrefix = "SSAmmo_Fire_";
                        }
                        // Reset restarts the sprite animation with the prefix chosen above.
                        ammoAnimation.Reset();
                        bUsedAmmo = true;
                        Bbh.SoundPlayer.EjectShell();
                    }
                    else if (_ReloadHint != null)
                    {
                        // The magazine is empty, so no round fires and the reload hint is pulsed
                        // instead.
                        AnimationManager.PlayAnimation(_ReloadHint, BbhGuiAnimBank.Animations.HuntHudModifyTimeLabel, false, false);
                    }

                    // This runs after the firing attempt, so the shot that spends the last slot
                    // shows the reload button and its parent at once. Any other state hides both.
                    if (_ControllingFsm._Shotgun_UsedAmmoSpot_List.Count >= _ControllingFsm._Shotgun_AmmoSpot_List.Count)
                    {
                        _ControllingFsm._ReloadButtonToHide.SetActive(true);
                        _ControllingFsm._ReloadButtonToHide.transform.parent.gameObject.SetActive(true);
                    }
                    else
                    {
                        _ControllingFsm._ReloadButtonToHide.SetActive(false);
                        _ControllingFsm._ReloadButtonToHide.transform.parent.gameObject.SetActive(false);
                    }
                    break;
                case GunType.Rifle:
                    // Same steps as the shotgun case, using the rifle lists, the rented rifle
                    // powerup and the rifle sprite prefixes.
                    if (_ControllingFsm._Rifle_UsedAmmoSpot_List.Count < _ControllingFsm._Rifle_AmmoSpot_List.Count)
                    {
                        currentSpot = _ControllingFsm._Rifle_AmmoSpot_List[_ControllingFsm._Rifle_UsedAmmoSpot_List.Count];
                        _ControllingFsm._bCanReload_Rifle = true;
                        _ControllingFsm._Rifle_UsedAmmoSpot_List.Add(currentSpot);

                        //The ammo has been fired.
                        GameObject fireSprite = LgBaseClass.GameObjectFindChild(currentSpot, "FireSprite");
                        fireSprite.SetActive(true);
                        LgBaseClass.GameObjectFindChild(currentSpot, "ReloadSprite").SetActive(false);
                        AnimationManager.PlayAnimation(fireSprite, BbhGuiAnimBank.Animations.AmmoFade_Out, false, false);
                        UISpriteAnimation ammoAnimation = fireSprite.GetComponent<UISpriteAnimation>();
                        if (ammoAnimation == null)
                        {
                            ammoAnimation = fireSprite.AddComponent<UISpriteAnimation>();
                        }
                        ammoAnimation.loop = false;
                        if (Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.RentedRifle).UniqueId))
                        {
                            ammoAnimation.namePrefix = "SpecialRifle_Fire_";
                        }
                        else
                        {
                            ammoAnimation.namePrefix = "Rifle_Fire_";
                        }
                        ammoAnimation.Reset();
                        bUsedAmmo = true;
                        Bbh.SoundPlayer.EjectShell();
                    }
                    else if (_ReloadHint != null)
                    {
                        AnimationManager.PlayAnimation(_ReloadHint, BbhGuiAnimBank.Animations.HuntHudModifyTimeLabel, false, false);
                    }

                    if (_ControllingFsm._Rifle_UsedAmmoSpot_List.Count >= _ControllingFsm._Rifle_AmmoSpot_List.Count)
                    {
                        _ControllingFsm._ReloadButtonToHide.SetActive(true);
                        _ControllingFsm._ReloadButtonToHide.transform.parent.gameObject.SetActive(true);
                    }
                    else
                    {
                        _ControllingFsm._ReloadButtonToHide.SetActive(false);
                        _ControllingFsm._ReloadButtonToHide.transform.parent.gameObject.SetActive(false);
                    }
                    break;
                default:
                    // Any other gun type asserts, and UseAmmo then returns false.
                    LgBaseClass.DebugAssert(false, "Add support for this gun type: " + Bbh.MiniGameAvatarFsm.GetCurrentGunType().ToString());
                    break;
            }
			return bUsedAmmo;
		}

		//===================================================================================================//
		//                                        STATES                                                     //
		//===================================================================================================//
		class IdleState : LgFsmState<MinigameAmmoHelperFsm> {
			public IdleState() { }

			protected override void EnterState() {
				parentFsm._bDoReload = false;
				// The reload hint is fetched by asset UID on every entry; UseAmmo tolerates null.
				parentFsm._ReloadHint = AssetManager.FindGameObjectByUID(1430425721);
			}

			protected override void FrameUpdate() {
				if(parentFsm._bDoReload) {
					SwapState(new ReloadState());
				}
			}
		}

		/// <summary>
		/// Restores spent rounds one per interval, most recently fired first, until the used list
		/// is empty or a reload cancel is honoured.
		/// </summary>
		class ReloadState : LgFsmState<MinigameAmmoHelperFsm> {
			/// <summary>
			/// These defaults are overwritten in EnterState before they are read.
			/// </summary>
			float _ReloadDelayTarget = 0.1f;
			float _TotalReloadTime = 0.5f;
			int ReloadedAmmoCount = 0;
			float _ReloadDelayTime = 0;
			int _TotalBulletsToReload = 0;

			public ReloadState() { }
			
			protected override void EnterState() {
				// Hides the reload button for the duration of the reload.
				parentFsm._ControllingFsm._ReloadButtonToHide.SetActive(false);
				parentFsm._ControllingFsm._ReloadButtonToHide.transform.parent.gameObject.SetActive(false);

                switch (Bbh.MiniGameAvatarFsm.GetCurrentGunType())
                {
                    case GunType.Rifle:
                        // The spent count is captured once on entry and only sets the per-round
                        // interval below.
                        _TotalBulletsToReload = parentFsm._ControllingFsm._Rifle_UsedAmmoSpot_List.Count;
                        break;
                    case GunType.Shotgun:
                        _TotalBulletsToReload = parentFsm._ControllingFsm._Shotgun_UsedAmmoSpot_List.Count;
                        break;
                    default:
                        LgBaseClass.DebugAssert(false, "Add support for this gun type: " + Bbh.MiniGameAvatarFsm.GetCurrentGunType().ToString());
                        break;
                }
				_TotalReloadTime = Bbh.CurrentGun.Current_ReloadSpeed;
				// Example: a reload speed of 0.5 with 5 spent rounds gives 0.1 s per round, so the
				// full reload takes 0.5 s. DoReload only requests a reload when the current gun
				// has a spent round.
				_ReloadDelayTarget = _TotalReloadTime / _TotalBulletsToReload;

				parentFsm._bReloading = true;
				// WaitToReload and Reload now take turns as the frame handler until the state
				// swaps back to IdleState.
				SetFrameUpdateHandler(WaitToReload);
			}
			
			//If we have any ammo used then recharge it
			void WaitToReload() {
				DelayFrameUpdate(0);
				
				// Accumulates frame time until one per-round interval has passed.
				_ReloadDelayTime += Time.deltaTime;
				if(_ReloadDelayTime >= _ReloadDelayTarget) {
					// A cancel is only honoured when fast play is off.
					if(!Bbh._bEnableFastPlay && parentFsm._ControllingFsm._bCancelReloading) {
						Bbh.SoundPlayer.CockGun();
						SwapState(new IdleState());
					}
					bool bSwapToReload = false;
                    switch (Bbh.MiniGameAvatarFsm.GetCurrentGunType())
                    {
                        case GunType.Shotgun:
                            // With every shotgun round restored, it plays the cock sound and
                            // returns to IdleState.
                            if (parentFsm._ControllingFsm._Shotgun_UsedAmmoSpot_List.Count == 0)
                            {
                                Bbh.SoundPlayer.CockGun();
                                SwapState(new IdleState());
                            }
                            else
                            {
                                bSwapToReload = true;
                            }
                            break;
                        case GunType.Rifle:
                            if (parentFsm._ControllingFsm._Rifle_UsedAmmoSpot_List.Count == 0)
                            {
                                Bbh.SoundPlayer.CockGun();
                                SwapState(new IdleState());
                            }
                            else
                            {
                                bSwapToReload = true;
                            }
                            break;
                        default:
                            LgBaseClass.DebugAssert(false, "Add support for this gun type: " + Bbh.MiniGameAvatarFsm.GetCurrentGunType().ToString());
                            break;
                    }
					if(bSwapToReload) {
						// Resets the timer so that each round waits a full interval after the
						// previous one.
						_ReloadDelayTime = 0;
						SetFrameUpdateHandler(Reload);
					}
				}
			}
			
			// Recharge one round and then wait for the next
			void Reload() {
				// Always takes the last entry of the used list, which is the most recently fired
				// slot. This keeps UseAmmo's count-as-index rule valid.
				GameObject reloadSprite = null;
				string reloadAaniPrefix = string.Empty;
                switch (Bbh.MiniGameAvatarFsm.GetCurrentGunType())
                {
                    case GunType.Shotgun:
                        if (Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.RentedShotgun).UniqueId))
                        {
                            reloadAaniPrefix = "SpecialAmmo_Reload_";
                        }
                        else
                        {
                            reloadAaniPrefix = "SSAmmo_Reload_";
                        }
                        reloadSprite = LgBaseClass.GameObjectFindChild(parentFsm._ControllingFsm._Shotgun_UsedAmmoSpot_List[parentFsm._ControllingFsm._Shotgun_UsedAmmoSpot_List.Count - 1], "ReloadSprite");

                        reloadSprite.SetActive(true);
                        LgBaseClass.GameObjectFindChild(parentFsm._ControllingFsm._Shotgun_UsedAmmoSpot_List[parentFsm._ControllingFsm._Shotgun_UsedAmmoSpot_List.Count - 1], "FireSprite").SetActive(false);
                        // Removing the slot lowers the used count, so the next UseAmmo fires this
                        // same slot again.
                        parentFsm._ControllingFsm._Shotgun_UsedAmmoSpot_List.RemoveAt(parentFsm._ControllingFsm._Shotgun_UsedAmmoSpot_List.Count - 1);
                        break;
                    case GunType.Rifle:
                        if (Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.RentedRifle).UniqueId))
                        {
                            reloadAaniPrefix = "SpecialRifle_Reload_";
                        }
                        else
                        {
                            reloadAaniPrefix = "Rifle_Reload_";
                        }
                        // The rifle branch mirrors the shotgun steps, using the rifle used list
                        // and the rented rifle prefixes.
                        reloadSprite = LgBaseClass.GameObjectFindChild(parentFsm._ControllingFsm._Rifle_UsedAmmoSpot_List[parentFsm._ControllingFsm._Rifle_UsedAmmoSpot_List.Count - 1], "ReloadSprite");

                        reloadSprite.SetActive(true);
                        LgBaseClass.GameObjectFindChild(parentFsm._ControllingFsm._Rifle_UsedAmmoSpot_List[parentFsm._ControllingFsm._Rifle_UsedAmmoSpot_List.Count - 1], "FireSprite").SetActive(false);
                        parentFsm._ControllingFsm._Rifle_UsedAmmoSpot_List.RemoveAt(parentFsm._ControllingFsm._Rifle_UsedAmmoSpot_List.Count - 1);
                        break;
                    default:
                        LgBaseClass.DebugAssert(false, "Add support for this gun type: " + Bbh.MiniGameAvatarFsm.GetCurrentGunType().ToString());
                        break;
                }

				// Plays the chamber sound once for each restored round.
				Bbh.SoundPlayer.ChamberRound();
				// The component is added on first use if the reload sprite has none.
				UISpriteAnimation reloadAni = reloadSprite.GetComponent<UISpriteAnimation>();
				if(reloadAni == null) {
					reloadAni = reloadSprite.AddComponent<UISpriteAnimation>();
				}
				reloadAni.loop = false;
				reloadAni.namePrefix = reloadAaniPrefix;
				reloadAni.Reset();
				
				reloadAni.namePrefix = reloadAaniPrefix;
				reloadAni.Reset();
				// Sets the reload sprite's AnimatedAlpha to fully opaque so the restored round is
				// visible.
				reloadSprite.GetComponent<AnimatedAlpha>().alpha = 1;
				// Goes back to waiting before the next round is restored.
				SetFrameUpdateHandler(WaitToReload);
			}
			
			protected override void ExitState() {
				// Runs on any exit, whether the reload finished or was cancelled.
				parentFsm._bReloading = false;
			}
		}
	}
}
