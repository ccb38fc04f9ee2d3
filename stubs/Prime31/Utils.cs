// Stand-in for Prime31.Utils: logObject writes a readable dump of dictionaries, lists and plain values to the log.
using System.Collections;
using System.Text;
using UnityEngine;

namespace Prime31
{
	/// <summary>
	/// Debugging helpers.
	/// </summary>
	public static class Utils
	{
		/// <summary>
		/// Logs the object: a dictionary as its key/value pairs, a list as its items (nested ones
		/// indented), anything else as its text.
		/// </summary>
		public static void logObject(object obj)
		{
			StringBuilder builder = new StringBuilder();
			AppendObject(builder, obj, 0);
			Debug.Log(builder.ToString());
		}

		private static void AppendObject(StringBuilder builder, object obj, int indent)
		{
			if (obj == null)
			{
				builder.Append("null");
			}
			else if (obj is string)
			{
				builder.Append((string)obj);
			}
			else if (obj is IDictionary)
			{
				IDictionary dictionary = (IDictionary)obj;
				builder.Append("{");
				foreach (DictionaryEntry entry in dictionary)
				{
					builder.Append("\n").Append(' ', (indent + 1) * 2).Append(entry.Key).Append(": ");
					AppendObject(builder, entry.Value, indent + 1);
				}
				builder.Append(dictionary.Count > 0 ? "\n" + new string(' ', indent * 2) + "}" : "}");
			}
			else if (obj is IEnumerable)
			{
				builder.Append("[");
				bool bAny = false;
				foreach (object item in (IEnumerable)obj)
				{
					builder.Append("\n").Append(' ', (indent + 1) * 2);
					AppendObject(builder, item, indent + 1);
					bAny = true;
				}
				builder.Append(bAny ? "\n" + new string(' ', indent * 2) + "]" : "]");
			}
			else
			{
				builder.Append(obj.ToString());
			}
		}
	}
}
