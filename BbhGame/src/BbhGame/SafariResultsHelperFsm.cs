/*
 * Fills the results screen's leaderboard scroll list from two server requests. The constructor
 * runs InitState, which finds the scroll view, row template, separator, spinner and reward label,
 * builds a row pool from the template, and calls SetLeaderboard. SetLeaderboard clears the rows
 * and cached entries and, after a short delay, enters GetLeaderboardState. That state requests the
 * top entries and builds rows from them. It then requests the entries around the player and either
 * moves the player into an existing row or appends rows after a separator. Rows then fade in one
 * at a time, image results fill in player pictures, and clicking a row opens a stats window. The
 * player's rank, found along the way, decides the reward shown.
 */
using System;
using System.Collections.Generic;
using static BbhGame.BbhFsmMessages.Server;
using BelviMex;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmHelperStates;
using LgPlayfab;
using UnityEngine;

namespace BbhGame
{
    internal class SafariResultsHelperFsm : LgFsm
    {
        #region Private Internal Class

        /// <summary>
        /// Links one pooled row object to the leaderboard entry it shows, plus the display name and
        /// picture cached for it.
        /// </summary>
        private class LeaderboardItem
        {
            public GameObject ItemGo;
            public PlayfabLeaderboardEntry Info;
            public string DisplayName;
            public Texture PlayerImage;
            public UITexture PlayerUiTexture;
            public GameObject UserHighlight;
        }

        /// <summary> CHILD State</summary>
        private class BaseState : LgNguiFsmState<SafariResultsHelperFsm>
        {
            #region C_Tors

            public BaseState()
            {
            }

            #endregion

            #region Private Methods

            /// <summary>
            /// Writes an entry's data into its row. It can run again on a row that already exists
            /// when SetupBoard swaps that row's entry.
            /// </summary>
            protected void SetScrollItem(LeaderboardItem item)
            {
                // Each row is a copy of the template, so its parts are found by child name, and
                // the template must contain every child named here.
                var _RankLabel = item.ItemGo.GameObjectFindChild("RankLabel").GetComponent<UILabel>();
                var _NameLabel = item.ItemGo.GameObjectFindChild("NameLabel").GetComponent<UILabel>();
                var _ScoreLabel = item.ItemGo.GameObjectFindChild("ScoreLabel").GetComponent<UILabel>();
                var _RewardLabel = item.ItemGo.GameObjectFindChild("RewardLabel").GetComponent<UILabel>();

                var _1stPlaceBg = item.ItemGo.GameObjectFindChild("1stPlaceBg");
                var _2ndPlaceBg = item.ItemGo.GameObjectFindChild("2ndPlaceBg");
                var _3rdPlaceBg = item.ItemGo.GameObjectFindChild("3rdPlaceBg");
                item.UserHighlight = item.ItemGo.GameObjectFindChild("PlayerOutline");

                item.PlayerUiTexture = item.ItemGo.GameObjectFindChild("PlayerImage").GetComponent<UITexture>();
                // The picture stays hidden until ApplyImage supplies a texture for this UID.
                item.PlayerUiTexture.gameObject.SetActive(false);

                // The outline shows only on the row whose UID matches the signed-in player's id.
                item.UserHighlight.SetActive(ILgPlayfabManager.PlayfabManager.PlayfabId == item.Info.UID);

                GameObject _Icon = item.ItemGo.GameObjectFindChild("IconDeco");
                var iconInfo = IconData.GetIconById(item.Info.IconId);

                // Every icon child whose name differs from the looked-up image name is switched
                // off, then the matching child is switched on. If the lookup returns null, the
                // icon children are not changed.
                if (iconInfo != null)
                {
                    for (int i = 0; i < _Icon.transform.childCount; i++)
                    {
                        if (_Icon.transform.GetChild(i).gameObject.name != iconInfo.ImageName)
                        {
                            _Icon.transform.GetChild(i).gameObject.SetActive(false);
                        }
                    }

                    if (!string.IsNullOrEmpty(item.Info.IconId))
                    {
                        var childObj = _Icon.GameObjectFindChild(iconInfo.ImageName);
                        if (childObj != null)
                        {
                            childObj.SetActive(true);
                        }
                    }
                }

                // Shortens the name to the first word plus the next initial. Characters are copied
                // up to and including the first whitespace. If the next character is not
                // whitespace, it is added with a period, and then the loop stops. "Ana Lopez"
                // gives "Ana L.", "Ana" gives "Ana", and "Ana  Lopez" with two spaces gives "Ana
                // ".
                string _DisplayName = string.Empty;
                for (int i = 0; i < item.Info.Name.Length; i++)
                {
                    char character = item.Info.Name[i];
                    _DisplayName += character;
                    if (char.IsWhiteSpace(character))
                    {
                        if (item.Info.Name.Length > i + 1)
                        {
                            char nextChar = item.Info.Name[(i + 1)];
                            if (!char.IsWhiteSpace(nextChar))
                            {
                                _DisplayName += item.Info.Name[i + 1];
                                _DisplayName += ".";
                            }
                        }
                        break;
                    }
                }

                item.DisplayName = _DisplayName;
                // Position is zero-based, so it is shown as Position + 1. Position 0 shows rank
                // "1" and the first-place background.
                _RankLabel.text = (item.Info.Position + 1).NumberToStringWithCommas();
                _NameLabel.text = item.DisplayName;
                _ScoreLabel.text = item.Info.Score.NumberToStringWithCommas();

                _1stPlaceBg.SetActive(item.Info.Position == 0);
                _2ndPlaceBg.SetActive(item.Info.Position == 1);
                _3rdPlaceBg.SetActive(item.Info.Position == 2);
                // The reward is looked up by the one-based rank, the same rank the label shows.
                _RewardLabel.text = string.Format("+{0}",Bbh.CurrentPlayer.SafariProgress.TrophyRewardByRank(item.Info.Position + 1).NumberToStringWithCommas());
            }

