/*
 * Runs the settings menu as a state machine that shows sound, key-binding, e-mail, Facebook,
 * performance and user-id controls, and saves the player's choices when the menu closes. InitState
 * loads the menu prefab, finds its widgets by fixed UIDs and fills their labels, then
 * AnimatingInState fades it in and hands over to IdleState. From IdleState, clicks lead to
 * SelectorState (a popup list of pooled buttons), RedeemCode_State, PromptFacebookLogin_State or
 * AnimatingOutState, which saves, fades out and destroys the machine. All states share the widget
 * references and flags stored on the outer class. BaseState.UpdatedScrollItems keeps the row
 * labels and the _bCanSave flag in step with Bbh.CurrentPlayer. Mobile and desktop builds differ
 * in which rows are shown and in how the e-mail is typed.
 */
#region

using System.Collections.Generic;
using BelviMex;
using BelviMex.CoreClasses;
using UnityEngine;

#endregion

namespace BbhGame
{
    /// <summary>
    /// Class: BbhSettingsScreenFsm
    /// </summary>
    public class BbhSettingsScreenFsm : LgFsm
    {
        #region Enums

        /// <summary>
        /// Chooses which setting SelectorState edits and which option list it builds; None has no
        /// case in the switches below, so a selector opened with it would only reach their
        /// DebugAssert defaults.
        /// </summary>
        private enum SettingType
        {
            None,
            Sound,
            Shoot,
            Reload,
            WeaponSwap,
        }

        #endregion

        #region Fields

        /// <summary>
        /// Last e-mail text seen; on iOS and Android IdleState compares it with the UIInput text
        /// each frame to detect typing.
        /// </summary>
        string emailString = string.Empty;
        /// <summary>
        /// Set by SetToKillSelf and polled in the FrameUpdate of IdleState and RedeemCode_State,
        /// which then swap to AnimatingOutState.
        /// </summary>
        bool _bDoKillSelf = false;
        /// <summary>
        /// Sent as the cancelled flag of the ScreenClosed message that Destroy broadcasts.
        /// </summary>
        bool bCanceled;

        /// <summary>
        /// _MainPrefab is the object destroyed in Destroy; _MainRoot carries the AnimatedAlpha and
        /// Animation used for the fades in and out.
        /// </summary>
        GameObject _MainPrefab;
        GameObject _MainRoot;
        GameObject _CloseButton;

        GameObject _Scrollview;
        GameObject _UserIdGo;
        /// <summary>
        /// Copy of the server user id kept for the copy-to-clipboard button.
        /// </summary>
        string _UserId;
        GameObject _SoundButton;
        GameObject _KeyBindingTitle;
        GameObject _ShootButton;
        GameObject _ReloadButton;
        GameObject _WeaponSwapButton;
        GameObject _EmailButton;

        /// <summary>
        /// Holds the e-mail that AnimatingOutState reads on close; on desktop it is edited through
        /// BbhInputBlockerFsm, on mobile it mirrors emailInput.
        /// </summary>
        UILabel _EmailLabel;
        UIInput emailInput;

        GameObject _Facebook_Title;
        GameObject _Facebook_Button;

        GameObject _Performance_Title;
        GameObject _Performance_SliderRoot;
        /// <summary>
        /// Its value maps to Bbh.CurrentPlayer.ResolutionModifier; see InitState and
        /// IdleState.PerformanceSlider for the two directions of the mapping.
        /// </summary>
        UISlider _PerformanceSlider;

        /// <summary>
        /// Parts of the popup that SelectorState shows; the root stays inactive while no selector
        /// is open.
        /// </summary>
        GameObject _Selector_Root;
        GameObject _Selector_CloseButton;
        GameObject _Selector_Window;
        GameObject _Selector_Template;
        /// <summary>
        /// Created in InitState from _Selector_Template, emptied with ReturnAll when each selector
        /// exits, and destroyed in Destroy.
        /// </summary>
        LgGameObjectPool _Selector_Pool;

        GameObject _RedeemCodeButton;

        /// <summary>
        /// Row clicked last in IdleState; SelectorState moves its popup to this row's height, so it
        /// must be set before a SelectorState is entered.
        /// </summary>
        GameObject _SelectedScrollButton;

        /// <summary>
        /// Recomputed by UpdatedScrollItems: true only while none of the three key bindings is
        /// KeyCode.None; IdleState's close button will not leave the menu while it is false.
        /// </summary>
        bool _bCanSave = false;

        #endregion



        #region Constructor

        /// <summary>
        /// Private, so instances come only from Create; the machine starts in InitState.
        /// </summary>
        BbhSettingsScreenFsm()
        {
            SwapState<InitState>();
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Create this instance.
        /// </summary>
        public static BbhSettingsScreenFsm Create()
        {
            // Reuses the instance stored in Bbh.SettingScreenFsm, so repeated calls do not load a
            // second menu; Destroy clears that field so the next call builds a fresh one.
            if (Bbh.SettingScreenFsm == null)
            {
                Bbh.SettingScreenFsm = new BbhSettingsScreenFsm();
            }
            return Bbh.SettingScreenFsm;
        }

        #endregion



        /// <summary>
        /// Sets to kill self.
        /// </summary>
        public void SetToKillSelf()
        {
            // Only raises a flag; the state polling it moves to AnimatingOutState on its next
            // frame update, so the e-mail check, save and fade still run before Destroy.
            _bDoKillSelf = true;
        }


        /// <summary>
        /// Called from AnimatingOutState once the fade-out has stopped playing: removes the menu
        /// object, tells AssetManager assets were deleted, clears the static instance, destroys the
        /// selector pool and announces the close.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            GameObject.Destroy(_MainPrefab);
            AssetManager.NotifyAssetsDeleted();
            Bbh.SettingScreenFsm = null;
            if (_Selector_Pool != null)
                _Selector_Pool.Destroy();
            // The screen name comes from GetDefaultName, the same scheme this class uses to
            // recognise the close of the redeem and dialog screens it opens.
            BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(GetDefaultName<BbhSettingsScreenFsm>(), bCanceled));
        }



