/*
 * Builds and runs the menu heads-up display. It loads a prefab, fetches its widgets by numeric ids
 * chosen by screen size, fills in currency, XP, quests and the Facebook friend bar, then fades in
 * and polls from an idle state. Create writes the target mode into static fields and reuses the
 * single instance held in Bbh.MenuHudFsm. IdleState re-runs the layout whenever the pending flag
 * is set. Clicking a friend bar entry opens a ticket request or gift popup state, which waits for
 * a ScreenClosed message and then returns to idle. CloseThisScreen leads, through the idle poll,
 * to a fade out, an OpenMenu broadcast and Destroy, which clears the global and broadcasts
 * ScreenClosed.
 */
using UnityEngine;
using System.Collections.Generic;
using BelviMex;
using BelviMex.AssetManager;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmMessages;
using static BelviMex.LgFsmHelperStates;
using static LgFacebookManager.ILgFacebookManager;
using static BbhGame.BbhFsmMessages;
using static BbhGame.BbhFsmMessages.Gui;
using static BbhGame.BbhFsmMessages.Server;
using static BbhGame.BbhFsmMessages.PlayerProgress;

namespace BbhGame
{
public class BbhMenuHudFsm : LgFsm	
{
 
 /// <summary>
 /// Mode that SetupHudForMode lays out for. It is static, so Create can write it whether or not a
 /// HUD instance already exists.
 /// </summary>
 private static BbhMenuModeFsm.MenuMode _ModeToPrepareFor;
 /// <summary>
 /// While true, IdleState moves to ForceInviteFriend_State, and that state returns to idle once the
 /// flag goes false. It is set through SetFor_ForceInviteFriend.
 /// </summary>
 private bool _bForceInviteFriend = false;
   
 /// <summary>
 /// Close request set by CloseThisScreen. Only IdleState.FrameUpdate reads it, so a request made
 /// while another state runs waits until the HUD is back in idle.
 /// </summary>
 private bool bDoDestroyMe = false;
 /// <summary>
 /// Pending-layout flag. Create and UpdateHudForMode set it, and SetupHudForMode clears it at its
 /// end. IdleState calls SetupHudForMode on every frame where it is still true.
 /// </summary>
 private static bool _bUpdateForMode = false;	
 /// <summary>
 /// Passed as the cancelled value of the ScreenClosed message that Destroy broadcasts.
 /// </summary>
 private bool bCanceled = false;
 
 /// <summary>
 /// Top object of the instantiated HUD, found by id. Destroy destroys it, and its child widgets go
 /// with it.
 /// </summary>
 private GameObject _MainPrefab; 
 
 /// <summary>
 /// Panel root of the HUD. Its UIPanel width sizes the friend scroll clip, its AnimatedAlpha is
 /// zeroed before the fade in, and its Animation is polled during the fade out.
 /// </summary>
 private GameObject _MainRoot;
 
 private GameObject _BackButton;
 private GameObject _LeaderboardButton;
 private GameObject _QuestsButton;
 private GameObject _WeaponsButton;
 
 private GameObject _QuestListRoot;
 private UILabel _QuestListLabel;
 private UISlider _XPSlider;
 private UILabel _XPLevelLabel;
 private GameObject _SoftCurrencyButton;
 private UILabel _SoftCurrencyAmountLabel;
 private GameObject _HardCurrencyButton;
 private UILabel _HardCurrencyAmountLabel;
 
 private GameObject _SettingsButton;
 
 private GameObject _InviteArrow;
 
 private GameObject _SafariButton;
 
 // FRIENDS
 private GameObject _AddFriendFade;
 
 /// <summary>
 /// Exactly one of these two roots is left active, picked by screen size in InitState.
 /// </summary>
 private GameObject _DefaultSizeRoot;
 private GameObject _SmallSizeRoot;
 
 private GameObject _Friends_Root;
 private GameObject _Friends_Spots;
 private GameObject _Friends_AddFriendButton;
 private GameObject _Friends_Scrollview;
 private GameObject _Friends_ScrollTemplate;
 /// <summary>
 /// Pool built from the scroll template in InitState. Each friend bar entry takes one element from
 /// it, and Destroy tears the pool down.
 /// </summary>
 private LgGameObjectPool _Friends_ScrollPool;
 
 /// <summary>
 /// Menu sent in the OpenMenu message that AnimatingOutState broadcasts just before the HUD
 /// destroys itself.
 /// </summary>
 private BbhMenuModeFsm.MenuMode _SelectedMenu;
 
 /// <summary>
 /// One friend bar slot. It links a Facebook id to its pooled scroll object and to that object's
 /// request and gifted-ticket badges. DefaultName is the display name last seen, which
 /// SetFriendRequests uses when it renames the slot.
 /// </summary>
 class FriendBarItem
 {
  public string FbId;
  public string DefaultName;
  public GameObject ScrollGo;
  public GameObject RequestGo;		
  public GameObject GiftedTicketGo;
 }
 /// <summary>
 /// SetFriendsBar appends the player's own entry first, then one entry per friend in the sorted id
 /// order.
 /// </summary>
 private List<FriendBarItem> _FriendBarList = new List<FriendBarItem>();
 /// <summary>
 /// Replaced wholesale by UpdateFriendIdList. SetFriendsBar skips the player's own id when it walks
 /// this list.
 /// </summary>
 private List<string> _SortedByName_FriendId_List = new List<string>();	
 
 public BbhMenuHudFsm() : base()
 {
  // The machine starts in InitState, which loads and wires the whole HUD before it fades in.
  SwapState(new InitState());
 }
 
 /// <summary>
 /// Records the mode and raises the pending-layout flag before anything else. A new HUD is built
 /// only when Bbh.MenuHudFsm is null. An existing HUD is not rebuilt; it re-lays itself out for the
 /// new mode on its next idle frame. Either way the shared instance is returned.
 /// </summary>
 public static BbhMenuHudFsm Create(BbhMenuModeFsm.MenuMode menu)
 {
  _ModeToPrepareFor = menu;
  _bUpdateForMode = true;
  
  if (Bbh.MenuHudFsm == null)
  {
   Bbh.MenuHudFsm = new BbhMenuHudFsm();
  }
  
  return Bbh.MenuHudFsm;
 }
 
 /// <summary>
 /// Only raises a flag. Teardown happens later: IdleState sees the flag, AnimatingOutState plays
 /// the fade, and then Destroy runs.
 /// </summary>
 public void CloseThisScreen()
 {
  bDoDestroyMe = true;
 }
  
 /// <summary>
 /// Helpers shared by every state: the per-mode layout, and building and refreshing the friend bar.
 /// </summary>
 class BaseState : LgNguiFsmState<BbhMenuHudFsm>
 {
  public BaseState() : base() {}
  
  bool bLeaderIsSetup;
  
  
  /// <summary>
  /// Marks the tutorial's opened-invite event only if the waiting-for-invite event has already
  /// happened. It then tracks the invite metric and opens the custom invite screen. Callers use it
  /// only when Facebook is enabled.
  /// </summary>
  protected void AddFriend()
  {
   if (Bbh.PlayerProgression.HasEverHappened(BbhPlayerProgressionFsm.OneTimeEvent.WaitingForInviteAFriend))
   {
    LgBaseClass.LogWarning("opened invite a friend as part of tutorial");
    Bbh.PlayerProgression.SetHasHappened(BbhPlayerProgressionFsm.OneTimeEvent.OpenedInviteAFriend);
   }
   
   Bbh.Metrics.AddProperty("FromMenuHud", true);				
   Bbh.Metrics.TrackEvent("InviteFriend");
   
   BbhCustomInviteFsm.Create(true);			
  }
  
