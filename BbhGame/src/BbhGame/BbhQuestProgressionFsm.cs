/*
 * Tracks the player's quests as a persistent state machine whose saved progress lives in JSON
 * nodes under the current player, reached through the QuestProgress property. The constructor
 * starts InitState. On entry, InitState decides whether a timed reset period has passed and, if
 * so, wipes completed resettable quests. It then wraps every quest from QuestData in a logic
 * object chosen by quest type and files it in the active or completed list by its saved IsComplete
 * flag. QuestsUpdatingState then polls active quests through TimerUpdate and forwards hunt
 * results, while game code pushes kills and hits in through ReportKill and ReportHit. A logic
 * object that reaches its requirement calls CompleteQuest, which flags it, broadcasts
 * QuestComplete and moves it to the completed list, where CollectQuest can later mark it
 * collected.
 */
#pragma warning disable 0168            // variable declared but not used.
#pragma warning disable 0219            // variable assigned but not used.
#pragma warning disable 0414            // private field assigned but not used.

using System;
using System.Collections.Generic;
using BelviMex;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmMessages;

namespace BbhGame
{
    /////////////////////////////////////////////////////////////////////////////////////

    public class BbhQuestProgressionFsm : BelviMex.LgPersistentFsm
    {
        /// <summary>
        /// Quests not yet complete, each wrapped in the logic subclass for its quest type; the list
        /// is created only when InitState's EnterState runs, and CompleteQuest moves entries out of
        /// it.
        /// </summary>
        private List<BaseQuestLogic> _ActiveQuestList;
        /// <summary>
        /// Quests whose saved progress was complete when the lists were built, plus quests
        /// completed since; it is the list used for the completion, collection and AllQuests
        /// checks.
        /// </summary>
        private List<BaseQuestLogic> _CompletedQuestList;

        /// <summary>
        /// Passes null to the persistent FSM base and starts in InitState, which creates both quest
        /// lists and fills them from QuestData and saved progress.
        /// </summary>
        public BbhQuestProgressionFsm()
            : base(null)
        {
            SwapState(new InitState());
        }

        public override void Destroy()
        {
            // Runs the base teardown before clearing the lists.
            base.Destroy();

            // Any exception from clearing, such as a NullReferenceException when InitState never
            // created the lists, is caught and ignored so teardown still finishes.
            try
            {
                _ActiveQuestList.Clear();
                _CompletedQuestList.Clear();
            }
            catch (System.Exception evt)
            {
            }
        }

        public void ReportKill(AnimalType animal)
        {
            // Walks backwards because a report can finish a quest, and CompleteQuest then removes
            // that entry from _ActiveQuestList; going from the end keeps the indices still to be
            // visited valid. Only quests whose area matches the current area hear about the kill.
            for (int i = _ActiveQuestList.Count - 1; i >= 0; i--)
            {
                if (_ActiveQuestList[i].IsInCurrentArea())
                {
                    _ActiveQuestList[i].ReportKill(animal);
                }
            }
        }

        /// <summary>
        /// Same backward, area-filtered walk as ReportKill, so a hit that completes a quest can
        /// remove it without skipping others.
        /// </summary>
        public void ReportHit(AnimalType animal, HitColliderType shotLocation)
        {
            for (int i = _ActiveQuestList.Count - 1; i >= 0; i--)
            {
                if (_ActiveQuestList[i].IsInCurrentArea())
                {
                    _ActiveQuestList[i].ReportHit(animal, shotLocation);
                }
            }
        }

        /// <summary>
        /// Returns true as soon as one completed quest has not been collected; an empty completed
        /// list gives false.
        /// </summary>
        public bool IsTherePendingQuestsToCollect()
        {
            bool ret = false;

            for (int i = 0; i < _CompletedQuestList.Count; i++)
            {
                if (_CompletedQuestList[i].GetQuestProgress().IsCollected == false)
                {
                    ret = true;
                    break;
                }
            }

            return (ret);
        }

        /// <summary>
        /// FindQuest searches the completed list before the active one, and the step count is read
        /// from a read-only copy of the saved progress.
        /// </summary>
        public int GetQuestStepsComplete(string questId)
        {
            BaseQuestLogic logicItem = FindQuest(questId);
            return logicItem.GetQuestProgress().StepsCompleted;
        }

        /// <summary>
        /// Tolerates the completed list not existing yet and returns false then; an unknown id also
        /// just gives false, with no assert.
        /// </summary>
        public bool IsQuestComplete(string questId)
        {
            bool ret = false;

            if (_CompletedQuestList != null)
            {
                for (int i = 0; i < _CompletedQuestList.Count; i++)
                {
                    if (_CompletedQuestList[i].GetQuestProgress().QuestId == questId)
                    {
                        ret = true;
                        break;
                    }
                }
            }

            return (ret);
        }

        /// <summary>
        /// Returns false for a quest that is not on the completed list; the assert after the loop
        /// checks the id against QuestData whether or not a match was found.
        /// </summary>
        public bool IsQuestCollected(string questId)
        {
            bool ret = false;

            for (int i = 0; i < _CompletedQuestList.Count; i++)
            {
                if (_CompletedQuestList[i].GetQuestProgress().QuestId == questId)
                {
                    ret = _CompletedQuestList[i].GetQuestProgress().IsCollected;
                    break;
                }
            }

            LgBaseClass.DebugAssert((QuestData.GetQuestById(questId) != null), "Not a valid quest: " + questId);

            return ret;
        }

