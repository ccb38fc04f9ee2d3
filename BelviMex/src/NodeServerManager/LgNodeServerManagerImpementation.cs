/*
 * Sends POST requests to a game node server and routes each reply back to the state machine that
 * asked for it. DoPostRequest picks a base URL, attaches the serialized session for private calls,
 * and registers the request under its HTTP id in _ActiveRequests. RunningState receives the HTTP
 * completion messages, parses the JSON, and delivers a success or error message to the caller's
 * callback. Failed requests go to _ReattemptList and are re-sent later. A successful login stores
 * the session that later private calls reuse. Init must run first, because requests are only sent
 * while RunningState is active.
 */
using UnityEngine;
using BelviMex.CoreClasses;
using System.Collections.Generic;

namespace BelviMex.NodeServerManager
{
	internal class LgNodeServerManagerImpementation : ILgNodeServerManager
	{
		/// <summary>
		/// Keeps one request's details across retries: the callback to notify, the www object to
		/// re-send, how to read the reply, and retry bookkeeping. httpReqId is reused on each
		/// re-send, so the caller's id stays stable.
		/// </summary>
		private class NodeServerRequest : LgBaseClass
		{
			public NodeServerRequest(int fsmCallback, LgWww www, bool isPublic, float timeout, ServerRequestType type = ServerRequestType.GameSpecific)
			{
				_FsmCallback = fsmCallback;
				_Www = www;
				_IsPublic = isPublic;
				_Type = type;
				_Timeout = timeout;
			}

			public int _FsmCallback;
			public LgWww _Www;
			public bool _IsPublic;
			public ServerRequestType _Type;
			/// <summary>
			/// Counts failures; while it is 0, the next failure is retried instead of being
			/// reported to the caller.
			/// </summary>
			public int _FailCount;
			/// <summary>
			/// Time in seconds since the epoch after which FrameUpdate re-sends this request.
			/// </summary>
			public double _ReattemptTime;
			public int httpReqId;
			public float _Timeout;
		}

		//a small dictionary object that just contains the parms that the server reads, saves conversion overhead to use a dedicated class
		private class SessionWrapper : LgJsonDictionary
		{
			/// <summary>
			/// Reads only the user id and the dev flag from the "user" node of a login reply.
			/// </summary>
			public class SessionUser : LgJsonDictionary
			{
				public string Uid { get { return GetValue<string>("uid"); } }
				public bool IsDev { get { return GetValue<bool>("dev"); } }
			}

			public SessionWrapper() : base()
			{

			}

			public SessionUser User { get { return GetNode<SessionUser>("user"); } }
			public ActiveSession Session { get { return GetNode<LgNodeServerManagerImpementation.ActiveSession>("session"); } }
			/// <summary>
			/// Read from "userEpoch"; it is 0 when the key is missing.
			/// </summary>
			public double CreatedDate { get { return GetValue<double>("userEpoch", 0); } }
		}

		/// <summary>
		/// Session data from the server. GetApiServer reads its host and port, and the whole node
		/// is serialized back into every private request and every retry.
		/// </summary>
		private class ActiveSession : LgJsonDictionary
		{
			public ActiveSession() : base() { }

			public string Uid { get { return GetValue<string>("uid"); } }
			public double Expiry { get { return GetValue<double>("expiry", 0); } }
			public string ApiServer { get { return GetValue<string>("apiHost"); } }
			public string ApiPort { get { return GetValue<string>("apiPort"); } }
		}

		/// <summary>
		/// Envelope of a private endpoint reply. Missing keys fall back to false, -1 or null.
		/// </summary>
		private class ServerResponse : LgJsonDictionary
		{
			public ServerResponse() : base()
			{ }
			public bool Success { get { return GetValue<bool>("success", false); } }
			public float TimeInRoute { get { return GetValue<float>("timeInRoute", -1); } }
			public double Timestamp { get { return GetValue<double>("ts", -1); } }
			public string PayloadJsonString { get { return GetValue<string>("payload"); } }


