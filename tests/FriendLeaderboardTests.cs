/*
 * Checks the friend leaderboard manager reached through Bbh.Leaderboards after GameServices.Login
 * with Facebook friends. Each test seeds the server in setUp with AddPlayer and SetScore, then
 * asks for a board on behalf of a MessageListenerFsm, whose InstanceId is where the
 * LeaderboardRetrieved or PfUserUpdated answer arrives. Asserts look at the boards and
 * notifications the server has stored, at the cached / will-request flags, and at what the inbox
 * got. Each boot is stopped in finally with GameServices.Stop.
 */
using System.Linq;
using System.Text.Json.Nodes;
using BbhGame;
using GameServer;
using LocalFacebook;
using Xunit;
using static BbhGame.BbhFsmMessages.Leaderboards;

namespace Tests
{
    /// <summary>
    /// The friend leaderboards manager (IBbhLeaderboardManager) as the main fsm loads it after the
    /// login: friend boards read from /leaderboards/&lt;name&gt;/friends, cached, kept up to date
    /// by its refresher fsms, scores saved with /leaderboards/&lt;name&gt;/save.
    /// </summary>
    [Collection("Engine")]
    public class FriendLeaderboardTests
    {
        /// <summary>
        /// The player's own Facebook id, as it shows up among the FBIds of a board.
        /// </summary>
        private const string Me = FacebookSdk.LocalUserId;

        [Fact]
        public void FriendHuntBoardIsReadThenAnsweredFromTheCacheTheRefresherKeepsUpToDate()
        {
            GameServerData.User ann = null;
            // Ann (fbid 200) is a Facebook friend with 500 on Hunt_0001. Zed (300) has 900 but is
            // not in the friend list, so he must not appear on the friend board.
            GameBoot boot = GameServices.Login(FacebookAnswer.LoggedIn, new[] { new UserProfile("200", "Ann", "Oak") }, setUp: b =>
            {
                ann = GameServices.AddPlayer(b, "pf-ann", "200", "Ann Oak", "Icon_5Elk");
                GameServices.SetScore(b, "Hunt_0001", ann, 500);
                GameServices.SetScore(b, "Hunt_0001", GameServices.AddPlayer(b, "pf-zed", "300", "Zed", "Icon_5Elk"), 900);
            });
            try
            {
                MessageListenerFsm inbox = new MessageListenerFsm();
                // The best score is set before the first request, so the board read below lacks
                // it.
                Bbh.CurrentPlayer.HuntProgress.BestScores.UpdateScoreForHunt("Hunt_0001", 400);
                bool bCached, bWillRequest;
                Bbh.Leaderboards.GetFriendHuntNodeLeaderboard(inbox.InstanceId, "Hunt_0001", out bCached, out bWillRequest);
                // First request: nothing is cached yet, so the manager reports that it will ask
                // the server.
                Assert.False(bCached);
                Assert.True(bWillRequest);
                Assert.True(boot.RunUntil(() => inbox.Last<LeaderboardRetrieved>() != null, 10));
                Assert.Contains("200", FbIds(inbox.Last<LeaderboardRetrieved>()));
                Assert.DoesNotContain("300", FbIds(inbox.Last<LeaderboardRetrieved>()));

                // The player's best score was missing from the board, so it is saved there; the
                // cached board is then out of date until the refresher has read it again.
                Assert.True(boot.RunUntil(() => boot.Server.Data.Leaderboards["Hunt_0001"].ContainsKey(Bbh.Server.UserId), 10));
                // The player's best score of 400 is stored under the player's server UserId.
                Assert.Equal(400, (int)boot.Server.Data.Leaderboards["Hunt_0001"][Bbh.Server.UserId]["score"]);
                GameServices.WaitEngineSeconds(boot, 12);
                // Ann's score changes on the server only after 12 engine seconds, so the cached
                // board read next still holds her old score.
                GameServices.SetScore(boot, "Hunt_0001", ann, 700);

                inbox.Messages.Clear();
                Bbh.Leaderboards.GetFriendHuntNodeLeaderboard(inbox.InstanceId, "Hunt_0001", out bCached, out bWillRequest);
                // Second request: answered from the cache, with no server call.
                Assert.True(bCached);
                Assert.False(bWillRequest);
                Assert.True(boot.RunUntil(() => inbox.Last<LeaderboardRetrieved>() != null, 10));
                LeaderboardRetrieved cachedBoard = inbox.Last<LeaderboardRetrieved>();
                // Worked board: Ann's 500 above the player's 400. Ann's new 700 is not shown,
                // because the answer comes from the cached board.
                Assert.Equal(new[] { "200", Me }, FbIds(cachedBoard));
                Assert.Equal(new[] { 500, 400 }, Enumerable.Range(0, cachedBoard.Leaderboard.Count).Select(i => cachedBoard.Leaderboard[i].Score));
            }
            finally
            {
                GameServices.Stop(boot);
            }
        }

