/*
 * Each test exercises the game's area updater and its daily roll-over through a booted game. It
 * broadcasts hunt and minigame results, steps simulated frames, and then checks the player's area
 * progress, the updater's queries, the messages a listener caught and the data the server saved.
 * Timers are checked against the server's most recent timestamp, within a window running from 30 s
 * below to 1 s above the expected wait. Every test boots in its try block and stops in its finally
 * block, so an assertion that fails still releases the engine that the "Engine" collection shares.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using BbhGame;
using BelviMex;
using BelviMex.CoreClasses;
using UnityEngine;
using Xunit;
using static BelviMex.LgFsmMessages;
using SpecialData = BbhGame.BbhAreaUpdaterFsm.SpecialAnimalSpawnData;

namespace Tests
{
    /// <summary>
    /// Job D3, the area updater (BbhAreaUpdaterFsm, made by BbhMainFsm's LoadHelperFsmsState) and
    /// the daily roll-over (Bbh.CheckForDateRollOver, run by the main fsm's MenuModeState):
    /// minigame timers, monster bucks, special animals, record kills.
    /// </summary>
    [Collection("Engine")]
    public class AreaUpdaterTests
    {
        private static double Now()
        {
            return Bbh.Server.GetMostRecentServerTimestamp();
        }

        /// <summary>Area updates run every 2 s of play.</summary>
        private static void RunUpdates(int count = 2)
        {
            // Twenty-one frames of 0.1 s make 2.1 s, a little over one update period. The default
            // count of 2 therefore runs 42 frames, or 4.2 s of play, which covers two updates.
            StandInEngine.RunFrames(21 * count, 0.1f);
        }

        /// <summary>A save's answer moves the server time on, which the updater's timers read.</summary>
        private static void SaveAndWait(GameBoot boot, MessageListenerFsm listener)
        {
            // SaveGame returns a ticket. The wait ends on the first SaveComplete whose Version is
            // at least that ticket, so a later save's answer also counts. It fails if none arrives
            // within RunUntil's limit of 20.
            int ticket = Bbh.Server.SaveGame();
            Assert.True(boot.RunUntil(() => listener.All<BbhFsmMessages.Server.SaveComplete>().Any(m => m.Version >= ticket), 20));
        }

        private static LgJsonArray<SpecialData> Specials(string area)
        {
            // The updater's special-animal entries for the area, as stored under the node
            // "SpecialSpawnsData" in the area's instance info.
            return Bbh.CurrentPlayer.AreaProgress.GetAreaInstanceInfo(area).GetNode<LgJsonArray<SpecialData>>("SpecialSpawnsData");
        }

        private static List<SpecialData> Of(string area, AnimalType animal)
        {
            LgJsonArray<SpecialData> specials = Specials(area);
            // The array is read by position and filtered by animal, keeping its stored order. An
            // animal with no entry gives an empty list, so indexing it with [0] would throw.
            return Enumerable.Range(0, specials.Count).Select(i => specials[i]).Where(s => s.Animal == animal).ToList();
        }

        private static void HuntEnds(string huntId, AnimalType animal, bool bKilled)
        {
            HuntData.HuntInfo hunt = HuntData.GetHuntById(huntId);
            // The hunt's node becomes the current hunt before the result is broadcast. Two frames
            // then let the updater take the message.
            Bbh.CurrentHunt.HuntInfo = hunt;
            LogicJobs.Broadcast(BbhFsmMessages.HuntResults.SpecialAnimalResult.Create(hunt, animal, bKilled, 0, 100));
            StandInEngine.RunFrames(2);
        }

        [Fact]
        public void APlayedMinigameRestsOnItsTimerUntilTheDailyRollOverReadiesIt()
        {
            GameBoot boot = LogicJobs.Boot();
            try
            {
                MessageListenerFsm listener = new MessageListenerFsm();
                // A result for a special that is not at the hunt's node leaves the updater working.
                HuntEnds("Hunt_0002", AnimalType.Rabbit, true);
                // Before any play, the Pappy minigame counts as ready.
                Assert.True(Bbh.AreaFsm.IsMinigameReady(ActivityType.Minigame_Pappys));
                LogicJobs.Broadcast(BbhFsmMessages.Minigame.MinigameComplete.Create(ActivityType.Minigame_Pappys));
                LogicJobs.Broadcast(BbhFsmMessages.Minigame.MinigameComplete.Create(ActivityType.Minigame_NightOfTheGnomes));
                RunUpdates();

                // The wait depends on the server. A production server waits 240 minutes and a test
                // server waits 2 minutes. With 2 minutes the expected wait is 120 s, so the check
                // accepts 90 to 121 s.
                float minutes = Bbh.Server.IsProductionServer() ? 240f : 2f;
                Assert.False(Bbh.AreaFsm.IsMinigameReady(ActivityType.Minigame_Pappys));
                Assert.False(Bbh.AreaFsm.IsMinigameReady(ActivityType.Minigame_NightOfTheGnomes));
                Assert.InRange(Bbh.CurrentPlayer.PappyNextSpawnEpochTime - Now(), minutes * 60 - 30, minutes * 60 + 1);
                // The save must show Pappy as inactive in Area_0001's instance data.
                Assert.True(LogicJobs.WaitForSaved(boot, p => (bool?)p["AreaProgress"]?["Area_0001InstanceData"]?["PappyIsActive"] == false));
                // The listener was made before the results, so this proves that no PappyReady
                // message was sent while the minigame waited on its timer.
                Assert.Empty(listener.All<BbhFsmMessages.Area.PappyReady>());

                // The next day's first menu entry resets the timers: the next update readies both,
                // each with its own message.
                Bbh.CurrentPlayer.DayLastSaved = Bbh.CurrentPlayer.DayLastSaved - 1;
                // DayLastSaved, moved back one day, makes this call treat the current day as a new
                // one.
                Bbh.CheckForDateRollOver();
                RunUpdates();
                Assert.True(Bbh.AreaFsm.IsMinigameReady(ActivityType.Minigame_Pappys));
                Assert.True(Bbh.AreaFsm.IsMinigameReady(ActivityType.Minigame_NightOfTheGnomes));
                // Only the two minigames that were played send a ready message, one each.
                Assert.Single(listener.All<BbhFsmMessages.Area.PappyReady>());
                Assert.Single(listener.Messages.OfType<BbhFsmMessages.Area.NightOfTheGnomesReady>());
                Assert.Empty(listener.Messages.OfType<BbhFsmMessages.Area.TireFireReady>());
            }
            finally
            {
                LogicJobs.Stop(boot);
            }
        }

        [Fact]
        public void TheDailyRollOverClearsTheDaysDataAndDailyQuestsOnceADay()
        {
            GameBoot boot = LogicJobs.Boot();
            try
            {
                Bbh.QuestProgression.CHEAT_CompleteQuest("Quest_0004");
                Bbh.QuestProgression.CHEAT_CompleteQuest("Quest_0001");
                // These two entries, together with the recap flag, are the day's data that a
                // roll-over should clear.
                Bbh.CurrentPlayer.JugsCollectedOnChallengeHunt.Add("Hunt_0002", -1);
                Bbh.CurrentPlayer.FriendsSentNotificationsTo.Add("friend1", -1);
                Bbh.CurrentPlayer.bHaveSeenTournamentRecap = true;
                int today = Bbh.CurrentPlayer.DayLastSaved;

                // Same day: nothing is cleared.
                Bbh.CheckForDateRollOver();
                // Calling on the same day leaves the single entry in place.
                Assert.Equal(1, Bbh.CurrentPlayer.JugsCollectedOnChallengeHunt.Count);

                Bbh.CurrentPlayer.DayLastSaved = today - 1;
                Bbh.CheckForDateRollOver();
                // The roll-over moves DayLastSaved back up to the current day. That is why the
                // same-day call above changed nothing.
                Assert.Equal(today, Bbh.CurrentPlayer.DayLastSaved);
                Assert.Equal(0, Bbh.CurrentPlayer.JugsCollectedOnChallengeHunt.Count);
                Assert.Equal(0, Bbh.CurrentPlayer.FriendsSentNotificationsTo.Count);
                Assert.False(Bbh.CurrentPlayer.bHaveSeenTournamentRecap);
                // Only the daily quest that resets starts again; the saved progress shows it.
                Assert.True(LogicJobs.WaitForSaved(boot, p => (int?)p["DayLastSaved"] == today
                    && p["QuestProgress"]?["Quest_0004"]?["IsComplete"] == null
                    && (bool?)p["QuestProgress"]?["Quest_0001"]?["IsComplete"] == true));
            }
            finally
            {
                LogicJobs.Stop(boot);
            }
        }

        [Fact]
        public void AnEscapedMonsterBuckKeepsItsWoundsAndAKilledOneStaysGoneForTheAreaInterval()
        {
            GameBoot boot = LogicJobs.Boot();
            try
            {
                MessageListenerFsm listener = new MessageListenerFsm();
                Bbh.CurrentPlayer.AreaProgress.UnlockArea("Area_0002");
                RunUpdates();
                BbhAreaUpdaterFsm.MonsterBuckSpawnData buck = Bbh.AreaFsm.GetAreaMonsterBuckStatus("Area_0002");
                // Unlocking Area_0002 and running two updates is enough to spawn its monster buck.
                // The one-time event records that this happened.
                Assert.True(buck.IsActive);
                Assert.Equal(AnimalType.WhiteTail_MonsterBuck, buck.MonsterType);
                Assert.True(Bbh.PlayerProgression.HasEverHappened(BbhPlayerProgressionFsm.OneTimeEvent.HaveSpawnedMonsterBuckArea2));

                // Escaped: it moves on to one of the area's own spawn nodes, wounded.
                LogicJobs.Broadcast(BbhFsmMessages.HuntResults.SpecialAnimalResult.Create(HuntData.GetHuntById(buck.SpawnLocation), AnimalType.WhiteTail_MonsterBuck, false, 150, 400));
                StandInEngine.RunFrames(2);
                buck = Bbh.AreaFsm.GetAreaMonsterBuckStatus("Area_0002");
                Assert.True(buck.IsActive);
                Assert.Contains(buck.SpawnLocation, new[] { "Hunt_0006", "Hunt_0007" });
                // Health comes from the result's numbers: 150 remaining of 400 at the start.
                Assert.Equal(150, buck.CurrentHealth);
                Assert.Equal(400, buck.StartHealth);

                // Killed: gone, health cleared, back after the area's interval (90 minutes).
                LogicJobs.Broadcast(BbhFsmMessages.HuntResults.SpecialAnimalResult.Create(HuntData.GetHuntById(buck.SpawnLocation), AnimalType.WhiteTail_MonsterBuck, true, 0, 150));
                RunUpdates();
                buck = Bbh.AreaFsm.GetAreaMonsterBuckStatus("Area_0002");
                Assert.False(buck.IsActive);
                // -1 marks cleared health.
                Assert.Equal(-1, buck.CurrentHealth);
                // Ninety minutes is 5400 s, so the check accepts 5370 to 5401 s.
                Assert.InRange(buck.NextSpawnTime - Now(), 90 * 60 - 30, 90 * 60 + 1);
                // Exactly one spawn message has arrived. Neither the escape nor the kill sent
                // another.
                Assert.Single(listener.All<BbhFsmMessages.Area.MonsterSpawned>());

                // Areas past the second spawn their buck only while the player is on their map.
                Bbh.CurrentPlayer.AreaProgress.UnlockArea("Area_0003");
                RunUpdates();
                // The save moves the server time on before the next updates.
                SaveAndWait(boot, listener);
                RunUpdates();
                // While the player's map position is elsewhere, Area_0003's buck stays inactive.
                Assert.False(Bbh.AreaFsm.GetAreaMonsterBuckStatus("Area_0003").IsActive);
                // Setting the map position to Hunt_0025 places the player on Area_0003's map, and
                // the next updates spawn the buck at Hunt_0022.
                Bbh.CurrentPlayer.MapPositionHuntUid = "Hunt_0025";
                RunUpdates();
                buck = Bbh.AreaFsm.GetAreaMonsterBuckStatus("Area_0003");
                Assert.True(buck.IsActive);
                Assert.Equal("Hunt_0022", buck.SpawnLocation);
                // The spawn messages arrive in unlock order, one per area.
                Assert.Equal(new[] { "Area_0002", "Area_0003" }, listener.All<BbhFsmMessages.Area.MonsterSpawned>().Select(m => m.AreaName));
            }
            finally
            {
                LogicJobs.Stop(boot);
            }
        }

        [Fact]
        public void RabbitsSpawnOnFreeNodesAndRespawnAfterAKillAndTheFoxEscapesAfterItsFlees()
        {
            GameBoot boot = LogicJobs.Boot();
            try
            {
                MessageListenerFsm listener = new MessageListenerFsm();
                Bbh.CurrentPlayer.AreaProgress.UnlockArea("Area_0003");
                RunUpdates();
                // This follows the same unlock, update, save, update order as the buck test, so
                // the area's timers see the server time advance.
                SaveAndWait(boot, listener);
                RunUpdates();

                // Three rabbits, each on its own node; the fox waits its first delay.
                List<SpecialData> rabbits = Of("Area_0003", AnimalType.Rabbit);
                Assert.Equal(3, rabbits.Count);
                Assert.All(rabbits, r => Assert.True(r.IsActive));
                // The nodes are sorted before comparing, so spawn order does not matter. Only the
                // set of three distinct nodes is checked.
                Assert.Equal(new[] { "Hunt_0023", "Hunt_0026", "Hunt_0027" }, rabbits.Select(r => r.SpawnLocation).OrderBy(s => s));
                Assert.False(Of("Area_0003", AnimalType.Rare_White_Fox)[0].IsActive);
                // The updater reports that a rabbit should spawn at its node, which is what a hunt
                // there would read.
                Assert.True(Bbh.AreaFsm.ShouldSpawnSpecial(HuntData.GetHuntById(rabbits[0].SpawnLocation), AnimalType.Rabbit));
                // Hints taken here are dropped, so the comparison after the kills sees only the
                // hints those kills produced.
                LogicJobs.TakeHints();

                // Killed rabbits come back after 5 minutes; the ranger speaks when the last one falls.
                string[] nodes = rabbits.Select(r => r.SpawnLocation).ToArray();
                foreach (string node in nodes)
                {
                    // Before each kill at least one rabbit is still alive.
                    Assert.False(Bbh.AreaFsm.CrittersAreAllDead("Area_0003"));
                    HuntEnds(node, AnimalType.Rabbit, true);
                }
                Assert.True(Bbh.AreaFsm.CrittersAreAllDead("Area_0003"));
                // Five minutes is 300 s, so the check accepts 270 to 301 s for every rabbit.
                Assert.All(Of("Area_0003", AnimalType.Rabbit), r => Assert.InRange(r.NextSpawnTime - Now(), 5 * 60 - 30, 5 * 60 + 1));
                Assert.Equal(new[] { Bbh.Strings.Lookup("ST_RANGERSARAH_RABBITESCAPE") }, LogicJobs.TakeHints());

                // The fox's delay has passed: it spawns, flees once (its most) and escapes for 15 minutes.
                Of("Area_0003", AnimalType.Rare_White_Fox)[0].NextSpawnTime = 1;
                RunUpdates();
                SpecialData fox = Of("Area_0003", AnimalType.Rare_White_Fox)[0];
                Assert.True(fox.IsActive);
                HuntEnds(fox.SpawnLocation, AnimalType.Rare_White_Fox, false);
                fox = Of("Area_0003", AnimalType.Rare_White_Fox)[0];
                Assert.False(fox.IsActive);
                // After the escape, the flee count is back to zero.
                Assert.Equal(0, fox.FleeCount);
                // Fifteen minutes is 900 s, so the check accepts 870 to 901 s.
                Assert.InRange(fox.NextSpawnTime - Now(), 15 * 60 - 30, 15 * 60 + 1);
                Assert.Equal(new[] { Bbh.Strings.Lookup("ST_RANGERSARAH_FOXESCAPE") }, LogicJobs.TakeHints());
            }
            finally
            {
                LogicJobs.Stop(boot);
            }
        }

        [Fact]
        public void AnActiveSpecialWithNoNodeIsRepairedAtStartAndRecordWeightsOnlyRise()
        {
            GameBoot boot = LogicJobs.Boot();
            try
            {
                // A save holding an active special with no node (a broken spawn) is mended when the
                // updater starts: off, and due again in a minute.
                Bbh.CurrentPlayer.AreaProgress.UnlockArea("Area_0003");
                // The appended entry gets an animal and is marked active, but it is given no spawn
                // node.
                SpecialData broken = Specials("Area_0003").AddNew();
                broken.Animal = AnimalType.Rabbit;
                broken.IsActive = true;
                // Destroying the updater and making a new one runs its start-up pass over the
                // stored entries, and that pass mends the broken one.
                Bbh.AreaFsm.Destroy();
                Bbh.AreaFsm = new BbhAreaUpdaterFsm();
                StandInEngine.RunFrames(2);
                broken = Specials("Area_0003")[0];
                Assert.False(broken.IsActive);
                // Due again in 60 s, allowing 1 s either way.
                Assert.InRange(broken.NextSpawnTime - Now(), 59, 61);

                // With no earlier record, 150 counts as a record. After that, 120 falls below it
                // and 200 beats it.
                Assert.True(Bbh.AreaFsm.IsRecordTrophyKill("Area_0001", AnimalType.WhiteTail_Buck, 150f));
                Assert.False(Bbh.AreaFsm.IsRecordTrophyKill("Area_0001", AnimalType.WhiteTail_Buck, 120f));
                Assert.True(Bbh.AreaFsm.IsRecordTrophyKill("Area_0001", AnimalType.WhiteTail_Buck, 200f));
                Assert.Equal(200f, Bbh.AreaFsm.GetRecordTrophyWeight("Area_0001", AnimalType.WhiteTail_Buck));
                // Records are kept per area, so Area_0002 has none and reports 0.
                Assert.Equal(0f, Bbh.AreaFsm.GetRecordTrophyWeight("Area_0002", AnimalType.WhiteTail_Buck));
            }
            finally
            {
                LogicJobs.Stop(boot);
            }
        }
    }
}
