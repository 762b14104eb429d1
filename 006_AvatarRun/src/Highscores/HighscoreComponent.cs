using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;

namespace Highscores
{
    /// <summary>
    /// Raised with the new top score after the highscore list changes.
    /// </summary>
    public delegate void HighscoresChanged(HighscoreComponent sender, Highscore highestScore);

    /// <summary>
    /// Keeps the best scores of the title, one sorted list per game name (the name given to the
    /// constructor is the default list), and saves them in the title's storage container. The
    /// "online" lists are scores shared with other consoles over the network; with no peer to
    /// share with they are the local lists.
    /// </summary>
    public class HighscoreComponent : GameComponent
    {
        #region Constants
        /// <summary>
        /// Entries kept per list.
        /// </summary>
        public const int MaxScores = 50;

        /// <summary>
        /// File holding every list inside the title's container.
        /// </summary>
        public const string FileName = "Highscores.dat";
        #endregion

        #region Fields
        /// <summary>
        /// The component created last.
        /// </summary>
        public static HighscoreComponent Global;

        /// <summary>
        /// Set when the player may be asked for a storage device; the saved lists are then loaded
        /// at the next Update and the flag is cleared.
        /// </summary>
        public bool userWantsToLoad_;

        /// <summary>
        /// Raised when a new score takes the first place of its list.
        /// </summary>
        public event HighscoresChanged HighscoresChanged;

        string m_gameName;
        Dictionary<string, List<Highscore>> m_lists = new Dictionary<string, List<Highscore>>();
        StorageDevice m_storage;
        bool m_selectingDevice;
        #endregion

        #region Constructor
        /// <summary>
        /// a_session is the network session the online lists would be exchanged over; unused.
        /// </summary>
        public HighscoreComponent(Game a_game, object a_session, string a_gameName)
            : base(a_game)
        {
            m_gameName = a_gameName;
            Global = this;
        }
        #endregion

        #region Scores
        /// <summary>
        /// Fills a_scores with the default list, best first; returns how many were filled.
        /// </summary>
        public int GetHighscores(Highscore[] a_scores)
        {
            return GetHighscores(a_scores, m_gameName);
        }

        public int GetLocalHighscores(Highscore[] a_scores)
        {
            return GetLocalHighscores(a_scores, m_gameName);
        }

        /// <summary>
        /// The online list of a_game, which is its local list.
        /// </summary>
        public int GetHighscores(Highscore[] a_scores, string a_game)
        {
            return GetLocalHighscores(a_scores, a_game);
        }

        public int GetLocalHighscores(Highscore[] a_scores, string a_game)
        {
            List<Highscore> l_list = GetList(a_game);
            int l_count = Math.Min(a_scores.Length, l_list.Count);
            for (int i = 0; i < l_count; i++)
            {
                a_scores[i] = l_list[i];
            }
            return l_count;
        }

        /// <summary>
        /// Records a score in the default list.
        /// </summary>
        public void SetNewScore(PlayerIndex a_player, long a_score, string a_additional)
        {
            AddScore(m_gameName, a_player, a_score, TimeSpan.Zero, a_additional);
        }

        /// <summary>
        /// Records a time in the list of a_game.
        /// </summary>
        public void SetNewScore(PlayerIndex a_player, TimeSpan a_time, string a_game, string a_additional)
        {
            AddScore(a_game, a_player, 0, a_time, a_additional);
        }

        /// <summary>
        /// Records a score (and time) in the list of a_game.
        /// </summary>
        public void SetNewScore(PlayerIndex a_player, TimeSpan a_time, string a_game, string a_additional, double a_score)
        {
            AddScore(a_game, a_player, a_score, a_time, a_additional);
        }

        /// <summary>
        /// Empties every list and saves.
        /// </summary>
        public void ClearHighscores()
        {
            m_lists.Clear();
            Save();
        }

        /// <summary>
        /// Inserts the score after every entry that is as good, keeps MaxScores, saves, and tells
        /// the listeners when it is the new best.
        /// </summary>
        void AddScore(string a_game, PlayerIndex a_player, double a_score, TimeSpan a_time, string a_additional)
        {
            Highscore l_score = new Highscore();
            l_score.Gamer = GetGamertag(a_player);
            l_score.Score = a_score;
            l_score.ScoreTime = a_time;
            l_score.AdditionalStuff = a_additional;

            List<Highscore> l_list = GetList(a_game);
            int l_rank = 0;
            while (l_rank < l_list.Count && !IsBetter(l_score, l_list[l_rank]))
            {
                l_rank++;
            }
            if (l_rank >= MaxScores)
            {
                return;
            }
            l_list.Insert(l_rank, l_score);
            if (l_list.Count > MaxScores)
            {
                l_list.RemoveAt(l_list.Count - 1);
            }
            Save();
            if (l_rank == 0 && HighscoresChanged != null)
            {
                HighscoresChanged(this, l_score);
            }
        }

