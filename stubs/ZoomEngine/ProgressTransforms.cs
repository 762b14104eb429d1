// Stand-in for the ZoomEngine animation library (ZoomEngine.Animation): the easing functions.
using System;
using Microsoft.Xna.Framework;

namespace ZoomEngine.Animation
{
    /// <summary>
    /// Ready-made values for <see cref="Animation.ProgressTransform"/>: each maps the linear
    /// progress (0 to 1) to the progress used for the value, 0 to 0 and 1 to 1.
    /// </summary>
    public static class ProgressTransforms
    {
        #region Fields
        private static readonly Func<float, float> s_bounce = BounceProgress;
        private static readonly Func<float, float> s_snake = SnakeProgress;
        #endregion

        #region Properties
        /// <summary>
        /// Reaches the end like a dropped ball: three shrinking rebounds before it settles at 1.
        /// </summary>
        public static Func<float, float> Bounce
        {
            get { return s_bounce; }
        }

        /// <summary>
        /// S-shaped: starts slowly, speeds up in the middle and slows down into the end.
        /// </summary>
        public static Func<float, float> Snake
        {
            get { return s_snake; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The progress read from a curve whose keys span the times 0 to 1.
        /// </summary>
        public static Func<float, float> FromCurve(Curve a_curve)
        {
            return a_progress => a_curve.Evaluate(a_progress);
        }

        /// <summary>
        /// Falls to 1 as a parabola, then rebounds at 1 with a quarter of the energy each time.
        /// </summary>
        private static float BounceProgress(float a_progress)
        {
            const float N = 7.5625f;
            const float D = 2.75f;
            if (a_progress < 1f / D)
            {
                return N * a_progress * a_progress;
            }
            if (a_progress < 2f / D)
            {
                a_progress -= 1.5f / D;
                return N * a_progress * a_progress + 0.75f;
            }
            if (a_progress < 2.5f / D)
            {
                a_progress -= 2.25f / D;
                return N * a_progress * a_progress + 0.9375f;
            }
            a_progress -= 2.625f / D;
            return N * a_progress * a_progress + 0.984375f;
        }

        /// <summary>
        /// Smooth step: 3p² - 2p³.
        /// </summary>
        private static float SnakeProgress(float a_progress)
        {
            return a_progress * a_progress * (3f - 2f * a_progress);
        }
        #endregion
    }
}
