/*
 * Moves the aiming reticle each frame and reports where a shot would land. The outer reticle
 * follows the mouse or first touch, mapped into the shooting collider widget's area. The inner
 * reticle eases toward the outer one at the gun's aim speed, using a smoothed speed multiplier; it
 * is pushed downward while reloading and offset upward by recoil. The inner reticle's position is
 * converted back to screen pixels and written to the controlling FSM's _ReticleShootPos. The
 * reticle objects are found on IdleState entry and stored on this FSM, and the recoil stored on
 * the controlling FSM decays here.
 */
using UnityEngine;
using BelviMex;
using BelviMex.CoreClasses;
using BelviMex.AnimationManager;

namespace BbhGame {
	class MinigameGunHelperFsm : LgFsm {
		BbhMiniGameHudFsm _ControllingFsm;
		double			_CurrentTime;
		GameObject _ShootingCollider;
		GameObject _Reticle_Inner;
		GameObject _Reticle_Outer;

		//===================================================================================================//
		//                                        PUBLIC METHODS                                             //
		//===================================================================================================//
		public MinigameGunHelperFsm(BbhMiniGameHudFsm controllingFsm) {
			_ControllingFsm = controllingFsm;
			// IdleState is the only state. Its entry looks up the collider and the reticles, which
			// Reticle needs on every frame.
			SwapState(new IdleState());
		}
		
		//===================================================================================================//
		//                                        STATES                                                     //
		//===================================================================================================//
		class IdleState : LgFsmState<MinigameGunHelperFsm> {
			/// <summary>
			/// Inner reticle position without the current recoil. It is re-read from the inner
			/// reticle each frame, then stepped toward the outer one.
			/// </summary>
			Vector3 _ReticleBasePosition;
			bool _bReticleBusy = false;
			/// <summary>
			/// Smoothed speed multiplier that eases toward Bbh.TargetMovementMagnitude by 1% of the
			/// gap each frame.
			/// </summary>
			float _CurrentMagnitude = 0;
			float _WeaponSwapSpeedIncrease = 1;
			public IdleState() { }

			protected override void EnterState() {
				parentFsm._ShootingCollider = AssetManager.FindGameObjectByUID(1430425706);
				parentFsm._Reticle_Inner = AssetManager.FindGameObjectByUID(1430425715);
				parentFsm._Reticle_Outer = AssetManager.FindGameObjectByUID(1430425716);

				// Both platforms park the outer reticle at y -1000. Desktop shows it, while iOS
				// and Android hide both reticles.
				if(!LgBaseClass.IsIos() && !LgBaseClass.IsAndroid()) {
					parentFsm._Reticle_Outer.transform.localPosition = new Vector3(0, -1000);
					parentFsm._Reticle_Outer.SetActive(true);
				}
				else {
					parentFsm._Reticle_Outer.transform.localPosition = new Vector3(0, -1000);
					parentFsm._Reticle_Inner.SetActive(false);
					parentFsm._Reticle_Outer.SetActive(false);
				}
			}
			
			protected override void FrameUpdate() {
				Reticle();
			}
			
