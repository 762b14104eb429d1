// Stand-in for the ZoomEngine animation library (ZoomEngine.Animation): the from-to animations of each value type.
using System;
using Microsoft.Xna.Framework;

namespace ZoomEngine.Animation
{
    /// <summary>
    /// An animation that hands <see cref="Apply"/> the value between <see cref="From"/> and
    /// <see cref="To"/> for its progress.
    /// </summary>
    public abstract class FromToAnimation<T> : Animation
    {
        #region Constructor
        /// <summary>
        /// Creates a stopped animation on the given clock.
        /// </summary>
        protected FromToAnimation(ClockManager a_clock)
            : base(a_clock)
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Value at progress 0.
        /// </summary>
        public T From { get; set; }

        /// <summary>
        /// Value at progress 1.
        /// </summary>
        public T To { get; set; }

        /// <summary>
        /// Receives the value at every step.
        /// </summary>
        public Action<T> Apply { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Hands the interpolated value to <see cref="Apply"/>.
        /// </summary>
        protected override void ApplyValue(float a_amount)
        {
            if (Apply != null)
            {
                Apply(Interpolate(From, To, a_amount));
            }
        }

        /// <summary>
        /// The value between the two ends for an amount (0 = from, 1 = to).
        /// </summary>
        protected abstract T Interpolate(T a_from, T a_to, float a_amount);
        #endregion
    }

    /// <summary>
    /// Linear from-to animation of a float.
    /// </summary>
    public class FloatFromToAnimation : FromToAnimation<float>
    {
        #region Methods
        /// <summary>
        /// Creates a stopped animation on the given clock.
        /// </summary>
        public FloatFromToAnimation(ClockManager a_clock)
            : base(a_clock)
        {
        }

        /// <summary>
        /// Linear interpolation.
        /// </summary>
        protected override float Interpolate(float a_from, float a_to, float a_amount)
        {
            return MathHelper.Lerp(a_from, a_to, a_amount);
        }
        #endregion
    }

    /// <summary>
    /// Linear from-to animation of a Vector2.
    /// </summary>
    public class Vector2FromToAnimation : FromToAnimation<Vector2>
    {
        #region Methods
        /// <summary>
        /// Creates a stopped animation on the given clock.
        /// </summary>
        public Vector2FromToAnimation(ClockManager a_clock)
            : base(a_clock)
        {
        }

        /// <summary>
        /// Linear interpolation.
        /// </summary>
        protected override Vector2 Interpolate(Vector2 a_from, Vector2 a_to, float a_amount)
        {
            return Vector2.Lerp(a_from, a_to, a_amount);
        }
        #endregion
    }

    /// <summary>
    /// Linear from-to animation of a Vector3.
    /// </summary>
    public class Vector3FromToAnimation : FromToAnimation<Vector3>
    {
        #region Methods
        /// <summary>
        /// Creates a stopped animation on the given clock.
        /// </summary>
        public Vector3FromToAnimation(ClockManager a_clock)
            : base(a_clock)
        {
        }

        /// <summary>
        /// Linear interpolation.
        /// </summary>
        protected override Vector3 Interpolate(Vector3 a_from, Vector3 a_to, float a_amount)
        {
            return Vector3.Lerp(a_from, a_to, a_amount);
        }
        #endregion
    }

    /// <summary>
    /// Spherical from-to animation of a rotation.
    /// </summary>
    public class QuaternionFromToAnimation : FromToAnimation<Quaternion>
    {
        #region Methods
        /// <summary>
        /// Creates a stopped animation on the given clock.
        /// </summary>
        public QuaternionFromToAnimation(ClockManager a_clock)
            : base(a_clock)
        {
        }

        /// <summary>
        /// Spherical interpolation.
        /// </summary>
        protected override Quaternion Interpolate(Quaternion a_from, Quaternion a_to, float a_amount)
        {
            return Quaternion.Slerp(a_from, a_to, a_amount);
        }
        #endregion
    }

    /// <summary>
    /// Linear from-to animation of a colour (alpha included).
    /// </summary>
    public class ColorFromToAnimation : FromToAnimation<Color>
    {
        #region Methods
        /// <summary>
        /// Creates a stopped animation on the given clock.
        /// </summary>
        public ColorFromToAnimation(ClockManager a_clock)
            : base(a_clock)
        {
        }

        /// <summary>
        /// Linear interpolation of each channel; amounts outside 0..1 are clamped.
        /// </summary>
        protected override Color Interpolate(Color a_from, Color a_to, float a_amount)
        {
            return Color.Lerp(a_from, a_to, a_amount);
        }
        #endregion
    }
}
