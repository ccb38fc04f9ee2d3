/*
 * Tests the metrics manager against a LoopbackServer that plays the HTTP manager's relay.
 * StartMetrics starts the core with a batch size of 2 and a post interval of 0, points the HTTP
 * manager at the relay, turns relaying on and initialises Mixpanel. Events decodes the JSON events
 * carried by one relayed post. One test checks that events are queued until reporting begins and
 * are then posted in batches with their properties. The other checks that a refused post and
 * failing posts count as errors until metrics stop reporting. Each test stops the core in its
 * finally block, inside the using block, so the server is disposed afterwards.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json.Nodes;
using System.Web;
using BelviMex;
using BelviMex.HttpManager;
using BelviMex.MetricsManager;
using Xunit;

namespace Tests
{
    [Collection("Engine")]
    public class MetricsManagerTests
    {
        /// <summary>
        /// A running core with the metrics manager loaded as the game loads it, posting through
        /// the HTTP manager's relay server, here the loopback relay.
        /// </summary>
        private static ILgMetricsManager StartMetrics(LoopbackServer relay)
        {
            // With a batch size of 2, three queued events go out as two posts, 2 + 1. An interval
            // of 0 means the posts are not spaced apart in time.
            TestCore.Start(new Dictionary<string, object>
            {
                { "MixpanelMaxBatchSize", 2 },
                { "MixpanelPostInterval", 0.0 },
            });
            // Load has to come before GetManager can return the metrics manager.
            ILgMetricsManager.Load();
            // The relay address is set on the HTTP manager before metrics are switched to post
            // through it.
            LgCoreLoader.GetCore().GetManager<ILgHttpManager>().SetRelayRequestServer(relay.Url);
            ILgMetricsManager metrics = LgCoreLoader.GetCore().GetManager<ILgMetricsManager>();
            metrics.UseRelayServer(true);
            // The asserts show that the second argument prefixes event names ("Start" is sent as
            // "TpStart") and that the token is sent as each event's "token" property.
            metrics.InitMixpanel("TestProduct", "Tp", "token123");
            return metrics;
        }

        /// <summary>
        /// The events of one relayed post: the form's "data" field is the base64 of a JSON array.
        /// </summary>
        private static JsonArray Events(LoopbackServer.Request request)
        {
            // The body is form-encoded, and its "data" field is base64 of ASCII JSON.
            string data = HttpUtility.ParseQueryString(request.Body)["data"];
            return (JsonArray)JsonNode.Parse(Encoding.ASCII.GetString(Convert.FromBase64String(data)));
        }

        [Fact]
        public void EventsAreQueuedThenPostedInBatchesThroughTheRelay()
        {
            // Every post gets a 200 reply with the body "1", which these posts treat as accepted.
            using (LoopbackServer relay = new LoopbackServer(r => new LoopbackServer.Reply { Body = "1" }))
            {
                ILgMetricsManager metrics = StartMetrics(relay);
                try
                {
                    metrics.AddSuperProperty("Build", "b7");
                    metrics.TrackEvent("Start");
                    // The property is asserted on Hunt, the next tracked event, and is absent from
                    // Start.
                    metrics.AddProperty("Score", 5);
                    metrics.TrackEvent("Hunt");
                    metrics.TrackEvent("End");
                    // Noise is ignored before it is tracked, so only three events are pending
                    // below.
                    metrics.IgnoreEvent("Noise");
                    metrics.TrackEvent("Noise");

                    // Nothing is posted before reporting begins.
                    TestCore.RunUntilInRealTime(() => false, 0.1);
                    Assert.Empty(relay.Requests);
                    Assert.Equal(3, metrics.GetPendingEventCount());

                    metrics.BeginReporting("user1");
                    // Three events in batches of two give two posts: [Start, Hunt] and then [End].
                    Assert.True(TestCore.RunUntilInRealTime(() => relay.Requests.Count == 2 && metrics.GetPendingEventCount() == 0));

                    LoopbackServer.Request first = relay.Requests[0];
                    Assert.Equal("/relay", first.Path);
                    Assert.Equal("https://api.mixpanel.com/track/", HttpUtility.ParseQueryString(first.Body)["RelayUrl"]);
                    Assert.Equal("POST", HttpUtility.ParseQueryString(first.Body)["RelayVerb"]);
                    Assert.Equal("1", HttpUtility.ParseQueryString(first.Body)["ip"]);

                    JsonArray batch = Events(first);
                    Assert.Equal(2, batch.Count);
                    Assert.Equal("TpStart", (string)batch[0]["event"]);
                    Assert.Equal("TpHunt", (string)batch[1]["event"]);
                    JsonObject properties = (JsonObject)batch[1]["properties"];
                    Assert.Equal("token123", (string)properties["token"]);
                    Assert.Equal("user1", (string)properties["distinct_id"]);
                    Assert.Equal("b7", (string)properties["Build"]);
                    Assert.Equal(5, (int)properties["Score"]);
                    Assert.True((long)properties["time"] > 0);
                    Assert.False(((JsonObject)batch[0]["properties"]).ContainsKey("Score"));

                    JsonArray second = Events(relay.Requests[1]);
                    Assert.Single(second);
                    Assert.Equal("TpEnd", (string)second[0]["event"]);
                    Assert.Equal(0, metrics.GetErrorCount());
                }
                finally
                {
                    TestCore.Stop();
                }
            }
        }

        [Fact]
        public void RejectedAndFailingPostsCountAsErrorsAndFinallyStopReporting()
        {
            // Counted with Interlocked because the handler runs on pool threads.
            int posts = 0;
            using (LoopbackServer relay = new LoopbackServer(r =>
            {
                // The first post is refused in the reply, every later one fails.
                return System.Threading.Interlocked.Increment(ref posts) == 1
                    ? new LoopbackServer.Reply { Body = "{\"status\": 0, \"error\": \"bad token\"}" }
                    : new LoopbackServer.Reply { Status = 500, Body = "down" };
            }))
            {
                ILgMetricsManager metrics = StartMetrics(relay);
                try
                {
                    metrics.TrackEvent("One");
                    metrics.BeginReporting("user2");
                    // The "status": 0 reply counts as one error, and the event is not queued
                    // again, so none are pending.
                    Assert.True(TestCore.RunUntilInRealTime(() => metrics.GetErrorCount() == 1));
                    Assert.Equal(0, metrics.GetPendingEventCount());

                    // A failed post is sent again every 5 s; after ten more failures metrics go
                    // offline and drop what is tracked from then on.
                    metrics.TrackEvent("Two");
                    Assert.True(TestCore.RunUntilInRealTime(() => metrics.GetErrorCount() == 2, 20, 1f));
                    // 12 = one refused post for One + 11 failing posts of Two (its first try and
                    // the ten failures named above). Error count 2 then means Two's repeated
                    // failures added a single error.
                    Assert.Equal(12, relay.Requests.Count);
                    metrics.TrackEvent("Three");
                    // Once metrics are offline, Three is dropped rather than queued.
                    Assert.Equal(0, metrics.GetPendingEventCount());
                }
                finally
                {
                    TestCore.Stop();
                }
            }
        }
    }
}
