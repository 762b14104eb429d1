using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Calvovio.EvFiniteStateMachine;
using Xunit;

namespace AvatarGames.Tests
{
    /// <summary>
    /// The session rule (5 + 5 shots, then sudden-death pairs until the scores differ after an even
    /// count) and the streak rule (goals go on, the first miss ends), through the game classes'
    /// own result handling: each shot does what the game does when a ball is checked (the shot
    /// count, the shooter's goal), then the game picks the next state and hands the ball over.
    /// </summary>
    [Collection("Penalty")]
    public class RulesTests
    {
        PenaltyFixture m_fixture;

        public RulesTests(PenaltyFixture a_fixture)
        {
            m_fixture = a_fixture;
        }

        /// <summary>
        /// A game of the class named a_class_name with only its rule state: the state machine,
        /// its states, the scores and the live engine.
        /// </summary>
        object NewGame(string a_class_name)
        {
            Type l_type = typeof(AvatarPenaltyKick.AvatarPenaltyKick).Assembly.GetTypes().Single(t => t.Name == a_class_name);
            Type l_base = l_type.Assembly.GetTypes().Single(t => t.Name == "PenaltyKickGame");
            object l_game = RuntimeHelpers.GetUninitializedObject(l_type);
            // A component's finalizer unloads its content, which this bare game never loaded.
            GC.SuppressFinalize(l_game);
            PenaltyFixture.SetField(l_game, "m_FSM", Activator.CreateInstance(typeof(EvFSMTemplate<>).MakeGenericType(l_base), l_game));
            foreach (string l_state in new[] { "m_shoot_state", "m_display_result_state", "m_podium_state" })
            {
                PenaltyFixture.SetField(l_game, l_state, Activator.CreateInstance(typeof(EvStateTemplate<>).MakeGenericType(l_base)));
            }
            PenaltyFixture.SetField(l_game, "m_scores", new int[2]);
            Type l_shot_state = l_base.GetField("m_extra_shots_state", BindingFlags.Instance | BindingFlags.NonPublic).FieldType.GetElementType();
            PenaltyFixture.SetField(l_game, "m_extra_shots_state", Array.CreateInstance(l_shot_state, 2));
            PenaltyFixture.SetField(l_game, "m_engine", m_fixture.Engine);
            return l_game;
        }

        /// <summary>
        /// Plays a_goals (one entry per shot, in order) and returns, per shot, who shot and
        /// whether the game then went to the podium.
        /// </summary>
        List<Tuple<int, bool>> Play(object a_game, bool[] a_goals)
        {
            List<Tuple<int, bool>> l_turns = new List<Tuple<int, bool>>();
            m_fixture.Run(m_fixture.ToMainMenu().Concat(Script()), 60);
            return l_turns;

            // The podium's fade needs the engine's resources, loaded once the main menu shows.
            IEnumerable<object> Script()
            {
                foreach (bool l_goal in a_goals)
                {
                    int l_shooter = (int)PenaltyFixture.Field(a_game, "m_current_shooter_index");
                    PenaltyFixture.SetField(a_game, "m_shots_count", (int)PenaltyFixture.Field(a_game, "m_shots_count") + 1);
                    if (l_goal)
                    {
                        ((int[])PenaltyFixture.Field(a_game, "m_scores"))[l_shooter]++;
                    }
                    PenaltyFixture.SetField(a_game, "m_scored", l_goal);
                    PenaltyFixture.SetField(a_game, "m_missed", !l_goal);
                    Invoke(a_game, "SetNextState");
                    EvState l_next = (EvState)PenaltyFixture.Field(PenaltyFixture.Field(a_game, "m_FSM"), "m_newState");
                    Invoke(a_game, "DisplayResultStateEnd");
                    l_turns.Add(Tuple.Create(l_shooter, l_next == PenaltyFixture.Field(a_game, "m_podium_state")));
                    Assert.True(l_next == PenaltyFixture.Field(a_game, "m_podium_state") || l_next == PenaltyFixture.Field(a_game, "m_shoot_state"));
                }
                yield break;
            }
        }

        static void Invoke(object a_game, string a_method)
        {
            a_game.GetType().GetMethod(a_method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(a_game, null);
        }

        static bool[] Shots(string a_shots)
        {
            return a_shots.Select(c => c == 'G').ToArray();
        }

        [Theory]
        // A decided session still plays its 10 regular shots.
        [InlineData("GMGMGMGMGM", 10, 5, 0)]
        [InlineData("MGMGMGMGGG", 10, 1, 5)]
        // 5:5 after 10: sudden-death pairs until a pair ends with different scores.
        [InlineData("GGGGGGGGGG" + "GM", 12, 6, 5)]
        [InlineData("GGGGGGGGGG" + "GG" + "MM" + "MG", 16, 6, 7)]
        // 4:4 after 10: a goal by the first shooter of a pair does not end it before the pair is complete.
        [InlineData("GGGGMMGGGG" + "GM", 12, 5, 4)]
        public void SessionEndsAfterTenShotsOrTheFirstUnevenSuddenDeathPair(string a_shots, int a_podium_after, int a_first, int a_second)
        {
            object l_game = NewGame("PenaltyKickGame");
            List<Tuple<int, bool>> l_turns = Play(l_game, Shots(a_shots));

            // Shooters alternate 0, 1, 0, ...; only the last shot leads to the podium.
            Assert.Equal(Enumerable.Range(0, a_shots.Length).Select(i => i % 2), l_turns.Select(t => t.Item1));
            Assert.Equal(Enumerable.Range(1, a_shots.Length).Select(i => i == a_podium_after), l_turns.Select(t => t.Item2));
            Assert.Equal(new[] { a_first, a_second }, (int[])PenaltyFixture.Field(l_game, "m_scores"));
        }

        [Fact]
        public void StreakGoesOnWhileTheShooterScoresAndEndsAtTheFirstMiss()
        {
            object l_game = NewGame("StreakPenaltyGame");
            List<Tuple<int, bool>> l_turns = Play(l_game, Shots("GGGGM"));

            // The same shooter every time; only the miss leads to the podium; the score is the goal count.
            Assert.All(l_turns, t => Assert.Equal(0, t.Item1));
            Assert.Equal(new[] { false, false, false, false, true }, l_turns.Select(t => t.Item2));
            Assert.Equal(4, ((int[])PenaltyFixture.Field(l_game, "m_scores"))[0]);
        }
    }
}