			/// <summary>
			/// The server can send the payload either as a nested JSON object or as a JSON string.
			/// The first case reuses the parsed node, and the second parses the string read-only.
			/// </summary>
			public ILgNodeServerManager.PayloadData DecodePayload()
			{
				ILgNodeServerManager.PayloadData data = null;
				object payload = GetObject("payload");
				if (payload is LgJsonDictionary)
				{
					data = GetNode<ILgNodeServerManager.PayloadData>("payload");
				}
				else
				{
					data = LgJsonNode.CreateFromJsonString<ILgNodeServerManager.PayloadData>(this.PayloadJsonString, LgJsonNode.Permissions.READONLY, true);
				}
				
				return data;
			}
		}

		private string _LoginServerUrl;
		private string _ProductVersion;
		/// <summary>
		/// Used by GetApiServer only once a session exists; Init sets it from its apiServer
		/// argument.
		/// </summary>
		internal string API_SERVER_OVERRIDE;
		/// <summary>
		/// Replaces the login URL for requests sent before any session is stored.
		/// </summary>
		internal string LOGIN_SERVER_OVERRIDE;
		/// <summary>
		/// Highest "ts" value seen in private replies; it only ever increases.
		/// </summary>
		private double _MostRecentServerTimestamp;
		/// <summary>
		/// Seconds to wait before a failed request is re-sent, 3.5 unless params say otherwise.
		/// </summary>
		private float _ReattemptDelay;
		private double _UserCreatedTimestamp;

		//requests we are going to reset later
		private Dictionary<int, NodeServerRequest> _ActiveRequests;
		/// <summary>
		/// Failed requests waiting for their _ReattemptTime. Requests in this list are removed from
		/// _ActiveRequests until FrameUpdate re-sends them.
		/// </summary>
		private List<NodeServerRequest> _ReattemptList;

		//once we login, we save off the users session - any request seemlessly re-attach this session - and if its in the payload, we update it (or the server resets it on a new session)
		private ActiveSession _ActiveSession;

		//after unpausing the app, for X seconds, we should route our initial calls towards the login server.  we dont unpause until we make a successful login/segger/xxx call, so after this unpause
		//the first successful call will get us back on our correct api server    
		private double _ReturningFromPausedCountdown;


		internal LgNodeServerManagerImpementation()
		{
			// The default request timeout depends on platform: 18 s on mobile and 12 s elsewhere,
			// unless params override it. A timeout of -1 passed to DoPostRequest selects this
			// value.
			_ReattemptDelay = Core.GetParams().TryGetValue<float>("NodeServerReattemptDelay", 3.5f);
			_ActiveRequests = new Dictionary<int, NodeServerRequest>();
			_ReattemptList = new List<NodeServerRequest>();
			if (LgBaseClass.IsMobile())
			{
				DEFAULT_ENDPOINT_TIMEOUT = Core.GetParams().GetValue<float>("LgNodeServerDefaultMobileRequestTimeout", 18);
			}
			else
			{
				DEFAULT_ENDPOINT_TIMEOUT = Core.GetParams().GetValue<float>("LgNodeServerDefaultRequestTimeout", 12);
			}
			_MostRecentServerTimestamp = 0;
		}

		/// <summary>
		/// Empties and drops both request collections, so requests can no longer be tracked or
		/// retried after this.
		/// </summary>
		public override void DoDestroy()
		{
			base.Destroy();
			_ActiveRequests.Clear();
			_ActiveRequests = null;
			_ReattemptList.Clear();
			_ReattemptList = null;
		}

		/// <summary>
		/// Outside debug builds this only asserts on the NodeSeverAllowMachineLogin flag and
		/// returns -1 without sending anything. In debug builds it posts a public Login request, so
		/// the reply goes through HandleLoggedIn.
		/// </summary>
		public override int LoginWithMachineId_DevOnly(int fsmCallback, string uniqueId, string name = null)
		{
			int ret = -1;
			bool bShouldAllow = Core.GetParams().TryGetValue<bool>("NodeSeverAllowMachineLogin", false);
			if (!LgBaseClass.IsDebug())
			{
				LgBaseClass.Assert(bShouldAllow, "Only valid to call this in debug builds, or if you enable the override in params.");
			}
			else
			{
				Dictionary<string, object> dataPayload = new Dictionary<string, object>();
				dataPayload.Add("machine", uniqueId);
				dataPayload.Add("machineId", GetMachineId());
				dataPayload.Add("platform", Application.platform);
				if (!string.IsNullOrEmpty(_ProductVersion))
				{
					dataPayload.Add("productVersion", _ProductVersion);
				}
				if (!string.IsNullOrEmpty(name))
				{
					dataPayload.Add("name", name);
				}
				ret = DoPostRequest(
					fsmCallback, "/users/authMachine", dataPayload, true, ServerRequestType.Login,
					Core.GetParams().GetValue<float>("LgNodeServerLoginTimeout", 10)
				);
			}
			return ret;
		}

