using BelviMex;
using BelviMex.CoreClasses;
using BelviMex.CoroutineManager;

namespace BelviMex.HttpManager
{
    /// <summary>
    /// Public interface of the HTTP manager: it builds LgWww requests, runs them and tells the
    /// asking fsm with an HttpManagerMessages.RequestComplete message carrying the request id.
    /// </summary>
    public abstract class ILgHttpManager : LgCoreManagerFsm
    {
        /// <summary>
        /// Transport a request is built on.
        /// </summary>
        public enum RequestEngine
        {
            /// <summary>
            /// LgWwwUnity, on top of the engine's WWW.
            /// </summary>
            WwwUnity
        }

        /// <summary>
        /// Builds a request without sending it. A url starting with "/" is taken as relative to
        /// the relay request server.
        /// </summary>
        public abstract LgWww CreateRequest(string url, WwwVerb verb = WwwVerb.GET, RequestEngine engine = RequestEngine.WwwUnity);

        /// <summary>
        /// Wraps a filled-in request into one sent to the relay request server, which passes it on
        /// to the original url.
        /// </summary>
        public abstract LgWww CreateRelayRequest(LgWww www);

        /// <summary>
        /// Sets the server that relative urls and relay requests go to.
        /// </summary>
        public abstract void SetRelayRequestServer(string server);

        /// <summary>
        /// Sends the request. When it has finished, failed or timed out, a RequestComplete message
        /// with the returned request id is sent to fsmCallback.
        /// </summary>
        /// <param name="fsmCallback">Instance id of the fsm to tell</param>
        /// <param name="www">Request made by CreateRequest or CreateRelayRequest</param>
        /// <param name="timeoutSeconds">Seconds before the request is cancelled; 0 or less waits forever</param>
        /// <returns>Request id to match in the message handler</returns>
        public abstract int ServiceRequest(int fsmCallback, LgWww www, float timeoutSeconds);

        protected ILgHttpManager() { }

        /// <summary>
        /// Creates and registers the manager only once; later calls do nothing. Requests run as
        /// coroutines, so the coroutine manager is loaded first.
        /// </summary>
        public static void Load()
        {
            ILgCoroutineManager.Load();
            if (LgCoreLoader.GetCore().TryGetManager<ILgHttpManager>() == null)
            {
                LgHttpManagerImplementation httpManager = new LgHttpManagerImplementation();
                LgCoreLoader.GetCore().RegisterManager(httpManager);
            }
        }
    }
}
