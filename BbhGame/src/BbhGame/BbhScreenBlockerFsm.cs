/*
 * A single shared screen-blocking overlay, run as a state machine. The constructor enters
 * InitState, which loads the blocker prefab, attaches it to the UI root on the GUI layer, finds
 * its main, fade and label objects and hides them, then moves to IdleState. EnableBlocker fades
 * the overlay in or out and sets the fade object and label text. CloseThisScreen only raises a
 * flag. IdleState's next frame update sees the flag and calls Destroy, which removes the instance
 * and clears the shared Bbh reference so Create can build a new one.
 */
using System;
using BelviMex;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmHelperStates;
using UnityEngine;

namespace BbhGame
{
    public class BbhScreenBlockerFsm : LgFsm
    {
        #region Private Internal Class

        /// <summary> CHILD State </summary>
        private class BaseState : LgNguiFsmState<BbhScreenBlockerFsm>
        {
            #region C_Tors

            public BaseState()
            {
            }

            #endregion
        }

        /// <summary> CHILD State </summary>
        private class InitState : BaseState
        {
            #region Public Methods

            protected override void EnterState()
            {
                base.EnterState();

                UnityEngine.Object prefab = AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "ScreenBlocker", typeof(GameObject));
                GameObject instance = AssetManager.InstantiatePrefab(prefab);
                // Attach under the shared UI root, then reset the local transform so the blocker
                // sits at the root's origin at unit scale, whatever transform the prefab was saved
                // with.
                instance.transform.parent =  BbhMainFsm._UiScreenRoot.transform;
                instance.transform.localPosition = Vector3.zero;
                instance.transform.localRotation = Quaternion.identity;
                instance.transform.localScale = Vector3.one;

                int _guiBeginLayer = LayerMask.NameToLayer("GUI_Engine");
                // NGUITools.SetLayer applies the layer to the object and all its children, so the
                // whole blocker is on the GUI layer.
                NGUITools.SetLayer(instance, _guiBeginLayer);

                parentFsm._MainPrefab = AssetManager.FindGameObjectByUID( 1430840577);
                // Start fully transparent; EnableBlocker plays Fade_In to show it.
                parentFsm._MainPrefab.GetComponent<AnimatedAlpha>().alpha = 0;

                parentFsm._Fade = AssetManager.FindGameObjectByUID( 1430841259);
                parentFsm._Fade.SetActive(false);

                parentFsm._Label = AssetManager.FindGameObjectByUID( 1441897456).GetComponent<UILabel>();
                parentFsm._Label.text = string.Empty;

                // All setup finishes inside this one enter call, so the machine goes straight to
                // idle.
                SwapState(new IdleState());
            }

            #endregion
        }

        /// <summary> CHILD State </summary>
        private class IdleState : BaseState
        {
            #region Public Methods

            protected override void EnterState()
            {
            }

            protected override void FrameUpdate()
            {
                // Teardown is deferred to here. CloseThisScreen only sets the flag, and the
                // destroy happens on the idle state's next update.
                if (parentFsm.bDoDestroyMe)
                {
                    parentFsm.Destroy();
                }
            }

            protected override void ExitState()
            {
            }

            #endregion
        }

        #endregion

        #region Private Variables

        private bool bDoDestroyMe;

        private GameObject _MainPrefab;
        private GameObject _Fade;
        private UILabel _Label;
        private string _LabelText;

        #endregion

        #region C_Tors

        private BbhScreenBlockerFsm()
        {            
            // The constructor is private, so Create is the only way to get an instance.
            SwapState(new InitState());
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Use this to create it (not the new)
        /// Will have the same instance internally
        /// </summary>
        public static BbhScreenBlockerFsm Create()
        {
            // The instance lives in Bbh.ScreenBlockerFsm, and repeated calls return that same
            // object until Destroy clears it.
            if (Bbh.ScreenBlockerFsm == null)
            {
                Bbh.ScreenBlockerFsm = new BbhScreenBlockerFsm();
            }
            return Bbh.ScreenBlockerFsm;
        }

        public void EnableBlocker(bool enable, bool fade = false, string labelText = "")
        {
            // _MainPrefab stays null until InitState has run, and any call made before that is
            // ignored.
            if ( _MainPrefab != null)
            {
                if (enable)
                {
                    AnimationManager.PlayAnimation(_MainPrefab, BbhGuiAnimBank.Animations.Fade_In);
                    // The fade flag only matters when enabling. Disabling always hides the fade
                    // object and empties the label.
                    _Fade.SetActive(fade);
                    _LabelText = labelText;
                    _Label.text = _LabelText;
                }
                else
                {
                    AnimationManager.PlayAnimation(_MainPrefab, BbhGuiAnimBank.Animations.Fade_Out);
                    _Fade.SetActive(false);
                    _Label.text = string.Empty;
                }
            }
        }

        public void CloseThisScreen()
        {
            bDoDestroyMe = true;
        }

        #endregion

        #region Public Methods

        public override void Destroy()
        {
            base.Destroy();
            UnityEngine.Object.Destroy(_MainPrefab);
            AssetManager.NotifyAssetsDeleted();
            // Clearing the shared reference makes the next Create build a fresh blocker.
            Bbh.ScreenBlockerFsm = null;
        }

        #endregion
    }
}
