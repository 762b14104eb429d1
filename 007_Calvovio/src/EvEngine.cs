/*
 * Central XNA engine component: it owns the graphics device setup, the six cameras, the graphic
 * world, two physics systems (Henge3D's PhysicsManager and a JigLibX wrapper), sound, sprites,
 * fonts, particles, the glow post effect and the screen manager. Game and editor code call its
 * Create/Remove/Get methods, which mostly forward to EvGraphicWorld. Each Update reads input,
 * steps both physics systems, updates the world, screens and overlays, then stores each camera's
 * view and the active projection in static arrays that other classes read through GetViewMatrix
 * and ProjectionMatrix. Each Draw renders the screen manager and then one, two or four viewports
 * into the glow target, then sprites, fonts and the fade on top. The constructor must run first,
 * then Initialize; LoadGlobalResources must have run before GlobalContent or the fonts are used.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Calvovio.EvGraphics;
using Calvovio.EvSound;
using Calvovio.EvCameras;
using Calvovio.EvGraphics.EvParticles;
using Calvovio.EvGameState;
using Calvovio.EvGameState.EvGameScreens;
using Calvovio.EvPhysics.EvJPhysics;
using EvSharedStruct;
using Calvovio.EvGameEntity;
using Calvovio.EvGameEntity.EvAvatar;
using Calvovio.EvGraphics.EvPostEffects;
using Calvovio.EvGameEntity.EvLogicalEntity;
using Henge3D.Physics;
using System.IO;
using Calvovio.EvHighScores;
using Calvovio.EvResource;
using Calvovio.EvMemory;
using System.Diagnostics;
using System.Runtime.InteropServices;

using Calvovio.EvInput;
using ZoomEngine.Animation;
using Calvovio.EvDebug;

namespace Calvovio
{
    /// <summary>
    /// Added to the game's components by its own constructor, so the game drives its Initialize,
    /// LoadContent, Update and Draw; everything else in the engine is created in that constructor
    /// and started from Initialize.
    /// </summary>
    public class EvEngine : DrawableGameComponent
    {
        #region Constants

        /// <summary>
        /// Base name of the compiled settings asset in the content directory: LoadSettings checks
        /// for it with ".xnb" appended and loads it without the extension, as the content manager
        /// expects.
        /// </summary>
        public const String SETTINGS_FILENAME = "Calvovio";
        public const int PARTICLES_SYSTEM_DRAW_ORDER = 500;
        public const int DEMO_TIME = 3; // in minutes
        public const int MAX_PHYSIC_CONTACTS_COUNT = 100;
        /// <summary>
        /// Asset names of the overlays that Draw lays over the two-way and four-way split views
        /// while the split background is on.
        /// </summary>
        private const String TWO_SPLIT_TEXTURE_NAME = "split2";
        private const String FOUR_SPLIT_TEXTURE_NAME = "split4";
        /// <summary>
        /// The trailing space separates the name from the number GetGamerTag appends, giving
        /// "PLAYER 1" for player 0.
        /// </summary>
        private const String DEFAULT_PLAYER_NAME = "PLAYER ";

        #endregion Constants

        #region Enums

        /// <summary>
        /// Selects the viewports Draw renders: SPLIT_NONE draws camera 0 full screen,
        /// SPLIT_HORIZONTAL draws cameras 4 and 5 in two full-width strips, SPLIT_FOUR draws
        /// cameras 0 to 3 in quarters. Every later member equals one of these three values, so a
        /// switch or comparison treats an alias exactly like its base mode.
        /// </summary>
        public enum EvSplitScreenMode
        {
            SPLIT_NONE = 0,
            SPLIT_HORIZONTAL = 1,
            SPLIT_FOUR = 2,

            // Names the games use for the same modes.
            NO_SPLIT = SPLIT_NONE,
            NONE = SPLIT_NONE,
            None = SPLIT_NONE,
            NoSplit = SPLIT_NONE,
            NoSplitScreen = SPLIT_NONE,
            NON_SPLIT_SCREEN = SPLIT_NONE,
            EV_SPLIT_SCREEN_MODE_NONE = SPLIT_NONE,
            FULLSCREEN = SPLIT_NONE,
            SOLO = SPLIT_NONE,
            ToggleDisplayed = SPLIT_NONE,
            Screen_Player_One = SPLIT_NONE,
            HORIZONTAL = SPLIT_HORIZONTAL,
            HORIZONTAL_SPLIT_SCREEN = SPLIT_HORIZONTAL,
            Screen_Player_2_Over = SPLIT_HORIZONTAL,
            SQUARE = SPLIT_FOUR,
            FULL_SPLIT_SCREEN = SPLIT_FOUR,
            Viewport4 = SPLIT_FOUR,
            DUAL_SCREEN_LANDSCAPE = SPLIT_FOUR,
            TWO_PLAYERS = SPLIT_FOUR,
        }

        public delegate void EvLoadPlayerDataDelegate(bool a_load);

        #endregion Enums

        #region Fields

        /// <summary>
        /// While true, Draw lays the matching split overlay texture over the split views;
        /// SPLIT_NONE never draws an overlay.
        /// </summary>
        bool m_show_split_backround = true;
        EvSplitScreenMode m_split_mode;

        // Split textures
        EvTexture m_split_2_texture;
        EvTexture m_split_4_texture;

        // Post effects
        GlowEffectComponent m_glow_post_effect = null;

        // Game graphic devices/graphic variables
        GraphicsDeviceManager m_graphics_device_manager;
        /// <summary>
        /// Indices 0 to 3 are the screen quarters (left-right, then top-bottom) and 4 and 5 are the
        /// top and bottom half-height strips; CreateViewports fills them and each index matches the
        /// camera of the same index.
        /// </summary>
        Microsoft.Xna.Framework.Graphics.Viewport[] m_viewports_array = new Microsoft.Xna.Framework.Graphics.Viewport[6];
        /// <summary>
        /// Captured from the device by CreateViewports; Draw sets it back for SPLIT_NONE because
        /// the split modes leave the device on a smaller viewport.
        /// </summary>
        Viewport m_default_one_screen_viewport = new Viewport();

        // Camera
        EvCameraManager[] m_camera_manager;

        // fonts
        EvFontManager m_font_manager;

        // Sprites
        EvSpriteManager m_sprite_manager;

        // Sounds
        EvSoundManager3D m_sound_manager;

        // Screen Core
        EvEngineSettings m_engine_settings;
        EvScreenManager m_screen_manager;
        SpriteBatch m_sprite_batch;
        EvParticlesSystemManager m_particles_systems_manager;
        static string s_game_save_title = null;
        static float m_camera_debug_speed = 1.0f;
        static float m_editor_move_object_speed = 1.0f;
        static PlayerIndex s_default_player_index = EvEngine.DefaultPlayerIndex;
        static EvHighscoreComponent m_high_score_component = null;
        /// <summary>
        /// View matrices and their inverses per camera, indexed like m_camera_manager. They are
        /// static so callers without an engine reference can read them through GetViewMatrix.
        /// </summary>
        static Matrix[] m_view_matrix = new Matrix[6];
        static Matrix[] m_inverse_view_matrix = new Matrix[6];
        /// <summary>
        /// Projection of camera 0, or of camera 4 in SPLIT_HORIZONTAL, chosen again each Update;
        /// DrawViewport hands it to the lens flare.
        /// </summary>
        static Matrix m_projection_matrix = Matrix.Identity;
        EvGraphicWorld m_graphic_world = null;
        EvLensFlare m_lensflare;
        /// <summary>
        /// Set by the HPhysic.StepByStep debug option and read by DebugUpdatePhysics.
        /// </summary>
        bool m_step_by_step_physic;
        /// <summary>
        /// Last value given to PauseWorld; ClearPhysicWorld copies it onto the new JigLibX world so
        /// rebuilding physics keeps the pause state.
        /// </summary>
        bool m_paused = false;
        /// <summary>
        /// Created at the end of Initialize and advanced first thing in Update, so Update needs
        /// Initialize to have run.
        /// </summary>
        private static ClockManager m_clock_manager;
        /// <summary>
        /// Henge3D physics for RigidBody-based things; the constructor sets it to integrate during
        /// its own Update, which UpdatePhysics calls once per frame.
        /// </summary>
        PhysicsManager m_physic_manager;
        EvJPhysic m_j_physic;
        /// <summary>
        /// JigLibX entities, updated each frame after the JigLibX world steps; ClearPhysicWorld
        /// empties it.
        /// </summary>
        EvManager<EvJPhysicEntity> m_j_physic_entities_manager;

        // Resources
        static EvGlobalResourceManager m_global_resources_manager = null;
        public static EvLoadPlayerDataDelegate m_load_player_data_delagate = null;
        /// <summary>
        /// Static; its setter also hands the device to the high score component once that exists.
        /// </summary>
        static StorageDevice m_storage_device = null;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Goes to EvSplashScreen's static pending list rather than straight to m_screen_manager.
        /// </summary>
        public void AddPendingScreen(EvGameScreen a_screen)
        {
            EvSplashScreen.AddPendingScreen(a_screen);
        }

        /// <summary>
        /// true gives standard alpha blending: src*alpha + dst*(1-alpha).
        /// false turns blending off (XNA 4.0 has no fixed-function alpha test).
        /// </summary>
        public bool AlphaBlending
        {
            // Non-premultiplied blending suits textures whose colour is not multiplied by alpha;
            // false writes source pixels over the target.
            set
            {
                if (value)
                {
                    GraphicsDevice.BlendState = BlendState.NonPremultiplied;
                }
                else
                {
                    GraphicsDevice.BlendState = BlendState.Opaque;
                }
            }
        }
        /// <summary>
        /// true sets additive blending and read-only depth, so glowing geometry is hidden behind
        /// nearer surfaces but does not hide what is drawn after it; false restores opaque blending
        /// and full depth writes.
        /// </summary>
        public bool AlphaBlendingAdditive
        {
            set
            {
                if (value)
                {
                    GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
                    GraphicsDevice.BlendState = BlendState.Additive;
                }
                else
                {
                    GraphicsDevice.BlendState = BlendState.Opaque;
                    GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                }
            }
        }
        /// <summary>
        /// LoadSettings fills it from EDITOR_CAMERA_SPEED in the settings asset.
        /// </summary>
        public static float CameraDebugSpeed
        {
            set
            {
                m_camera_debug_speed = value;
            }
            get
            {
                return m_camera_debug_speed;
            }
        }

        public void ClearScreen(Color a_clear_color)
        {
            m_graphics_device_manager.GraphicsDevice.Clear(a_clear_color);
        }

        /// <summary>
        /// The new system is also registered with m_particles_systems_manager, which updates it and
        /// draws it once per rendered viewport.
        /// </summary>
        public EvParticlesSystem CreateParticleSystem(String a_file_name, ContentManager a_content_manager)
        {
            EvParticlesSystem particle_system = new EvParticlesSystem(this.Game, a_content_manager, a_file_name);
            m_particles_systems_manager.AddSystem(particle_system);
            return particle_system;
        }

        /// <summary>
        /// Overloads without a_from_editor pass false; the graphic world builds and tracks the
        /// model.
        /// </summary>
        public EvModel CreateModel(String a_file_name, ContentManager a_content_manager)
        {
            return CreateModel(a_file_name, a_content_manager, false);
        }
        public EvModel CreateModel(String a_file_name, ContentManager a_content_manager, bool a_from_editor)
        {
            return m_graphic_world.CreateModel(a_file_name, a_content_manager, a_from_editor);
        }

        public void CreateSkybox(String a_file_name, ContentManager a_content_manager)
        {
            CreateSkybox(a_file_name, a_content_manager, false);
        }
        public void CreateSkybox(String a_file_name, ContentManager a_content_manager, bool a_loaded_from_editor)
        {
            m_graphic_world.CreateSkyBox(a_file_name, a_content_manager, a_loaded_from_editor);
        }

        /// <summary>
        /// Replaces any previous lens flare and initializes it at once, with the direction
        /// normalized so callers may pass any length.
        /// </summary>
        public void CreateLensflare(Vector3 a_light_direction)
        {
            m_lensflare = new EvLensFlare(this, Vector3.Normalize(a_light_direction));
            m_lensflare.Initialize();
        }

        internal EvLocator CreateLocator(ContentManager a_content_manager, bool a_from_editor)
        {
            return m_graphic_world.CreateLocator(a_content_manager, a_from_editor);
        }
        /// <summary>
        /// Reads false and ignores writes while no lens flare exists, e.g. after DisposeLensFlare.
        /// </summary>
        public bool LensFlare
        {
            get { return m_lensflare != null && m_lensflare.m_is_activated; }
            set
            {
                if (m_lensflare != null)
                {
                    m_lensflare.m_is_activated = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the lensflare's direction.
        /// </summary>
        public Vector3 LensFlareDirection
        {
            get { return m_lensflare.LightDirection; }
            set
            {
                if (m_lensflare != null)
                {
                    m_lensflare.LightDirection = value;
                    m_lensflare.LightDirection.Normalize();
                }
            }
        }


        /// <summary>
        /// Needs CreateLensflare to have run first.
        /// </summary>
        public void InitLensflare()
        {
            m_lensflare.Initialize();
        }

        /// <summary>
        /// The glow starts visible from the constructor; this shows it again if other code hid it.
        /// </summary>
        public void ActivateGlow()
        {
            if (m_glow_post_effect != null)
                m_glow_post_effect.Visible = true;
        }

        /// <summary>
        /// The gamepad of this player drives debug step-by-step physics.
        /// </summary>
        public static PlayerIndex DefaultPlayerIndex
        {
            get { return s_default_player_index; }
            set { s_default_player_index = value; }
        }

        /// <summary>
        /// Both volumes are set to 1 at the end of the constructor.
        /// </summary>
        public static float DefaultMusicVolume { get; set; }
        public static float DefaultSoundFxVolume { get; set; }

        public Vector3 AvatarAmbientColor
        {
            set { m_graphic_world.AvatarAmbientColor = value; }
            get { return m_graphic_world.AvatarAmbientColor; }
        }
        public Vector3 DirectionalColor
        {
            set { m_graphic_world.DirectionalColor = value; }
            get { return m_graphic_world.DirectionalColor; }
        }
        /// <summary>
        /// Write-only switch for the overlay drawn over split views.
        /// </summary>
        public bool DrawSplitBackground
        {
            set { m_show_split_backround = value; }
        }
        public EvFontManager FontManager { get { return m_font_manager; } }
        public bool FullScreen { get { return m_graphics_device_manager.IsFullScreen; } }
        public void ToggleFullScreen()
        {
            m_graphics_device_manager.ToggleFullScreen();
        }
        /// <summary>
        /// Always camera 0, whatever the split mode.
        /// </summary>
        public Vector3 CameraPosition { get { return m_camera_manager[0].Position; } }

        /// <summary>
        /// Read from the current device viewport, so during a split-screen draw it gives that
        /// view's size, e.g. 360 for a quarter of a 720-line screen.
        /// </summary>
        public int GameHeight { get { return GraphicsDevice.Viewport.Height; } }
        public int GameWidth { get { return GraphicsDevice.Viewport.Width; } }
        /// <summary>
        /// Set at the start of each Update; null before the first one.
        /// </summary>
        public GameTime GameTime { get; private set; }
        public static String GameTitle
        {
            set { s_game_save_title = value; }
            get { return s_game_save_title; }
        }

        public EvGlobalResourceManager GlobalResourceManager
        {
            get
            {
                return m_global_resources_manager;
            }
        }
        public Vector4 SkyColor
        {
            get { return m_graphic_world.SkyColor; }
            set { m_graphic_world.SkyColor = value; }
        }
        public Vector4 GroundColor
        {
            get { return m_graphic_world.GroundColor; }
            set { m_graphic_world.GroundColor = value; }
        }
        public Vector3 HemiDirection
        {
            get { return m_graphic_world.HemiDirection; }
            set { m_graphic_world.HemiDirection = value; }
        }
        public Vector3 LightDirection
        {
            get { return m_graphic_world.LightDirection; }
            set { m_graphic_world.LightDirection = value; }
        }
        public static float MoveObjectInEditorSpeed
        {
            get { return m_editor_move_object_speed; }
            set { m_editor_move_object_speed = value; }
        }
        /// <summary>
        /// Pauses or resumes both physics systems and the graphic world together; the getter
        /// returns only the stored flag.
        /// </summary>
        public bool PauseWorld
        {
            set
            {
                m_physic_manager.Pause = value;
                m_j_physic.Pause = value;
                m_paused = value;
                m_graphic_world.Pause = value;
            }

            get
            {
                return m_paused;
            }
        }

        public PhysicsManager PhysicThingManager
        { get { return m_physic_manager; } }
        /// <summary>
        /// Holds the value Update chose last, not necessarily the camera's current one.
        /// </summary>
        public static Matrix ProjectionMatrix { get { return m_projection_matrix; } }

        public EvGameState.EvScreenManager ScreenManager
        {
            get
            {
                return m_screen_manager;
            }
        }
        public EvSoundManager3D SoundManager { get { return m_sound_manager; } }
        internal EvSpriteManager SpriteManager
        {
            get
            {
                return m_sprite_manager;
            }
        }
        public EvEngineSettings Settings { get { return m_engine_settings; } }
        public EvSplitScreenMode SplitScreenMode
        {
            set { m_split_mode = value; }
            get { return m_split_mode; }
        }
        public SpriteBatch SpriteBatch { get { return m_sprite_batch; } }

        /// <summary>
        /// Storage set before the high score component exists is only stored here.
        /// </summary>
        public static StorageDevice StorageDevice
        {
            get { return m_storage_device; }
            set
            {
                m_storage_device = value;

                if (m_high_score_component != null)
                {
                    m_high_score_component.SetStorage(value);
                }
            }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// A null world file name is passed on to EvGraphicWorld.
        /// </summary>
        public EvEngine(Game a_game)
            : this(a_game, null)
        {
        }

        /// <summary>
        /// Everything here only builds objects; device-dependent work waits for Initialize and
        /// LoadContent. The GraphicsDeviceManager must be created in the constructor so the game
        /// finds it when it creates the device.
        /// </summary>
        public EvEngine(Game a_game, String a_world_file_name)
            : base(a_game)
        {
            // Setup the graphics device for the game
            m_graphics_device_manager = new GraphicsDeviceManager(a_game);
            // The Xbox 360's profile: the lens flare's occlusion queries need it.
            m_graphics_device_manager.GraphicsProfile = GraphicsProfile.HiDef;
            // Preferred 1280x720 back buffer; ChangeGameWindowSize replaces these values.
            m_graphics_device_manager.PreferredBackBufferWidth = 1280;
            m_graphics_device_manager.PreferredBackBufferHeight = 720;

            // Hooked before the device exists so the 4x multisample count applies to the first
            // device.
            m_graphics_device_manager.PreparingDeviceSettings +=
                new EventHandler<PreparingDeviceSettingsEventArgs>(
                GraphicsPreparingDeviceSettings);
            m_graphics_device_manager.PreferMultiSampling = true;
            // The avatars' planar shadows use the stencil buffer.
            m_graphics_device_manager.PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8;
            // With a fixed step the game calls Update at the target interval; 166666 ticks of 100
            // ns is about 16.67 ms, roughly 60 updates per second.
            a_game.IsFixedTimeStep = true;

            a_game.TargetElapsedTime = new TimeSpan(166666);

            // Presents wait for vertical retrace, pacing frames to the display refresh.
            m_graphics_device_manager.SynchronizeWithVerticalRetrace = true;
            // Add the default gamer service component
            a_game.Components.Add(new GamerServicesComponent(a_game));
            m_screen_manager = new EvGameState.EvScreenManager(this);

            // Create the camera 
            m_camera_manager = new EvCameraManager[6];
            // Six cameras: 0 to 3 for the quarters and 4 and 5 for the horizontal strips, matching
            // m_viewports_array.
            for (int i = 0; i < m_camera_manager.Length; i++)
            {
                // Cameras 4 and 5 get twice the value of the first four, as in
                // ChangeGameWindowSize, where they get double the aspect ratio for their
                // full-width, half-height strips.
                m_camera_manager[i] = new EvCameraManager(this, i < 4 ? 1.7777778f : 3.5555555f);
            }
            m_sound_manager = new EvSoundManager3D(this);
            m_graphic_world = new EvGraphicWorld(this, a_world_file_name);

            m_particles_systems_manager = new EvParticlesSystemManager(this);

            m_sprite_manager = new EvSpriteManager(this);
            // Visible from the start, so Draw always routes the frame through the glow target
            // unless other code hides it.
            m_glow_post_effect = new GlowEffectComponent(Game);
            m_glow_post_effect.Visible = true;

            m_font_manager = new EvFontManager(this);

            // Added to the game components disabled; the StorageDevice setter supplies its storage
            // later.
            m_high_score_component = new EvHighscoreComponent(a_game, null, GameTitle);
            m_high_score_component.Enabled = false;
            a_game.Components.Add(m_high_score_component);

            m_physic_manager = new PhysicsManager(a_game);
            // Gravity of 10 units per second squared pointing down the Y axis.
            m_physic_manager.Gravity = new Vector3(0f, -10f, 0f);
            m_physic_manager.IsIntegratedOnUpdate = true;

            // The JigLibX world: building it makes its physics system the current one, which the
            // EvJ* physic objects join as they are created.
            m_j_physic = new EvJPhysic();
            m_j_physic_entities_manager = new EvManager<EvJPhysicEntity>(this);


            // Registered last, once every member it updates and draws exists.
            a_game.Components.Add(this);

            DefaultMusicVolume = 1;
            DefaultSoundFxVolume = 1;
        }
        #endregion Constructors
        #region Public Methods and Operators

        /// <summary>
        /// Rebuilds the back buffer and views from the window's new client size.
        /// </summary>
        void WindowClientSizeChanged(object sender, EventArgs e)
        {
            ChangeGameWindowSize(Game.Window.ClientBounds.Width, Game.Window.ClientBounds.Height);
        }

        /// <summary>
        /// Resizes the back buffer, gives every camera a new projection and rebuilds the split
        /// viewports.
        /// </summary>
        void ChangeGameWindowSize(int a_width, int a_height)
        {
            // Width and height are raised to at least 2 so halved split viewports stay at least 1
            // pixel; e.g. a 0-pixel width becomes 2 and each quarter gets 1.
            a_width = (int)MathHelper.Max(a_width, 2);
            m_graphics_device_manager.PreferredBackBufferWidth = a_width;

            a_height = (int)MathHelper.Max(a_height, 2);
            m_graphics_device_manager.PreferredBackBufferHeight = a_height;
            // Applied before reading the viewport so the aspect ratio below reflects the new size.
            m_graphics_device_manager.ApplyChanges();

            // Ajust the projection matrix aspect ratio
            float field_of_view = MathHelper.ToRadians(60);
            float aspect_ratio = Game.GraphicsDevice.Viewport.AspectRatio;

            // Every camera gets a 60-degree field of view and a clip range from 1 to 100000 units.
            float near_clip_plane_distance = 1.0f;
            float far_clip_plane_distance = 100000.0f;
            for (int split_i = 0; split_i < m_camera_manager.Length; split_i++)
            {
                // Quarter views keep the full-screen aspect ratio, since halving both sides keeps
                // the proportion.
                if (split_i < 4)
                {
                    m_camera_manager[split_i].UpdateResolution(field_of_view, aspect_ratio,
                    near_clip_plane_distance, far_clip_plane_distance);
                }
                else
                {
                    // Strips are full width but half height, so their ratio doubles: 1280x720
                    // gives about 1.78 for the quarters and about 3.56 for the strips.
                    m_camera_manager[split_i].UpdateResolution(field_of_view, aspect_ratio * 2,
                    near_clip_plane_distance, far_clip_plane_distance);
                }
            }

            // Viewports are rebuilt from the new device viewport.
            CreateViewports();
        }

        /// <summary>
        /// Initializes the subsystems in dependency order, seeds the static camera matrices and
        /// creates the clock last.
        /// </summary>
        public override void Initialize()
        {
            // Runs the component's base initialization before anything reads the device viewport.
            base.Initialize();
            // Needs the graphics device, so it cannot run in the constructor.
            CreateViewports();
            for (int i = 0; i < m_camera_manager.Length; i++)
            {
                m_camera_manager[i].Initialize();
            }
            // Loads before the subsystems start so the editor speeds are set first.
            LoadSettings();
            // Gives the static mouse helper this engine before any screen reads the mouse.
            EvMouse.GameEngine = this;


            m_screen_manager.Initialize();
            // The splash screen is the first screen on the stack.
            m_screen_manager.AddScreen(new EvSplashScreen(this));

            m_sound_manager.Initialize();
            m_font_manager.Initialize();
            m_glow_post_effect.Initialize();

            m_sprite_manager.Initialize();

            m_particles_systems_manager.Initialize();
            m_physic_manager.Initialize();
            m_j_physic_entities_manager.Initialize();
            m_graphic_world.Initialize();
            // The projection starts from camera 0 until the first Update picks one by split mode.
            m_projection_matrix = m_camera_manager[0].Projection;

            // Seeds the static views and their inverses through SetViewMatrix so both arrays are
            // filled before the first Draw.
            for (int i = 0; i < m_camera_manager.Length; i++)
            {
                Matrix view = m_camera_manager[i].View;
                
                   SetViewMatrix(i, ref view);
            }
            // A lens flare created before Initialize is initialized here now the device exists.
            if (m_lensflare != null)
                m_lensflare.Initialize();

            m_clock_manager = new ClockManager(Game);
        }

        /// <summary>
        /// Splits the current device viewport into the six sub-viewports; all of them keep the
        /// device's depth range.
        /// </summary>
        void CreateViewports()
        {
            // Saving it here makes the full-screen viewport follow the latest size after a resize.
            m_default_one_screen_viewport = GraphicsDevice.Viewport;

            for (int i = 0; i < 4; i++)
            {
                m_viewports_array[i].Width = m_default_one_screen_viewport.Width / 2;
                m_viewports_array[i].Height = m_default_one_screen_viewport.Height / 2;

                m_viewports_array[i].MinDepth = m_default_one_screen_viewport.MinDepth;
                m_viewports_array[i].MaxDepth = m_default_one_screen_viewport.MaxDepth;

                // Quarter positions for a 1280x720 screen: 0 at (0,0), 1 at (640,0), 2 at (0,360),
                // 3 at (640,360), each 640x360.
                m_viewports_array[i].X = (i % 2) * m_default_one_screen_viewport.Width / 2;
                m_viewports_array[i].Y = i < 2 ? 0 : m_default_one_screen_viewport.Height / 2;
            }
            // Strip 4 covers the top half and strip 5 the bottom half, each 1280x360 on a 1280x720
            // screen.
            for (int i = 4; i < 6; i++)
            {
                m_viewports_array[i].Width = m_default_one_screen_viewport.Width;
                m_viewports_array[i].Height = m_default_one_screen_viewport.Height / 2;

                m_viewports_array[i].MinDepth = m_default_one_screen_viewport.MinDepth;
                m_viewports_array[i].MaxDepth = m_default_one_screen_viewport.MaxDepth;

                m_viewports_array[i].X = 0;
                m_viewports_array[i].Y = i == 4 ? 0 : m_default_one_screen_viewport.Height / 2;
            }
        }

        /// <summary>
        /// Can run again after UnloadContent: every object is created only when missing, and
        /// textures and global content are reloaded each time.
        /// </summary>
        protected override void LoadContent()
        {
            // Global resources exist only after LoadGlobalResources, so on the first load this is
            // skipped and that method loads them itself.
            if (m_global_resources_manager != null)
            {
                m_global_resources_manager.LoadContent();
                m_font_manager.Load();
            }

            // Recreated here because UnloadContent disposes it and sets it to null.
            if (m_sprite_batch == null)
            {
                m_sprite_batch = new SpriteBatch(m_graphics_device_manager.GraphicsDevice);
            }

            if (m_split_4_texture == null)
            {
                m_split_4_texture = new EvTexture(FOUR_SPLIT_TEXTURE_NAME, ScreenManager);
            }
            if (m_split_2_texture == null)
            {
                m_split_2_texture = new EvTexture(TWO_SPLIT_TEXTURE_NAME, ScreenManager);
            }
            // Loaded on every call, since UnloadContent unloads Game.Content.
            m_split_4_texture.Load(Game.Content);
            m_split_2_texture.Load(Game.Content);

            base.LoadContent();
        }

        /// <summary>
        /// Builds, initializes and loads the shared resources once; later calls do nothing. Fonts
        /// load here because they depend on these resources.
        /// </summary>
        public void LoadGlobalResources()
        {
            if (m_global_resources_manager == null)
            {
                m_global_resources_manager = new EvGlobalResourceManager(this);
                m_global_resources_manager.Initialize(ScreenManager);
                m_global_resources_manager.LoadContent();
                m_font_manager.Load();
            }
        }
        /// <summary>
        /// Falls back to default settings when no compiled asset exists, then copies the editor
        /// speeds into the static properties.
        /// </summary>
        void LoadSettings()
        {
            String settings_full_path = Path.Combine(EvDirectories.ContentDirectory, SETTINGS_FILENAME);

            // The content manager takes names without extension, so the compiled file is checked
            // with ".xnb" added.
            if (File.Exists(settings_full_path + ".xnb"))
            {
                m_engine_settings = (EvEngineSettings)Game.Content.Load<EvEngineSettings>(settings_full_path);
            }
            else
            {
                m_engine_settings = new EvEngineSettings();
            }
            CameraDebugSpeed = m_engine_settings.EDITOR_CAMERA_SPEED;
            MoveObjectInEditorSpeed = m_engine_settings.EDITOR_MOVE_OBJECT_SPEED;
        }

        void SaveSettings()
        {

        }

        /// <summary>
        /// One frame: clock, cleared overlay lists, input, both physics systems, world, particles,
        /// screens, overlays, sound, glow, then cameras and the static matrices.
        /// </summary>
        public override void Update(GameTime a_game_time)
        {
            GameTime = a_game_time;
            m_clock_manager.Update(a_game_time);
            // Sprite and font lists are cleared before screens update so each frame's queue holds
            // only what this frame adds.
            m_sprite_manager.ClearSpriteToRenderList();
            m_font_manager.Clear();
            // Input is read before physics and screens so both see this frame's state.
            EvGamePadsManager.Update(a_game_time);
            EvKeyboard.Update(a_game_time);
            EvMouse.Update(Game.IsActive, a_game_time);
            // Henge3D steps first, then the JigLibX world, then the JigLibX entities that follow
            // it.
            UpdatePhysics(a_game_time);
            m_j_physic.Update(a_game_time);
            m_j_physic_entities_manager.Update(a_game_time);
            m_graphic_world.Update(a_game_time);
            m_particles_systems_manager.Update(a_game_time);
            // Screens update after the world and physics, so game logic reads this frame's
            // positions.
            m_screen_manager.Update(a_game_time);

            m_sprite_manager.Update(a_game_time);
            m_font_manager.Update(a_game_time);

            m_sound_manager.Update(a_game_time);

            m_glow_post_effect.Update(a_game_time);

            // Update cameras
            for (int i = 0; i < m_camera_manager.Length; i++)
            {
                // Every camera updates in every mode, so switching split mode finds all views
                // current.
                m_camera_manager[i].Update(a_game_time);
                m_view_matrix[i] = m_camera_manager[i].View;
            }
            // Only the horizontal split uses camera 4's projection; every other mode, including
            // SPLIT_FOUR, uses camera 0's.
            if (m_split_mode != EvSplitScreenMode.SPLIT_HORIZONTAL)
            {
                m_projection_matrix = m_camera_manager[0].Projection;
            }
            else
            {
                m_projection_matrix = m_camera_manager[4].Projection;
            }

            base.Update(a_game_time);
        }

        /// <summary>
        /// Steps Henge3D physics once per engine Update.
        /// </summary>
        private void UpdatePhysics(GameTime a_game_time)
        {
            ReleaseUpdatePhysics(a_game_time);
        }

        void ReleaseUpdatePhysics(GameTime a_game_time)
        {
            m_physic_manager.Update(a_game_time);
        }

        /// <summary>
        /// Debug builds only: when the DisplaySafeArea option is on, shades the four bands outside
        /// the title-safe area with half-transparent white.
        /// </summary>
        [Conditional("DEBUG")]
        void DebugDisplayTitleSafeArea()
        {
            if (EvDebugOptions.GetOption("Render.DisplaySafeArea") && GlobalResourceManager != null
               && m_graphics_device_manager != null
               && m_graphics_device_manager.GraphicsDevice != null)
            {
                int titlesafe_width;
                int titlesafe_height;
                Rectangle titlesafe_rect;
                Color colo;
                titlesafe_width = GraphicsDevice.DisplayMode.Width;
                titlesafe_height = GraphicsDevice.DisplayMode.Height;
                titlesafe_rect = m_graphics_device_manager.GraphicsDevice.DisplayMode.TitleSafeArea;
                colo = Color.White;
                colo.A = 127;

                // Left, top, bottom and right bands in that order; e.g. a 1280x720 mode with a
                // 1024x576 safe area gives 128-pixel side bands and 72-pixel top and bottom bands.
                GlobalResourceManager.BlankTexture.RenderOnScreen(new Rectangle(0, 0, (titlesafe_width - titlesafe_rect.Width) / 2, titlesafe_height), colo, SpriteBlendMode.AlphaBlend);
                GlobalResourceManager.BlankTexture.RenderOnScreen(new Rectangle(0, 0, titlesafe_width, (titlesafe_height - titlesafe_rect.Height) / 2), colo, SpriteBlendMode.AlphaBlend);
                GlobalResourceManager.BlankTexture.RenderOnScreen(new Rectangle(0, titlesafe_height - (titlesafe_height - titlesafe_rect.Height) / 2, titlesafe_width, (titlesafe_height - titlesafe_rect.Height) / 2), colo, SpriteBlendMode.AlphaBlend);
                GlobalResourceManager.BlankTexture.RenderOnScreen(new Rectangle(titlesafe_width - (titlesafe_width - titlesafe_rect.Width) / 2, 0, (titlesafe_width - titlesafe_rect.Width) / 2, titlesafe_height), colo, SpriteBlendMode.AlphaBlend);
            }
        }
        /// <summary>
        /// Debug builds only: in step-by-step mode physics advances one step per right-shoulder
        /// press of the default player's pad, otherwise every call.
        /// </summary>
        [Conditional("DEBUG")]
        void DebugUpdatePhysics(GameTime a_game_time)
        {
            if (m_step_by_step_physic)
            {
                if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).RightShoulderJustPressed)
                {
                    m_physic_manager.Update(a_game_time);
                }
            }
            else
            {
                m_physic_manager.Update(a_game_time);
            }
        }

        /// <summary>
        /// Frame order: glow target, screens, the world per viewport (skipped while loading), glow
        /// composite, then sprites, fonts and the fade over everything.
        /// </summary>
        public override void Draw(GameTime a_game_time)
        {
            // With the glow on, the frame is drawn into the glow's scene target, which the glow
            // then combines onto the back buffer.
            m_glow_post_effect.BeginScene();
            // Screens draw before the 3D views, so the views cover anything screens drew in their
            // areas.
            m_screen_manager.Draw(a_game_time);

            // While the screen manager reports loading, no 3D view is drawn.
            if (!m_screen_manager.IsLoading)
            {
                switch (m_split_mode)
                {
                    case EvSplitScreenMode.SPLIT_NONE:
                        GraphicsDevice.Viewport = m_default_one_screen_viewport;
                        DrawViewport(a_game_time, 0);
                        break;

                    case EvSplitScreenMode.SPLIT_HORIZONTAL:
                        // Strips 4 and 5 draw with cameras 4 and 5.
                        for (int i = 4; i < 6; i++)
                        {
                            GraphicsDevice.Viewport = m_viewports_array[i];
                            DrawViewport(a_game_time, i);
                        }
                        // The overlay is laid once over both strips.
                        if (!m_show_split_backround) break;

                        m_split_2_texture.RenderOnScreen(Point.Zero);
                        break;

                    case EvSplitScreenMode.SPLIT_FOUR:
                        // Quarters draw with cameras 0 to 3, matching
                        // GetCameraManager(PlayerIndex).
                        for (int i = 0; i < 4; i++)
                        {
                            GraphicsDevice.Viewport = m_viewports_array[i];
                            DrawViewport(a_game_time, i);
                        }
                        if (m_show_split_backround)
                        {
                            m_split_4_texture.RenderOnScreen(Point.Zero);
                        }
                        break;
                }
            }

            // Combines the glow target onto the back buffer before the 2D layers, so sprites and
            // text are not blurred.
            m_glow_post_effect.Draw(a_game_time);

            // Sprites and fonts queued during Update draw after the 3D views, on top of them.
            m_sprite_manager.Draw(a_game_time);

            m_font_manager.Draw(a_game_time);
            // The fade draws last so it covers the whole frame.
            ScreenManager.DrawFade(a_game_time);

            base.Draw(a_game_time);
        }

        /// <summary>
        /// Draws one view with the camera and matrices of the same index; the caller must set the
        /// device viewport first.
        /// </summary>
        private void DrawViewport(GameTime a_game_time, int a_viewport_index)
        {
            // The camera draws first, then the skybox and world, then the particles and lens
            // flare. Each layer draws over the ones before it in this viewport.
            m_camera_manager[a_viewport_index].Draw(a_game_time);

            m_graphic_world.DrawSkyBox(a_game_time, a_viewport_index);
            m_graphic_world.Draw(a_game_time, a_viewport_index);

            m_particles_systems_manager.Draw(a_game_time, a_viewport_index);
            if (m_lensflare != null)
            {
               
                // The lens flare uses this view's static view matrix and the shared projection
                // chosen in Update.
                m_lensflare.View = GetViewMatrix(a_viewport_index);
                m_lensflare.Projection = ProjectionMatrix;
                m_lensflare.Draw(a_game_time, a_viewport_index);
            }
        }

        [Conditional("DEBUG")]
        void DrawDebugManager()
        {
        }
        /// <summary>
        /// Releases the sprite batch and Henge3D physics, nulling each so a second call skips them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            SaveSettings();
            if (m_sprite_batch != null)
            {
                m_sprite_batch.Dispose();
                m_sprite_batch = null;
            }

            if (m_physic_manager != null)
            {
                m_physic_manager.Dispose();
                m_physic_manager = null;
            }

            base.Dispose(disposing);
        }

        #endregion Public Methods and Operators

        #region Methods

        /// <summary>
        /// Removes the model from the graphic world's lists.
        /// </summary>
        public void RemoveModel(EvModel a_model)
        {
            m_graphic_world.RemoveModel(a_model);
        }

        /// <summary>
        /// Returns the device to the engine's base state: opaque, depth tested and written,
        /// wrapping anisotropic sampling on stage 0, counter-clockwise culling. XNA 4.0 has no
        /// fixed-function alpha test (the first version cut off below alpha 90).
        /// </summary>
        internal void ResetRenderStates()
        {
            AlphaBlending = false;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            // Wrapping anisotropic sampling (the mip filter is linear).
            GraphicsDevice.SamplerStates[0] = SamplerState.AnisotropicWrap;

            GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;


            GraphicsDevice.BlendState = BlendState.Opaque;
        }

        /// <summary>
        /// This method set the next camera state, can be used to force a camera to switch to a specific state regardless of
        /// what the current manager state is.
        /// </summary>
        public void SetNextCameraState(EvCameraManager.CameraType a_camera_type, GameTime a_game_time, int a_split_screen_index)
        {
            // a_split_screen_index picks one of the six cameras, 0 to 5.
            m_camera_manager[a_split_screen_index].SetNextCameraState(a_camera_type, a_game_time);
        }

        /// <summary>
        /// Disposes the sprite batch and unloads global and game content; LoadContent rebuilds
        /// them.
        /// </summary>
        protected override void UnloadContent()
        {
            if (m_sprite_batch != null)
            {
                m_sprite_batch.Dispose();
                m_sprite_batch = null;
            }
            if (m_global_resources_manager != null)
            {
                m_global_resources_manager.UnloadContent();
            }
            // Unloads every asset loaded through Game.Content, including the split textures.
            Game.Content.Unload();

            base.UnloadContent();
        }

        public void SetPhysicWorldOnPause(bool a_pause)
        {

        }

        [Conditional("DEBUG")]
        void AddDebugCommands()
        {
        }

        /// <summary>
        /// Debug builds only: registers the debug options and the callbacks that apply them.
        /// </summary>
        [Conditional("DEBUG")]
        void AddDebugOptions()
        {
            EvDebugOptions.DoModelessDialog(this);
            EvDebugOptions.SetOption("Render.FullScreen", false);
            EvDebugOptions.SetOptionCallback("Render.FullScreen", delegate(String an_option, bool a_new_value)
            {
                // Toggles only when the requested state differs from the current one.
                if (m_graphics_device_manager.IsFullScreen != a_new_value)
                {
                    m_graphics_device_manager.ToggleFullScreen();
                }
            });

            EvDebugOptions.SetOption("Render.WireFrame", false);
            EvDebugOptions.SetOptionCallback("Render.WireFrame", delegate(String an_option, bool a_new_value)
            {
                if (a_new_value)
                {
                    // A new RasterizerState keeps the default counter-clockwise culling, so
                    // wireframe shows the same faces as solid drawing.
                    m_graphics_device_manager.GraphicsDevice.RasterizerState = new RasterizerState { FillMode = FillMode.WireFrame };
                }
                else
                {
                    m_graphics_device_manager.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
                }
            });

            EvDebugOptions.SetOption("Render.DrawMousePos", false);

            EvDebugOptions.SetOption("Profile.ShowFPS", true);

            EvDebugOptions.SetOption("Render.ShowBoundingSphere", false);

            EvDebugOptions.SetOption("HPhysic.Pause", false);
            EvDebugOptions.SetOptionCallback("HPhysic.Pause", delegate(string an_option, bool a_new_value)
            {
                // Pauses Henge3D only; the JigLibX world and the graphic world keep running.
                m_physic_manager.Pause = a_new_value;
            });
            EvDebugOptions.SetOption("HPhysic.StepByStep", false);
            EvDebugOptions.SetOptionCallback("HPhysic.StepByStep", delegate(string an_option, bool a_new_value)
            {
                // Turning step mode on also unpauses physics so each button press can advance it.
                m_step_by_step_physic = a_new_value;
                if (m_step_by_step_physic)
                {
                    m_physic_manager.Pause = false;
                }
            });
            EvDebugOptions.SetOption("Render.DisplaySafeArea", false);

            EvDebugOptions.SetOption("Physic.ShowCollisionSkin", false);
        }


        /// <summary>
        /// Builds a world-space picking ray from the mouse through camera 0's view and the shared
        /// projection, using the device viewport current at call time.
        /// </summary>
        public Ray CalculateCursorRay()
        {
            Vector2 screen_pick_position = new Vector2(EvMouse.MousePos.X, EvMouse.MousePos.Y);

            // The mouse position at depth 0 and depth 1 unprojects to the near and far clip
            // planes.
            Vector3 near_source = new Vector3(screen_pick_position, 0f);
            Vector3 far_source = new Vector3(screen_pick_position, 1f);

            Vector3 near_point;
            Vector3 far_point;

            near_point = GraphicsDevice.Viewport.Unproject(near_source, ProjectionMatrix, GetViewMatrix(0),
                                                                Matrix.Identity);
            far_point = GraphicsDevice.Viewport.Unproject(far_source, ProjectionMatrix, GetViewMatrix(0),
                                                                Matrix.Identity);

            // Near point to far point, normalized, gives the ray direction through the cursor.
            Vector3 direction = far_point - near_point;
            direction.Normalize();

            return new Ray(near_point, direction);
        }


        /// <summary>
        /// Removes all models and light from the view and reset the particle manager.
        /// 
        /// Can be used within the editor or any other scene while we only want to reset the level an not the game engine.
        /// </summary>
        public void ResetGameWorld(bool a_except_avatars = false)
        {
            // The lens flare is only deactivated here, not disposed. LensFlare keeps its object
            // for reuse.
            if (m_lensflare != null)
            {
                m_lensflare.m_is_activated = false;
            }
            if (m_graphic_world != null)
            {
                // With a_except_avatars true the graphic world keeps its avatars.
                m_graphic_world.Reset(a_except_avatars);
            }
            if (m_particles_systems_manager != null)
            {
                // Disposes the manager's current systems.
                m_particles_systems_manager.Dispose();
            }
            // Remove physic things
            if (m_physic_manager != null)
            {
                // Clears only Henge3D things; JigLibX entities are cleared by ClearPhysicWorld.
                m_physic_manager.Clear();
            }
        }
        [Conditional("EV_EDITOR")]
        void ResetEditor()
        {
        }
        /// <summary>
        /// Reloads the graphic world from its current source.
        /// </summary>
        public void ReloadGraphicWorld()
        {
            m_graphic_world.Reload();
        }
        internal void SaveWorld(string a_file_name)
        {
        }
        /// <summary>
        /// Reloads the graphic world from the given compiled world file.
        /// </summary>
        public void LoadWorld(String compiled_file_name)
        {
            m_graphic_world.Reload(compiled_file_name);
        }
        /// <summary>
        /// Game code always gets a non-editor asteroid; the internal overload lets the editor pass
        /// true.
        /// </summary>
        public EvAsteroid CreateAsteroid(String a_file_name, ContentManager a_content_manager)
        {
            return CreateAsteroid(a_file_name, a_content_manager, false);
        }
        internal EvAsteroid CreateAsteroid(String a_file_name, ContentManager a_content_manager, bool a_from_editor)
        {
            return m_graphic_world.CreateAsteroid(a_file_name, a_content_manager, a_from_editor);
        }
        [Conditional("EV_EDITOR")]
        internal void AddItemToEditor(IEvEditable a_item)
        {
        }
        internal void RemoveAsteroid(IEvEditable an_item_to_delete)
        {
            m_graphic_world.RemoveAsteroid(an_item_to_delete);
        }
        internal EvPlanet CreatePlanet(String a_file_name, ContentManager a_content_manager, bool a_from_editor)
        {
            return m_graphic_world.CreatePlanet(a_file_name, a_content_manager, a_from_editor);
        }
        internal void RemovePlanet(IEvEditable an_item_to_delete)
        {
            m_graphic_world.RemovePlanet(an_item_to_delete);
        }

        /// <summary>
        /// The graphic world writes its own state.
        /// </summary>
        internal void SaveWorld()
        {
            m_graphic_world.Save();
        }

        public void LoadWorld()
        {
            m_graphic_world.LoadGraphicWorld();
        }

        internal void DisableEditorSave()
        {
        }
        internal EvModel CreateAlphaModel(String a_file_name, ContentManager a_content_manager)
        {
            return CreateAlphaModel(a_file_name, a_content_manager, false);
        }
        public EvModel CreateAlphaModel(String a_file_name, ContentManager a_content_manager, bool a_from_editor)
        {
            return m_graphic_world.CreateAlphaModel(a_file_name, a_content_manager, a_from_editor);
        }

        public EvBackgroundObject CreateBackgroundObject(String a_compiled_file_name, ContentManager a_content_manager, bool a_from_editor)
        {
            return m_graphic_world.CreateBackgroundObject(a_compiled_file_name, a_content_manager, a_from_editor);
        }
        /// <summary>
        /// Builds a Henge3D entity from a compiled file; the overload below wraps an existing body.
        /// </summary>
        public EvHPhysicEntity CreatePhysicThing(String a_compiled_file_name, ContentManager a_content_manager, bool a_from_editor)
        {
            return m_graphic_world.CreatePhysicThing(a_compiled_file_name, a_content_manager, a_from_editor);
        }
        public EvHPhysicEntity CreatePhysicThing(RigidBody a_body)
        {
            return m_graphic_world.CreatePhysicThing(a_body);
        }
        /// <summary>
        /// Avatar overloads without a_editor_created pass false; a null description name is cast to
        /// String to select that overload of CreateAvatar.
        /// </summary>
        public EvAvatar CreateAvatar(int[] a_animation_array)
        {
            return m_graphic_world.CreateAvatar(false, (String)null, a_animation_array);
        }
        public EvAvatar CreateAvatar(String a_description_file_name, int[] a_animation_array)
        {
            return m_graphic_world.CreateAvatar(false, a_description_file_name, a_animation_array);
        }

        public EvAvatar CreateAvatar(PlayerIndex a_player_index, int[] a_animation_array)
        {
            return m_graphic_world.CreateAvatar(false, a_player_index, a_animation_array);
        }

        /// <summary>
        /// The player's avatar, with every animation loaded so far.
        /// </summary>
        public EvAvatar CreateAvatar(PlayerIndex a_player_index)
        {
            // Passes every animation key loaded so far, so the avatar can play each of them.
            return CreateAvatar(a_player_index, EvAvatarAnimationsDictionary.GetAnimationKeys());
        }

        public EvAvatar CreateAvatar(bool a_editor_created, int[] a_animation_array)
        {
            return m_graphic_world.CreateAvatar(a_editor_created, (String)null, a_animation_array);
        }

        internal void RemoveBackgroundObject(IEvEditable an_item_to_delete)
        {
            m_graphic_world.RemoveBackgroundObject(an_item_to_delete);
        }

        [Conditional("DEBUG")]
        void ShowDebugTemporaryPhysicPlane(Vector3 a_point1, Vector3 a_point2, Vector3 a_point3, Vector3 a_point4)
        {
            if (EvDebugOptions.GetOption("Physic.ShowTemporaryCollisionPlanes"))
            {
                // The quad is split into triangles (p1,p2,p3) and (p1,p3,p4), sharing the p1-p3
                // diagonal; each normal's side follows its triangle's winding.
                Vector3 a = a_point2 - a_point1;
                Vector3 c = a_point3 - a_point1;
                Vector3 normalPos = Vector3.Cross(a, c);
                normalPos.Normalize();
                Vector3 a2 = a_point3 - a_point1;
                Vector3 c2 = a_point4 - a_point1;
                Vector3 normalNeg = Vector3.Cross(a2, c2);
                normalNeg.Normalize();
            }
        }

        public EvHeightMapObject CreateHeightMap(String a_compiled_file_name, ContentManager a_content_manager, bool a_from_editor)
        {
            return m_graphic_world.CreateHeightMap(a_compiled_file_name, a_content_manager, a_from_editor);
        }

        internal void RemoveHeightMap(IEvEditable an_item_to_delete)
        {
            m_graphic_world.RemoveHeightMap(an_item_to_delete);
        }

        internal void RemoveLocator(IEvEditable an_item_to_delete)
        {
            m_graphic_world.RemoveLocator(an_item_to_delete);
        }

        internal EvHeightMapObject GetHeightMap()
        {
            return m_graphic_world.GetHeightMap();
        }
        
        public void CreateWorld(String a_world_name, ContentManager a_content)
        {
            m_graphic_world.CreateWorld(a_world_name, a_content);
        }

        internal EvTurboObject CreateTurboObject(ContentManager a_content_manager)
        {
            return m_graphic_world.CreateTurboObject(a_content_manager);
        }

        internal void RemoveTurboObject(IEvEditable an_item_to_delete)
        {
            m_graphic_world.RemoveTurboObject(an_item_to_delete);
        }

        /// <summary>
        /// Lets the graphic world test the position against the track's turbo objects.
        /// </summary>
        public bool CheckTrackTurboes(Vector3 a_position)
        {
            return m_graphic_world.CheckTrackTurboes(a_position);
        }

        /// <summary>
        /// After this LensFlare reads false and DrawViewport skips the flare until CreateLensflare
        /// builds a new one.
        /// </summary>
        internal void DisposeLensFlare()
        {
            if (m_lensflare != null)
            {
                m_lensflare.Dispose();
            }
            m_lensflare = null;

        }
        public EvHighscoreComponent GetHighScoreComponent()
        {
            return m_high_score_component;
        }
        internal void RemoveAvatar(IEvEditable an_item_to_delete)
        {
            m_graphic_world.RemoveAvatar(an_item_to_delete);
        }

        /// <summary>
        /// Loads an animation and its event data from their content folders and stores both in the
        /// shared animation dictionary under the given key.
        /// </summary>
        public static void LoadAnimation(String a_animation_name, ContentManager a_content_manager, int an_animation_key)
        {
            // Backslashes become forward slashes in the asset path, e.g. "run\fast" loads
            // "run/fast" here and "run/fast_events" from the events folder.
            EvCustomAvatarAnimationData animation_data = (EvCustomAvatarAnimationData)a_content_manager.Load<EvCustomAvatarAnimationData>(Path.Combine(EvDirectories.ContentAnimationDirectory, a_animation_name.Replace('\\', '/')));
            EvAnimationEventData anim_even_data = (EvAnimationEventData)a_content_manager.Load<EvAnimationEventData>(Path.Combine(EvDirectories.ContentAnimationEventsDirectory, a_animation_name.Replace('\\', '/') + "_events"));

            // The stored name is the one given, before slash conversion.
            animation_data.Name = a_animation_name;
            EvAvatarAnimationsDictionary.AddAnimation(an_animation_key, animation_data, anim_even_data);
        }

        /// <summary>
        /// Loads an animation that avatars then play by its name (EvAvatar.PlayAnimation(string, ...)).
        /// </summary>
        public void LoadAnimation(String a_animation_name, ContentManager a_content_manager)
        {
            // Reuses the key already mapped to this name or creates one.
            LoadAnimation(a_animation_name, a_content_manager, EvAvatarAnimationsDictionary.GetOrCreateAnimationKey(a_animation_name));
        }

        public void RemoveStartingBlock(IEvEditable an_item_to_delete)
        {
            m_graphic_world.RemoveStartingBlock(an_item_to_delete);
        }

        internal EvStartingBlock CreateStartingBlock(ContentManager a_content_manager, bool a_from_editor, bool a_create_model)
        {
            return m_graphic_world.CreateStartingBlockObject(a_content_manager, a_from_editor, a_create_model);
        }

        /// <summary>
        /// Finds a starting block by type and ID in the graphic world.
        /// </summary>
        public EvStartingBlock GetStartingBlock(EvStartingBlockSettings.EvStartingBlockType a_type, EvStartingBlockSettings.EvStartingEntityBlockID a_ID)
        {
            return m_graphic_world.GetStartingBlock(a_type, a_ID);
        }

        /// <summary>
        /// Empties the shared animation dictionary; avatars created later with GetAnimationKeys get
        /// none of the removed animations.
        /// </summary>
        public void ClearAnimationsDictionary()
        {
            EvAvatarAnimationsDictionary.ClearDictionary();
        }

        internal bool IsInEditorList(IEvEditable avatar)
        {
            return false;
        }
        /// <summary>
        /// Gets the viewport at the given index.
        /// </summary>
        /// <returns>Viewport at the given index.</returns>
        internal Viewport GetViewport(int a_viewport_index)
        {
            return m_viewports_array[a_viewport_index];
        }

        /// <summary>
        /// Valid indices are 0 to 5; any other index throws.
        /// </summary>
        public static Matrix GetViewMatrix(int a_split_screen_index)
        {
            return m_view_matrix[a_split_screen_index];
        }

        /// <summary>
        /// Stores the view and its inverse together so the two arrays stay paired.
        /// </summary>
        public static void SetViewMatrix(int a_split_screen_index, ref Matrix a_view_matrix)
        {
            m_view_matrix[a_split_screen_index] = a_view_matrix;
            // Inverted in place from the stored copy, by reference to avoid copying matrices.
            Matrix.Invert(ref m_view_matrix[a_split_screen_index], out m_inverse_view_matrix[a_split_screen_index]);
        }

        public EvCameraManager GetCameraManager(int a_index)
        {
            return m_camera_manager[a_index];
        }

        /// <summary>
        /// The camera manager of the player's quarter view (player one is view 0).
        /// </summary>
        public EvCameraManager GetCameraManager(PlayerIndex a_player_index)
        {
            // PlayerIndex.One is 0 up to Four at 3, so each player maps to one quarter camera.
            return GetCameraManager((int)a_player_index);
        }

        /// <summary>
        /// Returns the gamertag of the signed-in gamer on that player index, or "PLAYER n" with n
        /// one more than the index when nobody is signed in there.
        /// </summary>
        public static String GetGamerTag(int a_player_number)
        {
            // a_player_number 2 gives "PLAYER 3" unless a gamer on index 2 is found below.
            String player_name = DEFAULT_PLAYER_NAME + (a_player_number + 1);

            foreach (SignedInGamer signed_in_gamer in Gamer.SignedInGamers)
            {
                // The last matching gamer wins; entries on other indices are ignored.
                if (signed_in_gamer != null && (int)signed_in_gamer.PlayerIndex == a_player_number)
                {
                   player_name = signed_in_gamer.Gamertag;
                }
            }

            return player_name;
        }

        public EvAvatar CreateAvatar(bool a_editor_created, byte[] a_avatar_description, int[] a_index_array)
        {
            return m_graphic_world.CreateAvatar(a_editor_created, a_avatar_description, a_index_array);
        }

        public void AddExisitingAvatar(EvGameEntity.EvAvatar.EvAvatar evAvatar)
        {
            m_graphic_world.AddExisitingAvatar(evAvatar);
        }

        internal void RemoveAvatar(EvAvatar an_avatar)
        {
            m_graphic_world.RemoveAvatar(an_avatar);
        }

        public EvAvatar FindAvatarByName(String a_name)
        {
            return m_graphic_world.FindAvatarByName(a_name);
        }

        /// <summary>
        /// Called while the device is being created, before its presentation parameters are
        /// applied.
        /// </summary>
        private void GraphicsPreparingDeviceSettings(object sender,
                                                       PreparingDeviceSettingsEventArgs e)
        {
            PresentationParameters param =
                e.GraphicsDeviceInformation.PresentationParameters;

            // Requests 4 samples per pixel for the back buffer.
            param.MultiSampleCount = 4;
        }

        internal void RotateLight(float p, float p_2)
        {
            m_graphic_world.RotateLight(p, p_2);
        }

        /// <summary>
        /// XNA 4.0 has one stencil format, Depth24Stencil8, which every profile supports. It
        /// throws if the default adapter supports no profile.
        /// </summary>
        static DepthFormat SelectStencilMode()
        {
            // Only the Reach profile is tested, as the summary describes.
            GraphicsAdapter adapter = GraphicsAdapter.DefaultAdapter;

            if (adapter.IsProfileSupported(GraphicsProfile.Reach))
                return DepthFormat.Depth24Stencil8;

            throw new InvalidOperationException("Could Not Find Stencil Buffer for Default Adapter");
        }

        public EvLocator GetLocator(int a_index)
        {
            return m_graphic_world.GetLocator(a_index);
        }

        public static Matrix GetProjectionMatrix()
        {
            return m_projection_matrix;
        }
        /// <summary>
        /// Removes the entity from the graphic world and its body from Henge3D physics.
        /// </summary>
        public void RemovePhysicThing(EvHPhysicEntity physic_entity)
        {
            m_graphic_world.RemovePhysicThing(physic_entity);
            m_physic_manager.Remove(physic_entity.PhysicThing);
        }

        /// <summary>
        /// A JigLibX entity: the physic object, with the model of that name (none for an empty
        /// name) following it. The engine updates it.
        /// </summary>
        public EvJPhysicEntity CreatePhysicEntity(String a_model_name, ContentManager a_content_manager, bool a_from_editor, EvJPhysicObject a_physic_object)
        {
            EvJPhysicEntity physic_entity = new EvJPhysicEntity(a_model_name, a_content_manager, this, a_from_editor, a_physic_object);
            m_j_physic_entities_manager.Add(physic_entity);
            return physic_entity;
        }

        /// <summary>
        /// Removes every JigLibX entity and starts a new, empty JigLibX world.
        /// </summary>
        public void ClearPhysicWorld()
        {
            // Each entity's model is taken out of the graphic world first, or it would keep
            // drawing after the entities go.
            for (int i = 0; i < m_j_physic_entities_manager.Count; i++)
            {
                if (m_j_physic_entities_manager[i].Model != null)
                {
                    m_graphic_world.RemoveModel(m_j_physic_entities_manager[i].Model);
                }
            }
            // Clears the entity list before the world is replaced.
            m_j_physic_entities_manager.RemoveAll();
            // Per the constructor's note, a new EvJPhysic becomes the current physics system, so
            // objects created later join this empty world.
            m_j_physic = new EvJPhysic();
            // Carries the engine's pause state over to the new world.
            m_j_physic.Pause = m_paused;
        }

        public ClockManager ClockManager()
        {
            return m_clock_manager;
        }

        /// <summary>
        /// Valid only after LoadGlobalResources has created the shared resource manager.
        /// </summary>
        public static ContentManager GlobalContent
        {
            get
            {
                return m_global_resources_manager.Content;
            }
        }

        #endregion Methods

        /// <summary>
        /// Declares the Win32 SetWindowPos function from user32.dll, which moves, resizes or
        /// reorders a window given its handle, z-order, position, size and flags.
        /// </summary>
        public class User32
        {
            [DllImport("user32.dll")]
            public static extern void SetWindowPos(uint Hwnd, uint Level, int X, 
            int Y, int W, int H, uint Flags);
        }

    }
}
