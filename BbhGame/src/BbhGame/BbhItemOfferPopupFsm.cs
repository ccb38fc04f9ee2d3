/*
 * Drives a modal popup that offers one item for purchase: a new gun, a gun part upgrade, a gun
 * skin or a player icon. A static Create overload builds at most one instance, kept in
 * Bbh.ItemOfferFsm, and the constructor works out the offer kind, title, sale data and stat text.
 * It then starts the state chain InitState, AnimatingInState, IdleState, then PurchaseState when
 * Buy is pressed, and AnimatingOutState before Destroy. All states share the popup's fields and
 * the GunOffer record through parentFsm. Purchases go through confirmation and can't-afford
 * dialogs, whose results come back as ScreenClosed messages, and then a server currency request.
 */
using System;
using BelviMex;
using BelviMex.CoreClasses;
using static BbhGame.BbhGun;

namespace BbhGame
{
	/// <summary>
	/// The four offer flags are checked in a fixed order everywhere: gun, upgrade, skin, then icon.
	/// Only one is expected to be set, and the first true flag decides the branch.
	/// </summary>
	public class BbhItemOfferPopupFsm : LgFsm
	{
		private bool bIsGunOffer = false;
		private bool bIsGunUpgradeOffer = false;
		private bool bIsSkinOffer = false;
		private bool bIsIconOffer = false;
		/// <summary>
		/// Sale state comes from the gun, skin or icon info in the constructor and is never set for
		/// upgrade offers. InitState uses it to show or hide the sale badge.
		/// </summary>
		private bool bIsOnSale = false;
		private int salePercent = 0;

		/// <summary>
		/// Per-offer data shared by all states. The StatText strings hold "min (max)" text built
		/// for gun offers. The max values are reused by SetStats to show what each part can reach.
		/// </summary>
		private class GunOffer
		{
			public bool bIsGunOffer;
			public bool bIsUpgradeOffer;
			public GunData.GunInfo GunInfo;
			public GunSkinData.GunSkinInfo SkinInfo;
			public GunPartType UpgradePart;
			public Gun Gun;
			public UnityEngine.GameObject ModelGo;
			public int ItemCost;
			public CurrencyType CostType;
			public bool bOwnGun;
			public string StatText_AimSpeed = string.Empty;
			public float maxAimSpeed;
			public string StatText_Damage = string.Empty;
			public float maxDamage;
			public string StatText_FireRate = string.Empty;
			public float maxFireRate;
			public string StatText_Magazine = string.Empty;
			public int maxMagazine;
			public string StatText_Recoil = string.Empty;
			public float maxRecoil;
			public string StatText_Reload = string.Empty;
			public float maxReload;
			public string SaleText = string.Empty;
		}
		/// <summary>
		/// Created in every constructor path, so the states can read it without a null check. Its
		/// Gun and GunInfo are filled only for gun, upgrade and skin offers.
		/// </summary>
		private GunOffer _CurrentGun;
		/// <summary>
		/// Created in InitState only for offers that show a gun model. Destroy and SetGun check it
		/// for null because icon offers never get one.
		/// </summary>
		private ItemHelperFsm _HelperFsm;

		// Root object(s)
		private UnityEngine.GameObject _MainPrefab;
		/// <summary>
		/// These fields stay null until InitState looks them up in the instantiated popup prefab.
		/// Any code that touches them must run after InitState has entered.
		/// </summary>
		private UnityEngine.GameObject _MainRoot;
		private UnityEngine.GameObject _WindowRoot;
		private UnityEngine.GameObject _CloseButton;
		private UnityEngine.GameObject _BuyButton;
		/// <summary>
		/// Set in the constructor and copied to the title label in InitState. It must be ready
		/// before that state runs.
		/// </summary>
		private string _TitleText;
		private IconData.IconInfo _iInfo;
		/// <summary>
		/// The currency used to pay. InitState copies it from the gun, skin or icon price data, or
		/// from the upgrade's fixed Jugs cost. Every PurchaseState branch switches on it.
		/// </summary>
		private CurrencyType _PriceType;

		// Icon root(s)
		private UnityEngine.GameObject _Icon_Root;
		private UnityEngine.GameObject _Icon_PlayerImage;
		private UnityEngine.GameObject _Icon_DecoRoot;

		// Window(s)
		private UILabel _TitleLabel;
		private UILabel _CostLabel;
		private UnityEngine.GameObject _CashIcon;
		private UnityEngine.GameObject _JugIcon;

		// Gun root(s)
		private UnityEngine.GameObject _GunRoot;
		private UnityEngine.GameObject _GunSpinner;
		private UnityEngine.GameObject _GunCollider;
		private UnityEngine.GameObject _GunModelRoot;
		private UnityEngine.Camera _GunCamera;
		/// <summary>
		/// Layer looked up by name in InitState. SetGun puts the gun model on it so the dedicated
		/// gun camera renders it.
		/// </summary>
		private int gunlayerId;
		/// <summary>
		/// Latches once the gun model has been instantiated, so SetGun, which runs every Idle
		/// frame, builds the model only once.
		/// </summary>
		private bool _bHaveSetGun = false;

		// Currency root(s)
		private UnityEngine.GameObject _CurrencyRoot_Jugs;
		private UILabel _CurrencyLabel_Jugs;
		private UnityEngine.GameObject _CurrencyRoot_Cash;
		private UILabel _CurrencyLabel_Cash;

		// Stats root(s)
		private UnityEngine.GameObject _StatsRoot;
		private UILabel _StatLabel_Damage;
		private UILabel _StatLabel_Magazine;
		private UILabel _StatLabel_ReloadRate;
		/// <summary>
		/// Filled only for upgrade and icon offers. InitState writes it to the upgrade label, which
		/// stays blank for gun and skin offers.
		/// </summary>
		private string _UpgradeStatText = string.Empty;
		private UILabel _UpgradeStatLabel;

		// Sale root(s)
		private UnityEngine.GameObject _Sale_Root;
		private UILabel _Sale_Label;

