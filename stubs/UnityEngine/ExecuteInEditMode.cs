// Stand-in for UnityEngine.ExecuteInEditMode: marks a behaviour that also runs in the editor (no effect here).
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}
}
