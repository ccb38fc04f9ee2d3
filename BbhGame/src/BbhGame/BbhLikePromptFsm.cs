/*
 * Shows a prompt built from the LikePrompt prefab, using states that share the outer instance's
 * fields through parentFsm. InitState instantiates the prefab and caches its parts.
 * AnimatingInState makes it visible and passes straight to IdleState, which waits for CloseScreen.
 * AnimatingOutState then plays a fade backwards and calls Destroy. Bbh.LikePromptFsm holds the
 * single open instance from Create until Destroy clears it.
 */
using System;
using UnityEngine;

using Type = System.Type;
using BelviMex;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmMessages;

namespace BbhGame
{
    public class BbhLikePromptFsm : LgFsm
    {
        #region Variables

        private bool bCanceled = false;
        /// <summary>
        /// Set by CloseScreen and polled by IdleState on each update.
        /// </summary>
        private bool bDoCloseScreen = false;

        // UI
        private GameObject _MainPrefab;
        private GameObject _MainRoot;

        /// <summary>
        /// Cached in InitState; nothing here assigns their text.
        /// </summary>
        private UILabel _TitleLabel;
        private UILabel _MessageLabel;

        private GameObject _Fade;

        #endregion

        #region Constructors

        /// <summary>
        /// Private, so instances come only through Create.
        /// </summary>
        BbhLikePromptFsm()
        {
            SwapState(new InitState());
        }

        /// <summary>
        /// Reuses the instance in Bbh.LikePromptFsm when one exists; otherwise it builds one, which
        /// loads and shows the prefab.
        /// </summary>
        public static BbhLikePromptFsm Create()
        {
            if (Bbh.LikePromptFsm == null)
                Bbh.LikePromptFsm = new BbhLikePromptFsm();

            return Bbh.LikePromptFsm;
        }

        #endregion

        #region Externally Accessible Methods

        /// <summary>
        /// Runs after the closing fade ends. Clearing Bbh.LikePromptFsm lets the next Create build
        /// a new prompt, and ScreenClosed passes bCanceled to listeners.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            GameObject.Destroy(_MainPrefab);
            AssetManager.NotifyAssetsDeleted();

            Bbh.LikePromptFsm = null;
            BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(GetDefaultName<BbhLikePromptFsm>(), bCanceled));
        }

        #endregion

        /// <summary>
        /// Only sets a flag; the prompt starts closing on IdleState's next update.
        /// </summary>
        public void CloseScreen()
        {
            bDoCloseScreen = true;
        }    
       

        #region Sub Classes

        class BaseState : LgNguiFsmState<BbhLikePromptFsm>
        {
        }

        class InitState : BaseState
        {
            protected override void EnterState()
            {
                base.EnterState();

                UnityEngine.Object screenPrefab = AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "LikePrompt", typeof(GameObject));
                GameObject prefabObject = AssetManager.InstantiatePrefab(screenPrefab);
                prefabObject.transform.parent = BbhMainFsm._UiScreenRoot.transform;
                prefabObject.transform.localPosition = Vector3.zero;
                prefabObject.transform.localRotation = Quaternion.identity;
                prefabObject.transform.localScale = Vector3.one;

                // NGUITools.SetLayer puts the instantiated object and all of its children on the
                // GUI layer.
                int guiLayer = LayerMask.NameToLayer("GUI");
                NGUITools.SetLayer(prefabObject, guiLayer);

                parentFsm._MainPrefab = this.AssetManager.FindGameObjectByUID(1434404384);
                parentFsm._MainRoot = this.AssetManager.FindGameObjectByUID(1434404385);
                // The root starts transparent and becomes visible in AnimatingInState.
                parentFsm._MainRoot.GetComponent<AnimatedAlpha>().alpha = 0;

                parentFsm._TitleLabel = this.AssetManager.FindGameObjectByUID(1434404388).GetComponent<UILabel>();
                parentFsm._MessageLabel = this.AssetManager.FindGameObjectByUID(1434404387).GetComponent<UILabel>();
                
                parentFsm._Fade = this.AssetManager.FindGameObjectByUID(1434404390);
                // The fade object is switched off here and never turned back on in this screen.
                parentFsm._Fade.SetActive(false);
                
                SwapState(new AnimatingInState());
            }
        }

        class AnimatingInState : BaseState
        {
            /// <summary>
            /// Plays no animation: the root becomes visible at once and control passes straight to
            /// IdleState.
            /// </summary>
            protected override void EnterState()
            {
                parentFsm._MainRoot.GetComponent<AnimatedAlpha>().alpha = 1;
                
                SwapState(new IdleState());
            }
        }

        class IdleState : BaseState
        {
            bool bBlockInteraction = false;
            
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

        class AnimatingOutState : BaseState
        {
            protected override void EnterState()
            {
                // Only _MainRoot is animated, so WaitOnAnimation waits on that one Animation
                // before destroying the prompt.
                AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Fade_Out, playBackwards : true);

                DelayFrameUpdate(0.01f);
                SetFrameUpdateHandler(this.WaitOnAnimation);
            }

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
