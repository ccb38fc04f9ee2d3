// Stand-in for UnityEngine.Collider: a physics shape that can be switched off (nothing collides here).
using System;

namespace UnityEngine
{
	public class Collider : Component
	{
		[NonSerialized] private bool _bEnabled = true;

		public bool enabled
		{
			get { return _bEnabled; }
			set { _bEnabled = value; }
		}

		internal override void _CopyFrom(Object source, Func<object, object> remap)
		{
			_bEnabled = ((Collider)source)._bEnabled;
		}
	}
}
