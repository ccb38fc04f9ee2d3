/*
 * Drives the hunt report's score display with a one-state machine that its controlling report
 * machine creates. On entering the state, it looks up its GUI objects by ID and resets the label.
 * Then, each frame, it counts the shown total up toward a public target and turns on star icons as
 * thresholds are crossed. It also keeps a kill-cam animal container in step with a scroll view.
 * Stars read the animated current count, not the target, so they appear as the number climbs past
 * each threshold.
 */
using BelviMex.CoreClasses;
using UnityEngine;

namespace BbhGame
{
    internal class HuntReportScoreHelperFsm : BelviMex.LgFsm
    {
        // Fsm
        private BbhHuntReportFsm _ControllingFsm;

        // Score
        private UILabel _TotalScore_Label;
        /// <summary>
        /// Score the label counts toward; outside code sets it, and the count only ever moves up,
        /// so a target below the current count leaves the label unchanged.
        /// </summary>
        public int _TargetTotalScore = 0;
        private int _TotalScore_Current = 0;
        /// <summary>
        /// Time since the last tally sound; paired with the delay target, which starts at 0, so the
        /// first counting frame with nonzero elapsed time plays a tally at once.
        /// </summary>
        private float _TotalScore_DelayTillNextAnim = 0.0f;
        private float _TotalScore_DelayTarget;
        
        // Stars
        private UILabel _StarReqLabel;
        private GameObject _1Star;
        private GameObject _2Star;
        private GameObject _3Star;

        private GameObject KillCamGo;
        
        // Effects
        private GameObject _Scrollview;

        //Kill cams
        private GameObject _ScrollAnimalsContainer;

        private Camera _GuiCamera; 
        private Camera _ScrollAnimalCamera;

        //first kill cam obj
        private GameObject _FirstScrollObject;

        public HuntReportScoreHelperFsm(BbhHuntReportFsm controllingFsm)
        {
            _ControllingFsm = controllingFsm;
            // The helper starts in IdleState, the only state it defines, which does all the
            // per-frame work.
            this.SwapState(new IdleState());
        }

        /// <summary>
        /// Call right after creation to tell where to scroll to
        /// </summary>
        public void SetFirstScrollObject(GameObject go)
        {
            _FirstScrollObject = go;
        }
        
        // ---------------------------------------------------------------------

        private class IdleState : BelviMex.LgFsmState<HuntReportScoreHelperFsm>
        {
            private float scrollDiff;

            protected override void EnterState()
            {
                parentFsm._ScrollAnimalCamera = AssetManager.FindGameObjectByUID((int)BbhGuiObjectUIDs.ScrollAnimalCamera).GetComponent<Camera>();
                parentFsm._GuiCamera = AssetManager.FindGameObjectByUID((int)BbhGuiObjectUIDs.GuiCamera).GetComponent<Camera>();
                parentFsm.KillCamGo = AssetManager.TryFindGameObjectByUID((int)BbhGuiObjectUIDs.KillCamScrollAnimal);
                
                parentFsm._TotalScore_Label = AssetManager.FindGameObjectByUID((int)BbhGuiObjectUIDs.HuntReportTallyLabel).GetComponent<UILabel>();
                parentFsm._TotalScore_Label.text = "0";
                parentFsm._TotalScore_DelayTillNextAnim = 0.0f;

                parentFsm._StarReqLabel = AssetManager.FindGameObjectByUID((int)BbhGuiObjectUIDs.HuntReportStarReqLabel).GetComponent<UILabel>();
                // Shows the first threshold; Stars() rewrites this text as each star is earned.
                parentFsm._StarReqLabel.text = "1 Star = " + Bbh.CurrentHunt.HuntInfo.OneStarScore.NumberToStringWithCommas();
            
                parentFsm._1Star = AssetManager.FindGameObjectByUID((int)BbhGuiObjectUIDs.HuntReportStar1);
                parentFsm._2Star = AssetManager.FindGameObjectByUID((int)BbhGuiObjectUIDs.HuntReportStar2);
                parentFsm._3Star = AssetManager.FindGameObjectByUID((int)BbhGuiObjectUIDs.HuntReportStar3);

                parentFsm._Scrollview = AssetManager.FindGameObjectByUID((int)BbhGuiObjectUIDs.ScrollAnimalScrollView);

                float width = parentFsm._Scrollview.GetComponent<UIPanel>().clipOffset.x;

				// Moves the scroll view to the negative of the panel's clip offset x, e.g. an
				// offset of 200 puts the view at x = -200.
				parentFsm._Scrollview.transform.localPosition = new Vector3(-width, 0, 0);
                
                parentFsm._ScrollAnimalsContainer = AssetManager.FindGameObjectByUID((int)BbhGuiObjectUIDs.ScrollKillCamAnimalsContainer);
            }

            protected override void FrameUpdate()
            {
                //Totalscore (actual hunt scores) 
                TotalScore();

                //Stars 
                Stars();

                //Scroll Stuff
                ScrollPositionUpdate();
            }

