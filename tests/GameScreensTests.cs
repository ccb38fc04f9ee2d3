/*
 * These tests drive hunt HUD and map helpers frame by frame through StandInEngine, with each test
 * on a fresh core and loaded asset manager. They read results back through the asset manager's UID
 * lookup or through Bbh statics. Fixed UIDs tie each hand-built widget to the one the code under
 * test looks up. Dispose clears Bbh.CurrentPlayer because it is static and would otherwise leak
 * from one test's NewAccount into the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BbhGame;
using BelviMex;
using BelviMex.AssetManager;
using BelviMex.CoreClasses;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The rules of the hunt HUD, the hunt map and the news feed that run without authored art,
    /// on the shipped data. Widgets come from a small prefab of the test's own, instantiated
    /// through the asset manager as the screens instantiate theirs, so its UIDs are found.
    /// </summary>
    [Collection("Engine")]
    public class GameScreensTests : IDisposable
    {
        public GameScreensTests()
        {
            // The core comes first because the asset manager is fetched from it, and one frame is
            // run before the test begins.
            GameTestCore.Start();
            ILgAssetManager.Load();
            StandInEngine.Frame();
        }

        public void Dispose()
        {
            Bbh.CurrentPlayer = null;
            GameTestCore.Stop();
        }

        private static GameObject Instantiate(GameObject prefab)
        {
            // Callers drop the returned copy and later reach its pieces only through
            // FindGameObjectByUID.
            return LgCoreLoader.GetCore().GetManager<ILgAssetManager>().InstantiatePrefab(prefab);
        }

        [Fact]
        public void HuntTimerCountsOnlyWhileStarted()
        {
            GameObject prefab = new GameObject("TimerPrefab");
            GameTestCore.Widget(prefab, "TimerLabel", 1427209383, typeof(UILabel)).GetComponent<UILabel>().text = "0:30";
            GameTestCore.Widget(prefab, "ModifyTimeLabel", 1427214516, typeof(UILabel), typeof(AnimatedAlpha));
            Instantiate(prefab);
            // A non-zero start shows that entering the timer state resets the clock rather than
            // keeping it.
            Bbh.CurrentHunt.SecondsInHunt = 12f;

            TimerHelperFsm timer = new TimerHelperFsm(null);
            // Ten frames of 0.1 seconds pass one second of engine time while the timer is not
            // started, so nothing is counted.
            StandInEngine.RunFrames(10, 0.1f);
            // Entering resets the clock; it stays paused until the HUD starts the hunt.
            Assert.Equal(0f, Bbh.CurrentHunt.SecondsInHunt);
            Assert.Equal(string.Empty, LgCoreLoader.GetCore().GetManager<ILgAssetManager>().FindGameObjectByUID(1427209383).GetComponent<UILabel>().text);

            timer.bStartTimer = true;
            // With the timer started, the same ten frames of 0.1 seconds add exactly 1 second.
            StandInEngine.RunFrames(10, 0.1f);
            Assert.Equal(1f, Bbh.CurrentHunt.SecondsInHunt, 3);
            timer.bStartTimer = false;
            // After the stop, another second passes and the total stays at 1, so the clock is
            // paused rather than reset.
            StandInEngine.RunFrames(10, 0.1f);
            Assert.Equal(1f, Bbh.CurrentHunt.SecondsInHunt, 3);
            timer.DestroySafe();
        }

        [Fact]
        public void MapHighlightsTheDestinationOrElseOtherUnlockedNodes()
        {
            GameRulesTests.NewAccount();
            Bbh.CurrentPlayer.AreaProgress.UnlockArea("Area_0001");
            HuntData.HuntInfo current = HuntData.GetHuntById("Hunt_0001");
            HuntData.HuntInfo sameArea = HuntData.GetHuntById("Hunt_0002");
            HuntData.HuntInfo locked = HuntData.GetHuntById("Hunt_0005");

            // The arguments are the node, the destination (empty for none) and the player's
            // current hunt. The player's own node is never highlighted, while another hunt in the
            // unlocked Area_0001 is.
            Assert.False(BbhHuntMapScreenFsm.IsNodeHighlighted(current, string.Empty, "Hunt_0001"));
            Assert.True(BbhHuntMapScreenFsm.IsNodeHighlighted(sameArea, string.Empty, "Hunt_0001"));
            Assert.False(BbhHuntMapScreenFsm.IsNodeHighlighted(locked, string.Empty, "Hunt_0001"));
            // A destination set by the progression outshines every other node, locked or not.
            Assert.True(BbhHuntMapScreenFsm.IsNodeHighlighted(locked, "Hunt_0005", "Hunt_0001"));
            Assert.False(BbhHuntMapScreenFsm.IsNodeHighlighted(sameArea, "Hunt_0005", "Hunt_0001"));
        }

        [Fact]
        public void MapCameraAndMarkerTravelToThePlayersNode()
        {
            GameRulesTests.NewAccount();
            Bbh.CurrentPlayer.MapPositionHuntUid = "Hunt_0001";
            GameObject prefab = new GameObject("HuntMap");
            HuntMapTests.MapWidgets(prefab);
            Instantiate(prefab);
            ILgAssetManager assets = LgCoreLoader.GetCore().GetManager<ILgAssetManager>();
            Transform camera = assets.FindGameObjectByUID(1429564227).transform;
            Transform marker = assets.FindGameObjectByUID(1429206168).transform;

            HuntMapHelperFsm helper = new HuntMapHelperFsm(null);
            // The helper first sets up the camera and marker on the player's node. RunUntil allows
            // it up to 300 frames to settle there.
            Assert.True(StandInEngine.RunUntil(helper.IsCamAtTargetPos, 300));
            Assert.Equal(new Vector3(10, 20, 0), camera.position);
            Assert.Equal(new Vector3(10, 20, 0), marker.position);
            Assert.Equal("75%", assets.FindGameObjectByUID(1432736498).GetComponent<UILabel>().text);

            // Moving to another node pans the camera and walks the marker there.
            Bbh.CurrentPlayer.MapPositionHuntUid = "Hunt_0003";
            helper.MovingToNewMapNode();
            StandInEngine.Frame();
            // One frame after the move the camera has not yet arrived, so it travels over several
            // frames instead of jumping.
            Assert.False(helper.IsCamAtTargetPos());
            Assert.True(StandInEngine.RunUntil(helper.IsCamAtTargetPos, 300));
            Assert.Equal(new Vector3(40, -60, 0), camera.position);
            Assert.Equal(new Vector3(40, -60, 0), marker.position);
            helper.DestroySafe();
        }

        [Fact]
        public void NewsFeedShowsEnabledPublishedNewsNewestFirst()
        {
            // The shipped items are dated 1700000000, 1700086400 and 1700172800.
            List<NewsData.NewsInfo> shown = BbhNewsFeedHudFsm.GetNewsToShow(1700100000);
            Assert.Equal(new[] { "News_02", "News_01" }, shown.Select(n => n.UniqueId));

            NewsData.GetNewsById("News_01").SetValue("Enabled", false);
            Bbh.GameTunables.SetObjectValue("DisabledNews", "News_03");
            // By 1800000000 all three are published. News_01 is hidden by its own Enabled field
            // and News_03 by the DisabledNews tunable, which leaves only News_02.
            shown = BbhNewsFeedHudFsm.GetNewsToShow(1800000000);
            Assert.Equal(new[] { "News_02" }, shown.Select(n => n.UniqueId));
        }

        [Fact]
        public void AWordRebuiltOnANarrowScreenIsSqueezedTheSameEachTime()
        {
            // At 1024x768 the 4:3 width is smaller than the 16:9 reference, so the word must be
            // squeezed.
            Screen.SetResolution(1024, 768, true);
            GameObject root = new GameObject("Word");
            WiggleWordsHelper word = root.AddComponent<WiggleWordsHelper>();
            word.Template = GameTestCore.Widget(root, "Letter", 0, typeof(UILabel));
            word.ScaleRoot = GameTestCore.Widget(root, "Scale", 0);
            word.Spacing = 100;
            word.Word = "PINPOINT RIFLE!";
            word.UpdateWord = true;
            StandInEngine.Frame();
            float squeeze = word.ScaleRoot.transform.localScale.x;
            // 15 letters span 700 either side of the centre; 810 at 16:9 is about 607 at 4:3.
            Assert.Equal(607f / 700f, squeeze, 2);
            // A second rebuild must compute the scale afresh rather than multiplying it onto the
            // scale already applied.
            word.UpdateWord = true;
            StandInEngine.Frame();
            Assert.Equal(squeeze, word.ScaleRoot.transform.localScale.x);
        }
    }
}
