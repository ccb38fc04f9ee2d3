/*
 * Shows the right part models and applies a gun's skin to a gun model instance in the scene.
 * SetupGun first finds six part-root objects by name anywhere under this object. Under each root
 * it keeps only the child named after the gun's level for that part type and hides the other level
 * variants. It then hides every decal mesh. If the gun has a skin, it picks a body material, and
 * sometimes a decal material, from GunMaterials by exact name. It swaps that material onto
 * renderers whose current material belongs to the same gun model. All name lookups go through the
 * recursive GameObjectFindChild.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using BbhGame;
using static BbhGame.BbhGun;

/// <summary>
/// Sits on the root of a gun model. SetupGun must be called before the cached gun fields below hold
/// anything.
/// </summary>
public class GunSetupHelper : MonoBehaviour {
  /// <summary>
  /// Pool of body and decal materials, searched by exact Material.name. When two entries share a
  /// name, the first one wins.
  /// </summary>
  public Material[] GunMaterials;

  /// <summary>
  /// Set by SetupGun. The gun supplies the part levels, the current skin id and the UniqueId used
  /// to look up _GunInfo.
  /// </summary>
  private Gun _Gun;
  /// <summary>
  /// Looked up from the gun's UniqueId. Only its GunModel is read, and it decides which skin branch
  /// runs.
  /// </summary>
  private GunData.GunInfo _GunInfo;

  /// <summary>
  /// These roots are found by name anywhere under this object. A root left null makes SetupGun skip
  /// every part of that type.
  /// </summary>
  private GameObject _ActionRoot;
  private GameObject _TriggerRoot;
  private GameObject _StockRoot;
  private GameObject _BarrelRoot;
  private GameObject _SightRoot;
  private GameObject _MagazineRoot;

	/// <summary>
	/// Works in a fixed order: part variants are toggled first, then the renderers are collected,
	/// then decals are hidden, then the skin is applied. Collecting renderers only after the
	/// toggling is what keeps hidden level variants out of the material swap.
	/// </summary>
	public void SetupGun(Gun gun)
	{
    _Gun = gun;
    // This lookup gives the GunModel that the skin switch further down branches on.
    _GunInfo = GunData.GetGunById(_Gun.UniqueId);

    // A depth-first name search that also looks at inactive children. It returns the first object
    // whose name matches exactly.
    _ActionRoot = GameObjectFindChild(this.gameObject, "ActionRoot"); ;
    _TriggerRoot = GameObjectFindChild(this.gameObject, "TriggerRoot"); ;
    _StockRoot = GameObjectFindChild(this.gameObject, "StockRoot"); ;
    _BarrelRoot = GameObjectFindChild(this.gameObject, "BarrelRoot"); ;
    _SightRoot = GameObjectFindChild(this.gameObject, "SightRoot");
    _MagazineRoot = GameObjectFindChild(this.gameObject, "MagazineRoot");

    // Each part type is handled on its own, so the order of this list does not change the result.
    List<GunPartType> partTypes = new List<GunPartType>();
    partTypes.Add(GunPartType.Action);
    partTypes.Add(GunPartType.Barrel);
    partTypes.Add(GunPartType.Magazine);
    partTypes.Add(GunPartType.Sight);
    partTypes.Add(GunPartType.Stock);
    partTypes.Add(GunPartType.Trigger);

    for (int i = 0; i < partTypes.Count; ++i)
    {
      // Starts as null, so a part type missing from the switch below would be skipped just like a
      // missing root.
      GameObject rootObject = null;

      GunPartType currentPartType = partTypes[i];

      switch (currentPartType)
      {
        case GunPartType.Action:
          rootObject = _ActionRoot;
          break;
        case GunPartType.Barrel:
          rootObject = _BarrelRoot;
          break;
        case GunPartType.Magazine:
          rootObject = _MagazineRoot;
          break;
        case GunPartType.Sight:
          rootObject = _SightRoot;
          break;
        case GunPartType.Stock:
          rootObject = _StockRoot;
          break;
        case GunPartType.Trigger:
          rootObject = _TriggerRoot;
          break;
      }

      // At most one of these flags ends up true, so at most one level variant per part stays
      // visible.
      bool showLevel1 = false;
      bool showLevel2 = false;
      bool showLevel3 = false;
      bool showLevel4 = false;
      bool showLevel5 = false;
      bool showLevel6 = false;

      // Levels 1 to 6 each select one variant. Any other value, such as 0 or 7, leaves every flag
      // false and hides all six variants of that part.
      switch (_Gun.GetPartLevelByType(currentPartType))
      {
        case 1:
          showLevel1 = true;
          break;
        case 2:
          showLevel2 = true;
          break;
        case 3:
          showLevel3 = true;
          break;
        case 4:
          showLevel4 = true;
          break;
        case 5:
          showLevel5 = true;
          break;
        case 6:
          showLevel6 = true;
          break;
      }

      // With no root for this part type, its variants are left exactly as they were authored.
      if (rootObject != null)
      {
        GameObject partObject = null;

        // The child's name is the enum name followed by the level suffix. For example, a Barrel
        // part at level 3 gives "Barrel_3", which is turned on, while "Barrel_1", "Barrel_2" and
        // "Barrel_4" to "Barrel_6" are turned off. A variant that does not exist is simply
        // skipped.
        partObject = GameObjectFindChild(rootObject, new StringBuilder().Append(currentPartType).Append("_1").ToString());
        if (partObject != null)
        {
          partObject.SetActive(showLevel1);
        }

        partObject = null;
        partObject = GameObjectFindChild(rootObject, new StringBuilder().Append(currentPartType).Append("_2").ToString());
        if (partObject != null)
        {
          partObject.SetActive(showLevel2);
        }

        partObject = null;
        partObject = GameObjectFindChild(rootObject, new StringBuilder().Append(currentPartType).Append("_3").ToString());
        if (partObject != null)
        {
          partObject.SetActive(showLevel3);
        }

        partObject = null;
        partObject = GameObjectFindChild(rootObject, new StringBuilder().Append(currentPartType).Append("_4").ToString());
        if (partObject != null)
        {
          partObject.SetActive(showLevel4);
        }

        partObject = null;
        partObject = GameObjectFindChild(rootObject, new StringBuilder().Append(currentPartType).Append("_5").ToString());
        if (partObject != null)
        {
          partObject.SetActive(showLevel5);
        }

        partObject = null;
        partObject = GameObjectFindChild(rootObject, new StringBuilder().Append(currentPartType).Append("_6").ToString());
        if (partObject != null)
        {
          partObject.SetActive(showLevel6);
        }
      }
    }

    //lets fix up the mesh renderers
    MeshRenderer[] gunRenderers = this.gameObject.GetComponentsInChildren<MeshRenderer>();

    #region Hide Decals
    // gunRenderers comes from GetComponentsInChildren with its default arguments, which leaves out
    // inactive objects. Part variants hidden above are therefore not in this array, while the
    // decals hidden here stay in it.
    for (int i = 0; i < gunRenderers.Length; ++i)
    {
      // This is a substring test, so names like "Rifle_Decal_Stock" and "ShotGun_Decal_Stock"
      // match. Every decal starts hidden, and only a skin that lists decal objects turns one back
      // on.
      if (gunRenderers[i].gameObject.name.Contains("_Decal"))
      {
        gunRenderers[i].gameObject.SetActive(false);
      }
    }
    #endregion

    #region GunSkins
    // With no skin id, setup ends here. The decals stay hidden and the body materials stay as
    // authored.
    if (!string.IsNullOrEmpty(_Gun.CurrentSkin))
    {
      // Only the skin type is read. Together with the gun model it picks the material names below.
      GunSkinData.GunSkinInfo gunSkinInfo = GunSkinData.GetSkinById(_Gun.CurrentSkin);

      // There are two sets of locals. The rifle branches use the plain names and the shotgun
      // branches use the ones ending in 2. Each branch reads and writes only its own set, and none
      // of them leaks into the next call.
      Material newMaterial = null;
      Material newDecalMaterial = null;
      List<string> decalObjectNames = new List<string>();
      string materialName = string.Empty;
      string decalMaterialName = string.Empty;

      Material newMaterial2 = null;
      Material newDecalMaterial2 = null;
      List<string> decalObjectNames2 = new List<string>();
      string materialName2 = string.Empty;
      string decalMaterialName2 = string.Empty;

      // Each handled model runs the same steps: pick names, look up materials, handle decal
      // objects, then swap the body material on renderers that match the model's prefix.
      switch (_GunInfo.GunModel)
      {
        case GunModel.Rifle_Economy:
          // Each skin type maps to a material named after the model plus a suffix. Championship
          // also adds the stock decal object and the decal material.
          switch (gunSkinInfo.GunSkinType)
          {
            case GunSkinType.Default:
              materialName = "Rifle_Economy";
              break;
            case GunSkinType.BlackLeather:
              materialName = "Rifle_Economy_BlackLeather";
              break;
            case GunSkinType.GreenCamo:
              materialName = "Rifle_Economy_GreenCamo";
              break;
            case GunSkinType.BlueCamo:
              materialName = "Rifle_Economy_BlueCamo";
              break;
            case GunSkinType.RedCamo:
              materialName = "Rifle_Economy_RedCamo";
              break;
            case GunSkinType.WhiteCamo:
              materialName = "Rifle_Economy_WhiteCamo";
              break;
            case GunSkinType.Championship:
              materialName = "Rifle_Economy_Championship15";
              decalObjectNames.Add("Rifle_Decal_Stock");
              decalMaterialName = "Decal_Championship";
              break;
            default:
              // For a skin type with no case here, the error is logged and materialName stays
              // empty. The lookups and the material swap then do nothing, and the decals stay
              // hidden.
              Debug.LogError("Add GunSkin support (" + gunSkinInfo.GunSkinType + ") for this GunModel: " + _GunInfo.GunModel);
              break;
          }

          // This is a linear search by exact name. If no material in GunMaterials has that name,
          // newMaterial stays null and the body renderers are not changed.
          if (materialName != string.Empty)
          {
            //lets look for a material
            for (int i = 0; i < GunMaterials.Length; ++i)
            {
              if (GunMaterials[i].name == materialName)
              {
                newMaterial = GunMaterials[i];
                break;
              }
            }
          }

          // This runs only for Championship, the one case that sets a decal material name.
          if (decalMaterialName != string.Empty)
          {
            //lets look for a decal material
            for (int i = 0; i < GunMaterials.Length; ++i)
            {
              if (GunMaterials[i].name == decalMaterialName)
              {
                newDecalMaterial = GunMaterials[i];
                break;
              }
            }
          }

          //lets see if we have any decals to mess with
          for (int i = 0; i < decalObjectNames.Count; ++i)
          {
            // The decal was deactivated above, but it can still be found, because the search walks
            // inactive children too.
            GameObject decalObject = GameObjectFindChild(this.gameObject, decalObjectNames[i]);
            if (decalObject != null)
            {
              if (decalMaterialName != string.Empty)
              {
                // The decal is turned on even when its material was not found in GunMaterials. In
                // that case it keeps its authored material.
                decalObject.SetActive(true);

                if (newDecalMaterial != null)
                {
                  // The MeshRenderer check guards against a matching object that carries no mesh.
                  if (decalObject.GetComponent<MeshRenderer>() != null)
                  {
                    decalObject.GetComponent<MeshRenderer>().material = newDecalMaterial;
                  }
                }
              }
              else
              {
                decalObject.SetActive(false);
              }
            }
          }

          // Renderers are matched by a prefix of their current material name. "Rifle_Economy",
          // "Rifle_Economy_GreenCamo" and a name with a suffix appended all start with
          // "Rifle_Economy", so a gun that already has a skin is switched to the new one. Decal
          // renderers using "Decal_Championship" do not match and are left alone.
          if (newMaterial != null)
          {
            for (int i = 0; i < gunRenderers.Length; ++i)
            {
              MeshRenderer gunRenderer = gunRenderers[i];
              // Reading Renderer.material gives back this renderer's own material instance, so
              // each assignment below affects only this renderer.
              if (gunRenderer.material.name.StartsWith("Rifle_Economy"))
              {
                gunRenderer.material = newMaterial;
              }
            }
          }
          break;
        // Huntmaster has no skin handling. Any skin leaves its materials as authored and logs no
        // error.
        case GunModel.Rifle_Huntmaster:
          break;
        case GunModel.Rifle_Pinpoint:
          // Uses the same steps as Rifle_Economy, with the "Rifle_Pinpoint" names and prefix.
          switch (gunSkinInfo.GunSkinType)
          {
            case GunSkinType.Default:
              materialName = "Rifle_Pinpoint";
              break;
            case GunSkinType.BlackLeather:
              materialName = "Rifle_Pinpoint_BlackLeather";
              break;
            case GunSkinType.GreenCamo:
              materialName = "Rifle_Pinpoint_GreenCamo";
              break;
            case GunSkinType.BlueCamo:
              materialName = "Rifle_Pinpoint_BlueCamo";
              break;
            case GunSkinType.RedCamo:
              materialName = "Rifle_Pinpoint_RedCamo";
              break;
            case GunSkinType.WhiteCamo:
              materialName = "Rifle_Pinpoint_WhiteCamo";
              break;
            case GunSkinType.Championship:
              materialName = "Rifle_Pinpoint_Championship15";
              decalObjectNames.Add("Rifle_Decal_Stock");
              decalMaterialName = "Decal_Championship";
              break;
            default:
              Debug.LogError("Add GunSkin support (" + gunSkinInfo.GunSkinType + ") for this GunModel: " + _GunInfo.GunModel);
              break;
          }

          if (materialName != string.Empty)
          {
            //lets look for a material
            for (int i = 0; i < GunMaterials.Length; ++i)
            {
              if (GunMaterials[i].name == materialName)
              {
                newMaterial = GunMaterials[i];
                break;
              }
            }
          }

          if (decalMaterialName != string.Empty)
          {
            //lets look for a decal material
            for (int i = 0; i < GunMaterials.Length; ++i)
            {
              if (GunMaterials[i].name == decalMaterialName)
              {
                newDecalMaterial = GunMaterials[i];
                break;
              }
            }
          }

          //lets see if we have any decals to mess with
          for (int i = 0; i < decalObjectNames.Count; ++i)
          {
            GameObject decalObject = GameObjectFindChild(this.gameObject, decalObjectNames[i]);
            if (decalObject != null)
            {
              if (decalMaterialName != string.Empty)
              {
                decalObject.SetActive(true);

                if (newDecalMaterial != null)
                {
                  if (decalObject.GetComponent<MeshRenderer>() != null)
                  {
                    decalObject.GetComponent<MeshRenderer>().material = newDecalMaterial;
                  }
                }
              }
              else
              {
                decalObject.SetActive(false);
              }
            }
          }

          if (newMaterial != null)
          {
            for (int i = 0; i < gunRenderers.Length; ++i)
            {
              MeshRenderer gunRenderer = gunRenderers[i];
              // The prefix must match the material names chosen above. Otherwise the new material
              // is found but no renderer gets it.
              if (gunRenderer.material.name.StartsWith("Rifle_Pinpoint"))
              {
                gunRenderer.material = newMaterial;
              }
            }
          }
          break;
        // Uses the same steps as Rifle_Economy, with the "Rifle_MSG" names and prefix.
        case GunModel.Rifle_MSG:
          switch (gunSkinInfo.GunSkinType)
          {
            case GunSkinType.Default:
              materialName = "Rifle_MSG";
              break;
            case GunSkinType.BlackLeather:
              materialName = "Rifle_MSG_BlackLeather";
              break;
            case GunSkinType.GreenCamo:
              materialName = "Rifle_MSG_GreenCamo";
              break;
            case GunSkinType.BlueCamo:
              materialName = "Rifle_MSG_BlueCamo";
              break;
            case GunSkinType.RedCamo:
              materialName = "Rifle_MSG_RedCamo";
              break;
            case GunSkinType.WhiteCamo:
              materialName = "Rifle_MSG_WhiteCamo";
              break;
            case GunSkinType.Championship:
              materialName = "Rifle_MSG_Championship15";
              decalObjectNames.Add("Rifle_Decal_Stock");
              decalMaterialName = "Decal_Championship";
              break;
            default:
              Debug.LogError("Add GunSkin support (" + gunSkinInfo.GunSkinType + ") for this GunModel: " + _GunInfo.GunModel);
              break;
          }

          if (materialName != string.Empty)
          {
            //lets look for a material
            for (int i = 0; i < GunMaterials.Length; ++i)
            {
              if (GunMaterials[i].name == materialName)
              {
                newMaterial = GunMaterials[i];
                break;
              }
            }
          }

          if (decalMaterialName != string.Empty)
          {
            //lets look for a decal material
            for (int i = 0; i < GunMaterials.Length; ++i)
            {
              if (GunMaterials[i].name == decalMaterialName)
              {
                newDecalMaterial = GunMaterials[i];
                break;
              }
            }
          }

          //lets see if we have any decals to mess with
          for (int i = 0; i < decalObjectNames.Count; ++i)
          {
            GameObject decalObject = GameObjectFindChild(this.gameObject, decalObjectNames[i]);
            if (decalObject != null)
            {
              if (decalMaterialName != string.Empty)
              {
                decalObject.SetActive(true);

                if (newDecalMaterial != null)
                {
                  if (decalObject.GetComponent<MeshRenderer>() != null)
                  {
                    decalObject.GetComponent<MeshRenderer>().material = newDecalMaterial;
                  }
                }
              }
              else
              {
                decalObject.SetActive(false);
              }
            }
          }

          if (newMaterial != null)
          {
            for (int i = 0; i < gunRenderers.Length; ++i)
            {
              MeshRenderer gunRenderer = gunRenderers[i];
              if (gunRenderer.material.name.StartsWith("Rifle_MSG"))
              {
                gunRenderer.material = newMaterial;
              }
            }
          }
          break;
        // Shotguns use the second set of locals. Their decal object is named
        // "ShotGun_Decal_Stock", with a capital G, and the exact-name search will not find a
        // different spelling.
        case GunModel.Shotgun_Economy:
          switch (gunSkinInfo.GunSkinType)
          {
            case GunSkinType.Default:
              materialName2 = "Shotgun_Economy";
              break;
            case GunSkinType.BlackLeather:
              materialName2 = "Shotgun_Economy_BlackLeather";
              break;
            case GunSkinType.GreenCamo:
              materialName2 = "Shotgun_Economy_GreenCamo";
              break;
            case GunSkinType.BlueCamo:
              materialName2 = "Shotgun_Economy_BlueCamo";
              break;
            case GunSkinType.RedCamo:
              materialName2 = "Shotgun_Economy_RedCamo";
              break;
            case GunSkinType.WhiteCamo:
              materialName2 = "Shotgun_Economy_WhiteCamo";
              break;
            case GunSkinType.Championship:
              materialName2 = "Shotgun_Economy_Championship15";
              decalMaterialName2 = "Decal_Championship";
              decalObjectNames2.Add("ShotGun_Decal_Stock");
              break;
            default:
              Debug.LogError("Add GunSkin support (" + gunSkinInfo.GunSkinType + ") for this GunModel: " + _GunInfo.GunModel);
              break;
          }

          if (materialName2 != string.Empty)
          {
            //lets look for a material
            for (int i = 0; i < GunMaterials.Length; ++i)
            {
              if (GunMaterials[i].name == materialName2)
              {
                newMaterial2 = GunMaterials[i];
                break;
              }
            }
          }

          if (decalMaterialName2 != string.Empty)
          {
            //lets look for a decal material
            for (int i = 0; i < GunMaterials.Length; ++i)
            {
              if (GunMaterials[i].name == decalMaterialName2)
              {
                newDecalMaterial2 = GunMaterials[i];
                break;
              }
            }
          }

          //lets see if we have any decals to mess with
          for (int i = 0; i < decalObjectNames2.Count; ++i)
          {
            GameObject decalObject = GameObjectFindChild(this.gameObject, decalObjectNames2[i]);
            if (decalObject != null)
            {
              if (decalMaterialName2 != string.Empty)
              {
                decalObject.SetActive(true);

                if (newDecalMaterial2 != null)
                {
                  if (decalObject.GetComponent<MeshRenderer>() != null)
                  {
                    decalObject.GetComponent<MeshRenderer>().material = newDecalMaterial2;
                  }
                }
              }
              else
              {
                decalObject.SetActive(false);
              }
            }
          }

          if (newMaterial2 != null)
          {
            for (int i = 0; i < gunRenderers.Length; ++i)
            {
              MeshRenderer gunRenderer = gunRenderers[i];
              // Only renderers whose current material name starts with "Shotgun_Economy" get the
              // new material.
              if (gunRenderer.material.name.StartsWith("Shotgun_Economy"))
              {
                gunRenderer.material = newMaterial2;
              }
            }
          }
          break;
        // Havok has no skin handling. Any skin leaves its materials as authored and logs no error.
        case GunModel.Shotgun_Havok:
          break;
        // Uses the same steps as Shotgun_Economy, with the "Shotgun_Spaz" names and prefix.
        case GunModel.Shotgun_Spaz:
          switch (gunSkinInfo.GunSkinType)
          {
            case GunSkinType.Default:
              materialName2 = "Shotgun_Spaz";
              break;
            case GunSkinType.BlackLeather:
              materialName2 = "Shotgun_Spaz_BlackLeather";
              break;
            case GunSkinType.GreenCamo:
              materialName2 = "Shotgun_Spaz_GreenCamo";
              break;
            case GunSkinType.BlueCamo:
              materialName2 = "Shotgun_Spaz_BlueCamo";
              break;
            case GunSkinType.RedCamo:
              materialName2 = "Shotgun_Spaz_RedCamo";
              break;
            case GunSkinType.WhiteCamo:
              materialName2 = "Shotgun_Spaz_WhiteCamo";
              break;
            case GunSkinType.Championship:
              materialName2 = "Shotgun_Spaz_Championship15";
              decalMaterialName2 = "Decal_Championship";
              decalObjectNames2.Add("ShotGun_Decal_Stock");
              break;
            default:
              Debug.LogError("Add GunSkin support (" + gunSkinInfo.GunSkinType + ") for this GunModel: " + _GunInfo.GunModel);
              break;
          }

          if (materialName2 != string.Empty)
          {
            //lets look for a material
            for (int i = 0; i < GunMaterials.Length; ++i)
            {
              if (GunMaterials[i].name == materialName2)
              {
                newMaterial2 = GunMaterials[i];
                break;
              }
            }
          }

          if (decalMaterialName2 != string.Empty)
          {
            //lets look for a decal material
            for (int i = 0; i < GunMaterials.Length; ++i)
            {
              if (GunMaterials[i].name == decalMaterialName2)
              {
                newDecalMaterial2 = GunMaterials[i];
                break;
              }
            }
          }

          //lets see if we have any decals to mess with
          for (int i = 0; i < decalObjectNames2.Count; ++i)
          {
            GameObject decalObject = GameObjectFindChild(this.gameObject, decalObjectNames2[i]);
            if (decalObject != null)
            {
              if (decalMaterialName2 != string.Empty)
              {
                decalObject.SetActive(true);

                if (newDecalMaterial2 != null)
                {
                  if (decalObject.GetComponent<MeshRenderer>() != null)
                  {
                    decalObject.GetComponent<MeshRenderer>().material = newDecalMaterial2;
                  }
                }
              }
              else
              {
                decalObject.SetActive(false);
              }
            }
          }

          if (newMaterial2 != null)
          {
            for (int i = 0; i < gunRenderers.Length; ++i)
            {
              MeshRenderer gunRenderer = gunRenderers[i];
              if (gunRenderer.material.name.StartsWith("Shotgun_Spaz"))
              {
                gunRenderer.material = newMaterial2;
              }
            }
          }
          break;
        // Any model that has no case here logs an error. Its body materials are not changed, and
        // its decals stay hidden.
        default:
          Debug.LogError("Add GunSkin support for this GunModel: " + _GunInfo.GunModel);
          break;
      }
    }
    #endregion
	}

  /// <summary>
  /// Does a pre-order, depth-first search for an exact, case-sensitive name. It starts with obj
  /// itself, then walks each child's whole subtree in transform order. Inactive children are
  /// searched too.
  /// </summary>
  private GameObject GameObjectFindChild(GameObject obj, string name)
  {
    // obj itself is checked first, so passing a root whose own name matches returns that root.
    if (name == obj.name)
    {
      return obj;
    }

    GameObject valueObj = null;
    for (int i = 0; i < obj.transform.childCount; ++i)
    {
      // The first match found ends the search. A later sibling or deeper object with the same name
      // is never returned.
      valueObj = GameObjectFindChild(obj.transform.GetChild(i).gameObject, name);
      if (valueObj != null)
      {
        break;
      }
    }

    // Returns null when nothing in the subtree has the name. Every caller checks for null before
    // using the result.
    return valueObj;
  }
}
