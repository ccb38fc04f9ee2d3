/*
 * Runs the gun upgrade screen as a state machine with one live instance. The instance is stored in
 * Bbh.GunScreenFsm from Create until Destroy clears it. InitState builds the GunScreen prefab,
 * finds its widgets by UID, fills the part dictionary and creates the helper FSM and selector
 * pool, then hands off through AnimatingInState to IdleState. From Idle, a part's currency button
 * opens PurchaseUpgradeState, which spends jugs on the server, upgrades that part and zooms the
 * helper back out before returning. Clicking the already selected tab opens SelectGunState when a
 * spare gun of that type exists. The shared BaseState helpers use _SelectedTab to choose the
 * player's primary or secondary gun, refresh every label, and rebuild the 3D models once the
 * shared bundle is loaded; AnimatingOutState plays the exit animations and then calls Destroy.
 */
using UnityEngine;
using System.Collections.Generic;
using BelviMex;
using BelviMex.CoreClasses;
using System.Xml;
using System.Xml.Serialization;
using System;
using LitJson;


namespace BbhGame
{
	/// <summary>
	/// Every nested state reaches this object's fields through parentFsm, so all screen state
	/// (widgets, selected tab, gun models, flags) lives here and outlives individual state
	/// instances.
	/// </summary>
	public class BbhGunScreenFsm : LgFsm
	{
		/// <summary>
		/// Returns the already open screen if there is one, so the bShowTutorial argument only
		/// takes effect on the call that actually constructs the instance.
		/// </summary>
		public static BbhGunScreenFsm Create(bool bShowTutorial=false)
		{
			if (Bbh.GunScreenFsm == null)
			{
				Bbh.GunScreenFsm = new BbhGunScreenFsm(bShowTutorial);
			}

			return Bbh.GunScreenFsm;
		}

		#region !-- Private Constructors --!

		/// <summary>
		/// Private so Create is the only entry point. _bShowTutorial is stored before the first
		/// SwapState because AnimatingInState's exit reads it to decide whether to start the
		/// tutorial.
		/// </summary>
		BbhGunScreenFsm(bool bShowTutorial)
		{
			_bShowTutorial = bShowTutorial;

			SwapState(new InitState());
		}

		#endregion

		/// <summary>
		/// Shuts down the base FSM first, then the helper FSM and the instantiated screen prefab.
		/// It clears the static slot so the next Create builds a fresh screen, and finally
		/// broadcasts ScreenClosed under this type's default name for listeners that filter on
		/// ScreenName.
		/// </summary>
		public override void Destroy()
		{
			base.Destroy();

			if (_HelperFsm != null)
			{
				_HelperFsm.DestroySafe();
			}

			// _MainPrefab is the instantiated GunScreen object found in InitState; destroying it
			// removes the widgets that the other fields point into, so none of them may be used
			// after this.
			GameObject.Destroy(_MainPrefab);
			AssetManager.NotifyAssetsDeleted();

			// Clearing the slot here is what lets Create construct a new instance; until then
			// Create keeps returning this one.
			Bbh.GunScreenFsm = null;

			if (_GunSelector_Pool != null)
			{
				_GunSelector_Pool.Destroy();
			}
			BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(GetDefaultName<BbhGunScreenFsm>(), false));
		}

		#region !-- Private Members --!

		/// <summary>
		/// Created in InitState and given the stuff roots and upgrade background there; SetGuns
		/// later hands it each newly built gun model, and PurchaseUpgradeState and the tutorial ask
		/// it to zoom in on a part and back out.
		/// </summary>
		private GunScreenHelperFsm _HelperFsm;
		/// <summary>
		/// Chooses which player slot every BaseState helper reads: Primary maps to PrimaryWeaponId
		/// and Secondary to SecondaryWeaponId. Only ChangeTabs assigns it.
		/// </summary>
		private GunTab _SelectedTab;
		/// <summary>
		/// Set once from Create's argument and read only in AnimatingInState's exit.
		/// </summary>
		private bool _bShowTutorial;

		#region !-- Root Objects --!

		/// <summary>
		/// Root of the instantiated GunScreen prefab; destroyed as a whole in Destroy.
		/// </summary>
		private GameObject _MainPrefab;
		/// <summary>
		/// The panel that slides in and out; InitState moves it down before the slide-in animation.
		/// </summary>
		private GameObject _MainRoot;
		/// <summary>
		/// Background fade layer; its alpha starts at 0 and is animated in and out. Its Sprite
		/// child's width also sizes the hover clamp in IdleState.
		/// </summary>
		private GameObject _Fade;
		private GameObject _CloseButton;
		private GameObject _SecondaryTabButton;
		private GameObject _PrimaryTabButton;

		#endregion

		#region !-- Stats --!

		/// <summary>
		/// Main stat labels for the current gun. UpdateStats writes current values into them and
		/// PreviewStats may overwrite them with next-level values.
		/// </summary>
		private UILabel _StatLabel_Damage;
		private UILabel _StatLabel_AimSpeed;
		private UILabel _StatLabel_FireRate;
		private UILabel _StatLabel_Recoil;
		private UILabel _StatLabel_ReloadSpeed;
		private UILabel _StatLabel_Magazine;

		/// <summary>
		/// Per-part preview labels, each taken from the PreviewLabel child of the part that drives
		/// that stat (barrel for damage, sight for aim speed and so on).
		/// </summary>
		private UILabel _PreviewStatLabel_Damage;
		private UILabel _PreviewStatLabel_AimSpeed;
		private UILabel _PreviewStatLabel_FireRate;
		private UILabel _PreviewStatLabel_Recoil;
		private UILabel _PreviewStatLabel_ReloadSpeed;
		private UILabel _PreviewStatLabel_Magazine;

		#endregion

		#region !-- Guns --!

		/// <summary>
		/// Shown while the shared hunt bundle is still loading and hidden once SetGuns builds the
		/// models.
		/// </summary>
		private GameObject _LoadingSpinner;
		/// <summary>
		/// Parent for the rifle model built by SetGuns.
		/// </summary>
		private GameObject _PrimaryGun_Root;
		/// <summary>
		/// Parent for the shotgun model built by SetGuns.
		/// </summary>
		private GameObject _Shotgun_Economy_Root;
		/// <summary>
		/// Instantiated models for the two slots; null until SetGuns has run with the bundle
		/// loaded, or when the slot id is empty.
		/// </summary>
		private GameObject _Gun_Primary;
		private GameObject _Gun_Secondary;
		/// <summary>
		/// False tells SetGuns to rebuild both models on its next call; ChangeTabs and
		/// SelectGunState's exit reset it to force a rebuild.
		/// </summary>
		private bool _bHaveSetGuns;
		/// <summary>
		/// Both particle systems play together after a successful part upgrade, in the purchase
		/// state and in the tutorial.
		/// </summary>
		private ParticleSystem _UpgradeEffect1;
		private ParticleSystem _UpgradeEffect2;
		/// <summary>
		/// Per-tab roots toggled by ChangeTabs so only the selected tab's content is visible.
		/// </summary>
		private GameObject _SecondaryStuff;
		private GameObject _PrimaryStuff;

		#endregion

		#region !-- Parts --!

		/// <summary>
		/// One container per part type. Each holds ButtonsRoot, MaxLabel, Locked, PreviewLabel,
		/// PartTitleLabel, Tutorial and an AltCurrencyButton with Label and Flash children, all
		/// found by name.
		/// </summary>
		private GameObject _PartContainer_Stock;
		private GameObject _PartContainer_Action;
		private GameObject _PartContainer_Trigger;
		private GameObject _PartContainer_Barrel;
		private GameObject _PartContainer_Sight;
		private GameObject _PartContainer_Magazine;

		/// <summary>
		/// Shown only when every part of the current gun is at its max level.
		/// </summary>
		private GameObject _UpgradeGunButton;

		/// <summary>
		/// Hover popup parts; SetPopup fills the labels and sizes Bg to the widest label, and
		/// PopupPosition places the root.
		/// </summary>
		private GameObject _Hover_Root;
		private UILabel _Hover_TitleLabel;
		private UILabel _Hover_DescriptionLabel;
		private UILabel _Hover_MaxLevelsLabel;
		private UILabel _Hover_CostLabel;
		private UISprite _Hover_Bg;

		/// <summary>
		/// Filled in InitState with exactly the six part containers. It is used to wire the
		/// currency buttons and to find which part a clicked button belongs to; adding the same key
		/// twice would throw.
		/// </summary>
		private Dictionary<GunPartType,GameObject> _PartsDict = new Dictionary<GunPartType, GameObject>();

		#endregion

		#region !-- View Upg --!

		/// <summary>
		/// Background faded in when a part is viewed for upgrade and shared with the helper FSM.
		/// </summary>
		private GameObject _ViewUpgradeBg;

		#endregion

		#region !-- Prompts --!

		/// <summary>
		/// In-screen confirmation prompt. PurchaseUpgradeState writes its text and handles both
		/// buttons; the tutorial hides Button2 and uses Button1 as a free-upgrade button.
		/// </summary>
		private GameObject _Prompt_Root;
		private UILabel _Prompt_TitleLabel;
		private UILabel _Prompt_MessageLabel;
		private GameObject _Prompt_Button1;
		private GameObject _Prompt_Button2;

		#endregion

		#region !-- Sounds --!
		#endregion

		#region !-- Popup Info --!
		
		/// <summary>
		/// Shows the gun type and its one-based level; written at the end of UpdateStats.
		/// </summary>
		private UILabel _GunLevelLabel;

		#endregion

		#region !-- Tabs --!

		/// <summary>
		/// Computed by CheckForExtraGuns. True means an owned rifle (primary) or shotgun
		/// (secondary) sits in neither slot; IdleState only opens the selector when the matching
		/// flag is true.
		/// </summary>
		private bool bHaveExtraPrimary;
		private bool bHaveExtraSecondary;

		#endregion

		#region !-- Inventory Selection --!

		/// <summary>
		/// Selector panel; hidden at init, shown by SelectGunState, and hidden again when a gun is
		/// picked or the state exits.
		/// </summary>
		private GameObject _GunSelector_Root;
		/// <summary>
		/// Clicking this collider leaves the selector without changing weapons.
		/// </summary>
		private GameObject _GunSelector_BackCollider;
		private GameObject _GunSelector_Scrollview;
		private GameObject _GunSelector_Template;
		/// <summary>
		/// Hands out the row objects listed in the selector; ReturnAll recycles them each time the
		/// list is rebuilt or closed.
		/// </summary>
		private LgGameObjectPool _GunSelector_Pool;
		/// <summary>
		/// Pairs each active row with its gun id so a click can be mapped back to a gun by instance
		/// ID.
		/// </summary>
		private List<GunSelectObject> _GunSelector_List = new List<GunSelectObject>();

		#endregion

		#endregion

		/// <summary>
		/// One selector row: the pooled GameObject and the UniqueId of the gun it represents.
		/// </summary>
		class GunSelectObject
		{
			public GameObject _Object;
			public string _GunId;
		}

		#region !-- Base State --!

		/// <summary>
		/// Holds the helpers shared by all states; each resolves the current gun from _SelectedTab
		/// on every call rather than caching it.
		/// </summary>
		class BaseState : LgNguiFsmState<BbhGunScreenFsm>
		{
			#region !-- General Stuff --!

			/// <summary>
			/// Counts owned guns that sit in neither slot, split by type. Rifles count as primary
			/// extras and shotguns as secondary extras; any other type only triggers a debug
			/// assert. Example: primary rifle A, secondary shotgun B and a spare rifle C give one
			/// primary extra, so bHaveExtraPrimary is true and bHaveExtraSecondary false.
			/// </summary>
			protected void CheckForExtraGuns()
			{
				// Both flags are cleared first so a recount never keeps a stale true.
				parentFsm.bHaveExtraPrimary = false;
				parentFsm.bHaveExtraSecondary = false;
				int _ExtraPrimaryTotal = 0;
				int _ExtraSecondaryTotal = 0;
				for (int i = 0; i < Bbh.CurrentPlayer.Guns.Count; ++i)
				{
					string uid = Bbh.CurrentPlayer.Guns[i].UniqueId;
					if ( (uid != Bbh.CurrentPlayer.PrimaryWeaponId) && (uid != Bbh.CurrentPlayer.SecondaryWeaponId) )
					{
						var info = GunData.GetGunById(uid);
						if (info.GunType == GunType.Rifle)
						{
							++_ExtraPrimaryTotal;
						} else if (info.GunType == GunType.Shotgun)
						{
							++_ExtraSecondaryTotal;
						} else
						{
							DebugAssert(false,"Add support for this GunType: "+info.GunType);
						}
					}
				}

				if (_ExtraPrimaryTotal > 0)
				{
					parentFsm.bHaveExtraPrimary = true;
				}
				if (_ExtraSecondaryTotal > 0)
				{
					parentFsm.bHaveExtraSecondary = true;
				}
			}

