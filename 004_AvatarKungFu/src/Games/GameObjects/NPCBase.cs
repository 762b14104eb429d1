/*
 * Drives one enemy fighter of a side-scrolling fight: it creates an avatar and collision skin,
 * runs a finite state machine of stand, walk, attack, guard, hit and death states, resolves the
 * player's strikes against the body, and plays hit particles and 3D sound cues. Calls must come in
 * this order: the constructor picks an avatar description, Initialize builds the states, avatar
 * and collision skin, InitModels creates the particle systems that Update needs, then Spawn places
 * the NPC and starts it standing. Each frame Update moves the particle emitters, steps the state
 * machine and refreshes the collision spheres. Animation callbacks registered in the state begin
 * handlers move the machine onward: the end of an attack or hit goes back to standing, and the end
 * of the death animation hides the NPC. Life is lowered only by player strikes while not guarding,
 * and the dead state's end handler sets it back to StartLife.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Calvovio;
using Calvovio.EvGraphics;
using Calvovio.EvGraphics.EvParticles;
using Calvovio.EvSound;
using Calvovio.EvGameEntity.EvAvatar;
using Calvovio.EvInput;
using Calvovio.EvFiniteStateMachine;
using Calvovio.EvDebug;
using Calvovio.EvHelpers;
using EvSharedStruct;
using AvatarKungFu.GameScreens;
using AvatarKungFu.Games.GameObjects;
using Game = AvatarKungFu.BaseGame;

using System.Diagnostics;

namespace AvatarKungFu.Games.GameObjects
{
    class NPCBase : DrawableGameComponent, IEvFSMObject, IEvDrawableComponent, EvIAudioEmitter
    {
        /// <summary>
        /// Scratch array of bone world transforms, indexed by AvatarBone and reused by
        /// OnNPCPunchCB, so no array is allocated for each punch.
        /// </summary>
        protected Matrix[] m_tmp_bones_transforms = new Matrix[71];

        /// <summary>
        /// The state machine and its states are all built in CreateStates, which Initialize calls,
        /// so they stay null until Initialize has run.
        /// </summary>
        protected EvFSMTemplate<NPCBase> m_FSM;
        protected EvStateTemplate<NPCBase> m_state_attack;
        protected EvStateTemplate<NPCBase> m_state_dead;
        protected EvStateTemplate<NPCBase> m_state_guard;
        private EvStateTemplate<NPCBase> m_state_walk;
        protected EvStateTemplate<NPCBase> m_state_stand;
        protected EvStateTemplate<NPCBase> m_state_hit_up;
        protected EvStateTemplate<NPCBase> m_state_hit_down;

        /// <summary>
        /// Current life, lowered by RemoveDamages; it is set to StartLife only in StateDeadEnd.
        /// </summary>
        protected float m_total_life;
        private static readonly string DESC_FILE_NAME = @"BasicGuy_";

        /// <summary>
        /// Avatar created in Initialize; most members read it, so none of them may run before
        /// Initialize.
        /// </summary>
        protected EvAvatar m_avatar;
        protected string m_avatar_desc_file_name;
        protected AvatarCollisionSkin m_collision_skin;
        /// <summary>
        /// Stroke of the last blow that landed; OnPlayerStrike records it and StateDeadBegin reads
        /// it to choose the death animation.
        /// </summary>
        protected BaseGame.StrokeType m_last_stroke_type = BaseGame.StrokeType.JUMP_KICK;
        protected BaseGame.StrokeType m_dead_on_stroke_type;
        protected EvEngine m_engine;
        /// <summary>
        /// Last point where a strike landed, written by PlayHitFX; Update keeps both emitters
        /// positioned here every frame.
        /// </summary>
        private Vector3 m_hit_pos;
        protected EvParticlesSystem m_hit_particles_system;
        protected EvParticlesSystem m_hit_guard_particles_system;
        protected EvParticlesEmitter m_hit_particles_emitter;
        protected EvParticlesEmitter m_hit_guard_particles_emitter;
        /// <summary>
        /// Shift along X added to the hit point before particles are emitted there.
        /// </summary>
        private static readonly Vector3 FX_offset = new Vector3(0.3f, 0.0f, 0.0f);
        /// <summary>
        /// When false, a damaging hit that does not kill leaves the current state running instead
        /// of switching to a hit reaction.
        /// </summary>
        protected bool m_on_hit_enable = true;
        protected SpawnManager m_manager;
        protected SpwanConfigSettings.NPCType m_npc_type;
        protected float m_attack_radius;
        public const float AVATAR_WALK_SPEED = 3.1329f;  //estimated speed of the avatar when running into walking zone
        /// <summary>
        /// Speed factor applied to every animation the states start, not just to attacks.
        /// </summary>
        public const float ATTACK_SPEED_FACTOR = 1f;
        /// <summary>
        /// Life restored each time the dead state ends; 1 in the base class.
        /// </summary>
        public float StartLife { get; protected set; }
        public BoundingSphere BoundingSphere
        {
            get { return m_avatar.BoundingSphere; }
        }
        public float TotalLife
        {
            get { return m_total_life; }
        }
        public virtual Matrix World
        {
            get { return m_avatar.World; }
        }
        /// <summary>
        /// Delegates created once in the constructor and handed to the avatar each time a state
        /// registers an animation callback.
        /// </summary>
        private EvAvatarAnimation.AnimationCallBack _EndOfAttackCB;
        private EvAvatarAnimation.AnimationCallBack _OnNPCPunchCB;
        private EvAvatarAnimation.AnimationCallBack _EndOfDeathCB;
        private EvAvatarAnimation.AnimationCallBack _EndHitCB;
        public bool m_is_boss;

        /// <summary>
        /// Draw entry for one split-screen view; the base NPC does no drawing in it.
        /// </summary>
        public void Draw(GameTime a_game_time, int a_split_screen_index)
        {
        }
        private const float DEFAULT_BLEND_TIME_TO_DIE = 0.08f;
        public const float DEFAULT_BLEND_TIME_TO_PUNCH = 0.08f;
        protected const float DEFAULT_BLEND_TIME_TO_STAND = 0.08f;
        private const float DEFAULT_BLEND_TIME_TO_HIT = 0.08f;
        private const float DEFAULT_BLEND_TIME_TO_GUARD = 0.08f;
        /// <summary>
        /// Seconds a floating damage score stays on screen.
        /// </summary>
        private const float SCORE_DURATION = 2f;
        /// <summary>
        /// Animations loaded into the avatar by Initialize; hit and guard animations are not listed
        /// here.
        /// </summary>
        public static readonly int[] NPC_BASE_ANIMATION_ARRAY  = { (int)EvAnimationsList.IDLE, (int)EvAnimationsList.RUN, (int)EvAnimationsList.DEAD_NORMAL, (int)EvAnimationsList.DEAD_NEARBY, (int)EvAnimationsList.DEAD_FLY, (int)EvAnimationsList.HIGH_PUNCH, (int)EvAnimationsList.DEAD_FRONT, (int)EvAnimationsList.DEAD_BACK };
        
        /// <summary>
        /// A subclass constructor can replace this before Initialize passes it to CreateAvatar.
        /// </summary>
        protected int[] m_animation_array;
        /// <summary>
        /// Turns toward the hero and puts the NPC in the dead state.
        /// </summary>
        public void StateInitial(GameTime a_GameTime)
        {
            TurnToFaceHero(true);
            m_FSM.GoToState(m_state_dead);
        }

        public float AttackRadius
        {
            get { return m_attack_radius; }
        }

        public EvAvatar Avatar
        {
            get { return m_avatar; }
        }

        /// <summary>
        /// Z part of the forward vector; its sign tells which way along Z the NPC walks, and it is
        /// passed to the NPCCanGoForward checks.
        /// </summary>
        public virtual float Direction
        {
            get { return m_avatar.World.Forward.Z; } 
        }

        /// <summary>
        /// Broad sphere covering the whole body, tested before the per-part spheres in CollideWith.
        /// </summary>
        internal BoundingSphere GlobalCollisionSpere
        {
            get { return m_collision_skin.m_global_sphere; }
        }

        public bool IsAttacking
        {
            get { return m_FSM.IsState(m_state_attack); }
        }

        public bool IsBoss
        {
            get { return m_is_boss;  }
            set { m_is_boss = value; }
        }

        public bool IsDead
        {
            get { return m_FSM.IsState(m_state_dead); }
        }

        public SpwanConfigSettings.NPCType NPCType
        {
            get { return m_npc_type; }
        }

        public virtual Vector3 Position
        {
            get { return m_avatar.Position; }
            set { m_avatar.Position = value; }
        }

        protected int m_guard_animation_index;

        /// <summary>
        /// Only records settings; the avatar, states and particle systems are created later in
        /// Initialize and InitModels.
        /// </summary>
        public NPCBase(EvEngine a_engine, SpawnManager a_manager) : base(a_engine.Game) 
        {
            m_npc_type = SpwanConfigSettings.NPCType.SIMPLE_GUY;
            m_engine = a_engine;
            m_manager = a_manager;
            StartLife = 1f;
            // The static counter cycles through five descriptions: the first five NPCs get
            // BasicGuy_0 to BasicGuy_4, and the sixth (counter 5) gets BasicGuy_0 again.
            m_avatar_desc_file_name = DESC_FILE_NAME + m_avatar_number % 5;
            m_avatar_number++;
            m_animation_array = NPC_BASE_ANIMATION_ARRAY;
            m_attack_radius = 0.827f;
            _EndOfAttackCB = new EvAvatarAnimation.AnimationCallBack(EndOfAttackCB);
            _OnNPCPunchCB = new EvAvatarAnimation.AnimationCallBack(OnNPCPunchCB);
            _EndOfDeathCB = new EvAvatarAnimation.AnimationCallBack(EndOfDeathCB);
            _EndHitCB = new EvAvatarAnimation.AnimationCallBack(EndHitCB);
        }
        /// <summary>
        /// Shared by all instances and never reset, so description choice depends on how many NPCs
        /// were built before.
        /// </summary>
        private static int m_avatar_number = 0;

        /// <summary>
        /// Tests a strike capsule against the body; on the first part hit it plays the hit effects
        /// and returns true, with the contact point in a_collision_point.
        /// </summary>
        internal bool CollideWith(ref EvCapsule a_bounding_sphere, BaseGame.StrokeType a_stroke_type, out Vector3 a_collision_point)
        {
            Vector3 normal = new Vector3();
            a_collision_point = Vector3.Zero;

            // Broad test first: when the capsule misses the global sphere, no part sphere is
            // tested and the method returns false.
            if (a_bounding_sphere.Intersects(ref m_collision_skin.m_global_sphere, out a_collision_point, out normal))
            {
                // Parts are tried head first, then back, hips, knees and ankles; only the first
                // one hit gives the contact point and plays effects.
                if (a_bounding_sphere.Intersects(ref m_collision_skin.m_head_sphere, out a_collision_point, out normal))
                {
                    PlayHitFX(a_collision_point, a_stroke_type);
                    return true;
                }
                if (a_bounding_sphere.Intersects(ref m_collision_skin.m_back_upper_sphere, out a_collision_point, out normal))
                {
                    PlayHitFX(a_collision_point, a_stroke_type);

                    return true;
                }
                if (a_bounding_sphere.Intersects(ref m_collision_skin.m_back_lower_sphere, out a_collision_point, out normal))
                {
                    PlayHitFX(a_collision_point, a_stroke_type);

                    return true;
                }
                if (a_bounding_sphere.Intersects(ref m_collision_skin.m_hip_left, out a_collision_point, out normal))
                {
                    PlayHitFX(a_collision_point, a_stroke_type);

                    return true;
                }
                if (a_bounding_sphere.Intersects(ref m_collision_skin.m_hip_right, out a_collision_point, out normal))
                {
                    PlayHitFX(a_collision_point, a_stroke_type);

                    return true;
                }
                if (a_bounding_sphere.Intersects(ref m_collision_skin.m_knee_left, out a_collision_point, out normal))
                {
                    PlayHitFX(a_collision_point, a_stroke_type);

                    return true;
                }
                if (a_bounding_sphere.Intersects(ref m_collision_skin.m_knee_right, out a_collision_point, out normal))
                {
                    PlayHitFX(a_collision_point, a_stroke_type);

                    return true;
                }
                if (a_bounding_sphere.Intersects(ref m_collision_skin.m_ankle_left, out a_collision_point, out normal))
                {
                    PlayHitFX(a_collision_point, a_stroke_type);

                    return true;
                }
                if (a_bounding_sphere.Intersects(ref m_collision_skin.m_ankle_right, out a_collision_point, out normal))
                {
                    PlayHitFX(a_collision_point, a_stroke_type);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The spawn manager resolves overlap between this NPC and the others.
        /// </summary>
        protected void CheckCollisionWithAnotherNPC()
        {
            m_manager.CheckCollisionWithAnotherNPC(this);
        }

        /// <summary>
        /// Returns 0 and switches to the attack state when the hero is in reach, else 1; in
        /// GetCloseAndAttack and StateWalkUpdate a negative result turns the NPC away from the
        /// hero.
        /// </summary>
        protected virtual int IsHeroWithinAttackRange()
        {
            float tmp_hero_z = m_manager.Game.HeroPosition.Z;
            float tmp_avatar_z = m_avatar.Position.Z;

            // Squared distances avoid a square root; with radius 0.827 the bound is 0.6839 + 0.001
            // = 0.6849, a reach of about 0.8276 units.
            if (Vector3.DistanceSquared(m_manager.Game.HeroPosition, m_avatar.Position) < m_attack_radius * m_attack_radius + 0.001f)
            {
                m_FSM.GoToState(m_state_attack);
                return 0;
            }

            return 1;
        }

        /// <summary>
        /// Needs m_avatar, so Initialize calls it only after the avatar is created.
        /// </summary>
        private void CreateCollisionPrimitives()
        {
            m_collision_skin = new AvatarCollisionSkin();
            m_collision_skin.Initialize(m_avatar);
        }

        /// <summary>
        /// Each state gets begin, update and end handlers plus a name; stand and walk use private
        /// or virtual handlers that subclasses can override.
        /// </summary>
        protected virtual void CreateStates()
        {
            m_FSM = new EvFSMTemplate<NPCBase>(this);
            m_state_walk = new EvStateTemplate<NPCBase>();
            m_state_walk.Set(this, new EvStateTemplate<NPCBase>.PFNSTATE(StateWalkBegin), new EvStateTemplate<NPCBase>.PFNSTATET(StateWalkUpdate), new EvStateTemplate<NPCBase>.PFNSTATE(StateWalkEnd), "STATE NPC WALKING");
            m_state_stand = new EvStateTemplate<NPCBase>();
            m_state_stand.Set(this, new EvStateTemplate<NPCBase>.PFNSTATE(StateStandBegin), new EvStateTemplate<NPCBase>.PFNSTATET(StateStandUpdate), new EvStateTemplate<NPCBase>.PFNSTATE(StateStateEnd), "STATE NPC STANDING");
            m_state_hit_up = new EvStateTemplate<NPCBase>();
            m_state_hit_up.Set(this, new EvStateTemplate<NPCBase>.PFNSTATE(StateHitBegin), new EvStateTemplate<NPCBase>.PFNSTATET(StateHitUpdate), new EvStateTemplate<NPCBase>.PFNSTATE(StateHitEnd), "STATE NPC HIT UP");
            m_state_hit_down = new EvStateTemplate<NPCBase>();
            m_state_hit_down.Set(this, new EvStateTemplate<NPCBase>.PFNSTATE(StateHitDownBegin), new EvStateTemplate<NPCBase>.PFNSTATET(StateHitUpdate), new EvStateTemplate<NPCBase>.PFNSTATE(StateHitEnd), "STATE NPC HIT DOWN");
            m_state_dead = new EvStateTemplate<NPCBase>();
            m_state_dead.Set(this, new EvStateTemplate<NPCBase>.PFNSTATE(StateDeadBegin), new EvStateTemplate<NPCBase>.PFNSTATET(StateDeadUpdate), new EvStateTemplate<NPCBase>.PFNSTATE(StateDeadEnd), "STATE NPC DYING");
            m_state_attack = new EvStateTemplate<NPCBase>();
            m_state_attack.Set(this, new EvStateTemplate<NPCBase>.PFNSTATE(StateAttackBegin), new EvStateTemplate<NPCBase>.PFNSTATET(StateAttackUpdate), new EvStateTemplate<NPCBase>.PFNSTATE(StateAttackEnd), "STATE NPC ATTACKING");
            m_state_guard = new EvStateTemplate<NPCBase>();
            m_state_guard.Set(this, new EvStateTemplate<NPCBase>.PFNSTATE(StateGuardBegin), new EvStateTemplate<NPCBase>.PFNSTATET(StateGuardUpdate), new EvStateTemplate<NPCBase>.PFNSTATE(StateGuardEnd), "STATE NPC GUARDING");
        }

        /// <summary>
        /// The check keeps a second call from re-entering the dead state and restarting the death
        /// animation.
        /// </summary>
        internal void Die()
        {
            if (!m_FSM.IsState(m_state_dead))
            {
                m_FSM.GoToState(m_state_dead);
            }
        }

        /// <summary>
        /// Projects the score with the view of split screen 0; the callers pass the damage
        /// multiplied by 10 and by the hero's multiplier, so a damage of 1 with multiplier 2 shows
        /// 20.
        /// </summary>
        private void DisplayHitScore(int a_damages_amount, ref Vector3 collision_point)
        {
            Matrix vp = EvEngine.GetViewMatrix(0) * EvEngine.GetProjectionMatrix();
            m_engine.FontManager.DrawString(a_damages_amount.ToString(), collision_point, Color.White, EvFontManager.EvFontAlignment.Middle, 0, 0.5f, 0.0f, ref vp, SCORE_DURATION);
        }

        /// <summary>
        /// Each particle system is nulled after disposal, so a second Dispose skips them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (m_hit_particles_system != null)
            {
                m_hit_particles_system.Dispose();
                m_hit_particles_system = null;
            }

            if (m_hit_guard_particles_system != null)
            {
                m_hit_guard_particles_system.Dispose();
                m_hit_guard_particles_system = null;
            }

            base.Dispose(disposing);
        }

        [Conditional("DEBUG")]
        protected virtual void DrawDebugCollisionCapsule(GameTime gameTime)
        {
            if (EvDebugOptions.GetOption(@"AvatarKungFu.DrawNPCAttackRanges"))
            {
                if (!IsDead)
                {
                    Vector3 pos = Position;
                }
            }

            if (!IsDead)
            {
                EvDebugOptions.GetOption(@"AvatarKungFu.DrawNPCCollisionCapsule");
            }
        }

        /// <summary>
        /// Runs at the end of the death animation; the callback is removed first so it cannot fire
        /// again, then the avatar and component are hidden.
        /// </summary>
        protected virtual void EndOfDeathCB()
        {
            m_avatar.RemoveCurrentAnimationCallback(EvAnimationEventName.ANIMATION_END);
            m_avatar.Visible = false;
            base.Visible = false;

            // A boss reports its death to the game only if its life really reached zero.
            if (IsBoss)
            {
                if (m_total_life <= 0)
                {
                    m_manager.Game.SetDeadBoss();
                }
            }
        }

        /// <summary>
        /// Hooks for subclasses, called around the hero's high attacks; the base NPC ignores them.
        /// </summary>
        internal virtual void HeroHighAttackBegin(Vector3 a_hero_position, BaseGame.StrokeType a_stroke_type)
        {

        }

        internal virtual void HeroHighAttackEnd(Vector3 a_hero_position)
        {

        }

        /// <summary>
        /// States come first; the avatar and collision skin follow, because the skin is built from
        /// the avatar.
        /// </summary>
        public override void Initialize()
        {
            CreateStates();
            // A subclass that clears the description file name gets the hero's selected avatar
            // description, rendered black.
            if (m_avatar_desc_file_name != null)
            {
                m_avatar = m_engine.CreateAvatar(m_avatar_desc_file_name, m_animation_array);
            }
            else
            {
                m_avatar = m_engine.CreateAvatar(false, PlayerSelectionScreen.s_hero_desc, m_animation_array);
                m_avatar.RenderBlack(true);
            }
            // Parks the avatar far below the scene until Spawn sets a real position.
            m_avatar.Position = new Vector3(0, -1000, 0 ); //out of screen when loading
            m_avatar.ScaleToMiddleAvatar();
            CreateCollisionPrimitives();
                                               
            base.Initialize();
        }

        /// <summary>
        /// Must run before the first Update, which uses both emitters.
        /// </summary>
        public virtual void InitModels()
        {
            m_hit_particles_system = m_engine.CreateParticleSystem("hit_impact", m_manager.Game.ContentManager);
            m_hit_particles_emitter = new EvParticlesEmitter(m_hit_particles_system);
            m_hit_guard_particles_system = m_engine.CreateParticleSystem("hit_guarde", m_manager.Game.ContentManager);
            m_hit_guard_particles_emitter = new EvParticlesEmitter(m_hit_guard_particles_system);
            
        }
        /// <summary>
        /// True when this NPC and the spawn point lie on the same side of the hero. Example: hero
        /// at Z 0, NPC at Z 2, spawn at Z 5: both directions point toward +Z, the dot product is 1,
        /// result true.
        /// </summary>
        internal bool IsThisSideOfHero(float righ_or_left, Vector3 a_position, SpwanConfigSettings.NPCType a_type_to_spawn)
        {
            // An axe killer is never counted when the type to spawn is not an axe killer.
            if (!(m_npc_type == SpwanConfigSettings.NPCType.AXE_KILLER && a_type_to_spawn != SpwanConfigSettings.NPCType.AXE_KILLER))
            {
                Vector3 hero_to_spawn = a_position - m_manager.Game.HeroPosition;
                Vector3 hero_to_current = Position - m_manager.Game.HeroPosition;
                hero_to_spawn.Normalize();
                hero_to_current.Normalize();
                float scalar_sign;
                Vector3.Dot(ref hero_to_spawn, ref hero_to_current, out scalar_sign);

                // Both vectors are normalized, so the dot product is the cosine of the angle
                // between them; positive means less than 90 degrees apart.
                if (scalar_sign > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the avatar's world matrix from a look-at toward the hero, keeps the avatar's
        /// scale, puts the translation back at Position, then negates the reported yaw.
        /// </summary>
        protected void LookAtHero()
        {
            Matrix scale_matrix;
            Matrix look_at_hero_matrix;

            look_at_hero_matrix = Matrix.CreateLookAt(Position, m_manager.Game.HeroPosition, Vector3.Up);

            scale_matrix = Matrix.CreateScale(m_avatar.Scale);

            look_at_hero_matrix = scale_matrix * look_at_hero_matrix;            
            look_at_hero_matrix.Translation = Position;
            m_avatar.World = look_at_hero_matrix;
            m_avatar.Yaw = -m_avatar.Yaw;
        }

        /// <summary>
        /// Returns true only when the strike lands and the NPC is not guarding; a guarded hit still
        /// plays guard effects inside CollideWith but costs no life and shows no score.
        /// </summary>
        internal bool OnPlayerStrike(ref EvCapsule a_collision_capsule, BaseGame.StrokeType a_stroke_type, int a_damages_amount)
        {
            if (!IsDead)
            {
                Vector3 a_collision_point;

                if (CollideWith(ref a_collision_capsule, a_stroke_type, out a_collision_point))
                {
                    // Recorded even on a guarded hit, so the death animation follows the latest
                    // stroke that touched the body.
                    m_dead_on_stroke_type = a_stroke_type;
                    if (!m_FSM.IsState(m_state_guard))
                    {
                        RemoveDamages(a_damages_amount, ref a_collision_point);
                        DisplayHitScore(a_damages_amount * 10 * m_manager.Game.Hero.Multiplicator, ref a_collision_point);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The collision point chooses the reaction: its Y doubled is compared with the avatar
        /// height, so with height 1.8 a hit at Y 1.0 gives 2.0 &gt; 1.8 and plays the upper hit.
        /// </summary>
        private void RemoveDamages(float a_damages_amount, ref Vector3 a_collision_point)
        {
            if (!m_FSM.IsState(m_state_guard))
            {
                m_total_life -= a_damages_amount;
                // Life reaching zero kills. With a start life of 1 and a damage of 1 the enemy
                // dies at 0.
                if (m_total_life <= 0)
                {
                    m_FSM.GoToState(m_state_dead);
                }
                else if (m_on_hit_enable)
                {
                    if (a_collision_point.Y * 2 > m_avatar.Height)
                    {
                        m_FSM.GoToState(m_state_hit_up);
                    }
                    else
                    {
                        m_FSM.GoToState(m_state_hit_down);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the hit point for Update, then picks particles and sounds by guard state, NPC
        /// type and stroke.
        /// </summary>
        private void PlayHitFX(Vector3 a_position, BaseGame.StrokeType a_stroke_type)
        {
            m_hit_pos = a_position;
            if (!m_FSM.IsState(m_state_guard))
            {
                m_hit_particles_emitter.Start(m_hit_pos + FX_offset, m_engine.GameTime);
                // Relies on enum order: every NPC type from BOSS_BEAR upward plays the boss hit
                // cue in addition to the stroke cue.
                if (m_npc_type >= SpwanConfigSettings.NPCType.BOSS_BEAR) 
                {
                    m_engine.SoundManager.Play3DCue(@"Boss1_hit", this); 
                }

                // Punches and kicks each get their own cue; other stroke types play no stroke
                // sound.
                switch (a_stroke_type)
                {
                    case BaseGame.StrokeType.HIGH_PUNCH:
                    case BaseGame.StrokeType.CROUCH_PUNCH:
                    case BaseGame.StrokeType.JUMP_PUNCH:
                        m_engine.SoundManager.Play3DCue(@"PunchHit", this);
                        break;
                    case BaseGame.StrokeType.HIGH_KICK:
                    case BaseGame.StrokeType.CROUCH_KICK:
                    case BaseGame.StrokeType.JUMP_KICK:
                        m_engine.SoundManager.Play3DCue(@"KickHit", this);
                        break;
                }
            }
            else
            {
                // Guarded hits use the guard particles; only the bear and the simple girl have a
                // guard sound.
                m_hit_guard_particles_emitter.Start(m_hit_pos + FX_offset, m_engine.GameTime);
                if (m_npc_type == SpwanConfigSettings.NPCType.BOSS_BEAR)
                {
                    m_engine.SoundManager.Play3DCue(@"WoodHit", this);
                }
                else if (m_npc_type == SpwanConfigSettings.NPCType.SIMPLE_GIRL)
                {
                    m_engine.SoundManager.Play3DCue(@"GirlGard", this);
                }
            }
        }

        /// <summary>
        /// Places the NPC, faces the hero, resolves overlap with other NPCs and starts it standing;
        /// returns itself.
        /// </summary>
        internal virtual NPCBase Spawn(Vector3 a_position)
        {
            m_avatar.Position = a_position;
            TurnToFaceHero(true);
            // Runs after the position is set, since the overlap test uses the new position.
            CheckCollisionWithAnotherNPC();
            m_FSM.GoToState(m_state_stand);
            return this;
        }

        /// <summary>
        /// Plays the punch once; its end returns to standing, and its hit event fires OnNPCPunchCB
        /// to deliver the blow.
        /// </summary>
        protected virtual void StateAttackBegin()
        {
            LookAtHero();
            m_avatar.PlayAnimation((int)EvAnimationsList.HIGH_PUNCH, false, DEFAULT_BLEND_TIME_TO_PUNCH);
            m_avatar.SetNextAnimationCallback(EvAnimationEventName.ANIMATION_END, _EndOfAttackCB);
            m_avatar.SetNextAnimationCallback(EvAnimationEventName.ANIMATION_HIT_ON, _OnNPCPunchCB);
            m_avatar.CurrentAnimationSpeedFactor = ATTACK_SPEED_FACTOR;
        }

        protected virtual void StateAttackUpdate(GameTime a_game_time)
        {
            LookAtHero();
        }

        protected virtual void StateAttackEnd()
        {
        }

        /// <summary>
        /// Attack animation finished: standing re-evaluates range next update and may attack again.
        /// </summary>
        protected virtual void EndOfAttackCB()
        {
            m_FSM.GoToState(m_state_stand);
        }

        /// <summary>
        /// Builds the punch path from the right middle finger's position at the animation start to
        /// its position at the hit event, and hands that segment to the game as a high punch.
        /// </summary>
        protected virtual void OnNPCPunchCB()
        {
            Matrix pos = Matrix.Identity;
            AvatarBone bonetoUse = AvatarBone.FingerMiddle3Right; //used for attack on right hand side

            // Both reads fill the same scratch array, so from must be copied out before the second
            // call overwrites it.
            m_avatar.GetWorldTransformsAtEvent(EvAnimationEventName.ANIMATION_BEGIN, ref m_tmp_bones_transforms);
            Vector3 from = m_tmp_bones_transforms[(int)bonetoUse].Translation;

            m_avatar.GetWorldTransformsAtEvent(EvAnimationEventName.ANIMATION_HIT_ON, ref m_tmp_bones_transforms);
            Vector3 to = m_tmp_bones_transforms[(int)bonetoUse].Translation;

            m_manager.Game.NPCAttack(from, to, BaseGame.StrokeType.HIGH_PUNCH, 10f, Vector3.Zero);

        }

        /// <summary>
        /// Chooses the death animation from the finishing stroke: high punch flies, high kick falls
        /// nearby, crouch kick falls front, crouch punch falls back; any other stroke, such as a
        /// jump, uses the normal death.
        /// </summary>
        protected virtual void StateDeadBegin()
        {
            TurnToFaceHero(true);
            int death_anim_index = (int)EvAnimationsList.DEAD_NORMAL;
            switch (m_dead_on_stroke_type)
            {
                case BaseGame.StrokeType.HIGH_PUNCH:
                    death_anim_index = (int)EvAnimationsList.DEAD_FLY;
                    break;
                case BaseGame.StrokeType.HIGH_KICK:
                    death_anim_index = (int)EvAnimationsList.DEAD_NEARBY;
                    break;
                case BaseGame.StrokeType.CROUCH_KICK:
                    death_anim_index = (int)EvAnimationsList.DEAD_FRONT;
                    break;
                case BaseGame.StrokeType.CROUCH_PUNCH:
                    death_anim_index = (int)EvAnimationsList.DEAD_BACK;
                    break;
                default:
                    break;
            }
            
            m_avatar.PlayAnimation(death_anim_index, false, DEFAULT_BLEND_TIME_TO_DIE);
            // Its end runs EndOfDeathCB, which hides the NPC.
            m_avatar.SetNextAnimationCallback(EvAnimationEventName.ANIMATION_END, _EndOfDeathCB);

            m_avatar.CurrentAnimationSpeedFactor = ATTACK_SPEED_FACTOR;
        }

        protected virtual void StateDeadUpdate(GameTime a_game_time)
        {
        }

        /// <summary>
        /// The only place life returns to StartLife and visibility comes back.
        /// </summary>
        protected virtual void StateDeadEnd()
        {
            m_avatar.Visible = true;
            base.Visible = true;
            m_total_life = StartLife; //reset lifes
        }

        /// <summary>
        /// Removes any pending end callback, since an attack or hit end would otherwise switch the
        /// NPC out of guard into standing; the guard animation then loops.
        /// </summary>
        protected virtual void StateGuardBegin()
        {
            TurnToFaceHero(true);
            // m_guard_animation_index is 0 unless a subclass sets it.
            m_avatar.RemoveCurrentAnimationCallback(EvAnimationEventName.ANIMATION_END);
            m_avatar.PlayAnimation(m_guard_animation_index, true, DEFAULT_BLEND_TIME_TO_GUARD);

            m_avatar.CurrentAnimationSpeedFactor = ATTACK_SPEED_FACTOR;
        }

        protected virtual void StateGuardUpdate(GameTime a_game_time)
        {
            TurnToFaceHero(true);
        }

        private void StateGuardEnd()
        {
        }

        /// <summary>
        /// Lower-body reaction; like the upper one, it returns to standing when the animation ends.
        /// </summary>
        private void StateHitDownBegin()
        {
            m_avatar.PlayAnimation((int)EvAnimationsList.HIT_DOWN, false, DEFAULT_BLEND_TIME_TO_HIT);
            m_avatar.SetNextAnimationCallback(EvAnimationEventName.ANIMATION_END, _EndHitCB);

            m_avatar.CurrentAnimationSpeedFactor = ATTACK_SPEED_FACTOR;
        }

        /// <summary>
        /// Upper-body reaction used by the hit-up state.
        /// </summary>
        private void StateHitBegin()
        {
            m_avatar.PlayAnimation((int)EvAnimationsList.HIT_UP, false, DEFAULT_BLEND_TIME_TO_HIT);
            m_avatar.SetNextAnimationCallback(EvAnimationEventName.ANIMATION_END, _EndHitCB);
            m_avatar.CurrentAnimationSpeedFactor = ATTACK_SPEED_FACTOR;
        }

        private void StateHitUpdate(GameTime a_game_time)
        {
        }

        private void StateHitEnd()
        {
        }

        /// <summary>
        /// Shared by both hit states to return to standing after the reaction.
        /// </summary>
        private void EndHitCB()
        {
            m_FSM.GoToState(m_state_stand);
        }

        /// <summary>
        /// Loops idle and drops any pending end callback, so a late attack or hit end cannot
        /// re-enter standing.
        /// </summary>
        protected virtual void StateStandBegin()
        {
            m_avatar.PlayAnimation((int)EvAnimationsList.IDLE, true, DEFAULT_BLEND_TIME_TO_STAND);
            m_avatar.RemoveCurrentAnimationCallback(EvAnimationEventName.ANIMATION_END);
            
            m_avatar.CurrentAnimationSpeedFactor = ATTACK_SPEED_FACTOR;
        }

        protected virtual void StateStandUpdate(GameTime a_game_time)
        {
            GetCloseAndAttack();
        }

        /// <summary>
        /// Decides each stand update: attack when in reach, otherwise turn and walk if the way
        /// ahead is free, or attack anyway when it is blocked.
        /// </summary>
        protected void GetCloseAndAttack()
        {
            int attack_range = IsHeroWithinAttackRange();
            // IsHeroWithinAttackRange has already switched to attack when it returns 0.
            if (attack_range != 0)
            {
                if (attack_range < 0)
                {
                    TurnToFaceHero(false);
                }
                else
                {
                    TurnToFaceHero(true);
                }
                if (m_manager.Game.NPCCanGoForward(Position, Direction, this))
                {
                    m_FSM.GoToState(m_state_walk);
                }
                else
                {
                    m_FSM.GoToState(m_state_attack); //really too close to walk
                }
            }
            else
            {
                m_FSM.GoToState(m_state_attack);
            }
        }

        protected virtual void StateStateEnd()
        {
        }

        /// <summary>
        /// The run animation starts only if the way ahead is free; otherwise the previous animation
        /// keeps playing.
        /// </summary>
        private void StateWalkBegin()
        {
            if (m_manager.NPCCanGoForward(Position, Direction, this))
            {
                m_avatar.PlayAnimation((int)EvAnimationsList.RUN, true, DEFAULT_BLEND_TIME_TO_STAND, true/*enable reverse during blend*/);
                m_avatar.RemoveCurrentAnimationCallback(EvAnimationEventName.ANIMATION_END);
                m_avatar.CurrentAnimationSpeedFactor = ATTACK_SPEED_FACTOR;
            }
        }

        /// <summary>
        /// Walks only along Z each frame until the hero is in reach or the way is blocked.
        /// </summary>
        private void StateWalkUpdate(GameTime a_game_time)
        {
            //is hero with attack range
            int attack_range = IsHeroWithinAttackRange();
            if (attack_range != 0)
            { 
                if (attack_range < 0)
                {
                    TurnToFaceHero(false); //enemy turns back of hero
                }
                else
                {
                    TurnToFaceHero(true); //turn side of the hero
                }

                if (m_manager.NPCCanGoForward(Position, Direction, this))
                {
                    // The Z translation (M43) advances by speed times frame time in the facing
                    // direction: at 60 frames a second, 3.1329 x 0.0167 moves about 0.052 units
                    // per frame.
                    Matrix m_avatar_world_matrix = m_avatar.World;
                    if (m_avatar.World.Forward.Z < 0)
                    {
                        m_avatar_world_matrix.M43 -= AVATAR_WALK_SPEED * (float)a_game_time.ElapsedGameTime.TotalSeconds;
                    }
                    else
                    {
                        m_avatar_world_matrix.M43 += AVATAR_WALK_SPEED * (float)a_game_time.ElapsedGameTime.TotalSeconds;
                    }
                    m_avatar.World = m_avatar_world_matrix;
                }
                else
                {
                    m_FSM.GoToState(m_state_stand);
                }
            }
            else
            {
                m_FSM.GoToState(m_state_attack);
            }
        }

        private void StateWalkEnd()
        {
        }

        public void ResetCounters()
        {
        }

        /// <summary>
        /// Updates the emitters, steps the state machine, then refreshes the collision skin so the
        /// spheres match this frame's pose.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            Vector3 spawning_position = Position;

            // Emitters take the avatar's orientation and stay at the last hit point plus the
            // offset.
            m_hit_particles_emitter.Orientation = m_avatar.World;
            m_hit_particles_emitter.Update(gameTime, m_hit_pos + FX_offset);

            m_hit_guard_particles_emitter.Orientation = m_avatar.World;
            m_hit_guard_particles_emitter.Update(gameTime, m_hit_pos + FX_offset);

            Position = spawning_position;//restore position as animation can change position
            
            m_FSM.Update(gameTime);
            spawning_position = Position; // respawning position as animation can change position
            Position = spawning_position; 

            // Done after the state update, so strikes tested later in the frame use the current
            // position.
            m_collision_skin.Update(gameTime);
        }

        /// <summary>
        /// Only yaws 0 and 180 are used, chosen by the sign of Z toward the hero: with the hero at
        /// lower Z the NPC gets yaw 0 when facing it and 180 when turning away.
        /// </summary>
        protected virtual void TurnToFaceHero(bool a_face_hero)
        {
            Vector3 new_direction = m_manager.Game.HeroPosition - m_avatar.Position;
            new_direction.Normalize();
            if (new_direction.Z < 0)
            {
                m_avatar.Yaw = a_face_hero ? 0 : 180;
            }
            else
            {
                m_avatar.Yaw = a_face_hero ? 180 : 0;
            }
        }

        public virtual Vector3 Forward
        {
            get
            {
                return m_avatar.World.Forward;
            }
        }

        public Vector3 Up
        {
            get
            {
                return Vector3.Up;
            }
        }

        /// <summary>
        /// Reported for 3D sound cues that play with this NPC as emitter; the NPC is always treated
        /// as stationary.
        /// </summary>
        public Vector3 Velocity
        {
            get
            {
                return Vector3.Zero;
            }
        }
    }
}
