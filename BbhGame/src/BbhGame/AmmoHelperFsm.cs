/*
 * Tracks the hunt HUD's ammo display for the current gun and refills it one round at a time.
 * UseAmmo fires the next unused spot from the controlling HUD's shotgun or rifle spot list and
 * records it in the matching used list. DoReload only raises a flag, which the idle state polls
 * each frame before switching to the reload state. The reload state pops spots off the end of the
 * used list at a fixed interval until the list is empty or the HUD cancels, then returns to idle.
 * Both states read and write the used lists and reload button owned by the controlling HUD FSM.
 */
using BelviMex;
using BelviMex.CoreClasses;
using UnityEngine;

namespace BbhGame
{
	internal class AmmoHelperFsm : LgFsm
	{
		/// <summary>
		/// True from ReloadState.EnterState until that state exits.
		/// </summary>
		public bool _bReloading;
		
		private BbhHuntHudFsm _ControllingFsm;
		/// <summary>
		/// Set by DoReload and polled by IdleState.FrameUpdate; cleared on every idle entry so one
		/// request starts only one reload.
		/// </summary>
		private bool _bDoReload;
		/// <summary>
		/// Label looked up on each idle entry; UseAmmo animates it when a shot is attempted with no
		/// rounds left.
		/// </summary>
		private GameObject _ReloadHint;
		
		public AmmoHelperFsm(BbhHuntHudFsm controllingFsm)
		{
			_ControllingFsm = controllingFsm;
			// Starts in idle, which resolves the reload hint and clears any pending reload
			// request.
			SwapState(new IdleState());
		}
		
		/// <summary>
		/// Only requests a reload; the switch to ReloadState happens on the idle state's next frame
		/// update. The request is not raised when the current gun has no spent spots, e.g. a full
		/// magazine.
		/// </summary>
		public void DoReload()
		{
			// Clearing the cancel flag first keeps a cancel from an earlier reload from stopping
			// this one at its first round.
			_ControllingFsm._bCancelReloading = false;
			if (_ControllingFsm._Shotgun_UsedAmmoSpot_List.Count > 0 &&
			    Bbh.HuntAvatarFsm.GetCurrentGunType() == GunType.Shotgun)
			{
				_bDoReload = true;
			}
			else if (_ControllingFsm._Rifle_UsedAmmoSpot_List.Count > 0 &&
					 Bbh.HuntAvatarFsm.GetCurrentGunType() == GunType.Rifle)
			{	
				_bDoReload = true;
			}
			if (_bDoReload)
			{
				
			}
		}
		