        /// <summary>
        /// Counts completed quests already marked collected; an empty list gives 0.
        /// </summary>
        public int GetCollectedQuestCount()
        {
            int ret = 0;

            for (int i = 0; i < _CompletedQuestList.Count; i++)
            {
                if (_CompletedQuestList[i].GetQuestProgress().IsCollected)
                {
                    ret++;
                }
            }

            return ret;
        }

        /// <summary>
        /// Appends one logic object per quest to the current lists, choosing the class by the same
        /// rules as InitState, with questFsm as the parent that CompleteQuest later edits. The
        /// opening message is logged at error level.
        /// </summary>
        public void UpdateQuestData(BbhQuestProgressionFsm questFsm)
        {
            LgBaseClass.LogError("Reseting QuestData");

            QuestData.QuestInfo[] allQuests = QuestData.GetAllQuests();
            for (int i = 0; i < allQuests.Length; i++)
            {
                QuestData.QuestInfo quest = allQuests[i];
                SpecificQuestProgress progress = QuestProgress.GetQuestProgress(quest.UniqueId);

                // Finished quests get the plain TypedQuestLogic because they no longer need to
                // react to kills, hits or timers.
                if (progress.IsComplete)
                {
                    _CompletedQuestList.Add(new TypedQuestLogic<SpecificQuestProgress>(questFsm, progress));
                }
                else if (quest.Type == QuestData.QuestType.KillAnimal)
                {
                    _ActiveQuestList.Add(new KillQuest(questFsm, QuestProgress.GetQuestProgress(quest.UniqueId), quest.Animal, quest.RequirementNumber));
                }
                else if (quest.Type == QuestData.QuestType.GetShotType)
                {
                    _ActiveQuestList.Add(new GetShotTypeQuest(questFsm, QuestProgress.GetQuestProgress(quest.UniqueId), quest.ShotLocation, quest.RequirementNumber));
                }
                else if (quest.Type == QuestData.QuestType.KillTrophies)
                {
                    _ActiveQuestList.Add(new KillTrophiesQuest(questFsm, QuestProgress.GetQuestProgress(quest.UniqueId), quest.RequirementNumber));
                }
                else if (quest.Type == QuestData.QuestType.KillCritters)
                {
                    _ActiveQuestList.Add(new KillCrittersQuest(questFsm, QuestProgress.GetQuestProgress(quest.UniqueId), quest.RequirementNumber));
                }
                else if (quest.Type == QuestData.QuestType.AllQuests)
                {
                    // Counts every quest in this quest's area, itself included.
                    int nAreaQuestCount = 0;
                    for (int j = 0; j < allQuests.Length; j++)
                    {
                        if (allQuests[j].GetAreaUniqueId() == quest.GetAreaUniqueId())
                        {
                            nAreaQuestCount++;
                        }
                    }
                    // Drops the AllQuests quest itself from the count, so an area with 6 quests
                    // expects a requirement of 5.
                    nAreaQuestCount--;
                    LgBaseClass.DebugAssert(quest.RequirementNumber == nAreaQuestCount, "You need to update " + quest.UniqueId + " to have a req of: " + nAreaQuestCount + ". Quinn cant do it for you");
                    _ActiveQuestList.Add(new AllQuestsQuest(questFsm, QuestProgress.GetQuestProgress(quest.UniqueId), quest.RequirementNumber));
                }
                else if (quest.Type == QuestData.QuestType.AllHuntsWon)
                {
                    // The requirement must equal the number of hunts whose area matches the
                    // quest's area; the assert flags quest data that disagrees.
                    int nAreaHunts = 0;
                    List<HuntData.HuntInfo> _HuntsInArea = HuntData.GetAllHuntInfos();

                    for (int j = 0; j < _HuntsInArea.Count; j++)
                    {
                        if (_HuntsInArea[j].GetAreaInfo().UniqueId == quest.GetAreaUniqueId())
                        {
                            nAreaHunts++;
                        }
                    }

                    LgBaseClass.DebugAssert(quest.RequirementNumber == nAreaHunts, "You need to update " + quest.UniqueId + " to have a req of: " + nAreaHunts + ". Quinn cant do it for you");
                    _ActiveQuestList.Add(new AllHuntsWonQuest(questFsm, QuestProgress.GetQuestProgress(quest.UniqueId), quest.RequirementNumber));
                }
                else if (quest.Type == QuestData.QuestType.AllHuntsTwoStars)
                {
                    // Same hunt count as the AllHuntsWon branch, checked against this quest's
                    // requirement.
                    int nAreaHunts = 0;
                    List<HuntData.HuntInfo> _HuntsInArea = HuntData.GetAllHuntInfos();

                    for (int j = 0; j < _HuntsInArea.Count; j++)
                    {
                        if (_HuntsInArea[j].GetAreaInfo().UniqueId == quest.GetAreaUniqueId())
                        {
                            nAreaHunts++;
                        }
                    }

                    LgBaseClass.DebugAssert(quest.RequirementNumber == nAreaHunts, "You need to update " + quest.UniqueId + " to have a req of: " + nAreaHunts + ". Quinn cant do it for you");
                    _ActiveQuestList.Add(new AllHuntsTwoStarsQuest(questFsm, QuestProgress.GetQuestProgress(quest.UniqueId), quest.RequirementNumber));
                }
                else
                {
                    // An unhandled quest type still gets a plain TypedQuestLogic on the active
                    // list; its event hooks do nothing, so only CHEAT_CompleteQuest can finish it.
                    LgBaseClass.LogError("hey you need to implement this quest logic: " + quest.UniqueId);
                    _ActiveQuestList.Add(new TypedQuestLogic<SpecificQuestProgress>(questFsm, progress));
                }
            }
        }

