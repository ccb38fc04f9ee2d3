/*
 * Runs login and player setup as a chain of FSM states. It logs into the game server, waits until
 * the server reports a logged-in session, loads the saved account and picks its single profile by
 * a fixed name, creating and seeding that profile for a new player. Every player then passes
 * through shared setup, which repairs gun data, reapplies segment, screen and leaderboard settings
 * and resets session flags. After that, purchases are initialised and currencies synced. The last
 * state stores the user's server id, broadcasts LoginFinished and swaps to null; a failed
 * save-game load instead raises a fatal error and stops the chain. Results land on shared globals
 * such as Bbh.CurrentPlayer and PlayerData.AccountData.
 */
using UnityEngine;
using BelviMex;
using BelviMex.BundleManager;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmHelperStates;
using static BelviMex.LgFsmMessages;
using static BbhGame.BbhFsmMessages;
using System;
using LgPlayfab;

namespace BbhGame
{
    public class MainFsmLoginHelper : LgFsm
    {

        /// <summary>
        /// Every account keeps its profile under this one fixed name. Every lookup, and the profile
        /// creation for a new player, uses it.
        /// </summary>
        private const string DEFAULT_PLYRNM = "OnlyPlayerAccount";
        /// <summary>
        /// Icon given to new players and to any profile whose current icon is empty.
        /// </summary>
        private const string DEFAULT_ICONID = "Icon_1None";

        private BbhMainFsm _mainRef;

        private bool _loggedInThirdParty = false;
        public bool IsLoggedInThirdParty { get { return _loggedInThirdParty; } }
        public MainFsmLoginHelper(BbhMainFsm mainRef)
        {
            _mainRef = mainRef;
            // Construction starts the chain at once.
            SwapState(new StartLoginState());
        }

        private class BaseState : LgFsmState<MainFsmLoginHelper>
        {
        }


        /// <summary>
        /// LoginFinished is broadcast by GetCurrencyState at the very end of the chain.
        /// </summary>
        public static class BbhLoginHelperMessages
        {
            public class BaseMessage : LgFsmMessages.LgFsmMessage
            {
            }

            public class LoggedInPlayfab : LgFsmMessages.LgFsmMessage
            {
            }

            public class LoggedInNode : LgFsmMessages.LgFsmMessage
            {
            }

            public class LoginFinished : BaseMessage
            {
            }
        }


        private class StartLoginState : BaseState
        {
            protected override void EnterState()
            {
                base.EnterState();

                // The handler is registered before login is started, so the server's login
                // response reaches this state.
                AddMessageHandler<BbhFsmMessages.Server.LoginNodeServerResponse>(AuthenticatedHandler);

                IBbhNodeServerManager.Load();

                // The login call is deferred to the frame handler, which first runs after the
                // DelayFrameUpdate(1) delay, once the server manager has been loaded.
                SetFrameUpdateHandler(TriggerLogin);
                DelayFrameUpdate(1);
                
            }

            private void AuthenticatedHandler(BbhFsmMessages.Server.LoginNodeServerResponse obj)
            {
                // The login response alone is not taken as success. From here, each frame update
                // checks Bbh.Server.IsLoggedIn and moves on only once it returns true.
                SetFrameUpdateHandler(WaitForBoolSwitch);
            }

            private void WaitForBoolSwitch()
            {
                if(Bbh.Server.IsLoggedIn())
                {
                    SwapState(new GetSavedGameState());
                    parentFsm._mainRef.SetSplashText(BbhLocKeys.LoadingText_RetrievingSaveGame);
                }
            }

            private void TriggerLogin()
            {
                // Runs the base frame update first, then enables and starts login. Clearing the
                // handler afterwards means login is started only once.
                FrameUpdate();

                Bbh.Server.SetOkToLogin();
                Bbh.Server.StartLogin();
            
                SetFrameUpdateHandler(null);
            }
                        
            protected override void ExitState()
            {
                base.ExitState();
            }
        }

        private class GetSavedGameState : BaseState
        {
            protected override void EnterState()
            {
                base.EnterState();

                AddMessageHandler<BbhFsmMessages.Server.LoadComplete>(HandleLoadGame);

                // Passing this FSM's InstanceId routes the LoadComplete reply back to this state.
                Bbh.Server.LoadGame(parentFsm.InstanceId);
            }

