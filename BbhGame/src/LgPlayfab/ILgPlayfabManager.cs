using BelviMex;

namespace LgPlayfab
{
    /// <summary>
    /// The player service: signs the player in (by device or by Facebook token) and sets their
    /// leaderboard statistics. Answers are the messages of LgPlayfabManagerMesages, broadcast.
    /// </summary>
    public abstract class ILgPlayfabManager : LgCoreManagerFsm
    {
        /// <summary>
        /// The signed-in player's id; empty until a sign-in succeeds.
        /// </summary>
        public abstract string PlayfabId { get; }

        /// <summary>
        /// The session ticket of the signed-in player, which the game server is given to act for
        /// them; empty until a sign-in succeeds.
        /// </summary>
        public abstract string PlayfabSession { get; }

        /// <summary>
        /// Sets the title the sign-ins go to; call it before them.
        /// </summary>
        public abstract void Initialize(string titleId);

        /// <summary>
        /// Signs in with a Facebook access token, making the account if needed. Broadcasts
        /// LgPlayfabLoginResult.
        /// </summary>
        public abstract void LoginWithFacebookCredentials(string accessToken);

        /// <summary>
        /// Signs in with this device's id. Without bCreateAccount it only finds an account the
        /// device already has, and fails if there is none. Broadcasts LgPlayfabLoginResult.
        /// </summary>
        public abstract void LoginWithMachineId(bool bCreateAccount);

        /// <summary>
        /// Sets the signed-in player's statistic. Broadcasts UpdateStatisticResponse.
        /// </summary>
        public abstract void UpdateLeaderboardStatistic(string statisticName, int value);

        protected ILgPlayfabManager() { }

        #region Singleton
        /// <summary>
        /// Registers one implementation only if none exists, so repeated calls are harmless.
        /// </summary>
        public static void Load()
        {
            if (LgCoreLoader.GetCore().TryGetManager<ILgPlayfabManager>() != null) return;

            LgPlayfabManagerImpl playfabManager = new LgPlayfabManagerImpl();
            LgCoreLoader.GetCore().RegisterManager(playfabManager);
        }

        public static ILgPlayfabManager PlayfabManager
        {
            get { return LgCoreLoader.GetCore().GetManager<ILgPlayfabManager>() as ILgPlayfabManager; }
        }
        #endregion
    }
}
