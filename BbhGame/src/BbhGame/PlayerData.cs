using System;
using System.Collections.Generic;
using UnityEngine;
using BelviMex.CoreClasses;
using LitJson;

namespace BbhGame
{
    /// <summary>
    /// Information about the player - will pull from the save file, if one exists.
    /// </summary>
    public class PlayerData : LgBaseClass
    {
        const string SAVEFILE = "CcgSave";   // Location of save file
        
        /// <summary>
        /// Account information, will pull it from a save file if available.
        /// </summary>
        public static Account AccountData = null;
        
        /// <summary>
        /// Get rid of the account data instance
        /// </summary>
        public static void Close()
        {
            // Anything that reads AccountData afterwards sees null until it is assigned again.
            AccountData = null;
        }
        
        /// <summary>
        /// A given player's game data
        /// </summary>
        public class Account : LgJsonDictionary
        {
            /// <summary>
            /// Create the player profiles
            /// </summary>
            public Account() { }

            /// <summary>
            /// Array of player profiles
            /// </summary>
            public LgJsonArray<Player> ProfilesArray
            {
                get { return GetNode<LgJsonArray<Player>>("ProfilesArray"); }
                set { SetNode<LgJsonArray<Player>>("ProfilesArray", value); }
            }

            /// <summary>
            /// Create a new profile if it doesn't already exist
            /// </summary>
            /// <param name="name">New profile's name</param>
            /// <returns>True if a new profile was created</returns>
            public bool CreateProfile(string name)
            {
                bool createdSomething = false;

                // Null, empty and already present names are rejected, using an exact,
                // case-sensitive match. In those cases the method returns false and leaves the
                // array unchanged.
                if (String.IsNullOrEmpty(name) == false && GetPlayerByName(name) == null)
                {
                    Player profile = ProfilesArray.AddNew(-1);
                    profile.PlayerName = name;
                    createdSomething = true;
                }

                return createdSomething;
            }

            /// <summary>
            /// Gets a player from the profile array
            /// </summary>
            /// <param name="name">Player's name</param>
            /// <returns>Found instance, or null</returns>
            public Player GetPlayerByName(string name)
            {
                Player found = null;

                for (int index = 0; index < ProfilesArray.Count; index++)
                {
                    // PlayerName reads "default" when its key is unset, so a lookup for "default"
                    // can match a profile whose name was never stored.
                    if (ProfilesArray[index].PlayerName == name)
                    {
                        found = ProfilesArray[index];
                        break;
                    }
                }

                return found;
            }
        }

        /// <summary>
        /// A given profile made for a player
        /// </summary>
        public class Player : LgJsonDictionary
        {
            static Dictionary<string, int> OurProgressIndexByname;

            /// <summary>
            /// Create a new player profile
            /// </summary>
            public Player() { }

