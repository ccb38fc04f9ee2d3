/*
 * Tests open the cheats menu with a four-finger tap and drive its IMGUI buttons through
 * StandInEngine. A click is queued by its label, then frames run until the next screen's label is
 * drawn. Logins go through StartAndLoginOnDevDevice, which lists this device in the config's
 * DevDevices before login. Bbh.bIsDevUser is static and outlives a boot, so the dev-device tests
 * reset it to false in finally. Server-side checks read the GameServerData user held by the boot's
 * server.
 */
using System.Linq;
using System.Text.Json.Nodes;
using BbhGame;
using BelviMex;
using GameServer;
using UnityEngine;
using Xunit;
using static BbhGame.BbhFsmMessages;

namespace Tests
{
    /// <summary>
    /// The cheats menu (BbhCheatsMenuFsm) as the player progression's stats tracker opens it, and
    /// the debug console every such IMGUI menu draws beside its buttons.
    /// </summary>
    [Collection("Engine")]
    public class CheatsMenuTests
    {
        /// <summary>Boots and logs in on a device the config service lists among the dev devices.</summary>
        internal static GameBoot StartAndLoginOnDevDevice()
        {
            GameBoot boot = GameBoot.Start();
            // Set before login, so the config fetch lists this device.
            boot.Server.Data.ProductConfig["DevDevices"] = StandInEngine.DeviceUniqueIdentifier;
            // On a failed login the boot is stopped here, because the caller never gets it to stop
            // in its own finally.
            if (!boot.RunUntil(() => boot.bLoginFinished, 30))
            {
                string tail = boot.Tail(30);
                boot.Stop();
                throw new Xunit.Sdk.XunitException("No login: " + tail);
            }
            // Up to 5 more frames are run to reach MenuModeState; the result is not checked.
            boot.RunUntil(() => boot.MainState == "MenuModeState", 5);
            return boot;
        }

        /// <summary>Three fingers down and a fourth touching, for one frame, then the frame that draws.</summary>
        internal static void FourFingerTap()
        {
            // Three held touches (Stationary) and a fourth that Began make up the tap for one
            // frame.
            Touch held = new Touch(Vector2.zero, TouchPhase.Stationary);
            StandInEngine.SetTouches(held, held, held, new Touch(Vector2.zero, TouchPhase.Began));
            StandInEngine.Frame();
            // Touches are cleared and a second frame runs, on which the menu draws, so Drawn can
            // then see its buttons.
            StandInEngine.SetTouches();
            StandInEngine.Frame();
        }

        internal static bool Drawn(string label)
        {
            // Only the last frame's buttons count, so a closed menu's labels drop out after one
            // frame.
            return StandInEngine.ButtonsDrawnLastFrame.Contains(label);
        }

        /// <summary>Clicks a button and runs frames until the next button is drawn.</summary>
        internal static bool Click(GameBoot boot, string label, string next)
        {
            StandInEngine.QueueClick(label);
            // Up to 10 frames are allowed for the next screen's button to show.
            return boot.RunUntil(() => Drawn(next), 10);
        }

        [Fact]
        public void FourFingerTapOpensTheCheatsOnADevDeviceAndItsCurrencyGoesThroughTheServer()
        {
            GameBoot boot = StartAndLoginOnDevDevice();
            try
            {
                Assert.True(Bbh.bIsDevUser);
                FourFingerTap();
                Assert.True(Click(boot, "Player", "Give me 1000 jugs!"), boot.Tail(20));

                StandInEngine.QueueClick("Give me 1000 jugs!");
                // Waits for both the client's jug count from the server and the button switching
                // to its Remove label.
                Assert.True(boot.RunUntil(() => Bbh.Server.Jugs == 1000 && Drawn("Remove all my jugs!"), 10), boot.Tail(20));
                GameServerData.User user = boot.ServerUser;
                Assert.Equal(1000, user.Currency["jugs"]);
                // The server's last transaction records the cheat: value 1000, a dev note, and
                // already seen.
                JsonObject added = user.Transactions.Last();
                Assert.Equal(1000, (int)added["value"]);
                Assert.StartsWith("Dev cheat by: ", (string)added["note"]);
                Assert.True((bool)added["seen"]);
                // The client confirms the new total through an external LgAlert call.
                Assert.Contains("LgAlert(\"Added currency. New total: 1000\")", StandInEngine.ExternalCalls);

                StandInEngine.QueueClick("Remove all my jugs!");
                Assert.True(boot.RunUntil(() => Bbh.Server.Jugs == 0 && Drawn("Give me 1000 jugs!"), 10), boot.Tail(20));
                Assert.Equal(0, user.Currency["jugs"]);
                // Removing the jugs adds a -1000 transaction, taking the balance from 1000 back to
                // 0.
                Assert.Equal(-1000, (int)user.Transactions.Last()["value"]);
            }
            finally
            {
                // Reset so that later tests start as non-dev users.
                Bbh.bIsDevUser = false;
                boot.Stop();
            }
        }

