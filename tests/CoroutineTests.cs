/*
 * Checks that LgCoroutine routines run frame by frame under ILgCoroutineManager and finish through
 * exactly one of their callbacks. StartCoroutines boots TestCore, loads the manager, runs one
 * frame and then fetches the manager from the core. Each test drives frames with TestCore.RunUntil
 * and asserts on the active count, the callback lists and IsComplete / IsCancelled.
 */
using System.Collections;
using System.Collections.Generic;
using BelviMex;
using BelviMex.CoroutineManager;
using UnityEngine;
using Xunit;

namespace Tests
{
    [Collection("Engine")]
    public class CoroutineTests
    {
        private static ILgCoroutineManager StartCoroutines()
        {
            TestCore.Start();
            // Load is followed by one frame before the manager is fetched from the core.
            ILgCoroutineManager.Load();
            StandInEngine.Frame();
            return LgCoreLoader.GetCore().GetManager<ILgCoroutineManager>();
        }

        /// <summary>
        /// Records Time.frameCount and then yields null, so each step runs one frame after the
        /// previous one.
        /// </summary>
        private static IEnumerator CountFrames(List<int> frames, int count)
        {
            for (int i = 0; i < count; i++)
            {
                frames.Add(Time.frameCount);
                yield return null;
            }
        }

        [Fact]
        public void RoutineRunsOverFramesThenCallsItsCompletion()
        {
            ILgCoroutineManager manager = StartCoroutines();
            try
            {
                List<int> frames = new List<int>();
                List<string> calls = new List<string>();
                LgCoroutine routine = new LgCoroutine(CountFrames(frames, 3), c => calls.Add("done"), c => calls.Add("cancelled"));
                // Constructing an LgCoroutine registers it with the manager, with no separate
                // start call.
                Assert.Equal(1, manager.GetActiveCoroutineCount());

                Assert.True(TestCore.RunUntil(() => calls.Count > 0, 20));
                Assert.Equal(new[] { "done" }, calls);
                Assert.True(routine.IsComplete());
                Assert.False(routine.IsCancelled());
                Assert.Equal(3, frames.Count);
                // Worked frames: three steps one frame apart give, say, 10, 11, 12, so the last is
                // the first plus 2.
                Assert.Equal(frames[0] + 2, frames[2]);
                Assert.Equal(0, manager.GetActiveCoroutineCount());
            }
            finally
            {
                TestCore.Stop();
            }
        }

        [Fact]
        public void WaitsForSecondsAndCancelGivesOnlyTheCancelCallback()
        {
            ILgCoroutineManager manager = StartCoroutines();
            try
            {
                List<string> calls = new List<string>();
                float start = Time.time;
                float doneAt = -1f;
                LgCoroutine.WaitForSeconds(0.5f, c => doneAt = Time.time);
                LgCoroutine fixedStep = LgCoroutine.WaitForFixedUpdate(c => calls.Add("fixed"));
                LgCoroutine endless = new LgCoroutine(CountFrames(new List<int>(), 1000), c => calls.Add("done"), c => calls.Add("cancelled"));
                // Three routines are active: the timed wait, the fixed-update wait and the endless
                // counter.
                Assert.Equal(3, manager.GetActiveCoroutineCount());

                StandInEngine.Frame();
                // One frame is enough for the fixed-update wait to finish.
                Assert.Equal(new[] { "fixed" }, calls);
                // Cancelling fires only the cancel callback. "done" never appears in calls.
                endless.Cancel();
                Assert.True(TestCore.RunUntil(() => doneAt >= 0f, 60));
                // The wait may end a little after 0.5 s, because it can only finish on a frame.
                Assert.InRange(doneAt - start, 0.5f, 0.6f);
                Assert.Equal(new[] { "fixed", "cancelled" }, calls);
                Assert.True(endless.IsCancelled());
                Assert.False(endless.IsComplete());
                Assert.True(fixedStep.IsComplete());
                // Completed and cancelled routines both leave the manager's active count.
                Assert.Equal(0, manager.GetActiveCoroutineCount());
            }
            finally
            {
                TestCore.Stop();
            }
        }
    }
}
