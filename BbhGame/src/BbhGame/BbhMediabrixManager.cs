/*
 * Registers a single Mediabrix ad manager with the core and turns browser-side ad events into game
 * messages. The JavaScript constants define page callbacks and tag settings. These callbacks
 * report results as JSON whose "type" field is "adNote" or "adVerification". CallbackFsm receives
 * those results as webplayer RequestComplete messages and builds a ClosedAd or CanShowAdsChanged
 * message for the game. It also updates the HasAdToShow flag on the static instance. Each built
 * message waits in a single slot until a periodic frame check broadcasts it.
 */
using static BbhGame.BbhFsmMessages;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmMessages.WebplayerManagerMessages;
using BelviMex.WebplayerManager;
using UnityEngine;
using BelviMex;
using static BbhGame.BbhFsmMessages.Mediabrix;

namespace BbhGame
{
	public abstract class IBbhMediabrixManager : LgCoreManagerFsm
	{
		private static BbhMediabrixManagerImpl _impl;

		public static void Load()
		{
			// The webplayer manager, whose RequestComplete messages CallbackFsm listens for, is
			// loaded before this manager registers.
			ILgWebplayerManager.Load();
			
			// Repeated Load calls register at most one instance, because a second call finds the
			// manager already present.
			if(LgCoreLoader.GetCore().TryGetManager<IBbhMediabrixManager>() == null)
			{
				_impl = new BbhMediabrixManagerImpl();
				LgCoreLoader.GetCore().RegisterManager(_impl);
			}
		}
		
		/// <summary>
		/// Returns the instance created by Load, and is null until Load has created one; JSHandler
		/// reaches the ad flag through it.
		/// </summary>
		internal static BbhMediabrixManagerImpl BbhMediabrixImpl
		{
			get { return _impl; }
		}

		public abstract void Initialize();
		public abstract void ShowRallyAd();
		public abstract void ShowReachAd();
		public abstract void CheckForRescueAd();
		public abstract void ShowRescueAd();
		public abstract bool HasAdToShow { get; }
		
	}
	
	internal class BbhMediabrixManagerImpl : IBbhMediabrixManager
	{
		/// <summary>
		/// Defines the page callbacks. LgMBAdClosed sends an "adNote" with mbReward, adClosed true
		/// and, when given a truthy argument, blocked true. LgMBAdVerified sends "adVerification"
		/// with adsToShow false only when its argument equals zero. LgMBRewardConfirmation sets
		/// mb_reward, which LgMBAdClosed reads and then resets. The script finally inserts the ad
		/// SDK script tag asynchronously.
		/// </summary>
		private const string MEDIABRIX_EXTJS =
@"function LgMBRewardConfirmation(e){e?mb_reward=!0:mb_reward=!1}function LgMBAdClosed(e){var n={mbReward:mb_reward,type:'adNote',adClosed:!0};e&&(n.blocked=!0),LgSendMessageToCore(JSON.stringify(n),mb_reqid),$('#unityBox').css({width:'85%'}),mb_reward=false}function LgMBAdVerified(e){0==e?LgSendMessageToCore(JSON.stringify({type:'adVerification',adsToShow:!1}),mb_reqid):LgSendMessageToCore(JSON.stringify({type:'adVerification',adsToShow:!0}),mb_reqid)}function LgMBCheckForBlock(){var e=document.getElementById('mb_canvas');if(!e)if(e=document.getElementById('mb_temp_div_0')){var t=e.getAttribute('style');t.indexOf('100%')<0&&LgMBAdClosed()}else if(e=document.getElementById('mb_temp_div')){var t=e.getAttribute('style');t.indexOf('100%')<0&&LgMBAdClosed()}else LgMBAdClosed(!1)}!function(e,n){var o=e.createElement(n),t=e.getElementsByTagName(n)[0];o.async=!0,o.src='https://cdn.mediabrix.com/o38/mediabrix.js',t.parentNode.insertBefore(o,t)}(document,'script');";
		private const string RALLY_TAG =
@"var rallyVars={version:'2.0',adUnit:'YOUR_MEDIABRIX_RALLY_AD_UNIT',top:'140',loadingText:'Loading...',adInstance:'ExampleStudio',gameName:'BigBuckHunter',adClosed:'LgMBAdClosed',adVerification:'LgMBAdVerified'};";
		private const string REACH_TAG =
@"var reachVars={version:'2.0',adUnit:'YOUR_MEDIABRIX_REACH_AD_UNIT',top:'140',loadingText:'Loading...',adInstance:'ExampleStudio',gameName:'BigBuckHunter',adClosed:'LgMBAdClosed',adVerification:'LgMBAdVerified'};";
		/// <summary>
		/// Unlike the other two tags, this one declares mb_reward and names LgMBRewardConfirmation
		/// as the reward callback.
		/// </summary>
		private const string RESCUE_TAG =
@"var mb_reward=false;var rescueVars={'adUnit':'YOUR_MEDIABRIX_RESCUE_AD_UNIT','adInstance':'ExamplePublisher','adVerification':'LgMBAdVerified','rewardText':'Hunt Bonus','rewardIcon':'https://files.example/Images/Logo_Small.png','gameName':'bigbuckhunter','rescueTitle':'Hunt Bonus Ad','rescueText':'Watch For A Hunt Bonus','enticeText':'Watch For A Hunt Bonus','optinbuttonText':'Watch For A Hunt Bonus','rewardConfirmation':'LgMBRewardConfirmation','adClosed':'LgMBAdClosed','useMBbutton':'false','wrapperColorRescue':'green','version':'2.0'}";
		
