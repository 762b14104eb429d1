/*
 * Rebuilds turbo settings from compiled content by reading only a world matrix. existingInstance
 * is ignored, and a new object is returned each time.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace EvSharedStruct
{
    public class EvTurboSettingsReader :  ContentTypeReader<EvTurboSettings>
    {
        protected override EvTurboSettings Read(ContentReader input, EvTurboSettings existingInstance)
        {
            EvTurboSettings settings = new EvTurboSettings();
            settings.WORLD_MATRIX = input.ReadMatrix();
            return settings;
        }
    }
}
