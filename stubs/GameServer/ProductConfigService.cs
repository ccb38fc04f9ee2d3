// Stand-in for the maker's product config service: answers the client's /products/fetch with the settings in
// ProductConfig and keeps the workbooks posted to /products/override per device, in memory.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
	public class ProductConfigService
	{
		public const string PathFetch = "/products/fetch";
		public const string PathOverride = "/products/override";

		private readonly object _Lock = new object();

		/// <summary>
		/// What a fetch answers (every key optional): "GameTunables" {tunable: value, platform blocks,
		/// "Sheet_&lt;Name&gt;" row overrides}, "DevDevices", "Versions" {"&lt;ProductVersion&gt;": {"SerializedData",
		/// "ServerMessage[Ios|Android|Amazon]"}}. The default {} passes the boot: no tunables, no server message.
		/// </summary>
		public JsonObject ProductConfig = new JsonObject();

		/// <summary>The workbook each device posted with /products/override, by DeviceId.</summary>
		public readonly Dictionary<string, string> UserOverrides = new Dictionary<string, string>();

		/// <summary>Each fetch request as it came (ProductName, ProductVersion, Dev, DeviceId).</summary>
		public readonly List<Dictionary<string, string>> Fetches = new List<Dictionary<string, string>>();

		private static readonly System.Text.Json.JsonSerializerOptions Json = new System.Text.Json.JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		public static bool IsConfigPath(string path)
		{
			return path == PathFetch || path == PathOverride;
		}

		/// <summary>
		/// Both endpoints take the JSON body {"ProductName","ProductVersion","Dev","DeviceId"} (plus
		/// "SerializedData" for an override). A request without a product name, version or device id is
		/// refused with 400.
		/// </summary>
		public string Handle(string path, Dictionary<string, string> form, out int status)
		{
			status = 200;
			string productName = Get(form, "ProductName");
			string productVersion = Get(form, "ProductVersion");
			string deviceId = Get(form, "DeviceId");
			if (string.IsNullOrEmpty(productName) || string.IsNullOrEmpty(productVersion) || string.IsNullOrEmpty(deviceId))
			{
				status = 400;
				return new JsonObject { ["error"] = "ProductName, ProductVersion and DeviceId are required" }.ToJsonString(Json);
			}
			lock (_Lock)
			{
				if (path == PathOverride)
				{
					// An empty workbook takes the device's override away again.
					string data = Get(form, "SerializedData");
					if (string.IsNullOrEmpty(data))
					{
						UserOverrides.Remove(deviceId);
					}
					else
					{
						UserOverrides[deviceId] = data;
					}
					return new JsonObject { ["success"] = true }.ToJsonString(Json);
				}
				Fetches.Add(new Dictionary<string, string>(form));
				JsonObject reply = (JsonObject)ProductConfig.DeepClone();
				string userOverride;
				if (UserOverrides.TryGetValue(deviceId, out userOverride))
				{
					reply["UserOverride"] = userOverride;
				}
				return reply.ToJsonString(Json);
			}
		}

		private static string Get(Dictionary<string, string> form, string key)
		{
			string value;
			return form.TryGetValue(key, out value) ? value : null;
		}
	}
}
