/*
 * Shows the level-up celebration as a chain of states that share the outer instance's fields
 * through parentFsm. InitState loads the LevelUp prefab, caches its parts by UID and hides them.
 * AnimatingInState fades the screen in, applies the next level's powerup unlock and metrics, and
 * eases the star from a start point to the prefab's centre. IdleState grants any cash reward and
 * waits for the server's reply. AnimatingOutState plays the closing animations backwards and then
 * calls Destroy. Bbh.LevelUpScreen holds the one open instance until Destroy clears it.
 */
using UnityEngine;

using Type = System.Type;
using BelviMex;
using static BelviMex.LgFsmMessages;

namespace BbhGame
{
    public class BbhLevelUpScreenFsm : LgFsm
    {
        #region Variables

        /// <summary>
        /// Set by CloseThisScreen and polled by IdleState on each update, so the request only takes
        /// effect once IdleState is running.
        /// </summary>
        private bool bDoDestroyMe = false;
        private bool bCanceled = false;

        // UI
        private GameObject _MainPrefab;
        /// <summary>
        /// _MainPrefab is the UID-found object that Destroy removes; _MainRoot carries the
        /// AnimatedAlpha that hides or shows the screen and the Animation that AnimatingOutState
        /// waits on.
        /// </summary>
        private GameObject _MainRoot;

        /// <summary>
        /// Backdrop that is faded in on entry and faded out on exit; its Animation component must
        /// also stop before the screen is destroyed.
        /// </summary>
        private GameObject _Fade;

        /// <summary>
        /// Parent of the star animation; it is parked 3000 units up until WaitToStart moves it to
        /// _StartPos.
        /// </summary>
        private GameObject _LevelUpAnimRoot;
        private UILabel _LevelLabel;

        private ParticleSystem _Particles_Star;
        private ParticleSystem _Particles_Explode;

        /// <summary>
        /// Data for the level being reached (current level + 1). It is filled in AnimatingInState
        /// and read by IdleState for the cash reward, so IdleState depends on AnimatingInState
        /// having run first.
        /// </summary>
        private LevelData.LevelInfo _LevelInfo;
        #endregion
        #region Constructors

        public BbhLevelUpScreenFsm()
        {
            // The machine starts in InitState, which builds the UI and then chains on to the
            // animation states.
            SwapState(new InitState());
        }

        /// <summary>
        /// Returns the instance held in Bbh.LevelUpScreen and builds one only when none is open, so
        /// repeated calls while the screen shows do not load a second prefab.
        /// </summary>
        public static BbhLevelUpScreenFsm Create()
        {
            if (Bbh.LevelUpScreen == null)
                Bbh.LevelUpScreen = new BbhLevelUpScreenFsm();

            return Bbh.LevelUpScreen;
        }

        #endregion

        #region Externally Accessible Methods

        /// <summary>
        /// Only raises a flag; the close begins on IdleState's next update, so a call made earlier
        /// is acted on once IdleState starts.
        /// </summary>
        public void CloseThisScreen()
        {
            bDoDestroyMe = true;
        }

        /// <summary>
        /// Called by AnimatingOutState once the closing animations stop. Clearing Bbh.LevelUpScreen
        /// lets Create build a fresh screen next time, and ScreenClosed passes this type's default
        /// name and bCanceled to listeners.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            GameObject.Destroy(_MainPrefab);
            AssetManager.NotifyAssetsDeleted();
            
