/*
 * Loads news entries from the "NewsFeed" spreadsheet sheet, with override data merged in, into a
 * static dictionary keyed by id, and answers lookups over it. Init must run before GetNewsById or
 * GetAllNews, since both read the dictionary it creates. Each NewsInfo reads its fields from
 * stored keys and decides whether it shows and whether the current player has read it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BelviMex.CoreClasses;

namespace BbhGame
{
	public class NewsData : LgBaseClass
	{
		// Dictionary of all News data info
		static Dictionary<string, NewsInfo> _AllNewsById;

		public NewsData() : base()
		{
		}

		#region News Query Methods
		public static NewsInfo GetNewsById(string id)
		{
			NewsInfo retVal = null;
			try
			{
				// Exceptions from the lookup, such as a null id or Init not yet run, land in the
				// catch; both paths return null after the assert.
				if (_AllNewsById.ContainsKey(id))
				{
					retVal = _AllNewsById[id];
				}
				else
				{
					DebugAssert(retVal != null, "Tried to get a non-existent NewsInfo with id: " + id, 2);
				}
			}
			catch
			{
				DebugAssert(retVal != null, "Tried to get a non-existent NewsInfo with id: " + id, 2);
			}
			return retVal;
		}

		public static List<NewsInfo> GetAllNews()
		{
			// A new list is built each call, so callers can change it without touching the
			// dictionary.
			List<NewsInfo> retVal = new List<NewsInfo>();
			foreach(KeyValuePair<string,NewsInfo> kvp in _AllNewsById)
			{
				retVal.Add(kvp.Value);
			}
			return retVal;
		}
		#endregion 
		
		#region Initialization Methods
		public static void Init()
		{
			// Initialize Dictionary of NewsInfo
			_AllNewsById = new Dictionary<string, NewsInfo>();
			// Get raw data from xls spreadsheet
			LgSerializedXls.DictionarySheet newsList = Bbh.XlsData.GetDictionarySheet("NewsFeed", "UniqueId");
			Assert (newsList != null, "News sheet is missing from xls data?!", 2);
			// Add override data.
			Bbh.XlsData.MergeOverridesToSheet(newsList, BbhMainFsm.GetOverrideSheet("NewsFeed"));
			// Turn Raw Data into NewsInfo objects
			string[] keyList = newsList.GetKeys();
			for (int k = 0; k < keyList.Length; ++k)
			{
				NewsInfo newsInfo = newsList.GetRow<NewsInfo>(keyList[k]);
				// Add throws if a key repeats; calling Init again starts from an empty dictionary.
				_AllNewsById.Add(keyList[k], newsInfo);
			}
		}
		#endregion
		
		#region Nested Classes
		public class NewsInfo : LgJsonDictionary
		{
			public NewsInfo() : base()
			{
			}

			public string UniqueId
			{
				set { SetValue<string>("UniqueId", value); }
				get { return GetValue<string>("UniqueId",string.Empty); }
			}
			
			/// <summary>
			/// The stored key is "Title", and NewsMessage below uses "String"; missing keys give
			/// empty strings, 0 or false.
			/// </summary>
			public string NewsTitle
			{
				set { SetValue<string>("Title", value); }
				get { return GetValue<string>("Title",string.Empty); }
			}
			
			public string NewsMessage
			{
				set { SetValue<string>("String", value); }
				get { return GetValue<string>("String", string.Empty); }
			}
			
			public int NewsDate
			{
				set { SetValue<int>("Date", value); }
				get { return GetValue<int>("Date",0); }
			}
			
			bool NewsEnabled
			{
				set { SetValue<bool>("Enabled", value);}
				get { return GetValue<bool>("Enabled", false); }
			}
			
			public bool IsEnabled()
			{
				bool isEnabled = NewsEnabled;
				if (NewsEnabled)
				{
					string disabledNews = Bbh.GameTunables.TryGetValue<string>("DisabledNews",string.Empty);
					// Contains is a substring match on the whole tunable string, so an id of "N1"
					// is also matched by a list holding "N12".
					if (!string.IsNullOrEmpty(disabledNews) && disabledNews.Contains(UniqueId))
					{
						isEnabled = false;
					}
				}
				return isEnabled;
			}
			
			/// <summary>
			/// Compares for exact equality against each read entry of the current player; an empty
			/// list gives false.
			/// </summary>
			public bool HasThisBeenRead(string newMesage)
			{
				bool bFound = false;			
				for(int i=0; i<Bbh.CurrentPlayer.newsMessagesRead.Count; i++)
				{
					if(Bbh.CurrentPlayer.newsMessagesRead[i] == newMesage)
					{
						bFound = true;
						break;
					}
				}
				return bFound;
			}
		}
		#endregion 
	}
}
