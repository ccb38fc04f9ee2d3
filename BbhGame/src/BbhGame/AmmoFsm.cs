/*
 * Tracks the ammo display for the current shotgun or rifle on the shooting HUD and refills it one
 * round at a time. UseAmmo marks the next unused ammo spot as spent by appending it to the used
 * list held by the controlling BbhShootingHud. DoReload raises a flag that the idle state picks up
 * on a later frame, which moves the machine into the reload state. The reload state alternates
 * between a short wait and refilling the most recently spent spot until the used list is empty or
 * the HUD's cancel flag is set, then returns to idle. The HUD holds the ammo lists and flags; this
 * machine reads and updates them.
 */
using UnityEngine;
using System;

using BelviMex;
using BelviMex.CoreClasses;


namespace BbhGame
{
    class AmmoFsm : LgFsm
    {
		/// <summary>
		/// Set true while the reload state is active and cleared when it exits, so outside code can
		/// tell that a reload is running.
		/// </summary>
		public bool	_bReloading;
        // Lifecycle
        private BbhShootingHud _ControllingFsm = null;
		/// <summary>
		/// Reload request. DoReload sets it and only entering IdleState clears it, so the idle
		/// state's per-frame check sees it on the update after the call.
		/// </summary>
		private bool _bDoReload;
		
		/// <summary>
		/// Label that shows the reload key. Its text is filled in on entering idle, and it is
		/// animated when the player fires with no rounds left.
		/// </summary>
		GameObject	_ReloadHint;

        public AmmoFsm(BbhShootingHud controllingFsm)
        {
            _ControllingFsm = controllingFsm;
            // Starting in idle also looks up the reload hint and clears any pending reload
            // request.
            SwapState(new IdleState());
        }

        /// <summary>
        /// Requests a reload only when the current gun has at least one spent spot; with nothing
        /// spent, the flag is left as it was. The HUD's cancel flag is cleared first so that a
        /// cancel left over from an earlier reload does not end this one at its first wait.
        /// </summary>
        public void DoReload()
        {
			_ControllingFsm._bCancelReloading = false;
			
			if(_ControllingFsm._Shotgun_UsedAmmoSpot_List.Count > 0 && Bbh.HuntAvatarFsm.GetCurrentGunType() == GunType.Shotgun) {
				_bDoReload = true;
			}
			else if(_ControllingFsm._Rifle_UsedAmmoSpot_List.Count > 0 && Bbh.HuntAvatarFsm.GetCurrentGunType() == GunType.Rifle) {
				_bDoReload = true;
			}
			
			if (_bDoReload) {
			}
        }

        /// <summary>
        /// Spends one round of the current gun and returns whether one was available. Spots are
        /// spent in list order: with 6 spots and 2 already used, spot index 2 is appended to the
        /// used list, making the count 3. When every spot is used, nothing changes, the reload hint
        /// is animated and false is returned.
        /// </summary>
        public bool UseAmmo()
        {
			bool bHadAmmo = false;
			GameObject	tempGameObject = null;

			switch (Bbh.HuntAvatarFsm.GetCurrentGunType())
			{
				case GunType.Shotgun:
					if(_ControllingFsm._Shotgun_UsedAmmoSpot_List.Count < _ControllingFsm._Shotgun_AmmoSpot_List.Count)
			        {
						// Set the ammo sprite ammo to be not used
						tempGameObject = _ControllingFsm._Shotgun_AmmoSpot_List[_ControllingFsm._Shotgun_UsedAmmoSpot_List.Count];
						// There is now at least one shotgun round to reload.
						_ControllingFsm._bCanReload_Shotgun = true;
						_ControllingFsm._Shotgun_UsedAmmoSpot_List.Add(tempGameObject);
						
						GameObject fireIcon = LgBaseClass.GameObjectFindChild(tempGameObject, "FireSprite");
						fireIcon.SetActive(true);
						LgBaseClass.GameObjectFindChild(tempGameObject, "ReloadSprite").SetActive(false);
						
						AnimationManager.PlayAnimation(fireIcon, BbhGuiAnimBank.Animations.AmmoFade_Out);
						UISpriteAnimation	spriteAnimation = fireIcon.GetComponent<UISpriteAnimation>();
						// Adds the sprite animation the first time this spot is fired, so later
						// shots from the same spot reuse it.
						if(spriteAnimation == null) {
							spriteAnimation = fireIcon.AddComponent<UISpriteAnimation>();
						}
						spriteAnimation.loop = false;
						
						// The rented-shotgun powerup switches to a different set of fire frames.
						if(Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.RentedShotgun).UniqueId))
						{
							spriteAnimation.namePrefix = "SpecialAmmo_Fire_";
						}
						else
						{
							spriteAnimation.namePrefix = "SSAmmo_Fire_";
						}
						
						// Restarts the one-shot animation from its first frame with the prefix
						// just chosen.
						spriteAnimation.Reset();
						
						bHadAmmo = true;
						
						Bbh.SoundPlayer.EjectShell();
			        }
			        else
			        {
						if(_ReloadHint != null)
							AnimationManager.PlayAnimation(_ReloadHint, BbhGuiAnimBank.Animations.HuntHudModifyTimeLabel);
			        }
					break;

