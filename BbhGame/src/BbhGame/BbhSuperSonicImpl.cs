/*
 * Bridges ads shown by page JavaScript to the game's messages and audio. CallbackFsm sits in a
 * single state that listens for webplayer request-complete messages and parses each result as
 * JSON. A set "closedAd" flag re-enables audio and broadcasts ClosedAd. Otherwise the "canShowAds"
 * flag is stored and broadcast as CanShowAdsChanged. ShowVideoAd and CloseVideoAd call page
 * functions by name through Application.ExternalCall, and both assert on the base class's init
 * flag.
 */
using UnityEngine;
using BelviMex;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmMessages;
using static BbhGame.BbhFsmMessages.Supersonic;

namespace   BbhGame
{
	internal class BbhSuperSonicImpl : IBbhSupersonicManager
	{

		public class CallbackFsm : LgFsm
		{
			
			public class SuperSonicResponse : LgJsonDictionary
			{
				public SuperSonicResponse(){}
				
				public bool CanShowAds
				{
					get
					{
						
						// A response without the key reads as false.
						return GetValue<bool>("canShowAds", false);
					}
				}
				
				
				public static SuperSonicResponse FromString(string message)
				{
					SuperSonicResponse obj = (SuperSonicResponse)LgJsonNode.CreateFromJsonString<SuperSonicResponse>(message, LgJsonNode.Permissions.Read, true);
					
					return obj;
				}
			}
			
			internal class BaseState : LgFsmState<CallbackFsm>
			{
				
			}
			
			
			internal class OnlyState : BaseState
			{
				
			    protected override void EnterState()
			    {
			        base.EnterState();

			        AddMessageHandler<LgFsmMessages.WebplayerManagerMessages.RequestComplete>(JSHandler);
			    }
				
				
				private void JSHandler(WebplayerManagerMessages.RequestComplete obj)
				{
					// Parsed with Strict permissions, unlike FromString above, which uses Read.
					LgJsonDictionary dict = (LgJsonDictionary)LgJsonNode.CreateFromJsonString<LgJsonDictionary>(obj.Result, LgJsonNode.Permissions.Strict, true);

					// A missing "closedAd" key counts as false, so any message without it goes to
					// the canShowAds branch.
					bool closed = dict.GetValue<bool>("closedAd",false);
					
					if(closed)
					{
						ClosedAd msg = LgJsonNode.Create<ClosedAd>(LgJsonNode.Permissions.Read);
						
						// Audio is restored before the broadcast, so listeners of ClosedAd already
						// have audio back. This undoes HandleAudioListenerGoingIntoTheBackground
						// in ShowVideoAd.
						Bbh.AudioListenerFsm.EnableAudioListenerFromBackground();
						
						BroadcastMessage(msg);
					}
					else
					{
						// Stored on the parent FSM so the manager's CanShowAds property can read
						// it later. The same key is read again for the message, so both get the
						// same value, false if absent.
						this.parentFsm.canShowAds = dict.GetValue<bool>("canShowAds",false);
						
						CanShowAdsChanged msg = LgJsonNode.Create<CanShowAdsChanged>(LgJsonNode.Permissions.Read);
						 
						msg.CanShowAds = dict.GetValue<bool>("canShowAds",false);
						
						BroadcastMessage(msg);
					}
				}
			}
			
			public bool canShowAds;
			
			public CallbackFsm()
			{
				// Entering OnlyState in the constructor registers the JS handler as soon as the
				// FSM exists.
				SwapState(new OnlyState());
			}
		}
		
		private const string SSA_JSCODE = "function BrandConnectReadyEvent(e){canShowAds=!(!e||e.length<1),LgSendMessageToCore(JSON.stringify({canShowAds:canShowAds}),reqid)}function BrandConnectDoneEvent(){canShowAds=!1,LgSendMessageToCore(JSON.stringify({canShowAds:canShowAds}),reqid)}function LgSSOpenAds(){LgSendMessageToCore('pressed','adOn'),$('#unityBox').css({width:0}),SSA_CORE.BrandConnect.engage();var e=document.getElementById('ssaInterstitialClose');null!=e&&e.addEventListener('click',LgSSCloseAds,!1),closeTimeout=setInterval(LgCheckBuffer,5e3)}function LgSSCloseAds(){$('#unityBox').css({width:'85%'}),LgSendMessageToCore(JSON.stringify({closedAd:!0}),reqid),LgSendMessageToCore('pressed','adOff'),clearInterval(closeTimeout)}function LgCheckBuffer(){var e=$('#ssaBrandConnectInterstitial').children().size();2>e&&(timeoutBuffer=setTimeout(LgCheckAdElements,5e3),clearInterval(closeTimeout))}function LgCheckAdElements(){var e=$('#ssaBrandConnectInterstitial').children().size();2>e?LgSSCloseAds():timeoutBuffer&&(timeoutBuffer=null,closeTimeout=setInterval(LgCheckBuffer,5e3))}var closeTimeout,timeoutBuffer=null;";
		
		private const string SS_INIT = "(function(d,t){ var g = d.createElement(t), s = d.getElementsByTagName(t)[0]; g.async = true; g.src = ('https:' != location.protocol ? 'http://jsd.supersonicads.com' : 'https://supersonicads-a.akamaihd.net') + '/inlineDelivery/delivery.min.gz.js'; s.parentNode.insertBefore(g,s);}(document,'script'));";
		

		private CallbackFsm _fsm;
		
		public override bool CanShowAds
		{
			get
			{
				// With no FSM there is no callback state to ask, so ads are reported as
				// unavailable.
				if(_fsm == null)
				{
					return false;
				}
				
				return _fsm.canShowAds;
			}
		}
		
		public BbhSuperSonicImpl()
		{}
		
		public override void Init()
		{
			
		}
		
		public override void ShowVideoAd()
		{
			LgBaseClass.DebugAssert(this._isInited, "Must initialize before attempting to show ads");

			Bbh.Metrics.TrackEvent("ShowingVideoAdd");
			
			// Audio is moved to the background before the ad opens. It is only brought back when a
			// closedAd callback reaches JSHandler.
			BbhGame.Bbh.AudioListenerFsm.HandleAudioListenerGoingIntoTheBackground();
			
			Application.ExternalCall("LgSSOpenAds");
		}
		
		public override void CloseVideoAd()
		{
			LgBaseClass.DebugAssert(this._isInited, "Must initialize before attempting to close ads");

			Bbh.Metrics.TrackEvent("ClosingVideoAdd");
			// Unlike ShowVideoAd, this does not touch audio; audio is restored only through the
			// closedAd callback path.
			Application.ExternalCall("LgSSCloseAds");
		}
	}
}