        #region Nested Classes



        /// <summary>
        /// Common base of every state here, giving them UpdatedScrollItems.
        /// </summary>
        private class BaseState : LgNguiFsmState<BbhSettingsScreenFsm>
        {
            /// <summary>
            /// Rewrites the KeyLabel text of the sound and three key-binding rows from
            /// Bbh.CurrentPlayer. _bCanSave starts true and each binding found as KeyCode.None sets
            /// it false. Runs from InitState and from SelectorState.ExitState, so labels change
            /// after every popup closes.
            /// </summary>
            protected void UpdatedScrollItems()
            {
                parentFsm._bCanSave = true;

                if (Bbh.CurrentPlayer.EnabledSound)
                {
                    LgBaseClass.GameObjectFindChild(parentFsm._SoundButton, "KeyLabel").GetComponent<UILabel>().text = "ON";
                }
                else
                {
                    LgBaseClass.GameObjectFindChild(parentFsm._SoundButton, "KeyLabel").GetComponent<UILabel>().text = "OFF";
                }


                // Example: Keybind_Shoot = Space gives "Spacebar"; Keybind_Reload = None gives a
                // bold red "NONE" (NGUI markup) and _bCanSave false. A key not listed trips the
                // DebugAssert and leaves the label empty.
                string label = string.Empty;
                switch (Bbh.CurrentPlayer.Keybind_Shoot)
                {
                    case KeyCode.None:                      label = "[b][FF2222]NONE"; parentFsm._bCanSave = false; break;
                    case KeyCode.Mouse0:                    label = "Left Click"; break;
                    case KeyCode.Mouse1:                    label = "Right Click"; break;
                    case KeyCode.Space:                     label = "Spacebar"; break;
                    case KeyCode.LeftControl:               label = "Left Control"; break;
                    case KeyCode.LeftShift:                 label = "Left Shift"; break;
                    case KeyCode.W:                         label = "W"; break;
                    case KeyCode.A:                         label = "A"; break;
                    case KeyCode.S:                         label = "S"; break;
                    case KeyCode.D:                         label = "D"; break;
                    default: LgBaseClass.DebugAssert(false, "Add support for this keyCode: " + Bbh.CurrentPlayer.Keybind_Shoot); break;
                }
                LgBaseClass.GameObjectFindChild(parentFsm._ShootButton, "KeyLabel").GetComponent<UILabel>().text = label;

                // Reset before each switch so a label from the previous binding is never carried
                // over to the next row.
                label = string.Empty;
                switch (Bbh.CurrentPlayer.Keybind_Reload)
                {
                    case KeyCode.None:                      label = "[b][FF2222]NONE"; parentFsm._bCanSave = false; break;
                    case KeyCode.Mouse0:                    label = "Left Click"; break;
                    case KeyCode.Mouse1:                    label = "Right Click"; break;
                    case KeyCode.Space:                     label = "Spacebar"; break;
                    case KeyCode.LeftControl:               label = "Left Control"; break;
                    case KeyCode.LeftShift:                 label = "Left Shift"; break;
                    case KeyCode.W:                         label = "W"; break;
                    case KeyCode.A:                         label = "A"; break;
                    case KeyCode.S:                         label = "S"; break;
                    case KeyCode.D:                         label = "D"; break;
                    default: LgBaseClass.DebugAssert(false, "Add support for this keyCode: " + Bbh.CurrentPlayer.Keybind_Reload); break;
                }
                LgBaseClass.GameObjectFindChild(parentFsm._ReloadButton, "KeyLabel").GetComponent<UILabel>().text = label;

                label = string.Empty;
                switch (Bbh.CurrentPlayer.Keybind_WeaponSwap)
                {
                    case KeyCode.None:                      label = "[b][FF2222]NONE"; parentFsm._bCanSave = false; break;
                    case KeyCode.Mouse0:                    label = "Left Click"; break;
                    case KeyCode.Mouse1:                    label = "Right Click"; break;
                    case KeyCode.Space:                     label = "Spacebar"; break;
                    case KeyCode.LeftControl:               label = "Left Control"; break;
                    case KeyCode.LeftShift:                 label = "Left Shift"; break;
                    case KeyCode.W:                         label = "W"; break;
                    case KeyCode.A:                         label = "A"; break;
                    case KeyCode.S:                         label = "S"; break;
                    case KeyCode.D:                         label = "D"; break;
                    default: LgBaseClass.DebugAssert(false, "Add support for this keyCode: " + Bbh.CurrentPlayer.Keybind_WeaponSwap); break;
                }
                LgBaseClass.GameObjectFindChild(parentFsm._WeaponSwapButton, "KeyLabel").GetComponent<UILabel>().text = label;
            }
        }



        /// <summary>
        /// Class: InitState
        /// </summary>
        private class InitState : BaseState
        {
            /// <summary>
            /// Builds the menu: loads SettingsMenu from GuiMainBundle, instantiates it under the UI
            /// screen root, then looks up every widget it needs and fills labels before any state
            /// uses them.
            /// </summary>
            protected override void EnterState()
            {
                base.EnterState();

                var go = AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "SettingsMenu", typeof(GameObject)) as GameObject;
                var gui = AssetManager.InstantiatePrefab(go);
                // Local transform is reset so the menu sits at the root's origin, unrotated and at
                // unit scale, whatever the prefab saved.
                gui.transform.parent = BbhMainFsm._UiScreenRoot.transform;
                gui.transform.localPosition = Vector3.zero;
                gui.transform.localRotation = Quaternion.identity;
                gui.transform.localScale = Vector3.one;
                // NGUITools.SetLayer applies the GUI_Engine layer to the object and all its
                // children.
                int myLayer = LayerMask.NameToLayer("GUI_Engine");
                NGUITools.SetLayer(gui, myLayer);


