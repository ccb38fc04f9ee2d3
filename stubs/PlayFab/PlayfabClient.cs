// Stand-in for the PlayFab client SDK's calls: sign-in by device id or Facebook token gives a local player and a session ticket; statistics are kept in memory and leaderboards are read from them. Answers come back at once through the callbacks.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace LocalPlayfab
{
    public static class PlayfabClient
    {
        /// <summary>Sign-in key (title, kind, id) to player id, for the accounts made so far.</summary>
        private static readonly Dictionary<string, string> _Accounts = new Dictionary<string, string>();

        /// <summary>Session ticket to player id.</summary>
        private static readonly Dictionary<string, string> _Sessions = new Dictionary<string, string>();

        /// <summary>Player id to statistic name to value.</summary>
        private static readonly Dictionary<string, Dictionary<string, int>> _Statistics = new Dictionary<string, Dictionary<string, int>>();

        #region Sign-in
        public static void LoginWithDeviceId(string titleId, string deviceId, bool bCreateAccount,
                                             Action<LoginResult> onSuccess, Action<PlayfabError> onError)
        {
            Login(titleId, "device", deviceId, bCreateAccount, onSuccess, onError);
        }

        public static void LoginWithFacebook(string titleId, string accessToken, bool bCreateAccount,
                                             Action<LoginResult> onSuccess, Action<PlayfabError> onError)
        {
            Login(titleId, "facebook", accessToken, bCreateAccount, onSuccess, onError);
        }

        /// <summary>
        /// The player id is made from the title and the sign-in id, so the same device or the same
        /// Facebook token gets the same player id on every run. Accounts live in memory: without
        /// bCreateAccount, an id not yet signed in this run answers AccountNotFound.
        /// </summary>
        private static void Login(string titleId, string kind, string id, bool bCreateAccount,
                                  Action<LoginResult> onSuccess, Action<PlayfabError> onError)
        {
            if (string.IsNullOrEmpty(titleId))
            {
                onError(new PlayfabError("InvalidTitleId", "No title id was given"));
                return;
            }
            if (string.IsNullOrEmpty(id))
            {
                onError(new PlayfabError("InvalidParams", "No " + kind + " id was given"));
                return;
            }

            string key = titleId + "/" + kind + "/" + id;
            bool bNewlyCreated = false;
            string playFabId;
            if (!_Accounts.TryGetValue(key, out playFabId))
            {
                if (!bCreateAccount)
                {
                    onError(new PlayfabError("AccountNotFound", "User not found"));
                    return;
                }
                playFabId = MakePlayerId(key);
                _Accounts.Add(key, playFabId);
                bNewlyCreated = true;
            }

            string ticket = playFabId + "-" + Guid.NewGuid().ToString("N").ToUpperInvariant();
            _Sessions[ticket] = playFabId;
            onSuccess(new LoginResult { PlayFabId = playFabId, SessionTicket = ticket, NewlyCreated = bNewlyCreated });
        }

        private static string MakePlayerId(string key)
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            return Convert.ToHexString(hash, 0, 8);
        }
        #endregion

        #region Statistics
        /// <summary>Sets one statistic of the player the session belongs to.</summary>
        public static void UpdatePlayerStatistic(string sessionTicket, string statisticName, int value,
                                                 Action onSuccess, Action<PlayfabError> onError)
        {
            string playFabId;
            if (string.IsNullOrEmpty(sessionTicket) || !_Sessions.TryGetValue(sessionTicket, out playFabId))
            {
                onError(new PlayfabError("NotAuthenticated", "The session ticket is not valid"));
                return;
            }
            if (string.IsNullOrEmpty(statisticName))
            {
                onError(new PlayfabError("InvalidParams", "No statistic name was given"));
                return;
            }

            Dictionary<string, int> stats;
            if (!_Statistics.TryGetValue(playFabId, out stats))
            {
                stats = new Dictionary<string, int>();
                _Statistics.Add(playFabId, stats);
            }
            stats[statisticName] = value;
            onSuccess();
        }
        #endregion
    }
}
