/*
 * Loads every row of the "Guns" sheet into a static dictionary keyed by UniqueId, after merging in
 * the override sheet for the same name. It then answers lookups by id, by model and for the whole
 * set. Init must run before any lookup, because the dictionary stays null until then. GunInfo
 * wraps one row and reads each column by name, with a default when the column is absent. It
 * combines row values with game tunables for disabled guns and sale prices. Per-level stats come
 * from array columns, indexed by an upgrade level that is clamped into the array's range.
 */
using System.Collections.Generic;
using BelviMex.CoreClasses;
using UnityEngine;

namespace BbhGame {
	/// <summary>
	/// Gun data.
	/// Static class that caches off GunData spreadsheet entries
	/// </summary>
	
	public class GunData: LgBaseClass {

		// *** PUBLIC STATIC ***
		public static GunInfo GetGunById( string id ) {
			// Returns null for an unknown id and logs the id rather than throwing.
			GunInfo result = null;
			// The catch turns anything ContainsKey throws into the same logged null result, such
			// as a null id or a call made before Init has built the dictionary.
			try {
				if( _AllGunsById.ContainsKey(id) ) {
					result = _AllGunsById[id];
				} else {
					LogError( "Tried to get a non-existent GunInfo with id: " + id );
				}
			} catch {
				LogError( "Tried to get a non-existent GunInfo with id: " + id );
			}
			return result;
		}
		
		/// <summary>
		/// Linear scan that returns the first gun the enumeration yields whose model matches, or
		/// null with no error logged. If several rows share a model, which one comes back depends
		/// on dictionary order.
		/// </summary>
		public static GunInfo GetGunByModel( GunModel model ) {
			GunInfo result = null;
			foreach( KeyValuePair<string,GunInfo> entry in _AllGunsById ) {
				if( entry.Value.GunModel == model) {
					result = entry.Value;
					break;
				}
			}
			return result;
		}
		
		/// <summary>
		/// Builds a fresh list on each call, so callers can add to or remove from it without
		/// touching the cache. The GunInfo objects inside are the same shared instances.
		/// </summary>
		public static List<GunInfo> GetAllGunInfo() {
			List<GunInfo> allGuns = new List<GunInfo>();
			
			foreach( KeyValuePair<string,GunInfo> entry in _AllGunsById ) {
				allGuns.Add(entry.Value);
			}
	
			return allGuns;
		}
		
		// *** PUBLIC ***
		public static void Init() {
			// Cache all GunData entries
			_AllGunsById = new Dictionary<string, GunInfo>();
			// Rows are keyed by the UniqueId column, so those keys become the dictionary keys and
			// the ids used by GetGunById.
			LgSerializedXls.DictionarySheet sheet = Bbh.XlsData.GetDictionarySheet("Guns", "UniqueId");
			Assert( sheet != null, "Guns sheet is missing from xls data?!" );
			// Overrides are merged before any row is read, so the cached GunInfo objects carry the
			// overridden values. Reading rows first would cache the unmerged data.
			Bbh.XlsData.MergeOverridesToSheet( sheet, BbhMainFsm.GetOverrideSheet("Guns") );
		    string[] keys = sheet.GetKeys();
		    for( int i = 0; i < keys.Length; i++ ) {
				GunInfo gunInfo = sheet.GetRow<GunInfo>( keys[i] );
				// Dictionary.Add throws on a repeated key. A second Init call starts from a new
				// dictionary, so re-running it rebuilds the cache instead of colliding with old
				// entries.
				_AllGunsById.Add( keys[i], gunInfo );
			}
		}
		
