// Client of the maker's product config service: fetches the settings the boot applies over the
// shipped data (tunables, sheet overrides, server notice, dev-device list), and lets the cheats
// menu post a settings workbook for this device.
//
// Where: the base url is the EngineParams value "ProductsConfigServer" (or, for a development
// accessor, "ProductsConfigDevServer" when that one is set), e.g. "http://127.0.0.1:8081". No host
// is built in; without the param every call fails. Timeout: EngineParams "ProductsConfigTimeout"
// in seconds (default 20).
//
// Both calls are HTTP POSTs with a JSON body (Content-Type: application/json), sent through the
// HttpManager (LgWww over WWW). The reply is JSON; any status of 400 or more, a transport error or
// a body that is not a JSON object counts as failed.
//
// 1) FetchData:  POST <server>/products/fetch
//    request   {"ProductName":"<name>","ProductVersion":"<x.y.z>","Dev":false,"DeviceId":"<id>"}
//    reply     every key optional, {} is a valid answer:
//              {
//                "GameTunables": { "<tunable>": <value>, ...,
//                                  "Web"|"WebGL"|"Android"|"Amazon"|"Ios": { "<tunable>": <value> },
//                                  "Sheet_<SheetName>": { "<rowId>": { <row> } } },
//                "DevDevices":   "<device ids, any separator>",
//                "Versions":     { "<ProductVersion>": {
//                                    "SerializedData": "<workbook, as in SerializedGameData.txt>",
//                                    "ServerMessage" | "ServerMessageIos" | "ServerMessageAndroid" |
//                                    "ServerMessageAmazon": { "Title","Message","Button1","Button2",
//                                                             "ExternalLink","Enabled","Blocking" } } },
//                "UserOverride": "<workbook posted for this DeviceId by PostUserOverride>"
//              }
//    answer    AccessorMessage: SerializedData = UserOverride (IsUserOverride = true) when the reply
//              has one, else Versions[ProductVersion].SerializedData; GetNode / GetValue read the
//              reply's top level, GetVersionDataNode reads Versions[ProductVersion].
//
// 2) PostUserOverride:  POST <server>/products/override
//    request   {"ProductName":..,"ProductVersion":..,"Dev":..,"DeviceId":..,"SerializedData":"<workbook>"}
//    reply     {"success":true}  (stored; later fetches from that DeviceId return it as UserOverride)
//    answer    AccessorMessage with IsUserOverride = true and the posted SerializedData.
//
// The answer is broadcast, so whoever registered a handler for AccessorMessage gets it.

using System.Collections.Generic;
using BelviMex;
using BelviMex.CoreClasses;
using BelviMex.HttpManager;

namespace BbhGame
{
    /// <summary>
    /// Fetches this product version's settings from the config service, or posts a settings
    /// override for this device, and answers with an AccessorMessage. After a fetch the reply stays
    /// readable through GetNode, GetValue and GetVersionDataNode; after a failed fetch or a post the
    /// accessor goes back to the null state.
    /// </summary>
    public class LeviathanProductsAccessor : LgFsm
    {
        #region Protocol

        public const string PARAM_SERVER = "ProductsConfigServer";
        public const string PARAM_DEV_SERVER = "ProductsConfigDevServer";
        public const string PARAM_TIMEOUT = "ProductsConfigTimeout";

        public const string ENDPOINT_FETCH = "/products/fetch";
        public const string ENDPOINT_OVERRIDE = "/products/override";

        const string KEY_PRODUCT_NAME = "ProductName";
        const string KEY_PRODUCT_VERSION = "ProductVersion";
        const string KEY_DEV = "Dev";
        const string KEY_DEVICE_ID = "DeviceId";
        const string KEY_SERIALIZED_DATA = "SerializedData";
        const string KEY_VERSIONS = "Versions";
        const string KEY_USER_OVERRIDE = "UserOverride";
        const string KEY_SUCCESS = "success";

        const float DEFAULT_TIMEOUT = 20f;

        #endregion

        #region Messages

        /// <summary>
        /// Answer to FetchData and PostUserOverride.
        /// </summary>
        public class AccessorMessage : LgFsmMessages.LgFsmMessage
        {
            public AccessorMessage() { }

            public bool FailedToRetrieve
            {
                get { return GetValue("FailedToRetrieve", false); }
                set { SetValue("FailedToRetrieve", value); }
            }

            public string RetrieveError
            {
                get { return GetValue("RetrieveError", string.Empty); }
                set { SetValue("RetrieveError", value); }
            }

            /// <summary>
            /// Workbook to load over the shipped data; empty when the service has none.
            /// </summary>
            public string SerializedData
            {
                get { return GetValue("SerializedData", string.Empty); }
                set { SetValue("SerializedData", value); }
            }