            private void TotalScore()
            {
                //Totalscore (actual hunt scores) 
                if (parentFsm._TotalScore_Current < parentFsm._TargetTotalScore)
                {
                    // Adds 5% of the remaining gap, rounded up, so each step is at least 1 and
                    // never overshoots. From 0 toward 1000 it goes 50, then 98 (gap 950 gives
                    // 47.5, rounded to 48). A gap of 10 still moves by 1.
                    parentFsm._TotalScore_Current += Mathf.CeilToInt((parentFsm._TargetTotalScore - parentFsm._TotalScore_Current) * 0.05f);
                    parentFsm._TotalScore_Label.text = parentFsm._TotalScore_Current.NumberToStringWithCommas();

                    parentFsm._TotalScore_DelayTillNextAnim += Time.deltaTime;
                    // While counting, a tally sound and a label bounce fire at random intervals of
                    // 0.1 to 0.2 seconds, re-rolled after each one.
                    if (parentFsm._TotalScore_DelayTillNextAnim > parentFsm._TotalScore_DelayTarget)
                    {
                        Bbh.SoundPlayer.Tally();
                        
                        parentFsm._TotalScore_DelayTarget = LgRandom.RandomFloat(0.1f,0.2f);
                        parentFsm._TotalScore_DelayTillNextAnim = 0.0f;

                        AnimationManager.PlayAnimation(parentFsm._TotalScore_Label.gameObject,
                            BbhGuiAnimBank.Animations.ScoreLabelBounce, false, false);
                    }
                }
            }

            private void Stars()
            {

                // Safari hunts get no stars or star-requirement updates.
                if (!Bbh.HuntModeFsm.IsSafari())
                {
                    //Stars
                    if (parentFsm._TotalScore_Current >= Bbh.CurrentHunt.HuntInfo.ThreeStarScore)
                    {
                        var star = parentFsm._3Star;
                        // The star's active flag records that it is already earned, so its sound
                        // and animation play once.
                        if (star.activeSelf == false)
                        {
                            star.SetActive(true);
                            Bbh.SoundPlayer.RecievedStarSound();

                            AnimationManager.PlayAnimation(star, BbhGuiAnimBank.Animations.HuntHudModifyTimeLabel,
                                false, false);

                            parentFsm._StarReqLabel.text = "";
                        }
                    }
                    if (parentFsm._TotalScore_Current >= Bbh.CurrentHunt.HuntInfo.TwoStarScore)
                    {
                        var star = parentFsm._2Star;
                        if (star.activeSelf == false)
                        {
                            star.SetActive(true);
                            Bbh.SoundPlayer.RecievedStarSound();

                            AnimationManager.PlayAnimation(star, BbhGuiAnimBank.Animations.HuntHudModifyTimeLabel,
                                false, false);

                            // Checks run from three stars down to one, so the label ends on the
                            // next unearned threshold even when one frame crosses several. If 1
                            // and 2 are crossed together, star 2 sets "3 Star = …" and star 1
                            // leaves it because star 2 is active. If all three are crossed, the
                            // label stays empty.
                            if (parentFsm._3Star.activeSelf == false)
                                parentFsm._StarReqLabel.text = "3 Star = " + Bbh.CurrentHunt.HuntInfo.ThreeStarScore.NumberToStringWithCommas();
                        }
                    }
                    if (parentFsm._TotalScore_Current >= Bbh.CurrentHunt.HuntInfo.OneStarScore)
                    {
                        var star = parentFsm._1Star;
                        if (star.activeSelf == false)
                        {
                            star.SetActive(true);
                            Bbh.SoundPlayer.RecievedStarSound();

                            AnimationManager.PlayAnimation(star, BbhGuiAnimBank.Animations.HuntHudModifyTimeLabel,
                                false, false);

                            // Only advances the requirement text if star 2 was not already earned,
                            // which would mean a higher star has already set the label.
                            if (parentFsm._2Star.activeSelf == false)
                                parentFsm._StarReqLabel.text = "2 Star = " + Bbh.CurrentHunt.HuntInfo.TwoStarScore.NumberToStringWithCommas();
                        }
                    }
                }
            }

            /// <summary>
            /// Moves the kill cam animal stuff to match the gui position (designed to run every frame)
            /// </summary>
            private void ScrollPositionUpdate()
            {
                if (parentFsm._Scrollview != null &&
                        parentFsm._ScrollAnimalsContainer != null)
                {
                    // Offsets the scroll x by 740 and scales it by 1.48387 for the container. A
                    // scroll x of -740 places the container at 0, and -640 places it at about
                    // 148.4. Y is kept and z forced to 0.
                    scrollDiff = parentFsm._Scrollview.transform.localPosition.x - -740f;
			        parentFsm._ScrollAnimalsContainer.transform.localPosition = new Vector3(scrollDiff * 1.48387f, parentFsm._ScrollAnimalsContainer.transform.localPosition.y, 0);
                }
            }
        }
    }
}