			/// <summary>
			/// Fills the screen for the gun in the selected tab: current stats, per-part max state,
			/// next-level previews, lock overlays, the upgrade-gun button and the gun level. An
			/// unknown tab only asserts and leaves gunId empty for the lookups that follow.
			/// </summary>
			protected void UpdateStats()
			{
				string gunId = string.Empty;
				switch(parentFsm._SelectedTab)
				{
					case GunTab.Primary:
					{
						gunId = Bbh.CurrentPlayer.PrimaryWeaponId;
					}
					break;
					case GunTab.Secondary:
					{
						gunId = Bbh.CurrentPlayer.SecondaryWeaponId;
					}
					break;
					default:
					{
						DebugAssert(false,"Add support for this GunTab type: "+parentFsm._SelectedTab);
					}
					break;
				}
				BbhGun.Gun gun = Bbh.CurrentPlayer.GetOurGunById(gunId);
				GunData.GunInfo gunData = GunData.GetGunById(gunId);

				// Damage is computed against one fixed case, a head hit on WhiteTail_Buck, so the
				// number shown is that case's value. PreviewStats compares against the same call.
				parentFsm._StatLabel_Damage.text = gun.CalcDamage(AnimalType.WhiteTail_Buck, HitColliderType.Head).ToString();
				// Multi-pellet guns get the pellet count appended: damage 25 with BulletsPerShot 8
				// reads "25x8".
				if (gunData.BulletsPerShot > 1)
				{
					parentFsm._StatLabel_Damage.text += "x"+gunData.BulletsPerShot;
				}
				parentFsm._StatLabel_AimSpeed.text = gun.Current_AimSpeed.ToString();
				parentFsm._StatLabel_FireRate.text = gun.Current_FireRate.ToString();
				parentFsm._StatLabel_Recoil.text = gun.Current_Recoil.ToString();
				parentFsm._StatLabel_ReloadSpeed.text = gun.Current_ReloadSpeed.ToString();
				parentFsm._StatLabel_Magazine.text = gun.Current_Magazine.ToString();

				// These six flags are reused below for the button roots, MaxLabel, preview labels,
				// lock overlays and the upgrade-gun button.
				bool actionmax = gun.IsPartAtMaxLevel(GunPartType.Action);
				bool barrelmax = gun.IsPartAtMaxLevel(GunPartType.Barrel);
				bool magazinemax = gun.IsPartAtMaxLevel(GunPartType.Magazine);
				bool sightmax = gun.IsPartAtMaxLevel(GunPartType.Sight);
				bool stockmax = gun.IsPartAtMaxLevel(GunPartType.Stock);
				bool triggermax = gun.IsPartAtMaxLevel(GunPartType.Trigger);

				// A maxed part has nothing left to buy, so its button group is hidden and its
				// MaxLabel is shown instead.
				parentFsm._PartContainer_Action.GameObjectFindChild("ButtonsRoot").SetActive(!actionmax);
				parentFsm._PartContainer_Barrel.GameObjectFindChild("ButtonsRoot").SetActive(!barrelmax);
				parentFsm._PartContainer_Magazine.GameObjectFindChild("ButtonsRoot").SetActive(!magazinemax);
				parentFsm._PartContainer_Sight.GameObjectFindChild("ButtonsRoot").SetActive(!sightmax);
				parentFsm._PartContainer_Stock.GameObjectFindChild("ButtonsRoot").SetActive(!stockmax);
				parentFsm._PartContainer_Trigger.GameObjectFindChild("ButtonsRoot").SetActive(!triggermax);

				parentFsm._PartContainer_Action.GameObjectFindChild("MaxLabel").SetActive(actionmax);
				// Part levels are zero-based, so a GetPartMaxLevel of 4 shows as level 5 followed
				// by the max label text.
				parentFsm._PartContainer_Action.GameObjectFindChild("MaxLabel").GetComponent<UILabel>().text = Bbh.Strings.Lookup("POPUPS_LVL")+" "+(gun.GetPartMaxLevel(GunPartType.Action)+1)+" "+Bbh.Strings.Lookup("GUN_MAX_LABEL");
				parentFsm._PartContainer_Barrel.GameObjectFindChild("MaxLabel").SetActive(barrelmax);
				parentFsm._PartContainer_Barrel.GameObjectFindChild("MaxLabel").GetComponent<UILabel>().text = Bbh.Strings.Lookup("POPUPS_LVL")+" "+(gun.GetPartMaxLevel(GunPartType.Barrel)+1)+" "+Bbh.Strings.Lookup("GUN_MAX_LABEL");
				parentFsm._PartContainer_Magazine.GameObjectFindChild("MaxLabel").SetActive(magazinemax);
				parentFsm._PartContainer_Magazine.GameObjectFindChild("MaxLabel").GetComponent<UILabel>().text = Bbh.Strings.Lookup("POPUPS_LVL")+" "+(gun.GetPartMaxLevel(GunPartType.Magazine)+1)+" "+Bbh.Strings.Lookup("GUN_MAX_LABEL");
				parentFsm._PartContainer_Sight.GameObjectFindChild("MaxLabel").SetActive(sightmax);
				parentFsm._PartContainer_Sight.GameObjectFindChild("MaxLabel").GetComponent<UILabel>().text = Bbh.Strings.Lookup("POPUPS_LVL")+" "+(gun.GetPartMaxLevel(GunPartType.Sight)+1)+" "+Bbh.Strings.Lookup("GUN_MAX_LABEL");
				parentFsm._PartContainer_Stock.GameObjectFindChild("MaxLabel").SetActive(stockmax);
				parentFsm._PartContainer_Stock.GameObjectFindChild("MaxLabel").GetComponent<UILabel>().text = Bbh.Strings.Lookup("POPUPS_LVL")+" "+(gun.GetPartMaxLevel(GunPartType.Stock)+1)+" "+Bbh.Strings.Lookup("GUN_MAX_LABEL");
				parentFsm._PartContainer_Trigger.GameObjectFindChild("MaxLabel").SetActive(triggermax);
				parentFsm._PartContainer_Trigger.GameObjectFindChild("MaxLabel").GetComponent<UILabel>().text = Bbh.Strings.Lookup("POPUPS_LVL")+" "+(gun.GetPartMaxLevel(GunPartType.Trigger)+1)+" "+Bbh.Strings.Lookup("GUN_MAX_LABEL");



				// Sets every currency button's Flash overlay to alpha 0 on each refresh, so a
				// flash started by an earlier click's Fade_Out ends up invisible.
				foreach(KeyValuePair<GunPartType,GameObject> kvp in parentFsm._PartsDict)
				{
					kvp.Value.GameObjectFindChild("AltCurrencyButton").GameObjectFindChild("Flash").GetComponent<AnimatedAlpha>().alpha = 0;
				}
				// Starts with an NGUI colour tag that has no closing tag, so the whole preview
				// line takes that colour.
				string previewIntro = "[66FF66]"+Bbh.Strings.Lookup("POPUPS_NEXTLVL")+" ";
				// Each stat is previewed against the one part that drives it here: barrel for
				// damage, sight for aim speed, trigger for fire rate, stock for recoil, action for
				// reload speed and magazine for magazine size.
				float previewDamage = gun.PreviewStatByPart(GunStatType.Damage,GunPartType.Barrel);
				float previewAimSpeed = gun.PreviewStatByPart(GunStatType.AimSpeed,GunPartType.Sight);
				float previewFireRate = gun.PreviewStatByPart(GunStatType.FireRate,GunPartType.Trigger);
				float previewRecoil = gun.PreviewStatByPart(GunStatType.Recoil,GunPartType.Stock);
				float previewReloadSpeed = gun.PreviewStatByPart(GunStatType.ReloadSpeed,GunPartType.Action);
				// The magazine preview is floored to a whole round count, so 7.9 shows as 7.
				int previewMagazine = Mathf.FloorToInt(gun.PreviewStatByPart(GunStatType.Magazine,GunPartType.Magazine));

				// A preview is hidden when its driving part is maxed, since there is no next level
				// to show.
				parentFsm._PreviewStatLabel_ReloadSpeed.gameObject.SetActive(!actionmax);
				parentFsm._PreviewStatLabel_Damage.gameObject.SetActive(!barrelmax);
				parentFsm._PreviewStatLabel_Magazine.gameObject.SetActive(!magazinemax);
				parentFsm._PreviewStatLabel_AimSpeed.gameObject.SetActive(!sightmax);
				parentFsm._PreviewStatLabel_Recoil.gameObject.SetActive(!stockmax);
				parentFsm._PreviewStatLabel_FireRate.gameObject.SetActive(!triggermax);

				parentFsm._PreviewStatLabel_Damage.text = previewIntro+previewDamage.ToString();
				if (gunData.BulletsPerShot > 1)
				{
					parentFsm._PreviewStatLabel_Damage.text += "x"+gunData.BulletsPerShot;
				}
				parentFsm._PreviewStatLabel_AimSpeed.text = previewIntro+previewAimSpeed.ToString();
				parentFsm._PreviewStatLabel_FireRate.text = previewIntro+previewFireRate.ToString();
				parentFsm._PreviewStatLabel_Recoil.text = previewIntro+previewRecoil.ToString();
				parentFsm._PreviewStatLabel_ReloadSpeed.text = previewIntro+previewReloadSpeed.ToString();
				parentFsm._PreviewStatLabel_Magazine.text = previewIntro+previewMagazine.ToString();

				// The Locked overlay is refreshed only for parts below max; for a maxed part it
				// keeps whatever state it already had.
				if (!actionmax)
				{
					var lockedAction = gun.IsPartLocked(GunPartType.Action);
					parentFsm._PartContainer_Action.GameObjectFindChild("Locked").SetActive(lockedAction);
				}
				if (!barrelmax)
				{
					var lockedBarrel = gun.IsPartLocked(GunPartType.Barrel);
					parentFsm._PartContainer_Barrel.GameObjectFindChild("Locked").SetActive(lockedBarrel);
				}
				if (!magazinemax)
				{
					var lockedMagazine = gun.IsPartLocked(GunPartType.Magazine);
					parentFsm._PartContainer_Magazine.GameObjectFindChild("Locked").SetActive(lockedMagazine);
				}
				if (!sightmax)
				{
					var lockedSight = gun.IsPartLocked(GunPartType.Sight);
					parentFsm._PartContainer_Sight.GameObjectFindChild("Locked").SetActive(lockedSight);
				}
				if (!stockmax)
				{
					var lockedStock = gun.IsPartLocked(GunPartType.Stock);
					parentFsm._PartContainer_Stock.GameObjectFindChild("Locked").SetActive(lockedStock);
				}
				if (!triggermax)
				{
					var lockedTrigger = gun.IsPartLocked(GunPartType.Trigger);
					parentFsm._PartContainer_Trigger.GameObjectFindChild("Locked").SetActive(lockedTrigger);
				}

				// The gun-level upgrade button appears only when all six parts are at their max
				// level; a single unmaxed part hides it.
				if (actionmax && barrelmax && magazinemax && sightmax && stockmax && triggermax)
				{
					parentFsm._UpgradeGunButton.SetActive(true);
				} else
				{
					parentFsm._UpgradeGunButton.SetActive(false);
				}

				// Gun_Level is zero-based, so level 0 displays as 1.
				parentFsm._GunLevelLabel.text = gunData.GunType.ToString() + " " + Bbh.Strings.Lookup("POPUPS_LVL") + " " + (gun.Gun_Level+1);
			}

			/// <summary>
			/// Shows on the main stat labels what all six stats would become if the given part were
			/// upgraded. Only labels whose preview differs from the current value are overwritten
			/// and the rest keep their text; calling UpdateStats restores them all.
			/// </summary>
			protected void PreviewStats(GunPartType part)
			{
				string gunId = string.Empty;
				switch(parentFsm._SelectedTab)
				{
					case GunTab.Primary:
					{
						gunId = Bbh.CurrentPlayer.PrimaryWeaponId;
					}
					break;
					case GunTab.Secondary:
					{
						gunId = Bbh.CurrentPlayer.SecondaryWeaponId;
					}
					break;
					default:
					{
						DebugAssert(false,"Add support for this GunTab type: "+parentFsm._SelectedTab);
					}
					break;
				}
				BbhGun.Gun gun = Bbh.CurrentPlayer.GetOurGunById(gunId);
				GunData.GunInfo gunData = GunData.GetGunById(gunId);

				// This intro puts the space before the localised text, which differs from the one
				// UpdateStats builds.
				string previewIntro = "[66FF66] "+Bbh.Strings.Lookup("POPUPS_NEXTLVL");
				float previewDamage = gun.PreviewStatByPart(GunStatType.Damage,part);
				float previewAimSpeed = gun.PreviewStatByPart(GunStatType.AimSpeed,part);
				float previewFireRate = gun.PreviewStatByPart(GunStatType.FireRate,part);
				float previewRecoil = gun.PreviewStatByPart(GunStatType.Recoil,part);
				float previewReloadSpeed = gun.PreviewStatByPart(GunStatType.ReloadSpeed,part);
				int previewMagazine = Mathf.FloorToInt(gun.PreviewStatByPart(GunStatType.Magazine,part));


				// An exact float comparison against the same reference damage case as UpdateStats.
				// Equal values, such as 40 and 40, leave the label untouched.
				if (previewDamage != gun.CalcDamage(AnimalType.WhiteTail_Buck, HitColliderType.Head))
				{
					parentFsm._StatLabel_Damage.text = previewIntro+previewDamage.ToString();
					if (gunData.BulletsPerShot > 1)
					{
						parentFsm._StatLabel_Damage.text += "x"+gunData.BulletsPerShot;
					}
				}
				if (previewAimSpeed != gun.Current_AimSpeed)
				{
					parentFsm._StatLabel_AimSpeed.text = previewIntro+previewAimSpeed.ToString();
				}
				if (previewFireRate != gun.Current_FireRate) 
				{
					parentFsm._StatLabel_FireRate.text = previewIntro + previewFireRate.ToString();
				}
				if (previewRecoil != gun.Current_Recoil)
				{
					parentFsm._StatLabel_Recoil.text = previewIntro+previewRecoil.ToString();
				}
				if (previewReloadSpeed != gun.Current_ReloadSpeed)
				{
					parentFsm._StatLabel_ReloadSpeed.text = previewIntro+previewReloadSpeed.ToString();
				}
				if (previewMagazine != gun.Current_Magazine)
				{
					parentFsm._StatLabel_Magazine.text = previewIntro+previewMagazine.ToString();
				}
			}

