// Stand-in for UnityEngine.CrashReport: the report of the last crash, if any (there never is one here).
using System;

namespace UnityEngine
{
	public sealed class CrashReport
	{
		private CrashReport(DateTime time, string text)
		{
			this.time = time;
			this.text = text;
		}

		/// <summary>Null: the stand-in keeps no crash reports.</summary>
		public static CrashReport lastReport
		{
			get { return null; }
		}

		public string text { get; private set; }
		public DateTime time { get; private set; }
	}
}