  /// <summary>
  /// Picks widget visibility and the leaderboard position from the mode and the screen size. For
  /// example, LodgeScreen on a Small screen hides Back and the quest list and puts the leaderboard
  /// at (125,465). HuntMapScreen on a Default screen shows Back and the quest list, with the
  /// leaderboard at (215,477). Any other mode raises a debug assertion and keeps the defaults.
  /// </summary>
  protected void SetupHudForMode()
  {
   bool bDisplayBack = true;
   bool bDisplayLeaderboard = false;
   bool bDisplayQuests = true;
   bool bDisplayFriends = true;
   bool bDisplayQuestList = true;
   // The y value is 465 on Small screens and 477 otherwise. The x value is 215 while Back is shown
   // and 125 when it is hidden.
   Vector3 LeaderPos = Vector3.zero;
   if(Bbh.ScreenSize == ScreenSize.Small)
   {
    LeaderPos = new Vector3(215, 465, 0);
   }
   else
   {
    LeaderPos = new Vector3(215, 477, 0);
   }
   
   switch(BbhMenuHudFsm._ModeToPrepareFor)
   {
    case BbhMenuModeFsm.MenuMode.LodgeScreen:
     bDisplayBack = false;
     if(Bbh.ScreenSize == ScreenSize.Small)
     {
      LeaderPos = new Vector3(125, 465, 0);			
     }
     else
     {
      LeaderPos = new Vector3(125, 477, 0);			
     }
     bDisplayQuestList = false;
     break;
    
    case BbhMenuModeFsm.MenuMode.HuntMapScreen:
     break;
     
    case BbhMenuModeFsm.MenuMode.SafariMap:
     bDisplayQuestList = false;
     break;
     
    default:
     LgBaseClass.DebugAssert(false, "Add support for this mode: " + BbhMenuHudFsm._ModeToPrepareFor, 2);
     break;
     
      
   }
   
   // Re-applies the shifted x whenever Back is hidden, whichever case hid it. For LodgeScreen this
   // repeats the value the case already set.
   if(!bDisplayBack)
   {
    if(Bbh.ScreenSize == ScreenSize.Small)
    {
     LeaderPos = new Vector3(125, 465, 0);
    }
    else
    {
     LeaderPos = new Vector3(125, 477, 0);
    }
   }
   parentFsm._QuestListRoot.SetActive(bDisplayQuestList);
   
   parentFsm._BackButton.SetActive(bDisplayBack);
   parentFsm.SetSafariTicket();
   
   // Since && binds tighter than ||, this reads as (tunable enabled and level above 2) or running
   // in the editor. At level 2 with the tunable on, the button stays hidden outside the editor; in
   // the editor it always shows. This can re-enable the leaderboard that InitState hid for Small
   // screens.
   if(Bbh.GameTunables.TryGetValue<bool>("EnableLeaderboard", false) && Bbh.CurrentPlayer.LevelInfo.Level > 2 || LgBaseClass.IsEditor())
   {
    bDisplayLeaderboard = true;
    parentFsm._LeaderboardButton.transform.localPosition = LeaderPos;
   }
   
   parentFsm._LeaderboardButton.SetActive(bDisplayLeaderboard);
   parentFsm._QuestsButton.SetActive(bDisplayQuests);
   parentFsm._Friends_Root.SetActive(bDisplayFriends);
   
   // Clearing the flag here stops IdleState from re-running the layout on every frame.
   BbhMenuHudFsm._bUpdateForMode = false;
   
   parentFsm.CheckForQuestsToCollect();
   
  }
  
  /// <summary>
  /// Refreshes each friend bar entry. For the player's own entry, it builds the info from the
  /// Facebook user and the cached texture and updates the player's deco through SetPlayerIcon. For
  /// every other entry, it asks the friend FSM. InitState calls it, SetFriendsBar calls it, and
  /// IdleState calls it roughly every two seconds.
  /// </summary>
  protected void UpdateFriendsStuff()
  {
   if(Bbh.bFacebookEnabled)
   {
	   for(int i = 0; i < parentFsm._FriendBarList.Count; i++)
	   {
	    FriendBarItem fbItem = parentFsm._FriendBarList[i];

	    BbhFriendsFsm.BbhFriend friendInfo = null;
	    if(fbItem.FbId == FacebookManager.Me.Id)
	    {
	     friendInfo = new BbhFriendsFsm.BbhFriend();
	     friendInfo.FBId = FacebookManager.Me.Id;
	     friendInfo.DisplayName = FacebookManager.Me.FirstName;
	     fbItem.DefaultName = friendInfo.DisplayName;
	     friendInfo.Icon = FacebookManager.GetCachedTexture(friendInfo.FBId);
	     Bbh.MenuHudFsm.SetPlayerIcon();
	    }
	    else
	    {
	     friendInfo = Bbh.FriendFsm.GetFriend(fbItem.FbId);
	    }

	    // An entry with no info or an empty name is hidden. This method never sets an entry active
	    // again, so a hidden entry stays hidden on later passes.
	    if(friendInfo != null && !string.IsNullOrEmpty(friendInfo.DisplayName))
	    {
	     //Label
	     if(friendInfo.DisplayName != null)
	     {
	      GameObjectFindChild(fbItem.ScrollGo,"Label").GetComponent<UILabel>().text = friendInfo.DisplayName;
	      fbItem.DefaultName = friendInfo.DisplayName;
	     }
	     else
	     {
	      GameObjectFindChild(fbItem.ScrollGo,"Label").GetComponent<UILabel>().text = string.Empty;
	     }

	     //Icon Image
	     UITexture iconSprite = GameObjectFindChild(fbItem.ScrollGo,"FriendIcon").GetComponent<UITexture>();
	     // Uses the friend's icon if there is one. Otherwise it falls back to the first texture on
	     // the LgMaterialHolder. If neither exists, the texture already shown is left alone.
	     if(friendInfo.Icon != null && iconSprite != null)
	     {
	      iconSprite.mainTexture = friendInfo.Icon;
	     }
	     else if(iconSprite != null && iconSprite.GetComponent<LgMaterialHolder>() != null && iconSprite.GetComponent<LgMaterialHolder>().textures.Length > 0)
	     {
	      iconSprite.mainTexture = iconSprite.GetComponent<LgMaterialHolder>().textures[0];
	     }
	     
	     // The player's own deco is handled by SetPlayerIcon. For friends, only the IconDeco child
	     // whose name matches the icon's ImageName is activated; an unknown icon id turns all of
	     // them off.
	     if(fbItem.FbId != FacebookManager.Me.Id)
	     {
	      IconData.IconInfo decoIcon = IconData.GetIconById(friendInfo.IconDecoId);
	      GameObject iconDeco = GameObjectFindChild(fbItem.ScrollGo, "IconDeco");
	      if(iconDeco != null)
	      {
	       for(int j = 0; j < iconDeco.transform.childCount; j++)
	       {
	        GameObject iconDecoGo = iconDeco.transform.GetChild(j).gameObject;
	        if(decoIcon != null && iconDecoGo.name == decoIcon.ImageName)
	        {
	         iconDecoGo.SetActive(true);
	        }
	        else
	        {
	         iconDecoGo.SetActive(false);
	        } 
	       }
	      }
	     }
	    }
	    else
	    {
	     fbItem.ScrollGo.SetActive(false);
	    }
	   }
	  }
  }
  
