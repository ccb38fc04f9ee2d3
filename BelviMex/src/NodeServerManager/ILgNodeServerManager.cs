#define BELVIMEX_DEBUG_ASSERT

using System.Collections.Generic;
using BelviMex.CoreClasses;
using BelviMex.HttpManager;

// Public interface for interacting with MachineIdAccounts/Facebook accounts and GFE endpoints
namespace BelviMex.NodeServerManager
{
    public abstract class ILgNodeServerManager : LgCoreManagerFsm
    {
        /// <summary>
        /// Used as the timeout when DoPostRequest is given -1.
        /// </summary>
        public float DEFAULT_ENDPOINT_TIMEOUT;

        public enum ServerErrorCodes
        {
            // Special, never sent by the server, unit test value
            None = -1,

            // Error cases that affect the ability of a user to log in
            EndpointCrash = 0,    // Server should restart this node, we likly wont be in an abstraction that can do this though.
            /// <summary>
            /// Codes 1 to 3 invalidate the session; client code is expected to log the user out or
            /// re-authenticate.
            /// </summary>
            NoSession = 1,    // Missing session token, forced logout.
            SessionExpired = 2,   // Session token is expired.
            Unauthorized = 3,   // This session token wasn't authorized to hit the endpoint.

            // Server endpoint error cases
            EndpointError = 4,    // We hit our own exception wrapper, this is a straggler.
            FatalCoreError = 5,    // This server/cluster might have some core health issues, this should be rare.
            FatalClusterError = 6,    // ^

            // Errors from custom endpoints
            ClientSubmissionError = 104,  
            /// <summary>
            /// Custom endpoint codes start at 104 to stay clear of the generic range 0 to 6.
            /// </summary>
            ServerDatabaseError = 105,
            CurrencyOutOfSync = 106,  
            AccountDoesNotExist,
            InvalidSecurityToken,
            Received_FatalError,
        }

        // server message data
        public class PayloadData: LgJsonDictionary
        {
            public bool IsError() { return Contains("error"); }
            /// <summary>
            /// Debug builds assert if this is called on a payload without an "error" node;
            /// otherwise the node lookup result is returned as is.
            /// </summary>
            public PayloadError GetError() { LgBaseClass.DebugAssert(IsError(), "Trying to decode a payload as error, but its not an error", 2); return Error; }
            PayloadError Error { get { return GetNode<PayloadError>("error"); } }
        }

        public class PayloadError: LgJsonDictionary
        {
            public string Message { get { return GetValue("message", string.Empty); } }
            /// <summary>
            /// The code is read from error.data.code; a missing code becomes 0, which maps to
            /// EndpointCrash, not None.
            /// </summary>
            public ServerErrorCodes Code { get { var dat = this.GetNode<LgJsonDictionary>("data"); return (ServerErrorCodes)(dat.GetValue<int>("code", 0)); } }
            /// <summary>
            /// Reads "data" as a string, although Code reads the same key as a dictionary node;
            /// only one of the two fits a given payload.
            /// </summary>
            public string Data { get { return GetValue("data", string.Empty); } }
            public bool Fatal { get { return GetValue("fatal", false); } }
        }

        protected LgNodeServerUser _User;
        public LgNodeServerUser User { get { return _User; } }

        protected bool _bLoggedIn;
        public bool IsLoggedIn { get { return _bLoggedIn; } }
        
        public static void Load()
        {
            ILgHttpManager.Load();
            // Registers only if no manager of this type exists, so repeated Load calls are
            // harmless; the HTTP manager is loaded first because requests depend on it.
            if (LgCoreLoader.GetCore().TryGetManager<ILgNodeServerManager>() == null)
            {
                LgNodeServerManagerImpementation Manager = new LgNodeServerManagerImpementation();
                LgCoreLoader.GetCore().RegisterManager(Manager);
            }
        }

        /// <summary>
        /// Start a login attempt with a random machine id
        /// </summary>
        /// <param name="uniqueId">devices unique id</param>
        /// <param name="name">player name to set</param>
        /// <param name="fsmCallback">The instance id of the fsm to call back to with login result</param>
        /// <returns>Request id to correlate in message handler</returns>

