/*
 * Shows a popup that offers a video ad, plays the ad if the player accepts, and then removes
 * itself. One instance is kept in Bbh.AdOfferPopupFsm: Create returns it if set, and Destroy
 * clears it. The states run in order: InitState loads the layout and caches widgets,
 * AnimatingInState starts the fade, and IdleState waits for a button. From there the flow goes
 * either through WatchAdState, which shows the ad and then a character popup, or straight to
 * AnimatingOutState, which fades out and calls Destroy. The nested states share data only through
 * the outer fields, reached via parentFsm.
 */
using System;
using UnityEngine;
using BelviMex;
using BelviMex.CoreClasses;
using BbhGame;
using Object = UnityEngine.Object;


namespace BbhGame
{
    //========================================================================================
    public class BbhAdOfferPopupFsm: LgFsm
    {
        /// <summary>
        /// Set true only by the Close handler, so it stays false on the watch-ad path; Destroy
        /// reports it in the ScreenClosed broadcast.
        /// </summary>
        private bool                bCanceled;
        /// <summary>
        /// Found by UID in InitState and later passed to Object.Destroy when the popup is torn
        /// down.
        /// </summary>
        private GameObject          _MainPrefab;
        /// <summary>
        /// Its AnimatedAlpha is zeroed before the fade-in, and its Animation component is polled in
        /// AnimatingOutState to know when the fade-out ends.
        /// </summary>
        private GameObject          _MainRoot;
        private GameObject          _CloseButton;
        private GameObject          _OkButton;
        private UILabel             _TitleLabel;
        private UILabel             _DescriptionLabel;
        private UILabel             _AmountLabel;
        /// <summary>
        /// Fixed at 5 in InitState and used here only to build the amount label text.
        /// </summary>
        private int                 _JugAmount;


        //----------------------------------------------------------------------------------
        private BbhAdOfferPopupFsm()
        {
            // The constructor is private, so instances come only through Create, and entering
            // InitState here builds the layout as soon as the object exists.
            SwapState(new InitState());
        }

        //----------------------------------------------------------------------------------
        public static BbhAdOfferPopupFsm Create() 
        {
            
            // A second Create while the popup is open returns the same instance rather than
            // loading a second layout.
            if( Bbh.AdOfferPopupFsm == null)
            {
                Bbh.AdOfferPopupFsm = new BbhAdOfferPopupFsm();
            }
            
            return Bbh.AdOfferPopupFsm;            
        }
        
        //----------------------------------------------------------------------------------
        public override void Destroy()
        {
            base.Destroy();
            
            Object.Destroy(_MainPrefab);
            AssetManager.NotifyAssetsDeleted();
            // Clearing the static reference lets a later Create build a fresh popup instead of
            // returning this destroyed one.
            Bbh.AdOfferPopupFsm = null;
            
            // Sent last so listeners see the popup already torn down; bCanceled is passed as it
            // stands, and only the Close button sets it.
            BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(GetDefaultName<BbhAdOfferPopupFsm>(), bCanceled));
        }
        
        
        //==================================================================================
        private class BaseState : LgNguiFsmState<BbhAdOfferPopupFsm>
        {
            
        }
        
        
        //==================================================================================
        private class InitState : BaseState
        {
            //----------------------------------------------------------------------------------
            protected override void EnterState()
            {
                base.EnterState();
                
                
				// grab references to assets
                Object go               = AssetManager.LoadObjectFromAssetBundle( "GuiMainBundle", "AdOffer", typeof(GameObject));
                // The instance is parented under the shared UI screen root with an identity local
                // transform, so it takes its position and scale from that root.
                GameObject guiLayout    = AssetManager.InstantiatePrefab( go);            
                guiLayout.transform.parent = BbhMainFsm._UiScreenRoot.transform;
                guiLayout.transform.localPosition = Vector3.zero;
                guiLayout.transform.localRotation = Quaternion.identity;
                guiLayout.transform.localScale    = Vector3.one;            
                // NGUITools.SetLayer is applied to the whole hierarchy, so child widgets end up on
                // the GUI_Engine layer as well as the root.
                int layer = LayerMask.NameToLayer("GUI_Engine");
                NGUITools.SetLayer(guiLayout, layer);
                
                
                // These UID lookups run after the instantiation above, and every later state reads
                // the fields set here.
                parentFsm._MainPrefab       = AssetManager.FindGameObjectByUID( 1432699915);
                parentFsm._MainRoot         = AssetManager.FindGameObjectByUID( 1432699916);
                
                // Alpha starts at 0, so the popup is not seen at full opacity before the Fade_In
                // in AnimatingInState starts.
                parentFsm._MainRoot.GetComponent<AnimatedAlpha>().alpha = 0;
                
                parentFsm._CloseButton      = AssetManager.FindGameObjectByUID( 1432699921);
                parentFsm._OkButton         = AssetManager.FindGameObjectByUID( 1432699917);
                
                parentFsm._TitleLabel       = AssetManager.FindGameObjectByUID( 1432699918).GetComponent<UILabel>();;
                parentFsm._DescriptionLabel = AssetManager.FindGameObjectByUID(1432699919).GetComponent<UILabel>();;
                parentFsm._AmountLabel      = AssetManager.FindGameObjectByUID(1432699920).GetComponent<UILabel>();;

                parentFsm._JugAmount = 5;
                // With the amount of 5, the label reads "5x".
                parentFsm._AmountLabel.text = parentFsm._JugAmount.ToString() + "x";
                
                // The swap comes last so all fields are set before any later state uses them.
                SwapState(new AnimatingInState());
            }
        }
        
        
        //==================================================================================
        private class AnimatingInState : BaseState
        {
            //----------------------------------------------------------------------------------
            protected override void EnterState()
            {
                // The fade is started and the state swaps at once without waiting, so the buttons
                // become live while the fade is still running.
                AnimationManager.PlayAnimation( parentFsm._MainRoot, BbhGuiAnimBank.Animations.Fade_In);
                SwapState(new IdleState());
            }
        }
        
        
        //==================================================================================
        private class IdleState : BaseState
        {
            private bool	    bBlockInteraction;

            
            //----------------------------------------------------------------------------------
            protected override void EnterState()
            {
                // Both buttons are wired on entry, and each handler leaves this state through a
                // DelaySwapState.
                SetClickHandler( parentFsm._CloseButton, ClickedButton_Close);
                SetClickHandler( parentFsm._OkButton, ClickedButton_WatchAd);
            }
    
