/*
 * Runs in-app purchases as a state machine. MakePurchase only queues a product and quantity; an
 * idle state polls that queue, takes one purchase and swaps into a purchase state. InitState picks
 * the Facebook path in editor and web builds or the Google Play path on Android. On Android,
 * billing support is checked first, and leftover purchases are verified and consumed before
 * idling. After the store reports success, a nested ServerConfirmationHelper looks for a matching
 * server transaction, marks it and syncs currencies. Results go out as Purchase.PurchaseComplete
 * broadcasts, and finished flows return to the platform's idle state.
 */
using System;
using System.Collections.Generic;
using static BbhGame.BbhFsmMessages;
using static BbhGame.BbhFsmMessages.Server;
using static LgFacebookManager.LgFacebookManagerMessages;
using BelviMex;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmMessages;
using Prime31;
using UnityEngine;

namespace BbhGame
{
	public class BBhPurchaseManagerImpl : BbhPurchaseManager
	{
		/// <summary>
		/// Shared between MakePurchase and the idle states. It is created only when InitState is
		/// entered, so Initialize must run before MakePurchase.
		/// </summary>
		private Queue<PurchaseInfo> _queuedPurchases;

		/// <summary>
		/// Set true in InitState and cleared only when Google Play reports billing unsupported.
		/// GooglePlayPurchaseState then reports a failure instead of buying.
		/// </summary>
		private bool _purchaseEnabled;

		public BBhPurchaseManagerImpl()
		{
		}

		/// <summary>
		/// Entering InitState creates the queue and enables purchases. Later state changes happen
		/// on frame updates and store callbacks.
		/// </summary>
		public override void Initialize()
		{
			this.SwapState(new InitState());
		}

		public override void MakePurchase(string productId, int quantity = 1)
		{
			// The assert only checks for an IdleState subclass. Every Facebook and Google Play
			// state here qualifies, including purchase and verify states. The purchase is queued,
			// not started, and runs when an idle state next polls.
			LgBaseClass.DebugAssert(base.GetCurrentState<BaseState>() is IdleState, "Attempting to make purchase when we are not in idle state!");
			PurchaseInfo purchaseInfo = LgJsonNode.Create<PurchaseInfo>(LgJsonNode.Permissions.READ | LgJsonNode.Permissions.WRITE);
			purchaseInfo.ProductId = productId;
			purchaseInfo.Quantity = quantity;
			_queuedPurchases.Enqueue(purchaseInfo);
		}

		/// <summary>
		/// JSON-backed record of one queued purchase. Missing keys read as an empty product id and
		/// a quantity of 1.
		/// </summary>
		private class PurchaseInfo : LgJsonDictionary
		{
			public string ProductId
			{
				get
				{
					return GetValue("productId", string.Empty);
				}
				set
				{
					SetValue("productId", value);
				}
			}

			public int Quantity
			{
				get
				{
					return GetValue("quantity", 1);
				}
				set
				{
					SetValue("quantity", value);
				}
			}
		}

		private class BaseState : LgFsmState<BBhPurchaseManagerImpl>
		{
		}

		private class InitState : BaseState
		{
			protected override void EnterState()
			{
				base.EnterState();
				LgFacebookManager.ILgFacebookManager.Load();
				base.parentFsm._queuedPurchases = new Queue<PurchaseInfo>();
				base.parentFsm._purchaseEnabled = true;
				// Platform selection runs in GoToIdleState on a later frame update rather than
				// inside EnterState.
				base.SetFrameUpdateHandler(GoToIdleState);
				DelayFrameUpdate();
			}

