/*
 * Maps experience sources to reward amounts read from the ExperienceData sheet. Each row's
 * UniqueId is read as a Source enum value, so enum names and sheet ids must match for a row to be
 * found. Init fills the dictionary, GetExperienceValue reads from it, and GetXpForHunt turns a
 * hunt location into the Source whose name is built from it.
 */
using System;
using System.Collections.Generic;
using BelviMex.CoreClasses;

namespace BbhGame
{
    public class ExperienceData : LgBaseClass
    {
        /// <summary>
        /// Members are matched by name, both against sheet ids and against strings built in
        /// GetXpForHunt, so renaming a member breaks those matches.
        /// </summary>
        public enum Source
        {
            None,

            //* Upgrades experience *//
            XpGunUpgrade,

            //* Hunt success experience *//
            XpWestVirginiaHuntComplete,
            XpWestVirginiaFirstTimeHuntComplete,

            XpIllinoisHuntComplete,
            XpIllinoisFirstTimeHuntComplete,

            XpBritishColumbiaHuntComplete,
            XpBritishColumbiaFirstTimeHuntComplete,

            XpMinnesotaHuntComplete,
            XpMinnesotaFirstTimeHuntComplete
        }

        static Dictionary<Source, ExperienceInfo> _ExperienceDict;

        public ExperienceData()
        {

        }

        public static int GetExperienceValue(Source type)
        {
            DebugAssert(_ExperienceDict.ContainsKey(type), "You need to add entry for: " + type.ToString());
            // After the debug assert, a missing key still makes the indexer throw
            // KeyNotFoundException.
            return _ExperienceDict[type].ExperienceReward; 
        }

        public static Source GetXpForHunt(HuntLocation location)
        {
            // Builds "Xp" + location name + "HuntComplete": a location named WestVirginia gives
            // XpWestVirginiaHuntComplete. The FirstTime variants are not built here.
            string key = "Xp" + location.ToString();
            key += "HuntComplete";

            Source source = Source.None;
            try
            {
                source = (Source)System.Enum.Parse(typeof(Source), key);
            }
            catch (Exception)
            {
                DebugAssert(false, "Unable to find enum for: " + key + ", add to xls ExpereinceData");
            }
            // An unmatched name comes back as Source.None after the assert.
            return source;
        }

        public static int GetXpForQuest(QuestData.QuestInfo qInfo)
        {
            // Reads the quest's own RewardXp; the experience dictionary is not consulted.
            int xp = qInfo.RewardXp;

            return xp;
        }
        
        //* Static load from xls *//

        public static void Init()
        {
            // Initialize data
            _ExperienceDict = new Dictionary<Source, ExperienceInfo>();

            // Load the data from xls
            LgSerializedXls.DictionarySheet sheet = Bbh.XlsData.GetDictionarySheet("ExperienceData", "UniqueId");
            Assert(sheet != null, "Experience sheet is missing from xls data?!");
            string[] allRowIds = sheet.GetKeys();
            for (int i = 0; i < allRowIds.Length; i++)
            {
                ExperienceInfo expInfo = sheet.GetRow<ExperienceInfo>(allRowIds[i]);
                DebugAssert(expInfo.Type != ExperienceData.Source.None, "Add this to ExperienceData.Source enum type: " + expInfo.TypeAsString);
                // A row whose Type reads as None trips the assert but is still added, so a second
                // such row makes Add throw on the repeated None key.
                _ExperienceDict.Add(expInfo.Type, expInfo);
            }
        }

        public class ExperienceInfo : LgJsonDictionary
        {
            public ExperienceInfo()
            {
            }

            public Source Type
            {
                get { return GetValue("UniqueId", Source.None); }
                set { SetValue("UniqueId", value); }
            }

            public string TypeAsString
            {
                // The same UniqueId key read as text, used in the message when it does not match
                // an enum member.
                get { return GetValue("UniqueId", string.Empty); }
                set { SetValue("UniqueId", value); }
            }

            public int ExperienceReward
            {
                get { return GetValue("ExperienceReward", 0); }
                set { SetValue("ExperienceReward", value); }
            }
        }
    }
}
