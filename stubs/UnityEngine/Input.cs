// Stand-in for UnityEngine.Input: keys, mouse, axes and touches, read from the state StandInEngine's input calls set.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		private static readonly object s_Lock = new object();
		private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
		private static readonly List<KeyValuePair<KeyCode, bool>> s_Queued = new List<KeyValuePair<KeyCode, bool>>();
		private static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
		internal static Vector3 _MousePosition;
		internal static Touch[] _Touches = new Touch[0];

		#region State set by StandInEngine
		internal static void _Press(KeyCode key)
		{
			lock (s_Lock)
			{
				s_Queued.Add(new KeyValuePair<KeyCode, bool>(key, true));
			}
		}

		internal static void _Release(KeyCode key)
		{
			lock (s_Lock)
			{
				s_Queued.Add(new KeyValuePair<KeyCode, bool>(key, false));
			}
		}

		internal static void _SetMouseButton(int button, bool bDown)
		{
			KeyCode key = (KeyCode)((int)KeyCode.Mouse0 + button);
			if (bDown)
			{
				_Press(key);
			}
			else
			{
				_Release(key);
			}
		}

		internal static void _SetAxis(string axisName, float value)
		{
			lock (s_Lock)
			{
				s_Axes[axisName] = value;
			}
		}

		/// <summary>Applies the presses and releases queued since the last frame.</summary>
		internal static void _BeginFrame()
		{
			lock (s_Lock)
			{
				s_Down.Clear();
				s_Up.Clear();
				foreach (KeyValuePair<KeyCode, bool> change in s_Queued)
				{
					if (change.Value)
					{
						if (s_Held.Add(change.Key))
						{
							s_Down.Add(change.Key);
						}
					}
					else if (s_Held.Remove(change.Key))
					{
						s_Up.Add(change.Key);
					}
				}
				s_Queued.Clear();
			}
		}

		internal static void _Reset()
		{
			lock (s_Lock)
			{
				s_Held.Clear();
				s_Down.Clear();
				s_Up.Clear();
				s_Queued.Clear();
				s_Axes.Clear();
			}
			_MousePosition = Vector3.zero;
			_Touches = new Touch[0];
		}
		#endregion

		public static bool GetKey(KeyCode key)
		{
			lock (s_Lock)
			{
				return s_Held.Contains(key);
			}
		}

		public static bool GetKeyDown(KeyCode key)
		{
			lock (s_Lock)
			{
				return s_Down.Contains(key);
			}
		}

		public static bool GetKeyUp(KeyCode key)
		{
			lock (s_Lock)
			{
				return s_Up.Contains(key);
			}
		}

		public static bool anyKeyDown
		{
			get
			{
				lock (s_Lock)
				{
					return s_Down.Count > 0;
				}
			}
		}

		public static bool GetMouseButton(int button)
		{
			return GetKey((KeyCode)((int)KeyCode.Mouse0 + button));
		}

		public static Vector3 mousePosition
		{
			get { return _MousePosition; }
		}

		/// <summary>The axis value last set (0 when never set).</summary>
		public static float GetAxis(string axisName)
		{
			// Unlike Unity, the value comes back exactly as it was last set, with no smoothing
			// across frames, and an unknown name gives 0 where Unity throws an ArgumentException
			// for an axis its input settings do not define.
			lock (s_Lock)
			{
				float value;
				return s_Axes.TryGetValue(axisName, out value) ? value : 0f;
			}
		}

		public static int touchCount
		{
			get { return _Touches.Length; }
		}

		public static Touch[] touches
		{
			get { return (Touch[])_Touches.Clone(); }
		}

		public static Touch GetTouch(int index)
		{
			return _Touches[index];
		}
	}
}
