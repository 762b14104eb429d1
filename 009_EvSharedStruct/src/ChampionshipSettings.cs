/*
 * Holds the list of race names making up a championship.
 */
using System.Collections.Generic;

namespace EvSharedStruct
{
    public class ChampionshipSettings
    {
        public List<string> m_ChampionshipRacesNames;
    }
}
