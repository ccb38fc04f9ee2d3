/*
 * Loads the MiniGame sheet into a static table of minigame records keyed by unique id. The table
 * serves lookups by id or by activity type, and can return the full list. Each MinigameInfo reads
 * its columns on access; Enabled and EditorEnabled default to true, while cost, currency and text
 * fields default to zero, None or empty. Init must run before any lookup.
 */
using System;
using System.Collections.Generic;

using BelviMex.CoreClasses;

namespace BbhGame
{
    public class MinigameData : LgBaseClass
    {
        private static Dictionary<string, MinigameInfo> _AllMinigamesById;

        public class MinigameInfo : LgJsonDictionary
        {
            public string UniqueId { get { return GetValue<string>("UniqueId", string.Empty); } set { SetValue<string>("UniqueId", value); } }
            public string DisplayName { get { return GetValue<string>("DisplayName", string.Empty); } set { SetValue<string>("DisplayName", value); } }
            public string Description { get { return GetValue<string>("Description", string.Empty); } set { SetValue<string>("Description", value); } }
            public bool EditorEnabled { get { return GetValue<bool>("EditorEnabled", true); } set { SetValue<bool>("EditorEnabled", value); } }
            public bool Enabled { get { return GetValue<bool>("Enabled", true); } set { SetValue<bool>("Enabled", value); } }
            public string IconName { get { return GetValue<string>("IconName", string.Empty); } set { SetValue<string>("IconName", value); } }
            public string AmmoIconName { get { return GetValue<string>("AmmoIconName", string.Empty); } set { SetValue<string>("AmmoIconName", value); } }
            public int Cost { get { return GetValue<int>("Cost", 0); } set { SetValue<int>("Cost", value); } }
            public CurrencyType CostType { get { return GetValue<CurrencyType>("CostType", CurrencyType.None); } set { SetValue<CurrencyType>("CostType", value); } }
            public string HuntId { get { return GetValue<string>("HuntId", string.Empty); } set { SetValue<string>("HuntId", value); } }
            /// <summary>
            /// Stored under the Type column, the same key HuntData uses for its activity type.
            /// </summary>
            public ActivityType MiniGameType  { get { return GetValue<ActivityType>("Type", ActivityType.None); } set { SetValue<ActivityType>("Type", value); } }
            public string MinigameObjective { get { return GetValue<string>("Objective", string.Empty); } set { SetValue<string>("Objective", value); } }
        }

        /// <summary>
        /// Unknown ids return null. Info is still null at both assertions, so each of them always
        /// fires with the id, including when a null id or an uninitialised table makes the lookup
        /// throw.
        /// </summary>
        static public MinigameInfo GetMinigameById(string id)
        {
            MinigameInfo info = null;
            try
            {
                if (_AllMinigamesById.ContainsKey(id))
                {
                    info = _AllMinigamesById[id];
                }
                else
                {
                    DebugAssert(info != null, "Tried to get a non-existent MinigameInfo with id: " + id);
                }
            }
            catch
            {
                DebugAssert(info != null, "Tried to get a non-existent MinigameInfo with id: " + id);
            }
            return info;
        }
        /// <summary>
        /// Returns the first record whose Type matches, in the dictionary's enumeration order. No
        /// match returns null without logging, unlike the id lookup.
        /// </summary>
        static public MinigameInfo GetMinigameByType(ActivityType type)
        {
            MinigameInfo returnInfo = null;

            foreach (KeyValuePair<string, MinigameInfo> entry in _AllMinigamesById)
            {
                MinigameInfo info = entry.Value;
                if (info.MiniGameType == type)
                {
                    returnInfo = info;
                    break;
                }
            }

            return returnInfo;
        }
        /// <summary>
        /// Returns a new list on each call; the records inside are shared with the table.
        /// </summary>
        static public List<MinigameInfo> GetAllMinigames()
        {
            List<MinigameInfo> minigameInfos = new List<MinigameInfo>();

            foreach (KeyValuePair<string, MinigameInfo> entry in _AllMinigamesById)
            {
                minigameInfos.Add(entry.Value);
            }

            return minigameInfos;
        }

        /// <summary>
        /// Unlike HuntData, this reads the sheet as it is, with no override merge. Calling it again
        /// replaces the table, and a repeated key makes Dictionary.Add throw.
        /// </summary>
        static public void Init()
        {
            _AllMinigamesById = new Dictionary<string, MinigameInfo>();
            LgSerializedXls.DictionarySheet sheet = Bbh.XlsData.GetDictionarySheet("MiniGame", "UniqueId");
            Assert(sheet != null, "MiniGame sheet is missing from xls data?!");

            //Load up our array.
            string[] keys = sheet.GetKeys();
            for (int i = 0; i < keys.Length; ++i)
            {
                MinigameInfo info = sheet.GetRow<MinigameInfo>(keys[i]);
                _AllMinigamesById.Add(keys[i], info);
            }
        }
    }
}