            private void HandleLoadGame(BbhFsmMessages.Server.LoadComplete obj)
            {

                // On success, the returned data is down-cast to an account and handed to
                // LoadPlayerDataState. On failure, the app gets a fatal error that includes the
                // server error, and the chain stops in the null state, so LoginFinished is never
                // broadcast.
                if(obj.Success)
                    SwapState(new LoadPlayerDataState(LgJsonNode.DownCast<PlayerData.Account>(obj.Data, LgJsonNode.Permissions.InternalDataAccess)));
                else
                {
                    parentFsm._mainRef.ApplicationFatalError("Unable to retrieve saved game from server with errror: " + obj.Error + "\nPlease reload the game.");
                    SwapState(null);
                }
            }

            protected override void ExitState()
            {
                base.ExitState();
            }
        }


        private class LoadPlayerDataState : BaseState
        {
            public LoadPlayerDataState(PlayerData.Account data)
            {
                // The account is published in the constructor, so PlayerData.AccountData is
                // already set when the state is built, before its EnterState runs.
                PlayerData.AccountData = data;
            }

            protected override void EnterState()
            {
                base.EnterState();

                Bbh.CurrentPlayer = PlayerData.AccountData.GetPlayerByName(DEFAULT_PLYRNM);

                // A player counts as new when the account is empty or has no profile under the
                // fixed name. Both paths end in LoadPlayerSharedState.
                bool is_new_player = PlayerData.AccountData.IsNullOrEmpty() || Bbh.CurrentPlayer == null;

                if(is_new_player)
                {
                    SwapState(new LoadNewPlayerState());
                    return;
                }

                SwapState(new LoadPlayerSharedState());
            }
        }



        private class LoadNewPlayerState : BaseState
        {
            protected override void EnterState()
            {
                base.EnterState();

                parentFsm._mainRef.SetSplashText(BbhLocKeys.LoadingText_NewPlayerInstall);

                // The profile is created and then fetched back by name. If the fresh profile has
                // no guns, it gets an economy rifle, so later weapon setup has at least one gun.
                PlayerData.AccountData.CreateProfile(DEFAULT_PLYRNM);

                Bbh.CurrentPlayer = PlayerData.AccountData.GetPlayerByName(DEFAULT_PLYRNM);

                if(Bbh.CurrentPlayer.Guns.Count == 0)
                {
                    Bbh.CurrentPlayer.GiveWeapon(GunModel.Rifle_Economy);
                }

                LgBaseClass.DebugAssert(Bbh.CurrentPlayer.Guns.Count != 0, "How did this happen? gun count = " + Bbh.CurrentPlayer.Guns.Count);

                ///////////////////////////////////////////////////////
                Bbh.CurrentPlayer.Metrics.InstallDateEpoch = Math.Floor(Bbh.Server.GetUserCreatedAtDate());

                // The install date is the server's account-creation time, floored to whole
                // seconds. Adding it as seconds to 1970-01-01 gives the calendar date that the
                // segment fields below are built from.
                DateTime convert = new DateTime(1970, 1, 1);
                convert = convert.AddSeconds(Bbh.CurrentPlayer.Metrics.InstallDateEpoch);

                // New players take the segment named by the "NewUserSegmentName" tunable, or
                // "Default5" if it is absent. The same value is stored as the shared current
                // default.
                BbhMainFsm.Segment_CurrentDefault = Bbh.GameTunables.GetValue<string>("NewUserSegmentName", "Default5");

                Bbh.CurrentPlayer.Segment = BbhMainFsm.Segment_CurrentDefault;
                Bbh.CurrentPlayer.Metrics.SegmentDayOfYear = convert.DayOfYear;
                Bbh.CurrentPlayer.Metrics.SegmentDayOfMonth = convert.Day;
                Bbh.CurrentPlayer.Metrics.SegmentMonth = convert.Month;
                // Integer division of the day of year: day 45 gives 6, and days 1 to 6 give 0.
                Bbh.CurrentPlayer.Metrics.SegmentWeekOfYear = convert.DayOfYear / 7;
                // "Segment" followed by the abbreviated month name and the two-digit day of the
                // install date.
                Bbh.CurrentPlayer.Metrics.SegmentDayString = "Segment" + convert.ToString("MMMdd");
                ///////////////////////////////////////////////////////
                Bbh.Metrics.AddProperty("InstallDate", Bbh.CurrentPlayer.Metrics.SegmentDayString);
                // The install events are tracked only on this new-player path.
                Bbh.Metrics.TrackEvent("Installed");
                Bbh.Metrics.TrackFacebookEvent("BbhInstalled", null);
                ///////////////////////////////////////////////////////
                Bbh.CurrentPlayer.IconsOwned.Add(DEFAULT_ICONID, -1);
                // The default icon is added to the owned icons and selected.
                Bbh.CurrentPlayer.CurrentIconId = DEFAULT_ICONID;
                ///////////////////////////////////////////////////////
                MetricsManager.UserMetrics_SetOnce("Installed", convert.ToString("s"));
                ///////////////////////////////////////////////////////
                Bbh.CurrentPlayer.AreaProgress.UnlockArea("Area_0001");
                ///////////////////////////////////////////////////////
                Bbh.Server.SetUserField(-1, "Segment", Bbh.CurrentPlayer.Segment);
                // The segment is written both to the server user field and to user metrics.
                MetricsManager.UserMetrics_Set("Segment", Bbh.CurrentPlayer.Segment);
                ///////////////////////////////////////////////////////
                SwapState(new LoadPlayerSharedState());
            }
        }

