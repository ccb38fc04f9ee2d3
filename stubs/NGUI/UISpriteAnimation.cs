// Stand-in for NGUI's UISpriteAnimation: flips the UISprite of its object through the atlas sprites whose names start with namePrefix.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays a flip-book on the UISprite of its object: the frames are the atlas sprites whose names
/// start with namePrefix, in name order (shorter names first), shown framesPerSecond a second, once or in a loop.
/// The stand-in has no atlas, so the sprite names it can pick from are those in atlasSpriteNames
/// (empty unless someone fills it); with no frames the sprite is left as it is.
/// </summary>
public class UISpriteAnimation : MonoBehaviour
{
	public int framesPerSecond = 30;

	/// <summary>Names of the sprites of the atlas the frames are picked from.</summary>
	public List<string> atlasSpriteNames = new List<string>();

	#region Fields

	protected string _NamePrefix = "";
	protected bool _bLoop = true;
	protected bool _bActive = true;
	protected int _Index = 0;
	protected float _Delta = 0f;
	protected List<string> _Frames = new List<string>();

	#endregion

	#region Properties

	/// <summary>
	/// Start of the names of the sprites that make the frames. Setting it picks the frames again.
	/// </summary>
	public string namePrefix
	{
		get { return _NamePrefix; }
		set
		{
			if (_NamePrefix != value)
			{
				_NamePrefix = value ?? "";
				RebuildFrames();
			}
		}
	}

	/// <summary>
	/// Start again after the last frame (true), or stop on it (false).
	/// </summary>
	public bool loop
	{
		get { return _bLoop; }
		set { _bLoop = value; }
	}

	#endregion

	#region Methods

	/// <summary>
	/// Plays again from the first frame.
	/// </summary>
	public void Reset()
	{
		RebuildFrames();
		_bActive = true;
		_Index = 0;
		_Delta = 0f;
		ShowFrame();
	}

	protected virtual void Start()
	{
		RebuildFrames();
	}

	protected virtual void Update()
	{
		if (!_bActive || _Frames.Count < 2 || framesPerSecond <= 0)
		{
			return;
		}

		_Delta += Time.deltaTime;
		float frameTime = 1f / framesPerSecond;
		while (_Delta >= frameTime)
		{
			_Delta -= frameTime;
			_Index++;
			if (_Index >= _Frames.Count)
			{
				if (_bLoop)
				{
					_Index = 0;
				}
				else
				{
					_Index = _Frames.Count - 1;
					_bActive = false;
					break;
				}
			}
		}
		ShowFrame();
	}

	private void RebuildFrames()
	{
		_Frames.Clear();
		if (atlasSpriteNames != null)
		{
			foreach (string spriteName in atlasSpriteNames)
			{
				if (!string.IsNullOrEmpty(spriteName) && spriteName.StartsWith(_NamePrefix, StringComparison.Ordinal))
				{
					_Frames.Add(spriteName);
				}
			}
		}
		// Shorter names first, so numbered frames run 1, 2, ... 10 rather than 1, 10, 2.
		_Frames.Sort(CompareFrameNames);
		if (_Index >= _Frames.Count)
		{
			_Index = 0;
		}
	}

	private static int CompareFrameNames(string a, string b)
	{
		if (a.Length != b.Length)
		{
			return a.Length.CompareTo(b.Length);
		}
		return string.CompareOrdinal(a, b);
	}

	private void ShowFrame()
	{
		if (_Frames.Count == 0)
		{
			return;
		}
		UISprite sprite = GetComponent<UISprite>();
		if (sprite != null)
		{
			sprite.spriteName = _Frames[_Index];
		}
	}

	#endregion
}
