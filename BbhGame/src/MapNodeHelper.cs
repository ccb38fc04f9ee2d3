/*
 * Draws up to four map paths from this node to target objects, updating them every frame, in the
 * editor as well as at play time. For each slot, the path's UITexture width is set from the world
 * distance to the target, and its UV width is tiled to match. The path's parent is turned toward
 * the target. An arrow object is kept matched to the path's size and local transform. Path and
 * arrow children are found by name with a recursive search, retried each frame while missing. A
 * missing arrow is created from a texture named "PathArrow" on the path's LgMaterialHolder.
 */
using UnityEngine;
using BelviMex.AssetManager;

/// <summary>
/// ExecuteInEditMode lets Update run in the editor, so paths follow targets while the map is being
/// laid out.
/// </summary>
[ExecuteInEditMode]
public class MapNodeHelper : MonoBehaviour
{
	
	/// <summary>
	/// Slots 1 to 4 are each a target, a path and an arrow. Start overwrites the path and arrow
	/// fields with whatever child of that name it finds.
	/// </summary>
	public GameObject Target_1;
	public GameObject PathObject_1;
	public GameObject PathArrow_1;
	
	public GameObject Target_2;
	public GameObject PathObject_2;
	public GameObject PathArrow_2;
	
	public GameObject Target_3;
	public GameObject PathObject_3;
	public GameObject PathArrow_3;
	
	public GameObject Target_4;
	public GameObject PathObject_4;
	public GameObject PathArrow_4;
	
	public GameObject SelectableHighlight;
	
	public bool bIsUnlocked;
	public bool bIsCompleted;
		
	/// <summary>
	/// Path pixels per world unit of distance; a value of 0 skips resizing. For example, a distance
	/// of 1.2 gives FloorToInt(1.2 * 515) = 618 pixels.
	/// </summary>
	private float PathWidthBaseValue = 515;
	/// <summary>
	/// Pixel length of one repeat of the path texture. A 618-pixel path gets a UV width of 618 /
	/// 256 ≈ 2.41, so the texture repeats about 2.4 times along the path.
	/// </summary>
	private int _NormalLength = 256;
	/// <summary>
	/// Pixel length of one arrow repeat. A 618-pixel arrow gets a UV width of 618 / 34 ≈ 18.2.
	/// </summary>
	private int _Arrow_NormalLength = 34;
	
	private void Start()
	{
		// A child that is not found leaves its field null. AdjustPath then repeats the search on
		// later frames while the slot has a target.
		PathObject_1 = GameObjectFindChild(this.gameObject, "PathObject_1");
		PathObject_2 = GameObjectFindChild(this.gameObject, "PathObject_2");
		PathObject_3 = GameObjectFindChild(this.gameObject, "PathObject_3");
		PathObject_4 = GameObjectFindChild(this.gameObject, "PathObject_4");
		
		PathArrow_1 = GameObjectFindChild(this.gameObject, "PathArrow_1");
		PathArrow_2 = GameObjectFindChild(this.gameObject, "PathArrow_2");
		PathArrow_3 = GameObjectFindChild(this.gameObject, "PathArrow_3");
		PathArrow_4 = GameObjectFindChild(this.gameObject, "PathArrow_4");
		
	}
	
	private void Update()
	{
		AdjustPath();
	}
	