				case GunType.Rifle:
					// Same steps as the shotgun branch, applied to the rifle lists and rifle frame
					// names.
					if(_ControllingFsm._Rifle_UsedAmmoSpot_List.Count < _ControllingFsm._Rifle_AmmoSpot_List.Count)
			        {
						// Set the ammo sprite ammo to be not used
						tempGameObject = _ControllingFsm._Rifle_AmmoSpot_List[_ControllingFsm._Rifle_UsedAmmoSpot_List.Count];
						_ControllingFsm._bCanReload_Rifle = true;
						_ControllingFsm._Rifle_UsedAmmoSpot_List.Add(tempGameObject);
						
						GameObject fireIcon = LgBaseClass.GameObjectFindChild(tempGameObject, "FireSprite");
						fireIcon.SetActive(true);
						LgBaseClass.GameObjectFindChild(tempGameObject, "ReloadSprite").SetActive(false);
						
						AnimationManager.PlayAnimation(fireIcon, BbhGuiAnimBank.Animations.AmmoFade_Out);
						UISpriteAnimation	spriteAnimation = fireIcon.GetComponent<UISpriteAnimation>();
						if(spriteAnimation == null) {
							spriteAnimation = fireIcon.AddComponent<UISpriteAnimation>();
						}
						spriteAnimation.loop = false;
						
						if(Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.RentedRifle).UniqueId))
						{
							spriteAnimation.namePrefix = "SpecialRifle_Fire_";
						}
						else
						{
							spriteAnimation.namePrefix = "Rifle_Fire_";
						}
							
						spriteAnimation.Reset();
						
						bHadAmmo = true;
						