        /// <summary>
        /// Marks a completed quest as collected; asserts when the id is not on the completed list
        /// and then does nothing.
        /// </summary>
        public void CollectQuest(string questId)
        {
            BaseQuestLogic quest = null;

            for (int i = 0; i < _CompletedQuestList.Count; i++)
            {
                if (_CompletedQuestList[i].GetQuestProgress().QuestId == questId)
                {
                    quest = _CompletedQuestList[i];
                    break;
                }
            }


            LgBaseClass.DebugAssert((quest != null), "Quest not on completed list: " + questId);
            if (quest != null)
            {
                // Writes IsCollected straight into the saved progress node through the logic
                // object.
                quest.CollectQuest();
            }
        }

        /// <summary>
        /// Forces an active quest through the normal CompleteQuest path, which broadcasts, tracks
        /// metrics and moves it to the completed list.
        /// </summary>
        public void CHEAT_CompleteQuest(string questId)
        {
            BaseQuestLogic logicItem = null;
            for (int i = 0; i < _ActiveQuestList.Count; i++)
            {
                if (_ActiveQuestList[i].GetQuestProgress().QuestId == questId)
                {
                    logicItem = _ActiveQuestList[i];
                    // Breaks right after completing because CompleteQuest has just removed this
                    // entry from _ActiveQuestList, so the loop index is no longer valid.
                    logicItem.CompleteQuest();
                    break;
                }
            }

            // logicItem stays null both for unknown ids and for quests already on the completed
            // list.
            if (logicItem == null)
            {
                LgBaseClass.LogError("Quest not found or already complete: " + questId);
            }
        }

        /// <summary>
        /// Looks in the completed list first and then the active list; each quest is built into
        /// only one of them, so at most one match exists.
        /// </summary>
        private BaseQuestLogic FindQuest(string questId)
        {
            BaseQuestLogic quest = null;

            for (int i = 0; i < _CompletedQuestList.Count; i++)
            {
                if (_CompletedQuestList[i].GetQuestProgress().QuestId == questId)
                {
                    quest = _CompletedQuestList[i];
                    break;
                }
            }

            if (quest == null)
            {
                for (int i = 0; i < _ActiveQuestList.Count; i++)
                {
                    if (_ActiveQuestList[i].GetQuestProgress().QuestId == questId)
                    {
                        quest = _ActiveQuestList[i];
                        break;
                    }
                }
            }

            // After the assert a null is still returned for an unknown id, so callers that
            // dereference the result need a valid id.
            LgBaseClass.DebugAssert((quest != null), "Why cant i find this quest: " + questId);
            return quest;
        }

        /// <summary>
        /// Re-fetches the player's raw quest node on every access and downcasts it with mutable
        /// permissions, so writes through it land in the player's saved data.
        /// </summary>
        private static AllQuestProgressionInfo QuestProgress
        {
            get
            {
                return LgJsonNode.DownCast<AllQuestProgressionInfo>(Bbh.CurrentPlayer.QuestProgress_DontUse, LgJsonNode.Permissions.Mutable);
            }
        }

        /// <summary>
        /// Changes only saved progress, not the in-memory lists; InitState calls it before building
        /// the lists so that reset quests are then built as fresh active quests.
        /// </summary>
        public void ResetQuests()
        {
            QuestData.QuestInfo[] allQuests = QuestData.GetAllQuests();

            for (int i = 0; i < allQuests.Length; ++i)
            {
                QuestData.QuestInfo quest = allQuests[i];
                SpecificQuestProgress progress = QuestProgress.GetQuestProgress(quest.UniqueId);

                // Only quests that are both complete and flagged QuestResets are wiped; unfinished
                // quests keep their step counts.
                if(progress.IsComplete && quest.QuestResets)
                {
                    // Removing and replacing the node with a new mutable one returns IsComplete,
                    // IsCollected and StepsCompleted to their defaults; QuestId is stamped again
                    // the next time GetQuestProgress finds the node empty.
                    QuestProgress.Remove(quest.UniqueId);
                    QuestProgress.SetNode<SpecificQuestProgress>(
                        quest.UniqueId,
                        LgJsonNode.Create<SpecificQuestProgress>(LgJsonNode.Permissions.Mutable));
                }
            }
        }

        /// <summary>
        /// Same wipe as ResetQuests, limited to quests whose ResetType is Daily; it too leaves the
        /// in-memory lists as they are.
        /// </summary>
        public void ResetDailyQuests()
        {

            QuestData.QuestInfo[] array = BbhGame.QuestData.GetAllQuests();
            foreach (BbhGame.QuestData.QuestInfo quest in array)
            {
                if (quest.ResetType == QuestData.ResetType.Daily) {
                    BbhQuestProgressionFsm.SpecificQuestProgress questProgress = QuestProgress.GetQuestProgress(quest.UniqueId);

                    if (questProgress.IsComplete && quest.QuestResets)
                    {
                        QuestProgress.Remove(quest.UniqueId);
                        QuestProgress.SetNode(
                            quest.UniqueId,
                            LgJsonNode.Create<SpecificQuestProgress>(LgJsonNode.Permissions.Mutable));
                    }
                }
            }

        }

        /////////////////////////////////////////////////////////////////////////////////////

        private class AllQuestProgressionInfo : LgJsonDictionary
        {
            public AllQuestProgressionInfo()
            {
            }