            /// <summary>
            /// With bCreatingTop true, builds one row for each top entry with a positive score, in
            /// list order, and records the player's rank if the player is among them. With false,
            /// runs after the relative entries arrive, settles where the player appears, and
            /// finishes the list.
            /// </summary>
            protected void SetupBoard(bool bCreatingTop)
            {
                bool bProcessedSelf = false;

                if (bCreatingTop)
                {
                    for (int i = 0; i < parentFsm._Leaderboard_Top.Count; i++)
                    {
                        var item = parentFsm._Leaderboard_Top[i];
                        if (item.Score > 0)
                        {
                            var newItem = new LeaderboardItem();
                            newItem.ItemGo = parentFsm._ScrollPool.UseElement();
                            // The position is zero-padded to nine digits, so names compare in rank
                            // order as strings. Position 42 gives "1_000000042"; relative rows use
                            // the "3_" prefix.
                            newItem.ItemGo.name = "1_" + item.Position.ToString("000000000");
                            newItem.ItemGo.SetActive(true);
                            // Rows start invisible; AnimatingEntries fades them in later.
                            newItem.ItemGo.GetComponent<AnimatedAlpha>().alpha = 0.0f;
                            newItem.Info = item;
                            SetScrollItem(newItem);
                            if (ILgPlayfabManager.PlayfabManager.PlayfabId == newItem.Info.UID)
                            {
                                bProcessedSelf = true;
                                parentFsm._PlayerRank = item.Position + 1;
                            }
                            parentFsm._LeaderboardItemList.Add(newItem);
                        }
                    }
                }
                else
                {
                    // Checks again whether the player is in the top list with a positive score.
                    for (int i = 0; i < parentFsm._Leaderboard_Top.Count; i++)
                    {
                        var item = parentFsm._Leaderboard_Top[i];
                        if (item.Score > 0)
                        {
                            if (ILgPlayfabManager.PlayfabManager.PlayfabId == item.UID)
                            {
                                bProcessedSelf = true;
                            }
                        }
                    }

                    // Handles ties when the player is in the top list. The first row with the
                    // player's score and a lower position receives the player's entry and keeps
                    // its own position, so the player takes the higher tied rank. The displaced
                    // entry is cloned and moved to the row at the index the player's entry had in
                    // the top list, with the player's old position. Example: positions 2 and 3
                    // both score 500 and the player is at 3, so row 2 becomes the player (rank 3)
                    // and row 3 shows the other entry.
                    if (bProcessedSelf)
                    {
                        PlayfabLeaderboardEntry nextEntry = null;
                        int nextEntryIndex = 0;
                        for (int i = 0; i < parentFsm._Leaderboard_Top.Count; i++)
                        {
                            var item = parentFsm._Leaderboard_Top[i];
                            if (ILgPlayfabManager.PlayfabManager.PlayfabId == item.UID)
                            {
                                nextEntry = item;
                                nextEntryIndex = i;
                                break;
                            }
                        }

                        PlayfabLeaderboardEntry endLeaderboardEntry = null;
                        int findPositionValue = 0;

                        bool bProcessedPlayer = false;
                        for (int i = 0; i < parentFsm._LeaderboardItemList.Count; i++)
                        {
                            var item = parentFsm._LeaderboardItemList[i];

                            if (!bProcessedPlayer && item.Info.Score == nextEntry.Score && item.Info.Position < nextEntry.Position)
                            {
                                endLeaderboardEntry = item.Info.CloneForReal(LgJsonNode.Permissions.None) as PlayfabLeaderboardEntry;
                                findPositionValue = nextEntry.Position;
                                int maintainPosition = item.Info.Position;
                                item.Info = nextEntry;
                                item.Info.Position = maintainPosition;
                                parentFsm._PlayerRank = maintainPosition + 1;

                                bProcessedSelf = true;
                                SetScrollItem(item);
                                item.UserHighlight.SetActive(true);

                                bProcessedPlayer = true;
                            }

                            if (nextEntryIndex == i && endLeaderboardEntry != null)
                            {
                                item.Info = endLeaderboardEntry;
                                item.Info.Position = findPositionValue;
                                SetScrollItem(item);
                                item.UserHighlight.SetActive(false);
                                break;
                            }
                        }
                    }

                    // If the player is not in the top list, looks for the player in the relative
                    // entries. If found, the first row with an equal score takes the player's
                    // entry but keeps its own position, so the player is shown at that tied rank.
                    if (!bProcessedSelf)
                    {
                        PlayfabLeaderboardEntry findScoreEntry = null;
                        // No longer in the top, lets see if in Relative info.
                        for (int i = 0; i < parentFsm._Leaderboard_Relative.Count; i++)
                        {
                            var item = parentFsm._Leaderboard_Relative[i];

                            if (ILgPlayfabManager.PlayfabManager.PlayfabId == item.UID)
                            {
                                findScoreEntry = item;
                                break;
                            }
                        }

                        if (findScoreEntry != null)
                        {
                            for (int i = 0; i < parentFsm._LeaderboardItemList.Count; i++)
                            {
                                var item = parentFsm._LeaderboardItemList[i];
                                if (item.Info.Score == findScoreEntry.Score)
                                {
                                    int maintainPosition = item.Info.Position;
                                    item.Info = findScoreEntry;
                                    item.Info.Position = maintainPosition;
                                    parentFsm._PlayerRank = maintainPosition + 1;

                                    bProcessedSelf = true;
                                    SetScrollItem(item);
                                    item.UserHighlight.SetActive(true);
                                    break;
                                }
                            }
                        }
                    }

                    // If the player is still not placed, the separator is shown and a row is
                    // appended for each relative entry with a positive score, after the top rows.
                    if (!bProcessedSelf)
                    {
                        parentFsm._ScrollSeperator.SetActive(true);
                        // 3.    Get entries below them.
                        for (int i = 0; i < parentFsm._Leaderboard_Relative.Count; i++)
                        {
                            var item = parentFsm._Leaderboard_Relative[i];
                            if (item.Score > 0)
                            {
                                var newItem = new LeaderboardItem();
                                newItem.ItemGo = parentFsm._ScrollPool.UseElement();
                                newItem.ItemGo.name = "3_" + item.Position.ToString("000000000");
                                newItem.ItemGo.SetActive(true);
                                newItem.ItemGo.GetComponent<AnimatedAlpha>().alpha = 0.0f;
                                newItem.Info = item;
                                parentFsm._LeaderboardItemList.Add(newItem);
                                SetScrollItem(newItem);
                                if (ILgPlayfabManager.PlayfabManager.PlayfabId == item.UID)
                                {
                                    parentFsm._PlayerRank = item.Position + 1;
                                }
                            }
                        }
                    }

                    // Stops any animation still running on the rows before the staggered fade-in
                    // starts.
                    for (int i = 0; i < parentFsm._LeaderboardItemList.Count; i++)
                    {
                        var item = parentFsm._LeaderboardItemList[i];
                        if (item.ItemGo.GetComponent<Animation>() != null)
                        {
                            item.ItemGo.GetComponent<Animation>().Stop();
                        }
                    }

                    // Hides the spinner, lays out the grid again for the new rows, and resets the
                    // scroll position.
                    parentFsm._Spinner.SetActive(false);
                    parentFsm._ScrollView.GetComponent<UIGrid>().Reposition();
                    parentFsm._ScrollView.GetComponent<UIScrollView>().ResetPosition();

                    // Hands over to AnimatingEntries in the next frame updates.
                    parentFsm._bAnimatingEntries = true;
                }
            }

