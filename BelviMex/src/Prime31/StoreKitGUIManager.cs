/*
 * Declares a MonoBehaviourGUI subclass that adds no members, relying entirely on its base.
 */
using UnityEngine;


namespace Prime31
{
	public class StoreKitGUIManager : MonoBehaviourGUI
	{
  }
}
