/*
 * Holds the game's shared global state and the helpers that read it, all as statics reachable from
 * anywhere as Bbh.Something. The fields keep references to the game's state machines, the current
 * player, safari timing, session flags and tunables; they stay null or default until other code
 * assigns them. The nested CurrentHunt and CurrentMinigame classes keep per-round counters, which
 * their Reset methods restore before a new round. Init fills the data tables, the string table and
 * the sound handles, so it must run after XlsData is set and before anything reads those tables.
 * Manager properties, Metrics and SoundPlayer look up services through LgCoreLoader on each call
 * and mostly skip the work when a manager or sound bank is absent.
 */
using System;
using System.Collections.Generic;

using BelviMex.CoreClasses;
using BelviMex;
using LgFacebookManager;

using BelviMex.AudioManager;
using BelviMex.NodeServerManager;
using BelviMex.MetricsManager;
using BelviMex.WebplayerManager;

namespace BbhGame
{
    /// <summary>
    /// Acts as a static hub, and derives from LgBaseClass so that its statics can call LogError,
    /// GameObjectFindChild, DebugAssert and the IsWeb/IsWebGL checks used below. Every field is
    /// static, so values persist for the life of the process. A call to LgCoreLoader.ReloadCore
    /// does not clear them; only code that assigns them again changes them.
    /// </summary>
    public class Bbh : LgBaseClass
    {
        static public string LoadTimePrintOut = "LoadTimes:";

        /// <summary>
        /// A const string is copied into every caller at compile time. Changing this value means
        /// rebuilding whatever code reads it, not only this class.
        /// </summary>
        public const string CHARTBOOST_HuntAd = "HuntReportAd";
        /// <summary>
        /// Unlike the other leaderboard ids below, this one has a starting value. Because it is a
        /// plain static field rather than a const, it can be replaced at runtime, and readers see
        /// the new value at once.
        /// </summary>
        public static string LeaderboardId_TodaysSafariEvent = "default_SafariEvent";

        /// <summary>
        /// Init passes this to LgStringsData.Init. It therefore has to be assigned before Init
        /// runs, or the string table starts without its source sheet.
        /// </summary>
        public static LgSerializedXls XlsData;

        /// <summary>
        /// Shared handles to the game's state machines. Nothing in this class assigns them. Several
        /// methods here depend on them: CheckForDateRollOver calls AreaFsm and QuestProgression
        /// directly, and the Metrics helpers check PlayerProgression for null before using it.
        /// </summary>
        public static BbhSafariProgressFsm SafariProgressFsm;
        public static BbhSafariResultsFsm SafariResultsFsm;
        public static BbhSafariEntranceFsm SafariEntranceFsm;
        public static BbhSafariMapFsm SafariMapFsm;
        public static BbhRedeemCodeFsm RedeemCodeFsm;

        public static BbhPlayerStatsWindowFsm PlayerStatWindow;
        public static BbhHuntReportFsm huntReportFsm;
        public static BbhMainFsm MainFsm;
        public static BbhMinigameNotificationFsm MinigameNotificationFsm;
        public static BbhShootingHud ShootingHudFsm;
        public static BbhInputBlockerFsm InputBlockerFsm;
        public static BbhGunStoreFsm GunStoreFsm;
        public static BbhItemOfferPopupFsm ItemOfferFsm;
        public static BbhFireworksEffectsFsm FireworksEffectsFsm;
        public static BbhHalloweenEffectsFsm HalloweenEffectsFsm;
        public static BbhChristmasEffectsFsm ChristmasEffectsFsm;
        public static BbhCustomInviteFsm CustomInviteFsm;
        public static BbhFeedbackPromptFsm FeedbackPromptFsm;
        public static BbhTournamentScreenFsm TournamentScreenFsm;

        public static BbhAudioListenerFsm AudioListenerFsm;
        public static BbhSettingsScreenFsm SettingScreenFsm;
        public static BbhLikePromptFsm LikePromptFsm;
        public static BbhFacebookRatePromptFsm FacebookLikePromptFsm;
        public static BbhHuntMapScreenFsm HuntMapScreenFsm;
        public static BbhGunScreenFsm GunScreenFsm;
        /// <summary>
        /// FireWeapon, ReloadWeapon, CockGun and EjectShell read CurrentGun.UniqueId without a null
        /// check. Of the SoundPlayer methods, only ChamberRound tolerates this field being null.
        /// </summary>
        public static BbhGun.Gun CurrentGun;
        public static BbhHuntModeFsm HuntModeFsm;
        public static BbhMinigameModeFsm MiniGameModeFsm;
        public static BbhHuntFsm HuntFsm;
        public static BbhHuntRewardScreenFsm HuntRewardFsm;
        public static BbhHuntAvatarFsm HuntAvatarFsm;
        public static BbhMiniGameAvatarFsm MiniGameAvatarFsm;
        public static BbhMenuHudFsm MenuHudFsm;
        public static BbhHuntHudFsm HuntHudFsm;
        public static BbhMiniGameHudFsm MinigameHudFsm;

        public static BbhQuestScreenFsm QuestScreen;
        public static BbhAdOfferPopupFsm AdOfferPopupFsm;
        public static BbhCharacterPopupFsm CharacterPopupFsm;
        public static BbhEmailPopupFsm EmailPopupFsm;
        public static BbhCharacterHintFsm CharacterHintFsm;
        public static BbhLevelUpScreenFsm LevelUpScreen;
        public static BbhReceiveWeaponScreenFsm ReceiveWeaponScreen;
        public static BbhFriendsFsm FriendFsm;
        public static BbhHuntPreviewScreenFsm HuntPreviewFsm;
        public static BbhStoreScreenFsm StoreScreen;
        public static BbhDiscountOfferFsm DiscountScreen;
        public static BbhWorldMapScreenFsm WorldMapScreen;
        public static BbhMenuModeFsm MenuModeFsm;
        public static BbhSafariModeFsm SafariModeFsm;
        /// <summary>
        /// Read by SafariEpochOffset through TryGetValue with a fallback. It must be assigned
        /// before that call, because the dictionary itself is dereferenced.
        /// </summary>
        public static LgJsonParamsDictionary GameTunables;
        public static BbhNewsFeedHudFsm NewsFeedHud;
        public static BbhGenericLeaderBoardScreenFsm GenericLeaderboardScreenFsm;
        public static BbhMiniGameMenuFsm MiniGameMenuFsm;
        /// <summary>
        /// Holds the minigame the player picked. It is separate from CurrentMinigame.MinigameType,
        /// which is the value SoundPlayer.MiniGameMusic switches on.
        /// </summary>
        public static MinigameData.MinigameInfo CurrentMiniGameSelected;

        public static LgJsonParamsDictionary NewsFeed;

        /// <summary>
        /// The date rollover check and most Metrics helpers dereference this. TrackEvent guards it
        /// only in parts: some reads sit inside try/catch, and the big property block is behind an
        /// explicit null check.
        /// </summary>
        public static PlayerData.Player CurrentPlayer;
        public static bool bJustStartedSession;
        public static BbhBoardTransitionFsm BoardTransition;
        public static BbhToastPopupFsm ToastPopup;
        public static BbhDialogPromptFsm DialogFsm;
        public static BbhPlayerProgressionFsm PlayerProgression;
        public static BbhQuestProgressionFsm QuestProgression;
        public static BbhAreaUpdaterFsm AreaFsm;
        public static BbhPopupLeaderboardFsm PopupLeaderFsm;
        public static BbhScreenBlockerFsm ScreenBlockerFsm;

        public static BbhMiniGame_SodaPultFsm SodaPultFsm;

        /// <summary>
        /// Keeps the running state of the hunt in progress as static fields, so any state machine
        /// can read or bump a counter without holding a reference. Reset restores most of these
        /// fields. HuntInfo, HuntInstanceFsm, SecondsInHunt, bHuntInProgress,
        /// bPrimaryObjectiveComplete, bPlaySuccessMusic and bGrazing are not touched by Reset, so
        /// they keep their values from the previous hunt unless other code sets them.
        /// </summary>
        public static class CurrentHunt
        {
            public static bool bGoingToReplay;
            public static bool bPrimaryObjectiveComplete;
            public static bool bPlaySuccessMusic;

            /// <summary>
            /// This is the one field here with a starting value, and Reset never writes to it. A
            /// change made at runtime therefore lasts across every later hunt in the session.
            /// </summary>
            public static int KillsToStartKillStreak = 2;

            public static bool bPerfect;
            public static bool bDoublePerfect;
            public static bool bKilledMonster;
            public static float SecondsInHunt;
            public static bool bStopAnimalFsms;
            public static bool bHuntHasStarted;
            public static bool bHuntInProgress;
            /// <summary>
            /// AliveAnimalList and the other list fields start as null. Reset is what first creates
            /// them, so reading them before the first Reset fails.
            /// </summary>
            public static List<BbhAnimalFsm> AliveAnimalList;
            public static bool bSpawningFinished;
            public static bool bHaveShot;
            public static bool bGrazing;

            public static BbhHuntInstanceFsm HuntInstanceFsm;
            public static List<AnimalType> AnimalKillList;

            public static List<AnimalKillReport> TrophyKillReportList;
            public static List<AnimalKillReport> CritterKillReportList;
            public static List<AnimalKillReport> BonusKillReportList;
            public static List<AnimalKillReport> SpecialKillReportList;

            public static HuntData.HuntInfo HuntInfo;

            public static int TotalScore;
            public static int RewardBullets;
            public static int CashRewarded;
            public static int JugsRewarded;

            public static bool bWasSpecialCompleted;
            public static bool bDidLeaveHuntEarly;

            public static int FemaleKillCount;
            public static int FemaleKillLimit;
            public static bool bKilledFemaleMax;

            public static int ShotsFired;
            public static int ShotsHit;
            public static float AccuracyPercentage;

            public static bool bAllowGun;

            public static int PowerupCosts;

            public static int KillStreakCount;

