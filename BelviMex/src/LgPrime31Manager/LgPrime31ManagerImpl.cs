/*
 * Gives the core framework one manager for native Android features reached through Prime31's
 * EtceteraAndroid plugin: the store review page, alerts, local notifications and opening URLs.
 * ILgPrime31Manager declares the calls, and its static Load creates a single LgPrime31ManagerImpl,
 * registers it with the core, and then subscribes it to the static events of LgPrime31Receiver.
 * Creating the instance first runs the static constructor, which loads the receiver, so the
 * receiver is loaded before any subscription is made. Most receiver callbacks are only logged with
 * their payload. The cache, finish and reward handlers near the end turn plugin results into
 * LgPrime31ManagerMessages broadcasts for other listeners.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BelviMex;
using BelviMex.CoreClasses;

namespace LgPrime31Manager
{
	public abstract class ILgPrime31Manager : LgCoreManagerFsm
	{
		/// <summary>
		/// Assigned only by Load and only when the core has no ILgPrime31Manager yet, so it holds
		/// the single instance that Load created and subscribed.
		/// </summary>
		private static LgPrime31ManagerImpl Prime31Manager;

		public abstract void InitChartboost(string androidAppId, string androidAppSignature, string iosAppId, string iosAppSignature, 
		                                    bool shouldRequestInterstitialsInFirstSession = true);

		public abstract void RegisterChartboostListeners();
		public abstract void UnregisterChartboostListeners();

		public abstract void CacheInterstitial(string location);
		public abstract bool HasCachedInterstitial(string location);
		public abstract void ShowInterstitial(string location);
		
		public abstract void CacheMoreApps(string location);
		public abstract bool HasCachedMoreApps(string location);
		public abstract void ShowMoreApps(string location);
		
		public abstract void CacheRewardedVideo(string location);
		public abstract bool HasCachedRewardedVideo(string location);
		public abstract void ShowRewardedVideo(string location);
		
		public abstract void OpenReviewPage(string identifier, string title, string description, bool bIsAmazon);
		
		public abstract void OpenUrl(string url);

		public abstract void RegisterDeviceForNotification ();

		public abstract void ShowToastMessage(string toastTitle , string toastMessage);

		public abstract void RegisterLocalNotification(string fbId, string title, string subtitle, long secondsFromNow, string tickerText);
		public abstract void CancelAllLocalNotifications();

		public abstract void RegisterListeners();
		public abstract void UnregisterListeners();

		/// <summary>
		/// Repeated calls are harmless: the core lookup stops a second instance from being created
		/// and stops RegisterListeners from running again. A second run would subscribe each
		/// handler twice, so every event would be logged twice.
		/// </summary>
		public static void Load()
		{
			// TryGetManager returns null only when no manager of this type is registered. That
			// makes the core's registry, not the static field, the record of whether loading
			// already happened.
			if(LgCoreLoader.GetCore().TryGetManager<ILgPrime31Manager>() == null)
			{
				Prime31Manager = new LgPrime31ManagerImpl();
				// The instance is registered before it subscribes, so it is already known to the
				// core when the first receiver event can reach it.
				LgCoreLoader.GetCore().RegisterManager(Prime31Manager);
				
				Prime31Manager.RegisterListeners();
			}
		}
	}

	public class LgPrime31ManagerImpl : ILgPrime31Manager
	{
		private Queue<LgFsmState<LgPrime31ManagerImpl>> _queuedStates;
		private bool _isInit;
		private bool _isSilent;
		private bool _bLoginSuccess;

		public LgPrime31ManagerImpl()
		{
		
		}

		/// <summary>
		/// C# runs a static constructor once, before the first instance is created. Because of
		/// that, LgPrime31Receiver.Load has run by the time Load calls RegisterListeners on the new
		/// object.
		/// </summary>
		static LgPrime31ManagerImpl()
		{
			LgPrime31Receiver.Load();
		}

		/// <summary>
		/// The ad setup, cache and show overrides below have empty bodies, so calling them has no
		/// effect on this implementation.
		/// </summary>
		public override void InitChartboost(string androidAppId, string androidAppSignature, string iosAppId, string iosAppSignature, 
		                                    bool shouldRequestInterstitialsInFirstSession = true)
		{
		}

		public override void RegisterChartboostListeners()
		{
		}
		
		public override void UnregisterChartboostListeners()
		{
		}
		
		public override void CacheInterstitial(string location)
		{
		}
		
		public override void CacheMoreApps(string location)
		{
		}

		public override void CacheRewardedVideo(string location)
		{
		}
		
		/// <summary>
		/// Returns false for any location. The rewarded-video and more-apps queries below do the
		/// same, so a caller that checks before showing always sees nothing cached.
		/// </summary>
		public override bool HasCachedInterstitial(string location)
		{
			return false;
		}

		public override bool HasCachedRewardedVideo(string location)
		{
			return false;
		}
		
		public override bool HasCachedMoreApps(string location)
		{
			return false;
		}
		
		public override void ShowInterstitial(string location)
		{
		}
		
		public override void ShowMoreApps(string location)
		{
		}
		
		public override void ShowRewardedVideo(string location)
		{
		}
		
		/// <summary>
		/// Only isAmazon reaches the plugin. Identifier, title and description are accepted to
		/// match the base signature but do not change the call.
		/// </summary>
		public override void OpenReviewPage(string identifier, string title, string description, bool isAmazon)
		{
			Prime31.EtceteraAndroid.openReviewPageInPlayStore(isAmazon);
		}
		
		public override void OpenUrl(string url)
		{
			// Passes the URL unchanged to Unity, which hands it to the platform to open.
			Application.OpenURL(url);
		}

		/// <summary>
		/// Registration is not attempted here. The call only logs an error, so callers get no
		/// registration and no callback from this method.
		/// </summary>
		public override void RegisterDeviceForNotification ()
		{
			LgBaseClass.LogError("Not on ios platform. You can't call regestering device for notifications");
		}

		public override void ShowToastMessage(string toastTitle , string toastMessage)
		{
			// The third argument is the text of the alert's single button. When it is pressed,
			// alertButtonClickedEvent receives that text and logs it.
			Prime31.EtceteraAndroid.showAlert(toastTitle , toastMessage, "Restart");
		}

		/// <summary>
		/// fbId is not used. The other values go into the notification configuration, with
		/// secondsFromNow as the delay. For example, secondsFromNow = 3600 schedules the
		/// notification one hour after the call.
		/// </summary>
		public override void RegisterLocalNotification(string fbId, string title, string subtitle, long secondsFromNow, string tickerText)
		{		
			var aConfig = new Prime31.AndroidNotificationConfiguration( secondsFromNow, title, subtitle, tickerText );
			// Sound is switched off and vibration on, whatever the caller passes, for every
			// notification scheduled through this method.
			aConfig.sound = false;
			aConfig.vibrate = true;
			Prime31.EtceteraAndroid.scheduleNotification( aConfig );		
		}
		
		public override void CancelAllLocalNotifications()
		{
			// Clears every scheduled notification at once. No method here cancels a single
			// notification.
			Prime31.EtceteraAndroid.cancelAllNotifications();
		}

		/// <summary>
		/// Subscribes 21 handlers to LgPrime31Receiver's static events. Because the events are
		/// static, they hold a reference to this instance, and its handlers keep firing until
		/// UnregisterListeners runs. Calling this method twice adds each handler twice.
		/// </summary>
		public override void RegisterListeners ()
		{
			LgPrime31Receiver.alertButtonClickedEvent += alertButtonClickedEvent;
			LgPrime31Receiver.promptCancelledEvent += promptCancelledEvent;
			LgPrime31Receiver.alertCancelledEvent += alertCancelledEvent;
			LgPrime31Receiver.promptFinishedWithTextEvent += promptFinishedWithTextEvent;
			LgPrime31Receiver.twoFieldPromptFinishedWithTextEvent += twoFieldPromptFinishedWithTextEvent;
			LgPrime31Receiver.twoFieldPromptCancelledEvent += twoFieldPromptCancelledEvent;
			LgPrime31Receiver.webViewCancelledEvent += webViewCancelledEvent;
			LgPrime31Receiver.inlineWebViewJSCallbackEvent += inlineWebViewJSCallbackEvent;
			LgPrime31Receiver.albumChooserCancelledEvent += albumChooserCancelledEvent;
			LgPrime31Receiver.albumChooserSucceededEvent += albumChooserSucceededEvent;
			LgPrime31Receiver.photoChooserCancelledEvent += photoChooserCancelledEvent;
			LgPrime31Receiver.photoChooserSucceededEvent += photoChooserSucceededEvent;
			LgPrime31Receiver.videoRecordingCancelledEvent += videoRecordingCancelledEvent;
			LgPrime31Receiver.videoRecordingSucceededEvent += videoRecordingSucceededEvent;
			LgPrime31Receiver.ttsInitializedEvent += ttsInitializedEvent;
			LgPrime31Receiver.ttsFailedToInitializeEvent += ttsFailedToInitializeEvent;
			LgPrime31Receiver.askForReviewDontAskAgainEvent += askForReviewDontAskAgainEvent;
			LgPrime31Receiver.askForReviewRemindMeLaterEvent += askForReviewRemindMeLaterEvent;
			LgPrime31Receiver.askForReviewWillOpenMarketEvent += askForReviewWillOpenMarketEvent;
			LgPrime31Receiver.notificationReceivedEvent += notificationReceivedEvent;
			LgPrime31Receiver.contactsLoadedEvent += contactsLoadedEvent;
		}
		
		/// <summary>
		/// Must name the same handlers as RegisterListeners. A handler left out here stays
		/// subscribed and keeps logging after unregistering. Under default event accessors,
		/// removing a handler that was never added does nothing.
		/// </summary>
		public override void UnregisterListeners ()
		{
			LgPrime31Receiver.alertButtonClickedEvent -= alertButtonClickedEvent;
			LgPrime31Receiver.promptCancelledEvent -= promptCancelledEvent;
			LgPrime31Receiver.alertCancelledEvent -= alertCancelledEvent;
			LgPrime31Receiver.promptFinishedWithTextEvent -= promptFinishedWithTextEvent;
			LgPrime31Receiver.twoFieldPromptFinishedWithTextEvent -= twoFieldPromptFinishedWithTextEvent;
			LgPrime31Receiver.twoFieldPromptCancelledEvent -= twoFieldPromptCancelledEvent;
			LgPrime31Receiver.webViewCancelledEvent -= webViewCancelledEvent;
			LgPrime31Receiver.inlineWebViewJSCallbackEvent -= inlineWebViewJSCallbackEvent;
			LgPrime31Receiver.albumChooserCancelledEvent -= albumChooserCancelledEvent;
			LgPrime31Receiver.albumChooserSucceededEvent -= albumChooserSucceededEvent;
			LgPrime31Receiver.photoChooserCancelledEvent -= photoChooserCancelledEvent;
			LgPrime31Receiver.photoChooserSucceededEvent -= photoChooserSucceededEvent;
			LgPrime31Receiver.videoRecordingCancelledEvent -= videoRecordingCancelledEvent;
			LgPrime31Receiver.videoRecordingSucceededEvent -= videoRecordingSucceededEvent;
			LgPrime31Receiver.ttsInitializedEvent -= ttsInitializedEvent;
			LgPrime31Receiver.ttsFailedToInitializeEvent -= ttsFailedToInitializeEvent;
			LgPrime31Receiver.askForReviewDontAskAgainEvent -= askForReviewDontAskAgainEvent;
			LgPrime31Receiver.askForReviewRemindMeLaterEvent -= askForReviewRemindMeLaterEvent;
			LgPrime31Receiver.askForReviewWillOpenMarketEvent -= askForReviewWillOpenMarketEvent;
			LgPrime31Receiver.notificationReceivedEvent -= notificationReceivedEvent;
			LgPrime31Receiver.contactsLoadedEvent -= contactsLoadedEvent;
		}

		/// <summary>
		/// Each subscribed callback from here on writes its event name and any payload through
		/// LogError and takes no other action.
		/// </summary>
		private void alertButtonClickedEvent(string positiveButton)
		{
			LgBaseClass.LogError("alertButtonClickedEvent: " + positiveButton);
		}
		
		private void alertCancelledEvent()
		{
			LgBaseClass.LogError("alertCancelledEvent");
		}
		
		private void promptFinishedWithTextEvent(string param)
		{
			LgBaseClass.LogError("promptFinishedWithTextEvent: " + param);
		}
		
		private void promptCancelledEvent()
		{
			LgBaseClass.LogError("promptCancelledEvent");
		}
		
		private void twoFieldPromptFinishedWithTextEvent(string text1, string text2)
		{
			LgBaseClass.LogError("twoFieldPromptFinishedWithTextEvent: " + text1 + ", " + text2);
		}
		
		private void twoFieldPromptCancelledEvent()
		{
			LgBaseClass.LogError("twoFieldPromptCancelledEvent");
		}
		
		private void webViewCancelledEvent()
		{
			LgBaseClass.LogError("webViewCancelledEvent");
		}
		
		private void inlineWebViewJSCallbackEvent(string message)
		{
			LgBaseClass.LogError("inlineWebViewJSCallbackEvent: " + message);
		}
		
		private void albumChooserCancelledEvent()
		{
			LgBaseClass.LogError("albumChooserCancelledEvent");
		}
		
		private void photoChooserCancelledEvent()
		{
			LgBaseClass.LogError("photoChooserCancelledEvent" );
		}
		
		private void albumChooserSucceededEvent(string imagePath)
		{
			LgBaseClass.LogError("albumChooserSucceededEvent: " + imagePath );
			// Also asks the plugin for the size of the image at the returned path and logs the
			// result next to the path. The photo chooser handler below does the same.
			LgBaseClass.LogError("image size: " + Prime31.EtceteraAndroid.getImageSizeAtPath(imagePath));
		}
		
		private void photoChooserSucceededEvent(string imagePath)
		{
			LgBaseClass.LogError("photoChooserSucceededEvent: " + imagePath );
			LgBaseClass.LogError("image size: " + Prime31.EtceteraAndroid.getImageSizeAtPath(imagePath));
		}
		
		private void videoRecordingCancelledEvent()
		{
			LgBaseClass.LogError("videoRecordingCancelledEvent");
		}
		
		private void videoRecordingSucceededEvent(string path)
		{
			LgBaseClass.LogError("videoRecordingSucceededEvent: " + path);
		}
		
		private void ttsInitializedEvent()
		{
			LgBaseClass.LogError("ttsInitializedEvent");
		}
		
		private void ttsFailedToInitializeEvent()
		{
			LgBaseClass.LogError("ttsFailedToInitializeEvent");
		}
		
		private void askForReviewDontAskAgainEvent()
		{
			LgBaseClass.LogError("askForReviewDontAskAgainEvent");
		}
		
		private void askForReviewRemindMeLaterEvent()
		{
			LgBaseClass.LogError("askForReviewRemindMeLaterEvent");
		}
		
		private void askForReviewWillOpenMarketEvent()
		{
			LgBaseClass.LogError("askForReviewWillOpenMarketEvent");
		}
		
		private void notificationReceivedEvent(string extraData )
		{
			LgBaseClass.LogError("notificationReceivedEvent: " + extraData );
		}
		
		private void contactsLoadedEvent(List<Prime31.EtceteraAndroid.Contact> contacts)
		{
			LgBaseClass.LogError("contactsLoadedEvent");
			// Prime31.Utils.logObject writes out the whole contacts list rather than only a count.
			Prime31.Utils.logObject( contacts );
		}

		private void dismissingViewControllerEvent()
		{
			LgBaseClass.LogError("dismissingViewControllerEvent");
		}
		
		private void imagePickerCancelled()
		{
			LgBaseClass.LogError("imagePickerCancelled");
		}
		
		private void imagePickerChoseImage(string imagePath)
		{
			LgBaseClass.LogError("image picker chose image: " + imagePath);
		}
		
		private void saveImageToPhotoAlbumSucceededEvent()
		{
			LgBaseClass.LogError("saveImageToPhotoAlbumSucceededEvent");
		}
		
		private void saveImageToPhotoAlbumFailedEvent(string error)
		{
			LgBaseClass.LogError("saveImageToPhotoAlbumFailedEvent: " + error);
		}

		private void alertButtonClicked( string text )
		{
			LgBaseClass.LogError( "alert button clicked: " + text );
		}
		
		
		private void promptCancelled()
		{
			LgBaseClass.LogError( "promptCancelled" );
		}
		
		
		private void singleFieldPromptTextEntered( string text )
		{
			LgBaseClass.LogError( "field : " + text );
		}
		
		
		private void twoFieldPromptTextEntered( string textOne, string textTwo )
		{
			LgBaseClass.LogError( "field one: " + textOne + ", field two: " + textTwo );
		}
		
		
		private void remoteRegistrationSucceeded( string deviceToken )
		{
			LgBaseClass.LogError( "remoteRegistrationSucceeded" );		
		}
		
		
		private void remoteRegistrationFailed( string error )
		{
			LgBaseClass.LogError( "remoteRegistrationFailed : " + error );
		}
		
		
		private void pushIORegistrationCompletedEvent( string error )
		{
			// A null error means success. Any non-null string, even an empty one, goes to the
			// failure branch.
			if( error != null )
			{
				LgBaseClass.LogError( "pushIORegistrationCompletedEvent failed with error: " + error );
			}
			else
			{
				LgBaseClass.LogError( "pushIORegistrationCompletedEvent successful" );
			}
		}
		
		
		private void urbanAirshipRegistrationSucceeded()
		{
			LgBaseClass.LogError( "urbanAirshipRegistrationSucceeded" );		
		}
		
		
		private void urbanAirshipRegistrationFailed( string error )
		{
			LgBaseClass.LogError( "urbanAirshipRegistrationFailed : " + error );
		}
		
		
		private void remoteNotificationReceived( IDictionary notification )
		{
			LgBaseClass.LogError( "remoteNotificationReceived" );
			// The notification dictionary is passed to logObject as it arrives, without reading
			// any keys. The launch and local-notification handlers below do the same.
			Prime31.Utils.logObject( notification );
		}

		
		private void remoteNotificationReceivedAtLaunch( IDictionary notification )
		{
			LgBaseClass.LogError( "remoteNotificationReceivedAtLaunch" );
			Prime31.Utils.logObject( notification );
		}
		
		
		private void localNotificationWasReceivedEvent( IDictionary notification)
		{
			LgBaseClass.LogError( "localNotificationWasReceivedEvent" );
			Prime31.Utils.logObject( notification );
		}
		
		
		private void localNotificationWasReceivedAtLaunchEvent( IDictionary notification )
		{
			LgBaseClass.LogError( "localNotificationWasReceivedAtLaunchEvent" );
			Prime31.Utils.logObject( notification );
		}
		
		
		private void mailComposerFinished( string result )
		{
			LgBaseClass.LogError( "mailComposerFinished : " + result );
		}
		
		
		private void smsComposerFinished( string result )
		{
			LgBaseClass.LogError( "smsComposerFinished : " + result );
		}
		
		
		private void screenMirroringDidStartEvent()
		{
			LgBaseClass.LogError( "screenMirroringDidStartEvent" );
		}
		
		
		private void screenMirroringDidStopEvent()
		{
			LgBaseClass.LogError( "screenMirroringDidStopEvent" );
		}
		
		
		private void moviePlayerDidFinishEvent()
		{
			LgBaseClass.LogError( "moviePlayerDidFinishEvent" );
		}
		
		/// <summary>
		/// From here on, each handler logs with Log rather than LogError and then broadcasts a
		/// message built from the callback's arguments, leaving the reaction to other listeners.
		/// </summary>
		private void didCacheInterstitialEvent(string location)
		{
			LgBaseClass.Log("didCacheInterstitialEvent: " + location);
			// Interstitial, more-apps and rewarded-video cache results each build their own
			// CacheEvents message type, so receivers tell the ad type by the message.
			BroadcastMessage(LgPrime31ManagerMessages.CacheEvents.Create(location), false);
		}
		
		private void didFailToCacheInterstitialEvent(string location, string error)
		{
			LgBaseClass.Log("didFailToCacheInterstitialEvent: " + location + ", error: " + error);
			// Failures use CreateWithError of the same ad type, so receivers tell success from
			// failure by the error and not by the message type.
			BroadcastMessage(LgPrime31ManagerMessages.CacheEvents.CreateWithError(location, error), false);
		}
		
		/// <summary>
		/// The finish message carries both the location and the reason string as received.
		/// More-apps and rewarded video have their own finish message types below.
		/// </summary>
		private void didFinishInterstitialEvent(string location, string reason)
		{
			LgBaseClass.Log("didFinishInterstitialEvent. Location: " + location + ", reason: " + reason);
			BroadcastMessage(LgPrime31ManagerMessages.FinishedInterstitial.Create(location, reason), false);
		}
		
		private void didCacheMoreAppsEvent(string location)
		{
			LgBaseClass.Log("didCacheMoreAppsEvent: " + location);
			BroadcastMessage(LgPrime31ManagerMessages.CacheMoreApps.Create(location), false);
		}
		
		private void didFailToCacheMoreAppsEvent(string location, string error)
		{
			LgBaseClass.Log("didFailToCacheMoreAppsEvent: " + location + ", error: " + error);
			BroadcastMessage(LgPrime31ManagerMessages.CacheMoreApps.CreateWithError(location, error), false);
		}
		
		private void didFinishMoreAppsEvent(string location, string reason)
		{
			LgBaseClass.Log("didFinishMoreAppsEvent. Location: " + location + ", reason: " + reason);
			BroadcastMessage(LgPrime31ManagerMessages.FinishedMoreApps.Create(location, reason), false);
		}
		
		private void didCacheRewardedVideoEvent(string location)
		{
			LgBaseClass.Log("didCacheRewardedVideoEvent: " + location);
			// The rewarded-video cache result uses CacheRewardedVideo, a different type from the
			// interstitial's CacheEvents.
			BroadcastMessage(LgPrime31ManagerMessages.CacheRewardedVideo.Create(location), false);

		}
		
		private void didFailToLoadRewardedVideoEvent(string location, string error)
		{
			LgBaseClass.Log("didFailToLoadRewardedVideoEvent: " + location + ", error: " + error);
			// Although this callback reports a failed load, it builds the same CacheRewardedVideo
			// type as a successful cache, with the error attached.
			BroadcastMessage(LgPrime31ManagerMessages.CacheRewardedVideo.CreateWithError(location, error), false);
		}
		
		private void didFinishRewardedVideoEvent(string location, string reason)
		{
			LgBaseClass.Log("didFinishRewardedVideoEvent. Location: " + location + ", reason: " + reason);
			BroadcastMessage(LgPrime31ManagerMessages.FinishedRewardedVideo.Create(location, reason), false);
		}
		
		/// <summary>
		/// The reward amount goes into the message unchanged. This is the only broadcast here built
		/// without a location.
		/// </summary>
		private void didCompleteRewardedVideoEvent(int reward)
		{
			LgBaseClass.Log("didCompleteRewardedVideoEvent. Reward: " + reward);
			BroadcastMessage(LgPrime31ManagerMessages.CompletedRewardedVideo.Create(reward), false);
		}
	}
}
