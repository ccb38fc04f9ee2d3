// Stand-in for UnityEngine.SpriteRenderer: draws a sprite (kept, not drawn).
using System;

namespace UnityEngine
{
	public class SpriteRenderer : Renderer
	{
		[NonSerialized] private Sprite _Sprite;

		public Sprite sprite
		{
			get { return _Sprite; }
			set { _Sprite = value; }
		}

		internal override void _CopyFrom(Object source, Func<object, object> remap)
		{
			base._CopyFrom(source, remap);
			_Sprite = ((SpriteRenderer)source)._Sprite;
		}
	}
}
