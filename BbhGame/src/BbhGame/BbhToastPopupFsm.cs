/*
 * Shows short toast messages one at a time from a queue that game messages feed. Create keeps a
 * single instance in Bbh.ToastPopup, and Destroy clears it. InitState loads the toast prefab,
 * moves it to the GUI_Toast layer, looks up its parts and hides it. IdleState then adds a line of
 * text to ToastQueue for each quest, weapon, area, record-kill or direct toast message. On each
 * frame it shows the oldest queued text, plays a sound after a short delay, and hides the toast
 * once it has been up long enough.
 */
namespace BbhGame
{
	using System.Collections.Generic;
	using BelviMex;
	using static BelviMex.LgFsmHelperStates;
	using UnityEngine;

	public class BbhToastPopupFsm : LgFsm
	{

		/// <summary>
		/// Seconds a toast stays visible, counted from ShowToast; hiding also waits for the effect
		/// animation to finish.
		/// </summary>
		public const float TOAST_LENGTH = 4f;

		GameObject _MainPrefab;
		GameObject _MainRoot;
		GameObject _AnimRoot;
		UILabel _Label;

		/// <summary>
		/// First in, first out: the receivers append at the end and FrameUpdate takes from index 0.
		/// </summary>
		private List<string> ToastQueue = new List<string>();

		public BbhToastPopupFsm()
		{
			SwapState(new InitState());
		}
		
		public static float _CurrentProgress = 0;
		static bool _bShowBoards;

		/// <summary>
		/// Returns the existing instance if there is one, so repeated calls share one queue. After
		/// Destroy sets Bbh.ToastPopup to null, the next call builds a fresh popup.
		/// </summary>
		public static BbhToastPopupFsm Create()
		{
			if (Bbh.ToastPopup == null)
			{
				Bbh.ToastPopup = new BbhToastPopupFsm();
			}
			return Bbh.ToastPopup;
		}

		/// <summary>
		/// Only stores the value in a static field, so it is shared by every instance and outlives
		/// Destroy.
		/// </summary>
		public void ShowBoardTransition(bool b)
		{
			_bShowBoards = b;
		}

		public override void Destroy()
		{
			base.Destroy();

			Object.Destroy(_MainPrefab);
			AssetManager.NotifyAssetsDeleted();
			Bbh.ToastPopup = null;
			BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(LgObject.GetDefaultName<BbhToastPopupFsm>(), false));
		}

		private class BaseState : LgFsmState<BbhToastPopupFsm>
		{
			public BaseState()
			{
			}
		}

		private class InitState : BaseState
		{
			public InitState()
			{
			}

			protected override void EnterState()
			{
				base.EnterState();

				Object _MainPrefab = AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "ToastPopup", typeof(GameObject));
				GameObject inst = AssetManager.InstantiatePrefab(_MainPrefab);
				inst.transform.parent = BbhMainFsm._UiScreenRoot.transform;
				inst.transform.localPosition = Vector3.zero;
				inst.transform.localRotation = Quaternion.identity;
				inst.transform.localScale = Vector3.one;

				parentFsm._MainPrefab = AssetManager.FindGameObjectByUID(1429942596);
				// NameToLayer gives -1 if no layer named GUI_Toast exists; SetLayer then applies
				// the result to the prefab root and its children.
				int newLayer = LayerMask.NameToLayer("GUI_Toast");
				NGUITools.SetLayer(parentFsm._MainPrefab, newLayer);
				parentFsm._MainRoot = AssetManager.FindGameObjectByUID(1429942597);
				parentFsm._AnimRoot = AssetManager.FindGameObjectByUID(1429942598);
				parentFsm._Label = AssetManager.FindGameObjectByUID(1429942599).GetComponent<UILabel>();

				// The effect plays once and the root is hidden at once; FrameUpdate waits for this
				// animation to stop before it shows the first queued toast.
				AnimationManager.PlayAnimation(parentFsm._AnimRoot, BbhGuiAnimBank.Animations.ToastEffect);
				parentFsm._MainRoot.SetActive(false);

