namespace EvSharedStruct
{
    /// <summary>
    /// Per-race settings; the file and skybox names are relative paths resolved by the game's
    /// content loading.
    /// </summary>
    public class RaceSettings
    {
        /// <summary>
        /// path of the file containing course points relative to Settings folder
        /// example : RaceFileName = Race\Course_1
        /// </summary>
        public string m_RaceFileName;
        /// <summary>
        /// name of the sky texture(cube texture) relative to Settings those textures are in Textures folder
        /// example : RaceSkybox = Ciel_2
        /// </summary>
        public string m_RaceSkybox;
        /// <summary>
        /// Number of laps in the race
        /// </summary>
        public int m_RaceNbLap;
        /// <summary>
        /// number of checkpoints in course
        /// </summary>
        public int m_RaceNbCheckpoints;
        /// <summary>
        /// Display name of the race, separate from the course file path.
        /// </summary>
        public string Race_Name;
    }
}