			private void GoToIdleState()
			{
				// Amazon and iOS builds match a branch that swaps nowhere, so the machine stays in
				// InitState.
				if (LgBaseClass.IsEditor() || LgBaseClass.IsWeb() || LgBaseClass.IsWebGL())
				{
					SwapState(new FacebookInitState());
				}
				else if (LgBaseClass.IsAmazon())
				{
				}
				else if (LgBaseClass.IsAndroid())
				{
					SwapState(new GooglePlayInitState());
				}
				else if (LgBaseClass.IsIos())
				{
				}
				else
				{
					LgBaseClass.DebugAssert(false, "Unhandled platform for purchasing!");
				}
			}
		}

		private class IdleState : BaseState
		{
		}

		/// <summary>
		/// Announces init completion and moves straight to FacebookIdleState.
		/// </summary>
		private class FacebookInitState : IdleState
		{
			protected override void EnterState()
			{
				base.EnterState();
				BbhFsmMessages.Purchase.InitComplete message = LgJsonNode.Create<BbhFsmMessages.Purchase.InitComplete>(LgJsonNode.Permissions.READ | LgJsonNode.Permissions.WRITE);
				base.BroadcastMessage(message);
				SwapState(new FacebookIdleState());
			}
		}

		private class FacebookIdleState : IdleState
		{
			protected override void EnterState()
			{
				base.EnterState();
				base.SetFrameUpdateHandler(CheckForPurchase);
				// The first poll waits 3 seconds. After that, CheckForPurchase re-arms itself each
				// frame until something is queued.
				DelayFrameUpdate(3.0);
				BbhFsmMessages.Purchase.InitComplete message = LgJsonNode.Create<BbhFsmMessages.Purchase.InitComplete>(LgJsonNode.Permissions.READ | LgJsonNode.Permissions.WRITE);
				base.BroadcastMessage(message);
			}

			/// <summary>
			/// Takes at most one purchase per poll. The rest stay queued until this state is
			/// entered again after that purchase finishes.
			/// </summary>
			private void CheckForPurchase()
			{
				if (base.parentFsm._queuedPurchases.Count > 0)
				{
					PurchaseInfo purchase = base.parentFsm._queuedPurchases.Dequeue();
					SwapState(new FacebookPurchaseState(purchase));
				}
				else
				{
					DelayFrameUpdate();
				}
			}
		}

		private class FacebookPurchaseState : IdleState
		{
			private ServerConfirmationHelper _helper;

			private PurchaseInfo _purchase;

			public FacebookPurchaseState(PurchaseInfo purchase)
			{
				_purchase = purchase;
			}

			protected override void EnterState()
			{
				base.EnterState();
				string value = Bbh.GameTunables.GetValue("BbhFacebookProductUrl", "https://payments.example:29019/facebook/payobject/");
				// The handler is registered before Purchase is called, so the completion message
				// reaches this state.
				AddMessageHandler<PurchaseComplete>(PurchaseHandler);
				LgFacebookManager.ILgFacebookManager.FacebookManager.Purchase(value + _purchase.ProductId, _purchase.Quantity);
			}

			private void PurchaseHandler(PurchaseComplete obj)
			{
				// A cancel or a missing Facebook response fails at once, without server
				// confirmation. A cancel takes priority in the message text.
				if (!obj.FacebookResponded || obj.Cancelled)
				{
					base.BroadcastMessage(BbhFsmMessages.Purchase.PurchaseComplete.Create(false, obj.Cancelled ? "Purchase was cancelled." : "Facebook did not respond."));
					SwapState(new FacebookIdleState());
					return;
				}
				// Facebook success is not final. The helper checks the server for a matching
				// transaction, and WaitForOk first looks at it after 5 seconds.
				_helper = new ServerConfirmationHelper(_purchase.ProductId);
				SetFrameUpdateHandler(WaitForOk);
				DelayFrameUpdate(5.0);
			}

