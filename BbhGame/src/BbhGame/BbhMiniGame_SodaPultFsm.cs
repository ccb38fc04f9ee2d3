/*
 * Runs the soda-can launcher minigame as a chain of states that goes from setup, through an intro
 * camera shot and live play, to teardown. InitState looks up scene objects and stores them on the
 * outer object, and the later states read them through parentFsm. The waiting states move on only
 * when a StartIntro, MiniGameStart or MinigameComplete message arrives. During play, two launchers
 * sweep their aim toward random angles and fire cans in bursts with random pauses between them,
 * and launch force drops as the aim gets steeper. Play ends once the time limit has passed and no
 * shot can is still active. The object then destroys itself and clears its shared instance, so
 * Create can build a fresh one.
 */
using System.Collections.Generic;
using UnityEngine;
using BelviMex;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmMessages;
using BbhGame;
using CoreClasses = BelviMex.CoreClasses;

namespace BbhGame
{
    /// <summary>
    /// Only one instance is kept at a time, in Bbh.SodaPultFsm; Create builds it and Destroy
    /// releases it.
    /// </summary>
    public class BbhMiniGame_SodaPultFsm : LgFsm {
        string      _MiniGameBundleName = null;
        GameObject _MinigameEnvironment = null;
        GameObject _PlayerAvatar = null;
        GameObject _PlayerContainer = null;
        GameObject _TargetObject = null;
        GameObject _TargetHitEffect = null;
        GameObject _HitGroundEffect = null;

        /// <summary>
        /// Only plays the can-hit sound; no minigame state is read or changed.
        /// </summary>
        public void PlayTargetHitSfx()
        {
            Bbh.SoundPlayer.HitSodaCan();
            
        }

        /// <summary>
        /// Built in InitState from the ground-impact effect found there; until then it is null, so
        /// HitGroundHere does nothing.
        /// </summary>
        LgGameObjectPool _HitGroundPool = null;

        /// <summary>
        /// Takes the next pooled impact effect, enables it, moves it to the given world position,
        /// plays its particles and then the can-landing sound. Both the effect and the sound are
        /// skipped while the pool does not exist.
        /// </summary>
        public void HitGroundHere(Vector3 worldLoc)
        {
            if (_HitGroundPool != null)
            {
                GameObject go = _HitGroundPool.UseElement();
                go.SetActive(true);
                go.transform.position = worldLoc;
                go.GetComponent<ParticleSystem>().Play();
                Bbh.SoundPlayer.SodaCanHitsGround();
            }
        }

        List<GameObject> _DestroyList = new List<GameObject>();

        /// <summary>
        /// Runs the base teardown first, then destroys the queued objects and the impact pool. It
        /// clears Bbh.SodaPultFsm so a later Create starts a new instance instead of returning this
        /// finished one. The two notifications go out last, after the objects here are gone.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            
            for (int i = 0; i < _DestroyList.Count; ++i)
            {
                // Unity's overloaded equality reports destroyed objects as null, so entries
                // already destroyed elsewhere are skipped.
                if(_DestroyList[i] != null){
                    GameObject.Destroy(_DestroyList[i]);
                }
            }

            if (_HitGroundPool != null)
            {
                _HitGroundPool.Destroy();
            }
            
