/*
 * The layout of one level for the renderer: light defaults, a sky box name, lists of placed
 * objects, and an optional mother ship and height map. A freshly built instance starts with the
 * initializer values: empty lists, and null for the two single objects. Members marked Optional
 * may be missing from the serialized data. Members without that mark must be present, even when
 * the list is empty.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace EvSharedStruct
{
    /// <summary>
    /// Orientation as three separate angles plus a position, for one placed locator.
    /// </summary>
    public class EvLocatorSettings
    {
        public float YAW;
        public float PITCH;
        public float ROLL;
        public Vector3 POSITION;
    }
    public class EvGraphicWorldSettings
    {
        public Vector3 DIRECTIONAL_COLOR = new Vector3(0.8f, 0.75f, 0.65f);
        /// <summary>
        /// Normalizing the unit vector -UnitZ leaves it unchanged at (0, 0, -1).
        /// </summary>
        public Vector3 DIRECTIONAL_DIRECTION = Vector3.Normalize(-Vector3.UnitZ);

        public Vector4 SKY_COLOR = new Vector4(0.35f, 0.3f, 0.25f, 0.0f);
        public Vector4 GROUND_COLOR = new Vector4(0.1f, 0.15f, 0.25f, 0.0f);
        /// <summary>
        /// Vector3.Down is (0, -1, 0).
        /// </summary>
        public Vector3 HEMI_DIRECTION = Vector3.Down;
        public Vector3 LIGHT_POSITION = new Vector3(1000, 1000, 1000);
        
        public string SKY_BOX_NAME = "";

        /// <summary>
        /// This list and the next three carry no Optional flag, so serialized data must contain
        /// them, even when they are empty.
        /// </summary>
        public List<EvAsteroidSettings> ASTEROIDS_LIST = new List<EvAsteroidSettings>();
        public List<EvBackgroundSettings> BACKGROUND_OBJECTS_LIST = new List<EvBackgroundSettings>();
        public List<EvPlanetSettings> PLANETS_LIST = new List<EvPlanetSettings>();
        public List<EvSpaceGameShipSettings> AI_SHIP_LIST = new List<EvSpaceGameShipSettings>();
        [ContentSerializer(Optional = true)]
        public List<EvTurboSettings> TURBO_OBJECTS_LIST = new List<EvTurboSettings>();
        [ContentSerializer(Optional = true)]
        public List<EvStartingBlockSettings> STARTING_BLOCK_OBJECTS_LIST = new List<EvStartingBlockSettings>();
        [ContentSerializer(Optional = true)]
        public List<EvAvatarSettings> AVATAR_OBJECTS_LIST = new List<EvAvatarSettings>();
        [ContentSerializer(Optional = true)]
        public List<EvLocatorSettings> LOCATOR_LIST = new List<EvLocatorSettings>();

        /// <summary>
        /// With no mother ship in the data, this stays null, and readers of it must allow for that.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public EvSpaceGameShipSettings MOTHER_SHIP;
        [ContentSerializer(Optional = true)]
        public EvHeightMapSettings HEIGHT_MAP;
    }
}
