// Stand-in for UnityEngine.Camera: a view with plain perspective/orthographic projection math for screen points and rays (nothing is rendered).
using System;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		[NonSerialized] private float _FieldOfView = 60f;
		[NonSerialized] private bool _bOrthographic;
		[NonSerialized] private float _OrthographicSize = 5f;
		[NonSerialized] private Rect _Rect = new Rect(0f, 0f, 1f, 1f);
		[NonSerialized] private RenderTexture _TargetTexture;

		/// <summary>The first enabled camera tagged "MainCamera" on an active object.</summary>
		public static Camera main
		{
			get
			{
				foreach (Object o in StandInEngine._FindSceneObjects(typeof(Camera), false))
				{
					Camera c = (Camera)o;
					if (c._bEnabled && c._GameObject.tag == "MainCamera")
					{
						return c;
					}
				}
				return null;
			}
		}

		public float fieldOfView
		{
			get { return _FieldOfView; }
			set { _FieldOfView = value; }
		}

		public bool orthographic
		{
			get { return _bOrthographic; }
			set { _bOrthographic = value; }
		}

		public float orthographicSize
		{
			get { return _OrthographicSize; }
			set { _OrthographicSize = value; }
		}

		/// <summary>The part of the screen the camera draws to, in 0..1 screen units.</summary>
		public Rect rect
		{
			get { return _Rect; }
			set { _Rect = value; }
		}

		public RenderTexture targetTexture
		{
			get { return _TargetTexture; }
			set { _TargetTexture = value; }
		}

		private float PixelWidth
		{
			get { return Math.Max(1f, _Rect.width * ((object)_TargetTexture != null && _TargetTexture.width > 0 ? _TargetTexture.width : Screen.width)); }
		}

		private float PixelHeight
		{
			get { return Math.Max(1f, _Rect.height * ((object)_TargetTexture != null && _TargetTexture.height > 0 ? _TargetTexture.height : Screen.height)); }
		}

		private float PixelX
		{
			get { return _Rect.x * ((object)_TargetTexture != null && _TargetTexture.width > 0 ? _TargetTexture.width : Screen.width); }
		}

		private float PixelY
		{
			get { return _Rect.y * ((object)_TargetTexture != null && _TargetTexture.height > 0 ? _TargetTexture.height : Screen.height); }
		}

		/// <summary>Screen pixels (origin bottom left) of a world point; z is its distance in front of the camera.</summary>
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Transform t = transform;
			Vector3 p = Quaternion.Inverse(t.rotation) * (position - t.position);
			float aspect = PixelWidth / PixelHeight;
			float nx, ny;
			if (_bOrthographic)
			{
				nx = p.x / (_OrthographicSize * aspect);
				ny = p.y / _OrthographicSize;
			}
			else
			{
				float tan = (float)Math.Tan(_FieldOfView * 0.5f * Mathf.Deg2Rad);
				float z = Math.Abs(p.z) < 1e-6f ? 1e-6f : p.z;
				nx = p.x / (z * tan * aspect);
				ny = p.y / (z * tan);
			}
			return new Vector3(PixelX + (nx + 1f) * 0.5f * PixelWidth, PixelY + (ny + 1f) * 0.5f * PixelHeight, p.z);
		}

		/// <summary>The ray from the camera through a screen pixel.</summary>
		public Ray ScreenPointToRay(Vector3 position)
		{
			// The ray starts at the camera's own position (for an orthographic camera, on the
			// plane through the camera), not on the near clip plane as it does in Unity.
			Transform t = transform;
			float nx = (position.x - PixelX) / PixelWidth * 2f - 1f;
			float ny = (position.y - PixelY) / PixelHeight * 2f - 1f;
			float aspect = PixelWidth / PixelHeight;
			if (_bOrthographic)
			{
				Vector3 local = new Vector3(nx * _OrthographicSize * aspect, ny * _OrthographicSize, 0f);
				return new Ray(t.position + t.rotation * local, t.forward);
			}
			float tan = (float)Math.Tan(_FieldOfView * 0.5f * Mathf.Deg2Rad);
			Vector3 dir = new Vector3(nx * tan * aspect, ny * tan, 1f);
			return new Ray(t.position, t.rotation * dir);
		}

		internal override void _CopyFrom(Object source, Func<object, object> remap)
		{
			Camera src = (Camera)source;
			_FieldOfView = src._FieldOfView;
			_bOrthographic = src._bOrthographic;
			_OrthographicSize = src._OrthographicSize;
			_Rect = src._Rect;
			_TargetTexture = src._TargetTexture;
		}
	}
}
