/*
 * Drives the first-person avatar of a minigame as a single global state machine that goes from
 * InitState through AnimatingInState to IdleState, and then through AnimatingOutState to Destroy.
 * InitState looks up the avatar's child objects by name or UID and stores them in fields on the
 * machine, which the nested states and the public methods share through parentFsm. Every frame the
 * idle state moves a look-at target from the pointer, recoil and minigame status, then turns the
 * gun toward it. FireWeapon adds recoil and a muzzle flash, and SetWeapon picks which gun meshes
 * are shown. CloseThisScreen sets a flag that the idle state polls to begin shutdown.
 */
using System.Collections.Generic;

using BelviMex;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmMessages;


namespace BbhGame
{
	public class BbhMiniGameAvatarFsm: LgFsm
	{
		/// <summary>
		/// A second instance made while Bbh.MiniGameAvatarFsm is already set neither registers
		/// itself nor enters a state.
		/// </summary>
		public BbhMiniGameAvatarFsm()
		{
		    //exclusive object	
			if(Bbh.MiniGameAvatarFsm == null)
			{
				Bbh.MiniGameAvatarFsm = this;	
				this.SwapState(new InitState());
			}
		}
		
		/// <summary>
		/// Returns the registered instance, building one only when none exists, so repeated calls
		/// share one machine until Destroy clears the global.
		/// </summary>
		public static BbhMiniGameAvatarFsm Create()
		{
			if(Bbh.MiniGameAvatarFsm == null)
			{
				new BbhMiniGameAvatarFsm();
			}

			return Bbh.MiniGameAvatarFsm;
		}
		
		private class BaseState: LgFsmState<BbhMiniGameAvatarFsm>
        {
            public BaseState()
            {
            }
        }

        /// <summary>
        /// Restarts the gun animation, spawns a muzzle flash and adds recoil that GunLookAt decays.
        /// It does nothing unless the gun and its Animation are present, and it expects the muzzle
        /// flash objects found in InitState.
        /// </summary>
        public void FireWeapon ()
        {
            if(_Gun != null && _Gun.GetComponent<UnityEngine.Animation>() != null )
            {
                // Stop before Play makes a rapid second shot restart the clip from its start
                // instead of continuing the current playback.
                _Gun.GetComponent<UnityEngine.Animation>().Stop();
                _Gun.GetComponent<UnityEngine.Animation>().Play();
                UnityEngine.GameObject o = UnityEngine.Object.Instantiate(_MuzzleFlashTemplate,
                                                                          _MuzzleFlashContainer.transform.position,
                                                                          _MuzzleFlashContainer.transform.rotation) as UnityEngine.GameObject;
                // The clone is moved under the template's parent and its local transform is reset,
                // so the flash takes the template parent's pose and not the spawn pose passed to
                // Instantiate.
                o.transform.parent = _MuzzleFlashTemplate.transform.parent.transform;
                o.transform.localPosition = UnityEngine.Vector3.zero;
                o.transform.localScale = UnityEngine.Vector3.one;
                o.transform.localRotation = UnityEngine.Quaternion.identity;
                o.SetActive(true);
                
                // A gun with Current_Recoil 14 adds 2 here. GunLookAt then scales the value by
                // 0.95 each frame, giving about 1.9 and then 1.8.
                _CurrentRecoil += (Bbh.CurrentGun.Current_Recoil/7);


                if (LgBaseClass.IsIos() == true ||
                    LgBaseClass.IsAndroid() == true)
                {
                    if (LgBaseClass.IsEditor() == false)
                    {
                        // Maps the pointer into a box of ±_MaxX by ±_MaxY. With x at a quarter of
                        // the screen width, 17*2*0.25-17 gives -8.5. The clamp covers pointers
                        // outside the screen.
                        float x = UnityEngine.Mathf.Clamp(_MaxX * 2 * (UnityEngine.Input.mousePosition.x / UnityEngine.Screen.width) - _MaxX, -_MaxX, _MaxX);
                        float y = UnityEngine.Mathf.Clamp(_MaxY * 2 * (UnityEngine.Input.mousePosition.y / UnityEngine.Screen.height) - _MaxY, -_MaxY, _MaxY);

                        _ReticleBasePosition =
                            new UnityEngine.Vector3(x,
                                                    y,
                                                    30);

                        // On device, the target jumps to the touch point only when firing.
                        // Resetting the attenuation lets the idle state start its slow drift back
                        // from this point.
                        _LookAtTarget.transform.localPosition = _ReticleBasePosition;

                        mobileLookatAttenuation = 0;

                        // The direction is applied at once, without the slerp used in GunLookAt,
                        // so the gun snaps to the touch on each shot.
                        UnityEngine.Vector3 dir = (_LookAtTarget.transform.position - _LookAtRotate.transform.position) * 0.5f;
                        UnityEngine.Quaternion Qa = UnityEngine.Quaternion.LookRotation(dir);
                        _LookAtRotate.transform.rotation = Qa;
                    }
                }
            }
	    }