            public static int TotalHeadShots;

            public static bool bHaveWatchedAd;

            /// <summary>
            /// Restores per-hunt counters, flags and lists for a fresh hunt, and also starts the
            /// hunt music through SoundPlayer.HuntMusic(true). Because of that side effect, calling
            /// Reset at a point that is not a hunt start still begins playback.
            /// </summary>
            public static void Reset()
            {
                Bbh.CurrentHunt.bHaveWatchedAd = false;
                Bbh.CurrentHunt.bGoingToReplay           = false;

                Bbh.CurrentHunt.TotalHeadShots = 0;

                Bbh.CurrentHunt.KillStreakCount          = 0;

                Bbh.CurrentHunt.bKilledFemaleMax         = false;
                // The limit goes back to 1 and the count to 0 on every reset. The flag that marks
                // the maximum as reached is cleared together with them, so all three always begin
                // a hunt in step.
                Bbh.CurrentHunt.FemaleKillLimit          = 1;
                Bbh.CurrentHunt.FemaleKillCount          = 0;

                Bbh.CurrentHunt.CashRewarded             = 0;
                Bbh.CurrentHunt.JugsRewarded             = 0;
                Bbh.CurrentHunt.RewardBullets            = 0;
                Bbh.CurrentHunt.TotalScore               = 0;

                // Each list is replaced with a new instance instead of being cleared. Any code
                // still holding a reference to the old list keeps the previous hunt's entries, and
                // its later additions are not seen through these fields.
                Bbh.CurrentHunt.BonusKillReportList      = new List<AnimalKillReport>();
                Bbh.CurrentHunt.SpecialKillReportList    = new List<AnimalKillReport>();
                Bbh.CurrentHunt.CritterKillReportList    = new List<AnimalKillReport>();
                Bbh.CurrentHunt.TrophyKillReportList     = new List<AnimalKillReport>();

                Bbh.CurrentHunt.bStopAnimalFsms          = false;
                Bbh.CurrentHunt.bHuntHasStarted          = false;

                // Each call plays the hunt music again and overwrites the stored handle. The music
                // is started partway through the reset, after the kill-report lists are rebuilt
                // but before the alive-animal list and shot counters are cleared.
                Bbh.SoundPlayer.HuntMusic(true);

                Bbh.CurrentHunt.AnimalKillList           = new List<AnimalType>();

                Bbh.CurrentHunt.bHaveShot                = false;
                Bbh.CurrentHunt.bSpawningFinished        = false;
                Bbh.CurrentHunt.AliveAnimalList          = new List<BbhAnimalFsm>();
                Bbh.CurrentHunt.bWasSpecialCompleted     = false;
                Bbh.CurrentHunt.bDidLeaveHuntEarly       = false;
                Bbh.CurrentHunt.bKilledMonster           = false;

                Bbh.CurrentHunt.ShotsFired               = 0;
                Bbh.CurrentHunt.ShotsHit                 = 0;
                // Shots fired and hit are zeroed together with the derived accuracy. This keeps
                // the three consistent, so a percentage left over from the last hunt cannot show
                // while the counts read zero.
                Bbh.CurrentHunt.AccuracyPercentage       = 0.0f;

                Bbh.CurrentHunt.bAllowGun                = false;
                Bbh.CurrentHunt.bPerfect                 = false;
                Bbh.CurrentHunt.bDoublePerfect           = false;

                Bbh.CurrentHunt.PowerupCosts             = 0;
            }
        }

        /// <summary>
        /// Keeps per-session minigame values as statics, in the same way CurrentHunt does for
        /// hunts. Reset leaves MinigameType and NumOfTargetsHit alone. MinigameType must be set to
        /// the right activity before SoundPlayer.MiniGameMusic(true) is called.
        /// </summary>
        public static class CurrentMinigame
        {
            /// <summary>
            /// SoundPlayer.MiniGameMusic switches on this value to choose the music track. A type
            /// it does not list raises a debug assertion there.
            /// </summary>
            public static ActivityType MinigameType;
            public static bool bHasStarted;
            public static bool bHasEnded;
            public static float StartingTimeLimit;
            public static float Time;
            public static float MaxAmountOfTime;
            public static int AvailableTargetCount;
            public static int TargetHitCount;
            public static int AccuracyTargetsHit;
            public static int ShotCount;
            public static int Score;
            public static int CashEarned;
            public static float Accuracy;
            public static int NumOfTargetsHit;

            /// <summary>
            /// Zeroes the clock, score, accuracy, target and shot counters and both flags. It sets
            /// MaxAmountOfTime back to its fixed length on every call. StartingTimeLimit returns to
            /// 0, so any limit needed for the next session has to be assigned after this runs.
            /// </summary>
            public static void Reset()
            {
                Bbh.CurrentMinigame.bHasStarted             = false;
                Bbh.CurrentMinigame.bHasEnded               = false;
                Bbh.CurrentMinigame.Time                    = 0.0f;
                Bbh.CurrentMinigame.MaxAmountOfTime         = 45.0f;//If you change this, you have to change the minigameTweens as well
                Bbh.CurrentMinigame.StartingTimeLimit       = 0f;
                Bbh.CurrentMinigame.Score                   = 0;
                Bbh.CurrentMinigame.Accuracy                = 0;
                Bbh.CurrentMinigame.AvailableTargetCount    = 0;
                Bbh.CurrentMinigame.TargetHitCount          = 0;
                Bbh.CurrentMinigame.AccuracyTargetsHit      = 0;
                Bbh.CurrentMinigame.ShotCount               = 0;
                Bbh.CurrentMinigame.CashEarned              = 0;
            }
        }

        /// <summary>
        /// A thin wrapper so callers write Bbh.Strings.Lookup. Lookups only work after Init has run
        /// LgStringsData.Init with the sheet data.
        /// </summary>
        public static class Strings
        {
            public static string Lookup(string key)
            {
                return LgStringsData.Lookup(key);
            }

            /// <summary>
            /// The params overload forwards the insert values unchanged to LgStringsData, which
            /// merges them into the looked-up text.
            /// </summary>
            public static string Lookup(string key, params object[] insert)
            {
                return LgStringsData.Lookup(key, insert);
            }
        }

        /// <summary>
        /// Safari window bounds, held as doubles. IsSafariActive compares SafariEndDate against the
        /// most recent server timestamp, and treats any value of 0 or below as meaning no safari is
        /// scheduled.
        /// </summary>
        public static double SafariStartDate;
        public static double SafariEndDate;
        public static string[] SafariHuntIds;

        public static bool bShowSafariResults;
        public static string SafariSpecialReward;
        public static bool bOpenSafariLeaderboard;
        public static int SafariBulletsEarned;

        /// <summary>
        /// Both events use the nested SafariEvent data class declared further down, which holds
        /// start and end dates, an area id and a reward code.
        /// </summary>
        public static SafariEvent CurrentSafariEventInfo;
        public static SafariEvent UpcomingSafariEventInfo;
        public static List<UnityEngine.Vector3> SafariTierRewardList;
        public static List<SafariEvent> SafariEventList;

        public static double TimeTrackStart;
        public static double TimeTrackEnd;

        public static double TotalTimeLoading_Start;
        public static double TotalTimeLoading_End;
        public static double TimeWaitingForBundles;

        public static UnityEngine.GameObject TransactionBar;

        public static CharacterMessageQueue CharacterMessages;

        public static bool SeenServerMessage;

        public static string LeaderboardId_SafariTrophy;
        public static string LeaderboardId_StarsEarned;
        public static string LeaderboardId_HuntsPlayed;
        public static string LeaderboardId_PlayerLevel;
        public static string LeaderboardId_HuntScore;

        public static string DisabledShareStories;
        /// <summary>
        /// Per-platform bloom strengths, kept as mutable statics so they can be changed at runtime.
        /// The WebGL value starts at half the web player value.
        /// </summary>
        public static float BloomIntensity_WebPlayer = 0.5f;
        public static float BloomIntensity_WebGL = 0.25f;

        public static string DebugLoginStatus;
        public static ScreenSize ScreenSize;
        public static UnityEngine.Vector2 OriginalScreenPixels;
        public static UnityEngine.Vector2 ScreenDimensions;
        public static string DeviceGeneration;

        public static bool bSetResolution;

        public static bool bFacebookEnabled;

        /// <summary>
        /// A flag that other code reads at the next board transition to decide whether to unload
        /// assets. This class only declares it.
        /// </summary>
        public static bool bNeedToUnloadAssetsOnNextTransition;
        public static bool _bEnableFastPlay;
        public static bool _bEnableLinearMap;

        /// <summary>
        /// A session-wide switch. Nothing in this class checks it before calling the Leaderboards
        /// manager.
        /// </summary>
        public static bool LeaderboardReportingEnabled;

        public static DateTime LoginDateTime;
        public static int DaysLeftInTournament;
        public static bool bJustPlayedTournamentHunt;

        public static bool bHaveSeenLikePrompt;
        public static bool bHaveSeenFacebookRatePrompt;
        public static bool bHaveSeenFeedbackPrompt;

        public static int HuntsCompletedThisSession;
        public static bool bHaveShownPopupAdAfterLastHunt;
        public static bool WereHighscoresReset;
        public static bool WereQuestsReset;

        public static bool bHaveSeenMinigameReady_Pappy;
        public static bool bHaveSeenMinigameReady_DuckHunt;
        public static bool bHaveSeenMinigameReady_NightOfTheGnomes;//Not being used currently
        public static bool bHaveSeenMinigameReady_TireFire;
        public static bool bHaveSeenMinigameReady_ShootingShack;
        public static bool bHaveSeenMinigameReady_SodaPult;

        public static bool bCanShowToast;

        public static bool bAllowMenuHudClicks;

        public static bool bHaveReported_CantWatchAds;

        public static bool bIsDevUser;

        public static BbhBackgroundDownloadFsm BackgroundDownloader;

        public static float TargetMovementMagnitude;

