// Stand-in for Prime31.MonoBehaviourGUI: the plug-in's base for its on-screen demo menus; the project only derives from it (StoreKitGUIManager).
using UnityEngine;

namespace Prime31
{
	/// <summary>
	/// Base class of the plug-in's GUI manager behaviours. It adds nothing to MonoBehaviour; the one
	/// subclass in the project (StoreKitGUIManager) declares no members either.
	/// </summary>
	public class MonoBehaviourGUI : MonoBehaviour
	{
	}
}