		/// <summary>
		/// Posts a public Login request. The timeout param defaults to -1, which DoPostRequest
		/// replaces with DEFAULT_ENDPOINT_TIMEOUT.
		/// </summary>
		public override int LoginWithFacebook(int fsmCallback, string fbid, string accessToken, string expirationToken, string name = null)
		{
			Dictionary<string, object> dataPayload = new Dictionary<string, object>();
			dataPayload.Add("fbid", fbid);
			dataPayload.Add("accessToken", accessToken);
			dataPayload.Add("expiration", expirationToken);
			dataPayload.Add("machineId", GetMachineId());
			dataPayload.Add("platform", Application.platform);

			if (!string.IsNullOrEmpty(_ProductVersion))
			{
				dataPayload.Add("productVersion", _ProductVersion);
			}
			if (!string.IsNullOrEmpty(name))
			{
				dataPayload.Add("name", name);
			}

			return DoPostRequest(fsmCallback, "/users/authWithFacebook", dataPayload, true, ServerRequestType.Login, Core.GetParams().GetValue<float>("LgNodeServerLoginTimeout", -1));
		}

		/// <summary>
		/// Same flow as the Facebook login: the Login type makes the reply store the session and
		/// user, and the optional facebookId is sent as "fbid" only when it is non-empty.
		/// </summary>
		public override int LoginWithPlayfabToken(int fsmCallback, string token, string facebookId = null)
		{
			Dictionary<string, object> dataPayload = new Dictionary<string, object>();
			dataPayload.Add("playfabToken", token);
			dataPayload.Add("machineId", GetMachineId());
			dataPayload.Add("platform", Application.platform);

			if (!string.IsNullOrEmpty(_ProductVersion))
			{
				dataPayload.Add("productVersion", _ProductVersion);
			}
			if (!string.IsNullOrEmpty(facebookId))
			{
				dataPayload.Add("fbid", facebookId);
			}

			LgBaseClass.LogError("servicing playfab login");
			return DoPostRequest(fsmCallback, "/users/authWithPlayfab", dataPayload, true, ServerRequestType.Login, Core.GetParams().GetValue<float>("LgNodeServerLoginTimeout", -1));
		}


		/// <summary>
		/// Sent as a private request, so the caller must be logged in and the session is attached.
		/// Its reply goes through HandlePrivateResponse; the None type only matters for public
		/// replies.
		/// </summary>
		public override int Dev_TestError(int fsmCallback, string message, Dictionary<string, object> data, bool fatal, bool success)
		{
			Dictionary<string, object> dataPayload = new Dictionary<string, object>();
			dataPayload.Add("message", message);
			dataPayload.Add("object", LgJsonNode.SerializeDictionary(data));
			dataPayload.Add("fatal", fatal);
			dataPayload.Add("success", success);

			return DoPostRequest(fsmCallback, "/test_error_payload", dataPayload, false, ServerRequestType.None, DEFAULT_ENDPOINT_TIMEOUT);
		}

		/// <summary>
		/// The shorter overload always uses the GameSpecific type, so a public reply reaches the
		/// caller as the decoded dictionary.
		/// </summary>
		public override int DoPostRequest(int fsmCallback, string endpoint, Dictionary<string, object> data, bool bIsPublic, float timeoutSeconds)
		{
			return DoPostRequest(fsmCallback, endpoint, data, bIsPublic, ServerRequestType.GameSpecific, timeoutSeconds);
		}

		public override string GetMachineId()
		{
			// Gives the device name, an underscore, and then either "UnityEditor" or the browser
			// reported by the webplayer manager.
			string machineId = SystemInfo.deviceName + "_";
			if (LgBaseClass.IsEditor())
			{
				machineId += "UnityEditor";
			}
			else
			{
				machineId += this.WebplayerManager.Browser;
			}
			return machineId;
		}


