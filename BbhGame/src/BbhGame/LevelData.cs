/*
 * Loads the LevelData sheet into a list of level rows, each giving the XP needed for a level along
 * with its rewards and unlocks. Lookups treat the list position as the level number. As a result,
 * the row at position 0 is never returned, and the highest level is the row count minus one.
 */
using System.Collections.Generic;

using BelviMex.CoreClasses;

namespace BbhGame
{
    public class LevelData : LgBaseClass
    {
        private static List<LevelInfo> _LevelList;

        public class LevelInfo : LgJsonDictionary
        {
            private string UniqueId { get { return GetValue<string>("UniqueId", string.Empty); } set { SetValue<string>("UniqueId", value); } }
            public int Level { get { return GetValue<int>("Level", 1); } set { SetValue<int>("Level", value); } }
            /// <summary>
            /// Without an XpReq column the requirement is 1000000, so CanLevelUp needs at least
            /// that much XP.
            /// </summary>
            public int XpReq { get { return GetValue<int>("XpReq", 1000000); } set { SetValue<int>("XpReq", value); } }
            public int HuntsToLevel { get { return GetValue<int>("HuntsToLevel", 0); } set { SetValue<int>("HuntsToLevel", value); } }
            public int JugsReward { get { return GetValue<int>("JugsReward", 0); } set { SetValue<int>("JugsReward", value); } }
            public int CashReward { get { return GetValue<int>("CashReward", 0); } set { SetValue<int>("CashReward", value); } }
            public PowerupType PowerupUnlock { get { return GetValue<PowerupType>("PowerupUnlock", PowerupType.None); } set { SetValue<PowerupType>("PowerupUnlock", value); } }
            public PowerupType PowerupUnlockedFastMode { get { return GetValue<PowerupType>("FastModePowerupUnlock", PowerupType.None); } set { SetValue<PowerupType>("FastModePowerupUnlock", value); } }
            public int EstTotalCash { get { return GetValue<int>("EstTotalCash", 0); } set { SetValue<int>("EstTotalCash", value); } }

            /// <summary>
            /// True when currentXp reaches XpReq exactly or goes above it.
            /// </summary>
            public bool CanLevelUp(int currentXp)
            {
                bool returnBool = false;

                if (currentXp >= XpReq)
                {
                    returnBool = true;
                }

                return returnBool;
            }
        }

        /// <summary>
        /// The level is clamped to the range 1 through Count minus 1 and used directly as the list
        /// index. With 51 rows, level 0 becomes 1 and level 80 becomes 50. The debug assertion
        /// reports non-positive levels before the clamp hides them.
        /// </summary>
        static public LevelInfo GetLevelInfo(int level)
        {
            DebugAssert(level > 0, "Bad level specified: " + level);
            
            //Since we set the player's level to 1 on stats reset, let's just make sure we're at least at 1.
            level = LgMath.Clamp(level, 1, (_LevelList.Count - 1));

            return _LevelList[level];
        }

        static public int GetMaxDefinedLevel()
        {
            return (_LevelList.Count - 1);
        }

        /// <summary>
        /// Rows are appended in the order GetKeys returns them, and that order decides which row
        /// each level number maps to.
        /// </summary>
        static public void Init()
        {
            _LevelList = new List<LevelInfo>();
            LgSerializedXls.DictionarySheet sheet = Bbh.XlsData.GetDictionarySheet("LevelData", "UniqueId");
            Assert(sheet != null, "Level sheet is missing from xls data?!");

            //Load up our array.
            string[] keys = sheet.GetKeys();
            for (int i = 0; i < keys.Length; ++i)
            {
                LevelInfo info = sheet.GetRow<LevelInfo>(keys[i]);
                _LevelList.Add(info);
            }
        }
    }
}
