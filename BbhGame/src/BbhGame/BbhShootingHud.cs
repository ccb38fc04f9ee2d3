/*
 * Runs the in-hunt shooting HUD as a state machine whose states share data through fields on the
 * parent HUD object. InitState loads the HUD prefab, finds its widgets, builds ammo slots and
 * object pools for the player's guns, creates the ammo and reticle child machines, starts the hunt
 * instance and moves to ShootState. ShootState polls input each frame for firing, reloading and
 * weapon swapping, and handles the back and weapon buttons. BaseState.Shoot casts one ray per
 * bullet into the hunt camera, damages animals and updates hunt statistics and the headshot
 * streak. Destroy tears down the child machines and the prefab, then clears the Bbh.ShootingHudFsm
 * singleton.
 */
using UnityEngine;
using BelviMex;
using static BelviMex.LgFsmMessages;
using BelviMex.CoreClasses;
using System;
using System.Collections.Generic;

namespace BbhGame
{
	/// <summary>
	/// BbhShootingHud - The shooting GUI screen
	/// </summary>
	public class BbhShootingHud : LgFsm
	{
		/// <summary>
		/// Created by InitState with this HUD as its parent and destroyed in Destroy before the
		/// base teardown.
		/// </summary>
		private ReticleFsm _ReticleFsm = null;
		/// <summary>
		/// Holds the reload state: IsReloading and Shoot read its _bReloading flag, and Shoot calls
		/// UseAmmo on it. It is null until InitState runs.
		/// </summary>
		private AmmoFsm _AmmoFsm = null;

		private bool bDoShowHuntFinished = false;
		private bool bCanceled = false;
		/// <summary>
		/// Set by DoSwapWeapons and cleared by WeaponSwapInput once the swap delay elapses. While
		/// it is true, Shoot fires nothing.
		/// </summary>
		public bool _bIsWeaponSwapping = false;
		/// <summary>
		/// Set true at the start of every Shoot call, even when no bullet leaves the gun.
		/// DoSwapWeapons also sets it while a reload is running.
		/// </summary>
		public bool _bCancelReloading = false;


		/// <summary>
		/// Found by UID after the prefab is instantiated; Destroy removes this object.
		/// </summary>
		private GameObject _MainPrefab;
		/// <summary>
		/// Its alpha starts at 0, and AnimatingOutState fades it out before destroying the HUD.
		/// </summary>
		private GameObject _MainRoot;

		private GameObject _ToHideRoot;
		
		private GameObject _BackButton;
		private GameObject _RifleButton;
		private GameObject _ShotgunButton;
		
		private UILabel _HitLabel;
		private UILabel _HuntCountDownLabel;
		
		private GameObject _ShootingCollider;
		private GameObject _Reticle_Inner;
		private GameObject _Reticle_Outer;
		
		public GameObject _Shotgun_AmmoContainer;
		public GameObject _Shotgun_AmmoSlotTemplate;
		
		public GameObject _Rifle_AmmoContainer;
		public GameObject _Rifle_AmmoSlotTemplate;
		
		/// <summary>
		/// Filled by SetupForGun from right to left, so index 0 is the leftmost slot. For example,
		/// three rounds spaced 60 apart are added at x = -120, -60, 0.
		/// </summary>
		public List<GameObject> _Shotgun_AmmoSpot_List = new List<GameObject>();
		public List<GameObject> _Shotgun_UsedAmmoSpot_List = new List<GameObject>();
		
		public List<GameObject> _Rifle_AmmoSpot_List = new List<GameObject>();
		public List<GameObject> _Rifle_UsedAmmoSpot_List = new List<GameObject>();

		/// <summary>
		/// ReloadAmmo only starts a reload when the flag for the currently held gun type is true.
		/// </summary>
		public bool _bCanReload_Shotgun = false;
		public bool _bCanReload_Rifle = false;
		
		/// <summary>
		/// Grows by the gun's Current_Recoil for each shot that consumes ammo; nothing here reduces
		/// it.
		/// </summary>
		public float _CurrentRecoil = 0.0f;

		/// <summary>
		/// Consecutive-headshot streak: IncreaseHeadshot adds to it and ResetHeadShotCount zeroes
		/// it.
		/// </summary>
		public int _HeadShotCount = 0;
		
		private GameObject _HealthBarPanel;
		private GameObject _HealthBarTemplate;
		private LgGameObjectPool _HealthBarPool;

		private GameObject _ShotsFiredPanel;
		private GameObject _ShotsFiredTemplate;
		/// <summary>
		/// Hit markers, one per bullet index. Shoot writes entry z for each bullet, so the list
		/// needs at least as many entries as bullets per shot; InitState sizes it to twice that.
		/// </summary>
		private List<GameObject> _ShotsFired_List = new List<GameObject>();

		private GameObject _DamageNumbersTemplate;
		private LgGameObjectPool _DamageNumbersPool;