            /// <summary>
            /// Sets the texture on every row whose UID matches and that has no picture yet. Later
            /// images for the same UID are ignored.
            /// </summary>
            protected void ApplyImage(string uid, Texture tex)
            {
                bool bFound = false;
                for (int i = 0; i < parentFsm._LeaderboardItemList.Count; i++)
                {
                    var item = parentFsm._LeaderboardItemList[i];
                    if (item.Info.UID == uid)
                    {
                        if (item.PlayerImage == null)
                        {
                            bFound = true;
                            item.PlayerImage = tex;
                            item.PlayerUiTexture.mainTexture = tex;
                            item.PlayerUiTexture.gameObject.SetActive(true);
                            item.PlayerUiTexture.width = 70;
                            item.PlayerUiTexture.height = 70;
                            item.PlayerUiTexture.depth = 20;
                        }
                    }
                }
            }

            #endregion
        }

        /// <summary> CHILD State</summary>
        private class InitState : BaseState
        {
            #region Public Methods

            protected override void EnterState()
            {
                base.EnterState();

                parentFsm._ScrollView = AssetManager.FindGameObjectByUID( 1454957367);
                parentFsm._Scrollbar = parentFsm._ScrollView.GetComponent<UIScrollView>().verticalScrollBar;
                parentFsm._ScrollTemplate = AssetManager.FindGameObjectByUID( 1454957368);

                // Rows are taken from this pool built on the template; SetLeaderboard returns them
                // all before each refill.
                parentFsm._ScrollPool =
                    new LgGameObjectPool("_Pool",
                                         parentFsm._ScrollTemplate,
                                         false,
                                         10,
                                         100);

                parentFsm._ScrollSeperator = AssetManager.FindGameObjectByUID( 1454957369);
                parentFsm._ScrollSeperator.SetActive(false);

                parentFsm._Spinner = AssetManager.FindGameObjectByUID( 1454957370);

                // The number of top entries to request comes from the game tunables and defaults
                // to 10 when missing.
                parentFsm._TopEntriesMax = Bbh.GameTunables.TryGetValue<int>("Leaderboard_TopEntryMax", 10);
                parentFsm._RewardLabel = AssetManager.FindGameObjectByUID( 1454957373).GetComponent<UILabel>();

                // The results id is read once here; every later SetLeaderboard requests the same
                // id.
                parentFsm._PreviousId = Bbh.CurrentPlayer.SafariProgress.SafariResultsId;
                // Starts the first fetch.
                parentFsm.SetLeaderboard();
            }

