using UnityEngine;
using BelviMex;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmHelperStates;
using System.Collections.Generic;

namespace BbhGame
{
	/// <summary>
	/// BbhHuntHudFsm - The hunt's shooting GUI screen. Only one instance lives at a time, held in
	/// Bbh.HuntHudFsm. It loads the HuntHud prefab, sets up the ammo slots for the player's guns,
	/// starts the hunt instance, then waits behind the board transition until its start button is
	/// clicked. While the hunt runs it turns input into shots, reloads and weapon swaps; the timer,
	/// ammo, reticle and score helpers do the rest. ShowHuntFinished ends the hunt and the screen
	/// closes itself with a ScreenClosed message.
	/// </summary>
	public class BbhHuntHudFsm : LgFsm
	{
		private TimerHelperFsm _TimerHelperFsm;
		private GunHelperFsm _GunHelperFsm;
		private AmmoHelperFsm _AmmoHelperFsm;
		private ScoreHelperFsm _ScoreHelperFsm;

		private bool bDoShowHuntFinished = false;
		private bool bCanceled = false;
		public bool _bIsWeaponSwapping = false;
		public bool _bCancelReloading = false;

		private GameObject _MainPrefab;
		private GameObject _MainRoot;

		private GameObject _ToHideRoot;

		private GameObject _BackButton;
		private GameObject _RifleButton;
		private GameObject _ShotgunButton;

		private GameObject _ReloadButton;
		public GameObject _ReloadButtonToHide;

		private UILabel _HitLabel;
		private UILabel _HuntCountDownLabel;

		private GameObject _ShootingCollider;
		private GameObject _Reticle_Inner;
		private GameObject _Reticle_Outer;

		private GameObject _Shotgun_AmmoContainer;
		private GameObject _Shotgun_AmmoSlotTemplate;

		private GameObject _Rifle_AmmoContainer;
		private GameObject _Rifle_AmmoSlotTemplate;

		public List<GameObject> _Shotgun_AmmoSpot_List = new List<GameObject>();
		public List<GameObject> _Shotgun_UsedAmmoSpot_List = new List<GameObject>();

		public List<GameObject> _Rifle_AmmoSpot_List = new List<GameObject>();
		public List<GameObject> _Rifle_UsedAmmoSpot_List = new List<GameObject>();

		public bool _bCanReload_Shotgun = false;
		public bool _bCanReload_Rifle = false;

		public float _CurrentRecoil = 0.0f;
		public float _FireDelay = 0.0f;
		public float _iOSFireDelay = 0.0f;

		public Vector3 _ReticleShootPos;

		/// <summary>
		/// Every pool the HUD or its helpers build is listed here, so Destroy can free them all.
		/// The score helper adds its damage number pool itself.
		/// </summary>
		public List<LgGameObjectPool> _PoolList = new List<LgGameObjectPool>();

		private GameObject _HealthBarPanel;
		private GameObject _HealthBarTemplate;
		private LgGameObjectPool _HealthBarPool;

		private GameObject _ShotsFiredPanel;
		private GameObject _ShotsFiredTemplate;
		private List<GameObject> _ShotsFired_List = new List<GameObject>();

		private int _AnimalLayer;
		private int bulletIDNumber = 0;

		private int _KillTracker_TrophiesKilled;
		private int _KillTracker_TrophiesInHunt;

		#region Construction

		private BbhHuntHudFsm()
		{
			// The machine starts in InitState, which builds the HUD on the next update.
			SwapState(new InitState());
		}

		/// <summary>
		/// Returns the single HUD stored in Bbh.HuntHudFsm and creates it only when that slot is
		/// null. Destroy clears the slot, so the next Create after a Destroy builds a fresh HUD.
		/// </summary>
		public static BbhHuntHudFsm Create()
		{
			if (Bbh.HuntHudFsm == null)
			{
				Bbh.HuntHudFsm = new BbhHuntHudFsm();
			}

			return Bbh.HuntHudFsm;
		}
		#endregion

		#region Gun Input
		/// <summary>
		/// Returns false while the ammo helper is missing or already destroyed, so callers can poll
		/// this during setup and teardown.
		/// </summary>
		public bool IsReloading()
		{
			bool bReloading = false;

			if (_AmmoHelperFsm != null && !_AmmoHelperFsm.WasDestroyed())
			{
				bReloading = _AmmoHelperFsm._bReloading;
			}

			return bReloading;
		}

		/// <summary>
		/// Reports false whenever no HUD is registered globally, even if this instance still has
		/// the flag set.
		/// </summary>
		public bool IsWeaponSwapping()
		{
			bool bSwapping = false;

			if (Bbh.HuntHudFsm != null)
			{
				bSwapping = _bIsWeaponSwapping;
			}

			return bSwapping;
		}
		#endregion

		#region Hunt Feedback
		/// <summary>
		/// Hands a kill's points to the score helper, which flies them from the kill's screen
		/// position to the score label and only then adds them to the shown total.
		/// </summary>
		public void AddScore(Vector3 origin, int score)
		{
			if (_ScoreHelperFsm != null && !_ScoreHelperFsm.WasDestroyed())
			{
				_ScoreHelperFsm.AddScore(origin, score);
			}
		}

		/// <summary>
		/// Hands a time bonus (or, when negative, a penalty) to the hunt timer.
		/// </summary>
		public void AddTime(double time)
		{
			if (_TimerHelperFsm != null && !_TimerHelperFsm.WasDestroyed())
			{
				_TimerHelperFsm.AddTime(time);
			}
		}

