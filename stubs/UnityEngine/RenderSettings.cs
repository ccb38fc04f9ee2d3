// Stand-in for UnityEngine.RenderSettings: scene-wide ambient light and fog (kept, nothing drawn).
namespace UnityEngine
{
	/// <summary>
	/// Scene-wide ambient light and fog settings, kept as plain static properties with starting
	/// values.
	/// </summary>
	public static class RenderSettings
	{
		public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
		public static Rendering.AmbientMode ambientMode { get; set; } = Rendering.AmbientMode.Skybox;
		public static bool fog { get; set; }
		public static Color fogColor { get; set; } = Color.grey;
		public static float fogDensity { get; set; } = 0.01f;
		public static float fogStartDistance { get; set; }
		public static float fogEndDistance { get; set; } = 300f;
		public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
	}
}