            #region DONT USE THIS
            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public string PlayerName
            {
                // An unset name reads as "default". CreateProfile always sets a name, so this
                // default only shows for profiles stored without one.
                get { return GetValue<string>("PlayerName", "default"); }
                set { SetValue<string>("PlayerName", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public string Segment
            {
                get { return GetValue<string>("Segment", "Default"); }
                set { SetValue<string>("Segment", value); }
            }

            // so we can know if we should enable or disable sounds and music
            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public bool EnabledSound
            {
                get { return GetValue<bool>("EnabledSound", true); }
                set { SetValue<bool>("EnabledSound", value); }
            }

            // so we can know if we should enable or disable local notifications
            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public bool LocalNotificationsEnabled
            {
                get { return GetValue<bool>("LocalNotificationsEnabled", false); }
                set { SetValue<bool>("LocalNotificationsEnabled", value); }
            }

            // holds player keybindings
            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public KeyCode Keybind_Shoot
            {
                get { return GetValue<KeyCode>("Keybind_Shoot", KeyCode.Mouse0); }
                set { SetValue<KeyCode>("Keybind_Shoot", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public KeyCode Keybind_Reload
            {
                get { return GetValue<KeyCode>("Keybind_Reload", KeyCode.Mouse1); }
                set { SetValue<KeyCode>("Keybind_Reload", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public KeyCode Keybind_WeaponSwap
            {
                get { return GetValue<KeyCode>("Keybind_WeaponSwap", KeyCode.Space); }
                set { SetValue<KeyCode>("Keybind_WeaponSwap", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public LgJsonArray<BbhGun.Gun> Guns
            {
                get { return GetNode<LgJsonArray<BbhGun.Gun>>("Guns"); }
                set { SetNode<LgJsonArray<BbhGun.Gun>>("Guns", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public LgJsonArray<string> GunSkinsOwned
            {
                get { return GetNode<LgJsonArray<string>>("GunSkinsOwned"); }
                set { SetNode<LgJsonArray<string>>("GunSkinsOwned", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public LgJsonArray<string> IconsOwned
            {
                get { return GetNode<LgJsonArray<string>>("IconsOwned"); }
                set { SetNode<LgJsonArray<string>>("IconsOwned", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public LgJsonArray<string> CodesUsed
            {
                get { return GetNode<LgJsonArray<string>>("CodesUsed"); }
                set { SetNode<LgJsonArray<string>>("CodesUsed", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public string CurrentIconId
            {
                get { return GetValue<string>("CurrentIconId", string.Empty); }
                set { SetValue<string>("CurrentIconId", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public string PrimaryWeaponId
            {
                get { return GetValue<string>("PrimaryWeaponId", string.Empty); }
                set { SetValue<string>("PrimaryWeaponId", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public string SecondaryWeaponId
            {
                get { return GetValue<string>("SecondaryWeaponId", string.Empty); }
                set { SetValue<string>("SecondaryWeaponId", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public bool PostedMonsterBuckStory
            {
                get { return GetValue<bool>("PostedMonsterBuckStory", false); }
                set { SetValue<bool>("PostedMonsterBuckStory", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public LgJsonArray<string> JugsCollectedOnChallengeHunt
            {
                get { return GetNode<LgJsonArray<string>>("JugsCollectedOnChallengeHunt"); }
                set { SetNode<LgJsonArray<string>>("JugsCollectedOnChallengeHunt", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public LgJsonArray<string> FriendsSentNotificationsTo
            {
                get { return GetNode<LgJsonArray<string>>("FriendsSentNotificationsTo"); }
                set { SetNode<LgJsonArray<string>>("FriendsSentNotificationsTo", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public int DayLastSaved
            {
                get { return GetValue<int>("DayLastSaved", 0); }
                set { SetValue<int>("DayLastSaved", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public bool bHaveEverSetResolution
            {
                get { return GetValue<bool>("bHaveEverSetResolution", false); }
                set { SetValue<bool>("bHaveEverSetResolution", value); }
            }
            
            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public float ResolutionModifier
            {
                get { return GetValue<float>("ResolutionModifier", 1f); }
                set { SetValue<float>("ResolutionModifier", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public bool bHaveSeenTournamentRecap
            {
                get { return GetValue<bool>("bHaveSeenTournamentRecap", false); }
                set { SetValue<bool>("bHaveSeenTournamentRecap", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public bool playerEnteredEmail
            {
                get { return GetValue<bool>("playerEnteredEmail", false); }
                set { SetValue<bool>("playerEnteredEmail", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public bool bCanAskForEmail
            {
                // The property name and the stored key differ. The value lives under
                // "ShowGetUserEmailMessage", so changing that key string would make every existing
                // save read the default of true again.
                get { return GetValue<bool>("ShowGetUserEmailMessage", true); }
                set { SetValue<bool>("ShowGetUserEmailMessage", value); }
            }


            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public LgJsonArray<string> newsMessagesRead
            {
                // Read messages are stored under "oldMessagesArray", not the property name.
                // Earlier saves only load if that key string stays as it is.
                get { return GetNode<LgJsonArray<string>>("oldMessagesArray"); }
                set { SetNode<LgJsonArray<string>>("oldMessagesArray", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public string PlayerEmail
            {
                get { return GetValue<string>("PlayerEmail", string.Empty); }
                set { SetValue<string>("PlayerEmail", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public LgJsonArray<BbhPowerup.Powerup> Powerups_MoveToCurrentHunt
            {
                // Powerups_MoveToCurrentHunt reads and writes the "Powerups" key. AddPowerup,
                // HavePowerup, RemovePowerup and the double experience check in GiveExperience all
                // go through this one list.
                get { return GetNode<LgJsonArray<BbhPowerup.Powerup>>("Powerups"); }
                set { SetNode<LgJsonArray<BbhPowerup.Powerup>>("Powerups", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public PowerupsInfo PowerupsNew
            {
                get { return GetNode<PowerupsInfo>("PowerupsNew"); }
                set { SetNode<PowerupsInfo>("PowerupsNew", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public ExpereinceAndLevelInfo LevelInfo
            {
                get { return GetNode<ExpereinceAndLevelInfo>("LevelInfo"); }
                set { SetNode<ExpereinceAndLevelInfo>("LevelInfo", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public HuntProgressionInfo HuntProgress
            {
                get { return GetNode<HuntProgressionInfo>("HuntProgress"); }
                set { SetNode<HuntProgressionInfo>("HuntProgress", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public AreaProgressionInfo AreaProgress
            {
                get { return GetNode<AreaProgressionInfo>("AreaProgress"); }
                set { SetNode<AreaProgressionInfo>("AreaProgress", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public BbhSafariProgressFsm.SafariProgressInfo SafariProgress
            {
                get { return GetNode<BbhSafariProgressFsm.SafariProgressInfo>("SafariProgress"); }
                set { SetNode<BbhSafariProgressFsm.SafariProgressInfo>("SafariProgress", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public int TireShotNextSpawnEpochTime
            {
                get { return GetValue<int>("TireShotNextSpawnEpochTime", 0); }
                set { SetValue<int>("TireShotNextSpawnEpochTime", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public int DuckHuntNextSpawnEpochTime
            {
                get { return GetValue<int>("DuckHuntNextSpawnEpochTime", 0); }
                set { SetValue<int>("DuckHuntNextSpawnEpochTime", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public int NightOfTheGnomesNextSpawnEpochTime
            {
                get { return GetValue<int>("NightOfTheGnomesNextSpawnEpochTime", 0); }
                set { SetValue<int>("NightOfTheGnomesNextSpawnEpochTime", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public int PappyNextSpawnEpochTime
            {
                get { return GetValue<int>("PappyNextSpawnEpochTime", 0); }
                set { SetValue<int>("PappyNextSpawnEpochTime", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public int ShootingShackNextSpawnEpochTime
            {
                get { return GetValue<int>("ShootingShackNextSpawnEpochTime", 0); }
                set { SetValue<int>("ShootingShackNextSpawnEpochTime", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public int SodaPultNextSpawnEpochTime
            {
                get { return GetValue<int>("SodaPultNextSpawnEpochTime", 0); }
                set { SetValue<int>("SodaPultNextSpawnEpochTime", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public bool DuckHuntActive
            {
                get { return GetValue<bool>("DuckHuntActive", false); }
                set { SetValue<bool>("DuckHuntActive", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public bool PappyActive
            {
                get { return GetValue<bool>("PappyActive", false); }
                set { SetValue<bool>("PappyActive", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public bool TireFireActive
            {
                get { return GetValue<bool>("TireFireActive", false); }
                set { SetValue<bool>("TireFireActive", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public bool SodaPultActive
            {
                get { return GetValue<bool>("SodaPultActive", false); }
                set { SetValue<bool>("SodaPultActive", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public bool NightOfTheGnomesActive
            {
                get { return GetValue<bool>("NightOfTheGnomesActive", false); }
                set { SetValue<bool>("NightOfTheGnomesActive", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public bool ShootingShackActive
            {
                get { return GetValue<bool>("ShootingShackActive", false); }
                set { SetValue<bool>("ShootingShackActive", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public int NextEpochTime_DiscountOffer
            {
                // The key is "DiscountOfferNextEpochTime", with the words in a different order
                // from the property name.
                get { return GetValue<int>("DiscountOfferNextEpochTime", 0); }
                set { SetValue<int>("DiscountOfferNextEpochTime", value); }
            }


            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public LgJsonDictionary PlayerProgress_DontUse
            {
                // The stored keys are "PlayerProgress" and "QuestProgress", without the _DontUse
                // suffix of the property names.
                get { return GetNode<LgJsonDictionary>("PlayerProgress"); }
                set { SetNode<LgJsonDictionary>("PlayerProgress", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public LgJsonDictionary QuestProgress_DontUse
            {
                get { return GetNode<LgJsonDictionary>("QuestProgress"); }
                set { SetNode<LgJsonDictionary>("QuestProgress", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public LgJsonArray<string> MiniGamesUnlocked
            {
                // The stored key has an underscore, "MiniGames_Unlocked", unlike the property
                // name.
                get { return GetNode<LgJsonArray<string>>("MiniGames_Unlocked"); }
                set { SetNode<LgJsonArray<string>>("MiniGames_Unlocked", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public MetricsInfo Metrics
            {
                get { return GetNode<MetricsInfo>("Metrics"); }
                set { SetNode<MetricsInfo>("Metrics", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public string MapPositionHuntUid
            {
                // New profiles start on "Hunt_0001" for both the current and the previous map
                // position.
                get { return GetValue<string>("MapPositionHuntUid", "Hunt_0001"); }
                set { SetValue<string>("MapPositionHuntUid", value); }
            }

            /// <summary>
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// DON'T USE THIS
            /// </summary>
            public string Previous_MapPositionHuntUid
            {
                get { return GetValue<string>("Previous_MapPositionHuntUid", "Hunt_0001"); }
                set { SetValue<string>("Previous_MapPositionHuntUid", value); }
            }
            #endregion

            #region Public functions - use these when accessing the save file
            /// <summary>
            /// Determine if the player has used the code
            /// </summary>
            /// <param name="code">Code to check</param>
            /// <returns>True if it has been used, false otherwise</returns>
            public bool HaveUsedCode(string code)
            {
                bool result = false;

                // A null or empty code always reports unused. Matching is exact and
                // case-sensitive.
                if (string.IsNullOrEmpty(code) == false)
                {
                    for (int index = 0; index < CodesUsed.Count; index++)
                    {
                        if (code == CodesUsed[index])
                        {
                            result = true;
                            break;
                        }
                    }
                }

                return result;
            }

            /// <summary>
            /// Determine if this minigame has been unlocked for a given player
            /// </summary>
            /// <param name="id">By id, optimally - other searching</param>
            /// <returns>True if this minigame is unlocked for the player</returns>
            public bool IsMinigameUnlocked(string id)
            {
                // This query has a side effect. When the level or hunt-count condition holds and
                // the id is not yet listed, the id is appended to MiniGamesUnlocked, so the unlock
                // stays in the save even if the condition later fails. An id already in the list
                // returns true whatever the current level.
                bool found = false;
                bool unlockedLevel = false;
                switch (id)
                {
                    // Pappy's unlocks on hunts played, not on level. It needs 3 or more hunts, so
                    // 2 hunts gives false unless the id is already listed.
                    case "Minigame_Pappys":
                        //if we've played 3 hunts then unlock pappy's
                        if (Metrics.TotalHuntsPlayed >= 3)
                        {
                            unlockedLevel = true;
                        }
                        break;
                    case "Minigame_DuckHunt":
                        // Duck Hunt needs level 10 or above.
                        if (LevelInfo.Level >= 10)
                            unlockedLevel = true;
                        break;
                    case "Minigame_TireFire":
                        // Level defaults to 1, so these level 1 checks pass for every profile and
                        // the four minigames unlock on their first query.
                        if (LevelInfo.Level >= 1)
                            unlockedLevel = true;
                        break;
                    case "Minigame_ShootingShack":
                        if (LevelInfo.Level >= 1)
                            unlockedLevel = true;
                        break;
                    case "Minigame_SodaPult":
                        if (LevelInfo.Level >= 1)
                            unlockedLevel = true;
                        break;
                    case "Minigame_NightOfTheGnomes":
                        if (LevelInfo.Level >= 1)
                            unlockedLevel = true;
                        break;
                    default:
                        // An unknown id only trips the assert. The list is still searched, so an
                        // id added to MiniGamesUnlocked elsewhere still returns true.
                        DebugAssert(false, "Add support for this minigame unique id: " + id);
                        break;
                }

                for (int index = 0; index < MiniGamesUnlocked.Count; index++)
                {
                    if (MiniGamesUnlocked[index] == id)
                    {
                        found = true;
                        break;
                    }
                }

                // Only the false to true direction is written; nothing here removes an id.
                if (found == false && unlockedLevel == true)
                {
                    MiniGamesUnlocked.Add(id);
                    found = true;
                }
                return found;

            }

            /// <summary>
            /// Determine if this minigame can be played by a given player
            /// </summary>
            /// <param name="id">By id, optimally - other searching</param>
            /// <returns>True if this minigame can be played by the player</returns>
            public bool CanPlayMinigame(string id)
            {
                bool result = false;
                MinigameData.MinigameInfo info = MinigameData.GetMinigameById(id);
                // Every supported type defers to Bbh.AreaFsm.IsMinigameReady, and a type not
                // listed asserts and returns false. Unlock state from IsMinigameUnlocked is not
                // checked here.
                switch (info.MiniGameType)
                {
                    case ActivityType.Minigame_Pappys:
                        result = Bbh.AreaFsm.IsMinigameReady(info.MiniGameType);
                        break;
                    case ActivityType.Minigame_DuckHunt:
                        result = Bbh.AreaFsm.IsMinigameReady(info.MiniGameType);
                        break;
                    case ActivityType.Minigame_TireFire:
                        result = Bbh.AreaFsm.IsMinigameReady(info.MiniGameType);
                        break;
                    case ActivityType.Minigame_ShootingShack:
                        result = Bbh.AreaFsm.IsMinigameReady(info.MiniGameType);
                        break;
                    case ActivityType.Minigame_SodaPult:
                        result = Bbh.AreaFsm.IsMinigameReady(info.MiniGameType);
                        break;
                    case ActivityType.Minigame_NightOfTheGnomes:
                        result = Bbh.AreaFsm.IsMinigameReady(info.MiniGameType);
                        break;
                    default:
                        DebugAssert(false, "Add support for this mine game type: " + info.MiniGameType);
                        break;
                }
                return result;
            }

            /// <summary>
            /// Get the current area id the player is in
            /// </summary>
            /// <returns>Get the currently selected area's UI id</returns>
            public string GetCurrentMapAreaId()
            {
                // Returns an empty string when MapPositionHuntUid names no known hunt.
                // GetCurrentMapArea returns null in the same case.
                string result = String.Empty;
                HuntData.HuntInfo info = HuntData.GetHuntById(MapPositionHuntUid);
                if (info != null)
                {
                    result = info.GetAreaInfo().UniqueId;
                }
                return result;
            }

            /// <summary>
            /// Get the current area the player is in
            /// </summary>
            /// <returns>Get the currently selected area's info</returns>
            public AreaData.AreaInfo GetCurrentMapArea()
            {
                AreaData.AreaInfo result = null;
                HuntData.HuntInfo huntInfo = HuntData.GetHuntById(MapPositionHuntUid);
                if (huntInfo != null)
                {
                    result = huntInfo.GetAreaInfo();
                }
                return result;
            }

            /// <summary>
            /// Give the player a powerup, only if they don't already have it
            /// </summary>
            /// <param name="id">powerup unique id</param>
            public void AddPowerup(string id)
            {
                // At most one entry is kept per id, so the inventory records presence, not a
                // stack.
                if (HavePowerup(id) == false)
                {
                    BbhPowerup.Powerup powerup = Create<BbhPowerup.Powerup>(Permissions.Create);
                    powerup.UniqueId = id;
                    Powerups_MoveToCurrentHunt.Add(powerup);
                }
            }

            /// <summary>
            /// Determine if the player has one of this powerup in their inventory
            /// </summary>
            /// <param name="id">Powerup id</param>
            /// <returns>Do they have at least one</returns>
            public bool HavePowerup(string id)
            {
                bool result = false;
                for (int index = 0; index < Powerups_MoveToCurrentHunt.Count; index++)
                {
                    if (id == Powerups_MoveToCurrentHunt[index].UniqueId)
                    {
                        result = true;
                        break;
                    }
                }
                return result;
            }

            /// <summary>
            /// Remove a powerup from a player's inventory
            /// </summary>
            /// <param name="id">powerup id</param>
            public void RemovePowerup(string id)
            {
                for (int index = 0; index < Powerups_MoveToCurrentHunt.Count; index++)
                {
                    if (id == Powerups_MoveToCurrentHunt[index].UniqueId)
                    {
                        // Only the first match is removed; an id that is not present leaves the
                        // list unchanged.
                        Powerups_MoveToCurrentHunt.RemoveAt(index);
                        break;
                    }
                }
            }

            /// <summary>
            /// Remove all powerups from a player's inventory
            /// </summary>
            public void RemoveAllPowerups()
            {
                // This also removes any double experience powerup, after which GiveExperience
                // stops doubling.
                Powerups_MoveToCurrentHunt.Clear();
            }

            /// <summary>
            /// Give the player a gun
            /// </summary>
            /// <param name="gun">Gun model to give</param>
            public void GiveWeapon(GunModel gun)
            {
                // found is true when no owned gun has this model, so it means the gun is missing.
                // A match sets it false, and then nothing is added.
                bool found = true;
                for (int index = 0; index < Guns.Count; index++)
                {
                    var info = GunData.GetGunById(Guns[index].UniqueId);
                    if (info.GunModel == gun)
                    {
                        found = false;
                    }
                }

                if (found)
                {
                    BbhGun.Gun gunItem = Create<BbhGun.Gun>(Permissions.Create);
                    gunItem.init(gun);
                    Bbh.CurrentPlayer.Guns.Add(gunItem);

                    // be sure to give the player a secondary weapon if their current one is empty
                    if (string.IsNullOrEmpty(Bbh.CurrentPlayer.SecondaryWeaponId))
                    {
                        // Only a shotgun fills an empty secondary slot. A rifle leaves
                        // SecondaryWeaponId empty, and a slot that is already set is never
                        // replaced here.
                        var gInfo = GunData.GetGunById(gunItem.UniqueId);
                        if (gInfo.GunType == GunType.Shotgun)
                        {
                            Bbh.CurrentPlayer.SecondaryWeaponId = gunItem.UniqueId;
                        }
                    }
                }
            }

            /// <summary>
            /// Does the player own this gun
            /// </summary>
            /// <param name="gInfo">info of the gun to check for</param>
            /// <returns>whether or not they own it</returns>
            public bool DoOwnGun(GunData.GunInfo gInfo)
            {
                // Ownership is matched by UniqueId here, whereas GiveWeapon matches by gun model.
                // gInfo must not be null, since its UniqueId is read directly.
                bool doIt = false;
                for (int index = 0; index < this.Guns.Count; index++)
                {
                    if (this.Guns[index].UniqueId == gInfo.UniqueId)
                    {
                        doIt = true;
                        break;
                    }
                }

                return doIt;

            }

            /// <summary>
            /// Does the player own this gun skin
            /// </summary>
            /// <param name="sInfo">info of the skin to check for</param>
            /// <returns>whether or not they own it</returns>
            public bool DoOwnSkin(GunSkinData.GunSkinInfo sInfo)
            {
                // sInfo must not be null, since its UniqueId is read directly.
                bool doIt = false;
                for (int index = 0; index < this.GunSkinsOwned.Count; index++)
                {
                    if (this.GunSkinsOwned[index] == sInfo.UniqueId)
                    {
                        doIt = true;
                        break;
                    }
                }

                return doIt;

            }

            /// <summary>
            /// Does the player own this icon?
            /// </summary>
            /// <param name="iInfo">info of the icon to check for</param>
            /// <returns>true if they own it</returns>
            public bool DoOwnIcon(IconData.IconInfo iInfo)
            {
                bool doIt = false;

                // A null icon reports not owned instead of throwing.
                if (iInfo != null)
                {
                    for (int index = 0; index < this.IconsOwned.Count; index++)
                    {
                        if (this.IconsOwned[index] == iInfo.UniqueId)
                        {
                            doIt = true;
                            break;
                        }
                    }
                }

                return doIt;

            }

            /// <summary>
            /// Gets a gun instance from a player instance by the given uniqueId
            /// </summary>
            /// <param name="id">id of a gun</param>
            /// <returns>instance of the gun level</returns>
            public BbhGun.Gun GetOurGunById(string id)
            {
                BbhGun.Gun result = null;

                // The first matching gun wins.
                for (int index = 0; index < Guns.Count; index++)
                {
                    if (Guns[index].UniqueId == id)
                    {
                        result = Guns[index];
                        break;
                    }
                }

                return result;
            }

            /// <summary>
            /// Returns the lowest jug cost among all parts of owned shotguns and rifles that are
            /// not at max level. It returns -1 when there are none: no guns, only other gun types,
            /// or every part maxed. It reads Bbh.CurrentPlayer, not this instance.
            /// </summary>
            public int GetCheapestGunUpgrade()
            {
                int cheatestGunUpgrade = -1;

                int shotgunIndex = 0;
                int rifleIndex = 0;

                var listOfCosts = new List<int>();
                for (int i = 0; i < Bbh.CurrentPlayer.Guns.Count; i++)
                {
                    if (GunData.GetGunById(Bbh.CurrentPlayer.Guns[i].UniqueId).GunType == GunType.Shotgun)
                    {
                        shotgunIndex = i;
                        if (!Bbh.CurrentPlayer.Guns[shotgunIndex].IsPartAtMaxLevel(GunPartType.Action))
                            listOfCosts.Add(Bbh.CurrentPlayer.Guns[shotgunIndex].GetJugsNeededForUpgradeByType(GunPartType.Action));

                        if (!Bbh.CurrentPlayer.Guns[shotgunIndex].IsPartAtMaxLevel(GunPartType.Barrel))
                            listOfCosts.Add(Bbh.CurrentPlayer.Guns[shotgunIndex].GetJugsNeededForUpgradeByType(GunPartType.Barrel));

                        if (!Bbh.CurrentPlayer.Guns[shotgunIndex].IsPartAtMaxLevel(GunPartType.Magazine))
                            listOfCosts.Add(Bbh.CurrentPlayer.Guns[shotgunIndex].GetJugsNeededForUpgradeByType(GunPartType.Magazine));

                        // With fast play on, Sight, Stock and Trigger are left out, so only
                        // Action, Barrel and Magazine costs compete.
                        if (!Bbh._bEnableFastPlay)
                        {
                            if (!Bbh.CurrentPlayer.Guns[shotgunIndex].IsPartAtMaxLevel(GunPartType.Sight))
                                listOfCosts.Add(Bbh.CurrentPlayer.Guns[shotgunIndex].GetJugsNeededForUpgradeByType(GunPartType.Sight));

                            if (!Bbh.CurrentPlayer.Guns[shotgunIndex].IsPartAtMaxLevel(GunPartType.Stock))
                                listOfCosts.Add(Bbh.CurrentPlayer.Guns[shotgunIndex].GetJugsNeededForUpgradeByType(GunPartType.Stock));

                            if (!Bbh.CurrentPlayer.Guns[shotgunIndex].IsPartAtMaxLevel(GunPartType.Trigger))
                                listOfCosts.Add(Bbh.CurrentPlayer.Guns[shotgunIndex].GetJugsNeededForUpgradeByType(GunPartType.Trigger));
                        }
                    }
                    // A gun whose type is neither Shotgun nor Rifle adds no costs.
                    if (GunData.GetGunById(Bbh.CurrentPlayer.Guns[i].UniqueId).GunType == GunType.Rifle)
                    {
                        rifleIndex = i;
                        if (!Bbh.CurrentPlayer.Guns[rifleIndex].IsPartAtMaxLevel(GunPartType.Action))
                            listOfCosts.Add(Bbh.CurrentPlayer.Guns[rifleIndex].GetJugsNeededForUpgradeByType(GunPartType.Action));

                        if (!Bbh.CurrentPlayer.Guns[rifleIndex].IsPartAtMaxLevel(GunPartType.Barrel))
                            listOfCosts.Add(Bbh.CurrentPlayer.Guns[rifleIndex].GetJugsNeededForUpgradeByType(GunPartType.Barrel));

                        if (!Bbh.CurrentPlayer.Guns[rifleIndex].IsPartAtMaxLevel(GunPartType.Magazine))
                            listOfCosts.Add(Bbh.CurrentPlayer.Guns[rifleIndex].GetJugsNeededForUpgradeByType(GunPartType.Magazine));

                        if (!Bbh._bEnableFastPlay)
                        {
                            if (!Bbh.CurrentPlayer.Guns[rifleIndex].IsPartAtMaxLevel(GunPartType.Sight))
                                listOfCosts.Add(Bbh.CurrentPlayer.Guns[rifleIndex].GetJugsNeededForUpgradeByType(GunPartType.Sight));

                            if (!Bbh.CurrentPlayer.Guns[rifleIndex].IsPartAtMaxLevel(GunPartType.Stock))
                                listOfCosts.Add(Bbh.CurrentPlayer.Guns[rifleIndex].GetJugsNeededForUpgradeByType(GunPartType.Stock));

                            if (!Bbh.CurrentPlayer.Guns[rifleIndex].IsPartAtMaxLevel(GunPartType.Trigger))
                                listOfCosts.Add(Bbh.CurrentPlayer.Guns[rifleIndex].GetJugsNeededForUpgradeByType(GunPartType.Trigger));
                        }
                    }
                }

                // This is a linear minimum; costs of 40, 25 and 60 give 25. The -1 sentinel has to
                // be checked before the result is compared with a jug balance.
                if (listOfCosts.Count > 0)
                {
                    cheatestGunUpgrade = listOfCosts[0];
                    for (int i = 1; i < listOfCosts.Count; i++)
                    {
                        if (listOfCosts[i] < cheatestGunUpgrade)
                            cheatestGunUpgrade = listOfCosts[i];
                    }
                }
                return cheatestGunUpgrade;
            }

            /// <summary>
            /// Gets a gun instance from a player instance by the given type
            /// </summary>
            /// <param name="type">gun type</param>
            /// <returns>instance of the gun level</returns>
            public BbhGun.Gun GetGunByType(GunType type)
            {
                BbhGun.Gun result = null;

                // There is no break, so when several owned guns share the type the last one in the
                // list wins. GetOurGunById instead returns the first match.
                for (int index = 0; index < Guns.Count; index++)
                {
                    var info = GunData.GetGunById(Guns[index].UniqueId);
                    if (info.GunType == type)
                    {
                        result = Guns[index];

                    }

                }
                return result;
            }

            /// <summary>
            /// Gets a gun instance from a player instance by the given gun id
            /// </summary>
            /// <param name="id">gun ID</param>
            /// <returns>instance of the gun level</returns>
            public BbhGun.Gun GetGunById(string id)
            {
                BbhGun.Gun result = null;

                // There is no break, so a duplicated id returns the last matching gun, not the
                // first.
                for (int index = 0; index < Guns.Count; index++)
                {
                    if (Guns[index].UniqueId == id)
                    {
                        result = Guns[index];

                    }

                }
                return result;
            }

            #endregion
        }

        /// <summary>
        /// Shows powerups unlocked
        /// </summary>
        public class PowerupsInfo : LgJsonDictionary
        {
            /// <summary>
            /// Create a new powerups info
            /// </summary>
            public PowerupsInfo() { }

            /// <summary>
            /// List of the last powerups that have been played
            /// </summary>
            public LgJsonArray<string> LastPowerups
            {
                get { return GetNode<LgJsonArray<string>>("LastPowerups"); }
                set { SetNode<LgJsonArray<string>>("LastPowerups", value); }
            }

            /// <summary>
            /// Holds the powerups the player has unlocked
            /// </summary>
            LgJsonDictionary PowerupsUnlocked
            {
                get { return GetNode<LgJsonDictionary>("PowerupsUnlocked"); }
                set { SetNode<LgJsonDictionary>("PowerupsUnlocked", value); }
            }

            #region Public Functions
            /// <summary>
            /// Will set a given powerup as unlocked, duplicates will sit on top of each other
            /// </summary>
            /// <param name="powerup">Powerup's type</param>
            public void UnlockPowerup(PowerupType powerup)
            {
                DebugAssert(PowerupData.GetPowerupByType(powerup) != null, "Not a powerup: " + powerup);
                // Entries are keyed by the enum member's ToString, so renaming a PowerupType
                // member orphans its saved entry. Repeated unlocks keep a single true entry.
                if (PowerupsUnlocked.Contains(powerup.ToString()) == false)
                {
                    PowerupsUnlocked.SetValue<bool>(powerup.ToString(), true);
                }
            }

            /// <summary>
            /// Get the powerups for display
            /// </summary>
            /// <param name="unlocked">Unlocked powerups, highest level first</param>
            /// <param name="locked">Locked powerups in level order</param>
            public void GetPowerupsForDisplay(out PowerupData.PowerupInfo[] unlocked, out PowerupData.PowerupInfo[] locked)
            {
                // Unlocked here means the powerup's level is at or below the current player's
                // level. The PowerupsUnlocked dictionary is not read, so this split can disagree
                // with GetPowerupCount.
                List<PowerupData.PowerupInfo> unlockedList = new List<PowerupData.PowerupInfo>();
                List<PowerupData.PowerupInfo> lockedList = new List<PowerupData.PowerupInfo>();

                // Insert the locked and unlocked powerups
                for (int index = 1; index <= LevelData.GetMaxDefinedLevel(); index++)
                {
                    PowerupType powerup;
                    //Toggle powerups based on the playstyle
                    if (Bbh.CurrentPlayer.Segment == BbhMainFsm.Segment_FastPlay)
                    {
                        // Fast play profiles read PowerupUnlockedFastMode. Every other segment,
                        // including the default "Default", reads PowerupUnlock.
                        powerup = LevelData.GetLevelInfo(index).PowerupUnlockedFastMode;
                    }
                    else
                    {
                        powerup = LevelData.GetLevelInfo(index).PowerupUnlock;
                    }
                    bool unlocked2 = false;
                    if (LevelData.GetLevelInfo(index).Level <= Bbh.CurrentPlayer.LevelInfo.Level)
                        unlocked2 = true;
                    // A level whose powerup is NONE adds nothing to either list.
                    if (powerup != PowerupType.NONE)
                    {
                        if (unlocked2)
                        {
                            // Inserting at the front reverses level order. With level 3 reached
                            // and powerups at levels 1 to 5, unlocked becomes [L3, L2, L1] and
                            // locked becomes [L4, L5].
                            unlockedList.Insert(0, PowerupData.GetPowerupByType(powerup));
                        }
                        else
                        {
                            lockedList.Add(PowerupData.GetPowerupByType(powerup));
                        }
                    }
                }
                unlocked = unlockedList.ToArray();
                locked = lockedList.ToArray();
            }

            public int GetPowerupCount()
            {
                // This counts entries recorded by UnlockPowerup, not the level-based lists from
                // GetPowerupsForDisplay.
                int count = 0;

                count = PowerupsUnlocked.Count;

                return count;
            }
            #endregion
        }

        /// <summary>
        /// Shows hunts completed
        /// </summary>
        public class HuntProgressionInfo : LgJsonDictionary
        {
            /// <summary>
            /// Create a new hunt progress
            /// </summary>
            public HuntProgressionInfo() { }

            /// <summary>
            /// Holds hunts that the player has completed at all levels 1 to max
            /// </summary>
            LgJsonDictionary HuntsCompleted_OneStar
            {
                // One star completions use the plain "HuntsCompleted" key.
                get { return GetNode<LgJsonDictionary>("HuntsCompleted"); }
                set { SetNode<LgJsonDictionary>("HuntsCompleted", value); }
            }

            /// <summary>
            /// Holds hunts that the player has completed at all levels 1 to max
            /// </summary>
            LgJsonDictionary HuntsCompleted_TwoStar
            {
                // Two star completions are kept under "HuntsCompletedDiamond". Existing saves hold
                // this key, so it cannot follow the property name.
                get { return GetNode<LgJsonDictionary>("HuntsCompletedDiamond"); }
                set { SetNode<LgJsonDictionary>("HuntsCompletedDiamond", value); }
            }

            /// <summary>
            /// Holds hunts that the player has completed at all levels 1 to max
            /// </summary>
            LgJsonDictionary HuntsCompleted_ThreeStar
            {
                // Three star completions are kept under "HuntsCompletedDoublePerfect".
                get { return GetNode<LgJsonDictionary>("HuntsCompletedDoublePerfect"); }
                set { SetNode<LgJsonDictionary>("HuntsCompletedDoublePerfect", value); }
            }

            /// <summary>
            /// Holds the best scores for completed hunts
            /// </summary>
            public BestHuntScores BestScores
            {
                get { return GetNode<BestHuntScores>("BestScores"); }
                set { SetNode<BestHuntScores>("BestScores", value); }
            }

            #region Public Functions
            /// <summary>
            /// Will set a given hunt as completed, call each time a hunt is completed, duplicates will sit on top of each other
            /// </summary>
            /// <param name="uniqueId">Hunt's uniqueId</param>
            public void RecordCompletedHunt_1Star(string uniqueId)
            {
                DebugAssert(HuntData.GetHuntById(uniqueId) != null, "Not a hunt: " + uniqueId);
                // A completion is recorded once and only its presence matters. Each tier is a
                // separate dictionary, so recording two star does not also record one star, and
                // nothing here clears a tier.
                if (HuntsCompleted_OneStar.Contains(uniqueId) == false)
                {
                    HuntsCompleted_OneStar.SetValue<bool>(uniqueId, true);
                }
            }

            /// <summary>
            /// Whether or not this player has ever completed the given hunt
            /// </summary>
            /// <param name="uniqueId">Hunt's uniqueId</param>
            /// <returns>true if they have completed, otherwise false</returns>
            public bool HasCompletedOneStarHunt(string uniqueId)
            {
                DebugAssert(HuntData.GetHuntById(uniqueId) != null, "Not a hunt: " + uniqueId);
                // An id never recorded reads false.
                return HuntsCompleted_OneStar.GetValue<bool>(uniqueId, false);
            }

            /// <summary>
            /// Will set a given hunt as completed, call each time a hunt is completed, duplicates will sit on top of each other
            /// </summary>
            /// <param name="uniqueId">Hunt's uniqueId</param>
            public void RecordCompletedHunt_2Star(string uniqueId)
            {
                DebugAssert(HuntData.GetHuntById(uniqueId) != null, "Not a hunt: " + uniqueId);
                if (HuntsCompleted_TwoStar.Contains(uniqueId) == false)
                {
                    HuntsCompleted_TwoStar.SetValue<bool>(uniqueId, true);
                }
            }

            /// <summary>
            /// Whether or not this player has ever completed the given hunt
            /// </summary>
            /// <param name="uniqueId">Hunt's uniqueId</param>
            /// <returns>true if they have completed, otherwise false</returns>
            public bool HasCompleted2StarHunt(string uniqueId)
            {
                DebugAssert(HuntData.GetHuntById(uniqueId) != null, "Not a hunt: " + uniqueId);
                return HuntsCompleted_TwoStar.GetValue<bool>(uniqueId, false);
            }

            /// <summary>
            /// Will set a given hunt as completed, call each time a hunt is completed, duplicates will sit on top of each other
            /// </summary>
            /// <param name="uniqueId">Hunt's uniqueId</param>
            public void RecordCompletedHunt_3Star(string uniqueId)
            {
                DebugAssert(HuntData.GetHuntById(uniqueId) != null, "Not a hunt: " + uniqueId);
                if (HuntsCompleted_ThreeStar.Contains(uniqueId) == false)
                {
                    HuntsCompleted_ThreeStar.SetValue<bool>(uniqueId, true);
                }
            }

            /// <summary>
            /// Whether or not this player has ever completed the given hunt
            /// </summary>
            /// <param name="uniqueId">Hunt's uniqueId</param>
            /// <returns>true if they have completed, otherwise false</returns>
            public bool HasCompletedThreeStarHunt(string uniqueId)
            {
                DebugAssert(HuntData.GetHuntById(uniqueId) != null, "Not a hunt: " + uniqueId);
                return HuntsCompleted_ThreeStar.GetValue<bool>(uniqueId, false);
            }
            #endregion

            /// <summary>
            /// Holds the player's best scores per hunt and when they were last reset
            /// </summary>
            public class BestHuntScores : LgJsonDictionary
            {
                /// <summary>
                /// Create a new hunt score
                /// </summary>
                public BestHuntScores() { }

                /// <summary>
                /// Time that the scores were last reset
                /// </summary>
                double LastUpdatedTime { get { return GetValue<double>("NextSpawnTime", 0); } set { SetValue<double>("NextSpawnTime", value); } }

                /// <summary>
                /// Have player's best hunt scores
                /// </summary>
                LgJsonDictionary BestScoresForHunts { get { return GetNode<LgJsonDictionary>("BestScores"); } set { SetNode<LgJsonDictionary>("BestScores", value); } }

                #region Public Functions
                /// <summary>
                /// Update this player's best score for a given hunt
                /// </summary>
                /// <param name="huntId">Hunt to update</param>
                /// <param name="score">Player's hunt score to update</param>
                /// <returns>True if this was the new top score for the player, false otherwise</returns>
                public bool UpdateScoreForHunt(string huntId, int score)
                {
                    bool changed = false;

                    // A missing hunt reads 0, so a score of 0 or below is never stored. A tie
                    // returns false and leaves the stored score as it is.
                    int preScore = BestScoresForHunts.GetValue<int>(huntId, 0);
                    if (score > preScore)
                    {
                        BestScoresForHunts.SetValue<int>(huntId, score);
                        changed = true;
                    }

                    return changed;
                }

                /// <summary>
                /// Get the amount earned for a given area
                /// </summary>
                /// <param name="areaUniqueId">Area to check</param>
                /// <returns>Sum of the best scores of the area's primary hunts</returns>
                public int GetCumulativeScoreForArea(string areaUniqueId)
                {
                    int total = 0;

                    // Keys that name no known hunt, hunts in other areas, and hunts whose
                    // MustBeatPrimary is false are skipped. Best scores of 500 and 300 on two
                    // primary hunts of the area plus 900 on a non-primary one total 800.
                    string[] keys = BestScoresForHunts.GetKeys();
                    for (int i = 0; i < keys.Length; i++)
                    {
                        HuntData.HuntInfo info = HuntData.GetHuntById(keys[i]);
                        if (info != null && info.GetAreaInfo().UniqueId == areaUniqueId && info.MustBeatPrimary == true)
                        {
                            total += BestScoresForHunts.GetValue<int>(keys[i], 0);
                        }
                    }

                    return total;
                }

                /// <summary>
                /// Gets the player's score for a given hunt
                /// </summary>
                /// <param name="id">Hunt's uniqueId</param>
                /// <returns>Score for a given hunt's id</returns>
                public int GetScoreForHunt(string id)
                {
                    int score = 0;
                    score += BestScoresForHunts.GetValue<int>(id, 0);
                    return score;
                }

                /// <summary>
                /// Determine if the hunts data should be reset
                /// </summary>
                public bool ShouldResetAreaScores(double epochStartOfCurrentHsInterval)
                {
                    // The stamp is stored under the "NextSpawnTime" key. The first call on a fresh
                    // profile stamps the interval start and returns false, so scores are not wiped
                    // on first use.
                    if (LastUpdatedTime == 0)
                    {
                        LastUpdatedTime = epochStartOfCurrentHsInterval;
                    }

                    // Returns true once per new interval. With 1000 stored and 2000 passed it
                    // returns true and stores 2000, and a second call with 2000 returns false.
                    // This method clears nothing, so ResetAreaScores has to follow a true result
                    // or that interval's reset is lost.
                    bool shouldReset = (LastUpdatedTime < epochStartOfCurrentHsInterval);
                    if (shouldReset)
                    {
                        LastUpdatedTime = epochStartOfCurrentHsInterval;
                    }

                    return shouldReset;
                }

                /// <summary>
                /// Call this when you want to clear out all hunt score
                /// </summary>
                public void ResetAreaScores()
                {
                    // This wipes the scores of every hunt, not one area, and saves at once through
                    // Bbh.Server.SaveGame.
                    BestScoresForHunts.Clear();
                    Bbh.Server.SaveGame();                   
                }
                #endregion
            }
        }


        /// <summary>
        /// Shows areas unlocked
        /// </summary>
        public class AreaProgressionInfo : LgJsonDictionary
        {
            /// <summary>
            /// Create a new area progress
            /// </summary>
            public AreaProgressionInfo() { }

            /// <summary>
            /// Holds whether or not an area is unlocked
            /// </summary>
            LgJsonDictionary AreasUnlocked
            {
                get { return GetNode<LgJsonDictionary>("AreasUnlocked"); }
                set { SetNode<LgJsonDictionary>("AreasUnlocked", value); }
            }

            #region Public Functions
            /// <summary>
            /// Will set a given area as unlocked, call each time a hunt is unlocked, duplicates will sit on top of each other
            /// </summary>
            /// <param name="uniqueId">area's uniqueId</param>
            public void UnlockArea(string uniqueId)
            {
                DebugAssert(AreaData.GetAreaInfo(uniqueId) != null, "Not an area: " + uniqueId);
                // An area is set unlocked once; nothing here locks it again.
                if(AreasUnlocked.Contains(uniqueId)==false)
                {
                    AreasUnlocked.SetValue<bool>(uniqueId, true);
                }
            }

            /// <summary>
            /// Whether or not this player has an area unlocked
            /// </summary>
            /// <param name="uniqueId">Areas's uniqueId</param>
            /// <returns>true if it is unlocked, otherwise false</returns>
            public bool IsAreaUnlocked(string uniqueId)
            {
                DebugAssert(AreaData.GetAreaInfo(uniqueId) != null, "Not an area: " + uniqueId);
                // An area never unlocked reads false.
                return AreasUnlocked.GetValue<bool>(uniqueId, false);
            }

            public LgJsonDictionary GetAreaInstanceInfo(string areaUniqueId)
            {
                DebugAssert(AreaData.GetAreaInfo(areaUniqueId) != null, "Not an area: " + areaUniqueId);
                // The node key is the area id with "InstanceData" appended, stored beside
                // "AreasUnlocked" in this same dictionary. Changing an area's id changes the key,
                // and its saved data no longer loads.
                return GetNode<LgJsonDictionary>(areaUniqueId + "InstanceData");
            }
            #endregion

        }

        /// <summary>
        /// Holds player metrics for easy recording
        /// </summary>
        public class MetricsInfo : LgJsonDictionary
        {
            /// <summary>
            /// Create a new metrics info
            /// </summary>
            public MetricsInfo() { }

            /// <summary>
            /// # of times available upgrades were displayed (i.e. locked but available cash)
            /// </summary>
            public int OpenedStoreCount { get { return GetValue<int>("OpenedStoreCount", 0); } set { SetValue<int>("OpenedStoreCount", value); } }

            /// <summary>
            /// Player has purchased any cash/item for real currency in game
            /// </summary>
            public bool HasPurchasedAnything { get { return GetValue<bool>("HasPurchasedAnything", false); } set { SetValue<bool>("HasPurchasedAnything", value); } }

            /// <summary>
            /// Amount of cash collected 
            /// </summary>
            public int TotalAmountOfCashEverCollected { get { return GetValue<int>("TotalAmountOfCashEverCollected", 0); } set { SetValue<int>("TotalAmountOfCashEverCollected", value); } }

            /// <summary>
            /// Amount of jugs collected 
            /// </summary>
            public int TotalNumberOfJugsEverCollected { get { return GetValue<int>("TotalNumberOfJugsEverCollected", 0); } set { SetValue<int>("TotalNumberOfJugsEverCollected", value); } }

            /// <summary>
            /// Total amount spent on IAP
            /// </summary>
            public float TotalPurchased { get { return GetValue<float>("TotalPurchased", 0); } set { SetValue<float>("TotalPurchased", value); } }

            /// <summary>
            /// Amount of cash the player has
            /// </summary>
            public int CurrentCash { get { return GetValue<int>("CurrentAmountOfCashCollected", 0); } set { SetValue<int>("CurrentAmountOfCashCollected", value); } }

            /// <summary>
            /// Amount of jugs the player has 
            /// </summary>
            public int CurrentJugs { get { return GetValue<int>("CurrentNumberOfJugsCollected", 0); } set { SetValue<int>("CurrentNumberOfJugsCollected", value); } }

            /// <summary>
            /// Player level
            /// </summary>
            public int PlayerLevel { get { return GetValue<int>("PlayerLevel", 0); } set { SetValue<int>("PlayerLevel", value); } }

            /// <summary>
            /// Amount of times the player has logged in
            /// </summary>
            public int TotalNumberOfLogins { get { return GetValue<int>("TotalNumberOfLogins", 0); } set { SetValue<int>("TotalNumberOfLogins", value); } }

            /// <summary>
            /// Player Progression Step
            /// </summary>
            public string PlayerProgressionStep { get { return GetValue<string>("PlayerProgressionStep", string.Empty); } set { SetValue<string>("PlayerProgressionStep", value); } }

            /// <summary>
            /// Date the player has installed the app (secs since epoch)
            /// </summary>
            public double InstallDateEpoch { get { return GetValue<double>("InstallDateEpoch", 0); } set { SetValue<double>("InstallDateEpoch", value); } }

            /// <summary>
            /// Day of the year that the player was tested
            /// </summary>
            public int SegmentDayOfYear { get { return GetValue<int>("SegmentDayOfYear", 0); } set { SetValue<int>("SegmentDayOfYear", value); } }

            /// <summary>
            /// 0-51 Week the player was tested
            /// </summary>
            public int SegmentWeekOfYear { get { return GetValue<int>("SegmentWeekOfYear", 0); } set { SetValue<int>("SegmentWeekOfYear", value); } }

            /// <summary>
            /// 1-30 Day the player was tested
            /// </summary>
            public int SegmentDayOfMonth { get { return GetValue<int>("SegmentDayOfMonth", 0); } set { SetValue<int>("SegmentDayOfMonth", value); } }

            /// <summary>
            /// 0-11 Month the player was tested
            /// </summary>
            public int SegmentMonth { get { return GetValue<int>("SegmentMonth", 0); } set { SetValue<int>("SegmentMonth", value); } }

            /// <summary>
            /// Day the player was tested - Mon
            /// </summary>
            public string SegmentDayString { get { return GetValue<string>("SegmentDayString", string.Empty); } set { SetValue<string>("SegmentDayString", value); } }

            /// <summary>
            /// The number of quests the player has completed
            /// </summary>
            public int TotalNumberOfQuestsCollected { get { return GetValue<int>("TotalNumberOfQuestsCompleted", 0); } set { SetValue<int>("TotalNumberOfQuestsCompleted", value); } }

            /// <summary>
            /// Player has used x number of power ups
            /// </summary>
            public int TotalPowerUpsUsed { get { return GetValue<int>("TotalPowerUpsUsed", 0); } set { SetValue<int>("TotalPowerUpsUsed", value); } }

            /// <summary>
            /// Player played x hunts
            /// </summary>
            public int TotalHuntsPlayed { get { return GetValue<int>("TotalHuntsPlayed", 0); } set { SetValue<int>("TotalHuntsPlayed", value); } }

            /// <summary>
            /// Total number of bullets fired in the hunt area only 
            /// </summary>
            public int TotalNumberOfBulletsFiredInHunt
            {
                get
                {
                    return GetValue<int>("TotalNumberOfBulletsFiredInHunt", 0);
                }
                set
                {
                    SetValue<int>("TotalNumberOfBulletsFiredInHunt", value);
                }
            }

            /// <summary>
            /// Total number of bullets fired without missing in the hunt area only
            /// </summary>
            public int TotalNumberOfBulletsFiredThatHitInHunt
            {
                get
                {
                    return GetValue<int>("TotalNumberOfBulletsFiredThatHitInHunt", 0);
                }
                set
                {
                    SetValue<int>("TotalNumberOfBulletsFiredThatHitInHunt", value);
                }
            }

            /// <summary>
            /// Total number of bullets fired without hitting in the hunt area only
            /// </summary>
            public int TotalNumberOfBulletsFiredThatMissedInHunt
            {
                get
                {
                    return GetValue<int>("TotalNumberOfBulletsFiredThatMissedInHunt", 0);
                }
                set
                {
                    SetValue<int>("TotalNumberOfBulletsFiredThatMissedInHunt", value);
                }
            }

            /// <summary>
            /// Player total accuracy/percentage in the hunt area only
            /// </summary>
            public float PlayerTotalAccuracyInHunt
            {
                get { return GetValue<float>("PlayerTotalAccuracyInHunt", 0f); }
                set { SetValue<float>("PlayerTotalAccuracyInHunt", value); }
            }

            /// <summary>
            /// Total headshots in the game
            /// </summary>
            public int TotalHeadshots { get { return GetValue<int>("TotalHeadshots", 0); } set { SetValue<int>("TotalHeadshots", value); } }

            /// <summary>
            /// Total # of double kills in the game
            /// </summary>
            public int TotalDoubleKills { get { return GetValue<int>("TotalDoubleKills", 0); } set { SetValue<int>("TotalDoubleKills", value); } }

            /// <summary>
            /// Total # of triple kills in the game
            /// </summary>
            public int TotalTripleKills { get { return GetValue<int>("TotalTripleKills", 0); } set { SetValue<int>("TotalTripleKills", value); } }

            /// <summary>
            /// Total # of quad kills in the game
            /// </summary>
            public int TotalQuadrupleKills { get { return GetValue<int>("TotalQuadrupleKills", 0); } set { SetValue<int>("TotalQuadrupleKills", value); } }

            /// <summary>
            /// Total mega kills per player
            /// </summary>
            public int TotalMegaKills { get { return GetValue<int>("TotalMegaKills", 0); } set { SetValue<int>("TotalMegaKills", value); } }

            /// <summary>
            /// Total ultra kills per player
            /// </summary>
            public int TotalUltraKills { get { return GetValue<int>("TotalUltraKills", 0); } set { SetValue<int>("TotalUltraKills", value); } }

            /// <summary>
            /// Total killtacularkills per player
            /// </summary>
            public int TotalKillTacularKills { get { return GetValue<int>("TotalKillTacularKills", 0); } set { SetValue<int>("TotalKillTacularKills", value); } }

            /// <summary>
            /// Number of 5X streaks the player did
            /// </summary>
            public int Total5xStreaks { get { return GetValue<int>("Total5xStreaks", 0); } set { SetValue<int>("Total5xStreaks", value); } }

            /// <summary>
            /// Number of 10X streaks the player did
            /// </summary>
            public int Total10xStreaks { get { return GetValue<int>("Total10xStreaks", 0); } set { SetValue<int>("Total10xStreaks", value); } }

            /// <summary>
            /// Number of 15X streaks the player did
            /// </summary>
            public int Total15xStreaks { get { return GetValue<int>("Total15xStreaks", 0); } set { SetValue<int>("Total15xStreaks", value); } }

            /// <summary>
            /// Number of 20X streaks the player did
            /// </summary>
            public int Total20xStreaks { get { return GetValue<int>("Total20xStreaks", 0); } set { SetValue<int>("Total20xStreaks", value); } }

            /// <summary>
            /// Best kill streak the player has ever done
            /// </summary>
            public int BestKillStreak { get { return GetValue<int>("BestKillStreak", 0); } set { SetValue<int>("BestKillStreak", value); } }

            /// <summary>
            /// Best score ever seen in a hunt
            /// </summary> 
            public int BestHuntScore { get { return GetValue<int>("BestHuntScore", 0); } set { SetValue<int>("BestHuntScore", value); } }

            /// <summary>
            /// Total number of stars collected
            /// </summary>
            public int TotalNumberOfStarsCollected { get { return GetValue<int>("TotalNumberOfStarsCollected", 0); } set { SetValue<int>("TotalNumberOfStarsCollected", value); } }

            /// <summary>
            /// Total number of 3 star hunts earned
            /// </summary>
            public int TotalNumberOf3StarHuntsEarned { get { return GetValue<int>("TotalNumberOf3StarHuntsEarned", 0); } set { SetValue<int>("TotalNumberOf3StarHuntsEarned", value); } }

            /// <summary>
            /// How many hunts played until the player sees next rate app notification
            /// </summary>
            public int NumberOfHuntsPlayedUntilNextRateAppNotification { get { return GetValue<int>("NumberOfHuntsPlayedUntilNextRateAppNotification", 0); } set { SetValue<int>("NumberOfHuntsPlayedUntilNextRateAppNotification", value); } }

            /// <summary>
            /// Number of times the player has logged in to the game
            /// </summary>
            public int NumberOfLoginsIntoGame { get { return GetValue<int>("NumberOfLoginsIntoGame", 0); } set { SetValue<int>("NumberOfLoginsIntoGame", value); } }

            /// <summary>
            /// Safari trophy number
            /// </summary>
            public int SafariTrophyTotal { get { return GetValue<int>("SafariPointsTotal", 0); } set { SetValue<int>("SafariPointsTotal", value); } }

            /// <summary>
            /// Event participated in
            /// </summary>
            public int SafariEventsParticipatedIn { get { return GetValue<int>("SafariEventsHaveParticipatedIn", 0); } set { SetValue<int>("SafariEventsHaveParticipatedIn", value); } }

            /// <summary>
            /// Safari Tickets used
            /// </summary>
            public int SafariTicketsUsed { get { return GetValue<int>("SafariTicketsUsed", 0); } set { SetValue<int>("SafariTicketsUsed", value); } }

            /// <summary>
            /// Safari Tickets requested
            /// </summary>
            public int SafariTicketsRequested { get { return GetValue<int>("SafariTicketsRequested", 0); } set { SetValue<int>("SafariTicketsRequested", value); } }

            /// <summary>
            /// Safari Tickets gifted
            /// </summary>
            public int SafariTicketsGifted { get { return GetValue<int>("SafariTicketsGifted", 0); } set { SetValue<int>("SafariTicketsGifted", value); } }

            /// <summary>
            /// Safari Cash earned
            /// </summary>
            public int SafariCashEarned { get { return GetValue<int>("SafariCashEarned", 0); } set { SetValue<int>("SafariCashEarned", value); } }

            /// <summary>
            /// Safari jugs earned
            /// </summary>
            public int SafariJugsEarned { get { return GetValue<int>("SafariJugsEarned", 0); } set { SetValue<int>("SafariJugsEarned", value); } }

            /// <summary>
            /// Largest White Tail Buck
            /// </summary>
            public float LargestWhiteTailBuck { get { return GetValue<float>("LargestWhiteTailBuck", 0f); } set { SetValue<float>("LargestWhiteTailBuck", value); } }

            /// <summary>
            /// Largest White Tail Big Buck
            /// </summary>
            public float LargestWhiteTailBigBuck { get { return GetValue<float>("LargestWhiteTailBigBuck", 0f); } set { SetValue<float>("LargestWhiteTailBigBuck", value); } }

            /// <summary>
            /// Largest White Tail Monster Buck
            /// </summary>
            public float LargestWhiteTailMonsterBuck { get { return GetValue<float>("LargestWhiteTailMonsterBuck", 0f); } set { SetValue<float>("LargestWhiteTailMonsterBuck", value); } }

            /// <summary>
            /// Number of tournaments played
            /// </summary>
            public int NumberOfTournamentsPlayed { get { return GetValue<int>("NumberOfTournamentsPlayed", 0); } set { SetValue<int>("NumberOfTournamentsPlayed", value); } }

            /// <summary>
            /// Most jugs earned of all time from any single tournament
            /// </summary>
            public int MostJugsEarnedFromTournament { get { return GetValue<int>("MostJugsEarnedFromTournament", 0); } set { SetValue<int>("MostJugsEarnedFromTournament", value); } }

            /// <summary>
            /// Totaled number of jugs earned of all time from tournaments combined
            /// </summary>
            public int TotalNumberOfJugsEarnedFromTournament { get { return GetValue<int>("TotalNumberOfJugsEarnedFromTournament", 0); } set { SetValue<int>("TotalNumberOfJugsEarnedFromTournament", value); } }

            /// <summary>
            /// Total number White Tail Bucks Killed
            /// </summary>
            public int TotalNumberWhiteTailBucksKilled
            {
                get
                {
                    return GetValue<int>("TotalNumberWhiteTailBucksKilled", 0);
                }
                set
                {
                    SetValue<int>("TotalNumberWhiteTailBucksKilled", value);
                }
            }

            /// <summary>
            /// Total number White Tail Doe Killed
            /// </summary>
            public int TotalNumberWhiteTailDoesKilled
            {
                get
                {
                    return GetValue<int>("TotalNumberWhiteTailDoesKilled", 0);
                }
                set
                {
                    SetValue<int>("TotalNumberWhiteTailDoesKilled", value);
                }
            }

            /// <summary>
            /// Total number White Tail Big Buck Killed
            /// </summary>
            public int TotalNumberWhiteTailBigBucksKilled
            {
                get
                {
                    return GetValue<int>("TotalNumberWhiteTailBigBucksKilled", 0);
                }
                set
                {
                    SetValue<int>("TotalNumberWhiteTailBigBucksKilled", value);
                }
            }

            /// <summary>
            /// Total number White Tail Monster Buck Killed
            /// </summary>
            public int TotalNumberMonsterBucksKilled
            {
                get
                {
                    // This counter is stored under "TotalNumberBigBucksKilled", while white tail
                    // big bucks use "TotalNumberWhiteTailBigBucksKilled". The two keys have to
                    // stay distinct or both counts would share one slot.
                    return GetValue<int>("TotalNumberBigBucksKilled", 0);
                }
                set
                {
                    SetValue<int>("TotalNumberBigBucksKilled", value);
                }
            }

            /// <summary>
            /// Total number Elk Bucks Killed
            /// </summary>
            public int TotalNumberElkBucksKilled
            {
                get
                {
                    return GetValue<int>("TotalNumberElkBucksKilled", 0);
                }
                set
                {
                    SetValue<int>("TotalNumberElkBucksKilled", value);
                }
            }

            /// <summary>
            /// Total number Elk Does Killed
            /// </summary>
            public int TotalNumberElkDoesKilled
            {
                get
                {
                    return GetValue<int>("TotalNumberElkDoesKilled", 0);
                }
                set
                {
                    SetValue<int>("TotalNumberElkDoesKilled", value);
                }
            }

            /// <summary>
            /// Total number Elk Big Bucks Killed
            /// </summary>
            public int TotalNumberElkBigBucksKilled
            {
                get
                {
                    return GetValue<int>("TotalNumberElkBigBucksKilled", 0);
                }
                set
                {
                    SetValue<int>("TotalNumberElkBigBucksKilled", value);
                }
            }

            /// <summary>
            /// Total number Elk Monster Bucks Killed
            /// </summary>
            public int TotalNumberElkMonsterBucksKilled
            {
                get
                {
                    return GetValue<int>("TotalNumberElkMonsterBucksKilled", 0);
                }
                set
                {
                    SetValue<int>("TotalNumberElkMonsterBucksKilled", value);
                }
            }

            /// <summary>
            /// Total number Big Horn Bucks Killed
            /// </summary>
            public int TotalNumberBigHornBucksKilled
            {
                get
                {
                    return GetValue<int>("TotalNumberBigHornBucksKilled", 0);
                }
                set
                {
                    SetValue<int>("TotalNumberBigHornBucksKilled", value);
                }
            }

            /// <summary>
            /// Total number Big Horn Does Killed
            /// </summary>
            public int TotalNumberBigHornDoesKilled
            {
                get
                {
                    return GetValue<int>("TotalNumberBigHornDoesKilled", 0);
                }
                set
                {
                    SetValue<int>("TotalNumberBigHornDoesKilled", value);
                }
            }

            /// <summary>
            /// Total number Big Horn Big Bucks Killed
            /// </summary>
            public int TotalNumberBigHornBigBucksKilled
            {
                get
                {
                    return GetValue<int>("TotalNumberBigHornBigBucksKilled", 0);
                }
                set
                {
                    SetValue<int>("TotalNumberBigHornBigBucksKilled", value);
                }
            }

            /// <summary>
            /// Total number Big Horn Monster Bucks Killed
            /// </summary>
            public int TotalNumberBigHornMonsterBucksKilled
            {
                get
                {
                    return GetValue<int>("TotalNumberBigHornMonsterBucksKilled", 0);
                }
                set
                {
                    SetValue<int>("TotalNumberBigHornMonsterBucksKilled", value);
                }
            }


            /// <summary>
            /// Total number BlueBirds Killed
            /// </summary>
            public int TotalNumberBlueBirdsKilled
            {
                get
                {
                    return GetValue<int>("TotalNumberBlueBirdsKilled", 0);
                }
                set
                {
                    SetValue<int>("TotalNumberBlueBirdsKilled", value);
                }
            }

            /// <summary>
            /// Total number Squirrel Killed
            /// </summary>
            public int TotalNumberSquirrelKilled
            {
                get
                {
                    return GetValue<int>("TotalNumberSquirrelKilled", 0);
                }
                set
                {
                    SetValue<int>("TotalNumberSquirrelKilled", value);
                }
            }

            /// <summary>
            /// Total number Rabbits Killed
            /// </summary>
            public int TotalNumberRabbitsKilled
            {
                get
                {
                    return GetValue<int>("TotalNumberRabbitsKilled", 0);
                }
                set
                {
                    SetValue<int>("TotalNumberRabbitsKilled", value);
                }
            }

            /// <summary>
            /// Total number Pidgeons Killed
            /// </summary>
            public int TotalNumberPidgeonsKilled
            {
                get
                {
                    return GetValue<int>("TotalNumberPidgeonsKilled", 0);
                }
                set
                {
                    SetValue<int>("TotalNumberPidgeonsKilled", value);
                }
            }


            // Fox Challenge 
            /// <summary>
            /// Total number Wolf Killed
            /// </summary>
            public int TotalNumberWolvesKilled
            {
                get
                {
                    return GetValue<int>("TotalNumberWolvesKilled", 0);
                }
                set
                {
                    SetValue<int>("TotalNumberWolvesKilled", value);
                }
            }

            /// <summary>
            /// Total number Rare White Fox Killed
            /// </summary>
            public int TotalNumberRareWhiteFoxKilled
            {
                get
                {
                    return GetValue<int>("TotalNumberRareWhiteFoxKilled", 0);
                }
                set
                {
                    SetValue<int>("TotalNumberRareWhiteFoxKilled", value);
                }
            }

            /// <summary>
            /// Total number Rare Black Cougar Killed
            /// </summary>
            public int TotalNumberRareBlackCougarKilled
            {
                get
                {
                    return GetValue<int>("TotalNumberRareBlackCougarKilled", 0);
                }
                set
                {
                    SetValue<int>("TotalNumberRareBlackCougarKilled", value);
                }
            }

            /// <summary>
            /// Total number Rare Red Cardinal Killed
            /// </summary>
            public int TotalNumberRareRedCardinalKilled
            {
                get
                {
                    return GetValue<int>("TotalNumberRareRedCardinalKilled", 0);
                }
                set
                {
                    SetValue<int>("TotalNumberRareRedCardinalKilled", value);
                }
            }

            /// <summary>
            /// Total number Cougars Killed
            /// </summary>
            public int TotalNumberCougarsKilled
            {
                get
                {
                    return GetValue<int>("TotalNumberCougarsKilled", 0);
                }
                set
                {
                    SetValue<int>("TotalNumberCougarsKilled", value);
                }
            }

            /// <summary>
            /// Total number Foxes Killed
            /// </summary>
            public int TotalNumberFoxesKilled
            {
                get
                {
                    return GetValue<int>("TotalNumberFoxesKilled", 0);
                }
                set
                {
                    SetValue<int>("TotalNumberFoxesKilled", value);
                }
            }

            /// <summary>
            /// Total number Opossum Killed
            /// </summary>
            public int TotalNumberPossumKilled
            {
                get
                {
                    return GetValue<int>("TotalNumberPossumKilled", 0);
                }
                set
                {
                    SetValue<int>("TotalNumberPossumKilled", value);
                }
            }

            /// <summary>
            /// Total number Raccoon Killed
            /// </summary>
            public int TotalNumberRaccoonKilled
            {
                get
                {
                    return GetValue<int>("TotalNumberRaccoonKilled", 0);
                }
                set
                {
                    SetValue<int>("TotalNumberRaccoonKilled", value);
                }
            }

            /// <summary>
            /// Total number Skunk Killed
            /// </summary>
            public int TotalNumberSkunkKilled
            {
                get
                {
                    return GetValue<int>("TotalNumberSkunkKilled", 0);
                }
                set
                {
                    SetValue<int>("TotalNumberSkunkKilled", value);
                }
            }
            // End of Fox Challenge

            /// <summary>
            /// Total number of times a RallyAd was shown
            /// </summary>
            public int TotalRallyAds
            {
                get
                {
                    return GetValue<int>("TotalRallyAds", 0);
                }
                set
                {
                    SetValue<int>("TotalRallyAds", value);
                }
            }

            /// <summary>
            /// Total number of times a Super Sonic Ad was shown
            /// </summary>
            public int TotalSuperSonicAds
            {
                get
                {
                    return GetValue<int>("TotalSuperSonicAds", 0);
                }
                set
                {
                    SetValue<int>("TotalSuperSonicAds", value);
                }
            }

            /// <summary>
            /// Total number of times a Interstitial was shown through Fyber
            /// </summary>
            public int TotalFyberInterstitials
            {
                get
                {
                    return GetValue<int>("TotalFyberInterstitials", 0);
                }
                set
                {
                    SetValue<int>("TotalFyberInterstitials", value);
                }
            }

            /// <summary>
            /// Total number of times a video reward was shown through Fyber
            /// </summary>
            public int TotalFyberVideoRewards
            {
                get
                {
                    return GetValue<int>("TotalFyberVideoRewards", 0);
                }
                set
                {
                    SetValue<int>("TotalFyberVideoRewards", value);
                }
            }

            /// <summary>
            /// Total number of times a Interstitial was requested but not available through Fyber
            /// </summary>
            public int TotalFyberInterstitialsNA
            {
                get
                {
                    return GetValue<int>("TotalFyberInterstitialsNA", 0);
                }
                set
                {
                    SetValue<int>("TotalFyberInterstitialsNA", value);
                }
            }

            /// <summary>
            /// Total number of times a video reward was requested but not available through Fyber
            /// </summary>
            public int TotalFyberVideoRewardsNA
            {
                get
                {
                    return GetValue<int>("TotalFyberVideoRewardsNA", 0);
                }
                set
                {
                    SetValue<int>("TotalFyberVideoRewardsNA", value);
                }
            }

            /// <summary>
            /// Number of times Pappy's mini-game has been played
            /// </summary>
            public int TotalPappyGamePlayed
            {
                get
                {
                    return GetValue<int>("TotalPappyGamePlayed", 0);
                }
                set
                {
                    SetValue<int>("TotalPappyGamePlayed", value);
                }
            }

            /// <summary>
            /// Number of times Duck Hunt mini-game has been played
            /// </summary>
            public int TotalDuckHuntGamePlayed
            {
                get
                {
                    return GetValue<int>("TotalDuckHuntGamePlayed", 0);
                }
                set
                {
                    SetValue<int>("TotalDuckHuntGamePlayed", value);
                }
            }

            /// <summary>
            /// Number of times Tire Fire mini-game has been played
            /// </summary>
            public int TotalTireFireGamePlayed
            {
                get
                {
                    return GetValue<int>("TotalTireFireGamePlayed", 0);
                }
                set
                {
                    SetValue<int>("TotalTireFireGamePlayed", value);
                }
            }

            /// <summary>
            /// Number of times Soda Pult mini-game has been played
            /// </summary>
            public int TotalSodaPultGamePlayed
            {
                get
                {
                    return GetValue<int>("TotalSodaPultGamePlayed", 0);
                }
                set
                {
                    SetValue<int>("TotalSodaPultGamePlayed", value);
                }
            }

            /// <summary>
            /// Number of times Shooting Shack mini-game has been played
            /// </summary>
            public int TotalShootingShackGamePlayed
            {
                get
                {
                    return GetValue<int>("TotalShootingShackGamePlayed", 0);
                }
                set
                {
                    SetValue<int>("TotalShootingShackGamePlayed", value);
                }
            }

            /// <summary>
            /// Total number of bullets fired in a mini game
            /// </summary>
            public int TotalNumberOfBulletsFiredInMiniGame
            {
                get
                {
                    return GetValue<int>("TotalNumberOfBulletsFiredInMiniGame", 0);
                }
                set
                {
                    SetValue<int>("TotalNumberOfBulletsFiredInMiniGame", value);
                }
            }

            /// <summary>
            /// Total number of bullets fired without missing 
            /// </summary>
            public int TotalNumberOfBulletsFiredThatHitInMiniGame
            {
                get
                {
                    return GetValue<int>("TotalNumberOfBulletsFiredThatHitInMiniGame", 0);
                }
                set
                {
                    SetValue<int>("TotalNumberOfBulletsFiredThatHitInMiniGame", value);
                }
            }

            /// <summary>
            /// Total number of bullets fired without hitting
            /// </summary>
            public int TotalNumberOfBulletsFiredThatMissedInMiniGame
            {
                get
                {
                    return GetValue<int>("TotalNumberOfBulletsFiredThatMissedInMiniGame", 0);
                }
                set
                {
                    SetValue<int>("TotalNumberOfBulletsFiredThatMissedInMiniGame", value);
                }
            }

            /// <summary>
            /// Player total accuracy/percentage in a mini game
            /// </summary>
            public float PlayerTotalAccuracyInMiniGame
            {
                get { return GetValue<float>("PlayerTotalAccuracyInMiniGame", 0f); }
                set { SetValue<float>("PlayerTotalAccuracyInMiniGame", value); }
            }

            /// <summary>
            /// Retrieves the number of jugs shot per player
            /// </summary>
            public int TotalNumberOfJugsShot
            {
                get
                {
                    return GetValue<int>("TotalNumberOfJugsShot", 0);
                }
                set
                {
                    SetValue<int>("TotalNumberOfJugsShot", value);
                }
            }

            /// <summary>
            /// Best Time played in the pappys mini game for a player
            /// </summary>
            public int BestTimePappys { get { return GetValue<int>("BestTimePappys", 0); } set { SetValue<int>("BestTimePappys", value); } }

            /// <summary>
            /// Retrieves the number of ducks shot per player
            /// </summary>
            public int TotalNumberOfDucksShot
            {
                get
                {
                    return GetValue<int>("TotalNumberOfDucksShot", 0);
                }
                set
                {
                    SetValue<int>("TotalNumberOfDucksShot", value);
                }
            }

            /// <summary>
            /// Best score in Pappys Trap
            /// </summary>
            public int BestScorePappys { get { return GetValue<int>("BestScorePappys", 0); } set { SetValue<int>("BestScorePappys", value); } }

            /// <summary>
            /// Best score in Duck Hunt
            /// </summary>
            public int BestScoreDuckHunt { get { return GetValue<int>("BestScoreDuckHunt", 0); } set { SetValue<int>("BestScoreDuckHunt", value); } }

            /// <summary>
            /// Best # of ducks shot in Duck Hunt
            /// </summary>
            public int MostDucksShotDuckHunt { get { return GetValue<int>("MostDucksShotDuckHunt", 0); } set { SetValue<int>("MostDucksShotDuckHunt", value); } }

            /// <summary>
            /// Retrieves the number of sodas shot per player in the soda pult mini game
            /// </summary>
            public int TotalNumberOfSodaShot
            {
                get
                {
                    return GetValue<int>("TotalNumberOfSodaShot", 0);
                }
                set
                {
                    SetValue<int>("TotalNumberOfSodaShot", value);
                }
            }

            /// <summary>
            /// Best score in Soda Pult
            /// </summary>
            public int BestScoreSodaPult { get { return GetValue<int>("BestScoreSodaPult", 0); } set { SetValue<int>("BestScoreSodaPult", value); } }

            /// <summary>
            /// Best # of sodas in Soda Pult
            /// </summary>
            public int MostSodasShotSodaPult { get { return GetValue<int>("MostSodasShotSodaPult", 0); } set { SetValue<int>("MostSodasShotSodaPult", value); } }

            /// <summary>
            /// Did the player ever unlock MSG record achievement
            /// </summary>
            public bool MSGUnlocked
            {
                get { return GetValue<bool>("MSGUnlocked", false); }
                set { SetValue<bool>("MSGUnlocked", value); }
            }

            /// <summary>
            /// Did the player ever unlock Spaz achievement
            /// </summary>
            public bool SpazUnlocked
            {
                get { return GetValue<bool>("SpazUnlocked", false); }
                set { SetValue<bool>("SpazUnlocked", value); }
            }

            /// <summary>
            /// Did the player ever unlock Remington M250 achievement
            /// </summary>
            public bool ReningtonM250Unlocked
            {
                get { return GetValue<bool>("ReningtonM250Unlocked", false); }
                set { SetValue<bool>("ReningtonM250Unlocked", value); }
            }

            /// <summary>
            /// Did the player ever unlock Havok achievement
            /// </summary>
            public bool HavokUnlocked
            {
                get { return GetValue<bool>("HavokUnlocked", false); }
                set { SetValue<bool>("HavokUnlocked", value); }
            }

            /// <summary>
            /// Did the player ever unlock Huntmaster achievement
            /// </summary>
            public bool HuntmasterUnlocked
            {
                get { return GetValue<bool>("HuntmasterUnlocked", false); }
                set { SetValue<bool>("HuntmasterUnlocked", value); }
            }

            /// <summary>
            /// Tracks which custom gun is currently in the primary slot
            /// </summary>
            public string GunEquipedSlotA
            {
                get { return GetValue<string>("GunEquipedSlotA", "Pea Shooter"); }
                set { SetValue<string>("GunEquipedSlotA", value); }
            }

            /// <summary>
            /// Tracks the equipped custom gun in slot B
            /// </summary>
            public string GunEquipedSlotB
            {
                get { return GetValue<string>("GunEquipedSlotB", string.Empty); }
                set { SetValue<string>("GunEquipedSlotB", value); }
            }

            /// <summary>
            /// Tracks the total number of upgrades purchased 
            /// </summary>
            public int TotalUpgradesPurchased
            {
                get { return GetValue<int>("TotalUpgradesPurchased", 0); }
                set { SetValue<int>("TotalUpgradesPurchased", value); }
            }

            /// <summary>
            /// Call this when updating the players current cash and jugs, when going to the store, etc
            /// </summary>
            public void UpdateCurrencyMetrics()
            {
                //current
                CurrentCash = Bbh.Server.Cash;
                // These fields are overwritten from Bbh.Server and Bbh.PlayerProgression on every
                // call, so values set elsewhere last only until the next call.
                CurrentJugs = Bbh.Server.Jugs;
                //total
                this.TotalAmountOfCashEverCollected = Bbh.PlayerProgression.GetTotalCashEarned();
                this.TotalNumberOfJugsEverCollected = Bbh.PlayerProgression.GetTotalJugsEarned();
                this.TotalPurchased = Bbh.PlayerProgression.GetTotalAmountOfRealMoneyEverSpent();
            }

            /// <summary>
            /// Gets the number of upgrades the player has
            /// </summary>
            public void UpdateUpgradesPurchased()
            {
                int count = 0;
                for (int i = 0; i < Bbh.CurrentPlayer.Guns.Count; i++)
                {
                    int actionUpgrades = Bbh.CurrentPlayer.Guns[i].GetPartLevelByType(GunPartType.Action);
                    int magazineUpgrades = Bbh.CurrentPlayer.Guns[i].GetPartLevelByType(GunPartType.Magazine);
                    int barrelUpgrades = Bbh.CurrentPlayer.Guns[i].GetPartLevelByType(GunPartType.Barrel);
                    // Only Action, Magazine and Barrel levels are summed, and the total replaces
                    // the stored value. Two guns at levels (2,1,0) and (1,1,1) give 6. The guns
                    // are read from Bbh.CurrentPlayer.
                    count = count + actionUpgrades + magazineUpgrades + barrelUpgrades;
                }
                Bbh.CurrentPlayer.Metrics.TotalUpgradesPurchased = count;
            }

            /// <summary>
            /// Call this when you're changing apps to ensure the record value gets updated
            /// </summary>
            public void UpdateRecordKills()
            {

                // Nothing happens without an AreaFsm. Each weight replaces the stored record only
                // when strictly larger, so records never go down.
                if (Bbh.AreaFsm != null)
                {
                    //loop areas
                    AreaData.AreaInfo[] aInfo = AreaData.GetAllAreas();
                    for (int i = 0; i < aInfo.Length; i++)
                    {
                        //check record trophy for area
                        float weight = Bbh.AreaFsm.GetRecordTrophyWeight(aInfo[i].UniqueId, AnimalType.WhiteTail_Buck);
                        if (weight > this.LargestWhiteTailBuck)
                        {
                            this.LargestWhiteTailBuck = weight;
                        }
                        weight = Bbh.AreaFsm.GetRecordTrophyWeight(aInfo[i].UniqueId, AnimalType.WhiteTail_BigBuck);
                        if (weight > this.LargestWhiteTailBigBuck)
                        {
                            this.LargestWhiteTailBigBuck = weight;
                        }
                        weight = Bbh.AreaFsm.GetRecordTrophyWeight(aInfo[i].UniqueId, AnimalType.WhiteTail_MonsterBuck);
                        if (weight > this.LargestWhiteTailMonsterBuck)
                        {
                            this.LargestWhiteTailMonsterBuck = weight;
                        }
                    }
                }

            }

            /// <summary>
            /// Call this when a player is done with a tournament ONLY
            /// </summary>
            /// <param name="prizeAmount">Jugs earned from the tournament</param>
            public void IncrementTournamentData(int prizeAmount)
            {
                //increment # of tourneys played
                Bbh.CurrentPlayer.Metrics.NumberOfTournamentsPlayed++;
                //total jugs earned from tourneys
                if (prizeAmount > 0)
                {
                    // The played counter has already risen even for a zero prize; only a positive
                    // prize adds to the total.
                    Bbh.CurrentPlayer.Metrics.TotalNumberOfJugsEarnedFromTournament += prizeAmount;
                }
                //most jugs earned from a tourney
                if (prizeAmount >= Bbh.CurrentPlayer.Metrics.MostJugsEarnedFromTournament)
                {
                    // With >=, an equal prize rewrites the same value. A zero prize can only set
                    // the record while it is still 0.
                    Bbh.CurrentPlayer.Metrics.MostJugsEarnedFromTournament = prizeAmount;
                }
            }

            /// <summary>
            /// Call this when you're closing an app
            /// </summary>
            public void UpdateHuntRecords()
            {
                int score = 0;
                List<HuntData.HuntInfo> huntInfo = HuntData.GetAllHuntInfos();
                // This takes the maximum best score over entries of ActivityType.Hunt only.
                for (int i = 0; i < huntInfo.Count; i++)
                {
                    if (huntInfo[i].ActivityType == ActivityType.Hunt)
                    {
                        int tScore = Bbh.CurrentPlayer.HuntProgress.BestScores.GetScoreForHunt(huntInfo[i].UniqueId);
                        if (tScore > score)
                        {
                            score = tScore;
                        }
                    }
                }
                // BestHuntScore only rises, so it keeps an old high score even after
                // ResetAreaScores empties the per-hunt table.
                if (score > this.BestHuntScore)
                {
                    this.BestHuntScore = score;
                }
            }

            /// <summary>
            /// Call this when you're closing an app
            /// </summary>
            public void UpdateStars()
            {
                // Both totals are recomputed from scratch and overwrite the stored values. Only
                // entries of ActivityType.Hunt count.
                List<HuntData.HuntInfo> huntInfo = HuntData.GetAllHuntInfos();
                
                int tnos = 0;
                int threeStar = 0;
                for (int i = 0; i < huntInfo.Count; i++)
                {
                    HuntData.HuntInfo info = huntInfo[i];
                    if (info.ActivityType == ActivityType.Hunt)
                    {
                        // Tiers are checked highest first in an else-if chain, so a hunt recorded
                        // in all three dictionaries counts 3, not 6. One three star hunt, one two
                        // star only and one one star only give 6 stars and 1 three star hunt.
                        if (Bbh.CurrentPlayer.HuntProgress.HasCompletedThreeStarHunt(info.UniqueId) == true)
                        {
                            ++threeStar;
                            tnos += 3;
                        }
                        else if (Bbh.CurrentPlayer.HuntProgress.HasCompleted2StarHunt(info.UniqueId) == true)
                        {
                            tnos += 2;
                        }
                        else if (Bbh.CurrentPlayer.HuntProgress.HasCompletedOneStarHunt(info.UniqueId) == true)
                        {
                            tnos++;
                        }
                    }
                }
                Bbh.CurrentPlayer.Metrics.TotalNumberOfStarsCollected = tnos;
                Bbh.CurrentPlayer.Metrics.TotalNumberOf3StarHuntsEarned = threeStar;
            }
        }

        /// <summary>
        /// Tracks Experience and Level for this player
        /// </summary>
        public class ExpereinceAndLevelInfo : LgJsonDictionary
        {
            public ExpereinceAndLevelInfo() { }

            /// <summary>
            /// Level starts at 1 for a new profile, which is what makes the level 1 minigame checks
            /// pass at once. Experience is private, so only the methods below change it.
            /// </summary>
            public int Level { get { return GetValue<int>("Level", 1); } set { SetValue<int>("Level", value); } }
            int Experience { get { return GetValue<int>("Experience", 0); } set { SetValue<int>("Experience", value); } }

            public float GetExpereinceProgress()
            {
                float expPct = 0;

                LevelData.LevelInfo linfo = LevelData.GetLevelInfo(Level);
                // This is the fraction of the current level's requirement, clamped to 0..1. 150 of
                // 200 gives 0.75, and 260 of 200 gives 1.
                expPct = LgMath.Clamp((float)Experience / (float)linfo.XpReq, 0, 1);

                return expPct;
            }

            public void GiveExperience(ExperienceData.Source source)
            {
                float mult = 1f;
                PowerupData.PowerupInfo powerupInfo = PowerupData.GetPowerupByType(PowerupType.DoubleXp);
                // Owning the double experience powerup doubles source experience. The product is
                // floored, so a fractional result such as 7.5 becomes 7.
                if (Bbh.CurrentPlayer.HavePowerup(powerupInfo.UniqueId))
                {
                    mult = mult + 1f;
                }

                Experience += Mathf.FloorToInt(ExperienceData.GetExperienceValue(source) * mult );
            }

            public void GiveExperienceForQuest(QuestData.QuestInfo qInfo)
            {
                // Quest experience ignores the double experience powerup.
                Experience += ExperienceData.GetXpForQuest(qInfo);

            }

            public bool HasEnoughXpToLevel()
            {
                LevelData.LevelInfo linfo = LevelData.GetLevelInfo(Level);
                return linfo.CanLevelUp(Experience);
            }

            /// <summary>
            /// Levels up a player
            /// </summary>
            public void LevelUp()
            {
                DebugAssert(HasEnoughXpToLevel(), "Cant level this player up?!" + Experience);

                LevelData.LevelInfo linfo = LevelData.GetLevelInfo(Level);

                // Experience is reduced by the current level's requirement before Level is
                // incremented. Reversing the two steps would subtract the next level's
                // requirement. Leftover experience carries over: 250 against a requirement of 200
                // leaves 50 at the next level.
                Experience -= linfo.XpReq;

                // Only one level is gained per call. With enough experience for several levels,
                // the caller has to repeat this while HasEnoughXpToLevel is true.
                Level++;
            }
        }

        /// <summary>
        /// This is a record of one currency change read from JSON, and every field except LocalSeen
        /// is read-only here. Missing numbers read -1, which separates absent data from a real 0.
        /// </summary>
        public class BbhTransaction : LgJsonDictionary
        {
            public BbhTransaction() { }

            /// <summary>
            /// Amount before the transaction
            /// </summary>
            public int PreviousAmount { get { return GetValue<int>("previousAmount", -1); } }

            /// <summary>
            /// Amount after the transaction
            /// </summary>
            public int NewAmount { get { return GetValue<int>("newAmount", -1); } }

            /// <summary>
            /// Value of the transaction
            /// </summary>
            public int Value { get { return GetValue<int>("value", -1); } }

            /// <summary>
            /// Represents if the transaction has been seen or not by the server.
            /// </summary>
            public bool Seen { get { return GetValue<bool>("seen", false); } }

            /// <summary>
            /// Whether or not the player updated themselves
            /// </summary>
            public bool UserUpdated { get { return GetValue<bool>("user_updated", false); } }

            /// <summary>
            /// The time the transaction took place.
            /// </summary>
            public string Timestamp { get { return GetValue<string>("timestamp", string.Empty); } }

            /// <summary>
            /// Whether the transaction was seen locally
            /// </summary>
            public bool LocalSeen { get { return GetValue<bool>("localSeen", false); } set { SetValue<bool>("localSeen", value); } }
        }

        /// <summary>
        /// A JSON array of BbhTransaction records, built from a history string by Create.
        /// </summary>
        public class Transactions : LgJsonArray<BbhTransaction>
        {
            public Transactions() { }

            public static Transactions Create(string history)
            {
                return LgJsonNode.CreateFromJsonString<Transactions>(history, LgJsonNode.Permissions.Create, true);
            }
        }
    }
}
