using Microsoft.Xna.Framework.GamerServices;

namespace AvatarJump
{
    /// <summary>
    /// The main class.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        private static void Main(string[] args)
        {
            // The using block disposes the game once Run returns.
            using (AvatarJump game = new AvatarJump())
            {
                game.Run();
            }
        }
    }
}
