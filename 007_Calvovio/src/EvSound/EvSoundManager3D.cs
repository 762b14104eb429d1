using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using EvSharedStruct;

namespace Calvovio.EvSound
{
    /// <summary>
    /// The engine's XACT sound: the audio engine Content/Sound/Sound.xgs, the sound bank
    /// "Sound Bank.xsb" and its in-memory wave bank "Wave Bank.xwb" (the XACT tool's default
    /// names), plus the streamed music wave bank a game names through SetStreamedWaveBank. Categories "Default" (effects) and "Music".
    /// 2D cues play as they are; 3D cues follow their emitter, heard from camera 0.
    /// Without the audio engine file the manager stays silent.
    /// </summary>
    public class EvSoundManager3D
    {
        #region Constants

        public const string AUDIO_ENGINE_FILE_NAME = "Sound.xgs";
        public const string SOUND_BANK_FILE_NAME = "Sound Bank.xsb";
        public const string WAVE_BANK_FILE_NAME = "Wave Bank.xwb";
        public const string MUSIC_CATEGORY = "Music";
        public const string DEFAULT_CATEGORY = "Default";

        /// <summary>
        /// Packet size of the streamed wave bank, in DVD sectors.
        /// </summary>
        private const short STREAMING_PACKET_SIZE = 16;

        #endregion

        #region Nested Types

        /// <summary>
        /// A playing 3D cue and the emitter it follows.
        /// </summary>
        private class EvCue3D
        {
            public Cue m_cue;
            public EvIAudioEmitter m_emitter;
        }

        #endregion

        #region Fields

        private EvEngine m_engine;
        private AudioEngine m_audio_engine;
        private SoundBank m_sound_bank;
        private WaveBank m_wave_bank;
        private WaveBank m_streamed_wave_bank;
        private string m_streamed_wave_bank_name;
        private Cue m_music_cue;
        private List<EvCue3D> m_cues_3d = new List<EvCue3D>();
        private AudioListener m_listener = new AudioListener();
        private AudioEmitter m_emitter = new AudioEmitter();

        #endregion

        #region Properties