		/// <summary>
		/// Must be called before any request: it stores the URLs and switches to RunningState, and
		/// DoPostRequest sends nothing in any other state. The "http" prefix check also accepts
		/// "https".
		/// </summary>
		public override void Init(string loginServer, string apiServer, string productVersion)
		{
			API_SERVER_OVERRIDE = apiServer;
			_LoginServerUrl = loginServer;
			_ProductVersion = productVersion;

			LgBaseClass.DebugAssert(_LoginServerUrl != null, "You must specify the NodeServerDomain in serialized data");
			LgBaseClass.DebugAssert(_LoginServerUrl.StartsWith("http"), "You must specify a protocol: " + _LoginServerUrl);
			SwapState(new RunningState());
		}

		public override double GetMostRecentServerTimestamp()
		{
			return _MostRecentServerTimestamp;
		}

		public override double GetUserCreatedDate()
		{
			return _UserCreatedTimestamp;
		}

		/// <summary>
		/// Without a session this returns the login URL, even if API_SERVER_OVERRIDE is set. With a
		/// session, the scheme follows the login URL's scheme and the host comes from the session's
		/// apiHost. ":" and apiPort are appended only when the port is non-empty, and a non-empty
		/// override then replaces the whole result.
		/// </summary>
		public override string GetApiServer()
		{
			string apiServer = _LoginServerUrl;
			if (_ActiveSession != null)
			{
				if (_LoginServerUrl.StartsWith("https"))
				{
					apiServer = "https://" + _ActiveSession.ApiServer;
				}
				else
				{
					apiServer = "http://" + _ActiveSession.ApiServer;
				}
				if (!string.IsNullOrEmpty(_ActiveSession.ApiPort))
				{
					apiServer = apiServer + ":" + _ActiveSession.ApiPort;
				}
				if (!string.IsNullOrEmpty(API_SERVER_OVERRIDE))
				{
					apiServer = API_SERVER_OVERRIDE;
				}
			}

			return apiServer;
		}

		/// <summary>
		/// For public replies, only Login and GameSpecific reach the caller; other types are only
		/// logged. Private replies ignore the type.
		/// </summary>
		internal enum ServerRequestType
		{
			None,
			Login,
			GetUserData,
			SetUserData,
			GameSpecific
		}

		/// <summary>
		/// Returns the HTTP manager's request id, or -1 if the manager is not in RunningState, for
		/// example after a fatal error. The base URL is the API server when a session exists,
		/// otherwise LOGIN_SERVER_OVERRIDE if set, otherwise the login URL.
		/// </summary>
		public int DoPostRequest(int fsmCallback, string endpoint, Dictionary<string, object> data, bool bIsPublic, ServerRequestType type, float timeoutSeconds)
		{
            LgBaseClass.DebugAssert(endpoint.StartsWith("/"), "Expected / at start of endpoint path?!");
            int ret = -1;

			if (timeoutSeconds == -1)
			{
				timeoutSeconds = DEFAULT_ENDPOINT_TIMEOUT;
			}

			if (IsCurrentState(typeof(RunningState)))
			{
				string baseServerLoc = _LoginServerUrl;
				if (_ActiveSession != null)
				{
					baseServerLoc = GetApiServer();
				}
				else if (LOGIN_SERVER_OVERRIDE != null)
				{
					baseServerLoc = LOGIN_SERVER_OVERRIDE;
				}

				LgWww www = null;
				www = HttpManager.CreateRequest(baseServerLoc + endpoint, WwwVerb.POST, BelviMex.HttpManager.ILgHttpManager.RequestEngine.WwwUnity);

				// Public endpoints send only the caller's data. Private ones also carry the
				// serialized session, which is why they need a prior login.
				if (bIsPublic)
				{
				}
				else
				{
					LgBaseClass.DebugAssert(IsLoggedIn, "Not logged in, dont call private endpoints");
					LgBaseClass.DebugAssert(User != null, "User is null - not sure how this happened.");
					LgBaseClass.DebugAssert(_ActiveSession != null, "Session is null, cant call private endpoints");
					www.AddField("session", _ActiveSession.Serialize());
				}

				if (data != null)
				{
					foreach (KeyValuePair<string, object> kvp in data)
					{
						www.AddField(kvp.Key, kvp.Value);
					}
				}

				// Dictionary.Add throws if the HTTP manager hands back an id that is still
				// registered; RequestHandler removes ids as they complete.
				ret = HttpManager.ServiceRequest(InstanceId, www, timeoutSeconds);
				NodeServerRequest req = new NodeServerRequest(fsmCallback, www, bIsPublic, timeoutSeconds, type);
				_ActiveRequests.Add(ret, req);
				req.httpReqId = ret;
			}
			return ret;
		}

