/*
 * Drives the aiming reticle on the shooting HUD from the mouse position each frame. On entry, the
 * idle state looks up the shooting area and the two reticle parts. Each frame it places the outer
 * reticle at the mouse position mapped into the shooting area, copies that position to the inner
 * reticle, and writes the matching screen position back to the HUD. It also counts down the HUD's
 * fire delay, tints the inner reticle by whether the gun is ready, decays the HUD's recoil value,
 * and sets the global target movement magnitude from how far the reticle has moved.
 */
using UnityEngine;

using BelviMex;
using BelviMex.CoreClasses;

namespace BbhGame
{
    class ReticleFsm : LgFsm
    {
        // Lifecycle
        private BbhShootingHud _ControllingFsm = null;

		private double _CurrentTime;
		
		GameObject _ShootingCollider;
		
		GameObject	_Reticle_Inner;
		GameObject	_Reticle_Outer;
		
        public ReticleFsm(BbhShootingHud controllingFsm)
        {
            _ControllingFsm = controllingFsm;
            
            SwapState(new IdleState());
        }

        #region States
        // Inner Classes
        class IdleState : LgFsmState<ReticleFsm>
        {
			Vector3 _ReticleBasePosition;
			bool _bReticleBusy;
			float	_CurrentMagnitude; 
			float	_WeaponSwapSpeedIncrease;
			
	        protected override void EnterState ()
	        {
				parentFsm._ShootingCollider = AssetManager.FindGameObjectByUID(1426360177);
				parentFsm._Reticle_Inner = AssetManager.FindGameObjectByUID(1426360176);
				parentFsm._Reticle_Outer = AssetManager.FindGameObjectByUID(1426360175);
		
				// Parks the outer reticle far below the shooting area until the first frame update
				// moves it to the mouse.
				parentFsm._Reticle_Outer.transform.localPosition = new Vector3(0, -1000, 0);
				parentFsm._Reticle_Outer.SetActive(true);
	        }

	        protected override void FrameUpdate()
	        {
	        	Reticle();
				FireRate();
	        }
			
			/// <summary>
			/// Counts the HUD's fire delay down by frame time, clamped to 0–100, and turns it into
			/// the fraction of the current gun's shot interval already elapsed, where the interval
			/// is 60 divided by the fire rate. For example, a fire rate of 120 gives a 0.5 second
			/// interval. With 0.25 seconds of delay left, the fraction is 0.5 and the inner reticle
			/// is drawn half-transparent black; it turns red once the delay reaches zero.
			/// </summary>
			void FireRate()
			{
				parentFsm._ControllingFsm._FireDelay -= Time.deltaTime;
				
				parentFsm._ControllingFsm._FireDelay = Mathf.Clamp(parentFsm._ControllingFsm._FireDelay, 0f, 100f);

				float fillAmount = (60 / (Bbh.CurrentGun.Current_FireRate) - parentFsm._ControllingFsm._FireDelay) / (60/(Bbh.CurrentGun.Current_FireRate));
				
				if(parentFsm._ControllingFsm._FireDelay == 0)
				{
					fillAmount = 1;
				}

				if(fillAmount < 1)
				{
					parentFsm._Reticle_Inner.GetComponent<UISprite>().color = new Color(0f, 0f, 0f, 0.5f);	
				}
				else
				{
					parentFsm._Reticle_Inner.GetComponent<UISprite>().color = Color.red;	
				}
			}
			