						Bbh.SoundPlayer.EjectShell();
			        }
			        else
			        {
						if(_ReloadHint != null)
							AnimationManager.PlayAnimation(_ReloadHint, BbhGuiAnimBank.Animations.HuntHudModifyTimeLabel);
			        }
					break;

				default:
					// Only shotgun and rifle are handled; any other gun type asserts and reports
					// no ammo.
					LgBaseClass.DebugAssert(false, "Add support for this gun type: " + Bbh.HuntAvatarFsm.GetCurrentGunType());
					break;
			}

			return bHadAmmo;
        }

        #region States
        // Inner Classes
        class IdleState : LgFsmState<AmmoFsm>
        {
	        /// <summary>
	        /// Clears the reload request, finds the reload hint label, and writes the name of the
	        /// player's reload key into it. Keys outside the listed ones trip the debug assert and
	        /// leave the label text empty.
	        /// </summary>
	        protected override void EnterState ()
	        {
				parentFsm._bDoReload = false;
				parentFsm._ReloadHint = AssetManager.FindGameObjectByUID(1427218038);
		
				string keyText = string.Empty;
				
				switch(Bbh.CurrentPlayer.Keybind_Reload)
				{
					case KeyCode.Mouse0:
						keyText = "Left Click";
						break;
					case KeyCode.Mouse1:
						keyText = "Right Click";
						break;
					case KeyCode.Space:
						keyText = "Spacebar";
						break;
					case KeyCode.LeftControl:
						keyText = "Left Control";
						break;
					case KeyCode.LeftShift:
						keyText = "Left Shift";
						break;
					case KeyCode.W:
						keyText = "W";
						break;
					case KeyCode.A:
						keyText = "A";
						break;
					case KeyCode.S:
						keyText = "S";
						break;
					case KeyCode.D:
						keyText = "D";
						break;
					default:
						LgBaseClass.DebugAssert(false, "Add support for this keyCode: " + Bbh.CurrentPlayer.Keybind_Reload);
						break;
				}
				
				parentFsm._ReloadHint.GetComponent<UILabel>().text = keyText;
	        }

	        protected override void FrameUpdate()
	        {
				// This is polled every frame, so a DoReload call takes effect on the next update
				// rather than immediately.
				if (parentFsm._bDoReload)
				{
		            SwapState(new ReloadState());
		        }
		    }
        }

        /// <summary>
        /// Refills one spent spot per cycle. WaitToReload waits out the delay, then hands the frame
        /// update to Reload, which restores the last spent spot and hands the frame update back.
        /// </summary>
        class ReloadState : LgFsmState<AmmoFsm>
        {
            int ReloadedAmmoCount;

            float _ReloadDelayTime = 0;
            float _ReloadDelayTarget = 0.1f;

            protected override void EnterState()
            {
				// Overrides the field default, so each round is refilled after about 0.02 seconds
				// of accumulated frame time. At 60 frames per second, two frames add up to about
				// 0.033 seconds, so a round comes back roughly every second frame.
				_ReloadDelayTarget = 0.02f;
            	
				parentFsm._bReloading = true;
				
                SetFrameUpdateHandler(WaitToReload);
            }

            void WaitToReload()
            {
				DelayFrameUpdate(0f);
				
				// Time keeps adding up until the check passes. It is reset to zero only after the
				// used list is found non-empty, just before a refill.
				_ReloadDelayTime += Time.deltaTime;
			
				if(_ReloadDelayTime >= _ReloadDelayTarget)
				{
					// A cancel raised on the HUD during the reload plays the cocking sound and
					// returns the machine to idle.
					if(parentFsm._ControllingFsm._bCancelReloading)
					{
						Bbh.SoundPlayer.CockGun();
						
						SwapState(new IdleState());
					}
				
		            bool bAmmoCheckPass = false;
		
		            switch (Bbh.HuntAvatarFsm.GetCurrentGunType())
		            {
		                case GunType.Shotgun:
							// No spent shotgun spots left means the magazine is full, so the
							// reload ends with the cocking sound.
							if(parentFsm._ControllingFsm._Shotgun_UsedAmmoSpot_List.Count == 0)
				            {
								Bbh.SoundPlayer.CockGun();
					
								SwapState(new IdleState());
				            }
							else {
								bAmmoCheckPass = true;
							}
		                    break;

		                case GunType.Rifle:
							if(parentFsm._ControllingFsm._Rifle_UsedAmmoSpot_List.Count == 0)
				            {
								Bbh.SoundPlayer.CockGun();
					
								SwapState(new IdleState());
				            }
							else {
								bAmmoCheckPass = true;
							}
		                    break;

		                default:
		                    LgBaseClass.DebugAssert(false, "Add support for this gun type: " + Bbh.HuntAvatarFsm.GetCurrentGunType());
		                    break;
		            }
		
					if(bAmmoCheckPass)
					{
						_ReloadDelayTime = 0;
				        SetFrameUpdateHandler(Reload);
					}
				}
            }

            /// <summary>
            /// Restores the most recently spent spot, the last entry of the used list, so spots
            /// refill in the reverse of the order they were fired: with spots 0, 1 and 2 spent,
            /// spot 2 comes back first. It shows the reload sprite, hides the fire sprite, removes
            /// the spot from the used list and plays the reload frames.
            /// </summary>
            void Reload()
            {
				GameObject gameObject = null;
				string reloadPrefix = string.Empty;
				
	            switch (Bbh.HuntAvatarFsm.GetCurrentGunType())
	            {
	                case GunType.Shotgun:
						if(Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.RentedShotgun).UniqueId))
						{
							reloadPrefix = "SpecialAmmo_Reload_";
						}
						else
						{
							reloadPrefix = "SSAmmo_Reload_";
						}
					
						gameObject = LgBaseClass.GameObjectFindChild(parentFsm._ControllingFsm._Shotgun_UsedAmmoSpot_List[parentFsm._ControllingFsm._Shotgun_UsedAmmoSpot_List.Count - 1], "ReloadSprite");
						gameObject.SetActive(true);
						LgBaseClass.GameObjectFindChild(parentFsm._ControllingFsm._Shotgun_UsedAmmoSpot_List[parentFsm._ControllingFsm._Shotgun_UsedAmmoSpot_List.Count - 1], "FireSprite").SetActive(false);
						parentFsm._ControllingFsm._Shotgun_UsedAmmoSpot_List.RemoveAt(parentFsm._ControllingFsm._Shotgun_UsedAmmoSpot_List.Count - 1);
	                    break;

	                case GunType.Rifle:
						if(Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.RentedRifle).UniqueId))
						{
							reloadPrefix = "SpecialRifle_Reload_";
						}
						else
						{
							reloadPrefix = "Rifle_Reload_";
						}
					
						gameObject = LgBaseClass.GameObjectFindChild(parentFsm._ControllingFsm._Rifle_UsedAmmoSpot_List[parentFsm._ControllingFsm._Rifle_UsedAmmoSpot_List.Count - 1], "ReloadSprite");
						gameObject.SetActive(true);
						LgBaseClass.GameObjectFindChild(parentFsm._ControllingFsm._Rifle_UsedAmmoSpot_List[parentFsm._ControllingFsm._Rifle_UsedAmmoSpot_List.Count - 1], "FireSprite").SetActive(false);
						parentFsm._ControllingFsm._Rifle_UsedAmmoSpot_List.RemoveAt(parentFsm._ControllingFsm._Rifle_UsedAmmoSpot_List.Count - 1);
						break;

	                default:
	                    LgBaseClass.DebugAssert(false, "Add support for this gun type: " + Bbh.HuntAvatarFsm.GetCurrentGunType());
	                    break;
	            }
				
				Bbh.SoundPlayer.ChamberRound();
				
				// Play animation here
				UISpriteAnimation	spriteAnimation = gameObject.GetComponent<UISpriteAnimation>();
				if(spriteAnimation == null) {
					spriteAnimation = gameObject.AddComponent<UISpriteAnimation>();
				}
				spriteAnimation.loop = false;
				spriteAnimation.namePrefix = reloadPrefix;
				spriteAnimation.Reset();
				
				spriteAnimation.namePrefix = reloadPrefix;
				spriteAnimation.Reset();
			
				AnimatedAlpha anim = gameObject.GetComponent<AnimatedAlpha>();
				// Makes the reload sprite fully opaque again.
				anim.alpha = 1;
				
				// Returns to waiting, which either refills the next spot or ends the reload when
				// none are spent.
				SetFrameUpdateHandler(WaitToReload);
			}
            protected override void ExitState()
            {
				// Clears the public reload flag on every exit, whether the reload finished or was
				// cancelled.
				parentFsm._bReloading = false;
			
				switch (Bbh.HuntAvatarFsm.GetCurrentGunType())
				{
					case GunType.Shotgun:
			            for (int i = 0; i < parentFsm._ControllingFsm._Shotgun_AmmoSpot_List.Count; ++i)
						{
						}
						break;
						
					case GunType.Rifle:
						for(int i = 0; i < parentFsm._ControllingFsm._Rifle_AmmoSpot_List.Count; ++i)
			            {
						}
						break;

	                default:
	                    LgBaseClass.DebugAssert(false, "Add support for this gun type: " + Bbh.HuntAvatarFsm.GetCurrentGunType());
	                    break;
				}
            }
        }

        #endregion
    }
}
