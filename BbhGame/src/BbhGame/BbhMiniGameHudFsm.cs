/*
 * Runs the heads-up display for the shooting minigames as a state machine that moves from
 * InitState through AnimatingInState, MinigameIntroState, PlayState and MinigameFinishedState to
 * AnimatingOutState, which destroys it. InitState loads the HUD prefab, caches its widgets, builds
 * the ammo-slot, banner and shot-marker pools and creates the ammo, timer and gun helper FSMs.
 * Every state reads and writes these through parentFsm, along with the fire-delay timers, recoil
 * and reticle shoot position. PlayState turns clicks, taps, hovers and key presses into calls to
 * BaseState.Shoot and to the ammo helper's DoReload. Shoot casts a sphere from the minigame camera
 * for each bullet, reports hits to the mode FSM and shows a multi-hit banner. One instance at a
 * time is kept in Bbh.MinigameHudFsm, and Destroy clears that slot and broadcasts ScreenClosed.
 */
using BelviMex;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmMessages;
using static BelviMex.LgFsmHelperStates;
using UnityEngine;
using System.Collections.Generic;


namespace BbhGame
{
	public partial class BbhMiniGameHudFsm : LgFsm
	{
		//----------------------
		// Contructors
		//----------------------
		
		public BbhMiniGameHudFsm()
		{
			// The machine starts in InitState, which must finish loading and wiring the prefab
			// before any later state touches the cached widgets.
			SwapState(new InitState());
		}
		
		/// <summary>
		/// Returns the shared instance in Bbh.MinigameHudFsm and builds a new one only when that
		/// slot is null, so repeated calls reuse the live HUD until Destroy clears the slot.
		/// </summary>
		public static BbhMiniGameHudFsm Create()
		{
			if (Bbh.MinigameHudFsm == null)
			{
				Bbh.MinigameHudFsm = new BbhMiniGameHudFsm();
			}
			
			return Bbh.MinigameHudFsm;
		}
		
		
		//----------------------
		// Internal Data
		//----------------------
		
		
		
		private MinigameTimerHelperFsm _TimerHelperFsm;
		/// <summary>
		/// Created in InitState with this FSM as their parent, then destroyed in
		/// MinigameFinishedState.Leave and checked again in Destroy.
		/// </summary>
		private MinigameGunHelperFsm _GunHelperFsm;
		/// <summary>
		/// Its _bReloading flag is read by IsReloading and by Shoot, and its UseAmmo call decides
		/// whether a shot goes off.
		/// </summary>
		private MinigameAmmoHelperFsm _AmmoHelperFsm;
		
		
		
		
		
		//----------------------
		// Message Handlers
		//----------------------
		
		private bool bDoShowMinigameFinished = false;
		/// <summary>
		/// Sent as the cancel value in the ScreenClosed broadcast. Nothing in this class sets it to
		/// true.
		/// </summary>
		private bool bCanceled = false;
		
		/// <summary>
		/// Reports false when the ammo helper was never created or has already been destroyed, so
		/// callers need no null check.
		/// </summary>
		public bool IsReloading()
		{
			bool bState = false;

			if (_AmmoHelperFsm != null && !_AmmoHelperFsm.WasDestroyed())
			{
				bState = _AmmoHelperFsm._bReloading;
			}
			
			return bState;
		}
		
		/// <summary>
		/// Only raises a flag, which PlayState.FrameUpdate polls. The flag is never cleared, so if
		/// it is set before PlayState starts, PlayState leaves on its first frame update.
		/// </summary>
		public void ShowMinigameFinished()
		{
			bDoShowMinigameFinished = true;
		}
		
		/// <summary>
		/// Shoot sets this to true on every call, before the fire-delay check, so even a blocked
		/// shot sets it.
		/// </summary>
		public bool _bCancelReloading = false;
		
		//----------------------
		// GUI Elements
		//----------------------
		private GameObject _MainPrefab;
		private GameObject _MainRoot;
		
		private GameObject _ToHideRoot;
		private GameObject _ObjectivePanel;
		private UILabel _MinigameCountDownLabel;
		private UILabel _MiniGameObjectiveLabel;
		
		
		/// <summary>
		/// Layer indices resolved by name in PlayState.EnterState. Shoot compares collider layers
		/// against them, so they hold their default of zero until play begins.
		/// </summary>
		private int _TargetLayer;
		private int _ObstacleObjectLayer;
		
		
		/// <summary>
		/// The widget that takes shoot clicks and hover. Its width and height set the HUD-local
		/// space that screen positions are mapped into for reticles and shot markers.
		/// </summary>
		private GameObject _ShootingCollider;
		
		/// <summary>
		/// Hidden at init and hidden again after every reload click. Both it and its first child
		/// have to be shown again for the player to reload by clicking.
		/// </summary>
		private GameObject _ReloadButton;
		public GameObject _ReloadButtonToHide;
		
		private GameObject _Reticle_Inner;
		private GameObject _Reticle_Outer;
		public GameObject _Shotgun_AmmoContainer;
		public GameObject _Shotgun_AmmoSlotTemplate;
		public GameObject _Rifle_AmmoContainer;
		public GameObject _Rifle_AmmoSlotTemplate;
		
		/// <summary>
		/// InitState fills the slot list for the minigame's weapon family (rifle or shotgun) with
		/// pooled slot objects, one per magazine round. The used-slot lists are not filled in this
		/// class.
		/// </summary>
		public List<GameObject> _Shotgun_AmmoSpot_List = new List<GameObject>();
		public List<GameObject> _Shotgun_UsedAmmoSpot_List = new List<GameObject>();
		public List<GameObject> _Rifle_AmmoSpot_List = new List<GameObject>();
		public List<GameObject> _Rifle_UsedAmmoSpot_List = new List<GameObject>();
		
