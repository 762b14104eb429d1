/*
 * Content-pipeline readers that rebuild engine, planet, race, championship and track settings from
 * compiled content. Each reader makes a fresh instance and ignores existingInstance. It then reads
 * values in a fixed order that must match the writer exactly: a single mismatch shifts every value
 * read after it. Some readers use raw calls such as ReadInt32, and others use ReadObject. Each
 * call must match the kind of write that produced the value.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace EvSharedStruct
{
    public class EvEngineSettingsReader : ContentTypeReader<EvEngineSettings>
    {
        protected override EvEngineSettings Read(ContentReader input, EvEngineSettings existingInstance)
        {
            EvEngineSettings l_result = new EvEngineSettings();

            // The read order is not the field order: font spacing comes before the window
            // position, so the writer must emit values in this order.
            l_result.m_full_screen = input.ReadBoolean();

            l_result.FONT_0_SPACING = input.ReadSingle();
            l_result.FONT_1_SPACING = input.ReadSingle();

            // These overwrite the defaults of 100, 100, 200 and 600 set in EvEngineSettings.
            l_result.X_POS = input.ReadInt32();
            l_result.Y_POS = input.ReadInt32();
            l_result.GAME_WIDTH = input.ReadInt32();
            l_result.GAME_HEIGHT = input.ReadInt32();

            l_result.EDITOR_POS_X = input.ReadInt32();
            l_result.EDITOR_POS_Y = input.ReadInt32();

            l_result.OPTION_POS_X = input.ReadInt32();
            l_result.OPTION_POS_Y = input.ReadInt32();

            l_result.COMMAND_POS_X = input.ReadInt32();
            l_result.COMMAND_POS_Y = input.ReadInt32();

            l_result.PROPERTY_POS_X = input.ReadInt32();
            l_result.PROPERTY_POS_Y = input.ReadInt32();

            l_result.TREE_VIEW_POS_X = input.ReadInt32();
            l_result.TREE_VIEW_POS_Y = input.ReadInt32();

            // The editor speeds come last, after all five panel positions.
            l_result.EDITOR_CAMERA_SPEED = input.ReadSingle();
            l_result.EDITOR_MOVE_OBJECT_SPEED = input.ReadSingle();

            return l_result;
        }
    }

    public class EvPlanetSettingsReader : ContentTypeReader<EvPlanetSettings>
    {
        protected override EvPlanetSettings Read(ContentReader input, EvPlanetSettings existingInstance)
        {
            EvPlanetSettings l_result = new EvPlanetSettings();

            // Same layout as the asteroid reader: the matrix, then the file name.
            l_result.WORLD_MATRIX = input.ReadMatrix();
            l_result.FILE_NAME = input.ReadString();

            return l_result;
        }
    }

    public class RaceSettingsReader : ContentTypeReader<RaceSettings>
    {
        protected override RaceSettings Read(ContentReader input, RaceSettings existingInstance)
        {
            RaceSettings l_result = new RaceSettings();

            // Two strings come first, then the lap and checkpoint counts as raw Int32 values, and
            // Race_Name comes last.
            l_result.m_RaceFileName = input.ReadString();
            l_result.m_RaceSkybox = input.ReadString();
            l_result.m_RaceNbLap = input.ReadInt32();
            l_result.m_RaceNbCheckpoints = input.ReadInt32();
            l_result.Race_Name = input.ReadString();
            return l_result;
        }
    }

    public class ChampionshipSettingsReader : ContentTypeReader<ChampionshipSettings>
    {
        protected override ChampionshipSettings Read(ContentReader input, ChampionshipSettings existingInstance)
        {
            ChampionshipSettings l_result = new ChampionshipSettings();

            // The whole list of race names is one ReadObject call, so the writer must store it as
            // one object.
            l_result.m_ChampionshipRacesNames = input.ReadObject<List<string>>();

            return l_result;
        }
    }

    public class EvTrackDataReader : ContentTypeReader<EvTrackData>
    {
        protected override EvTrackData Read(ContentReader input, EvTrackData existingInstance)
        {
            // Points are added to the list the new EvTrackData already holds, while the width list
            // below replaces its field outright.
            EvTrackData l_result = new EvTrackData();

            List<EvTrackData.TrackPoint> l_track_point_list = input.ReadObject<List<EvTrackData.TrackPoint>>() ;
            l_result.m_track_points.AddRange(l_track_point_list);

            l_result.m_track_width = input.ReadObject<List<EvTrackData.TrackWidth>>();
            // These values use ReadObject rather than ReadInt32 or ReadSingle, so the writer must
            // store them in the matching way.
            l_result.m_smooth_values_count = input.ReadObject<int>();
            l_result.m_default_road_width = input.ReadObject<float>();
            l_result.m_guard_rails_resitution = input.ReadObject<float>();
            l_result.m_guard_rails_friction = input.ReadObject<float>();
            // Six texture and normal-map names follow, in this order: road, back road, guard rail.
            l_result.m_road_texture_name = input.ReadObject<string>();
            l_result.m_road_normal_name = input.ReadObject<string>();
            l_result.m_back_road_texture_name = input.ReadObject<string>();
            l_result.m_back_road_normal_name = input.ReadObject<string>();
            l_result.m_guard_rail_texture_name = input.ReadObject<string>();
            l_result.m_guard_rail_normal_name = input.ReadObject<string>();

            return l_result;
        }
    }

    public class EvTrackPointDataReader : ContentTypeReader<EvTrackData.TrackPoint>
    {
        protected override EvTrackData.TrackPoint Read(ContentReader input, EvTrackData.TrackPoint existingInstance)
        {
            EvTrackData.TrackPoint l_result = new EvTrackData.TrackPoint();

            // Only the position is read. Any other members of TrackPoint keep the values its
            // constructor gives them.
            l_result.m_point = input.ReadObject<Vector3>(); 

            return l_result;
        }
    }

    public class EvTrackWidthDataReader : ContentTypeReader<EvTrackData.TrackWidth>
    {
        protected override EvTrackData.TrackWidth Read(ContentReader input, EvTrackData.TrackWidth existingInstance)
        {
            EvTrackData.TrackWidth l_result = new EvTrackData.TrackWidth();

            // The position comes first, then the width, each through ReadObject.
            l_result.m_position = input.ReadObject<Vector3>();
            l_result.m_width = input.ReadObject<float>();

            return l_result;
        }
    }
}
