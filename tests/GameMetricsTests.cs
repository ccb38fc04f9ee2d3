using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using BbhGame;
using BelviMex;
using BelviMex.CoreClasses;
using BelviMex.MetricsManager;
using LocalFacebook;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The game's metrics as the main fsm sets them up after the login (InitMetricsState): events
    /// tracked through Bbh.Metrics carry the player's properties and wait in the metrics manager's
    /// queue for its next post; events the tunables name are ignored; Facebook app events go to
    /// the Facebook manager. (The posts go to the metrics service's own address, which the game
    /// does not point anywhere else, so they are not followed here.)
    /// </summary>
    [Collection("Engine")]
    public class GameMetricsTests
    {
        [Fact]
        public void GameEventsAreQueuedWithThePlayersPropertiesAndIgnoredOnesAreDropped()
        {
            GameBoot boot = GameServices.Login(FacebookAnswer.LoggedIn, settings: new Dictionary<string, object>
            {
                { "EngineParams/MixpanelPostInterval", 100000 },
                { "EngineParams/MixpanelMaxBatchSize", 1000 },
                { "GameTunables/MetricsEventsToIgnore", "StoryLinkShared, HuntComplete" },
            });
            try
            {
                ILgMetricsManager metrics = LgCoreLoader.GetCore().GetManager<ILgMetricsManager>();
                int pending = metrics.GetPendingEventCount();
                Assert.True(pending > 0);

                Bbh.Metrics.TrackEvent("RedeemCodeUsed");
                Bbh.Metrics.TrackEvent("HuntComplete");
                Assert.Equal(pending + 1, metrics.GetPendingEventCount());

                JsonObject queued = JsonNode.Parse(Field<Queue<string>>(metrics, "_PendingEventsSerialized").Last()).AsObject();
                Assert.Equal("BbhRedeemCodeUsed", (string)queued["event"]);
                JsonObject properties = queued["properties"].AsObject();
                Assert.Equal(FacebookSdk.LocalUserId, (string)properties["fbID"]);
                Assert.Equal(Bbh.Server.Cash, (int)properties["Cash"]);
                Assert.Equal(Bbh.CurrentPlayer.LevelInfo.Level, (int)properties["PlayerLevel"]);

                JsonObject super = JsonNode.Parse(Field<LgJsonDictionary>(metrics, "_SuperProperties").Serialize()).AsObject();
                Assert.Equal(Bbh.Server.UserId, (string)super["distinct_id"]);
                Assert.Equal("GooglePlay", (string)super["Portal"]);
                Assert.Contains(FacebookSdk.AppEvents, e => e.Name == "LoggedIn");
            }
            finally
            {
                GameServices.Stop(boot);
            }
        }

        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }
    }
}
