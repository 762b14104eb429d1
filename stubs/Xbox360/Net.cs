// Stand-in for Microsoft.Xna.Framework.Net (Xbox-only XNA namespace, not in MonoGame): see README.
// No session can be created: only the members the loading screen names exist.

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// State of a network session.
    /// </summary>
    public enum NetworkSessionState
    {
        Creating = 0,
        Lobby = 1,
        Playing = 2,
        Ended = 3,
    }

    /// <summary>
    /// A network session; none is ever created here.
    /// </summary>
    public sealed class NetworkSession
    {
        #region Construction
        private NetworkSession()
        {
        }
        #endregion

        #region Members
        /// <summary>
        /// The session's state.
        /// </summary>
        public NetworkSessionState SessionState
        {
            get { return NetworkSessionState.Ended; }
        }

        /// <summary>
        /// Pumps the session: nothing to do.
        /// </summary>
        public void Update()
        {
        }
        #endregion
    }
}
