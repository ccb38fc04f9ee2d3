/*
 * Runs a friend-picker screen that either invites friends or, when created with bInviteFriend
 * false, asks friends for tickets. Create keeps a single instance in Bbh.CustomInviteFsm. The
 * states run InitState, AnimatingInState and IdleState, then AskForTicketState or
 * InviteFriendsState on confirm or straight to AnimatingOutState on close, which fades out and
 * calls Destroy. InitState wires the prefab's widgets into fields by UID. IdleState builds the
 * FriendItem list on its first frame, polls the search text to filter it, refreshes pictures and
 * tracks selection. On confirm it copies the chosen ids into _SelectedFriends, which the send
 * states read.
 */
namespace BbhGame
{
    using System.Linq;
    using System.Collections.Generic;
    using UnityEngine;
    using BelviMex;
    using BelviMex.CoreClasses;



    public class BbhCustomInviteFsm : LgFsm
    {
        #region VARIABES

  
        private GameObject _MainPrefab;
        private GameObject _MainRoot;

        private GameObject _CloseButton;

        private GameObject _InviteButton;
        private UILabel _TitleLabel;
        private UILabel _InviteButtonLabel;

        private GameObject _SearchInput;
        private UILabel _SearchInputLabel;
        private UIInput searchInput;

        private GameObject _SelectAllButton;

        private UILabel _ScrollLabel;
        private GameObject _Scrollview;
        private GameObject _Scrollbar;
        private GameObject _ScrollTemplate;
        private LgGameObjectPool _ScrollPool;

        private bool _bForceInvite = false;
        /// <summary>
        /// True in ticket mode. It picks the title and button text, the friend sources in
        /// FetchFriends, the picture source and which send state follows Invite.
        /// </summary>
        private bool _bAskingForTicket = false;

        // Highlighter Variables
        private List<FriendItem> _MasterFriendItemList = new List<FriendItem>();
        /// <summary>
        /// Filled only when Invite is pressed and read by AskForTicketState and InviteFriendsState.
        /// It holds item Ids, which are invitable tokens or game-friend FBIds depending on where
        /// the row came from.
        /// </summary>
        private LgJsonArray<string> _SelectedFriends = LgJsonNode.Create<LgJsonArray<string>>(LgJsonNode.Permissions.ReadOnly);
        /// <summary>
        /// Used on mobile only: FrameUpdate copies the UIInput value here and SetFilteriOS polls
        /// it.
        /// </summary>
        private string _searchString = string.Empty;
        #endregion
        #region Constructor / Create

        private BbhCustomInviteFsm(bool bInviteFriend, bool bForceToInvite)
        {
            _bAskingForTicket = !bInviteFriend;
            _bForceInvite = bForceToInvite;
            SwapState(new InitState());
        }

        /// <summary>
        /// Returns the stored instance when one exists, so the arguments have no effect on later
        /// calls until Destroy clears the slot.
        /// </summary>
        public static BbhCustomInviteFsm Create(bool bInviteFriend = true, bool bForceToInvite = false)
        {
            if (Bbh.CustomInviteFsm == null)
            {
                Bbh.CustomInviteFsm = new BbhCustomInviteFsm(bInviteFriend, bForceToInvite);
            }

            return Bbh.CustomInviteFsm;
        }

        #endregion

        #region Destroy
        public override void Destroy()
        {
            base.Destroy();

            //destroy assets
            UnityEngine.Object.Destroy(_MainPrefab);
            AssetManager.NotifyAssetsDeleted();

            Bbh.CustomInviteFsm = null;

            // The pool is created in InitState, so it may not exist yet when Destroy runs.
            if (this._ScrollPool != null)
            {
                this._ScrollPool.Destroy();
            }
            
            BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(GetDefaultName<BbhCustomInviteFsm>(), false));
        }
        #endregion




        /// <summary>
        /// One row in the picker. Id is the value that gets sent. bSelected starts true; each later
        /// change to it also shows or hides CheckMarkGo.
        /// </summary>
        private class FriendItem
        {
            public string Id;
            public string PictureId;
            public string Name;
            public UnityEngine.GameObject ScrollGo;
            public UnityEngine.GameObject TextureGo;
            public UILabel NameLabel;
            public UnityEngine.GameObject CheckMarkGo;
            public UnityEngine.GameObject AskedFriendGo;
            public bool bSelected = true;
        }





