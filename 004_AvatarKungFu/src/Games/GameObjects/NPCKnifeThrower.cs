/*
 * Two enemy types that throw a model held in the avatar's hand at the hero along the Z axis.
 * NPCKnifeThrower attaches a knife model to a bone. Its attack state plays a throw animation, and
 * the animation's perform-action event detaches the model and spawns a projectile that reuses that
 * model. Its stand state then waits until the projectile dies before it reattaches the knife and
 * runs the base stand logic. NPCBoomerang follows the same path but holds a second model. Its
 * per-frame attack update throws the second model while the first is coming back, catches the
 * returning projectiles and decides when to leave the attack state, using m_thrown_index and two
 * flags that each attack resets.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

using ZoomEngine.Animation;

using Calvovio;
using Calvovio.EvGraphics;
using Calvovio.EvHelpers;
using Calvovio.EvGameEntity.EvAvatar;
using static Calvovio.EvGameEntity.EvAvatar.EvAvatarAnimation;
using Calvovio.EvInput;
using Calvovio.EvUnitTest;

using EvDebug = Calvovio.EvDebug;
using EvCameras = Calvovio.EvCameras;

using EvSharedStruct;


namespace AvatarKungFu.Games.GameObjects
{
    internal class NPCKnifeThrower : NPCBase
    {
        /// <summary>
        /// Base of the avatar description name. The constructor appends the instance count modulo
        /// 3, so successive throwers get "KnifeThrower_00", "KnifeThrower_01" and
        /// "KnifeThrower_02", and the fourth gets "KnifeThrower_00" again.
        /// </summary>
        private static readonly string DESC_FILE_NAME = "KnifeThrower_0";

        // starting configuration of knife parameter
        private static readonly Matrix KNIFE_OFFSET = Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(0), MathHelper.ToRadians(0), MathHelper.ToRadians(0)) * Matrix.CreateTranslation(0.05f, 0.06f, 0.11f); // Magic matrix that position well the knife inside the hand

        /// <summary>
        /// Only the Z component is set. OnThrowKnifeCB multiplies it by Direction and Vector3.UnitZ
        /// component-wise, so a Direction of -1 gives a velocity of (0, 0, -4.5).
        /// </summary>
        protected readonly static Vector3 KNIFE_SPEED = new Vector3(0.0f, 0.0f, 4.5f);
        protected readonly static Quaternion KNIFE_ORIENTATION = Quaternion.Identity;
        /// <summary>
        /// A half-turn yaw, chosen in OnThrowKnifeCB when Direction is negative so the knife model
        /// faces the way it flies.
        /// </summary>
        protected readonly static Quaternion KNIFE_ORIENTATION_TURNED_AROUND = Quaternion.CreateFromYawPitchRoll(MathHelper.Pi, 0f, 0f);


        /// <summary>
        /// The bone that the weapon is attached to at InitModels and on every reattach.
        /// </summary>
        private const AvatarBone BONE_HANDLING_KNIFE = (AvatarBone)49;

        /// <summary>
        /// The range bounds are copied into m_min_attack_range and m_max_attack_range, and
        /// IsHeroWithinAttackRange compares against them with strict inequalities.
        /// </summary>
        public const float KNIFE_MIN_ATTACK_RADIUS = 2.0f;
        public const float KNIFE_MAX_ATTACK_RADIUS = 4.0f;

        protected const float DEFAULT_BLEND_TIME_TO_THROW = 0.16f;
        /// <summary>
        /// Lifetime in seconds passed to SpawnProjectile for a knife; the boomerang throws pass
        /// 2.27 instead.
        /// </summary>
        public const float KNIFE_LIFE_DURATION = 5.0f;

        protected const float KNIFE_RADIUS = 0.05f;
        
        /// <summary>
        /// A single knife model is both held and thrown. It is detached and handed to
        /// SpawnProjectile on the throw, and it is reattached to the bone in StateStandUpdate once
        /// the projectile is no longer alive.
        /// </summary>
        public EvModel m_weapon_model;

        // Knife Specific
        protected Projectile m_knife_projectile;
        
        // Protptypes Properties
        protected string m_weapon_name;
        /// <summary>
        /// The weapon name, offset, bone and ranges are filled by each constructor. InitModels
        /// reads them afterwards, so a subclass constructor can replace them before the models are
        /// created.
        /// </summary>
        protected Matrix m_weapon_offset;
        protected AvatarBone m_weapon_bone;
                
        protected float m_min_attack_range;
        protected float m_max_attack_range;

        /// <summary>
        /// False both before any throw and after the projectile has died. The stand state uses it
        /// to decide whether to wait or act.
        /// </summary>
        public bool IsProjectileAlive
        {
            get { return m_knife_projectile != null && m_knife_projectile.IsAlive; }
        }

        /// <summary>
        /// Create a new Knife Thrower
        /// </summary>
        /// <param name="a_engine">the engine</param>
        /// <param name="a_manager">the manager that will control that new enemy</param>
        public NPCKnifeThrower(EvEngine a_engine, SpawnManager a_manager) :
            base(a_engine, a_manager)
        {
            // The base constructor runs first, and then this body overwrites the prototype fields.
            // NPCBoomerang's constructor overwrites them again after this one returns.
            m_npc_type = SpwanConfigSettings.NPCType.KNIFE_THROWER;

            m_avatar_desc_file_name = DESC_FILE_NAME;
            m_weapon_name = "knife";
            m_weapon_offset = KNIFE_OFFSET;
            m_weapon_bone = BONE_HANDLING_KNIFE;
            m_min_attack_range = KNIFE_MIN_ATTACK_RADIUS;
            m_max_attack_range = KNIFE_MAX_ATTACK_RADIUS;

            StartLife = 21f;
            
            
            // Concat turns the count into text after the base name. For example, with a count of
            // 4, 4 % 3 = 1 gives "KnifeThrower_01".
            m_avatar_desc_file_name = String.Concat(DESC_FILE_NAME,(m_knife_thrower_count % 3));
            // The counter is static, so it is shared by all instances. It also advances when an
            // NPCBoomerang is built, because that constructor runs this one first.
            m_knife_thrower_count++;

            // The indices played by this class (0, 14, 15 and 27) are all entries of this array.
            this.m_animation_array = NPC_KNIFE_ANIMATION_ARRAY;

            // Both callbacks are created once here and reused by every StateAttackBegin.
            _EndOfThrowKnife = new AnimationCallBack(EndOfThrowKnife);
            _OnThrowKnifeCB = new AnimationCallBack(OnThrowKnifeCB);
        }               
        
        
        /// <returns>-1 if the hero is too close   0 if the hero is in range   1 if the hero is far away</returns>
        protected override int IsHeroWithinAttackRange()
        {
            // Only the Z separation counts. For example, hero Z 5 and avatar Z 2 give 3, which
            // lies strictly between 2 and 4 and returns 0. A distance of exactly 2 returns -1, and
            // exactly 4 returns 1.
            float distance = m_manager.Game.HeroPosition.Z - m_avatar.Position.Z;
            
            distance = Math.Abs(distance);

            if(distance > m_min_attack_range)
            {
                if(distance < m_max_attack_range)
                    return 0;
                else
                    return 1;
            }    
            else
                return -1;
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void InitModels()
        {
            base.InitModels();

            // The model is created hidden and stays hidden until StateAttackBegin shows it.
            m_weapon_model = m_engine.CreateModel(m_weapon_name, m_manager.Game.ContentManager, false);
            m_weapon_model.Visible = false;
            m_weapon_model.ScaleFactor = 1.00f;

            // Attach the weapon model to the avatar bone
            m_avatar.SetCarriedObject(m_weapon_model, m_weapon_offset, m_weapon_bone);

        }

        #region STATES METHODS
        /// <summary>
        /// Shows the knife, turns toward the hero and plays throw animation 14 or 15. The animation
        /// then drives the attack: its perform-action event spawns the projectile, and its end
        /// event returns the NPC to the stand state.
        /// </summary>
        protected override void StateAttackBegin()
        {
            m_weapon_model.Visible = true;
            LookAtHero();

            // Play The Knife Thrown Animation for a short period of time
            if (EvRandom.GetRandomByte(0, 2) == 0)
                m_avatar.PlayAnimation(14, false, DEFAULT_BLEND_TIME_TO_THROW);
            else
                m_avatar.PlayAnimation(15, false, DEFAULT_BLEND_TIME_TO_THROW);

            // Both callbacks must be registered after PlayAnimation, because they are set as the
            // next animation's callbacks.
            m_avatar.SetNextAnimationCallback(EvAnimationEventName.AnimationEventName_OnEnd, _EndOfThrowKnife);
            m_avatar.SetNextAnimationCallback(EvAnimationEventName.AnimationEventName_OnPerformAction, _OnThrowKnifeCB);
            m_avatar.CurrentAnimationSpeedFactor = 1.0f;
        }
        /// <summary>
        /// Nothing to undo here: the knife is reattached in StateStandUpdate after the projectile
        /// dies.
        /// </summary>
        protected override void StateAttackEnd()
        {
        }
        #endregion

        #region ANIMATION CALLBACKS
        private AnimationCallBack _EndOfThrowKnife;

        /// <summary>
        /// Virtual, so NPCBoomerang replaces the return to stand with a looping wait animation.
        /// </summary>
        protected virtual void EndOfThrowKnife()
        {
            // Put the ennemy back in standing IDLE State
            m_FSM.GoToState(m_state_stand);
        }

        private AnimationCallBack _OnThrowKnifeCB;

        /// <summary>
        /// Spawns the projectile at the hand model's current Position, so the flight starts where
        /// the knife was held. The returned projectile is stored and then read by
        /// IsProjectileAlive.
        /// </summary>
        protected virtual void OnThrowKnifeCB()
        {
            // Detach the Knife from the hand 
            m_avatar.UnsetCarriedObject(m_weapon_model);

            // Play the Fly Projectile SFX
            m_engine.SoundManager.Play3DCue("fly_projectile", this);

            // Send the knife in the hero direction
            m_knife_projectile = m_manager.Game.SpawnProjectile(KNIFE_SPEED * Direction * Vector3.UnitZ, m_weapon_model, m_weapon_model.Position,
                KNIFE_LIFE_DURATION, (Direction < 0f ? KNIFE_ORIENTATION_TURNED_AROUND : KNIFE_ORIENTATION), KNIFE_RADIUS, false, 100f, Quaternion.Identity);
        }
        #endregion

        #region STATES METHODS
        /// <summary>
        /// A knife still in flight is killed so that it does not outlive its thrower, and then the
        /// weapon is hidden before the base death handling runs.
        /// </summary>
        protected override void StateDeadEnd()
        {
            if (IsProjectileAlive)
                m_manager.Game.KillProjectile(m_knife_projectile);

            //deactivate weapon when death
            m_weapon_model.Visible = false;

            base.StateDeadEnd();
        }

        protected override void EndOfDeathCB()
        {
            base.EndOfDeathCB();
            m_weapon_model.Visible = false;
        }

        /// <summary>
        /// Plays looping animation 0 when no knife is in flight and animation 27 while one is. In
        /// both cases the end callback is removed so the throw's EndOfThrowKnife does not fire
        /// again from the looping clip.
        /// </summary>
        protected override void StateStandBegin()
        {
            if (!IsProjectileAlive)
            {
                m_avatar.PlayAnimation(0, true, 0.08f);
                m_avatar.RemoveCurrentAnimationCallback(EvAnimationEventName.AnimationEventName_OnEnd);
                m_avatar.CurrentAnimationSpeedFactor = 1.0f;                
                    
            }
            else
            {
                m_avatar.PlayAnimation(27, true, 0.08f);
                m_avatar.RemoveCurrentAnimationCallback(EvAnimationEventName.AnimationEventName_OnEnd);
                m_avatar.CurrentAnimationSpeedFactor = 1.0f;
            }
        }

        /// <summary>
        /// While the knife is alive, this does nothing and skips the base stand logic, so the NPC
        /// cannot attack again. Once the knife is gone, the model goes back into the hand and the
        /// reference is cleared before the base update runs.
        /// </summary>
        protected override void StateStandUpdate(GameTime a_game_time)
        {
            if (!IsProjectileAlive)
            {
                m_avatar.SetCarriedObject(m_weapon_model, m_weapon_offset, m_weapon_bone);
                m_knife_projectile = null;
                
                base.StateStandUpdate(a_game_time);
            }
        }
        #endregion

        #region Debug
        /// <summary>
        /// Because of the Conditional attribute, calls to this method are removed from builds
        /// without DEBUG defined. It shows an avatar holding a model and lets a gamepad tune the
        /// offset live.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public static void TestNPCCarriedObjectOffset(String a_model_name, String a_animation_name, String a_avatar_name, AvatarBone a_bone)
        {
            EvEngine engine = null;
            EvAvatar avatar = null;
            Vector3 translation = Vector3.Zero;
            float yaw = 0f;
            float pitch = 0f;
            float roll = 0f;
            EvModel knife = null;
            // All angles and the translation start at zero, so the first offset is the identity.
            Matrix offset = Matrix.CreateFromYawPitchRoll(yaw, pitch, roll) * Matrix.CreateTranslation(translation);
            bool avatar_is_playing = true;
            float sensitivity = 1f;

            EvTestGame.Start(
                "test base NPC knife offset ",
                () =>
                {
                    engine = new EvEngine(EvTestGame.s_test_game);
                    EvEngine.m_load_player_data_delagate = AvatarKungFu.LoadData;
                },
                () =>
                {
                    // The second callback builds the scene: it loads the avatar and one animation,
                    // attaches the model with the current offset, and aims the avatar camera at
                    // it.
                    avatar = engine.CreateAvatar(a_avatar_name, new int[1]);

                    EvEngine.LoadAnimation(a_animation_name, engine.Game.Content, 0);
                    avatar.PlayAnimation(0, true);

                    knife = engine.CreateModel(a_model_name, engine.Game.Content);

                    offset = Matrix.CreateFromYawPitchRoll(yaw, pitch, roll) * Matrix.CreateTranslation(translation);
                    avatar.SetCarriedObject(knife, offset, a_bone);

                    engine.Initialize();

                    engine.GetCameraManager(0).SetNextCameraState(EvCameras.EvCameraManager.CameraType.CAMERA_AVATAR, engine.GameTime, true);
                    engine.GetCameraManager(0).AvatarTarget = avatar;
                },
                (a_game_time) =>
                {
                    EvDebug.EvDebugText.Print("sensitivity " + sensitivity.ToString());
                    EvDebug.EvDebugText.Print("yaw " + yaw.ToString());
                    EvDebug.EvDebugText.Print("pitch " + pitch.ToString());
                    EvDebug.EvDebugText.Print("roll " + roll.ToString());
                    EvDebug.EvDebugText.Print("translation " + translation.ToString());

                    // The player-two pad edits the offset. With the left trigger released, the
                    // sticks move the translation; with it held, they change yaw, pitch and roll.
                    EvGamePad gamPad = EvGamePadsManager.GetGamePad(PlayerIndex.Two);
                    if (gamPad.AJustPressed)
                    {
                        avatar_is_playing = !avatar_is_playing;
                        avatar.PlayAnimation(0, avatar_is_playing);
                    }

                    //Update
                    if (!gamPad.LeftTriggerPressed)
                    {
                        // Sensitivity scales only the left-stick X axis. For example, a full stick
                        // at 1/60 s and sensitivity 1 moves the offset 0.0167 units per frame.
                        float x = gamPad.StickLeftX * (float)a_game_time.ElapsedGameTime.TotalSeconds * sensitivity;
                        float y = gamPad.StickLeftY * (float)a_game_time.ElapsedGameTime.TotalSeconds;
                        float z = gamPad.StickRightY * (float)a_game_time.ElapsedGameTime.TotalSeconds;

                        translation += new Vector3(x, y, z);
                    }
                    else
                    {
                        yaw += gamPad.StickLeftX * (float)a_game_time.ElapsedGameTime.TotalSeconds * sensitivity;
                        pitch += gamPad.StickLeftY * (float)a_game_time.ElapsedGameTime.TotalSeconds;
                        roll += gamPad.StickRightX * (float)a_game_time.ElapsedGameTime.TotalSeconds;
                    }

                    // The offset is rebuilt from the same yaw, pitch and roll then translation
                    // form as KNIFE_OFFSET and written straight into the carried object every
                    // frame.
                    offset = Matrix.CreateFromYawPitchRoll(yaw, pitch, roll) * Matrix.CreateTranslation(translation);
                    avatar.GetCarriedObject(knife).Offset = offset;

                    // The player-one pad toggles slow motion with A, and X or Y divide or multiply
                    // the sensitivity by 10. Only one of these is handled per frame because of the
                    // else-if chain.
                    if (EvGamePadsManager.GetGamePad(PlayerIndex.One).AJustPressed)
                        EvDebug.EvDebugOptions.SetOption("Dev.SlowMotion", !EvDebug.EvDebugOptions.GetOption("Dev.SlowMotion"));
                    else if (EvGamePadsManager.GetGamePad(PlayerIndex.One).XJustPressed)
                        sensitivity *= 0.1f;
                    else if (EvGamePadsManager.GetGamePad(PlayerIndex.One).YJustPressed)
                        sensitivity *= 10f;
                },
                (a_game_time) =>
                {
                });
        }
        #endregion

        #region DATA
        /// <summary>
        /// The first seven entries are the same as in NPC_BOOMERANG_ANIMATION_ARRAY; the entries
        /// after them are specific to the knife thrower.
        /// </summary>
        public static readonly int[] NPC_KNIFE_ANIMATION_ARRAY = new int[] 
            {   
                0
                , 4
                , 9
                , 17
                , 18
                , 28
                , 29
                // KnifeThrower
                , 22
                , 21
                , 20
                , 16
                , 15
                , 14
                , 27
            };

        /// <summary>
        /// Only the constructor changes this counter, and it is never reset, so the naming cycle
        /// continues across every instance created.
        /// </summary>
        private static int m_knife_thrower_count = 0;

        #endregion
    }

    // *************************** BOOMERANG
    internal class NPCBoomerang : NPCKnifeThrower
    {
        private const AvatarBone BONE_HANDLING_BOOMERANG = (AvatarBone)49;

        /// <summary>
        /// 85 percent of the knife speed, so 4.5 * 0.85 = 3.825 along Z.
        /// </summary>
        protected static readonly Vector3 BOOMERANG_SPEED = new Vector3(0.0f, 0.0f, 4.5f * 0.85f);

        /// <summary>
        /// This private static hides the base field of the same name. The base constructor still
        /// uses its own value before this constructor sets "Boomerang".
        /// </summary>
        private readonly static string DESC_FILE_NAME = "Boomerang";

        // starting configuration of boomerang parameter
        private readonly static Matrix BOOMERANG_OFFSET
            = Matrix.CreateRotationX(MathHelper.ToRadians(8.775f)) *
              Matrix.CreateRotationY(MathHelper.ToRadians(49.302f)) *
              Matrix.CreateRotationZ(MathHelper.ToRadians(-155.625f)) *
              Matrix.CreateTranslation(-0.101f, 0.033f, 0.176f); // Magic matrix that position well the Boomerang inside the hand

        /// <summary>
        /// Holds the second throw. The first boomerang is kept in the inherited m_knife_projectile.
        /// </summary>
        protected Projectile m_boomerang_projectile;
        public EvModel m_weapon_model_2;

        /// <summary>
        /// These private fields hide the base class's fields of the same name. The base constructor
        /// fills its own pair, and this constructor fills these, which StateAttackBegin here
        /// registers. Because the handlers are virtual, both pairs call the overrides.
        /// </summary>
        private AnimationCallBack _EndOfThrowKnife;
        private AnimationCallBack _OnThrowKnifeCB;
        private AnimationCallBack _EndOfThrowBoomerang;
        private AnimationCallBack _OnThrowBoomerangCB;

        /// <summary>
        /// Set to 0 at attack start, to 1 after first throw animation 30 or to 2 after 31, and
        /// flipped by CatchBoomerang and EndOfThrowBoomerang. It is set to 3 after the last catch,
        /// and for 3 every switch on it takes the default branch.
        /// </summary>
        private int m_thrown_index;
        /// <summary>
        /// Set once the second throw animation has started, so StateAttackUpdate does not restart
        /// it on later frames.
        /// </summary>
        private bool m_try_second;
        /// <summary>
        /// Set only when the second projectile has actually spawned.
        /// </summary>
        private bool m_second_thrown;
        /// <summary>
        /// Counts seconds while neither projectile exists. It leaves the attack state after 1.27 s,
        /// in case the first throw never spawns.
        /// </summary>
        private float debug_wait;

        /// <summary>
        /// Create a new Boomerang Thrower
        /// </summary>
        /// <param name="a_engine">the engine</param>
        /// <param name="a_manager">the manager that will control that new enemy</param>
        public NPCBoomerang(EvEngine a_engine, SpawnManager a_manager) :
            base(a_engine, a_manager)
        {
            m_npc_type = SpwanConfigSettings.NPCType.BOOMERANG;

            m_avatar_desc_file_name = DESC_FILE_NAME;
            m_weapon_name = "boomerang";
            m_weapon_offset = BOOMERANG_OFFSET;
            m_weapon_bone = BONE_HANDLING_BOOMERANG;
            m_min_attack_range = KNIFE_MIN_ATTACK_RADIUS;
            m_max_attack_range = KNIFE_MAX_ATTACK_RADIUS;

            // StateDeadEnd restores the life to this value.
            StartLife = 500f;

            m_on_hit_enable = false;
            m_animation_array  = NPC_BOOMERANG_ANIMATION_ARRAY;

            _EndOfThrowKnife = new AnimationCallBack(EndOfThrowKnife);
            _OnThrowKnifeCB = new AnimationCallBack(OnThrowKnifeCB);
            _EndOfThrowBoomerang = new AnimationCallBack(EndOfThrowBoomerang);
            _OnThrowBoomerangCB = new AnimationCallBack(OnThrowBoomerangCB);
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void InitModels()
        {
            base.InitModels();

            // A second copy of the same weapon model, attached to the same bone and offset as the
            // first.
            m_weapon_model_2 = m_engine.CreateModel(m_weapon_name, m_manager.Game.ContentManager, false);
            m_weapon_model_2.Visible = false;
            m_weapon_model_2.ScaleFactor = 1.00f;

            // Attach the second weapon model to the avatar bone
            m_avatar.SetCarriedObject(m_weapon_model_2, m_weapon_offset, m_weapon_bone);

        }

        #region STATES METHODS
        /// <summary>
        /// Resets the per-attack state, then plays throw animation 30 or 31 and records which one
        /// in m_thrown_index. The handlers registered here are the overrides below: the end handler
        /// loops a wait animation instead of returning to stand.
        /// </summary>
        protected override void StateAttackBegin()
        {
            debug_wait = 0f;

            m_second_thrown = false;

            m_thrown_index = 0;

            m_weapon_model.Visible = true;
            LookAtHero();

            // Play Throw forward or back
            if (EvRandom.GetRandomByte(0, 2) == 0)
            {
                m_avatar.PlayAnimation(30, false, DEFAULT_BLEND_TIME_TO_THROW);
                m_thrown_index = 1;
            }
            else
            {
                m_avatar.PlayAnimation(31, false, DEFAULT_BLEND_TIME_TO_THROW);
                m_thrown_index = 2;
            }

            m_avatar.SetNextAnimationCallback(EvAnimationEventName.AnimationEventName_OnEnd, _EndOfThrowKnife);
            m_avatar.SetNextAnimationCallback(EvAnimationEventName.AnimationEventName_OnPerformAction, _OnThrowKnifeCB);
            m_avatar.CurrentAnimationSpeedFactor = 1.0f;

            m_try_second = false;
        }

        /// <summary>
        /// Each frame, it waits until the first boomerang is going back, and if no second one is
        /// alive and none has been tried, it plays the opposite throw animation. When the first
        /// dies, it returns to stand unless a second was thrown. In that case it waits for the
        /// second to die, or catches it while it is coming back.
        /// </summary>
        protected override void StateAttackUpdate(GameTime a_game_time)
        {
            base.StateAttackUpdate(a_game_time);

            // Try Catch Boomerang and Trow it Again in the Adversed Direction
            if (m_knife_projectile != null)
            {
                if (m_knife_projectile.IsAlive)
                {
                    if (m_knife_projectile.IsGoingBack)
                    {
                        // Check For Boomerang
                        if (m_boomerang_projectile == null ||
                            (m_boomerang_projectile != null && !m_boomerang_projectile.IsAlive))
                        {
                            if (!m_second_thrown)
                            {
                                if (!m_try_second)
                                {
                                    // Throw Second Boomerang in the Adversed Direction
                                    switch (m_thrown_index)
                                    {
                                        case 1:
                                            // Swaps the direction: a first throw with 30 (index 1)
                                            // is answered with 31, and a first throw with 31 is
                                            // answered with 30.
                                            m_avatar.PlayAnimation(31, false, DEFAULT_BLEND_TIME_TO_THROW);
                                            break;
                                        case 2:
                                            m_avatar.PlayAnimation(30, false, DEFAULT_BLEND_TIME_TO_THROW);
                                            break;
                                        default:
                                            break;
                                    }
                                    // Drops the first throw's end handler so that only the second
                                    // throw's handlers apply to the new animation.
                                    m_avatar.RemoveCurrentAnimationCallback(EvAnimationEventName.AnimationEventName_OnEnd);
                                    m_weapon_model_2.Visible = true;
                                    m_avatar.SetNextAnimationCallback(EvAnimationEventName.AnimationEventName_OnEnd, _EndOfThrowBoomerang);
                                    m_avatar.SetNextAnimationCallback(EvAnimationEventName.AnimationEventName_OnPerformAction, _OnThrowBoomerangCB);
                                    m_avatar.CurrentAnimationSpeedFactor = 1.0f;
                                    m_try_second = true;
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (!m_second_thrown)
                    {
                        m_FSM.GoToState(m_state_stand);
                    }
                    else
                    {
                        //if the boomerang is alive and going back then catch it
                        if (m_boomerang_projectile != null)
                        {
                            if (!m_boomerang_projectile.IsAlive)
                            {
                                m_FSM.GoToState(m_state_stand);
                            }
                            else
                            {
                                if (m_boomerang_projectile.IsGoingBack)
                                {
                                    CatchBoomerang();
                                    // Overwrites the index that CatchBoomerang just flipped, so
                                    // later calls of CatchBoomerang and EndOfThrowBoomerang leave
                                    // it unchanged.
                                    m_thrown_index = 3;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // The timer only advances while both projectile references are null.
                if (m_boomerang_projectile == null)
                    debug_wait += (float)a_game_time.ElapsedGameTime.TotalSeconds;
                if (debug_wait >= 1.27f)
                {
                    m_FSM.GoToState(m_state_stand);
                }
            }
        }
#endregion

        #region ANIMATION CALLBACKS

        /// <summary>
        /// Keeps the NPC in the attack state with looping animation 35 and shows the second model,
        /// ready for the second throw.
        /// </summary>
        protected override void EndOfThrowKnife()
        {
            m_avatar.RemoveCurrentAnimationCallback(EvAnimationEventName.AnimationEventName_OnEnd);
            m_avatar.PlayAnimation(35, true, DEFAULT_BLEND_TIME_TO_THROW);
            m_weapon_model_2.Visible = true;
        }

        /// <summary>
        /// If the first boomerang is already coming back when the second throw animation ends, it
        /// is caught at once. Otherwise the index is flipped and the wait loop resumes.
        /// </summary>
        protected void EndOfThrowBoomerang()
        {
            m_avatar.RemoveCurrentAnimationCallback(EvAnimationEventName.AnimationEventName_OnEnd);

            if (m_knife_projectile != null)
            {
                if (m_knife_projectile.IsAlive)
                {
                    if (m_knife_projectile.IsGoingBack)
                    {
                        CatchBoomerang();
                        return;
                    }
                }
            }


            switch (m_thrown_index)
            {
                case 1:
                    m_thrown_index = 2;
                    break;
                case 2:
                    m_thrown_index = 1;
                    break;
                default:
                    break;
            }

            m_avatar.PlayAnimation(35, true, DEFAULT_BLEND_TIME_TO_THROW);
        }

        /// <summary>
        /// Index 1 plays catch animation 32 and index 2 plays 33, and each flips the index. For any
        /// other value, it plays nothing.
        /// </summary>
        private void CatchBoomerang()
        {
            switch (m_thrown_index)
            {
                case 1:
                    m_avatar.PlayAnimation(32, false, DEFAULT_BLEND_TIME_TO_THROW);
                    m_thrown_index = 2;
                    break;
                case 2:
                    m_avatar.PlayAnimation(33, false, DEFAULT_BLEND_TIME_TO_THROW);
                    m_thrown_index = 1;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Clears the second projectile and puts the second model back in the hand, ready for the
        /// next attack.
        /// </summary>
        protected override void StateAttackEnd()
        {
            m_boomerang_projectile = null;
            m_avatar.SetCarriedObject(m_weapon_model_2, m_weapon_offset, m_weapon_bone);
        }

        /// <summary>
        /// Same steps as the knife version, but it uses BOOMERANG_SPEED, a 2.27 s lifetime, true in
        /// place of false, 150 in place of 100, and a 17-degree pitch quaternion as the last
        /// argument.
        /// </summary>
        protected override void OnThrowKnifeCB()
        {
            // Detach the Knife from the hand 
            m_avatar.UnsetCarriedObject(m_weapon_model);

            // Play the Fly Projectile SFX
            m_engine.SoundManager.Play3DCue("fly_projectile", this);


            // Send the knife in the hero direction
            m_knife_projectile = m_manager.Game.SpawnProjectile(BOOMERANG_SPEED * Direction * Vector3.UnitZ, m_weapon_model, m_weapon_model.Position,
                2.27f, (Direction < 0f ? NPCKnifeThrower.KNIFE_ORIENTATION_TURNED_AROUND : NPCKnifeThrower.KNIFE_ORIENTATION), KNIFE_RADIUS, true,150f,
                        Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(0), MathHelper.ToRadians(17), MathHelper.ToRadians(0)));
        }

        /// <summary>
        /// Spawns the second projectile from the second model with the same arguments as the first.
        /// Setting m_second_thrown then lets StateAttackUpdate move on to the catch or exit checks.
        /// </summary>
        protected void OnThrowBoomerangCB()
        {

            // Detach the Boomerang from the hand 
            m_avatar.UnsetCarriedObject(m_weapon_model_2);


            // Play the Fly Projectile SFX
            m_engine.SoundManager.Play3DCue("fly_projectile", this);


            // Send the boomerang in the hero direction
            m_boomerang_projectile = m_manager.Game.SpawnProjectile(BOOMERANG_SPEED * Direction * Vector3.UnitZ, m_weapon_model_2, m_weapon_model_2.Position,
                2.27f, (Direction < 0f ? NPCKnifeThrower.KNIFE_ORIENTATION_TURNED_AROUND : NPCKnifeThrower.KNIFE_ORIENTATION), KNIFE_RADIUS, true,150f,
                Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(0), MathHelper.ToRadians(17), MathHelper.ToRadians(0)));

            m_second_thrown = true;
        }
        #endregion

        #region STATES METHODS
        /// <summary>
        /// Unlike the knife thrower, it does not wait for a projectile here: it puts the first
        /// model back in the hand, shows it and clears the reference right away.
        /// </summary>
        protected override void StateStandBegin()
        {
            m_avatar.PlayAnimation(0, true, 0.08f);
            m_avatar.RemoveCurrentAnimationCallback(EvAnimationEventName.AnimationEventName_OnEnd);
            m_avatar.CurrentAnimationSpeedFactor = 1.0f;
            m_avatar.SetCarriedObject(m_weapon_model, m_weapon_offset, m_weapon_bone);
            m_weapon_model.Visible = true;
            m_knife_projectile = null;
        }

        /// <summary>
        /// Skips the base stand update and approaches or attacks on every frame.
        /// </summary>
        protected override void StateStandUpdate(GameTime a_game_time)
        {
            GetCloseAndAttack();
        }

        /// <summary>
        /// Kills a live second boomerang, since the base version only handles the first. After the
        /// base death handling, it restores full life and plays a level cue. For example, level 7
        /// gives "Boss" + 7 % 5 = "Boss2".
        /// </summary>
        protected override void StateDeadEnd()
        {
            if (m_boomerang_projectile != null && m_boomerang_projectile.IsAlive)
            {
                m_boomerang_projectile.Kill();
            }

            base.StateDeadEnd();

            m_total_life = StartLife;

            m_engine.SoundManager.Play3DCue("Boss" + m_manager.Game.CurrentLevel % 5, this);
        }
        #endregion

        #region Data
        /// <summary>
        /// Contains every animation index this class plays (0, 30, 31, 32, 33 and 35).
        /// </summary>
        public static readonly int[] NPC_BOOMERANG_ANIMATION_ARRAY = new int[] 
            {   
                0
                , 4
                , 9
                , 17
                , 18
                , 28
                , 29
                // BoomerangThrower
                , 31
                , 30
                , 33
                , 32
                , 35
            };
        #endregion
    }
}
