// Stand-in for Prime31.EtceteraAndroid: native Android helpers (alerts, local notifications, text-to-speech, store review page, image size); it keeps what it is given.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Prime31
{
	/// <summary>
	/// Native helpers. Nothing is shown on screen: each call is logged and kept, so a run or a test
	/// can see what was asked for.
	/// </summary>
	public static class EtceteraAndroid
	{
		/// <summary>
		/// One entry of the phone's address book, as the contacts loader hands it back. The project
		/// only logs the list, so it carries nothing.
		/// </summary>
		public class Contact
		{
		}

		#region Fields

		private static readonly List<AndroidNotificationConfiguration> _ScheduledNotifications = new List<AndroidNotificationConfiguration>();
		private static bool _bTTSInitialized = false;
		private static string _LastAlertTitle = null;
		private static string _LastAlertMessage = null;
		private static string _LastAlertPositiveButton = null;
		private static int _ReviewPageOpenCount = 0;
		private static bool _bLastReviewPageWasAmazon = false;

		#endregion

		#region What the stand-in was given

		/// <summary>The notifications scheduled and not cancelled, in the order they were scheduled.</summary>
		public static IList<AndroidNotificationConfiguration> scheduledNotifications
		{
			get { return _ScheduledNotifications.AsReadOnly(); }
		}

		public static bool isTTSInitialized { get { return _bTTSInitialized; } }

		public static string lastAlertTitle { get { return _LastAlertTitle; } }
		public static string lastAlertMessage { get { return _LastAlertMessage; } }
		public static string lastAlertPositiveButton { get { return _LastAlertPositiveButton; } }

		/// <summary>How many times the store review page was asked for.</summary>
		public static int reviewPageOpenCount { get { return _ReviewPageOpenCount; } }

		/// <summary>Whether the last review page asked for was the Amazon store's.</summary>
		public static bool lastReviewPageWasAmazon { get { return _bLastReviewPageWasAmazon; } }

		#endregion

		#region Text to speech

		/// <summary>
		/// Starts the text-to-speech engine. No voice is played by the stand-in.
		/// </summary>
		public static void initTTS()
		{
			_bTTSInitialized = true;
		}

		#endregion

		#region Alerts and store

		/// <summary>
		/// Shows a modal alert with one button.
		/// </summary>
		public static void showAlert(string title, string message, string positiveButton)
		{
			_LastAlertTitle = title;
			_LastAlertMessage = message;
			_LastAlertPositiveButton = positiveButton;
			Debug.Log("EtceteraAndroid.showAlert: [" + title + "] " + message + " <" + positiveButton + ">");
		}

		/// <summary>
		/// Opens this app's page in the store (the Amazon one when isAmazon is true).
		/// </summary>
		public static void openReviewPageInPlayStore(bool isAmazon)
		{
			_ReviewPageOpenCount++;
			_bLastReviewPageWasAmazon = isAmazon;
			Debug.Log("EtceteraAndroid.openReviewPageInPlayStore: " + (isAmazon ? "Amazon" : "Play") + " store");
		}

		#endregion

		#region Local notifications

		/// <summary>
		/// Schedules a local notification; it is kept until cancelAllNotifications.
		/// </summary>
		public static void scheduleNotification(AndroidNotificationConfiguration config)
		{
			if (config == null)
			{
				return;
			}
			_ScheduledNotifications.Add(config);
			Debug.Log("EtceteraAndroid.scheduleNotification: in " + config.secondsFromNow + "s, " + config.title + " / " + config.subtitle);
		}

		/// <summary>
		/// Cancels every scheduled local notification.
		/// </summary>
		public static void cancelAllNotifications()
		{
			_ScheduledNotifications.Clear();
		}

		#endregion

		#region Images

		/// <summary>
		/// Width and height, in pixels, of the PNG or JPEG image at the path, as a Vector2; zero when the
		/// file is missing or not an image of those kinds.
		/// </summary>
		public static Vector2 getImageSizeAtPath(string filePath)
		{
			int width = 0;
			int height = 0;
			try
			{
				if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
				{
					byte[] data = File.ReadAllBytes(filePath);
					if (!ReadPngSize(data, out width, out height))
					{
						ReadJpegSize(data, out width, out height);
					}
				}
			}
			catch (IOException)
			{
				width = 0;
				height = 0;
			}
			return new Vector2(width, height);
		}

		/// <summary>
		/// PNG: an 8-byte signature, then the IHDR chunk whose data starts with width and height
		/// (big-endian, 4 bytes each) at offsets 16 and 20.
		/// </summary>
		private static bool ReadPngSize(byte[] data, out int width, out int height)
		{
			width = 0;
			height = 0;
			byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
			if (data.Length < 24)
			{
				return false;
			}
			for (int i = 0; i < signature.Length; i++)
			{
				if (data[i] != signature[i])
				{
					return false;
				}
			}
			width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
			height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
			return true;
		}

		/// <summary>
		/// JPEG: walks the marker segments to the first start-of-frame one, whose data holds the
		/// sample precision (1 byte), then height and width (big-endian, 2 bytes each).
		/// </summary>
		private static bool ReadJpegSize(byte[] data, out int width, out int height)
		{
			width = 0;
			height = 0;
			if (data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8)
			{
				return false;
			}
			int pos = 2;
			while (pos + 4 <= data.Length)
			{
				if (data[pos] != 0xFF)
				{
					return false;
				}
				int marker = data[pos + 1];
				if (marker == 0xFF)
				{
					// Fill byte before a marker.
					pos++;
					continue;
				}
				int length = (data[pos + 2] << 8) | data[pos + 3];
				bool bStartOfFrame = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
				if (bStartOfFrame)
				{
					if (pos + 9 > data.Length)
					{
						return false;
					}
					height = (data[pos + 5] << 8) | data[pos + 6];
					width = (data[pos + 7] << 8) | data[pos + 8];
					return true;
				}
				pos += 2 + length;
			}
			return false;
		}

		#endregion
	}
}