        /// <summary>
        /// True when a_first ranks strictly above a_second: a higher score, or the same score in a
        /// shorter time.
        /// </summary>
        static bool IsBetter(Highscore a_first, Highscore a_second)
        {
            if (a_first.Score != a_second.Score)
            {
                return a_first.Score > a_second.Score;
            }
            return a_first.ScoreTime < a_second.ScoreTime;
        }

        List<Highscore> GetList(string a_game)
        {
            List<Highscore> l_list;
            if (!m_lists.TryGetValue(a_game, out l_list))
            {
                l_list = new List<Highscore>();
                m_lists.Add(a_game, l_list);
            }
            return l_list;
        }

        /// <summary>
        /// The gamertag signed in on a_player, or "Player" and the pad number.
        /// </summary>
        static string GetGamertag(PlayerIndex a_player)
        {
            SignedInGamer l_gamer = SignedInGamer.SignedInGamers[a_player];
            if (l_gamer != null)
            {
                return l_gamer.Gamertag;
            }
            return "Player" + ((int)a_player + 1);
        }
        #endregion

        #region Storage
        /// <summary>
        /// Uses a_device from now on (a device chosen by the game itself) and loads the lists
        /// saved on it.
        /// </summary>
        public void SetStorage(StorageDevice a_device)
        {
            m_storage = a_device;
            if (m_storage != null && m_storage.IsConnected)
            {
                Load();
            }
        }

        /// <summary>
        /// Once the player wants the scores loaded: asks for a storage device if there is none,
        /// then loads the saved lists.
        /// </summary>
        public override void Update(GameTime a_gameTime)
        {
            if (userWantsToLoad_)
            {
                if (m_storage == null || !m_storage.IsConnected)
                {
                    if (!m_selectingDevice && !Guide.IsVisible)
                    {
                        m_selectingDevice = true;
                        Guide.BeginShowStorageDeviceSelector(PlayerIndex.One, OnDeviceSelected, null);
                    }
                }
                else
                {
                    userWantsToLoad_ = false;
                    Load();
                }
            }
            base.Update(a_gameTime);
        }

        void OnDeviceSelected(IAsyncResult a_result)
        {
            m_storage = Guide.EndShowStorageDeviceSelector(a_result);
            m_selectingDevice = false;
        }

        /// <summary>
        /// Replaces the lists with the saved ones, if a file was saved.
        /// </summary>
        void Load()
        {
            using (StorageContainer l_container = m_storage.OpenContainer(m_gameName))
            {
                string l_path = Path.Combine(l_container.Path, FileName);
                if (!File.Exists(l_path))
                {
                    return;
                }
                m_lists.Clear();
                using (BinaryReader l_reader = new BinaryReader(File.OpenRead(l_path)))
                {
                    int l_listCount = l_reader.ReadInt32();
                    for (int i = 0; i < l_listCount; i++)
                    {
                        List<Highscore> l_list = GetList(l_reader.ReadString());
                        int l_count = l_reader.ReadInt32();
                        for (int j = 0; j < l_count; j++)
                        {
                            Highscore l_score = new Highscore();
                            l_score.Gamer = l_reader.ReadString();
                            l_score.Score = l_reader.ReadDouble();
                            l_score.ScoreTime = new TimeSpan(l_reader.ReadInt64());
                            l_score.AdditionalStuff = l_reader.ReadString();
                            l_list.Add(l_score);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes every list to the container; does nothing until a storage device is chosen.
        /// </summary>
        void Save()
        {
            if (m_storage == null || !m_storage.IsConnected)
            {
                return;
            }
            using (StorageContainer l_container = m_storage.OpenContainer(m_gameName))
            {
                string l_path = Path.Combine(l_container.Path, FileName);
                using (BinaryWriter l_writer = new BinaryWriter(File.Create(l_path)))
                {
                    l_writer.Write(m_lists.Count);
                    foreach (KeyValuePair<string, List<Highscore>> l_pair in m_lists)
                    {
                        l_writer.Write(l_pair.Key);
                        l_writer.Write(l_pair.Value.Count);
                        foreach (Highscore l_score in l_pair.Value)
                        {
                            l_writer.Write(l_score.Gamer ?? "");
                            l_writer.Write(l_score.Score);
                            l_writer.Write(l_score.ScoreTime.Ticks);
                            l_writer.Write(l_score.AdditionalStuff ?? "");
                        }
                    }
                }
            }
        }
        #endregion
    }
}