        [Fact]
        public void OnlyDevUsersGetTheCheatsAndATapOrExitClosesThem()
        {
            // Cleared before the plain boot, so an earlier dev login cannot open the menu.
            Bbh.bIsDevUser = false;
            GameBoot boot = GameBoot.StartAndLogin();
            try
            {
                FourFingerTap();
                boot.RunFor(0.2);
                Assert.False(Drawn("Player"));
            }
            finally
            {
                boot.Stop();
            }

            boot = StartAndLoginOnDevDevice();
            try
            {
                // The listener is made before the taps, so it receives the ScreenClosed message.
                MessageListenerFsm messages = new MessageListenerFsm();
                FourFingerTap();
                Assert.True(Drawn("Player"));
                // A second tap closes the open menu, and a third opens it again.
                FourFingerTap();
                Assert.False(Drawn("Player"));
                FourFingerTap();
                Assert.True(Drawn("Player"));

                StandInEngine.QueueClick("Exit");
                Assert.True(boot.RunUntil(() => messages.Last<Gui.ScreenClosed>() != null, 5));
                Assert.Equal("BbhCheatsMenuFsm", messages.Last<Gui.ScreenClosed>().ScreenName);
                boot.RunFor(0.1);
                Assert.False(Drawn("Player"));

                // The menu closed by its own Exit counts as closed: the next tap opens a new one.
                FourFingerTap();
                Assert.True(Drawn("Player"));
            }
            finally
            {
                Bbh.bIsDevUser = false;
                boot.Stop();
            }
        }

        [Fact]
        public void TheCheatsConsoleShowsTheLogOfTheirServerAndDiagnosticsCheats()
        {
            GameBoot boot = StartAndLoginOnDevDevice();
            try
            {
                MessageListenerFsm messages = new MessageListenerFsm();
                FourFingerTap();
                foreach (string consoleButton in new[] { "Logs", "Warnings", "Errors", "Snap Console", "Collapse", "Clear" })
                {
                    Assert.True(Drawn(consoleButton), consoleButton);
                }

                Assert.True(Click(boot, "Diagnostics", "Fsm Count"));
                StandInEngine.QueueClick("Fsm Count");
                // The wait polls the newest log message until the Fsm Count line appears.
                Assert.True(boot.RunUntil(() => LastLog().StartsWith("Current Fsm Count: "), 5));
                // The number after the prefix must be positive.
                Assert.True(int.Parse(LastLog().Substring("Current Fsm Count: ".Length)) > 0);

                Assert.True(Click(boot, "Exit", "Server"));
                // The Prime31 submenu has its Exit back to the main menu too.
                Assert.True(Click(boot, "Prime31 Tests", "ShowRewardedVideo"));
                Assert.True(Click(boot, "Exit", "Player"));
                Assert.True(Click(boot, "Server", "Manual Save Game"));
                // Counted beforehand, so the check below sees a new SaveComplete rather than an
                // earlier one.
                int savesBefore = messages.All<Server.SaveComplete>().Count;
                StandInEngine.QueueClick("Manual Save Game");
                Assert.True(boot.RunUntil(() => LgDebug.GetCurrentLog().Exists(e => e.message == "Game saved!"), 10), boot.Tail(20));
                Assert.True(messages.All<Server.SaveComplete>().Count > savesBefore);
                Assert.Contains("\"OnlyPlayerAccount\"", boot.ServerUser.SaveData);

                // Clear empties LgDebug's log while the menu stays drawn.
                StandInEngine.QueueClick("Clear");
                StandInEngine.Frame();
                Assert.Empty(LgDebug.GetCurrentLog());
                Assert.True(Drawn("Manual Save Game"));
            }
            finally
            {
                Bbh.bIsDevUser = false;
                boot.Stop();
            }
        }

        private static string LastLog()
        {
            var log = LgDebug.GetCurrentLog();
            // Returns an empty string on an empty log, so callers can use StartsWith without a
            // check.
            return log.Count > 0 ? log[log.Count - 1].message : string.Empty;
        }
    }
}
