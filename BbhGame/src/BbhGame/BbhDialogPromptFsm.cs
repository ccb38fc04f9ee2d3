/*
 * Shows a modal prompt with a title, a message and up to two buttons. Create keeps one dialog at a
 * time in Bbh.DialogFsm. InitState instantiates the "DialogPrompt" prefab under the UI screen
 * root, picks the default or small layout by Bbh.ScreenSize, and fills the labels and buttons. It
 * then passes through short delay states to a fade-in, an idle state that waits for clicks, and a
 * fade-out that destroys the FSM. Destroy frees the prefab, empties Bbh.DialogFsm and broadcasts
 * ScreenClosed with whether button 2 was pressed.
 */
using System;
using BelviMex;
using static BelviMex.LgFsmHelperStates;
using BelviMex.CoreClasses;
using UnityEngine;
using static BbhGame.BbhFsmMessages;

namespace BbhGame
{
    public class BbhDialogPromptFsm : LgFsm
    {
        /// <summary>
        /// Set false by button 1 and true by button 2, then reported in the ScreenClosed message;
        /// it stays false if the dialog closes without a click.
        /// </summary>
        bool bCanceled;
        bool _dismissable;

        string _TitleText;
        string _MessageText;

        string _Button1Text;
        string _Button2Text;

        /// <summary>
        /// The constructor is private, so callers go through Create. When the object with the UID
        /// checked here is already found, it returns before storing any field or entering a state,
        /// which leaves an FSM with no state.
        /// </summary>
        BbhDialogPromptFsm(string title, string message, string button1 = "", string button2 = "", bool bFade = true, bool dismissable = true)
        {
            if (AssetManager.TryFindGameObjectByUID(1417456856) != null)
			{
				return;
			}
			_dismissable = dismissable;
            _TitleText = title;
            _MessageText = message;
            _Button1Text = button1;
            _Button2Text = button2;
            _bFade = bFade;
            SwapState(new InitState());
        }

        /// <summary>
        /// A dialog that already exists is returned unchanged, and the new text is dropped; for
        /// example, two Create calls in a row give the same instance showing the first call's text.
        /// If the UID check finds its object, the new stateless dialog is returned without being
        /// stored in Bbh.DialogFsm.
        /// </summary>
        public static BbhDialogPromptFsm Create(string title, string message, string button1 = "", string button2 = "", bool bFade = true, bool dismissable = true)
        {
        	if(Bbh.DialogFsm == null)
            {
                BbhDialogPromptFsm dialog = new BbhDialogPromptFsm(title, message, button1, button2, bFade, dismissable);
                if (dialog.AssetManager.TryFindGameObjectByUID(1417456856) != null)
                {
                    return dialog;
                }
                Bbh.DialogFsm = dialog;
            }

            return Bbh.DialogFsm;
        }

