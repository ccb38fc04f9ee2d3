// Stand-in for the game's node server: the HTTP side (HttpListener on 127.0.0.1, form bodies, JSON replies).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace GameServer
{
	public class GameServerHost
	{
		private HttpListener _Listener;
		private Thread _Thread;

		public GameServerData Data { get; private set; }
		public int Port { get; private set; }
		public string Url { get { return "http://127.0.0.1:" + Port; } }

		public GameServerHost()
		{
			Data = new GameServerData();
		}

		/// <summary>
		/// Listens on 127.0.0.1:port; port 0 picks a free one.
		/// </summary>
		public void Start(int port = 0)
		{
			if (port == 0)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			Port = port;
			Data.ApiPort = port;
			_Listener = new HttpListener();
			_Listener.Prefixes.Add(Url + "/");
			_Listener.Start();
			_Thread = new Thread(Loop) { IsBackground = true, Name = "GameServerHost" };
			_Thread.Start();
		}

		public void Stop()
		{
			if (_Listener != null)
			{
				_Listener.Stop();
				_Listener.Close();
				_Listener = null;
			}
		}

		private void Loop()
		{
			HttpListener listener = _Listener;
			while (listener != null && listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				Task.Run(() => Serve(context));
			}
		}

		private void Serve(HttpListenerContext context)
		{
			int status = 200;
			string reply;
			try
			{
				Dictionary<string, string> form = ReadForm(context.Request);
				foreach (string key in context.Request.QueryString.AllKeys)
				{
					if (key != null && !form.ContainsKey(key))
					{
						form[key] = context.Request.QueryString[key];
					}
				}
				reply = Data.Handle(context.Request.Url.AbsolutePath, form, out status);
			}
			catch (Exception e)
			{
				status = 500;
				reply = "{\"error\":\"" + e.Message.Replace("\"", "'") + "\"}";
			}
			byte[] bytes = Encoding.UTF8.GetBytes(reply);
			try
			{
				context.Response.StatusCode = status;
				context.Response.ContentType = "application/json";
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
			catch (Exception)
			{
				// the caller went away (time-out)
			}
		}

		private static Dictionary<string, string> ReadForm(HttpListenerRequest request)
		{
			Dictionary<string, string> form = new Dictionary<string, string>();
			if (!request.HasEntityBody)
			{
				return form;
			}
			byte[] body;
			using (MemoryStream ms = new MemoryStream())
			{
				request.InputStream.CopyTo(ms);
				body = ms.ToArray();
			}
			string contentType = request.ContentType ?? string.Empty;
			if (contentType.StartsWith("multipart/form-data"))
			{
				string boundary = "--" + contentType.Substring(contentType.IndexOf("boundary=") + 9).Trim('"');
				string text = Encoding.UTF8.GetString(body);
				foreach (string part in text.Split(boundary))
				{
					int split = part.IndexOf("\r\n\r\n");
					int nameAt = part.IndexOf("name=\"");
					if (split < 0 || nameAt < 0)
					{
						continue;
					}
					string name = part.Substring(nameAt + 6, part.IndexOf('"', nameAt + 6) - nameAt - 6);
					string value = part.Substring(split + 4);
					form[name] = value.EndsWith("\r\n") ? value.Substring(0, value.Length - 2) : value;
				}
			}
			else if (contentType.StartsWith("application/json"))
			{
				foreach (KeyValuePair<string, System.Text.Json.Nodes.JsonNode> kvp in System.Text.Json.Nodes.JsonNode.Parse(body).AsObject())
				{
					form[kvp.Key] = kvp.Value == null ? null : (kvp.Value is System.Text.Json.Nodes.JsonValue v && v.TryGetValue(out string s) ? s : kvp.Value.ToJsonString());
				}
			}
			else
			{
				System.Collections.Specialized.NameValueCollection values = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body));
				foreach (string key in values.AllKeys)
				{
					if (key != null)
					{
						form[key] = values[key];
					}
				}
			}
			return form;
		}
	}
}
