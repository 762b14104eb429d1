using System;
using System.Collections.Generic;
using System.Linq;
using Calvovio.EvGameEntity;
using Microsoft.Xna.Framework;
using Xunit;

namespace AvatarGames.Tests
{
    /// <summary>
    /// A real match played with the virtual pad: the ball rolls, the physics knocks pins down,
    /// the game counts them into its scoreboard; a harder throw reaches the pins faster; a pin
    /// leaning on the pit's side wall comes to rest, so the throw ends.
    /// </summary>
    [Collection("Bowling")]
    public class MatchTests
    {
        BowlingFixture m_fixture;

        public MatchTests(BowlingFixture a_fixture)
        {
            m_fixture = a_fixture;
        }

        [Fact]
        public void AThrowKnocksPinsDownThatTheScoreboardCounts()
        {
            int l_recorded = 0;
            int l_fallen = 0;
            int l_counted = 0;
            float l_roll = float.MaxValue;
            List<float> l_hard = new List<float>();
            List<float> l_soft = new List<float>();
            m_fixture.Run(Script(), 180);
            Assert.True(l_fallen > 1, "no pin was moved off its spot by the ball");
            Assert.Equal(l_counted, l_recorded);
            Assert.True(l_recorded > 0, "no pin counted");
            Assert.True(l_roll < 20f, "the first throw ended after " + l_roll + " s of game time");
            // The first throw is released at once, the second after the stick is held down 2.5 s.
            Assert.True(l_hard.Average() > 1.4f * l_soft.Average(), "the ball reaches the pins at " + l_hard.Average() + " m/s after a hard throw, " + l_soft.Average() + " after a soft one");

            IEnumerable<object> Script()
            {
                foreach (object l_frame in m_fixture.EnsureMatch())
                {
                    yield return l_frame;
                }
                // One pin at rest in the pit, its foot on the floor and its head against the right side wall.
                EvHPhysicEntity l_leaning = (EvHPhysicEntity)BowlingFixture.Field(((Array)BowlingFixture.Field(m_fixture.Match, "m_pin_array")).GetValue(1), "m_physic_entity");
                l_leaning.PhysicThing.SetWorld(new Vector3(-0.72f, -0.585f, -15.47f), Quaternion.CreateFromAxisAngle(Vector3.UnitZ, MathHelper.ToRadians(-57)));
                l_leaning.PhysicThing.IsActive = true;
                foreach (object l_frame in m_fixture.Throw(0))
                {
                    Watch(l_hard);
                    yield return l_frame;
                }
                object l_match = m_fixture.Match;
                l_roll = (float)BowlingFixture.Field(l_match, "m_throw_animation_elapsed_time");
                foreach (object l_pin in (Array)BowlingFixture.Field(l_match, "m_pin_array"))
                {
                    object l_entity = BowlingFixture.Field(l_pin, "m_physic_entity");
                    Vector3 l_position = (Vector3)BowlingFixture.Property(l_entity, "Position");
                    Vector3 l_spot = (Vector3)BowlingFixture.Field(l_pin, "m_default_pos");
                    if (Vector3.Distance(l_position, l_spot) > 0.15f)
                    {
                        l_fallen++;
                    }
                    if ((bool)BowlingFixture.Field(l_pin, "m_is_out"))
                    {
                        l_counted++;
                    }
                }
                Array l_boards = (Array)BowlingFixture.Field(l_match, "m_score_board");
                Array l_frames = (Array)BowlingFixture.Field(l_boards.GetValue(0), "m_frames_array");
                l_recorded = (int)BowlingFixture.Field(l_frames.GetValue(0), "m_first_throw_pins_out_count");
                foreach (object l_frame in m_fixture.Continue()
                    .Concat(BowlingFixture.Until(() => m_fixture.IsState("m_state_move_player"), 20, "the next throw"))
                    .Concat(m_fixture.Throw(0, 150)))
                {
                    Watch(l_soft);
                    yield return l_frame;
                }
            }

            // The ball's speed on each frame of its last two metres before the head pin (z = -13).
            void Watch(List<float> a_speeds)
            {
                EvHPhysicEntity l_ball = m_fixture.Match == null ? null : (EvHPhysicEntity)BowlingFixture.Field(m_fixture.Match, "m_ball");
                if (l_ball != null && l_ball.Position.Z < -10.5f && l_ball.Position.Z > -12.5f)
                {
                    a_speeds.Add(l_ball.PhysicThing.LinearVelocity.Length());
                }
            }
        }
    }
}