			/// <summary>
			/// Writes each part container's currency-button text (jug cost) and title (one-based
			/// part level) for the selected gun, then reapplies the gun to its model if the model
			/// exists. It also reactivates every AltCurrencyButton, which brings back buttons the
			/// tutorial hides when they are clicked.
			/// </summary>
			protected void UpdateParts()
			{	
				GunSetupHelper helper = null;
				string gunId = string.Empty;
				switch(parentFsm._SelectedTab)
				{
					case GunTab.Primary:
					{
						gunId = Bbh.CurrentPlayer.PrimaryWeaponId;
						// helper stays null while the model has not been built yet, for example
						// before the shared bundle loads; the labels are still updated and only
						// the SetupGun call is skipped.
						if (parentFsm._Gun_Primary)
						{
							helper = parentFsm._Gun_Primary.GetComponent<GunSetupHelper>();
						}
					}
					break;
					case GunTab.Secondary:
					{
						gunId = Bbh.CurrentPlayer.SecondaryWeaponId;
						if (parentFsm._Gun_Secondary)
						{
							helper = parentFsm._Gun_Secondary.GetComponent<GunSetupHelper>();
						}
					}
					break;
					default:
					{
						DebugAssert(false,"Add support for this GunTab type: "+parentFsm._SelectedTab);
					}
					break;
				}
				BbhGun.Gun gun = Bbh.CurrentPlayer.GetOurGunById(gunId);
				GunData.GunInfo gunData = GunData.GetGunById(gunId);


				string labelStr = string.Empty;
				string labelJugs = string.Empty;

				string upgradeIntro = Bbh.Strings.Lookup("POPUPS_UPGRADE")+" ";
				int yourJugs = Bbh.Server.Jugs;
				int hardCurrencyCost = 0;
				string jugsStr = "[22FF22]";
				bool canAfford = false;

				// Each part's cost comes from GetJugsNeededForUpgradeByType. A cost of 15 gives a
				// button label made of the POPUPS_UPGRADE string, a space and "15".
				hardCurrencyCost = gun.GetJugsNeededForUpgradeByType(GunPartType.Stock);
				canAfford = yourJugs >= hardCurrencyCost;
				parentFsm._PartContainer_Stock.GameObjectFindChild("AltCurrencyButton").SetActive(true);
				parentFsm._PartContainer_Stock.GameObjectFindChild("AltCurrencyButton").GameObjectFindChild("Label").GetComponent<UILabel>().text = upgradeIntro + hardCurrencyCost.ToString();
				labelStr = yourJugs.ToString();
				if (labelStr != "0")
				{
					labelStr = jugsStr + labelStr;
				}
				labelJugs = hardCurrencyCost.ToString();

				hardCurrencyCost = gun.GetJugsNeededForUpgradeByType(GunPartType.Action);
				canAfford = yourJugs >= hardCurrencyCost;
				parentFsm._PartContainer_Action.GameObjectFindChild("AltCurrencyButton").SetActive(true);
				parentFsm._PartContainer_Action.GameObjectFindChild("AltCurrencyButton").GameObjectFindChild("Label").GetComponent<UILabel>().text = upgradeIntro + hardCurrencyCost.ToString();
				labelStr = yourJugs.ToString();
				if (labelStr != "0")
				{
					labelStr = jugsStr + labelStr;
				}
				labelJugs = hardCurrencyCost.ToString();

				hardCurrencyCost = gun.GetJugsNeededForUpgradeByType(GunPartType.Trigger);
				canAfford = yourJugs >= hardCurrencyCost;
				parentFsm._PartContainer_Trigger.GameObjectFindChild("AltCurrencyButton").SetActive(true);
				parentFsm._PartContainer_Trigger.GameObjectFindChild("AltCurrencyButton").GameObjectFindChild("Label").GetComponent<UILabel>().text = upgradeIntro + hardCurrencyCost.ToString();
				labelStr = yourJugs.ToString();
				if (labelStr != "0")
				{
					labelStr = jugsStr + labelStr;
				}
				labelJugs = hardCurrencyCost.ToString();

				hardCurrencyCost = gun.GetJugsNeededForUpgradeByType(GunPartType.Barrel);
				canAfford = yourJugs >= hardCurrencyCost;
				parentFsm._PartContainer_Barrel.GameObjectFindChild("AltCurrencyButton").SetActive(true);
				parentFsm._PartContainer_Barrel.GameObjectFindChild("AltCurrencyButton").GameObjectFindChild("Label").GetComponent<UILabel>().text = upgradeIntro + hardCurrencyCost.ToString();
				labelStr = yourJugs.ToString();
				if (labelStr != "0")
				{
					labelStr = jugsStr + labelStr;
				}
				labelJugs = hardCurrencyCost.ToString();

				hardCurrencyCost = gun.GetJugsNeededForUpgradeByType(GunPartType.Sight);
				canAfford = yourJugs >= hardCurrencyCost;
				parentFsm._PartContainer_Sight.GameObjectFindChild("AltCurrencyButton").SetActive(true);
				parentFsm._PartContainer_Sight.GameObjectFindChild("AltCurrencyButton").GameObjectFindChild("Label").GetComponent<UILabel>().text = upgradeIntro + hardCurrencyCost.ToString();
				labelStr = yourJugs.ToString();
				if (labelStr != "0")
				{
					labelStr = jugsStr + labelStr;
				}
				labelJugs = hardCurrencyCost.ToString();

				hardCurrencyCost = gun.GetJugsNeededForUpgradeByType(GunPartType.Magazine);
				canAfford = yourJugs >= hardCurrencyCost;
				parentFsm._PartContainer_Magazine.GameObjectFindChild("AltCurrencyButton").SetActive(true);
				parentFsm._PartContainer_Magazine.GameObjectFindChild("AltCurrencyButton").GameObjectFindChild("Label").GetComponent<UILabel>().text = upgradeIntro + hardCurrencyCost.ToString();
				labelStr = yourJugs.ToString();
				if (labelStr != "0")
				{
					labelStr = jugsStr + labelStr;
				}
				labelJugs = hardCurrencyCost.ToString();




                // Titles combine the enum name, the localised level word and the zero-based part
                // level plus one; a Stock part at level 2 reads as Stock, the level word, then 3.
                string endStr = string.Empty;
				endStr = (gun.GetPartLevelByType(GunPartType.Stock)+1).ToString();
				parentFsm._PartContainer_Stock.GameObjectFindChild("PartTitleLabel").GetComponent<UILabel>().text = GunPartType.Stock.ToString() + " " + Bbh.Strings.Lookup("POPUPS_LVL")+ " "+endStr;
				endStr = (gun.GetPartLevelByType(GunPartType.Action)+1).ToString();
				parentFsm._PartContainer_Action.GameObjectFindChild("PartTitleLabel").GetComponent<UILabel>().text = GunPartType.Action.ToString()+ " "+Bbh.Strings.Lookup("POPUPS_LVL")+" "+endStr;
				endStr = (gun.GetPartLevelByType(GunPartType.Trigger)+1).ToString();
				parentFsm._PartContainer_Trigger.GameObjectFindChild("PartTitleLabel").GetComponent<UILabel>().text = GunPartType.Trigger.ToString()+" "+Bbh.Strings.Lookup("POPUPS_LVL")+" "+endStr;
				endStr = (gun.GetPartLevelByType(GunPartType.Barrel)+1).ToString();
				parentFsm._PartContainer_Barrel.GameObjectFindChild("PartTitleLabel").GetComponent<UILabel>().text = GunPartType.Barrel.ToString()+" "+Bbh.Strings.Lookup("POPUPS_LVL")+" "+endStr;
				endStr = (gun.GetPartLevelByType(GunPartType.Sight)+1).ToString();
				parentFsm._PartContainer_Sight.GameObjectFindChild("PartTitleLabel").GetComponent<UILabel>().text = GunPartType.Sight.ToString()+" "+Bbh.Strings.Lookup("POPUPS_LVL")+" "+endStr;
				endStr = (gun.GetPartLevelByType(GunPartType.Magazine)+1).ToString();
				parentFsm._PartContainer_Magazine.GameObjectFindChild("PartTitleLabel").GetComponent<UILabel>().text = GunPartType.Magazine.ToString()+" "+Bbh.Strings.Lookup("POPUPS_LVL")+" "+endStr;

				// Passes the refreshed gun to the model's GunSetupHelper, the same call SetGuns
				// makes right after building a model.
				if (helper != null)
				{
					helper.SetupGun(gun);
				}
			}

			/// <summary>
			/// Switches the visible tab. _SelectedTab is written first because UpdateStats and
			/// UpdateParts read it. Clearing _bHaveSetGuns at the end makes the next SetGuns call
			/// rebuild both models.
			/// </summary>
			protected void ChangeTabs(GunTab tab)
			{
				parentFsm._SelectedTab = tab;

				string gunId = string.Empty;
				bool t1on = false;
				bool t2on = false;
				switch(tab)
				{
					case GunTab.Primary:
					{
						gunId = Bbh.CurrentPlayer.PrimaryWeaponId;
						t1on = true;
					}
					break;
					case GunTab.Secondary:
					{
						gunId = Bbh.CurrentPlayer.SecondaryWeaponId;
						t2on = true;
					}
					break;
					default:
					{
						DebugAssert(false,"Add support for this tab type: "+tab);
					}
					break;
				}
				BbhGun.Gun gun = Bbh.CurrentPlayer.GetOurGunById(gunId);
				GunData.GunInfo gunData = GunData.GetGunById(gunId);

				// Both gun roots go back to identity rotation, so whichever tab becomes visible
				// starts with its gun unrotated.
				parentFsm._PrimaryStuff.GameObjectFindChild("RifleGunRoot").transform.localRotation = Quaternion.identity;
				parentFsm._SecondaryStuff.GameObjectFindChild("ShotgunGunRoot").transform.localRotation = Quaternion.identity;

				// Exactly one of t1on and t2on is true for a known tab, so one overlay and one
				// stuff root stay active. An unknown tab turns both off.
				parentFsm._PrimaryTabButton.GameObjectFindChild("Overlay").SetActive(t1on);
				parentFsm._PrimaryStuff.SetActive(t1on);

				parentFsm._SecondaryTabButton.GameObjectFindChild("Overlay").SetActive(t2on);
				parentFsm._SecondaryStuff.SetActive(t2on);


				UpdateStats();
				UpdateParts();
				parentFsm._bHaveSetGuns = false;
			}
			/// <summary>
			/// Polled every frame by IdleState and the tutorial. It does nothing once _bHaveSetGuns
			/// is true. Until the shared hunt bundle is loaded it only shows the spinner and
			/// retries next frame. Once loaded, it rebuilds a model for each non-empty slot and
			/// gives it to the helper FSM.
			/// </summary>
			protected void SetGuns()
			{
				if (!parentFsm._bHaveSetGuns)
				{
					if (BundleManager.IsBundleLoaded("BundleName_SharedHuntStuff"))
					{
						// The flag is set before building, so a slot with an empty id counts as
						// done and is not retried each frame.
						parentFsm._bHaveSetGuns = true;
						parentFsm._LoadingSpinner.SetActive(false);

						//primary
						if (parentFsm._Gun_Primary != null)
						{
							// DestroyImmediate removes the old model at once rather than at frame
							// end, so it never sits beside its replacement under the same root.
							GameObject.DestroyImmediate(parentFsm._Gun_Primary);
							parentFsm._Gun_Primary = null;
						}
						GunData.GunInfo primaryInfo = null;
						UnityEngine.Object primaryGunPrefabReference = null;
						if (!String.IsNullOrEmpty(Bbh.CurrentPlayer.PrimaryWeaponId))
						{
							primaryInfo = GunData.GetGunById(Bbh.CurrentPlayer.PrimaryWeaponId);
							// The prefab name comes from the gun's GunData entry and is loaded
							// from the same shared bundle whose presence was checked above.
							primaryGunPrefabReference = AssetManager.LoadObjectFromAssetBundle("BundleName_SharedHuntStuff",primaryInfo.PrefabName,typeof(GameObject));
							parentFsm._Gun_Primary = AssetManager.InstantiatePrefab(primaryGunPrefabReference);
							// NGUITools.SetLayer applies the layer to the model and all its
							// children, matching the layer InitState gives the gun roots.
							NGUITools.SetLayer(parentFsm._Gun_Primary,LayerMask.NameToLayer("GunScreen_Gun"));
							parentFsm._Gun_Primary.transform.parent = parentFsm._PrimaryGun_Root.transform;
							// Identity local transform places the model exactly at its root's
							// origin, rotation and scale.
							parentFsm._Gun_Primary.transform.localPosition = Vector3.zero;
							parentFsm._Gun_Primary.transform.localRotation = Quaternion.identity;
							parentFsm._Gun_Primary.transform.localScale = Vector3.one;
							// The helper FSM's reference has to be replaced on every rebuild
							// because the previous model was just destroyed.
							parentFsm._HelperFsm._Gun_Primary = parentFsm._Gun_Primary;
							if (!String.IsNullOrEmpty(Bbh.CurrentPlayer.PrimaryWeaponId))
							{
								var primaryGunSetupHelper = parentFsm._Gun_Primary.GetComponent<GunSetupHelper>();
								if (primaryGunSetupHelper != null)
								{
									primaryGunSetupHelper.SetupGun(Bbh.CurrentPlayer.GetOurGunById(Bbh.CurrentPlayer.PrimaryWeaponId));
								}
							}
						}


						//secondary
						if (parentFsm._Gun_Secondary != null)
						{
							GameObject.DestroyImmediate(parentFsm._Gun_Secondary);
							parentFsm._Gun_Secondary = null;
						}
						if (!String.IsNullOrEmpty(Bbh.CurrentPlayer.SecondaryWeaponId))
						{
							// The primaryInfo and primaryGunPrefabReference locals are reused here
							// and now carry the secondary slot's data; the model goes under the
							// shotgun root.
							primaryInfo = GunData.GetGunById(Bbh.CurrentPlayer.SecondaryWeaponId);
							primaryGunPrefabReference = AssetManager.LoadObjectFromAssetBundle("BundleName_SharedHuntStuff",primaryInfo.PrefabName,typeof(GameObject));
							parentFsm._Gun_Secondary = AssetManager.InstantiatePrefab(primaryGunPrefabReference);
							NGUITools.SetLayer(parentFsm._Gun_Secondary,LayerMask.NameToLayer("GunScreen_Gun"));
							parentFsm._Gun_Secondary.transform.parent = parentFsm._Shotgun_Economy_Root.transform;
							parentFsm._Gun_Secondary.transform.localPosition = Vector3.zero;
							parentFsm._Gun_Secondary.transform.localRotation = Quaternion.identity;
							parentFsm._Gun_Secondary.transform.localScale = Vector3.one;
							parentFsm._HelperFsm._Gun_Secondary = parentFsm._Gun_Secondary;
							if (!String.IsNullOrEmpty(Bbh.CurrentPlayer.SecondaryWeaponId))
							{
								var primaryGunSetupHelper = parentFsm._Gun_Secondary.GetComponent<GunSetupHelper>();
								if (primaryGunSetupHelper != null)
								{
									primaryGunSetupHelper.SetupGun(Bbh.CurrentPlayer.GetOurGunById(Bbh.CurrentPlayer.SecondaryWeaponId));
								}
							}
						}
					} else
					{
						// Keeps the spinner visible until a later frame finds the bundle loaded.
						parentFsm._LoadingSpinner.SetActive(true);
					}
				}
			}