            /// <summary>
            /// Holds the start of the last reset bucket as a count of seconds (bucket index times
            /// the reset interval); 0.0 means no bucket has been stored yet.
            /// </summary>
            public double LastUpdate
            {
                get { return GetValue("LastUpdate", 0.0); }
                set { SetValue("LastUpdate", value); }
            }

            /// <summary>
            /// Returns the stored progress node for questId, and when that node is empty writes the
            /// id into it so that GetQuestData and the id searches in the FSM can find it.
            /// </summary>
            public SpecificQuestProgress GetQuestProgress(string questId)
            {
                SpecificQuestProgress ret = GetNode<SpecificQuestProgress>(questId);

                if(ret.IsNullOrEmpty())
                {
                    ret.QuestId = questId;
                }

                return ret;
            }
        }

        /////////////////////////////////////////////////////////////////////////////////////

        protected class SpecificQuestProgress : LgJsonDictionary
        {
            public SpecificQuestProgress()
            {
            }

            /// <summary>
            /// Defaults to an empty string until GetQuestProgress stamps the id into an empty node.
            /// </summary>
            public string QuestId
            {
                get { return GetValue("QuestId", string.Empty); }
                set { SetValue("QuestId", value); }
            }

            public bool IsComplete
            {
                get { return GetValue("IsComplete", false); }
                set { SetValue("IsComplete", value); }
            }

            public bool IsCollected
            {
                get { return GetValue("IsCollected", false); }
                set { SetValue("IsCollected", value); }
            }

            /// <summary>
            /// The setter can post a character message the first time progress crosses a milestone;
            /// quests whose requirement is 10 or less never do.
            /// </summary>
            public int StepsCompleted
            {
                get { return GetValue("StepsCompleted", 0); }
                set {
                    int preVal = StepsCompleted;
                    if (preVal != value)
                    {
                        // Looks up the quest definition through the stored QuestId, so the id must
                        // be set before a step count changes.
                        int req = GetQuestData().RequirementNumber;
                        if (req > 10)
                        {
                            float lastPercent = (float)preVal / (float)req;
                            float nextPercent = (float)value / (float)req;
                            // With a requirement of 20, going from 9 to 10 steps moves from 0.45
                            // to 0.5 and posts the halfway message.
                            if(lastPercent < 0.5f && nextPercent >= 0.5f)
                            {
                                string thisMan = Bbh.Strings.Lookup("ST_RANGERSARAH_QUEST2") + " \"" + GetQuestData().DisplayName + "\" " + Bbh.Strings.Lookup("ST_RANGERSARAH_QUEST3");
                                Bbh.CharacterMessages.AddMessage(Bbh.Strings.Lookup("TITLE_RANGERSARAH"), thisMan, CharacterType.Ranger01, -1);
                            }
                            else if(lastPercent < 0.9f && nextPercent >= 0.9f && nextPercent < 1.0f)
                            {
                                string thisMan = Bbh.Strings.Lookup("ST_RANGERSARAH_QUEST2") + " \"" + GetQuestData().DisplayName + "\" " + Bbh.Strings.Lookup("ST_RANGERSARAH_QUEST4");
                                Bbh.CharacterMessages.AddMessage(Bbh.Strings.Lookup("TITLE_RANGERSARAH"), thisMan, CharacterType.Ranger01, -1); ;

                            }
                            // else ignore.
                        }
                    }
                    // The value is stored whether or not a message was posted.
                    SetValue("StepsCompleted", value);
                }
            }

            /// <summary>
            /// Resolves the quest definition from the stored QuestId through QuestData.
            /// </summary>
            public QuestData.QuestInfo GetQuestData()
            {
                return QuestData.GetQuestById(QuestId);
            }
        }

        /////////////////////////////////////////////////////////////////////////////////////

        private abstract class BaseQuestLogic : LgBaseClass
        {
            /// <summary>
            /// Read access to a quest's saved progress; TypedQuestLogic returns a read-only copy.
            /// </summary>
            public abstract SpecificQuestProgress GetQuestProgress();

            public abstract void CollectQuest();

            public abstract bool IsInCurrentArea();

            /// <summary>
            /// Marks the quest finished and, in TypedQuestLogic, moves it to the parent's completed
            /// list.
            /// </summary>
            public abstract void CompleteQuest();

            public BaseQuestLogic()
            {
            }

            /// <summary>
            /// The event hooks default to doing nothing, so each subclass overrides only the events
            /// its quest type counts.
            /// </summary>
            public virtual void ReportKill(AnimalType animal)
            {
            }

            public virtual void ReportHit(AnimalType animal, HitColliderType hitType)
            {
            }

            public virtual void ReportHuntComplete(HuntData.HuntInfo hInfo)
            {
            }

            public virtual void TimerUpdate()
            {
            }
        }

        /////////////////////////////////////////////////////////////////////////////////////