		/// <summary>
		/// Checked together with the current gun type before a reload is allowed, both for the
		/// reload button and for the reload key.
		/// </summary>
		public bool _bCanReload_Shotgun = false;
		public bool _bCanReload_Rifle = false;
		/// <summary>
		/// Shoot sets the delay to 60 divided by the fire rate, read as rounds per minute. A rate
		/// of 120 gives 0.5 seconds between shots. Mobile device builds use _iOSFireDelay and every
		/// other build uses _FireDelay.
		/// </summary>
		public float _FireDelay = 0.0f;
		public float _iOSFireDelay = 0.0f;
		
		
		private GameObject _MultiKill_Template;
		/// <summary>
		/// Built in InitState from the banner template and registered in _PoolList. Until then it
		/// is null, and both banner methods do nothing.
		/// </summary>
		private LgGameObjectPool _MultiKill_Pool;
		/// <summary>
		/// The teardown order matters. The helper FSMs go first, skipping any already destroyed in
		/// MinigameFinishedState.Leave. Then the base FSM, the prefab and the asset notification.
		/// The static slot is cleared before the pools and before the broadcast, so a listener can
		/// call Create again.
		/// </summary>
		public override void Destroy()
		{
			// Destroy GunHelper
			if (_GunHelperFsm != null && !_GunHelperFsm.WasDestroyed())
			{
				_GunHelperFsm.DestroySafe();
				_GunHelperFsm = null;
			}
			
			// Destroy AmmoHelper
			if (_AmmoHelperFsm != null && !_AmmoHelperFsm.WasDestroyed())
			{
				_AmmoHelperFsm.DestroySafe();
				_AmmoHelperFsm = null;
			}
			
			// Destroy Timer Helper FSM
			if (_TimerHelperFsm != null && !_TimerHelperFsm.WasDestroyed())
			{
				_TimerHelperFsm.Destroy();
				_TimerHelperFsm = null;
			}
			
			base.Destroy();	
			
			// Destroy prefab
			GameObject.Destroy(_MainPrefab);
			base.AssetManager.NotifyAssetsDeleted();
			
			// Clean up static reference pointer
			Bbh.MinigameHudFsm = null;

			// Releases every pool registered in InitState and skips null entries.
			for (int i = 0; i < _PoolList.Count; i++)
			{
				if (_PoolList[i] != null)
				{
					_PoolList[i].Destroy();
				}
			}
			
			// Sends the ScreenClosed message last, after the static reference is cleared, with
			// this FSM's default name and the bCanceled value.
			BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(GetDefaultName<BbhMiniGameHudFsm>(), bCanceled), false);
		}
		
		/// <summary>
		/// Holds the pools InitState registers, so that Destroy can release them in one pass.
		/// </summary>
		private List<LgGameObjectPool> _PoolList = new List<LgGameObjectPool>();
		
		private GameObject _ShotsFiredPanel;
		private GameObject _ShotsFiredTemplate;
		
		/// <summary>
		/// The screen-space point that Shoot aims from. On mobile devices ClickedButton_Shoot sets
		/// it from the tap position before calling Shoot.
		/// </summary>
		public Vector3 _ReticleShootPos;
		/// <summary>
		/// Grows by the gun's Current_Recoil on every shot that fires. It is never reduced in this
		/// class.
		/// </summary>
		public float _CurrentRecoil;
		
		/// <summary>
		/// Holds one marker per bullet in a shot, filled in InitState and indexed by bullet number
		/// in Shoot.
		/// </summary>
		private List<GameObject> _ShotsFired_List = new List<GameObject>();

		
		
		
		/// <summary>
		/// A count of 1 or less shows nothing. Counts 2 to 6 get their own wording, and 7 or more
		/// fall to the default text. Each call takes a fresh pooled element, sets the text of its
		/// child named "Label", activates it and plays the banner animation.
		/// </summary>
		public void ShowMulitkill(int killCount)
		{
			if (_MultiKill_Pool != null && killCount > 1)
			{
				GameObject theElement = _MultiKill_Pool.UseElement();
				
				string GoodJob = string.Empty;
				switch(killCount)
				{
				case 2:
					GoodJob = "DOUBLE KILL!";
					break;
				case 3:
					GoodJob = "TRIPLE KILL!";
					break;
				case 4:
					GoodJob = "QUAD KILL!";
					break;
				case 5:
					GoodJob = "MEGA KILL!";
					break;
				case 6:
					GoodJob = "ULTRA KILL!";
					break;
				default:
					GoodJob = "KILL-TACULAR!";
					break;
				}
				
				LgBaseClass.GameObjectFindChild(theElement, "Label").GetComponent<UILabel>().text = GoodJob;
								
				theElement.SetActive(true);
				AnimationManager.PlayAnimation(theElement, BbhGuiAnimBank.Animations.HuntHudModifyTimeLabel, false, false);
			}
		}
		
		/// <summary>
		/// Same pool, label lookup and animation as ShowMulitkill, with hit wording instead of kill
		/// wording. Shoot picks one or the other by minigame type.
		/// </summary>
		public void ShowMulitHit(int hitCount)
		{
			if (_MultiKill_Pool != null && hitCount > 1)
			{
				GameObject theElement = _MultiKill_Pool.UseElement();
				
				string GoodJob = string.Empty;
				switch(hitCount)
				{
				case 2:
					GoodJob = "DOUBLE HIT!";
					break;
				case 3:
					GoodJob = "TRIPLE HIT!";
					break;
				case 4:
					GoodJob = "QUAD HIT!";
					break;
				case 5:
					GoodJob = "MEGA HIT!";
					break;
				case 6:
					GoodJob = "ULTRA HIT!";
					break;
				default:
					GoodJob = "HIT-TACULAR!";
					break;
				}
				
				LgBaseClass.GameObjectFindChild(theElement, "Label").GetComponent<UILabel>().text = GoodJob;
				
				theElement.SetActive(true);
				AnimationManager.PlayAnimation(theElement, BbhGuiAnimBank.Animations.HuntHudModifyTimeLabel, false, false);
			}
		}
		
		//----------------------
		// States
		//----------------------
		
		private class BaseState : LgNguiFsmState<BbhMiniGameHudFsm>
		{
			public BaseState() { }
			
