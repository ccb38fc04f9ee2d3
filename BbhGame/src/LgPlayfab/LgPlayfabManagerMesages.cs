/*
 * Defines the message types for sign-in and statistic results, all broadcast by the player service
 * manager. Fields are stored under string keys through GetValue/SetValue, and a default is read
 * back for any key never set. Sign-in has two factories. Create fills the success fields and
 * CreateError fills only the failure fields, so each leaves the other side at its defaults.
 */
using static BelviMex.LgFsmMessages;

namespace LgPlayfab
{
    /// <summary>
    /// Messages of the player service manager, all broadcast.
    /// </summary>
    public static class LgPlayfabManagerMesages
    {
        /// <summary>
        /// Common base: whether the call succeeded and, if not, why.
        /// </summary>
        public abstract class LgPlayfabManagerMessage : LgFsmMessage
        {
            protected LgPlayfabManagerMessage() { }

            public bool Success
            {
                // The default is false, so a message whose Success was never set reads as a
                // failure.
                get { return GetValue("Success", false); }
                set { SetValue("Success", value); }
            }

            /// <summary>
            /// Empty on success.
            /// </summary>
            public string ErrorMessage
            {
                get { return GetValue("ErrorMessage", string.Empty); }
                set { SetValue("ErrorMessage", value); }
            }
        }

        public class LgPlayfabLoginResult : LgPlayfabManagerMessage
        {
            public LgPlayfabLoginResult() { }

            /// <summary>
            /// Empty when the sign-in failed.
            /// </summary>
            public string PlayfabId
            {
                get { return GetValue("PlayfabId", string.Empty); }
                set { SetValue("PlayfabId", value); }
            }

            /// <summary>
            /// True when this sign-in made the account.
            /// </summary>
            public bool IsNewUser
            {
                get { return GetValue("IsNewUser", false); }
                set { SetValue("IsNewUser", value); }
            }

            public static LgPlayfabLoginResult Create(string playfabId, bool bIsNewUser)
            {
                LgPlayfabLoginResult message = CreateMessage<LgPlayfabLoginResult>();
                // ErrorMessage is never set here, so it reads as empty on a successful sign-in.
                message.Success = true;
                // Stored as given; unlike the ad messages, null is not turned into empty here.
                message.PlayfabId = playfabId;
                message.IsNewUser = bIsNewUser;

                return message;
            }

            public static LgPlayfabLoginResult CreateError(string errorMessage)
            {
                LgPlayfabLoginResult message = CreateMessage<LgPlayfabLoginResult>();
                // PlayfabId and IsNewUser are never set here, so they read as empty and false.
                message.Success = false;
                // The error text is stored as given, without a null check.
                message.ErrorMessage = errorMessage;

                return message;
            }
        }

        public class UpdateStatisticResponse : LgPlayfabManagerMessage
        {
            public UpdateStatisticResponse() { }

            public string StatisticName
            {
                get { return GetValue("StatisticName", string.Empty); }
                set { SetValue("StatisticName", value); }
            }

            public int Value
            {
                get { return GetValue("Value", 0); }
                set { SetValue("Value", value); }
            }

            /// <summary>
            /// errorMessage is null or empty on success.
            /// </summary>
            public static UpdateStatisticResponse Create(string statisticName, int value, string errorMessage)
            {
                UpdateStatisticResponse message = CreateMessage<UpdateStatisticResponse>();
                // The name is stored as given, so the answer names the statistic the call was made
                // for.
                message.StatisticName = statisticName;
                message.Value = value;
                // Worked case: a null error gives Success true and ErrorMessage empty. "Not signed
                // in" gives Success false with that text. The value sent is kept in both cases.
                message.Success = string.IsNullOrEmpty(errorMessage);
                message.ErrorMessage = errorMessage ?? string.Empty;

                return message;
            }
        }
    }
}
