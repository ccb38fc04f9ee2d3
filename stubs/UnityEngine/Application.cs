// Stand-in for UnityEngine.Application: platform, paths, level loading, browser calls and the log callbacks (values come from StandInEngine).
using System;
using System.Text;

namespace UnityEngine
{
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		private static LogCallback s_RegisteredCallback;
		[ThreadStatic] private static int s_iLogDepth;
		private static readonly object s_LogLock = new object();

		/// <summary>Raised for every Debug.Log* message.</summary>
		public static event LogCallback logMessageReceived;

		#region Platform and paths
		public static RuntimePlatform platform
		{
			get { return StandInEngine.Platform; }
		}

		public static bool isEditor
		{
			get { return StandInEngine.IsEditor; }
		}

		public static string dataPath
		{
			get { return StandInEngine._DataPath; }
		}

		public static string streamingAssetsPath
		{
			get { return StandInEngine._StreamingAssetsPath; }
		}

		public static string persistentDataPath
		{
			get { return StandInEngine._PersistentDataPath; }
		}

		public static string absoluteURL
		{
			get { return StandInEngine.AbsoluteURL; }
		}

		public static SystemLanguage systemLanguage
		{
			get { return StandInEngine.SystemLanguage; }
		}

		public static string unityVersion
		{
			get { return "5.3.4f1"; }
		}

		/// <summary>Engine licence tier; false unless StandInEngine.HasProLicense is set.</summary>
		public static bool HasProLicense()
		{
			return StandInEngine.HasProLicense;
		}
		#endregion

		#region Levels
		public static bool isLoadingLevel
		{
			get { return StandInEngine._IsLoadingLevel; }
		}

		public static string loadedLevelName
		{
			get { return StandInEngine._LoadedLevelName; }
		}

		public static int loadedLevel
		{
			get { return StandInEngine._LoadedLevel; }
		}

		public static void LoadLevel(string name)
		{
			StandInEngine._LoadLevel(name, 0, false);
		}

		/// <summary>Loads the level at that build index; its name is the index as text.</summary>
		public static void LoadLevel(int index)
		{
			StandInEngine._LoadLevel(index.ToString(), index, false);
		}

		public static AsyncOperation LoadLevelAsync(string levelName)
		{
			return StandInEngine._LoadLevel(levelName, 0, false);
		}

		public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
		{
			return StandInEngine._LoadLevel(levelName, 0, true);
		}
		#endregion

		#region Browser
		/// <summary>Calls a function of the page holding the web build: recorded in StandInEngine.ExternalCalls and passed to its handler.</summary>
		public static void ExternalCall(string functionName, params object[] args)
		{
			StringBuilder sb = new StringBuilder(functionName).Append('(');
			if (args != null)
			{
				for (int i = 0; i < args.Length; i++)
				{
					if (i > 0)
					{
						sb.Append(',');
					}
					sb.Append(args[i] is string ? "\"" + ((string)args[i]).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"" : Convert.ToString(args[i], System.Globalization.CultureInfo.InvariantCulture));
				}
			}
			sb.Append(')');
			lock (StandInEngine.ExternalCalls)
			{
				StandInEngine.ExternalCalls.Add(sb.ToString());
			}
			Action<string, object[]> handler = StandInEngine.ExternalCallHandler;
			if (handler != null)
			{
				handler(functionName, args ?? new object[0]);
			}
		}

		/// <summary>Runs script in the page holding the web build: recorded, and passed to the handler as ("eval", [script]).</summary>
		public static void ExternalEval(string script)
		{
			lock (StandInEngine.ExternalCalls)
			{
				StandInEngine.ExternalCalls.Add(script);
			}
			Action<string, object[]> handler = StandInEngine.ExternalCallHandler;
			if (handler != null)
			{
				handler("eval", new object[] { script });
			}
		}

		public static void OpenURL(string url)
		{
			lock (StandInEngine.OpenedUrls)
			{
				StandInEngine.OpenedUrls.Add(url);
			}
			Debug.Log("OpenURL: " + url);
		}
		#endregion

		#region Log callbacks
		/// <summary>Sets the one log handler (null clears it).</summary>
		public static void RegisterLogCallback(LogCallback handler)
		{
			s_RegisteredCallback = handler;
		}

		internal static void _ResetLogHandlers()
		{
			s_RegisteredCallback = null;
			logMessageReceived = null;
		}

		internal static void _Log(string condition, LogType type)
		{
			string stackTrace = type == LogType.Log || type == LogType.Warning ? "" : new System.Diagnostics.StackTrace(2, false).ToString();
			_Log(condition, type, stackTrace);
		}

		internal static void _Log(string condition, LogType type, string stackTrace)
		{
			if (StandInEngine.LogToConsole)
			{
				lock (s_LogLock)
				{
					switch (type)
					{
						case LogType.Log: Console.WriteLine(condition); break;
						case LogType.Warning: Console.WriteLine("Warning: " + condition); break;
						case LogType.Exception: Console.WriteLine(type + ": " + condition + (string.IsNullOrEmpty(stackTrace) ? "" : Environment.NewLine + stackTrace)); break;
						default: Console.WriteLine(type + ": " + condition); break;
					}
				}
			}
			// A handler that logs again is not called back more than a few levels deep.
			if (s_iLogDepth > 3)
			{
				return;
			}
			s_iLogDepth++;
			try
			{
				LogCallback registered = s_RegisteredCallback;
				if (registered != null)
				{
					registered(condition, stackTrace, type);
				}
				LogCallback received = logMessageReceived;
				if (received != null)
				{
					received(condition, stackTrace, type);
				}
			}
			catch (Exception e)
			{
				// As in the engine, a failing log handler does not break the code that logged.
				Console.Error.WriteLine("Exception in a log callback: " + e);
			}
			finally
			{
				s_iLogDepth--;
			}
		}
		#endregion
	}
}
