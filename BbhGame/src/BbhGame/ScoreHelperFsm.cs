/*
 * Runs the hunt HUD's score display. AddScore spawns a pooled number label near where a kill
 * happened. Each frame the idle state flies those labels toward the score label, adds their points
 * to a target total that the shown total counts up to, and swaps in star-tier score labels as
 * thresholds are passed. The same frame pass follows the hunt's kill streak count, drives a
 * countdown bar, and maps the streak length onto fire particle, glow, flash, sound and music
 * levels. Scene objects and the label pool are looked up in the idle state's EnterState, so
 * AddScore needs that to have run first.
 */
using System.Collections.Generic;
using UnityEngine;

using BelviMex;
using BelviMex.AudioManager;
using BelviMex.CoreClasses;
namespace BbhGame
{
	/// <summary>
	/// State machine for the scoring arena
	/// </summary>
	/// <seealso cref="ScoreObject"/>
    internal class ScoreHelperFsm : LgFsm
    {
        #region Constants

		/// <summary>
		/// Full pixel width of the kill streak progress bar. KillStreak scales it by the fraction
		/// of _KS_Duration left, so 3.25 s left of a 6.5 s streak gives 150.
		/// </summary>
		private const float _KS_BARWIDTH = 300f;

		#endregion



		#region Instance Variables
		/// <summary>
		/// Audio channel of the looping flame sound started by FireEffects. It is stopped and reset
		/// to 0 when the streak falls below its start threshold, and stopped again in ExitState.
		/// </summary>
		public int audioInstance;
		/// <summary>
		/// State that handles game hud view
		/// </summary>
        private BbhHuntHudFsm _ControllingFsm;
        /// <summary>
        /// Every label launched by AddScore, whether in flight or landed. The state's ScoreObjects
        /// pass moves unfinished entries and skips those with bIsDone set.
        /// </summary>
        private List<ScoreObject> _ScoreObjectList = new List<ScoreObject>();

        // Widgets
		private UILabel _ScoreLabel_Basic;
		/// <summary>
		/// Star-tier score labels. SetScoreLabels makes one of these the visible score label once
		/// the shown total reaches its requirement.
		/// </summary>
		private UILabel _ScoreLabel_1Star;
		private UILabel _ScoreLabel_2Star;
		private UILabel _ScoreLabel_3Star;
		private UILabel _ModifyScoreLabel;

		/// <summary>
		/// Thresholds copied from the current hunt's info on entering the idle state.
		/// SetScoreLabels compares them with _CurrentScore rather than _TargetScore, so the tier
		/// label changes when the counting display gets there.
		/// </summary>
		private int _ScoreReq_1Star;
		private int _ScoreReq_2Star;
		private int _ScoreReq_3Star;

		/// <summary>
		/// Each FrameUpdate moves this toward _TargetScore. _TargetScore only grows when a flying
		/// label lands, so a kill's points show in the total after its label ends its flight.
		/// </summary>
		private int _CurrentScore; // Visible score
		private int _TargetScore; // This value should be incremented by the kill scores

		// Prefabs
        private GameObject _DamageNumbersTemplate;

        /// <summary>
        /// Pool that AddScore draws its flying number labels from. It is built from
        /// _DamageNumbersTemplate in EnterState and also added to the controlling HUD machine's
        /// pool list.
        /// </summary>
        private LgGameObjectPool _DamageNumbersPool;

        /// <summary>
        /// Widget whose width and height AddScore uses to turn a screen fraction into a position
        /// centred on this panel.
        /// </summary>
        private GameObject _ShootingCollider;

        /// <summary>
        /// Seconds left in the active kill streak. It is reduced every frame and refilled to
        /// _KS_Duration whenever the streak count changes at or above the start threshold.
        /// </summary>
        private float _KS_CountDown;
        private float _KS_TimeToStart = 1f; // this is the amount a time the streak is going to wait to start again
        /// <summary>
        /// Full streak time: 5 s, or 3 s with fast play, plus the tunable seconds of any kill
        /// streak boost powerups the player holds.
        /// </summary>
        private float _KS_Duration;
        private UIWidget _KS_ProgressBar;
        private UILabel _KS_CountLabel;
        /// <summary>
        /// Holds the streak count label and progress bar. It is hidden in EnterState and shown only
        /// while a started streak has time left.
        /// </summary>
        private GameObject _KS_Container;

        /// <summary>
        /// Echo of the count label, copied from it only when the streak grew, and animated by
        /// FireEffects when a fire tier is reached.
        /// </summary>
        private UILabel _KS_AddCountLabel;

        /// <summary>
        /// The flash and announcer objects start at zero alpha and are animated when FireEffects
        /// reaches a fire tier.
        /// </summary>
        private GameObject _KS_Flash;
        private UILabel _KS_AnnounceLabel;

        private GameObject _Fire_Container;
        private ParticleSystem _Fire_Particle_Center;
        private ParticleSystem _Fire_Particle_Left;
        private ParticleSystem _Fire_Particle_Right;
        private ParticleSystem _Fire_Particle_Bottom;
        private GameObject _Fire_Glow;
        private ParticleSystem _Fire_Particle_Explode;
        /// <summary>
        /// Set by KillStreak to the tracked streak count plus KillsToStartKillStreak, so fire tiers
        /// are tested as offsets from that threshold. FireEffects reacts only when this changes,
        /// and the glow alpha is this value divided by 15.
        /// </summary>
        private int _Fire_IntensityLevel;

