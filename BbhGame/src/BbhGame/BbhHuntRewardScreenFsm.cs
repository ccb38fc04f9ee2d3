/*
 * Runs the reward board shown after a hunt or safari, where the player shoots open crates on nine
 * tiles with a limited number of bullets and then collects what was found. The outer class holds
 * the state shared by nested states that swap in sequence. InitState builds the UI and shuffles
 * the rewards onto the tiles. It then either offers a video ad in SelectBoardState or goes
 * straight to AnimatingInState. The ad states multiply cash crates by five and turn one crate into
 * a jug before Show5XBoardState gilds the crates. IdleState handles shots and Collect, which sends
 * totals to the server and waits for effects and a currency sync; AnimatingOutState then slides
 * everything away and calls Destroy.
 */
using UnityEngine;
using System.Collections.Generic;
using BelviMex;
using BelviMex.CoreClasses;
using LgFyber;
using BbhGame;

namespace BbhGame
{
    public partial class BbhHuntRewardScreenFsm : LgFsm
    {
        /// <summary>
        /// Pairs a currency type with an amount.
        /// </summary>
        public struct RewardBox
        {
            public CurrencyType Type;
            public int Amount;
        }
        /// <summary>
        /// Board layout passed to Create. When it is null, InitState asks
        /// BbhHuntInstanceFsm.GetRewardBoard for one, based on whether the monster was killed.
        /// </summary>
        private BbhHuntInstanceFsm.RewardSpace[] _Rewards;
        /// <summary>
        /// Set in the constructor whenever Bbh.SafariModeFsm exists. Safari boards take bullets
        /// from Bbh.SafariBulletsEarned, always use gold crates, skip the ad offer and write safari
        /// metrics on Collect.
        /// </summary>
        private bool bIsSafari = false;
        /// <summary>
        /// Set when Show5XBoardState starts, so it means the boosted board was shown.
        /// </summary>
        private bool bDidWatchAd = false;
        /// <summary>
        /// Raised by CloseThisScreen and polled by IdleState.FrameUpdate, which then starts
        /// AnimatingOutState.
        /// </summary>
        private bool bDoDestroyMe = false;
        /// <summary>
        /// Passed as the cancel flag of the ScreenClosed message that Destroy broadcasts.
        /// </summary>
        private bool bCanceled = false;
        /// <summary>
        /// True for safari boards or when the monster was killed. Each crate then shows its
        /// GoldIcon and GoldExplode children instead of Icon and Explode, and the how-to header is
        /// shown.
        /// </summary>
        private bool bUseGold = false;
        private bool _bShowAdBefore = false;
        
        /// <summary>
        /// The nine tile anchors in order 1 to 9. Crate i is parented under entry i, clicks are
        /// registered per entry, and Show5XBoardState gilds them in this order.
        /// </summary>
        private List<GameObject> _Tile_List = new List<GameObject>();
        private List<GameObject> _Opened_list = new List<GameObject>();
        /// <summary>
        /// Rewards in the same order as _Rewards, with ids Reward_01 upward. The ad boost picks its
        /// jug crate by position in this list, not by tile.
        /// </summary>
        private List<BbhReward> _Reward_List = new List<BbhReward>();
        /// <summary>
        /// Maps each tile (not the pooled crate under it) to its reward, because the click handlers
        /// are attached to the tiles.
        /// </summary>
        private Dictionary<GameObject, BbhReward> _RewardDict = new Dictionary<GameObject, BbhReward>();
        /// <summary>
        /// Fly-to-counter effects of every opened cash or jug crate. They are started on Collect
        /// and polled for Done before the screen closes.
        /// </summary>
        private List<ObjectBarfToDesitinationHelper> _EffectList = new List<ObjectBarfToDesitinationHelper>();
        /// <summary>
        /// Opened crate visuals that Collect scales down.
        /// </summary>
        private List<GameObject> _EffectsToHideList = new List<GameObject>();

        private GameObject _MainPrefab;
        private GameObject _MainRoot;
        private GameObject _Fade;
        private GameObject _CollectButton;
        private UILabel _TitleLabel;
        private GameObject _AdBonus;
        
        private GameObject _Template;
        private GameObject _Tile_1;
        private GameObject _Tile_2;
        private GameObject _Tile_3;
        private GameObject _Tile_4;
        private GameObject _Tile_5;
        private GameObject _Tile_6;
        private GameObject _Tile_7;
        private GameObject _Tile_8;
        private GameObject _Tile_9;

        private GameObject _HowToPanel;
        private UILabel _HowToLabel;

        private GameObject _CurrencyPanel;
        private UILabel _CashLabel;
        private UILabel _JugsLabel;
        
        /// <summary>
        /// Displayed balances, starting from the server values in InitState. Each opened cash or
        /// jug crate adds to them, but the labels are only rewritten on Collect.
        /// </summary>
        private int _Cash = 0;
        private int _Jugs = 0;
        /// <summary>
        /// Amounts won on this board. Collect sends them to the server and skips either call when
        /// its total is zero.
        /// </summary>
        private int _TotalEarned_Jugs = 0;
        private int _TotalEarned_Cash = 0;
        
        /// <summary>
        /// Supplies the crate objects placed under the tiles. It is built from _Template and
        /// destroyed with the screen.
        /// </summary>
        private LgGameObjectPool _Pool;
        /// <summary>
        /// Becomes true when the last bullet is spent. IdleState then schedules ShowMissedRewards.
        /// </summary>
        private bool bDoneShooting = false;
        /// <summary>
        /// Checked with bDoneShooting, so the missed-rewards step is scheduled only while this is
        /// false.
        /// </summary>
        private bool bWaitingToClose = false;
        /// <summary>
        /// Lives on the parent rather than in IdleState so the intro block and the how-to fade are
        /// tied to the screen instance.
        /// </summary>
        private bool bHaveShownIntro = false;
        
        private GameObject _BulletRoot;
        private UILabel _BulletLabel;
        /// <summary>
        /// Shots remaining. Each opened crate takes one, and at zero further tile clicks are
        /// ignored.
        /// </summary>
        private int _BulletsLeft;

        private GameObject _SelectMainRoot;
        private GameObject _SelectLeftRoot;
        private GameObject _SelectRightRoot;
        private GameObject _SelectTopRoot;
        private GameObject _SelectNormalButton;
        private GameObject _SelectAdButton;
        private UILabel _SelectNormalBonusLabel;
        private UILabel _SelectAdBonusLabel;
        private UILabel _SelectAdJugLabel;

        #region CreateMethods

        /// <summary>
        /// Private, so instances come only through Create. It swaps into InitState immediately, so
        /// the UI is built during construction.
        /// </summary>
        private BbhHuntRewardScreenFsm(BbhHuntInstanceFsm.RewardSpace[] rewards = null)
        {
            // Safari mode is read once here and never rechecked.
            if (Bbh.SafariModeFsm != null) { bIsSafari = true; }
            _Rewards = rewards;
            SwapState(new InitState());        
        }

        /// <summary>
        /// Keeps a single screen in Bbh.HuntRewardFsm. If one already exists it is returned
        /// unchanged and the rewards argument is ignored, so a second Create with a new board shows
        /// the old board.
        /// </summary>
        public static BbhHuntRewardScreenFsm Create(BbhHuntInstanceFsm.RewardSpace[] rewards = null)
        {
            if (Bbh.HuntRewardFsm == null)
            {
                Bbh.HuntRewardFsm = new BbhHuntRewardScreenFsm(rewards);
            }

            return Bbh.HuntRewardFsm;
        }

        #endregion

        /// <summary>
        /// Only raises a flag. The close animation starts on the next IdleState frame; while any
        /// other state is active the request waits.
        /// </summary>
        public void CloseThisScreen()
        {
            bDoDestroyMe = true;
        }

        /// <summary>
        /// Tears the screen down: destroys the instantiated prefab, tells AssetManager assets were
        /// removed, and clears Bbh.HuntRewardFsm so Create can build a fresh screen. It then
        /// destroys the crate pool and broadcasts ScreenClosed, which WatchAdState and other
        /// listeners key on by screen name.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            Object.Destroy(_MainPrefab);
            
            AssetManager.NotifyAssetsDeleted();

            Bbh.HuntRewardFsm = null;

            if (_Pool != null)
            {
                _Pool.Destroy();                
            }

            BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(LgObject.GetDefaultName<BbhHuntRewardScreenFsm>(), bCanceled));  
        }
        #region StatesAndClasses

        /// <summary>
        /// Gives every state typed access to the owning screen through parentFsm.
        /// </summary>
        private class BaseState : LgNguiFsmState<BbhHuntRewardScreenFsm>
        {
        }

        /// <summary>
        /// One crate's reward plus references to the crate's child objects, filled in by InitState.
        /// </summary>
        public class BbhReward : LgBaseClass
        {
            public string UniqueId;
            public RewardType Type;
            public int Amount;
            /// <summary>
            /// True whenever the RewardSpace carried any Special text, including the plain strings
            /// cash and jugs.
            /// </summary>
            public bool IsSpecial = false;
            public GameObject RootGo;
            public GameObject OpenGo;
            public GameObject ClosedGo;
            public GameObject SpecialEffectGo;
            public GameObject IconRootGo;
            public UILabel AmountLabel;

            /// <summary>
            /// At most one of these three ids is set, resolved from specialText in InitState and
            /// used when the crate is shot.
            /// </summary>
            public string gunId;
            public string skinId;
            public string iconId;
            public string specialText;
        }

        private class InitState : BaseState
        {
            protected override void EnterState()
            {
                base.EnterState();
                // Loads the HuntReward prefab and parents it under the shared UI screen root with
                // a zero position, identity rotation and unit scale, so it lays out exactly as
                // authored.
                Object uiPrefab = AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "HuntReward", typeof(GameObject));
                GameObject uiGo = AssetManager.InstantiatePrefab(uiPrefab);
                uiGo.transform.parent = BbhMainFsm._UiScreenRoot.transform;
                uiGo.transform.localPosition = Vector3.zero;
                uiGo.transform.localRotation = Quaternion.identity;
                uiGo.transform.localScale = Vector3.one;

                // Every named part is fetched by its fixed UID from the freshly instantiated
                // prefab, so these lookups must run after the instantiate above.
                parentFsm._MainPrefab = AssetManager.FindGameObjectByUID(1428599212);

                parentFsm._MainRoot = AssetManager.FindGameObjectByUID(1428599213);
                // The board starts parked 3000 units below and is slid in later by
                // AnimatingInState or Show5XBoardState.
                parentFsm._MainRoot.transform.localPosition = new Vector3(0.0f, -3000.0f, 0.0f);

                parentFsm._Fade = AssetManager.FindGameObjectByUID(1428599226);

                // The fade starts fully transparent and is faded in together with the board.
                parentFsm._Fade.GetComponent<AnimatedAlpha>().alpha = 0.0f;
                parentFsm._CollectButton = AssetManager.FindGameObjectByUID(1428611784);
                // The Collect button starts hidden.
                parentFsm._CollectButton.SetActive(false);

                parentFsm._TitleLabel = AssetManager.FindGameObjectByUID(1430764634).GetComponent<UILabel>();

                parentFsm._AdBonus = AssetManager.FindGameObjectByUID(1438027480);
                // The ad-bonus marker stays hidden unless the boosted board is shown.
                parentFsm._AdBonus.SetActive(false);


                // The template crate is set to closed, with its explosion transparent, before the
                // pool is built from it.
                parentFsm._Template = AssetManager.FindGameObjectByUID(1428599214);
                GameObjectFindChild(parentFsm._Template, "Opened").SetActive(false);
                GameObjectFindChild(parentFsm._Template, "Closed").SetActive(true);
                GameObjectFindChild(parentFsm._Template, "Explode").GetComponent<AnimatedAlpha>().alpha = 0.0f;
                parentFsm._Pool = new LgGameObjectPool("TilePool", parentFsm._Template, false, 9, 9);


                // The nine tile anchors fetched by UID.
                parentFsm._Tile_1 = AssetManager.FindGameObjectByUID(1428599215);
                parentFsm._Tile_2 = AssetManager.FindGameObjectByUID(1428599216);
                parentFsm._Tile_3 = AssetManager.FindGameObjectByUID(1428599217);
                parentFsm._Tile_4 = AssetManager.FindGameObjectByUID(1428599218);
                parentFsm._Tile_5 = AssetManager.FindGameObjectByUID(1428599219);
                parentFsm._Tile_6 = AssetManager.FindGameObjectByUID(1428599220);
                parentFsm._Tile_7 = AssetManager.FindGameObjectByUID(1428599221);
                parentFsm._Tile_8 = AssetManager.FindGameObjectByUID(1428599222);
                parentFsm._Tile_9 = AssetManager.FindGameObjectByUID(1428599223);

                // The list order is the placement order for shuffled crates and the order in which
                // Show5XBoardState turns them gold.
                parentFsm._Tile_List.Add(parentFsm._Tile_1);
                parentFsm._Tile_List.Add(parentFsm._Tile_2);
                parentFsm._Tile_List.Add(parentFsm._Tile_3);
                parentFsm._Tile_List.Add(parentFsm._Tile_4);
                parentFsm._Tile_List.Add(parentFsm._Tile_5);
                parentFsm._Tile_List.Add(parentFsm._Tile_6);
                parentFsm._Tile_List.Add(parentFsm._Tile_7);
                parentFsm._Tile_List.Add(parentFsm._Tile_8);
                parentFsm._Tile_List.Add(parentFsm._Tile_9);

                parentFsm._HowToPanel = AssetManager.FindGameObjectByUID(1428615863);
                parentFsm._HowToPanel.GetComponent<AnimatedAlpha>().alpha = 1.0f;
                parentFsm._HowToLabel = AssetManager.FindGameObjectByUID(1428615864).GetComponent<UILabel>();
                
                // Non-safari hints embed the bullet count between NGUI colour tags, where [FFFF66]
                // starts yellow text and [-] ends it. Safari keeps the prefab's text.
                if (!parentFsm.bIsSafari)
                {
                    parentFsm._HowToLabel.text = Bbh.Strings.Lookup("REWARD_HINT_LABEL1") + " [FFFF66]" + Bbh.CurrentHunt.RewardBullets.ToString() + 
                        "[-] " + Bbh.Strings.Lookup("REWARD_HINT_LABEL2") + "\n\n" + Bbh.Strings.Lookup("REWARD_HINT_LABEL3");
                }

                parentFsm._CurrencyPanel = AssetManager.FindGameObjectByUID(1431533218);
                // The currency panel waits 2000 units above the screen until it slides in.
                parentFsm._CurrencyPanel.transform.localPosition = new Vector3(0.0f, 2000.0f, 0.0f);
                parentFsm._CashLabel = AssetManager.FindGameObjectByUID(1431533221).GetComponent<UILabel>();
                parentFsm._JugsLabel = AssetManager.FindGameObjectByUID(1431533222).GetComponent<UILabel>();

                // Balances come from the server at build time; later crate wins are added locally.
                parentFsm._Cash = Bbh.Server.Cash;
                parentFsm._Jugs = Bbh.Server.Jugs;

                parentFsm._CashLabel.text = LgString.NumberToStringWithCommas(parentFsm._Cash);
                parentFsm._JugsLabel.text = LgString.NumberToStringWithCommas(parentFsm._Jugs);

                // Keeps large comma-separated numbers on one line.
                parentFsm._CashLabel.maxLineCount = 1;
                parentFsm._JugsLabel.maxLineCount = 1;
                
                // Safari bullets come from the safari total; otherwise the current hunt's reward
                // bullets are used.
                if (parentFsm.bIsSafari)
                {
                    parentFsm._BulletsLeft = Bbh.SafariBulletsEarned;
                }
                else
                {
                    parentFsm._BulletsLeft = Bbh.CurrentHunt.RewardBullets;
                }

                parentFsm._BulletRoot = AssetManager.FindGameObjectByUID(1438028309);
                parentFsm._BulletLabel = AssetManager.FindGameObjectByUID(1438028310).GetComponent<UILabel>();
                parentFsm._BulletLabel.text = parentFsm._BulletsLeft.ToString();

                GameObject howTo = AssetManager.FindGameObjectByUID(1430763366);

                // Gold crates for any safari board or a hunt where the monster was killed.
                if (parentFsm.bIsSafari || Bbh.CurrentHunt.bKilledMonster)
                {
                    parentFsm.bUseGold = true;
                }
                else
                {
                    parentFsm.bUseGold = false;
                }

                // Title order matters: the hunt title is set first and the safari branch below
                // overwrites it. The [000000] prefix is an NGUI colour tag for black text.
                if (Bbh.CurrentHunt.bKilledMonster)
                {
                    parentFsm._TitleLabel.text = "[000000]" + Bbh.Strings.Lookup("HUNT_MBUCKREWARD");
                }
                else
                {
                    parentFsm._TitleLabel.text = "1x Reward Board";
                }

                if (parentFsm.bIsSafari)
                {
                    GameObjectFindChild(howTo, "Bonus").SetActive(false);
                    parentFsm._TitleLabel.text = "[000000]SAFARI REWARD BOARD";
                }
                
                // The how-to header is shown only on gold boards, and safari boards also hide its
                // Bonus child.
                howTo.SetActive(parentFsm.bUseGold);

                #region Rewards
                // A board passed to Create is used as is; otherwise one is generated from the kill
                // result.
                if (parentFsm._Rewards == null)
                {
                    parentFsm._Rewards = BbhHuntInstanceFsm.GetRewardBoard(Bbh.CurrentHunt.bKilledMonster);
                }

                // Wraps each RewardSpace in a BbhReward. The id is the 1-based index padded to two
                // digits, so i = 0 gives Reward_01 and i = 8 gives Reward_09.
                for (int i = 0; i < parentFsm._Rewards.Length; i++)
                {
                    BbhHuntInstanceFsm.RewardSpace reward = parentFsm._Rewards[i];
                    BbhReward newReward = new BbhReward();
                    newReward.UniqueId = "Reward_" + (i + 1).ToString("00");
                    newReward.Type = reward.Type;
                    newReward.Amount = reward.Amount;
                    newReward.specialText = reward.Special;
                    newReward.IsSpecial = !string.IsNullOrEmpty(reward.Special);

                    // Special text other than cash or jugs is treated as an item id and tried as a
                    // gun, then a skin, then an icon. Only the first match is stored, so an id
                    // that matches both a gun and a skin ends up as gunId only.
                    if (!string.IsNullOrEmpty(reward.Special) && reward.Special != "cash" && reward.Special != "jugs")
                    {
                        GunData.GunInfo gunInfo = GunData.GetGunById(reward.Special);
                        GunSkinData.GunSkinInfo skinInfo = GunSkinData.GetSkinById(reward.Special);
                        IconData.IconInfo iconInfo = IconData.GetIconById(reward.Special);

                        if (gunInfo != null)
                        {
                            newReward.gunId = gunInfo.UniqueId;
                        }
                        else if (skinInfo != null)
                        {
                            newReward.skinId = skinInfo.UniqueId;
                        }
                        else if (iconInfo != null)
                        {
                            newReward.iconId = iconInfo.UniqueId;
                        }
                    }

                    parentFsm._Reward_List.Add(newReward);
                }

                // Shuffles by copying the rewards, drawing a random remaining one for each tile
                // and removing it from the copy, so every reward lands on exactly one tile.
                List<BbhReward> temp_Reward_List = new List<BbhReward>();
                List<string> _UsedCash = new List<string>();

                for (int i = 0; i < parentFsm._Reward_List.Count; i++)
                {
                    temp_Reward_List.Add(parentFsm._Reward_List[i]);
                }

                // Tile i is taken for the i-th draw, so this loop relies on there being no more
                // rewards than the nine tiles.
                for (int i = 0; i < parentFsm._Reward_List.Count; i++)
                {
                    // Mathf.Max keeps the upper bound at zero when one reward remains; with nine
                    // left the bounds are 0 and 8.
                    int index = LgRandom.RandomInt(0, Mathf.Max(0, (temp_Reward_List.Count - 1)));
                    BbhReward reward = temp_Reward_List[index];
                    
                    // Each crate comes from the pool, is renamed to its reward id, and is reset
                    // under its tile so it sits exactly on the anchor.
                    GameObject box = parentFsm._Pool.UseElement();
                    box.name = reward.UniqueId;
                    box.transform.parent = parentFsm._Tile_List[i].transform;
                    box.transform.localPosition = Vector3.zero;
                    box.transform.localScale = Vector3.one;
                    box.transform.localRotation = Quaternion.identity;

                    // The display text is only used for special rewards; plain rewards show their
                    // amount.
                    string amountLabelString = string.Empty;

                    bool IsCash = false;
                    bool IsJug = false;
                    bool IsRifle = false;
                    bool IsShotgun = false;
                    bool IsXp = false;

                    // Chooses the crate icon and text by type. Gun, skin and icon rewards take the
                    // display name looked up from specialText and stay blank if the lookup fails.
                    // Rifle and shotgun flags are not set by any case, so those icons stay hidden.
                    switch (reward.Type)
                    {
                        case RewardType.Cash:
                            IsCash = true;
                            amountLabelString = LgString.NumberToStringWithCommas(reward.Amount) + " cash";
                            break;

                        case RewardType.Jugs:
                            IsJug = true;
                            amountLabelString = LgString.NumberToStringWithCommas(reward.Amount) + " jugs";
                            break;

                        case RewardType.Xp:
                            IsXp = true;
                            amountLabelString = LgString.NumberToStringWithCommas(reward.Amount) + " xp";
                            break;

                        case RewardType.Gun:
                            GunData.GunInfo gunInfo = GunData.GetGunById(reward.specialText);
                            if (gunInfo != null)
                            {
                                amountLabelString = gunInfo.DisplayName;
                            }
                            break;

                        case RewardType.Skin:
                            GunSkinData.GunSkinInfo skinInfo = GunSkinData.GetSkinById(reward.specialText);
                            if (skinInfo != null)
                            {
                                amountLabelString = skinInfo.DisplayName;
                            }
                            break;

                        case RewardType.Icon:
                            IconData.IconInfo iconInfo = IconData.GetIconById(reward.specialText);
                            if (iconInfo != null)
                            {
                                amountLabelString = iconInfo.DisplayName;
                            }
                            break;

                        default:
                            DebugAssert(false, "Add supoort for this reward type: " + reward.Type);
                            break;
                    }

                    // Special crates hide the cash, jug and xp icons so that Icon_Special is the
                    // only icon shown.
                    if (reward.IsSpecial)
                    {
                        IsCash = false;
                        IsJug = false;
                        IsXp = false;
                    }
                    
                    reward.OpenGo = GameObjectFindChild(box, "Opened");
                    reward.ClosedGo = GameObjectFindChild(box, "Closed");
                    reward.AmountLabel = GameObjectFindChild(box, "Label").GetComponent<UILabel>();
                    reward.IconRootGo = GameObjectFindChild(reward.OpenGo, "IconRoot");
                    reward.SpecialEffectGo = GameObjectFindChild(box, "SpecialEffect");

                    // Plain crates show the comma-formatted amount, for example 1500 becomes
                    // 1,500; special crates show the name chosen above.
                    reward.AmountLabel.text = LgString.NumberToStringWithCommas(reward.Amount);
                    if (reward.IsSpecial)
                    {
                        reward.AmountLabel.text = amountLabelString;
                    }

                    GameObjectFindChild(box, "Icon_Special").SetActive(reward.IsSpecial);
                    GameObjectFindChild(box, "Icon_Cash").SetActive(IsCash);
                    GameObjectFindChild(box, "Icon_Jug").SetActive(IsJug);
                    GameObjectFindChild(box, "Icon_Rifle").SetActive(IsRifle);
                    GameObjectFindChild(box, "Icon_Shotgun").SetActive(IsShotgun);

                    // Gold and plain crate art and explosions are mutually exclusive.
                    GameObjectFindChild(box, "Icon").SetActive(!parentFsm.bUseGold);
                    GameObjectFindChild(box, "GoldIcon").SetActive(parentFsm.bUseGold);

                    GameObjectFindChild(box, "Explode").SetActive(!parentFsm.bUseGold);
                    GameObjectFindChild(box, "GoldExplode").SetActive(parentFsm.bUseGold);

                    // Removing the drawn reward from the copy keeps later draws from placing it
                    // twice.
                    parentFsm._RewardDict.Add(parentFsm._Tile_List[i], reward);
                    temp_Reward_List.RemoveAt(index);
                }
                #endregion // ENDREWARDS.

                // The ad-choice panel is fetched and hidden until SelectBoardState shows it.
                parentFsm._SelectMainRoot = AssetManager.FindGameObjectByUID(1438799700);
                parentFsm._SelectMainRoot.SetActive(false);
                parentFsm._SelectLeftRoot = AssetManager.FindGameObjectByUID(1438799704);
                parentFsm._SelectRightRoot = AssetManager.FindGameObjectByUID(1438799705);
                parentFsm._SelectTopRoot = AssetManager.FindGameObjectByUID(1438799703);
                parentFsm._SelectNormalButton = AssetManager.FindGameObjectByUID(1438799699);
                parentFsm._SelectAdButton = AssetManager.FindGameObjectByUID(1437754408);
                parentFsm._SelectNormalBonusLabel = AssetManager.FindGameObjectByUID(1438799706).GetComponent<UILabel>();
                parentFsm._SelectAdBonusLabel = AssetManager.FindGameObjectByUID(1438799707).GetComponent<UILabel>();
                parentFsm._SelectAdJugLabel = AssetManager.FindGameObjectByUID(1438799708).GetComponent<UILabel>();

                // Players who have had the HasEverPlayedPappys event skip the how-to panel, which
                // also makes IdleState start with no input block.
                if (Bbh.PlayerProgression.HasEverHappened(BbhPlayerProgressionFsm.OneTimeEvent.HasEverPlayedPappys))
                {
                    parentFsm._HowToPanel.SetActive(false);
                }

                // Ad availability: web builds accept either Bbh.Mediabrix or an initialized
                // Bbh.Supersonic, while iOS and Android outside the editor ask the LgFyber
                // manager. The editor and other platforms stay false.
                bool testForSupersonic = false;
                if (IsWeb() || IsWebGL())
                {
                    testForSupersonic = Bbh.Mediabrix.HasAdToShow || (Bbh.Supersonic.IsInitialized && Bbh.Supersonic.CanShowAds);
                    LogError("Supersonic has an ad: " + testForSupersonic);
                }

                if (IsIos() || IsAndroid())
                {
                    if (!IsEditor())
                    {
                        testForSupersonic = LgFyber.ILgFyberManager.FyberManager.HasVideoAd;
                    }
                }

                // Routing: safari boards always go straight to the plain board. The ad offer
                // appears only for a hunt where the monster was not killed, for a player who has
                // had the HasEverPlayedPappys event, and when an ad is available. Every other case
                // goes to the plain board.
                if (parentFsm.bIsSafari)
                {
                    SwapState(new AnimatingInState());
                }
                else if (!Bbh.CurrentHunt.bKilledMonster && Bbh.PlayerProgression.HasEverHappened(BbhPlayerProgressionFsm.OneTimeEvent.HasEverPlayedPappys))
                {
                    if (testForSupersonic)
                    {
                        // The one-time hint popup is marked and saved before it is shown, so each
                        // player sees it once even if the game quits right after.
                        if (!Bbh.PlayerProgression.HasEverHappened(BbhPlayerProgressionFsm.OneTimeEvent.HasWatchedAdAfterHunt))
                        {                            
                            Bbh.PlayerProgression.SetHasHappened(BbhPlayerProgressionFsm.OneTimeEvent.HasWatchedAdAfterHunt);
                            Bbh.Server.SaveGame();

                            string title = "Ranger Sarah";
                            string description = "You can watch a short video to earn [i][44FF44]5X REWARDS[/i][-] for this hunt!";

                            string button1 = "OK";
                            string button2 = string.Empty;

                            // The popup opens alongside SelectBoardState; it does not gate the
                            // state swap below.
                            BbhCharacterPopupFsm.Create(CharacterType.Ranger01, title, description, button1, button2, 0.25f);
                        }

                        SwapState(new SelectBoardState());
                    }
                    else
                    {
                        SwapState(new AnimatingInState());
                    }
                }
                else
                {
                    SwapState(new AnimatingInState());
                }
            }
        }

        private class SelectBoardState : BaseState
        {
            /// <summary>
            /// Shows the ad-choice panel with slide-in animations on its three parts and wires the
            /// two buttons. It passes false to HideBulletsEarned on entry and true on exit.
            /// </summary>
            protected override void EnterState()
            {
                if (Bbh.huntReportFsm != null)
                {
                    Bbh.huntReportFsm.HideBulletsEarned(false);
                }

                parentFsm._SelectMainRoot.SetActive(true);

                AnimationManager.PlayAnimation(parentFsm._SelectTopRoot, BbhGuiAnimBank.Animations.Slide_Top_In);
                AnimationManager.PlayAnimation(parentFsm._SelectLeftRoot, BbhGuiAnimBank.Animations.Slide_Left_In);
                AnimationManager.PlayAnimation(parentFsm._SelectRightRoot, BbhGuiAnimBank.Animations.Slide_Right_In);

                SetClickHandler(parentFsm._SelectNormalButton, ClickedButton_Normal);
                SetClickHandler(parentFsm._SelectAdButton, ClickedButton_Ad);
            }

            /// <summary>
            /// Declining the ad leads to the plain board.
            /// </summary>
            void ClickedButton_Normal(GameObject go)
            {
                Bbh.SoundPlayer.ButtonClick();
                SwapState(new AnimatingInState());
            }

            /// <summary>
            /// Mobile platforms use the LgFyber video flow; all others use the Bbh.Supersonic flow
            /// with server verification.
            /// </summary>
            void ClickedButton_Ad(GameObject go)
            {
                Bbh.SoundPlayer.ButtonClick();

                if (IsIos() || IsAndroid())
                {
                    SwapState(new WatchAdMobileState());
                }
                else
                {                    
                    SwapState(new WatchAdState());
                }
                
            }

            /// <summary>
            /// Runs on every exit, whichever button was pressed, so the panel always slides away
            /// before the next state.
            /// </summary>
            protected override void ExitState()
            {
                AnimationManager.PlayAnimation(parentFsm._SelectTopRoot, BbhGuiAnimBank.Animations.Slide_Top_Out);
                AnimationManager.PlayAnimation(parentFsm._SelectLeftRoot, BbhGuiAnimBank.Animations.Slide_Left_Out);
                AnimationManager.PlayAnimation(parentFsm._SelectRightRoot, BbhGuiAnimBank.Animations.Slide_Right_Out);

                if (Bbh.huntReportFsm != null)
                {
                    Bbh.huntReportFsm.HideBulletsEarned(true);
                }
            }
        }

        private class AnimatingInState : BaseState
        {
            /// <summary>
            /// Hides the hunt report's bullets, then waits 0.2 s before the slide-in.
            /// </summary>
            protected override void EnterState()
            {
                if (Bbh.huntReportFsm != null)
                {
                    Bbh.huntReportFsm.HideBulletsEarned(true);
                }
                DelayFrameUpdate(0.2f);
                SetFrameUpdateHandler(BringThingsIn);
            }

            /// <summary>
            /// Clears its own handler first so the animations fire only once, then slides in the
            /// currency panel, the board and the fade, and hands control to IdleState.
            /// </summary>
            void BringThingsIn()
            {
                SetFrameUpdateHandler(null);
                AnimationManager.PlayAnimation(parentFsm._CurrencyPanel, BbhGuiAnimBank.Animations.Slide_Top_In);
                AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Slide_Bottom_In);
                AnimationManager.PlayAnimation(parentFsm._Fade, BbhGuiAnimBank.Animations.Fade_In);

                SwapState(new IdleState());
            }
        }
        #endregion

        private partial class IdleState : BaseState
        {
            /// <summary>
            /// Seconds of blocked input while the how-to panel is visible. It is set to zero when
            /// the panel was hidden in InitState.
            /// </summary>
            private float _BlockDelay = 2.5f;
            private bool bBlockInteraction = false;
            /// <summary>
            /// Counts the add-currency requests sent on Collect.
            /// </summary>
            private int _ServerReturnNeeded = 0;

            private bool bCurrencySynced = false;
            /// <summary>
            /// Server-time deadline, 15 s after Collect, after which WaitForEffectDone stops
            /// waiting for fly effects.
            /// </summary>
            private double _EffectTimeOutCount = 0.0;

            /// <summary>
            /// Item rewards found on this board, granted on Collect. Only the last opened item of
            /// each kind is kept.
            /// </summary>
            private IconData.IconInfo iconInfo;
            private GunSkinData.GunSkinInfo skinInfo;
            private GunData.GunInfo gunInfo;

            protected override void EnterState()
            {
                if (!parentFsm._HowToPanel.activeSelf)
                {
                    _BlockDelay = 0.0f;
                }

                // On first entry it blocks input for the intro and makes the player's rifle
                // current. The loop keeps overwriting, so with rifles at positions 1 and 4 the one
                // at 4 wins.
                if (!parentFsm.bHaveShownIntro)
                {
                    bBlockInteraction = true;
                    for (int i = 0; i < Bbh.CurrentPlayer.Guns.Count; i++)
                    {
                        if (GunData.GetGunById(Bbh.CurrentPlayer.Guns[i].UniqueId).GunType == GunType.Rifle)
                        {
                             Bbh.CurrentGun = Bbh.CurrentPlayer.Guns[i];
                        }
                    }
                }

                // Wires Collect and every tile; the handlers check bBlockInteraction themselves.
                SetClickHandler(parentFsm._CollectButton, ClickedButton_Collect);

                for (int i = 0; i < parentFsm._Tile_List.Count; i++)
                {
                    SetClickHandler(parentFsm._Tile_List[i], ClickedButton_Reward);
                }
            }

            /// <summary>
            /// Ignored while input is blocked. It blocks again at once, so a second tap cannot send
            /// currency twice, and then shows the transaction spinner until the currency sync
            /// arrives.
            /// </summary>
            void ClickedButton_Collect(GameObject go)
            {
                if (!bBlockInteraction)
                {
                    Bbh.ShowTransactionSpinner(true);
                    bBlockInteraction = true;
                    
                    Bbh.SoundPlayer.ButtonClick();
                    AnimationManager.PlayAnimation(GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out);
                    AnimationManager.PlayAnimation(go, BbhGuiAnimBank.Animations.ScaleDown_SuperFast);

                    // Starts every stored fly effect from its crate toward the counters.
                    for (int i = 0; i < parentFsm._EffectList.Count; i++)
                    {
                        parentFsm._EffectList[i].gameObject.SetActive(true);
                        parentFsm._EffectList[i].Barf = true;
                    }

                    for (int i = 0; i < parentFsm._EffectsToHideList.Count; i++)
                    {
                        AnimationManager.PlayAnimation(parentFsm._EffectsToHideList[i], BbhGuiAnimBank.Animations.ScaleDown_SuperFast);
                    }

                    // Item rewards are granted locally here. A skin or icon is added with value -1
                    // only if the player does not already own it.
                    if (gunInfo != null)
                    {
                        Bbh.CurrentPlayer.GiveWeapon(gunInfo.GunModel);
                    }
                    if (skinInfo != null && !Bbh.CurrentPlayer.DoOwnSkin(skinInfo))
                    {
                        Bbh.CurrentPlayer.GunSkinsOwned.Add(skinInfo.UniqueId, -1);
                    }
                    if (iconInfo != null && !Bbh.CurrentPlayer.DoOwnIcon(iconInfo))
                    {
                        Bbh.CurrentPlayer.IconsOwned.Add(iconInfo.UniqueId, -1);
                    }

                    // Cash is sent only when positive. Non-safari hunts also record it on the
                    // current hunt.
                    if (parentFsm._TotalEarned_Cash > 0)
                    {
                        if (!parentFsm.bIsSafari)
                        {
                            Bbh.CurrentHunt.CashRewarded = parentFsm._TotalEarned_Cash;
                        }

                        Bbh.Server.AddCash(parentFsm.InstanceId, parentFsm._TotalEarned_Cash, IBbhNodeServerManager.CurrencyGainReason.HuntReward, "Hunt completed cash");
                        _ServerReturnNeeded++;
                    }

                    if (parentFsm._TotalEarned_Jugs > 0)
                    {
                        if (!parentFsm.bIsSafari)
                        {
                            Bbh.CurrentHunt.JugsRewarded = parentFsm._TotalEarned_Jugs;
                        }
                        Bbh.Server.AddJugs(parentFsm.InstanceId, parentFsm._TotalEarned_Jugs, IBbhNodeServerManager.CurrencyGainReason.HuntReward, "Hunt completed jugs");
                        _ServerReturnNeeded++;

                        // On challenge hunts, where MustBeatPrimary is set, the hunt id is
                        // recorded once jugs are collected.
                        if (!parentFsm.bIsSafari && Bbh.CurrentHunt.HuntInfo.MustBeatPrimary)
                        {
                            Bbh.CurrentPlayer.JugsCollectedOnChallengeHunt.Add(Bbh.CurrentHunt.HuntInfo.UniqueId, -1);
                        }
                    }

                    // Safari runs add the won totals to lifetime metrics and to the safari
                    // progress meta. Mathf.Max keeps negative totals from lowering the lifetime
                    // figures.
                    if (parentFsm.bIsSafari)
                    {
                        Bbh.CurrentPlayer.Metrics.SafariCashEarned += Mathf.Max(0, parentFsm._TotalEarned_Cash);
                        Bbh.CurrentPlayer.Metrics.SafariJugsEarned += Mathf.Max(0, parentFsm._TotalEarned_Jugs);
                        Bbh.SafariProgressFsm.SetMeta_Collected_Cash(parentFsm._TotalEarned_Cash);
                        Bbh.SafariProgressFsm.SetMeta_Collected_Jugs(parentFsm._TotalEarned_Jugs);
                    }

                    // When nothing was sent, a currency sync is requested directly, because
                    // WaitForEffectDone will not finish without a CurrencySynchedResponse.
                    if (parentFsm._TotalEarned_Cash == 0 && parentFsm._TotalEarned_Jugs == 0)
                    {
                        Bbh.Server.SynchCurrencies();
                    }
                    
                    AddMessageHandler<BbhFsmMessages.Server.CurrencySynchedResponse>(currencySynced);

                    if (Bbh.SafariModeFsm != null)
                    {
                        Bbh.CurrentPlayer.SafariProgress.ClearLast();
                    }

                    // Labels jump to the locally summed balances rather than waiting for server
                    // values.
                    parentFsm._CashLabel.text = LgString.NumberToStringWithCommas(parentFsm._Cash);
                    parentFsm._JugsLabel.text = LgString.NumberToStringWithCommas(parentFsm._Jugs);

                    Bbh.Metrics.UserMetrics_SetCurrency();
                    Bbh.CurrentPlayer.Metrics.CurrentCash = parentFsm._Cash;
                    Bbh.CurrentPlayer.Metrics.CurrentJugs = parentFsm._Jugs;

                    Bbh.Server.SaveGame();

                    // After 1 s the state starts polling WaitForEffectDone with a 15 s server-time
                    // deadline.
                    DelayFrameUpdate(1.0f);
                    _EffectTimeOutCount = Bbh.Server.GetMostRecentServerTimestamp() + 15.0d;
                    SetFrameUpdateHandler(WaitForEffectDone);
                }
            }

            /// <summary>
            /// Marks the server round trip done and hides the spinner shown on Collect.
            /// </summary>
            void currencySynced(BbhFsmMessages.Server.CurrencySynchedResponse m)
            {
                bCurrencySynced = true;
                Bbh.ShowTransactionSpinner(false);
            }

            /// <summary>
            /// A shot needs unblocked input and at least one bullet. The tile is matched by
            /// instance id against the dictionary keys, and only a crate whose Closed child is
            /// still active can be opened, so a tile cannot be shot twice.
            /// </summary>
            void ClickedButton_Reward(GameObject go)
            {
                if (!bBlockInteraction && parentFsm._BulletsLeft > 0)
                {
                    foreach (KeyValuePair<GameObject, BbhReward> entry in parentFsm._RewardDict) 
                    {
				        if (go.GetInstanceID() == entry.Key.GetInstanceID() && entry.Value.ClosedGo.activeSelf)
                        {
                            BbhReward reward = entry.Value;
                        
                            Bbh.SoundPlayer.HuntRewardShot();
                            Bbh.SoundPlayer.WoodBreakingAudio();
                            reward.ClosedGo.SetActive(false);
                            reward.OpenGo.SetActive(true);
                            
                            parentFsm._EffectsToHideList.Add(reward.OpenGo);

                            GameObject targetEffect = null;

                            if (parentFsm.bUseGold)
                            {
                                targetEffect = GameObjectFindChild(go, "GoldExplode");
                            }
                            else
                            {
                                targetEffect = GameObjectFindChild(go, "Explode");
                            }

                            // Tilts the explosion's parent randomly. The draw is scaled by ten, so
                            // a draw of 1.5 gives a 15 degree tilt.
                            targetEffect.transform.parent.transform.localEulerAngles = new Vector3(0.0f, 0.0f, LgRandom.RandomFloat(-20.0f, 20.0f) * 10.0f);
                            AnimationManager.PlayAnimation(targetEffect, BbhGuiAnimBank.Animations.CrateExplode);

                            bool IsSpeciaItem = false;

                            GameObject effect = null;

                            switch (reward.Type)
                            {
                                case RewardType.Cash:
                                    // Cash fly count is the amount over five, clamped to between 1
                                    // and 50 and rounded up: 12 gives 2.4, so 3 coins; 3 gives 1
                                    // coin; 1000 gives 50 coins.
                                    parentFsm._TotalEarned_Cash += reward.Amount;
                                    
                                    effect = GameObjectFindChild(entry.Key, "CollectEffect_Cash");
                                    effect.GetComponent<ObjectBarfToDesitinationHelper>().Count = Mathf.CeilToInt(Mathf.Clamp(reward.Amount / 5.0f, 1.0f, 50.0f));
                                    parentFsm._EffectList.Add(effect.GetComponent<ObjectBarfToDesitinationHelper>());
                                    parentFsm._Cash += reward.Amount;
                                    break;

                                case RewardType.Jugs:
                                    // Jugs play the special-item effect, and the fly count equals
                                    // the amount clamped to between 1 and 50.
                                    IsSpeciaItem = true;

                                    parentFsm._TotalEarned_Jugs += reward.Amount;
                                    effect = GameObjectFindChild(entry.Key, "CollectEffect_Jugs");
                                    effect.GetComponent<ObjectBarfToDesitinationHelper>().Count = Mathf.Clamp(reward.Amount, 1, 50);
                                    parentFsm._EffectList.Add(effect.GetComponent<ObjectBarfToDesitinationHelper>());
                                    parentFsm._Jugs += reward.Amount;
                                    break;

                                // Guns and skins open the receive-weapon screen right away, but
                                // ownership is only granted on Collect.
                                case RewardType.Gun:
                                    IsSpeciaItem = true;
                                    gunInfo = GunData.GetGunById(reward.gunId);
                                    BbhReceiveWeaponScreenFsm.Create(gunInfo.GunModel);                    
                                    break;

                                case RewardType.Skin:
                                    IsSpeciaItem = true;
                                    skinInfo = GunSkinData.GetSkinById(reward.skinId);                                    
                                    BbhReceiveWeaponScreenFsm.Create(skinInfo.GunModel, skinInfo);
                                    break;

                                case RewardType.Icon:
                                    IsSpeciaItem = true;
                                    // Icons are only stored here and granted on Collect.
                                    iconInfo = IconData.GetIconById(reward.iconId);
                                    break;

                                default:
                                    DebugAssert(false, "Add support for this reward type: " + reward.Type);
                                    break;
                            }

                            // Spending the last bullet sets bDoneShooting, which FrameUpdate turns
                            // into the missed-rewards step.
                            parentFsm._BulletsLeft--;

                            if (parentFsm._BulletsLeft <= 0)
                            {
                                parentFsm.bDoneShooting = true;
                            }
                            
                            parentFsm._BulletLabel.text = parentFsm._BulletsLeft.ToString();

                            // Jug, gun, skin and icon crates, and any crate flagged special, get
                            // the explosion sound, the special effect and the special open
                            // animation.
                            if (IsSpeciaItem || reward.IsSpecial)
                            {
                                Bbh.SoundPlayer.Explosion();
                                reward.SpecialEffectGo.SetActive(true);
                                AnimationManager.PlayAnimation(reward.SpecialEffectGo, BbhGuiAnimBank.Animations.HuntHudModifyTimeLabel);
                                AnimationManager.PlayAnimation(go, BbhGuiAnimBank.Animations.SpecialRewardOpen);
                            }

                            // Any crate with Special text, including cash or jugs text, marks the
                            // safari progress, reports a metric event and saves immediately.
                            if (reward.IsSpecial)
                            {
                                Bbh.CurrentPlayer.SafariProgress.bGotSpecialReward = true;

                                Bbh.SafariProgressFsm.SetMeta_Collected_SpecialReward();

                                Bbh.Metrics.AddProperty("SafariId", Bbh.CurrentPlayer.SafariProgress.SafariId);
                                Bbh.Metrics.TrackEvent("Safari_CollectedSpecial");

                                Bbh.Server.SaveGame();
                            }

                            // Raises the drawing depth of later-opened crates so the newest label
                            // and icons draw above earlier ones. With four bullets, the first shot
                            // leaves 3 for an offset of 10 and the last leaves 0 for 40; with more
                            // than four bullets the early offsets are negative.
                            int depth = (4 - parentFsm._BulletsLeft) * 10;
                            reward.AmountLabel.depth += depth;

                            UISprite[] iconSprites = reward.IconRootGo.GetComponentsInChildren<UISprite>();
                            for (int i = 0; i < iconSprites.Length; i++)
                            {
                                iconSprites[i].depth += depth;

                                // GetComponentsInChildren includes the sprite itself, so a nested
                                // sprite is raised once from the outer list and again for each
                                // sprite above it that has children.
                                if (iconSprites[i].transform.childCount > 0)
                                {
                                    UISprite[] Bchild = iconSprites[i].GetComponentsInChildren<UISprite>();
                                    for (int j = 0; j < Bchild.Length; j++)
                                    {
                                        Bchild[j].depth += depth;
                                    }
                                }
                            }

                            // Stops after the matched tile, because only one tile can be clicked
                            // at a time.
                            break;
                        }
                    }
                }
            }

            /// <summary>
            /// Each frame checks, in order, the close request, the intro countdown and whether
            /// shooting is over.
            /// </summary>
            protected override void FrameUpdate()
            {
                if (parentFsm.bDoDestroyMe)
                {
                    bBlockInteraction = true;
                    SwapState(new AnimatingOutState());
                }

                // Counts down the intro block once. When it reaches zero, input opens and the
                // how-to panel fades out; a zero starting delay opens input on the first frame.
                if (!parentFsm.bHaveShownIntro && _BlockDelay >= 0.0f)
                {
                    _BlockDelay -= Time.deltaTime;

                    if (_BlockDelay <= 0)
                    {
                        parentFsm.bHaveShownIntro = true;
                        bBlockInteraction = false;
                        AnimationManager.PlayAnimation(parentFsm._HowToPanel, BbhGuiAnimBank.Animations.Fade_Out);
                    }
                }

                // Once all bullets are spent, this switches the frame handler to ShowMissedRewards
                // after 0.5 s.
                if (parentFsm.bDoneShooting && !parentFsm.bWaitingToClose)
                {
                    DelayFrameUpdate(0.5f);
                    SetFrameUpdateHandler(ShowMissedRewards);
                }
            }

            /// <summary>
            /// Polls every 0.1 s. Effects count as done when the 15 s server-time deadline has
            /// passed or every effect reports Done. The screen closes only when the currency sync
            /// has also arrived, after a further 0.25 s delay, so a missing sync keeps it polling
            /// past the deadline.
            /// </summary>
            void WaitForEffectDone()
            {
                DelayFrameUpdate(0.1f);

                bool bEffectDone = true;

                if (_EffectTimeOutCount < Bbh.Server.GetMostRecentServerTimestamp())
                {
                    bEffectDone = true;
                }
                else
                {
                    for (int i = 0; i < parentFsm._EffectList.Count; i++)
                    {
                        if (!parentFsm._EffectList[i].Done)
                        {
                            bEffectDone = false;
                            break;
                        }
                    }
                }

                if (bEffectDone && bCurrencySynced)
                {
                    SwapState(new LgFsmHelperStates.DelaySwapState(new AnimatingOutState(), 0.25f));
                }
            }
        }

        /// <summary>
        /// Mobile ad flow: shows the waiting overlay, asks the LgFyber manager to play a rewarded
        /// video, and routes on the response.
        /// </summary>
        private class WatchAdMobileState : BaseState
        {
            protected override void EnterState()
            {
                ShowBoards();

                AddMessageHandler<LgFyberManagerMessages.VideoShowResponse>(ShowVideoHandler);

                LgFyber.ILgFyberManager.FyberManager.VideoAdShow(parentFsm.InstanceId, "rewardedVideo");
            }

            private void ShowVideoHandler(LgFyber.LgFyberManagerMessages.VideoShowResponse obj)
            {
                // When the player cancels, another video is requested and CheckOfferResponse
                // answers that request with a did-not-finish popup and a return to
                // SelectBoardState, whatever the request's HasVideo says.
                if (obj.Canceled)
                {
                    // User Canceled the ad.
                    AddMessageHandler<LgFyber.LgFyberManagerMessages.VideoRequestResponse>(CheckOfferResponse);
                    LgFyber.ILgFyberManager.FyberManager.VideoAdRequest(parentFsm.InstanceId, "hunt_bonus");
                    Bbh.Metrics.TrackEvent("RewardsAdOfferMenuCanceled");
                }
                else if(!string.IsNullOrEmpty(obj.Error))
                {
                    // Some other error
                    LogError("Error showing video ad from fyber: " + obj.Error);
                    string description = "Currently no ads are available.\nPlease try again later.";

                    Bbh.BoardTransition.ShowBoardTransition(false);

                    BbhCharacterPopupFsm.Create(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), description,
                            Bbh.Strings.Lookup("OK"), string.Empty);
                    SwapState(new AnimatingInState());
                }
                else
                {
                    // User watched Ad
                    Bbh.CurrentHunt.bHaveWatchedAd = true;
                    Bbh.CurrentPlayer.Metrics.TotalFyberVideoRewards++;
                    AdSuccess();
                    MetricsManager.UserMetrics_Set("TotalFyberVideoRewards", Bbh.CurrentPlayer.Metrics.TotalFyberVideoRewards);
                    SwapState(new Show5XBoardState());
                }
            }

            /// <summary>
            /// If a requested video exists it is shown again; otherwise the no-video counter is
            /// bumped and the player gets a popup and the plain board.
            /// </summary>
            void CheckOfferHandler(LgFyberManagerMessages.VideoRequestResponse obj)
            {
                if (obj.HasVideo)
                {
                    LgFyber.ILgFyberManager.FyberManager.VideoAdShow(parentFsm.InstanceId, "rewardedVideo");
                }
                else
                {
                    Bbh.CurrentPlayer.Metrics.TotalFyberVideoRewardsNA++;
                    MetricsManager.UserMetrics_Set("TotalFyberVideoRewardsNA", Bbh.CurrentPlayer.Metrics.TotalFyberVideoRewardsNA);

                    string description = "Currently no ads are available.\nPlease try again later.";

                    Bbh.BoardTransition.ShowBoardTransition(false);

                    BbhCharacterPopupFsm.Create(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), description,
                            Bbh.Strings.Lookup("OK"), string.Empty);
                    SwapState(new AnimatingInState());
                }
            }

            void CheckOfferResponse(LgFyberManagerMessages.VideoRequestResponse obj)
            {
                string description = string.Empty;

                description = "Did not finish the ad.\nPlease try again.";

                Bbh.BoardTransition.ShowBoardTransition(false);

                BbhCharacterPopupFsm.Create(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), description,
                        Bbh.Strings.Lookup("OK"), string.Empty);

                SwapState(new SelectBoardState());
            }

            /// <summary>
            /// Covers the screen with the board transition and its waiting hint while the video
            /// plays.
            /// </summary>
            void ShowBoards()
            {
                Bbh.BoardTransition.ShowBoardTransition(true);
                Bbh.BoardTransition.SetHintLabel("Waiting for ad to finish...");
            }

            /// <summary>
            /// Applies the ad boost: parks the board 5000 units below for Show5XBoardState to slide
            /// up, multiplies every cash crate by five (120 becomes 600), then, if the
            /// EnableAdJugReward tunable is on (it defaults to true), turns one crate into a single
            /// jug.
            /// </summary>
            private void AdSuccess()
            {
                string description = string.Empty;
                parentFsm._MainRoot.transform.localPosition = new Vector3(0.0f, -5000.0f, 0.0f);

                foreach (KeyValuePair<GameObject, BbhReward> entry in parentFsm._RewardDict)
                {
                    GameObject box = entry.Key;
                    BbhReward reward = entry.Value;

                    if (reward.Type == RewardType.Cash)
                    {
                        reward.Amount *= 5;
                        GameObjectFindChild(box, "Label").GetComponent<UILabel>().text = LgString.NumberToStringWithCommas(reward.Amount);
                    }
                }

                if (Bbh.GameTunables.TryGetValue<bool>("EnableAdJugReward", true))
                {
                    // Picks a list position and, if that reward is already jugs, moves to the next
                    // position, or to 5 from positions 0 or 8. For example, a jug at 3 becomes
                    // position 4. The new position is not rechecked, and positions up to 8 are
                    // read, so this expects a full nine-reward board.
                    int index = LgRandom.RandomInt(0, 8);
                    BbhReward reward2 = null;

                    if (parentFsm._Reward_List[index].Type != RewardType.Jugs)
                    {
                        reward2 = parentFsm._Reward_List[index];
                    }
                    else
                    {
                        if (index == 0 || index == 8)
                        {
                            index = 5;
                        }
                        else
                        {
                            index++;
                        }

                        reward2 = parentFsm._Reward_List[index];
                    }

                    // Finds the chosen reward's tile by UniqueId, sets it to 1 jug and swaps the
                    // cash icon for the jug icon. A cash crate picked here loses its boosted
                    // amount.
                    foreach (KeyValuePair<GameObject, BbhReward> entry in parentFsm._RewardDict)
                    {
                        if (entry.Value.UniqueId == reward2.UniqueId)
                        {
                            GameObject box = entry.Key;
                            reward2.Amount = 1;
                            reward2.Type = RewardType.Jugs;
                            GameObjectFindChild(box, "Icon_Cash").SetActive(false);
                            GameObjectFindChild(box, "Icon_Jug").SetActive(true);
                            GameObjectFindChild(box, "Label").GetComponent<UILabel>().text = LgString.NumberToStringWithCommas(reward2.Amount);

                            break;
                        }
                    }
                }

                description = Bbh.Strings.Lookup("ST_RANGERSARAH_VIDEO1");

                Bbh.BoardTransition.ShowBoardTransition(false);
                BbhCharacterPopupFsm.Create(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), description, Bbh.Strings.Lookup("OK"), string.Empty);
            }
        }

        /// <summary>
        /// Bbh.Supersonic ad flow. Success is confirmed by asking the server for a per-user counter
        /// before and after the ad and checking that it rose, with an elapsed-time fallback when
        /// the counter never confirms.
        /// </summary>
        private class WatchAdState : BaseState
        {
            // Used to track if we were able to successfully watch the ad.
            private bool bSuccessfullyWatchedAd = false;
            private bool bAdStarted = false;
            private bool bAdFinished = false;
            private bool bRecordedAdCountBefore = false;
            /// <summary>
            /// Counter value returned by the first server reply.
            /// </summary>
            private int adCount_Before = 0;
            private int adCount_After = 0;
            /// <summary>
            /// Set once an outcome popup is shown, so CheckFinishedAdReturn acts only once.
            /// </summary>
            private bool bWaitingOnFinalDialog = false;
            private bool bDelayAskingForAfterCount = false;
            private bool bAskedForAfterCount = false;
            private float delayTimeBeforeAfterCount = 0.0f;
            /// <summary>
            /// Seconds of after-ad polling allowed, counted down only once the ad has closed and
            /// the before value is known.
            /// </summary>
            private float limitToGetAdCount = 5.0f;
            /// <summary>
            /// Number of after-ad counter replies received.
            /// </summary>
            private int requestCount = 0;
            /// <summary>
            /// Epoch seconds at state entry, used for the 2 s cancel check and the 20 s fallback.
            /// </summary>
            private double startAd_SystemTime = 0;

            /// <summary>
            /// Single-field query naming the server counter to read.
            /// </summary>
            private LgJsonArray<string> _AdQuery = LgJsonNode.Create<LgJsonArray<string>>(LgJsonNode.Permissions.Read);

            protected override void EnterState()
            {
                startAd_SystemTime = LgDateTime.GetSecondsFromEpoch();
                _AdQuery.Add("super_HuntBonus");

                // Requests the before value first; the first reply to arrive is recorded as that
                // value.
                AskForAdCount();

                AddMessageHandler<BbhFsmMessages.Server.GetUserFieldsResponse>(userResponse);
                AddMessageHandler<BbhFsmMessages.Supersonic.ClosedAd>(AdHandler);
                AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(PopupCloseHandler);

                // If the ad can play, the waiting overlay goes up and the video starts. Otherwise
                // only a popup is shown, and closing it leaves the state because no success was
                // recorded.
                if (Bbh.Supersonic.IsInitialized && Bbh.Supersonic.CanShowAds)
                {
                    bAdStarted = true;
                    Bbh.BoardTransition.ShowBoardTransition(true);
                    Bbh.BoardTransition.SetHintLabel("Waiting for ad to finish...");
                    Bbh.Supersonic.ShowVideoAd();
                }
                else
                {   
                    // No ad available. Tell user.
                    string description = Bbh.Strings.Lookup("ST_RANGERSARAH_VIDEO2");

                    BbhCharacterPopupFsm.Create(
                        CharacterType.Ranger01,
                        Bbh.Strings.Lookup("TITLE_RANGERSARAH"),
                        description,
                        Bbh.Strings.Lookup("OK"),
                        string.Empty);
                }
            }

            /// <summary>
            /// The first reply sets the before value and later replies set the after value. A rise
            /// means success: before 7 and after 8 succeeds, while 7 and 7 keeps polling.
            /// </summary>
            void userResponse(BbhFsmMessages.Server.GetUserFieldsResponse m)
            {
                if(!bRecordedAdCountBefore)
                {
                    bRecordedAdCountBefore = true;
                    adCount_Before = m.GetValue<int>(_AdQuery[0], 0);                
                }
                else
                {
                    adCount_After = m.GetValue<int>(_AdQuery[0], 0);
                    requestCount++;
                }

                if (adCount_After > adCount_Before)
                {
                    bSuccessfullyWatchedAd = true;
                }
            }

            /// <summary>
            /// Reacts only when a character popup closes. Success leads to the boosted board, and
            /// non-safari hunts mark the ad as watched. Otherwise the state is left, and ExitState
            /// then returns to SelectBoardState.
            /// </summary>
            void PopupCloseHandler(BbhFsmMessages.Gui.ScreenClosed m)
            {
                if(m.ScreenName == LgObject.GetDefaultName<BbhCharacterPopupFsm>())
                {
                    if(bSuccessfullyWatchedAd)
                    {
                        if (!parentFsm.bIsSafari)
                        {
                            Bbh.CurrentHunt.bHaveWatchedAd = true;
                        }
                        Bbh.CurrentPlayer.Metrics.TotalSuperSonicAds++;
                        MetricsManager.UserMetrics_Set("TotalSuperSonicAds", Bbh.CurrentPlayer.Metrics.TotalSuperSonicAds);

                        SwapState(new Show5XBoardState());
                    }  
                    else
                    {
                        SwapState(null);
                    }
                }
            }

            /// <summary>
            /// Handles the ad-closed message once by removing its own handler. An ad closed within
            /// 2 s of state entry counts as canceled right away; a later close starts the counter
            /// polling.
            /// </summary>
            void AdHandler(BbhFsmMessages.Supersonic.ClosedAd m)
            {
                RemoveMessageHandler<BbhFsmMessages.Supersonic.ClosedAd>();
                bAdFinished = true;

                // User canceled ad
                if (LgDateTime.GetSecondsFromEpoch() - startAd_SystemTime > 2.0d)
                {
                    bDelayAskingForAfterCount = true;
                }
                else
                {
                    bSuccessfullyWatchedAd = false;
                    ShowCanceled();
                }
            }

            /// <summary>
            /// Spends the 5 s polling budget only after the ad has closed and the before value is
            /// known. While success is unconfirmed it asks the server for the counter once per
            /// second.
            /// </summary>
            protected override void FrameUpdate()
            {
                if (bAdFinished && bRecordedAdCountBefore)
                {
                    limitToGetAdCount -= Time.deltaTime;
                }
                CheckFinishedAdReturn();

                if (!bSuccessfullyWatchedAd && bDelayAskingForAfterCount && bRecordedAdCountBefore)
                {
                    delayTimeBeforeAfterCount += Time.deltaTime;
                    if (delayTimeBeforeAfterCount > 1.0f)
                    {
                        delayTimeBeforeAfterCount = 0.0f;
                        bDelayAskingForAfterCount = true;
                        bAskedForAfterCount = true;
                        AskForAdCount();
                    }
                }
            }

            private void AskForAdCount()
            {
                Bbh.Server.GetUserFields(parentFsm.InstanceId, _AdQuery);
            }

            /// <summary>
            /// On confirmed success it applies the same boost as the mobile flow and shows the
            /// reward popup, whose closing leads to Show5XBoardState. If the budget runs out or
            /// more than four replies arrive without success, elapsed time decides: at least 20 s
            /// since entry counts as a win, and the boost is applied on the next frame; otherwise
            /// the cancel popup is shown.
            /// </summary>
            void CheckFinishedAdReturn()
            {
                if (!bWaitingOnFinalDialog)
                {
                    if (bSuccessfullyWatchedAd)
                    {
                        bWaitingOnFinalDialog = true;
                        string description = string.Empty;

                        parentFsm._MainRoot.transform.localPosition = new Vector3(0.0f, -5000.0f, 0.0f);

                        foreach (KeyValuePair<GameObject, BbhReward> entry in parentFsm._RewardDict)
                        {
                            GameObject box = entry.Key;
                            BbhReward reward = entry.Value;

                            if (reward.Type == RewardType.Cash)
                            {
                                reward.Amount *= 5;
                                GameObjectFindChild(box, "Label").GetComponent<UILabel>().text = LgString.NumberToStringWithCommas(reward.Amount);
                            }
                        }

                        if (Bbh.GameTunables.TryGetValue<bool>("EnableAdJugReward", true))
                        {
                            int index = LgRandom.RandomInt(0, 8);
                            BbhReward reward2 = null;

                            if (parentFsm._Reward_List[index].Type != RewardType.Jugs)
                            {
                                reward2 = parentFsm._Reward_List[index];
                            }
                            else
                            {
                                if (index == 0 || index == 8)
                                {
                                    index = 5;
                                }
                                else
                                {
                                    index++;
                                }

                                reward2 = parentFsm._Reward_List[index];
                            }

                            foreach (KeyValuePair<GameObject, BbhReward> entry in parentFsm._RewardDict)
                            {
                                if (entry.Value.UniqueId == reward2.UniqueId)
                                {
                                    GameObject box = entry.Key;
                                    reward2.Amount = 1;
                                    reward2.Type = RewardType.Jugs;
                                    GameObjectFindChild(box, "Icon_Cash").SetActive(false);
                                    GameObjectFindChild(box, "Icon_Jug").SetActive(true);
                                    GameObjectFindChild(box, "Label").GetComponent<UILabel>().text = LgString.NumberToStringWithCommas(reward2.Amount);

                                    break;
                                }
                            }
                        }

                        description = Bbh.Strings.Lookup("ST_RANGERSARAH_VIDEO1");

                        Bbh.BoardTransition.ShowBoardTransition(false);
                        BbhCharacterPopupFsm.Create(CharacterType.Ranger01,
                                Bbh.Strings.Lookup("TITLE_RANGERSARAH"), description, Bbh.Strings.Lookup("OK"), string.Empty);
                    }
                    if (limitToGetAdCount < 0 || requestCount > 4)
                    {
                        //check to see if we let user watch ad the required time.
                        if (LgDateTime.GetSecondsFromEpoch() - startAd_SystemTime >= 20.0d)
                        {
                            bSuccessfullyWatchedAd = true;//default to victory
                            if (Bbh.GameTunables.TryGetValue<bool>("SendReport_5xAd_SafetyNet", true))
                            {
                                Bbh.Metrics.TrackEvent("5xAd_SafetyNet");
                            }
                        }
                        else
                        {
                            bWaitingOnFinalDialog = true;
                            ShowCanceled();
                        }
                    }
                }
            }

            /// <summary>
            /// Reports the cancel and shows the did-not-finish popup. Because success stays false,
            /// closing the popup leaves the state and ExitState returns to SelectBoardState.
            /// </summary>
            private void ShowCanceled()
            {
                Bbh.Metrics.TrackEvent("RewardsAdOfferMenuCanceled");
                string description = string.Empty;

                description = "Did not finish the ad.\nPlease try again.";

                Bbh.BoardTransition.ShowBoardTransition(false);

                BbhCharacterPopupFsm.Create(CharacterType.Ranger01,
                        Bbh.Strings.Lookup("TITLE_RANGERSARAH"), description, Bbh.Strings.Lookup("OK"), string.Empty);
            }

            /// <summary>
            /// Any exit without confirmed success sends the player back to the ad-choice panel.
            /// </summary>
            protected override void ExitState()
            {
                // If we didn't watch the add go back to the select screend. 
                if (!bSuccessfullyWatchedAd)
                {
                    SwapState(new BbhHuntRewardScreenFsm.SelectBoardState());
                }
            }
        }
        /// <summary>
        /// Boosted board reveal: after 0.3 s the board slides in, then every 0.25 s one tile's
        /// closed crate switches to its gold icon in tile order. After the ninth tile it enters
        /// IdleState, about 2.25 s of gilding in all.
        /// </summary>
        private class Show5XBoardState : BaseState
        {
            /// <summary>
            /// Next tile to gild, advancing once per frame-update tick.
            /// </summary>
            private int currentIndex = 0;

            protected override void EnterState()
            {
                // Replaces the title and shows the ad-bonus marker.
                parentFsm._TitleLabel.text = "Reward Board";
                parentFsm.bDidWatchAd = true;
                parentFsm._AdBonus.SetActive(true);

                DelayFrameUpdate(0.3f);
                SetFrameUpdateHandler(BringBoardUp);
            }

            /// <summary>
            /// Plays the same slide-in as AnimatingInState, then waits 0.5 s before the first crate
            /// turns.
            /// </summary>
            void BringBoardUp()
            {
                AnimationManager.PlayAnimation(parentFsm._CurrencyPanel, BbhGuiAnimBank.Animations.Slide_Top_In);
                AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Slide_Bottom_In);
                AnimationManager.PlayAnimation(parentFsm._Fade, BbhGuiAnimBank.Animations.Fade_In);

                DelayFrameUpdate(0.5f);
                SetFrameUpdateHandler(AnimateEachItem);
            }

            /// <summary>
            /// Each call delays the next by 0.25 s, gilds one crate with a bounce and a sound, and
            /// leaves once every tile is done.
            /// </summary>
            void AnimateEachItem()
            {
                Bbh.SoundPlayer.AnimateCratesTurningGold();
                DelayFrameUpdate(0.25f);

                GameObject box = parentFsm._Tile_List[currentIndex];

                GameObject closed = LgBaseClass.GameObjectFindChild(box, "Closed");
                LgBaseClass.GameObjectFindChild(closed, "Icon").SetActive(false);
                LgBaseClass.GameObjectFindChild(closed, "GoldIcon").SetActive(true);

                AnimationManager.PlayAnimation(box, BbhGuiAnimBank.Animations.ScoreLabelBounce);

                currentIndex++;

                if (currentIndex >= parentFsm._Tile_List.Count)
                {
                    Leave();
                }
            }

            void Leave()
            {
                SwapState(new IdleState());
            }
        }

        /// <summary>
        /// Slides the currency panel and board away, fades out, and destroys the screen once the
        /// fade and board animations have stopped.
        /// </summary>
        private class AnimatingOutState : BaseState
        {
            protected override void EnterState()
            {
                base.EnterState();

                AnimationManager.PlayAnimation(parentFsm._CurrencyPanel, BbhGuiAnimBank.Animations.Slide_Top_Out);
                AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Slide_Bottom_Out, true);
                AnimationManager.PlayAnimation(parentFsm._Fade, BbhGuiAnimBank.Animations.Fade_Out, true);

                DelayFrameUpdate(0.01f);
                SetFrameUpdateHandler(WaitOnAnimation);
            }

            /// <summary>
            /// Polled from the first frame after 0.01 s. The handler is cleared before Destroy so
            /// teardown happens only once.
            /// </summary>
            void WaitOnAnimation()
            {
                if (!parentFsm._Fade.GetComponent<Animation>().isPlaying &&
                    !parentFsm._MainRoot.GetComponent<Animation>().isPlaying)
                {
                    SetFrameUpdateHandler(null);
                    parentFsm.Destroy();
                }
            }
        }
    }
}
