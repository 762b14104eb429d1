using Microsoft.Xna.Framework;

namespace Calvovio.EvSound
{
    /// <summary>
    /// Something a 3D cue is played from: the sound manager follows it while the cue plays.
    /// </summary>
    public interface EvIAudioEmitter
    {
        #region Properties

        /// <summary>
        /// Where the sound comes from.
        /// </summary>
        Vector3 Position { get; }

        /// <summary>
        /// The emitter's forward direction.
        /// </summary>
        Vector3 Forward { get; }

        /// <summary>
        /// The emitter's up direction.
        /// </summary>
        Vector3 Up { get; }

        /// <summary>
        /// The emitter's velocity, for the Doppler effect.
        /// </summary>
        Vector3 Velocity { get; }

        #endregion
    }
}