			/// <summary>
			/// Fires one shot made of GetBulletsPerShot bullets. Each bullet is placed, ray-tested
			/// and reported on its own, and the sound, score, bell and banner are handled once
			/// after every bullet is processed.
			/// </summary>
			protected void Shoot()
			{
				parentFsm._bCancelReloading = true;

				// On a mobile device outside the editor, the mobile delay must have run out.
				// Everywhere else the desktop delay must have. Fast play skips both checks.
				if (((LgBaseClass.IsIos() || LgBaseClass.IsAndroid()) && LgBaseClass.IsEditor() == false ? parentFsm._iOSFireDelay <= 0.0f : parentFsm._FireDelay <= 0.0f) || (Bbh._bEnableFastPlay == true))
				{
					// No shot is fired while reloading. The shot also needs UseAmmo to return
					// true, and only then are the shot count, delay and recoil updated.
					if (parentFsm._AmmoHelperFsm._bReloading == false && parentFsm._AmmoHelperFsm.UseAmmo())
					{
						Bbh.CurrentMinigame.ShotCount++;
						
						List<int> _ObjectHit_List = new List<int>();
						
						if ((LgBaseClass.IsIos() || LgBaseClass.IsAndroid()) && LgBaseClass.IsEditor() == false)
						{
							parentFsm._iOSFireDelay = 60.0f / Bbh.CurrentGun.Current_FireRate;
						}
						else
						{
							parentFsm._FireDelay = 60.0f / Bbh.CurrentGun.Current_FireRate;
						}
						
						parentFsm._CurrentRecoil += Bbh.CurrentGun.Current_Recoil;
						
						Bbh.MiniGameAvatarFsm.FireWeapon();
						GunData.GunInfo gun = GunData.GetGunById(Bbh.CurrentGun.UniqueId);
						
						// Hides the previous shot's markers and fades the panel, so that only this
						// shot's markers show.
						for (int i = 0; i < parentFsm._ShotsFired_List.Count; i++)
						{
							parentFsm._ShotsFired_List[i].SetActive(false);
						}
						
						AnimationManager.PlayAnimation(parentFsm._ShotsFiredPanel, BbhGuiAnimBank.Animations.Fade_Out_Slow, false, false);
						
						bool bPlayedSound = false;
						int iMultihit = 0;
						
						bool bBoo = false;
						for (int b = 0; b < Bbh.CurrentGun.GetBulletsPerShot(); b++)
						{
							Vector3 vOffset = new Vector3(0, 0, 0);
							
							// Bullet 0 lands exactly on the reticle. Later bullets start from a
							// random offset within plus or minus fBBSize on each axis. Bullets 1
							// to 4 then replace it with offsets built from LgRandom.RandomFloat
							// over fractions of fBBSize, and bullets 5 and up keep the random
							// square offset.
							if (b > 0)
							{
								float fBBSize = 20;
								// With the Birdshot powerup, the spread is scaled by the tunable,
								// floored, with a default of 2.0. The base 20 then becomes 40.
								if (Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.Birdshot).UniqueId))
									fBBSize = Mathf.FloorToInt(fBBSize * Bbh.GameTunables.GetValue<float>("PowerupValue_BirdshotSize", 2.0f));
								
								vOffset = new Vector3(Random.Range(-fBBSize, fBBSize), Random.Range(-fBBSize, fBBSize), 0);

								if (b == 1)
									vOffset = new Vector3(LgRandom.RandomFloat(fBBSize, fBBSize/2), LgRandom.RandomFloat(fBBSize, fBBSize/2), 0);
								else if (b == 2)
									vOffset = new Vector3(-LgRandom.RandomFloat(fBBSize, fBBSize/2), -LgRandom.RandomFloat(fBBSize, fBBSize/2), 0);
								else if (b == 3)
									vOffset = new Vector3(-LgRandom.RandomFloat(-(fBBSize / 1.25f), (-fBBSize / 3)), 0, 0);
								else if (b == 4)
									vOffset = new Vector3(-LgRandom.RandomFloat((fBBSize /1.25f), (fBBSize/3)), 0, 0);
							}
							
							Vector3 _ShootPos = parentFsm._ReticleShootPos + vOffset;
							float centerX = parentFsm._ShootingCollider.GetComponent<UIWidget>().width / 2f;
							float centerY = parentFsm._ShootingCollider.GetComponent<UIWidget>().height / 2f;
							
							// Maps the screen point into the collider's centred space: normalise
							// by screen size, scale to the collider size, shift so the middle is
							// zero, then clamp. A 1000-wide collider gives centerX 500, and x 960
							// on a 1920-wide screen gives 1000 × 0.5 − 500 = 0.
							float X = Mathf.Clamp(((centerX * 2) * (_ShootPos.x / Screen.width) - centerX), -centerX, centerX);
							float Y = Mathf.Clamp(((centerY * 2) * (_ShootPos.y / Screen.height) - centerY), -centerY, centerY);
							
							// The markers list needs at least one entry per bullet. InitState adds
							// exactly GetBulletsPerShot entries from a 10-element pool.
							parentFsm._ShotsFired_List[b].transform.localPosition = new Vector3(X, Y, 0);
							// Grey marks a miss. It is changed to orange further down only when
							// the bullet registers a hit.
							parentFsm._ShotsFired_List[b].GetComponent<UISprite>().color = new Color(0.8f, 0.8f, 0.8f);
							parentFsm._ShotsFired_List[b].SetActive(true);
							
							Ray ray;
							RaycastHit hit;
							
							ray = Bbh.MiniGameModeFsm.GetMinigameCamera().ScreenPointToRay(_ShootPos);
							
							float fSphereRadius = 0.1f;
							
							// The wider radius applies on any mobile platform, the editor
							// included, unlike the fire-delay check, which excludes the editor.
							if (LgBaseClass.IsIos() || LgBaseClass.IsAndroid())
							{
								fSphereRadius = 0.35f;
							}
							
							// Uses no distance limit and no layer mask, so hits on every layer
							// come back. Unity does not sort these results by distance.
							RaycastHit[] hits = Physics.SphereCastAll(ray, fSphereRadius);
							
							if (hits.Length > 0)
							{
								GameObject _CurrentObject = null;
							
								bool bObstacle = false;
								Vector3 vCurrentHitPoint = Vector3.zero;
								float fLastDistance = 1000.0f;
								float fCurrentDistance = 10000.0f;
								
								Vector3 vCameraPos = Bbh.MiniGameModeFsm.GetMinigameCamera().transform.position;
							
								
								// Keeps the first target-layer hit found. An obstacle-layer hit
								// always replaces the current choice and sets bObstacle, so an
								// obstacle anywhere in the results wins. The distance is recorded
								// but does not decide which hit is chosen.
								foreach (RaycastHit _CurrentHit in hits)
								{
									float fVectorDistance = Vector3.Distance(_CurrentHit.point, vCameraPos);
									
									if (_CurrentHit.collider.gameObject.layer == parentFsm._TargetLayer)
									{
										if (_CurrentObject == null)
										{
										 	_CurrentObject = _CurrentHit.collider.gameObject;
											vCurrentHitPoint = _CurrentHit.point;
											fLastDistance = fVectorDistance;
										}
									}
									else if (_CurrentHit.collider.gameObject.layer == parentFsm._ObstacleObjectLayer)
									{
										bObstacle = true;
										
										_CurrentObject = _CurrentHit.collider.gameObject;
										vCurrentHitPoint = _CurrentHit.point;
										fLastDistance = fVectorDistance;
									}
								}
								
								List<Vector3> _MultiShootPos = new List<Vector3>();
								
								// Sixteen sample points around the aim point. The first eight lie
								// at 20 times the sphere radius in the four axis and four diagonal
								// directions: 2 pixels on desktop, 7 on mobile. The next eight lie
								// at three quarters of that.
								float fRadius = (fSphereRadius * 20.0f);
								
								_MultiShootPos.Add(_ShootPos + new Vector3(-fRadius, 0, 0));
								_MultiShootPos.Add(_ShootPos + new Vector3(fRadius, 0, 0));
								_MultiShootPos.Add(_ShootPos + new Vector3(0, fRadius, 0));
								_MultiShootPos.Add(_ShootPos + new Vector3(0, -fRadius, 0));
								
								_MultiShootPos.Add(_ShootPos + new Vector3(-fRadius, fRadius, 0));
								_MultiShootPos.Add(_ShootPos + new Vector3(fRadius, fRadius, 0));
								_MultiShootPos.Add(_ShootPos + new Vector3(-fRadius, -fRadius, 0));
								_MultiShootPos.Add(_ShootPos + new Vector3(fRadius, -fRadius, 0));
								
								float fRadius2 = (fRadius * 0.75f);
								
								_MultiShootPos.Add(_ShootPos + new Vector3(-fRadius2, 0, 0));
								_MultiShootPos.Add(_ShootPos + new Vector3(fRadius2, 0, 0));
								_MultiShootPos.Add(_ShootPos + new Vector3(0, fRadius2, 0));
								_MultiShootPos.Add(_ShootPos + new Vector3(0, -fRadius2, 0));
								
								_MultiShootPos.Add(_ShootPos + new Vector3(-fRadius2, fRadius2, 0));
								_MultiShootPos.Add(_ShootPos + new Vector3(fRadius2, fRadius2, 0));
								_MultiShootPos.Add(_ShootPos + new Vector3(-fRadius2, -fRadius2, 0));
								_MultiShootPos.Add(_ShootPos + new Vector3(fRadius2, -fRadius2, 0));
								
								
								bool bSkipThisOne = false;
								
								// fCurrentDistance stays at 10000, so this block runs only when
								// the chosen hit is farther than that from the camera. It then
								// casts single rays through the sample points, and the bullet is
								// skipped unless one of them reaches a target-layer
								// HitColliderHelper equal to _CurrentObject.
								if (_CurrentObject != null && fCurrentDistance < fLastDistance)
								{
									bool bCanStillSee = false;
									
									for (int i = 0; i < _MultiShootPos.Count; i++)
									{
										Ray multiRay;
										RaycastHit multiHit;
										
										multiRay = Bbh.MiniGameModeFsm.GetMinigameCamera().ScreenPointToRay(_MultiShootPos[i]);
										
										if (Physics.Raycast(multiRay, out multiHit))
										{
											int hitLayer = multiHit.transform.gameObject.layer;
											if (hitLayer == parentFsm._TargetLayer)
											{
												HitColliderHelper theBase = multiHit.collider.GetComponent<HitColliderHelper>();
												if (theBase != null)
												{
													if (_CurrentObject == theBase)
													{
														bCanStillSee = true;
														break;
													}
												}
											}
										}
									}
								
									if (bCanStillSee == false)
									{
										bSkipThisOne = true;
									}
								}
								
								// Obstacle hits are still sent to TargetObjectHit but do not add
								// to the multi-hit count. bPlayedSound tells each later call
								// whether an earlier bullet of this shot already hit.
								if (bSkipThisOne == false && _CurrentObject != null)
								{
									if (bObstacle == false)
									{
										iMultihit += 1;
									}
									
									GameObject _CurrentGameObject = _CurrentObject.transform.gameObject;
								
									Bbh.MiniGameModeFsm.TargetObjectHit(_CurrentGameObject, bPlayedSound);
								
									bPlayedSound = true;
									
									parentFsm._ShotsFired_List[b].GetComponent<UISprite>().color = new Color(1.0f, 0.39215686f, 0);
									
									
								}
							}
						}
						
						// Called once per shot, after every bullet, with whether any bullet hit.
						Bbh.SoundPlayer.FireWeapon(bPlayedSound);
						
						Bbh.MiniGameModeFsm.CountMultiHitScore(iMultihit);
						
						// The bell plays only when two or more bullets of one shot hit
						// non-obstacle targets.
						if (iMultihit > 1)
						{
							Bbh.SoundPlayer.BellDingAudio();
						}
						
						// Pappys, ShootingShack and SodaPult use the hit wording, while DuckHunt,
						// NightOfTheGnomes and TireFire use the kill wording. Any other type shows
						// no banner.
						switch (Bbh.CurrentMinigame.MinigameType)
						{
							case ActivityType.Minigame_Pappys:
						    {
								parentFsm.ShowMulitHit(iMultihit);
						        break;
							}
							case ActivityType.Minigame_DuckHunt:
						    {
								parentFsm.ShowMulitkill(iMultihit);
						        break;
							}
							case ActivityType.Minigame_NightOfTheGnomes:
						    {
								parentFsm.ShowMulitkill(iMultihit);
						        break;
							}
							case ActivityType.Minigame_ShootingShack:
						    {
								parentFsm.ShowMulitHit(iMultihit);
						        break;
							}
							case ActivityType.Minigame_SodaPult:
						    {
								parentFsm.ShowMulitHit(iMultihit);
						        break;
							}
							case ActivityType.Minigame_TireFire:
						    {
								parentFsm.ShowMulitkill(iMultihit);
						        break;
							}
						}
					}
				}
			}
		}
		
		private class InitState : BaseState
		{
			public InitState() { }
			
			protected override void EnterState ()
			{
				base.EnterState ();
				
				// Load from local bundle
				UnityEngine.Object MinigameHudPrefab = AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "MinigameHud", typeof(GameObject));
				
				// Instantiate prefab
				GameObject MinigameHudRoot = AssetManager.InstantiatePrefab(MinigameHudPrefab);
				// Parents the HUD under the shared UI root and resets its local transform, so it
				// sits exactly on that root.
				MinigameHudRoot.transform.parent     = BbhMainFsm._UiScreenRoot.transform;
				MinigameHudRoot.transform.localPosition   = Vector3.zero;
				MinigameHudRoot.transform.localRotation   = Quaternion.identity;
				MinigameHudRoot.transform.localScale      = Vector3.one;
				
				// Widgets are found by fixed UIDs inside the loaded prefab. The main root starts
				// fully transparent and stays hidden until AnimatingInState fades it in.
				parentFsm._MainPrefab = AssetManager.FindGameObjectByUID(1430425705);
				parentFsm._MainRoot = AssetManager.FindGameObjectByUID(1426103088);
				parentFsm._MainRoot.GetComponent<AnimatedAlpha>().alpha = 0.0f;
				
				parentFsm._ToHideRoot = AssetManager.FindGameObjectByUID(1430425708);
				parentFsm._ToHideRoot.GetComponent<AnimatedAlpha>().alpha = 1.0f;
				
				parentFsm._MinigameCountDownLabel = AssetManager.FindGameObjectByUID(1430425707).GetComponent<UILabel>();
				
				parentFsm._MiniGameObjectiveLabel = AssetManager.FindGameObjectByUID(1439593442).GetComponent<UILabel>();
				parentFsm._ObjectivePanel = AssetManager.FindGameObjectByUID(1439595647);
				
				parentFsm._ShootingCollider = AssetManager.FindGameObjectByUID(1430425706);
				
				parentFsm._ReloadButton = AssetManager.FindGameObjectByUID(1441130574);
				
				// The reload button's first child is hidden separately, so showing the button
				// again also means showing this child.
				parentFsm._ReloadButtonToHide = parentFsm._ReloadButton.transform.GetChild(0).gameObject;
				parentFsm._ReloadButtonToHide.SetActive(false);
				
				parentFsm._ReloadButton.SetActive(false);
				
				parentFsm._Reticle_Inner = AssetManager.FindGameObjectByUID(1430425715);
				parentFsm._Reticle_Outer = AssetManager.FindGameObjectByUID(1430425716);
				
				parentFsm._Reticle_Inner.SetActive(false);
				parentFsm._Reticle_Outer.SetActive(false);
				
				parentFsm._Shotgun_AmmoContainer = AssetManager.FindGameObjectByUID(1430425709);
				parentFsm._Shotgun_AmmoSlotTemplate = AssetManager.FindGameObjectByUID(1430425710);
				
				parentFsm._Rifle_AmmoContainer = AssetManager.FindGameObjectByUID(1430425711);
				parentFsm._Rifle_AmmoSlotTemplate = AssetManager.FindGameObjectByUID(1430425712);
				
				parentFsm._MultiKill_Template = AssetManager.FindGameObjectByUID(1437592129);
				parentFsm._MultiKill_Pool = new LgGameObjectPool("_MultiKill_Pool", parentFsm._MultiKill_Template, false, 10, 100);
				parentFsm._PoolList.Add(parentFsm._MultiKill_Pool);

				bool _bShotgunEquipped = false;
				bool _bRifleEquipped = false;
				// Rifle games (Pappys, TireFire) lay out slots 40 units apart, and shotgun games
				// 60 apart. Counting down means a magazine of 5 is placed at −160, −120, −80, −40
				// and 0, with the leftmost slot first in the list.
				switch (Bbh.CurrentMinigame.MinigameType)
				{
					case ActivityType.Minigame_Pappys:
				    {
						_bRifleEquipped = true;
						
						int iMaxAmmo = Bbh.CurrentGun.Current_Magazine;
						LgGameObjectPool _RiflePool = new LgGameObjectPool("_RiflePool", parentFsm._Rifle_AmmoSlotTemplate, false, iMaxAmmo, iMaxAmmo);
						parentFsm._PoolList.Add(_RiflePool);

						for (int i = iMaxAmmo-1; i > -1; i--)
						{
							GameObject _NewSlot = _RiflePool.UseElement();
							parentFsm._Rifle_AmmoSpot_List.Add(_NewSlot);
							_NewSlot.transform.localPosition = new Vector3((i * -40), 0, 0);
						}
						
						Bbh.MiniGameAvatarFsm.SetWeapon(Bbh.CurrentGun);
						parentFsm._Rifle_AmmoContainer.SetActive(true);
						parentFsm._Shotgun_AmmoContainer.SetActive(false);
						break;
					}
					case ActivityType.Minigame_TireFire:
				    {
						// Each branch sizes its pool to the gun's magazine, so the UseElement
						// calls that follow get exactly one slot per round.
						_bRifleEquipped = true;
						
						int iMaxAmmo = Bbh.CurrentGun.Current_Magazine;
						LgGameObjectPool _RiflePool = new LgGameObjectPool("_RiflePool", parentFsm._Rifle_AmmoSlotTemplate, false, iMaxAmmo, iMaxAmmo);
						parentFsm._PoolList.Add(_RiflePool);

						for (int i = iMaxAmmo-1; i > -1; i--)
						{
							GameObject _NewSlot = _RiflePool.UseElement();
							parentFsm._Rifle_AmmoSpot_List.Add(_NewSlot);
							_NewSlot.transform.localPosition = new Vector3((i * -40), 0, 0);
						}
						
						Bbh.MiniGameAvatarFsm.SetWeapon(Bbh.CurrentGun);
						parentFsm._Rifle_AmmoContainer.SetActive(true);
						parentFsm._Shotgun_AmmoContainer.SetActive(false);
						break;
					}
					case ActivityType.Minigame_DuckHunt:
				    {
						_bShotgunEquipped = true;
						
						int iMaxAmmo = Bbh.CurrentGun.Current_Magazine;
						LgGameObjectPool _ShotgunPool = new LgGameObjectPool("_ShotgunPool", parentFsm._Shotgun_AmmoSlotTemplate, false, iMaxAmmo, iMaxAmmo);
						parentFsm._PoolList.Add(_ShotgunPool);

						for (int i = iMaxAmmo-1; i > -1; i--)
						{
							GameObject _NewSlot = _ShotgunPool.UseElement();
							parentFsm._Shotgun_AmmoSpot_List.Add(_NewSlot);
							_NewSlot.transform.localPosition = new Vector3((i * -60), 0, 0);
						}
						
						Bbh.MiniGameAvatarFsm.SetWeapon(Bbh.CurrentGun);
						parentFsm._Rifle_AmmoContainer.SetActive(false);
						parentFsm._Shotgun_AmmoContainer.SetActive(true);
						break;
					}
					case ActivityType.Minigame_ShootingShack:
				    {
						_bShotgunEquipped = true;
						
						int iMaxAmmo = Bbh.CurrentGun.Current_Magazine;
						LgGameObjectPool _ShotgunPool = new LgGameObjectPool("_ShotgunPool", parentFsm._Shotgun_AmmoSlotTemplate, false, iMaxAmmo, iMaxAmmo);
						parentFsm._PoolList.Add(_ShotgunPool);

						for (int i = iMaxAmmo-1; i > -1; i--)
						{
							GameObject _NewSlot = _ShotgunPool.UseElement();
							parentFsm._Shotgun_AmmoSpot_List.Add(_NewSlot);
							_NewSlot.transform.localPosition = new Vector3((i * -60), 0, 0);
						}
						
						Bbh.MiniGameAvatarFsm.SetWeapon(Bbh.CurrentGun);
						parentFsm._Rifle_AmmoContainer.SetActive(false);
						parentFsm._Shotgun_AmmoContainer.SetActive(true);
						break;
					}
					case ActivityType.Minigame_NightOfTheGnomes:
				    {
						_bShotgunEquipped = true;
						
						int iMaxAmmo = Bbh.CurrentGun.Current_Magazine;
						LgGameObjectPool _ShotgunPool = new LgGameObjectPool("_ShotgunPool", parentFsm._Shotgun_AmmoSlotTemplate, false, iMaxAmmo, iMaxAmmo);

						for (int i = iMaxAmmo-1; i > -1; i--)
						{
							GameObject _NewSlot = _ShotgunPool.UseElement();
							parentFsm._Shotgun_AmmoSpot_List.Add(_NewSlot);
							_NewSlot.transform.localPosition = new Vector3((i * -60), 0, 0);
						}
						
						Bbh.MiniGameAvatarFsm.SetWeapon(Bbh.CurrentGun);
						parentFsm._Rifle_AmmoContainer.SetActive(false);
						parentFsm._Shotgun_AmmoContainer.SetActive(true);
						break;
					}
					case ActivityType.Minigame_SodaPult:
				    {
						_bShotgunEquipped = true;
						
						int iMaxAmmo = Bbh.CurrentGun.Current_Magazine;
						LgGameObjectPool _ShotgunPool = new LgGameObjectPool("_ShotgunPool", parentFsm._Shotgun_AmmoSlotTemplate, false, iMaxAmmo, iMaxAmmo);
						parentFsm._PoolList.Add(_ShotgunPool);

						for (int i = iMaxAmmo-1; i > -1; i--)
						{
							GameObject _NewSlot = _ShotgunPool.UseElement();
							parentFsm._Shotgun_AmmoSpot_List.Add(_NewSlot);
							_NewSlot.transform.localPosition = new Vector3((i * -60), 0, 0);
						}
						
						Bbh.MiniGameAvatarFsm.SetWeapon(Bbh.CurrentGun);
						parentFsm._Rifle_AmmoContainer.SetActive(false);
						parentFsm._Shotgun_AmmoContainer.SetActive(true);
						break;
					}
				}
				
				
				GunData.GunInfo CurrentGunInfo = GunData.GetGunById(Bbh.CurrentGun.UniqueId);
				// Rifles get a 72-wide reticle. Shotguns get a 100-wide inner ring, and an outer
				// ring of 100 that the Birdshot tunable can scale, to 200 at its default. Any
				// other gun type raises a debug assert and leaves the reticle sprites as they are.
				switch (CurrentGunInfo.GunType)
				{
				case GunType.Rifle:
					{
						parentFsm._Reticle_Inner.GetComponent<UISprite>().spriteName = "ui_ch_inner";
						parentFsm._Reticle_Inner.GetComponent<UISprite>().width = 72;
						
						parentFsm._Reticle_Outer.GetComponent<UISprite>().spriteName = "ui_ch_outer";
						parentFsm._Reticle_Outer.GetComponent<UISprite>().width = 72;
					}
					break;
				case GunType.Shotgun:
					{
						parentFsm._Reticle_Inner.GetComponent<UISprite>().spriteName = "ShotgunInner";
						parentFsm._Reticle_Inner.GetComponent<UISprite>().width = 100;
						
						parentFsm._Reticle_Outer.GetComponent<UISprite>().spriteName = "ShotgunOutter";
						int iShootingRange = 100;
						if (Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.Birdshot).UniqueId))
							iShootingRange = Mathf.FloorToInt(iShootingRange * Bbh.GameTunables.GetValue<float>("PowerupValue_BirdshotSize", 2.0f));
						
						parentFsm._Reticle_Outer.GetComponent<UISprite>().width = iShootingRange;
					}
					break;
				default:
					LgBaseClass.DebugAssert(false, "Add support for this type: " + Bbh.MiniGameAvatarFsm.GetCurrentGunType().ToString());
					break;
				}
				
				// The helpers are created after the ammo-slot lists and reticles are set up, and
				// each is given this FSM as its parent.
				parentFsm._AmmoHelperFsm = new MinigameAmmoHelperFsm(parentFsm);
				parentFsm._TimerHelperFsm = new MinigameTimerHelperFsm(parentFsm);
				parentFsm._GunHelperFsm = new MinigameGunHelperFsm(parentFsm);
				
				parentFsm._ShotsFiredPanel = AssetManager.FindGameObjectByUID(1430425722);
				parentFsm._ShotsFiredPanel.GetComponent<AnimatedAlpha>().alpha = 0.0f;
				parentFsm._ShotsFiredTemplate = AssetManager.FindGameObjectByUID(1430425723);
				
				// The pool holds 10 shot markers, and the loop takes one per bullet of the current
				// gun's shot.
				LgGameObjectPool _ShotsFiredPool = new LgGameObjectPool("_ShotsFiredPool", parentFsm._ShotsFiredTemplate, false, 10, 10);
				parentFsm._PoolList.Add(_ShotsFiredPool);
				
				for (int i = 0; i < Bbh.CurrentGun.GetBulletsPerShot(); i++)
				{
					parentFsm._ShotsFired_List.Add(_ShotsFiredPool.UseElement());
				}
                
				// The swap is the last step, so the next state finds every widget and helper in
				// place.
				SwapState(new AnimatingInState());
			}
		}
		
		private class AnimatingInState : BaseState
		{
			public AnimatingInState() { }
			
			protected override void EnterState ()
			{
				// Hides the board transition, starts the fade-in and moves on at once without
				// waiting for the fade to finish.
				Bbh.BoardTransition.ShowBoardTransition(false, string.Empty);
				
				AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Fade_In, false, false);
				
				SwapState(new MinigameIntroState());
			}
			
		}
		
		private partial class MinigameIntroState : BaseState
		{
			public MinigameIntroState() { }
			
			private bool finishedIntroAnimation = false;
			private bool minigameReadyToStart = false;
			
			protected override void EnterState ()
			{
				// Waits one second before Show_Objective runs. Meanwhile the objective text is
				// filled only when the play counter checked for this minigame type is zero;
				// otherwise the objective panel is hidden.
				DelayFrameUpdate(1.0f);
				SetFrameUpdateHandler(Show_Objective);
				
				switch (Bbh.CurrentMinigame.MinigameType)
				{
					case ActivityType.Minigame_Pappys:
				    {
						if (Bbh.CurrentPlayer.Metrics.TotalPappyGamePlayed == 0)
						{
							parentFsm._MiniGameObjectiveLabel.text = Bbh.CurrentMiniGameSelected.MinigameObjective;
						}
						else
						{
							parentFsm._ObjectivePanel.SetActive(false);
						}
						
						break;
					}
					case ActivityType.Minigame_DuckHunt:
				    {
						if (Bbh.CurrentPlayer.Metrics.TotalDuckHuntGamePlayed == 0)
						{
							parentFsm._MiniGameObjectiveLabel.text = Bbh.CurrentMiniGameSelected.MinigameObjective;
						}
						else
						{
							parentFsm._ObjectivePanel.SetActive(false);
						}
						
						break;
					}
					case ActivityType.Minigame_TireFire:
				    {
						if (Bbh.CurrentPlayer.Metrics.TotalTireFireGamePlayed == 0)
						{
							parentFsm._MiniGameObjectiveLabel.text = Bbh.CurrentMiniGameSelected.MinigameObjective;
						}
						else
						{
							parentFsm._ObjectivePanel.SetActive(false);
						}
						
						break;
					}
					case ActivityType.Minigame_NightOfTheGnomes:
				    {
						if (Bbh.CurrentPlayer.Metrics.TotalTireFireGamePlayed == 0)
						{
							parentFsm._MiniGameObjectiveLabel.text = Bbh.CurrentMiniGameSelected.MinigameObjective;
						}
						else
						{
							parentFsm._ObjectivePanel.SetActive(false);
						}
						
						break;
					}
					case ActivityType.Minigame_SodaPult:
				    {
						if (Bbh.CurrentPlayer.Metrics.TotalSodaPultGamePlayed == 0)
						{
							parentFsm._MiniGameObjectiveLabel.text = Bbh.CurrentMiniGameSelected.MinigameObjective;
						}
						else
						{
							parentFsm._ObjectivePanel.SetActive(false);
						}
						
						break;
					}
					case ActivityType.Minigame_ShootingShack:
				    {
						if (Bbh.CurrentPlayer.Metrics.TotalShootingShackGamePlayed == 0)
						{
							parentFsm._MiniGameObjectiveLabel.text = Bbh.CurrentMiniGameSelected.MinigameObjective;
						}
						else
						{
							parentFsm._ObjectivePanel.SetActive(false);
						}
						
						break;
					}
					default:
						LgBaseClass.DebugAssert(false, "Add support for this minigame type: " + Bbh.CurrentMinigame.MinigameType.ToString());
					break;
				}
				
				// The start message can arrive at any point during the intro. It only sets a flag,
				// and the actual move to play waits for FrameUpdate.
				AddMessageHandler<BbhFsmMessages.Minigame.MiniGameStart>(MiniGameStart);
			}
			
			protected override void FrameUpdate ()
			{
				base.FrameUpdate();
				
				// Moves to PlayState only once both the intro sequence has finished and the start
				// message has arrived, whichever comes last.
				if (finishedIntroAnimation && minigameReadyToStart)
				{
					SwapState(new PlayState());
				}
			}
			
			private void MiniGameStart(BbhFsmMessages.Minigame.MiniGameStart m)
			{
				minigameReadyToStart = true;
			}
			
			private void Show_Objective()
			{
				// The placeholder title stays only for an unsupported type, which also raises a
				// debug assert. Every other type except NightOfTheGnomes is looked up through
				// Bbh.Strings.
				string _ScreenTitle = "Minigame Name";
				
				switch(Bbh.CurrentMinigame.MinigameType)
				{
					case ActivityType.Minigame_Pappys:
					{
						_ScreenTitle = Bbh.Strings.Lookup("MINIGAME_MOONSHINE");
						break;
					}
					case ActivityType.Minigame_DuckHunt:
					{
						_ScreenTitle = Bbh.Strings.Lookup("MINIGAME_DUCKHUNT");
						break;
					}
					case ActivityType.Minigame_TireFire:
					{
						_ScreenTitle = Bbh.Strings.Lookup("MINIGAME_TIREFIRE");
						break;
					}
					case ActivityType.Minigame_SodaPult:
					{
						_ScreenTitle = Bbh.Strings.Lookup("MINIGAME_SODAPULT");
						break;
					}
					case ActivityType.Minigame_ShootingShack:
					{
						_ScreenTitle = Bbh.Strings.Lookup("MINIGAME_SHOOTINGSHACK");
						break;
					}
					case ActivityType.Minigame_NightOfTheGnomes:
					{
						_ScreenTitle = "NIGHT OF THE GNOMES";
						break;
					}
					default:
						LgBaseClass.DebugAssert(false, "Add support for this minigame type: " + Bbh.CurrentMinigame.MinigameType.ToString());
					break;
				}
				
				
				parentFsm._MinigameCountDownLabel.fontSize = 100;
				parentFsm._MinigameCountDownLabel.text = _ScreenTitle;
				
				AnimationManager.PlayAnimation(parentFsm._MinigameCountDownLabel.gameObject, BbhGuiAnimBank.Animations.Fade_In, false, false);
				
				// Keeps the title on screen for three seconds, then hands the frame update to
				// Done.
				DelayFrameUpdate(3.0f);
				SetFrameUpdateHandler(Done);
			}
		}
		
		private class PlayState : BaseState
		{
			public PlayState() { }
			
			private float _TempSpawnTime = 0.0f;
			
			private bool bBlockInteraction = false;
			
			private Vector3 _ReticleBasePosition;
			private bool _bHoveringOverShootingCollider = true;
			
			protected override void EnterState()
			{
				// Starts the timer helper's countdown, then resolves the target and obstacle
				// layers that Shoot needs.
				parentFsm._TimerHelperFsm.bStartTimer = true;
				
				parentFsm._TargetLayer = LayerMask.NameToLayer("Minigame_Target");
				parentFsm._ObstacleObjectLayer = LayerMask.NameToLayer("Minigame_Obstacle");
				
				SetHoverHandler(parentFsm._ShootingCollider, HoverButton_FireWeapon);
				
				// Mobile builds hide both reticles until a tap places them. Desktop builds show
				// the inner reticle parked far below the view until hover or input moves it.
				if (LgBaseClass.IsIos() || LgBaseClass.IsAndroid())
				{
					parentFsm._Reticle_Outer.SetActive(false);
					parentFsm._Reticle_Inner.SetActive(false);
				}
				else
				{
					parentFsm._Reticle_Inner.transform.localPosition = new Vector3(0, -1000, 0);
					parentFsm._Reticle_Inner.SetActive(true);
				}
				
				SetClickHandler(parentFsm._ShootingCollider, ClickedButton_Shoot);
				
				SetClickHandler(parentFsm._ReloadButton, ClickedButton_ReloadAmmo);
			}
			
			/// <summary>
			/// Reloads only if the flag for the current gun type is set. The button and its child
			/// are hidden even when no reload happens.
			/// </summary>
			private void ClickedButton_ReloadAmmo(GameObject go)
			{
				if (parentFsm._bCanReload_Shotgun == true && Bbh.MiniGameAvatarFsm.GetCurrentGunType() == GunType.Shotgun)
				{
					parentFsm._AmmoHelperFsm.DoReload();
				}
				else if (parentFsm._bCanReload_Rifle == true && Bbh.MiniGameAvatarFsm.GetCurrentGunType() == GunType.Rifle)
				{
					parentFsm._AmmoHelperFsm.DoReload();
				}
				parentFsm._ReloadButtonToHide.SetActive(false);
				parentFsm._ReloadButton.SetActive(false);
			}
			
			private void ClickedButton_Shoot(GameObject go)
			{
				// Tap shooting applies only to mobile device builds outside the editor. Other
				// builds shoot through FireWeapon's key check.
				if (LgBaseClass.IsIos() || LgBaseClass.IsAndroid())
				{
					if(LgBaseClass.IsEditor() == false)
					{
						float centerX = parentFsm._ShootingCollider.GetComponent<UIWidget>().width / 2f;
						float centerY = parentFsm._ShootingCollider.GetComponent<UIWidget>().height / 2f;
						
						// Clamps the tap into the collider's centred space, so a tap past an edge
						// aims at that edge.
						float X = Mathf.Clamp(((centerX * 2) * (Input.mousePosition.x / Screen.width) - centerX), -centerX, centerX);
						float Y = Mathf.Clamp(((centerY * 2) * (Input.mousePosition.y / Screen.height) - centerY), -centerY, centerY);
						
						parentFsm._Reticle_Outer.transform.localPosition = new Vector3(X, Y, 0);
						parentFsm._Reticle_Inner.transform.localPosition = new Vector3(X, Y, 0);
						
						
						// Converts the clamped position back to 0–1 and then to screen pixels,
						// giving Shoot a screen point that stays inside the shootable area.
						float NormX = ( X + centerX ) / (centerX * 2);
						float NormY = ( Y + centerY ) / (centerY * 2);
						
						parentFsm._ReticleShootPos = new Vector3(Screen.width * NormX, Screen.height * NormY, 0);
						
						Shoot();	
					}
				}
			}
			
			/// <summary>
			/// The hover flag gates the key shot in FireWeapon. The system cursor is hidden while
			/// hovering, except in the editor. On web, WebGL and editor builds the reticles are
			/// shown only while hovering.
			/// </summary>
			private void HoverButton_FireWeapon(GameObject go, bool hover)
			{
				_bHoveringOverShootingCollider = hover;
				if(LgBaseClass.IsEditor() == false)
				{
					Cursor.visible = !hover;
				}
				if ((LgBaseClass.IsWeb() || LgBaseClass.IsWebGL() || LgBaseClass.IsEditor()))
				{
					parentFsm._Reticle_Inner.SetActive(hover);
					parentFsm._Reticle_Outer.SetActive(hover);
				}
			}
			
			protected override void FrameUpdate ()
			{
				// After the swap, FireWeapon and ReloadAmmo still run for the rest of this frame.
				if (parentFsm.bDoShowMinigameFinished == true)
				{
					bBlockInteraction = true;
					SwapState(new MinigameFinishedState());
				}
				
				FireWeapon();
				ReloadAmmo();
			}
			
			/// <summary>
			/// The same gun-type and flag checks as the reload button, using the player's reload
			/// key. Nothing happens while the avatar FSM is null.
			/// </summary>
			private void ReloadAmmo()
			{
				if (Bbh.MiniGameAvatarFsm != null)
				{
					if (parentFsm._bCanReload_Shotgun == true && Input.GetKeyDown(Bbh.CurrentPlayer.Keybind_Reload) && Bbh.MiniGameAvatarFsm.GetCurrentGunType() == GunType.Shotgun)
					{
						parentFsm._AmmoHelperFsm.DoReload();
					}
					else if (parentFsm._bCanReload_Rifle == true && Input.GetKeyDown(Bbh.CurrentPlayer.Keybind_Reload) && Bbh.MiniGameAvatarFsm.GetCurrentGunType() == GunType.Rifle)
					{
						parentFsm._AmmoHelperFsm.DoReload();
					}
				}
			}
			
			private float _FireDelay = 0.0f;
			private float _WeaponSwapDelay = 0.0f;
			
			
			
			private bool _bReticleBusy = false;
			
			
			private void FireWeapon()
			{
				
				// This state's own delay counts down and is clamped to the range 0 to 100 every
				// frame. It only sets the reticle colour, while Shoot checks the parent's delays.
				_FireDelay -= Time.deltaTime;
				_FireDelay = Mathf.Clamp (_FireDelay, 0, 100.0f);
				
				int kID = 0;
				float go = 0.0f;
				
				if (_FireDelay == 0.0f)
				{
					go = 1.0f;
				}
				
				// On desktop the inner reticle is shown at half-transparent black while it cannot
				// fire and red when it can. Fast play bases this on reloading instead of on the
				// delay.
				if (!LgBaseClass.IsIos() && !LgBaseClass.IsAndroid())
				{
					if (Bbh._bEnableFastPlay == true)
					{
						if (parentFsm.IsReloading())
						{
							parentFsm._Reticle_Inner.GetComponent<UISprite>().color = new Color(0, 0, 0, 0.5f);
						}
						else
						{
							parentFsm._Reticle_Inner.GetComponent<UISprite>().color = Color.red;
						}
					}
					else
					{
						if (go < 1.0f)
						{
							parentFsm._Reticle_Inner.GetComponent<UISprite>().color = new Color(0, 0, 0, 0.5f);
						}
						else
						{
							parentFsm._Reticle_Inner.GetComponent<UISprite>().color = Color.red;
						}
					}
				}
				
				bool bOkayToFire = false;
				if (((LgBaseClass.IsIos() || LgBaseClass.IsAndroid()) ? parentFsm._iOSFireDelay <= 0.0f : parentFsm._FireDelay <= 0.0f) || (Bbh._bEnableFastPlay == true))
				{
					bOkayToFire = true;
				}
				
				bool bTriggerShoot = false;
				
				// A key shot needs the pointer over the shooting collider and a web, WebGL or
				// editor build. Shoot then applies its own fire-delay and ammo checks.
				if (_bHoveringOverShootingCollider && Input.GetKeyDown(Bbh.CurrentPlayer.Keybind_Shoot))
				{
					if (LgBaseClass.IsWeb() || LgBaseClass.IsWebGL() || LgBaseClass.IsEditor())
					{
						bTriggerShoot = true;
					}
				}
				
				if (bTriggerShoot)
				{
					Shoot();
				}
			}
			
			/// <summary>
			/// Hides both reticles so they do not stay on screen during the finish sequence.
			/// </summary>
			protected override void ExitState()
			{
				parentFsm._Reticle_Inner.SetActive(false);
				parentFsm._Reticle_Outer.SetActive(false);
			}
		}
		
		private class MinigameFinishedState : BaseState
		{
			public MinigameFinishedState() { }
			
			/// <summary>
			/// Plays the result sound and fades out the gameplay widgets, then shows the finished
			/// banner after one second.
			/// </summary>
			protected override void EnterState()
			{
				Bbh.SoundPlayer.MiniGameResult_Start(true);
				AnimationManager.PlayAnimation(parentFsm._ToHideRoot, BbhGuiAnimBank.Animations.Fade_Out, false, false);
				DelayFrameUpdate(1.0f);
				SetFrameUpdateHandler(Show_Over);
			}
			
			private void Show_Over()
			{
				string _ScreenTitle = Bbh.Strings.Lookup("MINIGAME_FINISHED");
					
				// Shows the finished text at size 90, then calls Leave half a second later.
				parentFsm._MinigameCountDownLabel.fontSize = 90;
				parentFsm._MinigameCountDownLabel.text = _ScreenTitle;
				
				AnimationManager.PlayAnimation(parentFsm._MinigameCountDownLabel.gameObject, BbhGuiAnimBank.Animations.HuntHudModifyTimeLabel, false, false);
				
				DelayFrameUpdate(0.5f);
				SetFrameUpdateHandler(Leave);
			}
			
			private void Leave()
			{
				AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Fade_Out, true, false);
				
				// The helpers are destroyed here, and Destroy's WasDestroyed checks then skip them
				// during final teardown.
				parentFsm._AmmoHelperFsm.DestroySafe();
				parentFsm._GunHelperFsm.DestroySafe();
				parentFsm._TimerHelperFsm.DestroySafe();
				
				if (Bbh.MiniGameAvatarFsm != null)
				{
					Bbh.MiniGameAvatarFsm.CloseThisScreen();
				}
				
				// The fade-out is handed to AnimatingOutState with no extra delay.
				SwapState(new DelaySwapState(new AnimatingOutState(), 0.0f));
			}
		}
		
		private class AnimatingOutState : BaseState
		{
			public AnimatingOutState() { }
			
			protected override void EnterState ()
			{
				// Restarts the fade, waits one second, then polls every frame. _MainRoot must
				// carry an Animation component for the poll to work.
				AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Fade_Out, true, false);
				
				DelayFrameUpdate(1.0f);
				SetFrameUpdateHandler(WaitOnAnimation);
			}
			
			private void WaitOnAnimation()
			{
				// Once the animation stops, the handler is cleared before Destroy so that the poll
				// does not run again on a destroyed FSM.
				if (parentFsm._MainRoot.GetComponent<Animation>().isPlaying == false)
				{
					SetFrameUpdateHandler(null);
					parentFsm.Destroy();
				}
			}
		}
	}
}
