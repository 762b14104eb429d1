using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace EvSharedStruct
{
    /// <summary>
    /// Parser for avatar settings contents
    /// </summary>
    public class EvAvatarSettingsReader : ContentTypeReader<EvAvatarSettings>
    {
        /// <summary>
        /// read
        /// </summary>
        /// <param name="input"></param>
        /// <param name="existingInstance"></param>
        /// <returns></returns>
        protected override EvAvatarSettings Read(ContentReader input, EvAvatarSettings existingInstance)
        {
            // Two values are read in order: the world matrix, then the description file name.
            EvAvatarSettings settings = new EvAvatarSettings();
            settings.WORLD_MATRIX = input.ReadMatrix();
            // The description file name follows the matrix in the stream; swapping the two breaks
            // loading.
            settings.DESCRIPTION_FILE_NAME = input.ReadString();

            return settings;
        }
    }
}
