// Stand-in for UnityEngine.Material: a shader with its properties and keywords (kept, not rendered).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		[NonSerialized] private Shader _Shader;
		[NonSerialized] private Texture _MainTexture;
		[NonSerialized] private Vector2 _MainTextureOffset;
		/// <summary>
		/// The queue stays 2000 whatever the shader, while the engine reports the shader's own
		/// queue until one is set.
		/// </summary>
		[NonSerialized] private int _RenderQueue = 2000;
		[NonSerialized] private Dictionary<string, float> _Floats = new Dictionary<string, float>();
		[NonSerialized] private Dictionary<string, Color> _Colors = new Dictionary<string, Color>();
		[NonSerialized] private HashSet<string> _Keywords = new HashSet<string>();

		/// <summary>A blank material on the default "Standard" shader.</summary>
		internal Material()
		{
			_Shader = Shader.Find("Standard");
		}

		public Shader shader
		{
			get { return _Shader; }
			set { _Shader = value; }
		}

		public Texture mainTexture
		{
			get { return _MainTexture; }
			set { _MainTexture = value; }
		}

		public Vector2 mainTextureOffset
		{
			get { return _MainTextureOffset; }
			set { _MainTextureOffset = value; }
		}

		public int renderQueue
		{
			get { return _RenderQueue; }
			set { _RenderQueue = value; }
		}

		public void SetFloat(string propertyName, float value)
		{
			_Floats[propertyName] = value;
		}

		/// <summary>The value set for the property (0 when never set).</summary>
		public float GetFloat(string propertyName)
		{
			float value;
			return _Floats.TryGetValue(propertyName, out value) ? value : 0f;
		}

		public void SetInt(string propertyName, int value)
		{
			_Floats[propertyName] = value;
		}

		public void SetColor(string propertyName, Color color)
		{
			_Colors[propertyName] = color;
		}

		/// <summary>
		/// The keyword is only recorded here; unlike the engine, no shader variant is chosen and
		/// nothing changes in drawing.
		/// </summary>
		public void EnableKeyword(string keyword)
		{
			_Keywords.Add(keyword);
		}

		public void DisableKeyword(string keyword)
		{
			_Keywords.Remove(keyword);
		}

		internal override void _CopyFrom(Object source, Func<object, object> remap)
		{
			Material src = (Material)source;
			_Shader = src._Shader;
			_MainTexture = src._MainTexture;
			_MainTextureOffset = src._MainTextureOffset;
			_RenderQueue = src._RenderQueue;
			_Floats = new Dictionary<string, float>(src._Floats);
			_Colors = new Dictionary<string, Color>(src._Colors);
			_Keywords = new HashSet<string>(src._Keywords);
		}
	}
}