			#endregion
		}

		#endregion
		#region !-- InitState --!

		/// <summary>
		/// Runs once per screen instance to build everything the other states use, then moves
		/// straight to AnimatingInState.
		/// </summary>
		class InitState : BaseState
		{
			/// <summary>
			/// The prefab is instantiated under the main UI screen root with an identity local
			/// transform, and every widget is then found by its fixed UID. Labels, containers and
			/// the parts dictionary must all be set before the first UpdateStats and UpdateParts,
			/// which run inside ChangeTabs further down.
			/// </summary>
			protected override void EnterState ()
			{
				base.EnterState ();
				#region !-- Init Stuff --!

				UnityEngine.Object prefabReference = AssetManager.LoadObjectFromAssetBundle("GuiMainBundle","GunScreen",typeof(GameObject));

				GameObject go = AssetManager.InstantiatePrefab(prefabReference);
				go.transform.parent = BbhMainFsm._UiScreenRoot.transform;
				go.transform.localPosition = Vector3.zero;
				go.transform.localRotation = Quaternion.identity;
				go.transform.localScale = Vector3.one;

				// The whole prefab is put on GUI_Tutorial first. Later calls move subtrees (gun
				// roots to GunScreen_Gun, the prompt and effects to GUI_Engine); because SetLayer
				// is recursive, running the whole-tree call last would undo those overrides.
				int layerToUse = LayerMask.NameToLayer("GUI_Tutorial");
				NGUITools.SetLayer(go,layerToUse);
				layerToUse = LayerMask.NameToLayer("GunScreen_Gun");

				parentFsm._MainPrefab = AssetManager.FindGameObjectByUID(1426690964);
				parentFsm._MainRoot = AssetManager.FindGameObjectByUID(1426690965);
				// The panel is moved 3000 units down before AnimatingInState plays Slide_Bottom_In
				// on it.
				parentFsm._MainRoot.transform.localPosition = new Vector3(0,-3000,0);

				parentFsm._Fade = AssetManager.FindGameObjectByUID(1426707413);
				// Starts fully transparent; AnimatingInState fades it in.
				parentFsm._Fade.GetComponent<AnimatedAlpha>().alpha = 0;
				parentFsm._CloseButton = AssetManager.FindGameObjectByUID(1426690967);
				parentFsm._SecondaryTabButton = AssetManager.FindGameObjectByUID(1426707411);
				parentFsm._PrimaryTabButton = AssetManager.FindGameObjectByUID(1426707412);

				parentFsm._StatLabel_Damage = AssetManager.FindGameObjectByUID(1426707396).GetComponent<UILabel>();
				parentFsm._StatLabel_AimSpeed = AssetManager.FindGameObjectByUID(1426707397).GetComponent<UILabel>();
				parentFsm._StatLabel_FireRate = AssetManager.FindGameObjectByUID(1426707398).GetComponent<UILabel>();
				parentFsm._StatLabel_Recoil = AssetManager.FindGameObjectByUID(1426707399).GetComponent<UILabel>();
				parentFsm._StatLabel_ReloadSpeed = AssetManager.FindGameObjectByUID(1426707400).GetComponent<UILabel>();
				parentFsm._StatLabel_Magazine = AssetManager.FindGameObjectByUID(1426707401).GetComponent<UILabel>();

				parentFsm._GunLevelLabel = AssetManager.FindGameObjectByUID(1431552705).GetComponent<UILabel>();

				parentFsm._LoadingSpinner = AssetManager.FindGameObjectByUID(1435614033);

				parentFsm._PrimaryGun_Root = AssetManager.FindGameObjectByUID(1435613156);
				parentFsm._Shotgun_Economy_Root = AssetManager.FindGameObjectByUID(1435615648);

				parentFsm._SecondaryStuff = AssetManager.FindGameObjectByUID(1426707402);
				parentFsm._PrimaryStuff = AssetManager.FindGameObjectByUID(1426707403);
				// Only the two gun root subtrees get the GunScreen_Gun layer, and SetGuns gives
				// each new model the same layer.
				NGUITools.SetLayer(parentFsm._SecondaryStuff.GameObjectFindChild("ShotgunGunRoot"),layerToUse);
				NGUITools.SetLayer(parentFsm._PrimaryStuff.GameObjectFindChild("RifleGunRoot"),layerToUse);


				parentFsm._PartContainer_Stock = AssetManager.FindGameObjectByUID(1426707407);
				parentFsm._PartContainer_Action = AssetManager.FindGameObjectByUID(1426707404);
				parentFsm._PartContainer_Trigger = AssetManager.FindGameObjectByUID(1426707408);
				parentFsm._PartContainer_Barrel = AssetManager.FindGameObjectByUID(1426707405);
				parentFsm._PartContainer_Sight = AssetManager.FindGameObjectByUID(1426707406);
				parentFsm._PartContainer_Magazine = AssetManager.FindGameObjectByUID(1426707409);

				parentFsm._ViewUpgradeBg = AssetManager.FindGameObjectByUID(1435695777);
				// Hidden until a part is viewed for upgrade.
				parentFsm._ViewUpgradeBg.GetComponent<AnimatedAlpha>().alpha = 0f;

				parentFsm._Prompt_Root = AssetManager.FindGameObjectByUID(1435700954);
				// Kept inactive until PurchaseUpgradeState or the tutorial shows it.
				parentFsm._Prompt_Root.SetActive(false);
				parentFsm._Prompt_TitleLabel = AssetManager.FindGameObjectByUID(1435700955).GetComponent<UILabel>();
				parentFsm._Prompt_MessageLabel = AssetManager.FindGameObjectByUID(1435700956).GetComponent<UILabel>();
				parentFsm._Prompt_Button1 = AssetManager.FindGameObjectByUID(1435700957);
				parentFsm._Prompt_Button2 = AssetManager.FindGameObjectByUID(1435700958);

				layerToUse = LayerMask.NameToLayer("GUI_Engine");
				NGUITools.SetLayer(parentFsm._Prompt_Root,layerToUse);


				parentFsm._UpgradeEffect1 = AssetManager.FindGameObjectByUID(1435713501).GetComponent<ParticleSystem>();
				parentFsm._UpgradeEffect2 = AssetManager.FindGameObjectByUID(1435713500).GetComponent<ParticleSystem>();

				layerToUse = LayerMask.NameToLayer("GUI_Engine");
				NGUITools.SetLayer(parentFsm._UpgradeEffect1.gameObject,layerToUse);
				NGUITools.SetLayer(parentFsm._UpgradeEffect2.gameObject,layerToUse);

				// Each preview label is the PreviewLabel child of the part that drives that stat,
				// matching the stat-to-part pairing used in UpdateStats.
				parentFsm._PreviewStatLabel_Damage = parentFsm._PartContainer_Barrel.GameObjectFindChild("PreviewLabel").GetComponent<UILabel>();
				parentFsm._PreviewStatLabel_AimSpeed = parentFsm._PartContainer_Sight.GameObjectFindChild("PreviewLabel").GetComponent<UILabel>();
				parentFsm._PreviewStatLabel_FireRate = parentFsm._PartContainer_Trigger.GameObjectFindChild("PreviewLabel").GetComponent<UILabel>();
				parentFsm._PreviewStatLabel_Recoil = parentFsm._PartContainer_Stock.GameObjectFindChild("PreviewLabel").GetComponent<UILabel>();
				parentFsm._PreviewStatLabel_ReloadSpeed = parentFsm._PartContainer_Action.GameObjectFindChild("PreviewLabel").GetComponent<UILabel>();
				parentFsm._PreviewStatLabel_Magazine = parentFsm._PartContainer_Magazine.GameObjectFindChild("PreviewLabel").GetComponent<UILabel>();

				// _PartsDict belongs to this instance and InitState runs once per instance, so
				// each of the six keys is added once.
				parentFsm._PartsDict.Add(GunPartType.Stock,parentFsm._PartContainer_Stock);
				parentFsm._PartsDict.Add(GunPartType.Action,parentFsm._PartContainer_Action);
				parentFsm._PartsDict.Add(GunPartType.Trigger,parentFsm._PartContainer_Trigger);
				parentFsm._PartsDict.Add(GunPartType.Barrel,parentFsm._PartContainer_Barrel);
				parentFsm._PartsDict.Add(GunPartType.Sight,parentFsm._PartContainer_Sight);
				parentFsm._PartsDict.Add(GunPartType.Magazine,parentFsm._PartContainer_Magazine);

				parentFsm._UpgradeGunButton = AssetManager.FindGameObjectByUID(1431547371);
				parentFsm._Hover_Root = AssetManager.FindGameObjectByUID(1431547370);
				// The hover popup starts transparent; SetPopup raises its alpha to 1 while a
				// button is hovered.
				parentFsm._Hover_Root.GetComponent<AnimatedAlpha>().alpha = 0;
				parentFsm._Hover_TitleLabel = parentFsm._Hover_Root.GameObjectFindChild("TitleLabel").GetComponent<UILabel>();
				parentFsm._Hover_DescriptionLabel = parentFsm._Hover_Root.GameObjectFindChild("DescriptionLabel").GetComponent<UILabel>();
				parentFsm._Hover_MaxLevelsLabel = parentFsm._Hover_Root.GameObjectFindChild("MaxLevelsLabel").GetComponent<UILabel>();
				parentFsm._Hover_CostLabel = parentFsm._Hover_Root.GameObjectFindChild("CostLabel").GetComponent<UILabel>();
				parentFsm._Hover_Bg = parentFsm._Hover_Root.GameObjectFindChild("Bg").GetComponent<UISprite>();
                
				// The spare-gun flags are computed before any tab logic. ChangeTabs(Primary) then
				// performs the first full label refresh and sets the initial tab.
				CheckForExtraGuns();
				ChangeTabs(GunTab.Primary);

				bool haveprim = false;
				bool havesec = false;
				// A tab button is shown only when its slot has a weapon id; an empty id hides that
				// tab.
				if (!string.IsNullOrEmpty(Bbh.CurrentPlayer.PrimaryWeaponId))
				{
					haveprim = true;
				}
				if (!string.IsNullOrEmpty(Bbh.CurrentPlayer.SecondaryWeaponId))
				{
					havesec = true;
				}
				parentFsm._PrimaryTabButton.SetActive(haveprim);
				parentFsm._SecondaryTabButton.SetActive(havesec);

				#endregion
				#region !-- Helper Fsm --!

				// The helper FSM is created after ChangeTabs. It only has to exist before the
				// first SetGuns, which runs in IdleState's FrameUpdate and assigns the models to
				// it.
				parentFsm._HelperFsm = new GunScreenHelperFsm(parentFsm);
				parentFsm._HelperFsm._PrimaryStuff = parentFsm._PrimaryStuff;
				parentFsm._HelperFsm._SecondaryStuff = parentFsm._SecondaryStuff;
				parentFsm._HelperFsm._ViewUpgradeBg = parentFsm._ViewUpgradeBg;

				#endregion
				#region !-- InventorySelectiong --!

				parentFsm._GunSelector_Root = AssetManager.FindGameObjectByUID(1436300598);
				parentFsm._GunSelector_Root.SetActive(false);
				parentFsm._GunSelector_BackCollider = AssetManager.FindGameObjectByUID(1436300599);
				parentFsm._GunSelector_Scrollview = AssetManager.FindGameObjectByUID(1436300600);
				parentFsm._GunSelector_Template = AssetManager.FindGameObjectByUID(1436300601);
				// SelectGunState takes its selector rows from this pool, built on the selector
				// template; Destroy tears the pool down.
				parentFsm._GunSelector_Pool = new LgGameObjectPool("SelectorPool",parentFsm._GunSelector_Template,false,10,100);
				#endregion
				SwapState(new AnimatingInState());
			}
		}

		#endregion
		#region !-- AnimatingInState --!

		/// <summary>
		/// Starts the entry animations and passes straight on to IdleState; the first-visit popups
		/// are chosen in its exit.
		/// </summary>
		class AnimatingInState : BaseState
		{
			protected override void EnterState ()
			{
				// The hunt map is blurred only when it exists and no hunt preview is open;
				// AnimatingOutState checks the same condition to unblur it.
				if ( (Bbh.HuntMapScreenFsm != null) && (Bbh.HuntPreviewFsm == null) )
				{
					Bbh.HuntMapScreenFsm.Blur(true);
				}
				AnimationManager.PlayAnimation(parentFsm._MainRoot,BbhGuiAnimBank.Animations.Slide_Bottom_In,false,false);
				AnimationManager.PlayAnimation(parentFsm._Fade,BbhGuiAnimBank.Animations.Fade_In,false,false);
				SwapState(new IdleState());
			}
			/// <summary>
			/// Picks at most one first-time event, in priority order: the requested tutorial, then
			/// the first-visit popup, then the popup for a visit with more than one owned gun. Each
			/// one-time flag is set before its popup so it shows only once. Example: a later visit
			/// with two guns and FirstWeaponScreenWithShotgun unset shows the UPGRADE10 popup.
			/// </summary>
			protected override void ExitState ()
			{
				if (parentFsm._bShowTutorial && !Bbh.PlayerProgression.HasEverHappened(BbhPlayerProgressionFsm.OneTimeEvent.WeaponScreenTutorial))
				{
					SwapState(new WeaponUpgradeTutorialState());
				} else if (!Bbh.PlayerProgression.HasEverHappened(BbhPlayerProgressionFsm.OneTimeEvent.FirstWeaponScreen))
				{
					Bbh.PlayerProgression.SetHasHappened(BbhPlayerProgressionFsm.OneTimeEvent.FirstWeaponScreen);
					BbhCharacterPopupFsm.Create(CharacterType.Pappy,Bbh.Strings.Lookup("TITLE_PAPPY"),Bbh.Strings.Lookup("ST_PAPPY_JUGS1"),Bbh.Strings.Lookup("OK"), string.Empty, _Delay:0.25f);
				} else if (!Bbh.PlayerProgression.HasEverHappened(BbhPlayerProgressionFsm.OneTimeEvent.FirstWeaponScreenWithShotgun) && (Bbh.CurrentPlayer.Guns.Count > 1) )
				{
					Bbh.PlayerProgression.SetHasHappened(BbhPlayerProgressionFsm.OneTimeEvent.FirstWeaponScreenWithShotgun);
					BbhCharacterPopupFsm.Create(CharacterType.Pappy,Bbh.Strings.Lookup("TITLE_PAPPY"),Bbh.Strings.Lookup("ST_PAPPY_UPGRADE10"),Bbh.Strings.Lookup("OK"), string.Empty, _Delay:0.25f);
				}
			}
		}