        [Fact]
        public void PassingAFriendOnAnAreaBoardSendsThatFriendABeatScoreNotice()
        {
            GameServerData.User ann = null;
            GameBoot boot = GameServices.Login(FacebookAnswer.LoggedIn, new[] { new UserProfile("200", "Ann", "Oak") }, setUp: b =>
            {
                ann = GameServices.AddPlayer(b, "pf-ann", "200", "Ann Oak", "Icon_5Elk");
                GameServices.SetScore(b, "Area_0001", ann, 500);
            });
            try
            {
                // A best score on Hunt_0002 counts toward Area_0001, as the 300 stored on that
                // area board shows.
                Bbh.CurrentPlayer.HuntProgress.BestScores.UpdateScoreForHunt("Hunt_0002", 300);
                MessageListenerFsm inbox = new MessageListenerFsm();
                bool bCached, bWillRequest;
                Bbh.Leaderboards.GetFriendAreaLeaderboard(inbox.InstanceId, "Area_0001", out bCached, out bWillRequest);
                Assert.True(boot.RunUntil(() => inbox.Last<LeaderboardRetrieved>() != null, 10));
                // The player's area score (its primary hunts' best scores) was missing from the board, so it is saved there.
                Assert.True(boot.RunUntil(() => boot.Server.Data.Leaderboards["Area_0001"].ContainsKey(Bbh.Server.UserId), 10));
                Assert.Equal(300, (int)boot.Server.Data.Leaderboards["Area_0001"][Bbh.Server.UserId]["score"]);
                // 300 is below Ann's 500, so no score_beat notice exists yet.
                Assert.Empty(boot.Server.Data.Notifications.Where(n => (string)n["type"] == "score_beat"));

                // The new score makes the cached area board out of date; the refresher reads it
                // again and finds the player now above Ann.
                Bbh.Leaderboards.UpdateScoreForLeaderboard("Area_0001", 600);
                Assert.True(boot.RunUntil(() => boot.Server.Data.Notifications.ToArray().Any(n => (string)n["type"] == "score_beat"), 10));
                JsonObject notice = boot.Server.Data.Notifications.ToArray().Single(n => (string)n["type"] == "score_beat");
                // Worked case: 600 beats Ann's 500, so she (fbid 200) gets the notice with this
                // template and priority "999".
                Assert.Equal("200", (string)notice["fbid"]);
                Assert.Equal("Local Player beat your score!", (string)notice["template"]);
                Assert.Equal("999", (string)notice["priority"]);
                Assert.Equal(600, (int)boot.Server.Data.Leaderboards["Area_0001"][Bbh.Server.UserId]["score"]);
            }
            finally
            {
                GameServices.Stop(boot);
            }
        }

        [Fact]
        public void MovingToANodeOfAnotherAreaFetchesThatAreasFriendBoard()
        {
            GameBoot boot = GameServices.Login(FacebookAnswer.LoggedIn, new[] { new UserProfile("200", "Ann", "Oak") }, setUp: b =>
            {
                GameServices.SetScore(b, "Area_0002", GameServices.AddPlayer(b, "pf-ann", "200", "Ann Oak", "Icon_5Elk"), 500);
            });
            try
            {
                // The hunt map tells every fsm where the player moved.
                LogicJobs.Broadcast(BbhFsmMessages.HuntMap.MovedToNewNode.Create(HuntData.GetHuntById("Hunt_0005")));
                // Cast to the implementation to read its _cachedAreas field, because the fetch
                // sends no message to any inbox.
                BbhLeaderboardManagerImpl leaderboards = (BbhLeaderboardManagerImpl)Bbh.Leaderboards;
                Assert.True(boot.RunUntil(() => leaderboards._cachedAreas.ContainsKey("Area_0002"), 10), boot.Tail(20));
                // Ann is the only seeded player on Area_0002, so she is the first entry.
                Assert.Equal("200", leaderboards._cachedAreas["Area_0002"].Leaderboard[0].FBId);
            }
            finally
            {
                GameServices.Stop(boot);
            }
        }

        [Fact]
        public void UpdatingThePlayersPlayfabLeaderboardEntryAnswersTheCaller()
        {
            GameBoot boot = GameServices.Login(FacebookAnswer.LoggedIn);
            try
            {
                MessageListenerFsm inbox = new MessageListenerFsm();
                // The answer goes to the inbox's InstanceId as PfUserUpdated, and Success is
                // checked.
                Bbh.Server.PlayfabLeaderboardUpdateUserEntry(inbox.InstanceId, "pf-me", "", "Me", "Icon_5Elk");
                Assert.True(boot.RunUntil(() => inbox.Last<BbhFsmMessages.Server.PfUserUpdated>() != null, 10));
                Assert.True(inbox.Last<BbhFsmMessages.Server.PfUserUpdated>().Success);
            }
            finally
            {
                GameServices.Stop(boot);
            }
        }

        /// <summary>
        /// Copies the board's FBIds in board order, reading Leaderboard by index up to its Count.
        /// </summary>
        private static string[] FbIds(LeaderboardRetrieved board)
        {
            return Enumerable.Range(0, board.Leaderboard.Count).Select(i => board.Leaderboard[i].FBId).ToArray();
        }
    }
}
