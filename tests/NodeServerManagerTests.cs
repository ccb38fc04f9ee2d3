using System.Collections.Generic;
using BelviMex;
using BelviMex.CoreClasses;
using BelviMex.NodeServerManager;
using BelviMex.WebplayerManager;
using GameServer;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The shared engine core means these tests must not run alongside the other Engine tests.
    /// </summary>
    [Collection("Engine")]
    public class NodeServerManagerTests
    {
        /// <summary>
        /// A running core with the node server manager loaded as the game loads it (with the web
        /// player manager), pointed at the server stand-in.
        /// </summary>
        private static ILgNodeServerManager StartNodeServer(GameServerHost server, float reattemptDelay = 0.2f)
        {
            // NodeServerReattemptDelay is the wait before the single retry; the error case checks
            // that at least this 0.2 s passed.
            TestCore.Start(new Dictionary<string, object>
            {
                { "NodeServerReattemptDelay", reattemptDelay },
                { "LgNodeServerLoginTimeout", 10f },
                { "LgNodeServerDefaultMobileRequestTimeout", 10f },
            });
            ILgWebplayerManager.Load();
            ILgNodeServerManager.Load();
            ILgNodeServerManager node = LgCoreLoader.GetCore().GetManager<ILgNodeServerManager>();
            // GetApiServer later returns this url.
            node.Init(server.Url, null, "1.0");
            // The manager takes requests from the frame after Init, when it is running.
            UnityEngine.StandInEngine.Frame();
            return node;
        }

        [Fact]
        public void LoginThenPrivatePostsCarryTheSession()
        {
            GameServerHost server = new GameServerHost();
            // The address is read back from server.Url rather than fixed.
            server.Start(0);
            ILgNodeServerManager node = StartNodeServer(server);
            try
            {
                MessageCatcherFsm catcher = new MessageCatcherFsm();

                LgFsmMessages.NodeServerManagerMessages.RequestComplete login = catcher.WaitNode(node.LoginWithPlayfabToken(catcher.InstanceId, "player7-ticket"));
                Assert.True(login.ServerResponded);
                Assert.True(node.IsLoggedIn);
                Assert.Equal("player7", node.User.Uid);
                Assert.Equal(server.Url, node.GetApiServer());
                Assert.Equal(server.Data.Users["player7"].Created, node.GetUserCreatedDate());

                string save = "{\"ProfilesArray\":[{\"PlayerName\":\"Jo\"}]}";
                // A private post: it carries the session from the login above.
                LgFsmMessages.NodeServerManagerMessages.RequestComplete saved = catcher.WaitNode(node.User.SetSavedData(catcher.InstanceId, save));
                Assert.True(saved.ServerResponded);
                Assert.Null(saved.ErrorMessage);
                Assert.False(saved.Payload.IsError());
                // The server stores the save string exactly as sent.
                Assert.Equal(save, server.Data.Users["player7"].SaveData);

                LgFsmMessages.NodeServerManagerMessages.RequestComplete loaded = catcher.WaitNode(node.User.GetSavedData(catcher.InstanceId));
                // The save comes back parsed under "data", so the test reads
                // ProfilesArray[0].PlayerName.
                Assert.Equal("Jo", loaded.Payload.GetNode<LgJsonDictionary>("data").GetNode<LgJsonArray<LgJsonDictionary>>("ProfilesArray")[0].GetValue<string>("PlayerName"));
                Assert.True(node.GetMostRecentServerTimestamp() > 0);
            }
            finally
            {
                TestCore.Stop();
                server.Stop();
            }
        }

        [Fact]
        public void MongoOperationsWorkOnTheNamedCollection()
        {
            GameServerHost server = new GameServerHost();
            server.Start(0);
            ILgNodeServerManager node = StartNodeServer(server);
            try
            {
                MessageCatcherFsm catcher = new MessageCatcherFsm();
                // A record with the same pfid p1 in another collection shows that the later update
                // and remove touch only the named collection.
                server.Data.Collections["other"] = new List<System.Text.Json.Nodes.JsonObject> { new System.Text.Json.Nodes.JsonObject { ["pfid"] = "p1" } };

                catcher.WaitNode(node.MongoOperationInsert(catcher.InstanceId, "people", new Dictionary<string, object> { { "pfid", "p1" }, { "name", "Ann" } }));
                catcher.WaitNode(node.MongoOperationInsert(catcher.InstanceId, "people", new Dictionary<string, object> { { "pfid", "p2" }, { "name", "Bob" } }));
                catcher.WaitNode(node.MongoOperationUpdate(catcher.InstanceId, "people", new Dictionary<string, object> { { "name", "Bo" } }, new Dictionary<string, object> { { "pfid", "p2" } }, null));
                // Two inserts plus one update leave two records, because the update changed Bob to
                // Bo instead of adding a record.
                Assert.Equal(2, server.Data.Collections["people"].Count);

                // An empty query updates every record; numbers keep their point and a null stays
                // null whatever the device's language.
                System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
                // German formatting uses a comma as the decimal separator, so 1.5 written with the
                // current culture would reach the server as "1,5".
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                try
                {
                    catcher.WaitNode(node.MongoOperationUpdate(catcher.InstanceId, "people", new Dictionary<string, object> { { "score", 1.5f }, { "imageUrl", null } }, new Dictionary<string, object>(), null));
                }
                finally
                {
                    // Restored so later tests run under the original culture.
                    System.Globalization.CultureInfo.CurrentCulture = culture;
                }
                Assert.All(server.Data.Collections["people"], p =>
                {
                    Assert.Equal(1.5, (double)p["score"]);
                    // The null value must be stored as a key with null, not dropped.
                    Assert.True(p.ContainsKey("imageUrl") && p["imageUrl"] == null);
                });

                // The game's "IN" query form.
                Dictionary<string, object> query = new Dictionary<string, object> { { "pfid", new Dictionary<string, object> { { "$in", new[] { "p1", "p2" } } } } };
                LgFsmMessages.NodeServerManagerMessages.RequestComplete found = catcher.WaitNode(node.MongoOperationFind(catcher.InstanceId, "people", query, new Dictionary<string, object> { { "uid", true } }));
                Assert.True(found.ServerResponded);
                LgJsonArray<LgJsonDictionary> results = found.PublicData.GetNode<LgJsonArray<LgJsonDictionary>>("results");
                // Both p1 and p2 match the $in list; results[1] is the record updated to "Bo".
                Assert.Equal(2, results.Count);
                Assert.Equal("Bo", results[1].GetValue<string>("name"));

                LgFsmMessages.NodeServerManagerMessages.RequestComplete removed = catcher.WaitNode(node.MongoOperationRemove(catcher.InstanceId, "people", new Dictionary<string, object> { { "pfid", "p1" } }));
                // The reply gives the number of records removed: one.
                Assert.Equal(1, removed.PublicData.GetValue<int>("removed"));
                Assert.Single(server.Data.Collections["people"]);
                Assert.Single(server.Data.Collections["other"]);
            }
            finally
            {
                TestCore.Stop();
                server.Stop();
            }
        }

        [Fact]
        public void FailedRequestsAreRetriedOnceThenReported()
        {
            GameServerHost server = new GameServerHost();
            server.Start(0);
            // Requests to /delay_return are answered only after 1.5 s; the time-out case below
            // relies on this.
            server.Data.DelayReturnSeconds = 1.5f;
            ILgNodeServerManager node = StartNodeServer(server);
            List<string> warnings = new List<string>();
            // Counts the warnings logged on a request's first failure; the lock guards the list in
            // case the log callback runs on another thread.
            UnityEngine.Application.logMessageReceived += (text, stack, type) => { if (text.Contains("initial fail calling")) { lock (warnings) { warnings.Add(text); } } };
            try
            {
                MessageCatcherFsm catcher = new MessageCatcherFsm();

                // A refused login.
                LgFsmMessages.NodeServerManagerMessages.RequestComplete refused = catcher.WaitNode(node.LoginWithPlayfabToken(catcher.InstanceId, ""));
                Assert.False(refused.ServerResponded);
                Assert.Equal("401 Unauthorized", refused.ErrorMessage);
                Assert.False(node.IsLoggedIn);
                // One warning for the refused login.
                Assert.Single(warnings);

                // A session that has run out: the private post fails twice and is reported.
                server.Data.SessionSeconds = -60;
                catcher.WaitNode(node.LoginWithPlayfabToken(catcher.InstanceId, "player8"));
                LgFsmMessages.NodeServerManagerMessages.RequestComplete expired = catcher.WaitNode(node.User.GetSavedData(catcher.InstanceId));
                Assert.False(expired.ServerResponded);
                Assert.Equal("Session expired", expired.ErrorMessage);
                // The count rises by one although the post failed twice, because the warning marks
                // only the first failure.
                Assert.Equal(2, warnings.Count);

                // A normal session length and a fresh login for the cases below.
                server.Data.SessionSeconds = 3600;
                catcher.WaitNode(node.LoginWithPlayfabToken(catcher.InstanceId, "player8"));

                // An error payload: retried after the delay, then reported with its message.
                double start = LgDateTime.GetSecondsFromEpoch();
                LgFsmMessages.NodeServerManagerMessages.RequestComplete error = catcher.WaitNode(node.Dev_TestError(catcher.InstanceId, "Bad input", new Dictionary<string, object>(), false, false));
                // The elapsed time of at least 0.2 s, the configured delay, shows the retry waited
                // before the second try.
                Assert.True(LgDateTime.GetSecondsFromEpoch() - start >= 0.2);
                Assert.False(error.ServerResponded);
                Assert.Equal("Bad input", error.ErrorMessage);
                Assert.Equal(3, warnings.Count);

                // A time-out (the server answers after 1.5 s), twice: reported as the cancelled request.
                LgFsmMessages.NodeServerManagerMessages.RequestComplete late = catcher.WaitNode(node.DoPostRequest(catcher.InstanceId, "/delay_return", null, false, 0.3f));
                Assert.False(late.ServerResponded);
                // Each try has 0.3 s against the 1.5 s delay, so both time out and the result is
                // reported as cancelled.
                Assert.Equal("Cancelled request by caller", late.ErrorMessage);

                // A fatal error payload is broadcast and takes the manager offline.
                int fatalId = node.Dev_TestError(catcher.InstanceId, "Server on fire", new Dictionary<string, object>(), true, false);
                // Runs real time until the fatal error broadcast reaches the catcher.
                TestCore.RunUntilInRealTime(() => catcher.FatalErrors.Count > 0);
                Assert.Equal("Server on fire", catcher.FatalErrors[0].ErrorMessage);
                Assert.Equal(ILgNodeServerManager.ServerErrorCodes.ClientSubmissionError, catcher.FatalErrors[0].ErrorCode);
                // A fatal error gives no ordinary reply for its request id.
                Assert.Null(catcher.NodeReply(fatalId));
                // The offline manager refuses new posts, returning -1 instead of a request id.
                Assert.Equal(-1, node.DoPostRequest(catcher.InstanceId, "/user/load", null, false, 5f));
            }
            finally
            {
                TestCore.Stop();
                server.Stop();
            }
        }
    }
}