		#endregion
		#region !-- IdleState --!

		/// <summary>
		/// The normal interactive state. A new instance is created on each return, so its flags
		/// start fresh every time.
		/// </summary>
		class IdleState : BaseState
		{
			/// <summary>
			/// Set when a part purchase starts so further clicks are ignored before the swap
			/// completes; a fresh IdleState starts with it false.
			/// </summary>
			bool bBlockInteraction = false;
			bool bShowingPopup = false;
			/// <summary>
			/// The button the hover popup is anchored to; PopupPosition follows it each frame.
			/// </summary>
			GameObject _CurrentQuestHoverGo;
			/// <summary>
			/// Width used to keep the hover popup on screen, taken as 95% of the fade sprite's
			/// width and floored: 1280 gives 1216.
			/// </summary>
			int screenWidth;

			/// <summary>
			/// Refreshes all labels on every entry, so changes made by a purchase or a weapon swap
			/// show on return, then wires the buttons.
			/// </summary>
			protected override void EnterState ()
			{			
				screenWidth = Mathf.FloorToInt(parentFsm._Fade.GameObjectFindChild("Sprite").GetComponent<UISprite>().width * 0.95f);

				UpdateStats();
				UpdateParts();

				SetClickHandler(parentFsm._CloseButton,ClickedButton_Close);
				foreach(KeyValuePair<GunPartType,GameObject> kvp in parentFsm._PartsDict)
				{
					// Every part's currency button shares one click handler, which uses _PartsDict
					// to work out which part was clicked.
					SetClickHandler(kvp.Value.GameObjectFindChild("AltCurrencyButton"),ClickedButton_Upgrade);
					SetHoverHandler(kvp.Value.GameObjectFindChild("AltCurrencyButton"),HoverButton_Upgrade);
				}
				SetClickHandler(parentFsm._SecondaryTabButton,ClickedButton_Tab);
				SetClickHandler(parentFsm._PrimaryTabButton,ClickedButton_Tab);
				SetClickHandler(parentFsm._UpgradeGunButton,ClickButton_UpgradeGun);
				SetHoverHandler(parentFsm._UpgradeGunButton,HoverButton_UpgradeGun);
			}

			/// <summary>
			/// Plays the click sound and shows a character popup with two store strings joined by a
			/// newline.
			/// </summary>
			void ClickButton_UpgradeGun(GameObject go)
			{
				if (!bBlockInteraction)
				{
					Bbh.SoundPlayer.ButtonClick();
					BbhCharacterPopupFsm.Create(CharacterType.Ranger01,Bbh.Strings.Lookup("TITLE_RANGERSARAH"),Bbh.Strings.Lookup("ST_RANGERSARAH_STORE1")+"\n"+Bbh.Strings.Lookup("ST_RANGERSARAH_STORE2"),Bbh.Strings.Lookup("OK"), string.Empty, _Delay:0.25f);

				}
			}
			/// <summary>
			/// Hovering shows the popup anchored to the button; leaving hides it.
			/// </summary>
			void HoverButton_UpgradeGun(GameObject go, bool hover)
			{
				if (hover)
				{
					SetPopup(true,go);
				} else
				{
					SetPopup(false,null);
				}
			}


			/// <summary>
			/// Tabs are told apart by instance ID. Clicking the other tab switches to it; clicking
			/// the current tab opens the selector only if a spare gun of that type exists. Example:
			/// on Primary with bHaveExtraPrimary true, a Primary click enters
			/// SelectGunState(Primary).
			/// </summary>
			private void ClickedButton_Tab(GameObject go)
			{
				if (!bBlockInteraction)
				{
					Bbh.SoundPlayer.ButtonClick();
					if (go.GetInstanceID() == parentFsm._SecondaryTabButton.GetInstanceID())
					{
						if (parentFsm._SelectedTab != GunTab.Secondary)
						{
							ChangeTabs(GunTab.Secondary);
						} else if (parentFsm.bHaveExtraSecondary) //already on tab
						{
							SwapState(new SelectGunState(parentFsm._SelectedTab));
						}
					} else if (go.GetInstanceID() == parentFsm._PrimaryTabButton.GetInstanceID())
					{
						if (parentFsm._SelectedTab != GunTab.Primary)
						{
							ChangeTabs(GunTab.Primary);
						} else if (parentFsm.bHaveExtraPrimary) //already on tab
						{
							SwapState(new SelectGunState(parentFsm._SelectedTab));
						}
					}

				}
			}

			/// <summary>
			/// Starts a purchase for the clicked part's button. PurchaseUpgradeState immediately
			/// calls ZoomGun, which works on the models SetGuns gave the helper, so the click is
			/// ignored while a slot with an id has no model yet.
			/// </summary>
			private void ClickedButton_Upgrade(GameObject go)
			{
				if (!bBlockInteraction)
				{
					//make sure guns are loaded correctly
					bool bGunPrimarysConsistent = true;
					if (Bbh.CurrentPlayer.PrimaryWeaponId != string.Empty && parentFsm._Gun_Primary == null)
					{
						bGunPrimarysConsistent = false;
					}

					bool bGunSecondaryConsistent = true;
					if (Bbh.CurrentPlayer.SecondaryWeaponId != string.Empty && parentFsm._Gun_Secondary == null)
					{
						bGunSecondaryConsistent = false;
					}

					if (bGunPrimarysConsistent && bGunSecondaryConsistent)
					{
						Bbh.SoundPlayer.ButtonClick();
						// Finds the part whose AltCurrencyButton is the clicked object by
						// comparing instance IDs, then blocks input before swapping.
						foreach(KeyValuePair<GunPartType,GameObject> kvp in parentFsm._PartsDict)
						{
							if (kvp.Value.GameObjectFindChild("AltCurrencyButton").GetInstanceID() == go.GetInstanceID())
							{
								bBlockInteraction = true;
								AnimationManager.PlayAnimation(go.GameObjectFindChild("Flash"),BbhGuiAnimBank.Animations.Fade_Out,false,false);
								SwapState(new PurchaseUpgradeState(kvp.Key));
								break;
							}
						}
					}
				}
			}
			/// <summary>
			/// While the popup is shown, it is first placed at the hovered button's world position.
			/// Its local x is then clamped to plus or minus (screenWidth/2 - bgWidth/2) and it is
			/// dropped 180 units. Example: screenWidth 1216 and bg width 400 give xLimit 608 - 200
			/// = 408, so x stays within -408 to 408.
			/// </summary>
			private void PopupPosition()
			{
				if (bShowingPopup)
				{
					int width = parentFsm._Hover_Bg.width;
					// Both divisions are integer divisions, so a bg width of 401 counts as 200.
					var xLimit = Mathf.FloorToInt(screenWidth / 2) - Mathf.FloorToInt(width / 2);
					var xLimitNeg = -xLimit;
					
					parentFsm._Hover_Root.transform.position = _CurrentQuestHoverGo.transform.position;
					
					Vector3 localPos = parentFsm._Hover_Root.transform.localPosition;
					parentFsm._Hover_Root.transform.localPosition = new Vector3(Mathf.Clamp(localPos.x,xLimitNeg,xLimit), localPos.y-180f, localPos.z);
				}
			}
			/// <summary>
			/// Fills the hover popup for the gun's next level and sizes its background to the
			/// widest label plus 80; when hiding, it only zeroes the alpha and clears
			/// bShowingPopup.
			/// </summary>
			void SetPopup(bool show, GameObject go=null)
			{

				if (show && go != null)
				{
					_CurrentQuestHoverGo = go;

					string gunId = string.Empty;
					switch(parentFsm._SelectedTab)
					{
					case GunTab.Primary:
					{
						gunId = Bbh.CurrentPlayer.PrimaryWeaponId;
					}
						break;
					case GunTab.Secondary:
					{
						gunId = Bbh.CurrentPlayer.SecondaryWeaponId;
					}
						break;
					default:
					{
						DebugAssert(false,"Add support for this GunTab type: "+parentFsm._SelectedTab);
					}
						break;
					}
					BbhGun.Gun gun = Bbh.CurrentPlayer.GetOurGunById(gunId);
					GunData.GunInfo gunData = GunData.GetGunById(gunId);

					GunType type = gunData.GunType;
					// The title shows the next level in one-based form: Gun_Level 0 displays 2.
					string title = type.ToString().ToUpper() + " " + Bbh.Strings.Lookup("POPUPS_LVL2") + " " + (gun.Gun_Level+2);
					string desc = Bbh.Strings.Lookup("GUN_DESCRIPTION");

					// Caps are asked for the next gun level, gunlevel = Gun_Level + 1, and each
					// zero-based cap is shown plus one.
					int gunlevel = gun.Gun_Level + 1;
					int ActionLvl = gun.GetPartMaxLevel(GunPartType.Action, gunlevel) + 1;
					int BarrelLvl = gun.GetPartMaxLevel(GunPartType.Barrel, gunlevel) + 1;
					int SightLvl = gun.GetPartMaxLevel(GunPartType.Sight, gunlevel) + 1;
					int MagLvl = gun.GetPartMaxLevel(GunPartType.Magazine, gunlevel) + 1;
					int TriggerLvl = gun.GetPartMaxLevel(GunPartType.Trigger, gunlevel) + 1;
					int StockLvl = gun.GetPartMaxLevel(GunPartType.Stock, gunlevel) + 1;

					string maxLvl = Bbh.Strings.Lookup("GUN_MAX_ACTION") + " " + ActionLvl + ", " + Bbh.Strings.Lookup("GUN_MAX_BARREL") + " " + BarrelLvl + ", " + Bbh.Strings.Lookup("GUN_MAX_SIGHTS") + " " + SightLvl + ", " + Bbh.Strings.Lookup("GUN_MAX_STOCK") + " " + StockLvl + ", " + Bbh.Strings.Lookup("GUN_MAX_ACTION") + " " + TriggerLvl + ", " + Bbh.Strings.Lookup("GUN_MAX_ACTION") + " " + MagLvl;
					string costCur = "[FF6600]" + Bbh.Strings.Lookup("GUN_COST");

					parentFsm._Hover_TitleLabel.text = title;
					parentFsm._Hover_DescriptionLabel.text = desc;
					parentFsm._Hover_MaxLevelsLabel.text = maxLvl;
					parentFsm._Hover_CostLabel.text = costCur;

					// Takes the widest of the four labels; widths of 210, 340, 500 and 120 give a
					// background width of 580.
					int widthCandidate = 0;
					if (parentFsm._Hover_TitleLabel.width > widthCandidate)
					{
						widthCandidate = parentFsm._Hover_TitleLabel.width;
					}
					if (parentFsm._Hover_DescriptionLabel.width > widthCandidate)
					{
						widthCandidate = parentFsm._Hover_DescriptionLabel.width;
					}
					if (parentFsm._Hover_MaxLevelsLabel.width > widthCandidate)
					{
						widthCandidate = parentFsm._Hover_MaxLevelsLabel.width;
					}
					if (parentFsm._Hover_CostLabel.width > widthCandidate)
					{
						widthCandidate = parentFsm._Hover_CostLabel.width;
					}
					parentFsm._Hover_Bg.width = 80 + widthCandidate;

					parentFsm._Hover_Root.GetComponent<AnimatedAlpha>().alpha = 1;
					bShowingPopup = true;
				} else
				{
					parentFsm._Hover_Root.GetComponent<AnimatedAlpha>().alpha = 0;
					// With the flag false, PopupPosition stops moving the popup.
					bShowingPopup = false;
				}
			}
			/// <summary>
			/// Moves the popup every frame and keeps polling SetGuns so the models appear once the
			/// bundle loads or after a tab change.
			/// </summary>
			protected override void FrameUpdate ()
			{
				PopupPosition();	
				SetGuns();
			}
			void HoverButton_Upgrade(GameObject go, bool hover)
			{
			}

			/// <summary>
			/// Flashes the button and leaves through DelaySwapState, passing AnimatingOutState and
			/// 0.01.
			/// </summary>
			private void ClickedButton_Close(GameObject go)
			{
				if (!bBlockInteraction)
				{
					Bbh.SoundPlayer.ButtonClick();
					AnimationManager.PlayAnimation(go.GameObjectFindChild("Flash"),BbhGuiAnimBank.Animations.Fade_Out,false,false);
					SwapState(new BelviMex.LgFsmHelperStates.DelaySwapState(new AnimatingOutState(),0.01f));
				}
			}
			/// <summary>
			/// Hides the hover popup so it does not stay visible in the next state.
			/// </summary>
			protected override void ExitState ()
			{
				SetPopup(false,null);
			}
		}

		#endregion

		#region !-- SelectGunState --!

		/// <summary>
		/// Shows a list of spare guns for one tab and equips the chosen one. The back collider
		/// returns to Idle without a change. ExitState applies any selection, forces a model
		/// rebuild and saves.
		/// </summary>
		class SelectGunState : BaseState
		{

			GunTab _Tab;
			string selectedGunId = string.Empty;
			/// <summary>
			/// The tab is fixed when the state is created, so the list and the slot written on exit
			/// always refer to the same tab.
			/// </summary>
			public SelectGunState(GunTab tab)
			{
				_Tab = tab;
			}
			protected override void EnterState ()
			{
				SetInventorySelector();
				SetClickHandler(parentFsm._GunSelector_BackCollider,ClickedButton_Close);
			}
			