                // The widget lookups by UID follow InstantiatePrefab, since they search the
                // objects that call just created.
                parentFsm._MainPrefab = AssetManager.FindGameObjectByUID(1434477990);
                parentFsm._MainRoot = AssetManager.FindGameObjectByUID(1434477991);
                // Starts fully transparent; AnimatingInState fades it in.
                parentFsm._MainRoot.GetComponent<AnimatedAlpha>().alpha = 0;

                parentFsm._CloseButton                  = AssetManager.FindGameObjectByUID(1434477994);
                parentFsm._Scrollview                   = AssetManager.FindGameObjectByUID(1434477995);
                parentFsm._UserIdGo                     = AssetManager.FindGameObjectByUID(1444407841);
                // The label reads "User Id: " followed by the server id.
                UILabel useridLabel = LgBaseClass.GameObjectFindChild(parentFsm._UserIdGo, "Label").GetComponent<UILabel>();
                useridLabel.text = "User Id: ";
                useridLabel.text += Bbh.Server.UserId;
                parentFsm._UserId = Bbh.Server.UserId;
                parentFsm._SoundButton                  = AssetManager.FindGameObjectByUID(1434477996);
                parentFsm._KeyBindingTitle              = AssetManager.FindGameObjectByUID(1441121610);
                parentFsm._ShootButton                  = AssetManager.FindGameObjectByUID(1434477997);
                parentFsm._ReloadButton                 = AssetManager.FindGameObjectByUID(1434477998);
                parentFsm._WeaponSwapButton             = AssetManager.FindGameObjectByUID(1434477999);
                // Key bindings are hidden on iOS and Android, yet UpdatedScrollItems still fills
                // them and a None binding still blocks closing.
                if (LgBaseClass.IsIos() || LgBaseClass.IsAndroid())
                {
                    parentFsm._KeyBindingTitle.SetActive(false);
                    parentFsm._ShootButton.SetActive(false);
                    parentFsm._ReloadButton.SetActive(false);
                    parentFsm._WeaponSwapButton.SetActive(false);
                }

                
                parentFsm._EmailButton                  = AssetManager.FindGameObjectByUID(1437082028);
                parentFsm.emailInput                    = parentFsm._EmailButton.GetComponent<UIInput>();
                parentFsm._EmailLabel                   = AssetManager.FindGameObjectByUID(1436824410).GetComponent<UILabel>();
                // On desktop the UIInput is disabled and removed at once with DestroyImmediate,
                // and the label's child objects are hidden; typing then goes through
                // ClickedButton_Email instead.
                if (!LgBaseClass.IsIos() && !LgBaseClass.IsAndroid()){
                    parentFsm.emailInput.enabled = false;
                    GameObject.DestroyImmediate(parentFsm.emailInput);
                    for(int i=0; i < parentFsm._EmailLabel.transform.childCount; i++)
                        parentFsm._EmailLabel.transform.GetChild(i).gameObject.SetActive(false);
                }
                // Lets the label parse NGUI colour tags; AnimatingOutState strips [000000] and
                // [FFFFFF] tags back out of the text.
                parentFsm._EmailLabel.supportEncoding = true;

                
                
                parentFsm._Facebook_Title               = AssetManager.FindGameObjectByUID(1444235658);
                parentFsm._Facebook_Button              = AssetManager.FindGameObjectByUID(1444235659);
                if(LgBaseClass.IsIos() || LgBaseClass.IsAndroid())
                {
                    parentFsm._Facebook_Title.SetActive(true);
                    parentFsm._Facebook_Button.SetActive(true);
                    UILabel fb = LgBaseClass.GameObjectFindChild(parentFsm._Facebook_Button, "Label").GetComponent<UILabel>();
                    // Button text follows the current Facebook state: LOGOUT when enabled, LOGIN
                    // otherwise.
                    if (Bbh.bFacebookEnabled){
                        fb.text = "LOGOUT";
                    }
                    else{
                        fb.text = "LOGIN";
                    }
                }
                else
                {
                    parentFsm._Facebook_Title.SetActive(false);
                    parentFsm._Facebook_Button.SetActive(false);
                }
                
                parentFsm._Performance_Title            = AssetManager.FindGameObjectByUID(1445376898);
                parentFsm._Performance_SliderRoot       = AssetManager.FindGameObjectByUID(1445376899);
                parentFsm._PerformanceSlider            = AssetManager.FindGameObjectByUID(1445376900).GetComponent<UISlider>();
                // Inverse of the mapping in PerformanceSlider: value = 2 - 2 × modifier. Modifier
                // 1 gives 0, modifier 0.5 gives 1, so the slider's 0–1 range covers modifiers 1
                // down to 0.5.
                parentFsm._PerformanceSlider.value      = 2f - (Bbh.CurrentPlayer.ResolutionModifier / 0.5f);
                // Nothing changes on mobile; only desktop hides the performance row, though the
                // slider value is set on every platform and IdleState reads it.
                if (LgBaseClass.IsIos() || LgBaseClass.IsAndroid())
                {
                }
                else
                {
                    parentFsm._Performance_Title.SetActive(false);
                    parentFsm._Performance_SliderRoot.SetActive(false);
                }
                

                parentFsm._RedeemCodeButton             = AssetManager.FindGameObjectByUID(1446759845);

