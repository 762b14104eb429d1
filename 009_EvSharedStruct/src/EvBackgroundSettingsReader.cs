using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace EvSharedStruct
{
    /// <summary>
    /// Content reader for background
    /// </summary>
    public class EvBackgroundSettingsReader : ContentTypeReader<EvBackgroundSettings>
    {
        /// <summary>
        /// Hum yes background settings..
        /// </summary>
        /// <param name="input"></param>
        /// <param name="existingInstance"></param>
        /// <returns></returns>
        protected override EvBackgroundSettings Read(ContentReader input, EvBackgroundSettings existingInstance)
        {
            // Two values are read in order, the matrix and then the file name, matching the
            // writer.
            EvBackgroundSettings settings = new EvBackgroundSettings();
            settings.WORLD_MATRIX = input.ReadMatrix();
            settings.FILE_NAME = input.ReadString();
            
            return settings;
        }
    }
}
