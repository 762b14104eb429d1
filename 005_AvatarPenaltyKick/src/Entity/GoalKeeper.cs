#region Using Statements
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Calvovio;
using static Calvovio.EvEngine;
using Calvovio.EvGameEntity;
using Calvovio.EvGameEntity.EvAvatar;
using Calvovio.EvGraphics.EvParticles;
using Calvovio.EvPhysics;
using Calvovio.EvPhysics.EvJPhysics;
using Calvovio.EvInput;
using Calvovio.EvHelpers;
using AvatarPenaltyKick.Game;
using AvatarPenaltyKick.GameScreen;
#endregion

namespace AvatarPenaltyKick.Entity
{
    /// <summary>
    /// Keeper of one team: reads the assigned player's pad while human-controlled and picks a dive
    /// animation from the left stick.
    /// </summary>
    class GoalKeeper
    {
        #region fields // constants

        /// <summary>
        /// Stick values within ±0.2 on an axis count as centred on that axis; for example X = 0.15,
        /// Y = -0.5 falls in zone 2.
        /// </summary>
        private const float DEATH_ZONE_THRESHOLD = 0.2F;
        #endregion
        #region variables

        // avatar id in the team referencement
        private int m_current_player_index;

        // specifies if the keeper has to be managed by the player
        private bool m_is_human;

        // avatar for graphics, animation
        private EvAvatar m_avatar;

        // engine accessor
        private EvEngine m_engine;

        // game accessor
        private PenaltyKickGame m_game;

        // specifies if the keeper already jumped this turn (to prevent the player from trying to jump back)
        private bool m_jumped;

        // physic entity width keeper box
        private EvJPhysicEntity m_physic_entity;

        // character controller synchronizing the physic entity and the avatar
        private EvJAnimatedCharacterController m_controller = new EvJAnimatedCharacterController();

        // specifies if the the jump animation has ended ( a defeated keeper is keeping on jumping even 
        // when the other player already scored. We must skip victory and defeat animation to make the keeper
        // stop jumping.
        private bool m_jump_finished;

        #endregion

        #region properties

        public EvAvatar Avatar
        {
            get { return m_avatar; }
            set 
            {
                // Assigning a new avatar clears the jumped flag so the new keeper may dive again
                // this turn.
                m_jumped = false;
                m_avatar = value;
                m_controller.Avatar = value;
            }
        }

        public bool IsHuman
        {
            get { return m_is_human; }
        }

        public Vector3 Position
        {
            get
            {
                return m_avatar.Position;
            }

            // The avatar and physic entity are moved together so the collision box stays under the
            // keeper.
            set
            {
                m_avatar.Position = value;
                m_physic_entity.Position = value;
            }
        }


        #endregion

        #region init

        public GoalKeeper(EvEngine a_engine, PenaltyKickGame a_game, EvJPhysicEntity a_physic_entity)
        {
            m_engine = a_engine;
            m_game = a_game;
            m_physic_entity = a_physic_entity;

            // The controller is bound to the physic entity once here; later avatar changes only
            // swap the avatar it drives.
            m_controller.Initialize(m_physic_entity);
        }
#endregion

        // callback called at the end of a jump
        private void EndOfJumpCB()
        {
            m_jump_finished = true;
            // The avatar is moved to where the root bone ended on the ground plane (Y = 0), so the
            // idle animation starts where the dive landed rather than snapping back. The root bone
            // position is in the avatar's own frame: it is turned into a world offset first.
            m_avatar.Position += Vector3.TransformNormal(new Vector3(m_avatar.RootBonePosition.X, 0, m_avatar.RootBonePosition.Z), m_avatar.World);
            // The callback is cleared so it does not fire again when the looping idle animation
            // ends.
            m_avatar.SetCurrentAnimationCallback( null);

            m_avatar.PlayAnimation(GameScreen.GameScreen.PENALTY_KICK_ANIMATION_NAME[3], true, 0);

            // After landing, root-bone motion no longer drives the controller; SetPlayer turns it
            // back on for the next turn.
            m_controller.UseRootBone = false;
        }