		/// <summary>
		/// Private so that instances come only from the Create overloads, each passing one kind of
		/// item. The branch order gun, upgrade, skin, else icon means the final else needs iInfo to
		/// be non-null.
		/// </summary>
		private BbhItemOfferPopupFsm (GunData.GunInfo gInfo = null, GunSkinData.GunSkinInfo sInfo = null, IconData.IconInfo iInfo = null,
			string upgradeGunId = "", GunPartType upgradePart = GunPartType.None)
		{
			// An upgrade is marked by a part other than None rather than by a gun id. The gun id
			// is used only to look up the player's owned gun.
			bIsGunOffer = (gInfo != null);
			bIsGunUpgradeOffer = (upgradePart != GunPartType.None);
			bIsSkinOffer = (sInfo != null);
			bIsIconOffer = (iInfo != null);

			// The offer flags are stored both here and on the popup itself, and later code reads
			// both copies.
			_CurrentGun = new GunOffer();
			_CurrentGun.GunInfo = gInfo;
			_CurrentGun.SkinInfo = sInfo;
			_CurrentGun.bIsGunOffer = (gInfo != null);
			_CurrentGun.bIsUpgradeOffer = (upgradePart != GunPartType.None);
			_iInfo = iInfo;

			// Gun offer: builds a fresh Gun from the model so the 3D preview and SetStats have a
			// gun at its base part levels. Then it computes, for each stat, the value at the
			// lowest and the highest part level.
			if (_CurrentGun.bIsGunOffer)
			{
				bIsOnSale = gInfo.IsOnSale();
				salePercent = gInfo.SalePercent();
				// The Gun must exist and be initialised before SetStats calls UpdateStats and
				// GetPartLevelByType on it.
				_CurrentGun.Gun = LgJsonNode.Create<Gun>(LgJsonNode.Permissions.ReadWrite);
				_CurrentGun.Gun.init(gInfo.GunModel);
				_TitleText = _CurrentGun.GunInfo.DisplayName;

				// Aim speed stat: * min * MAX
				string pad = " [888888][i](";
				// Each stat pairs the value at the minimum and maximum upgrade level, for example
				// "2 [888888][i](3.5)". The bracket codes are NGUI colour and italic markup. The
				// max value is also kept in GunOffer for the SetStats labels.
				float minAimSpeed = _CurrentGun.GunInfo.GetAimSpeed(_CurrentGun.GunInfo.GetSightUpgradeGunLevelMin(0));
				float maxAimSpeed = _CurrentGun.GunInfo.GetAimSpeed(_CurrentGun.GunInfo.GetSightUpgradeGunLevelMax(0));
				_CurrentGun.maxAimSpeed = maxAimSpeed;
				_CurrentGun.StatText_AimSpeed = minAimSpeed.ToString() + pad + maxAimSpeed.ToString() + ")";

				// Damage stat
				int minDamage = _CurrentGun.GunInfo.GetDamage(_CurrentGun.GunInfo.GetBarrelUpgradeGunLevelMin(0));
				int maxDamage = _CurrentGun.GunInfo.GetDamage(_CurrentGun.GunInfo.GetBarrelUpgradeGunLevelMax(0));
				_CurrentGun.maxDamage = maxDamage;
				// For multi-pellet guns the damage is shown per pellet with a count suffix. For
				// example, 40 and 75 damage with 8 pellets gives "40x8 [888888][i](75x8)".
				// Single-bullet guns get no suffix.
				string x = string.Empty;
				if (gInfo.BulletsPerShot > 1)
				{
					x = "x" + gInfo.BulletsPerShot.ToString();
				}

				_CurrentGun.StatText_Damage = LgString.NumberToStringWithCommas(minDamage) + x + pad + LgString.NumberToStringWithCommas(maxDamage) + x + ")";

				// Fire Rate stat
				float minFireRate = _CurrentGun.GunInfo.GetFireRate(_CurrentGun.GunInfo.GetTriggerUpgradeGunLevelMin(0));
				float maxFireRate = _CurrentGun.GunInfo.GetFireRate(_CurrentGun.GunInfo.GetTriggerUpgradeGunLevelMax(0));
				_CurrentGun.maxFireRate = maxFireRate;
				_CurrentGun.StatText_FireRate = minFireRate.ToString() + pad + maxFireRate.ToString() + ")";

				// Magazine stat
				int minMagazine = _CurrentGun.GunInfo.GetMagazine(_CurrentGun.GunInfo.GetMagazineUpgradeGunLevelMin(0));
				int maxMagazine = _CurrentGun.GunInfo.GetMagazine(_CurrentGun.GunInfo.GetMagazineUpgradeGunLevelMax(0));
				_CurrentGun.maxMagazine = maxMagazine;
				_CurrentGun.StatText_Magazine = minMagazine.ToString() + pad + maxMagazine.ToString() + ")";

				// Recoil stat
				float minRecoil = _CurrentGun.GunInfo.GetRecoil(_CurrentGun.GunInfo.GetStockUpgradeGunLevelMin(0));
				float maxRecoil = _CurrentGun.GunInfo.GetRecoil(_CurrentGun.GunInfo.GetStockUpgradeGunLevelMax(0));
				_CurrentGun.maxRecoil = maxRecoil;
				_CurrentGun.StatText_Recoil = minRecoil.ToString() + pad + maxRecoil.ToString() + ")";

				// Reload Speed stat
				float minReloadSpeed = _CurrentGun.GunInfo.GetReloadSpeed(_CurrentGun.GunInfo.GetActionUpgradeGunLevelMin(0));
				float maxReloadSpeed = _CurrentGun.GunInfo.GetReloadSpeed(_CurrentGun.GunInfo.GetActionUpgradeGunLevelMax(0));
				_CurrentGun.maxReload = maxReloadSpeed;
				_CurrentGun.StatText_Reload = minReloadSpeed.ToString() + pad + maxReloadSpeed.ToString() + ")";
			}
			else if (_CurrentGun.bIsUpgradeOffer)
			{
				// Upgrade offer: the preview Gun is the player's owned gun set up as if the chosen
				// part were one level higher. The price is the jug cost of that part upgrade, so
				// CostType is fixed to Jugs here and InitState leaves it alone.
				Gun currentGun = Bbh.CurrentPlayer.GetGunById(upgradeGunId);
				_CurrentGun.Gun = LgJsonNode.Create<Gun>(LgJsonNode.Permissions.ReadWrite);
				_CurrentGun.Gun.SetupPreviewGun(currentGun, upgradePart);

				_CurrentGun.UpgradePart = upgradePart;
				_CurrentGun.CostType = CurrencyType.Jugs;
				_CurrentGun.ItemCost = currentGun.GetJugsNeededForUpgradeByType(upgradePart);
				_CurrentGun.GunInfo = GunData.GetGunById(upgradeGunId);
				_TitleText = "Upgrade";
				// Only the Barrel, Magazine and Action parts are handled. For any other part the
				// stat stays None, current stays 0, and a debug assert fires, but the preview is
				// still requested.
				GunStatType stat = GunStatType.None;
				float current = 0f;
				float preview = 0f;
				switch (upgradePart)
				{
				case GunPartType.Barrel:
					_TitleText = "Damage Upgrade";
					stat = GunStatType.Damage;
					// Damage is compared against a head hit on a whitetail buck, the same
					// reference target SetStats uses, so both screens show comparable numbers.
					current = currentGun.CalcDamage(AnimalType.WhiteTail_Buck, HitColliderType.Head);
					break;
				case GunPartType.Magazine:
					_TitleText = "Magazine Upgrade";
					stat = GunStatType.Magazine;
					current = currentGun.Current_Magazine;
					break;
				case GunPartType.Action:
					_TitleText = "Reload Upgrade";
					stat = GunStatType.ReloadSpeed;
					current = currentGun.Current_ReloadSpeed;
					break;
				default:
					LgBaseClass.DebugAssert(false, "Add support for this GunPart: " + upgradeGunId + ", " + upgradePart);
					break;
				}
				preview = currentGun.PreviewStatByPart(stat, upgradePart);
				// The change is rounded to two decimals. For example, current 12 and preview
				// 12.456 give a difference of 0.456, which becomes 45.6, rounds to 46 and gives
				// 0.46. A drop such as 2.5 to 2.2 gives -0.3, which is written with " - " and
				// flipped to 0.3.
				float adj = UnityEngine.Mathf.RoundToInt((preview - current) * 100) / 100f;
				string between = "[BBBBBB][i](" + current.ToString();
				if (adj > 0)
				{
					between += " + ";
				}else
				{
					between += " - ";
					adj *= -1;
				}
				between += adj.ToString() + ")[-][/i] ";

				// The result reads like "Upgrade DAMAGE to [b][44FF44]13[/b][-] [BBBBBB][i](12 +
				// 1)[-][/i] ". The new value is bold green and the old value with its change
				// follows in grey italics.
				_UpgradeStatText = "Upgrade " + stat.ToString().ToUpper() + " to [b][44FF44]" + preview.ToString() + "[/b][-] " + between;
			}
			else if (_CurrentGun.SkinInfo != null)
			{
				// Skin offer: the gun is looked up by the skin's model and a base Gun is built
				// wearing the offered skin, so the preview shows that paint job.
				bIsOnSale = sInfo.IsOnSale();
				salePercent = sInfo.SalePercent();
				_CurrentGun.GunInfo = GunData.GetGunByModel(sInfo.GunModel);
				_CurrentGun.Gun = LgJsonNode.Create<Gun>(LgJsonNode.Permissions.ReadWrite);
				_CurrentGun.Gun.init(_CurrentGun.GunInfo.GunModel);
				_CurrentGun.Gun.CurrentSkin = sInfo.UniqueId;
				_TitleText = _CurrentGun.GunInfo.DisplayName + " - " + sInfo.DisplayName;
			}
			else
			{
				// Icon offer: no gun is built. _GunRoot stays hidden and InitState shows the icon
				// root instead.
				bIsOnSale = _iInfo.IsOnSale();
				salePercent = _iInfo.SalePercent();
				_TitleText = _iInfo.DisplayName + " Icon";
				_UpgradeStatText = "Customize your Player Icon!";
			}

			// Runs last so that the title, upgrade text and sale fields are already set whenever
			// InitState enters and reads them.
			SwapState(new InitState());
		}

		// STATIC
		public static BbhItemOfferPopupFsm Create (GunData.GunInfo gInfo)
		{
			// Singleton guard: if a popup is already open, the existing instance is returned and
			// the new argument is ignored. The slot is cleared again only in Destroy. The same
			// rule applies to every overload below.
			if (Bbh.ItemOfferFsm == null)
			{
				Bbh.ItemOfferFsm = new BbhItemOfferPopupFsm(gInfo);
			}
			return Bbh.ItemOfferFsm;
		}

