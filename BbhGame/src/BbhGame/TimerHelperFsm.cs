/*
 * Keeps the hunt's elapsed-seconds counter. Entering idle zeroes the counter, hides the
 * time-modifier label, blanks the timer label and reads the "HuntStartTime" tunable, defaulting to
 * 30.
 */
using BelviMex;
using BelviMex.CoreClasses;

namespace BbhGame
{
	internal class TimerHelperFsm : LgFsm
	{
		private BbhHuntHudFsm _ControllingFsm;
		private UILabel _TimerLabel;
		private UILabel _ModifyTimeLabel;
		private double _CurrentTime;
		/// <summary>
		/// Nothing here sets this flag; while it is true, each frame adds its delta time to the
		/// hunt's seconds.
		/// </summary>
		public bool bStartTimer;
		
		public TimerHelperFsm(BbhHuntHudFsm controllingFsm)
		{
			_ControllingFsm = controllingFsm;
			SwapState(new IdleState());
		}
		
		public void AddTime(double time)
		{
		}
		
		private class IdleState : LgFsmState<TimerHelperFsm>
		{
			protected override void EnterState()
			{
				Bbh.CurrentHunt.SecondsInHunt = 0;
				
				parentFsm._ModifyTimeLabel = AssetManager.FindGameObjectByUID(1427214516).GetComponent<UILabel>();
				parentFsm._ModifyTimeLabel.gameObject.GetComponent<AnimatedAlpha>().alpha = 0;
				
				parentFsm._TimerLabel = AssetManager.FindGameObjectByUID(1427209383).GetComponent<UILabel>();
				parentFsm._TimerLabel.text = string.Empty;
				
				parentFsm._CurrentTime = Bbh.GameTunables.TryGetValue("HuntStartTime", 30d);
			}
			
			protected override void FrameUpdate()
			{
				if (parentFsm.bStartTimer) {
					Bbh.CurrentHunt.SecondsInHunt += UnityEngine.Time.deltaTime;
				}
			}
		}
	}
}
