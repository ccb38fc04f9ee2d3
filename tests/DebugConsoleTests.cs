/*
 * Checks LgDebug's log handling and its console UI. Listeners added with AddDebugLogListener
 * receive each Unity log call until they are removed. GetCurrentLog keeps the entries, oldest
 * first. The console's buttons are read from StandInEngine.ButtonsDrawnLastFrame and clicked with
 * QueueClick, where each click takes effect in the next frame. One test starts the core with an
 * exception ignore list to show which logged exceptions destroy the core.
 */
using System.Collections.Generic;
using BelviMex;
using UnityEngine;
using Xunit;

namespace Tests
{
    [Collection("Engine")]
    public class DebugConsoleTests
    {
        [Fact]
        public void ListenersGetEveryLogUntilRemovedAndTheLogIsKept()
        {
            TestCore.Start();
            try
            {
                List<string> heard = new List<string>();
                Application.LogCallback listener = (message, stack, type) => heard.Add(type + ":" + message);
                LgDebug.AddDebugLogListener(listener);
                // The same listener is added twice but hears each message once, so a duplicate add
                // does not register it again.
                LgDebug.AddDebugLogListener(listener);
                Debug.Log("loading");
                Debug.LogWarning("slow");
                LgDebug.RemoveDebugLogListener(listener);
                // Logged after the listener was removed: it is not heard but still lands at the
                // end of the kept log.
                Debug.LogError("lost");

                Assert.Equal(new[] { "Log:loading", "Warning:slow" }, heard);
                List<LgDebug.LogEntry> log = LgDebug.GetCurrentLog();
                Assert.Equal("lost", log[log.Count - 1].message);
                Assert.Equal(LogType.Error, log[log.Count - 1].type);
                Assert.Equal("slow", log[log.Count - 2].message);
            }
            finally
            {
                TestCore.Stop();
            }
        }

        [Fact]
        public void ConsoleIsDrawnWithItsButtonsAndClearEmptiesTheLog()
        {
            TestCore.Start();
            try
            {
                Debug.Log("one");
                LgDebug.DisplayConsoleUi();
                StandInEngine.Frame();
                // Full-size screen: the filter buttons come first, then "Snap Console", "Collapse"
                // and "Clear", in this order.
                Assert.Equal(new[] { "Logs", "Warnings", "Errors", "Snap Console", "Collapse", "Clear" }, StandInEngine.ButtonsDrawnLastFrame);
                Assert.NotEmpty(LgDebug.GetCurrentLog());

                // The click is queued before the frame that reads it. "Clear" empties the kept
                // log.
                StandInEngine.QueueClick("Clear");
                StandInEngine.Frame();
                Assert.Empty(LgDebug.GetCurrentLog());
            }
            finally
            {
                TestCore.Stop();
            }
        }

        [Fact]
        public void LogKeepsItsLengthAndAThrowingListenerIsDroppedWithoutSkippingTheNext()
        {
            TestCore.Start();
            try
            {
                LgDebug.SetDebugLogLength(50);
                LgDebug.SetDebugLogLength(20);
                for (int i = 0; i < 60; i++)
                {
                    Debug.Log("line " + i);
                }
                List<LgDebug.LogEntry> log = LgDebug.GetCurrentLog();
                Assert.Equal(50, log.Count);
                Assert.Equal("line 10", log[0].message);
                Assert.Equal("line 59", log[49].message);

                int failing = 0;
                List<string> heard = new List<string>();
                // This listener throws on "first", so failing reaches 1. It is then dropped and
                // not called for "second".
                LgDebug.AddDebugLogListener((message, stack, type) => { failing++; throw new System.InvalidOperationException("listener broke"); });
                LgDebug.AddDebugLogListener((message, stack, type) => heard.Add(message));
                Debug.Log("first");
                Debug.Log("second");
                Assert.Equal(1, failing);
                // The listener added after the throwing one still gets both messages.
                Assert.Equal(new[] { "first", "second" }, heard);
            }
            finally
            {
                // Restores a length of 500 in finally, so later tests do not inherit the 20 or 50
                // set here.
                LgDebug.SetDebugLogLength(500);
                TestCore.Stop();
            }
        }

        [Fact]
        public void LoggedExceptionIsFatalUnlessIgnoredAndShowsTheConsole()
        {
            // The config value is a comma-separated list. The first exception's message contains
            // "NetworkGlitch", so the core keeps running.
            TestCore.Start(new Dictionary<string, object> { { "LgDebugExceptionIgnoreList", "NetworkGlitch, Timeout" } });
            try
            {
                Debug.LogException(new System.Exception("NetworkGlitch on retry"));
                Assert.True(LgCoreLoader.IsRunning());

                Debug.LogException(new System.InvalidOperationException("broken save"));
                // An exception not on the list destroys the core at once. In the next frame the
                // console is drawn without a call to DisplayConsoleUi, and the log records the
                // fatal message.
                Assert.False(LgCoreLoader.IsRunning());
                StandInEngine.Frame();
                Assert.Contains("Clear", StandInEngine.ButtonsDrawnLastFrame);
                Assert.Contains(LgDebug.GetCurrentLog(), e => e.message == "Fatal Exception caught, destroying the core.");
            }
            finally
            {
                TestCore.Stop();
            }
        }

        [Fact]
        public void SmallScreenConsoleTogglesFullScreenAndItsFilters()
        {
            TestCore.Start();
            try
            {
                // An 800×480 screen draws the compact console of just three buttons.
                Screen.SetResolution(800, 480, true);
                LgDebug.DisplayConsoleUi();
                StandInEngine.Frame();
                Assert.Equal(new[] { "Clear", "Collapse", "Full Screen" }, StandInEngine.ButtonsDrawnLastFrame);

                StandInEngine.QueueClick("Full Screen");
                StandInEngine.Frame();
                StandInEngine.QueueClick("Collapse Logs");
                // "Collapse Logs" is read in this frame, and the next frame draws the full-screen
                // button list that is asserted.
                StandInEngine.Frame();
                StandInEngine.Frame();
                // In full-screen mode the log filter is now shown as "Expand Logs", while the
                // warning and error filters still offer "Collapse".
                Assert.Equal(new[] { "Expand Logs", "Collapse Warnings", "Collapse Errors", "Snap Console", "Clear", "Collapse", "Full Screen" }, StandInEngine.ButtonsDrawnLastFrame);

                StandInEngine.QueueClick("Expand Logs");
                // Both clicks are queued for the same frame: logs expand and full screen closes,
                // which brings back the three compact buttons.
                StandInEngine.QueueClick("Full Screen");
                StandInEngine.Frame();
                StandInEngine.Frame();
                Assert.Equal(new[] { "Clear", "Collapse", "Full Screen" }, StandInEngine.ButtonsDrawnLastFrame);
            }
            finally
            {
                TestCore.Stop();
            }
        }
    }
}