			private void WaitForOk()
			{
				if (_helper.IsFinished)
				{
					if (_helper.IsSuccess)
					{
						BbhFsmMessages.Purchase.PurchaseComplete message = BbhFsmMessages.Purchase.PurchaseComplete.Create(true, string.Empty);
						base.BroadcastMessage(message);
					}
					else
					{
						BbhFsmMessages.Purchase.PurchaseComplete message2 = BbhFsmMessages.Purchase.PurchaseComplete.Create(false, "Unable to communicate with server.");
						base.BroadcastMessage(message2);
					}
					SwapState(new FacebookIdleState());
				}
				else
				{
					DelayFrameUpdate();
				}
			}

			/// <summary>
			/// _helper stays null when the state exits after a failed Facebook reply, hence the
			/// check.
			/// </summary>
			protected override void ExitState()
			{
				base.ExitState();
				if (_helper != null)
				{
					_helper.DestroySafe();
				}
			}
		}

		private class GooglePlayInitState : IdleState
		{
			protected override void EnterState()
			{
				base.EnterState();
				try
				{
					// Both handlers are subscribed before init so the billing result reaches this
					// state. ExitState removes them.
					GoogleIABManager.billingNotSupportedEvent += NotSupportedHandler;
					GoogleIABManager.billingSupportedEvent += SupportedHandler;
					Prime31.GoogleIAB.init(Bbh.GameTunables.GetValue("BbhAndroidPublicKey", "YOUR_GOOGLE_PLAY_LICENSE_KEY"));
				}
				catch (Exception ex)
				{
					LgBaseClass.LogError("Exception caught: " + ex.Message);
					if (ex.InnerException != null)
					{
						LgBaseClass.LogError("Inner exception: " + ex.InnerException.Message);
					}
					// No idle state follows, so nothing polls the purchase queue after an init
					// exception.
					SwapState(null);
				}
			}

			private void SupportedHandler()
			{
				// Continue runs on a frame update rather than inside the billing callback.
				SetFrameUpdateHandler(Continue);
			}

			private void NotSupportedHandler(string obj)
			{
				LgBaseClass.LogError("Billing is unsupported in this device, turn it off?");
				// Purchases are disabled, but the machine still idles. Queued requests then get a
				// failure message from GooglePlayPurchaseState.
				base.parentFsm._purchaseEnabled = false;
				SwapState(new GooglePlayIdleState());
			}

			private void Continue()
			{
				// Signature checks in the plugin are off. Signatures are passed to
				// Bbh.Server.VerifyGooglePlayPurchase in later states.
				GoogleIAB.setAutoVerifySignatures(false);
				SwapState(new GooglePlayGetPreviousPurchases());
			}

			protected override void ExitState()
			{
				GoogleIABManager.billingNotSupportedEvent -= NotSupportedHandler;
				GoogleIABManager.billingSupportedEvent -= SupportedHandler;
			}
		}

		/// <summary>
		/// Queries the store for valid store items, then verifies and consumes each purchase it
		/// still holds, one at a time, before idling.
		/// </summary>
		private class GooglePlayGetPreviousPurchases : IdleState
		{
			private List<GooglePurchase> _purchases;

			private bool _continue;

			private int _index;

			protected override void EnterState()
			{
				base.EnterState();
				List<string> list = new List<string>();
				foreach (StoreData.StoreInfo allValidItem in StoreData.GetAllValidItems())
				{
					list.Add(allValidItem.UniqueId);
				}
				GoogleIABManager.queryInventoryFailedEvent += QueryFailedHandler;
				GoogleIABManager.queryInventorySucceededEvent += QuerySuccessHandler;
				GoogleIABManager.consumePurchaseFailedEvent += ConsumeFailedHandler;
				GoogleIABManager.consumePurchaseSucceededEvent += ConsumeSuccessHandler;
				// ClearPurchases is installed only if the success handler receives at least one
				// purchase.
				GoogleIAB.queryInventory(list.ToArray());
				_continue = true;
				_index = 0;
			}