	private void AdjustPath()
	{
		//Path 1
		if(PathObject_1 != null && Target_1 != null)
		{
			// World-space distance, so node and target scale or parenting only matter through
			// their world positions.
			float Vec = Vector3.Distance(this.transform.position, Target_1.transform.position);
			
			if(PathObject_1.GetComponent<UITexture>() != null && PathWidthBaseValue != 0)
			{
				PathObject_1.GetComponent<UITexture>().width = Mathf.FloorToInt(Vec*PathWidthBaseValue);
				// The UV width is recomputed from the freshly set pixel width, so the texture
				// repeat stays at a fixed pixel length however long the path gets.
				PathObject_1.GetComponent<UITexture>().uvRect = new Rect(0,0,(float)PathObject_1.GetComponent<UITexture>().width/(float)_NormalLength, 1); 
			}
				
			// The parent is rotated, not the path itself, so the path must have a parent transform
			// or this throws.
			PathObject_1.transform.parent.transform.LookAt(Target_1.transform);
		}
		else if(PathObject_1 == null && Target_1 != null)
		{
				// The found path is only laid out on the next frame, by the first branch.
				PathObject_1 = GameObjectFindChild(this.gameObject, "PathObject_1");	
		}
		else if(PathObject_1 != null && Target_1 == null && (PathObject_1.GetComponent<UITexture>() != null && PathWidthBaseValue != 0))
		{
			// With the target cleared, the path is shrunk to 2 pixels instead of being hidden or
			// removed.
			PathObject_1.GetComponent<UITexture>().width = 2;
		}
		
		// The arrow copies the path's width, height and local transform each frame so it lies over
		// the path. Its UV width uses its own 34-pixel repeat.
		if(PathArrow_1 != null && PathObject_1 != null && Target_1 != null)
		{
			// Both objects must carry a UITexture here; unlike the path branch, there is no null
			// check.
			PathArrow_1.GetComponent<UITexture>().width = PathObject_1.GetComponent<UITexture>().width;
			PathArrow_1.GetComponent<UITexture>().height = PathObject_1.GetComponent<UITexture>().height;
			PathArrow_1.GetComponent<UITexture>().uvRect = new Rect(0,0,(float)PathArrow_1.GetComponent<UITexture>().width/(float)_Arrow_NormalLength, 1); 
		
			PathArrow_1.transform.localPosition = PathObject_1.transform.localPosition;
			PathArrow_1.transform.localRotation = PathObject_1.transform.localRotation;
			PathArrow_1.transform.localScale = PathObject_1.transform.localScale;
		}else if(PathObject_1 != null && Target_1 != null)
		{
			// An existing child is looked up before one is created, so each arrow is created at
			// most once. The new arrow is synced on the next frame.
			PathArrow_1 = GameObjectFindChild(this.gameObject, "PathArrow_1");	
		
			if(PathArrow_1 == null)
				PathArrow_1 = CreateArrowPath("PathArrow_1", PathObject_1);
			
		}
		else if(PathArrow_1 != null && Target_1 == null)
		{
			// The arrow also collapses to 2 pixels when the target is cleared, matching the path.
			PathArrow_1.GetComponent<UITexture>().width = 2;
		}
		
		//Path 2 **************************************************************************************************
		
		if(PathObject_2 != null && Target_2 != null)
		{
			// Paths 2 to 4 repeat the path 1 logic with their own fields, so a change to one block
			// must be made in all four.
			float Vec = Vector3.Distance(this.transform.position, Target_2.transform.position);
			
			if(PathObject_2.GetComponent<UITexture>() != null && PathWidthBaseValue != 0)
			{
				PathObject_2.GetComponent<UITexture>().width = Mathf.FloorToInt(Vec*PathWidthBaseValue);
				PathObject_2.GetComponent<UITexture>().uvRect = new Rect(0,0,(float)PathObject_2.GetComponent<UITexture>().width/(float)_NormalLength, 1); 
			}
			
			PathObject_2.transform.parent.transform.LookAt(Target_2.transform);
		}
		else if(PathObject_2 == null && Target_2 != null)
		{
				PathObject_2 = GameObjectFindChild(this.gameObject, "PathObject_2");	
		}
		else if(PathObject_2 != null && Target_2 == null && (PathObject_2.GetComponent<UITexture>() != null && PathWidthBaseValue != 0))
		{
			PathObject_2.GetComponent<UITexture>().width = 2;
		}
		
		if(PathArrow_2 != null && PathObject_2 != null && Target_2 != null)
		{
			PathArrow_2.GetComponent<UITexture>().width = PathObject_2.GetComponent<UITexture>().width;
			PathArrow_2.GetComponent<UITexture>().height = PathObject_2.GetComponent<UITexture>().height;
			PathArrow_2.GetComponent<UITexture>().uvRect = new Rect(0,0,(float)PathArrow_2.GetComponent<UITexture>().width/(float)_Arrow_NormalLength, 1); 
		
			PathArrow_2.transform.localPosition = PathObject_2.transform.localPosition;
			PathArrow_2.transform.localRotation = PathObject_2.transform.localRotation;
			PathArrow_2.transform.localScale = PathObject_2.transform.localScale;
		}else if(PathObject_2 != null && Target_2 != null)
		{
			PathArrow_2 = GameObjectFindChild(this.gameObject, "PathArrow_2");	
		
			if(PathArrow_2 == null)
				PathArrow_2 = CreateArrowPath("PathArrow_2", PathObject_2);
			
		}
		else if(PathArrow_2 != null && Target_2 == null)
		{
			PathArrow_2.GetComponent<UITexture>().width = 2;	
		}
		
		//Path 3 **************************************************************************************************
		
		if(PathObject_3 != null && Target_3 != null)
		{
			float Vec = Vector3.Distance(this.transform.position, Target_3.transform.position);
			
			if(PathObject_3.GetComponent<UITexture>() != null && PathWidthBaseValue != 0)
			{
				PathObject_3.GetComponent<UITexture>().width = Mathf.FloorToInt(Vec*PathWidthBaseValue);
				PathObject_3.GetComponent<UITexture>().uvRect = new Rect(0,0,(float)PathObject_3.GetComponent<UITexture>().width/(float)_NormalLength, 1); 
			}
				
			PathObject_3.transform.parent.transform.LookAt(Target_3.transform);
		}
		else if(PathObject_3 == null && Target_3 != null)
		{
				PathObject_3 = GameObjectFindChild(this.gameObject, "PathObject_3");	
		}
		else if(PathObject_3 != null && Target_3 == null && (PathObject_3.GetComponent<UITexture>() != null && PathWidthBaseValue != 0))
		{
			PathObject_3.GetComponent<UITexture>().width = 2;
		}
		
		if(PathArrow_3 != null && PathObject_3 != null && Target_3 != null)
		{
			PathArrow_3.GetComponent<UITexture>().width = PathObject_3.GetComponent<UITexture>().width;
			PathArrow_3.GetComponent<UITexture>().height = PathObject_3.GetComponent<UITexture>().height;
			PathArrow_3.GetComponent<UITexture>().uvRect = new Rect(0,0,(float)PathArrow_3.GetComponent<UITexture>().width/(float)_Arrow_NormalLength, 1); 
		
			PathArrow_3.transform.localPosition = PathObject_3.transform.localPosition;
			PathArrow_3.transform.localRotation = PathObject_3.transform.localRotation;
			PathArrow_3.transform.localScale = PathObject_3.transform.localScale;
		}else if(PathObject_3 != null && Target_3 != null)
		{
			PathArrow_3 = GameObjectFindChild(this.gameObject, "PathArrow_3");	
		
			if(PathArrow_3 == null)
				PathArrow_3 = CreateArrowPath("PathArrow_3", PathObject_3);
			
		}
		else if(PathArrow_3 != null && Target_3 == null)
		{
			PathArrow_3.GetComponent<UITexture>().width = 2;	
		}

		//Path 4 **************************************************************************************************
		
		if(PathObject_4 != null && Target_4 != null)
		{
			float Vec = Vector3.Distance(this.transform.position, Target_4.transform.position);
			
			if(PathObject_4.GetComponent<UITexture>() != null && PathWidthBaseValue != 0)
			{
				PathObject_4.GetComponent<UITexture>().width = Mathf.FloorToInt(Vec*PathWidthBaseValue);
				PathObject_4.GetComponent<UITexture>().uvRect = new Rect(0,0,(float)PathObject_4.GetComponent<UITexture>().width/(float)_NormalLength, 1); 
			}
				
			PathObject_4.transform.parent.transform.LookAt(Target_4.transform);
		}
		else if(PathObject_4 == null && Target_4 != null)
		{
				PathObject_4 = GameObjectFindChild(this.gameObject, "PathObject_4");	
		}
		else if(PathObject_4 != null && Target_4 == null && (PathObject_4.GetComponent<UITexture>() != null && PathWidthBaseValue != 0))
		{
			PathObject_4.GetComponent<UITexture>().width = 2;
		}
		
		
		if(PathArrow_4 != null && PathObject_4 != null && Target_4 != null)
		{
			PathArrow_4.GetComponent<UITexture>().width = PathObject_4.GetComponent<UITexture>().width;
			PathArrow_4.GetComponent<UITexture>().height = PathObject_4.GetComponent<UITexture>().height;
			PathArrow_4.GetComponent<UITexture>().uvRect = new Rect(0,0,(float)PathArrow_4.GetComponent<UITexture>().width/(float)_Arrow_NormalLength, 1); 
		
			PathArrow_4.transform.localPosition = PathObject_4.transform.localPosition;
			PathArrow_4.transform.localRotation = PathObject_4.transform.localRotation;
			PathArrow_4.transform.localScale = PathObject_4.transform.localScale;
		}else if(PathObject_4 != null && Target_4 != null)
		{
			PathArrow_4 = GameObjectFindChild(this.gameObject, "PathArrow_4");	
		
			if(PathArrow_4 == null)
				PathArrow_4 = CreateArrowPath("PathArrow_4", PathObject_4);
			
		}
		else if(PathArrow_4 != null && Target_4 == null)
		{
			PathArrow_4.GetComponent<UITexture>().width = 2;	
		}
		
	}
	
