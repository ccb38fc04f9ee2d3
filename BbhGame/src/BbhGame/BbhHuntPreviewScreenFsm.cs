/*
 * Runs the pre-hunt preview screen as a finite state machine. It loads and lays out the UI, fills
 * the three powerup slots from the player's last selection, and puts an animal model on show.
 * Control moves from InitState to AnimatingInState to IdleState, and ends in AnimatingOutState,
 * which destroys the machine. IdleState can branch to OpenWeaponState, and AnimatingInState's exit
 * can branch to WeaponUpgradeTutorialState; both of these return to a new IdleState. The nested
 * states share their data through fields on the outer machine (parentFsm): UI references, the slot
 * selections and the running cost total. Closing broadcasts a ScreenClosed message carrying
 * bCanceled, and the store and gun-store screens are heard back through the same message type.
 */
using UnityEngine;
using System.Collections.Generic;
using BelviMex;
using static BelviMex.LgFsmHelperStates;
using BelviMex.CoreClasses;

namespace BbhGame
{
    /// <summary>
    /// The instance is kept in Bbh.HuntPreviewFsm while the screen is open, and Destroy clears that
    /// reference again. All widgets are found by numeric UID in InitState, so every field below is
    /// null until that state has run.
    /// </summary>
    public class BbhHuntPreviewScreenFsm : LgFsm
    {
        /// <summary>
        /// True when a safari mode machine existed at init. It hides the stars, disables the
        /// leaderboard, and replaces the title with the safari hunt number.
        /// </summary>
        private bool _bSafari;
        public HuntData.HuntInfo _HuntInfo;
        /// <summary>
        /// Helper machine built in AnimatingInState with this screen as its parent; Destroy tears
        /// it down with DestroySafe when it was ever created.
        /// </summary>
        private HuntPreviewHelperFsm _HelperFsm;
        /// <summary>
        /// Set from outside by CloseThisScreen; IdleState.FrameUpdate polls it and, when true,
        /// skips the delay and swaps straight to AnimatingOutState.
        /// </summary>
        private bool bDoDestroyMe;
        /// <summary>
        /// Sent in the ScreenClosed broadcast from Destroy. The close button sets it true and the
        /// weapon button sets it false, while the Start path and CloseThisScreen leave it as it was
        /// (false by default).
        /// </summary>
        private bool bCanceled;
        private GameObject _MainPrefab;
        private GameObject _MainRoot;
        private GameObject _Fade;
        private GameObject _CloseButton;
        private GameObject _StartButton;
        private GameObject _WeaponButton;
        private GameObject _WeaponUnderPowered;
        private GameObject _WeaponTutorial;
        private UILabel _TitleLabel;
        private GameObject _ScrollButton_Left;
        private GameObject _ScrollButton_Right;
        private GameObject _Objectives_Root;
        private GameObject _Objectives_PrimaryRoot;
        private UILabel _Objectives_PrimaryLabel;
        private GameObject _Objectives_SecondaryRoot;
        private UILabel _Objectives_SecondaryLabel;
        private GameObject _Objectives_SpecialRoot;
        private UILabel _Objectives_SpecialLabel;
        private UISprite _Objectives_Bg;
        private UILabel _Powerup_TotalLabel;
        /// <summary>
        /// Running sum of the costs of the filled slots, recomputed by SetPowerupTotal. Start
        /// compares it with Bbh.Server.Cash, and the store-closed handler rechecks it.
        /// </summary>
        private int _Powerup_TotalCost;
        private GameObject _Powerups_Scrollview;
        private GameObject _Powerups_Template;
        private LgGameObjectPool _Powerups_Pool;
        private GameObject _Powerup_Slot1;
        private GameObject _Powerup_Slot2;
        private GameObject _Powerup_Slot3;
        /// <summary>
        /// The three slot infos are the single record of the current selection; null means the slot
        /// is empty. The slot GameObjects only mirror these fields visually.
        /// </summary>
        private PowerupData.PowerupInfo _Powerup_Slot1_Info;
        private PowerupData.PowerupInfo _Powerup_Slot2_Info;
        private PowerupData.PowerupInfo _Powerup_Slot3_Info;
        public GameObject _AnimalSpot;
        public GameObject _AnimalGo;
        /// <summary>
        /// Stored on the outer machine rather than a state, so the move-up animation of the animal
        /// spot plays once even if StartAnims runs again.
        /// </summary>
        public bool _bPlayingAnimalAnim;
        /// <summary>
        /// Also held on the outer machine, so the objectives panel fades in once per screen even
        /// though IdleState is re-entered after the gun store closes.
        /// </summary>
        public bool _bHaveshownObjective;
        /// <summary>
        /// Monster buck status for this hunt's area, read in InitState. A hunt counts as the
        /// monster buck hunt when the status is active, its spawn location equals this hunt's
        /// UniqueId, and no safari machine exists.
        /// </summary>
        public BbhAreaUpdaterFsm.MonsterBuckSpawnData _SData;
        /// <summary>
        /// The three idle settings are chosen by BringInAnimal from the trophy base type. Their
        /// clip names are also used to strip the clips already on the prefab.
        /// </summary>
        public BelviMex.AnimationManager.LgAnimationBank.AnimationSettings _Idle_01;
        public BelviMex.AnimationManager.LgAnimationBank.AnimationSettings _Idle_02;
        public BelviMex.AnimationManager.LgAnimationBank.AnimationSettings _Idle_03;
        private GameObject _Popup_Root;
        private UILabel _Popup_TitleLabel;
        private UILabel _Popup_DescriptionLabel;
        private UILabel _Popup_CostLabel;
        private UISprite _Popup_Bg;
        /// <summary>
        /// Set in AnimatingInState.ExitState for the monster buck hunt. Start then shows a one-time
        /// warning if no powerup is chosen, and clears the flag so a second Start press goes ahead.
        /// </summary>
        private bool bShowPowerupWarningForMonster;
        /// <summary>
        /// True only when the hunt's MustBeatPrimary is set, Facebook is enabled and the screen
        /// isn't in safari mode; it widens the window and adds " Tournament" to the title.
        /// </summary>
        private bool bShowLeaderboard;
        private GameObject _Leaderboard_Root;
        private GameObject _MainWindow;
        private GameObject _PowerupRoot;
        private GameObject _ObjectiveOffset;
        private UIScrollBar _Powerup_Scrollbar;
        private GameObject _Stars_1;
        private GameObject _Stars_2;
        private GameObject _Stars_3;
        private GameObject _HealthBar;
        private GameObject _CurrencyRoot;
        private UILabel _CurrencyLabelCash;
        private UILabel _CurrencyLabelJug;
        private UILabel _BestScoreLabel;
        /// <summary>
        /// Maps each powerup info to its pooled list item, covering both owned and display-only
        /// items. Dictionary.Add throws if the same info object is added twice, and hover and click
        /// handlers find their entry by comparing instance IDs.
        /// </summary>
        private Dictionary<PowerupData.PowerupInfo, GameObject> _PowerupDict = new Dictionary<PowerupData.PowerupInfo, GameObject>();
        /// <summary>
        /// With the leaderboard shown, the main window grows from 775 to 900 wide (125 more), and
        /// the powerup root moves right from x 175 to x 315.
        /// </summary>
        private int _MainWindowSize_WithLeaderboard = 900;
        private int _MainWindowSize_NoLeaderboard = 775;
        private int _PowerupRootXpos_WithLeaderboard = 315;
        private int _PowerupRootXpos_NoLeaderboard = 175;

        /// <summary>
        /// Private, so screens are made through Create. Swapping to InitState at construction
        /// starts the load and layout straight away.
        /// </summary>
        private BbhHuntPreviewScreenFsm(HuntData.HuntInfo hInfo)
        {
            _HuntInfo = hInfo;
            SwapState(new InitState());
        }

        /// <summary>
        /// Singleton guard: if a preview is already open, the existing instance is returned and
        /// hInfo is ignored, so a second Create with another hunt shows the old hunt.
        /// </summary>
        public static BbhHuntPreviewScreenFsm Create(HuntData.HuntInfo hInfo)
        {
            if (Bbh.HuntPreviewFsm == null)
            {
                Bbh.HuntPreviewFsm = new BbhHuntPreviewScreenFsm(hInfo);
            }
            return Bbh.HuntPreviewFsm;
        }

        /// <summary>
        /// Only raises a flag; the actual teardown happens on IdleState's next FrameUpdate through
        /// AnimatingOutState, so a call made in another state waits until IdleState runs.
        /// </summary>
        public void CloseThisScreen()
        {
            bDoDestroyMe = true;
        }

