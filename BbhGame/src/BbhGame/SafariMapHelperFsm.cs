/*
 * Counts a score label up from zero to the player's current safari total score after
 * TallyTotalScore is called, playing a tally sound and a label bounce at random intervals. The
 * constructor enters the only state, whose entry finds the label and resets the count to zero.
 * Each frame update then advances the count while the tally flag is set, and
 * GetCurrentTalliedScore reads the running count.
 */
using UnityEngine;
using BelviMex;
using BelviMex.CoreClasses;
using BbhGame.Fsm;
namespace BbhGame
{
namespace Fsm
{
}
internal class SafariMapHelperFsm : LgFsm
{
	BbhSafariMapFsm _ControllingFsm;
	UILabel _TotalScoreLabel;
	bool _bTallyTotalScore = false;
	int _TotalScore_Current;
	int _TotalScore_Target;
	public SafariMapHelperFsm(BbhSafariMapFsm controllingFsm)
	{
		_ControllingFsm = controllingFsm;
		#region  Set the initial state of this FSM, which will start it running
		this.SwapState(new SafariMapHelperFsm.IdleState());
		#endregion
	}
	public void TallyTotalScore()
	{
		_bTallyTotalScore = true;
		// The target is read again here, so a total that changed after the state was entered is
		// the one counted to.
		_TotalScore_Target = Bbh.CurrentPlayer.SafariProgress.CurrentTotalScore;
	}
	public int GetCurrentTalliedScore()
	{
		return _TotalScore_Current;
	}
	#region States
	class IdleState : LgFsmState<SafariMapHelperFsm>
	{
		float _TotalScore_DelayTillNextAnim;
		float _TotalScore_DelayTarget;
		public IdleState()
		{
		}
		protected override void EnterState()
		{
			
			parentFsm._TotalScoreLabel = AssetManager.FindGameObjectByUID(1453318975).GetComponent<UILabel>();
			parentFsm._TotalScoreLabel.text = LgString.NumberToStringWithCommas(Bbh.CurrentPlayer.SafariProgress.CurrentTotalScore);
			
			parentFsm._TotalScore_Target = Bbh.CurrentPlayer.SafariProgress.CurrentTotalScore;
			parentFsm._TotalScore_Current = 0;
			parentFsm._TotalScoreLabel.text = LgString.NumberToStringWithCommas(parentFsm._TotalScore_Current);
		}
		protected override void FrameUpdate()
		{
			TotalScore();
		}
		private void TotalScore()
		{
			if (parentFsm._bTallyTotalScore)
			{
				if (parentFsm._TotalScore_Current < parentFsm._TotalScore_Target)
				{
					// The step is one percent of the target, kept between 1 and 500 per frame. For
					// example, 12,345 gives 123, 80,000 gives 500, and 50 gives 1.
					int step = Mathf.Clamp(Mathf.FloorToInt(parentFsm._TotalScore_Target * 0.01f), 1, 500);
					int num = step;
					parentFsm._TotalScore_Current += num;
					if (parentFsm._TotalScore_Current > parentFsm._TotalScore_Target)
					{
						parentFsm._TotalScore_Current = parentFsm._TotalScore_Target;
					}
				}
				else
				{
					// The flag is cleared here, so this frame is the last label update and sound
					// check until the next tally.
					parentFsm._TotalScore_Current = parentFsm._TotalScore_Target;
					parentFsm._bTallyTotalScore = false;
				}
				parentFsm._TotalScoreLabel.text = LgString.NumberToStringWithCommas(parentFsm._TotalScore_Current);
				
				_TotalScore_DelayTillNextAnim += Time.deltaTime;
				// The delay target starts at zero, so the sound plays on the first tallying frame
				// with a positive delta time.
				if (_TotalScore_DelayTillNextAnim > _TotalScore_DelayTarget)
				{
					Bbh.SoundPlayer.Tally();
					_TotalScore_DelayTarget = LgRandom.RandomFloat(0.1f, 0.2f);
					_TotalScore_DelayTillNextAnim = 0;
					AnimationManager.PlayAnimation(parentFsm._TotalScoreLabel.gameObject, BbhGuiAnimBank.Animations.ScoreLabelBounce, false, false);
				}
			}
		}
	}
	#endregion
	#region To free resources when this FSM is destroyed
	public override void Destroy()
	{
		#region  Let the base class do its clean-up, if needed
		base.Destroy();
		#endregion
	}
	#endregion
}
}
