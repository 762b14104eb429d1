/*
 * Runs one penalty taker's turn. SetPlayer binds an avatar and resets the turn, and Update is then
 * called every frame. A human starts the kick by pressing A or B; a computer player starts it when
 * a countdown runs out. When the kick starts, its power and aim are fixed and the kick animation
 * plays. After a further delay, ShootInBall builds the ball velocity and passes it to the game,
 * and a callback switches to the after-shot animation once the kick animation ends.
 */
using Calvovio;
using Calvovio.EvGameEntity.EvAvatar;
using Calvovio.EvInput;
using Microsoft.Xna.Framework;
using AvatarPenaltyKick.Game;
using Calvovio.EvHelpers;


namespace AvatarPenaltyKick.Entity
{
    class PenaltyShooter
    {
        const float HORIZONTAL_SHOOT_FACTOR = 10;
        const float VERTICAL_SHOOT_FACTOR = 5;
        const float Z_SHOOT_VELOCITY = -27;

        const float DEFAULT_Y_VELOCITY = 5;

        /// <summary>
        /// A strong shot leaves in the same direction as a normal one, this many times faster.
        /// </summary>
        const float STRONG_SHOOT_FACTOR = 1.2f;

        /// <summary>
        /// Seconds a computer-controlled shooter waits after SetPlayer; a human is not bound by
        /// this countdown.
        /// </summary>
        const float DEFAULT_TIME_TO_WAIT_BEFORE_SHOOTING = 5.0f;

        /// <summary>
        /// Seconds from the start of the kick animation until ShootInBall runs.
        /// </summary>
        const float TIME_NEEDED_TO_SHOOT_THE_BALL = 1.47f;

        private int m_current_player_index;

        private bool m_is_human;

        private EvAvatar m_avatar;
        private EvEngine m_engine;

        private PenaltyKickGame m_game;

        private float m_time_to_wait_before_shooting;

        /// <summary>
        /// Becomes true when the kick starts, after which Update only counts down to the launch;
        /// only SetPlayer clears it.
        /// </summary>
        private bool m_shooted;

        private bool m_strong_shot;

        /// <summary>
        /// Aim fixed when the kick starts: m_left holds the horizontal component and m_right the
        /// vertical one, each drawn from -1 to 1 for a computer player.
        /// </summary>
        private float m_left;
        private float m_right;

        private float m_time_to_wait_before_ball_is_shot;

        public EvAvatar Avatar
        {
            get { return m_avatar; }
        }

        public Vector3 Position 
        { 
            get 
            {
                return m_avatar.Position;
            }

            set 
            {
                m_avatar.Position = value;
            } 
        }


        public PenaltyShooter(EvEngine a_engine, PenaltyKickGame a_game)
        {
            m_engine = a_engine;
            m_game = a_game;
        }

        /// <summary>
        /// Registered as the next-animation callback when the kick starts; it clears itself first
        /// so it does not fire again, then switches to the after-shooting animation.
        /// </summary>
        private void EndOfShootCallBack()
        {
            m_avatar.SetCurrentAnimationCallback(null);
            m_avatar.PlayAnimation(GameScreen.GameScreen.PENALTY_KICK_ANIMATION_NAME[(int)GameScreen.AnimationName.AFTER_SHOOTING], true);
        }

        internal void PlayVictoryAnimation()
        {
            // Picks one of two success emotes at random; PlayDefeatedAnimation does the same with
            // two negative emotes.
            m_avatar.PlayAnimation((EvRandom.GetRandomByte(0, 2) == 0) ? EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.NeutralEmote_Success01 : EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.NeutralEmote_Happy01_02, true, 0.1f);
        }

        internal void PlayDefeatedAnimation()
        {
            m_avatar.PlayAnimation((EvRandom.GetRandomByte(0, 2) == 0) ? EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.NeutralEmote_Denying01 : EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.NeutralEmote_Angry01_02, true, 0.1f);
        }

