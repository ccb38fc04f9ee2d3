/*
 * Wipes a camera in from the right: setting StartWipe moves the viewport to x = 1, then every
 * frame moves it left by 4 × deltaTime until it reaches 0, about a quarter of a second.
 */
using UnityEngine;

public class CameraWipeHelper : MonoBehaviour
{
  public bool StartWipe;
  
  private bool bWiping;
  private Camera MyCamera;
  // Use this for initialization
  void Start ()
  {
    MyCamera = GetComponent<Camera>();
  }
  
  // Update is called once per frame
  void Update ()
  {
    if(StartWipe)
    {
      StartWipe = false;
      bWiping = true;
      MyCamera.rect = new Rect(1f, 0f, 1f, 1f);
    }
    
    if(bWiping)
    {
      float NewX = Mathf.Max(0f, MyCamera.rect.x - Time.deltaTime * 4f);
      MyCamera.rect = new Rect(NewX, 0f, 1f, 1f);
      
      // The exact comparison works because Mathf.Max clamps NewX to exactly 0.
      if(NewX == 0f)
      {
        bWiping = false;
      }
    }
  }
}
