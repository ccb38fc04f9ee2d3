// Stand-in helper for missing art (not an engine API): makes the blank object of the asked-for name and type that bundles and Resources hand out.
using System;

namespace UnityEngine
{
	internal static class Placeholder
	{
		private static readonly string[] s_AssetExtensions =
		{
			".prefab", ".png", ".jpg", ".tga", ".psd", ".mat", ".anim", ".controller", ".asset", ".fbx",
			".wav", ".ogg", ".mp3", ".txt", ".json", ".bytes", ".shader", ".cubemap", ".ttf", ".fontsettings"
		};

		/// <summary>The object name an asset path gives: its last segment without a known asset extension.</summary>
		internal static string NameFromPath(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				return "";
			}
			string name = path;
			int slash = name.LastIndexOfAny(new char[] { '/', '\\' });
			if (slash >= 0)
			{
				name = name.Substring(slash + 1);
			}
			foreach (string ext in s_AssetExtensions)
			{
				if (name.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
				{
					return name.Substring(0, name.Length - ext.Length);
				}
			}
			return name;
		}

		/// <summary>
		/// A blank object: a GameObject (or a component on one) kept out of the scene like a prefab,
		/// or an empty asset object of the type; null for types that cannot be made.
		/// </summary>
		internal static Object Create(Type type, string name)
		{
			if (type == null || type == typeof(Object) || type == typeof(GameObject))
			{
				return new GameObject(name, false);
			}
			if (typeof(Component).IsAssignableFrom(type))
			{
				if (type.IsAbstract)
				{
					return null;
				}
				GameObject holder = new GameObject(name, false);
				return type == typeof(Transform) ? holder.transform : holder.AddComponent(type);
			}
			if (!typeof(Object).IsAssignableFrom(type) || type.IsAbstract)
			{
				return null;
			}
			Object o;
			try
			{
				o = (Object)Activator.CreateInstance(type, true);
			}
			catch (MissingMethodException)
			{
				return null;
			}
			o.name = name;
			return o;
		}
	}
}
