/*
 * Each frame, the code drives the hunt HUD's aiming reticles and fire-ready indicator from the
 * mouse, the current gun's stats and flags held by the controlling HUD FSM. The single state looks
 * up the shooting area and both reticles once on entry, then calls Reticle before FireRate on
 * every frame update. Reticle puts the outer reticle under the mouse and eases the inner reticle
 * toward it, adding the recoil that it decays on the HUD FSM. It also turns the inner reticle's
 * position back into screen pixels as the shot point. FireRate counts down the shot delay and
 * tints the inner reticle by whether the gun can fire.
 */
using UnityEngine;
using BelviMex;
using BelviMex.CoreClasses;

namespace BbhGame
{
	/// <summary>
	/// Local FSM containing the logic to handle the gun helper
    /// Every frame it moves the inner reticle towards the outer reticle, which follows the mouse inside the shooting collider
    /// The further away the outer reticle is from the inner one the faster the inner reticle catches up
    /// The outer reticle position is clamped to the bounds of the shooting collider
	/// </summary>
	internal class GunHelperFsm : LgFsm
	{
		/// <summary>
		/// Owner of the shared shooting data this FSM reads and writes: the fire delays, recoil,
		/// swap flag and shot position.
		/// </summary>
		private BbhHuntHudFsm _ControllingFsm;
        private double _CurrentTime;

        /// <summary>
        /// The shooting area, whose half width and half height bound the outer reticle and scale
        /// the screen mapping.
        /// </summary>
        private GameObject _ShootingCollider;
        private GameObject _Reticle_Inner;
        private GameObject _Reticle_Outer;

		///-------------------------------------------------------
        /// Name:    GunHelperFsm
        /// <summary>
        /// Default class constructor. 
        /// </summary>
        ///
        /// <param name='controllingFsm' type='BbhHuntHudFsm'>
        /// The gameplay FSM that contains all of the HUD logic
        /// </param>
        ///-------------------------------------------------------
        public GunHelperFsm( BbhHuntHudFsm controllingFsm )
        {
            // The reference is stored before the state swap, since the state reaches the HUD FSM
            // through parentFsm.
            _ControllingFsm        = controllingFsm;
                        
            SwapState( new IdleState() );
        }
		
        ///=========================================================
		/// <summary>
		/// The only state the gun helper FSM has
        /// This initially gathers in the game object references needed for the logic and then
        /// in a frame update it moves the reticle
		/// </summary>
		///=========================================================
        private class IdleState : LgFsmState<GunHelperFsm>
        {            
            /// <summary>
            /// Working copy of the inner reticle's position, re-read from the object at the start
            /// of every Reticle call.
            /// </summary>
            private Vector3     _ReticleBasePosition;
            private bool        _bReticleBusy; 
            /// <summary>
            /// Smoothed speed multiplier; it starts at 0, so the inner reticle begins slow and
            /// speeds up over the first frames.
            /// </summary>
            private float       _CurrentMagnitude;

            /// <summary>
            /// Frame speed multiplier, reset to 1 each frame: 2 while swapping weapons, 1.5 while
            /// reloading.
            /// </summary>
            private float       _WeaponSwapSpeedIncrease;
                                    
            protected override void EnterState()
            {
                // get the gameobject references
                 parentFsm._ShootingCollider             = AssetManager.FindGameObjectByUID( 1426360177 );
                 parentFsm._Reticle_Inner                = AssetManager.FindGameObjectByUID( 1426360176 );
                 parentFsm._Reticle_Outer                = AssetManager.FindGameObjectByUID( 1426360175 );

                // On device builds both reticles are hidden; the editor always takes the desktop
                // path.
                if ( ( LgBaseClass.IsIos( ) == true || LgBaseClass.IsAndroid( ) == true ) &&
                     LgBaseClass.IsEditor( ) == false )
                {                    
                    parentFsm._Reticle_Inner.SetActive( false );
                    parentFsm._Reticle_Outer.SetActive( false );
                }
                else
                {
                    // The outer reticle starts far below the area until the first Reticle call
                    // places it under the mouse.
                    parentFsm._Reticle_Outer.transform.localPosition    = new Vector3( 0, -1000, 0 );
                    parentFsm._Reticle_Outer.SetActive( true );
                }
            }

            /// <summary>
            /// Reticle runs first, so the recoil decay and shot position are updated before the
            /// fire indicator is tinted.
            /// </summary>
            protected override void FrameUpdate()
            {
                Reticle();
                FireRate();
            }