  /// <summary>
  /// Replaces the list outright with the friend FSM's sorted ids, so nothing is merged. Without
  /// Facebook, the list is left as it was.
  /// </summary>
  protected void UpdateFriendIdList()
  {
   if(Bbh.bFacebookEnabled)
   {
    parentFsm._SortedByName_FriendId_List = Bbh.FriendFsm.GetSortedFriendIds();
   }
  }
  
  /// <summary>
  /// Appends the player's own entry, named "1_You", and then one entry per friend, named
  /// "5_Friend_" plus the list index padded to four digits (index 7 gives "5_Friend_0007"). The
  /// index counts the skipped own id too, so the numbering can have a gap. The list is not cleared
  /// first; InitState calls this once.
  /// </summary>
  protected void SetFriendsBar(int index = 0)
  {
   if(Bbh.bFacebookEnabled)
   {
	   FriendBarItem myFbItem = new FriendBarItem();
	   myFbItem.FbId = FacebookManager.Me.Id;
	   myFbItem.ScrollGo = parentFsm._Friends_ScrollPool.UseElement();
	   myFbItem.ScrollGo.name = "1_You";
	   myFbItem.RequestGo = GameObjectFindChild(myFbItem.ScrollGo, "RequestRoot");
	   myFbItem.GiftedTicketGo = GameObjectFindChild(myFbItem.ScrollGo, "GiftedTicketRoot");
	   parentFsm._FriendBarList.Add(myFbItem);

	   for(int i = 0; i < parentFsm._SortedByName_FriendId_List.Count;i++)
	   {
	    if(parentFsm._SortedByName_FriendId_List[i] == FacebookManager.Me.Id)
	    {
	     continue;
	    }

	    FriendBarItem friendFbItem = new FriendBarItem();
	    friendFbItem.FbId = parentFsm._SortedByName_FriendId_List[i];
	    friendFbItem.ScrollGo = parentFsm._Friends_ScrollPool.UseElement();
	    friendFbItem.ScrollGo.name = "5_Friend_" + i.ToString("0000");
	    friendFbItem.RequestGo = GameObjectFindChild(friendFbItem.ScrollGo, "RequestRoot");
	    friendFbItem.GiftedTicketGo = GameObjectFindChild(friendFbItem.ScrollGo, "GiftedTicketRoot");
	    parentFsm._FriendBarList.Add(friendFbItem);
	   }

	   // Lays out the freshly used pool elements and scrolls back to the start. Only after that
	   // are the labels and icons filled in.
	   parentFsm._Friends_Scrollview.GetComponent<UIGrid>().Reposition();
	   parentFsm._Friends_Scrollview.GetComponent<UIScrollView>().ResetPosition();
	   UpdateFriendsStuff();
	  }
  }
 }
 
 /// <summary>
 /// Instantiates the HUD prefab under the UI screen root with an identity local transform, then
 /// fetches every widget it needs by numeric id from AssetManager.
 /// </summary>
 class InitState : BaseState
 {
  public InitState() : base() {}

  protected override void EnterState()
  {
   base.EnterState();
   
   Object prefab = AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "MenuHud", typeof(GameObject)); 
   GameObject localObj = AssetManager.InstantiatePrefab(prefab);
   localObj.transform.parent = BbhMainFsm._UiScreenRoot.transform;
   localObj.transform.localPosition = Vector3.zero;
   localObj.transform.localRotation = Quaternion.identity;
   localObj.transform.localScale = Vector3.one;
   
   parentFsm._MainPrefab = AssetManager.FindGameObjectByUID(1425505571);
   parentFsm._MainRoot = AssetManager.FindGameObjectByUID(1425505572);
   
   parentFsm._DefaultSizeRoot = AssetManager.FindGameObjectByUID(1443122816);
   parentFsm._SmallSizeRoot = AssetManager.FindGameObjectByUID(1443122815);
   
