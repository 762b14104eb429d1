/*
 * Height map placement: a file name and a world matrix, defaulting to an empty string and
 * identity.
 */
using Microsoft.Xna.Framework;

namespace EvSharedStruct
{
    public class EvHeightMapSettings
    {
        public Matrix WORLD_MATRIX = Matrix.Identity;
        public string FILE_NAME = "";
    }
}
