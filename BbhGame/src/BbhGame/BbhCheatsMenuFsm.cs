/*
 * Builds a developer cheats menu as a persistent state machine. It opens on a main menu whose
 * buttons each swap in a submenu or a one-shot action state. Each submenu registers its own
 * buttons and message handlers on entry and gets an Exit button back to the main menu from the
 * shared SubMenu base. Most actions call a game or service manager, then react to a later response
 * message by logging, showing a browser alert, redrawing buttons or swapping state. The main
 * menu's own Exit button swaps to a state that tears the whole machine down and broadcasts that
 * the screen closed.
 */
using BelviMex;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmHelperStates;
using static BelviMex.LgFsmMessages.WebplayerManagerMessages;
using BelviMex.FirebaseManager;
using LgFyber;
using static LgFyber.LgFyberManagerMessages;
using LgPlayfab;
using LgFacebookManager;
using static LgFacebookManager.LgFacebookManagerMessages;
using LgPrime31Manager;
using static LgPrime31Manager.LgPrime31ManagerMessages;

namespace BbhGame
{
    using static BbhFsmMessages.Server;
    using static BbhFsmMessages.Gui;
    using static BbhFsmMessages.Mediabrix;

    /// <summary>
    /// The machine holds no fields of its own: menus talk to game state through the static Bbh
    /// facade and to services through manager singletons. Request and response handlers use
    /// parentFsm.InstanceId to tie replies back to this machine.
    /// </summary>
    public class BbhCheatsMenuFsm : LgPersistentFsm
    {
        /// <summary>
        /// The machine starts on the main menu, so the cheats screen shows the top-level buttons as
        /// soon as it is built.
        /// </summary>
        public BbhCheatsMenuFsm()
            : base()
        {
            this.SwapState(new MainMenuState());
        }

        //---------------- Main Menu State
        public class MainMenuState : SimpleMenuState<BbhCheatsMenuFsm>
        {
            /// <summary>
            /// The OpenGraph manager is loaded before the base setup and before any button exists,
            /// so it is ready before any menu can act.
            /// </summary>
            protected override void EnterState()
            {
                IBbhOpenGraphManager.Load();
                base.EnterState();
                base.RegisterButton("Build Info", BuildInfoHandler);
                base.RegisterButton("Server", ServerHandler);
                base.RegisterButton("Player", PlayerHandler);
                base.RegisterButton("Game", GameHandler);
                base.RegisterButton("Diagnostics", DiagMenu);
                base.RegisterButton("Prime31 Tests", Prime31MenuHandler);
                base.RegisterButton("Facebook Tests", FacebookHandler);
                base.RegisterButton("Fyber Tests", FyberHandler);
                base.RegisterButton("Mediabrix Tests", MediabrixHandler);
                base.RegisterButton("Exit", ExitHandler);
            }

            private void FyberHandler(string obj)
            {
                base.SwapState(new FyberState());
            }

            private void MediabrixHandler(string obj)
            {
                base.SwapState(new MediabrixState());
            }

            private void FacebookHandler(string obj)
            {
                SwapState(new FacebookState());
            }

            private void SupersonicHandler(string obj)
            {
                SwapState(new SupersonicState());
            }

            /// <summary>
            /// Logs the hosted location at error level so it shows in any log filter, then pops the
            /// page URL the app runs from in a browser alert.
            /// </summary>
            private void BuildInfoHandler(string obj)
            {
                LgBaseClass.LogError("location: " + Bbh.Server.GetHostedLocation());
                this.WebplayerManager.BrowserAlertDialog(UnityEngine.Application.absoluteURL);
            }

            private void GameHandler(string obj)
            {
                base.SwapState(new GameMenuState());
            }

            private void DiagMenu(string obj)
            {
                base.SwapState(new DiagMenuState());
            }

            private void PlayerHandler(string obj)
            {
                base.SwapState(new PlayerMenuState());
            }

            private void ExitHandler(string obj)
            {
                base.SwapState(new ExitMenuState());
            }

            private void Prime31MenuHandler(string obj)
            {
                base.SwapState(new Prime31MenuState());
            }

            private void ServerHandler(string obj)
            {
                base.SwapState(new ServerMenuState());
            }

            private void PlayfabHandler(string obj)
            {
                base.SwapState(new PlayfabMenuState());
            }
        }

        /// <summary>
        /// Shared base for every submenu. Its EnterState only registers Exit, which returns to a
        /// fresh MainMenuState. Subclasses that call base.EnterState first get Exit before their
        /// own buttons. Those that call it last get Exit after them.
        /// </summary>
        public class SubMenu : SimpleMenuState<BbhCheatsMenuFsm>
        {
            protected override void EnterState()
            {
                base.RegisterButton("Exit", ExitHandler);
            }

            private void ExitHandler(string obj)
            {
                base.SwapState(new MainMenuState());
            }
        }

        /// <summary>
        /// Each Check or Show button sends one request and disables the buttons with
        /// DrawButtons(false). The matching response handler logs the serialized reply and
        /// re-enables them, so only one request is in flight at a time.
        /// </summary>
        public class FyberState : SubMenu
        {
            protected override void EnterState()
            {
                base.EnterState();

                ILgFyberManager.Load();
                // The manager is loaded, then initialized on each entry to this state, with the
                // PlayFab id of the current player passed as the user id.
                ILgFyberManager.FyberManager.Initialize("YOUR_FYBER_APP_ID",
                                        "YOUR_FYBER_SECURITY_TOKEN",
                                        LgPlayfab.ILgPlayfabManager.PlayfabManager.PlayfabId,
                                        false,
                                        0,
                                        string.Empty);

                base.RegisterButton("Check Video Offers", CheckVideo);
                base.RegisterButton("Show Video", ShowVideo);
                base.RegisterButton("Check Interstitial", CheckInterstitial);
                base.RegisterButton("Show Interstitial", ShowInterstitial);
                base.RegisterButton("Check Offerwall", CheckOfferwall);
                base.RegisterButton("Show Offerwall", ShowOfferwall);

                // Handlers are registered once per entry and stay for the life of the state. Each
                // maps one response type from the Fyber manager back to the button that requested
                // it.
                base.AddMessageHandler<InterstitialRequestResponse>(CheckInterstitialResponse);
                base.AddMessageHandler<VideoRequestResponse>(CheckOfferResponse);

                base.AddMessageHandler<InterstitialShowResponse>(ShowInterstitialResponse);
                base.AddMessageHandler<VideoShowResponse>(ShowVideoResponse);
                base.AddMessageHandler<OfferwallRequestResponse>(CheckOfferwallResponse);
                base.AddMessageHandler<OfferwallShowResponse>(ShowOfferwallResponse);
            }

            private void ShowOfferwallResponse(OfferwallShowResponse obj)
            {
                LgBaseClass.LogWarning("Response for show offerwall: " + obj.Serialize());
                DrawButtons(true);
            }

            private void CheckOfferwallResponse(OfferwallRequestResponse obj)
            {
                LgBaseClass.LogWarning("Response for request offerwall: " + obj.Serialize());
                DrawButtons(true);
            }

            /// <summary>
            /// Offerwall show and video request both use the "cash" argument, while video show
            /// passes an empty string.
            /// </summary>
            private void ShowOfferwall(string obj)
            {
                ILgFyberManager.FyberManager.OfferwallShow(parentFsm.InstanceId, "cash");
                DrawButtons(false);
            }

            private void CheckOfferwall(string obj)
            {
                ILgFyberManager.FyberManager.OfferwallRequest(parentFsm.InstanceId);
                DrawButtons(false);
            }

            private void ShowVideoResponse(VideoShowResponse obj)
            {
                LgBaseClass.LogWarning("Response for show vido: " + obj.Serialize());
                DrawButtons(true);
            }

            private void ShowInterstitialResponse(InterstitialShowResponse obj)
            {
                LgBaseClass.LogWarning("Response for show interstitial: " + obj.Serialize());
                DrawButtons(true);
            }