   // Only the Small case switches to the small-size root and its own ids. Default and every
   // unlisted size use the default ids.
   bool bSetMenuDefaultSize = true;
   bool bSetMenuSmallSize = false;
   switch(Bbh.ScreenSize)
   {
    case ScreenSize.Default:
     
     parentFsm._BackButton = AssetManager.FindGameObjectByUID(1425505573);
     parentFsm._LeaderboardButton = AssetManager.FindGameObjectByUID(1425571952);
     parentFsm._QuestsButton = AssetManager.FindGameObjectByUID(1425505575);
     parentFsm._WeaponsButton = AssetManager.FindGameObjectByUID(1426725777);
     parentFsm._QuestListLabel = AssetManager.FindGameObjectByUID(1429053697).GetComponent<UILabel>();
     parentFsm._XPSlider = GameObjectFindChild(AssetManager.FindGameObjectByUID(1425505578), "Slider").GetComponent<UISlider>();
     parentFsm._XPLevelLabel = GameObjectFindChild(AssetManager.FindGameObjectByUID(1425505578), "Label").GetComponent<UILabel>();
     parentFsm._SoftCurrencyButton = AssetManager.FindGameObjectByUID(1425505576);
     parentFsm._SoftCurrencyAmountLabel = GameObjectFindChild(parentFsm._SoftCurrencyButton, "Label").GetComponent<UILabel>();
     parentFsm._HardCurrencyButton = AssetManager.FindGameObjectByUID(1425505577);
     parentFsm._HardCurrencyAmountLabel = GameObjectFindChild(parentFsm._HardCurrencyButton, "Label").GetComponent<UILabel>();
     parentFsm._InviteArrow = AssetManager.FindGameObjectByUID(1435867767);
     
     parentFsm._SettingsButton = AssetManager.FindGameObjectByUID(1434493379);
     
     parentFsm._Friends_Root = AssetManager.FindGameObjectByUID(1425575894);		
     parentFsm._Friends_AddFriendButton = AssetManager.FindGameObjectByUID(1425505579);		
     parentFsm._Friends_Scrollview = AssetManager.FindGameObjectByUID(1443722118);		
     parentFsm._Friends_ScrollTemplate = AssetManager.FindGameObjectByUID(1443722119);		

     parentFsm._SafariButton = AssetManager.FindGameObjectByUID(1453334626);
     break;
     
    case ScreenSize.Small:
     bSetMenuSmallSize = true;
     parentFsm._BackButton = AssetManager.FindGameObjectByUID(1443122822);
     parentFsm._LeaderboardButton = AssetManager.FindGameObjectByUID(1443122823);
     // Starts hidden on Small screens. SetupHudForMode decides its final visibility.
     parentFsm._LeaderboardButton.SetActive(false);
     parentFsm._QuestsButton = AssetManager.FindGameObjectByUID(1443122820);
     parentFsm._WeaponsButton = AssetManager.FindGameObjectByUID(1443122819);
     parentFsm._QuestListLabel = AssetManager.FindGameObjectByUID(1443122821).GetComponent<UILabel>();
     parentFsm._XPSlider = GameObjectFindChild(AssetManager.FindGameObjectByUID(1443122826), "Slider").GetComponent<UISlider>();
     parentFsm._XPLevelLabel = GameObjectFindChild(AssetManager.FindGameObjectByUID(1443122826), "Label").GetComponent<UILabel>();
     parentFsm._SoftCurrencyButton = AssetManager.FindGameObjectByUID(1443122825);
     parentFsm._SoftCurrencyAmountLabel = GameObjectFindChild(parentFsm._SoftCurrencyButton, "Label").GetComponent<UILabel>();
     parentFsm._HardCurrencyButton = AssetManager.FindGameObjectByUID(1443122824);
     parentFsm._HardCurrencyAmountLabel = GameObjectFindChild(parentFsm._HardCurrencyButton, "Label").GetComponent<UILabel>();
     parentFsm._InviteArrow = AssetManager.FindGameObjectByUID(1443122828);
     
     parentFsm._SettingsButton = AssetManager.FindGameObjectByUID(1443122818);
     parentFsm._Friends_Root = AssetManager.FindGameObjectByUID(1443122827);		
     parentFsm._Friends_AddFriendButton = AssetManager.FindGameObjectByUID(1443122800);		
     parentFsm._Friends_Scrollview = AssetManager.FindGameObjectByUID(1443722120);		
     parentFsm._Friends_ScrollTemplate = AssetManager.FindGameObjectByUID(1443722121);		
     parentFsm._SafariButton = AssetManager.FindGameObjectByUID(1453334627);
     bSetMenuDefaultSize = false;
     break;
     
    default:
     parentFsm._BackButton = AssetManager.FindGameObjectByUID(1425505573);
     parentFsm._LeaderboardButton = AssetManager.FindGameObjectByUID(1425571952);
     parentFsm._QuestsButton = AssetManager.FindGameObjectByUID(1425505575);
     parentFsm._WeaponsButton = AssetManager.FindGameObjectByUID(1426725777);
     parentFsm._QuestListLabel = AssetManager.FindGameObjectByUID(1429053697).GetComponent<UILabel>();
     parentFsm._XPSlider = GameObjectFindChild(AssetManager.FindGameObjectByUID(1425505578), "Slider").GetComponent<UISlider>();
     parentFsm._XPLevelLabel = GameObjectFindChild(AssetManager.FindGameObjectByUID(1425505578), "Label").GetComponent<UILabel>();
     parentFsm._SoftCurrencyButton = AssetManager.FindGameObjectByUID(1425505576);
     parentFsm._SoftCurrencyAmountLabel = GameObjectFindChild(parentFsm._SoftCurrencyButton, "Label").GetComponent<UILabel>();
     parentFsm._HardCurrencyButton = AssetManager.FindGameObjectByUID(1425505577);
     parentFsm._HardCurrencyAmountLabel = GameObjectFindChild(parentFsm._HardCurrencyButton, "Label").GetComponent<UILabel>();
     parentFsm._InviteArrow = AssetManager.FindGameObjectByUID(1435867767);
     
     parentFsm._SettingsButton = AssetManager.FindGameObjectByUID(1434493379);
     
     parentFsm._Friends_Root = AssetManager.FindGameObjectByUID(1425575894);		
     parentFsm._Friends_AddFriendButton = AssetManager.FindGameObjectByUID(1425505579);		
     parentFsm._Friends_Scrollview = AssetManager.FindGameObjectByUID(1443722118);		
     parentFsm._Friends_ScrollTemplate = AssetManager.FindGameObjectByUID(1443722119);		

     parentFsm._SafariButton = AssetManager.FindGameObjectByUID(1453334626);

     break;
   }
   
   parentFsm._DefaultSizeRoot.SetActive(bSetMenuDefaultSize);
   parentFsm._SmallSizeRoot.SetActive(bSetMenuSmallSize);
   
   // The clip width is the main panel width minus 120, with a height of 200. For example, a panel
   // 1024 wide gives a 904 wide clip. With a clip offset x of 0, the scroll view x becomes -(0 -
   // 452 - 120) = 572.
   float baseWidth = parentFsm._MainRoot.GetComponent<UIPanel>().width;
   float masterWidth = baseWidth - 120f;
   parentFsm._Friends_Scrollview.GetComponent<UIPanel>().baseClipRegion = new Vector4(0f, 0f, masterWidth, 200);
   float lclipOffsetX = parentFsm._Friends_Scrollview.GetComponent<UIPanel>().clipOffset.x;
   float lclipY = parentFsm._Friends_Scrollview.transform.localPosition.y;
   parentFsm._Friends_Scrollview.transform.localPosition = new Vector3(-(lclipOffsetX-masterWidth/2-120f), lclipY, 0);
     
   // Without Facebook, the "Spots" child of the friends root is hidden if it exists.
   if(!Bbh.bFacebookEnabled)
   {
    parentFsm._Friends_Spots = GameObjectFindChild(parentFsm._Friends_Root, "Spots");
    if(parentFsm._Friends_Spots != null)
    {
     parentFsm._Friends_Spots.SetActive(false);
    }
   }
   
   // default quest list to blank
   parentFsm._QuestListLabel.text = string.Empty;
   // The label stays hidden until SetQuestLabel receives non-empty text.
   parentFsm._QuestListLabel.gameObject.SetActive(false);
   
   // The quest list root is the label's parent, so SetQuestListRootLocPos moves the whole group
   // and SetupHudForMode can hide it.
   parentFsm._QuestListRoot = parentFsm._QuestListLabel.transform.parent.gameObject;
   
   //Currency
   parentFsm._HardCurrencyAmountLabel.text = LgString.NumberToStringWithCommas(Bbh.Server.Jugs);
   parentFsm._SoftCurrencyAmountLabel.text = LgString.NumberToStringWithCommas(Bbh.Server.Cash);
   // Limits both currency amounts to a single line. The text itself is formatted with comma
   // separators.
   parentFsm._SoftCurrencyAmountLabel.maxLineCount = 1;
   parentFsm._HardCurrencyAmountLabel.maxLineCount = 1;
   
   parentFsm._InviteArrow.SetActive(false);   
   
   //friends Scrollview
   parentFsm._Friends_ScrollPool = new LgGameObjectPool("ScrollPool", parentFsm._Friends_ScrollTemplate, false, 10, 100);
   
   parentFsm._AddFriendFade = AssetManager.FindGameObjectByUID(1444946148);
   // The overlay starts fully transparent; ForceInviteFriend_State fades it in.
   parentFsm._AddFriendFade.GetComponent<AnimatedAlpha>().alpha = 0;

   // The order matters. The ids must be loaded before SetFriendsBar creates the entries, and the
   // entries must exist before SetFriendRequests sets their badges. UpdateFriendsStuff also fills
   // DefaultName, which the renaming in SetFriendRequests uses.
   UpdateFriendIdList();
   SetFriendsBar();
   UpdateFriendsStuff();
   parentFsm.SetFriendRequests();
   
   // Starts the HUD invisible so the fade in from AnimatingInState begins at zero.
   parentFsm._MainRoot.GetComponent<AnimatedAlpha>().alpha = 0f;
   
   // Consumes the pending-layout flag that Create set, so the first idle frame does not lay out
   // again.
   SetupHudForMode();
   
   parentFsm.CheckForQuestsToCollect();
   parentFsm.SetSafariTicket();
   
   SwapState(new AnimatingInState());
  }
 }
 
