/*
 * Runs the quest screen as a chain of states that share the outer object's fields. InitState
 * instantiates the layout, finds its parts by UID and builds one pooled area panel per area that
 * has quests, with one pooled quest tile per quest, all recorded in _AreaEntries_List.
 * AnimatingInState slides the screen in and tweens the scroll bar to a position chosen from the
 * player's current map area. IdleState wires click, hover and press handlers and shows a reward
 * popup, and QuestCollectState asks the server for cash and jug rewards, waits for every reply,
 * then marks quests collected and saves. AnimatingOutState slides the screen out and calls
 * Destroy, which clears the single instance kept in Bbh.QuestScreen by Create.
 */
using System.Collections.Generic;
using BelviMex;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmMessages;
using static BelviMex.LgFsmHelperStates;
using UnityEngine;

namespace BbhGame
{
    /// <summary>
    /// Modal quest list screen; the nested states below read and write its fields through
    /// parentFsm, and only one instance is kept at a time through Create.
    /// </summary>
    public class BbhQuestScreenFsm : LgFsm
    {
        /// <summary>
        /// Set by CloseThisScreen and polled only in IdleState.FrameUpdate, so a close request
        /// takes effect once the screen reaches the idle state.
        /// </summary>
        bool bDoDestroyMe = false;
        /// <summary>
        /// Sent as the cancel flag of the ScreenClosed broadcast in Destroy; nothing in this class
        /// sets it to true.
        /// </summary>
        bool bCanceled = false;

        /// <summary>
        /// Root of the instantiated layout, passed to Object.Destroy when the screen is torn down.
        /// </summary>
        GameObject _MainPrefab;
        GameObject _MainRoot;
        GameObject _Fade;
        GameObject _CloseButton;
        GameObject _Scrollview;
        GameObject _AreaTemplate;
        GameObject _QuestTemplate;
        GameObject _Popup_Root;
        UILabel _Popup_TitleLabel;
        UILabel _Popup_DescriptionLabel;
        UILabel _Popup_RewardLabel;
        UISprite _Popup_Bg;

        /// <summary>
        /// Area panels and quest tiles are taken from these two pools during SetupAreas; Destroy
        /// releases both pools after the layout is destroyed.
        /// </summary>
        LgGameObjectPool _AreaPool;
        LgGameObjectPool _QuestPool;

        /// <summary>
        /// Hidden in InitState; IdleState shows it only while some quest is complete but not yet
        /// collected.
        /// </summary>
        GameObject _CollectAllButton;

        List<string> _AreaId_List = new List<string>();
        /// <summary>
        /// Filled once by SetupAreas in the order AreaData returns the areas; every click, hover
        /// and collect-all lookup scans it in order.
        /// </summary>
        List<AreaEntry> _AreaEntries_List = new List<AreaEntry>();

        /// <summary>
        /// One displayed area: its panel object and the quest entries placed in its grid.
        /// </summary>
        class AreaEntry : LgBaseClass
        {
            public string UniqueId;
            public string DisplayName;
            public List<QuestEntry> Quests;
            public GameObject AreaGo;
        }

        /// <summary>
        /// Snapshot of one quest taken when the screen is built; bIsCompleted and bIsCollected are
        /// read from progression once and are not updated by a later collection.
        /// </summary>
        class QuestEntry : LgBaseClass
        {
            public string UniqueId;
            public string DisplayName;
            public string Description;
            public int CurrentProgress;
            public int TargetProgress;
            public string IconName;
            public bool bIsCompleted;
            public bool bIsCollected;
            public GameObject QuestGo;
            public GameObject Button;
            /// <summary>
            /// Source of the rewards, description and ID used by the popup and by
            /// QuestCollectState.
            /// </summary>
            public QuestData.QuestInfo QuestInfo;
            /// <summary>
            /// Effect children found under the tile's CollectEffect object and started in
            /// QuestCollectState.ExitState.
            /// </summary>
            public GameObject CashEffect;
            public GameObject JugEffect;
            public GameObject XpEffect;
        }

        /// <summary>
        /// Every instance starts in InitState, which builds the whole screen.
        /// </summary>
        public BbhQuestScreenFsm()
        {
            SwapState(new InitState());
        }

        /// <summary>
        /// Shared base for every state, giving them the tile view helpers and the collect-all
        /// check.
        /// </summary>
        class BaseState : LgNguiFsmState<BbhQuestScreenFsm>
        {
            public BaseState()
            {
            }

            /// <summary>
            /// Completed but not collected: shows the collect Button and the completed view, hides
            /// progress and the collected marker.
            /// </summary>
            protected void SetQuestCompleted(QuestEntry quest)
            {
                quest.QuestGo.GameObjectFindChild("Button").SetActive(true);
                quest.QuestGo.GameObjectFindChild("CollectedContainer").SetActive(false);
                quest.QuestGo.GameObjectFindChild("ProgressContainer").SetActive(false);
                quest.QuestGo.GameObjectFindChild("EffectsContainer").SetActive(true);
                quest.QuestGo.GameObjectFindChild("CompletedContainer").SetActive(true);
            }

            /// <summary>
            /// Same as the completed view except the Button is hidden and the collected marker
            /// shown; hiding the Button stops further clicks and keeps the quest out of
            /// collect-all.
            /// </summary>
            protected void SetQuestCollected(QuestEntry quest)
            {
                quest.QuestGo.GameObjectFindChild("Button").SetActive(false);
                quest.QuestGo.GameObjectFindChild("CollectedContainer").SetActive(true);
                quest.QuestGo.GameObjectFindChild("ProgressContainer").SetActive(false);
                quest.QuestGo.GameObjectFindChild("EffectsContainer").SetActive(true);
				quest.QuestGo.GameObjectFindChild("CompletedContainer").SetActive(true);
            }