            Bbh.LevelUpScreen = null;
            BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(GetDefaultName<BbhLevelUpScreenFsm>(), bCanceled));
        }

        #endregion

        #region Sub Classes

        class BaseState : LgNguiFsmState<BbhLevelUpScreenFsm>
        {
        }

        class InitState : BaseState
        {
            protected override void EnterState()
            {
                base.EnterState();

                // Instantiates the prefab under the shared UI root and resets its local transform,
                // so it sits at the root's origin with no leftover offset, rotation or scale.
                Object levelUpPrefab = AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "LevelUp", typeof(GameObject));
                GameObject prefabObject = AssetManager.InstantiatePrefab(levelUpPrefab);
                prefabObject.transform.parent = BbhMainFsm._UiScreenRoot.transform;
                prefabObject.transform.localPosition = Vector3.zero;
                prefabObject.transform.localRotation = Quaternion.identity;
                prefabObject.transform.localScale = Vector3.one;

                // Parts are found by fixed UIDs, which only works after the prefab is
                // instantiated. The root and fade start fully transparent so nothing shows before
                // AnimatingInState.
                parentFsm._MainPrefab = this.AssetManager.FindGameObjectByUID(1428947794);
                parentFsm._MainRoot = this.AssetManager.FindGameObjectByUID(1428947795);
                parentFsm._MainRoot.GetComponent<AnimatedAlpha>().alpha = 0;

                parentFsm._Fade = this.AssetManager.FindGameObjectByUID(1428947796);
                parentFsm._Fade.GetComponent<AnimatedAlpha>().alpha = 0;

                parentFsm._LevelUpAnimRoot = this.AssetManager.FindGameObjectByUID(1428947797);
                parentFsm._LevelUpAnimRoot.transform.localPosition = new Vector3(0, 3000, 0); // Hide far off screen for now

                parentFsm._LevelLabel = this.AssetManager.FindGameObjectByUID(1428947798).GetComponent<UILabel>();
                // Shows the level being reached; for example, a player at level 4 sees 5.
                parentFsm._LevelLabel.text = (Bbh.CurrentPlayer.LevelInfo.Level + 1).ToString();

                parentFsm._Particles_Star = this.AssetManager.FindGameObjectByUID(1428953640).GetComponent<ParticleSystem>();
                parentFsm._Particles_Explode = this.AssetManager.FindGameObjectByUID(1428953641).GetComponent<ParticleSystem>();

                parentFsm._Particles_Star.Stop();
                parentFsm._Particles_Explode.Stop();
                // ParticleSystem.startDelay is in seconds, so when WaitToStart plays the explosion
                // it appears 0.35 s later.
                parentFsm._Particles_Explode.startDelay = 0.35f;

                SwapState(new AnimatingInState());
            }
        }

        /// <summary>
        /// Fades the screen in, records the unlock and metrics, and then, after an initial delay,
        /// slides the star toward the prefab's centre with an easing-out motion.
        /// </summary>
        class AnimatingInState : BaseState
        {
            Vector3 _StartPos;
            Vector3 _TargetPos;
            Vector3 _CurrentPos;

            float _Attenuation;

            protected override void EnterState()
            {
                parentFsm._MainRoot.GetComponent<AnimatedAlpha>().alpha = 1;

                // Play fade-in animation
                AnimationManager.PlayAnimation(parentFsm._Fade, BbhGuiAnimBank.Animations.Fade_In);

                // World-space start point used when there is no menu HUD; when a HUD exists the
                // star instead starts at its label's world position.
                _StartPos = new Vector3(-200, 600, 0);

                if (Bbh.MenuHudFsm != null) // MenuHud is null if this screen is accessed from the main menu
                {
                    _StartPos = BelviMex.CoreClasses.LgBaseClass.GameObjectFindChild(AssetManager.FindGameObjectByUID(1425505578), "Label").transform.position;
                }

                // The point that MoveStarToCenter eases toward, in world space.
                _TargetPos = parentFsm._MainPrefab.transform.position;
                _Attenuation = 0.1f;
                
                // Play level-up sound
                Bbh.SoundPlayer.LevelUp();
                
                // WaitToStart is the first update handler and runs only after the
                // DelayFrameUpdate(0.5f) delay.
                DelayFrameUpdate(0.5f);
                SetFrameUpdateHandler(this.WaitToStart);

                // The unlock comes from the data for the level being reached. Fast-play players
                // use PowerupUnlockedFastMode and every other segment uses PowerupUnlock; None
                // means no toast and no unlock.
                parentFsm._LevelInfo = LevelData.GetLevelInfo(Bbh.CurrentPlayer.LevelInfo.Level + 1);
                if (Bbh.CurrentPlayer.Segment == BbhMainFsm.Segment_FastPlay)
                {
                    if (parentFsm._LevelInfo.PowerupUnlockedFastMode != PowerupType.None)
                    {
                        BroadcastMessage(BbhFsmMessages.Toast.ShowToast.Create(Bbh.Strings.Lookup("TOAST_EQUIPMENT") + " " + PowerupData.GetPowerupByType(parentFsm._LevelInfo.PowerupUnlockedFastMode).DisplayName));
                        Bbh.CurrentPlayer.PowerupsNew.UnlockPowerup( parentFsm._LevelInfo.PowerupUnlockedFastMode );
                    }
                }
                else
                {
                    if (parentFsm._LevelInfo.PowerupUnlock != PowerupType.None)
                    {
                        BroadcastMessage(BbhFsmMessages.Toast.ShowToast.Create(Bbh.Strings.Lookup("TOAST_EQUIPMENT") + " " + PowerupData.GetPowerupByType(parentFsm._LevelInfo.PowerupUnlock).DisplayName));
                        Bbh.CurrentPlayer.PowerupsNew.UnlockPowerup( parentFsm._LevelInfo.PowerupUnlock );
                    }
                }

                // Metric tracking
                Bbh.Metrics.UserMetrics_Set("Level", Bbh.CurrentPlayer.LevelInfo.Level);
                Bbh.Metrics.IncrementMetaUserProperty("LevelUp", 1, "000000");
                // Events are sent only for levels 2 to 5 and for 10, 15, 20, 25 and 30; at level
                // 10, for example, the event name is "LevelUp_Level10".
                switch (Bbh.CurrentPlayer.LevelInfo.Level)
                {
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 10:
                    case 15:
                    case 20:
                    case 25:
                    case 30:
                        Bbh.Metrics.TrackFacebookEvent("LevelUp_Level" + Bbh.CurrentPlayer.LevelInfo.Level);
                        break;
                }
            }

            /// <summary>
            /// Runs once after the initial delay. It starts the explosion (held back 0.35 s by
            /// startDelay) and the star animation, snaps the star from its hidden spot to
            /// _StartPos, and then hands off to MoveStarToCenter.
            /// </summary>
            void WaitToStart()
            {
                parentFsm._Particles_Explode.Play();

                // Now play the level-up star animation
                AnimationManager.PlayAnimation(parentFsm._LevelUpAnimRoot, BbhGuiAnimBank.Animations.LevelUpMain);

                // It starts at the top
                parentFsm._LevelUpAnimRoot.transform.position = _StartPos;

                SetFrameUpdateHandler(this.MoveStarToCenter);
            }

            void MoveStarToCenter()
            {
                // Sets the update delay to zero so the move runs on every update.
                DelayFrameUpdate(0);
                _CurrentPos = parentFsm._LevelUpAnimRoot.transform.position;
                // Each update covers 11% (0.1 × 1.1) of the remaining gap, so the gap shrinks by a
                // factor of 0.89: 1000 units becomes 890, then about 792, and drops under the
                // 0.001 cutoff after roughly 119 updates.
                Vector3 vMove = (_TargetPos - _CurrentPos) * (_Attenuation * 1.1f);
                parentFsm._LevelUpAnimRoot.transform.position = _CurrentPos + vMove;

                // The threshold ends the geometric approach, which would otherwise never arrive;
                // the star stops within 0.001 of the target rather than exactly on it.
                if (Vector3.Distance(_TargetPos, parentFsm._LevelUpAnimRoot.transform.position) <= 0.001f)
                    Leave();
            }

            void Leave()
            {
                SwapState(new IdleState());                
            }
        }

        /// <summary>
        /// Holds the screen until any cash reward is acknowledged and a few updates have passed, or
        /// until CloseThisScreen is called.
        /// </summary>
        class IdleState : BaseState
        {
            bool bBlockInteraction;
            bool bCurrencySynced = false;
            /// <summary>
            /// Counts updates, not seconds.
            /// </summary>
            float delayTime;

            protected override void EnterState()
            {
                // A positive reward is shown as a toast and sent to the server tagged with the
                // level. bCurrencySynced then stays false until a CurrencyModifyResponse arrives.
                if (parentFsm._LevelInfo.CashReward > 0)
                {
                    BroadcastMessage(BbhFsmMessages.Toast.ShowToast.Create(Bbh.Strings.Lookup("TOAST_REWARD") + parentFsm._LevelInfo.CashReward));
                    // Send currency information to the server
                    Bbh.Server.AddCash(parentFsm.InstanceId, parentFsm._LevelInfo.CashReward, IBbhNodeServerManager.CurrencyGainReason.LevelUp, "Level: " + parentFsm._LevelInfo.Level, true);
                }
                else
                {
                    bCurrencySynced = true; // If no cash update needs to be made, then the cash is synced by default
                }

                AddMessageHandler<BbhFsmMessages.Server.CurrencyModifyResponse>(CurrencyResult, true);
            }
                
            /// <summary>
            /// Any CurrencyModifyResponse marks the cash as synced; the message's contents are not
            /// inspected.
            /// </summary>
            void CurrencyResult(BbhFsmMessages.Server.CurrencyModifyResponse m)
            {
                bCurrencySynced = true;
            }
            
            protected override void FrameUpdate()
            {
                if (parentFsm.bDoDestroyMe)
                {
                    // A close request leaves straight away, whether or not the server has replied.
                    bBlockInteraction = true;
                    SwapState(new AnimatingOutState());
                }

                // delayTime is 1 on the first update, so with no reward the screen leaves on
                // update 4; with a reward it waits as long as the response takes.
                delayTime++;
                if (delayTime > 3 && bCurrencySynced)
                {
                    SwapState(new AnimatingOutState());
                }

            }

            protected override void ExitState()
            {
            }
        }

        /// <summary>
        /// Plays the scale-down and fade-out animations backwards, then destroys the screen once
        /// both have finished.
        /// </summary>
        class AnimatingOutState : BaseState
        {
            protected override void EnterState()
            {
                base.EnterState();

                AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.ScaleDown_Fast, playBackwards: true);
                AnimationManager.PlayAnimation(parentFsm._Fade, BbhGuiAnimBank.Animations.Fade_Out, playBackwards: true);

                // WaitOnAnimation is first polled after a 0.01 delay and then on each update,
                // until neither Animation component reports playing.
                DelayFrameUpdate(0.01f);
                SetFrameUpdateHandler(this.WaitOnAnimation);
            }

            void WaitOnAnimation()
            {
                if (!parentFsm._Fade.GetComponent<Animation>().isPlaying && !parentFsm._MainRoot.GetComponent<Animation>().isPlaying)
                {
                    // The handler is cleared before Destroy so polling ends with the teardown.
                    SetFrameUpdateHandler(null);
                    parentFsm.Destroy();
                }
            }

        }

        #endregion
    }
}
