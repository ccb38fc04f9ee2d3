/*
 * Defines two queueing choices, Flush and Add; Flush is the default value.
 */
using UnityEngine;

namespace Prime31
{
	public enum TTSQueueMode
	{
		Flush,
		Add
	}
}
