/*
 * Shows a safari results screen as a single shared state machine that walks through a fixed chain
 * of states. InitState builds the prefab, caches its parts and hides them, then AnimateInState
 * fades and slides the screen in. IdleState waits for the Close or Collect button. CollectState
 * records the reward, clears the pending results id and waits for the save to finish, then
 * AnimatingOutState plays the exit animations. When those end it opens the leaderboard screen and
 * calls Destroy, which frees the assets, clears the Bbh.SafariResultsFsm slot and broadcasts
 * ScreenClosed.
 */
using UnityEngine;

namespace BbhGame
{
    public class BbhSafariResultsFsm : BelviMex.LgFsm
    {
        /// <summary>
        /// Returns the instance held in Bbh.SafariResultsFsm and builds one only when that slot is
        /// null; Destroy clears the slot, so a call after the screen closes builds a fresh screen.
        /// </summary>
        public static BbhSafariResultsFsm Create()
        {
            if (Bbh.SafariResultsFsm == null)
            {
                Bbh.SafariResultsFsm = new BbhSafariResultsFsm();
            }

            return Bbh.SafariResultsFsm;
        }

        /// <summary>
        /// Private, so instances come only through Create; the machine enters InitState right away.
        /// </summary>
        private BbhSafariResultsFsm()
        {
            SwapState(new InitState());
        }

        /// <summary>
        /// Supplies the player icon, the leaderboard-ready check and the player reward, and is
        /// destroyed along with this screen.
        /// </summary>
        private SafariResultsHelperFsm _HelperFsm;

        private GameObject _MainPrefab;
        private GameObject _MainRoot;
        private GameObject _Fade;
        private GameObject _BottomRoot;
        private GameObject _CloseButton;
        private GameObject _CollectButton;
        private UILabel _TitleLabel;

        /// <summary>
        /// Sent in the ScreenClosed message from Destroy; it starts as true.
        /// </summary>
        private bool _bCancelled = true;
        /// <summary>
        /// Makes the bottom panel's slide-in play only once during IdleState.FrameUpdate.
        /// </summary>
        private bool _bShowBottom;

        private GameObject _CollectedRoot;

        public void UpdatePlayerIcon()
        {
            if (_HelperFsm != null)
            {
                _HelperFsm.UpdatePlayerIcon();
            }
        }

        /// <summary>
        /// Clearing the singleton slot lets a later Create build a new screen; the helper is
        /// destroyed before the closing message is broadcast.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            Object.Destroy(_MainPrefab);
            AssetManager.NotifyAssetsDeleted();

            Bbh.SafariResultsFsm = null;

            if (_HelperFsm != null)
            {
                _HelperFsm.DestroySafe();
            }

            BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(BelviMex.LgObject.GetDefaultName<BbhSafariResultsFsm>(), _bCancelled));
        }

        private class BaseState : BelviMex.LgNguiFsmState<BbhSafariResultsFsm>
        {
        }

        private class InitState : BaseState
        {
            protected override void EnterState()
            {
                base.EnterState();

                // Load the safari results asset and set it up
                var prefab = AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "SafariResults", typeof(GameObject));
                var clone = AssetManager.InstantiatePrefab(prefab) as GameObject;
                clone.transform.parent = BbhMainFsm._UiScreenRoot.transform;
                clone.transform.localPosition = Vector3.zero;
                clone.transform.localRotation = Quaternion.identity;
                clone.transform.localScale = Vector3.one;

                parentFsm._MainPrefab = AssetManager.FindGameObjectByUID(0x56B8E332);
                parentFsm._MainRoot = AssetManager.FindGameObjectByUID(0x56B8E333);
                // The main and bottom roots are parked at y -5000 and the fade alpha is set to 0,
                // so nothing shows until the later states play their animations.
                parentFsm._MainRoot.transform.localPosition = new Vector3(0, -5000, 0);
                parentFsm._Fade = AssetManager.FindGameObjectByUID(0x56B8E334);
                parentFsm._Fade.GetComponent<AnimatedAlpha>().alpha = 0f;
                parentFsm._BottomRoot = AssetManager.FindGameObjectByUID(0x56B8E33B);
                parentFsm._BottomRoot.transform.localPosition = new Vector3(0, -5000, 0);
                parentFsm._CloseButton = AssetManager.FindGameObjectByUID(0x56B8E335);
                parentFsm._CloseButton.SetActive(false);

                parentFsm._CollectButton = AssetManager.FindGameObjectByUID(0x56B8E33C);

                parentFsm._TitleLabel = AssetManager.FindGameObjectByUID(0x56B8E336).GetComponent<UILabel>();

                parentFsm._CollectedRoot = AssetManager.FindGameObjectByUID(0x56B9222C);
                // Stays hidden until CollectState.ExitState shows it in place of the collect
                // button.
                parentFsm._CollectedRoot.SetActive(false);

                parentFsm._HelperFsm = new SafariResultsHelperFsm(parentFsm);

                SwapState(new BelviMex.LgFsmHelperStates.DelaySwapState(new AnimateInState(), 0.01f));
            }
        }

        private class AnimateInState : BaseState
        {
            protected override void EnterState()
            {
                AnimationManager.PlayAnimation(parentFsm._Fade, BbhGuiAnimBank.Animations.Fade_In);
                AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Slide_Bottom_In);

                // The 0.5 second delay lets the in-animations run before IdleState wires up the
                // buttons.
                SwapState(new BelviMex.LgFsmHelperStates.DelaySwapState(new IdleState(), 0.5f));
            }
        }

        private class IdleState : BaseState
        {
            protected override void EnterState()
            {
                // Handlers are attached only on entering idle, so clicks during the animate-in are
                // not handled here.
                SetClickHandler(parentFsm._CloseButton, ClickedButton_Close);
                SetClickHandler(parentFsm._CollectButton, ClickedButton_Collect);
            }

            private void ClickedButton_Close(GameObject go)
            {
                Bbh.SoundPlayer.ButtonClick();

                AnimationManager.PlayAnimation(BelviMex.CoreClasses.LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out);

                SwapState(new AnimatingOutState());
            }
            private void ClickedButton_Collect(GameObject go)
            {
                Bbh.SoundPlayer.ButtonClick();

                AnimationManager.PlayAnimation(BelviMex.CoreClasses.LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out);

                SwapState(new CollectState());
            }

            protected override void FrameUpdate()
            {
                // Polled every frame; the bottom panel slides in on the first frame the helper
                // reports the leaderboard as populated.
                if (!parentFsm._bShowBottom && parentFsm._HelperFsm.IsLeaderboardPopulated())
                {
                    parentFsm._bShowBottom = true;
                    AnimationManager.PlayAnimation(parentFsm._BottomRoot, BbhGuiAnimBank.Animations.Slide_Bottom_In);

                }

            }


        }

        private class CollectState : BaseState
        {
            protected override void EnterState()
            {
                // The blocker and the spinner stay on until AnimatingOutState turns them off.
                Bbh.ScreenBlockerFsm.EnableBlocker(true, true, string.Empty);
                Bbh.ShowTransactionSpinner(true);

                int tophiesEarned = parentFsm._HelperFsm.GetPlayerReward();

                Bbh.Metrics.AddProperty("Tophies", tophiesEarned);
                Bbh.Metrics.AddProperty("SafariId", Bbh.CurrentPlayer.SafariProgress.SafariResultsId);
                Bbh.Metrics.TrackEvent("Safari_CollectedResults");
                
                bool addTrophies = true;
                // Dev safaris still send the metrics event above but add no trophies or
                // statistics.
                if (Bbh.IsDevSafari(Bbh.CurrentPlayer.SafariProgress.SafariResultsId))
                {
                    addTrophies = false;
                }
                if (addTrophies)
                {
                    // Example: with 0 participations and a trophy total of 120, the count is set
                    // to 4, then incremented to 5, and the earned amount is added to 120.
                    if (Bbh.CurrentPlayer.Metrics.SafariEventsParticipatedIn == 0 && Bbh.CurrentPlayer.Metrics.SafariTrophyTotal > 0)
                    {
                        Bbh.CurrentPlayer.Metrics.SafariEventsParticipatedIn = 4;
                    }

                    Bbh.CurrentPlayer.Metrics.SafariEventsParticipatedIn++;
                    Bbh.CurrentPlayer.Metrics.SafariTrophyTotal += tophiesEarned;

                    // Sends the new running total, not just the amount earned in this safari.
                    LgPlayfab.ILgPlayfabManager.PlayfabManager.UpdateLeaderboardStatistic(Bbh.LeaderboardId_SafariTrophy, Bbh.CurrentPlayer.Metrics.SafariTrophyTotal);

                    MetricsManager.UserMetrics_Set("SafarisParticipated", Bbh.CurrentPlayer.Metrics.SafariEventsParticipatedIn);
                    MetricsManager.UserMetrics_Set("SafariTrophies", Bbh.CurrentPlayer.Metrics.SafariTrophyTotal);
                    MetricsManager.UserMetrics_Set("SafarisPlayed", Bbh.CurrentPlayer.Metrics.SafariTicketsUsed);
                }


                // Cleared only after the metrics and the dev check have read it; the save below
                // stores the cleared value.
                Bbh.CurrentPlayer.SafariProgress.SafariResultsId = string.Empty;

                // The save's version is kept so SaveListener can tell which completion belongs to
                // it.
                saveId = Bbh.Server.SaveGame();
                AddMessageHandler<BbhFsmMessages.Server.SaveComplete>(SaveListener);
            }
            private int saveId;

            private void SaveListener(BbhFsmMessages.Server.SaveComplete m)
            {
                // Uses >= so that only this save or a later one moves on. Example: with saveId 7,
                // version 6 is ignored, while 7 or 8 leads to a 1 second delay and then
                // AnimatingOutState.
                if (m.Version >= saveId)
                {
                    SwapState(new BelviMex.LgFsmHelperStates.DelaySwapState(
                       new AnimatingOutState()
                       , 1f));
                }
            }

            /// <summary>
            /// Runs when the state is left, so the collect button is swapped for the collected
            /// marker during the 1 second delay.
            /// </summary>
            protected override void ExitState()
            {
                parentFsm._CollectButton.SetActive(false);
                parentFsm._CollectedRoot.SetActive(true);
            }
        }

        private class AnimatingOutState : BaseState
        {
            protected override void EnterState()
            {
                Bbh.ScreenBlockerFsm.EnableBlocker(false, false, string.Empty);

                Bbh.ShowTransactionSpinner(false);

                AnimationManager.PlayAnimation(parentFsm._Fade, BbhGuiAnimBank.Animations.Fade_Out);
                AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Slide_Bottom_Out);

                // Polling starts after a short delay so the animations just started are already
                // playing when isPlaying is first checked.
                DelayFrameUpdate(0.01f);
                SetFrameUpdateHandler(WaitOnAnimation);
            }

            private void WaitOnAnimation()
            {
                // Both the slide and the fade must have stopped before the screen hands off to the
                // leaderboard.
                if (!parentFsm._MainRoot.GetComponent<Animation>().isPlaying && !parentFsm._Fade.GetComponent<Animation>().isPlaying)
                {
                    // Show the leaderboard.
                    BbhGenericLeaderBoardScreenFsm.Create();

                    // Removing the handler stops this check from running again once Destroy has
                    // been called.
                    SetFrameUpdateHandler(null);

                    parentFsm.Destroy();
                }
            }
        }
    }
}