        /// <summary>
        /// Hides every registered mesh, then shows either the rifle set or the shotgun set. Relies
        /// on InitState having filled _GunMeshList and the two economy roots.
        /// </summary>
        public void SetWeapon ( BbhGun.Gun gun )
        {
            for( int k = 0; k < _GunMeshList.Count; ++k )
                _GunMeshList[k].SetActive( false );

            GunData.GunInfo gi = GunData.GetGunById( gun.UniqueId );

            _CurrentGunType = gi.GunType;

            bool useShotgun = false;
            bool useRifle = false;

            // The choice depends only on whether this gun is the player's primary weapon. Any
            // other gun id takes the shotgun branch.
            if ( gi.UniqueId == Bbh.CurrentPlayer.PrimaryWeaponId )
            {
                useRifle = true;
                _Rifle_Economy_Root.SetActive( true );
            }
            else
            {
                useShotgun = true;
                _Shotgun_Economy_Root.SetActive( true );
            }

            if ( null != _ShotgunMesh )
                _ShotgunMesh.SetActive( useShotgun );

            if ( null != _RifleMesh )
                _RifleMesh.SetActive( useRifle );

            // These models already got their mesh choice above, so they need no extra step. An
            // unlisted model only raises a debug assert and keeps the meshes chosen above.
            switch( gi.GunModel )
            {
                default:
                {
                    LgBaseClass.DebugAssert( false, "Add support for this gun model: " + gi.GunModel.ToString(), 2 );
                } break;

                case GunModel.Rifle_Standard:
                case GunModel.Rifle_Pinpoint:
                case GunModel.Rifle_Huntmaster:
                case GunModel.Shotgun_Standard:
                case GunModel.Shotgun_Havok:
                break;

				// The economy root was already activated above if this is the primary weapon. Here
				// it is also forced on when the gun is not the primary weapon, next to the shotgun
				// root.
				case GunModel.Rifle_Economy:
                case GunModel.Rifle_MSG:
                {
                    _Rifle_Economy_Root.SetActive( true );
                } break;

                case GunModel.Shotgun_Economy:
                case GunModel.Shotgun_Spaz:
                {
                    _Shotgun_Economy_Root.SetActive( true );
                } break;
            }
        }
        
        /// <summary>
        /// Returns the type stored by the most recent SetWeapon call.
        /// </summary>
        public GunType GetCurrentGunType ()
        {
            GunType type = GunType.None;

            type = _CurrentGunType;

			return type;
		}
		
	    /// <summary>
	    /// Only sets a flag. The actual teardown starts on the next IdleState frame.
	    /// </summary>
	    public void CloseThisScreen ()
	    {
	        _bDoDestroyMe = true;
	    }

        /// <summary>
        /// Clearing the global after teardown lets Create build a fresh machine later. The
        /// ScreenClosed broadcast uses the class's default name so listeners can tell which screen
        /// closed.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
			
			base.AssetManager.NotifyAssetsDeleted();
			
            Bbh.MiniGameAvatarFsm = null;
			
			this.BroadcastMessage( BbhFsmMessages.Gui.ScreenClosed.Create( LgObject.GetDefaultName<BbhMiniGameAvatarFsm>(),false ),/* isUnityMessage =*/false );
        }

		private class InitState: BaseState
        {
            public InitState()
            {
            }