            /// <summary>
            /// True when SerializedData is this device's own override rather than the version's.
            /// </summary>
            public bool IsUserOverride
            {
                get { return GetValue("IsUserOverride", false); }
                set { SetValue("IsUserOverride", value); }
            }

            public static AccessorMessage Create(bool bFailed, string error, string serializedData, bool bIsUserOverride)
            {
                AccessorMessage message = CreateMessage<AccessorMessage>();
                message.FailedToRetrieve = bFailed;
                message.RetrieveError = error ?? string.Empty;
                message.SerializedData = serializedData ?? string.Empty;
                message.IsUserOverride = bIsUserOverride;
                return message;
            }
        }

        #endregion

        private string _ProductName;
        private string _ProductVersion;
        private bool _bDevelopment;

        /// <summary>
        /// Last fetched reply, or null.
        /// </summary>
        private LgJsonDictionary _Data;

        /// <param name="productName">Product the settings belong to (EngineParams ProductName).</param>
        /// <param name="productVersion">Version whose Versions entry is used.</param>
        /// <param name="bDevelopment">Asks for the development settings: sent as "Dev", and the
        /// ProductsConfigDevServer param is used when it is set.</param>
        public LeviathanProductsAccessor(string productName, string productVersion, bool bDevelopment)
            : base()
        {
            _ProductName = productName ?? string.Empty;
            _ProductVersion = productVersion ?? string.Empty;
            _bDevelopment = bDevelopment;
        }

        #region Public

        /// <summary>
        /// Starts the fetch. The AccessorMessage arrives later, so a handler registered right after
        /// this call still gets it.
        /// </summary>
        public void FetchData()
        {
            SwapState(new RequestState(false, null));
        }

        /// <summary>
        /// Posts a settings workbook as this device's override; it is served back by later fetches
        /// from this device.
        /// </summary>
        public void PostUserOverride(string serializedData)
        {
            SwapState(new RequestState(true, serializedData ?? string.Empty));
        }

        /// <summary>
        /// A top-level node of the fetched reply. Never null: a missing node is an empty one.
        /// </summary>
        public T1 GetNode<T1>(string key) where T1 : LgJsonNode, new()
        {
            T1 node = null;
            if (_Data != null && _Data.Contains(key))
            {
                node = _Data.GetNode<T1>(key);
            }
            if (node == null)
            {
                node = LgJsonNode.Create<T1>(LgJsonNode.Permissions.ReadOnly);
            }
            return node;
        }

        /// <summary>
        /// A top-level value of the fetched reply, or defaultValue.
        /// </summary>
        public T GetValue<T>(string key, T defaultValue)
        {
            T value = defaultValue;
            if (_Data != null && _Data.Contains(key))
            {
                value = _Data.GetValue<T>(key, defaultValue);
            }
            return value;
        }

        /// <summary>
        /// A node of this version's entry of the fetched reply (Versions[ProductVersion][key]).
        /// Never null: a missing node is an empty one.
        /// </summary>
        public LgJsonNode GetVersionDataNode(string key)
        {
            LgJsonDictionary versionData = GetVersionData();
            LgJsonDictionary node = null;
            if (versionData.Contains(key))
            {
                node = versionData.GetNode<LgJsonDictionary>(key);
            }
            if (node == null)
            {
                node = LgJsonNode.Create<LgJsonDictionary>(LgJsonNode.Permissions.ReadOnly);
            }
            return node;
        }

        #endregion

        #region Private

        private LgJsonDictionary GetVersionData()
        {
            LgJsonDictionary versions = GetNode<LgJsonDictionary>(KEY_VERSIONS);
            LgJsonDictionary versionData = null;
            if (versions.Contains(_ProductVersion))
            {
                versionData = versions.GetNode<LgJsonDictionary>(_ProductVersion);
            }
            if (versionData == null)
            {
                versionData = LgJsonNode.Create<LgJsonDictionary>(LgJsonNode.Permissions.ReadOnly);
            }
            return versionData;
        }

        /// <summary>
        /// Base url of the service from the engine params, without a trailing slash; empty when
        /// none is set.
        /// </summary>
        private string GetServerUrl()
        {
            string server = string.Empty;
            if (_bDevelopment)
            {
                server = Core.GetParams().GetValue<string>(PARAM_DEV_SERVER, string.Empty);
            }
            if (string.IsNullOrEmpty(server))
            {
                server = Core.GetParams().GetValue<string>(PARAM_SERVER, string.Empty);
            }
            return (server ?? string.Empty).Trim().TrimEnd('/');
        }

        #endregion

        #region States

