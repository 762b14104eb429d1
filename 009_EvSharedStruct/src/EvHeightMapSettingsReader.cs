/*
 * Deserializes height map settings from compiled XNA content by reading a world matrix, then a
 * file name, into a new settings object.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace EvSharedStruct
{
    public class EvHeightMapSettingsReader : ContentTypeReader<EvHeightMapSettings>
    {
        protected override EvHeightMapSettings Read(ContentReader input, EvHeightMapSettings existingInstance)
        {
            EvHeightMapSettings settings = new EvHeightMapSettings();

            // These reads must match the order the content was written in.
            settings.WORLD_MATRIX = input.ReadMatrix();
            settings.FILE_NAME = input.ReadString();

            return settings;
        }
    }
}
