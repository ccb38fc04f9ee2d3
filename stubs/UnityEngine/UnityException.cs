// Stand-in for UnityEngine.UnityException: the exception the engine throws for misuse (e.g. a child index out of range).
using System;

namespace UnityEngine
{
	public class UnityException : Exception
	{
		public UnityException(string message) : base(message)
		{
		}
	}
}
