/*
 * Loads the race, championship and car lists from compiled content into a fresh WipeZeroSettings
 * and ignores any existing instance passed in.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace EvSharedStruct
{
    public class WipeZeroSettingsReader : ContentTypeReader<WipeZeroSettings>
    {
        protected override WipeZeroSettings Read(ContentReader input, WipeZeroSettings existingInstance)
        {
            WipeZeroSettings settings = new WipeZeroSettings();

            // The three reads must follow the order the lists were written in, or later lists
            // would be read from the wrong data.
            settings.m_races_info = input.ReadObject<List<RaceInfo>>();
            settings.m_championship_info = input.ReadObject<List<ChampionshipInfo>>();
            settings.m_car_info = input.ReadObject<List<CarInfo>>();

            return settings;
        }
    }
}
