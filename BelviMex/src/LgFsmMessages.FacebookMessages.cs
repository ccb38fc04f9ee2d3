using BelviMex.CoreClasses;

namespace BelviMex
{
public static partial class LgFsmMessages {
	/// <summary>
	/// Messages of the facebook manager that the framework's own code listens for.
	/// </summary>
	public static class FacebookMessages
	{
		public abstract class LgFacebookMessage : LgFsmMessage
		{
			protected LgFacebookMessage() { }
		}

		/// <summary>
		/// Sent once the facebook SDK has finished initializing; FacebookResponded is false when
		/// the SDK could not be reached.
		/// </summary>
		public class InitializationComplete : LgFacebookMessage
		{
			public InitializationComplete() { }

			public bool FacebookResponded
			{
				get { return GetValue("FacebookResponded", false); }
				set { SetValue("FacebookResponded", value); }
			}

			public static InitializationComplete Create(bool bFacebookResponded)
			{
				InitializationComplete message = CreateMessage<InitializationComplete>();
				message.FacebookResponded = bFacebookResponded;

				return message;
			}
		}
	}
}
}
