// Stand-in for UnityEngine.SystemInfo: a plain description of the machine running the stand-in.
using System;

namespace UnityEngine
{
	public static class SystemInfo
	{
		public static string deviceModel
		{
			get { return "Stand-in device"; }
		}

		public static string deviceName
		{
			get { return Environment.MachineName; }
		}

		/// <summary>The id StandInEngine.DeviceUniqueIdentifier holds.</summary>
		public static string deviceUniqueIdentifier
		{
			get { return StandInEngine.DeviceUniqueIdentifier; }
		}

		public static string operatingSystem
		{
			get { return Environment.OSVersion.ToString(); }
		}

		public static string processorType
		{
			get { return System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture + " x" + Environment.ProcessorCount; }
		}

		/// <summary>Megabytes of memory available to the process.</summary>
		public static int systemMemorySize
		{
			get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
		}

		public static string graphicsDeviceName
		{
			get { return "Null renderer"; }
		}

		public static int graphicsMemorySize
		{
			get { return 0; }
		}
	}
}
