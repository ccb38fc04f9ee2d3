// Stand-in for UnityEngine.GUITexture: a flat screen image (kept, not drawn).
namespace UnityEngine
{
	public class GUITexture : Behaviour
	{
		public RectOffset border { get; set; } = new RectOffset();
		public Color color { get; set; } = new Color(0.5f, 0.5f, 0.5f, 0.5f);
		public Rect pixelInset { get; set; }
	}
}