        public static LgJsonArray<BbhFsmMessages.Server.TransactionEntry> _MissedTransactions_Jugs;
        public static LgJsonArray<BbhFsmMessages.Server.TransactionEntry> _MissedTransactions_Cash;

        #region Static Methods

        /// <summary>
        /// Needs three things to report an active safari. The node server manager must exist,
        /// SafariEndDate must be positive, and that end date must be later than the latest server
        /// timestamp. Example: an end of 1000 against a timestamp of 900 returns true, while a
        /// timestamp of 1000 or more returns false. SafariStartDate is not checked, so an event
        /// whose start is still ahead already counts as active.
        /// </summary>
        public static bool IsSafariActive()
        {
            bool active = false;
            // Checking Server first means the property lookup is done before the timestamp call is
            // reached. It also makes the method return false while no server manager is
            // registered.
            if(Server != null)
            {
                // A zero or negative end date is read as no safari at all. The server timestamp is
                // then never requested.
                if(Bbh.SafariEndDate > 0.0f)
                {
                    if(Bbh.SafariEndDate > Bbh.Server.GetMostRecentServerTimestamp())
                    {
                        active = true;
                    }
                }
            }

            return active;
        }

        /// <summary>
        /// Returns false for a null or empty id without comparing. Otherwise it returns true only
        /// on an exact, case-sensitive match with the dev safari id.
        /// </summary>
        public static bool IsDevSafari(string id)
        {
            bool dev = false;
            if(!string.IsNullOrEmpty(id))
            {
                dev = (id == "SafariEvent_DEV");
            }
            return dev;
        }

        /// <summary>
        /// Reads a float tunable and widens it to double. If the key is missing, the fixed default
        /// offset is used. GameTunables must already be assigned, because the dictionary is
        /// dereferenced directly.
        /// </summary>
        public static double SafariEpochOffset()
        {
            return GameTunables.TryGetValue<float>("SafariEpochOffset", -28800.0f);
        }

        /// <summary>
        /// Builds the static game data in a fixed order and resets the sound handles. A second call
        /// rebuilds the character message queue, which drops any queued messages, and runs every
        /// data Init again. Sounds already playing are not stopped.
        /// </summary>
        public static void Init()
        {
            // Replaced with a fresh queue on each Init, so messages queued before a re-init are
            // lost.
            CharacterMessages        = new CharacterMessageQueue();

            BundledContentData.Init();
            AreaData.Init();
            HuntData.Init();
            GunData.Init();
            StoreData.Init();
            QuestData.Init();
            AnimalData.Init();
            TrophyExtendedData.Init();
            SpawnDataLoader.Init();
            LevelData.Init();
            ExperienceData.Init();
            PowerupData.Init();
            HuntObjectivesData.Init();
            // The string table is built from XlsData together with an override sheet named
            // "Strings" from BbhMainFsm. That makes XlsData, and whatever GetOverrideSheet reads,
            // preconditions for this step.
            LgStringsData.Init(Bbh.XlsData, BbhMainFsm.GetOverrideSheet("Strings"));
            HintsData.Init();
            WeeklyRewardData.Init();
            NewsData.Init();
            MinigameData.Init();
            GunSkinData.Init();
            IconData.Init();

            // Only zeroes the stored music handles and the menu-music flag. If a track is still
            // playing, its handle is forgotten, so the stop calls in SoundPlayer can no longer
            // reach it.
            Bbh.SoundPlayer.Init();

            // Starts the Android text-to-speech engine through the Etcetera plugin as the last
            // step of Init.
            Prime31.EtceteraAndroid.initTTS();
        }

        /// <summary>
        /// Each of these properties resolves the manager through the core on every access and
        /// caches nothing. After LgCoreLoader.ReloadCore, the next access returns whatever the
        /// reloaded core has registered.
        /// </summary>
        public static BbhPurchaseManager Purchase
        {
            get{ return LgCoreLoader.GetCore().GetManager<BbhPurchaseManager>(); }
        }

        public static IBbhMediabrixManager Mediabrix
        {
            get { return LgCoreLoader.GetCore().GetManager<IBbhMediabrixManager>(); }
        }

        /// <summary>
        /// IsSafariActive and many other methods in this class use this property. It goes through
        /// GetManager rather than TryGetManager, so code that needs to allow for a missing server
        /// checks for null itself, as IsSafariActive does.
        /// </summary>
        public static IBbhNodeServerManager Server
        {
            get { return LgCoreLoader.GetCore().GetManager<IBbhNodeServerManager>(); }
        }

        public static IBbhSupersonicManager Supersonic
        {
            get
            {
                return LgCoreLoader.GetCore().GetManager<IBbhSupersonicManager>();
            }
        }
        public static IBbhLeaderboardManager Leaderboards
        {
            get { return LgCoreLoader.GetCore().GetManager<IBbhLeaderboardManager>(); }
        }

        public static IBbhOpenGraphManager OpenGraph
        {
            get { return LgCoreLoader.GetCore().GetManager<IBbhOpenGraphManager>(); }
        }

        /// <summary>
        /// Shows or hides the transaction bar and restarts the shine effect on its child named
        /// "Shine". TransactionBar must be assigned, and that child must carry a LabelShine
        /// component.
        /// </summary>
        public static void ShowTransactionSpinner(bool enable)
        {
            TransactionBar.SetActive(enable);
            // The shine restart runs on both show and hide calls. It depends on
            // GameObjectFindChild finding the child even after the bar has just been deactivated.
            GameObjectFindChild(TransactionBar, "Shine").GetComponent<LabelShine>().Restart = true;
        }

        /// <summary>
        /// Prepares a fresh Facebook prompt and reloads the core scene. When Facebook is enabled,
        /// it first clears the device's stored login flag, writes prefs to disk and logs out. In
        /// both branches it asks the server manager to prompt for a Facebook login.
        /// </summary>
        public static void FacebookLoginReloadCore()
        {
            if(bFacebookEnabled)
            {
                LogError("Reloading the Core for facebook!");
                // Clears all of our session/log in data associated with facebook - used to force the game to log out of Facebook
                UnityEngine.PlayerPrefs.SetInt("UserLoggedIntoFacebookDevice", 0);
                // PlayerPrefs are written to disk before the core reload, so the cleared login
                // flag is stored before the reload begins.
                UnityEngine.PlayerPrefs.Save();
                ILgFacebookManager.FacebookManager.Logout();
                // This runs before ReloadCore, on the server manager instance that exists at this
                // moment.
                Bbh.Server.SetShouldPromptFacebookLogin(true);
            }
            else
            {
                Bbh.Server.SetShouldPromptFacebookLogin(true);
            }
            // Runs in both branches as the final step. The scene name passed in selects which core
            // is reloaded.
            LgCoreLoader.ReloadCore("BbhMain");
        }

        /// <summary>
        /// Converts the latest server timestamp to a day-of-year number and compares it with the
        /// player's saved day. Example: a DayLastSaved of 41 against a server day of 42 clears the
        /// challenge jug list and friend notification list, resets minigame timers, clears the
        /// tournament recap flag, resets daily quests and saves. A second call on day 42 does
        /// nothing.
        /// </summary>
        public static void CheckForDateRollOver()
        {
            int dayNow = LgDateTime.EpochToDayOfYear(Bbh.Server.GetMostRecentServerTimestamp());
            // Only the day-of-year number is compared. This means two timestamps with the same day
            // number in different years count as the same day.
            if(Bbh.CurrentPlayer.DayLastSaved != dayNow)
            {
                // The new day is written before any of the resets. The save made inside
                // ResetDailyQuests therefore already records it.
                Bbh.CurrentPlayer.DayLastSaved = dayNow;

                Bbh.CurrentPlayer.JugsCollectedOnChallengeHunt.Clear();

                Bbh.AreaFsm.ResetMinigameTimers();

                Bbh.CurrentPlayer.FriendsSentNotificationsTo.Clear();

                Bbh.CurrentPlayer.bHaveSeenTournamentRecap = false;

                // ResetDailyQuests saves the game on its own. The SaveGame call that follows
                // writes again after the whole rollover has finished.
                Bbh.ResetDailyQuests();

                // This will save it to the player the right way
                Bbh.Server.SaveGame();
            }
        }

        /// <summary>
        /// Private, so daily quests are only reset from the rollover check. It always saves
        /// immediately after the quest progression reset.
        /// </summary>
        private static void ResetDailyQuests()
        {
            Bbh.QuestProgression.ResetDailyQuests();
            Bbh.Server.SaveGame();
        }

        /// <summary>
        /// Broadcasts a fatal-error message that carries the given text to every listener through
        /// the FSM manager. It uses GetManager, not TryGetManager, so it counts on the FSM manager
        /// being registered.
        /// </summary>
        public static void FatalError(string error)
        {
            LgCoreLoader.GetCore().GetManager<BelviMex.ILgFsmManager>().BroadcastMessage(BbhFsmMessages.Application.FatalError.Create(error), true);
        }

        #endregion

        /// <summary>
        /// A plain data holder for one safari entry, with start and end dates held as doubles, an
        /// area id and a reward code. It has no logic, so anything that validates the dates does so
        /// elsewhere.
        /// </summary>
        public class SafariEvent
        {
            public double   startDate;
            public double   endDate;
            public string   areaId;
            public string   rewardCode;
        }

        /// Class is designed to track certain metrics that we need to show for stats or validation
        public static class Metrics
        {
            /// <summary>
            /// Sets one property on the metrics manager if one is registered. With no manager, the
            /// call is silently dropped.
            /// </summary>
            public static void AddProperty(string name, object data)
            {
                ILgMetricsManager metrics = LgCoreLoader.GetCore().TryGetManager<ILgMetricsManager>();
                if(metrics != null)
                {
                    metrics.AddProperty(name, data);
                }
            }

