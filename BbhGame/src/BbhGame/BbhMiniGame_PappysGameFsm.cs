/*
 * Runs one minigame as a chain of states: setup, wait for the intro message, an intro that plays a
 * Pappy clip and then glides the player container to the first tier camera, wait for the start
 * message, timed play, wait for completion, and teardown. The shared fields hold scene objects
 * found at setup, Pappy's animation and audio flags, and the movement easing values. The nested
 * states all read and write these through parentFsm. During play, targets are placed at three
 * tiers of spawn points in turn, and the player moves to each tier's camera as time passes or
 * targets run out.
 */
using BelviMex;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmMessages;
using UnityEngine;
using System.Collections.Generic;

namespace BbhGame
{
    public class BbhMiniGame_PappysGameFsm : LgFsm
    {
        //  Settings
        private string _MiniGameBundleName;
        /// <summary>
        /// Scene objects and settings shared by every state through parentFsm.
        /// </summary>
        private GameObject _MinigameEnvironment = null;
        private GameObject _PlayerAvatar = null;
        private GameObject _PlayerContainer;
        private GameObject _TargetObject;
        private GameObject _TargetHitEffect;
        private Camera _MinigameCamera;
        private List<GameObject> _DestroyList = new List<GameObject>();
        private Dictionary<string, string> _AssetsToInstantiate_Dict = new Dictionary<string, string>();
        private float _MiniGameMaxTime = 30.0f;
        List<GameObject> _TargetLocationContainer = new List<GameObject>();
        private List<GameObject> _DestroyedTargets = new List<GameObject>();

        //  Pappy Gesture Variables
        private float _Pappy_AudioClipLength;
        /// <summary>
        /// Set when a random yelling clip starts, so PlayState's CheckOnPappyAnimations knows to
        /// return Pappy to RockIdle once that clip ends.
        /// </summary>
        private bool _Pappy_PlayingAnim = false;
        /// <summary>
        /// Set together with _Pappy_AudioAlreadyPlaying by a hit, and cleared by PlayState's
        /// HandlePappyAudio once _Pappy_AudioClipLength has elapsed. Until then a second hit
        /// records no new sound length.
        /// </summary>
        private bool _Pappy_WasHitWithBullet = false;
        /// <summary>
        /// Blocks yelling sounds from overlapping; it is cleared only by HandlePappyAudio's timer.
        /// </summary>
        private bool _Pappy_AudioAlreadyPlaying = false;

        //  Pappy Content
        private GameObject _Pappy_TierCam_One;
        /// <summary>
        /// Each tier has a camera position the player container moves to and a parent object whose
        /// children are target spawn points.
        /// </summary>
        private GameObject _Pappy_TierCam_Two;
        private GameObject _Pappy_TierCam_Three;
        private GameObject _Pappy_PappyObject;
        private GameObject _Pappy_PappyChair;
        private GameObject _Pappy_IntroCamera;
        /// <summary>
        /// Compared against a 0–100 random roll per spawn point in SetLocationsOfTargets; a roll at
        /// or below this value keeps the target parented to that point.
        /// </summary>
        private int _Pappy_TierPercentOfObjectsSpawned = 60;
        private List<GameObject> _Pappy_SpawnLocationParents = new List<GameObject>();
        private GameObject _Pappy_SpawnLocationTierOne;
        private GameObject _Pappy_SpawnLocationTierTwo;
        private GameObject _Pappy_SpawnLocationTierThree;
        /// <summary>
        /// Clip name checked with Animation.IsPlaying to detect when Pappy's current clip has
        /// finished; it must be updated whenever a clip is crossfaded in.
        /// </summary>
        private string _Pappy_CurrentAnimName = string.Empty;
        private List<BelviMex.AnimationManager.LgAnimationBank.AnimationSettings> _Pappy_PappyYelling_AnimBank = new List<BelviMex.AnimationManager.LgAnimationBank.AnimationSettings>();

        //  Move Player Settings
        private float _MoveAttenuation;
        /// <summary>
        /// _MoveAttenuation is the per-frame fraction of the remaining distance covered once easing
        /// is complete (0.04 in the intro, 0.02 in play). _StartAttenuation ramps from 0 toward 1
        /// by deltaTime and is reset to 0 at the start of each move.
        /// </summary>
        private float _StartAttenuation;


