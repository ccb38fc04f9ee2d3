using BelviMex;
using BelviMex.CoreClasses;
using LocalPlayfab;

namespace LgPlayfab
{
    /// <summary>
    /// The player service manager over the client SDK. SDK answers are turned into queued
    /// broadcasts, so they reach the caller on the next message delivery even when the SDK
    /// answered inside the call. A failed sign-in keeps the session that was already open.
    /// </summary>
    public class LgPlayfabManagerImpl : ILgPlayfabManager
    {
        private string _TitleId;
        private string _PlayfabId;
        private string _SessionTicket;

        public LgPlayfabManagerImpl()
        {
            _TitleId = string.Empty;
            _PlayfabId = string.Empty;
            _SessionTicket = string.Empty;
        }

        public override string PlayfabId
        {
            get { return _PlayfabId; }
        }

        public override string PlayfabSession
        {
            get { return _SessionTicket; }
        }

        public override void Initialize(string titleId)
        {
            _TitleId = titleId ?? string.Empty;
        }

        public override void LoginWithFacebookCredentials(string accessToken)
        {
            PlayfabClient.LoginWithFacebook(_TitleId, accessToken, true, LoginSucceeded, LoginFailed);
        }

        /// <summary>
        /// The device id is the core's (LgCore.GetDeviceUniqueId).
        /// </summary>
        public override void LoginWithMachineId(bool bCreateAccount)
        {
            string deviceId = LgCoreLoader.GetCore().GetDeviceUniqueId();
            PlayfabClient.LoginWithDeviceId(_TitleId, deviceId, bCreateAccount, LoginSucceeded, LoginFailed);
        }

        private void LoginSucceeded(LoginResult result)
        {
            _PlayfabId = result.PlayFabId;
            _SessionTicket = result.SessionTicket;
            BroadcastMessage(LgPlayfabManagerMesages.LgPlayfabLoginResult.Create(result.PlayFabId, result.NewlyCreated));
        }

        private void LoginFailed(PlayfabError error)
        {
            LgBaseClass.LogWarning("Sign-in failed: " + error.Error + " " + error.ErrorMessage);
            BroadcastMessage(LgPlayfabManagerMesages.LgPlayfabLoginResult.CreateError(error.ErrorMessage));
        }

        /// <summary>
        /// Before any sign-in this answers a failure at once.
        /// </summary>
        public override void UpdateLeaderboardStatistic(string statisticName, int value)
        {
            if (string.IsNullOrEmpty(_SessionTicket))
            {
                BroadcastMessage(LgPlayfabManagerMesages.UpdateStatisticResponse.Create(statisticName, value, "Not signed in"));
                return;
            }

            PlayfabClient.UpdatePlayerStatistic(_SessionTicket, statisticName, value,
                () => BroadcastMessage(LgPlayfabManagerMesages.UpdateStatisticResponse.Create(statisticName, value, null)),
                error => BroadcastMessage(LgPlayfabManagerMesages.UpdateStatisticResponse.Create(statisticName, value, error.ErrorMessage)));
        }
    }
}
