using System;
using System.Collections.Generic;
using System.Linq;
using BbhGame;
using BelviMex;
using BelviMex.CoreClasses;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The rules the screens and play modes rest on, run through the game's own data classes on
    /// the shipped data: player save and load, gun prices and upgrades, hunt objectives and stars,
    /// rewards, quests and minigames.
    /// </summary>
    [Collection("Engine")]
    public class GameRulesTests : IDisposable
    {
        public GameRulesTests()
        {
            GameTestCore.Start();
        }

        public void Dispose()
        {
            Bbh.CurrentPlayer = null;
            Bbh.CurrentHunt.HuntInfo = null;
            GameTestCore.Stop();
        }

        /// <summary>
        /// A new account with the default profile, made current, as the login helper makes it.
        /// </summary>
        internal static PlayerData.Account NewAccount()
        {
            PlayerData.Account account = LgJsonNode.CreateFromJsonString<PlayerData.Account>("{\"ProfilesArray\":[]}");
            account.CreateProfile("default");
            Bbh.CurrentPlayer = account.GetPlayerByName("default");
            return account;
        }

        [Fact]
        public void PlayerAccountSavesAndLoadsBack()
        {
            PlayerData.Account account = NewAccount();
            Assert.False(account.CreateProfile("default"));
            Bbh.CurrentPlayer.GiveWeapon(GunModel.Rifle_Economy);
            Bbh.CurrentPlayer.GiveWeapon(GunModel.Shotgun_Economy);
            Bbh.CurrentPlayer.GetGunById("Shotgun_Basic").UpgradePart(GunPartType.Barrel);
            Bbh.CurrentPlayer.HuntProgress.RecordCompletedHunt_2Star("Hunt_0001");
            Bbh.CurrentPlayer.Keybind_Reload = KeyCode.Space;

            PlayerData.Account loaded = LgJsonNode.CreateFromJsonString<PlayerData.Account>(account.Serialize(), LgJsonNode.Permissions.Default, true);
            PlayerData.Player player = loaded.GetPlayerByName("default");

            // A shotgun fills the empty secondary slot; a rifle does not.
            Assert.Equal("Shotgun_Basic", player.SecondaryWeaponId);
            Assert.Equal(2, player.Guns.Count);
            Assert.Equal(1, player.GetGunById("Shotgun_Basic").GetPartLevelByType(GunPartType.Barrel));
            Assert.Equal(GunModel.Shotgun_Economy, player.GetGunById("Shotgun_Basic").Model);
            Assert.Equal(KeyCode.Space, player.Keybind_Reload);
            Assert.True(player.HuntProgress.HasCompleted2StarHunt("Hunt_0001"));
            Assert.False(player.HuntProgress.HasCompletedOneStarHunt("Hunt_0001"));
            // What was never set reads the defaults.
            Assert.Equal(KeyCode.Mouse0, player.Keybind_Shoot);
            Assert.Equal("Hunt_0001", player.MapPositionHuntUid);
            Assert.Equal(1, player.LevelInfo.Level);
        }

        [Fact]
        public void GunPricesFollowSalesAndUpgradesFollowLevelTables()
        {
            GunData.GunInfo pinpoint = GunData.GetGunById("Rifle_Pinpoint");
            Assert.Equal(5000, pinpoint.GetCost());
            Assert.False(pinpoint.IsOnSale());
            Bbh.GameTunables.SetObjectValue("SALE_Rifle_Pinpoint", 3750);
            Assert.Equal(3750, pinpoint.GetCost());
            Assert.True(pinpoint.IsOnSale());
            Assert.Equal(25, pinpoint.SalePercent());
            Bbh.GameTunables.SetObjectValue("DisabledGuns", "Rifle_MSG,Rifle_Pinpoint");
            Assert.False(pinpoint.IsEnabled());
            Assert.True(GunData.GetGunById("Rifle_Huntmaster").IsEnabled());

            NewAccount();
            Bbh.CurrentPlayer.GiveWeapon(GunModel.Rifle_Pinpoint);
            BbhGun.Gun gun = Bbh.CurrentPlayer.GetGunById("Rifle_Pinpoint");
            // Level 0: parts may reach level 1; the price of a step is read at the part's level.
            Assert.Equal(1, gun.GetPartMaxLevel(GunPartType.Sight));
            Assert.Equal(2, gun.GetJugsNeededForUpgradeByType(GunPartType.Sight));
            Assert.False(gun.IsPartAtMaxLevel(GunPartType.Sight));
            gun.UpgradePart(GunPartType.Sight);
            Assert.True(gun.IsPartAtMaxLevel(GunPartType.Sight));
            Assert.Equal(3, gun.GetJugsNeededForUpgradeByType(GunPartType.Sight));
            Assert.Equal(pinpoint.GetAimSpeed(1), gun.Current_AimSpeed);

            // A gun upgrade sets every part to the new level's minimum and raises the caps.
            gun.UpgradeGun();
            gun.UpgradeGun();
            Assert.Equal(2, gun.GetPartLevelByType(GunPartType.Magazine));
            Assert.Equal(3, gun.GetPartMaxLevel(GunPartType.Magazine));
            gun.UpdateStats();
            Assert.Equal(7, gun.Current_Magazine);
            // The two clip powerups each add their own tunable, 1 and 2 by default: 3 magazine levels.
            Bbh.CurrentPlayer.AddPowerup(PowerupData.GetPowerupByType(PowerupType.ExtendClipRifle1).UniqueId);
            Bbh.CurrentPlayer.AddPowerup(PowerupData.GetPowerupByType(PowerupType.ExtendClipRifle2).UniqueId);
            gun.UpdateStats();
            Assert.Equal(pinpoint.GetMagazine(2 + 3), gun.Current_Magazine);
            Assert.NotEqual(pinpoint.GetMagazine(2 + 2), gun.Current_Magazine);
            // Levels past the table's end read its last entry.
            Assert.Equal(154, pinpoint.GetDamage(99));
        }
        [Fact]
        public void HuntObjectivesCountTheirReportsAndScoresGiveStars()
        {
            HuntData.HuntInfo hunt = HuntData.GetHuntById("Hunt_0003");
            HuntObjectiveInstance primary = HuntObjectiveInstance.Create(hunt.GetPrimaryObjective());
            HuntObjectiveInstance secondary = HuntObjectiveInstance.Create(hunt.GetSecondaryObjective());
            HuntObjectiveInstance headshot = HuntObjectiveInstance.Create(HuntObjectivesData.GetHuntObjectiveById("Objective_Get1Headshot"));
            int required, accomplished;

            // Two male trophies of any species; females and critters don't count.
            primary.ReportKill(AnimalType.WhiteTail_Female);
            primary.ReportKill(AnimalType.Squirrel);
            primary.ReportKill(AnimalType.Elk_Buck);
            Assert.False(primary.IsComplete());
            primary.ReportKill(AnimalType.WhiteTail_Buck);
            primary.GetProgress(out required, out accomplished);
            Assert.True(primary.IsComplete());
            Assert.Equal(new[] { 2, 2 }, new[] { required, accomplished });
            Assert.Equal(HuntObjectiveInstance.ObjectiveConcept.KillTrophys, primary.GetConcept());

            secondary.ReportKill(AnimalType.WhiteTail_Buck);
            secondary.ReportKill(AnimalType.Rabbit);
            Assert.False(secondary.IsComplete());
            secondary.ReportKill(AnimalType.Possum);
            Assert.True(secondary.IsComplete());

            headshot.ReportHit(AnimalType.WhiteTail_Buck, HitColliderType.Chest);
            Assert.False(headshot.IsComplete());
            headshot.ReportHit(AnimalType.Rabbit, HitColliderType.Head);
            Assert.True(headshot.IsComplete());

            // Hunt_0003 asks 1000, 2000 and 3000 points; each threshold counts as reached.
            Assert.Equal(new[] { 0, 1, 1, 2, 3 }, new[] { 999, 1000, 1999, 2000, 5000 }.Select(hunt.GetStarCountForScore));
        }

        [Fact]
        public void RewardBoardsAndLevelsPayOut()
        {
            IBbhNodeServerManager.Load();
            StandInEngine.Frame();
            NewAccount();

            // Unshuffled, each of nine slots holds the area's per-bullet share (100 / 1.7 = 58) in
            // steps of 5; a hunt that must beat its primary turns one into a jug and adds its cash
            // to the smallest slot. A monster board pays ten times and five jugs.
            Bbh.GameTunables.SetObjectValue("RewardBoard_NumShuffles", 0);
            Bbh.CurrentHunt.HuntInfo = HuntData.GetHuntById("Hunt_0002");
            BbhHuntInstanceFsm.RewardSpace[] board = BbhHuntInstanceFsm.GetRewardBoard(false);
            Assert.Equal(new[] { 1 }, board.Where(r => r.Type == RewardType.Jugs).Select(r => r.Amount));
            Assert.Equal(new[] { 55, 55, 55, 55, 55, 55, 55, 110 }, board.Where(r => r.Type == RewardType.Cash).Select(r => r.Amount).OrderBy(a => a));
            board = BbhHuntInstanceFsm.GetRewardBoard(true);
            Assert.Equal(new[] { 5 }, board.Where(r => r.Type == RewardType.Jugs).Select(r => r.Amount));
            Assert.Equal(4950, board.Where(r => r.Type == RewardType.Cash).Sum(r => r.Amount));
            // Jugs once won on a hunt are not offered on its normal board again.
            Bbh.CurrentPlayer.JugsCollectedOnChallengeHunt.Add("Hunt_0002", -1);
            Assert.DoesNotContain(BbhHuntInstanceFsm.GetRewardBoard(false), r => r.Type == RewardType.Jugs);
            Bbh.CurrentHunt.HuntInfo = HuntData.GetHuntById("Hunt_0001");
            Assert.DoesNotContain(BbhHuntInstanceFsm.GetRewardBoard(false), r => r.Type == RewardType.Jugs);

            // Level 2 asks 500 xp: five hunts of 75 fall short, a sixth with double xp (150) is
            // enough, and the 25 left over carry to level 3.
            PlayerData.ExpereinceAndLevelInfo level = Bbh.CurrentPlayer.LevelInfo;
            level.Level = 2;
            for (int i = 0; i < 5; i++)
            {
                level.GiveExperience(ExperienceData.Source.XpIllinoisHuntComplete);
            }
            Assert.False(level.HasEnoughXpToLevel());
            Bbh.CurrentPlayer.AddPowerup(PowerupData.GetPowerupByType(PowerupType.DoubleXp).UniqueId);
            level.GiveExperience(ExperienceData.Source.XpIllinoisHuntComplete);
            Assert.True(level.HasEnoughXpToLevel());
            level.LevelUp();
            Assert.Equal(3, level.Level);
            Assert.Equal(25f / 1500f, level.GetExpereinceProgress(), 4);
            Assert.Equal(750, LevelData.GetLevelInfo(level.Level).CashReward);
        }

        [Fact]
        public void QuestsCompleteOnTheTimerAndResetWithTheInterval()
        {
            IBbhNodeServerManager.Load();
            NewAccount();
            Bbh.CurrentPlayer.MapPositionHuntUid = "Hunt_0001";
            BbhQuestProgressionFsm quests = new BbhQuestProgressionFsm();
            StandInEngine.RunFrames(3);

            for (int i = 0; i < 3; i++)
            {
                quests.ReportHit(AnimalType.WhiteTail_Buck, HitColliderType.Head);
                quests.ReportKill(AnimalType.WhiteTail_Buck);
            }
            // Hit quests complete at once, kill quests on the next timer tick.
            Assert.True(quests.IsQuestComplete("Quest_0003"));
            Assert.False(quests.IsQuestComplete("Quest_0001"));
            // Two won hunts of the area finish the daily quest.
            Bbh.CurrentPlayer.HuntProgress.RecordCompletedHunt_1Star("Hunt_0001");
            Bbh.CurrentPlayer.HuntProgress.RecordCompletedHunt_1Star("Hunt_0002");
            LgCoreLoader.GetCore().GetManager<BelviMex.ILgFsmManager>().BroadcastMessage(
                BbhFsmMessages.HuntResults.HuntResultCompleted.Create(HuntData.GetHuntById("Hunt_0002"), 1000, true, 0, 0), true);
            StandInEngine.RunFrames(40, 0.1f);
            Assert.True(quests.IsQuestComplete("Quest_0001"));
            Assert.True(quests.IsQuestComplete("Quest_0004"));
            quests.CollectQuest("Quest_0003");
            quests.DestroySafe();

            // Progress stamped in an earlier interval is reset when the quests start again: only
            // completed quests that reset are cleared.
            Bbh.CurrentPlayer.QuestProgress_DontUse.SetValue("LastUpdate", -9000000.0);
            Bbh.WereQuestsReset = false;
            quests = new BbhQuestProgressionFsm();
            StandInEngine.Frame();
            Assert.True(Bbh.WereQuestsReset);
            Assert.False(quests.IsQuestComplete("Quest_0004"));
            Assert.True(quests.IsQuestComplete("Quest_0003"));
            Assert.True(quests.IsQuestCollected("Quest_0003"));
            quests.DestroySafe();
        }

        [Fact]
        public void MinigamesUnlockByHuntsPlayedOrLevelAndStayUnlocked()
        {
            NewAccount();
            string pappy = MinigameData.GetMinigameByType(ActivityType.Minigame_Pappys).UniqueId;
            string duckHunt = MinigameData.GetMinigameByType(ActivityType.Minigame_DuckHunt).UniqueId;
            string gnomes = MinigameData.GetMinigameByType(ActivityType.Minigame_NightOfTheGnomes).UniqueId;

            Bbh.CurrentPlayer.Metrics.TotalHuntsPlayed = 2;
            Assert.False(Bbh.CurrentPlayer.IsMinigameUnlocked(pappy));
            Bbh.CurrentPlayer.Metrics.TotalHuntsPlayed = 3;
            Assert.True(Bbh.CurrentPlayer.IsMinigameUnlocked(pappy));
            Assert.False(Bbh.CurrentPlayer.IsMinigameUnlocked(duckHunt));
            Assert.True(Bbh.CurrentPlayer.IsMinigameUnlocked(gnomes));
            Bbh.CurrentPlayer.LevelInfo.Level = 10;
            Assert.True(Bbh.CurrentPlayer.IsMinigameUnlocked(duckHunt));

            // An unlock is kept in the save whatever happens after.
            Bbh.CurrentPlayer.Metrics.TotalHuntsPlayed = 0;
            Bbh.CurrentPlayer.LevelInfo.Level = 1;
            Assert.True(Bbh.CurrentPlayer.IsMinigameUnlocked(pappy));
            Assert.True(Bbh.CurrentPlayer.IsMinigameUnlocked(duckHunt));
        }
    }
}
