/*
 * Drives the player-controlled fighter in a side-scrolling brawler: a finite state machine turns
 * gamepad input into walking, crouching, jumping and attack animations, and moves the avatar along
 * the level's Z axis. Attack states tell the game when an attack starts and ends, and animation
 * event callbacks sample the striking bone at two events to send a strike segment to the game.
 * Incoming damage arrives through OnHit and its wrappers, which lower life, choose a hit-reaction
 * or KO state and manage the low-life heartbeat cue. Update runs the state machine first, then the
 * collision skin and particle trails, then draws the HUD. Initialize must run before Update or any
 * hit, because it creates the particle emitters that those paths use.
 */
namespace AvatarKungFu.Games.GameObjects
{
    #region Using Directives

    using Calvovio;
    using Calvovio.EvHelpers;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Graphics;

    using System;
    using System.Diagnostics;
    using System.Text;

    using Calvovio.EvCameras;
    using Calvovio.EvDebug;
    using Calvovio.EvFiniteStateMachine;
    using Calvovio.EvGameEntity.EvAvatar;
    using Calvovio.EvGraphics;
    using Calvovio.EvGraphics.Ev2DItems;
    using Calvovio.EvGraphics.EvParticles;
    using Calvovio.EvInput;
    using EvSharedStruct;
    using Calvovio.EvSound;

    #endregion Using Directives

    /// <summary>
    /// The game component that owns one player's avatar. It is the owner object of its own state
    /// machine and the 3D audio emitter for its cues, and the game reaches it for collision tests,
    /// damage, scoring and cinematic transitions.
    /// </summary>
    internal class Hero : DrawableGameComponent, IEvFSMObject, EvIAudioEmitter
    {
        #region Constants

        /// <summary>
        /// Cue and content asset names, and HUD screen rectangles and text positions in pixels. The
        /// avatar icon sits left of the life bar, and the credit icons go in a row under it.
        /// </summary>
        private readonly string SWOOSH_SOUND_FILENAME = "Swoosh";
        private readonly string LIFE_BAR_FILE_NAME = "Hud/Hero_life_bar";
        private readonly string LIFE_BAR_BACK_FILE_NAME = "Hud/Hero_life_bar_fond";
        private readonly string LIFE_ICON_FILE_NAME = "Hud/life_icon";

        private readonly Rectangle LIFE_BAR_RECTANGLE = new Rectangle(225, 540, 360, 65);
        private readonly Rectangle LIFE_ICON_RECTANGLE = new Rectangle(225, 625, 30, 30);
        private readonly Rectangle AVATAR_ICON_RECTANGLE = new Rectangle(135, 547, 75, 75);
        private readonly Vector2 SCORE_POSITION = new Vector2(640, 650);
        private readonly Vector2 MULTIPLICATOR_POSITION = new Vector2(1100, 150);

        /// <summary>
        /// Camera settings passed to the camera manager: yaw and pitch in degrees, distance in
        /// world units, and an upward shift of the point the camera aims at on the avatar.
        /// </summary>
        private const float DEFAULT_CAMERA_YAW = 90.0f;
        private const float DEFAULT_CAMERA_PITCH = 37.0f;
        private const float DEFAULT_CAMERA_DISTANCE = 6.0f;
        private static readonly Vector3 DEFAULT_CAMERA_OFFSET_ON_TARGET = new Vector3(0.0f, 5.0f, 0.0f);
        private static readonly Vector3 START_CAMERA_POSITION = new Vector3(-10.0f, 0.0f, 0.0f);
        private static readonly Vector3 START_CAMERA_TARGET_POSITION = new Vector3(0.0f, 0.0f, 0.0f);

        /// <summary>
        /// Blend times in seconds used when one animation cross-fades into the next.
        /// </summary>
        private const float DEFAULT_BLEND_TIME_TO_CROUCH = 0.08f;
        private const float DEFAULT_BLEND_TIME_TO_UNCROUCH = 0.08f;
        private const float DEFAULT_BLEND_TIME_TO_STAND = 0.08f;
        private const float DEFAULT_BLEND_TIME_TO_WALK = 0.08f;
        private const float DEFAULT_BLEND_TIME_TO_DIE = 0.08f;

        /// <summary>
        /// World units per second, used for walking, the level walk-in and the end cinematic; at 60
        /// frames per second it moves about 0.0375 units per frame.
        /// </summary>
        public const float AVATAR_WALK_SPEED = 2.25f;

        private const float AVATAR_JUMP_SPEED = 2.25f;
        private const float DEFAULT_BLEND_TIME_TO_JUMP = 0.08f;
        private const float DEFAULT_BLEND_TIME_TO_PUNCH = 0.08f;
        private const float DEFAULT_BLEND_TIME_TO_KICK = 0.08f;
        private const float DEFAULT_BLEND_TIME_TO_JUMP_KICK = 0.08f;
        private const float DEFAULT_BLEND_TIME_TO_JUMP_PUNCH = 0.08f;
        private const float DEFAULT_BLEND_TIME_TO_JUMP_DOWNWARD = 0.08f;

        /// <summary>
        /// Added to the stored hit position both when the hit particles start and on every Update,
        /// so the effect stays at the same offset from where the hit landed.
        /// </summary>
        private static readonly Vector3 FX_offset = new Vector3(0.3f, 0.0f, 0.0f);

        /// <summary>
        /// Per-animation speed factors written to CurrentAnimationSpeedFactor when each attack
        /// starts; 1.0 plays the clip at its normal rate.
        /// </summary>
        private const float ON_PLAYER_PUNCH_TIME = 0.5f;
        public const float HERO_PUNCH_SPEED_FACTOR = 1.0f;
        public const float HERO_CROUCHED_PUNCH_SPEED_FACTOR = 1.0f;
        public const float HERO_CROUCHED_KICK_SPEED_FACTOR = 1.0f;
        public const float HERO_JUMP_PUNCH_SPEED_FACTOR = 1.0f;
        public const float HERO_JUMP_KICK_SPEED_FACTOR = 1.0f;
        public const float HERO_JUMP_SPEED_FACTOR = 1.0f;
        public const float HERO_KICK_SPEED_FACTOR = 1.0f;
        public const float DISTANCE_TO_WALK = 5.0f;

        /// <summary>
        /// Bone indices for the strike trail and strike segments. They also index
        /// m_tmp_bones_transforms, so each must stay below its length of 71.
        /// </summary>
        private const AvatarBone HERO_KICK_BONE = (AvatarBone)11;
        private const AvatarBone HERO_CROUCH_KICK_BONE = (AvatarBone)15;
        private const AvatarBone HERO_PUNCH_BONE = (AvatarBone)42;
        private const AvatarBone HERO_CROUCH_PUNCH_BONE = (AvatarBone)49;

        #endregion Constants

        #region Attack constants

        /// <summary>
        /// Damage values passed to the game with each strike segment. The same amount later feeds
        /// AddScoreOnHit, which turns damage into points.
        /// </summary>
        private const int CROUCH_KICK_DAMAGES = 11;
        private const int CROUCH_PUNCH_DAMAGES = 15;
        private const int HIGH_KICK_DAMAGES = 20;
        private const int HIGH_PUNCH_DAMAGES = 30;
        private const int JUMP_KICK_DAMAGES = 40;
        private const int JUMP_PUNCH_DAMAGES = 60;
        /// <summary>
        /// Score multiplier. Jump attacks raise it in AddScoreOnHit, and any hit taken, death or
        /// death-state exit sets it back to 1.
        /// </summary>
        private int m_multiplicator = 1;
        /// <summary>
        /// Full life. The life bar shows m_total_life as a fraction of this value.
        /// </summary>
        private const float DEFAULT_TOTAL_LIFE = 1000.0f;

        #endregion

        #region States

        /// <summary>
        /// The state machine and one state per behaviour, all created in CreateStates. Two hit
        /// states share their update and end handlers and differ only in the animation they start.
        /// </summary>
        private EvFSMTemplate<Hero> m_FSM;
        private EvStateTemplate<Hero> m_state_crouch;
        private EvStateTemplate<Hero> m_state_crouch_kick;
        private EvStateTemplate<Hero> m_state_crouch_punch;
        protected EvStateTemplate<Hero> m_state_dead;
        private EvStateTemplate<Hero> m_state_hit_up;
        private EvStateTemplate<Hero> m_state_hit_down;
        private EvStateTemplate<Hero> m_state_hit_crouched;
        private EvStateTemplate<Hero> m_state_jump;
        private EvStateTemplate<Hero> m_state_kick;
        private EvStateTemplate<Hero> m_state_punch;
        private EvStateTemplate<Hero> m_state_stand;
        private EvStateTemplate<Hero> m_state_start_level;
        private EvStateTemplate<Hero> m_state_cinematic_start_game;
        private EvStateTemplate<Hero> m_state_cinematic_end_game;
        private EvStateTemplate<Hero> m_state_end_level;
        private EvStateTemplate<Hero> m_state_walk;

        #endregion States

        #region Attributes

        /// <summary>
        /// Spheres placed on the avatar's body parts; CollideWith tests against them, and Update
        /// refreshes them each frame.
        /// </summary>
        private AvatarCollisionSkin m_collision_skin;

        private EvEngine m_engine;
        /// <summary>
        /// Set when a jump begins with a horizontal direction held; StateJumpUpdate then keeps
        /// moving the avatar, and StateJumpEnd clears it.
        /// </summary>
        private bool m_forward_jump;

        private BaseGame m_game;

        /// <summary>
        /// Last hit position. Update keeps the hit emitter there, plus FX_offset, after PlayHitFX
        /// or PlayPipeHitFX sets it.
        /// </summary>
        private Vector3 m_hit_pos;
        private EvParticlesSystem m_hit_particles_system;
        private EvParticlesEmitter m_hit_particles_emitter;

        /// <summary>
        /// True from the start of the level walk-in until the avatar has walked DISTANCE_TO_WALK;
        /// IsPlayingCinematic reports it.
        /// </summary>
        private bool m_is_playing_cinematic;

        #region Life

        /// <summary>
        /// Current life; starts full and is reset to full when a level starts. OnHit subtracts from
        /// it and nothing clamps it at zero.
        /// </summary>
        private float m_total_life = DEFAULT_TOTAL_LIFE;
        private EvProgressBar m_life_bar;
        private EvTexture m_life_background;
        private EvProgressBar m_life_icon;

        #endregion Life

        /// <summary>
        /// Scratch buffer that GetWorldTransformsAtEvent fills with per-bone world matrices. Every
        /// strike callback overwrites it, so values have to be copied out before the next fill.
        /// </summary>
        private Matrix[] m_tmp_bones_transforms = new Matrix[71];
        private EvAvatar m_player_avatar;

        private PlayerIndex m_player_index;

        private EvParticlesSystem m_strike_system;