            private void FireRate()
            {
                float fCut = 0;
                if ( ( LgBaseClass.IsIos( ) == true || LgBaseClass.IsAndroid( ) == true ) &&
                     LgBaseClass.IsEditor( ) == false )
                {
                    parentFsm._ControllingFsm._iOSFireDelay -= Time.deltaTime;
                    parentFsm._ControllingFsm._iOSFireDelay = Mathf.Clamp( parentFsm._ControllingFsm._iOSFireDelay, 0, 100 );
                    // fCut is the fraction of the fire interval that has passed, with the interval
                    // being 60 / shots per minute; at a rate of 120 the interval is 0.5 s, so a
                    // delay of 0.25 gives (0.5 - 0.25) / 0.5 = 0.5.
                    fCut = ( ( ( 60.0f / Bbh.CurrentGun.Current_FireRate ) - parentFsm._ControllingFsm._iOSFireDelay ) / ( 60.0f / Bbh.CurrentGun.Current_FireRate ) );
                    if ( parentFsm._ControllingFsm._iOSFireDelay == 0 )
                    {
                        fCut = 1;
                    }
                }
                else
                {
                    parentFsm._ControllingFsm._FireDelay -= Time.deltaTime;
                    parentFsm._ControllingFsm._FireDelay = Mathf.Clamp( parentFsm._ControllingFsm._FireDelay, 0, 100 );
                    fCut = ( ( ( 60.0f / Bbh.CurrentGun.Current_FireRate ) - parentFsm._ControllingFsm._FireDelay ) / ( 60.0f / Bbh.CurrentGun.Current_FireRate ) );
                    if ( parentFsm._ControllingFsm._FireDelay == 0 )
                    {
                        fCut = 1;
                    }
                }

                // The tint is applied only where the reticles are shown; on devices only the delay
                // countdown runs.
                if ( ( LgBaseClass.IsIos( ) == false && LgBaseClass.IsAndroid( ) == false ) ||
                     LgBaseClass.IsEditor( ) == true )
                {
                    // In fast play the tint shows only the reload state and ignores the fire
                    // delay.
                    if ( Bbh._bEnableFastPlay == true )
                    {
                        if ( parentFsm._ControllingFsm.IsReloading( ) == true )
                        {
                            parentFsm._Reticle_Inner.GetComponent< UISprite >( ).color = new Color( 0.0f, 0.0f, 0.0f, 0.5f );
                        }
                        else
                        {
                            parentFsm._Reticle_Inner.GetComponent< UISprite >( ).color = Color.red;
                        }
                    }
                    else
                    {
                        // Half-transparent black means the gun is still cooling down, and red
                        // means it is ready to fire.
                        if ( fCut < 1 )
                        {
                            parentFsm._Reticle_Inner.GetComponent< UISprite >( ).color = new Color( 0.0f,0.0f,0.0f,0.5f );
                        }
                        else
                        {
                            parentFsm._Reticle_Inner.GetComponent< UISprite >( ).color = Color.red;
                        }
                    }
                }
            }

