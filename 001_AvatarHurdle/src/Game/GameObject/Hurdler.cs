/*
 * A track runner that can jump hurdles: a human jumps with the Y or X button while running, and an
 * AI runner may jump in the 1.75 units before each of its own hurdles. The m_is_jumping flag
 * blocks a second jump, picks the animation and speed penalty in PlayHitHurdle, and doubles the
 * vertical lift of the collision sphere. The end-of-jump and end-of-fall animation callbacks clear
 * the flag, and so does Restart. The collision sphere follows the lower back bone relative to the
 * bone's height at construction.
 */
using AvatarHurdle.GameScreen;
using Calvovio;
using Calvovio.EvGameEntity.EvAvatar;
using Calvovio.EvHelpers;
using Calvovio.EvInput;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
namespace AvatarHurdle.Game.GameObject
{
    /// <summary>
    /// Represents an avatar that runs on the track
    /// </summary>
    class Hurdler : PlayerRunner
    {
        private const float HURDLER_RADIUS = 0.25f;
        /// <summary>
        /// A hurdle hit on the ground keeps 80% of the speed, so 10 becomes 8; a hit while jumping
        /// keeps 90%, giving 9.
        /// </summary>
        private const float HURDLE_HIT_FACTOR = 0.8f;
        private const float HURDLE_HIT_WHILE_JUMPING_FACTOR = 0.9f;
        private const float DELTA_JUMP = 1.75f;

        private BoundingSphere m_bounding_sphere;
        /// <summary>
        /// Offset of the lower back bone from the avatar origin at construction, with X and Z
        /// zeroed so only the rest height is kept.
        /// </summary>
        private Vector3 m_default_bone_pos;
        private bool m_is_jumping;

        private readonly Vector3 HURDLER_CENTER = new Vector3(0, 0.6f, 0);

        public BoundingSphere BoundingSphere
        {
            get { return m_bounding_sphere; }
        }

        public BoundingSphere LowerBackWorldBoundingSphere
        {
            get
            {

                Matrix transform = Matrix.CreateTranslation(m_avatar.GetBonePosition(AvatarBone.BackLower));
                return m_bounding_sphere.Transform(transform);
            }
        }

        /// <summary>
        /// Subtracting the rest offset keeps the bone's X and Z position but only its rise above
        /// rest height in Y. The sphere therefore sits 0.6 above the point under the bone, plus
        /// that rise.
        /// </summary>
        public BoundingSphere CollisionBoundingSphere
        {
            get
            {
                if (m_is_jumping)
                {//Makes the collision sphere taller when the Hurdler is jumping
                    Matrix transform = Matrix.CreateTranslation((m_avatar.GetBonePosition(AvatarBone.BackLower) - m_default_bone_pos));
                    // M42 is the Y translation; doubling it turns a bone rise of 0.3 into a lift
                    // of 0.6 during a jump.
                    transform.M42 *= 2f;
                    return m_bounding_sphere.Transform(transform);
                }
                else
                {
                    Matrix transform = Matrix.CreateTranslation((m_avatar.GetBonePosition(AvatarBone.BackLower) - m_default_bone_pos));
                    return m_bounding_sphere.Transform(transform);
                }
            }
        }

        public Hurdler(EvEngine a_engine, Dash100Event a_event,
            EvSharedStruct.EvStartingBlockSettings.EvStartingEntityBlockID a_ID, EvAvatar a_avatar, bool a_is_human, string a_nick_name,
            PlayerSelectionScreen.PlayerCountry a_country, EventType a_event_type)
            : base(a_engine, a_event, a_ID, a_avatar, a_is_human, a_nick_name, a_country, a_event_type)
        {
            m_bounding_sphere = new BoundingSphere(HURDLER_CENTER, HURDLER_RADIUS);

            // Taken from the pose the avatar has when the Hurdler is built.
            m_default_bone_pos = m_avatar.GetBonePosition(AvatarBone.BackLower) - m_avatar.Position;
            m_default_bone_pos.X = m_default_bone_pos.Z = 0;
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }

        [System.Diagnostics.Conditional("DEBUG")]
        private void DrawDebug()
        {
            BoundingSphere sphere = CollisionBoundingSphere;
        }

        /// <summary>
        /// End of falling animation callback : Plays run animation
        /// </summary>
        public void EndOfFailCB()
        {
            //Plays anims
            Avatar.PlayAnimation(Dash100mRunner.ANIMATIONS_NAME[0], true);
            m_is_jumping = false;
        }

        public void EndOfJumpCB()
        {
            Avatar.PlayAnimation(Dash100mRunner.ANIMATIONS_NAME[0], true);
            m_is_jumping = false;
        }

        private void Jump()
        {
            if (!m_is_jumping)
            {
                m_is_jumping = true;
                m_avatar.PlayAnimation(Dash100mRunner.ANIMATIONS_NAME[13], false, 0.05f);
                // The callback clears the jump flag; Restart clears it too, since the start
                // animation replaces a jump cut short.
                Avatar.SetNextAnimationCallback(EndOfJumpCB);
            }
        }

        /// <summary>
        /// Restarts the runner, no longer jumping
        /// </summary>
        internal override void Restart()
        {
            // The flag is cleared before the base restart, so the runner can jump again.
            m_is_jumping = false;
            base.Restart();
        }

        /// <summary>
        /// Plays fail animation
        /// </summary>
        public void PlayHitHurdle()
        {
            if (!m_is_jumping)
            {
                Avatar.PlayAnimation(Dash100mRunner.ANIMATIONS_NAME[12], false, 0.05f);
                AvatarSpeed *= HURDLE_HIT_FACTOR;
            }
            else
            {
                Avatar.PlayAnimation(Dash100mRunner.ANIMATIONS_NAME[14], false, 0.05f);
                AvatarSpeed *= HURDLE_HIT_WHILE_JUMPING_FACTOR;
            }
            // When either hit animation ends, the runner goes back to the looping run animation
            // and the jump flag is cleared.
            Avatar.SetNextAnimationCallback(EndOfFailCB);
        }

        /// <summary>
        /// Updates the player states.
        /// If it is a human, also checks the input.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // The input and AI jump checks are skipped during a jump.
            if (!m_is_jumping)
            {
                if (m_is_human)
                {
                    UpdatePlayerJumpButton();
                }
                else
                {
                    UpdateAIJump();
                }
            }

            base.Update(gameTime);
        }

        private void UpdatePlayerJumpButton()
        {
            if (EvGamePadsManager.GetGamePad(m_player_index).YJustPressed || EvGamePadsManager.GetGamePad(m_player_index).XJustPressed)
            {
                // A press counts only while the runner is running.
                if (IsRunning)
                    Jump();
            }
        }

        /// <summary>
        /// Randomly makes the AI jump just before they reach a hurdle.
        /// </summary>
        private void UpdateAIJump()
        {
            if (m_event != null && !m_is_jumping && m_is_running)
            {
                // Each runner owns a block of ten hurdle indices; player index 2 checks hurdles 20
                // to 29.
                for (int i = ((int)m_player_index) * 10; i < ((int)m_player_index) * 10 + 10; i++)
                {
                    float hurdle_pos = m_event.GetHurdleParametricPosition(i);
                    // The window ends at the hurdle: a hurdle at 50 is checked for distances
                    // between 48.25 and 50.
                    if (m_distance_run > hurdle_pos - DELTA_JUMP && m_distance_run < hurdle_pos )
                    {
                        // The random draw is repeated on every update inside the window until it
                        // yields a jump.
                        if (EvRandom.GetRandomInt(2) != 0)
                            Jump();
                    }
                }
            }
        }
    }
}