                LgBaseClass.LogError("PlayerEmail = " + Bbh.CurrentPlayer.PlayerEmail);
                // With a stored e-mail the label shows it in black and emailString is seeded. On
                // mobile the input is seeded too; otherwise the first IdleState frame would see
                // the empty input differ from emailString and blank the label.
                if(!string.IsNullOrEmpty(Bbh.CurrentPlayer.PlayerEmail))
                {
                    parentFsm._EmailLabel.text = Bbh.CurrentPlayer.PlayerEmail;
                    parentFsm.emailString = parentFsm._EmailLabel.text;
                    if (LgBaseClass.IsIos() || LgBaseClass.IsAndroid())
                        parentFsm.emailInput.text = parentFsm._EmailLabel.text;
                    parentFsm._EmailLabel.color = Color.black;
                }


                // The popup stays hidden until a SelectorState opens it.
                parentFsm._Selector_Root                = AssetManager.FindGameObjectByUID(1434478000);
                parentFsm._Selector_Root.SetActive(false);
                parentFsm._Selector_CloseButton         = AssetManager.FindGameObjectByUID(1434479655);
                parentFsm._Selector_Window              = AssetManager.FindGameObjectByUID(1434478002);
                parentFsm._Selector_Template            = AssetManager.FindGameObjectByUID(1434478001);
                // Pool of clones of the selector template; the largest list SelectorState builds
                // takes nine of them.
                parentFsm._Selector_Pool                = new LgGameObjectPool("Selector_Pool", parentFsm._Selector_Template, false, 10, 100);

                // First fill of the row labels and _bCanSave, done before the menu becomes
                // visible.
                UpdatedScrollItems();

