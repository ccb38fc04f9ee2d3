using System;
using System.Collections.Generic;
using UnityEngine;
using BelviMex;
using BelviMex.CoreClasses;

namespace LgPrime31Manager
{
	/// <summary>
	/// Scene object that the native plug-in sends its callbacks to, by object and method name.
	/// Each callback is raised again as one of the static events below, which LgPrime31ManagerImpl
	/// subscribes to. There is a single receiver for the life of the application.
	/// </summary>
	public class LgPrime31Receiver : MonoBehaviour
	{
		/// <summary>
		/// Name of the receiver's scene object; native callbacks are addressed to it.
		/// </summary>
		public const string RECEIVER_NAME = "LgPrime31Receiver";

		private static LgPrime31Receiver _Instance;

		#region Events

		public static event Action<string> alertButtonClickedEvent;
		public static event Action alertCancelledEvent;
		public static event Action<string> promptFinishedWithTextEvent;
		public static event Action promptCancelledEvent;
		public static event Action<string, string> twoFieldPromptFinishedWithTextEvent;
		public static event Action twoFieldPromptCancelledEvent;
		public static event Action webViewCancelledEvent;
		public static event Action<string> inlineWebViewJSCallbackEvent;
		public static event Action albumChooserCancelledEvent;
		public static event Action<string> albumChooserSucceededEvent;
		public static event Action photoChooserCancelledEvent;
		public static event Action<string> photoChooserSucceededEvent;
		public static event Action videoRecordingCancelledEvent;
		public static event Action<string> videoRecordingSucceededEvent;
		public static event Action ttsInitializedEvent;
		public static event Action ttsFailedToInitializeEvent;
		public static event Action askForReviewDontAskAgainEvent;
		public static event Action askForReviewRemindMeLaterEvent;
		public static event Action askForReviewWillOpenMarketEvent;
		public static event Action<string> notificationReceivedEvent;
		public static event Action<List<Prime31.EtceteraAndroid.Contact>> contactsLoadedEvent;

		#endregion

		/// <summary>
		/// Creates the receiver object once. It survives scene loads and core reloads, because the
		/// manager subscribes to it only once per application run.
		/// </summary>
		public static void Load()
		{
			if (_Instance == null)
			{
				GameObject go = new GameObject(RECEIVER_NAME);
				_Instance = go.AddComponent<LgPrime31Receiver>();
				UnityEngine.Object.DontDestroyOnLoad(go);
				LgCoreReloader.RegisterEternalObject(go);
			}
		}

		#region Native callbacks

		// The native side passes one string per callback; callbacks without a value pass an empty
		// one, which is ignored.

		private void alertButtonClicked(string positiveButton)
		{
			if (alertButtonClickedEvent != null) alertButtonClickedEvent(positiveButton);
		}

		private void alertCancelled(string empty)
		{
			if (alertCancelledEvent != null) alertCancelledEvent();
		}

		private void promptFinishedWithText(string text)
		{
			if (promptFinishedWithTextEvent != null) promptFinishedWithTextEvent(text);
		}

		private void promptCancelled(string empty)
		{
			if (promptCancelledEvent != null) promptCancelledEvent();
		}

		private void twoFieldPromptCancelled(string empty)
		{
			if (twoFieldPromptCancelledEvent != null) twoFieldPromptCancelledEvent();
		}

		private void webViewCancelled(string empty)
		{
			if (webViewCancelledEvent != null) webViewCancelledEvent();
		}

		private void inlineWebViewJSCallback(string message)
		{
			if (inlineWebViewJSCallbackEvent != null) inlineWebViewJSCallbackEvent(message);
		}

		private void albumChooserCancelled(string empty)
		{
			if (albumChooserCancelledEvent != null) albumChooserCancelledEvent();
		}

		private void albumChooserSucceeded(string imagePath)
		{
			if (albumChooserSucceededEvent != null) albumChooserSucceededEvent(imagePath);
		}

		private void photoChooserCancelled(string empty)
		{
			if (photoChooserCancelledEvent != null) photoChooserCancelledEvent();
		}

		private void photoChooserSucceeded(string imagePath)
		{
			if (photoChooserSucceededEvent != null) photoChooserSucceededEvent(imagePath);
		}

		private void videoRecordingCancelled(string empty)
		{
			if (videoRecordingCancelledEvent != null) videoRecordingCancelledEvent();
		}

		private void videoRecordingSucceeded(string path)
		{
			if (videoRecordingSucceededEvent != null) videoRecordingSucceededEvent(path);
		}

		private void ttsInitialized(string empty)
		{
			if (ttsInitializedEvent != null) ttsInitializedEvent();
		}

		private void ttsFailedToInitialize(string empty)
		{
			if (ttsFailedToInitializeEvent != null) ttsFailedToInitializeEvent();
		}

		private void askForReviewDontAskAgain(string empty)
		{
			if (askForReviewDontAskAgainEvent != null) askForReviewDontAskAgainEvent();
		}

		private void askForReviewRemindMeLater(string empty)
		{
			if (askForReviewRemindMeLaterEvent != null) askForReviewRemindMeLaterEvent();
		}

		private void askForReviewWillOpenMarket(string empty)
		{
			if (askForReviewWillOpenMarketEvent != null) askForReviewWillOpenMarketEvent();
		}

		private void notificationReceived(string extraData)
		{
			if (notificationReceivedEvent != null) notificationReceivedEvent(extraData);
		}

		#endregion
	}
}