 /// <summary>
 /// Null or empty text hides the label; any other text shows it. The call does nothing until
 /// InitState has found the label.
 /// </summary>
 public void SetQuestLabel(string text)
 {
  if(_QuestListLabel != null)
  {
   _QuestListLabel.text = text;
   if(text == string.Empty || text == null)
   {
    _QuestListLabel.gameObject.SetActive(false);
   }
   else
   {
    _QuestListLabel.gameObject.SetActive(true);
   }
  }
 }
 
 /// <summary>
 /// Shows the quests button's "CanCollect" marker only while quest progression reports rewards
 /// waiting to be collected.
 /// </summary>
 public void CheckForQuestsToCollect()
 {
  bool bHasPendingQuests = Bbh.QuestProgression.IsTherePendingQuestsToCollect();
  GameObject questsCollect = LgBaseClass.GameObjectFindChild(_QuestsButton, "CanCollect");
  if(questsCollect != null)
  {
   questsCollect.SetActive(bHasPendingQuests);
  }
  
 }
 
 /// <summary>
 /// The "CanUpgrade" marker shows only when the cheapest upgrade price is positive and the Jugs
 /// balance covers it. For example, a price of 50 with 40 Jugs keeps it hidden. A price of 0 or
 /// less also keeps it hidden.
 /// </summary>
 public void CheckForGunUpgrades()
 {
  bool bHasUpgrade = false;
  int gunPrice = Bbh.CurrentPlayer.GetCheapestGunUpgrade();
  if(gunPrice > 0)
  {
   if(Bbh.Server.Jugs >= gunPrice)
   {
    bHasUpgrade = true;
   }
  }
  
  GameObject questsCollect = LgBaseClass.GameObjectFindChild(_WeaponsButton, "CanUpgrade");
  if(questsCollect != null)
  {
   questsCollect.SetActive(bHasUpgrade);
  }
 }
 
 /// <summary>
 /// Defers the layout to the next idle frame instead of running it now.
 /// </summary>
 public void UpdateHudForMode()
 {
  _bUpdateForMode = true;
 }
 
 public void SetQuestListRootLocPos(Vector3 pos)
 {
  if(_QuestListRoot != null)
  {
   _QuestListRoot.transform.localPosition = pos;
  }
 }
 
 /// <summary>
 /// Also toggles the invite arrow right away. The state change follows on IdleState's next frame.
 /// </summary>
 public void SetFor_ForceInviteFriend(bool enable)
 {
  _bForceInviteFriend = enable;
  if(_InviteArrow != null)
  {
   _InviteArrow.SetActive(enable);
  }
 }
 
 /// <summary>
 /// Returns the zero vector while the quest list root has not been found yet.
 /// </summary>
 public Vector3 GetQuestListRootLocPos()
 {
  Vector3 pos = Vector3.zero;
  if(_QuestListRoot != null)
  {
   pos = _QuestListRoot.transform.localPosition;
  }
  return pos;
 }
 
 /// <summary>
 /// Finds the player's own bar entry and shows only the deco child matching the current icon id.
 /// bIconChanged is set only when that child was inactive before; only then is the scroll view
 /// reset. The loop stops at the first own entry.
 /// </summary>
 public void SetPlayerIcon()
 {
  bool bIconChanged = false;
  IconData.IconInfo decoIcon = IconData.GetIconById(Bbh.CurrentPlayer.CurrentIconId);
  for(int i = 0; i < _FriendBarList.Count; i++)
  {
   if(FacebookManager.Me != null && _FriendBarList[i].FbId == FacebookManager.Me.Id)
   {
    GameObject iconDeco = LgBaseClass.GameObjectFindChild(_FriendBarList[i].ScrollGo, "IconDeco");
    if(iconDeco != null)
    {
     for(int j = 0; j < iconDeco.transform.childCount; j++)
     {
      GameObject iconDecoGo = iconDeco.transform.GetChild(j).gameObject;
      if(decoIcon != null && iconDecoGo.name == decoIcon.ImageName)
      {
       if(!iconDecoGo.activeSelf)
       {
        bIconChanged = true;
       }
       iconDecoGo.SetActive(true);
      }
      else
      {
       iconDecoGo.SetActive(false);
      }
     }
    }
    break;
   }
  }
  
  if(_Friends_Scrollview != null && bIconChanged)
  {
   _Friends_Scrollview.GetComponent<UIScrollView>().ResetPosition();
  }
 }
 
 /// <summary>
 /// The area comes from the current safari event, falling back to the upcoming one. If that area is
 /// unlocked, the button's collider is enabled and its On/Off roots show whether the player holds a
 /// ticket. The button itself is visible only when a current event exists and the hunt map screen
 /// is open. Visibility changes only when both roots are found.
 /// </summary>
 public void SetSafariTicket()
 {
  bool bHaveTicket = false;
  bool bSafariUnlocked = false;
  string areaId = string.Empty;
  // An event whose areaId is null or empty is treated as no event.
  if(Bbh.CurrentSafariEventInfo != null && !string.IsNullOrEmpty(Bbh.CurrentSafariEventInfo.areaId))
  {
   areaId = Bbh.CurrentSafariEventInfo.areaId;
  }
  else if(Bbh.UpcomingSafariEventInfo != null && !string.IsNullOrEmpty(Bbh.UpcomingSafariEventInfo.areaId))
  {
   areaId = Bbh.UpcomingSafariEventInfo.areaId;
  }
  
  if(!string.IsNullOrEmpty(areaId) && Bbh.CurrentPlayer.AreaProgress.IsAreaUnlocked(areaId))
  {
   bHaveTicket = Bbh.CurrentPlayer.SafariProgress.HaveTicket();
   bSafariUnlocked = true;
  }
  
  if(_SafariButton != null)
  {
   GameObject onRoot = LgBaseClass.GameObjectFindChild(_SafariButton, "OnRoot");
   GameObject offRoot = LgBaseClass.GameObjectFindChild(_SafariButton, "OffRoot");
   if(onRoot != null && offRoot != null)
   {
    onRoot.SetActive(bHaveTicket);
    offRoot.SetActive(!bHaveTicket);
    _SafariButton.SetActive(Bbh.CurrentSafariEventInfo != null && Bbh.HuntMapScreenFsm != null);
   }
   _SafariButton.GetComponent<BoxCollider>().enabled = bSafariUnlocked;
  }
 }

 /// <summary>
 /// Steady state of the HUD, which polls timers every frame. The top bar timer starts at 0.25 s, so
 /// the first XP refresh comes about 0.25 s after entry. The gun timer starts at 5, so the first
 /// upgrade check runs on the first frame with a positive delta.
 /// </summary>
 class IdleState : BaseState
 {
  bool bBlockInteraction = false;
  float _CheckFriendsDelay = 0;
  float _CheckGunsDelay = 5;
  float updateTopBarDelay = 0.25f;
  bool bAnimatingXpIcon;