			/// <summary>
			/// _continue allows one consume in flight. It is cleared when a consume starts, and
			/// either consume handler sets it again and advances _index. Example with two
			/// purchases: index 0 is consumed and a handler moves to 1. The next poll consumes
			/// index 1, then index 2 equals Count and the state idles. While waiting, it polls
			/// every 0.5 seconds.
			/// </summary>
			private void ClearPurchases()
			{
				if (_continue)
				{
					if (_index < _purchases.Count)
					{
						_continue = false;
						GooglePurchase googlePurchase = _purchases[_index];
						LgBaseClass.LogError("consuming for purchase: " + googlePurchase.productId);
						string signature = googlePurchase.signature;
						string originalJson = googlePurchase.originalJson;
						// The server verification is not awaited; the consume request follows
						// straight after.
						Bbh.Server.VerifyGooglePlayPurchase(signature, originalJson);
						GoogleIAB.consumeProduct(googlePurchase.productId);
					}
					else
					{
						SetFrameUpdateHandler(null);
						SwapState(new GooglePlayIdleState());
					}
				}
				else
				{
					DelayFrameUpdate(0.5);
				}
			}

			/// <summary>
			/// An empty purchase list goes straight to idle without installing ClearPurchases.
			/// </summary>
			private void QuerySuccessHandler(List<GooglePurchase> purchases, List<GoogleSkuInfo> products)
			{
				if (purchases.Count > 0)
				{
					_purchases = purchases;
					SetFrameUpdateHandler(ClearPurchases);
				}
				else
				{
					SwapState(new GooglePlayIdleState());
				}
			}

			private void QueryFailedHandler(string obj)
			{
				LgBaseClass.LogError("Unable to query our inventory: " + obj);
				SwapState(new GooglePlayIdleState());
			}

			private void ConsumeSuccessHandler(GooglePurchase obj)
			{
				_index++;
				_continue = true;
			}

			/// <summary>
			/// A failed consume still advances to the next purchase, so one bad item cannot stall
			/// the loop.
			/// </summary>
			private void ConsumeFailedHandler(string obj)
			{
				LgBaseClass.LogError("Unable to consume purchase; error - " + obj);
				_index++;
				_continue = true;
			}

			protected override void ExitState()
			{
				base.ExitState();
				GoogleIABManager.queryInventoryFailedEvent -= QueryFailedHandler;
				GoogleIABManager.queryInventorySucceededEvent -= QuerySuccessHandler;
				GoogleIABManager.consumePurchaseFailedEvent -= ConsumeFailedHandler;
				GoogleIABManager.consumePurchaseSucceededEvent -= ConsumeSuccessHandler;
			}
		}

		private class GooglePlayIdleState : IdleState
		{
			protected override void EnterState()
			{
				base.EnterState();
				base.SetFrameUpdateHandler(CheckForPurchase);
				DelayFrameUpdate(3.0);
				BbhFsmMessages.Purchase.InitComplete message = LgJsonNode.Create<BbhFsmMessages.Purchase.InitComplete>(LgJsonNode.Permissions.READ | LgJsonNode.Permissions.WRITE);
				base.BroadcastMessage(message);
			}

			private void CheckForPurchase()
			{
				if (base.parentFsm._queuedPurchases.Count > 0)
				{
					PurchaseInfo purchaseInfo = base.parentFsm._queuedPurchases.Dequeue();
					LgBaseClass.LogError("Found purchase to make: " + purchaseInfo.ProductId);
					SwapState(new GooglePlayPurchaseState(purchaseInfo));
				}
				else
				{
					DelayFrameUpdate();
				}
			}
		}

		private class GooglePlayPurchaseState : IdleState
		{
			private PurchaseInfo _purchaseInfo;

			private BbhFsmMessages.Purchase.PurchaseComplete _msg;

			public GooglePlayPurchaseState(PurchaseInfo purchaseInfo)
			{
				_purchaseInfo = purchaseInfo;
			}