            private void CheckOfferResponse(VideoRequestResponse obj)
            {
                LgBaseClass.LogWarning("Response for check video: " + obj.Serialize());
                DrawButtons(true);
            }

            private void CheckInterstitialResponse(InterstitialRequestResponse obj)
            {
                LgBaseClass.LogWarning("Response for check interst: " + obj.Serialize());
                DrawButtons(true);
            }

            private void ShowInterstitial(string obj)
            {
                ILgFyberManager.FyberManager.InterstitialAdShow(parentFsm.InstanceId);
                DrawButtons(false);
            }

            private void CheckInterstitial(string obj)
            {
                ILgFyberManager.FyberManager.InterstitialAdRequest(parentFsm.InstanceId);
                DrawButtons(false);
            }

            private void ShowVideo(string obj)
            {
                ILgFyberManager.FyberManager.VideoAdShow(parentFsm.InstanceId, string.Empty);
                DrawButtons(false);
            }

            private void CheckVideo(string obj)
            {
                ILgFyberManager.FyberManager.VideoAdRequest(parentFsm.InstanceId, "cash");
                DrawButtons(false);
            }
        }

        /// <summary>
        /// Each test button fires a leaderboard call. Results arrive later as messages and are only
        /// logged, with no change to the buttons.
        /// </summary>
        public class PlayfabMenuState : SubMenu
        {
            protected override void EnterState()
            {
                base.EnterState();
                base.RegisterButton("Add score for player", TestPfScore);
                base.RegisterButton("Test Updating Current User", TestUpdate);
                base.RegisterButton("Test Getting Leaderboard", TestFetch);
                base.RegisterButton("Test Getting Relative Leaderboard", TestRelativeFetch);

                base.AddMessageHandler<PlayfabLeaderboardResult>(FetchResult);
                base.AddMessageHandler<PfUserUpdated>(UpdateResult);
                base.AddMessageHandler<LgPlayfab.LgPlayfabManagerMesages.UpdateStatisticResponse>(PFUpdateResult);
                base.AddMessageHandler<PlayfabLeaderboardImageResult>(ImageResult);
                base.AddMessageHandler<PlayfabLeaderboardImageFinished>(ImageFinished);
            }

            private void ImageFinished(PlayfabLeaderboardImageFinished obj)
            {
                LgBaseClass.LogWarning("Got image finished message");
            }

            private void ImageResult(PlayfabLeaderboardImageResult obj)
            {
                LgBaseClass.LogWarning("Got image: " + obj.Serialize());
            }

            private void PFUpdateResult(LgPlayfab.LgPlayfabManagerMesages.UpdateStatisticResponse obj)
            {
                LgBaseClass.LogWarning("PF Update Result: " + obj.Serialize());
            }

            private void TestPfScore(string obj)
            {
                // Posts the value 100 to the "test" statistic directly through the PlayFab
                // manager. The reply comes back as UpdateStatisticResponse and is logged by
                // PFUpdateResult.
                ILgPlayfabManager.PlayfabManager.UpdateLeaderboardStatistic("test", 100);
            }

            private void TestRelativeFetch(string obj)
            {
                Bbh.Server.PlayfabLeaderboardGetRelativeLeaderboard(parentFsm.InstanceId, "test", 50);
            }

            private void UpdateResult(PfUserUpdated obj)
            {
                LgBaseClass.LogWarning("Update Result : " + obj.Success);
            }

            private void FetchResult(PlayfabLeaderboardResult obj)
            {
                LgBaseClass.LogWarning("Fetch result : " + obj.Serialize());
            }

            private void TestFetch(string obj)
            {
                // Asks the server for the "test" leaderboard with the arguments 50 and 0. The
                // relative fetch above passes only 50. Both replies reach FetchResult as
                // PlayfabLeaderboardResult.
                Bbh.Server.PlayfabLeaderboardGetLeaderboard(parentFsm.InstanceId, "test", 50, 0);
            }

            private void TestUpdate(string obj)
            {
                // Writes the current player's leaderboard entry from the PlayFab id, the Facebook
                // profile picture URL and name, and the player's current icon id. The result
                // arrives as PfUserUpdated and only its Success flag is logged.
                Bbh.Server.PlayfabLeaderboardUpdateUserEntry(parentFsm.InstanceId,
                    ILgPlayfabManager.PlayfabManager.PlayfabId,
                    LgFacebookManager.ILgFacebookManager.FacebookManager.Me.PictureUrl,
                    LgFacebookManager.ILgFacebookManager.FacebookManager.Me.Name, Bbh.CurrentPlayer.CurrentIconId);
            }
        }

        /// <summary>
        /// Facebook request tests. The reply flow runs across three handlers: TestReplyRequest
        /// picks a received request, RequestSentResponse deletes it once the reply is sent, and
        /// RequestDeletedResponse clears it and re-enables the buttons.
        /// </summary>
        public class FacebookState : SubMenu
        {
            /// <summary>
            /// Latest request list received from the Facebook manager. It stays null until a
            /// Retrieve Requests reply arrives and is replaced wholesale by each later reply.
            /// </summary>
            RequestsListRetrieved _msg;
            /// <summary>
            /// Received request being answered. It is non-null from TestReplyRequest until its
            /// deletion succeeds, and that non-null value is what makes RequestSentResponse delete
            /// instead of just logging.
            /// </summary>
            LgFacebookManager.LgFacebookManagerImpl.RequestCache pendingSent;
            protected override void EnterState()
            {
                base.EnterState();
                base.RegisterButton("Test Send Message", TestSendMessage);
                base.RegisterButton("Test Retrieve Requests", TestRetrieveRequests);
                base.RegisterButton("Test Retrieve Requests (refresh)", TestRetrieveRefreshRequests);
                base.RegisterButton("Test Reply Message (click above button first, also will delete)", TestReplyRequest);
                base.RegisterButton("Send request to test user one", TestUserOneRequest);
                base.RegisterButton("Send request to test user two", TestUserTwoRequest);

                base.AddMessageHandler<RequestsListRetrieved>(RequestList);
                base.AddMessageHandler<RequestSent>(RequestSentResponse);
                base.AddMessageHandler<RequestDeleted>(RequestDeletedResponse);
            }

            private void TestUserTwoRequest(string obj)
            {
                // Builds a one-element JSON id array and sends a request with empty data. The two
                // test-user buttons differ only in the id added.
                LgJsonArray<string> ids = LgJsonNode.Create<LgJsonArray<string>>(LgJsonNode.Permissions.Default);
                ids.Add("100000000000002");
                ILgFacebookManager.FacebookManager.RequestsSend(parentFsm.InstanceId, ids,
                    "Test Message", "Test Title", string.Empty);
            }

            private void TestUserOneRequest(string obj)
            {
                LgJsonArray<string> ids = LgJsonNode.Create<LgJsonArray<string>>(LgJsonNode.Permissions.Default);
                ids.Add("100000000000001");
                ILgFacebookManager.FacebookManager.RequestsSend(parentFsm.InstanceId, ids,
                    "Test Message", "Test Title", string.Empty);
            }

            private void TestRetrieveRefreshRequests(string obj)
            {
                ILgFacebookManager.FacebookManager.RequestsRetrieveList(parentFsm.InstanceId, true);
            }
            
            /// <summary>
            /// On success the pending reply is finished and cleared. On failure pendingSent is kept
            /// and its id is logged. Buttons are redrawn enabled in both cases, ending the lock set
            /// by TestReplyRequest.
            /// </summary>
            private void RequestDeletedResponse(RequestDeleted obj)
            {
                if (obj.Success)
                {
                    pendingSent = null;
                }
                else
                {
                    LgBaseClass.LogError("Was unable to delete request: " + pendingSent.RequestId);
                }
                this.DrawButtons(true);
            }