		/// <summary>
		/// Takes a health bar from the pool for an animal that just spawned. The animal gives it
		/// back through ReturnHealthBar when it is destroyed.
		/// </summary>
		public GameObject GetNewHealthBar()
		{
			return _HealthBarPool.UseElement();
		}

		public void ReturnHealthBar(GameObject healthBar)
		{
			_HealthBarPool.ReturnElement(healthBar);
		}

		public void PlayAnnouncerKillStreakSound()
		{
			Bbh.SoundPlayer.PlayAnnouncerKillStreak();
		}

		/// <summary>
		/// Called by each animal as it dies, after it was added to the hunt's kill list. Counts the
		/// male trophies killed so far against the male trophies this hunt deploys, and shows the
		/// tally on the hit label when a trophy was among the kills.
		/// </summary>
		public void UpdateKillTracker5000()
		{
			int trophiesKilled = 0;
			for (int i = 0; i < Bbh.CurrentHunt.AnimalKillList.Count; i++)
			{
				if (AnimalData.IsMaleTrophyAnimal(Bbh.CurrentHunt.AnimalKillList[i]))
				{
					trophiesKilled++;
				}
			}

			// Only a trophy kill changes the tally; critter and female kills leave the label to the
			// shot feedback.
			if (trophiesKilled != _KillTracker_TrophiesKilled)
			{
				_KillTracker_TrophiesKilled = trophiesKilled;
				SetHitLabel(_KillTracker_TrophiesKilled + "/" + _KillTracker_TrophiesInHunt);
			}
		}

		/// <summary>
		/// Only raises a flag. ShootState reads it on its next frame and ends the hunt.
		/// </summary>
		public void ShowHuntFinished()
		{
			bDoShowHuntFinished = true;
		}
		#endregion

		#region Helper Methods
		private void SetHitLabel(string text)
		{
			// Before InitState runs, the label is null, and the call does nothing.
			if (_HitLabel != null)
			{
				_HitLabel.text = text;
				AnimationManager.PlayAnimation(_HitLabel.gameObject, BbhGuiAnimBank.Animations.HuntHudModifyTimeLabel, false, false);
			}
		}

		/// <summary>
		/// Counts the male trophies among the hunt's deployments, the total the kill tracker shows.
		/// </summary>
		private int CountTrophiesInHunt()
		{
			int count = 0;
			for (int i = 0; i < Bbh.CurrentHunt.HuntInstanceFsm.GetSpawnCount(); i++)
			{
				if (AnimalData.IsMaleTrophyAnimal(Bbh.CurrentHunt.HuntInstanceFsm.GetSpawnAnimal(i)))
				{
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// The hunt goes live: animals may leave their grazing spots, the grazing timer and the
		/// hunt clock run, the gun is raised, and the avatar hears HuntStart.
		/// </summary>
		private void StartHunt()
		{
			Bbh.CurrentHunt.bHuntHasStarted = true;
			Bbh.CurrentHunt.bHuntInProgress = true;
			Bbh.CurrentHunt.bAllowGun = true;

			_TimerHelperFsm.bStartTimer = true;

			BroadcastMessage(BbhFsmMessages.HuntHud.HuntStart.Create());
		}

		/// <summary>
		/// The hunt stops: the clock stops, every animal still roaming finishes off, and the
		/// outcome flags the hunt mode reads for its result music are set.
		/// </summary>
		private void FinishHunt()
		{
			Bbh.CurrentHunt.bHuntInProgress = false;
			Bbh.CurrentHunt.bStopAnimalFsms = true;

			_TimerHelperFsm.bStartTimer = false;

			Bbh.CurrentHunt.bPrimaryObjectiveComplete = Bbh.CurrentHunt.HuntInstanceFsm.IsPrimaryObjectiveComplete();
			Bbh.CurrentHunt.bPlaySuccessMusic = Bbh.CurrentHunt.bPrimaryObjectiveComplete;

			Bbh.SoundPlayer.Hunt_KillStreak_Music(0f);
		}

		/// <summary>
		/// Shows the widgets of the gun type now held: its reticle sprites, its ammo container and
		/// its button as selected, with the other gun's button clickable.
		/// </summary>
		private void SetWidgetsForGun(GunType gunType)
		{
			bool bShotgun = gunType == GunType.Shotgun;
			bool bRifle = gunType == GunType.Rifle;

			switch (gunType)
			{
			case GunType.Rifle:
				_Reticle_Inner.GetComponent<UISprite>().spriteName = "ui_ch_inner";
				_Reticle_Inner.GetComponent<UISprite>().width = 72;

				_Reticle_Outer.GetComponent<UISprite>().spriteName = "ui_ch_outer";
				_Reticle_Outer.GetComponent<UISprite>().width = 72;
				break;
			case GunType.Shotgun:
				_Reticle_Inner.GetComponent<UISprite>().spriteName = "ShotgunInner";
				_Reticle_Inner.GetComponent<UISprite>().width = 100;

				_Reticle_Outer.GetComponent<UISprite>().spriteName = "ShotgunOutter";
				int size = 100;

				// The shotgun's outer reticle is scaled by the same Birdshot tunable as the pellet
				// spread, so the two match. The default makes the width 200.
				if (Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.Birdshot).UniqueId))
				{
					size = Mathf.FloorToInt(size * Bbh.GameTunables.GetValue<float>("PowerupValue_BirdshotSize", 2.0f));
				}

				_Reticle_Outer.GetComponent<UISprite>().width = size;
				break;
			default:
				LgBaseClass.DebugAssert(false, "Add support for this type: " + gunType.ToString());
				break;
			}

			_ShotgunButton.GetComponent<BoxCollider>().enabled = !bShotgun;
			LgBaseClass.GameObjectFindChild(_ShotgunButton, "Selected").SetActive(bShotgun);

			_RifleButton.GetComponent<BoxCollider>().enabled = !bRifle;
			LgBaseClass.GameObjectFindChild(_RifleButton, "Selected").SetActive(bRifle);

			_Shotgun_AmmoContainer.SetActive(bShotgun);
			_Rifle_AmmoContainer.SetActive(bRifle);
		}
		#endregion

		#region Destruction
		/// <summary>
		/// Teardown order matters. The helpers go first while this FSM is still alive, then the
		/// base FSM, then the prefab and its asset bookkeeping, and then the static slot is cleared
		/// so Create can rebuild. ScreenClosed is broadcast last; the hunt mode leaves for the kill
		/// cam when it sees it.
		/// </summary>
		public override void Destroy()
		{
			if (_GunHelperFsm != null && !_GunHelperFsm.WasDestroyed())
			{
				_GunHelperFsm.DestroySafe();
				_GunHelperFsm = null;
			}

			if (_AmmoHelperFsm != null && !_AmmoHelperFsm.WasDestroyed())
			{
				_AmmoHelperFsm.DestroySafe();
				_AmmoHelperFsm = null;
			}

			if (_TimerHelperFsm != null && !_TimerHelperFsm.WasDestroyed())
			{
				_TimerHelperFsm.DestroySafe();
				_TimerHelperFsm = null;
			}

			if (_ScoreHelperFsm != null && !_ScoreHelperFsm.WasDestroyed())
			{
				_ScoreHelperFsm.DestroySafe();
				_ScoreHelperFsm = null;
			}

			base.Destroy();

			UnityEngine.Object.Destroy(_MainPrefab);
			AssetManager.NotifyAssetsDeleted();

			Bbh.HuntHudFsm = null;

			for (int i = 0; i < _PoolList.Count; i++)
			{
				if (_PoolList[i] != null)
				{
					_PoolList[i].Destroy();
				}
			}

			BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(GetDefaultName<BbhHuntHudFsm>(), bCanceled), false);
		}
		#endregion