            #endregion
        }

        /// <summary> CHILD State</summary>
        private class GetLeaderboardState : BaseState
        {
            #region Private Variables

            /// <summary>
            /// Each flag is paired with a request id, so a result only counts when it matches the
            /// outstanding request of that kind.
            /// </summary>
            private bool bAskingForTop;
            private bool bAskingForRelative;
            private int currentAnimIndex;

            private float animDelay;

            private int _RequestId_Top;
            private int _RequestId_Relative;

            #endregion

            #region C_Tors

            public GetLeaderboardState()
            {
            }

            #endregion

            #region Public Methods

            protected override void EnterState()
            {
                // Handlers are registered before the first request goes out.
                AddMessageHandler<PlayfabLeaderboardResult>(GetLeaderBoardResult);
                AddMessageHandler<PlayfabLeaderboardImageResult>(ImagesLeaderBoardResult);
                // 1.    Ask for the top entries.
                Get_Top();
            }

            private void ImagesLeaderBoardResult(PlayfabLeaderboardImageResult obj)
            {
                if (obj.Success)
                {
                    ApplyImage(obj.UID, obj.Image);
                }
            }

            protected override void FrameUpdate()
            {
                AnimatingEntries();
            }

            /// <summary>
            /// Fades in one row each time more than 0.05 seconds have built up, so ten rows take at
            /// least about half a second. The index runs one past the last row, and the flag clears
            /// when it reaches the count. An empty list clears the flag on the first tick. Each
            /// SetLeaderboard creates a new state, so the index starts again at zero.
            /// </summary>
            private void AnimatingEntries()
            {
                if (parentFsm._bAnimatingEntries)
                {
                    animDelay += Time.deltaTime;

                    if (animDelay > 0.05f)
                    {
                        animDelay = 0;

                        if (currentAnimIndex < parentFsm._LeaderboardItemList.Count)
                        {
                            AnimationManager.PlayAnimation(parentFsm._LeaderboardItemList[currentAnimIndex].ItemGo,
                                BbhGuiAnimBank.Animations.Fade_In);
                        }
                        currentAnimIndex++;
                        if (currentAnimIndex >= parentFsm._LeaderboardItemList.Count )
                        {
                            parentFsm._bAnimatingEntries = false;
                        }                    
                    }
                }
            }

