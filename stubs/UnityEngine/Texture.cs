// Stand-in for UnityEngine.Texture: an image's size and format (no pixels are kept).
using System;

namespace UnityEngine
{
	public class Texture : Object
	{
		[NonSerialized] internal int _Width;
		[NonSerialized] internal int _Height;
		[NonSerialized] internal TextureFormat _Format = TextureFormat.RGBA32;

		internal Texture()
		{
		}

		public int width
		{
			get { return _Width; }
		}

		public int height
		{
			get { return _Height; }
		}

		public TextureFormat format
		{
			get { return _Format; }
		}

		/// <summary>
		/// Copies size and format only, since no pixels are kept; copying a Unity texture also
		/// copies its pixel data.
		/// </summary>
		internal override void _CopyFrom(Object source, Func<object, object> remap)
		{
			Texture src = (Texture)source;
			_Width = src._Width;
			_Height = src._Height;
			_Format = src._Format;
		}
	}
}
