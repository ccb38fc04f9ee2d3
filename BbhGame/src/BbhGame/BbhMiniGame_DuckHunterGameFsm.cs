/*
 * Runs a duck-shooting minigame as a chain of states that share data through fields on this
 * machine. The constructor enters InitState, which looks up scene objects by UID, collects the
 * duck spawn and finish points, and moves straight on to waiting for a StartIntro message. The
 * intro state holds for a few seconds, switches from the intro scene to the game scene, and waits
 * for the dog animation to end before it waits for MiniGameStart. PlayState sends ducks from the
 * target pool in waves and flies each in a straight line until it escapes or is removed. Once the
 * minigame clock runs out and no ducks remain, it broadcasts MiniGameEnd, waits for
 * MinigameComplete and then destroys itself.
 */
using System.Collections.Generic;
using BelviMex;
using BelviMex.CoreClasses;
using UnityEngine;

namespace BbhGame
{
    /// <summary>
    /// Instances come only from Create, because the constructor is private. Outside code talks to
    /// the machine through the broadcast messages the states listen for, and through AddTierCount
    /// and RemoveTargetObjectFromSpawnedList.
    /// </summary>
    public class BbhMiniGame_DuckHunterGameFsm : LgFsm
    {
        #region ::(ÇÇ) Members ::
        //
        //  Field Members
        //
        //  Private Members:
        private string _MiniGameBundleName = null;

        /// <summary>
        /// Counts calls to AddTierCount since the last reset. PlayState reads it when it starts a
        /// wave and resets it to zero when it widens the wave size or when any duck reaches its
        /// finishing point.
        /// </summary>
        private int TierCounter = 0;
        private GameObject _MinigameEnvironment = null;
        private GameObject _PlayerAvatar = null;
        private GameObject _PlayerContainer = null;
        private GameObject _TargetObject = null;
        private GameObject _TargetHitEffect = null;
        private Camera _MinigameCamera = null;
        private GameObject _DuckHunt_IntroCamera_Position = null;
        private GameObject _DuckHunt_PlayingCamera_Position = null;
        private GameObject _DuckHunt_Dog_Object = null;
        private GameObject _DuckHunt_DuckObject = null;
        private GameObject _IntroScene = null;
        private GameObject _GameScene = null;
        private float _MoveAttenuation = 0;
        private float _StartAttenuation = 0;

        /// <summary>
        /// Destroy destroys every non-null entry in this list and then clears it.
        /// </summary>
        private List<GameObject> _DestroyList = new List<GameObject>();
        private string _Dog_CurrentAnimName = string.Empty;
        private Dictionary<string, string> _AssetsToInstantiate_Dict = new Dictionary<string, string>();
        private float _MiniGameMaxTime = 30.0f;

        /// <summary>
        /// Spawn and finish transforms are filled once in InitState from the children of two scene
        /// containers. SpawnInNewDuck picks from them by random index, so both containers need at
        /// least one child.
        /// </summary>
        private List<GameObject> _TargetLocationContainer = new List<GameObject>();
        private List<GameObject> _DestroyedTargets = new List<GameObject>();
        private List<Transform> _DuckSpawningLocations = new List<Transform>();
        private List<Transform> _DuckFinishingLocations = new List<Transform>();
        /// <summary>
        /// Holds the ducks now in flight. PlayState starts a new wave only when this list is empty,
        /// and it ends the game only when the list is empty after time runs out.
        /// </summary>
        private List<DuckObject> spawnedTargetVariables = new List<DuckObject>();

        /// <summary>
        /// Per-duck flight data. The duck is placed with a linear lerp from _DuckOriginalPosition
        /// to _DuckFinalPosition, using _DuckFlyTimer / _DuckSpeed as t. A larger _DuckSpeed
        /// therefore gives a slower flight. DuckQuackTimeLimit is the fly-timer value at which the
        /// next quack plays.
        /// </summary>
        private class DuckObject
        {
            public GameObject _DuckObject = null;
            public Vector3 _DuckFinalPosition = Vector3.zero;
            public Vector3 _DuckOriginalPosition = Vector3.zero;
            public float _DuckSpeed = 0;
            public float _DuckFlyTimer = 0.0f;
            public float DuckQuackTimeLimit = 0.0f;
            public int numberOfTurns = 0;
            public int turnCounter = 0;
            public float BezierTimer = 0.0f;
            public float BezierTimeLength = 0.0f;
            public Vector3 bezeirOrginLocation = Vector3.zero;
            public Vector3 bezeirControlPoint = Vector3.zero;
            public Vector3 bezeirEndLocation = Vector3.zero;
        }