        private int _KillStreakMusic_1_ID;
        private float _KillStreakMusic_1_Volume;

        #endregion



		#region Constructors

		/// <summary>
		/// Constructor for the score helper, starting in the idle state
		/// </summary>
		/// <param name="controllingFsm">controlling hud state machine</param>
		public ScoreHelperFsm(BbhHuntHudFsm controllingFsm)
        {
            // Kept so the idle state can register the label pool with the controlling HUD machine.
            this._ControllingFsm = controllingFsm;

            // Scene lookups and score setup happen in IdleState.EnterState.
            SwapState(new IdleState());
        }

		#endregion



        #region Methods

        /// <summary>
        /// Launches a flying score label for a kill at world position origin; the points reach the
        /// total only when the label lands. Example: a panel 1000 wide with the kill at 75% of
        /// screen width gives 1000*0.75-500 = 250, plus a jitter of up to 20 either way, and the
        /// result is kept within ±400.
        /// </summary>
        public void AddScore(Vector3 origin, int score)
        {
            var scoreObj = new ScoreObject();

            // Dividing by screen size gives fractions from 0 to 1 for points on screen, with 0.5
            // at the centre. Points off screen fall outside that range and are caught by the clamp
            // below.
            var screenPos = Bbh.HuntModeFsm.GetHuntCamera().WorldToScreenPoint(origin);
            var dx = screenPos.x / Screen.width;
            var dy = screenPos.y / Screen.height;

            float w = _ShootingCollider.GetComponent<UIWidget>().width;
            float h = _ShootingCollider.GetComponent<UIWidget>().height;

            float xPos = w * dx - (w/2) + LgRandom.RandomFloat(-20,20);
            // The vertical jitter is only upward, 5 to 30 units, so the label starts a little
            // above the kill point.
            float yPos = h * dy - (h/2) + LgRandom.RandomFloat(5, 30);

            // Keeps the spawn point inside the middle 80% of the panel on each axis.
            xPos = Mathf.Clamp(xPos, -(w * 0.4f), w * 0.4f);
            yPos = Mathf.Clamp(yPos, -(h * 0.4f), h * 0.4f);

            scoreObj.SpawnLocation = new Vector3(xPos, yPos, 0);
            // The flight target is read once, here, from the basic label's local position.
            scoreObj.TargetLocation = _ScoreLabel_Basic.transform.localPosition;

            var go = _DamageNumbersPool.UseElement();
            scoreObj.ScoreLabel = go;
            scoreObj.ScoreLabel.GetComponent<UILabel>().text = LgString.NumberToStringWithCommas(score);
            scoreObj.ScoreLabel.transform.localPosition = scoreObj.SpawnLocation;
            // Bigger scores get larger text. The scale steps from 1 below 100 up to 4 at 2000 and
            // over, and the font size is 40 times the scale, so 1200 points gives scale 3 and font
            // size 120.
            var scale = 1f;
            var c = Color.white;
            if (score >= 2000)
            {
                scale = 4f;
                c = Color.green;
            }
            else if (score >= 1500)
            {
                scale = 3.5f;
                c = new Color(0.2f, 1f, 0.2f);
            }
            else if (score >= 1000)
            {
                c = new Color(0.4f, 1f, 0.4f);
                scale = 3f;
            }
            else if (score >= 500)
            {
                c = new Color(0.6f, 1f, 0.6f);
                scale = 2.5f;
            }
            else if (score >= 250)
            {
                c = new Color(0.8f, 1f, 0.8f);
                scale = 2f;
            }
            else if (score >= 100)
            {
                scale = 1.5f;
            }

            scoreObj.ScoreLabel.GetComponent<UILabel>().fontSize = Mathf.FloorToInt(40 * scale);
            scoreObj.ScoreLabel.GetComponent<UILabel>().color = Color.white;
            scoreObj.ScoreValue = score;
            // Makes the next ScoreObjects pass size and set up this label's child fire particles
            // even if the fire level has not changed.
            scoreObj.bNeedToSetEffects = true;

            _ScoreObjectList.Add(scoreObj);
        }

        /// <summary>
        /// Flight state of one label. PercentComplete and Velocity grow each frame and set both the
        /// step toward TargetLocation and the shrinking scale. bIsDone marks a landed label whose
        /// ScoreValue has already been added to the target score.
        /// </summary>
        private class ScoreObject
        {
            public float PercentComplete;

            /// <summary>
            /// Starting speed. ScoreObjects raises it by 5 per second of frame time and never lets
            /// it fall below this floor.
            /// </summary>
            public float Velocity = 0.01f;

            public Vector3 SpawnLocation;

            public Vector3 TargetLocation;

            public GameObject ScoreLabel;

            public int ScoreValue;

            public bool bIsDone;
            public bool bNeedToSetEffects;

            /// <summary>
            /// Working values from the latest frame, kept on the object rather than as locals.
            /// </summary>
            public float xPos;
            public float yPos;
            public float newScale;
        }
        #endregion



        #region State
        /// <summary>
        /// The state the constructor enters. EnterState finds the HUD objects and resets the score
        /// display. FrameUpdate runs, in order, the score count-up, the flying labels, the kill
        /// streak, the fire effects and the tier label check.
        /// </summary>
        class IdleState : LgFsmState<ScoreHelperFsm>
        {