        private class TypedQuestLogic<T> : BaseQuestLogic
            where T : SpecificQuestProgress
        {
            /// <summary>
            /// Mutable view of the same saved node, cast to the subclass's progress type; all step
            /// and flag writes go through here.
            /// </summary>
            protected T Progress
            {
                get
                {
                    return LgJsonNode.DownCast<T>(_Progress, LgJsonNode.Permissions.Mutable);
                }
            }

            /// <summary>
            /// The saved progress node this logic object reads and writes.
            /// </summary>
            private SpecificQuestProgress _Progress;

            public override void CollectQuest()
            {
                // No completion check here; the FSM's CollectQuest only reaches this for quests on
                // the completed list.
                _Progress.IsCollected = true;
            }

            /// <summary>
            /// Uses the player's current map area by default, and the running hunt's area instead
            /// when there is a hunt with area info.
            /// </summary>
            public override bool IsInCurrentArea()
            {
                string myAreaCode = Bbh.CurrentPlayer.GetCurrentMapAreaId();

                if (Bbh.CurrentHunt.HuntInfo != null && Bbh.CurrentHunt.HuntInfo.GetAreaInfo() != null)
                {
                    myAreaCode = Bbh.CurrentHunt.HuntInfo.GetAreaInfo().UniqueId;
                }

                return (_Progress.GetQuestData().GetAreaUniqueId() == myAreaCode);
            }

            /// <summary>
            /// Owning FSM, whose quest lists CompleteQuest and AllQuestsQuest access directly.
            /// </summary>
            protected BbhQuestProgressionFsm parentFsm;

            public TypedQuestLogic(BbhQuestProgressionFsm questFsm, SpecificQuestProgress progress)
            {
                _Progress = progress;
                parentFsm = questFsm;
            }

            public override SpecificQuestProgress GetQuestProgress()
            {
                // Hands out a read-only clone, so callers such as the FSM queries can read
                // progress but not change it.
                return _Progress.Clone(LgJsonNode.Permissions.ReadOnly) as SpecificQuestProgress;
            }

            public override void CompleteQuest()
            {
                // The IsComplete guard makes repeated calls do nothing, so a quest is announced
                // and moved only once.
                if (!Progress.IsComplete)
                {
                    LgBaseClass.DebugAssert(!Progress.IsCollected, "Why did we get here if quest is completed?!");

                    // tell the system that the quest is complete... it can activate a popup.
                    LgBaseClass.LogError("Quest complete! " + Progress.QuestId);
                    Progress.IsComplete = true;
                    // The QuestComplete message carries the quest id for any listener to react to.
                    FsmManager.BroadcastMessage(BbhFsmMessages.QuestProgress.QuestComplete.Create(Progress.QuestId));

                    Bbh.Metrics.AddProperty("QuestId", Progress.QuestId);
                    Bbh.Metrics.TrackEvent("QuestComplete");

                    // Finds this object by reference in the parent's active list, removes it and
                    // appends it to the completed list; a logic object not on the active list
                    // stays where it is.
                    for (int i = 0; i < parentFsm._ActiveQuestList.Count; i++)
                    {
                        if (parentFsm._ActiveQuestList[i] == this)
                        {
                            parentFsm._ActiveQuestList.RemoveAt(i);
                            parentFsm._CompletedQuestList.Add(this);
                            break;
                        }
                    }
                }
            }
        }

        /////////////////////////////////////////////////////////////////////////////////////

        private class KillQuest : TypedQuestLogic<KillQuest.KillQuestProgress>
        {
            /// <summary>
            /// The animal type that counts as a step, and the number of those kills needed to
            /// finish.
            /// </summary>
            AnimalType _AnimalToKill;
            int _KillsRequired;

            public class KillQuestProgress : SpecificQuestProgress
            {
            }

            public KillQuest(BbhQuestProgressionFsm questFsm, SpecificQuestProgress progress, AnimalType animal, int count)
                : base(questFsm, progress)
            {
                _AnimalToKill = animal;
                _KillsRequired = count;
            }


            /// <summary>
            /// Completion is checked in the once-per-poll timer rather than in ReportKill, so a
            /// finishing kill is acted on at the next TimerUpdate.
            /// </summary>
            public override void TimerUpdate()
            {
                if (Progress.StepsCompleted >= _KillsRequired)
                {
                    CompleteQuest();
                }
            }

            public override void ReportKill(AnimalType animal)
            {
                base.ReportKill(animal);

                if (animal == _AnimalToKill)
                {
                    // The increment reads and writes through the StepsCompleted property, so it
                    // can trigger the milestone messages.
                    Progress.StepsCompleted++;
                }
            }
        }

        /////////////////////////////////////////////////////////////////////////////////////

        private class GetShotTypeQuest : TypedQuestLogic<GetShotTypeQuest.ShotTypeQuestProgress>
        {
            /// <summary>
            /// The hit location that counts as a step, and how many such hits are needed.
            /// </summary>
            HitColliderType _ShotLocation;
            int _ShotsRequired;

            public class ShotTypeQuestProgress : SpecificQuestProgress
            {
            }

            public GetShotTypeQuest(BbhQuestProgressionFsm questFsm, SpecificQuestProgress progress, HitColliderType shotLocation, int count)
                : base(questFsm, progress)
            {
                _ShotLocation = shotLocation;
                _ShotsRequired = count;
            }

            public override void ReportHit(AnimalType animal, HitColliderType hitType)
            {
                base.ReportHit(animal, hitType);

                if (hitType == _ShotLocation)
                {
                    // Counts any animal hit at the matching location and checks completion at
                    // once; with a requirement of 3, the third matching hit completes the quest.
                    Progress.StepsCompleted++;
                    if (Progress.StepsCompleted >= _ShotsRequired)
                    {
                        CompleteQuest();
                    }
                }
            }
        }

        /////////////////////////////////////////////////////////////////////////////////////

        private class KillTrophiesQuest : TypedQuestLogic<KillTrophiesQuest.KillTrophiesProgress>
        {
            /// <summary>
            /// Number of kills of male trophy animals needed.
            /// </summary>
            int _KillsRequired;

            public class KillTrophiesProgress : SpecificQuestProgress
            {
            }

            public KillTrophiesQuest(BbhQuestProgressionFsm questFsm, SpecificQuestProgress progress, int count)
                : base(questFsm, progress)
            {
                _KillsRequired = count;
            }

