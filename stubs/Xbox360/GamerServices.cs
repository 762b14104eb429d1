// Stand-in for Microsoft.Xna.Framework.GamerServices (Xbox-only XNA namespace, not in MonoGame): see README.
// One local profile is signed in on the first pad; the game is a trial until a test sets
// Guide.SimulateTrialMode = false; the Guide never shows and completes its calls at once.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// The gamer services pump: does nothing, but remembers its game so a gamer picture can be
    /// made on its graphics device.
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        #region Fields
        private static Game s_game;
        #endregion

        #region Construction
        public GamerServicesComponent(Game a_game) : base(a_game)
        {
            s_game = a_game;
        }
        #endregion

        #region Members
        /// <summary>
        /// The game of the last component made, or null.
        /// </summary>
        internal static Game CurrentGame
        {
            get { return s_game; }
        }
        #endregion
    }

    /// <summary>
    /// The system interface. It is never visible, and what it shows completes at once.
    /// </summary>
    public static class Guide
    {
        #region Fields
        private static bool s_simulate_trial_mode = true;
        #endregion

        #region Members
        /// <summary>
        /// Always false: the Guide is never on screen.
        /// </summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>
        /// True (unpaid) unless SimulateTrialMode has been set to false.
        /// </summary>
        public static bool IsTrialMode
        {
            get { return s_simulate_trial_mode; }
        }

        /// <summary>
        /// True by default; only a test sets it to false to play the full game.
        /// </summary>
        public static bool SimulateTrialMode
        {
            get { return s_simulate_trial_mode; }
            set { s_simulate_trial_mode = value; }
        }

        /// <summary>
        /// Buys nothing: the trial stays a trial.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex a_player)
        {
        }

        /// <summary>
        /// Sends nothing.
        /// </summary>
        public static void ShowComposeMessage(PlayerIndex a_player, string a_text, IEnumerable<Gamer> a_recipients)
        {
        }

        /// <summary>
        /// Completes at once: calls the callback before returning.
        /// </summary>
        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex a_player, AsyncCallback a_callback, object a_state)
        {
            GuideAsyncResult l_result = new GuideAsyncResult(a_state);
            if (a_callback != null)
            {
                a_callback(l_result);
            }
            return l_result;
        }

        /// <summary>
        /// A connected device.
        /// </summary>
        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult a_result)
        {
            return new StorageDevice();
        }
        #endregion
    }

    /// <summary>
    /// A Guide call that has already completed.
    /// </summary>
    internal sealed class GuideAsyncResult : IAsyncResult
    {
        #region Fields
        private object m_state;
        private ManualResetEvent m_wait_handle;
        #endregion

        #region Members
        internal GuideAsyncResult(object a_state)
        {
            m_state = a_state;
        }

        public object AsyncState
        {
            get { return m_state; }
        }

        public WaitHandle AsyncWaitHandle
        {
            get
            {
                if (m_wait_handle == null)
                {
                    m_wait_handle = new ManualResetEvent(true);
                }
                return m_wait_handle;
            }
        }

        public bool CompletedSynchronously
        {
            get { return true; }
        }

        public bool IsCompleted
        {
            get { return true; }
        }
        #endregion
    }

    /// <summary>
    /// Thrown when a gamer lacks a privilege.
    /// </summary>
    public class GamerPrivilegeException : Exception
    {
        public GamerPrivilegeException()
        {
        }
    }

    /// <summary>
    /// A gamer; the signed-in ones are listed in SignedInGamers.
    /// </summary>
    public abstract class Gamer
    {
        #region Fields
        private static SignedInGamerCollection s_signed_in_gamers =
            new SignedInGamerCollection(new List<SignedInGamer> { new SignedInGamer("Player1", PlayerIndex.One) });
        private string m_gamertag;
        #endregion

        #region Construction
        internal Gamer(string a_gamertag)
        {
            m_gamertag = a_gamertag;
        }
        #endregion

        #region Members
        /// <summary>
        /// The signed-in gamers: one local profile on the first pad.
        /// </summary>
        public static SignedInGamerCollection SignedInGamers
        {
            get { return s_signed_in_gamers; }
        }

        public string Gamertag
        {
            get { return m_gamertag; }
        }
        #endregion
    }

    /// <summary>
    /// A local profile signed in on a pad (not on Live).
    /// </summary>
    public sealed class SignedInGamer : Gamer
    {
        #region Fields
        private PlayerIndex m_player_index;
        private AvatarDescription m_avatar;
        private GamerPrivileges m_privileges = new GamerPrivileges();
        private GamerProfile m_profile = new GamerProfile();
        #endregion

        #region Construction
        internal SignedInGamer(string a_gamertag, PlayerIndex a_player_index) : base(a_gamertag)
        {
            m_player_index = a_player_index;
            m_avatar = AvatarDescription.Create(AvatarBodyType.Male, new Random(1));
        }
        #endregion

        #region Members
        public PlayerIndex PlayerIndex
        {
            get { return m_player_index; }
        }

        /// <summary>
        /// The profile's avatar: a fixed valid male description.
        /// </summary>
        public AvatarDescription Avatar
        {
            get { return m_avatar; }
        }

        public GamerPrivileges Privileges
        {
            get { return m_privileges; }
        }

        public GamerProfile GetProfile()
        {
            return m_profile;
        }
        #endregion
    }

    /// <summary>
    /// The signed-in gamers; the PlayerIndex indexer gives null for a pad with nobody signed in.
    /// </summary>
    public sealed class SignedInGamerCollection : ReadOnlyCollection<SignedInGamer>
    {
        internal SignedInGamerCollection(IList<SignedInGamer> a_gamers) : base(a_gamers)
        {
        }

        public SignedInGamer this[PlayerIndex a_index]
        {
            get
            {
                foreach (SignedInGamer l_gamer in this)
                {
                    if (l_gamer.PlayerIndex == a_index)
                    {
                        return l_gamer;
                    }
                }
                return null;
            }
        }
    }

    /// <summary>
    /// What a gamer may do.
    /// </summary>
    public sealed class GamerPrivileges
    {
        /// <summary>
        /// True: the marketplace may be opened (it buys nothing).
        /// </summary>
        public bool AllowPurchaseContent
        {
            get { return true; }
        }
    }

    /// <summary>
    /// A gamer's profile (XNA 3.1 API).
    /// </summary>
    public sealed class GamerProfile
    {
        #region Fields
        private Texture2D m_gamer_picture;
        #endregion

        #region Members
        /// <summary>
        /// A blank 64x64 white picture, made on first use on the graphics device of the game
        /// that created the GamerServicesComponent.
        /// </summary>
        public Texture2D GamerPicture
        {
            get
            {
                Game l_game = GamerServicesComponent.CurrentGame;
                if (l_game == null || l_game.GraphicsDevice == null)
                {
                    throw new InvalidOperationException("GamerPicture needs a GamerServicesComponent whose game has a graphics device.");
                }
                if (m_gamer_picture == null || m_gamer_picture.IsDisposed || m_gamer_picture.GraphicsDevice != l_game.GraphicsDevice)
                {
                    Color[] l_pixels = new Color[64 * 64];
                    for (int i = 0; i < l_pixels.Length; i++)
                    {
                        l_pixels[i] = Color.White;
                    }
                    m_gamer_picture = new Texture2D(l_game.GraphicsDevice, 64, 64);
                    m_gamer_picture.SetData(l_pixels);
                }
                return m_gamer_picture;
            }
        }
        #endregion
    }
}