        /// <summary>
        /// Sends one request and answers with an AccessorMessage. A successful fetch moves on to
        /// HoldingDataState; anything else ends in the null state.
        /// </summary>
        private class RequestState : LgFsmState<LeviathanProductsAccessor>
        {
            private bool _bIsOverridePost;
            private string _OverrideData;
            private int _RequestId = -1;

            public RequestState(bool bIsOverridePost, string overrideData)
            {
                _bIsOverridePost = bIsOverridePost;
                _OverrideData = overrideData;
            }

            protected override void EnterState()
            {
                base.EnterState();

                string server = parentFsm.GetServerUrl();
                if (string.IsNullOrEmpty(server))
                {
                    Finish("No product config server is set (EngineParams " + PARAM_SERVER + ")", null);
                    return;
                }

                string endpoint = _bIsOverridePost ? ENDPOINT_OVERRIDE : ENDPOINT_FETCH;
                LgWww www = HttpManager.CreateRequest(server + endpoint, WwwVerb.POST, ILgHttpManager.RequestEngine.WwwUnity);
                www.Headers["Content-Type"] = "application/json";
                www.AddField(KEY_PRODUCT_NAME, parentFsm._ProductName);
                www.AddField(KEY_PRODUCT_VERSION, parentFsm._ProductVersion);
                www.AddField(KEY_DEV, parentFsm._bDevelopment);
                www.AddField(KEY_DEVICE_ID, Core.GetDeviceUniqueId());
                if (_bIsOverridePost)
                {
                    www.AddField(KEY_SERIALIZED_DATA, _OverrideData);
                }

                // Registered before the request goes out, so the completion cannot be missed.
                AddMessageHandler<LgFsmMessages.HttpManagerMessages.RequestComplete>(RequestComplete);

                float timeout = Core.GetParams().GetValue<float>(PARAM_TIMEOUT, DEFAULT_TIMEOUT);
                _RequestId = HttpManager.ServiceRequest(parentFsm.InstanceId, www, timeout);
            }

            private void RequestComplete(LgFsmMessages.HttpManagerMessages.RequestComplete m)
            {
                if (m.RequestId != _RequestId)
                {
                    return;
                }

                if (m.StatusCode >= 400 || !string.IsNullOrEmpty(m.ErrorString))
                {
                    string error = string.IsNullOrEmpty(m.ErrorString) ? ("HTTP " + m.StatusCode) : m.ErrorString;
                    Finish("Product config request failed: " + error, null);
                    return;
                }

                LgJsonDictionary reply = null;
                string text = m.TextResultString;
                if (!string.IsNullOrEmpty(text) && text.Trim().StartsWith("{"))
                {
                    try
                    {
                        reply = LgJsonNode.CreateFromJsonString<LgJsonDictionary>(text);
                    }
                    catch (System.Exception e)
                    {
                        LgBaseClass.LogError("Product config reply is not valid json: " + e.Message);
                    }
                }

                if (reply == null)
                {
                    Finish("Product config reply is not a json object", null);
                }
                else
                {
                    Finish(null, reply);
                }
            }

            /// <summary>
            /// Broadcasts the answer and leaves this state. error is null on success.
            /// </summary>
            private void Finish(string error, LgJsonDictionary reply)
            {
                bool bFailed = !string.IsNullOrEmpty(error);
                if (bFailed)
                {
                    LgBaseClass.LogError(error);
                }

                if (_bIsOverridePost)
                {
                    if (!bFailed && !reply.GetValue<bool>(KEY_SUCCESS, false))
                    {
                        bFailed = true;
                        error = "Product config service refused the override";
                        LgBaseClass.LogError(error);
                    }
                    BroadcastMessage(AccessorMessage.Create(bFailed, error, _OverrideData, true));
                    SwapState(null);
                }
                else if (bFailed)
                {
                    parentFsm._Data = null;
                    BroadcastMessage(AccessorMessage.Create(true, error, null, false));
                    SwapState(null);
                }
                else
                {
                    parentFsm._Data = reply;

                    string userOverride = parentFsm.GetValue<string>(KEY_USER_OVERRIDE, string.Empty);
                    bool bIsUserOverride = !string.IsNullOrEmpty(userOverride);
                    string serializedData = bIsUserOverride ? userOverride : parentFsm.GetVersionData().GetValue<string>(KEY_SERIALIZED_DATA, string.Empty);

                    BroadcastMessage(AccessorMessage.Create(false, null, serializedData, bIsUserOverride));
                    SwapState(new HoldingDataState());
                }
            }
        }

        /// <summary>
        /// Keeps the fetched reply readable; does nothing else.
        /// </summary>
        private class HoldingDataState : LgFsmState<LeviathanProductsAccessor>
        {
        }

        #endregion
    }
}
