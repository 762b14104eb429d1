using System;

namespace Calvovio.EvHelpers
{
    /// <summary>
    /// One random generator shared by the engine and the games. Upper bounds of the integer draws
    /// are excluded, as with System.Random.Next: GetRandomByte(0, 2) is 0 or 1.
    /// </summary>
    public static class EvRandom
    {
        #region Fields

        private static Random s_random = new Random();

        #endregion

        #region Methods

        /// <summary>
        /// An integer from a_min (included) to a_max (excluded).
        /// </summary>
        public static int GetRandomInt(int a_min, int a_max)
        {
            return s_random.Next(a_min, a_max);
        }

        /// <summary>
        /// An integer from 0 (included) to a_max (excluded).
        /// </summary>
        public static int GetRandomInt(int a_max)
        {
            return s_random.Next(a_max);
        }

        /// <summary>
        /// A float from a_min to a_max.
        /// </summary>
        public static float GetRandomFloat(float a_min, float a_max)
        {
            return a_min + (float)s_random.NextDouble() * (a_max - a_min);
        }

        /// <summary>
        /// A byte from a_min (included) to a_max (excluded).
        /// </summary>
        public static byte GetRandomByte(byte a_min, byte a_max)
        {
            return (byte)s_random.Next(a_min, a_max);
        }

        /// <summary>
        /// A byte from 0 (included) to a_max (excluded).
        /// </summary>
        public static byte GetRandomByte(byte a_max)
        {
            return (byte)s_random.Next(a_max);
        }

        #endregion
    }
}
