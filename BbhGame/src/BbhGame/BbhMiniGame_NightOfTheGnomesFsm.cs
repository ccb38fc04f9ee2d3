/*
 * Runs the gnome-smashing mini-game as a chain of states hosted by one finite state machine. Init
 * gathers scene objects by numeric UID and plays the gnome animations. The machine then waits for
 * a StartIntro message, shows the intro scene and waits for MiniGameStart. Play spawns waves of
 * pooled gnome targets until the mini-game clock runs out. After MiniGameEnd is broadcast and
 * MinigameComplete arrives, Leave destroys the machine. The states share the spawn lists, camera
 * anchors and movement attenuation held on the outer FSM through parentFsm.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using static BbhGame.Bbh;

using BelviMex;
using BelviMex.AnimationManager;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmMessages;

namespace BbhGame
{
    public class BbhMiniGame_NightOfTheGnomesFsm : LgFsm
    {
        /// <summary>
        /// Pairs a pooled gnome target with the position it was spawned at.
        /// </summary>
        private class GnomeObject
        {
            public GameObject _GnomeObject;
            public Vector3 _GnomeOriginalPosition = Vector3.zero;
            public float _GnomeSpeed;
            public float GnomeGroanTimeLimit;
        }
        string _MiniGameBundleName;

        /// <summary>
        /// Objects destroyed when the FSM is destroyed; null entries are skipped there.
        /// </summary>
        List<GameObject> _DestroyList = new List<GameObject>();

        Dictionary<string, string> _AssetsToInstantiate_Dict = new Dictionary<string, string>();

        float _MiniGameMaxTime = 30f;

        GameObject _MinigameEnvironment;

        GameObject _PlayerAvatar;
        GameObject _PlayerContainer;

        /// <summary>
        /// Filled by SetObjectsWithUID with the direct children of a scene object, whose positions
        /// serve as spawn points.
        /// </summary>
        List<GameObject> _TargetLocationContainer = new List<GameObject>();
        List<GameObject> _DestroyedTargets = new List<GameObject>();

        GameObject _TargetObject;
        GameObject _TargetHitEffect;

        private List<GameObject> _GnomeLibrary = new List<GameObject>();
        /// <summary>
        /// The gnomes currently in play. When it is empty, PlayState spawns a new wave, or ends the
        /// game once time is up.
        /// </summary>
        private List<GnomeObject> _GnomeSpawnedTargets = new List<GnomeObject>();

        List<GameObject> _SpawnLocation = new List<GameObject>();
        Camera _MinigameCamera;
        /// <summary>
        /// Together with _StartAttenuation, this scales each step in MovePlayerOverTime.
        /// </summary>
        float _MoveAttenuation;
        float _StartAttenuation;

        /// <summary>
        /// Filled in a fixed order by SetGnomesAnimation, then played entry by entry in
        /// CacheAnimations.
        /// </summary>
        private List<BelviMex.AnimationManager.LgAnimationBank.AnimationSettings> _Gnomes_AnimBank = new List<BelviMex.AnimationManager.LgAnimationBank.AnimationSettings>();

        GameObject _IntroScene;
        GameObject _IntroCameraPosition;
        GameObject _IntroGnomeObject;
        GameObject _MinigameCameraPosition;
        GameObject _SpawnParticleEffects;
        GameObject _BackWall;

        /// <summary>
        /// The constructor is private, so Create is the only way in, and every instance starts in
        /// InitState.
        /// </summary>
        BbhMiniGame_NightOfTheGnomesFsm() : base()
        {
            SwapState(new InitState());
        }


        public static BbhMiniGame_NightOfTheGnomesFsm Create()
        {
            return new BbhMiniGame_NightOfTheGnomesFsm();
        }


        public void PlayTargetHitSfx()
        {
            SoundPlayer.CeramicObjectsExplodingAudio();
        }

        /// <summary>
        /// Runs base teardown, then destroys the tracked objects. It clears the list so a repeat
        /// call finds nothing, notifies the asset manager, and announces the closed screen under
        /// this FSM's default name.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            for(int i = 0; i < _DestroyList.Count; ++i)
            {
                if(_DestroyList[i] != null)
                {
                    UnityEngine.Object.Destroy(_DestroyList[i]);
                }
            }

            _DestroyList.Clear();

            AssetManager.NotifyAssetsDeleted();

            BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(LgObject.GetDefaultName<BbhMiniGame_NightOfTheGnomesFsm>(), false), false);
        }


        /// <summary>
        /// The shared base of all states, which gives each state parentFsm access and the movement
        /// helper.
        /// </summary>
        private class BaseState : LgFsmState<BbhMiniGame_NightOfTheGnomesFsm>
        {
            protected void SetLocationsOfTargets(GameObject spawnLocationTier)
            {

            }

            /// <summary>
            /// Returns a point a fraction of the way from startPos to targetPos. The fraction is
            /// taken over the whole span rather than from the current position. For example, with
            /// _MoveAttenuation 0.5 and _StartAttenuation grown to 0.4, the fraction is 0.2, so a
            /// 10-unit span yields a point 2 units along.
            /// </summary>
            protected Vector3 MovePlayerOverTime(Vector3 startPos, Vector3 targetPos)
            {
                Vector3 newPos = startPos;
                // Adds the frame time to the field first, then clamps the result to 0.01..1 and
                // stores it back. The ramp therefore reaches full strength after about one second
                // of calls.
                parentFsm._StartAttenuation = LgMath.Clamp(parentFsm._StartAttenuation += Time.deltaTime, 0.01f, 1.0f);
                // The 0.01 floor guarantees at least a 1% step even when the attenuation product
                // is zero.
                newPos += (targetPos - startPos) * Mathf.Max((parentFsm._MoveAttenuation * parentFsm._StartAttenuation), 0.01f);
                return newPos;
            }

        }

        // InitState
        private class InitState : BaseState
        {
            /// <summary>
            /// The order matters here. The bank must be filled before CacheAnimations iterates it,
            /// and all scene lookups finish before the state moves on to wait for the intro.
            /// </summary>
            protected override void EnterState()
            {
                SetObjectsWithUID();
                SetGnomesAnimation();
                CacheAnimations();
                SwapState(new WaitFor_IntroState());
            }

            void SetObjectsWithUID()
            {
                // Iterating a Transform yields only its direct children, so nested objects are not
                // collected.
                GameObject wp = AssetManager.FindGameObjectByUID(1444422652);
                foreach (Transform t in wp.transform)
                {
                    parentFsm._GnomeLibrary.Add(t.gameObject);
                }
                GameObject sp = AssetManager.FindGameObjectByUID(1444330166);
                foreach (Transform t in sp.transform)
                {
                    parentFsm._SpawnLocation.Add(t.gameObject);
                }

                parentFsm._SpawnParticleEffects = AssetManager.FindGameObjectByUID(1444422912);
                parentFsm._IntroScene = AssetManager.FindGameObjectByUID(1444330167);
                parentFsm._IntroCameraPosition = AssetManager.FindGameObjectByUID(1444330169);
                parentFsm._MinigameCameraPosition = AssetManager.FindGameObjectByUID(1430251831);
                parentFsm._BackWall = AssetManager.FindGameObjectByUID(1444330165);
                // The player container comes from the mini-game mode FSM rather than from a UID
                // lookup.
                parentFsm._PlayerContainer = MiniGameModeFsm.Get_PlayerContainer();
            }

            void SetGnomesAnimation()
            {
                parentFsm._Gnomes_AnimBank.Add(BbhMiniGameAnimBank.Animations.Gnome_IntroAnimation);
                parentFsm._Gnomes_AnimBank.Add(BbhMiniGameAnimBank.Animations.Gnome_EmergingFromGroundAnimation1);
                parentFsm._Gnomes_AnimBank.Add(BbhMiniGameAnimBank.Animations.Gnome_EmergingFromGroundAnimation2);
                parentFsm._Gnomes_AnimBank.Add(BbhMiniGameAnimBank.Animations.Gnome_EmergingFromGroundAnimation3);
                parentFsm._Gnomes_AnimBank.Add(BbhMiniGameAnimBank.Animations.Gnome_WalkingAnimation1);
                parentFsm._Gnomes_AnimBank.Add(BbhMiniGameAnimBank.Animations.Gnome_WalkingAnimation2);
                parentFsm._Gnomes_AnimBank.Add(BbhMiniGameAnimBank.Animations.Gnome_WalkingAnimation3);
                parentFsm._Gnomes_AnimBank.Add(BbhMiniGameAnimBank.Animations.Gnome_DyingAnimation1);
                parentFsm._Gnomes_AnimBank.Add(BbhMiniGameAnimBank.Animations.Gnome_DyingAnimation2);                
            }
            void CacheAnimations()
            {
                for (int i = 0; i < parentFsm._Gnomes_AnimBank.Count; i++)
                {
                    // Plays each bank entry in turn on the intro gnome object, using the same
                    // flags as the intro playback.
                    AnimationManager.PlayAnimation(parentFsm._IntroGnomeObject, parentFsm._Gnomes_AnimBank[i],false, false);
                }
            }

        }

        //WaitFor_IntroState
        private class WaitFor_IntroState : BaseState
        {
            protected override void EnterState()
            {
                // The handler is registered on entry, so a StartIntro message sent before this
                // state is reached does not trigger the intro.
                AddMessageHandler<BbhFsmMessages.Minigame.StartIntro>((m) => 
                {
                    SwapState(new IntroState());
                });                
            }
        }

        //IntroState
        private class IntroState : BaseState
        {
            float movePlayerLerpTimer = 0f;
            float movePlayerLerpTimeLength = 2.0f;
	    /// <summary>
	    /// Holds the intro camera position captured on entry, which stays the fixed start point of
	    /// the camera move.
	    /// </summary>
	    Vector3 oldPosition = Vector3.zero;
            bool movePlayerToStartingPosition = false;
            string _IntroGnome_CurrentAnimName = string.Empty;

            /// <summary>
            /// Shows the intro scene and snaps the player container to the intro camera anchor. It
            /// then plays the intro animation and records its clip name, which FrameUpdate polls
            /// with IsPlaying, before swapping to WaitFor_PlayState.
            /// </summary>
            protected override void EnterState()
            {
                base.EnterState();
                parentFsm._IntroScene.SetActive(true);
                oldPosition = parentFsm._IntroCameraPosition.transform.position;
                parentFsm._PlayerContainer.transform.position = oldPosition;
                AnimationManager.PlayAnimation(parentFsm._IntroGnomeObject, BbhMiniGameAnimBank.Animations.Gnome_IntroAnimation, false, false);
                _IntroGnome_CurrentAnimName = BbhMiniGameAnimBank.Animations.Gnome_IntroAnimation.clip.name;
                SwapState(new WaitFor_PlayState());
            }

            /// <summary>
            /// The move check runs before the flag is set, so the camera move begins on the frame
            /// after the intro clip stops playing.
            /// </summary>
            protected override void FrameUpdate()
            {
                if (movePlayerToStartingPosition == true)
                {
                    SetCameraToStartingPosition();
                }
                if (!parentFsm._IntroGnomeObject.GetComponent<Animation>().IsPlaying(_IntroGnome_CurrentAnimName))
                {
                    movePlayerToStartingPosition = true;
                }
            }

            /// <summary>
            /// Moves the container each frame and finishes once it is within 0.1 units of the
            /// play-area anchor. Because each step is measured from the fixed start, the check
            /// passes only when (1 − fraction) × span is under 0.1; a 10-unit span needs a fraction
            /// of at least 0.99.
            /// </summary>
            void SetCameraToStartingPosition()
            {
                parentFsm._PlayerContainer.transform.position = MovePlayerOverTime(oldPosition, parentFsm._MinigameCameraPosition.transform.position);
                if (Vector3.Distance(parentFsm._MinigameCameraPosition.transform.position, parentFsm._PlayerContainer.transform.position) < 0.1f)
                {
                    LogError("p: " + parentFsm._PlayerContainer.transform.position);
                    LogError("newp: " + parentFsm._MinigameCameraPosition.transform.position);
                    SwapState(new WaitFor_PlayState());
                }
            }

            /// <summary>
            /// Broadcasts IntroFinished whenever IntroState is left, whatever caused the exit.
            /// </summary>
            protected override void ExitState()
            {
                BroadcastMessage(BbhFsmMessages.Minigame.IntroFinished.Create());
            }

        }

        // WaitFor_PlayState
        private class WaitFor_PlayState : BaseState
        {
            protected override void EnterState()
            {
                // Hides the intro scene before waiting, so it is not visible while the game waits
                // for MiniGameStart.
                parentFsm._IntroScene.SetActive(false);

                AddMessageHandler<BbhFsmMessages.Minigame.MiniGameStart>((m) =>
                {
                    SwapState(new PlayState());
                });
            }
        }

        //PlayState
        private class PlayState : BaseState
        {
            Vector3 oldPosition;
            Vector3 newPosition;

            float movePlayerLerpTimer = 0f;
            float movePlayerLerpTimeLength = 2.0f;

            bool playerMovingBetweenTiers = false;

            int currentCameraState = 0;
            
            float _TimeElapsed = 0f;

            float spawnTimer = 0f;
            int maxNumberOfGnomesSpawned = 3;
          
            /// <summary>
            /// Reset to a random 3–6 value, and spawnTimer to zero, each time a new wave is
            /// spawned.
            /// </summary>
            float randomSpawnTimer = 1f;
            /// <summary>
            /// These are the bounds passed to LgRandom.RandomInt for wave size, and both rise by
            /// one after a tier reset.
            /// </summary>
            int randSpawnMax = 4;
            int randSpawnMin = 1;
            int TierCounter = 0;

            protected override void EnterState()
            {
                
            }

            /// <summary>
            /// The order within a frame is: update the clock, check the skip key, check for
            /// timeout, spawn a wave if the list is empty, then update every gnome.
            /// </summary>
            protected override void FrameUpdate()
            {
                base.FrameUpdate();

                bool _DevMode = true;
                if (_DevMode)
                {
                    MiniGameModeFsm.StartMiniGameTimer();
                }
              

                // Copies the mini-game clock each frame rather than accumulating the frame time
                // locally.
                _TimeElapsed = CurrentMinigame.Time; 

                // The P skip is open only to dev users or when the IsDevMode tunable is set. It
                // asks the mode FSM to skip, then leaves.
                if (bIsDevUser || GameTunables.GetValue<bool>("IsDevMode"))
                {
                    if (Input.GetKeyDown(KeyCode.P))
                    {
                        MiniGameModeFsm.SkipMiniGame();
                        Leave();
                    }
                }

                // Once time is up, no new waves spawn. The game ends on the first frame with no
                // gnomes left; until then the remaining gnomes keep being updated, and the return
                // skips the spawn logic.
                if (CurrentMinigame.MaxAmountOfTime <= CurrentMinigame.Time)
                {
                    if(parentFsm._GnomeSpawnedTargets.Count == 0)
                    {
                        Leave();
                    }
                    else
                    {
                        for (int i = 0; i < parentFsm._GnomeSpawnedTargets.Count; ++i)
                        {
                            HandleGnomeActions(parentFsm._GnomeSpawnedTargets[i]);
                        }
                    }                    
                    return;
                }
                if (parentFsm._GnomeSpawnedTargets.Count == 0)
                {
                    // Once TierCounter passes 5, it resets and both wave bounds grow, for example
                    // from 1..4 to 2..5.
                    if(TierCounter > 5)
                    {
                        TierCounter = 0;
                        randSpawnMax++;
                        randSpawnMin++;
                    }
                    int randomSpawnAmount = LgRandom.RandomInt(randSpawnMin, randSpawnMax);
                    for (int i = 0; i < randomSpawnAmount; ++i)
                    {
                        SpawnInNewGnome();                        
                    }
                    randomSpawnTimer = LgRandom.RandomFloat(3f, 6f);
                    spawnTimer = 0f;
                }                                               
                
                for (int i = 0; i < parentFsm._GnomeSpawnedTargets.Count; ++i)
		{
                    HandleGnomeActions(parentFsm._GnomeSpawnedTargets[i]);
                }
            }

            /// <summary>
            /// Takes a target from the mode FSM's pool and tracks it before positioning. It places
            /// the target at a randomly chosen spawn point and records that point as its original
            /// position.
            /// </summary>
            void SpawnInNewGnome()
            {
                GameObject newGnome = MiniGameModeFsm.GetTargetFromPool();
                GnomeObject _newGnome = new GnomeObject();
                _newGnome._GnomeObject = newGnome;
                parentFsm._GnomeSpawnedTargets.Add(_newGnome);

                // The upper bound passed is Count − 1, so with four spawn points the call receives
                // the range 0..3.
                int randomLocation = LgRandom.RandomInt(0, parentFsm._SpawnLocation.Count - 1);
                newGnome.transform.position = parentFsm._SpawnLocation[randomLocation].transform.position;
                _newGnome._GnomeOriginalPosition = newGnome.transform.position;
            }

            void HandleGnomeActions(GnomeObject gnome_Object)
            {
            }

            /// <summary>
            /// Swaps state before broadcasting MiniGameEnd, so a MinigameComplete sent in reply is
            /// handled by WaitFor_FinishedState.
            /// </summary>
            void Leave()
            {
                SwapState(new WaitFor_FinishedState());
                BroadcastMessage(BbhFsmMessages.Minigame.MiniGameEnd.Create());
            }
        }

        // WaitFor_FinishedState
        private class WaitFor_FinishedState : BaseState
        {
            /// <summary>
            /// Waits for MinigameComplete before starting teardown through LeaveState.
            /// </summary>
            protected override void EnterState()
            {            
                AddMessageHandler<BbhFsmMessages.Minigame.MinigameComplete>((m) =>
                {
                    SwapState(new LeaveState());
                });
            }
        }

        // LeaveState
        private class LeaveState : BaseState
        {
            protected override void EnterState()
            {
                // Postpones the first frame update by 0.01, so Done runs on a later frame rather
                // than during entry.
                DelayFrameUpdate(0.01f);
                SetFrameUpdateHandler(Done);
            }

            /// <summary>
            /// Clears its own handler first so it runs once, then destroys the whole FSM, which
            /// triggers the cleanup in Destroy.
            /// </summary>
            void Done()
            {
                SetFrameUpdateHandler(null);
                parentFsm.Destroy();
            }
        }
    }
}