		/// <summary>
		/// Screen position in pixels. Shoot adds the pellet offset to it and passes the result to
		/// ScreenPointToRay.
		/// </summary>
		public Vector3 _ReticleShootPos;
		/// <summary>
		/// Layer index looked up from "Hunt_Animals". Raycast hits on any other layer count as a
		/// miss.
		/// </summary>
		private int _AnimalLayer;
		/// <summary>
		/// Seconds per shot, computed as 60 / fire rate. For example, a rate of 120 gives 0.5.
		/// </summary>
		public float _FireDelay = 0.0f;

		/// <summary>
		/// Incremented once per shot that uses ammo and passed to TakeDamage, so every pellet of
		/// one shot carries the same id.
		/// </summary>
		private int bulletIDNumber = 0;
		
		#region Construction
		
		/// <summary>
		/// Private constructor: the machine starts in InitState, and instances come only from
		/// Create.
		/// </summary>
		private BbhShootingHud()
		{
			SwapState(new InitState());
		}
		
		/// <summary>
		/// Returns the existing HUD if there is one. Destroy clears Bbh.ShootingHudFsm, so the next
		/// Create builds a fresh HUD.
		/// </summary>
		public static BbhShootingHud Create()
		{
			if (Bbh.ShootingHudFsm == null)
			{
				Bbh.ShootingHudFsm = new BbhShootingHud();
			}
			
			return Bbh.ShootingHudFsm;
		}
		#endregion
		
		#region Gun Input
		/// <summary>
		/// Returns false when the ammo machine has not been created yet or was already destroyed.
		/// </summary>
		public bool IsReloading()
		{
			bool bReloading = false;
			
			if (_AmmoFsm != null && _AmmoFsm.WasDestroyed() == false)
			{
				bReloading = _AmmoFsm._bReloading;
			}
			
			return bReloading;
		}

		/// <summary>
		/// Checks the global singleton rather than this instance before reading the flag.
		/// </summary>
		public bool IsWeaponSwapping()
		{
			bool bSwapping = false;
			
			if (Bbh.ShootingHudFsm != null)
			{
				bSwapping = _bIsWeaponSwapping;
			}
			
			return bSwapping;
		}

		#endregion


		#region Helper Methods
		public void SetHitLabel(string text)
		{
			// Does nothing until InitState has found the label.
			if(_HitLabel != null)
			{
				_HitLabel.text = text;
				AnimationManager.PlayAnimation(_HitLabel.gameObject, BbhGuiAnimBank.Animations.HuntHudModifyTimeLabel, false);
			}
		}
		#endregion
		
		/// <summary>
		/// Only records the request in a flag.
		/// </summary>
		public void ShowHuntFinished()
		{
			bDoShowHuntFinished = true;
		}

		#region Destruction
		/// <summary>
		/// Child machines are destroyed and their references nulled first, then the base machine,
		/// then the prefab object. The singleton is cleared before the ScreenClosed broadcast goes
		/// out.
		/// </summary>
		public override void Destroy()
		{
			if (_ReticleFsm != null && _ReticleFsm.WasDestroyed() == false)
			{
				_ReticleFsm.DestroySafe();
				_ReticleFsm = null;
			}

			if (_AmmoFsm != null && _AmmoFsm.WasDestroyed() == false)
			{
				_AmmoFsm.DestroySafe();
				_AmmoFsm = null;
			}

			base.Destroy();

			UnityEngine.Object.Destroy(_MainPrefab);
			AssetManager.NotifyAssetsDeleted();

			Bbh.ShootingHudFsm = null;
			BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(LgObject.GetDefaultName<BbhShootingHud>(), false), false);
		}
		#endregion
		
		#region States

		private class BaseState : LgNguiFsmState<BbhShootingHud>
		{
			public BaseState()
			{
			}
			
