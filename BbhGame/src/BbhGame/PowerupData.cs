/*
 * Loads the Powerups sheet into a static table of powerup rows keyed by their UniqueId column, and
 * serves lookups by id, by type or as a full list. Each row reads its fields by column name and
 * falls back to a default when a column is absent. A tunable named SALE_ plus the row's id
 * replaces the sheet price when it is zero or above. GetCost, IsOnSale and SalePercent each read
 * that same tunable. Init must run before any lookup, since the table is null until then.
 */
using UnityEngine;
using System.Collections.Generic;
using BelviMex.CoreClasses;
using System;
using LitJson;

namespace BbhGame
{
   public class PowerupData : LgBaseClass
   {
      //---------------------------------------------
      //  public class Stuff
      //---------------------------------------------
      public class PowerupInfo : LgJsonDictionary
      {
         public string UniqueId
         {
            get { return GetValue<string>( "UniqueId", string.Empty ); }
            set { SetValue<string>( "UniqueId", value ); }
         }

         public PowerupType Type
         {
            get { return GetValue<PowerupType>( "Type", PowerupType.None ); }
            set { SetValue<PowerupType>( "Type", value ); }
         }

         public string DisplayName
         {
            get { return GetValue<string>( "DisplayName", string.Empty ); }
            set { SetValue<string>( "DisplayName", value ); }
         }

         public string Description
         {
            get { return GetValue<string>( "Description", string.Empty ); }
            set { SetValue<string>( "Description", value ); }
         }

         public CurrencyType PriceType
         {
            get { return GetValue<CurrencyType>( "PriceType", CurrencyType.None ); }
            set { SetValue<CurrencyType>( "PriceType", value ); }
         }

         /// <summary>
         /// Kept private, so the sheet price only reaches callers through GetCost and SalePercent.
         /// </summary>
         int Price
         {
            get { return GetValue<int>( "Price", 0 ); }
            set { SetValue<int>( "Price", value ); }
         }

         public string ImageName
         {
            get { return GetValue<string>( "ImageName", string.Empty ); }
            set { SetValue<string>( "ImageName", value ); }
         }

         /// <summary>
         /// Returns the sheet price unless a sale tunable exists. Because -1 is the not-set marker,
         /// any value of zero or more wins, including zero. Example: Price 200 with a SALE tunable
         /// of 150 gives 150.
         /// </summary>
         public int GetCost()
         {
            int cost = Price;

            int overridden = Bbh.GameTunables.TryGetValue<int>( "SALE_" + UniqueId, -1 );
            if ( overridden >= 0 )
            {
               cost = overridden;
            }

            return cost;
         }
         
         /// <summary>
         /// True exactly when GetCost would use the sale tunable rather than Price.
         /// </summary>
         public bool IsOnSale()
         {
            bool onSale = false;

            int overridden = Bbh.GameTunables.TryGetValue<int>( "SALE_" + UniqueId, -1 );
            if ( overridden >= 0 )
            {
               onSale = true;
            }

            return onSale;
         }
         
         /// <summary>
         /// Derives the discount from the sale price and the sheet price, rounded down. Example:
         /// Price 200 with a sale of 150 gives (1 - 0.75) * 100 = 25.
         /// </summary>
         public int SalePercent()
         {
            int percentOff = 0;

            int overridden = Bbh.GameTunables.TryGetValue<int>( "SALE_" + UniqueId, -1 );
            if ( overridden >= 0 )
            {
               percentOff = Mathf.FloorToInt( ( 1 - (float)overridden / (float)Price ) * 100 );
            }

            return percentOff;
         }
         
         /// <summary>
         /// Finds the lowest level whose unlock column names this powerup's type. It reads the
         /// fast-mode column when the current player is in the FastPlay segment, and returns -1
         /// when no level matches.
         /// </summary>
         public int GetUnlockLevel()
         {
            int level = -1;

            // The loop runs through GetMaxDefinedLevel, so the level with that number is also
            // checked.
            for ( int i=1; i <= LevelData.GetMaxDefinedLevel(); i++ )
            {
               if ( Bbh.CurrentPlayer.Segment == BbhMainFsm.Segment_FastPlay )
               {
                  if ( LevelData.GetLevelInfo( i ).PowerupUnlockedFastMode == Type )
                  {
                     level = i;
                     break;
                  }
               }
               else
               {
                  if ( LevelData.GetLevelInfo( i ).PowerupUnlock == Type )
                  {
                     level = i;
                     break;
                  }
               }
            }

            return level;
         }
      }


      //---------------------------------------------
      //  Private Stuffs
      //---------------------------------------------
      static Dictionary<string, PowerupInfo> _AllPowerupsById = null;


      //---------------------------------------------
      //  Public Stuffs
      //---------------------------------------------
      public static PowerupInfo GetPowerupById( string id )
      {
         PowerupInfo o = null;

         // Any exception from the lookup, such as a null id or a table not yet built by Init, is
         // swallowed. A missing id is reported through DebugAssert, and the method returns null.
         try
         {
            if ( _AllPowerupsById.ContainsKey( id ) )
            {
               o = _AllPowerupsById[id];
            }
            else
            {
               // we dont want to crash out if id doesnt exist
               DebugAssert( o != null, "Tried to get a non-existent PowerupInfo with id: " + id, (int)LgMainLog.MajorEvents.GameLoop );
            }
         }
         catch
         {
            // we dont want to crash out if id doesnt exist
            DebugAssert( o != null, "Tried to get a non-existent PowerupInfo with id: " + id, (int)LgMainLog.MajorEvents.GameLoop );
         }

         return o;
      }

      public static PowerupInfo GetPowerupByType(PowerupType type)
      {
         PowerupInfo o = null;
         // Scans every row and returns the first whose Type matches, or null if none does. If
         // several rows share a type, which one comes first depends on dictionary enumeration
         // order.
         foreach ( KeyValuePair<string, PowerupInfo> kvp in _AllPowerupsById )
         {
            if ( kvp.Value.Type == type )
            {
               o = kvp.Value;
               break;
            }
         }
         return o;
      }

      public static PowerupInfo[] GetAllPowerups()
      {
         // Builds a new array on each call, so callers can change it without touching the table.
         List<PowerupInfo> all = new List<PowerupInfo>();
         
         foreach ( KeyValuePair<string, PowerupInfo> kvp in _AllPowerupsById )
         {
            all.Add( kvp.Value );
         }
         
         return all.ToArray();
      }

      public static void Init()
      {
         // Replaces any earlier table, so calling Init again reloads everything from the sheet.
         _AllPowerupsById = new Dictionary<string, PowerupInfo>();

         LgSerializedXls.DictionarySheet sheet = Bbh.XlsData.GetDictionarySheet( "Powerups", "UniqueId" );
         Assert( sheet != null, "Powerups sheet is missing from xls data?!", (int)LgMainLog.MajorEvents.GameLoop );

         string[] ids = sheet.GetKeys();
         for ( int i=0; i<ids.Length; ++i )
         {
            PowerupInfo o = sheet.GetRow<PowerupInfo>( ids[i] );
            // Dictionary.Add throws if the same id appears twice.
            _AllPowerupsById.Add( ids[i], o );
         }
      }
   }
}