        #region State Classes


        private class BaseState : LgNguiFsmState<BbhCustomInviteFsm>
        {
            public BaseState() { }
        }






        private class InitState : BaseState
        {
            public InitState() { }
            /// <summary>
            /// Instantiates the CustomInvite prefab under the UI root with a reset local transform,
            /// then looks up each widget by UID. _MainPrefab also comes from that lookup, and
            /// Destroy removes it.
            /// </summary>
            protected override void EnterState()
            {
                base.EnterState();

                UnityEngine.Object prefabObj = AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "CustomInvite", typeof(GameObject));

                GameObject go = AssetManager.InstantiatePrefab(prefabObj);

                go.transform.parent = BbhMainFsm._UiScreenRoot.transform;
                go.transform.localPosition = Vector3.zero;
                go.transform.localRotation = Quaternion.identity;
                go.transform.localScale = Vector3.one;

                parentFsm._MainPrefab = AssetManager.FindGameObjectByUID(1435593122);
                parentFsm._MainRoot = AssetManager.FindGameObjectByUID(1435593123);
                // The screen starts fully transparent, so nothing shows until AnimatingInState
                // fades it in.
                parentFsm._MainRoot.GetComponent<AnimatedAlpha>().alpha = 0f;

                parentFsm._TitleLabel = AssetManager.FindGameObjectByUID(1435593124).GetComponent<UILabel>();

                parentFsm._CloseButton = AssetManager.FindGameObjectByUID(1435593125);
                parentFsm._CloseButton.SetActive(true);
                
                parentFsm._InviteButton = AssetManager.FindGameObjectByUID(1435593126);
                // Hidden until the list is built; after that, IdleState shows it each frame only
                // while something is selected.
                parentFsm._InviteButton.SetActive(false);
                parentFsm._InviteButtonLabel = LgBaseClass.GameObjectFindChild(parentFsm._InviteButton, "Label").GetComponent<UILabel>();
                
                //Search
                parentFsm._SearchInput = AssetManager.FindGameObjectByUID(1435593130);
                parentFsm.searchInput = parentFsm._SearchInput.GetComponent<UIInput>();
                parentFsm._SearchInputLabel = LgBaseClass.GameObjectFindChild(parentFsm._SearchInput, "Label").GetComponent<UILabel>();

                // On desktop the UIInput is removed and the label's children are hidden. Typing
                // then goes through BbhInputBlockerFsm, which opens when the field is clicked, and
                // SetFilter polls its text.
                if (!LgBaseClass.IsMobile())
                {
                    parentFsm.searchInput.enabled = false;
                    UnityEngine.Object.DestroyImmediate(parentFsm.searchInput);

                    for (int i = 0; i < parentFsm._SearchInputLabel.transform.childCount; i ++)
                        parentFsm._SearchInputLabel.transform.GetChild(i).gameObject.SetActive(false);
                }
                    

                parentFsm._SearchInputLabel.supportEncoding = true;
                
                parentFsm._SelectAllButton = AssetManager.FindGameObjectByUID(1435593131);

                
                //Scroll Setup
                parentFsm._ScrollLabel = AssetManager.FindGameObjectByUID(1435600738).GetComponent<UILabel>();
                // Shown while the list is still empty. FetchFriends clears it, and
                // SetFilterResults replaces it when nothing matches.
                parentFsm._ScrollLabel.text = "Populating friends...";
                parentFsm._Scrollview = AssetManager.FindGameObjectByUID(1435593127);
                parentFsm._Scrollbar = AssetManager.FindGameObjectByUID(1435593129);
                parentFsm._ScrollTemplate = AssetManager.FindGameObjectByUID(1435593128); 
                // Rows are taken from this pool of copies of _ScrollTemplate; Destroy releases the
                // pool.
                parentFsm._ScrollPool = new LgGameObjectPool("ScrollPool", parentFsm._ScrollTemplate, false, 10, 100);
                

