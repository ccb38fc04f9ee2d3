using UnityEngine;

/// <summary>
/// Holds the alpha an animal's renderers are faded to. Its value is driven from the animation
/// clips; ChangeMaterialColor copies it onto each renderer every frame.
/// </summary>
public class AnimalFadeHelper : MonoBehaviour {

	/// <summary>
	/// Animated by the clips; kept between 0 (gone) and 1 (fully visible) when read.
	/// </summary>
	[SerializeField]
	private float _Alpha = 1.0f;

	public float Alpha
	{
		get { return Mathf.Clamp01(_Alpha); }
	}

}