        // Launch a jump
        // the reaction will be impacted by the two steering stick.
        // If the player does not use the analogical stick, the keeper will take the direction according 
        // the analogical stick
        public void Jump(float X, float Y)
        {
            // Set before any branch runs, so even a stick value that matches no branch, such as
            // NaN, still uses up the turn's jump.
            m_jumped = true;
            m_jump_finished = false;

            // middle of zone 6
            if (X >= -DEATH_ZONE_THRESHOLD && X <= DEATH_ZONE_THRESHOLD &&
                Y >= -DEATH_ZONE_THRESHOLD && Y <= DEATH_ZONE_THRESHOLD)
            {
                this.m_avatar.PlayAnimation(GameScreen.GameScreen.PENALTY_KICK_ANIMATION_NAME[4], false, 0F);
                m_avatar.SetNextAnimationCallback(this.EndOfJumpCB);
            }

            // zone 2
            else if (X >= -DEATH_ZONE_THRESHOLD && X <= DEATH_ZONE_THRESHOLD &&
                     Y < -DEATH_ZONE_THRESHOLD)
            {
                this.m_avatar.PlayAnimation(GameScreen.GameScreen.PENALTY_KICK_ANIMATION_NAME[19], false, 0F);
                m_avatar.SetNextAnimationCallback(this.EndOfJumpCB);
            }

            // zone 10
            else if (X >= -DEATH_ZONE_THRESHOLD && X <= DEATH_ZONE_THRESHOLD &&
                     Y > DEATH_ZONE_THRESHOLD)
            {
                this.m_avatar.PlayAnimation(GameScreen.GameScreen.PENALTY_KICK_ANIMATION_NAME[5], false, 0F);
                m_avatar.SetNextAnimationCallback(this.EndOfJumpCB);
            }

            else if (X < -DEATH_ZONE_THRESHOLD)
            {
                // zone 3
                if (Y >= -DEATH_ZONE_THRESHOLD && Y <= DEATH_ZONE_THRESHOLD)
                {
                    this.m_avatar.PlayAnimation(GameScreen.GameScreen.PENALTY_KICK_ANIMATION_NAME[7], false, 0F);
                    m_avatar.SetNextAnimationCallback(this.EndOfJumpCB);
                }
                // zone 1
                else if (Y < -DEATH_ZONE_THRESHOLD)
                {
                    this.m_avatar.PlayAnimation(GameScreen.GameScreen.PENALTY_KICK_ANIMATION_NAME[17], false, 0F);
                    m_avatar.SetNextAnimationCallback(this.EndOfJumpCB);
                }
                // zone 9
                else if (Y > DEATH_ZONE_THRESHOLD)
                {
                    this.m_avatar.PlayAnimation(GameScreen.GameScreen.PENALTY_KICK_ANIMATION_NAME[11], false, 0F);
                    m_avatar.SetNextAnimationCallback(this.EndOfJumpCB);
                }

            }
            else
            {
                // zone 5
                if (Y >= -DEATH_ZONE_THRESHOLD && Y <= DEATH_ZONE_THRESHOLD)
                {
                    this.m_avatar.PlayAnimation(GameScreen.GameScreen.PENALTY_KICK_ANIMATION_NAME[9], false, 0F);
                    m_avatar.SetNextAnimationCallback(this.EndOfJumpCB);
                }
                // zone 7
                else if (Y < -DEATH_ZONE_THRESHOLD)
                {
                    this.m_avatar.PlayAnimation(GameScreen.GameScreen.PENALTY_KICK_ANIMATION_NAME[15], false, 0F);
                    m_avatar.SetNextAnimationCallback(this.EndOfJumpCB);
                }
                // zone 11
                else if (Y > DEATH_ZONE_THRESHOLD)
                {
                    this.m_avatar.PlayAnimation(GameScreen.GameScreen.PENALTY_KICK_ANIMATION_NAME[13], false, 0F);
                    m_avatar.SetNextAnimationCallback(this.EndOfJumpCB);
                }

            }
        }

