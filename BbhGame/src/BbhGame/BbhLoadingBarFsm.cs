/*
 * Shows the LoadingBar prefab under the UI root and removes it on request. InitState instantiates
 * the prefab and keeps it as _MainPrefab; IdleState polls the close flag on each update and calls
 * Destroy, which deletes the prefab and broadcasts ScreenClosed. There is no opening or closing
 * animation.
 */
using UnityEngine;
using BelviMex;

namespace BbhGame
{
	public class BbhLoadingBarFsm : LgFsm
    {
        #region Variables

        private bool bDoCloseThisScreen = false;
        private GameObject _MainPrefab;
        private GameObject _MainRoot;
        private UIProgressBar _Progressbar;
        private float _TargetProgress;
        private float _CurrentProgress;

        #endregion

        #region Constructors

        public BbhLoadingBarFsm()
        {
            SwapState(new InitState());
        }

        /// <summary>
        /// Always builds a new instance and stores it nowhere on Bbh, so the caller must keep the
        /// reference to close the bar.
        /// </summary>
        public static BbhLoadingBarFsm Create()
        {
            return new BbhLoadingBarFsm();
        }
        
        #endregion

        #region Externally Accessible Methods   
        
        /// <summary>
        /// Sets the flag that IdleState checks; the bar is torn down on its next update.
        /// </summary>
        public void DoCloseThisScreen()
        {
            bDoCloseThisScreen = true;
        }
       
        public override void Destroy()
        {
            base.Destroy();

            GameObject.Destroy(_MainPrefab);
            AssetManager.NotifyAssetsDeleted();

            // The canceled argument is always false for this screen.
            BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(GetDefaultName<BbhLoadingBarFsm>(), false));
        }

        #endregion

        #region Sub Classes

        class BaseState : LgNguiFsmState<BbhLoadingBarFsm>
        {
        }

        class InitState : BaseState
        {
            protected override void EnterState()
            {
                Object screenPrefab = AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "LoadingBar", typeof(GameObject));
                GameObject prefabObject = AssetManager.InstantiatePrefab(screenPrefab);
                prefabObject.transform.parent = BbhMainFsm._UiScreenRoot.transform;
                prefabObject.transform.localPosition = Vector3.zero;
                prefabObject.transform.localRotation = Quaternion.identity;
                prefabObject.transform.localScale = Vector3.one;
                // Keeps the instantiated object itself, so Destroy removes exactly what InitState
                // created.
                parentFsm._MainPrefab = prefabObject;
                
                
                SwapState(new IdleState());
            }
        }

        class IdleState : BaseState
        {
            protected override void EnterState()
            {

            }

            protected override void FrameUpdate()
            {
                if (parentFsm.bDoCloseThisScreen)
                {

                    // Clears the update handler and then tears the screen down at once, without a
                    // closing animation.
                    SetFrameUpdateHandler(null);
                    parentFsm.Destroy();
                    
                }

            }
        }

        #endregion
    }
}
