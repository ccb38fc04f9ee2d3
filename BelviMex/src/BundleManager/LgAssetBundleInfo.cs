/*
 * A typed view of one bundle's JSON dictionary: each property reads its key through GetValue with
 * a default argument (CanUnload true, Preload false, the strings null) and writes through
 * SetValue.
 */
using BelviMex;
using BelviMex.CoreClasses;

namespace BelviMex.BundleManager
{
	public class LgAssetBundleInfo : LgJsonDictionary
	{
		public string Name{get{return GetValue<string>("Name", null);}set{SetValue<string>("Name", value);}}
		public bool CanUnload{get{return GetValue("CanUnload", true);}set{SetValue("CanUnload", value);}}
		public bool Preload{get{return GetValue("Preload", false);}set{SetValue("Preload", value);}}
		
		public string Filename{get{return GetValue<string>("Filename", null);}set{SetValue<string>("Filename", value);}}
	}
}
