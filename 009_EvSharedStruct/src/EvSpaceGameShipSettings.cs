using System;

using Microsoft.Xna.Framework;

namespace EvSharedStruct
{
    /// <summary>
    /// Settings for ship objects
    /// </summary>
    public class EvSpaceGameShipSettings
    {
        /// <summary>
        /// SIDE and TYPE are free strings, empty by default.
        /// </summary>
        public Matrix WORLD_MATRIX = Matrix.Identity;
        public String SIDE = "";
        public String TYPE = "";
    }
}