		// *** GunInfo ***
		public class GunInfo : LgJsonParamsDictionary {
			/// <summary>
			/// Each property reads its column by name from the row dictionary and falls back to the
			/// given default when the column is missing. The setter writes the value back under the
			/// same name.
			/// </summary>
			public string UniqueId {
				get { return GetValue<string>("UniqueId", string.Empty); }
				set { SetValue<string>("UniqueId", value); }
			}
			public string PrefabName {
				get { return GetValue<string>("PrefabName", string.Empty); }
				set { SetValue<string>("PrefabName", value); }
			}
			public GunType GunType {
				get { return GetValue<GunType>("GunType", BbhGame.GunType.None); }
				set { SetValue<GunType>("GunType", value); }
			}
			public GunModel GunModel {
				get { return GetValue<GunModel>("GunModel", BbhGame.GunModel.None); }
				set { SetValue<GunModel>("GunModel", value); }
			}
			public string DisplayName {
				get { return GetValue<string>("DisplayName", string.Empty); }
				set { SetValue<string>("DisplayName", value); }
			}
			/// <summary>
			/// Private, with -1 meaning no price in the sheet. Callers get the price through
			/// GetCost, which can swap in a sale price.
			/// </summary>
			private int Price {
				get { return GetValue<int>("Price", -1); }
				set { SetValue<int>("Price", value); }
			}
			public CurrencyType PriceType {
				get { return GetValue<CurrencyType>("PriceType", CurrencyType.Jugs); }
				set { SetValue<CurrencyType>("PriceType", value); }
			}
			/// <summary>
			/// Private and defaulting to true, so a row without the column counts as enabled.
			/// Callers must use IsEnabled, which also applies the tunable block list.
			/// </summary>
			private bool Enabled {
				get { return GetValue<bool>("Enabled", true); }
				set { SetValue<bool>("Enabled", value); }
			}
			public int BulletsPerShot {
				get { return GetValue<int>("BulletsPerShot", -1); }
				set { SetValue<int>("BulletsPerShot", value); }
			}
			public string PartsNeededId_Stock {
				get { return GetValue<string>("PartsNeededId_Stock", string.Empty); }
				set { SetValue<string>("PartsNeededId_Stock", value); }
			}
			public string PartsNeededId_Action {
				get { return GetValue<string>("PartsNeededId_Action", string.Empty); }
				set { SetValue<string>("PartsNeededId_Action", value); }
			}
			public string PartsNeededId_Trigger {
				get { return GetValue<string>("PartsNeededId_Trigger", string.Empty); }
				set { SetValue<string>("PartsNeededId_Trigger", value); }
			}
			public string PartsNeededId_Barrel {
				get { return GetValue<string>("PartsNeededId_Barrel", string.Empty); }
				set { SetValue<string>("PartsNeededId_Barrel", value); }
			}
			public string PartsNeededId_Sight {
				get { return GetValue<string>("PartsNeededId_Sight", string.Empty); }
				set { SetValue<string>("PartsNeededId_Sight", value); }
			}
			public string PartsNeededId_Muzzle {
				get { return GetValue<string>("PartsNeededId_Muzzle", string.Empty); }
				set { SetValue<string>("PartsNeededId_Muzzle", value); }
			}
			public string PartsNeededId_Magazine {
				get { return GetValue<string>("PartsNeededId_Magazine", string.Empty); }
				set { SetValue<string>("PartsNeededId_Magazine", value); }
			}
			
			/// <summary>
			/// A gun is enabled only if its own flag is true and its UniqueId is not listed in the
			/// "DisabledGuns" tunable. A missing tunable (null) disables nothing. For example, with
			/// DisabledGuns = ["G2"], gun "G2" returns false even when its sheet flag is true.
			/// </summary>
			public bool IsEnabled() {
				bool result = Enabled;
				if( Enabled ) {
					string[] disabledGuns = Bbh.GameTunables.TryGetAsStringArray( "DisabledGuns" );
					if( disabledGuns != null ) {
						for( int i = 0; i < disabledGuns.Length; i++ ) {
							// Plain string equality, so the listed id must match UniqueId exactly,
							// including case.
							if( disabledGuns[i] == UniqueId ) {
								result = false;	
								break;
							}
						}
					}
				}
				return result;
			}
			
			/// <summary>
			/// The tunable "SALE_" + UniqueId overrides the sheet price whenever it is 0 or more,
			/// and -1 is the not-found default. For example, Price 200 with SALE_G1 = 150 costs
			/// 150. SALE_G1 = 0 makes the gun free and still counts as a sale.
			/// </summary>
			public int GetCost() {
				int cost = Price;
				
				int saleCost = Bbh.GameTunables.TryGetValue<int>("SALE_" + UniqueId, -1);
				if( saleCost >= 0 ) {
					cost = saleCost;
				}
				
				return cost;
			}
			