		/// <summary>
		/// Writes into rallyVars and reachVars, so RALLY_TAG and REACH_TAG must already have run on
		/// the page; hostedBaseUrlGl is used only when hostedBaseUrlPlayer is an empty string.
		/// </summary>
		private const string TAG_PSF =
@"(function(){if (hostedBaseUrlPlayer != '') { rallyVars['psf'] = hostedBaseUrlPlayer + '/mediabrix.html'; reachVars['psf'] = hostedBaseUrlPlayer + '/mediabrix.html'; } else { rallyVars['psf'] = hostedBaseUrlGl + '/mediabrix.html'; reachVars['psf'] = hostedBaseUrlGl + '/mediabrix.html'; }}());";
		
		/// <summary>
		/// Calls LgMBAdVerified(false) when the page global HasAdBlocker is truthy, which reaches
		/// JSHandler as adVerification with adsToShow false; the callback must already be defined
		/// by MEDIABRIX_EXTJS.
		/// </summary>
		private const string CHECK_ADBLOCK =
@"!function(){HasAdBlocker&&LgMBAdVerified(!1)}();";
		
		private bool _isInited;
		private CallbackFsm _fsm;
		/// <summary>
		/// Stays false until JSHandler receives an adVerification result.
		/// </summary>
		private bool _hasAdToShow;
		
		
		#region Public Functions
		
		public override void Initialize()
		{
		}
		
		/// <summary>
		/// When not initialised, each Show and Check method logs an error and returns without doing
		/// anything else.
		/// </summary>
		public override void ShowRallyAd()
		{
			if(!_isInited)
			{
				LogError("Can not call mediabrix ads without initializing mediabrix first!");
				return;
			}
		}

		public override void ShowReachAd()
		{
			if(!_isInited)
			{
				LogError("Can not call mediabrix ads without initializing mediabrix first!");
				return;
			}
		}
		
		public override void CheckForRescueAd()
		{
			if(!_isInited)
			{
				LogError("Con not call mediabrix ads without initializing mediabrix first!");
				return;
			}
		}
		
		public override void ShowRescueAd()
		{
			if(!_isInited)
			{
				LogError("Con not call mediabrix ads without initializing mediabrix first!");
				return;
			}
		}
		
		public override bool HasAdToShow
		{
			get { return _hasAdToShow; }
		}
		
		/// <summary>
		/// Called by CallbackFsm.JSHandler to record the latest ad availability result.
		/// </summary>
		internal void AdsToShow(bool hasAds)
		{
			_hasAdToShow = hasAds;
		}
		
		
		#endregion
		