			protected override void EnterState()
			{
				base.EnterState();
				// With billing unsupported, nothing is sent to Google. UnsupportedPurchase runs on
				// the next frame to broadcast a failure and return to idle.
				if (!base.parentFsm._purchaseEnabled)
				{
					DelayFrameUpdate();
					SetFrameUpdateHandler(UnsupportedPurchase);
					return;
				}
				GoogleIABManager.purchaseFailedEvent += PurchaseFailedHandler;
				GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += PurchaseVerifyHandler;
				LgJsonDictionary lgJsonDictionary = LgJsonNode.Create<LgJsonDictionary>(LgJsonNode.Permissions.READ | LgJsonNode.Permissions.WRITE);
				// The payload sent with the purchase is a serialized dictionary holding the server
				// user id.
				lgJsonDictionary.SetValue("uid", Bbh.Server.UserId);
				LgBaseClass.LogError("Making purchase for product: " + _purchaseInfo.ProductId.ToLower());
				// The product id is lower-cased here. GooglePlayVerifyState consumes the same
				// lower-cased id.
				Prime31.GoogleIAB.purchaseProduct(_purchaseInfo.ProductId.ToLower(), lgJsonDictionary.Serialize());
			}

			private void UnsupportedPurchase()
			{
				BbhFsmMessages.Purchase.PurchaseComplete message = BbhFsmMessages.Purchase.PurchaseComplete.Create(false, "Purchases are currently not supported. Please restart application and try again.");
				base.BroadcastMessage(message);
				SwapState(new GooglePlayIdleState());
			}

			/// <summary>
			/// The raw purchase data and signature pass to the verify state. Nothing is broadcast
			/// yet, because the flow continues there.
			/// </summary>
			private void PurchaseVerifyHandler(string purchaseData, string signature)
			{
				SwapState(new GooglePlayVerifyState(purchaseData, signature, _purchaseInfo));
			}

			private void PurchaseFailedHandler(string error, int arg2)
			{
				LgBaseClass.LogError("Got back error on purchase: " + error);
				// The failure message is stored and broadcast from ExitState as this state is
				// left.
				_msg = BbhFsmMessages.Purchase.PurchaseComplete.Create(false, error);
				SwapState(new GooglePlayIdleState());
			}

			protected override void ExitState()
			{
				base.ExitState();
				// _msg is set only by PurchaseFailedHandler. The unsupported path broadcasts
				// directly, and the verify path leaves it null.
				if (_msg != null)
				{
					base.BroadcastMessage(_msg);
				}
				GoogleIABManager.purchaseFailedEvent -= PurchaseFailedHandler;
				GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= PurchaseVerifyHandler;
			}
		}

		/// <summary>
		/// Starts server verification and consumption together, then waits until both have reported
		/// back.
		/// </summary>
		private class GooglePlayVerifyState : IdleState
		{
			private string _data;

			private string _sig;

			private bool _verifyDone;

			private bool _consumeDone;

			private PurchaseInfo _info;

			public GooglePlayVerifyState(string purchaseData, string signature, PurchaseInfo purchaseInfo)
			{
				_data = purchaseData;
				_sig = signature;
				_info = purchaseInfo;
			}

			protected override void EnterState()
			{
				base.EnterState();
				AddMessageHandler<PlayPurchaseVerified>(VerifyHandler);
				Bbh.Server.VerifyGooglePlayPurchase(_sig, _data);
				GoogleIABManager.consumePurchaseFailedEvent += ConsumeFailedHandler;
				GoogleIABManager.consumePurchaseSucceededEvent += ConsumeSuccessHandler;
				Prime31.GoogleIAB.consumeProduct(_info.ProductId.ToLower());
				SetFrameUpdateHandler(WaitForOk);
				// WaitForOk first runs after 3 seconds. It swaps only once both flags are set.
				DelayFrameUpdate(3.0);
			}

			private void WaitForOk()
			{
				if (_verifyDone && _consumeDone)
				{
					SwapState(new GooglePlayFinalConfirmState(_info));
				}
			}

