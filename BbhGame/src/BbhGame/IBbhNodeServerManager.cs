/*
 * Defines the abstract node-server manager and loads its implementation. Load first loads the
 * Facebook, webplayer and base node-server managers. It then registers the implementation, only if
 * none is registered yet. The base keeps login, authentication and currency fields that subclasses
 * fill in and public methods read back. It declares abstract operations for saves, currency,
 * notifications, leaderboards, purchase verification and user data. It also persists two Facebook
 * flags in device data, each with its own fallback when nothing valid is stored.
 */
using BelviMex.CoreClasses;
using BelviMex;
using BelviMex.NodeServerManager;
using static BbhGame.BbhFsmMessages;

namespace BbhGame
{
	public abstract class IBbhNodeServerManager : LgCoreManagerFsm
	{
		private const string FB_PROMPT_COOKIE = "AttemptFacebookLogin";
		private const string FB_PREV_COOKIE = "HasFBLoggedIn";
		
		/// <summary>
		/// Every member has an explicit value, so reordering members does not change the numbers;
		/// None is -1, below all real reasons.
		/// </summary>
		public enum CurrencyGainReason
		{
			None = -1,
			DevelopmentCheat = 0,
			CustomerServiceCredit = 1,
			LevelUp = 2,
			HuntReward = 3,
			WeaponUpgrade = 4,
			LeaderboardAward = 5,
			QuestComplete = 6,
			Powerup = 7,
			Minigame = 8,
			FacebookPurchase = 9,
			SupersonicAd = 10,
			MixpanelWebhook = 11,
			PlayPurchase = 12,
			ApplePurchase = 13,
			AmazonPurchase = 14,
			FyberOfferWall = 15
		}
		
		/// <summary>
		/// Set true only by SetOkToLogin; nothing in this class resets it.
		/// </summary>
		protected bool _bClearedToLogin;
		protected bool _bIsProduction;
		protected bool _bIsFacebookLoggedIn;
		
		/// <summary>
		/// Exposed read-only through Jugs and Cash; only subclasses change these values.
		/// </summary>
		protected int _Jugs;
		protected int _Cash;
		
		protected bool _IsAuthenticated;
		
		protected IBbhNodeServerManager() : base()
		{
		}

		public static void Load ( )
		{
			// The debug status string is updated before any dependent manager loads.
			Bbh.DebugLoginStatus = "NsmLoad";
            LgFacebookManager.ILgFacebookManager.Load();
			BelviMex.WebplayerManager.ILgWebplayerManager.Load();
			BelviMex.NodeServerManager.ILgNodeServerManager.Load();
			
			if(LgCoreLoader.GetCore().TryGetManager<IBbhNodeServerManager>() == null)
			{
				// Creating the implementation happens only here, so it depends on the dependent
				// managers loaded just above.
				BbhNodeServerManagerImpementation nsm = new BbhNodeServerManagerImpementation();
				LgCoreLoader.GetCore().RegisterManager(nsm);
			}
		}
		
		#region Public Functions
		public void GoOffline ( )
		{
			// Forwards to the node-server manager reached through the base class property.
			this.NodeServerManager.GoOffline();
		}
		
		public bool IsFacebookLoggedIn ( )
		{
			return _bIsFacebookLoggedIn;
		}
		
		public bool IsProductionServer()
		{
			return _bIsProduction;
		}
		
		public void SetOkToLogin ( )
		{
			this._bClearedToLogin = true;
		}
		
		public bool IsAuthenticated ( )
		{
			return _IsAuthenticated;
		}
		
		#endregion
		
		#region Abstract Functions
		/// <summary>
		/// Saves the game.
		/// </summary>
		/// <returns>
		/// The game save version.
		/// </returns>
		public abstract int SaveGame ( );
		
		public abstract void LoadGame ( int fsmCallback );
		
		public int Jugs { get { return _Jugs; } }
		public int Cash { get { return _Cash; } }
		
		public abstract bool IsCurrencySynched();
		public abstract void SynchCurrencies();
		
		/// <summary>
		/// SetSeenFlag defaults to true for all four currency operations when the caller omits it.
		/// </summary>
		public abstract void AddJugs(int fsmCallback, int count, CurrencyGainReason reason, string message, bool SetSeenFlag = true);
		public abstract void SpendJugs(int fsmCallback, int count, CurrencyGainReason reason, string message, bool SetSeenFlag = true);
		public abstract void AddCash(int fsmCallback, int count, CurrencyGainReason reason, string message, bool SetSeenFlag = true);
		public abstract void SpendCash(int fsmCallback, int count, CurrencyGainReason reason, string message, bool SetSeenFlag = true);
		
		public abstract bool IsLoggedIn ( );
		
		public abstract string GetHostedLocation();
		
		public abstract double GetMostRecentServerTimestamp();
		public abstract double GetUserCreatedAtDate();
		
		public abstract string MDBID { get; set; }
		
		public abstract void ArchiveSave(int fsmInstance, string data);
		public abstract void ArchiveLoad(int fsmInstance, string id);
		
