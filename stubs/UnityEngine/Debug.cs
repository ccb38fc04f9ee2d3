// Stand-in for UnityEngine.Debug: log messages go to the console and to Application's log callbacks.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message)
		{
			Application._Log(ToText(message), LogType.Log);
		}

		public static void LogWarning(object message)
		{
			Application._Log(ToText(message), LogType.Warning);
		}

		public static void LogError(object message)
		{
			Application._Log(ToText(message), LogType.Error);
		}

		public static void LogException(Exception exception)
		{
			if (exception == null)
			{
				return;
			}
			Application._Log(exception.GetType().Name + ": " + exception.Message, LogType.Exception, exception.StackTrace ?? "");
		}

		public static void Assert(bool condition)
		{
			if (!condition)
			{
				Application._Log("Assertion failed", LogType.Assert);
			}
		}

		public static void Assert(bool condition, object message)
		{
			if (!condition)
			{
				Application._Log(ToText(message), LogType.Assert);
			}
		}

		private static string ToText(object message)
		{
			return message == null ? "Null" : message.ToString();
		}
	}
}
