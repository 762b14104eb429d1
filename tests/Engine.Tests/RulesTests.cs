using Calvovio.EvFiniteStateMachine;
using Calvovio.EvHelpers;
using Microsoft.Xna.Framework;
using Xunit;

namespace AvatarGames.Tests
{
    /// <summary>
    /// Engine rules that hold without a game: the state machine's order of hooks and the random
    /// draws' bounds.
    /// </summary>
    public class RulesTests
    {
        [Fact]
        public void AStateChangeTakesEffectAtTheNextUpdateEndingTheOldStateBeforeTheNewOneBegins()
        {
            string l_log = "";
            EvFSM l_fsm = new EvFSM();
            EvStateTemplate<EvFSM> l_walk = new EvStateTemplate<EvFSM>();
            l_walk.Set(l_fsm, () => l_log += "walk begin;", (GameTime a) => l_log += "walk;", () => l_log += "walk end;");
            EvStateTemplate<EvFSM> l_run = new EvStateTemplate<EvFSM>();
            l_run.Set(l_fsm, () => l_log += "run begin;", (GameTime a) => l_log += "run;", () => l_log += "run end;");

            l_fsm.GoToState(l_walk);
            // GoToState only queues the change, so no state is current until the next Update.
            Assert.False(l_fsm.IsState(l_walk));
            // The first Update both begins walk and runs its update, as "walk begin;walk;" in the
            // log shows.
            l_fsm.Update(new GameTime());
            l_fsm.Update(new GameTime());
            l_fsm.GoToState(l_run);
            // A single Update ends walk, begins run and runs run's update, in that order.
            l_fsm.Update(new GameTime());

            Assert.True(l_fsm.IsState(l_run));
            Assert.Equal("walk begin;walk;walk;walk end;run begin;run;", l_log);
        }

        [Fact]
        public void RandomDrawsStayWithinTheirBoundsTheUpperOneExcluded()
        {
            bool l_low_seen = false;
            for (int i = 0; i < 2000; i++)
            {
                // The upper bound is excluded, so (3, 6) gives 3, 4 or 5.
                int l_int = EvRandom.GetRandomInt(3, 6);
                Assert.InRange(l_int, 3, 5);
                l_low_seen |= l_int == 3;
                Assert.InRange(EvRandom.GetRandomInt(4), 0, 3);
                Assert.InRange(EvRandom.GetRandomByte(2), 0, 1);
                Assert.InRange(EvRandom.GetRandomByte(10, 12), 10, 11);
                // The float draw is checked inclusively at both ends.
                Assert.InRange(EvRandom.GetRandomFloat(0.8f, 1.2f), 0.8f, 1.2f);
            }
            // Seeing 3 guards against a range shifted up by one. With three values, missing 3 in
            // 2000 draws has chance (2/3)^2000.
            Assert.True(l_low_seen);
        }
    }
}
