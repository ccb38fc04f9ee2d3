// Stand-in for UnityEngine.Resources: text assets read from the resources folder StandInEngine.SetPaths names; object lookups over every live object.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		private static readonly string[] s_TextExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml" };

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		/// <summary>A TextAsset of &lt;resources folder&gt;/&lt;path&gt;.txt (or .json, .bytes...), or null when there is no such file.</summary>
		public static Object Load(string path, Type systemTypeInstance)
		{
			if (string.IsNullOrEmpty(path) || systemTypeInstance == null || !systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
			{
				return null;
			}
			string file = FindFile(StandInEngine._ResourcesPath, path);
			if (file == null)
			{
				return null;
			}
			TextAsset asset = new TextAsset();
			asset.name = Path.GetFileNameWithoutExtension(file);
			asset._Bytes = File.ReadAllBytes(file);
			return asset;
		}

		/// <summary>The file for a resources path: exact first, then ignoring case as the engine does.</summary>
		private static string FindFile(string root, string path)
		{
			if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
			{
				return null;
			}
			string[] parts = path.Replace('\\', '/').Trim('/').Split('/');
			string dir = root;
			for (int i = 0; i < parts.Length - 1; i++)
			{
				string next = Path.Combine(dir, parts[i]);
				if (!Directory.Exists(next))
				{
					next = null;
					foreach (string d in Directory.GetDirectories(dir))
					{
						if (string.Equals(Path.GetFileName(d), parts[i], StringComparison.OrdinalIgnoreCase))
						{
							next = d;
							break;
						}
					}
					if (next == null)
					{
						return null;
					}
				}
				dir = next;
			}
			string leaf = parts[parts.Length - 1];
			foreach (string ext in s_TextExtensions)
			{
				string exact = Path.Combine(dir, leaf + ext);
				if (File.Exists(exact))
				{
					return exact;
				}
			}
			foreach (string f in Directory.GetFiles(dir))
			{
				string fileName = Path.GetFileName(f);
				foreach (string ext in s_TextExtensions)
				{
					if (string.Equals(fileName, leaf + ext, StringComparison.OrdinalIgnoreCase))
					{
						return f;
					}
				}
			}
			return null;
		}

		/// <summary>Every live object of the type, in the scene or not (the array's element type is the asked type).</summary>
		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			List<Object> found = StandInEngine._AllLiveObjects(type);
			Array result = Array.CreateInstance(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), found.Count);
			for (int i = 0; i < found.Count; i++)
			{
				result.SetValue(found[i], i);
			}
			return (Object[])result;
		}

		/// <summary>Unloads an asset that is not a GameObject or component: it becomes a destroyed object.</summary>
		public static void UnloadAsset(Object assetToUnload)
		{
			if ((object)assetToUnload == null || assetToUnload is GameObject || assetToUnload is Component)
			{
				return;
			}
			assetToUnload._bDestroyed = true;
		}

		/// <summary>Nothing is held beyond what the code references, so this is done at once.</summary>
		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation op = new AsyncOperation();
			op._bIsDone = true;
			return op;
		}
	}
}