        private EvParticlesEmitter m_strike_emitter;
        /// <summary>
        /// World matrix of m_strike_bone, refreshed each Update; the strike trail emitter takes its
        /// orientation and translation from it.
        /// </summary>
        private Matrix m_strike_frame;
        /// <summary>
        /// Bone the strike trail follows. Each attack's begin method sets it, and
        /// OnPlayerStartStrikeCB and Update read it.
        /// </summary>
        private AvatarBone m_strike_bone;
        /// <summary>
        /// Stroke that brought life to zero; StateDeadBegin reads it to pick a KO animation. Die
        /// does not set it, so a death from Die reuses the last stored stroke.
        /// </summary>
        protected BaseGame.StrokeType m_dead_on_stroke_type;
        /// <summary>
        /// Reused text buffers for the score and multiplier HUD; they are cleared and refilled each
        /// frame instead of building new strings.
        /// </summary>
        private StringBuilder text_score = new StringBuilder(10);
        private StringBuilder text_mul = new StringBuilder(3);

        /// <summary>
        /// Enemy chosen when an attack or jump begins; the update handlers keep turning the hero
        /// toward it while the state lasts.
        /// </summary>
        private NPCBase m_targeted_npc;
        /// <summary>
        /// Jump input flags. Once m_jump_finishing is set, later button presses during the jump are
        /// ignored; the two "asked" flags record which follow-up attack was requested.
        /// </summary>
        private bool m_jump_finishing;
        private bool m_jump_punch_asked;
        private bool m_kick_punch_asked;
        #endregion Attributes

        #region Callbacks

        /// <summary>
        /// Delegates made once in the constructor and registered on animation events; reusing them
        /// avoids creating a new delegate each time an attack registers its callbacks.
        /// </summary>
        private EvAvatarAnimation.AnimationCallBack _EndCrouchKickCB;
        private EvAvatarAnimation.AnimationCallBack _OnPlayerCrouchKickCB;
        private EvAvatarAnimation.AnimationCallBack _OnPlayerStartStrikeCB;
        private EvAvatarAnimation.AnimationCallBack _EndCrouchPunchCB;
        private EvAvatarAnimation.AnimationCallBack _OnPlayerCrouchPunchCB;
        private EvAvatarAnimation.AnimationCallBack _EndOfDeathCB;
        private EvAvatarAnimation.AnimationCallBack _EndHitCrouchedCB;
        private EvAvatarAnimation.AnimationCallBack _EndHitCB;
        private EvAvatarAnimation.AnimationCallBack _EndJumpUpwardCB;
        private EvAvatarAnimation.AnimationCallBack _EndJumpLevelOffCB;
        private EvAvatarAnimation.AnimationCallBack _EndJumpPunchCB;
        private EvAvatarAnimation.AnimationCallBack _OnPlayerJumpPunchCB;
        private EvAvatarAnimation.AnimationCallBack _EndJumpKickCB;
        private EvAvatarAnimation.AnimationCallBack _OnPlayerJumpKickCB;
        private EvAvatarAnimation.AnimationCallBack _EndKickCB;
        private EvAvatarAnimation.AnimationCallBack _OnPlayerKickCB;
        private EvAvatarAnimation.AnimationCallBack _EndPunchCB;
        private EvAvatarAnimation.AnimationCallBack _OnPlayerPunchCB;

        #endregion Callbacks

        #region Properties

        public EvAvatar Avatar
        {
            get { return m_player_avatar; }
        }

        /// <summary>
        /// Sign of the avatar's facing along Z: negative when facing -Z (yaw 0), positive when
        /// facing +Z (yaw 180).
        /// </summary>
        public float HeroDirection
        {
            get { return (m_player_avatar.World.Forward.Z); }
        }

        /// <summary>
        /// True in the plain crouch state and both crouch attack states, but not in the crouched
        /// hit-reaction state; OnHit uses it to choose the crouched hit reaction.
        /// </summary>
        public bool IsCrouched
        {
            get { return (m_FSM.IsState(m_state_crouch) || m_FSM.IsState(m_state_crouch_kick) || m_FSM.IsState(m_state_crouch_punch)); }
        }

        internal BoundingSphere LeftFistBSphere
        {
            get { return m_collision_skin.m_fist_left; }
        }

        internal BoundingSphere LeftElbowBSphere
        {
            get { return m_collision_skin.m_elbow_left; }
        }

        /// <summary>
        /// Read-only here; only AddScoreOnHit raises the multiplier.
        /// </summary>
        public int Multiplicator
        {
            get { return (m_multiplicator); }
        }

        public PlayerIndex PlayerIndex
        {
            get { return (m_player_index); }
        }

        /// <summary>
        /// Writes go straight to the avatar, bypassing the state machine; movement code elsewhere
        /// edits World.M43 instead.
        /// </summary>
        public Vector3 Position
        {
            get { return (m_player_avatar.Position); }
            set { m_player_avatar.Position = value; }
        }

        public Matrix World
        {
            set { m_player_avatar.World = value; }
        }

        private Cue m_heart_beat;
        #region IAudioEmitter

        Vector3 EvIAudioEmitter.Forward
        {
            get { return (m_player_avatar.World.Forward); }
        }

        Vector3 EvIAudioEmitter.Up
        {
            get { return (m_player_avatar.World.Up); }
        }

        /// <summary>
        /// Reports no motion, so 3D cues played on this emitter get no Doppler shift.
        /// </summary>
        Vector3 EvIAudioEmitter.Velocity
        {
            get { return (Vector3.Zero); }
        }

        #endregion IAudioEmitter

        /// <summary>
        /// The setter stores the raw value; it does not start death or the heartbeat cue, which
        /// only OnHit does.
        /// </summary>
        public float Life
        {
            get { return (m_total_life); }
            set { m_total_life = value; }
        }

