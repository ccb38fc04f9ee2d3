// Stand-in for UnityEngine.AssetBundle: a downloaded/opened bundle whose assets are blank placeholders of the asked-for name and type.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		[NonSerialized] private readonly Dictionary<string, Object> _Loaded = new Dictionary<string, Object>();

		internal AssetBundle()
		{
		}

		internal static AssetBundle _Create(string name)
		{
			AssetBundle bundle = new AssetBundle();
			bundle.name = name ?? "";
			return bundle;
		}

		/// <summary>The bundle of a file on disk, or null (with an error) when the file is missing.</summary>
		public static AssetBundle LoadFromFile(string path)
		{
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
			{
				Debug.LogError("Unable to open archive file: " + path);
				return null;
			}
			return _Create(Path.GetFileNameWithoutExtension(path));
		}

		/// <summary>The asset of that name: a blank placeholder of the type, the same object on each call.</summary>
		public Object LoadAsset(string name, Type type)
		{
			if (_bDestroyed || string.IsNullOrEmpty(name))
			{
				return null;
			}
			if (type == null)
			{
				type = typeof(GameObject);
			}
			string key = type.FullName + "|" + name;
			Object asset;
			if (_Loaded.TryGetValue(key, out asset) && (object)asset != null && !asset._bDestroyed)
			{
				return asset;
			}
			asset = Placeholder.Create(type, Placeholder.NameFromPath(name));
			Debug.LogWarning("Asset bundle stand-in: \"" + name + "\" of bundle \"" + this.name + "\" is a blank " + type.Name + " placeholder (no authored art here).");
			_Loaded[key] = asset;
			return asset;
		}

		/// <summary>Closes the bundle; with unloadAllLoadedObjects its assets are destroyed too.</summary>
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
			{
				foreach (Object asset in _Loaded.Values)
				{
					if ((object)asset != null && !asset._bDestroyed)
					{
						Object target = asset is Component ? ((Component)asset)._GameObject : asset;
						StandInEngine._DestroyNow(target);
					}
				}
			}
			_Loaded.Clear();
			_bDestroyed = true;
		}
	}
}
