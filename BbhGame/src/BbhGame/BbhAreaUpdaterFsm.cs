/*
 * Keeps the current player's per-area progress up to date: minigame cooldowns in Area_0001, a
 * roaming monster buck in the later areas, and pools of special animals in Area_0003 to Area_0005.
 * BbhAreaUpdaterFsm starts in InitState, which repairs broken special-animal entries in saved data
 * and then swaps to UpdatingState. UpdatingState polls each unlocked area on frame updates and
 * reacts to minigame-complete and special-animal hunt-result messages. All state lives in JSON
 * nodes fetched from Bbh.CurrentPlayer.AreaProgress and downcast to the nested area types, with
 * times compared as epoch seconds against Bbh.Server.GetMostRecentServerTimestamp.
 */
using UnityEngine;
using System;
using System.Linq;
using System.IO;

using BelviMex;
using static BelviMex.LgFsmMessages;
using BelviMex.CoreClasses;

namespace BbhGame
{
    /// <summary>
    /// Persistent FSM with two states, InitState and UpdatingState. The class holds no fields of
    /// its own, so every public query re-reads the player's saved area nodes on each call.
    /// </summary>
    public class BbhAreaUpdaterFsm : LgPersistentFsm
    {
        /// <summary>
        /// Passes null to the base constructor and enters InitState at once, so the save-data
        /// repair runs before any area polling or message handling.
        /// </summary>
        public BbhAreaUpdaterFsm()
            : base(null)
        {
            SwapState(new InitState());
        }

        public override void Destroy()
        {
            base.Destroy();
        }

