using System;
using System.Collections.Generic;
using BelviMex;
using BelviMex.CoreClasses;
using UnityEngine;

namespace Tests
{
    /// <summary>
    /// Starts the core as the program does (CreateCore on a loader object, the main fsm entered in
    /// a later frame) and tears it down again, for tests that need managers on a running core.
    /// </summary>
    internal static class TestCore
    {
        /// <summary>
        /// Fresh engine state and a running core with TestMainFsm; params are set before any
        /// manager is loaded, as the game does from its EngineParams sheet.
        /// </summary>
        public static ILgCore Start(Dictionary<string, object> engineParams = null)
        {
            StandInEngine.Reset();
            StandInEngine.LogToConsole = System.Environment.GetEnvironmentVariable("TEST_LOG") == "1";
            TestMainFsm.Instance = null;
            LgCoreLoader.CreateCore(new GameObject("CoreLoader"), typeof(TestMainFsm));
            if (!StandInEngine.RunUntil(() => TestMainFsm.Instance != null && TestMainFsm.Instance.bEnteredFirstState, 10))
            {
                throw new InvalidOperationException("The core did not start");
            }
            ILgCore core = LgCoreLoader.GetCore();
            if (engineParams != null)
            {
                foreach (KeyValuePair<string, object> kvp in engineParams)
                {
                    core.GetParams().SetObjectValue(kvp.Key, kvp.Value);
                }
            }
            return core;
        }

        public static void Stop()
        {
            if (LgCoreLoader.IsRunning())
            {
                LgCoreLoader.DestroyCore();
                StandInEngine.Frame();
            }
            StandInEngine.Reset();
            StandInEngine.LogToConsole = true;
        }

        /// <summary>
        /// Runs frames of 1/30 s until the condition holds (checked before each frame) or
        /// maxFrames have run, sleeping a little while a WWW is in flight.
        /// </summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 600)
        {
            return StandInEngine.RunUntil(condition, maxFrames);
        }

        /// <summary>
        /// Runs frames until the condition holds or maxSeconds of real time have passed. Each
        /// frame advances the engine's clock by the real time since the last one, so request
        /// time-outs (engine time) and retry delays (wall clock) agree; a frameSeconds above 0
        /// makes every frame that long instead, to pass engine-time waits quickly.
        /// </summary>
        public static bool RunUntilInRealTime(Func<bool> condition, double maxSeconds = 10, float frameSeconds = 0f)
        {
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            double last = 0;
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > maxSeconds)
                {
                    return false;
                }
                System.Threading.Thread.Sleep(2);
                double now = watch.Elapsed.TotalSeconds;
                StandInEngine.Frame(frameSeconds > 0f ? frameSeconds : (float)(now - last));
                last = now;
            }
            return true;
        }
    }

    /// <summary>
    /// An fsm that keeps every manager reply sent to it, and the node server's broadcast fatal
    /// errors.
    /// </summary>
    public class MessageCatcherFsm : LgFsm
    {
        public List<LgFsmMessages.HttpManagerMessages.RequestComplete> HttpReplies = new List<LgFsmMessages.HttpManagerMessages.RequestComplete>();
        public List<LgFsmMessages.NodeServerManagerMessages.RequestComplete> NodeReplies = new List<LgFsmMessages.NodeServerManagerMessages.RequestComplete>();
        public List<LgFsmMessages.NodeServerManagerMessages.FatalError> FatalErrors = new List<LgFsmMessages.NodeServerManagerMessages.FatalError>();

        public MessageCatcherFsm() : base(new CatchState()) { }

        public LgFsmMessages.HttpManagerMessages.RequestComplete HttpReply(int requestId)
        {
            return HttpReplies.Find(m => m.RequestId == requestId);
        }

        public LgFsmMessages.NodeServerManagerMessages.RequestComplete NodeReply(int requestId)
        {
            return NodeReplies.Find(m => m.RequestId == requestId);
        }

        /// <summary>
        /// Runs frames until the node server answered the request, and returns the answer.
        /// </summary>
        public LgFsmMessages.NodeServerManagerMessages.RequestComplete WaitNode(int requestId, double maxSeconds = 10)
        {
            TestCore.RunUntilInRealTime(() => NodeReply(requestId) != null, maxSeconds);
            return NodeReply(requestId);
        }

        public LgFsmMessages.HttpManagerMessages.RequestComplete WaitHttp(int requestId, double maxSeconds = 10)
        {
            TestCore.RunUntilInRealTime(() => HttpReply(requestId) != null, maxSeconds);
            return HttpReply(requestId);
        }

        private class CatchState : LgFsmState<MessageCatcherFsm>
        {
            protected override void EnterState()
            {
                AddMessageHandler<LgFsmMessages.HttpManagerMessages.RequestComplete>(m => parentFsm.HttpReplies.Add(m));
                AddMessageHandler<LgFsmMessages.NodeServerManagerMessages.RequestComplete>(m => parentFsm.NodeReplies.Add(m));
                AddMessageHandler<LgFsmMessages.NodeServerManagerMessages.FatalError>(m => parentFsm.FatalErrors.Add(m));
            }
        }
    }
}
