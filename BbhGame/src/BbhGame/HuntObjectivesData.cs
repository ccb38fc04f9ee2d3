/*
 * Loads the HuntObjectives sheet into a static table of objective records keyed by unique id, each
 * exposing its id and description. HuntData resolves its primary and secondary objective ids
 * through GetHuntObjectiveById, so Init must run before those calls.
 */
using System.Collections.Generic;

using UnityEngine;
using BelviMex.CoreClasses;

namespace BbhGame
{
    public class HuntObjectivesData : LgBaseClass
    {
        /// <summary>
        /// Holds objectives, not hunts, despite its name; it is created by Init.
        /// </summary>
        private static Dictionary<string, HuntObjectiveInfo> _AllHuntsById;

        public class HuntObjectiveInfo : LgJsonParamsDictionary
        {
            public string UniqueId { get { return GetValue<string>("UniqueId", string.Empty); } set { SetValue<string>("UniqueId", value); } }
            public string Description { get { return GetValue<string>("Description", string.Empty); } set { SetValue<string>("Description", value); } }
        }

        /// <summary>
        /// Returns null for an unknown id. Info is still null at both assertions, so each of them
        /// always reports the id, including when a null id or an uninitialised table makes the
        /// lookup throw.
        /// </summary>
        static public HuntObjectiveInfo GetHuntObjectiveById(string id)
        {
            HuntObjectiveInfo info = null;
            try
            {
                if (_AllHuntsById.ContainsKey(id))
                {
                    info = _AllHuntsById[id];
                }
                else
                {
                    DebugAssert(info != null, "Tried to get a non-existent HuntObjectiveInfo with id: " + id);
                }
            }
            catch
            {
                DebugAssert(info != null, "Tried to get a non-existent HuntObjectiveInfo with id: " + id);
            }
            return info;
        }

        static public void Init()
        {
            _AllHuntsById = new Dictionary<string, HuntObjectiveInfo>();
            LgSerializedXls.DictionarySheet sheet = Bbh.XlsData.GetDictionarySheet("HuntObjectives", "UniqueId");
            Assert(sheet != null, "HuntObjectives sheet is missing from xls data?!");

            //Load up our array with the info we need.
            string[] keys = sheet.GetKeys();
            for (int i = 0; i < keys.Length; ++i)
            {
                HuntObjectiveInfo info = sheet.GetRow<HuntObjectiveInfo>(keys[i]);
                _AllHuntsById.Add(keys[i], info);
            }
        }

    }
}