		/// <summary>
		/// A null options value is replaced with an empty dictionary, so "options" is always
		/// present in the payload. Like the other Mongo calls, this is a public request using the
		/// login timeout param, which defaults to 10 s.
		/// </summary>
		public override int MongoOperationFind(int fsmCallback, string collectionName, Dictionary<string, object> query, Dictionary<string, object> options = null)
		{
			int ret = -1;

			Dictionary<string, object> dataPayload = new Dictionary<string, object>();
			dataPayload.Add("query", LgJsonNode.SerializeDictionary(query));
			if (options == null)
				options = new Dictionary<string, object>();
			dataPayload.Add("options", LgJsonNode.SerializeDictionary(options));
			dataPayload.Add("collection", collectionName);
			ret = DoPostRequest(fsmCallback, "/mongo_find", dataPayload, true, Core.GetParams().GetValue<float>("LgNodeServerLoginTimeout", 10));
			return ret;
		}

		public override int MongoOperationInsert(int fsmCallback, string collectionName, Dictionary<string, object> data)
		{
			int ret = -1;

			Dictionary<string, object> dataPayload = new Dictionary<string, object>();
			dataPayload.Add("data", LgJsonNode.SerializeDictionary(data));
			dataPayload.Add("collection", collectionName);
			ret = DoPostRequest(fsmCallback, "/mongo_insert", dataPayload, true, Core.GetParams().GetValue<float>("LgNodeServerLoginTimeout", 10));
			return ret;
		}

		public override int MongoOperationRemove(int fsmCallback, string collectionName, Dictionary<string, object> query)
		{
			int ret = -1;

			Dictionary<string, object> dataPayload = new Dictionary<string, object>();
			dataPayload.Add("query", LgJsonNode.SerializeDictionary(query));
			dataPayload.Add("collection", collectionName);
			ret = DoPostRequest(fsmCallback, "/mongo_remove", dataPayload, true, Core.GetParams().GetValue<float>("LgNodeServerLoginTimeout", 10));
			return ret;
		}

		/// <summary>
		/// Backslashes are doubled first, so the backslashes added before quotes are not doubled
		/// again. For example, a"b becomes a\"b.
		/// </summary>
		private static string EscapeJsonString(string value)
		{
			return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
		}

