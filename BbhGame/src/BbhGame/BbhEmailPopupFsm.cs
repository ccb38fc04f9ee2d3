/*
 * Shows a popup that asks the player for an email address, as a state machine running InitState,
 * AnimatingInState, IdleState and AnimatingOutState in that order. Create keeps one instance in
 * Bbh.EmailPopupFsm. InitState builds the prefab, finds its parts by UID and stores them on the
 * outer object, where later states read them through parentFsm. IdleState shows the submit button
 * only for text that contains an at sign and differs from the stored address. Closing plays the
 * exit animations, then Destroy clears the singleton and broadcasts ScreenClosed with bCanceled.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmMessages;
using static BelviMex.LgFsmHelperStates;
using BelviMex;

namespace BbhGame
{
    public class BbhEmailPopupFsm : LgFsm
    {
        /// <summary>
        /// Stores the texts and character before swapping to InitState, so they are set before
        /// InitState copies them onto the labels and picks the portrait.
        /// </summary>
        private BbhEmailPopupFsm ( CharacterType characterType, string titleText, string messageText )
        {
            _TitleText = titleText;
            _CharacterType = characterType;
            _MessageText = messageText;
            
            SwapState ( new InitState() );
        }

        /// <summary>
        /// Returns the open popup if there is one, and a second call's arguments are then ignored,
        /// so the popup keeps its first title, message and character. Destroy resets the field to
        /// null, and after that the next call builds a new popup.
        /// </summary>
        public static BbhEmailPopupFsm Create ( CharacterType characterType, string titleText, string messageText )
        {
            if ( Bbh.EmailPopupFsm == null )
            {
                Bbh.EmailPopupFsm = new BbhEmailPopupFsm( characterType, titleText, messageText );
            }
            
            return Bbh.EmailPopupFsm;
        }

        /// <summary>
        /// Only raises a flag. IdleState.FrameUpdate checks it and starts the exit animation, so a
        /// call made before IdleState is reached takes effect once IdleState runs its frame update.
        /// bCanceled is not changed here.
        /// </summary>
        public void CloseThisScreen ()
        {
            bDoDestroyMe = true;
        }


        /// <summary>
        /// Called by AnimatingOutState once both fade animations have stopped. It destroys the
        /// prefab instance, clears the singleton so Create can build a fresh popup, and queues
        /// ScreenClosed without instant delivery. The Close button leaves bCanceled true, and a
        /// valid Submit leaves it false.
        /// </summary>
        public override void Destroy ()
        {
            base.Destroy ();

            UnityEngine.Object.Destroy ( _MainPrefab );
            AssetManager.NotifyAssetsDeleted ();

            Bbh.EmailPopupFsm = null;

            BroadcastMessage ( BbhFsmMessages.Gui.ScreenClosed.Create ( GetDefaultName<BbhEmailPopupFsm>(), bCanceled ), bInstantDelivery: false );
        }

        private class BaseState : LgNguiFsmState<BbhEmailPopupFsm>
        {

        }


        private class InitState : BaseState
        {
            protected override void EnterState ()
            {
                base.EnterState ();

                // Loads the EmailPopup prefab from GuiMainBundle and parents a new instance under
                // the shared UI root with an identity local transform. NGUITools.SetLayer then
                // moves the whole hierarchy onto the GUI_Engine layer.
                UnityEngine.Object obj = AssetManager.LoadObjectFromAssetBundle ( 
                    "GuiMainBundle", 
                    "EmailPopup",
                    typeof ( GameObject ) );

                GameObject goPrefab = AssetManager.InstantiatePrefab ( obj );
                goPrefab.transform.parent = BbhMainFsm._UiScreenRoot.transform;
                goPrefab.transform.localPosition = Vector3.zero;
                goPrefab.transform.localRotation = Quaternion.identity;
                goPrefab.transform.localScale = Vector3.one;
                int nLayer = LayerMask.NameToLayer( "GUI_Engine" );
                NGUITools.SetLayer( goPrefab, nLayer );

                // Parts are looked up by fixed UIDs in the new instance. The root and backdrop
                // start transparent, the message window starts at zero scale and the submit button
                // starts hidden, so AnimatingInState and validation can reveal them.
                parentFsm._MainPrefab = AssetManager.FindGameObjectByUID ( 1436568042 );
                parentFsm._MainRoot = AssetManager.FindGameObjectByUID ( 1436568058 );
                parentFsm._MainRoot.GetComponent<AnimatedAlpha>().alpha = 0f;

                parentFsm._Fade = AssetManager.FindGameObjectByUID ( 1436568057 );
                parentFsm._Fade.GetComponent<AnimatedAlpha>().alpha = 0f;

                parentFsm._SubmitButton = AssetManager.FindGameObjectByUID ( 1436568054 );
                parentFsm._SubmitButton.SetActive ( false );

                parentFsm._CloseButton = AssetManager.FindGameObjectByUID ( 1436568055 );

                parentFsm._MessageWindow = AssetManager.FindGameObjectByUID ( 1436568053 );
                parentFsm._MessageWindow.transform.localScale = Vector3.zero;

                parentFsm._MessageLabel = AssetManager.FindGameObjectByUID ( 1436568059 ).GetComponent<UILabel>();

                parentFsm._TitleLabel = AssetManager.FindGameObjectByUID ( 1436568056 ).GetComponent<UILabel>();

                parentFsm._Character01 = AssetManager.FindGameObjectByUID ( 1436568046 );

                parentFsm._DontShowButton = AssetManager.FindGameObjectByUID ( 1437083812 );

                parentFsm._DontShowCheckmark = AssetManager.FindGameObjectByUID ( 1437083813 );
                // Starts hidden to match bDontShowChecked, which starts false in IdleState.
                parentFsm._DontShowCheckmark.SetActive( false );

                parentFsm._Character02 = AssetManager.FindGameObjectByUID ( 1436568045 );

                parentFsm._Character03 = AssetManager.FindGameObjectByUID ( 1436568044 );

                parentFsm._Character04 = AssetManager.FindGameObjectByUID ( 1436568043 );

                parentFsm._Character05 = AssetManager.FindGameObjectByUID ( 1436568051 );

                parentFsm._Character06 = AssetManager.FindGameObjectByUID ( 1436568049 );

                parentFsm._Character07 = AssetManager.FindGameObjectByUID ( 1436568050 );

                parentFsm._Character08 = AssetManager.FindGameObjectByUID ( 1436568048 );

                parentFsm._Character09 = AssetManager.FindGameObjectByUID ( 1436568052 );

                parentFsm._Pappy = AssetManager.FindGameObjectByUID ( 1436568047 );


                // Maps each CharacterType to its portrait. Dictionary.Add throws if a key is
                // already present, so no type may be listed twice. A type that is not listed
                // leaves _CurrentCharacterGo null.
                parentFsm._CharacterDict.Add ( CharacterType.Ranger01, parentFsm._Character01 );
                parentFsm._CharacterDict.Add ( CharacterType.Ranger02, parentFsm._Character02 );
                parentFsm._CharacterDict.Add ( CharacterType.Ranger03, parentFsm._Character03 );
                parentFsm._CharacterDict.Add ( CharacterType.Ranger04, parentFsm._Character04 );
                parentFsm._CharacterDict.Add ( CharacterType.Ranger05, parentFsm._Character05 );
                parentFsm._CharacterDict.Add ( CharacterType.Ranger06, parentFsm._Character06 );
                parentFsm._CharacterDict.Add ( CharacterType.Ranger07, parentFsm._Character07 );
                parentFsm._CharacterDict.Add ( CharacterType.Ranger08, parentFsm._Character08 );
                parentFsm._CharacterDict.Add ( CharacterType.Ranger09, parentFsm._Character09 );
                parentFsm._CharacterDict.Add ( CharacterType.Pappy, parentFsm._Pappy );

                parentFsm._EmailButton = AssetManager.FindGameObjectByUID ( 1437144778 );
                parentFsm.emailInput = parentFsm._EmailButton.GetComponent<UIInput>();
                parentFsm._EmailLabel = AssetManager.FindGameObjectByUID ( 1437144779 ).GetComponent<UILabel>();
                // On non-mobile platforms the UIInput is removed and the label's children are
                // hidden. Text then arrives through the input blocker screen that
                // ClickedButton_Email opens.
                if ( !LgBaseClass.IsMobile () )
                {
                    parentFsm.emailInput.enabled = false;
                    UnityEngine.Object.DestroyImmediate ( parentFsm.emailInput );
                    for ( int i = 0; i < parentFsm._EmailLabel.transform.childCount; i++ )
                    {
                        parentFsm._EmailLabel.transform.GetChild ( i ).gameObject.SetActive ( false );
                    }
                }
                // Lets the label interpret NGUI color tags such as [000000], which
                // ClickedButton_Submit strips from the address.
                parentFsm._EmailLabel.supportEncoding = true;

                // Keeps only the chosen character active and places it at x = -3000 so
                // Slide_Left_In can bring it onto the screen. Every other portrait is deactivated.
                foreach ( KeyValuePair<CharacterType, GameObject> pair in parentFsm._CharacterDict )
                {
                    if ( pair.Key == parentFsm._CharacterType )
                    {
                        parentFsm._CurrentCharacterGo = pair.Value;
                        parentFsm._CurrentCharacterGo.SetActive ( true );
                        parentFsm._CurrentCharacterGo.transform.localPosition = new Vector3 ( -3000f, 0f, 0f );
                    }
                    else
                    {
                        pair.Value.SetActive ( false );
                    }
                }

                parentFsm._TitleLabel.text = parentFsm._TitleText;
                parentFsm._MessageLabel.text = parentFsm._MessageText;

                // Runs each time a popup is built, before the entrance animation.
                Bbh.PlayerProgression.ResetCount_AskForEmail();

                SwapState ( new AnimatingInState() );
            }
        }

        private class AnimatingInState : BaseState
        {
            /// <summary>
            /// Fades in the root and backdrop, then chains frame handlers with DelayFrameUpdate
            /// pauses of 0.25, 0.5 and 0.25. The character slides in, then the message window
            /// scales up, then Leave moves to IdleState. The pauses total 1.0, and click handlers
            /// are only set after that.
            /// </summary>
            protected override void EnterState ()
            {
                AnimationManager.PlayAnimation ( parentFsm._MainRoot, BbhGuiAnimBank.Animations.Fade_In );
                AnimationManager.PlayAnimation ( parentFsm._Fade, BbhGuiAnimBank.Animations.Fade_In );

                DelayFrameUpdate ( 0.25f );
                SetFrameUpdateHandler ( ShowCharacter );
            }

            private void ShowCharacter ()
            {
                AnimationManager.PlayAnimation ( parentFsm._CurrentCharacterGo, BbhGuiAnimBank.Animations.Slide_Left_In );

                DelayFrameUpdate ( 0.5f );

                SetFrameUpdateHandler ( ShowMessage );
            }

            private void ShowMessage ()
            {
                AnimationManager.PlayAnimation ( parentFsm._MessageWindow, BbhGuiAnimBank.Animations.ScaleUp_Fast );

                DelayFrameUpdate ( 0.25f );

                SetFrameUpdateHandler ( Leave );
            }

            private void Leave ()
            {
                SwapState ( new IdleState() );
            }
        }

        private class IdleState : BaseState
        {
            /// <summary>
            /// bBlockInteraction is set once CloseThisScreen's flag starts the exit, so later Close
            /// or Submit clicks do nothing. bDontShowChecked mirrors the checkmark.
            /// </summary>
            private bool bBlockInteraction = false;
            private bool bDontShowChecked = false;
            protected override void EnterState ()
            {
                SetClickHandler ( parentFsm._SubmitButton, ClickedButton_Submit );
                SetClickHandler ( parentFsm._CloseButton, ClickedButton_Close );
                SetClickHandler ( parentFsm._DontShowButton, ClickedButton_DontShow );

                // On iOS and Android the UIInput is polled in FrameUpdate instead of opening the
                // input blocker.
                if( !(LgBaseClass.IsIos () || LgBaseClass.IsAndroid ()) )
                {
                    // Non-mobile devices do not use the NGUI Input Form so we get focus on this 
                    SetClickHandler( parentFsm._EmailButton, ClickedButton_Email );
                }

                AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>( OnScreenClosed );
            }

            /// <summary>
            /// Reacts to ScreenClosed from any screen, but only the input blocker's closing
            /// triggers validation.
            /// </summary>
            void OnScreenClosed (BbhFsmMessages.Gui.ScreenClosed m)
            {
                if ( m.ScreenName == GetDefaultName<BbhInputBlockerFsm>() )
                {
                    VailidateInput();
                }
            }

            /// <summary>
            /// Copies the label text into _emailString and shows submit only if that text contains
            /// '@' and differs from Bbh.CurrentPlayer.PlayerEmail. For example, 'a@b' against a
            /// stored 'x@y' shows submit, and text without '@' hides it. Color tags are not
            /// stripped before this comparison.
            /// </summary>
            void VailidateInput ()
            {
                parentFsm._emailString = parentFsm._EmailLabel.text;
                string email = parentFsm._emailString;
                bool valid = false;
                if( email != Bbh.CurrentPlayer.PlayerEmail && email.Contains("@"))
                {
                       // Has @ and is different than current
                    valid = true;
                }

                parentFsm._SubmitButton.SetActive ( valid );
            }

            /// <summary>
            /// On iOS and Android this mirrors the input into the label and _emailString whenever
            /// the text changes, then revalidates every frame. The bDoDestroyMe branch swaps
            /// straight to AnimatingOutState, without the DelaySwapState that button clicks go
            /// through.
            /// </summary>
            protected override void FrameUpdate ()
            {
                if(LgBaseClass.IsIos () || LgBaseClass.IsAndroid ())
                {
                    if( parentFsm._emailString != parentFsm.emailInput.text)
                    {
                        parentFsm._EmailLabel.text = parentFsm.emailInput.text;
                        parentFsm._emailString = parentFsm.emailInput.text;
                    }

                    VailidateInput();
                }

                if ( parentFsm.bDoDestroyMe )
                {
                    bBlockInteraction = true;

                    SwapState ( new AnimatingOutState() );
                }
            }
            /// <summary>
            /// Opens the email input blocker bound to the label. When that screen closes,
            /// OnScreenClosed revalidates.
            /// </summary>
            void ClickedButton_Email(GameObject go)
            {
                parentFsm._EmailLabel.supportEncoding = true;
                BbhInputBlockerFsm.Create ( InputFieldType.Email, parentFsm._EmailLabel ); 
            }
            /// <summary>
            /// Toggles the checkmark and stores the opposite in bCanAskForEmail, so a checked box
            /// stores false and a second click restores true.
            /// </summary>
            void ClickedButton_DontShow (GameObject go)
            {
                bDontShowChecked = !bDontShowChecked;

                parentFsm._DontShowCheckmark.SetActive ( bDontShowChecked );

                Bbh.CurrentPlayer.bCanAskForEmail = !bDontShowChecked;
            }

            /// <summary>
            /// Runs ClickedButton_Submit first, so a valid address typed before closing is still
            /// recorded. It then forces bCanceled to true, overriding the false that Submit sets.
            /// </summary>
            void ClickedButton_Close (GameObject go)
            {
                if ( !bBlockInteraction )
                {
                    Bbh.SoundPlayer.ButtonClick ();

                    ClickedButton_Submit( go );

                    AnimationManager.PlayAnimation ( LgBaseClass.GameObjectFindChild ( go, "Flash" ), BbhGuiAnimBank.Animations.Fade_Out );
                    AnimationManager.PlayAnimation ( go, BbhGuiAnimBank.Animations.ScaleDown_SuperFast );

                    parentFsm.bCanceled = true;

                    Leave();
                }
            }

            /// <summary>
            /// Reaches AnimatingOutState through a DelaySwapState of 0.01.
            /// </summary>
            private void Leave ()
            {
                SwapState(
                    new DelaySwapState ( 
                        new AnimatingOutState(),
                        0.01f ) );
            }

            private void ClickedButton_Submit (GameObject go)
            {
                if ( !bBlockInteraction )
                {
                    Bbh.SoundPlayer.ButtonClick ();

                    AnimationManager.PlayAnimation ( LgBaseClass.GameObjectFindChild ( go, "Flash" ), BbhGuiAnimBank.Animations.Fade_Out );

                    string email = parentFsm._emailString;
                    email = email.Replace ( "[000000]", string.Empty );
                    email = email.Replace ( "[FFFFFF]", string.Empty );
                    email = email.Replace ( "|", string.Empty );

                    if ( email.Contains ( "@" ) )
                    {
                        Bbh.Metrics.UserMetrics_AddEmail ( email );

                        Bbh.CurrentPlayer.playerEnteredEmail = true;
                        Bbh.Server.SaveGame();

                        AnimationManager.PlayAnimation ( go, BbhGuiAnimBank.Animations.ScaleDown_SuperFast );

                        parentFsm.bCanceled = false;
                        Leave();
                    }
                }
            }

            protected override void ExitState ()
            {

            }
        }

        private class AnimatingOutState : BaseState
        {
            /// <summary>
            /// Starts all four exit animations together, passing destroyParent only for the root
            /// and backdrop fades.
            /// </summary>
            protected override void EnterState ()
            {
                base.EnterState ();

                AnimationManager.PlayAnimation ( parentFsm._CurrentCharacterGo, BbhGuiAnimBank.Animations.Slide_Left_Out );
                AnimationManager.PlayAnimation ( parentFsm._MessageWindow, BbhGuiAnimBank.Animations.ScaleDown_SuperFast );
                AnimationManager.PlayAnimation ( parentFsm._MainRoot, BbhGuiAnimBank.Animations.Fade_Out, destroyParent: true );
                AnimationManager.PlayAnimation ( parentFsm._Fade, BbhGuiAnimBank.Animations.Fade_Out, destroyParent: true );

                DelayFrameUpdate ( 0.01f );
                SetFrameUpdateHandler ( WaitOnAnimation );
            }

            /// <summary>
            /// Polled each frame until neither the root's nor the backdrop's Animation is playing.
            /// It then clears the handler so the check stops before calling Destroy.
            /// </summary>
            private void WaitOnAnimation ()
            {
                if ( parentFsm._MainRoot.GetComponent<Animation>().isPlaying == false &&
                    parentFsm._Fade.GetComponent<Animation>().isPlaying == false )
                {
                    SetFrameUpdateHandler ( null );

                    // Destroy Us
                    parentFsm.Destroy ();
                }
            }
        }



        /// <summary>
        /// bCanceled is carried in ScreenClosed. bDoDestroyMe is set by CloseThisScreen and read in
        /// IdleState.FrameUpdate.
        /// </summary>
        private bool bCanceled = false;
        private bool bDoDestroyMe = false;

        private CharacterType _CharacterType;
        private string _TitleText;
        private string _MessageText;
        private string[] _MessageTextArray = null;
        private int currentMessageArrayIndex;
        /// <summary>
        /// Holds the last text read from the label or the mobile input. Starting as string.Empty
        /// rather than null lets the Replace calls and the mobile comparison run before any text is
        /// entered.
        /// </summary>
        private string _emailString = string.Empty;

        private GameObject _MainPrefab;
        private GameObject _MainRoot;
        private GameObject _Fade;
        private GameObject _SubmitButton;
        private GameObject _CloseButton;
        private GameObject _MessageWindow;
        private UILabel _MessageLabel;
        private UILabel _TitleLabel;
        private UILabel _EmailLabel;
        private GameObject _EmailButton;
        private UIInput emailInput;
        private GameObject _DontShowButton;
        private GameObject _DontShowCheckmark;

        private GameObject _Character01;
        private GameObject _Character02;
        private GameObject _Character03;
        private GameObject _Character04;
        private GameObject _Character05;
        private GameObject _Character06;
        private GameObject _Character07;
        private GameObject _Character08;
        private GameObject _Character09;
        private GameObject _Pappy;
        private GameObject _CurrentCharacterGo;

        /// <summary>
        /// Filled by InitState and searched there to choose _CurrentCharacterGo.
        /// </summary>
        private Dictionary<CharacterType, GameObject> _CharacterDict = new Dictionary<CharacterType, GameObject>();
    }
}
