// Stand-in for UnityEngine.Object: the base of every engine object (name, instance id, Destroy, Instantiate, null-equality of destroyed objects).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		private static int s_NextInstanceId = 0;

		[NonSerialized] internal int _InstanceId;
		[NonSerialized] internal bool _bDestroyed;
		[NonSerialized] private string _Name = "";
		[NonSerialized] private HideFlags _HideFlags = HideFlags.None;

		public Object()
		{
			// The engine hands out negative ids for objects made at run time.
			_InstanceId = System.Threading.Interlocked.Decrement(ref s_NextInstanceId) * 2;
			StandInEngine._RegisterObject(this);
		}

		/// <summary>Name of the object; components share the name of their GameObject.</summary>
		public virtual string name
		{
			get { return _Name; }
			set { _Name = value ?? ""; }
		}

		public HideFlags hideFlags
		{
			get { return _HideFlags; }
			set { _HideFlags = value; }
		}

		public int GetInstanceID()
		{
			return _InstanceId;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object))
			{
				return false;
			}
			return CompareObjects(this, (Object)other);
		}

		public override int GetHashCode()
		{
			return _InstanceId;
		}

		#region Null-equality
		/// <summary>A destroyed object compares equal to null, as in the engine.</summary>
		private static bool CompareObjects(Object a, Object b)
		{
			bool bANull = (object)a == null;
			bool bBNull = (object)b == null;
			if (bANull && bBNull)
			{
				return true;
			}
			if (bBNull)
			{
				return a._bDestroyed;
			}
			if (bANull)
			{
				return b._bDestroyed;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator ==(Object a, Object b)
		{
			return CompareObjects(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !CompareObjects(a, b);
		}

		public static implicit operator bool(Object o)
		{
			return (object)o != null && !o._bDestroyed;
		}
		#endregion

		#region Destroy
		/// <summary>Destroys the object at the end of the current frame.</summary>
		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		/// <summary>Destroys the object once the given number of seconds has passed (end of that frame).</summary>
		public static void Destroy(Object obj, float t)
		{
			if ((object)obj == null || obj._bDestroyed)
			{
				return;
			}
			if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted; destroy the GameObject instead.");
				return;
			}
			StandInEngine._QueueDestroy(obj, t);
		}

		public static void DestroyObject(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void DestroyImmediate(Object obj)
		{
			if ((object)obj == null || obj._bDestroyed)
			{
				return;
			}
			if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted; destroy the GameObject instead.");
				return;
			}
			StandInEngine._DestroyNow(obj);
		}

		/// <summary>Keeps the root GameObject of the object alive through level loads.</summary>
		public static void DontDestroyOnLoad(Object target)
		{
			if ((object)target == null)
			{
				return;
			}
			GameObject go = target as GameObject;
			if ((object)go == null && target is Component)
			{
				go = ((Component)target).gameObject;
			}
			if ((object)go != null)
			{
				go.transform.root.gameObject._bDontDestroyOnLoad = true;
			}
		}
		#endregion

		#region Find
		/// <summary>Every live object of the type in the scene (active GameObjects only). The array's element type is the asked type.</summary>
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = StandInEngine._FindSceneObjects(type, false);
			Array result = Array.CreateInstance(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), found.Count);
			for (int i = 0; i < found.Count; i++)
			{
				result.SetValue(found[i], i);
			}
			return (Object[])result;
		}

		#endregion

		#region Instantiate
		/// <summary>Clone of the original: a GameObject (or a component's GameObject) is copied with its whole hierarchy.</summary>
		public static Object Instantiate(Object original)
		{
			return Cloner.Clone(original, null, false, Vector3.zero, Quaternion.identity);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Cloner.Clone(original, null, true, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Cloner.Clone(original, null, false, Vector3.zero, Quaternion.identity);
		}
		#endregion

		/// <summary>Internal hook: a clone of an engine object copies its own private state here.</summary>
		internal virtual void _CopyFrom(Object source, Func<object, object> remap)
		{
		}

		/// <summary>Internal hook: called once when the object is destroyed.</summary>
		internal virtual void _OnDestroyed()
		{
		}
	}
}
