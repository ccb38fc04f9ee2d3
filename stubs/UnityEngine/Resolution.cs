// Stand-in for UnityEngine.Resolution: a screen mode (width and height in pixels).
namespace UnityEngine
{
	public struct Resolution
	{
		private int m_Width;
		private int m_Height;

		internal Resolution(int width, int height)
		{
			m_Width = width;
			m_Height = height;
		}

		public int width
		{
			get { return m_Width; }
			set { m_Width = value; }
		}

		public int height
		{
			get { return m_Height; }
			set { m_Height = value; }
		}

		public override string ToString()
		{
			return m_Width + " x " + m_Height;
		}
	}
}