            /// <summary>
            /// Streak count already acted on. It rises by at most one per call toward the hunt's
            /// count and drops to 0 when the count falls.
            /// </summary>
            int previousKillCount = 0;
            /// <summary>
            /// Seconds left for the next kill before a streak that has not yet reached
            /// KillsToStartKillStreak is cleared.
            /// </summary>
            float remainingTimeToStart = 0f;
            /// <summary>
            /// Count last seen in the pre-start window, used to spot a new kill and restart that
            /// timer.
            /// </summary>
            int previousKillCountToStart = 0;
            /// <summary>
            /// Fire intensity last applied. FireEffects does its work only when
            /// _Fire_IntensityLevel differs from it.
            /// </summary>
            int previousIntensityLevel = 0;

            /// <summary>
            /// Emission and playback values for the current fire tier. They all start at zero, so
            /// the SetFireValues call in EnterState leaves every fire system idle.
            /// </summary>
            private int _EmissionRate_Center;
            private int _EmissionRate_Left;
            private int _EmissionRate_Right;
            private int _EmissionRate_Bottom;
            private int _EmissionRate_Explode;
            private Vector2 _Particle_Size;
            private Vector3 _Particle_VelocityOverLife1;
            private Vector3 _Particle_VelocityOverLife2;
            private float _Particle_AnimSpeed;

            /// <summary>
            /// Whichever score label is visible now: the basic one at first, then a star label
            /// picked by SetScoreLabels.
            /// </summary>
            private UILabel _CurrentScoreLabel;
            /// <summary>
            /// Set by SetFireValues and cleared at the end of ScoreObjects, so after a change every
            /// in-flight label reapplies the fire settings on the next pass.
            /// </summary>
            private bool bUpdateFlyingScoreEffects;
            /// <summary>
            /// Set when a fire tier is reached. FireEffects reads it for the flash and echo
            /// animations, then SetFireValues fires the explosion particles and clears it.
            /// </summary>
            private bool bExploded;

            private Vector3 ScoreLabelStartTargetPos;

            /// <summary>
            /// startedFire and startingFireTimer delay the looping flame sound. The first tier sets
            /// the timer to half the catching-fire clip, and the sound starts when the timer runs
            /// out.
            /// </summary>
            private bool startedFire;
            private float startingFireTimer;
            private bool playerOnFire;

            /// <summary>
            /// Reads the star thresholds and streak duration, finds the HUD objects, clears the
            /// displayed score and creates the flying label pool. AddScore depends on these
            /// lookups.
            /// </summary>
            protected override void EnterState()
            {
                ScoreLabelStartTargetPos = new Vector3(0, -300);

                this.parentFsm._ScoreReq_1Star = Bbh.CurrentHunt.HuntInfo.OneStarScore;
                this.parentFsm._ScoreReq_2Star = Bbh.CurrentHunt.HuntInfo.TwoStarScore;
                this.parentFsm._ScoreReq_3Star = Bbh.CurrentHunt.HuntInfo.ThreeStarScore;

                var killStreakContinuationSeconds = 0f;

                // Each boost powerup the player holds adds its tunable seconds. With both boosts
                // and the default values that is 0.5 + 1, so a normal streak lasts 6.5 s.
                if (Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.KillStreakBoost).UniqueId))
                {
                    killStreakContinuationSeconds += Bbh.GameTunables.GetValue("PowerupValue_KillStreakBoost", 0.5f);
                }

