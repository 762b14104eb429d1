/*
 * Checks the game's bowling scoring against hand-worked totals without bowling. Each case builds a
 * scoreboard by reflection from a flat list of rolls, swaps it into a running match's board array,
 * calls the match's DisplayScore and reads back the total found on that board. A throw that never
 * happened, the second one after a strike in frames one to nine, is stored as int.MinValue. A
 * separate test checks the strike and spare flags of single frames built the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xunit;

namespace AvatarGames.Tests
{
    /// <summary>
    /// The frame scoring rules, in one place: a BowlingScoreBoard filled as the match records
    /// throws (pins of each throw; in the tenth frame the extra throw apart), totalled by the
    /// match's own scoreboard display (BaseGame.DisplayScore) in a running match.
    /// </summary>
    [Collection("Bowling")]
    public class ScoringRulesTests
    {
        BowlingFixture m_fixture;

        public ScoringRulesTests(BowlingFixture a_fixture)
        {
            m_fixture = a_fixture;
        }

        /// <summary>
        /// Each row is a case name for the failure message, the rolls in order with any tenth-frame
        /// bonus included, and the expected total.
        /// </summary>
        public static IEnumerable<object[]> Games()
        {
            // rolls of a whole game, expected total
            yield return new object[] { "gutter game", Repeat(20, 0), 0 };
            // Repeat cycles 9, 0 to twenty rolls: ten open frames of 9 make 90.
            yield return new object[] { "open frames", Repeat(20, 9, 0), 90 };
            // Frame one is 7 + 3 plus the next roll 4 = 14, frame two is 4 + 2 = 6, so the total
            // is 20.
            yield return new object[] { "a spare counts the next roll", new[] { 7, 3, 4, 2 }.Concat(Repeat(16, 0)).ToArray(), 20 };
            yield return new object[] { "a strike counts the next two rolls", new[] { 10, 3, 4 }.Concat(Repeat(16, 0)).ToArray(), 24 };
            // 10 + 10 + 4 = 24, then 10 + 4 + 2 = 16, then 6: 46.
            yield return new object[] { "two strikes in a row", new[] { 10, 10, 4, 2 }.Concat(Repeat(14, 0)).ToArray(), 46 };
            yield return new object[] { "a spare in the tenth frame earns one extra roll", Repeat(18, 0).Concat(new[] { 6, 4, 7 }).ToArray(), 17 };
            yield return new object[] { "a strike in the tenth frame earns two", Repeat(18, 0).Concat(new[] { 10, 3, 5 }).ToArray(), 18 };
            yield return new object[] { "an open tenth frame ends the game", Repeat(18, 1).Concat(new[] { 3, 4 }).ToArray(), 25 };
            // Frame nine is 10 + 10 + 10 = 30 and the tenth is 10 + 10 + 10 = 30, giving 60; Board
            // puts the last roll into the extra throw.
            yield return new object[] { "a strike in the ninth frame counts the tenth's first two rolls", Repeat(16, 0).Concat(new[] { 10, 10, 10, 10 }).ToArray(), 60 };
            // Twelve strikes: nine one-roll frames, two rolls in the tenth and the twelfth as the
            // extra throw, at 30 a frame.
            yield return new object[] { "a perfect game", Repeat(12, 10), 300 };
            // Ten spares of 5 + 5, each plus the next 5, give 15 × 10 = 150; the 21st roll is the
            // extra throw.
            yield return new object[] { "all spares of 5", Repeat(21, 5), 150 };
        }

        [Theory]
        [MemberData(nameof(Games))]
        public void Total(string a_case, int[] a_rolls, int a_total)
        {
            // Left at int.MinValue if the script never reaches the read, so the failure message
            // shows that value.
            int l_total = int.MinValue;
            m_fixture.Run(Script(), 120);
            Assert.True(a_total == l_total, a_case + ": " + l_total + " instead of " + a_total);

            IEnumerable<object> Script()
            {
                foreach (object l_frame in m_fixture.EnsureMatch())
                {
                    yield return l_frame;
                }
                object l_match = m_fixture.Match;
                Array l_boards = (Array)BowlingFixture.Field(l_match, "m_score_board");
                // The match's own fourth board is kept and put back in the finally, so the shared
                // running match is left as it was even when the call throws.
                object l_kept = l_boards.GetValue(3);
                try
                {
                    object l_board = Board(l_match.GetType(), a_rolls);
                    l_boards.SetValue(l_board, 3);
                    // The total is not computed here; it is read from the built board after this
                    // call.
                    BowlingFixture.Call(l_match, "DisplayScore");
                    l_total = (int)BowlingFixture.Field(l_board, "m_total_score");
                }
                finally
                {
                    l_boards.SetValue(l_kept, 3);
                }
            }
        }

        [Fact]
        public void StrikeAndSpareAreTheFramesOfTenPins()
        {
            Type l_frame_type = typeof(AvatarBowling.Game.BaseGame).GetNestedType("BowlingScoreBoard", BindingFlags.NonPublic).GetNestedType("BowlingScoreBoardFrame");
            // A strike needs only its first throw; the second stays at the not-thrown marker.
            Assert.True(IsStrike(Frame(l_frame_type, 10, int.MinValue)));
            // Ten pins on the first throw is a strike, not a spare, even with a 0 after it.
            Assert.False(IsSpare(Frame(l_frame_type, 10, 0)));
            // 0 then 10 counts as a spare, since all ten pins fall on the frame's second throw.
            Assert.True(IsSpare(Frame(l_frame_type, 0, 10)));
            Assert.True(IsSpare(Frame(l_frame_type, 3, 7)));
            Assert.False(IsSpare(Frame(l_frame_type, 3, 6)));
            // A frame with no second throw is not a spare.
            Assert.False(IsSpare(Frame(l_frame_type, 3, int.MinValue)));

            bool IsStrike(object a_frame) => (bool)BowlingFixture.Property(a_frame, "IsStrike");
            bool IsSpare(object a_frame) => (bool)BowlingFixture.Property(a_frame, "IsSpare");
        }

        /// <summary>
        /// A scoreboard holding a_rolls as StateDisplayScoreBegin records them.
        /// </summary>
        static object Board(Type a_match_type, int[] a_rolls)
        {
            // Both are non-public nested types found by name; Activator's true argument allows
            // their non-public constructors.
            Type l_board_type = a_match_type.GetNestedType("BowlingScoreBoard", BindingFlags.NonPublic);
            Type l_frame_type = l_board_type.GetNestedType("BowlingScoreBoardFrame");
            object l_board = Activator.CreateInstance(l_board_type, true);
            Array l_frames = (Array)BowlingFixture.Field(l_board, "m_frames_array");
            int l_roll = 0;
            for (int l_index = 0; l_index < 10; l_index++)
            {
                // l_roll walks through a_rolls; a list too short for ten frames throws
                // IndexOutOfRangeException here or below.
                int l_first = a_rolls[l_roll++];
                int l_second = int.MinValue;
                // Frames one to nine end after a strike, but the tenth always takes a second roll:
                // 10, 3 there is stored as first 10, second 3.
                if (l_first != 10 || l_index == 9)
                {
                    l_second = a_rolls[l_roll++];
                }
                l_frames.SetValue(Frame(l_frame_type, l_first, l_second), l_index);
            }
            // One roll left after ten frames is the tenth frame's bonus throw, stored apart; any
            // rolls after it are ignored.
            if (l_roll < a_rolls.Length)
            {
                BowlingFixture.SetField(l_board, "m_extra_throw", a_rolls[l_roll]);
            }
            return l_board;
        }

        static object Frame(Type a_frame_type, int a_first, int a_second)
        {
            object l_frame = Activator.CreateInstance(a_frame_type, true);
            BowlingFixture.SetField(l_frame, "m_first_throw_pins_out_count", a_first);
            BowlingFixture.SetField(l_frame, "m_second_throw_pins_out_count", a_second);
            return l_frame;
        }

        /// <summary>
        /// Repeats the pattern until at least a_count rolls exist, then cuts: Repeat(5, 9, 0)
        /// builds 9, 0, 9, 0, 9, 0 and returns 9, 0, 9, 0, 9.
        /// </summary>
        static int[] Repeat(int a_count, params int[] a_rolls)
        {
            List<int> l_rolls = new List<int>();
            while (l_rolls.Count < a_count)
            {
                l_rolls.AddRange(a_rolls);
            }
            return l_rolls.Take(a_count).ToArray();
        }
    }
}
