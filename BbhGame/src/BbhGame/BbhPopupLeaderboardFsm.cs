/*
 * Runs a leaderboard popup as a state machine. Create keeps a single instance in
 * Bbh.PopupLeaderFsm, and its constructor enters InitState. InitState loads and places the prefab,
 * caches its parts by UID, builds a row pool and sets the title, then AnimatingIn slides the popup
 * in and moves on to Idle. Idle requests the leaderboard, fills rows from the reply through
 * SetLeaderboard, and keeps reapplying cached profile pictures. CloseThisScreen raises a flag that
 * Idle acts on by moving to AnimatingOut, which waits for the slide-out to stop before Destroy
 * releases everything and clears the shared reference.
 */
using UnityEngine;
using System.Collections.Generic;
using BelviMex;
using BelviMex.CoreClasses;
using LgFacebookManager;

namespace BbhGame
{
  public class BbhPopupLeaderboardFsm : LgFsm
  {
#region Variables

    private bool _bOpenLeaderboard = false;
    /// <summary>
    /// Set by CloseThisScreen and read only in IdleState.FrameUpdate, so a close request is acted
    /// on from the Idle state.
    /// </summary>
    private bool _bDoDestroyMe = false;

    /// <summary>
    /// SetTitle recognises only "MiniGame" and "Hunt"; any other value leaves the title label as
    /// the prefab has it.
    /// </summary>
    private string _GameType = string.Empty;

    /// <summary>
    /// Sent with the leaderboard request, and for "Hunt" also used as the hunt id when building the
    /// title.
    /// </summary>
    private string _LeaderboardId;

    /// <summary>
    /// Applied as the local position of _Offset in InitState.
    /// </summary>
    private Vector2 _ScreenPos;
    
    private GameObject _MainPrefab = null;
    private GameObject _MainRoot = null;
    private GameObject _Offset = null;
    private GameObject _SpinRoot = null;
    private UILabel _TitleLabel = null;

    private GameObject _Leaderboard_Scrollview = null;
    private GameObject _Leaderboard_Template = null;
    private LgGameObjectPool _Leaderboard_Pool = null;

    private List<GameObject> _LeaderboardGo_List = new List<GameObject>();
    /// <summary>
    /// Maps each entry's FBId to its row, so the picture refresh in Idle can look up textures by
    /// id.
    /// </summary>
    private Dictionary<string, GameObject> _Leaderboard_Dict = new Dictionary<string, GameObject>();
#endregion

#region Constructor

    /// <summary>
    /// Private so that callers go through Create; swapping to InitState here means the prefab is
    /// loaded during construction.
    /// </summary>
    private BbhPopupLeaderboardFsm(string gametype, string leaderboardId, Vector2 screenPos)
    {
      _GameType = gametype;
      _ScreenPos = screenPos;
      _LeaderboardId = leaderboardId;
      
      SwapState(new InitState());
    }

#endregion
#region Factory

    // <summary>
    // Factory constructor for the leaderboard popup
    // This will take care of not adding multiple leaderboard popups simultaneously
    // </summary>
    public static BbhPopupLeaderboardFsm Create(string gametype, string leaderboardId, Vector2 screenPos)
    {
      //Leaderboard popup fsm is already active, just return it and not make a new one
      if (Bbh.PopupLeaderFsm == null)
      {
        // When a popup already exists, the arguments passed here are ignored and the existing
        // popup is returned unchanged.
        Bbh.PopupLeaderFsm = new BbhPopupLeaderboardFsm(gametype, leaderboardId, screenPos);
      }

      return Bbh.PopupLeaderFsm;
    }
    public void CloseThisScreen()
    {
      // Only raises a flag; the teardown happens after the slide-out animation finishes in
      // AnimatingOutState.
      _bDoDestroyMe = true;
    }
    public override void Destroy()
    {
      base.Destroy();

      UnityEngine.Object.Destroy(_MainPrefab);
      AssetManager.NotifyAssetsDeleted();
     
      // Clearing the shared reference lets the next Create build a fresh popup.
      Bbh.PopupLeaderFsm = null;
      if (_Leaderboard_Pool != null)
        _Leaderboard_Pool.Destroy();

      BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(GetDefaultName<BbhPopupLeaderboardFsm>()));
    }
    #endregion
#region State: Base

