/*
 * Shows an error popup with a title, a message and up to two buttons, fades it in, waits for one
 * click and fades it out. Create builds a new instance each time and no singleton is kept. The
 * constructor swaps to InitState only when TryFindGameObjectByUID returns null for UID 1417456856.
 * InitState fills the labels and lays out the buttons. IdleState stores which button was pressed
 * in bCanceled, and Destroy broadcasts ScreenClosed with that value.
 */
using System;
using UnityEngine;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmHelperStates;
using static BelviMex.LgFsmMessages;
using BelviMex;

namespace BbhGame
{
    public class BbhFatalErrorScreenFsm : LgFsm
    {
        /// <summary>
        /// The texts and look flag are stored only in the branch that starts InitState. An empty
        /// button text later hides that button.
        /// </summary>
        private BbhFatalErrorScreenFsm( string title, string message, string button1 = "", string button2 = "", bool bFriendlyLook = false )
        {
            if ( AssetManager.TryFindGameObjectByUID( 1417456856 ) == null )
            {
                _TitleText = title;
                _MessageText = message;
                _Button1Text = button1;
                _Button2Text = button2;
                _bFriendlyLook = bFriendlyLook;
                
                SwapState ( new InitState() );
            }
        }

        public static BbhFatalErrorScreenFsm Create( string title, string message, string button1 = "", string button2 = "", bool bFriendlyLook = false )
        {
            return new BbhFatalErrorScreenFsm ( title, message, button1, button2, bFriendlyLook );
        }
        
        /// <summary>
        /// Called after the fade-out ends. It destroys the prefab and queues ScreenClosed with
        /// bCanceled, which is false after button1 and true after button2.
        /// </summary>
        public override void Destroy ()
        {
            base.Destroy ();

            UnityEngine.Object.Destroy ( mainPrefab );
            AssetManager.NotifyAssetsDeleted ();

            BroadcastMessage ( BbhFsmMessages.Gui.ScreenClosed.Create ( GetDefaultName<BbhFatalErrorScreenFsm>(), bCanceled ), bInstantDelivery: false );
        }


        private class BaseState : LgNguiFsmState<BbhFatalErrorScreenFsm>
        {

        }


        private class InitState : BaseState
        {
            protected override void EnterState ()
            {
                base.EnterState ();

                UnityEngine.Object obj = AssetManager.LoadObjectFromAssetBundle ( 
                    "GuiMainBundle", 
                    "FatalErrorPopup",
                    typeof( GameObject ) );

                GameObject goPrefab = AssetManager.InstantiatePrefab ( obj );
                goPrefab.transform.parent = BbhMainFsm._UiScreenRoot.transform;
                goPrefab.transform.localPosition = Vector3.zero;
                goPrefab.transform.localRotation = Quaternion.identity;
                goPrefab.transform.localScale = Vector3.one;
                int nLayer = LayerMask.NameToLayer( "GUI_Engine" );
                NGUITools.SetLayer( goPrefab, nLayer );

                // The prefab is moved to z = -500 locally, and the root starts transparent so
                // AnimatingInState can fade it in.
                parentFsm.mainPrefab = AssetManager.FindGameObjectByUID ( 1429911043 );
                parentFsm.mainPrefab.transform.localPosition = new Vector3( 0f, 0f, -500f );

                parentFsm.mainRoot = AssetManager.FindGameObjectByUID ( 1429911044 );
                parentFsm.mainRoot.GetComponent<AnimatedAlpha>().alpha = 0f;

                parentFsm.button1 = AssetManager.FindGameObjectByUID ( 1429911047 );
                parentFsm.button2 = AssetManager.FindGameObjectByUID ( 1429911048 );

                parentFsm.titleLabel = AssetManager.FindGameObjectByUID ( 1429911045 ).GetComponent<UILabel>();
                parentFsm.messageLabel = AssetManager.FindGameObjectByUID ( 1429911046 ).GetComponent<UILabel>();

                parentFsm.titleLabel.text = parentFsm._TitleText;
                parentFsm.messageLabel.text = parentFsm._MessageText;

                parentFsm._Fade = AssetManager.FindGameObjectByUID ( 1442415701 ).GetComponent<UISprite>();

                // The friendly look tints the backdrop white at alpha 100/255, about 0.39, and
                // hides both bars.
                if ( parentFsm._bFriendlyLook )
                {
                    parentFsm._Fade.color = new Color( 1, 1, 1, 100/255f );
                    
                    AssetManager.FindGameObjectByUID( 1442416149 ).SetActive(false);    // Bottom Bar
                    AssetManager.FindGameObjectByUID( 1442416150 ).SetActive(false);    // Top Bar
                }
    
                // On web builds, a non-friendly error gets a blank line and an italic green line
                // appended, using NGUI markup.
                if ( LgBaseClass.IsWeb() || LgBaseClass.IsWebGL() )
                {
                    if( parentFsm._bFriendlyLook == false)
                    {
                        string reportBugText = "If this error continues to occur, please REPORT A BUG below.";
                        parentFsm.messageLabel.text += "\n\n[i][00FF00]" + reportBugText;
                    }
                }
                
                        
                // Labels are set even when the text is empty. The SetActive calls below then hide
                // any button whose text is null or empty.
                LgBaseClass.GameObjectFindChild ( parentFsm.button1, "Label" ).GetComponent<UILabel>().text = parentFsm._Button1Text;
                LgBaseClass.GameObjectFindChild ( parentFsm.button2, "Label" ).GetComponent<UILabel>().text = parentFsm._Button2Text;

                parentFsm.button1.SetActive ( !String.IsNullOrEmpty ( parentFsm._Button1Text ) );
                parentFsm.button2.SetActive ( !String.IsNullOrEmpty ( parentFsm._Button2Text ) );
                
                // With no second button, button1 is moved to (0, -250) and widened to 300. For
                // example, Create(t, m, "OK") gives a single OK button centred horizontally.
                if( string.IsNullOrEmpty( parentFsm._Button2Text) )
                {
                    parentFsm.button1.transform.localPosition = new Vector3(0f,-250f, 0f);
                    parentFsm.button1.GetComponent<UIWidget>().width = 300;
                }
                
                // Reaches AnimatingInState through a DelaySwapState of 0.01.
                SwapState( new DelaySwapState ( new AnimatingInState(), 0.01f ) );
            }
        }

