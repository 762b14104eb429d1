using Calvovio;

namespace AvatarBowling
{
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            // The using block disposes the game once Run returns.
            using (AvatarBowling engine = new AvatarBowling())
            {
                engine.Run();
            }
        }
    }
}
