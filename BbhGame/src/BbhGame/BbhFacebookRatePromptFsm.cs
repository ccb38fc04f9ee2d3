/*
 * Shows a prompt screen that loads its prefab, makes it visible at once, records a one-time
 * progression event and then waits to be closed. Create keeps one instance in
 * Bbh.FacebookLikePromptFsm, and InitState, AnimatingInState, IdleState and AnimatingOutState run
 * in that order. No click handlers are set, so the screen closes when CloseScreen raises a flag
 * that IdleState polls each frame. The root then fades out, and Destroy clears the singleton and
 * broadcasts ScreenClosed.
 */
using System;
using UnityEngine;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmHelperStates;
using static BelviMex.LgFsmMessages;
using BelviMex;

namespace BbhGame
{
    public class BbhFacebookRatePromptFsm : LgFsm
    {
        private BbhFacebookRatePromptFsm()
        {
            SwapState ( new InitState() );
        }

        /// <summary>
        /// Returns the open instance if one exists, so repeated calls do not stack prompts. Destroy
        /// sets the field back to null.
        /// </summary>
        public static BbhFacebookRatePromptFsm Create ()
        {
            if ( Bbh.FacebookLikePromptFsm == null )
            {
                Bbh.FacebookLikePromptFsm = new BbhFacebookRatePromptFsm();
            }

            return Bbh.FacebookLikePromptFsm;
        }

        public override void Destroy ()
        {
            base.Destroy ();

            UnityEngine.Object.Destroy ( _MainPrefab );
            AssetManager.NotifyAssetsDeleted ();

            Bbh.FacebookLikePromptFsm = null;

            BroadcastMessage ( BbhFsmMessages.Gui.ScreenClosed.Create ( GetDefaultName<BbhFacebookRatePromptFsm>(), bCanceled ), bInstantDelivery: false );
        }

        /// <summary>
        /// Only sets the flag, and the exit starts on IdleState's next frame update. A call made
        /// before IdleState is reached waits until then.
        /// </summary>
        public void CloseScreen ()
        {
            bDoCloseScreen = true;
        }


        private class BaseState : LgNguiFsmState<BbhFacebookRatePromptFsm>
        {

        }


        private class InitState : BaseState
        {
            protected override void EnterState ()
            {
                base.EnterState ();

                UnityEngine.Object obj = AssetManager.LoadObjectFromAssetBundle ( 
                    "GuiMainBundle", 
                    "FacebookRatePrompt",
                    typeof( GameObject ) );

                GameObject goPrefab = AssetManager.InstantiatePrefab ( obj );
                goPrefab.transform.parent = BbhMainFsm._UiScreenRoot.transform;
                goPrefab.transform.localPosition = Vector3.zero;
                goPrefab.transform.localRotation = Quaternion.identity;
                goPrefab.transform.localScale = Vector3.one;
                // Uses the GUI layer, whereas the email and error popups use GUI_Engine.
                int nLayer = LayerMask.NameToLayer( "GUI" );
                NGUITools.SetLayer( goPrefab, nLayer );

                parentFsm._MainPrefab = AssetManager.FindGameObjectByUID ( 1450376680 );
                parentFsm._MainRoot = AssetManager.FindGameObjectByUID ( 1450376681 );
                // The root starts transparent and the backdrop is deactivated. AnimatingInState
                // then sets alpha straight to 1 instead of animating it.
                parentFsm._MainRoot.GetComponent<AnimatedAlpha>().alpha = 0f;

                parentFsm._TitleLabel = AssetManager.FindGameObjectByUID ( 1450376683 ).GetComponent<UILabel>();
                parentFsm._MessageLabel = AssetManager.FindGameObjectByUID ( 1450376684 ).GetComponent<UILabel>();

                parentFsm._Fade = AssetManager.FindGameObjectByUID ( 1450376682 );
                parentFsm._Fade.SetActive( false );
                            
                SwapState ( new AnimatingInState() );
            }
        }

        private class AnimatingInState : BaseState
        {
            protected override void EnterState ()
            {
                parentFsm._MainRoot.GetComponent<AnimatedAlpha>().alpha = 1f;

                SwapState ( new IdleState() );
            }
        }

        private class IdleState : BaseState
        {
            private bool bBlockInteraction = false;
            protected override void EnterState ()
            {
                // Records the prompt as seen the first time it reaches IdleState. The check skips
                // setting it again on later showings.
                if( Bbh.PlayerProgression.HasEverHappened(BbhPlayerProgressionFsm.OneTimeEvent.HasSeenFacebookRatePrompt) == false )
                {
                    Bbh.PlayerProgression.SetHasHappened(BbhPlayerProgressionFsm.OneTimeEvent.HasSeenFacebookRatePrompt);
                }
            }

            protected override void FrameUpdate ()
            {
                if ( parentFsm.bDoCloseScreen )
                {
                    SwapState ( new AnimatingOutState() );
                }
            }
        }

        private class AnimatingOutState : BaseState
        {
            protected override void EnterState ()
            {
                AnimationManager.PlayAnimation ( parentFsm._MainRoot, BbhGuiAnimBank.Animations.Fade_Out, destroyParent: true );

                DelayFrameUpdate ( 0.01f );
                SetFrameUpdateHandler ( WaitOnAnimation );
            }

            /// <summary>
            /// Polled each frame until the root's Animation stops playing, then clears the handler
            /// and calls Destroy.
            /// </summary>
            private void WaitOnAnimation ()
            {
                if ( parentFsm._MainRoot.GetComponent<Animation>().isPlaying == false )
                {
                    SetFrameUpdateHandler ( null );

                    // Destroy Us
                    parentFsm.Destroy ();
                }
            }
        }



        /// <summary>
        /// bDoCloseScreen is set by CloseScreen and read by IdleState.FrameUpdate.
        /// </summary>
        private bool bCanceled = false;
        private bool bDoCloseScreen = false;

        private GameObject _MainPrefab;
        private GameObject _MainRoot;
        private UILabel _TitleLabel;
        private UILabel _MessageLabel;
        private GameObject _Fade;
    }
}