            /// <summary>
            /// With a reply pending, a successful send removes the original request from the
            /// manager, and the deletion result comes back to RequestDeletedResponse. Without a
            /// pending reply this only logs cancellations or failures from the plain test sends.
            /// </summary>
            private void RequestSentResponse(RequestSent obj)
            {
                if (pendingSent != null)
                {
                    if (obj.Success)
                    {
                        LgFacebookManager.ILgFacebookManager.FacebookManager.RequestsRemove(parentFsm.InstanceId, pendingSent.RequestId);
                    }
                    else if (obj.Cancelled)
                    {
                        LgBaseClass.LogError("Request to send was cancelled");
                    }
                    else
                    {
                        LgBaseClass.LogError("Error sending request");
                    }
                }
                else if (obj.Cancelled)
                {
                    LgBaseClass.LogError("Request was cancelled");
                }
                else if (!obj.Success)
                {
                    LgBaseClass.LogError("Error in sending request");
                }
            }

            /// <summary>
            /// Needs a retrieved list: it reads _msg, filled only by RequestList, and always
            /// answers the first request in it.
            /// </summary>
            private void TestReplyRequest(string obj)
            {
                pendingSent = _msg.Requests[0];
                LgJsonArray<string> jsonArray = LgJsonNode.Create<LgJsonArray<string>>(LgJsonNode.Permissions.Default);
                jsonArray.Add(pendingSent.Sender.Id);
                LgJsonDictionary dict = LgJsonNode.Create<LgJsonDictionary>(LgJsonNode.Permissions.Default);
                dict.SetValue("OriginalRequestId", pendingSent.RequestId);
                // The reply goes only to the original sender. Its data is a serialized dictionary
                // holding OriginalRequestId, so the receiver can match it to the request it
                // answers.
                ILgFacebookManager.FacebookManager.RequestsSend(parentFsm.InstanceId, jsonArray, 
                    "Response Message", "Response Title", dict.Serialize());
                DrawButtons(false);
            }

            /// <summary>
            /// The full list is logged at error level and kept for TestReplyRequest. A later
            /// retrieve overwrites the earlier list.
            /// </summary>
            private void RequestList(RequestsListRetrieved obj)
            {
                LgBaseClass.LogError("Got request list: " + obj.Serialize());
                _msg = obj;
            }

            private void TestSendMessage(string obj)
            {
                LgJsonArray<string> ids = LgJsonNode.Create<LgJsonArray<string>>(LgJsonNode.Permissions.Default);
                ids.Add("100000000000003");
                ids.Add("100000000000004");
                ids.Add("100000000000005");
                ILgFacebookManager.FacebookManager.RequestsSend(parentFsm.InstanceId, ids,
                    "Test Message", "Test Title", string.Empty);
            }

            private void TestRetrieveRequests(string obj)
            {
                ILgFacebookManager.FacebookManager.RequestsRetrieveList(parentFsm.InstanceId, false);
            }
            
            private void TestNewGun(string obj)
            {
                Bbh.OpenGraph.PromptGunStory("Shotgun_Havok");
            }
            
            private void TestLevelUp(string obj)
            {
                Bbh.OpenGraph.PromptLevelUpStory("10");
            }
            
            private void TestMonsterBuck(string obj)
            {
                Bbh.OpenGraph.PromptMonsterBuckStory("Area_0001");
            }
        }

        /// <summary>
        /// Loads the Supersonic manager on entry, after the buttons are registered. Init and Show
        /// Ad are separate buttons, so a show needs Init to have run first.
        /// </summary>
        public class SupersonicState : SubMenu
        {
            protected override void EnterState()
            {
                base.EnterState();
                base.RegisterButton("Init Supersonic", InitHandler);
                base.RegisterButton("Show Ad", ShowAdHandler);

                IBbhSupersonicManager.Load();
            }

            /// <summary>
            /// Guards on IsInitialized. Pressing Show Ad before Init logs an error instead of
            /// calling the ad manager.
            /// </summary>
            private void ShowAdHandler(string obj)
            {
                if (Bbh.Supersonic.IsInitialized)
                {
                    Bbh.Supersonic.ShowVideoAd();
                }
                else
                {
                    LgBaseClass.LogError("Supersonic not initialized");
                }
            }

            private void InitHandler(string obj)
            {
                Bbh.Supersonic.Init();
            }
        }

        /// <summary>
        /// Rally and Reach ads are shown directly. Rescue ads need a check first, whose answer
        /// comes back as CanShowAdsChanged and decides which status button appears.
        /// </summary>
        public class MediabrixState : SubMenu
        {
            protected override void EnterState()
            {
                base.EnterState();
                base.RegisterButton("Show Rally", ShowRally);
                base.RegisterButton("Show Reach", ShowReach);
                base.RegisterButton("Check For Rescue Ads", CheckRescue);

                base.AddMessageHandler<ClosedAd>(AdClosed);
                base.AddMessageHandler<CanShowAdsChanged>(AdsChanged);
            }

            /// <summary>
            /// Removes both rescue status buttons before the answer arrives, so after each check
            /// only the button picked by AdsChanged is shown.
            /// </summary>
            private void CheckRescue(string obj)
            {
                Bbh.Mediabrix.CheckForRescueAd();
                base.DeregisterButton("Show Rescue");
                base.DeregisterButton("No Rescue Ads Available");
            }

            /// <summary>
            /// Handler for the "No Rescue Ads Available" button. That button only reports status,
            /// so pressing it does nothing.
            /// </summary>
            private void Noop(string obj)
            {
            }

            /// <summary>
            /// The two status buttons are kept mutually exclusive. When ads can be shown, "Show
            /// Rescue" replaces the notice. When they can't, the notice replaces "Show Rescue".
            /// </summary>
            private void AdsChanged(CanShowAdsChanged obj)
            {
                LgBaseClass.LogError("Ads changed: " + obj.Serialize());

                if (obj.CanShowAds)
                {
                    base.RegisterButton("Show Rescue", ShowRescue);
                    base.DeregisterButton("No Rescue Ads Available");
                }
                else
                {
                    base.DeregisterButton("Show Rescue");
                    base.RegisterButton("No Rescue Ads Available", Noop);
                }
            }

            private void AdClosed(ClosedAd obj)
            {
                LgBaseClass.LogError("Ad closed w/ " + obj.Serialize());
            }

            /// <summary>
            /// Removes its own button after showing, so each rescue ad shown needs a new check
            /// first.
            /// </summary>
            private void ShowRescue(string obj)
            {
                Bbh.Mediabrix.ShowRescueAd();
                base.DeregisterButton("Show Rescue");
            }

            private void ShowReach(string obj)
            {
                Bbh.Mediabrix.ShowReachAd();
            }

            private void ShowRally(string obj)
            {
                Bbh.Mediabrix.ShowRallyAd();
            }
        }

        /// <summary>
        /// Tests ad caching and showing plus local notifications through the Prime31 manager. The
        /// ad buttons all share one location string, and the cache, has-cached and show calls for
        /// each ad kind are meant to be pressed in that order.
        /// </summary>
        public class Prime31MenuState : SubMenu
        {
            /// <summary>
            /// Single location used for every cache, has-cached and show call, so an item cached
            /// here is looked up and shown at the same location.
            /// </summary>
            private const string _CHARTBOOST_TEST_LOCATION_ = "test_location";

            private LgPrime31ManagerImpl prime31Manager;