                if (Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.KillStreakBoost2).UniqueId))
                {
                    killStreakContinuationSeconds += Bbh.GameTunables.GetValue("PowerupValue_KillStreakBoost2", 1f);
                }

                if(Bbh._bEnableFastPlay)
                    this.parentFsm._KS_Duration = 3f + killStreakContinuationSeconds;
                else
                    this.parentFsm._KS_Duration = 5f + killStreakContinuationSeconds;

               
                this.parentFsm._Fire_Container = AssetManager.FindGameObjectByUID(1437667678); // FireEffects_Container
                this.parentFsm._Fire_Particle_Center = AssetManager.FindGameObjectByUID(1437667679).GetComponent<ParticleSystem>(); // FireSystem_Particle_Center
                this.parentFsm._Fire_Particle_Left = AssetManager.FindGameObjectByUID(1437667680).GetComponent<ParticleSystem>(); // FireSystem_Particle_Left
                this.parentFsm._Fire_Particle_Right = AssetManager.FindGameObjectByUID(1437667681).GetComponent<ParticleSystem>(); // FireSystem_Particle_Right
                this.parentFsm._Fire_Particle_Bottom = AssetManager.FindGameObjectByUID(1437667682).GetComponent<ParticleSystem>(); // FireSystem_Particle_Bottom
                this.parentFsm._Fire_Glow = AssetManager.FindGameObjectByUID(1437667683); // FireEffects_Glow
                this.parentFsm._Fire_Particle_Explode = AssetManager.FindGameObjectByUID(1437768311).GetComponent<ParticleSystem>(); // FireSystem_Particle_Explode
                // Applies the zeroed tier values to the fire systems and sets
                // bUpdateFlyingScoreEffects before any label exists.
                SetFireValues();

                this.parentFsm._Fire_Glow.GetComponent<AnimatedAlpha>().alpha = 0;

                this.parentFsm._KS_Container = AssetManager.FindGameObjectByUID(1437598089);
                // The streak panel stays hidden until KillStreak shows it for a started streak.
                this.parentFsm._KS_Container.SetActive(false);
                this.parentFsm._KS_ProgressBar = AssetManager.FindGameObjectByUID(1437598086).GetComponent<UIWidget>();
                this.parentFsm._KS_CountLabel = AssetManager.FindGameObjectByUID(1437598088).GetComponent<UILabel>();
                this.parentFsm._KS_AddCountLabel = AssetManager.FindGameObjectByUID(1438901404).GetComponent<UILabel>();
                this.parentFsm._KS_AddCountLabel.text = string.Empty;
                this.parentFsm._KS_Flash = AssetManager.FindGameObjectByUID(1438902278);
                this.parentFsm._KS_Flash.GetComponent<AnimatedAlpha>().alpha = 0;
                this.parentFsm._KS_AnnounceLabel = AssetManager.FindGameObjectByUID(1439092562).GetComponent<UILabel>(); // KillStreak_LabelAnnouncer
                this.parentFsm._KS_AnnounceLabel.GetComponent<AnimatedAlpha>().alpha = 0;

                this.parentFsm._ShootingCollider = AssetManager.FindGameObjectByUID(1426360177); // Hunt Window Panel

                this.parentFsm._ModifyScoreLabel = AssetManager.FindGameObjectByUID(1427216590).GetComponent<UILabel>();
                this.parentFsm._ModifyScoreLabel.gameObject.GetComponent<AnimatedAlpha>().alpha = 0;

                this.parentFsm._ScoreLabel_Basic = AssetManager.FindGameObjectByUID(1427216589).GetComponent<UILabel>();
                this.parentFsm._ScoreLabel_1Star = AssetManager.FindGameObjectByUID(1437667677).GetComponent<UILabel>();
                this.parentFsm._ScoreLabel_2Star = AssetManager.FindGameObjectByUID(1437667676).GetComponent<UILabel>();
                this.parentFsm._ScoreLabel_3Star = AssetManager.FindGameObjectByUID(1437667675).GetComponent<UILabel>();
                this._CurrentScoreLabel = this.parentFsm._ScoreLabel_Basic;
                this._CurrentScoreLabel.text = string.Empty;
                this.parentFsm._CurrentScore = 0;

                // Initialize where to pool the new repeat widgets
                this.parentFsm._DamageNumbersTemplate = AssetManager.FindGameObjectByUID(1427751725);
                this.parentFsm._DamageNumbersPool = new LgGameObjectPool("_DamageNumbersPool", this.parentFsm._DamageNumbersTemplate, false, 10, 100);
                // The pool is registered with the controlling HUD machine's pool list and also
                // kept here for AddScore.
                this.parentFsm._ControllingFsm._PoolList.Add(this.parentFsm._DamageNumbersPool);
            }

            /// <summary>
            /// The count-up runs first, so the tier label check at the end sees this frame's shown
            /// total.
            /// </summary>
            protected override void FrameUpdate()
            {
                // The shown total closes 10% of the remaining gap each frame, rounded down. For
                // example, with a target of 1000 and 0 shown, it reads 100, then 190, then 271.
                // Once the gap is under 10, it still moves by at least 1 until the target is reached.
                this.parentFsm._CurrentScore += Mathf.Max(Mathf.FloorToInt((this.parentFsm._TargetScore - this.parentFsm._CurrentScore) * 0.1f), Mathf.Min(1, this.parentFsm._TargetScore - this.parentFsm._CurrentScore));

                // The label stays empty, as EnterState left it, until the shown score is above
                // zero.
                if (this._CurrentScoreLabel != null && this.parentFsm._CurrentScore > 0)
                {
                    this._CurrentScoreLabel.text = LgString.NumberToStringWithCommas(this.parentFsm._CurrentScore);
                }

                // Outside an active hunt the streak count is forced to 0 each frame, and
                // KillStreak then treats that as a cut streak.
                if (!Bbh.CurrentHunt.bHuntInProgress)
                {
                    Bbh.CurrentHunt.KillStreakCount = 0;
                }

                // ScoreObjects runs before FireEffects, so a fire change flagged this frame
                // reaches the flying labels on the next frame.
                ScoreObjects();

                KillStreak();

                FireEffects();

                SetScoreLabels();
            }

            /// <summary>
            /// Moves each unfinished flying label a growing fraction of its remaining distance to
            /// the target and shrinks it from scale 2 toward 1. When a label lands, it clears the
            /// text, stops the particles and adds the label's points to _TargetScore.
            /// </summary>
            private void ScoreObjects()
            {
                ScoreObject scoreObj = null;

                for (int i = 0; i < this.parentFsm._ScoreObjectList.Count; i++)
                {
                    scoreObj = this.parentFsm._ScoreObjectList[i];

                    if (!scoreObj.bIsDone)
                    {
                        // At 60 fps Velocity climbs about 0.083 per frame, and PercentComplete
                        // adds a hundredth of it, so progress starts near zero and speeds up.
                        scoreObj.Velocity = Mathf.Max(scoreObj.Velocity + (Time.deltaTime * 5) , 0.01f);
                        scoreObj.PercentComplete = scoreObj.PercentComplete + (0.01f * scoreObj.Velocity);

                        // Each frame covers PercentComplete divided by up to 3 of the horizontal
                        // gap but divided by up to 5 of the vertical gap. The label closes
                        // sideways faster than vertically, so it follows a curved path.
                        scoreObj.xPos = scoreObj.ScoreLabel.transform.localPosition.x + (scoreObj.TargetLocation.x - scoreObj.ScoreLabel.transform.localPosition.x) * (scoreObj.PercentComplete / Mathf.Min(2 + scoreObj.Velocity, 3));
                        scoreObj.yPos = scoreObj.ScoreLabel.transform.localPosition.y + (scoreObj.TargetLocation.y - scoreObj.ScoreLabel.transform.localPosition.y) * (scoreObj.PercentComplete / Mathf.Min(4 + scoreObj.Velocity, 5));
                        scoreObj.ScoreLabel.transform.localPosition = new Vector3(scoreObj.xPos, scoreObj.yPos, 0);
                        // Scale starts at 2 and reaches 1 once PercentComplete is 1, then stays
                        // there.
                        scoreObj.newScale = Mathf.Max(2f - scoreObj.PercentComplete, 1);
                        scoreObj.ScoreLabel.transform.localScale = new Vector3(scoreObj.newScale, scoreObj.newScale, scoreObj.newScale);

                        // Reapplied to every flying label after a fire change, or once for a new
                        // label.
                        if (bUpdateFlyingScoreEffects || scoreObj.bNeedToSetEffects) // i do this because they use the same fire values                        
                        {
                            scoreObj.bNeedToSetEffects = false;
                            var _Fire_Particle_New = scoreObj.ScoreLabel.GameObjectFindChild("FireParticle");
                            var size = scoreObj.ScoreLabel.GetComponent<UILabel>().fontSize;
                            var width = scoreObj.ScoreLabel.GetComponent<UILabel>().width;
                            // The child fire particle is stretched to the label's width and font
                            // size so it covers the text.
                            _Fire_Particle_New.transform.localScale = new Vector3(width, size, 1);

                            var _particleArray = scoreObj.ScoreLabel.GetComponentsInChildren<ParticleSystem>();
                            foreach (ParticleSystem particle in _particleArray)
                            {
                                particle.emissionRate = this._EmissionRate_Center;
                                // Particle size grows 0.025 per intensity step, so intensity 8
                                // gives 0.45, and playback speed follows the intensity level.
                                particle.startSize = 0.25f + (0.025f * this.parentFsm._Fire_IntensityLevel);
                                particle.playbackSpeed = (this.parentFsm._Fire_IntensityLevel / 1);
                            }
                        }

                        // A label counts as landed within 1 unit of its target.
                        if (Vector3.Distance(scoreObj.ScoreLabel.transform.localPosition, scoreObj.TargetLocation) < 1)
                        {
                            scoreObj.bIsDone = true;
                            scoreObj.ScoreLabel.GetComponent<UILabel>().text = string.Empty;

                            var _particleArray = scoreObj.ScoreLabel.GetComponentsInChildren<ParticleSystem>();
                            foreach (ParticleSystem particle in _particleArray)
                            {
                                particle.emissionRate = 0;
                            }

                            // The landed points feed the target that the count-up in FrameUpdate
                            // moves toward.
                            this.parentFsm._TargetScore += scoreObj.ScoreValue;

                            if (this._CurrentScoreLabel != null)
                            {
                                // Plays an animation on the visible score label each time a label
                                // lands.
                                AnimationManager.PlayAnimation(this._CurrentScoreLabel.gameObject, BbhGuiAnimBank.Animations.HuntHudModifyTimeLabel, false);
                            }
                        }
                    }
                }

                bUpdateFlyingScoreEffects = false;
            }

            /// <summary>
            /// Follows the hunt's KillStreakCount. It clears short runs that stall before
            /// KillsToStartKillStreak, follows the count one step per call to set fire intensity
            /// and the count label, and ends a started streak when its countdown runs out.
            /// </summary>
            private void KillStreak()
            {
                // Runs down every frame even with no streak; it is refilled whenever a started
                // streak grows.
                this.parentFsm._KS_CountDown -= Time.deltaTime;

                // Pre-start window example with KillsToStartKillStreak 3: a kill at 0 s and
                // another at 0.6 s each restart the 1 s timer. With no third kill, the count is
                // set to 0 at 1.6 s.
                if (Bbh.CurrentHunt.KillStreakCount > 0 && Bbh.CurrentHunt.KillStreakCount < Bbh.CurrentHunt.KillsToStartKillStreak)
                {
                   // lets wait for x time and see if we are getting a new kill, if not we will have to set the killstreak to zero again
                    if (previousKillCountToStart != Bbh.CurrentHunt.KillStreakCount) // if a kill was added, lets reset the timer
                    {
                        remainingTimeToStart = this.parentFsm._KS_TimeToStart;
                        previousKillCountToStart = Bbh.CurrentHunt.KillStreakCount;
                    }

                    remainingTimeToStart -= Time.deltaTime;

                    if (remainingTimeToStart <= 0)
                    {
                        // the time run out, we consider a killstreak reset
                        Bbh.CurrentHunt.KillStreakCount = 0;
                    }
                }

                // Because previousKillCount rises by just one per call, a jump of two kills in one
                // frame is followed over two frames, and each step can trigger a fire tier.
                if (previousKillCount != Bbh.CurrentHunt.KillStreakCount)
                {
                    // previousKillCount == 0 means is the first time we are entering here, we will have to reset the time to start counting until the kill streak start counting the pots
                    if (previousKillCount == 0)
                    {
                        remainingTimeToStart = this.parentFsm._KS_TimeToStart;
                    }
                    bool killStreakWasIncremented = false;
                    if (Bbh.CurrentHunt.KillStreakCount > previousKillCount) // a pot was increased
                    {
                        killStreakWasIncremented = true;
                        previousKillCount = previousKillCount + 1;
                    }
                    else // the streak has been cut! noooooo
                    {
                        previousKillCount = 0;
                        previousKillCountToStart = 0; // if the pot was cut, we need to start again to play the time count (timeToStart)
                    }

                    // Intensity is previousKillCount plus the threshold. With a threshold of 3,
                    // the second kill gives 5 and a cut streak gives 3.
                    this.parentFsm._Fire_IntensityLevel = previousKillCount + Bbh.CurrentHunt.KillsToStartKillStreak;

                    if (Bbh.CurrentHunt.KillStreakCount >= Bbh.CurrentHunt.KillsToStartKillStreak)
                    {
                        // since three kills where required to start a killstreak, we force the quantity to be just two, subtracting the KillsToStart
                        this.parentFsm._KS_CountLabel.text = "x" + (Bbh.CurrentHunt.KillStreakCount - Bbh.CurrentHunt.KillsToStartKillStreak + 2); // this makes count begin at x2 & +2 because killsToStart = 3 so, 5-3 = 2. 6-3 = 3 and etc
                        // Font size is 60 plus a tenth of 60 times the shown multiplier, using
                        // integer division: x2 gives 72 and x5 gives 90.
                        this.parentFsm._KS_CountLabel.fontSize = 60 + Mathf.FloorToInt(60 * ((Bbh.CurrentHunt.KillStreakCount - Bbh.CurrentHunt.KillsToStartKillStreak + 2)) / 10);
                        // Each change at or above the threshold refills the countdown, so the
                        // streak lasts while kills keep coming within _KS_Duration.
                        this.parentFsm._KS_CountDown = this.parentFsm._KS_Duration;

                        if (killStreakWasIncremented)
                        {
                            this.parentFsm._KS_AddCountLabel.text = this.parentFsm._KS_CountLabel.text;
                            this.parentFsm._KS_AddCountLabel.fontSize = this.parentFsm._KS_CountLabel.fontSize;
                        }
                    }
                }

                // A started streak with time left shows the bar. Once the time is gone, the
                // streak, trackers and intensity are cleared, and the next FireEffects pass reacts
                // to the intensity change.
                if (this.parentFsm._KS_CountDown > 0 && Bbh.CurrentHunt.KillStreakCount >= Bbh.CurrentHunt.KillsToStartKillStreak)
                {
                    this.parentFsm._KS_Container.SetActive(true);
                    this.parentFsm._KS_ProgressBar.width = Mathf.FloorToInt(_KS_BARWIDTH * (this.parentFsm._KS_CountDown / this.parentFsm._KS_Duration));
                }
                else if (Bbh.CurrentHunt.KillStreakCount >= Bbh.CurrentHunt.KillsToStartKillStreak)
                {
                    this.parentFsm._KS_Container.SetActive(false);
                    Bbh.CurrentHunt.KillStreakCount = 0;
                    previousKillCount = 0;
                    previousKillCountToStart = 0;
                    this.parentFsm._Fire_IntensityLevel = 0;
                    bExploded = false;
                }
            }

            /// <summary>
            /// Acts only when intensity changes. The ladder checks offsets of 15, 10, 5 and 2 above
            /// KillsToStartKillStreak, which match tracked counts of 15, 10, 5 and 2. Each tier
            /// sets emission and speed values, plays the announcer and catching-fire sounds and
            /// sets the music volume. A count under the threshold at any other level turns
            /// everything off.
            /// </summary>
            private void FireEffects()
            {
                if (previousIntensityLevel != this.parentFsm._Fire_IntensityLevel)
                {
                    previousIntensityLevel = this.parentFsm._Fire_IntensityLevel;

                    // Tier tests use ==, so a level is entered only on its exact step. Intensity
                    // climbs one step per change, so no tier is skipped on the way up.
                    if (this.parentFsm._Fire_IntensityLevel == 15 + Bbh.CurrentHunt.KillsToStartKillStreak)
                    {
                        Bbh.CurrentPlayer.Metrics.Total15xStreaks++;

                        this._EmissionRate_Center = 30;
                        this._EmissionRate_Left = 25;
                        this._EmissionRate_Right = 25;
                        this._EmissionRate_Bottom = 100;
                        this._EmissionRate_Explode = 100;
                        this._Particle_Size = new Vector2(0.75f, 1f);
                        this._Particle_AnimSpeed = 3f;
                        this._Particle_VelocityOverLife2 = new Vector3(0f, 0f, 0.7f);
                        AnimationManager.PlayAnimation(this.parentFsm._KS_AnnounceLabel.gameObject, BbhGuiAnimBank.Animations.KillStreak_AnnouncerLabel, false);
                        Bbh.HuntHudFsm.PlayAnnouncerKillStreakSound();

                        Bbh.SoundPlayer.CatchingFireAudio();

                        bExploded = true;

                        Bbh.SoundPlayer.Hunt_KillStreak_Music(1f);
                    }
                    else if (this.parentFsm._Fire_IntensityLevel == 10 + Bbh.CurrentHunt.KillsToStartKillStreak)
                    {
                        Bbh.CurrentPlayer.Metrics.Total10xStreaks++;

                        this._EmissionRate_Center = 20;
                        this._EmissionRate_Left = 15;
                        this._EmissionRate_Right = 15;
                        this._EmissionRate_Bottom = 50;
                        this._EmissionRate_Explode = 65;
                        this._Particle_Size = new Vector2(0.6f, 0.85f);
                        this._Particle_AnimSpeed = 2f;
                        this._Particle_VelocityOverLife2 = new Vector3(0f, 0f, 0.6f);
                        AnimationManager.PlayAnimation(this.parentFsm._KS_AnnounceLabel.gameObject, BbhGuiAnimBank.Animations.KillStreak_AnnouncerLabel, false);
                        Bbh.SoundPlayer.CatchingFireAudio();
                        Bbh.HuntHudFsm.PlayAnnouncerKillStreakSound();

                        bExploded = true;

                        Bbh.SoundPlayer.Hunt_KillStreak_Music(0.75f);
                    }
                    else if (this.parentFsm._Fire_IntensityLevel == 5 + Bbh.CurrentHunt.KillsToStartKillStreak)
                    {
                        Bbh.CurrentPlayer.Metrics.Total5xStreaks++;

                        this._EmissionRate_Center = 10;
                        this._EmissionRate_Left = 5;
                        this._EmissionRate_Right = 5;
                        this._EmissionRate_Bottom = 20;
                        this._EmissionRate_Explode = 40;
                        this._Particle_Size = new Vector2(0.5f, 0.75f);
                        this._Particle_AnimSpeed = 1f;
                        this._Particle_VelocityOverLife2 = new Vector3(0f, 0f, 0.5f);
                        AnimationManager.PlayAnimation(this.parentFsm._KS_AnnounceLabel.gameObject, BbhGuiAnimBank.Animations.KillStreak_AnnouncerLabel, false);
                        Bbh.SoundPlayer.CatchingFireAudio();
                        Bbh.HuntHudFsm.PlayAnnouncerKillStreakSound();

                        bExploded = true;

                        Bbh.SoundPlayer.Hunt_KillStreak_Music(0.5f);
                    }
                     else if (this.parentFsm._Fire_IntensityLevel == 2 + Bbh.CurrentHunt.KillsToStartKillStreak)
                    {
                        // With a threshold of 3, this tier is reached at the second kill, before
                        // the streak panel shows; it starts the delayed flame sound timer.
                        this._EmissionRate_Center = 5;
                        this._EmissionRate_Left = 0;
                        this._EmissionRate_Right = 0;
                        this._EmissionRate_Bottom = 0;
                        this._EmissionRate_Explode = 20;
                        this._Particle_Size = new Vector2(0.4f, 0.65f);
                        this._Particle_AnimSpeed = 1f;
                        this._Particle_VelocityOverLife2 = new Vector3(0f, 0f, 0.5f);
                        AnimationManager.PlayAnimation(this.parentFsm._KS_AnnounceLabel.gameObject, BbhGuiAnimBank.Animations.KillStreak_AnnouncerLabel, false);

                        this.startedFire = true;
                        Bbh.SoundPlayer.CatchingFireAudio();
                        Bbh.HuntHudFsm.PlayAnnouncerKillStreakSound();
                        // The flame loop waits half the catching-fire clip length before it
                        // starts.
                        this.startingFireTimer = Sounds_Core_SfxBank.Sfx.CatchingFire.thisClip.length / 2;// duration

                        bExploded = true;

                        Bbh.SoundPlayer.Hunt_KillStreak_Music(0.1f);
                    }
                    else if (Bbh.CurrentHunt.KillStreakCount < Bbh.CurrentHunt.KillsToStartKillStreak)
                    {
                        this.startedFire = false;
                        this.playerOnFire = false;

                        this._EmissionRate_Center = 0;
                        this._EmissionRate_Left = 0;
                        this._EmissionRate_Right = 0;
                        this._EmissionRate_Bottom = 0;
                        this._EmissionRate_Explode = 0;

                        // Stops the flame loop if it is playing and forgets its channel.
                        if (LgCoreLoader.GetCore().GetManager<ILgAudioManager>().AudioChannelIsPlaying(this.parentFsm.audioInstance))
                        {
                            LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Stop(this.parentFsm.audioInstance);
                        }
                        this.parentFsm.audioInstance = 0;

                        Bbh.SoundPlayer.Hunt_KillStreak_Music(0f);
                    }

                    // An increment in the killstreak should increment the volume of the music
                    if (Bbh.CurrentHunt.KillStreakCount > Bbh.CurrentHunt.KillsToStartKillStreak)
                    {
                        // Replaces the tier volume set above: a count of 10 gives 0.1 + 0.3 = 0.4.
                        float volume = 0.1f + 0.03f * Bbh.CurrentHunt.KillStreakCount;
                        Bbh.SoundPlayer.Hunt_KillStreak_Music(volume);
                    }

                    // bExploded is read here before SetFireValues below clears it, so the flash
                    // and echo label animate in the same call as the explosion.
                    if (bExploded)
                    {
                        this.parentFsm._KS_Flash.SetActive(true);
                        AnimationManager.PlayAnimation(this.parentFsm._KS_Flash.gameObject, BbhGuiAnimBank.Animations.KillStreak_Flash, false);

                        this.parentFsm._KS_AddCountLabel.gameObject.SetActive(true);
                        AnimationManager.PlayAnimation(this.parentFsm._KS_AddCountLabel.gameObject, BbhGuiAnimBank.Animations.HuntReport_CenterScoreLabel, false);
                    }

                    this.playerOnFire = true;
                    // Pushes the new tier values to the HUD fire systems and flags the flying
                    // labels for an update.
                    SetFireValues();
                }

                // Counts down the flame delay each frame. Once it expires, the flame loop starts
                // and its channel is kept in audioInstance so it can be stopped later.
                if (startingFireTimer <= 0 && startedFire)
                {
                    startedFire = false;
                    this.parentFsm.audioInstance = Bbh.SoundPlayer.PlayFlameAudioEffect();
                }
                else if (startingFireTimer > 0 && startedFire)
                {
                    startingFireTimer -= Time.deltaTime;
                }
            }

            /// <summary>
            /// Picks the visible score label from the highest threshold the shown score meets: with
            /// thresholds of 1000, 2000 and 3000 and 2500 shown, the 2-star label is chosen. Below
            /// the 1-star threshold the label is left as it is.
            /// </summary>
            private void SetScoreLabels()
            {
                if (this.parentFsm._CurrentScore >= this.parentFsm._ScoreReq_3Star)
                {
                    // Swaps only when the tier changes, hiding the old label before showing the
                    // new one.
                    if (_CurrentScoreLabel != this.parentFsm._ScoreLabel_3Star)
                    {
                        _CurrentScoreLabel.gameObject.SetActive(false);
                        _CurrentScoreLabel = this.parentFsm._ScoreLabel_3Star;
                        _CurrentScoreLabel.gameObject.SetActive(true);
                    }
                }
                else if (this.parentFsm._CurrentScore >= this.parentFsm._ScoreReq_2Star)
                {
                    if (_CurrentScoreLabel != this.parentFsm._ScoreLabel_2Star)
                    {
                        _CurrentScoreLabel.gameObject.SetActive(false);
                        _CurrentScoreLabel = this.parentFsm._ScoreLabel_2Star;
                        _CurrentScoreLabel.gameObject.SetActive(true);
                    }
                }
                else if (this.parentFsm._CurrentScore >= this.parentFsm._ScoreReq_1Star)
                {
                    if (_CurrentScoreLabel != this.parentFsm._ScoreLabel_1Star)
                    {
                        _CurrentScoreLabel.gameObject.SetActive(false);
                        _CurrentScoreLabel = this.parentFsm._ScoreLabel_1Star;
                        _CurrentScoreLabel.gameObject.SetActive(true);
                    }
                }
            }

            /// <summary>
            /// Copies the current tier values onto the four HUD fire systems and each of their
            /// child systems, and flags the flying labels to match. If a tier was just reached, it
            /// fires the explosion once. It then sets the glow alpha to intensity / 15, which is
            /// full at 15.
            /// </summary>
            private void SetFireValues()
            {
                this.parentFsm._Fire_Particle_Center.emissionRate = this._EmissionRate_Center;
                this.parentFsm._Fire_Particle_Center.playbackSpeed = this._Particle_AnimSpeed;
                var _particleArray = this.parentFsm._Fire_Particle_Center.GetComponentsInChildren<ParticleSystem>();
                for (int i = 0; i < _particleArray.Length; i++) { _particleArray[i].emissionRate = this._EmissionRate_Center; }

                this.parentFsm._Fire_Particle_Left.emissionRate = this._EmissionRate_Left;
                this.parentFsm._Fire_Particle_Left.playbackSpeed = this._Particle_AnimSpeed;
                _particleArray = this.parentFsm._Fire_Particle_Left.GetComponentsInChildren<ParticleSystem>();
                for (int i = 0; i < _particleArray.Length; i++) { _particleArray[i].emissionRate = this._EmissionRate_Left; }

                this.parentFsm._Fire_Particle_Right.emissionRate = this._EmissionRate_Right;
                this.parentFsm._Fire_Particle_Right.playbackSpeed = this._Particle_AnimSpeed;
                _particleArray = this.parentFsm._Fire_Particle_Right.GetComponentsInChildren<ParticleSystem>();
                for (int i = 0; i < _particleArray.Length; i++) { _particleArray[i].emissionRate = this._EmissionRate_Right; }

                this.parentFsm._Fire_Particle_Bottom.emissionRate = this._EmissionRate_Bottom;
                this.parentFsm._Fire_Particle_Bottom.playbackSpeed = this._Particle_AnimSpeed;
                _particleArray = this.parentFsm._Fire_Particle_Bottom.GetComponentsInChildren<ParticleSystem>();
                for (int i = 0; i < _particleArray.Length; i++) { _particleArray[i].emissionRate = this._EmissionRate_Bottom; }

                bUpdateFlyingScoreEffects = true;

                if (bExploded)
                {
                    bExploded = false;
                    // The explosion's particle cap is set to the tier value, which is 100 at the
                    // top tier.
                    this.parentFsm._Fire_Particle_Explode.maxParticles = this._EmissionRate_Explode;
                    this.parentFsm._Fire_Particle_Explode.Play();

                    Bbh.SoundPlayer.Fireworks();
                }

                this.parentFsm._Fire_Glow.GetComponent<AnimatedAlpha>().alpha = this.parentFsm._Fire_IntensityLevel / 15f;
            }

            /// <summary>
            /// Stops the flame loop if it is still playing when the state is left.
            /// </summary>
            protected override void ExitState()
            {
                if (LgCoreLoader.GetCore().GetManager<ILgAudioManager>().AudioChannelIsPlaying(this.parentFsm.audioInstance))
                {
                    LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Stop(this.parentFsm.audioInstance);
                }
            }
        }

        #endregion
    }
}
