/*
 * Applies a scene environment on request, in the editor as well: when UpdateEnvironment is set,
 * Update clears it and finds the lights and content objects by name in the parent's
 * GameObjectHolder. If a layout is found, it writes fog, ambient and light settings into
 * RenderSettings and moves the player root, trees, grass, backdrop and background objects onto the
 * matching placement markers inside the layout. Found references stay in their fields between
 * runs. Tree and grass markers each carry a TreeLinkHelper that names the object they drive, and a
 * platform check swaps full meshes for their "Simple" children.
 */
using UnityEngine;
using System;
using BelviMex.CoreClasses;

[ExecuteInEditMode]
public class EnvironmentPlacementHelper : MonoBehaviour
{
  #region Data
	public class HuntEnvironment : LgBaseClass
	{
		public string HuntId;
		public GameObject Decor;
	}

  public bool EnableFog = false;
  public Color FogColor;
  public FogMode FogMode;
  public float FogDensity;
  public float FogStart;
  public float FogEnd;
  public Color AmbientColor;
  
  public  string        MainLightName;
  private Light         Mainlight       = null;
  public Color MainlightColor;
  public float MainlightIntensity;
  
  public  string        BackLightName;
  private Light         Backlight       = null;
  public Color BacklightColor;
  public float BacklightIntensity;

  public  string        LayoutName;
  private GameObject    Layout        = null;

  private GameObject    BackdropPlacement = null;
  public  string        BackdropName;
  private GameObject    BackdropObject    = null;
  
  private GameObject    PlayerPlacement   = null;
  public  string        PlayerRootName;
  private GameObject    PlayerRoot        = null;

  private GameObject    TreePlacement     = null;
  public  string        TreeContainerName;
  private GameObject    TreeContainer     = null;
  
  private GameObject    GrassPlacement     = null;
  public  string        GrassContainerName;
  private GameObject    GrassContainer     = null;

  private GameObject    BgStuffPlacement   = null;
  public  string        BgStuffName;
  private GameObject    BgStuffObject      = null;

  /// <summary>
  /// Acts as a one-shot trigger: Update resets it to false as soon as it sees it set.
  /// </summary>
  public bool UpdateEnvironment = false;

  private GameObjectHolder parentGoHolder = null;
  #endregion Data
  
  #region StandardFuncs
  // Use this for initialization
  void Start ()
  {
  }
  
