/*
 * Keeps a sprite line stretched between two objects in edit mode and play mode: every frame it
 * sets the sprite height from the distance between LookAtOrigin and Target, turns LookAtOrigin to
 * face Target, and sets the line's local rotation to 90 degrees about x.
 */
using UnityEngine;
[ExecuteInEditMode]
public class GunSceenLinePointerHelper : MonoBehaviour
{
  public GameObject Target;
  public GameObject LookAtOrigin;
  public UISprite   Line;
  
  private float _ExtraHeight = 0f;
  // Use this for initialization
  void Start ()
  {
    
  }
  
  // Update is called once per frame
  void Update ()
  {
    LineUpdate();
  }
  
  private void LineUpdate()
  {
    if(Line != null && Target != null && LookAtOrigin != null)
    {
      float Distance = Vector3.Distance(LookAtOrigin.transform.position, Target.transform.position);
      // The height is the distance divided by a fixed factor, plus _ExtraHeight, rounded down to a
      // whole number for the sprite.
      float Height = Distance / 0.001953125f;
      Debug.LogError(Height);
      Line.height =  Mathf.FloorToInt(Height + _ExtraHeight);
       
      Vector3 OriginalLineRotation = Line.transform.localEulerAngles;
      
      LookAtOrigin.transform.LookAt(Target.transform);
      // Resetting to identity makes the y and z angles read back as 0, so the line's local
      // rotation ends as (90, 0, 0).
      Line.transform.localRotation = Quaternion.AngleAxis(0f, Vector3.up);
       
      Vector3 LinePointAngle = Line.transform.localEulerAngles;
      Line.transform.localEulerAngles = new Vector3(
        90f,
        LinePointAngle.y,
        LinePointAngle.z
      );
    }
  }
}
