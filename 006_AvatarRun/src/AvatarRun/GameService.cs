using Microsoft.Xna.Framework;

namespace AvatarRun
{
    // Create our own simple game service to pass to our content pipeline reader
    // so that it can get at the GraphicsDevice
    public class GameService : IGameService
    {
        /// <summary>
        /// Kept so the content reader can reach the running Game and through it the GraphicsDevice.
        /// </summary>
        Game game;

        public GameService(Game g)
        {
            game = g;
        }

        public Game Game
        {
            get
            {
                return game;
            }
        }

        /// <summary>
        /// Lets a GameService be passed wherever a Game is expected; a null service would throw
        /// here.
        /// </summary>
        public static implicit operator Game(GameService gs)
        {
            return gs.Game;
        }

    }
}
