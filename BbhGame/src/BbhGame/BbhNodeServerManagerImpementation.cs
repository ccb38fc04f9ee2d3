/*
 * Connects the game to its node server, PlayFab and Facebook: request methods POST through
 * NodeServerManager and store a CallbackPackage under the returned request id, and RunningState
 * runs the matching handler once and drops the entry, so replies reach the asking fsm id only
 * after login ends in RunningState. StartLogin runs LoginHelperFsm while this fsm waits for its
 * LoginThirdPartyResponse, then for _bClearedToLogin, which releases the helper through OkToNode,
 * then for a successful LoginNodeServerResponse. Nested fsms coalesce background saves, run
 * currency changes one at a time from a queue, gather friend leaderboards and fetch leaderboard
 * pictures at most five at a time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using LgFacebookManager;

using BelviMex;
using BelviMex.CoreClasses;
using static LgFacebookManager.LgFacebookManagerMessages;
using System.Collections;
using LgPlayfab;
using static LgPlayfab.LgPlayfabManagerMesages;

namespace BbhGame
{
    internal class BbhNodeServerManagerImpementation : IBbhNodeServerManager
    {
        /// <summary>
        /// Mongo collection that PlayfabLeaderboardUpdateUserEntry upserts into and
        /// PlayfabLeaderboardGetEntriesForPfids queries.
        /// </summary>
        public const string PlayfabLeaderboardsCollectionName = "pfLeaderboards";
        
        /// <summary>
        /// Read only by StartEditorLoginState; a null or empty value leaves the server or app id
        /// chosen in StartLoginThirdPartyState in place, so these three statics affect just the
        /// editor path.
        /// </summary>
        internal static string LOGIN_SERVER_OVERRIDE;
        internal static string API_SERVER_OVERRIDE;
        internal static string FACEBOOK_APPID_OVERRIDE;
        /// <summary>
        /// Backing store for MDBID; nothing here writes it except that setter.
        /// </summary>
        internal String _mdbid;
        /// <summary>
        /// Coalesces SaveGame calls so at most one save is in flight; created in the constructor
        /// and torn down in Destroy.
        /// </summary>
        private SaveInBackgroundFsm _SaveInBgFsm;
        /// <summary>
        /// Pending requests keyed by the id DoPostRequest returned. Dictionary.Add throws on a
        /// repeated key, so every registered id must be distinct. An entry leaves only when
        /// RunningState dispatches its reply, so a request whose reply never arrives stays here
        /// until Destroy.
        /// </summary>
        private Dictionary<int, CallbackPackage> _RequestCallbacks;
        private MeResult _FacebookMe;
        /// <summary>
        /// Holds "Not retrieved" until the web login path stores the page location string the
        /// browser returned.
        /// </summary>
        private string _HostedLocation;
        /// <summary>
        /// Owns _Jugs and _Cash on the base class: its constructor sets both to -1 and its states
        /// overwrite them from server replies.
        /// </summary>
        private CurrencyFsm _currencyFsm;
        /// <summary>
        /// Created on the first StartLogin and reused on later calls.
        /// </summary>
        private LoginHelperFsm _loginHelper;
        /// <summary>
        /// Set by the login helper to the PlayFab id the session ended up on; null until then.
        /// </summary>
        private string _userId;
        /// <summary>
        /// Static, so one flag covers every instance; StartLoginThirdPartyState reads it directly
        /// to count the platform as mobile.
        /// </summary>
        private static bool _devFakeMobile;
        /// <summary>
        /// Filled by ReadBuildInfoFileState from buildinfo.txt; missing keys read as false and 0
        /// through BuildFileContents.
        /// </summary>
        private BuildFileContents _BuildFileContents;
        /// <summary>
        /// Image download helpers pushed by the two PlayFab leaderboard handlers;
        /// PlayfabLeaderboardKillCurrentImageRequests pops them all.
        /// </summary>
        private Stack<PFImageHelperFsm> _pfHelpers;
        /// <summary>
        /// Textures keyed by leaderboard uid, looked up by PlayfabLeaderboardRetrieveImageCache and
        /// emptied by PlayfabLeaderboardClearImageCache.
        /// </summary>
        private Dictionary<string, Texture> _pfImageCache;
        /// <summary>
        /// Signature every CallbackPackage handler shares: the raw completion plus the package,
        /// whose _FsmCallback says where the typed reply goes.
        /// </summary>
        private delegate void EndpointHandler(LgFsmMessages.NodeServerManagerMessages.RequestComplete requestData, CallbackPackage callbackData);

        /// <summary>
        /// Build order matters: CurrencyFsm receives this instance and writes -1 into _Jugs and
        /// _Cash, so currency reads return -1 until the first sync. _bIsProduction starts true and
        /// is overwritten by whichever login branch runs.
        /// </summary>
        internal BbhNodeServerManagerImpementation()
        {
            _SaveInBgFsm = new SaveInBackgroundFsm();
            _currencyFsm = new CurrencyFsm(this);
            _bIsProduction = true;
            _bIsFacebookLoggedIn = false;
            _HostedLocation = "Not retrieved";
            _RequestCallbacks = new Dictionary<int, CallbackPackage>();
            _pfHelpers = new Stack<PFImageHelperFsm>();
            _pfImageCache = new Dictionary<string, Texture>();
        }

        public override string MDBID { 
            get { return _mdbid; } 
            set { _mdbid = value;  }
        }

        /// <summary>
        /// Base teardown runs first, then the save fsm goes and the callback table is set to null;
        /// after this any request method or late reply dispatch would dereference null, so the
        /// instance must not be used again.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            _SaveInBgFsm.DestroySafe();
            _RequestCallbacks.Clear();
            _RequestCallbacks = null;
        }

        /// <summary>
        /// True only while the main fsm sits in RunningState, which it reaches after a successful
        /// LoginNodeServerResponse; a failed node login leaves it false from then on.
        /// </summary>
        public override bool IsLoggedIn()
        {
            return IsCurrentState<RunningState>();
        }

        public override double GetMostRecentServerTimestamp()
        {
            return NodeServerManager.GetMostRecentServerTimestamp();
        }

        public override double GetUserCreatedAtDate()
        {
            return NodeServerManager.GetUserCreatedDate();
        }

        /// <summary>
        /// Only the web login path replaces the initial "Not retrieved" text.
        /// </summary>
        public override string GetHostedLocation()
        {
            return _HostedLocation;
        }

        /// <summary>
        /// Maps a server error code to display text from core params, with built-in fallbacks when
        /// a param is absent; static so GetFriendsFsm can reuse it. Example: code 105 returns the
        /// EndpointErrorServer param if set, otherwise the built-in 105 text; a reply with no code
        /// arrives here as -1, logs "add code: -1" and returns the default text.
        /// </summary>
        internal static string EndpointErrorCodes(int code)
        {
            // The default message is fetched first and kept for every code not listed below.
            string ret = LgCoreLoader
                        .GetCore()
                        .GetParams()
                        .GetValue<string>("EndpointErrorsDefault", "Unable to communicate with server.");

            switch (code)
            {
                case 104:
                    ret = LgCoreLoader
                        .GetCore()
                        .GetParams()
                        .GetValue<string>("EndpointErrorsUser", "Client is unable to correctly communicate with the server. Error Code 104.");
                    break;
                case 105:
                    ret = LgCoreLoader
                        .GetCore()
                        .GetParams()
                        .GetValue<string>("EndpointErrorServer", "Server was unable to process your request. Error Code 105.");
                    break;
                case 106:
                    ret = LgCoreLoader
                        .GetCore()
                        .GetParams()
                        .GetValue<string>("EndpointErrorsCurrencyDesync", "Currency value does not match the server. Error Code 106.");
                    break;
                default:
                    LgBaseClass.LogError("add code: "+code+" to error codes table");
                    break;
            }

            return ret;
        }

        #region Save/Load/Archive
        /// <summary>
        /// Posts the string under "data" to /archive/set; HandleSaveArchive later sends an
        /// ArchiveSaveResponse to fsmInstance. The asserts only fire in debug builds, so in release
        /// the request is still sent, but only RunningState dispatches replies.
        /// </summary>
        public override void ArchiveSave(int fsmInstance, string data)
        {
            LgBaseClass.DebugAssert(IsLoggedIn(), "Not logged in yet");
            LgBaseClass.DebugAssert(IsCurrentState<RunningState>(), "Not ready for callbacks!");

            CallbackPackage callbackPackage = new CallbackPackage(fsmInstance, null, HandleSaveArchive);
            Dictionary<string, object> saveArchiveData = new Dictionary<string, object>();
            saveArchiveData.Add("data", data);
            int reqid = NodeServerManager.DoPostRequest(InstanceId, "/archive/set", saveArchiveData);
            // Without this entry RunningState logs "Request not mapped to a handler" and the
            // caller never hears back.
            _RequestCallbacks.Add(reqid, callbackPackage);
        }

        /// <summary>
        /// Same flow as ArchiveSave, posting the archive id to /archive/get; HandleLoadArchive
        /// returns the stored text.
        /// </summary>
        public override void ArchiveLoad(int fsmInstance, string id)
        {
            LgBaseClass.DebugAssert(IsLoggedIn(), "Not logged in yet");
            LgBaseClass.DebugAssert(IsCurrentState<RunningState>(), "Not ready for callbacks!");

            CallbackPackage callbackPackage = new CallbackPackage(fsmInstance, null, HandleLoadArchive);
            Dictionary<string, object> loadArchiveData = new Dictionary<string, object>();
            loadArchiveData.Add("id", id);
            int reqid = NodeServerManager.DoPostRequest(InstanceId, "/archive/get", loadArchiveData);
            _RequestCallbacks.Add(reqid, callbackPackage);
        }

        /// <summary>
        /// Error replies carry a JSON string in GetError().Data whose "code" field, -1 when
        /// missing, picks the text through EndpointErrorCodes; success copies the "archive" field,
        /// empty when absent, into ArchiveId. Both outcomes reply to the fsm id saved in the
        /// package.
        /// </summary>
        private void HandleSaveArchive(LgFsmMessages.NodeServerManagerMessages.RequestComplete requestData, CallbackPackage callbackData)
        {
            var payload = requestData.Payload;
            if (payload.IsError())
            {
                var errorJson = LgJsonDictionary.CreateFromJsonString<LgJsonDictionary>(requestData.Payload.GetError().Data);
                int code = errorJson.GetValue<int>("code", -1);
                string err = EndpointErrorCodes(code);

                var m = BbhFsmMessages.Server.ArchiveSaveResponse.CreateWithError(err, code);
                SendMessage(m, callbackData._FsmCallback);
            }
            else
            {
                var m = BbhFsmMessages.Server.ArchiveSaveResponse.CreateEmpty();
                m.ArchiveId = payload.GetValue<string>("archive", string.Empty);
                SendMessage(m, callbackData._FsmCallback);
            }
        }

        /// <summary>
        /// Mirrors HandleSaveArchive; both handlers read the same "archive" key, which holds the id
        /// after a save and the data after a load.
        /// </summary>
        private void HandleLoadArchive(LgFsmMessages.NodeServerManagerMessages.RequestComplete requestData, CallbackPackage callbackData)
        {
            var payload = requestData.Payload;
            if (payload.IsError())
            {
                var errorJson = LgJsonDictionary.CreateFromJsonString<LgJsonDictionary>(requestData.Payload.GetError().Data);
                int code = errorJson.GetValue<int>("code", -1);
                string err = EndpointErrorCodes(code);

                var m = BbhFsmMessages.Server.ArchiveLoadResponse.CreateWithError(err, code);
                SendMessage(m, callbackData._FsmCallback);
            }
            else
            {
                var m = BbhFsmMessages.Server.ArchiveLoadResponse.CreateEmpty();
                m.ArchiveData = payload.GetValue<string>("archive", string.Empty);
                SendMessage(m, callbackData._FsmCallback);
            }
        }

        #endregion

        #region Currencies

        /// <summary>
        /// True once the currency queue has drained for the first time, even if only modifications
        /// ran; false before that.
        /// </summary>
        public override bool IsCurrencySynched()
        {
            return _currencyFsm.IsSynched();
        }

        /// <summary>
        /// Queues a SynchCurrenciesState unless one is already last in the queue; IdleState starts
        /// it on a later frame update.
        /// </summary>
        public override void SynchCurrencies()
        {
            _currencyFsm.SynchCurrency();
        }

        /// <summary>
        /// The count must be positive; the currency fsm treats a positive amount as an add and a
        /// negative one as a spend, so the sign carries the direction. Example: AddJugs(id, 4, ...)
        /// queues a change of +4 that is posted to /currency/jugs/add with amount 4.
        /// </summary>
        public override void AddJugs(int fsmCallback, int count, CurrencyGainReason reason, string message, bool SetSeenFlag)
        {
            LgBaseClass.DebugAssert(count > 0, "Bad argument to AddJugs: " + count);
            _currencyFsm.ModifyCurrency(fsmCallback, "jugs", count, reason, message, SetSeenFlag);
        }

        /// <summary>
        /// Negating here is what routes the change to /currency/jugs/spend. Example: SpendJugs(id,
        /// 3, ...) queues -3, and ModifyCurrencyState sends amount 3 to the spend endpoint.
        /// </summary>
        public override void SpendJugs(int fsmCallback, int count, CurrencyGainReason reason, string message, bool SetSeenFlag)
        {
            LgBaseClass.DebugAssert(count > 0, "Bad argument to SpendJugs: " + count);
            _currencyFsm.ModifyCurrency(fsmCallback, "jugs", -count, reason, message, SetSeenFlag);
        }

        /// <summary>
        /// Same as AddJugs but against the cash balance and the /currency/cash endpoints.
        /// </summary>
        public override void AddCash(int fsmCallback, int count, CurrencyGainReason reason, string message, bool SetSeenFlag)
        {
            LgBaseClass.DebugAssert(count > 0, "Bad argument to AddCash: " + count);
            _currencyFsm.ModifyCurrency(fsmCallback, "cash", count, reason, message, SetSeenFlag);
        }

        /// <summary>
        /// Negated like SpendJugs so the queued state posts the absolute amount to
        /// /currency/cash/spend.
        /// </summary>
        public override void SpendCash(int fsmCallback, int count, CurrencyGainReason reason, string message, bool SetSeenFlag)
        {
            LgBaseClass.DebugAssert(count > 0, "Bad argument to SpendCash: " + count);
		    _currencyFsm.ModifyCurrency(fsmCallback, "cash", -count, reason, message, SetSeenFlag);
        }
        #endregion

        #region Notifications
        public override void RegisterFacebookNotification(string fbId, string message, int tick=0, int maxLife=-1, int priority=100, string href="/", string type="default", string reference="general_client")
        {
            // Sends all fields in one POST with instance -1 and registers no CallbackPackage, so
            // no handler here ever sees the reply.
            var args = new Dictionary<string, object>();
            args.Add("fbid", fbId);
            args.Add("template", message);
            args.Add("tick", tick);
            args.Add("maxLife", maxLife);
            args.Add("href", href);
            args.Add("ref", reference);
            args.Add("priority", priority);
            args.Add("type", type);
            
            // fire and forget.
            NodeServerManager.DoPostRequest(-1, "/registerNotification", args);
        }

        public override void RegisterMobileNotification(string fbId, string title, string subtitle, long secondsFromNow, string tickerText)
        {
        }
        /// <summary>
        /// Delegates with tick 0; the parameter named type is sent as the "ref" field.
        /// </summary>
        public override void RemoveNotificationByFbIdAndRef(string fbId, string type)
        {
            RemoveNotificationByFbIdAndRefAndTick(fbId, type, 0);
        }

        /// <summary>
        /// As with registration, no CallbackPackage is stored, so the outcome is never reported.
        /// </summary>
        public override void RemoveNotificationByFbIdAndRefAndTick(string fbId, string reference, int tick)
        {
            var args = new Dictionary<string, object>();
            args.Add("fbid", fbId);
            args.Add("ref", reference);
            args.Add("tick", tick);
            // fire and forget.
            NodeServerManager.DoPostRequest(-1, "/removeNotificationRefForUser", args);
        }
        #endregion Notifications

        #region Leaderboards

        /// <summary>
        /// Retrieves a list of users who are friends and also playing this game
        /// </summary>
        /// <param name="nodeName">Name of the leaderboard.</param>
        /// <param name="maxEntries">Maximum number of entries to return.</param>
        public override void LeaderboardGetFriendsForNode(int fsmCallback, string nodeName, int maxEntries=50)
        {
            LgBaseClass.DebugAssert(IsLoggedIn(), "Not logged in yet");
            LgBaseClass.DebugAssert(IsCurrentState<RunningState>(), "Not ready for callbacks!");

            // Unlike the other leaderboard calls this registers nothing in _RequestCallbacks:
            // GetFriendsFsm fetches the friend list, posts the query, replies with a
            // LeaderboardFriendResponse and destroys itself.
            new GetFriendsFsm(fsmCallback, nodeName, maxEntries);
            return;
        }

        /// <summary>
        /// nodeName is concatenated into the path as given, so it must already be valid as a URL
        /// segment. The reply reaches HandleGlobalLeaderboard.
        /// </summary>
        public override void LeaderboardGetGlobalForNode(int fsmCallback, string nodeName, int maxEntries = 50)
        {
            LgBaseClass.DebugAssert(IsLoggedIn(), "Not logged in yet");
            LgBaseClass.DebugAssert(IsCurrentState<RunningState>(), "Not ready for callbacks!");

            var args = new Dictionary<string, object>();
            args.Add("limit", maxEntries);

            CallbackPackage callbackPackage = new CallbackPackage(fsmCallback, null, HandleGlobalLeaderboard);
            var reqId = NodeServerManager.DoPostRequest(InstanceId, "/leaderboards/" + nodeName + "/global", args);
            _RequestCallbacks.Add(reqId, callbackPackage);
            return;
        }

        /// <summary>
        /// Posts displayName and score to /leaderboards/{nodeName}/save; HandleUpdateLeaderboard
        /// answers with an empty response or an error.
        /// </summary>
        public override void LeaderboardUpdateScoreForNode(int fsmCallback, string nodeName, int score, string playerName)
        {
            LgBaseClass.DebugAssert(IsLoggedIn(), "Not logged in yet");
            LgBaseClass.DebugAssert(IsCurrentState<RunningState>(), "Not ready for callbacks!");

            var args = new Dictionary<string, object>();
            args.Add("displayName", playerName);
            args.Add("score", score);

            CallbackPackage callbackPackage = new CallbackPackage(fsmCallback, null, HandleUpdateLeaderboard);
            var reqId = NodeServerManager.DoPostRequest(InstanceId, "/leaderboards/"+nodeName+"/save", args);
            _RequestCallbacks.Add(reqId, callbackPackage);
        }

        /// <summary>
        /// Posts count and start, defaulting to 30 and 0, to the devFlood endpoint;
        /// HandleFloodLeaderboard answers.
        /// </summary>
        public override void LeaderboardFlood(int fsmCallback, string nodeName, int count=30, int start=0)
        {
            LgBaseClass.DebugAssert(IsLoggedIn(), "Not logged in yet");
            LgBaseClass.DebugAssert(IsCurrentState<RunningState>(), "Not ready for callbacks!");

            var args = new Dictionary<string, object>();
            args.Add("count", count);
            args.Add("start", start);

            CallbackPackage callbackPackage = new CallbackPackage(fsmCallback, null, HandleFloodLeaderboard);
            var reqId = NodeServerManager.DoPostRequest(InstanceId, "/leaderboards/" + nodeName + "/devFlood", args);
            _RequestCallbacks.Add(reqId, callbackPackage);
        }

        /// <summary>
        /// Posts with a null body; HandleGetMyScore extracts the score.
        /// </summary>
        public override void LeaderboardGetMyScoreForNode(int fsmCallback, string nodeName)
        {
            LgBaseClass.DebugAssert(IsLoggedIn(), "Not logged in yet");
            LgBaseClass.DebugAssert(IsCurrentState<RunningState>(), "Not ready for callbacks!");

            CallbackPackage callbackPackage = new CallbackPackage(fsmCallback, null, HandleGetMyScore);
            var reqId = NodeServerManager.DoPostRequest(InstanceId, "/leaderboards/" + nodeName + "/me", null);
            _RequestCallbacks.Add(reqId, callbackPackage);
        }

        /// <summary>
        /// Posts with a null body; HandleLastResetLeaderboard returns the timestamp.
        /// </summary>
        public override void LeaderboardGetLastReset(int fsmCallback, string leaderboardName)
        {
            LgBaseClass.DebugAssert(IsLoggedIn(), "Not logged in yet");
            LgBaseClass.DebugAssert(IsCurrentState<RunningState>(), "Not ready for callbacks!");

            CallbackPackage callbackPackage = new CallbackPackage(fsmCallback, null, HandleLastResetLeaderboard);
            var reqId = NodeServerManager.DoPostRequest(InstanceId, "/leaderboards/" + leaderboardName + "/lastReset", null);
            _RequestCallbacks.Add(reqId, callbackPackage);
        }

        /// <summary>
        /// Success copies "score", or -1 when the field is absent, so callers must treat -1 as no
        /// score rather than a real value.
        /// </summary>
        private void HandleGetMyScore(LgFsmMessages.NodeServerManagerMessages.RequestComplete requestData, CallbackPackage callbackData)
        {
            var payload = requestData.Payload;
            if (payload.IsError())
            {
                var errorJson = LgJsonDictionary.CreateFromJsonString<LgJsonDictionary>(requestData.Payload.GetError().Data);
                int code = errorJson.GetValue<int>("code", -1);
                string err = EndpointErrorCodes(code);

                var m = BbhFsmMessages.Server.LeaderboardMyScoreResponse.CreateWithError(err, code);
                SendMessage(m, callbackData._FsmCallback);
            }
            else
            {
                var m = BbhFsmMessages.Server.LeaderboardMyScoreResponse.CreateEmpty();
                m.Score = payload.GetValue<int>("score", -1);
                SendMessage(m, callbackData._FsmCallback);
            }
        }

        /// <summary>
        /// The "result" node becomes the entry array as it is; nothing checks its length against
        /// the limit sent.
        /// </summary>
        private void HandleGlobalLeaderboard(LgFsmMessages.NodeServerManagerMessages.RequestComplete requestData, CallbackPackage callbackData)
        {
            var payload = requestData.Payload;
            if (payload.IsError())
            {
                var errorJson = LgJsonDictionary.CreateFromJsonString<LgJsonDictionary>(requestData.Payload.GetError().Data);
                int code = errorJson.GetValue<int>("code", -1);
                string err = EndpointErrorCodes(code);

                var m = BbhFsmMessages.Server.LeaderboardGlobalResponse.CreateWithError(err, code);
                SendMessage(m, callbackData._FsmCallback);
            }
            else
            {
                var m = BbhFsmMessages.Server.LeaderboardGlobalResponse.CreateEmpty();
                m.Leaderboard = payload.GetNode<LgJsonArray<BbhFsmMessages.Server.LeaderboardEntry>>("result");
                SendMessage(m, callbackData._FsmCallback);
            }
        }

        private void HandleUpdateLeaderboard(LgFsmMessages.NodeServerManagerMessages.RequestComplete requestData, CallbackPackage callbackData)
        {
            var payload = requestData.Payload;
            if (payload.IsError())
            {
                var errorJson = LgJsonDictionary.CreateFromJsonString<LgJsonDictionary>(requestData.Payload.GetError().Data);
                int code = errorJson.GetValue<int>("code", -1);
                string err = EndpointErrorCodes(code);

                var m = BbhFsmMessages.Server.LeaderboardUpdateResponse.CreateWithError(err, code);
                SendMessage(m, callbackData._FsmCallback);
            }
            else
            {
                var m = BbhFsmMessages.Server.LeaderboardUpdateResponse.CreateEmpty();
                SendMessage(m, callbackData._FsmCallback);
            }
        }

        /// <summary>
        /// Unlike the other handlers this builds an empty response and sets ErrorCode and
        /// ErrorMessage directly instead of calling CreateWithError.
        /// </summary>
        private void HandleFloodLeaderboard(LgFsmMessages.NodeServerManagerMessages.RequestComplete requestData, CallbackPackage callbackData)
        {
            var payload = requestData.Payload;
            if (payload.IsError())
            {
                var errorJson = LgJsonDictionary.CreateFromJsonString<LgJsonDictionary>(requestData.Payload.GetError().Data);
                int code = errorJson.GetValue<int>("code", -1);
                string err = EndpointErrorCodes(code);

                var m = BbhFsmMessages.Server.LeaderboardFloodResponse.CreateEmpty();
                m.ErrorCode = code;
                m.ErrorMessage = err;
                SendMessage(m, callbackData._FsmCallback);
            }
            else
            {
                var m = BbhFsmMessages.Server.LeaderboardFloodResponse.CreateEmpty();
                SendMessage(m, callbackData._FsmCallback);
            }
        }

        /// <summary>
        /// One message is built up front and sent once at the end; errors fill ErrorCode and
        /// ErrorMessage, successes fill LastResetTimestamp, which is 0.0 when "lastReset" is
        /// missing.
        /// </summary>
        private void HandleLastResetLeaderboard(LgFsmMessages.NodeServerManagerMessages.RequestComplete requestData, CallbackPackage callbackData)
        {
            var payload = requestData.Payload;
            var m = BbhFsmMessages.Server.LeaderboardLastResetResponse.CreateEmpty();
            if (payload.IsError())
            {
                var errorJson = LgJsonDictionary.CreateFromJsonString<LgJsonDictionary>(requestData.Payload.GetError().Data);
                int code = errorJson.GetValue<int>("code", -1);
                string err = EndpointErrorCodes(code);

                m.ErrorCode = code;
                m.ErrorMessage = err;
            }
            else
            {
                m.LastResetTimestamp = payload.GetValue<double>("lastReset", 0.0);
            }
            SendMessage(m, callbackData._FsmCallback);
        } 
        #endregion

        #region Save And Load
        /// <summary>
        /// Returns the index assigned to this request; a later SaveComplete broadcast carries the
        /// index of the save that covered it, so a caller can compare the two to know its data
        /// reached the server.
        /// </summary>
        public override int SaveGame()
        {
            return _SaveInBgFsm.RequestSave();
        }

        /// <summary>
        /// Reads through NodeServerManager.User rather than a path POST, but the returned id is
        /// mapped the same way so HandleLoadGame gets the reply.
        /// </summary>
        public override void LoadGame(int fsmInstance)
        {
            LgBaseClass.DebugAssert(IsLoggedIn(), "Not logged in yet");
            LgBaseClass.DebugAssert(IsCurrentState<RunningState>(), "Not ready for callbacks!");

            CallbackPackage callbackPackage = new CallbackPackage(fsmInstance, null, HandleLoadGame);
            int reqid = NodeServerManager.User.GetSavedData(InstanceId);
	        _RequestCallbacks.Add(reqid, callbackPackage);
        }

        /// <summary>
        /// Three outcomes, checked in order: no server reply uses the transport ErrorMessage, an
        /// error payload uses its Message, otherwise the "data" node is handed over inside
        /// LoadComplete.
        /// </summary>
        private void HandleLoadGame(LgFsmMessages.NodeServerManagerMessages.RequestComplete requestData, CallbackPackage callbackData)
        {
            if (!requestData.ServerResponded)
            {
                SendMessage(BbhFsmMessages.Server.LoadComplete.CreateError(requestData.ErrorMessage), callbackData._FsmCallback);
            }
            else if(requestData.Payload.IsError())
            {
                SendMessage(BbhFsmMessages.Server.LoadComplete.CreateError(requestData.Payload.GetError().Message), callbackData._FsmCallback);
            }
            else
            {
                LgJsonDictionary data = requestData.Payload.GetNode<LgJsonDictionary>("data");

                SendMessage(BbhFsmMessages.Server.LoadComplete.Create(data), callbackData._FsmCallback);   
            }
        }

        /// <summary>
        /// Coalesces saves. Example: RequestSave called three times quickly: the first raises the
        /// counter to 1 and enters SaveState(1); the next two only raise it to 3. After save 1
        /// succeeds, DelayState waits the BbhNodeServerSaveInterval param (default 5), sees 3 &gt;
        /// 1 and runs SaveState(3), which serializes the account once. After the next delay 3
        /// equals 3 and the fsm returns to its null state, ready for the next request.
        /// </summary>
        private class SaveInBackgroundFsm : LgPersistentFsm
        {
            /// <summary>
            /// Monotonic count of requests; doubles as the index handed back by RequestSave.
            /// </summary>
            public int _TotalSavesRequested;
            /// <summary>
            /// Index of the last save the server accepted; failures leave it behind the total so
            /// DelayState tries again.
            /// </summary>
            private int _LastSaveIndex;

            public SaveInBackgroundFsm()
                : base(null)
            {
                //nothing
            }

            /// <summary>
            /// A new SaveState only starts from the null state; while a save or delay is running,
            /// raising the counter is enough for DelayState to pick the request up.
            /// </summary>
            public int RequestSave()
            {
                _TotalSavesRequested++;

                if (IsNullState())
                {
                    SwapState(new SaveState(_TotalSavesRequested));
                }

                return _TotalSavesRequested;
            }

            class SaveState : LgFsmState<SaveInBackgroundFsm>
            {
                int _SaveIndex;
                
                public SaveState(int saveIndex)
                {
                    _SaveIndex = saveIndex;
                }

                /// <summary>
                /// The handler is added before the request is issued. If AccountData is still null
                /// the fsm drops to its null state without saving; the counter stays ahead, and the
                /// next RequestSave starts a fresh attempt.
                /// </summary>
                protected override void EnterState()
                {
                    base.EnterState();

                    AddMessageHandler<LgFsmMessages.NodeServerManagerMessages.RequestComplete>(SaveComplete);

                    LgBaseClass.DebugAssert(NodeServerManager.User != null, "Why is node user null??");
                    LgBaseClass.DebugAssert(PlayerData.AccountData != null, "Why is Account Data null??");
                    if (PlayerData.AccountData == null)
                    {
                        LgBaseClass.LogError("tried to save too early??");
                        SwapState(null);
                        return;
                    }
                    
                    // AccountData is serialized when the save starts, not when it was requested,
                    // so one save covers every request counted so far.
                    NodeServerManager.User.SetSavedData(parentFsm.InstanceId, PlayerData.AccountData.Serialize());
                }

                /// <summary>
                /// Any RequestComplete delivered to this fsm ends the state; only a responded,
                /// non-error reply records _SaveIndex and broadcasts SaveComplete. A failure still
                /// moves to DelayState, which retries because the total stays greater than
                /// _LastSaveIndex.
                /// </summary>
                private void SaveComplete(LgFsmMessages.NodeServerManagerMessages.RequestComplete obj)
                {
                    if (obj.ServerResponded && !obj.Payload.IsError())
                    {
                        LgBaseClass.LogWarning("Success saving version: " + _SaveIndex);
                        parentFsm._LastSaveIndex = _SaveIndex;
                        BroadcastMessage(BbhFsmMessages.Server.SaveComplete.Create(parentFsm._LastSaveIndex));
                    }

                    SwapState(new DelayState());
                }
            }

            class DelayState : LgFsmState<SaveInBackgroundFsm>
            {
                public DelayState()
                {
                    //nothing
                }

                /// <summary>
                /// Waits BbhNodeServerSaveInterval from core params, 5 when unset, before
                /// FrameUpdate decides, which limits saves to one per interval.
                /// </summary>
                protected override void EnterState()
                {
                    base.EnterState();
                    DelayFrameUpdate(Core.GetParams().GetValue<float>("BbhNodeServerSaveInterval", 5.0f));
                }

                /// <summary>
                /// Pending requests start a save using the current total as its index; none left
                /// returns to the null state so RequestSave can start the next one.
                /// </summary>
                protected override void FrameUpdate()
                {
                    base.FrameUpdate();

                    if (parentFsm._TotalSavesRequested > parentFsm._LastSaveIndex)
                    {
                        SwapState(new SaveState(parentFsm._TotalSavesRequested));
                    }
                    else
                    {
                        SwapState(null);
                    }
                }
            }
        }
        #endregion

        #region Login
        /// <summary>
        /// Each call restarts the helper at ReadBuildInfoFileState and puts this fsm back into
        /// WaitForThirdPartyLoginState.
        /// </summary>
        public override void StartLogin()
        {
            if (_loginHelper == null)
            {
                _loginHelper = new LoginHelperFsm(this);
            }
            _loginHelper.StartLogin();
            SwapState(new WaitForThirdPartyLoginState());
        }

        public override string UserId
        {
            get { return _userId; }
        }

        /// <summary>
        /// Logs a warning on each read while the flag is set; the setter changes the static shared
        /// by all instances.
        /// </summary>
        public override bool DevFakeMobile
        {
            get
            {
                if (_devFakeMobile)
                {
                    LgBaseClass.LogWarning("Faking mobile login is set");
                }
                return _devFakeMobile;
            }
            set { _devFakeMobile = value; }
        }

        /// <summary>
        /// Only sets the flag; the helper's WaitForOkState polls it every frame update and
        /// continues to node-server login once it is true.
        /// </summary>
        private void ProceedToLoginToNodeServer()
        {
            _loginHelper.OkToNode = true;
        }

        /// <summary>
        /// One pending request: the fsm id to answer, optional parsed data, and the handler
        /// RunningState calls. Only VerifyGooglePlayPurchase passes data; every other caller passes
        /// null.
        /// </summary>
        private class CallbackPackage : LgBaseClass
        {
            public int _FsmCallback;
            public EndpointHandler _Handler;
            public LgJsonDictionary _Data;

            public CallbackPackage(int fsmCallback, LgJsonDictionary data, EndpointHandler handler)
            {
                _FsmCallback = fsmCallback;
                _Data = data;
                _Handler = handler;
            }
        }

        /// <summary>
        /// Typed view over buildinfo.txt; the getters read keys on demand, returning false and 0
        /// when absent.
        /// </summary>
        public class BuildFileContents : LgJsonDictionary
        {
            public BuildFileContents() {}

            public bool DeployToProduction { get { return GetValue<bool>("DeployToProduction", false); } }
            public double BuildRevision { get { return GetValue<double>("BuildRevision", 0); } }
        }

        private class BaseState : LgFsmState<BbhNodeServerManagerImpementation> {}

        /// <summary>
        /// Any LoginThirdPartyResponse moves on, whether or not Success is set; the failing login
        /// paths follow their broadcast with LoginFailedState, which raises a fatal error.
        /// </summary>
        private class WaitForThirdPartyLoginState : BaseState
        {
            protected override void EnterState()
            {
                base.EnterState();
                Bbh.DebugLoginStatus = "NsmTpLogin";
                AddMessageHandler<BbhFsmMessages.Server.LoginThirdPartyResponse>(ThirdPartyLoginHandler);
            }

            private void ThirdPartyLoginHandler(BbhFsmMessages.Server.LoginThirdPartyResponse obj)
            {
                SwapState(new WaitForOkLoginState());
            }
        }

        /// <summary>
        /// Polls _bClearedToLogin each frame update; once set it releases the helper through
        /// OkToNode and waits for the node-server result.
        /// </summary>
        private class WaitForOkLoginState : BaseState
        {
            protected override void EnterState()
            {
                base.EnterState();
                Bbh.DebugLoginStatus = "NsmWaitOkLogin";
                SetFrameUpdateHandler(CheckForOk);
                DelayFrameUpdate(1);
            }

            private void CheckForOk()
            {
                if(parentFsm._bClearedToLogin)
                {
                    parentFsm.ProceedToLoginToNodeServer();  
                    SwapState(new WaitForFinalLoginState());
                }
                else
                {
                    DelayFrameUpdate(1);
                }
            }
        }

        /// <summary>
        /// Only a successful response enters RunningState; a failure is logged and this state
        /// stays, so IsLoggedIn keeps returning false.
        /// </summary>
        private class WaitForFinalLoginState : BaseState
        {
            protected override void EnterState()
            {
                base.EnterState();
                Bbh.DebugLoginStatus = "NsmWfLogin";
                AddMessageHandler<BbhFsmMessages.Server.LoginNodeServerResponse>(NodeLoginHandler);
            }

            private void NodeLoginHandler(BbhFsmMessages.Server.LoginNodeServerResponse obj)
            {
                if(obj.Success)
                {
                    SwapState(new RunningState());
                }
                else
                {
                    LogError("Received failed response logging into the node server.");
                }
            }
        }

        /// <summary>
        /// The dispatcher for request replies, plus a watcher that copies the Facebook friend list
        /// to the server user whenever its size changes.
        /// </summary>
        private class RunningState : LgFsmState<BbhNodeServerManagerImpementation>
        {
            /// <summary>
            /// Friend count last written; starts at 0, so an empty list on the first report writes
            /// nothing.
            /// </summary>
            int _prevCount;

            /// <summary>
            /// Sets the API server as the relay base for relative HttpManager requests, then writes
            /// the Facebook first and last names to the server user when a Facebook session with an
            /// id exists.
            /// </summary>
            protected override void EnterState()
            {
                Bbh.DebugLoginStatus = "NsmRunning";

                // In the running state we want to constantly get messages from the server (so we don't have to request them?)
                AddMessageHandler<LgFsmMessages.NodeServerManagerMessages.RequestComplete>(RequestHandler);
                AddMessageHandler<GetFriendsWithAppResult>(FriendHandler);

                // we want to plug our game server URL into the http manager for relative endpoint support
                HttpManager.SetRelayRequestServer(NodeServerManager.GetApiServer());

                // if we are logged in, set our facebook ID and name
                if(LgFacebookManager.ILgFacebookManager.FacebookManager.IsLoggedIn() && !string.IsNullOrEmpty(LgFacebookManager.ILgFacebookManager.FacebookManager.Me.Id))
                {
                    Bbh.Server.SetUserField(parentFsm.InstanceId, "firstName", LgFacebookManager.ILgFacebookManager.FacebookManager.Me.FirstName);
                    Bbh.Server.SetUserField(parentFsm.InstanceId, "lastName", LgFacebookManager.ILgFacebookManager.FacebookManager.Me.LastName);
                }
            }

            /// <summary>
            /// Ignores reports that carry a Reason. Example: counts arriving as 0, 12, 12, 15 write
            /// the list twice, at 12 and at 15, and track an AddedFriend event each time because
            /// the count is above zero.
            /// </summary>
            private void FriendHandler(GetFriendsWithAppResult obj)
            {
                if(string.IsNullOrEmpty(obj.Reason))
                {
                    if(obj.FBIds.Count != _prevCount)
                    {
                        _prevCount = obj.FBIds.Count;
                        // friend list updated, store this in server user
                        Bbh.Server.SetUserField(parentFsm.InstanceId, "friends", obj.FBIds.Serialize());

                        if(obj.FBIds.Count > 0)
                        {
                            Dictionary<string,object> objs = new Dictionary<string, object>();
                            objs.Add("FriendCount", obj.FBIds.Count);
                            Bbh.Metrics.TrackFacebookEvent("AddedFriend", null);
                        }
                    }
                }
            }

            /// <summary>
            /// Looks up the request id, runs the handler, then removes the entry, so each reply is
            /// handled at most once. Replies with no registered id only produce a logged error.
            /// </summary>
            private void RequestHandler(LgFsmMessages.NodeServerManagerMessages.RequestComplete obj)
            {
                CallbackPackage package;

                if(parentFsm._RequestCallbacks.TryGetValue(obj.RequestId, out package))
                {
                    LgBaseClass.DebugAssert(package._Handler != null, "Handler shouldnt be null: " + obj.Url);
                    package._Handler(obj, package);
                    parentFsm._RequestCallbacks.Remove(obj.RequestId);
                }
                else
                {
                    LgBaseClass.LogError("Request not mapped to a handler: " + obj.Url);
                }
            }
        }

        /// <summary>
        /// Runs every currency operation one at a time. Work states wait in _queuedStates;
        /// IdleState starts the oldest on a frame update, and each work state ends through
        /// SwapStateNext, which starts the next queued state directly or, when none is left,
        /// broadcasts CurrencySynchedResponse with the cached balances, marks the first sync done
        /// and returns to IdleState.
        /// </summary>
        class CurrencyFsm : LgPersistentFsm
        {
            /// <summary>
            /// The manager; nested states reach it as parentFsm.parentFsm because their own
            /// parentFsm is this CurrencyFsm.
            /// </summary>
            BbhNodeServerManagerImpementation parentFsm;
            /// <summary>
            /// FIFO of states waiting to run; index 0 is next.
            /// </summary>
            List<BaseState> _queuedStates;

            /// <summary>
            /// Set by the first SwapStateNext that finds the queue empty; never cleared.
            /// </summary>
            bool _bDidInitialSynch;

            public CurrencyFsm(BbhNodeServerManagerImpementation parent) : base(null)
            {
                this.parentFsm = parent;
                _queuedStates = new List<BaseState>();
                parentFsm._Jugs = -1;
                parentFsm._Cash = -1;
                _bDidInitialSynch = false;

                SwapState(new InitState());
            }

            public bool IsSynched()
            {
                return _bDidInitialSynch;
            }

            /// <summary>
            /// Dedupes only against the last entry. Example: a queue of [Synch] stays [Synch] on a
            /// second call, but [Synch, Modify] becomes [Synch, Modify, Synch] so the balances are
            /// reread after the change.
            /// </summary>
            public void SynchCurrency()
            {
                if (_queuedStates.Count == 0 || _queuedStates[_queuedStates.Count - 1].GetType() != typeof(SynchCurrenciesState))
                {
                    _queuedStates.Add(new SynchCurrenciesState());
                }
            }

            /// <summary>
            /// Always appended, so repeated changes each produce their own server request in call
            /// order.
            /// </summary>
            public void ModifyCurrency(int fsmCallback, string currency, int changeAmount, IBbhNodeServerManager.CurrencyGainReason reason, string message, bool SetSeenFlag)
            {
                _queuedStates.Add(new ModifyCurrencyState(fsmCallback, currency, changeAmount, reason, message, SetSeenFlag));
            }

            /// <summary>
            /// Same mapping as the manager's static EndpointErrorCodes, except unknown codes return
            /// the default text without logging and params come through the parent's Core.
            /// </summary>
            private string EndpointErrorCodes(int code)
            {
                string ret = parentFsm.Core.GetParams().GetValue<string>("EndpointErrorsDefault", "Unable to communicate with server.");

                switch (code)
                {
                    case 104:
                        ret = parentFsm.Core.GetParams().GetValue<string>("EndpointErrorsUser", "Client is unable to correctly communicate with the server. Error Code 104.");
                        break;
                    case 105:
                        ret = parentFsm.Core.GetParams().GetValue<string>("EndpointErrorServer", "Server was unable to process your request. Error Code 105.");
                        break;
		            case 106:
			            ret = parentFsm.Core.GetParams().GetValue<string>("EndpointErrorsCurrencyDesync", "Currency value does not match the server. Error Code 106.");
                        break;
                }

                return ret;
            }

            /// <summary>
            /// False with a null error when the server never answered; otherwise amount is the
            /// "currency" field, -1 if missing, read before the error check so an error reply can
            /// still report the server's balance. Example: a non-error payload {"currency":40}
            /// returns true with amount 40.
            /// </summary>
            private bool ProcessCurrencyReply(LgFsmMessages.NodeServerManagerMessages.RequestComplete obj, out int amount, out string error)
            {
                bool success = true;
                error = null;
                amount = -1;

                if (!obj.ServerResponded)
                {
                    success = false;
                    return success;
                }

                var payload = obj.Payload;
                amount = payload.GetValue<int>("currency", -1);
                if (payload.IsError())
                {
                    var errorJson = LgJsonDictionary.CreateFromJsonString<LgJsonDictionary>(obj.Payload.GetError().Data);
                    int code = errorJson.GetValue<int>("code", -1);
                    error = EndpointErrorCodes(code);
                    success = false;
                }

                return success;
            }

            class BaseState : LgFsmState<CurrencyFsm>
            {
                /// <summary>
                /// Every finished work state must call this to keep the queue moving; without it
                /// the fsm would stay in a finished state and later queued work would never start.
                /// </summary>
                public void SwapStateNext()
                {
                    if (parentFsm._queuedStates.Count == 0)
                    {
                        // Broadcast from the cached values, which still hold -1 for a balance
                        // never read from the server.
                        BroadcastMessage(BbhFsmMessages.Server.CurrencySynchedResponse.Create(parentFsm.parentFsm._Jugs, parentFsm.parentFsm._Cash));
                        parentFsm._bDidInitialSynch = true;
                        SwapState(new IdleState());
                    }
                    else
                    {
                        BaseState state = parentFsm._queuedStates[0];
                        parentFsm._queuedStates.RemoveAt(0);
                        SwapState(state);
                    }
                }
            }

            /// <summary>
            /// Moves straight to IdleState so the queue is polled from the first frame.
            /// </summary>
            class InitState : BaseState
            {
                protected override void EnterState()
                {
                    base.EnterState();
                    SwapState(new IdleState());
                }
            }

            /// <summary>
            /// Pulls one queued state per frame update; later ones are chained by SwapStateNext
            /// without waiting.
            /// </summary>
            class IdleState : BaseState
            {
                protected override void FrameUpdate()
                {
                    base.FrameUpdate();

                    if(parentFsm._queuedStates.Count > 0)
                    {
                        BaseState state = parentFsm._queuedStates[0];
                        parentFsm._queuedStates.RemoveAt(0);
                        SwapState(state);
                    }
                }
            }

            /// <summary>
            /// Reads jugs then cash, one request at a time, allowing one retry of the whole pair
            /// before a fatal error.
            /// </summary>
            class SynchCurrenciesState : BaseState
            {
                /// <summary>
                /// Holds the id of whichever request is outstanding, jugs first and then cash.
                /// </summary>
                int _reqId;
                /// <summary>
                /// Survives a retry because HandleFail re-enters this same instance; the
                /// constructor zeroes it only once.
                /// </summary>
                int fails;

                public SynchCurrenciesState()
                {
                    fails = 0;
                }
                
                protected override void EnterState()
                {
                    base.EnterState();
                    // Replies to other requests reach this fsm as well, so both handlers compare
                    // RequestId against _reqId and ignore the rest.
                    AddMessageHandler<LgFsmMessages.NodeServerManagerMessages.RequestComplete>(JugsResponseHandler);
                    _reqId = NodeServerManager.DoPostRequest(parentFsm.InstanceId, "/currency/jugs/get", null);
                }

                private void JugsResponseHandler(LgFsmMessages.NodeServerManagerMessages.RequestComplete obj)
                {
                    if (obj.RequestId == _reqId)
                    {
                        int jugs;
                        string error;
                        if(parentFsm.ProcessCurrencyReply(obj, out jugs,out  error))
                        {
                            parentFsm.parentFsm._Jugs = jugs;

                            // Adds CashResponseHandler, with the second argument true, before
                            // posting the cash request, so the reply carrying the new _reqId is
                            // handled there; the jugs handler no longer matches that id.
                            AddMessageHandler<LgFsmMessages.NodeServerManagerMessages.RequestComplete>(CashResponseHandler, true);
                            _reqId = NodeServerManager.DoPostRequest(parentFsm.InstanceId, "/currency/cash/get", null);
                        }
                        else
                        {
                            HandleFail(error);
                        }
                    }
                    // ignore message responses for other requests, other states may end up sending them.
                }

                private void CashResponseHandler(LgFsmMessages.NodeServerManagerMessages.RequestComplete obj)
                {
                    if (obj.RequestId == _reqId)
                    {
                        int cash;
                        string error;
                        if (parentFsm.ProcessCurrencyReply(obj, out cash, out error))
                        {
                            parentFsm.parentFsm._Cash = cash;
                            SwapStateNext();
                        }
                        else
                        {
                            HandleFail(error);
                        }
                    }
                    // ignore message responses for other requests, other states may end up sending them.
                }

                /// <summary>
                /// The first failure re-enters this instance, rerunning EnterState from the jugs
                /// request; the second goes to FatalErrorState. Example: jugs fails, retry, jugs
                /// succeeds, cash fails: fails is already 1, so the error is fatal.
                /// </summary>
                private void HandleFail(string error)
                {
                    if (fails == 0)
                    {
                        LogWarning("first fail doing currency synch, trying again: " + error);
                        fails++;

                        // try again
                        SwapState(this);
                    }
                    else
                    {
                        LogWarning("second fail doing currency synch, erroring out: " + error);
                        SwapState(new FatalErrorState(error));
                    }
                }
            }

            /// <summary>
            /// Hands the message to Bbh.FatalError and stays; queued states are no longer
            /// processed.
            /// </summary>
            class FatalErrorState : BaseState
            {
                string _Error;
                public FatalErrorState(string error)
                {
                    _Error = error;
                }

                protected override void EnterState()
                {
                    base.EnterState();
                    Bbh.FatalError(_Error);
                }
            }

            /// <summary>
            /// Posts one add or spend with the client's cached balance, retries once, and ends by
            /// storing the server's balance.
            /// </summary>
            class ModifyCurrencyState : BaseState
            {
                /// <summary>
                /// Passed as the request timeout to DoPostRequest for both endpoints.
                /// </summary>
                const float TIMEOUT = 30.0f;
                string _currencyName;
                string _message;
                int _amount;
                int _callbackId;
                int _reqid;
                IBbhNodeServerManager.CurrencyGainReason _reason;
                bool _seen;
                /// <summary>
                /// Recorded in EnterState so the reply handler knows which direction was sent.
                /// </summary>
                bool bAddingCurrency;

                /// <summary>
                /// Counts retries that are not balance corrections; any error once it is above zero
                /// is fatal.
                /// </summary>
                int _Fails;

                public ModifyCurrencyState(int fsmCallback, string currency, int changeAmount, IBbhNodeServerManager.CurrencyGainReason reason, string message, bool SetSeenFlag)
                {
                    _currencyName = currency;
                    _message = message;
                    _amount = changeAmount;
                    _reason = reason;
                    _callbackId = fsmCallback;
                    _seen = SetSeenFlag;
                    _Fails = 0;
                }

                /// <summary>
                /// Case-insensitive; an unknown name asserts in debug builds and reports 0.
                /// </summary>
                private int GetCurrent(string currency)
                {
                    int cur = 0;
                    if (currency.ToLower() == "jugs")
                    {
                        cur = parentFsm.parentFsm._Jugs;
                    }
                    else if (currency.ToLower() == "cash")
                    {
                        cur = parentFsm.parentFsm._Cash;
                    }
                    else
                    {
                        LgBaseClass.DebugAssert(false, "unknown currency: " + currency);
                    }

                    return cur;
                }

                /// <summary>
                /// Case-insensitive like GetCurrent; an unknown name asserts and changes nothing.
                /// </summary>
                private void SetCurrent(string currency, int amount)
                {
                    if (currency.ToLower() == "jugs")
                    {
                        parentFsm.parentFsm._Jugs = amount;
                    }
                    else if (currency.ToLower() == "cash")
                    {
                        parentFsm.parentFsm._Cash = amount;
                    }
                    else
                    {
                        LgBaseClass.DebugAssert(false, "unknown currency: " + currency);
                    }
                }

                /// <summary>
                /// Sends the cached balance as currentAmount so the server can compare it with its
                /// own. Example: AddCash(+10) with cash cached at 50 posts currentAmount 50,
                /// reason, message, seen and amount 10 to /currency/cash/add; SpendJugs(3) holds -3
                /// and posts amount 3 to /currency/jugs/spend.
                /// </summary>
                protected override void EnterState()
                {
                    base.EnterState();
                    AddMessageHandler<LgFsmMessages.NodeServerManagerMessages.RequestComplete>(ResponseHandler);

                    var args = new Dictionary<string, object>();
                    args.Add("currentAmount", GetCurrent(_currencyName));
                    args.Add("reason", (int)_reason);
                    args.Add("message", _message);
                    args.Add("seen", _seen);
                    // Zero is not positive, so a zero change would take the spend branch with
                    // amount 0; the public methods assert a positive count.
                    if(_amount > 0)
                    {
                        args.Add("amount", _amount);
                        bAddingCurrency = true;
                        _reqid = NodeServerManager.DoPostRequest(parentFsm.InstanceId, "/currency/" + _currencyName + "/add", args, false, TIMEOUT);
                    }
                    else
                    {
                        args.Add("amount", -_amount);
                        bAddingCurrency = false;
                        _reqid = NodeServerManager.DoPostRequest(parentFsm.InstanceId, "/currency/" + _currencyName + "/spend", args, false, TIMEOUT);
                    }
                }

                /// <summary>
                /// Outcomes for the matching reply: no server answer is fatal, and so is an error
                /// after one retry. Code 106 on an add stores the server's balance and reruns
                /// without counting a failure, so the next attempt sends a matching currentAmount.
                /// Any other first error, including 106 on a spend, counts one failure and reruns
                /// with the same cached balance. Success stores the server balance and moves on.
                /// </summary>
                private void ResponseHandler(LgFsmMessages.NodeServerManagerMessages.RequestComplete obj)
                {
                    if(obj.RequestId == _reqid)
                    {
                        if(!obj.ServerResponded)
                        {
                            SwapState(new FatalErrorState(obj.ErrorMessage));
                        }
                        else
                        {
                            var payload = obj.Payload;
                            // Read before the error check so a 106 reply can still supply the
                            // server's balance.
                            int cur = payload.GetValue<int>("currency", -1);
                            if(payload.IsError())
                            {
                                var errorJson = LgJsonDictionary.CreateFromJsonString<LgJsonDictionary>(obj.Payload.GetError().Data);
                                int code = errorJson.GetValue<int>("code", -1);
                                string error = parentFsm.EndpointErrorCodes(code);

                                if(_Fails > 0)
                                {
                                    SwapState(new FatalErrorState(obj.ErrorMessage));
                                }
                                else if(bAddingCurrency && code == 106)
                                {
                                    // SwapState(this) reruns EnterState, which rebuilds the
                                    // arguments from the corrected balance.
                                    SetCurrent(this._currencyName, cur);
                                    SwapState(this);
                                }
                                else
                                {
                                    ++_Fails;
                                    SwapState(this);
                                }
                            }
                            else
                            {
                                // Example: SpendCash(5) that succeeds broadcasts
                                // CurrencyModifyResponse(0, -5); the signed change goes in the
                                // slot matching the currency and the other stays 0.
                                int jugs = 0;
                                int cash = 0;
                                SetCurrent(_currencyName, cur);
                                if (_currencyName.ToLower() == "jugs")
                                {
                                    jugs = _amount;
                                }
                                else if (_currencyName.ToLower() == "cash")
                                {
                                    cash = _amount;
                                }
                                BroadcastMessage(BbhFsmMessages.Server.CurrencyModifyResponse.Create(jugs,cash));
                                SwapStateNext();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Self-destructing two-step query: asks the Facebook manager for friends who use the app,
        /// then posts their ids to the leaderboard friends endpoint and replies to the caller once.
        /// </summary>
        class GetFriendsFsm : LgFsm
        {
            int _callbackid;
            int _limit;
            string _lid;

            public GetFriendsFsm(int callbackid, string leaderboardName, int retlimit)
            {
                _callbackid = callbackid;
                _lid = leaderboardName;
                _limit = retlimit;

                SwapState(new GetFriendsFromFBState());
            }

            class BaseState : LgFsmState<GetFriendsFsm> 
            {
            }

            class GetFriendsFromFBState : BaseState
            {
                /// <summary>
                /// Set when the friend lookup fails, so ExitState destroys the fsm after
                /// SwapState(null) has left this state.
                /// </summary>
                bool _destroy;

                public GetFriendsFromFBState()
                {
                    // do nothing
                }

                protected override void EnterState()
                {
                    base.EnterState();
                    AddMessageHandler<LgFacebookManager.LgFacebookManagerMessages.GetFriendsWithAppResult>(FriendHandler);
                    LgFacebookManager.ILgFacebookManager.FacebookManager.GetFriendListWithinApp();
                }

                /// <summary>
                /// A missing id list ends with a LeaderboardFriendResponse carrying only the
                /// Facebook Reason; any list, even an empty one, goes on to the server query.
                /// </summary>
                private void FriendHandler(GetFriendsWithAppResult obj)
                {
                    if(!obj.FBIds.IsNull())
                    {
                        SwapState(new GetLeaderboardsState(obj.FBIds));
                    }
                    else
                    {
                        BbhFsmMessages.Server.LeaderboardFriendResponse m = BbhFsmMessages.Server.LeaderboardFriendResponse.CreateEmpty();
                        m.ErrorMessage = obj.Reason;
                        SendMessage(m, parentFsm._callbackid);
                        SwapState(null);
                        _destroy = true;
                    }
                }

                protected override void ExitState()
                {
                    base.ExitState();
                    if(_destroy)
                    {
                        parentFsm.DestroySafe();
                    }
                }
            }

            /// <summary>
            /// The request id is not kept, so the first RequestComplete delivered to this fsm is
            /// treated as the reply.
            /// </summary>
            class GetLeaderboardsState : BaseState
            {
                LgJsonArray<string> fbids;
                
                public GetLeaderboardsState(LgJsonArray<string> ids)
                {
                    fbids = ids;
                }

                protected override void EnterState()
                {
                    base.EnterState();

                    var args = new Dictionary<string, object>();
                    // The ids travel as one serialized JSON string together with the limit.
                    args.Add("friends", fbids.Serialize());
                    args.Add("limit", parentFsm._limit);

                    AddMessageHandler<LgFsmMessages.NodeServerManagerMessages.RequestComplete>(ResponseHandler);
                    NodeServerManager.DoPostRequest(parentFsm.InstanceId, "/leaderboards/" + parentFsm._lid + "/friends", args);
                }

                /// <summary>
                /// Every path sends exactly one LeaderboardFriendResponse and then swaps to null,
                /// which runs ExitState and destroys the fsm. Error payloads get a code and
                /// EndpointErrorCodes text; no server answer gets a fixed message and no code.
                /// </summary>
                private void ResponseHandler(LgFsmMessages.NodeServerManagerMessages.RequestComplete obj)
                {
                    if(obj.ServerResponded)
                    {
                        var payload = obj.Payload;

                        if (payload.IsError())
                        {
                            var m = BbhFsmMessages.Server.LeaderboardFriendResponse.CreateEmpty();
                            var errorJson = LgJsonDictionary.CreateFromJsonString<LgJsonDictionary>(payload.GetError().Data);
                            int code = errorJson.GetValue<int>("code", -1);
                            m.ErrorMessage = BbhNodeServerManagerImpementation.EndpointErrorCodes(code);
                            m.ErrorCode = code;
                            SendMessage(m, parentFsm._callbackid);
                        }
                        else
                        {
                            var m = BbhFsmMessages.Server.LeaderboardFriendResponse.CreateEmpty();
                            m.Leaderboard = payload.GetNode<LgJsonArray<BbhFsmMessages.Server.LeaderboardEntry>>("result");
                            SendMessage(m, parentFsm._callbackid);
                        }
                    }
                    else
                    {
                        var m = BbhFsmMessages.Server.LeaderboardFriendResponse.CreateEmpty();
                        m.ErrorMessage = "Unable to talk to server.";
                        SendMessage(m, parentFsm._callbackid);
                    }

                    SwapState(null);
                }

                protected override void ExitState()
                {
                    base.ExitState();
                    parentFsm.DestroySafe();
                }
            }
        }

        /// <summary>
        /// Only Facebook carries a token; IOS and Android both log in with the machine id.
        /// </summary>
        private enum PlayfabAuthTokenSource : short
        {
            Facebook,
            IOS,
            Android,
        }

        /// <summary>
        /// Drives login: read buildinfo, pick servers and app id per platform, log into Facebook
        /// and/or PlayFab, broadcast LoginThirdPartyResponse, wait for OkToNode, init
        /// NodeServerManager, log into the node server, optionally migrate, and broadcast
        /// LoginNodeServerResponse. On mobile a first Facebook PlayFab login detours through the
        /// device account so one save can be kept, then logs in again with _performedStompOp set.
        /// Every failure ends in LoginFailedState.
        /// </summary>
        class LoginHelperFsm : LgFsm
        {
            string _facebookAppId;
            string _loginServer;
            string _apiServer;
            BbhNodeServerManagerImpementation _parent;
            bool _isMobile;
            /// <summary>
            /// Guards the device-account detour so the second Facebook PlayFab login goes straight
            /// to WaitForOkState.
            /// </summary>
            bool _performedStompOp;
            bool _isNewUser;
            /// <summary>
            /// Set after a Facebook login; null selects the paths that send no Facebook id.
            /// </summary>
            internal MeResult FacebookMe;
            /// <summary>
            /// Written by the manager once it is cleared to log in; WaitForOkState polls it.
            /// </summary>
            public bool OkToNode;

            /// <summary>
            /// PlayFab ids of the device account and of the Facebook account, kept across the
            /// detour so the server can move or purge data between them.
            /// </summary>
            string _machinePFId;
            string _facebookPFId;

            /// <summary>
            /// Saved data fetched for each id, parsed so WaitForAccountPromptState can compare
            /// profile counts.
            /// </summary>
            PlayerData.Account _fbAccount;
            PlayerData.Account _machineAccount;

            public LoginHelperFsm(BbhNodeServerManagerImpementation parent)
            {
                _parent = parent;
                OkToNode = false;
            }

            public void StartLogin()
            {
                SwapState(new ReadBuildInfoFileState());
            }

            /// <summary>
            /// Logs the name of every state entered, for tracing the login path.
            /// </summary>
            class BaseState : LgFsmState<LoginHelperFsm>
            {
                public BaseState()
                {
                }

                protected override void EnterState()
                {
                    base.EnterState();
                    LogWarning("In State: " + parentFsm.GetCurrentState<BaseState>());
                }
            }

            class ReadBuildInfoFileState : BaseState
            {
                public ReadBuildInfoFileState()
                {
                }

                protected override void EnterState()
                {
                    Bbh.DebugLoginStatus = "NodeServerManagerLogin_ReadBuildInfoFileState";

                    AddMessageHandler<LgFsmMessages.AssetManagerMessages.StreamingFileLoaded>(FileLoaded);
                    AssetManager.LoadStreamingAssetsFile("buildinfo.txt",false);
                }

                /// <summary>
                /// Other streaming files can arrive here too, so only names containing
                /// buildinfo.txt advance.
                /// </summary>
                private void FileLoaded(LgFsmMessages.AssetManagerMessages.StreamingFileLoaded obj)
                {
                    if(obj.Filename.Contains("buildinfo.txt"))
                    {
                        parentFsm._parent._BuildFileContents = LgJsonDictionary.CreateFromJsonString<BbhNodeServerManagerImpementation.BuildFileContents>(obj.Contents);
                        LogWarning("Parsed buildinfo: "+parentFsm._parent._BuildFileContents.Serialize());
                        SwapState(new StartLoginThirdPartyState());
                    }
                }
            }

            class StartLoginThirdPartyState : BaseState
            {
                public StartLoginThirdPartyState()
                {
                }

                /// <summary>
                /// Clears the detour flag, works out _isMobile, fills in the production app id and
                /// login server with no API server, then branches. Dev fake mobile is checked
                /// first, so it wins over the editor check and routes to the iOS flow with dev
                /// servers and _bIsProduction false.
                /// </summary>
                protected override void EnterState()
                {
                    base.EnterState();
                    Bbh.DebugLoginStatus = "NodeServerManagerLogin_StartLoginThirdPartyState";

                    parentFsm._performedStompOp = false;
                    parentFsm._isMobile = _devFakeMobile || IsIos() || IsAndroid();

                    parentFsm._facebookAppId = Core.GetParams().GetValue<string>("BbhFacebookProductionAppId");
                    parentFsm._apiServer = null;
                    parentFsm._loginServer = Core.GetParams().GetValue<string>("BbhFacebookProductionLoginServer");

                    // if we are in dev server state, the fake mobile mode counts as dev
                    if(Bbh.Server.DevFakeMobile)
                    {
                        parentFsm._loginServer = Core.GetParams().GetValue<string>("BbhFacebookDevLoginServer");
                        parentFsm._apiServer = Core.GetParams().GetValue<string>("BbhFacebookDevApiServer");
                        parentFsm._facebookAppId = Core.GetParams().GetValue<string>("BbhDevFacebookAppId");
                        parentFsm._parent._bIsProduction = false;
                        SwapState(new IOSLoginFlowState()); 
                    }
                    else if(IsEditor())
                    {
                        SwapState(new StartEditorLoginState());
                    }
                    else if(IsWeb() || IsWebGL())
                    {
                        SwapState(new StartWebLoginState());
                    }
                    else if(IsIos() || IsAndroid())
                    {
                        SwapState(new StartMobileLoginState());
                    }
                    else
                    {
                        // idk how to login here yet
                        LgBaseClass.DebugAssert(false, "Unknown/Unhandled case for logging in, need to support whatever platform this is");
                    }
                }
            }

            class StartEditorLoginState : BaseState
            {
                public StartEditorLoginState()
                {
                }

                /// <summary>
                /// Applies the static overrides, then sets _bIsProduction by comparing the chosen
                /// app id with a fixed production id string; any other id counts as non-production,
                /// which later selects the dev PlayFab title.
                /// </summary>
                protected override void EnterState()
                {
                    base.EnterState();
                    Bbh.DebugLoginStatus = "NodeServerManagerLogin_StartEditorLoginState";

                    // pre-emptively set this, we will parse this below.
                    if(!string.IsNullOrEmpty(BbhNodeServerManagerImpementation.LOGIN_SERVER_OVERRIDE))
                    {
                        parentFsm._loginServer = LOGIN_SERVER_OVERRIDE;
                    }

                    if(!string.IsNullOrEmpty(BbhNodeServerManagerImpementation.API_SERVER_OVERRIDE))
                    {
                        parentFsm._apiServer = API_SERVER_OVERRIDE;    
                    }

                    if(!string.IsNullOrEmpty(BbhNodeServerManagerImpementation.FACEBOOK_APPID_OVERRIDE))
                    {
                        parentFsm._facebookAppId = FACEBOOK_APPID_OVERRIDE;
                    }

                    // ok, now see if someone has selected production app id
                    if (parentFsm._facebookAppId == "YOUR_FACEBOOK_PRODUCTION_APP_ID")
                    {
                        // if we have pressed production button, set that so the node server manager can login
                        parentFsm._parent._bIsProduction = true;
                    }
                    else
                    {
                        // otherwise, we are not ready for production..
                        parentFsm._parent._bIsProduction = false;
                    }

                    SwapState(new InitializeFacebookState());
                }
            }

            class StartWebLoginState : BaseState
            {
                public StartWebLoginState()
                {
                }

                protected override void EnterState()
                {
                    base.EnterState();
                    Bbh.DebugLoginStatus = "NodeServerManagerLogin_StartWebLoginState";

                    // this is JS we call to get back what url we are hosted at.
                    WebplayerManager.InjectJavascript("function LgFbGetLocation(recId) { LgSendMessageToCore(''+window.location+window.location.search, recId); }");
                    AddMessageHandler<LgFsmMessages.WebplayerManagerMessages.RequestComplete>(GetWindowLocationHandler);

                    // The injected function sends the page location back to this fsm's instance
                    // id, where it arrives as a WebplayerManager RequestComplete.
                    WebplayerManager.CallJavascriptWithCallback("LgFbGetLocation", parentFsm.InstanceId);
                }

                private void GetWindowLocationHandler(LgFsmMessages.WebplayerManagerMessages.RequestComplete obj)
                {
                    // We are hosted on one of several servers, whether thats dev or production is important.  It dictates which application
                    // key we will login the the node server using.
                    parentFsm._parent._bIsProduction = false;
                    LogError("window.location set to: " + obj.Result);
                    // The first matching substring wins and fixes app id, servers and production
                    // flag. No match only asserts, leaving the production app id and login server
                    // from StartLoginThirdPartyState with _bIsProduction false.
                    if (obj.Result.Contains("YOUR_FACEBOOK_DEV_APP_ID")) 
                    {
                        parentFsm._facebookAppId = "YOUR_FACEBOOK_DEV_APP_ID";
                        parentFsm._apiServer = parentFsm.Core.GetParams().GetValue<string>("BbhFacebookDevApiServer");
                        parentFsm._loginServer = parentFsm.Core.GetParams().GetValue<string>("BbhFacebookDevLoginServer");
                    } 
                    else  if (obj.Result.Contains("YOUR_FACEBOOK_PRODUCTION_APP_ID")) 
                    {
                        parentFsm._facebookAppId = "YOUR_FACEBOOK_PRODUCTION_APP_ID";
                        parentFsm._parent._bIsProduction = true;
                        parentFsm._apiServer = null;
                        parentFsm._loginServer = parentFsm.Core.GetParams().GetValue<string>("BbhFacebookProductionLoginServer");
                    }
                    else  if (obj.Result.Contains("YOUR_FACEBOOK_ALT_DEV_APP_ID"))
                    {
                        parentFsm._facebookAppId = "YOUR_FACEBOOK_ALT_DEV_APP_ID";

                        LgBaseClass.DebugAssert(false,"Jordan you need to set these..");
                        parentFsm._apiServer = parentFsm.Core.GetParams().GetValue<string>("BbhFacebookJordanDevApiServer");
                        parentFsm._loginServer = parentFsm.Core.GetParams().GetValue<string>("BbhFacebookJordanDevLoginServer");
                    }
                    else
                    {
                        LgBaseClass.DebugAssert(false, "Unable to figure out our Facebook context from: " + obj.Result);
                    }

			        parentFsm._parent._HostedLocation = obj.Result;
	                // Defaults to "Facebook" and is lowercased, so any value containing facebook
	                // in any case continues to Facebook init; anything else broadcasts a failed
	                // LoginThirdPartyResponse and ends in LoginFailedState.
	                string unityPlatform = parentFsm.Core.GetParams().GetValue<string>("WebPlatform", "Facebook").ToLower();
			        if(unityPlatform.Contains("facebook"))
			        {
				        SwapState(new InitializeFacebookState());
                    }
                    else
				    {
					    // without error checking here, you better be sure you typed your platform in right.
					    LgBaseClass.DebugAssert(false, "Unknown/Unhandled web platform: " + unityPlatform);
					    BbhFsmMessages.Server.LoginThirdPartyResponse m = BbhFsmMessages.Server.LoginThirdPartyResponse.Create();
                        m.Success = false;
                        m.ErrorMessage = "Failed to find web platform!";
                        BroadcastMessage(m);
                        SwapState(new LoginFailedState("Failed to contact server, please reload the game.", "Internal Game Error: unknown platform - " + unityPlatform));
				    }
                }
            }

        	class StartMobileLoginState : BaseState
            {
                public StartMobileLoginState()
                {
                }

                /// <summary>
                /// Loads buildinfo.txt again and decides production from its text.
                /// </summary>
                protected override void EnterState()
                {
                    base.EnterState();
                    Bbh.DebugLoginStatus = "NodeServerManagerLogin_StartMobileLoginState";

                    AssetManager.LoadStreamingAssetsFile("buildinfo.txt",false);
                    AddMessageHandler<LgFsmMessages.AssetManagerMessages.StreamingFileLoaded>(Handler);                    
                }

                /// <summary>
                /// Parses the text without JSON: strips brackets and braces, splits on commas and
                /// looks for a piece containing DeployToProduction whose lowercase form contains
                /// true. Example: {"DeployToProduction":true,"BuildRevision":12} splits into
                /// "DeployToProduction":true and "BuildRevision":12, so production is chosen. The
                /// key match is case-sensitive; only the value check is not.
                /// </summary>
                private void Handler(LgFsmMessages.AssetManagerMessages.StreamingFileLoaded obj)
                {
                    LgTxtFileReader tr = new LgTxtFileReader();
                    string s = obj.Contents;
                    
                    bool DTP = false;
                    bool DTP1 = false;

                    LogError("buildinfo : " + s);

                    if(s != null)
                    {
                        s = s.Replace("[", string.Empty);
                        s = s.Replace("{", string.Empty);
                        s = s.Replace("]", string.Empty);
                        s = s.Replace("}", string.Empty);

                        string[] tempStr = s.Split(char.Parse(","));

                        LogError("MobileBuildSettings has : "+tempStr.Length);
                        for(int i = 0; i < tempStr.Length; i++)
                        {
                            if(tempStr[i].Contains("DeployToProduction"))
                            {
                                string buildString = tempStr[i].ToLower();
                                if(buildString.Contains("true"))
                                {
                                    DTP = true;
                                }
                            }
                        }
                    }

                    // Anything but iOS or Android leaves the fsm here with no transition.
                    if(IsIos() || IsAndroid())
                    {
                        if(DTP || DTP1)
                        {
                            parentFsm._facebookAppId = "YOUR_FACEBOOK_PRODUCTION_APP_ID";
                            parentFsm._apiServer = parentFsm.Core.GetParams().GetValue<string>("BbhFacebookProductionApiServer");
                            parentFsm._loginServer = parentFsm.Core.GetParams().GetValue<string>("BbhFacebookProductionLoginServer");
                            parentFsm._parent._bIsProduction = true;
                        }
                        else
                        {
                            parentFsm._facebookAppId = "YOUR_FACEBOOK_DEV_APP_ID";
                            parentFsm._apiServer = parentFsm.Core.GetParams().GetValue<string>("BbhFacebookDevApiServer");
                            parentFsm._loginServer = parentFsm.Core.GetParams().GetValue<string>("BbhFacebookDevLoginServer");
                            parentFsm._parent._bIsProduction = false;
                        }

                        // Android is checked first, then iOS.
                        if(IsAndroid())SwapState(new AndroidLoginFlowState());
                        else if(IsIos())SwapState(new IOSLoginFlowState());
                    }
                }
            }

            class IOSLoginFlowState : BaseState
            {
                public IOSLoginFlowState()
                {

                }

                /// <summary>
                /// Goes through Facebook if the player logged into Facebook before or is still to
                /// be prompted; otherwise logs into PlayFab with the machine id.
                /// </summary>
                protected override void EnterState()
                {
                    base.EnterState();

                    Bbh.DebugLoginStatus = "NodeServerManagerLogin_IOSLoginFlowState";
                    if (Bbh.Server.HasLoggedIntoFacebook() || Bbh.Server.ShouldPromptFacebookLogin())
                    {
                        SwapState(new InitializeFacebookState());
                    }
                    else
                    {
                        SwapState(new LoginToPlayfabState(PlayfabAuthTokenSource.IOS));
                    }
                }
            }

        	class AndroidLoginFlowState : BaseState
            {
                public AndroidLoginFlowState()
                {
                }
     
                /// <summary>
                /// Same decision as the iOS flow, tagging the machine-id login as Android.
                /// </summary>
                protected override void EnterState()
                {
                    base.EnterState();

                    Bbh.DebugLoginStatus = "NodeServerManagerLogin_AndroidLoginFlowState";
                    if (Bbh.Server.HasLoggedIntoFacebook() || Bbh.Server.ShouldPromptFacebookLogin())
                    {
                        SwapState(new InitializeFacebookState());
                    }
                    else
                    {
                        SwapState(new LoginToPlayfabState(PlayfabAuthTokenSource.Android));
                    }
                }
            }

            class InitializeFacebookState : BaseState
            {
                public InitializeFacebookState()
                {
                }

                /// <summary>
                /// Initializes the Facebook manager with the chosen app id; the reply comes back as
                /// InitializationComplete.
                /// </summary>
                protected override void EnterState()
                {
                    base.EnterState();

                    Bbh.DebugLoginStatus = "NodeServerManagerLogin_InitializeFacebookState";
                    AddMessageHandler<LgFsmMessages.FacebookMessages.InitializationComplete>(InitHandler);
                    LgBaseClass.DebugAssert(parentFsm._facebookAppId != null, "Facebook apid undefined!?");
                    LgFacebookManager.ILgFacebookManager.FacebookManager.InitFacebook(parentFsm._facebookAppId, true, true, true, true, null);
                }

                private void InitHandler(LgFsmMessages.FacebookMessages.InitializationComplete obj)
                {
                    if(obj.FacebookResponded)
                    {
                        // Mobile players still flagged for a prompt see the login popup first;
                        // everyone else goes straight to the Facebook login.
                        if(parentFsm._isMobile && parentFsm._parent.ShouldPromptFacebookLogin())
                        {
                            SwapState(new MobileFacebookPromptState());
                        }
                        else
                        {
                            SwapState(new LoginToFacebookState());
                        }
                    }
                    else
                    {
                        BbhFsmMessages.Server.LoginThirdPartyResponse m = BbhFsmMessages.Server.LoginThirdPartyResponse.Create();
                        m.Success = false;
                        m.ErrorMessage = "Failed to initialize Facebook";
                        BroadcastMessage(m);
                        SwapState(new LoginFailedState("Failed to contact server, please reload the game.", "No reply from Facebook. Could not initialize."));
                    }
                }
            }

            class MobileFacebookPromptState : BaseState
            {
                public MobileFacebookPromptState()
                {
                }

                /// <summary>
                /// Shows a LOGIN/LATER popup and waits for it to close.
                /// </summary>
                protected override void EnterState()
                {
                    base.EnterState();

                    string title = "Facebook Login";
                    string msg = "Log into Facebook to play with friends and on multiple devices!";

                    var fsm = BbhCharacterPopupFsm.Create(CharacterType.Ranger01, title, msg, "LOGIN", "LATER", 0.25f);
                    AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(ScreenClosed);
                }

                private void ScreenClosed(BbhFsmMessages.Gui.ScreenClosed m)
                {
                    // Only the popup's own close counts; Cancelled means LATER and leads to a
                    // second, confirming prompt.
                    if(m.ScreenName == LgObject.GetDefaultName<BbhCharacterPopupFsm>())
                    {
                        // in this context, cancel means they said later..
                        if(m.Cancelled)
                        {
                            SwapState(new PromptForFacebookState());
                        }
                        else
                        {
                            SwapState(new LoginToFacebookState());
                        }
                    }
                }
            }

            class LoginToFacebookState : BaseState
            {
                public LoginToFacebookState()
                {   
                }

                /// <summary>
                /// Requests the scopes in BbhFacebookDefaultScope, empty when unset.
                /// </summary>
                protected override void EnterState()
                {
                    base.EnterState();

                    Bbh.DebugLoginStatus = "NodeServerManagerLogin_LoginToFacebookState";
                    string scopes = Core.GetParams().GetValue<string>("BbhFacebookDefaultScope", string.Empty);
                    AddMessageHandler<LoginComplete>(LoginHandler);
                    LgFacebookManager.ILgFacebookManager.FacebookManager.Login(scopes);
                }

                /// <summary>
                /// Success clears the prompt flag, records the Facebook login, keeps the user with
                /// token and expiry in FacebookMe and logs into PlayFab with the token. A cancel on
                /// mobile goes to the confirming prompt. A Reason mentioning both "different" and
                /// "user" logs out and retries in a fresh state. Anything else is tracked as a
                /// metrics error and ends in LoginFailedState.
                /// </summary>
                private void LoginHandler(LoginComplete obj)
                {
                    if (obj.IsLoggedIn)
                    {
                        Bbh.Server.SetShouldPromptFacebookLogin(false);
                        Bbh.Server.SetHasLoggedIntoFacebook(true);

                        parentFsm._parent._bIsFacebookLoggedIn = true;

                        Bbh.Metrics.TrackFacebookEvent("LoggedIn", null);
                        parentFsm.FacebookMe = obj.User;
                        parentFsm.FacebookMe.Token = obj.AccessToken;
                        parentFsm.FacebookMe.Expiry = obj.ExpiresAt;

                        // determine how we will "prove" to the node server we are logged in with facebook
                        if (Core.GetParams().GetValue<bool>("UsePlayfabAuthentication", true))
                        {
                            SwapState(new LoginToPlayfabState(PlayfabAuthTokenSource.Facebook, obj.AccessToken));
                        }
                        else
                        {
                            LgBaseClass.DebugAssert(false, "We require playfab login currently");
                        }
                    }
                    else if(parentFsm._isMobile && obj.Cancelled)
                    {
                        SwapState(new PromptForFacebookState());
                    }
                    else if(obj.Reason.Contains("different") && obj.Reason.Contains("user"))
                    {
                        // an assumption made here: when switching apps, fb sdk store the same token, and we get back the same token.  however, it has been invalidated,
                        // logging out will refresh the token, and then we log back in.
                        LogError("logging out before login");
                        LgFacebookManager.ILgFacebookManager.FacebookManager.Logout();
                        SwapState(new LoginToFacebookState());
                    }
                    else
                    {
                        Bbh.Metrics.AddProperty("Error", obj.Reason);
                        Bbh.Metrics.TrackEvent("BbhFacebookLoginError");
                        BbhFsmMessages.Server.LoginThirdPartyResponse m = BbhFsmMessages.Server.LoginThirdPartyResponse.Create();
                        m.ErrorMessage = "Failed to log into Facebook";
                        BroadcastMessage(m);
                        SwapState(new LoginFailedState("Failed to contact server, please reload the game.", "Facebook Error: " + obj.Reason));
                    }
                }
            }

            class PromptForFacebookState : BaseState
            {
                public PromptForFacebookState()
                {
                }

                /// <summary>
                /// Second chance: LOGIN retries Facebook, while LATER clears the prompt flag, so
                /// later launches skip Facebook in the mobile flow states, and continues with a
                /// machine-id PlayFab login.
                /// </summary>
                protected override void EnterState()
                {
                    base.EnterState();
                    Bbh.DebugLoginStatus = "NodeServerManagerLogin_PromptForFacebookState";

                    string title = "Facebook Login";
                    string msg = "Are you sure you do not want to login to Facebook? You will not be able to connect with friends or play on multiple devices.";
                    
                    var fsm = BbhCharacterPopupFsm.Create(CharacterType.Ranger01, title, msg, "LOGIN", "LATER", 0.25f);
                    AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(ScreenClosed);
                }

                private void ScreenClosed(BbhFsmMessages.Gui.ScreenClosed m)
                {
                    if(m.ScreenName == LgObject.GetDefaultName<BbhCharacterPopupFsm>())
                    {
                        // in this context, cancel means they said later..
                        if(m.Cancelled)
                        {
                            Bbh.Server.SetShouldPromptFacebookLogin(false);

                            // Both sources lead to the same machine-id login; the choice only
                            // follows the platform, with dev fake mobile treated as Android.
                            if (IsIos())
                            {
                                SwapState(new LoginToPlayfabState(PlayfabAuthTokenSource.IOS));
                            }
                            else if (IsAndroid() || Bbh.Server.DevFakeMobile)
                            {
                                SwapState(new LoginToPlayfabState(PlayfabAuthTokenSource.Android));
                            }
                            else
                            {
                                LgBaseClass.DebugAssert(false, "How are we here? Not on ios or android!?");
                            }
                        }
                        else
                        {
                            SwapState(new LoginToFacebookState());
                        }
                    }
                }
            }

            class LoginToPlayfabState : BaseState
            {
                PlayfabAuthTokenSource _source;
                string _token;
                
                public LoginToPlayfabState(PlayfabAuthTokenSource source, string token = null)
                {
                    _source = source;
                    _token = token;
                }

                /// <summary>
                /// Picks the production or dev PlayFab title from _bIsProduction, initializes the
                /// manager and starts the login matching the token source.
                /// </summary>
                protected override void EnterState()
                {
                    base.EnterState();
                    Bbh.DebugLoginStatus = "NodeServerManagerLogin_LoginToPlayfabState";

                    LgPlayfab.ILgPlayfabManager.Load();
                    string titleId = parentFsm._parent._bIsProduction ? Core.GetParams().GetValue<string>("PlayfabTitleId", "YOUR_PLAYFAB_TITLE_ID") : Core.GetParams().GetValue<string>("DevPlayfabTitleId", "YOUR_DEV_PLAYFAB_TITLE_ID");
                    LgPlayfab.ILgPlayfabManager.PlayfabManager.Initialize(titleId);
                    AddMessageHandler<LgPlayfabLoginResult>(LoginHandler);

                    switch(_source)
                    {
                        case PlayfabAuthTokenSource.Facebook:
                            LgPlayfab.ILgPlayfabManager.PlayfabManager.LoginWithFacebookCredentials(_token);
                            break;

                        case PlayfabAuthTokenSource.IOS:
                            LgPlayfab.ILgPlayfabManager.PlayfabManager.LoginWithMachineId(true);
                            break;

                        case PlayfabAuthTokenSource.Android:
                            LgPlayfab.ILgPlayfabManager.PlayfabManager.LoginWithMachineId(true);
                            break;

                        default:
                            LgBaseClass.DebugAssert(false, "Unknown/Unhandled playfab auth token source: " + _source.ToString());
                            break;
                    }
                }

                /// <summary>
                /// Success stores the new-user flag. A first Facebook login on mobile keeps the
                /// Facebook PlayFab id and checks the device account; any other success records the
                /// id as _userId and waits for OkToNode. Example: a mobile player logs in with
                /// Facebook, detours through the device account, the stomp or purge sets
                /// _performedStompOp, and the repeat Facebook login lands here and goes straight to
                /// WaitForOkState.
                /// </summary>
                private void LoginHandler(LgPlayfabLoginResult obj)
                {
                    if(obj.Success)
                    {
                        LogWarning("Logged into playfab with id: "+obj.PlayfabId);
                        parentFsm._isNewUser = obj.IsNewUser;

                        if(!parentFsm._performedStompOp && parentFsm._isMobile && _source == PlayfabAuthTokenSource.Facebook)
                        {
                            // we will need this later after the stomp op..
                            parentFsm._facebookPFId = LgPlayfab.ILgPlayfabManager.PlayfabManager.PlayfabId;
                            SwapState(new CheckForDeviceAccountState());
                        }
                        else
                        {
                            parentFsm._parent._userId = obj.PlayfabId;
                            SwapState(new WaitForOkState(obj.IsNewUser));
                        }
                    }
                    else
                    {
                        BbhFsmMessages.Server.LoginThirdPartyResponse m = BbhFsmMessages.Server.LoginThirdPartyResponse.Create();
                        m.ErrorMessage = "Failed to log into Playfab";
                        BroadcastMessage(m);                
                        SwapState(new LoginFailedState("Failed to contact server, please reload the game.", "Error from PlayFab: " + obj.ErrorMessage));
                    }
                }
            }

            class CheckForDeviceAccountState : BaseState
            {
                public CheckForDeviceAccountState()
                {
                }

                /// <summary>
                /// Logs into PlayFab again with the machine id, passing false where the direct
                /// logins pass true.
                /// </summary>
                protected override void EnterState()
                {
                    base.EnterState();
                    Bbh.DebugLoginStatus = "NodeServerManagerLogin_CheckForDeviceAccountState";
                    // do this because we gotta do it logged into fb anyways.
                    parentFsm._facebookAppId = LgPlayfab.ILgPlayfabManager.PlayfabManager.PlayfabId;

                    AddMessageHandler<LgPlayfabLoginResult>(LoginHandler);
                    LgPlayfab.ILgPlayfabManager.PlayfabManager.LoginWithMachineId(false);
                }

                /// <summary>
                /// Finding a device account stores its id and inits the node server with account
                /// checking on; a failed login skips reconciliation and continues as the Facebook
                /// id.
                /// </summary>
                private void LoginHandler(LgPlayfabLoginResult obj)
                {
                    LogError("Received response on getting account from PF: "+obj.Serialize());
                    if(obj.Success)
                    {
                        parentFsm._machinePFId = obj.PlayfabId;
                        SwapState(new InitializeNodeServerManagerState(true));
                    }
                    else
                    {
                        //jump straight in, we are on a new user??
                        parentFsm._parent._userId = parentFsm._facebookPFId;
                        SwapState(new WaitForOkState(false));
                    }
                }
            }

            class RetrieveMachineAccountState : BaseState
            {
                int _reqid;
                public RetrieveMachineAccountState()
                {
                }

                protected override void EnterState()
                {
                    base.EnterState();
                    Bbh.DebugLoginStatus = "NodeServerManagerLogin_RetrieveMachineAccountState";

                    AddMessageHandler<LgFsmMessages.NodeServerManagerMessages.RequestComplete>(GetMachineAccountHandler);

                    var args = new Dictionary<string, object>();
                    args.Add("id", parentFsm._machinePFId);
                    _reqid = NodeServerManager.DoPostRequest(parentFsm.InstanceId, "/user/getData", args, true, 60);
                }

                /// <summary>
                /// Fails the login on no answer or any ErrorMessage. Otherwise the "data" string
                /// becomes the device account; a missing value, or one without ProfilesArray, is
                /// replaced by an empty profiles list so later count checks see zero profiles
                /// instead of failing to parse.
                /// </summary>
                private void GetMachineAccountHandler(LgFsmMessages.NodeServerManagerMessages.RequestComplete obj)
                {
                    if(obj.RequestId == _reqid)
                    {
                        LogWarning("response: "+obj.PublicData.Serialize());

                        if(!obj.ServerResponded || !string.IsNullOrEmpty(obj.ErrorMessage))
                        {
                            BbhFsmMessages.Server.LoginThirdPartyResponse m = BbhFsmMessages.Server.LoginThirdPartyResponse.Create();
                            m.ErrorMessage = "Failed to get user from server.";
                            BroadcastMessage(m);
                            SwapState(new LoginFailedState("Failed to contact server, please reload the game.", "Error getting machine account. " + obj.ErrorMessage));
                        }
                        else
                        {
                            string data = obj.PublicData.GetValue<string>("data", "{\"ProfilesArray\":[]}");
                            if(!data.Contains("ProfilesArray")) // bad way to check for empty, do something else.. the node server adds a profiles entry in, dunno where/why/how..
                            {
                                data = "{\"ProfilesArray\":[]}";
                            }
                            parentFsm._machineAccount = LgJsonDictionary.CreateFromJsonString<PlayerData.Account>(data);

                            SwapState(new RetrieveFacebookAccountState());
                        }
                    }
                }
            }

            class RetrieveFacebookAccountState : BaseState
            {
                int _reqid;
                public RetrieveFacebookAccountState()
                {
                }

                protected override void EnterState()
                {
                    base.EnterState();
                    Bbh.DebugLoginStatus = "NodeServerManagerLogin_RetrieveFacebookAccountState";
                    AddMessageHandler<LgFsmMessages.NodeServerManagerMessages.RequestComplete>(GetMachineAccountHandler);

                    var args = new Dictionary<string, object>();
                    args.Add("id", parentFsm._facebookPFId);
                    _reqid = NodeServerManager.DoPostRequest(parentFsm.InstanceId, "/user/getData", args, true, 60);
                }

                /// <summary>
                /// Same checks as the device account. If the reply's uid equals the device id,
                /// login continues without a prompt; otherwise the data is parsed with the same
                /// empty-profiles fallback and the choice is made next.
                /// </summary>
                private void GetMachineAccountHandler(LgFsmMessages.NodeServerManagerMessages.RequestComplete obj)
                {
                    if(obj.RequestId == _reqid)
                    {
                        LogWarning("response: " + obj.PublicData.Serialize());

                        if(!obj.ServerResponded || !string.IsNullOrEmpty(obj.ErrorMessage))
                        {
                            LogError("Error getting fb account from examplecorp servers.");
                            BbhFsmMessages.Server.LoginThirdPartyResponse m = BbhFsmMessages.Server.LoginThirdPartyResponse.Create();
                            m.ErrorMessage = "Failed to get user from server.";
                            BroadcastMessage(m);
                            SwapState(new LoginFailedState("Failed to contact server, please reload the game.", "Error getting machine account. " + obj.ErrorMessage));
                        }
                        else if(obj.Payload.GetValue<string>("uid", string.Empty) == parentFsm._machinePFId)
                        {
                            // we are already logged into the same account id??  that can't be right.
                            SwapState(new WaitForOkState(false));
                        }
                        else
                        {
                            string data = obj.PublicData.GetValue<string>("data", "{\"ProfilesArray\":[]}");
                            if (!data.Contains("ProfilesArray")) // bad way to check for empty, do something else.. the node server adds a profiles entry in, dunno where/why/how..
                            {
                                data = "{\"ProfilesArray\":[]}";
                            }
                            parentFsm._fbAccount = LgJsonDictionary.CreateFromJsonString<PlayerData.Account>(data);

                            SwapState(new WaitForAccountPromptState());
                        }
                    }
                }
            }

            class WaitForAccountPromptState : BaseState
            {
                public WaitForAccountPromptState()
                {
                }

                /// <summary>
                /// Decides which save survives: a Facebook account with no profiles is selected,
                /// which moves the device data onto it; a device with no profiles marks the detour
                /// done and logs in with Facebook again; when both have profiles the player is
                /// asked.
                /// </summary>
                protected override void EnterState()
                {
                    base.EnterState();
                    Bbh.DebugLoginStatus = "NodeServerManagerLogin_WaitForAccountPromptState";

                    // the facebook account has no save yet.
		            if (parentFsm._fbAccount.ProfilesArray.Count < 1)
		            {
                        SwapState(new SelectedAccountWithId(parentFsm._facebookPFId));
		            }
                    // this device doesn't have a save
		            else if (parentFsm._machineAccount.ProfilesArray.Count < 1) 
		            {
                        parentFsm._performedStompOp = true;
                        SwapState(new LoginToPlayfabState(PlayfabAuthTokenSource.Facebook, LgFacebookManager.ILgFacebookManager.FacebookManager.Me.Token));
		            }
		            else 
		            {
                        LogWarning("facebook: "+parentFsm._fbAccount.Serialize());
                        LogWarning("machine: " + parentFsm._machineAccount.Serialize());       
               
			            string title = "Which account do you want to keep?";
			            string msg = string.Empty;
			            if (parentFsm._fbAccount != null && parentFsm._fbAccount.ProfilesArray.Count > 0) 
			            {
				            msg = "FACEBOOK account at level " + parentFsm._fbAccount.ProfilesArray[0].LevelInfo.Level;
			            }
			            if (parentFsm._machineAccount != null && parentFsm._machineAccount.ProfilesArray.Count > 0) 
			            {
				            // This branch only runs when both accounts have profiles, so this
				            // assignment always replaces the level text above.
				            msg = "There is already a local saved game on this device. Would you like to overwrite it with Facebook or replace the facebook save with this device's last save point?";
			            }

			            // The first button keeps the device save; Cancelled maps to the Facebook
			            // choice, as the handler below notes.
			            var fsm = BbhCharacterPopupFsm.Create(CharacterType.Ranger01, title, msg, "LOCAL", "FACEBOOK", 0.25f);
			            AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(ScreenClosed);
		            }
                }

                private void ScreenClosed(BbhFsmMessages.Gui.ScreenClosed m)
                {
                    if(m.ScreenName == LgObject.GetDefaultName<BbhCharacterPopupFsm>())
                    {
                        // in this context, cancel means they said use the FB..
                        if(m.Cancelled)
                        {
                            SwapState(new SelectedAccountWithId(parentFsm._facebookPFId));
                        }
                        else
                        {
                            SwapState(new SelectedAccountWithId(parentFsm._machinePFId));
                        }
                    }
                }
            }

            class SelectedAccountWithId : BaseState
            {
                string _id;
                int _reqid;

                public SelectedAccountWithId(string id)
                {
                    _id = id;
                }

                /// <summary>
                /// Choosing the Facebook id when it has profiles purges the device account;
                /// choosing it with no Facebook profiles, or choosing the device id, moves the
                /// device data onto the Facebook id with stompData. All three pass true and 120,
                /// and on success finish with a Facebook PlayFab login flagged as done with the
                /// detour.
                /// </summary>
                protected override void EnterState()
                {
                    base.EnterState();
                    Bbh.DebugLoginStatus = "NodeServerManagerLogin_SelectedAccountWithId";

                    // this is the option to stop the machine ID save and instead load the FB id
                    if(_id.Equals(parentFsm._facebookPFId))
                    {
                        // this occurs when you hit "play" the second time. Need to switch  facebook account to the machine id.
                        if(parentFsm._fbAccount.ProfilesArray.Count > 0)
                        {
                            AddMessageHandler<LgFsmMessages.NodeServerManagerMessages.RequestComplete>(PurgeCompleteHandler);

                            var args = new Dictionary<string, object>();
                            args.Add("id", parentFsm._machinePFId);
                            _reqid = NodeServerManager.DoPostRequest(parentFsm.InstanceId, "/user/purgeUser", args, true, 120);
                        }
                        else    // this case occurs when you hit "play" for the first time. We need to move data from machine id fb id.
                        {
                            AddMessageHandler<LgFsmMessages.NodeServerManagerMessages.RequestComplete>(StompAccountHandler);

                            var args = new Dictionary<string, object>();
                            args.Add("moveFromId", parentFsm._machinePFId);
                            args.Add("moveToId", parentFsm._facebookPFId);
                            _reqid = NodeServerManager.DoPostRequest(parentFsm.InstanceId, "/user/stompData", args, true, 120);
                        }                        
                    }
                    else    // this option moves the machine data over the fb id.
                    {
                        AddMessageHandler<LgFsmMessages.NodeServerManagerMessages.RequestComplete>(StompAccountHandler);

                        var args = new Dictionary<string, object>();
                        args.Add("moveFromId", parentFsm._machinePFId);
                        args.Add("moveToId", parentFsm._facebookPFId);
                        _reqid = NodeServerManager.DoPostRequest(parentFsm.InstanceId, "/user/stompData", args, true, 120);
                    }
                }

                // delete the account, then merge the facebook save with it..
                private void PurgeCompleteHandler(LgFsmMessages.NodeServerManagerMessages.RequestComplete obj)
                {
                    // Fails on no answer, a transport ErrorMessage, or a non-empty "error" field
                    // in PublicData.
                    if(_reqid == obj.RequestId)
                    {
                        if(!obj.ServerResponded || !string.IsNullOrEmpty(obj.ErrorMessage) || !string.IsNullOrEmpty(obj.PublicData.GetValue<string>("error", string.Empty)))
                        {
                            BbhFsmMessages.Server.LoginThirdPartyResponse m = BbhFsmMessages.Server.LoginThirdPartyResponse.Create();
                            m.ErrorMessage = "Failed to get user from server.";
                            BroadcastMessage(m);
                            SwapState(new LoginFailedState("Failed to contact server, please reload the game.", "Error transitioning user on server. " + obj.ErrorMessage));
                        }
                        else
                        {
                            parentFsm._performedStompOp = true;
                            SwapState(new LoginToPlayfabState(PlayfabAuthTokenSource.Facebook, LgFacebookManager.ILgFacebookManager.FacebookManager.Me.Token));
                        }
                    }
                }

                private void StompAccountHandler(LgFsmMessages.NodeServerManagerMessages.RequestComplete obj)
                {
                    // Uses the same three failure checks as the purge; the request id is not
                    // compared here.
                    if(!obj.ServerResponded || !string.IsNullOrEmpty(obj.ErrorMessage) || !string.IsNullOrEmpty(obj.PublicData.GetValue<string>("error", string.Empty)))
                    {
                        LogError("Error did not complete 'stomp' op successfully!");
                        LogError("Error: "+obj.PublicData.GetValue<string>("error", "none"));
                        BbhFsmMessages.Server.LoginThirdPartyResponse m = BbhFsmMessages.Server.LoginThirdPartyResponse.Create();
                        m.ErrorMessage = "Failed to get user from server.";
                        BroadcastMessage(m);
                        SwapState(new LoginFailedState("Failed to contact server, please reload the game.", "Error transitioning user on server. " + obj.ErrorMessage));
                    }
                    else
                    {
                        parentFsm._performedStompOp = true;
                        SwapState(new LoginToPlayfabState(PlayfabAuthTokenSource.Facebook, LgFacebookManager.ILgFacebookManager.FacebookManager.Me.Token));
                    }
                }
            }

            class WaitForOkState : BaseState
            {
                bool _isNewUser;
                public WaitForOkState(bool isNewUser)
                {
                    _isNewUser = isNewUser;
                }

                /// <summary>
                /// Marks authentication and broadcasts a successful LoginThirdPartyResponse before
                /// the node-server login, which both lets the app start its game setup and moves
                /// the manager to WaitForOkLoginState; then it polls OkToNode each frame update.
                /// </summary>
                protected override void EnterState()
                {
                    base.EnterState();
                    Bbh.DebugLoginStatus = "NodeServerManagerLogin_WaitForOkState";
                    SetFrameUpdateHandler(CheckForOk);
                    DelayFrameUpdate(1);
                    parentFsm._parent._IsAuthenticated = true;
                    // do this early so that the app can init its game stuff.
                    BbhFsmMessages.Server.LoginThirdPartyResponse m = BbhFsmMessages.Server.LoginThirdPartyResponse.Create();
                    LogError("Logged into playfab");
                    m.Success = true;
                    m.IsNewUser = _isNewUser;
                    BroadcastMessage(m);
                }

                private void CheckForOk()
                {
                    if(parentFsm.OkToNode)
                    {
                        SwapState(new InitializeNodeServerManagerState());
                    }
                    else
                    {
                        DelayFrameUpdate(1);
                    }
                }
            }
            
            class InitializeNodeServerManagerState : BaseState
            {
                bool _checkAccounts;

                public InitializeNodeServerManagerState(bool checkAccounts = false)
                {
                    _checkAccounts = checkAccounts;
                }

                /// <summary>
                /// Inits NodeServerManager with the chosen login and API servers and the
                /// ProductVersion param, then waits before continuing.
                /// </summary>
                protected override void EnterState()
                {
                    base.EnterState();
                    Bbh.DebugLoginStatus = "NodeServerManagerLogin_InitializeNodeServerManagerState";

                    NodeServerManager.Init(parentFsm._loginServer, parentFsm._apiServer, LgCoreLoader.GetCore().GetParams().GetValue<string>("ProductVersion"));
                    SetFrameUpdateHandler(NextState);
                    DelayFrameUpdate(3); //HACK for race condition in the node server manager.
                }

                /// <summary>
                /// Account checking, set only by CheckForDeviceAccountState, fetches the device
                /// save; otherwise PlayFab auth, on by default, logs in with the session; otherwise
                /// a Facebook user logs in directly. On the mobile detour this state runs twice,
                /// first with checking and again after WaitForOkState.
                /// </summary>
                private void NextState()
                {
                    if (_checkAccounts)
                    {
                        SwapState(new RetrieveMachineAccountState());
                    }
                    else if (Core.GetParams().GetValue<bool>("UsePlayfabAuthentication", true))
                    {
                        SwapState(new LoginNodeServerWithPlayfabState());
                    }
                    else if (parentFsm.FacebookMe != null)
                    {
                        SwapState(new LoginNodeServerWithFacebookState());
                    }
                    else
                    {
                        LgBaseClass.DebugAssert(false, "Don't know how we are logging into the node server!");
                    }
                    // Clears the handler so NextState does not run again after the swap.
                    SetFrameUpdateHandler(null);
                }
            }

            class LoginNodeServerWithFacebookState : BaseState
            {
                public LoginNodeServerWithFacebookState()
                {
                    // nothing
                }

                /// <summary>
                /// Logs in with the Facebook id, token, expiry and name; any server answer counts
                /// as success and broadcasts LoginNodeServerResponse with IsNewUser false.
                /// </summary>
                protected override void EnterState()
                {
                    base.EnterState();
                    Bbh.DebugLoginStatus = "NodeServerManagerLogin_LoginNodeServerWithFacebookState";
                    LgBaseClass.DebugAssert(false, "this was the old code path");
                    AddMessageHandler<LgFsmMessages.NodeServerManagerMessages.RequestComplete>(RequestHandler);
                    NodeServerManager.LoginWithFacebook(parentFsm.InstanceId, parentFsm.FacebookMe.Id, parentFsm.FacebookMe.Token, parentFsm.FacebookMe.Expiry, parentFsm.FacebookMe.Name);
                }

                private void RequestHandler(LgFsmMessages.NodeServerManagerMessages.RequestComplete obj)
                {
                    if(obj.ServerResponded)
                    {
                        BbhFsmMessages.Server.LoginNodeServerResponse m = BbhFsmMessages.Server.LoginNodeServerResponse.Create();
                        m.Success = true;
                        m.IsNewUser = false;
                        BroadcastMessage(m);
                        SwapState(null);
                    }
                    else
                    {
                        BbhFsmMessages.Server.LoginNodeServerResponse m = BbhFsmMessages.Server.LoginNodeServerResponse.Create();
                        m.Success = false;
                        m.IsNewUser = false;
                        m.ErrorMessage = "No reply from Game Server during login";
                        BroadcastMessage(m);
                        SwapState(new LoginFailedState("Failed to contact server, please reload the game.", "No reply from Game Server (Facebook). " + obj.ErrorMessage));
                    }
                }
            }

            class LoginNodeServerWithPlayfabState : BaseState
            {
                public LoginNodeServerWithPlayfabState()
                {
                    // nothing
                }

                protected override void EnterState()
                {
                    base.EnterState();
                    Bbh.DebugLoginStatus = "NodeServerManagerLogin_LoginNodeServerWithPlayfabState";
                    AddMessageHandler<LgFsmMessages.NodeServerManagerMessages.RequestComplete>(RequestHandler);
                    // Sends the PlayFab session ticket plus the Facebook id when one exists.
                    NodeServerManager.LoginWithPlayfabToken(parentFsm.InstanceId, LgPlayfab.ILgPlayfabManager.PlayfabManager.PlayfabSession, parentFsm.FacebookMe != null ? parentFsm.FacebookMe.Id : null);
                }

                private void RequestHandler(LgFsmMessages.NodeServerManagerMessages.RequestComplete obj)
                {
                    // Any server answer counts as logged in; only a missing answer fails. A live
                    // Facebook session then checks the migrate flag, otherwise login finishes.
                    if(obj.ServerResponded)
                    {
                        if (!LgFacebookManager.ILgFacebookManager.FacebookManager.IsLoggedIn()) 
                        {
                            SwapState (new DoneState ());
                        }
                        else
                        {
                            SwapState(new CheckToMigrateState());
                        }
                    }
                    else
                    {
                        BbhFsmMessages.Server.LoginNodeServerResponse m = BbhFsmMessages.Server.LoginNodeServerResponse.Create();
                        m.Success = false;
                        m.IsNewUser = false;
                        m.ErrorMessage = "Failed to login to Facebook";
                        BroadcastMessage(m);
                        SwapState(new LoginFailedState("Failed to contact server, please reload the game.", "No reply from Game Server (PlayFab). " + obj.ErrorMessage));
                    }
                }
            }

            class CheckToMigrateState : BaseState
            {
                int _reqid;
                public CheckToMigrateState()
                {
                }

                /// <summary>
                /// Asks /user/get for the migrateFlag field; a true value runs the migration,
                /// anything else finishes login.
                /// </summary>
                protected override void EnterState()
                {
                    base.EnterState();
                    Bbh.DebugLoginStatus = "NodeServerManagerLogin_CheckToMigrateState";

                    AddMessageHandler<LgFsmMessages.NodeServerManagerMessages.RequestComplete>(MigrateCheckResponse);

                    var fields = LgJsonNode.Create<LgJsonArray<string>>();
                    fields.Add("migrateFlag", -1);
                    var args = new Dictionary<string, object>();
                    args.Add("fields", fields.Serialize());
                    _reqid = NodeServerManager.DoPostRequest(parentFsm.InstanceId, "/user/get", args);
                }

                private void MigrateCheckResponse(LgFsmMessages.NodeServerManagerMessages.RequestComplete obj)
                {
                    if(_reqid == obj.RequestId)
                    {
                        if (obj.Payload.GetValue<bool>("migrateFlag", false))
                        {
                            SwapState(new MigrateFBToPFState());
                        }
                        else
                        {
                            SwapState(new DoneState());
                        }
                    }
                }
            }

            class MigrateFBToPFState : BaseState
            {
                int _reqid;

                public MigrateFBToPFState()
                {
                }

                /// <summary>
                /// Posts an empty body to /user/migrateFBToPlayfab with a 60 timeout; a non-empty
                /// ErrorMessage on the reply fails the login, anything else finishes it.
                /// </summary>
                protected override void EnterState()
                {
                    base.EnterState();
                    Bbh.DebugLoginStatus = "NodeServerManagerLogin_MigrateFBToPFState";
                    LogError("MigrateFBToPFState EnterState");

                    AddMessageHandler<LgFsmMessages.NodeServerManagerMessages.RequestComplete>(MigrateResponse);
                    _reqid = NodeServerManager.DoPostRequest(parentFsm.InstanceId, "/user/migrateFBToPlayfab", new Dictionary<string, object>(), false, 60);
                }

                private void MigrateResponse(LgFsmMessages.NodeServerManagerMessages.RequestComplete obj)
                {
                    LgBaseClass.DebugAssert(string.IsNullOrEmpty(obj.ErrorMessage), "Got back not-success response from server: " + obj.ErrorMessage);
                    if(!string.IsNullOrEmpty(obj.ErrorMessage))
                    {
                        BbhFsmMessages.Server.LoginNodeServerResponse m = BbhFsmMessages.Server.LoginNodeServerResponse.Create();
                        m.ErrorMessage = "Could not migrate user from facebook to playfab";
                        BroadcastMessage(m);
                        SwapState(new LoginFailedState("Failed to contact server, please reload the game.", "Could not migrate user. " + obj.ErrorMessage));
                    }
                    else
                    {
                        SwapState(new DoneState());
                    }
                }
            }

            class DoneState : BaseState
            {
                public DoneState()
                {
                    //nothing
                }

                /// <summary>
                /// Broadcasts the successful LoginNodeServerResponse that WaitForFinalLoginState
                /// turns into RunningState, then stops the helper.
                /// </summary>
                protected override void EnterState()
                {
                    base.EnterState();
                    Bbh.DebugLoginStatus = "NodeServerManagerLogin_DoneState";
                    BbhFsmMessages.Server.LoginNodeServerResponse m = BbhFsmMessages.Server.LoginNodeServerResponse.Create();
                    m.Success = true;
                    BroadcastMessage(m);
                    SwapState(null);
                }
            }

            class LoginFailedState : LgFsmState<BbhNodeServerManagerImpementation>
            {
                string _Reason;
                string _Error;
                public LoginFailedState(string reason, string error)
                {
                    _Reason = reason;
                    _Error = error;
                }

                /// <summary>
                /// Joins the user-facing reason and the technical error with a space for
                /// Bbh.FatalError, then stops the fsm so no later message moves login on.
                /// </summary>
                protected override void EnterState()
                {
                    base.EnterState();

                    Bbh.DebugLoginStatus = "NodeServerManagerLogin_LoginFailedState";
                    Bbh.FatalError(_Reason + " " + _Error);

                    // stop the fsm.
                    SwapState(null);
                }
            }
        }
        #endregion

        #region Playfab
        /// <summary>
        /// Upserts one document matched by uid, so a repeated call updates rather than duplicates;
        /// the reply is reported through HandlePlayfabUpdate.
        /// </summary>
        public override void PlayfabLeaderboardUpdateUserEntry(int fsmCallback, string uid, string imageUrl, string name, string currentIcon)
        {
            CallbackPackage callbackPackage = new CallbackPackage(fsmCallback, null, HandlePlayfabUpdate);
            
            var entryValueObject = new Dictionary<string, object>();
            entryValueObject.Add("uid", uid);
            entryValueObject.Add("imageUrl", imageUrl);
            entryValueObject.Add("name", name);
            entryValueObject.Add("iconName", currentIcon);
            
            var entryQuery = new Dictionary<string, object>();
            entryQuery.Add("uid", uid);

            var options = new Dictionary<string, object>();
            options.Add("upsert", true);
            
            int reqid = NodeServerManager.MongoOperationUpdate(InstanceId, PlayfabLeaderboardsCollectionName, entryValueObject, entryQuery, options);
            _RequestCallbacks.Add(reqid, callbackPackage);
        }

        /// <summary>
        /// Matches documents whose pfid is any of the given ids and returns only imageUrl and uid.
        /// The caller's fsm id is passed as the request instance and nothing is stored in
        /// _RequestCallbacks, so the raw RequestComplete goes to the caller, which matches it by
        /// the returned id.
        /// </summary>
        public override int PlayfabLeaderboardGetEntriesForPfids(int fsmCallback, string[] pfids)
        {
            var query = new Dictionary<string, object>();
            
            // this is Mongo's way of sending an "IN" query.
            var mongoFormat = new Dictionary<string, object>();
            mongoFormat.Add("$in", pfids);
            query.Add("pfid", mongoFormat);

            var project = new Dictionary<string, object>();
            project.Add("imageUrl", true);
            project.Add("uid", true);

            int reqid = NodeServerManager.MongoOperationFind(fsmCallback, PlayfabLeaderboardsCollectionName, query, project);
            return reqid;
        }

        /// <summary>
        /// Results come through HandlePlayfabLeaderboard with a 60 timeout; the returned id lets
        /// the UI match the PlayfabLeaderboardResult carrying the same RequestId.
        /// </summary>
        public override int PlayfabLeaderboardGetLeaderboard(int fsmCallback, string leaderboardName, int maxResults=25, int startPosition = 0)
        {
            LgBaseClass.DebugAssert(IsLoggedIn(), "Not logged in yet");
            LgBaseClass.DebugAssert(IsCurrentState<RunningState>(), "Not ready for callbacks!");

            CallbackPackage callbackPackage = new CallbackPackage(fsmCallback, null, HandlePlayfabLeaderboard);

            var args = new Dictionary<string, object>();
            args.Add("statName", leaderboardName);
            args.Add("maxResults", maxResults);
            args.Add("startPosition", startPosition);
            args.Add("relative", false);
            args.Add("ticket", LgPlayfab.ILgPlayfabManager.PlayfabManager.PlayfabSession); // this is referenced by our node server app.
            var reqId = NodeServerManager.DoPostRequest(InstanceId, "/playfab/leaderboards", args, false, 60);
            _RequestCallbacks.Add(reqId, callbackPackage);

            return reqId; // used in pf helpers for UI.
        }

        /// <summary>
        /// Same as PlayfabLeaderboardGetLeaderboard with relative set and no startPosition; replies
        /// go to HandlePlayfabRelativeLeaderboard.
        /// </summary>
        public override int PlayfabLeaderboardGetRelativeLeaderboard(int fsmCallback, string leaderboardName, int maxResults=25)
        {
            LgBaseClass.DebugAssert(IsLoggedIn(), "Not logged in yet");
            LgBaseClass.DebugAssert(IsCurrentState<RunningState>(), "Not ready for callbacks!");

            CallbackPackage callbackPackage = new CallbackPackage(fsmCallback, null, HandlePlayfabRelativeLeaderboard);

            var args = new Dictionary<string, object>();
            args.Add("statName", leaderboardName);
            args.Add("maxResults", maxResults);
            args.Add("relative", /* relative */ true);
            args.Add("ticket", LgPlayfab.ILgPlayfabManager.PlayfabManager.PlayfabSession); // this is referenced by our node server app.
            var reqId = NodeServerManager.DoPostRequest(InstanceId, "/playfab/leaderboards", args, false, 60);
            _RequestCallbacks.Add(reqId, callbackPackage);

            return reqId; // used in pf helpers for UI.
        }

        /// <summary>
        /// Empties the stack; helpers still running are stopped, which through their ExitState
        /// broadcasts PlayfabLeaderboardImageFinished and destroys them, while finished ones are
        /// just dropped.
        /// </summary>
        public override void PlayfabLeaderboardKillCurrentImageRequests()
        {
            while(_pfHelpers.Count > 0)
            {
                PFImageHelperFsm pf = _pfHelpers.Pop();
                if(pf != null && !pf.IsNullState())
                {
                    pf.Stop();
                    pf.DestroySafe();
                }
            }
        }

        public override void PlayfabLeaderboardClearImageCache()
        {
            _pfImageCache.Clear();
        }

        /// <summary>
        /// Returns null for a uid with no cached texture.
        /// </summary>
        public override Texture PlayfabLeaderboardRetrieveImageCache(string uid)
        {
            if (_pfImageCache.ContainsKey(uid))
            {
                return _pfImageCache[uid];
            }
            else
            {
                return null;
            }
        }

        internal void CacheImage(string uid, Texture image)
        {
        }

        /// <summary>
        /// Reports only whether the payload was an error; no message text is passed on.
        /// </summary>
        private void HandlePlayfabUpdate(LgFsmMessages.NodeServerManagerMessages.RequestComplete requestData, CallbackPackage callbackData)
        {
            LogWarning("Got response back into PlayfabUpdate handler");
            var payload = requestData.Payload;
            SendMessage(BbhFsmMessages.Server.PfUserUpdated.Create(!payload.IsError()), callbackData._FsmCallback);
        }
        
        /// <summary>
        /// A success starts a PFImageHelperFsm for the new entries before the result is sent, so
        /// image results arrive after the leaderboard itself; KillCurrentImageRequests can stop
        /// them.
        /// </summary>
        private void HandlePlayfabLeaderboard(LgFsmMessages.NodeServerManagerMessages.RequestComplete requestData, CallbackPackage callbackData)
        {
            var payload = requestData.Payload;

            if (payload.IsError())
            {
                var errorJson = LgJsonDictionary.CreateFromJsonString<LgJsonDictionary>(requestData.Payload.GetError().Data);
                int code = errorJson.GetValue<int>("code", -1);
                string err = EndpointErrorCodes(code);

                var m = BbhFsmMessages.Server.PlayfabLeaderboardResult.Create();
                m.RequestId = requestData.RequestId;
                m.ErrorCode = code;
                m.ErrorMessage = err;
                SendMessage(m, callbackData._FsmCallback);
            }
            else
            {
                var m = BbhFsmMessages.Server.PlayfabLeaderboardResult.Create();
                m.RequestId = requestData.RequestId;
                m.Leaderboard = payload.GetNode<LgJsonArray<BbhFsmMessages.Server.PlayfabLeaderboardEntry>>("leaderboard");
                _pfHelpers.Push(new PFImageHelperFsm(m.Leaderboard));
                SendMessage(m, callbackData._FsmCallback);
            }
        }
        
        /// <summary>
        /// Identical to HandlePlayfabLeaderboard apart from the request that produced it.
        /// </summary>
        private void HandlePlayfabRelativeLeaderboard(LgFsmMessages.NodeServerManagerMessages.RequestComplete requestData, CallbackPackage callbackData)
        {
            var payload = requestData.Payload;

            if (payload.IsError())
            {
                var errorJson = LgJsonDictionary.CreateFromJsonString<LgJsonDictionary>(requestData.Payload.GetError().Data);
                int code = errorJson.GetValue<int>("code", -1);
                string err = EndpointErrorCodes(code);

                var m = BbhFsmMessages.Server.PlayfabLeaderboardResult.Create();
                m.RequestId = requestData.RequestId;
                m.ErrorCode = code;
                m.ErrorMessage = err;
                SendMessage(m, callbackData._FsmCallback);
            }
            else
            {
                var m = BbhFsmMessages.Server.PlayfabLeaderboardResult.Create();
                m.RequestId = requestData.RequestId;
                m.Leaderboard = payload.GetNode<LgJsonArray<BbhFsmMessages.Server.PlayfabLeaderboardEntry>>("leaderboard");
                _pfHelpers.Push(new PFImageHelperFsm(m.Leaderboard));
                SendMessage(m, callbackData._FsmCallback);
            }
        }
        #endregion

        #region In App Purchase
        /// <summary>
        /// Callback id 0 because results are broadcast, not sent; the purchase JSON is parsed into
        /// the package's data and also posted as a string beside the signature.
        /// </summary>
        public override void VerifyGooglePlayPurchase(string signature, string data)
        {
            LgBaseClass.DebugAssert(IsLoggedIn(), "Not logged in yet");
            LgBaseClass.DebugAssert(IsCurrentState<RunningState>(), "Not ready for callbacks!");

            LgJsonDictionary dataObj = LgJsonDictionary.CreateFromJsonString<LgJsonDictionary>(data);
            CallbackPackage callbackPackage = new CallbackPackage(0, dataObj, HandlePlayVerify);

            var args = new Dictionary<string, object>();
            args.Add("sig", signature);
            args.Add("purchaseData", data);
            var reqid = NodeServerManager.DoPostRequest(InstanceId, "/purchase/play/verify", args, false, 60);
            _RequestCallbacks.Add(reqid, callbackPackage);
        }

        /// <summary>
        /// The receipt travels under "sig" with the product and transaction ids; HandleAppleVerify
        /// broadcasts the result.
        /// </summary>
        public override void VerifyApplePurchase(string productId, string transactionId, string receipt)
        {
            LgBaseClass.DebugAssert(IsLoggedIn(), "Not logged in yet");
            LgBaseClass.DebugAssert(IsCurrentState<RunningState>(), "Not ready for callbacks!");

            CallbackPackage callbackPackage = new CallbackPackage(0, null, HandleAppleVerify);

            var args = new Dictionary<string, object>();
            args.Add("sig", receipt);
            args.Add("productId", productId);
			args.Add("transactionId", transactionId);
            var reqid = NodeServerManager.DoPostRequest(InstanceId, "/purchase/apple/verify", args, false, 60);
            _RequestCallbacks.Add(reqid, callbackPackage);
        }

        /// <summary>
        /// Posts the receipt, product and user ids; HandleAmazonVerify broadcasts the result.
        /// </summary>
        public override void VerifyAmazonPurchase(string receiptId, string productId, string amazonId)
        {
            LgBaseClass.DebugAssert(IsLoggedIn(), "Not logged in yet");
            LgBaseClass.DebugAssert(IsCurrentState<RunningState>(), "Not ready for callbacks!");

            CallbackPackage callbackPackage = new CallbackPackage(0, null, HandleAmazonVerify);

            var args = new Dictionary<string, object>();
            args.Add("receiptId", receiptId);
            args.Add("productId", productId);
            args.Add("amazonId", amazonId);
            var reqid = NodeServerManager.DoPostRequest(InstanceId, "/purchase/amazon/verify", args, false, 60);
            _RequestCallbacks.Add(reqid, callbackPackage);
        }

        private void HandleAppleVerify(LgFsmMessages.NodeServerManagerMessages.RequestComplete requestData, CallbackPackage callbackData)
        {
            // Three outcomes: a transport or server error uses the transport text when present,
            // else the payload error message; a non-empty "appleError" field rejects the purchase
            // with that text; otherwise Success is set.
            if(!string.IsNullOrEmpty(requestData.ErrorMessage) || requestData.Payload.IsError())
            {
                // if we get here, either the call did not make it to the server at all, or the server threw an error of some kind.
                var error = !string.IsNullOrEmpty(requestData.ErrorMessage) ? requestData.ErrorMessage : requestData.Payload.GetError().Message;
                var m = BbhFsmMessages.Server.ApplePurchaseVerified.Create();
                m.ErrorMessage = error;
                BroadcastMessage(m);
            }
            else if(!string.IsNullOrEmpty(requestData.Payload.GetValue<string>("appleError", null)))
            {
                // if we get here, 'sig' is bad, or some part of this math was wrong.
                var m = BbhFsmMessages.Server.ApplePurchaseVerified.Create();
                m.ErrorMessage = requestData.Payload.GetValue<string>("appleError", "not-empty");
                BroadcastMessage(m);
            }
            else
            {
                var m = BbhFsmMessages.Server.ApplePurchaseVerified.Create();
                m.Success = true;
                BroadcastMessage(m);
            }
        }

        /// <summary>
        /// Two outcomes, chosen like the first Apple case; the package data is not read.
        /// </summary>
        private void HandlePlayVerify(LgFsmMessages.NodeServerManagerMessages.RequestComplete requestData, CallbackPackage callbackData)
        {
            if (!string.IsNullOrEmpty(requestData.ErrorMessage) || requestData.Payload.IsError())
            {
                // if we get here, either the call did not make it to the server at all, or the server threw an error of some kind.
                var error = !string.IsNullOrEmpty(requestData.ErrorMessage) ? requestData.ErrorMessage : requestData.Payload.GetError().Message;
                var m = BbhFsmMessages.Server.PlayPurchaseVerified.Create();
                m.ErrorMessage = error;
                BroadcastMessage(m);
            }
            else
            {

                var m = BbhFsmMessages.Server.PlayPurchaseVerified.Create();
                m.Success = true;
                BroadcastMessage(m);
            }
        }

        /// <summary>
        /// Same two outcomes as the Play verification.
        /// </summary>
        private void HandleAmazonVerify(LgFsmMessages.NodeServerManagerMessages.RequestComplete requestData, CallbackPackage callbackData)
        {
            if (!string.IsNullOrEmpty(requestData.ErrorMessage) || requestData.Payload.IsError())
            {
                // if we get here, either the call did not make it to the server at all, or the server threw an error of some kind.
                var error = !string.IsNullOrEmpty(requestData.ErrorMessage) ? requestData.ErrorMessage : requestData.Payload.GetError().Message;
                var m = BbhFsmMessages.Server.AmazonPurchaseVerified.Create();
                m.ErrorMessage = error;
                BroadcastMessage(m);
            }
            else
            {
                var m = BbhFsmMessages.Server.AmazonPurchaseVerified.Create();
                m.Success = true;
                BroadcastMessage(m);
            }
        }
        #endregion

        #region Transactions
        /// <summary>
        /// onlyUnseen is sent only when true, so the default request omits it; the limit travels as
        /// "xlimit".
        /// </summary>
        public override void JugsGetTransactions(int fsmCallback, bool onlyUnseen=false, int limit=50)
        {
            LgBaseClass.DebugAssert(IsLoggedIn(), "Not logged in yet");
            LgBaseClass.DebugAssert(IsCurrentState<RunningState>(), "Not ready for callbacks!");

            CallbackPackage callbackPackage = new CallbackPackage(fsmCallback, null, HandleGetJugsTransactions);
            var args = new Dictionary<string, object>();
            if(onlyUnseen)
                args.Add("onlyUnseen", true);
            args.Add("xlimit", limit);
            var reqid = NodeServerManager.DoPostRequest(InstanceId, "/transactions/jugs/get", args);
            _RequestCallbacks.Add(reqid, callbackPackage);
        }

        /// <summary>
        /// Same shape as JugsGetTransactions against the cash endpoint.
        /// </summary>
        public override void CashGetTransactions(int fsmCallback, bool onlyUnseen = false, int limit=50)
        {
            LgBaseClass.DebugAssert(IsLoggedIn(), "Not logged in yet");
            LgBaseClass.DebugAssert(IsCurrentState<RunningState>(), "Not ready for callbacks!");

            CallbackPackage callbackPackage = new CallbackPackage(fsmCallback, null, HandleGetCashTransactions);
            var args = new Dictionary<string, object>();
            if(onlyUnseen)
                args.Add("onlyUnseen", true);
            args.Add("xlimit", limit);
            var reqid = NodeServerManager.DoPostRequest(InstanceId, "/transactions/cash/get", args);
            _RequestCallbacks.Add(reqid, callbackPackage);
        }

        /// <summary>
        /// The ids are sent as one serialized JSON string.
        /// </summary>
        public override void MarkCashTransactions(int fsmCallback, LgJsonArray<string> ids)
        {
            LgBaseClass.DebugAssert(IsLoggedIn(), "Not logged in yet");
            LgBaseClass.DebugAssert(IsCurrentState<RunningState>(), "Not ready for callbacks!");

            CallbackPackage callbackPackage = new CallbackPackage(fsmCallback, null, HandleMarkCashTransactions);
            var args = new Dictionary<string, object>();
            args.Add("transactions", ids.Serialize());
            var reqid = NodeServerManager.DoPostRequest(InstanceId, "/transactions/cash/mark", args);
            _RequestCallbacks.Add(reqid, callbackPackage);
        }

        public override void MarkJugsTransactions(int fsmCallback, LgJsonArray<string> ids)
        {
            LgBaseClass.DebugAssert(IsLoggedIn(), "Not logged in yet");
            LgBaseClass.DebugAssert(IsCurrentState<RunningState>(), "Not ready for callbacks!");

            CallbackPackage callbackPackage = new CallbackPackage(fsmCallback, null, HandleMarkJugsTransactions);
            var args = new Dictionary<string, object>();
            args.Add("transactions", ids.Serialize());
            var reqid = NodeServerManager.DoPostRequest(InstanceId, "/transactions/jugs/mark", args);
            _RequestCallbacks.Add(reqid, callbackPackage);
        }

        /// <summary>
        /// Success hands the "results" array to TransactionResponse; errors go through
        /// EndpointErrorCodes.
        /// </summary>
        private void HandleGetJugsTransactions(LgFsmMessages.NodeServerManagerMessages.RequestComplete requestData, CallbackPackage callbackData)
        {
            var payload = requestData.Payload;
            if (payload.IsError())
            {
                var errorJson = LgJsonDictionary.CreateFromJsonString<LgJsonDictionary>(requestData.Payload.GetError().Data);
                int code = errorJson.GetValue<int>("code", -1);
                string err = EndpointErrorCodes(code);

                var m = BbhFsmMessages.Server.TransactionResponse.CreateWithError(err, code);
                SendMessage(m, callbackData._FsmCallback);
            }
            else
            {
                var m = BbhFsmMessages.Server.TransactionResponse.CreateEmpty();
                m.Transactions = payload.GetNode<LgJsonArray<BbhFsmMessages.Server.TransactionEntry>>("results");
                SendMessage(m, callbackData._FsmCallback);
            }
        }

        /// <summary>
        /// Identical to the jugs handler; the currency is fixed by the endpoint that was called.
        /// </summary>
        private void HandleGetCashTransactions(LgFsmMessages.NodeServerManagerMessages.RequestComplete requestData, CallbackPackage callbackData)
        {
            var payload = requestData.Payload;

            if (payload.IsError())
            {
                var errorJson = LgJsonDictionary.CreateFromJsonString<LgJsonDictionary>(requestData.Payload.GetError().Data);
                int code = errorJson.GetValue<int>("code", -1);
                string err = EndpointErrorCodes(code);

                var m = BbhFsmMessages.Server.TransactionResponse.CreateWithError(err, code);
                SendMessage(m, callbackData._FsmCallback);
            }
            else
            {
                var m = BbhFsmMessages.Server.TransactionResponse.CreateEmpty();
                m.Transactions = payload.GetNode<LgJsonArray<BbhFsmMessages.Server.TransactionEntry>>("results");
                SendMessage(m, callbackData._FsmCallback);
            }
        }

        /// <summary>
        /// Success carries no data beyond the empty response.
        /// </summary>
        private void HandleMarkCashTransactions(LgFsmMessages.NodeServerManagerMessages.RequestComplete requestData, CallbackPackage callbackData)
        {
            var payload = requestData.Payload;

            if (payload.IsError())
            {
                var errorJson = LgJsonDictionary.CreateFromJsonString<LgJsonDictionary>(requestData.Payload.GetError().Data);
                int code = errorJson.GetValue<int>("code", -1);
                string err = EndpointErrorCodes(code);

                var m = BbhFsmMessages.Server.MarkTransactionResponse.CreateWithError(err, code);
                SendMessage(m, callbackData._FsmCallback);
            }
            else
            {
                var m = BbhFsmMessages.Server.MarkTransactionResponse.CreateEmpty();
                SendMessage(m, callbackData._FsmCallback);
            }
        }

        private void HandleMarkJugsTransactions(LgFsmMessages.NodeServerManagerMessages.RequestComplete requestData, CallbackPackage callbackData)
        {
            var payload = requestData.Payload;

            if (payload.IsError())
            {
                var errorJson = LgJsonDictionary.CreateFromJsonString<LgJsonDictionary>(requestData.Payload.GetError().Data);
                int code = errorJson.GetValue<int>("code", -1);
                string err = EndpointErrorCodes(code);

                var m = BbhFsmMessages.Server.MarkTransactionResponse.CreateWithError(err, code);
                SendMessage(m, callbackData._FsmCallback);
            }
            else
            {
                var m = BbhFsmMessages.Server.MarkTransactionResponse.CreateEmpty();
                SendMessage(m, callbackData._FsmCallback);
            }
        }
        #endregion

        #region User
        /// <summary>
        /// The ids go as one serialized JSON string; HandleGetInfo re-parses the whole payload into
        /// GetUsersInfoResponse.
        /// </summary>
        public override void GetUsersInfo(int fsmCallback, LgJsonArray<string> userIds)
        {
            LgBaseClass.DebugAssert(IsLoggedIn(), "Not logged in yet");
            LgBaseClass.DebugAssert(IsCurrentState<RunningState>(), "Not ready for callbacks!");

            var args = new Dictionary<string, object>();
            args.Add("ids", userIds.Serialize());
            CallbackPackage callbackPackage = new CallbackPackage(fsmCallback, null, HandleGetInfo);
            var reqid = NodeServerManager.DoPostRequest(InstanceId, "/user/getInfo", args);
            _RequestCallbacks.Add(reqid, callbackPackage);
        }

        /// <summary>
        /// Whatever the outcome, HandleDeleteUser raises a fatal error.
        /// </summary>
        public override void DeleteCurrentUser(int fsmCallback)
        {
            LgBaseClass.DebugAssert(IsLoggedIn(), "Not logged in yet");
            LgBaseClass.DebugAssert(IsCurrentState<RunningState>(), "Not ready for callbacks!");

            CallbackPackage callbackPackage = new CallbackPackage(fsmCallback, null, HandleDeleteUser);
            var reqid = NodeServerManager.DoPostRequest(InstanceId, "/user/deleteMe", null);
            _RequestCallbacks.Add(reqid, callbackPackage);
        }

        /// <summary>
        /// Unlike most calls it has no login asserts and uses a 60 timeout.
        /// </summary>
        public override void GetUserFields(int fsmCallback, LgJsonArray<string> fields)
        {
            CallbackPackage callbackPackage = new CallbackPackage(fsmCallback, null, HandleGetFields);

            var args = new Dictionary<string, object>();
            args.Add("fields", fields.Serialize());

            var reqid = NodeServerManager.DoPostRequest(InstanceId, "/user/get", args, false, 60.0f);
            _RequestCallbacks.Add(reqid, callbackPackage);
        }

        /// <summary>
        /// Also called by RunningState for names and friends; HandleSetField replies with an empty
        /// or error SetUserFieldResponse.
        /// </summary>
        public override void SetUserField(int fsmCallback, string key, object value)
        {
            LgBaseClass.DebugAssert(IsLoggedIn(), "Not logged in yet");
            LgBaseClass.DebugAssert(IsCurrentState<RunningState>(), "Not ready for callbacks!");

            CallbackPackage callbackPackage = new CallbackPackage(fsmCallback, null, HandleSetField);

            var args = new Dictionary<string, object>();
            args.Add("key", key);
            args.Add("value", value);

            var reqid = NodeServerManager.DoPostRequest(InstanceId, "/user/set", args);
            _RequestCallbacks.Add(reqid, callbackPackage);
        }

        /// <summary>
        /// No login asserts; the outcome comes back through HandleMigrateFBPF.
        /// </summary>
        public override void MigrateFBUserToPF(int fsmCallback)
        {
            CallbackPackage callbackPackage = new CallbackPackage(fsmCallback, null, HandleMigrateFBPF);

            var reqid = NodeServerManager.DoPostRequest(InstanceId, "/user/migrateFBToPlayfab", new Dictionary<string, object>());
            _RequestCallbacks.Add(reqid, callbackPackage);
        }

        /// <summary>
        /// Passes true like the login-time /user/getData calls; the reply's PublicData is parsed in
        /// HandleGetData.
        /// </summary>
        public override void GetUserData(int fsmCallback, string id)
        {
            LgBaseClass.DebugAssert(IsLoggedIn(), "Not logged in yet");
            LgBaseClass.DebugAssert(IsCurrentState<RunningState>(), "Not ready for callbacks!");
            CallbackPackage callbackPackage = new CallbackPackage(fsmCallback, null, HandleGetData);

            var args = new Dictionary<string, object>();
            args.Add("id", id);
            var reqid = NodeServerManager.DoPostRequest(InstanceId, "/user/getData", args, true);
            _RequestCallbacks.Add(reqid, callbackPackage);
        }

        /// <summary>
        /// Success is the inverse of IsError, and ErrorMessage is copied from GetError().Message in
        /// both outcomes.
        /// </summary>
        private void HandleMigrateFBPF(LgFsmMessages.NodeServerManagerMessages.RequestComplete requestData, CallbackPackage callbackData)
        {
            var m = BbhFsmMessages.Server.FBMigratePFResponse.Create();
            var payload = requestData.Payload;
            m.Success = !payload.IsError();
            m.ErrorMessage = payload.GetError().Message;
            SendMessage(m, callbackData._FsmCallback);
        }

        private void HandleGetFields(LgFsmMessages.NodeServerManagerMessages.RequestComplete requestData, CallbackPackage callbackData)
        {
            LogError("In HandleGetFields : " + callbackData._FsmCallback);
            var payload = requestData.Payload;
            if (!payload.IsError())
            {
                // The payload itself is downcast to the response type rather than copied field by
                // field.
                var m = LgJsonNode.DownCast<BbhFsmMessages.Server.GetUserFieldsResponse>(payload);
                SendMessage(m, callbackData._FsmCallback);
            }
            else
            {
                var errorJson = LgJsonDictionary.CreateFromJsonString<LgJsonDictionary>(requestData.Payload.GetError().Data);
                int code = errorJson.GetValue<int>("code", -1);
                string err = EndpointErrorCodes(code);

                var m = BbhFsmMessages.Server.GetUserFieldsResponse.CreateWithError(err, code);
                SendMessage(m, callbackData._FsmCallback);
            }
        }

        private void HandleSetField(LgFsmMessages.NodeServerManagerMessages.RequestComplete requestData, CallbackPackage callbackData)
        {
            var payload = requestData.Payload;
            if(!payload.IsError())
            {
                var m = BbhFsmMessages.Server.SetUserFieldResponse.CreateEmpty();
                SendMessage(m, callbackData._FsmCallback);
            }
            else
            {
                var errorJson = LgJsonDictionary.CreateFromJsonString<LgJsonDictionary>(requestData.Payload.GetError().Data);
                int code = errorJson.GetValue<int>("code", -1);
                string err = EndpointErrorCodes(code);

                var m = BbhFsmMessages.Server.SetUserFieldResponse.CreateWithError(err, code);
                SendMessage(m, callbackData._FsmCallback);
            }
        }

        private void HandleGetInfo(LgFsmMessages.NodeServerManagerMessages.RequestComplete requestData, CallbackPackage callbackData)
        {
            var payload = requestData.Payload;
            if (!payload.IsError())
            {
                // Serializes the payload and parses it back as the typed response.
                var m = LgJsonNode.CreateFromJsonString<BbhFsmMessages.Server.GetUsersInfoResponse>(payload.Serialize());
                SendMessage(m, callbackData._FsmCallback);
            }
            else
            {
                var errorJson = LgJsonDictionary.CreateFromJsonString<LgJsonDictionary>(requestData.Payload.GetError().Data);
                int code = errorJson.GetValue<int>("code", -1);
                string err = EndpointErrorCodes(code);

                var m = BbhFsmMessages.Server.GetUsersInfoResponse.CreateWithError(err, code);
                SendMessage(m, callbackData._FsmCallback);
            }
        }

        // for now, race conditions can exist. so we shut down if our node server fails in a certain way
        private void HandleDeleteUser(LgFsmMessages.NodeServerManagerMessages.RequestComplete requestData, CallbackPackage callbackData)
        {
            // Logs a transport error if any, then ends the session with a fatal error whatever the
            // reply said.
            if(!string.IsNullOrEmpty(requestData.ErrorMessage))
            {
                LogError("Error deleting user: " + requestData.ErrorMessage);
            }

            Bbh.FatalError("User deleted, please reload the application");
        }

        private void HandleGetData(LgFsmMessages.NodeServerManagerMessages.RequestComplete requestData, CallbackPackage callbackData)
        {
            var payload = requestData.Payload;
            if(!payload.IsError())
            {
                var m = BbhFsmMessages.Server.GetUserDataResponse.Create();
                m.Success = true;
                try {
                    // this is what we used to do while talking to playfab directly.  leaving this syntax here, as the data object we receive may
                    // have less and less "stuff" in it, but always has the playfab id and some nested objects.
                    m.UserData = LgJsonNode.CreateFromJsonString<PlayerData.Account>(requestData.PublicData.GetValue<string>("data", "{\"ProfilesArray\":[]}"));
                } catch (Exception) 
                {
                }
                // A data string that fails to parse is swallowed above, so the message goes out
                // with Success true and no UserData.
                SendMessage(m, callbackData._FsmCallback);
            }
            else
            {
                var error = payload.GetError();
                var m = BbhFsmMessages.Server.GetUserDataResponse.Create();
                m.Success = false;
                m.ErrorMessage = error.Message;
                SendMessage(m, callbackData._FsmCallback);
            }
        }

        /// <summary>
        /// Downloads each entry's picture, at most five requests at once, broadcasting one
        /// PlayfabLeaderboardImageResult per finished request and then
        /// PlayfabLeaderboardImageFinished; it destroys itself when done or stopped.
        /// </summary>
        private class PFImageHelperFsm : LgFsm
        {
            private LgJsonArray<BbhFsmMessages.Server.PlayfabLeaderboardEntry> _ldb;

            public PFImageHelperFsm(LgJsonArray<BbhFsmMessages.Server.PlayfabLeaderboardEntry> ldb)
            {
                _ldb = ldb;

                SwapState(new OnlyState());
            }

            /// <summary>
            /// Swapping to null runs OnlyState.ExitState, which broadcasts the finished message and
            /// destroys this fsm.
            /// </summary>
            public void Stop()
            {
                SwapState(null);
            }

            class BaseState : LgFsmState<PFImageHelperFsm>{}

            class OnlyState : BaseState
            {
		        /// <summary>
		        /// Pairs a request with the uid of the entry it was made for, so a reply can be
		        /// tagged.
		        /// </summary>
		        struct WwwContents
		        {
			        public LgWww WWW;
			        public string UID;
		        }

                /// <summary>
                /// Keyed by the id ServiceRequest returns; replies for other ids are ignored.
                /// </summary>
                Dictionary<int, WwwContents> _reqids;

                int _activeCount;
                int _currentIndex;
                
                public OnlyState()
                {}

                /// <summary>
                /// Starts after a 0.5 delay; counters reset on each entry.
                /// </summary>
                protected override void EnterState()
                {
                    base.EnterState();

                    _activeCount = 0;
                    _currentIndex = 0;

                    _reqids = new Dictionary<int, WwwContents>();
                    DelayFrameUpdate(0.5f);
                    SetFrameUpdateHandler(ProcessImageBatch);

                    AddMessageHandler<LgFsmMessages.HttpManagerMessages.RequestComplete>(ResponseHandler);
                }        

                /// <summary>
                /// Status below 300 counts as success and the texture is taken from the request;
                /// either way one slot frees up.
                /// </summary>
                private void ResponseHandler(LgFsmMessages.HttpManagerMessages.RequestComplete obj)
                {
                    if (_reqids.ContainsKey(obj.RequestId))
                    {
                        WwwContents w = _reqids[obj.RequestId];
                        var msg = BbhFsmMessages.Server.PlayfabLeaderboardImageResult.Create();
                        msg.Success = (obj.StatusCode < 300);
                        msg.UID = w.UID;

                        if (msg.Success)
                        {
                            msg.Image = w.WWW.TextureResult;
                        }

                        BroadcastMessage(msg);
                        _activeCount--;
                    }
                }

                /// <summary>
                /// Issues at most one request per update: an entry with no picture URL is skipped
                /// without using a slot, and a full set of five waits 0.5. Example: 12 entries with
                /// URLs start one per update until five are active, then wait for replies. After
                /// the last entry it checks every 1.0 until all replies are in, then ends.
                /// </summary>
                private void ProcessImageBatch()
                {
                    if(_currentIndex < parentFsm._ldb.Count)
                    {
                        // throttle the http concurrency
                        if(_activeCount < 5)
                        {
                            BbhFsmMessages.Server.PlayfabLeaderboardEntry entry = parentFsm._ldb[_currentIndex];
                            if(!string.IsNullOrEmpty(entry.PictureUrl))
                            {
                                WwwContents w;
                                w.WWW = HttpManager.CreateRequest(entry.PictureUrl);
                                w.UID = entry.UID;
                                _reqids.Add(HttpManager.ServiceRequest(parentFsm.InstanceId, w.WWW, 5.0f), w);
                                _activeCount++;
                            }
                            _currentIndex++;
                        }
                        else
                        {
                            DelayFrameUpdate(0.5f);
                        }
                    }
                    else if(_activeCount > 0)
                    {
                        DelayFrameUpdate(1.0f);
                    }
                    else
                    {                        
                        SwapState(null);
                    }
                }

                /// <summary>
                /// Runs on normal completion and on Stop alike, so listeners always get the
                /// finished message.
                /// </summary>
                protected override void ExitState()
                {
                    var msg = BbhFsmMessages.Server.PlayfabLeaderboardImageFinished.Create();
                    BroadcastMessage(msg);
                    parentFsm.DestroySafe();
                }
            }

        }
        #endregion
    }
}