            protected override void EnterState()
            {
                base.EnterState();
                // The manager is looked up once per entry and held for the button lambdas below.
                // The notification handlers further down look it up again on each press.
                prime31Manager = LgCoreLoader.GetCore().GetManager<LgPrime31ManagerImpl>();

                base.RegisterButton("Register Mobile Notification", RegisterMobileNotificationHandler);
                base.RegisterButton("Cancel All Notifications", CancelAllMobileNotifications);
                base.RegisterButton("Rate Application", RateApplicationMenuHandler);
                base.RegisterButton("UnregisterListeners", (obj) => { prime31Manager.UnregisterListeners(); });
                // Each press starts the cache and then adds a new logging handler for
                // CacheInterstitial, so pressing twice registers two handlers. The other cache and
                // show buttons follow the same pattern with their own message types.
                base.RegisterButton("CacheInterstitial", (obj) =>
                {
                    prime31Manager.CacheInterstitial(_CHARTBOOST_TEST_LOCATION_);
                    AddMessageHandler<CacheInterstitial>((m) => LgBaseClass.Log("CacheInterstitial_Handler : " + m.Serialize()), true);
                });
                // The has-cached buttons query synchronously and just log the boolean. No message
                // handler is involved.
                base.RegisterButton("HasCachedInterstitial", (obj) =>
                {
                    bool cached = prime31Manager.HasCachedInterstitial(_CHARTBOOST_TEST_LOCATION_);
                    LgBaseClass.Log("Interstitial cached : " + cached);
                });
                base.RegisterButton("ShowInterstitial", (obj) =>
                {
                    prime31Manager.ShowInterstitial(_CHARTBOOST_TEST_LOCATION_);
                    AddMessageHandler<FinishedInterstitial>((m) => LgBaseClass.Log("ShowInterstitial_Handler : " + m.Serialize()), true);
                });
                base.RegisterButton("CacheMoreApps", (obj) =>
                {
                    prime31Manager.CacheMoreApps(_CHARTBOOST_TEST_LOCATION_);
                    AddMessageHandler<CacheMoreApps>((m) => LgBaseClass.Log("CacheMoreApps_Handler : " + m.Serialize()), true);
                });
                base.RegisterButton("HasCachedMoreApps", (obj) =>
                {
                    bool cached = prime31Manager.HasCachedMoreApps(_CHARTBOOST_TEST_LOCATION_);
                    LgBaseClass.Log("More apps cached : " + cached);
                });
                base.RegisterButton("ShowMoreApps", (obj) =>
                {
                    prime31Manager.ShowMoreApps(_CHARTBOOST_TEST_LOCATION_);
                    AddMessageHandler<FinishedMoreApps>((m) => LgBaseClass.Log("ShowMoreApps_Handler : " + m.Serialize()), true);
                });
                base.RegisterButton("CacheRewardedVideo", (obj) =>
                {
                    prime31Manager.CacheRewardedVideo(_CHARTBOOST_TEST_LOCATION_);
                    AddMessageHandler<CacheRewardedVideo>((m) => LgBaseClass.Log("CacheRewardedVideo_Handler : " + m.Serialize()), true);
                });
                base.RegisterButton("HasCachedRewardedVideo", (obj) =>
                {
                    bool cached = prime31Manager.HasCachedRewardedVideo(_CHARTBOOST_TEST_LOCATION_);
                    LgBaseClass.Log("Rewarded video cached : " + cached);
                });
                base.RegisterButton("ShowRewardedVideo", (obj) =>
                {
                    prime31Manager.ShowRewardedVideo(_CHARTBOOST_TEST_LOCATION_);
                    AddMessageHandler<FinishedRewardedVideo>((m) => LgBaseClass.Log("ShowRewardedVideo_Handler : " + m.Serialize()), true);
                });
            }

            /// <summary>
            /// Reads MobileNotificationsActive from the core parameters, with true when the key is
            /// absent. When it is false the button does nothing.
            /// </summary>
            private void RegisterMobileNotificationHandler(string obj)
            {
                bool mobileNotificationIsActive = ((LgJsonDictionary)base.Core.GetParams())
                    .GetValue<bool>("MobileNotificationsActive", true);
                if (mobileNotificationIsActive)
                {
                    // The delay is in seconds: the notification is scheduled 20 seconds after the
                    // press.
                    int secondsFromNow = 20;
                    LgBaseClass.LogError("Sending Notification in: " + secondsFromNow);

                    LgCoreLoader.GetCore().GetManager<LgPrime31ManagerImpl>().RegisterLocalNotification(
                        "100000000000006",
                        "Test",
                        "Testing bbh server manager",
                        secondsFromNow, string.Empty);
                }
            }

            /// <summary>
            /// Clears every local notification scheduled through the manager, including any left by
            /// the register button above.
            /// </summary>
            private void CancelAllMobileNotifications(string obj)
            {
                LgCoreLoader.GetCore().GetManager<LgPrime31ManagerImpl>()
                   .CancelAllLocalNotifications();
            }

            /// <summary>
            /// The review page is opened with three empty strings plus a flag for whether the build
            /// targets Amazon.
            /// </summary>
            private void RateApplicationMenuHandler(string obj)
            {
                LgCoreLoader.GetCore()
                    .GetManager<LgPrime31Manager.LgPrime31ManagerImpl>()
                    .OpenReviewPage(string.Empty, string.Empty, string.Empty, LgBaseClass.IsAmazon());
            }
        }

        //--------------- Server Menu State
        public class ServerMenuState : SubMenu
        {
            /// <summary>
            /// Buttons are registered before base.EnterState here, so the shared Exit button comes
            /// after them.
            /// </summary>
            protected override void EnterState()
            {
                base.RegisterButton("Long Endpoint - HANGS SERVER for 6 seconds", InfEndpointHandler);
                base.RegisterButton("RESET ACCOUNT - Will delete you from user database", DeleteUserHandler);
                base.RegisterButton("Manual Save Game", SaveGameHandler);
                base.RegisterButton("Save Game Archives", SaveGameArchivesHandler);
                base.RegisterButton("Register Notification", RegisterNotificationHandler);
                base.RegisterButton("Remove Notification By UserId and Type", RemoveNotificationByUserIdAndTypeHandler);
                base.RegisterButton("Remove Notification By UserId and Type and Tick", RemoveNotificationByUserIdAndTypeAndTickHandler);
                base.RegisterButton("Upload Game Settings Override", UploadGameSettingsHandler);
                base.RegisterButton("Test GetUserData", TestGetUserDataHandler);
                base.EnterState();
            }

            /// <summary>
            /// The response handler is added on every press, so repeated presses log each later
            /// response once per press. The user id passed is a fixed literal.
            /// </summary>
            private void TestGetUserDataHandler(string obj)
            {
                base.AddMessageHandler<GetUserDataResponse>(GetUserDataResponse);
                Bbh.Server.GetUserData(parentFsm.InstanceId, "0123456789ABCDEF");
            }

            private void GetUserDataResponse(GetUserDataResponse obj)
            {
                LgBaseClass.LogError("response: " + obj.Serialize());
            }

            /// <summary>
            /// The RequestComplete handler is registered before the prompt opens, so the browser's
            /// answer isn't missed. In the editor no prompt is shown and the fixed text "TEST 2" is
            /// posted directly.
            /// </summary>
            private void UploadGameSettingsHandler(string obj)
            {
                base.AddMessageHandler<RequestComplete>(PromptForDataHandler, true);
                if (LgBaseClass.IsEditor())
                {
                    PostOverride("TEST 2");
                }
                else
                {
                    base.WebplayerManager.BrowserPromptDialog("Enter Override Data", string.Empty, parentFsm.InstanceId);
                }
            }

            /// <summary>
            /// RequestComplete.Result holds the text entered in the browser prompt and is posted
            /// as-is.
            /// </summary>
            private void PromptForDataHandler(RequestComplete obj)
            {
                PostOverride(obj.Result);
            }

            /// <summary>
            /// Product name and version come from the core parameters, falling back to the literal
            /// defaults when a key is absent. The accessor is built with the editor flag and posts
            /// the override. Its AccessorMessage reply brings up the reload alert.
            /// </summary>
            private void PostOverride(string serializedData)
            {
                string productName = ((LgJsonDictionary)base.Core.GetParams()).GetValue<string>("ProductName", "Big Buck Hunter");
                string productVersion = ((LgJsonDictionary)base.Core.GetParams()).GetValue<string>("ProductVersion", "0.0.1");

                LeviathanProductsAccessor accessor = new LeviathanProductsAccessor(productName, productVersion, LgBaseClass.IsEditor());
                accessor.PostUserOverride(serializedData);
                base.AddMessageHandler<LeviathanProductsAccessor.AccessorMessage>(PostUserOverrideHandler, true);
            }

