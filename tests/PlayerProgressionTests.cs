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

namespace Tests
{
    /// <summary>
    /// The game booted through the login as the program does, run on until BbhMainFsm's
    /// LoadHelperFsmsState has made the logic fsms (player and quest progression, area updater; the
    /// login helper made the safari progress one), for the tests of those jobs.
    /// </summary>
    internal static class LogicJobs
    {
        public static GameBoot Boot(FacebookAnswer facebook = FacebookAnswer.Later)
        {
            GameBoot boot = GameBoot.StartAndLogin(facebook);
            if (!boot.RunUntil(() => Running(Bbh.PlayerProgression) && Running(Bbh.QuestProgression) && Running(Bbh.AreaFsm) && Running(Bbh.SafariProgressFsm), 20))
            {
                string tail = boot.Tail(30);
                boot.Stop();
                throw new InvalidOperationException("The main fsm did not make the logic fsms. Log tail:\n" + tail);
            }
            StandInEngine.RunFrames(3);
            return boot;
        }

        public static void Stop(GameBoot boot)
        {
            Bbh.CurrentHunt.HuntInfo = null;
            boot.Stop();
        }

        public static bool Running(LgFsm fsm)
        {
            return fsm != null && !fsm.WasDestroyed();
        }

        public static void Broadcast(LgFsmMessage message)
        {
            LgCoreLoader.GetCore().GetManager<ILgFsmManager>().BroadcastMessage(message);
        }

        /// <summary>The profile of the save the server holds (null before the first save).</summary>
        public static JsonNode SavedPlayer(GameBoot boot)
        {
            string save = boot.ServerUser.SaveData;
            return save == null ? null : JsonNode.Parse(save)["ProfilesArray"][0];
        }

        /// <summary>Runs frames until the server's save holds the value, as read by path from the profile.</summary>
        public static bool WaitForSaved(GameBoot boot, Func<JsonNode, bool> condition, double maxSeconds = 20)
        {
            return boot.RunUntil(() => SavedPlayer(boot) != null && condition(SavedPlayer(boot)), maxSeconds);
        }

        /// <summary>The next session's LoadHelperFsmsState: the progression made again from the saved progress.</summary>
        public static void RestartProgression()
        {
            Bbh.PlayerProgression.Destroy();
            Bbh.PlayerProgression = new BbhPlayerProgressionFsm();
            StandInEngine.RunFrames(10);
        }

        /// <summary>Every hint queued for the character banner since the last call.</summary>
        public static List<string> TakeHints()
        {
            List<string> hints = new List<string>();
            for (CharacterMessageQueue.QueuedMessage m = Bbh.CharacterMessages.GetNextMessage(); m != null; m = Bbh.CharacterMessages.GetNextMessage())
            {
                hints.Add(m.Message);
            }
            return hints;
        }
    }

    /// <summary>
    /// Job D1, player progression (BbhPlayerProgressionFsm, made by BbhMainFsm's
    /// LoadHelperFsmsState): the tutorial's checkpoint queue and its resume, one-time events, and
    /// the stats tracker's hunt counts, hints and save archives.
    /// </summary>
    [Collection("Engine")]
    public class PlayerProgressionTests
    {
        private static JsonNode Progress(JsonNode player)
        {
            return player["PlayerProgress"];
        }

        private static string Step()
        {
            return Bbh.CurrentPlayer.PlayerProgress_DontUse.GetValue("LastCompletedStep", string.Empty);
        }

        [Fact]
        public void NewPlayerPassesTheFirstCheckpointsAndSavesThem()
        {
            GameBoot boot = LogicJobs.Boot();
            try
            {
                // A new player's queue starts at its head: the two first-hunt checkpoints are passed,
                // and the steps wait at the hunt map's first dialog.
                Assert.Equal("CHECKPOINT_SecondHunt", Step());
                Assert.Equal("Hunt_0002", Bbh.CurrentPlayer.MapPositionHuntUid);
                Assert.True(LogicJobs.WaitForSaved(boot, p => (string)Progress(p)?["LastCompletedStep"] == "CHECKPOINT_SecondHunt"));
            }
            finally
            {
                LogicJobs.Stop(boot);
            }
        }