		#region States

		private class BaseState : LgNguiFsmState<BbhHuntHudFsm>
		{
			public BaseState()
			{
			}

			/// <summary>
			/// This runs one trigger pull. The first pull of a hunt advances the hunt instance from
			/// grazing to its action phase; the flag is set either way, so this happens only once.
			/// The shot is blocked while the platform's fire delay runs (unless fast play is on), a
			/// reload runs, or a weapon swap runs, and it needs UseAmmo to succeed.
			/// </summary>
			protected void Shoot()
			{
				if (Bbh.CurrentHunt.bHaveShot == false)
				{
					if (Bbh.CurrentHunt.bHuntHasStarted)
					{
						Bbh.CurrentHunt.HuntInstanceFsm.AdvanceToAction();
					}

					Bbh.CurrentHunt.bHaveShot = true;
				}

				// A pull always requests that any reload be cancelled, even when the shot is then
				// blocked.
				parentFsm._bCancelReloading = true;

				bool bDevice = (LgBaseClass.IsIos() || LgBaseClass.IsAndroid()) && LgBaseClass.IsEditor() == false;
				if ((bDevice ? parentFsm._iOSFireDelay <= 0.0f : parentFsm._FireDelay <= 0.0f) || Bbh._bEnableFastPlay == true)
				{
					if (parentFsm._AmmoHelperFsm._bReloading == false && parentFsm._bIsWeaponSwapping == false && parentFsm._AmmoHelperFsm.UseAmmo())
					{
						// Each shot gets a new bullet id, which TakeDamage receives along with the
						// damage.
						parentFsm.bulletIDNumber++;

						List<int> hitList = new List<int>();

						// Fire rate is taken as shots per minute. For example, a rate of 30 gives
						// a delay of 60/30 = 2 seconds. The gun helper counts it down.
						if (bDevice)
						{
							parentFsm._iOSFireDelay = 60.0f / Bbh.CurrentGun.Current_FireRate;
						}
						else
						{
							parentFsm._FireDelay = 60.0f / Bbh.CurrentGun.Current_FireRate;
						}

						// Recoil adds up across shots; the gun helper decays it.
						parentFsm._CurrentRecoil = parentFsm._CurrentRecoil + Bbh.CurrentGun.Current_Recoil;

						Bbh.HuntAvatarFsm.FireWeapon();

						// The markers from the previous shot are hidden first, so only this shot's
						// pellets show.
						for (int x = 0; x < parentFsm._ShotsFired_List.Count; x++)
						{
							parentFsm._ShotsFired_List[x].SetActive(false);
						}
						AnimationManager.PlayAnimation(parentFsm._ShotsFiredPanel, BbhGuiAnimBank.Animations.Fade_Out_Slow, false, false);
						Bbh.CurrentHunt.ShotsFired++;

						bool bHitSomething = false;
						bool bHitCritter = false;
						// Pellet 0 always goes to the reticle point. Every other pellet is offset
						// in screen pixels.
						for (int z = 0; z < Bbh.CurrentGun.GetBulletsPerShot(); z++)
						{
							Vector3 posOffset = new Vector3(0, 0, 0);

							if (z > 0)
							{
								// The spread range is 20 pixels. With Birdshot it is multiplied by
								// a tunable (default 2) and floored, which gives 40.
								float range = 20.0f;

								if (Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.Birdshot).UniqueId))
								{
									range = Mathf.FloorToInt(range * Bbh.GameTunables.GetValue<float>("PowerupValue_BirdshotSize", 2.0f));
								}

								// Pellets 1 to 4 use fixed directions; pellets 5 and up keep this
								// uniform offset.
								posOffset = new Vector3(UnityEngine.Random.Range(-range, range), UnityEngine.Random.Range(-range, range), 0);

								if (z == 1)
								{
									posOffset = new Vector3(LgRandom.RandomFloat(range / 1.0f, range / 2.0f), LgRandom.RandomFloat(range / 1.0f, range / 2.0f), 0);
								}
								else if (z == 2)
								{
									posOffset = new Vector3(-LgRandom.RandomFloat(range / 1.0f, range / 2.0f), -LgRandom.RandomFloat(range / 1.0f, range / 2.0f), 0);
								}
								else if (z == 3)
								{
									posOffset = new Vector3(-LgRandom.RandomFloat(-range / 1.25f, -range / 3.0f), 0, 0);
								}
								else if (z == 4)
								{
									posOffset = new Vector3(-LgRandom.RandomFloat(range / 1.25f, range / 3.0f), 0, 0);
								}
							}

							RaycastHit hitInfo = new RaycastHit();
							Ray myRay = new Ray();

							Vector3 fullShootPos = parentFsm._ReticleShootPos + posOffset;

							float halfWidth = parentFsm._ShootingCollider.GetComponent<UIWidget>().width / 2f;
							float halfHeight = parentFsm._ShootingCollider.GetComponent<UIWidget>().height / 2f;

							// Maps the screen pixel into the collider's centre-origin local space
							// and clamps it to the collider's bounds.
							float x = Mathf.Clamp(halfWidth * 2 * (fullShootPos.x / Screen.width) - halfWidth, -halfWidth, halfWidth);
							float y = Mathf.Clamp(halfHeight * 2 * (fullShootPos.y / Screen.height) - halfHeight, -halfHeight, halfHeight);

							// Markers start grey. They turn orange only when the pellet lands on
							// an animal.
							parentFsm._ShotsFired_List[z].transform.localPosition = new Vector3(x, y, 0);
							parentFsm._ShotsFired_List[z].GetComponent<UISprite>().color = new Color(0.8f, 0.8f, 0.8f);
							parentFsm._ShotsFired_List[z].SetActive(true);

							myRay = Bbh.HuntModeFsm.GetHuntCamera().ScreenPointToRay(fullShootPos);

							// Only the first collider along the ray counts, so anything in front
							// of an animal blocks the pellet.
							if (Physics.Raycast(myRay, out hitInfo))
							{
								if (hitInfo.transform.gameObject.layer == parentFsm._AnimalLayer)
								{
									HitColliderHelper hitHelper = hitInfo.transform.gameObject.GetComponent<HitColliderHelper>();
									if (hitHelper != null)
									{
										bHitSomething = true;

										AnimalData.AnimalInfo info = hitHelper.Fsm.GetAnimalInfo();

										HitColliderType colliderType = HitColliderType.Body;
										// Critters always count as body hits, whatever collider
										// they have. A collider type of None also falls back to
										// Body.
										if (!info.IsCritterAnimal)
										{
											if (hitHelper.ColliderType != HitColliderType.None)
											{
												colliderType = hitHelper.ColliderType;
											}
										}
										else
										{
											bHitCritter = true;
										}

										if (bHitCritter)
										{
											parentFsm.SetHitLabel("Hit Critter");
										}
										else
										{
											parentFsm.SetHitLabel(colliderType.ToString());
										}

										int damage = Bbh.CurrentGun.CalcDamage(info.Type, colliderType);

										hitHelper.Fsm.TakeDamage(damage, colliderType, parentFsm.bulletIDNumber);

										// Hitting a female trophy shows a warning; the damage
										// above is still applied.
										if (AnimalData.IsFemaleTrophy(info.Type))
										{
											parentFsm._HuntCountDownLabel.fontSize = 80;
											parentFsm._HuntCountDownLabel.text = "[FF2222]Don't shoot the females!";
											AnimationManager.PlayAnimation(parentFsm._HuntCountDownLabel.gameObject, BbhGuiAnimBank.Animations.HuntHudModifyTimeLabel, false, false);
										}

										parentFsm._ShotsFired_List[z].GetComponent<UISprite>().color = new Color(1f, 0.39215687f, 0f);
										hitList.Add(hitHelper.Fsm.InstanceId);
									}
								}
							}
						}

						Bbh.SoundPlayer.FireWeapon(bHitSomething);
						if (bHitSomething)
						{
							// A shot counts as a hit when any pellet reaches an animal. Extra
							// pellets never raise ShotsHit further.
							Bbh.CurrentHunt.ShotsHit++;
						}

						// ShotsFired was incremented above, so it is at least 1 here.
						Bbh.CurrentHunt.AccuracyPercentage = (float)Bbh.CurrentHunt.ShotsHit / (float)Bbh.CurrentHunt.ShotsFired;
					}
				}
			}
		}

		private class InitState : BaseState
		{
			public InitState()
			{
			}

			protected override void EnterState()
			{
				base.EnterState();

				// The HUD prefab is loaded and parented under the UI root with a reset local
				// transform, so it fills the screen root.
				UnityEngine.Object hudPrefab = AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "HuntHud", typeof(GameObject));
				GameObject instance = AssetManager.InstantiatePrefab(hudPrefab);
				instance.transform.parent = BbhMainFsm._UiScreenRoot.transform;
				instance.transform.localPosition = Vector3.zero;
				instance.transform.localRotation = Quaternion.identity;
				instance.transform.localScale = Vector3.one;

				// The fixed UIDs below must match objects in the HuntHud prefab; they are the ones
				// the older shooting HUD and the helpers look up. The main root starts fully
				// transparent so AnimatingInState can fade it in.
				parentFsm._MainPrefab = AssetManager.FindGameObjectByUID(1426103087);
				parentFsm._MainRoot = AssetManager.FindGameObjectByUID(1426103088);
				parentFsm._MainRoot.GetComponent<AnimatedAlpha>().alpha = 0f;

				parentFsm._ToHideRoot = AssetManager.FindGameObjectByUID(1427382585);
				parentFsm._ToHideRoot.GetComponent<AnimatedAlpha>().alpha = 1;

				parentFsm._BackButton = AssetManager.FindGameObjectByUID(1426103089);

				parentFsm._RifleButton = AssetManager.FindGameObjectByUID(1426743317);
				parentFsm._ShotgunButton = AssetManager.FindGameObjectByUID(1430765577);

				// The shotgun button stays hidden unless SetupForGun meets a shotgun.
				parentFsm._ShotgunButton.SetActive(false);

				// The reload button carries the same UID as the minigame HUD's, whose main root
				// (1426103088) it also shares. Its first child is the visible part the ammo helper
				// shows once every round is spent; both start hidden.
				parentFsm._ReloadButton = AssetManager.FindGameObjectByUID(1441130574);
				parentFsm._ReloadButtonToHide = parentFsm._ReloadButton.transform.GetChild(0).gameObject;
				parentFsm._ReloadButtonToHide.SetActive(false);
				parentFsm._ReloadButton.SetActive(false);

				parentFsm._HitLabel = AssetManager.FindGameObjectByUID(1426805031).GetComponent<UILabel>();
				parentFsm._HuntCountDownLabel = AssetManager.FindGameObjectByUID(1427238758).GetComponent<UILabel>();

				parentFsm._ShootingCollider = AssetManager.FindGameObjectByUID(1426360177);
				parentFsm._Reticle_Inner = AssetManager.FindGameObjectByUID(1426360176);
				parentFsm._Reticle_Outer = AssetManager.FindGameObjectByUID(1426360175);

				parentFsm._Reticle_Inner.SetActive(false);
				parentFsm._Reticle_Outer.SetActive(false);

				parentFsm._Shotgun_AmmoContainer = AssetManager.FindGameObjectByUID(1427059466);
				parentFsm._Shotgun_AmmoSlotTemplate = AssetManager.FindGameObjectByUID(1426447801);

				parentFsm._Rifle_AmmoContainer = AssetManager.FindGameObjectByUID(1427059467);
				parentFsm._Rifle_AmmoSlotTemplate = AssetManager.FindGameObjectByUID(1427059465);

				// The rental powerups change the slot templates before the pools are built from
				// them, so every cloned slot gets the special sprite.
				if (Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.RentedShotgun).UniqueId))
				{
					LgBaseClass.GameObjectFindChild(parentFsm._Shotgun_AmmoSlotTemplate, "ReloadSprite").GetComponent<UISprite>().spriteName = "SpecialAmmo_Fire_01";
					LgBaseClass.GameObjectFindChild(parentFsm._Shotgun_AmmoSlotTemplate, "FireSprite").GetComponent<UISprite>().spriteName = "SpecialAmmo_Fire_01";
				}
				if (Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.RentedRifle).UniqueId))
				{
					LgBaseClass.GameObjectFindChild(parentFsm._Rifle_AmmoSlotTemplate, "ReloadSprite").GetComponent<UISprite>().spriteName = "SpecialRifle_Fire_01";
					LgBaseClass.GameObjectFindChild(parentFsm._Rifle_AmmoSlotTemplate, "FireSprite").GetComponent<UISprite>().spriteName = "SpecialRifle_Fire_01";
				}

				if (string.IsNullOrEmpty(Bbh.CurrentPlayer.PrimaryWeaponId) == false)
				{
					SetupForGun(Bbh.CurrentPlayer.PrimaryWeaponId);
				}

				if (string.IsNullOrEmpty(Bbh.CurrentPlayer.SecondaryWeaponId) == false)
				{
					SetupForGun(Bbh.CurrentPlayer.SecondaryWeaponId);
				}

				// With a single gun, the rifle button is hidden. WeaponSwapInput checks that
				// button, so the swap key is disabled too.
				if (Bbh.CurrentPlayer.Guns.Count == 1)
				{
					parentFsm._RifleButton.SetActive(false);
				}

				parentFsm._AnimalLayer = LayerMask.NameToLayer("Hunt_Animals");

				// The avatar starts with the primary weapon, and the widgets follow its type.
				Bbh.HuntAvatarFsm.WeaponSwap(Bbh.CurrentPlayer.PrimaryWeaponId);
				parentFsm.SetWidgetsForGun(Bbh.HuntAvatarFsm.GetCurrentGunType());

				parentFsm._HealthBarPanel = AssetManager.FindGameObjectByUID(1427126137);
				parentFsm._HealthBarTemplate = AssetManager.FindGameObjectByUID(1427126138);
				parentFsm._HealthBarTemplate.GetComponent<AnimatedAlpha>().alpha = 0f;

				NGUITools.SetLayer(parentFsm._HealthBarPanel, LayerMask.NameToLayer("GUI"));
				parentFsm._HealthBarPool = new LgGameObjectPool("HealthBarPool", parentFsm._HealthBarTemplate, false, 50, 100);
				parentFsm._PoolList.Add(parentFsm._HealthBarPool);

				parentFsm._ShotsFiredPanel = AssetManager.FindGameObjectByUID(1427745826);
				parentFsm._ShotsFiredPanel.GetComponent<AnimatedAlpha>().alpha = 0f;

				parentFsm._ShotsFiredTemplate = AssetManager.FindGameObjectByUID(1427745827);
				LgGameObjectPool shotFiredPool = new LgGameObjectPool("_ShotsFiredPool", parentFsm._ShotsFiredTemplate, false, 10, 100);
				parentFsm._PoolList.Add(shotFiredPool);

				// One marker is drawn per pellet, and Shoot indexes the list by pellet number, so
				// it holds twice the pellets of whichever carried gun fires the most.
				int bulletsPerShot = 1;
				string[] weaponIds = { Bbh.CurrentPlayer.PrimaryWeaponId, Bbh.CurrentPlayer.SecondaryWeaponId };
				for (int i = 0; i < weaponIds.Length; i++)
				{
					if (string.IsNullOrEmpty(weaponIds[i]) == false)
					{
						bulletsPerShot = Mathf.Max(bulletsPerShot, GunData.GetGunById(weaponIds[i]).BulletsPerShot);
					}
				}

				for (int x = 0; x < bulletsPerShot * 2; x++)
				{
					parentFsm._ShotsFired_List.Add(shotFiredPool.UseElement());
				}

				// The helpers are created after the ammo slot lists are filled and the pool list
				// exists; the score helper adds its damage number pool to it.
				parentFsm._AmmoHelperFsm = new AmmoHelperFsm(parentFsm);
				parentFsm._TimerHelperFsm = new TimerHelperFsm(parentFsm);
				parentFsm._GunHelperFsm = new GunHelperFsm(parentFsm);
				parentFsm._ScoreHelperFsm = new ScoreHelperFsm(parentFsm);

				// The hunt places its start animals now, grazing behind the board transition; they
				// only move once the hunt has started.
				Bbh.CurrentHunt.HuntInstanceFsm.Start();

				parentFsm._KillTracker_TrophiesKilled = 0;
				parentFsm._KillTracker_TrophiesInHunt = parentFsm.CountTrophiesInHunt();

				SwapState(new AnimatingInState());
			}

			private void SetupForGun(string id)
			{
				GunData.GunInfo gun = GunData.GetGunById(id);
				LgBaseClass.DebugAssert(gun != null, "Could not find gun info for UniqueId: " + id);

				BbhGun.Gun playerGun = Bbh.CurrentPlayer.GetOurGunById(id);
				LgBaseClass.DebugAssert(playerGun != null, "Could not find player's gun for UniqueId: " + id);

				switch (gun.GunType)
				{
				case GunType.Rifle:
					FillAmmoSlots("_RiflePool", parentFsm._Rifle_AmmoSlotTemplate, parentFsm._Rifle_AmmoSpot_List, playerGun.Current_Magazine, 40);
					break;
				case GunType.Shotgun:
					parentFsm._ShotgunButton.SetActive(true);
					FillAmmoSlots("_ShotgunPool", parentFsm._Shotgun_AmmoSlotTemplate, parentFsm._Shotgun_AmmoSpot_List, playerGun.Current_Magazine, 60);
					break;
				default:
					LgBaseClass.DebugAssert(false, "Add support for this gun type: " + gun.GunType.ToString());
					break;
				}
			}

			/// <summary>
			/// One slot per round of the current magazine, laid out leftward from x = 0, spacing
			/// pixels apart (40 for a rifle, 60 for a shotgun): 3 rounds give x = -80, -40 and 0.
			/// </summary>
			private void FillAmmoSlots(string poolName, GameObject template, List<GameObject> spots, int count, int spacing)
			{
				LgGameObjectPool pool = new LgGameObjectPool(poolName, template, false, count, count);
				parentFsm._PoolList.Add(pool);
				for (int x = count - 1; x > -1; x--)
				{
					GameObject shell = pool.UseElement();

					spots.Add(shell);
					shell.transform.localPosition = new Vector3(x * -spacing, 0, 0);
				}
			}
		}

		private class AnimatingInState : BaseState
		{
			public AnimatingInState()
			{
			}

			protected override void EnterState()
			{
				AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Fade_In, false, false);

				// The board transition covers the hunt until the player clicks its start button,
				// which it shows now that the HUD is ready.
				Bbh.BoardTransition.EnableHuntStartButton();

				SwapState(new WaitForStartState());
			}
		}

		/// <summary>
		/// Waits for the board transition's start button. Its click takes the boards away and
		/// starts the hunt.
		/// </summary>
		private class WaitForStartState : BaseState
		{
			public WaitForStartState()
			{
			}

			protected override void EnterState()
			{
				AddMessageHandler<BbhFsmMessages.HuntHud.HuntReadyClicked>(HuntReadyClicked);
			}

			private void HuntReadyClicked(BbhFsmMessages.HuntHud.HuntReadyClicked m)
			{
				Bbh.BoardTransition.ShowBoardTransition(false, string.Empty);
				SwapState(new ShootState());
			}
		}

		private class ShootState : BaseState
		{
			private bool bHoveringOverShootingCollider = true;

			private bool bBlockInteraction = false;

			private float _WeaponSwapDelay;

			private float _CurrentTimeScale = 0;

			public ShootState()
			{
			}

			protected override void EnterState()
			{
				// The current time scale is kept so the dev key can switch between 0.25 and 1.
				_CurrentTimeScale = Time.timeScale;

				parentFsm.StartHunt();

				SetClickHandler(parentFsm._RifleButton, ClickedButton_WeaponSwap);
				SetClickHandler(parentFsm._ShotgunButton, ClickedButton_WeaponSwap);
				SetClickHandler(parentFsm._BackButton, ClickedButton_Back);
				SetClickHandler(parentFsm._ReloadButton, ClickedButton_ReloadAmmo);
				SetClickHandler(parentFsm._ShootingCollider, ClickedButton_Shoot);

				SetHoverHandler(parentFsm._ShootingCollider, HoverButton_FireWeapon);
			}

			private void HoverButton_FireWeapon(GameObject go, bool hover)
			{
				bHoveringOverShootingCollider = hover;
				// Outside the editor, the system cursor is hidden over the shooting area.
				if (!LgBaseClass.IsEditor())
				{
					Cursor.visible = !hover;
				}

				// Device builds keep the reticles hidden, as the gun helper left them.
				if ((!LgBaseClass.IsIos() && !LgBaseClass.IsAndroid()) || LgBaseClass.IsEditor())
				{
					parentFsm._Reticle_Inner.SetActive(hover);
					parentFsm._Reticle_Outer.SetActive(hover);
				}
			}

			private void ClickedButton_Back(GameObject go)
			{
				if (!bBlockInteraction)
				{
					Bbh.SoundPlayer.ButtonClick();
					// Leaving is one-way. The flag blocks any later Back or swap clicks in this
					// state.
					bBlockInteraction = true;
					parentFsm.bCanceled = true;

					Bbh.CurrentHunt.bDidLeaveHuntEarly = true;
					Bbh.CurrentHunt.HuntInstanceFsm.StopSpawning();

					AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out, false, false);
					BroadcastMessage(BbhFsmMessages.HuntHud.HuntEnd.Create(), false);
				}
			}

			private void ClickedButton_WeaponSwap(GameObject go)
			{
				if (!bBlockInteraction)
				{
					Bbh.SoundPlayer.ButtonClick();
					AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out, false, false);

					DoSwapWeapons();
				}
			}

			private void ClickedButton_ReloadAmmo(GameObject go)
			{
				if (!bBlockInteraction)
				{
					DoReload();
				}
			}

			/// <summary>
			/// Taps fire only in device builds, at the tapped spot. Elsewhere shooting goes through
			/// the shoot key while the pointer hovers over the shooting area.
			/// </summary>
			private void ClickedButton_Shoot(GameObject go)
			{
				if ((LgBaseClass.IsIos() || LgBaseClass.IsAndroid()) && LgBaseClass.IsEditor() == false && !bBlockInteraction)
				{
					float centerX = parentFsm._ShootingCollider.GetComponent<UIWidget>().width / 2f;
					float centerY = parentFsm._ShootingCollider.GetComponent<UIWidget>().height / 2f;

					float X = Mathf.Clamp(((centerX * 2) * (Input.mousePosition.x / Screen.width) - centerX), -centerX, centerX);
					float Y = Mathf.Clamp(((centerY * 2) * (Input.mousePosition.y / Screen.height) - centerY), -centerY, centerY);

					parentFsm._Reticle_Outer.transform.localPosition = new Vector3(X, Y, 0);
					parentFsm._Reticle_Inner.transform.localPosition = new Vector3(X, Y, 0);

					// The clamped local point is converted back to screen pixels, so shots aim at
					// the reticle and not at the raw touch.
					float NormX = (X + centerX) / (centerX * 2);
					float NormY = (Y + centerY) / (centerY * 2);

					parentFsm._ReticleShootPos = new Vector3(Screen.width * NormX, Screen.height * NormY, 0);

					Shoot();
				}
			}

			protected override void FrameUpdate()
			{
				if (parentFsm.bDoShowHuntFinished)
				{
					bBlockInteraction = true;
					SwapState(new HuntFinishedState());
					return;
				}

				// Fire is handled before reload and swap each frame. A pull sets
				// _bCancelReloading, and the swap logic depends on that flag.
				FireWeapon();
				ReloadAmmo();
				WeaponSwapInput();

				if (Input.GetKeyDown(KeyCode.T) && Bbh.bIsDevUser)
				{
					if (_CurrentTimeScale > 0.25f)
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

			private void DoSwapWeapons()
			{
				if (parentFsm.IsReloading())
				{
					parentFsm._bCancelReloading = true;
				}

				// A swap starts only when no reload is running. While reloading, this only asks
				// for the reload to be cancelled, so a second press may be needed.
				if (!parentFsm.IsReloading() && !parentFsm._bIsWeaponSwapping)
				{
					parentFsm._bIsWeaponSwapping = true;
				}
			}

			private void WeaponSwapInput()
			{
				if (Input.GetKeyDown(Bbh.CurrentPlayer.Keybind_WeaponSwap) && parentFsm._RifleButton.activeSelf)
				{
					DoSwapWeapons();
				}

				if (parentFsm._bIsWeaponSwapping)
				{
					_WeaponSwapDelay += Time.deltaTime;

					// The swap completes 0.1 seconds after it is requested. Before that, Shoot is
					// blocked by the swap flag.
					if (_WeaponSwapDelay >= 0.1f)
					{
						GunType swapTo = GunType.None;

						switch (Bbh.HuntAvatarFsm.GetCurrentGunType())
						{
						case GunType.Shotgun:
							swapTo = GunType.Rifle;
							break;
						case GunType.Rifle:
							swapTo = GunType.Shotgun;
							break;
						default:
							LgBaseClass.DebugAssert(false, "Add support for this type: " + Bbh.HuntAvatarFsm.GetCurrentGunType().ToString());
							break;
						}

						// The target weapon is the primary if its type matches. Otherwise it is
						// the secondary.
						string weaponId = Bbh.CurrentPlayer.SecondaryWeaponId;
						if (GunData.GetGunById(Bbh.CurrentPlayer.PrimaryWeaponId).GunType == swapTo)
						{
							weaponId = Bbh.CurrentPlayer.PrimaryWeaponId;
						}

						Bbh.HuntAvatarFsm.WeaponSwap(weaponId);
						parentFsm.SetWidgetsForGun(swapTo);

						parentFsm._bIsWeaponSwapping = false;
						_WeaponSwapDelay = 0;
					}
				}
			}

			/// <summary>
			/// Reload works only for the gun currently held, and only once it has fired.
			/// </summary>
			private void DoReload()
			{
				if (parentFsm._bCanReload_Shotgun && Bbh.HuntAvatarFsm.GetCurrentGunType() == GunType.Shotgun)
				{
					parentFsm._AmmoHelperFsm.DoReload();
				}
				else if (parentFsm._bCanReload_Rifle && Bbh.HuntAvatarFsm.GetCurrentGunType() == GunType.Rifle)
				{
					parentFsm._AmmoHelperFsm.DoReload();
				}
			}

			private void ReloadAmmo()
			{
				// The reload key works everywhere; device builds also reload on a two finger tap,
				// which the reload hint names there.
				bool bTwoFingerTap = (LgBaseClass.IsIos() || LgBaseClass.IsAndroid()) && LgBaseClass.IsEditor() == false && Input.touchCount > 1;

				if (Input.GetKeyDown(Bbh.CurrentPlayer.Keybind_Reload) || bTwoFingerTap)
				{
					DoReload();
				}
			}

			private void FireWeapon()
			{
				if (bHoveringOverShootingCollider && Input.GetKeyDown(Bbh.CurrentPlayer.Keybind_Shoot))
				{
					if (!(LgBaseClass.IsIos() || LgBaseClass.IsAndroid()) || LgBaseClass.IsEditor())
					{
						Shoot();
					}
				}
			}

			protected override void ExitState()
			{
				// Leaving this state always restores normal time, even when the dev key has slowed
				// it.
				Time.timeScale = 1f;
				Cursor.visible = true;
				parentFsm._Reticle_Inner.SetActive(false);
				parentFsm._Reticle_Outer.SetActive(false);
			}
		}

		private class HuntFinishedState : BaseState
		{
			public HuntFinishedState()
			{
			}

			protected override void EnterState()
			{
				parentFsm.FinishHunt();

				AnimationManager.PlayAnimation(parentFsm._ToHideRoot, BbhGuiAnimBank.Animations.Fade_Out, false, false);
				// The HUD fades out and the screen leaves a second later.
				DelayFrameUpdate(1.0f);
				SetFrameUpdateHandler(Leave);
			}

			private void Leave()
			{
				SetFrameUpdateHandler(null);

				// The helpers are destroyed here already. Destroy later skips them because they
				// report WasDestroyed.
				parentFsm._AmmoHelperFsm.DestroySafe();
				parentFsm._GunHelperFsm.DestroySafe();
				parentFsm._TimerHelperFsm.DestroySafe();
				parentFsm._ScoreHelperFsm.DestroySafe();

				// The avatar lowers its gun on HuntEnd and closes with the HUD.
				if (Bbh.HuntAvatarFsm != null)
				{
					Bbh.HuntAvatarFsm.CloseThisScreen();
				}

				SwapState(new DelaySwapState(new AnimatingOutState(), 0.0f));
			}
		}

		private class AnimatingOutState : BaseState
		{
			public AnimatingOutState()
			{
			}

			protected override void EnterState()
			{
				AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Fade_Out, true, false);

				// The wait gives the fade a moment to begin. Then it polls every frame until the
				// Animation stops and destroys the HUD.
				DelayFrameUpdate(1.0f);
				SetFrameUpdateHandler(WaitOnAnimation);
			}

			private void WaitOnAnimation()
			{
				if (!parentFsm._MainRoot.GetComponent<Animation>().isPlaying)
				{
					SetFrameUpdateHandler(null);
					parentFsm.Destroy();
				}
			}
		}
		#endregion
	}
}
