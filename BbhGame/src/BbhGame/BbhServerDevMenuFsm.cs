/*
 * A developer test menu built as a persistent state machine, whose nested states each draw buttons
 * or an immediate-mode form and exercise one server, leaderboard, Facebook or ad call. Control
 * starts in InitState, which loads the managers. LoginState then picks the server overrides and
 * starts the game login. A login reply leads to MainMenuState, the hub from which the test states
 * are reached. Many states add a message handler on entry, send a request carrying
 * parentFsm.InstanceId and log the reply in serialized form. States share data only through static
 * members such as the node server overrides and Bbh.CurrentPlayer, which GetUserSavedData loads
 * and MainMenu2State saves as an archive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelviMex;
using static BelviMex.LgFsmMessages;
using static BelviMex.LgFsmHelperStates;
using BelviMex.CoreClasses;
using UnityEngine;


namespace BbhGame
{
    /// <summary>
    /// Only the constructor is defined at this level; the nested states carry the behaviour and
    /// reach the machine through parentFsm, mostly to pass its InstanceId with each request.
    /// </summary>
    public class BbhServerDevMenuFsm : LgPersistentFsm
    {
        #region Contructor

        /// <summary>
        /// Sets the intial state to be the init state and gets the UI going
        /// </summary>
        public BbhServerDevMenuFsm()
            : base(null)
        {
            SwapState(new InitState());
        }
        #endregion

        #region Local Settings Format

        /// <summary>
        /// JSON shape of the optional localsettings.txt read by LoginState.LoginHandler; each
        /// getter returns null when its key is absent from the file.
        /// </summary>
        private class LocalSettingsFormat : LgJsonDictionary
        {
            public LocalSettingsFormat()
            {
            }

            /// <summary>
            /// Copied into FACEBOOK_APPID_OVERRIDE by LoginHandler, so it holds an app id rather
            /// than a user id.
            /// </summary>
            public string FacebookId
            {
                get
                {
                    return GetValue<string>("FacebookId", null);
                }
                set
                {
                    SetValue<string>("FacebookId", value);
                }
            }

            public string LoginServer
            {
                get
                {
                    return GetValue<string>("LoginServer", null);
                }
                set
                {
                    SetValue<string>("LoginServer", value);
                }
            }

            public string ApiServer
            {
                get
                {
                    return GetValue<string>("ApiServer", null);
                }
                set
                {
                    SetValue("ApiServer", value);
                }
            }
        }
        #endregion

        #region Base State

        /// <summary>
        /// Common parent that binds every state to SimpleMenuState&lt;BbhServerDevMenuFsm&gt;,
        /// through which the states use RegisterButton, DrawButtons, AddMessageHandler, SwapState
        /// and a typed parentFsm.
        /// </summary>
        private class BaseState : SimpleMenuState<BbhServerDevMenuFsm>
        {
            public BaseState()
                : base()
            {

            }
        }
        #endregion

        #region Init State

        private class InitState : BaseState
        {
            public InitState()
                : base()
            {

            }
            protected override void EnterState()
            {
                base.EnterState();

                // The asset, node server, webplayer, Facebook and Bbh node server managers are
                // loaded here, before any later state calls Bbh.Server, NodeServerManager or the
                // Facebook manager.
                BelviMex.AssetManager.ILgAssetManager.Load();
                BelviMex.NodeServerManager.ILgNodeServerManager.Load();
                BelviMex.WebplayerManager.ILgWebplayerManager.Load();
                LgFacebookManager.ILgFacebookManager.Load();
                IBbhNodeServerManager.Load();

                // InitState does no work of its own after the loads and hands over at once to
                // LoginState.
                SwapState(new LoginState());
            }
        }

        #endregion

        #region Login State

        private class LoginState : BaseState
        {
            public LoginState()
                : base()
            {

            }

           /// <summary>
           /// Only the Login button is offered. The handler for the login reply is added before the
           /// button can start a login, so the reply from StartLogin has a listener.
           /// </summary>
           protected override void EnterState()
            {
                base.EnterState();

                AddMessageHandler<BbhFsmMessages.Server.LoginNodeServerResponse>(BbhLoginHandler);
              
                RegisterButton("Login", LoginHandler);
            }

           public void FacebookHandler(string obj)
           {
               DrawButtons(false);
               SwapState(new FacebookLoginState());
           }

           /// <summary>
           /// Chooses where the two server addresses and the app id come from, then starts the
           /// login. A localsettings.txt under Application.dataPath takes precedence over the Core
           /// parameters. If the file exists but cannot be opened, neither source is used and the
           /// three overrides keep whatever they held before.
           /// </summary>
           public void LoginHandler(string obj)
           {
               var filepath = Application.dataPath + "/localsettings.txt";

               if (LgFile.DoesFileExist(filepath))
               {
                   LogWarning("Using local settings");
                   var textreader = new LgTxtFileReader();
                   var opensucess = textreader.Open(filepath);

                   if (opensucess)
                   {
                       // Each override is assigned straight from its getter, so a missing key
                       // clears that override: for example, {"LoginServer":"a","ApiServer":"b"}
                       // sets both server overrides and sets the app id override to null.
                       var ls = LgJsonNode.CreateFromJsonString<LocalSettingsFormat>(textreader.ReadContents());
                       BbhNodeServerManagerImpementation.LOGIN_SERVER_OVERRIDE = ls.LoginServer;
                       BbhNodeServerManagerImpementation.API_SERVER_OVERRIDE = ls.ApiServer;
                       BbhNodeServerManagerImpementation.FACEBOOK_APPID_OVERRIDE = ls.FacebookId;
                   }
               }
               else
               {
                   // Without the file, the three values come from the Core parameters named here.
                   BbhNodeServerManagerImpementation.LOGIN_SERVER_OVERRIDE = Core.GetParams().GetValue<string>("BbhFacebookDevLoginServer");
                   BbhNodeServerManagerImpementation.API_SERVER_OVERRIDE = Core.GetParams().GetValue<string>("BbhFacebookDevApiServer");
                   BbhNodeServerManagerImpementation.FACEBOOK_APPID_OVERRIDE = Core.GetParams().GetValue<string>("BbhDevFacebookAppId");
               }

               // The overrides are written before SetOkToLogin and StartLogin so the login started
               // here sees them; the result comes back as a LoginNodeServerResponse to
               // BbhLoginHandler.
               Bbh.Server.SetOkToLogin();
               Bbh.Server.StartLogin();
           }

           /// <summary>
           /// Asserts the login succeeded, logs the serialized reply and enters MainMenuState.
           /// </summary>
           public void BbhLoginHandler(BbhFsmMessages.Server.LoginNodeServerResponse obj)
           {
               LgBaseClass.DebugAssert(obj.Success, "Could not log in");
               LogWarning("login response: " + obj.Serialize());
               SwapState(new MainMenuState());
           }

            /// <summary>
            /// Moves to the main menu when the server answered; otherwise it logs the error message
            /// and stays in this state.
            /// </summary>
            public void LoginCallback(NodeServerManagerMessages.RequestComplete obj)
            {
                if (obj.ServerResponded)
                    SwapState(new MainMenuState());
                else
                    LogError("Error with login: " + obj.ErrorMessage);
            }
        }
        #endregion

        #region Facebook Login State hook up to fb manager

        private class FacebookLoginState : BaseState
        {
            public FacebookLoginState()
                : base()
            {

            }

            /// <summary>
            /// Reads the permission scope from a Core parameter, defaulting to an empty string, and
            /// asks the Facebook manager to log in. The LoginComplete handler is added before the
            /// request goes out.
            /// </summary>
            protected override void EnterState()
            {
                base.EnterState();

                var scopevalue = Core.GetParams().GetValue<string>("BbhFacebookDefaultScope", string.Empty);
                AddMessageHandler<LgFacebookManager.LgFacebookManagerMessages.LoginComplete>(LoginHandler);
                LgFacebookManager.ILgFacebookManager.FacebookManager.Login(scopevalue);
            }

            /// <summary>
            /// A successful login hands the whole LoginComplete message to
            /// UseFacebookForLoginState; a failure logs the reason and returns to LoginState.
            /// </summary>
            private void LoginHandler(LgFacebookManager.LgFacebookManagerMessages.LoginComplete obj)
            {
                if (obj.IsLoggedIn)
                {
                    LogWarning("Got successful login response from FB");
                    SwapState(new UseFacebookForLoginState(obj));
                }
                else
                {
                    LogError("Error logging into facebook: " + obj.Reason);
                    SwapState(new LoginState());
                }
            }
        }
        #endregion

        #region Use Facebook information to login to the game

        private class UseFacebookForLoginState : BaseState
        {
            /// <summary>
            /// The Facebook login result, kept from construction until EnterState sends its fields
            /// to the game server.
            /// </summary>
            private LgFacebookManager.LgFacebookManagerMessages.LoginComplete _FbInfo;
            public UseFacebookForLoginState(LgFacebookManager.LgFacebookManagerMessages.LoginComplete fbInfo)
                : base()
            {
                _FbInfo = fbInfo;
            }

            protected override void EnterState()
            {
                base.EnterState();

                AddMessageHandler<NodeServerManagerMessages.RequestComplete>(LoginHandler);                
                // Sends the Facebook user id, access token and expiry from that message.
                // RequestComplete.ServerResponded then decides between opening the main menu and
                // restarting at LoginState.
                NodeServerManager.LoginWithFacebook(parentFsm.InstanceId, _FbInfo.UserId, _FbInfo.AccessToken, _FbInfo.ExpiresAt);
            }

            private void LoginHandler(NodeServerManagerMessages.RequestComplete obj)
            {
                if (obj.ServerResponded)
                    SwapState(new MainMenuState());
                else
                {
                    LogError("Error using fb info to login to game: " + obj.ErrorMessage);
                    SwapState(new LoginState());
                }
            }
        }
        #endregion

        #region Main Menu Basic Bbh Fsm Testing STATE

        /// <summary>
        /// Hub of the tests: each button either swaps to a test state or sends one request straight
        /// away without leaving this state.
        /// </summary>
        private class MainMenuState : BaseState
        {
            public MainMenuState()
                : base()
            {

            }

            protected override void EnterState()
            {
                base.EnterState();

                RegisterButton("More", NextMainMenu);
                RegisterButton("Get user saved data", GetGameHandler);
                RegisterButton("Save random user data", SetGameHandler);
                RegisterButton("Error test 1", Error1Handler);
                RegisterButton("Currency Tests", CurrencyHandler);
                RegisterButton("Transaction Tests", TransactionHandler);
                RegisterButton("Leaderboard Test", LeaderboardHandler);
                RegisterButton("Facebook Tests", FacebookHandler);
                RegisterButton("Get Friends' Info", GetInfoHandler);
                RegisterButton("Delete Me", DeleteMeHandler);
                RegisterButton("Test Serialize", SerializeHandler);

                // Runs on every entry, including each return from a test state, so the Facebook
                // manager's Me object is logged again each time.
                LogWarning("Facebook me is now: " + LgFacebookManager.ILgFacebookManager.FacebookManager.Me.Serialize());
            }

            private void SerializeHandler(string obj)
            {
                // Builds a string array with one element and logs its serialized form, showing how
                // a single-element array is written.
                var arr = LgJsonNode.Create<LgJsonArray<string>>();
                arr.Add("test", -1);
                LogWarning("Single element: " + arr.Serialize());
            }
            private void NextMainMenu(string obj)
            {
                SwapState(new MainMenu2State());
            }

            private void DeleteMeHandler(string obj)
            {
                // The delete request is sent immediately, with no confirmation step and no change
                // of state.
                Bbh.Server.DeleteCurrentUser(parentFsm.InstanceId);
            }

            private void GetInfoHandler(string obj)
            {
                SwapState(new GetInfoTestState());
            }

            private void FacebookHandler(string obj)
            {
                SwapState(new FacebookMenuState());
            }

            private void LeaderboardHandler(string obj)
            {
                SwapState(new LeaderboardMenuState());
            }

            private void TransactionHandler(string obj)
            {
                SwapState(new TransactionMenuState());
            }

            private void CurrencyHandler(string obj)
            {
                SwapState(new CurrencyTestMenuState());
            }

            private void Error1Handler(string obj)
            {
                // Two fixed key/value pairs go along as extra data with the test error.
                var extrastuff = new Dictionary<string, object>();
                extrastuff.Add("key1","value1");
                extrastuff.Add("key2", "value2");

                NodeServerManager.Dev_TestError(parentFsm.InstanceId, "Test error type 1", extrastuff, false, false);
            }

            private void SetGameHandler(string obj)
            {
                SwapState(new SetUserSavedData());
            }

            private void GetGameHandler(string obj)
            {
                SwapState(new GetUserSavedData());
            }
        }
        #endregion

        #region Main Menu 2 state

        /// <summary>
        /// Second page of tests. It keeps the archive id returned by the last save so that Load
        /// Archive can request that same archive.
        /// </summary>
        private class MainMenu2State : BaseState
        {
            /// <summary>
            /// Empty until an ArchiveSaveResponse arrives in this instance. Every swap creates a
            /// new state, so leaving through Back and returning resets it.
            /// </summary>
            private string id = string.Empty;

            public MainMenu2State():base()
            {

            }

            protected override void EnterState()
            {
                base.EnterState();

                RegisterButton("Back", MainMenuHandler);
                RegisterButton("Get/Set User Info", GetSetHandler);
                RegisterButton("Delete Me", DeleteMeHandler);
                RegisterButton("Test Serialize", SerializeHandler);
                RegisterButton("Test Supersonic (load player first)", TestSupersonic);
                RegisterButton("Save Archive", SaveArchiveHandler);
                RegisterButton("Load Archive (gets last save)", LoadArchiveHandler);

                // Archive replies are handled only while this page is active; the save reply also
                // records the archive id.
                AddMessageHandler<BbhFsmMessages.Server.ArchiveLoadResponse>(ArchiveLoadHandler);
                AddMessageHandler<BbhFsmMessages.Server.ArchiveSaveResponse>(ArchiveSaveHandler);

            }

            private void ArchiveSaveHandler(BbhFsmMessages.Server.ArchiveSaveResponse obj)
            {
                LogWarning("received response: " + obj.Serialize());
                id = obj.ArchiveId;
            }

            private void ArchiveLoadHandler(BbhFsmMessages.Server.ArchiveLoadResponse obj)
            {
                LogWarning("received response: " + obj.Serialize());
            }

            private void LoadArchiveHandler(string obj)
            {
                // Uses the id from the most recent save made while this state instance was active.
                Bbh.Server.ArchiveLoad(parentFsm.InstanceId, id);
            }

            private void SaveArchiveHandler(string obj)
            {
                // Bbh.CurrentPlayer is filled by GetUserSavedData, so "Get user saved data" on the
                // first page is the shown way to have a player to serialize.
                var str = Bbh.CurrentPlayer.Serialize();
                Bbh.Server.ArchiveSave(parentFsm.InstanceId, str);
            }

            private void MainMenuHandler(string obj)
            {
                SwapState(new MainMenuState());
            }

            private void GetSetHandler(string obj)
            {
                SwapState(new TestUserGetSetState());
            }

            private void DeleteMeHandler(string obj)
            {
                Bbh.Server.DeleteCurrentUser(parentFsm.InstanceId);
            }

            private void TestSupersonic(string obj)
            {
                SwapState(new TestSupersonicState());
            }

            private void SerializeHandler(string obj)
            {
                var arr = LgJsonNode.Create<LgJsonArray<string>>();
                arr.Add("test", -1);
                LogWarning("Single element: " + arr.Serialize());
            }
        }

        #endregion

        #region Get Info State

        /// <summary>
        /// Two-step lookup: fetch the friends who use the app from Facebook, then ask the server
        /// for those users' info. Every outcome ends in MainMenuState.
        /// </summary>
        private class GetInfoTestState : BaseState
        {
            public GetInfoTestState()
                : base()
            {

            }

            protected override void EnterState()
            {
                base.EnterState();

                // Both handlers are added before the Facebook request; the second one catches the
                // server reply that FriendResult triggers.
                AddMessageHandler<LgFacebookManager.LgFacebookManagerMessages.GetFriendsWithAppResult>(FriendResult);
                AddMessageHandler<BbhFsmMessages.Server.GetUsersInfoResponse>(GetInfoResponse);
                LgFacebookManager.ILgFacebookManager.FacebookManager.GetFriendListWithinApp();
            }

            private void GetInfoResponse(BbhFsmMessages.Server.GetUsersInfoResponse obj)
            {
                LogWarning("get info response: " + obj.Serialize());
                SwapState(new MainMenuState());
            }

            private void FriendResult(LgFacebookManager.LgFacebookManagerMessages.GetFriendsWithAppResult obj)
            {
                // A null or empty id list skips the server call, because there would be no users
                // to look up.
                if (obj.FBIds != null && obj.FBIds.Count > 0)
                {
                    Bbh.Server.GetUsersInfo(parentFsm.InstanceId, obj.FBIds);
                }
                else
                {
                    LogError("No friends returned from FB");
                    SwapState(new MainMenuState());
                }
            }
        }
        #endregion

        #region Get User Saved Data - basic node server lib testing

        /// <summary>
        /// Fetches the user's saved data from the node server and makes it the current player.
        /// </summary>
        private class GetUserSavedData : BaseState
        {
            public GetUserSavedData()
                : base()
            {

            }

            protected override void EnterState()
            {
                base.EnterState();

                AddMessageHandler<NodeServerManagerMessages.RequestComplete>(SavedGameHandler);
                NodeServerManager.User.GetSavedData(parentFsm.InstanceId);

            }

            private void SavedGameHandler(NodeServerManagerMessages.RequestComplete obj)
            {
                if (obj.ServerResponded)
                {
                    LgBaseClass.Log("got data for user: " + obj.Payload.Serialize());
                    var data = obj.Payload.GetNode<LgJsonDictionary>("data");
                    LogWarning("data is: " + data.Serialize());
                    // The "data" node is serialized and parsed again as PlayerData.Player, turning
                    // the generic dictionary into the typed object stored in Bbh.CurrentPlayer.
                    Bbh.CurrentPlayer = LgJsonNode.CreateFromJsonString<PlayerData.Player>(data.Serialize());
                }

                else
                    LogError("Error getting data for user: " + obj.ErrorMessage);

                // Whether or not the server answered, one reply sends the state back to the main
                // menu.
                SwapState(new MainMenuState());
            }
        }

        #endregion

        #region Set User Saved Data - basic node server lib testing

        private class SetUserSavedData : BaseState
        {
            public SetUserSavedData()
                : base()
            {

            }

            protected override void EnterState()
            {
                base.EnterState();

                AddMessageHandler<NodeServerManagerMessages.RequestComplete>(SavedGameHandler);
                // Stores a short text such as "this is a random number: 42", so successive saves
                // can be told apart.
                var data = "this is a random number: " + LgRandom.RandomInt(1, 1000);
                NodeServerManager.User.SetSavedData(parentFsm.InstanceId, data);

            }

            private void SavedGameHandler(NodeServerManagerMessages.RequestComplete obj)
            {
                if (obj.ServerResponded)
                    LgBaseClass.Log("Set data for user");
                else
                    LogError("Error saving data for user: " + obj.ErrorMessage);

                // As with the load test, one reply of either kind returns to the main menu.
                SwapState(new MainMenuState());
            }
        }

        #endregion

        #region Currency Tests menu

        private class CurrencyTestMenuState : BaseState
        {
            public CurrencyTestMenuState()
                : base()
            {

            }
        }
        #endregion

        #region Transaction Test

        /// <summary>
        /// Requests the user's transactions and logs the reply.
        /// </summary>
        private class TransactionMenuState : BaseState
        {
            public TransactionMenuState()
                : base()
            {

            }

            protected override void EnterState()
            {
                base.EnterState();

                AddMessageHandler<BbhFsmMessages.Server.TransactionResponse>(GetTransactionResponse);

                RegisterButton("Go Back", BackHandler);
                RegisterButton("Get Transactions For User", GetTransactions);
            }

            private void BackHandler(string obj)
            {
                SwapState(new MainMenuState());
            }

            private void GetTransactionResponse(BbhFsmMessages.Server.TransactionResponse obj)
            {
                DrawButtons(true);
                LogWarning("got transactions: " + obj.Serialize());
            }

            private void GetTransactions(string obj)
            {
                // DrawButtons(false) here pairs with DrawButtons(true) in GetTransactionResponse,
                // covering the time the request is outstanding. The flag and the count 50 are
                // passed as they stand.
                DrawButtons(false);
                Bbh.Server.JugsGetTransactions(parentFsm.InstanceId, false, 50);
            }
        }
        #endregion

        #region Leaderboards Test

        /// <summary>
        /// Draws its own controls in UnityGuiUpdate instead of using registered buttons. Most
        /// request buttons pass false to DrawButtons, and every handler added in EnterState passes
        /// true once the reply is logged.
        /// </summary>
        private class LeaderboardMenuState : BaseState
        {
            private string _ldname = "test";
            /// <summary>
            /// Text of the score field, kept between GUI passes so typing persists; it is parsed
            /// only when the update button is pressed.
            /// </summary>
            private string _score = "20";
            /// <summary>
            /// Passed to each flood request and raised by 1000 per press, so successive presses
            /// send 28000, then 29000, then 30000.
            /// </summary>
            private int _start = 28000;
            public LeaderboardMenuState()
                : base()
            {

            }

            protected override void EnterState()
            {
                base.EnterState();

                //Force the load on it so that the handler works
                IBbhLeaderboardManager.Load();
                AddMessageHandler<BbhFsmMessages.Leaderboards.LeaderboardRetrieved>(LeaderboardResponse);
                AddMessageHandler<BbhFsmMessages.Server.LeaderboardLastResetResponse>(LastResetResponse);
                AddMessageHandler<BbhFsmMessages.Server.LeaderboardGlobalResponse>(HandleGlobalResponse);
                AddMessageHandler<BbhFsmMessages.Server.LeaderboardMyScoreResponse>(HandleMyScoreResponse);
                AddMessageHandler<BbhFsmMessages.Server.LeaderboardFloodResponse>(HandleFloodResponse);
            }

            private void LastResetResponse(BbhFsmMessages.Server.LeaderboardLastResetResponse obj)
            {
                LogWarning("Last Reset: " + obj.Serialize());
                DrawButtons(true);
            }

            private void LeaderboardResponse(BbhFsmMessages.Leaderboards.LeaderboardRetrieved obj)
            {
                LogWarning("Received leaderboard: " + obj.Serialize());
                DrawButtons(true);
            }

            private void HandleMyScoreResponse(BbhFsmMessages.Server.LeaderboardMyScoreResponse obj)
            {
                LogWarning("Received MyScore Response: " + obj.Serialize());
                DrawButtons(true);
            }

            private void HandleFloodResponse(BbhFsmMessages.Server.LeaderboardFloodResponse obj)
            {
                LogWarning("Received Flood Response: " + obj.Serialize());
                DrawButtons(true);
            }

            private void HandleUpdateResponse(BbhFsmMessages.Server.LeaderboardUpdateResponse obj)
            {
                LogWarning("Received Update Response: " + obj.Serialize());
                DrawButtons(true);
            }

            private void HandleGlobalResponse(BbhFsmMessages.Server.LeaderboardGlobalResponse obj)
            {
                LogWarning("Received Global Response: " + obj.Serialize());
                DrawButtons(true);
            }

            private void HandleFriendResponse(BbhFsmMessages.Server.LeaderboardFriendResponse obj)
            {
                LogWarning("Received Friend Response: " + obj.Serialize());
                DrawButtons(true);
            }

            /// <summary>
            /// Runs on every Unity GUI pass, so the whole form is rebuilt each frame and a click is
            /// seen through GUI.Button returning true.
            /// </summary>
            protected override void UnityGuiUpdate()
            {
                base.UnityGuiUpdate();

                // Each control reuses one 300x30 rect moved down by its height plus a gap. Go Back
                // sits at y=30, the label at 70, the text field at 105, then buttons at 145, 180,
                // 215, 250 and 285, and Flood at 325.
                var rect = new Rect(20f, 30f, 300, 30);

                if (GUI.Button(rect, "Go Back"))
                {
                    SwapState(new MainMenuState());
                    // Returns at once so the state being left draws no further controls in this
                    // pass.
                    return;
                }

                rect.y += rect.height + 10f;
                GUI.Label(rect, "Score To Use");

                rect.y += rect.height + 5f;
                _score = GUI.TextField(rect, _score);

                rect.y += rect.height + 10f;
                if (GUI.Button(rect, "Update 'something' Score"))
                {
                    int theScore = 20;
                    int.TryParse(_score, out theScore);
                    Bbh.Leaderboards.UpdateScoreForLeaderboard("HUNT_0001", theScore);
                }

                rect.y += rect.height + 5f;
                if (GUI.Button(rect, "'something' Global"))
                {
                    Bbh.Server.LeaderboardGetGlobalForNode(parentFsm.InstanceId, "HUNT_0001", 20);
                    DrawButtons(false);
                }

                rect.y += rect.height + 5f;
                if (GUI.Button(rect, "'something' Friend"))
                {
                    var isCached = false;
                    var doRequest = false;
                    // Both calls write the same isCached and doRequest variables, so the logged
                    // values are those of the second, hunt-node call.
                    Bbh.Leaderboards.GetFriendAreaLeaderboard(parentFsm.InstanceId, "AREA_0001",out isCached, out doRequest);
                    Bbh.Leaderboards.GetFriendHuntNodeLeaderboard(parentFsm.InstanceId, "HUNT_0001", out isCached, out doRequest);
                    LogWarning("is cached: " + isCached + " will request: " + doRequest);
                    DrawButtons(false);
                }

                rect.y += rect.height + 5f;
                if (GUI.Button(rect, "'something' My Score"))
                {
                    Bbh.Server.LeaderboardGetMyScoreForNode(parentFsm.InstanceId, "HUNT_0001");
                    DrawButtons(false);
                }

                rect.y += rect.height + 5f;
                if (GUI.Button(rect, "'something' Last Reset"))
                {
                    Bbh.Server.LeaderboardGetLastReset(parentFsm.InstanceId, "HUNT_0001");
                    DrawButtons(false);
                }

                rect.y += rect.height + 10f;
                if (GUI.Button(rect, "Flood 'something' Leaderboard"))
                {
                    // Sends 1000 with the current _start, then advances _start by the same 1000
                    // for the next press.
                    Bbh.Server.LeaderboardFlood(parentFsm.InstanceId, "HUNT_0001", 1000, _start);
                    _start += 1000;
                    DrawButtons(false);
                }
            }
        }
        #endregion

        #region Facebook Menu

        /// <summary>
        /// Sub-menu for Facebook checks. The invite dialog opens in place, while the two list tests
        /// move to their own states, whose Go Back returns here.
        /// </summary>
        private class FacebookMenuState : BaseState
        {
            public FacebookMenuState()
                : base()
            {

            }

            protected override void EnterState()
            {
                base.EnterState();
                RegisterButton("Go Back", BackHandler);
                RegisterButton("Test Invitable Friends", InviteHandler);
                RegisterButton("Test Friends", FriendsHandler);
                RegisterButton("Test Invite Dialog", InviteDialogHandler);
            }

            private void InviteDialogHandler(string obj)
            {
                LgFacebookManager.ILgFacebookManager.FacebookManager.PresentFriendInvitationDialog("some string to invite people with", "stuff");
            }

            private void FriendsHandler(string obj)
            {
                SwapState(new FriendTestState());
            }

            private void InviteHandler(string obj)
            {
                SwapState(new FriendInviteTestState());
            }

            private void BackHandler(string obj)
            {
                SwapState(new MainMenuState());
            }
        }
        #endregion

        #region Friend Invite Test State

        /// <summary>
        /// Requests the invitable friends and draws one row per friend name, next to the cached
        /// picture looked up by that name.
        /// </summary>
        private class FriendInviteTestState : BaseState
        {
            private List<string> _data;

            public FriendInviteTestState()
                : base()
            {
                // Starts empty, so only the headers are drawn until the result arrives.
                _data = new List<string>();
            }

            protected override void EnterState()
            {
                base.EnterState();

                AddMessageHandler<LgFacebookManager.LgFacebookManagerMessages.InvitableFriendsResult>(InviteResult);
                LgFacebookManager.ILgFacebookManager.FacebookManager.InvitableFriendsRequest();
            }

            private void InviteResult(LgFacebookManager.LgFacebookManagerMessages.InvitableFriendsResult obj)
            {
                LogWarning("Got Invite Response: " + obj.Serialize());
                // Cleared first, so each new result replaces the earlier list rather than
                // extending it.
                _data.Clear();

                for (int i = 0; i < obj.Invitables.Count; i++)
                {
                    _data.Add(obj.Invitables[i].Name);
                }
            }

            protected override void UnityGuiUpdate()
            {
                base.UnityGuiUpdate();

                // Go Back sits at y=30, the title at 80 and the column headers at 125. Rows start
                // at y=165, are 50 high and step 55, with the name in a 150-wide column at x=20
                // and the picture at x=180.
                var rect = new Rect(20f, 30f, 300, 30);

                if (GUI.Button(rect, "Go Back"))
                {
                    SwapState(new FacebookMenuState());
                    return;
                }

                rect.y += rect.height + 20f;
                GUI.Label(rect, "Invite Info:");

                rect.y += rect.height + 15f;
                rect.width = 150;
                GUI.Label(rect, "Name:");

                rect.x += rect.width + 10f;
                GUI.Label(rect, "Picture:");

                rect.y += rect.height + 10f;
                rect.x = 20;
                rect.height = 50;
                foreach (var item in _data)
                {
                    GUI.Label(rect, item);
                    rect.x += rect.width + 10f;
                    // Looked up on every GUI pass, so a picture appears as soon as the manager's
                    // cache holds it; until then "No Picture" is drawn.
                    var texture = LgFacebookManager.ILgFacebookManager.FacebookManager.GetCachedTexture(item);
                    if (texture != null)
                    {
                        GUI.DrawTexture(rect, texture);
                    }
                    else
                    {
                        GUI.Label(rect, "No Picture");
                    }

                    rect.x = 20f;
                    rect.y += rect.height + 5f;
                }
            }
        }
        #endregion

        #region Friend Test State

        /// <summary>
        /// Lists the ids of friends who use the app, requests their pictures and draws each id
        /// beside its cached texture.
        /// </summary>
        private class FriendTestState : BaseState
        {
            public FriendTestState()
                : base()
            {
                _data = new List<string>();
            }

            private List<string> _data;

            protected override void UnityGuiUpdate()
            {
                base.UnityGuiUpdate();

                // Same scheme as the invite test with 5-pixel column gaps: Go Back at y=30,
                // headers at 80 and 120, rows from y=160 in steps of 55, and pictures at x=175.
                var rect = new Rect(20f, 30f, 300, 30);

                if (GUI.Button(rect, "Go Back"))
                {
                    SwapState(new FacebookMenuState());
                    return;
                }

                rect.y += rect.height + 20f;
                GUI.Label(rect, "Friends Data:");

                rect.y += rect.height + 10f;
                rect.width = 150;
                GUI.Label(rect, "Name/Id:");

                rect.x += rect.width + 5f;
                GUI.Label(rect, "Picture:");

                rect.x = 20;
                rect.y += rect.height + 10f;
                rect.height = 50;
                foreach (var item in _data)
                {
                    GUI.Label(rect, item);
                    rect.x += rect.width + 5f;
                    var texture = LgFacebookManager.ILgFacebookManager.FacebookManager.GetCachedTexture(item);
                    if (texture != null)
                    {
                        GUI.DrawTexture(rect, texture);
                    }
                    else
                    {
                        GUI.Label(rect, "No Picture");
                    }
                    
                    rect.x = 20f;
                    rect.y += rect.height + 5f;
                }
            }

            protected override void EnterState()
            {
                base.EnterState();
                AddMessageHandler<LgFacebookManager.LgFacebookManagerMessages.GetFriendsWithAppResult>(FriendResponse);
                LgFacebookManager.ILgFacebookManager.FacebookManager.GetFriendListWithinApp();
            }

            private void FriendResponse(LgFacebookManager.LgFacebookManagerMessages.GetFriendsWithAppResult obj)
            {
                if (string.IsNullOrEmpty(obj.Reason))
                {
                // On success the list is rebuilt from the returned ids and GetPictures is asked
                // for them. The same ids are the keys GetCachedTexture receives while drawing.
                _data = new List<string>(obj.FBIds.AsArray().ToArray<string>());
                LogWarning("Getting pictures for friends: " + obj.FBIds.Serialize());
                LgFacebookManager.ILgFacebookManager.FacebookManager.GetPictures(obj.FBIds);
                }
                else
                {
                    // On failure a marker row is appended to whatever list is held, so it shows up
                    // as one more row in the GUI.
                    _data.Add("Error From Facebook");
                }
            }
        }

        #endregion

        #region Supersonic State

        /// <summary>
        /// Loads IBbhSupersonicManager on entry and offers Init and Show Ad; Show Ad only logs an
        /// error until Bbh.Supersonic reports IsInitialized.
        /// </summary>
        private class TestSupersonicState : BaseState
        {
            public TestSupersonicState()
                : base()
            {

            }

            protected override void EnterState()
            {
                base.EnterState();
                RegisterButton("Init Supersonic", InitHandler);
                RegisterButton("Show Ad", ShowAdHandler);

                IBbhSupersonicManager.Load();
            }

            private void ShowAdHandler(string obj)
            {
                if (Bbh.Supersonic.IsInitialized)
                {
                    Bbh.Supersonic.ShowVideoAd();
                }
                else
                {
                    LogError("Supersonic not initialized");
                }
            }

            private void InitHandler(string obj)
            {
                Bbh.Supersonic.Init();
            }
        }
        #endregion

        #region Test User Get Set
        /// <summary>
        /// Logs replies to user-field reads and writes. Only the array test button sends a request,
        /// a write of the "test" field.
        /// </summary>
        private class TestUserGetSetState : BaseState
        {
            public TestUserGetSetState()
                : base()
            {

            }

            private string _getFields = string.Empty;
            private string _setKey = string.Empty;
            private string _setValue = string.Empty;

            protected override void EnterState()
            {
                base.EnterState();
                AddMessageHandler<BbhFsmMessages.Server.GetUserFieldsResponse>(GetResponse);
                AddMessageHandler<BbhFsmMessages.Server.SetUserFieldResponse>(SetResponse);
                RegisterButton("Test Single Elem Array", ArrayTest);
            }

            private void ArrayTest(string obj)
            {
                var arr = LgJsonNode.Create<LgJsonArray<int>>();
                // The same value is added twice, and the array is serialized to text before being
                // sent as the value of the "test" user field.
                arr.Add(15156465, -1);
                arr.Add(15156465, -1);
                LogWarning("sending up: " + arr.Serialize());
                Bbh.Server.SetUserField(parentFsm.InstanceId, "test", arr.Serialize());
            }

            private void SetResponse(BbhFsmMessages.Server.SetUserFieldResponse obj)
            {
                LogWarning("got set response: " + obj.Serialize());
            }

            private void GetResponse(BbhFsmMessages.Server.GetUserFieldsResponse obj)
            {
                LogWarning("got get response: " + obj.Serialize());

            }
        }
        #endregion
    }
}