			private void ConsumeSuccessHandler(GooglePurchase obj)
			{
				LgBaseClass.LogError("successful consume");
				_consumeDone = true;
			}

			private void ConsumeFailedHandler(string obj)
			{
				LgBaseClass.LogError("Unable to consume the purchase with error " + obj);
				// A failed consume still counts as done, so the final confirmation step is
				// reached.
				_consumeDone = true;
			}

			private void VerifyHandler(PlayPurchaseVerified obj)
			{
				_verifyDone = true;
			}

			protected override void ExitState()
			{
				base.ExitState();
				GoogleIABManager.consumePurchaseFailedEvent -= ConsumeFailedHandler;
				GoogleIABManager.consumePurchaseSucceededEvent -= ConsumeSuccessHandler;
			}
		}

		/// <summary>
		/// Waits on the server-side transaction check, first after 3 seconds and then every 2
		/// seconds.
		/// </summary>
		private class GooglePlayFinalConfirmState : IdleState
		{
			private ServerConfirmationHelper _helper;

			private PurchaseInfo _info;

			private BbhFsmMessages.Purchase.PurchaseComplete _msg;

			public GooglePlayFinalConfirmState(PurchaseInfo purchase)
			{
				_info = purchase;
			}

			protected override void EnterState()
			{
				base.EnterState();
				_helper = new ServerConfirmationHelper(_info.ProductId);
				SetFrameUpdateHandler(WaitForOk);
				DelayFrameUpdate(3.0);
			}

			private void WaitForOk()
			{
				if (_helper.IsFinished)
				{
					// The result is stored and broadcast from ExitState, after the helper is
					// destroyed.
					_msg = (_helper.IsSuccess ? BbhFsmMessages.Purchase.PurchaseComplete.Create(true, string.Empty) : BbhFsmMessages.Purchase.PurchaseComplete.Create(false, "Unable to communicate with server."));
					SwapState(new GooglePlayIdleState());
				}
				else
				{
					DelayFrameUpdate(2.0);
				}
			}

			protected override void ExitState()
			{
				base.ExitState();
				if (_helper != null)
				{
					_helper.DestroySafe();
				}
				if (_msg != null)
				{
					base.BroadcastMessage(_msg);
				}
			}
		}

		/// <summary>
		/// A separate state machine whose server requests carry its InstanceId. Callers poll
		/// IsFinished and IsSuccess, which are set together just before it swaps to no state.
		/// </summary>
		private class ServerConfirmationHelper : LgFsm
		{
			private string _productId;

			public bool IsFinished { get; private set; }

			public bool IsSuccess { get; private set; }

			public ServerConfirmationHelper(string prodId)
			{
				LgBaseClass.LogError("Will verify product: " + prodId);
				_productId = prodId;
				IsFinished = false;
				IsSuccess = false;
				SwapState(new GetServerConfirmationState());
			}

			private class BaseState : LgFsmState<ServerConfirmationHelper>
			{
			}

			private class GetServerConfirmationState : BaseState
			{
				private ushort _attempts;

				private string _currencyName;

				protected override void EnterState()
				{
					base.EnterState();
					AddMessageHandler<TransactionResponse>(TransactionHandler);
					SetFrameUpdateHandler(RequestTransactions);
					DelayFrameUpdate();
					// The store item's lower-cased currency name chooses which transactions are
					// requested: "cash" or "jugs".
					StoreData.StoreInfo itemById = StoreData.GetItemById(parentFsm._productId);
					_currencyName = itemById.CurrencyName.ToLower();
				}

