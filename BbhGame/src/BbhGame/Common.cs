namespace BbhGame
{
    /// <summary>
    /// Constants shared by the animation banks: the float variables an animation state can be
    /// tagged with, and the values those variables take.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Names of the float variables. The value is the name itself.
        /// </summary>
        public static class AnimationStateVar
        {
            /// <summary>
            /// How angry Pappy is, from 0 (calm) to 1 (angry).
            /// </summary>
            public const string AngryState = "AngryState";
        }

        public static class AnimationState
        {
            /// <summary>
            /// Values of AnimationStateVar.AngryState.
            /// </summary>
            public static class AngryStateValues
            {
                public const float Wary = 0.5f;
                public const float Angry = 1.0f;
            }
        }
    }
}
