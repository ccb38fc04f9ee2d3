using System;
using System.Collections.Generic;

using UnityEngine;
using BelviMex.CoreClasses;

namespace BelviMex
{
	/// <summary>
	/// LgDebug implements logging in lg miteno engine, including replacing
	/// the unity log with a built in lg log.
	/// </summary>
	public abstract class LgDebug : LgBaseClass
	{
		protected static LgFastList<Application.LogCallback> _LogListenerList =  null;

		/// <summary>
		/// A single entry of the debug log.
		/// </summary>
		public class LogEntry
		{
			public string message;
			public string stackTrace;
			public LogType type;
		};

		#region Properties
		private static GameObject _ConsoleGO = null;

		protected static List<LogEntry> DebugLog = null;
		/// <summary>
		/// Replaced from the DebugMaxLogLength param when the debug implementation is created.
		/// </summary>
		protected static int _MaxLogLength = 500;
		#endregion

		protected LgDebug()
		{
		}

		#region Interface

		/// <summary>
		/// Add a debug log listener
		/// </summary>
		/// <param name="callback"></param>
		public static void AddDebugLogListener(Application.LogCallback callback)
		{
			if (_LogListenerList == null)
			{
				// 200 is the starting capacity of the listener list, not a limit.
				_LogListenerList = new LgFastList<Application.LogCallback>(200);
			}

			if (!_LogListenerList.Contains(callback))
			{
                _LogListenerList.Add(callback);
			}
		}

		/// <summary>
		/// Remove a debug log listener
		/// </summary>
		/// <param name="callback"></param>
		public static void RemoveDebugLogListener(Application.LogCallback callback)
		{
			if (_LogListenerList != null && _LogListenerList.Contains(callback))
			{
                _LogListenerList.Remove(callback);
			}
		}

		/// <summary>
		/// Display BelviMex's debug console ui
		/// </summary>
		public static void DisplayConsoleUi()
		{
			// Created once and reused; later calls leave an existing console in place.
			if ( _ConsoleGO == null)
			{
				_ConsoleGO = new GameObject("LgDebugConsoleUI");
				_ConsoleGO.AddComponent<LgDebugImplementation.DisplayDebugConsoleMB>();
			}
		}

		/// <summary>
		/// Set the debug log length
		/// </summary>
		/// <param name="length"></param>
		public static void SetDebugLogLength(int length)
		{
			// Lengths of 40 or less are refused with a warning and the old limit is kept.
			if (length > 40)
			{
				_MaxLogLength = length;
			}
			else
			{
				LogWarning("Invalid log length specified: " + length);
			}
		}

		/// <summary>
		/// Get the current debug log
		/// </summary>
		/// <returns></returns>
		public static List<LogEntry> GetCurrentLog()
		{
			return DebugLog;
		}

		#endregion
	}

	/// <summary>
	/// LgDebugImplementation implements logging in lg miteno engine, including replacing
	/// the unity log with a built in lg log.
	/// </summary>
	internal class LgDebugImplementation : LgDebug
	{

		internal static LgDebugImplementation _Instance = null;

		private bool _UsingLgDebugConsoleUI = false;

		public LgDebugImplementation()
		{
			_Instance = this;

			DebugLog = new List<LogEntry>();
			Application.RegisterLogCallback(LogCallbackHandler);

			// Core params must exist here; they are created in the core constructor, so this works
			// during DoStart.
			_MaxLogLength = (Core.GetParams().GetValue<int>("DebugMaxLogLength", 500));
		}

		public void Destroy()
		{
			_Instance = null;
			if (_LogListenerList != null)
			{
				_LogListenerList.Clear();
                _LogListenerList = null;
			}

			// Unregisters every log callback, not only this one.
			Application.RegisterLogCallback(null);
		}

		#region Debug Log Handling

		internal static void LogCallbackHandler(string condition, string stackTrace, LogType type)
		{
			if (_Instance != null)
			{
				if (_LogListenerList != null)
				{
                    // A listener that throws is removed during the loop; the index steps back so
                    // the listener shifted into its place still gets this log.
                    for(int index = 0;index < _LogListenerList.Count;++index)
					{
						try
						{
							_LogListenerList[index](condition, stackTrace, type);
						}
						catch
						{
							_LogListenerList.Remove(_LogListenerList[index--]);
						}
					}
				}

				LogEntry entry = null;
				// The oldest entry is reused once the limit is reached, so the log holds at most
				// _MaxLogLength entries; with 500 it holds 500.
				if (DebugLog.Count >= _MaxLogLength)
				{
					entry = DebugLog[0];
					DebugLog.RemoveAt(0);
				}
				else
				{
					entry = new LogEntry();
				}

				entry.message = condition;
				entry.stackTrace = stackTrace;
				entry.type = type;
				DebugLog.Add(entry);

				// Uncaught exceptions and asserts logged through Unity are fatal unless their text
				// contains an entry from LgDebugExceptionIgnoreList.
				if (type == LogType.Exception || type == LogType.Assert)
				{
					bool bIgnoreException = false;	// Allow the user to ignore specific exceptions

					string[] ignoreFilterList = _Instance.Core.GetParams().TryGetAsStringArray("LgDebugExceptionIgnoreList");
					if (ignoreFilterList != null)
					{
						for (int i = 0; i < ignoreFilterList.Length; i++)
						{
							// A plain substring match, so one short filter can silence many
							// different messages.
							if (condition.Contains(ignoreFilterList[i]))
							{
								bIgnoreException = true;
								break;
							}
						}
					}

					if (!bIgnoreException)
					{
						_Instance.FatalExceptionHandler(condition, stackTrace);
					}
				}
			}
		}
		private void FatalExceptionHandler(string condition, string stackTrace)
		{
			LgDebugImplementation.UncaughtException e = new UncaughtException(condition, stackTrace);
			CoreImplementation._FatalExceptionHandler(e);
		}

		public class UncaughtException : Exception
		{
			public UncaughtException(string message, string stacktrace)
				: base("[" + message + "] Stacktrace: " + stacktrace)
			{
			}
		}
		#endregion

		internal class DisplayDebugConsoleMB : MonoBehaviour
		{
			private void OnGUI()
			{
				LgDebugConsoleUI.DrawConsole();
			}
		}
	}

}