        [Fact]
        public void ProgressionResumesAtTheSavedCheckpointAndUnlocksAnAreaOnlyOnce()
        {
            GameBoot boot = LogicJobs.Boot();
            try
            {
                MessageListenerFsm listener = new MessageListenerFsm();
                Bbh.PlayerProgression.SetCurrentProgressionStep("CHECKPOINT_HeadSouth");
                LogicJobs.RestartProgression();

                Assert.True(Bbh.CurrentPlayer.AreaProgress.IsAreaUnlocked("Area_0002"));
                Assert.Equal(new[] { "Area_0002" }, listener.All<BbhFsmMessages.PlayerProgress.AreaUnlocked>().Select(m => m.AreaName));
                Assert.Equal(Bbh.Strings.Lookup("ST_RANGERSARAH_MBUCK1"), Bbh.PlayerProgression.GetCurrentTaskText());
                Assert.Equal("Hunt_0007", Bbh.PlayerProgression.GetCurrentTaskDestination());
                // The step waits for a move to its hunt; moves elsewhere go ahead.
                Assert.False(Bbh.PlayerProgression.WaitOnHuntSelected("Hunt_0005"));

                // The next session resumes there too, but the area is already open: no second unlock.
                LogicJobs.RestartProgression();
                Assert.Single(listener.All<BbhFsmMessages.PlayerProgress.AreaUnlocked>());
                Assert.Equal("CHECKPOINT_HeadSouth", Step());

                // A step that is not in the queue leaves nothing to run.
                Bbh.PlayerProgression.SetCurrentProgressionStep("CHECKPOINT_NoSuchStep");
                LogicJobs.RestartProgression();
                Assert.Null(Bbh.PlayerProgression.GetCurrentTaskText());
                Assert.False(Bbh.PlayerProgression.WaitOnHuntSelected("Hunt_0007"));
            }
            finally
            {
                LogicJobs.Stop(boot);
            }
        }

        [Fact]
        public void TheMonsterBuckStepFollowsTheBuckAndGoesOnOnceItIsKilledAndItsQuestCollected()
        {
            GameBoot boot = LogicJobs.Boot();
            try
            {
                MessageListenerFsm listener = new MessageListenerFsm();
                Bbh.CurrentPlayer.AreaProgress.UnlockArea("Area_0002");
                Bbh.PlayerProgression.SetCurrentProgressionStep("CHECKPOINT_KillBuck");
                LogicJobs.RestartProgression();
                Assert.Equal(Bbh.Strings.Lookup("ST_RANGERSARAH_MBUCK3"), Bbh.PlayerProgression.GetCurrentTaskText());

                // The area updater spawns the area's first buck on the intro hunt; the step points
                // the map at it.
                StandInEngine.RunFrames(300, 0.1f);
                Assert.Equal(new[] { "Area_0002" }, listener.All<BbhFsmMessages.Area.MonsterSpawned>().Select(m => m.AreaName));
                Assert.Equal("Hunt_0021", Bbh.PlayerProgression.GetCurrentTaskDestination());
                HuntData.HuntInfo buckHunt = HuntData.GetHuntById("Hunt_0021");
                Assert.Equal("Area_0002", buckHunt.GetAreaInfo().UniqueId);

                // The hunt there kills it: the kill is reported to the quests, the hunt's result to all.
                Bbh.CurrentHunt.HuntInfo = buckHunt;
                Bbh.QuestProgression.ReportKill(AnimalType.WhiteTail_MonsterBuck);
                LogicJobs.Broadcast(BbhFsmMessages.HuntResults.SpecialAnimalResult.Create(buckHunt, AnimalType.WhiteTail_MonsterBuck, true, 0, 400));
                StandInEngine.RunFrames(5);
                Assert.Equal("CHECKPOINT_CollectMbQuest", Step());
                Assert.Equal(string.Empty, Bbh.PlayerProgression.GetCurrentTaskDestination());
                Assert.False(Bbh.AreaFsm.GetAreaMonsterBuckStatus("Area_0002").IsActive);
                Assert.Contains(listener.All<BbhFsmMessages.QuestProgress.QuestComplete>(), m => m.QuestId == "Quest_MonsterTracker");

                // Collecting the quest moves on to the invite-a-friend part.
                StandInEngine.RunFrames(20, 0.1f);
                Assert.Equal("CHECKPOINT_CollectMbQuest", Step());
                Bbh.QuestProgression.CollectQuest("Quest_MonsterTracker");
                StandInEngine.RunFrames(20, 0.1f);
                Assert.Equal("CHECKPOINT_InviteAFriend", Step());
                Assert.True(Bbh.PlayerProgression.HasEverHappened(BbhPlayerProgressionFsm.OneTimeEvent.WaitingForInviteAFriend));
                Assert.False(Bbh.PlayerProgression.HasEverHappened(BbhPlayerProgressionFsm.OneTimeEvent.OpenedInviteAFriend));
            }
            finally
            {
                LogicJobs.Stop(boot);
            }
        }