        /// <summary>
        /// True while the cue started by PlayGameMusic plays.
        /// </summary>
        public bool MusicIsPlaying
        {
            get { return m_music_cue != null && m_music_cue.IsPlaying; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Nothing is loaded before Initialize.
        /// </summary>
        public EvSoundManager3D(EvEngine an_engine)
        {
            m_engine = an_engine;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Loads the audio engine and the sound and wave banks from Content/Sound, and sets the
        /// category volumes to the engine's defaults.
        /// </summary>
        public void Initialize()
        {
            string engine_path = Path.Combine(EvDirectories.ContentSoundDirectory, AUDIO_ENGINE_FILE_NAME);
            if (!File.Exists(engine_path))
            {
                return;
            }
            // MonoGame opens XACT files through TitleContainer, which takes paths relative to the program's folder.
            string sound_directory = Path.GetRelativePath(System.AppContext.BaseDirectory, EvDirectories.ContentSoundDirectory);
            m_audio_engine = new AudioEngine(Path.Combine(sound_directory, AUDIO_ENGINE_FILE_NAME));
            m_wave_bank = new WaveBank(m_audio_engine, Path.Combine(sound_directory, WAVE_BANK_FILE_NAME));
            m_sound_bank = new SoundBank(m_audio_engine, Path.Combine(sound_directory, SOUND_BANK_FILE_NAME));

            SetVolume(MUSIC_CATEGORY, EvEngine.DefaultMusicVolume);
            SetVolume(DEFAULT_CATEGORY, EvEngine.DefaultSoundFxVolume);
        }

        /// <summary>
        /// Loads the streamed (music) wave bank of that file name in Content/Sound; asking again
        /// for the bank already loaded does nothing.
        /// </summary>
        public void SetStreamedWaveBank(string a_file_name)
        {
            if (m_audio_engine == null || a_file_name == m_streamed_wave_bank_name)
            {
                return;
            }
            if (m_streamed_wave_bank != null)
            {
                m_streamed_wave_bank.Dispose();
            }
            m_streamed_wave_bank = new WaveBank(m_audio_engine, Path.Combine(Path.GetRelativePath(System.AppContext.BaseDirectory, EvDirectories.ContentSoundDirectory), a_file_name), 0, STREAMING_PACKET_SIZE);
            m_streamed_wave_bank_name = a_file_name;
        }

        /// <summary>
        /// Plays a cue without position. Returns null when there is no sound.
        /// </summary>
        public Cue Play2DCue(string a_cue_name)
        {
            if (m_sound_bank == null)
            {
                return null;
            }
            Cue cue = m_sound_bank.GetCue(a_cue_name);
            cue.Play();
            return cue;
        }

        /// <summary>
        /// Plays a cue from the emitter and keeps it following the emitter until it stops.
        /// Returns null when there is no sound.
        /// </summary>
        public Cue Play3DCue(string a_cue_name, EvIAudioEmitter an_emitter)
        {
            if (m_sound_bank == null)
            {
                return null;
            }
            EvCue3D cue_3d = new EvCue3D();
            cue_3d.m_cue = m_sound_bank.GetCue(a_cue_name);
            cue_3d.m_emitter = an_emitter;
            UpdateListener();
            Apply3D(cue_3d);
            cue_3d.m_cue.Play();
            m_cues_3d.Add(cue_3d);
            return cue_3d.m_cue;
        }

        /// <summary>
        /// Stops the current music and plays the cue of that name as the music; a call for the
        /// music already playing leaves it playing.
        /// </summary>
        public void PlayGameMusic(string a_cue_name)
        {
            if (m_sound_bank == null || (MusicIsPlaying && m_music_cue.Name == a_cue_name))
            {
                return;
            }
            StopGameMusic();
            m_music_cue = m_sound_bank.GetCue(a_cue_name);
            m_music_cue.Play();
        }

        /// <summary>
        /// Stops the music started by PlayGameMusic.
        /// </summary>
        public void StopGameMusic()
        {
            if (m_music_cue != null)
            {
                m_music_cue.Stop(AudioStopOptions.Immediate);
                m_music_cue.Dispose();
                m_music_cue = null;
            }
        }

        /// <summary>
        /// Stops every sound, music included.
        /// </summary>
        public void StopAll()
        {
            if (m_audio_engine == null)
            {
                return;
            }
            StopGameMusic();
            m_audio_engine.GetCategory(DEFAULT_CATEGORY).Stop(AudioStopOptions.Immediate);
            m_audio_engine.GetCategory(MUSIC_CATEGORY).Stop(AudioStopOptions.Immediate);
            foreach (EvCue3D cue_3d in m_cues_3d)
            {
                cue_3d.m_cue.Dispose();
            }
            m_cues_3d.Clear();
        }

        /// <summary>
        /// Sets the volume of a category ("Music" or "Default"), 0 to 1.
        /// </summary>
        public void SetVolume(string a_category_name, float a_volume)
        {
            if (m_audio_engine == null)
            {
                return;
            }
            m_audio_engine.GetCategory(a_category_name).SetVolume(a_volume);
        }

        /// <summary>
        /// Moves the 3D cues with their emitters, forgets the finished ones and updates XACT.
        /// </summary>
        public void Update(GameTime a_game_time)
        {
            if (m_audio_engine == null)
            {
                return;
            }
            UpdateListener();
            for (int i = m_cues_3d.Count - 1; i >= 0; i--)
            {
                EvCue3D cue_3d = m_cues_3d[i];
                if (cue_3d.m_cue.IsDisposed || cue_3d.m_cue.IsStopped)
                {
                    m_cues_3d.RemoveAt(i);
                }
                else
                {
                    Apply3D(cue_3d);
                }
            }
            m_audio_engine.Update();
        }

        /// <summary>
        /// The listener is camera 0.
        /// </summary>
        private void UpdateListener()
        {
            Matrix camera_world = Matrix.Invert(EvEngine.GetViewMatrix(0));
            m_listener.Position = camera_world.Translation;
            m_listener.Forward = camera_world.Forward;
            m_listener.Up = camera_world.Up;
        }

        private void Apply3D(EvCue3D a_cue_3d)
        {
            m_emitter.Position = a_cue_3d.m_emitter.Position;
            m_emitter.Forward = a_cue_3d.m_emitter.Forward;
            m_emitter.Up = a_cue_3d.m_emitter.Up;
            m_emitter.Velocity = a_cue_3d.m_emitter.Velocity;
            a_cue_3d.m_cue.Apply3D(m_listener, m_emitter);
        }

        #endregion
    }
}
