/*
 * Loads the QuestData sheet into two static indexes, one by quest id and one listing quests per
 * area, and answers lookups against them. Each quest row reads columns by name, with defaults. A
 * quest links to its area through the Area column, which is resolved via AreaData. Init fills both
 * indexes in a single pass, so it must run before any lookup and at a point where AreaData can
 * resolve the Area values used for the per-area index.
 */
using UnityEngine;
using System.Collections.Generic;
using BelviMex.CoreClasses;

namespace BbhGame
{
   public class QuestData : LgBaseClass
   {
      public enum QuestType
      {
         None = 0,
         KillAnimal,
         KillTrophies,
         KillCritters,
         GetShotType,
         AllQuests,
         AllHuntsWon,
         AllHuntsTwoStars,
      };

      public enum ResetType
      {
         None = 0,
         Daily,
         Weekly,
      };

      //---------------------------------------------
      //  public class Stuff
      //---------------------------------------------
      public class QuestInfo : LgJsonDictionary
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

         public string Description
         {
            get { return GetValue<string>( "Description", string.Empty ); }
            set { SetValue<string>( "Description", value ); }
         }

         public string Icon
         {
            get { return GetValue<string>( "Icon", string.Empty ); }
            set { SetValue<string>( "Icon", value ); }
         }

         public QuestType Type
         {
            get { return GetValue<QuestType>( "Type", QuestType.None ); }
            set { SetValue<QuestType>( "Type", value ); }
         }

         public ResetType ResetType
         {
            get { return GetValue<ResetType>( "ResetType", ResetType.None ); }
            set { SetValue<ResetType>( "ResetType", value ); }
         }

         public AnimalType Animal
         {
            get { return GetValue<AnimalType>( "AnimalType", AnimalType.None ); }
            set { SetValue<AnimalType>( "AnimalType", value ); }
         }

         public HitColliderType ShotLocation
         {
            get { return GetValue<HitColliderType>( "ShotLocation", HitColliderType.None ); }
            set { SetValue<HitColliderType>( "ShotLocation", value ); }
         }

         public bool IsPrimary
         {
            get { return GetValue<bool>( "IsPrimary", false ); }
            set { SetValue<bool>( "IsPrimary", value ); }
         }

         /// <summary>
         /// Private raw area id; callers reach it through GetAreaData or GetAreaUniqueId.
         /// </summary>
         string Area
         {
            get { return GetValue<string>( "Area", string.Empty ); }
            set { SetValue<string>( "Area", value ); }
         }

         public int RewardXp
         {
            get { return GetValue<int>( "RewardXp", 0 ); }
            set { SetValue<int>( "RewardXp", value ); }
         }

         public int RewardJugs
         {
            get { return GetValue<int>( "RewardJugs", 0 ); }
            set { SetValue<int>( "RewardJugs", value ); }
         }

         public int RewardCash
         {
            get { return GetValue<int>( "RewardCash", 0 ); }
            set { SetValue<int>( "RewardCash", value ); }
         }
         
         /// <summary>
         /// Unlike the other flags, this one defaults to true when the column is missing.
         /// </summary>
         public bool QuestResets
         {
            get { return GetValue<bool>( "QuestResets", true ); }
            set { SetValue<bool>( "QuestResets", value ); }
         }

         /// <summary>
         /// Stored under the column ReqNumber rather than the property name.
         /// </summary>
         public int RequirementNumber
         {
            get { return GetValue<int>( "ReqNumber", 0 ); }
            set { SetValue<int>( "ReqNumber", value ); }
         }



         /// <summary>
         /// Resolves the stored area id through AreaData on every call; nothing is cached here.
         /// </summary>
         public AreaData.AreaInfo GetAreaData()
         {
            AreaData.AreaInfo area = AreaData.GetAreaInfo( Area );
            return area;
         }

         public string GetAreaUniqueId()
         {
            return Area;
         }
      }


      //---------------------------------------------
      //  Private Stuffs
      //---------------------------------------------
      static Dictionary<string, QuestInfo> _AllQuestsById = null;
      /// <summary>
      /// These lists share QuestInfo objects with _AllQuestsById, so both indexes point to the same
      /// rows.
      /// </summary>
      static Dictionary<string, List<QuestInfo>> _AllQuestsByArea = null;


      //---------------------------------------------
      //  Public Stuffs
      //---------------------------------------------
      public static QuestInfo[] GetQuestsForArea( string areaUniqueId )
      {
         List<QuestInfo> quests;
         // An area with no quests yields an empty array rather than null, so callers can iterate
         // the result directly.
         if ( !_AllQuestsByArea.TryGetValue( areaUniqueId, out quests ) )
         {
            // no quests defined for this area... strange. just return empty for now
            quests = new List<QuestInfo>();
         }

         // ToArray copies the list, so callers cannot add to or remove from the stored per-area
         // list.
         return quests.ToArray();
      }

      public static QuestInfo GetQuestById( string id )
      {
         QuestInfo q = null;

         // A null id makes ContainsKey throw, and the catch turns that into a null result. The
         // shared check below then logs an error both for that case and for an unknown id.
         try
         {
            if ( _AllQuestsById.ContainsKey( id ) )
            {
               q = _AllQuestsById[id];
            }
            else
            {
               // we dont want to crash out if id doesnt exist
            }
         }
         catch
         {
            // we dont want to crash out if id doesnt exist
         }

         if ( q == null )
         {
            LogError( "Tried to get a non-existent QuestInfo with id: " + id );
         }

         return q;
      }

      public static QuestInfo[] GetAllQuests()
      {
         // Returns a fresh array of every quest, in dictionary enumeration order.
         List<QuestInfo> all = new List<QuestInfo>();

         foreach ( KeyValuePair<string, QuestInfo> kvp in _AllQuestsById )
         {
            all.Add( kvp.Value );
         }

         return all.ToArray();
      }

      public static void Init()
      {
         // Both indexes are rebuilt from scratch, so a second Init discards the earlier data.
         _AllQuestsById = new Dictionary<string, QuestInfo>();
         _AllQuestsByArea = new Dictionary<string, List<QuestInfo>>();

         LgSerializedXls.DictionarySheet sheet = Bbh.XlsData.GetDictionarySheet( "QuestData", "UniqueId" );
         Assert( sheet != null, "QuestData sheet is missing from xls data?!", (int)LgMainLog.MajorEvents.GameLoop );

         string[] ids = sheet.GetKeys();
         for ( int i=0; i<ids.Length; ++i )
         {
            QuestInfo q = sheet.GetRow<QuestInfo>( ids[i] );
            // Add throws if an id repeats in the sheet.
            _AllQuestsById.Add( ids[i], q );

            List<QuestInfo> areaQuests = null;
            // Groups by the UniqueId of the area that AreaData returns, not by the raw Area text.
            // The list is created the first time an area is seen and appended to after that.
            // Example: quests A and B in the same area produce one list, [A, B], in sheet key
            // order.
            if ( !_AllQuestsByArea.TryGetValue( q.GetAreaData().UniqueId, out areaQuests ) )
            {
               areaQuests = new List<QuestInfo>();
               _AllQuestsByArea.Add( q.GetAreaData().UniqueId, areaQuests );
            }
            areaQuests.Add( q );
         }
      }
   }
}
