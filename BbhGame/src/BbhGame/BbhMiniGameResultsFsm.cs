/*
 * Shows the end-of-minigame results screen as a chain of states. InitState loads and places the
 * results prefab, hides every stat row and stores the row and label references on the outer FSM.
 * Each later state reads those references, so InitState must run first. The screen fades in and
 * then counts up its rows one after another: time or targets hit, then accuracy, then score, then
 * reward (the reward row is skipped in safari mode). After that a collect button appears, and
 * clicking it triggers a game-report broadcast, the exit animations and finally Destroy, which
 * removes the prefab and announces that the screen closed.
 */
using UnityEngine;
using BelviMex;
using BelviMex.CoreClasses;

namespace BbhGame
{
    public class BbhMiniGameResultsFsm : LgFsm
    {
        /// <summary>
        /// Root of the instantiated results prefab, found by UID in InitState; Destroy removes it
        /// from the scene.
        /// </summary>
        private GameObject _MainPrefab;
        private GameObject _MainRoot;
        private GameObject _FadeRoot;
        private GameObject _CollectButton;
        private GameObject _Time_Root;
        private UILabel _Time_AmountLabel;
        private GameObject _Accuracy_Root;
        private UILabel _Accuracy_AmountLabel;
        private GameObject _TargetsHit_Root;
        private UILabel _TargetsHit_AmountLabel;
        private GameObject _Score_Root;
        private UILabel _Score_AmountLabel;
        private GameObject _Reward_Root;
        private UILabel _Reward_AmountLabel;
        /// <summary>
        /// Fraction of the remaining gap a tally closes per second. At 60 fps, deltaTime is about
        /// 0.0167, so 0.0167 * 5 ≈ 0.083, and each frame adds about 8% of what is left. This gives
        /// a count that starts fast and slows near the target.
        /// </summary>
        private float _TallyTimeScale = 5f;

        /// <summary>
        /// The constructor is private, so this factory is the only way to get an instance from
        /// outside the class.
        /// </summary>
        public static BbhMiniGameResultsFsm Create()
        {
            return new BbhMiniGameResultsFsm();
        }

        private BbhMiniGameResultsFsm()
            :
            base()
        {
            // Starts the state chain at InitState; it builds the UI and then hands off to
            // AnimatingInState.
            SwapState(new InitState());
        }

        /// <summary>
        /// True when the elapsed minigame time has reached or passed its maximum; for example, Time
        /// 60 with MaxAmountOfTime 60 gives true. For Pappys, InitState and AnimatingInState each
        /// call this to choose between the time row and the targets row, and both must get the same
        /// answer, because only the chosen row's label is looked up and the other row is
        /// deactivated.
        /// </summary>
        public bool MiniGameTimerMaxedOut()
        {
            bool MiniGameMaxedOut = false;
            if (Bbh.CurrentMinigame.Time >= Bbh.CurrentMinigame.MaxAmountOfTime)
            {
                MiniGameMaxedOut = true;
            }
            return MiniGameMaxedOut;
        }

        /// <summary>
        /// Runs base teardown first, then destroys the prefab and tells the asset manager that
        /// assets were deleted. Only then does it broadcast ScreenClosed under this FSM's default
        /// name, so listeners hear about the close after the UI is gone.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            UnityEngine.Object.Destroy(_MainPrefab);
            this.AssetManager.NotifyAssetsDeleted();

