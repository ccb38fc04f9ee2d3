/*
 * Drives the first-person gun on the hunt avatar as a single registered state machine. InitState
 * finds the avatar's weapon, aim pivot, aim target, muzzle flash and gun model objects, then
 * passes through AnimatingInState to IdleState. Each IdleState frame maps the mouse to a reticle
 * point, decays recoil and turns the LookAtRotate pivot toward LookAtTarget, lowering the aim
 * during reloads, weapon swaps and outside the hunt. FireWeapon and WeaponSwap are called from
 * outside and share the recoil, reticle and gun type fields with that loop. CloseThisScreen only
 * raises a flag; IdleState turns it into AnimatingOutState, which calls Destroy.
 */
using System.Collections.Generic;
using BelviMex;
using UnityEngine;
using System.IO;
using BelviMex.CoreClasses;
using static BbhGame.GunData;
using static BbhGame.BbhGun;

namespace BbhGame
{
	public class BbhHuntAvatarFsm : LgFsm
	{

		//=======================================================================
		public BbhHuntAvatarFsm()
		{
			if ( Bbh.HuntAvatarFsm == null)
			{
				Bbh.HuntAvatarFsm = this;

				SwapState(new InitState());
			}
		}

		//=======================================================================
		public static BbhHuntAvatarFsm Create()
		{
			if ( Bbh.HuntAvatarFsm == null)
			{
				new BbhHuntAvatarFsm();
			}
			return Bbh.HuntAvatarFsm;
		}

