/*
 * Loads a level description from compiled content. Lighting vectors and colours come first, then a
 * sky box name, then nested object lists. Each list is handed to the content reader so that the
 * reader registered for its element type parses it.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace EvSharedStruct
{
    /// <summary>
    /// content parser for level infomation
    /// </summary>
    public class EvGraphicWorldSettingsReader : ContentTypeReader<EvGraphicWorldSettings>
    {
        /// <summary>
        /// existingInstance is ignored, and every load builds a new settings object.
        /// </summary>
        protected override EvGraphicWorldSettings Read(ContentReader input, EvGraphicWorldSettings existingInstance)
        {
            EvGraphicWorldSettings settings = new EvGraphicWorldSettings();

            settings.DIRECTIONAL_COLOR = input.ReadVector3();
            settings.DIRECTIONAL_DIRECTION = input.ReadVector3();
            settings.SKY_COLOR = input.ReadVector4();
            settings.GROUND_COLOR = input.ReadVector4();
            settings.HEMI_DIRECTION = input.ReadVector3();
            settings.LIGHT_POSITION = input.ReadVector3();

            settings.SKY_BOX_NAME = input.ReadString();

            // ReadObject dispatches on the serialized type, so each background entry is parsed by
            // EvBackgroundSettingsReader. These calls must stay in the writer's order, or each
            // later list receives the wrong data.
            settings.BACKGROUND_OBJECTS_LIST = input.ReadObject<List<EvBackgroundSettings>>();
            settings.ASTEROIDS_LIST = input.ReadObject<List<EvAsteroidSettings>>();
            settings.PLANETS_LIST = input.ReadObject<List<EvPlanetSettings>>();
            settings.AI_SHIP_LIST = input.ReadObject<List<EvSpaceGameShipSettings>>();

            settings.MOTHER_SHIP = input.ReadObject<EvSpaceGameShipSettings>();

            settings.HEIGHT_MAP = input.ReadObject<EvHeightMapSettings>();
            settings.TURBO_OBJECTS_LIST = input.ReadObject<List<EvTurboSettings>>();
            settings.STARTING_BLOCK_OBJECTS_LIST = input.ReadObject<List<EvStartingBlockSettings>>();

            settings.AVATAR_OBJECTS_LIST = input.ReadObject<List<EvAvatarSettings>>();
            settings.LOCATOR_LIST = input.ReadObject<List<EvLocatorSettings>>();
            
            return settings;
        }
    }
}
