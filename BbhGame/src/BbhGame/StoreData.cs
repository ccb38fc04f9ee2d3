/*
 * Loads the Store sheet into a static table of store items keyed by id, with an override sheet
 * merged over it. The table serves single-item lookups and a filtered list of items to offer. Each
 * item reads columns by name, with defaults. Whether an item counts as enabled combines the
 * sheet's Enabled column with two static override strings that can switch items off or on at run
 * time. Init must run before any lookup.
 */
using System.Collections.Generic;
using System;
using BelviMex;
using BelviMex.CoreClasses;

namespace BbhGame
{
   public class StoreData : LgBaseClass
   {
      /// <summary>
      /// Each holds text that is searched for lowercased item ids; see StoreInfo.Enabled.
      /// </summary>
      public static string DisabledOverride { get; set; }
      public static string EnabledOverride { get; set; }

      /// <summary>
      /// Starting both at empty lets Enabled call Contains before anything assigns an override.
      /// </summary>
      static StoreData()
      {
         DisabledOverride = string.Empty;
         EnabledOverride = string.Empty;
      }


	   public class StoreInfo : LgJsonDictionary
	   {
         public string UniqueId
         {
            get { return GetValue<string>( "UniqueId", string.Empty ); }
            set { SetValue<string>( "UniqueId", value ); }
         }

         public string DisplayName
         {
            get { return GetValue<string>( "DisplayName", string.Empty ); }
            set { SetValue<string>( "DisplayName", value ); }
         }

         public int Quantity
         {
            get { return GetValue<int>( "Quantity", -1 ); }
            set { SetValue<int>( "Quantity", value ); }
         }

         public int SecondaryQuantity
         {
            get { return GetValue<int>( "SecondaryQuantity", -1 ); }
            set { SetValue<int>( "SecondaryQuantity", value ); }
         }

         public StoreItemType ItemType
         {
            get { return GetValue<StoreItemType>( "ItemType", StoreItemType.None ); }
            set { SetValue<StoreItemType>( "ItemType", value ); }
         }

         /// <summary>
         /// A missing price reads as -1, which GetAllValidItems treats as not offered.
         /// </summary>
         public float Price
         {
            get { return GetValue<float>( "Price", -1 ); }
            set { SetValue<float>( "Price", value ); }
         }

         /// <summary>
         /// Stored under the column Discount.
         /// </summary>
         public int DiscountAmount
         {
            get { return GetValue<int>( "Discount", 0 ); }
            set { SetValue<int>( "Discount", value ); }
         }

         public CurrencyType PriceType
         {
            get { return GetValue<CurrencyType>( "PriceType", CurrencyType.None ); }
            set { SetValue<CurrencyType>( "PriceType", value ); }
         }

         /// <summary>
         /// Raw sheet value, kept private so callers go through Enabled, which applies the
         /// overrides.
         /// </summary>
         bool BuiltEnabled
         {
            get { return GetValue<bool>( "Enabled", false ); }
            set { SetValue<bool>( "Enabled", value ); }
         }

         public bool DiscountEnabled
         {
            get { return GetValue<bool>( "DiscountEnabled", false ); }
            set { SetValue<bool>( "DiscountEnabled", value ); }
         }

         public bool FirstPurchaseEnabled
         {
            get { return GetValue<bool>( "FirstPurchaseEnabled", false ); }
            set { SetValue<bool>( "FirstPurchaseEnabled", value ); }
         }

         public string CurrencyName
         {
            get { return GetValue<string>( "CurrencyName", string.Empty ); }
         }

         /// <summary>
         /// The disabled override is checked first, so an id present in both strings counts as
         /// disabled. Each check asks whether the override text contains the lowercased id. The
         /// sheet value is used only when neither string does.
         /// </summary>
         public bool Enabled
         {
            get
            {

               if( StoreData.DisabledOverride.Contains( UniqueId.ToLower() ) )
               {
                  return false;
               }
               else if( StoreData.EnabledOverride.Contains( UniqueId.ToLower() ) )
               {
                  return true;
               }
               else
               {
                  return BuiltEnabled;
               }
            }
         }
	   }


      //---------------------------------------------
      //  Private Stuffs
      //---------------------------------------------
      static Dictionary<string, StoreInfo> _AllItemsById = null;

      //-------------------------------

      public static StoreInfo GetItemById( string id )
      {
         StoreInfo si = null;

         // Exceptions from the lookup, such as a null id or a table not yet built, are caught. A
         // missing id is reported through DebugAssert, and null is returned.
         try
         {
            if ( _AllItemsById.ContainsKey( id ) )
            {
               si = _AllItemsById[id];
            }
            else
            {
               // we dont want to crash out if id doesnt exist
               DebugAssert( si != null, "Tried to get a non-existent StoreInfo with id: " + id, (int)LgMainLog.MajorEvents.GameLoop );
            }
         }
         catch
         {
            // we dont want to crash out if id doesnt exist
            DebugAssert( si != null, "Tried to get a non-existent StoreInfo with id: " + id, (int)LgMainLog.MajorEvents.GameLoop );
         }

         return si;
      }

      public static List<StoreInfo> GetAllValidItems()
      {
         List<StoreInfo> retval = new List<StoreInfo>();

         foreach ( KeyValuePair<string, StoreInfo> kvp in _AllItemsById )
         {
            // Keeps enabled items priced above 1. Example: an enabled item at 0.99 is dropped and
            // one at 1.99 is kept. A row with no price reads -1 and is dropped.
            if ( kvp.Value.Enabled && (kvp.Value.Price > 1) )
            {
               retval.Add( kvp.Value );
            }
         }

         return retval;
      }
      
      public static void Init()
      {
         _AllItemsById = new Dictionary<string, StoreInfo>();

         LgSerializedXls.DictionarySheet sheet = Bbh.XlsData.GetDictionarySheet( "Store", "UniqueId" );
         Assert( sheet != null, "Store sheet is missing from xls data?!", (int)LgMainLog.MajorEvents.GameLoop );
         // The merge happens before any row is read, so every StoreInfo already reflects the
         // override sheet.
         Bbh.XlsData.MergeOverridesToSheet( sheet, BbhMainFsm.GetOverrideSheet( "Store" ) );

         string[] ids = sheet.GetKeys();
         for ( int i=0; i<ids.Length; ++i )
         {
            StoreInfo si = sheet.GetRow<StoreInfo>( ids[i] );
            _AllItemsById.Add( ids[i], si );
         }
      }
   }
}