            private void PostUserOverrideHandler(LeviathanProductsAccessor.AccessorMessage obj)
            {
                base.WebplayerManager.BrowserAlertDialog("Posted override. Reload application.");
            }

            /// <summary>
            /// The save-complete listener is registered before SaveGame is called, and it only logs
            /// that the save finished.
            /// </summary>
            private void SaveGameHandler(string obj)
            {
                base.AddMessageHandler<BbhFsmMessages.Server.SaveComplete>(SavedComplete, true);
                Bbh.Server.SaveGame();
            }

            private void SaveGameArchivesHandler(string obj)
            {
                base.SwapState(new SaveGameArchivesState());
            }

            private void SavedComplete(BbhFsmMessages.Server.SaveComplete obj)
            {
                LgBaseClass.LogError("Game saved!");
            }

            /// <summary>
            /// The three notification buttons all key on the logged-in Facebook user's id and the
            /// "general_client" reference. The two remove buttons differ only by the extra 0
            /// argument passed to the tick-based removal.
            /// </summary>
            private void RegisterNotificationHandler(string obj)
            {
                string fbId = ILgFacebookManager.FacebookManager.Me.Id;
                Bbh.Server.RegisterFacebookNotification(fbId, "Testing bbh server manager", 0, 86400, 999, string.Empty,
                    "default", "general_client");
            }

            private void RemoveNotificationByUserIdAndTypeHandler(string obj)
            {
                string fbId = ILgFacebookManager.FacebookManager.Me.Id;
                Bbh.Server.RemoveNotificationByFbIdAndRef(fbId, "general_client");
            }

            private void RemoveNotificationByUserIdAndTypeAndTickHandler(string obj)
            {
                string fbId = ILgFacebookManager.FacebookManager.Me.Id;
                Bbh.Server.RemoveNotificationByFbIdAndRefAndTick(fbId, "general_client", 0);
            }

            /// <summary>
            /// Deletes the current user on the server; no response handler is registered here.
            /// </summary>
            private void DeleteUserHandler(string obj)
            {
                Bbh.Server.DeleteCurrentUser(parentFsm.InstanceId);
            }

            /// <summary>
            /// Posts to "/delay_return" with no body, the flag false and 2.0f as the last argument.
            /// No response handler is registered.
            /// </summary>
            private void InfEndpointHandler(string obj)
            {
                base.NodeServerManager.DoPostRequest(parentFsm.InstanceId, "/delay_return", null, false, 2.0f);
            }
        }

        //-------------- Player Menu State
        public class PlayerMenuState : SubMenu
        {
            /// <summary>
            /// Buttons are registered before base.EnterState, so Exit comes after them. The four
            /// currency buttons swap to one-shot states that return here when the server replies.
            /// </summary>
            protected override void EnterState()
            {
                base.RegisterButton("Level me up!", LevelUpHandler);
                base.RegisterButton("Clear PlayFabStats", ClearPlayFabStatsHandler);
                base.RegisterButton("Clear Codes Used", ClearCodesHandler);
                base.RegisterButton("Toggle Test Ads segment", TestAdsHandler);
                base.RegisterButton("Toggle LinearMap segment", LinearMapHandler);
                base.RegisterButton("Toggle FastPlay segment", FastPlayHandler);
                base.RegisterButton("Give me 1000 jugs!", GiveJugsHandler);
                base.RegisterButton("Remove all my jugs!", RemoveJugsHandler);
                base.RegisterButton("Give me 100,000 cash!", ThousandCashHandler);
                base.RegisterButton("Remove all my cash!", RemoveCashHandler);
                base.RegisterButton("Unlock all areas", AllAreasHandler);
                base.RegisterButton("Set Progression Area 5 Start", Progression_Area5_Start_Handler);
                base.RegisterButton("Complete Area2 quests", CompleteArea2Handler);
                base.RegisterButton("Complete Area3 quests", CompleteArea3Handler);
                base.RegisterButton("Complete Area3 specific quest", CompleteArea3SpecificHandler);
                base.EnterState();
            }
            
            /// <summary>
            /// Resets the local stats and then pushes them, so PlayFab gets the zeroed values.
            /// Player level is sent at its current value rather than reset.
            /// </summary>
            private void ClearPlayFabStatsHandler(string obj)
            {
                //clear codes used
                Bbh.CurrentPlayer.CodesUsed.Clear();

                //zero out values in general_metrics and save to playfab
                Bbh.CurrentPlayer.Metrics.SafariTrophyTotal = 0;
                Bbh.CurrentPlayer.Metrics.TotalNumberOfStarsCollected = 0;
                Bbh.CurrentPlayer.Metrics.TotalHuntsPlayed = 0;
                Bbh.CurrentPlayer.Metrics.BestHuntScore = 0;
                // Five statistics are pushed: stars, hunts, player level, best hunt score and
                // safari trophy. All but level are now 0.
                ILgPlayfabManager.PlayfabManager.UpdateLeaderboardStatistic(Bbh.LeaderboardId_StarsEarned, Bbh.CurrentPlayer.Metrics.TotalNumberOfStarsCollected);
                ILgPlayfabManager.PlayfabManager.UpdateLeaderboardStatistic(Bbh.LeaderboardId_HuntsPlayed, Bbh.CurrentPlayer.Metrics.TotalHuntsPlayed);
                ILgPlayfabManager.PlayfabManager.UpdateLeaderboardStatistic(Bbh.LeaderboardId_PlayerLevel, Bbh.CurrentPlayer.LevelInfo.Level);
                ILgPlayfabManager.PlayfabManager.UpdateLeaderboardStatistic(Bbh.LeaderboardId_HuntScore, Bbh.CurrentPlayer.Metrics.BestHuntScore);
                ILgPlayfabManager.PlayfabManager.UpdateLeaderboardStatistic(Bbh.LeaderboardId_SafariTrophy, Bbh.CurrentPlayer.Metrics.SafariTrophyTotal);
                // The daily safari event statistic is zeroed only when today's leaderboard id is
                // non-empty. A save then persists the cleared codes and zeroed metrics.
                if (!string.IsNullOrEmpty(Bbh.LeaderboardId_TodaysSafariEvent))
                {
                    ILgPlayfabManager.PlayfabManager.UpdateLeaderboardStatistic(Bbh.LeaderboardId_TodaysSafariEvent, 0);
                }
                
                //Trigger a save 
                Bbh.Server.SaveGame();

                LgBaseClass.LogError("Your stats (TodaysSafari, SafariPTs, Stars, Hunts, Best Score) have been reset and sent to playfab, save called. Excludes player level");
            }

            private void ClearCodesHandler(string obj)
            {
                Bbh.CurrentPlayer.CodesUsed.Clear();
                LgBaseClass.LogError("Codes have been cleared!");
            }

            /// <summary>
            /// Scans every quest and cheat-completes those whose area id is "Area_0002". The Area3
            /// handler below is the same scan with "Area_0003".
            /// </summary>
            private void CompleteArea2Handler(string obj)
            {
                //progress to complete for all quests in area 2
                QuestData.QuestInfo[] allQuests = QuestData.GetAllQuests();
                for (int i = 0; i < allQuests.Length; i++)
                {
                    if (allQuests[i].GetAreaUniqueId() == "Area_0002")
                    {
                        Bbh.QuestProgression.CHEAT_CompleteQuest(allQuests[i].UniqueId);
                    }
                }
            }

            private void CompleteArea3Handler(string obj)
            {
                //progress to complete for all quests in area 3
                QuestData.QuestInfo[] allQuests = QuestData.GetAllQuests();
                for (int i = 0; i < allQuests.Length; i++)
                {
                    if (allQuests[i].GetAreaUniqueId() == "Area_0003")
                    {
                        Bbh.QuestProgression.CHEAT_CompleteQuest(allQuests[i].UniqueId);
                    }
                }
            }