        /// <summary>
        /// Reports whether none of the common special animals of an area is currently out.
        /// SpawnSpecial sets NextSpawnTime to 0 when it places an animal. A rabbit (Area_0003),
        /// wolf (Area_0004) or raccoon (Area_0005) entry with a zero time therefore counts as alive
        /// and makes the result false. The rare animal entries of those areas are not checked, and
        /// any other area name returns true without reading data.
        /// </summary>
        public bool CrittersAreAllDead(string areaName)
        {
            bool result = true;

            if (areaName == "Area_0003")
            {
                Area3InstanceData area3InstanceData = LgJsonNode.DownCast<Area3InstanceData>(Bbh.CurrentPlayer.AreaProgress.GetAreaInstanceInfo(areaName), LgJsonNode.Permissions.ReadWrite);

                for (int i = 0; i < area3InstanceData.SpecialSpawnsData.Count; ++i)
                {
                    // The loop does not stop early; one matching entry is enough to keep the
                    // result false.
                    if (area3InstanceData.SpecialSpawnsData[i].Animal == AnimalType.Rabbit && area3InstanceData.SpecialSpawnsData[i].NextSpawnTime == 0)
                    {
                        result = false;
                    }
                }
            }
            else if (areaName == "Area_0004")
            {
                Area4InstanceData area4InstanceData = LgJsonNode.DownCast<Area4InstanceData>(Bbh.CurrentPlayer.AreaProgress.GetAreaInstanceInfo(areaName), LgJsonNode.Permissions.ReadWrite);

                for (int i = 0; i < area4InstanceData.SpecialSpawnsData.Count; ++i)
                {
                    if (area4InstanceData.SpecialSpawnsData[i].Animal == AnimalType.Wolf && area4InstanceData.SpecialSpawnsData[i].NextSpawnTime == 0)
                    {
                        result = false;
                    }
                }
            }
            else if (areaName == "Area_0005")
            {
                Area5InstanceData area5InstanceData = LgJsonNode.DownCast<Area5InstanceData>(Bbh.CurrentPlayer.AreaProgress.GetAreaInstanceInfo(areaName), LgJsonNode.Permissions.ReadWrite);

                for (int i = 0; i < area5InstanceData.SpecialSpawnsData.Count; ++i)
                {
                    if (area5InstanceData.SpecialSpawnsData[i].Animal == AnimalType.Raccoon && area5InstanceData.SpecialSpawnsData[i].NextSpawnTime == 0)
                    {
                        result = false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the seconds from the latest server timestamp to the smallest NextSpawnTime among
        /// all special entries of the area, rare and common alike. A running value of zero is
        /// always replaced by the next entry. For times [0, 500, 300] the scan goes 0, then 500,
        /// then 300. For [500, 0] the second entry is smaller, so 0 is used. With no entries, or an
        /// unrecognized area, the value stays 0 and the result is minus the current timestamp.
        /// </summary>
        public float GetTimeUntilNextSpecialSpawn(string areaName)
        {
            float shortestTime = 0;

            if (areaName == "Area_0003")
            {
                Area3InstanceData area3InstanceData = LgJsonNode.DownCast<Area3InstanceData>(Bbh.CurrentPlayer.AreaProgress.GetAreaInstanceInfo(areaName), LgJsonNode.Permissions.ReadWrite);

                for (int i = 0; i < area3InstanceData.SpecialSpawnsData.Count; ++i)
                {
                    if (shortestTime == 0)
                    {
                        shortestTime = (float)area3InstanceData.SpecialSpawnsData[i].NextSpawnTime;
                    }
                    else if (area3InstanceData.SpecialSpawnsData[i].NextSpawnTime < shortestTime)
                    {
                        shortestTime = (float)area3InstanceData.SpecialSpawnsData[i].NextSpawnTime;
                    }
                }
            }
            else if (areaName == "Area_0004")
            {
                Area4InstanceData area4InstanceData = LgJsonNode.DownCast<Area4InstanceData>(Bbh.CurrentPlayer.AreaProgress.GetAreaInstanceInfo(areaName), LgJsonNode.Permissions.ReadWrite);

                for (int i = 0; i < area4InstanceData.SpecialSpawnsData.Count; ++i)
                {
                    if (shortestTime == 0)
                    {
                        shortestTime = (float)area4InstanceData.SpecialSpawnsData[i].NextSpawnTime;
                    }
                    else if (area4InstanceData.SpecialSpawnsData[i].NextSpawnTime < shortestTime)
                    {
                        shortestTime = (float)area4InstanceData.SpecialSpawnsData[i].NextSpawnTime;
                    }
                }
            }
            else if (areaName == "Area_0005")
            {
                Area5InstanceData area5InstanceData = LgJsonNode.DownCast<Area5InstanceData>(Bbh.CurrentPlayer.AreaProgress.GetAreaInstanceInfo(areaName), LgJsonNode.Permissions.ReadWrite);

                for (int i = 0; i < area5InstanceData.SpecialSpawnsData.Count; ++i)
                {
                    if (shortestTime == 0)
                    {
                        shortestTime = (float)area5InstanceData.SpecialSpawnsData[i].NextSpawnTime;
                    }
                    else if (area5InstanceData.SpecialSpawnsData[i].NextSpawnTime < shortestTime)
                    {
                        shortestTime = (float)area5InstanceData.SpecialSpawnsData[i].NextSpawnTime;
                    }
                }
            }

            // Worked example: a shortest time of 1000300 and a server time of 1000000 give 300
            // seconds. A negative result means the chosen time has already passed.
            float result = (float)(shortestTime - Bbh.Server.GetMostRecentServerTimestamp());

            return result;
        }

        /// <summary>
        /// Gives callers a read-only view of the area's monster buck state. A missing or empty area
        /// node, or a missing buck node, yields a newly created empty MonsterBuckSpawnData whose
        /// getters return their defaults: inactive, type None, health -1. Otherwise the stored node
        /// is cloned with ReadOnly permission.
        /// </summary>
        public MonsterBuckSpawnData GetAreaMonsterBuckStatus(string areaUid)
        {
            MonsterBuckSpawnData result = null;

            AreaInstanceData aInst = LgJsonNode.DownCast<AreaInstanceData>(Bbh.CurrentPlayer.AreaProgress.GetAreaInstanceInfo(areaUid), LgJsonNode.Permissions.ReadOnly);

            if (aInst.IsNullOrEmpty())
            {
                result = LgJsonNode.Create<MonsterBuckSpawnData>(LgJsonNode.Permissions.ReadOnly);
            }
            else if (aInst.MonsterBuckData.IsNullOrEmpty())
            {
                result = LgJsonNode.Create<MonsterBuckSpawnData>(LgJsonNode.Permissions.ReadOnly);
            }
            else
            {
                result = aInst.MonsterBuckData.Clone(LgJsonNode.Permissions.ReadOnly) as MonsterBuckSpawnData;
            }

            return result;
        }

        /// <summary>
        /// Same pattern as GetAreaMonsterBuckStatus, applied to the special-animal list. An absent
        /// area node or an empty list gives a new empty read-only array, so callers can iterate in
        /// those cases without checking for null.
        /// </summary>
        public LgJsonArray<SpecialAnimalSpawnData> GetSpecialAnimalStatus(string areaUid)
        {
            LgJsonArray<SpecialAnimalSpawnData> result = null;

            AreaInstanceData aInst = LgJsonNode.DownCast<AreaInstanceData>(Bbh.CurrentPlayer.AreaProgress.GetAreaInstanceInfo(areaUid), LgJsonNode.Permissions.ReadOnly);

            if (aInst.IsNullOrEmpty())
            {
                result = LgJsonNode.Create<LgJsonArray<SpecialAnimalSpawnData>>(LgJsonNode.Permissions.ReadOnly);
            }
            else if (aInst.SpecialSpawnsData.IsNullOrEmpty())
            {
                result = LgJsonNode.Create<LgJsonArray<SpecialAnimalSpawnData>>(LgJsonNode.Permissions.ReadOnly);
            }
            else
            {
                result = aInst.SpecialSpawnsData.Clone(LgJsonNode.Permissions.ReadOnly) as LgJsonArray<SpecialAnimalSpawnData>;
            }

            return result;
        }

        /// <summary>
        /// Finds the special animal standing at the given hunt node. It looks up the hunt's area,
        /// reads its special list through GetSpecialAnimalStatus, and returns the first active
        /// entry whose SpawnLocation equals the hunt id. Returns null when no active special is at
        /// that node; a returned entry comes from the read-only clone, not the saved node.
        /// </summary>
        public SpecialAnimalSpawnData GetSpecialAnimalForHunt(HuntData.HuntInfo hinfo)
        {
            SpecialAnimalSpawnData result = null;

            LgJsonArray<SpecialAnimalSpawnData> specialData = GetSpecialAnimalStatus(hinfo.GetAreaInfo().UniqueId);

            if (specialData != null)
            {
                for (int i = 0; i < specialData.Count; ++i)
                {
                    // SpawnSpecial only accepts nodes that IsGoodSpawnNode clears of other active
                    // specials, so stopping at the first match loses nothing for entries placed
                    // that way.
                    if (specialData[i].IsActive == true && specialData[i].SpawnLocation == hinfo.UniqueId)
                    {
                        result = specialData[i];
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// True when the hunt's area has an active special of the requested animal placed at this
        /// hunt node. Unlike GetSpecialAnimalForHunt, it reads the saved node with ReadWrite
        /// permission and checks the animal type as well as the location.
        /// </summary>
        public bool ShouldSpawnSpecial(HuntData.HuntInfo hunt, AnimalType animal)
        {
            bool result = false;

            AreaInstanceData aInst = LgJsonNode.DownCast<AreaInstanceData>(Bbh.CurrentPlayer.AreaProgress.GetAreaInstanceInfo(hunt.GetAreaInfo().UniqueId), LgJsonNode.Permissions.ReadWrite);
            // The loop runs to the end after a match; the result can only change from false to
            // true.
            for (int i = 0; i < aInst.SpecialSpawnsData.Count; ++i)
            {
                if (aInst.SpecialSpawnsData[i].SpawnLocation == hunt.UniqueId
                    && animal == aInst.SpecialSpawnsData[i].Animal
                    && aInst.SpecialSpawnsData[i].IsActive == true)
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Both checks and records. RecordTrophyAnimalKill stores the weight when it beats the
        /// saved record, so reporting the same kill twice returns true and then false.
        /// </summary>
        public bool IsRecordTrophyKill(string areaUid, AnimalType animal, float weight)
        {
            AreaInstanceData aInst = LgJsonNode.DownCast<AreaInstanceData>(Bbh.CurrentPlayer.AreaProgress.GetAreaInstanceInfo(areaUid), LgJsonNode.Permissions.ReadWrite);

            bool result = aInst.RecordTrophyAnimalKill(animal, weight);

            return result;
        }

        /// <summary>
        /// Returns 0 for an animal with no recorded kill in that area.
        /// </summary>
        public float GetRecordTrophyWeight(string areaUid, AnimalType animal)
        {
            AreaInstanceData aInst = LgJsonNode.DownCast<AreaInstanceData>(Bbh.CurrentPlayer.AreaProgress.GetAreaInstanceInfo(areaUid), LgJsonNode.Permissions.ReadWrite);

            float result = aInst.GetRecordWeightByAnimalType(animal);

            return result;
        }

        /// <summary>
        /// Maps a minigame ActivityType to its IsActive flag in the Area_0001 node, downcasting the
        /// node afresh in each branch. Any activity type not listed returns false. A flag that was
        /// never written reads as true, so every minigame of a new save reports ready.
        /// </summary>
        public bool IsMinigameReady(ActivityType type)
        {
            bool result = false;
            if (type == ActivityType.Minigame_Pappys)
            {
                Area1InstanceData a1Inst = LgJsonNode.DownCast<Area1InstanceData>(Bbh.CurrentPlayer.AreaProgress.GetAreaInstanceInfo("Area_0001"), LgJsonNode.Permissions.ReadWrite);
                if (a1Inst.PappyIsActive == true)
                {
                    result = true;
                }
            }
            if (type == ActivityType.Minigame_DuckHunt)
            {
                Area1InstanceData a1Inst = LgJsonNode.DownCast<Area1InstanceData>(Bbh.CurrentPlayer.AreaProgress.GetAreaInstanceInfo("Area_0001"), LgJsonNode.Permissions.ReadWrite);
                if (a1Inst.DuckHuntIsActive == true)
                {
                    result = true;
                }
            }
            if (type == ActivityType.Minigame_TireFire)
            {
                Area1InstanceData a1Inst = LgJsonNode.DownCast<Area1InstanceData>(Bbh.CurrentPlayer.AreaProgress.GetAreaInstanceInfo("Area_0001"), LgJsonNode.Permissions.ReadWrite);

                if (a1Inst.TireFireIsActive == true)
                {
                    result = true;
                }
            }
            if (type == ActivityType.Minigame_NightOfTheGnomes)
            {
                Area1InstanceData a1Inst = LgJsonNode.DownCast<Area1InstanceData>(Bbh.CurrentPlayer.AreaProgress.GetAreaInstanceInfo("Area_0001"), LgJsonNode.Permissions.ReadWrite);
                if (a1Inst.NightOfTheGnomesIsActive == true)
                {
                    result = true;
                }
            }
            if (type == ActivityType.Minigame_SodaPult)
            {
                Area1InstanceData a1Inst = LgJsonNode.DownCast<Area1InstanceData>(Bbh.CurrentPlayer.AreaProgress.GetAreaInstanceInfo("Area_0001"), LgJsonNode.Permissions.ReadWrite);
                if (a1Inst.SodaPultIsActive == true)
                {
                    result = true;
                }
            }
            if (type == ActivityType.Minigame_ShootingShack)
            {
                Area1InstanceData a1Inst = LgJsonNode.DownCast<Area1InstanceData>(Bbh.CurrentPlayer.AreaProgress.GetAreaInstanceInfo("Area_0001"), LgJsonNode.Permissions.ReadWrite);
                if (a1Inst.ShootingShackIsActive == true)
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Zeroes every Area_0001 minigame cooldown but leaves the IsActive flags alone. A minigame
        /// that is currently off then reactivates on the next Area1Update pass, because the current
        /// time is greater than 0. Area1Update also sets the player-level active flags at that
        /// point; the player-level epoch times are left as they were.
        /// </summary>
        public void ResetMinigameTimers()
        {
            Area1InstanceData a1Inst = LgJsonNode.DownCast<Area1InstanceData>(Bbh.CurrentPlayer.AreaProgress.GetAreaInstanceInfo("Area_0001"), LgJsonNode.Permissions.ReadWrite);
            a1Inst.DuckHuntNextTime = 0;
            a1Inst.NightOfTheGnomesNextTime = 0;
            a1Inst.PappyNextTime = 0;
            a1Inst.TireFireNextTime = 0;
            a1Inst.SodaPultNextTime = 0;
            a1Inst.ShootingShackNextTime = 0;
        }

        /// <summary>
        /// Does what ResetMinigameTimers does, and also zeroes the player-level next-spawn epoch
        /// times and sets every player-level active flag to true. The Area_0001 IsActive flags are
        /// not written here. Area1Update flips any false ones to true on its next pass and
        /// broadcasts the matching ready messages.
        /// </summary>
        public void CHEAT_ResetMinigameTimers()
        {
            Area1InstanceData a1Inst = LgJsonNode.DownCast<Area1InstanceData>(Bbh.CurrentPlayer.AreaProgress.GetAreaInstanceInfo("Area_0001"), LgJsonNode.Permissions.ReadWrite);
            a1Inst.DuckHuntNextTime = 0;
            a1Inst.NightOfTheGnomesNextTime = 0;
            a1Inst.TireFireNextTime = 0;
            a1Inst.ShootingShackNextTime = 0;
            a1Inst.SodaPultNextTime = 0;
            a1Inst.PappyNextTime = 0;

            //Set Player info so magic happens
            Bbh.CurrentPlayer.PappyNextSpawnEpochTime = 0;
            Bbh.CurrentPlayer.TireShotNextSpawnEpochTime = 0;
            Bbh.CurrentPlayer.ShootingShackNextSpawnEpochTime = 0;
            Bbh.CurrentPlayer.SodaPultNextSpawnEpochTime = 0;
            Bbh.CurrentPlayer.DuckHuntNextSpawnEpochTime = 0;
            Bbh.CurrentPlayer.NightOfTheGnomesNextSpawnEpochTime = 0;
            Bbh.CurrentPlayer.TireFireActive = true;
            Bbh.CurrentPlayer.PappyActive = true;
            Bbh.CurrentPlayer.DuckHuntActive = true;
            Bbh.CurrentPlayer.NightOfTheGnomesActive = true;
            Bbh.CurrentPlayer.SodaPultActive = true;
            Bbh.CurrentPlayer.ShootingShackActive = true;
        }

        /// <summary>
        /// Zeroes NextSpawnTime for every Area_0003 special entry. Inactive entries then pass the
        /// time test in AreaUpdateSpecials at the next poll and are placed by SpawnSpecial. Active
        /// entries already hold 0 after spawning, so they are unaffected.
        /// </summary>
        public void CHEAT_ResetFoxBunnyTimers()
        {
            Area3InstanceData aInst = LgJsonNode.DownCast<Area3InstanceData>(Bbh.CurrentPlayer.AreaProgress.GetAreaInstanceInfo("Area_0003"), LgJsonNode.Permissions.ReadWrite);
            for (int i = 0; i < aInst.SpecialSpawnsData.Count; ++i)
            {
                aInst.SpecialSpawnsData[i].NextSpawnTime = 0;
            }
        }

        /// <summary>
        /// Does the same for the Area_0004 list, reached through the Area3InstanceData type. Only
        /// the SpecialSpawnsData list inherited from AreaInstanceData is used.
        /// </summary>
        public void CHEAT_ResetWolfCardinalTimers()
        {
            Area3InstanceData aInst = LgJsonNode.DownCast<Area3InstanceData>(Bbh.CurrentPlayer.AreaProgress.GetAreaInstanceInfo("Area_0004"), LgJsonNode.Permissions.ReadWrite);
            for (int i = 0; i < aInst.SpecialSpawnsData.Count; ++i)
            {
                aInst.SpecialSpawnsData[i].NextSpawnTime = 0;
            }
        }


        /// <summary>
        /// Returns the stored absolute NextTime in epoch seconds for the named minigame, not the
        /// time remaining. Names are compared as exact strings, and an unrecognized name returns 0.
        /// The value is also written to the error log on every call.
        /// </summary>
        public float GetMiniGameTimer(string miniGameName)
        {
            float time = 0;
            Area1InstanceData a1Inst = LgJsonNode.DownCast<Area1InstanceData>(Bbh.CurrentPlayer.AreaProgress.GetAreaInstanceInfo("Area_0001"), LgJsonNode.Permissions.ReadWrite);
            if (miniGameName == "Minigame_DuckHunt")
                time = (float)a1Inst.DuckHuntNextTime;
            if (miniGameName == "Minigame_Pappy")
                time = (float)a1Inst.PappyNextTime;
            if (miniGameName == "Minigame_NightOfTheGnomes")
                time = (float)a1Inst.NightOfTheGnomesNextTime;
            if (miniGameName == "Minigame_TireFire")
                time = (float)a1Inst.TireFireNextTime;
            if (miniGameName == "Minigame_SodaPult")
                time = (float)a1Inst.SodaPultNextTime;
            if (miniGameName == "Minigame_ShootingShack")
                time = (float)a1Inst.ShootingShackNextTime;

            LgBaseClass.LogError("GameTimer: " + time);
            return time;
        }

        /// <summary>
        /// Passed to AreaSpecificSpecialAnimalResult. Killed is used for a kill, Fled when the
        /// animal moved to another node, and Escaped once FleeCount reached FleeMax.
        /// </summary>
        public enum SpecialAnimalHuntResult
        {
            Killed,
            Fled,
            Escaped,
        }

        /// <summary>
        /// JSON-backed record of one area's monster buck, stored under the MonsterBuckData key of
        /// the area node. Each property reads its key with a default, so an empty node describes an
        /// inactive buck of type None at no location.
        /// </summary>
        public class MonsterBuckSpawnData : LgJsonDictionary
        {
            public MonsterBuckSpawnData()
            {
            }

            public bool IsActive
            {
                get { return GetValue<bool>("IsActive", false); }
                set { SetValue<bool>("IsActive", value); }
            }

            /// <summary>
            /// Epoch seconds after which an inactive buck may spawn. SpawnMonsterBuck sets it to 0
            /// once the buck is out.
            /// </summary>
            public double NextSpawnTime
            {
                get { return GetValue<double>("NextSpawnTime", 0); }
                set { SetValue<double>("NextSpawnTime", value); }
            }

            public string SpawnLocation
            {
                get { return GetValue<string>("SpawnLocation", String.Empty); }
                set { SetValue<string>("SpawnLocation", value); }
            }

            public AnimalType MonsterType
            {
                get { return GetValue<AnimalType>("MonsterType", AnimalType.None); }
                set { SetValue<AnimalType>("MonsterType", value); }
            }

            /// <summary>
            /// -1 is the fresh-buck value, written both by SpawnMonsterBuck and after a kill. When
            /// the buck survives a hunt, the health it ended with is stored here so the next
            /// encounter resumes from it.
            /// </summary>
            public int CurrentHealth
            {
                get { return GetValue<int>("CurrentHealth", -1); }
                set { SetValue<int>("CurrentHealth", value); }
            }

            /// <summary>
            /// Written only when the buck survives a hunt, taken from the result message's
            /// StartHealth; reads -1 until then.
            /// </summary>
            public int StartHealth
            {
                get { return GetValue<int>("StartHealth", -1); }
                set { SetValue<int>("StartHealth", value); }
            }
        }

        /// <summary>
        /// One slot in an area's special-animal pool. CreateSpecial fills the fixed settings:
        /// animal, allowed locations, FleeMax, respawn delays and area. SpawnSpecial and the
        /// hunt-result handler then cycle IsActive, SpawnLocation, NextSpawnTime and FleeCount.
        /// </summary>
        public class SpecialAnimalSpawnData : LgJsonDictionary
        {
            public SpecialAnimalSpawnData()
            {
            }

            public bool IsActive
            {
                get { return GetValue<bool>("IsActive", false); }
                set { SetValue<bool>("IsActive", value); }
            }

            /// <summary>
            /// While the entry is inactive, the epoch second after which AreaUpdateSpecials tries
            /// to place the animal. Set to 0 when a spawn succeeds.
            /// </summary>
            public double NextSpawnTime
            {
                get { return GetValue<double>("NextSpawnTime", 0); }
                set { SetValue<double>("NextSpawnTime", value); }
            }

            public string AreaUid
            {
                get { return GetValue<string>("AreaUid", String.Empty); }
                set { SetValue<string>("AreaUid", value); }
            }

            /// <summary>
            /// Hunt id the animal currently stands at. It is emptied at the start of every
            /// SpawnSpecial call and stays empty if every draw fails; a kill or escape leaves the
            /// old id in place.
            /// </summary>
            public string SpawnLocation
            {
                get { return GetValue<string>("SpawnLocation", String.Empty); }
                set { SetValue<string>("SpawnLocation", value); }
            }

            //the animal that is hiding here
            public AnimalType Animal
            {
                get { return GetValue<AnimalType>("Animal", AnimalType.None); }
                set { SetValue<AnimalType>("Animal", value); }
            }

            //the objective text for the given animal in this location
            public string ObjectiveText
            {
                // Builds the text from the area of the hunt at SpawnLocation and from the animal.
                // Area_0003 and Area_0004 animals read a game tunable whose default is a localized
                // string; Area_0005 animals use the localized string directly. Any other
                // combination leaves the text empty.
                get
                {
                    HuntData.HuntInfo special = HuntData.GetHuntById(SpawnLocation);
                    string text = String.Empty;

                    if (special.GetAreaInfo().UniqueId == AreaData.Area3.UniqueId)
                    {
                        if (Animal == AnimalType.Rabbit)
                        {
                            text = Bbh.GameTunables.GetValue<string>("Area3RabbitObjective", Bbh.Strings.Lookup("HUNT_SPECIAL_OBJECTIVE1"));
                        }
                        else if (Animal == AnimalType.Rare_White_Fox)
                        {
                            text = Bbh.GameTunables.GetValue<string>("Area3FoxObjective", Bbh.Strings.Lookup("HUNT_SPECIAL_OBJECTIVE2"));
                        }
                    }
                    else if (special.GetAreaInfo().UniqueId == AreaData.Area4.UniqueId)
                    {
                        if (Animal == AnimalType.Wolf)
                        {

                            text = Bbh.GameTunables.GetValue<string>("Area4WolfObjective", Bbh.Strings.Lookup("HUNT_SPECIAL_OBJECTIVE3"));
                        }
                        else if (Animal == AnimalType.Rare_Cardinal)
                        {
                            text = Bbh.GameTunables.GetValue<string>("Area4CardinalObjective", Bbh.Strings.Lookup("HUNT_SPECIAL_OBJECTIVE4"));
                        }
                    }
                    else if (special.GetAreaInfo().UniqueId == AreaData.Area5.UniqueId)
                    {
                        if (Animal == AnimalType.Rare_Black_Cougar)
                        {
                            text = Bbh.Strings.Lookup("HUNT_SPECIAL_OBJECTIVE_BLACKCOUGAR");
                        }
                        else if (Animal == AnimalType.Raccoon)
                        {
                            text = Bbh.Strings.Lookup("HUNT_SPECIAL_OBJECTIVE_RACCOON");
                        }
                    }

                    // The debug assert does not stop execution, so an unmatched area or animal
                    // yields String.Empty.
                    LgBaseClass.DebugAssert(!String.IsNullOrEmpty(text), "Cant figure out objective text for: " + Animal);

                    return text;
                }
            }

            //how many times the animal has fled in this session (resets with spawns)
            public int FleeCount
            {
                // Incremented for each hunt the animal survives and reset to 0 on a kill or an
                // escape. The escape test is FleeCount >= FleeMax, checked after the increment.
                get { return GetValue<int>("FleeCount", 0); }
                set { SetValue<int>("FleeCount", value); }
            }

            //the max number of times the animal will flee before escaping
            public int FleeMax
            {
                // CreateSpecial sets 1 for the rare animals and 1000 for the common ones, so a
                // rare animal escapes on its first survived hunt. A value of 0 also escapes on the
                // first survival, since 1 >= 0.
                get { return GetValue<int>("FleeMax", 0); }
                set { SetValue<int>("FleeMax", value); }
            }

            //the locations this spawn is allowed to spawn at "Hunt_000X|Hunt_0006|Hunt_0007"
            public string LocationsStringArray
            {
                // Split on '|' by SpawnSpecial. CreateSpecial asserts in debug builds that it is
                // not empty.
                get { return GetValue<string>("LocationsStringArray", String.Empty); }
                set { SetValue<string>("LocationsStringArray", value); }
            }

            //how many mins after a flee should the animal persist at this spot before fleeing again
            public double EscapedSpawnTimeMins
            {
                // Multiplied by 60 to give the delay in seconds before respawning after an escape;
                // the fox default of 15 gives 900 seconds.
                get { return GetValue<double>("EscapedSpawnTimeMins", 0); }
                set { SetValue<double>("EscapedSpawnTimeMins", value); }
            }

            //how many mins before spawning a new animal after a kill (re-roll area)
            public double KilledRespawnTimeMins
            {
                // Same conversion after a kill: the rare default of 1200 minutes gives 72000
                // seconds, and the common default of 5 gives 300.
                get { return GetValue<double>("KilledRespawnTimeMins", 0); }
                set { SetValue<double>("KilledRespawnTimeMins", value); }
            }
        }

        #region Area_Data

        //I dont think we're modifying these but if we want more info from an area in the
        //future (like number of times killed, we'll add that stuff here.
        class AreaInstanceData : LgJsonDictionary
        {
            public AreaInstanceData()
            {
            }

            /// <summary>
            /// Base view over one area's saved node, shared by every area type. It exposes the buck
            /// record, the special list and a private table of record trophy weights; the first two
            /// are read with GetNode.
            /// </summary>
            public MonsterBuckSpawnData MonsterBuckData
            {
                get { return GetNode<MonsterBuckSpawnData>("MonsterBuckData"); }
                set { SetNode<MonsterBuckSpawnData>("MonsterBuckData", value); }
            }

            public LgJsonArray<SpecialAnimalSpawnData> SpecialSpawnsData
            {
                get { return GetNode<LgJsonArray<SpecialAnimalSpawnData>>("SpecialSpawnsData"); }
                set { SetNode<LgJsonArray<SpecialAnimalSpawnData>>("SpecialSpawnsData", value); }
            }

            /// <summary>
            /// Keyed by AnimalType.ToString(), holding the best weight as a float. An animal never
            /// recorded reads as 0.
            /// </summary>
            private LgJsonDictionary RecordKills
            {
                get { return GetNode<LgJsonDictionary>("RecordKills"); }
                set { SetNode<LgJsonDictionary>("RecordKills", value); }
            }

            /// <summary>
            /// Only a strictly greater weight wins. With 20.0 stored, a weight of 20.0 returns
            /// false and leaves the record, while 20.5 returns true and stores 20.5. The first
            /// positive weight for an animal always sets the record, because the default is 0.
            /// </summary>
            public bool RecordTrophyAnimalKill(AnimalType animal, float weight)
            {
                bool result = false;

                float recordWeight = RecordKills.GetValue<float>(animal.ToString(), 0f);

                if (recordWeight < weight)
                {
                    result = true;
                    RecordKills.SetValue<float>(animal.ToString(), weight);
                }

                return result;
            }

            /// <summary>
            /// Values of 0 or below come back as 0, so a caller cannot tell an absent record from a
            /// stored non-positive one.
            /// </summary>
            public float GetRecordWeightByAnimalType(AnimalType animal)
            {
                float result = 0;

                float recordWeight = RecordKills.GetValue<float>(animal.ToString(), 0f);
                if (recordWeight > 0)
                {
                    result = recordWeight;
                }

                return result;
            }
        }

        /// <summary>
        /// Area_0001 adds one pair of keys per minigame: an IsActive flag defaulting to true and a
        /// NextTime in epoch seconds defaulting to 0. MinigameComplete turns a flag off and sets
        /// its time; Area1Update turns it back on once that time has passed. The player-level
        /// copies on Bbh.CurrentPlayer are updated at both points.
        /// </summary>
        class Area1InstanceData : AreaInstanceData
        {
            public Area1InstanceData()
                : base()
            {
            }

            //Duck Hunt variables
            public bool DuckHuntIsActive
            {
                get { return GetValue<bool>("DuckHuntIsActive", true); }
                set { SetValue<bool>("DuckHuntIsActive", value); }
            }
            public double DuckHuntNextTime
            {
                get { return GetValue<double>("DuckHuntNextTime", 0); }
                set { SetValue<double>("DuckHuntNextTime", value); }
            }

            //Pappy Chase
            public bool PappyIsActive
            {
                get { return GetValue<bool>("PappyIsActive", true); }
                set { SetValue<bool>("PappyIsActive", value); }
            }
            public double PappyNextTime
            {
                get { return GetValue<double>("PappyNextTime", 0); }
                set { SetValue<double>("PappyNextTime", value); }
            }

            //Night of the Gnomes
            public bool NightOfTheGnomesIsActive
            {
                get { return GetValue<bool>("NightOfTheGnomesIsActive", true); }
                set { SetValue<bool>("NightOfTheGnomesIsActive", value); }
            }
            public double NightOfTheGnomesNextTime
            {
                get { return GetValue<double>("NightOfTheGnomesNextTime", 0); }
                set { SetValue<double>("NightOfTheGnomesNextTime", value); }
            }

            //Tire Fire Shot
            public bool TireFireIsActive
            {
                get { return GetValue<bool>("TireFireIsActive", true); }
                set { SetValue<bool>("TireFireIsActive", value); }
            }
            public double TireFireNextTime
            {
                get { return GetValue<double>("TireFireNextTime", 0); }
                set { SetValue<double>("TireFireNextTime", value); }
            }

            //Soda Pult
            public bool SodaPultIsActive
            {
                get { return GetValue<bool>("SodaPultIsActive", true); }
                set { SetValue<bool>("SodaPultIsActive", value); }
            }
            public double SodaPultNextTime
            {
                get { return GetValue<double>("SodaPultNextTime", 0); }
                set { SetValue<double>("SodaPultNextTime", value); }
            }

            //Shooting Shack
            public bool ShootingShackIsActive
            {
                get { return GetValue<bool>("ShootingShackIsActive", true); }
                set { SetValue<bool>("ShootingShackIsActive", value); }
            }
            public double ShootingShackNextTime
            {
                get { return GetValue<double>("ShootingShackNextTime", 0); }
                set { SetValue<double>("ShootingShackNextTime", value); }
            }
        }

        /// <summary>
        /// This and the remaining area types add no keys; every area beyond the first uses only the
        /// members of AreaInstanceData.
        /// </summary>
        class Area2InstanceData : AreaInstanceData
        {
            public Area2InstanceData()
                : base()
            {
            }
        }

        class Area3InstanceData : AreaInstanceData
        {
            public Area3InstanceData()
                : base()
            {
            }
        }

        class Area4InstanceData : AreaInstanceData
        {
            public Area4InstanceData()
                : base()
            {
            }
        }

        class Area5InstanceData : AreaInstanceData
        {
            public Area5InstanceData()
                : base()
            {
            }
        }


        #endregion

        /// <summary>
        /// Runs once when the FSM is built. For every unlocked area, it looks for special entries
        /// that are marked active but have no SpawnLocation, which no hunt node could match. Each
        /// such entry is set inactive with a retry 60 seconds out, logged, and reported as a
        /// PatchedNullSpawn metric. The state then swaps straight to UpdatingState.
        /// </summary>
        class InitState : LgFsmState<BbhAreaUpdaterFsm>
        {
            ///Watch For:
            ///     1. Spawn Locations that no longer exist (none offs/typos)
            ///     2. Special Critters that are set to "Active", but are NULL because they came from an incomplete spawn
            ///     3. Area critters that are "Active" but their next spawn time is in the past and it never respawned!
            ///     4. One player was Active on Area3, but the special animal had a time of 32.9..  had to delete the area.
            protected override void EnterState()
            {
                base.EnterState();

                AreaData.AreaInfo[] allAreas = AreaData.GetAllAreas();
                for (int i = 0; i < allAreas.Length; ++i)
                {
                    if (Bbh.CurrentPlayer.AreaProgress.IsAreaUnlocked(allAreas[i].UniqueId))
                    {
                        AreaInstanceData aInst = LgJsonNode.DownCast<AreaInstanceData>(Bbh.CurrentPlayer.AreaProgress.GetAreaInstanceInfo(allAreas[i].UniqueId), LgJsonNode.Permissions.ReadWrite);

                        for (int v = 0; v < aInst.SpecialSpawnsData.Count; ++v)
                        {
                            // Only entries that are both active and without a location are
                            // changed; inactive entries are left alone.
                            if (aInst.SpecialSpawnsData[v].IsActive == true && String.IsNullOrEmpty(aInst.SpecialSpawnsData[v].SpawnLocation))
                            {
                                LgBaseClass.LogError("patching null spawn bug");
                                Bbh.Metrics.TrackEvent("PatchedNullSpawn");
                                aInst.SpecialSpawnsData[v].IsActive = false;
                                // The 60-second retry matches the one SpawnSpecial uses after
                                // failing to place an animal; AreaUpdateSpecials picks the entry
                                // up after that.
                                aInst.SpecialSpawnsData[v].NextSpawnTime = Bbh.Server.GetMostRecentServerTimestamp() + 60;
                            }
                        }
                    }
                }

                // The swap comes after the repair loop, so the UpdatingState handlers are
                // registered only once the saved data has been patched.
                SwapState(new UpdatingState());
            }
        }

        /// <summary>
        /// The working state. FrameUpdate polls each unlocked area, and two message handlers apply
        /// minigame completions and special-animal hunt results to the saved nodes. The private
        /// helpers below are shared between these paths; for example, SpawnSpecial serves both
        /// timed spawns and an animal fleeing to a new node.
        /// </summary>
        class UpdatingState : LgFsmState<BbhAreaUpdaterFsm>
        {
            protected override void EnterState()
            {
                base.EnterState();

                AddMessageHandler<BbhFsmMessages.HuntResults.SpecialAnimalResult>(SpecialAnimalHuntEndedHandler);
                AddMessageHandler<BbhFsmMessages.Minigame.MinigameComplete>(MinigameComplete);
            }

            /// <summary>
            /// Puts the finished minigame on cooldown. Its Area_0001 flag and the player's matching
            /// flag go false. Outside the editor, NextTime becomes server time plus the tunable
            /// interval in minutes times 60, and is copied into the player's epoch field.
            /// Production reads the ...IntervalMins tunable and other servers the
            /// ...IntervalMinsDev one; an interval of 30 gives now + 1800. In the editor the time
            /// is left as it was, so Area1Update reactivates the game at its next pass if that time
            /// has passed.
            /// </summary>
            private void MinigameComplete(BbhFsmMessages.Minigame.MinigameComplete obj)
            {
                // In safari mode the handler returns before any flag change or save.
                if (Bbh.SafariModeFsm != null)
                {
                    //skip the state business when in safari
                    return;
                }


                if (obj.Type == ActivityType.Minigame_Pappys)
                {
                    Area1InstanceData a1Inst = LgJsonNode.DownCast<Area1InstanceData>(Bbh.CurrentPlayer.AreaProgress.GetAreaInstanceInfo(AreaData.Area1.UniqueId), LgJsonNode.Permissions.ReadWrite);

                    //Turn Pappy off
                    a1Inst.PappyIsActive = false;
                    Bbh.CurrentPlayer.PappyActive = false;

                    //If its a Prod Server, set the timer (dev needs these things to happen right away)
                    LgBaseClass.LogError("Resetting pappy!");
                    // Same tunable choice as the other minigames, written with the test inverted:
                    // production reads PappyMinigameIntervalMins.
                    if (Bbh.Server.IsProductionServer() == true)
                    {
                        if (!LgBaseClass.IsEditor())
                        {
                            a1Inst.PappyNextTime = Bbh.Server.GetMostRecentServerTimestamp() + Bbh.GameTunables.GetValue<float>("PappyMinigameIntervalMins") * 60;
                            // The double is truncated to int for the player-level field; the
                            // Area_0001 node keeps the full value.
                            Bbh.CurrentPlayer.PappyNextSpawnEpochTime = (int)a1Inst.PappyNextTime;
                        }
                    }
                    else
                    {
                        if (!LgBaseClass.IsEditor())
                        {
                            a1Inst.PappyNextTime = Bbh.Server.GetMostRecentServerTimestamp() + Bbh.GameTunables.GetValue<float>("PappyMinigameIntervalMinsDev") * 60;
                            Bbh.CurrentPlayer.PappyNextSpawnEpochTime = (int)a1Inst.PappyNextTime;
                        }
                    }

                }

                if (obj.Type == ActivityType.Minigame_DuckHunt)
                {
                    Area1InstanceData a1Inst = LgJsonNode.DownCast<Area1InstanceData>(Bbh.CurrentPlayer.AreaProgress.GetAreaInstanceInfo(AreaData.Area1.UniqueId), LgJsonNode.Permissions.ReadWrite);

                    //Turn Duck Hunt off
                    a1Inst.DuckHuntIsActive = false;
                    Bbh.CurrentPlayer.DuckHuntActive = false;

                    //If its a Prod Server, set the timer (dev needs these things to happen right away)
                    LgBaseClass.LogError("Resetting Duck Hunter!");
                    if (Bbh.Server.IsProductionServer() == false)
                    {
                        if (!LgBaseClass.IsEditor())
                        {
                            a1Inst.DuckHuntNextTime = Bbh.Server.GetMostRecentServerTimestamp() + Bbh.GameTunables.GetValue<float>("DuckHuntMinigameIntervalMinsDev") * 60;
                            Bbh.CurrentPlayer.DuckHuntNextSpawnEpochTime = (int)a1Inst.DuckHuntNextTime;
                        }
                    }
                    else
                    {
                        if (!LgBaseClass.IsEditor())
                        {
                            a1Inst.DuckHuntNextTime = Bbh.Server.GetMostRecentServerTimestamp() + Bbh.GameTunables.GetValue<float>("DuckHuntMinigameIntervalMins") * 60;
                            Bbh.CurrentPlayer.DuckHuntNextSpawnEpochTime = (int)a1Inst.DuckHuntNextTime;
                        }
                    }
                }

                if (obj.Type == ActivityType.Minigame_TireFire)
                {
                    Area1InstanceData a1Inst = LgJsonNode.DownCast<Area1InstanceData>(Bbh.CurrentPlayer.AreaProgress.GetAreaInstanceInfo(AreaData.Area1.UniqueId), LgJsonNode.Permissions.ReadWrite);

                    //Turn tire fire off
                    a1Inst.TireFireIsActive = false;
                    Bbh.CurrentPlayer.TireFireActive = false;

                    if (Bbh.Server.IsProductionServer() == false)
                    {
                        if (!LgBaseClass.IsEditor())
                        {
                            a1Inst.TireFireNextTime = Bbh.Server.GetMostRecentServerTimestamp() + Bbh.GameTunables.GetValue<float>("TireFireMinigameIntervalMinsDev") * 60;
                            Bbh.CurrentPlayer.TireShotNextSpawnEpochTime = (int)a1Inst.TireFireNextTime;
                        }
                    }
                    else
                    {
                        if (!LgBaseClass.IsEditor())
                        {
                            a1Inst.TireFireNextTime = Bbh.Server.GetMostRecentServerTimestamp() + Bbh.GameTunables.GetValue<float>("TireFireMinigameIntervalMins") * 60;
                            Bbh.CurrentPlayer.TireShotNextSpawnEpochTime = (int)a1Inst.TireFireNextTime;
                        }
                    }
                }

                if (obj.Type == ActivityType.Minigame_NightOfTheGnomes)
                {
                    Area1InstanceData a1Inst = LgJsonNode.DownCast<Area1InstanceData>(Bbh.CurrentPlayer.AreaProgress.GetAreaInstanceInfo(AreaData.Area1.UniqueId), LgJsonNode.Permissions.ReadWrite);

                    //Turn night of the gnomes off
                    a1Inst.NightOfTheGnomesIsActive = false;
                    Bbh.CurrentPlayer.NightOfTheGnomesActive = false;

                    if (Bbh.Server.IsProductionServer() == false)
                    {
                        if (!LgBaseClass.IsEditor())
                        {
                            a1Inst.NightOfTheGnomesNextTime = Bbh.Server.GetMostRecentServerTimestamp() + Bbh.GameTunables.GetValue<float>("NightOfTheGnomesMinigameIntervalMinsDev") * 60;
                            Bbh.CurrentPlayer.NightOfTheGnomesNextSpawnEpochTime = (int)a1Inst.NightOfTheGnomesNextTime;
                        }
                    }
                    else
                    {
                        if (!LgBaseClass.IsEditor())
                        {
                            a1Inst.NightOfTheGnomesNextTime = Bbh.Server.GetMostRecentServerTimestamp() + Bbh.GameTunables.GetValue<float>("NightOfTheGnomesMinigameIntervalMins") * 60;
                            Bbh.CurrentPlayer.NightOfTheGnomesNextSpawnEpochTime = (int)a1Inst.NightOfTheGnomesNextTime;
                        }
                    }
                }

                if (obj.Type == ActivityType.Minigame_SodaPult)
                {
                    Area1InstanceData a1Inst = LgJsonNode.DownCast<Area1InstanceData>(Bbh.CurrentPlayer.AreaProgress.GetAreaInstanceInfo(AreaData.Area1.UniqueId), LgJsonNode.Permissions.ReadWrite);

                    //Turn soda pult off
                    a1Inst.SodaPultIsActive = false;
                    Bbh.CurrentPlayer.SodaPultActive = false;

                    //If its a Prod Server, set the timer (dev needs these things to happen right away)
                    if (Bbh.Server.IsProductionServer() == false)
                    {
                        if (!LgBaseClass.IsEditor())
                        {
                            a1Inst.SodaPultNextTime = Bbh.Server.GetMostRecentServerTimestamp() + Bbh.GameTunables.GetValue<float>("SodaPultMinigameIntervalMinsDev") * 60;
                            Bbh.CurrentPlayer.SodaPultNextSpawnEpochTime = (int)a1Inst.SodaPultNextTime;
                        }
                    }
                    else
                    {
                        if (!LgBaseClass.IsEditor())
                        {
                            a1Inst.SodaPultNextTime = Bbh.Server.GetMostRecentServerTimestamp() + Bbh.GameTunables.GetValue<float>("SodaPultMinigameIntervalMins") * 60;
                            Bbh.CurrentPlayer.SodaPultNextSpawnEpochTime = (int)a1Inst.SodaPultNextTime;
                        }
                    }

                }

                if (obj.Type == ActivityType.Minigame_ShootingShack)
                {
                    Area1InstanceData a1Inst = LgJsonNode.DownCast<Area1InstanceData>(Bbh.CurrentPlayer.AreaProgress.GetAreaInstanceInfo(AreaData.Area1.UniqueId), LgJsonNode.Permissions.ReadWrite);

                    //Turn shooting shack off
                    a1Inst.ShootingShackIsActive = false;
                    Bbh.CurrentPlayer.ShootingShackActive = false;

                    //If its a Prod Server, set the timer (dev needs these things to happen right away)
                    if (Bbh.Server.IsProductionServer() == false)
                    {
                        if (!LgBaseClass.IsEditor())
                        {
                            a1Inst.ShootingShackNextTime = Bbh.Server.GetMostRecentServerTimestamp() + Bbh.GameTunables.GetValue<float>("ShootingShackMinigameIntervalMinsDev") * 60;
                            Bbh.CurrentPlayer.ShootingShackNextSpawnEpochTime = (int)a1Inst.ShootingShackNextTime;
                        }
                    }
                    else
                    {
                        if (!LgBaseClass.IsEditor())
                        {
                            a1Inst.ShootingShackNextTime = Bbh.Server.GetMostRecentServerTimestamp() + Bbh.GameTunables.GetValue<float>("ShootingShackMinigameIntervalMins") * 60;
                            Bbh.CurrentPlayer.ShootingShackNextSpawnEpochTime = (int)a1Inst.ShootingShackNextTime;
                        }
                    }
                }


                // Saves once after whichever branch ran. Activity types not listed above still
                // reach this call.
                Bbh.Server.SaveGame();
            }

            private static float Area3RespawnTimer = 0;
            /// <summary>
            /// Polls areas 1 to 5 in a fixed order, each only when unlocked. Each area's saved node
            /// is downcast to that area's type and passed to its update method. Each area's update
            /// runs at most once per FrameUpdate call.
            /// </summary>
            protected override void FrameUpdate()
            {
                base.FrameUpdate();
                DelayFrameUpdate(2);

                string aId = AreaData.Area1.UniqueId;
                if (Bbh.CurrentPlayer.AreaProgress.IsAreaUnlocked(aId))
                {
                    Area1InstanceData a1Inst1 = LgJsonNode.DownCast<Area1InstanceData>(Bbh.CurrentPlayer.AreaProgress.GetAreaInstanceInfo(aId), LgJsonNode.Permissions.ReadWrite);
                    Area1Update(a1Inst1);
                }

                aId = AreaData.Area2.UniqueId;
                if (Bbh.CurrentPlayer.AreaProgress.IsAreaUnlocked(aId))
                {
                    Area2InstanceData a2Inst = LgJsonNode.DownCast<Area2InstanceData>(Bbh.CurrentPlayer.AreaProgress.GetAreaInstanceInfo(aId), LgJsonNode.Permissions.ReadWrite);
                    Area2Update(a2Inst);
                }

                aId = AreaData.Area3.UniqueId;
                if (Bbh.CurrentPlayer.AreaProgress.IsAreaUnlocked(aId))
                {
                    Area3InstanceData a3Inst = LgJsonNode.DownCast<Area3InstanceData>(Bbh.CurrentPlayer.AreaProgress.GetAreaInstanceInfo(aId), LgJsonNode.Permissions.ReadWrite);
                    Area3Update(a3Inst);
                }

                aId = AreaData.Area4.UniqueId;
                if (Bbh.CurrentPlayer.AreaProgress.IsAreaUnlocked(aId))
                {
                    Area4InstanceData a4Inst = LgJsonNode.DownCast<Area4InstanceData>(Bbh.CurrentPlayer.AreaProgress.GetAreaInstanceInfo(aId), LgJsonNode.Permissions.ReadWrite);
                    Area4Update(a4Inst);
                }

                aId = AreaData.Area5.UniqueId;
                if (Bbh.CurrentPlayer.AreaProgress.IsAreaUnlocked(aId))
                {
                    Area5InstanceData a5Inst = LgJsonNode.DownCast<Area5InstanceData>(Bbh.CurrentPlayer.AreaProgress.GetAreaInstanceInfo(aId), LgJsonNode.Permissions.ReadWrite);
                    Area5Update(a5Inst);
                }
            }

            /// <summary>
            /// Routes a hunt result either to the area's monster buck, when the animal type equals
            /// the buck's MonsterType, or to the matching special entry. The buck is always moved
            /// to a new node by RecalcMonsterSpawn. A kill deactivates it and resets its health to
            /// -1, while a survival keeps it active and stores its final and starting health. A
            /// special that is killed or escapes goes inactive with its respawn delay; one that
            /// only flees is placed again at once by SpawnSpecial.
            /// </summary>
            private void SpecialAnimalHuntEndedHandler(BbhFsmMessages.HuntResults.SpecialAnimalResult m)
            {
                AreaData.AreaInfo aInfo = m.HuntInfo.GetAreaInfo();
                AreaInstanceData aInst = LgJsonNode.DownCast<AreaInstanceData>(Bbh.CurrentPlayer.AreaProgress.GetAreaInstanceInfo(aInfo.UniqueId), LgJsonNode.Permissions.ReadWrite);

                //special animal hunt ended, what should we do with this hunt
                if (m.SpecialAnimal == aInst.MonsterBuckData.MonsterType)
                {
                    //Monster Buck hunt ended!
                    if (aInst.MonsterBuckData.IsActive)
                    {
                        if (m.WasKilled)
                        {
                            LgBaseClass.Log("Recalculating monster buck next spawn");
                            Bbh.CharacterMessages.AddMessage(Bbh.Strings.Lookup("TITLE_RANGERSARAH"), Bbh.Strings.Lookup("ST_RANGERSARAH_MBUCKKILLED"), CharacterType.Ranger01);
                            // RecalcMonsterSpawn also sets NextSpawnTime to now plus the area's
                            // SpawnIntervalMins times 60. That becomes the respawn wait once
                            // IsActive is set false below.
                            RecalcMonsterSpawn(aInfo.GetMonsterSpawnLocations(), aInst);
                            aInst.MonsterBuckData.IsActive = false; //wait until a new one spawns?
                            aInst.MonsterBuckData.CurrentHealth = -1; //Destroy current health state (effectively killing it / respawning a fresh one)
                        }
                        else
                        {
                            LgBaseClass.Log("Moving monster - he didnt die!");
                            Bbh.CharacterMessages.AddMessage(Bbh.Strings.Lookup("TITLE_RANGERSARAH"), Bbh.Strings.Lookup("ST_RANGERSARAH_MBUCKESCAPE"), CharacterType.Ranger01);
                            // While the buck stays active, the NextSpawnTime written by
                            // RecalcMonsterSpawn is not consulted, because the area updates only
                            // test it for an inactive buck.
                            RecalcMonsterSpawn(aInfo.GetMonsterSpawnLocations(), aInst);
                            aInst.MonsterBuckData.IsActive = true;
                            aInst.MonsterBuckData.CurrentHealth = m.FinalHealth;
                            aInst.MonsterBuckData.StartHealth = m.StartHealth;
                        }
                    }
                    else
                    {
                        // The debug assert reports this case; the buck data is left unchanged.
                        LgBaseClass.DebugAssert(false, "Killed a monster that wasnt active?!");
                    }
                }
                else
                {
                    SpecialAnimalSpawnData special = null;
                    //Special Hunt Ended!
                    for (int i = 0; i < aInst.SpecialSpawnsData.Count; ++i)
                    {
                        // The node match uses Bbh.CurrentHunt rather than m.HuntInfo, so it
                        // depends on the current hunt still being the one that produced the
                        // message.
                        if (aInst.SpecialSpawnsData[i].SpawnLocation == Bbh.CurrentHunt.HuntInfo.UniqueId && aInst.SpecialSpawnsData[i].Animal == m.SpecialAnimal)
                        {
                            special = aInst.SpecialSpawnsData[i];
                            break;
                        }
                    }


                    // The assert does not stop execution; if no match is found, the handler
                    // returns without changing any special.
                    LgBaseClass.DebugAssert(special != null, "Can't find this special animal: " + m.SpecialAnimal);
                    if (special == null)
                    {
                        return;
                    }
                    // Kill example for a fox: KilledRespawnTimeMins 1200 gives NextSpawnTime = now
                    // + 72000. Setting IsActive false lets AreaUpdateSpecials place the fox again
                    // after that time.
                    if (m.WasKilled)
                    {
                        LgBaseClass.LogError("Special killed, setting up respawn: " + special.Animal);
                        special.IsActive = false;
                        special.FleeCount = 0;
                        special.NextSpawnTime = Bbh.Server.GetMostRecentServerTimestamp() + special.KilledRespawnTimeMins * 60;

                        AreaSpecificSpecialAnimalResult(aInfo, aInst, special, SpecialAnimalHuntResult.Killed);
                    }
                    else
                    {
                        special.FleeCount++;
                        // Example: a rabbit with FleeMax 1000 and FleeCount 4 moves to 5 and flees
                        // to a new node. A fox with FleeMax 1 reaches 1 on its first survival and
                        // escapes.
                        if (special.FleeCount >= special.FleeMax)
                        {
                            LgBaseClass.LogError("Special escaped successfully: " + special.Animal);
                            special.IsActive = false;
                            special.FleeCount = 0;
                            // Escape example for a wolf with the default of 5 minutes:
                            // NextSpawnTime = now + 300.
                            special.NextSpawnTime = Bbh.Server.GetMostRecentServerTimestamp() + special.EscapedSpawnTimeMins * 60;

                            AreaSpecificSpecialAnimalResult(aInfo, aInst, special, SpecialAnimalHuntResult.Escaped);
                        }
                        else
                        {
                            LgBaseClass.LogError("Special fleeing to new node: " + special.Animal);
                            // SpawnSpecial empties the old location and clears IsActive before
                            // drawing, so the animal's own node does not count as occupied; it may
                            // land back there unless the player is standing on it. If all 30 draws
                            // fail, the animal stays inactive and retries in 60 seconds.
                            SpawnSpecial(aInfo, aInst, special);
                            AreaSpecificSpecialAnimalResult(aInfo, aInst, special, SpecialAnimalHuntResult.Fled);
                        }
                    }

                }
            }

            /// <summary>
            /// Sends ranger messages for Area_0003 only; results in other areas produce nothing
            /// here. It runs after the entry has been updated, so a killed rabbit is already
            /// inactive when the active rabbits are counted.
            /// </summary>
            private void AreaSpecificSpecialAnimalResult(AreaData.AreaInfo aInfo, AreaInstanceData aInst, SpecialAnimalSpawnData special, 
                                                            SpecialAnimalHuntResult result)
            {
                if (aInfo.UniqueId == AreaData.Area3.UniqueId)
                {
                    if (special.Animal == AnimalType.Rabbit)
                    {
                        if (result == SpecialAnimalHuntResult.Killed)
                        {
                            //Rabbit Killed: If this one still exists, dont say anything.  If it's the last one, send the Ranger message!
                            int count = 0;
                            for (int i = 0; i < aInst.SpecialSpawnsData.Count; ++i)
                            {
                                if(aInst.SpecialSpawnsData[i].IsActive == true && aInst.SpecialSpawnsData[i].Animal == AnimalType.Rabbit)
                                {
                                    count++;
                                }
                            }

                            // Example: with three rabbits out, killing the first two leaves one
                            // active and sends no message. Killing the third leaves 0 active and
                            // sends it.
                            if(count == 0)
                            {
                                Bbh.CharacterMessages.AddMessage(Bbh.Strings.Lookup("TITLE_RANGERSARAH"), Bbh.Strings.Lookup("ST_RANGERSARAH_RABBITESCAPE"), CharacterType.Ranger01);
                            }
                        }
                    }
                    else if (special.Animal == AnimalType.Rare_White_Fox)
                    {
                        if (result == SpecialAnimalHuntResult.Escaped)
                        {
                            //Fox Escaped: Ranger Message
                            Bbh.CharacterMessages.AddMessage(Bbh.Strings.Lookup("TITLE_RANGERSARAH"), Bbh.Strings.Lookup("ST_RANGERSARAH_FOXESCAPE"), CharacterType.Ranger01);
                        }
                    }
                }
            }

            /// <summary>
            /// Re-enables any minigame whose cooldown has passed. A flag that is false and whose
            /// NextTime is below the current time becomes true in the area node and on the player,
            /// and the matching ready message is broadcast. The flag then blocks a repeat
            /// broadcast. An empty node returns without changes.
            /// </summary>
            private void Area1Update(Area1InstanceData data)
            {
                AreaData.AreaInfo aInfo = AreaData.GetAreaInfo(AreaData.Area1.UniqueId);

                if (data.IsNullOrEmpty())
                {
                    return;
                }

                // Example: a PappyNextTime of 1000900 and a server time of 1000901 reactivate
                // Pappy. At exactly 1000900 it waits for a later pass, since the test is strictly
                // greater.
                if (data.PappyIsActive == false && Bbh.Server.GetMostRecentServerTimestamp() > data.PappyNextTime)
                {
                    data.PappyIsActive = true;
                    Bbh.CurrentPlayer.PappyActive = true;
                    BroadcastMessage(BbhFsmMessages.Area.PappyReady.Create());
                }
                if (data.DuckHuntIsActive == false && Bbh.Server.GetMostRecentServerTimestamp() > data.DuckHuntNextTime)
                {
                    data.DuckHuntIsActive = true;
                    Bbh.CurrentPlayer.DuckHuntActive = true;
                    BroadcastMessage(BbhFsmMessages.Area.DuckHuntReady.Create());
                }
                if (data.TireFireIsActive == false && Bbh.Server.GetMostRecentServerTimestamp() > data.TireFireNextTime)
                {
                    data.TireFireIsActive = true;
                    Bbh.CurrentPlayer.TireFireActive = true;
                    BroadcastMessage(BbhFsmMessages.Area.TireFireReady.Create());
                }
                // Night of the Gnomes is compared against LgDateTime.GetSecondsFromEpoch instead
                // of the server timestamp used for the other minigames.
                if (data.NightOfTheGnomesIsActive == false && LgDateTime.GetSecondsFromEpoch() > data.NightOfTheGnomesNextTime)
                {
                    data.NightOfTheGnomesIsActive = true;
                    Bbh.CurrentPlayer.NightOfTheGnomesActive = true;
                    BroadcastMessage(BbhFsmMessages.Area.NightOfTheGnomesReady.Create());
                }
                if (data.SodaPultIsActive == false && Bbh.Server.GetMostRecentServerTimestamp() > data.SodaPultNextTime)
                {
                    data.SodaPultIsActive = true;
                    Bbh.CurrentPlayer.SodaPultActive = true;
                    BroadcastMessage(BbhFsmMessages.Area.SodaPultReady.Create());
                }
                if (data.ShootingShackIsActive == false && Bbh.Server.GetMostRecentServerTimestamp() > data.ShootingShackNextTime)
                {
                    data.ShootingShackIsActive = true;
                    Bbh.CurrentPlayer.ShootingShackActive = true;
                    BroadcastMessage(BbhFsmMessages.Area.ShootingShackReady.Create());
                }
            }

            /// <summary>
            /// Area_0002 has only a monster buck. On an empty node, the buck gets a location and a
            /// NextSpawnTime of 0, making it due at once. After that, an inactive buck spawns once
            /// the server time passes NextSpawnTime, with no check of the player's current area.
            /// The first spawn marks the HaveSpawnedMonsterBuckArea2 one-time event.
            /// </summary>
            private void Area2Update(Area2InstanceData aInst)
            {
                AreaData.AreaInfo aInfo = AreaData.GetAreaInfo(AreaData.Area2.UniqueId);

                if (aInst.IsNullOrEmpty())
                {
                    // RecalcMonsterSpawn also writes MonsterType and a future NextSpawnTime; the
                    // next line overrides that time so the first buck is due at once.
                    RecalcMonsterSpawn(aInfo.GetMonsterSpawnLocations(),aInst);
                    aInst.MonsterBuckData.NextSpawnTime = 0;
                }
                else
                {
                    if (aInst.MonsterBuckData.IsActive == false)
                    {
                        if (Bbh.Server.GetMostRecentServerTimestamp() > aInst.MonsterBuckData.NextSpawnTime)
                        {
                            //We have spawned!
                            SpawnMonsterBuck(aInfo, aInst);

                            // This runs after SpawnMonsterBuck, so the RecalcMonsterSpawn call
                            // inside it still sees the event as not yet happened. The first
                            // Area_0002 buck is therefore placed at the fixed Hunt_0021 id.
                            Bbh.PlayerProgression.SetHasHappened(BbhPlayerProgressionFsm.OneTimeEvent.HaveSpawnedMonsterBuckArea2);

                        }
                    }
                }
            }

            /// <summary>
            /// Like Area2Update, with two differences. The buck only spawns while the player's
            /// current map area is Area_0003. The special pool is generated when the node is empty
            /// or when its list has no entries. AreaUpdateSpecials runs on every call, after any
            /// generation.
            /// </summary>
            private void Area3Update(Area3InstanceData aInst)
            {
                AreaData.AreaInfo aInfo = AreaData.GetAreaInfo(AreaData.Area3.UniqueId);

                if (aInst.IsNullOrEmpty())
                {
                    RecalcMonsterSpawn(aInfo.GetMonsterSpawnLocations(), aInst);
                    aInst.MonsterBuckData.NextSpawnTime = 0;   //happens too early on level up
                    GenerateArea3SpecialCreatures(aInfo, aInst);
                }
                else
                {
                    // A buck that comes due while the player is elsewhere waits until the player's
                    // map area is Area_0003, then spawns on the next pass.
                    if (aInst.MonsterBuckData.IsActive == false && Bbh.CurrentPlayer.GetCurrentMapAreaId() == aInfo.UniqueId)
                    {
                        if (Bbh.Server.GetMostRecentServerTimestamp() > aInst.MonsterBuckData.NextSpawnTime)
                        {
                            //We have spawned!
                            SpawnMonsterBuck(aInfo, aInst);
                        }
                    }

                    //Fix old save data...  this pretty much only does anything the first time around.
                    if (aInst.SpecialSpawnsData.Count == 0)
                    {
                        // After generation the list holds four entries, so this branch does
                        // nothing on later passes.
                        GenerateArea3SpecialCreatures(aInfo, aInst);
                    }
                }

                AreaUpdateSpecials(aInfo, aInst);
            }

            /// <summary>
            /// Same flow as Area3Update, applied to Area_0004 with the cardinal and wolf pool.
            /// </summary>
            private void Area4Update(Area4InstanceData aInst)
            {
                AreaData.AreaInfo aInfo = AreaData.GetAreaInfo(AreaData.Area4.UniqueId);

                if (aInst.IsNullOrEmpty())
                {
                    RecalcMonsterSpawn(aInfo.GetMonsterSpawnLocations(), aInst);
                    aInst.MonsterBuckData.NextSpawnTime = 0;   //happens too early on level up
                    GenerateArea4SpecialCreatures(aInfo, aInst);
                }
                else
                {
                    if (aInst.MonsterBuckData.IsActive == false && Bbh.CurrentPlayer.GetCurrentMapAreaId() == aInfo.UniqueId)
                    {
                        if (Bbh.Server.GetMostRecentServerTimestamp() > aInst.MonsterBuckData.NextSpawnTime)
                        {
                            //We have spawned!
                            SpawnMonsterBuck(aInfo, aInst);
                        }
                    }

                    //Fix Old save data...  this pretty much only does anything the first time around.
                    if (aInst.SpecialSpawnsData.Count == 0)
                    {
                        GenerateArea4SpecialCreatures(aInfo, aInst);
                    }
                }

                AreaUpdateSpecials(aInfo, aInst);
            }

            /// <summary>
            /// Same flow again, applied to Area_0005 with the cougar and raccoon pool.
            /// </summary>
            private void Area5Update(Area5InstanceData aInst)
            {
                AreaData.AreaInfo aInfo = AreaData.GetAreaInfo(AreaData.Area5.UniqueId);

                if (aInst.IsNullOrEmpty())
                {
                    RecalcMonsterSpawn(aInfo.GetMonsterSpawnLocations(), aInst);
                    aInst.MonsterBuckData.NextSpawnTime = 0;   //happens too early on level up
                    GenerateArea5SpecialCreatures(aInfo, aInst);
                }
                else
                {
                    if (aInst.MonsterBuckData.IsActive == false && Bbh.CurrentPlayer.GetCurrentMapAreaId() == aInfo.UniqueId)
                    {
                        if (Bbh.Server.GetMostRecentServerTimestamp() > aInst.MonsterBuckData.NextSpawnTime)
                        {
                            //We have spawned!
                            SpawnMonsterBuck(aInfo, aInst);
                        }
                    }

                    //Fix old save data...  this pretty much only does anything the first time around.
                    if (aInst.SpecialSpawnsData.Count == 0)
                    {
                        GenerateArea5SpecialCreatures(aInfo, aInst);
                    }
                }

                AreaUpdateSpecials(aInfo, aInst);
            }

            /// <summary>
            /// Appends four entries: one rare white fox with FleeMax 1, and three rabbits with
            /// FleeMax 1000 that share one location string. Tunables supply the location strings
            /// and delays. Only the fox gets an initial delay, default 1.5 minutes, or 90 seconds.
            /// The rabbits become due once the server time passes their creation time. The location
            /// tunables are read without a default, and CreateSpecial asserts they are not empty.
            /// </summary>
            private void GenerateArea3SpecialCreatures(AreaData.AreaInfo info, AreaInstanceData data)
            {
                //Fox spawns
                string spawnLocations = Bbh.GameTunables.GetValue<string>("SpecialAnimal_Area_0003_RareWhiteFoxSpawns");
                float escapeTimeMins = Bbh.GameTunables.GetValue<float>("SpecialAnimal_Area_0003_RareWhiteFoxEscapeMins", 15f);
                float killedTimeMins = Bbh.GameTunables.GetValue<float>("SpecialAnimal_Area_0003_RareWhiteFoxKilledMins", 1200f);
                float initialspawnDelayMins = Bbh.GameTunables.GetValue<float>("FoxInitialDelayMins", 1.5f);
                CreateSpecial(info, data, spawnLocations, AnimalType.Rare_White_Fox, 1, escapeTimeMins, killedTimeMins, initialspawnDelayMins);


                //Rabbit spawns
                spawnLocations = Bbh.GameTunables.GetValue<string>("SpecialAnimal_Area_0003_RabbitSpawns");
                escapeTimeMins = Bbh.GameTunables.GetValue<float>("SpecialAnimal_Area_0003_RabbitEscapeMins", 5f);
                killedTimeMins = Bbh.GameTunables.GetValue<float>("SpecialAnimal_Area_0003_RabbitKilledMins", 5f);
                CreateSpecial(info, data, spawnLocations, AnimalType.Rabbit, 1000, escapeTimeMins, killedTimeMins);     //max 1k flees then escapes
                CreateSpecial(info, data, spawnLocations, AnimalType.Rabbit, 1000, escapeTimeMins, killedTimeMins);
                CreateSpecial(info, data, spawnLocations, AnimalType.Rabbit, 1000, escapeTimeMins, killedTimeMins);
            }

            /// <summary>
            /// Appends a rare cardinal and three wolves, all due once the server time passes their
            /// creation time. The cardinal has FleeMax 1, with defaults of 10 minutes after an
            /// escape and 1200 after a kill. The wolves have FleeMax 1000, with 5 minutes for both.
            /// </summary>
            private void GenerateArea4SpecialCreatures(AreaData.AreaInfo info, AreaInstanceData data)
            {
                //Cardinal Spawn
                string spawnLocations = Bbh.GameTunables.GetValue<string>("SpecialAnimal_Area_0004_CardinalSpawns");
                float escapeTimeMins = Bbh.GameTunables.GetValue<float>("SpecialAnimal_Area_0004_CardinalEscapeMins", 10f);
                float killedTimeMins = Bbh.GameTunables.GetValue<float>("SpecialAnimal_Area_0004_CardinalKilledMins", 1200f);
                CreateSpecial(info, data, spawnLocations, AnimalType.Rare_Cardinal, 1, escapeTimeMins, killedTimeMins);      //No initial delay for this guy

                //Wolf Spawns
                spawnLocations = Bbh.GameTunables.GetValue<string>("SpecialAnimal_Area_0004_WolfSpawns");
                escapeTimeMins = Bbh.GameTunables.GetValue<float>("SpecialAnimal_Area_0004_WolfEscapeMins", 5f);
                killedTimeMins = Bbh.GameTunables.GetValue<float>("SpecialAnimal_Area_0004_WolfKilledMins", 5f);
                CreateSpecial(info, data, spawnLocations, AnimalType.Wolf, 1000, escapeTimeMins, killedTimeMins);
                CreateSpecial(info, data, spawnLocations, AnimalType.Wolf, 1000, escapeTimeMins, killedTimeMins);
                CreateSpecial(info, data, spawnLocations, AnimalType.Wolf, 1000, escapeTimeMins, killedTimeMins);
            }

            /// <summary>
            /// Appends a rare black cougar (FleeMax 1, defaults of 10 and 1200 minutes) and three
            /// raccoons (FleeMax 1000, 5 and 5 minutes), with no initial delay for any of them.
            /// </summary>
            private void GenerateArea5SpecialCreatures(AreaData.AreaInfo info, AreaInstanceData data)
            {
                //Cougar Spawn
                string spawnLocations = Bbh.GameTunables.GetValue<string>("SpecialAnimal_Area_0005_CougarSpawns");
                float escapeTimeMins = Bbh.GameTunables.GetValue<float>("SpecialAnimal_Area_0005_CougarEscapeMins", 10f);
                float killedTimeMins = Bbh.GameTunables.GetValue<float>("SpecialAnimal_Area_0005_CougarKilledMins", 1200f);
                CreateSpecial(info, data, spawnLocations, AnimalType.Rare_Black_Cougar, 1, escapeTimeMins, killedTimeMins);      //No initial delay for this guy

                //Raccoon Spawns
                spawnLocations = Bbh.GameTunables.GetValue<string>("SpecialAnimal_Area_0005_RaccoonSpawns");
                escapeTimeMins = Bbh.GameTunables.GetValue<float>("SpecialAnimal_Area_0005_RaccoonEscapeMins", 5f);
                killedTimeMins = Bbh.GameTunables.GetValue<float>("SpecialAnimal_Area_0005_RaccoonKilledMins", 5f);
                CreateSpecial(info, data, spawnLocations, AnimalType.Raccoon, 1000, escapeTimeMins, killedTimeMins);
                CreateSpecial(info, data, spawnLocations, AnimalType.Raccoon, 1000, escapeTimeMins, killedTimeMins);
                CreateSpecial(info, data, spawnLocations, AnimalType.Raccoon, 1000, escapeTimeMins, killedTimeMins);
            }

            /// <summary>
            /// Tries to place every inactive special whose NextSpawnTime has passed. Entries are
            /// handled in list order, and each successful placement marks its node occupied, so
            /// later entries in the same pass avoid it.
            /// </summary>
            private void AreaUpdateSpecials(AreaData.AreaInfo info, AreaInstanceData data)
            {
                for (int i = 0; i < data.SpecialSpawnsData.Count; ++i)
                {
                    if (data.SpecialSpawnsData[i].IsActive == false && Bbh.Server.GetMostRecentServerTimestamp() > data.SpecialSpawnsData[i].NextSpawnTime)
                    {
                        SpawnSpecial(info, data, data.SpecialSpawnsData[i]);
                    }
                }
            }

            /// <summary>
            /// Appends a new entry that starts inactive, because IsActive is never written here and
            /// reads as false. NextSpawnTime is creation time plus initialSpawnDelayMins times 60;
            /// a delay of 1.5 gives +90. SpawnLocation stays empty until SpawnSpecial chooses one.
            /// </summary>
            private void CreateSpecial(AreaData.AreaInfo aInfo, AreaInstanceData aInst, string locationsArray, AnimalType animal, int fleeMax, float escapeSpawnTime, float killedSpawnTime, float initialSpawnDelayMins = 0)
            {
                SpecialAnimalSpawnData data = aInst.SpecialSpawnsData.AddNew();
                data.NextSpawnTime = Bbh.Server.GetMostRecentServerTimestamp() + initialSpawnDelayMins * 60;
                data.Animal = animal;
                LgBaseClass.DebugAssert(!String.IsNullOrEmpty(locationsArray), "Need valid locations!");
                data.LocationsStringArray = locationsArray;
                data.FleeMax = fleeMax;
                data.EscapedSpawnTimeMins = escapeSpawnTime;
                data.KilledRespawnTimeMins = killedSpawnTime;
                data.AreaUid = aInfo.UniqueId;
            }

            /// <summary>
            /// Draws up to 30 random nodes from the pipe-separated list and takes the first one
            /// IsGoodSpawnNode accepts, marking the entry active with NextSpawnTime 0. The entry is
            /// cleared first, so a failed call never leaves it active at a stale node. On failure,
            /// NextSpawnTime moves 60 seconds ahead.
            /// </summary>
            private void SpawnSpecial(AreaData.AreaInfo aInfo, AreaInstanceData aInst, SpecialAnimalSpawnData spawnData)
            {
                string[] parsedLocations = spawnData.LocationsStringArray.Split('|');
                // Clearing IsActive here matters for the flee path, where the entry arrives still
                // active.
                spawnData.SpawnLocation = String.Empty;
                spawnData.IsActive = false;

                //Attempt to find a node that isnt occupied with a monster buck or other special in this area.
                for (int i = 0; i < 30; ++i)
                {
                    // Draws can repeat the same node, so with a short list of mostly occupied
                    // nodes all 30 attempts can fail.
                    string randomHuntPos = parsedLocations[LgRandom.RandomInt( 0, parsedLocations.Length-1)];
                    if (IsGoodSpawnNode(randomHuntPos,aInst))
                    {
                        LgBaseClass.LogWarning("Spawing special: " + spawnData.Animal);
                        spawnData.SpawnLocation = randomHuntPos;
                        spawnData.IsActive = true;
                        spawnData.NextSpawnTime = 0;
                        break;
                    }
                }

                //Failure to spawn a creature now gets a new time of 60 seconds later
                if (spawnData.IsActive == false)
                {
                    spawnData.NextSpawnTime = Bbh.Server.GetMostRecentServerTimestamp() + 60;
                }
            }

            /// <summary>
            /// Rejects the node the player is currently on, the node of an active monster buck, and
            /// any node held by an active special. Inactive entries do not block a node, even when
            /// they still hold a location string.
            /// </summary>
            private bool IsGoodSpawnNode(string node, AreaInstanceData area)
            {
                bool result = true;

                //dont spawn on the node I'm currently hanging out at.
                if(node == Bbh.CurrentPlayer.MapPositionHuntUid)
                {
                    result = false;
                }   

                //check against monster buck
                if(area.MonsterBuckData.IsActive && node == area.MonsterBuckData.SpawnLocation)
                {
                    result = false;
                }

                //check against special animals
                for (int i = 0; i < area.SpecialSpawnsData.Count; ++i)
                {
                    if (area.SpecialSpawnsData[i].IsActive == true && area.SpecialSpawnsData[i].SpawnLocation == node)
                    {
                        result = false;
                        break;
                    }    
                }

                return result;
            }

            /// <summary>
            /// Announces the buck with a ranger message and a MonsterSpawned broadcast, then picks
            /// its node with RecalcMonsterSpawn. That call also writes a future NextSpawnTime,
            /// which is overwritten here with 0. The buck goes active with health -1, marking it as
            /// fresh.
            /// </summary>
            private void SpawnMonsterBuck(AreaData.AreaInfo aInfo, AreaInstanceData aInst)
            {

                MonsterBuckSpawnData sData = aInst.MonsterBuckData;

                LgBaseClass.LogWarning("Spawing monster buck!");
                Bbh.CharacterMessages.AddMessage(Bbh.Strings.Lookup("TITLE_RANGERSARAH"), Bbh.Strings.Lookup("ST_RANGERSARAH_MBUCK4") + " " + aInfo.Name + ". " + Bbh.Strings.Lookup("ST_RANGERSARAH_MBUCK5"), CharacterType.Ranger01);
                BroadcastMessage(BbhFsmMessages.Area.MonsterSpawned.Create(aInfo.UniqueId));

                RecalcMonsterSpawn(aInfo.GetMonsterSpawnLocations(), aInst);
                sData.NextSpawnTime = 0;
                sData.IsActive = true;
                sData.CurrentHealth = -1;
            }

            /// <summary>
            /// Keeps drawing random nodes from locations until one passes IsGoodSpawnNode and has
            /// hunt data. For that node it sets NextSpawnTime to now plus the area's
            /// SpawnIntervalMins times 60, so an interval of 45 gives +2700. MonsterType is taken
            /// from the area.
            /// </summary>
            private void RecalcMonsterSpawn(string[] locations, AreaInstanceData areaData)
            {
                MonsterBuckSpawnData sData = areaData.MonsterBuckData;
                bool havePicked = false;

                while (havePicked == false)
                {
                    string randomHuntPos = locations[LgRandom.RandomInt( 0, locations.Length-1)];
                    // Clearing the location at the start of each draw means the buck's own old
                    // node is not blocked by itself in IsGoodSpawnNode.
                    sData.SpawnLocation = String.Empty;

                    if (IsGoodSpawnNode(randomHuntPos, areaData))
                    {
                        HuntData.HuntInfo hinfo = HuntData.GetHuntById(randomHuntPos);

                        LgBaseClass.DebugAssert(hinfo != null, "Invalid hunt provided!? : " + randomHuntPos);
                        if (hinfo != null)
                        {
                            sData.NextSpawnTime = Bbh.Server.GetMostRecentServerTimestamp() + hinfo.GetAreaInfo().SpawnIntervalMins * 60;
                            sData.MonsterType = hinfo.GetAreaInfo().MonsterType;

                            string hInfoUid = hinfo.UniqueId;

                            //Early game check for intro spawn
                            if(!Bbh.PlayerProgression.HasEverHappened(BbhPlayerProgressionFsm.OneTimeEvent.HaveSpawnedMonsterBuckArea2) && hinfo.GetAreaInfo().UniqueId == AreaData.Area2.UniqueId)
                            {
                                // Until HaveSpawnedMonsterBuckArea2 has happened, any pick in
                                // Area_0002 is replaced by this fixed hunt id. NextSpawnTime and
                                // MonsterType still come from the randomly drawn hunt.
                                hInfoUid = "Hunt_0021";
                                LgBaseClass.LogError("Overriding the first monster spawn...");
                            }

                            LgBaseClass.LogError("MonsterSPawnInfo: Hinfo = " + hinfo.UniqueId + ", area = " + hinfo.GetAreaInfo().UniqueId + ", spawnLoc = " + hInfoUid);

                            sData.SpawnLocation = hInfoUid;

                            havePicked = true;
                            break;
                        }
                    }
                }
            }
        }
    }
}
