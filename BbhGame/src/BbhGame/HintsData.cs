/*
 * Loads every row of the "HintsData" sheet, after merging its override sheet, into a static list
 * that Init must fill before any hint is requested. Each request filters that list for the current
 * player: the player's level must lie within the hint's inclusive level range, and an area
 * restriction must contain the current map area id. The hunt variant also requires the hunt flag.
 * One of the remaining hints is picked at random and its message returned. An empty string is
 * returned when no hint qualifies.
 */
using System.Collections.Generic;
using BelviMex.CoreClasses;

namespace BbhGame {
	/// <summary>
	/// Hints data.
	/// Static class that caches off HintsData spreadsheet entries
	/// </summary>
	
	public class HintsData: LgBaseClass {

		// *** PUBLIC STATIC ***
		public static string GetRandomHint() {
			// Build list of indicies of valid hints
			List<int> allowedHints = new List<int>();
			// Indices into _AllHintsList are collected rather than the hints themselves. The
			// random pick below maps back through them.
			for( int i = 0; i < _AllHintsList.Count; i++ ) {
				HintsInfo sInfo = _AllHintsList[i];
				// Both bounds are inclusive, and the defaults of 0 and 10000 leave hints without
				// these columns open to levels 0 through 10000.
				if( Bbh.CurrentPlayer.LevelInfo.Level < sInfo.MinPlayerLevel ||
					Bbh.CurrentPlayer.LevelInfo.Level > sInfo.MaxPlayerLevel ) {
					continue;
				}
				// An empty restriction allows every area. Otherwise this is a substring test, so
				// one restriction string can name several areas; for example, "A1;A2" admits area
				// "A2".
				if( !string.IsNullOrEmpty( sInfo.AreaRestriction ) &&
					!sInfo.AreaRestriction.Contains( Bbh.CurrentPlayer.GetCurrentMapAreaId() ) ) {
					continue;
				}
				allowedHints.Add( i ); // Add to list
			}
			
			string message = string.Empty;
			if( allowedHints.Count > 0 ) {
				// The Count > 0 guard keeps the random range from having an upper bound of -1.
				message = _AllHintsList[allowedHints[LgRandom.RandomInt( 0, allowedHints.Count - 1 )]].Message;
			}
			
			return message;
		}
		
		public static string GetRandomHuntHint() {
			// Build list of indicies of valid hunt hints
			List<int> allowedHints = new List<int>();
			for( int i = 0; i < _AllHintsList.Count; i++ ) {
				HintsInfo sInfo = _AllHintsList[i];
				if( Bbh.CurrentPlayer.LevelInfo.Level < sInfo.MinPlayerLevel ||
					Bbh.CurrentPlayer.LevelInfo.Level > sInfo.MaxPlayerLevel ) {
					continue;
				}
				if( !string.IsNullOrEmpty( sInfo.AreaRestriction ) &&
					!sInfo.AreaRestriction.Contains( Bbh.CurrentPlayer.GetCurrentMapAreaId() ) ) {
					continue;
				}
				// Applies the same level and area filters as GetRandomHint, plus the hunt flag,
				// which defaults to false, so rows without it never appear here.
				if( !sInfo.IsHuntHint ) {
					continue;
				}
				allowedHints.Add( i ); // Add to list
			}
			
			string message = string.Empty;
			if( allowedHints.Count > 0 ) {
				message = _AllHintsList[allowedHints[LgRandom.RandomInt( 0, allowedHints.Count - 1 )]].Message;
			}
			
			return message;
		}
		
		
		// *** PUBLIC ***
		public static void Init() {
			// Cache all HintsData entries
			_AllHintsList = new List<HintsInfo>();
			LgSerializedXls.DictionarySheet sheet = Bbh.XlsData.GetDictionarySheet("HintsData","UniqueId");
			Assert( sheet != null, "HintsData sheet is missing from xls data?!" );
			Bbh.XlsData.MergeOverridesToSheet( sheet, BbhMainFsm.GetOverrideSheet("HintsData") );
		    string[] keys = sheet.GetKeys();
		    for( int i = 0; i < keys.Length; i++ ) {
				HintsInfo hintsInfo = sheet.GetRow<HintsInfo>( keys[i] );
				// Only rows are stored, in the order the sheet returns its keys. Lookup by id is
				// not possible from this list.
				_AllHintsList.Add( hintsInfo );
			}
		}
		
		// *** HintsInfo ***
		public class HintsInfo : LgJsonParamsDictionary {
			public string UniqueId {
				get { return GetValue<string>("UniqueId", string.Empty); }
				set { SetValue<string>("UniqueId", value); }
			}
			public string Message {
				get { return GetValue<string>("Message", string.Empty); }
				set { SetValue<string>("Message", value); }
			}
			public int MinPlayerLevel {
				get { return GetValue<int>("MinPlayerLevel", 0); }
				set { SetValue<int>("MinPlayerLevel", value); }
			}
			public int MaxPlayerLevel {
				get { return GetValue<int>("MaxPlayerLevel", 10000); }
				set { SetValue<int>("MaxPlayerLevel", value); }
			}
			public string AreaRestriction {
				get { return GetValue<string>("AreaRestriction", string.Empty); }
				set { SetValue<string>("AreaRestriction", value); }
			}
			public bool IsHuntHint {
				get { return GetValue<bool>("IsHuntHint", false); }
				set { SetValue<bool>("IsHuntHint", value); }
			}
		}
		
		// *** PRIVATE ***
		static List<HintsInfo> _AllHintsList;
	}
}