				SwapState(new DelaySwapState(new IdleState()));
			}
		}

		private class IdleState : BaseState
		{

			bool bShowing;
			float SfxDelay;
			bool bPlayedSfx;
			float _ToastDelay;

			public IdleState()
			{
			}

			protected override void EnterState()
			{
				AddMessageHandler<BbhFsmMessages.Toast.ShowToast>(ToastReciever);

				AddMessageHandler<BbhFsmMessages.QuestProgress.QuestComplete>(QuestReceiver);
				AddMessageHandler<BbhFsmMessages.PlayerProgress.WeaponUnlocked>(WeaponReceiver);
				AddMessageHandler<BbhFsmMessages.PlayerProgress.AreaUnlocked>(AreaReceiever);
				AddMessageHandler<BbhFsmMessages.Area.NewRecordKill>(RecordKillReceiver);
			}

			private void RecordKillReceiver(BbhFsmMessages.Area.NewRecordKill obj)
			{
				// For example, a weight of 12.5 gives the looked-up TOAST_NEWRECORD text, a space,
				// and then 12.5.
				parentFsm.ToastQueue.Add(Bbh.Strings.Lookup("TOAST_NEWRECORD") + " " + obj.Weight);
			}

			private void AreaReceiever(BbhFsmMessages.PlayerProgress.AreaUnlocked m)
			{
				parentFsm.ToastQueue.Add(Bbh.Strings.Lookup("TOAST_UNLOCKED") + " " + AreaData.GetAreaInfo(m.AreaName).Name);
			}

			private void WeaponReceiver(BbhFsmMessages.PlayerProgress.WeaponUnlocked m)
			{
				GunData.GunInfo gun = GunData.GetGunByModel(m.Weapon);
				parentFsm.ToastQueue.Add(Bbh.Strings.Lookup("TOAST_NEWWEAPON") + " " + gun.DisplayName);
			}

			private void QuestReceiver(BbhFsmMessages.QuestProgress.QuestComplete m)
			{
				// Find the quest name to display
				parentFsm.ToastQueue.Add(Bbh.Strings.Lookup("TOAST_QUESTCOMPLETED") + " " + QuestData.GetQuestById(m.QuestId).DisplayName);
			}

			private void ToastReciever(BbhFsmMessages.Toast.ShowToast m)
			{
				parentFsm.ToastQueue.Add(m.ToastName);
			}

			protected override void FrameUpdate()
			{
				// Only the effect animation gates the next toast, not bShowing. So once the
				// animation ends, a queued toast can replace one still within its 4 seconds and
				// restart the timers. At most one toast is taken per frame.
				if (parentFsm.ToastQueue.Count > 0 && !parentFsm._AnimRoot.GetComponent<Animation>().isPlaying)
				{
					parentFsm._MainRoot.SetActive(true);
					ShowToast(parentFsm.ToastQueue[0]);
					parentFsm.ToastQueue.RemoveAt(0);
				}
				if (bShowing)
				{
					_ToastDelay += Time.deltaTime;

					if (!bPlayedSfx)
					{
						SfxDelay += Time.deltaTime;
						// The sound plays once, on the first frame after SfxDelay passes 0.3
						// seconds.
						if (SfxDelay > 0.3f)
						{
							bPlayedSfx = true;
							Bbh.SoundPlayer.ToastSfx();
						}
					}

					// Hiding needs both TOAST_LENGTH to pass and the animation to be done. At
					// 0.016 seconds per frame, that takes about 251 frames.
					if (_ToastDelay > TOAST_LENGTH && !parentFsm._AnimRoot.GetComponent<Animation>().isPlaying)
					{
						bShowing = false;
						parentFsm._MainRoot.SetActive(false);
					}
				}
			}

			/// <summary>
			/// Resets every per-toast timer and flag so each toast gets its own sound and its full
			/// display time, then sets the label and restarts the effect.
			/// </summary>
			private void ShowToast(string displayText)
			{
				_ToastDelay = 0f;
				SfxDelay = 0f;
				bShowing = true;
				bPlayedSfx = false;
				parentFsm._Label.text = displayText;
				AnimationManager.PlayAnimation(parentFsm._AnimRoot, BbhGuiAnimBank.Animations.ToastEffect);
			}
		}

		private class AnimatingOutState : BaseState
		{
			public AnimatingOutState()
			{
			}

			protected override void EnterState()
			{
				// Destroys the FSM as soon as this state is entered, which also clears
				// Bbh.ToastPopup.
				parentFsm.Destroy();
			}
		}
	}
}