            /// <summary>
            /// Compares each quest's UniqueId with "Quest_EagleEye3" and completes every match.
            /// </summary>
            private void CompleteArea3SpecificHandler(string obj)
            {
                QuestData.QuestInfo[] allQuests = QuestData.GetAllQuests();
                for (int i = 0; i < allQuests.Length; i++)
                {
                    if (allQuests[i].UniqueId == "Quest_EagleEye3")
                    {
                        Bbh.QuestProgression.CHEAT_CompleteQuest(allQuests[i].UniqueId);
                    }
                }
            }

            /// <summary>
            /// Reads the level table entry for the player's current level once, before any
            /// experience is given.
            /// </summary>
            private void LevelUpHandler(string obj)
            {
                LevelData.LevelInfo currentLevelInfo = LevelData.GetLevelInfo(Bbh.CurrentPlayer.LevelInfo.Level);
                // The loop runs from 0 through HuntsToLevel inclusive, so it grants HuntsToLevel +
                // 1 awards. For example, HuntsToLevel 4 gives 5 grants of the hunt-complete
                // experience, while the log reports 4.
                for (int i = 0; i <= currentLevelInfo.HuntsToLevel; i++)
                {
                    Bbh.CurrentPlayer.LevelInfo.GiveExperience(ExperienceData.Source.XpWestVirginiaHuntComplete);
                }
                LgBaseClass.LogError("Completed " + currentLevelInfo.HuntsToLevel + " hunts worth of xp!");
            }

            /// <summary>
            /// Toggles by comparing the current segment. Any segment other than TestAds switches it
            /// on, and only TestAds itself switches it off. Each toggle ends with a save so the
            /// segment persists.
            /// </summary>
            private void TestAdsHandler(string obj)
            {
                if (Bbh.CurrentPlayer.Segment != BbhMainFsm.Segment_TestAds)
                {
                    Bbh.CurrentPlayer.Segment = BbhMainFsm.Segment_TestAds;
                    LgBaseClass.LogError("TestAds is now ON.");
                }
                else
                {
                    // Turning TestAds off sets the segment to "Default5", while the LinearMap and
                    // FastPlay toggles below fall back to "Default3".
                    Bbh.CurrentPlayer.Segment = "Default5";
                    LgBaseClass.LogError("TestAds is now OFF.");
                }

                Bbh.Server.SaveGame();
            }

            /// <summary>
            /// Sets both the saved segment and the runtime _bEnableLinearMap flag, keeping them in
            /// step for this session. FastPlay below does the same with _bEnableFastPlay.
            /// </summary>
            private void LinearMapHandler(string obj)
            {
                if(Bbh.CurrentPlayer.Segment != BbhMainFsm.Segment_LinearMap)
                {
                    Bbh.CurrentPlayer.Segment = BbhMainFsm.Segment_LinearMap;
                    Bbh._bEnableLinearMap = true;
                    LgBaseClass.LogError("LinearMap is now ON.");
                }
                else
                {
                    Bbh.CurrentPlayer.Segment = "Default3";
                    Bbh._bEnableLinearMap = false;
                    LgBaseClass.LogError("LinearMap is now OFF.");
                }

                Bbh.Server.SaveGame();
            }

            private void FastPlayHandler(string obj)
            {
                if (Bbh.CurrentPlayer.Segment != BbhMainFsm.Segment_FastPlay)
                {
                    Bbh.CurrentPlayer.Segment = BbhMainFsm.Segment_FastPlay;
                    Bbh._bEnableFastPlay = true;
                    LgBaseClass.LogError("Fastplay is now ON.");
                }
                else
                {
                    Bbh.CurrentPlayer.Segment = "Default3";
                    Bbh._bEnableFastPlay = false;
                    LgBaseClass.LogError("Fastplay is now OFF.");
                }

                Bbh.Server.SaveGame();
            }

            /// <summary>
            /// Jumps the player's progression to the "CHECKPOINT_GoArea5" step and saves it.
            /// </summary>
            private void Progression_Area5_Start_Handler(string obj)
            {
                Bbh.PlayerProgression.SetCurrentProgressionStep("CHECKPOINT_GoArea5");
                LgBaseClass.LogError("Current Progression Step: CHECKPOINT_GoArea5");

                Bbh.Server.SaveGame();

            }

            /// <summary>
            /// Unlocks every area in the area table, one UnlockArea call per entry.
            /// </summary>
            private void AllAreasHandler(string obj)
            {
                AreaData.AreaInfo[] allAreas = AreaData.GetAllAreas();
                for (int index = 0; index < allAreas.Length; index++)
                {
                    Bbh.CurrentPlayer.AreaProgress.UnlockArea(allAreas[index].UniqueId);
                }
                LgBaseClass.LogError("all areas unlocked!");
            }
            
            private void GiveJugsHandler(string obj)
            {
                base.SwapState(new GiveJugsState());
            }

            private void RemoveJugsHandler(string obj)
            {
                base.SwapState(new RemoveJugsState());
            }

            private void ThousandCashHandler(string obj)
            {
                base.SwapState(new GiveCashState());
            }

            private void RemoveCashHandler(string obj)
            {
                base.SwapState(new RemoveCashState());
            }
        }

        //---------
        public class GiveJugsState : LgFsmState<BbhCheatsMenuFsm>
        {
            /// <summary>
            /// One-shot action state with no buttons: it requests the change on entry, then shows
            /// the result and returns to PlayerMenuState. GiveCash, RemoveCash and RemoveJugs
            /// follow the same shape.
            /// </summary>
            protected override void EnterState()
            {
                base.EnterState();
                // Adds 1000 jugs with the development-cheat reason. The reason text includes this
                // machine's id, so the server record shows which machine made the change.
                Bbh.Server.AddJugs(parentFsm.InstanceId, 1000, IBbhNodeServerManager.CurrencyGainReason.DevelopmentCheat,
                    "Dev cheat by: " + this.NodeServerManager.GetMachineId(), true);
                base.AddMessageHandler<CurrencyModifyResponse>(CurrencyModifyHandler, true);
            }

            private void CurrencyModifyHandler(CurrencyModifyResponse obj)
            {
                // An empty or null ErrorMessage means success, and the alert shows the balance now
                // held by Bbh.Server.
                if (string.IsNullOrEmpty(obj.ErrorMessage))
                {
                    this.WebplayerManager.BrowserAlertDialog(@"Added currency. New total: " + Bbh.Server.Jugs);
                }
                else
                {
                    this.WebplayerManager.BrowserAlertDialog("Error adding currency: " + obj.ErrorMessage);
                }
                // Both branches go back to the player menu, so the state leaves after one reply
                // whether the change worked or not.
                SwapState(new PlayerMenuState());
            }
        }

        public class GiveCashState : LgFsmState<BbhCheatsMenuFsm>
        {
            /// <summary>
            /// Adds 100,000 cash with the development-cheat reason and waits for one
            /// CurrencyModifyResponse before returning to the player menu.
            /// </summary>
            protected override void EnterState()
            {
                base.EnterState();
                Bbh.Server.AddCash(parentFsm.InstanceId, 100000, IBbhNodeServerManager.CurrencyGainReason.DevelopmentCheat,
                    "Dev cheat by: " + this.NodeServerManager.GetMachineId(), true);
                base.AddMessageHandler<CurrencyModifyResponse>(CurrencyModifyHandler, true);
            }
			
			private void CurrencyModifyHandler(CurrencyModifyResponse obj)
            {
                if (string.IsNullOrEmpty(obj.ErrorMessage))
                {
                    this.WebplayerManager.BrowserAlertDialog(@"Added currency. New total: " + Bbh.Server.Cash);
                }
                else
                {
                    this.WebplayerManager.BrowserAlertDialog("Error adding currency: " + obj.ErrorMessage);
                }
                SwapState(new PlayerMenuState());
            }
        }
		
		public class RemoveCashState : LgFsmState<BbhCheatsMenuFsm>
        {
            protected override void EnterState()
            {
                base.EnterState();
                // Spends the whole current cash balance read from Bbh.Server.Cash. With 2500 held,
                // 2500 is spent, so a successful reply reports a total of 0.
                Bbh.Server.SpendCash(parentFsm.InstanceId, Bbh.Server.Cash, IBbhNodeServerManager.CurrencyGainReason.DevelopmentCheat,
                    "Dev cheat by: " + this.NodeServerManager.GetMachineId(), true);
                base.AddMessageHandler<CurrencyModifyResponse>(CurrencyModifyHandler, true);
            }
			
