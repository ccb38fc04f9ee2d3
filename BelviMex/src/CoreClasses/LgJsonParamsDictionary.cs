using System;
using System.Collections;
using System.Collections.Generic;

namespace BelviMex.CoreClasses
{
    /// <summary>
    /// Dictionary of parameters (engine params, game tunables, spreadsheet rows). Besides the
    /// usual getters it reads lists: a value may be a JSON array or a comma separated text such as
    /// "1, 2, 3".
    ///
    /// The Get... list readers assert that the key is present; the TryGet... ones are for
    /// optional keys and answer null or the default instead.
    /// </summary>
    public class LgJsonParamsDictionary : LgJsonDictionary
    {
        public LgJsonParamsDictionary()
        {
        }

        /// <summary>
        /// The same parameters seen as a plain dictionary (sharing the data).
        /// </summary>
        public LgJsonDictionary AsJson
        {
            get
            {
                return DownCast<LgJsonDictionary>(this, permissions);
            }
        }

        /// <summary>
        /// The value as T, or the default when the key is missing or its value does not convert;
        /// unlike GetValue it never warns.
        /// </summary>
        public T TryGetValue<T>(string key, T defaultValue)
        {
            T result = defaultValue;
            object raw = _GetRaw(key);
            object converted;
            if (raw != null && !typeof(LgJsonNode).IsAssignableFrom(typeof(T)) && _TryConvert(raw, typeof(T), out converted))
            {
                result = (T)converted;
            }
            return result;
        }

        public string[] GetAsStringArray(string key)
        {
            DebugAssert(Contains(key), "Missing param: " + key);
            return TryGetAsStringArray(key);
        }

        /// <summary>
        /// The list under the key as text items (each trimmed), or null when the key is missing.
        /// </summary>
        public string[] TryGetAsStringArray(string key)
        {
            string[] result = null;
            object raw = _GetRaw(key);
            if (raw != null)
            {
                List<string> items = new List<string>();
                IList list = raw as IList;
                if (list != null)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        object converted;
                        items.Add(_TryConvert(list[i], typeof(string), out converted) ? ((string)converted).Trim() : string.Empty);
                    }
                }
                else
                {
                    object converted;
                    string text = _TryConvert(raw, typeof(string), out converted) ? (string)converted : string.Empty;
                    if (text.Trim().Length > 0)
                    {
                        string[] parts = text.Split(',');
                        for (int i = 0; i < parts.Length; i++)
                        {
                            items.Add(parts[i].Trim());
                        }
                    }
                }
                result = items.ToArray();
            }
            return result;
        }

        /// <summary>
        /// The list under the key as whole numbers; items that are not numbers read as 0.
        /// </summary>
        public int[] GetAsIntArray(string key)
        {
            string[] items = GetAsStringArray(key);
            int[] result = new int[(items != null) ? items.Length : 0];
            for (int i = 0; i < result.Length; i++)
            {
                object converted;
                result[i] = _TryConvert(items[i], typeof(int), out converted) ? (int)converted : 0;
            }
            return result;
        }

        /// <summary>
        /// The list under the key as numbers; items that are not numbers read as 0.
        /// </summary>
        public float[] GetAsFloatArray(string key)
        {
            string[] items = GetAsStringArray(key);
            float[] result = new float[(items != null) ? items.Length : 0];
            for (int i = 0; i < result.Length; i++)
            {
                object converted;
                result[i] = _TryConvert(items[i], typeof(float), out converted) ? (float)converted : 0.0f;
            }
            return result;
        }

        /// <summary>
        /// Item index of the list under the key, as a number. Asserts that the key is present and
        /// the index inside the list.
        /// </summary>
        public float GetIndexedFloatValue(string key, int index)
        {
            float[] values = GetAsFloatArray(key);
            DebugAssert(index >= 0 && index < values.Length, "Index " + index + " out of range for param: " + key);
            return (index >= 0 && index < values.Length) ? values[index] : 0.0f;
        }

        public int GetIndexedIntValue(string key, int index)
        {
            int[] values = GetAsIntArray(key);
            DebugAssert(index >= 0 && index < values.Length, "Index " + index + " out of range for param: " + key);
            return (index >= 0 && index < values.Length) ? values[index] : 0;
        }

        /// <summary>
        /// Item index of the list under the key, or 0 when the key is missing or the index is
        /// outside the list.
        /// </summary>
        public int TryGetIndexedIntValue(string key, int index)
        {
            int result = 0;
            string[] items = TryGetAsStringArray(key);
            object converted;
            if (items != null && index >= 0 && index < items.Length && _TryConvert(items[index], typeof(int), out converted))
            {
                result = (int)converted;
            }
            return result;
        }
    }
}