        /// <summary>
        /// Bbh.DialogFsm is cleared before the broadcast, so a listener reacting to ScreenClosed
        /// can call Create and get a fresh dialog instead of this one.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            GameObject.Destroy(mainPrefab);
            AssetManager.NotifyAssetsDeleted();
            Bbh.DialogFsm = null;
            BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(LgObject.GetDefaultName<BbhDialogPromptFsm>(), bCanceled));
        }

        class BaseState : LgNguiFsmState<BbhDialogPromptFsm>
        {

        }
        class InitState : BaseState
        {
            protected override void EnterState()
            {
                base.EnterState();
                // The instance is parented to the UI screen root with its local transform reset,
                // so it sits at the root's origin at unit scale, and its whole hierarchy is moved
                // to the "GUI_Engine" layer.
                GameObject loadedObj = AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "DialogPrompt", typeof(GameObject)) as GameObject;
                var guiRoot = AssetManager.InstantiatePrefab(loadedObj);
                guiRoot.transform.parent = BbhMainFsm._UiScreenRoot.transform;
                guiRoot.transform.localPosition = Vector3.zero;
                guiRoot.transform.localRotation = Quaternion.identity;
                guiRoot.transform.localScale = Vector3.one;
                int layer = LayerMask.NameToLayer("GUI_Engine");
                
                NGUITools.SetLayer(guiRoot, layer);

                // These UID lookups run after instantiation so they resolve to the new instance.
                // The root's alpha starts at 0 and stays invisible until AnimatingInState plays
                // the fade-in.
                parentFsm.mainPrefab = AssetManager.FindGameObjectByUID(1425668736);
                parentFsm.mainRoot = AssetManager.FindGameObjectByUID(1425668737);
                parentFsm.mainRoot.GetComponent<AnimatedAlpha>().alpha = 0.0f;

                parentFsm._Fade = AssetManager.FindGameObjectByUID(1435698330);
                parentFsm._DefaultSizeRoot = AssetManager.FindGameObjectByUID(1443563024);
                parentFsm._SmallSizeRoot = AssetManager.FindGameObjectByUID(1443563025);

                bool defaultMode = false;
                bool smallMode = false;

                Vector3 SingleButtonPosition = Vector3.zero;

                // Small picks the small-layout buttons and labels and a lower single-button spot
                // (y = -258). Mid, Large and any other value use the default set with y = -145.
                // Only the chosen layout root is left active.
                switch(Bbh.ScreenSize)
                {
                    case ScreenSize.Mid:
                    case ScreenSize.Large:
                    default:
                        defaultMode = true;
                        parentFsm.button1 = AssetManager.FindGameObjectByUID(1425668738);
                        parentFsm.button2 = AssetManager.FindGameObjectByUID(1425668739);
                        parentFsm.titleLabel = AssetManager.FindGameObjectByUID(1425668740).GetComponent<UILabel>();
                        parentFsm.messageLabel = AssetManager.FindGameObjectByUID(1425668741).GetComponent<UILabel>();
                        SingleButtonPosition = new Vector3(0.0f, -145.0f, 0.0f);
                        break;
                    case ScreenSize.Small:
                        smallMode = true;
                        parentFsm.button1 = AssetManager.FindGameObjectByUID(1443563028);
                        parentFsm.button2 = AssetManager.FindGameObjectByUID(1443563029);
                        parentFsm.titleLabel = AssetManager.FindGameObjectByUID(1443563026).GetComponent<UILabel>();
                        parentFsm.messageLabel = AssetManager.FindGameObjectByUID(1443563027).GetComponent<UILabel>();
                        SingleButtonPosition = new Vector3(0.0f, -258.0f, 0.0f);
                        break;
                }

                parentFsm._DefaultSizeRoot.SetActive(defaultMode);
                parentFsm._SmallSizeRoot.SetActive(smallMode);

                parentFsm.titleLabel.text = parentFsm._TitleText;
                parentFsm.messageLabel.text = parentFsm._MessageText;

                // ToUpper throws on null, so callers must pass "" rather than null for a missing
                // button; the defaults are already "".
                LgBaseClass.GameObjectFindChild(parentFsm.button1, "Label").GetComponent<UILabel>().text = parentFsm._Button1Text.ToUpper();
                LgBaseClass.GameObjectFindChild(parentFsm.button2, "Label").GetComponent<UILabel>().text = parentFsm._Button2Text.ToUpper();

                // With fading off, the fade sprite is made fully transparent rather than hidden.
                if (!parentFsm._bFade)
                {
                    parentFsm._Fade.GetComponent<UISprite>().color = Color.clear;
                }

                // A button shows only when it has text. With no button-2 text, button 1 moves to
                // the single-button spot and widens to 300; for example, Create("Error", "Lost
                // connection", "OK") on the default layout gives one OK button at (0, -145, 0).
                parentFsm.button1.SetActive(!string.IsNullOrEmpty(parentFsm._Button1Text));
                parentFsm.button2.SetActive(!string.IsNullOrEmpty(parentFsm._Button2Text));

                if (string.IsNullOrEmpty(parentFsm._Button2Text))
                {
                    parentFsm.button1.transform.localPosition = SingleButtonPosition;
                    parentFsm.button1.GetComponent<UIWidget>().width = 300;
                }

                SwapState(new DelaySwapState(new AnimatingInState(), 0.01f));
            }
        }

        private bool _bFade;
        GameObject mainPrefab;
        GameObject mainRoot;

        GameObject button1;
        GameObject button2;

        UILabel titleLabel;
        UILabel messageLabel;

        GameObject _Fade;

        GameObject _DefaultSizeRoot;
        GameObject _SmallSizeRoot;

        /// <summary>
        /// Click handlers are not attached until IdleState begins, 0.2 after the fade-in starts, so
        /// early taps are not handled.
        /// </summary>
        class AnimatingInState : BaseState
        {
            protected override void EnterState()
            {
                base.EnterState();
                AnimationManager.PlayAnimation(parentFsm.mainRoot, BbhGuiAnimBank.Animations.Fade_In, false, false);
                DelayFrameUpdate(0.1f);
                SwapState(new DelaySwapState(new IdleState(), 0.2f));
            }
        }

        class IdleState : BaseState
        {
            /// <summary>
            /// Once true, further clicks cannot start a second close. A non-dismissable dialog sets
            /// it on entry, so its clicks never close it; each click instead plays the sound and
            /// broadcasts the interaction message from the second if-block.
            /// </summary>
            bool bBlockInteraction = false;
            protected override void EnterState()
            {
                SetClickHandler(parentFsm.button1, Button1Clicked);
                SetClickHandler(parentFsm.button2, Button2Clicked);

                if (!parentFsm._dismissable)
                {
                    bBlockInteraction = true;
                }
            }

            /// <summary>
            /// A dismissable first click records the outcome, flashes the button's "Flash" child
            /// and broadcasts the interaction, then fades out after 0.1.
            /// </summary>
            void Button1Clicked(GameObject go)
            {
                if (!bBlockInteraction)
                {
                    Bbh.SoundPlayer.ButtonClick();
                    bBlockInteraction = true;
                    parentFsm.bCanceled = false;
                    AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out);
                    BroadcastMessage(BbhFsmMessages.Gui.PopupDialogueInteraction.Create(BbhFsmMessages.Gui.GuiMessage.ButtonClickType.Button1));
                    SwapState(new DelaySwapState(new AnimatingOutState(), 0.1f));
                }

                if (!parentFsm._dismissable)
                {
                    Bbh.SoundPlayer.ButtonClick();
                    BroadcastMessage(BbhFsmMessages.Gui.PopupDialogueInteraction.Create(BbhFsmMessages.Gui.GuiMessage.ButtonClickType.Button1));
                }
            }

            void Button2Clicked(GameObject go)
            {
                if (!bBlockInteraction)
                {
                    Bbh.SoundPlayer.ButtonClick(); bBlockInteraction = true;
                    parentFsm.bCanceled = true;
                    AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out);
                    BroadcastMessage(BbhFsmMessages.Gui.PopupDialogueInteraction.Create(BbhFsmMessages.Gui.GuiMessage.ButtonClickType.Button2));

                    SwapState(new DelaySwapState(new AnimatingOutState(), 0.1f));
                }

                if (!parentFsm._dismissable)
                {
                    Bbh.SoundPlayer.ButtonClick();
                    BroadcastMessage(BbhFsmMessages.Gui.PopupDialogueInteraction.Create(BbhFsmMessages.Gui.GuiMessage.ButtonClickType.Button2));
                }
            }

            protected override void ExitState()
            {
            }

        }

        /// <summary>
        /// Fade_Out is played, then the update handler polls the root's Animation each frame. Once
        /// the animation has stopped, the handler is cleared so it cannot run again, and the FSM is
        /// destroyed, which sends the ScreenClosed broadcast.
        /// </summary>
        class AnimatingOutState : BaseState
        {
            protected override void EnterState()
            {
                base.EnterState();
                AnimationManager.PlayAnimation(parentFsm.mainRoot, BbhGuiAnimBank.Animations.Fade_Out, true, false);
                DelayFrameUpdate(0.001f);
                SetFrameUpdateHandler(WaitOnAnimation);
            }

            void WaitOnAnimation()
            {
                if (!parentFsm.mainRoot.GetComponent<Animation>().isPlaying)
                {
                    SetFrameUpdateHandler(null);
                    parentFsm.Destroy();
                }
            }
        }
    }
}