        /// <summary>
        /// Private so instances come only from Create; the machine starts in InitState.
        /// </summary>
        private BbhMiniGame_PappysGameFsm()
        {
            SwapState( new InitState() );
        }

        public static BbhMiniGame_PappysGameFsm Create()
        {
            return new BbhMiniGame_PappysGameFsm();
        }

        //  =======================================
        //  -------- Sound and animation
        //  =======================================

        public void PlayHitPappySfx()
        {
            // A hit swaps Pappy straight to the Youch clip and takes the hit branch of
            // PappyYellingAudio.
            AnimationManager.PlayCrossfadeAnimation( _Pappy_PappyObject, BbhMiniGameAnimBank.Animations.Pappy_Youch );
            PappyYellingAudio( true );
        }

        public void PlayPappyReactionSfx()
        {
            AnimatePappyYelling();
        }

        public void PlayTargetHitSfx()
        {
            Bbh.SoundPlayer.CeramicObjectsExplodingAudio();
        }

        //  =======================================
        //  -------- Destroy
        //  =======================================

        public override void Destroy()
        {
            // Tears down the machine, destroys any non-null objects gathered in _DestroyList,
            // notifies the asset manager, and broadcasts that this screen closed. LeaveState's
            // Done calls it.
            base.Destroy();

            for ( int i = 0; i < _DestroyList.Count; i++ )
            {
                if ( _DestroyList[i] != null )
                    GameObject.Destroy( _DestroyList[i] );
            }
            _DestroyList.Clear();

            AssetManager.NotifyAssetsDeleted();

            BroadcastMessage( BbhFsmMessages.Gui.ScreenClosed.Create( GetDefaultName<BbhMiniGame_PappysGameFsm>(), false ) );
        }

        //  =======================================
        //  -------- Generic functionalities
        //  =======================================

        void AnimatePappyYelling()
        {
            _Pappy_PlayingAnim = true;

            // Picks one of the yelling clips filled in by SetPappysAnimations; the bank must not
            // be empty here.
            int random = LgRandom.RandomInt( 0, _Pappy_PappyYelling_AnimBank.Count - 1 );
            AnimationManager.PlayCrossfadeAnimation( _Pappy_PappyObject, _Pappy_PappyYelling_AnimBank[random] );
            _Pappy_CurrentAnimName = _Pappy_PappyYelling_AnimBank[random].clip.name;

            PappyYellingAudio( false );
        }

        /// <summary>
        /// Records how long Pappy's current sound lasts so HandlePappyAudio can clear the flags
        /// afterwards. A hit is ignored only while a previous hit is still timing, not while a yell
        /// is, so a hit can start over a yell. A yell is ignored while any sound is timing.
        /// </summary>
        void PappyYellingAudio( bool PlayerHitPappy )
        {
            if ( PlayerHitPappy )
            {
                if ( !_Pappy_WasHitWithBullet )
                {
                    _Pappy_AudioAlreadyPlaying = true;
                    _Pappy_WasHitWithBullet = true;
                    _Pappy_AudioClipLength = Bbh.SoundPlayer.PappyHitSoundReturnTimeLength();
                }
            }
            else
            {
                if ( !_Pappy_AudioAlreadyPlaying )
                {
                    _Pappy_AudioAlreadyPlaying = true;
                    _Pappy_AudioClipLength = Bbh.SoundPlayer.PappyYellingSoundReturnTimeLength();
                }
            }
        }



        //  =======================================
        //
        //  States
        //
        //  =======================================

