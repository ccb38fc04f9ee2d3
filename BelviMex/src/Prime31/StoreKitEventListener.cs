/*
 * Declares an empty MonoBehaviour component, adding no fields, event handlers or behaviour.
 */
using Prime31;
using UnityEngine;


namespace Prime31
{
  public class StoreKitEventListener : MonoBehaviour
  {
  }
}
