// Stand-in for UnityEngine.Behaviour: a component that can be enabled and disabled (OnEnable/OnDisable on change).
using System;

namespace UnityEngine
{
	public class Behaviour : Component
	{
		[NonSerialized] internal bool _bEnabled = true;

		public bool enabled
		{
			get { return _bEnabled; }
			set
			{
				if (_bEnabled == value)
				{
					return;
				}
				_bEnabled = value;
				StandInEngine._BehaviourEnabledChanged(this, value);
			}
		}

	}
}