        class BaseState : LgFsmState<BbhMiniGame_PappysGameFsm>
        {
            /// <summary>
            /// Places one pooled target at each direct child of spawnLocationTier, copying that
            /// child's position and rotation. A child named "PappySpawnLocation" always gets its
            /// target parented to Pappy's chair. Other children keep their target only if the
            /// random roll passes. A target that fails the roll still takes the spawn pose but is
            /// not reparented.
            /// </summary>
            protected void SetLocationsOfTargets( GameObject spawnLocationTier )
            {
                //  Setting Locations
                foreach ( Transform obj in spawnLocationTier.transform )
                {
                    GameObject target = Bbh.MiniGameModeFsm.GetTargetFromPool();

                    target.transform.position = obj.position;
                    target.transform.rotation = obj.rotation;

                    if ( obj.gameObject.name != "PappySpawnLocation" )
                    {
                        int objectInit = LgRandom.RandomInt( 0, 100 );

                        if ( objectInit <= parentFsm._Pappy_TierPercentOfObjectsSpawned )
                        {
                            target.transform.parent = obj;
                        }
                    }
                    else
                    {
                        target.transform.parent = parentFsm._Pappy_PappyChair.transform;
                    }
                }
            }

            /// <summary>
            /// Eases startPos toward targetPos by a fraction of the remaining gap each frame,
            /// giving a fast start that slows near the end. The fraction is _MoveAttenuation times
            /// _StartAttenuation, with a floor of 0.01. Example in play (0.02): in the first frames
            /// the product is tiny, so the 0.01 floor applies; after about a second
            /// _StartAttenuation reaches 1 and each frame covers 2% of the gap, so 10 units away
            /// moves 0.2.
            /// </summary>
            protected Vector3 MovePlayerOverTime( Vector3 startPos, Vector3 targetPos )
            {
                Vector3 result = startPos;

                // The += writes the incremented value to the field before clamping, so the ramp
                // builds up across calls; the clamp caps it at 1.
                parentFsm._StartAttenuation = LgMath.Clamp( parentFsm._StartAttenuation += Time.deltaTime, 0.01f, 1.0f );

                result = result + ( targetPos - startPos ) * Mathf.Max( parentFsm._MoveAttenuation * parentFsm._StartAttenuation, 0.01f );

                return result;
            }
        }


        //  =======================================
        //  -------- Init
        //  =======================================

        class InitState : BaseState
        {
            protected override void EnterState()
            {
                // Order matters: scene objects must be found before the tier-one spawn points are
                // used and before Pappy's clips are played.
                SetObjectsWithUID();
                SetLocationsOfTargets( parentFsm._Pappy_SpawnLocationTierOne );
                SetPappysAnimations();
                CachePappyAnimations();

                SwapState( new WaitFor_IntroState() );
            }

            /// <summary>
            /// Resolves the cameras, spawn tiers, Pappy and his chair from fixed asset IDs, and
            /// takes the player container from the mode FSM. Later states dereference these without
            /// null checks.
            /// </summary>
            private void SetObjectsWithUID()
            {
                //  Setting the objects and animations we need to shuffle over
                parentFsm._Pappy_TierCam_One = AssetManager.FindGameObjectByUID( 1430247738 );
                parentFsm._Pappy_TierCam_Two = AssetManager.FindGameObjectByUID( 1430247739 );
                parentFsm._Pappy_TierCam_Three = AssetManager.FindGameObjectByUID( 1430247740 );

                parentFsm._Pappy_IntroCamera = AssetManager.FindGameObjectByUID( 1430165518 );
                parentFsm._Pappy_SpawnLocationTierOne = AssetManager.FindGameObjectByUID( 1430405838 );
                parentFsm._Pappy_SpawnLocationTierTwo = AssetManager.FindGameObjectByUID( 1430405839 );
                parentFsm._Pappy_SpawnLocationTierThree = AssetManager.FindGameObjectByUID( 1430405840 );
                parentFsm._Pappy_PappyObject = AssetManager.FindGameObjectByUID( 1430342260 );
                parentFsm._Pappy_PappyChair = AssetManager.FindGameObjectByUID( 1430357548 );
                parentFsm._PlayerContainer = Bbh.MiniGameModeFsm.Get_PlayerContainer();
            }

            private void SetPappysAnimations()
            {
                //  Filling up the Pappy bank with animations preload on the object

                //  Yells
                parentFsm._Pappy_PappyYelling_AnimBank.Add( BbhMiniGameAnimBank.Animations.Pappy_Dangnabit );
                parentFsm._Pappy_PappyYelling_AnimBank.Add( BbhMiniGameAnimBank.Animations.Pappy_Dernfool );
                parentFsm._Pappy_PappyYelling_AnimBank.Add( BbhMiniGameAnimBank.Animations.Pappy_WachIt );
            }