            /// <summary>
            /// Pushes a broad snapshot of player, currency, progression and segmentation properties
            /// onto the metrics manager, then tracks the named event. It does nothing unless a
            /// metrics manager is registered. Facebook and node server managers are optional, and
            /// their properties are skipped when they are absent.
            /// </summary>
            public static void TrackEvent(string eventName)
            {
                // We only want to poke this data for properties, not for the fb components...
                ILgFacebookManager fbManagerCast        = LgCoreLoader.GetCore().TryGetManager<ILgFacebookManager>();
                ILgNodeServerManager nsManager          = LgCoreLoader.GetCore().TryGetManager<ILgNodeServerManager>();
                ILgMetricsManager metricsCast           = LgCoreLoader.GetCore().TryGetManager<ILgMetricsManager>();
                if(metricsCast != null)
                {
                    // Name & fbID
                    if(fbManagerCast != null)
                    {
                        // Each risky lookup gets its own empty try/catch, so a missing Facebook
                        // profile, server or player only drops that one property while the rest
                        // are still sent.
                        try { metricsCast.AddProperty("Name", fbManagerCast.Me.Name ); } catch {};
                        try { metricsCast.AddProperty("fbID", fbManagerCast.Me.Id ); } catch {};

                        // The friend count needs both a current player and a cached friend list.
                        // It is sent as the list's Count.
                        if(Bbh.CurrentPlayer != null && fbManagerCast.CachedFriendList != null)
                        {
                            metricsCast.AddProperty("FriendCount", fbManagerCast.CachedFriendList.Count);
                        }
                    }

                    // UserId
                    try { metricsCast.AddProperty("UserId", LgPlayfab.ILgPlayfabManager.PlayfabManager.PlayfabId); } catch {};

                    // CashOnHand
                    try { metricsCast.AddProperty("Cash", Bbh.Server.Cash); } catch {};

                    // JugsOnHand
                    try { metricsCast.AddProperty("Jugs", Bbh.Server.Jugs); } catch {};

                    // Reads through CurrentPlayer with no null check. The try/catch here is what
                    // keeps a missing player from stopping the event.
                    try { metricsCast.AddProperty("CurrentHunt", Bbh.CurrentPlayer.MapPositionHuntUid); } catch {};

                    // ServerTime
                    try { metricsCast.AddProperty("ServerTime", Bbh.Server.GetMostRecentServerTimestamp()); } catch {};

                    // This block is not wrapped in try/catch. Once CurrentPlayer is non-null, its
                    // LevelInfo and Metrics objects must be present too, or the exception reaches
                    // the caller and the event is never tracked.
                    if(Bbh.CurrentPlayer != null)
                    {
                        metricsCast.AddProperty("PlayerLevel", Bbh.CurrentPlayer.LevelInfo.Level);
                        metricsCast.AddProperty("MetricsOpenStoreCount", Bbh.CurrentPlayer.Metrics.OpenedStoreCount);
                        metricsCast.AddProperty("HasSpentRealCash", Bbh.CurrentPlayer.Metrics.HasPurchasedAnything);
                        metricsCast.AddProperty("HasSpentRealCash", Bbh.CurrentPlayer.Metrics.HasPurchasedAnything);
                        metricsCast.AddProperty("TrophyCount", Bbh.CurrentPlayer.Metrics.SafariTrophyTotal);
                        metricsCast.AddProperty("SafarisPlayed", Bbh.CurrentPlayer.Metrics.SafariTicketsUsed);
                        metricsCast.AddProperty("SafariEventsParticipated", Bbh.CurrentPlayer.Metrics.SafariEventsParticipatedIn);

                        metricsCast.AddProperty("TotalPappyPlays", Bbh.CurrentPlayer.Metrics.TotalPappyGamePlayed);
                        metricsCast.AddProperty("TotalDuckHuntPlays", Bbh.CurrentPlayer.Metrics.TotalDuckHuntGamePlayed);
                        metricsCast.AddProperty("TotalShootingShackPlays", Bbh.CurrentPlayer.Metrics.TotalShootingShackGamePlayed);
                        metricsCast.AddProperty("TotalSodaPultPlays", Bbh.CurrentPlayer.Metrics.TotalSodaPultGamePlayed);


                        metricsCast.AddProperty("TotalNumberMonsterBucksKilled", Bbh.CurrentPlayer.Metrics.TotalNumberMonsterBucksKilled);
                        metricsCast.AddProperty("TotalHuntsPlayed", Bbh.CurrentPlayer.Metrics.TotalHuntsPlayed);
                        metricsCast.AddProperty("PlayerProgressStep", Bbh.CurrentPlayer.Metrics.PlayerProgressionStep);
                        metricsCast.AddProperty("TotalNumberOfPowerUpsEverUsed", Bbh.CurrentPlayer.Metrics.TotalPowerUpsUsed);
                        metricsCast.AddProperty("GunEquipedSlotA", Bbh.CurrentPlayer.Metrics.GunEquipedSlotA);
                        metricsCast.AddProperty("GunEquipedSlotB", Bbh.CurrentPlayer.Metrics.GunEquipedSlotB);

                        metricsCast.AddProperty("ReningtonM250Unlocked", Bbh.CurrentPlayer.Metrics.ReningtonM250Unlocked);
                        metricsCast.AddProperty("HavokUnlocked", Bbh.CurrentPlayer.Metrics.HavokUnlocked);
                        metricsCast.AddProperty("HuntmasterUnlocked", Bbh.CurrentPlayer.Metrics.HuntmasterUnlocked);

                        // The API server address is added only when the node server manager can be
                        // found.
                        if(nsManager != null)
                        {
                            metricsCast.AddProperty("ApiServer", nsManager.GetApiServer());
                        }

                        metricsCast.AddProperty("IsDevUser", Bbh.bIsDevUser);
                        metricsCast.AddProperty("TotalNumberOfLogins", Bbh.CurrentPlayer.Metrics.TotalNumberOfLogins);

                        // Currency totals are refreshed only when PlayerProgression exists,
                        // immediately before TotalPurchased is read. The friend invite total is
                        // sent as a string, unlike the other numeric properties.
                        if(Bbh.PlayerProgression != null)
                        {
                            Bbh.CurrentPlayer.Metrics.UpdateCurrencyMetrics();
                            // TotalRealCashSpent
                            metricsCast.AddProperty("TotalRealCashSpent", Bbh.CurrentPlayer.Metrics.TotalPurchased);

                            // TotalNumberOfFriendInvites
                            metricsCast.AddProperty("TotalNumberOfFriendInvites", Bbh.PlayerProgression.GetTotalNumberFriendInvites().ToString());

                            // TotalSuperSonicAds
                            metricsCast.AddProperty("TotalSuperSonicAds", Bbh.CurrentPlayer.Metrics.TotalSuperSonicAds);

                            // TotalRallyAds
                            metricsCast.AddProperty("TotalRallyAds", Bbh.CurrentPlayer.Metrics.TotalRallyAds);

                            // TotalNumberOfJugsEverCollected
                            metricsCast.AddProperty("TotalNumberOfJugsEverCollected", Bbh.CurrentPlayer.Metrics.TotalNumberOfJugsEverCollected);

                            // TotalAmountOfCashEverCollected
                            metricsCast.AddProperty("TotalAmountOfCashEverCollected", Bbh.CurrentPlayer.Metrics.TotalAmountOfCashEverCollected);
                        }

                        // Segmentation data
                        metricsCast.AddProperty("SegmentDayOfYear", Bbh.CurrentPlayer.Metrics.SegmentDayOfYear);
                        // The day, month, week and segment values are read straight from the
                        // player's metrics. They are sent as they are, without being recomputed
                        // here.
                        metricsCast.AddProperty("SegmentDayOfMonth", Bbh.CurrentPlayer.Metrics.SegmentDayOfMonth);
                        metricsCast.AddProperty("SegmentMonth", Bbh.CurrentPlayer.Metrics.SegmentMonth);
                        metricsCast.AddProperty("SegmentWeekOfYear", Bbh.CurrentPlayer.Metrics.SegmentWeekOfYear);
                        metricsCast.AddProperty("SegmentDayString", Bbh.CurrentPlayer.Metrics.SegmentDayString);
                        metricsCast.AddProperty("Segment", Bbh.CurrentPlayer.Segment);
                    }

                    // Runs last so the event is tracked after all of the properties above have
                    // been added to the manager.
                    metricsCast.TrackEvent(eventName);
                }
            }


            /// <summary>
            /// Sends a Facebook analytics event with added Platform, browser and spending entries.
            /// The caller's dictionary is changed in place. Any exception inside is caught, so a
            /// failure drops the event silently instead of reaching the caller.
            /// </summary>
            public static void TrackFacebookEvent(string eventName, System.Collections.Generic.Dictionary<string, object> data = null)
            {
                ILgFacebookManager fbManagerCast        = LgCoreLoader.GetCore().TryGetManager<ILgFacebookManager>();

                if(fbManagerCast != null)
                {
                    try
                    {
                        if(data == null)
                        {
                            data = new System.Collections.Generic.Dictionary<string, object>();
                        }

                        // Dictionary.Add throws when a key already exists. If the caller's data
                        // already has "Platform", "WebBrowser", "WebBrowserVersion" or
                        // "HasSpentRealCash", the catch swallows the error and nothing is sent.
                        data.Add("Platform", UnityEngine.Application.platform.ToString());

                        // Browser details are added only on web builds, and only when a web player
                        // manager is registered.
                        if(LgBaseClass.IsWeb() || LgBaseClass.IsWebGL())
                        {
                            ILgWebplayerManager webObj = LgCoreLoader.GetCore().TryGetManager<ILgWebplayerManager>();
                            if(webObj != null)
                            {
                                data.Add("WebBrowser", webObj.Browser);
                                data.Add("WebBrowserVersion", webObj.BrowserVersion);
                            }
                        }

                        // Both the player and its Metrics are checked with the IsNullOrEmpty
                        // extension before HasPurchasedAnything is read.
                        if(!Bbh.CurrentPlayer.IsNullOrEmpty() && !Bbh.CurrentPlayer.Metrics.IsNullOrEmpty())
                        {
                            data.Add("HasSpentRealCash", Bbh.CurrentPlayer.Metrics.HasPurchasedAnything);
                        }

                        fbManagerCast.TrackEvent(eventName, null, data);
                    }
                    catch{}
                }
            }