            public override void ReportKill(AnimalType animal)
            {
                base.ReportKill(animal);

                // Only kills that AnimalData classes as male trophy animals add a step; completion
                // is checked immediately.
                if (AnimalData.IsMaleTrophyAnimal(animal))
                {
                    Progress.StepsCompleted++;
                    if (Progress.StepsCompleted >= _KillsRequired)
                    {
                        CompleteQuest();
                    }
                }
            }
        }

        /////////////////////////////////////////////////////////////////////////////////////

        private class KillCrittersQuest : TypedQuestLogic<KillCrittersQuest.CrittersQuestProgress>
        {
            /// <summary>
            /// Number of critter kills needed.
            /// </summary>
            int _KillsRequired;

            public class CrittersQuestProgress : SpecificQuestProgress
            {
            }

            public KillCrittersQuest(BbhQuestProgressionFsm questFsm, SpecificQuestProgress progress, int count)
                : base(questFsm, progress)
            {
                _KillsRequired = count;
            }

            public override void ReportKill(AnimalType animal)
            {
                base.ReportKill(animal);

                // Only kills that AnimalData classes as critters add a step; completion is checked
                // immediately.
                if (AnimalData.IsCritter(animal))
                {
                    Progress.StepsCompleted++;
                    if (Progress.StepsCompleted >= _KillsRequired)
                    {
                        CompleteQuest();
                    }
                }
            }
        }

        /////////////////////////////////////////////////////////////////////////////////////

        private class AllQuestsQuest : TypedQuestLogic<SpecificQuestProgress>
        {
            /// <summary>
            /// Number of other completed quests in this quest's area that are needed.
            /// </summary>
            int _QuestsRequired;

            public AllQuestsQuest(BbhQuestProgressionFsm questFsm, SpecificQuestProgress progress, int count)
                : base(questFsm, progress)
            {
                _QuestsRequired = count;
            }

            public override void TimerUpdate()
            {
                // Counts completed quests in this quest's area; this quest is still active while
                // polled, so it never counts itself, matching the requirement of area quests minus
                // one.
                int nQuestStepsCount = 0;
                string myUniveseID = Progress.GetQuestData().GetAreaUniqueId();
                for (int i = 0; i < parentFsm._CompletedQuestList.Count; i++)
                {
                    if (parentFsm._CompletedQuestList[i].GetQuestProgress().GetQuestData().GetAreaUniqueId() == myUniveseID)
                    {
                        nQuestStepsCount++;
                    }
                }

                // Skips the write when the count has not changed, so the stored value is rewritten
                // only when progress moves.
                if(Progress.StepsCompleted != nQuestStepsCount)
                {
                    Progress.StepsCompleted = nQuestStepsCount;
                }

                if (Progress.StepsCompleted >= _QuestsRequired)
                {
                    CompleteQuest();
                }
            }
        }

        /////////////////////////////////////////////////////////////////////////////////////

        private class AllHuntsWonQuest : TypedQuestLogic<SpecificQuestProgress>
        {
            /// <summary>
            /// Number of hunts needed.
            /// </summary>
            int _HuntsRequired;

            public AllHuntsWonQuest(BbhQuestProgressionFsm questFsm, SpecificQuestProgress progress, int count)
                : base(questFsm, progress)
            {
                _HuntsRequired = count;
            }

            /// <summary>
            /// Recounts from hunt progress rather than adding one per result, so the step count
            /// always equals the hunts with a one-star completion in the player's current map area.
            /// </summary>
            public override void ReportHuntComplete(HuntData.HuntInfo hInfo)
            {
                base.ReportHuntComplete(hInfo);

                List<HuntData.HuntInfo> _HuntsInArea = HuntData.GetAllHuntInfos();
                int count = 0;

                // count hunts we have won in that area.
                for (int i = 0; i < _HuntsInArea.Count; i++)
                {
                    if (_HuntsInArea[i].GetAreaInfo().UniqueId == Bbh.CurrentPlayer.GetCurrentMapAreaId())
                    {
                        if (Bbh.CurrentPlayer.HuntProgress.HasCompletedOneStarHunt(_HuntsInArea[i].UniqueId))
                        {
                            count++;
                        }
                    }
                }

                // Assigned on every result, so a jump of several hunts passes through the setter's
                // milestone checks in one step.
                Progress.StepsCompleted = count;

                if (Progress.StepsCompleted >= _HuntsRequired)
                {
                    CompleteQuest();
                }
            }
        }

/////////////////////////////////////////////////////////////////////////////////////

        private class AllHuntsTwoStarsQuest : TypedQuestLogic<SpecificQuestProgress>
        {
            /// <summary>
            /// Number of hunts needed.
            /// </summary>
            int _HuntsRequired;

            public AllHuntsTwoStarsQuest(BbhQuestProgressionFsm questFsm, SpecificQuestProgress progress, int count)
                : base(questFsm, progress)
            {
                _HuntsRequired = count;
            }

            /// <summary>
            /// Recounts hunts with a two-star completion in this quest's own area after each hunt
            /// result.
            /// </summary>
            public override void ReportHuntComplete(HuntData.HuntInfo hInfo)
            {
                base.ReportHuntComplete(hInfo);

                List<HuntData.HuntInfo> _HuntsInArea = HuntData.GetAllHuntInfos();
                int count = 0;
                string myUniveseID = Progress.GetQuestData().GetAreaUniqueId();

                // count hunts we have won in that area.
                for (int i = 0; i < _HuntsInArea.Count; i++)
                {
                    if (_HuntsInArea[i].GetAreaInfo().UniqueId == myUniveseID)
                    {
                        if (Bbh.CurrentPlayer.HuntProgress.HasCompleted2StarHunt(_HuntsInArea[i].UniqueId))
                        {
                            count++;
                        }
                    }
                }

                Progress.StepsCompleted = count;

                if (Progress.StepsCompleted >= _HuntsRequired)
                {
                    CompleteQuest();
                }
            }

