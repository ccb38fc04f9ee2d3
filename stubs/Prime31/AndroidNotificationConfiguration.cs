// Stand-in for Prime31.AndroidNotificationConfiguration: the settings of one scheduled local notification.
namespace Prime31
{
	/// <summary>
	/// What a local notification shows and when. EtceteraAndroid.scheduleNotification keeps it as given.
	/// </summary>
	public class AndroidNotificationConfiguration
	{
		/// <summary>Delay from the scheduling call until the notification shows.</summary>
		public long secondsFromNow;
		public string title;
		public string subtitle;
		public string tickerText;

		/// <summary>Play the notification sound. On unless the caller turns it off.</summary>
		public bool sound = true;

		/// <summary>Vibrate when it shows. On unless the caller turns it off.</summary>
		public bool vibrate = true;

		public AndroidNotificationConfiguration(long secondsFromNow, string title, string subtitle, string tickerText)
		{
			this.secondsFromNow = secondsFromNow;
			this.title = title;
			this.subtitle = subtitle;
			this.tickerText = tickerText;
		}
	}
}
