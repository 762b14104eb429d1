/*
 * Plays the penalty game through its menus, a two-player session, a streak and a shot at the post,
 * and checks each outcome by reading the running match's private fields by reflection. Each test
 * builds a script from the fixture's frame steps (ToMainMenu, SelectMenuEntry, Tap, WaitFor) and
 * passes it to Run, which resumes it at each game update. Match wraps the game object found on the
 * GameScreen, and Kick takes one shot through that game's state machine from the shoot state to
 * the result, adding to lists the caller owns. All tests share one game, so each script starts
 * with ToMainMenu and ends on the main menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calvovio.EvFiniteStateMachine;
using Calvovio.EvGameEntity;
using Calvovio.EvHighScores;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace AvatarGames.Tests
{
    /// <summary>
    /// AvatarPenaltyKick driven through its menus, a penalty session and a streak with virtual pads.
    /// </summary>
    [Collection("Penalty")]
    public class PenaltySessionTests
    {
        PenaltyFixture m_fixture;

        public PenaltySessionTests(PenaltyFixture a_fixture)
        {
            m_fixture = a_fixture;
        }

        /// <summary>
        /// The running match: its game object and the states of its state machine.
        /// </summary>
        sealed class Match
        {
            /// <summary>
            /// Game is the object in the GameScreen's m_game field; its type is not known here, so
            /// every read goes through Field or Property.
            /// </summary>
            public object Game;
            public EvFSM Fsm;
            public EvState Shoot;
            public EvState Result;
            public EvState Podium;

            /// <summary>
            /// Build a Match only once the GameScreen is active. The three states are read once and
            /// later compared by Fsm.IsState against the machine's current state.
            /// </summary>
            public Match(PenaltyFixture a_fixture)
            {
                Game = PenaltyFixture.Field(a_fixture.FindScreen("GameScreen"), "m_game");
                Fsm = (EvFSM)PenaltyFixture.Field(Game, "m_FSM");
                Shoot = (EvState)PenaltyFixture.Field(Game, "m_shoot_state");
                Result = (EvState)PenaltyFixture.Field(Game, "m_display_result_state");
                Podium = (EvState)PenaltyFixture.Field(Game, "m_podium_state");
            }

            /// <summary>
            /// The index of the player taking the shot: 0 is the first player, 1 the second, as the
            /// session test's expected order shows.
            /// </summary>
            public int Shooter
            {
                get { return (int)PenaltyFixture.Field(Game, "m_current_shooter_index"); }
            }

            public int[] Scores
            {
                // Returns a clone of the game's array, so an assertion sees the scores as they
                // were when read.
                get { return (int[])((int[])PenaltyFixture.Field(Game, "m_scores")).Clone(); }
            }

            /// <summary>
            /// The outcome of the current shot; Kick reads it on the frame the result state is
            /// reached.
            /// </summary>
            public bool Scored
            {
                get { return (bool)PenaltyFixture.Field(Game, "m_scored"); }
            }

            public Vector3 KeeperBoxPosition
            {
                // The keeper's physics body position, as opposed to KeeperPosition, which is its
                // avatar. Kick checks that the two agree on X.
                get { return ((EvJPhysicEntity)PenaltyFixture.Field(PenaltyFixture.Field(Game, "m_goal_keeper"), "m_physic_entity")).Position; }
            }

            /// <summary>
            /// The ball's speed as each shot left the spot, in shot order.
            /// </summary>
            public List<float> ShotSpeeds = new List<float>();

            public float BallSpeed
            {
                // The length of the ball body's velocity vector; for example, a velocity of (3, 0,
                // 4) gives 5.
                get { return ((Vector3)PenaltyFixture.Property(PenaltyFixture.Property(PenaltyFixture.Property(PenaltyFixture.Field(Game, "m_soccer_ball"), "PhysicObject"), "Body"), "Velocity")).Length(); }
            }

            public Vector3 KeeperPosition
            {
                get { return ((Calvovio.EvGameEntity.EvAvatar.EvAvatar)PenaltyFixture.Property(PenaltyFixture.Field(Game, "m_goal_keeper"), "Avatar")).Position; }
            }
        }

        /// <summary>
        /// In the shoot state, a_pad aims with the left stick at a_aim (-1 .. 1) and kicks with
        /// a_kick (A strong, B normal); the keeper's pad, if any, dives on the spot with X. Returns
        /// when the result shows, then waits the 3 s the game shows it and continues with A.
        /// </summary>
        IEnumerable<object> Kick(Match a_match, PlayerIndex a_pad, float a_aim, PlayerIndex? a_keeper_pad, List<bool> a_results, Buttons a_kick = Buttons.A)
        {
            // Five frames after the shoot state begins give the game time to take input before the
            // stick moves.
            foreach (object l_frame in m_fixture.WaitUntil(() => a_match.Fsm.IsState(a_match.Shoot), "the shoot state", 20).Concat(PenaltyFixture.Frames(5)))
            {
                yield return l_frame;
            }
            // Each LeftStickX waits until the pad reads back the value, which is scaled by 32767
            // (0.75 becomes 24575). The aim is held through the kick, and then the stick returns
            // to 0 so the next shot starts centred.
            IEnumerable<object> l_steps = m_fixture.LeftStickX(a_aim, a_pad).Concat(m_fixture.Tap(a_kick, a_pad)).Concat(m_fixture.LeftStickX(0, a_pad));
            if (a_keeper_pad != null)
            {
                // The keeper's X comes only after the kick, so the keeper dives where it already
                // stands.
                l_steps = l_steps.Concat(m_fixture.Tap(Buttons.X, a_keeper_pad.Value));
            }
            foreach (object l_frame in l_steps.Concat(m_fixture.WaitUntil(() => (bool)PenaltyFixture.Field(a_match.Game, "m_ball_shooted"), "the shot", 10)))
            {
                yield return l_frame;
            }
            // The speed is read on the first frame m_ball_shooted is seen, so it is close to the
            // speed at launch.
            a_match.ShotSpeeds.Add(a_match.BallSpeed);
            foreach (object l_frame in m_fixture.WaitUntil(() => a_match.Fsm.IsState(a_match.Result), "a result", 20))
            {
                yield return l_frame;
            }
            a_results.Add(a_match.Scored);
            // The 3.1 threshold gives a margin over the 3 s the result is shown, so the final A is
            // not lost.
            foreach (object l_frame in m_fixture.WaitUntil(() => (float)PenaltyFixture.Field(a_match.Game, "m_goal_scored_time_displayed") > 3.1f, "the result shown 3 s", 10))
            {
                yield return l_frame;
            }
            // The keeper stays in the goal after a dive, and its physics box where the dive took it.
            Assert.True(a_match.KeeperPosition.Z < -10f, "keeper at " + a_match.KeeperPosition);
            // After a dive the avatar and its physics box must stay within 0.05 on X.
            Assert.True(Math.Abs(a_match.KeeperBoxPosition.X - a_match.KeeperPosition.X) < 0.05f, "keeper at " + a_match.KeeperPosition + ", its box at " + a_match.KeeperBoxPosition);
            // This A moves on to the next shot or, after the last one, to the podium.
            foreach (object l_frame in m_fixture.Tap(Buttons.A))
            {
                yield return l_frame;
            }
        }

        [Fact]
        public void PenaltySessionOfTwoPlayersIsPlayedToThePodiumWithTheScoresOfTheGoals()
        {
            m_fixture.Run(Script(), 150);

            IEnumerable<object> Script()
            {
                // Main menu -> penalty session -> B: back to the main menu, in one view again.
                IEnumerable<object> l_steps = m_fixture.ToMainMenu()
                    .Concat(m_fixture.SelectMenuEntry(0))
                    .Concat(m_fixture.Tap(Buttons.A)).Concat(m_fixture.WaitFor("PlayerSelectionScreen", 20)).Concat(PenaltyFixture.Frames(60))
                    .Concat(m_fixture.Tap(Buttons.B)).Concat(m_fixture.WaitFor("MainMenuScreen", 20));
                foreach (object l_frame in l_steps)
                {
                    yield return l_frame;
                }
                // Backing out of player selection must leave the engine in one view, not split
                // screen.
                Assert.Equal(Calvovio.EvEngine.EvSplitScreenMode.NONE, m_fixture.Engine.SplitScreenMode);

                // Penalty session again -> player 1 locks, player 2 joins and locks -> Start.
                l_steps = m_fixture.Tap(Buttons.A).Concat(m_fixture.WaitFor("PlayerSelectionScreen", 20)).Concat(PenaltyFixture.Frames(60))
                    .Concat(m_fixture.Tap(Buttons.A))
                    .Concat(m_fixture.Tap(Buttons.Start, PlayerIndex.Two)).Concat(PenaltyFixture.Frames(10)).Concat(m_fixture.Tap(Buttons.A, PlayerIndex.Two))
                    .Concat(m_fixture.Tap(Buttons.Start)).Concat(m_fixture.WaitFor("GameScreen", 30));
                foreach (object l_frame in l_steps)
                {
                    yield return l_frame;
                }
                Match l_match = new Match(m_fixture);
                List<bool> l_results = new List<bool>();
                List<int> l_shooters = new List<int>();
                // Player 1 puts every shot inside the right post with A; player 2 inside the left
                // post with B, but wide of it on the fifth. The keeper of each shot dives on the spot.
                for (int l_shot = 0; l_shot < 10; l_shot++)
                {
                    // The podium must not arrive before all ten shots have been taken.
                    Assert.False(l_match.Fsm.IsState(l_match.Podium));
                    l_shooters.Add(l_match.Shooter);
                    bool l_first = l_match.Shooter == 0;
                    // Player one aims 0.75 (right) and player two -0.75 (left). Shots alternate,
                    // so shot 9 is player two's fifth, and its -1 goes wide of the post.
                    float l_aim = l_first ? 0.75f : (l_shot == 9 ? -1f : -0.75f);
                    // The player not shooting keeps goal with the other pad. Player one kicks with
                    // A (strong) and player two with B (normal).
                    foreach (object l_frame in Kick(l_match, l_first ? PlayerIndex.One : PlayerIndex.Two, l_aim, l_first ? PlayerIndex.Two : PlayerIndex.One, l_results, l_first ? Buttons.A : Buttons.B))
                    {
                        yield return l_frame;
                    }
                }
                foreach (object l_frame in m_fixture.WaitUntil(() => l_match.Fsm.IsState(l_match.Podium), "the podium", 10))
                {
                    yield return l_frame;
                }
                // Shots alternate; the score kept is the goals the physics saw.
                Assert.Equal(new[] { 0, 1, 0, 1, 0, 1, 0, 1, 0, 1 }, l_shooters);
                Assert.Equal(new[] { true, true, true, true, true, true, true, true, true, false }, l_results);
                // Player one's five goals and player two's four out of five give 5 and 4.
                Assert.Equal(new[] { 5, 4 }, l_match.Scores);
                // A strong shot (A) leaves faster than a normal one (B).
                Assert.True(l_match.ShotSpeeds.Where((v, i) => i % 2 == 0).Min() > 1.1f * l_match.ShotSpeeds.Where((v, i) => i % 2 == 1).Max(), string.Join(", ", l_match.ShotSpeeds));

                // From the podium back to the main menu.
                foreach (object l_frame in PenaltyFixture.Frames(200).Concat(m_fixture.Tap(Buttons.A)).Concat(m_fixture.WaitFor("MainMenuScreen", 30)))
                {
                    yield return l_frame;
                }
            }
        }

        [Fact]
        public void FullGameStreakEndsAtTheFirstMissAndIsInTheHighScores()
        {
            // The finally sets trial mode back on whether Run passes or throws, so later tests on
            // the shared game see it on.
            try
            {
                m_fixture.Run(Script(), 120);
            }
            finally
            {
                Microsoft.Xna.Framework.GamerServices.Guide.SimulateTrialMode = true;
            }

            IEnumerable<object> Script()
            {
                // This runs only when Run first steps the iterator, because an iterator's body is
                // deferred. So trial mode is off for the whole script.
                Microsoft.Xna.Framework.GamerServices.Guide.SimulateTrialMode = false;
                IEnumerable<object> l_steps = m_fixture.ToMainMenu()
                    .Concat(m_fixture.SelectMenuEntry(1))
                    .Concat(m_fixture.Tap(Buttons.A)).Concat(m_fixture.WaitFor("PlayerSelectionScreen", 20)).Concat(PenaltyFixture.Frames(60))
                    .Concat(m_fixture.Tap(Buttons.A))
                    .Concat(m_fixture.Tap(Buttons.Start)).Concat(m_fixture.WaitFor("GameScreen", 30));
                foreach (object l_frame in l_steps)
                {
                    yield return l_frame;
                }
                Match l_match = new Match(m_fixture);
                // Main menu entry 1 leads to the streak game type.
                Assert.Equal("StreakPenaltyGame", l_match.Game.GetType().Name);
                // Start pauses the match, B returns to it.
                foreach (object l_frame in m_fixture.Tap(Buttons.Start).Concat(m_fixture.WaitFor("PauseScreen", 10)))
                {
                    yield return l_frame;
                }
                // While the pause screen is up, the engine's world is paused, and B must resume
                // it.
                Assert.True(m_fixture.Engine.PauseWorld);
                foreach (object l_frame in m_fixture.Tap(Buttons.B).Concat(m_fixture.WaitUntil(() => m_fixture.FindScreen("PauseScreen") == null, "the match again", 10)))
                {
                    yield return l_frame;
                }
                Assert.False(m_fixture.Engine.PauseWorld);
                List<bool> l_results = new List<bool>();
                // Two goals, then a shot wide of the right post ends the streak.
                foreach (float l_aim in new[] { 0.75f, -0.75f, 1f })
                {
                    Assert.False(l_match.Fsm.IsState(l_match.Podium));
                    // In a streak only player one shoots, and no keeper pad is passed, so no X is
                    // tapped.
                    Assert.Equal(0, l_match.Shooter);
                    foreach (object l_frame in Kick(l_match, PlayerIndex.One, l_aim, null, l_results))
                    {
                        yield return l_frame;
                    }
                }
                foreach (object l_frame in m_fixture.WaitUntil(() => l_match.Fsm.IsState(l_match.Podium), "the podium", 10).Concat(PenaltyFixture.Frames(10)))
                {
                    yield return l_frame;
                }
                Assert.Equal(new[] { true, true, false }, l_results);
                // The streak keeps only the goals before the miss: two.
                Assert.Equal(2, l_match.Scores[0]);

                // Podium -> main menu -> high scores: the streak is in the list shown.
                l_steps = PenaltyFixture.Frames(200).Concat(m_fixture.Tap(Buttons.A)).Concat(m_fixture.WaitFor("MainMenuScreen", 30))
                    .Concat(m_fixture.ToMainMenu())
                    .Concat(m_fixture.SelectMenuEntry(2))
                    .Concat(m_fixture.Tap(Buttons.A)).Concat(m_fixture.WaitFor("HighScoreScreen", 20));
                foreach (object l_frame in l_steps)
                {
                    yield return l_frame;
                }
                // Reads the array the screen shows. Its slots may be null, hence the check, and
                // each score is cast to long before it is compared with 2.
                Highscore[] l_shown = (Highscore[])PenaltyFixture.Field(m_fixture.FindScreen("HighScoreScreen"), "m_high_score");
                Assert.Contains(l_shown, s => s != null && (long)s.Score == 2);
                foreach (object l_frame in m_fixture.Tap(Buttons.A).Concat(m_fixture.ToMainMenu()))
                {
                    yield return l_frame;
                }
            }
        }

        [Fact]
        public void ShotOnThePostCallsThePostBackOnceAndIsDecided()
        {
            // These are shared by the script and by the collision callback, and are checked after
            // the shot.
            int l_post_contacts = 0;
            List<bool> l_results = new List<bool>();
            m_fixture.Run(Script(), 60);

            IEnumerable<object> Script()
            {
                IEnumerable<object> l_steps = m_fixture.ToMainMenu()
                    .Concat(m_fixture.SelectMenuEntry(0))
                    .Concat(m_fixture.Tap(Buttons.A)).Concat(m_fixture.WaitFor("PlayerSelectionScreen", 20)).Concat(PenaltyFixture.Frames(60))
                    .Concat(m_fixture.Tap(Buttons.A))
                    .Concat(m_fixture.Tap(Buttons.Start)).Concat(m_fixture.WaitFor("GameScreen", 30));
                foreach (object l_frame in l_steps)
                {
                    yield return l_frame;
                }
                Match l_match = new Match(m_fixture);
                // The right post stands on locator 2, its middle 1.22 m up.
                Vector3 l_post = m_fixture.Engine.GetLocator(2).Position + 1.22f * Vector3.UnitY;
                object l_entities = PenaltyFixture.Field(m_fixture.Engine, "m_j_physic_entities_manager");
                int l_count = (int)l_entities.GetType().GetProperty("Count").GetValue(l_entities);
                // Walks the engine's physics entities through their Count and Item by reflection.
                // Single throws unless exactly one entity lies within 0.01 of the post's middle.
                EvJPhysicEntity l_right_post = Enumerable.Range(0, l_count)
                    .Select(i => (EvJPhysicEntity)l_entities.GetType().GetProperty("Item").GetValue(l_entities, new object[] { i }))
                    .Single(e => Vector3.Distance(e.Position, l_post) < 0.01f);
                // Counts each collision reported on the post's body.
                l_right_post.AddCollisionCB((a, b) => { l_post_contacts++; return true; });

                // Aimed at the right post: the ball meets it once, then the game decides the shot.
                foreach (object l_frame in Kick(l_match, PlayerIndex.One, 0.92f, null, l_results))
                {
                    yield return l_frame;
                }
                // Exactly one contact: the ball touched the post once.
                Assert.Equal(1, l_post_contacts);
                // The shot was decided once, with one result.
                Assert.Single(l_results);
                // Start pauses the match, DPadDown moves to the next pause entry, and A confirms
                // it; the test then expects the main menu.
                foreach (object l_frame in m_fixture.Tap(Buttons.Start).Concat(m_fixture.WaitFor("PauseScreen", 10))
                    .Concat(m_fixture.Tap(Buttons.DPadDown)).Concat(PenaltyFixture.Frames(30))
                    .Concat(m_fixture.Tap(Buttons.A)).Concat(m_fixture.WaitFor("MainMenuScreen", 30)))
                {
                    yield return l_frame;
                }
            }
        }
    }
}