			/// <summary>
			/// Recycles all pooled rows and clears the list first so an earlier opening leaves no
			/// stale rows. It then adds one row per qualifying gun, lays out the grid and returns
			/// the scroll view to its start.
			/// </summary>
			void SetInventorySelector()
			{
				parentFsm._GunSelector_Root.SetActive(true);
				parentFsm._GunSelector_Pool.ReturnAll();
				parentFsm._GunSelector_List.Clear();

				for (int i = 0; i < Bbh.CurrentPlayer.Guns.Count; ++i)
				{
					string uid = Bbh.CurrentPlayer.Guns[i].UniqueId;
					// Only guns in neither slot are listed, and only those matching the tab's
					// type: rifles for the primary tab and shotguns for the secondary tab.
					if ( (uid != Bbh.CurrentPlayer.PrimaryWeaponId) && (uid != Bbh.CurrentPlayer.SecondaryWeaponId) )
					{
						var info = GunData.GetGunById(uid);
						GunType wantedType = (_Tab == GunTab.Primary) ? GunType.Rifle : GunType.Shotgun;
						if (info.GunType != wantedType)
						{
							continue;
						}
						GunSelectObject selectObject = new GunSelectObject();
						selectObject._Object = parentFsm._GunSelector_Pool.UseElement();

						// Both the row's name and its label show the gun's DisplayName, while the
						// id used for selection is kept separately in _GunId.
						selectObject._Object.name = info.DisplayName;
						selectObject._GunId = uid;
						UILabel label = selectObject._Object.GameObjectFindChild("Label").GetComponent<UILabel>();
						label.text = info.DisplayName;
						parentFsm._GunSelector_List.Add(selectObject);
						SetClickHandler(selectObject._Object,ClickedButton_SelectGun);
					}
				}
				// UIGrid.Reposition lays out the rows just added, and ResetPosition moves the
				// scroll view back to its start.
				parentFsm._GunSelector_Scrollview.GetComponent<UIGrid>().Reposition();
				parentFsm._GunSelector_Scrollview.GetComponent<UIScrollView>().ResetPosition();
			}
			/// <summary>
			/// Leaves with selectedGunId still empty, so ExitState changes no slot.
			/// </summary>
			void ClickedButton_Close(GameObject go)
			{
				SwapState(new IdleState());
			}

			/// <summary>
			/// Hides the panel and finds the clicked row by instance ID, then records its gun id
			/// for ExitState before swapping to Idle.
			/// </summary>
			void ClickedButton_SelectGun(GameObject go)
			{
				parentFsm._GunSelector_Root.SetActive(false);
				for (int i = 0; i < parentFsm._GunSelector_List.Count; ++i)
				{
					GunSelectObject guninfo = parentFsm._GunSelector_List[i];
					if (guninfo._Object.GetInstanceID() == go.GetInstanceID())
					{
						selectedGunId = guninfo._GunId;
						SwapState(new IdleState());
						break;
					}
				}
			}
			/// <summary>
			/// Runs on both ways out. A non-empty selection replaces the tab's slot id; picking
			/// rifle C on the Primary tab sets PrimaryWeaponId to C, and the former primary becomes
			/// a spare. Rows are then recycled, the panel hidden, _bHaveSetGuns cleared so the
			/// models rebuild, and the game saved.
			/// </summary>
			protected override void ExitState ()
			{
				if (selectedGunId != string.Empty)
				{
					switch(_Tab)
					{
						case GunTab.Primary:
						{
							Bbh.CurrentPlayer.PrimaryWeaponId = selectedGunId;

						}
						break;
						case GunTab.Secondary:
						{
							Bbh.CurrentPlayer.SecondaryWeaponId = selectedGunId;

						}
						break;
						default:
						{
							LgBaseClass.DebugAssert(false,"Add support for this GunTab: "+_Tab);
						}
						break;
					}
				}
				parentFsm._GunSelector_Pool.ReturnAll();
				parentFsm._GunSelector_Root.SetActive(false);
				parentFsm._bHaveSetGuns = false;
				Bbh.Server.SaveGame();
			}
		}

		#endregion

		#region !-- UpgradeGunState --!

		/// <summary>
		/// Upgrades the whole gun for a fixed 10 jugs through a dialog prompt. The screen blocker
		/// stays on until Leave. Dialog closes arrive as ScreenClosed messages, and the
		/// pending-question flags decide how each one is handled.
		/// </summary>
		class UpgradeGunState : BaseState
		{
			bool bCantAfford = false;
			int _HardCurrencyCost = 0;
			bool bAskingSpendHardCurrencyConfirm = false;
			string gunId = string.Empty;
			GunType _GunType;
			/// <summary>
			/// One-based current gun level (Gun_Level + 1); the confirm prompt shows one more as
			/// the target, so Gun_Level 2 gives 3 and the prompt names level 4.
			/// </summary>
			int _GunUpgradeLvl;

			protected override void EnterState ()
			{
				Bbh.ScreenBlockerFsm.EnableBlocker(true,true,string.Empty);
				this.AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(MessageHandler);
				
				switch(parentFsm._SelectedTab)
				{
					case GunTab.Primary:
					{
						gunId = Bbh.CurrentPlayer.PrimaryWeaponId;
					}
					break;
					case GunTab.Secondary:
					{
						gunId = Bbh.CurrentPlayer.SecondaryWeaponId;
					}
					break;
					default:
					{
						DebugAssert(false,"Add support for this GunTab type: "+parentFsm._SelectedTab);
					}
					break;
				}
				BbhGun.Gun gun = Bbh.CurrentPlayer.GetOurGunById(gunId);
				GunData.GunInfo gunData = GunData.GetGunById(gunId);
				_GunType = gunData.GunType;
				_GunUpgradeLvl = gun.Gun_Level+1;

				// The gun upgrade price is this constant rather than a value from the gun data.
				_HardCurrencyCost = 10;
				if (Bbh.Server.Jugs >= _HardCurrencyCost)
				{
					ConfirmPurchaseWithHardCurrency();
				} else
				{
					ConfirmCantAfford();
				}
			}
			
			/// <summary>
			/// Each flag is cleared before acting, so a later ScreenClosed from another screen is
			/// ignored. If the confirm is accepted, the jugs are spent and the server's reply is
			/// handled by PurchaseResult. If the can't-afford dialog is accepted, the store opens
			/// on its hard-currency tab; any cancel just leaves.
			/// </summary>
			void MessageHandler(BbhFsmMessages.Gui.ScreenClosed m)
			{
				if (bAskingSpendHardCurrencyConfirm)
				{
					bAskingSpendHardCurrencyConfirm = false;
					if (m.Cancelled == true)
					{
						Leave();
					} else
					{
						Bbh.ShowTransactionSpinner(true);
						this.AddMessageHandler<BbhFsmMessages.Server.CurrencyModifyResponse>(PurchaseResult,true);
						Bbh.Server.SpendJugs(parentFsm.InstanceId,_HardCurrencyCost,IBbhNodeServerManager.CurrencyGainReason.WeaponUpgrade,Bbh.Strings.Lookup("POPUPS_BUYINGLVL")+" "+_GunUpgradeLvl+": "+_GunType.ToString(),false);
					}
					
				} else if (bCantAfford)
				{
					bCantAfford = false;
					if (m.Cancelled == true)
					{
						Leave();
					} else
					{
						BbhStoreScreenFsm.Create(BbhStoreScreenFsm.RefLocation.GunScreen_GunUpgrade,BbhStoreScreenFsm.StoreTab.HardCurrency);
						Leave();
					}
				}
			}
			/// <summary>
			/// Hides the spinner and branches on the server's Error flag; the gun is upgraded only
			/// on success.
			/// </summary>
			void PurchaseResult(BbhFsmMessages.Server.CurrencyModifyResponse obj)
			{
				Bbh.ShowTransactionSpinner(false);
				if (obj.Error)
				{
					FailedPurchase();
				} else
				{
					SuccessfulPurchase();
				}
			}

			/// <summary>
			/// Sets bCantAfford before opening the dialog so MessageHandler knows which question
			/// the close answers.
			/// </summary>
			void ConfirmCantAfford()
			{
				bCantAfford = true;
				string title = Bbh.Strings.Lookup("POPUPS_AFFORD1");
				string message = Bbh.Strings.Lookup("POPUPS_AFFORD2") + " [FFFF66]" + _HardCurrencyCost.ToString() + " " + Bbh.Strings.Lookup("POPUPS_JUGS") + "[-] " + Bbh.Strings.Lookup("POPUPS_AFFORD3");
				string positiveButtonLabel = Bbh.Strings.Lookup("POPUPS_BUYJUGS");
				string negativeButtonLabel = Bbh.Strings.Lookup("POPUPS_CANCEL");
				BbhDialogPromptFsm.Create(title,message,positiveButtonLabel,negativeButtonLabel,true,true);
			}
			/// <summary>
			/// Sets bAskingSpendHardCurrencyConfirm before opening the dialog; MessageHandler reads
			/// it when the dialog closes.
			/// </summary>
			void ConfirmPurchaseWithHardCurrency()
			{
				bAskingSpendHardCurrencyConfirm = true;
				string title = Bbh.Strings.Lookup("POPUPS_CONFIRM");
				string message = Bbh.Strings.Lookup("POPUPS_CONFIRM2") + " [FFFF66]" + _GunType.ToString() + "[-] " + Bbh.Strings.Lookup("POPUPS_TO") + " [FFFF66]" + Bbh.Strings.Lookup("POPUPS_LVL") + " " + (_GunUpgradeLvl+1).ToString() + "[-] " + Bbh.Strings.Lookup("POPUPS_FOR") + " [FFFF66]" + _HardCurrencyCost.ToString() + " " + Bbh.Strings.Lookup("POPUPS_JUGS") + "[-]?";
				string positiveButtonLabel = Bbh.Strings.Lookup("POPUPS_YES");
				string negativeButtonLabel = Bbh.Strings.Lookup("POPUPS_NO");

				BbhDialogPromptFsm.Create(title,message,positiveButtonLabel,negativeButtonLabel,true,true);
			}
			/// <summary>
			/// Upgrades the gun only after the server confirmed the spend, saves, records a metrics
			/// property then its event, and leaves.
			/// </summary>
			void SuccessfulPurchase()
			{
				Bbh.CurrentPlayer.GetOurGunById(gunId).UpgradeGun();
				Bbh.Server.SaveGame();
				Bbh.Metrics.AddProperty("UpgradedGun",gunId);
				Bbh.Metrics.TrackEvent("UpgradedGunItem");


				string title = Bbh.Strings.Lookup("POPUPS_SUCCESS");
				string message = Bbh.Strings.Lookup("POPUPS_UPGRADE1") + " [FFFF66]" + _GunType.ToString() + Bbh.Strings.Lookup("POPUPS_LVL") + (_GunUpgradeLvl+1).ToString();
				string positiveButtonLabel = Bbh.Strings.Lookup("OK");
				string negativeButtonLabel = string.Empty;
				Leave();
			}
			/// <summary>
			/// Shows a failure dialog and leaves; the gun is not changed.
			/// </summary>
			void FailedPurchase()
			{
				string title = Bbh.Strings.Lookup("POPUPS_FAILED");
				string message = Bbh.Strings.Lookup("POPUPS_FAILED2");
				string positiveButtonLabel = Bbh.Strings.Lookup("OK");
				string negativeButtonLabel = string.Empty;
				BbhDialogPromptFsm.Create(title,message,positiveButtonLabel,negativeButtonLabel,true,true);
				Leave();
			}
			void CanceledPurchase()
			{
				string title = Bbh.Strings.Lookup("Canceled");
				string message = Bbh.Strings.Lookup("Your purchase has been canceled.");
				string positiveButtonLabel = Bbh.Strings.Lookup("OK");
				string negativeButtonLabel = string.Empty;
				BbhDialogPromptFsm.Create(title,message,positiveButtonLabel,negativeButtonLabel,true,true);
				Leave();
			}

			/// <summary>
			/// Common exit: saves, turns off the screen blocker enabled in EnterState, and returns
			/// to Idle.
			/// </summary>
			void Leave()
			{
				Bbh.Server.SaveGame();
				Bbh.ScreenBlockerFsm.EnableBlocker(false,false,string.Empty);
				SwapState(new IdleState());
			}
		}

		#endregion

		#region !-- PurchaseUpgradeState --!

		/// <summary>
		/// Buys the next level of one part. Affordable purchases are confirmed on the in-screen
		/// prompt, while a shortfall uses a dialog. The gun is zoomed onto the part for the whole
		/// state. Every exit path calls Leave, which zooms back out, and FrameUpdate swaps to Idle
		/// once the zoom is done.
		/// </summary>
		class PurchaseUpgradeState : BaseState
		{
			GunType _GunType;
			GunPartType _Part;
			string gunId = string.Empty;

			int _HardCurrencyCost = 0;
			bool bAskingSpendPartsConfirm = false;
			bool bAskingSpendHardCurrencyConfirm = false;
			bool bCantAfford = false;
			bool bWaitingToLeave = false;

			public PurchaseUpgradeState(GunPartType part)
			{
				_Part = part;
			}
			/// <summary>
			/// The cost comes from the part's next level, and the prompt choice follows from it: 12
			/// jugs against a cost of 15 opens the can't-afford dialog, and 20 against 15 shows the
			/// confirm prompt.
			/// </summary>
			protected override void EnterState ()
			{
				this.AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(MessageHandler);
				
				switch(parentFsm._SelectedTab)
				{
					case GunTab.Primary:
					{
						gunId = Bbh.CurrentPlayer.PrimaryWeaponId;
					}
					break;
					case GunTab.Secondary:
					{
						gunId = Bbh.CurrentPlayer.SecondaryWeaponId;
					}
					break;
					default:
					{
						DebugAssert(false,"Add support for this GunTab type: "+parentFsm._SelectedTab);
					}
					break;
				}
				BbhGun.Gun gun = Bbh.CurrentPlayer.GetOurGunById(gunId);
				GunData.GunInfo gunData = GunData.GetGunById(gunId);
				_GunType = gunData.GunType;

				_HardCurrencyCost = gun.GetJugsNeededForUpgradeByType(_Part);
				if (Bbh.Server.Jugs >= _HardCurrencyCost)
				{
					ConfirmPurchaseWithHardCurrency();
				} else
				{
					ConfirmCantAfford();
				}
				// The background fade, button handlers and zoom run in both cases, so the part is
				// framed while either question is open.
				AnimationManager.PlayAnimation(parentFsm._ViewUpgradeBg,BbhGuiAnimBank.Animations.Fade_In,false,false);

				SetClickHandler(parentFsm._Prompt_Button1,ClickedButton_Yes);
				SetClickHandler(parentFsm._Prompt_Button2,ClickedButton_No);

				parentFsm._HelperFsm.ZoomGun(true,parentFsm._SelectedTab,_Part);
			}
			
