using Microsoft.Xna.Framework;

namespace EvSharedStruct
{
    /// <summary>
    /// Settings for turbo objects
    /// </summary>
    public class EvTurboSettings
    {
        /// <summary>
        /// Identity default stands in until a reader overwrites it.
        /// </summary>
        public Matrix WORLD_MATRIX = Matrix.Identity;
    }
}