  public IdleState() : base() {}

  
  protected override void EnterState()
  {

   // Click handlers are registered each time this state is entered, covering the friend bar
   // entries that exist at that moment.
   parentFsm._Friends_Scrollview.GetComponent<UIScrollView>().ResetPosition();
   SetClickHandler(parentFsm._SettingsButton, 				ClickedButton_Settings);
   SetClickHandler(parentFsm._WeaponsButton,				ClickedButton_Weapons);   
   SetClickHandler(parentFsm._BackButton, 					ClickedButton_Back);
   SetClickHandler(parentFsm._QuestsButton,					ClickedButton_Quests);
   SetClickHandler(parentFsm._LeaderboardButton,			ClickedButton_Leaderboard);
   SetClickHandler(parentFsm._SoftCurrencyButton,			ClickedButton_SoftCurrency);
   SetClickHandler(parentFsm._HardCurrencyButton,			ClickedButton_HardCurrency);
   SetClickHandler(parentFsm._Friends_AddFriendButton,		ClickedButton_AddFriend);
   SetClickHandler(parentFsm._SafariButton,					ClickedButton_Safari);
   
   for(int i = 0; i < parentFsm._FriendBarList.Count; i++)
   {
    SetClickHandler(parentFsm._FriendBarList[i].ScrollGo,		ClickedButton_ViewFriend);
   }
   
   // Rewrites both currency labels whenever a currency sync response arrives.
   AddMessageHandler<CurrencySynchedResponse>(UpdateCurrencyHandler, false);
   AddMessageHandler<AreaUnlocked>(AreaUnlockHandler, false);
  }
  
  void AreaUnlockHandler(AreaUnlocked m)
  {
   
  }
  
  void UpdateCurrencyHandler(CurrencySynchedResponse obj)
  {
   parentFsm._HardCurrencyAmountLabel.text = LgString.NumberToStringWithCommas(Bbh.Server.Jugs);
   parentFsm._SoftCurrencyAmountLabel.text = LgString.NumberToStringWithCommas(Bbh.Server.Cash);
  }
  
  void ClickedButton_Safari(GameObject go)
  {
   AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out);
   
   if(Bbh.HuntMapScreenFsm != null)
   {
    Bbh.HuntMapScreenFsm.ShowSafariEntrance();
   }
  }
  
