// Stand-in for UnityEngine.GUILayout: auto-laid-out IMGUI controls that draw nothing; buttons and toggles answer queued clicks.
using System;

namespace UnityEngine
{
	public static class GUILayout
	{
		public static bool Button(string text, params GUILayoutOption[] options)
		{
			return StandInEngine._GuiButton(text);
		}

		public static bool Button(GUIContent content, params GUILayoutOption[] options)
		{
			return StandInEngine._GuiButton(content != null ? content.text : "");
		}

		/// <summary>A queued click on the label flips the value.</summary>
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
		{
			return StandInEngine._GuiButton(text) ? !value : value;
		}

		public static bool Toggle(bool value, GUIContent content, params GUILayoutOption[] options)
		{
			return StandInEngine._GuiButton(content != null ? content.text : "") ? !value : value;
		}

		public static void Label(string text, params GUILayoutOption[] options)
		{
		}

		public static void BeginHorizontal(params GUILayoutOption[] options)
		{
		}

		public static void EndHorizontal()
		{
		}

		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
		{
			return scrollPosition;
		}

		public static void EndScrollView()
		{
		}

		/// <summary>Runs the window's contents (so its controls are seen) and keeps the window where it is.</summary>
		public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options)
		{
			if (func != null)
			{
				func(id);
			}
			return screenRect;
		}

		public static GUILayoutOption Height(float height)
		{
			return new GUILayoutOption("Height", height);
		}

		public static GUILayoutOption ExpandWidth(bool expand)
		{
			return new GUILayoutOption("ExpandWidth", expand);
		}
	}
}
