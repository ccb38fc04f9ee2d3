/*
 * Shows a scrolling list of playable minigames, and clicking an entry opens the minigame menu. The
 * instance is a singleton kept in Bbh.MinigameNotificationFsm: Create reuses it, and Destroy
 * clears it. InitState loads the notification prefab into the UI root, finds its parts by id,
 * builds a pool from the entry template and fills one entry per minigame that is ready, unlocked
 * and enabled. After a short delay IdleState attaches a click handler to each entry, and a click
 * is matched back to its entry by instance id.
 */
#region Namespaces

using UnityEngine;
using System;
using System.Collections.Generic;
using BelviMex;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmMessages;
using static BelviMex.LgFsmHelperStates;
using BelviMex.AssetManager;

#endregion Namespace

namespace BbhGame
{
    public class BbhMinigameNotificationFsm : LgFsm
    {
        /// <summary>
        /// Links a pooled scroll entry to its minigame data and label, so a click on the entry can
        /// be resolved to a minigame.
        /// </summary>
        private class NotificationObject
        {
            public GameObject ScrollObject;
            public MinigameData.MinigameInfo MinigameInfo;
            public UILabel ScrollLabel;
        }
        private BbhMinigameNotificationFsm()
        {
            SwapState(new InitState());
        }

        /// <summary>
        /// Reuses the existing instance, so repeated calls never build a second panel; a fresh one
        /// is made only after Destroy has cleared the static field.
        /// </summary>
        public static BbhMinigameNotificationFsm Create()
        {
            if (Bbh.MinigameNotificationFsm == null)
                Bbh.MinigameNotificationFsm = new BbhMinigameNotificationFsm();
            return Bbh.MinigameNotificationFsm;
        }

        #region Global Class Variables
        #region LgFsm Default Template Functions
        //-------------------------------------------------------------
        // Default Templates for common FSM Functions, delete if unused.
        //-------------------------------------------------------------
        public override void Destroy()
        {
            // Destroys the object found by id as the main prefab, clears the singleton so the next
            // Create rebuilds, and destroys the pool only if InitState created it.
            base.Destroy();
            UnityEngine.Object.Destroy(_MainPrefab);
            AssetManager.NotifyAssetsDeleted();

            Bbh.MinigameNotificationFsm = null;


            if (_ScrollPool != null)
            {
                _ScrollPool.Destroy();
            }


            BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(LgObject.GetDefaultName<BbhMinigameNotificationFsm>()));
        }





        //Common Data
        private GameObject _MainPrefab;
        private GameObject _MainRoot;
        private GameObject _Scrollview;
        private GameObject _ScrollTemplate;
        /// <summary>
        /// Entries are taken from this pool with UseElement, one per listed minigame.
        /// </summary>
        private LgGameObjectPool _ScrollPool;



        //Notification List
        private List<NotificationObject> _NotificationList = new List<NotificationObject>();



        #endregion
        #endregion
        #region Advancement State Templates
        #region Common State Template
        /// <summary>
        /// Adds nothing of its own; the states share the base state's click handling through
        /// SetClickHandler.
        /// </summary>
        private class BaseState : LgNguiFsmState<BbhMinigameNotificationFsm> { }
        #endregion

        #region State::Init
        private class InitState : BaseState
        {
            protected override void EnterState()
            {
                base.EnterState();

                UnityEngine.Object prefab = AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "MinigameNotifications",
                                                    typeof(GameObject));

                GameObject child = AssetManager.InstantiatePrefab(prefab);
                // Parents the instance under the UI root and resets its local transform so it sits
                // at the root's origin with unit scale.
                child.transform.parent = BbhMainFsm._UiScreenRoot.transform;
                child.transform.localPosition = Vector3.zero;
                child.transform.localRotation = Quaternion.identity;
                child.transform.localScale = Vector3.one;
                int layer = LayerMask.NameToLayer("GUI");
                // Applies the "GUI" layer to the instance and its children so the UI camera
                // renders them.
                NGUITools.SetLayer(child, layer);


                parentFsm._MainPrefab = AssetManager.FindGameObjectByUID(1437422235);
                parentFsm._MainRoot = AssetManager.FindGameObjectByUID(1437422236);
                parentFsm._Scrollview = AssetManager.FindGameObjectByUID(1437422237);
                parentFsm._ScrollTemplate = AssetManager.FindGameObjectByUID(1437422238);




                // Pool built from the entry template found above, so the template lookup must come
                // first.
                parentFsm._ScrollPool = new LgGameObjectPool("ScrollPool", parentFsm._ScrollTemplate, false, 10, 100);

                SetNotifications();