            /// <summary>
            /// Finds the clicked row by its object and opens the stats window with its UID, display
            /// name and picture. The picture may be null if no image has arrived.
            /// </summary>
            private void ClickedButton_Icon(GameObject go)
            {
                Bbh.SoundPlayer.ButtonClick();
                AnimationManager.PlayAnimation(go.GameObjectFindChild("Flash"), BbhGuiAnimBank.Animations.Fade_Out);

                for (int i = 0; i < parentFsm._LeaderboardItemList.Count; i++)
                {
                    if (parentFsm._LeaderboardItemList[i].ItemGo == go)
                    {
                        var Item = parentFsm._LeaderboardItemList[i];

                        if (Item.Info != null && !string.IsNullOrEmpty(Item.Info.UID))
                        {
                            BbhPlayerStatsWindowFsm.Create(Item.Info.UID, Item.DisplayName, Item.PlayerImage);
                        }

                        break;
                    }
                }
            }

            #endregion

            #region Private Methods

            /// <summary>
            /// Asks for entries starting at index 0, up to _TopEntriesMax of them.
            /// </summary>
            private void Get_Top()
            {
                bAskingForTop = true;
                _RequestId_Top =  Bbh.Server.PlayfabLeaderboardGetLeaderboard(parentFsm.InstanceId,
                    parentFsm._PreviousId, parentFsm._TopEntriesMax, 0);
            }

            private void Get_Relative()
            {
                bAskingForRelative = true;
                _RequestId_Relative = Bbh.Server.PlayfabLeaderboardGetRelativeLeaderboard(parentFsm.InstanceId, parentFsm._PreviousId, 3);
            }

            /// <summary>
            /// Failed results are ignored. The relative request is only sent once the top result is
            /// handled, so the order is always top, SetupBoard(true), relative, SetupBoard(false).
            /// </summary>
            private void GetLeaderBoardResult(PlayfabLeaderboardResult obj)
            {
                if (obj.Success)
                {
                    if (bAskingForTop && obj.RequestId == _RequestId_Top)
                    {
                        bAskingForTop = false;
                        parentFsm._Leaderboard_Top = obj.Leaderboard;

                        SetupBoard(true);

                        // 2.    Ask for Relative 
                        Get_Relative();
                    }
                    else if (bAskingForRelative && obj.RequestId == _RequestId_Relative)
                    {
                        // Marks the board as populated for IsLeaderboardPopulated.
                        parentFsm._bGotLeaderboard = true;
                        bAskingForRelative = false;
                        parentFsm._Leaderboard_Relative = obj.Leaderboard;

                        SetupBoard(false);

                        for (int i = 0; i < parentFsm._LeaderboardItemList.Count; i++)
                        {
                            // Click handlers are attached after both passes, so appended relative
                            // rows get them too.
                            SetClickHandler(parentFsm._LeaderboardItemList[i].ItemGo, ClickedButton_Icon);
                        }
                        // Uses the rank SetupBoard found. If the player was never placed,
                        // _PlayerRank keeps whatever value it last held.
                        parentFsm._RewardLabel.text = Bbh.CurrentPlayer.SafariProgress.TrophyRewardByRank(parentFsm._PlayerRank).NumberToStringWithCommas();
                    }
                }
            }

            #endregion
        }

        #endregion

        #region Private Variables

        private BbhSafariResultsFsm _ControllingFsm;

        private bool _bGotLeaderboard;
        private bool _bUpdateBoard;
        private bool _bAnimatingEntries;

        private GameObject _ScrollSeperator;
        private GameObject _Spinner;
        private GameObject _ScrollTemplate;
        private GameObject _ScrollView;
        private LgGameObjectPool _ScrollPool;
        private UIProgressBar _Scrollbar;
        private int _TopEntriesMax;
        private string _PreviousId;
        private UILabel _RewardLabel;
        private int _PlayerRank;