			private void CurrencyModifyHandler(CurrencyModifyResponse obj)
			{
			   
			    if (string.IsNullOrEmpty(obj.ErrorMessage))
                {
                    this.WebplayerManager.BrowserAlertDialog(@"Removed currency. New total: " + Bbh.Server.Cash);
                }
                else
                {
                    this.WebplayerManager.BrowserAlertDialog("Error removing currency: " + obj.ErrorMessage);
                }
                SwapState(new PlayerMenuState());
			}
        }
		
		public class RemoveJugsState : LgFsmState<BbhCheatsMenuFsm>
        {
            protected override void EnterState()
            {
                base.EnterState();
                // Spends the whole current jug balance, read just before the call, so success
                // brings jugs to 0.
                Bbh.Server.SpendJugs(parentFsm.InstanceId, Bbh.Server.Jugs, IBbhNodeServerManager.CurrencyGainReason.DevelopmentCheat,
                    "Dev cheat by: " + this.NodeServerManager.GetMachineId(), true);
                base.AddMessageHandler<CurrencyModifyResponse>(CurrencyModifyHandler, true);
            }

            private void CurrencyModifyHandler(CurrencyModifyResponse obj)
            {
                if (string.IsNullOrEmpty(obj.ErrorMessage))
                {
                    this.WebplayerManager.BrowserAlertDialog(@"Removed currency. New total: " + Bbh.Server.Jugs);
                }
                else
                {
                    this.WebplayerManager.BrowserAlertDialog("Error removing currency: " + obj.ErrorMessage);
                }
                SwapState(new PlayerMenuState());
            }
        }

        //-------------- DiagMenu State
        public class DiagMenuState : SubMenu
        {
            /// <summary>
            /// Diagnostic buttons that log object and FSM counts, list active FSMs, take and
            /// compare FSM snapshots, and unload unused assets. Exit is registered last.
            /// </summary>
            protected override void EnterState()
            {
                base.RegisterButton("Core object Count", CoreObjectCountHandler);
                base.RegisterButton("Fsm Count", FsmCountHandler);
                base.RegisterButton("List Fsms", ListFsmsHandler);
                // Compare needs an earlier Take to have a snapshot. Taking one, doing something,
                // then comparing shows which state machines were added or left behind.
                base.RegisterButton("Take FSM Snapshot", TakeSnapshotHandler);
                base.RegisterButton("Compare FSM Snapshot", CompareSnapshotHandler);
                base.RegisterButton("Unload all Unused Assets", UnloadUnusedHandler);
                base.EnterState();
            }

            /// <summary>
            /// Asks Unity to unload assets no longer referenced, then logs that it was asked.
            /// </summary>
            private void UnloadUnusedHandler(string obj)
            {
                UnityEngine.Resources.UnloadUnusedAssets();
                LgBaseClass.LogError("Unloaded Unused Assets");
            }

            private void CoreObjectCountHandler(string obj)
            {
                LgBaseClass.LogError("Object count: " + Core.GetObjectCount());
            }

            private void CompareSnapshotHandler(string obj)
            {
                FsmManager.CompareFsmSnapshot();
            }

            private void TakeSnapshotHandler(string obj)
            {
                FsmManager.TakeFsmSnapshot();
            }

            private void FsmCountHandler(string obj)
            {
                LgBaseClass.LogError("Current Fsm Count: " + FsmManager.GetActiveFsmCount());
            }

            private void ListFsmsHandler(string obj)
            {
                FsmManager.LogActiveFsms();
            }
        }

        //------------- GameSettingsState
        public class GameMenuState : SubMenu
        {
            /// <summary>
            /// Logs the total hunts completed each time this menu is entered, before registering
            /// its buttons.
            /// </summary>
            protected override void EnterState()
            {
                LgBaseClass.LogError("Total hunts Completed: " + Bbh.PlayerProgression.GetTotalHuntsCompleted());

                base.RegisterButton("Reload Core", ReloadCoreHandler);
                base.RegisterButton("Reset Pappy's / Duck Hunt Timer", ResetMinigamesHandler);
                base.RegisterButton("Reset Fox/Bunny", FoxBunnyHandler);
                base.RegisterButton("Reset Wolves/Cardinal", WolfCardinalHandler);
                base.RegisterButton("Reset Daily Quests", ResetDailyQuests);
                base.RegisterButton("Reset Weekly Quests", ResetWeeklyQuests);
                base.RegisterButton("Reset Quests Progression", ResetQuestProgressionFsm);

                //RewardBoard
                base.RegisterButton("Reward Board", RewardBoardHandler);
                base.RegisterButton("Reward Board Random Hunt", RewardBoardRandHuntHandler);
                
                
                base.RegisterButton("Toggle Small Screen", ToggleScreenSizeHandler);
                base.EnterState();
            }

            private void ResetDailyQuests(string obj)
            {
                Bbh.QuestProgression.ResetDailyQuests();
                Bbh.Server.SaveGame();
            }

            private void ResetWeeklyQuests(string obj)
            {
                Bbh.QuestProgression.ResetQuests();
                Bbh.Server.SaveGame();
            }

            /// <summary>
            /// Destroys the current quest progression machine and puts a fresh one in
            /// Bbh.QuestProgression, so the quest tracker restarts. No save follows, unlike the
            /// daily and weekly resets.
            /// </summary>
            private void ResetQuestProgressionFsm(string obj)
            {
                Bbh.QuestProgression.Destroy();
                Bbh.QuestProgression = new BbhQuestProgressionFsm();
            }

            private void FoxBunnyHandler(string obj)
            {
                Bbh.AreaFsm.CHEAT_ResetFoxBunnyTimers();
            }

            private void WolfCardinalHandler(string obj)
            {
                Bbh.AreaFsm.CHEAT_ResetWolfCardinalTimers();
            }

            /// <summary>
            /// Flips between Default and Small only. Any other screen size value is left unchanged
            /// and nothing is logged.
            /// </summary>
            private void ToggleScreenSizeHandler(string obj)
            {
                if (Bbh.ScreenSize == ScreenSize.Default)
                {
                    Bbh.ScreenSize = ScreenSize.Small;
                    LgBaseClass.LogError("ScreenSize = Small");
                }
                else if (Bbh.ScreenSize == ScreenSize.Small)
                {
                    Bbh.ScreenSize = ScreenSize.Default;
                    LgBaseClass.LogError("ScreenSize = Default");
                }
            }

            /// <summary>
            /// This sets up and launches the reward board feature from end of hunt
            /// </summary>
            /// <param name="obj"></param>
            private void RewardBoardHandler(string obj)
            {
                // Uses the fixed hunt "Hunt_0010" and clears the jugs collected on the challenge
                // hunt before opening the board.
                Bbh.CurrentHunt.HuntInfo = HuntData.GetHuntById("Hunt_0010");
				Bbh.CurrentPlayer.JugsCollectedOnChallengeHunt.Clear();
                //3 because each tumbler spin will show 3 data boxes. 3x3=9
                Bbh.CurrentHunt.RewardBullets = 3;
				
				// The watched-ad flag is set only when the random draw equals 2, so repeated
				// presses show the reward board both with and without the watched-ad path.
				if(LgRandom.RandomInt(1,3) == 2)
				{
					Bbh.CurrentHunt.bHaveWatchedAd = true;
				}
				else
				{
					Bbh.CurrentHunt.bHaveWatchedAd = false;
				}
				
                // Opens the hunt reward screen directly, with no parent passed.
                BbhHuntRewardScreenFsm.Create(null);
            }
            /// <summary>
            /// Same as above but rewards a random hunt
            /// </summary>
            /// <param name="obj"></param>
            private void RewardBoardRandHuntHandler(string obj)
            {
                //must start at 06 so that it stays between 6 and 66
                //NOTE: 1 hunt has zero reward icon styles possible: Hunt_0001
                Bbh.CurrentHunt.HuntInfo = HuntData.GetHuntById("Hunt_" + LgRandom.RandomInt(6, 66).ToString("0000"));
                //3 because each tumbler spin will show 3 data boxes. 3x3=9
                Bbh.CurrentHunt.RewardBullets = 3;
				
				// The hunt id above is built by zero-padding the random number to four digits: a
				// draw of 42 becomes "Hunt_0042". The watched-ad flag follows the same random rule
				// as the fixed-hunt board.
				if(LgRandom.RandomInt(1,3) == 2)
				{
					Bbh.CurrentHunt.bHaveWatchedAd = true;
				}
				else
				{
					Bbh.CurrentHunt.bHaveWatchedAd = false;
				}
				
                BbhHuntRewardScreenFsm.Create(null);
            }