			/// <summary>
			/// Uses the same test as GetCost, so IsOnSale is true exactly when GetCost is returning
			/// the sale value.
			/// </summary>
			public bool IsOnSale() {
				bool onSale = false;
				
				int saleCost = Bbh.GameTunables.TryGetValue<int>("SALE_" + UniqueId, -1);
				if( saleCost >= 0 ) {
					onSale = true;
				}
				
				return onSale;
			}
			
			/// <summary>
			/// The discount is floored to a whole percent, and 0 is returned when no sale tunable
			/// exists. For example, Price 200 and sale 150 give (1 - 0.75) * 100 = 25. Price 200
			/// and sale 133 give 33.5, which floors to 33.
			/// </summary>
			public int SalePercent() {
				int salePercent = 0;
				
				int saleCost = Bbh.GameTunables.TryGetValue<int>("SALE_" + UniqueId, -1 );
				if( saleCost >= 0 ) {
					salePercent = Mathf.FloorToInt( (1.0f - ((float)saleCost / (float)Price)) * 100.0f );
				}
				
				return salePercent;
			}
			
			/// <summary>
			/// The level is clamped into the array before indexing, so levels past the end reuse
			/// the last entry and negative levels use the first. For example, a 5-entry
			/// Damage_Levels array returns index 4 for level 7.
			/// </summary>
			public int GetDamage( int barrelUpgradeLevel ) {
				var damageArray = GetAsIntArray( "Damage_Levels" );
				barrelUpgradeLevel = Mathf.Clamp( barrelUpgradeLevel, 0, damageArray.Length - 1 );
				return damageArray[barrelUpgradeLevel];
			}
			
			/// <summary>
			/// Same clamped lookup as GetDamage, reading the float array FireRate_Levels at the
			/// trigger upgrade level.
			/// </summary>
			public float GetFireRate( int triggerUpgradeLevel ) {
				var fireRateArray = GetAsFloatArray( "FireRate_Levels" );
				triggerUpgradeLevel = Mathf.Clamp( triggerUpgradeLevel, 0, fireRateArray.Length - 1 );
				return fireRateArray[triggerUpgradeLevel];
			}
			
			public float GetRecoil( int stockUpgradeLevel ) {
				var recoilArray = GetAsFloatArray( "Recoil_Levels" );
				stockUpgradeLevel = Mathf.Clamp( stockUpgradeLevel, 0, recoilArray.Length - 1 );
				return recoilArray[stockUpgradeLevel];
			}

			public int GetMagazine( int magazineUpgradeLevel ) {
				var magazineArray = GetAsIntArray( "Magazine_Levels" );
				magazineUpgradeLevel = Mathf.Clamp( magazineUpgradeLevel, 0, magazineArray.Length - 1 );
				return magazineArray[magazineUpgradeLevel];
			}
			
			/// <summary>
			/// Same clamped lookup, reading ReloadSpeed_Levels at the action upgrade level.
			/// </summary>
			public float GetReloadSpeed( int actionUpgradeLevel ) {
				var reloadSpeedArray = GetAsFloatArray( "ReloadSpeed_Levels" );
				actionUpgradeLevel = Mathf.Clamp( actionUpgradeLevel, 0, reloadSpeedArray.Length - 1 );
				return reloadSpeedArray[actionUpgradeLevel];
			}
			
			public float GetAimSpeed( int sightUpgradeLevel ) {
				var aimSpeedArray = GetAsFloatArray( "AimSpeed_Levels" );
				sightUpgradeLevel = Mathf.Clamp( sightUpgradeLevel, 0, aimSpeedArray.Length - 1 );
				return aimSpeedArray[sightUpgradeLevel];
			}

			/// <summary>
			/// The six *_Lv_Min getters index their arrays by the gun's current level rather than
			/// by the part's level, with the same clamping as the stat getters. Gun level 12 on a
			/// 10-entry array reads index 9.
			/// </summary>
			public int GetSightUpgradeGunLevelMin( int currentGunLevel ) {
				var lv_MinArray = GetAsIntArray( "Sight_Lv_Min" );
				currentGunLevel = Mathf.Clamp( currentGunLevel, 0, lv_MinArray.Length - 1 );
				return lv_MinArray[currentGunLevel];
			}
			
