using System;
using System.Linq;
using BbhGame;
using BelviMex;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Job D2, quest progression (BbhQuestProgressionFsm over QuestData, made by BbhMainFsm's
    /// LoadHelperFsmsState): progress from the hunts' kill and hit reports, completion, collection
    /// and what a later session keeps.
    /// </summary>
    [Collection("Engine")]
    public class QuestProgressionTests
    {
        private static void Hunting(string huntId)
        {
            // A null id clears HuntInfo, which the second test uses to report with no hunt
            // running; any other id is looked up through HuntData.
            Bbh.CurrentHunt.HuntInfo = huntId == null ? null : HuntData.GetHuntById(huntId);
        }

        [Fact]
        public void CritterKillsInAHuntCompleteTheAreaQuestAndTheSaveKeepsIt()
        {
            GameBoot boot = LogicJobs.Boot();
            try
            {
                MessageListenerFsm listener = new MessageListenerFsm();
                Hunting("Hunt_0002");
                // Five kills of three small-animal types in Hunt_0002's area; the asserts below
                // expect them to finish Quest_0002.
                foreach (AnimalType critter in new[] { AnimalType.Rabbit, AnimalType.Squirrel, AnimalType.Possum, AnimalType.Rabbit, AnimalType.Squirrel })
                {
                    Bbh.QuestProgression.ReportKill(critter);
                }
                // Frames are run so the completion message can be delivered before the listener's
                // messages are checked.
                StandInEngine.RunFrames(2);

                Assert.True(Bbh.QuestProgression.IsQuestComplete("Quest_0002"));
                // Exactly one QuestComplete, for Quest_0002, so the kills after completion
                // announce nothing more.
                Assert.Equal(new[] { "Quest_0002" }, listener.All<BbhFsmMessages.QuestProgress.QuestComplete>().Select(m => m.QuestId));
                Assert.True(Bbh.QuestProgression.IsTherePendingQuestsToCollect());
                Bbh.Server.SaveGame();
                // The null-conditional chain makes a missing key in the saved JSON compare as not
                // true instead of throwing, so the wait simply keeps polling.
                Assert.True(LogicJobs.WaitForSaved(boot, p => (bool?)p["QuestProgress"]?["Quest_0002"]?["IsComplete"] == true));
            }
            finally
            {
                LogicJobs.Stop(boot);
            }
        }

        [Fact]
        public void ReportsCountOnlyForQuestsOfTheAreaHuntedAndLongQuestsCheerAtHalfAndNearlyDone()
        {
            GameBoot boot = LogicJobs.Boot();
            try
            {
                // A running hunt's area counts, not the map's; its trophy quest counts male trophies only.
                Hunting("Hunt_0005");
                Bbh.QuestProgression.ReportKill(AnimalType.WhiteTail_Female);
                Assert.Equal(0, Bbh.QuestProgression.GetQuestStepsComplete("Quest_MonsterTracker"));
                Bbh.QuestProgression.ReportKill(AnimalType.WhiteTail_Buck);
                Assert.True(Bbh.QuestProgression.IsQuestComplete("Quest_MonsterTracker"));
                // A neck and a head hit on a buck are expected to add one step to Quest_0005 and
                // Quest_0007 but none to Quest_0001 or Quest_0003.
                Bbh.QuestProgression.ReportHit(AnimalType.WhiteTail_Buck, HitColliderType.Neck);
                Bbh.QuestProgression.ReportHit(AnimalType.WhiteTail_Buck, HitColliderType.Head);
                Assert.Equal(1, Bbh.QuestProgression.GetQuestStepsComplete("Quest_0005"));
                Assert.Equal(0, Bbh.QuestProgression.GetQuestStepsComplete("Quest_0001"));
                Assert.Equal(1, Bbh.QuestProgression.GetQuestStepsComplete("Quest_0007"));
                Assert.Equal(0, Bbh.QuestProgression.GetQuestStepsComplete("Quest_0003"));

                // With no hunt running, the area of the player's map position counts.
                Hunting(null);
                Bbh.QuestProgression.ReportKill(AnimalType.WhiteTail_Buck);
                // Without a hunt the same buck kill now counts for Quest_0001, while Quest_0005
                // stays at one.
                Assert.Equal(1, Bbh.QuestProgression.GetQuestStepsComplete("Quest_0001"));
                Assert.Equal(1, Bbh.QuestProgression.GetQuestStepsComplete("Quest_0005"));

                // A quest of more than ten steps has the ranger cheer at half way and near the end.
                Hunting("Hunt_0040");
                // Drains hints left by the earlier reports, so only the pigeon kills' hints are
                // counted.
                LogicJobs.TakeHints();
                // Each of twelve pigeon kills is followed by draining the hints; a step is kept
                // only when a hint came, so the array lists the kills at which the ranger spoke.
                int[] cheeredAt = Enumerable.Range(1, 12).Where(step =>
                {
                    Bbh.QuestProgression.ReportKill(AnimalType.Pigeon);
                    return LogicJobs.TakeHints().Count > 0;
                }).ToArray();
                Assert.Equal(new[] { 6, 11 }, cheeredAt);
                Assert.True(Bbh.QuestProgression.IsQuestComplete("Quest_0014"));
            }
            finally
            {
                LogicJobs.Stop(boot);
            }
        }

        [Fact]
        public void OnlyCompletedQuestsAreCollectedAndTheNextSessionKeepsThemComplete()
        {
            GameBoot boot = LogicJobs.Boot();
            try
            {
                MessageListenerFsm listener = new MessageListenerFsm();
                Hunting("Hunt_0002");
                for (int i = 0; i < 3; i++)
                {
                    Bbh.QuestProgression.ReportHit(AnimalType.WhiteTail_Buck, HitColliderType.Head);
                }
                // Three head hits leave Quest_0001 incomplete, so collecting it is refused: it
                // stays uncollected and the count stays zero.
                Bbh.QuestProgression.CollectQuest("Quest_0001");
                Assert.False(Bbh.QuestProgression.IsQuestCollected("Quest_0001"));
                Assert.Equal(0, Bbh.QuestProgression.GetCollectedQuestCount());

                // The next session's quests are built from the saved progress.
                Bbh.QuestProgression.Destroy();
                Bbh.QuestProgression = new BbhQuestProgressionFsm();
                // Three frames let the new fsm build its quests before they are read.
                StandInEngine.RunFrames(3);
                Assert.True(Bbh.QuestProgression.IsQuestComplete("Quest_0003"));
                Assert.True(Bbh.QuestProgression.IsTherePendingQuestsToCollect());
                Bbh.QuestProgression.ReportHit(AnimalType.WhiteTail_Buck, HitColliderType.Head);
                StandInEngine.RunFrames(2);
                // Only one QuestComplete arrives in all, so the extra hit on an already complete
                // quest is not announced again.
                Assert.Single(listener.All<BbhFsmMessages.QuestProgress.QuestComplete>());

                // Collecting a complete quest marks it collected and leaves nothing pending.
                Bbh.QuestProgression.CollectQuest("Quest_0003");
                Assert.True(Bbh.QuestProgression.IsQuestCollected("Quest_0003"));
                Assert.Equal(1, Bbh.QuestProgression.GetCollectedQuestCount());
                Assert.False(Bbh.QuestProgression.IsTherePendingQuestsToCollect());
            }
            finally
            {
                LogicJobs.Stop(boot);
            }
        }
    }
}
