/*
 * Holds the full names of common Unity types as strings. Each is computed once from
 * typeof(T).ToString() when the class is first used, for example "UnityEngine.GameObject" for
 * GameObject.
 */
using UnityEngine;

public static class BundleClassReferences {

	/// <summary>
	/// The fields are public static but not readonly, so any code can reassign them, and every
	/// later reader sees the new value.
	/// </summary>
	public static string GameObject_string              = typeof(GameObject).ToString();
    public static string Transform_string               = typeof(Transform).ToString();
    public static string Material_string                = typeof(Material).ToString();
    public static string MeshRenderer_string            = typeof(MeshRenderer).ToString();
    public static string Texture2D_string               = typeof(Texture2D).ToString();
    public static string MeshFilter_string              = typeof(MeshFilter).ToString();
    public static string Mesh_string                    = typeof(Mesh).ToString();
    public static string Shader_string                  = typeof(Shader).ToString();
    public static string MeshCollider_string            = typeof(MeshCollider).ToString();
    public static string BoxCollider_string             = typeof(BoxCollider).ToString();
    public static string AnimationClip_string           = typeof(AnimationClip).ToString();
    public static string AudioSource_string             = typeof(AudioSource).ToString();
    public static string Animation_string               = typeof(Animation).ToString();
    /// <summary>
    /// String equality with these names matches the exact type only; a MonoBehaviour subclass has
    /// its own name and will not equal MonoBehaviour_string.
    /// </summary>
    public static string MonoBehaviour_string           = typeof(MonoBehaviour).ToString();
    public static string Projector_string               = typeof(Projector).ToString();
    public static string SphereCollider_string          = typeof(SphereCollider).ToString();
    public static string CapsuleCollider_string         = typeof(CapsuleCollider).ToString();
    public static string SkinnedMeshRenderer_string     = typeof(SkinnedMeshRenderer).ToString();
    /// <summary>
    /// Each value comes from the compiled type, so it reflects whatever namespace that type
    /// actually lives in rather than a hand-written name.
    /// </summary>
    public static string NavMeshAgent_string            = typeof(NavMeshAgent).ToString();
    public static string ParticleSystem_string          = typeof(ParticleSystem).ToString();
    public static string ParticleSystemRenderer_string  = typeof(ParticleSystemRenderer).ToString();
    public static string Camera_string                  = typeof(Camera).ToString();
    public static string Rigidbody_string               = typeof(Rigidbody).ToString();
    public static string RenderTexture_string           = typeof(RenderTexture).ToString();
    public static string Avatar_string                  = typeof(Avatar).ToString();
    public static string Animator_string                = typeof(Animator).ToString();
    public static string Light_string                   = typeof(Light).ToString();
    public static string Font_string                    = typeof(Font).ToString();
    public static string Cubemap_string                 = typeof(Cubemap).ToString();
    public static string NavMeshObstacle_string         = typeof(NavMeshObstacle).ToString();
    public static string AudioClip_string               = typeof(AudioClip).ToString();
    public static string TerrainCollider_string         = typeof(TerrainCollider).ToString();
    public static string AudioListener_string           = typeof(AudioListener).ToString();
    public static string GUILayer_string                = typeof(GUILayer).ToString();
    public static string FlareLayer_string              = typeof(FlareLayer).ToString();
    
}