		/// <summary>
		/// Builds the query, data and options JSON objects by hand. Strings are quoted and escaped,
		/// bools are lowercased (True becomes true), null becomes null, and other values are
		/// formatted with the invariant culture, so 1.5 stays 1.5 whatever the locale. For example,
		/// name "x" and n 2 give {"name" : "x", "n" : 2}.
		/// </summary>
		public override int MongoOperationUpdate(int fsmCallback, string collectionName, Dictionary<string, object> data, Dictionary<string, object> query, Dictionary<string, object> options = null)
		{
			
			int ret = -1;
			
			string queryAsString = "{";
			foreach (KeyValuePair<string, object> item in query)
			{
				queryAsString += "\"" + EscapeJsonString(item.Key) + "\" : ";
				if (item.Value is string)
				{
					queryAsString += "\"" + EscapeJsonString(item.Value.ToString()) + "\"";
				}
				else if (item.Value is bool)
				{
					queryAsString += item.Value.ToString().ToLower();
				}
				else
				{
					queryAsString += (item.Value == null ? "null" : System.Convert.ToString(item.Value, System.Globalization.CultureInfo.InvariantCulture));
				}
				queryAsString += ", ";
			}
			// Removes the trailing ", ". For an empty query the string is just "{", and Max keeps
			// that one character, so the result is "{}" instead of an exception.
			queryAsString = queryAsString.Substring(0, System.Math.Max(1, queryAsString.Length - 2));
			queryAsString += "}";
			
			string dataAsString = "{";
			foreach (KeyValuePair<string, object> item in data)
			{
				dataAsString += "\"" + EscapeJsonString(item.Key) + "\" : ";
				if (item.Value is string)
				{
					dataAsString += "\"" + EscapeJsonString(item.Value.ToString()) + "\"";
				}
				else if(item.Value is bool)
				{
					dataAsString += item.Value.ToString().ToLower();
				}
				else
				{
					dataAsString += (item.Value == null ? "null" : System.Convert.ToString(item.Value, System.Globalization.CultureInfo.InvariantCulture));
				}
				dataAsString += ", ";
			}
			dataAsString = dataAsString.Substring(0, System.Math.Max(1, dataAsString.Length - 2));
			dataAsString += "}";

			Dictionary<string,object> dataPayload = new Dictionary<string, object>();
			dataPayload.Add("query", queryAsString);
			dataPayload.Add("data", dataAsString);
			string optionsString = string.Empty;
			// Options are checked for null or empty first, so the trim below always has a trailing
			// ", " to remove.
			if(options == null || options.Count < 1)
			{
				optionsString = "{}";
			}
			else
			{
				optionsString = "{";
				foreach(KeyValuePair<string, object> item in options)
				{
					optionsString += "\"" + EscapeJsonString(item.Key) + "\" : ";
					if (item.Value is string)
					{
						optionsString += "\"" + EscapeJsonString(item.Value.ToString()) + "\"";
					}
					else if(item.Value is bool)
					{
						optionsString += item.Value.ToString().ToLower();
					}
					else
					{
						optionsString += (item.Value == null ? "null" : System.Convert.ToString(item.Value, System.Globalization.CultureInfo.InvariantCulture));
					}
					optionsString += ", ";
				}
				optionsString = optionsString.Substring(0, optionsString.Length - 2);
				optionsString += "}";
			}

			dataPayload.Add("options", optionsString);
			dataPayload.Add("collection", collectionName);

			// Logs every payload string as a warning before sending.
			foreach(KeyValuePair<string, object> item in dataPayload)
			{
				LogWarning("payload value: " + item.Value);
			}

			ret = DoPostRequest(fsmCallback, "/mongo_update", dataPayload, true, Core.GetParams().GetValue<float>("LgNodeServerLoginTimeout", 10));

			return ret;
		}

		/// <summary>
		/// On resume, sets a window (5 s by default) during which HandleRequestFailed keeps
		/// retrying failures instead of reporting them.
		/// </summary>
		public override void DoOnApplicationPause(bool bPaused)
		{
			if (!bPaused)
			{
				_ReturningFromPausedCountdown = Core.GetParams().GetValue<float>("LgNodeServerReturnPausedCountdown", 5);
			}
		}

		/// <summary>
		/// Switching to FatalErrorOfflineState stops message handling and makes DoPostRequest
		/// return -1; repeated calls do nothing once offline.
		/// </summary>
		public override void GoOffline()
		{
			if (!IsCurrentState(typeof(FatalErrorOfflineState)))
			{
				LgBaseClass.LogError("Taking node server to offline state - no further requests will be processed.");
				SwapState(new FatalErrorOfflineState());
			}
		}

		/// <summary>
		/// The only state that sends requests and handles their replies. It listens for HTTP
		/// completions, re-sends retries whose time has come, and counts down the post-pause
		/// window.
		/// </summary>
		private class RunningState : LgFsmState<LgNodeServerManagerImpementation>
		{
			protected override void EnterState()
			{
				this.AddMessageHandler<LgFsmMessages.HttpManagerMessages.RequestComplete>(RequestHandler, false);
			}
			protected override void FrameUpdate()
			{
				base.FrameUpdate();

				double ts = LgDateTime.GetSecondsFromEpoch();

				// ix-- after RemoveAt keeps the index on the element that moved into the removed
				// slot, so no queued retry is skipped.
				for (int ix = 0; ix < parentFsm._ReattemptList.Count; ix++)
				{
					NodeServerRequest req = parentFsm._ReattemptList[ix];
					if (req._ReattemptTime < ts)
					{
						parentFsm._ReattemptList.RemoveAt(ix--);

						//add lg session to payload
						if (parentFsm._ActiveSession != null)
						{
							// Adds the current session, which may have been replaced by a newer
							// reply since the request was first built.
							req._Www.AddField("session", parentFsm._ActiveSession.Serialize());
						}

						// Re-sends under the original httpReqId and registers it again, so the
						// completion message maps back to the same request and callback.
						bool bReserviced = LgBaseClass.HttpManagerImplementation.ReServiceRequest(parentFsm.InstanceId, req._Www, req.httpReqId, req._Timeout);
						LgBaseClass.DebugAssert(bReserviced, "Failed to reservice request: " + req._Www.Url);
						parentFsm._ActiveRequests.Add(req.httpReqId, req);
					}
				}
				float framesTime = 0.1f;
				DelayFrameUpdate(framesTime);

				// Each pass subtracts 0.1 and clamps at 0, so a 5 s countdown reaches 0 after 50
				// passes.
				parentFsm._ReturningFromPausedCountdown -= framesTime;
				if(parentFsm._ReturningFromPausedCountdown < 0)
				{
					parentFsm._ReturningFromPausedCountdown = 0;
				}
			}