            /// <summary>
            /// Shows the collect-all button if any quest is complete and not yet collected,
            /// stopping at the first one found, and plays a scale-up animation when it is shown.
            /// Called on every entry to IdleState, so after a collection the button hides once
            /// nothing is left.
            /// </summary>
            protected void SetCollectAllButton()
            {
                bool bHaveQuestDone = false;

                for (int i = 0; i < parentFsm._AreaEntries_List.Count; ++i)
                {
                    for (int j = 0; j < parentFsm._AreaEntries_List[i].Quests.Count; ++j)
                    {
                        QuestEntry quest = parentFsm._AreaEntries_List[i].Quests[j];
                        // Asks QuestProgression for the current state instead of reading the
                        // cached flags, so quests collected earlier in this session do not count.
                        if ((Bbh.QuestProgression.IsQuestComplete(quest.QuestInfo.UniqueId)) &&
                           (!Bbh.QuestProgression.IsQuestCollected(quest.QuestInfo.UniqueId)))
                        {
                            bHaveQuestDone = true;
                            break;
                        }
                    }

                    if (bHaveQuestDone)
                        break;
                }

                parentFsm._CollectAllButton.SetActive(bHaveQuestDone);
                if (bHaveQuestDone)
                {
                    AnimationManager.PlayAnimation(parentFsm._CollectAllButton, BbhGuiAnimBank.Animations.ScaleUp_SuperFast);
                }
            }
        }

        class InitState : BaseState
        {
            public InitState()
            {
            }

            /// <summary>
            /// The order matters: the layout must exist before its parts are looked up, and the
            /// pools must exist before SetupAreas takes elements from them.
            /// </summary>
            protected override void EnterState()
            {
                base.EnterState();

                // instantiate the pre-made layout
                var prefab = AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "Quests", typeof(GameObject));
                var go = AssetManager.InstantiatePrefab(prefab);
                // Parented under the shared UI root with its local transform reset so the layout
                // sits at the root's origin.
                go.transform.parent = BbhMainFsm._UiScreenRoot.transform;
                go.transform.localPosition = Vector3.zero;
                go.transform.localRotation = Quaternion.identity;
                go.transform.localScale = Vector3.one;
                
                parentFsm._MainPrefab = AssetManager.FindGameObjectByUID(1425578924); // keep this for destroying later
                parentFsm._MainRoot = AssetManager.FindGameObjectByUID(1425578925);
                // The main root, fade and popup start at alpha 0, so nothing is visible until
                // AnimatingInState sets the main root to full alpha.
                parentFsm._MainRoot.GetComponent<AnimatedAlpha>().alpha = 0.0f;
                parentFsm._Fade = AssetManager.FindGameObjectByUID(1425578926);
                parentFsm._Fade.GetComponent<AnimatedAlpha>().alpha = 0.0f;
                parentFsm._CloseButton = AssetManager.FindGameObjectByUID(1425578927);

                parentFsm._Popup_Root = AssetManager.FindGameObjectByUID(1429639311);
                parentFsm._Popup_Root.GetComponent<AnimatedAlpha>().alpha = 0.0f;
                // Popup labels and background are cached here because SetPopup and PopupPosition
                // use them on every hover and every frame.
                parentFsm._Popup_TitleLabel = parentFsm._Popup_Root.GameObjectFindChild("TitleLabel").GetComponent<UILabel>();
                parentFsm._Popup_DescriptionLabel = parentFsm._Popup_Root.GameObjectFindChild("DescriptionLabel").GetComponent<UILabel>();
                parentFsm._Popup_RewardLabel = parentFsm._Popup_Root.GameObjectFindChild("RewardLabel").GetComponent<UILabel>();
                parentFsm._Popup_Bg = parentFsm._Popup_Root.GameObjectFindChild("Bg").GetComponent<UISprite>();

                parentFsm._Scrollview = AssetManager.FindGameObjectByUID(1429627196);
                parentFsm._AreaTemplate = AssetManager.FindGameObjectByUID(1429627197);
                parentFsm._QuestTemplate = AssetManager.FindGameObjectByUID(1429627198);

                // Templates come from the layout just found; each UseElement call below hands out
                // one element for an area panel or a quest tile.
                parentFsm._AreaPool = new LgGameObjectPool("_AreaPool", parentFsm._AreaTemplate, false, 10, 100);
                parentFsm._QuestPool = new LgGameObjectPool("_QuestPool", parentFsm._QuestTemplate, false, 10, 100);

                parentFsm._CollectAllButton = AssetManager.FindGameObjectByUID(1438836641);
                // Kept hidden through the intro; IdleState decides whether to show it.
                parentFsm._CollectAllButton.SetActive(false);

                SetupAreas();

                // The fade starts here while the panel itself stays at alpha 0 until the next
                // states.
                AnimationManager.PlayAnimation(parentFsm._Fade, BbhGuiAnimBank.Animations.Fade_In);

                // CleanupAreas runs as the frame update after a short delay, so the table and
                // scroll view are repositioned only after every panel has been created.
                DelayFrameUpdate(0.05f);
                SetFrameUpdateHandler(CleanupAreas);
            }