		public static BbhItemOfferPopupFsm Create (GunSkinData.GunSkinInfo sInfo)
		{
			if (Bbh.ItemOfferFsm == null)
			{
				Bbh.ItemOfferFsm = new BbhItemOfferPopupFsm(null, sInfo);
			}
			return Bbh.ItemOfferFsm;
		}

		public static BbhItemOfferPopupFsm Create (IconData.IconInfo iInfo)
		{
			if (Bbh.ItemOfferFsm == null)
			{
				Bbh.ItemOfferFsm = new BbhItemOfferPopupFsm(null, null, iInfo);
			}
			return Bbh.ItemOfferFsm;
		}

		public static BbhItemOfferPopupFsm Create (string gunId, GunPartType pType)
		{
			if (Bbh.ItemOfferFsm == null)
			{
				Bbh.ItemOfferFsm = new BbhItemOfferPopupFsm(null, null, null, gunId, pType);
			}
			return Bbh.ItemOfferFsm;
		}

		/// <summary>
		/// Tears the popup down: the helper FSM, the whole instantiated prefab, then asset
		/// bookkeeping. It clears the singleton slot so a later Create can build a new popup, and
		/// broadcasts ScreenClosed so other screens can react.
		/// </summary>
		public override void Destroy ()
		{
			base.Destroy();

			if (_HelperFsm != null)
			{
				_HelperFsm.DestroySafe();
			}
			// _MainPrefab is the root found by UID after the prefab is instantiated, so destroying
			// it also removes the gun model parented beneath it.
			UnityEngine.Object.Destroy(_MainPrefab);

			AssetManager.NotifyAssetsDeleted();

			Bbh.ItemOfferFsm = null;

			// Send a message saying we're closing
			BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(LgObject.GetDefaultName<BbhItemOfferPopupFsm>(), false), false);
		}

		/*******************
		 * 	SHARED STATE	*
		 *******************/
		private class BaseState : LgNguiFsmState<BbhItemOfferPopupFsm>
		{
			/// <summary>
			/// Helpers shared by all popup states. Each reads and writes the owning popup through
			/// parentFsm.
			/// </summary>
			public BaseState ()
				: base()
			{}
			/// <summary>
			/// Builds the 3D gun preview, retrying every frame from IdleState. It waits, with the
			/// spinner showing, until the shared hunt bundle is loaded, then instantiates the gun
			/// prefab once. Icon offers skip it entirely.
			/// </summary>
			protected void SetGun ()
			{
				if ((parentFsm.bIsGunOffer) || (parentFsm.bIsGunUpgradeOffer) || (parentFsm.bIsSkinOffer))
				{
					if (parentFsm._bHaveSetGun == false)
					{
						// While the bundle is not yet loaded, the else branch keeps the spinner
						// visible and _bHaveSetGun stays false, so the next frame tries again.
						if (BundleManager.IsBundleLoaded("BundleName_SharedHuntStuff") && (parentFsm._CurrentGun != null))
						{
							if (parentFsm._HelperFsm != null)
							{
								parentFsm._HelperFsm.ResetGunSpin();
							}
							// Let's delete the current gun model we have on display, if it exists
							if (parentFsm._CurrentGun.ModelGo != null)
							{
								// DestroyImmediate removes any earlier model within this call,
								// before the replacement is created under the same root.
								UnityEngine.Object.DestroyImmediate(parentFsm._CurrentGun.ModelGo);
								parentFsm._CurrentGun.ModelGo = null;
							}
							// Load prefab
							UnityEngine.Object loadedObject = null;
							loadedObject = AssetManager.LoadObjectFromAssetBundle("BundleName_SharedHuntStuff", parentFsm._CurrentGun.GunInfo.PrefabName, typeof(UnityEngine.GameObject));

							// Instantiate model, prepare it
							parentFsm._CurrentGun.ModelGo = AssetManager.InstantiatePrefab(loadedObject);
							NGUITools.SetLayer(parentFsm._CurrentGun.ModelGo, parentFsm.gunlayerId);
							parentFsm._CurrentGun.ModelGo.transform.parent = parentFsm._GunModelRoot.transform;
							UnityEngine.Vector3 pos = UnityEngine.Vector3.zero;
							float scale = 1f;
							// Per-prefab offsets and scale fit each model into the preview frame.
							// An unknown prefab name trips a debug assert but is still shown at
							// the origin with scale 1.
							switch (parentFsm._CurrentGun.GunInfo.PrefabName)
							{
							case "Rifle_Economy":	pos = new UnityEngine.Vector3(0f, 0.03f, -0.145f);	break;
							case "Rifle_Pinpoint":	pos = new UnityEngine.Vector3(0f, 0.035f, -0.222f);	break;
							case "Rifle_PeaShooter":	pos = new UnityEngine.Vector3(0f, 0f, -0.13f);	break;
							case "Rifle_Huntmaster":	pos = new UnityEngine.Vector3(0f, 0f, -0.15f);	break;
							case "Rifle_MSG":
								pos = new UnityEngine.Vector3(0f, -0.01f, -0.195f);
								scale = 0.9f;
								break;
							case "Shotgun_Economy":	pos = new UnityEngine.Vector3(0f, 0.06f, -0.13f);	break;
							case "Shotgun_Havok":	pos = new UnityEngine.Vector3(0f, 0.065f, -0.2f);	break;
							case "Shotgun_Spaz":	pos = new UnityEngine.Vector3(0f, 0.02f, -0.28f);	break;
							default:	LgBaseClass.DebugAssert(false, "Add support for this model type: " + parentFsm._CurrentGun.GunInfo.PrefabName);	break;
							}
							// The transform is reset fully after parenting, so only these local
							// values decide placement. The Euler angles set last override the
							// identity rotation.
							parentFsm._CurrentGun.ModelGo.transform.localPosition = pos;
							parentFsm._CurrentGun.ModelGo.transform.localRotation = UnityEngine.Quaternion.identity;
							parentFsm._CurrentGun.ModelGo.transform.localEulerAngles = new UnityEngine.Vector3(270f, 90f, 0f);
							parentFsm._CurrentGun.ModelGo.transform.localScale = new UnityEngine.Vector3(scale, scale, scale);

							// Setup gun
							GunSetupHelper helper = parentFsm._CurrentGun.ModelGo.GetComponent<GunSetupHelper>();
							// GunSetupHelper, when the prefab has one, applies the Gun's data to
							// the model. This is how a skin offer's CurrentSkin and an upgrade's
							// preview parts become visible.
							if (helper != null)
							{
								helper.SetupGun(parentFsm._CurrentGun.Gun);
							}

							// Play our weapon idle animation
							AnimationManager.PlayAnimation(parentFsm._GunModelRoot, BbhGuiAnimBank.Animations.WeaponBounce, false, false);

							// Marks the model as built and hides the spinner. Only plain gun
							// offers fill the stats panel. For upgrade and skin offers _StatsRoot
							// stays inactive.
							parentFsm._bHaveSetGun = true;
							parentFsm._GunSpinner.SetActive(false);
							// Setup the stats?
							if(parentFsm._CurrentGun.bIsGunOffer)
								SetStats();
						}
						else
						{
							parentFsm._GunSpinner.SetActive(true);
						}
					}
				}
			}

			/// <summary>
			/// Sets the player metric flag matching a purchased gun's unique id. Rifle_Basic
			/// records nothing, Shotgun_Basic records the slot-B name instead of a flag, and
			/// unknown ids trip a debug assert.
			/// </summary>
			public void AddToMeticsForUnlockedGuns(string uniqueId)
			{
				switch (uniqueId)
				{
				case "Rifle_Basic":
					break;
				case "Rifle_Pinpoint":
					Bbh.CurrentPlayer.Metrics.ReningtonM250Unlocked = true;
					break;
				case "Rifle_Huntmaster":
					Bbh.CurrentPlayer.Metrics.HuntmasterUnlocked = true;
					break;
				case "Rifle_MSG":
					Bbh.CurrentPlayer.Metrics.MSGUnlocked = true;
					break;
				case "Shotgun_Basic":
					Bbh.CurrentPlayer.Metrics.GunEquipedSlotB = "Pappy's Shotgun";
					break;
				case "Shotgun_Havok":
					Bbh.CurrentPlayer.Metrics.HavokUnlocked = true;
					break;
				case "Shotgun_Spaz":
					Bbh.CurrentPlayer.Metrics.SpazUnlocked = true;
					break;
				default:
					LgBaseClass.DebugAssert(false, "Add support for this guntype: " + parentFsm._CurrentGun.GunInfo.UniqueId);
					break;
				}
			}

