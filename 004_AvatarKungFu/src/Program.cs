using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("AvatarKungFu.Tests")]

namespace AvatarKungFu
{
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    static class Program
    {
        #region Entry point
        /// <summary>
        /// Creates the game and runs it; the using block disposes it once Run returns.
        /// </summary>
        static void Main(string[] a_args)
        {
            using (AvatarKungFu l_game = new AvatarKungFu())
            {
                l_game.Run();
            }
        }
        #endregion
    }
}