    private class BaseState : LgNguiFsmState<BbhPopupLeaderboardFsm>
    {

      // <summary>
      // Constructor
      // </summary>
      public BaseState()
        : base()
      {
      }

      /// <summary>
      /// Needs _TitleLabel, so it can only be called after InitState has looked it up.
      /// </summary>
      protected void SetTitle()
      {
        if (parentFsm._GameType == "MiniGame")
        {
          parentFsm._TitleLabel.text = Bbh.CurrentMiniGameSelected.DisplayName + " " + Bbh.Strings.Lookup("LEADERBOARD_TITLE2");
        }
        else if (parentFsm._GameType == "Hunt")
        {
          parentFsm._TitleLabel.text = HuntData.GetHuntById(parentFsm._LeaderboardId).DisplayName + " " + Bbh.Strings.Lookup("LEADERBOARD_TITLE2"); 
        }
        
      }
      protected void SetLeaderboard(LgJsonArray<BbhFsmMessages.Server.LeaderboardEntry> Leaderboard)
      {
        // Returning all pooled rows and clearing both collections first means a repeated reply
        // replaces the rows instead of adding to them.
        parentFsm._Leaderboard_Pool.ReturnAll();
        parentFsm._LeaderboardGo_List.Clear();
        parentFsm._Leaderboard_Dict.Clear();
        // Gathers the ids that have no cached picture, so they can be requested together in a
        // single GetPictures call after the loop.
        LgJsonArray<string> NoTexture = LgJsonNode.Create<LgJsonArray<string>>(LgJsonNode.Permissions.ReadWrite);

        for (int i = 0; i < Leaderboard.Count; ++i)
        {
          GameObject NewGo = parentFsm._Leaderboard_Pool.UseElement();
          // The index is zero-padded to four digits, so index 12 gives "Rank_0012".
          NewGo.name = "Rank_" + i.ToString("0000");
          Texture texture = LgFacebookManager.ILgFacebookManager.FacebookManager.GetCachedTexture(Leaderboard[i].FBId);
          if (texture == null)
            NoTexture.Add(Leaderboard[i].FBId);
          GameObjectFindChild(NewGo, "NameLabel").GetComponent<UILabel>().text = Leaderboard[i].UserName;
          GameObjectFindChild(NewGo, "ScoreLabel").GetComponent<UILabel>().text = LgString.NumberToStringWithCommas(Leaderboard[i].Score);
          string RankNumber = LgString.NumberToStringWithCommas(i + 1);
          string PlaceString = string.Empty;
          string RankString = string.Empty;
          bool bFirst = false;
          bool bSecond = false;
          bool bThird = false;
          bool bOther = false;
          // The first three indices get their own background and a place suffix, and every later
          // one gets the "Rank " prefix. For example, i = 0 gives "1st Place" with 1stPlaceBg
          // shown, and i = 4 gives "Rank 5" with OtherBg shown.
          switch (i)
          {
            case 0:
              bFirst = true;
              PlaceString = "st Place";
              break;
            case 1:
              bSecond = true;
              PlaceString = "nd Place";
              break;
            case 2:
              bThird = true;
              PlaceString = "rd Place";
              break;
            default:
              bOther = true;
              PlaceString = string.Empty;
              RankString = "Rank ";
              break;
          }
          GameObjectFindChild(NewGo, "1stPlaceBg").SetActive(bFirst);
          GameObjectFindChild(NewGo, "2ndPlaceBg").SetActive(bSecond);
          GameObjectFindChild(NewGo, "3rdPlaceBg").SetActive(bThird);
          GameObjectFindChild(NewGo, "OtherBg").SetActive(bOther);
          GameObjectFindChild(NewGo, "RankLabel").GetComponent<UILabel>().text = RankString + RankNumber + PlaceString;




          parentFsm._LeaderboardGo_List.Add(NewGo);
          // Dictionary.Add throws on a repeated key, so each FBId must appear only once in a
          // leaderboard.
          parentFsm._Leaderboard_Dict.Add(Leaderboard[i].FBId, NewGo);
        }
        if (NoTexture.Count > 0)
        {
          LgFacebookManager.ILgFacebookManager.FacebookManager.GetPictures(NoTexture);
        }

        // The grid is repositioned only after all rows exist, and the scroll view is then reset so
        // the list starts at its beginning.
        parentFsm._Leaderboard_Scrollview.GetComponent<UIGrid>().Reposition();
        parentFsm._Leaderboard_Scrollview.GetComponent<UIScrollView>().ResetPosition();

        // An empty leaderboard keeps the spinner panel visible but hides the icon and shows the
        // no-score text instead.
        if (Leaderboard.Count > 0)
        {
           parentFsm._SpinRoot.SetActive(false);
        }
        else
        {
          GameObjectFindChild(parentFsm._SpinRoot, "SpinIcon").SetActive(false);
          GameObjectFindChild(parentFsm._SpinRoot, "SpinLabel").GetComponent<UILabel>().text = Bbh.Strings.Lookup("LEADERBOARD_NOSCORE");
        }
      }
    }
#endregion
#region State: Init

