/*
 * Runs a player's scripted progression as a queue of step states, and keeps lifetime stats next to
 * it. The constructor builds the whole step queue once. InitState then starts at the head of the
 * queue, or uses the LastCompletedStep saved in the player's JSON progress dictionary to drop
 * steps until it reaches that checkpoint and re-enter it. Each step does its work and calls
 * SwapStateNext to dequeue the one after it, while callers ask WaitOnHuntScreenLoaded and
 * WaitOnHuntSelected whether the current step holds the hunt map back. Steps write the shared task
 * text and hunt destination that the getters return, and a nested stats FSM updates counters in
 * the same dictionary from currency, hunt result and invite messages.
 */
using System;
using System.Collections.Generic;
using BelviMex;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmMessages;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BbhGame
{
    /// <summary>
    /// Holds the remaining step queue, the running step, and the task text and destination that
    /// steps write. Named steps register in a static map, and the duplicate-id assert would fire if
    /// a second instance were built before Destroy clears that map.
    /// </summary>
    public class BbhPlayerProgressionFsm : LgPersistentFsm
    {
        /// <summary>
        /// Steps still to run, in the order the constructor enqueued them. Each advance removes the
        /// head, and only the constructor adds to the queue, so it shrinks as the player moves on
        /// and is not refilled.
        /// </summary>
        private Queue<StateContext> _StateProgression;
        /// <summary>
        /// The step now running, set just before each SwapState so SaveProgressState can read its
        /// own id through it.
        /// </summary>
        private StateContext _CurrentContext;
        /// <summary>
        /// Objective text returned by GetCurrentTaskText; null until a step sets it, and
        /// ChangeTaskHintState or the area hint states overwrite it.
        /// </summary>
        private string _TaskText;
        /// <summary>
        /// Hunt uid that GetCurrentTaskDestination returns; string.Empty means no destination, and
        /// ChangeDestinationState and Area2TrackBuckState write it.
        /// </summary>
        private string _HuntDestination;
        /// <summary>
        /// Created in the constructor and destroyed in Destroy, so its message handlers live
        /// exactly as long as this FSM.
        /// </summary>
        private StatsTrackerFsm _StatsFsm;
        /// <summary>
        /// Consecutive losses on the same hunt; only the nested TrackingState changes it, and other
        /// code reads it through GetSequentialFails.
        /// </summary>
        private int _SequentialLosses;

        /// <summary>
        /// Each member name becomes a boolean key in the progress dictionary, so renaming a member
        /// leaves the flag stored under the old name unread on existing saves, and a name must not
        /// equal one of the property keys below.
        /// </summary>
        public enum OneTimeEvent
        {
            None,
            HasEverPlayedPappys,
            FirstPowerupIntro,
            ShotgunHint,
            FirstWeaponScreen,
            FirstWeaponScreenWithShotgun,
            WeaponScreenTutorial,
            FirstQuestCollected,
            Tutorial_Shotgun_DoubleShot,
            Tutorial_FirstHunt,
            Tutorial_SecondHunt,
            WaitingForInviteAFriend,
            OpenedInviteAFriend,
            Tutorial_TournamentScreen,
            PlayedTournamentHunt,
            HaveSpawnedMonsterBuckArea2,
            HasWatchedAdAfterHunt,
            NeedToSeeFastPlaySwitch,
            HasSeenFastPlaySwitch,
            GivenChampionShipSkins,
            HasEverLoggedIntoMobile,
            HasPlayerEverRatedApplication,
            HasSeenFacebookRatePrompt,
        }

        /// <summary>
        /// Each member name becomes a key holding the server timestamp of the last occurrence,
        /// stored in the same dictionary as the one-time flags.
        /// </summary>
        public enum ReoccuringEvent
        {
            None,
            PappyUpgradeGunPrompt,
        }

        /// <summary>
        /// Typed view over the JSON dictionary saved with the player. Each getter passes a default
        /// that is returned when the key is missing, so a new save reads an empty step and zero
        /// counts without any setup.
        /// </summary>
        protected class PlayerProgressionInfo : LgJsonDictionary
        {
            public PlayerProgressionInfo() : base() { }

            /// <summary>
            /// Id of the last checkpoint entered; InitState compares it with queued step ids to
            /// pick where to resume, and empty means start from the head.
            /// </summary>
            public string LastCompletedStep
            {
                get { return GetValue("LastCompletedStep", string.Empty); }
                set { SetValue("LastCompletedStep", value); }
            }
            public int TotalCashEverEarned
            {
                get { return GetValue("TotalCashEverEarned", 0); }
                set { SetValue("TotalCashEverEarned", value); }
            }
            public int TotalCashEverSpent
            {
                get { return GetValue("TotalCashEverSpent", 0); }
                set { SetValue("TotalCashEverSpent", value); }
            }
            public int TotalJugsEverEarned
            {
                get { return GetValue("TotalJugsEverEarned", 0); }
                set { SetValue("TotalJugsEverEarned", value); }
            }
            public int TotalJugsEverSpent
            {
                get { return GetValue("TotalJugsEverSpent", 0); }
                set { SetValue("TotalJugsEverSpent", value); }
            }
            public float TotalRealMoneyEverSpent
            {
                get { return GetValue("TotalRealMoneyEverSpent", 0f); }
                set { SetValue("TotalRealMoneyEverSpent", value); }
            }
            /// <summary>
            /// The stored key differs from the property name, so this key string has to stay as it
            /// is for counts in existing saves to be found.
            /// </summary>
            public int HuntsUntil_DiscountOffer
            {
                get { return GetValue("NumberOfHuntsUntilNextDiscount", 0); }
                set { SetValue("NumberOfHuntsUntilNextDiscount", value); }
            }
            public int HuntsUntil_AskForEmail
            {
                get { return GetValue("HuntsUntil_AskForEmail", 0); }
                set { SetValue("HuntsUntil_AskForEmail", value); }
            }
            public int HuntsUntil_ItemOffer
            {
                get { return GetValue("HuntsUntil_ItemOffer", 0); }
                set { SetValue("HuntsUntil_ItemOffer", value); }
            }
            public int HuntsUntil_LocalNotifications
            {
                get { return GetValue("HuntsUntil_LocalNotifications", 0); }
                set { SetValue("HuntsUntil_LocalNotifications", value); }
            }
            public int TotalHuntsCompleted
            {
                get { return GetValue("TotalHuntsCompleted", 0); }
                set { SetValue("TotalHuntsCompleted", value); }
            }
            public int TotalHuntsLost
            {
                get { return GetValue("TotalHuntsLost", 0); }
                set { SetValue("TotalHuntsLost", value); }
            }
            public int TotalNumberOfFriendInvitesSent
            {
                get { return GetValue("TotalNumberOfFriendInvitesSent", 0); }
                set { SetValue("TotalNumberOfFriendInvitesSent", value); }
            }
            /// <summary>
            /// IncrementPowerupUsed overwrites this with the length of the current hunt's power-up
            /// list.
            /// </summary>
            public int NumberPowerUpsUsedHunt
            {
                get { return GetValue("NumberPowerUpsUsedHunt", 20); }
                set { SetValue("NumberPowerUpsUsedHunt", value); }
            }
        }

        /// <summary>
        /// Static so the nested step states can reach the dictionary without parentFsm. Each access
        /// casts the current player's stored node again, so it always follows whichever player
        /// Bbh.CurrentPlayer returns at that moment.
        /// </summary>
        protected static PlayerProgressionInfo PlayerProgress
        {
            get
            {
                return LgJsonNode.DownCast<PlayerProgressionInfo>( Bbh.CurrentPlayer.PlayerProgress_DontUse );
            }
        }

        /// <summary>
        /// Wrapper that carries one step through the queue; SwapState and the resume search both
        /// reach the step through _State.
        /// </summary>
        private class StateContext : LgBaseClass
        {
            public ProgressionStepState _State;

            public StateContext(ProgressionStepState state)
            {
                _State = state;
            }
        }

        /// <summary>
        /// First state entered; it only chooses which queued step runs first and never advances on
        /// its own after that.
        /// </summary>
        private class InitState : LgFsmState<BbhPlayerProgressionFsm>
        {
            public InitState()
            {

            }

            protected override void EnterState()
            {
                base.EnterState();
            
                // A missing or empty dictionary and an empty LastCompletedStep both count as a new
                // player.
                if (PlayerProgress.IsNullOrEmpty() || string.IsNullOrEmpty(PlayerProgress.LastCompletedStep))
                {
                    // start from the beginning
                    parentFsm._CurrentContext = parentFsm._StateProgression.Dequeue();
                    SwapState(parentFsm._CurrentContext._State);
                }
                else
                {
                    // find where were at in the progression
                    while (parentFsm._StateProgression.Count > 0)
                    {
                        parentFsm._CurrentContext = parentFsm._StateProgression.Dequeue();
                        // Example: with CHECKPOINT_ThirdHunt saved, the loop throws away every
                        // earlier step, re-enters that checkpoint so it saves again, and then
                        // carries on with the popup queued after it.
                        if (parentFsm._CurrentContext._State._UniqueStepId == PlayerProgress.LastCompletedStep)
                        {
                            // A matching checkpoint with nothing after it is not re-entered, so
                            // the FSM stays in InitState; the same happens when no id matches,
                            // because the loop then empties the whole queue.
                            if (parentFsm._StateProgression.Count > 0)
                            {
                                LogError("Resuming progression at: " + parentFsm._CurrentContext._State._UniqueStepId);
                                SwapState(parentFsm._CurrentContext._State);
                            }
                            else
                            {
                                LogError("Player progression is at an end");
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Base for every queued step. Both wait hooks return false by default, so a step holds
        /// back the hunt map only when it overrides one of them.
        /// </summary>
        private class ProgressionStepState : LgFsmState<BbhPlayerProgressionFsm>
        {
            /// <summary>
            /// Shared by all instances; holds every named step so a reused checkpoint id trips the
            /// assert when it is built. The outer Destroy clears it.
            /// </summary>
            public static Dictionary<string, LgFsmStateBase> _UniqueStateIds;
            public string _UniqueStepId;

            public ProgressionStepState(string uniqueId = null)
            {
                _UniqueStepId = uniqueId;

                if (_UniqueStateIds == null)
                {
                    _UniqueStateIds = new Dictionary<string, LgFsmStateBase>();
                }
                
                // Steps built with a null id are not registered, so only checkpoints need unique
                // ids and any number of unnamed steps can share a type.
                if (null != uniqueId)
                {
                    DebugAssert(!_UniqueStateIds.ContainsKey(uniqueId), "Already used this id: " + uniqueId);
                    _UniqueStateIds.Add(uniqueId, this);
                }
            }

            /// <summary>
            /// The outer WaitOnHuntScreenLoaded forwards here for whichever step is current;
            /// returning true tells the caller to wait.
            /// </summary>
            public virtual bool WaitOnHuntScreenLoaded()
            {
                return false;
            }

            /// <summary>
            /// Receives the hunt uid the player is moving to through the outer WaitOnHuntSelected;
            /// returning true blocks that move.
            /// </summary>
            public virtual bool WaitOnHuntMovedTo(string activeHunt)
            {
                return false;
            }

            /// <summary>
            /// Dequeues the next step, makes it current and swaps to it. When the queue is empty it
            /// passes null to SwapState, which ends the scripted sequence.
            /// </summary>
            public void SwapStateNext()
            {
                if ( parentFsm._StateProgression.Count > 0 )
                {
                    parentFsm._CurrentContext = parentFsm._StateProgression.Dequeue();
                    SwapState(parentFsm._CurrentContext._State);
                }
                else
                {
                    SwapState(null);
                }
            }
        }

        /// <summary>
        /// Checkpoint step: sets the step name as a user metric, stores the id as
        /// LastCompletedStep, asks the server to save, and advances in the same call.
        /// </summary>
        private class SaveProgressState : ProgressionStepState
        {
            private string _StepName;

            public SaveProgressState(string uniqueId) : base(uniqueId)
            {
                _StepName = uniqueId;
            }

            protected override void EnterState()
            {
                base.EnterState();
                
                Bbh.Metrics.UserMetrics_Set("PlayerProgressionStep", _StepName);
                // The current context is this state, so the stored value is exactly the id
                // InitState looks for when it resumes.
                PlayerProgress.LastCompletedStep = parentFsm._CurrentContext._State._UniqueStepId;
                Bbh.Server.SaveGame();

                SwapStateNext();
            }
        }

        /// <summary>
        /// Unnamed step that waits the given seconds and then advances on its first frame update.
        /// </summary>
        private class TimeDelayState : ProgressionStepState
        {
            private float _Seconds;

            public TimeDelayState(float seconds) : base(null)
            {
                _Seconds = seconds;
            }

            protected override void EnterState()
            {
                base.EnterState();

                DelayFrameUpdate(_Seconds);
            }

            protected override void FrameUpdate()
            {
                base.FrameUpdate();
                SwapStateNext();
            }
        }

        /// <summary>
        /// Shows a character popup the first time the hunt screen asks whether to wait, then keeps
        /// answering true until that popup closes.
        /// </summary>
        private class HuntMapLoadingState : ProgressionStepState
        {
            private bool bPrompted;
            private string _Title;
            private string _Text;
            private string[] _TextArray;
            private CharacterType _CharacterType;

            public HuntMapLoadingState(CharacterType characterType, string title, string text, string[] textArray = null) : base(null)
            {
                _Title = title;
                _Text = text;
                _CharacterType = characterType;
                _TextArray = textArray;
            }

            public override bool WaitOnHuntScreenLoaded()
            {
                // bPrompted stops later calls from opening a second popup or adding the close
                // handler a second time.
                if ( !bPrompted )
                {
                    bPrompted = true;

                    // A null message array picks the single-text popup; otherwise the array's
                    // messages are shown and _Text is not passed.
                    if (null == _TextArray)
                    {
                        BbhCharacterPopupFsm.Create(_CharacterType, _Title, _Text, Bbh.Strings.Lookup("OK"), string.Empty);
                    }
                    else
                    {
                        BbhCharacterPopupFsm.Create(_CharacterType, _Title, _TextArray, Bbh.Strings.Lookup("OK"), string.Empty);
                    }

                    AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(ClosedDialog);
                }

                // block progression until we see the dialog close
                return true;
            }

            /// <summary>
            /// Every screen close comes here; only a close of the character popup's default-named
            /// screen advances, so other screens closing leave the step waiting.
            /// </summary>
            private void ClosedDialog(BbhFsmMessages.Gui.ScreenClosed obj)
            {
                if (obj.ScreenName == LgObject.GetDefaultName<BbhCharacterPopupFsm>())
                {
                    SwapStateNext();
                }
            }
        }

        /// <summary>
        /// Waits for the player to move to one hunt; moves to any other hunt are not blocked.
        /// </summary>
        private class HuntMapMoveToHuntState : ProgressionStepState
        {
            private bool bPrompted;
            private string _Title;
            private string _Text;
            private string[] _TextArray;
            private string _HuntToOccurOn;
            private CharacterType _CharacterType;
            private bool bNoPrompt;

            public HuntMapMoveToHuntState(CharacterType characterType, string title, string text, string[] multiMessage, string huntToOccurOn) : base(null)
            {
                _Title = title;
                _Text = text;
                _TextArray = multiMessage;
                _HuntToOccurOn = huntToOccurOn;
                _CharacterType = characterType;
            }

            /// <summary>
            /// Form with no popup: reaching the target hunt advances at once.
            /// </summary>
            public HuntMapMoveToHuntState(string huntToOccurOn) : base(null)
            {
                _HuntToOccurOn = huntToOccurOn;
                bNoPrompt = true;
            }

            public override bool WaitOnHuntMovedTo(string activeHunt)
            {
                // Example: with target Hunt_0003, a move to Hunt_0002 returns false and goes
                // through, while a move to Hunt_0003 either advances (no prompt) or opens the
                // popup, and both of those return true. In the constructor's sequence the next
                // step is HuntMapForceHuntState, which then starts the hunt.
                if (activeHunt == _HuntToOccurOn)
                {
                    if (bNoPrompt)
                    {
                        SwapStateNext();
                    }
                    else if (!bPrompted)
                    {
                        bPrompted = true;

                        // An empty text selects the message array; when text is set it is used and
                        // the array is not passed.
                        if ( string.IsNullOrEmpty( _Text ))
                        {
                            BbhCharacterPopupFsm.Create(_CharacterType, _Title, _TextArray, Bbh.Strings.Lookup("OK"), string.Empty);
                        }
                        else
                        {
                            BbhCharacterPopupFsm.Create(_CharacterType, _Title, _Text, Bbh.Strings.Lookup("OK"), string.Empty);
                        }
                        
                        AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(ClosedDialog);
                    }

                    // block until the dialog is closed
                    return true;
                }

                return false;
            }

            private void ClosedDialog(BbhFsmMessages.Gui.ScreenClosed obj)
            {
                if ( obj.ScreenName == LgObject.GetDefaultName<BbhCharacterPopupFsm>())
                {
                    SwapStateNext();
                }
            }
        }

        /// <summary>
        /// Broadcasts ForceCurrentHunt, then advances after a 0.1 second delay. It blocks every
        /// hunt move while it waits.
        /// </summary>
        private class HuntMapForceHuntState : ProgressionStepState
        {
            // NOTE!
            // Wait 1 frame to let them see where it is worked on for a second, because they won't see it outside of this edit mode bs
            // Realistically they'll be in loading screens

            private bool delayFlag;

            public HuntMapForceHuntState() : base(null)
            {

            }

            protected override void EnterState()
            {
                delayFlag = true;
                BroadcastMessage(BbhFsmMessages.PlayerProgress.ForceCurrentHunt.Create());

                // MoveOn replaces the default frame update, so the first update after the delay
                // advances the queue.
                SetFrameUpdateHandler( MoveOn );
                DelayFrameUpdate(0.1f);
            }

            private void MoveOn()
            {
                SwapStateNext();
            }

            /// <summary>
            /// Holds back every hunt selection, whatever the hunt, while the forced hunt is
            /// starting.
            /// </summary>
            public override bool WaitOnHuntMovedTo(string activeHunt)
            {
                return true;
            }
        }

        /// <summary>
        /// Advances only on a MinigameComplete whose type matches; completions of other minigames
        /// are ignored and the step keeps waiting.
        /// </summary>
        private class WaitForMinigameState : ProgressionStepState
        {
            private ActivityType _Minigame;

            public WaitForMinigameState(ActivityType minigame) : base(null)
            {
                _Minigame = minigame;
            }

            protected override void EnterState()
            {
                AddMessageHandler<BbhFsmMessages.Minigame.MinigameComplete>(CompleteHandler);
            }

            private void CompleteHandler(BbhFsmMessages.Minigame.MinigameComplete obj)
            {
                if (_Minigame == obj.Type)
                {
                    SwapStateNext();
                }
            }
        }

        /// <summary>
        /// Sets the one-time flag and advances in the same call, so later WaitForHappenedState
        /// steps or other readers see it at once.
        /// </summary>
        private class SetHasHappenedState : ProgressionStepState
        {
            private OneTimeEvent _EventType;

            public SetHasHappenedState(OneTimeEvent eventType) : base(null)
            {
                _EventType = eventType;
            }

            protected override void EnterState()
            {
                parentFsm.SetHasHappened( _EventType );
                SwapStateNext();
            }
        }

        /// <summary>
        /// Waits until a one-time flag has been set through SetHasHappened, checking it by polling.
        /// </summary>
        private class WaitForHappenedState : ProgressionStepState
        {
            private OneTimeEvent _EventType;

            public WaitForHappenedState(OneTimeEvent eventType) : base(null)
            {
                _EventType = eventType;
            }

            protected override void FrameUpdate()
            {
                base.FrameUpdate();
                
                // Pushes the next frame update back one second before checking, so the flag is
                // tested about once a second rather than every frame.
                DelayFrameUpdate(1f);

                if (parentFsm.HasEverHappened(_EventType))
                {
                    SwapStateNext();
                }
            }
        }

        /// <summary>
        /// Unlocks an area if the player lacks it, then advances.
        /// </summary>
        private class UnlockAreaState : ProgressionStepState
        {
            private string _Area;

            public UnlockAreaState(string area)
                : base(null)
            {
                _Area = area;
            }

            protected override void EnterState()
            {
                base.EnterState();

                LogWarning("unlocking area: " + _Area);
                // The guard means a resumed player who already has the area gets no second unlock
                // broadcast and no extra save; the step advances either way.
                if (!Bbh.CurrentPlayer.AreaProgress.IsAreaUnlocked(_Area))
                {
                    Bbh.CurrentPlayer.AreaProgress.UnlockArea(_Area);
                    BroadcastMessage(BbhFsmMessages.PlayerProgress.AreaUnlocked.Create(_Area));
                    Bbh.Server.SaveGame();
                }

                SwapStateNext();
            }
        }

        /// <summary>
        /// Replaces the task text returned by GetCurrentTaskText and advances in the same call;
        /// string.Empty clears the objective.
        /// </summary>
        private class ChangeTaskHintState : ProgressionStepState
        {
            private string _Title;
            private string _Text;
            private CharacterType _CharacterType;

            public ChangeTaskHintState(CharacterType characterType, string title, string text) : base(null)
            {
                _Title = title;
                _Text = text;
                _CharacterType = characterType;
            }

            protected override void EnterState()
            {
                base.EnterState();

                parentFsm._TaskText = _Text;
                SwapStateNext();
            }
        }

        /// <summary>
        /// Rebuilds the Area_0003 task text from the two quest results on each frame update, and
        /// advances once both quests are complete.
        /// </summary>
        private class Area3TaskHintState : ProgressionStepState
        {
            public Area3TaskHintState() : base(null)
            {

            }

            protected override void FrameUpdate()
            {
                base.EnterState();
                DelayFrameUpdate(1f);

                // With no quest progression object nothing changes and the step keeps waiting for
                // a later update.
                if (null != Bbh.QuestProgression)
                {
                    var bAlbino = Bbh.QuestProgression.IsQuestComplete("Quest_0009");
                    var bRabbits = Bbh.QuestProgression.IsQuestComplete("Quest_0008");
                    var specialCritterData = Bbh.AreaFsm.GetSpecialAnimalStatus("Area_0003");
                
                    // Both done clears the text and moves on; with only one done the text names
                    // what is left.
                    if (bAlbino && bRabbits)
                    {
                        parentFsm._TaskText = string.Empty;
                        SwapStateNext();
                    }
                    else if (bAlbino)
                    {
                        parentFsm._TaskText = Bbh.Strings.Lookup("SUMTER_TASK1");
                    }
                    else if (bRabbits)
                    {
                        // there was a time when the player could kill the last rabbit before the spawn ran out so we don't get credit
                        // just need to reset the status to notify them
                        if (Bbh.AreaFsm.CrittersAreAllDead("Area_0003"))
                        {
                            // When every Area_0003 critter is dead the text shows the wait for the
                            // next spawn. Example: with 150 left, 150/60 is above 1 and
                            // (int)150/60 gives 2, so it reads 2 min; at 60 or less it says the
                            // next one will spawn soon. The cast binds before the division, so
                            // whole seconds are divided by 60.
                            var time = Bbh.AreaFsm.GetTimeUntilNextSpecialSpawn("Area_0003");
                            if (time/60 > 1)
                            {
                                parentFsm._TaskText = "Kill RABBITS (Next one spawns in " + (int)time/60 + " min)";
                            }
                            else
                            {
                                parentFsm._TaskText = "Kill RABBITS (Next one will spawn soon)";
                            }
                        }
                        else
                        {
                            parentFsm._TaskText = Bbh.Strings.Lookup("SUMTER_TASK2");
                        }
                    }
                    else
                    {
                        // there was a time when the player could kill the last rabbit before the spawn ran out so we don't get credit
                        // just need to reset the status to notify them
                        if (Bbh.AreaFsm.CrittersAreAllDead("Area_0003"))
                        {
                            // Same spawn-wait text as above, with the fox added because that quest
                            // is still open too.
                            var time = Bbh.AreaFsm.GetTimeUntilNextSpecialSpawn("Area_0003");
                            if (time/60 > 1)
                            {
                                parentFsm._TaskText = "Kill RABBITS (Next one spawns in " + (int)time/60 + " min) and ALBINO FOX in sumter";
                            }
                            else
                            {
                                parentFsm._TaskText = "Kill RABBITS (Next one will spawn soon) and ALBINO FOX in sumter";
                            }
                            
                        }
                        else
                        {
                            parentFsm._TaskText = Bbh.Strings.Lookup("SUMTER_TASK3");
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Same scheme as Area3TaskHintState, for Area_0004 with the wolves and cardinal quests,
        /// advancing once both are complete.
        /// </summary>
        private class Area4TaskHintState : ProgressionStepState
        {
            public Area4TaskHintState()
                : base(null)
            {

            }

            protected override void FrameUpdate()
            {
                base.EnterState();

                if (null != Bbh.QuestProgression)
                {
                    var bWolves = Bbh.QuestProgression.IsQuestComplete("Quest_Wolves");
                    var bCardinal = Bbh.QuestProgression.IsQuestComplete("Quest_Cardinal");

                    if (bWolves && bCardinal)
                    {
                        parentFsm._TaskText = string.Empty;
                        SwapStateNext();
                    }
                    else if (bWolves)
                    {
                        parentFsm._TaskText = Bbh.Strings.Lookup("POSSUMHOLLER_TASK1");
                    }
                    else if (bCardinal)
                    {
                        // Cardinal done means only wolves remain, so the spawn wait is shown when
                        // every Area_0004 critter is dead. Example: 150 left reads 2 min.
                        if (Bbh.AreaFsm.CrittersAreAllDead("Area_0004"))
                        {
                            var time = Bbh.AreaFsm.GetTimeUntilNextSpecialSpawn("Area_0004");
                            if (time / 60 > 1)
                            {
                                parentFsm._TaskText = "Kill WOLVES (Next one spawns in " + (int)time / 60 + " min)";
                            }
                            else
                            {
                                parentFsm._TaskText = "Kill WOLVES (Next one will spawn soon)";
                            }
                        }
                        else
                        {
                            parentFsm._TaskText = Bbh.Strings.Lookup("POSSUMHOLLER_TASK2");
                        }
                    }
                    else
                    {
                        // Neither quest done: the wait text names both targets when the critters
                        // are all dead, otherwise the looked-up task string is used.
                        if (Bbh.AreaFsm.CrittersAreAllDead("Area_0004"))
                        {
                            var time = Bbh.AreaFsm.GetTimeUntilNextSpecialSpawn("Area_0004");
                            if (time / 60 > 1)
                            {
                                parentFsm._TaskText = "Kill WOLVES (Next one spawns in " + (int)time / 60 + " min) and CARDINAL in Possum Holler.";
                            }
                            else
                            {
                                parentFsm._TaskText = "Kill WOLVES (Next one will spawn soon) and CARDINAL in Possum Holler.";
                            }
                        }
                        else
                        {
                            parentFsm._TaskText = Bbh.Strings.Lookup("POSSUMHOLLER_TASK3");
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Same scheme again for Area_0005 with the raccoon and black cougar quests, advancing once
        /// both are complete.
        /// </summary>
        private class Area5TaskHintState : ProgressionStepState
        {
            public Area5TaskHintState()
                : base(null)
            {

            }

            protected override void FrameUpdate()
            {
                base.EnterState();

                if (null != Bbh.QuestProgression)
                {
                    var bRaccoon = Bbh.QuestProgression.IsQuestComplete("Quest_Area5_Raccoons");
                    var bBlackCougar = Bbh.QuestProgression.IsQuestComplete("Quest_Area5_BlackCougar");

                    if (bRaccoon && bBlackCougar)
                    {
                        parentFsm._TaskText = string.Empty;
                        SwapStateNext();
                    }
                    else if (bRaccoon)
                    {
                        parentFsm._TaskText = Bbh.Strings.Lookup("Area5_Task1");
                    }
                    else if (bBlackCougar)
                    {
                        // Cougar done means only raccoons remain; the minute count follows the
                        // same integer division as the other areas.
                        if (Bbh.AreaFsm.CrittersAreAllDead("Area_0005"))
                        {
                            var time = Bbh.AreaFsm.GetTimeUntilNextSpecialSpawn("Area_0005");
                            if (time / 60 > 1)
                            {
                                parentFsm._TaskText = "Kill Raccoons (Next one spawns in " + (int)time / 60 + " min)";
                            }
                            else
                            {
                                parentFsm._TaskText = "Kill Raccoons (Next one will spawn soon)";
                            }
                        }
                        else
                        {
                            parentFsm._TaskText = Bbh.Strings.Lookup("Area5_Task2");
                        }
                    }
                    else
                    {
                        if (Bbh.AreaFsm.CrittersAreAllDead("Area_0005"))
                        {
                            var time = Bbh.AreaFsm.GetTimeUntilNextSpecialSpawn("Area_0005");
                            if (time / 60 > 1)
                            {
                                parentFsm._TaskText = "Kill Raccoons (Next one spawns in " + (int)time / 60 + " min) and Black Cougar in Fort Polk Wilderness.";
                            }
                            else
                            {
                                parentFsm._TaskText = "Kill Raccoons (Next one will spawn soon) and Black Cougar in Fort Polk Wilderness.";
                            }
                        }
                        else
                        {
                            parentFsm._TaskText = Bbh.Strings.Lookup("Area5_Task3");
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Asks the hunt map screen, when one exists, to reset its loading blocker, then advances;
        /// with no screen it only advances.
        /// </summary>
        private class ResetHuntMapLoadingFlagState : ProgressionStepState
        {
            public ResetHuntMapLoadingFlagState() : base(null)
            { 
            
            }

            protected override void EnterState()
            {
                base.EnterState();

                if ( null != Bbh.HuntMapScreenFsm )
                {
                    Bbh.HuntMapScreenFsm.ResetHuntMapLoadingBlocker();
                }

                SwapStateNext();
            }
        }

        /// <summary>
        /// Sets the hunt that GetCurrentTaskDestination returns; the constructor passes
        /// string.Empty to clear it after a target is reached.
        /// </summary>
        private class ChangeDestinationState : ProgressionStepState
        {
            private string _Location;

            public ChangeDestinationState(string huntLocation) : base(null)
            {
                _Location = huntLocation;
            }

            protected override void EnterState()
            {
                base.EnterState();

                parentFsm._HuntDestination = _Location;
                SwapStateNext();
            }
        }

        /// <summary>
        /// Waits until the named quest has been collected.
        /// </summary>
        private class CollectQuestState : ProgressionStepState
        {
            private string _QuestUid;
            
            public CollectQuestState(string questUid) : base(null)
            {
                _QuestUid = questUid;
            }

            protected override void EnterState()
            {
                base.EnterState();
            }

            protected override void FrameUpdate()
            {
                base.FrameUpdate();

                // Pushes the next check back one second, so collection is tested about once a
                // second.
                DelayFrameUpdate(1f);

                if (Bbh.QuestProgression.IsQuestCollected(_QuestUid))
                {
                    SwapStateNext();
                }
            }
        }

        /// <summary>
        /// Keeps the destination pointed at the Area_0002 special spawn until that animal is
        /// reported killed.
        /// </summary>
        private class Area2TrackBuckState : ProgressionStepState
        {
            public Area2TrackBuckState() : base(null)
            {

            }

            protected override void EnterState()
            {
                base.EnterState();

                AddMessageHandler<BbhFsmMessages.HuntResults.SpecialAnimalResult>(SpecialResult);
            }

            protected override void FrameUpdate()
            {
                base.FrameUpdate();

                DelayFrameUpdate(5f);
               
                // Refreshed every five seconds so the destination follows the current spawn; with
                // no status the destination is cleared.
                var monsterBuckData = Bbh.AreaFsm.GetAreaMonsterBuckStatus("Area_0002");
                if ( null != monsterBuckData )
                {
                    parentFsm._HuntDestination = monsterBuckData.SpawnLocation;
                }
                else
                {
                    parentFsm._HuntDestination = string.Empty;
                }
            }

            private void SpecialResult(BbhFsmMessages.HuntResults.SpecialAnimalResult obj)
            {
                // Only a kill of a monster trophy animal advances; other results, and a monster
                // that is not killed, keep the step tracking.
                if ((AnimalData.IsMonsterTrophy(obj.SpecialAnimal)))
                {
                    if (obj.WasKilled)
                    {
                        SwapStateNext();
                    }
                }
            }

            /// <summary>
            /// Clears the destination on exit so the map stops pointing at the spawn once this step
            /// is over.
            /// </summary>
            protected override void ExitState()
            {
                base.ExitState();

                parentFsm._HuntDestination = string.Empty;
            }
        }

        /// <summary>
        /// Waits until at least the required number of quests in one area are complete.
        /// </summary>
        private class CompleteMoreQuestsState : ProgressionStepState
        {
            private int _ReqCount;
            private string _Area;

            public CompleteMoreQuestsState(string area,  int reqCount) : base(null)
            {
                _Area = area;
                _ReqCount = reqCount;
            }

            protected override void FrameUpdate()
            {
                base.FrameUpdate();
                DelayFrameUpdate(5f);

                // Counted again from all quests on each poll, so the step finds quests finished
                // while it was not running; with no quest progression the count stays zero.
                var questCount = 0;
                if (null != Bbh.QuestProgression)
                {
                    var allQuests = QuestData.GetAllQuests();
                    for (var i = 0; i < allQuests.Length; ++i)
                    {
                        if (allQuests[i].GetAreaUniqueId() == _Area && Bbh.QuestProgression.IsQuestComplete(allQuests[i].UniqueId))
                        {
                            questCount++;
                        }
                    }
                }

                // Example: with ("Area_0002", 3) and two quests done there, 2 < 3 and the step
                // waits; once a third is done the next poll, up to five seconds later, advances.
                if (questCount >= _ReqCount)
                {
                    SwapStateNext();
                }
             }
        }

        /// <summary>
        /// Grants a weapon and waits for the receive-weapon screen to close before advancing.
        /// </summary>
        private class UnlockWeaponState : ProgressionStepState
        {
            private GunModel _Weapon;

            public UnlockWeaponState(GunModel weapon) : base(null)
            {
                _Weapon = weapon;
            }


            protected override void EnterState()
            {
                base.EnterState();
                
                // Broadcast, grant, open the screen, then save, in that order; the close handler
                // is added last and only that screen's close advances.
                BroadcastMessage(BbhFsmMessages.PlayerProgress.WeaponUnlocked.Create(_Weapon));
                Bbh.CurrentPlayer.GiveWeapon(_Weapon);
                BbhReceiveWeaponScreenFsm.Create(_Weapon);

                Bbh.Server.SaveGame();

                AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(ScreenClosed);
            }

            /// <summary>
            /// Holds the hunt screen back for as long as this step is current.
            /// </summary>
            public override bool WaitOnHuntScreenLoaded()
            {
                return true;
            }

            private void ScreenClosed(BbhFsmMessages.Gui.ScreenClosed m)
            {
                if (m.ScreenName == LgObject.GetDefaultName<BbhReceiveWeaponScreenFsm>() )
                {
                    SwapStateNext();
                }
            }
        }

        /// <summary>
        /// Creates the stats tracker, enters InitState, then enqueues every step in play order. The
        /// queue order is the story order, and resuming depends on it.
        /// </summary>
        public BbhPlayerProgressionFsm() : base(null)
        {
            _StatsFsm = new StatsTrackerFsm(this);
            SwapState(new InitState());

            var progressMessages = new List<string>();
            _StateProgression = new Queue<StateContext>();

            // Runs on every construction, whatever the saved progress.
            Bbh.CurrentPlayer.MapPositionHuntUid = "Hunt_0002";
            
            // Each checkpoint id must be unique across the queue and is the value saved for
            // resuming; renaming one leaves saves that hold the old id with no match, so InitState
            // empties the queue and starts nothing.
            _StateProgression.Enqueue(new StateContext(new SaveProgressState("CHECKPOINT_FirstHunt")));
            _StateProgression.Enqueue(new StateContext(new SaveProgressState("CHECKPOINT_SecondHunt")));
            _StateProgression.Enqueue(new StateContext(new HuntMapLoadingState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), "Great job on that hunt!",  null)));
            _StateProgression.Enqueue(new StateContext(new HuntMapLoadingState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), "This is our park's map. You can move around by clicking on the glowing hunt icons.",  null)));
            _StateProgression.Enqueue(new StateContext(new ChangeTaskHintState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), "Lets try the next hunt now.")));
            _StateProgression.Enqueue(new StateContext(new ChangeDestinationState("Hunt_0003")));
            // A destination is set before each hunt move so the map points at the target; the
            // force step after the move then starts that hunt.
            _StateProgression.Enqueue(new StateContext(new HuntMapMoveToHuntState("Hunt_0003")));
            _StateProgression.Enqueue(new StateContext(new HuntMapForceHuntState()));
            _StateProgression.Enqueue(new StateContext(new SaveProgressState("CHECKPOINT_ThirdHunt")));
            _StateProgression.Enqueue(new StateContext(new HuntMapLoadingState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), "Great job on that hunt!\nLets try the next hunt now.",  null)));

            _StateProgression.Enqueue( new StateContext( new ChangeTaskHintState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), "Play the third Hunt") ) );
            _StateProgression.Enqueue( new StateContext( new ChangeDestinationState("Hunt_0004") ) );
            _StateProgression.Enqueue( new StateContext( new HuntMapMoveToHuntState("Hunt_0004") ) );
            _StateProgression.Enqueue( new StateContext( new HuntMapForceHuntState() ) );

            // start of the storyline
            _StateProgression.Enqueue(new StateContext(new SaveProgressState("CHECKPOINT_GoToPappys")));

            _StateProgression.Enqueue(new StateContext(new HuntMapLoadingState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), Bbh.Strings.Lookup("ST_RANGERSARAH_PAPPY1"),  null)));
            _StateProgression.Enqueue(new StateContext(new ChangeTaskHintState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), Bbh.Strings.Lookup("ST_RANGERSARAH_PAPPY2"))));
            _StateProgression.Enqueue(new StateContext(new ChangeDestinationState("Hunt_0005")));


            _StateProgression.Enqueue(new StateContext(new HuntMapMoveToHuntState( CharacterType.Ranger01, 
                                                                                   Bbh.Strings.Lookup("TITLE_RANGERSARAH"), 
                                                                                   Bbh.Strings.Lookup("ST_RANGERSARAH_PAPPY3"), 
                                                                                   null, 
                                                                                   "Hunt_0005" 
                                                                                    ) ) );
            _StateProgression.Enqueue(new StateContext(new HuntMapForceHuntState()));

            _StateProgression.Enqueue(new StateContext(new WaitForMinigameState(ActivityType.Minigame_Pappys)));
            _StateProgression.Enqueue(new StateContext(new SetHasHappenedState(OneTimeEvent.HasEverPlayedPappys)));
            // Runs while the queue is being built, not as a queued step, so it acts on the
            // player's value each time the FSM is constructed.
            if ( Bbh.CurrentPlayer.Metrics.GunEquipedSlotB != string.Empty)
            {
                Bbh.CurrentPlayer.Metrics.GunEquipedSlotB = "Pappy's Shotgun";
            }
            _StateProgression.Enqueue(new StateContext(new ChangeDestinationState(string.Empty)));

            // ** Pappys story continues
            _StateProgression.Enqueue(new StateContext(new SaveProgressState("CHECKPOINT_PappyIntro")));

            // The list is reused: it is cleared and refilled, and ToArray hands each step its own
            // array, so later Clear calls do not change messages already queued.
            progressMessages.Clear();
            progressMessages.Add(Bbh.Strings.Lookup("ST_PAPPY_BUCK"));
            progressMessages.Add(Bbh.Strings.Lookup("ST_PAPPY_SHOTGUN1"));

            _StateProgression.Enqueue(new StateContext(new HuntMapLoadingState(CharacterType.Pappy, Bbh.Strings.Lookup("TITLE_PAPPY"), null,  progressMessages.ToArray())));
            _StateProgression.Enqueue(new StateContext(new UnlockWeaponState(GunModel.Shotgun_Economy)));
            _StateProgression.Enqueue(new StateContext(new SaveProgressState("CHECKPOINT_UseShotgun")));
            _StateProgression.Enqueue(new StateContext(new ChangeTaskHintState(CharacterType.Pappy, Bbh.Strings.Lookup("TITLE_PAPPY"), "Use your shotgun")));
            _StateProgression.Enqueue(new StateContext(new ChangeDestinationState("Hunt_0006")));
            _StateProgression.Enqueue(new StateContext(new HuntMapMoveToHuntState( CharacterType.Pappy, 
                                                                                    Bbh.Strings.Lookup("TITLE_PAPPY"), 
                                                                                    "You should go use your shotgun on those darn critters!",
                                                                                    null, 
                                                                                    "Hunt_0006" 
                                                                                    ) ) );
            _StateProgression.Enqueue(new StateContext(new HuntMapForceHuntState()));
            
            // ** End Pappy's storyline
            _StateProgression.Enqueue(new StateContext(new SaveProgressState("CHECKPOINT_HeadSouth")));
            _StateProgression.Enqueue(new StateContext(new ChangeTaskHintState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), Bbh.Strings.Lookup("ST_RANGERSARAH_MBUCK1"))));
            // Area_0002 is unlocked before the move to Hunt_0007 is queued, so the target is
            // reachable when that step waits for it.
            _StateProgression.Enqueue(new StateContext(new UnlockAreaState("Area_0002")));

            _StateProgression.Enqueue(new StateContext(new ChangeDestinationState("Hunt_0007")));
            
            progressMessages.Clear();
            progressMessages.Add(Bbh.Strings.Lookup("ST_RANGERSARAH_SMOKEYMT1"));
            progressMessages.Add(Bbh.Strings.Lookup("ST_RANGERSARAH_MBUCK2"));
            _StateProgression.Enqueue(new StateContext(new HuntMapMoveToHuntState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), null, progressMessages.ToArray(), "Hunt_0007")));
            _StateProgression.Enqueue(new StateContext(new ChangeDestinationState(string.Empty)));
            
            
            _StateProgression.Enqueue(new StateContext(new SaveProgressState("CHECKPOINT_KillBuck")));

            _StateProgression.Enqueue(new StateContext(new ChangeTaskHintState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), Bbh.Strings.Lookup("ST_RANGERSARAH_MBUCK3"))));
            _StateProgression.Enqueue(new StateContext(new Area2TrackBuckState()));

            _StateProgression.Enqueue(new StateContext(new SaveProgressState("CHECKPOINT_CollectMbQuest")));
            _StateProgression.Enqueue(new StateContext(new ChangeTaskHintState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), Bbh.Strings.Lookup("ST_RANGERSARAH_QUEST1"))));
            _StateProgression.Enqueue(new StateContext(new CollectQuestState("Quest_MonsterTracker")));

            _StateProgression.Enqueue(new StateContext(new SaveProgressState("CHECKPOINT_InviteAFriend")));

            _StateProgression.Enqueue(new StateContext(new ChangeTaskHintState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), Bbh.Strings.Lookup("ST_RANGERSARAH_ADDFRIEND"))));

            progressMessages.Clear();
            progressMessages.Add(Bbh.Strings.Lookup("ST_RANGERSARAH_POSTMONSTERBUCK1"));
            progressMessages.Add(Bbh.Strings.Lookup("ST_RANGERSARAH_POSTMONSTERBUCK2"));
            progressMessages.Add(Bbh.Strings.Lookup("ST_RANGERSARAH_POSTMONSTERBUCK3"));
            progressMessages.Add(Bbh.Strings.Lookup("ST_RANGERSARAH_RESET"));
            progressMessages.Add("[0099FF]" + Bbh.Strings.Lookup("ST_RANGERSARAH_ADDFRIEND2"));

            // The waiting flag is set before the popup, and the popup has to close before the step
            // that waits for the opened flag can start.
            _StateProgression.Enqueue(new StateContext(new SetHasHappenedState(OneTimeEvent.WaitingForInviteAFriend)));
            _StateProgression.Enqueue(new StateContext(new HuntMapLoadingState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), null, progressMessages.ToArray())));
            _StateProgression.Enqueue(new StateContext(new ResetHuntMapLoadingFlagState()));
            // Blocks until OpenedInviteAFriend is set through SetHasHappened; this step only polls
            // and never sets it.
            _StateProgression.Enqueue(new StateContext(new WaitForHappenedState(OneTimeEvent.OpenedInviteAFriend)));
            _StateProgression.Enqueue(new StateContext(new ChangeTaskHintState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), string.Empty)));
            _StateProgression.Enqueue(new StateContext(new SaveProgressState("CHECKPOINT_DoMoreQuests")));

            _StateProgression.Enqueue(new StateContext( new HuntMapLoadingState( CharacterType.Ranger01, 
                                                                                Bbh.Strings.Lookup("TITLE_RANGERSARAH"), Bbh.Strings.Lookup("ST_RANGERSARAH_FINISHQUEST1"),  null)));

            _StateProgression.Enqueue(new StateContext(new ChangeTaskHintState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), Bbh.Strings.Lookup("ST_RANGERSARAH_FINISHQUEST2"))));
            // Thresholds are running totals of completed quests in the area: each step waits for
            // one more, with a new hint set in between.
            _StateProgression.Enqueue(new StateContext(new CompleteMoreQuestsState("Area_0002", 2)));
            _StateProgression.Enqueue(new StateContext(new ChangeTaskHintState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), Bbh.Strings.Lookup("ST_RANGERSARAH_FINISHQUEST3"))));
            _StateProgression.Enqueue(new StateContext(new CompleteMoreQuestsState("Area_0002", 3)));
            _StateProgression.Enqueue(new StateContext(new ChangeTaskHintState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), Bbh.Strings.Lookup("ST_RANGERSARAH_FINISHQUEST4"))));
            _StateProgression.Enqueue(new StateContext(new CompleteMoreQuestsState("Area_0002", 4)));

            _StateProgression.Enqueue(new StateContext(new SaveProgressState("CHECKPOINT_GoArea3")));

            _StateProgression.Enqueue(new StateContext(new HuntMapLoadingState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), Bbh.Strings.Lookup("ST_RANGERSARAH_AREACOMPLETE1"), null)));
            _StateProgression.Enqueue(new StateContext(new ChangeDestinationState("Hunt_0025")));
            _StateProgression.Enqueue(new StateContext(new ChangeTaskHintState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), Bbh.Strings.Lookup("ST_RANGERSARAH_SUMTER2"))));
            _StateProgression.Enqueue(new StateContext(new UnlockAreaState("Area_0003")));

            progressMessages.Clear();
            progressMessages.Add(Bbh.Strings.Lookup("ST_RANGERSARAH_SUMTER1"));
            progressMessages.Add(Bbh.Strings.Lookup("ST_RANGERSARAH_ALBINOFOX"));
            progressMessages.Add(Bbh.Strings.Lookup("ST_RANGERSARAH_HINT2"));
            _StateProgression.Enqueue(new StateContext(new HuntMapMoveToHuntState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), null, progressMessages.ToArray(), "Hunt_0025")));
            // The checkpoint comes after the move, so a player who resumes here skips the popup
            // and goes straight to the area hint step.
            _StateProgression.Enqueue(new StateContext(new SaveProgressState("CHECKPOINT_SumterPrimary")));
            _StateProgression.Enqueue(new StateContext(new ChangeDestinationState(string.Empty)));
            _StateProgression.Enqueue(new StateContext(new Area3TaskHintState()));
            
            _StateProgression.Enqueue(new StateContext(new SaveProgressState("CHECKPOINT_SumterDoMore")));
            _StateProgression.Enqueue(new StateContext(new HuntMapLoadingState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), Bbh.Strings.Lookup("ST_RANGERSARAH_FINISHQUEST1"),  null)));
            _StateProgression.Enqueue(new StateContext(new ChangeTaskHintState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), Bbh.Strings.Lookup("ST_RANGERSARAH_FINISHQUEST5"))));
            _StateProgression.Enqueue(new StateContext(new CompleteMoreQuestsState("Area_0003", 2)));
            _StateProgression.Enqueue(new StateContext(new ChangeTaskHintState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), Bbh.Strings.Lookup("ST_RANGERSARAH_FINISHQUEST6"))));
            _StateProgression.Enqueue(new StateContext(new CompleteMoreQuestsState("Area_0003", 3)));
            _StateProgression.Enqueue(new StateContext(new ChangeTaskHintState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), Bbh.Strings.Lookup("ST_RANGERSARAH_FINISHQUEST7"))));
            _StateProgression.Enqueue(new StateContext(new CompleteMoreQuestsState("Area_0003", 4)));
            _StateProgression.Enqueue(new StateContext(new ChangeTaskHintState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), Bbh.Strings.Lookup("ST_RANGERSARAH_FINISHQUEST8"))));
            _StateProgression.Enqueue(new StateContext(new CompleteMoreQuestsState("Area_0003", 5)));

            _StateProgression.Enqueue(new StateContext(new SaveProgressState("CHECKPOINT_GoArea4")));
            _StateProgression.Enqueue(new StateContext(new HuntMapLoadingState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), Bbh.Strings.Lookup("ST_RANGERSARAH_AREACOMPLETE2"), null)));

            _StateProgression.Enqueue(new StateContext(new ChangeDestinationState("Hunt_0022")));
            _StateProgression.Enqueue(new StateContext(new ChangeTaskHintState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), Bbh.Strings.Lookup("ST_RANGERSARAH_POSSUMHOLLER1"))));
            _StateProgression.Enqueue(new StateContext(new UnlockAreaState("Area_0004")));

            progressMessages.Clear();
            progressMessages.Add(Bbh.Strings.Lookup("ST_RANGERSARAH_POSSUMHOLLER2"));
            progressMessages.Add(Bbh.Strings.Lookup("ST_RANGERSARAH_POSSUMHOLLER3"));
            progressMessages.Add(Bbh.Strings.Lookup("ST_RANGERSARAH_HINT3"));
            _StateProgression.Enqueue(new StateContext(new HuntMapMoveToHuntState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), null, progressMessages.ToArray(), "Hunt_0040")));
            _StateProgression.Enqueue(new StateContext(new SaveProgressState("CHECKPOINT_PossumHollerPrimary")));
            _StateProgression.Enqueue(new StateContext(new ChangeDestinationState(string.Empty)));
            _StateProgression.Enqueue(new StateContext(new Area4TaskHintState()));
            
            _StateProgression.Enqueue(new StateContext(new SaveProgressState("CHECKPOINT_PossumHollerDoMore")));
            _StateProgression.Enqueue(new StateContext(new HuntMapLoadingState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), Bbh.Strings.Lookup("ST_RANGERSARAH_FINISHQUEST1"), null)));
            _StateProgression.Enqueue(new StateContext(new ChangeTaskHintState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), Bbh.Strings.Lookup("ST_RANGERSARAH_FINISHQUEST9"))));
            _StateProgression.Enqueue(new StateContext(new CompleteMoreQuestsState("Area_0004", 2)));
            _StateProgression.Enqueue(new StateContext(new ChangeTaskHintState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), Bbh.Strings.Lookup("ST_RANGERSARAH_FINISHQUEST10"))));
            _StateProgression.Enqueue(new StateContext(new CompleteMoreQuestsState("Area_0004", 3)));
            _StateProgression.Enqueue(new StateContext(new ChangeTaskHintState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), Bbh.Strings.Lookup("ST_RANGERSARAH_FINISHQUEST11"))));
            _StateProgression.Enqueue(new StateContext(new CompleteMoreQuestsState("Area_0004", 4)));
            _StateProgression.Enqueue(new StateContext(new ChangeTaskHintState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), Bbh.Strings.Lookup("ST_RANGERSARAH_FINISHQUEST12"))));
            _StateProgression.Enqueue(new StateContext(new CompleteMoreQuestsState("Area_0004", 5)));

            // The tunable defaults to true when missing; false ends the queue after Area_0004 with
            // an end-of-content popup and checkpoint.
            if (!Bbh.GameTunables.TryGetValue<bool>("Area5Unlocked", true))
            {
                _StateProgression.Enqueue(new StateContext(new ChangeTaskHintState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), string.Empty)));

                progressMessages.Clear();
                progressMessages.Add(Bbh.Strings.Lookup("ST_RANGERSARAH_AREACOMPLETE4"));
                progressMessages.Add(Bbh.Strings.Lookup("ST_RANGERSARAH_EndOfContent"));
                _StateProgression.Enqueue(new StateContext(new HuntMapLoadingState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), null, progressMessages.ToArray())));
                _StateProgression.Enqueue(new StateContext(new SaveProgressState("CHECKPOINT_EndContent")));
            }
            else
            {
                // NOTE!
                // "#5" indexing starts after the initial Area_0005 door gets clicked, not after finishing Area4 content.
                // Just stick in another save state between, the load doesn't care
                _StateProgression.Enqueue(new StateContext(new SaveProgressState("CHECKPOINT_EndContent")));
                _StateProgression.Enqueue( new StateContext( new ChangeTaskHintState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), string.Empty) ) );
                _StateProgression.Enqueue(new StateContext(new SaveProgressState("CHECKPOINT_GoArea5")));

                progressMessages.Clear();
                progressMessages.Add(Bbh.Strings.Lookup("ST_RANGERSARAH_AREACOMPLETE4"));
                progressMessages.Add(Bbh.Strings.Lookup("ST_RANGERSARAH_MEETAREA5"));
                _StateProgression.Enqueue(new StateContext(new HuntMapLoadingState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), null, progressMessages.ToArray())));

                _StateProgression.Enqueue(new StateContext(new ChangeDestinationState("Hunt_0054")));
                _StateProgression.Enqueue(new StateContext(new ChangeTaskHintState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), Bbh.Strings.Lookup("ST_RANGERSARAH_MeetMe_Hint_Area5"))));
                _StateProgression.Enqueue(new StateContext(new UnlockAreaState("Area_0005")));

                progressMessages.Clear();
                progressMessages.Add(Bbh.Strings.Lookup("ST_RANGERSARAH_Area5_1"));
                progressMessages.Add(Bbh.Strings.Lookup("ST_RANGERSARAH_Area5_2"));
                _StateProgression.Enqueue(new StateContext(new HuntMapMoveToHuntState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), null, progressMessages.ToArray(), "Hunt_0054")));
                _StateProgression.Enqueue(new StateContext(new SaveProgressState("CHECKPOINT_Area5_Primary")));
                _StateProgression.Enqueue(new StateContext(new ChangeDestinationState(string.Empty)));
                _StateProgression.Enqueue(new StateContext(new Area5TaskHintState()));

                _StateProgression.Enqueue(new StateContext(new SaveProgressState("CHECKPOINT_Area5_DoMore")));
                _StateProgression.Enqueue(new StateContext(new HuntMapLoadingState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), Bbh.Strings.Lookup("ST_RANGERSARAH_FINISHQUEST1"), null)));
                _StateProgression.Enqueue(new StateContext(new ChangeTaskHintState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), Bbh.Strings.Lookup("ST_RANGERSARAH_FinishQuest_4"))));
                _StateProgression.Enqueue(new StateContext(new CompleteMoreQuestsState("Area_0005", 2)));
                _StateProgression.Enqueue(new StateContext(new ChangeTaskHintState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), Bbh.Strings.Lookup("ST_RANGERSARAH_FinishQuest_3"))));
                _StateProgression.Enqueue(new StateContext(new CompleteMoreQuestsState("Area_0005", 3)));
                _StateProgression.Enqueue(new StateContext(new ChangeTaskHintState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), Bbh.Strings.Lookup("ST_RANGERSARAH_FinishQuest_2"))));
                _StateProgression.Enqueue(new StateContext(new CompleteMoreQuestsState("Area_0005", 4)));
                _StateProgression.Enqueue(new StateContext(new ChangeTaskHintState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), Bbh.Strings.Lookup("ST_RANGERSARAH_FinishQuest_1"))));
                _StateProgression.Enqueue(new StateContext(new CompleteMoreQuestsState("Area_0005", 5)));
                progressMessages.Clear();
                progressMessages.Add(Bbh.Strings.Lookup("ST_RANGERSARAH_Finished_Area5"));
                progressMessages.Add(Bbh.Strings.Lookup("ST_RANGERSARAH_EndOfContent"));
                _StateProgression.Enqueue(new StateContext(new HuntMapLoadingState(CharacterType.Ranger01, Bbh.Strings.Lookup("TITLE_RANGERSARAH"), null, progressMessages.ToArray())));


                // Last step in this branch; entering it saves, and then SwapStateNext finds an
                // empty queue.
                _StateProgression.Enqueue(new StateContext(new SaveProgressState("CHECKPOINT_EndContent_Area5")));
            }
        }

        /// <summary>
        /// Only writes the saved id; the running step does not move, and the value takes effect
        /// when InitState next reads it.
        /// </summary>
        public void SetCurrentProgressionStep(string step)
        {
            PlayerProgress.LastCompletedStep = step;
        }

        // ----------------
        // One Time Events
        // ----------------
        public bool HasEverHappened(OneTimeEvent thisEvent)
        {
            // The key is the enum member's name: OneTimeEvent.ShotgunHint reads "ShotgunHint", and
            // a missing key returns false.
            return PlayerProgress.GetValue("" + thisEvent, false);
        }

        /// <summary>
        /// Stored as true under the member's name and never reset in this class, so HasEverHappened
        /// stays true from then on.
        /// </summary>
        public void SetHasHappened(OneTimeEvent thisEvent)
        {
            PlayerProgress.SetValue("" + thisEvent, true);
        }


        // -------------------
        // Reoccuring Events
        // -------------------
        public double WhenWasLastReoccuring(ReoccuringEvent thisEvent)
        {
            // Returns the timestamp saved under the member's name, or 0 when none was saved.
            return PlayerProgress.GetValue("" + thisEvent, 0);
        }

        public void SetLastReoccuring(ReoccuringEvent thisEvent)
        {
            // Uses the latest server timestamp, so stored times come from the server clock rather
            // than the device clock.
            PlayerProgress.SetValue("" + thisEvent, Bbh.Server.GetMostRecentServerTimestamp());
        }


        // ----------------------
        // Current Objective
        // ----------------------
        public string GetCurrentTaskText()
        {
            // Null before any step has set it, and string.Empty after a step clears it.
            return _TaskText;
        }

        public string GetCurrentTaskDestination()
        {
            return _HuntDestination;
        }

        /// <summary>
        /// Counts only consecutive losses on the same hunt, as tracked by TrackingState.
        /// </summary>
        public int GetSequentialFails()
        {
            return _SequentialLosses;
        }
        // ------------------

        public override void Destroy()
        {
            // Clearing the static id map lets a later instance register the same checkpoint ids
            // without tripping the duplicate-id assert.
            _StateProgression.Clear();
            ProgressionStepState._UniqueStateIds.Clear();

            // The stats FSM is destroyed before the base Destroy, so its handlers stop together
            // with this FSM.
            _StatsFsm.DestroySafe();
            
            base.Destroy();
        }

        public bool WaitOnHuntScreenLoaded()
        {
            var bBlocked = false;
            // False when no progression step is current, for example while still in InitState, so
            // the hunt screen carries on.
            var currentState = GetCurrentState<ProgressionStepState>();
            if (null != currentState)
            {
                bBlocked = currentState.WaitOnHuntScreenLoaded();
            }

            return bBlocked;
        }

        public bool WaitOnHuntSelected(string activeHunt)
        {
            var bBlocked = false;
            // Same forwarding for hunt moves; each step decides from the uid whether the move is
            // blocked.
            var currentState = GetCurrentState<ProgressionStepState>();
            if ( null != currentState )
            {
                bBlocked = currentState.WaitOnHuntMovedTo(activeHunt);
            }

            return bBlocked;
        }


        // --------------
        // Utility functions
        // -------------
        public int GetTotalJugsEarned()
        {
            // Totals are kept up to date by CurrencyHandler and read straight from the saved
            // dictionary.
            return PlayerProgress.TotalJugsEverEarned;
        }

        public int GetTotalCashEarned()
        {
            return PlayerProgress.TotalCashEverEarned;
        }

        public int GetTotalHuntsCompleted()
        {
            return PlayerProgress.TotalHuntsCompleted;
        }

        public int GetTotalHuntsLost()
        {
            return PlayerProgress.TotalHuntsLost;
        }

        public int GetTotalNumberFriendInvites()
        {
            return PlayerProgress.TotalNumberOfFriendInvitesSent;
        }

        public float GetTotalAmountOfRealMoneyEverSpent()
        {
            return PlayerProgress.TotalRealMoneyEverSpent;
        }

        public void AddPurchaseToRealMoneyEverSpent(float cashSpent)
        {
            // Adds onto the saved float total; nothing here checks the sign of the amount.
            PlayerProgress.TotalRealMoneyEverSpent += cashSpent;
        }

        public void IncreaseTotalNumberFriendInvites()
        {
            // Increments the saved invite counter by one for each call.
            PlayerProgress.TotalNumberOfFriendInvitesSent++;
        }

		public int GetCountFor_DiscountOffer()
		{
			return PlayerProgress.HuntsUntil_DiscountOffer;
		}

		/// <summary>
		/// Decrements with no lower bound. Example: after ResetCount_DiscountOffer with the default
		/// 10, ten updates bring it to 0 and an eleventh to -1.
		/// </summary>
		public void UpdateCount_DiscountOffer()
		{
			var count = GetCountFor_DiscountOffer();
			PlayerProgress.HuntsUntil_DiscountOffer = (count - 1);
		}

		public void ResetCount_DiscountOffer()
		{
		    // Reads the tunable key as spelled, defaulting to 10, and writes it into the saved
		    // counter.
		    PlayerProgress.HuntsUntil_DiscountOffer = Bbh.GameTunables.GetValue("NumbrOfHuntsUntilNxtAd", 10);
		}

		public int GetCountFor_AskForLocalNotifications()
		{
			return PlayerProgress.HuntsUntil_LocalNotifications;
		}

		public int GetCountFor_AskForEmail()
		{
			return PlayerProgress.HuntsUntil_AskForEmail;
		}

		public void UpdateCount_AskForEmail()
		{
			var count = GetCountFor_AskForEmail();
			// Same unbounded decrement as the discount counter; reset sets it back to the tunable
			// value.
			PlayerProgress.HuntsUntil_AskForEmail = (count - 1);
		}

		public void UpdateCount_AskForLocalNotifications()
		{
			var count = GetCountFor_AskForLocalNotifications();
			PlayerProgress.HuntsUntil_LocalNotifications = (count - 1);
		}

		public void ResetCount_LocalNotifications()
		{
		    // Defaults to 7 when the tunable is missing.
		    PlayerProgress.HuntsUntil_LocalNotifications = Bbh.GameTunables.GetValue("NumbrOfHuntsUntilLocalNotifications", 7);
		}

		public void ResetCount_AskForEmail()
		{
		    // The tunable key matches the saved key here, defaulting to 12.
		    PlayerProgress.HuntsUntil_AskForEmail = Bbh.GameTunables.GetValue("HuntsUntil_AskForEmail", 12);
		}

		public int GetCountFor_ItemOffer()
		{
			return PlayerProgress.HuntsUntil_ItemOffer;
		}

		public void UpdateCount_ItemOffer()
		{
			var count = GetCountFor_ItemOffer();
			// Decrements once per call; ResetCount_ItemOffer sets it back to the tunable, default
			// 2.
			PlayerProgress.HuntsUntil_ItemOffer = (count - 1);
		}

		public void ResetCount_ItemOffer()
		{
		    PlayerProgress.HuntsUntil_ItemOffer = Bbh.GameTunables.GetValue("HuntsUntil_ItemOffer", 2);
		}

        public int GetNumberOfPowersUsedInHunt()
        {
            return PlayerProgress.NumberPowerUpsUsedHunt;
        }

        public void IncrementPowerupUsed()
        {
            // Stores the size of the current hunt's power-up list rather than adding one, so
            // repeated calls in the same hunt give the list length.
            var count = Bbh.CurrentPlayer.Powerups_MoveToCurrentHunt.Count;
            PlayerProgress.NumberPowerUpsUsedHunt = count;
        }

        // --------------------

        public class StatsTrackerFsm : LgPersistentFsm
        {
            /// <summary>
            /// Back-reference used to update the outer FSM's loss counter.
            /// </summary>
            private BbhPlayerProgressionFsm _ProgressionFsm;
            /// <summary>
            /// Cheats menu instance, or null when closed; ListenForKeys toggles it.
            /// </summary>
            private BbhCheatsMenuFsm _CheatsFsm;

            public StatsTrackerFsm(BbhPlayerProgressionFsm progressionFsm) : base(null)
            {
                _ProgressionFsm = progressionFsm;
                // Starts tracking as soon as it is built, so the handlers are active for the whole
                // life of the progression FSM.
                SwapState(new TrackingState());
            }

            public class TrackingState : LgFsmState<StatsTrackerFsm>
            {
                /// <summary>
                /// Uid of the last hunt seen; a different uid restarts the loss run.
                /// </summary>
                private string _LastHuntUid;
                
                public TrackingState()
                {

                }

                protected override void EnterState()
                {
                    base.EnterState();

                    AddMessageHandler<BbhFsmMessages.Server.CurrencyModifyResponse>(CurrencyHandler);
                    AddMessageHandler<BbhFsmMessages.HuntResults.HuntResultCompleted>(HuntCompleted);
                    AddMessageHandler<LgFacebookManager.LgFacebookManagerMessages.InviteFriendDialogResult>(FriendDialogHandler);

                    SetFrameUpdateHandler(ListenForKeys);

                    // Entering tracking starts the loss run at zero.
                    parentFsm._ProgressionFsm._SequentialLosses = 0;
                }

                private void FriendDialogHandler(LgFacebookManager.LgFacebookManagerMessages.InviteFriendDialogResult obj)
                {
                    // Reports how many friends were invited in this dialog as a metric property,
                    // then tracks the event.
                    var friendCount = obj.InvitedIds.Count;
                    Bbh.Metrics.AddProperty("NumberFriendsAdded", friendCount);
                    Bbh.Metrics.TrackEvent("FinishedInvitingFriends");
                }

                private void ListenForKeys()
                {
                    // Only dev users or editor runs can toggle the menu.
                    if ( Bbh.bIsDevUser || IsEditor() )
                    {
                        // On an iOS or Android build outside the editor, a four-finger touch whose
                        // fourth touch has just begun toggles the menu; in the editor or on other
                        // platforms, releasing the back-quote key does.
                        if ((IsIos() || IsAndroid()) && !IsEditor())
                        {
                            if (Input.touchCount == 4)
                            {
                                if (Input.GetTouch(3).phase == TouchPhase.Began)
                                {
                                    // A destroyed menu counts as closed, so the next toggle opens
                                    // a new one instead of destroying it again.
                                    if (null == parentFsm._CheatsFsm || parentFsm._CheatsFsm.WasDestroyed())
                                    {
                                        parentFsm._CheatsFsm = new BbhCheatsMenuFsm();
                                    }
                                    else
                                    {
                                        parentFsm._CheatsFsm.DestroySafe();
                                        parentFsm._CheatsFsm = null;
                                    }
                                }
                            }
                        }
                        else if (Input.GetKeyUp(KeyCode.BackQuote))
                        {
                            if (null == parentFsm._CheatsFsm || parentFsm._CheatsFsm.WasDestroyed())
                            {
                                parentFsm._CheatsFsm = new BbhCheatsMenuFsm();
                            }
                            else
                            {
							    parentFsm._CheatsFsm.DestroySafe();
                                parentFsm._CheatsFsm = null;
                            }
                        }
                    }
                }

                private void HuntCompleted(BbhFsmMessages.HuntResults.HuntResultCompleted obj)
                {
                    // A win adds to the completed total and a loss to the lost total; both add to
                    // the played count below.
                    if (obj.Success)
                    {
                        LogError("Player Won");
                        PlayerProgress.TotalHuntsCompleted++;
                    }
                    else
                    {
                        LogError("Player Failed");
                        PlayerProgress.TotalHuntsLost++;
                    }

                    Bbh.CurrentPlayer.Metrics.TotalHuntsPlayed++;
                    this.MetricsManager.UserMetrics_Set("HuntTotalCompleted", Bbh.CurrentPlayer.Metrics.TotalHuntsPlayed);
                    Bbh.Metrics.IncrementMetaUserProperty("HuntTotalCompleted", 1);

                    // Leaderboard statistics are sent only when reporting is enabled; they use the
                    // player's running totals and best score.
                    if ( Bbh.LeaderboardReportingEnabled )
                    {
                        LgPlayfab.ILgPlayfabManager.PlayfabManager.UpdateLeaderboardStatistic(Bbh.LeaderboardId_StarsEarned, Bbh.CurrentPlayer.Metrics.TotalNumberOfStarsCollected);
                        LgPlayfab.ILgPlayfabManager.PlayfabManager.UpdateLeaderboardStatistic(Bbh.LeaderboardId_HuntsPlayed, Bbh.CurrentPlayer.Metrics.TotalHuntsPlayed);
                        LgPlayfab.ILgPlayfabManager.PlayfabManager.UpdateLeaderboardStatistic(Bbh.LeaderboardId_HuntScore, Bbh.CurrentPlayer.Metrics.BestHuntScore);
                    }

                    // Example: with both tunables missing, flag starts false and nothing is
                    // reported. With hunt-complete reporting on and the safari-only default left
                    // true, the report goes out only while safari mode is active.
                    bool flag = Bbh.GameTunables.GetValue("EnableReporting_HuntComplete", false);
                    bool bOnlySafari = Bbh.GameTunables.GetValue("EnableReporting_OnlySafariHuntComplete", true);
                    if (bOnlySafari && null == Bbh.SafariModeFsm)
                    {
                        // only report these for safari mode
                        flag = false;
                    }
                    if (flag)
                    {
                        Bbh.Metrics.AddProperty("WasSafari", null != Bbh.SafariModeFsm);
                        Bbh.Metrics.AddProperty("HuntBeatPrimary", Bbh.CurrentHunt.HuntInstanceFsm.IsPrimaryObjectiveComplete());
                        Bbh.Metrics.AddProperty("HuntBeatSecondary", Bbh.CurrentHunt.HuntInstanceFsm.IsSecondaryObjectiveComplete());
                        Bbh.Metrics.AddProperty("HuntBeatDoublePerfect", Bbh.CurrentHunt.bDoublePerfect);
                        Bbh.Metrics.AddProperty("HuntId", Bbh.CurrentHunt.HuntInfo.UniqueId);
                        Bbh.Metrics.AddProperty("HuntSequentialFails", Bbh.PlayerProgression.GetSequentialFails());
                        Bbh.Metrics.AddProperty("HuntTotalCompleted", Bbh.PlayerProgression.GetTotalHuntsCompleted());
                        Bbh.Metrics.AddProperty("TotalNumberOfHuntsLost", Bbh.PlayerProgression.GetTotalHuntsLost());
                        Bbh.Metrics.AddProperty("NumberOfPowerUpsUsedInHunt", Bbh.PlayerProgression.GetNumberOfPowersUsedInHunt());
                        Bbh.Metrics.AddProperty("AmountSpentOnPowerups", Bbh.CurrentHunt.PowerupCosts);
                        // Each power-up in the current hunt adds its own true property, keyed by
                        // its uid.
                        for (var i = 0; i < Bbh.CurrentPlayer.Powerups_MoveToCurrentHunt.Count; ++i)
                        {
                            Bbh.Metrics.AddProperty(Bbh.CurrentPlayer.Powerups_MoveToCurrentHunt[i].UniqueId, true);
                        }

                        Bbh.Metrics.AddProperty("Score", Bbh.CurrentHunt.TotalScore);
                        Bbh.Metrics.TrackEvent("HuntComplete");
                    }

                    // With the defaults 40 and 15, an archive is requested when the completed
                    // total is 45, 60, 75 and so on; 30 is skipped because it is not above 40. The
                    // save is serialized and compressed before it is sent.
                    if ( PlayerProgress.TotalHuntsCompleted > Bbh.GameTunables.GetValue("HuntsBeforeArchive", 40) && PlayerProgress.TotalHuntsCompleted % Bbh.GameTunables.GetValue("HuntsPerArchive", 15) == 0 && Bbh.GameTunables.GetValue("ArchiveSavesEnabled", true) )
                    {
                        LogError("Requesting server archive of game");

                        var savedGameString = PlayerData.AccountData.Serialize();
                        LgCompressor.CompressString(savedGameString, out savedGameString);

                        Bbh.Server.ArchiveSave(parentFsm.InstanceId, savedGameString);
                    }

                    // The run resets before this result is counted when the hunt changes, so
                    // losses add up on one hunt only.
                    if (_LastHuntUid != obj.HuntInfo.UniqueId)
                    {
                        _LastHuntUid = obj.HuntInfo.UniqueId;
                        parentFsm._ProgressionFsm._SequentialLosses = 0;
                    }

                    if (obj.Success)
                    {
                        parentFsm._ProgressionFsm._SequentialLosses = 0;
                    }
                    else
                    {
                        parentFsm._ProgressionFsm._SequentialLosses++;
                        // Example: three losses in a row on one hunt give 1, 2, 3, and the third
                        // queues a hint; each further loss there queues another. The hunt's own
                        // hint comes first, and an empty random hint queues nothing.
                        if (parentFsm._ProgressionFsm._SequentialLosses > 2)
                        {
                            if ( !string.IsNullOrEmpty( obj.HuntInfo.HuntHint ))
                            {
                                Bbh.CharacterMessages.AddMessage(Bbh.Strings.Lookup("TITLE_RANGERSARAH"), obj.HuntInfo.HuntHint, CharacterType.Ranger01);
                            }
                            else
                            {
                                var randomHint = HintsData.GetRandomHuntHint();
                                if ( !string.IsNullOrEmpty( randomHint ))
                                {
                                    Bbh.CharacterMessages.AddMessage(Bbh.Strings.Lookup("TITLE_RANGERSARAH"), randomHint, CharacterType.Ranger01); 
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// Positive changes add to the earned totals; zero or negative ones subtract, so -5
                /// adds 5 to spent and 0 adds nothing.
                /// </summary>
                private void CurrencyHandler(BbhFsmMessages.Server.CurrencyModifyResponse m)
                {
                    if (m.JugsChanged > 0)
                    {
                        PlayerProgress.TotalJugsEverEarned += m.JugsChanged;
                    }
                    else
                    {
                        PlayerProgress.TotalJugsEverSpent -= m.JugsChanged;
                    }

                    if (m.CashChanged > 0)
                    {
                        PlayerProgress.TotalCashEverEarned += m.CashChanged;
                    }
                    else
                    {
                        PlayerProgress.TotalCashEverSpent -= m.CashChanged;
                    }
                }
            }
        }
    }
}
