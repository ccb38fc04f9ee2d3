/*
 * Drives the title screen as a chain of states. It loads and places the title prefab and fades it
 * in. It then asks the server for the player's missed Jugs and Cash transactions, one after the
 * other, and finally fades out and destroys itself. Each state hands off to the next through
 * SwapState, some by way of DelaySwapState, and every state reaches shared objects through
 * parentFsm. The missed transactions are left in Bbh globals for other code to read, and Destroy
 * announces the close with a ScreenClosed broadcast.
 */
namespace BbhGame
{
	using BelviMex;
	using static BelviMex.LgFsmHelperStates;
	using BelviMex.CoreClasses;
	using static BelviMex.LgFsmMessages;
	using UnityEngine;

	public class BbhTitleScreenFsm : LgFsm
	{
		private bool bCanceled;

		GameObject _MainPrefab;
		GameObject _MainRoot;
		GameObject _StartButton;

		/// <summary>
		/// Construction swaps in InitState, which starts the whole chain of states.
		/// </summary>
		public BbhTitleScreenFsm()
		{
			SwapState(new InitState());
		}

		public static BbhTitleScreenFsm Create()
		{
			return new BbhTitleScreenFsm();
		}

		/// <summary>
		/// Removes the title UI after the base FSM teardown and tells the asset manager that assets
		/// were deleted. It then broadcasts ScreenClosed with this class's default name and
		/// bCanceled, so listeners learn the screen is gone.
		/// </summary>
		public override void Destroy()
		{
			base.Destroy();

			Object.Destroy(_MainPrefab);
			AssetManager.NotifyAssetsDeleted();
			BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(LgObject.GetDefaultName<BbhTitleScreenFsm>(), bCanceled));
		}

		private class BaseState : LgNguiFsmState<BbhTitleScreenFsm>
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

				// This local _MainPrefab is only the loaded asset used for instantiation. The
				// field of the same name is filled by the UID lookup below, and that field is what
				// Destroy removes.
				Object _MainPrefab = AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "TitleScreen", typeof(GameObject));
				GameObject inst = AssetManager.InstantiatePrefab(_MainPrefab);
				// Parenting under the shared UI screen root and then resetting local position,
				// rotation and scale puts the instance at the root's origin at unit scale.
				inst.transform.parent = BbhMainFsm._UiScreenRoot.transform;
				inst.transform.localPosition = Vector3.zero;
				inst.transform.localRotation = Quaternion.identity;
				inst.transform.localScale = Vector3.one;

				parentFsm._MainPrefab = AssetManager.FindGameObjectByUID(1425485063);
				parentFsm._MainRoot = AssetManager.FindGameObjectByUID(1425485064);
				parentFsm._StartButton = AssetManager.FindGameObjectByUID(1425485065);

				// The start button stays hidden and the root starts fully transparent, so the
				// fade-in begins from nothing.
				parentFsm._StartButton.SetActive(false);
				parentFsm._MainRoot.GetComponent<AnimatedAlpha>().alpha = 0;

				SwapState(new AnimatingInState());
			}
		}

		private class AnimatingInState : BaseState
		{
			public AnimatingInState()
			{
			}

			protected override void EnterState()
			{
				// Hides the board transition before the title fades in.
				Bbh.BoardTransition.ShowBoardTransition(false, string.Empty);
				AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Fade_In);
				SwapState(new IdleState());
			}
		}

		private class IdleState : BaseState
		{
			bool bBlockInteraction;
			bool bShowServerMessage = false;

			public IdleState()
			{
			}

			protected override void EnterState()
			{
				base.EnterState();

				// Turns the splash spinner off, since the title itself is now on screen; the
				// transaction check turns it back on.
				BbhMainFsm._SplashSpinner.SetActive(false);

				// Server messages have been done away with, so it's on to what comes next.

				SwapState(new DelaySwapState(new TransactionCheckState()));
			}
		}

		private class TransactionCheckState : BaseState
		{
			LgJsonArray<BbhFsmMessages.Server.TransactionEntry> _AllTransactions; //a record of the transactions that we missed while we were gone.

			/// <summary>
			/// These flags record which request is outstanding, because both requests answer with
			/// the same TransactionResponse message.
			/// </summary>
			private bool bAskingFor_Jugs;
			private bool bAskingFor_Cash;

			public TransactionCheckState()
			{
			}

			protected override void EnterState()
			{
				Bbh.MainFsm.SetSplashText("LoadingText_TransactionLog");
				// The globals are reset to null first, so a reply with no entries leaves them null
				// rather than holding an earlier list.
				Bbh._MissedTransactions_Jugs = null;
				Bbh._MissedTransactions_Cash = null;
				BbhMainFsm._SplashSpinner.SetActive(true);
				Bbh.Server.JugsGetTransactions(parentFsm.InstanceId, false, 50); //We're only interested in think we haven't seen.
				bAskingFor_Jugs = true;
				AddMessageHandler<BbhFsmMessages.Server.TransactionResponse>(TransactionResponse);
			}

			/// <summary>
			/// Handles the two replies in order: the Cash request is sent only after the Jugs reply
			/// arrives, so the flags tell the replies apart. For example, if Jugs returns 3 entries
			/// and Cash returns 0, _MissedTransactions_Jugs holds those 3 and
			/// _MissedTransactions_Cash stays null. A reply that arrives when neither flag is set
			/// is ignored.
			/// </summary>
			private void TransactionResponse(BbhFsmMessages.Server.TransactionResponse m)
			{
				if (bAskingFor_Jugs)
				{
					bAskingFor_Jugs = false;
					if (m.Transactions.Count > 0)
					{
						Bbh._MissedTransactions_Jugs = m.Transactions;
					}
					bAskingFor_Cash = true;
					Bbh.Server.CashGetTransactions(parentFsm.InstanceId, false, 50); //We're only interested in think we haven't seen.
				}
				else if (bAskingFor_Cash)
				{
					bAskingFor_Cash = false;
					if (m.Transactions.Count > 0)
					{
						Bbh._MissedTransactions_Cash = m.Transactions;
					}
					SwapState(new DelaySwapState(new AnimatingOutState()));
				}
			}
		}

		private class AnimatingOutState : BaseState
		{
			public AnimatingOutState()
			{
			}

			protected override void EnterState()
			{
				base.EnterState();

				Bbh.MainFsm.SetSplashText(string.Empty);
				BbhMainFsm._SplashSpinner.SetActive(false);
				// If this is the user's first Hunt, send them to the Tutorial Hunt
				if (Bbh.CurrentPlayer.Metrics.TotalHuntsPlayed == 0 && !Bbh.PlayerProgression.HasEverHappened(BbhPlayerProgressionFsm.OneTimeEvent.Tutorial_FirstHunt))
				{
					// Only a player with no hunts played who has never had the Tutorial_FirstHunt
					// event gets SetForHunt(true) before the transition is shown.
					Bbh.BoardTransition.SetForHunt(true);
				}
				Bbh.BoardTransition.ShowBoardTransition(true, string.Empty);
				AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Fade_Out, true);
				DelayFrameUpdate(1.01f);
				SetFrameUpdateHandler(WaitOnAnimation);
			}

			/// <summary>
			/// Checked on each frame update. Once the fade-out stops playing, it clears the handler
			/// before destroying the FSM, so the check cannot run again on a destroyed screen.
			/// </summary>
			private void WaitOnAnimation()
			{
				if (!parentFsm._MainRoot.GetComponent<Animation>().isPlaying)
				{
					SetFrameUpdateHandler(null);
					parentFsm.Destroy();
				}
			}
		}
	}
}