			public int GetBarrelUpgradeGunLevelMin( int currentGunLevel ) {
				var lv_MinArray = GetAsIntArray( "Barrel_Lv_Min" );
				currentGunLevel = Mathf.Clamp( currentGunLevel, 0, lv_MinArray.Length - 1 );
				return lv_MinArray[currentGunLevel];
			}

			public int GetTriggerUpgradeGunLevelMin( int currentGunLevel ) {
				var lv_MinArray = GetAsIntArray( "Trigger_Lv_Min" );
				currentGunLevel = Mathf.Clamp( currentGunLevel, 0, lv_MinArray.Length - 1 );
				return lv_MinArray[currentGunLevel];
			}
			
			public int GetStockUpgradeGunLevelMin( int currentGunLevel ) {
				var lv_MinArray = GetAsIntArray( "Stock_Lv_Min" );
				currentGunLevel = Mathf.Clamp( currentGunLevel, 0, lv_MinArray.Length - 1 );
				return lv_MinArray[currentGunLevel];
			}

			public int GetActionUpgradeGunLevelMin( int currentGunLevel ) {
				var lv_MinArray = GetAsIntArray( "Action_Lv_Min" );
				currentGunLevel = Mathf.Clamp( currentGunLevel, 0, lv_MinArray.Length - 1 );
				return lv_MinArray[currentGunLevel];
			}
			
			public int GetMagazineUpgradeGunLevelMin( int currentGunLevel ) {
				var lv_MinArray = GetAsIntArray( "Magazine_Lv_Min" );
				currentGunLevel = Mathf.Clamp( currentGunLevel, 0, lv_MinArray.Length - 1 );
				return lv_MinArray[currentGunLevel];
			}

			/// <summary>
			/// The six *_Lv_Max getters mirror the Min ones, using the matching *_Lv_Max column and
			/// the same clamp on the gun level.
			/// </summary>
			public int GetSightUpgradeGunLevelMax( int currentGunLevel ) {
				var lv_MaxArray = GetAsIntArray( "Sight_Lv_Max" );
				currentGunLevel = Mathf.Clamp( currentGunLevel, 0, lv_MaxArray.Length - 1 );
				return lv_MaxArray[currentGunLevel];
			}
			
			public int GetBarrelUpgradeGunLevelMax( int currentGunLevel ) {
				var lv_MaxArray = GetAsIntArray( "Barrel_Lv_Max" );
				currentGunLevel = Mathf.Clamp( currentGunLevel, 0, lv_MaxArray.Length - 1 );
				return lv_MaxArray[currentGunLevel];
			}
			
			public int GetTriggerUpgradeGunLevelMax( int currentGunLevel ) {
				var lv_MaxArray = GetAsIntArray( "Trigger_Lv_Max" );
				currentGunLevel = Mathf.Clamp( currentGunLevel, 0, lv_MaxArray.Length - 1 );
				return lv_MaxArray[currentGunLevel];
			}
			
			public int GetStockUpgradeGunLevelMax( int currentGunLevel ) {
				var lv_MaxArray = GetAsIntArray( "Stock_Lv_Max" );
				currentGunLevel = Mathf.Clamp( currentGunLevel, 0, lv_MaxArray.Length - 1 );
				return lv_MaxArray[currentGunLevel];
			}
			
			public int GetActionUpgradeGunLevelMax( int currentGunLevel ) {
				var lv_MaxArray = GetAsIntArray( "Action_Lv_Max" );
				currentGunLevel = Mathf.Clamp( currentGunLevel, 0, lv_MaxArray.Length - 1 );
				return lv_MaxArray[currentGunLevel];
			}
			
			public int GetMagazineUpgradeGunLevelMax( int currentGunLevel ) {
				var lv_MaxArray = GetAsIntArray( "Magazine_Lv_Max" );
				currentGunLevel = Mathf.Clamp( currentGunLevel, 0, lv_MaxArray.Length - 1 );
				return lv_MaxArray[currentGunLevel];
			}
		}
		
		// *** PRIVATE ***
		static Dictionary<string, GunInfo> _AllGunsById;
	}
}