            protected override void EnterState()
            {
                // Needs Bbh.MiniGameModeFsm to already provide the avatar and camera, and each
                // later lookup searches under objects found here.
                base.parentFsm._Avatar = Bbh.MiniGameModeFsm.GetAvatar();
                base.parentFsm._PlayerCamera = Bbh.MiniGameModeFsm.GetMinigameCamera();
                base.parentFsm._Gun = LgBaseClass.GameObjectFindChild( base.parentFsm._Avatar, "Weapon" );
                base.parentFsm._LookAtRotate = LgBaseClass.GameObjectFindChild( base.parentFsm._Avatar,"LookAtRotate" );
                base.parentFsm._LookAtTarget = LgBaseClass.GameObjectFindChild( base.parentFsm._Avatar,"LookAtTarget" );
                // Starts the target straight ahead at the same depth of 30 that the reticle uses.
                base.parentFsm._LookAtTarget.transform.localPosition = new UnityEngine.Vector3(0, 0,30);
                base.parentFsm._MuzzleFlashContainer =  LgBaseClass.GameObjectFindChild( base.parentFsm._Avatar,"MuzzleFlash_ShotGun" );
                base.parentFsm._MuzzleFlashTemplate = LgBaseClass.GameObjectFindChild( base.parentFsm._MuzzleFlashContainer,"BulletShot" );

                base.parentFsm._ShotgunMesh = LgBaseClass.GameObjectFindChild( base.parentFsm._Gun,"economy_shotgun" );
                base.parentFsm._RifleMesh = LgBaseClass.GameObjectFindChild( base.parentFsm._Gun,"economy_rifle" );

                // These two roots are found by fixed asset UIDs rather than by name under the
                // avatar.
                base.parentFsm._Rifle_Economy_Root = base.AssetManager.FindGameObjectByUID( 1435611363 );
                base.parentFsm._Shotgun_Economy_Root = base.AssetManager.FindGameObjectByUID( 1435615321 );

				// Register all current gun meshes so SetWeapon can hide them before showing the selected one.
				( base.parentFsm._GunMeshList as List<UnityEngine.GameObject> ).Add( base.parentFsm._ShotgunMesh );
				( base.parentFsm._GunMeshList as List<UnityEngine.GameObject> ).Add( base.parentFsm._RifleMesh );
				( base.parentFsm._GunMeshList as List<UnityEngine.GameObject> ).Add( base.parentFsm._Rifle_Economy_Root );
				( base.parentFsm._GunMeshList as List<UnityEngine.GameObject> ).Add( base.parentFsm._Shotgun_Economy_Root );

                // Initialization finishes synchronously inside EnterState, so the machine passes
                // through at once.
                base.SwapState(new AnimatingInState());
            }
        }

	    private class AnimatingInState: BaseState
        {
            public AnimatingInState()
            {
            }
		
		    /// <summary>
		    /// No animation is played here. The state swaps straight to idle.
		    /// </summary>
		    protected override void EnterState()
            {
                base.SwapState(new IdleState());
            }
        }


		private class IdleState: BaseState
        {
            public IdleState()
            {
            }

            /// <summary>
            /// Per-visit flags: a fresh IdleState starts with both minigame flags false until the
            /// messages arrive.
            /// </summary>
            private bool    bBlockInteraction       =   false;
            private bool    _bMinigameHasStarted    =   false;
            private bool    _bMinigameHasEnded      =   false;

            protected override void EnterState()
            {
                // Any recoil left from earlier shots is dropped when idle begins.
                base.parentFsm._CurrentRecoil = 0;
                this.AddMessageHandler<BbhFsmMessages.Minigame.MiniGameStart>(this.MinigameStartHandler, false);
                this.AddMessageHandler<BbhFsmMessages.Minigame.MiniGameEnd>(this.MinigameEndHandler, false);
            }

            private void MinigameStartHandler(BbhFsmMessages.Minigame.MiniGameStart m)
            {
                _bMinigameHasStarted = true;
            }

            private void MinigameEndHandler(BbhFsmMessages.Minigame.MiniGameEnd m)
            {
                _bMinigameHasEnded = true;
            }

