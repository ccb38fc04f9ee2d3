/*
 * Drives the modal player stats window as a singleton state machine, which the global
 * Bbh.PlayerStatWindow reference points at while it is open. InitState instantiates the window
 * prefab, caches its widgets by asset UID, decides whether the viewed profile is the local player
 * and builds the icon picker. AnimatingInState slides the window in, and SetDataState fills a
 * scroll list of stat rows from local data or from a server response. IdleState then keeps
 * applying the profile picture and spawning and placing the two equipped gun models each frame.
 * From Idle the local player can open SelectIconState to equip an owned icon, or go on to
 * PurchaseIconState, which steps through confirmation, spending and result dialogs before
 * returning to the picker. Closing from SetData, Idle or the picker runs AnimatingOutState, which
 * saves, slides the window out and calls Destroy to free the prefab and pools and broadcast
 * ScreenClosed.
 */
using LgFacebookManager;
using BelviMex;
using BelviMex.CoreClasses;
using LgPlayfab;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BbhGame
{
	/// <summary>
	/// Holds the shared window state as fields that the nested states read and write through
	/// parentFsm; only the private constructor creates it, and only through the two Create
	/// overloads.
	/// </summary>
	public class BbhPlayerStatsWindowFsm : LgFsm
	{
		//-----------------------------------------------------
		// This is a singleton class
		//-----------------------------------------------------
		
		//-----------------------------------------------------
		// PLAYER VARIABLES
		//-----------------------------------------------------
		private string _IconId = string.Empty;
		/// <summary>
		/// Name used in the titles when the window was opened without a Facebook id, e.g. a name N
		/// gives the title "N's Stats" and the picker title "N's Icons".
		/// </summary>
		private string _PlayerName = string.Empty;
		/// <summary>
		/// PlayFab id of the viewed profile; InitState compares it with the local PlayFab id to set
		/// _bIsPlayer, and SetDataState requests user data by it when there is no Facebook id.
		/// </summary>
		private string _PlayerUid = string.Empty;
		/// <summary>
		/// Facebook id of the viewed profile; it is empty when the window is opened through the
		/// name/picture overload, which sends SetPlayerIcon to its picture branch and SetDataState
		/// to a request by PlayFab id.
		/// </summary>
		private string _fbId = string.Empty;
		/// <summary>
		/// Picture supplied by the caller; when it is non-null InitState skips the friend lookup
		/// and SetPlayerIcon applies it directly.
		/// </summary>
		private Texture _Picture = null;
		/// <summary>
		/// Set once a picture has been applied; the Facebook branch of SetPlayerIcon stops retrying
		/// after that, which matters because IdleState calls it every frame.
		/// </summary>
		private bool _bHaveSetPlayerIcon = false;
		/// <summary>
		/// True when the viewed profile is the local player; it gates the edit-icon controls,
		/// loading stats from local data and refreshing the icon on other open screens.
		/// </summary>
		private bool _bIsPlayer = false;
		/// <summary>
		/// Friend entry matching _fbId, looked up in InitState; it stays null when no picture check
		/// passes or the id is not a known friend, and the Facebook branch of SetPlayerIcon needs
		/// it non-null.
		/// </summary>
		private BbhGame.BbhFriendsFsm.BbhFriend _ThisFriend = null;

		//-----------------------------------------------------
		// GUI VARIABLES
		//-----------------------------------------------------
		private GameObject _MainPrefab = null;
		/// <summary>
		/// Panel that slides in and out; its Animation component's isPlaying flag tells
		/// AnimatingInState and AnimatingOutState when to move on.
		/// </summary>
		private GameObject _MainRoot = null;
		/// <summary>
		/// Background fade, set to alpha 0 in InitState and faded in and out together with the
		/// panel.
		/// </summary>
		private GameObject _FadeRoot = null;
		private GameObject _CloseButton = null;

		/// <summary>
		/// Title label, switched between the two title texts below when the icon picker opens and
		/// closes; SetPlayerIcon rewrites both texts with the viewed name.
		/// </summary>
		private UILabel _TitleLabel = null;
		private string _TitleText_Normal = string.Empty;
		private string _TitleText_Icons = string.Empty;
		
		/// <summary>
		/// Edit tab root, active only for the local player; its EditOffset child is the clickable
		/// tab that slides out while the picker is open and back in when it closes.
		/// </summary>
		private GameObject _EditIconRoot = null;
		private GameObject _EditIconOffset = null;
		/// <summary>
		/// Header icon; it is hidden entirely when Facebook is disabled, and its IconDeco child
		/// holds one object per icon image, of which SetSelectedIcon activates only the matching
		/// one.
		/// </summary>
		private GameObject _IconRoot = null;

		/// <summary>
		/// Rows taken from _ScrollPool, one per _ScrollDict entry.
		/// </summary>
		private List<PlayerStatObject> _ScrollList = new List<PlayerStatObject>();
		/// <summary>
		/// Stat rows keyed by label, mapped to the shown value; the value "_TITLE_" marks a section
		/// header. Keys must be unique because Dictionary.Add throws on a repeated key.
		/// </summary>
		private Dictionary<string, string> _ScrollDict = new Dictionary<string, string>();
		private GameObject _Scrollview = null;
		private GameObject _ScrollTemplate = null;
		/// <summary>
		/// Pools that hand out copies of the stat row and icon templates; Destroy tears both down.
		/// </summary>
		private LgGameObjectPool _ScrollPool = null;
		/// <summary>
		/// Main profile picture, the first target SetPlayerIcon writes to.
		/// </summary>
		private UITexture _PlayerIconTexture = null;
		private GameObject _PlayerIcon_IconsRoot = null;

		/// <summary>
		/// Spinner shown from InitState until IdleState is entered, covering the wait for stat
		/// data.
		/// </summary>
		private GameObject _SpinnerRoot = null;
		
		/// <summary>
		/// Icon picker panel, hidden until SelectIconState and hidden again when that state exits,
		/// unless a purchase is being started.
		/// </summary>
		private GameObject _Icons_Root = null;
		private GameObject _Icons_Scrollview = null;
		private GameObject _Icons_Template = null;
		private GameObject _Icons_Scrollbar = null;
		private LgGameObjectPool _Icons_Pool = null;

		/// <summary>
		/// One entry per icon chosen by SetupIcons, shared by SetPlayerIcon, SetSelectedIcon and
		/// the picker and purchase states to find an icon by its object or id.
		/// </summary>
		private List<IconObject> _IconList = new List<IconObject>();

		//-----------------------------------------------------
		// GUN VARIABLES
		//-----------------------------------------------------
		private bool _bHaveSetGun_Primary = false;
		/// <summary>
		/// Per-gun flags set by SetGun once that gun's model is spawned; GunPos only moves a gun
		/// whose flag is set.
		/// </summary>
		private bool _bHaveSetGun_Secondary = false;
		/// <summary>
		/// Gun records built by SetData only when the equipped gun id resolves to a gun; otherwise
		/// they stay null and SetGun never picks them.
		/// </summary>
		private StatScreenGun _PrimaryGun = null;
		private StatScreenGun _SecondaryGun = null;

		/// <summary>
		/// Root of the gun display, active only while IdleState is current.
		/// </summary>
		private GameObject _GunStuffRoot = null;
		/// <summary>
		/// Spawned guns are first parented here to take on its transform, including the 325 scale
		/// set in InitState.
		/// </summary>
		private GameObject _GunContainer = null;
		private Camera _GunCamera = null;
		/// <summary>
		/// Layer id for "Hunt_Environment", applied to each spawned gun model and its children
		/// through NGUITools.SetLayer.
		/// </summary>
		private int gunlayerId;

		/// <summary>
		/// World-space y bounds: GunPos hides a gun whose position rises above the top clip or
		/// falls below the bottom clip, so a gun disappears when its row scrolls out of that band.
		/// </summary>
		private GameObject _GunClip_Top = null;
		private GameObject _GunClip_Bottom = null;
		
		//-----------------------------------------------------
		// CONSTRUCTION
		//-----------------------------------------------------
		private BbhPlayerStatsWindowFsm(string playerUid, string fbId, string name = "", Texture picture = null)
		{
			// Stores the arguments before swapping to InitState, because InitState reads _fbId,
			// _Picture and _PlayerUid to decide whose stats these are.
			_PlayerUid = playerUid;
			_fbId = fbId;
			_Picture = picture;
			_PlayerName = name;
			SwapState(new InitState());
		}

		//***********************************************
		public static BbhPlayerStatsWindowFsm Create(string playerUid, string fbId)
		{
			// Returns the window that is already open, if any, without applying the new arguments;
			// otherwise builds one from a PlayFab id and a Facebook id and records it in
			// Bbh.PlayerStatWindow.
			if (Bbh.PlayerStatWindow == null)
			{
				Bbh.PlayerStatWindow = new BbhPlayerStatsWindowFsm(playerUid, fbId, string.Empty, null);
			}
			return Bbh.PlayerStatWindow;
		}

		//***********************************************
		public static BbhPlayerStatsWindowFsm Create(string uid, string name, Texture pic)
		{
			// Same singleton rule, for callers that have a display name and picture instead of a
			// Facebook id; the empty Facebook id sends SetPlayerIcon and SetDataState down their
			// non-Facebook paths.
			if (Bbh.PlayerStatWindow == null)
			{
				Bbh.PlayerStatWindow = new BbhPlayerStatsWindowFsm(uid, string.Empty, name, pic);
			}
			return Bbh.PlayerStatWindow;
		}

		//***********************************************
		public override void Destroy()
		{
			// Clears the global reference first so a later Create builds a fresh window, then
			// tears down the FSM, the prefab and both pools, and last announces the close with
			// ScreenClosed under this type's default name and Cancelled false.
			if (Bbh.PlayerStatWindow != null)
			{
				Bbh.PlayerStatWindow = null;
			}

			base.Destroy();

			UnityEngine.Object.Destroy(_MainPrefab);
			base.AssetManager.NotifyAssetsDeleted();

			if (_ScrollPool != null)
			{
				_ScrollPool.Destroy();
			}
			if (_Icons_Pool != null)
			{
				_Icons_Pool.Destroy();
			}

			base.BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(LgObject.GetDefaultName<BbhPlayerStatsWindowFsm>(), false), false);
		}

		//-----------------------------------------------------
		// DATA CLASSES
		//-----------------------------------------------------
		private class StatScreenGun
		{
			/// <summary>
			/// Links a gun to the stat row it follows: GunInfo supplies the prefab name, Gun is the
			/// player's gun handed to GunSetupHelper, ScrollTarget is the row and GunGo the spawned
			/// model.
			/// </summary>
			public GunData.GunInfo GunInfo;
			public BbhGun.Gun Gun;
			public GameObject ScrollTarget;
			public GameObject GunGo;
		}

		/// <summary>
		/// Handles to one pooled stat row and its two labels.
		/// </summary>
		private class PlayerStatObject
		{
			public GameObject ScrollGo;
			public UILabel TitleLabel;
			public UILabel AmountLabel;
		}

		/// <summary>
		/// One entry in the icon picker: its pooled object, icon data, selection marker, an
		/// optional player picture texture and whether the local player owns the icon.
		/// </summary>
		private class IconObject
		{
			public GameObject IconGo;
			public IconData.IconInfo IconInfo;
			public GameObject SelectedGo;
			public UITexture PlayerTex;
			public bool bDoOwn;
		}
		
		//-----------------------------------------------------
		// STATES
		//-----------------------------------------------------
		
		//***********************************************
		// STATE: BaseState
		//***********************************************
		private class BaseState : LgNguiFsmState<BbhPlayerStatsWindowFsm>
		{
			//***********************************************
			protected void SetPlayerIcon()
			{
				// Has two paths. Without a Facebook id it applies the caller's picture to the
				// header and to each icon's player texture and builds the titles from the given
				// name, repeating this on every call. With a Facebook id it needs the Facebook
				// user, a friend entry and no picture set yet, then reads the cached texture for
				// that id; a missing texture leaves the flag false, so IdleState's per-frame call
				// tries again.
				if (string.IsNullOrEmpty(this.parentFsm._fbId))
				{
					if (this.parentFsm._Picture != null)
					{
						this.parentFsm._PlayerIconTexture.mainTexture = this.parentFsm._Picture;

						for (int i = 0; i < this.parentFsm._IconList.Count; i++)
						{
							if (this.parentFsm._IconList [i].PlayerTex != null)
							{
								this.parentFsm._IconList [i].PlayerTex.mainTexture = this.parentFsm._Picture;
							}
						}
						this.parentFsm._bHaveSetPlayerIcon = true;
					}
					// An empty name keeps the generic titles set in InitState.
					if (!string.IsNullOrEmpty(this.parentFsm._PlayerName))
					{
						this.parentFsm._TitleText_Normal = this.parentFsm._PlayerName + "'s Stats";
						this.parentFsm._TitleLabel.text = this.parentFsm._TitleText_Normal;
						this.parentFsm._TitleText_Icons = this.parentFsm._PlayerName + "'s Icons";
					}
				}
				else if (ILgFacebookManager.FacebookManager.Me != null && this.parentFsm._ThisFriend != null && !this.parentFsm._bHaveSetPlayerIcon)
				{
					Texture TextureToLoad = ILgFacebookManager.FacebookManager.GetCachedTexture(this.parentFsm._fbId);
					
					// Did we succeed?
					if (TextureToLoad != null)
					{
						this.parentFsm._PlayerIconTexture.mainTexture = TextureToLoad;
						this.parentFsm._bHaveSetPlayerIcon = true;
					}
					
					// The titles are rebuilt from the friend's display name on each retry until
					// the texture arrives.
					this.parentFsm._TitleText_Normal = this.parentFsm._ThisFriend.DisplayName + "'s Stats";
					this.parentFsm._TitleLabel.text = this.parentFsm._TitleText_Normal;
					this.parentFsm._TitleText_Icons = this.parentFsm._ThisFriend.DisplayName + "'s Icons";

					for (int i = 0; i < this.parentFsm._IconList.Count; i++)
					{
						if (this.parentFsm._IconList [i].PlayerTex != null)
						{
							this.parentFsm._IconList [i].PlayerTex.mainTexture = TextureToLoad;
						}
					}

				}
			}

			//***********************************************
			protected void SetSelectedIcon()
			{
				// First, for the local player, asks whichever of the menu HUD, hunt map and
				// leaderboard screens are open to refresh their icon, and copies the current icon
				// id onto the player's own friend entry. Then, if an icon id is known, marks only
				// the matching picker entry as selected. InitState calls this while _IconId is
				// still empty, so only the first part runs there.
				if (this.parentFsm._bIsPlayer)
				{
					if (Bbh.MenuHudFsm != null)
					{
						Bbh.MenuHudFsm.SetPlayerIcon();
					}
					if (Bbh.HuntMapScreenFsm != null)
					{
						Bbh.HuntMapScreenFsm.SetPlayerIcon();
					}

					if (Bbh.GenericLeaderboardScreenFsm != null)
					{
						Bbh.GenericLeaderboardScreenFsm.UpdatePlayerIcon();
					}

					if (Bbh.FriendFsm != null && Bbh.bFacebookEnabled)
					{
						if (ILgFacebookManager.FacebookManager.Me != null)
						{
							BbhFriendsFsm.BbhFriend thisPlayer = Bbh.FriendFsm.GetFriend (ILgFacebookManager.FacebookManager.Me.Id);
							if (thisPlayer != null)
							{
								thisPlayer.IconDecoId = Bbh.CurrentPlayer.CurrentIconId;
							}
						}
					}
				}
				if (!string.IsNullOrEmpty(this.parentFsm._IconId))
				{
					for (int i = 0; i < this.parentFsm._IconList.Count; i++)
					{
						if (this.parentFsm._IconId == this.parentFsm._IconList [i].IconInfo.UniqueId)
						{
							this.parentFsm._IconList [i].SelectedGo.SetActive(true);
						}
						else
						{
							this.parentFsm._IconList [i].SelectedGo.SetActive(false);
						}
					}
					
					if (this.parentFsm._PlayerIcon_IconsRoot != null)
					{
						// If the id does not resolve to an icon, every header child is hidden.
						IconData.IconInfo selectedInfo = IconData.GetIconById(this.parentFsm._IconId);
						for (int i = 0; i < this.parentFsm._PlayerIcon_IconsRoot.transform.childCount; i++)
						{
							GameObject child = this.parentFsm._PlayerIcon_IconsRoot.transform.GetChild(i).gameObject;
							if (selectedInfo != null && child.name == selectedInfo.ImageName)
							{
								child.SetActive(true);
							}
							else
							{
								child.SetActive(false);
							}
						}
					}
				}
			}

			//***********************************************
			protected void SetGun()
			{
				// Spawns at most one gun model per call, primary before secondary, and only once
				// the shared hunt bundle is loaded, so IdleState's per-frame calls place the two
				// guns on different frames. A gun whose record is null is never chosen, and once
				// both flags are set the method does nothing.
				if (!this.parentFsm._bHaveSetGun_Primary || !this.parentFsm._bHaveSetGun_Secondary)
				{
					if (base.BundleManager.IsBundleLoaded("BundleName_SharedHuntStuff"))
					{
						StatScreenGun thisGun = null;
						if (this.parentFsm._PrimaryGun != null && !this.parentFsm._bHaveSetGun_Primary)
						{
							thisGun = this.parentFsm._PrimaryGun;
						}
						else if (this.parentFsm._SecondaryGun != null && !this.parentFsm._bHaveSetGun_Secondary)
						{
							thisGun = this.parentFsm._SecondaryGun;
						}

						if (thisGun != null)
						{
							UnityEngine.Object gunPreLoad = null;

							gunPreLoad = base.AssetManager.LoadObjectFromAssetBundle("BundleName_SharedHuntStuff", thisGun.GunInfo.PrefabName, typeof(GameObject));
							thisGun.GunGo = base.AssetManager.InstantiatePrefab(gunPreLoad) as GameObject;
							NGUITools.SetLayer(thisGun.GunGo, parentFsm.gunlayerId);

							// Parenting to the container and resetting the local transform gives
							// the model the container's position, rotation and scale; the second
							// parent assignment keeps that world transform, as Unity's parent
							// setter preserves world space, while making the model a child of its
							// stat row.
							thisGun.GunGo.transform.parent = this.parentFsm._GunContainer.transform;
							thisGun.GunGo.transform.localPosition = Vector3.zero;
							thisGun.GunGo.transform.localRotation = Quaternion.identity;
							thisGun.GunGo.transform.localScale = Vector3.one;
							thisGun.GunGo.transform.parent = thisGun.ScrollTarget.transform;

							GunSetupHelper gunHelper = thisGun.GunGo.GetComponent<GunSetupHelper>();
							if (gunHelper != null)
							{
								gunHelper.SetupGun(thisGun.Gun);
							}

							if (thisGun == this.parentFsm._PrimaryGun)
							{
								this.parentFsm._bHaveSetGun_Primary = true;
							}
							if (thisGun == this.parentFsm._SecondaryGun)
							{
								this.parentFsm._bHaveSetGun_Secondary = true;
							}
						}
					}
				}
			}
		}
		
		//***********************************************
		// STATE: InitState
		//***********************************************
		private class InitState : BaseState
		{
			//***********************************************
			protected override void EnterState()
			{
				// Runs once: instantiates the window under the UI root, caches each widget the
				// other states use, sets starting visibility and then decides who is being viewed.
				// The order matters: _ThisFriend and _bIsPlayer must be set before the edit tab
				// and SetPlayerIcon, and SetupIcons must fill _IconList before SetPlayerIcon and
				// SetSelectedIcon walk it.
				base.EnterState();
				
				UnityEngine.Object prefab = base.AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "PlayerStatsWindow", typeof(GameObject));
				GameObject prefabGo = base.AssetManager.InstantiatePrefab(prefab) as GameObject;
				prefabGo.transform.parent = BbhMainFsm._UiScreenRoot.transform;
				prefabGo.transform.localPosition = Vector3.zero;
				prefabGo.transform.localRotation = Quaternion.identity;
				prefabGo.transform.localScale = Vector3.one;

				// Widgets are found by fixed asset UIDs inside the instantiated prefab, so each
				// lookup depends on that id being present in the prefab.
				base.parentFsm._MainPrefab = base.AssetManager.FindGameObjectByUID(1443204583);
				base.parentFsm._MainPrefab.transform.localPosition = new Vector3(0, 0, -1000);

				base.parentFsm._MainRoot = base.AssetManager.FindGameObjectByUID(1443216264);
				// The panel starts 5000 units down and the fade at alpha 0, so nothing shows
				// before AnimatingInState plays the slide and fade in.
				base.parentFsm._MainRoot.transform.localPosition = new Vector3(0, -5000, 0);
				
				base.parentFsm._FadeRoot = base.AssetManager.FindGameObjectByUID(1443204577);
				base.parentFsm._FadeRoot.GetComponent<AnimatedAlpha>().alpha = 0;
				
				base.parentFsm._CloseButton = base.AssetManager.FindGameObjectByUID(1443204578);
				
				base.parentFsm._TitleLabel = base.AssetManager.FindGameObjectByUID(1443204580).GetComponent<UILabel>();
				// Generic titles, kept until SetPlayerIcon replaces them with the viewed name.
				base.parentFsm._TitleText_Normal = "Player Stats";
				base.parentFsm._TitleText_Icons = "Player's Icons";
				base.parentFsm._TitleLabel.text = base.parentFsm._TitleText_Normal;
				
				base.parentFsm._Scrollview = base.AssetManager.FindGameObjectByUID(1443204581);
				base.parentFsm._ScrollTemplate = base.AssetManager.FindGameObjectByUID(1443204582);
				base.parentFsm._ScrollPool = new LgGameObjectPool("ScrollPool", parentFsm._ScrollTemplate, false, 10, 100);
				
				
				base.parentFsm._IconRoot = base.AssetManager.FindGameObjectByUID(1444238141);
				// With Facebook disabled the header icon, and with it one of the two targets that
				// open the picker, stays hidden.
				base.parentFsm._IconRoot.SetActive(Bbh.bFacebookEnabled);
				base.parentFsm._PlayerIcon_IconsRoot = base.parentFsm._IconRoot.GameObjectFindChild("IconDeco");

				base.parentFsm._EditIconRoot = base.AssetManager.FindGameObjectByUID(1445890787);
				base.parentFsm._EditIconOffset = base.parentFsm._EditIconRoot.GameObjectFindChild("EditOffset");
				
				base.parentFsm._PlayerIconTexture = base.AssetManager.FindGameObjectByUID(1443645594).GetComponent<UITexture>();

				base.parentFsm._SpinnerRoot = base.AssetManager.FindGameObjectByUID(1443645595);
				base.parentFsm._SpinnerRoot.SetActive(true);

				base.parentFsm._Icons_Root = base.AssetManager.FindGameObjectByUID(1445619952);
				base.parentFsm._Icons_Root.SetActive(false);
				base.parentFsm._Icons_Scrollview = base.AssetManager.FindGameObjectByUID(1445619953);
				base.parentFsm._Icons_Template = base.AssetManager.FindGameObjectByUID(1445619954);
				base.parentFsm._Icons_Scrollbar = base.AssetManager.FindGameObjectByUID(1445619955);
				base.parentFsm._Icons_Pool = new LgGameObjectPool("IconsPool", base.parentFsm._Icons_Template, false, 10, 100);
				
				base.parentFsm._GunStuffRoot = base.AssetManager.FindGameObjectByUID(1449853511);
				base.parentFsm._GunContainer = base.AssetManager.FindGameObjectByUID(1449853510);
				
				base.parentFsm._GunContainer.transform.localScale = new Vector3(325, 325, 325);
				
				base.parentFsm._GunCamera = base.AssetManager.FindGameObjectByUID(1449853512).GetComponent<Camera>() as Camera;
				base.parentFsm._GunCamera.orthographic = true;

				base.parentFsm.gunlayerId = LayerMask.NameToLayer("Hunt_Environment");
				
				base.parentFsm._GunClip_Top = base.AssetManager.FindGameObjectByUID(1449853513);
				base.parentFsm._GunClip_Bottom = base.AssetManager.FindGameObjectByUID(1449853514);

				// Looks up a friend only when Facebook is on and no picture was passed; the result
				// is null if the id is not a known friend.
				if (Bbh.bFacebookEnabled && base.parentFsm._Picture == null)
				{
					base.parentFsm._ThisFriend = Bbh.FriendFsm.GetFriend(this.parentFsm._fbId);
				}

				// The viewed profile is the local player if the PlayFab id matches or, when a
				// Facebook user exists, the Facebook id matches theirs.
				if (ILgPlayfabManager.PlayfabManager.PlayfabId == base.parentFsm._PlayerUid || (ILgFacebookManager.FacebookManager.Me != null && parentFsm._fbId == ILgFacebookManager.FacebookManager.Me.Id))
				{
					base.parentFsm._bIsPlayer = true;
				}
				
				// Only the local player may edit the icon.
				base.parentFsm._EditIconRoot.SetActive(base.parentFsm._bIsPlayer);

				SetupIcons();
				
				SetPlayerIcon();
				SetSelectedIcon();
				

				// Map zoom stays blocked while the window is open; AnimatingOutState releases it.
				if (Bbh.HuntMapScreenFsm != null)
				{
					Bbh.HuntMapScreenFsm.BlockMapZoom(true);
				}
				base.SwapState(new AnimatingInState());
			}
			
			//***********************************************
			private void SetupIcons()
			{
				// Builds the picker from every known icon. An icon is listed when it is available,
				// already owned, or its UniqueId appears in the IconsOfferedOverride tunable; e.g.
				// an unavailable, unowned icon is still listed if the override names it. The
				// override is read only when its string value is non-empty.
				List<IconData.IconInfo> allIcons = IconData.GetAllIcons() as List<IconData.IconInfo>;
				string[] iconsOffered = null;

				if (!string.IsNullOrEmpty(Bbh.GameTunables.GetValue<string>("IconsOfferedOverride", string.Empty)))
				{
					iconsOffered = Bbh.GameTunables.GetAsStringArray("IconsOfferedOverride");
				}

				for (int i = 0; i < allIcons.Count; i++)
				{
					Boolean bDo = false;

					Boolean bOwn = Bbh.CurrentPlayer.DoOwnIcon(allIcons [i]);

					IconData.IconInfo thisIcon = allIcons [i];
					if (thisIcon.Available || bOwn)
					{
						bDo = true;
					}
					if (iconsOffered != null)
					{
						for (int a = 0; a < iconsOffered.Length; a++)
						{
							if (iconsOffered [a] == thisIcon.UniqueId)
							{
								bDo = true;
								break;
							}
						}
					}
					
					if (bDo)
					{
						IconObject newIcon = new IconObject();
						newIcon.IconGo = base.parentFsm._Icons_Pool.UseElement();
						newIcon.IconInfo = allIcons [i];
						newIcon.bDoOwn = bOwn;
						
						// The name starts with 0_ for default icons, 1_ for owned ones and 2_ for
						// the rest, followed by the UniqueId; e.g. an owned non-default icon with
						// id A becomes "1_A". PurchaseSuccess renames a bought icon to the 1_
						// form.
						if (newIcon.IconInfo.IconType == IconType.DefaultIcon)
						{
							newIcon.IconGo.name = "0_";
						}
						else if (newIcon.bDoOwn)
						{
							newIcon.IconGo.name = "1_";
						}
						else
						{
							newIcon.IconGo.name = "2_";
						}
						
						// sale
						newIcon.IconGo.GameObjectFindChild("Sale").SetActive(thisIcon.IsOnSale() && !newIcon.bDoOwn);
						newIcon.IconGo.GameObjectFindChild("SaleLabel").GetComponent<UILabel>().text = "[i]" + thisIcon.SalePercent() + "% OFF";
						newIcon.IconGo.name += newIcon.IconInfo.UniqueId;
						
						// icon
						GameObject icons = newIcon.IconGo.GameObjectFindChild("IconDeco");
						// Each null-checked child below is optional, and a missing one is skipped
						// rather than failing.
						if (icons != null)
						{
							GameObject thisIconDeco = icons.GameObjectFindChild(newIcon.IconInfo.ImageName);
							if (thisIconDeco != null)
							{
								thisIconDeco.SetActive(true);
							}
						}
						
						// label
						GameObject label = newIcon.IconGo.GameObjectFindChild("Label");
						if (label != null)
						{
							label.GetComponent<UILabel>().text = newIcon.IconInfo.DisplayName;
						}
						
						// fb icon
						GameObject fbicon = newIcon.IconGo.GameObjectFindChild("PlayerIconTex");
						// PlayerTex stays null when the template has no PlayerIconTex child, and
						// SetPlayerIcon skips such icons.
						if (fbicon != null)
						{
							newIcon.PlayerTex = fbicon.GetComponent<UITexture>();
						}
						
						// selected
						newIcon.SelectedGo = newIcon.IconGo.GameObjectFindChild("SelectedGo");
						
						// price
						GameObject priceRoot = newIcon.IconGo.GameObjectFindChild("PriceRoot");
						if (priceRoot != null)
						{
							// The price is shown only for icons not yet owned.
							if (newIcon.bDoOwn)
							{
								priceRoot.SetActive(false);
							}
							else
							{
								priceRoot.SetActive(true);
								
								GameObject priceLabel = priceRoot.GameObjectFindChild("PriceLabel");
								if (priceLabel != null)
								{
									priceLabel.GetComponent<UILabel>().text = newIcon.IconInfo.GetCost().NumberToStringWithCommas();
								}
							}
						}
						
						base.parentFsm._IconList.Add(newIcon);
					}
				}
			}
		}
		
		//***********************************************
		// STATE: AnimatingInState
		//***********************************************
		private class AnimatingInState : BaseState
		{
			//***********************************************
			protected override void EnterState()
			{
				// Starts the slide-in and fade-in together; FrameUpdate then waits only on the
				// panel's animation, not the fade, before moving on to load data.
				base.AnimationManager.PlayAnimation(base.parentFsm._MainRoot, BbhGuiAnimBank.Animations.Slide_Bottom_In);
				base.AnimationManager.PlayAnimation(base.parentFsm._FadeRoot, BbhGuiAnimBank.Animations.Fade_In);
			}
			
			//***********************************************
			protected override void FrameUpdate()
			{
				if (base.parentFsm._MainRoot.GetComponent<Animation>().isPlaying == false)
				{
					base.SwapState(new SetDataState());
				}
			}
		}
		
		//***********************************************
		// STATE: SetDataState
		//***********************************************
		private class SetDataState : BaseState
		{
			/// <summary>
			/// Stat data being shown; once it is non-null, GetUserDataResponse ignores any further
			/// responses.
			/// </summary>
			private PlayerData.Player pData = null;

			//***********************************************
			protected override void EnterState()
			{
				// The close button works while data loads. Own stats come straight from
				// Bbh.CurrentPlayer after its currency metrics are refreshed, so SetData runs here
				// and swaps to IdleState at once. Other profiles are requested from the server by
				// Facebook id if there is one, else by PlayFab id, and wait for
				// GetUserDataResponse.
				SetClickHandler(base.parentFsm._CloseButton, ClickedButton_Close);
				
				if (base.parentFsm._bIsPlayer)
				{
					Bbh.CurrentPlayer.Metrics.UpdateCurrencyMetrics();

					pData = Bbh.CurrentPlayer;
					SetData(pData);
				}
				else if (!base.parentFsm._bIsPlayer && !string.IsNullOrEmpty(base.parentFsm._fbId)) // is FACEBOOK!
				{
					Bbh.Server.GetUserData(parentFsm.InstanceId, base.parentFsm._fbId);
					this.AddMessageHandler<BbhFsmMessages.Server.GetUserDataResponse>(this.GetUserDataResponse);
				}
				else
				{
					Bbh.Server.GetUserData(parentFsm.InstanceId, base.parentFsm._PlayerUid);
					this.AddMessageHandler<BbhFsmMessages.Server.GetUserDataResponse>(this.GetUserDataResponse);
				}
			}

			//***********************************************
			private void GetUserDataResponse(BbhFsmMessages.Server.GetUserDataResponse m)
			{
				// Uses only the first profile of a successful response. An empty profile list is
				// logged, and a failed or empty response is ignored, which leaves the spinner
				// showing until the user closes the window.
				if (m.Success && m.UserData != null)
				{
					if (pData == null)
					{
						if (m.UserData.ProfilesArray.Count > 0)
						{
							pData = m.UserData.ProfilesArray[0];
							SetData(pData);
						}
						else
						{
							BelviMex.CoreClasses.LgBaseClass.LogError("m.UserData.ProfilesArray.Count = 0");
						}
					}
				}
			}

			//***********************************************
			private void SetData(PlayerData.Player pData)
			{
				// Fills _ScrollDict section by section, turns each entry into a pooled row,
				// records the rows showing the equipped rifle and shotgun for SetGun, then lays
				// out the grid and swaps to IdleState. A null pData does nothing and leaves the
				// state where it is.
				if (pData != null)
				{
					// For another player who is a known friend, copies their current icon id onto
					// the friend entry.
					if (!base.parentFsm._bIsPlayer && Bbh.FriendFsm != null)
					{
						BbhFriendsFsm.BbhFriend friend = null;
						friend = Bbh.FriendFsm.GetFriend(base.parentFsm._fbId);

						if (friend != null)
						{
							friend.IconDecoId = pData.CurrentIconId;
							SetSelectedIcon();
							
						}
					}

					base.parentFsm._IconId = pData.CurrentIconId;
					
					
					// A "_TITLE_" value marks a section header row, drawn differently in the row
					// loop below.
					base.parentFsm._ScrollDict.Add("Player Info", "_TITLE_");
					// InstallDateEpoch is seconds since 1970 UTC; a date before 2015 is treated as
					// unknown and skipped, e.g. 0 gives 1 January 1970 and no row.
					DateTime dtEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
					DateTime dtDateTime = dtEpoch.AddSeconds(pData.Metrics.InstallDateEpoch);
					if (dtDateTime.Year >= 2015)
					{
						base.parentFsm._ScrollDict.Add("Started Playing:", dtDateTime.ToString("MMMM dd, yyyy"));
					}
					
					
					base.parentFsm._ScrollDict.Add("Player Level:", pData.LevelInfo.Level.NumberToStringWithCommas());
					if (pData.Metrics.TotalNumberOfQuestsCollected > 0)
					{
						base.parentFsm._ScrollDict.Add("Quests Completed:", pData.Metrics.TotalNumberOfQuestsCollected.NumberToStringWithCommas());
					}
					
					// Weapon rows appear only when the id is set and resolves to a gun. The labels
					// "Equipped Rifle:" and "Equipped Shotgun:" are matched by prefix in the row
					// loop, so renaming them would stop the guns from being placed.
					if (string.IsNullOrEmpty(pData.PrimaryWeaponId) == false)
					{
						GunData.GunInfo theGun = GunData.GetGunById(pData.PrimaryWeaponId);
						if (theGun != null)
						{
							base.parentFsm._ScrollDict.Add("Equipped Rifle:", theGun.DisplayName);
						}
					}
					if (string.IsNullOrEmpty(pData.SecondaryWeaponId) == false)
					{
						GunData.GunInfo theGun = GunData.GetGunById(pData.SecondaryWeaponId);
						if (theGun != null)
						{
							base.parentFsm._ScrollDict.Add("Equipped Shotgun:", theGun.DisplayName);
						}
					}
					
					base.parentFsm._ScrollDict.Add("Gun Upgrades:", pData.Metrics.TotalUpgradesPurchased.NumberToStringWithCommas());
					
					
					base.parentFsm._ScrollDict.Add("Currency", "_TITLE_");
					
					base.parentFsm._ScrollDict.Add("Current Cash:", pData.Metrics.CurrentCash.NumberToStringWithCommas());
					base.parentFsm._ScrollDict.Add("Current Jugs:", pData.Metrics.CurrentJugs.NumberToStringWithCommas());
					// Most optional rows appear only for counts above zero, so a newer player sees
					// a shorter list.
					if (pData.Metrics.TotalAmountOfCashEverCollected > 0)
					{
						base.parentFsm._ScrollDict.Add("Total Cash Collected:", pData.Metrics.TotalAmountOfCashEverCollected.NumberToStringWithCommas());
					}
					if (pData.Metrics.TotalNumberOfJugsEverCollected > 0)
					{
						base.parentFsm._ScrollDict.Add("Total Jugs Collected:", pData.Metrics.TotalNumberOfJugsEverCollected.NumberToStringWithCommas());
					}
					
					
					base.parentFsm._ScrollDict.Add("Hunts", "_TITLE_");
					
					base.parentFsm._ScrollDict.Add("Hunts Played:", pData.Metrics.TotalHuntsPlayed.NumberToStringWithCommas());
					base.parentFsm._ScrollDict.Add("Best Score:", pData.Metrics.BestHuntScore.NumberToStringWithCommas());
					base.parentFsm._ScrollDict.Add("Bullets Fired:", pData.Metrics.TotalNumberOfBulletsFiredInHunt.NumberToStringWithCommas());
					// Hunt accuracy is printed as stored with two decimals, e.g. 87.5 shows
					// "87.50%".
					base.parentFsm._ScrollDict.Add("Accuracy:", pData.Metrics.PlayerTotalAccuracyInHunt.ToString("0.00") + "%");
					
					if (pData.Metrics.TotalHeadshots > 0)
					{
						base.parentFsm._ScrollDict.Add("Headshots:", pData.Metrics.TotalHeadshots.NumberToStringWithCommas());
					}
					if (pData.Metrics.TotalPowerUpsUsed > 0)
					{
						base.parentFsm._ScrollDict.Add("Powerups Used:", pData.Metrics.TotalPowerUpsUsed.NumberToStringWithCommas());
					}
					
					if (pData.Metrics.TotalNumberOfStarsCollected > 0)
					{
						base.parentFsm._ScrollDict.Add("Stars Earned:", pData.Metrics.TotalNumberOfStarsCollected.NumberToStringWithCommas());
					}
					
					if (pData.Metrics.TotalNumberOf3StarHuntsEarned > 0)
					{
						base.parentFsm._ScrollDict.Add("3 Star Hunts:", pData.Metrics.TotalNumberOf3StarHuntsEarned.NumberToStringWithCommas());
					}
					
					// The whole streak section, header included, depends on BestKillStreak being
					// above zero; each multikill and streak count inside it still needs its own
					// non-zero value.
					if (pData.Metrics.BestKillStreak > 0)
					{
						base.parentFsm._ScrollDict.Add("Streaks and Multikill", "_TITLE_");
						if (pData.Metrics.TotalDoubleKills > 0)
						{
							base.parentFsm._ScrollDict.Add("Double Kills:", pData.Metrics.TotalDoubleKills.NumberToStringWithCommas());
						}
						if (pData.Metrics.TotalTripleKills > 0)
						{
							base.parentFsm._ScrollDict.Add("Triple Kills:", pData.Metrics.TotalTripleKills.NumberToStringWithCommas());
						}
						if (pData.Metrics.TotalQuadrupleKills > 0)
						{
							base.parentFsm._ScrollDict.Add("Quadruple Kills:", pData.Metrics.TotalQuadrupleKills.NumberToStringWithCommas());
						}
						if (pData.Metrics.TotalMegaKills > 0)
						{
							base.parentFsm._ScrollDict.Add("Mega Kills", pData.Metrics.TotalMegaKills.NumberToStringWithCommas());
						}
						if (pData.Metrics.TotalUltraKills > 0)
						{
							base.parentFsm._ScrollDict.Add("Ultra Kills:", pData.Metrics.TotalUltraKills.NumberToStringWithCommas());
						}
						if (pData.Metrics.TotalKillTacularKills > 0)
						{
							base.parentFsm._ScrollDict.Add("KillTacular Kills:", pData.Metrics.TotalKillTacularKills.NumberToStringWithCommas());
						}
						if (pData.Metrics.Total5xStreaks > 0)
						{
							base.parentFsm._ScrollDict.Add("5x Streaks:", pData.Metrics.Total5xStreaks.NumberToStringWithCommas());
						}
						if (pData.Metrics.Total10xStreaks > 0)
						{
							base.parentFsm._ScrollDict.Add("10x Streaks:", pData.Metrics.Total10xStreaks.NumberToStringWithCommas());
						}
						if (pData.Metrics.Total15xStreaks > 0)
						{
							base.parentFsm._ScrollDict.Add("15x Streaks:", pData.Metrics.Total15xStreaks.NumberToStringWithCommas());
						}
						if (pData.Metrics.Total20xStreaks > 0)
						{
							base.parentFsm._ScrollDict.Add("20x Streaks:", pData.Metrics.Total20xStreaks.NumberToStringWithCommas());
						}

						base.parentFsm._ScrollDict.Add("Best Kill Streak:", pData.Metrics.BestKillStreak.NumberToStringWithCommas());
					}
					
					// The kill section appears only when at least one white-tail buck has been
					// killed, and every other species row sits inside that condition.
					if (pData.Metrics.TotalNumberWhiteTailBucksKilled > 0)
					{
						base.parentFsm._ScrollDict.Add("Total Kills", "_TITLE_");
						
						base.parentFsm._ScrollDict.Add("Bucks:", pData.Metrics.TotalNumberWhiteTailBucksKilled.NumberToStringWithCommas());
						// Weight values are appended with "lbs" and get no comma formatting.
						base.parentFsm._ScrollDict.Add("Largest Buck:", pData.Metrics.LargestWhiteTailBuck + "lbs");
						
						if (pData.Metrics.TotalNumberWhiteTailBigBucksKilled > 0)
						{
							base.parentFsm._ScrollDict.Add("Big Bucks:", pData.Metrics.TotalNumberWhiteTailBigBucksKilled.NumberToStringWithCommas());
							base.parentFsm._ScrollDict.Add("Largest Big Buck:", pData.Metrics.LargestWhiteTailBigBuck + "lbs");
						}
						
						if (pData.Metrics.TotalNumberMonsterBucksKilled > 0)
						{
							base.parentFsm._ScrollDict.Add("Monster Bucks:", pData.Metrics.TotalNumberMonsterBucksKilled.NumberToStringWithCommas());
							base.parentFsm._ScrollDict.Add("Largest Monster Buck:", pData.Metrics.LargestWhiteTailMonsterBuck + "lbs");
						}
						
						if (pData.Metrics.TotalNumberWhiteTailDoesKilled > 0)
						{
							base.parentFsm._ScrollDict.Add("Does:", pData.Metrics.TotalNumberWhiteTailDoesKilled.NumberToStringWithCommas());
						}
						
						
						if (pData.Metrics.TotalNumberElkBucksKilled > 0)
						{
							base.parentFsm._ScrollDict.Add("Elk Bucks:", pData.Metrics.TotalNumberElkBucksKilled.NumberToStringWithCommas());
						}
						if (pData.Metrics.TotalNumberElkDoesKilled > 0)
						{
							base.parentFsm._ScrollDict.Add("Elk Does:", pData.Metrics.TotalNumberElkDoesKilled.NumberToStringWithCommas());
						}
						if (pData.Metrics.TotalNumberElkBigBucksKilled > 0)
						{
							base.parentFsm._ScrollDict.Add("Elk Big Bucks:", pData.Metrics.TotalNumberElkBigBucksKilled.NumberToStringWithCommas());
						}
						if (pData.Metrics.TotalNumberElkMonsterBucksKilled > 0)
						{
							base.parentFsm._ScrollDict.Add("Elk Monster Bucks:", pData.Metrics.TotalNumberElkMonsterBucksKilled.NumberToStringWithCommas());
						}
						
						
						if (pData.Metrics.TotalNumberBigHornBucksKilled > 0)
						{
							base.parentFsm._ScrollDict.Add("Big-Horn Bucks:", pData.Metrics.TotalNumberBigHornBucksKilled.NumberToStringWithCommas());
						}
						if (pData.Metrics.TotalNumberBigHornDoesKilled > 0)
						{
							base.parentFsm._ScrollDict.Add("Big-Horn Does:", pData.Metrics.TotalNumberBigHornDoesKilled.NumberToStringWithCommas());
						}
						if (pData.Metrics.TotalNumberBigHornBigBucksKilled > 0)
						{
							base.parentFsm._ScrollDict.Add("Big-Horn Big Bucks:", pData.Metrics.TotalNumberBigHornBigBucksKilled.NumberToStringWithCommas());
						}
						if (pData.Metrics.TotalNumberBigHornMonsterBucksKilled > 0)
						{
							base.parentFsm._ScrollDict.Add("Big-Horn Monster Bucks:", pData.Metrics.TotalNumberBigHornMonsterBucksKilled.NumberToStringWithCommas());
						}
						
						
						if (pData.Metrics.TotalNumberSquirrelKilled > 0)
						{
							base.parentFsm._ScrollDict.Add("Squirrels:", pData.Metrics.TotalNumberSquirrelKilled.NumberToStringWithCommas());
						}
						if (pData.Metrics.TotalNumberRabbitsKilled > 0)
						{
							base.parentFsm._ScrollDict.Add("Rabbits:", pData.Metrics.TotalNumberRabbitsKilled.NumberToStringWithCommas());
						}
						if (pData.Metrics.TotalNumberBlueBirdsKilled > 0)
						{
							base.parentFsm._ScrollDict.Add("Blue Birds:", pData.Metrics.TotalNumberBlueBirdsKilled.NumberToStringWithCommas());
						}
						if (pData.Metrics.TotalNumberPidgeonsKilled > 0)
						{
							base.parentFsm._ScrollDict.Add("Pigeons:", pData.Metrics.TotalNumberPidgeonsKilled.NumberToStringWithCommas());
						}
						if (pData.Metrics.TotalNumberPossumKilled > 0)
						{
							base.parentFsm._ScrollDict.Add("Possums:", pData.Metrics.TotalNumberPossumKilled.NumberToStringWithCommas());
						}
						if (pData.Metrics.TotalNumberFoxesKilled > 0)
						{
							base.parentFsm._ScrollDict.Add("Foxs:", pData.Metrics.TotalNumberFoxesKilled.NumberToStringWithCommas());
						}
						if (pData.Metrics.TotalNumberRaccoonKilled > 0)
						{
							base.parentFsm._ScrollDict.Add("Raccoons:", pData.Metrics.TotalNumberRaccoonKilled.NumberToStringWithCommas());
						}
						if (pData.Metrics.TotalNumberSkunkKilled > 0)
						{
							base.parentFsm._ScrollDict.Add("Skunks:", pData.Metrics.TotalNumberSkunkKilled.NumberToStringWithCommas());
						}
						if (pData.Metrics.TotalNumberWolvesKilled > 0)
						{
							base.parentFsm._ScrollDict.Add("Wolfs:", pData.Metrics.TotalNumberWolvesKilled.NumberToStringWithCommas());
						}
						if (pData.Metrics.TotalNumberCougarsKilled > 0)
						{
							base.parentFsm._ScrollDict.Add("Cougars:", pData.Metrics.TotalNumberCougarsKilled.NumberToStringWithCommas());
						}
						
						
						if (pData.Metrics.TotalNumberRareRedCardinalKilled > 0)
						{
							base.parentFsm._ScrollDict.Add("Rare Red Cardinals:", pData.Metrics.TotalNumberRareRedCardinalKilled.NumberToStringWithCommas());
						}
						if (pData.Metrics.TotalNumberRareWhiteFoxKilled > 0)
						{
							base.parentFsm._ScrollDict.Add("Rare Albino Foxs:", pData.Metrics.TotalNumberRareWhiteFoxKilled.NumberToStringWithCommas());
						}
					}
					// The minigame header appears only if the Pappy game was played; the Duck Hunt
					// rows below add no header of their own, so they list under whatever header
					// precedes them.
					if (pData.Metrics.TotalPappyGamePlayed > 0)
					{
						base.parentFsm._ScrollDict.Add("Minigames", "_TITLE_");
						
						if (pData.Metrics.TotalNumberOfBulletsFiredInMiniGame > 0)
						{
							base.parentFsm._ScrollDict.Add("Minigame Bullets Fired:", pData.Metrics.TotalNumberOfBulletsFiredInMiniGame.NumberToStringWithCommas());
						}
						// Minigame accuracy is scaled by 100 before printing, e.g. 0.256 shows
						// "25.60%".
						if ((pData.Metrics.PlayerTotalAccuracyInMiniGame * 100) > 0)
						{
							base.parentFsm._ScrollDict.Add("Minigame Accuracy:", (pData.Metrics.PlayerTotalAccuracyInMiniGame * 100).ToString("0.00") + "%");
						}
						
						base.parentFsm._ScrollDict.Add("Pappy Moonshine Bonus Played:", pData.Metrics.TotalPappyGamePlayed.NumberToStringWithCommas());
						if (pData.Metrics.TotalNumberOfJugsShot > 0)
						{
							base.parentFsm._ScrollDict.Add("Jugs Shot Pappy's:", pData.Metrics.TotalNumberOfJugsShot.NumberToStringWithCommas());
						}
						if (pData.Metrics.BestTimePappys > 0)
						{
							base.parentFsm._ScrollDict.Add("Best Time Pappy's:", pData.Metrics.BestTimePappys.NumberToStringWithCommas());
						}
						if (pData.Metrics.BestScorePappys > 0)
						{
							base.parentFsm._ScrollDict.Add("Best Score Pappy's:", pData.Metrics.BestScorePappys.NumberToStringWithCommas());
						}
					}
					if (pData.Metrics.TotalDuckHuntGamePlayed > 0)
					{
						base.parentFsm._ScrollDict.Add("Duck Hunt Bonus Played:", pData.Metrics.TotalDuckHuntGamePlayed.NumberToStringWithCommas());
						if (pData.Metrics.TotalNumberOfDucksShot > 0)
						{
							base.parentFsm._ScrollDict.Add("Ducks Shot:", pData.Metrics.TotalNumberOfDucksShot.NumberToStringWithCommas());
						}
						if (pData.Metrics.MostDucksShotDuckHunt > 0)
						{
							base.parentFsm._ScrollDict.Add("Most Ducks Shot:", pData.Metrics.MostDucksShotDuckHunt.NumberToStringWithCommas());
						}
						if (pData.Metrics.BestScoreDuckHunt > 0)
						{
							base.parentFsm._ScrollDict.Add("Best Score DuckHunt:", pData.Metrics.BestScoreDuckHunt.NumberToStringWithCommas());
						}
					}
					if (pData.Metrics.NumberOfTournamentsPlayed > 0)
					{
						base.parentFsm._ScrollDict.Add("Tournaments", "_TITLE_");
						
						base.parentFsm._ScrollDict.Add("Tournaments Completed:", pData.Metrics.NumberOfTournamentsPlayed.NumberToStringWithCommas());
						base.parentFsm._ScrollDict.Add("Most Jugs Earned:", pData.Metrics.MostJugsEarnedFromTournament.NumberToStringWithCommas());
						base.parentFsm._ScrollDict.Add("Total Jugs Earned:", pData.Metrics.TotalNumberOfJugsEarnedFromTournament.NumberToStringWithCommas());
					}
					
					
					// Rows are named Stat_ followed by a three-digit running count, e.g. the
					// twelfth entry becomes Stat_012.
					int theStatCount = 0;
					foreach (var thisObj in base.parentFsm._ScrollDict)
					{
						theStatCount++;
						
						PlayerStatObject newStat = new PlayerStatObject();
						newStat.ScrollGo = base.parentFsm._ScrollPool.UseElement();
						newStat.ScrollGo.name = "Stat_" + theStatCount.ToString("000");
						newStat.TitleLabel = newStat.ScrollGo.GameObjectFindChild("TitleLabel").GetComponent<UILabel>();
						newStat.AmountLabel = newStat.ScrollGo.GameObjectFindChild("AmountLabel").GetComponent<UILabel>();
						
						newStat.TitleLabel.text = thisObj.Key;
						
						// Header rows hide the background, show the divider line, upper-case the
						// text and move the title label to x -530, y -5.
						if (thisObj.Value.StartsWith("_TITLE_"))
						{
							newStat.AmountLabel.text = string.Empty;
							newStat.ScrollGo.GameObjectFindChild("Bg").SetActive(false);
							newStat.ScrollGo.GameObjectFindChild("BgFade").SetActive(false);
							newStat.ScrollGo.GameObjectFindChild("Line").SetActive(true);
							newStat.TitleLabel.text = thisObj.Key.ToUpper();
							Vector3 lPos = newStat.TitleLabel.gameObject.transform.localPosition;
							newStat.TitleLabel.gameObject.transform.localPosition = new Vector3(-530f, -5f, lPos.z);
						}
						else
						{
							newStat.AmountLabel.text = thisObj.Value;
						}
						
						// The gun record keeps a reference to this row so GunPos can follow it as
						// the list scrolls.
						if (thisObj.Key.StartsWith("Equipped Rifle") == true)
						{
							StatScreenGun newPrimary = new StatScreenGun();
							newPrimary.ScrollTarget = newStat.ScrollGo;
							newPrimary.Gun = pData.GetGunById(pData.PrimaryWeaponId);
							newPrimary.GunInfo = GunData.GetGunById(pData.PrimaryWeaponId);
							base.parentFsm._PrimaryGun = newPrimary;
							
						}
						else if (thisObj.Key.StartsWith("Equipped Shotgun") == true)
						{
							StatScreenGun newSecondary = new StatScreenGun();
							newSecondary.ScrollTarget = newStat.ScrollGo;
							newSecondary.Gun = pData.GetGunById(pData.SecondaryWeaponId);
							newSecondary.GunInfo = GunData.GetGunById(pData.SecondaryWeaponId);
							base.parentFsm._SecondaryGun = newSecondary;
						}
						
						base.parentFsm._ScrollList.Add(newStat);
					}
					// Lays out the new rows and resets the scroll position before they are shown.
					base.parentFsm._Scrollview.GetComponent<UIGrid>().Reposition();
					base.parentFsm._Scrollview.GetComponent<UIScrollView>().ResetPosition();
					
					// Runs again now that _IconId holds the shown profile's icon, so the picker
					// and header mark the right one.
					SetSelectedIcon();
					
					base.SwapState(new IdleState());
				}
			}

			//***********************************************
			private void ClickedButton_Close(GameObject go)
			{
				// Closing while data is still loading plays the button flash and leaves through
				// AnimatingOutState.
				Bbh.SoundPlayer.ButtonClick();
				base.AnimationManager.PlayAnimation(go.GameObjectFindChild("Flash"), BbhGuiAnimBank.Animations.Fade_Out);
				
				base.SwapState(new AnimatingOutState());
			}
		}
		
		//***********************************************
		// STATE: IdleState
		//***********************************************
		private class IdleState : BaseState
		{
			//***********************************************
			protected override void EnterState()
			{
				// Shows the gun display, hides the data spinner and sets the close handler again;
				// the icon-edit handlers are attached only for the local player, so other profiles
				// cannot open the picker.
				base.parentFsm._GunStuffRoot.SetActive(true);
				
				base.parentFsm._SpinnerRoot.SetActive(false);
				
				SetClickHandler(base.parentFsm._CloseButton, ClickedButton_Close);
				
				if (base.parentFsm._bIsPlayer)
				{
					SetClickHandler(base.parentFsm._IconRoot, ClickedButton_PlayerIcon);
					SetClickHandler(base.parentFsm._EditIconOffset, ClickedButton_PlayerIcon);
				}
			}
			
			//***********************************************
			private void ClickedButton_PlayerIcon(GameObject go)
			{
				// Reached only for the local player, since this handler is attached only then.
				Bbh.SoundPlayer.ButtonClick();
				base.SwapState(new SelectIconState());
			}
			
			//***********************************************
			private void ClickedButton_Close(GameObject go)
			{
				Bbh.SoundPlayer.ButtonClick();
				base.AnimationManager.PlayAnimation(go.GameObjectFindChild("Flash"), BbhGuiAnimBank.Animations.Fade_Out);
				
				base.SwapState(new AnimatingOutState());
			}
			
			//***********************************************
			protected override void FrameUpdate()
			{
				// Each frame retries the Facebook picture, spawns any gun not yet spawned and
				// moves the spawned guns to their rows.
				SetPlayerIcon();
				
				SetGun();
				GunPos();
			}

			//***********************************************
			protected void GunPos()
			{
				// Places each spawned gun 0.04 world units above its row and turns it off while it
				// is outside the clip bounds; e.g. a row scrolled above _GunClip_Top hides its gun
				// until the row comes back.
				if (base.parentFsm._bHaveSetGun_Primary && base.parentFsm._PrimaryGun.GunGo != null)
				{
					base.parentFsm._PrimaryGun.GunGo.transform.position = base.parentFsm._PrimaryGun.ScrollTarget.transform.position + new Vector3(0, 0.04f, 0);
					
					var posY = base.parentFsm._PrimaryGun.GunGo.transform.position.y;
					
					if (posY > base.parentFsm._GunClip_Top.transform.position.y || posY < base.parentFsm._GunClip_Bottom.transform.position.y)
					{
						base.parentFsm._PrimaryGun.GunGo.SetActive(false);
					}
					else
					{
						base.parentFsm._PrimaryGun.GunGo.SetActive(true);
					}
				}
				if (base.parentFsm._bHaveSetGun_Secondary && base.parentFsm._SecondaryGun.GunGo != null)
				{
					base.parentFsm._SecondaryGun.GunGo.transform.position = base.parentFsm._SecondaryGun.ScrollTarget.transform.position + new Vector3(0, 0.04f, 0);
					
					var posY = base.parentFsm._SecondaryGun.GunGo.transform.position.y;
					
					if (posY > base.parentFsm._GunClip_Top.transform.position.y || posY < base.parentFsm._GunClip_Bottom.transform.position.y)
					{
						base.parentFsm._SecondaryGun.GunGo.SetActive(false);
					}
					else
					{
						base.parentFsm._SecondaryGun.GunGo.SetActive(true);
					}
				}
			}

			//***********************************************
			protected override void ExitState()
			{
				// Hides the guns while the picker or purchase flow is open; IdleState's EnterState
				// shows them again.
				base.parentFsm._GunStuffRoot.SetActive(false);
			}
		}
		
		//***********************************************
		// STATE: SelectIconState
		//***********************************************
		private class SelectIconState : BaseState
		{
			/// <summary>
			/// Cleared only when leaving for PurchaseIconState, so ExitState keeps the picker open
			/// and its title shown during the purchase.
			/// </summary>
			private Boolean bDoCloseIconsOnExit = true;

			//***********************************************
			protected override void EnterState()
			{
				// Switches the title, makes each icon clickable, lets the header icon and edit tab
				// return to IdleState, shows the picker, lays out its grid and slides the edit tab
				// out.
				base.parentFsm._TitleLabel.text = base.parentFsm._TitleText_Icons;
				
				for (int i = 0; i < base.parentFsm._IconList.Count; i++)
				{
					SetClickHandler(base.parentFsm._IconList [i].IconGo, ClickedButton_Icon);
				}
				
				SetClickHandler(base.parentFsm._IconRoot, ClickedButton_PlayerIcon);
				SetClickHandler(base.parentFsm._EditIconOffset, ClickedButton_PlayerIcon);
				SetClickHandler(base.parentFsm._CloseButton, ClickedButton_Close);
				
				base.parentFsm._Icons_Root.SetActive(true);
				
				base.parentFsm._Icons_Scrollview.GetComponent<UIGrid>().Reposition();
				
				base.AnimationManager.PlayAnimation(base.parentFsm._EditIconOffset, BbhGuiAnimBank.Animations.EditTab_Slide_Out);
			}
			
			//***********************************************
			private void ClickedButton_PlayerIcon(GameObject go)
			{
				// Works as a toggle: the same targets that opened the picker close it, and
				// ExitState restores the normal view.
				Bbh.SoundPlayer.ButtonClick();
				base.SwapState(new IdleState());
			}
			
			//***********************************************
			private void ClickedButton_Close(GameObject go)
			{
				// ExitState hides the picker before the window animates out.
				Bbh.SoundPlayer.ButtonClick();
				base.AnimationManager.PlayAnimation(go.GameObjectFindChild("Flash"), BbhGuiAnimBank.Animations.Fade_Out);
				
				base.SwapState(new AnimatingOutState());
			}
			
			//***********************************************
			private void ClickedButton_Icon(GameObject go)
			{
				// Finds the clicked entry by object. Clicking the current icon does nothing; an
				// owned icon becomes current at once and is pushed to PlayFab stats; an unowned
				// one opens PurchaseIconState for that icon.
				Bbh.SoundPlayer.ButtonClick();
				
				for (int i = 0; i < base.parentFsm._IconList.Count; i++)
				{
					if (base.parentFsm._IconList [i].IconGo == go)
					{
						if (Bbh.CurrentPlayer.CurrentIconId != base.parentFsm._IconList [i].IconInfo.UniqueId)
						{
							if (base.parentFsm._IconList [i].bDoOwn)
							{
								Bbh.CurrentPlayer.CurrentIconId = base.parentFsm._IconList [i].IconInfo.UniqueId;
								base.parentFsm._IconId = Bbh.CurrentPlayer.CurrentIconId;
								BbhMainFsm.UpdatePlayFabStats();
								SetSelectedIcon();
							}
							else
							{
								bDoCloseIconsOnExit = false;
								base.SwapState(new PurchaseIconState(base.parentFsm._IconList[i].IconInfo));
							}
						}
						break;
					}
				}
			}

			//***********************************************
			protected override void ExitState()
			{
				// Closes the picker, slides the edit tab back in and restores the stats title,
				// except when a purchase is being started.
				if (bDoCloseIconsOnExit)
				{
					base.parentFsm._Icons_Root.SetActive(false);
					
					base.AnimationManager.PlayAnimation(base.parentFsm._EditIconOffset, BbhGuiAnimBank.Animations.EditTab_Slide_In);
					
					base.parentFsm._TitleLabel.text = base.parentFsm._TitleText_Normal;
				}
			}
		}
		
		//***********************************************
		// STATE: PurchaseIconState
		//***********************************************
		private class PurchaseIconState : BaseState
		{
			/// <summary>
			/// Icon being bought; the flags below tell MenuClosedHandler which dialog just closed:
			/// bShowingCantAfford for the shortfall prompt, bHaveVerified once the confirmation is
			/// accepted and bFailedPurchase for the failure prompt.
			/// </summary>
			private IconData.IconInfo _Icon = null;
			
			private Boolean bPurchaseComplete = false;
			private int itemPrice = 0;
			private Boolean bCanAfford = false;
			private Boolean bShowingCantAfford = false;
			private Boolean bFailedPurchase = false;
			private Boolean bHaveVerified = false;
			private float currencyCheckDelay = 0;
			
			public PurchaseIconState(IconData.IconInfo icon) : base()
			{
				this._Icon = icon;
			}
			
			//***********************************************
			protected override void EnterState()
			{
				// Compares the icon's cost with the server balance in its price currency, then
				// opens either the confirmation dialog or the can't-afford dialog. A currency
				// other than Cash or Jugs only asserts and leaves bCanAfford false, so the
				// can't-afford path is taken.
				itemPrice = _Icon.GetCost();

				switch (_Icon.PriceType)
				{
					case CurrencyType.Cash:
						bCanAfford = (Bbh.Server.Cash >= itemPrice);
						break;
					case CurrencyType.Jugs:
						bCanAfford = (Bbh.Server.Jugs >= itemPrice);
						break;
					default:
						BelviMex.CoreClasses.LgBaseClass.DebugAssert(false, "Add support for this price type: " + _Icon.PriceType);
						break;
				}

				if (bCanAfford)
				{
					VerifyMakePurchase();
				}
				else
				{
					CantAfford();
				}
				
				this.AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(this.MenuClosedHandler);
				this.AddMessageHandler<BbhFsmMessages.Server.CurrencyModifyResponse>(this.PurchaseResult, true);
			}
			
			//***********************************************
			protected override void FrameUpdate()
			{
				currencyCheckDelay += Time.deltaTime;
				if (currencyCheckDelay > 0.5f)
				{
					currencyCheckDelay = 0;
				}
			}

			//***********************************************
			private void PurchaseResult(BbhFsmMessages.Server.CurrencyModifyResponse m)
			{
				// Receives the server's answer to the spend, hides the transaction spinner shown
				// by MakePurchase and branches on the error flag.
				Bbh.ShowTransactionSpinner(false);

				if (m.Error)
				{
					PurchaseFailed();
				}
				else
				{
					PurchaseSuccess();
				}
			}
			
			//***********************************************
			private void PurchaseSuccess()
			{
				// Records ownership locally, equips the icon, syncs PlayFab stats and the player's
				// friend entry, logs the purchase, requests the swap back to the picker and saves.
				// The matching picker entry is then marked owned, its price and sale badge hidden
				// and its name changed to the 1_ form, so later clicks equip it instead of buying
				// it.
				bPurchaseComplete = true;

				Bbh.CurrentPlayer.IconsOwned.Add(_Icon.UniqueId, -1);
				
				Bbh.CurrentPlayer.CurrentIconId = _Icon.UniqueId;
				base.parentFsm._IconId = Bbh.CurrentPlayer.CurrentIconId;
				BbhMainFsm.UpdatePlayFabStats();

				if (Bbh.FriendFsm != null && Bbh.bFacebookEnabled)
				{
					if (ILgFacebookManager.FacebookManager.Me != null)
					{
						BbhFriendsFsm.BbhFriend thisPlayer = Bbh.FriendFsm.GetFriend(ILgFacebookManager.FacebookManager.Me.Id);
						if (thisPlayer != null)
						{
							thisPlayer.IconDecoId = Bbh.CurrentPlayer.CurrentIconId;
						}
					}
				}

				Bbh.Metrics.AddProperty("PurchasedIcon", _Icon.UniqueId);
				Bbh.Metrics.TrackEvent("PurchaseSuccess_Icon");

				base.SwapState(new SelectIconState());

				Bbh.Server.SaveGame();
				
				for (int i = 0; i < base.parentFsm._IconList.Count; i++)
				{
					if (base.parentFsm._IconList [i].IconInfo.UniqueId == _Icon.UniqueId)
					{
						base.parentFsm._IconList [i].bDoOwn = true;
						
						GameObject priceRoot = base.parentFsm._IconList [i].IconGo.GameObjectFindChild("PriceRoot");
						if (priceRoot != null)
						{
							priceRoot.SetActive(false);
						}
						
						base.parentFsm._IconList [i].IconGo.GameObjectFindChild("Sale").SetActive(false);
						base.parentFsm._IconList [i].IconGo.name = "1_" + base.parentFsm._IconList [i].IconInfo.UniqueId;
						
						break;
					}
				}
				
				SetSelectedIcon();
			}
			
			//***********************************************
			private void MakePurchase()
			{
				// Shows the transaction spinner and asks the server to spend itemPrice of the
				// icon's currency; the answer comes back to PurchaseResult as a
				// CurrencyModifyResponse.
				Bbh.ShowTransactionSpinner(true);

				string reason = string.Empty;
				IBbhNodeServerManager.CurrencyGainReason why = IBbhNodeServerManager.CurrencyGainReason.None;

				switch (_Icon.PriceType)
				{
					case CurrencyType.Cash:
						reason = "Buying new icon";
						why = IBbhNodeServerManager.CurrencyGainReason.WeaponUpgrade;
						Bbh.Server.SpendCash(parentFsm.InstanceId, itemPrice, why, reason, true);
						break;
					case CurrencyType.Jugs:
						reason = "Buying new icon";
						Bbh.Server.SpendJugs(parentFsm.InstanceId, itemPrice, IBbhNodeServerManager.CurrencyGainReason.WeaponUpgrade, reason, true);
						break;
					default:
						BelviMex.CoreClasses.LgBaseClass.DebugAssert(false, "Add support for this price type: " + _Icon.PriceType);
						break;
				}
			}
			
			//***********************************************
			private void VerifyMakePurchase()
			{
				// Confirmation prompt; the highlighted name and price use NGUI colour tags, with
				// [-] ending the colour, and the currency is printed by its enum name.
				string title = string.Empty;
				string message = string.Empty;
				string okButton = "OK";
				string cancelButton = "NO";
				
				title = "Purchase Icon";
				message = "Are you sure you want to purcahse [FFFF66]" + _Icon.DisplayName + "[-] for [FFFF66]" + itemPrice.NumberToStringWithCommas() + "[-] " + _Icon.PriceType + "?";
				
				BbhDialogPromptFsm.Create(title, message, okButton, cancelButton, true, true);
			}
			
			//***********************************************
			private void PurchaseFailed()
			{
				// Sets bFailedPurchase so MenuClosedHandler returns to the picker when this
				// one-button dialog closes.
				bFailedPurchase = true;

				string title = "FAILURE!";
				string message = "You failed to purchased this item!";
				string okButton = "OK";
				
				Bbh.Metrics.AddProperty("PurchasedIcon", _Icon.UniqueId);
				Bbh.Metrics.TrackEvent("PurchaseFailed_Icon");
				
				BbhDialogPromptFsm.Create(title, message, okButton, string.Empty, true, true);
			}
			
			//***********************************************
			private void CantAfford()
			{
				// The shortfall is price minus balance, e.g. a price of 500 with 320 cash asks for
				// 180 more cash. The confirm button reads GET MORE and, in MenuClosedHandler,
				// opens the store.
				bShowingCantAfford = true;
				
				string title = "CAN'T AFFORD";
				
				string more = string.Empty;
				switch (_Icon.PriceType)
				{
					case CurrencyType.Cash:
						more = "\nYou need [FFFF66]" + (itemPrice - Bbh.Server.Cash).NumberToStringWithCommas() + "[-] more CASH!";
						break;
					case CurrencyType.Jugs:
						more = "\nYou need [FFFF66]" + (itemPrice - Bbh.Server.Jugs).NumberToStringWithCommas() + "[-] more JUGS!";
						break;
					default:
						BelviMex.CoreClasses.LgBaseClass.DebugAssert(false, "Add support for this price type: " + _Icon.PriceType);
						break;
				}

				string message = "You do not have enough to purchase this icon!" + more;
				string okButton = "GET MORE";
				string cancelButton = "OK";

				BbhDialogPromptFsm.Create(title, message, okButton, cancelButton, true, true);
			}
			
			//***********************************************
			private void MenuClosedHandler(BbhFsmMessages.Gui.ScreenClosed m)
			{
				// Reacts only to dialog prompt closes. The shortfall dialog returns to the picker
				// either way, and its confirm button also opens the store on the cash or jugs tab.
				// The confirmation dialog returns to the picker when cancelled and otherwise
				// spends the currency. The failure dialog is handled last, after both earlier
				// branches are skipped because bShowingCantAfford is false and bHaveVerified is
				// already true.
				if (m.ScreenName == LgObject.GetDefaultName<BbhDialogPromptFsm>())
				{
					// Can't afford dialog
					if (bShowingCantAfford)
					{
						bShowingCantAfford = false; // reset
						
						if (m.Cancelled == true)
						{
							base.SwapState(new SelectIconState());
						}
						else
						{
							base.SwapState(new SelectIconState());

							switch (_Icon.PriceType)
							{
								case CurrencyType.Cash:
									BbhStoreScreenFsm.Create(BbhStoreScreenFsm.RefLocation.IconStore, BbhStoreScreenFsm.StoreTab.SoftCurrency);
									break;
								case CurrencyType.Jugs:
									BbhStoreScreenFsm.Create(BbhStoreScreenFsm.RefLocation.IconStore, BbhStoreScreenFsm.StoreTab.HardCurrency);
									break;
								default:
									BelviMex.CoreClasses.LgBaseClass.DebugAssert(false, "Add support for this price type: " + _Icon.PriceType);
									break;
							}
						}
					}
					else if (!bHaveVerified) // The buy icon dialog
					{
						if (m.Cancelled == true)
						{
							base.SwapState(new SelectIconState());
						}
						else
						{
							bHaveVerified = true;
							MakePurchase();
						}
					}
					
					// Show when purchase failed
					if (bFailedPurchase)
					{
						bFailedPurchase = false;
						base.SwapState(new SelectIconState());
					}
				}
			}

			//***********************************************
			protected override void ExitState()
			{

			}
		}
		
		//***********************************************
		// STATE: AnimatingOutState
		//***********************************************
		private class AnimatingOutState : BaseState
		{
			//***********************************************
			protected override void EnterState()
			{
				// Saves, releases the map zoom block set in InitState and plays the slide-out and
				// fade-out; WaitOnAnimation then waits for both to stop.
				Bbh.Server.SaveGame();

				if (Bbh.HuntMapScreenFsm != null)
				{
					Bbh.HuntMapScreenFsm.BlockMapZoom(false);
				}
				
				base.AnimationManager.PlayAnimation(base.parentFsm._MainRoot, BbhGuiAnimBank.Animations.Slide_Bottom_Out);
				base.AnimationManager.PlayAnimation(base.parentFsm._FadeRoot, BbhGuiAnimBank.Animations.Fade_Out);
				
				base.DelayFrameUpdate(0.01f);
				base.SetFrameUpdateHandler(this.WaitOnAnimation);
			}
			
			//***********************************************
			private void WaitOnAnimation()
			{
				// Both animations must have stopped, unlike AnimatingInState, which waits on the
				// panel alone.
				if (base.parentFsm._MainRoot.GetComponent<Animation>().isPlaying == false && base.parentFsm._FadeRoot.GetComponent<Animation>().isPlaying == false)
				{
					// This state has finished
					base.SetFrameUpdateHandler(null);
					
					// Destroy self, which sends a close message
					base.parentFsm.Destroy();
				}
			}
		}
	}
}