				private void TransactionHandler(TransactionResponse obj)
				{
					// A server error or a missing match triggers another request after 3 seconds
					// while _attempts is below 3. Starting from 0, that allows 4 requests before
					// the helper fails.
					if (!string.IsNullOrEmpty(obj.ErrorMessage))
					{
						if (_attempts < 3)
						{
							_attempts++;
							SetFrameUpdateHandler(RequestTransactions);
							DelayFrameUpdate(3.0);
							return;
						}
						base.parentFsm.IsSuccess = false;
						base.parentFsm.IsFinished = true;
						SwapState(null);
						return;
					}
					bool flag = false;
					string prevSigned = string.Empty;
					for (int i = 0; i < obj.Transactions.Count; i++)
					{
						// Matching ignores case, so a stored "Gems" matches "gems". Only the first
						// match's Id is kept.
						if (parentFsm._productId.Equals(obj.Transactions[i].Data.GetValue("productId", string.Empty), StringComparison.InvariantCultureIgnoreCase))
						{
							flag = true;
							prevSigned = obj.Transactions[i].Id;
							break;
						}
					}
					if (flag)
					{
						SwapState(new SynchCurrencyState(prevSigned, _currencyName));
					}
					else if (_attempts < 3)
					{
						_attempts++;
						SetFrameUpdateHandler(RequestTransactions);
						DelayFrameUpdate(3.0);
					}
					else
					{
						base.parentFsm.IsSuccess = false;
						base.parentFsm.IsFinished = true;
						SwapState(null);
					}
				}

				private void RequestTransactions()
				{
					if (_currencyName.Equals("cash"))
					{
						Bbh.Server.CashGetTransactions(parentFsm.InstanceId);
					}
					else if (_currencyName.Equals("jugs"))
					{
						Bbh.Server.JugsGetTransactions(parentFsm.InstanceId);
					}
					else
					{
						LgBaseClass.DebugAssert(false, "Unhandled currency name: " + _currencyName);
					}
					// Clearing the handler makes each request one-shot. The next request is
					// scheduled only from TransactionHandler.
					SetFrameUpdateHandler(null);
				}
			}

			private class SynchCurrencyState : BaseState
			{
				private string _type;

				private LgJsonArray<string> _ids;

				/// <summary>
				/// The single transaction id is wrapped in an array because the mark calls take a
				/// list of ids.
				/// </summary>
				public SynchCurrencyState(string purchasid, string currencyType)
				{
					_ids = LgJsonNode.Create<LgJsonArray<string>>(LgJsonNode.Permissions.READ | LgJsonNode.Permissions.WRITE);
					_ids.Add(purchasid, -1);
					_type = currencyType;
				}

				protected override void EnterState()
				{
					base.EnterState();
					AddMessageHandler<CurrencySynchedResponse>(SynchHandler);
					AddMessageHandler<MarkTransactionResponse>(MarkHandler);
					if (_type.Equals("cash"))
					{
						Bbh.Server.MarkCashTransactions(parentFsm.InstanceId, _ids);
					}
					else if (_type.Equals("jugs"))
					{
						Bbh.Server.MarkJugsTransactions(parentFsm.InstanceId, _ids);
					}
					else
					{
						LgBaseClass.DebugAssert(false, "Unknown type of currency: " + _type);
					}
				}

				private void MarkHandler(MarkTransactionResponse obj)
				{
					// A mark error resends the same ids at once, with no attempt count. Success
					// triggers a currency sync, whose response ends the helper successfully.
					if (!string.IsNullOrEmpty(obj.ErrorMessage))
					{
						LgBaseClass.LogError("Error marking transactions: " + obj.ErrorMessage);
						if (_type.Equals("cash"))
						{
							Bbh.Server.MarkCashTransactions(parentFsm.InstanceId, _ids);
						}
						else
						{
							Bbh.Server.MarkJugsTransactions(parentFsm.InstanceId, _ids);
						}
					}
					else
					{
						Bbh.Server.SynchCurrencies();
					}
				}

				private void SynchHandler(CurrencySynchedResponse obj)
				{
					base.parentFsm.IsFinished = true;
					base.parentFsm.IsSuccess = true;
					SwapState(null);
				}
			}
		}
	}
}
