using Calvovio;
using Calvovio.EvUnitTest;
using Xunit;

namespace AvatarGames.Tests
{
    /// <summary>
    /// The engine's own EvTestGame with an EvEngine, run once for the collection (GameFixture),
    /// with a test menu waiting behind the splash.
    /// </summary>
    public sealed class EngineFixture : GameFixture<EvTestGame>
    {
        #region Fields
        public EvEngine Engine;
        public TestRouletteMenu Menu;
        #endregion

        #region Members
        public EngineFixture() : base("EngineTests")
        {
        }

        protected override void RunGame()
        {
            EvTestGame.Start("Engine test",
                () =>
                {
                    Engine = new EvEngine(EvTestGame.TestGame);
                    Menu = new TestRouletteMenu(Engine);
                    Engine.AddPendingScreen(Menu);
                    Attach(EvTestGame.TestGame);
                },
                null,
                null,
                null);
        }
        #endregion
    }

    [CollectionDefinition("Engine")]
    public class EngineCollection : ICollectionFixture<EngineFixture>
    {
    }
}
