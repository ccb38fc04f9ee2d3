// Stand-in for UnityEngine.Component: something attached to a GameObject; forwards name, tag, GetComponent and messages to it.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		[NonSerialized] internal GameObject _GameObject;

		/// <summary>Engine components that advance by themselves (animation, audio) say so and get _Tick each frame.</summary>
		internal virtual bool _bWantsTick
		{
			get { return false; }
		}

		internal virtual void _Tick(float deltaTime)
		{
		}

		public GameObject gameObject
		{
			get { return _GameObject; }
		}

		public Transform transform
		{
			get { return (object)_GameObject != null ? _GameObject._Transform : null; }
		}

		public override string name
		{
			get { return (object)_GameObject != null ? _GameObject.name : base.name; }
			set
			{
				if ((object)_GameObject != null)
				{
					_GameObject.name = value;
				}
				else
				{
					base.name = value;
				}
			}
		}

		#region GetComponent
		public T GetComponent<T>()
		{
			return _GameObject.GetComponent<T>();
		}

		public Component GetComponent(Type type)
		{
			return _GameObject.GetComponent(type);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return _GameObject.GetComponentsInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return _GameObject.GetComponentsInChildren<T>(includeInactive);
		}
		#endregion
	}
}