        [Fact]
        public void HuntResultsAreCountedAndTheThirdLossInARowOnAHuntGivesItsHint()
        {
            GameBoot boot = LogicJobs.Boot();
            try
            {
                HuntData.HuntInfo first = HuntData.GetHuntById("Hunt_0002");
                HuntData.HuntInfo other = HuntData.GetHuntById("Hunt_0003");
                LogicJobs.TakeHints();
                HuntData.HuntInfo[] hunts = { first, first, other, first, first, first };
                bool[] won = { true, false, false, false, false, false };
                for (int i = 0; i < hunts.Length; i++)
                {
                    LogicJobs.Broadcast(BbhFsmMessages.HuntResults.HuntResultCompleted.Create(hunts[i], 100, won[i], 0, 0));
                    StandInEngine.RunFrames(1);
                }

                Assert.Equal(1, Bbh.PlayerProgression.GetTotalHuntsCompleted());
                Assert.Equal(5, Bbh.PlayerProgression.GetTotalHuntsLost());
                Assert.Equal(6, Bbh.CurrentPlayer.Metrics.TotalHuntsPlayed);
                // A loss on another hunt starts the run again: three in a row on the first hunt only
                // at the last result.
                Assert.Equal(3, Bbh.PlayerProgression.GetSequentialFails());
                Assert.Equal(new[] { first.HuntHint }, LogicJobs.TakeHints());

                // Currency changes add to the totals earned and spent.
                LogicJobs.Broadcast(BbhFsmMessages.Server.CurrencyModifyResponse.Create(-5, 300));
                LogicJobs.Broadcast(BbhFsmMessages.Server.CurrencyModifyResponse.Create(2, -120));
                StandInEngine.RunFrames(1);
                Assert.Equal(2, Bbh.PlayerProgression.GetTotalJugsEarned());
                Assert.Equal(300, Bbh.PlayerProgression.GetTotalCashEarned());
                Assert.Equal(120, Bbh.CurrentPlayer.PlayerProgress_DontUse.GetValue("TotalCashEverSpent", 0));
            }
            finally
            {
                LogicJobs.Stop(boot);
            }
        }

        [Fact]
        public void SavesAreArchivedEveryHuntsPerArchiveWinsAfterHuntsBeforeArchiveAndLoadBack()
        {
            GameBoot boot = LogicJobs.Boot();
            try
            {
                MessageListenerFsm listener = new MessageListenerFsm();
                HuntData.HuntInfo hunt = HuntData.GetHuntById("Hunt_0002");
                // 40 before the first archive and one every 15: the 45th win is archived, a loss is not.
                Bbh.CurrentPlayer.PlayerProgress_DontUse.SetValue("TotalHuntsCompleted", 44);
                LogicJobs.Broadcast(BbhFsmMessages.HuntResults.HuntResultCompleted.Create(hunt, 100, false, 0, 0));
                boot.RunFor(0.5);
                Assert.Empty(boot.Server.Data.Archives);
                LogicJobs.Broadcast(BbhFsmMessages.HuntResults.HuntResultCompleted.Create(hunt, 100, true, 0, 0));
                Assert.True(boot.RunUntil(() => boot.Server.Data.Archives.Count == 1, 10));

                // The archive is the compressed account; the server gives it back by its id.
                KeyValuePair<string, string> archive = boot.Server.Data.Archives.Single();
                string account;
                LgCompressor.DecompressString(archive.Value, out account);
                Assert.Equal(45, (int)JsonNode.Parse(account)["ProfilesArray"][0]["PlayerProgress"]["TotalHuntsCompleted"]);
                Bbh.Server.ArchiveLoad(listener.InstanceId, archive.Key);
                Assert.True(boot.RunUntil(() => listener.All<BbhFsmMessages.Server.ArchiveLoadResponse>().Count == 1, 10));
                Assert.Equal(archive.Value, listener.All<BbhFsmMessages.Server.ArchiveLoadResponse>()[0].ArchiveData);

                // Other counts, and any count while the tunable turns archives off, are not archived.
                LogicJobs.Broadcast(BbhFsmMessages.HuntResults.HuntResultCompleted.Create(hunt, 100, true, 0, 0));
                StandInEngine.RunFrames(1);
                Bbh.CurrentPlayer.PlayerProgress_DontUse.SetValue("TotalHuntsCompleted", 59);
                Bbh.GameTunables.SetObjectValue("ArchiveSavesEnabled", false);
                LogicJobs.Broadcast(BbhFsmMessages.HuntResults.HuntResultCompleted.Create(hunt, 100, true, 0, 0));
                boot.RunFor(1);
                Assert.Single(boot.Server.Data.Archives);
                Assert.Equal(60, Bbh.PlayerProgression.GetTotalHuntsCompleted());
            }
            finally
            {
                LogicJobs.Stop(boot);
            }
        }
    }
}