            private void Reticle( )
            {
                _WeaponSwapSpeedIncrease = 1;

                float fWidth    = ( parentFsm._ShootingCollider.GetComponent< UIWidget >( ).width / 2 );
                float fHeight   = ( parentFsm._ShootingCollider.GetComponent< UIWidget >( ).height / 2 );

                // Mouse position stuff
                float _PlayerScaleX = Mathf.Clamp( ( fWidth * 2 ) * ( Input.mousePosition.x / Screen.width ) - fWidth, -fWidth, fWidth );
                // The mouse's share of the screen is mapped onto the area's centred range; with a
                // width of 800 (fWidth 400), a mouse at three quarters of the screen gives 800 *
                // 0.75 - 400 = 200.
                float _PlayerScaleY = Mathf.Clamp( ( fHeight * 2 ) * ( Input.mousePosition.y / Screen.height ) - fHeight, -fHeight, fHeight );

                parentFsm._Reticle_Outer.transform.localPosition = new Vector3( _PlayerScaleX, _PlayerScaleY, 0 );

                _ReticleBasePosition = parentFsm._Reticle_Inner.transform.localPosition;

                float fMul      = 0;
                // With fMul at 0 this is a zero vector, so the inner reticle gets no extra pull
                // unless the busy branch below replaces it.
                Vector3 vDir    = new Vector3( 0, 0 + fMul, 0 );

                _bReticleBusy = false;
                if ( parentFsm._ControllingFsm.IsReloading( ) == true ||
                     parentFsm._ControllingFsm._bIsWeaponSwapping == true )
                {
                    _WeaponSwapSpeedIncrease = 2;
                    if ( parentFsm._ControllingFsm.IsReloading( ) == true )
                    {
                        _WeaponSwapSpeedIncrease = 1.5f;
                    }
                     _bReticleBusy = true;
                    fMul        = -1000;
                    // While busy, the pull is toward x = 0 and a large distance downward, dropping
                    // the reticle out of the way during a reload or swap.
                    vDir        = new Vector3( -_ReticleBasePosition.x, 0 + fMul, 0 );
                }

                Vector3 vTargetDir          = ( ( parentFsm._Reticle_Outer.transform.localPosition ) - _ReticleBasePosition );
                // Per-frame step factor, so the catch-up scales with frame time and the gun's aim
                // speed.
                float fSpeed                = Bbh.CurrentGun.Current_AimSpeed * ( Time.deltaTime *_WeaponSwapSpeedIncrease );

                // The farther the outer reticle is from the inner one, the higher the target: with
                // fHeight 300, a gap over 180 aims for 3 and a gap over 120 aims for 2.
                if ( _bReticleBusy == true )
                {
                    Bbh.TargetMovementMagnitude = 1.0f;
                }
                else if( vTargetDir.sqrMagnitude > ( fHeight * 0.6f ) * ( fHeight * 0.6f ) )
                {
                    Bbh.TargetMovementMagnitude = 3;
                }
                else if( vTargetDir.sqrMagnitude > ( fHeight * 0.4f ) * ( fHeight * 0.4f ) )
                {
                    Bbh.TargetMovementMagnitude = 2;
                }
                else
                {
                    Bbh.TargetMovementMagnitude = 1.0f;
                }

                // The magnitude closes 1% of its gap to the target each frame, so speed changes
                // ease in rather than jump.
                _CurrentMagnitude           += ( Bbh.TargetMovementMagnitude - _CurrentMagnitude ) * 0.01f;

                // The step is proportional to the remaining gap, so the inner reticle moves fast
                // when far away and slows as it closes in.
                vTargetDir                  = vTargetDir * fSpeed * _CurrentMagnitude;

                vDir *= fSpeed;

                _ReticleBasePosition        += vTargetDir;
                _ReticleBasePosition        += vDir;

                // Recoil decays by 5% per frame; at a recoil of 20 it is 19 after one frame.
                parentFsm._ControllingFsm._CurrentRecoil *= 0.95f;

                if ( parentFsm._ControllingFsm._CurrentRecoil < 0 )
                {
                    parentFsm._ControllingFsm._CurrentRecoil = 0;
                }

                // Fast play snaps the inner reticle onto the outer one and skips the easing and
                // recoil.
                if ( Bbh._bEnableFastPlay == true )
                {
                    parentFsm._Reticle_Inner.transform.localPosition = parentFsm._Reticle_Outer.transform.localPosition;
                }
                else
                {
                    // Recoil is added only to the height of the shown position.
                    parentFsm._Reticle_Inner.transform.localPosition = new Vector3( _ReticleBasePosition.x,
                                                                                    _ReticleBasePosition.y + parentFsm._ControllingFsm._CurrentRecoil,
                                                                                    _ReticleBasePosition.z );
                }

                 // The shot point comes from the inner reticle's final position, so recoil and
                 // easing both affect where shots land.
                 float fPosX      = parentFsm._Reticle_Inner.transform.localPosition.x;
                 float fPosY      = parentFsm._Reticle_Inner.transform.localPosition.y;

                 // This is the inverse of the mouse mapping: x = 200 with fWidth 400 gives (200 +
                 // 400) / 800 = 0.75, which is three quarters of the screen width.
                 float fTotalX = ( ( fPosX + fWidth ) / ( fWidth * 2.0f ) );
                 float fTotalY = ( ( fPosY + fHeight ) / ( fHeight * 2.0f ) );

                 // set the gun shooting point
                 parentFsm._ControllingFsm._ReticleShootPos = new Vector3( Screen.width * fTotalX, Screen.height * fTotalY, 0 );
            }
        }
    }
}
