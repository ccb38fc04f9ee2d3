/*
 * Tests the daily safari logic after a login boot. ServerDay and DayStart turn the latest server
 * timestamp, shifted by SafariEpochOffset, into the safari day and the timestamp it starts at.
 * Events rewrites today's and tomorrow's weekday tunables and rebuilds the event list, so each
 * test picks its own window. Request builds ticket gifts and asks in the form they take inside
 * Facebook app requests. The tests then drive the player's SafariProgressInfo directly, let the
 * fsm poll Facebook, and read a results board built from prefab widgets. Each test stops its boot
 * in a finally block.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using BbhGame;
using BelviMex;
using BelviMex.AssetManager;
using BelviMex.CoreClasses;
using LocalFacebook;
using UnityEngine;
using Xunit;
using TicketRequest = BbhGame.BbhSafariProgressFsm.SafariTicketRequest;

namespace Tests
{
    /// <summary>
    /// Job D4, safari progress (BbhSafariProgressFsm and the player's SafariProgressInfo, made by
    /// the login helper's LoadPlayerSharedState): the day's events from the weekday tunables,
    /// tickets, friends' ticket gifts from Facebook requests, scores and the event's end.
    /// </summary>
    [Collection("Engine")]
    public class SafariProgressTests
    {
        /// <summary>The safari day (server time moved by SafariEpochOffset) the events are worked out for.</summary>
        private static DateTime ServerDay()
        {
            // Shifted seconds since 1970 as a DateTime, so its date, weekday and time of day are
            // those of the safari day, not of the raw server clock.
            return new DateTime(1970, 1, 1).AddSeconds(Bbh.SafariEpochOffset() + Bbh.Server.GetMostRecentServerTimestamp());
        }

        /// <summary>
        /// Returns the unshifted server timestamp at which the current safari day begins, the base
        /// that the event windows below are measured from.
        /// </summary>
        private static double DayStart()
        {
            DateTime d = ServerDay();
            // Truncates the shifted time to whole seconds, drops the time of day, then removes the
            // offset again; e.g. offset 3600 and timestamp 865800 give shifted 869400, time of day
            // 5400, and a day start of 860400.
            return (int)(Bbh.SafariEpochOffset() + Bbh.Server.GetMostRecentServerTimestamp()) - (int)d.TimeOfDay.TotalSeconds - Bbh.SafariEpochOffset();
        }

        /// <summary>Sets today's and tomorrow's weekday entries and works the events out again, as the fsm's validation does.</summary>
        private static void Events(string today, string tomorrow)
        {
            // The weekday comes from the shifted day, so the keys written are the weekday entries
            // for the safari day, not the raw server date.
            DayOfWeek day = ServerDay().DayOfWeek;
            Bbh.GameTunables.SetObjectValue("SafariEvent_" + day, today);
            // Casting back to DayOfWeek after the modulo wraps Saturday (6) round to Sunday (0).
            Bbh.GameTunables.SetObjectValue("SafariEvent_" + (DayOfWeek)(((int)day + 1) % 7), tomorrow);
            // Called only after both entries are set, so the rebuilt list reflects them.
            Bbh.CurrentPlayer.SafariProgress.SetupEventsData();
        }

        private static TicketRequest Request(string from, string safariId, bool bGift)
        {
            // Made through LgJsonNode.Create so it can be serialized into an app request's Data,
            // as the Facebook gift test does.
            TicketRequest request = LgJsonNode.Create<TicketRequest>();
            request.SenderFbId = from;
            request.SafariId = safariId;
            request.IsGift = bGift;
            // IsRequest is always the opposite of IsGift, so each built request is either a gift
            // or an ask, never both.
            request.IsRequest = !bGift;
            return request;
        }

        [Fact]
        public void TheLoginSetsUpTodaysAndTomorrowsSafariWithAFreeTicket()
        {
            GameBoot boot = LogicJobs.Boot();
            try
            {
                // No weekday entry is shipped: both days take the default, 16:00 to 20:00 in area 2.
                DateTime day = ServerDay();
                // The id is the year, "y", the day of year padded to three digits, and "d"; day 1
                // of 2000 gives SafariEvent_2000y001d, the past-event id the other tests use.
                Assert.Equal("SafariEvent_" + day.Year + "y" + day.DayOfYear.ToString("000") + "d", Bbh.LeaderboardId_TodaysSafariEvent);
                Assert.Equal(2, Bbh.SafariEventList.Count);
                Bbh.SafariEvent today = Bbh.SafariEventList[0];
                // Shifting startDate by the offset and taking 16 hours off must land on a day
                // boundary, so today's window opens at 16:00 safari time.
                Assert.Equal(0, (today.startDate - 16 * 3600 + Bbh.SafariEpochOffset()) % 86400);
                Assert.Equal(today.startDate + 4 * 3600, today.endDate);
                // Tomorrow's event ends exactly one day after today's.
                Assert.Equal(today.endDate + 86400, Bbh.SafariEventList[1].endDate);
                Assert.All(Bbh.SafariEventList, e => Assert.Equal("Area_0002", e.areaId));
                double now = Bbh.Server.GetMostRecentServerTimestamp();
                // Activity is compared with the clock rather than asserted, since the test may run
                // before, during or after the default window.
                Assert.Equal(now >= Bbh.SafariEventList[0].startDate && now < Bbh.SafariEventList[0].endDate, Bbh.IsSafariActive());
                // The player's safari data was new: cleared, with the free ticket, and saved.
                Assert.True(LogicJobs.WaitForSaved(boot, p => (bool?)p["SafariProgress"]?["bHaveTicket"] == true));
            }
            finally
            {
                LogicJobs.Stop(boot);
            }
        }

        [Fact]
        public void WeekdayEntriesSetTheWindowAndAreaAndBadEntriesGiveNoEvent()
        {
            GameBoot boot = LogicJobs.Boot();
            try
            {
                // Entries read start hour, end hour, area and reward; "12,13" has no area or
                // reward, so tomorrow gives no event and only today's is listed.
                Events("0,24,Area_0003,Jug_10", "12,13");
                Assert.Single(Bbh.SafariEventList);
                Assert.True(Bbh.IsSafariActive());
                Assert.Equal("Area_0003", Bbh.CurrentSafariEventInfo.areaId);
                Assert.Equal("Jug_10", Bbh.SafariSpecialReward);
                // An end hour of 24 closes the event at the next day's start.
                Assert.Equal(DayStart() + 86400, Bbh.SafariEndDate);
                Assert.True(Bbh.CurrentPlayer.SafariProgress.HaveTicket());

                // Half hours count; an unknown area falls back to area 2; a later window is the upcoming one.
                Events("23.5,24,Area_0099,Cash_50", "1,2,Area_0004,Jug_5");
                // 23.5 hours is 84600 seconds after the day's start.
                Assert.Equal(DayStart() + 23.5 * 3600, Bbh.SafariEventList[0].startDate);
                Assert.Equal("Area_0002", Bbh.SafariEventList[0].areaId);
                Assert.Equal("Area_0004", Bbh.SafariEventList[1].areaId);
                // Whether the late window has begun depends on when the test runs, so current and
                // upcoming are checked against it either way.
                bool bLateNow = Bbh.Server.GetMostRecentServerTimestamp() >= Bbh.SafariEventList[0].startDate;
                Assert.Equal(bLateNow, Bbh.IsSafariActive());
                Assert.Same(bLateNow ? Bbh.SafariEventList[0] : null, Bbh.CurrentSafariEventInfo);
                Assert.Same(bLateNow ? null : Bbh.SafariEventList[0], Bbh.UpcomingSafariEventInfo);

                // A dev user with a dev entry gets that one event, under a fixed id, every day.
                Bbh.bIsDevUser = true;
                // With the dev flag and a DEV entry set, the weekday entries written next give way
                // to this one.
                Bbh.GameTunables.SetObjectValue("SafariEvent_DEV", "0,24,Area_0004,Jug_1");
                Events("0,24,Area_0003,Jug_10", "0,24,Area_0003,Jug_10");
                Assert.Equal("SafariEvent_DEV", Bbh.LeaderboardId_TodaysSafariEvent);
                Assert.Single(Bbh.SafariEventList);
                Assert.Equal("Area_0004", Bbh.CurrentSafariEventInfo.areaId);
            }
            finally
            {
                // The dev flag is reset so later tests in the Engine collection do not get the dev
                // event.
                Bbh.bIsDevUser = false;
                LogicJobs.Stop(boot);
            }
        }

        [Fact]
        public void ATicketIsSpentOnStartAndAFriendsGiftForTodayGivesOneOnce()
        {
            GameBoot boot = LogicJobs.Boot();
            try
            {
                Events("0,24,Area_0003,Jug_10", string.Empty);
                BbhSafariProgressFsm.SafariProgressInfo safari = Bbh.CurrentPlayer.SafariProgress;
                // Starting spends the ticket, marks a game in progress, records SafariId and
                // counts one ticket used.
                safari.StartSafari();
                Assert.False(safari.HaveTicket());
                Assert.True(safari.IsSafariGameInProgress());
                Assert.Equal(Bbh.LeaderboardId_TodaysSafariEvent, safari.SafariId);
                Assert.Equal(1, Bbh.CurrentPlayer.Metrics.SafariTicketsUsed);

                // One gift a friend for today's event; other events' gifts are dropped.
                safari.SaveRequest(Request("f1", Bbh.LeaderboardId_TodaysSafariEvent, true));
                // A second gift from the same friend for the same event, which must not give a
                // second ticket.
                safari.SaveRequest(Request("f1", Bbh.LeaderboardId_TodaysSafariEvent, true));
                // This gift names a past event's id, so it is dropped.
                safari.SaveRequest(Request("f2", "SafariEvent_2000y001d", true));
                // An ask for a ticket rather than a gift; it is kept as a request.
                safari.SaveRequest(Request("f3", Bbh.LeaderboardId_TodaysSafariEvent, false));
                Assert.False(safari.HaveGiftedTicketFrom("f2"));
                Assert.True(safari.HaveRequestFrom("f3"));
                // No gift from f2 was kept, so no ticket comes of it.
                safari.SetTicket("f2");
                Assert.False(safari.HaveTicket());
                safari.SetTicket("f1");
                Assert.True(safari.HaveTicket());
                // The gift is used up by the ticket it gave.
                Assert.False(safari.HaveGiftedTicketFrom("f1"));
                // The used gift gives nothing again, so the start below finds no ticket.
                safari.SetTicket("f1");
                safari.StartSafari();
                Assert.False(safari.HaveTicket());
            }
            finally
            {
                LogicJobs.Stop(boot);
            }
        }

        [Fact]
        public void FacebookGiftRequestsAreFetchedKeptAndDeletedWhileAnEventRuns()
        {
            // AppRequests is static and shared by the whole run, so it is cleared before the boot
            // and again in finally.
            FacebookSdk.AppRequests.Clear();
            // A device the account stand-in has not seen this run, so the Facebook sign-in finds no
            // device account of an earlier boot to offer in its place.
            string device = StandInEngine.DeviceUniqueIdentifier;
            // Restored in finally, so later tests see the device id they started with.
            StandInEngine.DeviceUniqueIdentifier = Guid.NewGuid().ToString("N");
            // Stays null if LogicJobs.Boot throws, and the finally only stops a boot that was
            // made.
            GameBoot boot = null;
            try
            {
                boot = LogicJobs.Boot(FacebookAnswer.LoggedIn);
                Assert.True(Bbh.bFacebookEnabled);
                Events("0,24,Area_0003,Jug_10", string.Empty);
                string to = FacebookSdk.LocalUserId;
                // The ticket request is serialized into the app request's Data, the form the fsm
                // reads back.
                FacebookSdk.AppRequests.Add(new AppRequest { Id = "r1", FromId = "friend1", ToId = to, Data = Request("friend1", Bbh.LeaderboardId_TodaysSafariEvent, true).Serialize() });
                FacebookSdk.AppRequests.Add(new AppRequest { Id = "r2", FromId = "friend2", ToId = to, Data = Request("friend2", "SafariEvent_2000y001d", true).Serialize() });

                // The fsm asks for the requests every 30 s of play.
                StandInEngine.RunFrames(320, 0.1f);
                // Each is deleted once read; only today's gift is kept.
                Assert.True(Bbh.CurrentPlayer.SafariProgress.HaveGiftedTicketFrom("friend1"));
                Assert.False(Bbh.CurrentPlayer.SafariProgress.HaveGiftedTicketFrom("friend2"));
                // Both requests are gone, including the one for the past event that was not kept.
                Assert.Empty(FacebookSdk.AppRequests);
                // The kept gift reaches the server's save as the first entry of TicketRequests.
                Assert.True(LogicJobs.WaitForSaved(boot, p => (string)p["SafariProgress"]?["TicketRequests"]?[0]?["SenderFbId"] == "friend1"));
            }
            finally
            {
                FacebookSdk.AppRequests.Clear();
                StandInEngine.DeviceUniqueIdentifier = device;
                if (boot != null)
                {
                    LogicJobs.Stop(boot);
                }
            }
        }

        [Fact]
        public void ScoresGiveBulletsAndWhenTheEventEndsTheRunIsClearedAndKeptForResults()
        {
            GameBoot boot = LogicJobs.Boot();
            try
            {
                Events("0,24,Area_0003,Jug_10", string.Empty);
                BbhSafariProgressFsm.SafariProgressInfo safari = Bbh.CurrentPlayer.SafariProgress;
                safari.StartSafari();
                string safariId = safari.SafariId;
                // Scores add up: 12000 and 9000 give a total of 21000.
                safari.SetGameScore(12000);
                safari.SetGameScore(9000);
                Assert.Equal(21000, safari.CurrentTotalScore);
                Assert.Equal(2, safari.RewardBullets);
                // A retry replaces the hunt's score.
                safari.SetGameScore(5000, 0);
                Assert.Equal(new[] { 5000, 9000 }, safari.GetScores());
                Assert.Equal(1, safari.RewardBullets);
                // Rank 30 pays 50 trophies and rank 600 pays 1.
                Assert.Equal(50, safari.TrophyRewardByRank(30));
                Assert.Equal(1, safari.TrophyRewardByRank(600));

                // The day's event is over (no window now): the run is cleared, its id kept for the results.
                safari.BestTotalScore = 14000;
                // A 0-to-0 window holds no time, so rebuilding the events ends today's safari.
                Events("0,0,Area_0003,Jug_10", string.Empty);
                Assert.False(Bbh.IsSafariActive());
                // The ended run's id moves to SafariResultsId so the results can still find its
                // leaderboard.
                Assert.Equal(safariId, safari.SafariResultsId);
                Assert.Equal(string.Empty, safari.SafariId);
                Assert.Empty(safari.GetScores());
                Assert.False(safari.IsSafariGameInProgress());
                Assert.False(safari.HaveTicket());
            }
            finally
            {
                LogicJobs.Stop(boot);
            }
        }

        [Fact]
        public void OnATieTheResultsPayTheRewardOfTheRowThePlayerIsShownOn()
        {
            GameBoot boot = LogicJobs.Boot();
            try
            {
                ILgAssetManager assets = LgCoreLoader.GetCore().GetManager<ILgAssetManager>();
                // Builds the results screen's widgets under the UIDs the results helper looks up,
                // then instantiates the prefab so the helper can find them.
                GameObject prefab = new GameObject("SafariResults");
                // The scroll holds one row with rank, name, score and reward labels, place
                // backgrounds, the player outline and a picture.
                GameObject row = GameTestCore.Widget(GameTestCore.Widget(prefab, "Scroll", 1454957367, typeof(UIScrollView), typeof(UIGrid)), "Row", 1454957368, typeof(AnimatedAlpha));
                foreach (string label in new[] { "RankLabel", "NameLabel", "ScoreLabel", "RewardLabel" })
                {
                    GameTestCore.Widget(row, label, 0, typeof(UILabel));
                }
                foreach (string part in new[] { "1stPlaceBg", "2ndPlaceBg", "3rdPlaceBg", "PlayerOutline", "IconDeco" })
                {
                    GameTestCore.Widget(row, part, 0);
                }
                GameTestCore.Widget(row, "PlayerImage", 0, typeof(UITexture));
                GameTestCore.Widget(prefab, "Seperator", 1454957369);
                GameTestCore.Widget(prefab, "Spinner", 1454957370);
                GameTestCore.Widget(prefab, "Reward", 1454957373, typeof(UILabel));
                assets.InstantiatePrefab(prefab);
                // Another player first, then the player with the same score: the player is shown on the higher row.
                Bbh.CurrentPlayer.SafariProgress.SafariResultsId = "SafariEvent_2000y001d";
                // Both players score 900 on the past event the player's results point to.
                GameServices.SetScore(boot, "SafariEvent_2000y001d", GameServices.AddPlayer(boot, "other", null, "Other", string.Empty), 900);
                GameServices.SetScore(boot, "SafariEvent_2000y001d", GameServices.Player(boot), 900);

                Transform scroll = assets.FindGameObjectByUID(1454957367).transform;
                // With one top row the player is found among the entries around them and placed into that row.
                foreach (int topRows in new[] { 10, 1 })
                {
                    // Runs once with ten top rows and once with one, so the player is placed both
                    // from the top list and from the entries around them.
                    Bbh.GameTunables.SetObjectValue("Leaderboard_TopEntryMax", topRows);
                    SafariResultsHelperFsm results = new SafariResultsHelperFsm(null);
                    // The log tail is the failure message if the board is not filled in time.
                    Assert.True(boot.RunUntil(results.IsLeaderboardPopulated, 10), boot.Tail(20));
                    // Exactly one active row may carry the player's outline.
                    GameObject shown = Enumerable.Range(0, scroll.childCount).Select(i => scroll.GetChild(i).gameObject).Single(r => r.activeSelf && r.GameObjectFindChild("PlayerOutline").activeSelf);
                    // The reward shown on that row must match what the helper pays.
                    Assert.Equal("+" + results.GetPlayerReward(), shown.GameObjectFindChild("RewardLabel").GetComponent<UILabel>().text);
                    // The helper is destroyed and a frame run, so the next pass starts with none
                    // of this helper left.
                    results.DestroySafe();
                    StandInEngine.RunFrames(1);
                }
            }
            finally
            {
                LogicJobs.Stop(boot);
            }
        }
    }
}