            /// <summary>
            /// Plays every clip used later once through PlayAnimation with both flags false, before
            /// any crossfade to them.
            /// </summary>
            private void CachePappyAnimations()
            {
                for ( int i = 0; i < parentFsm._Pappy_PappyYelling_AnimBank.Count; i++ )
                {
                    AnimationManager.PlayAnimation( parentFsm._Pappy_PappyObject, parentFsm._Pappy_PappyYelling_AnimBank[i], false, false );
                }

                AnimationManager.PlayAnimation( parentFsm._Pappy_PappyObject, BbhMiniGameAnimBank.Animations.Pappy_Youch, false, false );
                AnimationManager.PlayAnimation( parentFsm._Pappy_PappyObject, BbhMiniGameAnimBank.Animations.Pappy_RockIdle, false, false );
            }
        }

        //  =======================================
        //  -------- WaitFor_IntroState
        //  =======================================

        class WaitFor_IntroState : BaseState
        {
            protected override void EnterState()
            {
                // Waits here until a StartIntro message arrives.
                AddMessageHandler<BbhFsmMessages.Minigame.StartIntro>( StartIntro );
            }

            private void StartIntro( BbhFsmMessages.Minigame.StartIntro m )
            {
                SwapState( new IntroState() );
            }
        }

        //  =======================================
        //  -------- Intro
        //  =======================================

        class IntroState : BaseState
        {
            /// <summary>
            /// These timer fields are not read by this state; movement uses the shared attenuation
            /// fields.
            /// </summary>
            float movePlayerLerpTimer = 0.0f;
            float movePlayerLerpTimeLength = 2.0f;
            bool movePlayerToStartingPosition = false;
            Vector3 oldPosition = Vector3.zero;

            protected override void EnterState()
            {
                base.EnterState();

                // Snaps the player container onto the intro camera and resets the easing ramp, so
                // the later glide to tier one starts slowly from there.
                parentFsm._MoveAttenuation = 0.04f;
                oldPosition = parentFsm._Pappy_IntroCamera.transform.position;
                parentFsm._PlayerContainer.transform.position = oldPosition;
                parentFsm._StartAttenuation = 0.0f;

                AnimationManager.PlayCrossfadeAnimation( parentFsm._Pappy_PappyObject, BbhMiniGameAnimBank.Animations.Pappy_Dangnabit );
                // Stored so FrameUpdate can tell when the intro clip has ended.
                parentFsm._Pappy_CurrentAnimName = BbhMiniGameAnimBank.Animations.Pappy_Dangnabit.clip.name;

                Bbh.SoundPlayer.PappyMoonShineBonusAudio();
            }

            protected override void FrameUpdate()
            {
                // The flag is checked before the clip test below, so movement begins on the frame
                // after the intro clip ends.
                if ( movePlayerToStartingPosition )
                {
                    SetCameraToStartingPosition();
                }

                //  Check when we should move - when our animations are complete
                if ( !parentFsm._Pappy_PappyObject.GetComponent<Animation>().IsPlaying( parentFsm._Pappy_CurrentAnimName ) )
                {
                    movePlayerToStartingPosition = true;

                    AnimationManager.PlayCrossfadeAnimation( parentFsm._Pappy_PappyObject, BbhMiniGameAnimBank.Animations.Pappy_RockIdle );
                    parentFsm._Pappy_CurrentAnimName = BbhMiniGameAnimBank.Animations.Pappy_RockIdle.clip.name;
                }
            }

            void SetCameraToStartingPosition()
            {
                oldPosition = parentFsm._PlayerContainer.transform.position;

                //  Move Player to starting position
                parentFsm._PlayerContainer.transform.position = MovePlayerOverTime( oldPosition, parentFsm._Pappy_TierCam_One.transform.position );

                // Once within 0.1 units of the tier-one camera, the intro ends; ExitState then
                // broadcasts IntroFinished.
                if ( Vector3.Distance( parentFsm._Pappy_TierCam_One.transform.position, parentFsm._PlayerContainer.transform.position ) < 0.1f )
                {
                    SwapState( new WaitFor_PlayState() );
                }
            }

