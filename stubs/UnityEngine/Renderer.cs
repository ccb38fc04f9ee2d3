// Stand-in for UnityEngine.Renderer: what draws an object; its material is its own copy once asked for, as in the engine.
using System;

namespace UnityEngine
{
	public class Renderer : Component
	{
		[NonSerialized] private bool _bEnabled = true;
		[NonSerialized] private Material _SharedMaterial;
		[NonSerialized] private bool _bOwnMaterial;

		public bool enabled
		{
			get { return _bEnabled; }
			set { _bEnabled = value; }
		}

		/// <summary>This renderer's own material: the shared one is copied the first time (a blank one when there is none).</summary>
		public Material material
		{
			get
			{
				if ((object)_SharedMaterial == null || _SharedMaterial._bDestroyed)
				{
					_SharedMaterial = new Material();
					_SharedMaterial.name = "Default-Material (Instance)";
					_bOwnMaterial = true;
				}
				else if (!_bOwnMaterial)
				{
					string baseName = _SharedMaterial.name;
					_SharedMaterial = (Material)Object.Instantiate(_SharedMaterial);
					_SharedMaterial.name = baseName + " (Instance)";
					_bOwnMaterial = true;
				}
				return _SharedMaterial;
			}
			set
			{
				_SharedMaterial = value;
				_bOwnMaterial = true;
			}
		}

		internal override void _CopyFrom(Object source, Func<object, object> remap)
		{
			Renderer src = (Renderer)source;
			_bEnabled = src._bEnabled;
			_SharedMaterial = src._SharedMaterial;
			_bOwnMaterial = false;
		}
	}
}
