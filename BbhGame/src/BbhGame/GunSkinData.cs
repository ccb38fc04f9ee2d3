/*
 * Loads every row of the "GunSkins" sheet, after merging its override sheet, into a static
 * dictionary keyed by UniqueId, and must be initialised before any lookup. Static helpers find
 * skins by id or by gun model and check ownership against the current player's owned list. They
 * also decide store visibility from the sheet's availability flag, player ownership and a
 * championship time window held in tunables. GunSkinInfo wraps one row and prices it the same way
 * guns are priced, with a "SALE_" + UniqueId tunable overriding the sheet price.
 */
using System.Collections.Generic;
using BelviMex.CoreClasses;
using UnityEngine;

namespace BbhGame {
	/// <summary>
	/// Gun skin data.
	/// Static class that caches off GunSkinData spreadsheet entries
	/// </summary>
	
	public class GunSkinData: LgBaseClass {

		// *** PUBLIC STATIC ***
		public static bool DoOwnGunSkin( string id ) {
			// Scans the player's owned-skin ids for an exact match.
			bool result = false;
			for( int i = 0; i < Bbh.CurrentPlayer.GunSkinsOwned.Count; i++ ) {
				if( Bbh.CurrentPlayer.GunSkinsOwned[i] == id ) {
					result = true;
					break;
				}
			}
			// Any id ending in "_Default" counts as owned whether or not the player's list holds
			// it. For example, "Rifle_Default" is always true.
			if( id.EndsWith("_Default") ) {
				result = true;
			}
			return result;
		}
		
		/// <summary>
		/// Walks every entry comparing keys instead of indexing the dictionary, so a null or
		/// unknown id simply yields null plus a logged error.
		/// </summary>
		public static GunSkinInfo GetSkinById( string id ) {
			GunSkinInfo result = null;
			foreach( KeyValuePair<string,GunSkinInfo> entry in _AllGunSkinsById ) {
				if( entry.Key == id ) {
					result = entry.Value;
					break;
				}
			}
			if( result == null ) {
				LogError( "Tried to get a non-existent GunSkinInfo with id: " + id );
			}
			return result;
		}
		
		/// <summary>
		/// Collects every skin whose GunModel matches, in dictionary enumeration order. It returns
		/// an empty array when none match.
		/// </summary>
		public static GunSkinInfo[] GetAllSkinsForGun( GunModel gunModel ) {
			List<GunSkinInfo> skinList = new List<GunSkinInfo>();
			
			foreach( KeyValuePair<string,GunSkinInfo> entry in _AllGunSkinsById ) {
				if( entry.Value.GunModel == gunModel ) {
					skinList.Add( entry.Value );
				}
			}
			
			return skinList.ToArray();
		}
		
		/// <summary>
		/// Each of the three checks can only switch the result on, so a skin shows if it is marked
		/// Available, if the player owns it, or if it is a championship skin inside the event
		/// window. A null skin returns false.
		/// </summary>
		public static bool IsSkinEnabledInStores( GunSkinInfo sInfo ) {
			bool enabled = false;
			if( sInfo != null ) {
				if( sInfo.Available ) {
					enabled = true;
				}
				if( Bbh.CurrentPlayer.DoOwnSkin( sInfo ) ) {
					enabled = true;
				}
				
				if( sInfo.GunSkinType == GunSkinType.Championship ) {
					// Both window bounds default to 0.0. With neither tunable set, only a server
					// timestamp of exactly 0 would fall inside the inclusive window.
					double skinStartTime = Bbh.GameTunables.GetValue<double>( "ChampionshipSkinEventStart", 0.0 );
					double skinEndTime = Bbh.GameTunables.GetValue<double>( "ChampionshipSkinEventEnd", 0.0 );
					double missionTime = Bbh.Server.GetMostRecentServerTimestamp();
					if( missionTime >= skinStartTime && missionTime <= skinEndTime ) {
						enabled = true;
					}
				}
			}
			return enabled;
		}
		
		// *** PUBLIC ***
		public static void Init() {
			// Cache all GunSkinData entries
			_AllGunSkinsById = new Dictionary<string, GunSkinInfo>();
			LgSerializedXls.DictionarySheet sheet = Bbh.XlsData.GetDictionarySheet("GunSkins", "UniqueId");
			Assert( sheet != null, "GunSkins sheet is missing from xls data?!" );
			Bbh.XlsData.MergeOverridesToSheet( sheet, BbhMainFsm.GetOverrideSheet("GunSkins") );
		    string[] keys = sheet.GetKeys();
		    for( int i = 0; i < keys.Length; i++ ) {
				GunSkinInfo gunSkinInfo = sheet.GetRow<GunSkinInfo>( keys[i] );
				_AllGunSkinsById.Add( keys[i], gunSkinInfo );
			}
		}
		
		// *** GunSkinInfo ***
		public class GunSkinInfo : LgJsonDictionary {
			public string UniqueId {
				get { return GetValue<string>("UniqueId", string.Empty); }
				set { SetValue<string>("UniqueId", value); }
			}
			public GunSkinType GunSkinType {
				get { return GetValue<GunSkinType>("GunSkinType", BbhGame.GunSkinType.Default); }
				set { SetValue<GunSkinType>("GunSkinType", value); }
			}
			public GunModel GunModel {
				get { return GetValue<GunModel>("GunModel", BbhGame.GunModel.None); }
				set { SetValue<GunModel>("GunModel", value); }
			}
			public string DisplayName {
				get { return GetValue<string>("DisplayName", string.Empty); }
				set { SetValue<string>("DisplayName", value); }
			}
			public string Description {
				get { return GetValue<string>("Description", string.Empty); }
				set { SetValue<string>("Description", value); }
			}
			public CurrencyType PriceType {
				// Defaults differ from GunInfo: PriceType falls back to None, Price to 0 and
				// Available to false. A row missing these columns is therefore free of currency
				// type and hidden from stores unless owned.
				get { return GetValue<CurrencyType>("PriceType", CurrencyType.None); }
				set { SetValue<CurrencyType>("PriceType", value); }
			}
			private int Price {
				get { return GetValue<int>("Price", 0); }
				set { SetValue<int>("Price", value); }
			}
			public string ImageName {
				get { return GetValue<string>("ImageName", string.Empty); }
				set { SetValue<string>("ImageName", value); }
			}
			public bool Available {
				get { return GetValue<bool>("Available", false); }
				set { SetValue<bool>("Available", value); }
			}
			
			public int GetCost() {
				int cost = Price;
				
				int saleCost = Bbh.GameTunables.TryGetValue<int>("SALE_" + UniqueId, -1);
				if( saleCost >= 0 ) {
					cost = saleCost;
				}
				
				return cost;
			}
			
			public bool IsOnSale() {
				bool onSale = false;
				
				int saleCost = Bbh.GameTunables.TryGetValue<int>("SALE_" + UniqueId, -1);
				if( saleCost >= 0 ) {
					onSale = true;
				}
				
				return onSale;
			}
			
			/// <summary>
			/// Same floored formula as GunInfo.SalePercent. For example, Price 100 with a sale at
			/// 80 gives 20.
			/// </summary>
			public int SalePercent() {
				int salePercent = 0;
				
				int saleCost = Bbh.GameTunables.TryGetValue<int>("SALE_" + UniqueId, -1 );
				if( saleCost >= 0 ) {
					salePercent = Mathf.FloorToInt( (1.0f - ((float)saleCost / (float)Price)) * 100.0f );
				}
				
				return salePercent;
			}
		}
		
		// *** PRIVATE ***
		static Dictionary<string, GunSkinInfo> _AllGunSkinsById;
	}
}