            /// <summary>
            /// Repeats the two-star count on each poll, so progress recorded outside a hunt result
            /// is still picked up.
            /// </summary>
            public override void TimerUpdate()
            {
                // count hunts we have won in that area.
                int count = 0;
                string myUniveseID = Progress.GetQuestData().GetAreaUniqueId();
                List<HuntData.HuntInfo> _HuntsInArea = HuntData.GetAllHuntInfos();
                for (int i = 0; i < _HuntsInArea.Count; i++)
                {
                    if (_HuntsInArea[i].GetAreaInfo().UniqueId == myUniveseID)
                    {
                        if (Bbh.CurrentPlayer.HuntProgress.HasCompleted2StarHunt(_HuntsInArea[i].UniqueId))
                        {
                            count++;
                        }
                    }
                }

                // Writes only when the count changed, so the stored value is not rewritten on
                // every poll.
                if(Progress.StepsCompleted != count)
                {
                    Progress.StepsCompleted = count;
                }

                if (Progress.StepsCompleted >= _HuntsRequired)
                {
                    CompleteQuest();
                }
            }
        }

        /////////////////////////////////////////////////////////////////////////////////////

        private class InitState : LgFsmState<BbhQuestProgressionFsm>
        {
            public InitState()
            {
            }

            protected override void EnterState()
            {
                base.EnterState();

                // Both lists are created here; FSM methods that read them before this point would
                // meet null.
                parentFsm._ActiveQuestList = new List<BaseQuestLogic>();
                parentFsm._CompletedQuestList = new List<BaseQuestLogic>();

                // The interval comes from the GameTunables value
                // "QuestResetModulousIntervalSeconds".
                int resetIntervalSeconds = Bbh.GameTunables.GetValue<int>("QuestResetModulousIntervalSeconds", 900); // 15 min.
                int resetTimeOffset = 25200;
                // The server timestamp is shifted by resetTimeOffset and then by
                // thursdayNightIn10Days before being cut into buckets of resetIntervalSeconds.
                double currentTimestamp = Bbh.Server.GetMostRecentServerTimestamp() - resetTimeOffset;
                // Gives back the bucket index that was stored, because LastUpdate is always saved
                // as an index times the interval.
                long lastUpdateModulus = (long)QuestProgress.LastUpdate / resetIntervalSeconds;

                long thursdayNightIn10Days = 345600;
                // With an interval of 900 and a shifted time of 9,500, this is bucket 10.
                long currentModulus = (long)(currentTimestamp - thursdayNightIn10Days) / resetIntervalSeconds;

                // The first run only records the current bucket and resets nothing.
                if(QuestProgress.LastUpdate == 0.0)
                {
                    QuestProgress.LastUpdate = currentModulus * resetIntervalSeconds;
                }
                else if (currentModulus > lastUpdateModulus)
                {
                    LogWarning("Resetting quests because: " + currentModulus + " > " + lastUpdateModulus);
                    QuestProgress.LastUpdate = currentModulus * resetIntervalSeconds;
                    parentFsm.ResetQuests();
                    Bbh.WereQuestsReset = true;
                }
                else // not time to reset... calc time thats going to be left till reset.
                {
                    LogWarning("Not resetting quests because: " + currentModulus + " <= " + lastUpdateModulus);
                    // Steps forward one hour at a time until the shifted time falls in a bucket
                    // after the stored one; with the default 900-second interval the first step
                    // already does, so it reports 1 hour. The result is only logged.
                    int hoursTillReset = 1;
                    // check every hour to see how out of date we are.
                    while(true)
                    {
                        long checkModulus = (long)(currentTimestamp - thursdayNightIn10Days + (hoursTillReset * 60 * 60)) / resetIntervalSeconds;
                        if(checkModulus > lastUpdateModulus)
                        {
                            break;
                        }
                        hoursTillReset++;
                    }

                    LogWarning("quests will reset in: " + hoursTillReset + " hours");
                }

                // The lists are built after any reset, so quests wiped above come back as fresh
                // active quests.
                QuestData.QuestInfo[] allQuests = QuestData.GetAllQuests();
                foreach (QuestData.QuestInfo quest in allQuests)
                {
                    SpecificQuestProgress progress = QuestProgress.GetQuestProgress(quest.UniqueId);

                    // A completed quest gets the plain logic; anything else gets the logic for its
                    // type, as in UpdateQuestData.
                    if(progress.IsComplete)
                    {
                        parentFsm._CompletedQuestList.Add(new TypedQuestLogic<SpecificQuestProgress>(parentFsm, progress));
                    }
                    else if (quest.Type == QuestData.QuestType.KillAnimal)
                    {
                        parentFsm._ActiveQuestList.Add(new KillQuest(parentFsm, QuestProgress.GetQuestProgress(quest.UniqueId), quest.Animal, quest.RequirementNumber));
                    }
                    else if (quest.Type == QuestData.QuestType.GetShotType)
                    {
                        parentFsm._ActiveQuestList.Add(new GetShotTypeQuest(parentFsm, QuestProgress.GetQuestProgress(quest.UniqueId), quest.ShotLocation, quest.RequirementNumber));
                    }
                    else if (quest.Type == QuestData.QuestType.KillTrophies)
                    {
                        parentFsm._ActiveQuestList.Add(new KillTrophiesQuest(parentFsm, QuestProgress.GetQuestProgress(quest.UniqueId), quest.RequirementNumber));
                    }
                    else if (quest.Type == QuestData.QuestType.KillCritters)
                    {
                        parentFsm._ActiveQuestList.Add(new KillCrittersQuest(parentFsm, QuestProgress.GetQuestProgress(quest.UniqueId), quest.RequirementNumber));
                    }
                    else if (quest.Type == QuestData.QuestType.AllQuests)
                    {
                        int nAreaQuestCount = 0;
                        for (int i = 0; i < allQuests.Length; i++)
                        {
                            if(allQuests[i].GetAreaUniqueId() == quest.GetAreaUniqueId())
                            {
                                nAreaQuestCount++;
                            }
                        }
                        // Excludes the AllQuests quest itself from the area count before the
                        // assert checks the requirement.
                        nAreaQuestCount--;
                        LgBaseClass.DebugAssert(quest.RequirementNumber == nAreaQuestCount, "You need to update " + quest.UniqueId + " to have a req of: " + nAreaQuestCount + ". Quinn cant do it for you");
                        parentFsm._ActiveQuestList.Add(new AllQuestsQuest(parentFsm, QuestProgress.GetQuestProgress(quest.UniqueId), quest.RequirementNumber));
                    }
                    else if (quest.Type == QuestData.QuestType.AllHuntsWon)
                    {
                        int nAreaHunts = 0;
                        List<HuntData.HuntInfo> _HuntsInArea = HuntData.GetAllHuntInfos();

                        for (int i = 0; i < _HuntsInArea.Count; i++)
                        {
                            if (_HuntsInArea[i].GetAreaInfo().UniqueId == quest.GetAreaUniqueId())
                            {
                                nAreaHunts++;
                            }
                        }

                        // The assert compares the requirement with the number of hunts in the
                        // quest's area.
                        LgBaseClass.DebugAssert(quest.RequirementNumber == nAreaHunts, "You need to update " + quest.UniqueId + " to have a req of: " + nAreaHunts + ". Quinn cant do it for you");
                        parentFsm._ActiveQuestList.Add(new AllHuntsWonQuest(parentFsm, QuestProgress.GetQuestProgress(quest.UniqueId), quest.RequirementNumber));
                    }
                    else if (quest.Type == QuestData.QuestType.AllHuntsTwoStars)
                    {
                        int nAreaHunts = 0;
                        List<HuntData.HuntInfo> _HuntsInArea = HuntData.GetAllHuntInfos();

                        for (int i = 0; i < _HuntsInArea.Count; i++)
                        {
                            if (_HuntsInArea[i].GetAreaInfo().UniqueId == quest.GetAreaUniqueId())
                            {
                                nAreaHunts++;
                            }
                        }

                        LgBaseClass.DebugAssert(quest.RequirementNumber == nAreaHunts, "You need to update " + quest.UniqueId + " to have a req of: " + nAreaHunts + ". Quinn cant do it for you");
                        parentFsm._ActiveQuestList.Add(new AllHuntsTwoStarsQuest(parentFsm, QuestProgress.GetQuestProgress(quest.UniqueId), quest.RequirementNumber));
                    }
                    else
                    {
                        // Unknown types still go on the active list with inert logic, so only
                        // CHEAT_CompleteQuest can finish them.
                        LgBaseClass.LogError("hey you need to implement this quest logic: " + quest.UniqueId);
                        parentFsm._ActiveQuestList.Add(new TypedQuestLogic<SpecificQuestProgress>(parentFsm, progress));
                    }
                }

                // Once the lists are ready, control passes to the polling state.
                SwapState(new QuestsUpdatingState());
            }
        }