                // Moves to IdleState after a 0.01 s delay.
                SwapState(new DelaySwapState(new IdleState(), 0.01f));
            }
            /// <summary>
            /// Unlock rules: Pappys needs the area ready and a past play, DuckHunt and
            /// NightOfTheGnomes need level 10 or more, and TireFire, SodaPult and ShootingShack
            /// need level 1. The checks run in this order, so the entries are added in it too.
            /// </summary>
            void SetNotifications()
            {
                List<MinigameData.MinigameInfo> unlockedMinigames = new List<MinigameData.MinigameInfo>();

                if (Bbh.AreaFsm.IsMinigameReady(ActivityType.Minigame_Pappys)
                    && Bbh.PlayerProgression.HasEverHappened(BbhPlayerProgressionFsm.OneTimeEvent.HasEverPlayedPappys))
                {
                    unlockedMinigames.Add(MinigameData.GetMinigameByType(ActivityType.Minigame_Pappys));
                }
                if (Bbh.AreaFsm.IsMinigameReady(ActivityType.Minigame_DuckHunt)
                    && Bbh.CurrentPlayer.LevelInfo.Level >= 10)
                {
                    unlockedMinigames.Add(MinigameData.GetMinigameByType(ActivityType.Minigame_DuckHunt));
                }
                if (Bbh.AreaFsm.IsMinigameReady(ActivityType.Minigame_NightOfTheGnomes)
                    && Bbh.CurrentPlayer.LevelInfo.Level >= 10)
                {
                    unlockedMinigames.Add(MinigameData.GetMinigameByType(ActivityType.Minigame_NightOfTheGnomes));
                }
                if (Bbh.AreaFsm.IsMinigameReady(ActivityType.Minigame_TireFire)
                    && Bbh.CurrentPlayer.LevelInfo.Level >= 1)
                {
                    unlockedMinigames.Add(MinigameData.GetMinigameByType(ActivityType.Minigame_TireFire));
                }
                if (Bbh.AreaFsm.IsMinigameReady(ActivityType.Minigame_SodaPult)
                    && Bbh.CurrentPlayer.LevelInfo.Level >= 1)
                {
                    unlockedMinigames.Add(MinigameData.GetMinigameByType(ActivityType.Minigame_SodaPult));
                }
                if (Bbh.AreaFsm.IsMinigameReady(ActivityType.Minigame_ShootingShack)
                    && Bbh.CurrentPlayer.LevelInfo.Level >= 1)
                {
                    unlockedMinigames.Add(MinigameData.GetMinigameByType(ActivityType.Minigame_ShootingShack));
                }

                for (int i = 0; i < unlockedMinigames.Count; i++)
                {
                    if (unlockedMinigames[i] != null)
                    {
                        // Entries are shown when Enabled, or when EditorEnabled while running in
                        // the editor.
                        if (unlockedMinigames[i].Enabled ||
                            (unlockedMinigames[i].EditorEnabled && IsEditor()))
                        {
                            GameObject notiHolder = parentFsm._ScrollPool.UseElement();

                            MinigameData.MinigameInfo minigame = unlockedMinigames[i];
                            notiHolder.name = minigame.UniqueId;


                            GameObject imageHolder = notiHolder.GameObjectFindChild("ImageTexture");
                            Texture[] textures = imageHolder.GetComponent<LgMaterialHolder>().textures;

                            // Uses the first texture whose name equals IconName; if none matches,
                            // the entry keeps its current texture.
                            for (int j = 0; j < textures.Length; j++)
                            {
                                if (textures[j].name == minigame.IconName)
                                {
                                    imageHolder.GetComponent<UITexture>().mainTexture = textures[j];
                                    break;
                                }

                            }

                            NotificationObject noti = new NotificationObject();
                            noti.ScrollObject = notiHolder;
                            noti.MinigameInfo = minigame;
                            noti.ScrollLabel = notiHolder.GameObjectFindChild("ScrollLabel").GetComponent<UILabel>();
                            // Label text is "Play " plus the display name plus "!", e.g. "Play
                            // Tire Fire!".
                            noti.ScrollLabel.text = "Play " + minigame.DisplayName + "!";



                            parentFsm._NotificationList.Add(noti);


                        }
                    }


                }



                // Runs once after all entries are added, so the grid lays them out and the scroll
                // view returns to its start.
                parentFsm._Scrollview.GetComponent<UIGrid>().Reposition();
                parentFsm._Scrollview.GetComponent<UIScrollView>().ResetPosition();

            }
        }
        #endregion

        #region State::Idle
        private class IdleState : BaseState
        {
            protected override void EnterState()
            {
                // Each entry gets a click handler here, after the short delay from InitState.
                for (int i = 0; i < parentFsm._NotificationList.Count; i++)
                {
                    SetClickHandler(parentFsm._NotificationList[i].ScrollObject, ClickedButton_ScrollItem);
                }
            }

            bool bBlockInteraction = false;
            void ClickedButton_ScrollItem(GameObject go)
            {

                if (!bBlockInteraction)
                {

                    Bbh.SoundPlayer.ButtonClick();

                    AnimationManager.PlayAnimation(go.GameObjectFindChild("Flash"), BbhGuiAnimBank.Animations.Fade_Out, false, false);

                    for (int i = 0; i < parentFsm._NotificationList.Count; i++)
                    {
                        // Matches the clicked object to its entry by instance id and opens only
                        // the first match.
                        if (parentFsm._NotificationList[i].ScrollObject.GetInstanceID() == go.GetInstanceID())
                        {
                            OpenMinigame(parentFsm._NotificationList[i].MinigameInfo);
                            break;
                        }
                    }
                }
            }
            /// <summary>
            /// Creates the minigame menu machine.
            /// </summary>
            void OpenMinigame(MinigameData.MinigameInfo game)
            {
                BbhMiniGameMenuFsm.Create();
            }
        }
        #endregion

        #region State::AnimatingOut

        private class AnimatingOutState : BaseState
        {
            protected override void EnterState()
            {
                // Tears the panel down as soon as this state is entered.
                parentFsm.Destroy();
            }
        }
        #endregion
        #endregion
    }





}