    private class InitState : BaseState
    {
      // <summary>
      // Constructor
      // </summary>
      public InitState()
        : base()
      {
      }

      // <summary>
      // EnterState
      // </summary>
      protected override void EnterState()
      {
        base.EnterState();

        // The prefab is instantiated under the UI screen root with its transform reset, so later
        // lookups by UID find this instance.
        UnityEngine.Object PopUpLeadPrefab = AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "PopupLeaderboard", typeof(GameObject));
        GameObject PopUpLeadGO = AssetManager.InstantiatePrefab(PopUpLeadPrefab);
        PopUpLeadGO.transform.parent = BbhMainFsm._UiScreenRoot.transform;
        PopUpLeadGO.transform.localPosition = Vector3.zero;
        PopUpLeadGO.transform.localRotation = Quaternion.identity;
        PopUpLeadGO.transform.localScale = Vector3.one;

        parentFsm._MainPrefab = AssetManager.FindGameObjectByUID(1430515474);
        parentFsm._MainRoot = AssetManager.FindGameObjectByUID(1430515475);
        // Moves the content to y = -3000 so it starts off screen before the slide-in animation.
        parentFsm._MainRoot.transform.localPosition = new Vector3(0, -3000, 0);
        parentFsm._Offset = AssetManager.FindGameObjectByUID(1430516890);
        parentFsm._Offset.transform.localPosition = parentFsm._ScreenPos;

        parentFsm._TitleLabel = AssetManager.FindGameObjectByUID(1430515479).GetComponent<UILabel>();
        parentFsm._Leaderboard_Scrollview = AssetManager.FindGameObjectByUID(1430515476);
        parentFsm._Leaderboard_Template = AssetManager.FindGameObjectByUID(1430515477);
        parentFsm._Leaderboard_Pool = new LgGameObjectPool("_Leaderboard_Pool", parentFsm._Leaderboard_Template, false, 10, 100);
        
        parentFsm._SpinRoot = AssetManager.FindGameObjectByUID(1430515478);
        parentFsm._SpinRoot.SetActive(true);
        // The spinner stays up with the fetching text until a reply arrives in IdleState.
        GameObjectFindChild(parentFsm._SpinRoot, "SpinLabel").GetComponent<UILabel>().text = Bbh.Strings.Lookup("LEADERBOARD_FETCHING");

        SetTitle();
        SwapState(new AnimatingInState());
      }
    }
#endregion
#region State: AnimatingIn

    private class AnimatingInState : BaseState
    {
      // <summary>
      // Constructor
      // </summary>
      public AnimatingInState()
        : base()
      {
      }

      // <summary>
      // EnterState
      // </summary>
      protected override void EnterState()
      {
        // The slide-in animation is not waited on; the state moves straight to Idle, so the
        // request is sent while the popup is still sliding in.
        AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Slide_Bottom_In);

        SwapState(new IdleState());
      }
    }