	/// <summary>
	/// Depth-first search that checks obj itself first, then each child in order, and returns the
	/// first match. It returns null when no object of that name exists in the subtree.
	/// </summary>
	private GameObject GameObjectFindChild(GameObject obj, string name)
	{
		if(name == obj.name)
		{
			return obj;
		}
		
		GameObject _obj = null;
		for(int i = 0; i < obj.transform.childCount; i++)
		{
			_obj = GameObjectFindChild(obj.transform.GetChild(i).gameObject, name);	
			if(_obj != null)
				break;
		}
		
		return _obj;
	}
	
	private GameObject CreateArrowPath(string goName, GameObject go)
	{
		// The new object is parented to the path's parent, so it becomes a sibling that turns with
		// the path when the parent faces the target.
		GameObject _new = new GameObject();
		_new.name = goName;
		_new.transform.parent = go.transform.parent;
		
		_new.AddComponent<UITexture>();
		
		UITexture texture = _new.GetComponent<UITexture>();
		Texture mainTexture = null;
		
		// The path must carry an LgMaterialHolder. The first texture named "PathArrow" is used; if
		// none matches, the arrow gets no main texture.
		for(int i = 0; i < go.GetComponent<LgMaterialHolder>().textures.Length; i++)
		{
			if(go.GetComponent<LgMaterialHolder>().textures[i].name == "PathArrow")
			{
				mainTexture = go.GetComponent<LgMaterialHolder>().textures[i];
				break;
			}
			
		}
		
		texture.mainTexture = mainTexture;
		// One depth above the path, so the arrow draws over it.
		texture.depth = go.GetComponent<UITexture>().depth+1;
		texture.pivot = go.GetComponent<UITexture>().pivot;
		// Yellow at 80% opacity.
		texture.color = new Color(1f, 1f, 0, 0.8f);
		
		_new.AddComponent<PathArrowOffsetHelper>();
		
		// The path's local transform is copied so the arrow starts aligned, before AdjustPath
		// syncs it on later frames.
		_new.transform.localPosition = go.transform.localPosition;
		_new.transform.localRotation = go.transform.localRotation;
		_new.transform.localScale = go.transform.localScale;
		
		return _new;
		
	}
	
}