			/// <summary>
			/// Maps the mouse from screen coordinates into the shooting collider's local space,
			/// centred on zero and clamped to its half width and half height. For an 800-wide
			/// collider, a mouse three quarters of the way across the screen gives 800 × 0.75 − 400
			/// = 200.
			/// </summary>
			void Reticle()
			{
				_WeaponSwapSpeedIncrease = 1;
				
				float width = parentFsm._ShootingCollider.GetComponent<UIWidget>().width / 2;
				float height = parentFsm._ShootingCollider.GetComponent<UIWidget>().height / 2;
				
				float posX = Mathf.Clamp(width * 2 * (Input.mousePosition.x / (float)Screen.width) - width, -width, width);
				
				float posY = Mathf.Clamp(height * 2 * (Input.mousePosition.y / (float)Screen.height) - height, -height, height);
				
				parentFsm._Reticle_Outer.transform.localPosition = new Vector3(posX, posY, 0f);
				
				_ReticleBasePosition = parentFsm._Reticle_Inner.transform.localPosition;
				
				
				
                float yOffset = 0;
				
				Vector3 reticleAutoMoveVector = new Vector3(0, 0 + yOffset, 0);
				
				_bReticleBusy = false;
				
				if(parentFsm._ControllingFsm.IsReloading() || parentFsm._ControllingFsm._bIsWeaponSwapping)
				{
					_WeaponSwapSpeedIncrease = 2;
					
					if(parentFsm._ControllingFsm.IsReloading())
					{
						_WeaponSwapSpeedIncrease = 1.5f;
					}
					
					_bReticleBusy = true;
					
					yOffset = -1000;	
					
					reticleAutoMoveVector = new Vector3(-_ReticleBasePosition.x, 0 + yOffset, 0);
				}
				
				Vector3 reticleMoveVector = parentFsm._Reticle_Outer.transform.localPosition - _ReticleBasePosition;
				
				// set movement speed
				float actualSpeed = Bbh.CurrentGun.Current_AimSpeed * ((Time.deltaTime) * _WeaponSwapSpeedIncrease);
		
				if(_bReticleBusy)
				{
					Bbh.TargetMovementMagnitude = 1;
				}
				else
				{
					// The thresholds are fractions of the half height. With a half height of 300,
					// movement beyond 180 units sets magnitude 3 and movement beyond 120 sets 2.
					if(reticleMoveVector.sqrMagnitude > (height * 0.6f) * (height * 0.6f))
					{
						Bbh.TargetMovementMagnitude = 3;
					}
					else if(reticleMoveVector.sqrMagnitude > (height * 0.4f) * (height * 0.4f))
					{
						Bbh.TargetMovementMagnitude = 2;
					}
					else
					{
						Bbh.TargetMovementMagnitude = 1;
					}
				}
				
				// Eases the current magnitude 1% of the way toward the target each frame, so it
				// changes gradually.
				_CurrentMagnitude += (Bbh.TargetMovementMagnitude - _CurrentMagnitude) * 0.01f;
				
				reticleMoveVector = (reticleMoveVector * actualSpeed * _CurrentMagnitude);

				reticleAutoMoveVector = reticleAutoMoveVector * actualSpeed;
	
				_ReticleBasePosition += reticleMoveVector;
				_ReticleBasePosition += reticleAutoMoveVector;
				
				
				// recoil mouse offset
				parentFsm._ControllingFsm._CurrentRecoil = parentFsm._ControllingFsm._CurrentRecoil*0.95f;

				// Recoil shrinks by 5% every frame, so 10 becomes 9.5. This clamp only has an
				// effect if a negative value was stored.
				if(parentFsm._ControllingFsm._CurrentRecoil < 0)
				{
					parentFsm._ControllingFsm._CurrentRecoil = 0;
				}
				
				parentFsm._Reticle_Inner.transform.localPosition = parentFsm._Reticle_Outer.transform.localPosition;
				
				float posXClamp = parentFsm._Reticle_Inner.transform.localPosition.x;
				float posYClamp = parentFsm._Reticle_Inner.transform.localPosition.y;
				float relativeX = (posXClamp + width) / (width * 2);
				float relativeY = (posYClamp + height) / (height * 2);
		
				
				// Converts the inner reticle's position back to screen pixels for the HUD,
				// mirroring the earlier mapping. A local x of 200 in an 800-wide collider gives
				// 0.75 of the screen width.
				parentFsm._ControllingFsm._ReticleShootPos = new Vector3(Screen.width * relativeX, Screen.height * relativeY, 0);
			}
        }
        #endregion
    }
}
