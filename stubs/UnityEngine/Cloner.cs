// Stand-in helper behind Object.Instantiate (not an engine API): deep-copies a GameObject hierarchy and its components' fields, pointing references inside the copy at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		private sealed class RefComparer : IEqualityComparer<object>
		{
			public new bool Equals(object a, object b) { return ReferenceEquals(a, b); }
			public int GetHashCode(object o) { return RuntimeHelpers.GetHashCode(o); }
		}

		private const int MaxDepth = 8;

		internal static Object Clone(Object original, Transform parent, bool bSetPose, Vector3 position, Quaternion rotation)
		{
			if ((object)original == null || original._bDestroyed)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			Dictionary<object, object> map = new Dictionary<object, object>(new RefComparer());
			GameObject srcGo = original as GameObject;
			if ((object)srcGo == null && original is Component)
			{
				srcGo = ((Component)original)._GameObject;
			}
			if ((object)srcGo == null)
			{
				Object copy = CloneAsset(original, map);
				copy.name = original.name + "(Clone)";
				return copy;
			}

			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = CloneGameObject(srcGo, map, pairs);
			root.name = srcGo.name + "(Clone)";
			foreach (KeyValuePair<Component, Component> pair in pairs)
			{
				CopyFields(pair.Key, pair.Value, map, 0);
				pair.Value._CopyFrom(pair.Key, v => Remap(v, map));
				Behaviour srcB = pair.Key as Behaviour;
				if ((object)srcB != null)
				{
					((Behaviour)pair.Value)._bEnabled = srcB._bEnabled;
				}
			}
			// The pose is set as local values and the parent is then attached with
			// worldPositionStays false, so the pose ends up relative to the parent, whereas Unity
			// places an instance given a position and a parent at that world position.
			if (bSetPose)
			{
				root._Transform.localPosition = position;
				root._Transform.localRotation = rotation;
			}
			if ((object)parent != null)
			{
				root._Transform.SetParent(parent, false);
			}
			foreach (KeyValuePair<Component, Component> pair in pairs)
			{
				StandInEngine._RegisterClonedComponent(pair.Value);
			}
			StandInEngine._SetInScene(root, true);
			object result;
			return map.TryGetValue(original, out result) ? (Object)result : root;
		}

		private static GameObject CloneGameObject(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject dst = new GameObject(src.name, false);
			dst._bActiveSelf = src._bActiveSelf;
			dst.layer = src.layer;
			dst.tag = src.tag;
			map[src] = dst;
			map[src._Transform] = dst._Transform;
			dst._Transform._CopyFrom(src._Transform, null);
			foreach (Component c in src._Components)
			{
				if (c is Transform || c._bDestroyed)
				{
					continue;
				}
				Component copy = StandInEngine._CreateComponent(c.GetType());
				copy._GameObject = dst;
				dst._Components.Add(copy);
				map[c] = copy;
				pairs.Add(new KeyValuePair<Component, Component>(c, copy));
			}
			foreach (Transform child in src._Transform._Children)
			{
				if (child._GameObject._bDestroyed)
				{
					continue;
				}
				GameObject childCopy = CloneGameObject(child._GameObject, map, pairs);
				childCopy._Transform._Parent = dst._Transform;
				dst._Transform._Children.Add(childCopy._Transform);
			}
			return dst;
		}

		private static Object CloneAsset(Object original, Dictionary<object, object> map)
		{
			Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
			map[original] = copy;
			CopyFields(original, copy, map, 0);
			copy._CopyFrom(original, v => Remap(v, map));
			return copy;
		}

		private static object Remap(object value, Dictionary<object, object> map)
		{
			object mapped;
			return value != null && map.TryGetValue(value, out mapped) ? mapped : value;
		}

		private static bool IsEngineBase(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(object);
		}

		/// <summary>Copies the fields a save would keep (not [NonSerialized], not readonly) from src to dst.</summary>
		private static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
		{
			// Copies every instance field that is not [NonSerialized], readonly or const, private
			// ones included, whereas Unity's Instantiate copies only serialized fields, so there a
			// private field without [SerializeField] keeps its initial value.
			for (Type t = src.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
					{
						continue;
					}
					object copy;
					if (TryCopyValue(f.GetValue(src), map, depth, out copy))
					{
						f.SetValue(dst, copy);
					}
				}
			}
		}

		/// <summary>
		/// The value a copy gets: engine objects are remapped into the copy, plain values kept,
		/// arrays and lists copied, serializable classes of the project deep-copied. False for
		/// anything else (delegates, dictionaries...), which keeps the value the new object was built with.
		/// </summary>
		private static bool TryCopyValue(object value, Dictionary<object, object> map, int depth, out object copy)
		{
			copy = value;
			if (value == null)
			{
				return true;
			}
			if (value is Object)
			{
				copy = Remap(value, map);
				return true;
			}
			Type vt = value.GetType();
			if (vt.IsPrimitive || vt.IsEnum || vt.IsValueType || value is string)
			{
				return true;
			}
			if (value is Delegate || depth >= MaxDepth)
			{
				return false;
			}
			// An object that has already been copied is reused, so two fields that share one plain
			// object still share one copy, whereas Unity's serializer copies such a class into
			// each field separately.
			object seen;
			if (map.TryGetValue(value, out seen))
			{
				copy = seen;
				return true;
			}
			Array array = value as Array;
			if (array != null)
			{
				if (array.Rank != 1)
				{
					return false;
				}
				Array newArray = Array.CreateInstance(vt.GetElementType(), array.Length);
				map[value] = newArray;
				for (int i = 0; i < array.Length; i++)
				{
					object element;
					newArray.SetValue(TryCopyValue(array.GetValue(i), map, depth + 1, out element) ? element : array.GetValue(i), i);
				}
				copy = newArray;
				return true;
			}
			if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)value;
				IList newList = (IList)Activator.CreateInstance(vt);
				map[value] = newList;
				foreach (object item in list)
				{
					object element;
					newList.Add(TryCopyValue(item, map, depth + 1, out element) ? element : item);
				}
				copy = newList;
				return true;
			}
			bool bSystemType = vt.Assembly == typeof(object).Assembly || (vt.Namespace != null && vt.Namespace.StartsWith("System"));
			if (vt.IsDefined(typeof(SerializableAttribute), false) && !bSystemType)
			{
				object inst = RuntimeHelpers.GetUninitializedObject(vt);
				ConstructorInfo ctor = vt.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				if (ctor != null)
				{
					try
					{
						inst = ctor.Invoke(null);
					}
					catch (TargetInvocationException)
					{
					}
				}
				map[value] = inst;
				CopyFields(value, inst, map, depth + 1);
				copy = inst;
				return true;
			}
			return false;
		}
	}
}