		/// <summary>
		/// When omitted, tick is 0, maxLife -1, priority 100, href an empty string, type "default"
		/// and reference "general_client".
		/// </summary>
		public abstract void RegisterFacebookNotification(string fbId, string message, int tick = 0, int maxLife = -1, int priority = 100, string href = "", string type = "default", string reference = "general_client");
		public abstract void RemoveNotificationByFbIdAndRef(string fbId, string type);
		public abstract void RegisterMobileNotification(string fbId, string title, string subtitle, long secondsFromNow, string tickerText);
		public abstract void RemoveNotificationByFbIdAndRefAndTick(string fbId, string reference, int tick);
		
		public abstract void LeaderboardGetGlobalForNode(int fsmCallback, string nodeName, int maxEntries = 50);
		public abstract void LeaderboardGetFriendsForNode(int fsmCallback, string nodeName, int maxEntries = 50);
		public abstract void LeaderboardUpdateScoreForNode(int fsmCallback, string nodeName, int score, string playerName);
		public abstract void LeaderboardFlood(int fsmCallback, string nodeName, int count = 30, int start = 0);
		public abstract void LeaderboardGetMyScoreForNode(int fsmCallback, string nodeName);
		public abstract void LeaderboardGetLastReset(int fsmCallback, string leaderboardName);
		
		public abstract void StartLogin();
		
		public abstract string UserId { get; }
		public abstract bool DevFakeMobile { get; set; }
		
		public abstract void PlayfabLeaderboardUpdateUserEntry(int fsmCallback, string uid, string imageUrl, string name, string currentIcon);
		public abstract int PlayfabLeaderboardGetEntriesForPfids(int fsmCallback, string[] pfids);
		public abstract int PlayfabLeaderboardGetLeaderboard(int fsmCallback, string leaderboardName, int maxResults = 25, int startPosition = 0);
		public abstract int PlayfabLeaderboardGetRelativeLeaderboard(int fsmCallback, string leaderboardName, int maxResults = 25);
		public abstract void PlayfabLeaderboardKillCurrentImageRequests();
		public abstract void PlayfabLeaderboardClearImageCache();
		public abstract UnityEngine.Texture PlayfabLeaderboardRetrieveImageCache(string uid);
		
		public abstract void VerifyGooglePlayPurchase(string signature, string data);
		public abstract void VerifyApplePurchase(string productId, string transactionId, string receipt);
		public abstract void VerifyAmazonPurchase(string receiptId, string productId, string amazonId);
		
		public abstract void JugsGetTransactions(int fsmCallback, bool onlyUnseen = false, int limit = 50);
		public abstract void CashGetTransactions(int fsmCallback, bool onlyUnseen = false, int limit = 50);
		public abstract void MarkCashTransactions(int fsmCallback, LgJsonArray<string> ids);
		public abstract void MarkJugsTransactions(int fsmCallback, LgJsonArray<string> ids);
		
		public abstract void GetUsersInfo(int fsmCallback, LgJsonArray<string> userIds);
		public abstract void DeleteCurrentUser(int fsmCallback);
		public abstract void GetUserFields(int fsmCallback, LgJsonArray<string> fields);
		public abstract void SetUserField(int fsmCallback, string key, object value);
		public abstract void MigrateFBUserToPF(int fsmCallback);
		public abstract void GetUserData(int fsmCallback, string id);
		
		internal void SetShouldPromptFacebookLogin(bool bAttempt)
		{
			// bool.ToString stores "True" or "False", which bool.TryParse in
			// ShouldPromptFacebookLogin reads back; Save persists the value at once.
			LgDeviceData.WriteValue(FB_PROMPT_COOKIE, bAttempt.ToString());
			LgDeviceData.Save();
		}
		
		internal bool ShouldPromptFacebookLogin()
		{
			// The default is true, so the method prompts when there is no local data, the key is
			// missing or the value fails to parse.
			bool shouldPrompt = true;
			
			if(LgDeviceData.HasLocalData())
			{
				// fail safe andn try to prompt
				string promptFB = string.Empty; ;
				bool bPrompt;
				
				// Both conditions must hold: a stored value such as "yes" fails TryParse and
				// leaves shouldPrompt at true.
				if(LgDeviceData.TryReadValue(FB_PROMPT_COOKIE, out promptFB) &&
					bool.TryParse(promptFB, out bPrompt))
				{
					shouldPrompt = bPrompt;
				}
			}
			
			return shouldPrompt;
		}
		
		internal void SetHasLoggedIntoFacebook(bool bAttempt)
		{
			LgDeviceData.WriteValue(FB_PREV_COOKIE, bAttempt.ToString());
			LgDeviceData.Save();
		}
		
		internal bool HasLoggedIntoFacebook()
		{
			// The default here is false, so no stored flag or an unparsable one reads as never
			// logged in.
			bool returnFlag = false;
			
			if(LgDeviceData.HasLocalData())
			{
				// fail safe andn try to prompt
				string hasLoggedIn = string.Empty; ;
				bool bLogged;
				
				if(LgDeviceData.TryReadValue(FB_PREV_COOKIE, out hasLoggedIn) &&
					bool.TryParse(hasLoggedIn, out bLogged))
				{
					returnFlag = bLogged;
				}
			}
			
			return returnFlag;
		}
		
		#endregion
	}
}