        /// <summary>
        /// The rows currently shown, in display order. They are shared by all states and rebuilt on
        /// each SetLeaderboard.
        /// </summary>
        private readonly List<LeaderboardItem> _LeaderboardItemList = new List<LeaderboardItem>();

        private LgJsonArray<PlayfabLeaderboardEntry> _Leaderboard_Top;
        private LgJsonArray<PlayfabLeaderboardEntry> _Leaderboard_Relative;

        #endregion

        #region C_Tors

        public SafariResultsHelperFsm(BbhSafariResultsFsm controllingFsm)
        {
            _ControllingFsm = controllingFsm;

            SwapState(new InitState());
        }

        #endregion

        #region Public Methods

        public bool IsLeaderboardPopulated()
        {
            return _bGotLeaderboard;
        }

        /// <summary>
        /// The reward for the one-based rank stored during SetupBoard.
        /// </summary>
        public int GetPlayerReward()
        {
            return Bbh.CurrentPlayer.SafariProgress.TrophyRewardByRank(_PlayerRank);
        }

        /// <summary>
        /// Resets the view and fetches again. Pending image requests are cancelled, the fade-in
        /// stops, and each row is hidden with alpha 0 and returned to the pool. Cached entries are
        /// cleared, and after a 0.02 second delay a fresh GetLeaderboardState is entered. The null
        /// checks cover the first call from InitState, which comes before the spinner is found, and
        /// calls made before InitState has run.
        /// </summary>
        public void SetLeaderboard()
        {
            _bUpdateBoard = true;

            if (_Spinner != null)
            {
                _Spinner.SetActive(true);
            }

            Bbh.Server.PlayfabLeaderboardKillCurrentImageRequests();

            _bAnimatingEntries = false;
            for (int i = 0; i < _LeaderboardItemList.Count; i++)
            {
                var item = _LeaderboardItemList[i].ItemGo;
                if (item.GetComponent<Animation>() != null)
                {
                    item.GetComponent<Animation>().Stop();
                }
                _LeaderboardItemList[i].ItemGo.GetComponent<AnimatedAlpha>().alpha = 0;
                _LeaderboardItemList[i].ItemGo.SetActive(false);
            }
            _LeaderboardItemList.Clear();
            if ( _ScrollPool != null)
            {
                _ScrollPool.ReturnAll();
            }

            if (_ScrollSeperator != null)
            {
                _ScrollSeperator.SetActive(false);
            }

            if (_Leaderboard_Top != null)
            {
                _Leaderboard_Top.Clear();
            }
            if (_Leaderboard_Relative != null)
            {
                _Leaderboard_Relative.Clear();
            }

            SwapState(new DelaySwapState(new GetLeaderboardState(), 0.02f));
        }

        /// <summary>
        /// For the player's rows that carry an icon id, shows the player's current icon using the
        /// same hide-others-then-show-match steps as SetScrollItem. The entry's stored IconId is
        /// left unchanged.
        /// </summary>
        public void UpdatePlayerIcon()
        {
            for (int i = 0; i < _LeaderboardItemList.Count; i++)
            {
                var item = _LeaderboardItemList[i];
                if (item.Info.UID == ILgPlayfabManager.PlayfabManager.PlayfabId && !string.IsNullOrEmpty(item.Info.IconId))
                {                    
                    var iconInfo = IconData.GetIconById(Bbh.CurrentPlayer.CurrentIconId);
                    if (iconInfo != null)
                    {
                        var iconList = item.ItemGo.GameObjectFindChild("IconDeco");

                        for (int j = 0; j < iconList.transform.childCount; j++)
                        {
                            if (iconList.transform.GetChild(j).gameObject.name != iconInfo.ImageName)
                            {
                                iconList.transform.GetChild(j).gameObject.SetActive(false);
                            }
                        }

                        var Icon = iconList.GameObjectFindChild(iconInfo.ImageName);
                        if (Icon != null)
                        {
                            Icon.SetActive(true);
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Destroys the pool, clears the cached entries and rows, and cancels any outstanding image
        /// requests.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            if (_ScrollPool != null)
            {
                _ScrollPool.Destroy();
            }

            if (_Leaderboard_Top != null)
            {
                _Leaderboard_Top.Clear();
            }
            if (_Leaderboard_Relative != null)
            {
                _Leaderboard_Relative.Clear();
            }
            
            _LeaderboardItemList.Clear();

            Bbh.Server.PlayfabLeaderboardKillCurrentImageRequests();
        }
    }
}