                if (parentFsm._bAskingForTicket)
                {
                    parentFsm._TitleLabel.text = "ASK FOR TICKETS!";
                    parentFsm._InviteButtonLabel.text = "ASK";
                }
                else
                {
                    parentFsm._TitleLabel.text = "INVITE YOUR FRIENDS!";
                    parentFsm._InviteButtonLabel.text = "INVITE";
                }

                SwapState(new AnimatingInState());
            }
        }




        private class AnimatingInState : BaseState
        {
            public AnimatingInState() { }
            protected override void EnterState()
            {
                // The fade is started and Idle is entered at once, so the list is built while the
                // screen fades in.
                AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Fade_In);
                SwapState(new IdleState());
            }
        }



        private class IdleState : BaseState
        {

            #region VARIABLES

            private bool bFriendsIsSetup = false;
            private string currentFilterText = string.Empty;
            private string inputText = string.Empty;
            /// <summary>
            /// EnterState replaces this with the lowered placeholder text of the search label. A
            /// filter equal to it counts as no filter.
            /// </summary>
            private string inputTextDefault = "Search Friend";

            private GameObject _SelectAllCheckMark;

            /// <summary>
            /// Shared by SetFilter and SetFilteriOS, so the search text is polled only after more
            /// than 0.1 seconds of frame time have passed.
            /// </summary>
            private float filterDelay = 0f;
            
            /// <summary>
            /// Decides each frame whether the Invite button is shown, and ClickedButton_Invite does
            /// nothing while it is false.
            /// </summary>
            private bool bSomethingSelected = false;

            /// <summary>
            /// Starts at 1, so the first picture pass runs in the same frame the list is built
            /// rather than a second later.
            /// </summary>
            private float _FriendImageCheckDelay = 1f;

            /// <summary>
            /// At most this many rows are active at once. SetFilterResults and ResetInputLabel show
            /// the first eligible items in list order and hide the rest.
            /// </summary>
            private int maxDisplay = 20;

            #endregion

            #region Functions
            public IdleState() { }

            protected override void EnterState()
            {
                inputTextDefault = parentFsm._SearchInputLabel.text.ToLower();
                _SelectAllCheckMark = LgBaseClass.GameObjectFindChild(parentFsm._SelectAllButton, "SelectAllCheck");

                SetClickHandler(parentFsm._SelectAllButton, ClickedButton_SelectAll);
                SetClickHandler(parentFsm._InviteButton, ClickedButton_Invite);
                SetClickHandler(parentFsm._CloseButton, ClickedButton_Close);

                
                
                // Only desktop gets a click handler on the search field; on mobile the UIInput
                // stays and FrameUpdate reads it directly.
                if(!LgBaseClass.IsMobile())
                {
                    SetClickHandler(parentFsm._SearchInput, ClickedButton_SearchInput);
                }

            }

            private void ClickedButton_SearchInput(GameObject go)
            {
                parentFsm._SearchInputLabel.supportEncoding = true;
                // The label is reset to the lowered placeholder text before the input blocker is
                // opened to edit it.
                parentFsm._SearchInputLabel.text = inputTextDefault;

                BbhInputBlockerFsm.Create(InputFieldType.Name, parentFsm._SearchInputLabel);
            }

            private void ClickedButton_Close(GameObject go)
            {
                // Closing sends nothing and goes straight to the fade-out.
                SwapState(new AnimatingOutState());
            }

            private void ClickedButton_Invite(GameObject go)
            {
                if (bSomethingSelected)
                {
                    Bbh.SoundPlayer.ButtonClick();
                    // The button is hidden so it cannot be pressed again while the send state
                    // runs.
                    go.SetActive(false);

                    FriendItem item = null;

                    parentFsm._SelectedFriends.Clear();
                    for (int k = 0; k < parentFsm._MasterFriendItemList.Count; k++)
                    {
                        item = parentFsm._MasterFriendItemList[k];
                        // A row is sent only if it is visible, selected and not already asked, and
                        // the list stops growing at 50 ids. Asked rows have no click handler but
                        // can still be selected by Select All or a filter pass, so AskedFriendGo
                        // is checked here.
                        if (item.ScrollGo.activeSelf && item.bSelected && parentFsm._SelectedFriends.Count < 50 && !item.AskedFriendGo.activeSelf)
                        {
                            
                            parentFsm._SelectedFriends.Add(item.Id);
                        }
                    }

                   

                    if (parentFsm._bAskingForTicket)
                    {
                        SwapState(new AskForTicketState());
                    }
                    else
                    {
                        SwapState(new InviteFriendsState());
                    }
                }
            }

            /// <summary>
            /// Finds the clicked row by instance ID and flips its selection. If no row matches,
            /// newSelectedValue stays false and only the summary state below is recomputed.
            /// </summary>
            private void ClickedButton_FriendItem(GameObject go)
            {
                FriendItem item = null;
                bool newSelectedValue = false;

                for (int i = 0; i < parentFsm._MasterFriendItemList.Count; i++ )
                {
                    item = parentFsm._MasterFriendItemList[i];
                    if (go.GetInstanceID() == item.ScrollGo.GetInstanceID())
                    {
                        item.bSelected = !item.bSelected;
                        item.CheckMarkGo.SetActive(item.bSelected);
                        newSelectedValue = item.bSelected;
                        break;
                    }
                }

                // Selecting a row only adds to the selection, so Select All is checked only when
                // no visible row is left unselected. Deselecting always unchecks Select All, and a
                // scan decides whether any visible row is still selected.
                if (newSelectedValue == true)
                {
                    bSomethingSelected = true;
                    bool allColored = true;
                    for (int k = 0; k < parentFsm._MasterFriendItemList.Count; k++)
                    {
                        item = parentFsm._MasterFriendItemList[k];
                        if (item.ScrollGo.activeSelf && !item.bSelected)
                        {
                            allColored = false;
                            break;
                        }
                    }

                    _SelectAllCheckMark.SetActive(allColored);
                }
                else
                {
                    bSomethingSelected = false;
                    for (int k = 0; k < parentFsm._MasterFriendItemList.Count; k++)
                    {
                        item = parentFsm._MasterFriendItemList[k];
                        if (item.ScrollGo.activeSelf && item.bSelected)
                        {
                            bSomethingSelected = true;
                            break;
                        }
                    }

                    _SelectAllCheckMark.SetActive(false);
                }
            }

            private void ClickedButton_SelectAll(GameObject go)
            {
                // Toggles Select All and applies the new value to every item, hidden ones
                // included; ClickedButton_Invite skips hidden rows anyway.
                _SelectAllCheckMark.SetActive(!_SelectAllCheckMark.activeSelf);
                bSomethingSelected = _SelectAllCheckMark.activeSelf;

                for (int i = 0; i < parentFsm._MasterFriendItemList.Count; i++ )
                {
                    parentFsm._MasterFriendItemList[i].bSelected = _SelectAllCheckMark.activeSelf;
                    parentFsm._MasterFriendItemList[i].CheckMarkGo.SetActive(_SelectAllCheckMark.activeSelf);
                }
            }

            /// <summary>
            /// On the first frame the filter runs before FetchFriends, so it sees an empty list;
            /// FetchFriends then builds and filters it. The Invite button is set last, from the
            /// selection state the earlier steps produced.
            /// </summary>
            protected override void FrameUpdate()
            {
                // On mobile the typed value is copied into the label and into _searchString. The
                // mobile filter polls _searchString, so on mobile this copy must run before
                // SetFilteriOS.
                if (LgBaseClass.IsMobile () && parentFsm._searchString != parentFsm.searchInput.value )
                {
                    parentFsm._SearchInputLabel.text = parentFsm.searchInput.value;
                    parentFsm._searchString = parentFsm.searchInput.value;
                }

                if (LgBaseClass.IsMobile())
                {
                    SetFilteriOS();
                }
                else
                {
                    SetFilter();
                }

                FetchFriends();


                FriendImageCheck();

                parentFsm._InviteButton.SetActive(bSomethingSelected);
            }




            
#region Friend Setup

            private void FetchFriends()
            {
                // The flag is set first, so the body runs only once per IdleState.
                if (!bFriendsIsSetup)
                {
                    bFriendsIsSetup = true;
                    List<string> ids;
                    bool bTryToAddMoreFriends = true;
                    bool bUseTodayFriend = false;
                    
                    bool bDidCreateSomeFriends = false;

                    // Ticket mode always lists game friends and adds invitables only when the
                    // SafariTicketRequest_UseInvitableFriends tunable is true. Invite mode lists
                    // only invitables.
                    if (parentFsm._bAskingForTicket)
                    {
                        bUseTodayFriend = true;
                        bTryToAddMoreFriends = Bbh.GameTunables.AsJson.GetValue<bool>("SafariTicketRequest_UseInvitableFriends");
                        bDidCreateSomeFriends = true;
                    }

                    //using invitable friends
                    if (bTryToAddMoreFriends)
                    {
                        LgJsonArray<LgFacebookManager.LgFacebookManagerMessages.InviteFriendNode> friends = Bbh.FriendFsm.GetCachedInvitables();

                        if (friends != null && friends.Count > 0 )
                        {
                            LgJsonArray<string> friendsForImageDownload = LgJsonNode.Create<LgJsonArray<string>>(LgJsonNode.Permissions.ReadOnly);
                            
                            for (int i = 0; i < friends.Count; i ++)
                            {
                                LgFacebookManager.LgFacebookManagerMessages.InviteFriendNode friend = friends[i];
                                
                                // Entries without a token or name are skipped. The token becomes
                                // the item's Id, and the picture ids of all kept entries are
                                // requested together in one call after the loop.
                                if (!string.IsNullOrEmpty(friend.Token) && !string.IsNullOrEmpty(friend.Name))
                                {
                                    CreateFriend(friend.Token, friend.PictureId, friend.Name);
                                    friendsForImageDownload.Add(friend.PictureId);

                                }
                            }
                            
                            LgFacebookManager.ILgFacebookManager.FacebookManager.InvitableFriendsImageRequest(parentFsm.InstanceId, friendsForImageDownload);
                        }
                        
                        if (friends != null && friends.Count == 0)
                        {
                            bDidCreateSomeFriends = true;
                        }
                    }
                    if (bUseTodayFriend)
                    {
                        // Game friends are added in sorted order, skipping the player and any
                        // entry with an empty FBId or name. Nothing here removes a person who was
                        // already added from the invitables.
                        ids = Bbh.FriendFsm.GetSortedFriendIds();
                        for (int i = 0; i < ids.Count; i++)
                        {
                            string id = ids[i];
                            BbhFriendsFsm.BbhFriend bahFriend = Bbh.FriendFsm.GetFriend(id);
                            if(bahFriend != null)
                            {
                                //cant add ourselves
                                if(bahFriend.FBId != LgFacebookManager.ILgFacebookManager.FacebookManager.Me.Id && !string.IsNullOrEmpty(bahFriend.FBId) && !string.IsNullOrEmpty(bahFriend.DisplayName))
                                {
                                    CreateFriend(bahFriend.FBId, bahFriend.PicId, bahFriend.DisplayName);
                                }
                            }
                        }
                    }

                    // New rows start hidden; this call shows and selects the first ones that match
                    // the current filter.
                    SetFilterResults();

                    parentFsm._Scrollview.GetComponent<UIGrid>().Reposition();
                    parentFsm._Scrollview.GetComponent<UIScrollView>().ResetPosition();
                    parentFsm._Scrollview.GetComponent<UIScrollView>().UpdateScrollbars(true);


                    // FrameUpdate overwrites this in the same frame from bSomethingSelected.
                    parentFsm._InviteButton.SetActive(true);
                    parentFsm._ScrollLabel.text = string.Empty;
                }

            }

            /// <summary>
            /// Takes a pooled row, sets its name and finds its child widgets by name. The row is
            /// appended to the master list and left inactive, so a filter pass must follow to show
            /// it.
            /// </summary>
            private void CreateFriend(string fbId, string picId, string name)
            {
                FriendItem high = new FriendItem();
                high.Id = fbId;
                high.PictureId = picId;
                high.Name = name;
                high.ScrollGo = parentFsm._ScrollPool.UseElement();
                high.TextureGo = LgBaseClass.GameObjectFindChild(high.ScrollGo, "Texture");
                high.NameLabel = LgBaseClass.GameObjectFindChild(high.ScrollGo, "NameLabel").GetComponent<UILabel>();
                high.NameLabel.text = name;

                high.CheckMarkGo = LgBaseClass.GameObjectFindChild(high.ScrollGo, "CheckMark");
                high.AskedFriendGo = LgBaseClass.GameObjectFindChild(high.ScrollGo, "AskedStuff");
                GameObject CheckBoxBackground = LgBaseClass.GameObjectFindChild(high.ScrollGo, "CheckBox");


                
                // The tunable defaults to true. When it is set and SafariProgress says this id
                // cannot be asked, the row shows the asked marker, hides its check box and gets no
                // click handler. This applies in both modes.
                bool bPreventFromChoosing = Bbh.GameTunables.TryGetValue<bool>("Safari_AskFriendOnlyOnce", true);
                bool bIsReadOnly = false;
                bool clickHandler = true;
                


                if (bPreventFromChoosing && !Bbh.CurrentPlayer.SafariProgress.CanAskThisFriend(fbId))
                {
                    bIsReadOnly = true;
                    clickHandler = false;
                }

                high.AskedFriendGo.SetActive(bIsReadOnly);
                CheckBoxBackground.SetActive(!bIsReadOnly);

                parentFsm._MasterFriendItemList.Add(high);

                // The row is named with a three-digit running count; for example, the seventh row
                // created for name X becomes X_007.
                high.ScrollGo.name = name + "_" + parentFsm._MasterFriendItemList.Count.ToString("000");

                if (clickHandler)
                {
                    SetClickHandler(high.ScrollGo, ClickedButton_FriendItem);
                }

                high.ScrollGo.SetActive(false);
            }


            /// <summary>
            /// Once the list exists, every pass after more than a second sets each row's texture
            /// from the invitables picture cache by PictureId. In ticket mode it is replaced by the
            /// game friend's Icon when GetFriend finds the Id. Every row is reassigned on each
            /// pass, so pictures that arrive later show up within about a second.
            /// </summary>
            private void FriendImageCheck()
            {
                if (bFriendsIsSetup)
                {
                    _FriendImageCheckDelay += Time.deltaTime;
                    if (_FriendImageCheckDelay > 1f)
                    {
                        _FriendImageCheckDelay = 0f;
                        for (int i = 0; i < parentFsm._MasterFriendItemList.Count; i++)
                        {
                            FriendItem item = parentFsm._MasterFriendItemList[i];
                            UITexture texture = item.TextureGo.GetComponent<UITexture>();
                            if (texture != null)
                            {
                                texture.gameObject.SetActive(true);
                                texture.mainTexture = LgFacebookManager.ILgFacebookManager.FacebookManager.InvitableFriendsCachedTexture(item.PictureId);

                                if (parentFsm._bAskingForTicket)
                                {
                                    BbhFriendsFsm.BbhFriend friend = Bbh.FriendFsm.GetFriend(item.Id);
                                    if (friend != null)
                                    {
                                        texture.mainTexture = friend.Icon;
                                    }
                                }
                            }
                        }

                    }
                }
            }

#endregion
            /// <summary>
            /// Every 0.1 seconds, compares _searchString with the last applied filter. An empty or
            /// placeholder value restores the full list, and anything else filters it.
            /// </summary>
            private void SetFilteriOS()
            {
                filterDelay += Time.deltaTime;
                if (filterDelay > 0.1f)
                {
                    filterDelay = 0f;
                    
                    // for iOS fixed search bar
                    if (currentFilterText != parentFsm._searchString)
                    {
                        currentFilterText = parentFsm._searchString;
                        
                        if (currentFilterText == string.Empty || currentFilterText == inputTextDefault)
                        {
                            ResetInputLabel();
                        }
                        else
                        {
                            SetFilterResults();
                        }

                    }
                }
            }

            private void SetFilter()
            {
                // Do not like using text for comparison, but it's the only way to tell if the field has changed
                // there are no event handlers for input controls
                // so we poll the field
                // but we should not poll it too often
                filterDelay += Time.deltaTime;
                if (filterDelay > 0.1f)
                {
                    filterDelay = 0f;
                    
                    if (Bbh.InputBlockerFsm != null)
                    {
                        if (currentFilterText != Bbh.InputBlockerFsm.GetEnteredText())
                        {
                            currentFilterText = Bbh.InputBlockerFsm.GetEnteredText();
                            
                            if (currentFilterText == string.Empty || currentFilterText == inputTextDefault)
                            {
                                ResetInputLabel();
                            }
                            else
                            {
                                SetFilterResults();
                            }
                        }
                    }
                    else
                    {
                        // With no input blocker open, a filter left equal to the placeholder is
                        // cleared back to the full list.
                        if (currentFilterText == inputTextDefault)
                        {
                            ResetInputLabel();
                        }
                    }
                }
            }

            /// <summary>
            /// Matches on a substring of Name and shows the first maxDisplay matches in list order.
            /// Each shown row is selected and each hidden one deselected, so earlier manual choices
            /// are overwritten. For example, filter "an" with 25 matching names shows the first 20
            /// and hides the other 5 along with the non-matches.
            /// </summary>
            private void SetFilterResults()
            {
                FriendItem high = null;
                bool bResults = false;
                int displayCount = 0;
                for (int i = 0; i < parentFsm._MasterFriendItemList.Count; i++)
                {
                    high = parentFsm._MasterFriendItemList[i];

                    bool bShowFrient = false;
                    if (string.IsNullOrEmpty(currentFilterText) || currentFilterText == inputTextDefault)
                    {
                        bShowFrient = true;
                    }

                    bool nameMatches = false;
                    if (!bShowFrient)
                    {
                        // Both the name and the filter text are lowered, so the match ignores
                        // case.
                        if (high.Name.ToLower().Contains(currentFilterText.ToLower()))
                        {
                            nameMatches = true;
                        }
                    }

                    
                    if (displayCount < maxDisplay && (nameMatches || bShowFrient))
                    {
                        displayCount ++;
                        high.ScrollGo.SetActive(true);
                        high.CheckMarkGo.SetActive(true);
                        high.bSelected = true;
                        bResults = true;
                    }
                    else
                    {
                        high.ScrollGo.SetActive(false);
                        high.CheckMarkGo.SetActive(false);
                        high.bSelected = false;
                    }
                }

                // Select All and bSomethingSelected follow whether any row is shown.
                if (bResults)
                {
                    parentFsm._ScrollLabel.text = string.Empty;
                    _SelectAllCheckMark.SetActive(true);
                    bSomethingSelected = true;
                }
                else
                {
                    parentFsm._ScrollLabel.text = "[i]No matches found.";
                    _SelectAllCheckMark.SetActive(false);
                    bSomethingSelected = false;
                }

                parentFsm._Scrollview.GetComponent<UIGrid>().Reposition();
                parentFsm._Scrollview.GetComponent<UIScrollView>().ResetPosition();
                parentFsm._Scrollview.GetComponent<UIScrollView>().UpdateScrollbars(true);
            }

            /// <summary>
            /// Clears the filter and shows the first maxDisplay items. Unlike SetFilterResults, it
            /// selects every item, hidden ones too, so bSomethingSelected is true afterwards even
            /// when the list is empty.
            /// </summary>
            private void ResetInputLabel()
            {
                currentFilterText = string.Empty;
                
                FriendItem high = null;
                int displayCount = 0;
                for (int i = 0; i < parentFsm._MasterFriendItemList.Count; i++)
                {
                    high = parentFsm._MasterFriendItemList[i];
                    
                    if (displayCount < maxDisplay)
                    {
                        displayCount ++;
                        high.ScrollGo.SetActive(true);
                    }
                    else
                    {
                        high.ScrollGo.SetActive(false);
                    }

                    high.CheckMarkGo.SetActive(true);
                    high.bSelected = true;
                }

                parentFsm._ScrollLabel.text = string.Empty;
                _SelectAllCheckMark.SetActive(true);
                bSomethingSelected = true;
                parentFsm._Scrollview.GetComponent<UIGrid>().Reposition();
                parentFsm._Scrollview.GetComponent<UIScrollView>().ResetPosition();
                parentFsm._Scrollview.GetComponent<UIScrollView>().UpdateScrollbars(true);
            }
#endregion
        }

        private class AskForTicketState : BaseState
        {
            public AskForTicketState() { }
            protected override void EnterState()
            {
                // The payload carries the sender id, a request flag and today's safari leaderboard
                // id, and it is serialized into the send. The reply arrives as a RequestSent
                // message handled below.
                string Message = "Send me a safari ticket please.";
                string Title = "Big Buck Hunter";

                BbhSafariProgressFsm.SafariTicketRequest request = LgJsonNode.Create<BbhSafariProgressFsm.SafariTicketRequest>(LgJsonNode.Permissions.ReadOnly);
                request.SenderFbId = LgFacebookManager.ILgFacebookManager.FacebookManager.Me.Id;
                request.IsRequest = true;
                request.SafariId = Bbh.LeaderboardId_TodaysSafariEvent;

                LgFacebookManager.ILgFacebookManager.FacebookManager.RequestsSend(parentFsm.InstanceId, parentFsm._SelectedFriends, Message, Title, request.Serialize());
                AddMessageHandler<LgFacebookManager.LgFacebookManagerMessages.RequestSent>(RequestHandler);
            }

            private void RequestHandler(LgFacebookManager.LgFacebookManagerMessages.RequestSent m)
            {
                // A null or cancelled reply saves nothing. Otherwise each recipient is saved as
                // asked, the count goes to metrics and player stats, and the game is saved. Every
                // path then ends in AnimatingOutState.
                if (m != null)
                {
                    
                    
                    if (m.Cancelled)
                    {
                        LgBaseClass.LogError(("Cancelled Sending Request"));
                    }
                    else
                    {
                        // The count comes from the recipients listed in the reply, not from
                        // _SelectedFriends.
                        int sendCount = m.Recipients.Count;
                        LgBaseClass.LogError(sendCount + " requests sent!");
                        for (int i = 0; i < m.Recipients.Count; i++)
                        {
                            string recipient = m.Recipients[i];
                            Bbh.CurrentPlayer.SafariProgress.SaveAskedFriend(recipient);
                        }
                        //save for metric
                        
                        Bbh.Metrics.AddProperty("NumberFriendsAsked", sendCount);
                        Bbh.Metrics.TrackEvent("Safari_AskedFriends");
                        
                        Bbh.CurrentPlayer.Metrics.SafariTicketsRequested += sendCount;

                        Bbh.SafariProgressFsm.SetMeta_TicketsRequested(sendCount);
                        
                        Bbh.Server.SaveGame();
                    }
                    
                }

                SwapState(new AnimatingOutState());
            }
        }

        private class InviteFriendsState : BaseState
        {
            public InviteFriendsState() { }
            /// <summary>
            /// Sends without waiting for a reply, so the metric counts the selected ids rather than
            /// confirmed recipients, and the state then leaves at once.
            /// </summary>
            protected override void EnterState()
            {
                string Message = "Would you like to play Big Buck Hunter with me?";
                string Title = "Big Buck Hunter";
                
                LgFacebookManager.ILgFacebookManager.FacebookManager.SendMessageToFriends(parentFsm._SelectedFriends, Message, Title, null);
                
                
                
                int friendInvites = parentFsm._SelectedFriends.Count;
                Bbh.Metrics.AddProperty("NumberFriendsAdded", friendInvites);
                Bbh.Metrics.TrackEvent("FinishedInvitingFriends");

                SwapState(new AnimatingOutState());
            }
        }



        private class AnimatingOutState : BaseState
        {
            public AnimatingOutState() { }
            protected override void EnterState()
            {
                base.EnterState();

                // Starts the fade-out, then installs WaitOnAnimation as the per-frame handler
                // after a 0.01-second frame-update delay.
                AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Fade_Out, true);
                DelayFrameUpdate(0.01f);
                SetFrameUpdateHandler(WaitOnAnimation);

            }

            private void WaitOnAnimation()
            {

                // Destroy runs once the Animation on _MainRoot has stopped. The handler is removed
                // first so it does not run again.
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