        /// <summary>
        /// Teardown order matters: the helper machine and the prefab go first, the singleton
        /// reference is cleared so Create can build a new screen, and ScreenClosed is broadcast
        /// last so that listeners see this screen as gone.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            if (_HelperFsm != null)
            {
                _HelperFsm.DestroySafe();
            }
            // Destroying the instantiated prefab root takes every found widget with it, which
            // makes the cached GameObject fields unusable after this point.
            UnityEngine.Object.Destroy(_MainPrefab);
            AssetManager.NotifyAssetsDeleted();
            Bbh.HuntPreviewFsm = null;
            if (_Powerups_Pool != null)
            {
                _Powerups_Pool.Destroy();
            }
            // Listeners tell screens apart by the default name of the machine type; this screen
            // filters BbhStoreScreenFsm and BbhGunStoreFsm closes the same way.
            BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(LgObject.GetDefaultName<BbhHuntPreviewScreenFsm>(), bCanceled), false);
        }

        #region BaseState
        /// <summary>
        /// Holds helpers shared by every state. Each one reads and writes the outer machine's
        /// fields through parentFsm instead of keeping its own copy.
        /// </summary>
        private class BaseState : LgNguiFsmState<BbhHuntPreviewScreenFsm>
        {
            /// <summary>
            /// The warning is shown only when the area id is exactly "Area_0005" and the primary
            /// weapon id is exactly "Rifle_Basic"; any other pairing hides it. IdleState calls this
            /// again on entry, so an upgrade made in the gun store clears it on return.
            /// </summary>
            protected void CheckIfUnderpowered()
            {
                parentFsm._WeaponUnderPowered.SetActive(
                    (parentFsm._HuntInfo.GetAreaInfo().UniqueId == "Area_0005" &&
                    Bbh.CurrentPlayer.PrimaryWeaponId == "Rifle_Basic"));//lvl 1 hack
            }

            /// <summary>
            /// Reads cash and jug balances from Bbh.Server and formats them with thousands
            /// separators, for example 12345 becomes "12,345". The line count is capped at one so a
            /// long number doesn't wrap. Leave calls it again so the balance shows the spend.
            /// </summary>
            protected void SetCurrencyLabels()
            {
                parentFsm._CurrencyLabelCash.text = LgString.NumberToStringWithCommas(Bbh.Server.Cash);
                parentFsm._CurrencyLabelJug.text = LgString.NumberToStringWithCommas(Bbh.Server.Jugs);
                parentFsm._CurrencyLabelCash.maxLineCount = 1;
                parentFsm._CurrencyLabelJug.maxLineCount = 1;
            }
            
            /// <summary>
            /// Sums the costs of the non-null slots; for example, slot costs of 500, empty and 1200
            /// give a total of 1700. When the total label isn't found, the total isn't recomputed
            /// either.
            /// </summary>
            protected void SetPowerupTotal()
            {
                if (parentFsm._Powerup_TotalLabel != null)
                {
                    // The total is reset before summing, so removing a slot lowers it correctly
                    // rather than adding onto the old value.
                    parentFsm._Powerup_TotalCost = 0;
                    if (parentFsm._Powerup_Slot1_Info != null)
                        parentFsm._Powerup_TotalCost += parentFsm._Powerup_Slot1_Info.GetCost();
                    if (parentFsm._Powerup_Slot2_Info != null)
                        parentFsm._Powerup_TotalCost += parentFsm._Powerup_Slot2_Info.GetCost();
                    if (parentFsm._Powerup_Slot3_Info != null)
                        parentFsm._Powerup_TotalCost += parentFsm._Powerup_Slot3_Info.GetCost();

                    parentFsm._Powerup_TotalLabel.text = "Total cost: " + LgString.NumberToStringWithCommas(parentFsm._Powerup_TotalCost);
                }
            }
        }
        #endregion
        
        #region InitState
        /// <summary>
        /// Builds the whole screen in one EnterState: it loads the prefab, caches widgets by UID,
        /// fills text, objectives, powerups and the animal, and then hands off to AnimatingInState.
        /// </summary>
        private class InitState : BaseState
        {
            protected override void EnterState()
            {
                base.EnterState();
                // The HuntPreview prefab is loaded from the GuiMainBundle asset bundle, instanced,
                // and placed under the shared UI screen root with its local transform reset so the
                // prefab layout is kept.
                Object prefab = AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "HuntPreview", typeof(GameObject));
                GameObject instancedPrefab = AssetManager.InstantiatePrefab(prefab);
                instancedPrefab.transform.parent = BbhMainFsm._UiScreenRoot.transform;
                instancedPrefab.transform.localPosition = Vector3.zero;
                instancedPrefab.transform.localRotation = Quaternion.identity;
                instancedPrefab.transform.localScale = Vector3.one;

                // Safari mode is decided once here from whether Bbh.SafariModeFsm exists, and
                // later branches reuse this stored value.
                parentFsm._bSafari = (Bbh.SafariModeFsm != null);

                parentFsm._MainPrefab = AssetManager.FindGameObjectByUID(1428515968);
                parentFsm._MainRoot = AssetManager.FindGameObjectByUID(1428515969);
                // The main window starts 3000 units below view and the fade at alpha 0; StartAnims
                // later slides and fades them in.
                parentFsm._MainRoot.transform.localPosition = new Vector3(0f, -3000f, 0f);
                parentFsm._Fade = AssetManager.FindGameObjectByUID(1428515970);
                parentFsm._Fade.GetComponent<AnimatedAlpha>().alpha = 0f;
                parentFsm._CloseButton = AssetManager.FindGameObjectByUID(1428515972);
                
                // Leaderboard visibility is a first guess here; the safari check below can still
                // turn it off before the layout is applied.
                parentFsm.bShowLeaderboard = parentFsm._HuntInfo.MustBeatPrimary && Bbh.bFacebookEnabled;
                parentFsm._Leaderboard_Root = AssetManager.FindGameObjectByUID(1432053115);
                parentFsm._MainWindow = AssetManager.FindGameObjectByUID(1432053116);
                parentFsm._PowerupRoot = AssetManager.FindGameObjectByUID(1432053117);
                parentFsm._ObjectiveOffset = AssetManager.FindGameObjectByUID(1432054180);

                //cash
                parentFsm._CurrencyRoot = AssetManager.FindGameObjectByUID(1439266812);
                // The currency bar is filled with values but kept hidden unless a hunt mode
                // machine exists.
                parentFsm._CurrencyRoot.SetActive(false);
                parentFsm._CurrencyLabelCash = AssetManager.FindGameObjectByUID(1439266815).GetComponent<UILabel>();
                parentFsm._CurrencyLabelJug = AssetManager.FindGameObjectByUID(1439266816).GetComponent<UILabel>();
                SetCurrencyLabels();

                if (Bbh.HuntModeFsm != null)
                {
                    parentFsm._CurrencyRoot.SetActive(true);
                }
                
                //Safari special case
                if (parentFsm._bSafari)
                {
                    // Safari overrides the tournament rule, so no safari preview gets the
                    // leaderboard layout or the " Tournament" title suffix.
                    parentFsm.bShowLeaderboard = false;
                }
                
                //best score
                parentFsm._BestScoreLabel = AssetManager.FindGameObjectByUID(1439267442).GetComponent<UILabel>();
                int bestScore = Bbh.CurrentPlayer.HuntProgress.BestScores.GetScoreForHunt(parentFsm._HuntInfo.UniqueId);
                
                // A best score of 0 or below counts as "no score yet" and blanks the label instead
                // of showing "Best Score: 0".
                if(bestScore > 0)
                    parentFsm._BestScoreLabel.text = "Best Score: " + LgString.NumberToStringWithCommas(bestScore);
                else
                    parentFsm._BestScoreLabel.text = string.Empty;

                
                parentFsm._StartButton = AssetManager.FindGameObjectByUID(1428515974);
                parentFsm._WeaponButton = AssetManager.FindGameObjectByUID(1428515973);
                parentFsm._WeaponUnderPowered = AssetManager.FindGameObjectByUID(1430328966);
                parentFsm._WeaponUnderPowered.SetActive(false);
                parentFsm._WeaponUnderPowered.transform.localPosition = new Vector3(0f, 70f, 0f);
                parentFsm._WeaponTutorial = AssetManager.FindGameObjectByUID(1431456149);
                parentFsm._WeaponTutorial.SetActive(false);
                // The title falls back to the area name when the hunt has no DisplayName. Dev
                // users also get the hunt id appended in NGUI red colour tags. In safari mode
                // everything is replaced by "Safari Hunt N", where N is CurrentHuntIndex + 1, so
                // index 0 shows "Safari Hunt 1".
                parentFsm._TitleLabel = AssetManager.FindGameObjectByUID(1428515971).GetComponent<UILabel>();
                //Title
                    if(string.IsNullOrEmpty(parentFsm._HuntInfo.DisplayName))
                    {
                        parentFsm._TitleLabel.text = parentFsm._HuntInfo.GetAreaInfo().Name; 
                        if(Bbh.bIsDevUser)
                            parentFsm._TitleLabel.text = parentFsm._HuntInfo.GetAreaInfo().Name + "[FF2222] - " + parentFsm._HuntInfo.UniqueId + "[-]"; 
                    }
                    else
                        parentFsm._TitleLabel.text = parentFsm._HuntInfo.DisplayName; 

                    if (parentFsm._bSafari)
                        parentFsm._TitleLabel.text = "Safari Hunt " + (Bbh.CurrentPlayer.SafariProgress.CurrentHuntIndex + 1);

                parentFsm._ScrollButton_Left = AssetManager.FindGameObjectByUID(1434136517);
                parentFsm._ScrollButton_Right = AssetManager.FindGameObjectByUID(1434136518);
                
                parentFsm._Powerup_Scrollbar = AssetManager.FindGameObjectByUID(1432058368).GetComponent<UIScrollBar>();
                parentFsm._Powerup_TotalLabel = AssetManager.FindGameObjectByUID(1430328967).GetComponent<UILabel>();
                parentFsm._Powerups_Scrollview = AssetManager.FindGameObjectByUID(1428515980);
                parentFsm._Powerups_Template = AssetManager.FindGameObjectByUID(1428515981);
                // The pool instances the template for the list items; SetupPowerups draws one
                // element per shown powerup, and Destroy frees the pool.
                parentFsm._Powerups_Pool = new LgGameObjectPool("_Powerups_Pool", parentFsm._Powerups_Template, false, 20, 20);
                parentFsm._Powerup_Slot1 = AssetManager.FindGameObjectByUID(1428515977);
                parentFsm._Powerup_Slot2 = AssetManager.FindGameObjectByUID(1428515978);
                parentFsm._Powerup_Slot3 = AssetManager.FindGameObjectByUID(1428515979);

                // The slots start empty: their IconRoot is hidden until SetupPowerups or a click
                // fills them.
                LgBaseClass.GameObjectFindChild(parentFsm._Powerup_Slot1, "IconRoot").SetActive(false);
                LgBaseClass.GameObjectFindChild(parentFsm._Powerup_Slot2, "IconRoot").SetActive(false);
                LgBaseClass.GameObjectFindChild(parentFsm._Powerup_Slot3, "IconRoot").SetActive(false);

                parentFsm._Stars_1 = AssetManager.FindGameObjectByUID(1432139616);
                parentFsm._Stars_2 = AssetManager.FindGameObjectByUID(1432139617);
                parentFsm._Stars_3 = AssetManager.FindGameObjectByUID(1432139618);
                // Stars are shown only outside safari and only once a one-star completion exists.
                // The highest earned tier wins, so a three-star hunt shows _Stars_3 alone and
                // never several star rows.
                if (parentFsm._bSafari == false)
                {
                    if (Bbh.CurrentPlayer.HuntProgress.HasCompletedOneStarHunt(parentFsm._HuntInfo.UniqueId))
                    {
                        if (Bbh.CurrentPlayer.HuntProgress.HasCompletedThreeStarHunt(parentFsm._HuntInfo.UniqueId))
                            parentFsm._Stars_3.SetActive(true);
                        else if (Bbh.CurrentPlayer.HuntProgress.HasCompleted2StarHunt(parentFsm._HuntInfo.UniqueId))
                            parentFsm._Stars_2.SetActive(true);
                        else
                            parentFsm._Stars_1.SetActive(true);
                    }
                }

                parentFsm._Popup_Root = AssetManager.FindGameObjectByUID(1430346750);
                // The popup starts invisible and is moved to the GUI_Tutorial layer; SetPopup
                // later controls its alpha.
                parentFsm._Popup_Root.GetComponent<AnimatedAlpha>().alpha = 0f;
                parentFsm._Popup_TitleLabel = LgBaseClass.GameObjectFindChild(parentFsm._Popup_Root, "TitleLabel").GetComponent<UILabel>();
                parentFsm._Popup_DescriptionLabel = LgBaseClass.GameObjectFindChild(parentFsm._Popup_Root, "DescriptionLabel").GetComponent<UILabel>();
                parentFsm._Popup_CostLabel = LgBaseClass.GameObjectFindChild(parentFsm._Popup_Root, "RewardLabel").GetComponent<UILabel>();
                parentFsm._Popup_Bg = LgBaseClass.GameObjectFindChild(parentFsm._Popup_Root, "Bg").GetComponent<UISprite>();
                NGUITools.SetLayer(parentFsm._Popup_Root, LayerMask.NameToLayer("GUI_Tutorial"));

                parentFsm._AnimalSpot = AssetManager.FindGameObjectByUID(1428527315);
                // The animal spot is also parked 3000 units below and set to the Hunt_Animals
                // layer, where BringInAnimal later places the model.
                parentFsm._AnimalSpot.transform.localPosition = new Vector3(0f, -3000f, 0f);
                NGUITools.SetLayer(parentFsm._AnimalSpot, LayerMask.NameToLayer("Hunt_Animals"));
                
                parentFsm._Objectives_Root = AssetManager.FindGameObjectByUID(1430324226);
                NGUITools.SetLayer(parentFsm._Objectives_Root, LayerMask.NameToLayer("Hunt_Animals"));
                // Objectives start at alpha 0; IdleState fades them in once the animal spot's
                // animation has stopped.
                parentFsm._Objectives_Root.GetComponent<AnimatedAlpha>().alpha = 0f;
                parentFsm._Objectives_PrimaryRoot = AssetManager.FindGameObjectByUID(1430324228);
                parentFsm._Objectives_PrimaryLabel = LgBaseClass.GameObjectFindChild(parentFsm._Objectives_PrimaryRoot, "DescriptionLabel").GetComponent<UILabel>();
                parentFsm._Objectives_SecondaryRoot = AssetManager.FindGameObjectByUID(1430324229);
                parentFsm._Objectives_SecondaryLabel = LgBaseClass.GameObjectFindChild(parentFsm._Objectives_SecondaryRoot, "DescriptionLabel").GetComponent<UILabel>();
                parentFsm._Objectives_SpecialRoot = AssetManager.FindGameObjectByUID(1430324230);
                parentFsm._Objectives_SpecialLabel = LgBaseClass.GameObjectFindChild(parentFsm._Objectives_SpecialRoot, "DescriptionLabel").GetComponent<UILabel>();
                parentFsm._Objectives_Bg = AssetManager.FindGameObjectByUID(1430324227).GetComponent<UISprite>();
                
                parentFsm._HealthBar = AssetManager.FindGameObjectByUID(1434552157);
                // The health bar is hidden by default and shown only for the monster buck hunt
                // below.
                parentFsm._HealthBar.SetActive(false);

                //  MONSTER BUCK
                parentFsm._SData = Bbh.AreaFsm.GetAreaMonsterBuckStatus(parentFsm._HuntInfo.GetAreaInfo().UniqueId);
                bool bHasSpecial = false;
                string specialText = string.Empty;

                // Monster buck test: no safari, status active, and spawn location equal to this
                // hunt's UniqueId. BringInAnimal repeats the same test to swap in the monster
                // model.
                if (Bbh.SafariModeFsm == null && parentFsm._SData.IsActive && parentFsm._SData.SpawnLocation == parentFsm._HuntInfo.UniqueId)
                {
                    //this is the monster buck! 
                    bHasSpecial = true;
                    specialText = Bbh.Strings.Lookup("PREVIEW_OBJECTIVE_SPECIAL_DESCRIPTION") + " " +
                          AnimalData.GetAnimalByType(parentFsm._SData.MonsterType).DisplayName + ".";
                    

                    parentFsm._HealthBar.SetActive(true);
                    // The bar shows the remaining health fraction; for example, 30 of 120 gives
                    // 0.25. When current health is 0, start health is 1, or the ratio is 0 or
                    // below, the bar is set full at 1 instead.
                    float healthPerc = (float)parentFsm._SData.CurrentHealth/(float) parentFsm._SData.StartHealth;
                    if (parentFsm._SData.CurrentHealth == 0 || parentFsm._SData.StartHealth == 1 || healthPerc <= 0f)
                    {
                        parentFsm._HealthBar.GetComponent<UIProgressBar>().value = 1f;
                    }
                    else
                    {
                        parentFsm._HealthBar.GetComponent<UIProgressBar>().value = healthPerc;
                    }

                }
                // Special animals are checked after the monster buck, so a matching active special
                // animal replaces the monster text; among several matches, the last one in the
                // array sets the text.
                if (Bbh.SafariModeFsm == null)
                {
                    LgJsonArray<BbhAreaUpdaterFsm.SpecialAnimalSpawnData> animalData = Bbh.AreaFsm.GetSpecialAnimalStatus(parentFsm._HuntInfo.GetAreaInfo().UniqueId);
                    for (int i = 0; i < animalData.Count; i++)
                    {
                        if (animalData[i].IsActive)
                        {
                            // Get the hunt that has the animal and check if it's this one
                            HuntData.HuntInfo onspawnHunt = HuntData.GetHuntById(animalData[i].SpawnLocation);
                            // SpawnLocation is resolved to a hunt through HuntData, and the match
                            // is made on the resolved hunt's UniqueId against this hunt's.
                            if (onspawnHunt.UniqueId == parentFsm._HuntInfo.UniqueId)
                            {
                                //Select Objective
                                bHasSpecial = true;
                                specialText = animalData[i].ObjectiveText;
                                LgBaseClass.LogError("ObjectiveText: " + animalData[i].ObjectiveText);
                            }
                        }
                    }
                }
                

                // With a special objective, its row shows the text. Without one, the row is
                // hidden, the background shrinks to 160 high, and the primary and secondary rows
                // move to y 116 and y 54 to close the gap.
                if (bHasSpecial)
                {
                    parentFsm._Objectives_SpecialLabel.text = specialText;
                }
                else
                {
                    parentFsm._Objectives_SpecialRoot.SetActive(false);

                    //Override BG
                    parentFsm._Objectives_Bg.height = 160;

                    parentFsm._Objectives_PrimaryRoot.transform.localPosition = new Vector3(-213f, 116f, 0f);
                    parentFsm._Objectives_SecondaryRoot.transform.localPosition = new Vector3(-213f, 54f, 0f);
                }

                // Primary and secondary objective texts are set regardless of the
                // special-objective branch.
                parentFsm._Objectives_PrimaryLabel.text = parentFsm._HuntInfo.GetPrimaryObjective().Description;
                parentFsm._Objectives_SecondaryLabel.text = parentFsm._HuntInfo.GetSecondaryObjective().Description;
                
                // Only x changes between the two layouts; the powerup root keeps the prefab's y
                // and z.
                Vector3 pup = parentFsm._PowerupRoot.transform.localPosition;
                
                //Set Leaderboard
                parentFsm._Leaderboard_Root.SetActive(parentFsm.bShowLeaderboard);
                
                // The tournament layout applies both the wider window and the shifted powerup
                // root, and appends " Tournament" to whatever title was set above.
                if (parentFsm.bShowLeaderboard)
                {
                    parentFsm._MainWindow.GetComponent<UIWidget>().width = parentFsm._MainWindowSize_WithLeaderboard;
                    parentFsm._PowerupRoot.transform.localPosition = new Vector3((float)parentFsm._PowerupRootXpos_WithLeaderboard, pup.y, pup.z);
                    
                    parentFsm._TitleLabel.text = parentFsm._TitleLabel.text + " Tournament";
                }
                else
                {
                    parentFsm._MainWindow.GetComponent<UIWidget>().width = parentFsm._MainWindowSize_NoLeaderboard;
                    parentFsm._PowerupRoot.transform.localPosition = new Vector3((float)parentFsm._PowerupRootXpos_NoLeaderboard, pup.y, pup.z);
                }

                // Order matters: SetupPowerups fills the slot infos that SetPowerupTotal sums, and
                // BringInAnimal relies on _SData read earlier. Then the state swaps through a
                // DelaySwapState with a 0.001 delay to AnimatingInState.
                CheckIfUnderpowered();
                SetupPowerups();
                SetPowerupTotal();
                BringInAnimal();

                //animate me in!
                SwapState(new DelaySwapState(new AnimatingInState(), 0.001f));
            }

            /// <summary>
            /// The list is built in two passes, owned powerups first and then powerups that are
            /// only displayed as locked. In both passes a powerup found in LastPowerups is put back
            /// into the slot whose number matches its position in that list.
            /// </summary>
            private void SetupPowerups()
            {
                //add the owned powerups
                PowerupData.PowerupInfo[] informationForDisplay, ownedPowerups;
                // GetPowerupsForDisplay fills two arrays: owned powerups, and entries that are
                // only displayed.
                Bbh.CurrentPlayer.PowerupsNew.GetPowerupsForDisplay(out ownedPowerups, out informationForDisplay);
                for (int i = 0; i < ownedPowerups.Length; i++)
                {

                    // Players in the FastPlay segment don't see the Coffee and DoubleEspresso
                    // powerups in either pass.
                    if ((ownedPowerups[i].Type == BbhGame.PowerupType.Coffee || ownedPowerups[i].Type == BbhGame.PowerupType.DoubleEspresso) && Bbh.CurrentPlayer.Segment == BbhMainFsm.Segment_FastPlay)
                        continue;

                    // Each shown powerup takes one pool element. Skipped powerups keep their index
                    // i, so names can skip numbers, for example 1_0000 then 1_0002.
                    GameObject newPowerup = parentFsm._Powerups_Pool.UseElement();
					// The name encodes the pass and a four-digit index, such as "1_0003_<id>" for
					// owned items and "2_0000_<id>" for display-only items; compared as strings,
					// every owned name sorts before every display-only name.
					newPowerup.name = "1_"+i.ToString("0000")+"_"+ownedPowerups[i].UniqueId;
					//powerups in pool are marked as locked by default
					LgBaseClass.GameObjectFindChild(newPowerup, "Locked").SetActive(false);

                    // The dictionary is the link from a list GameObject back to its powerup info,
                    // used by the hover, click and slot-clear handlers.
                    parentFsm._PowerupDict.Add(ownedPowerups[i], newPowerup);

                    LgBaseClass.GameObjectFindChild(newPowerup, "Icon").SetActive(true);
                    LgBaseClass.GameObjectFindChild(newPowerup, "Icon").GetComponent<UISprite>().spriteName = ownedPowerups[i].ImageName;
                    bool inPowerupList = false;
                    int powerupIndex = 0;
                    int found = 0;

                    // The position j in LastPowerups picks the slot: index 0 goes to slot 1, 1 to
                    // slot 2 and 2 to slot 3. For example, if LastPowerups is ["A","B"], owned
                    // powerup "B" lands in slot 2.
                    for (int j = 0; j < Bbh.CurrentPlayer.PowerupsNew.LastPowerups.Count; j++)
                    {
                        if (ownedPowerups[i].UniqueId == Bbh.CurrentPlayer.PowerupsNew.LastPowerups[j])
                        {
                            found = j;
                            powerupIndex = i;
                            inPowerupList = true;
                            break;
                        }
                    }

                    if (inPowerupList)
                    {
                        // A position of 3 or more has no slot; it only triggers the debug assert,
                        // and the item is still marked selected.
                        switch (found)
                        {
                            case 0 : { parentFsm._Powerup_Slot1_Info = ownedPowerups[powerupIndex];
                                       LgBaseClass.GameObjectFindChild(parentFsm._Powerup_Slot1, "IconRoot").SetActive(true);
									   LgBaseClass.GameObjectFindChild(parentFsm._Powerup_Slot1, "Icon").GetComponent<UISprite>().spriteName = ownedPowerups[powerupIndex].ImageName;
                                       LgBaseClass.GameObjectFindChild(parentFsm._Powerup_Slot1, "NameLabel").GetComponent<UILabel>().text = ownedPowerups[powerupIndex].DisplayName;
                                       break;
                                      }
                            case 1 : { parentFsm._Powerup_Slot2_Info = ownedPowerups[powerupIndex];
                                       LgBaseClass.GameObjectFindChild(parentFsm._Powerup_Slot2, "IconRoot").SetActive(true);
									   LgBaseClass.GameObjectFindChild(parentFsm._Powerup_Slot2, "Icon").GetComponent<UISprite>().spriteName = ownedPowerups[powerupIndex].ImageName;
                                       LgBaseClass.GameObjectFindChild(parentFsm._Powerup_Slot2, "NameLabel").GetComponent<UILabel>().text = ownedPowerups[powerupIndex].DisplayName;
                                       break;
                                     }
                            case 2 : { parentFsm._Powerup_Slot3_Info = ownedPowerups[powerupIndex];
                                       LgBaseClass.GameObjectFindChild(parentFsm._Powerup_Slot3, "IconRoot").SetActive(true);
									   LgBaseClass.GameObjectFindChild(parentFsm._Powerup_Slot3, "Icon").GetComponent<UISprite>().spriteName = ownedPowerups[powerupIndex].ImageName;
                                       LgBaseClass.GameObjectFindChild(parentFsm._Powerup_Slot3, "NameLabel").GetComponent<UILabel>().text = ownedPowerups[powerupIndex].DisplayName;
                                       break;
                                     }
                            default : { LgBaseClass.DebugAssert(false, "Add support for powerup slot "+powerupIndex); break; }
                        }
                    }
                    // The selected marker on the list item mirrors whether it was placed into a
                    // slot.
                    LgBaseClass.GameObjectFindChild(newPowerup, "SelectedContainer").SetActive(inPowerupList);
                }

                //add the unowned powerups with buy controls
                for (int i = 0; i < informationForDisplay.Length; i++)
                {
                    // The second pass mirrors the first, but its items are marked locked with the
                    // unlock level and are kept out of input.
                    if ((informationForDisplay[i].Type == BbhGame.PowerupType.Coffee || informationForDisplay[i].Type == BbhGame.PowerupType.DoubleEspresso) && Bbh.CurrentPlayer.Segment == BbhMainFsm.Segment_FastPlay)
                        continue;

                    GameObject newPowerup = parentFsm._Powerups_Pool.UseElement();
                    // NGUI delivers click, hover and press events through colliders, so disabling
                    // this one stops the handlers that IdleState attaches to locked items from
                    // firing.
                    newPowerup.GetComponent<BoxCollider>().enabled = false;
					newPowerup.name = "2_"+i.ToString("0000")+"_"+informationForDisplay[i].UniqueId;

					//powerups in pool are marked as locked by default
					LgBaseClass.GameObjectFindChild(newPowerup, "Locked").SetActive(true);
                    // The lock text is two localized strings and the unlock level, split over two
                    // lines by '\n'.
                    var uiLabelLock = LgBaseClass.GameObjectFindChild(newPowerup, "LockedLabel").GetComponent<UILabel>();
                    uiLabelLock.text = Bbh.Strings.Lookup("GUN_LOCKED_LABEL2") + '\n' + Bbh.Strings.Lookup("POPUPS_LVL")
                                        + informationForDisplay[i].GetUnlockLevel();

                    // Locked items also go into the dictionary, so the store-closed and slot-clear
                    // lookups can find them by UniqueId.
                    parentFsm._PowerupDict.Add(informationForDisplay[i], newPowerup);

                    LgBaseClass.GameObjectFindChild(newPowerup, "Icon").SetActive(true);
                    LgBaseClass.GameObjectFindChild(newPowerup, "Icon").GetComponent<UISprite>().spriteName = informationForDisplay[i].ImageName;
                    bool inPowerupList = false;
                    int powerupIndex = 0;
                    int found = 0;

                    for (int j = 0; j < Bbh.CurrentPlayer.PowerupsNew.LastPowerups.Count; j++)
                    {
                        if (informationForDisplay[i].UniqueId == Bbh.CurrentPlayer.PowerupsNew.LastPowerups[j])
                        {
                            found = j;
                            powerupIndex = i;
                            inPowerupList = true;
                            break;
                        }
                    }

                    // A locked powerup named in LastPowerups still fills a slot and counts toward
                    // the total cost; this pass writes the slot's name label but not its icon
                    // sprite.
                    if (inPowerupList)
                    {
                        switch (found)
                        {
                            case 0: { parentFsm._Powerup_Slot1_Info = informationForDisplay[powerupIndex];
                                       LgBaseClass.GameObjectFindChild(parentFsm._Powerup_Slot1, "IconRoot").SetActive(true);
                                       LgBaseClass.GameObjectFindChild(parentFsm._Powerup_Slot1, "NameLabel").GetComponent<UILabel>().text = informationForDisplay[powerupIndex].DisplayName;
                                       break;
                                    }
                            case 1: { parentFsm._Powerup_Slot2_Info = informationForDisplay[powerupIndex];
                                       LgBaseClass.GameObjectFindChild(parentFsm._Powerup_Slot2, "IconRoot").SetActive(true);
                                       LgBaseClass.GameObjectFindChild(parentFsm._Powerup_Slot2, "NameLabel").GetComponent<UILabel>().text = informationForDisplay[powerupIndex].DisplayName;
                                       break;
                                    }
                            case 2: { parentFsm._Powerup_Slot3_Info = informationForDisplay[powerupIndex];
                                       LgBaseClass.GameObjectFindChild(parentFsm._Powerup_Slot3, "IconRoot").SetActive(true);
                                       LgBaseClass.GameObjectFindChild(parentFsm._Powerup_Slot3, "NameLabel").GetComponent<UILabel>().text = informationForDisplay[powerupIndex].DisplayName;
                                       break;
                                    }
                            default : { LgBaseClass.DebugAssert(false, "Add support for powerup slot "+powerupIndex); break; }
                        }
                    }
                    
                    // As in the owned pass, the selected marker follows whether a slot was filled.
                    LgBaseClass.GameObjectFindChild(newPowerup, "SelectedContainer").SetActive(inPowerupList);
                }

                //reposition the items
                if (parentFsm._PowerupDict.Count < 4)
                {
                    // Fewer than 4 items are centred in the scroll view and 4 or more are left
                    // aligned; for example, 3 items are centred and 5 start from the left edge.
                    parentFsm._Powerups_Scrollview.GetComponent<UIScrollView>().contentPivot = UIWidget.Pivot.Center;
                }
                else
                {
                    parentFsm._Powerups_Scrollview.GetComponent<UIScrollView>().contentPivot = UIWidget.Pivot.Left;
                }
                
                // The grid is repositioned after all elements are placed, then the scroll view
                // resets and refreshes its scrollbars so the new content size is used.
                parentFsm._Powerups_Scrollview.GetComponent<UIGrid>().Reposition();
                parentFsm._Powerups_Scrollview.GetComponent<UIScrollView>().ResetPosition();
                parentFsm._Powerups_Scrollview.GetComponent<UIScrollView>().UpdateScrollbars(true);
            }
            
            /// <summary>
            /// Chooses the animal model and three idle animations from the hunt's trophy base type,
            /// strips what the preview doesn't need from the model, parents it to the animal spot,
            /// and sets a texture by area tier.
            /// </summary>
            private void BringInAnimal()
            {
                AnimalBaseType huntBaseType = parentFsm._HuntInfo.TrophyBaseType;
                
                string animalName = string.Empty;
                // Whitetail, Elk and Bighorn are mapped. Any other base type hits the assert and
                // leaves animalName empty and the idle settings unset.
                switch (huntBaseType)
                {
                    case AnimalBaseType.Whitetail:  { parentFsm._Idle_01 = BbhAnimalAnimBank.Animations.WhiteTail_Idle_01;
                                                      parentFsm._Idle_02 = BbhAnimalAnimBank.Animations.WhiteTail_Idle_02;
                                                      parentFsm._Idle_03 = BbhAnimalAnimBank.Animations.WhiteTail_Idle_03;
                                                      animalName = AnimalType.WhiteTail_Buck.ToString();
                                                      break;
                                                    }
                    case AnimalBaseType.Elk:        { parentFsm._Idle_01 = BbhAnimalAnimBank.Animations.Elk_Idle_01;
                                                      parentFsm._Idle_02 = BbhAnimalAnimBank.Animations.Elk_Idle_02;
                                                      parentFsm._Idle_03 = BbhAnimalAnimBank.Animations.Elk_Idle_03;
                                                      animalName = AnimalType.Elk_Buck.ToString();
                                                      break;
                                                    }
                    case AnimalBaseType.Bighorn:    { parentFsm._Idle_01 = BbhAnimalAnimBank.Animations.BigHorn_Idle_01;
                                                      parentFsm._Idle_02 = BbhAnimalAnimBank.Animations.BigHorn_Idle_02;
                                                      parentFsm._Idle_03 = BbhAnimalAnimBank.Animations.BigHorn_Idle_03;
                                                      animalName = AnimalType.BigHorn_Buck.ToString();
                                                      break;
                                                    }
                    default: { LgBaseClass.DebugAssert(false, "Add support for this base type! " + huntBaseType); break; }
                }
                
                // For the monster buck hunt, the model name comes from the monster type instead of
                // the base type, while the idle animations chosen above stay.
                if ( Bbh.SafariModeFsm == null && parentFsm._SData.IsActive && parentFsm._SData.SpawnLocation == parentFsm._HuntInfo.UniqueId)
                {
                    animalName = parentFsm._SData.MonsterType.ToString();
                }
                
                // The model is loaded by name from AnimalsBundle and instanced.
                Object animalPrefab = AssetManager.LoadObjectFromAssetBundle("AnimalsBundle", animalName, typeof(GameObject));
                GameObject animalInstance = AssetManager.InstantiatePrefab(animalPrefab);
                //remove the mesh colliders
                var collider = animalInstance.transform.GetComponentsInChildren<MeshCollider>();
                // Mesh colliders are disabled rather than removed, so the model in the preview
                // doesn't take hits.
                for (int i = 0; i < collider.Length; i++)
                {
                    collider[i].enabled = false;
                }

                //We must disable this NavMeshAgent that the animal has for safari. It's already on the prefab and copied to runtime, so disable it.
                if (animalInstance.GetComponent<NavMeshAgent>() != null)
                {
                    // Object.Destroy is deferred to the end of the frame, so the component may
                    // still show up in lookups during this call.
                    UnityEngine.Object.Destroy(animalInstance.GetComponent<NavMeshAgent>());
                }

                // This assert runs after the instance has already been used above, so a failed
                // load surfaces in the earlier calls first.
                LgBaseClass.DebugAssert(animalInstance != null, "Failed to load asset: "+animalName);
                //remove the default animations
                if (animalInstance.GetComponent<Animation>() != null)
                {
                    // The idle clips are removed by name from an existing Animation component
                    // before the preview plays its own copies.
                    animalInstance.GetComponent<Animation>().RemoveClip(parentFsm._Idle_01.clip.name);
                    animalInstance.GetComponent<Animation>().RemoveClip(parentFsm._Idle_02.clip.name);
                    animalInstance.GetComponent<Animation>().RemoveClip(parentFsm._Idle_03.clip.name);
                }
                //legacy animations only
                animalInstance.AddComponent<Animation>();
                //update layers
                int layer = LayerMask.NameToLayer("Hunt_Animals");
                // SetLayer applies the Hunt_Animals layer to the model and its children, matching
                // the layer given to the animal spot in InitState.
                NGUITools.SetLayer(animalInstance, layer);
                //move into position
                animalInstance.transform.parent = parentFsm._AnimalSpot.transform;
                // Local position, rotation and scale are reset so the model sits exactly on the
                // animal spot.
                animalInstance.transform.localPosition = Vector3.zero;
                animalInstance.transform.localRotation = Quaternion.identity;
                animalInstance.transform.localScale = Vector3.one;
                // The instance is stored on the outer machine, while the prefab and pool teardown
                // in Destroy act on their own objects.
                parentFsm._AnimalGo = animalInstance;

                var helper = animalInstance.GetComponent<AnimalHelper>();
                // Every antler object except the last is hidden; for example, with 4 antler
                // objects, indices 0 to 2 are turned off and index 3 stays on.
                for (int i = 0; i < helper.MyAntlers.Length; i++)
                {
                    if (i < helper.MyAntlers.Length - 1)
                    {
                        helper.MyAntlers[i].SetActive(false);
                    }
                }

                // The three idle settings are passed to AnimationManager in order 01, 02, 03, with
                // the same flags.
                AnimationManager.PlayAnimation(animalInstance, parentFsm._Idle_01, false, false);
                AnimationManager.PlayAnimation(animalInstance, parentFsm._Idle_02, false, false);
                AnimationManager.PlayAnimation(animalInstance, parentFsm._Idle_03, false, false);

                //texture
                int displayIndex = parentFsm._HuntInfo.GetAreaInfo().Tier;

                // The area tier indexes the helper's texture array; for example, tier 2 uses
                // Textures[2]. A tier past the end leaves the material's texture as it was.
                if (displayIndex < helper.Textures.Length)
                {
                    Texture tex = helper.Textures[displayIndex];
                    helper.DiffuseMaterial.mainTexture = tex;
                }
            }
        }
        #endregion

        #region AnimatingInState
        /// <summary>
        /// Plays the slide-in and then animates the powerup scrollbar from 1 to 0 with growing
        /// steps before handing off to IdleState. Its ExitState then picks at most one tutorial or
        /// hint popup.
        /// </summary>
        private class AnimatingInState : BaseState
        {
            /// <summary>
            /// Scrollbar position, starting at 1, lowered each frame until it reaches 0.
            /// </summary>
            private float currentScroll = 1f;
            /// <summary>
            /// Step size, starting at 0.01 and growing by deltaTime × 0.15 each frame, so the
            /// scroll speeds up over time.
            /// </summary>
            private float scrollDelta = 0.01f;

            /// <summary>
            /// The scrollbars are refreshed and the helper machine is built before any animation,
            /// then StartAnims is scheduled after a 0.1 delay.
            /// </summary>
            protected override void EnterState()
            {
                //reposition the items
                parentFsm._Powerups_Scrollview.GetComponent<UIScrollView>().UpdateScrollbars(true);
                
                // The helper receives this screen as its parent, and Destroy releases it later.
                parentFsm._HelperFsm = new HuntPreviewHelperFsm(parentFsm);

                DelayFrameUpdate(0.1f);
                SetFrameUpdateHandler(StartAnims);
            }

            /// <summary>
            /// Blurs the map behind the screen only on platforms that are neither iOS nor Android,
            /// and only when a map screen exists; AnimatingOutState undoes it under the same test.
            /// </summary>
            void StartAnims()
            {
            	if(Bbh.HuntMapScreenFsm != null 
				&& !LgBaseClass.IsIos()
				&& !LgBaseClass.IsAndroid())
			        	Bbh.HuntMapScreenFsm.Blur(true);

                // The main window slides in from below and the fade fades in, starting from the
                // -3000 offset and the alpha 0 set in InitState.
                AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Slide_Bottom_In, false, false);
                AnimationManager.PlayAnimation(parentFsm._Fade, BbhGuiAnimBank.Animations.Fade_In, false, false);
                // The move-up animation of the animal spot is played once, guarded by the flag on
                // the outer machine.
                if (parentFsm._bPlayingAnimalAnim == false)
                {
                    AnimationManager.PlayAnimation(parentFsm._AnimalSpot, BbhAnimalAnimBank.Animations.HuntReport_MoveUp_Fast, false, false);
                    parentFsm._bPlayingAnimalAnim = true;
                }
                // A delay of 0 puts ScrollWindow on every following frame update.
                DelayFrameUpdate(0f);
                SetFrameUpdateHandler(ScrollWindow);
            }
			
            /// <summary>
            /// The value is written before the decrement, so the first frame shows 1. At 60 fps,
            /// deltaTime is about 0.0167 and the step grows by about 0.0025 per frame (0.0125,
            /// 0.015, ...), so the total reaches 1 after roughly 24 frames, about 0.4 seconds.
            /// </summary>
            void ScrollWindow()
            {

                parentFsm._Powerup_Scrollbar.value = currentScroll;
                scrollDelta += Time.deltaTime * 0.15f;
                currentScroll -= scrollDelta;

                // The value is clamped to exactly 0 once it goes past, and the handoff to
                // IdleState goes through a short DelaySwapState.
                if (currentScroll <= 0f)
                {
                    parentFsm._Powerup_Scrollbar.value = 0f;
                    SwapState(new DelaySwapState(new IdleState(), 0.001f));
                }
            }

            /// <summary>
            /// Runs as this state is left. The else-if chain shows at most one of: the first
            /// powerup intro, the weapon upgrade tutorial, a weak barrel hint, or the monster buck
            /// warning. The status is read again here rather than from _SData.
            /// </summary>
            protected override void ExitState()
            {
                //check for new powerup
                BbhAreaUpdaterFsm.MonsterBuckSpawnData huntSData = Bbh.AreaFsm.GetAreaMonsterBuckStatus(parentFsm._HuntInfo.GetAreaInfo().UniqueId);
                // In safari mode no hint, tutorial or monster flag is set from here.
                if (Bbh.SafariModeFsm == null)
                {
                    // The first branch is taken when the powerup intro hasn't happened and the
                    // player has powerups. If Pappy's has not been played yet, nothing is shown,
                    // and none of the later branches run either.
                    if (Bbh.PlayerProgression.HasEverHappened(BbhPlayerProgressionFsm.OneTimeEvent.FirstPowerupIntro) == false && Bbh.CurrentPlayer.PowerupsNew.GetPowerupCount() > 0)
                    {
                        //must have played pappys first
                        if (Bbh.PlayerProgression.HasEverHappened(BbhPlayerProgressionFsm.OneTimeEvent.HasEverPlayedPappys))
                        {
                            // The intro is marked as done before its popup is created, so it
                            // appears at most once.
                            Bbh.PlayerProgression.SetHasHappened(BbhPlayerProgressionFsm.OneTimeEvent.FirstPowerupIntro);
                            BbhCharacterPopupFsm.Create(CharacterType.Pappy, Bbh.Strings.Lookup("TITLE_PAPPY"), Bbh.Strings.Lookup("ST_PAPPY_EQUIPMENT1"), Bbh.Strings.Lookup("OK"));
                        }
                    }
                    else if (parentFsm._HuntInfo.Difficulty > 1 && Bbh.PlayerProgression.HasEverHappened(BbhPlayerProgressionFsm.OneTimeEvent.WeaponScreenTutorial) == false)
                    {
                        // Hunts above difficulty 1 start the weapon tutorial if it hasn't
                        // happened, swapping to WeaponUpgradeTutorialState from inside this exit.
                        SwapState(new WeaponUpgradeTutorialState());
                    }
                    else if (Bbh.CurrentPlayer.GetGunByType(parentFsm._HuntInfo.PrimaryWeapon).GetPartLevelByType(GunPartType.Barrel) + 1 < parentFsm._HuntInfo.Difficulty)
                    {
                        // The hint shows when the hunt weapon's barrel level + 1 is below the
                        // difficulty; for example, barrel level 1 in a difficulty 3 hunt gives 2 <
                        // 3, so the hint appears.
                        BbhCharacterPopupFsm.Create(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), Bbh.Strings.Lookup("ST_RANGERSARAH_HINT4"), "Ok");
                    }
                    else if (huntSData.IsActive && huntSData.SpawnLocation == parentFsm._HuntInfo.UniqueId)//this is the monster buck! 
                    {
                        // The monster buck hunt arms the no-powerup warning for Start. The extra
                        // popup appears when the rifle's barrel level is below the area tier, for
                        // example level 1 in a tier 2 area.
                        parentFsm.bShowPowerupWarningForMonster = true;
                        if (Bbh.CurrentPlayer.GetGunByType(GunType.Rifle).GetPartLevelByType(GunPartType.Barrel) < parentFsm._HuntInfo.GetAreaInfo().Tier)
                        {
                            BbhCharacterPopupFsm.Create(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), Bbh.Strings.Lookup("ST_RANGERSARAH_MBUCK6"), "Ok");
                        }
                    }
                }
            }
        }
        #endregion

        #region IdleState
        /// <summary>
        /// The interactive state. It wires handlers for the buttons, list items and slots, keeps
        /// the hover popup placed, and leaves through Start, Close or Weapon. bBlockInteraction
        /// stops a second click while a swap is pending.
        /// </summary>
        private class IdleState : BaseState
        {
            /// <summary>
            /// Set before any swap out, so further clicks on close, start, weapon, list items or
            /// slots are ignored in this instance.
            /// </summary>
            private bool bBlockInteraction = false;
            /// <summary>
            /// True while the hover popup is visible; PopupPosition moves it only when this is set.
            /// </summary>
            private bool bShowingPopup = false;
            /// <summary>
            /// The widget the popup is anchored to, set by SetPopup on show.
            /// </summary>
            private GameObject _CurrentQuestHoverGo = null;
            private int screenWidth;
            /// <summary>
            /// Per-frame scrollbar change while a scroll arrow is held: -0.01 for left, 0.01 for
            /// right, 0 when released.
            /// </summary>
            private float _ScrollButtonDelta = 0f;

            /// <summary>
            /// Runs on first entry and again after the gun store or the weapon tutorial returns, so
            /// the handlers are registered on a fresh state instance each time.
            /// </summary>
            protected override void EnterState()
            {
                // Rechecked here so a weapon change in the gun store updates the under-powered
                // warning.
                CheckIfUnderpowered();
                
                parentFsm._Powerups_Scrollview.GetComponent<UIScrollView>().UpdateScrollbars(true);

                //calc popup position constraints
                screenWidth = Mathf.FloorToInt(LgBaseClass.GameObjectFindChild(parentFsm._Fade, "FadeBg").GetComponent<UISprite>().width * 0.95f);
                //set click handlers
                SetClickHandler(parentFsm._CloseButton, ClickedButton_Close);
                // The popup limit is 95% of the fade background's width, floored; for example, a
                // width of 1000 gives 950. The handlers are then set for close, start and weapon.
                SetClickHandler(parentFsm._StartButton, ClickedButton_Start);
                SetClickHandler(parentFsm._WeaponButton, ClickedButton_Weapon);

                
                //available powerups list
                foreach (var pair in parentFsm._PowerupDict)
                {
                    // Click, hover and press are set on every list item; press reuses the hover
                    // handler so a touch press shows and hides the popup like a mouse hover.
                    SetClickHandler(pair.Value, ClickedButton_AvailablePowerup);
                    SetHoverHandler(pair.Value, HoverButton_AvailablePowerup);
                    SetPressHandler(pair.Value, HoverButton_AvailablePowerup);
                }
                
                //selected powerups list
                SetClickHandler(parentFsm._Powerup_Slot1, ClickedButton_PowerupSlot);
                // Each of the three slots uses the same click, hover and press handlers, which
                // tell the slots apart by instance ID.
                SetClickHandler(parentFsm._Powerup_Slot2, ClickedButton_PowerupSlot);
                SetClickHandler(parentFsm._Powerup_Slot3, ClickedButton_PowerupSlot);
                SetHoverHandler(parentFsm._Powerup_Slot1, HoverButton_PowerupSlot);
                SetHoverHandler(parentFsm._Powerup_Slot2, HoverButton_PowerupSlot);
                SetHoverHandler(parentFsm._Powerup_Slot3, HoverButton_PowerupSlot);
                SetPressHandler(parentFsm._Powerup_Slot1, HoverButton_PowerupSlot);
                SetPressHandler(parentFsm._Powerup_Slot2, HoverButton_PowerupSlot);
                SetPressHandler(parentFsm._Powerup_Slot3, HoverButton_PowerupSlot);

                // Both scroll arrows share one press handler, which sets the direction from the
                // pressed object.
                SetPressHandler(parentFsm._ScrollButton_Left, PressButton_Scroll);
                SetPressHandler(parentFsm._ScrollButton_Right, PressButton_Scroll);


                //messages
                AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(ScreenClosedHandler);
            }

            /// <summary>
            /// Handles the store returning after an unaffordable Start: if cash is still below the
            /// total, all three slots are cleared. For example, with a total of 1500 and cash of
            /// 1200 after the store, every slot is emptied.
            /// </summary>
            void ScreenClosedHandler(BbhFsmMessages.Gui.ScreenClosed m)
            {
                if (m.ScreenName == LgObject.GetDefaultName<BbhStoreScreenFsm>())
                {
                    if (Bbh.Server.Cash < parentFsm._Powerup_TotalCost)
                    {
                        // Clearing reuses the slot click handler, which skips empty slots and
                        // plays its click sound for each slot that it clears.
                        ClickedButton_PowerupSlot(parentFsm._Powerup_Slot1);
                        ClickedButton_PowerupSlot(parentFsm._Powerup_Slot2);
                        ClickedButton_PowerupSlot(parentFsm._Powerup_Slot3);
                    }
                }
            }

            /// <summary>
            /// Press shows the arrow's flash and sets a direction, and release hides it and stops.
            /// FrameUpdate then adds the delta each frame, so holding for 60 frames moves the
            /// scrollbar by 0.6.
            /// </summary>
            void PressButton_Scroll(GameObject go, bool pressed)
            {
                if (pressed)
                {
                    LgBaseClass.GameObjectFindChild(go, "Flash").GetComponent<AnimatedAlpha>().alpha = 1f;
                    // The pressed object is matched by instance ID; an object that matches neither
                    // arrow leaves the delta unchanged.
                    if (go.GetInstanceID() == parentFsm._ScrollButton_Left.GetInstanceID())
                    {
                        _ScrollButtonDelta = -0.01f;
                    }
                    else if (go.GetInstanceID() == parentFsm._ScrollButton_Right.GetInstanceID())
                    {
                        _ScrollButtonDelta = 0.01f;
                    }
                }
                else
                {
                    LgBaseClass.GameObjectFindChild(go, "Flash").GetComponent<AnimatedAlpha>().alpha = 0f;
                    _ScrollButtonDelta = 0f;
                }
            }

            #region HuntQuest Status
            /// <summary>
            /// Finds the list item's powerup by comparing instance IDs across the dictionary, then
            /// shows the popup anchored to that item; a lost hover hides it.
            /// </summary>
            void HoverButton_AvailablePowerup(GameObject go, bool hover)
            {
                if (hover)
                {
                    foreach (var pair in parentFsm._PowerupDict)
                    {
                        if (pair.Value.GetInstanceID() == go.GetInstanceID())
                        {
                            SetPopup(true, pair.Key, pair.Value);
                            break;
                        }
                    }
                }
                else
                {
                    SetPopup(false);
                }
            }
            /// <summary>
            /// Maps the hovered slot to its info. An empty slot has a null info, so it shows
            /// nothing, while a lost hover hides the popup.
            /// </summary>
            void HoverButton_PowerupSlot(GameObject go, bool hover)
            {
                if (hover)
                {
                    PowerupData.PowerupInfo pInfo = null;
                    if (go.GetInstanceID() == parentFsm._Powerup_Slot1.GetInstanceID())
                    {
                        pInfo = parentFsm._Powerup_Slot1_Info;
                    }
                    else if (go.GetInstanceID() == parentFsm._Powerup_Slot2.GetInstanceID())
                    {
                        pInfo = parentFsm._Powerup_Slot2_Info;
                    }
                    else if (go.GetInstanceID() == parentFsm._Powerup_Slot3.GetInstanceID())
                    {
                        pInfo = parentFsm._Powerup_Slot3_Info;
                    }
                    // The null check keeps empty slots from opening a popup with no powerup.
                    if (pInfo != null)
                    {
                        SetPopup(true, pInfo, go);
                    }
                }
                else
                {
                    SetPopup(false);
                }
            }
            #endregion

            /// <summary>
            /// The close button counts as a cancel: bCanceled is set true for the ScreenClosed
            /// broadcast, and the state then animates out without spending anything.
            /// </summary>
            void ClickedButton_Close(GameObject go)
            {
                //prevent interaction while closing the screen
                if (bBlockInteraction == false)
                {
                    bBlockInteraction = true;
                    parentFsm.bCanceled = true;

                    //clicked close
                    Bbh.SoundPlayer.ButtonClick();
                    AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out, false, false);
                    SwapState(new DelaySwapState(new AnimatingOutState(), 0.01f));
                }
            }
            /// <summary>
            /// Counts the filled slots from 0 to 3; Start uses it for the monster warning.
            /// </summary>
            int GetPowerupCount()
            {
                int num = 0;
                if (parentFsm._Powerup_Slot1_Info != null) num++;
                if (parentFsm._Powerup_Slot2_Info != null) num++;
                if (parentFsm._Powerup_Slot3_Info != null) num++;
                return num;
            }
            /// <summary>
            /// Start has three outcomes: a one-time monster warning when nothing is chosen,
            /// starting with no powerups, or buying the chosen powerups if cash covers the total,
            /// otherwise opening the store.
            /// </summary>
            void ClickedButton_Start(GameObject go)
            {
                if (bBlockInteraction == false)
                {
                    // The warning clears its own flag, so the next Start press with the same empty
                    // selection goes on to the no-powerup path.
                    if (parentFsm.bShowPowerupWarningForMonster && GetPowerupCount() < 1)
                    {
                        parentFsm.bShowPowerupWarningForMonster = false;
                        BbhCharacterPopupFsm.Create(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"),
                                                    Bbh.Strings.Lookup("ST_RANGERSARAH_MBUCK7"), Bbh.Strings.Lookup("OK"),
                                                    string.Empty, 0.25f);
                    }
                    else if (parentFsm._Powerup_Slot1_Info == null && parentFsm._Powerup_Slot2_Info == null &&
                        parentFsm._Powerup_Slot3_Info == null)
                    {
                        // With no slots filled, the held powerups and the saved last selection are
                        // cleared, so the next preview opens with empty slots.
                        Bbh.CurrentPlayer.RemoveAllPowerups();
                        Bbh.CurrentPlayer.PowerupsNew.LastPowerups.Clear();

                        Bbh.SoundPlayer.ButtonClick();
                        AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"),
                                                       BbhGuiAnimBank.Animations.Fade_Out, false, false);
                        Leave();
                    }
                    else
                    {
                        //FIRST CHECK IF THE PLAYER HAS THE APPROPRIATE COINAGE
                        bool bCanAfford = false;
                        // Affordability is a plain comparison of current cash against the total;
                        // cash equal to the total is enough.
                        if (Bbh.Server.Cash >= parentFsm._Powerup_TotalCost)
                        {
                            bCanAfford = true;
                        }

                        // On purchase, the cash is spent and the player's powerups and
                        // LastPowerups are replaced with the chosen slots.
                        if (bCanAfford)
                        {
                            //deduct buy total and do server side "purchase"
                            Bbh.Server.SpendCash(parentFsm.InstanceId, parentFsm._Powerup_TotalCost, IBbhNodeServerManager.CurrencyGainReason.Powerup, "Buying powerups");
                            
                            //remove all
                            Bbh.CurrentPlayer.RemoveAllPowerups();
                            // The old list is cleared and then replaced with a new
                            // server-modifiable array, which is filled below.
                            Bbh.CurrentPlayer.PowerupsNew.LastPowerups.Clear();
                            Bbh.CurrentPlayer.PowerupsNew.LastPowerups = LgJsonNode.Create<LgJsonArray<string>>(LgJsonNode.Permissions.ServerCanModify);

                            // Counts the powerups added, reported to metrics as TotalPowerupsUsed.
                            int total = 0;

                            //add powerups
                            if (parentFsm._Powerup_Slot1_Info != null)
                            {
                                // Slots are added in order 1, 2, 3 and empty ones are skipped, so
                                // LastPowerups positions may shift: with slot 1 empty and slot 2
                                // holding "B", "B" is at index 0, and SetupPowerups puts it in
                                // slot 1 next time.
                                Bbh.CurrentPlayer.AddPowerup(parentFsm._Powerup_Slot1_Info.UniqueId);
                                Bbh.CurrentPlayer.PowerupsNew.LastPowerups.Add(parentFsm._Powerup_Slot1_Info.UniqueId, -1);
                                total++;
                            }
                            if (parentFsm._Powerup_Slot2_Info != null)
                            {
                                Bbh.CurrentPlayer.AddPowerup(parentFsm._Powerup_Slot2_Info.UniqueId);
                                Bbh.CurrentPlayer.PowerupsNew.LastPowerups.Add(parentFsm._Powerup_Slot2_Info.UniqueId, -1);
                                total++;
                            }
                            if (parentFsm._Powerup_Slot3_Info != null)
                            {
                                Bbh.CurrentPlayer.AddPowerup(parentFsm._Powerup_Slot3_Info.UniqueId);
                                Bbh.CurrentPlayer.PowerupsNew.LastPowerups.Add(parentFsm._Powerup_Slot3_Info.UniqueId, -1);
                                total++;
                            }

                            // Safari metadata is written only when something was spent. All three
                            // slot infos are passed, including empty ones.
                            if (Bbh.SafariModeFsm != null && parentFsm._Powerup_TotalCost > 0)
                            {
                                Bbh.SafariProgressFsm.SetMeta_SpentCash_Powerups(parentFsm._Powerup_TotalCost);
                                Bbh.SafariProgressFsm.SetMeta_PowerupUsed(parentFsm._Powerup_Slot1_Info);
                                Bbh.SafariProgressFsm.SetMeta_PowerupUsed(parentFsm._Powerup_Slot2_Info);
                                Bbh.SafariProgressFsm.SetMeta_PowerupUsed(parentFsm._Powerup_Slot3_Info);
                            }

                            Bbh.Metrics.UserMetrics_Add("TotalPowerupsUsed", total);

                            Bbh.SoundPlayer.ButtonClick();
                            AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"),
                                                           BbhGuiAnimBank.Animations.Fade_Out, false, false);

                            // The spent amount is kept on the current hunt as its powerup cost.
                            Bbh.CurrentHunt.PowerupCosts = parentFsm._Powerup_TotalCost;

                            Leave();
                        }
                        else
                        {
                            // Not enough cash opens the store on the soft currency tab together
                            // with a prompt for the shortfall. The store's ScreenClosed later
                            // rechecks the cash in ScreenClosedHandler.
                            BbhStoreScreenFsm.Create(BbhStoreScreenFsm.RefLocation.HuntPreview_Powerups, BbhStoreScreenFsm.StoreTab.SoftCurrency);

                            // The shortfall is the total minus cash; for example, a total of 2000
                            // with cash 1500 shows 500.
                            int amount = parentFsm._Powerup_TotalCost - Bbh.Server.Cash;
                            BbhDialogPromptFsm.Create(Bbh.Strings.Lookup("POPUPS_AFFORD4"),
                                                      Bbh.Strings.Lookup("POPUPS_AFFORD5") + " [FFFF66]" + LgString.NumberToStringWithCommas(amount) + "[-] " +
                                                      Bbh.Strings.Lookup("POPUPS_AFFORD6"), Bbh.Strings.Lookup("OK"),
                                                      string.Empty, true, true);
                        }
                    }
                }
            }

            /// <summary>
            /// Refreshes the currency labels so the balance after spending shows, blocks input, and
            /// animates out after a 0.01 delay.
            /// </summary>
            void Leave()
            {
                SetCurrencyLabels();
                bBlockInteraction = true;
                SwapState(new DelaySwapState(new AnimatingOutState(), 0.01f));
            }

            /// <summary>
            /// Opening the gun store is not a cancel: bCanceled is set false, and the state moves
            /// to OpenWeaponState, which returns to a fresh IdleState.
            /// </summary>
            void ClickedButton_Weapon(GameObject go)
            {
                //prevent interaction while closing the screen
                if (bBlockInteraction == false)
                {
                    bBlockInteraction = true;
                    parentFsm.bCanceled = false;

                    Bbh.SoundPlayer.ButtonClick();
                    AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out, false, false);
                    SwapState(new DelaySwapState(new OpenWeaponState(), 0.01f));
                }
            }

            /// <summary>
            /// Clicking a list item toggles it. If it is already in a slot, that slot is cleared.
            /// Otherwise it goes into the first empty slot, trying slots 1, 2 and 3 in that order.
            /// When all three are full with other powerups, nothing changes and no sound plays.
            /// </summary>
            void ClickedButton_AvailablePowerup(GameObject go)
            {
                //if pressed this but slots are full then clear it out from lowest to highest, else fill it in from lowest to highest
                if (bBlockInteraction == false)
                {
                    bool bNeedSpace = false;
                    // The clicked item is found by instance ID, and its slot is matched by
                    // UniqueId rather than by info reference.
                    foreach (var pair in parentFsm._PowerupDict)
                    {
                        if (pair.Value.GetInstanceID() == go.GetInstanceID())
                        {
                            if (parentFsm._Powerup_Slot1_Info != null && pair.Key.UniqueId == parentFsm._Powerup_Slot1_Info.UniqueId)
                            {
                                //selected
                                ClickedButton_PowerupSlot(parentFsm._Powerup_Slot1);
                            }
                            else if (parentFsm._Powerup_Slot2_Info != null && pair.Key.UniqueId == parentFsm._Powerup_Slot2_Info.UniqueId)
                            {
                                //selected
                                ClickedButton_PowerupSlot(parentFsm._Powerup_Slot2);
                            }
                            else if (parentFsm._Powerup_Slot3_Info != null && pair.Key.UniqueId == parentFsm._Powerup_Slot3_Info.UniqueId)
                            {
                                //selected
                                ClickedButton_PowerupSlot(parentFsm._Powerup_Slot3);
                            }
                            else//clicked an empty slot
                            {
                                // The first empty slot takes the powerup. For example, with slot 1
                                // filled and slots 2 and 3 empty, the item goes into slot 2, and
                                // its list item is marked selected.
                                if (parentFsm._Powerup_Slot1_Info == null)
                                {
                                    bNeedSpace = true;
                                    LgBaseClass.GameObjectFindChild(parentFsm._Powerup_Slot1, "IconRoot").SetActive(true);
                                    LgBaseClass.GameObjectFindChild(parentFsm._Powerup_Slot1, "Icon").GetComponent<UISprite>().spriteName = pair.Key.ImageName;
                                    LgBaseClass.GameObjectFindChild(parentFsm._Powerup_Slot1, "NameLabel").GetComponent<UILabel>().text = pair.Key.DisplayName;
                                    parentFsm._Powerup_Slot1_Info = pair.Key;
                                    LgBaseClass.GameObjectFindChild(go, "SelectedContainer").SetActive(true);
                                }
                                else if (parentFsm._Powerup_Slot2_Info == null)
                                {
                                    bNeedSpace = true;
                                    LgBaseClass.GameObjectFindChild(parentFsm._Powerup_Slot2, "IconRoot").SetActive(true);
                                    LgBaseClass.GameObjectFindChild(parentFsm._Powerup_Slot2, "Icon").GetComponent<UISprite>().spriteName = pair.Key.ImageName;
                                    LgBaseClass.GameObjectFindChild(parentFsm._Powerup_Slot2, "NameLabel").GetComponent<UILabel>().text = pair.Key.DisplayName;
                                    parentFsm._Powerup_Slot2_Info = pair.Key;
                                    LgBaseClass.GameObjectFindChild(go, "SelectedContainer").SetActive(true);
                                }
                                else if (parentFsm._Powerup_Slot3_Info == null)
                                {
                                    bNeedSpace = true;
                                    LgBaseClass.GameObjectFindChild(parentFsm._Powerup_Slot3, "IconRoot").SetActive(true);
                                    LgBaseClass.GameObjectFindChild(parentFsm._Powerup_Slot3, "Icon").GetComponent<UISprite>().spriteName = pair.Key.ImageName;
                                    LgBaseClass.GameObjectFindChild(parentFsm._Powerup_Slot3, "NameLabel").GetComponent<UILabel>().text = pair.Key.DisplayName;
                                    parentFsm._Powerup_Slot3_Info = pair.Key;
                                    LgBaseClass.GameObjectFindChild(go, "SelectedContainer").SetActive(true);
                                }
                            }
                            // The loop stops at the first matching item, so at most one slot is
                            // filled or cleared per click.
                            break;
                        }
                    }

                    // The click sound and total refresh happen only when a slot was filled; the
                    // clear path gets both from ClickedButton_PowerupSlot.
                    if (bNeedSpace == true)
                    {
                        //clicked
                        Bbh.SoundPlayer.ButtonClick();
                        SetPowerupTotal();
                    }
                }
            }

            /// <summary>
            /// Empties a filled slot, recomputes the total, and removes the selected marker from
            /// the list item with the same UniqueId. Clicking an already empty slot does nothing.
            /// </summary>
            void ClickedButton_PowerupSlot(GameObject go)
            {
                if (bBlockInteraction == false)
                {
                    bool bClearedOne = false;
                    string powerupUksToClear = string.Empty;
                    
                    // A slot is cleared only if it is the clicked object and its info is set; its
                    // UniqueId is kept for the list lookup below.
                    if (go.GetInstanceID() == parentFsm._Powerup_Slot1.GetInstanceID() && parentFsm._Powerup_Slot1_Info != null)
                    {
                        bClearedOne = true;
                        LgBaseClass.GameObjectFindChild(parentFsm._Powerup_Slot1, "IconRoot").SetActive(false);
                        powerupUksToClear = parentFsm._Powerup_Slot1_Info.UniqueId;
                        parentFsm._Powerup_Slot1_Info = null;
                    }
                    else if (go.GetInstanceID() == parentFsm._Powerup_Slot2.GetInstanceID() && parentFsm._Powerup_Slot2_Info != null)
                    {
                        bClearedOne = true;
                        LgBaseClass.GameObjectFindChild(parentFsm._Powerup_Slot2, "IconRoot").SetActive(false);
                        powerupUksToClear = parentFsm._Powerup_Slot2_Info.UniqueId;
                        parentFsm._Powerup_Slot2_Info = null;
                    }
                    else if (go.GetInstanceID() == parentFsm._Powerup_Slot3.GetInstanceID() && parentFsm._Powerup_Slot3_Info != null)
                    {
                        bClearedOne = true;
                        LgBaseClass.GameObjectFindChild(parentFsm._Powerup_Slot3, "IconRoot").SetActive(false);
                        powerupUksToClear = parentFsm._Powerup_Slot3_Info.UniqueId;
                        parentFsm._Powerup_Slot3_Info = null;
                    }
                    
                    // The total is refreshed only after a slot was actually cleared, so clicks on
                    // empty slots leave the cost as it is.
                    if (bClearedOne)
                    {
                        //clicked
                        Bbh.SoundPlayer.ButtonClick();
                        SetPowerupTotal();
                        
                        //look for the right unselect container
                        foreach (var pair in parentFsm._PowerupDict)
                        {
                            // The first dictionary entry with the cleared UniqueId loses its
                            // selected marker.
                            if (pair.Key.UniqueId == powerupUksToClear)
                            {
                                LgBaseClass.GameObjectFindChild(pair.Value, "SelectedContainer").SetActive(false);
                                break;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Each frame it handles an external close request, keeps the popup placed, fades in
            /// the objectives once, and applies the held scroll-arrow delta.
            /// </summary>
            protected override void FrameUpdate()
            {
                // The external close swaps to AnimatingOutState without a delay, and bCanceled
                // keeps its current value.
                if (parentFsm.bDoDestroyMe)
                {
                    bBlockInteraction = true;
                    SwapState(new AnimatingOutState());
                }

                // The popup is re-anchored every frame so it follows the hovered item while the
                // list scrolls.
                PopupPosition();

                
                // The objectives fade in once the animal spot's animation has finished, and the
                // flag on the outer machine stops a repeat.
                if (parentFsm._bHaveshownObjective == false &&
                    parentFsm._AnimalSpot.GetComponent<Animation>().isPlaying == false)
                {
                    parentFsm._bHaveshownObjective = true;
                    AnimationManager.PlayAnimation(parentFsm._Objectives_Root,
                                                         BbhGuiAnimBank.Animations.Fade_In, false, false);

                }

                // The held arrow's delta is added every frame and is zero while no arrow is held.
                parentFsm._Powerup_Scrollbar.value += _ScrollButtonDelta;
            }

            /// <summary>
            /// Places the popup at the hovered widget's world position, then lifts it 150 units and
            /// clamps its local x so it stays inside the screen width.
            /// </summary>
            private void PopupPosition()
            {
                if (bShowingPopup)
                {
                    //calc popup position constraints
                    int halfPopupWidth = parentFsm._Popup_Bg.width;
                    // Despite its name, halfPopupWidth holds the full background width, and it is
                    // halved here. For example, a screen width of 950 and a popup width of 300
                    // give popupMin = 475 - 150 = 325, so x is clamped to [-325, 325].
                    int popupMin = Mathf.FloorToInt(screenWidth / 2f) - Mathf.FloorToInt(halfPopupWidth / 2f);
                    int popupMax = -popupMin;


                    // World position is copied first, then adjusted in local space, so the clamp
                    // works in the parent's coordinates.
                    parentFsm._Popup_Root.transform.position = _CurrentQuestHoverGo.transform.position;
                    
                    Vector3 tp = parentFsm._Popup_Root.transform.localPosition;
                    parentFsm._Popup_Root.transform.localPosition = new Vector3(Mathf.Clamp(tp.x, popupMax, popupMin), tp.y + 150f, tp.z);
                }
            }

            /// <summary>
            /// Show fills the popup from a fresh lookup by UniqueId, sizes the background to the
            /// widest label, and sets alpha 1. Any hide, or a show without a powerup, sets alpha 0.
            /// </summary>
            void SetPopup(bool show, PowerupData.PowerupInfo powerup = null, GameObject go = null)
            {
                if (show && powerup != null)
                {
                    // The info is fetched again by UniqueId instead of using the passed object
                    // directly.
                    PowerupData.PowerupInfo info = PowerupData.GetPowerupById(powerup.UniqueId);
                    _CurrentQuestHoverGo = go;
                    parentFsm._Popup_TitleLabel.text = info.DisplayName;
                    parentFsm._Popup_DescriptionLabel.text = info.Description;
                    string powerupCost = info.GetCost().ToString();
                    parentFsm._Popup_CostLabel.text = "[FFFF66]Cost: " + powerupCost;
                    // The background is 80 wider than the widest of the three labels; for example,
                    // widths of 200, 340 and 120 give a background 420 wide.
                    int furthest = 0;
                    if (parentFsm._Popup_TitleLabel.width > furthest)
                    {
                        furthest = parentFsm._Popup_TitleLabel.width;
                    }
                    if (parentFsm._Popup_DescriptionLabel.width > furthest)
                    {
                        furthest = parentFsm._Popup_DescriptionLabel.width;
                    }
                    if (parentFsm._Popup_CostLabel.width > furthest)
                    {
                        furthest = parentFsm._Popup_CostLabel.width;
                    }

                    parentFsm._Popup_Bg.width = 80 + furthest;
                    
                    parentFsm._Popup_Root.GetComponent<AnimatedAlpha>().alpha = 1f;
                    bShowingPopup = true;
                }
                else
                {
                    parentFsm._Popup_Root.GetComponent<AnimatedAlpha>().alpha = 0f;
                    bShowingPopup = false;
                }
            }

            /// <summary>
            /// Hides the popup on exit, so it doesn't stay visible during the gun store or the
            /// close animation.
            /// </summary>
            protected override void ExitState()
            {
                SetPopup(false);
            }
        }
        #endregion

        #region OpenWeaponState
        /// <summary>
        /// Opens the gun store, not in tutorial mode, then waits for it to close and returns to a
        /// new IdleState, which re-registers every handler.
        /// </summary>
        private class OpenWeaponState : BaseState
        {
            protected override void EnterState()
            {
                BbhGunStoreFsm.Create(false);
                AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(ScreenClosedHandler);
            } 
            
            /// <summary>
            /// Other screens closing are ignored; only the gun store's close message moves on.
            /// </summary>
            void ScreenClosedHandler(BbhFsmMessages.Gui.ScreenClosed m)
            {
                if (m.ScreenName == LgObject.GetDefaultName<BbhGunStoreFsm>())
                {
                    SwapState(new IdleState());
                }
            }
        }
        #endregion

        #region WeaponUpgradeTutorialState
        /// <summary>
        /// Runs the weapon upgrade tutorial as a chain driven by screen-closed messages: the
        /// introduction popup, then the weapon button arrow, then the gun store in tutorial mode,
        /// then the conclusion popup, then IdleState. Each step flag is set by one step and cleared
        /// when the next begins.
        /// </summary>
        private class WeaponUpgradeTutorialState : BaseState
        {
            /// <summary>
            /// bStep1 waits for the introduction popup to close, bStep2 allows the weapon click and
            /// waits for the gun store to close, and bStep3 waits for the conclusion popup to
            /// close.
            /// </summary>
            private bool bStep1 = false;
            private bool bStep2 = false;
            private bool bStep3 = false;
            
            /// <summary>
            /// Only the weapon button gets a click handler here, so close, start and powerup clicks
            /// aren't handled during the tutorial.
            /// </summary>
            protected override void EnterState()
            {
                SetClickHandler(parentFsm._WeaponButton, ClickedButton_Weapon);
                Introduction();
                AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(ScreenClosedHandler);
            }
            
            /// <summary>
            /// Character popup closes advance step 1 or step 3, and gun store closes advance step
            /// 2; a close with no step pending is ignored.
            /// </summary>
            void ScreenClosedHandler(BbhFsmMessages.Gui.ScreenClosed m)
            {
                if (m.ScreenName == LgObject.GetDefaultName<BbhCharacterPopupFsm>())
                {
                    if (bStep1)
                    {
                        bStep1 = false;
                        ShowGunButtonArrow();
                    }
                    if (bStep3)
                    {
                        bStep3 = false;
                        // The tutorial is marked as done and saved before returning to IdleState,
                        // so AnimatingInState won't start it again on a later preview.
                        Bbh.PlayerProgression.SetHasHappened(BbhPlayerProgressionFsm.OneTimeEvent.WeaponScreenTutorial);
                        Bbh.Server.SaveGame();
                        SwapState(new IdleState());
                    }
                }
                if (m.ScreenName == LgObject.GetDefaultName<BbhGunStoreFsm>()) 
                {
                    if (bStep2)
                    {
                        bStep2 = false;
                        Conclusion();
                    }
                }
            }
            
            void Introduction()
            {
                string characterName = Bbh.Strings.Lookup("TITLE_RANGERSARAH");
                string description = Bbh.Strings.Lookup("ST_RANGERSARAH_UPGRADE");
                string button1 = Bbh.Strings.Lookup("OK");
                BbhCharacterPopupFsm.Create(CharacterType.Ranger01, characterName, description, button1);
                bStep1 = true;
            }

            /// <summary>
            /// bStep2 both allows the weapon click and marks that the next gun store close should
            /// trigger the conclusion.
            /// </summary>
            void ShowGunButtonArrow()
            {
                bStep2 = true;
                parentFsm._WeaponTutorial.SetActive(true);
            }
            
            void ClickedButton_Weapon(GameObject go)
            {
                // Weapon clicks before the arrow appears are ignored.
                if (bStep2)
                {
                    Bbh.SoundPlayer.ButtonClick();
                    AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out, false, false);
                    
                    bool bDifficultyTutorial = true;
                    // The gun store opens in tutorial mode, and the arrow is hidden as it opens.
                    BbhGunStoreFsm.Create(bDifficultyTutorial);
                    parentFsm._WeaponTutorial.SetActive(false);
                }
            }
            
            /// <summary>
            /// The closing popup arms bStep3, and its close message finishes the tutorial.
            /// </summary>
            void Conclusion()
            {
                string characterName = Bbh.Strings.Lookup("TITLE_RANGERSARAH");
                string description = Bbh.Strings.Lookup("ST_RANGERSARAH_UPGRADE2");
                string button1 = Bbh.Strings.Lookup("OK");
                BbhCharacterPopupFsm.Create(CharacterType.Ranger01, characterName, description, button1);
                bStep3 = true;
            }

            /// <summary>
            /// Empty override, so nothing is reset on exit.
            /// </summary>
            protected override void ExitState()
            {
            }
        }
        #endregion
        
        #region AnimatingOutState
        /// <summary>
        /// Unblurs the map on non-mobile platforms, plays the slide-out and fade-out animations,
        /// and destroys the machine once the fade and the main window have stopped animating.
        /// </summary>
        private class AnimatingOutState : BaseState
        {
            protected override void EnterState()
            {
                base.EnterState();

            	// Undoes the blur from StartAnims under the same platform test.
            	if(Bbh.HuntMapScreenFsm != null 
				&& !LgBaseClass.IsIos()
				&& !LgBaseClass.IsAndroid())
			        	Bbh.HuntMapScreenFsm.Blur(false);


                // The main window, the animal spot and the objectives move out while the fade
                // fades out.
                AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Slide_Bottom_Out, true, false);
                AnimationManager.PlayAnimation(parentFsm._AnimalSpot, BbhAnimalAnimBank.Animations.HuntReport_MoveDown_Fast, false, false);
                AnimationManager.PlayAnimation(parentFsm._Objectives_Root, BbhGuiAnimBank.Animations.Slide_Bottom_Out, false, false);
                AnimationManager.PlayAnimation(parentFsm._Fade, BbhGuiAnimBank.Animations.Fade_Out, true, false);
                
                // WaitOnAnimation is polled after a 0.01 delay.
                DelayFrameUpdate(0.01f);
                SetFrameUpdateHandler(WaitOnAnimation);
            }

            /// <summary>
            /// Only the fade and the main window are waited on; the animal spot and objectives
            /// animations aren't checked before Destroy.
            /// </summary>
            void WaitOnAnimation()
            {
                if (parentFsm._Fade.GetComponent<Animation>().isPlaying == false && parentFsm._MainRoot.GetComponent<Animation>().isPlaying == false)
                {
                    // The handler is removed before Destroy so this check doesn't run again on the
                    // destroyed screen.
                    SetFrameUpdateHandler(null);
                    parentFsm.Destroy();
                }
            }
        }
        #endregion
    }
}