                SwapState<AnimatingInState>();
            }
        }




        /// <summary>
        /// Class: AnimatingInState
        /// </summary>
        private class AnimatingInState : BaseState
        {
            /// <summary>
            /// Starts the fade-in and swaps to IdleState at once, so the menu takes clicks while it
            /// is still fading.
            /// </summary>
            protected override void EnterState()
            {
                AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Fade_In);

                SwapState<IdleState>();
            }
        }




        /// <summary>
        /// Class: IdleState
        /// </summary>
        private class IdleState : BaseState
        {
            /// <summary>
            /// When true, the close and row-click handlers ignore clicks.
            /// </summary>
            bool bBlockInteraction;
            /// <summary>
            /// Slider value last applied; re-read on each entry, so returning from another state
            /// does not re-apply a resolution.
            /// </summary>
            float performanceSliderVal;

            /// <summary>
            /// Handlers are set on every entry because IdleState is re-entered after each selector,
            /// redeem or Facebook state.
            /// </summary>
            protected override void EnterState()
            {
                performanceSliderVal = parentFsm._PerformanceSlider.value;

                // Close Button
                SetClickHandler(parentFsm._CloseButton, ClickedButton_Close);
                // Scroll Items
                SetClickHandler(parentFsm._SoundButton, ClickedButton_ScrollItem);
                SetClickHandler(parentFsm._ShootButton, ClickedButton_ScrollItem);
                SetClickHandler(parentFsm._ReloadButton, ClickedButton_ScrollItem);
                SetClickHandler(parentFsm._WeaponSwapButton, ClickedButton_ScrollItem);
                // Facebook Log out Button
                SetClickHandler(parentFsm._Facebook_Button, ClickedButton_Facebook);
                SetClickHandler(parentFsm._UserIdGo, ClickedButton_CopyUserId);
                SetClickHandler(parentFsm._RedeemCodeButton, ClickedButton_RedeemCode);
            

                // Email
                if (!LgBaseClass.IsIos() && !LgBaseClass.IsAndroid())
                    SetClickHandler(parentFsm._EmailButton, ClickedButton_Email);
            }


            protected override void FrameUpdate()
            {
                // The rest of this update still runs in the same frame after the swap request.
                if (parentFsm._bDoKillSelf)
                    SwapState<AnimatingOutState>();

                // This check runs only on iOS and Android, where the UIInput is kept. There the
                // typed text is mirrored into the label every frame, and AnimatingOutState reads
                // the e-mail from that label.
                if ((LgBaseClass.IsIos() || LgBaseClass.IsAndroid()) && parentFsm.emailString != parentFsm.emailInput.text)
                {
                    parentFsm._EmailLabel.text = parentFsm.emailInput.text;
                    parentFsm.emailString = parentFsm.emailInput.text;
                }


                // Checked every frame; the resolution change itself happens only under the
                // conditions in PerformanceSlider.
                PerformanceSlider();
            }


            /// <summary>
            /// Applies a new resolution when the slider moved, only on iOS and Android and only
            /// once no finger touches the screen, so dragging does not resize every frame. The
            /// snapshot updates only when applied, so a change made mid-drag is picked up after
            /// release. Example: value 0.4 gives modifier 1 - 0.2 = 0.8; an original 1920×1080
            /// becomes 1536×864.
            /// </summary>
            void PerformanceSlider()
            {
                if (parentFsm._PerformanceSlider.value != performanceSliderVal)
                {
                    if (LgBaseClass.IsIos() || LgBaseClass.IsAndroid())
                    {
                        if (Input.touches.Length == 0)
                        {
                            // Size before the change, kept only for the dev log below.
                            int lastWidth  = Screen.width;
                            int lastHeight = Screen.height;

                            performanceSliderVal = parentFsm._PerformanceSlider.value;
                            Bbh.CurrentPlayer.bHaveEverSetResolution = true;
                            Bbh.CurrentPlayer.ResolutionModifier = 1f - (performanceSliderVal * 0.5f);
                            // Casting to int truncates fractional pixels; false requests a
                            // non-fullscreen mode.
                            Screen.SetResolution((int)(Bbh.OriginalScreenPixels.x * Bbh.CurrentPlayer.ResolutionModifier), (int)(Bbh.OriginalScreenPixels.y * Bbh.CurrentPlayer.ResolutionModifier), false);

                            // Dev users get a log of old size, stored original size and requested
                            // size.
                            if (Bbh.bIsDevUser)
                            {
                                string saved = "Saved: (" + Bbh.OriginalScreenPixels.x + " x " + Bbh.OriginalScreenPixels.y + ")";
                                string desired = "Desired: (" + (int)(Bbh.OriginalScreenPixels.x * Bbh.CurrentPlayer.ResolutionModifier) + " x " + (int)(Bbh.OriginalScreenPixels.y * Bbh.CurrentPlayer.ResolutionModifier) + ")";
                                LgBaseClass.LogError("Setting Resolution to: (" + Screen.width + " x " + Screen.height + "), from: (" + lastWidth + " x " + lastHeight + ") --- " + saved + ", " + desired);
                            }
                        }
                    }
                }
            }


            /// <summary>
            /// Shows the id in a browser prompt and also puts it on the system clipboard, then
            /// flashes the button.
            /// </summary>
            void ClickedButton_CopyUserId(GameObject go)
            {
                Bbh.SoundPlayer.ButtonClick();
                AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out);
                WebplayerManager.BrowserPromptDialog("Select and Ctr+C", parentFsm._UserId, -1);
                GUIUtility.systemCopyBuffer = parentFsm._UserId;
            }


            /// <summary>
            /// Opens the redeem screen through RedeemCode_State, which returns here when that
            /// screen closes.
            /// </summary>
            void ClickedButton_RedeemCode(GameObject go)
            {
                Bbh.SoundPlayer.ButtonClick();
                SwapState<RedeemCode_State>();
            }


            /// <summary>
            /// The prompt's wording depends on whether Facebook is enabled; see
            /// PromptFacebookLogin_State.
            /// </summary>
            void ClickedButton_Facebook(GameObject go)
            {
                Bbh.SoundPlayer.ButtonClick();
                SwapState<PromptFacebookLogin_State>();
            }


            /// <summary>
            /// Desktop only: hands the e-mail label to BbhInputBlockerFsm for typing; tag support
            /// is turned on again first because the stored text may hold colour tags.
            /// </summary>
            void ClickedButton_Email(GameObject go)
            {
                parentFsm._EmailLabel.supportEncoding = true;
                BbhInputBlockerFsm.Create(InputFieldType.Email, parentFsm._EmailLabel);
            }


            /// <summary>
            /// With all key bindings set, the machine waits 0.01 seconds and then moves to
            /// AnimatingOutState; otherwise a character popup asks the player to set them and the
            /// menu stays open.
            /// </summary>
            void ClickedButton_Close(GameObject go)
            {
                if (!bBlockInteraction)
                {
                    Bbh.SoundPlayer.ButtonClick();
                    AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out);

                    if (parentFsm._bCanSave)
                        SwapState(new LgFsmHelperStates.DelaySwapState(new AnimatingOutState(), 0.01f));
                    else
                        BbhCharacterPopupFsm.Create(CharacterType.Ranger01, "Ranger Sarah","You need to set all your keybindings!", "OK", string.Empty, 0.25f);
                }
            }


            /// <summary>
            /// Records the clicked row and opens a selector for the matching setting by comparing
            /// instance ids; a row matching none of the four only plays the sound.
            /// </summary>
            void ClickedButton_ScrollItem(GameObject go)
            {
                if (!bBlockInteraction)
                {
                    Bbh.SoundPlayer.ButtonClick();
                    parentFsm._SelectedScrollButton = go;

                    if (go.GetInstanceID() == parentFsm._SoundButton.GetInstanceID())
                    {
                        SwapState(new SelectorState(SettingType.Sound));
                    }
                    else if (go.GetInstanceID() == parentFsm._ShootButton.GetInstanceID())
                    {
                        SwapState(new SelectorState(SettingType.Shoot));
                    }
                    else if (go.GetInstanceID() == parentFsm._ReloadButton.GetInstanceID())
                    {
                        SwapState(new SelectorState(SettingType.Reload));
                    }
                    else if (go.GetInstanceID() == parentFsm._WeaponSwapButton.GetInstanceID())
                    {
                        SwapState(new SelectorState(SettingType.WeaponSwap));
                    }
                }
            }

        }


        /// <summary>
        /// Opens the redeem screen and waits for its ScreenClosed message; close messages from any
        /// other screen are ignored.
        /// </summary>
        private class RedeemCode_State : BaseState
        {
            protected override void EnterState()
            {
                BbhRedeemCodeFsm.Create();
                AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(ScreenClosed);
            }
            void ScreenClosed(BbhFsmMessages.Gui.ScreenClosed m)
            {
                if (m.ScreenName == GetDefaultName<BbhRedeemCodeFsm>())
                    SwapState<IdleState>();
            }

            /// <summary>
            /// Also honours SetToKillSelf while the redeem screen is open.
            /// </summary>
            protected override void FrameUpdate()
            {
                if (parentFsm._bDoKillSelf)
                    SwapState<AnimatingOutState>();
            }
        }


        /// <summary>
        /// Shows a yes/no prompt. "No" (cancelled) returns to IdleState; "yes" calls
        /// Bbh.FacebookLoginReloadCore and this state stays current.
        /// </summary>
        private class PromptFacebookLogin_State : BaseState
        {
            protected override void EnterState()
            {
                if (Bbh.bFacebookEnabled)
                    BbhDialogPromptFsm.Create("LOGOUT", "Do you want to logout of Facebook?", "YES", "NO", true, true);
                else
                    BbhDialogPromptFsm.Create("LOGIN TO FACEBOOK", "Do you want to login to Facebook?", "YES", "NO", true, true);
                AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(ScreenClosed);
            }

            void ScreenClosed(BbhFsmMessages.Gui.ScreenClosed m)
            {
                // Only the dialog prompt's close is handled here.
                if (m.ScreenName == GetDefaultName<BbhDialogPromptFsm>()) 
                {
                    if (m.Cancelled)
                        SwapState<IdleState>();
                    else
                        Bbh.FacebookLoginReloadCore();
                }
            }
        }


        /// <summary>
        /// Class: SelectorState
        /// </summary> 
        private class SelectorState : BaseState
        {
            /// <summary>
            /// A new SelectorState is built for every click, so _Type is fixed for its life and
            /// ButtonList starts empty; ExitState clears the list as well.
            /// </summary>
            SettingType _Type;
            List<GameObject> ButtonList = new List<GameObject>();

            public SelectorState(SettingType type)
            {
                _Type = type;
            }

            #region State Functions

            /// <summary>
            /// Takes buttons from the pool (two for sound, nine for each key action), labels and
            /// names them, then lays them out, sizes and places the window and sets click handlers.
            /// ClickedButton_Selection matches only the name suffix, so the numeric prefix does not
            /// affect which value is chosen.
            /// </summary>
            protected override void EnterState()
            {

                GameObject button = null;
                switch (_Type)
                {
                    case SettingType.Sound:
                        button = parentFsm._Selector_Pool.UseElement();
                        LgBaseClass.GameObjectFindChild(button, "Label").GetComponent<UILabel>().text = "ON";
                        button.name = "1_ON";
                        ButtonList.Add(button);

                        button = parentFsm._Selector_Pool.UseElement();
                        LgBaseClass.GameObjectFindChild(button, "Label").GetComponent<UILabel>().text = "OFF";
                        button.name = "2_OFF";
                        ButtonList.Add(button);
                        break;
                    case SettingType.Shoot:
                        button = parentFsm._Selector_Pool.UseElement();
                        LgBaseClass.GameObjectFindChild(button, "Label").GetComponent<UILabel>().text = "Left Click";
                        button.name = "1_LEFTCLICK";
                        ButtonList.Add(button);

                        button = parentFsm._Selector_Pool.UseElement();
                        LgBaseClass.GameObjectFindChild(button, "Label").GetComponent<UILabel>().text = "Right Click";
                        button.name = "2_RIGHTCLICK";
                        ButtonList.Add(button);

                        button = parentFsm._Selector_Pool.UseElement();
                        LgBaseClass.GameObjectFindChild(button, "Label").GetComponent<UILabel>().text = "Spacebar";
                        button.name = "3_SPACEBAR";
                        ButtonList.Add(button);

                        button = parentFsm._Selector_Pool.UseElement();
                        LgBaseClass.GameObjectFindChild(button, "Label").GetComponent<UILabel>().text = "Left Control";
                        button.name = "4_LEFTCONTROL";
                        ButtonList.Add(button);

                        button = parentFsm._Selector_Pool.UseElement();
                        LgBaseClass.GameObjectFindChild(button, "Label").GetComponent<UILabel>().text = "Left Shift";
                        button.name = "5_LEFTSHIFT";
                        ButtonList.Add(button);

                        button = parentFsm._Selector_Pool.UseElement();
                        LgBaseClass.GameObjectFindChild(button, "Label").GetComponent<UILabel>().text = "W";
                        button.name = "6_W";
                        ButtonList.Add(button);

                        button = parentFsm._Selector_Pool.UseElement();
                        LgBaseClass.GameObjectFindChild(button, "Label").GetComponent<UILabel>().text = "A";
                        button.name = "7_A";
                        ButtonList.Add(button);

                        button = parentFsm._Selector_Pool.UseElement();
                        LgBaseClass.GameObjectFindChild(button, "Label").GetComponent<UILabel>().text = "S";
                        button.name = "8_S";
                        ButtonList.Add(button);

                        button = parentFsm._Selector_Pool.UseElement();
                        LgBaseClass.GameObjectFindChild(button, "Label").GetComponent<UILabel>().text = "D";
                        button.name = "9_D";
                        ButtonList.Add(button);

                        break;
                    case SettingType.Reload:
                        button = parentFsm._Selector_Pool.UseElement();
                        LgBaseClass.GameObjectFindChild(button, "Label").GetComponent<UILabel>().text = "Left Click";
                        button.name = "1_LEFTCLICK";
                        ButtonList.Add(button);

                        button = parentFsm._Selector_Pool.UseElement();
                        LgBaseClass.GameObjectFindChild(button, "Label").GetComponent<UILabel>().text = "Right Click";
                        button.name = "1_RIGHTCLICK";
                        ButtonList.Add(button);

                        button = parentFsm._Selector_Pool.UseElement();
                        LgBaseClass.GameObjectFindChild(button, "Label").GetComponent<UILabel>().text = "Spacebar";
                        button.name = "1_SPACEBAR";
                        ButtonList.Add(button);

                        button = parentFsm._Selector_Pool.UseElement();
                        LgBaseClass.GameObjectFindChild(button, "Label").GetComponent<UILabel>().text = "Left Control";
                        button.name = "4_LEFTCONTROL";
                        ButtonList.Add(button);

                        button = parentFsm._Selector_Pool.UseElement();
                        LgBaseClass.GameObjectFindChild(button, "Label").GetComponent<UILabel>().text = "Left Shift";
                        button.name = "5_LEFTSHIFT";
                        ButtonList.Add(button);

                        button = parentFsm._Selector_Pool.UseElement();
                        LgBaseClass.GameObjectFindChild(button, "Label").GetComponent<UILabel>().text = "W";
                        button.name = "6_W";
                        ButtonList.Add(button);

                        button = parentFsm._Selector_Pool.UseElement();
                        LgBaseClass.GameObjectFindChild(button, "Label").GetComponent<UILabel>().text = "A";
                        button.name = "7_A";
                        ButtonList.Add(button);

                        button = parentFsm._Selector_Pool.UseElement();
                        LgBaseClass.GameObjectFindChild(button, "Label").GetComponent<UILabel>().text = "S";
                        button.name = "8_S";
                        ButtonList.Add(button);

                        button = parentFsm._Selector_Pool.UseElement();
                        LgBaseClass.GameObjectFindChild(button, "Label").GetComponent<UILabel>().text = "D";
                        button.name = "9_D";
                        ButtonList.Add(button);

                        break;
                    case SettingType.WeaponSwap:
                        button = parentFsm._Selector_Pool.UseElement();
                        LgBaseClass.GameObjectFindChild(button, "Label").GetComponent<UILabel>().text = "Left Click";
                        button.name = "1_LEFTCLICK";
                        ButtonList.Add(button);

                        button = parentFsm._Selector_Pool.UseElement();
                        LgBaseClass.GameObjectFindChild(button, "Label").GetComponent<UILabel>().text = "Right Click";
                        button.name = "1_RIGHTCLICK";
                        ButtonList.Add(button);

                        button = parentFsm._Selector_Pool.UseElement();
                        LgBaseClass.GameObjectFindChild(button, "Label").GetComponent<UILabel>().text = "Spacebar";
                        button.name = "1_SPACEBAR";
                        ButtonList.Add(button);

                        button = parentFsm._Selector_Pool.UseElement();
                        LgBaseClass.GameObjectFindChild(button, "Label").GetComponent<UILabel>().text = "Left Control";
                        button.name = "4_LEFTCONTROL";
                        ButtonList.Add(button);

                        button = parentFsm._Selector_Pool.UseElement();
                        LgBaseClass.GameObjectFindChild(button, "Label").GetComponent<UILabel>().text = "Left Shift";
                        button.name = "5_LEFTSHIFT";
                        ButtonList.Add(button);

                        button = parentFsm._Selector_Pool.UseElement();
                        LgBaseClass.GameObjectFindChild(button, "Label").GetComponent<UILabel>().text = "W";
                        button.name = "6_W";
                        ButtonList.Add(button);

                        button = parentFsm._Selector_Pool.UseElement();
                        LgBaseClass.GameObjectFindChild(button, "Label").GetComponent<UILabel>().text = "A";
                        button.name = "7_A";
                        ButtonList.Add(button);

                        button = parentFsm._Selector_Pool.UseElement();
                        LgBaseClass.GameObjectFindChild(button, "Label").GetComponent<UILabel>().text = "S";
                        button.name = "8_S";
                        ButtonList.Add(button);

                        button = parentFsm._Selector_Pool.UseElement();
                        LgBaseClass.GameObjectFindChild(button, "Label").GetComponent<UILabel>().text = "D";
                        button.name = "9_D";
                        ButtonList.Add(button);

                        break;
                    default:             LgBaseClass.DebugAssert(false, "Add support for this SettingType: " + _Type); break;
                }

                parentFsm._Selector_Root.SetActive(true);
                // Buttons sit 80 apart, centred on the window. Example: nine buttons start at (8 ×
                // 80) / 2 = 320 and go down to -320; two buttons sit at 40 and -40.
                float offset = ((ButtonList.Count-1) * 80) / 2.0f;
                float magnitude = 80.0f;
                for (int i = 0; i < ButtonList.Count; i++)
                {
                    ButtonList[i].transform.localPosition = new Vector3(0, offset, 0);
                    offset -= magnitude;
                }

                // Height is 80 per gap plus 100: nine buttons give 740, two give 180.
                parentFsm._Selector_Window.GetComponent<UIWidget>().height = ((80 * (ButtonList.Count - 1)) + 100);
                // The window keeps its x but takes the clicked row's world y and z, so it opens
                // beside that row.
                float xAxis = parentFsm._Selector_Window.transform.position.x;
                parentFsm._Selector_Window.transform.position = new Vector3(xAxis, 
                                                                            parentFsm._SelectedScrollButton.transform.position.y, 
                                                                            parentFsm._SelectedScrollButton.transform.position.z);


                SetClickHandler(parentFsm._Selector_CloseButton, ClickedButton_Close);
                for (int i = 0; i < ButtonList.Count; i++)
                    SetClickHandler(ButtonList[i], ClickedButton_Selection);
            }

            #endregion

            #region ClickButtons

            /// <summary>
            /// Leaves without a change; ExitState still runs and tidies the popup.
            /// </summary>
            void ClickedButton_Close(GameObject go)
            {
                SwapState<IdleState>();
            }


            /// <summary>
            /// Maps the clicked button's name suffix to a value for the current setting, then
            /// returns to IdleState, whose ExitState path refreshes the labels. For sound, the new
            /// state is also passed to the audio listener machine.
            /// </summary>
            void ClickedButton_Selection(GameObject go)
            {
                switch (_Type)
                {
                    case SettingType.Sound:
                        if (go.name.EndsWith("_ON")) 
                        { 
                            LgBaseClass.LogError("_ON");
                            Bbh.CurrentPlayer.EnabledSound = true; 
                        }
                        else if (go.name.EndsWith("_OFF")) 
                        { 
                            LgBaseClass.LogError("_OFF");
                            Bbh.CurrentPlayer.EnabledSound = false; 
                        }
                        Bbh.AudioListenerFsm.ChangeSwitchForAudioListener(Bbh.CurrentPlayer.EnabledSound);
                        break;
                    case SettingType.Shoot:
                        if (go.name.EndsWith("_LEFTCLICK"))         { SetKeyBind(KeyCode.Mouse0); }
                        else if (go.name.EndsWith("_RIGHTCLICK"))   { SetKeyBind(KeyCode.Mouse1); }
                        else if (go.name.EndsWith("_SPACEBAR"))     { SetKeyBind(KeyCode.Space); }
                        else if (go.name.EndsWith("_LEFTCONTROL"))  { SetKeyBind(KeyCode.LeftControl); }
                        else if (go.name.EndsWith("_LEFTSHIFT"))    { SetKeyBind(KeyCode.LeftShift); }
                        else if (go.name.EndsWith("_W"))            { SetKeyBind(KeyCode.W); }
                        else if (go.name.EndsWith("_A"))            { SetKeyBind(KeyCode.A); }
                        else if (go.name.EndsWith("_S"))            { SetKeyBind(KeyCode.S); }
                        else if (go.name.EndsWith("_D"))            { SetKeyBind(KeyCode.D); }
                        break;
                    case SettingType.Reload:
                        if (go.name.EndsWith("_LEFTCLICK"))         { SetKeyBind(KeyCode.Mouse0); }
                        else if (go.name.EndsWith("_RIGHTCLICK"))   { SetKeyBind(KeyCode.Mouse1); }
                        else if (go.name.EndsWith("_SPACEBAR"))     { SetKeyBind(KeyCode.Space); }
                        else if (go.name.EndsWith("_LEFTCONTROL"))  { SetKeyBind(KeyCode.LeftControl); }
                        else if (go.name.EndsWith("_LEFTSHIFT"))    { SetKeyBind(KeyCode.LeftShift); }
                        else if (go.name.EndsWith("_W"))            { SetKeyBind(KeyCode.W); }
                        else if (go.name.EndsWith("_A"))            { SetKeyBind(KeyCode.A); }
                        else if (go.name.EndsWith("_S"))            { SetKeyBind(KeyCode.S); }
                        else if (go.name.EndsWith("_D"))            { SetKeyBind(KeyCode.D); }
                        break;
                    case SettingType.WeaponSwap:
                        if (go.name.EndsWith("_LEFTCLICK"))         { SetKeyBind(KeyCode.Mouse0); }
                        else if (go.name.EndsWith("_RIGHTCLICK"))   { SetKeyBind(KeyCode.Mouse1); }
                        else if (go.name.EndsWith("_SPACEBAR"))     { SetKeyBind(KeyCode.Space); }
                        else if (go.name.EndsWith("_LEFTCONTROL"))  { SetKeyBind(KeyCode.LeftControl); }
                        else if (go.name.EndsWith("_LEFTSHIFT"))    { SetKeyBind(KeyCode.LeftShift); }
                        else if (go.name.EndsWith("_W"))            { SetKeyBind(KeyCode.W); }
                        else if (go.name.EndsWith("_A"))            { SetKeyBind(KeyCode.A); }
                        else if (go.name.EndsWith("_S"))            { SetKeyBind(KeyCode.S); }
                        else if (go.name.EndsWith("_D"))            { SetKeyBind(KeyCode.D); }
                        break;
                    default: LgBaseClass.DebugAssert(false, "Add support for this SettingType: " + _Type); break;
                }

                SwapState<IdleState>();
            }


            /// <summary>
            /// Clears every action already bound to this key before assigning it, so no two actions
            /// share a key. Example: Shoot = Space, then Reload picks Space: Shoot becomes None,
            /// its row shows red NONE and closing is blocked until Shoot is bound again.
            /// </summary>
            void SetKeyBind(KeyCode key)
            {
                if (Bbh.CurrentPlayer.Keybind_Shoot == key) Bbh.CurrentPlayer.Keybind_Shoot = KeyCode.None;
                if (Bbh.CurrentPlayer.Keybind_Reload == key) Bbh.CurrentPlayer.Keybind_Reload = KeyCode.None;
                if (Bbh.CurrentPlayer.Keybind_WeaponSwap == key) Bbh.CurrentPlayer.Keybind_WeaponSwap = KeyCode.None;

                switch (_Type)
                {
                    case SettingType.Shoot: Bbh.CurrentPlayer.Keybind_Shoot = key; break;
                    case SettingType.Reload: Bbh.CurrentPlayer.Keybind_Reload = key; break;
                    case SettingType.WeaponSwap: Bbh.CurrentPlayer.Keybind_WeaponSwap = key; break;
                    default: LgBaseClass.DebugAssert(false, "Add support for this SettingType: " + _Type); break;
                }
            }

            #endregion

            /// <summary>
            /// Runs on both close and selection: returns every pooled button, empties the list,
            /// hides the popup and refreshes the row labels and _bCanSave.
            /// </summary>
            protected override void ExitState()
            {
                parentFsm._Selector_Pool.ReturnAll();
                ButtonList.Clear();

                parentFsm._Selector_Root.SetActive(false);

                UpdatedScrollItems();
            }
        }




        /// <summary>
        /// Class: AnimatingOutState
        /// </summary>
        private class AnimatingOutState : BaseState
        {
            protected override void EnterState()
            {
                string emailAddress = parentFsm._EmailLabel.text;
                emailAddress = emailAddress.Replace("[000000]", string.Empty);
                emailAddress = emailAddress.Replace("[FFFFFF]", string.Empty);
                emailAddress = emailAddress.Replace("|", string.Empty);
                if (emailAddress != Bbh.CurrentPlayer.PlayerEmail && emailAddress.Contains("@"))
                {
                    Bbh.Metrics.UserMetrics_AddEmail(emailAddress);
                    Bbh.CurrentPlayer.playerEnteredEmail = true;
                }
                Bbh.Server.SaveGame();

                // Close and kill this menu
                AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Fade_Out, true);
                

                // Polling starts only after 0.01 seconds, giving the fade-out time to begin before
                // isPlaying is first read.
                DelayFrameUpdate(0.01f);
                SetFrameUpdateHandler(WaitOnAnimation);
            }

            /// <summary>
            /// Polled each frame until the main root's Animation stops, then removes itself and
            /// destroys the machine.
            /// </summary>
            void WaitOnAnimation()
            {
                if (!parentFsm._MainRoot.GetComponent<Animation>().isPlaying)
                {
                    SetFrameUpdateHandler(null);
                    parentFsm.Destroy();
                }
            }
        }

        #endregion

    }
}
