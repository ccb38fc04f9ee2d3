/*
 * Runs the menu side of the game as a state machine. The constructor registers the instance
 * globally and enters an init state. That state starts menu music, finds or instantiates the
 * shared menu background, and then either leaves at once for a safari already in progress or opens
 * the requested start screen. Each screen state creates its own screen and HUD sub-FSMs, waits for
 * a bundle download where needed, and reacts to broadcast messages by closing its screens and
 * swapping to another screen or to the leave state. Leaving stops menu music and destroys this
 * FSM, which clears the global reference and broadcasts a screen-closed message. Most swaps go
 * through a 0.001 second delay state rather than happening immediately.
 */
using System.Collections.Generic;
using System.Linq;
using BelviMex;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmHelperStates;
using UnityEngine;

namespace BbhGame
{
    /// <summary>
    ///  The Menu Mode FSM is a simple FSM for "Menu Mode" only, and handles top level transitions
    ///  between menu screens.
    /// 
    ///  For example, going from Menu Hunt Map to a Minigame. Once a continueOnTransition state is
    ///  reached, we will destroy this FSM
    ///  and continue in new FSM for the Minigame.
    /// 
    ///  At present its assumed we will never return back to the same FSM (the Menu), although that would be easy to support.
    ///  
    ///  Basically anything a player is doing in a Menu is (logically) in this FSM.
    /// </summary>
    public class BbhMenuModeFsm : LgFsm
    {
        /// <summary>
        /// Identifies menu screens. None in an OpenMenu message makes the lodge leave menu mode,
        /// and SafariMap has no case in InitState, so starting at it reaches the assert.
        /// </summary>
        public enum MenuMode
        {
            None,
            TitleScreen,
            LodgeScreen,
            HuntMapScreen,
            SafariMap
        }

        /// <summary>
        /// Shared background under the UI root: it is reused if a MenuBg child already exists
        /// there, otherwise InitState loads it from the GUI bundle and instantiates it.
        /// </summary>
        private GameObject _MenuBg;

        /// <summary>
        /// Read only by InitState to choose the first screen, unless a safari in progress overrides
        /// it.
        /// </summary>
        private MenuMode _ScreenToStartAt;

        /// <summary>
        /// Set only once a screen is actually shown, so while the lodge or map bundle is still
        /// downloading it keeps its previous value.
        /// </summary>
        private MenuMode _CurrentMenu;

        /// <summary>
        /// The global reference is assigned before the first state is swapped in, so it is already
        /// in place while InitState runs.
        /// </summary>
        public BbhMenuModeFsm(MenuMode screenToStartAt)
        {
            _ScreenToStartAt = screenToStartAt;

            Bbh.MenuModeFsm = this;

            SwapState(new InitState());
        }

        /// <summary>
        /// Clears the global reference after base teardown and then broadcasts ScreenClosed under
        /// this FSM's default name, the same message the title state listens for with a different
        /// name.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            Bbh.MenuModeFsm = null;

            BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(GetDefaultName<BbhMenuModeFsm>()));
        }

        public MenuMode CurrentMenuMode()
        {
            return _CurrentMenu;
        }

        #region STATES
        /// <summary>
        /// Common base that gives every state typed access to this FSM's private fields through
        /// parentFsm.
        /// </summary>
        private class BaseState : LgFsmState<BbhMenuModeFsm>
        {
        }

        private class InitState : BaseState
        {
            protected override void EnterState()
            {
                base.EnterState();

                ///// Check for any transitions
                // Music
                if (MainMenuSounds_Core_Sfx.Sfx != null)
                {
                    Bbh.SoundPlayer.MenuMusic(true);
                }

                // Searching for an existing child first means re-entering menu mode reuses the
                // background instead of creating a second one.
                parentFsm._MenuBg = GameObjectFindChild(BbhMainFsm._UiScreenRoot, "MenuBg");
                if (parentFsm._MenuBg == null)
                {
                    var prefabToLoad = AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "MenuBg", typeof(GameObject));
                    parentFsm._MenuBg = AssetManager.InstantiatePrefab(prefabToLoad);
                    // Parenting and then resetting the local transform puts the background at the
                    // UI root's origin with unit scale and no rotation.
                    parentFsm._MenuBg.transform.parent = BbhMainFsm._UiScreenRoot.transform;
                    parentFsm._MenuBg.transform.localPosition = Vector3.zero;
                    parentFsm._MenuBg.transform.localRotation = Quaternion.identity;
                    parentFsm._MenuBg.transform.localScale = Vector3.one;
                }

                // A safari in progress takes priority over the requested start screen: the board
                // transition is shown, StartSafari is broadcast, and the FSM leaves without
                // showing any menu.
                if (Bbh.CurrentPlayer.SafariProgress.IsSafariGameInProgress())
                {
                    Bbh.BoardTransition.ShowBoardTransition(true);
                    BroadcastMessage(BbhFsmMessages.MenuMode.StartSafari.Create());
                    SwapState(new DelaySwapState(new LeaveModeState(), 0.001f));
                    return;
                }

                ///// Create the screen that needs to be loaded at the start
                switch (parentFsm._ScreenToStartAt)
                {
                    case MenuMode.TitleScreen:
                        Bbh.bJustStartedSession = false;
                        // Each start screen is entered through a short delay state instead of
                        // being swapped in directly from EnterState.
                        SwapState(new DelaySwapState(new TitleScreenState(),0.001f));
                        break;

                    case MenuMode.LodgeScreen:
                        SwapState(new DelaySwapState(new LodgeScreenState(), 0.001f));
                        break;

                    case MenuMode.HuntMapScreen:
                        SwapState(new DelaySwapState(new HuntMapScreenState(), 0.001f));
                        break;

                    default:
                        LgBaseClass.DebugAssert(false, "Add support for this MenuMode type: " + parentFsm._ScreenToStartAt);
                        break;
                }
            }
        }

        private class TitleScreenState : BaseState
        {
            protected override void EnterState()
            {
                base.EnterState();
                parentFsm._CurrentMenu = MenuMode.TitleScreen;

                BbhTitleScreenFsm.Create();

                // Registered after the title FSM is created, this waits for that FSM's
                // ScreenClosed broadcast.
                AddMessageHandler <BbhFsmMessages.Gui.ScreenClosed>(MenuClosedHandler);
            }

            private void MenuClosedHandler(BbhFsmMessages.Gui.ScreenClosed m)
            {
                // ScreenClosed is sent by other FSMs too, including this one's Destroy, so only
                // the title screen's name is acted on.
                if (m.ScreenName == GetDefaultName<BbhTitleScreenFsm>())
                {
                    // A player with zero hunts played and no recorded first-hunt tutorial goes
                    // straight into hunt Hunt_0002 and skips the lodge. For example, zero hunts
                    // played but the tutorial already recorded leads to the lodge.
                    if ((Bbh.CurrentPlayer.Metrics.TotalHuntsPlayed == 0) && !Bbh.PlayerProgression.HasEverHappened(BbhPlayerProgressionFsm.OneTimeEvent.Tutorial_FirstHunt))
                    {
                        Bbh.CurrentHunt.HuntInfo = HuntData.GetHuntById("Hunt_0002");
                        BroadcastMessage(BbhFsmMessages.MenuMode.StartHunt.Create("Hunt_0002"));
                        // Unlike most swaps here, this one is immediate.
                        SwapState(new LeaveModeState());
                    }
                    else
                    {
                        SwapState(new DelaySwapState(new LodgeScreenState(), 0.001f));
                    }
                }
            }
        }

        private class LodgeScreenState : BaseState
        {
            /// <summary>
            /// Downloaded-byte baseline, so progress reflects only the bytes fetched during this
            /// visit.
            /// </summary>
            private uint _StartSize;
            private BbhLodgeScreenFsm _LodgeFsm;

            /// <summary>
            /// Runs each frame until the lodge bundle loads, driving the board transition's
            /// progress as (downloaded - baseline) / (total - baseline). For example, total 1000,
            /// baseline 200 and downloaded 600 give 400/800 = 0.5.
            /// </summary>
            protected override void FrameUpdate()
            {
                uint totalSize;
                uint totalDownloaded;

                Bbh.BackgroundDownloader.GetProgressToBundle("LodgeBundle", out totalSize, out totalDownloaded);

                // Set start size (minus anything downloaded earlier)
                if (_StartSize == 0)
                {
                    // The first nonzero downloaded total is kept as the baseline for this visit.
                    // While the downloader reports zero, the check repeats every frame, so the
                    // baseline is taken from the first frame that shows bytes already fetched.
                    _StartSize = totalDownloaded;
                }

                // calculate progress
                BbhBoardTransitionFsm._CurrentProgress = (float)(totalDownloaded - _StartSize)/(float)(totalSize - _StartSize);
                // Clearing the frame handler right after continuing makes ContinueToLodge run only
                // once.
                if (BundleManager.IsBundleLoaded("LodgeBundle"))
                {
                    ContinueToLodge();
                    SetFrameUpdateHandler(null);
                }
            }

            private void ContinueToLodge()
            {
                LgBaseClass.LogError("Showing lodge now");

                ///// Setup Hud
                parentFsm._CurrentMenu = MenuMode.LodgeScreen;
                BbhMenuHudFsm.Create(MenuMode.LodgeScreen);

                ///// Load up the lodge
                RenderSettings.ambientLight = new Color(0.7f, 0.7f, 0.7f);
                // Kept so that ExitState can close the lodge screen.
                _LodgeFsm = BbhLodgeScreenFsm.Create();

                BbhMinigameNotificationFsm.Create();

                ///// kill splash asset if we have one loaded
                var splash = GameObject.Find("SplashBg");
                // If a splash is present, its sprite is unloaded, the object is destroyed, and a
                // global flag asks the next transition to unload assets.
                if (splash != null)
                {
                    Resources.UnloadAsset(splash.GetComponent<SpriteRenderer>().sprite);
                    GameObject.Destroy(splash);
                    splash = null;

                    Bbh.bNeedToUnloadAssetsOnNextTransition = true;
                }

                // Handlers are added only after the lodge is shown, so this state ignores these
                // messages while the bundle is still downloading.
                AddMessageHandler<BbhFsmMessages.MenuMode.OpenMenu>(MenuClosedHandler);
                AddMessageHandler<BbhFsmMessages.MenuMode.StartMinigame>(MessageHandler_Minigame);
                AddMessageHandler<BbhFsmMessages.MenuMode.StartSafari>(MessageHandler_StartSafari);
            }

            private void MessageHandler_StartSafari(BbhFsmMessages.MenuMode.StartSafari m)
            {
                Bbh.MenuHudFsm.CloseThisScreen();
                SwapState(new DelaySwapState(new LeaveModeState(), 0.001f));
            }

            private void MessageHandler_Minigame(BbhFsmMessages.MenuMode.StartMinigame obj)
            {
                BroadcastMessage(BbhFsmMessages.MenuMode.OpenMenu.Create(MenuMode.LodgeScreen));
                Bbh.MenuHudFsm.CloseThisScreen();
                Bbh.BoardTransition.ShowBoardTransition(true);

                SwapState(new DelaySwapState(new LeaveModeState(), 0.001f));
            }

            private void MenuClosedHandler(BbhFsmMessages.MenuMode.OpenMenu m)
            {
                // HuntMapScreen moves to the map through a short delay, and None leaves menu mode
                // immediately.
                switch (m.Menu)
                {
                    case MenuMode.HuntMapScreen:
                        SwapState(new DelaySwapState(new HuntMapScreenState(), 0.001f));
                        break;
                    case MenuMode.None:
                        SwapState(new LeaveModeState());
                        break;
                    default:
                        LgBaseClass.DebugAssert(false, "Add support for this menu type: " + m.Menu);
                        break;
                }
            }

            /// <summary>
            /// Closes the lodge screen on any exit. If the state is left before the bundle loaded,
            /// _LodgeFsm is still null and nothing is closed.
            /// </summary>
            protected override void ExitState()
            {
                if (_LodgeFsm != null)
                {
                    _LodgeFsm.DoCloseThisScreen();
                }
            }
        }

        private class HuntMapScreenState : BaseState
        {
            private uint _StartSize;
            private BbhHuntMapScreenFsm _HuntMapFsm;

            protected override void FrameUpdate()
            {
                base.FrameUpdate();

                uint totalSize;
                uint totalDownloaded;

                // Waits on the animals bundle, using the same baseline, progress formula and
                // one-time continuation as the lodge state.
                Bbh.BackgroundDownloader.GetProgressToBundle("AnimalsBundle", out totalSize, out totalDownloaded);

                // Set start size (minus anything downloaded earlier)
                if (_StartSize == 0)
                {
                    // Same baseline rule as the lodge: the first nonzero downloaded total is
                    // latched and kept for the rest of this state.
                    _StartSize = totalDownloaded;
                }

                // calculate progress
                BbhBoardTransitionFsm._CurrentProgress = (float)(totalDownloaded - _StartSize)/(float)(totalSize - _StartSize);
                if (BundleManager.IsBundleLoaded("AnimalsBundle"))
                {
                    ContinueToMap();

                    // No longer need update for this state
                    SetFrameUpdateHandler(null);
                }
            }

            private void ContinueToMap()
            {
                parentFsm._CurrentMenu = MenuMode.HuntMapScreen;

                BbhMinigameNotificationFsm.Create();

                BbhMenuHudFsm.Create(MenuMode.HuntMapScreen);
                // Kept so the message handlers can close the map or refresh it in place.
                _HuntMapFsm = BbhHuntMapScreenFsm.Create();

                // Nav
                AddMessageHandler<BbhFsmMessages.MenuHud.Button_Back>(MenuHud_BackHandler);
                AddMessageHandler<BbhFsmMessages.MenuMode.StartHunt>(MessageHandler_StartHunt);

                AddMessageHandler<BbhFsmMessages.MenuMode.StartSafari>(MessageHandler_StartSafari);
                AddMessageHandler<BbhFsmMessages.MenuMode.StartMinigame>(MessageHandler_Minigame);

                // Area unlocks and monster spawns only refresh the map and do not change state.
                AddMessageHandler<BbhFsmMessages.PlayerProgress.AreaUnlocked>(MessageHandler_AreaUnlocked);
                AddMessageHandler<BbhFsmMessages.Area.MonsterSpawned>(MessageHandler_MonsterSpawned);
            }

            private void MessageHandler_AreaUnlocked(BbhFsmMessages.PlayerProgress.AreaUnlocked m)
            {
                _HuntMapFsm.NewAreaUpdate();
            }

            private void MessageHandler_MonsterSpawned(BbhFsmMessages.Area.MonsterSpawned m)
            {
                _HuntMapFsm.NewMonstersUpdate();
            }

            private void MessageHandler_Minigame(BbhFsmMessages.MenuMode.StartMinigame obj)
            {
                MinigameData.MinigameInfo miniGameInfo = null;

                List<MinigameData.MinigameInfo> miniGameList = MinigameData.GetAllMinigames();

                // The loop does not stop at the first match, so when several minigames share the
                // hunt id, the last one in the list is used.
                for (int i = 0; i < miniGameList.Count; i++)
                {
                    if (miniGameList[i].HuntId == obj.HuntId)
                    {
                        miniGameInfo = miniGameList[i];
                    }
                }

                // The chosen minigame is stored globally before the screens are closed and menu
                // mode is left.
                Bbh.CurrentMinigame.MinigameType = miniGameInfo.MiniGameType;
                Bbh.CurrentMiniGameSelected = miniGameInfo;

                BroadcastMessage(BbhFsmMessages.MenuMode.OpenMenu.Create(MenuMode.HuntMapScreen));
                _HuntMapFsm.CloseThisScreen();
                Bbh.MenuHudFsm.CloseThisScreen();
                Bbh.BoardTransition.ShowBoardTransition(true);

                SwapState(new DelaySwapState(new LeaveModeState(), 0.001f));
            }
            private void MessageHandler_StartSafari(BbhFsmMessages.MenuMode.StartSafari m)
            {
                _HuntMapFsm.CloseThisScreen();
                Bbh.MenuHudFsm.CloseThisScreen();

                // Unlike StartHunt and StartMinigame, this handler does not show the board
                // transition.
                SwapState(new DelaySwapState(new LeaveModeState(),0.001f));
            }

            private void MessageHandler_StartHunt(BbhFsmMessages.MenuMode.StartHunt m)
            {
                _HuntMapFsm.CloseThisScreen();
                Bbh.MenuHudFsm.CloseThisScreen();

                Bbh.BoardTransition.ShowBoardTransition(true);
                SwapState(new DelaySwapState(new LeaveModeState(), 0.001f));
            }


            private void MenuHud_BackHandler(BbhFsmMessages.MenuHud.Button_Back m)
            {
                _HuntMapFsm.CloseThisScreen();
                // Only the map screen is closed before returning to the lodge, and the swap waits
                // one second instead of 0.001.
                SwapState(new DelaySwapState(new LodgeScreenState(), 1.0f));
            }

            /// <summary>
            /// Destroys the minigame notification FSM when leaving the map. ContinueToLodge creates
            /// a new one when the lodge is shown again.
            /// </summary>
            protected override void ExitState()
            {
                if (Bbh.MinigameNotificationFsm != null)
                {
                    Bbh.MinigameNotificationFsm.Destroy();
                }
            }
        }

        private class LeaveModeState : BaseState
        {
            protected override void EnterState()
            {
                base.EnterState();

                Bbh.SoundPlayer.MenuMusic(false);
                // Stops menu music before destroying the parent, which clears Bbh.MenuModeFsm and
                // broadcasts this FSM's ScreenClosed message.
                parentFsm.Destroy();
            }
        }

        #endregion
    }
}
