/*
 * Shows the remaining minigame time on a HUD label. IdleState's entry looks up the timer label and
 * the modify-time label by asset UID, makes the modify-time label transparent and blanks the timer
 * text. Once bStartTimer is true, each frame writes the current minigame's maximum time minus its
 * elapsed time, floored to whole seconds and formatted by LgDateTime.SecondsToMs, for the six
 * listed minigame types.
 */
using UnityEngine;
using BelviMex;
using BelviMex.CoreClasses;
using BelviMex.AnimationManager;

namespace BbhGame {
	class MinigameTimerHelperFsm : LgFsm {
		BbhMiniGameHudFsm		_ControllingFsm;
		UILabel					_TimerLabel;
		UILabel					_ModifyTimeLabel;
		/// <summary>
		/// Until this is set to true, the timer label keeps the empty text set on entry.
		/// </summary>
		public bool				bStartTimer;

		//===================================================================================================//
		//                                        PUBLIC METHODS                                             //
		//===================================================================================================//
		public MinigameTimerHelperFsm(BbhMiniGameHudFsm controllingFsm) {
			_ControllingFsm = controllingFsm;
			// The labels are looked up in IdleState's entry, which runs when this swap takes
			// effect.
			SwapState(new IdleState());
		}
		
		public void AddTime(double time) {
		}

		//===================================================================================================//
		//                                        STATES                                                     //
		//===================================================================================================//
		class IdleState : LgFsmState<MinigameTimerHelperFsm> {
			
			public IdleState() { }
			
			protected override void EnterState() {
				parentFsm._ModifyTimeLabel = AssetManager.FindGameObjectByUID(1430425720).GetComponent<UILabel>();
				// Alpha 0 makes the modify-time label invisible.
				parentFsm._ModifyTimeLabel.gameObject.GetComponent<AnimatedAlpha>().alpha = 0;

				parentFsm._TimerLabel = AssetManager.FindGameObjectByUID(1430425719).GetComponent<UILabel>();
				parentFsm._TimerLabel.text = string.Empty;
			}

			protected override void FrameUpdate() {
				if(parentFsm.bStartTimer) {
					// Minigame types not listed here leave the label unchanged.
					switch(Bbh.CurrentMinigame.MinigameType) {
						case ActivityType.Minigame_DuckHunt:
							// Example: a MaxAmountOfTime of 60 with Time at 12.7 leaves 47.3,
							// which is floored to 47 seconds before formatting.
							parentFsm._TimerLabel.text = LgDateTime.SecondsToMs((int)Mathf.Floor(Bbh.CurrentMinigame.MaxAmountOfTime - Bbh.CurrentMinigame.Time));
							break;
						case ActivityType.Minigame_Pappys:
							parentFsm._TimerLabel.text = LgDateTime.SecondsToMs((int)Mathf.Floor(Bbh.CurrentMinigame.MaxAmountOfTime - Bbh.CurrentMinigame.Time));
							break;
						case ActivityType.Minigame_TireFire:
							parentFsm._TimerLabel.text = LgDateTime.SecondsToMs((int)Mathf.Floor(Bbh.CurrentMinigame.MaxAmountOfTime - Bbh.CurrentMinigame.Time));
							break;
						case ActivityType.Minigame_ShootingShack:
							parentFsm._TimerLabel.text = LgDateTime.SecondsToMs((int)Mathf.Floor(Bbh.CurrentMinigame.MaxAmountOfTime - Bbh.CurrentMinigame.Time));
							break;
						case ActivityType.Minigame_SodaPult:
							parentFsm._TimerLabel.text = LgDateTime.SecondsToMs((int)Mathf.Floor(Bbh.CurrentMinigame.MaxAmountOfTime - Bbh.CurrentMinigame.Time));
							break;
						case ActivityType.Minigame_NightOfTheGnomes:
							parentFsm._TimerLabel.text = LgDateTime.SecondsToMs((int)Mathf.Floor(Bbh.CurrentMinigame.MaxAmountOfTime - Bbh.CurrentMinigame.Time));
							break;
					}
				}
			}
		}
	}
}