			void Reticle() {
				_WeaponSwapSpeedIncrease = 1.0f;
				
				// Half the collider widget's size. Reticle coordinates are centred on 0 and span
				// plus or minus these values.
				float halfWidth = parentFsm._ShootingCollider.GetComponent<UIWidget>().width / 2;
				float halfHeight = parentFsm._ShootingCollider.GetComponent<UIWidget>().height / 2;
				float reticleX = 0;
				float reticleY = 0;
				if (LgBaseClass.IsIos () || LgBaseClass.IsAndroid ()) {		//For iOS & Android, use the tapping
					if (LgBaseClass.IsEditor ()) {
						// Example: for a widget 800 wide (halfWidth 400), a pointer a quarter of
						// the way across the screen gives 800 × 0.25 − 400 = −200. The clamp keeps
						// the reticle inside the widget.
						reticleX = Mathf.Clamp (halfWidth * 2 * (Input.mousePosition.x / Screen.width) - halfWidth, -halfWidth, halfWidth);
						reticleY = Mathf.Clamp (halfHeight * 2 * (Input.mousePosition.y / Screen.height) - halfHeight, -halfHeight, halfHeight);
					} else {
						// With no touch, reticleX and reticleY stay 0, so the outer reticle goes
						// to the widget centre.
						if (Input.touchCount > 0) {
							reticleX = Mathf.Clamp (halfWidth * 2 * (Input.GetTouch (0).position.x / Screen.width) - halfWidth, -halfWidth, halfWidth);
							reticleY = Mathf.Clamp (halfHeight * 2 * (Input.GetTouch (0).position.y / Screen.height) - halfHeight, -halfHeight, halfHeight);
						}
					}
				} else {
					reticleX = Mathf.Clamp(halfWidth * 2 * (Input.mousePosition.x / Screen.width) - halfWidth, -halfWidth, halfWidth);
					reticleY = Mathf.Clamp(halfHeight * 2 * (Input.mousePosition.y / Screen.height) - halfHeight, -halfHeight, halfHeight);
				}
				parentFsm._Reticle_Outer.transform.localPosition = new Vector3(reticleX, reticleY, 0);
				_ReticleBasePosition = parentFsm._Reticle_Inner.transform.localPosition;
				
				float fastPlayOffset = 0;
				Vector3 fastPlayMovement = new Vector3(0, 0 + fastPlayOffset, 0);
				
				_bReticleBusy = false;
				// While reloading, the speed factor ends at 1.5 and the movement target is forced
				// to 1. fastPlayMovement pulls x toward 0 and y down by 1000, scaled by interp.
				if(parentFsm._ControllingFsm.IsReloading()) {
					_WeaponSwapSpeedIncrease = 2;
					if(parentFsm._ControllingFsm.IsReloading()) {
						_WeaponSwapSpeedIncrease = 1.5f;
					}
					_bReticleBusy = true;
					fastPlayOffset = -1000;
					fastPlayMovement = new Vector3(-_ReticleBasePosition.x, 0 + fastPlayOffset, 0);
				}
				
				//Calculate the direction to go then normalize it.
				Vector3 dir = parentFsm._Reticle_Outer.transform.localPosition - _ReticleBasePosition;
				// Fraction of the remaining gap covered this frame, before the magnitude
				// multiplier is applied.
				float interp = Bbh.CurrentGun.Current_AimSpeed * (Time.deltaTime * _WeaponSwapSpeedIncrease);
				
				//Update the speed we are travelling to crosshair to.
				if(_bReticleBusy) {
					Bbh.TargetMovementMagnitude = 1;
				}
				else if(dir.sqrMagnitude > halfHeight * .6f * (halfHeight * .6f)) {
					Bbh.TargetMovementMagnitude = 3;
				}
				else if(dir.sqrMagnitude > halfHeight * .4f * (halfHeight * .4f)) {
					Bbh.TargetMovementMagnitude = 2;
				}
				else {
					Bbh.TargetMovementMagnitude = 1;
				}
				_CurrentMagnitude += (Bbh.TargetMovementMagnitude - _CurrentMagnitude) * .01f;
				dir *= (interp * _CurrentMagnitude);
				fastPlayMovement *= interp;
				
				//Set the new position.
				_ReticleBasePosition += dir;
				_ReticleBasePosition += fastPlayMovement;
				
				//Apply the shotgun's recoil
				parentFsm._ControllingFsm._CurrentRecoil *= .95f;
				if (parentFsm._ControllingFsm._CurrentRecoil < 0) {
					parentFsm._ControllingFsm._CurrentRecoil = 0;
				}
				
				// Fast play snaps the inner reticle to the outer one, skipping smoothing and
				// recoil.
				if (Bbh._bEnableFastPlay) {
					parentFsm._Reticle_Inner.transform.localPosition = parentFsm._Reticle_Outer.transform.localPosition;
				} else {
					parentFsm._Reticle_Inner.transform.localPosition = new Vector3(_ReticleBasePosition.x, _ReticleBasePosition.y + parentFsm._ControllingFsm._CurrentRecoil, _ReticleBasePosition.z);
				}
				float currentPosX = parentFsm._Reticle_Inner.transform.localPosition.x;
				float currentPosY = parentFsm._Reticle_Inner.transform.localPosition.y;
				// Reverses the pointer mapping to get a 0..1 fraction, then scales it to screen
				// pixels. Example: x −200 with halfWidth 400 gives 0.25 of Screen.width.
				float gunPosX = (currentPosX + halfWidth) / (halfWidth * 2);
				float gunPosY = (currentPosY + halfHeight) / (halfHeight * 2);
				parentFsm._ControllingFsm._ReticleShootPos = new Vector3(Screen.width * gunPosX, Screen.height * gunPosY, 0);
			}
		}
	}
}
