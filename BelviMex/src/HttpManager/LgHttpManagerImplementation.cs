using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using BelviMex;
using BelviMex.CoreClasses;
using BelviMex.CoroutineManager;

namespace BelviMex.HttpManager
{
    /// <summary>
    /// Runs each request as an LgCoroutine over the request's own ServiceRequest routine, watches
    /// its timeout, and sends HttpManagerMessages.RequestComplete to the asking fsm when it ends.
    /// </summary>
    internal class LgHttpManagerImplementation : ILgHttpManager
    {
        /// <summary>
        /// Path on the relay request server that passes a request on to its original url.
        /// </summary>
        const string _RELAY_ENDPOINT = "/relay";
        const string _RELAY_URL_FIELD = "RelayUrl";
        const string _RELAY_VERB_FIELD = "RelayVerb";

        /// <summary>
        /// Status given to a request whose own routine threw before it could report a result.
        /// </summary>
        const int _STATUS_EXCEPTION = 500;

        string _RelayRequestServer;

        /// <summary>
        /// Request ids start at 1; -1 is what an unset RequestComplete.RequestId reads back as.
        /// </summary>
        int _NextRequestId = 1;

        /// <summary>
        /// Requests in flight, by request id. An id leaves the table when its message is sent, so
        /// ReServiceRequest can reuse it.
        /// </summary>
        Dictionary<int, ActiveRequest> _ActiveRequests;

        class ActiveRequest
        {
            public int requestId;
            public int fsmCallback;
            public LgWww www;
            public float timeoutSeconds;
            public float startTime;
            public bool bTimedOut;
            public Exception exception;
        }

        internal LgHttpManagerImplementation()
            : base()
        {
            _ActiveRequests = new Dictionary<int, ActiveRequest>();
        }

        public override void Destroy()
        {
            base.Destroy();

            // Transfers still running are cancelled; no message is sent for them any more.
            foreach (KeyValuePair<int, ActiveRequest> kvp in _ActiveRequests)
            {
                kvp.Value.www.Cancel();
            }
            _ActiveRequests.Clear();
        }

        #region ILgHttpManager

        public override LgWww CreateRequest(string url, WwwVerb verb = WwwVerb.GET, RequestEngine engine = RequestEngine.WwwUnity)
        {
            LgBaseClass.DebugAssert(!string.IsNullOrEmpty(url), "Null or empty url passed to CreateRequest", 2);

            if (url.StartsWith("/"))
            {
                // Relative endpoints go to the relay request server, e.g. "/avatar.png" becomes
                // "<server>/avatar.png".
                LgBaseClass.DebugAssert(!string.IsNullOrEmpty(_RelayRequestServer), "Relative url without a relay request server: " + url, 2);
                url = _RelayRequestServer + url;
            }

            LgWww www = null;
            switch (engine)
            {
                case RequestEngine.WwwUnity:
                    www = new LgWwwUnity();
                    break;
            }
            LgBaseClass.DebugAssert(www != null, "Unsupported request engine: " + engine, 2);

            www.CreateRequest(url, verb);
            return www;
        }

        public override LgWww CreateRelayRequest(LgWww www)
        {
            LgBaseClass.DebugAssert(www != null, "Null request passed to CreateRelayRequest", 2);

            if (string.IsNullOrEmpty(_RelayRequestServer))
            {
                // Without a relay server the request is sent as it is.
                LgBaseClass.LogWarning("No relay request server set, sending directly: " + www.Url);
                return www;
            }

            LgWww relayWww = CreateRequest(_RelayRequestServer + _RELAY_ENDPOINT, WwwVerb.POST, RequestEngine.WwwUnity);

            // The relay gets the original headers and fields, plus where and how to send them.
            if (www.Headers != null)
            {
                foreach (KeyValuePair<string, string> header in www.Headers)
                {
                    relayWww.Headers[header.Key] = header.Value;
                }
            }
            if (www.PostData != null)
            {
                foreach (KeyValuePair<string, object> field in www.PostData)
                {
                    relayWww.AddField(field.Key, field.Value);
                }
            }
            relayWww.AddField(_RELAY_URL_FIELD, www.Url);
            relayWww.AddField(_RELAY_VERB_FIELD, www.Verb.ToString());

            return relayWww;
        }

        public override void SetRelayRequestServer(string server)
        {
            // A trailing slash is dropped so relative urls ("/x") join without doubling it.
            if (!string.IsNullOrEmpty(server))
            {
                server = server.TrimEnd('/');
            }
            _RelayRequestServer = server;
        }

