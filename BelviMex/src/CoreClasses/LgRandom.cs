using System;

namespace BelviMex.CoreClasses
{
    /// <summary>
    /// Random numbers for game logic. Both bounds are inclusive, so RandomInt(0, list.Count - 1)
    /// can pick every entry.
    /// </summary>
    public static class LgRandom
    {
        private static Random _Random = new Random();

        /// <summary>
        /// Whole number from min to max, both included. Swapped bounds are put in order.
        /// </summary>
        public static int RandomInt(int min, int max)
        {
            if (max < min)
            {
                int swap = min;
                min = max;
                max = swap;
            }
            return (int)(min + (long)Math.Floor(_Random.NextDouble() * ((long)max - min + 1)));
        }

        /// <summary>
        /// Number from min to max, both included. Swapped bounds are put in order.
        /// </summary>
        public static float RandomFloat(float min, float max)
        {
            if (max < min)
            {
                float swap = min;
                min = max;
                max = swap;
            }
            // NextDouble never returns 1, so it is stretched slightly to let max itself come up.
            double t = Math.Min(1.0, _Random.NextDouble() * (1.0 + 1e-7));
            return (float)(min + (max - min) * t);
        }

        /// <summary>
        /// Bell shaped number between 0 and 1 (the mean of three uniform draws): values near 0.5
        /// are common, values near 0 or 1 are rare.
        /// </summary>
        public static float RandomFloatDistrib1()
        {
            double sum = _Random.NextDouble() + _Random.NextDouble() + _Random.NextDouble();
            return (float)(sum / 3.0);
        }
    }
}
