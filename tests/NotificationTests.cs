using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using BbhGame;
using BelviMex;
using LgPrime31Manager;
using LocalFacebook;
using Prime31;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Re-engagement notifications as the main fsm's SetNotificationState sets them once the login
    /// is done: the local ones of the last session cancelled and new ones scheduled through
    /// the native helper, the same reminders registered for Facebook through /registerNotification.
    /// </summary>
    [Collection("Engine")]
    public class NotificationTests
    {
        [Fact]
        public void OldLocalNotificationsGiveWayToTheReengagementReminders()
        {
            GameBoot boot = GameServices.Login(FacebookAnswer.LoggedIn,
                settings: new Dictionary<string, object> { { "EngineParams/FacebookNotificationsActive", true } },
                setUp: b => EtceteraAndroid.scheduleNotification(new AndroidNotificationConfiguration(60, "Last session", string.Empty, string.Empty)));
            try
            {
                // Days 1 to 5, 10 to 40 by fives, 50 and 60, then the tournament results.
                long day = 24 * 60 * 60;
                long[] days = { 1, 2, 3, 4, 5, 10, 15, 20, 25, 30, 35, 40, 50, 60 };
                List<AndroidNotificationConfiguration> local = EtceteraAndroid.scheduledNotifications.ToList();
                Assert.DoesNotContain(local, n => n.title == "Last session");
                Assert.Equal(days.Select(d => d * day).Append(Bbh.DaysLeftInTournament * day), local.Select(n => n.secondsFromNow));
                Assert.Equal("Come back and hunt!", local[0].title);
                Assert.Equal("Tournament Results are in!", local[14].title);

                Assert.True(boot.RunUntil(() => boot.Server.Data.Notifications.Count == 15, 10));
                JsonObject[] facebook = boot.Server.Data.Notifications.ToArray();
                Assert.All(facebook, n => Assert.Equal(FacebookSdk.LocalUserId, (string)n["fbid"]));
                Assert.All(facebook, n => Assert.Equal("user_comeback", (string)n["ref"]));
                // Sent one request each, so they may reach the server in any order.
                Assert.Equal(local.Select(n => n.secondsFromNow.ToString()).OrderBy(t => t), facebook.Select(n => (string)n["tick"]).OrderBy(t => t));
                Assert.Equal(local[13].title + " " + local[13].subtitle, (string)facebook.Single(n => (string)n["tick"] == (day * 60).ToString())["template"]);

                // A link opened through the same manager reaches the engine as it is.
                LgCoreLoader.GetCore().GetManager<LgPrime31ManagerImpl>().OpenUrl("http://127.0.0.1/x?a=b");
                Assert.Equal("http://127.0.0.1/x?a=b", UnityEngine.StandInEngine.OpenedUrls.Last());
            }
            finally
            {
                GameServices.Stop(boot);
            }
        }
    }
}