        public void Update(GameTime a_game_time)
        {
            // This countdown keeps running on every frame, even after the shot; only SetPlayer
            // resets it.
            m_time_to_wait_before_shooting -= (float)a_game_time.ElapsedGameTime.TotalSeconds;
            if (!m_shooted)
            {              
                // A human starts the kick with A or B on their configured pad. A computer player
                // starts it once the countdown drops below zero, 5 seconds after SetPlayer.
                if ((m_is_human && (EvGamePadsManager.GetGamePad(m_game.PlayerConfigArray[m_current_player_index].PlayerIndex).AJustPressed || EvGamePadsManager.GetGamePad(m_game.PlayerConfigArray[m_current_player_index].PlayerIndex).BJustPressed))  ||
                    (!m_is_human && m_time_to_wait_before_shooting < 0))
                {
                    
                    m_shooted = true;
                    m_avatar.PlayAnimation(GameScreen.GameScreen.PENALTY_KICK_ANIMATION_NAME[(int)GameScreen.AnimationName.SHOOT], false);
                    m_avatar.SetNextAnimationCallback(EndOfShootCallBack);

                    if (m_is_human)
                    {
                        // The button read in the test above decides power: A gives a strong shot,
                        // B a normal one.
                        if (EvGamePadsManager.GetGamePad(m_game.PlayerConfigArray[m_current_player_index].PlayerIndex).AJustPressed)
                        {
                            m_strong_shot = true;
                        }
                        else
                        {
                            m_strong_shot = false;
                        }

                        // The stick is sampled only at this moment, so moving it later does not
                        // change the shot.
                        m_left = EvGamePadsManager.GetGamePad(m_game.PlayerConfigArray[m_current_player_index].PlayerIndex).StickLeftX;
                        m_right = EvGamePadsManager.GetGamePad(m_game.PlayerConfigArray[m_current_player_index].PlayerIndex).StickLeftY;

                    }
                    else
                    {
                        m_strong_shot = (EvRandom.GetRandomByte(0, 2) == 0);
                        m_left = EvRandom.GetRandomFloat(-1, 1);
                        m_right = EvRandom.GetRandomFloat(-1, 1);
                    }

                    m_time_to_wait_before_ball_is_shot = TIME_NEEDED_TO_SHOOT_THE_BALL;

                    // Returning here means the launch countdown starts on the next frame.
                    return;
                }
            }
            else
            {
                m_time_to_wait_before_ball_is_shot -= (float)a_game_time.ElapsedGameTime.TotalSeconds;

                // At 60 frames per second, this test first succeeds after about 89 frames (1.47 ×
                // 60 ≈ 88.2).
                if (m_time_to_wait_before_ball_is_shot <= 0)
                {
                    ShootInBall(m_left, m_right, m_strong_shot);
                }
            }
        }

        /// <summary>
        /// Call before each turn and before Update, which reads m_avatar and the game's player
        /// config at a_player_index.
        /// </summary>
        public void SetPlayer(int a_player_index, EvAvatar a_avatar, bool a_is_human)
        {
            m_time_to_wait_before_shooting = DEFAULT_TIME_TO_WAIT_BEFORE_SHOOTING;
            m_shooted = false;
            m_avatar = a_avatar;
            m_is_human = a_is_human;
            m_current_player_index = a_player_index;
        }

        /// <summary>
        /// A normal shot's velocity is X = horizontal * 10, Y = 5 + vertical * 5, Z = -27. For a
        /// stick at (0.5, -0.2) this gives (5, 4, -27). With inputs in the range -1 to 1, Y stays
        /// between 0 and 10. A strong shot is that velocity times STRONG_SHOOT_FACTOR.
        /// </summary>
        private void ShootInBall(float a_horizontal_dir, float a_vertical_dir, bool a_strong_shot)
        {
            Vector3 velocity;
            
            if (a_strong_shot)
            {
                // With the stick at (0.5, -0.2), the strong shot is 1.2 × (5, 4, -27) = (6, 4.8,
                // -32.4).
                velocity = STRONG_SHOOT_FACTOR * new Vector3(a_horizontal_dir * HORIZONTAL_SHOOT_FACTOR, DEFAULT_Y_VELOCITY + a_vertical_dir * VERTICAL_SHOOT_FACTOR, Z_SHOOT_VELOCITY);
            }
            else
            {
                velocity = new Vector3(a_horizontal_dir * HORIZONTAL_SHOOT_FACTOR, DEFAULT_Y_VELOCITY + a_vertical_dir * VERTICAL_SHOOT_FACTOR, Z_SHOOT_VELOCITY);
            }

            m_game.ShootInBall(velocity);
        }
    }
}
