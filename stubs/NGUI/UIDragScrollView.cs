// Stand-in for NGUI's UIDragScrollView: lets drags on its object scroll the scroll view above it; only enabled/disabled by the code.
using UnityEngine;

/// <summary>
/// Passes drags on its object to the UIScrollView it sits under. The code only turns it on and
/// off; no drag input reaches it in the stand-in.
/// </summary>
public class UIDragScrollView : MonoBehaviour
{
}