		//=======================================================================
		public void FireWeapon()
		{
			// Requires InitState to have found the weapon and muzzle flash objects; without a
			// weapon or its Animation component a shot plays nothing and adds no recoil.
			if ( _Gun != null && _Gun.GetComponent<Animation>() != null)
			{
				// Stopping first restarts the fire clip from its beginning even while the previous
				// shot is still playing; the clip then runs at twice its authored speed.
				_Gun.GetComponent<Animation>().Stop();
				_Gun.GetComponent<Animation>().Play(shootAnimClipName);
				_Gun.GetComponent<Animation>()[shootAnimClipName].speed = 2.0f;

				// Each shot clones the muzzle flash template into the template's own parent and
				// resets its local transform, so the clone sits where the template does regardless
				// of the spawn position passed here.
				GameObject go = MonoBehaviour.Instantiate(_MuzzleFlashTemplate,
				                           _MuzzleFlashContainer.transform.position,
				                           _MuzzleFlashContainer.transform.rotation) as GameObject;
				go.transform.parent = _MuzzleFlashTemplate.transform.parent.transform;
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one;

                // A rented rifle or shotgun powerup, when held for the gun type in use, doubles
                // the flash size.
                if (_CurrentGunType == GunType.Rifle)
                {
                    if (Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.RentedRifle).UniqueId))
                    {
                        go.transform.localScale = new Vector3(2f, 2f, 2f);
                    }
                }
                else if (_CurrentGunType == GunType.Shotgun)
                {
                    if(Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.RentedShotgun).UniqueId))
                    {
                        go.transform.localScale = new Vector3(2f, 2f, 2f);
                    }
                }

				go.transform.localRotation = Quaternion.identity;
				go.SetActive(true);

				// Recoil grows by a seventh of the gun's recoil per shot: a gun with
				// Current_Recoil 14 adds 2, which IdleState then decays and, on web, WebGL and
				// editor builds without fast play, adds to the reticle height.
				_CurrentRecoil += Bbh.CurrentGun.Current_Recoil / 7f;

				// On device builds the aim jumps straight to the touch point: the target is placed
				// with the same mapping IdleState uses, the drift back toward centre restarts from
				// zero, and the pivot is turned at once instead of through Slerp.
				if ( LgBaseClass.IsMobile() && !LgBaseClass.IsEditor())
				{
					float xo = Mathf.Clamp(_MaxX * 2.0f * (Input.mousePosition.x / Screen.width) - _MaxX, -_MaxX, _MaxX);
					float yo = Mathf.Clamp(_MaxY * 2.0f * (Input.mousePosition.y / Screen.height) - _MaxY, -_MaxY, _MaxY);
					_ReticleBasePosition = new Vector3(xo, yo, 30.0f);
					_LookAtTarget.transform.localPosition = _ReticleBasePosition;

					mobileLookatAttenuation = 0f;

					Vector3 lookAtDir = (_LookAtTarget.transform.position-_LookAtRotate.transform.position) * 0.5f;
					Quaternion rot = Quaternion.LookRotation(lookAtDir);
					_LookAtRotate.transform.rotation = rot;
				}
				
			}
		}

		//=======================================================================
		public void WeaponSwap(string gunId)
		{
			// A gun the player does not own leaves everything unchanged. Bbh.CurrentGun is set
			// before the GunInfo lookup, so a gun without GunInfo still becomes current while the
			// gun type and shown model stay as they were.
			Gun gun = Bbh.CurrentPlayer.GetOurGunById(gunId);
			if ( gun != null)
			{
				Bbh.CurrentGun = gun;
				GunInfo gunInfo = GunData.GetGunById(gun.UniqueId);
				if ( gunInfo != null)
				{
					_CurrentGunType = gunInfo.GunType;
					SetGunMesh(Bbh.CurrentGun);
				}
			}
		}

		//=======================================================================
		private void SetGunMesh(Gun gun)
		{
			// Picks the idle and fire clip names and a model from the gun type; any other type
			// only hits the assert and leaves the clip names as they were.
			GunModel gm = GunModel.None;
			GunInfo gunInfo = GunData.GetGunById(gun.UniqueId);
			switch(gunInfo.GunType)
			{
				case GunType.Rifle:
				    idleAnimClipName = "econorifle_idle";
                    shootAnimClipName = "econorifle_fire";
					gm = GunModel.Rifle_Economy;
					break;
				
				case GunType.Shotgun:
				idleAnimClipName = "econoshotgun_idle";
				shootAnimClipName = "econoshotgun_fire";
					gm = GunModel.Shotgun_Economy;
					break;

				default:
					LgBaseClass.DebugAssert(false, "Add support for this gun type: " + gunInfo.GunType);
				break;
			}

			// Every tracked model and both roots are hidden before one root is shown, so only the
			// chosen gun family stays visible.
			for (int i=0; i<_GunMeshList.Count; ++i)
			{
				_GunMeshList[i].SetActive(false);
			}
			
						    
			// Every rifle model shows the rifle root and every shotgun model shows the shotgun
			// root; GunModel.None, reached from an unsupported type, shows nothing and asserts.
			switch(gm)
			{
				case GunModel.Rifle_Standard:
					_Rifle_Economy_Root.SetActive(true);
					break;
				case GunModel.Rifle_Economy:
					_Rifle_Economy_Root.SetActive(true);
					break;
				case GunModel.Rifle_Pinpoint:
					_Rifle_Economy_Root.SetActive(true);
					break;
				case GunModel.Rifle_Huntmaster:
					_Rifle_Economy_Root.SetActive(true);
					break;
					
				case GunModel.Shotgun_Standard:
					_Shotgun_Economy_Root.SetActive(true);
					break;
				case GunModel.Shotgun_Economy:
					_Shotgun_Economy_Root.SetActive(true);
					break;
				case GunModel.Shotgun_Havok:
					_Shotgun_Economy_Root.SetActive(true);
					break;	

				default:
					LgBaseClass.DebugAssert(false, "Add support for this gun model: " + gm);
				break;

			}
			
			
			// Needs _Gun with an Animation component, so WeaponSwap must come after InitState has
			// run.
			_Gun.GetComponent<Animation>().Play(idleAnimClipName);
		}

		//=======================================================================
		public GunType GetCurrentGunType()
		{
			GunType gunType = GunType.None;
			gunType = _CurrentGunType;
			return gunType;
		}
		
	    //=======================================================================
		public void CloseThisScreen()
		{
			// Only raises a flag; IdleState checks it on its next frame update.
			_bDoDestroyMe = true;
		}
		
		//=======================================================================
		public override void Destroy()
		{
			// Clearing Bbh.HuntAvatarFsm lets Create build a new machine afterwards; the
			// ScreenClosed broadcast carries this type's default name.
			base.Destroy();

			AssetManager.NotifyAssetsDeleted();
			Bbh.HuntAvatarFsm = null;
			BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(GetDefaultName<BbhHuntAvatarFsm>(), false), false);
		}


		//=======================================================================
		//===================== STATE ===========================================
		//=======================================================================
		private class BaseState : LgFsmState<BbhHuntAvatarFsm>
		{
			public BaseState()
		    {
			}
		}

		//=======================================================================
		//===================== STATE ===========================================
		//=======================================================================
		private class InitState : BaseState
		{
			public InitState()
				:base()
			{	
			}
			
			protected override void EnterState()
			{
				// Needs Bbh.HuntModeFsm to exist and already hold the avatar; each lookup below
				// searches by child name under it.
				parentFsm._Avatar = Bbh.HuntModeFsm.GetAvatar();
				parentFsm._Gun = LgBaseClass.GameObjectFindChild(parentFsm._Avatar, "Weapon");
				
				// Go get the reticle
				parentFsm._LookAtRotate = LgBaseClass.GameObjectFindChild(parentFsm._Avatar, "LookAtRotate");
				parentFsm._LookAtTarget = LgBaseClass.GameObjectFindChild(parentFsm._Avatar, "LookAtTarget");
				parentFsm._LookAtTarget.transform.localPosition = new Vector3(0f, 0f, 30.0f);		// Get us out of the way!
				parentFsm._MuzzleFlashContainer = LgBaseClass.GameObjectFindChild(parentFsm._Avatar, "MuzzleFlash_ShotGun");
				// The flash template is a child of its container, and FireWeapon spawns its clones
				// beside it under the same parent.
				parentFsm._MuzzleFlashTemplate = LgBaseClass.GameObjectFindChild(parentFsm._MuzzleFlashContainer, "BulletShot");
				
				parentFsm._ShotgunMesh = LgBaseClass.GameObjectFindChild(parentFsm._Gun, "economy_shotgun");
				parentFsm._RifleMesh = LgBaseClass.GameObjectFindChild(parentFsm._Gun, "economy_rifle");

	            // Gun roots and models are fetched from AssetManager by fixed numeric ids rather
	            // than by name.
	            parentFsm._Rifle_Economy_Root = AssetManager.FindGameObjectByUID(1435611363);
				parentFsm._Shotgun_Economy_Root = AssetManager.FindGameObjectByUID(1435615321);
				
				// add the build in gun models
				parentFsm._GunMesh_Rifle_Standard = AssetManager.FindGameObjectByUID(1426464520);
				parentFsm._GunMesh_Rifle_Economy = AssetManager.FindGameObjectByUID(1426464516);
				parentFsm._GunMesh_Rifle_Pinpoint = AssetManager.FindGameObjectByUID(1426464519);
				parentFsm._GunMesh_Rifle_Huntmaster = AssetManager.FindGameObjectByUID(1426464518);

				parentFsm._GunMesh_Shotgun_Standard = AssetManager.FindGameObjectByUID(1426464521);
				parentFsm._GunMesh_Shotgun_Economy = AssetManager.FindGameObjectByUID(1426464515);
				parentFsm._GunMesh_Shotgun_Havok = AssetManager.FindGameObjectByUID(1426464517);

				// SetGunMesh hides everything in this list, so both roots must be added here or a
				// previously shown root would stay visible after a swap.
				parentFsm._GunMeshList.Add(parentFsm._GunMesh_Rifle_Standard);
				parentFsm._GunMeshList.Add(parentFsm._GunMesh_Rifle_Economy);
				parentFsm._GunMeshList.Add(parentFsm._GunMesh_Rifle_Pinpoint);
				parentFsm._GunMeshList.Add(parentFsm._GunMesh_Rifle_Huntmaster);

				parentFsm._GunMeshList.Add(parentFsm._GunMesh_Shotgun_Standard);
				parentFsm._GunMeshList.Add(parentFsm._GunMesh_Shotgun_Economy);
				parentFsm._GunMeshList.Add(parentFsm._GunMesh_Shotgun_Havok);

				parentFsm._GunMeshList.Add(parentFsm._Rifle_Economy_Root);
				parentFsm._GunMeshList.Add(parentFsm._Shotgun_Economy_Root);
				
				// AnimatingInState moves on to IdleState straight from its EnterState, so both
				// hops happen during setup.
				SwapState(new AnimatingInState());
			}
		}

		//=======================================================================
		//===================== STATE ===========================================
		//=======================================================================
		private class AnimatingInState : BaseState
		{
			public AnimatingInState()
				:base()
			{	
			}
			
			protected override void EnterState()
			{
					SwapState(new IdleState());
			}
		}
		
		//=======================================================================
		//===================== STATE ===========================================
		//=======================================================================
		private class IdleState : BaseState
		{
			/// <summary>
			/// The hunt start and end flags are set only by the HuntHud messages registered in
			/// EnterState and live in this state object, so they start false each time IdleState is
			/// entered.
			/// </summary>
			bool bBlockInteraction = false;
			bool _bHuntHasStarted = false;
			bool _bHuntHasEnded = false;
			/// <summary>
			/// Multiplies the aim Slerp rate: 1 normally, 1.5 while reloading, 2 while swapping
			/// weapons.
			/// </summary>
			float _WeaponSwapSpeedIncrease = 0f;
			public IdleState()
				:base()
			{
			}
			
			protected override void EnterState()
			{
				// Recoil starts at zero each time the idle loop begins.
				parentFsm._CurrentRecoil = 0f;

				AddMessageHandler<BbhFsmMessages.HuntHud.HuntStart>(HuntStartHandler);
				AddMessageHandler<BbhFsmMessages.HuntHud.HuntEnd>(HuntEndHandler);
			}

			private void HuntStartHandler(BbhFsmMessages.HuntHud.HuntStart m)
			{
				_bHuntHasStarted = true;
			}

			private void HuntEndHandler(BbhFsmMessages.HuntHud.HuntEnd m)
			{
				_bHuntHasEnded = true;
			}
			
			protected override void FrameUpdate()
			{
				// GunLookAt still runs in the frame that requests the swap to AnimatingOutState.
				if ( parentFsm._bDoDestroyMe == true)
				{
					bBlockInteraction = true;
					SwapState(new AnimatingOutState());
				}

				GunLookAt();
			}

			private void GunLookAt()
			{
				if ( parentFsm._Gun != null)
				{
					_WeaponSwapSpeedIncrease = 1.0f;
				
					// Maps the mouse to reticle x in -_MaxX.._MaxX and y in -_MaxY.._MaxY: with
					// _MaxX 17 the left edge gives -17, the centre 0, and three quarters across
					// gives 34 × 0.75 − 17 = 8.5; the clamp holds a pointer outside the window to
					// the edges.
					float xo = Mathf.Clamp(parentFsm._MaxX * 2.0f * (Input.mousePosition.x / Screen.width) - parentFsm._MaxX, -parentFsm._MaxX, parentFsm._MaxX);
					float yo = Mathf.Clamp(parentFsm._MaxY * 2.0f * (Input.mousePosition.y / Screen.height) - parentFsm._MaxY, -parentFsm._MaxY, parentFsm._MaxY);
					parentFsm._ReticleBasePosition = new Vector3(xo, yo, 30.0f);
					
					// Recoil decays by 5% per frame, so after 14 frames about half remains
					// (0.95^14 ≈ 0.49); the zero clamp only matters if a negative value was added.
					parentFsm._CurrentRecoil *= 0.95f;
					if (parentFsm._CurrentRecoil < 0.0f)
					{
						parentFsm._CurrentRecoil = 0f;
					}
					
					// Only web, WebGL and editor builds move the target to the mouse each frame;
					// on devices it keeps the position FireWeapon set. Fast play leaves recoil out
					// of the reticle height.
					if ( LgBaseClass.IsWeb() || LgBaseClass.IsWebGL() || LgBaseClass.IsEditor())
					{
						if ( Bbh._bEnableFastPlay == true)
						{
							parentFsm._LookAtTarget.transform.localPosition = parentFsm._ReticleBasePosition;
						}
						else
						{
							parentFsm._LookAtTarget.transform.localPosition = new Vector3(parentFsm._ReticleBasePosition.x, parentFsm._ReticleBasePosition.y + parentFsm._CurrentRecoil, parentFsm._ReticleBasePosition.z);
						}
					}
					
					// Before the hunt starts the aim drops below centre only when the hunt
					// disallows the gun; once the hunt ends it always drops.
					if (_bHuntHasStarted == false || _bHuntHasEnded == true)
					{
						if (Bbh.CurrentHunt.bAllowGun == false || _bHuntHasEnded == true)
						{
							parentFsm._LookAtTarget.transform.localPosition = new Vector3(0f, -20f, 30f);
						}
					}
					else
					{
						// Reloading and weapon swapping drop the aim the same way but raise the
						// turn rate, so the gun lowers faster.
						if (Bbh.HuntHudFsm != null && !Bbh.HuntHudFsm.WasDestroyed() && Bbh.HuntHudFsm.IsReloading() == true)
						{
							_WeaponSwapSpeedIncrease = 1.5f;
							parentFsm._LookAtTarget.transform.localPosition = new Vector3(0f, -20f, 30f);
						}
						else if (Bbh.HuntHudFsm != null && !Bbh.HuntHudFsm.WasDestroyed() && Bbh.HuntHudFsm.IsWeaponSwapping() == true)
						{
							_WeaponSwapSpeedIncrease = 2.0f;
							parentFsm._LookAtTarget.transform.localPosition = new Vector3(0f, -20f, 30f);
						}
						else if ( LgBaseClass.IsIos() || LgBaseClass.IsAndroid())
						{
							if (!LgBaseClass.IsEditor())
							{
								// The drift toward (0, -2, 30) speeds up after each shot:
								// attenuation grows by 2 per second plus 10% of itself per second,
								// capped at 5. At 0.02 s per frame it goes 0 → 0.048 → 0.106, and
								// at the cap the target closes 10% of the gap per frame; z is then
								// pinned back at 30.
								parentFsm.mobileLookatAttenuation += (Time.deltaTime * 2.0f);
								parentFsm.mobileLookatAttenuation *= (1.0f + (Time.deltaTime * 10.0f));
								parentFsm.mobileLookatAttenuation = Mathf.Clamp(parentFsm.mobileLookatAttenuation, 0f, 5f);
								parentFsm._LookAtTarget.transform.localPosition += (new Vector3(0f, -2f, 30f) - parentFsm._LookAtTarget.transform.localPosition) * (Time.deltaTime * parentFsm.mobileLookatAttenuation);
								parentFsm._LookAtTarget.transform.localPosition = new Vector3(parentFsm._LookAtTarget.transform.localPosition.x, parentFsm._LookAtTarget.transform.localPosition.y, 30f);
							}
						}
					}
								
					Vector3 lookAtDir = parentFsm._LookAtTarget.transform.position-parentFsm._LookAtRotate.transform.position;

					// A near-zero direction gives no usable look rotation, so the pivot keeps its
					// rotation when target and pivot nearly coincide.
					if ( lookAtDir.magnitude > 0.001f)
					{
						Quaternion rot = Quaternion.LookRotation(lookAtDir);
						if ( Bbh._bEnableFastPlay == true)
						{
							// Fast play turns at a fixed rate of 10 per second, ignoring the gun's
							// aim speed and the reload or swap multiplier.
							parentFsm._LookAtRotate.transform.rotation = Quaternion.Slerp(parentFsm._LookAtRotate.transform.rotation, rot, Time.deltaTime * 10f);
						}
						else
						{
							// The Slerp fraction is aim speed × frame time × multiplier, clamped
							// to 1: an aim speed of 5 at 0.02 s gives 0.1 per frame, or 0.2 while
							// swapping.
							parentFsm._LookAtRotate.transform.rotation = Quaternion.Slerp(parentFsm._LookAtRotate.transform.rotation, rot, Mathf.Clamp01(Bbh.CurrentGun.Current_AimSpeed * (Time.deltaTime * _WeaponSwapSpeedIncrease)));
						}
					}
				}
				
			}
			
			protected override void ExitState()
			{
			}
		}
		
		//=======================================================================
		//===================== STATE ===========================================
		//=======================================================================
		private class AnimatingOutState : BaseState
		{
			public AnimatingOutState()
				:base()
			{	
			}
			
			/// <summary>
			/// Destroy is deferred to a later update through DelayFrameUpdate and the
			/// WaitOnAnimation handler instead of running inside IdleState's frame.
			/// </summary>
			protected override void EnterState()
			{
				DelayFrameUpdate(0.01f);
				SetFrameUpdateHandler(WaitOnAnimation);
			}

			private void WaitOnAnimation()
			{
				// We get here on a delay because the frameupdate might get called 1 last time
				SetFrameUpdateHandler(null);
				parentFsm.Destroy();
			}

		}
		
		
		
		
		//=======================================================================
		//===================== MEMBER VARS =====================================
		//=======================================================================
		string shootAnimClipName = string.Empty;
		string idleAnimClipName = string.Empty;
		
		List<GameObject> _GoDestroy_List = new List<GameObject>();
		

		bool _bDoDestroyMe = false;

		GunType _CurrentGunType;

		GameObject _Avatar = null; 
		GameObject _Gun = null; 
		GameObject _ShotgunMesh = null; 
		GameObject _RifleMesh = null; 
		GameObject _LookAtRotate = null; 
		GameObject _LookAtTarget = null; 
		GameObject _MuzzleFlashContainer = null; 
		GameObject _MuzzleFlashTemplate = null;

        GameObject _Rifle_Economy_Root = null;
		GameObject _Shotgun_Economy_Root = null;

		GameObject _GunMesh_Rifle_Standard = null;
		GameObject _GunMesh_Rifle_Economy = null;
		GameObject _GunMesh_Rifle_Pinpoint = null;
		GameObject _GunMesh_Rifle_Huntmaster = null;
		
		GameObject _GunMesh_Shotgun_Standard = null;
		GameObject _GunMesh_Shotgun_Economy = null;
		GameObject _GunMesh_Shotgun_Havok = null;
		
		/// <summary>
		/// Half-extents of the reticle range in the aim target's local space at depth 30.
		/// </summary>
		float _MaxX = 17f;
		float _MaxY = 7f;
		Vector3 _ReticleBasePosition = Vector3.zero;

		/// <summary>
		/// Reset to zero by FireWeapon on devices and grown by IdleState, it sets how fast the aim
		/// drifts back.
		/// </summary>
		float mobileLookatAttenuation = 0f;

		/// <summary>
		/// Added to by FireWeapon and decayed each frame by IdleState.
		/// </summary>
		float _CurrentRecoil = 0f;
		
		List<GameObject> _GunMeshList = new List<GameObject>();

	}
}