        /// <summary>
        /// Same zone layout as Jump, but the middle, top and side zones use the second variant of
        /// each animation; zones 2 and 6 use the same animation in both.
        /// </summary>
        public void LongJump(float X, float Y)
        {
            m_jumped = true;
            m_jump_finished = false;

            // middle of zone 6
            if (X >= -DEATH_ZONE_THRESHOLD && X <= DEATH_ZONE_THRESHOLD &&
                Y >= -DEATH_ZONE_THRESHOLD && Y <= DEATH_ZONE_THRESHOLD)
            {
                this.m_avatar.PlayAnimation(GameScreen.GameScreen.PENALTY_KICK_ANIMATION_NAME[4], false, 0F);
                m_avatar.SetNextAnimationCallback(this.EndOfJumpCB);
            }

            // zone 2
            else if (X >= -DEATH_ZONE_THRESHOLD && X <= DEATH_ZONE_THRESHOLD &&
                     Y < -DEATH_ZONE_THRESHOLD)
            {
                this.m_avatar.PlayAnimation(GameScreen.GameScreen.PENALTY_KICK_ANIMATION_NAME[19], false, 0F);
                m_avatar.SetNextAnimationCallback(this.EndOfJumpCB);
            }

            // zone 10
            else if (X >= -DEATH_ZONE_THRESHOLD && X <= DEATH_ZONE_THRESHOLD &&
                     Y > DEATH_ZONE_THRESHOLD)
            {
                this.m_avatar.PlayAnimation(GameScreen.GameScreen.PENALTY_KICK_ANIMATION_NAME[6], false, 0F);
                m_avatar.SetNextAnimationCallback(this.EndOfJumpCB);
            }

            else if (X < -DEATH_ZONE_THRESHOLD)
            {
                // zone 3
                if (Y >= -DEATH_ZONE_THRESHOLD && Y <= DEATH_ZONE_THRESHOLD)
                {
                    this.m_avatar.PlayAnimation(GameScreen.GameScreen.PENALTY_KICK_ANIMATION_NAME[8], false, 0F);
                    m_avatar.SetNextAnimationCallback(this.EndOfJumpCB);
                }
                // zone 1
                else if (Y < -DEATH_ZONE_THRESHOLD)
                {
                    this.m_avatar.PlayAnimation(GameScreen.GameScreen.PENALTY_KICK_ANIMATION_NAME[18], false, 0F);
                    m_avatar.SetNextAnimationCallback(this.EndOfJumpCB);
                }
                // zone 9
                else if (Y > DEATH_ZONE_THRESHOLD)
                {
                    this.m_avatar.PlayAnimation(GameScreen.GameScreen.PENALTY_KICK_ANIMATION_NAME[12], false, 0F);
                    m_avatar.SetNextAnimationCallback(this.EndOfJumpCB);
                }

            }
            else
            {
                // zone 5
                if (Y >= -DEATH_ZONE_THRESHOLD && Y <= DEATH_ZONE_THRESHOLD)
                {
                    this.m_avatar.PlayAnimation(GameScreen.GameScreen.PENALTY_KICK_ANIMATION_NAME[10], false, 0F);
                    m_avatar.SetNextAnimationCallback(this.EndOfJumpCB);
                }
                // zone 7
                else if (Y < -DEATH_ZONE_THRESHOLD)
                {
                    this.m_avatar.PlayAnimation(GameScreen.GameScreen.PENALTY_KICK_ANIMATION_NAME[16], false, 0F);
                    m_avatar.SetNextAnimationCallback(this.EndOfJumpCB);
                }
                // zone 11
                else if (Y > DEATH_ZONE_THRESHOLD)
                {
                    this.m_avatar.PlayAnimation(GameScreen.GameScreen.PENALTY_KICK_ANIMATION_NAME[14], false, 0F);
                    m_avatar.SetNextAnimationCallback(this.EndOfJumpCB);
                }

            }
        }