		/// <summary>
		/// Returns true only when a round was fired. The used list's count doubles as the index of
		/// the next spot: with 5 spots and 2 used, spot [2] fires and the count becomes 3. With all
		/// spots used, nothing fires and the reload hint animates instead.
		/// </summary>
		public bool UseAmmo()
		{	
			bool result = false;
			GameObject target = null;
			
			switch (Bbh.HuntAvatarFsm.GetCurrentGunType())
			{
				case GunType.Shotgun:
					if (_ControllingFsm._Shotgun_UsedAmmoSpot_List.Count < _ControllingFsm._Shotgun_AmmoSpot_List.Count)
					{
						target = _ControllingFsm._Shotgun_AmmoSpot_List[_ControllingFsm._Shotgun_UsedAmmoSpot_List.Count];
						_ControllingFsm._bCanReload_Shotgun = true;
						_ControllingFsm._Shotgun_UsedAmmoSpot_List.Add(target);
						// Fire sprite on and reload sprite off marks the spot as spent.
						GameObject fireSprite = LgBaseClass.GameObjectFindChild(target, "FireSprite");
						fireSprite.SetActive(true);
						GameObject reloadSprite = LgBaseClass.GameObjectFindChild(target, "ReloadSprite");
						reloadSprite.SetActive(false);
						AnimationManager.PlayAnimation(fireSprite, BbhGuiAnimBank.Animations.AmmoFade_Out, false, false);
						UISpriteAnimation spriteAnimation = 
							fireSprite.GetComponent<UISpriteAnimation>();
						// The animation component is added on a spot's first shot and reused
						// afterwards.
						if (spriteAnimation == null) {
							spriteAnimation = fireSprite.AddComponent<UISpriteAnimation>();
						}
						spriteAnimation.loop = false;
						
						// The rented-shotgun powerup selects a different set of fire frames.
						if (Bbh.CurrentPlayer.HavePowerup(
							PowerupData.GetPowerupByType(PowerupType.RentedShotgun).UniqueId
						)) {
							spriteAnimation.namePrefix = "SpecialAmmo_Fire_";
						} else {
							spriteAnimation.namePrefix = "SSAmmo_Fire_";
						}
						
						// Restarts the one-shot animation so the newly chosen prefix plays from
						// its first frame.
						spriteAnimation.Reset();
						result = true;
						Bbh.SoundPlayer.EjectShell();
					}
					else if (_ReloadHint != null)
					{
						AnimationManager.PlayAnimation(_ReloadHint, BbhGuiAnimBank.Animations.HuntHudModifyTimeLabel, false, false);
					}
					
					// The reload button and its parent are shown only once the magazine is empty,
					// and hidden otherwise.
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
				// Same steps as the shotgun case, using the rifle lists and rifle frame prefixes.
				case GunType.Rifle:
					if (_ControllingFsm._Rifle_UsedAmmoSpot_List.Count < _ControllingFsm._Rifle_AmmoSpot_List.Count)
					{
						target = _ControllingFsm._Rifle_AmmoSpot_List[_ControllingFsm._Rifle_UsedAmmoSpot_List.Count];
						_ControllingFsm._bCanReload_Rifle = true;
						_ControllingFsm._Rifle_UsedAmmoSpot_List.Add(target);
						GameObject fireSprite = LgBaseClass.GameObjectFindChild(target, "FireSprite");
						fireSprite.SetActive(true);
						GameObject reloadSprite = LgBaseClass.GameObjectFindChild(target, "ReloadSprite");
						reloadSprite.SetActive(false);
						AnimationManager.PlayAnimation(fireSprite, BbhGuiAnimBank.Animations.AmmoFade_Out, false, false);
						UISpriteAnimation spriteAnimation = 
							fireSprite.GetComponent<UISpriteAnimation>();
						if (spriteAnimation == null) {
							spriteAnimation = fireSprite.AddComponent<UISpriteAnimation>();
						}
						spriteAnimation.loop = false;
						
						if (Bbh.CurrentPlayer.HavePowerup(
							PowerupData.GetPowerupByType(PowerupType.RentedRifle).UniqueId
						)) {
							spriteAnimation.namePrefix = "SpecialRifle_Fire_";
						} else {
							spriteAnimation.namePrefix = "Rifle_Fire_";
						}
						
						spriteAnimation.Reset();
						result = true;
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
					LgBaseClass.DebugAssert(false, "Add support for this gun type: " + Bbh.HuntAvatarFsm.GetCurrentGunType().ToString());
					break;
			}
			return result;
		}
		
		private class IdleState : LgFsmState<AmmoHelperFsm>
		{
			protected override void EnterState()
			{
				parentFsm._bDoReload = false;
				
				// The hint label is looked up again on every idle entry.
				parentFsm._ReloadHint = AssetManager.FindGameObjectByUID(1427218038);
				
				string message = string.Empty;
				// Maps the reload keybind to display text; an unlisted key asserts and leaves the
				// text empty.
				switch (Bbh.CurrentPlayer.Keybind_Reload)
				{
					case KeyCode.Mouse0:	message = "Left Click";		break;
					case KeyCode.Mouse1:	message = "Right Click";	break;
					case KeyCode.Space:		message = "Spacebar";		break;
					case KeyCode.LeftControl:		message = "Left Control";		break;
					case KeyCode.LeftShift:	message = "Left Shift";		break;
					case KeyCode.W:			message = "W";				break;
					case KeyCode.A:			message = "A";				break;
					case KeyCode.S:			message = "S";				break;
					case KeyCode.D:			message = "D";				break;
					default: LgBaseClass.DebugAssert(false, "Add support for this keyCode: " + Bbh.CurrentPlayer.Keybind_Reload);break;
				}
				
				// On iOS and Android the touch gesture text replaces the key name, whatever the
				// keybind is.
				if (LgBaseClass.IsIos() || LgBaseClass.IsAndroid())
				{
					parentFsm._ReloadHint.GetComponent<UILabel>().text = "Two Finger Tap";
				}
				else
				{
					parentFsm._ReloadHint.GetComponent<UILabel>().text = message;
				}
			}
			
			protected override void FrameUpdate()
			{
				if (parentFsm._bDoReload)
				{
					SwapState(new ReloadState());
				}
			}
		}
		
		private class ReloadState : LgFsmState<AmmoHelperFsm>
		{
			protected override void EnterState()
			{
				// The reload button stays hidden for the whole reload.
				parentFsm._ControllingFsm._ReloadButtonToHide.SetActive(false);
				parentFsm._ControllingFsm._ReloadButtonToHide.transform.parent.gameObject.SetActive(false);
				
				// The number of rounds to refill is the spent count at the moment the reload
				// starts.
				switch (Bbh.HuntAvatarFsm.GetCurrentGunType())
				{
					case GunType.Rifle:
						_TotalBulletsToReload = parentFsm._ControllingFsm._Rifle_UsedAmmoSpot_List.Count;
						break;
					case GunType.Shotgun:
						_TotalBulletsToReload = parentFsm._ControllingFsm._Shotgun_UsedAmmoSpot_List.Count;
						break;
					default:
						LgBaseClass.DebugAssert(false, "Add support for this gun type: " + Bbh.HuntAvatarFsm.GetCurrentGunType().ToString());
						break;
				}
				
				_TotalReloadTime = Bbh.CurrentGun.Current_ReloadSpeed;
				// Splits the gun's reload time evenly per round: a reload speed of 1.5 with 3
				// spent rounds gives 0.5 seconds per round.
				_ReloadDelayTarget = _TotalReloadTime / _TotalBulletsToReload;
					
				parentFsm._bReloading = true;
				SetFrameUpdateHandler(WaitToReload);
			}
			
			/// <summary>
			/// Accumulates frame time until one round's delay has passed. It then returns to idle
			/// if the reload was cancelled or no spent spots remain; otherwise it hands one frame
			/// to Reload.
			/// </summary>
			private void WaitToReload()
			{
				DelayFrameUpdate(0);
				
				_ReloadDelayTime += Time.deltaTime;
				if (_ReloadDelayTime >= _ReloadDelayTarget)
				{
					// Cancelling is honoured only when fast play is off.
					if (!Bbh._bEnableFastPlay &&
						parentFsm._ControllingFsm._bCancelReloading)
					{
						Bbh.SoundPlayer.CockGun();
						SwapState(new IdleState());
					}
					
					bool doReload = false;
					switch (Bbh.HuntAvatarFsm.GetCurrentGunType())
					{
						case GunType.Shotgun:
							if (parentFsm._ControllingFsm._Shotgun_UsedAmmoSpot_List.Count == 0)
							{
								Bbh.SoundPlayer.CockGun();
								SwapState(new IdleState());
							}
							else
							{
								doReload = true;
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
								doReload = true;
							}
							break;
						default:
							LgBaseClass.DebugAssert(false, "Add support for this gun type: " + Bbh.HuntAvatarFsm.GetCurrentGunType().ToString());
							break;
					}
					
					if (doReload)
					{
						// The timer restarts so the next round waits a full delay again.
						_ReloadDelayTime = 0;
						SetFrameUpdateHandler(Reload);
					}
				}
			}
			
			/// <summary>
			/// Refills the newest spent spot, the last one in the used list, so spots refill in
			/// reverse firing order: after firing 0, 1 and 2, it reloads 2, then 1, then 0.
			/// Removing from the end keeps the used count equal to the index UseAmmo fires next.
			/// </summary>
			private void Reload()
			{
				GameObject spot = null;
				string sprefix = string.Empty;
				switch (Bbh.HuntAvatarFsm.GetCurrentGunType())
				{
					case GunType.Shotgun:
						
						
						if (Bbh.CurrentPlayer.HavePowerup(
							PowerupData.GetPowerupByType(PowerupType.RentedShotgun).UniqueId
						)) {
							sprefix = "SpecialAmmo_Reload_";
						} else {
							sprefix = "SSAmmo_Reload_";
						}
						
						spot = LgBaseClass.GameObjectFindChild(parentFsm._ControllingFsm._Shotgun_UsedAmmoSpot_List[
							parentFsm._ControllingFsm._Shotgun_UsedAmmoSpot_List.Count - 1], "ReloadSprite");
						spot.SetActive(true);
						GameObject fireSprite = LgBaseClass.GameObjectFindChild(parentFsm._ControllingFsm._Shotgun_UsedAmmoSpot_List[
							parentFsm._ControllingFsm._Shotgun_UsedAmmoSpot_List.Count - 1], "FireSprite");
						fireSprite.SetActive(false);
						parentFsm._ControllingFsm._Shotgun_UsedAmmoSpot_List.RemoveAt(parentFsm._ControllingFsm._Shotgun_UsedAmmoSpot_List.Count - 1);
						break;
					case GunType.Rifle:
						if (Bbh.CurrentPlayer.HavePowerup(
							PowerupData.GetPowerupByType(PowerupType.RentedRifle).UniqueId
						)) {
							sprefix = "SpecialRifle_Reload_";
						} else {
							sprefix = "Rifle_Reload_";
						}
						
						spot = LgBaseClass.GameObjectFindChild(parentFsm._ControllingFsm._Rifle_UsedAmmoSpot_List[
							parentFsm._ControllingFsm._Rifle_UsedAmmoSpot_List.Count - 1], "ReloadSprite");
						spot.SetActive(true);
						GameObject fireSprite1 = LgBaseClass.GameObjectFindChild(parentFsm._ControllingFsm._Rifle_UsedAmmoSpot_List[
							parentFsm._ControllingFsm._Rifle_UsedAmmoSpot_List.Count - 1], "FireSprite");
						fireSprite1.SetActive(false);
						parentFsm._ControllingFsm._Rifle_UsedAmmoSpot_List.RemoveAt(parentFsm._ControllingFsm._Rifle_UsedAmmoSpot_List.Count - 1);
						break;
					default:
						LgBaseClass.DebugAssert(false, "Add support for this gun type: " + Bbh.HuntAvatarFsm.GetCurrentGunType().ToString());
						break;
				}
				
				Bbh.SoundPlayer.ChamberRound();
				
				UISpriteAnimation spriteAnimation = 
					spot.GetComponent<UISpriteAnimation>();
				if (spriteAnimation == null) {
					spriteAnimation = spot.AddComponent<UISpriteAnimation>();
				}
				spriteAnimation.loop = false;
				spriteAnimation.namePrefix = sprefix;
				spriteAnimation.Reset();
				
				spriteAnimation.namePrefix = sprefix;
				spriteAnimation.Reset();
				
				
				// Puts the spot back to full opacity after the fire animation's fade-out.
				AnimatedAlpha aa = spot.GetComponent<AnimatedAlpha>();
				aa.alpha = 1f;
				// Goes back to waiting, so each round costs one frame here plus one delay.
				SetFrameUpdateHandler(WaitToReload);
			}
			
			protected override void ExitState()
			{
				// Clears the flag on every exit, whether the reload finished or was cancelled.
				parentFsm._bReloading = false;
				switch (Bbh.HuntAvatarFsm.GetCurrentGunType())
				{
					case GunType.Shotgun:
						for (int i = 0; i < parentFsm._ControllingFsm._Shotgun_AmmoSpot_List.Count; i++)
						{
						}
						break;
					case GunType.Rifle:
						for (int j = 0; j < parentFsm._ControllingFsm._Rifle_AmmoSpot_List.Count; j++)
						{
						}
						break;
					default:
						LgBaseClass.DebugAssert(false, "Add support for this gun type: " + Bbh.HuntAvatarFsm.GetCurrentGunType().ToString());
						break;
				}
			}
			
			private int ReloadedAmmoCount;
			/// <summary>
			/// Seconds elapsed since the last round was refilled.
			/// </summary>
			private float _ReloadDelayTime;
			/// <summary>
			/// The defaults here are overwritten in EnterState before they are used.
			/// </summary>
			private float _ReloadDelayTarget = .1f;
			private float _TotalReloadTime = .5f;
			private int _TotalBulletsToReload;
		}
	}
}