		#region MessageHandlers
		
		public class CallbackFsm : LgFsm
		{
			/// <summary>
			/// Parses a JSON string; CanShowAds reads "canShowAds" and returns false when the key
			/// is absent.
			/// </summary>
			public class SuperSonicResponse : LgJsonDictionary
			{
				public bool CanShowAds { get { return GetValue<bool>("canShowAds", false); } }

				public static SuperSonicResponse FromString(string message)
				{
					var msg = LgJsonNode.CreateFromJsonString<SuperSonicResponse>(message, LgJsonNode.Permissions.SubFieldWriteAccess);
					return msg;
				}
			}

			
			/// <summary>
			/// A single pending slot: if two results arrive between frame checks, only the later
			/// one is broadcast.
			/// </summary>
			BbhFsmMessages.Mediabrix.MediabrixMessage _msg;
			public bool canShowAds;
			public CallbackFsm()
			{
				_msg = null;
				SwapState(new OnlyState());
			}
			
			public class BaseState : LgFsmState<CallbackFsm>
			{
			}
			
			public class OnlyState : BaseState
			{
				protected override void EnterState ( )
				{
					base.EnterState();
					AddMessageHandler<BelviMex.LgFsmMessages.WebplayerManagerMessages.RequestComplete>(JSHandler, false);
					this.SetFrameUpdateHandler(CheckForMessage);
					// The first check runs five frames after entering; CheckForMessage then
					// repeats every three frames.
					DelayFrameUpdate(5);
					
					// run this to check if the browser has an ad blocker running
					UnityEngine.Application.ExternalEval(CHECK_ADBLOCK);
				}
				
				private void CheckForMessage()
				{
					if(parentFsm._msg != null)
					{
						BroadcastMessage(parentFsm._msg);
						// Clearing the slot after the broadcast stops the same message being sent
						// again on the next check.
						parentFsm._msg = null;
					}
					
					DelayFrameUpdate(3);
				}
				
				void JSHandler ( RequestComplete obj )
				{
					var node = LgJsonNode.CreateFromJsonString<LgJsonDictionary>(obj.Result, LgJsonNode.Permissions.ReadAndWrite);
					LogError("received message: " + node.Serialize());
					// A missing "type" reads as an empty string and falls to the default branch,
					// which logs a warning.
					switch(node.GetValue<string>("type", string.Empty))
					{
						case "adNote":
							LogError("adnote message: " + node.Serialize());
							ClosedAd msg = LgJsonNode.Create<ClosedAd>();
							
							// An adNote without adClosed true builds a ClosedAd but never stores
							// it, so nothing is broadcast.
							if(node.GetValue<bool>("adClosed", false))
							{
								if(node.GetValue<bool>("blocked", false))
								{
									msg.Blocked = true;
									
									// A blocked close also marks ads as unavailable, so
									// HasAdToShow becomes false.
									IBbhMediabrixManager.BbhMediabrixImpl.AdsToShow(false);
								}
								
								if(node.GetValue<bool>("mbReward", false))
								{
									msg.MediabrixReward = true;
								}
								
								parentFsm._msg = msg;
							}
							break;
							
						case "adVerification":
							// A missing adsToShow defaults to true, so a bare adVerification
							// result counts as ads available.
							if(!node.GetValue<bool>("adsToShow", true))
							{
								CanShowAdsChanged adsMsg = LgJsonNode.Create<CanShowAdsChanged>();
								adsMsg.CanShowAds = false;
								parentFsm._msg = adsMsg;
								
								IBbhMediabrixManager.BbhMediabrixImpl.AdsToShow(false);
							}
							else
							{
								CanShowAdsChanged adsMsg = LgJsonNode.Create<CanShowAdsChanged>();
								adsMsg.CanShowAds = true;
								parentFsm._msg = adsMsg;
								
								IBbhMediabrixManager.BbhMediabrixImpl.AdsToShow(true);
							}
							break;
							
						default:
							LogWarning("Unknown message: " + obj.Serialize());
							break;
					}
				}
			}
		}
		#endregion
	}
}