        /////////////////////////////////////////////////////////////////////////////////////

        private class QuestsUpdatingState : LgFsmState<BbhQuestProgressionFsm>
        {
            public QuestsUpdatingState()
            {
            }

            protected override void EnterState()
            {
                base.EnterState();

                // Routes HuntResultCompleted messages to ResultsHandler for as long as this state
                // is active.
                AddMessageHandler<BbhFsmMessages.HuntResults.HuntResultCompleted>(ResultsHandler);
            }

            protected override void FrameUpdate()
            {
                base.FrameUpdate();

                // DelayFrameUpdate(1.0f) paces the TimerUpdate polling below.
                DelayFrameUpdate(1.0f);

                // Gives each active quest a chance to recount and complete itself; KillQuest and
                // AllQuestsQuest complete only here.
                for (int i = 0; i < parentFsm._ActiveQuestList.Count; i++)
                {
                    parentFsm._ActiveQuestList[i].TimerUpdate();
                }
            }

            private void ResultsHandler(BbhFsmMessages.HuntResults.HuntResultCompleted obj)
            {
                // Walks backwards because ReportHuntComplete can complete a quest and remove it
                // from the active list; only quests in the current area receive the result.
                for (int i = parentFsm._ActiveQuestList.Count - 1; i >= 0; i--)
                {
                    if (parentFsm._ActiveQuestList[i].IsInCurrentArea())
                    {
                        parentFsm._ActiveQuestList[i].ReportHuntComplete(obj.HuntInfo);
                    }
                }
            }
        }
    }
}
#pragma warning restore 0162
#pragma warning restore 0219
#pragma warning restore 0414
