/*
 * Places one avatar: a description file name and a world matrix that stays identity unless set.
 */
using Microsoft.Xna.Framework;

namespace EvSharedStruct
{
    public class EvAvatarSettings
    {
        public string DESCRIPTION_FILE_NAME;
        public Matrix WORLD_MATRIX = Matrix.Identity;
    }
}