            protected override void ExitState()
            {
                BroadcastMessage( BbhFsmMessages.Minigame.IntroFinished.Create() );
            }
        }

        //  =======================================
        //  -------- WaitFor_PlayState
        //  =======================================

        class WaitFor_PlayState : BaseState
        {
            protected override void EnterState()
            {
                // Waits for a MiniGameStart message before entering PlayState.
                AddMessageHandler<BbhFsmMessages.Minigame.MiniGameStart>( MiniGameStart );
            }

            private void MiniGameStart( BbhFsmMessages.Minigame.MiniGameStart m )
            {
                SwapState( new PlayState() );
            }
        }

        //  =======================================
        //  -------- PlayState
        //  =======================================

        class PlayState : BaseState
        {
            private Vector3 oldPosition;
            private Vector3 newPosition;
            private bool playerMovingBetweenTiers = false;
            /// <summary>
            /// 0, 1 or 2: which tier the player is at or heading to; it only moves forward.
            /// </summary>
            private int currentCameraState = 0;
            private float movePlayerLerpTimer = 0.0f;
            private float pappyAudioTimer = 0.0f;
            private float _TimeElapsed;
            private float movePlayerLerpTimeLength = 2.0f;

            protected override void EnterState()
            {
                // Half the intro's step size, so tier-to-tier moves are slower.
                parentFsm._MoveAttenuation = 0.02f;

                BroadcastMessage( BbhFsmMessages.Minigame.MiniGameStart.Create() );

                AnimationManager.PlayCrossfadeAnimation( parentFsm._Pappy_PappyObject, BbhMiniGameAnimBank.Animations.Pappy_RockIdle );
                parentFsm._Pappy_CurrentAnimName = BbhMiniGameAnimBank.Animations.Pappy_RockIdle.clip.name;

                Bbh.SoundPlayer.PappyGetOffMyProperty();
            }

            protected override void FrameUpdate()
            {
                base.FrameUpdate();

                bool shouldStartTimer = true;

                if ( shouldStartTimer )
                    Bbh.MiniGameModeFsm.StartMiniGameTimer();

                // Play time comes from the current minigame record, not from this state; it drives
                // both the time-out and the tier thresholds.
                _TimeElapsed = Bbh.CurrentMinigame.Time;

                // Dev-only shortcut: P skips the minigame through the mode FSM and ends play.
                if ( Bbh.bIsDevUser && Input.GetKeyDown( KeyCode.P ) )
                {
                    Bbh.MiniGameModeFsm.SkipMiniGame();
                    Leave();
                }

                // Ends play once elapsed time passes the minigame's maximum.
                if ( _TimeElapsed > Bbh.CurrentMinigame.MaxAmountOfTime )
                {
                    Leave();
                }

                CheckOnPappyAnimations();
                PlayerPosition();
                CheckPlayerNeedsToMoveToNewTier();
                HandlePappyAudio();
            }

            void CheckOnPappyAnimations()
            {
                // Returns Pappy to RockIdle only after a yelling clip started by
                // AnimatePappyYelling has finished.
                if ( parentFsm._Pappy_PlayingAnim && !parentFsm._Pappy_PappyObject.GetComponent<Animation>().IsPlaying( parentFsm._Pappy_CurrentAnimName ) )
                {
                    parentFsm._Pappy_PlayingAnim = false;

                    AnimationManager.PlayCrossfadeAnimation( parentFsm._Pappy_PappyObject, BbhMiniGameAnimBank.Animations.Pappy_RockIdle );
                    parentFsm._Pappy_CurrentAnimName = BbhMiniGameAnimBank.Animations.Pappy_RockIdle.clip.name;
                }
            }

            /// <summary>
            /// Times the sound recorded by PappyYellingAudio and clears both audio flags once its
            /// length has passed, allowing the next yell or hit sound.
            /// </summary>
            void HandlePappyAudio()
            {
                if ( parentFsm._Pappy_AudioAlreadyPlaying )
                {
                    pappyAudioTimer += Time.deltaTime;

                    if ( pappyAudioTimer >= parentFsm._Pappy_AudioClipLength )
                    {
                        parentFsm._Pappy_AudioAlreadyPlaying = false;
                        parentFsm._Pappy_WasHitWithBullet = false;
                        pappyAudioTimer = 0.0f;
                    }
                }
            }