            /// <summary>
            /// Builds an AreaEntry for each area with at least one quest, creates and fills its
            /// tiles, sizes the panel, sets the locked overlay, then sets each tile's completed or
            /// collected view.
            /// </summary>
            private void SetupAreas()
            {
                AreaData.AreaInfo[] areas = AreaData.GetAllAreas();
                for (int i = 0; i < areas.Length; ++i)
                {
                    QuestData.QuestInfo[] quests = QuestData.GetQuestsForArea(areas[i].UniqueId);
                    // Areas without quests get no panel and no entry, so they never appear in
                    // _AreaEntries_List.
                    if (quests.Length > 0)
                    {
                        AreaEntry entry = new AreaEntry();
                        entry.UniqueId = areas[i].UniqueId;                        
                        
                        // Panel title is the area name with " quests" appended.
                        entry.DisplayName = areas[i].Name + " quests";

                        entry.AreaGo = parentFsm._AreaPool.UseElement();

                        entry.AreaGo.GameObjectFindChild("TitleLabel").GetComponent<UILabel>().text = entry.DisplayName;

                        // add grid
                        var grid = entry.AreaGo.GameObjectFindChild("Grid");

                        entry.Quests = new List<QuestEntry>();
                        for (int j = 0; j < quests.Length; ++j)
                        {
                            QuestEntry q = new QuestEntry();
                            q.QuestInfo = quests[j];
                            q.UniqueId = quests[j].UniqueId;
                            q.DisplayName = quests[j].DisplayName;
                            // Quests that do not reset get the " [ONCE ONLY]" suffix on the name
                            // shown on the tile and in the popup.
                            if (quests[j].QuestResets == false)
                            {
                                q.DisplayName += " [ONCE ONLY]";
                            }
                            q.IconName = quests[j].Icon;
                            // Progress is read from QuestProgression once here; the label and bar
                            // are not updated while the screen stays open.
                            q.CurrentProgress = Bbh.QuestProgression.GetQuestStepsComplete(q.QuestInfo.UniqueId);
                            q.TargetProgress = quests[j].RequirementNumber;
                            q.bIsCompleted = Bbh.QuestProgression.IsQuestComplete(q.QuestInfo.UniqueId);
                            q.bIsCollected = Bbh.QuestProgression.IsQuestCollected(q.QuestInfo.UniqueId);

                            // Each tile is placed in the area's grid with its local transform
                            // reset, so the grid's Reposition decides its final place.
                            q.QuestGo = parentFsm._QuestPool.UseElement();
                            q.QuestGo.transform.parent = grid.transform;
                            q.QuestGo.transform.localPosition = Vector3.zero;
                            q.QuestGo.transform.localScale = Vector3.one;
                            q.QuestGo.transform.localRotation = Quaternion.identity;

                            GameObject dailyStuff = q.QuestGo.GameObjectFindChild("DailyStuff");

                            bool isDaily = (quests[j].ResetType == QuestData.ResetType.Daily);
                            if (isDaily)
                            {
                                // prefix the daily quests with "z_" so 
                                // they are the last items in the grid
                                q.QuestGo.name = "z_" + quests[j].UniqueId;
                            }
                            // The daily section of the tile is shown only for quests with the
                            // daily reset type.
                            dailyStuff.SetActive(isDaily);

                            q.Button = q.QuestGo.GameObjectFindChild("Button");
                            // For example 3 steps done out of 10 shows "3/10" and fills the bar to
                            // 0.3.
                            q.QuestGo.GameObjectFindChild("ProgressLabel").GetComponent<UILabel>().text = q.CurrentProgress.ToString() + "/" + q.TargetProgress.ToString();
                            q.QuestGo.GameObjectFindChild("Progress Bar").GetComponent<UIProgressBar>().value = (float)q.CurrentProgress / (float)q.TargetProgress;
                            q.QuestGo.GameObjectFindChild("IconSprite").GetComponent<UISprite>().spriteName = q.IconName;

                            GameObject effects = q.QuestGo.GameObjectFindChild("CollectEffect");
                            q.CashEffect = effects.GameObjectFindChild("Cash");
                            q.JugEffect = effects.GameObjectFindChild("Jugs");
                            q.XpEffect = effects.GameObjectFindChild("Xp");

                            // The same three destination objects are looked up for every tile; if
                            // one is not found, that effect's target is left unchanged.
                            GameObject cashTarget = AssetManager.FindGameObjectByUID(1425505576);
                            if (cashTarget != null)
                            {
                                q.CashEffect.GetComponent<ObjectBarfToDesitinationHelper>().TargetDestination = cashTarget.GameObjectFindChild("Icon");
                            }

                            GameObject jugTarget = AssetManager.FindGameObjectByUID(1425505577);
                            if (jugTarget != null)
                            {
                                q.JugEffect.GetComponent<ObjectBarfToDesitinationHelper>().TargetDestination = jugTarget.GameObjectFindChild("Icon");
                            }

                            GameObject xpTarget = AssetManager.FindGameObjectByUID(1425505578);
                            if (xpTarget != null)
                            {
                                q.XpEffect.GetComponent<ObjectBarfToDesitinationHelper>().TargetDestination = xpTarget.GameObjectFindChild("Icon");
                            }
                            
                            entry.Quests.Add(q);
                        }

                        // Lays out the tiles once all of them are in the grid, so the sort by name
                        // places the "z_" daily tiles last.
                        grid.GetComponent<UIGrid>().Reposition();

                        // 7 quests per row expand them working down
                        int rows = Mathf.CeilToInt((float)quests.Length / (float)7);

                        // now resize the background sprite
                        var bg = entry.AreaGo.GameObjectFindChild("AreaBg").GetComponent<UISprite>();
                        // Worked example: 9 quests give rows = ceil(9 / 7) = 2, so the height is
                        // 95 + 2 × 175 = 445; 7 quests give 1 row and a height of 270.
                        bg.height = 95 + (rows * 175); // adjust this with the offset and the amount per row

                        // setup locked sprites
                        var lockedArea = entry.AreaGo.GameObjectFindChild("AreaBgLocked").GetComponent<UISprite>();
                        // The locked overlay matches the background height and is active only
                        // while the player has not unlocked this area.
                        lockedArea.height = bg.height;
                        lockedArea.gameObject.SetActive(!Bbh.CurrentPlayer.AreaProgress.IsAreaUnlocked(areas[i].UniqueId));

                        // The collider is centred at minus half the height with the sprite's size,
                        // so for a height of 445 it is centred at -222.5 and spans 0 to -445
                        // vertically.
                        lockedArea.GetComponent<BoxCollider>().center = new Vector3(0.0f, -(lockedArea.height / 2.0f), 0.0f);
                        lockedArea.GetComponent<BoxCollider>().size = new Vector3(lockedArea.width, lockedArea.height, 0.0f);

                        lockedArea.SetDirty();
                        
                        // Only areas that reached this point are kept, so indices in
                        // _AreaEntries_List do not match indices in the AreaData array.
                        parentFsm._AreaEntries_List.Add(entry);
                    }
                }

                // Second pass sets each tile's view: collected takes priority over completed, and
                // a quest that is neither keeps the layout the tile had when taken from the pool.
                for (int i = 0; i < parentFsm._AreaEntries_List.Count; ++i)
                {
                    for (int j = 0; j < parentFsm._AreaEntries_List[i].Quests.Count; ++j)
                    {
                        if (parentFsm._AreaEntries_List[i].Quests[j].bIsCollected)
                        {
                            SetQuestCollected(parentFsm._AreaEntries_List[i].Quests[j]);
                        }
                        else if (parentFsm._AreaEntries_List[i].Quests[j].bIsCompleted)
                        {
                            SetQuestCompleted(parentFsm._AreaEntries_List[i].Quests[j]);
                        }
                    }
                }

                // Only when the collected-quest metric is zero or below, it is counted up from the
                // cached collected flags; for example 0 with three collected quests becomes 3,
                // while any positive value is left as it is.
                if (Bbh.CurrentPlayer.Metrics.TotalNumberOfQuestsCollected <= 0)
                {
                    for (int i = 0; i < parentFsm._AreaEntries_List.Count; ++i)
                    {
                        for (int j = 0; j < parentFsm._AreaEntries_List[i].Quests.Count; ++j)
                        {
                            if (parentFsm._AreaEntries_List[i].Quests[j].bIsCollected)
                            {
                                Bbh.CurrentPlayer.Metrics.TotalNumberOfQuestsCollected++;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Runs once as the frame update: lays out the area table, resets the scroll position,
            /// then moves to AnimatingInState after a short DelaySwapState wait.
            /// </summary>
            private void CleanupAreas()
            {
                parentFsm._Scrollview.GetComponent<UITable>().Reposition();
                parentFsm._Scrollview.GetComponent<UIScrollView>().ResetPosition();
                SwapState(new DelaySwapState(new AnimatingInState(), 0.05f));
            }
        }

        /// <summary>
        /// Slides the screen in and tweens the vertical scroll bar from a start value to a target
        /// value chosen from the player's current map area.
        /// </summary>
        class AnimatingInState : BaseState
        {
            float areaCount = 4.0f;
            string currentAreaId;
            /// <summary>
            /// Start and target come from the area switch in EnterState; scrollbarPercent runs from
            /// 0 to 1 across the tween.
            /// </summary>
            float scrollbarTarget;
            float scrollbarStart;
            float scrollbarPercent;
            static Dictionary<string, int> hm;

            public AnimatingInState()
            {
            }


            protected override void EnterState()
            {

                // Blurs the hunt map behind the screen only while no hunt preview is open;
                // AnimatingOutState removes the blur under the same condition.
                if (Bbh.HuntMapScreenFsm != null && Bbh.HuntPreviewFsm == null)
                {
                    Bbh.HuntMapScreenFsm.Blur(true);
                }
                
                parentFsm._Scrollview.GetComponent<UIScrollView>().UpdateScrollbars(true);

                // Alpha is raised from the 0 set in InitState just before the slide-in plays.
                parentFsm._MainRoot.GetComponent<AnimatedAlpha>().alpha = 1.0f;
                AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Slide_Bottom_In);

                currentAreaId = Bbh.CurrentPlayer.GetCurrentMapAreaId();

                // Each supported area maps to a scroll bar start and target value; for an unlisted
                // area the assert fires and both values stay 0, so the scroll bar stays at 0.
                switch (currentAreaId)
                {
                    case "Area_0001":
                        scrollbarTarget = 0f;
                        scrollbarStart = 0.5f;
                        break;

                    case "Area_0002":
                        scrollbarTarget = 0f;
                        scrollbarStart = 0.5f;
                        break;

                    case "Area_0003":
                        scrollbarTarget = 0.3f;
                        scrollbarStart = 1.0f;
                        break;

                    case "Area_0004":
                        scrollbarTarget = 0.6f;
                        scrollbarStart = 1.0f;
                        break;

                    case "Area_0005":
                        scrollbarTarget = 1.0f;
                        scrollbarStart = 0.5f; 
                        break;

                    default:
                        DebugAssert(false, "Add support for this area: " + currentAreaId);
                        break;
                }

                // Jumps the scroll bar to the start value so the first frame of the tween begins
                // there.
                parentFsm._Scrollview.GetComponent<UIScrollView>().verticalScrollBar.value = scrollbarStart;
            }

            /// <summary>
            /// The percent rises by twice the frame time, so the tween takes about half a second.
            /// For Area_0004 (start 1.0, target 0.6), at 0.5 the value is 0.5 × (0.6 − 1.0) + 1.0 =
            /// 0.8.
            /// </summary>
            protected override void FrameUpdate()
            {
                scrollbarPercent += (Time.deltaTime * 2.0f);

                // Clamping lets the percent reach exactly 1.0, which the equality check below
                // needs before moving to IdleState.
                scrollbarPercent = Mathf.Clamp(scrollbarPercent, 0.0f, 1.0f);
                parentFsm._Scrollview.GetComponent<UIScrollView>().verticalScrollBar.value = (scrollbarPercent * (scrollbarTarget - scrollbarStart)) + scrollbarStart;

                if (scrollbarPercent == 1.0f)
                {
                    SwapState(new IdleState());
                }
            }
        }

        /// <summary>
        /// Interactive state: handles close, collect, collect-all, and the hover popup, and polls
        /// for an outside close request.
        /// </summary>
        class IdleState : BaseState
        {
            /// <summary>
            /// Set once a close request arrives so the close and collect buttons ignore further
            /// clicks.
            /// </summary>
            bool bBlockInteraction = false;
            bool bShowingPopup = false;

            GameObject _CurrentQuestHoverGo;

            /// <summary>
            /// 95 percent of the fade background width, used as the horizontal range the popup is
            /// clamped to.
            /// </summary>
            int screenWidth;

            public IdleState()
            {
            }


            /// <summary>
            /// Entered again after every collection, so the collect-all button is re-checked and
            /// the handlers are set again each time.
            /// </summary>
            protected override void EnterState()
            {
                SetCollectAllButton();

                screenWidth = Mathf.FloorToInt(parentFsm._Fade.GameObjectFindChild("FadeBg").GetComponent<UISprite>().width * 0.95f);

                SetClickHandler(parentFsm._CloseButton, ClickedButton_Close);
                SetClickHandler(parentFsm._CollectAllButton, ClickedButton_CollectAll);

                for (int i = 0; i < parentFsm._AreaEntries_List.Count; ++i)
                {
                    for (int j = 0; j < parentFsm._AreaEntries_List[i].Quests.Count; ++j)
                    {                        
                        // Clicks are bound only to the collect Button, while hover and press on
                        // the whole tile both go to HoverButton_Quest, so a true value shows the
                        // popup and false hides it.
                        SetClickHandler(parentFsm._AreaEntries_List[i].Quests[j].Button, ClickedButton_CompleteQuest);
                        SetHoverHandler(parentFsm._AreaEntries_List[i].Quests[j].QuestGo, HoverButton_Quest);
                        SetPressHandler(parentFsm._AreaEntries_List[i].Quests[j].QuestGo, HoverButton_Quest);
                    }
                }
            }

            /// <summary>
            /// Hides the collect-all button at once so it cannot be pressed again before the
            /// collection finishes; SetCollectAllButton decides whether to show it when IdleState
            /// is entered again.
            /// </summary>
            private void ClickedButton_CollectAll(GameObject go)
            {
                go.SetActive(false);
                SwapState(new QuestCollectState(null, true));
            }

            private void ClickedButton_Close(GameObject go)
            {
                if (!bBlockInteraction)
                {
                    Bbh.SoundPlayer.ButtonClick();
                    AnimationManager.PlayAnimation(go.GameObjectFindChild("Flash"), BbhGuiAnimBank.Animations.Fade_Out);
                    // The short delay lets the flash animation start before the slide-out begins.
                    SwapState(new DelaySwapState(new AnimatingOutState(), 0.01f));
                }
            }

            /// <summary>
            /// Finds the quest whose Button is the clicked object by comparing instance IDs and
            /// starts a single collection for it; if no Button matches, only the click sound and
            /// flash happen.
            /// </summary>
            private void ClickedButton_CompleteQuest(GameObject go)
            {
                if (!bBlockInteraction)
                {
                    Bbh.SoundPlayer.ButtonClick();
                    AnimationManager.PlayAnimation(go.GameObjectFindChild("Flash"), BbhGuiAnimBank.Animations.Fade_Out);

                    bool bFound = false;
                    for (int i = 0; i < parentFsm._AreaEntries_List.Count; ++i)
                    {
                        for (int j = 0; j < parentFsm._AreaEntries_List[i].Quests.Count; ++j)
                        {
                            QuestEntry quest = parentFsm._AreaEntries_List[i].Quests[j];
                            if (quest.Button.GetInstanceID() == go.GetInstanceID())
                            {
                                bFound = true;

                                SwapState(new QuestCollectState(quest, false));
                                break;
                            }
                        }

                        if (bFound)
                            break;
                    }
                }
            }

            /// <summary>
            /// On hover or press, finds the tile by instance ID and shows its popup; any false
            /// value hides the popup whichever tile it came from.
            /// </summary>
            void HoverButton_Quest(GameObject go, bool hover)
            {
                if (hover)
                {
                    bool bFound = false;
                    for (int i = 0; i < parentFsm._AreaEntries_List.Count; ++i)
                    {
                        for (int j = 0; j < parentFsm._AreaEntries_List[i].Quests.Count; ++j)
                        {
                            if (parentFsm._AreaEntries_List[i].Quests[j].QuestGo.GetInstanceID() == go.GetInstanceID())
                            {
                                bFound = true;

                                SetPopup(true, parentFsm._AreaEntries_List[i].Quests[j]);
                                break;
                            }
                        }

                        if (bFound)
                            break;
                    }
                }
                else
                {
                    SetPopup(false);
                }
            }

            /// <summary>
            /// The close flag is checked before the popup is positioned, and the popup follows its
            /// tile on every frame while it is shown.
            /// </summary>
            protected override void FrameUpdate()
            {
                if (parentFsm.bDoDestroyMe)
                {
                    bBlockInteraction = true;
                    // Goes straight to AnimatingOutState without the short delay used by the close
                    // button.
                    SwapState(new AnimatingOutState());
                }

                PopupPosition();
            }

            /// <summary>
            /// Places the popup over the hovered tile, lifts it 150 units, and clamps its x so the
            /// background stays inside screenWidth. Example: screenWidth 1000 and background width
            /// 300 give maxX = 500 − 150 = 350 and minX = −350.
            /// </summary>
            void PopupPosition()
            {
                if (bShowingPopup)
                {
                    int bgWidth = parentFsm._Popup_Bg.width;
                    int maxX = Mathf.FloorToInt((float)screenWidth / 2.0f) - Mathf.FloorToInt((float)bgWidth / 2.0f);
                    int minX = -maxX;

                    // Copying the world position first lets the clamp below work in the popup's
                    // local space.
                    parentFsm._Popup_Root.transform.position = _CurrentQuestHoverGo.transform.position;

                    Vector3 localPos = parentFsm._Popup_Root.transform.localPosition;
                    parentFsm._Popup_Root.transform.localPosition = new Vector3(Mathf.Clamp(localPos.x, (float)minX, (float)maxX), 
                                                                                localPos.y + 150, 
                                                                                localPos.z);
                }
            }

            /// <summary>
            /// Fills the popup from the quest, builds the reward text, widens the background to the
            /// widest label, and shows the popup; with show false or a null quest it only hides the
            /// popup.
            /// </summary>
            void SetPopup(bool show, QuestEntry quest = null)
            {
                if (show && (quest != null))
                {
                    _CurrentQuestHoverGo = quest.QuestGo;

                    parentFsm._Popup_TitleLabel.text = quest.DisplayName;
                    parentFsm._Popup_DescriptionLabel.text = quest.QuestInfo.Description;
                    
                    // Each positive reward is added in the order jugs, cash, XP, with ", " only
                    // between parts; for example 5 jugs and 20 XP give "5 <jugs>, 20 <XP>" using
                    // the looked-up words.
                    string reward = string.Empty;
                    string seperator = ", ";
                    if (quest.QuestInfo.RewardJugs > 0)
                    {
                        if (reward != string.Empty)
                            reward += seperator;
                        reward +=  quest.QuestInfo.RewardJugs.NumberToStringWithCommas() + " " + Bbh.Strings.Lookup("POPUPS_JUGS");
                    }
                    if (quest.QuestInfo.RewardCash > 0)
                    {
                        if (reward != string.Empty)
                            reward += seperator;
                        reward +=  quest.QuestInfo.RewardCash.NumberToStringWithCommas() + " " + Bbh.Strings.Lookup("POPUPS_CASH");
                    }
                    if (quest.QuestInfo.RewardXp > 0)
                    {
                        if (reward != string.Empty)
                            reward += seperator;
                        reward +=  quest.QuestInfo.RewardXp.NumberToStringWithCommas() + " " + Bbh.Strings.Lookup("POPUPS_XP");
                    }
                    // The reward list is appended directly after the looked-up rewards heading,
                    // with nothing added between them.
                    parentFsm._Popup_RewardLabel.text = "[66FF66]" + Bbh.Strings.Lookup("POPUPS_REWARDS") + reward;

                    int labelWidth = 0; 
                    if (parentFsm._Popup_TitleLabel.width > labelWidth)
                        labelWidth = parentFsm._Popup_TitleLabel.width;
                    if (parentFsm._Popup_DescriptionLabel.width > labelWidth)
                        labelWidth = parentFsm._Popup_DescriptionLabel.width;
                    if (parentFsm._Popup_RewardLabel.width > labelWidth)
                        labelWidth = parentFsm._Popup_RewardLabel.width;

                    // The background is 80 units wider than the widest of the three labels;
                    // PopupPosition uses this width for its clamp.
                    parentFsm._Popup_Bg.width = 80 + labelWidth;

                    parentFsm._Popup_Root.GetComponent<AnimatedAlpha>().alpha = 1.0f;

                    bShowingPopup = true;
                }
                else
                {
                    parentFsm._Popup_Root.GetComponent<AnimatedAlpha>().alpha = 0.0f;
                    bShowingPopup = false;
                }
            }

            /// <summary>
            /// Hides the popup so it does not stay on screen during collection or closing.
            /// </summary>
            protected override void ExitState()
            {
                SetPopup(false);
            }
        }

        /// <summary>
        /// Collects one quest, or all completed and uncollected quests, by first sending cash and
        /// jug totals to the server and applying the rest once every reply has arrived.
        /// </summary>
        class QuestCollectState : BaseState
        {
            /// <summary>
            /// Number of server requests still awaiting a reply: 0, 1 or 2, one for cash and one
            /// for jugs.
            /// </summary>
            int expectedReturns;
            QuestEntry _qEntry;
            bool _bCollectAll;
            int totalCash;
            int totalJugs;
            int totalXP;
            /// <summary>
            /// Holds the quest entries being collected, which CollectQuests and ExitState both
            /// walk.
            /// </summary>
            List<QuestEntry> _CompletedQuestIds = new List<QuestEntry>();

            /// <summary>
            /// IdleState passes either a quest with collect-all false, or null with collect-all
            /// true.
            /// </summary>
            public QuestCollectState(QuestEntry qEntry = null, bool bCollectAll = false)
            {
                _qEntry = qEntry;
                expectedReturns = 0;
                _bCollectAll = bCollectAll;
            }

            protected override void EnterState()
            {
                // Spinner and screen blocker stay on until ExitState, so the player cannot act
                // while requests are in flight.
                Bbh.ShowTransactionSpinner(true);
                Bbh.ScreenBlockerFsm.EnableBlocker(true, true);

                // Registered before any request is sent so that no reply is missed.
                AddMessageHandler<BbhFsmMessages.Server.CurrencyModifyResponse>(ServerModifiedHandler);

                string questsToComplete = string.Empty;

                if (_bCollectAll)
                {
                    // Used as the label in the server reason text instead of a single quest ID.
                    questsToComplete = "CollectAll";

                    for (int i = 0; i < parentFsm._AreaEntries_List.Count; ++i)
                    {
                        AreaEntry area = parentFsm._AreaEntries_List[i];
                        for (int j = 0; j < area.Quests.Count; ++j)
                        {
                            QuestEntry quest = area.Quests[j];

                            // The active Button check excludes quests already collected this
                            // session, because SetQuestCollected hides the Button while the cached
                            // flags stay unchanged.
                            if (quest.bIsCompleted && !quest.bIsCollected && quest.QuestGo.GameObjectFindChild("Button").activeSelf)
                            {
                                _CompletedQuestIds.Add(quest);
                                totalCash += quest.QuestInfo.RewardCash;
                                totalJugs += quest.QuestInfo.RewardJugs;
                                totalXP += quest.QuestInfo.RewardXp;
                                // The collected-quest metric is raised here for each quest, before
                                // any server reply arrives.
                                Bbh.CurrentPlayer.Metrics.TotalNumberOfQuestsCollected++;
                            }
                        }
                    }
                }
                else
                {
                    // Single collection: the totals come from this quest alone, and cash and jugs
                    // are set only when positive.
                    Bbh.CurrentPlayer.Metrics.TotalNumberOfQuestsCollected++;
                    _CompletedQuestIds.Add(_qEntry);
                    totalXP = _qEntry.QuestInfo.RewardXp;
                    questsToComplete = _qEntry.QuestInfo.UniqueId;

                    if (_qEntry.QuestInfo.RewardCash > 0)
                    {
                        totalCash = _qEntry.QuestInfo.RewardCash;
                    }

                    if (_qEntry.QuestInfo.RewardJugs > 0)
                    {
                        totalJugs = _qEntry.QuestInfo.RewardJugs;
                    }
                }

                // Rewards are summed into at most one request per currency; for example two quests
                // worth 100 and 50 cash give one AddCash of 150 and expectedReturns becomes 1.
                if (totalCash > 0)
                {
                    Bbh.Server.AddCash(
                        parentFsm.InstanceId,
                        totalCash,
                        IBbhNodeServerManager.CurrencyGainReason.QuestComplete,
                        "Quest complete cash: " + questsToComplete);
                    expectedReturns++;
                }

                if (totalJugs > 0)
                {
                    Bbh.Server.AddJugs(
                        parentFsm.InstanceId,
                        totalJugs,
                        IBbhNodeServerManager.CurrencyGainReason.QuestComplete,
                        "Quest complete jugs: " + questsToComplete);
                    expectedReturns++;
                }

                // With no cash or jug reward nothing is sent, so CollectQuests runs on the next
                // frame update instead of from a server reply.
                if (expectedReturns == 0)
                {
                    SetFrameUpdateHandler(CollectQuests);
                }
            }

            void ServerModifiedHandler(BbhFsmMessages.Server.CurrencyModifyResponse obj)
            {
                // Each server reply counts down the requests sent in EnterState, and rewards are
                // only applied once the last one arrives. If the quests carry no cash and no jugs,
                // nothing is sent, and CollectQuests applies them on the next frame instead.
                expectedReturns--;

                // An error reply goes to Bbh.FatalError, and CollectQuests is not called from
                // here.
                if (obj.Error)
                {
                    Bbh.FatalError(obj.ErrorMessage);
                }
                else
                {
                    if (expectedReturns == 0)
                    {                       
                        CollectQuests();
                    }
                }
            }

            /// <summary>
            /// Clears the frame update first so the no-request path runs only once, then marks each
            /// quest collected in progression, gives XP through the player's level info, updates
            /// the tile, saves, and returns to IdleState, whose entry re-checks the collect-all
            /// button.
            /// </summary>
            private void CollectQuests()
            {
                SetFrameUpdateHandler(null);
                for (int i = 0; i < _CompletedQuestIds.Count; ++i)
                {
                    QuestEntry quest = _CompletedQuestIds[i];
                    Bbh.QuestProgression.CollectQuest(quest.UniqueId);

                    if (quest.QuestInfo.RewardXp > 0)
                    {
                        Bbh.CurrentPlayer.LevelInfo.GiveExperienceForQuest(quest.QuestInfo);
                    }
                    
                    SetQuestCollected(quest);
                }

                // force a save now
                Bbh.Server.SaveGame();

                SwapState(new IdleState());
            }

            /// <summary>
            /// Runs when CollectQuests swaps back to IdleState: removes the spinner and blocker and
            /// starts the reward effects for every collected quest.
            /// </summary>
            protected override void ExitState()
            {
                Bbh.ShowTransactionSpinner(false);
                Bbh.ScreenBlockerFsm.EnableBlocker(false);

                for (int i = 0; i < _CompletedQuestIds.Count; ++i)
                {
                    QuestEntry quest = _CompletedQuestIds[i];

                    quest.CashEffect.transform.parent.gameObject.SetActive(true);
                    if (quest.QuestInfo.RewardCash > 0)
                    {
                        quest.CashEffect.SetActive(true);
                        // Cash particles are the reward divided by 10, rounded up, kept between 1
                        // and 50: 250 gives 25, 3 gives 1, 1000 gives 50.
                        quest.CashEffect.GetComponent<ObjectBarfToDesitinationHelper>().Count = Mathf.Clamp(Mathf.CeilToInt((float)quest.QuestInfo.RewardCash / 10.0f), 1, 50);
                        quest.CashEffect.GetComponent<ObjectBarfToDesitinationHelper>().Barf = true;
                    }
                    if (quest.QuestInfo.RewardJugs > 0)
                    {
                        quest.JugEffect.SetActive(true);
                        // One jug particle per jug, with no upper limit.
                        quest.JugEffect.GetComponent<ObjectBarfToDesitinationHelper>().Count = quest.QuestInfo.RewardJugs;
                        quest.JugEffect.GetComponent<ObjectBarfToDesitinationHelper>().Barf = true;
                    }
                    if (quest.QuestInfo.RewardXp > 0)
                    {
                        quest.XpEffect.SetActive(true);
                        // XP particles are half the reward, rounded up, kept between 1 and 50: 15
                        // XP gives 8.
                        quest.XpEffect.GetComponent<ObjectBarfToDesitinationHelper>().Count = Mathf.Clamp(Mathf.CeilToInt((float)quest.QuestInfo.RewardXp / 2.0f), 1, 50);
                        quest.XpEffect.GetComponent<ObjectBarfToDesitinationHelper>().Barf = true;
                    }
                    // Moves the tile's whole effect container out of the tile and under the scroll
                    // view's parent.
                    quest.CashEffect.transform.parent.transform.parent = parentFsm._Scrollview.transform.parent;
                }
            }
        }


        /// <summary>
        /// Slides the screen out, waits for the animation to end, then destroys the screen.
        /// </summary>
        class AnimatingOutState : BaseState
        {
            public AnimatingOutState()
            {
            }

            protected override void EnterState()
            {
                base.EnterState();

                // Removes the map blur under the same condition AnimatingInState used to add it.
                if (Bbh.HuntMapScreenFsm != null && Bbh.HuntPreviewFsm == null)
                {
                    Bbh.HuntMapScreenFsm.Blur(false);
                }

                AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Slide_Bottom_Out, true);
                AnimationManager.PlayAnimation(parentFsm._Fade, BbhGuiAnimBank.Animations.Fade_Out, true);

                // WaitOnAnimation starts after a short delay and checks the main root's Animation
                // every frame.
                DelayFrameUpdate(0.01f);
                SetFrameUpdateHandler(WaitOnAnimation);

                // Lets the menu HUD re-check for quests to collect after this screen's
                // collections.
                Bbh.MenuHudFsm.CheckForQuestsToCollect();
            }

            /// <summary>
            /// Clears its handler before Destroy so it is not called again on a torn-down screen.
            /// </summary>
            void WaitOnAnimation()
            {
                if (!parentFsm._MainRoot.GetComponent<Animation>().isPlaying)
                {
                    SetFrameUpdateHandler(null);
                    parentFsm.Destroy();
                }
            }
        }

        /// <summary>
        /// Returns the existing screen if one is open; otherwise builds a new one and stores it in
        /// Bbh.QuestScreen, which Destroy clears again.
        /// </summary>
        public static BbhQuestScreenFsm Create()
        {
            if (Bbh.QuestScreen == null)
            {
                Bbh.QuestScreen = new BbhQuestScreenFsm();                
            }

            return Bbh.QuestScreen;
        }

        /// <summary>
        /// Only sets a flag; IdleState.FrameUpdate acts on it, so a request made during intro or
        /// collection takes effect once the screen is idle.
        /// </summary>
        public void CloseThisScreen()
        {
            bDoDestroyMe = true;
        }

        /// <summary>
        /// Tears down in order: the base object, then the layout root, then the asset notice;
        /// clears Bbh.QuestScreen so the next Create builds a new screen, broadcasts ScreenClosed
        /// with the cancel flag, and destroys the pools last, checking for null because InitState
        /// creates them.
        /// </summary>
        public override void Destroy()
        {
            // setup the parent stuff to remove
            base.Destroy();
            UnityEngine.Object.Destroy(_MainPrefab);

            AssetManager.NotifyAssetsDeleted();

            Bbh.QuestScreen = null;
            BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(LgObject.GetDefaultName<BbhQuestScreenFsm>(), bCanceled));

            if (_AreaPool != null)
                _AreaPool.Destroy();
            if (_QuestPool != null)
                _QuestPool.Destroy();
        }
    }
}
