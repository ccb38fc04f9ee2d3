// Stand-in for UnityEngine.Texture2D: a 2D image; one made from downloaded bytes takes the size in their PNG/JPEG header.
namespace UnityEngine
{
	public class Texture2D : Texture
	{
		internal Texture2D()
		{
		}

		public int mipmapCount
		{
			get { return 1; }
		}

		/// <summary>A texture sized from PNG or JPEG bytes; other data gives the engine's 8x8 "unknown image".</summary>
		internal static Texture2D _FromImageBytes(byte[] bytes, string name)
		{
			Texture2D tex = new Texture2D();
			tex.name = name ?? "";
			int w, h;
			if (!ReadPngSize(bytes, out w, out h) && !ReadJpegSize(bytes, out w, out h))
			{
				w = 8;
				h = 8;
			}
			tex._Width = w;
			tex._Height = h;
			tex._Format = TextureFormat.RGBA32;
			return tex;
		}

		private static bool ReadPngSize(byte[] b, out int w, out int h)
		{
			w = h = 0;
			if (b == null || b.Length < 24 || b[0] != 0x89 || b[1] != 0x50 || b[2] != 0x4E || b[3] != 0x47)
			{
				return false;
			}
			w = (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19];
			h = (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23];
			return true;
		}

		private static bool ReadJpegSize(byte[] b, out int w, out int h)
		{
			w = h = 0;
			if (b == null || b.Length < 4 || b[0] != 0xFF || b[1] != 0xD8)
			{
				return false;
			}
			int i = 2;
			while (i + 9 < b.Length)
			{
				if (b[i] != 0xFF)
				{
					i++;
					continue;
				}
				byte marker = b[i + 1];
				int length = (b[i + 2] << 8) | b[i + 3];
				// Start-of-frame markers carry the height and width.
				if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
				{
					h = (b[i + 5] << 8) | b[i + 6];
					w = (b[i + 7] << 8) | b[i + 8];
					return true;
				}
				i += 2 + length;
			}
			return false;
		}
	}
}
