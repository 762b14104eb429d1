#region Using Statements
#endregion

namespace AvatarPenaltyKick
{
#if WINDOWS || XBOX
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            using (AvatarPenaltyKick game = new AvatarPenaltyKick())
            {
                game.Run();
            }
        }
    }
#endif
}
