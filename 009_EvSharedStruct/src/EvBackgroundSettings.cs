using System;

using Microsoft.Xna.Framework;

namespace EvSharedStruct
{
    /// <summary>
    /// Settings for background objects
    /// </summary>
    public class EvBackgroundSettings
    {
        /// <summary>
        /// Identity and empty defaults stand in until a reader overwrites them.
        /// </summary>
        public Matrix WORLD_MATRIX = Matrix.Identity;
        public String FILE_NAME = "";
    }
}
