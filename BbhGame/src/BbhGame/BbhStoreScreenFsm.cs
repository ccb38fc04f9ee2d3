/*
 * Runs the in-game currency store as a state machine: one instance, kept in Bbh.StoreScreen, loads
 * the store prefab, fills a pooled scroll list with the items that suit the selected tab and the
 * player's purchase history, fades in, then waits for clicks. A row click leads to PurchaseState,
 * which asks for confirmation and then buys through the purchase service (or, in the editor,
 * grants the currency through the server) before going back to Idle or, after a first-ever
 * purchase, closing. The offers button leads through ShowOffersState and VerifyOfferRewardState,
 * which show an offerwall, sync currencies and credit any verified reward. The nested states share
 * the outer object's fields, above all _StoreDict, which links each visible row to its item, and
 * InitState must set the pool, item list and scroll view before SetTab runs. Closing fades out,
 * saves the game, destroys the prefab and pool, clears the singleton and broadcasts ScreenClosed.
 */
using System.Collections.Generic;
using BelviMex;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmHelperStates;
using static BelviMex.LgFsmMessages;
using static BelviMex.LgFsmMessages.ApplicationMessages;
using UnityEngine;
using LgFyber;
using BbhGame;
using LgPlayfab;
using static LgFyber.LgFyberManagerMessages;
using System;


namespace BbhGame
{
    /// <summary>
    /// Outer state machine that holds the screen's shared UI references and item data; every nested
    /// state reaches them through parentFsm.
    /// </summary>
    public class BbhStoreScreenFsm : LgFsm
    {
        /// <summary>
        /// Where the store was opened from; the value is only read back as the "CameFrom" metric
        /// property when a purchase succeeds. Members count up from None=0, which is what the
        /// trailing numbers record.
        /// </summary>
        public enum RefLocation
        {
            None=0,
            MenuHudButton,
            LodgeScreenButton,
            
            GunScreen_BuyGun,     // 3
            GunScreen_GunUpgrade, // 4
            GunScreen_BuySkin,    // 5
            HuntPreview_Powerups, // 6
            
            ItemOffer_Gun,      // 7
            ItemOffer_Skin,     // 8
            ItemOffer_Icon,     // 9
            ItemOffer_GunUpgrade,   //10
            
            MinigameMenu,       // 11
            IconStore,          // 12
            SafariEntrance,     // 13
            DiscountOfferPopup, // 14
            
        }

        /// <summary>
        /// Chooses which item types SetTab lists: None lists both soft and hard currency, the other
        /// two list only their own type.
        /// </summary>
        public enum StoreTab
        {
            None = 0,
            SoftCurrency,
            HardCurrency,
        }

        private RefLocation     _RefLocation;
        /// <summary>
        /// Set by CloseThisScreen and polled only by IdleState.FrameUpdate, so a close request made
        /// during a purchase or offer flow waits until the machine is back in Idle.
        /// </summary>
        private bool            bDoDestroyMe        = false;
        /// <summary>
        /// Passed as the cancelled flag of the ScreenClosed message that Destroy broadcasts.
        /// </summary>
        private bool            bCanceled           = false;
        private StoreTab        _SelectedTab;

        /// <summary>
        /// Root of the instantiated store prefab; Destroy removes it, taking the whole screen with
        /// it.
        /// </summary>
        private GameObject      _MainPrefab;
        private GameObject      _MainRoot;
        private GameObject      _Fade;
        /// <summary>
        /// Overlay faded in while PurchaseState is active and faded out in its ExitState.
        /// </summary>
        private GameObject      _PurchaseBlocker;
        private GameObject      _CloseButton;
        private GameObject      _Scrollview;
        private GameObject      _Template;
        private bool            _BonusItemIsActive;
        /// <summary>
        /// Pool of row objects cloned from _Template; SetTab returns every element before
        /// rebuilding, and Destroy tears the pool down.
        /// </summary>
        private LgGameObjectPool _Pool;
        /// <summary>
        /// Every valid store item, read once in InitState; CreateNewStoreObject takes an index into
        /// this list.
        /// </summary>
        private List<StoreData.StoreInfo> _InfoList;
        private GameObject      _OffersButton;
        /// <summary>
        /// Maps each row shown now to its item. SetTab clears and refills it, IdleState attaches a
        /// click handler to each key and looks up the clicked row here, and SetAllItemLabelsAsFree
        /// walks it.
        /// </summary>
        private Dictionary<GameObject, StoreData.StoreInfo> _StoreDict = new Dictionary<GameObject, StoreData.StoreInfo>();

        /// <summary>
        /// Private so instances come only through Create. Counts the opening in the player metrics,
        /// then starts the machine in InitState.
        /// </summary>
        private BbhStoreScreenFsm(RefLocation reLoc, StoreTab tab)
        {
            _RefLocation = reLoc;
            _SelectedTab = tab;

            Bbh.CurrentPlayer.Metrics.OpenedStoreCount++;
            
            SwapState(new InitState());
        }
        
        /// <summary>
        /// Keeps at most one store screen: if Bbh.StoreScreen is already set, that instance is
        /// returned and the new reLoc and tab are ignored.
        /// </summary>
        public static BbhStoreScreenFsm Create(RefLocation reLoc, StoreTab tab)
        {
            if (Bbh.StoreScreen == null)
                Bbh.StoreScreen = new BbhStoreScreenFsm(reLoc, tab);
                
            return Bbh.StoreScreen;
        }

        /// <summary>
        /// Only raises a flag; the fade-out and Destroy happen later, when IdleState.FrameUpdate
        /// sees it.
        /// </summary>
        public void CloseThisScreen()
        {
            bDoDestroyMe = true;
        }

