using System;
using System.Linq;
using BbhGame;
using BelviMex;
using BelviMex.AssetManager;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The hunt map (BbhHuntMapScreenFsm) after the login, as the menu mode opens it when the
    /// player comes back to the map. The authored prefabs it and the screens it opens need (and the
    /// screen root and board transition of the GUI the main fsm would have built) are stood in for
    /// by objects carrying the UIDs they look up, put into the bundle's placeholders before the
    /// screens instantiate them.
    /// </summary>
    [Collection("Engine")]
    public class HuntMapTests
    {
        [Fact]
        public void BackOnTheMapThePlayerLevelsUpThenTheSafariLeaderboardOpens()
        {
            GameBoot boot = LogicJobs.Boot();
            try
            {
                StandInGui();
                // A player past the story steps that hold the map with their popups, on a node of the map.
                Bbh.CurrentPlayer.AreaProgress.UnlockArea("Area_0002");
                Bbh.PlayerProgression.SetCurrentProgressionStep("CHECKPOINT_KillBuck");
                LogicJobs.RestartProgression();
                Bbh.CurrentPlayer.MapPositionHuntUid = "Hunt_0001";
                PlayerData.ExpereinceAndLevelInfo level = Bbh.CurrentPlayer.LevelInfo;
                Assert.Equal(1, level.Level);
                while (!level.HasEnoughXpToLevel())
                {
                    level.GiveExperience(ExperienceData.Source.XpIllinoisHuntComplete);
                }
                int cash = GameServices.Player(boot).Currency["cash"];
                // Safari mode closed: the map is to open the safari leaderboard once it is shown.
                Bbh.bOpenSafariLeaderboard = true;

                int errors = boot.Errors.Count;
                BbhHuntMapScreenFsm.Create();
                Assert.True(boot.RunUntil(() => Bbh.LevelUpScreen != null, 10), boot.Tail(20));
                Assert.Equal(1, level.Level);
                Assert.Null(Bbh.GenericLeaderboardScreenFsm);

                // The screen pays level 2's cash; once it closes the player is level 2, saved.
                Assert.True(LogicJobs.WaitForSaved(boot, p => (int?)p["LevelInfo"]?["Level"] == 2), boot.Tail(20));
                Assert.Equal(cash + LevelData.GetLevelInfo(2).CashReward, GameServices.Player(boot).Currency["cash"]);
                Assert.False(level.HasEnoughXpToLevel());

                Assert.True(boot.RunUntil(() => Bbh.GenericLeaderboardScreenFsm != null, 10), boot.Tail(20));
                Assert.False(Bbh.bOpenSafariLeaderboard);
                Assert.True(boot.RunUntil(() => LgCoreLoader.GetCore().GetManager<ILgAssetManager>().FindGameObjectByUID(1449383759).GetComponent<UILabel>().text == "Global Leaderboard - Safari Trophies", 10));
                Assert.Null(Bbh.LevelUpScreen);
                Assert.Equal(2, level.Level);
                Assert.DoesNotContain(boot.Errors.Skip(errors), e => e.Split('\n')[0].Contains("Exception"));
            }
            finally
            {
                GameTestCore.ClearGui();
                LogicJobs.Stop(boot);
            }
        }

        /// <summary>
        /// The hunt map's widgets under prefab: the camera, the map bounds and zoom, the player
        /// marker, and the nodes of Hunt_0001 at (10, 20) and Hunt_0003 at (40, -60).
        /// </summary>
        internal static void MapWidgets(GameObject prefab)
        {
            GameTestCore.Widget(prefab, "MapCollider", 1425931667, typeof(UIWidget));
            GameTestCore.Widget(GameTestCore.Widget(prefab, "MapCameraRoot", 1429564227), "MapCamera", 1425936951, typeof(Camera));
            GameTestCore.Widget(prefab, "UiCamera", 1430168513, typeof(Camera));
            GameTestCore.Widget(prefab, "UserPosition", 1429206168);
            int[] bounds = { 1425940848, 1425940850, 1425940849, 1425940851 };
            Vector3[] boundsAt = { new Vector3(-1000, 0, 0), new Vector3(1000, 0, 0), new Vector3(0, 1000, 0), new Vector3(0, -1000, 0) };
            for (int i = 0; i < bounds.Length; i++)
            {
                GameTestCore.Widget(prefab, "Bounds" + i, bounds[i]).transform.localPosition = boundsAt[i];
            }
            GameObject anchor = GameTestCore.Widget(prefab, "ZoomAnchor", 0, typeof(UIAnchor));
            GameObject zoomRoot = GameTestCore.Widget(GameTestCore.Widget(anchor, "ZoomPanel", 0), "ZoomRoot", 1432736496);
            GameTestCore.Widget(zoomRoot, "ZoomButton", 1432736497);
            GameTestCore.Widget(zoomRoot, "ZoomLabel", 1432736498, typeof(UILabel));
            // The hunts' nodes are found by their MapNodeId.
            GameTestCore.Widget(prefab, "Node_0001", int.Parse(HuntData.GetHuntById("Hunt_0001").MapNodeId), typeof(MapNodeHelper)).transform.localPosition = new Vector3(10, 20, 0);
            GameTestCore.Widget(prefab, "Node_0003", int.Parse(HuntData.GetHuntById("Hunt_0003").MapNodeId), typeof(MapNodeHelper)).transform.localPosition = new Vector3(40, -60, 0);
        }

        /// <summary>
        /// The screen root, animation bank and board transition of the GUI set-up, and the
        /// widgets of the HuntMap, LevelUp and GenericLeaderBoard prefabs.
        /// </summary>
        private static void StandInGui()
        {
            GameTestCore.ScreenRoot("Fade_In", "Fade_Out", "Slide_Bottom_In", "ScaleDown_Fast", "LevelUpMain");
            GameObject board = GameTestCore.Placeholder("BoardTransition", 0x54F8AD09);
            GameObject boardRoot = GameTestCore.Widget(board, "Root", 0x54F8AD0A);
            GameTestCore.Widget(boardRoot, "Boards", 0x54F8AD0B, typeof(Animation));
            GameTestCore.Widget(boardRoot, "Progress", 0x5507400A, typeof(UISlider));
            GameTestCore.Widget(boardRoot, "Hint", 0x553FFE39, typeof(UILabel));
            GameTestCore.Widget(boardRoot, "Normal", 0x55C1A4B8);
            GameObject hunt = GameTestCore.Widget(boardRoot, "Hunt", 0x55C1A4B9);
            GameTestCore.Widget(hunt, "Objective", 0x55C1A4BA, typeof(UILabel));
            foreach (int uid in new[] { 0x55C1A4BB, 0x55C24BF3, 0x55C37B9D, 0x55C37B9E })
            {
                GameTestCore.Widget(hunt, "Part", uid);
            }
            Bbh.BoardTransition = new BbhBoardTransitionFsm();

            MapWidgets(GameTestCore.Placeholder("HuntMap", 0));

            GameObject levelUp = GameTestCore.Placeholder("LevelUp", 1428947794);
            GameObject levelUpRoot = GameTestCore.Widget(levelUp, "Root", 1428947795, typeof(AnimatedAlpha), typeof(Animation));
            GameTestCore.Widget(levelUp, "Fade", 1428947796, typeof(AnimatedAlpha), typeof(Animation));
            GameObject star = GameTestCore.Widget(levelUpRoot, "Star", 1428947797);
            GameTestCore.Widget(star, "Level", 1428947798, typeof(UILabel));
            GameTestCore.Widget(star, "StarParticles", 1428953640, typeof(ParticleSystem));
            GameTestCore.Widget(star, "ExplodeParticles", 1428953641, typeof(ParticleSystem));

            GameObject leaderboard = GameTestCore.Placeholder("GenericLeaderBoard", 1449252868);
            GameObject root = GameTestCore.Widget(leaderboard, "Root", 1449252869, typeof(Animation));
            GameTestCore.Widget(leaderboard, "Fade", 1449252870, typeof(AnimatedAlpha), typeof(Animation));
            GameTestCore.Widget(root, "Close", 1449252874);
            GameTestCore.Widget(root, "FilterBg", 1449252878, typeof(UISprite));
            GameObject filters = GameTestCore.Widget(root, "Filters", 1449260027, typeof(UIGrid));
            foreach (int uid in new[] { 1449252876, 1449252875, 1449252877, 1449677058, 1454628283 })
            {
                GameTestCore.Widget(GameTestCore.Widget(filters, "Filter", uid), "Selected", 0);
            }
            GameTestCore.Widget(root, "Title", 1449383759, typeof(UILabel));
            GameObject scroll = GameTestCore.Widget(root, "Scroll", 1449252871, typeof(UIScrollView), typeof(UIGrid));
            GameObject row = GameTestCore.Widget(scroll, "Row", 1449252872, typeof(AnimatedAlpha));
            foreach (string label in new[] { "RankLabel", "PlayerLabel", "ValueLabel" })
            {
                GameTestCore.Widget(row, label, 0, typeof(UILabel));
            }
            GameTestCore.Widget(row, "PlayerImage", 0, typeof(UITexture));
            GameTestCore.Widget(scroll, "Seperator", 1449252873);
            GameTestCore.Widget(root, "Spinner", 1449254076);
        }
    }
}
