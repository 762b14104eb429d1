/*
 * Declares service interfaces for the game and the camera, and the enum of menu and in-game
 * screens.
 */
namespace AvatarRun
{
    public interface IGameService
    {
        Microsoft.Xna.Framework.Game Game { get; }
    }

    public interface ICameraService
    {
        Camera Camera { get; }
    }

    public enum Screens { Splash, MainMenu, ThemeSelect, PlayerJoin, Highscores, Buy, CantBuy, Stats, Help, Exit, Ingame, HelpOptions, ClearScores };

}