			/// <summary>
			/// Replies with a status of 400 or more, or with any error string, count as failures.
			/// Ids not found in _ActiveRequests are only logged. The id is removed before handling,
			/// and a retry re-registers it later.
			/// </summary>
			private void RequestHandler(LgFsmMessages.HttpManagerMessages.RequestComplete obj)
			{
				NodeServerRequest req = null;
				if (parentFsm._ActiveRequests.TryGetValue(obj.RequestId, out req))
				{
					parentFsm._ActiveRequests.Remove(obj.RequestId);
					if (obj.StatusCode < 400 && string.IsNullOrEmpty(obj.ErrorString))
					{
						HandleRequestMade(obj, req);
					}
					else
					{
						HandleRequestFailed(obj, req, obj.ErrorString);
					}
				}
				else
				{
					LogError("Unknown request: " + obj.RequestId);
				}
			}

			private void HandleRequestFailed(LgFsmMessages.HttpManagerMessages.RequestComplete obj, NodeServerRequest r, string error)
			{
				// A request is retried once normally, but during the post-pause window every
				// failure is retried. Otherwise the caller receives an error message carrying the
				// request id and URL.
				if (r._FailCount == 0 || parentFsm._ReturningFromPausedCountdown > 0)
				{
					LogWarning("initial fail calling: " + r._Www.Url + ", [" + obj.ErrorString + "] delay try again.");
					r._FailCount++;
					r._ReattemptTime = LgDateTime.GetSecondsFromEpoch() + parentFsm._ReattemptDelay;
					parentFsm._ReattemptList.Add(r);
				}
				else
				{
					LogError("Failed calling: " + r._Www.Url + " with error: " + error + ", killing request.");
					SendMessage(LgFsmMessages.NodeServerManagerMessages.RequestComplete.CreateError(obj.RequestId, false, obj.Url, error), r._FsmCallback);
				}
			}

			private void HandleRequestMade(LgFsmMessages.HttpManagerMessages.RequestComplete obj, NodeServerRequest r)
			{
				LgJsonDictionary dataWrapper = null;
				try
				{
					// A reply that is not valid JSON is handled as a failure with the parse
					// exception's message. dataWrapper then stays null, so no response handler
					// runs.
					dataWrapper = LgJsonNode.CreateFromJsonString<LgJsonDictionary>(obj.TextResultString, LgJsonNode.Permissions.READONLY, false);
				}
				catch (System.Exception ex)
				{
					HandleRequestFailed(obj, r, ex.Message);
				}

				if (dataWrapper != null)
				{
					if (r._IsPublic)
					{
						HandlePublicResponse(obj, r, dataWrapper);
					}
					else
					{
						HandlePrivateResponse(obj, r, dataWrapper);
					}
				}
			}

