// Stand-in for UnityEngine.PlayerPrefs: small saved settings, kept in memory for the run.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		private static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();

		public static void SetInt(string key, int value)
		{
			lock (s_Values)
			{
				s_Values[key] = value;
			}
		}

		public static void SetFloat(string key, float value)
		{
			lock (s_Values)
			{
				s_Values[key] = value;
			}
		}

		public static void SetString(string key, string value)
		{
			lock (s_Values)
			{
				s_Values[key] = value ?? "";
			}
		}

		/// <summary>The int stored under key, or defaultValue when none is.</summary>
		public static int GetInt(string key, int defaultValue)
		{
			lock (s_Values)
			{
				object value;
				return s_Values.TryGetValue(key, out value) && value is int ? (int)value : defaultValue;
			}
		}

		/// <summary>The float stored under key, or defaultValue when none is.</summary>
		public static float GetFloat(string key, float defaultValue)
		{
			lock (s_Values)
			{
				object value;
				return s_Values.TryGetValue(key, out value) && value is float ? (float)value : defaultValue;
			}
		}

		/// <summary>The string stored under key, or defaultValue when none is.</summary>
		public static string GetString(string key, string defaultValue)
		{
			lock (s_Values)
			{
				object value;
				return s_Values.TryGetValue(key, out value) && value is string ? (string)value : defaultValue;
			}
		}

		public static bool HasKey(string key)
		{
			lock (s_Values)
			{
				return s_Values.ContainsKey(key);
			}
		}

		public static void DeleteKey(string key)
		{
			lock (s_Values)
			{
				s_Values.Remove(key);
			}
		}

		public static void DeleteAll()
		{
			lock (s_Values)
			{
				s_Values.Clear();
			}
		}

		/// <summary>Nothing to write: the values live for the run.</summary>
		public static void Save()
		{
		}
	}
}
