/*
 * Runs the safari mode as a state machine that moves between a map screen, a running hunt, a
 * running minigame and shutdown, starting in the map state as soon as it is built. Hunt and
 * minigame states start a child mode and go back to the map, after a 0.5 delay, once that mode
 * broadcasts its ScreenClosed. Destroy clears Bbh.SafariModeFsm and broadcasts this mode's own
 * ScreenClosed.
 */
using BelviMex;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmHelperStates;
using static BelviMex.LgFsmMessages;

namespace BbhGame
{
    // ReSharper disable once InconsistentNaming
    public class BbhSafariModeFsm : LgFsm
    {
        private BbhSafariModeFsm()
        {

            SwapState(new MapState());
        }


        /// <summary>
        /// Builds an instance only while Bbh.SafariModeFsm is null, so calling it while the mode
        /// runs does nothing; Destroy resets the field so a later call can start the mode again.
        /// </summary>
        public static void Create()
        {
            if (Bbh.SafariModeFsm == null)
            {
                Bbh.SafariModeFsm = new BbhSafariModeFsm();
            }
        }

        public override void Destroy()
        {
            base.Destroy();
            Bbh.SafariModeFsm = null;
            // The field is cleared before this broadcast, so a listener that reacts by calling
            // Create is not blocked by the old instance.
            BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(GetDefaultName<BbhSafariModeFsm>()));
        }


        private class BaseState : LgFsmState<BbhSafariModeFsm>
        {
        }



        private class MapState : BaseState
        {
   
            protected override void EnterState()
            {
                Bbh.SoundPlayer.MenuMusic(true);
                BbhSafariMapFsm.Create();


                // The HUD is shown only while the number of recorded safari scores differs from
                // the number of hunt ids, e.g. 3 scores for 5 hunts shows it and 5 for 5 does not.
                if (Bbh.CurrentPlayer.SafariProgress.GetScores().Count != Bbh.SafariHuntIds.Length)
                {
                    BbhMenuHudFsm.Create(BbhMenuModeFsm.MenuMode.SafariMap);
                }

                AddMessageHandler<BbhFsmMessages.MenuMode.OpenMenu>(LeaveModeHandler);
                AddMessageHandler<BbhFsmMessages.MenuMode.StartHunt>(StartHuntHandler);
                AddMessageHandler<BbhFsmMessages.MenuMode.StartMinigame>(StartMiniGameHandler);
            }

            private void LeaveModeHandler(BbhFsmMessages.MenuMode.OpenMenu m)
            {

                LogError("OpenMenu message: " + m.Menu);

                // Only the lodge screen ends the mode; any other menu request is just logged and
                // the map stays active.
                if (m.Menu == BbhMenuModeFsm.MenuMode.LodgeScreen)
                {
                    SwapState(new DelaySwapState(new LeaveModeState(), 0.5f));
                }
            }

            private void StartMiniGameHandler(BbhFsmMessages.MenuMode.StartMinigame m)
            {
                SwapState(new MinigameState());
            }

            private void StartHuntHandler(BbhFsmMessages.MenuMode.StartHunt m)
            {
                SwapState(new HuntState());
            }

            protected override void ExitState()
            {

                if (Bbh.MenuHudFsm != null)
                {
                    Bbh.MenuHudFsm.CloseThisScreen();
                }
            }
        }




        private class HuntState : BaseState
        {

            protected override void EnterState()
            {

                Bbh.SoundPlayer.MenuMusic(false);

                // The hunt FSM is not stored; this state learns it has finished only from the
                // ScreenClosed message filtered below.
                new BbhHuntModeFsm(Bbh.CurrentHunt.HuntInfo, true);
                AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(MenuClosedHandler);
            }

            private void MenuClosedHandler(BbhFsmMessages.Gui.ScreenClosed m)
            {
                if (m.ScreenName == GetDefaultName<BbhHuntModeFsm>())
                {
                    // Re-entering MapState rebuilds the map FSM and HUD and turns menu music back
                    // on.
                    SwapState(new DelaySwapState(new MapState(), 0.5f));
                }
            }
        }

        private class MinigameState : BaseState
        {

            protected override void EnterState()
            {

                Bbh.SoundPlayer.MenuMusic(false);

                new BbhMinigameModeFsm(true);
                AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(MenuClosedHandler);
            }

            private void MenuClosedHandler(BbhFsmMessages.Gui.ScreenClosed m)
            {
                if (m.ScreenName == GetDefaultName<BbhMinigameModeFsm>())
                {
                    SwapState(new DelaySwapState(new MapState(), 0.5f));
                }
            }
        }

        private class LeaveModeState : BaseState
        {
            protected override void EnterState()
            {
                base.EnterState();

                // Destroying the owning FSM ends the whole safari mode and triggers its
                // ScreenClosed broadcast.
                parentFsm.Destroy();
            }
        }
    }
}