			private void HandlePublicResponse(LgFsmMessages.HttpManagerMessages.RequestComplete obj, NodeServerRequest req, LgJsonDictionary decodedResult)
			{
				// A login reply stores the session, user and creation date. The caller receives an
				// empty dictionary rather than the raw reply.
				if (req._Type == ServerRequestType.Login)
				{
					SessionWrapper sessionResponse = LgJsonNode.DownCast<SessionWrapper>(decodedResult);

					HandleLoggedIn(sessionResponse.Session, sessionResponse.User.IsDev);
					parentFsm._UserCreatedTimestamp = sessionResponse.CreatedDate;
					SendMessage(LgFsmMessages.NodeServerManagerMessages.RequestComplete.Create(
						obj.RequestId, true, obj.Url, LgJsonNode.Create<LgJsonDictionary>(LgJsonNode.Permissions.CREATABLE)
					),
					req._FsmCallback);
				}
				else if (req._Type == ServerRequestType.GameSpecific)
				{
					SendMessage(LgFsmMessages.NodeServerManagerMessages.RequestComplete.Create(
						obj.RequestId, true, obj.Url, decodedResult
					),
					req._FsmCallback);
				}
				else
				{
					LogError("Unknown server request type was made: " + req._Type);
				}
			}

			/// <summary>
			/// The timestamp is kept as a running maximum. A payload without an error replaces the
			/// active session with the reply's "session" node and reaches the caller. A fatal error
			/// broadcasts FatalError and takes the manager offline. Other errors, an unparsable
			/// payload and an empty reply go through HandleRequestFailed, so they are retried once.
			/// </summary>
			private void HandlePrivateResponse(LgFsmMessages.HttpManagerMessages.RequestComplete obj, NodeServerRequest req, LgJsonDictionary decodedResult)
			{
				//only downcast to serve response, since thats all we want
				ServerResponse serverRespose = LgJsonNode.DownCast<ServerResponse>(decodedResult);
				
				if (!serverRespose.IsNullOrEmpty())
				{
					if (parentFsm._MostRecentServerTimestamp < serverRespose.Timestamp)
					{
						parentFsm._MostRecentServerTimestamp = serverRespose.Timestamp;
					}
					ILgNodeServerManager.PayloadData payloadData = serverRespose.DecodePayload();
					if (payloadData != null && !payloadData.IsError())
					{
						SessionWrapper sessionResponse = LgJsonNode.DownCast<SessionWrapper>(decodedResult);
						parentFsm._ActiveSession = sessionResponse.Session;
						
						SendMessage(LgFsmMessages.NodeServerManagerMessages.RequestComplete.Create(
							obj.RequestId, true, obj.Url, payloadData),
							req._FsmCallback);
					}
					else
					{
						LogError("Payload Get Error: " + (payloadData != null ? payloadData.GetError().Code.ToString() : "null"));

						if (payloadData != null && payloadData.GetError().Fatal)
						{
							BroadcastMessage(LgFsmMessages.NodeServerManagerMessages.FatalError.Create(payloadData.GetError().Message, payloadData.GetError().Code));
							SwapState(new FatalErrorOfflineState());
						}
						else
						{
							//If payloadDat == null, it means the server responded and everything is fine
							//but our data didnt, so SOME sort of json conversion issue occured, i mean theres lg issues here
							//but its impossible to continue and would be a post-product issue at this point, so we just keep it as is
							if (payloadData == null)
							{
								HandleRequestFailed(obj, req, "Payload couldnt be parsed as expected" + serverRespose.PayloadJsonString + " from endpoint: " + obj.Url);
							}
							else
							{
								HandleRequestFailed(obj, req, payloadData.GetError().Message);
							}
						}
					}
				}
				else
				{
					HandleRequestFailed(obj, req, "Null response from server, or didnt decode to json format");
				}
			}

			/// <summary>
			/// Sets the logged-in flag, the session later used for API routing and private calls,
			/// and a new user object built from the session uid and dev flag.
			/// </summary>
			private void HandleLoggedIn(ActiveSession session, bool bIsDev)
			{
				LgBaseClass.DebugAssert(session != null && !session.IsNullOrEmpty(), "Invalid session");
				parentFsm._bLoggedIn = true;
				parentFsm._ActiveSession = session;
				parentFsm._User = new LgNodeServerUserImpementation(session.Uid, bIsDev);

				LgBaseClass.LogWarning("Logged in user: " + session.Uid);

			}
		}
		/// <summary>
		/// Has no handlers. Once entered, replies are no longer processed and DoPostRequest returns
		/// -1.
		/// </summary>
		private class FatalErrorOfflineState : LgFsmState<LgNodeServerManagerImpementation>
		{

		}
	}
}