  // Update is called once per frame
  void Update ()
  {
    if(UpdateEnvironment)
    {
      UpdateEnvironment = false;
      
      if(parentGoHolder == null)
      {
        // Reads transform.parent directly, so this object must have a parent. The holder is cached
        // after the first time it is found.
        parentGoHolder = transform.parent.GetComponent<GameObjectHolder>();
      }
      
      if(parentGoHolder != null)
      {
        for(int i = 0; i < parentGoHolder.Gameobjects.Length; i ++)
        {
          // Each holder object is tested against the configured names in this order, and only the
          // first matching branch takes it. If two holder objects share a name, the later one
          // overwrites the earlier. A name that finds no object leaves the reference from an
          // earlier run in place.
          if(parentGoHolder.Gameobjects[i].name == LayoutName)
          {
            Layout = parentGoHolder.Gameobjects[i];
          }
          else if(parentGoHolder.Gameobjects[i].name == MainLightName)
          {
            Mainlight = parentGoHolder.Gameobjects[i].GetComponent<Light>();
          }
          else if(parentGoHolder.Gameobjects[i].name == BackLightName)
          {
            Backlight = parentGoHolder.Gameobjects[i].GetComponent<Light>();
          }
          else if(parentGoHolder.Gameobjects[i].name == PlayerRootName)
          {
            PlayerRoot = parentGoHolder.Gameobjects[i];
          }
          else if(parentGoHolder.Gameobjects[i].name == TreeContainerName)
          {
            TreeContainer = parentGoHolder.Gameobjects[i];
          }
          else if(parentGoHolder.Gameobjects[i].name == GrassContainerName)
          {
            GrassContainer = parentGoHolder.Gameobjects[i];
          }
          else if(parentGoHolder.Gameobjects[i].name == BackdropName)
          {
            BackdropObject = parentGoHolder.Gameobjects[i];
          }
          else if(parentGoHolder.Gameobjects[i].name == BgStuffName)
          {
            BgStuffObject = parentGoHolder.Gameobjects[i];
          }
        }
      }
      
      // Everything below needs the layout, because every placement marker is searched for inside
      // it.
      if(Layout != null)
      {
        PlayerPlacement = GameObjectFindChild(Layout, "PlayerPlacement");
        TreePlacement   = GameObjectFindChild(Layout, "TreePlacement");
        GrassPlacement  = GameObjectFindChild(Layout, "GrassPlacement");
        BackdropPlacement    = GameObjectFindChild(Layout, "BackdropPlacement");
        BgStuffPlacement = GameObjectFindChild(Layout, "BgStuffPlacement");

        // Fog start and end distances apply to linear fog, and density applies to the exponential
        // modes; all of them are written whichever mode is chosen.
        RenderSettings.fog            = EnableFog;
        RenderSettings.fogMode        = FogMode;
        RenderSettings.fogColor       = FogColor;
        RenderSettings.fogDensity     = FogDensity;
        RenderSettings.fogStartDistance = FogStart;
        RenderSettings.fogEndDistance   = FogEnd;
        
        RenderSettings.ambientLight   = AmbientColor;
        RenderSettings.ambientMode    = UnityEngine.Rendering.AmbientMode.Flat;
        
        if(Mainlight != null)
        {
          Mainlight.intensity = MainlightIntensity;
          Mainlight.color     = MainlightColor;
        }
        
        if(Backlight != null)
        {
          Backlight.intensity = BacklightIntensity;
          Backlight.color     = BacklightColor;
        }
        
        if(PlayerPlacement != null && PlayerRoot != null)
        {
          // Copies world position and rotation, but for scale it copies the marker's local scale,
          // not its world scale.
          PlayerRoot.transform.position   = PlayerPlacement.transform.position;
          PlayerRoot.transform.rotation   = PlayerPlacement.transform.rotation;
          PlayerRoot.transform.localScale = PlayerPlacement.transform.localScale;
        }
        
        if(TreePlacement != null && TreeContainer != null)
        {
          for(int i = 0; i < TreePlacement.transform.childCount; i ++)
          {
            GameObject go = TreePlacement.transform.GetChild(i).gameObject;
            // Every child of TreePlacement must have a TreeLinkHelper, because GetComponent is
            // used without a null check.
            GameObject MyTree = go.GetComponent<TreeLinkHelper>().MyTree;
            if(MyTree != null)
            {
              if(go.GetComponent<TreeLinkHelper>().IsActive)
              {
                MyTree.transform.position   = go.transform.position;
                MyTree.transform.rotation   = go.transform.rotation;
                MyTree.transform.localScale = go.transform.localScale;
                MyTree.SetActive(true);
              }
              else
              {
                MyTree.SetActive(false);
              }
              
              // IsAndroid returns true and IsEditor returns false, so this branch runs on every
              // update, in the editor too.
              if(IsIos() || IsAndroid())
              {
                if(!IsEditor())
                {
                  GameObject Full = null;
                  GameObject Simple = null;
                  
                  for(int j = 0; j < MyTree.transform.childCount; j ++)
                  {
                    // Matches children by name prefix; if several match, the last one is kept as
                    // Full.
                    if(MyTree.transform.GetChild(j).gameObject.name.StartsWith("site_wv_env_leaves"))
                    {
                      Full = MyTree.transform.GetChild(j).gameObject;
                    }
                    
                    if(MyTree.transform.GetChild(j).gameObject.name == "Simple")
                    {
                      Simple = MyTree.transform.GetChild(j).gameObject;
                    }
                  }
                  
                  if(Full != null)
                  {
                    Full.SetActive(false);
                  }
                  
                  if(Simple != null)
                  {
                    Simple.SetActive(true);
                    
                    for(int j = 0; j < Simple.transform.childCount; j ++)
                    {
                      // The TreeLeaves animation is looked for only on the first child of each
                      // child of Simple.
                      if(Simple.transform.GetChild(j).transform.childCount > 0)
                      {
                        GameObject Child = Simple.transform.GetChild(j).transform.GetChild(0).gameObject;
                        Animation myAnim = Child.GetComponent<Animation>();
                        
                        if(myAnim != null)
                        {
                          AnimationClip Clip = myAnim.GetClip("TreeLeaves");
                          if(Clip != null)
                          {
                            // Multiplies the current speed by a random factor between 0.8 and 1.
                            // Because the current speed is the base, repeated updates compound:
                            // two runs with factors 0.9 and 0.8 leave the speed at 0.72 of its
                            // start.
                            myAnim[Clip.name].speed = myAnim[Clip.name].speed * ((float)LgRandom.RandomFloat(0.8f, 1f));
                          }
                        }
                      }
                    }
                  }
                  
                  // Trees named with the "BgTree_" prefix show neither version: Simple is hidden
                  // and the root's own MeshRenderer is turned off.
                  if(MyTree.name.StartsWith("BgTree_"))
                  {
                    if(Simple != null)
                    {
                      Simple.SetActive(false);
                    }
                    
                    if(MyTree.GetComponent<MeshRenderer>() != null)
                    {
                      MyTree.GetComponent<MeshRenderer>().enabled = false;
                    }
                  }
                }
              }
            }
          }
        }
        
        if(GrassPlacement != null && GrassContainer != null)
        {
          for(int i = 0; i < GrassPlacement.transform.childCount; i ++)
          {
            GameObject go = GrassPlacement.transform.GetChild(i).gameObject;
            // Grass markers reuse TreeLinkHelper; its MyTree field holds the grass object.
            GameObject MyTree = go.GetComponent<TreeLinkHelper>().MyTree;
            if(MyTree != null)
            {
              if(go.GetComponent<TreeLinkHelper>().IsActive)
              {
                MyTree.transform.position   = go.transform.position;
                MyTree.transform.rotation   = go.transform.rotation;
                MyTree.transform.localScale = go.transform.localScale;
                MyTree.SetActive(true);
              }
              else
              {
                MyTree.SetActive(false);
              }
              
              GameObject Simple = null;
              // Stops at the first child named "Simple".
              for(int j = 0; j < MyTree.transform.childCount; j ++)
              {
                if(MyTree.transform.GetChild(j).gameObject.name == "Simple")
                {
                  Simple = MyTree.transform.GetChild(j).gameObject;
                  break;
                }
              }
              
              if(IsIos() || IsAndroid())
              {
                if(!IsEditor())
                {
                  // Turns off the full renderer, shows the simple version, and skips the lines
                  // below. Every grass object needs a Renderer component here.
                  MyTree.GetComponent<Renderer>().enabled = false;
                  
                  if(Simple != null)
                  {
                    Simple.SetActive(true);
                  }
                  continue;
                }
              }
              
              // Reached only when the platform check above is false: the full renderer is turned
              // on and Simple is hidden.
              MyTree.GetComponent<Renderer>().enabled = true;
              
              if(Simple != null)
              {
                Simple.SetActive(false);
              }
            }
          }
        }

        if(BackdropPlacement != null && BackdropObject != null)
        {
          BackdropObject.transform.position       = BackdropPlacement.transform.position;
          BackdropObject.transform.rotation       = BackdropPlacement.transform.rotation;
          BackdropObject.transform.localScale     = BackdropPlacement.transform.localScale;
        }
        
        if(BgStuffPlacement != null && BgStuffObject != null)
        {
          BgStuffObject.transform.position       = BgStuffPlacement.transform.position;
          BgStuffObject.transform.rotation       = BgStuffPlacement.transform.rotation;
          BgStuffObject.transform.localScale     = BgStuffPlacement.transform.localScale;
        }
      }
    }
  }
  #endregion StandardFuncs
  #region CustomFuncs
  /// <summary>
  /// Searches depth-first, starting with obj itself, and returns the first object in that order
  /// whose name matches, or null if none does. A match deeper inside child 0 wins over a direct
  /// child at index 1.
  /// </summary>
  GameObject GameObjectFindChild(GameObject obj, string name)
  {
    if(name == obj.name)
    {
      return obj;
    }
  
    GameObject returnGo = null;
    for(int i = 0; i < obj.transform.childCount; i ++)
    {
      returnGo = GameObjectFindChild(obj.transform.GetChild(i).gameObject, name);
      if(returnGo != null)
      {
        break;
      }
    }
    return returnGo;
  }
  #endregion CustomFuncs
  #region TempForPlatformSpecific
  /// <summary>
  /// These fixed answers decide which branches the tree and grass code takes.
  /// </summary>
  private bool IsIos()
  {
    return false;
  }
  private bool IsAndroid()
  {
    return true;
  }
  private bool IsWeb()
  {
    return false;
  }
  private bool IsWebGL()
  {
    return false;
  }
  private bool IsEditor()
  {
    return false;
  }
  #endregion TempForPlatformSpecific
}