			/// <summary>
			/// Always slides the prompt away. Only a pending confirm leads to spending: the spinner
			/// shows, a handler waits for the server's CurrencyModifyResponse, and the jugs are
			/// spent with a description naming the part.
			/// </summary>
			void ClickedButton_Yes(GameObject go)
			{
				Bbh.SoundPlayer.ButtonClick();

				AnimationManager.PlayAnimation(go.GameObjectFindChild("Flash"),BbhGuiAnimBank.Animations.Fade_Out,false,false);
				AnimationManager.PlayAnimation(parentFsm._Prompt_Root,BbhGuiAnimBank.Animations.Slide_Bottom_Out,false,false);

				if (bAskingSpendHardCurrencyConfirm)
				{
					bAskingSpendHardCurrencyConfirm = false;
					Bbh.ShowTransactionSpinner(true);
					this.AddMessageHandler<BbhFsmMessages.Server.CurrencyModifyResponse>(PurchaseResult,true);
					Bbh.Server.SpendJugs(parentFsm.InstanceId,_HardCurrencyCost,IBbhNodeServerManager.CurrencyGainReason.WeaponUpgrade,Bbh.Strings.Lookup("POPUPS_BUYING")+_Part.ToString(),false);
				} else if (bAskingSpendPartsConfirm)
				{
					bAskingSpendPartsConfirm = false;
				}
			
			}
			/// <summary>
			/// Slides the prompt away and leaves only when the confirm question was pending.
			/// </summary>
			void ClickedButton_No(GameObject go)
			{
				Bbh.SoundPlayer.ButtonClick();
				AnimationManager.PlayAnimation(go.GameObjectFindChild("Flash"),BbhGuiAnimBank.Animations.Fade_Out,false,false);
				AnimationManager.PlayAnimation(parentFsm._Prompt_Root,BbhGuiAnimBank.Animations.Slide_Bottom_Out,false,false);
				if (bAskingSpendHardCurrencyConfirm)
				{
					bAskingSpendHardCurrencyConfirm = false;
					Leave();
				}
			}
			/// <summary>
			/// After Leave, polls the helper each frame and returns to Idle only once the zoom-out
			/// reports done.
			/// </summary>
			protected override void FrameUpdate ()
			{
				if (bWaitingToLeave)
				{
					if (parentFsm._HelperFsm.DoneZooming())
					{
						SwapState(new IdleState());
					}
				}

			}

			/// <summary>
			/// Reacts only to the can't-afford dialog; the confirm question uses the in-screen
			/// prompt, and the failure dialog arrives after bCantAfford is already false.
			/// </summary>
			void MessageHandler(BbhFsmMessages.Gui.ScreenClosed m)
			{
				if (bCantAfford)
				{
					bCantAfford = false;
					if (m.Cancelled == true)
					{
						Leave();
					} else
					{
						BbhStoreScreenFsm.Create(BbhStoreScreenFsm.RefLocation.GunScreen_GunUpgrade, BbhStoreScreenFsm.StoreTab.HardCurrency);
						Leave();
					}
					
				}
			}
			
			/// <summary>
			/// Hides the spinner and branches on the server's Error flag; the part is upgraded only
			/// on success.
			/// </summary>
			void PurchaseResult(BbhFsmMessages.Server.CurrencyModifyResponse obj)
			{
				Bbh.ShowTransactionSpinner(false);
				if (obj.Error)
				{
					FailedPurchase();
				} else
				{
					SuccessfulPurchase();
				}
			}

			void ConfirmCantAfford()
			{
				bCantAfford = true;
				string title = Bbh.Strings.Lookup("POPUPS_AFFORD1");
				string message = Bbh.Strings.Lookup("POPUPS_AFFORD2") + " [FFFF66]" + _HardCurrencyCost.ToString() + " " + Bbh.Strings.Lookup("POPUPS_JUGS") + "[-] " + Bbh.Strings.Lookup("POPUPS_AFFORD3");
				string positiveButtonLabel = Bbh.Strings.Lookup("POPUPS_BUYJUGS");
				string negativeButtonLabel = Bbh.Strings.Lookup("POPUPS_CANCEL");
				BbhDialogPromptFsm.Create(title,message,positiveButtonLabel,negativeButtonLabel,false,true);
			}
			/// <summary>
			/// Shows the target level as the zero-based part level plus 2 (one for one-based
			/// display, one for the next level), so a part at level 0 is offered as level 2.
			/// </summary>
			void ConfirmPurchaseWithHardCurrency()
			{
				bAskingSpendHardCurrencyConfirm = true;
				string title = Bbh.Strings.Lookup("POPUPS_CONFIRM");
				string message = Bbh.Strings.Lookup("POPUPS_CONFIRM2") + " [FFFF66]" + _Part.ToString() + "[-] " + Bbh.Strings.Lookup("POPUPS_TO") + " [FFFF66]" + Bbh.Strings.Lookup("POPUPS_LVL") + " " + (Bbh.CurrentPlayer.GetOurGunById(gunId).GetPartLevelByType(_Part)+2).ToString() + "[-] " + Bbh.Strings.Lookup("POPUPS_FOR") + " [FFFF66]" + _HardCurrencyCost.ToString() + " " + Bbh.Strings.Lookup("POPUPS_JUGS") + "[-]?";
				string positiveButtonLabel = Bbh.Strings.Lookup("POPUPS_YES");
				string negativeButtonLabel = Bbh.Strings.Lookup("POPUPS_NO");
				parentFsm._Prompt_TitleLabel.text = title;
				parentFsm._Prompt_MessageLabel.text = message;
				parentFsm._Prompt_Root.SetActive(true);
				AnimationManager.PlayAnimation(parentFsm._Prompt_Root,BbhGuiAnimBank.Animations.Slide_Bottom_In,false,false);
			}
			/// <summary>
			/// Plays both effects, upgrades the part after the server confirmed the spend, saves,
			/// records metrics and starts leaving.
			/// </summary>
			void SuccessfulPurchase()
			{
				parentFsm._UpgradeEffect1.Play();
				parentFsm._UpgradeEffect2.Play();

				Bbh.CurrentPlayer.GetOurGunById(gunId).UpgradePart(_Part);
				Bbh.Server.SaveGame();
				Bbh.Metrics.AddProperty("UpgradedItem",gunId);
				Bbh.Metrics.TrackEvent("UpgradedWeaponItem");

				string title = Bbh.Strings.Lookup("POPUPS_SUCCESS");
				string message = Bbh.Strings.Lookup("POPUPS_SUCCESS2") + " [FFFF66]" + _Part.ToString() + Bbh.Strings.Lookup("POPUPS_LVL") + (Bbh.CurrentPlayer.GetOurGunById(gunId).GetPartLevelByType(_Part)+1).ToString();
				string positiveButtonLabel = Bbh.Strings.Lookup("OK");
				string negativeButtonLabel = string.Empty;
				Leave();
			}
			/// <summary>
			/// Shows a failure dialog and starts leaving; the part is not changed.
			/// </summary>
			void FailedPurchase()
			{
				string title = Bbh.Strings.Lookup("POPUPS_FAILED");
				string message = Bbh.Strings.Lookup("POPUPS_FAILED2");
				string positiveButtonLabel = Bbh.Strings.Lookup("OK");
				string negativeButtonLabel = string.Empty;
				BbhDialogPromptFsm.Create(title,message,positiveButtonLabel,negativeButtonLabel,false,true);
				Leave();
			}
			void CanceledPurchase()
			{
				string title = Bbh.Strings.Lookup("POPUPS_CANCELED");
				string message = Bbh.Strings.Lookup("POPUPS_CANCELED2");
				string positiveButtonLabel = Bbh.Strings.Lookup("OK");
				string negativeButtonLabel = string.Empty;
				BbhDialogPromptFsm.Create(title,message,positiveButtonLabel,negativeButtonLabel,false,true);
				Leave();
			}

			/// <summary>
			/// Only starts the zoom-out and raises bWaitingToLeave; the actual swap to Idle happens
			/// in FrameUpdate.
			/// </summary>
			void Leave()
			{
				parentFsm._HelperFsm.ZoomGun(false,GunTab.Primary,GunPartType.None);
				bWaitingToLeave = true;
			}
		}

		#endregion

		#region !-- WeaponUpgradeTutorialState --!

		/// <summary>
		/// Scripted walkthrough that gives free upgrades by calling UpgradePart directly, with no
		/// jug spend or server call. The bStep flags advance when a character popup closes, in this
		/// order: intro, rifle barrel, rifle magazine, shotgun tab, shotgun magazine. Steps whose
		/// part is already at level 1 or higher are skipped.
		/// </summary>
		class WeaponUpgradeTutorialState : BaseState
		{
			bool bStep0 = false;
			bool bStep1 = false;
			bool bStep2 = false;

			bool bStep3 = false;
			bool bStep4 = false;

			bool bStep5 = false;
			bool bStep6 = false;
			bool bStep7 = false;

			/// <summary>
			/// Set from all owned guns, not just the equipped ones: any rifle with barrel level 0
			/// sets bNeedPrimaryBarrel.
			/// </summary>
			bool bNeedPrimaryBarrel = false;
			bool bNeedPrimaryMag = false;
			bool bNeedSecondaryMag = false;
			GameObject _Arrow_Tab;
			GameObject _Arrow_Barrel;
			GameObject _Arrow_Magazine;
			UILabel _BarrelLabel;
			UILabel _MagazineLabel;
			/// <summary>
			/// Button1's position saved so ExitState can put it back after it was centred.
			/// </summary>
			Vector3 _PromptButtonOriginPos;
            string currentGunId;
			/// <summary>
			/// Centres Button1 and hides Button2, so the prompt has one button, which performs the
			/// free upgrade. UpdateParts runs before any arrow step, so the FREE label set later
			/// replaces the cost text rather than being overwritten.
			/// </summary>
			protected override void EnterState ()
			{
				//hide cancel button
				_PromptButtonOriginPos = parentFsm._Prompt_Button1.transform.localPosition;
				parentFsm._Prompt_Button1.transform.localPosition = new Vector3(0,_PromptButtonOriginPos.y,_PromptButtonOriginPos.z);
				parentFsm._Prompt_Button2.SetActive(false);
				SetClickHandler(parentFsm._Prompt_Button1,ClickedButton_Upgrade);

				BbhGun.Gun g1 = Bbh.CurrentPlayer.GetOurGunById(Bbh.CurrentPlayer.PrimaryWeaponId);
				BbhGun.Gun g2 = Bbh.CurrentPlayer.GetOurGunById(Bbh.CurrentPlayer.SecondaryWeaponId);

				for(int i = 0; i < Bbh.CurrentPlayer.Guns.Count; ++i)
				{
					BbhGun.Gun gun = Bbh.CurrentPlayer.Guns[i];
					GunData.GunInfo gunInfo = GunData.GetGunById(Bbh.CurrentPlayer.Guns[i].UniqueId);
					if (gunInfo.GunType == GunType.Rifle && gun.GetPartLevelByType(GunPartType.Barrel) < 1)
					{
						bNeedPrimaryBarrel = true;
					}
					if (gunInfo.GunType == GunType.Rifle && gun.GetPartLevelByType(GunPartType.Magazine) < 1)
					{
						bNeedPrimaryMag = true;
					}
					if (gunInfo.GunType == GunType.Shotgun && gun.GetPartLevelByType(GunPartType.Magazine) < 1)
					{
						bNeedSecondaryMag = true;
					}
				}
				_Arrow_Tab = parentFsm._SecondaryTabButton.GameObjectFindChild("Tutorial");
				_Arrow_Barrel = parentFsm._PartContainer_Barrel.GameObjectFindChild("Tutorial");
				_Arrow_Magazine = parentFsm._PartContainer_Magazine.GameObjectFindChild("Tutorial");
				_BarrelLabel = parentFsm._PartContainer_Barrel.GameObjectFindChild("AltCurrencyButton").GameObjectFindChild("Label").GetComponent<UILabel>();
				_MagazineLabel = parentFsm._PartContainer_Magazine.GameObjectFindChild("AltCurrencyButton").GameObjectFindChild("Label").GetComponent<UILabel>();

				UpdateStats();
				UpdateParts();
				foreach(KeyValuePair<GunPartType,GameObject> kvp in parentFsm._PartsDict)
				{
					SetClickHandler(kvp.Value.GameObjectFindChild("AltCurrencyButton"),ClickedButton_ViewUpgrade);
				}
				// Only the secondary tab gets a handler here, for step 6 of the walkthrough.
				SetClickHandler(parentFsm._SecondaryTabButton,ClickedButton_Tab);

				AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(ScreenClosedHandler);
				parentFsm._Prompt_TitleLabel.text = "UPGRADE";
				Intro();
			}

			/// <summary>
			/// Only polls SetGuns; there is no hover popup in this state.
			/// </summary>
			protected override void FrameUpdate ()
			{
				SetGuns();
			}

			/// <summary>
			/// Only character popup closes count, so other screens closing do not advance the
			/// steps. Each branch clears its own flag and either shows the next popup or arrow, or
			/// ends the tutorial. Ending at step 0 goes to IdleState, while the later endings go to
			/// AnimatingOutState and close the screen.
			/// </summary>
			void ScreenClosedHandler(BbhFsmMessages.Gui.ScreenClosed m)
			{
				if (m.ScreenName == GetDefaultName<BbhCharacterPopupFsm>())
				{
					if (bStep0)
					{
						bStep0 = false;
						if (bNeedPrimaryBarrel)
						{
							Intro_RifleBarrel();
						} else if (bNeedPrimaryMag)
						{
							Intro_RifleMagazine();
						} else if (bNeedSecondaryMag)
						{
							Intro_ShotgunTab();
						} else
						{
							SwapState(new IdleState());
						}
					} else if (bStep1)
					{
						bStep1 = false;
						ShowArrow_RifleBarrel();
					} else if (bStep2)
					{
						bStep2 = false;
						if (bNeedPrimaryMag)
						{
							Intro_RifleMagazine();
						} else if (bNeedSecondaryMag)
						{
							Intro_ShotgunTab();
						} else
						{
							SwapState(new AnimatingOutState());
						}
					} else if (bStep3)
					{
						bStep3 = false;
						ShowArrow_RifleMagazine();
					} else if (bStep4)
					{
						bStep4 = false;
						if (bNeedSecondaryMag)
						{
							Intro_ShotgunTab();
						} else
						{
							SwapState(new AnimatingOutState());
						}
					} else if (bStep5)
					{
						bStep5 = false;
						ShowArrow_ShotgunTab();
					} else if (bStep6)
					{
						bStep6 = false;
						ShowArrow_ShotgunMagazine();
					} else if (bStep7)
					{
						bStep7 = false;
						SwapState(new AnimatingOutState());
					}
				}
			}

