/*
 * Holds a planet's world transform, which is identity by default, and its model file name.
 */
using System;

using Microsoft.Xna.Framework;

namespace EvSharedStruct
{
    /// <summary>
    /// Settings for planets
    /// </summary>
    public class EvPlanetSettings
    {
        public Matrix WORLD_MATRIX = Matrix.Identity;
        public String FILE_NAME = "";
    }
}