            //----------------------------------------------------------------------------------
            private void ClickedButton_Close(GameObject go)
            {
                if( !bBlockInteraction)
                {
                    // Only the Close path records this metric and marks the popup as canceled.
                    Bbh.Metrics.TrackEvent( "ClosedAdOfferMenu");
                    parentFsm.bCanceled = true;
                    
                    Bbh.SoundPlayer.ButtonClick();
                    AnimationManager.PlayAnimation( go.GameObjectFindChild("Flash"), BbhGuiAnimBank.Animations.Fade_Out);
                    // With a 0.01f delay, the next state is entered after that short wait rather
                    // than inside this click callback.
                    SwapState( new LgFsmHelperStates.DelaySwapState( new AnimatingOutState(), 0.01f));
                }
            }
            
            private void ClickedButton_WatchAd(GameObject go)
            {
                if( !bBlockInteraction)
                {
                    Bbh.SoundPlayer.ButtonClick();
                    AnimationManager.PlayAnimation( go.GameObjectFindChild("Flash"), BbhGuiAnimBank.Animations.Fade_Out);
                    // Same pattern as Close, but bCanceled stays false, so the final broadcast
                    // reports that the popup was not canceled.
                    SwapState( new LgFsmHelperStates.DelaySwapState( new WatchAdState(), 0.01f));
                }
            }
        }
        
        
        //==================================================================================
        private class WatchAdState : BaseState
        {
            /// <summary>
            /// Guards against repeated ClosedAd messages: only the first one syncs currencies,
            /// hides the transition and opens the character popup.
            /// </summary>
            private bool    bHaveClosedAd;
            
            
            //----------------------------------------------------------------------------------
            protected override void EnterState()
            {
                // The board transition shown here stays up while the ad plays and is hidden again
                // in AdHandler.
                Bbh.BoardTransition.ShowBoardTransition( true, string.Empty);
                
              	Bbh.Supersonic.ShowVideoAd();

                // The state then waits here until a ClosedAd message arrives; nothing else moves
                // it on.
                AddMessageHandler<BbhFsmMessages.Supersonic.ClosedAd>(AdHandler);
            }
            
            private void AdHandler( BbhFsmMessages.Supersonic.ClosedAd m)
            {
                if( !bHaveClosedAd)
                {
                    bHaveClosedAd = true;
                
                    Bbh.Server.SynchCurrencies();
                    Bbh.BoardTransition.ShowBoardTransition( false, string.Empty);
                    BbhCharacterPopupFsm.Create( CharacterType.Ranger01, Bbh.Strings.Lookup( "TITLE_RANGERSARAH"), Bbh.Strings.Lookup( "ST_RANGERSARAH_VIDEO1"), Bbh.Strings.Lookup( "OK"), string.Empty,0.25f);
                    
                    // The ScreenClosed handler is added only after the character popup is created,
                    // so only screen closes that come after this point are seen.
                    AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(ScreenClosedHandler);
                }
            }


            //----------------------------------------------------------------------------------
            private void ScreenClosedHandler( BbhFsmMessages.Gui.ScreenClosed m)
            {
                // The name check ignores ScreenClosed from other screens; only the character popup
                // closing leads to the fade-out.
                if( m.ScreenName == GetDefaultName<BbhCharacterPopupFsm>())
                {
                    SwapState( new AnimatingOutState());
                }
            }  
            
        }
        
        
        //==================================================================================
        private class AnimatingOutState : BaseState
        {
            //----------------------------------------------------------------------------------
            protected override void EnterState()
            {
                AnimationManager.PlayAnimation( parentFsm._MainRoot, BbhGuiAnimBank.Animations.Fade_Out, true);
                
                // The isPlaying check starts only after this 0.01 delay, so it does not run on the
                // same frame the fade-out was started.
                DelayFrameUpdate( 0.01f);
                SetFrameUpdateHandler( WaitOnAnimation);        
            }
            
            //----------------------------------------------------------------------------------
            private void WaitOnAnimation()
            {
                // This is polled each frame, and once the Animation stops, the handler is cleared
                // before Destroy so it does not run again on a torn-down popup.
                if( !parentFsm._MainRoot.GetComponent<Animation>().isPlaying)
                {
                    SetFrameUpdateHandler( null);
                    parentFsm.Destroy();
                }
            }
        }
    }
}
