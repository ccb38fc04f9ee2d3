/*
 * Routes a purchase request by platform, using a state machine whose states are nested here.
 * Editor, iOS and Android builds return without starting anything. Web and WebGL builds swap into
 * a state that sends a Facebook purchase for the product. Any other platform fails a debug
 * assertion.
 */
using BelviMex.CoreClasses;
using UnityEngine;
using BelviMex;
using LgFacebookManager;
using BbhGame;

namespace BbhGame
{
	public class BbhStoreManagerImpl : BBhStoreManager
	{
		private class BaseState : LgFsmState<BbhStoreManagerImpl>
		{
		}
		
		
		private class InitState : BaseState
		{
			
		}
		
		
		private class IdleState : BaseState
		{
			
		}
		
		
		private class FacebookPurchaseState : BaseState
		{
			private string _productId;
			
			
			public FacebookPurchaseState(string prodId)
			{
				_productId = prodId;
			}
			
			
			protected override void EnterState()
			{
				base.EnterState();
				
				string url = "https://payments.example:29019/facebook/payobject/"+_productId;
				// The completion handler is registered before the purchase call, so the state is
				// already listening when the purchase starts.
				AddMessageHandler<LgFacebookManagerMessages.PurchaseComplete>(PurchaseHandler);
				
				// The product id was appended unescaped to the end of the payment object URL.
				ILgFacebookManager.FacebookManager.Purchase(url, 1, -1, -1, null, null, null);
			}
			
			
			private void PurchaseHandler(LgFacebookManagerMessages.PurchaseComplete obj)
			{}
		}
		
		
		
		private class KongregatePurchaseState : BaseState
		{
			
		}
		
		
		private class IosPurchaseState : BaseState
		{
			
		}
		
		
		private class AndroidPurchaseState : BaseState
		{
			
		}
		private class WaitForServerTransactionState : BaseState
		{
			
		}
		
		public BbhStoreManagerImpl()
		{}
		
		public override void MakePurchase(string productId)
		{
			
			// The editor check comes first, so an editor run returns here before any platform
			// check is made.
			if(LgBaseClass.IsEditor())
			{
				return;	
			}
			
			if(LgBaseClass.IsWeb() || LgBaseClass.IsWebGL())
			{
				SwapState(new FacebookPurchaseState(productId));
				
				return;
			}	

			if(LgBaseClass.IsIos())
			{
				return;
			}
			
			if(LgBaseClass.IsAndroid())
			{
				return;
			}
			
			LgBaseClass.DebugAssert(false, "Can not find which service to use for purchasing...");
		}
	}
}