            _DestroyList.Clear();
            Bbh.SodaPultFsm = null;
            AssetManager.NotifyAssetsDeleted();
            // Reports the screen as closed, identified by the default name for this type.
            BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(LgObject.GetDefaultName<BbhMiniGame_SodaPultFsm>(), false));
        }

        Dictionary<string, string> _AssetsToInstantiate_Dict = new Dictionary<string, string>();

        int _TierPercentOfObjectsSpawned = 60;

        float _MiniGameMaxTime = 30;

        GameObject _Ground = null;

        GameObject _GameStuffContainer = null;
        GameObject _IntroStuffContainer = null;


        //launch effect visual
        ParticleSystem _LaunchEffect_Left = null;
        ParticleSystem _LaunchEffect_Right = null;

        //camera settings
        Camera _MinigameCamera = null;
        GameObject _SodaPult_IntroCamera_Position = null;
        GameObject _SodaPult_PlayCamera_Position1 = null;
        float _MoveAttenuation;
        float _StartAttenuation;

        //side of board stuff
        GameObject RightSodaPult = null;
        GameObject LeftSodaPult = null;
        GameObject SodaCan = null;
        GameObject SodaCanExplosion = null;

        /// <summary>
        /// Aim limits in degrees. The X pair is the pitch range, -52 to -22, used both to choose
        /// aim and to scale launch force in SpawnShootingCan. The right launcher takes the Y pair
        /// as is (min 5, max -40), and the left takes it negated (min -5, max 40), so the two sides
        /// sweep mirrored yaw ranges.
        /// </summary>
        int rotationXMax = -22;
        int rotationXMin = -52;
        int rotateYMax = -40;
        int rotationYMin = 5;

        // Almost like firing postitions for the cannons on lefta nd right
        private class SodaPultObject
        {
            /// <summary>
            /// The launcher child named node_AIM, found in PlayState.EnterState. CannonRotate turns
            /// it, and SodaCanUpdate measures can distance from the left launcher's one.
            /// </summary>
            public GameObject GunObject;
            /// <summary>
            /// Range in seconds for the gap between cans inside a burst; a new gap is rolled after
            /// each can.
            /// </summary>
            public float minShootTimer = 0.5f;
            public float maxShootTimer = 2.5f;
            /// <summary>
            /// Seconds left before the next can's fire sequence starts; it counts down only while
            /// the launcher is not resting between bursts.
            /// </summary>
            public float shootDelay;

            //random shooting angels
            public Vector3 randomShootRotation = new Vector3();

            /// <summary>
            /// True while the launcher rests between bursts. Because it starts true, each launcher
            /// opens with a pause before its first burst.
            /// </summary>
            public bool waitForNextGunBurst = true;
            /// <summary>
            /// Countdown for the current rest. The value rolled when a burst begins is the rest
            /// that follows that burst.
            /// </summary>
            public float waitUntilNextShootBurstRandom = 0.5f;
            /// <summary>
            /// Fraction factor for the aiming Slerp, rolled between 1 and 4 with each new aim
            /// target.
            /// </summary>
            public float rotateSpeed = 5;
            public int randomShootAnglesY;
            public float randomShootAngles;
            /// <summary>
            /// Counts down from _ShootAnimDelay between starting the shoot animation and releasing
            /// the can. While it still equals the reset value, the animation has not been started
            /// for the current can.
            /// </summary>
            public float shootAnimDelay;
            public int maxAngleY;
            public int minAngleY;
            public int minAngleRotation;
            public int maxAngleRotation;
            /// <summary>
            /// Cans fired in the current burst; when it reaches randomSodaCounterResetVal the
            /// launcher goes back to resting.
            /// </summary>
            public int SodaCanCounter;
            public int randomSodaCounterResetVal;
            /// <summary>
            /// Spawn point for cans: its position and rotation place each can, and its forward axis
            /// sets the launch direction.
            /// </summary>
            public GameObject CanSpawnGo;

            public ParticleSystem ShootEffect;
            public Animation ShootAnim;

        }


        /// <summary>
        /// Range for SodaPultObject.rotateSpeed; higher values close on the aim target faster.
        /// </summary>
        float roatationSpeed_Max = 4f;
        float roatationSpeed_Min = 1f;
        SodaPultObject LeftSPO = new SodaPultObject();
        SodaPultObject RightSPO = new SodaPultObject();
        /// <summary>
        /// Launchers that Shoot, CannonRotate and the angle picker walk each frame;
        /// PlayState.EnterState fills it, left first, then right.
        /// </summary>
        List<SodaPultObject> SPO_List = new List<SodaPultObject>();

        // The time between soda can bursts
        float randomMinShotDownTimeBetweenBursts = 2f;
        /// <summary>
        /// Seconds of rest between bursts, rolled per burst for each launcher.
        /// </summary>
        float randomMaxShotDownTimeBetweenBursts = 5f;

        // The max and min on how many cans can go fired from the sodapults!
        int randomMinSodaCanCounterRest = 3;
        /// <summary>
        /// Range for how many cans one burst fires.
        /// </summary>
        int randomMaxSodaCanCounterRest = 10;

        float randomShootTime = 2.5f;

        /// <summary>
        /// Base launch force. SpawnShootingCan scales it by 0.5 to 1 depending on aim pitch, which
        /// gives 900 to 1800 across the pitch limits.
        /// </summary>
        float shootingForce = 1800;

        /// <summary>
        /// Seconds from starting the shoot animation to releasing the can, and the value
        /// shootAnimDelay is reset to after each can.
        /// </summary>
        float _ShootAnimDelay = 0.2f;

        List<BelviMex.AudioManager.LgSfxBank.SfxSettings> _TargetsHitSoundBank = new List<BelviMex.AudioManager.LgSfxBank.SfxSettings>();

        #region Initial Construction
        // Initialization
        private BbhMiniGame_SodaPultFsm()
        {
            // Starts the state chain at InitState.
            SwapState(new InitState());
        }

        /// <summary>
        /// Builds the shared instance on first use. Calls made before Destroy return that same
        /// object and do not run setup again.
        /// </summary>
        public static BbhMiniGame_SodaPultFsm Create()
        {
            if (Bbh.SodaPultFsm == null)
            {
                Bbh.SodaPultFsm = new BbhMiniGame_SodaPultFsm();
            }
            return Bbh.SodaPultFsm;
        }
        #endregion   

        #region Clean Up
        #endregion 


        #region Inner Classes

        /// <summary>
        /// Shared base for every state here; parentFsm gives each state access to the outer
        /// object's fields.
        /// </summary>
        class BaseState : LgFsmState<BbhMiniGame_SodaPultFsm>
        {

            /// <summary>
            /// Rolls a new aim target for one launcher: pitch between its X limits, yaw between its
            /// Y limits, zero roll, and a new turning speed. PlayState calls it once per launcher
            /// at start, and CannonRotate calls it whenever a gun comes within 2 degrees of its
            /// target, so the aim keeps sweeping.
            /// </summary>
            public void ChooseNewAngles(SodaPultObject SPO)
            {
                //choose new random values to consider
                SPO.randomShootAngles = CoreClasses.LgRandom.RandomInt(SPO.minAngleRotation, SPO.maxAngleRotation);
                SPO.randomShootAnglesY = CoreClasses.LgRandom.RandomInt(SPO.minAngleY, SPO.maxAngleY);

                //setting random values to angles
                SPO.randomShootRotation = new Vector3(SPO.randomShootAngles, SPO.randomShootAnglesY, 0);
                SPO.rotateSpeed = CoreClasses.LgRandom.RandomFloat(parentFsm.roatationSpeed_Min, parentFsm.roatationSpeed_Max);
            }
        }

        // Initializes things we need
        class InitState : BaseState
        {
            /// <summary>
            /// SetObjectsWithUID has to run before the swap, because every later state reads the
            /// objects it stores.
            /// </summary>
            protected override void EnterState()
            {

                SetObjectsWithUID();
                SetAudioBanksForMinigame();

                SwapState(new WaitFor_IntroState());
            }

            void SetAudioBanksForMinigame()
            {
            }


            /// <summary>
            /// Looks up the minigame's scene objects by fixed UIDs and keeps them on the outer
            /// object. The launchers are hidden here and shown only once play begins.
            /// </summary>
            void SetObjectsWithUID()
            {
                parentFsm._Ground = this.AssetManager.FindGameObjectByUID(1456259551);
                parentFsm._SodaPult_IntroCamera_Position = this.AssetManager.FindGameObjectByUID(1441057699);
                parentFsm._SodaPult_PlayCamera_Position1 = this.AssetManager.FindGameObjectByUID(1456187187);

                parentFsm._HitGroundEffect = this.AssetManager.FindGameObjectByUID(1456261247);
                // HitGroundHere draws from this pool of the impact effect.
                parentFsm._HitGroundPool = new LgGameObjectPool("HitGroundPool", parentFsm._HitGroundEffect, false, 20, 20);

                parentFsm.RightSodaPult = this.AssetManager.FindGameObjectByUID(1441129874);
                parentFsm.LeftSodaPult = this.AssetManager.FindGameObjectByUID(1441129873);
                parentFsm.RightSodaPult.SetActive(false);
                parentFsm.LeftSodaPult.SetActive(false);
                
                // The player container comes from the mode FSM. If its FbxObject child has a
                // camera drift component, that component is turned off before the intro attaches
                // the container to fixed camera points.
                parentFsm._PlayerContainer = Bbh.MiniGameModeFsm.Get_PlayerContainer();
                GameObject fbxObj = parentFsm._PlayerContainer.GameObjectFindChild("FbxObject");
                if (fbxObj != null && fbxObj.GetComponent<HuntCameraDrift>() != null)
                {
                    fbxObj.GetComponent<HuntCameraDrift>().enabled = false;
                }
                //organizes stuff relative to the intro - starting position state
                parentFsm._GameStuffContainer = this.AssetManager.FindGameObjectByUID(1456182094);
                parentFsm._IntroStuffContainer = this.AssetManager.FindGameObjectByUID(1456182093);
                parentFsm._LaunchEffect_Left = this.AssetManager.FindGameObjectByUID(1456182095).GetComponent<ParticleSystem>();
                parentFsm._LaunchEffect_Right = this.AssetManager.FindGameObjectByUID(1456185858).GetComponent<ParticleSystem>();

            }
        }

        // Wait here for an "intro" start message so we look like we're starting the play state.
        class WaitFor_IntroState : BaseState
        {
            /// <summary>
            /// Only StartIntro is listened for; nothing else happens in this state until it
            /// arrives.
            /// </summary>
            protected override void EnterState()
            {
                AddMessageHandler<BbhFsmMessages.Minigame.StartIntro>(StartIntro);
            }

            void StartIntro(BbhFsmMessages.Minigame.StartIntro m)
            {
                SwapState(new IntroState());
            }
        }

        /// <summary>
        /// Holds the player at the intro camera point for introOpeningTime seconds, then snaps to
        /// the play camera point and moves on.
        /// </summary>
        class IntroState : BaseState
        {
            private float movePlayerLerpTimer = 0;
            private float movePlayerLerpTimeLength = 2f;
            private Vector3 oldPosition = Vector3.zero;

            private bool movePlayerToStartingPosition = false;
            private bool StartedAnimationIntro = false;

            //setting game stuff not active
            protected override void EnterState()
            {
                this.parentFsm._GameStuffContainer.SetActive(false);
                this.parentFsm._IntroStuffContainer.SetActive(true);
                parentFsm._MoveAttenuation = 0.04f;
                // Parents the player container to the intro camera point and copies that point's
                // position and rotation, so the view matches it and follows it if it moves.
                oldPosition = parentFsm._SodaPult_IntroCamera_Position.transform.position;
                parentFsm._PlayerContainer.transform.parent = parentFsm._SodaPult_IntroCamera_Position.transform;
                parentFsm._PlayerContainer.transform.position = oldPosition;
                parentFsm._PlayerContainer.transform.rotation = parentFsm._SodaPult_IntroCamera_Position.transform.rotation;
                parentFsm._StartAttenuation = 0f;

            }

            private float openingTimer = 0;
            private float introOpeningTime = 5;

            /// <summary>
            /// The timer runs until it reaches 5 seconds. The flag set then is read at the top of
            /// the next update, so the camera move happens one frame later. Example: at 60 fps the
            /// timer passes 5 after about 300 frames, and the move runs on frame 301.
            /// </summary>
            protected override void FrameUpdate()
            {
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
            }

            /// <summary>
            /// Moves the player container under the play camera point, swaps the intro objects for
            /// the game objects and moves on. StartedAnimationIntro stops FrameUpdate from doing
            /// anything if it runs again before the swap takes effect.
            /// </summary>
            void SetCameraToStartingPosition()
            {
                oldPosition = parentFsm._PlayerContainer.transform.position;
                parentFsm._PlayerContainer.transform.parent = parentFsm._SodaPult_PlayCamera_Position1.transform;
                parentFsm._PlayerContainer.transform.position = parentFsm._SodaPult_PlayCamera_Position1.transform.position;
                parentFsm._PlayerContainer.transform.rotation = parentFsm._SodaPult_PlayCamera_Position1.transform.rotation; StartedAnimationIntro = true;
                parentFsm._GameStuffContainer.SetActive(true);
                parentFsm._IntroStuffContainer.SetActive(false);
                SwapState(new WaitFor_PlayState());
            }

            //the intro state is over now we can swap states to play state
            protected override void ExitState()
            {
                // Sent from ExitState, so IntroFinished goes out whenever this state is left.
                BroadcastMessage(BbhFsmMessages.Minigame.IntroFinished.Create());
            }
        }

        // Don't play until we get a start message
        class WaitFor_PlayState : BaseState
        {
            protected override void EnterState()
            {
                // Play begins only when MiniGameStart arrives.
                AddMessageHandler<BbhFsmMessages.Minigame.MiniGameStart>(MiniGameStart);
            }

            void MiniGameStart(BbhFsmMessages.Minigame.MiniGameStart m)
            {
                SwapState(new PlayState());
            }
        }

        // This is the real work
        class PlayState : BaseState
        {

            /// <summary>
            /// Minigame time, read from Bbh.CurrentMinigame each frame and compared with
            /// MaxAmountOfTime.
            /// </summary>
            float _TimeElapsed = 0;
            /// <summary>
            /// Set once the time limit passes. After that Shoot does nothing, and SodaCanUpdate
            /// ends play when no shot can is still active.
            /// </summary>
            bool bDoneSpawning = false;

            /// <summary>
            /// Collider sizes at zero distance; SodaCanUpdate multiplies them by the distance
            /// factor.
            /// </summary>
            float _StartingRadius = 0.4f;
            float _StartingHeight = 1.5f;
            /// <summary>
            /// Every can fired in this play session, in firing order; SodaCanUpdate checks them all
            /// each frame.
            /// </summary>
            List<GameObject> ShotCansList = new List<GameObject>();

            protected override void EnterState()
            {
                // Shows the launchers, then gives each SodaPultObject its aim child, animation,
                // limits, spawn point and launch effect.
                parentFsm.RightSodaPult.SetActive(true);
                parentFsm.LeftSodaPult.SetActive(true);

                // Iterating a Transform visits only its direct children; if several are named
                // node_AIM, the last one wins.
                foreach (Transform trans in parentFsm.LeftSodaPult.transform)
                {
                    if (trans.name == "node_AIM")
                    {
                        parentFsm.LeftSPO.GunObject = trans.gameObject;
                    }
                }

                parentFsm.LeftSPO.ShootAnim = parentFsm.LeftSodaPult.GetComponent<Animation>();
                parentFsm.LeftSPO.maxAngleRotation = parentFsm.rotationXMax;
                parentFsm.LeftSPO.minAngleRotation = parentFsm.rotationXMin;
                // The left launcher takes the Y limits negated, so it mirrors the right one.
                parentFsm.LeftSPO.maxAngleY = -parentFsm.rotateYMax;
                parentFsm.LeftSPO.minAngleY = -parentFsm.rotationYMin;
                parentFsm.LeftSPO.CanSpawnGo = AssetManager.FindGameObjectByUID( 1456190011);
                parentFsm.LeftSPO.ShootEffect = parentFsm._LaunchEffect_Left;

                foreach (Transform trans in parentFsm.RightSodaPult.transform)
                {
                    if (trans.name == "node_AIM")
                    {
                        parentFsm.RightSPO.GunObject = trans.gameObject;
                    }
                }

                parentFsm.RightSPO.ShootAnim = parentFsm.RightSodaPult.GetComponent<Animation>();
                parentFsm.RightSPO.maxAngleRotation = parentFsm.rotationXMax;
                parentFsm.RightSPO.minAngleRotation = parentFsm.rotationXMin;
                parentFsm.RightSPO.maxAngleY = parentFsm.rotateYMax;
                parentFsm.RightSPO.minAngleY = parentFsm.rotationYMin;
                parentFsm.RightSPO.CanSpawnGo = AssetManager.FindGameObjectByUID( 1456190012);
                parentFsm.RightSPO.ShootEffect = parentFsm._LaunchEffect_Right;

                parentFsm.SPO_List.Add(parentFsm.LeftSPO);
                parentFsm.SPO_List.Add(parentFsm.RightSPO);

                for (int i = 0; i < parentFsm.SPO_List.Count; i++)
                {
                    var SPO = parentFsm.SPO_List[i];
                    // Each launcher starts with its own random opening pause and first delay, so
                    // the two sides do not fire in step. The first can comes after both, for
                    // example after 2.3 + 1.7 s on one side and 4.1 + 2.6 s on the other. The
                    // burst length rolled here is rolled again when the opening pause ends.
                    SPO.randomSodaCounterResetVal = CoreClasses.LgRandom.RandomInt(parentFsm.randomMinSodaCanCounterRest, parentFsm.randomMaxSodaCanCounterRest);
                    SPO.waitUntilNextShootBurstRandom = CoreClasses.LgRandom.RandomFloat(2, 5);
                    SPO.shootDelay = CoreClasses.LgRandom.RandomFloat(1.5f, 3);
                    SPO.shootAnimDelay = parentFsm._ShootAnimDelay;
                    var clip = SPO.ShootAnim.GetClip("SodaPultShoot");
                    // The speed is set only when the launcher's Animation has this clip, so the
                    // indexer is never reached for a missing clip.
                    if (clip != null)
                    {
                        SPO.ShootAnim["SodaPultShoot"].speed = 1.5f;
                    }
                    ChooseNewAngles(SPO);
                }


                BroadcastMessage(BbhFsmMessages.Minigame.MiniGameStart.Create());
            }

            /// <summary>
            /// Each frame this refreshes the time, allows the dev skip, resizes and retires cans,
            /// turns the guns and fires. The time limit is checked last, so the frame that crosses
            /// it still fires.
            /// </summary>
            protected override void FrameUpdate()
            {
                base.FrameUpdate();

                _TimeElapsed = Bbh.CurrentMinigame.Time;

                // Developer shortcut: the P key skips the minigame and leaves play at once.
                if (Bbh.bIsDevUser && Input.GetKeyDown(KeyCode.P))
                {
                    Bbh.MiniGameModeFsm.SkipMiniGame();
                    Leave();
                }

                SodaCanUpdate();

                CannonRotate();

                Shoot();

                if (_TimeElapsed > Bbh.CurrentMinigame.MaxAmountOfTime)
                {
                    bDoneSpawning = true;
                    
                }
                
            }

            /// <summary>
            /// Moves each launcher through rest, countdown and fire. Example with a 3-can burst:
            /// the rest ends, and a burst length of 3 and the next rest are rolled. When shootDelay
            /// runs out the animation starts, and 0.2 s later a can fires and a new 0.5 to 2.5 s
            /// gap is rolled. After the third can the launcher rests again. The leftover shootDelay
            /// is not reset, so it adds to the first gap of the next burst.
            /// </summary>
            void Shoot()
            {
                if (!bDoneSpawning)
                {
                    for (int i = 0; i < parentFsm.SPO_List.Count; i++)
                    {
                        SodaPultObject SPO = parentFsm.SPO_List[i];
                        if (SPO.waitForNextGunBurst)
                        {
                            if (SPO.waitUntilNextShootBurstRandom <= 0)
                            {
                                // The counter restarts so the new burst counts from zero.
                                SPO.SodaCanCounter = 0;
                                SPO.randomSodaCounterResetVal = CoreClasses.LgRandom.RandomInt(parentFsm.randomMinSodaCanCounterRest, parentFsm.randomMaxSodaCanCounterRest);
                                SPO.waitUntilNextShootBurstRandom = CoreClasses.LgRandom.RandomFloat(parentFsm.randomMinShotDownTimeBetweenBursts, parentFsm.randomMaxShotDownTimeBetweenBursts);
                                SPO.waitForNextGunBurst = false;
                            }
                            else
                            {
                                SPO.waitUntilNextShootBurstRandom -= Time.deltaTime;
                            }
                        }

                        else if (SPO.shootDelay <= 0)
                        {

                            //only play shoot anim if it's reset
                            if (SPO.shootAnimDelay == parentFsm._ShootAnimDelay)
                            {
                                // The exact comparison holds because shootAnimDelay is set only
                                // from _ShootAnimDelay and has not yet been decremented, so the
                                // animation restarts once per can.
                                SPO.ShootAnim.Stop();
                                SPO.ShootAnim.Play();
                            }

                            //wait for shoot anim delay
                            SPO.shootAnimDelay -= Time.deltaTime;

                            if (SPO.shootAnimDelay <= 0)
                            {
                                SPO.SodaCanCounter++;

                                //spawn the can at the position of the gun
                                SpawnShootingCan(SPO);

                                SPO.shootDelay = CoreClasses.LgRandom.RandomFloat(SPO.minShootTimer, SPO.maxShootTimer);
                                SPO.shootAnimDelay = parentFsm._ShootAnimDelay;
                                Bbh.SoundPlayer.LaunchSodaCan();
                                // When the burst is complete the launcher rests; the gap rolled
                                // above still applies after that rest.
                                if (SPO.SodaCanCounter >= SPO.randomSodaCounterResetVal)
                                {
                                    SPO.waitForNextGunBurst = true;
                                }
                            }
                        }
                        else
                        {
                            parentFsm.SPO_List[i].shootDelay -= Time.deltaTime;
                        }
                    }
                }
            }

            /// <summary>
            /// Turns each gun toward its target with Slerp, using deltaTime * rotateSpeed as the
            /// fraction, so the motion eases in. At 60 fps and speed 3, about 5% of the remaining
            /// angle closes each frame. Once a gun is within 2 degrees, a new target is chosen
            /// instead, so the guns never settle.
            /// </summary>
            void CannonRotate()
            {
                for (int i = 0; i < parentFsm.SPO_List.Count; i++)
                {
                    SodaPultObject SPO = parentFsm.SPO_List[i];
                    var randomShootRotation = SPO.randomShootRotation;
                    if (Quaternion.Angle(Quaternion.Euler(randomShootRotation.x, randomShootRotation.y, randomShootRotation.z), SPO.GunObject.transform.rotation) >= 2)
                    {
                        SPO.GunObject.transform.rotation = Quaternion.Slerp(SPO.GunObject.transform.rotation,
                            Quaternion.Euler(randomShootRotation.x, randomShootRotation.y, randomShootRotation.z),
                            Time.deltaTime * SPO.rotateSpeed);
                    }
                    else
                    {
                        ChooseNewAngles(SPO);
                    }
                }
            }

            /// <summary>
            /// Fires one can taken from the mode FSM's target pool. It counts the can as an
            /// available target, places it at the launcher's spawn point, clears any leftover
            /// motion, and pushes it along the spawn point's forward axis.
            /// </summary>
            void SpawnShootingCan(SodaPultObject sObj)
            {
                Bbh.CurrentMinigame.AvailableTargetCount++;
                GameObject go = Bbh.MiniGameModeFsm.GetTargetFromPool();
                go.transform.position = sObj.CanSpawnGo.transform.position;
                go.transform.rotation = sObj.CanSpawnGo.transform.rotation;

                // Set projectile driven by it's angle
                float rotX = go.transform.rotation.eulerAngles.x;
                // Unity reports euler x in the range 0 to 360, so the pitch limits -22 and -52
                // become 338 and 308, and diff is 30. forceAdj = |(338 - rotX) / 30 * 0.5 - 1|, so
                // rotX 338 gives 1, 323 gives 0.75 and 308 gives 0.5: steeper aim fires with less
                // force.
                var t1 = 360 - Mathf.Abs(this.parentFsm.rotationXMax);
                var t2 = 360 - Mathf.Abs(this.parentFsm.rotationXMin);
                var diff = t1 - t2;

                float forceAdj = 1;
                forceAdj = Mathf.Abs((t1 - rotX) / (float)diff * .5f - 1f);

                CoreClasses.LgBaseClass.LogError("rotX: " + rotX + ", forceAdj: " + forceAdj);

                // Velocity and spin are zeroed first, so a reused can starts from rest before the
                // force is added.
                go.GetComponent<Rigidbody>().velocity = Vector3.zero;
                go.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
                go.GetComponent<Rigidbody>().AddForce(sObj.CanSpawnGo.transform.forward * (parentFsm.shootingForce * forceAdj));
                // Stopping before Play restarts the launch effect from its beginning even if it is
                // still playing.
                sObj.ShootEffect.Stop();
                sObj.ShootEffect.Play();
                ShotCansList.Add(go);

                //Spinning the soda on the axis
                GameObject childObj = go.transform.GetChild(0).gameObject;
                childObj.transform.localRotation = Quaternion.identity;
                Spin sd = childObj.GetComponent<Spin>();
                if (sd == null)
                {
                    sd = childObj.AddComponent<Spin>();
                }

                //a little bit variation on each axis
                var x = CoreClasses.LgRandom.RandomFloat(-0.1f, 0.1f);
                var y = CoreClasses.LgRandom.RandomFloat(-0.1f, 0.1f);
                var z = CoreClasses.LgRandom.RandomFloat(-0.1f, 0.1f);
                sd.rotationsPerSecond = new Vector3(x, y, z);
            }

            /// <summary>
            /// Grows each active can's colliders with its distance from the left gun and
            /// deactivates cans that fall below y = 0. Play ends when the time limit has passed and
            /// no listed can is active. If no can was ever fired, that happens on the first update
            /// after the limit.
            /// </summary>
            void SodaCanUpdate()
            {
                bool bAnyLeft = false;
                for (int i = 0; i < ShotCansList.Count; i++)
                {
                    GameObject ObjInShotCansList = ShotCansList[i];

                    if (ObjInShotCansList.activeSelf)
                    {

                        //increase the size of the object after it has been shot to account for distance
                        var distance = Vector3.Distance(ObjInShotCansList.transform.position, parentFsm.LeftSPO.GunObject.transform.position);
                        //divide the distance by 100 and add to a multiplier to account for distance then increase size perportiona<y
                        float distMulti = 1 + distance / 100;
                        var capsuleCollider = ObjInShotCansList.GetComponent<CapsuleCollider>();
                        if (capsuleCollider != null)
                        {
                            capsuleCollider.radius = _StartingRadius * distMulti;
                            capsuleCollider.height = _StartingHeight * distMulti;
                            var sphereCollider = ObjInShotCansList.GetComponent<SphereCollider>();
                            if (sphereCollider != null)
                            {
                                // The sphere follows the capsule only when both exist; its radius
                                // is half the capsule height plus a small margin.
                                sphereCollider.radius = (capsuleCollider.height / 2) + .01f;
                            }
                        }
                        if (ObjInShotCansList.transform.position.y < 0)
                        {
                            ObjInShotCansList.SetActive(false);
                        }

                    }

                    // Checked again after the y test, so a can deactivated this frame no longer
                    // counts as left.
                    if (ObjInShotCansList.activeSelf)
                    {
                        bAnyLeft = true;
                    }
                }

                if (bDoneSpawning && !bAnyLeft)
                {
                    Leave();
                }
            }

            /// <summary>
            /// Moves on to waiting for completion and announces the end of play; both the normal
            /// finish and the dev skip come through here.
            /// </summary>
            void Leave()
            {
                SwapState(new WaitFor_FinishedState());
                BroadcastMessage(BbhFsmMessages.Minigame.MiniGameEnd.Create());
            }
        }

        // Waits for game to finish
        class WaitFor_FinishedState : BaseState
        {
            protected override void EnterState()
            {
                // Teardown starts only when MinigameComplete arrives.
                AddMessageHandler<BbhFsmMessages.Minigame.MinigameComplete>(MinigameComplete);
            }

            void MinigameComplete(BbhFsmMessages.Minigame.MinigameComplete m)
            {
                SwapState(new LeaveState());
            }
        }

        class LeaveState : BaseState
        {
            protected override void EnterState()
            {
                // Teardown runs from a frame update handler set here rather than directly on
                // entry, with DelayFrameUpdate(0.01f) called first.
                DelayFrameUpdate(0.01f);
                SetFrameUpdateHandler(Done);
            }

            void Done()
            {
                // Clearing its own handler before Destroy keeps Done from running a second time.
                SetFrameUpdateHandler(null);
                parentFsm.Destroy();
            }
        }

        

        #endregion
    }
}