            /// <summary>
            /// Sets a user-level metric through the metrics manager. With no manager registered,
            /// the value is dropped.
            /// </summary>
            public static void UserMetrics_Set(string key, object value)

            {
                ILgMetricsManager metricsCast   = LgCoreLoader.GetCore().TryGetManager<ILgMetricsManager>();
                if(metricsCast != null)
                {
                    metricsCast.UserMetrics_Set(key, value);
                }
            }

            /// <summary>
            /// Does not talk to the metrics manager itself. It only asks the player's metrics to
            /// refresh their currency values, and only when PlayerProgression is set.
            /// </summary>
            public static void UserMetrics_SetCurrency()
            {
                if(Bbh.PlayerProgression != null)
                {
                    Bbh.CurrentPlayer.Metrics.UpdateCurrencyMetrics();
                }
            }

            /// <summary>
            /// Adds to a user-level metric. With no manager registered, the call is silently
            /// ignored.
            /// </summary>
            public static void UserMetrics_Add(string key, object value)
            {
                ILgMetricsManager metricsCast   = LgCoreLoader.GetCore().TryGetManager<ILgMetricsManager>();
                if(metricsCast != null)
                {
                    metricsCast.UserMetrics_Add(key, value);
                }
            }

            /// <summary>
            /// Passes the amount to the manager's revenue call. Nothing here converts currency or
            /// checks the sign of the amount.
            /// </summary>
            public static void UserMetrics_AddRevenue(float amount)
            {
                ILgMetricsManager metricsCast   = LgCoreLoader.GetCore().TryGetManager<ILgMetricsManager>();
                if(metricsCast != null)
                {
                    metricsCast.UserMetrics_Add_Revenue(amount);
                }
            }

            /// <summary>
            /// The email is stored on CurrentPlayer only when a metrics manager exists. Without
            /// one, the player record is left unchanged as well. The manager receives it under the
            /// "$email" key.
            /// </summary>
            public static void UserMetrics_AddEmail(string email)
            {
                ILgMetricsManager metricsCast   = LgCoreLoader.GetCore().TryGetManager<ILgMetricsManager>();
                if(metricsCast != null)
                {
                    Bbh.CurrentPlayer.PlayerEmail = email;
                    metricsCast.UserMetrics_Set("$email", email);
                }
            }

            /// <summary>
            /// Forwards the increment only for primitive values, as judged by
            /// LgJsonNode.IsPrimitiveType. Any other type is ignored without an error. The metaId
            /// default is passed through unchanged.
            /// </summary>
            public static void IncrementMetaUserProperty(string property, object value, string metaId = "000000")
            {
                // value.GetType() throws on a null value, so callers must always pass a non-null
                // object.
                if(LgJsonNode.IsPrimitiveType(value.GetType()))
                {
                    ILgMetricsManager metricsCast = LgCoreLoader.GetCore().TryGetManager<ILgMetricsManager>();
                // Inside the primitive check this assertion always holds. It cannot fire on this
                // path.
                LgBaseClass.DebugAssert(LgJsonNode.IsPrimitiveType(value.GetType()), string.Empty);
                    if(metricsCast != null)
                    {
                        metricsCast.UserMetrics_Add(property, value, metaId);
                    }
                }
            }

            /// <summary>
            /// Unlike IncrementMetaUserProperty, this does no type check, so any object is handed
            /// to the manager's set-once call.
            /// </summary>
            public static void SetOnceMetaUserProperty(string property, object value, string metaId = "000000")
            {
                ILgMetricsManager metricsCast = LgCoreLoader.GetCore().TryGetManager<ILgMetricsManager>();
                if(metricsCast != null)
                {
                    metricsCast.UserMetrics_SetOnce(property, value, metaId);
                }
            }
        }

        /// Class contains ALL of the logic needed for playing SFX and Music within the game itself
        public static class SoundPlayer
        {
            /// <summary>
            /// Handles returned by the audio manager's Play call. A value of 0 means nothing is
            /// being tracked. The Stop and SetVolume calls below act on these handles, so a handle
            /// that has been overwritten can no longer stop its own track.
            /// </summary>
            private static int _CurrentHuntMusicId;
            private static int _CurrentHuntKillStreakMusicId;
            private static int _CurrentHuntResultMusicId;
            private static int _CurrentMiniGameResultMusicId;
            private static int _CurrentMiniGameMusicId;
            private static int _CurrentMenuMusicId = 0;
            private static int _CurrentKillCamMusicId;

            /// <summary>
            /// Zeroes every handle and clears the menu flag. Init calls this, so anything still
            /// playing at that point cannot be stopped through these fields.
            /// </summary>
            public static void Init()
            {
                Bbh.SoundPlayer._CurrentMenuMusicId                 = 0;
                Bbh.SoundPlayer._CurrentHuntMusicId                 = 0;
                Bbh.SoundPlayer._CurrentHuntKillStreakMusicId       = 0;
                Bbh.SoundPlayer._CurrentHuntResultMusicId           = 0;
                Bbh.SoundPlayer._CurrentMiniGameResultMusicId       = 0;
                Bbh.SoundPlayer._CurrentMiniGameMusicId             = 0;
                Bbh.SoundPlayer._CurrentKillCamMusicId              = 0;
                Bbh.SoundPlayer.MenuMusicPlaying                    = false;
            }

            /// <summary>
            /// Plays the coin effect once per call, and only when the core sound bank and that
            /// entry are both loaded.
            /// </summary>
            public static void BarfCoinSounds(bool bDidFinishCoinNoise)
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;

                    sfxToPlay = Sounds_Core_SfxBank.Sfx.CoinSoundEffect;
                    if(sfxToPlay != null)
                    {
                        LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                    }
                }
            }

