using UnityEngine;

[ExecuteInEditMode]
public class DeploymentHelper : MonoBehaviour
{
  /// <summary>
  /// Flags read by other code. The component itself does nothing at runtime.
  /// </summary>
  public bool CanBeShuffled;
  public bool IsSpecialDeployment;
  // Use this for initialization
  void Start ()
  {
    
  }
}