            /// <summary>
            /// The minigame reset is not instant, hence the warning to wait before checking.
            /// </summary>
            private void ResetMinigamesHandler(string obj)
            {
                Bbh.AreaFsm.CHEAT_ResetMinigameTimers();
                LgBaseClass.LogWarning("Wait a few seconds and minigames should be reset");
            }

            /// <summary>
            /// Reloads the core named "BbhMain".
            /// </summary>
            private void ReloadCoreHandler(string obj)
            {
                LgCoreLoader.ReloadCore("BbhMain");
            }
        }

        //-------------- SaveGameArchiveState
        public class SaveGameArchivesState : SubMenu
        {
            /// <summary>
            /// Save version returned by SaveGame during a restore. SaveListener compares completed
            /// saves against it to know when the restored data has reached the server.
            /// </summary>
            private int _SaveId;

            /// <summary>
            /// The production-only button is registered only when Bbh.Server reports a production
            /// server. Archive save and load replies are handled for the life of the state.
            /// </summary>
            protected override void EnterState()
            {
                base.RegisterButton("Restore from archive", RestoreHandler);
                
                // Loads a fixed archive id, so it only works against the server that holds that
                // archive.
                if (Bbh.Server.IsProductionServer())
                {
                    base.RegisterButton("Load Area 3 Almost Quest Complete", Area3CompleteProductionHandler);
                }

                base.RegisterButton("Save Archive", SaveHandler);
                base.AddMessageHandler<ArchiveSaveResponse>(SaveResponseHandler);
                base.AddMessageHandler<ArchiveLoadResponse>(LoadResponseHandler);
                base.EnterState();
            }

            private void Area2Mb1ProductionHandler(string obj)
            {
                var id = "55662314869d02cd65b7f07c";
                Bbh.Server.ArchiveLoad(parentFsm.InstanceId, id);
            }

            private void Area2CompleteDevHandler(string obj)
            {
                var id = "555baa76ac464c587910fd56";
                Bbh.Server.ArchiveLoad(parentFsm.InstanceId, id);
            }

            private void Area2CompleteProductionHandler(string obj)
            {
                var id = "55662bd6869d02cd65b7f082";
                Bbh.Server.ArchiveLoad(parentFsm.InstanceId, id);
            }

            private void Area3CompleteProductionHandler(string obj)
            {
                var id = "5567a681c9bf5d0221790d0a";
                Bbh.Server.ArchiveLoad(parentFsm.InstanceId, id);
            }

            /// <summary>
            /// A successful load hands the compressed archive payload to RestoreSaveGame. A failed
            /// load only logs the server's error.
            /// </summary>
            private void LoadResponseHandler(ArchiveLoadResponse obj)
            {
                if (string.IsNullOrEmpty(obj.ErrorMessage))
                {
                    RestoreSaveGame(obj.ArchiveData);
                }
                else
                {
                    LgBaseClass.LogError(obj.ErrorMessage);
                }
            }

            /// <summary>
            /// Shows the new archive id in an editor prompt or a browser alert so it can be copied
            /// for a later restore, and also logs it.
            /// </summary>
            private void SaveResponseHandler(ArchiveSaveResponse obj)
            {
                if (LgBaseClass.IsEditor())
                {
                    LgBaseClass.EditorPromptUser("Archive Id", obj.ArchiveId, "ok");
                }
                else
                {
                    WebplayerManager.BrowserAlertDialog("Archive Id:  " + obj.ArchiveId);
                }
                LgBaseClass.LogError(obj.ArchiveId);
            }

            /// <summary>
            /// Serializes the whole account, compresses it into the same variable, then archives
            /// the compressed text. RestoreSaveGame undoes the same two steps in reverse.
            /// </summary>
            private void SaveHandler(string obj)
            {
                string targetString = PlayerData.AccountData.Serialize();
                LgCompressor.CompressString(targetString, out targetString);
                LgBaseClass.LogError("outputting save game: " + targetString);
                Bbh.Server.ArchiveSave(parentFsm.InstanceId, targetString);
            }

            /// <summary>
            /// Restoring needs the browser prompt, so in the editor it only reports that the
            /// feature isn't available. In a browser the RequestComplete handler is registered
            /// before the prompt opens.
            /// </summary>
            private void RestoreHandler(string obj)
            {
                if (LgBaseClass.IsEditor())
                {
                    LgBaseClass.EditorPromptUser("Error", "Feature unavailable in editor", "ok");
                }
                else
                {
                    base.AddMessageHandler<RequestComplete>(PromptCallback);
                    base.WebplayerManager.BrowserPromptDialog("Enter archive ID:", string.Empty, parentFsm.InstanceId);
                }
            }

            /// <summary>
            /// An empty or cancelled prompt loads nothing, and any non-empty text is sent as the
            /// archive id.
            /// </summary>
            private void PromptCallback(RequestComplete obj)
            {
                if (!string.IsNullOrEmpty(obj.Result))
                {
                    Bbh.Server.ArchiveLoad(parentFsm.InstanceId, obj.Result);
                }
            }

            /// <summary>
            /// Decompresses the archive, replaces the live account data with it, then saves. The
            /// player is told to reload only once the server confirms that save.
            /// </summary>
            private void RestoreSaveGame(string serialized)
            {
                string saveGame = null;
                LgCompressor.DecompressString(serialized, out saveGame);
                // The parsed account replaces PlayerData.AccountData outright, so everything in
                // the current session's account is overwritten by the archive.
                PlayerData.AccountData = LgJsonNode.CreateFromJsonString<PlayerData.Account>(saveGame, LgJsonNode.Permissions.Default, true);
                // SaveGame returns the version of the save it queued, and that version is stored
                // for SaveListener.
                _SaveId = Bbh.Server.SaveGame();
                base.AddMessageHandler<BbhFsmMessages.Server.SaveComplete>(SaveListener, true);
            }

            /// <summary>
            /// Waits for the first save whose version is at least the stored one. With _SaveId 12,
            /// a completion for version 11 is ignored and one for 12 or later triggers the fatal
            /// reload message.
            /// </summary>
            private void SaveListener(BbhFsmMessages.Server.SaveComplete obj)
            {
                if (obj.Version >= _SaveId)
                {
                    Bbh.FatalError("Save game applied - please reload your game");
                }
            }
        }

        //-------------- Exit State
        public class ExitMenuState : LgFsmState<BbhCheatsMenuFsm>
        {
            /// <summary>
            /// Entering this state immediately swaps to no state, so the real teardown happens in
            /// ExitState.
            /// </summary>
            protected override void EnterState()
            {
                base.EnterState();
                base.SwapState(null);
            }

            /// <summary>
            /// The machine is destroyed first, then ScreenClosed is broadcast under
            /// BbhCheatsMenuFsm's default object name, so listeners learn the cheats screen has
            /// closed.
            /// </summary>
            protected override void ExitState()
            {
                parentFsm.Destroy();
                this.BroadcastMessage(ScreenClosed.Create(LgObject.GetDefaultName<BbhCheatsMenuFsm>(), false), false);
            }
        }
    }
}
