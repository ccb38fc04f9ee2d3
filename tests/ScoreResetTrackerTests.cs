using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using BbhGame;
using LocalFacebook;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The main fsm's score-reset tracker: it asks /leaderboards/&lt;primary board&gt;/lastReset
    /// once a minute and clears the player's best scores when the server reset them since, and
    /// once a run tells the player's Facebook friends through /registerNotification that the
    /// player is playing.
    /// </summary>
    [Collection("Engine")]
    public class ScoreResetTrackerTests
    {
        [Fact]
        public void NewerServerResetClearsBestScoresAndFriendsHearOnceThatThePlayerPlays()
        {
            GameBoot boot = GameServices.Login(FacebookAnswer.LoggedIn, new[] { new UserProfile("200", "Ann", "Oak") },
                new Dictionary<string, object> { { "GameTunables/FacebookFriendNotifyEnabled", true } },
                b => b.Server.Data.LeaderboardResets["Hunt_0002"] = 1000);
            try
            {
                // The first answer only stamps the profile; the same reset time a minute later
                // leaves a score in place.
                GameServices.WaitEngineSeconds(boot, 2);
                Bbh.CurrentPlayer.HuntProgress.BestScores.UpdateScoreForHunt("Hunt_0002", 400);
                GameServices.WaitEngineSeconds(boot, 61);
                Assert.False(Bbh.WereHighscoresReset);
                Assert.Equal(400, Bbh.CurrentPlayer.HuntProgress.BestScores.GetScoreForHunt("Hunt_0002"));

                boot.Server.Data.LeaderboardResets["Hunt_0002"] = 2000;
                Assert.True(boot.RunUntil(() => Bbh.WereHighscoresReset, 10));
                Assert.Equal(0, Bbh.CurrentPlayer.HuntProgress.BestScores.GetScoreForHunt("Hunt_0002"));

                JsonObject[] playing = boot.Server.Data.Notifications.ToArray().Where(n => (string)n["type"] == "friends_playing").ToArray();
                JsonObject notice = Assert.Single(playing);
                Assert.Equal("200", (string)notice["fbid"]);
                Assert.StartsWith("Local is playing ", (string)notice["template"]);
            }
            finally
            {
                GameServices.Stop(boot);
            }
        }
    }
}