			/// <summary>
			/// Copies the server-side Cash and Jugs balances into the popup's currency labels. Idle
			/// and Purchase states call it every half second so the labels track changes made
			/// elsewhere, such as in the store.
			/// </summary>
			protected void SetCurrencies ()
			{
				parentFsm._CurrencyLabel_Cash.text = BelviMex.CoreClasses.LgString.NumberToStringWithCommas(Bbh.Server.Cash);
				parentFsm._CurrencyLabel_Jugs.text = BelviMex.CoreClasses.LgString.NumberToStringWithCommas(Bbh.Server.Jugs);
			}

			/// <summary>
			/// Fills the three stat labels with the gun's current values. The stat's maximum is
			/// appended only while the related part is below its max level. For example, magazine
			/// level 2 of 5 with 6 rounds now and 10 at best gives "6 [i][666666](10)". A maxed
			/// part shows just its value.
			/// </summary>
			protected void SetStats ()
			{
				// Stats are recomputed before reading, so the Current_* values reflect the Gun
				// built in the constructor.
				parentFsm._CurrentGun.Gun.UpdateStats();
				parentFsm._StatsRoot.SetActive(true);

				int actionLevel = parentFsm._CurrentGun.Gun.GetPartLevelByType(GunPartType.Action);
				int barrelLevel = parentFsm._CurrentGun.Gun.GetPartLevelByType(GunPartType.Barrel);
				int magazineLevel = parentFsm._CurrentGun.Gun.GetPartLevelByType(GunPartType.Magazine);
				int sightLevel = parentFsm._CurrentGun.Gun.GetPartLevelByType(GunPartType.Sight);
				int stockLevel = parentFsm._CurrentGun.Gun.GetPartLevelByType(GunPartType.Stock);
				int triggerLevel = parentFsm._CurrentGun.Gun.GetPartLevelByType(GunPartType.Trigger);

				int actionMaxLevel = parentFsm._CurrentGun.Gun.GetPartMaxLevel(GunPartType.Action);
				int barrelMaxLevel = parentFsm._CurrentGun.Gun.GetPartMaxLevel(GunPartType.Barrel);
				int magazineMaxLevel = parentFsm._CurrentGun.Gun.GetPartMaxLevel(GunPartType.Magazine);
				int sightMaxLevel = parentFsm._CurrentGun.Gun.GetPartMaxLevel(GunPartType.Sight);
				int stockMaxLevel = parentFsm._CurrentGun.Gun.GetPartMaxLevel(GunPartType.Stock);
				int triggerMaxLevel = parentFsm._CurrentGun.Gun.GetPartMaxLevel(GunPartType.Trigger);

				// The comparison is >= rather than ==, so a level above the max also counts as
				// maxed and shows no max suffix.
				bool isMaxActionLevel = actionLevel >= actionMaxLevel;
				bool isMaxBarrelLevel = barrelLevel >= barrelMaxLevel;
				bool isMaxMagazineLevel = magazineLevel >= magazineMaxLevel;
				bool isMaxSightLevel = sightLevel >= sightMaxLevel;
				bool isMaxStockLevel = stockLevel >= stockMaxLevel;
				bool isMaxTriggerLevel = triggerLevel >= triggerMaxLevel;
				string levelVal = "lvl ";

				// Bullets per shot
				string x = string.Empty;
				// The same pellet suffix as the constructor's damage text is applied to both the
				// current and the max damage.
				if (parentFsm._CurrentGun.GunInfo.BulletsPerShot > 1)
				{
					x = "x" + parentFsm._CurrentGun.GunInfo.BulletsPerShot;
				}

				// Current values come from the Gun, while the max values were computed once in the
				// constructor from GunInfo. Reload maps to the Action part, damage to Barrel and
				// magazine to Magazine.
				float reloadSpeed	    = parentFsm._CurrentGun.Gun.Current_ReloadSpeed;
				float damage			= parentFsm._CurrentGun.Gun.CalcDamage(AnimalType.WhiteTail_Buck, HitColliderType.Head);
				float magazine		    = parentFsm._CurrentGun.Gun.Current_Magazine;
				float aimSpeed	        = parentFsm._CurrentGun.Gun.Current_AimSpeed;
				float recoil		    = parentFsm._CurrentGun.Gun.Current_Recoil;
				float fireRate		    = parentFsm._CurrentGun.Gun.Current_FireRate;
				float maxReloadSpeed    = parentFsm._CurrentGun.maxReload;
				float maxDamage		    = parentFsm._CurrentGun.maxDamage;
				int maxMagazine		    = parentFsm._CurrentGun.maxMagazine;
				float maxAimSpeed       = parentFsm._CurrentGun.maxAimSpeed;
				float maxRecoil		    = parentFsm._CurrentGun.maxRecoil;
				float maxFireRate	    = parentFsm._CurrentGun.maxFireRate;

				parentFsm._StatLabel_ReloadRate.text 	= reloadSpeed.ToString();
				parentFsm._StatLabel_Damage.text		= damage.ToString() + x;
				parentFsm._StatLabel_Magazine.text 	= magazine.ToString();

				string pad2 = " [i][666666](";
				string pad3 = ")";

				if (! isMaxActionLevel) 
				{
					parentFsm._StatLabel_ReloadRate.text += pad2 + maxReloadSpeed + pad3;
				}
				if (! isMaxBarrelLevel) 
				{
					parentFsm._StatLabel_Damage.text += pad2 + maxDamage + x + pad3;
				}
				if (! isMaxMagazineLevel) 
				{
					parentFsm._StatLabel_Magazine.text  += pad2 + maxMagazine + pad3;
				}
			}
		}

		/*******************
		 * 	INIT STATE	*
		 *******************/
		private class InitState : BaseState
		{
			/// <summary>
			/// Instantiates the popup prefab under the UI root and resolves every widget by a fixed
			/// UID. It then configures the gun preview or the icon view, the price and the currency
			/// display for the offer kind, resets the item offer counter and moves to
			/// AnimatingInState.
			/// </summary>
			protected override void EnterState ()
			{
				base.EnterState();

				UnityEngine.Object loadedObject = null;
				// The popup prefab must be loaded and instantiated before any FindGameObjectByUID
				// call below, because those UIDs identify objects inside this prefab.
				loadedObject = AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "ItemOfferPopup", typeof (UnityEngine.GameObject));

				UnityEngine.GameObject go = AssetManager.InstantiatePrefab(loadedObject);
				go.transform.parent = BbhMainFsm._UiScreenRoot.transform;
				go.transform.localPosition = UnityEngine.Vector3.zero;
				go.transform.localRotation = UnityEngine.Quaternion.identity;
				go.transform.localScale = UnityEngine.Vector3.one;
				int layer = UnityEngine.LayerMask.NameToLayer("GUI");
				NGUITools.SetLayer(go, layer);