        /// <summary>
        /// Runs for both new and returning players, repairing and refreshing the profile on every
        /// login before purchases start.
        /// </summary>
        private class LoadPlayerSharedState : BaseState
        {

            protected override void EnterState()
            {
                base.EnterState();

                ///////////////////////////////////////////////////////
                Bbh.CurrentPlayer = PlayerData.AccountData.GetPlayerByName(DEFAULT_PLYRNM);

                // Guns saved with model UNSET get a model from their gun type. Only shotgun and
                // rifle are mapped; any other type raises a debug assert and stays UNSET.
                for(int i = 0; i < Bbh.CurrentPlayer.Guns.Count; ++i)
                {
                    if(Bbh.CurrentPlayer.Guns[i].Model == GunModel.UNSET)
                    {
                        GunData.GunInfo gun_data = GunData.GetGunById(Bbh.CurrentPlayer.Guns[i].UniqueId);

                        switch(gun_data.GunType)
                        {
                            case GunType.Shotgun:
                                Bbh.CurrentPlayer.Guns[i].Model = GunModel.Shotgun_Economy;
                                break;

                            case GunType.Rifle:
                                Bbh.CurrentPlayer.Guns[i].Model = GunModel.Rifle_Economy;
                                break;

                            default:
                                LgBaseClass.DebugAssert(false, "Add support for this gun type: " + gun_data.GunType);
                                break;
                        }
                    }

                    // A gun with an empty skin id gets the first skin of type Default for its
                    // model. If none is found, a debug assert fires and the skin stays empty.
                    if(Bbh.CurrentPlayer.Guns[i].CurrentSkin == string.Empty)
                    {
                        GunSkinData.GunSkinInfo[] skins = GunSkinData.GetAllSkinsForGun(Bbh.CurrentPlayer.Guns[i].Model);
                        bool found_it = false;
                        for(int k = 0; k < skins.Length; ++k)
                        {
                            if(skins[k].GunSkinType == GunSkinType.Default)
                            {
                                Bbh.CurrentPlayer.Guns[i].CurrentSkin = skins[k].UniqueId;
                                found_it = true;
                                break;
                            }
                        }

                        if(!found_it)
                        {
                            LgBaseClass.DebugAssert(found_it, "Could not find the Default skin data for GunModel: " + Bbh.CurrentPlayer.Guns[i].Model);
                        }
                    }
                }

                // With no primary set, the first rifle in the gun list becomes primary. With no
                // secondary set and at least two guns, the first shotgun becomes secondary. If no
                // gun of the needed type exists, that slot stays empty.
                if(string.IsNullOrEmpty(Bbh.CurrentPlayer.PrimaryWeaponId) && Bbh.CurrentPlayer.Guns.Count > 0)
                {
                    for(var i = 0; i < Bbh.CurrentPlayer.Guns.Count; ++i)
                    {
                        var gun_data = GunData.GetGunById(Bbh.CurrentPlayer.Guns[i].UniqueId);
                        if(gun_data.GunType == GunType.Rifle)
                        {
                            Bbh.CurrentPlayer.PrimaryWeaponId = Bbh.CurrentPlayer.Guns[i].UniqueId;
                            break;
                        }
                    }
                }
                if(string.IsNullOrEmpty(Bbh.CurrentPlayer.SecondaryWeaponId) && Bbh.CurrentPlayer.Guns.Count > 1)
                {
                    for(var i = 0; i < Bbh.CurrentPlayer.Guns.Count; ++i)
                    {
                        var gun_data = GunData.GetGunById(Bbh.CurrentPlayer.Guns[i].UniqueId);
                        if(gun_data.GunType == GunType.Shotgun)
                        {
                            Bbh.CurrentPlayer.SecondaryWeaponId = Bbh.CurrentPlayer.Guns[i].UniqueId;
                            break;
                        }
                    }
                }


                MetricsManager.UserMetrics_Set("HasSpentRealMoney", Bbh.CurrentPlayer.Metrics.HasPurchasedAnything);
                MetricsManager.UserMetrics_Set("Money spent", Bbh.CurrentPlayer.Metrics.TotalPurchased);

                //set segment
                if (Bbh.CurrentPlayer.Segment == "Default"
                    || Bbh.CurrentPlayer.Segment == "Default2"
                    || Bbh.CurrentPlayer.Segment == BbhMainFsm.Segment_TestAds
                    || Bbh.CurrentPlayer.Segment == BbhMainFsm.Segment_FastPlay
                    || Bbh.CurrentPlayer.Segment == BbhMainFsm.Segment_LinearMap)
                {
                    // Players in "Default", "Default2", or the test-ads, fast-play or linear-map
                    // segments move to the current default segment. The change is pushed to the
                    // server and to metrics, as for new players.
                    Bbh.CurrentPlayer.Segment = BbhMainFsm.Segment_CurrentDefault;
                    Bbh.Server.SetUserField(-1, "Segment", Bbh.CurrentPlayer.Segment);
                    MetricsManager.UserMetrics_Set("Segment", Bbh.CurrentPlayer.Segment);
                }

                if(string.IsNullOrEmpty(Bbh.CurrentPlayer.CurrentIconId))
                {
                    Bbh.CurrentPlayer.CurrentIconId = DEFAULT_ICONID;
                }

                // Incremented each time this state runs, which is once per login.
                ++Bbh.CurrentPlayer.Metrics.NumberOfLoginsIntoGame;
                Bbh.CurrentPlayer.LocalNotificationsEnabled = true;

                // Applies only on mobile, and only if the player has set a resolution before. The
                // saved modifier scales the original pixel size: for example, 0.75 with 1920 by
                // 1080 gives 1440 by 810, fullscreen, with the int cast truncating any fraction.
                if (Bbh.CurrentPlayer.bHaveEverSetResolution && LgBaseClass.IsMobile())
                {
                    Screen.SetResolution((int)(Bbh.CurrentPlayer.ResolutionModifier * Bbh.OriginalScreenPixels.x), (int)(Bbh.CurrentPlayer.ResolutionModifier * Bbh.OriginalScreenPixels.y), true);
                }

                BbhMainFsm.UpdatePlayFabStats();

                // When reporting is enabled, pushes five leaderboard statistics taken from the
                // profile.
                if (Bbh.LeaderboardReportingEnabled)
                {
                    ILgPlayfabManager.PlayfabManager.UpdateLeaderboardStatistic(Bbh.LeaderboardId_StarsEarned, Bbh.CurrentPlayer.Metrics.TotalNumberOfStarsCollected);
                    ILgPlayfabManager.PlayfabManager.UpdateLeaderboardStatistic(Bbh.LeaderboardId_HuntsPlayed, Bbh.CurrentPlayer.Metrics.TotalHuntsPlayed); 
                    ILgPlayfabManager.PlayfabManager.UpdateLeaderboardStatistic(Bbh.LeaderboardId_PlayerLevel, Bbh.CurrentPlayer.LevelInfo.Level);
                    ILgPlayfabManager.PlayfabManager.UpdateLeaderboardStatistic(Bbh.LeaderboardId_HuntScore, Bbh.CurrentPlayer.Metrics.BestHuntScore);
                    ILgPlayfabManager.PlayfabManager.UpdateLeaderboardStatistic(Bbh.LeaderboardId_SafariTrophy, Bbh.CurrentPlayer.Metrics.SafariTrophyTotal);
                }

                // The safari progress FSM is created before the profile's safari event data is set
                // up.
                BbhSafariProgressFsm.Create();

                Bbh.CurrentPlayer.SafariProgress.SetupEventsData();

                if (!string.IsNullOrEmpty(Bbh.CurrentPlayer.PlayerEmail))
                {
                    if (Bbh.CurrentPlayer.PlayerEmail.Contains("[000000]") || Bbh.CurrentPlayer.PlayerEmail.Contains("[FFFFFF]"))
                    {
                        string player_email = Bbh.CurrentPlayer.PlayerEmail;
                        player_email = player_email.Replace("[000000]", string.Empty);
                        player_email = player_email.Replace("[FFFFFF]", string.Empty);
                        player_email = player_email.Replace("|", string.Empty);
                    }
                }
                ///////////////////////////////////////////////////////

                //remove all boosts and stuffs
                Bbh.CurrentPlayer.RemoveAllPowerups();

                // Each gun's stats are recomputed after all powerups have been removed.
                for(int i = 0; i < Bbh.CurrentPlayer.Guns.Count; ++i)
                {
                    Bbh.CurrentPlayer.Guns[i].UpdateStats();
                }

                // Marks a fresh session and clears the seen flag for each of the six
                // minigame-ready prompts.
                Bbh.bJustStartedSession = true;
                Bbh.bHaveSeenMinigameReady_Pappy = false;
                Bbh.bHaveSeenMinigameReady_DuckHunt = false;
                Bbh.bHaveSeenMinigameReady_NightOfTheGnomes = false;
                Bbh.bHaveSeenMinigameReady_SodaPult = false;
                Bbh.bHaveSeenMinigameReady_ShootingShack = false;
                Bbh.bHaveSeenMinigameReady_TireFire = false;

                // Set up tournament days
                var server_timestamp = Bbh.Server.GetMostRecentServerTimestamp();
                // The server timestamp, as seconds since 1970-01-01, gives the login time. Its day
                // of week maps to the days left in a Monday-to-Sunday tournament, counting today:
                // Monday gives 7 down to Sunday 1, so a Thursday login gives 4.
                DateTime day_convert = new DateTime(1970, 1, 1);
                Bbh.LoginDateTime = day_convert.AddSeconds(server_timestamp);

                switch(Bbh.LoginDateTime.DayOfWeek)
                {
                    case DayOfWeek.Monday:
                        Bbh.DaysLeftInTournament = 7;
                        break;

                    case DayOfWeek.Tuesday:
                        Bbh.DaysLeftInTournament = 6;
                        break;

                    case DayOfWeek.Wednesday:
                        Bbh.DaysLeftInTournament = 5;
                        break;

                    case DayOfWeek.Thursday:
                        Bbh.DaysLeftInTournament = 4;
                        break;

                    case DayOfWeek.Friday:
                        Bbh.DaysLeftInTournament = 3;
                        break;

                    case DayOfWeek.Saturday:
                        Bbh.DaysLeftInTournament = 2;
                        break;

                    case DayOfWeek.Sunday:
                        Bbh.DaysLeftInTournament = 1;
                        break;
                }
                


                // Championship Skins
                // Check if championship is active or if this is a dev user
                var server_time = Bbh.Server.GetMostRecentServerTimestamp();
                // Championship skins are granted when server time is between start and end
                // inclusive, or to a dev user at any time up to the end. Both tunables default to
                // 0, so if they are missing, only a timestamp of 0 or less qualifies.
                var championship_start = Bbh.GameTunables.GetValue<double>("ChampionshipSkinEventStart", 0d);
                var championship_end = Bbh.GameTunables.GetValue<double>("ChampionshipSkinEventEnd", 0d);
                if((server_time >= championship_start && server_time <= championship_end) || (server_time <= championship_end && Bbh.bIsDevUser)) 
                {
                    var skin_rifle_data = GunSkinData.GetSkinById("GunSkin_Rifle_Economy_Championship");
                    var skin_shotgun_data = GunSkinData.GetSkinById("GunSkin_Shotgun_Economy_Championship");

                    // Rifle
                    if(Bbh.CurrentPlayer.DoOwnSkin(skin_rifle_data) == false)
                    {
                        // Ownership is checked first, so the same skin key is not added twice.
                        Bbh.CurrentPlayer.GunSkinsOwned.Add("GunSkin_Rifle_Economy_Championship", -1);
                    }

                    // Shotgun
                    if(Bbh.CurrentPlayer.DoOwnSkin(skin_shotgun_data) == false)
                    {
                        Bbh.CurrentPlayer.GunSkinsOwned.Add("GunSkin_Shotgun_Economy_Championship", -1);
                    }
                }


                SwapState(new InitPurchasesState());
            }

