// Stand-in for UnityEngine.TextAsset: a text or binary file loaded through Resources or a bundle.
using System;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		[NonSerialized] internal byte[] _Bytes = new byte[0];

		internal TextAsset()
		{
		}

		/// <summary>The file's contents as UTF-8 text (a leading byte-order mark is dropped).</summary>
		public string text
		{
			get
			{
				int start = _Bytes.Length >= 3 && _Bytes[0] == 0xEF && _Bytes[1] == 0xBB && _Bytes[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(_Bytes, start, _Bytes.Length - start);
			}
		}

		public byte[] bytes
		{
			get { return (byte[])_Bytes.Clone(); }
		}

		public override string ToString()
		{
			return text;
		}

		internal override void _CopyFrom(Object source, Func<object, object> remap)
		{
			_Bytes = ((TextAsset)source)._Bytes;
		}
	}
}