            /// <summary>
            /// GunLookAt still runs on the frame the swap to AnimatingOutState is requested.
            /// </summary>
            protected override void FrameUpdate()
            {
                if (base.parentFsm._bDoDestroyMe == true)
                {
                    bBlockInteraction = true;

                    //do a nice move out and kill the fsm

                    base.SwapState( new AnimatingOutState() );
                }

                this.GunLookAt();
            }
            /// <summary>
            /// Builds the target position in stages. Later stages override earlier ones: the
            /// pointer with recoil on web or editor, then the parked (0,-20,30) pose before the
            /// start or after the end, or during a HUD reload, and then on device a drift toward
            /// (0,-2,30). The rotator then slerps toward the result.
            /// </summary>
            private void GunLookAt()
            {
                if (base.parentFsm._Gun != null)
                {
                    float x = UnityEngine.Mathf.Clamp(base.parentFsm._MaxX * 2 * (UnityEngine.Input.mousePosition.x / UnityEngine.Screen.width) - base.parentFsm._MaxX, -base.parentFsm._MaxX, base.parentFsm._MaxX);
                    float y = UnityEngine.Mathf.Clamp(base.parentFsm._MaxY * 2 * (UnityEngine.Input.mousePosition.y / UnityEngine.Screen.height) - base.parentFsm._MaxY, -base.parentFsm._MaxY, base.parentFsm._MaxY);

                    base.parentFsm._ReticleBasePosition =
                       new UnityEngine.Vector3(x,
                                               y,
                                               30);

                    //recoil 
                    base.parentFsm._CurrentRecoil *= 0.95f;
                    if (base.parentFsm._CurrentRecoil < 0)
                    {
                        base.parentFsm._CurrentRecoil = 0;
                    }

                    // Only these platforms move the target from the pointer every frame. On device
                    // it moves only when FireWeapon fires.
                    if (LgBaseClass.IsWeb() == true ||
                        LgBaseClass.IsWebGL() == true ||
                        LgBaseClass.IsEditor() == true)
                    {
                        if(Bbh._bEnableFastPlay == true)
                        {
                            base.parentFsm._LookAtTarget.transform.localPosition = base.parentFsm._ReticleBasePosition;
                        }
                        else
                        {
                            // Recoil lifts the aim point vertically. Fast play skips it.
                            base.parentFsm._LookAtTarget.transform.localPosition = new UnityEngine.Vector3( base.parentFsm._ReticleBasePosition.x,
                                                                                                            base.parentFsm._ReticleBasePosition.y + base.parentFsm._CurrentRecoil,
                                                                                                            base.parentFsm._ReticleBasePosition.z );
                            
                        }


                    }

                    if (_bMinigameHasStarted == false ||
                        _bMinigameHasEnded == true)
                    {
                        base.parentFsm._LookAtTarget.transform.localPosition = new UnityEngine.Vector3(0, -20, 30);

                    }

                    //the hud exists and we're reloading?
                    if (Bbh.MinigameHudFsm != null &&
                        Bbh.MinigameHudFsm.WasDestroyed() == false &&
                        Bbh.MinigameHudFsm.IsReloading() == true)
                    {
                        base.parentFsm._LookAtTarget.transform.localPosition = new UnityEngine.Vector3(0, -20, 30);
                    }
                    else if (LgBaseClass.IsIos() == true ||
                        LgBaseClass.IsAndroid() == true)
                    {
                        if (LgBaseClass.IsEditor() == false)
                        {
                            // The attenuation grows and compounds each frame, capped at 5. With
                            // deltaTime 0.02 starting from 0, it becomes 0.04*1.2 = 0.048, so the
                            // drift begins slowly after a shot and speeds up.
                            base.parentFsm.mobileLookatAttenuation += UnityEngine.Time.deltaTime * 2;
                            base.parentFsm.mobileLookatAttenuation = base.parentFsm.mobileLookatAttenuation * (1 + UnityEngine.Time.deltaTime * 10);
                            base.parentFsm.mobileLookatAttenuation = UnityEngine.Mathf.Clamp(base.parentFsm.mobileLookatAttenuation, 0, 5);


                            // Moves a fraction deltaTime*attenuation of the way toward (0,-2,30).
                            // The next line holds depth at 30 so only x and y drift.
                            base.parentFsm._LookAtTarget.transform.localPosition += (new UnityEngine.Vector3(0, -2, 30) - base.parentFsm._LookAtTarget.transform.localPosition) * (UnityEngine.Time.deltaTime * base.parentFsm.mobileLookatAttenuation);
                            base.parentFsm._LookAtTarget.transform.localPosition = new UnityEngine.Vector3( base.parentFsm._LookAtTarget.transform.localPosition.x, base.parentFsm._LookAtTarget.transform.localPosition.y, 30 );
                        }
                    }

                    UnityEngine.Vector3 dir = base.parentFsm._LookAtTarget.transform.position - base.parentFsm._LookAtRotate.transform.position;

                    // The guard skips LookRotation when the target and rotator nearly coincide,
                    // because a near-zero direction gives no usable heading.
                    if( dir.magnitude > 0.001f )
                    {
                        UnityEngine.Quaternion similarA = UnityEngine.Quaternion.LookRotation( dir );

                        if(Bbh._bEnableFastPlay == true)
                        {
                            // Slerp clamps its fraction, so a large deltaTime*10 just snaps to the
                            // target rotation.
                            base.parentFsm._LookAtRotate.transform.rotation = UnityEngine.Quaternion.Slerp( base.parentFsm._LookAtRotate.transform.rotation, similarA, UnityEngine.Time.deltaTime * 10 );
                        }
                        else
                        {
                            // Turn rate follows the current gun's aim speed. With aim speed 5 and
                            // deltaTime 0.02, the rotator covers a tenth of the remaining angle
                            // per frame.
                            base.parentFsm._LookAtRotate.transform.rotation
                                = UnityEngine.Quaternion.Slerp( base.parentFsm._LookAtRotate.transform.rotation,
                                                                similarA,
                                                                UnityEngine.Mathf.Clamp01( Bbh.CurrentGun.Current_AimSpeed * UnityEngine.Time.deltaTime ) );
                        }
                    }
                }

            }