        /// <summary>
        /// Plays the victory celebration animation for this goalie.
        /// This function has no effect if the player has already jumped this turn.
        /// (to avoid interpenetration in the avatars).
        /// </summary>
        internal void PlayVictoryAnimation()
        {
            // A keeper still in the air is skipped so the celebration does not start mid-dive;
            // once the dive has landed it may play.
            if (!m_jumped || this.m_jump_finished)
            {
                // GetRandomByte(0, 2) is compared to 0 to pick one of two presets, about an even
                // split if the upper bound is exclusive.
                int randomAnimFromArray = Calvovio.EvHelpers.EvRandom.GetRandomByte(0, 2) == 0 ? (int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.Dance_Example : (int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.Yahoo;
                this.Avatar.PlayAnimation(
                    (EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset)randomAnimFromArray,
                    true, 0.5F);
            }
        }

        /// <summary>
        /// Plays the defeated animation for this goalie.
        /// This function has no effect if the player has already jumped this turn.
        /// (to avoid interpenetration in the avatars).
        /// </summary>
        internal void PlayDefeatedAnimation()
        {
            if (!m_jumped || this.m_jump_finished)
            {
                int randomAnimFromArray = Calvovio.EvHelpers.EvRandom.GetRandomByte(0, 2) == 0 ? (int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.Defeated : (int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.Hello;
                this.Avatar.PlayAnimation(
                    (EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset)randomAnimFromArray,
                    true, 0.5F);
            }
        }

        /// <summary>
        /// Only human keepers read input, and only once per turn; after m_jumped is set, further
        /// presses are ignored until SetPlayer or a new Avatar resets it.
        /// </summary>
        public void Update( GameTime a_game_time)
        {
            // the keeper is managed by a player
            if (m_is_human)
            {
                // the goalie has not jumped yet
                if (!m_jumped)
                {
                    // get the current left analogical stick position
                    float current_x = EvGamePadsManager.GetGamePad(m_game.PlayerConfigArray[m_current_player_index].PlayerIndex).StickLeftX;
                    float current_y = EvGamePadsManager.GetGamePad(m_game.PlayerConfigArray[m_current_player_index].PlayerIndex).StickLeftY;

                    //long jump
                    if (EvGamePadsManager.GetGamePad(m_game.PlayerConfigArray[m_current_player_index].PlayerIndex).AJustPressed)
                    {
                        this.LongJump(current_x, current_y);
                    }
                    //normal jump
                    else if (EvGamePadsManager.GetGamePad(m_game.PlayerConfigArray[m_current_player_index].PlayerIndex).XJustPressed ||
                        EvGamePadsManager.GetGamePad(m_game.PlayerConfigArray[m_current_player_index].PlayerIndex).BJustPressed)
                    {
                        this.Jump(current_x, current_y);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the player to this goalie, and lets it play a cool celebration or defeat animation.
        /// </summary>
        /// <param name="a_player_index">The index of the player into the team.</param>
        /// <param name="a_avatar">The avatar asset for this goalie.</param>
        /// <param name="a_is_human">Describes if the goalie is human controlled or not.</param>
        public void SetPlayer(int a_player_index, EvAvatar a_avatar, bool a_is_human)
        {
            // Both flags are reset before the avatar is assigned, so the new turn starts neither
            // jumped nor finished.
            m_jumped = false;
            m_jump_finished = false;
            this.Avatar = a_avatar;
            m_is_human = a_is_human;
            m_current_player_index = a_player_index;

            // Root-bone motion is turned back on for the coming dive; EndOfJumpCB switches it off
            // on landing.
            m_controller.UseRootBone = true;
        }
    }
}
