/*
 * Runs a four-tier target-shooting minigame as a chain of states that share the outer class's
 * fields through parentFsm. InitState looks up scene objects by fixed ids, and the intro then
 * spawns pooled targets at all four spawn tiers, holds the player container at the intro camera
 * for five seconds and snaps it to the first play camera. Play starts on MiniGameStart: each time
 * every target is destroyed, the next tier is spawned and the container eases over to that tier's
 * camera. A timeout, clearing the fourth tier or a dev key broadcasts MiniGameEnd, and after
 * MinigameComplete the machine destroys itself.
 */
#region Namespaces

using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using BelviMex;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmMessages;
using BelviMex.AudioManager;
using BelviMex.AssetManager;

#endregion Namespace

namespace BbhGame
{
    public class BbhMiniGame_TireFireGameFsm : LgFsm
    {
        /// <summary>
        /// The constructor is private, so Create is the only way to get an instance, and every
        /// instance begins in InitState.
        /// </summary>
        private BbhMiniGame_TireFireGameFsm()
        {
            SwapState(new InitState());
        }

        public static BbhMiniGame_TireFireGameFsm Create()
        {
            return new BbhMiniGame_TireFireGameFsm();
        }

        #region Global Class Variables
        #region LgFsm Default Template Functions
        //-------------------------------------------------------------
        // Default Templates for common FSM Functions, delete if unused.
        //-------------------------------------------------------------

        public void PlayTargetHitSfx()
        {
            Bbh.SoundPlayer.CeramicObjectsExplodingAudio();
        }

        public void PlayRimGettingHit()
        {
            Bbh.SoundPlayer.MetalObjectsHitAudio();
        }


        /// <summary>
        /// Runs base teardown first, then destroys each non-null object in _DestroyList, empties
        /// the list, tells the asset manager that assets were deleted, and announces ScreenClosed
        /// under this type's default name.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            for (int i = 0; i < _DestroyList.Count; i++)
            {
                if (_DestroyList[i] != null)
                {
                    UnityEngine.Object.Destroy(_DestroyList[i]);
                }
            }
            _DestroyList.Clear();
            AssetManager.NotifyAssetsDeleted();

            BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(LgObject.GetDefaultName<BbhMiniGame_TireFireGameFsm>()));
        }

        private string _MiniGameBundleName;
        private List<GameObject> _DestroyList = new List<GameObject>();

        //Environment
        private GameObject _MinigameEnvironment;
        private GameObject _PlayerAvatar;
        private GameObject _PlayerContainer;
        private GameObject _TargetObject;
        private GameObject _TargetHitEffect;
        private Dictionary<string, string> _AssetsToInstantiate_Dict = new Dictionary<string, string>();

        //Minigame

        private int _TierPercentOfObjectsSpawned = 60;
        private float _MiniGameMaxTime = 30.0f;

        private List<LgSfxBank.SfxSettings> _TargetsHitSoundBank = new List<LgSfxBank.SfxSettings>();

        //Tire Fire Minigame
        private GameObject TireRimTarget1, TireRimTarget2, TireRimTarget3, TireRimTarget4;

        #region Camera Manager
        private Camera _MinigameCamera;
        /// <summary>
        /// Parents whose direct children named "TireTarget" mark where pooled targets go for tiers
        /// one to four.
        /// </summary>
        private GameObject _SpawnLocation1, _SpawnLocation2, _SpawnLocation3, _SpawnLocation4;

        private GameObject _TireFire_IntroCamera_Position;
        /// <summary>
        /// The intro anchor is used once at intro start; play anchor N is where the player
        /// container sits while tier N is played.
        /// </summary>
        private GameObject _TireFire_PlayCamera_Position1, _TireFire_PlayCamera_Position2, _TireFire_PlayCamera_Position3, _TireFire_PlayCamera_Position4;

        /// <summary>
        /// Targets per tier: list 1 is spawned in the intro and kept for the first play tier, while
        /// lists 2 to 4 are returned to the pool when the intro exits and respawned one at a time
        /// during play.
        /// </summary>
        private List<GameObject> _TireFire_TargetList_1 = new List<GameObject>();
        private List<GameObject> _TireFire_TargetList_2 = new List<GameObject>();
        private List<GameObject> _TireFire_TargetList_3 = new List<GameObject>();
        private List<GameObject> _TireFire_TargetList_4 = new List<GameObject>();
        #endregion

        /// <summary>
        /// Fraction of the remaining distance the player container covers each frame; IntroState
        /// sets it to 0.04.
        /// </summary>
        private float _MoveAttenuation;
        /// <summary>
        /// Ease-in factor that grows by frame time up to 1 and multiplies _MoveAttenuation; only
        /// IntroState resets it to 0, so only the first tier move eases in and later moves start at
        /// full rate.
        /// </summary>
        private float _StartAttenuation;

        #endregion
        #endregion


        #region General Setup
        #region InitState



        /// <summary>
        /// Holds helpers shared by all states; every state reads and writes the outer machine's
        /// fields through parentFsm.
        /// </summary>
        private class BaseState : LgFsmState<BbhMiniGame_TireFireGameFsm>
        {
            #region Common Methods
            /// <summary>
            /// Visits only direct children of the tier object, takes one pooled target for each
            /// child named exactly "TireTarget" and copies its world position and rotation; other
            /// children are skipped, and a tier with no such child gives an empty list.
            /// </summary>
            protected List<GameObject> SetLocationsOfTargets(GameObject spawnLocationTier)
            {
                List<GameObject> inSpawnList = new List<GameObject>();

                foreach (Transform child in spawnLocationTier.transform)
                {
                    if (child.gameObject.name == "TireTarget")
                    {
                        GameObject Target = Bbh.MiniGameModeFsm.GetTargetFromPool();

                        Target.transform.position = child.position;
                        Target.transform.rotation = child.rotation;

                        inSpawnList.Add(Target);
                    }
                }

                return inSpawnList;

            }
            /// <summary>
            /// Moves a fraction of the gap each call, so repeated calls approach targetPos
            /// geometrically instead of at constant speed.
            /// </summary>
            protected Vector3 MovePlayerOverTime(Vector3 startPos, Vector3 targetPos)
            {
                Vector3 outPos = startPos;

                //Lerp Camera to closest one
                parentFsm._StartAttenuation = LgMath.Clamp(parentFsm._StartAttenuation += Time.deltaTime, 0.01f, 1f);

                // Example: start (0,0,0), target (10,0,0), attenuation 0.04 × ramp 1 gives
                // (0.4,0,0); early in the ramp the product falls below 0.01 and the floor keeps
                // each step at 1% of the gap.
                outPos += (targetPos - startPos) * Mathf.Max(parentFsm._MoveAttenuation * parentFsm._StartAttenuation, 0.01f);

                return outPos;
            }

            /// <summary>
            /// Hands each non-null target back to the mode machine's pool but leaves the list
            /// itself untouched, so callers clear it afterwards.
            /// </summary>
            protected void RemoveAllTargetsInList(List<GameObject> go)
            {
                for (int i = 0; i < go.Count; i++)
                {
                    if (go[i] != null)
                    {
                        Bbh.MiniGameModeFsm._TargetsPool.ReturnElement(go[i]);
                    }
                }
            }


            /// <summary>
            /// Turns each rim by one degree around its own local axis per call; it is called once
            /// per frame, so the spin speed follows frame rate, e.g. 60 degrees a second at 60
            /// frames a second.
            /// </summary>
            protected void RotateTireRims()
            {
                parentFsm.TireRimTarget1.transform.Rotate(0.0f, 0, 1.0f);
                parentFsm.TireRimTarget2.transform.Rotate(0.0f, 1.0f, 0.0f);
                parentFsm.TireRimTarget3.transform.Rotate(0.0f, 0, 1.0f);
                parentFsm.TireRimTarget4.transform.Rotate(1.0f, 0.0f, 0.0f);

            }
            #endregion
        }






        private class InitState : BaseState
        {
            /// <summary>
            /// Object lookup must come before anything else, because every later state dereferences
            /// these fields.
            /// </summary>
            protected override void EnterState()
            {
                SetObjectsWithUID();
                SetAudioBanksForMinigame();
                SwapState(new WaitFor_IntroState());

            }

            private void SetAudioBanksForMinigame()
            {
                parentFsm._TargetsHitSoundBank.Add(Sounds_Core_SfxBank.Sfx.Ceramic_Breaking1);
                parentFsm._TargetsHitSoundBank.Add(Sounds_Core_SfxBank.Sfx.Ceramic_Breaking2);
                parentFsm._TargetsHitSoundBank.Add(Sounds_Core_SfxBank.Sfx.Ceramic_Breaking3);
                parentFsm._TargetsHitSoundBank.Add(Sounds_Core_SfxBank.Sfx.Ceramic_Breaking4);
            }
            private void SetObjectsWithUID()
            {

                // The four rims are dereferenced right after lookup, so these ids must resolve in
                // the loaded scene.
                parentFsm._TireFire_IntroCamera_Position = AssetManager.FindGameObjectByUID(1438626493);
                parentFsm._TireFire_PlayCamera_Position1 = AssetManager.FindGameObjectByUID(1438626494);
                parentFsm._TireFire_PlayCamera_Position2 = AssetManager.FindGameObjectByUID(1438626495);
                parentFsm._TireFire_PlayCamera_Position3 = AssetManager.FindGameObjectByUID(1438626496);
                parentFsm._TireFire_PlayCamera_Position4 = AssetManager.FindGameObjectByUID(1438626497);

                parentFsm.TireRimTarget1 = AssetManager.FindGameObjectByUID(1438877750);
                parentFsm.TireRimTarget2 = AssetManager.FindGameObjectByUID(1438877752);
                parentFsm.TireRimTarget3 = AssetManager.FindGameObjectByUID(1438877751);
                parentFsm.TireRimTarget4 = AssetManager.FindGameObjectByUID(1438877753);
                // Moves the rims onto the "Minigame_Obstacle" layer.
                parentFsm.TireRimTarget1.layer = LayerMask.NameToLayer("Minigame_Obstacle");
                parentFsm.TireRimTarget2.layer = LayerMask.NameToLayer("Minigame_Obstacle");
                parentFsm.TireRimTarget3.layer = LayerMask.NameToLayer("Minigame_Obstacle");
                parentFsm.TireRimTarget4.layer = LayerMask.NameToLayer("Minigame_Obstacle");

                parentFsm._SpawnLocation1 = AssetManager.FindGameObjectByUID(1438642779);
                parentFsm._SpawnLocation2 = AssetManager.FindGameObjectByUID(1438642778);
                parentFsm._SpawnLocation3 = AssetManager.FindGameObjectByUID(1438642777);
                parentFsm._SpawnLocation4 = AssetManager.FindGameObjectByUID(1438642776);

                // The player container comes from the mode machine; the intro and play states move
                // and rotate it as the camera rig.
                parentFsm._PlayerContainer = Bbh.MiniGameModeFsm.Get_PlayerContainer();

            }

        }

        #endregion
        #endregion








        #region IntroState
        /// <summary>
        /// Idles until the StartIntro message arrives, so the intro waits for an outside signal.
        /// </summary>
        private class WaitFor_IntroState : BaseState
        {
            protected override void EnterState()
            {
                AddMessageHandler<BbhFsmMessages.Minigame.StartIntro>(StartIntro);
            }
            void StartIntro(BbhFsmMessages.Minigame.StartIntro m)
            {
                SwapState(new IntroState());
            }
        }
        private class IntroState : BaseState
        {
            float movePlayerLerpTimer = 0;
            float movePlayerLerpTimeLength = 2.0f;

            Vector3 oldPosition = Vector3.zero;

            /// <summary>
            /// Set once the five second hold has elapsed; on the next frame the container snaps to
            /// the first play camera.
            /// </summary>
            private bool movePlayerToStartingPosition;
            private bool StartedAnimationIntro = false;

            /// <summary>
            /// Seconds the view stays at the intro camera before snapping to the play position.
            /// </summary>
            private float introOpeningTime = 5.0f;
            private float openingTimer;

            protected override void EnterState()
            {
                base.EnterState();

                // With 0.04 the container closes about 4% of the remaining distance per frame once
                // the ramp is full.
                parentFsm._MoveAttenuation = 0.04f;


                //Spawn Several Targets Behind Opening Camera Shot
                parentFsm._TireFire_TargetList_1 = SetLocationsOfTargets(parentFsm._SpawnLocation1);
                // All four tiers are filled at once so targets are visible during the opening
                // shot; tiers 2 to 4 are taken back when the intro exits.
                parentFsm._TireFire_TargetList_2 = SetLocationsOfTargets(parentFsm._SpawnLocation2);
                parentFsm._TireFire_TargetList_3 = SetLocationsOfTargets(parentFsm._SpawnLocation3);
                parentFsm._TireFire_TargetList_4 = SetLocationsOfTargets(parentFsm._SpawnLocation4);
                //Set camera position to starting position
                oldPosition = parentFsm._TireFire_IntroCamera_Position.transform.position;

                // Places the container at the intro anchor's position and rotation without any
                // easing.
                parentFsm._PlayerContainer.transform.position = oldPosition;
                parentFsm._PlayerContainer.transform.rotation = parentFsm._TireFire_IntroCamera_Position.transform.rotation;

                // Resets the ease-in so the first tier move during play starts slowly.
                parentFsm._StartAttenuation = 0;
            }

            protected override void FrameUpdate()
            {
                RotateTireRims();
                // Timeline: openingTimer counts frame time until it reaches 5 s, the flag is then
                // set, and on the following frame SetCameraToStartingPosition runs, so the hold
                // lasts about five seconds plus one frame.
                if (!StartedAnimationIntro)
                {

                    if (movePlayerToStartingPosition)
                    {
                        SetCameraToStartingPosition();
                    }
                    else
                    {
                        openingTimer += Time.deltaTime;
                    }

                    if (openingTimer >= introOpeningTime)
                    {
                        openingTimer = 0;
                        movePlayerToStartingPosition = true;
                    }



                }
                else
                {

                }
            }


            /// <summary>
            /// Snaps straight to play anchor 1 instead of easing, then marks the intro done and
            /// leaves the state.
            /// </summary>
            private void SetCameraToStartingPosition()
            {
                oldPosition = parentFsm._PlayerContainer.transform.position;

                parentFsm._PlayerContainer.transform.position = parentFsm._TireFire_PlayCamera_Position1.transform.position;
                parentFsm._PlayerContainer.transform.rotation = parentFsm._TireFire_PlayCamera_Position1.transform.rotation;
                StartedAnimationIntro = true;
                SwapState(new WaitFor_PlayState());
            }


            /// <summary>
            /// Tier 1 targets stay placed for the first play tier; the other three tiers are
            /// returned and cleared so play can respawn them one at a time.
            /// </summary>
            protected override void ExitState()
            {
                RemoveAllTargetsInList(parentFsm._TireFire_TargetList_2);
                RemoveAllTargetsInList(parentFsm._TireFire_TargetList_3);
                RemoveAllTargetsInList(parentFsm._TireFire_TargetList_4);

                parentFsm._TireFire_TargetList_2.Clear();
                parentFsm._TireFire_TargetList_3.Clear();
                parentFsm._TireFire_TargetList_4.Clear();





                // Tells listeners the intro is over after the pool has been restored.
                BroadcastMessage(BbhFsmMessages.Minigame.IntroFinished.Create());
            }


        }
        #endregion
        #region PlayState

        /// <summary>
        /// Idles until MiniGameStart arrives before play begins.
        /// </summary>
        private class WaitFor_PlayState : BaseState
        {
            protected override void EnterState()
            {
                AddMessageHandler<BbhFsmMessages.Minigame.MiniGameStart>(MiniGameStart);
            }
            void MiniGameStart(BbhFsmMessages.Minigame.MiniGameStart m)
            {
                SwapState(new PlayState());
            }
        }

        private class PlayState : BaseState
        {



            /// <summary>
            /// Start and destination pose of the current move between tiers; newPosition and
            /// newRotation are set when a tier is cleared.
            /// </summary>
            Vector3 oldPosition;
            Vector3 newPosition;
            Quaternion oldRotation;
            Quaternion newRotation;

            float movePlayerLerpTimer = 0;
            float movePlayerLerpTimeLength = 2.0f;





            /// <summary>
            /// True from the moment a tier is cleared until the container reaches the next play
            /// anchor.
            /// </summary>
            bool playerMovingBetweenTiers;

            /// <summary>
            /// Index of the tier being played: 0 is tier 1, and 3 is the last tier.
            /// </summary>
            int currentCameraState;

            /// <summary>
            /// Degrees per second passed to RotateTowards, e.g. about 1.67 degrees per frame at 60
            /// frames a second.
            /// </summary>
            float turningRate = 100.0f;
            float pappyAudioTimer;


            float _TimeElapsed;
            protected override void EnterState()
            {
                // Rebroadcasts MiniGameStart for other listeners once play is active.
                BroadcastMessage(BbhFsmMessages.Minigame.MiniGameStart.Create());
            }

            /// <summary>
            /// Seconds to wait after a tier is cleared before the camera starts moving, so the last
            /// hit can play out.
            /// </summary>
            float WaitBeoreMovingToNextPositionTimer = 1.0f;
            protected override void FrameUpdate()
            {
                base.FrameUpdate();
                RotateTireRims();
                _TimeElapsed = Bbh.CurrentMinigame.Time;

                // A dev-only shortcut: pressing P asks the mode machine to skip, then ends play.
                if (Bbh.bIsDevUser && Input.GetKeyDown(KeyCode.P))
                {
                    Bbh.MiniGameModeFsm.SkipMiniGame();
                    Leave();
                }

                // Ends play only once the elapsed time strictly exceeds the allowed maximum.
                if (_TimeElapsed > Bbh.CurrentMinigame.MaxAmountOfTime)
                {
                    Leave();
                }

                // Movement runs before the tier check, so a tier cleared this frame starts moving
                // on the next frame.
                PlayerPosition();

                CheckPlayerNeedsToMoveToNewTier();
            }

            /// <summary>
            /// When all targets are gone, the tier index picks the next spawn parent and camera
            /// anchor. Example: at state 0, clearing tier 1 fills list 2 from _SpawnLocation2, aims
            /// at play anchor 2 and moves to state 1; clearing at state 3 ends the game.
            /// </summary>
            private void CheckPlayerNeedsToMoveToNewTier()
            {

                if (currentCameraState == 0 && Bbh.MiniGameModeFsm.AllTargetsDestroyed())
                {
                    //First Spawn The Targets
                    WaitBeoreMovingToNextPositionTimer = 1f;
                    parentFsm._TireFire_TargetList_2 = SetLocationsOfTargets(parentFsm._SpawnLocation2);

                    movePlayerLerpTimer = 0;
                    newPosition = parentFsm._TireFire_PlayCamera_Position2.transform.position;
                    newRotation = parentFsm._TireFire_PlayCamera_Position2.transform.rotation;
                    // Incrementing here makes the next clearance test the following branch.
                    currentCameraState++;
                    playerMovingBetweenTiers = true;

                }

                else if (currentCameraState == 1 && Bbh.MiniGameModeFsm.AllTargetsDestroyed())
                {
                    //First Spawn The Targets
                    WaitBeoreMovingToNextPositionTimer = 1f;
                    parentFsm._TireFire_TargetList_3 = SetLocationsOfTargets(parentFsm._SpawnLocation3);

                    movePlayerLerpTimer = 0;
                    newPosition = parentFsm._TireFire_PlayCamera_Position3.transform.position;
                    newRotation = parentFsm._TireFire_PlayCamera_Position3.transform.rotation;
                    currentCameraState++;
                    playerMovingBetweenTiers = true;

                }

                else if (currentCameraState == 2 && Bbh.MiniGameModeFsm.AllTargetsDestroyed())
                {
                    //First Spawn The Targets
                    WaitBeoreMovingToNextPositionTimer = 1f;
                    parentFsm._TireFire_TargetList_4 = SetLocationsOfTargets(parentFsm._SpawnLocation4);

                    movePlayerLerpTimer = 0;
                    newPosition = parentFsm._TireFire_PlayCamera_Position4.transform.position;
                    newRotation = parentFsm._TireFire_PlayCamera_Position4.transform.rotation;
                    currentCameraState++;
                    playerMovingBetweenTiers = true;

                }





                else if (currentCameraState == 3 && Bbh.MiniGameModeFsm.AllTargetsDestroyed())
                {
                    WaitBeoreMovingToNextPositionTimer = 1f;
                    // Clearing the fourth tier ends play the same way a timeout does.
                    Leave();
                }
            }

            /// <summary>
            /// Each frame of a move first counts down the one second wait, then turns the container
            /// toward newRotation at turningRate and moves it a fraction of the way to newPosition.
            /// </summary>
            private void PlayerPosition()
            {
                if (playerMovingBetweenTiers)
                {
                    if (WaitBeoreMovingToNextPositionTimer > 0)
                    {
                        WaitBeoreMovingToNextPositionTimer -= Time.deltaTime;
                    }
                    else
                    {
                        oldRotation = parentFsm._PlayerContainer.transform.rotation;

                        oldPosition = parentFsm._PlayerContainer.transform.position;
                        parentFsm._PlayerContainer.transform.rotation = Quaternion.RotateTowards(oldRotation, newRotation, turningRate * Time.deltaTime);
                        parentFsm._PlayerContainer.transform.position = MovePlayerOverTime(oldPosition, newPosition);


                        // The move is marked finished only when the distance is exactly zero.
                        if (Vector3.Distance(newPosition, parentFsm._PlayerContainer.transform.position) <= 0.0f)
                        {
                            playerMovingBetweenTiers = false;
                        }
                    }
                }
            }

            /// <summary>
            /// Swaps to the finished wait state first, then broadcasts MiniGameEnd so the result
            /// handling can follow.
            /// </summary>
            private void Leave()
            {
                SwapState(new WaitFor_FinishedState());
                BroadcastMessage(BbhFsmMessages.Minigame.MiniGameEnd.Create());
            }
        }
        #endregion PlayState
        #region ThankYou

        /// <summary>
        /// Waits for MinigameComplete before tearing anything down.
        /// </summary>
        private class WaitFor_FinishedState : BaseState
        {
            protected override void EnterState()
            {
                AddMessageHandler<BbhFsmMessages.Minigame.MinigameComplete>(MinigameComplete);
            }
            void MinigameComplete(BbhFsmMessages.Minigame.MinigameComplete m)
            {
                SwapState(new LeaveState());
            }
        }
        #endregion
        #region LeaveState
        private class LeaveState : BaseState
        {
            /// <summary>
            /// Defers Done by 0.01 s, and Done clears its own handler so destruction runs only
            /// once.
            /// </summary>
            protected override void EnterState()
            {
                DelayFrameUpdate(0.01f);
                SetFrameUpdateHandler(Done);
            }
            void Done()
            {
                SetFrameUpdateHandler(null);

                parentFsm.Destroy();
            }
        }
        #endregion
    }
}
