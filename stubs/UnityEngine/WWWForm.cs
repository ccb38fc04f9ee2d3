// Stand-in for UnityEngine.WWWForm: form fields and files to POST, url-encoded or (with binary data) multipart.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace UnityEngine
{
	public class WWWForm
	{
		private readonly List<string> _FieldNames = new List<string>();
		private readonly List<byte[]> _FieldData = new List<byte[]>();
		private readonly List<string> _FileNames = new List<string>();
		private readonly List<string> _MimeTypes = new List<string>();
		private readonly Dictionary<string, string> _Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private readonly string _Boundary;
		private bool _bMultipart;

		public WWWForm()
		{
			_Boundary = "standin" + Guid.NewGuid().ToString("N").Substring(0, 24);
		}

		public void AddField(string fieldName, string value)
		{
			_FieldNames.Add(fieldName);
			_FieldData.Add(Encoding.UTF8.GetBytes(value ?? ""));
			_FileNames.Add(null);
			_MimeTypes.Add(null);
		}

		/// <summary>Adds a file part; the form is then sent as multipart/form-data.</summary>
		public void AddBinaryData(string fieldName, byte[] contents)
		{
			_FieldNames.Add(fieldName);
			_FieldData.Add(contents ?? new byte[0]);
			_FileNames.Add("file.dat");
			_MimeTypes.Add("application/octet-stream");
			_bMultipart = true;
		}

		internal string _ContentType
		{
			get { return _bMultipart ? "multipart/form-data; boundary=\"" + _Boundary + "\"" : "application/x-www-form-urlencoded"; }
		}

		/// <summary>The headers sent with the form (Content-Type kept to the form's encoding); entries added here are sent too.</summary>
		public Dictionary<string, string> headers
		{
			// In Unity this getter builds and returns a new dictionary on each call, so entries
			// added to it are not kept. This stub returns the same dictionary every time.
			get
			{
				_Headers["Content-Type"] = _ContentType;
				return _Headers;
			}
		}

		/// <summary>The encoded body.</summary>
		public byte[] data
		{
			get
			{
				MemoryStream body = new MemoryStream();
				if (!_bMultipart)
				{
					for (int i = 0; i < _FieldNames.Count; i++)
					{
						string part = (i > 0 ? "&" : "") + WebUtility.UrlEncode(_FieldNames[i]) + "=" + WebUtility.UrlEncode(Encoding.UTF8.GetString(_FieldData[i]));
						byte[] bytes = Encoding.UTF8.GetBytes(part);
						body.Write(bytes, 0, bytes.Length);
					}
					return body.ToArray();
				}
				for (int i = 0; i < _FieldNames.Count; i++)
				{
					StringBuilder head = new StringBuilder();
					head.Append("--").Append(_Boundary).Append("\r\n");
					head.Append("Content-Disposition: form-data; name=\"").Append(_FieldNames[i]).Append('"');
					if (_FileNames[i] != null)
					{
						head.Append("; filename=\"").Append(_FileNames[i]).Append('"');
					}
					head.Append("\r\nContent-Type: ").Append(_MimeTypes[i] ?? "text/plain; charset=\"utf-8\"").Append("\r\n\r\n");
					byte[] headBytes = Encoding.UTF8.GetBytes(head.ToString());
					body.Write(headBytes, 0, headBytes.Length);
					body.Write(_FieldData[i], 0, _FieldData[i].Length);
					body.Write(new byte[] { 13, 10 }, 0, 2);
				}
				byte[] tail = Encoding.UTF8.GetBytes("--" + _Boundary + "--\r\n");
				body.Write(tail, 0, tail.Length);
				return body.ToArray();
			}
		}
	}
}