            /// <summary>
            /// Moves to the next tier when almost all targets are destroyed or time passes a third
            /// (tier two) or two thirds (tier three) of the maximum. With a 30 s maximum that is
            /// after 9.9 s and 19.8 s. Each step spawns the next tier's targets, aims the glide at
            /// its camera and restarts the easing ramp. The early return keeps it to at most one
            /// step per frame. At the last tier only destroying every target ends play early.
            /// </summary>
            void CheckPlayerNeedsToMoveToNewTier()
            {
                if ( currentCameraState == 0 )
                {
                    if ( Bbh.MiniGameModeFsm.AlmostAllTargetsDestroyed() || _TimeElapsed > Bbh.CurrentMinigame.MaxAmountOfTime * 0.33f )
                    {
                        SetLocationsOfTargets( parentFsm._Pappy_SpawnLocationTierTwo );
                        movePlayerLerpTimer = 0.0f;
                        newPosition = parentFsm._Pappy_TierCam_Two.transform.position;
                        currentCameraState += 1;
                        playerMovingBetweenTiers = true;
                        parentFsm._StartAttenuation = 0.0f;
                        return;
                    }
                }

                //  =======================================

                if ( currentCameraState == 1 )
                {
                    if ( Bbh.MiniGameModeFsm.AlmostAllTargetsDestroyed() || _TimeElapsed > Bbh.CurrentMinigame.MaxAmountOfTime * 0.66f )
                    {
                        SetLocationsOfTargets( parentFsm._Pappy_SpawnLocationTierThree );
                        movePlayerLerpTimer = 0.0f;
                        newPosition = parentFsm._Pappy_TierCam_Three.transform.position;
                        currentCameraState += 1;
                        playerMovingBetweenTiers = true;
                        parentFsm._StartAttenuation = 0.0f;
                        return;
                    }
                }

                //  =======================================
                
                if ( currentCameraState == 2 )
                {
                    if ( Bbh.MiniGameModeFsm.AllTargetsDestroyed() )
                    {
                        Leave();
                    }
                }
            }

            /// <summary>
            /// Glides the player toward the current tier camera while a move is active, stopping
            /// within 0.05 units, a tighter limit than the intro's 0.1.
            /// </summary>
            void PlayerPosition()
            {
                if ( playerMovingBetweenTiers )
                {
                    oldPosition = parentFsm._PlayerContainer.transform.position;

                    //  Move Player to the next tier
                    parentFsm._PlayerContainer.transform.position = MovePlayerOverTime( oldPosition, newPosition );

                    if ( Vector3.Distance( newPosition, parentFsm._PlayerContainer.transform.position ) < 0.05f )
                    {
                        playerMovingBetweenTiers = false;
                    }
                }
            }

            /// <summary>
            /// Switches to waiting for completion, then broadcasts MiniGameEnd.
            /// </summary>
            void Leave()
            {
                SwapState( new WaitFor_FinishedState() );
                BroadcastMessage( BbhFsmMessages.Minigame.MiniGameEnd.Create() );
            }
        }

        //  =======================================
        //  -------- WaitFor_FinishedState
        //  =======================================

        class WaitFor_FinishedState : BaseState
        {
            protected override void EnterState()
            {
                // Waits for a MinigameComplete message before teardown.
                AddMessageHandler<BbhFsmMessages.Minigame.MinigameComplete>( MinigameComplete );
            }

            private void MinigameComplete( BbhFsmMessages.Minigame.MinigameComplete m )
            {
                SwapState( new LeaveState() );
            }
        }

        //  =======================================
        //  -------- LeaveState
        //  =======================================

        class LeaveState : BaseState
        {
            protected override void EnterState()
            {
                // Delays the frame update slightly, then runs Done.
                DelayFrameUpdate( 0.01f );
                SetFrameUpdateHandler( Done );
            }

            private void Done()
            {
                // Clears the handler first so Done runs only once before the machine destroys
                // itself.
                SetFrameUpdateHandler( null );
                parentFsm.Destroy();
            }
        }
    }
}
