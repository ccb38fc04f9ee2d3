/*
 * Loads map area rows from the AreaData sheet into a dictionary keyed by each row's UniqueId and
 * into a list kept in load order, then serves them to callers. Init must run before any lookup,
 * because both collections are null until then. AreaInfo exposes one row's fields, including its
 * monster spawning data and the critter types allowed to spawn there.
 */
using System;
using System.Collections.Generic;
using BelviMex.CoreClasses;

namespace BbhGame
{
    public class AreaData : LgBaseClass
    {
        /// <summary>
        /// Keyed by the UniqueId field read from each row, not by the sheet key used to fetch that
        /// row.
        /// </summary>
        static Dictionary<string, AreaInfo> _AreaDict;
        /// <summary>
        /// The same rows in GetKeys order; GetAllAreas hands out copies of it.
        /// </summary>
        static List<AreaInfo> _AllAreas;

        public AreaData()
        {
        }

        //* Static functions *//

        public static AreaInfo GetAreaInfo(string areaId)
        {
            // An unknown id only asserts in debug, and reads as null.
            DebugAssert(_AreaDict.ContainsKey(areaId), "Area not defined: " + areaId);
            return _AreaDict.ContainsKey(areaId) ? _AreaDict[areaId] : null;
        }

        public static AreaInfo[] GetAllAreas()
        {
            // List.ToArray returns a new array on each call, so callers can change it without
            // touching the stored list, at the cost of one allocation per call.
            return _AllAreas.ToArray();
        }

        /// <summary>
        /// The five map areas by number, looked up by their sheet ids Area_0001..Area_0005.
        /// </summary>
        public static AreaInfo Area1 { get { return GetAreaInfo("Area_0001"); } }
        public static AreaInfo Area2 { get { return GetAreaInfo("Area_0002"); } }
        public static AreaInfo Area3 { get { return GetAreaInfo("Area_0003"); } }
        public static AreaInfo Area4 { get { return GetAreaInfo("Area_0004"); } }
        public static AreaInfo Area5 { get { return GetAreaInfo("Area_0005"); } }

        //* Static load from xls *//

        public static void Init()
        {
            // Initialize data
            _AreaDict = new Dictionary<string, AreaInfo>();
            _AllAreas = new List<AreaInfo>();

            // Load the data from xls
            LgSerializedXls.DictionarySheet sheet = Bbh.XlsData.GetDictionarySheet("AreaData", "UniqueId");
            Assert(sheet != null, "AreaData sheet is missing from xls data?!");
            string[] allRowIds = sheet.GetKeys();

            for (int i = 0; i < allRowIds.Length; i++)
            {
                AreaInfo areaInfo = sheet.GetRow<AreaInfo>(allRowIds[i]);
                // Dictionary.Add throws if two rows share a UniqueId, which stops Init with the
                // dictionary and list partly filled; the list add for that row does not run.
                _AreaDict.Add(areaInfo.UniqueId, areaInfo);
                _AllAreas.Add(areaInfo);
            }
        }

        //* AreaInfo Class *//

        public class AreaInfo : LgJsonParamsDictionary
        {
            public AreaInfo()
            {
            }

            internal string UniqueId
            {
                get { return GetValue("UniqueId", string.Empty); }
                set { SetValue("UniqueId", value); }
            }

            public string Name
            {
                get { return GetValue("Name", string.Empty); }
                set { SetValue("Name", value); }
            }

            public AnimalType MonsterType
            {
                get { return GetValue("MonsterType", AnimalType.None); }
                set { SetValue("MonsterType", value); }
            }

            public float SpawnIntervalMins
            {
                // Backed by the MonsterSpawnIntervalMins key rather than a key that matches the
                // property name, so the sheet column must use that name.
                get { return GetValue("MonsterSpawnIntervalMins", 0f); }
                set { SetValue("MonsterSpawnIntervalMins", value); }
            }

            public int Tier
            {
                get { return GetValue("Tier", 0); }
                set { SetValue("Tier", value); }
            }

            public int AvgHuntRewardCash
            {
                get { return GetValue("AvgHuntRewardCash", 0); }
                set { SetValue("AvgHuntRewardCash", value); }
            }

            public string[] GetMonsterSpawnLocations()
            {
                // Uses the TryGet form, unlike GetSpawnableCritters, which reads its list with
                // GetAsStringArray.
                return TryGetAsStringArray("MonsterSpawnLocations");
            }

            public AnimalType[] GetSpawnableCritters()
            {
                // Each name goes through Enum.Parse, which matches enum names case-sensitively.
                // The catch skips names that fail to parse, and None is dropped, so a list holding
                // only "None" and an unknown name yields an empty array.
                string[] names = GetAsStringArray("SpawnableCritters");
                List<AnimalType> types = new List<AnimalType>();
                for (int i = 0; i < names.Length; i++)
                {
                    try
                    {
                        AnimalType type = (AnimalType)Enum.Parse(typeof(AnimalType), names[i]);
                        if (type != AnimalType.None)
                        {
                            types.Add(type);
                        }
                    }
                    catch (Exception)
                    {
                        //* Invalid enum value
                    }
                }
                return types.ToArray();
            }
        }
    }
}
