using System;

namespace BelviMex.CoreClasses
{
    /// <summary>
    /// Small math helpers: clamps and interpolation curves.
    /// </summary>
    public static class LgMath
    {
        /// <summary>
        /// Curves understood by InterpOnType. All run from the start value at 0 to the end value
        /// at 1.
        /// </summary>
        public enum InterpType
        {
            /// <summary>Straight line.</summary>
            Linear,
            /// <summary>Quadratic ease in and out: slow at both ends, fastest in the middle.</summary>
            InterpolatePowerInOut1,
        }

        public static float Clamp(float value, float min, float max)
        {
            if (value < min)
            {
                value = min;
            }
            else if (value > max)
            {
                value = max;
            }
            return value;
        }

        public static int Clamp(int value, int min, int max)
        {
            if (value < min)
            {
                value = min;
            }
            else if (value > max)
            {
                value = max;
            }
            return value;
        }

        /// <summary>
        /// Value between start and end at position t along the curve. Without clamping, t outside
        /// 0..1 extrapolates the curve; with bClamp, t is held to 0..1 first.
        /// </summary>
        public static float InterpOnType(InterpType type, float start, float end, float t, bool bClamp = false)
        {
            if (bClamp)
            {
                t = Clamp(t, 0.0f, 1.0f);
            }

            float curve = t;
            switch (type)
            {
                case InterpType.Linear:
                    curve = t;
                    break;
                case InterpType.InterpolatePowerInOut1:
                    if (t < 0.5f)
                    {
                        curve = 2.0f * t * t;
                    }
                    else
                    {
                        float u = 1.0f - t;
                        curve = 1.0f - 2.0f * u * u;
                    }
                    break;
                default:
                    LgBaseClass.DebugAssert(false, "Unhandled interpolation type: " + type);
                    break;
            }

            return start + (end - start) * curve;
        }
    }
}
