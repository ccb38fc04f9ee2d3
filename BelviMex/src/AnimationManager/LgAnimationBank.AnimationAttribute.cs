using System;

using UnityEngine;

namespace BelviMex.AnimationManager
{
	public abstract partial class LgAnimationBank
	{
		/// <summary>
		/// Marks an AnimationSettings field of a bank with how its clip plays: the wrap mode,
		/// whether it is the bank's default clip, whether it keeps running in real time while the
		/// object is dormant, and the animation state variables (names) with the constant values
		/// the clip stands for.
		/// </summary>
		[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
		public class AnimationAttribute : Attribute
		{
			public WrapMode wrapMode = WrapMode.Default;
			public bool isDefault = false;
			public bool realTimeWhenDormant = false;
			public string[] animationStateFloatVariables = null;
			public float[] animationStateFloatConstants = null;

			public AnimationAttribute() { }
		}
	}
}
