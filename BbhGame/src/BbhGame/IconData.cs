/*
 * Holds the icon catalogue loaded from the Icons sheet, keyed by unique id, and answers ownership,
 * lookup and listing queries. Each IconInfo works out its current price from its base Price and an
 * optional game tunable named SALE_ plus the icon id. A tunable value of zero or more means the
 * icon is on sale, and that value replaces the price. Ownership checks scan the current player's
 * list of owned icon ids.
 */
using UnityEngine;
using System.Collections.Generic;

using BelviMex.CoreClasses;

namespace BbhGame
{
    public class IconData : LgBaseClass
    {
        private static Dictionary<string, IconInfo> _AllIconsById;

        public class IconInfo : LgJsonDictionary
        {
            public string UniqueId { get { return GetValue<string>("UniqueId", string.Empty); } set { SetValue<string>("UniqueId", value); } }
            public IconType IconType { get { return GetValue<IconType>("IconType", BbhGame.IconType.None); } set { SetValue<IconType>("IconType", value); } }
            public string DisplayName { get { return GetValue<string>("DisplayName", string.Empty); } set { SetValue<string>("DisplayName", value); } }
            public CurrencyType PriceType { get { return GetValue<CurrencyType>("PriceType", CurrencyType.None); } set { SetValue<CurrencyType>("PriceType", value); } }
            private int Price { get { return GetValue<int>("Price", 0); } set { SetValue<int>("Price", value); } }
            public string ImageName { get { return GetValue<string>("ImageName", string.Empty); } set { SetValue<string>("ImageName", value); } }
            public bool Available { get { return GetValue<bool>("Available", false); } set { SetValue<bool>("Available", value); } }

            /// <summary>
            /// A sale value of -1, the default when no tunable exists, keeps the base Price; a sale
            /// value of 0 makes the icon free.
            /// </summary>
            public int GetCost()
            {
                int returnPrice = Price;
                int salePrice = Bbh.GameTunables.TryGetValue<int>("SALE_" + UniqueId, -1);
                if(salePrice >= 0)
                {
                    returnPrice = salePrice;
                }
                return returnPrice;
            }

            public bool IsOnSale()
            {
                bool isOnSale = false;
                int salePrice = Bbh.GameTunables.TryGetValue<int>("SALE_" + UniqueId, -1);
                if (salePrice >= 0)
                {
                    isOnSale = true;
                }
                return isOnSale;
            }

            /// <summary>
            /// Gives the percent off the base price, rounded down. A Price of 200 with a sale price
            /// of 150 gives 1 minus 0.75, times 100, which is 25. Returns 0 when there is no sale.
            /// </summary>
            public int SalePercent()
            {
                int salePercent = 0;
                int salePrice = Bbh.GameTunables.TryGetValue<int>("SALE_" + UniqueId, -1);
                if (salePrice >= 0)
                {
                    salePercent = (int)Mathf.FloorToInt((1-((float)salePrice / (float)Price)) * 100);
                }
                return salePercent;
            }
        }

        /// <summary>
        /// Compares the id as an exact string against each id the player owns and stops at the
        /// first match.
        /// </summary>
        static public bool DoOwnIcon(string id)
        {
            bool doOwn = false;
            for (int i = 0; i < Bbh.CurrentPlayer.IconsOwned.Count; ++i )
            {
                if (Bbh.CurrentPlayer.IconsOwned[i] == id)
                {
                    doOwn = true;
                    break;
                }
            }
            return doOwn;
        }

        /// <summary>
        /// Null or empty ids return null without logging; any other unknown id logs an error and
        /// returns null. Matching walks every entry and compares keys.
        /// </summary>
        static public IconInfo GetIconById(string id)
        {
            IconInfo info = null;
            if (!string.IsNullOrEmpty(id))
            {
               
                foreach (KeyValuePair<string, IconInfo> entry in _AllIconsById)
                {
                    if (entry.Key == id)
                    {
                        info = entry.Value;
                        break;
                    }
                }

                if (info == null)
                {
                    LogError("Tried to get a non-existent IconInfo with id: " + id);
                }
            }

            return info;
        }
        /// <summary>
        /// Returns a new list on each call; the IconInfo objects inside are shared with the table.
        /// </summary>
        static public List<IconInfo> GetAllIcons()
        {
            List<IconInfo> iconInfos = new List<IconInfo>();

            foreach (KeyValuePair<string, IconInfo> entry in _AllIconsById)
            {
                iconInfos.Add(entry.Value);
            }

            return iconInfos;
        }

        /// <summary>
        /// Replaces any earlier table; Dictionary.Add throws if the sheet yields the same key
        /// twice.
        /// </summary>
        static public void Init()
        {
            _AllIconsById = new Dictionary<string, IconInfo>();
            LgSerializedXls.DictionarySheet sheet = Bbh.XlsData.GetDictionarySheet("Icons", "UniqueId");
            Assert(sheet != null, "Icons sheet is missing from xls data?!");

            //Load up our array.
            string[] keys = sheet.GetKeys();
            for (int i = 0; i < keys.Length; ++i)
            {
                IconInfo info = sheet.GetRow<IconInfo>(keys[i]);
                _AllIconsById.Add(keys[i], info);
            }
        }
    }
}