            this.BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(LgFsm.GetDefaultName<BbhMiniGameResultsFsm>()));
        }

       

        #region BaseState
        /// <summary>
        /// Common base for every state here, giving each one typed access to the outer FSM's fields
        /// through parentFsm.
        /// </summary>
        private class BaseState : LgNguiFsmState<BbhMiniGameResultsFsm>
        {
            public BaseState()
            {
            }
        }
        #endregion

        #region InitState
        private class InitState : BaseState
        {
            public InitState()
            {
            }

            /// <summary>
            /// Builds the screen synchronously and leaves at the end of the same call, so no frame
            /// passes with the UI half set up.
            /// </summary>
            protected override void EnterState()
            {
                Object prefabToLoad = this.AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "MinigameResults", typeof(GameObject));
                GameObject tmpGoPointer = this.AssetManager.InstantiatePrefab(prefabToLoad);
                // Parents the instance under the shared UI screen root and resets its local
                // transform, so it sits at the root's origin at unit scale and is not offset by
                // its asset transform.
                tmpGoPointer.transform.parent = BbhMainFsm._UiScreenRoot.transform;
                tmpGoPointer.transform.localPosition = Vector3.zero;
                tmpGoPointer.transform.localRotation = Quaternion.identity;
                tmpGoPointer.transform.localScale = Vector3.one;

                // These UIDs pick objects inside the just-instantiated prefab. Alpha is set to 0
                // on the main and fade roots so that AnimatingInState's Fade_In starts from
                // invisible.
                parentFsm._MainPrefab = this.AssetManager.FindGameObjectByUID(1430503711);
                parentFsm._MainRoot = this.AssetManager.FindGameObjectByUID(1430503712);
                parentFsm._MainRoot.GetComponent<AnimatedAlpha>().alpha = 0;

                parentFsm._FadeRoot = this.AssetManager.FindGameObjectByUID(1430503713);
                parentFsm._FadeRoot.GetComponent<AnimatedAlpha>().alpha = 0;

                parentFsm._CollectButton = this.AssetManager.FindGameObjectByUID(1430503715);
                // Kept hidden until IdleState's ShowCollectButton activates it, so it cannot be
                // clicked while the tallies run.
                parentFsm._CollectButton.SetActive(false);
                if (Bbh.MiniGameModeFsm.IsSafari())
                {
                    // In safari mode the button text changes because no reward is paid;
                    // ScoreState's Leave skips the reward row in that mode.
                    parentFsm._CollectButton.GameObjectFindChild("Label").GetComponent<UILabel>().text = "DONE";
                }
                
                parentFsm._Time_Root = this.AssetManager.FindGameObjectByUID(1430503716);
                parentFsm._TargetsHit_Root = this.AssetManager.FindGameObjectByUID(1431554895);
                // For each type, the row that will be tallied is parked at x = -5000, off screen,
                // so that its Slide_Left_In animation brings it in later, and its label is seeded
                // with a zero value. The other row is deactivated. A type not listed here touches
                // neither row, and AnimatingInState then picks no next state either.
                switch (Bbh.CurrentMinigame.MinigameType)
                {
                    case ActivityType.Minigame_Pappys:
                        // For Pappys, a run that finished before the time limit shows the time
                        // taken; a run that hit the limit shows targets hit instead.
                        if (!parentFsm.MiniGameTimerMaxedOut())
                        {
                            parentFsm._TargetsHit_Root.SetActive(false);
                            parentFsm._Time_Root.transform.localPosition = new Vector3(-5000, 0, 0);
                            parentFsm._Time_AmountLabel = parentFsm._Time_Root.GameObjectFindChild("AmountLabel").GetComponent<UILabel>();
                            parentFsm._Time_AmountLabel.text = "00:00";
                        }else 
                        {
                            parentFsm._Time_Root.SetActive(false);
                            parentFsm._TargetsHit_AmountLabel = parentFsm._TargetsHit_Root.GameObjectFindChild("AmountLabel").GetComponent<UILabel>();
                            parentFsm._TargetsHit_AmountLabel.text = "0";
                        }
                        break;

                    case ActivityType.Minigame_DuckHunt:
                        parentFsm._Time_Root.SetActive(false);
                        parentFsm._TargetsHit_Root.transform.localPosition = new Vector3(-5000, 0, 0);
                        parentFsm._TargetsHit_AmountLabel = parentFsm._TargetsHit_Root.GameObjectFindChild("AmountLabel").GetComponent<UILabel>();
                        parentFsm._TargetsHit_AmountLabel.text = "0";
                        break;

                    case ActivityType.Minigame_TireFire:
                        parentFsm._Time_Root.SetActive(false);
                        parentFsm._TargetsHit_Root.transform.localPosition = new Vector3(-5000, 0, 0);
                        parentFsm._TargetsHit_AmountLabel = parentFsm._TargetsHit_Root.GameObjectFindChild("AmountLabel").GetComponent<UILabel>();
                        parentFsm._TargetsHit_AmountLabel.text = "0";
                        break;

                    case ActivityType.Minigame_NightOfTheGnomes:
                        parentFsm._Time_Root.SetActive(false);
                        parentFsm._TargetsHit_Root.transform.localPosition = new Vector3(-5000, 0, 0);
                        parentFsm._TargetsHit_AmountLabel = parentFsm._TargetsHit_Root.GameObjectFindChild("AmountLabel").GetComponent<UILabel>();
                        parentFsm._TargetsHit_AmountLabel.text = "0";
                        break;

                    case ActivityType.Minigame_ShootingShack:
                        parentFsm._Time_Root.SetActive(false);
                        parentFsm._TargetsHit_Root.transform.localPosition = new Vector3(-5000, 0, 0);
                        parentFsm._TargetsHit_AmountLabel = parentFsm._TargetsHit_Root.GameObjectFindChild("AmountLabel").GetComponent<UILabel>();
                        parentFsm._TargetsHit_AmountLabel.text = "0";
                        break;
                    case ActivityType.Minigame_SodaPult:
                        parentFsm._Time_Root.SetActive(false);
                        parentFsm._TargetsHit_Root.transform.localPosition = new Vector3(-5000, 0, 0);
                        parentFsm._TargetsHit_AmountLabel = parentFsm._TargetsHit_Root.GameObjectFindChild("AmountLabel").GetComponent<UILabel>();
                        parentFsm._TargetsHit_AmountLabel.text = "0";
                        break;

                }

                // The accuracy, score and reward rows are parked off screen and zeroed for every
                // type. In safari mode the reward row simply stays off screen.
                parentFsm._Accuracy_Root = this.AssetManager.FindGameObjectByUID(1430503717);
                parentFsm._Accuracy_Root.transform.localPosition = new Vector3(-5000, 0, 0);
                parentFsm._Accuracy_AmountLabel = parentFsm._Accuracy_Root.GameObjectFindChild("AmountLabel").GetComponent<UILabel>();
                parentFsm._Accuracy_AmountLabel.text = "0.00";

                parentFsm._Score_Root = this.AssetManager.FindGameObjectByUID(1430503718);
                parentFsm._Score_Root.transform.localPosition = new Vector3(-5000, 0, 0);
                parentFsm._Score_AmountLabel = parentFsm._Score_Root.GameObjectFindChild("AmountLabel").GetComponent<UILabel>();
                parentFsm._Score_AmountLabel.text = "0";

                parentFsm._Reward_Root = this.AssetManager.FindGameObjectByUID(1430503719);
                parentFsm._Reward_Root.transform.localPosition = new Vector3(-5000, 0, 0);
                parentFsm._Reward_AmountLabel = parentFsm._Reward_Root.GameObjectFindChild("AmountLabel").GetComponent<UILabel>();
                parentFsm._Reward_AmountLabel.text = "0";
                
                // Moves on straight away, because all setup above is synchronous.
                Leave();
            }
            void Leave()
            {
                SwapState(new AnimatingInState());
            }

        }
        #endregion
        #region AnimatingInState

        private class AnimatingInState : BaseState
        {
            public AnimatingInState()
            {
            }

            protected override void EnterState()
            {
                // Both roots fade in together while the switch below picks the first tally state.
                // The state picked must match the row InitState left active and parked for the
                // same type, or the tally would animate a disabled row.
                AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Fade_In);
                AnimationManager.PlayAnimation(parentFsm._FadeRoot, BbhGuiAnimBank.Animations.Fade_In);
                //here is where we decide which sequence to play at the beginning for the minigame
                switch (Bbh.CurrentMinigame.MinigameType)
                {
                    case ActivityType.Minigame_Pappys:
                        if (!parentFsm.MiniGameTimerMaxedOut())
                        {
                            SwapState(new ShowTimeState());
                        }else 
                        {
                            SwapState(new ShowTagetsHitState());
                        }
                        break;
                    case ActivityType.Minigame_DuckHunt:
                        SwapState(new ShowTagetsHitState());
                        break;
                    case ActivityType.Minigame_NightOfTheGnomes:
                        SwapState(new ShowTagetsHitState());
                        break;
                    case ActivityType.Minigame_TireFire:
                        SwapState(new ShowTagetsHitState());
                        break;
                    case ActivityType.Minigame_ShootingShack:
                        SwapState(new ShowTagetsHitState());
                        break;
                    case ActivityType.Minigame_SodaPult:
                        SwapState(new ShowTagetsHitState());
                        break;

                }
            }
        }
        #endregion

        #region ShowTimeState
        /// <summary>
        /// Counts the time label up to Bbh.CurrentMinigame.Time. _CurrentCount is a whole number of
        /// seconds. _DelayTarget starts at 0, so the tally sound and bounce fire on the first
        /// counting frame.
        /// </summary>
        private class ShowTimeState : BaseState
        {
            int _CurrentCount = 0;
            float _NextAnimDelay = 0;
            float _DelayTarget;
            public ShowTimeState()
            {
            }

            protected override void EnterState()
            {
                _NextAnimDelay = 0;
                AnimationManager.PlayAnimation(parentFsm._Time_Root.gameObject, BbhGuiAnimBank.Animations.Slide_Left_In);
                // Waits half a second so the slide-in is under way before the number starts
                // moving.
                DelayFrameUpdate(0.5f);
                SetFrameUpdateHandler(Tally);
                
            }

            void Tally()
            {
                // Clears the delay set on entry so that Tally keeps being called on the following
                // frame updates.
                DelayFrameUpdate(0.0f);

                if (_CurrentCount < Bbh.CurrentMinigame.Time)
                {
                    // Adds the ceiling of the remaining gap times deltaTime times the scale, so
                    // every step adds at least 1 while a gap remains and the loop is sure to end.
                    // For example, with Time 90, a count of 0 and deltaTime 0.0167: 90 * 0.083 ≈
                    // 7.5, which rounds up to 8. Near the end, at a count of 89 the product is
                    // about 0.08, which rounds up to 1, giving 90.
                    _CurrentCount += Mathf.CeilToInt((Bbh.CurrentMinigame.Time - _CurrentCount) * (Time.deltaTime * parentFsm._TallyTimeScale));
                    // Clamps the count to the rounded-up target so that rounding up can never
                    // carry it past the final value. If Time is fractional, for example 90.4, the
                    // cap is 91, which still satisfies the exit test below.
                    _CurrentCount = Mathf.Min(_CurrentCount, Mathf.CeilToInt(Bbh.CurrentMinigame.Time));
                    LgBaseClass.LogError(_CurrentCount);
                    if(parentFsm._Time_AmountLabel == null)
                    {
                        LgBaseClass.LogError("TimeLabel is null");
                    }
                    // The label is seeded as 00:00 by InitState; SecondsToMs turns the integer
                    // seconds into the string shown.
                    parentFsm._Time_AmountLabel.text = LgDateTime.SecondsToMs(_CurrentCount);

                    // Throttles the tally sound and label bounce to one every 0.1 to 0.2 seconds,
                    // picked at random each time, rather than one per frame.
                    _NextAnimDelay += Time.deltaTime;
                    if (_NextAnimDelay > _DelayTarget)
                    {
                        Bbh.SoundPlayer.Tally();
                        _DelayTarget = LgRandom.RandomFloat(0.1f, 0.2f);
                        _NextAnimDelay = 0f;
                        AnimationManager.PlayAnimation(parentFsm._Time_AmountLabel.gameObject, BbhGuiAnimBank.Animations.ScoreLabelBounce);
                    }

                }

                // This is a separate check, not an else branch, so it also ends the state on the
                // frame the count first reaches the target, and on the first frame when Time is 0
                // or less. It then waits 0.1 s before Leave runs.
                if (_CurrentCount >= Bbh.CurrentMinigame.Time)
                {
                    parentFsm._Time_AmountLabel.text = LgDateTime.SecondsToMs(_CurrentCount);
                    DelayFrameUpdate(0.1f);
                    SetFrameUpdateHandler(Leave);
                }
            }
            void Leave()
            {
                SwapState(new ShowAccuracyState());
            }
        }
        #endregion

        #region ShowTagetsHitState
        /// <summary>
        /// Unlike the other rows, targets hit is not counted up. The final value is written once,
        /// and then the state moves on to accuracy.
        /// </summary>
        private class ShowTagetsHitState : BaseState
        {
            float _CurrentCount = 0;
            float _NextAnimDelay = 0;
            float _DelayTarget;

            public ShowTagetsHitState()
            {
            }

            protected override void EnterState()
            {
                _NextAnimDelay = 0;
                AnimationManager.PlayAnimation(parentFsm._TargetsHit_Root.gameObject, BbhGuiAnimBank.Animations.Slide_Left_In);
                DelayFrameUpdate(0.5f);
                SetFrameUpdateHandler(Tally);
            }

            void Tally()
            {
                // Shows the hit count alone, or as hits/available (for example 7/10) when the
                // minigame reports a positive number of available targets.
                parentFsm._TargetsHit_AmountLabel.text = Bbh.CurrentMinigame.TargetHitCount.ToString();
                if (Bbh.CurrentMinigame.AvailableTargetCount > 0)
                {
					parentFsm._TargetsHit_AmountLabel.text += "/" + Bbh.CurrentMinigame.AvailableTargetCount.ToString();
                }
                // With _DelayTarget still 0, this plays the tally sound and bounce once on the
                // single pass.
                _NextAnimDelay += Time.deltaTime;
                if (_NextAnimDelay > _DelayTarget)
                {
                    Bbh.SoundPlayer.Tally();
                    _DelayTarget = LgRandom.RandomFloat(0.1f, 0.2f);
                    _NextAnimDelay = 0f;
                    AnimationManager.PlayAnimation(parentFsm._TargetsHit_AmountLabel.gameObject, BbhGuiAnimBank.Animations.ScoreLabelBounce);
                }
                // Switching the handler after one pass means Tally runs only once, and the next
                // frame update calls Leave.
                SetFrameUpdateHandler(Leave);
                
            }
            void Leave()
            {
                SwapState(new ShowAccuracyState());
            }
        }
        #endregion

        #region ShowAccuracyState
        /// <summary>
        /// Counts accuracy as a float and formats it with the standard "P2" percent format, which
        /// multiplies by 100 and keeps two decimals, so 0.85 is shown as 85.00 followed by a
        /// percent sign.
        /// </summary>
        private class ShowAccuracyState : BaseState
        {
            float _CurrentCount = 0;
            float _NextAnimDelay = 0;
            float _DelayTarget;

            public ShowAccuracyState()
            {
            }

            protected override void EnterState()
            {
                _NextAnimDelay = 0;
                AnimationManager.PlayAnimation(parentFsm._Accuracy_Root.gameObject, BbhGuiAnimBank.Animations.Slide_Left_In);
                DelayFrameUpdate(0.5f);
                SetFrameUpdateHandler(Tally);
            }

            void Tally()
            {
                DelayFrameUpdate(0.0f);

                if (_CurrentCount < Bbh.CurrentMinigame.Accuracy)
                {
                    // Each step is the eased gap or 0.01, whichever is larger, so the count always
                    // advances at least one percentage point and the tally ends. It can overshoot:
                    // with an accuracy of 0.855 and a count of 0.85, the eased step is tiny, so
                    // 0.01 is added and the count becomes 0.86.
                    _CurrentCount += Mathf.Max((Bbh.CurrentMinigame.Accuracy - _CurrentCount) * (Time.deltaTime * parentFsm._TallyTimeScale), .01f);
                    parentFsm._Accuracy_AmountLabel.text = _CurrentCount.ToString("P2");
                    _NextAnimDelay += Time.deltaTime;
                    if (_NextAnimDelay > _DelayTarget)
                    {
                        Bbh.SoundPlayer.Tally();
                        _DelayTarget = LgRandom.RandomFloat(0.1f, 0.2f);
                        _NextAnimDelay = 0f;
                        AnimationManager.PlayAnimation(parentFsm._Accuracy_AmountLabel.gameObject, BbhGuiAnimBank.Animations.ScoreLabelBounce);
                    }

                }

                if (_CurrentCount >= Bbh.CurrentMinigame.Accuracy)
                {
                    // Writes the real accuracy rather than the running count, so any overshoot
                    // from the 0.01 minimum step is not displayed.
                    parentFsm._Accuracy_AmountLabel.text = Bbh.CurrentMinigame.Accuracy.ToString("P2");
                    DelayFrameUpdate(0.1f);
                    SetFrameUpdateHandler(Leave);
                }
                
            }
            void Leave()
            {
                SwapState(new ShowScoreState());
            }
        }
        #endregion

        #region ShowScoreState
        /// <summary>
        /// Same integer ease-out tally as ShowTimeState, applied to the score; ceiling rounding
        /// guarantees at least +1 per frame, and the Min clamps the final step to the target.
        /// </summary>
        private class ShowScoreState : BaseState
        {
            int _CurrentCount = 0;
            float _NextAnimDelay = 0;
            float _DelayTarget;

            public ShowScoreState()
            {
            }

            protected override void EnterState()
            {
                _NextAnimDelay = 0;
                AnimationManager.PlayAnimation(parentFsm._Score_Root.gameObject, BbhGuiAnimBank.Animations.Slide_Left_In);
                DelayFrameUpdate(0.5f);
               
                SetFrameUpdateHandler(Tally);
            }

            void Tally()
            {
                DelayFrameUpdate(0.0f);

                if (_CurrentCount < Bbh.CurrentMinigame.Score)
                {
                    _CurrentCount += Mathf.CeilToInt((Bbh.CurrentMinigame.Score - _CurrentCount) * (Time.deltaTime * parentFsm._TallyTimeScale));
                    _CurrentCount = Mathf.Min(_CurrentCount, Mathf.CeilToInt(Bbh.CurrentMinigame.Score));

                    parentFsm._Score_AmountLabel.text = _CurrentCount.NumberToStringWithCommas();
                    _NextAnimDelay += Time.deltaTime;
                    if (_NextAnimDelay > _DelayTarget)
                    {
                        Bbh.SoundPlayer.Tally();
                        _DelayTarget = LgRandom.RandomFloat(0.1f, 0.2f);
                        _NextAnimDelay = 0f;
                        AnimationManager.PlayAnimation(parentFsm._Score_AmountLabel.gameObject, BbhGuiAnimBank.Animations.ScoreLabelBounce);
                    }

                }

                if (_CurrentCount >= Bbh.CurrentMinigame.Score)
                { 
                    parentFsm._Score_AmountLabel.text = _CurrentCount.NumberToStringWithCommas();
                    DelayFrameUpdate(0.1f);
                    SetFrameUpdateHandler(Leave);
                }
            }
            void Leave()
            {
                // Safari runs have no reward row, so they go straight to IdleState; every other
                // mode counts the reward next.
                if (Bbh.MiniGameModeFsm.IsSafari())
                {
                    SwapState(new IdleState());
                }
                else
                {
                    SwapState(new ShowRewardState());
                }
                
            }
        }
        #endregion

        #region ShowRewardState
        /// <summary>
        /// Same integer tally as the score row, counting up to the cash earned, then moving to
        /// IdleState.
        /// </summary>
        private class ShowRewardState : BaseState
        {
            int _CurrentCount = 0;
            float _NextAnimDelay = 0;
            float _DelayTarget;

            public ShowRewardState()
            {
            }

            protected override void EnterState()
            {
                _NextAnimDelay = 0;
                AnimationManager.PlayAnimation(parentFsm._Reward_Root.gameObject, BbhGuiAnimBank.Animations.Slide_Left_In);
                DelayFrameUpdate(0.5f);

                SetFrameUpdateHandler(Tally);
            }

            void Tally()
            {
                DelayFrameUpdate(0.0f);

                if (_CurrentCount < Bbh.CurrentMinigame.CashEarned)
                {
                    _CurrentCount += Mathf.CeilToInt((Bbh.CurrentMinigame.CashEarned - _CurrentCount) * (Time.deltaTime * parentFsm._TallyTimeScale));
                    _CurrentCount = Mathf.Min(_CurrentCount, Mathf.CeilToInt(Bbh.CurrentMinigame.CashEarned));

                    parentFsm._Reward_AmountLabel.text = _CurrentCount.NumberToStringWithCommas();
                    _NextAnimDelay += Time.deltaTime;
                    if (_NextAnimDelay > _DelayTarget)
                    {
                        Bbh.SoundPlayer.Tally();
                        _DelayTarget = LgRandom.RandomFloat(0.1f, 0.2f);
                        _NextAnimDelay = 0f;
                        AnimationManager.PlayAnimation(parentFsm._Reward_AmountLabel.gameObject, BbhGuiAnimBank.Animations.ScoreLabelBounce);
                    }

                }

                if (_CurrentCount >= Bbh.CurrentMinigame.CashEarned)
                {
                    parentFsm._Reward_AmountLabel.text = _CurrentCount.NumberToStringWithCommas();
                    DelayFrameUpdate(0.1f);
                    SetFrameUpdateHandler(Leave);
                }
            }
            void Leave()
            {
                SwapState(new IdleState());
            }
        }
        #endregion

        #region IdleState
        /// <summary>
        /// Final interactive state. It records best scores, may open the leaderboard popup, saves,
        /// and waits for the collect click. bBlockInteraction makes the click act only once.
        /// </summary>
        private class IdleState : BbhMiniGameResultsFsm.BaseState
        {
            float newBestDelay;
            bool bBlockInteraction = false;
            public IdleState()
            {
            }

            protected override void EnterState()
            {
                // Only Pappys and DuckHunt record best scores. The leaderboard is updated and the
                // high-score toast shown only when UpdateScoreForHunt returns true.
                if (Bbh.CurrentMinigame.MinigameType == ActivityType.Minigame_Pappys || Bbh.CurrentMinigame.MinigameType == ActivityType.Minigame_DuckHunt)
                {
                    bool bHighScore = Bbh.CurrentPlayer.HuntProgress.BestScores.UpdateScoreForHunt(Bbh.CurrentMiniGameSelected.HuntId, Bbh.CurrentMinigame.Score);
                    LgBaseClass.LogError("is this our best? " + bHighScore);
                    if (bHighScore)
                    {
                        Bbh.Leaderboards.UpdateScoreForLeaderboard(Bbh.CurrentMiniGameSelected.HuntId, Bbh.CurrentMinigame.Score);
                        BroadcastMessage(BbhFsmMessages.Toast.ShowToast.Create(Bbh.Strings.Lookup("TOAST_HIGHSCORE") + " " + Bbh.CurrentMinigame.Score.NumberToStringWithCommas()));
                    }
                }

                // Leaderboard popup here
                if ( Bbh.bFacebookEnabled && !Bbh.MiniGameModeFsm.IsSafari())
                {
                    // Opened only when the Facebook flag is set and the mode is not safari.
                    // AnimatingOutState closes Bbh.PopupLeaderFsm if it is set.
                    BbhPopupLeaderboardFsm.Create("MiniGame", Bbh.CurrentMiniGameSelected.HuntId, new Vector2(-400f, -60f));
                }

                // Saves after any best-score update above, so the save includes it.
                Bbh.Server.SaveGame();

                // The handler is registered now while the button is still inactive; the button
                // becomes visible and clickable only when ShowCollectButton runs after a delay of
                // 1.
                SetClickHandler(parentFsm._CollectButton, ClickedButton_Collect);
                DelayFrameUpdate(1);
                SetFrameUpdateHandler(ShowCollectButton);
            }

            void ShowCollectButton()
            {
                // Clears the handler so the button is activated and scaled up once, not on every
                // frame.
                SetFrameUpdateHandler(null);
                parentFsm._CollectButton.SetActive(true);
                AnimationManager.PlayAnimation(parentFsm._CollectButton, BbhGuiAnimBank.Animations.ScaleUp_Fast);
            }

            void ClickedButton_Collect(GameObject go)
            {
                // Clicks after the first are ignored, so repeated taps during the half-second
                // delay cannot queue extra state swaps or replay the click effects.
                if (!bBlockInteraction)
                {
                    
                    Bbh.SoundPlayer.ButtonClick();
                    AnimationManager.PlayAnimation(go.GameObjectFindChild("Flash"), BbhGuiAnimBank.Animations.Fade_Out);
                    AnimationManager.PlayAnimation(parentFsm._CollectButton, BbhGuiAnimBank.Animations.ScaleDown_SuperFast);
                    bBlockInteraction = true;
                    // Waits 0.5 s, letting the flash fade and the button scale down, before
                    // entering AnimatingOutState.
                    SwapState(
                    new LgFsmHelperStates.DelaySwapState(new AnimatingOutState(), 0.5f)
                    );
                }
            }

			/// <summary>
			/// Runs when IdleState is left for the delay state, so the game report with the
			/// minigame type and final score is broadcast once per collect.
			/// </summary>
			protected override void ExitState ()
			{
				BroadcastMessage( 
					BbhFsmMessages.Minigame.GameReport.Create
					(
					 	 Bbh.CurrentMinigame.MinigameType
						,Bbh.CurrentMinigame.Score
					)
				);
            }
            
        }
        #endregion

        #region AnimatingOutState
        /// <summary>
        /// Plays the exit animations, waits until they stop, then tears down the whole FSM through
        /// Destroy.
        /// </summary>
        private class AnimatingOutState : BaseState
        {
            public AnimatingOutState()
            {
            }

            protected override void EnterState()
            {
                base.EnterState();
                if(Bbh.PopupLeaderFsm != null)
                {
                    Bbh.PopupLeaderFsm.CloseThisScreen();
                }
                AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Slide_Bottom_Out, true);
                AnimationManager.PlayAnimation(parentFsm._FadeRoot, BbhGuiAnimBank.Animations.Fade_Out, true);
                // Delays the first poll so the exit animations have time to start before their
                // isPlaying flags are checked.
                DelayFrameUpdate(1);
                SetFrameUpdateHandler(WaitOnAnimation);
            }
            void WaitOnAnimation()
            {
                // Waits until both the fade and main roots have stopped animating. It clears the
                // handler before calling Destroy, so teardown is not attempted again on a later
                // frame.
                if (!parentFsm._FadeRoot.GetComponent<Animation>().isPlaying
                    && !parentFsm._MainRoot.GetComponent<Animation>().isPlaying)
                {
                    SetFrameUpdateHandler(null);
                    parentFsm.Destroy();
                }
            }

        }
        #endregion
    }
}