#endregion
#region State: Idle

    private class IdleState : BaseState
    {
      bool bLeaderIsSetup = false;
      float _LeaderBoardCheckDelay = 0.0f;
      // <summary>
      // Constructor
      // </summary>
      public IdleState()
        : base()
      {
      }

      // <summary>
      // EnterState
      // </summary>
      protected override void EnterState()
      {
        bool Test1, Test2;
        // Both out values are discarded; the data arrives later as a LeaderboardRetrieved message
        // handled by LeaderBoardHandler.
        Bbh.Leaderboards.GetFriendAreaLeaderboard(parentFsm.InstanceId, parentFsm._LeaderboardId, out Test1, out Test2);
        AddMessageHandler<BbhFsmMessages.Leaderboards.LeaderboardRetrieved>(LeaderBoardHandler);
      }

      private void LeaderBoardHandler(BbhFsmMessages.Leaderboards.LeaderboardRetrieved m)
      {
        if (m.IsError == false)
        {
          SetLeaderboard(m.Leaderboard);
          // Setting the delay to 10, which is above the 1-second threshold, makes the next
          // LeaderBoardCheck apply pictures to the new rows at once.
          _LeaderBoardCheckDelay = 10.0f;
        }
        else
        {
          // On error the rows are left as they were, and the spinner panel switches to an error
          // text with its icon hidden.
          LgBaseClass.LogError("Problem getting area leader board: " + m.Name);

          GameObjectFindChild(parentFsm._SpinRoot, "SpinIcon").SetActive(false);
          GameObjectFindChild(parentFsm._SpinRoot, "SpinLabel").GetComponent<UILabel>().text = Bbh.Strings.Lookup("LEADERBOARD_ERROR"); 
        }
      }

      // <summary>
      // FrameUpdate
      // </summary>
      protected override void FrameUpdate()
      {
        //if the user closes the menu, animate out
        if (parentFsm._bDoDestroyMe)
        {
          // LeaderBoardCheck still runs in this frame after the swap.
          SwapState(new AnimatingOutState());
        }
        LeaderBoardCheck();
      }
      private void LeaderBoardCheck()
      {
        // Every time more than one second has built up, each row's picture is reassigned from the
        // Facebook cache. This picks up the images requested through GetPictures once they have
        // arrived, and a row whose image is still missing gets a null texture.
        _LeaderBoardCheckDelay += Time.deltaTime;
        if (_LeaderBoardCheckDelay > 1.0f)
        {
          _LeaderBoardCheckDelay = 0.0f;
          foreach (KeyValuePair<string, GameObject> pair in parentFsm._Leaderboard_Dict)
          {
            UITexture ChildTexture = GameObjectFindChild(pair.Value, "Texture")
              .GetComponent<UITexture>();
            if (ChildTexture != null)
            {
              ChildTexture.gameObject.SetActive(true);
              ChildTexture.mainTexture = LgFacebookManager.ILgFacebookManager.FacebookManager.GetCachedTexture(pair.Key);
            }
          }
        }
      }
    }
#endregion
#region State: AnimatingOut

    private class AnimatingOutState : BaseState
    {
      // <summary>
      // Constructor
      // </summary>
      public AnimatingOutState()
        : base()
      {
      }

      // <summary>
      // EnterState
      // </summary>
      protected override void EnterState()
      {
        base.EnterState();
        AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Slide_Bottom_Out, true);
        // The first frame update is delayed by 0.01 seconds, after which WaitOnAnimation runs each
        // frame.
        DelayFrameUpdate(0.01f);
        SetFrameUpdateHandler(WaitOnAnimation);
      }
      private void WaitOnAnimation()
      {
        if (parentFsm._MainRoot.GetComponent<Animation>().isPlaying == false)
        {
          // Clearing the handler before calling Destroy stops this check from running again once
          // teardown has started.
          SetFrameUpdateHandler(null);
          parentFsm.Destroy();
        }
      }
    }
#endregion

  }
}
