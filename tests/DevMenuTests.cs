using System.Linq;
using System.Text.Json.Nodes;
using GameServer;
using UnityEngine;
using Xunit;

namespace Tests
{
    [Collection("Engine")]
    public class DevMenuTests
    {
        /// <summary>
        /// E1/E2: the host's --dev start (BbhDevLoader on a scene object), the dev menu's node server
        /// test and, through its IMGUI buttons, the login and the server calls the menu makes.
        /// </summary>
        [Fact]
        public void ServerTestMenuLogsInAndReachesTheServer()
        {
            GameBoot boot = GameBoot.StartDev();
            try
            {
                Click(boot, "Test NEW NODE server (alex move stuff here)");
                Click(boot, "Login");
                Assert.True(boot.RunUntil(() => Drawn("Get user saved data"), 20), boot.Tail(30));
                GameServerData.User user = boot.ServerUser;
                Assert.NotNull(user);

                Click(boot, "Leaderboard Test");
                Click(boot, "Update 'something' Score");
                Click(boot, "Flood 'something' Leaderboard");
                Assert.True(boot.RunUntil(() => boot.Logged("Received Flood Response"), 10), boot.Tail(30));
                Assert.Equal(1001, boot.Server.Data.Leaderboards["HUNT_0001"].Count);
                Assert.Equal(20, (int)boot.Server.Data.Leaderboards["HUNT_0001"][user.Uid]["score"]);
                // The menu logs each answer the server gives it.
                Click(boot, "'something' Global");
                Assert.True(boot.RunUntil(() => boot.Logged("Received Global Response"), 10), boot.Tail(30));
                Click(boot, "'something' My Score");
                Assert.True(boot.RunUntil(() => boot.Logged("Received MyScore Response"), 10), boot.Tail(30));
                Click(boot, "Go Back");

                // The account has played before: its save is on the server; the menu loads it and archives it.
                user.SaveData = "{\"ProfilesArray\":[{\"Name\":\"Dev\"}]}";
                Click(boot, "Get user saved data");
                Click(boot, "More");
                Click(boot, "Save Archive");
                Assert.True(boot.RunUntil(() => boot.Server.Data.Archives.Count == 1, 10), boot.Tail(30));
                Assert.True(JsonNode.DeepEquals(JsonNode.Parse(user.SaveData), JsonNode.Parse(boot.Server.Data.Archives.Values.Single())));

                Click(boot, "Get/Set User Info");
                Click(boot, "Test Single Elem Array");
                Assert.True(boot.RunUntil(() => user.Fields["test"] != null, 10), boot.Tail(30));
                Assert.Equal("[15156465,15156465]", user.Fields["test"].ToJsonString());
                Assert.DoesNotContain(boot.Errors, e => e.Split('\n')[0].Contains("Exception") || e.Contains("Assert failed"));
            }
            finally
            {
                boot.Stop();
            }
        }

        private static bool Drawn(string label)
        {
            return StandInEngine.ButtonsDrawnLastFrame.Contains(label);
        }

        /// <summary>Waits for the button to be drawn, clicks it as the host does, and lets the frame that reads the click run.</summary>
        private static void Click(GameBoot boot, string label)
        {
            Assert.True(boot.RunUntil(() => Drawn(label), 20), "No button \"" + label + "\": " + boot.Tail(20));
            StandInEngine.QueueClick(label);
            StandInEngine.Frame();
        }
    }
}