			/// <summary>
			/// The first shot of a hunt advances the hunt instance to its action phase, but only if
			/// the hunt has started; bHaveShot is set either way.
			/// </summary>
			protected void Shoot()
			{
				if(Bbh.CurrentHunt.bHaveShot == false)
				{
					if(Bbh.CurrentHunt.bHuntHasStarted)
					{
						Bbh.CurrentHunt.HuntInstanceFsm.AdvanceToAction();
					}

					Bbh.CurrentHunt.bHaveShot = true;
				}

				parentFsm._bCancelReloading = true;
				// A fire press during a reload or a weapon swap only requests a reload cancel and
				// fires nothing. When UseAmmo returns false, the shot is also skipped.
				if(parentFsm._AmmoFsm._bReloading == false && parentFsm._bIsWeaponSwapping == false)
				{
					if(parentFsm._AmmoFsm.UseAmmo())
					{
						parentFsm.bulletIDNumber ++;
						parentFsm._DamageNumbersPool.ReturnAll();

						// Instance ids of animals already struck by earlier pellets of this shot.
						// A head hit counts toward the streak only if that animal is not already
						// in the list, so one animal adds at most one headshot per shot.
						List <int> hitList = new List<int>();
	
						parentFsm._FireDelay = 60.0f/Bbh.CurrentGun.Current_FireRate;

						parentFsm._CurrentRecoil = parentFsm._CurrentRecoil + Bbh.CurrentGun.Current_Recoil;
	
						Bbh.HuntAvatarFsm.FireWeapon();
	
						GunData.GunInfo gunInfo = GunData.GetGunById(Bbh.CurrentGun.UniqueId);

						// Previous markers are hidden and the panel fades, so only this shot's
						// markers show.
						for(int x = 0; x < parentFsm._ShotsFired_List.Count; x++)
						{
							parentFsm._ShotsFired_List[x].SetActive(false);
						}
						AnimationManager.PlayAnimation(parentFsm._ShotsFiredPanel, BbhGuiAnimBank.Animations.Fade_Out_Slow, false);
						Bbh.CurrentHunt.ShotsFired++;

						bool bHitSomething = false;
						int iNumTargetsHit = 0;
						int iNumHeadShots = 0;
						bool bHitCritter = false;
						// Pellet 0 goes exactly through the reticle. The others are offset by up
						// to range pixels, which is 20 or, with the Birdshot powerup, 20 times the
						// tunable (default 2), floored to 40.
						for(int z = 0; z < Bbh.CurrentGun.GetBulletsPerShot(); z ++)
						{
							Vector3 posOffset = new Vector3(0,0,0);

							if(z > 0)
							{
								float range = 20.0f;

								if(Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.Birdshot).UniqueId))
								{
									range = Mathf.FloorToInt(range*Bbh.GameTunables.GetValue<float>("PowerupValue_BirdshotSize", 2.0f));
								}

								// This random square offset applies only to pellets from index 5
								// on. Pellets 1 and 2 take mirrored diagonal offsets built from
								// range and range/2, and pellets 3 and 4 are offset on x only.
								posOffset = new Vector3(UnityEngine.Random.Range(-range, range), UnityEngine.Random.Range(-range, range), 0);

								if(z ==1)
								{
									posOffset = new Vector3(LgRandom.RandomFloat(range/1.0f, range/2.0f), LgRandom.RandomFloat(range/1.0f, range/2.0f), 0);
								}
								else if(z==2)
								{
									posOffset = new Vector3(-LgRandom.RandomFloat(range/1.0f, range/2.0f), -LgRandom.RandomFloat(range/1.0f, range/2.0f), 0);
								}
								else if(z==3)
								{
									posOffset = new Vector3(-LgRandom.RandomFloat(-range/1.25f, -range/3.0f), 0, 0);
								}
								else if(z==4)
								{
									posOffset = new Vector3(-LgRandom.RandomFloat(range/1.25f, range/3.0f), 0, 0);
								}
							}

							RaycastHit hitInfo = new RaycastHit();
							Ray myRay = new Ray();

							Vector3 fullShootPos = parentFsm._ReticleShootPos + posOffset;

						
							// Converts screen pixels into the collider widget's centred local
							// space and clamps to its edges. For example, with a screen width of
							// 1920, a collider width of 1000 and x = 1440: 500*2*0.75 - 500 = 250.
							float halfWidth = parentFsm._ShootingCollider.GetComponent<UIWidget>().width/2f;
							float halfHeight = parentFsm._ShootingCollider.GetComponent<UIWidget>().height/2f;
						
							float x = Mathf.Clamp(halfWidth*2*(fullShootPos.x/Screen.width)-halfWidth, -halfWidth, halfWidth);
							float y = Mathf.Clamp(halfHeight*2*(fullShootPos.y/Screen.height)-halfHeight, -halfHeight, halfHeight);
							

							parentFsm._ShotsFired_List[z].transform.localPosition = new Vector3(x, y, 0);
							parentFsm._ShotsFired_List[z].GetComponent<UISprite>().color = new Color(0.8f, 0.8f, 0.8f);
							parentFsm._ShotsFired_List[z].SetActive(true);

							// Only the nearest collider along the ray is tested, so a non-animal
							// object in front blocks the pellet.
							myRay = Bbh.HuntModeFsm.GetHuntCamera().ScreenPointToRay(fullShootPos);

							if (Physics.Raycast(myRay, out hitInfo))
							{
								if(hitInfo.transform.gameObject.layer == parentFsm._AnimalLayer)
								{
									// Set as soon as the animal layer is hit, even if the object
									// has no HitColliderHelper.
									bHitSomething = true;

									GameObject hitbox = hitInfo.transform.gameObject;
									if(hitInfo.transform.gameObject.GetComponent<HitColliderHelper>() != null)
									{
										AnimalData.AnimalInfo info = hitInfo.transform.gameObject.GetComponent<HitColliderHelper>().Fsm.GetAnimalInfo();
										hitbox = hitInfo.transform.gameObject.GetComponent<HitColliderHelper>().AnimalRoot;

										// Critters always take Body damage and set bHitCritter for
										// the rest of the shot. Other animals use the helper's
										// collider type unless it is None.
										HitColliderType colliderType = HitColliderType.Body;
										if(!info.IsCritterAnimal)
										{
											if(hitInfo.transform.gameObject.GetComponent<HitColliderHelper>().ColliderType != HitColliderType.None)
											{
												colliderType = hitInfo.transform.gameObject.GetComponent<HitColliderHelper>().ColliderType;
											}
										}
										else
										{
											bHitCritter = true;
										}
										
										// A head hit shows no label here; critter hits and other
										// collider types write the hit label.
										if(colliderType==HitColliderType.Head)
										{
											if(!hitList.Contains(hitInfo.transform.gameObject.GetComponent<HitColliderHelper>().Fsm.InstanceId))
											{
												iNumHeadShots++;
											}
										}
										else if(bHitCritter)
										{
											Bbh.ShootingHudFsm.SetHitLabel("Hit Critter");
										}
										else
										{
											Bbh.ShootingHudFsm.SetHitLabel(colliderType.ToString());
										}
										
										// Find out how much damage inflicted
										int damage = Bbh.CurrentGun.CalcDamage(info.Type, colliderType);
										
										// If target dies
										bool bTargetDied = hitInfo.transform.gameObject.GetComponent<HitColliderHelper>().Fsm.TakeDamage(damage, colliderType, parentFsm.bulletIDNumber);
										if(bTargetDied)
										{
											iNumTargetsHit ++;
										}

										// Hitting a female trophy breaks the headshot streak and
										// shows a warning on the countdown label at font size 80.
										if(AnimalData.IsFemaleTrophy(info.Type))
										{
											ResetHeadShotCount();

											string text = "[FF2222]Don't shoot the females!";
											parentFsm._HuntCountDownLabel.fontSize = 80;
											parentFsm._HuntCountDownLabel.text = text;
											AnimationManager.PlayAnimation(parentFsm._HuntCountDownLabel.gameObject, BbhGuiAnimBank.Animations.HuntHudModifyTimeLabel, false);
										}

										// Orange marks a pellet that reached an animal with a
										// HitColliderHelper; the marker keeps its grey otherwise.
										parentFsm._ShotsFired_List[z].GetComponent<UISprite>().color = new Color(1f, 0.39215687f, 0f);
										hitList.Add(hitInfo.transform.gameObject.GetComponent<HitColliderHelper>().Fsm.InstanceId);
									}
								}
							} 
						}

						// sound
						Bbh.SoundPlayer.FireWeapon(bHitSomething);
						if(bHitSomething)
						{
							// Counted at most once per shot, however many pellets hit.
							Bbh.CurrentHunt.ShotsHit++;
						}

						// ShotsFired was incremented earlier in this call, so the divisor is at
						// least 1. For example, 3 hits over 4 shots gives 0.75.
						Bbh.CurrentHunt.AccuracyPercentage = (float)Bbh.CurrentHunt.ShotsHit/(float)Bbh.CurrentHunt.ShotsFired;
						
						// Any headshot extends the streak. A shot that hit a critter and no heads
						// leaves the streak unchanged, and any other shot resets it.
						if(iNumHeadShots > 0)
						{
							IncreaseHeadshot(iNumHeadShots);
						}
						else if(bHitCritter == false)
						{
							ResetHeadShotCount();
						}
					}

				}
			}


			/// <summary>
			/// The label depends on the new total: 1 leaves it empty, 2 through 7 and above 8 give
			/// "x" plus the count, such as "x3", and exactly 8 gives "Rampage!".
			/// </summary>
			private void IncreaseHeadshot(int hits)
			{
				parentFsm._HeadShotCount+=hits;
				
				string messageLabel = string.Empty;
				
				if(parentFsm._HeadShotCount == 2)
				{
					messageLabel = "x" + parentFsm._HeadShotCount;
				}
				else if(parentFsm._HeadShotCount > 2 && parentFsm._HeadShotCount != 8)
				{
					messageLabel = "x" + parentFsm._HeadShotCount;
				}
				else if(parentFsm._HeadShotCount == 8)
				{
					messageLabel = "Rampage!";
				}
			}
			
			private void ResetHeadShotCount()
			{
				if(parentFsm._HeadShotCount > 1)
				{

				}
				parentFsm._HeadShotCount = 0;
			}
		}
		
		private class InitState : BaseState
		{
			public InitState()
			{
			}
			
			/// <summary>
			/// Loads and instantiates the HUD prefab under the UI root and resets its local
			/// transform so it sits at the root's origin. Widgets are then located by UID.
			/// </summary>
			protected override void EnterState()
			{
				base.EnterState();

				UnityEngine.Object hudPrefab = AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "HuntHud", typeof(GameObject));
				GameObject instance = AssetManager.InstantiatePrefab(hudPrefab);
				instance.transform.parent = BbhMainFsm._UiScreenRoot.transform;
				instance.transform.localPosition = Vector3.zero;
				instance.transform.localRotation = Quaternion.identity;
				instance.transform.localScale = Vector3.one;
				
				parentFsm._MainPrefab = AssetManager.FindGameObjectByUID(1426103087);
				parentFsm._MainRoot = AssetManager.FindGameObjectByUID(1426103088);
				parentFsm._MainRoot.GetComponent<AnimatedAlpha>().alpha = 0f;
				
				parentFsm._ToHideRoot = AssetManager.FindGameObjectByUID(1427382585);
				parentFsm._ToHideRoot.GetComponent<AnimatedAlpha>().alpha = 1;
				
				parentFsm._BackButton = AssetManager.FindGameObjectByUID(1426103089);
						
				parentFsm._RifleButton = AssetManager.FindGameObjectByUID(1426743317);
				parentFsm._ShotgunButton = AssetManager.FindGameObjectByUID(1430765577);
				
				parentFsm._ShotgunButton.SetActive(false);
				
				parentFsm._HitLabel = AssetManager.FindGameObjectByUID(1426805031).GetComponent<UILabel>();
				parentFsm._HuntCountDownLabel = AssetManager.FindGameObjectByUID(1427238758).GetComponent<UILabel>();
				
				parentFsm._ShootingCollider = AssetManager.FindGameObjectByUID(1426360177);
				parentFsm._Reticle_Inner = AssetManager.FindGameObjectByUID(1426360176);
				parentFsm._Reticle_Outer = AssetManager.FindGameObjectByUID(1426360175);
				
				// The reticles stay hidden until the pointer hovers over the shooting collider.
				parentFsm._Reticle_Inner.SetActive(false);
				parentFsm._Reticle_Outer.SetActive(false);
				
				parentFsm._Shotgun_AmmoContainer = AssetManager.FindGameObjectByUID(1427059466);
				parentFsm._Shotgun_AmmoSlotTemplate = AssetManager.FindGameObjectByUID(1426447801);
				
				parentFsm._Rifle_AmmoContainer = AssetManager.FindGameObjectByUID(1427059467);
				parentFsm._Rifle_AmmoSlotTemplate = AssetManager.FindGameObjectByUID(1427059465);
				
				// The rented-gun powerups change the ammo template sprites before SetupForGun
				// builds the ammo pools from these templates.
				if(Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.RentedShotgun).UniqueId))
				{
					LgBaseClass.GameObjectFindChild(parentFsm._Shotgun_AmmoSlotTemplate, "ReloadSprite").GetComponent<UISprite>().spriteName = "SpecialAmmo_Fire_01";
					LgBaseClass.GameObjectFindChild(parentFsm._Shotgun_AmmoSlotTemplate, "FireSprite").GetComponent<UISprite>().spriteName = "SpecialAmmo_Fire_01";
				}
				if(Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.RentedRifle).UniqueId))
				{
					LgBaseClass.GameObjectFindChild(parentFsm._Rifle_AmmoSlotTemplate, "ReloadSprite").GetComponent<UISprite>().spriteName = "SpecialRifle_Fire_01";
					LgBaseClass.GameObjectFindChild(parentFsm._Rifle_AmmoSlotTemplate, "FireSprite").GetComponent<UISprite>().spriteName = "SpecialRifle_Fire_01";
				}

				// Each configured weapon gets its ammo slots. A shotgun in either slot also
				// reveals the shotgun button.
				if(string.IsNullOrEmpty(Bbh.CurrentPlayer.PrimaryWeaponId) == false)
				{
					SetupForGun(Bbh.CurrentPlayer.PrimaryWeaponId);
				}

				if(string.IsNullOrEmpty(Bbh.CurrentPlayer.SecondaryWeaponId) == false)
				{
					SetupForGun(Bbh.CurrentPlayer.SecondaryWeaponId);
				}

				parentFsm._AnimalLayer = LayerMask.NameToLayer("Hunt_Animals");

				// The avatar equips the primary weapon, and the HUD starts in the rifle layout,
				// with the rifle button selected and unclickable and the rifle ammo shown.
				Bbh.HuntAvatarFsm.WeaponSwap(Bbh.CurrentPlayer.PrimaryWeaponId);

				parentFsm._RifleButton.GetComponent<BoxCollider>().enabled = false;
				LgBaseClass.GameObjectFindChild(parentFsm._RifleButton, "Selected").SetActive(true);

				parentFsm._Rifle_AmmoContainer.SetActive(true);
				parentFsm._Shotgun_AmmoContainer.SetActive(false);

				// The child machines are created only after the ammo slot lists are filled.
				parentFsm._AmmoFsm = new AmmoFsm(parentFsm);
				parentFsm._ReticleFsm = new ReticleFsm(parentFsm);

				parentFsm._HealthBarPanel = AssetManager.FindGameObjectByUID(1427126137);
				parentFsm._HealthBarTemplate = AssetManager.FindGameObjectByUID(1427126138);
				parentFsm._HealthBarTemplate.GetComponent<AnimatedAlpha>().alpha = 0f;

				NGUITools.SetLayer(parentFsm._HealthBarPanel, LayerMask.NameToLayer("GUI"));
				int preloadCount = 50;
				parentFsm._HealthBarPool = new LgGameObjectPool("HealthBarPool", parentFsm._HealthBarTemplate, false, preloadCount, 100);

			
				parentFsm._ShotsFiredPanel = AssetManager.FindGameObjectByUID(1427745826);
				parentFsm._ShotsFiredPanel.GetComponent<AnimatedAlpha>().alpha = 0f;
				
				parentFsm._ShotsFiredTemplate = AssetManager.FindGameObjectByUID(1427745827);
				LgGameObjectPool shotFiredPool = new LgGameObjectPool("_ShotsFiredPool", parentFsm._ShotsFiredTemplate, false, 10, 100);

				// The marker count uses the secondary gun when one is set, otherwise the primary.
				// For example, 5 bullets per shot yields 10 markers.
				GunData.GunInfo gunInfo = null;
				
				if(string.IsNullOrEmpty(Bbh.CurrentPlayer.SecondaryWeaponId) == false)
				{
					gunInfo = GunData.GetGunById(Bbh.CurrentPlayer.SecondaryWeaponId);
				}
				else
				{
					gunInfo = GunData.GetGunById(Bbh.CurrentPlayer.PrimaryWeaponId);
				}
		
				for(int x = 0; x < gunInfo.BulletsPerShot*2; x++)
				{
					parentFsm._ShotsFired_List.Add(shotFiredPool.UseElement());
				}

				parentFsm._DamageNumbersTemplate = AssetManager.FindGameObjectByUID(1427751725);
				parentFsm._DamageNumbersPool = new LgGameObjectPool("_DamageNumbersPool", parentFsm._DamageNumbersTemplate, false, 20, 20);

				// With a single gun the rifle button is hidden, which also disables the swap key,
				// since WeaponSwapInput requires that button to be active.
				if(Bbh.CurrentPlayer.Guns.Count == 1)
				{
					parentFsm._RifleButton.SetActive(false);
				}

				// Special animal setup
				LgJsonArray<BbhAreaUpdaterFsm.SpecialAnimalSpawnData> statuses = Bbh.AreaFsm.GetSpecialAnimalStatus(Bbh.CurrentHunt.HuntInfo.GetAreaInfo().UniqueId);
				string objectiveText = string.Empty;
				
				// Monster buck status
				BbhAreaUpdaterFsm.MonsterBuckSpawnData monsterBuckStatus = Bbh.AreaFsm.GetAreaMonsterBuckStatus(Bbh.CurrentHunt.HuntInfo.GetAreaInfo().UniqueId);
				// A monster buck spawned at this hunt takes precedence. Otherwise each active
				// special spawn at this hunt sets the text, and a later match overwrites an
				// earlier one.
				if(monsterBuckStatus != null && monsterBuckStatus.IsActive && monsterBuckStatus.SpawnLocation == Bbh.CurrentHunt.HuntInfo.UniqueId)
				{
					objectiveText = "\nSpecial Objective:";
					objectiveText += "\n[FF6622]" + Bbh.Strings.Lookup("PREVIEW_OBJECTIVE_SPECIAL_DESCRIPTION") + " " + AnimalData.GetAnimalByType(monsterBuckStatus.MonsterType).DisplayName + ".[-]";
				}
				else
				{
					for(int x = 0; x < statuses.Count; x++)
					{
						LgBaseClass.LogError("status: " + statuses[x].SpawnLocation + ", " + statuses[x].IsActive);
						if(statuses[x].IsActive == true)
						{
							HuntData.HuntInfo pemberInfo = HuntData.GetHuntById(statuses[x].SpawnLocation);
							if(pemberInfo.UniqueId == Bbh.CurrentHunt.HuntInfo.UniqueId)
							{
								objectiveText = "\nSpecial Objective:";
								objectiveText += "\n[FF6622]" + statuses[x].ObjectiveText + "[-]";
							}
						}
					}
				}
				
				// The hunt instance starts only after the HUD is fully built, then input handling
				// begins in ShootState.
				Bbh.CurrentHunt.HuntInstanceFsm.Start();

				SwapState(new ShootState());
			}

			/// <summary>
			/// Creates one slot per round in the player's current magazine, spaced 40 units for
			/// rifles and 60 for shotguns. Any other gun type only raises a debug assert.
			/// </summary>
			private void SetupForGun(string id)
			{
				GunData.GunInfo gun = GunData.GetGunById(id);
				LgBaseClass.DebugAssert(gun != null, "Could not find gun info for UniqueId: " + id);

				BbhGun.Gun playerGun = Bbh.CurrentPlayer.GetOurGunById(id);
				LgBaseClass.DebugAssert(playerGun != null, "Could not find player's gun for UniqueId: " + id);

				switch(gun.GunType)
				{
				case GunType.Rifle:
					int ct = playerGun.Current_Magazine;

					LgGameObjectPool riflePool = new LgGameObjectPool("_RiflePool", parentFsm._Rifle_AmmoSlotTemplate, false, ct, ct);
					for(int x = ct-1; x > -1; x--)
					{
						GameObject shell = riflePool.UseElement();
						
						parentFsm._Rifle_AmmoSpot_List.Add(shell);
						shell.transform.localPosition = new Vector3(x*-40, 0, 0);
					}
					break;
				case GunType.Shotgun:
					parentFsm._ShotgunButton.SetActive(true);

					int theCt = playerGun.Current_Magazine;

					LgGameObjectPool shotgunPool = new LgGameObjectPool("_ShotgunPool", parentFsm._Shotgun_AmmoSlotTemplate, false, theCt, theCt);
					for(int x = theCt-1; x > -1; x--)
					{
						GameObject shell = shotgunPool.UseElement();
						
						parentFsm._Shotgun_AmmoSpot_List.Add(shell);
						shell.transform.localPosition = new Vector3(x*-60, 0, 0);
					}
					break;
				default:
					LgBaseClass.DebugAssert(false, "Add support for this gun type: " + gun.GunType.ToString());
					break;
				}
			}
		}
		
		private class ShootState : BaseState
		{
			/// <summary>
			/// bHoveringOverShootingCollider starts true, so firing works before the first hover
			/// event.
			/// </summary>
			private float _TempSpawnTime = 0f;
			private bool bHoveringOverShootingCollider = true;
			
			private bool bBlockInteraction = false;
			
			private BbhAnimalFsm _AnimalFsm;
			
			private Vector3 _ReticleBasePosition;
			private float _WeaponSwapDelay;
			private bool _bReticleBusy = false;
			
			/// <summary>
			/// Tracks the time scale set by the developer slow-motion toggle.
			/// </summary>
			private float _CurrentTimeScale = 0;
			
			public ShootState()
			{
			}
			
			/// <summary>
			/// Wires the button and hover handlers; both weapon buttons share one swap handler.
			/// </summary>
			protected override void EnterState()
			{
				_CurrentTimeScale = Time.timeScale;
				
				SetClickHandler(parentFsm._RifleButton, ClickedButton_WeaponSwap);
				SetClickHandler(parentFsm._ShotgunButton, ClickedButton_WeaponSwap);
				SetClickHandler(parentFsm._BackButton, ClickedButton_Back);
				
				SetHoverHandler(parentFsm._ShootingCollider, HoverButton_FireWeapon);
			}
			
			/// <summary>
			/// Outside the editor, the system cursor is hidden while the reticle shows over the
			/// shooting area. FireWeapon fires only while this flag is true.
			/// </summary>
			private void HoverButton_FireWeapon(GameObject go, bool hover)
			{
				bHoveringOverShootingCollider = hover;
				if(!LgBaseClass.IsEditor())
				{
					Cursor.visible = !hover;
				}
				
				parentFsm._Reticle_Inner.SetActive(hover);
				parentFsm._Reticle_Outer.SetActive(hover);
			}
			
			/// <summary>
			/// bBlockInteraction makes the back action run once and also ignores later
			/// weapon-button clicks. The hunt stops spawning and HuntEnd is broadcast.
			/// </summary>
			private void ClickedButton_Back(GameObject go)
			{
				if(!bBlockInteraction)
				{
					Bbh.SoundPlayer.ButtonClick();
					bBlockInteraction = true;

					Bbh.CurrentHunt.bDidLeaveHuntEarly = true;
					Bbh.CurrentHunt.HuntInstanceFsm.StopSpawning();

					AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out, false);
					BroadcastMessage(BbhFsmMessages.HuntHud.HuntEnd.Create(), false);
				}
			}
			
			private void ClickedButton_WeaponSwap(GameObject go)
			{
				if(!bBlockInteraction)
				{
					Bbh.SoundPlayer.ButtonClick();
					AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out, false);
					
					DoSwapWeapons();
				}
			} 
			
			/// <summary>
			/// Input is handled in this order each frame: fire, then reload, then weapon swap.
			/// </summary>
			protected override void FrameUpdate()
			{
				FireWeapon();
				ReloadAmmo();
				WeaponSwapInput();

				// Developer-only key that toggles between a time scale of 0.25 and 1.
				if(Input.GetKeyDown(KeyCode.T) && Bbh.bIsDevUser)
				{
					if(_CurrentTimeScale > 0.25f)
					{
						Time.timeScale = 0.25f;
					}
					else
					{
						Time.timeScale = 1f;
					}

					_CurrentTimeScale = Time.timeScale;
				}
			}
			
			/// <summary>
			/// During a reload this only requests a cancel; the swap itself starts on a later call,
			/// once IsReloading returns false.
			/// </summary>
			private void DoSwapWeapons()
			{
				if(parentFsm.IsReloading())
				{
					parentFsm._bCancelReloading = true;
				}
				
				if(!parentFsm.IsReloading() && !parentFsm._bIsWeaponSwapping)
				{
					parentFsm._bIsWeaponSwapping = true;
				}
			}
			
			private void WeaponSwapInput()
			{
				if(Input.GetKeyDown(Bbh.CurrentPlayer.Keybind_WeaponSwap) && parentFsm._RifleButton.activeSelf)
				{
					DoSwapWeapons();
				}
				
				// The swap completes after 0.1 s of accumulated deltaTime, so slow motion
				// lengthens it. The reticle sprites switch to the other gun type; with Birdshot
				// the shotgun outer reticle becomes 100 times the tunable, 200 by default.
				if(parentFsm._bIsWeaponSwapping)
				{
					_WeaponSwapDelay += Time.deltaTime;

					if(_WeaponSwapDelay >= 0.1f)
					{
						GunType swapTo = GunType.None;

						bool bShotgun = false;
						bool bRifle = false;

						switch(Bbh.HuntAvatarFsm.GetCurrentGunType())
						{
						case GunType.Shotgun:
							bRifle = true;
							swapTo = GunType.Rifle;
							parentFsm._Reticle_Inner.GetComponent<UISprite>().spriteName = "ui_ch_inner";
							parentFsm._Reticle_Inner.GetComponent<UISprite>().width = 72;

							parentFsm._Reticle_Outer.GetComponent<UISprite>().spriteName = "ui_ch_outer";
							parentFsm._Reticle_Outer.GetComponent<UISprite>().width = 72;
							break;
						case GunType.Rifle:
							bShotgun = true;
							swapTo = GunType.Shotgun;
							parentFsm._Reticle_Inner.GetComponent<UISprite>().spriteName = "ShotgunInner";
							parentFsm._Reticle_Inner.GetComponent<UISprite>().width = 100;

							parentFsm._Reticle_Outer.GetComponent<UISprite>().spriteName = "ShotgunOutter";
							int size = 100;

							if(Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.Birdshot).UniqueId))
							{
								size = Mathf.FloorToInt(size*Bbh.GameTunables.GetValue<float>("PowerupValue_BirdshotSize", 2.0f));
							}

							parentFsm._Reticle_Outer.GetComponent<UISprite>().width = size ;
							break;
						default:
							LgBaseClass.DebugAssert(false, "Add support for this type: " + Bbh.HuntAvatarFsm.GetCurrentGunType().ToString());
							break;
						}

						GunData.GunInfo gun = null;
						string weaponId = string.Empty;
						
						// Uses the primary weapon if its type matches the target type, otherwise
						// the secondary.
						gun = GunData.GetGunById(Bbh.CurrentPlayer.PrimaryWeaponId);
						if(gun.GunType == swapTo)
						{
							weaponId = Bbh.CurrentPlayer.PrimaryWeaponId;
						}
						else
						{
							weaponId = Bbh.CurrentPlayer.SecondaryWeaponId;
						}

						// The selected gun's button loses its collider and shows its Selected
						// child, and only that gun's ammo row stays visible.
						parentFsm._ShotgunButton.GetComponent<BoxCollider>().enabled = !bShotgun;
						LgBaseClass.GameObjectFindChild(parentFsm._ShotgunButton, "Selected").SetActive(bShotgun);

						parentFsm._RifleButton.GetComponent<BoxCollider>().enabled = !bRifle;
						LgBaseClass.GameObjectFindChild(parentFsm._RifleButton, "Selected").SetActive(bRifle);

						parentFsm._Shotgun_AmmoContainer.SetActive(bShotgun);
						parentFsm._Rifle_AmmoContainer.SetActive(bRifle);

						Bbh.HuntAvatarFsm.WeaponSwap(weaponId);
						parentFsm._bIsWeaponSwapping = false;
						_WeaponSwapDelay = 0;
					}
				}
			}
			
			private void ReloadAmmo()
			{
				// Reload starts only on the reload key and only when the reload flag for the held
				// gun type is set.
				if(parentFsm._bCanReload_Shotgun && Input.GetKeyDown(Bbh.CurrentPlayer.Keybind_Reload) && Bbh.HuntAvatarFsm.GetCurrentGunType() == GunType.Shotgun)
				{
					parentFsm._AmmoFsm.DoReload();
				}
				else if(parentFsm._bCanReload_Rifle && Input.GetKeyDown(Bbh.CurrentPlayer.Keybind_Reload) && Bbh.HuntAvatarFsm.GetCurrentGunType() == GunType.Rifle)
				{
					parentFsm._AmmoFsm.DoReload();
				}
			}
			
			private void FireWeapon()
			{
				if(bHoveringOverShootingCollider && Input.GetKeyDown(Bbh.CurrentPlayer.Keybind_Shoot))
				{
					Shoot();
				}
			}
			
			/// <summary>
			/// Restores normal time scale and hides the reticle when leaving the state.
			/// </summary>
			protected override void ExitState()
			{
				Time.timeScale = 1f;
				parentFsm._Reticle_Inner.SetActive(false);
				parentFsm._Reticle_Outer.SetActive(false);
			}
		}
		
		private class AnimatingOutState : BaseState
		{
			public AnimatingOutState()
			{
				
			}
			
			/// <summary>
			/// Fades the main root, then polls the animation each frame until it stops playing.
			/// </summary>
			protected override void EnterState()
			{
				AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Fade_Out, true);
				
				DelayFrameUpdate(1.0f);
				SetFrameUpdateHandler(WaitOnAnimation);
			}
			
			private void WaitOnAnimation()
			{
				if(!parentFsm._MainRoot.GetComponent<Animation>().isPlaying)
				{
					// The handler is cleared before Destroy so this check does not run again on a
					// destroyed HUD.
					SetFrameUpdateHandler(null);
					parentFsm.Destroy();
				}
			}
		}
		#endregion
	}
}