			/// <summary>
			/// Acts only while step 6 is on. It switches tabs and shows the shotgun magazine popup;
			/// step 6 stays set until that popup closes, which then shows the magazine arrow and
			/// sets step 7.
			/// </summary>
			void ClickedButton_Tab(GameObject go)
			{
				if (bStep6)
				{
					_Arrow_Tab.SetActive(false);

					Bbh.SoundPlayer.ButtonClick();

					if (go.GetInstanceID() == parentFsm._SecondaryTabButton.GetInstanceID())
					{
						ChangeTabs(GunTab.Secondary);
					} else if (go.GetInstanceID() == parentFsm._PrimaryTabButton.GetInstanceID())
					{
						ChangeTabs(GunTab.Primary);
					}

					Intro_ShotgunMagazine();
				}
			}

			/// <summary>
			/// Uses the same model check as IdleState. For the step whose arrow points at the
			/// clicked button, it hides that button and arrow, fades in the background, shows the
			/// prompt and zooms onto the part. UpdateParts later reactivates the button.
			/// </summary>
			void ClickedButton_ViewUpgrade(GameObject go)
			{
				bool bGunPrimarysConsistent = true;
				if (Bbh.CurrentPlayer.PrimaryWeaponId != string.Empty && parentFsm._Gun_Primary == null)
				{
					bGunPrimarysConsistent = false;
				}
				
				bool bGunSecondaryConsistent = true;
				if (Bbh.CurrentPlayer.SecondaryWeaponId != string.Empty && parentFsm._Gun_Secondary == null)
				{
					bGunSecondaryConsistent = false;
				}
				
				if (bGunPrimarysConsistent && bGunSecondaryConsistent)
				{
					//step 2 is on 
					if (bStep2 && parentFsm._PartContainer_Barrel.GameObjectFindChild("AltCurrencyButton").GetInstanceID() == go.GetInstanceID())
					{
						//barrel
						go.SetActive(false);
						_Arrow_Barrel.SetActive(false);

						Bbh.SoundPlayer.ButtonClick();

						AnimationManager.PlayAnimation(parentFsm._ViewUpgradeBg,BbhGuiAnimBank.Animations.Fade_In,false,false);
						parentFsm._Prompt_Root.SetActive(true);
						AnimationManager.PlayAnimation(parentFsm._Prompt_Root,BbhGuiAnimBank.Animations.Slide_Bottom_In,false,false);
						parentFsm._HelperFsm.ZoomGun(true,parentFsm._SelectedTab,GunPartType.Barrel);
					}
					//step 4 is on
					if (bStep4 && parentFsm._PartContainer_Magazine.GameObjectFindChild("AltCurrencyButton").GetInstanceID() == go.GetInstanceID())
					{
						go.SetActive(false);
						_Arrow_Magazine.SetActive(false);

						Bbh.SoundPlayer.ButtonClick();
						
						AnimationManager.PlayAnimation(parentFsm._ViewUpgradeBg,BbhGuiAnimBank.Animations.Fade_In,false,false);
						parentFsm._Prompt_Root.SetActive(true);
						AnimationManager.PlayAnimation(parentFsm._Prompt_Root,BbhGuiAnimBank.Animations.Slide_Bottom_In,false,false);
						parentFsm._HelperFsm.ZoomGun(true,parentFsm._SelectedTab,GunPartType.Magazine);
					}
					//step 7 is on
					if (bStep7 && parentFsm._PartContainer_Magazine.GameObjectFindChild("AltCurrencyButton").GetInstanceID() == go.GetInstanceID())
					{
						go.SetActive(false);
						_Arrow_Magazine.SetActive(false);
						
						Bbh.SoundPlayer.ButtonClick();
						
						AnimationManager.PlayAnimation(parentFsm._ViewUpgradeBg,BbhGuiAnimBank.Animations.Fade_In,false,false);
						parentFsm._Prompt_Root.SetActive(true);
						AnimationManager.PlayAnimation(parentFsm._Prompt_Root,BbhGuiAnimBank.Animations.Slide_Bottom_In,false,false);
						parentFsm._HelperFsm.ZoomGun(true,parentFsm._SelectedTab,GunPartType.Magazine);
					}
				}
			}
			/// <summary>
			/// Button1 handler. Depending on the step, it upgrades the primary barrel (step 2), the
			/// primary magazine (step 4) or the secondary magazine (step 7) for free, refreshes the
			/// labels, shows the conclusion popup and zooms out. The step flag stays set until that
			/// popup closes, which moves the sequence on.
			/// </summary>
			void ClickedButton_Upgrade(GameObject go)
			{
				if (bStep2)
				{
					_Arrow_Barrel.SetActive(false);
					Bbh.SoundPlayer.ButtonClick();

					Bbh.CurrentPlayer.GetOurGunById(Bbh.CurrentPlayer.PrimaryWeaponId).UpgradePart(GunPartType.Barrel);
					
					AnimationManager.PlayAnimation(go.GameObjectFindChild("Flash"),BbhGuiAnimBank.Animations.Fade_Out,false,false);
					UpdateStats();
					UpdateParts();
					
					Conclusion_PrimaryBarrel();
					parentFsm._HelperFsm.ZoomGun(false,GunTab.Primary,GunPartType.None);
				}
				if (bStep4)
				{
					_Arrow_Magazine.SetActive(false);
					Bbh.SoundPlayer.ButtonClick();

					Bbh.CurrentPlayer.GetOurGunById(Bbh.CurrentPlayer.PrimaryWeaponId).UpgradePart(GunPartType.Magazine);
					
					AnimationManager.PlayAnimation(go.GameObjectFindChild("Flash"),BbhGuiAnimBank.Animations.Fade_Out,false,false);
					UpdateStats();
					UpdateParts();
					
					Conclusion_PrimaryMagazine();
					parentFsm._HelperFsm.ZoomGun(false,GunTab.Primary,GunPartType.None);
				}
				if (bStep7)
				{
					_Arrow_Magazine.SetActive(false);
					Bbh.SoundPlayer.ButtonClick();

					Bbh.CurrentPlayer.GetOurGunById(Bbh.CurrentPlayer.SecondaryWeaponId).UpgradePart(GunPartType.Magazine);
					
					AnimationManager.PlayAnimation(go.GameObjectFindChild("Flash"),BbhGuiAnimBank.Animations.Fade_Out,false,false);
					UpdateStats();
					UpdateParts();
					
					Conclusion_SecondaryMagazine();
					parentFsm._HelperFsm.ZoomGun(false,GunTab.Primary,GunPartType.None);
				}


				// These run for every Button1 click, whichever step is active.
				AnimationManager.PlayAnimation(parentFsm._ViewUpgradeBg,BbhGuiAnimBank.Animations.Fade_Out,false,false);
				AnimationManager.PlayAnimation(parentFsm._Prompt_Root,BbhGuiAnimBank.Animations.Slide_Bottom_Out,false,false);

				parentFsm._UpgradeEffect1.Play();
				parentFsm._UpgradeEffect2.Play();
			}

			#region !-- Steps --!

			/// <summary>
			/// The flag is set after the popup is created; it is only read when the popup's
			/// ScreenClosed arrives.
			/// </summary>
			void Intro()
			{
				string title = Bbh.Strings.Lookup("TITLE_PAPPY");
				string message = Bbh.Strings.Lookup("ST_PAPPY_UPGRADE1");
				string button = Bbh.Strings.Lookup("OK");
				BbhCharacterPopupFsm.Create(CharacterType.Pappy,title,message,button,string.Empty, _Delay:0.25f);

				bStep0 = true;
			}

			void Intro_RifleBarrel()
			{
				string title = Bbh.Strings.Lookup("TITLE_PAPPY");
				string message = Bbh.Strings.Lookup("ST_PAPPY_UPGRADE2");
				string button = Bbh.Strings.Lookup("OK");
				BbhCharacterPopupFsm.Create(CharacterType.Pappy,title,message,button,string.Empty, _Delay:0.25f);

				bStep1 = true;
			}
			/// <summary>
			/// Shows the arrow, replaces the barrel cost with the free label, and enables step 2 so
			/// the barrel button and Button1 respond.
			/// </summary>
			void ShowArrow_RifleBarrel()
			{
				_Arrow_Barrel.SetActive(true);
				_BarrelLabel.text = Bbh.Strings.Lookup("LABEL_FREE");
				bStep2 = true;
			}

			void Conclusion_PrimaryBarrel()
			{
				string title = Bbh.Strings.Lookup("TITLE_PAPPY");
				string message = Bbh.Strings.Lookup("ST_PAPPY_UPGRADE3");
				string button = Bbh.Strings.Lookup("OK");
				BbhCharacterPopupFsm.Create(CharacterType.Pappy,title,message,button,string.Empty, _Delay:0.25f);
			}

			void Intro_RifleMagazine()
			{
				string title = Bbh.Strings.Lookup("TITLE_PAPPY");
				string message = Bbh.Strings.Lookup("ST_PAPPY_UPGRADE4");
				string button = Bbh.Strings.Lookup("OK");
				BbhCharacterPopupFsm.Create(CharacterType.Pappy,title,message,button,string.Empty, _Delay:0.25f);
				
				bStep3 = true;
			}
			/// <summary>
			/// Same pattern as the barrel step, for the magazine container and step 4.
			/// </summary>
			void ShowArrow_RifleMagazine()
			{
				_Arrow_Magazine.SetActive(true);
				_MagazineLabel.text = Bbh.Strings.Lookup("LABEL_FREE");
				bStep4 = true;
			}
			
			void Conclusion_PrimaryMagazine()
			{
				string title = Bbh.Strings.Lookup("TITLE_PAPPY");
				string message = Bbh.Strings.Lookup("ST_PAPPY_UPGRADE5");
				string button = Bbh.Strings.Lookup("OK");
				BbhCharacterPopupFsm.Create(CharacterType.Pappy,title,message,button,string.Empty, _Delay:0.25f);
			}

			void Intro_ShotgunTab()
			{
				string title = Bbh.Strings.Lookup("TITLE_PAPPY");
				string message = Bbh.Strings.Lookup("ST_PAPPY_UPGRADE6");
				string button = Bbh.Strings.Lookup("OK");
				BbhCharacterPopupFsm.Create(CharacterType.Pappy,title,message,button,string.Empty, _Delay:0.25f);
				
				bStep5 = true;
			}
			/// <summary>
			/// Step 6 enables the secondary tab handler.
			/// </summary>
			void ShowArrow_ShotgunTab()
			{
				_Arrow_Tab.SetActive(true);
				bStep6 = true;
			}

			/// <summary>
			/// Sets no flag; bStep6 is still on, and the close of this popup moves to the shotgun
			/// magazine arrow.
			/// </summary>
			void Intro_ShotgunMagazine()
			{
				string title = Bbh.Strings.Lookup("TITLE_PAPPY");
				string message = Bbh.Strings.Lookup("ST_PAPPY_UPGRADE7");
				string button = Bbh.Strings.Lookup("OK");
				BbhCharacterPopupFsm.Create(CharacterType.Pappy,title,message,button,string.Empty, _Delay:0.25f);
			}

			/// <summary>
			/// Reuses the same magazine arrow and label as step 4, now for the secondary gun, and
			/// enables step 7.
			/// </summary>
			void ShowArrow_ShotgunMagazine()
			{
				_Arrow_Magazine.SetActive(true);
				_MagazineLabel.text = Bbh.Strings.Lookup("LABEL_FREE");
				bStep7 = true;
			}

			void Conclusion_SecondaryMagazine()
			{
				string title = Bbh.Strings.Lookup("TITLE_PAPPY");
				string message = Bbh.Strings.Lookup("ST_PAPPY_UPGRADE8")+"\n"+Bbh.Strings.Lookup("ST_PAPPY_UPGRADE9");
				string button = Bbh.Strings.Lookup("OK");
				BbhCharacterPopupFsm.Create(CharacterType.Pappy,title,message,button,string.Empty, _Delay:0.25f);
			}

			#endregion

            /// <summary>
            /// Restores Button1's saved position and re-shows Button2 so the prompt works normally
            /// for purchases again.
            /// </summary>
            protected override void ExitState()
            {
                parentFsm._Prompt_Button1.transform.localPosition = _PromptButtonOriginPos;
				parentFsm._Prompt_Button2.SetActive(true);
            }
		}

		#endregion

		#region !-- AnimatingOutState --!

		/// <summary>
		/// Reverses the entry: unblurs the hunt map under the same condition used to blur it and
		/// plays the exit animations. It then polls until neither the fade nor the main root is
		/// animating and destroys the screen.
		/// </summary>
		class AnimatingOutState : BaseState
		{
			protected override void EnterState ()
			{
				base.EnterState ();
				if ( (Bbh.HuntMapScreenFsm != null) && (Bbh.HuntPreviewFsm == null) )
				{
					Bbh.HuntMapScreenFsm.Blur(false);
				}
				AnimationManager.PlayAnimation(parentFsm._MainRoot,BbhGuiAnimBank.Animations.Slide_Bottom_Out,true,false);
				AnimationManager.PlayAnimation(parentFsm._Fade,BbhGuiAnimBank.Animations.Fade_Out,true,false);
				// WaitOnAnimation is installed as the frame handler and starts polling after the
				// 0.01 delay passed to DelayFrameUpdate.
				DelayFrameUpdate(0.01f);
				SetFrameUpdateHandler(WaitOnAnimation);
			}

			void WaitOnAnimation()
			{
				if (!parentFsm._Fade.GetComponent<Animation>().isPlaying &&
				    !parentFsm._MainRoot.GetComponent<Animation>().isPlaying)
				{
					// The handler is cleared before Destroy, so no further polling runs against
					// the torn-down widgets.
					SetFrameUpdateHandler(null);
					parentFsm.Destroy();
				}
			}
		}

		#endregion


	}
}