            public static void RecievedStarSound()
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;
                    sfxToPlay = Sounds_Core_SfxBank.Sfx.DingAwardSound;
                    if(sfxToPlay != null)
                    {
                        LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                    }
                }
            }

            /// <summary>
            /// Picks one of eight announcer lines using the value from LgRandom.RandomInt(0, 7). A
            /// value outside the listed cases leaves sfxToPlay null, and the null check then skips
            /// playback.
            /// </summary>
            public static void PlayAnnouncerKillStreak()
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;
                    int soundNumber = LgRandom.RandomInt(0, 7);

                    switch(soundNumber)
                    {
                    case(0):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Announcer_KillStreak1;
                        break;
                    case (1):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Announcer_KillStreak2;
                        break;
                    case (2):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Announcer_KillStreak3;
                        break;
                    case (3):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Announcer_KillStreak4;
                        break;
                    case (4):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Announcer_KillStreak5;
                        break;
                    case (5):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Announcer_KillStreak6;
                        break;
                    case (6):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Announcer_KillStreak7;
                        break;
                    case (7):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Announcer_KillStreak8;
                        break;
                    }

                    if(sfxToPlay != null)
                    {
                        LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                    }
                }
            }

            /// <summary>
            /// Returns the audio manager's handle for the burning sound so the caller can stop or
            /// adjust it later. It returns 0 when the bank or the entry is missing.
            /// </summary>
            public static int PlayFlameAudioEffect()
            {
                int musicID = 0;
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;
                    sfxToPlay = Sounds_Core_SfxBank.Sfx.FireBurning;

                    if(sfxToPlay != null)
                    {
                        musicID = LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                    }
                }

                return musicID;
            }

            public static void WoodBreakingAudio()
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;
                    sfxToPlay = Sounds_Core_SfxBank.Sfx.WoodBreaking;

                    if(sfxToPlay != null)
                    {
                        LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                    }
                }
            }

            public static void BellDingAudio()
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;
                    sfxToPlay = Sounds_Core_SfxBank.Sfx.BellDing;

                    if(sfxToPlay != null)
                    {
                        LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                    }
                }
            }

            public static void ChristmasBells()
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;
                    sfxToPlay = Sounds_Core_SfxBank.Sfx.ChristmasBells;

                    if(sfxToPlay != null)
                    {
                        LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                    }
                }
            }

            public static void DuckHuntBonusAudio()
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;
                    sfxToPlay = Sounds_Core_SfxBank.Sfx.DuckHunt_DuckHuntBonus;

                    if(sfxToPlay != null)
                    {
                        LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                    }
                }
            }

            /// <summary>
            /// Plays the same bank entry as DuckHuntBonusAudio and ShootingShackBonusAudio.
            /// </summary>
            public static void SodaPultBonusAudio()
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;
                    sfxToPlay = Sounds_Core_SfxBank.Sfx.DuckHunt_DuckHuntBonus;

                    if(sfxToPlay != null)
                    {
                        LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                    }
                }
            }

            public static void ShootingShackBonusAudio()
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;
                    sfxToPlay = Sounds_Core_SfxBank.Sfx.DuckHunt_DuckHuntBonus;

                    if(sfxToPlay != null)
                    {
                        LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                    }
                }
            }

            /// <summary>
            /// Picks one of four wing-flap sounds using the value from RandomInt(0, 3). A value
            /// without a matching case plays nothing.
            /// </summary>
            public static void PlayRandomWingFlutteringSound()
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;
                    int soundNumber = LgRandom.RandomInt(0, 3);
                    switch(soundNumber)
                    {
                    case (0):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.WingFlapBirds1;
                        break;
                    case (1):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.WingFlapBirds2;
                        break;
                    case (2):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.WingFlapBirds3;
                        break;
                    case (3):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.WingFlapBirds4;
                        break;
                    }

                    if(sfxToPlay != null)
                    {
                        LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                    }
                }
            }

            /// <summary>
            /// Works in the same way as the announcer picker, but chooses among eight duck calls.
            /// </summary>
            public static void PlayDuckCall()
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;
                    int soundNumber = LgRandom.RandomInt(0, 7);
                    switch(soundNumber)
                    {
                    case (0):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Mallard_DuckCall1;
                        break;
                    case (1):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Mallard_DuckCall2;
                        break;
                    case (2):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Mallard_DuckCall3;
                        break;
                    case (3):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Mallard_DuckCall4;
                        break;
                    case (4):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Mallard_DuckCall5;
                        break;
                    case (5):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Mallard_DuckCall6;
                        break;
                    case (6):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Mallard_DuckCall7;
                        break;
                    case (7):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Mallard_DuckCall8;
                        break;
                    }

                    if(sfxToPlay != null)
                    {
                        LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                    }
                }
            }

            /// <summary>
            /// Plays a random yell and returns its clip length in seconds so the caller can time
            /// what comes next. It returns 0.0 when the bank or the chosen entry is missing.
            /// </summary>
            public static float PappyYellingSoundReturnTimeLength()
            {
                float lengthInSeconds = 0.0f;
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;
                    int soundNumber = LgRandom.RandomInt(0, 7);
                    switch(soundNumber)
                    {
                    case (0):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Pappy_ConSarnt;
                        break;
                    case (1):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Pappy_DangNabit;
                        break;
                    case (2):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Pappy_DernFool;
                        break;
                    case (3):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Pappy_GetGunMa;
                        break;
                    case (4):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Pappy_GetOffProp;
                        break;
                    case (5):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Pappy_GetOutHere;
                        break;
                    case (6):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Pappy_NotMyJugs;
                        break;
                    case (7):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Pappy_OhMyJugs;
                        break;
                    }
                    if(sfxToPlay != null)
                    {
                        LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                        // The length is read from the clip itself rather than stored separately,
                        // so it follows whatever audio asset the bank holds.
                        lengthInSeconds = sfxToPlay.thisClip.length;
                    }
                }
                return lengthInSeconds;
            }

            public static void PappyGetOffMyProperty()
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;
                    sfxToPlay = Sounds_Core_SfxBank.Sfx.Pappy_GetOffProp;
                    if(sfxToPlay != null)
                    {
                        LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                    }
                }
            }

            /// <summary>
            /// Works like the yelling picker over four hit reactions, and also returns the chosen
            /// clip's length, or 0.0 when nothing plays.
            /// </summary>
            public static float PappyHitSoundReturnTimeLength()
            {
                float lengthInSeconds = 0.0f;
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;
                    int soundNumber = LgRandom.RandomInt(0, 3);
                    switch(soundNumber)
                    {
                    case (0):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Pappy_Ouch;
                        break;
                    case (1):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Pappy_WatchIt;
                        break;
                    case (2):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Pappy_Yeauwwww;
                        break;
                    case (3):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Pappy_Youch;
                        break;
                    }

                    if(sfxToPlay != null)
                    {
                        LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                        lengthInSeconds = sfxToPlay.thisClip.length;
                    }
                }
                return lengthInSeconds;
            }

            /// <summary>
            /// Picks one of four breaking sounds at random. Any random value outside the listed
            /// cases plays nothing.
            /// </summary>
            public static void CeramicObjectsExplodingAudio()
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;
                    int soundNumber = LgRandom.RandomInt(0, 3);
                    switch(soundNumber)
                    {
                    case (0):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Ceramic_Breaking1;
                        break;
                    case (1):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Ceramic_Breaking2;
                        break;
                    case (2):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Ceramic_Breaking3;
                        break;
                    case (3):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Ceramic_Breaking4;
                        break;
                    }

                    if(sfxToPlay != null)
                    {
                        LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                    }
                }
            }

            public static void LaunchSodaCan()
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;
                    sfxToPlay = Sounds_Core_SfxBank.Sfx.LaunchSodaCan;

                    if(sfxToPlay != null)
                    {
                        LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                    }
                }
            }

            public static void HitSodaCan()
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;
                    sfxToPlay = Sounds_Core_SfxBank.Sfx.HitCan;

                    if(sfxToPlay != null)
                    {
                        LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                    }
                }
            }

            public static void SodaCanHitsGround()
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;
                    sfxToPlay = Sounds_Core_SfxBank.Sfx.CanHitsGround;
                    if(sfxToPlay != null)
                    {
                        LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                    }
                }
            }

            /// <summary>
            /// Picks one of three metal-hit sounds using the value from RandomInt(0, 2).
            /// </summary>
            public static void MetalObjectsHitAudio()
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;
                    int soundNumber = LgRandom.RandomInt(0, 2);
                    switch(soundNumber)
                    {
                    case (0):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Metal_Hit1;
                        break;
                    case (1):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Metal_Hit2;
                        break;
                    case (2):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Metal_Hit3;
                        break;
                    }

                    if(sfxToPlay != null)
                    {
                        LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                    }
                }
            }

            public static void PlayTimerOrClickingSound()
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;
                    sfxToPlay = Sounds_Core_SfxBank.Sfx.ClickingTimer;
                    if(sfxToPlay != null)
                    {
                        LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                    }
                }
            }

            public static void TireFireBonusAudio()
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;
                    sfxToPlay = Sounds_Core_SfxBank.Sfx.TireFire_Bonus;

                    if(sfxToPlay != null)
                    {
                        LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                    }
                }
            }

            public static void PappyMoonShineBonusAudio()
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;
                    sfxToPlay = Sounds_Core_SfxBank.Sfx.Pappy_MoohshineBonus;

                    if(sfxToPlay != null)
                    {
                        LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                    }
                }
            }

            public static void LargeDogBarking()
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;
                    sfxToPlay = Sounds_Core_SfxBank.Sfx.LargeDogBarking1;

                    if(sfxToPlay != null)
                    {
                        LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                    }
                }
            }

            public static void CatchingFireAudio()
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;
                    sfxToPlay = Sounds_Core_SfxBank.Sfx.CatchingFire;

                    if(sfxToPlay != null)
                    {
                        LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                    }
                }
            }

            public static void AnimateCratesTurningGold()
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;
                    sfxToPlay = Sounds_Core_SfxBank.Sfx.TurnObjectGoldSound;
                    if(sfxToPlay != null)
                    {
                        LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                    }
                }
            }

            public static void PlayAnimalDeathSound(AnimalType animalType)
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;
                }
            }

            /// <summary>
            /// Chooses a gunshot by gun type and barrel part level, plays it, and on a miss also
            /// plays a random ricochet. Bbh.CurrentGun and CurrentPlayer must be set, and the gun's
            /// id must resolve in GunData.
            /// </summary>
            public static void FireWeapon(bool bDidHitAnimal)
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;
                    // The gun type comes from the GunData table entry, not from the CurrentGun
                    // instance. That table has to have been built by Init.
                    if(GunData.GetGunById(Bbh.CurrentGun.UniqueId).GunType == GunType.Shotgun)
                    {
                        int barrelLevel = Bbh.CurrentGun.GetPartLevelByType(GunPartType.Barrel);
                        // Barrel levels 0 to 3 map to sounds 1 to 4. Level 4 and any other value,
                        // including negatives, fall to the top sound. For example, level 2 plays
                        // Shotgun3 and level 7 plays Shotgun5.
                        switch(barrelLevel)
                        {
                        case (0):
                            sfxToPlay = Sounds_Core_SfxBank.Sfx.Shotgun1;
                            break;
                        case (1):
                            sfxToPlay = Sounds_Core_SfxBank.Sfx.Shotgun2;
                            break;
                        case (2):
                            sfxToPlay = Sounds_Core_SfxBank.Sfx.Shotgun3;
                            break;
                        case (3):
                            sfxToPlay = Sounds_Core_SfxBank.Sfx.Shotgun4;
                            break;
                        case (4):
                        default:
                            sfxToPlay = Sounds_Core_SfxBank.Sfx.Shotgun5;
                            break;
                        }

                        // While the rented shotgun powerup is held, volume 1 is written onto the
                        // bank's own settings object rather than onto a copy. Every later play of
                        // that entry sees the same volume.
                        if (Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.RentedShotgun).UniqueId))
                        {
                            sfxToPlay.Volume = 1f; // changed from 0.5f to 1f due to feedback from QA - 02/14/2015
                        }
                    }
                    else
                    {
                        int barrelLevel = Bbh.CurrentGun.GetPartLevelByType(GunPartType.Barrel);
                        switch(barrelLevel)
                        {
                        case (0):
                            sfxToPlay = Sounds_Core_SfxBank.Sfx.Rifle1;
                            break;
                        case (1):
                            sfxToPlay = Sounds_Core_SfxBank.Sfx.Rifle2;
                            break;
                        case (2):
                            sfxToPlay = Sounds_Core_SfxBank.Sfx.Rifle3;
                            break;
                        case (3):
                            sfxToPlay = Sounds_Core_SfxBank.Sfx.Rifle4;
                            break;
                        case (4):
                        default:
                            sfxToPlay = Sounds_Core_SfxBank.Sfx.Rifle5;
                            break;
                        }

                        if (Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.RentedRifle).UniqueId))
                        {
                            sfxToPlay.Volume = 1f; // changed from 0.5f to 1f due to feedback from QA - 02/14/2015
                        }
                    }

                    // No null check on this Play call, unlike most single-sound helpers above.
                    LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);

                    // The ricochet choice uses RandomInt(1, 6). Its default case falls back to the
                    // first ricochet, so a value outside 1 to 6 still plays a sound.
                    int randomNum2      = LgRandom.RandomInt(1, 6);
                    int withBulletPath  = LgRandom.RandomInt(1, 3);

                    // A ricochet is added only when the shot missed. A hit plays the gunshot
                    // alone.
                    if(!bDidHitAnimal)
                    {
                        LgSfxBank.SfxSettings ricoSfx;
                        switch(randomNum2)
                        {
                        case(1):
                            ricoSfx = Sounds_Core_SfxBank.Sfx.Ricochet1;
                            break;
                        case(2):
                            ricoSfx = Sounds_Core_SfxBank.Sfx.Ricochet2;
                            break;
                        case(3):
                            ricoSfx = Sounds_Core_SfxBank.Sfx.Ricochet3;
                            break;
                        case(4):
                            ricoSfx = Sounds_Core_SfxBank.Sfx.Ricochet4;
                            break;
                        case(5):
                            ricoSfx = Sounds_Core_SfxBank.Sfx.Ricochet5;
                            break;
                        case(6):
                            ricoSfx = Sounds_Core_SfxBank.Sfx.Ricochet6;
                            break;
                        default:
                            ricoSfx = Sounds_Core_SfxBank.Sfx.Ricochet1;
                            break;
                        }

                        LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(ricoSfx);
                    }
                }
            }

            /// <summary>
            /// Always uses the top-level shotgun sound, whatever gun is equipped.
            /// </summary>
            public static void HuntRewardShot()
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;

                    sfxToPlay = Sounds_Core_SfxBank.Sfx.Shotgun5;

                    LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                }
            }

            /// <summary>
            /// Mirrors FireWeapon but keys on the Action part level. Levels 0 to 3 pick reload
            /// sounds 1 to 4, and anything else plays the fifth. For example, a rifle with action
            /// level 1 plays Rifle_Reload2.
            /// </summary>
            public static void ReloadWeapon()
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;
                    if(GunData.GetGunById(Bbh.CurrentGun.UniqueId).GunType == GunType.Shotgun)
                    {
                        int actionLevel = Bbh.CurrentGun.GetPartLevelByType(GunPartType.Action);

                        switch(actionLevel)
                        {
                        case (0):
                            sfxToPlay = Sounds_Core_SfxBank.Sfx.Shotgun_Reload1;
                            break;
                        case (1):
                            sfxToPlay = Sounds_Core_SfxBank.Sfx.Shotgun_Reload2;
                            break;
                        case (2):
                            sfxToPlay = Sounds_Core_SfxBank.Sfx.Shotgun_Reload3;
                            break;
                        case (3):
                            sfxToPlay = Sounds_Core_SfxBank.Sfx.Shotgun_Reload4;
                            break;
                        case (4):
                        default:
                            sfxToPlay = Sounds_Core_SfxBank.Sfx.Shotgun_Reload5;
                            break;
                        }
                    }
                    else
                    {
                        int actionLevel = Bbh.CurrentGun.GetPartLevelByType(GunPartType.Action);
                        switch(actionLevel)
                        {
                        case (0):
                            sfxToPlay = Sounds_Core_SfxBank.Sfx.Rifle_Reload1;
                            break;
                        case (1):
                            sfxToPlay = Sounds_Core_SfxBank.Sfx.Rifle_Reload2;
                            break;
                        case (2):
                            sfxToPlay = Sounds_Core_SfxBank.Sfx.Rifle_Reload3;
                            break;
                        case (3):
                            sfxToPlay = Sounds_Core_SfxBank.Sfx.Rifle_Reload4;
                            break;
                        case (4):
                        default:
                            sfxToPlay = Sounds_Core_SfxBank.Sfx.Rifle_Reload5;
                            break;
                        }
                    }

                    LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                }
            }

            /// <summary>
            /// The only gun sound helper that tolerates a null CurrentGun. In that case it plays
            /// nothing.
            /// </summary>
            public static void ChamberRound()
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;
                    if(Bbh.CurrentGun != null)
                    {
                        if(GunData.GetGunById(Bbh.CurrentGun.UniqueId).GunType == GunType.Shotgun)
                        {
                            sfxToPlay = Sounds_Core_SfxBank.Sfx.Shotgun_Chamber1;
                        }
                        else
                        {
                            sfxToPlay = Sounds_Core_SfxBank.Sfx.Rifle_Chamber1;
                        }

                        LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                    }
                }
            }

            /// <summary>
            /// Plays the shotgun or rifle cocking sound. It reads CurrentGun without a null check.
            /// </summary>
            public static void CockGun()
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;
                    if(GunData.GetGunById(Bbh.CurrentGun.UniqueId).GunType == GunType.Shotgun)
                    {
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Shotgun_CockGun;
                    }
                    else
                    {
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Rifle_CockGun;
                    }

                    LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                }
            }

            public static void Ricochet()
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;
                    sfxToPlay = Sounds_Core_SfxBank.Sfx.Ricochet1;
                    LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                }
            }

            /// <summary>
            /// Chooses the shell ejection sound by gun type. Like CockGun, it needs CurrentGun to
            /// be set.
            /// </summary>
            public static void EjectShell()
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;
                    if(GunData.GetGunById(Bbh.CurrentGun.UniqueId).GunType == GunType.Shotgun)
                    {
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Shotgun_EjectShell;
                    }
                    else
                    {
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Rifle_EjectShell;
                    }

                    LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                }
            }

            /// <summary>
            /// Tracks whether menu music has been requested. Once set, later enable calls start
            /// nothing new, which keeps tracks from stacking.
            /// </summary>
            private static bool MenuMusicPlaying;
            /// <summary>
            /// Enabling starts the first menu track once and keeps its handle. Disabling clears the
            /// flag and stops the track only if a handle is held, then zeroes the handle.
            /// </summary>
            public static void MenuMusic(bool enable)
            {
                if(enable)
                {
                    if (!MenuMusicPlaying)
                    {
                        // The flag is set before the main-menu bank is checked. If that bank is
                        // not loaded yet, no music starts and the handle stays 0, yet later enable
                        // calls are skipped until MenuMusic(false) clears the flag.
                        MenuMusicPlaying = true;
                        LgSfxBank.SfxSettings musicToPlay = null;

                        if(MainMenuSounds_Core_Sfx.Sfx != null)
                        {
                            musicToPlay = MainMenuSounds_Core_Sfx.Sfx.Music_Menu1;
                            _CurrentMenuMusicId = LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(musicToPlay);
                        }
                    }
                }
                else
                {
                    MenuMusicPlaying = false;
                    if(_CurrentMenuMusicId != 0)
                    {
                        LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Stop(_CurrentMenuMusicId);
                        _CurrentMenuMusicId = 0;
                    }
                }
            }

            /// <summary>
            /// Adjusts the volume only while the flag is set. If the flag is set but no track
            /// actually started, the call is made with a handle of 0.
            /// </summary>
            public static void ChangeVolume_MenuMusic(float volume)
            {
                if (MenuMusicPlaying)
                {
                    LgCoreLoader.GetCore().GetManager<ILgAudioManager>().SetVolume(_CurrentMenuMusicId, volume);
                }
            }

            /// <summary>
            /// Enabling plays the hunt track and overwrites the stored handle each time. Disabling
            /// stops the stored handle but does not zero it. Both branches are skipped when the
            /// bank or the track entry is missing.
            /// </summary>
            public static void HuntMusic(bool enable)
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    if(Sounds_Core_SfxBank.Sfx.Music_Hunt1 != null)
                    {
                        if(enable)
                        {
                            LgSfxBank.SfxSettings musicToPlay = null;
                            musicToPlay = Sounds_Core_SfxBank.Sfx.Music_Hunt1;
                            _CurrentHuntMusicId = LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(musicToPlay);
                        }
                        else
                        {
                            LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Stop(_CurrentHuntMusicId);
                        }
                    }
                }
            }

            /// <summary>
            /// A volume above 0 starts the kill-streak track if no handle is held, then applies the
            /// volume. A volume of 0 or below stops the track and clears the handle. For example,
            /// 0.5 starts the track at 0.5, then 0.8 only changes its volume, and 0 stops it.
            /// </summary>
            public static void Hunt_KillStreak_Music(float volume)
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    if(Sounds_Core_SfxBank.Sfx.KillStreakMusic_1 != null)
                    {
                        if(volume > 0.0f)
                        {
                            if(_CurrentHuntKillStreakMusicId == 0)
                            {
                                LgSfxBank.SfxSettings musicToPlay = null;
                                musicToPlay = Sounds_Core_SfxBank.Sfx.KillStreakMusic_1;
                                _CurrentHuntKillStreakMusicId = LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(musicToPlay);
                            }

                            LgCoreLoader.GetCore().GetManager<ILgAudioManager>().SetVolume(_CurrentHuntKillStreakMusicId, volume);
                        }
                        else
                        {
                            if(_CurrentHuntKillStreakMusicId != 0)
                            {
                                LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Stop(_CurrentHuntKillStreakMusicId);
                                _CurrentHuntKillStreakMusicId = 0;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Enabling picks the track that matches CurrentMinigame.MinigameType and stores its
            /// handle. Disabling stops that handle without zeroing it.
            /// </summary>
            public static void MiniGameMusic(bool enable)
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    if(enable)
                    {
                        LgSfxBank.SfxSettings musicToPlay = null;
                        switch(Bbh.CurrentMinigame.MinigameType)
                        {
                        case ActivityType.Minigame_DuckHunt:
                            {
                                musicToPlay = Sounds_Core_SfxBank.Sfx.Music_MiniGame2;
                            }break;
                        case ActivityType.Minigame_Pappys:
                            {
                                musicToPlay = Sounds_Core_SfxBank.Sfx.Music_MiniGame1;
                            }break;
                        case ActivityType.Minigame_TireFire:
                            {
                                musicToPlay = Sounds_Core_SfxBank.Sfx.Music_MiniGame3;
                            }break;
                        case ActivityType.Minigame_SodaPult:
                            {
                                musicToPlay = Sounds_Core_SfxBank.Sfx.Music_MiniGame4;
                            }break;
                        case ActivityType.Minigame_ShootingShack:
                            {
                                musicToPlay = Sounds_Core_SfxBank.Sfx.Music_MiniGame5;
                            }break;
                        default:
                            {
                                // Unlisted minigame types raise a debug assertion that names the
                                // type, and musicToPlay stays unset.
                                LgBaseClass.DebugAssert(false, "Add support for this minigame type: " + Bbh.CurrentMinigame.MinigameType.ToString());
                            }break;
                        }

                        _CurrentMiniGameMusicId = LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(musicToPlay);
                    }
                    else
                    {
                        LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Stop(_CurrentMiniGameMusicId);
                    }
                }
            }

            /// <summary>
            /// Plays the opening sting for a success or failure result. HuntResult and
            /// HuntResultFinished use matching entries for the music and the closing sting.
            /// </summary>
            public static void HuntResult_Start(bool successful)
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;

                    if(successful)
                    {
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.HuntResult_Success_Start;
                    }
                    else
                    {
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.HuntResult_Failure_Start;
                    }

                    LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                }
            }

            /// <summary>
            /// Enabling plays the success or failure result music and keeps its handle. Disabling
            /// stops that handle without zeroing it.
            /// </summary>
            public static void HuntResult(bool enable, bool successful)
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    if(enable)
                    {
                        LgSfxBank.SfxSettings musicToPlay = null;
                        if(successful)
                        {
                            musicToPlay = Sounds_Core_SfxBank.Sfx.Music_HuntResult_Success;
                        }
                        else
                        {
                            musicToPlay = Sounds_Core_SfxBank.Sfx.Music_HuntResult_Failure;
                        }

                        _CurrentHuntResultMusicId = LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(musicToPlay);
                    }
                    else
                    {
                        LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Stop(_CurrentHuntResultMusicId);
                    }
                }
            }

            /// <summary>
            /// Returns the length in seconds of the success or failure result music without playing
            /// it. It returns 0.0 when the bank is not loaded.
            /// </summary>
            public static float ReturnHuntResultAudioTimer(bool successful)
            {
                float amountOfTime = 0.0f;

                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings musicToPlay = null;
                    if(successful)
                    {
                        amountOfTime = Sounds_Core_SfxBank.Sfx.Music_HuntResult_Success.thisClip.length;
                    }
                    else
                    {
                        amountOfTime = Sounds_Core_SfxBank.Sfx.Music_HuntResult_Failure.thisClip.length;
                    }
                }

                return amountOfTime;
            }

            /// <summary>
            /// Plays the closing sting that matches the result.
            /// </summary>
            public static void HuntResultFinished(bool successful)
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;

                    if(successful)
                    {
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.HuntResult_Success_End;
                    }
                    else
                    {
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.HuntResult_Failure_End;
                    }

                    LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                }
            }

            /// <summary>
            /// The minigame result sounds reuse the hunt result bank entries. They keep their own
            /// handle, so stopping one kind of result music does not stop the other.
            /// </summary>
            public static void MiniGameResult_Start(bool successful)
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;

                    if(successful)
                    {
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.HuntResult_Success_Start;
                    }
                    else
                    {
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.HuntResult_Failure_Start;
                    }

                    LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                }
            }

            /// <summary>
            /// Same logic as HuntResult, but it stores its handle in the minigame result slot.
            /// </summary>
            public static void MiniGameResult(bool enable, bool successful)
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    if(enable)
                    {
                        LgSfxBank.SfxSettings musicToPlay = null;
                        if(successful)
                        {
                            musicToPlay = Sounds_Core_SfxBank.Sfx.Music_HuntResult_Success;
                        }
                        else
                        {
                            musicToPlay = Sounds_Core_SfxBank.Sfx.Music_HuntResult_Failure;
                        }

                        _CurrentMiniGameResultMusicId = LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(musicToPlay);
                    }
                    else
                    {
                        LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Stop(_CurrentMiniGameResultMusicId);
                    }
                }
            }

            public static void MiniGameResultFinished(bool successful)
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;

                    if(successful)
                    {
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.HuntResult_Success_End;
                    }
                    else
                    {
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.HuntResult_Failure_End;
                    }

                    LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                }
            }

            /// <summary>
            /// Unlike most helpers here, it uses the main-menu bank, and checks both that bank and
            /// its click entry before playing.
            /// </summary>
            public static void ButtonClick()
            {
                if(MainMenuSounds_Core_Sfx.Sfx != null)
                {
                    if(MainMenuSounds_Core_Sfx.Sfx.ButtonClick != null)
                    {
                        LgSfxBank.SfxSettings sfxToPlay = null;
                        sfxToPlay = MainMenuSounds_Core_Sfx.Sfx.ButtonClick;

                        LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                    }
                }
            }

            public static void ToastSfx()
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;
                    sfxToPlay = Sounds_Core_SfxBank.Sfx.ToastSfx;

                    LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                }
            }

            public static void KillCam_AnimalDeath()
            {
                if(MainMenuSounds_Core_Sfx.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;
                    sfxToPlay = MainMenuSounds_Core_Sfx.Sfx.ButtonClick;

                    LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                }
            }

            /// <summary>
            /// Enabling plays the kill-cam track and stores its handle. Disabling stops it only
            /// when a handle is held, then zeroes the handle so a repeated disable does nothing.
            /// </summary>
            public static void KillCamMusic(bool enable)
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    if(enable)
                    {
                        LgSfxBank.SfxSettings musicToPlay = null;
                        musicToPlay = Sounds_Core_SfxBank.Sfx.Music_KillCam;

                        _CurrentKillCamMusicId = LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(musicToPlay);
                    }
                    else
                    {
                        if(_CurrentKillCamMusicId != 0)
                        {
                            LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Stop(_CurrentKillCamMusicId);
                            _CurrentKillCamMusicId = 0;
                        }
                    }
                }
            }

            /// <summary>
            /// Picks one of six trophy announcer lines using RandomInt(1, 6). Its default case
            /// falls back to the first line.
            /// </summary>
            public static void Announcer_TrophyKill()
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;
                    int soundNumber = LgRandom.RandomInt(1, 6);
                    switch(soundNumber)
                    {
                    case(1):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Announcer_KilledTrophy1;
                        break;
                    case(2):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Announcer_KilledTrophy2;
                        break;
                    case(3):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Announcer_KilledTrophy3;
                        break;
                    case(4):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Announcer_KilledTrophy4;
                        break;
                    case(5):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Announcer_KilledTrophy5;
                        break;
                    case(6):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Announcer_KilledTrophy6;
                        break;
                    default:
                        {
                            sfxToPlay = Sounds_Core_SfxBank.Sfx.Announcer_KilledTrophy1;

                        }break;
                    }

                    LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                }
            }

            /// <summary>
            /// Maps the number of animals to the matching announcer line, 1 to 9. For example, 3
            /// plays the third kill-cam line. A count of 0, a negative count or more than 9 plays
            /// the first trophy line instead.
            /// </summary>
            public static void Announcer_KillCam(int animalCount)
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;
                    switch(animalCount)
                    {
                    case(1):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Announcer_KillCam1;
                        break;
                    case(2):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Announcer_KillCam2;
                        break;
                    case(3):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Announcer_KillCam3;
                        break;
                    case(4):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Announcer_KillCam4;
                        break;
                    case(5):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Announcer_KillCam5;
                        break;
                    case(6):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Announcer_KillCam6;
                        break;
                    case(7):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Announcer_KillCam7;
                        break;
                    case(8):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Announcer_KillCam8;
                        break;
                    case(9):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Announcer_KillCam9;
                        break;
                    default:
                    {
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Announcer_KilledTrophy1;
                    }
                    break;
                    }
                    LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                }
            }

            /// <summary>
            /// The flag picks the great or good closing announcer line.
            /// </summary>
            public static void Announcer_KillCamFinished(bool bGreat)
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;
                    if(bGreat)
                    {
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Announcer_KillCamFinished_Great;
                    }
                    else
                    {
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Announcer_KillCamFinished_Good;
                    }
                    LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                }
            }

            /// <summary>
            /// Checks both the bank and the level-up entry before playing it.
            /// </summary>
            public static void LevelUp()
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    if(Sounds_Core_SfxBank.Sfx.LevelUp != null)
                    {
                        LgSfxBank.SfxSettings sfxToPlay = null;
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.LevelUp;

                        LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                    }
                }
            }

            /// <summary>
            /// Plays the tally sound once per call while the core bank is loaded.
            /// </summary>
            public static void Tally()
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    if(Sounds_Core_SfxBank.Sfx.ToastSfx != null)
                    {
                        LgSfxBank.SfxSettings sfxToPlay = null;
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.TallySfx;

                        LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                    }
                }
            }

            /// <summary>
            /// Picks one of three shatter sounds using RandomInt(0, 2). Its default case falls back
            /// to the first.
            /// </summary>
            public static void Shatter()
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    LgSfxBank.SfxSettings sfxToPlay = null;
                    int soundNumber = LgRandom.RandomInt(0, 2);
                    switch(soundNumber)
                    {
                    case(0):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Shatter_1;
                        break;
                    case(1):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Shatter_2;
                        break;
                    case(2):
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Shatter_3;
                        break;
                    default:
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Shatter_1;
                        break;
                    }
                    LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                }
            }

            /// <summary>
            /// Plays the first firework effect once per call, and only after null checks on the
            /// bank and on that entry.
            /// </summary>
            public static void Fireworks()
            {
                #region Try catches removed from firework sfx cause when they failed they wouldn't play at ALL on the web.
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    if(Sounds_Core_SfxBank.Sfx.Firework1 != null)
                    {
                        LgSfxBank.SfxSettings sfxToPlay = null;
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Firework1;

                        LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                    }
                }
                #endregion
            }

            /// <summary>
            /// Plays the first explosion sound, and only when both the bank and that entry are
            /// present.
            /// </summary>
            public static void Explosion()
            {
                if(Sounds_Core_SfxBank.Sfx != null)
                {
                    if(Sounds_Core_SfxBank.Sfx.Explosion1 != null)
                    {
                        LgSfxBank.SfxSettings sfxToPlay = null;
                        sfxToPlay = Sounds_Core_SfxBank.Sfx.Explosion1;

                        LgCoreLoader.GetCore().GetManager<ILgAudioManager>().Play(sfxToPlay);
                    }
                }
            }
        }
    }
}