        private class AnimatingInState : BaseState
        {
            /// <summary>
            /// Starts the root fade-in and moves on to IdleState through a DelaySwapState of 0.2,
            /// so buttons get no click handlers until then.
            /// </summary>
            protected override void EnterState ()
            {
                base.EnterState ();
                
                AnimationManager.PlayAnimation ( parentFsm.mainRoot, BbhGuiAnimBank.Animations.Fade_In );
                
                DelayFrameUpdate ( 0.1f );
                SwapState( new DelaySwapState ( new IdleState(), 0.2f ) );
            }
        }

        private class IdleState : BaseState
        {
            /// <summary>
            /// Set by the first click, so a second click during the 0.1 exit delay is ignored and
            /// cannot change bCanceled.
            /// </summary>
            private bool bBlockInteraction = false;
            protected override void EnterState ()
            {
                SetClickHandler ( parentFsm.button1, Button1Clicked );
                SetClickHandler ( parentFsm.button2, Button2Clicked );
            }

            /// <summary>
            /// Reports bCanceled false. Button2Clicked does the same steps but reports true.
            /// </summary>
            private void Button1Clicked ( GameObject go )
            {
                if ( bBlockInteraction == false )
                {
                    Bbh.SoundPlayer.ButtonClick ();

                    bBlockInteraction = true;

                    parentFsm.bCanceled = false;

                    AnimationManager.PlayAnimation ( LgBaseClass.GameObjectFindChild ( go, "Flash" ), BbhGuiAnimBank.Animations.Fade_Out );
                    
                    SwapState(
                        new DelaySwapState ( 
                            new AnimatingOutState(),
                            0.1f ) );
                }
            }

            private void Button2Clicked ( GameObject go )
            {
                if ( bBlockInteraction == false )
                {
                    Bbh.SoundPlayer.ButtonClick ();

                    bBlockInteraction = true;

                    parentFsm.bCanceled = true;

                    AnimationManager.PlayAnimation ( LgBaseClass.GameObjectFindChild ( go, "Flash" ), BbhGuiAnimBank.Animations.Fade_Out );

                    SwapState(
                        new DelaySwapState ( 
                            new AnimatingOutState(),
                            0.1f ) );
                }
            }

            protected override void ExitState ()
            {

            }
        }

        private class AnimatingOutState : BaseState
        {
            protected override void EnterState ()
            {
                base.EnterState ();

                AnimationManager.PlayAnimation ( parentFsm.mainRoot, BbhGuiAnimBank.Animations.Fade_Out, destroyParent: true );

                DelayFrameUpdate ( 0.001f );
                SetFrameUpdateHandler ( WaitOnAnimation );
            }

            /// <summary>
            /// Polled each frame until the root's Animation stops, then clears the handler and
            /// calls Destroy.
            /// </summary>
            private void WaitOnAnimation ()
            {
                if ( parentFsm.mainRoot.GetComponent<Animation>().isPlaying == false )
                {
                    SetFrameUpdateHandler ( null );

                    // Destroy Us
                    parentFsm.Destroy ();
                }
            }
        }


        /// <summary>
        /// The texts and look flag passed to Create, kept until InitState applies them to the
        /// prefab.
        /// </summary>
        private bool bCanceled = false;
        private string _TitleText;
        private string _MessageText;
        private string _Button1Text;
        private string _Button2Text;
        private bool _bFriendlyLook;

        private GameObject mainPrefab;
        private GameObject mainRoot;
        private GameObject button1;
        private GameObject button2;

        private UILabel titleLabel, messageLabel;
        private UISprite _Fade;
    }
}