        public abstract int LoginWithMachineId_DevOnly(int fsmCallback, string uniqueId, string name = null);

        public abstract int Dev_TestError(int fsmCallback, string message, Dictionary<string, object> data, bool fatal, bool success);

        /// <summary>
        /// Start a login attempt with a users Facebook credentials.  This should always be used
        /// for deployed production servers, as Login with machine Id is for dev machines.
        /// </summary>
        /// <param name="fbid">Users real facebook id</param>
        /// <param name="accessToken">Facebook access token</param>
        /// <param name="expirationToken">Token expiration time</param>
        /// <param name="name">User name to set</param>
        /// <param name="fsmCallback">The instance id of the fsm to call back to with login result</param>
        /// <returns>Request id to correlate in message handler</returns>
        public abstract int LoginWithFacebook(int fsmCallback, string fbid, string accessToken, string expirationToken, string name = null);

        /// <summary>
        /// Start a login attempt with playfab token.
        /// for deployed production servers, as Login with machine Id is for dev machines.
        /// </summary>
        /// <param name="token">Playfab token</param>
        /// <param name="facebookId">Users facebook id, optional</param>
        /// <param name="fsmCallback">The instance id of the fsm to call back to with login result</param>
        /// <returns>Request id to correlate in message handler</returns>
        public abstract int LoginWithPlayfabToken(int fsmCallback, string token, string facebookId = null);

        /// <summary>
        /// Create a standard, non file upload form POST request with POST data and send it to the user defined endpoint
        /// </summary>
        /// <param name="fsmCallback">The instance id of the fsm to call back to with request result</param>
        /// <param name="endpoint">The endpoint to call, must exist on the server</param>
        /// <param name="data">All key value pairs to include in form data</param>
        /// <param name="bIsPublic">True if we should expect a valid session and to use it, false if we aren't expecting a valid session or to send it</param>
        /// <param name="timeoutSeconds">Time before the pending message expires.  -1 to use the default timeout when initialized</param>
        /// <returns>Request id to correlate in message handler</returns>
        public abstract int DoPostRequest(int fsmCallback, string endpoint, Dictionary<string, object> data, bool bIsPublic = false, float timeoutSeconds = -1);


        /// <summary>
        /// The ApiServer in use for making http endpoint requests
        /// </summary>
        /// <returns>Api server string, always valid post init</returns>
        public abstract string GetApiServer();

        /// <summary>
        /// The MachineId we have instantiated our log in with.
        /// </summary>
        /// <returns>Machine id, valid post init</returns>
        public abstract string GetMachineId();

        /// <summary>
        /// Self explanitory.  Call this before doing anything with this class
        /// </summary>
        /// <param name="loginServer"></param>
        /// <param name="apiServerOverride"></param>
        public abstract void Init(string loginServer, string apiServerOverride = null, string productVersion=null);

        /// <summary>
        /// Force Offline Mode.  This will stop all requests from processing, so you should probably not use
        /// this unless you have logged out as well
        /// </summary>
        public abstract void GoOffline();

        /// <summary>
        /// Fetches the most recent server timestamp from an HTTP request
        /// </summary>
        /// <returns></returns>
        public abstract double GetMostRecentServerTimestamp();
        
        /// <summary>
        /// Fetch User created Timestamp
        /// </summary>
        /// <returns></returns>
        public abstract double GetUserCreatedDate();

        /// <summary>
        /// The query and options dictionaries are sent as JSON with the collection name; each Mongo
        /// call returns a request id to match in the fsmCallback message handler.
        /// </summary>
        public abstract int MongoOperationFind(int fsmCallback, string collectionName, Dictionary<string, object> query, Dictionary<string, object> options);

        // See MongoHelpers for details
        public abstract int MongoOperationRemove(int fsmCallback, string collectionName, Dictionary<string, object> query);

        /// <summary>
        /// The data argument holds the update document and query selects which documents it applies
        /// to.
        /// </summary>
        public abstract int MongoOperationUpdate(int fsmCallback, string collectionName, Dictionary<string, object> data, Dictionary<string, object> query, Dictionary<string, object> options);

        public abstract int MongoOperationInsert(int fsmCallback, string collectionName, Dictionary<string, object> data);
    }
}
