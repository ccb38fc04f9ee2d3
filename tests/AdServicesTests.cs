using System.Text.Json.Nodes;
using BbhGame;
using BelviMex;
using LgPlayfab;
using LocalFyber;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The ad services as the game loads them after the login: Fyber (mobile: videos,
    /// interstitials, offer wall), asked from the cheats menu, and the web's Mediabrix, which
    /// shows nothing until it is started.
    /// </summary>
    [Collection("Engine")]
    public class AdServicesTests
    {
        [Fact]
        public void FyberStartsWithTheGameAndAnswersTheCheatsMenusAdButtons()
        {
            GameBoot boot = CheatsMenuTests.StartAndLoginOnDevDevice();
            try
            {
                // Started for this app (tunable) and this player, as the helper fsms are loaded.
                Assert.True(FyberAds.IsStarted);
                Assert.Equal(Bbh.GameTunables.GetValue<string>("BbhFyberAndroidAppId", "YOUR_FYBER_APP_ID"), FyberAds.AppId);
                Assert.Equal(ILgPlayfabManager.PlayfabManager.PlayfabId, FyberAds.UserId);

                CheatsMenuTests.FourFingerTap();
                Assert.True(CheatsMenuTests.Click(boot, "Fyber Tests", "Check Video Offers"));

                // Each answer comes back to the menu, which logs it and draws its buttons again
                // for the next click.
                StandInEngine.QueueClick("Check Video Offers");
                Assert.True(boot.RunUntil(() => boot.Logged("Response for check video: "), 5));
                Assert.True(boot.RunUntil(() => CheatsMenuTests.Drawn("Show Video"), 5));

                StandInEngine.QueueClick("Check Interstitial");
                Assert.True(boot.RunUntil(() => boot.Logged("Response for check interst: "), 5));

                StandInEngine.QueueClick("Show Video");
                Assert.True(boot.RunUntil(() => boot.Logged("Response for show vido: "), 5));

                StandInEngine.QueueClick("Check Offerwall");
                Assert.True(boot.RunUntil(() => boot.Logged("Response for request offerwall: "), 5));
            }
            finally
            {
                Bbh.bIsDevUser = false;
                boot.Stop();
            }
        }

        [Fact]
        public void WebAdButtonsFindMediabrixNotStartedAndShowNothing()
        {
            GameBoot boot = GameBoot.Start(FacebookAnswer.LoggedIn);
            boot.Server.Data.ProductConfig["GameTunables"] = new JsonObject { ["IsDevMode"] = true };
            GamePage page = GamePage.Open();
            try
            {
                Assert.True(boot.RunUntil(page.Until(() => boot.bLoginFinished && boot.MainState == "MenuModeState"), 30), boot.Tail(30));

                // On the web the cheats open with the back-quote key; their Mediabrix buttons
                // find the service not started and put nothing on the page.
                StandInEngine.PressKey(KeyCode.BackQuote);
                StandInEngine.Frame();
                StandInEngine.ReleaseKey(KeyCode.BackQuote);
                Assert.True(boot.RunUntil(() => CheatsMenuTests.Drawn("Mediabrix Tests"), 5));
                Assert.True(CheatsMenuTests.Click(boot, "Mediabrix Tests", "Show Rally"));
                int pageCalls = StandInEngine.ExternalCalls.Count;

                StandInEngine.QueueClick("Show Rally");
                Assert.True(boot.RunUntil(() => boot.Logged("Can not call mediabrix ads without initializing mediabrix first!"), 5));
                StandInEngine.QueueClick("Check For Rescue Ads");
                Assert.True(boot.RunUntil(() => boot.Logged("Con not call mediabrix ads without initializing mediabrix first!"), 5));
                Assert.DoesNotContain(StandInEngine.ExternalCalls.GetRange(pageCalls, StandInEngine.ExternalCalls.Count - pageCalls), c => c.Contains("LgMB") || c.Contains("rallyVars"));
            }
            finally
            {
                Bbh.bIsDevUser = false;
                page.Close();
                boot.Stop();
            }
        }
    }
}
