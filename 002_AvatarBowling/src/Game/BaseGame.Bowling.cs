/*
 * Nested helper types for the bowling game. A pin pairs its physics body with several pieces of
 * state: a knocked-down flag, a one-shot impact-sound flag, its rest spot and an impact particle
 * emitter. The pin also serves as a 3D sound source. A scoreboard holds one player's ten frames
 * and the tenth frame's bonus throw. In every count field, int.MinValue marks a throw not yet
 * made.
 */
#region Using Statements
using Calvovio.EvGameEntity;

using Calvovio.EvInput;
using Calvovio.EvUnitTest;
using Calvovio.EvGraphics;
using Calvovio.EvSound;

using Calvovio.EvFiniteStateMachine;
using Calvovio.EvHelpers;
using Calvovio.EvGraphics.EvParticles;

using Henge3D;
using Henge3D.Physics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Calvovio.EvGameEntity.EvAvatar;
using Microsoft.Xna.Framework.GamerServices;
using ZoomEngine.Animation;

using AvatarBowling.GameScreens;
using Calvovio.EvCameras;
#endregion

namespace AvatarBowling.Game
{
    public partial class BaseGame : DrawableGameComponent, IEvFSMObject
    {
        /// <summary>
        /// Sound emitter that reports the pin's rest spot, not its moving body, with fixed
        /// orientation and zero velocity, so impact cues sound from the rack position.
        /// </summary>
        class BowlingPin : Calvovio.EvSound.EvIAudioEmitter
        {
            public EvHPhysicEntity m_physic_entity;
            /// <summary>
            /// Set when the pin is judged down and kept until a rack reset, so out counts add up
            /// across a frame's throws.
            /// </summary>
            public bool m_is_out = false;
            public bool m_has_play_ball_collision_sound = false;
            public Vector3 m_default_pos;
            public EvParticlesEmitter m_shock_fx_emitter;
            #region EvIAudioEmitter Members

            Vector3 EvIAudioEmitter.Position
            {
                get { return m_default_pos; }
            }

            Vector3 EvIAudioEmitter.Forward
            {
                get { return Vector3.Forward; }
            }

            Vector3 EvIAudioEmitter.Up
            {
                get { return Vector3.Up; }
            }

            Vector3 EvIAudioEmitter.Velocity
            {
                get { return Vector3.Zero; }
            }

            #endregion
        }


        class BowlingScoreBoard
        {
            public class BowlingScoreBoardFrame
            {
                public int m_first_throw_pins_out_count = int.MinValue;
                public int m_second_throw_pins_out_count = int.MinValue;
                public int m_current_frame_score = int.MinValue;

                public bool IsStrike
                {
                    // BOWLING_POSITION_ITERATION is 10, so a strike means all ten pins on the
                    // first throw.
                    get { return m_first_throw_pins_out_count == BOWLING_POSITION_ITERATION; }
                }

                public bool IsSpare
                {
                    // An unset second count (int.MinValue) pulls the sum far below 10, so a frame
                    // cannot read as a spare before its second throw is recorded.
                    get { return !IsStrike && m_first_throw_pins_out_count + m_second_throw_pins_out_count == BOWLING_POSITION_ITERATION; }
                }
            }
            /// <summary>
            /// Ten slots, each left null until a throw in that frame is recorded.
            /// </summary>
            public BowlingScoreBoardFrame[] m_frames_array = new BowlingScoreBoardFrame[BOWLING_POSITION_ITERATION];
            public int m_total_score = 0;
            public int m_extra_throw = int.MinValue;
        }

    }
}
