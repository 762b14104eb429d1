using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace EvSharedStruct
{
    /// <summary>
    /// Content Parser for Locator static file
    /// </summary>
    public class EvLocatorSettingsReader : ContentTypeReader<EvLocatorSettings>
    {
        /// <summary>
        /// Parse Xml file with content
        /// </summary>
        /// <param name="input"></param>
        /// <param name="existingInstance"></param>
        /// <returns></returns>
        protected override EvLocatorSettings Read(ContentReader input, EvLocatorSettings existingInstance)
        {
            // Four values are read in a fixed order: the three angles first, then the position.
            EvLocatorSettings settings = new EvLocatorSettings();

            // Angle units are whatever the writer stored; no degree to radian conversion happens
            // here.
            settings.YAW = input.ReadSingle();
            settings.PITCH = input.ReadSingle();
            settings.ROLL = input.ReadSingle();
            settings.POSITION = input.ReadVector3();

            return settings;
        }
    }
}
