// Stand-in for UnityEngine.GameObject: active state, layer, tag, the component list and Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		[NonSerialized] internal Transform _Transform;
		[NonSerialized] internal readonly List<Component> _Components = new List<Component>();
		[NonSerialized] internal bool _bActiveSelf = true;
		/// <summary>False for placeholder prefabs (bundle or resource assets): they are not part of the scene and get no lifecycle calls.</summary>
		[NonSerialized] internal bool _bInScene;
		[NonSerialized] internal bool _bDontDestroyOnLoad;
		[NonSerialized] private int _Layer;
		[NonSerialized] private string _Tag = "Untagged";

		public GameObject() : this("New Game Object", true)
		{
		}

		public GameObject(string name) : this(name, true)
		{
		}

		internal GameObject(string name, bool bInScene)
		{
			this.name = name;
			_bInScene = bInScene;
			_Transform = new Transform();
			_Transform._GameObject = this;
			_Components.Add(_Transform);
			if (bInScene)
			{
				StandInEngine._AddSceneObject(this);
			}
		}

		#region Properties
		public Transform transform
		{
			get { return _Transform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public bool activeSelf
		{
			get { return _bActiveSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (!_bActiveSelf || _bDestroyed)
				{
					return false;
				}
				Transform parent = _Transform._Parent;
				return (object)parent == null || parent._GameObject.activeInHierarchy;
			}
		}

		public int layer
		{
			get { return _Layer; }
			set { _Layer = value; }
		}

		public string tag
		{
			get { return _Tag; }
			set { _Tag = value ?? "Untagged"; }
		}
		#endregion

		/// <summary>Activates or deactivates the object; behaviours that change state get OnEnable/OnDisable (and Awake on first activation).</summary>
		public void SetActive(bool value)
		{
			if (_bActiveSelf == value || _bDestroyed)
			{
				return;
			}
			bool bWasActive = activeInHierarchy;
			_bActiveSelf = value;
			bool bIsActive = activeInHierarchy;
			if (bWasActive != bIsActive)
			{
				StandInEngine._HierarchyActiveChanged(this, bIsActive);
			}
		}

		#region Components
		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
			{
				Debug.LogError("AddComponent asking for invalid type " + componentType);
				return null;
			}
			if (componentType == typeof(Transform))
			{
				return _Transform;
			}
			Component comp = StandInEngine._CreateComponent(componentType);
			comp._GameObject = this;
			_Components.Add(comp);
			StandInEngine._ComponentAdded(comp);
			return comp;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			for (int i = 0; i < _Components.Count; i++)
			{
				if (type.IsInstanceOfType(_Components[i]))
				{
					return _Components[i];
				}
			}
			return null;
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		/// <summary>Components of the type on this object and every descendant, depth first; inactive objects only when asked.</summary>
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<Component> found = new List<Component>();
			CollectInChildren(_Transform, typeof(T), includeInactive, found);
			T[] result = new T[found.Count];
			for (int i = 0; i < found.Count; i++)
			{
				result[i] = (T)(object)found[i];
			}
			return result;
		}

		private static void CollectInChildren(Transform t, Type type, bool includeInactive, List<Component> found)
		{
			GameObject go = t._GameObject;
			if (!includeInactive && !go.activeInHierarchy)
			{
				return;
			}
			foreach (Component c in go._Components)
			{
				if (type.IsInstanceOfType(c))
				{
					found.Add(c);
				}
			}
			for (int i = 0; i < t._Children.Count; i++)
			{
				CollectInChildren(t._Children[i], type, includeInactive, found);
			}
		}
		#endregion

		#region Messages
		/// <summary>Calls the named method on every behaviour of this object (value passed when the method takes one argument); an error is logged when none has it.</summary>
		public void SendMessage(string methodName, object value)
		{
			if (!StandInEngine._SendMessage(this, methodName, value))
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}
		#endregion

		#region Find
		/// <summary>Active scene object by name, or by a '/' path from a root ("/Root/Child" or "Root/Child").</summary>
		public static GameObject Find(string name)
		{
			return StandInEngine._FindGameObject(name);
		}
		#endregion
	}
}
