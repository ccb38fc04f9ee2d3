/*
 * Builds a control file from a JSON array of bundle entries, each exposing name, path, version,
 * CRC, Unity version, size and contents through typed JSON accessors. The private constructor
 * leaves ParseFromString as the way to get an instance, read-only unless other permissions are
 * passed. In the editor it asserts that the first bundle's recorded Unity version matches the
 * running one.
 */
using System;
using BelviMex.CoreClasses;
using UnityEngine;

namespace BelviMex.BundleManager
{
	public class LgBundleControlFile : LgBaseClass
	{
		public class BundleInfo : LgJsonDictionary
		{
			public string Name{get{return GetValue<string>("Name", string.Empty);}set{SetValue<string>("Name", value);}}
			public string FileWithPath{get{return GetValue<string>("FileWithPath", string.Empty);}set{SetValue<string>("FileWithPath", value);}}

			public int Version{get{return GetValue<int>("Version", 0);}set{SetValue<int>("Version", value);}}
			public uint Crc{get{return GetValue<uint>("Crc", 0);}set{SetValue<uint>("Crc", value);}}

			public string UnityVersionNumber{get{return GetValue<string>("UnityVersionNumber", string.Empty);}set{SetValue<string>("UnityVersionNumber", value);}}

			public uint SizeInBytes{get{return GetValue<uint>("SizeInBytes", 0);}set{SetValue<uint>("SizeInBytes", value);}}

			public LgJsonArray<string> Contents{get{return GetNode<LgJsonArray<string>>("Contents");}}
		}
		
		public class BundleArray : LgJsonArray<BundleInfo>
		{

		}

		
		public BundleArray Bundles;
		
		
		private LgBundleControlFile()
		{
		}
		
		public static LgBundleControlFile ParseFromString(string data,  LgJsonNode.Permissions permissions = LgJsonNode.Permissions.READONLY)
		{
			LgBundleControlFile retFile = new LgBundleControlFile();
			retFile.Bundles = LgJsonNode.CreateFromJsonString<BundleArray>(data, permissions, true);
		
			if(LgBaseClass.IsEditor())
			{
				string str = Application.unityVersion.ToString();
				// Indexing a string gives a char, so this compares only the character code of each
				// version's first character; two versions that share a leading digit pass.
				int unityVersion = str[0];
				
				// Only the first entry is read, so the editor path needs at least one bundle with
				// a non-empty version string.
				string bundleStr = retFile.Bundles[0].UnityVersionNumber;
				int bundleVersion = bundleStr[0];
				
				DebugAssert(bundleVersion == unityVersion,"Rebuild Bundles for project. The current bundles do not work with this version of unity.", 2);
			}
			return retFile;
		}
	}
}