            protected override void ExitState()
            {
                base.ExitState();

                // Reports Unity's last crash report, if there is one, as a UnityCrashReport
                // metrics event with its time and text.
                if(CrashReport.lastReport != null)
                {
                    Bbh.Metrics.AddProperty("CrashTime", CrashReport.lastReport.time.ToString());
                    Bbh.Metrics.AddProperty("CrashText", CrashReport.lastReport.text);
                    Bbh.Metrics.TrackEvent("UnityCrashReport");
                }
                    
            }
        }

        private class InitPurchasesState : BaseState
        {
            protected override void EnterState()
            {
                base.EnterState();

                // Loads the purchase manager and starts its initialisation. The state moves on
                // when InitComplete arrives.
                BbhPurchaseManager.Load();
                Bbh.Purchase.Initialize();
                AddMessageHandler<BbhFsmMessages.Purchase.InitComplete>(InitHandler);
            }

            private void InitHandler(BbhFsmMessages.Purchase.InitComplete obj)
            {
                SwapState(new GetCurrencyState());
            }

            protected override void ExitState()
            {
                base.ExitState();
            }
        }

        private class GetCurrencyState : BaseState
        {
            protected override void EnterState()
            {
                parentFsm._mainRef.SetSplashText(BbhLocKeys.LoadingText_SyncCurrencies);

                Bbh.Server.SynchCurrencies();

               
                // The two replies chain: CurrencySynched requests the "_id" user field, and the
                // reply to that request finishes login.
                AddMessageHandler<BbhFsmMessages.Server.CurrencySynchedResponse>(CurrencySynched);
                AddMessageHandler<BbhFsmMessages.Server.GetUserFieldsResponse>(GetIdFieldResponse);
            }