        #endregion // Members

        #region ::(ÇÇ) Create ::

        /// <summary>
        /// Constructing the machine enters InitState at once, so scene lookups happen as soon as
        /// Create is called.
        /// </summary>
        private BbhMiniGame_DuckHunterGameFsm ()
        {
            SwapState(new InitState());
        }

        #endregion // Create

        #region ::(ÇÇ) Public Methods ::

        public static BbhMiniGame_DuckHunterGameFsm Create()
        {
            return new BbhMiniGame_DuckHunterGameFsm();
        }


        public void PlayTargetHitSfx()
        {
            Bbh.SoundPlayer.BellDingAudio();
        }

        
        public void AddTierCount()
        {
            TierCounter++;
        }

        /// <summary>
        /// Removes only the first entry whose pooled object matches, then stops. An object that is
        /// not in flight leaves the list unchanged. The object is not returned to the pool here.
        /// </summary>
        public void RemoveTargetObjectFromSpawnedList(GameObject targetObject)
        {
            for (int i = 0; i < spawnedTargetVariables.Count; i++)
            {
                if (targetObject == spawnedTargetVariables[i]._DuckObject)
                {
                    spawnedTargetVariables.RemoveAt(i);
                    return;
                }
            }
        }
        

        /// <summary>
        /// Runs the base teardown first, then destroys the tracked objects, notifies the asset
        /// manager, and broadcasts ScreenClosed under this machine's default name.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            for (int i = 0; i < _DestroyList.Count; ++i)
            {
                if (_DestroyList[i] != null)
                {
                    Object.Destroy(_DestroyList[i]);
                }

            }
            _DestroyList.Clear();
            AssetManager.NotifyAssetsDeleted();


            BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(GetDefaultName<BbhMiniGame_DuckHunterGameFsm>(), false), false);
        }

        #endregion // Public Methods

        private class BaseState : LgFsmState<BbhMiniGame_DuckHunterGameFsm>
        {
            #region ::(ÇÇ) Protected Methods ::
            /// <summary>
            /// Moves a fixed fraction of the remaining gap on each call, which gives an ease-out
            /// approach. _StartAttenuation grows by deltaTime on each call, clamped to 0.01–1, so
            /// the step starts small and builds up. For example, with _MoveAttenuation 0.04 and
            /// _StartAttenuation 0.5, the step is 0.02 of the gap. The factor never drops below
            /// 0.01, so each call makes some progress.
            /// </summary>
            protected Vector3 MovePlayerOverTime(Vector3 startPos, Vector3 targetPos)
            {

                Vector3 pos = startPos;

                // The += inside the argument updates the field first, and the clamped result is
                // then written back over it.
                parentFsm._StartAttenuation = LgMath.Clamp(parentFsm._StartAttenuation += Time.deltaTime, 0.01f, 1.0f);
                pos += (targetPos - startPos) * Mathf.Max(parentFsm._MoveAttenuation * parentFsm._StartAttenuation, 0.01f);
                return pos;
            }
            #endregion // Protected Methods

        }

        private class InitState : BaseState
        {
            #region ::(ÇÇ) Base Overloads ::
            /// <summary>
            /// The lookups must finish before the swap, because IntroState.EnterState reads the
            /// intro camera position and the player container that are set here.
            /// </summary>
            protected override void EnterState()
            {
                SetObjectsWithUID();
                SwapState(new WaitFor_IntroState());
            }

            #endregion // Base Overloads

            #region ::(ÇÇ) Private Methods ::
            /// <summary>
            /// Each foreach over a transform walks only its direct children. A missing UID object
            /// would throw here, during construction.
            /// </summary>
            private void SetObjectsWithUID()
            {
                //Sets all objects in th scene

                parentFsm._GameScene = AssetManager.FindGameObjectByUID((int)BbhScene.ObjectUIDs.MINIGAME_DUCKHUT_GAME_OBJECT);
                parentFsm._IntroScene = AssetManager.FindGameObjectByUID((int)BbhScene.ObjectUIDs.MINIGAME_DUCKHUNT_INTRO_OBJECT);
                parentFsm._DuckHunt_IntroCamera_Position = AssetManager.FindGameObjectByUID((int)BbhScene.ObjectUIDs.DUCKHUNT_INTRO_CAMERA_POSITION_OBJECT);
                parentFsm._DuckHunt_PlayingCamera_Position = AssetManager.FindGameObjectByUID((int)BbhScene.ObjectUIDs.DUCKHUNT_PLAYING_CAMERA_POSITION_OBJECT);
                

                GameObject duckFinishingLocationsContainer = AssetManager.FindGameObjectByUID((int)BbhScene.ObjectUIDs.DUCKHUNT_DUCK_FINISHING_LOCATIONS);
                foreach(Transform finishingLocationObject in duckFinishingLocationsContainer.transform)
                {
                    parentFsm._DuckFinishingLocations.Add(finishingLocationObject);
                }

                GameObject duckSpawnLocationsContainer = AssetManager.FindGameObjectByUID((int)BbhScene.ObjectUIDs.DUCKHUNT_DUCK_SPAWN_LOCATIONS);
                foreach (Transform spawnLocationObject in duckSpawnLocationsContainer.transform)
                {
                    parentFsm._DuckSpawningLocations.Add(spawnLocationObject);
                }

                // The game scene stays hidden until the intro timer runs out, and IntroState turns
                // it on at that point.
                parentFsm._GameScene.SetActive(false);
                parentFsm._DuckHunt_Dog_Object = AssetManager.FindGameObjectByUID((int)BbhScene.ObjectUIDs.DUCKHUNT_DOG);
                parentFsm._PlayerContainer = Bbh.MiniGameModeFsm.Get_PlayerContainer();
            }
            #endregion // Private Methods
        }


        private class WaitFor_IntroState : BaseState
        {
            #region ::(ÇÇ) Base Overloads ::
            /// <summary>
            /// Nothing happens in this state until a StartIntro message arrives.
            /// </summary>
            protected override void EnterState()
            {
                AddMessageHandler<BbhFsmMessages.Minigame.StartIntro>(StartIntro);
            }


            #endregion // Base Overloads

            #region ::(ÇÇ) Private Methods ::

            private void StartIntro(BbhFsmMessages.Minigame.StartIntro m)
            {
                SwapState(new IntroState());
            }

            #endregion // Private Methods
        }


        private class IntroState : BaseState
        {

            private float movePlayerLerpTimeLength = 2.0f;
            Vector3 oldPosition = Vector3.zero;
            float movePlayerLerpTimer = 0.0f;
            float introOpeningTime = 5.0f;
            bool movePlayerToStartingPosition = false;
            bool StartedDogAnimationIntro = false;
            float openingTimer = 0.0f;
            bool dogPlayedFirstAudio = false;
            bool dogPlayedTwoAudio = false;
            bool dogPlayedThreeAudio = false;
            float dogBarkTimer = 0.0f;

            #region ::(ÇÇ) Base Overloads ::

            /// <summary>
            /// Places the player container at the intro camera point and resets _StartAttenuation,
            /// so that any movement easing starts again from its minimum.
            /// </summary>
            protected override void EnterState()
            {

                base.EnterState();
                parentFsm._MoveAttenuation = 0.04f;
                oldPosition = parentFsm._DuckHunt_IntroCamera_Position.transform.position;
                parentFsm._PlayerContainer.transform.position = oldPosition;
                parentFsm._StartAttenuation = 0;
                Bbh.SoundPlayer.DuckHuntBonusAudio();
           }

            /// <summary>
            /// Runs in three phases across frames. First it counts up openingTimer to
            /// introOpeningTime, which is 5 seconds. On the frame after that, it swaps the scenes,
            /// snaps the camera and starts the dog animation. From then on it runs only the dog
            /// timing in StartDogAnimationIntro.
            /// </summary>
            protected override void FrameUpdate()
            {

                if (!StartedDogAnimationIntro)
                 {
                     if (movePlayerToStartingPosition)
                     {
 
                         parentFsm._GameScene.SetActive(true);
                         parentFsm._IntroScene.SetActive(false);
                         SetCameraToStartingPosition();
                     }
                     else
                     {
                         openingTimer += Time.deltaTime;
                     }
 
                     // The flag set here takes effect on the next frame, so the scene swap happens
                     // one frame after the 5-second mark.
                     if (openingTimer >= introOpeningTime)
                     {
                         openingTimer = 0;
                         movePlayerToStartingPosition = true;
                     }
                 }
                 else
                 {
                     StartDogAnimationIntro();
                 }

            }

            #endregion // Base Overloads

            #region ::(ÇÇ) Private Methods ::
            /// <summary>
            /// Sets StartedDogAnimationIntro, so this runs only once. It also records the clip
            /// name, which StartDogAnimationIntro polls to detect the end of the animation.
            /// </summary>
            void SetCameraToStartingPosition()
            {
                oldPosition = parentFsm._PlayerContainer.transform.position;
                parentFsm._PlayerContainer.transform.position = parentFsm._DuckHunt_PlayingCamera_Position.transform.position;
                StartedDogAnimationIntro = true;
                AnimationManager.PlayCrossfadeAnimation(parentFsm._DuckHunt_Dog_Object, BbhMiniGameAnimBank.Animations.DuckHunt_DogStartAnimation, 0.5f);
                parentFsm._Dog_CurrentAnimName = BbhMiniGameAnimBank.Animations.DuckHunt_DogStartAnimation.clip.name;
            }
        


            /// <summary>
            /// Each bark has its own flag, so it fires once when dogBarkTimer passes 1.0, 1.5 and
            /// 2.2 seconds. If the animation ends before 2.2 seconds, the state is left and the
            /// later barks never play.
            /// </summary>
            private void StartDogAnimationIntro()
            {
                dogBarkTimer += Time.deltaTime;

                if (dogBarkTimer >= 1.0f && !dogPlayedFirstAudio)
                {
                    dogPlayedFirstAudio = true;
                    Bbh.SoundPlayer.LargeDogBarking();
                }
                if (dogBarkTimer >= 1.5f && !dogPlayedTwoAudio)
                {
                    dogPlayedTwoAudio = true;
                    Bbh.SoundPlayer.LargeDogBarking();
                }
                if (dogBarkTimer >= 2.2f && !dogPlayedThreeAudio)
                {
                    dogPlayedThreeAudio = true;
                    Bbh.SoundPlayer.LargeDogBarking();
                }

                // IsPlaying is checked every frame. The state is left on the first frame the
                // recorded clip is not playing.
                if (!parentFsm._DuckHunt_Dog_Object.GetComponent<Animation>().IsPlaying(parentFsm._Dog_CurrentAnimName))
                {
                    SwapState(new WaitFor_PlayState());
                }
            }

            /// <summary>
            /// IntroFinished is sent from ExitState, so it goes out whenever this state is swapped
            /// out.
            /// </summary>
            protected override void ExitState()
            {
                BroadcastMessage(BbhFsmMessages.Minigame.IntroFinished.Create());
            }


            #endregion // Private Methods



        }
        private class WaitFor_PlayState : BaseState
        {
            #region ::(ÇÇ) Base Overloads ::
            /// <summary>
            /// Waits for an outside MiniGameStart message before play begins.
            /// </summary>
            protected override void EnterState()
            {
                AddMessageHandler<BbhFsmMessages.Minigame.MiniGameStart>(MiniGameStart);
            }


            #endregion // Base Overloads

            #region ::(ÇÇ) Private Methods ::

            private void MiniGameStart(BbhFsmMessages.Minigame.MiniGameStart m)
            {
                SwapState(new PlayState());
            }



            #endregion // Private Methods
        }

        private class PlayState : BaseState
        {
            #region ::(ÇÇ) Base Overloads ::

            Vector3 oldPosition;
            Vector3 newPosition;
            bool playerMovingBetweenTiers = false;


            /// <summary>
            /// Halves the move attenuation used in the intro, so any MovePlayerOverTime call takes
            /// smaller steps, and announces the start with a broadcast.
            /// </summary>
            protected override void EnterState()
            {
                parentFsm._MoveAttenuation = 0.02f;
                BroadcastMessage(BbhFsmMessages.Minigame.MiniGameStart.Create());
                Bbh.SoundPlayer.LargeDogBarking();


               
            }
            int currentCameraState = 0;

            float movePlayerLerpTimer = 0.0f;
            float movePlayerLerpTimeLength = 2.0f;
            int maxNumberOfDucksToSpawnAtOnce = 5;
            float _TimeElapsed = 0;

            float spawnTimer = 0.0f;
            float randomSpawnTimer = 1.0f;

            int randSpawnMax = 4;
            int randSpawnMin = 1;
            
            /// <summary>
            /// Time and its limit come from Bbh.CurrentMinigame, not from this state. After the
            /// limit, no new waves start, but ducks already in flight keep moving until each one
            /// finishes or is removed. Only then does Leave run.
            /// </summary>
            protected override void FrameUpdate()
            {
                base.FrameUpdate();


                _TimeElapsed = Bbh.CurrentMinigame.Time;
                if((Bbh.CurrentMinigame.MaxAmountOfTime) <= Bbh.CurrentMinigame.Time)
                {
                    
                    if (parentFsm.spawnedTargetVariables.Count == 0)
                    {
                        Leave();
                        return;
                    }
                 
                    for (int i = 0; i < parentFsm.spawnedTargetVariables.Count; i++)
                    {
                        HandleDuckActions(parentFsm.spawnedTargetVariables[i]);
                    }
                    return;
                }

                // Waves never overlap, because a new one starts only when every duck in the last
                // wave is gone.
                if(parentFsm.spawnedTargetVariables.Count == 0)
                {
                    // Six or more AddTierCount calls without an escaped duck raise both bounds of
                    // the wave size by one. For example, a range of 1–4 becomes 2–5, and the
                    // counter starts again.
                    if (parentFsm.TierCounter > 5)
                    {
                        randSpawnMax++;
                        randSpawnMin++;
                        parentFsm.TierCounter = 0;
                    }

                    int targetNumber = LgRandom.RandomInt(randSpawnMin, randSpawnMax);

                    for (int i = 0; i < targetNumber; i++)
                    {
                        SpawnInNewDuck();
                    }

                    randomSpawnTimer = LgRandom.RandomFloat(3, 6);
                    spawnTimer = 0.0f;

                }


                for (int i = 0; i < parentFsm.spawnedTargetVariables.Count; i++)
                {
                    HandleDuckActions(parentFsm.spawnedTargetVariables[i]);
                }


            }



            /// <summary>
            /// Bumps the minigame's available target count and registers the duck before placing
            /// it. The flight duration is 4–6 seconds and the first quack comes 0.5–10 seconds
            /// after launch. Spawn and finish points are chosen separately at random.
            /// </summary>
            protected void SpawnInNewDuck()
            {
                Bbh.CurrentMinigame.AvailableTargetCount++;
                GameObject targetObject = Bbh.MiniGameModeFsm.GetTargetFromPool();
                DuckObject newDuckVariables = new DuckObject();                
                newDuckVariables._DuckObject = targetObject;
                parentFsm.spawnedTargetVariables.Add(newDuckVariables);

                //Set Spawning Position
                int spawningDuckPositionInt = LgRandom.RandomInt(0, parentFsm._DuckSpawningLocations.Count - 1);                         
                targetObject.transform.position = parentFsm._DuckSpawningLocations[spawningDuckPositionInt].position;
                newDuckVariables._DuckOriginalPosition = targetObject.transform.position;

                //Set Speed
                newDuckVariables._DuckSpeed = LgRandom.RandomFloat(4, 6);
                //Set Quack Time Limit

                newDuckVariables.DuckQuackTimeLimit = (LgRandom.RandomFloat(0.5f, 10f));
                //Set Finishing Position

                int finishingDuckPositionInt = LgRandom.RandomInt(0, parentFsm._DuckFinishingLocations.Count - 1);

                newDuckVariables._DuckFinalPosition = parentFsm._DuckFinishingLocations[finishingDuckPositionInt].position;

                AnimationManager.PlayCrossfadeAnimation(targetObject, BbhMiniGameAnimBank.Animations.DuckHunt_DuckFlyingAnimation1, 0.5f);
                Bbh.SoundPlayer.PlayRandomWingFlutteringSound();
            }

            /// <summary>
            /// Called once per frame for each duck. The flight is a straight line with no easing.
            /// Vector3.Lerp clamps t to 0–1, so with _DuckSpeed 5 the duck is halfway at 2.5
            /// seconds and sits on its finishing point from 5 seconds onward.
            /// </summary>
            void HandleDuckActions(DuckObject targetObject)
            {
                targetObject._DuckFlyTimer += Time.deltaTime;


                if (targetObject._DuckFlyTimer >= targetObject.DuckQuackTimeLimit)
                {
                    Bbh.SoundPlayer.PlayDuckCall();
                    // The next quack is scheduled relative to the current fly time. For example, a
                    // timer of 3.2 and a random value of 2 give the next quack at 5.2.
                    targetObject.DuckQuackTimeLimit = (LgRandom.RandomFloat(0.5f, 10f) + targetObject._DuckFlyTimer);
                }

             

                float locationLerp = (targetObject._DuckFlyTimer / targetObject._DuckSpeed);
                targetObject._DuckObject.transform.LookAt(Vector3.Lerp(targetObject._DuckOriginalPosition, targetObject._DuckFinalPosition, locationLerp));
                targetObject._DuckObject.transform.position = Vector3.Lerp(targetObject._DuckOriginalPosition, targetObject._DuckFinalPosition, locationLerp);
                // A duck that reaches its finishing point has escaped the player. It resets tier
                // progress and, while the minimum is above 1, shrinks the wave-size range by one.
                // It then returns to the pool and leaves the flight list.
                if (targetObject._DuckObject.transform.position == targetObject._DuckFinalPosition || targetObject.turnCounter > targetObject.numberOfTurns)
                {
                    parentFsm.TierCounter = 0;
                    if (randSpawnMin > 1)
                    {
                        randSpawnMax--;
                        randSpawnMin--;
                    }
                    Bbh.MiniGameModeFsm._TargetsPool.ReturnElement(targetObject._DuckObject);
                    parentFsm.spawnedTargetVariables.Remove(targetObject);
                }
            }

            /// <summary>
            /// Announces the end, then waits for a MinigameComplete message before tearing down.
            /// </summary>
            private void Leave()
            {
                BroadcastMessage(BbhFsmMessages.Minigame.MiniGameEnd.Create());
                SwapState(new WaitFor_FinishedState());
            }
            #endregion // Base Overloads
        }

        private class WaitFor_FinishedState : BaseState
        {
            #region ::(ÇÇ) Base Overloads ::
            /// <summary>
            /// The machine stays alive until outside code sends MinigameComplete.
            /// </summary>
            protected override void EnterState()
            {
                AddMessageHandler<BbhFsmMessages.Minigame.MinigameComplete>(MinigameComplete);
            }

            #endregion // Base Overloads

            #region ::(ÇÇ) Private Methods ::

            private void MinigameComplete(BbhFsmMessages.Minigame.MinigameComplete m)
            {
                SwapState(new LeaveState());
            }

            #endregion // Private Methods
        }

        private class LeaveState : BaseState
        {
            #region ::(ÇÇ) Base Overloads ::
            /// <summary>
            /// Teardown is put off to a frame update handler instead of running inside EnterState.
            /// </summary>
            protected override void EnterState()
            {

                DelayFrameUpdate(0.01f);
                SetFrameUpdateHandler(Done);
            }

            #endregion // Base Overloads

            #region ::(ÇÇ) Private Methods ::


            /// <summary>
            /// Clears the handler before calling Destroy, so teardown runs once even if another
            /// frame update arrives.
            /// </summary>
            private void Done()
            {
                SetFrameUpdateHandler(null);
                parentFsm.Destroy();
            }

            #endregion // Private Methods
        }
    }
}
