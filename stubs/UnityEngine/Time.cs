// Stand-in for UnityEngine.Time: frame time, advanced by StandInEngine.Frame.
namespace UnityEngine
{
	public static class Time
	{
		internal static float _Time;
		internal static float _DeltaTime;
		internal static float _UnscaledTime;
		internal static float _UnscaledDeltaTime;
		internal static float _RealtimeSinceStartup;
		internal static int _FrameCount;
		internal static float _TimeScale = 1f;
		internal static float _FixedDeltaTime = 0.02f;

		/// <summary>Scaled seconds since the start (at the beginning of this frame).</summary>
		public static float time
		{
			get { return _Time; }
		}

		/// <summary>Scaled seconds of this frame (the fixed step inside FixedUpdate).</summary>
		public static float deltaTime
		{
			get { return _DeltaTime; }
		}

		public static float smoothDeltaTime
		{
			get { return _DeltaTime; }
		}

		/// <summary>Unscaled seconds since the start; it follows the frame loop so runs are repeatable.</summary>
		public static float realtimeSinceStartup
		{
			get { return _RealtimeSinceStartup; }
		}

		public static int frameCount
		{
			get { return _FrameCount; }
		}

		public static int renderedFrameCount
		{
			get { return _FrameCount; }
		}

		public static float timeScale
		{
			get { return _TimeScale; }
			set { _TimeScale = value < 0f ? 0f : value; }
		}

		public static float fixedDeltaTime
		{
			get { return _FixedDeltaTime; }
			set { _FixedDeltaTime = value > 0.0001f ? value : 0.0001f; }
		}

		internal static void _Reset()
		{
			_Time = 0f;
			_DeltaTime = 0f;
			_UnscaledTime = 0f;
			_UnscaledDeltaTime = 0f;
			_RealtimeSinceStartup = 0f;
			_FrameCount = 0;
			_TimeScale = 1f;
			_FixedDeltaTime = 0.02f;
		}
	}
}