            private void CurrencySynched(BbhFsmMessages.Server.CurrencySynchedResponse obj)
            {
                // Counts logins that reach currency sync. This is kept separately from
                // NumberOfLoginsIntoGame.
                ++Bbh.CurrentPlayer.Metrics.TotalNumberOfLogins;

                Bbh.Metrics.TrackEvent("LoggedIn");

                LgJsonArray<string> fields = LgJsonNode.Create<LgJsonArray<string>>();
                fields.Add("_id", -1);
                // Passing this FSM's InstanceId routes the GetUserFieldsResponse back to this
                // state.
                Bbh.Server.GetUserFields(parentFsm.InstanceId, fields);
            }

            private void GetIdFieldResponse(BbhFsmMessages.Server.GetUserFieldsResponse obj)
            {
                // MDBID is set only when the reply has no error, and becomes empty if the field is
                // absent. LoginFinished is broadcast and the chain ends in either case.
                if(string.IsNullOrEmpty(obj.ErrorMessage))
                {
                    Bbh.Server.MDBID = obj.GetValue<string>("_id", string.Empty);
                }

                BroadcastMessage(LgJsonNode.Create<MainFsmLoginHelper.BbhLoginHelperMessages.LoginFinished>());
                SwapState(null);
            }

            protected override void ExitState()
            {
                base.ExitState();
            }
        }
    }
}