				// Setup objects we will need
				parentFsm.gunlayerId = UnityEngine.LayerMask.NameToLayer ("GunScreen_Gun");
				parentFsm._MainPrefab 			= AssetManager.FindGameObjectByUID(1441737208);
				parentFsm._MainRoot 			= AssetManager.FindGameObjectByUID(1441737209);
				// Alpha starts at 0 and the window starts 3000 units below the centre, so nothing
				// is visible until AnimatingInState fades and slides them in.
				parentFsm._MainRoot.GetComponent<AnimatedAlpha>().alpha = 0f;
				parentFsm._WindowRoot 			= AssetManager.FindGameObjectByUID(1441737210);
				parentFsm._WindowRoot.transform.localPosition = new UnityEngine.Vector3(0.0f, -3000.0f, 0.0f);
				parentFsm._CloseButton			= AssetManager.FindGameObjectByUID(1441737214);
				parentFsm._BuyButton			= AssetManager.FindGameObjectByUID(1441737213);
				parentFsm._TitleLabel			= AssetManager.FindGameObjectByUID(1441737212).GetComponent<UILabel>();
				parentFsm._TitleLabel.text		= parentFsm._TitleText;
				parentFsm._CostLabel			= AssetManager.FindGameObjectByUID(1441737217).GetComponent<UILabel>();
				parentFsm._CashIcon				= AssetManager.FindGameObjectByUID(1441737216);
				parentFsm._JugIcon				= AssetManager.FindGameObjectByUID(1441737215);
				parentFsm._GunRoot				= AssetManager.FindGameObjectByUID(1445893817);
				// The gun root and spinner start hidden. They are switched on only in the gun,
				// upgrade and skin branch below, leaving icon offers without a 3D view.
				parentFsm._GunRoot.SetActive(false);
				parentFsm._GunSpinner			= AssetManager.FindGameObjectByUID(1441745979);
				parentFsm._GunSpinner.SetActive(false);
				parentFsm._GunCollider			= AssetManager.FindGameObjectByUID(1441745978);
				parentFsm._GunModelRoot			= AssetManager.FindGameObjectByUID(1441737205);
				parentFsm._GunCamera			= AssetManager.FindGameObjectByUID(1441737211).GetComponent<UnityEngine.Camera>();

				// Track whether we're buying with cash or jugs
				bool useCash = false;
				// These stay false unless a branch below recognises the price type. If neither is
				// set, both currency icons and both balance roots end up hidden.
				bool useJugs = false;

				// Icon specifics
				parentFsm._Icon_Root			= AssetManager.FindGameObjectByUID(1445893818);
				parentFsm._Icon_Root.SetActive(false);
				parentFsm._Icon_PlayerImage		= AssetManager.FindGameObjectByUID(1445893819);
				parentFsm._Icon_DecoRoot		= AssetManager.FindGameObjectByUID(1445893820);

				// Currency setup
				parentFsm._CurrencyRoot_Jugs	= AssetManager.FindGameObjectByUID(1441817715);
				// The balance labels are limited to a single line, then filled right away so the
				// first frame already shows the balances.
				parentFsm._CurrencyLabel_Jugs	= LgBaseClass.GameObjectFindChild(parentFsm._CurrencyRoot_Jugs, "Label").GetComponent<UILabel>();
				parentFsm._CurrencyLabel_Jugs.maxLineCount = 1;
				parentFsm._CurrencyRoot_Cash	= AssetManager.FindGameObjectByUID(1441817714);
				parentFsm._CurrencyLabel_Cash	= LgBaseClass.GameObjectFindChild(parentFsm._CurrencyRoot_Cash, "Label").GetComponent<UILabel>();
				parentFsm._CurrencyLabel_Cash.maxLineCount = 1;
				SetCurrencies();

				// Stats
				// Setup objects we will need
				parentFsm._StatsRoot	 			= AssetManager.FindGameObjectByUID(1441818449);
				parentFsm._StatsRoot.SetActive(false);
				parentFsm._StatLabel_Damage	 		= AssetManager.FindGameObjectByUID(1441818453).GetComponent<UILabel>();
				parentFsm._StatLabel_Magazine 		= AssetManager.FindGameObjectByUID(1441818454).GetComponent<UILabel>();
				parentFsm._StatLabel_ReloadRate		= AssetManager.FindGameObjectByUID(1441818455).GetComponent<UILabel>();
				parentFsm._UpgradeStatLabel			= AssetManager.FindGameObjectByUID(1442250189).GetComponent<UILabel>();
				parentFsm._UpgradeStatLabel.text	= parentFsm._UpgradeStatText;

				// Sale specifics
				parentFsm._Sale_Root				= AssetManager.FindGameObjectByUID(1447973579);
				// The sale badge follows the constructor's sale flag. Its label reads, for
				// example, "[i]25% OFF" when salePercent is 25.
				parentFsm._Sale_Root.SetActive(parentFsm.bIsOnSale);
				parentFsm._Sale_Label				= AssetManager.FindGameObjectByUID(1447973580).GetComponent<UILabel>();
				parentFsm._Sale_Label.text			= "[i]" + parentFsm.salePercent + "% OFF";

				// Gun, skin and upgrade offers share the 3D preview. The spinner is shown here and
				// hidden by SetGun once the model exists.
				if ((parentFsm.bIsGunOffer) || (parentFsm.bIsSkinOffer) || (parentFsm.bIsGunUpgradeOffer))
				{
					parentFsm._GunSpinner.SetActive(true);
					parentFsm._GunRoot.SetActive(true);

					// Setup price
					if (parentFsm.bIsGunOffer)
					{
						// The upgrade branch is left empty because the constructor already set
						// ItemCost and CostType to the part's jug cost.
						parentFsm._CurrentGun.ItemCost	= parentFsm._CurrentGun.GunInfo.GetCost();
						parentFsm._CurrentGun.CostType	= parentFsm._CurrentGun.GunInfo.PriceType;
					}
					else if (parentFsm.bIsGunUpgradeOffer)
					{}
					else if (parentFsm.bIsSkinOffer)
					{
						parentFsm._CurrentGun.ItemCost = parentFsm._CurrentGun.SkinInfo.GetCost();
						parentFsm._CurrentGun.CostType = parentFsm._CurrentGun.SkinInfo.PriceType;
					}
					parentFsm._CostLabel.text 		= BelviMex.CoreClasses.LgString.NumberToStringWithCommas(parentFsm._CurrentGun.ItemCost);
					parentFsm._PriceType = parentFsm._CurrentGun.CostType;
					// The cost type decides which currency icon and balance the popup shows. An
					// unsupported type only trips a debug assert and leaves both hidden.
					switch (parentFsm._CurrentGun.CostType)
					{
					case CurrencyType.Cash:
						useCash = true;
						break;
					case CurrencyType.Jugs:
						useJugs = true;
						break;
					default:
						LgBaseClass.DebugAssert(false, "Add support for this price type: " + parentFsm._CurrentGun.CostType);
						break;
					}

					// Calc a fov based off screen resolution
					float fovRatio = (float)UnityEngine.Screen.width / (float)UnityEngine.Screen.height;
					// we want to see 2x as much in the gun with a 21:9 as with 16:9
					LgBaseClass.LogError("fovRatio: " + fovRatio);
					// Widens the gun camera on narrower screens. A 16:9 ratio (1.7777) or wider
					// gives 0 and FOV 30. A 4:3 screen (1.3333) gives 0.4444, which is clamped to
					// 0.3333, so the factor is 1 and the FOV is 39. Ratios in between scale
					// linearly.
					float percentToAdd = UnityEngine.Mathf.Clamp(1.7777f - fovRatio, 0f, .3333f) / .3333f;
					LgBaseClass.LogError("percentToAdd: " + percentToAdd);
					parentFsm._GunCamera.fieldOfView = 30f + (9f * percentToAdd);
					// The helper FSM is created only for gun-type offers. SetGun resets its spin
					// and Destroy tears it down.
					parentFsm._HelperFsm = new ItemHelperFsm(parentFsm);
				}
				else if (parentFsm.bIsIconOffer)
				{
					// Setup icon
					parentFsm._Icon_Root.SetActive(true);
					// Try getting fb pic
					if (LgFacebookManager.ILgFacebookManager.FacebookManager.Me != null)
					{
						// The player's picture is used only when a cached texture already exists
						// for the signed-in user. Otherwise the prefab's default image stays.
						UnityEngine.Texture playerImg = LgFacebookManager.ILgFacebookManager.FacebookManager.GetCachedTexture(LgFacebookManager.ILgFacebookManager.FacebookManager.Me.Id);
						if (playerImg != null)
						{
							parentFsm._Icon_PlayerImage.GetComponent<UITexture>().mainTexture = playerImg;
						}
					}
					// Activate the right decorator
					for (int i = 0; i < parentFsm._Icon_DecoRoot.transform.childCount; ++i)
					{
						UnityEngine.Transform child = parentFsm._Icon_DecoRoot.transform.GetChild(i);
						UnityEngine.GameObject childGo = child.gameObject;
						// Every decoration child is switched off except the one whose name equals
						// the icon's ImageName. If no name matches, no decoration is shown.
						if ((parentFsm._iInfo != null) && (childGo.name == parentFsm._iInfo.ImageName))
						{
							childGo.SetActive(true);
						}
						else
						{
							childGo.SetActive(false);
						}
					}
					// Setup price
					parentFsm._CostLabel.text = BelviMex.CoreClasses.LgString.NumberToStringWithCommas(parentFsm._iInfo.GetCost());
					// The icon's price type is stored for PurchaseState, and the currency display
					// is chosen the same way as for gun-type offers.
					parentFsm._PriceType = parentFsm._iInfo.PriceType;
					switch (parentFsm._iInfo.PriceType)
					{
					case CurrencyType.Cash:
						useCash = true;
						break;
					case CurrencyType.Jugs:
						useJugs = true;
						break;
					default:
						LgBaseClass.DebugAssert(false, "Add support for this price type: " + parentFsm._iInfo.PriceType);
						break;
					}
				}

