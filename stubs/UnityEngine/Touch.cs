// Stand-in for UnityEngine.Touch: one finger on the screen (set through StandInEngine.SetTouches).
namespace UnityEngine
{
	public struct Touch
	{
		private Vector2 m_Position;
		private TouchPhase m_Phase;

		public Touch(Vector2 position, TouchPhase phase)
		{
			m_Position = position;
			m_Phase = phase;
		}

		public Vector2 position
		{
			get { return m_Position; }
			set { m_Position = value; }
		}

		public TouchPhase phase
		{
			get { return m_Phase; }
			set { m_Phase = value; }
		}
	}
}
