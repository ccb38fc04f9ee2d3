/*
 * Tests the HTTP manager against a local loopback server. Each test wraps a LoopbackServer that
 * answers through Answer, starts the test core and loads the manager. It then queues requests
 * whose RequestComplete messages go to a MessageCatcherFsm, and waits for each one by the id that
 * ServiceRequest returned. The first test checks a relayed GET and form-encoded and JSON POST
 * bodies; the second checks how a 404, a refused connection and a caller time-out are reported.
 */
using BelviMex;
using BelviMex.CoreClasses;
using BelviMex.HttpManager;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one after another, so these tests never share the running
    /// engine core at the same time.
    /// </summary>
    [Collection("Engine")]
    public class HttpManagerTests
    {
        /// <summary>
        /// Routes by path: /hello answers "hi " plus the method, /echo sends the request body back,
        /// and /slow waits 3000 ms before answering "late".
        /// </summary>
        private static LoopbackServer.Reply Answer(LoopbackServer.Request request)
        {
            switch (request.Path)
            {
                case "/hello":
                    return new LoopbackServer.Reply { Body = "hi " + request.Method };
                case "/echo":
                    return new LoopbackServer.Reply { Body = request.Body };
                case "/slow":
                    return new LoopbackServer.Reply { Body = "late", DelayMs = 3000 };
            }
            // Any other path, such as /missing in the failure test, gets a 404 with this body.
            return new LoopbackServer.Reply { Status = 404, Body = "nothing here" };
        }

        [Fact]
        public void GetAndPostComeBackAsRequestCompleteMessages()
        {
            using (LoopbackServer server = new LoopbackServer(Answer))
            {
                TestCore.Start();
                try
                {
                    // The manager is loaded after TestCore.Start, into the core that GetManager
                    // then queries.
                    ILgHttpManager.Load();
                    ILgHttpManager http = LgCoreLoader.GetCore().GetManager<ILgHttpManager>();
                    MessageCatcherFsm catcher = new MessageCatcherFsm();

                    // A relative url goes to the relay request server.
                    http.SetRelayRequestServer(server.Url + "/");
                    // The relay base ends in "/" and the path starts with "/", yet the assertion
                    // on get.Url expects server.Url + "/hello" with a single slash.
                    int getId = http.ServiceRequest(catcher.InstanceId, http.CreateRequest("/hello"), 10);

                    LgWww post = http.CreateRequest(server.Url + "/echo", WwwVerb.POST);
                    Assert.True(post.CreateRequest(server.Url + "/echo", WwwVerb.POST));
                    // The space is form-encoded as "+", and fields go in the order they were
                    // added, which gives the echoed "name=A+b&count=3".
                    post.AddField("name", "A b");
                    post.AddField("count", 3);
                    int postId = http.ServiceRequest(catcher.InstanceId, post, 10);
                    // Ids are distinct, and WaitHttp uses them to match each reply to its request,
                    // whatever order the replies arrive in.
                    Assert.NotEqual(getId, postId);

                    // With a JSON content type the fields go as a JSON body.
                    LgWww json = http.CreateRequest(server.Url + "/echo", WwwVerb.POST);
                    json.Headers["Content-Type"] = "application/json";
                    // Fields are added count first; the expected JSON keeps that order and sends
                    // count as the number 3, not a string.
                    json.AddField("count", 3);
                    json.AddField("name", "A b");
                    int jsonId = http.ServiceRequest(catcher.InstanceId, json, 10);

                    LgFsmMessages.HttpManagerMessages.RequestComplete get = catcher.WaitHttp(getId);
                    Assert.Equal(200, get.StatusCode);
                    Assert.Equal("hi GET", get.TextResultString);
                    Assert.Null(get.ErrorString);
                    Assert.Equal(server.Url + "/hello", get.Url);

                    LgFsmMessages.HttpManagerMessages.RequestComplete posted = catcher.WaitHttp(postId);
                    Assert.Equal(200, posted.StatusCode);
                    Assert.Equal("name=A+b&count=3", posted.TextResultString);
                    Assert.True(post.IsSuccess());
                    // server.Requests records every request it received; Find picks the one whose
                    // body equals the echo, so its content type can be checked.
                    Assert.Equal("application/x-www-form-urlencoded", server.Requests.Find(r => r.Body == posted.TextResultString).ContentType);

                    Assert.Equal("{\"count\":3,\"name\":\"A b\"}", catcher.WaitHttp(jsonId).TextResultString);
                    Assert.Equal("application/json", server.Requests.Find(r => r.Body.StartsWith("{")).ContentType);
                }
                finally
                {
                    // Runs even when an assertion fails, and before the using block disposes the
                    // server.
                    TestCore.Stop();
                }
            }
        }

        [Fact]
        public void FailuresAreReportedWithStatusAndError()
        {
            using (LoopbackServer server = new LoopbackServer(Answer))
            {
                TestCore.Start();
                try
                {
                    ILgHttpManager.Load();
                    ILgHttpManager http = LgCoreLoader.GetCore().GetManager<ILgHttpManager>();
                    MessageCatcherFsm catcher = new MessageCatcherFsm();

                    LgWww missing = http.CreateRequest(server.Url + "/missing");
                    int missingId = http.ServiceRequest(catcher.InstanceId, missing, 10);
                    // Nothing listens on this port.
                    int refusedId = http.ServiceRequest(catcher.InstanceId, http.CreateRequest("http://127.0.0.1:" + LoopbackServer.FreePort() + "/x"), 10);
                    // The server answers after 3 s; the request gives up after 0.5 s of frames.
                    int slowId = http.ServiceRequest(catcher.InstanceId, http.CreateRequest(server.Url + "/slow"), 0.5f);

                    LgFsmMessages.HttpManagerMessages.RequestComplete notFound = catcher.WaitHttp(missingId);
                    Assert.Equal(404, notFound.StatusCode);
                    // ErrorString joins the status code and its reason phrase.
                    Assert.Equal("404 Not Found", notFound.ErrorString);
                    Assert.True(missing.IsError());

                    LgFsmMessages.HttpManagerMessages.RequestComplete refused = catcher.WaitHttp(refusedId);
                    Assert.Equal("Cannot connect to destination host", refused.ErrorString);
                    // No server answered, so the test requires only some status of 400 or higher,
                    // not an exact one.
                    Assert.True(refused.StatusCode >= 400);

                    LgFsmMessages.HttpManagerMessages.RequestComplete slow = catcher.WaitHttp(slowId, 2);
                    // The request gave up after 0.5 s while the server needed 3 s, so it is
                    // reported as 408 with no text.
                    Assert.Equal(408, slow.StatusCode);
                    Assert.Equal("Cancelled request by caller", slow.ErrorString);
                    Assert.Null(slow.TextResultString);
                }
                finally
                {
                    TestCore.Stop();
                }
            }
        }
    }
}