        public override int ServiceRequest(int fsmCallback, LgWww www, float timeoutSeconds)
        {
            int requestId = _NextRequestId++;
            _StartRequest(requestId, fsmCallback, www, timeoutSeconds);
            return requestId;
        }

        #endregion

        /// <summary>
        /// Sends a request again under the request id it had before, so the caller's bookkeeping
        /// by id still holds. False if that id is still in flight.
        /// </summary>
        public bool ReServiceRequest(int fsmCallback, LgWww www, int requestId, float timeoutSeconds)
        {
            bool bStarted = false;
            if (www != null && !_ActiveRequests.ContainsKey(requestId))
            {
                _StartRequest(requestId, fsmCallback, www, timeoutSeconds);
                bStarted = true;
            }
            return bStarted;
        }

        private void _StartRequest(int requestId, int fsmCallback, LgWww www, float timeoutSeconds)
        {
            LgBaseClass.DebugAssert(www != null, "Null request passed to ServiceRequest", 3);

            if (www.bWasServiced)
            {
                // A request sent before (a retry) drops its old results and serviced flag first,
                // so the new result is not mixed with the old one.
                www.PopulateWwwResults(0, null, null);
                www.CreateRequest(www.Url, www.Verb);
            }

            ActiveRequest request = new ActiveRequest();
            request.requestId = requestId;
            request.fsmCallback = fsmCallback;
            request.www = www;
            request.timeoutSeconds = timeoutSeconds;
            request.startTime = Time.realtimeSinceStartup;
            _ActiveRequests[requestId] = request;

            // The message goes out from the completion callback, which the coroutine manager calls
            // on its own update, never from inside this call.
            new LgCoroutine(_ServiceRoutine(request), delegate(LgCoroutine coroutine) { _OnRequestFinished(request); });
        }

        /// <summary>
        /// Steps the request's own routine. While it waits on a WWW transfer the timeout is
        /// checked every frame; on timeout the request is cancelled and its routine is stepped
        /// once more, so it reports itself as cancelled.
        /// </summary>
        private IEnumerator _ServiceRoutine(ActiveRequest request)
        {
            IEnumerator routine = request.www.ServiceRequest();
            while (true)
            {
                bool bMoreSteps = false;
                try
                {
                    bMoreSteps = routine.MoveNext();
                }
                catch (Exception e)
                {
                    request.exception = e;
                }
                if (!bMoreSteps)
                {
                    break;
                }

                WWW transfer = routine.Current as WWW;
                if (transfer != null)
                {
                    while (!transfer.isDone)
                    {
                        if (_HasTimedOut(request))
                        {
                            request.bTimedOut = true;
                            request.www.Cancel();
                            break;
                        }
                        yield return null;
                    }
                }
                else
                {
                    yield return routine.Current;
                }
            }
        }

        private bool _HasTimedOut(ActiveRequest request)
        {
            return request.timeoutSeconds > 0 && Time.realtimeSinceStartup - request.startTime > request.timeoutSeconds;
        }

        private void _OnRequestFinished(ActiveRequest request)
        {
            ActiveRequest tracked;
            if (!_ActiveRequests.TryGetValue(request.requestId, out tracked) || tracked != request)
            {
                // Dropped by Destroy meanwhile.
                return;
            }
            _ActiveRequests.Remove(request.requestId);

            if (request.bTimedOut)
            {
                LgBaseClass.LogWarning("Request timed out after " + request.timeoutSeconds + "s: " + request.www.Url);
            }

            LgFsmMessages.HttpManagerMessages.RequestComplete message;
            if (request.www.bWasServiced)
            {
                message = LgFsmMessages.HttpManagerMessages.RequestComplete.Create(request.requestId, request.www);
            }
            else
            {
                // The request's routine threw before reporting; the failure is stored on the
                // request and the message is filled from it.
                string error = request.exception != null ? request.exception.Message : "Request ended without a result";
                LgBaseClass.LogError("Request failed: " + request.www.Url + " with: " + error);
                request.www.PopulateWwwResults(_STATUS_EXCEPTION, error, null);

                message = LgJsonNode.Create<LgFsmMessages.HttpManagerMessages.RequestComplete>(LgJsonNode.Permissions.CREATABLE);
                message.RequestId = request.requestId;
                message.Url = request.www.Url;
                message.StatusCode = request.www.StatusCode;
                message.TextResultString = request.www.TextResultString;
                message.ErrorString = request.www.ErrorString;
            }

            SendMessage(message, request.fsmCallback);
        }
    }
}