        public float Yaw
        {
            get { return (m_player_avatar.Yaw); }
            set { m_player_avatar.Yaw = value; }
        }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Builds the hero in an order that later calls depend on. States are created before
        /// anything can call StateInitial, HUD elements are only constructed here and loaded in
        /// LoadContent, and the particle emitters do not exist until Initialize.
        /// </summary>
        public Hero(EvEngine a_engine, EvAvatar a_player_avatar, BaseGame a_game, PlayerIndex a_player_index)
            : base(a_engine.Game)
        {
            m_engine = a_engine;
            m_player_avatar = a_player_avatar;
            // Initialize calls ScaleToMiddleAvatar again before the collision skin is fitted to
            // the avatar.
            m_player_avatar.ScaleToMiddleAvatar();
            m_game = a_game;
            m_player_index = a_player_index;
            CreateStates();
            m_collision_skin = new AvatarCollisionSkin();
            m_life_bar = new EvProgressBar(LIFE_BAR_FILE_NAME, m_engine.ScreenManager);
            m_life_icon = new EvProgressBar(LIFE_ICON_FILE_NAME, m_engine.ScreenManager);
            m_life_background = new EvTexture(LIFE_BAR_BACK_FILE_NAME, m_engine.ScreenManager);

            #region Delegates affecting

            // Binds each callback delegate field to its handler so the same instances are
            // registered on every attack.
            _EndCrouchKickCB = EndCrouchKickCB;
            _OnPlayerCrouchKickCB = OnPlayerCrouchKickCB;
            _OnPlayerStartStrikeCB = OnPlayerStartStrikeCB;
            _EndCrouchPunchCB = EndCrouchPunchCB;
            _OnPlayerCrouchPunchCB = OnPlayerCrouchPunchCB;
            _EndOfDeathCB = EndOfDeathCB;
            _EndHitCrouchedCB = EndHitCrouchedCB;
            _EndHitCB = EndHitCB;
            _EndJumpUpwardCB = EndJumpUpwardCB;
            _EndJumpLevelOffCB = EndJumpLevelOffCB;
            _EndJumpPunchCB = EndJumpPunchCB;
            _OnPlayerJumpPunchCB = OnPlayerJumpPunchCB;
            _EndJumpKickCB = EndJumpKickCB;
            _OnPlayerJumpKickCB = OnPlayerJumpKickCB;
            _EndKickCB = EndKickCB;
            _OnPlayerKickCB = OnPlayerKickCB;
            _EndPunchCB = EndPunchCB;
            _OnPlayerPunchCB = OnPlayerPunchCB;

            #endregion Delegates affecting
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Picks the opening state for the current level. Levels whose number is a multiple of 5
        /// start with the game-start cinematic; the others start with the walk-in. For example,
        /// level 3 goes to start level, while level 0 or 5 goes to the cinematic. EndOfDeathCB also
        /// calls it to restart after a death.
        /// </summary>
        public void StateInitial(GameTime a_GameTime)
        {
            if (m_game.CurrentLevel % 5 != 0)
                m_FSM.GoToState(m_state_start_level);
            else
                m_FSM.GoToState(m_state_cinematic_start_game);
        }

        #region DrawableGameComponent Methods

        /// <summary>
        /// Adds points for a landed strike as the truncated damage times 10 times the multiplier.
        /// Jump strokes raise the multiplier before scoring. Example: multiplier 1 and a jump punch
        /// for 60 gives multiplier 2 and 60*10*2 = 1200 points; a high punch for 30 at that
        /// multiplier then adds 600. Weapon and fire strokes add nothing.
        /// </summary>
        internal void AddScoreOnHit(BaseGame.StrokeType a_stroke_type, float a_damages_amount)
        {
            switch (a_stroke_type)
            {
                case BaseGame.StrokeType.JUMP_PUNCH:
                case BaseGame.StrokeType.JUMP_KICK:
                    ++m_multiplicator;
                    m_game.Score += ((int)a_damages_amount * 10 * m_multiplicator);
                    break;

                case BaseGame.StrokeType.HIGH_PUNCH:
                case BaseGame.StrokeType.HIGH_KICK:
                case BaseGame.StrokeType.CROUCH_PUNCH:
                case BaseGame.StrokeType.CROUCH_KICK:
                    m_game.Score += ((int)a_damages_amount * 10 * m_multiplicator);
                    break;
            }
            // Keeps the multiplier at least 1 whatever its value was on entry.
            if (m_multiplicator < 1)
                m_multiplicator = 1;
        }

        /// <summary>
        /// Registers begin, update and end handlers plus a debug name for every state. The end
        /// handler is where attack states tell the game their attack window has closed.
        /// </summary>
        private void CreateStates()
        {
            m_FSM = new EvFSMTemplate<Hero>(this);
            m_state_start_level = new EvStateTemplate<Hero>();
            m_state_start_level.Set(this, StateStartLevelBegin, StateStartLevelUpdate, StateStartLevelEnd, "STATE HERO START LEVEL");

            m_state_end_level = new EvStateTemplate<Hero>();
            m_state_end_level.Set(this, StateEndLevelBegin, StateEndLevelUpdate, StateEndLevelEnd, "STATE HERO END LEVEL");

            m_state_stand = new EvStateTemplate<Hero>();
            m_state_stand.Set(this, StateStandBegin, StateStandUpdate, StateStandEnd, "STATE HERO STAND");

            m_state_walk = new EvStateTemplate<Hero>();
            m_state_walk.Set(this, StateWalkBegin, StateWalkUpdate, StateWalkEnd, "STATE HERO WALK");

            m_state_crouch = new EvStateTemplate<Hero>();
            m_state_crouch.Set(this, StateCrouchBegin, StateCrouchUpdate, StateCrouchEnd, "STATE HERO CROUCHING");
            m_state_hit_up = new EvStateTemplate<Hero>();
            m_state_hit_up.Set(this, StateHitBegin, StateHitUpdate, StateHitEnd, "STATE HERO HIT UP");
            m_state_hit_down = new EvStateTemplate<Hero>();
            m_state_hit_down.Set(this, StateHitDownBegin, StateHitUpdate, StateHitEnd, "STATE HERO HIT DOWN");
            m_state_hit_crouched = new EvStateTemplate<Hero>();
            m_state_hit_crouched.Set(this, StateHitCrouchedBegin, StateHitCrouchedUpdate, StateHitCrouchedEnd, "STATE HERO HIT CROUCHED");
            m_state_crouch_kick = new EvStateTemplate<Hero>();
            m_state_crouch_kick.Set(this, StateCrouchKickBegin, StateCrouchKickUpdate, StateCrouchKickEnd, "STATE HERO CROUCH KICKING");
            m_state_crouch_punch = new EvStateTemplate<Hero>();
            m_state_crouch_punch.Set(this, StateCrouchPunchBegin, StateCrouchPunchUpdate, StateCrouchPunchEnd, "STATE HERO CROUCH PUNCHING");
            m_state_dead = new EvStateTemplate<Hero>();
            m_state_dead.Set(this, StateDeadBegin, StateDeadUpdate, StateDeadEnd, "STATE NPC DYING");
            m_state_jump = new EvStateTemplate<Hero>();
            m_state_jump.Set(this, StateJumpBegin, StateJumpUpdate, StateJumpEnd, "STATE HERO JUMPING");
            m_state_punch = new EvStateTemplate<Hero>();
            m_state_punch.Set(this, StatePunchBegin, StatePunchUpdate, StatePunchEnd, "STATE HERO PUNCHING");
            m_state_kick = new EvStateTemplate<Hero>();
            m_state_kick.Set(this, StateKickBegin, StateKickUpdate, StateKickEnd, "STATE HERO KICKING");

            m_state_cinematic_start_game = new EvStateTemplate<Hero>();
            m_state_cinematic_start_game.Set(this, StateCinematicStartGameBegin, StateCinematicStartGameUpdate, StateCinematicStartGameEnd, "STATE HERO CINEMATIC");
            m_state_cinematic_end_game = new EvStateTemplate<Hero>();
            m_state_cinematic_end_game.Set(this, StateCinematicEndGameBegin, StateCinematicEndGameUpdate, StateCinematicEndGameEnd, "STATE HERO CINEMATIC");
        }

        /// <summary>
        /// Draws the HUD from Update, but not in cinematic mode: life bar, one icon per remaining
        /// credit, the avatar picture, the score and, above x1, the multiplier.
        /// </summary>
        private void DisplayLife()
        {
            if (!m_game.IsCinematicMode())
            {
                m_life_background.RenderOnScreen(LIFE_BAR_RECTANGLE);
                // Bar fill is life over full life; for example 750 of 1000 fills 0.75, and a
                // negative life gives a negative fraction.
                m_life_bar.ProgressStatus = m_total_life / DEFAULT_TOTAL_LIFE;
                m_life_bar.RenderOnScreen(LIFE_BAR_RECTANGLE);
                for (int x = 0; x < m_game.CreditsCount; x++)
                {
                    Rectangle newR = LIFE_ICON_RECTANGLE;
                    // Icons step right by their width plus 2 pixels: x = 225, 257, 289 for three
                    // credits. A negative credit count draws none.
                    newR.X = newR.X + x * LIFE_ICON_RECTANGLE.Width + x * 2;
                    m_life_icon.RenderOnScreen(newR);
                }

                if (m_player_avatar.Picture != null)
                {
                    m_player_avatar.Picture.RenderOnScreen(AVATAR_ICON_RECTANGLE);
                }

                // Score as ten zero-padded digits, for example 1200 becomes "0000001200".
                text_score.Remove(0, text_score.Length);
                text_score.AppendFormat("{0:D10}", m_game.Score);
                m_engine.FontManager.DrawString(
                text_score.ToString(),
                SCORE_POSITION,
                new Color(5, 247, 69),
                EvFontManager.EvFontAlignment.Bottom_Left,
                1,
                1.0f);
                // The multiplier only shows above 1, as text such as "x3".
                if (m_multiplicator > 1)
                {
                    text_mul.Remove(0, text_mul.Length);
                    text_mul.AppendFormat("x{0}", m_multiplicator.ToString());
                     
                    m_engine.FontManager.DrawString(
                    text_mul.ToString(),
                    MULTIPLICATOR_POSITION,
                    Color.Tomato,
                    EvFontManager.EvFontAlignment.Bottom_Left,
                    0,
                    1.0f);
                }
            }
        }

 
        /// <summary>
        /// Turns the hero to face an enemy each frame during attacks and jumps. It does nothing for
        /// a null or dead target and for the two excluded NPC types, so the hero keeps its current
        /// facing against those.
        /// </summary>
        public void LookAtNPC(NPCBase a_npc)
        {
            if (null != a_npc
                && !a_npc.IsDead
                && a_npc.NPCType != SpwanConfigSettings.NPCType.NPC_ISIS
                && a_npc.NPCType != SpwanConfigSettings.NPCType.NPC_FIGHTER)
            {
                // CreateLookAt builds a view matrix whose rotation is the inverse of facing the
                // target; after it is assigned as the world matrix, negating the yaw reverses that
                // turn about the up axis.
                Matrix look = Matrix.CreateLookAt(m_game.HeroPosition, a_npc.Position, Vector3.Up);
                look.Translation = m_game.HeroPosition;
                m_game.Hero.World = look;
                m_game.Hero.Yaw = -m_game.Hero.Yaw;
            }
        }
 
        /// <summary>
        /// Applies damage from any stroke, but only while the hero is not dead; hits on a dead hero
        /// are ignored entirely. Every accepted hit resets the multiplier and stops the strike
        /// trail, even when it starts no reaction.
        /// </summary>
        internal void OnHit(BaseGame.StrokeType a_attack_type, float a_damages_done, ref Vector3 a_collision_point)
        {
            // Fist and kick strokes only lower life. Saw, knife and bat hits can also start a hit
            // reaction, and fire plays the pipe hit effect.
            if (!m_FSM.IsState(m_state_dead))
            {
                switch (a_attack_type)
                {
                    case BaseGame.StrokeType.CROUCH_PUNCH:
                    case BaseGame.StrokeType.CROUCH_KICK:
                    case BaseGame.StrokeType.HIGH_PUNCH:
                    case BaseGame.StrokeType.HIGH_KICK:
                    case BaseGame.StrokeType.JUMP_KICK:
                    case BaseGame.StrokeType.JUMP_PUNCH:
                        m_total_life -= a_damages_done;
                        break;
                    case BaseGame.StrokeType.SAW_HIT:
                    case BaseGame.StrokeType.KNIFE_HIT:
                    case BaseGame.StrokeType.BAT_HIT:
                        m_total_life -= a_damages_done;
                        // A reaction only starts if the hero survives and is not already reacting
                        // or jumping, so repeated hits never restart a reaction or cut a jump
                        // short.
                        if (m_total_life > 0.0f && !m_FSM.IsState(m_state_hit_up) && !m_FSM.IsState(m_state_hit_down) && !m_FSM.IsState(m_state_hit_crouched) && !m_FSM.IsState(m_state_jump))
                        {
                            // Crouching takes the crouched reaction. Otherwise a collision point
                            // above half the avatar height takes the high reaction: with height
                            // 1.8, Y = 1.0 gives 2.0 > 1.8, so the high one; Y = 0.5 takes the low
                            // one.
                            if (IsCrouched)
                            {
                                m_FSM.GoToState(m_state_hit_crouched);
                            }
                            else if (2.0f * a_collision_point.Y > m_player_avatar.Height)
                            {
                                m_FSM.GoToState(m_state_hit_up);
                            }
                            else
                                m_FSM.GoToState(m_state_hit_down);
                        }
                        break;

                    case BaseGame.StrokeType.FIRE_HIT:
                        m_total_life -= a_damages_done;
                        PlayPipeHitFX(a_collision_point);
                        break;
                }

                // Life reaching zero kills, and the stroke type is stored so the dead state can
                // pick a matching KO animation.
                if (m_total_life <= 0.0f)
                {
                    m_dead_on_stroke_type = a_attack_type;
                    m_FSM.GoToState(m_state_dead);
                }
                else
                    if (m_total_life < 100.0f)
                    {
                        // Starts the heartbeat below 100 life only if no cue exists or the last
                        // one stopped, so repeated low-life hits do not stack cues. The cue is
                        // stopped when the hero dies or enters a level, cinematic or end-of-level
                        // state.
                        if (null == m_heart_beat || !m_heart_beat.IsPlaying)
                        {
                            m_heart_beat = m_engine.SoundManager.Play2DCue("LowLife");
                        }

                    }
                m_multiplicator = 1;
                m_strike_emitter.Stop();
            }
        }

        /// <summary>
        /// Called when the player is hit by a projectile and takes damage.
        /// </summary>
        /// <param name="a_damage_amount"></param>
        /// <param name="a_collision_point"></param>
        internal void OnProjectileHit(int a_damage_amount, ref Vector3 a_collision_point)
        {
            // Projectiles count as knife hits, so they can start a hit reaction as well as
            // lowering life.
            OnHit(BaseGame.StrokeType.KNIFE_HIT, a_damage_amount, ref a_collision_point);
        }

        private bool PlayerCanGoForward()
        {
            return m_game.CanPlayerGoForward();
        }

        /// <summary>
        /// Plays the hit and damage FX for a player
        /// </summary>
        /// <param name="a_position"></param>
        public void PlayHitFX(Vector3 a_position)
        {
            // Storing the position lets Update keep the emitter at the hit point each frame; the
            // avatar's body type picks the male or female cue, played as a 3D cue from this hero.
            m_hit_pos = a_position;
            m_hit_particles_emitter.Start(m_hit_pos + FX_offset, m_engine.GameTime);

            if (m_player_avatar.GetGender() == AvatarBodyType.Male)
                m_engine.SoundManager.Play3DCue("HeroHit", this);
            else
                m_engine.SoundManager.Play3DCue("hitHeroFemale", this);
        }

        /// <summary>
        /// Same as PlayHitFX but with the pipe cues; OnHit uses it for fire hits, while the
        /// CollideWith overloads use PlayHitFX.
        /// </summary>
        public void PlayPipeHitFX(Vector3 a_position)
        {
            m_hit_pos = a_position;
            m_hit_particles_emitter.Start(m_hit_pos + FX_offset, m_engine.GameTime);

            if (m_player_avatar.GetGender() == AvatarBodyType.Male)
                m_engine.SoundManager.Play3DCue("HeroHitPipe", this);
            else
                m_engine.SoundManager.Play3DCue("hitHeroFemalePipe", this);
        }

        #region Sound management

        private void PlaySwooshSound()
        {
            m_engine.SoundManager.Play3DCue(SWOOSH_SOUND_FILENAME, this);
        }

        #endregion Sound management

        /// <summary>
        /// Switches camera 0 to free focus at yaw 90, pitch 37 and distance 6, following the avatar
        /// with the target shifted 5 units up. The fresh GameTime passes zero elapsed time to the
        /// camera change.
        /// </summary>
        private void SetCameraLockOnHero()
        {
            // the game camera manager
            EvCameraData start = new EvCameraData(Vector3.Zero, Vector3.Zero, DEFAULT_CAMERA_YAW, DEFAULT_CAMERA_PITCH, 
                DEFAULT_CAMERA_DISTANCE, false);
            m_engine.GetCameraManager(0).SetNextCameraState(EvCameraManager.CameraType.FreeFocus, new GameTime(), start);

            m_engine.GetCameraManager(0).AvatarTarget = m_player_avatar;
            m_engine.GetCameraManager(0).TargetShift = DEFAULT_CAMERA_OFFSET_ON_TARGET;
        }

        /// <summary>
        /// Same camera setup as SetCameraLockOnHero, but with no avatar to follow.
        /// </summary>
        private void SetCameraStartLevel()
        {
            // the game camera manager
            EvCameraData start = new EvCameraData(Vector3.Zero, Vector3.Zero, DEFAULT_CAMERA_YAW, DEFAULT_CAMERA_PITCH, 
                DEFAULT_CAMERA_DISTANCE, false);
            m_engine.GetCameraManager(0).SetNextCameraState(EvCameraManager.CameraType.FreeFocus, new GameTime(), start);

            m_engine.GetCameraManager(0).AvatarTarget = null;
            m_engine.GetCameraManager(0).TargetShift = DEFAULT_CAMERA_OFFSET_ON_TARGET;
        }

        /// <summary>
        /// Ends the walk-in: the camera follows the hero, standing control begins and the arrow is
        /// told to stop.
        /// </summary>
        internal void StartLevel()
        {
            SetCameraLockOnHero();

            m_FSM.GoToState(m_state_stand);

            m_game.StopArrow();
        }

        #endregion DrawableGameComponent Methods

        #region States

        #region State crouch

        /// <summary>
        /// The crouch loops until the update handler leaves the state.
        /// </summary>
        private void StateCrouchBegin()
        {
            m_player_avatar.PlayAnimation((int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.Crouch, true, DEFAULT_BLEND_TIME_TO_CROUCH);
        }

        /// <summary>
        /// Input priority while crouched: kick, then punch, then standing up once down is released,
        /// then turning in place. Left and right only change facing; there is no crouched movement.
        /// </summary>
        private void StateCrouchUpdate(GameTime a_game_time)
        {
            // Hit : kick or punch
            if (EvGamePadsManager.GetGamePad(m_player_index).AJustPressed)
                m_FSM.GoToState(m_state_crouch_kick);
            else
                if (EvGamePadsManager.GetGamePad(m_player_index).XJustPressed)
                    m_FSM.GoToState(m_state_crouch_punch);
            // Anything else -> stand up
                else
                    // If the player tries to stand up :
                    if (!EvGamePadsManager.GetGamePad(m_player_index).DownPressed
                        && !EvGamePadsManager.GetGamePad(m_player_index).LeftStickDownPressed)
                    {
                        // Standing up wins over turning, so releasing down while pushing right
                        // goes to stand without changing yaw.
                        m_FSM.GoToState(m_state_stand);
                        return;
                    }
                    else
                        if ((EvGamePadsManager.GetGamePad(m_player_index).RightPressed || EvGamePadsManager.GetGamePad(m_player_index).LeftStickRightPressed))
                        {
                            // Yaw 0 faces -Z and yaw 180 faces +Z, matching the sign tests in the
                            // walk and jump code.
                            m_player_avatar.Yaw = 0.0f;
                            return;
                        }
                        else
                            if ((EvGamePadsManager.GetGamePad(m_player_index).LeftPressed || EvGamePadsManager.GetGamePad(m_player_index).LeftStickLeftPressed))
                            {
                                m_player_avatar.Yaw = 180.0f;
                            }
        }

        private void StateCrouchEnd()
        {
        }

        #endregion State crouch

        #region State dead

        /// <summary>
        /// Stops the heartbeat cue at once, then picks a KO animation from the stroke that killed.
        /// Only the four fist and kick strokes have their own animation; jump strokes, weapons and
        /// fire use the generic KO.
        /// </summary>
        private void StateDeadBegin()
        {
            if (null != m_heart_beat && !m_heart_beat.IsDisposed && m_heart_beat.IsPlaying)
            {
                m_heart_beat.Stop(AudioStopOptions.Immediate);
            }
            int index = (int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.HeroKO;
            switch (m_dead_on_stroke_type)
            {
                case BaseGame.StrokeType.HIGH_PUNCH:
                    index = (int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.HeroKOHighPunch;
                    break;
                case BaseGame.StrokeType.HIGH_KICK:
                    index = (int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.HeroKOHighKick;
                    break;
                case BaseGame.StrokeType.CROUCH_KICK:
                    index = (int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.HeroKOCrouchKick;
                    break;
                case BaseGame.StrokeType.CROUCH_PUNCH:
                    index = (int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.HeroKOCrouchPunch;
                    break;
            }

            // The clip does not loop, so its End event fires once and EndOfDeathCB decides between
            // restarting and game over.
            m_player_avatar.PlayAnimation(index, false, DEFAULT_BLEND_TIME_TO_DIE);
            m_player_avatar.SetNextAnimationCallback(EvAnimationEventName.End, _EndOfDeathCB);

            m_player_avatar.CurrentAnimationSpeedFactor = 1.0f;

            // Stops both emitters and resets the multiplier so no trail or bonus carries over into
            // a restart.
            m_hit_particles_emitter.Stop();
            m_strike_emitter.Stop();
            m_multiplicator = 1;
        }

        private void StateDeadUpdate(GameTime a_game_time)
        {
        }

        protected virtual void StateDeadEnd()
        {
            m_multiplicator = 1;
        }

        /// <summary>
        /// Removes its own End callback first so it cannot fire again, then spends a credit.
        /// Credits 1 becomes 0 and the level restarts; credits 0 becomes -1 and the game ends.
        /// </summary>
        private void EndOfDeathCB()
        {
            m_player_avatar.RemoveCurrentAnimationCallback(EvAnimationEventName.End);
            m_game.CreditsCount--;

            if (m_game.CreditsCount >= 0)
            {
                // Start the level
                StateInitial(new GameTime());
                // The hero's opening state is chosen first, then the game restarts its own level
                // flow.
                m_game.StateInitial(new GameTime());
            }
            else
            {
                m_game.GameOver();
            }
        }

        #endregion State dead

        #region State crouch kick

        /// <summary>
        /// Crouch kick: picks a target, plays the clip once and wires three events. End1 starts the
        /// trail, End2 resolves the strike and End returns to crouch. The game is told the attack
        /// began here and ended in StateCrouchKickEnd.
        /// </summary>
        private void StateCrouchKickBegin()
        {
            m_targeted_npc = m_game.HeroLookAtFirstThreath();
            m_player_avatar.PlayAnimation((int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.HeroCrouchedKick,
                                          false);
            m_player_avatar.SetCurrentAnimationCallback(EvAnimationEventName.End, _EndCrouchKickCB);
            m_player_avatar.SetCurrentAnimationCallback(EvAnimationEventName.End2, _OnPlayerCrouchKickCB);
            m_player_avatar.SetCurrentAnimationCallback(EvAnimationEventName.End1, _OnPlayerStartStrikeCB);

            m_player_avatar.CurrentAnimationSpeedFactor = HERO_CROUCHED_KICK_SPEED_FACTOR;

            PlaySwooshSound();
            // The bone must be set here because OnPlayerStartStrikeCB and Update read it once End1
            // fires.
            m_strike_bone = HERO_CROUCH_KICK_BONE;
            m_game.HeroHighAttackBegin(Position, BaseGame.StrokeType.CROUCH_KICK);
        }

        private void StateCrouchKickUpdate(GameTime a_game_time)
        {
            LookAtNPC(m_targeted_npc);
        }

        /// <summary>
        /// Runs whenever the state is left, so the game hears the attack ended even when a hit
        /// reaction interrupts it.
        /// </summary>
        private void StateCrouchKickEnd()
        {
            m_game.HeroHighAttackEnd(Position);
        }

        private void EndCrouchKickCB()
        {
            m_FSM.GoToState(m_state_crouch);
        }

        /// <summary>
        /// Turns the kick into a strike segment. The bone's world position is read at the End1 and
        /// End2 events, and the line between them goes to the game with the stroke type and damage,
        /// where hits are resolved.
        /// </summary>
        private void OnPlayerCrouchKickCB()
        {
            Matrix world = Matrix.Identity;
            AvatarBone dwWorldBoneFrame = HERO_CROUCH_KICK_BONE;
            m_player_avatar.GetWorldTransformsAtEvent(EvAnimationEventName.End1, ref m_tmp_bones_transforms);
            // Vector3 is a value type, so p1 keeps the End1 position after the next call refills
            // the shared buffer.
            Vector3 p1 = m_tmp_bones_transforms[(int)dwWorldBoneFrame].Translation;
            m_player_avatar.GetWorldTransformsAtEvent(EvAnimationEventName.End2, ref m_tmp_bones_transforms);
            Vector3 p2 = m_tmp_bones_transforms[(int)dwWorldBoneFrame].Translation;
            m_game.PlayerStrike(p1, p2, BaseGame.StrokeType.CROUCH_KICK, CROUCH_KICK_DAMAGES);
            // The trail stops once the strike is resolved; Update keeps moving it along the bone
            // until then.
            m_strike_emitter.Stop();
        }

        #endregion State crouch kick

        #region State crouch punch

        /// <summary>
        /// Crouch punch: same event wiring and game notifications as the crouch kick, with its own
        /// clip, bone and stroke type.
        /// </summary>
        private void StateCrouchPunchBegin()
        {
            m_targeted_npc = m_game.HeroLookAtFirstThreath();
            m_player_avatar.PlayAnimation((int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.HeroCrouchedPunch,
                                          false);
            m_player_avatar.SetCurrentAnimationCallback(EvAnimationEventName.End, _EndCrouchPunchCB);
            m_player_avatar.SetCurrentAnimationCallback(EvAnimationEventName.End2, _OnPlayerCrouchPunchCB);
            m_player_avatar.SetCurrentAnimationCallback(EvAnimationEventName.End1, _OnPlayerStartStrikeCB);
            m_player_avatar.CurrentAnimationSpeedFactor = HERO_CROUCHED_PUNCH_SPEED_FACTOR;
            PlaySwooshSound();
            m_strike_bone = HERO_CROUCH_PUNCH_BONE;
            m_game.HeroHighAttackBegin(Position, BaseGame.StrokeType.CROUCH_PUNCH);
        }

        private void StateCrouchPunchUpdate(GameTime a_game_time)
        {
            LookAtNPC(m_targeted_npc);
        }

        private void StateCrouchPunchEnd()
        {
            m_game.HeroHighAttackEnd(Position);
        }

        private void EndCrouchPunchCB()
        {
            m_FSM.GoToState(m_state_crouch);
        }

        /// <summary>
        /// Same segment sampling as OnPlayerCrouchKickCB, using the crouch punch bone and damage.
        /// </summary>
        private void OnPlayerCrouchPunchCB()
        {
            Matrix world = Matrix.Identity;
            AvatarBone dwWorldBoneFrame = HERO_CROUCH_PUNCH_BONE;
            m_player_avatar.GetWorldTransformsAtEvent(EvAnimationEventName.End1, ref m_tmp_bones_transforms);
            Vector3 p1 = m_tmp_bones_transforms[(int)dwWorldBoneFrame].Translation;
            m_player_avatar.GetWorldTransformsAtEvent(EvAnimationEventName.End2, ref m_tmp_bones_transforms);
            Vector3 p2 = m_tmp_bones_transforms[(int)dwWorldBoneFrame].Translation;
            m_game.PlayerStrike(p1, p2, BaseGame.StrokeType.CROUCH_PUNCH, CROUCH_PUNCH_DAMAGES);
            m_strike_emitter.Stop();
        }

        #endregion State crouch punch

        #region State hit crouched

        /// <summary>
        /// Crouched hit reaction: plays once, then returns to crouch. It reuses the kick blend time
        /// and stops any trail from an interrupted attack.
        /// </summary>
        private void StateHitCrouchedBegin()
        {
            m_player_avatar.PlayAnimation((int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.HeroHitCrouched,
                                          false, DEFAULT_BLEND_TIME_TO_KICK);
            m_player_avatar.SetNextAnimationCallback(EvAnimationEventName.End, _EndHitCrouchedCB);
            m_player_avatar.CurrentAnimationSpeedFactor = 1.0f;
            m_strike_emitter.Stop();
        }

        private void StateHitCrouchedUpdate(GameTime a_game_time)
        {
        }

        private void StateHitCrouchedEnd()
        {
        }

        private void EndHitCrouchedCB()
        {
            m_FSM.GoToState(m_state_crouch);
        }

        #endregion State hit crouched

        #region State hit up or down.

        /// <summary>
        /// Low and high hit reactions differ only in their clip; both return to stand through
        /// EndHitCB.
        /// </summary>
        private void StateHitDownBegin()
        {
            m_player_avatar.PlayAnimation((int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.HeroHitDown,
                                          false, DEFAULT_BLEND_TIME_TO_KICK);
            m_player_avatar.SetNextAnimationCallback(EvAnimationEventName.End, _EndHitCB);
            m_player_avatar.CurrentAnimationSpeedFactor = 1.0f;
            m_strike_emitter.Stop();
        }

        private void StateHitBegin()
        {
            m_player_avatar.PlayAnimation((int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.HeroHitUp,
                                          false, DEFAULT_BLEND_TIME_TO_KICK);
            m_player_avatar.SetNextAnimationCallback(EvAnimationEventName.End, _EndHitCB);
            m_player_avatar.CurrentAnimationSpeedFactor = 1.0f;
            m_strike_emitter.Stop();
        }

        private void StateHitUpdate(GameTime a_game_time)
        {
        }

        private void StateHitEnd()
        {
        }

        /// <summary>
        /// Shared end of both standing hit reactions; the hero recovers to standing.
        /// </summary>
        private void EndHitCB()
        {
            m_FSM.GoToState(m_state_stand);
        }

        #endregion State hit up or down.

        #region State jump

        /// <summary>
        /// Starts the upward part of a jump and clears the follow-up flags. m_forward_jump was
        /// already set by the input handler that chose the jump, and StateJumpEnd clears it.
        /// </summary>
        private void StateJumpBegin()
        {
            m_targeted_npc = m_game.HeroLookAtFirstThreath();
            m_player_avatar.PlayAnimation((int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.HeroJumpUpward, 
                false, DEFAULT_BLEND_TIME_TO_JUMP);
            m_player_avatar.SetNextAnimationCallback(EvAnimationEventName.End, _EndJumpUpwardCB);
            m_player_avatar.CurrentAnimationSpeedFactor = 1.0f;
            m_jump_finishing = m_jump_punch_asked = m_kick_punch_asked = false;
        }

        /// <summary>
        /// Each frame of the jump: keep facing the target, drift forward if the jump was started
        /// with a direction held, and buffer one attack request.
        /// </summary>
        private void StateJumpUpdate(GameTime a_game_time)
        {
            LookAtNPC(m_targeted_npc);
            // Keep on going if Jump Forward
            if (m_forward_jump && PlayerCanGoForward())
            {
                // Moves along Z in the facing direction at 2.25 units per second, and only while
                // the game allows forward movement, then checks whether the new Z passes the level
                // end.
                Matrix world = m_player_avatar.World;
                if (m_player_avatar.World.Forward.Z < 0.0f)
                    world.M43 -= AVATAR_JUMP_SPEED * (float)a_game_time.ElapsedGameTime.TotalSeconds;
                else
                    world.M43 += AVATAR_JUMP_SPEED * (float)a_game_time.ElapsedGameTime.TotalSeconds;
                m_player_avatar.World = world;
                CheckForEndOfLevel(m_player_avatar.World.Forward.Z, world.M43);
            }
            // If we're not finishing the jump, check if an input is given to jump kick or punch
            if (!m_jump_finishing)
            {
                // The first button seen wins: kick is tested before punch, and setting
                // m_jump_finishing blocks any later change.
                if (EvGamePadsManager.GetGamePad(m_player_index).APressed)
                {
                    m_jump_finishing = m_kick_punch_asked = true;
                }
                else
                    if (EvGamePadsManager.GetGamePad(m_player_index).XPressed)
                    {
                        m_jump_finishing = m_jump_punch_asked = true;
                    }
            }
        }

        private void StateJumpEnd()
        {
            m_forward_jump = false;
        }

        /// <summary>
        /// At the top of the jump, a buffered request or a button still held picks a jump kick,
        /// else a jump punch, else a landing with no attack. m_jump_finishing is then set so input
        /// in the rest of the jump is ignored.
        /// </summary>
        private void EndJumpUpwardCB()
        {
            m_player_avatar.RemoveCurrentAnimationCallback(EvAnimationEventName.End);
            if (m_kick_punch_asked || EvGamePadsManager.GetGamePad(m_player_index).APressed)
            {
                JumpKick();
            }
            else
                if (m_jump_punch_asked || EvGamePadsManager.GetGamePad(m_player_index).XPressed)
                {
                    JumpPunch();
                }
                else
                {
                    JumpLevelOff();
                }
            m_jump_finishing = true;
        }

        /// <summary>
        /// Plays level off jump and end to stand once it is over.
        /// </summary>
        private void JumpLevelOff()
        {
            // Landing without an attack; its End event returns to stand, and no attack window was
            // opened, so none is closed.
            m_player_avatar.PlayAnimation((int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.HeroJumpLevelOff,
                                          false, DEFAULT_BLEND_TIME_TO_JUMP);
            m_player_avatar.SetNextAnimationCallback(EvAnimationEventName.End, _EndJumpLevelOffCB);
            m_player_avatar.CurrentAnimationSpeedFactor = 1.0f;
        }

        /// <summary>
        /// Plays a jump punch and end to stand once it is over.
        /// </summary>
        private void JumpPunch()
        {
            // Jump attacks open the game's attack window here and close it in their End callbacks,
            // not in StateJumpEnd. The trail starts at once at the punch bone because no End1
            // callback is registered.
            m_game.HeroHighAttackBegin(Position, BaseGame.StrokeType.JUMP_PUNCH);
            m_player_avatar.PlayAnimation((int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.HeroJumpPunch, false,
                                          DEFAULT_BLEND_TIME_TO_JUMP_PUNCH);
            m_player_avatar.SetNextAnimationCallback(EvAnimationEventName.End, _EndJumpPunchCB);
            m_player_avatar.SetNextAnimationCallback(EvAnimationEventName.End2, _OnPlayerJumpPunchCB);
            m_player_avatar.CurrentAnimationSpeedFactor = HERO_JUMP_PUNCH_SPEED_FACTOR;
            PlaySwooshSound();
            m_strike_bone = HERO_PUNCH_BONE;
            m_strike_emitter.Start(m_player_avatar.GetBonePosition(m_strike_bone), m_engine.GameTime);
        }

        /// <summary>
        /// Plays a jump kick and end to stand once it is over.
        /// </summary>
        private void JumpKick()
        {
            // Jump kick mirrors JumpPunch with the kick clip, bone, speed factor and stroke type.
            m_game.HeroHighAttackBegin(Position, BaseGame.StrokeType.JUMP_KICK);
            m_player_avatar.PlayAnimation((int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.HeroJumpKick, false,
                                          DEFAULT_BLEND_TIME_TO_JUMP_KICK);
            m_player_avatar.SetNextAnimationCallback(EvAnimationEventName.End, _EndJumpKickCB);
            m_player_avatar.SetNextAnimationCallback(EvAnimationEventName.End2, _OnPlayerJumpKickCB);
            m_player_avatar.CurrentAnimationSpeedFactor = HERO_JUMP_KICK_SPEED_FACTOR;
            PlaySwooshSound();
            m_strike_bone = HERO_KICK_BONE;
            m_strike_emitter.Start(m_player_avatar.GetBonePosition(m_strike_bone), m_engine.GameTime);
        }

        /// <summary>
        /// Same segment sampling as the other strike callbacks, with the kick bone and jump kick
        /// damage.
        /// </summary>
        private void OnPlayerJumpKickCB()
        {
            Matrix world = Matrix.Identity;
            AvatarBone dwWorldBoneFrame = HERO_KICK_BONE;
            m_player_avatar.GetWorldTransformsAtEvent(EvAnimationEventName.End1, ref m_tmp_bones_transforms);
            Vector3 p1 = m_tmp_bones_transforms[(int)dwWorldBoneFrame].Translation;
            m_player_avatar.GetWorldTransformsAtEvent(EvAnimationEventName.End2, ref m_tmp_bones_transforms);
            Vector3 p2 = m_tmp_bones_transforms[(int)dwWorldBoneFrame].Translation;
            m_game.PlayerStrike(p1, p2, BaseGame.StrokeType.JUMP_KICK, JUMP_KICK_DAMAGES);
            m_strike_emitter.Stop();
        }

        private void OnPlayerJumpPunchCB()
        {
            Matrix world = Matrix.Identity;
            AvatarBone dwWorldBoneFrame = HERO_PUNCH_BONE;
            m_player_avatar.GetWorldTransformsAtEvent(EvAnimationEventName.End1, ref m_tmp_bones_transforms);
            Vector3 p1 = m_tmp_bones_transforms[(int)dwWorldBoneFrame].Translation;
            m_player_avatar.GetWorldTransformsAtEvent(EvAnimationEventName.End2, ref m_tmp_bones_transforms);
            Vector3 p2 = m_tmp_bones_transforms[(int)dwWorldBoneFrame].Translation;
            m_game.PlayerStrike(p1, p2, BaseGame.StrokeType.JUMP_PUNCH, JUMP_PUNCH_DAMAGES);
            m_strike_emitter.Stop();
        }

        /// <summary>
        /// Removes the callbacks, returns to stand, then tells the game the jump attack ended.
        /// </summary>
        private void EndJumpKickCB()
        {
            m_player_avatar.RemoveCurrentAnimationCallback(EvAnimationEventName.End);
            m_player_avatar.RemoveCurrentAnimationCallback(EvAnimationEventName.End2);

            m_FSM.GoToState(m_state_stand);
            m_game.HeroHighAttackEnd(Position);
        }

        private void EndJumpPunchCB()
        {
            m_player_avatar.RemoveCurrentAnimationCallback(EvAnimationEventName.End);
            m_FSM.GoToState(m_state_stand);
            m_game.HeroHighAttackEnd(Position);
        }

        /// <summary>
        /// Removes the End callback and returns to stand; no attack was opened, so nothing is
        /// closed.
        /// </summary>
        private void EndJumpLevelOffCB()
        {
            m_player_avatar.RemoveCurrentAnimationCallback(EvAnimationEventName.End);
            m_FSM.GoToState(m_state_stand);
        }

        #endregion State jump

        #region State kick

        /// <summary>
        /// Standing kick: picks a target, plays once, and wires End1 for the trail, End2 for the
        /// strike and End for returning to stand. The attack window opens here and closes in
        /// StateKickEnd.
        /// </summary>
        private void StateKickBegin()
        {
            m_targeted_npc = m_game.HeroLookAtFirstThreath();
            m_player_avatar.PlayAnimation((int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.HeroKick, false,
                                          DEFAULT_BLEND_TIME_TO_KICK, true);
            m_player_avatar.SetNextAnimationCallback(EvAnimationEventName.End, _EndKickCB);
            m_player_avatar.SetNextAnimationCallback(EvAnimationEventName.End2, _OnPlayerKickCB);
            m_player_avatar.SetNextAnimationCallback(EvAnimationEventName.End1, _OnPlayerStartStrikeCB);
            m_player_avatar.CurrentAnimationSpeedFactor = HERO_KICK_SPEED_FACTOR;
            PlaySwooshSound();
            m_game.HeroHighAttackBegin(Position, BaseGame.StrokeType.HIGH_KICK);
            m_strike_bone = HERO_KICK_BONE;
        }

        private void StateKickUpdate(GameTime a_game_time)
        {
            LookAtNPC(m_targeted_npc);
        }

        /// <summary>
        /// Runs on any exit from the kick, including hit reactions and the normal return to stand.
        /// </summary>
        private void StateKickEnd()
        {
            m_game.HeroHighAttackEnd(Position);
        }

        private void EndKickCB()
        {
            m_FSM.GoToState(m_state_stand);
        }

        private void OnPlayerKickCB()
        {
            Matrix world = Matrix.Identity;
            AvatarBone dwWorldBoneFrame = HERO_KICK_BONE;
            m_player_avatar.GetWorldTransformsAtEvent(EvAnimationEventName.End1, ref m_tmp_bones_transforms);
            Vector3 p1 = m_tmp_bones_transforms[(int)dwWorldBoneFrame].Translation;
            m_player_avatar.GetWorldTransformsAtEvent(EvAnimationEventName.End2, ref m_tmp_bones_transforms);
            Vector3 p2 = m_tmp_bones_transforms[(int)dwWorldBoneFrame].Translation;
            m_game.PlayerStrike(p1, p2, BaseGame.StrokeType.HIGH_KICK, HIGH_KICK_DAMAGES);
            m_strike_emitter.Stop();
        }

        #endregion State kick

        #region State punch

        private void StatePunchBegin()
        {
            m_targeted_npc = m_game.HeroLookAtFirstThreath();

            m_player_avatar.PlayAnimation((int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.HeroPunch,  false,
                                          DEFAULT_BLEND_TIME_TO_PUNCH, true);
            m_player_avatar.SetNextAnimationCallback(EvAnimationEventName.End, _EndPunchCB);
            m_player_avatar.SetNextAnimationCallback(EvAnimationEventName.End2, _OnPlayerPunchCB);
            m_player_avatar.SetNextAnimationCallback(EvAnimationEventName.End1, _OnPlayerStartStrikeCB);
            m_player_avatar.CurrentAnimationSpeedFactor = HERO_PUNCH_SPEED_FACTOR;
            PlaySwooshSound();
            m_game.HeroHighAttackBegin(Position, BaseGame.StrokeType.HIGH_PUNCH);
            m_strike_bone = HERO_PUNCH_BONE;
        }

        private void StatePunchUpdate(GameTime a_game_time)
        {
            LookAtNPC(m_targeted_npc);
        }

        private void StatePunchEnd()
        {
            m_game.HeroHighAttackEnd(Position);
        }

        private void EndPunchCB()
        {
            m_FSM.GoToState(m_state_stand);
        }

        /// <summary>
        /// Starts the strike trail at the current strike bone for the attack that registered it;
        /// Update then keeps it on the bone until the strike callback stops it.
        /// </summary>
        private void OnPlayerStartStrikeCB()
        {
            m_strike_emitter.Start(m_player_avatar.GetBonePosition(m_strike_bone), m_engine.GameTime);
        }

        private void OnPlayerPunchCB()
        {
            Matrix world = Matrix.Identity;
            AvatarBone dwWorldBoneFrame = HERO_PUNCH_BONE;
            m_player_avatar.GetWorldTransformsAtEvent(EvAnimationEventName.End1, ref m_tmp_bones_transforms);
            Vector3 p1 = m_tmp_bones_transforms[(int)dwWorldBoneFrame].Translation;
            m_player_avatar.GetWorldTransformsAtEvent(EvAnimationEventName.End2, ref m_tmp_bones_transforms);
            Vector3 p2 = m_tmp_bones_transforms[(int)dwWorldBoneFrame].Translation;
            m_game.PlayerStrike(p1, p2, BaseGame.StrokeType.HIGH_PUNCH, HIGH_PUNCH_DAMAGES);
            m_strike_emitter.Stop();
        }

        #endregion State punch

        #region State stand

        /// <summary>
        /// Idle loops until input or a hit leaves the state.
        /// </summary>
        private void StateStandBegin()
        {
            m_player_avatar.PlayAnimation((int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.Idle, true, DEFAULT_BLEND_TIME_TO_STAND, true);
        }

        /// <summary>
        /// Attack buttons take priority; movement input is read only when no attack started this
        /// frame.
        /// </summary>
        private void StateStandUpdate(GameTime a_game_time)
        {
            if (!UpdatePlayerAttack(a_game_time))
                UpdateHeroInput();
        }

        /// <summary>
        /// Standing input order: crouch while down is held, then jump, then turning and walking. Up
        /// plus any horizontal direction makes a forward jump.
        /// </summary>
        private void UpdateHeroInput()
        {
            if (EvGamePadsManager.GetGamePad(m_player_index).DownPressed || EvGamePadsManager.GetGamePad(m_player_index).LeftStickDownPressed)
            {
                m_FSM.GoToState(m_state_crouch);
                return;
            }
            else
                if (EvGamePadsManager.GetGamePad(m_player_index).UpPressed || EvGamePadsManager.GetGamePad(m_player_index).LeftStickUpPressed)
                {
                    if (EvGamePadsManager.GetGamePad(m_player_index).RightPressed ||
                        EvGamePadsManager.GetGamePad(m_player_index).LeftStickRightPressed ||
                        EvGamePadsManager.GetGamePad(m_player_index).LeftPressed ||
                        EvGamePadsManager.GetGamePad(m_player_index).LeftStickLeftPressed)
                    {
                        m_forward_jump = true;
                    }
                    m_FSM.GoToState(m_state_jump);
                    return;
                }
                else
                    if (EvGamePadsManager.GetGamePad(m_player_index).RightPressed || EvGamePadsManager.GetGamePad(m_player_index).LeftStickRightPressed)
                    {
                        // Facing changes even when forward movement is blocked, so the hero turns
                        // in place; walking starts only if the game allows it.
                        m_player_avatar.Yaw = 0.0f;
                        if (PlayerCanGoForward())
                        {
                            m_FSM.GoToState(m_state_walk);
                            return;
                        }
                    }
                    else if (EvGamePadsManager.GetGamePad(m_player_index).LeftPressed || EvGamePadsManager.GetGamePad(m_player_index).LeftStickLeftPressed)
                    {
                        m_player_avatar.Yaw = 180.0f;
                        if (PlayerCanGoForward())
                        {
                            m_FSM.GoToState(m_state_walk);
                        }
                    }
        }

        private void StateStandEnd()
        {
        }

        #endregion State stand

        #region State start level

        /// <summary>
        /// Level walk-in: stops the heartbeat, marks the cinematic, fixes the camera on the hero,
        /// refills life and places the hero at the level start, walking.
        /// </summary>
        private void StateStartLevelBegin()
        {
            if (null != m_heart_beat && !m_heart_beat.IsDisposed && m_heart_beat.IsPlaying)
            {
                m_heart_beat.Stop(AudioStopOptions.Immediate);
            }
            m_is_playing_cinematic = true;
            SetCameraLockOnHero();
            m_total_life = DEFAULT_TOTAL_LIFE;
            m_player_avatar.Position = m_game.StartLevelPosition;
            // The facing is the angle between the world forward (0,0,-1) and the level direction.
            // A +Z level gives a dot of -1, acos π, so 180 degrees; a -Z level gives 0 degrees.
            m_player_avatar.Yaw = MathHelper.ToDegrees((float)Math.Acos(Vector3.Dot(Vector3.Forward, m_game.LevelDirection)));
            m_player_avatar.PlayAnimation((int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.Walk, true);
            m_player_avatar.RemoveCurrentAnimationCallback(EvAnimationEventName.End);
            m_player_avatar.CurrentAnimationSpeedFactor = 1.0f;
        }

        private void StateStartLevelUpdate(GameTime a_game_time)
        {
            // Multiplying by the direction sign makes one test work both ways. Start Z 10,
            // direction +1: walk while Z < 15. Direction -1: -Z < -5, so walk while Z > 5.
            if (m_player_avatar.Position.Z * m_game.LevelDirection.Z < (m_game.StartLevelPosition.Z + DISTANCE_TO_WALK * m_game.LevelDirection.Z) * m_game.LevelDirection.Z)
            {
                // At 2.25 units per second, the 5-unit walk-in takes about 2.2 seconds.
                m_player_avatar.Position += new Vector3(0.0f, 0.0f,
                                                       AVATAR_WALK_SPEED * (float)a_game_time.ElapsedGameTime.TotalSeconds * m_game.LevelDirection.Z);
            }
            else
                if (m_is_playing_cinematic)
                {
                    // Switches to idle once and clears the flag, so this branch does not replay
                    // the clip; the state stays until StartLevel is called.
                    m_player_avatar.PlayAnimation((int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.Idle, true);
                    m_is_playing_cinematic = false;
                }
        }

        private void StateStartLevelEnd()
        {
        }

        #endregion State start level

        #region State cinematic

        /// <summary>
        /// Opening cinematic: places the hero at Z 19 facing +Z in a looping taunt. Its update does
        /// nothing, so it lasts until EndCinematicStartLevel moves on to the walk-in.
        /// </summary>
        private void StateCinematicStartGameBegin()
        {
            if (null != m_heart_beat && !m_heart_beat.IsDisposed && m_heart_beat.IsPlaying)
            {
                m_heart_beat.Stop(AudioStopOptions.Immediate);
            }
            SetCameraLockOnHero();
            Position = new Vector3(0.0f, 0.0f, 19.0f);
            m_player_avatar.Yaw = 180.0f;
            m_player_avatar.PlayAnimation(EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.Fighter_taunt_2, true);
        }

        private void StateCinematicStartGameUpdate(GameTime a_game_time)
        {
        }

        private void StateCinematicStartGameEnd()
        {
        }

        /// <summary>
        /// Guards the end cinematic so the celebrate clip starts only once.
        /// </summary>
        private bool m_cinematic_celebrate;

        /// <summary>
        /// Ending cinematic: stops the heartbeat, faces -Z and walks.
        /// </summary>
        private void StateCinematicEndGameBegin()
        {
            if (null != m_heart_beat && !m_heart_beat.IsDisposed && m_heart_beat.IsPlaying)
            {
                m_heart_beat.Stop(AudioStopOptions.Immediate);
            }
            m_cinematic_celebrate = false;
            SetCameraLockOnHero();
            m_player_avatar.Yaw = 0.0f;
            m_player_avatar.PlayAnimation((int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.Walk, true);
        }

        /// <summary>
        /// Walks toward -Z at walk speed until Z reaches 190, then celebrates once and stays put.
        /// If Z is already 190 or less on entry, the celebration starts on the first update.
        /// </summary>
        private void StateCinematicEndGameUpdate(GameTime a_game_time)
        {
            if (m_player_avatar.Position.Z <= 190.0f)
            {
                if (!m_cinematic_celebrate)
                {
                    m_player_avatar.PlayAnimation(EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.Celebrate, true);
                    m_cinematic_celebrate = true;
                }
            }
            else
            {
                Vector3 new_position = m_player_avatar.Position;
                new_position.Z -= (float)a_game_time.ElapsedGameTime.TotalSeconds * AVATAR_WALK_SPEED;
                m_player_avatar.Position = new_position;
            }
        }

        private void StateCinematicEndGameEnd()
        {
        }

        #endregion State cinematic

        #region State end level

        /// <summary>
        /// Stops the heartbeat and hands control to the game's end-of-level handling; the state
        /// itself does nothing after that.
        /// </summary>
        private void StateEndLevelBegin()
        {
            if (null != m_heart_beat && !m_heart_beat.IsDisposed && m_heart_beat.IsPlaying)
            {
                m_heart_beat.Stop(AudioStopOptions.Immediate);
            }
            m_game.EndLevel();
        }

        private void StateEndLevelUpdate(GameTime a_game_time)
        {
        }

        private void StateEndLevelEnd()
        {
        }

        #endregion State end level

        #region State walk

        /// <summary>
        /// Looping walk clip; removing the End callback keeps a leftover attack callback from
        /// firing during the walk.
        /// </summary>
        private void StateWalkBegin()
        {
            m_player_avatar.PlayAnimation((int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.Walk, true,
                                          DEFAULT_BLEND_TIME_TO_WALK, true);
            m_player_avatar.RemoveCurrentAnimationCallback(EvAnimationEventName.End);
            m_player_avatar.CurrentAnimationSpeedFactor = 1.0f;
        }

        /// <summary>
        /// Walking: attacks first, then crouch on a fresh press of down, then jump, then movement
        /// in the current facing. Releasing the direction, or pushing the other way, drops back to
        /// stand, and stand handles the turn.
        /// </summary>
        private void StateWalkUpdate(GameTime a_game_time)
        {
            // The world matrix is copied before the attack check; the early return leaves the
            // avatar's world untouched for this frame.
            Matrix world = m_player_avatar.World;
            if (UpdatePlayerAttack(a_game_time))
                return;
            // Only a fresh press crouches here, while stand crouches whenever down is held.
            if (EvGamePadsManager.GetGamePad(m_player_index).DownJustPressed || EvGamePadsManager.GetGamePad(m_player_index).LeftStickDownJustPressed)
            {
                m_FSM.GoToState(m_state_crouch);
            }
            else
                if (EvGamePadsManager.GetGamePad(m_player_index).UpPressed || EvGamePadsManager.GetGamePad(m_player_index).LeftStickUpPressed)
                {
                    if (EvGamePadsManager.GetGamePad(m_player_index).RightPressed ||
                        EvGamePadsManager.GetGamePad(m_player_index).LeftStickRightPressed ||
                        EvGamePadsManager.GetGamePad(m_player_index).LeftPressed ||
                        EvGamePadsManager.GetGamePad(m_player_index).LeftStickLeftPressed ||
                        EvGamePadsManager.GetGamePad(m_player_index).YJustPressed)
                    {
                        // While walking, a fresh Y press also makes the jump a forward one.
                        m_forward_jump = true;
                    }
                    m_FSM.GoToState(m_state_jump);
                }
                else
                    if (m_player_avatar.World.Forward.Z < 0.0f)
                        if ((EvGamePadsManager.GetGamePad(m_player_index).RightPressed ||
                            EvGamePadsManager.GetGamePad(m_player_index).LeftStickRightPressed) && PlayerCanGoForward())
                        {
                            // Facing -Z, moving right lowers Z. The d-pad gives full speed, and
                            // the stick scales by its X deflection: X 0.5 at 1/60 s moves 2.25 ×
                            // 0.0167 × 0.5 ≈ 0.019 units and plays the walk at half speed.
                            world.M43 -= AVATAR_WALK_SPEED * (float)a_game_time.ElapsedGameTime.TotalSeconds *
                                         (EvGamePadsManager.GetGamePad(m_player_index).RightPressed ? 1.0f : EvGamePadsManager.GetGamePad(m_player_index).StickLeftX);
                            CheckForEndOfLevel(m_player_avatar.World.Forward.Z, world.M43);
                            m_player_avatar.CurrentAnimationSpeedFactor = EvGamePadsManager.GetGamePad(m_player_index).RightPressed ? 1.0f : Math.Abs(EvGamePadsManager.GetGamePad(m_player_index).StickLeftX);
                        }
                        else
                        {
                            m_FSM.GoToState(m_state_stand);
                        }
                    else
                        if ((EvGamePadsManager.GetGamePad(m_player_index).LeftPressed || EvGamePadsManager.GetGamePad(m_player_index).LeftStickLeftPressed) && PlayerCanGoForward())
                        {
                            // Facing +Z, moving left raises Z. The stick's left deflection is
                            // negative, so multiplying by -1 makes the step positive.
                            world.M43 += AVATAR_WALK_SPEED * (float)a_game_time.ElapsedGameTime.TotalSeconds *
                                         (EvGamePadsManager.GetGamePad(m_player_index).LeftPressed ? 1.0f : EvGamePadsManager.GetGamePad(m_player_index).StickLeftX * -1.0f);
                            CheckForEndOfLevel(m_player_avatar.World.Forward.Z, world.M43);
                            m_player_avatar.CurrentAnimationSpeedFactor = EvGamePadsManager.GetGamePad(m_player_index).LeftPressed ? 1.0f : Math.Abs(EvGamePadsManager.GetGamePad(m_player_index).StickLeftX);
                        }
                        else
                        {
                            m_FSM.GoToState(m_state_stand);
                        }
            // The edited world matrix is written back even when a state change happened earlier in
            // this update.
            m_player_avatar.World = world;
        }

        /// <summary>
        /// Sends the hero to the end-of-level state once it moves past the level's end Z while
        /// facing along the level direction. For a +Z level ending at 200, facing +Z at Z 200.1
        /// ends it; backing past the end while facing -Z does not.
        /// </summary>
        private void CheckForEndOfLevel(float a_hero_direction, float a_hero_Z_pos)
        {
            Vector3 start_position = m_game.StartLevelPosition;
            Vector3 end_position = m_game.EndLevelPosition;
            // We check for end of level
            if (m_game.LevelDirection.Z > 0.0f)
            {
                if ((a_hero_direction > 0.0f) && (a_hero_Z_pos > end_position.Z))
                {
                    m_FSM.GoToState(m_state_end_level);
                    return;
                }
            }
            else
            {
                if ((a_hero_direction < 0.0f) && (a_hero_Z_pos < end_position.Z))
                {
                    m_FSM.GoToState(m_state_end_level);
                    return;
                }
            }
        }

        private void StateWalkEnd()
        {
        }

        #endregion State walk

        #endregion States

        #region DrawableGameComponent Methods

        /// <summary>
        /// Disposes both particle systems; setting them to null means a later Dispose skips them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (null != m_hit_particles_system)
            {
                m_hit_particles_system.Dispose();
                m_hit_particles_system = null;
            }
            if (null != m_strike_system)
            {
                m_strike_system.Dispose();
                m_strike_system = null;
            }
            base.Dispose(disposing);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }

        /// <summary>
        /// Calls to this method are kept only when DEBUG is defined.
        /// </summary>
        [Conditional("DEBUG")]
        private void DrawDebugCollisionCapsule(GameTime gameTime)
        {
            if (EvDebugOptions.GetOption("AvatarKungFu.DrawHeroAttackRanges"))
            {
                Vector3 end_pos = this.Position;
            }

            if (EvDebugOptions.GetOption("AvatarKungFu.DrawHeroCollisionCapsule"))
            {
            }

            // Debug : capsule
            if (EvDebugOptions.GetOption("AvatarKungFu.DrawHeroPunchCapsule"))
            {
                Matrix world = Matrix.Identity;
                AvatarBone dwWorldBoneFrame = HERO_PUNCH_BONE;

                m_player_avatar.GetWorldTransformsAtEvent(EvAnimationEventName.End1, ref m_tmp_bones_transforms);

                Vector3 p1 = m_tmp_bones_transforms[(int)dwWorldBoneFrame].Translation;
                m_player_avatar.GetWorldTransformsAtEvent(EvAnimationEventName.End2, ref m_tmp_bones_transforms);
                Vector3 p2 = m_tmp_bones_transforms[(int)dwWorldBoneFrame].Translation;
            }
        }

        /// <summary>
        /// Creates what Update and the hit paths need: the collision skin fitted to the scaled
        /// avatar, and the hit and trail particle systems with their emitters. base.Initialize
        /// comes last; in XNA it loads content for drawable components.
        /// </summary>
        public override void Initialize()
        {
            m_player_avatar.ScaleToMiddleAvatar();
            m_collision_skin.Initialize(m_player_avatar);
            m_hit_particles_system = m_engine.CreateParticleSystem("hit_hero", m_game.ContentManager);
            m_hit_particles_emitter = new EvParticlesEmitter(m_hit_particles_system);
            m_strike_system = m_engine.CreateParticleSystem("trail_blow", m_game.ContentManager);
            m_strike_emitter = new EvParticlesEmitter(m_strike_system);
            base.Initialize();
        }

        internal bool IsPlayingCinematic()
        {
            return m_is_playing_cinematic;
        }

        protected override void LoadContent()
        {
            // Life bar
            m_life_bar.Load(m_game.ContentManager);
            m_life_bar.Orientation = EvProgressBar.EvProgressBarOrientation.Left;
            // DisplayLife sets ProgressStatus to a fraction on every Update, so this value is
            // replaced on the first frame.
            m_life_bar.ProgressStatus = m_total_life;
            m_life_icon.Load(m_game.ContentManager);
            m_life_background.Load(m_game.ContentManager);

            base.LoadContent();
        }

        protected override void UnloadContent()
        {
            base.UnloadContent();
        }

        /// <summary>
        /// Order matters: the state machine moves and animates the hero first, then the collision
        /// spheres follow the new pose, the trail follows the strike bone, and the HUD is drawn
        /// last.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            m_FSM.Update(gameTime);
            m_collision_skin.Update(gameTime);
            m_strike_frame = m_player_avatar.GetBoneWorldMatrix(m_strike_bone);
            // The hit effect is oriented by the avatar's world matrix but stays at the stored hit
            // position plus FX_offset.
            m_hit_particles_emitter.Orientation = m_player_avatar.World;
            m_hit_particles_emitter.Update(gameTime, m_hit_pos + FX_offset);
            m_strike_emitter.Orientation = m_strike_frame;
            m_strike_emitter.Update(gameTime, m_strike_frame.Translation);
            DisplayLife();
            base.Update(gameTime);
        }

        /// <summary>
        /// With the GodMode debug option, life returns to full whenever this runs; calls are kept
        /// only in DEBUG builds.
        /// </summary>
        [Conditional("DEBUG")]
        private void DebugUpdate(GameTime gameTime)
        {
            if (EvDebugOptions.GetOption("AvatarKungFu.GodMode"))
            {
                m_total_life = DEFAULT_TOTAL_LIFE;
            }
        }

        /// <summary>
        /// Starts a punch or a kick on a fresh button press and returns true so the caller skips
        /// movement input. If both are pressed in the same frame, punch wins.
        /// </summary>
        public bool UpdatePlayerAttack(GameTime a_game_time)
        {
            // We press punch
            if (EvGamePadsManager.GetGamePad(m_player_index).XJustPressed)
            {
                m_FSM.GoToState(m_state_punch);
                return (true);
            }
            else
                // We press kick
                if (EvGamePadsManager.GetGamePad(m_player_index).AJustPressed)
                {
                    m_FSM.GoToState(m_state_kick);
                    return (true);
                }

            return (false);
        }

        #endregion DrawableGameComponent Methods
        /// <summary>
        /// Calls are kept only in DEBUG builds; the int is cast straight to PlayerIndex.
        /// </summary>
        [Conditional("DEBUG")]
        internal void DebugSetPlayerAvatar(int a_player_index)
        {
            m_player_avatar.GamerAvatar((PlayerIndex)a_player_index);
        }

        /// <summary>
        /// Tests a capsule against the hero's body. The whole-body sphere is checked first, then
        /// parts in a fixed order from head to ankles, and the first part hit plays the hit effect
        /// and returns true. It applies no damage; life changes only through OnHit or the Life
        /// setter.
        /// </summary>
        internal bool CollideWith(EvCapsule a_bounding_capsule, out Vector3 collision_point)
        {
            Vector3 offset;
            // If the body sphere is hit but no part is, the method returns false and
            // collision_point holds whatever the last test wrote.
            if (a_bounding_capsule.Intersects(ref m_collision_skin.m_global_sphere, out collision_point, out offset))
            {
                if (a_bounding_capsule.Intersects(ref m_collision_skin.m_head_sphere, out collision_point, out offset))
                {
                    PlayHitFX(collision_point);
                    return (true);
                }
                else
                    if (a_bounding_capsule.Intersects(ref m_collision_skin.m_back_upper_sphere, out collision_point, out offset))
                    {
                        PlayHitFX(collision_point);
                        return (true);
                    }
                    else
                        if (a_bounding_capsule.Intersects(ref m_collision_skin.m_back_lower_sphere, out collision_point, out offset))
                        {
                            PlayHitFX(collision_point);
                            return (true);
                        }
                        else
                            if (a_bounding_capsule.Intersects(ref m_collision_skin.m_hip_left, out collision_point, out offset))
                            {
                                PlayHitFX(collision_point);
                                return (true);
                            }
                            else
                                if (a_bounding_capsule.Intersects(ref m_collision_skin.m_hip_right, out collision_point, out offset))
                                {
                                    PlayHitFX(collision_point);
                                    return (true);
                                }
                                else
                                    if (a_bounding_capsule.Intersects(ref m_collision_skin.m_knee_left, out collision_point, out offset))
                                    {
                                        PlayHitFX(collision_point);
                                        return (true);
                                    }
                                    else
                                        if (a_bounding_capsule.Intersects(ref m_collision_skin.m_knee_right, out collision_point, out offset))
                                        {
                                            PlayHitFX(collision_point);
                                            return (true);
                                        }
                                        else
                                            if (a_bounding_capsule.Intersects(ref m_collision_skin.m_ankle_left, out collision_point, out offset))
                                            {
                                                PlayHitFX(collision_point);
                                                return (true);
                                            }
                                            else
                                                if (a_bounding_capsule.Intersects(ref m_collision_skin.m_ankle_right, out collision_point, out offset))
                                                {
                                                    PlayHitFX(collision_point);
                                                    return (true);
                                                }
            }
            return (false);
        }

        /// <summary>
        /// Same part order as the capsule overload, but each test is swept along the given linear
        /// velocity, so a fast capsule that passes through a part in one step still registers.
        /// </summary>
        internal bool CollideWith(EvCapsule a_bounding_capsule, out Vector3 collision_point, Vector3 a_linear_velocity)
        {
            if (a_bounding_capsule.SweptTest(ref m_collision_skin.m_global_sphere, a_linear_velocity, out collision_point))
            {
                if (a_bounding_capsule.SweptTest(ref m_collision_skin.m_head_sphere, a_linear_velocity, out collision_point))
                {
                    PlayHitFX(collision_point);
                    return (true);
                }
                else
                    if (a_bounding_capsule.SweptTest(ref m_collision_skin.m_back_upper_sphere, a_linear_velocity, out collision_point))
                    {
                        PlayHitFX(collision_point);
                        return (true);
                    }
                    else
                        if (a_bounding_capsule.SweptTest(ref m_collision_skin.m_back_lower_sphere, a_linear_velocity, out collision_point))
                        {
                            PlayHitFX(collision_point);
                            return (true);
                        }
                        else
                            if (a_bounding_capsule.SweptTest(ref m_collision_skin.m_hip_left, a_linear_velocity, out collision_point))
                            {
                                PlayHitFX(collision_point);
                                return (true);
                            }
                            else
                                if (a_bounding_capsule.SweptTest(ref m_collision_skin.m_hip_right, a_linear_velocity, out collision_point))
                                {
                                    PlayHitFX(collision_point);
                                    return (true);
                                }
                                else
                                    if (a_bounding_capsule.SweptTest(ref m_collision_skin.m_knee_left, a_linear_velocity, out collision_point))
                                    {
                                        PlayHitFX(collision_point);
                                        return (true);
                                    }
                                    else
                                        if (a_bounding_capsule.SweptTest(ref m_collision_skin.m_knee_right, a_linear_velocity, out collision_point))
                                        {
                                            PlayHitFX(collision_point);
                                            return (true);
                                        }
                                        else
                                            if (a_bounding_capsule.SweptTest(ref m_collision_skin.m_ankle_left, a_linear_velocity, out collision_point))
                                            {
                                                PlayHitFX(collision_point);
                                                return (true);
                                            }
                                            else
                                                if (a_bounding_capsule.SweptTest(ref m_collision_skin.m_ankle_right, a_linear_velocity, out collision_point))
                                                {
                                                    PlayHitFX(collision_point);
                                                    return (true);
                                                }
            }
            return (false);
        }

        /// <summary>
        /// Sphere version of the part-by-part test, using the game's overlap test; the order and
        /// the hit-effect behaviour match the capsule overloads.
        /// </summary>
        internal bool CollideWith(BoundingSphere a_bounding_sphere, out Vector3 collision_point)
        {
            if (BaseGame.OverlapTest(ref a_bounding_sphere, ref m_collision_skin.m_global_sphere, out collision_point))
            {
                if (BaseGame.OverlapTest(ref a_bounding_sphere, ref m_collision_skin.m_head_sphere, out collision_point))
                {
                    PlayHitFX(collision_point);
                    return (true);
                }
                else
                    if (BaseGame.OverlapTest(ref a_bounding_sphere, ref m_collision_skin.m_back_upper_sphere, out collision_point))
                    {
                        PlayHitFX(collision_point);
                        return (true);
                    }
                    else
                        if (BaseGame.OverlapTest(ref a_bounding_sphere, ref m_collision_skin.m_back_lower_sphere, out collision_point))
                        {
                            PlayHitFX(collision_point);
                            return (true);
                        }
                        else
                            if (BaseGame.OverlapTest(ref a_bounding_sphere, ref m_collision_skin.m_hip_left, out collision_point))
                            {
                                PlayHitFX(collision_point);
                                return (true);
                            }
                            else
                                if (BaseGame.OverlapTest(ref a_bounding_sphere, ref m_collision_skin.m_hip_right, out collision_point))
                                {
                                    PlayHitFX(collision_point);
                                    return (true);
                                }
                                else
                                    if (BaseGame.OverlapTest(ref a_bounding_sphere, ref m_collision_skin.m_knee_left, out collision_point))
                                    {
                                        PlayHitFX(collision_point);
                                        return (true);
                                    }
                                    else
                                        if (BaseGame.OverlapTest(ref a_bounding_sphere, ref m_collision_skin.m_knee_right, out collision_point))
                                        {
                                            PlayHitFX(collision_point);
                                            return (true);
                                        }
                                        else
                                            if (BaseGame.OverlapTest(ref a_bounding_sphere, ref m_collision_skin.m_ankle_left, out collision_point))
                                            {
                                                PlayHitFX(collision_point);
                                                return (true);
                                            }
                                            else
                                                if (BaseGame.OverlapTest(ref a_bounding_sphere, ref m_collision_skin.m_ankle_right, out collision_point))
                                                {
                                                    PlayHitFX(collision_point);
                                                    return (true);
                                                }
            }
            return (false);
        }

        #endregion Methods

        /// <summary>
        /// Kills the hero whatever its life, after stopping the arrow. The KO animation follows
        /// whatever stroke type OnHit stored last.
        /// </summary>
        internal void Die()
        {
            m_game.StopArrow();
            m_FSM.GoToState(m_state_dead);
        }

        /// <summary>
        /// Saw damage goes through OnHit as a weapon hit, so it can start a hit reaction.
        /// </summary>
        internal void OnSawHit(float a_damage_amount, ref Vector3 a_collision_point)
        {
            OnHit(BaseGame.StrokeType.SAW_HIT, a_damage_amount, ref a_collision_point);
        }

        /// <summary>
        /// Ends the opening cinematic by starting the level walk-in.
        /// </summary>
        internal void EndCinematicStartLevel()
        {
            m_FSM.GoToState(m_state_start_level);
        }

        /// <summary>
        /// Starts the ending cinematic walk from whatever state the hero is in.
        /// </summary>
        internal void StartEndCinematic()
        {
            m_FSM.GoToState(m_state_cinematic_end_game);
        }
    }
}