				// CURRENCY SETUP
				parentFsm._CashIcon.SetActive(useCash);
				// Only the currency matching the price is shown, both as the cost icon and as the
				// player's balance. The item offer counter is then reset, and the popup moves on
				// to animate in.
				parentFsm._JugIcon.SetActive(useJugs);
				parentFsm._CurrencyRoot_Cash.SetActive(useCash);
				parentFsm._CurrencyRoot_Jugs.SetActive(useJugs);

				// Let's wipe out the item offer count
				Bbh.PlayerProgression.ResetCount_ItemOffer();


				// Next!
				SwapState(new AnimatingInState());
			}
		}

		/**************************
		 * 	ANIMATING-IN STATE	*
		 **************************/
		private class AnimatingInState : BaseState
		{
			/// <summary>
			/// Plays the fade and slide-in clips, then polls until the window's slide finishes
			/// before going idle.
			/// </summary>
			protected override void EnterState ()
			{
				// Play animation
				AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Fade_In, false, false);
				AnimationManager.PlayAnimation(parentFsm._WindowRoot, BbhGuiAnimBank.Animations.Slide_Bottom_In, false, false);

				// The short delay gives the clips time to start, because WaitOnAnimation treats a
				// window Animation that is not playing as finished.
				DelayFrameUpdate(0.01f);
				SetFrameUpdateHandler(WaitOnAnimation);
			}

			private void WaitOnAnimation ()
			{
				// Only the window's Animation is checked. The fade on _MainRoot is assumed to
				// finish no later than the slide.
				if (parentFsm._WindowRoot.GetComponent<UnityEngine.Animation>().isPlaying == false)
				{
					SwapState(new IdleState());
				}
			}
		}

		/******************
		 * 	IDLE STATE	*
		 ******************/
		private class IdleState : BaseState
		{
			/// <summary>
			/// Each visit to Idle gets a fresh instance, so the half-second currency timer restarts
			/// whenever the popup returns here.
			/// </summary>
			private bool bBlockInteraction = false;
			private float gunUpdateDelay = 0f;
			private float currencyCheckDelay = 0f;

			protected override void EnterState ()
			{
				// The gun camera is turned on only once the popup is fully shown, and
				// AnimatingOutState turns it off again.
				parentFsm._GunCamera.gameObject.SetActive(true);
				SetClickHandler(parentFsm._CloseButton, ClickedButton_Close);
				SetClickHandler(parentFsm._BuyButton, ClickedButton_Buy);
			}

			/// <summary>
			/// Each Buy press creates a new PurchaseState, so its flags and price start fresh on
			/// every attempt.
			/// </summary>
			private void ClickedButton_Buy (UnityEngine.GameObject go)
			{
				Bbh.SoundPlayer.ButtonClick();
				AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out, false, false);
				SwapState(new PurchaseState());
			}

			private void ClickedButton_Close (UnityEngine.GameObject go)
			{
				Bbh.SoundPlayer.ButtonClick();
				AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out, false, false);
				// The 0.15 second delay lets the button's flash animation play before the popup
				// starts animating out.
				SwapState(new LgFsmHelperStates.DelaySwapState(new AnimatingOutState(), .15f));
			}

			protected override void FrameUpdate ()
			{
				// SetGun runs every frame but does work only until the model has been built, or
				// not at all for icon offers.
				SetGun();

				currencyCheckDelay += UnityEngine.Time.deltaTime;
				// The timer collects frame time and refreshes the balances once it passes 0.5
				// seconds, then starts again from 0.
				if (currencyCheckDelay > .5f)
				{
					currencyCheckDelay = 0f;
					SetCurrencies();
				}
			}
		}

		/********************
		 * 	PURCHASE STATE	*
		 ********************/
		private class PurchaseState : BaseState
		{
			/// <summary>
			/// Purchase state flow: confirm or can't-afford dialog, then the server spend request,
			/// then the response handler. Success or failure is applied through dialogs whose
			/// ScreenClosed messages MenuClosedHandler sorts using the flags below.
			/// </summary>
			private GunData.GunInfo gunInfo = null;
			private GunSkinData.GunSkinInfo skinInfo = null;
			private bool bPurchaseComplete = false;
			private int itemPrice = 0;
			private bool bCanAfford;
			private bool bShowingCantAfford;
			private bool bFailedPurchase;
			private bool bHaveVerified;
			private float currencyCheckDelay;

			/// <summary>
			/// Takes a fresh price, checks the server balance in the stored price type, then opens
			/// either the confirmation or the can't-afford dialog. The message handlers are
			/// registered after the dialog is created.
			/// </summary>
			protected override void EnterState ()
			{
				// Figure out if we can afford this or not
				if (parentFsm.bIsGunOffer)
				{
					gunInfo = parentFsm._CurrentGun.GunInfo;
					itemPrice = gunInfo.GetCost();
				}
				else if (parentFsm.bIsGunUpgradeOffer)
				{
					itemPrice = parentFsm._CurrentGun.ItemCost;
				}
				else if (parentFsm.bIsSkinOffer)
				{
					skinInfo = parentFsm._CurrentGun.SkinInfo;
					itemPrice = skinInfo.GetCost();
				}
				else if (parentFsm.bIsIconOffer)
				{
					itemPrice = parentFsm._iInfo.GetCost();
				}
				// Gun, skin and icon prices are read again through GetCost, while an upgrade uses
				// the cost stored at construction. An unknown price type leaves bCanAfford false,
				// so the can't-afford path is taken.
				switch (parentFsm._PriceType)
				{
				case CurrencyType.Cash:
					bCanAfford = (Bbh.Server.Cash >= itemPrice);
					break;
				case CurrencyType.Jugs:
					bCanAfford = (Bbh.Server.Jugs >= itemPrice);
					break;
				default:
					LgBaseClass.DebugAssert(false, "Add support for this price type: " + parentFsm._PriceType);
					break;
				}

				// Either path only opens a dialog. The actual spend starts in MakePurchase after
				// the player confirms.
				if (bCanAfford == true)
				{
					VerifyMakePurchase();
				}
				else
				{
					// Let the player know they can't afford this gun; maybe offer a way to get more
					CantAfford();
				}

				AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(MenuClosedHandler, false);
				AddMessageHandler<BbhFsmMessages.Server.CurrencyModifyResponse>(PurchaseResult, true);
			}

			protected override void FrameUpdate ()
			{
				currencyCheckDelay += UnityEngine.Time.deltaTime;
				if (currencyCheckDelay > .5f)
				{
					currencyCheckDelay = 0f;
					SetCurrencies();
				}
			}

			/// <summary>
			/// Handles the server's reply to the spend request. It refreshes the balances and hides
			/// the transaction spinner before branching on the error flag.
			/// </summary>
			private void PurchaseResult (BbhFsmMessages.Server.CurrencyModifyResponse m)
			{
				SetCurrencies();
				Bbh.ShowTransactionSpinner(false);
				if (m.Error == true)
				{
					PurchaseFailed();
				}
				else
				{
					PurchaseSuccess();
				}
			}

			/// <summary>
			/// Grants the bought item locally and records metrics. Gun and skin offers open the
			/// receive-weapon screen and leave the popup open until that screen's ScreenClosed
			/// arrives. Upgrade and icon offers animate out immediately.
			/// </summary>
			private void PurchaseSuccess ()
			{
				SetCurrencies();
				bPurchaseComplete = true;

				if (parentFsm.bIsGunOffer)
				{
					// The new gun is also equipped: rifles go into the primary slot and metric
					// slot A, shotguns into the secondary slot and slot B.
					Bbh.CurrentPlayer.GiveWeapon(gunInfo.GunModel);
					// Set player's current weapon
					switch (gunInfo.GunType)
					{
					case GunType.Rifle:
						Bbh.CurrentPlayer.PrimaryWeaponId = gunInfo.UniqueId;
						Bbh.CurrentPlayer.Metrics.GunEquipedSlotA = gunInfo.DisplayName;
						break;
					case GunType.Shotgun:
						Bbh.CurrentPlayer.SecondaryWeaponId = gunInfo.UniqueId;
						Bbh.CurrentPlayer.Metrics.GunEquipedSlotB = gunInfo.DisplayName;
						break;
					default:
						LgBaseClass.DebugAssert(false, "Add support for this guntype: " + gunInfo.GunType);
						break;
					}

					AddToMeticsForUnlockedGuns(gunInfo.UniqueId);

					// Metrics
					Bbh.Metrics.AddProperty("PurchasedGun", gunInfo.UniqueId);
					Bbh.Metrics.TrackEvent("PurchaseSuccess_ItemOffer_Gun");

					BbhReceiveWeaponScreenFsm.Create(gunInfo.GunModel);
				}
				else if (parentFsm.bIsGunUpgradeOffer)
				{
					// The part is upgraded on the player's own gun, not on the preview copy. The
					// level metric below is read after the upgrade, so it records the new level.
					Bbh.CurrentPlayer.GetGunById(parentFsm._CurrentGun.GunInfo.UniqueId).UpgradePart(parentFsm._CurrentGun.UpgradePart);
					Bbh.SoundPlayer.LevelUp();

					// Metrics
					Bbh.Metrics.AddProperty("UpgradedGun", parentFsm._CurrentGun.GunInfo.UniqueId);
					Bbh.Metrics.AddProperty("UpgradedPart", parentFsm._CurrentGun.UpgradePart.ToString());
					Bbh.Metrics.AddProperty("UpgradedLevel", Bbh.CurrentPlayer.GetGunById(parentFsm._CurrentGun.GunInfo.UniqueId).GetPartLevelByType(parentFsm._CurrentGun.UpgradePart));
					Bbh.Metrics.TrackEvent("PurchaseSuccess_ItemOffer_GunUpgrade");

					Bbh.Server.SaveGame();

					// Next!
					SwapState(new AnimatingOutState());
				}
				else if (parentFsm.bIsSkinOffer)
				{
					// Add skin to player's owned
					Bbh.CurrentPlayer.GunSkinsOwned.Add(skinInfo.UniqueId, -1);
					// Set skin as equipped on current gun's model
					Gun g = Bbh.CurrentPlayer.GetGunById((GunData.GetGunByModel(skinInfo.GunModel).UniqueId));
					// The skin is equipped on the player's owned gun of the skin's model, found
					// through GunData by model and then by unique id.
					g.CurrentSkin = skinInfo.UniqueId;

					// Metrics
					Bbh.Metrics.AddProperty("PurchasedSkin", parentFsm._CurrentGun.SkinInfo.UniqueId);
					Bbh.Metrics.TrackEvent("PurchaseSuccess_ItemOffer_Skin");

					BbhReceiveWeaponScreenFsm.Create(parentFsm._CurrentGun.GunInfo.GunModel, skinInfo);
				}
				else if (parentFsm.bIsIconOffer)
				{
					// Add icon to player's owned
					Bbh.CurrentPlayer.IconsOwned.Add(parentFsm._iInfo.UniqueId, -1);
					// The new icon is made current, and the player's own friend entry is updated
					// too, when social login is enabled and that entry exists.
					Bbh.CurrentPlayer.CurrentIconId = parentFsm._iInfo.UniqueId;
					// Set current icon on self's friend object
					if (Bbh.FriendFsm != null)
					{
						if (Bbh.bFacebookEnabled == true)
						{
							if (LgFacebookManager.ILgFacebookManager.FacebookManager.Me != null)
							{
								BbhFriendsFsm.BbhFriend friendMe = Bbh.FriendFsm.GetFriend(LgFacebookManager.ILgFacebookManager.FacebookManager.Me.Id);
								if (friendMe != null)
								{
									friendMe.IconDecoId = Bbh.CurrentPlayer.CurrentIconId;
								}
							}
						}
					}

					// Metrics
					Bbh.Metrics.AddProperty("PurchasedIcon", parentFsm._iInfo.UniqueId);
					Bbh.Metrics.TrackEvent("PurchaseSuccess_ItemOffer_Icon");

					SwapState(new AnimatingOutState());
				}
				// Saves after every kind of purchase. The buy button is hidden for the rest of the
				// popup's life, for example while the receive-weapon screen is open.
				Bbh.Server.SaveGame();
				parentFsm._BuyButton.SetActive(false);
			}

			/// <summary>
			/// Sends the spend request to the server with the popup's InstanceId and shows the
			/// transaction spinner until PurchaseResult hides it. Cash pays for skins and icons,
			/// and Jugs for guns and upgrades. A cash-priced gun or upgrade keeps the default empty
			/// reason and None.
			/// </summary>
			private void MakePurchase ()
			{
				Bbh.ShowTransactionSpinner(true);
				string transactionReason = string.Empty;
				IBbhNodeServerManager.CurrencyGainReason currencyReason = IBbhNodeServerManager.CurrencyGainReason.None;
				switch (parentFsm._PriceType)
				{
				case CurrencyType.Cash:
					if (parentFsm.bIsSkinOffer)
					{
						transactionReason = "Buying new skin";
						currencyReason = IBbhNodeServerManager.CurrencyGainReason.WeaponUpgrade;
					}
					else if (parentFsm.bIsIconOffer)
					{
						transactionReason = "Buying new icon";
						currencyReason = IBbhNodeServerManager.CurrencyGainReason.WeaponUpgrade;
					}
					Bbh.Server.SpendCash(parentFsm.InstanceId, itemPrice, currencyReason, transactionReason, true);
					break;
				case CurrencyType.Jugs:
					if (parentFsm.bIsGunOffer)
					{
						transactionReason = "Buying new gun";
					}
					else if (parentFsm.bIsGunUpgradeOffer)
					{
						transactionReason = "Buying gun part upgrade";
					}
					Bbh.Server.SpendJugs(parentFsm.InstanceId, itemPrice, IBbhNodeServerManager.CurrencyGainReason.WeaponUpgrade, transactionReason, true);
					break;
				default:
					LgBaseClass.DebugAssert(false, "Add support for this price type: " + parentFsm._PriceType);
					break;
				}
			}

			/// <summary>
			/// Builds the confirmation prompt text from the offer kind, price and currency name,
			/// for example "... for [FFFF66]500[-] Jugs?". The player's answer comes back as a
			/// ScreenClosed message handled in MenuClosedHandler.
			/// </summary>
			private void VerifyMakePurchase ()
			{
				string title = string.Empty;
				string msg = string.Empty;
				string yes = "OK";
				string no = "NO";
				if (parentFsm.bIsGunOffer)
				{
					title = "Purchase Gun";
					msg = "Are you sure you want to purcahse [FFFF66]" + parentFsm._CurrentGun.GunInfo.DisplayName + "[-] for [FFFF66]" + LgString.NumberToStringWithCommas(itemPrice) + "[-] " + parentFsm._PriceType + "?";
				}
				else if (parentFsm.bIsGunUpgradeOffer)
				{
					title = "Purchase Upgrade";
					msg = "Are you sure you want to upgrade your [FFFF66]" + parentFsm._CurrentGun.UpgradePart + "[-] for [FFFF66]"
						+ LgString.NumberToStringWithCommas(itemPrice) + "[-] " + parentFsm._PriceType + "?";
				}
				else if (parentFsm.bIsSkinOffer)
				{
					title = "Purchase Paint Job";
					msg = "Are you sure you want to purcahse [FFFF66]" + parentFsm._CurrentGun.SkinInfo.DisplayName + "[-] for [FFFF66]" + LgString.NumberToStringWithCommas(itemPrice) + "[-] " + parentFsm._PriceType + "?";
				}
				else if (parentFsm.bIsIconOffer)
				{
					title = "Purchase Icon";
					msg = "Are you sure you want to purcahse [FFFF66]" + parentFsm._iInfo.DisplayName + "[-] for [FFFF66]" + LgString.NumberToStringWithCommas(itemPrice) + "[-] " + parentFsm._PriceType + "?";
				}

				BbhDialogPromptFsm.Create(title, msg, yes, no, true, true);
			}

			/// <summary>
			/// Sets bFailedPurchase so that closing the one-button failure dialog returns to Idle,
			/// and records a failure metric for the offer kind.
			/// </summary>
			private void PurchaseFailed ()
			{
				bFailedPurchase = true;
				string title = "FAILURE!";
				string msg = "You failed to purchased this item!";
				string yes = "OK";

				if (parentFsm.bIsGunOffer)
				{
					// Metrics
					Bbh.Metrics.AddProperty("PurchasedGun", gunInfo.UniqueId);
					Bbh.Metrics.TrackEvent("PurchaseFailed_ItemOffer_Gun");
				}
				else if (parentFsm.bIsGunUpgradeOffer)
				{
					// Metrics
					Bbh.Metrics.AddProperty("PurchasedUpgradedGun", parentFsm._CurrentGun.GunInfo.UniqueId);
					Bbh.Metrics.AddProperty("PurchasedUpgradedPart", parentFsm._CurrentGun.UpgradePart.ToString());
					// The upgrade failed, so the part is still at its old level. Adding 1 records
					// the level that was being bought.
					Bbh.Metrics.AddProperty("PurchasedUpgradedLevel", Bbh.CurrentPlayer.GetGunById(parentFsm._CurrentGun.GunInfo.UniqueId).GetPartLevelByType(parentFsm._CurrentGun.UpgradePart) + 1);
					Bbh.Metrics.TrackEvent("PurchaseFailed_ItemOffer_GunUpgrade");
				}
				else if (parentFsm.bIsSkinOffer)
				{
					// Metrics
					Bbh.Metrics.AddProperty("PurchasedSkin", parentFsm._CurrentGun.SkinInfo.UniqueId);
					Bbh.Metrics.TrackEvent("PurchaseFailed_ItemOffer_Skin");
				}
				else if (parentFsm.bIsIconOffer)
				{
					// Metrics
					Bbh.Metrics.AddProperty("PurchasedIcon", parentFsm._iInfo.UniqueId);
					Bbh.Metrics.TrackEvent("PurchaseFailed_ItemOffer_Icon");
				}

				BbhDialogPromptFsm.Create(title, msg, yes, string.Empty, true, true);
			}

			/// <summary>
			/// Shows how much more currency is needed. For example, a price of 500 with 320 Cash
			/// gives "You need 180 more CASH!". The "GET MORE" button leads to the store through
			/// MenuClosedHandler.
			/// </summary>
			private void CantAfford ()
			{
				bShowingCantAfford = true;
				string title = "CAN'T AFFORD";
				string diff = string.Empty;
				switch (parentFsm._PriceType)
				{
				case CurrencyType.Cash:
					diff = "\nYou need [FFFF66]" + LgString.NumberToStringWithCommas(itemPrice - Bbh.Server.Cash) + "[-] more CASH!";
					break;
				case CurrencyType.Jugs:
					diff = "\nYou need [FFFF66]" + LgString.NumberToStringWithCommas(itemPrice - Bbh.Server.Jugs) + "[-] more JUGS!";
					break;
				default:
					LgBaseClass.DebugAssert(false, "Add support for this price type: " + parentFsm._PriceType);
					break;
				}

				string msg = "You do not have enough to purchase this gun!" + diff;
				string yes = "GET MORE";
				string no = "OK";

				BbhDialogPromptFsm.Create(title, msg, yes, no, true, true);
			}

			/// <summary>
			/// Routes dialog closes by the flags set earlier. The can't-afford dialog is checked
			/// first. Before confirmation, a close is treated as the purchase prompt. After a
			/// failure, a close returns to Idle. Store closes refresh balances, and the
			/// receive-weapon screen closing ends the popup.
			/// </summary>
			private void MenuClosedHandler (BbhFsmMessages.Gui.ScreenClosed m)
			{
				if (m.ScreenName == LgObject.GetDefaultName<BbhDialogPromptFsm>())
				{
					// This is for "cant afford" message
					if (bShowingCantAfford == true)
					{
						// The flag is cleared first, so a later dialog close is not mistaken for
						// the can't-afford prompt.
						bShowingCantAfford = false;
						if (m.Cancelled)
						{
							// Get back to idle
							SwapState(new IdleState());
						}
						else
						{
							// The popup returns to Idle before the store opens. The store tab
							// matches the missing currency: soft for Cash, hard for Jugs.
							SwapState(new IdleState());
							BbhStoreScreenFsm.RefLocation refLocation = BbhStoreScreenFsm.RefLocation.None;
							if (parentFsm.bIsGunOffer)
							{
								refLocation = BbhStoreScreenFsm.RefLocation.ItemOffer_Gun;
							}
							else if (parentFsm.bIsGunUpgradeOffer)
							{
								refLocation = BbhStoreScreenFsm.RefLocation.ItemOffer_GunUpgrade;
							}
							else if (parentFsm.bIsIconOffer)
							{
								refLocation = BbhStoreScreenFsm.RefLocation.ItemOffer_Icon;
							}
							else if (parentFsm.bIsSkinOffer)
							{
								refLocation = BbhStoreScreenFsm.RefLocation.ItemOffer_Skin;
							}
							switch (parentFsm._PriceType)
							{
							case CurrencyType.Cash:
								BbhStoreScreenFsm.Create(refLocation, BbhStoreScreenFsm.StoreTab.SoftCurrency);
								break;
							case CurrencyType.Jugs:
								BbhStoreScreenFsm.Create(refLocation, BbhStoreScreenFsm.StoreTab.HardCurrency);
								break;
							default:
								LgBaseClass.DebugAssert(false, "Add support for this price type: " + parentFsm._PriceType);
								break;
							}
						}
					}
					// Otherwise this is the "purchase" prompt
					else if (bHaveVerified == false)
					{
						// Confirming sets bHaveVerified before the spend, so the failure dialog's
						// later close falls through to the bFailedPurchase check instead of
						// starting a second purchase.
						if (m.Cancelled)
						{
							// Get back to idle
							SwapState(new IdleState());
						}
						else
						{
							bHaveVerified = true;
							MakePurchase();
						}
					}
					// This check runs separately after the two branches above. It catches the
					// close of the failure dialog shown by PurchaseFailed.
					if (bFailedPurchase == true)
					{
						bFailedPurchase = false;

						// Get back to idle
						SwapState(new IdleState());
					}
				}
				if (m.ScreenName == LgObject.GetDefaultName<BbhStoreScreenFsm>())
				{
					SetCurrencies();
				}
				// Gun and skin purchases open the receive-weapon screen. Its close is what finally
				// animates this popup out.
				if (m.ScreenName == LgObject.GetDefaultName<BbhReceiveWeaponScreenFsm>())
				{
					SwapState(new AnimatingOutState());
				}
			}

			protected override void ExitState ()
			{
			}
		}

		/***********************
		 * 	ANIMATING-OUT STATE	*
		 ***********************/
		private class AnimatingOutState : BaseState
		{
			/// <summary>
			/// Updates the upgrade metrics, hides the gun camera and plays the fast fade and
			/// slide-out. The popup is destroyed once the window's slide has finished.
			/// </summary>
			protected override void EnterState ()
			{
				Bbh.CurrentPlayer.Metrics.UpdateUpgradesPurchased();
				parentFsm._GunCamera.gameObject.SetActive(false);
				// Play animation
				AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Fade_Out_Fast, false, false);
				AnimationManager.PlayAnimation(parentFsm._WindowRoot, BbhGuiAnimBank.Animations.Slide_Bottom_Out, false, false);
				// As in AnimatingInState, the short delay keeps the first check from seeing the
				// clip as already finished.
				DelayFrameUpdate(0.01f);
				SetFrameUpdateHandler(WaitOnAnimation);
			}

			private void WaitOnAnimation ()
			{
				// The frame handler is cleared before Destroy so this check does not run again on
				// a popup that has been torn down.
				if (parentFsm._WindowRoot.GetComponent<UnityEngine.Animation>().isPlaying == false)
				{
					// We're done with the anim
					SetFrameUpdateHandler(null);
					parentFsm.Destroy();
				}
			}
		}
	}
}