        /// <summary>
        /// Tears down in order: base machine, prefab root, asset notification, singleton slot (so
        /// the next Create builds a fresh screen), pool, and finally the ScreenClosed broadcast so
        /// listeners learn of the close after cleanup.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            
            UnityEngine.Object.Destroy(_MainPrefab);
            AssetManager.NotifyAssetsDeleted();
            
            Bbh.StoreScreen = null;
            
            if (_Pool != null)
                _Pool.Destroy();
            
            this.BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(LgObject.GetDefaultName<BbhStoreScreenFsm>(), bCanceled));
        }

        
        //------------------------------------------------------------------------------------------------------------------------------
        // Base State
        //------------------------------------------------------------------------------------------------------------------------------
        private class BaseState : LgNguiFsmState<BbhStoreScreenFsm>
        {
            public BaseState()
            {
            }

            /// <summary>
            /// Rebuilds the list for _SelectedTab, so _Pool, _InfoList and _Scrollview must already
            /// be set. Before any real purchase only items with both DiscountEnabled and
            /// FirstPurchaseEnabled appear; afterwards only items with DiscountEnabled false
            /// appear. For example, a discounted item without FirstPurchaseEnabled is never listed
            /// in either case.
            /// </summary>
            protected void SetTab()
            {
                // Returning pooled rows before clearing the dictionary lets rows from an earlier
                // call be reused instead of piling up.
                parentFsm._Pool.ReturnAll();
                parentFsm._StoreDict.Clear();
                
                List<StoreItemType> typelist = new List<StoreItemType>();
                switch (parentFsm._SelectedTab)
                {
                    case StoreTab.None             : typelist.Add(StoreItemType.SoftCurrency); typelist.Add(StoreItemType.HardCurrency); break;
                    case StoreTab.SoftCurrency     : typelist.Add(StoreItemType.SoftCurrency); break;
                    case StoreTab.HardCurrency     : typelist.Add(StoreItemType.HardCurrency); break;
                    default: LgBaseClass.DebugAssert(false, "Add support for this type: " + parentFsm._SelectedTab); break;
                }
                
                for (int i=0; i<parentFsm._InfoList.Count; i++)
                {
                    StoreData.StoreInfo info = parentFsm._InfoList[i];
                    if (typelist.Contains(info.ItemType) == true)
                    {
                        if (PlayerAlreadyUsedRealCash() == false) {
                            if (info.DiscountEnabled == true && info.FirstPurchaseEnabled == true) {
                                CreateNewStoreObject(i);
                            }
                        }
                        else {
                            if (info.DiscountEnabled == false) {
                                CreateNewStoreObject(i);
                            }
                        }
                    }
                }
                // reset Scroll View if there's less than 4 items
                if (parentFsm._StoreDict.Count < 4)
                    parentFsm._Scrollview.GetComponent<UIScrollView>().contentPivot = UIWidget.Pivot.Center;
                else
                    parentFsm._Scrollview.GetComponent<UIScrollView>().contentPivot = UIWidget.Pivot.Left;
                // The grid must be laid out again after rows are added or returned, then the
                // scroll view is moved back to its start.
                parentFsm._Scrollview.GetComponent<UIGrid>().Reposition();
                parentFsm._Scrollview.GetComponent<UIScrollView>().ResetPosition();
            }
            
            /// <summary>
            /// Takes a pooled row, fills it from _InfoList[i] and registers it in _StoreDict.
            /// Pooled rows keep their earlier settings, which is why each label and sign is set
            /// both on and off explicitly below.
            /// </summary>
            private void CreateNewStoreObject(int i)
            {
                bool bIsOffering = false;
                StoreData.StoreInfo info = parentFsm._InfoList[i];
                
                GameObject go = parentFsm._Pool.UseElement();
                // The quantity is zero-padded to ten digits, so a quantity of 1500 gives the
                // suffix "_0000001500".
                go.name =  info.CurrencyName + "_" + info.Quantity.ToString("0000000000");
                
                GameObject bonusSign      = null;
                bool       shouldShowSign = false;
                // Only direct children of the row are searched for the bonus sign.
                foreach (Transform child in go.transform)
                {
                    if (child.name == "BonusSign")
                        bonusSign = child.gameObject;
                }
                
                int DiscountAmount  = 0;
                DiscountAmount = info.DiscountAmount;
                // The sign shows only for a nonzero DiscountAmount; 2500 would read "Get", the
                // number with commas, then "FREE!" on three lines. With 0 the sign is hidden,
                // which also clears one left visible by an earlier use of this row.
                if (bonusSign != null)
                {
                    if (DiscountAmount != 0)
                    {
                        shouldShowSign = true;
                        LgBaseClass.GameObjectFindChild(bonusSign, "InfoLabel").GetComponent<UILabel>().text = "Get\n" + LgString.NumberToStringWithCommas(DiscountAmount) + "\nFREE!";
                    }
                    bonusSign.SetActive(shouldShowSign);
                }
                
                LgBaseClass.GameObjectFindChild(go, "TitleLabel").GetComponent<UILabel>().text = info.DisplayName;
                
                LgBaseClass.GameObjectFindChild(go, "AmountLabel").GetComponent<UILabel>().text = LgString.NumberToStringWithCommas(info.Quantity);
                
                // Jugs and Cash prices are floored and followed by the localized unit, so 99.9
                // shows as 99; RealMoney uses the "C" format of the current culture.
                string priceString = string.Empty;
                switch (info.PriceType)
                {
                    case CurrencyType.Jugs     : priceString = LgString.NumberToStringWithCommas(Mathf.FloorToInt(info.Price)) + " " + Bbh.Strings.Lookup("POPUPS_JUGS"); break;
                    case CurrencyType.Cash     : priceString = LgString.NumberToStringWithCommas(Mathf.FloorToInt(info.Price)) + " " + Bbh.Strings.Lookup("POPUPS_CASH"); break;
                    case CurrencyType.RealMoney: priceString = info.Price.ToString("C"); break;
                    default: LgBaseClass.DebugAssert(false, "Add support for this type: " + info.PriceType); break;
                }
                
                // The discounted layout hides the plain cost and amount labels and shows the price
                // next to the original quantity, struck through with NGUI's [s] markup, and the
                // current Quantity.
                if (info.DiscountEnabled == true)
                {
                    if (PlayerAlreadyUsedRealCash() == false || bIsOffering == true) // force time limited offer price
                    {
                        LgBaseClass.GameObjectFindChild(go, "BonusCostSignIncreaseItems").SetActive(true);
                        LgBaseClass.GameObjectFindChild(go, "CostLabel").SetActive(false);
                        LgBaseClass.GameObjectFindChild(go, "AmountLabel").SetActive(false);
                        LgBaseClass.GameObjectFindChild(go, "DiscountCostLabel").GetComponent<UILabel>().text = priceString;
                        LgBaseClass.GameObjectFindChild(go, "OrignalAmountLabel").GetComponent<UILabel>().text = "[s]" + LgString.NumberToStringWithCommas(info.SecondaryQuantity) + "[/s]";
                        LgBaseClass.GameObjectFindChild(go, "DiscountAmountLabel").GetComponent<UILabel>().text = LgString.NumberToStringWithCommas(info.Quantity);
                    }
                    else
                    {
                        LgBaseClass.GameObjectFindChild(go, "BonusCostSignIncreaseItems").SetActive(false);
                        LgBaseClass.GameObjectFindChild(go, "CostLabel").SetActive(true);
                        LgBaseClass.GameObjectFindChild(go, "CostLabel").GetComponent<UILabel>().text = priceString;
                    }
                }
                else
                {
                    // Plain layout: the discount sign is hidden and CostLabel shown again, undoing
                    // a discounted layout a reused row may still carry.
                    LgBaseClass.GameObjectFindChild(go, "BonusCostSignIncreaseItems").SetActive(false);
                    LgBaseClass.GameObjectFindChild(go, "CostLabel").SetActive(true);
                    LgBaseClass.GameObjectFindChild(go, "CostLabel").GetComponent<UILabel>().text = priceString;
                }
                
                string spriteName = string.Empty;
                switch (info.ItemType)
                {
                    case StoreItemType.HardCurrency:    spriteName = "Jug"; break;
                    case StoreItemType.SoftCurrency:    spriteName = "hud_shotreport_cash_large";    break;
                    default: LgBaseClass.DebugAssert(false, "Add support for this type: " + info.PriceType); break;
                }
                LgBaseClass.GameObjectFindChild(go, "Icon").GetComponent<UISprite>().spriteName = spriteName;
                LgBaseClass.GameObjectFindChild(go, "Icon").GetComponent<UISprite>().MakePixelPerfect();
                
                // The icon sits at (0,35,0), or 5 units further left when the bonus sign is
                // visible.
                Vector3 newPos = new Vector3(0, 35, 0);
                if (shouldShowSign == true)
                    newPos = new Vector3(-5, 35, 0); // move sideways 5 pixels if we have the bonus sign onscreen
                LgBaseClass.GameObjectFindChild(go, "Icon").transform.localPosition = newPos;

                // Dictionary.Add throws on a duplicate key, which is one reason SetTab clears
                // _StoreDict before any row is created.
                parentFsm._StoreDict.Add(go, info);
            }

            /// <summary>
            /// True once HasPurchasedAnything is set, which ShowSuccess does on the first
            /// successful purchase; SetTab and CreateNewStoreObject use it to pick which items and
            /// layouts appear.
            /// </summary>
            public bool PlayerAlreadyUsedRealCash()
            {
                bool bReturn = false;

                if (Bbh.CurrentPlayer.Metrics.HasPurchasedAnything == true)
                    bReturn = true;

                return bReturn;
            }
            
            /// <summary>
            /// Replaces the text of every row's plain and discount cost labels with "FREE",
            /// skipping a row that lacks either label.
            /// </summary>
            protected void SetAllItemLabelsAsFree()
            {
                foreach (KeyValuePair<GameObject, StoreData.StoreInfo> entry in parentFsm._StoreDict)
                {
                    GameObject regularLabel = LgBaseClass.GameObjectFindChild(entry.Key, "CostLabel");
                    if (regularLabel != null)
                        regularLabel.GetComponent<UILabel>().text = "FREE";
                    
                    GameObject discountLabel = LgBaseClass.GameObjectFindChild(entry.Key, "DiscountCostLabel");
                    if (discountLabel != null)
                        discountLabel.GetComponent<UILabel>().text = "FREE";
                }
            }
        }


        //------------------------------------------------------------------------------------------------------------------------------
        // Init State
        //------------------------------------------------------------------------------------------------------------------------------
        private class InitState : BaseState
        {
            public InitState()
            {
            }

            /// <summary>
            /// Loads and instantiates the store prefab, then finds its parts by UID; those lookups
            /// must follow the instantiation, the pool needs _Template and the item count, and
            /// SetTab needs all of them, so the steps run in this order.
            /// </summary>
            protected override void EnterState()
            {
                base.EnterState();
                
                UnityEngine.Object UiPrefab = base.AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "Store", typeof(GameObject));
                GameObject ui = base.AssetManager.InstantiatePrefab(UiPrefab) as GameObject;
                // Parenting first and then resetting the local transform places the screen at the
                // UI root's origin with unit scale.
                ui.transform.parent              = BbhMainFsm._UiScreenRoot.transform;
                ui.transform.localPosition       = Vector3.zero;
                ui.transform.localRotation       = Quaternion.identity;
                ui.transform.localScale          = Vector3.one;
                
                int layerId = LayerMask.NameToLayer("GUI_Engine");
                NGUITools.SetLayer(ui, layerId);
  
                parentFsm._MainPrefab = base.AssetManager.FindGameObjectByUID(1425578920);
                parentFsm._MainRoot   = base.AssetManager.FindGameObjectByUID(1425578921);
                    // Root, fade and purchase blocker start fully transparent; the first two fade
                    // in from AnimatingInState and the blocker fades in only in PurchaseState.
                    parentFsm._MainRoot.GetComponent<AnimatedAlpha>().alpha = 0f;
                parentFsm._Fade       = base.AssetManager.FindGameObjectByUID(1425578922);
                    parentFsm._Fade.GetComponent<AnimatedAlpha>().alpha = 0f;
                    
                parentFsm._PurchaseBlocker   = base.AssetManager.FindGameObjectByUID(1426614669);
                    parentFsm._PurchaseBlocker.GetComponent<AnimatedAlpha>().alpha = 0f;
                    
                parentFsm._CloseButton = base.AssetManager.FindGameObjectByUID(1425578923);

                parentFsm._Scrollview  = base.AssetManager.FindGameObjectByUID(1426609783);
                parentFsm._Template    = LgBaseClass.GameObjectFindChild(parentFsm._Scrollview, "Template");
                parentFsm._InfoList    = StoreData.GetAllValidItems();
                // The pool starts sized to the number of valid items, so the first SetTab needs no
                // growth.
                parentFsm._Pool        = new LgGameObjectPool("_Pool", parentFsm._Template, false, parentFsm._InfoList.Count, 100);

                parentFsm._OffersButton = base.AssetManager.FindGameObjectByUID(1432696162);
                // The offers button is shown only on mobile and when the tunable allows it; a
                // missing tunable counts as enabled.
                bool bIsMobile          = LgBaseClass.IsMobile();
                bool bOffersEnabled     = Bbh.GameTunables.TryGetValue<bool>("EnableStoreOffersButton", true);
                    parentFsm._OffersButton.SetActive(bIsMobile && bOffersEnabled);
                
                SetTab();
                
                SwapState(new DelaySwapState(new AnimatingInState(), 0.01f));
            }
        }
        
        //---------------------------------------------------------------------------------------------------------------------------------
        
        private class AnimatingInState : BaseState
        {
            public AnimatingInState()
            {
            }

            /// <summary>
            /// The hunt map is blurred only when it is open with no hunt preview or gun store over
            /// it; AnimatingOutState unblurs under the same condition, so the two checks must stay
            /// the same.
            /// </summary>
            protected override void EnterState()
            {
                if (Bbh.HuntMapScreenFsm != null && Bbh.HuntPreviewFsm == null && Bbh.GunStoreFsm == null)
                    Bbh.HuntMapScreenFsm.Blur(true);
                    
                // The grid is laid out again now that the screen has been instantiated and
                // parented.
                this.parentFsm._Scrollview.GetComponent<UIGrid>().Reposition();
                this.parentFsm._Scrollview.GetComponent<UIScrollView>().ResetPosition();
                    
                // The fade-ins are started without waiting, and the machine goes straight to Idle,
                // so clicks are accepted while the screen is still fading in.
                base.AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Fade_In, false, false);
                base.AnimationManager.PlayAnimation(parentFsm._Fade,     BbhGuiAnimBank.Animations.Fade_In, false, false);

                SwapState(new IdleState());
            }
        }


        //---------------------------------------------------------------------------------------------------------------------------------
        
        private class IdleState : BaseState
        {
            /// <summary>
            /// Set once a close request is seen, so clicks that arrive before the state change are
            /// ignored.
            /// </summary>
            private bool bBlockInteraction = false;

            public IdleState()
            {
            }

            /// <summary>
            /// Handlers are attached on each entry because purchase and offer flows come back
            /// through a new IdleState.
            /// </summary>
            protected override void EnterState()
            {
                SetClickHandler(parentFsm._CloseButton, this.ClickedButton_Close);
                SetClickHandler(parentFsm._OffersButton, this.ClickedButton_Offers);

                foreach (KeyValuePair<GameObject, StoreData.StoreInfo> entry in parentFsm._StoreDict)
                {
                    SetClickHandler(entry.Key, this.ClickedButton_BuyItem);
                }
            }
            
            private void ClickedButton_Offers(GameObject go)
            {
                if (bBlockInteraction == false)
                {
                    Bbh.SoundPlayer.ButtonClick();
                    GameObject flashGo = LgBaseClass.GameObjectFindChild(go, "Flash");
                    base.AnimationManager.PlayAnimation(flashGo, BbhGuiAnimBank.Animations.Fade_Out, false, false);
                    
                    SwapState(new ShowOffersState());
                }
            }

            /// <summary>
            /// Finds the item for the clicked row by comparing instance IDs across _StoreDict; if
            /// no row matches, nothing further happens.
            /// </summary>
            private void ClickedButton_BuyItem(GameObject go)
            {
                if (bBlockInteraction == false)
                {
                    Bbh.SoundPlayer.ButtonClick();
                    GameObject flashGo = LgBaseClass.GameObjectFindChild(go, "Flash");
                    base.AnimationManager.PlayAnimation(flashGo, BbhGuiAnimBank.Animations.Fade_Out, false, false);
                    
                    foreach (KeyValuePair<GameObject, StoreData.StoreInfo> entry in parentFsm._StoreDict)
                    {
                        if (entry.Key.GetInstanceID() == go.GetInstanceID())
                        {
                            SwapState(new PurchaseState(entry.Value));
                            break;
                        }
                    }
                }
            }

            /// <summary>
            /// The fade-out starts after a short DelaySwapState rather than at once.
            /// </summary>
            private void ClickedButton_Close(GameObject go)
            {
                if (bBlockInteraction == false)
                {
                    Bbh.SoundPlayer.ButtonClick();
                    GameObject flashGo = LgBaseClass.GameObjectFindChild(go, "Flash");
                    base.AnimationManager.PlayAnimation(flashGo, BbhGuiAnimBank.Animations.Fade_Out, false, false);
                    
					SwapState(new DelaySwapState(new AnimatingOutState(), 0.01f));
                }
            }
            
            /// <summary>
            /// Checked every frame; once CloseThisScreen has been called, further clicks are
            /// blocked and the screen animates out directly.
            /// </summary>
            protected override void FrameUpdate()
            {
                if (parentFsm.bDoDestroyMe == true)
                {
                    bBlockInteraction = true;
                    SwapState(new AnimatingOutState());
                }
            }
            
            protected override void ExitState()
            {
            }
        }
        
        //---------------------------------------------------------------------------------------------------------------------------------
        
        private class ShowOffersState : BaseState
        {
            /// <summary>
            /// Currency type the offer reward is credited in; stays Cash when the tunable currency
            /// ID is not recognised.
            /// </summary>
            private CurrencyType cType = CurrencyType.Cash;
            
            private string currencyId;
            private int cAmount;
            
            private float delayToLeave;
            private bool bStartLeaveDelay;
            /// <summary>
            /// Static, so it would be shared by every ShowOffersState instance.
            /// </summary>
            static Dictionary<string, int> ho;
            
            public ShowOffersState()
            {
            }

            /// <summary>
            /// Blocks the screen, reads the reward currency ID from tunables, matches it
            /// case-insensitively (an empty or unknown ID asserts and keeps Cash), listens for
            /// pause changes and starts the offerwall request.
            /// </summary>
            protected override void EnterState()
            {
                Bbh.ScreenBlockerFsm.EnableBlocker(true, true);
                currencyId = Bbh.GameTunables.TryGetValue<string>("FyberCurrencyId", string.Empty);

                switch (currencyId.ToLower())
                {
                    case "fyberidcash"    : cType = CurrencyType.Cash; break;
                    case "fyberidjugs"    : cType = CurrencyType.Jugs; break;
                    default: LgBaseClass.DebugAssert(false, "Add support for this Fyber Currency: " + currencyId.ToLower()); break;
                }
                
                // Showing the offerwall pauses the app; the resume is the cue that the player has
                // left it.
                AddMessageHandler<ApplicationPaused>(this.PausedHandler);
                
                CheckOffers();
            }

            /// <summary>
            /// After a resume, waits just over 2 seconds of frame time before verifying, for
            /// example about 121 frames at 60 fps. Either this timer or ShowResponse moves on to
            /// VerifyOfferRewardState.
            /// </summary>
            protected override void FrameUpdate()
            {
                if (bStartLeaveDelay == true)
                {
                    delayToLeave += Time.deltaTime;
                    if (delayToLeave > 2.0f)
                    {
                        SwapState(new VerifyOfferRewardState(currencyId, cType));
                    }
                }
            }
            
            /// <summary>
            /// A pause is ignored; only the resume starts the leave timer.
            /// </summary>
            private void PausedHandler(ApplicationPaused m)
            {
                if (m.IsPaused == true)
                {
                    // Do nothing - Fyber will request to pause when showing the offer wall
                }
                else
                {
                    bStartLeaveDelay = true;
                }
            }

            /// <summary>
            /// Loads and initializes the offerwall manager with the app ID, security token and the
            /// player's Playfab id, then requests an offerwall tagged with this machine's
            /// InstanceId, whose reply comes back as OfferwallRequestResponse.
            /// </summary>
            private void CheckOffers()
            {
                ILgFyberManager.Load();
                
                ILgFyberManager.FyberManager.Initialize(Bbh.GameTunables.TryGetValue<string>("FyberAppId", string.Empty), Bbh.GameTunables.TryGetValue<string>("FyberSecurityToken", string.Empty),
                    ILgPlayfabManager.PlayfabManager.PlayfabId, true, 0, string.Empty);
                
                ILgFyberManager.FyberManager.OfferwallRequest(parentFsm.InstanceId);
                AddMessageHandler<OfferwallRequestResponse>(RequestResponse);   
            }

            /// <summary>
            /// Removes its own handler so only one reply is handled, then shows the offerwall for
            /// the configured currency or reports that none is available.
            /// </summary>
            private void RequestResponse(OfferwallRequestResponse obj)
            {
                RemoveMessageHandler<OfferwallRequestResponse>();
                
                if (obj.HasOfferwall == true)
                {
                    ILgFyberManager.FyberManager.OfferwallShow(parentFsm.InstanceId, currencyId);
                    AddMessageHandler<OfferwallShowResponse>(ShowResponse);
                }
                else
                {
                    NoOffers();
                }
            }
            
            private void ShowResponse(OfferwallShowResponse obj)
            {
                SwapState(new VerifyOfferRewardState(currencyId, cType));
            }
            
            /// <summary>
            /// Records a failed offers event, tells the player, lifts the blocker that EnterState
            /// raised and goes back to Idle; this is the only path out of this state that lifts the
            /// blocker itself.
            /// </summary>
            private void NoOffers()
            {
                Bbh.Metrics.AddProperty("Success", false);
                Bbh.Metrics.TrackEvent("StoreOffers");
               
                string CharacterName = "Ranger Sarah";
                string CharacterText = "There are no offers availabe right now. Check back later!";
                string CharacterHint = "OK";
                BbhCharacterPopupFsm.Create(CharacterType.Ranger01, CharacterName, CharacterText, CharacterHint);
                
                Bbh.ScreenBlockerFsm.EnableBlocker(false);
                SwapState(new IdleState());
            }
        }
        
        //---------------------------------------------------------------------------------------------------------------------------------
        
        private class VerifyOfferRewardState : BaseState
        {
            /// <summary>
            /// Currency type and ID passed on from ShowOffersState and used to check and credit the
            /// reward.
            /// </summary>
            private CurrencyType cType = CurrencyType.Cash;
            
            private string currencyId;
            private int cAmount;
            
            /// <summary>
            /// SynchCurrenciesResponse runs twice: the first sync is followed by the reward check,
            /// the second (after a reward is credited) by the thank-you popup.
            /// </summary>
            private bool bFirstSyncCheck = true;

            public VerifyOfferRewardState(string id, CurrencyType type)
            {
                currencyId = id;
                cType = type;
            }

            /// <summary>
            /// Flow: sync currencies, then on the first reply check the offer currency; a positive
            /// reward is credited and currencies synced again, whose reply ends with a popup and
            /// Idle, while no reward ends with a popup and Idle at once.
            /// </summary>
            protected override void EnterState()
            {
                Bbh.ScreenBlockerFsm.EnableBlocker(true, true, "Checking for verified rewards...");
                
                Bbh.Server.SynchCurrencies();
                AddMessageHandler<BbhFsmMessages.Server.CurrencySynchedResponse>(SynchCurrenciesResponse);
            }
            
            /// <summary>
            /// Asks the offerwall service how much of the currency has been earned, tagged with
            /// InstanceId; the reply arrives as CheckCurrencyResponse.
            /// </summary>
            private void GetRewards()
            {
                ILgFyberManager.FyberManager.CheckCurrency(parentFsm.InstanceId, currencyId);
                AddMessageHandler<CheckCurrencyResponse>(CurrencyResponse);
            }
            
            private void CurrencyResponse(CheckCurrencyResponse obj)
            {
                RemoveMessageHandler<CheckCurrencyResponse>();
               
                // Only a positive amount is credited; zero or less counts as no reward.
                if (obj.CurrencyRewarded > 0)
                {
                    cAmount = obj.CurrencyRewarded;
                    GiveReward();
                }
                else
                {
                    NoRewards();
                }
            }
            
            /// <summary>
            /// Records success, shows the spinner and credits cAmount in cType through the server
            /// as an offer credit; an unknown type asserts and sends no request, so no
            /// CurrencyModifyResponse would arrive.
            /// </summary>
            private void GiveReward()
            {
                Bbh.Metrics.AddProperty("Success", true);
                Bbh.Metrics.TrackEvent("StoreOffers");
                
               Bbh.ShowTransactionSpinner(true);
                switch (cType)
                {
                    case CurrencyType.Cash: Bbh.Server.AddCash(parentFsm.InstanceId, cAmount, IBbhNodeServerManager.CurrencyGainReason.CustomerServiceCredit, "Fyber Offer",true); break;
                    case CurrencyType.Jugs: Bbh.Server.AddJugs(parentFsm.InstanceId, cAmount, IBbhNodeServerManager.CurrencyGainReason.CustomerServiceCredit, "Fyber Offer",true); break;
                    default: LgBaseClass.DebugAssert(false, "Add support for this currency type: " + cType); break;
                }
                AddMessageHandler<BbhFsmMessages.Server.CurrencyModifyResponse>(AddCurrencyHandler);
            }
            
            /// <summary>
            /// Once the credit is confirmed, currencies are synced again; bFirstSyncCheck is
            /// already false, so the next sync reply finishes the flow.
            /// </summary>
            private void AddCurrencyHandler(BbhFsmMessages.Server.CurrencyModifyResponse m)
            {
                RemoveMessageHandler<BbhFsmMessages.Server.CurrencyModifyResponse>();
                
                Bbh.Server.SynchCurrencies();
                AddMessageHandler<BbhFsmMessages.Server.CurrencySynchedResponse>(SynchCurrenciesResponse);
            }
            
            private void SynchCurrenciesResponse(BbhFsmMessages.Server.CurrencySynchedResponse m)
            {
                RemoveMessageHandler<BbhFsmMessages.Server.CurrencySynchedResponse>();
                
                if (bFirstSyncCheck == true)
                {
                    bFirstSyncCheck = false;
                    GetRewards();
                }
                else
                {
                    // Ends the second sync round: hides the spinner raised in GiveReward before
                    // the popup and the return to Idle.
                    Bbh.ShowTransactionSpinner(false);
                    string CharacterName = "Ranger Sarah";
                    string CharacterText = "Thanks for completing the offer, you have been rewarded!";
                    string CharacterHint = "OK";
                    BbhCharacterPopupFsm.Create(CharacterType.Ranger01, CharacterName, CharacterText, CharacterHint);
                    SwapState(new IdleState());
                }
            }
            
            /// <summary>
            /// Records a failed offers event, shows a check-back-later popup and goes back to Idle;
            /// the blocker is lifted by ExitState.
            /// </summary>
            private void NoRewards()
            {
                Bbh.Metrics.AddProperty("Success", false);
                Bbh.Metrics.TrackEvent("StoreOffers");
                
                string CharacterName = "Ranger Sarah";
                string CharacterText = "Check back later to see if any offers have been verified.";
                string CharacterHint = "OK";
                BbhCharacterPopupFsm.Create(CharacterType.Ranger01, CharacterName, CharacterText, CharacterHint);
                SwapState(new IdleState());
            }
            
            /// <summary>
            /// Lifts the blocker on every exit, balancing the one raised in EnterState whichever
            /// path leaves the state.
            /// </summary>
            protected override void ExitState()
            {
                Bbh.ScreenBlockerFsm.EnableBlocker(false);
            }
        }
        
        //---------------------------------------------------------------------------------------------------------------------------------
        
        private class PurchaseState : BaseState
        {
            private StoreData.StoreInfo     _ItemInfo;
            /// <summary>
            /// Tells MenuClosedHandler whether a closing dialog prompt is the confirmation (false)
            /// or the result dialog shown after the purchase (true).
            /// </summary>
            private bool                    bPurchaseComplete = false;
            private bool                    bIsStoreEnabled;

            public PurchaseState(StoreData.StoreInfo info)
            {
                _ItemInfo = info;
            }

            /// <summary>
            /// Fades in the purchase blocker and listens for ScreenClosed before creating a popup,
            /// then asks for confirmation or, when purchases are disabled by tunable, shows an
            /// error popup.
            /// </summary>
            protected override void EnterState()
            {
                bIsStoreEnabled = Bbh.GameTunables.GetValue<bool>("PurchasesEnabled");
                
                base.AnimationManager.PlayAnimation(parentFsm._PurchaseBlocker, BbhGuiAnimBank.Animations.Fade_In, false, false);
                AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(MenuClosedHandler);

                if (bIsStoreEnabled == true)
                {
                    string Line1 = Bbh.Strings.Lookup("POPUPS_PURCHASE")  + " " + _ItemInfo.DisplayName;
                    string Line2 = Bbh.Strings.Lookup("POPUPS_PURCHASE2") + " [FFFF66]" + _ItemInfo.DisplayName + "[-]?";
                    string Line3 = Bbh.Strings.Lookup("POPUPS_YES");
                    string Line4 = Bbh.Strings.Lookup("POPUPS_NO");
                    BbhDialogPromptFsm.Create(Line1, Line2, Line3, Line4);
                }
                else
                {
					string Line1 = "Error";
					string Line2 = "Purchases are currently not available. Please try again later.";
					string Line3 = "OK";
					BbhCharacterPopupFsm.Create(CharacterType.Ranger01, Line1, Line2, Line3, string.Empty, 0.25f);
                }
            }
            
            /// <summary>
            /// Handles four cases: a cancelled confirmation records a metric and goes to Idle; a
            /// closed result dialog goes to Idle; a confirmed prompt starts the purchase; and a
            /// closed character popup (the purchases-disabled error) goes to Idle.
            /// </summary>
            private void MenuClosedHandler(BbhFsmMessages.Gui.ScreenClosed m)
            {
                if (m.ScreenName == LgObject.GetDefaultName<BbhDialogPromptFsm>())
                {
                    if (bPurchaseComplete == true || m.Cancelled == true)
                    {
                        if (m.Cancelled == true)
                        {
                            Bbh.Metrics.AddProperty("ItemName", _ItemInfo.DisplayName);
                            Bbh.Metrics.AddProperty("ItemPrice", _ItemInfo.Price);
                            Bbh.Metrics.TrackEvent("PurchaseCancelled");
                        }
                        SwapState(new IdleState());
                    }
                    else
                    {
                        Bbh.ScreenBlockerFsm.EnableBlocker(true, true);
                        Bbh.ShowTransactionSpinner(true);
                        
                        // In the editor the currency is granted directly through the server as a
                        // development credit and any CurrencyModifyResponse counts as success;
                        // elsewhere the purchase goes through Bbh.Purchase using the item's
                        // UniqueId.
                        if (LgBaseClass.IsEditor() == true)
                        {
                            AddMessageHandler<BbhFsmMessages.Server.CurrencyModifyResponse>(EditorPurchaseResult);   
                            switch (_ItemInfo.ItemType)
                            {
                                case StoreItemType.SoftCurrency: Bbh.Server.AddCash(parentFsm.InstanceId, _ItemInfo.Quantity, IBbhNodeServerManager.CurrencyGainReason.DevelopmentCheat, "Buying: " + _ItemInfo.ItemType.ToString()); break;
                                case StoreItemType.HardCurrency: Bbh.Server.AddJugs(parentFsm.InstanceId, _ItemInfo.Quantity, IBbhNodeServerManager.CurrencyGainReason.DevelopmentCheat, "Buying: " + _ItemInfo.ItemType.ToString()); break;
                                default: LgBaseClass.DebugAssert(false, "Add support for this store purchase: " + _ItemInfo.ItemType.ToString()); break;
                            }
                        }
                        else
                        {
                            AddMessageHandler<BbhFsmMessages.Purchase.PurchaseComplete>(PurchaseCompleteHandler);
                            Bbh.Purchase.MakePurchase(_ItemInfo.UniqueId);
                        }
                        
                    }
                }
                if (m.ScreenName == LgObject.GetDefaultName<BbhCharacterPopupFsm>())
                {
                    SwapState(new IdleState());
                }
                
            }
            
            /// <summary>
            /// On success the purchase is reported to the attribution service with the price in USD
            /// and the player's level, then the success dialog is shown; on failure the error text
            /// goes to ShowFailure.
            /// </summary>
            private void PurchaseCompleteHandler(BbhFsmMessages.Purchase.PurchaseComplete obj)
            {
                if (obj.Success == true)
                {
                    LgAppsFlyer.ILgAppsFlyerManager.AFManager.ReportPurchase(_ItemInfo.Price, "USD", _ItemInfo.ItemType.ToString(), _ItemInfo.UniqueId, Bbh.CurrentPlayer.LevelInfo.Level);
                    ShowSuccess();
                }
                else
                {
                    ShowFailure(obj.ErrorMessage);
                }
            }
            
            private void EditorPurchaseResult(BbhFsmMessages.Server.CurrencyModifyResponse m)
            {
                ShowSuccess();
            }

            private void SynchCurrenciesResponse(BbhFsmMessages.Server.CurrencySynchedResponse m)
            {
                ShowSuccess();
            }
            
            /// <summary>
            /// Finishes a successful purchase: hides spinner and blocker, shows the result dialog,
            /// records the spend and revenue metrics, updates safari progress when safari mode is
            /// active, and schedules the next discount offer.
            /// </summary>
            private void ShowSuccess()
            {
                bPurchaseComplete = true;
                Bbh.ShowTransactionSpinner(false);
                Bbh.ScreenBlockerFsm.EnableBlocker(false);

                string Line1 = Bbh.Strings.Lookup("POPUPS_SUCCESS");
                string Line2 = Bbh.Strings.Lookup("POPUPS_SUCCESS3") + " [FFFF66]" + _ItemInfo.DisplayName + "[-] " + Bbh.Strings.Lookup("POPUPS_SUCCESS4");
                string Line3 = Bbh.Strings.Lookup("OK");
                string Line4 = string.Empty;
                BbhDialogPromptFsm.Create(Line1, Line2, Line3, Line4);
                
                Bbh.PlayerProgression.AddPurchaseToRealMoneyEverSpent(_ItemInfo.Price);
                // The next discount offer is due the interval after the latest server timestamp:
                // with 30 minutes and a timestamp of 1000 it becomes 1000 + 1800 = 2800, truncated
                // to int.
                float minutes = Bbh.GameTunables.GetValue<float>("DiscountOfferIntervalMins");
                double time = Bbh.Server.GetMostRecentServerTimestamp() + minutes*60;
                Bbh.CurrentPlayer.NextEpochTime_DiscountOffer = (int)time;

                Bbh.Metrics.AddProperty("CameFrom", parentFsm._RefLocation.ToString());
                Bbh.Metrics.AddProperty("ItemName", _ItemInfo.DisplayName);
                Bbh.Metrics.AddProperty("ItemPrice", _ItemInfo.Price);
                Bbh.Metrics.UserMetrics_AddRevenue(_ItemInfo.Price);
                Bbh.Metrics.TrackEvent("PurchaseSuccess");
                
                if (Bbh.SafariModeFsm != null)
                {
                    Bbh.SafariProgressFsm.SetMeta_PurchasesMade();
                    Bbh.SafariProgressFsm.SetMeta_PurchasesValue(_ItemInfo.Price);
                }
                
                // Checked before the flag is set, so only the first-ever purchase closes the
                // store; later purchases return to Idle.
                if (PlayerAlreadyUsedRealCash() == false)
                {
                    Bbh.CurrentPlayer.Metrics.HasPurchasedAnything = true;
                    SwapState(new AnimatingOutState());
                }
                else
                    SwapState(new IdleState());
            }
            
            /// <summary>
            /// Sets bPurchaseComplete like ShowSuccess, hides spinner and blocker, shows a failure
            /// dialog, records the error in metrics and returns to Idle.
            /// </summary>
            private void ShowFailure(string error)
            {
                bPurchaseComplete = true;
                Bbh.ShowTransactionSpinner(false);
                Bbh.ScreenBlockerFsm.EnableBlocker(false);
            
                string Line1 = Bbh.Strings.Lookup("POPUPS_FAILED");
                string Line2 = Bbh.Strings.Lookup("POPUPS_SUCCESS3") + " [FFFF66]" + _ItemInfo.DisplayName + "[-] [FF0000]" + Bbh.Strings.Lookup("POPUPS_FAILED3") + "[-].";
                string Line3 = Bbh.Strings.Lookup("OK");
                string Line4 = string.Empty;
                
                BbhDialogPromptFsm.Create(Line1, Line2, Line3, Line4);
                
                Bbh.Metrics.AddProperty("ItemName", _ItemInfo.DisplayName);
                Bbh.Metrics.AddProperty("ItemPrice", _ItemInfo.Price);
                Bbh.Metrics.AddProperty("Error", error);
                Bbh.Metrics.TrackEvent("PurchaseFailure");

                SwapState(new IdleState());
            }
            
            /// <summary>
            /// Fades the purchase blocker out on every exit from this state.
            /// </summary>
            protected override void ExitState()
            {
                base.AnimationManager.PlayAnimation(parentFsm._PurchaseBlocker, BbhGuiAnimBank.Animations.Fade_Out, false, false);
            }
        }
        
        //---------------------------------------------------------------------------------------------------------------------------------
        
        private class AnimatingOutState : BaseState
        {
            public AnimatingOutState()
            {
            }

            /// <summary>
            /// Unblurs the hunt map under the same condition AnimatingInState used, saves the game,
            /// starts the fade-outs, then polls from the next frame update after a short delay.
            /// </summary>
            protected override void EnterState()
            {
                base.EnterState();
                
                if (Bbh.HuntMapScreenFsm != null && Bbh.HuntPreviewFsm == null && Bbh.GunStoreFsm == null)
                    Bbh.HuntMapScreenFsm.Blur(false);
                
                Bbh.Server.SaveGame();
                
                base.AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Fade_Out, true, false);
                base.AnimationManager.PlayAnimation(parentFsm._Fade,     BbhGuiAnimBank.Animations.Fade_Out, true, false);

                DelayFrameUpdate(0.01f);
                SetFrameUpdateHandler(this.WaitOnAnimation);
            }

            /// <summary>
            /// Polls the root's Animation each frame; once nothing is playing, the handler is
            /// cleared so it cannot run again, then Destroy removes the screen and clears the
            /// singleton.
            /// </summary>
            private void WaitOnAnimation()
            {
                if (parentFsm._MainRoot.GetComponent<UnityEngine.Animation>().isPlaying == false)
                {
                    SetFrameUpdateHandler(null);
                    parentFsm.Destroy();
                }
            }
        }
    }
}
