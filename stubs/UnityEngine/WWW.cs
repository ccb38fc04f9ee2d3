// Stand-in for UnityEngine.WWW: a real download (HttpClient GET, or POST with a form or bytes) or a local file read (file:// or a plain path).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		private static readonly HttpClient s_Client = CreateClient();

		private readonly string _Url;
		private readonly CancellationTokenSource _Cancel = new CancellationTokenSource();
		private readonly ManualResetEventSlim _DoneEvent = new ManualResetEventSlim(false);
		private volatile bool _bDone;
		private byte[] _Bytes = new byte[0];
		private string _Error;
		private Dictionary<string, string> _ResponseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private AssetBundle _AssetBundle;
		private int _bPendingCounted;
		private ThreadPriority _ThreadPriority = ThreadPriority.Normal;

		private static HttpClient CreateClient()
		{
			HttpClientHandler handler = new HttpClientHandler();
			handler.AllowAutoRedirect = true;
			handler.UseCookies = false;
			HttpClient client = new HttpClient(handler);
			// Like the engine, a request waits as long as it takes; callers keep their own timeouts.
			client.Timeout = Timeout.InfiniteTimeSpan;
			return client;
		}

		#region Construction
		/// <summary>GET the url (or read the local file it names).</summary>
		public WWW(string url)
		{
			_Url = url;
			Start(null, null, null);
		}

		/// <summary>POST the form to the url.</summary>
		public WWW(string url, WWWForm form)
		{
			_Url = url;
			Dictionary<string, string> headers = new Dictionary<string, string>(form.headers, StringComparer.OrdinalIgnoreCase);
			headers["Content-Type"] = form._ContentType;
			Start(form.data, headers, "application/x-www-form-urlencoded");
		}

		/// <summary>POST the bytes with the headers (a GET when postData is null).</summary>
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			_Url = url;
			Start(postData, headers, "application/x-www-form-urlencoded");
		}

		private void Start(byte[] postData, Dictionary<string, string> headers, string defaultContentType)
		{
			string url = _Url ?? "";
			bool bHttp = url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
			if (!bHttp)
			{
				ReadLocal(url);
				return;
			}
			Interlocked.Exchange(ref _bPendingCounted, 1);
			Interlocked.Increment(ref StandInEngine._PendingWww);
			Task.Run(() => SendAsync(url, postData, headers, defaultContentType));
		}

		/// <summary>Reads file://path or a plain path at once; the request is done when the constructor returns.</summary>
		private void ReadLocal(string url)
		{
			string path = url;
			if (path.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
			{
				path = Uri.UnescapeDataString(path.Substring(7));
				// file:///C:/dir on Windows names C:/dir
				if (path.Length > 2 && path[0] == '/' && path[2] == ':')
				{
					path = path.Substring(1);
				}
			}
			else if (path.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
			{
				path = Uri.UnescapeDataString(path.Substring(5));
			}
			try
			{
				_Bytes = File.ReadAllBytes(path);
			}
			catch (Exception)
			{
				_Error = "Couldn't open file " + path;
			}
			Complete();
		}

		private async Task SendAsync(string url, byte[] postData, Dictionary<string, string> headers, string defaultContentType)
		{
			try
			{
				HttpRequestMessage request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url);
				if (postData != null)
				{
					request.Content = new ByteArrayContent(postData);
				}
				bool bContentType = false;
				if (headers != null)
				{
					foreach (KeyValuePair<string, string> h in headers)
					{
						if (request.Content != null && (h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase)))
						{
							if (string.Equals(h.Key, "Content-Length", StringComparison.OrdinalIgnoreCase))
							{
								continue;
							}
							request.Content.Headers.Remove(h.Key);
							request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
							bContentType |= string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase);
						}
						else if (!h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
						{
							request.Headers.TryAddWithoutValidation(h.Key, h.Value);
						}
					}
				}
				if (request.Content != null && !bContentType)
				{
					request.Content.Headers.TryAddWithoutValidation("Content-Type", defaultContentType);
				}

				using (HttpResponseMessage response = await s_Client.SendAsync(request, _Cancel.Token).ConfigureAwait(false))
				{
					byte[] body = await response.Content.ReadAsByteArrayAsync(_Cancel.Token).ConfigureAwait(false);
					Dictionary<string, string> responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					int code = (int)response.StatusCode;
					string reason = string.IsNullOrEmpty(response.ReasonPhrase) ? ((HttpStatusCode)code).ToString() : response.ReasonPhrase;
					responseHeaders["STATUS"] = "HTTP/" + response.Version.Major + "." + response.Version.Minor + " " + code + " " + reason;
					foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers)
					{
						responseHeaders[h.Key] = string.Join(", ", h.Value);
					}
					foreach (KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers)
					{
						responseHeaders[h.Key] = string.Join(", ", h.Value);
					}
					_ResponseHeaders = responseHeaders;
					_Bytes = body ?? new byte[0];
					if (code >= 400)
					{
						_Error = code + " " + reason;
					}
				}
			}
			catch (OperationCanceledException)
			{
				_Error = "Request aborted";
			}
			catch (HttpRequestException e)
			{
				SocketException socket = e.InnerException as SocketException;
				if (socket != null && socket.SocketErrorCode == SocketError.HostNotFound)
				{
					_Error = "Cannot resolve destination host";
				}
				else if (socket != null)
				{
					_Error = "Cannot connect to destination host";
				}
				else
				{
					_Error = e.Message;
				}
			}
			catch (Exception e)
			{
				_Error = e.Message;
			}
			Complete();
		}

		private void Complete()
		{
			if (_bDone)
			{
				return;
			}
			_bDone = true;
			_DoneEvent.Set();
			if (Interlocked.Exchange(ref _bPendingCounted, 0) == 1)
			{
				Interlocked.Decrement(ref StandInEngine._PendingWww);
			}
		}

		/// <summary>Results are read after the request is done; reading earlier waits for it.</summary>
		private void WaitDone()
		{
			if (!_bDone)
			{
				_DoneEvent.Wait();
			}
		}
		#endregion

		#region Results
		public bool isDone
		{
			get { return _bDone; }
		}

		public float progress
		{
			get { return _bDone ? 1f : 0f; }
		}

		/// <summary>Null on success; "404 Not Found"-style text for an HTTP error, or what went wrong.</summary>
		public string error
		{
			get
			{
				WaitDone();
				return _Error;
			}
		}

		public byte[] bytes
		{
			get
			{
				WaitDone();
				return _Bytes;
			}
		}

		/// <summary>The body as UTF-8 text (a leading byte-order mark is dropped).</summary>
		public string text
		{
			get
			{
				WaitDone();
				byte[] b = _Bytes;
				int start = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(b, start, b.Length - start);
			}
		}

		/// <summary>Header names are matched without regard to case; "STATUS" holds the status line.</summary>
		public Dictionary<string, string> responseHeaders
		{
			get
			{
				WaitDone();
				return _ResponseHeaders;
			}
		}

		/// <summary>A texture sized from the downloaded image.</summary>
		public Texture2D texture
		{
			get
			{
				WaitDone();
				return Texture2D._FromImageBytes(_Bytes, Placeholder.NameFromPath(_Url));
			}
		}

		/// <summary>The downloaded bundle (its assets are blank placeholders), or null after an error.</summary>
		public AssetBundle assetBundle
		{
			get
			{
				WaitDone();
				if (_Error != null)
				{
					return null;
				}
				if ((object)_AssetBundle == null)
				{
					string name = _Url;
					int query = name.IndexOf('?');
					if (query >= 0)
					{
						name = name.Substring(0, query);
					}
					_AssetBundle = AssetBundle._Create(Path.GetFileNameWithoutExtension(name.Replace('\\', '/').Substring(name.LastIndexOf('/') + 1)));
				}
				return _AssetBundle;
			}
		}
		#endregion

		/// <summary>Downloads the url; there is no bundle cache here, so version and crc only name the copy wanted.</summary>
		public static WWW LoadFromCacheOrDownload(string url, int version, uint crc)
		{
			return new WWW(url);
		}

		/// <summary>Priority of unpacking a downloaded bundle (kept; unpacking takes no time here).</summary>
		public ThreadPriority threadPriority
		{
			get { return _ThreadPriority; }
			set { _ThreadPriority = value; }
		}

		/// <summary>Aborts a request still running; it then counts as done with an error.</summary>
		public void Dispose()
		{
			if (!_bDone)
			{
				_Cancel.Cancel();
				_Error = "Request aborted";
				Complete();
			}
		}

		public static string EscapeURL(string s)
		{
			return s == null ? null : WebUtility.UrlEncode(s);
		}
	}
}