            protected override void ExitState()
            {
            }
        }
		
		private class AnimatingOutState: BaseState
        {
            public AnimatingOutState()
            {
            }
		
		    /// <summary>
		    /// Waits at least 0.01 seconds before the single update that destroys the machine.
		    /// </summary>
		    protected override void EnterState()
            {
				this.DelayFrameUpdate(0.01f);//just in case
				
				this.SetFrameUpdateHandler(this.WaitOnAnimation);
            }
			
			private void WaitOnAnimation()
			{
				// Removing the handler first stops WaitOnAnimation from running again on later
				// frames against a machine that has already been destroyed.
				this.SetFrameUpdateHandler(null);//critical, or you'll have an unstable and dangerous state!
				
				base.parentFsm.Destroy();
			}
        }

        #region Members

        /// <summary>
        /// Set by CloseThisScreen and polled by IdleState.FrameUpdate.
        /// </summary>
        private bool                                _bDoDestroyMe;

        private GunType                             _CurrentGunType;
        
        private UnityEngine.GameObject              _Avatar;
        private UnityEngine.GameObject              _Gun;

        private UnityEngine.GameObject              _ShotgunMesh;
        private UnityEngine.GameObject              _RifleMesh;

        private UnityEngine.Camera                  _PlayerCamera;

        private UnityEngine.GameObject              _LookAtRotate;
        private UnityEngine.GameObject              _LookAtTarget;

        private UnityEngine.GameObject              _MuzzleFlashContainer;
        private UnityEngine.GameObject              _MuzzleFlashTemplate;

        /// <summary>
        /// Half-extents of the reticle box at depth 30, so the aim spans x from -17 to 17 and y
        /// from -7 to 7.
        /// </summary>
        private float                               _MaxX                       = 17;
        private float                               _MaxY                       = 7;

        private UnityEngine.GameObject              _Rifle_Economy_Root;
        private UnityEngine.GameObject              _Shotgun_Economy_Root;

        private List<UnityEngine.GameObject>        _GoDestroy_List             = new List<UnityEngine.GameObject>();

        private List<UnityEngine.GameObject>        _GunMeshList                = new List<UnityEngine.GameObject>();

        /// <summary>
        /// Pointer-derived aim point before recoil is added. Both GunLookAt and FireWeapon write
        /// it.
        /// </summary>
        private UnityEngine.Vector3                 _ReticleBasePosition;   
        /// <summary>
        /// Reset to 0 by FireWeapon and grown by GunLookAt. It sets how fast the device aim drifts
        /// back after a shot.
        /// </summary>
        private float                               mobileLookatAttenuation;

        /// <summary>
        /// Increased per shot by FireWeapon, decayed by 5 percent each frame in GunLookAt, and
        /// cleared when idle begins.
        /// </summary>
        private float                               _CurrentRecoil;
    
        #endregion
    }
}
