using BelviMex;
using BelviMex.WebplayerManager;
using UnityEngine;
using Xunit;
using static BelviMex.LgFsmMessages;

namespace Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one at a time, which these need because TestCore and
    /// StandInEngine hold static state.
    /// </summary>
    [Collection("Engine")]
    public class WebplayerTests
    {
        /// <summary>
        /// A running core on a web platform with the web player manager loaded and its init state
        /// entered (it has asked the page for the browser).
        /// </summary>
        private static ILgWebplayerManager StartWebplayer(RuntimePlatform platform = RuntimePlatform.WebGLPlayer)
        {
            TestCore.Start();
            // The platform is set before Load, because the manager's setup differs by platform, as
            // the last test shows.
            StandInEngine.Platform = platform;
            ILgWebplayerManager.Load();
            // This one frame enters the init state, which issues the browser request seen as
            // LgGetBrowser(777).
            StandInEngine.Frame();
            return LgCoreLoader.GetCore().GetManager<ILgWebplayerManager>();
        }

        /// <summary>
        /// What the page's LgSendMessageToCore(message, receiver) does, then the frame that
        /// delivers the resulting fsm message.
        /// </summary>
        private static void PageSends(string receiverJson, string messageJson)
        {
            // Both parts are raw JSON: the receiver is a bare number for request ids or a quoted
            // string for named messages. For example, PageSends("777", "\"Chrome\"") delivers
            // {"Receiver":777,"Message":"Chrome"}.
            StandInEngine.SendMessageFromPage(LgCoreLoader.GetCoreGameObject().name, "DoReceiveJavascriptCallback",
                "{\"Receiver\":" + receiverJson + ",\"Message\":" + messageJson + "}");
            // Replies reach fsms only on a frame, so without this the asserts that follow would
            // see nothing.
            StandInEngine.Frame();
        }

        [Fact]
        public void JavascriptCallsAndCallbacksGoThroughThePage()
        {
            ILgWebplayerManager web = StartWebplayer();
            try
            {
                Assert.StartsWith("function LgSendMessageToCore(", StandInEngine.ExternalCalls[0]);
                Assert.Equal("CoreLoaderGameObject=\"CoreLoader\";", StandInEngine.ExternalCalls[1]);
                // The first two calls set up the page side, and the third is the browser request
                // with id 777.
                Assert.Equal("LgGetBrowser(777)", StandInEngine.ExternalCalls[2]);

                PageSends("777", "\"Chrome\"");
                Assert.Equal("Chrome", web.Browser);
                // The version is asked only after the browser answer arrives, under the next id,
                // 778.
                Assert.Equal("LgGetBrowserVersion(778)", StandInEngine.ExternalCalls[3]);
                PageSends("778", "\"71\"");
                Assert.Equal("71", web.BrowserVersion);

                web.CallJavascript("LgSetLoadingStatus", "Loading bundles", 40);
                // The string argument is quoted and the number is written bare.
                Assert.Equal("LgSetLoadingStatus(\"Loading bundles\",40)", StandInEngine.ExternalCalls[4]);

                MessageListenerFsm listener = new MessageListenerFsm();
                int requestId = web.CallJavascriptWithCallback("LgFbGetLocation", listener.InstanceId, "href");
                // The returned request id is passed as the first argument, ahead of the call's own
                // arguments.
                Assert.Equal("LgFbGetLocation(" + requestId + ",\"href\")", StandInEngine.ExternalCalls[5]);
                PageSends(requestId.ToString(), "\"http://127.0.0.1/game\"");
                WebplayerManagerMessages.RequestComplete reply = listener.Last<WebplayerManagerMessages.RequestComplete>();
                Assert.Equal(requestId, reply.RequestId);
                Assert.Equal("http://127.0.0.1/game", reply.Result);
            }
            finally
            {
                TestCore.Stop();
            }
        }

        [Fact]
        public void PageMessageReachesTheRegisteredFsmAsJsMessage()
        {
            ILgWebplayerManager web = StartWebplayer();
            try
            {
                MessageListenerFsm listener = new MessageListenerFsm();
                web.AddJsMessageReceiver("gearbutton", listener.InstanceId);

                // A quoted receiver is routed by name: the name arrives as Message and the page's
                // payload as Result.
                PageSends("\"gearbutton\"", "\"clicked\"");
                WebplayerManagerMessages.JsMessage message = listener.Last<WebplayerManagerMessages.JsMessage>();
                Assert.Equal("gearbutton", message.Message);
                Assert.Equal("clicked", message.Result);
            }
            finally
            {
                TestCore.Stop();
            }
        }

        [Fact]
        public void OneShotPersistentAndPromptCallbacks()
        {
            ILgWebplayerManager web = StartWebplayer();
            try
            {
                MessageListenerFsm listener = new MessageListenerFsm();

                // A one-shot callback answers once; kept open, it answers until closed.
                int once = web.CallJavascriptWithCallback("LgAsk", listener.InstanceId);
                // "a" is delivered, but "b" is dropped because a one-shot request closes after its
                // first answer.
                PageSends(once.ToString(), "\"a\"");
                PageSends(once.ToString(), "\"b\"");
                int kept = web.CallJavascriptWithCallback("LgAsk", listener.InstanceId);
                web.KeepCallbackOpen(kept, true);
                PageSends(kept.ToString(), "\"c\"");
                // After closing, the request acts as a one-shot again: "d" is delivered and "e" is
                // dropped.
                web.KeepCallbackOpen(kept, false);
                PageSends(kept.ToString(), "\"d\"");
                PageSends(kept.ToString(), "\"e\"");
                int listening = web.AddPersistentListener(listener.InstanceId);
                PageSends(listening.ToString(), "\"f\"");
                PageSends(listening.ToString(), "\"g\"");
                Assert.Equal(new[] { "a", "c", "d", "f", "g" },
                    listener.All<WebplayerManagerMessages.RequestComplete>().ConvertAll(m => m.Result).ToArray());

                // A cancelled prompt answers null: nothing is delivered and the request stays.
                web.BrowserPromptDialog("Your name?", "Jo", listener.InstanceId);
                // Request ids are handed out in sequence, so the prompt takes the id after the
                // persistent listener's.
                int prompt = listening + 1;
                Assert.Equal("LgPrompt(\"Your name?\",\"Jo\"," + prompt + ")", StandInEngine.ExternalCalls[StandInEngine.ExternalCalls.Count - 1]);
                // The null (cancel) reply delivers nothing and leaves the request open, so "Al"
                // still arrives. That makes six results: the five above plus "Al".
                PageSends(prompt.ToString(), "null");
                PageSends(prompt.ToString(), "\"Al\"");
                Assert.Equal("Al", listener.Last<WebplayerManagerMessages.RequestComplete>().Result);
                Assert.Equal(6, listener.All<WebplayerManagerMessages.RequestComplete>().Count);

                // Named page messages without a receiver are dropped; a name has one receiver.
                PageSends("\"mutebutton\"", "\"clicked\"");
                Assert.Empty(listener.All<WebplayerManagerMessages.JsMessage>());
                web.AddJsMessageReceiver("mutebutton", listener.InstanceId);
                // Registering a name twice throws, even for the same fsm.
                Assert.Throws<System.ArgumentException>(() => web.AddJsMessageReceiver("mutebutton", listener.InstanceId));
            }
            finally
            {
                TestCore.Stop();
            }
        }

        [Fact]
        public void WebPlayerLogsReachTheBrowserConsoleButWebGlLogsDoNot()
        {
            StartWebplayer(RuntimePlatform.WindowsWebPlayer);
            try
            {
                // On the older web player, a different page function is injected first.
                Assert.StartsWith("function LgGetUnity(", StandInEngine.ExternalCalls[0]);
                Debug.LogWarning("low ammo");
                Debug.LogError("no target");
                Assert.Contains("LgDebugWarn(\"low ammo\")", StandInEngine.ExternalCalls);
                // Errors carry a stack trace appended after the message, and warnings do not.
                Assert.Contains(StandInEngine.ExternalCalls, c => c.StartsWith("LgDebugError(\"no target \n=== STACKTRACE: "));
            }
            finally
            {
                TestCore.Stop();
            }

            StartWebplayer(RuntimePlatform.WebGLPlayer);
            try
            {
                Debug.LogError("no target");
                // This check relies on the restart leaving none of the earlier LgDebug calls in
                // the recorded list.
                Assert.DoesNotContain(StandInEngine.ExternalCalls, c => c.StartsWith("LgDebug"));
            }
            finally
            {
                TestCore.Stop();
            }
        }
    }
}
