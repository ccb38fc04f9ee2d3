// Stand-in for UnityEngine.Transform: parent/children and local/world position, rotation and scale (plain TRS math).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		[NonSerialized] internal Transform _Parent;
		[NonSerialized] internal readonly List<Transform> _Children = new List<Transform>();
		[NonSerialized] private Vector3 _LocalPosition = Vector3.zero;
		[NonSerialized] private Quaternion _LocalRotation = Quaternion.identity;
		[NonSerialized] private Vector3 _LocalScale = Vector3.one;

		internal Transform()
		{
		}

		#region Hierarchy
		public Transform parent
		{
			get { return _Parent; }
			set { SetParent(value, true); }
		}

		/// <summary>Moves the transform under another; worldPositionStays keeps its world position, rotation and scale.</summary>
		internal void SetParent(Transform p, bool worldPositionStays)
		{
			// Internal in this stub, while Unity's SetParent overloads are public, so other code
			// can reparent only through the parent setter.
			if ((object)p == (object)_Parent)
			{
				return;
			}
			for (Transform t = p; (object)t != null; t = t._Parent)
			{
				if ((object)t == (object)this)
				{
					Debug.LogError("Cannot parent a transform to itself or to one of its children.");
					return;
				}
			}
			Vector3 worldPos = position;
			Quaternion worldRot = rotation;
			Vector3 worldScale = lossyScale;
			bool bWasActive = _GameObject.activeInHierarchy;

			if ((object)_Parent != null)
			{
				_Parent._Children.Remove(this);
			}
			_Parent = p;
			if ((object)p != null)
			{
				p._Children.Add(this);
				if (p._GameObject._bInScene != _GameObject._bInScene)
				{
					StandInEngine._SetInScene(_GameObject, p._GameObject._bInScene);
				}
			}

			if (worldPositionStays)
			{
				position = worldPos;
				rotation = worldRot;
				Vector3 parentScale = (object)p != null ? p.lossyScale : Vector3.one;
				_LocalScale = new Vector3(Div(worldScale.x, parentScale.x), Div(worldScale.y, parentScale.y), Div(worldScale.z, parentScale.z));
			}

			bool bIsActive = _GameObject.activeInHierarchy;
			if (bWasActive != bIsActive)
			{
				StandInEngine._HierarchyActiveChanged(_GameObject, bIsActive);
			}
		}

		private static float Div(float a, float b)
		{
			return b == 0f ? a : a / b;
		}

		/// <summary>
		/// Internal in this stub; Unity's Transform.root is public.
		/// </summary>
		internal Transform root
		{
			get
			{
				Transform t = this;
				while ((object)t._Parent != null)
				{
					t = t._Parent;
				}
				return t;
			}
		}

		public int childCount
		{
			get { return _Children.Count; }
		}

		public Transform GetChild(int index)
		{
			if (index < 0 || index >= _Children.Count)
			{
				throw new UnityException("Transform child out of bounds");
			}
			return _Children[index];
		}

		/// <summary>Child by name, or by a '/' path of names, among the children whatever their active state.</summary>
		public Transform Find(string name)
		{
			if (name == null)
			{
				return null;
			}
			Transform current = this;
			foreach (string part in name.Split('/'))
			{
				if (part.Length == 0)
				{
					continue;
				}
				Transform next = null;
				foreach (Transform child in current._Children)
				{
					if (child.name == part)
					{
						next = child;
						break;
					}
				}
				if ((object)next == null)
				{
					return null;
				}
				current = next;
			}
			return current;
		}

		/// <summary>Enumerates the children present when the loop starts.</summary>
		public IEnumerator GetEnumerator()
		{
			// Loops over a copy of the child list. Unity's enumerator instead reads the live list
			// by index, so there a child added or removed mid-loop shifts the enumeration.
			return _Children.ToArray().GetEnumerator();
		}
		#endregion

		#region Local values
		public Vector3 localPosition
		{
			get { return _LocalPosition; }
			set { _LocalPosition = value; }
		}

		public Quaternion localRotation
		{
			get { return _LocalRotation; }
			set { _LocalRotation = value; }
		}

		public Vector3 localScale
		{
			get { return _LocalScale; }
			set { _LocalScale = value; }
		}

		public Vector3 localEulerAngles
		{
			get { return _LocalRotation.eulerAngles; }
			set { _LocalRotation = Quaternion.Euler(value); }
		}
		#endregion

		#region World values
		public Vector3 position
		{
			get { return (object)_Parent != null ? _Parent.TransformPoint(_LocalPosition) : _LocalPosition; }
			set { _LocalPosition = (object)_Parent != null ? _Parent.InverseTransformPoint(value) : value; }
		}

		public Quaternion rotation
		{
			get { return (object)_Parent != null ? _Parent.rotation * _LocalRotation : _LocalRotation; }
			set { _LocalRotation = (object)_Parent != null ? Quaternion.Inverse(_Parent.rotation) * value : value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		/// <summary>
		/// Internal in this stub; Unity's lossyScale is public.
		/// </summary>
		internal Vector3 lossyScale
		{
			get
			{
				Vector3 parentScale = (object)_Parent != null ? _Parent.lossyScale : Vector3.one;
				return Vector3.Scale(parentScale, _LocalScale);
			}
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		/// <summary>
		/// Read-only in this stub; Unity's Transform.up also has a setter.
		/// </summary>
		public Vector3 up
		{
			get { return rotation * Vector3.up; }
		}

		/// <summary>
		/// Read-only in this stub; Unity's Transform.right also has a setter.
		/// </summary>
		public Vector3 right
		{
			get { return rotation * Vector3.right; }
		}
		#endregion

		#region Conversions
		/// <summary>
		/// Internal in this stub, though Unity's TransformPoint, InverseTransformPoint and
		/// TransformDirection are all public.
		/// </summary>
		internal Vector3 TransformPoint(Vector3 p)
		{
			Vector3 inParent = _LocalPosition + _LocalRotation * Vector3.Scale(_LocalScale, p);
			return (object)_Parent != null ? _Parent.TransformPoint(inParent) : inParent;
		}

		internal Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 inParent = (object)_Parent != null ? _Parent.InverseTransformPoint(p) : p;
			Vector3 unrotated = Quaternion.Inverse(_LocalRotation) * (inParent - _LocalPosition);
			return new Vector3(Div(unrotated.x, _LocalScale.x), Div(unrotated.y, _LocalScale.y), Div(unrotated.z, _LocalScale.z));
		}

		internal Vector3 TransformDirection(Vector3 direction)
		{
			return rotation * direction;
		}

		public Vector3 InverseTransformDirection(Vector3 direction)
		{
			return Quaternion.Inverse(rotation) * direction;
		}
		#endregion

		#region Movement
		public void Translate(float x, float y, float z)
		{
			Translate(new Vector3(x, y, z));
		}

		/// <summary>Moves along the transform's own axes.</summary>
		public void Translate(Vector3 translation)
		{
			position = position + TransformDirection(translation);
		}

		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			Rotate(new Vector3(xAngle, yAngle, zAngle));
		}

		/// <summary>Rotates about the transform's own axes (z, then x, then y).</summary>
		public void Rotate(Vector3 eulerAngles)
		{
			_LocalRotation = _LocalRotation * Quaternion.Euler(eulerAngles);
		}

		/// <summary>Rotates by angle degrees about an axis given in the transform's own space.</summary>
		public void Rotate(Vector3 axis, float angle)
		{
			_LocalRotation = _LocalRotation * Quaternion.AngleAxis(angle, axis);
		}

		/// <summary>Rotates about a world axis through a world point.</summary>
		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		public void LookAt(Transform target)
		{
			LookAt(target.position, Vector3.up);
		}

		public void LookAt(Vector3 worldPosition)
		{
			LookAt(worldPosition, Vector3.up);
		}

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 dir = worldPosition - position;
			if (dir.sqrMagnitude > 0f)
			{
				rotation = Quaternion.LookRotation(dir, worldUp);
			}
		}
		#endregion

		internal override void _CopyFrom(Object source, Func<object, object> remap)
		{
			Transform src = (Transform)source;
			_LocalPosition = src._LocalPosition;
			_LocalRotation = src._LocalRotation;
			_LocalScale = src._LocalScale;
		}
	}
}
