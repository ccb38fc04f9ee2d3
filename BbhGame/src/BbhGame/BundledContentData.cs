/*
 * Loads bundled content rows from the BundledContent sheet and indexes them by prefab name, so
 * callers can find a row's bundle source and registered bundle name from a prefab. Init fills both
 * a list of all rows and the prefab dictionary. The lookup reads only the dictionary and needs
 * Init to have run.
 */
using BelviMex.CoreClasses;

namespace BbhGame
{
    public class BundledContentData : LgBaseClass
    {
        static LgFastList<BundledItemInfo> _AllBundleContents;
        /// <summary>
        /// Keyed by each row's Prefab field rather than its UniqueId, so prefab names must be
        /// unique across rows.
        /// </summary>
        static System.Collections.Generic.Dictionary<string, BundledItemInfo> _AllBundledItemsByPrefabDict;

        public BundledContentData()
        {
        }

        //* Static functions *//

        public static BundledItemInfo GetBundledContentByPrefab(string prefab)
        {
            // An unknown prefab returns null after a debug assert. The catch also turns a
            // ContainsKey exception, such as from a null prefab or a dictionary not yet built,
            // into the same null result.
            BundledItemInfo bundledContent = null;
            try
            {
                if (_AllBundledItemsByPrefabDict.ContainsKey(prefab))
                {
                    bundledContent = _AllBundledItemsByPrefabDict[prefab];
                }
                else
                {
                    DebugAssert(bundledContent != null, "Tried to get a non-existent bundle element with id: " + prefab);
                }
            }
            catch
            {
                DebugAssert(bundledContent != null, "Tried to get a non-existent bundle element with id: " + prefab);
            }
            return bundledContent;
        }


        //* Static load from xls *//
        public static void Init()
        {
            // Initialize data
            _AllBundleContents = new LgFastList<BundledItemInfo>(200);
            _AllBundledItemsByPrefabDict = new System.Collections.Generic.Dictionary<string, BundledItemInfo>();

            // Load the data from xls
            LgSerializedXls.DictionarySheet sheet = Bbh.XlsData.GetDictionarySheet("BundledContent", "UniqueId");
            Assert(sheet != null, "BundledContent sheet is missing from xls data?!");

            string[] allRowIds = sheet.GetKeys();
            for (int i = 0; i < allRowIds.Length; i++)
            {
                BundledItemInfo bundledItem = sheet.GetRow<BundledItemInfo>(allRowIds[i]);
                _AllBundleContents.Add(bundledItem);
                // Dictionary.Add throws on a repeated prefab. Because the list add runs first,
                // Init then ends with the list one row ahead of the dictionary.
                _AllBundledItemsByPrefabDict.Add(bundledItem.Prefab, bundledItem);
            }
        }


        //* BundledItemInfo Class *//

        public class BundledItemInfo : LgJsonDictionary
        {
            public BundledItemInfo()
            {
            }

            public string UniqueId // shared unique id that is in common between controllers
            {
                get { return GetValue("UniqueId", string.Empty); }
                set { SetValue("UniqueId", value); }
            }

            public string Prefab // shared prefab file that is in common between controllers // aka "prefabname"
            {
                get { return GetValue("Prefab", string.Empty); }
                set { SetValue("Prefab", value); }
            }

            public string BundleSource // shared asset bundle file that is in common between controllers
            {
                get { return GetValue("BundleSource", string.Empty); }
                set { SetValue("BundleSource", value); }
            }

            public string RegisteredBundleName // shared asset bundle file that is in common between controllers - names stored in os
            {
                get { return GetValue("RegisteredBundleName", string.Empty); }
                set { SetValue("RegisteredBundleName", value); }
            }
        }
    }
}
