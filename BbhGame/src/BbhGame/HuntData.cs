/*
 * Loads every hunt row from the HuntData spreadsheet, with its override sheet merged in, into a
 * static table keyed by unique id. The table serves lookups by id, by map node or by enumeration
 * position, and can return the full list. Each HuntInfo reads its columns through typed getters
 * and turns its stored ids into objective and area records on request. GetAssetsList gathers, per
 * asset bundle, the animal, monster buck and environment prefabs a hunt needs, and HuntAssets
 * drops repeated prefabs. Init must run before any lookup, since every static method reads the
 * table it creates.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using BelviMex.CoreClasses;

namespace BbhGame
{
    public class HuntData : LgBaseClass
    {
        /// <summary>
        /// Filled only by Init, which replaces it with a new dictionary; until then it is null and
        /// lookups fail.
        /// </summary>
        private static Dictionary<string, HuntInfo> _AllHuntsById;

        /// <summary>
        /// One row of the hunt sheet. Several properties read columns whose names differ from the
        /// property, such as TransportNode, Type and Area, so renaming a column means changing the
        /// key string, not the property.
        /// </summary>
        public class HuntInfo : LgJsonParamsDictionary
        {
            public string     UniqueId              { get { return GetValue<string>("UniqueId", string.Empty); } set { SetValue<string>("UniqueId", value); } }
            public string     DisplayName           { get { return GetValue<string>("DisplayName", string.Empty); } set { SetValue<string>("DisplayName", value); } }
            /// <summary>
            /// Objective and area ids stay private; callers get the resolved records from
            /// GetPrimaryObjective, GetSecondaryObjective and GetAreaInfo instead.
            /// </summary>
            private   string  PrimaryObjective      { get { return GetValue<string>("PrimaryObjective", string.Empty); } set { SetValue<string>("PrimaryObjective", value); } }
            private   string  SecondaryObjective    { get { return GetValue<string>("SecondaryObjective", string.Empty); } set { SetValue<string>("SecondaryObjective", value); } }
            public string     SpawnLocation         { get { return GetValue<string>("SpawnLocation", string.Empty); } set { SetValue<string>("SpawnLocation", value); } }
            public string     MapNodeId             { get { return GetValue<string>("MapNodeId", string.Empty); } set { SetValue<string>("MapNodeId", value); } }
            public bool       MustBeatPrimary       { get { return GetValue<bool>("MustBeatPrimary", false); }     set { SetValue<bool>("MustBeatPrimary", value); } }
            public bool       TransportationNode    { get { return GetValue<bool>("TransportNode", false); }       set { SetValue<bool>("TransportNode", value); } }
            public int        Difficulty            { get { return GetValue<int>("Difficulty", 1); }               set { SetValue<int>("Difficulty", value); } }
            public GunType    PrimaryWeapon         { get { return GetValue<GunType>("PrimaryWeapon", GunType.Rifle); } set { SetValue<GunType>("PrimaryWeapon", value); } }
            public ActivityType ActivityType        { get { return GetValue<ActivityType>("Type", BbhGame.ActivityType.None); } set { SetValue<ActivityType>("Type", value); } }
            public HuntLocation Location            { get { return GetValue<HuntLocation>("Location", HuntLocation.None); } set { SetValue<HuntLocation>("Location", value); } }
            public AnimalBaseType TrophyBaseType    { get { return GetValue<AnimalBaseType>("TrophyBaseType", AnimalBaseType.None); } set { SetValue<AnimalBaseType>("TrophyBaseType", value); } }
            private   string  AreaUniqueId          { get { return GetValue<string>("Area", string.Empty); } set { SetValue<string>("Area", value); } }
            public string     HuntHint              { get { return GetValue<string>("HuntHint", string.Empty); } set { SetValue<string>("HuntHint", value); } }
            /// <summary>
            /// These defaults give thresholds of 1000, 2000 and 3000 when the row leaves the
            /// columns blank.
            /// </summary>
            public int        OneStarScore          { get { return GetValue<int>("OneStarScore", 1000); } set { SetValue<int>("OneStarScore", value); } }
            public int        TwoStarScore          { get { return GetValue<int>("TwoStarScore", 2000); } set { SetValue<int>("TwoStarScore", value); } }
            public int        ThreeStarScore        { get { return GetValue<int>("ThreeStarScore", 3000); } set { SetValue<int>("ThreeStarScore", value); } }

            /// <summary>
            /// Builds a fresh asset set from three sources in turn. First come the animal types the
            /// spawn data lists for this hunt's Location and SpawnLocation, then the area's monster
            /// buck when its status is active, then the location's environment prefab. Entries are
            /// grouped under each item's BundleSource.
            /// </summary>
            public HuntAssets GetAssetsList()
            {
                HuntData.HuntAssets asset = LgJsonNode.Create<HuntAssets>(LgJsonNode.Permissions.OwnsChildren);

                HuntInstance.HuntInstanceData huntInstanceData = SpawnDataLoader.GetHuntInstanceSpawnByLocation(Location, SpawnLocation);
                // AnimalType.None slots are skipped, so empty slots in the spawn data add nothing.
                for(int i = 0; i < huntInstanceData.AnimalTypes.Count; ++i)
                {
                    AnimalType animalType = huntInstanceData.AnimalTypes[i];
                    if(animalType != AnimalType.None)
                    {
                        AnimalData.AnimalInfo animalInfo = AnimalData.GetAnimalByType(animalType);
                        // Regular animals get their prefab name from AnimalData, while the monster
                        // buck below uses its enum name itself as the prefab name.
                        BundledContentData.BundledItemInfo animalBundledItemInfo = BundledContentData.GetBundledContentByPrefab(animalInfo.PrefabName);
                        asset.AddBundledItem(animalBundledItemInfo.BundleSource, animalBundledItemInfo);
                    }
                }

                // The monster buck status is read live from the area state machine, so the result
                // depends on when this method is called.
                BbhAreaUpdaterFsm.MonsterBuckSpawnData monsterBuckSpawnData = Bbh.AreaFsm.GetAreaMonsterBuckStatus(GetAreaInfo().UniqueId);
                if(monsterBuckSpawnData.IsActive)
                {
                    AnimalType animalType = monsterBuckSpawnData.MonsterType;
                    if(animalType != AnimalType.None)
                    {
                        BundledContentData.BundledItemInfo animalBundledItemInfo = BundledContentData.GetBundledContentByPrefab(animalType.ToString());
                        asset.AddBundledItem(animalBundledItemInfo.BundleSource, animalBundledItemInfo);
                    }
                }

                //environment
                BundledContentData.BundledItemInfo environmentBundledItemInfo = BundledContentData.GetBundledContentByPrefab(Location + "_Environment");
                // The environment prefab name is the Location enum name followed by _Environment,
                // so a location whose name is X looks up X_Environment.
                asset.AddBundledItem(environmentBundledItemInfo.BundleSource, environmentBundledItemInfo);

                return asset;
            }
            public HuntObjectivesData.HuntObjectiveInfo GetPrimaryObjective()
            {
                return HuntObjectivesData.GetHuntObjectiveById(PrimaryObjective);
            }
            public HuntObjectivesData.HuntObjectiveInfo GetSecondaryObjective()
            {
                return HuntObjectivesData.GetHuntObjectiveById(SecondaryObjective);
            }
            public AreaData.AreaInfo GetAreaInfo()
            {
                return AreaData.GetAreaInfo(AreaUniqueId);
            }
            /// <summary>
            /// A hunt counts as unlocked when the player has unlocked the area named in its Area
            /// column.
            /// </summary>
            public bool IsUnlocked()
            {
                return Bbh.CurrentPlayer.AreaProgress.IsAreaUnlocked(GetAreaInfo().UniqueId);
            }

            /// <summary>
            /// Checks thresholds from highest to lowest and returns the first one met. With the
            /// defaults, a score of 2500 fails 3000, passes 2000 and gets 2 stars, while 999 gets
            /// 0.
            /// </summary>
            public int GetStarCountForScore(int score)
            {
                int rating = 0;

                if (score >= ThreeStarScore)
                {
                    rating = 3;
                }
                else if(score >= TwoStarScore)
                {
                    rating = 2;
                }
                else if (score >= OneStarScore)
                {
                    rating = 1;
                }

                return rating;
            }
        }

        /// <summary>
        /// Maps each bundle id to the list of items wanted from that bundle.
        /// </summary>
        public class HuntAssets : LgJsonDictionary
        {
            /// <summary>
            /// Looks up the list stored under bundleUid and scans it; an item whose Prefab already
            /// appears in that same list is logged and not added again. The check is per bundle, so
            /// the same prefab under two different bundle ids is kept in both.
            /// </summary>
            public void AddBundledItem(string bundleUid, BundledContentData.BundledItemInfo item)
            {
                bool allreadyExsists = false;
                BundledItems list = GetNode<BundledItems>(bundleUid);
                for(int i = 0; i < list.Count; ++i)
                {
                    if(list[i].Prefab == item.Prefab)
                    {
                        LogWarning("Ignoring duplicate prefab request: " + item.Prefab);
                        allreadyExsists = true;
                        break;
                    }
                }

                if(!allreadyExsists)
                {
                    list.Add(item);
                }
            }
            public BundledItems GetItemsForBundle( string bundle )
            {
                return GetNode<BundledItems>(bundle);
            }
        }
        public class BundledItems : LgJsonArray<BundledContentData.BundledItemInfo>
        {
        }

        /// <summary>
        /// Returns null and logs an error when the id is absent and also when the lookup throws. A
        /// throw happens, for example, on a null id, which Dictionary rejects, or when Init has not
        /// run and the table is null.
        /// </summary>
        static public HuntInfo GetHuntById(string id)
        {
            HuntInfo info = null;
            try
            {
                if (_AllHuntsById.ContainsKey(id))
                {
                    info = _AllHuntsById[id];
                }
                else
                {
                    LogError("Tried to get a non-existent hunt with id: " + id);
                }
            }
            catch
            {
                LogError("Tried to get a non-existent hunt with id: " + id);
            }
            return info;
        }

        /// <summary>
        /// Linear scan that returns the first hunt whose MapNodeId matches. If several hunts share
        /// a node, the dictionary's enumeration order decides which one wins. No match logs an
        /// error and returns null.
        /// </summary>
        static public HuntInfo GetHuntByMapNodeId(string mapId)
        {
            HuntInfo returnInfo = null;

            foreach (KeyValuePair<string, HuntInfo> entry in _AllHuntsById)
            {
                HuntInfo info = entry.Value;
                if (info.MapNodeId == mapId)
                {
                    returnInfo = info;
                    break;
                }
            }

            if (returnInfo == null)
            {
                LogError("GetHuntByMapNodeId failed trying to get id: " + mapId);    
            }

            return returnInfo;
        }

        /// <summary>
        /// Counts entries in the dictionary's enumeration order, starting from -1 so the first
        /// entry gets index 0. An index below 0, or at or beyond GetHuntCount, never matches, logs
        /// an error and returns null.
        /// </summary>
        static public HuntInfo GetHuntByIndex(int index)
        {
            HuntInfo returnInfo = null;

			int i = -1;
			foreach( KeyValuePair<string, HuntInfo> entry in _AllHuntsById )
			{
				++i;

				if( i == index )
				{
					returnInfo = entry.Value;

					break;
				}
			}

			if( returnInfo == null )
			{
				LogError( "GetHuntByIndex failed trying to get index: " + index );
			}

			return returnInfo;
        }

        static public int GetHuntCount()
        {
            return _AllHuntsById.Count;
        }

        /// <summary>
        /// Returns a new list on each call, so callers may add or remove entries without touching
        /// the table; the HuntInfo objects themselves are shared.
        /// </summary>
        static public List<HuntInfo> GetAllHuntInfos()
        {
            List<HuntInfo> huntInfos = new List<HuntInfo>();

            foreach (KeyValuePair<string, HuntInfo> entry in _AllHuntsById)
            {
                HuntInfo info = entry.Value;
                huntInfos.Add(info);
            }

            return huntInfos;
        }

        /// <summary>
        /// Rebuilds the table from scratch, so calling it again discards earlier entries.
        /// </summary>
        static public void Init()
        {
            _AllHuntsById = new Dictionary<string, HuntInfo>();
            LgSerializedXls.DictionarySheet sheet = Bbh.XlsData.GetDictionarySheet("HuntData", "UniqueId");
            Assert(sheet != null, "HuntData sheet is missing from xls data?!");

            //Let's merge from the overrides sheet into the main hunt data sheet.
            Bbh.XlsData.MergeOverridesToSheet(sheet, BbhMainFsm.GetOverrideSheet("HuntData"));
            
            //Load up our array.
            string[] keys = sheet.GetKeys();
            // Rows are read after the override merge, so each HuntInfo sees the merged values;
            // Dictionary.Add throws if a key repeats.
            for (int i = 0; i < keys.Length; ++i)
            {
                HuntInfo info = sheet.GetRow<HuntInfo>(keys[i]);
                _AllHuntsById.Add(keys[i], info);
            }
        }

    }
}
