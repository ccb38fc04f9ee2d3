/*
 * Loads the WeeklyRewards sheet into a static table keyed by UniqueId and returns single reward
 * rows by id. Each row holds integer values for FirstPlace, SecondPlace, ThirdPlace, EveryoneElse
 * and FriendBoost. It also holds a leaderboard name, a currency and a gain reason, each read by
 * column name. Init must run before GetRewardById, since the table is null until then.
 */
using System.Collections.Generic;
using BelviMex.CoreClasses;
using BbhGame;
using LitJson;

namespace BbhGame
{
   public class WeeklyRewardData : LgBaseClass
   {
      //---------------------------------------------
      //  public class Stuff
      //---------------------------------------------
      public class WeeklyRewardInfo : LgJsonDictionary
      {
         public string UniqueId
         {
            get { return GetValue<string>( "UniqueId", string.Empty ); }
            set { SetValue<string>( "UniqueId", value ); }
         }
            
         public string LeaderboardName
         {
            get { return GetValue<string>( "LeaderboardName", string.Empty ); }
            set { SetValue<string>( "LeaderboardName", value ); }
         }

         /// <summary>
         /// Every integer column here reads -1 when missing, so callers see -1 for any column the
         /// sheet leaves out.
         /// </summary>
         public int FirstPlace
         {
            get { return GetValue<int>( "FirstPlace", -1 ); }
            set { SetValue<int>( "FirstPlace", value ); }
         }

         public int SecondPlace
         {
            get { return GetValue<int>( "SecondPlace", -1 ); }
            set { SetValue<int>( "SecondPlace", value ); }
         }

         public int ThirdPlace
         {
            get { return GetValue<int>( "ThirdPlace", -1 ); }
            set { SetValue<int>( "ThirdPlace", value ); }
         }

         public int EveryoneElse
         {
            get { return GetValue<int>( "EveryoneElse", -1 ); }
            set { SetValue<int>( "EveryoneElse", value ); }
         }

         public int FriendBoost
         {
            get { return GetValue<int>( "FriendBoost", -1 ); }
            set { SetValue<int>( "FriendBoost", value ); }
         }

         /// <summary>
         /// Kept as a plain int rather than an enum, with the same -1 default.
         /// </summary>
         public int CurrencyGainReason
         {
            get { return GetValue<int>( "CurrencyGainReason", -1 ); }
            set { SetValue<int>( "CurrencyGainReason", value ); }
         }
         
         /// <summary>
         /// Defaults to CurrencyType.None when the column is absent.
         /// </summary>
         public CurrencyType Currency
         {
            get { return GetValue<CurrencyType>( "Currency", CurrencyType.None ); }
            set { SetValue<CurrencyType>( "Currency", value ); }
         }
      }


      //---------------------------------------------
      //  Private Stuffs
      //---------------------------------------------
      static Dictionary<string, WeeklyRewardInfo> _AllRewardsById = null;


      //---------------------------------------------
      //  Public Stuffs
      //---------------------------------------------
      public static WeeklyRewardInfo GetRewardById( string id )
      {
         WeeklyRewardInfo w = null;

         // Exceptions from the lookup, such as a null id or a call before Init, are caught. A
         // missing id is reported through DebugAssert, and null is returned.
         try
         {
            if ( _AllRewardsById.ContainsKey( id ) )
            {
               w = _AllRewardsById[id];
            }
            else
            {
               // we dont want to crash out if id doesnt exist
               DebugAssert( w != null, "Tried to get a non-existent WeeklyRewardInfo with id: " + id, (int)LgMainLog.MajorEvents.GameLoop );
            }
         }
         catch
         {
            // we dont want to crash out if id doesnt exist
            DebugAssert( w != null, "Tried to get a non-existent WeeklyRewardInfo with id: " + id, (int)LgMainLog.MajorEvents.GameLoop );
         }

         return w;
      }

      public static void Init()
      {
         // Replacing the table means a second Init reloads every reward from the sheet.
         _AllRewardsById = new Dictionary<string, WeeklyRewardInfo>();

         // The sheet is indexed by its UniqueId column, which supplies the keys read below.
         LgSerializedXls.DictionarySheet sheet = Bbh.XlsData.GetDictionarySheet( "WeeklyRewards", "UniqueId" );
         Assert( sheet != null, "WeeklyRewards sheet is missing from xls data?!", (int)LgMainLog.MajorEvents.GameLoop );

         string[] ids = sheet.GetKeys();
         for ( int i=0; i<ids.Length; ++i )
         {
            WeeklyRewardInfo w = sheet.GetRow<WeeklyRewardInfo>( ids[i] );
            // Add throws if the sheet repeats an id.
            _AllRewardsById.Add( ids[i], w );
         }
      }
   }
}