  /// <summary>
  /// Needs the global allow-clicks flag and no local block. Opening the settings screen also blocks
  /// zooming on the hunt map if it is open.
  /// </summary>
  void ClickedButton_Settings(GameObject go)
  {
   if(Bbh.bAllowMenuHudClicks && !bBlockInteraction)
   {
    Bbh.SoundPlayer.ButtonClick();		
    AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out);
    
    BbhSettingsScreenFsm.Create();
    
    if(Bbh.HuntMapScreenFsm != null)
    {
     Bbh.HuntMapScreenFsm.BlockMapZoom(true);
    }
   }
  }
  
  void ClickedButton_Weapons(GameObject go)
  {
   if(Bbh.bAllowMenuHudClicks && !bBlockInteraction)
   {
    Bbh.SoundPlayer.ButtonClick();		
    AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out);
    
    BbhGunStoreFsm.Create();
    
    if(Bbh.HuntMapScreenFsm != null)
    {
     Bbh.HuntMapScreenFsm.BlockMapZoom(true);
    }
   }
  }
  
  /// <summary>
  /// Checks only the local block, not Bbh.bAllowMenuHudClicks. Without Facebook, it records the
  /// tutorial step and asks the player to log in.
  /// </summary>
  void ClickedButton_AddFriend(GameObject go)
  {
   if(!bBlockInteraction)
   {
    Bbh.SoundPlayer.ButtonClick();
    AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out);
    
    if(Bbh.bFacebookEnabled)
    {
     AddFriend();
    }
    else
    {
     if (Bbh.PlayerProgression.HasEverHappened(BbhPlayerProgressionFsm.OneTimeEvent.WaitingForInviteAFriend))
     {
      LgBaseClass.LogWarning("opened invite a friend as part of tutorial");
      Bbh.PlayerProgression.SetHasHappened(BbhPlayerProgressionFsm.OneTimeEvent.OpenedInviteAFriend);
     }
     
     SwapState(new PromptFacebookLogin_State());
    }
   }
  }
  
  /// <summary>
  /// Matches the clicked object to its bar entry, then picks in priority order. A pending request
  /// opens the send-ticket prompt. Otherwise, a gifted ticket opens the accept prompt, but only if
  /// the player holds no ticket. Otherwise the friend's stats window opens.
  /// </summary>
  void ClickedButton_ViewFriend(GameObject go)
  {
   if(Bbh.bAllowMenuHudClicks && !bBlockInteraction)
   {
    Bbh.SoundPlayer.ButtonClick();
    AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out);
    
    for(int i = 0; i < parentFsm._FriendBarList.Count; i++)
    {
     FriendBarItem fbItem = parentFsm._FriendBarList[i];
     
     if(go == fbItem.ScrollGo)
     {
      if(fbItem.RequestGo.activeSelf)
      {
       // send them a ticket prompt
       SwapState(new RequestedTicket_State(fbItem));
      }
      else if(fbItem.GiftedTicketGo.activeSelf && !Bbh.CurrentPlayer.SafariProgress.HaveTicket())
      {
       SwapState(new AcceptGiftedTicket_State(fbItem));
      }
      else
      {
       BbhPlayerStatsWindowFsm.Create(string.Empty, fbItem.FbId);
      }
      
      break;
     }
    }
   }
  }
  
  void ClickedButton_Back(GameObject go)
  {
   if(Bbh.bAllowMenuHudClicks && !bBlockInteraction)
   {
    Bbh.SoundPlayer.ButtonClick();		
    AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out);
    
    BroadcastMessage(BbhFsmMessages.MenuHud.Button_Back.Create());
   }
  }
  
  /// <summary>
  /// Map zoom is blocked whenever clicks are allowed, even when the local block stops the store
  /// from opening. The same holds for the hard currency, quests and leaderboard buttons.
  /// </summary>
  void ClickedButton_SoftCurrency(GameObject go)
  {
   if(Bbh.bAllowMenuHudClicks)
   {
    if(!bBlockInteraction)
    {
     Bbh.SoundPlayer.ButtonClick();
     AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out);
     
     BbhStoreScreenFsm.Create(BbhStoreScreenFsm.RefLocation.MenuHudButton, BbhStoreScreenFsm.StoreTab.SoftCurrency);
    }
    
    if(Bbh.HuntMapScreenFsm != null)
    {
     Bbh.HuntMapScreenFsm.BlockMapZoom(true);
    }
   }
  }
  
  void ClickedButton_HardCurrency(GameObject go)
  {
   if(Bbh.bAllowMenuHudClicks)
   {
    if(!bBlockInteraction)
    {
     Bbh.SoundPlayer.ButtonClick();
     AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out);
     
     BbhStoreScreenFsm.Create(BbhStoreScreenFsm.RefLocation.MenuHudButton, BbhStoreScreenFsm.StoreTab.HardCurrency);
    }
    
    if(Bbh.HuntMapScreenFsm != null)
    {
     Bbh.HuntMapScreenFsm.BlockMapZoom(true);
    }
   }
  }
  
  void ClickedButton_Quests(GameObject go)
  {
   if(Bbh.bAllowMenuHudClicks)
   {
    if(!bBlockInteraction)
    {
     Bbh.SoundPlayer.ButtonClick();
     AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out);
    
     BbhQuestScreenFsm.Create();
    }
    
    if(Bbh.HuntMapScreenFsm != null)
    {
     Bbh.HuntMapScreenFsm.BlockMapZoom(true);
    }
   }
  }
 
  void ClickedButton_Leaderboard(GameObject go)
  {
   if(Bbh.bAllowMenuHudClicks)
   {
    if(!bBlockInteraction)
    {
     Bbh.SoundPlayer.ButtonClick();
     AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out);
    
     BbhGenericLeaderBoardScreenFsm.Create();
    }
    
    if(Bbh.HuntMapScreenFsm != null)
    {
     Bbh.HuntMapScreenFsm.BlockMapZoom(true);
    }
   }
  }
  
  /// <summary>
  /// When a close is requested, the state blocks further clicks and moves to the fade out. The top
  /// bar refreshes once its timer passes 0.5 s.
  /// </summary>
  protected override void FrameUpdate()
  {
   if(parentFsm.bDoDestroyMe)
   {
    bBlockInteraction = true;
    SwapState(new AnimatingOutState());
   }
   
   updateTopBarDelay += Time.deltaTime;
   if(updateTopBarDelay > 0.5f)
   {
    updateTopBarDelay = 0;
    //Xp
    parentFsm._XPSlider.value = Bbh.CurrentPlayer.LevelInfo.GetExpereinceProgress();
    parentFsm._XPLevelLabel.text = Bbh.CurrentPlayer.LevelInfo.Level.ToString();
    
    // The bounce animations start once when XP first reaches the level-up amount. They stop once
    // when it drops below, and the flag prevents restarting them every refresh.
    if(Bbh.CurrentPlayer.LevelInfo.HasEnoughXpToLevel())
    {
     if(!bAnimatingXpIcon)
     {
      bAnimatingXpIcon = true;
      AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(parentFsm._XPLevelLabel.transform.parent.gameObject,"Icon"), BbhGuiAnimBank.Animations.Bouncy);
      AnimationManager.PlayAnimation(parentFsm._XPLevelLabel.gameObject, BbhGuiAnimBank.Animations.Bouncy);
     }
    }
    else if(bAnimatingXpIcon)
    {
     bAnimatingXpIcon = false;
     LgBaseClass.GameObjectFindChild(parentFsm._XPLevelLabel.transform.parent.gameObject,"Icon").GetComponent<Animation>().Stop();
     parentFsm._XPLevelLabel.gameObject.GetComponent<Animation>().Stop();
    }
   }
   
   // Picks up layout requests from Create or UpdateHudForMode.
   if(BbhMenuHudFsm._bUpdateForMode)
   {
    SetupHudForMode();
   }
   
   CheckForFriends();
   
   if(parentFsm._bForceInviteFriend)
   {
    SwapState(new ForceInviteFriend_State());
   }
   
   CheckWeapons();
  }
  
  /// <summary>
  /// Runs the gun upgrade check once the timer passes 5 s.
  /// </summary>
  void CheckWeapons()
  {
   _CheckGunsDelay += Time.deltaTime;
   if(_CheckGunsDelay > 5)
   {
    _CheckGunsDelay = 0;
    parentFsm.CheckForGunUpgrades();
   }
  }
  
  /// <summary>
  /// Re-reads the friend info once the timer passes 2 s.
  /// </summary>
  void CheckForFriends()
  {
   _CheckFriendsDelay += Time.deltaTime;
   if(_CheckFriendsDelay > 2f)
   {
    _CheckFriendsDelay = 0;
    UpdateFriendsStuff();
   }
  }
  
  protected override void ExitState()
  {
   
  }
 }
 
 /// <summary>
 /// Shows a popup for a ticket gifted by a friend. On close it grants the ticket, records the
 /// metadata, refreshes the badges, saves, resyncs the tickets, opens the safari entrance if no
 /// safari mode is running, and returns to idle.
 /// </summary>
 class AcceptGiftedTicket_State : BaseState
 {
  FriendBarItem _FbItem;
  
  public AcceptGiftedTicket_State(FriendBarItem fbItem) : base()
  {
   _FbItem = fbItem;
  }
  
  protected override void EnterState()
  {
   Bbh.Metrics.TrackEvent("Safari_AcceptedGiftTicket");
   
   string titleText = "FREE TICKET";
   string bodyText = "Your friend sent you a FREE ticket!";
   string buttonText = "USE IT!";
   
   BbhFriendsFsm.BbhFriend fbFriend = Bbh.FriendFsm.GetFriend(_FbItem.FbId);
   if(fbFriend != null && !string.IsNullOrEmpty(fbFriend.DisplayName))
   {
    // NGUI colour markup wraps the friend's name.
    bodyText = "[44FF44]" + fbFriend.DisplayName + "[-] sent you a FREE ticket!";
   }
   
   BbhCharacterPopupFsm.Create(CharacterType.Ranger01, titleText, bodyText, buttonText);
   
   AddMessageHandler<ScreenClosed>(ScreenClosed, false);
  }
  
  void ScreenClosed(ScreenClosed m)
  {
   // Only this popup's close counts; other screens closing are ignored.
   if(m.ScreenName == LgObject.GetDefaultName<BbhCharacterPopupFsm>())
   {
    Bbh.CurrentPlayer.SafariProgress.SetTicket(_FbItem.FbId);
    
    Bbh.SafariProgressFsm.SetMeta_TicketsUsed_FromGift();
    
    parentFsm.SetFriendRequests();
    Bbh.Server.SaveGame();
    
    Bbh.SafariProgressFsm.SetAllTickets();
    
    if(Bbh.SafariModeFsm == null)
    {
     BbhSafariEntranceFsm.Create();
    }
    
    SwapState(new IdleState());
   }
  }
  
 }  
  
  
 /// <summary>
 /// Shows a prompt asking the player to send a ticket to the friend who requested one. When it
 /// closes, the ticket is sent as a Facebook request.
 /// </summary>
 class RequestedTicket_State : BaseState
 {
  FriendBarItem _FbItem;
  
  public RequestedTicket_State(FriendBarItem fbItem) : base()
  {
   _FbItem = fbItem;
  }
  
  protected override void EnterState()
  {
   Bbh.Metrics.TrackEvent("Safari_SentTicket");
   
   string titleText = "HELP YOUR FRIEND";
   string bodyText = "Your friend needs your help! Send them a SAFARI TICKET!";
   string buttonText = "OK";
   
   BbhFriendsFsm.BbhFriend fbFriend = Bbh.FriendFsm.GetFriend(_FbItem.FbId);
   if(fbFriend != null && !string.IsNullOrEmpty(fbFriend.DisplayName))
   {
    bodyText = "[44FF44]" + fbFriend.DisplayName + "[-] needs your help! Send them a SAFARI TICKET!";
   }
   
   BbhCharacterPopupFsm.Create(CharacterType.Ranger01, titleText, bodyText, buttonText);
   
   AddMessageHandler<ScreenClosed>(ScreenClosed, false);
  }
  
  void ScreenClosed(ScreenClosed m)
  {
   // The popup has a single button, so closing it always leads to sending. The state returns to
   // idle first and then does the send.
   if(m.ScreenName == LgObject.GetDefaultName<BbhCharacterPopupFsm>())
   {
    SwapState(new IdleState());
    
    if(FacebookManager.Me != null)
    {
    
     string message = "Here is a SAFARI TICKET!";
     string title = "Big Buck Hunter";
     
     // The request goes to this one friend. Its JSON payload carries the sender id, the gift flag
     // and today's safari leaderboard id.
     LgJsonArray<string> to = LgJsonNode.Create<LgJsonArray<string>>();
     to.Add(_FbItem.FbId);
     BbhSafariProgressFsm.SafariTicketRequest requestObj = LgJsonNode.Create<BbhSafariProgressFsm.SafariTicketRequest>();
     requestObj.SenderFbId = FacebookManager.Me.Id;
     requestObj.IsGift = true;
     requestObj.SafariId = Bbh.LeaderboardId_TodaysSafariEvent;
     
     FacebookManager.RequestsSend(parentFsm.InstanceId, to, message, title, requestObj.Serialize());
     
     // Clears the friend's request, refreshes the badges, counts the gift and saves, but only on
     // the logged-in path.
     Bbh.CurrentPlayer.SafariProgress.RemoveRequest(_FbItem.FbId);
     parentFsm.SetFriendRequests();
     
     Bbh.CurrentPlayer.Metrics.SafariTicketsGifted++;
     Bbh.SafariProgressFsm.SetMeta_TicketsGifted();
     
     Bbh.Server.SaveGame();
    }
    else
    {
     LgBaseClass.LogWarning("You're not logged into facebook!");
    }
   }
  }
 }
 
 /// <summary>
 /// Sets each entry's request and gift badges from safari progress. Every entry except the player's
 /// own is renamed "2_Request_" or "5_Friend_" plus DefaultName before the grid repositions; a
 /// friend named Ann with a request becomes "2_Request_Ann". The prefixes order the names as
 /// "1_You", then requests, then other friends.
 /// </summary>
 public void SetFriendRequests()
 {
  if(_FriendBarList != null)
  {
	   for(int i = 0; i < _FriendBarList.Count; i++)
	   {
	    FriendBarItem curItem = _FriendBarList[i];
	    GameObject requestGo = curItem.RequestGo;
	    GameObject giftedGo = curItem.GiftedTicketGo;
	    
	    bool bHasRequest = Bbh.CurrentPlayer.SafariProgress.HaveRequestFrom(curItem.FbId);
	    bool bHasGift = Bbh.CurrentPlayer.SafariProgress.HaveGiftedTicketFrom(curItem.FbId);
	    
	    requestGo.SetActive(bHasRequest);
	    giftedGo.SetActive(bHasGift);
	    
	    // do not stomp on the "you" box
	    if(curItem.FbId != FacebookManager.Me.Id)
	    {
	     GameObject curObj = curItem.ScrollGo;
	     
	     if(bHasRequest || bHasGift)
	     {
	      curObj.name = "2_Request_" + curItem.DefaultName;
	     }
	     else
	     {
	      curObj.name = "5_Friend_" + curItem.DefaultName;
	     }
	    }
	   }

	   if(_Friends_Scrollview != null)
	   {
	    _Friends_Scrollview.GetComponent<UIGrid>().Reposition();
	   }
	  }
 }
 
 /// <summary>
 /// Asks whether to log in to Facebook. Cancelling returns to idle. Confirming starts the
 /// login-and-reload, and the HUD stays in this state.
 /// </summary>
 class PromptFacebookLogin_State : BaseState
 {
  public PromptFacebookLogin_State() : base() {}
  
  protected override void EnterState()
  {
   BbhDialogPromptFsm.Create("LOGIN TO FACEBOOK", "Do you want to login to Facebook?", "YES", "NO", true, true);
   
   AddMessageHandler<ScreenClosed>(ScreenClosed, false);
  }
  
  void ScreenClosed(ScreenClosed m)
  {
   if(m.ScreenName == LgObject.GetDefaultName<BbhDialogPromptFsm>())
   {
    if(m.Cancelled)
    {
     SwapState(new IdleState());
    }
    else
    {
     Bbh.FacebookLoginReloadCore();
    }
   }
  }
 }
 
 /// <summary>
 /// Tutorial state that fades in the overlay and re-registers the add-friend button without any
 /// allow or block checks. It leaves when the force flag clears or when the login prompt opens. The
 /// close flag is not polled here.
 /// </summary>
 class ForceInviteFriend_State : BaseState
 {
  public ForceInviteFriend_State() : base()
  {
  
  }
  
  protected override void EnterState() 
  {
   AnimationManager.PlayAnimation(parentFsm._AddFriendFade, BbhGuiAnimBank.Animations.Fade_In);
   SetClickHandler(parentFsm._Friends_AddFriendButton, ClickedButton_AddFriend);
  }
  
  void ClickedButton_AddFriend(GameObject go)
  {
   Bbh.SoundPlayer.ButtonClick();
   AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out);
   
   if(Bbh.bFacebookEnabled)
   {
    AddFriend();
   }
   else
   {
    if (Bbh.PlayerProgression.HasEverHappened(BbhPlayerProgressionFsm.OneTimeEvent.WaitingForInviteAFriend))
    {
     LgBaseClass.LogWarning("opened invite a friend as part of tutorial");
     Bbh.PlayerProgression.SetHasHappened(BbhPlayerProgressionFsm.OneTimeEvent.OpenedInviteAFriend);
    }
    
    SwapState(new PromptFacebookLogin_State());
   }
  }
  
  protected override void FrameUpdate()
  {
   // Paces the flag check with a one-second frame update delay.
   DelayFrameUpdate(1f);
   
   if(!parentFsm._bForceInviteFriend)
   {
    SwapState(new IdleState());
   }
  }
  
  protected override void ExitState()
  {
   // Fades the overlay out on every exit, including the move to the login prompt.
   AnimationManager.PlayAnimation(parentFsm._AddFriendFade, BbhGuiAnimBank.Animations.Fade_Out);
  }
 }
 
 class AnimatingOutState : BaseState
 {
  public AnimatingOutState() : base() {}
  
  /// <summary>
  /// Plays the fade out, waits for the delay, and then polls each frame until the main root's
  /// animation stops.
  /// </summary>
  protected override void EnterState()
  {
   base.EnterState();
   
   AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Fade_Out, true);
   DelayFrameUpdate(0.5f);
   SetFrameUpdateHandler(WaitOnAnimation);
  }
  
  void WaitOnAnimation()
  {
   if(!parentFsm._MainRoot.GetComponent<Animation>().isPlaying)
   {
    // Announces the next menu, removes the frame handler so the broadcast and teardown happen only
    // once, and then destroys the HUD.
    BroadcastMessage(BbhFsmMessages.MenuMode.OpenMenu.Create(parentFsm._SelectedMenu));
    SetFrameUpdateHandler(null);
    parentFsm.Destroy();	
   }
  }
 }
 
 class AnimatingInState : BaseState
 {
  public AnimatingInState() : base() {}
  
  /// <summary>
  /// Starts the fade in and enters idle after 0.1 s through DelaySwapState.
  /// </summary>
  protected override void EnterState()
  {
   AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Fade_In);
   SwapState(new DelaySwapState(new IdleState(), 0.1f));
  }
 }
 
 /// <summary>
 /// Runs the base teardown and then destroys the HUD objects and tells AssetManager they are gone.
 /// It clears Bbh.MenuHudFsm so the next Create builds a fresh HUD, releases the friend pool, and
 /// finally broadcasts ScreenClosed under this class's default name.
 /// </summary>
 public override void Destroy()
 {
  base.Destroy();
  
  GameObject.Destroy(_MainPrefab);
  AssetManager.NotifyAssetsDeleted();
  
  Bbh.MenuHudFsm = null;
  
  if(_Friends_ScrollPool != null)
  {
   _Friends_ScrollPool.Destroy();
  }

  BroadcastMessage(ScreenClosed.Create(LgObject.GetDefaultName<BbhMenuHudFsm>(), bCanceled));
 }
}
} //namespace
