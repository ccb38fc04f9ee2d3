/*
 * Runs a feedback prompt screen as a state machine. InitState loads the "FeedbackPrompt" prefab
 * under the UI screen root, caches its parts by UID and hides them, then AnimatingInState makes
 * the root visible and hands over to IdleState. IdleState polls the bDoCloseScreen flag that
 * CloseScreen sets. Once it is set, AnimatingOutState plays a fade-out and waits for it to finish
 * before calling Destroy. Destroy frees the UI, empties the Bbh.FeedbackPromptFsm slot and
 * broadcasts ScreenClosed carrying bCanceled.
 */
using UnityEngine;
using System;
using BelviMex;

namespace BbhGame
{
	public class BbhFeedbackPromptFsm : LgFsm
	{
		private bool bCanceled = false;
		
		//UI Stuf
		private GameObject _MainPrefab = null;
		private GameObject _MainRoot = null;
	    private UILabel    _TitleLabel = null;
	    private UILabel    _MessageLabel = null;
	    private GameObject _Fade = null;

        //triggers
        private bool bDoCloseScreen = false;

		/// <summary>
		/// Private, so instances come only through Create; entering InitState here starts building
		/// the UI straight away.
		/// </summary>
		private BbhFeedbackPromptFsm() 
		{
			SwapState(new InitState());
		}
		
		public static BbhFeedbackPromptFsm Create()
		{
			// Repeated calls return the same live prompt until Destroy empties the slot.
			if(Bbh.FeedbackPromptFsm == null)
			{
				Bbh.FeedbackPromptFsm = new BbhFeedbackPromptFsm();
			}
			return Bbh.FeedbackPromptFsm;
		}

		override public void Destroy()
		{
			// The slot is cleared only after the UI is freed, and the broadcast comes last, so a
			// listener reacting to ScreenClosed can already Create a fresh prompt.
			base.Destroy();
			
			//free our UI
			GameObject.Destroy(_MainPrefab);
			
			//delete our promise
			AssetManager.NotifyAssetsDeleted();

			//allow another creation
			Bbh.FeedbackPromptFsm = null;

			//let any parent know we are gone
			BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(GetDefaultName<BbhFeedbackPromptFsm>(), bCanceled), false);
		}

        /// <summary>
        /// Only sets a flag. IdleState acts on it in its next FrameUpdate, so a call made before
        /// IdleState is reached still closes the screen once it gets there.
        /// </summary>
        public void CloseScreen()
        {
            bDoCloseScreen = true;
        }
		private class BaseState:LgNguiFsmState<BbhFeedbackPromptFsm>
		{
		}
		
		private class InitState:BaseState
		{
			protected override void EnterState()
			{
				base.EnterState();
				
				//////////////////////////setup our UI//////////////////////////////
				UnityEngine.Object uiPrefabAsset = AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "FeedbackPrompt", typeof(GameObject));
				GameObject instance = AssetManager.InstantiatePrefab(uiPrefabAsset);

				// Move our UI into the right place
				instance.transform.parent = BbhMainFsm._UiScreenRoot.transform;
				instance.transform.localPosition = Vector3.zero;
				instance.transform.localRotation = Quaternion.identity;
				instance.transform.localScale = Vector3.one;

				// set the layer on the UI so NGUI events fire
				int guiLayerIndex = LayerMask.NameToLayer("GUI");
				NGUITools.SetLayer(instance, guiLayerIndex);

				// get references for it's various pieces
				parentFsm._MainPrefab = AssetManager.FindGameObjectByUID(1435264012);
				parentFsm._MainRoot = AssetManager.FindGameObjectByUID(1435264013);
				// The root starts fully transparent so nothing shows before AnimatingInState sets
				// alpha to 1.
				parentFsm._MainRoot.GetComponent<AnimatedAlpha>().alpha = 0;			
				parentFsm._TitleLabel = AssetManager.FindGameObjectByUID(1435264016).GetComponent<UILabel>();	
				parentFsm._MessageLabel = AssetManager.FindGameObjectByUID(1435264017).GetComponent<UILabel>();	
				parentFsm._Fade = AssetManager.FindGameObjectByUID(1435264014);
				parentFsm._Fade.SetActive(false);
	
				//foward to animating in
				SwapState(new AnimatingInState());
			}
		}		


		private class AnimatingInState:BaseState
		{
			protected override void EnterState()
			{
				//enable the menu and swap to the idle state
				parentFsm._MainRoot.GetComponent<AnimatedAlpha>().alpha = 1;
				SwapState(new IdleState());
			}
		}
		
		private class IdleState:BaseState
		{
		    private bool bBlockInteraction = false;
		
			protected override void EnterState()
			{
			}

			protected override void FrameUpdate()
			{
                if (parentFsm.bDoCloseScreen)
                {
                    SwapState(new AnimatingOutState());
                }
			}
		}
		
		
		private class AnimatingOutState:BaseState
		{
			protected override void EnterState()
			{
                AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Fade_Out, true, false);
				
				// Frame updates are held back briefly after the fade starts; WaitOnAnimation then
				// polls isPlaying on each update.
				DelayFrameUpdate(0.01f);
				SetFrameUpdateHandler(WaitOnAnimation);
			}
			
			private void WaitOnAnimation()
			{
				if(!parentFsm._MainRoot.GetComponent<Animation>().isPlaying)
				{
					// The handler is cleared before Destroy so WaitOnAnimation does not run again
					// on a destroyed machine.
					SetFrameUpdateHandler(null);
					parentFsm.Destroy();
				}
			}
		}		
	}
}
