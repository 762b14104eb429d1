/*
 * Holds every object of a loaded scene in per-kind EvManager collections, plus one skybox, one
 * height map and one directional light, and drives their loading, per-frame update, drawing and
 * teardown. A world is first named through the constructor or CreateWorld. LoadGraphicWorld then
 * reads an EvGraphicWorldSettings asset through the content pipeline and calls the Create methods,
 * each of which constructs an object and registers it in its manager. Update advances the managers
 * every frame, holding back avatars while paused. Draw renders starting blocks, models, avatars
 * and then alpha models with additive blending, while DrawSkyBox is called separately for each
 * split-screen view. Reset and Reload tear the scene down and rebuild it from a settings file, and
 * the editor-only Save(string) copies the live objects back into the settings object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml.Serialization;
using System.Xml;
using EvSharedStruct;
using Calvovio.EvGameEntity;
using Calvovio.EvGameEntity.EvAvatar;
using Calvovio.EvGameEntity.EvLogicalEntity;
using Calvovio.EvGraphics.EvLights;
using Calvovio.EvHelpers;

namespace Calvovio.EvGraphics
{
    /// <summary>
    /// World contains all GameObject to draw.
    /// </summary>
    class EvGraphicWorld : DrawableGameComponent
    {
        #region Const

        private const string GRAPHIC_WORLD_SETTINGS = @"GraphicWorld";

        #endregion

        #region Files managers

        /// <summary>
        /// Plain models registered by CreateModel. The Remove methods for asteroids, planets,
        /// background, turbo and physic objects also take each entity's Model out of this manager.
        /// </summary>
        private EvManager<EvModel> m_models_manager;
        /// <summary>
        /// Models drawn in their own pass with additive blending switched on. Only CreateAlphaModel
        /// fills this manager.
        /// </summary>
        private EvManager<EvModel> m_alpha_models_manager;
        private EvManager<EvAsteroid> m_asteroid_manager;
        private EvManager<EvBackgroundObject> m_background_objects_manager;
        private EvManager<EvHPhysicEntity> m_h_physic_entities_manager;
        private EvManager<EvTurboObject> m_turbo_objects_manager;
        private EvManager<EvStartingBlock> m_starting_block_objects_manager;
        private EvManager<EvLocator> m_locators_manager;
        private EvManager<EvAvatar> m_avatar_objects_manager;
        /// <summary>
        /// The single height map. No manager holds it, so Update, Reset, UnloadContent and
        /// CreateHeightMap handle it directly.
        /// </summary>
        private EvHeightMapObject m_height_map;

        private EvManager<EvPlanet> m_planet_manager;

        #endregion

        #region Members

        private EvEngine m_engine;
        /// <summary>
        /// Assigned only in CreateWorld. The parameterless LoadGraphicWorld and Reload() load
        /// through it, and LoadGraphicWorld also uses it for several object kinds even when a
        /// different content manager is passed in.
        /// </summary>
        private ContentManager m_content_manager;
        private string m_file_name;
        /// <summary>
        /// Starts with default values so CreateLight and Save can read it before any file is
        /// loaded. LoadGraphicWorld replaces it with the asset it loads.
        /// </summary>
        private EvGraphicWorldSettings m_settings = new EvGraphicWorldSettings();
        private EvSkybox m_skybox;

        /// <summary>
        /// Created uninitialised in the constructor and replaced by an initialised, configured
        /// light in CreateLight. The lighting properties below read and write this field directly.
        /// </summary>
        private EvDirectionalLight m_directional_light;

        /// <summary>
        /// Each lighting property forwards to whichever light object is current, so a value set
        /// here is lost when CreateLight builds a new light during loading.
        /// </summary>
        public Vector3 AvatarAmbientColor
        {
            get { return m_directional_light.AmbientColor; }
            set { m_directional_light.AmbientColor = value; }
        }

        public Vector3 DirectionalColor
        {
            get { return m_directional_light.DirectionalColor; }
            set { m_directional_light.DirectionalColor = value; }
        }

        public Vector4 SkyColor
        {
            get { return m_directional_light.SkyColor; }
            set { m_directional_light.SkyColor = value; }
        }

        public Vector4 GroundColor
        {
            get { return m_directional_light.GroundColor; }
            set { m_directional_light.GroundColor = value; }
        }

        public Vector3 HemiDirection
        {
            get { return m_directional_light.HemiDirection; }
            set { m_directional_light.HemiDirection = value; }
        }

        public Vector3 LightDirection
        {
            get { return m_directional_light.LightDirection; }
            set { m_directional_light.LightDirection = value; }
        }

        bool m_paused;

        /// <summary>
        /// Write-only. While it is true, Update skips the avatar manager but keeps updating every
        /// other object.
        /// </summary>
        public bool Pause
        {
            set { m_paused = value; }
        }
        #endregion Members

        #region Constructors
        /// <summary>
        /// Default ctor 
        /// </summary>
        internal EvGraphicWorld(EvEngine an_engine, string a_file_name)
            : base(an_engine.Game)
        {
            // Only the managers and a placeholder light are built here. Nothing is loaded until
            // LoadContent or Reload runs, and the content manager arrives later through
            // CreateWorld.
            m_engine = an_engine;
            m_models_manager = new EvManager<EvModel>(m_engine);
            m_alpha_models_manager = new EvManager<EvModel>(m_engine);
            m_asteroid_manager = new EvManager<EvAsteroid>(m_engine);
            m_background_objects_manager = new EvManager<EvBackgroundObject>(m_engine);
            m_h_physic_entities_manager = new EvManager<EvHPhysicEntity>(m_engine);
            m_turbo_objects_manager = new EvManager<EvTurboObject>(m_engine);
            m_starting_block_objects_manager = new EvManager<EvStartingBlock>(m_engine);
            m_locators_manager = new EvManager<EvLocator>(m_engine);
            m_avatar_objects_manager = new EvManager<EvAvatar>(m_engine);
            m_planet_manager = new EvManager<EvPlanet>(m_engine);
            m_directional_light = new EvDirectionalLight(m_engine);
            m_file_name = a_file_name;
        }

        /// <summary>
        /// Builds a model and registers it in the opaque models manager. For editor placement it
        /// moves the model to the point where the mouse ray meets the plane tested by
        /// GetRayIntersectionWithOriginPlane, so the new model appears under the cursor.
        /// </summary>
        public EvModel CreateModel(string a_file_name, ContentManager a_content_manager, bool a_from_editor)
        {
            EvModel model = new EvModel(a_file_name, Game, a_content_manager, m_engine);

            model.LoadedFromEditor = a_from_editor;

            m_models_manager.Add(model);
            
            if (a_from_editor)
            {
                Ray ray = m_engine.CalculateCursorRay();
                Vector3 intersection = EvBasicPrimitiveTestsHelper.GetRayIntersectionWithOriginPlane(ray);
                model.Position = intersection;
            }

            return model;
        }

        /// <summary>
        /// Stores a new, initialised skybox in the field. Reset and UnloadContent are where the
        /// skybox gets disposed.
        /// </summary>
        internal void CreateSkyBox(string a_file_name, ContentManager a_content_manager, bool a_loaded_from_editor)
        {
            m_skybox = new EvSkybox(a_file_name, a_content_manager, m_engine);
            m_skybox.Initialize();
        }

        /// <summary>
        /// Builds a fresh light from the current settings: colours and both directions come from
        /// m_settings, and the position is fixed at (1000, 1000, 1000). LoadGraphicWorld calls this
        /// after replacing m_settings, so the file's lighting values take effect.
        /// </summary>
        internal void CreateLight()
        {
            m_directional_light = new EvDirectionalLight(m_engine);
            m_directional_light.Initialize();
            m_directional_light.DirectionalColor = m_settings.DIRECTIONAL_COLOR;
            m_directional_light.GroundColor = m_settings.GROUND_COLOR;
            m_directional_light.HemiDirection = m_settings.HEMI_DIRECTION;
            m_directional_light.LightDirection = m_settings.DIRECTIONAL_DIRECTION;
            m_directional_light.SkyColor = m_settings.SKY_COLOR;
            m_directional_light.Position = new Vector3(1000, 1000, 1000);
        }

        /// <summary>
        /// The locator is built from the engine alone and added to the locator manager. The caller
        /// sets its orientation and position afterwards, as LoadGraphicWorld does.
        /// </summary>
        internal EvLocator CreateLocator(ContentManager a_content_manager, bool a_from_editor)
        {
            EvLocator locator = new EvLocator(m_engine);

            m_locators_manager.Add(locator);
            return locator;
        }

        #endregion Constructors

        #region Initialisation

        /// <summary>
        /// In XNA, DrawableGameComponent.Initialize calls LoadContent. LoadGraphicWorld has
        /// therefore already filled the managers by the time each one is initialised below.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            m_asteroid_manager.Initialize();
            m_background_objects_manager.Initialize();
            m_turbo_objects_manager.Initialize();
            m_starting_block_objects_manager.Initialize();
            m_locators_manager.Initialize();
            m_avatar_objects_manager.Initialize();
            m_planet_manager.Initialize();


            m_models_manager.Initialize();
            m_alpha_models_manager.Initialize();
            m_h_physic_entities_manager.Initialize();
        }

        /// <summary>
        /// DEBUG-only. Registers debug-option toggles that hide background, turbo, starting-block,
        /// locator and avatar objects at runtime. Each callback sets Visible to the negation of the
        /// option it reads.
        /// </summary>
        [System.Diagnostics.ConditionalAttribute("DEBUG")]
        private void AddDebugOptions()
        {
            // The background toggle is registered with true as its value, while the turbo and
            // avatar options below are registered with false.
            EvDebug.EvDebugOptions.SetOption("Track.HideBackgroundObjects", true);
            EvDebug.EvDebugOptions.SetOptionCallback("Track.HideBackgroundObjects", delegate(string optionname, bool value)
            {
                for (int i = 0; i < m_background_objects_manager.Count; i++)
                {
                    // Both the entity and its inner Model are toggled, since each has its own
                    // Visible flag.
                    m_background_objects_manager[i].Visible = !EvDebug.EvDebugOptions.GetOption("Track.HideBackgroundObjects");
                    m_background_objects_manager[i].Model.Visible = !EvDebug.EvDebugOptions.GetOption("Track.HideBackgroundObjects");
                }
            }
            );
            EvDebug.EvDebugOptions.SetOption("Track.HideTurboObjects", false);
            EvDebug.EvDebugOptions.SetOptionCallback("Track.HideTurboObjects", delegate(string optionname, bool value)
            {
                for (int i = 0; i < m_turbo_objects_manager.Count; i++)
                {
                    m_turbo_objects_manager[i].Visible = !EvDebug.EvDebugOptions.GetOption("Track.HideTurboObjects");
                    m_turbo_objects_manager[i].Model.Visible = !EvDebug.EvDebugOptions.GetOption("Track.HideTurboObjects");
                }
            }
            );
            EvDebug.EvDebugOptions.SetOptionCallback("Render.HideStartingBlockObjects", delegate(string optionname, bool value)
            {
                for (int i = 0; i < m_starting_block_objects_manager.Count; i++)
                {
                    m_starting_block_objects_manager[i].Visible = !EvDebug.EvDebugOptions.GetOption("Track.HideStartingBlockObjects");
                }
            }
            );
            EvDebug.EvDebugOptions.SetOptionCallback("Render.HideLocators", delegate(string optionname, bool value)
            {
                for (int i = 0; i < m_locators_manager.Count; i++)
                {
                    m_locators_manager[i].Visible = !EvDebug.EvDebugOptions.GetOption("Track.HideLocators");
                }
            }
            );
            EvDebug.EvDebugOptions.SetOption("Render.HideAvatar", false);
            EvDebug.EvDebugOptions.SetOptionCallback("Render.HideAvatar", delegate(string optionname, bool value)
            {
                for (int i = 0; i < m_avatar_objects_manager.Count; i++)
                {
                    m_avatar_objects_manager[i].Visible = !EvDebug.EvDebugOptions.GetOption("Render.HideAvatar");
                }
            }
            );
        }
        /// <summary>
        /// Loads the world named by m_file_name through m_content_manager before the base class
        /// finishes. When a file name is set, CreateWorld must already have supplied that content
        /// manager.
        /// </summary>
        protected override void LoadContent()
        {
                       
            LoadGraphicWorld();

            base.LoadContent();
        }

        /// <summary>
        /// Public entry point that loads with the stored content manager. LoadContent and
        /// Reload(string) use it.
        /// </summary>
        public void LoadGraphicWorld()
        {          
            LoadGraphicWorld(m_content_manager);
        }

        /// <summary>
        /// Does nothing when the file name is null or empty, leaving the world as it was. Otherwise
        /// it loads the settings asset first, then turns every object list in it into live objects
        /// through the matching Create method.
        /// </summary>
        private void LoadGraphicWorld(ContentManager a_content_manager)
        {
            if (m_file_name != null && m_file_name != "")
            {
                // Backslashes become forward slashes before the name is joined to the settings
                // directory. For example, "a\\b" becomes "a/b" under ContentSettingsDirectory, and
                // that is the asset name given to the content manager.
                string directory = Path.Combine(EvDirectories.ContentSettingsDirectory, m_file_name.Replace('\\', '/'));
                
                // This load uses the content manager passed in, as do the skybox, asteroids and
                // planets. The height map, background objects, turbo objects, starting blocks and
                // locators below are created with m_content_manager instead.
                m_settings = a_content_manager.Load<EvGraphicWorldSettings>(directory);


                //Skybox creation
                if (m_settings.SKY_BOX_NAME != "")
                {
                    CreateSkyBox(m_settings.SKY_BOX_NAME, a_content_manager, false);
                }

                if ( m_settings.HEIGHT_MAP != null )
                {
                  // CreateHeightMap disposes any current map before storing this one. The world
                  // matrix from the file is applied afterwards.
                  EvHeightMapObject height_map = CreateHeightMap(m_settings.HEIGHT_MAP.FILE_NAME, m_content_manager, false);
                  height_map.World = m_settings.HEIGHT_MAP.WORLD_MATRIX;
                }

                // The light is rebuilt only once m_settings holds the loaded values. The lens
                // flare is aimed along the same directional-light direction.
                CreateLight();
                m_engine.CreateLensflare(m_settings.DIRECTIONAL_DIRECTION);

                //Modes creation
                foreach (EvBackgroundSettings background in m_settings.BACKGROUND_OBJECTS_LIST)
                {
                    // The background, asteroid and planet lists are walked without a null check,
                    // so the settings asset must contain them, though they may be empty. The lists
                    // further down are optional.
                    EvBackgroundObject _model = CreateBackgroundObject(background.FILE_NAME, m_content_manager, false);
                    
                    _model.World = background.WORLD_MATRIX;
                }

                foreach (EvAsteroidSettings asteroid in m_settings.ASTEROIDS_LIST)
                {
                    EvAsteroid _model = CreateAsteroid(asteroid.FILE_NAME, a_content_manager, false);

                    _model.World = asteroid.WORLD_MATRIX;
                }

                foreach (EvPlanetSettings planet in m_settings.PLANETS_LIST)
                {
                    EvPlanet _model = CreatePlanet(planet.FILE_NAME, a_content_manager, false);

                    _model.World = planet.WORLD_MATRIX;
                }

                if (m_settings.TURBO_OBJECTS_LIST != null)
                {
                    foreach (EvTurboSettings turboObjectSettings in m_settings.TURBO_OBJECTS_LIST)
                    {
                        // Turbo objects take only their world matrix from the file.
                        EvTurboObject _turboObject = CreateTurboObject(m_content_manager);

                        _turboObject.World = turboObjectSettings.WORLD_MATRIX;
                    }
                }

                if (m_settings.STARTING_BLOCK_OBJECTS_LIST != null)
                {
                    foreach (EvStartingBlockSettings startingBlockSetting in m_settings.STARTING_BLOCK_OBJECTS_LIST)
                    {
                        // HIDDEN blocks are still created, registered and given their ID and type.
                        // Only the a_create_model argument is turned off for them.
                        EvStartingBlock _startingBlock = CreateStartingBlockObject(m_content_manager, false, !startingBlockSetting.HIDDEN);

                        _startingBlock.World = startingBlockSetting.WORLD_MATRIX;
                        // ID and type are the two values GetStartingBlock later matches on.
                        _startingBlock.BlockID = startingBlockSetting.ENTITY_ID;
                        _startingBlock.BlockType = startingBlockSetting.TYPE;
                    }
                }

                if (m_settings.LOCATOR_LIST != null)
                {
                    foreach (EvLocatorSettings locatorSetting in m_settings.LOCATOR_LIST)
                    {
                        // Locators read from the file are created with the editor flag set to
                        // true.
                        EvLocator locator = CreateLocator(m_content_manager, true);

                        locator.Yaw = locatorSetting.YAW;
                        locator.Pitch = locatorSetting.PITCH;
                        locator.Roll = locatorSetting.ROLL;
                        locator.Position = locatorSetting.POSITION;
                    }
                }

                if (m_settings.AVATAR_OBJECTS_LIST != null)
                {
                    foreach (EvAvatarSettings avatarSetting in m_settings.AVATAR_OBJECTS_LIST)
                    {
                        //le tableau n est plus utilisé mais il doit rester pour le moment pas le temps de refactorer
                        int[] array = new int[1];

                        array[0] = 0;
                        // Every avatar from the file is created as editor-made, with the
                        // one-element animation array and no player index.
                        EvAvatar avatar = CreateAvatar(true, avatarSetting.DESCRIPTION_FILE_NAME, array);
                        avatar.World = avatarSetting.WORLD_MATRIX;
                    }
                }

            }
        }

        /// <summary>
        /// Updates the height map first, then every manager in a fixed order, then the light.
        /// Avatars are the only objects that Pause holds back.
        /// </summary>
        public override void Update(GameTime aGameTime)
        {
            if (m_height_map != null)
            {
                m_height_map.Update(aGameTime);
            }
            
            m_background_objects_manager.Update(aGameTime);
            m_h_physic_entities_manager.Update(aGameTime);
            m_turbo_objects_manager.Update(aGameTime);
            m_starting_block_objects_manager.Update(aGameTime);
            m_locators_manager.Update(aGameTime);
            
            if ( !m_paused )
            {
              m_avatar_objects_manager.Update(aGameTime);
            }
            
            m_asteroid_manager.Update(aGameTime);
            
            m_planet_manager.Update(aGameTime);

            m_models_manager.Update(aGameTime);
            m_alpha_models_manager.Update(aGameTime);
            
            if (m_directional_light != null)
            {
                m_directional_light.Update(aGameTime);
            }

            base.Update(aGameTime);
        }

        /// <summary>
        /// Draws one split-screen view. This overload takes the view index rather than overriding
        /// Draw(GameTime), and the skybox is drawn separately through DrawSkyBox.
        /// </summary>
        public void Draw(GameTime a_game_time, int a_split_screen_index)
        {
            // Render states are reset first so that state left by earlier drawing does not carry
            // into the starting blocks.
            m_engine.ResetRenderStates();

            m_starting_block_objects_manager.Draw(a_game_time, a_split_screen_index);

            // The static mesh counters are zeroed after the starting blocks are drawn and before
            // the model managers, so anything counted before this point, starting blocks included,
            // is dropped.
            EvModel.DrawnMeshesCount = 0;
            EvModel.MeshesCount = 0;

            m_models_manager.Draw(a_game_time, a_split_screen_index);
            m_avatar_objects_manager.Draw(a_game_time, a_split_screen_index);

            // Additive blending is on only while the alpha models draw. It is switched back off so
            // later drawing in this frame uses the normal blend state.
            m_engine.AlphaBlendingAdditive = true;
            m_alpha_models_manager.Draw(a_game_time, a_split_screen_index);
            m_engine.AlphaBlendingAdditive = false;

            base.Draw(a_game_time);
        }

        /// <summary>
        /// DEBUG-only drawing of the physics entity manager, which the regular Draw does not call.
        /// </summary>
        [System.Diagnostics.ConditionalAttribute("DEBUG")]
        private void DebugDrawPhysicEntities(GameTime a_game_time, int a_split_screen_index)
        {
            m_h_physic_entities_manager.Draw(a_game_time, a_split_screen_index);
        }

        /// <summary>
        /// Draws the skybox as if the camera sat at the origin. The view translation is cleared so
        /// only rotation applies and the box never moves relative to the eye. Matrix is a struct,
        /// so the copy can be edited while the original is kept. For example, a camera at (10, 0,
        /// 5) still sees the skybox centred on itself.
        /// </summary>
        internal void DrawSkyBox(GameTime a_game_time, int a_split_screen_index)
        {
            if (m_skybox != null)
            {
                Matrix viewMatrix = EvEngine.GetViewMatrix(a_split_screen_index);
                Matrix viewMatrixCopy = viewMatrix;
                
                viewMatrixCopy.Translation = Vector3.Zero;
                EvEngine.SetViewMatrix(a_split_screen_index, ref viewMatrixCopy);

                m_skybox.Draw(a_game_time, a_split_screen_index);

                // The untouched view must be restored here. Without this, everything drawn later
                // in this view would render as seen from the origin.
                EvEngine.SetViewMatrix(a_split_screen_index, ref viewMatrix);
            }
        }

        /// <summary>
        /// Empties the world before another load: the height map, every manager, the skybox, the
        /// light and the engine's lens flare. With a_except_avatars set to true, the avatar manager
        /// keeps its contents.
        /// </summary>
        internal void Reset(bool a_except_avatars)
        {
            if (m_height_map != null)
            {
                m_height_map.Dispose();
                m_height_map = null;
            }
            m_background_objects_manager.RemoveAll();

            for (int i = 0; i < m_h_physic_entities_manager.Count; i++)
            {
                m_h_physic_entities_manager.Remove(m_h_physic_entities_manager[i]);
            }
            m_h_physic_entities_manager.RemoveAll();
            m_turbo_objects_manager.RemoveAll();
            m_starting_block_objects_manager.RemoveAll();
            m_locators_manager.RemoveAll();

            if ( !a_except_avatars )
            {
              m_avatar_objects_manager.RemoveAll();
            }

            m_asteroid_manager.RemoveAll();
            m_planet_manager.RemoveAll();
            m_models_manager.RemoveAll();
            m_alpha_models_manager.RemoveAll();

            if (m_skybox != null)
            {                
                m_skybox.Dispose();
                m_skybox = null;
            }

            // The light is disposed, but the field keeps its reference. CreateLight assigns a new
            // light on the next load.
            if (m_directional_light != null)
            {
                m_directional_light.Dispose();
            }

            // The lens flare lives in the engine; LoadGraphicWorld creates it again through
            // CreateLensflare.
            m_engine.DisposeLensFlare();
        }

        /// <summary>
        /// Resets everything including avatars, switches to the new name and loads through the
        /// given content manager. m_content_manager itself is left unchanged.
        /// </summary>
        internal void Reload(string a_file_name, ContentManager a_content)
        {
            Reset(false);
            m_file_name = a_file_name;
            LoadGraphicWorld(a_content);
        }

        /// <summary>
        /// Same as the overload above, but loads through m_content_manager, so CreateWorld must
        /// have run first.
        /// </summary>
        internal void Reload(string a_file_name)
        {
            Reset(false);
            m_file_name = a_file_name;
            LoadGraphicWorld();
        }

        /// <summary>
        /// Editor-only (EV_EDITOR). Rebuilds m_settings from the live scene. Every list is cleared
        /// first so that removed objects drop out, lighting is copied from the current light, and
        /// each manager contributes one settings entry per object.
        /// </summary>
        [System.Diagnostics.ConditionalAttribute("EV_EDITOR")]
        public void Save(string a_file_name)
        {
            m_settings.BACKGROUND_OBJECTS_LIST.Clear();
            m_settings.ASTEROIDS_LIST.Clear();
            m_settings.PLANETS_LIST.Clear();
            // AI ships and the mother ship are cleared and not refilled from this world.
            m_settings.AI_SHIP_LIST.Clear();
            m_settings.MOTHER_SHIP = null;
            m_settings.DIRECTIONAL_COLOR = m_directional_light.DirectionalColor;
            m_settings.DIRECTIONAL_DIRECTION = m_directional_light.LightDirection;
            m_settings.SKY_COLOR = m_directional_light.SkyColor;
            m_settings.GROUND_COLOR = m_directional_light.GroundColor;
            m_settings.HEMI_DIRECTION = m_directional_light.HemiDirection;
            m_settings.LIGHT_POSITION = m_directional_light.Position;

            // Without a skybox, the previous SKY_BOX_NAME is left as it was.
            if (m_skybox != null)
            {
                m_settings.SKY_BOX_NAME = m_skybox.ModelName;
            }

            m_settings.TURBO_OBJECTS_LIST.Clear();
            m_settings.STARTING_BLOCK_OBJECTS_LIST.Clear();
            m_settings.AVATAR_OBJECTS_LIST.Clear();
            m_settings.LOCATOR_LIST.Clear();
            m_settings.HEIGHT_MAP = null;

            for (int i = 0; i < m_background_objects_manager.Count; i++)
            {
                EvBackgroundSettings backgroundSettings = new EvBackgroundSettings();

                backgroundSettings.WORLD_MATRIX = m_background_objects_manager[i].World;
                backgroundSettings.FILE_NAME = m_background_objects_manager[i].ModelName;
                m_settings.BACKGROUND_OBJECTS_LIST.Add(backgroundSettings);
            }

            for (int i = 0; i < m_asteroid_manager.Count; i++)
            {
                EvAsteroidSettings asteroidSettings = new EvAsteroidSettings();

                asteroidSettings.WORLD_MATRIX = m_asteroid_manager[i].World;
                asteroidSettings.FILE_NAME = m_asteroid_manager[i].ModelName;

                m_settings.ASTEROIDS_LIST.Add(asteroidSettings);
            }

            for (int i = 0; i < m_planet_manager.Count; i++)
            {
                EvPlanetSettings planetSettings = new EvPlanetSettings();

                planetSettings.WORLD_MATRIX = m_planet_manager[i].World;
                planetSettings.FILE_NAME = m_planet_manager[i].ModelName;

                m_settings.PLANETS_LIST.Add(planetSettings);
            }

            //si on avait pas touche a la height map, elle n existera pas parcequ on ne reload pas le monde propre ou on efface tout a chaque fois
            //donc il ne sera pas dans le xml, si on save dans le meme monde mais apres avoir recreer la height map, la HEIGHT_MAP n'apparaitra pas non plus            
            if (m_height_map != null)
            {
                m_settings.HEIGHT_MAP = new EvHeightMapSettings();
                m_settings.HEIGHT_MAP.WORLD_MATRIX = m_height_map.World;
                m_settings.HEIGHT_MAP.FILE_NAME = m_height_map.ModelName;
            }

            // Turbo objects store only their world matrix, matching what LoadGraphicWorld reads
            // back.
            for (int i = 0; i < m_turbo_objects_manager.Count; i++)
            {
                EvTurboSettings turboObjectSettings = new EvTurboSettings();

                turboObjectSettings.WORLD_MATRIX = m_turbo_objects_manager[i].World;
                m_settings.TURBO_OBJECTS_LIST.Add(turboObjectSettings);
            }

            for (int i = 0; i < m_starting_block_objects_manager.Count; i++)
            {
                EvStartingBlockSettings startingBlockSettings = new EvStartingBlockSettings();

                startingBlockSettings.WORLD_MATRIX = m_starting_block_objects_manager[i].World;
                startingBlockSettings.ENTITY_ID = m_starting_block_objects_manager[i].BlockID;
                startingBlockSettings.TYPE = m_starting_block_objects_manager[i].BlockType;
                m_settings.STARTING_BLOCK_OBJECTS_LIST.Add(startingBlockSettings);
            }
            // Locators save yaw, pitch, roll and position rather than a matrix, the same fields
            // LoadGraphicWorld restores.
            for (int i = 0; i < m_locators_manager.Count; i++)
            {
                EvLocatorSettings locatorSettings = new EvLocatorSettings();

                locatorSettings.YAW = m_locators_manager[i].Yaw;
                locatorSettings.PITCH = m_locators_manager[i].Pitch;
                locatorSettings.ROLL = m_locators_manager[i].Roll;
                locatorSettings.POSITION = m_locators_manager[i].Position;
                m_settings.LOCATOR_LIST.Add(locatorSettings);
            }

            for (int i = 0; i < m_avatar_objects_manager.Count; i++)
            {
                // A settings entry is built for every avatar, but only avatars the engine lists as
                // editor avatars are added to the list.
                EvAvatarSettings avatarSettings = new EvAvatarSettings();

                avatarSettings.WORLD_MATRIX = m_avatar_objects_manager[i].World;
                avatarSettings.DESCRIPTION_FILE_NAME = m_avatar_objects_manager[i].DescriptionFileName;
                if ( m_engine.IsInEditorList(m_avatar_objects_manager[i]) ) //on enregistre pas les avatars en cours de jeu
                {
                    m_settings.AVATAR_OBJECTS_LIST.Add(avatarSettings);
                }
            }

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
        }

        /// <summary>
        /// Constructs and registers an asteroid. The editor flag is passed to the asteroid itself.
        /// </summary>
        internal EvAsteroid CreateAsteroid(string a_file_name, ContentManager a_content_manager, bool a_from_editor)
        {
            EvAsteroid asteroid = new EvAsteroid(a_file_name, a_content_manager, m_engine, a_from_editor);

            m_asteroid_manager.Add(asteroid);
            return asteroid;
        }

        /// <summary>
        /// The item must be an EvAsteroid, because the cast result is dereferenced to reach its
        /// Model. That Model is also taken out of m_models_manager.
        /// </summary>
        internal void RemoveAsteroid(IEvEditable an_item_to_delete)
        {
            EvAsteroid asteroid_to_remove = an_item_to_delete as EvAsteroid;

            m_asteroid_manager.Remove(an_item_to_delete);
            m_models_manager.Remove(asteroid_to_remove.Model);
        }

        internal EvPlanet CreatePlanet(string a_file_name, ContentManager a_content_manager, bool a_from_editor)
        {
            EvPlanet planet = new EvPlanet(a_file_name, a_content_manager, m_engine, a_from_editor);

            m_planet_manager.Add(planet);
            return planet;
        }

        /// <summary>
        /// Follows the RemoveAsteroid pattern for planets. The item must be an EvPlanet.
        /// </summary>
        internal void RemovePlanet(IEvEditable an_item_to_delete)
        {
            EvPlanet planet_to_remove = an_item_to_delete as EvPlanet;

            m_planet_manager.Remove(an_item_to_delete);
            m_models_manager.Remove(planet_to_remove.Model);
        }

        /// <summary>
        /// Throws InvalidProgramException when the world has no name. With a name, it returns at
        /// once without touching any file.
        /// </summary>
        internal void Save()
        {
            if (m_file_name != null)
            {
              return;
            }
            throw new InvalidProgramException("Can't save a no name world");
        }

        /// <summary>
        /// Reloads the current world through the stored content manager. Throws
        /// InvalidProgramException if no name was ever set.
        /// </summary>
        internal void Reload()
        {
            if (m_file_name != null)
            {
                Reload(m_file_name, m_content_manager);
                return;
            }
            throw new InvalidProgramException("Can't load a no name world");
        }

        /// <summary>
        /// Like CreateModel, but registers the model in the alpha manager drawn with additive
        /// blending, and never moves it under the cursor.
        /// </summary>
        internal EvModel CreateAlphaModel(string a_file_name, ContentManager a_content_manager, bool a_from_editor)
        {
            EvModel model = new EvModel(a_file_name, Game, a_content_manager, m_engine);

            model.LoadedFromEditor = a_from_editor;

            m_alpha_models_manager.Add(model);            

            return model;
        }

        internal EvBackgroundObject CreateBackgroundObject(string a_compiled_file_name, ContentManager a_content_manager, bool a_from_editor)
        {
            EvBackgroundObject modelObject = new EvBackgroundObject(a_compiled_file_name, a_content_manager, m_engine, a_from_editor);

            m_background_objects_manager.Add(modelObject);
            
            return modelObject;
        }

        /// <summary>
        /// The item must be an EvBackgroundObject. Its Model is removed from m_models_manager along
        /// with the entry.
        /// </summary>
        internal void RemoveBackgroundObject(IEvEditable an_item_to_delete)
        {
            EvBackgroundObject item_to_remove = an_item_to_delete as EvBackgroundObject;

            m_background_objects_manager.Remove(an_item_to_delete);
            m_models_manager.Remove(item_to_remove.Model);
        }

        /// <summary>
        /// Removes the item from the opaque models manager only; the alpha manager is not searched.
        /// </summary>
        internal void RemoveModel(IEvEditable an_item_to_delete)
        {
            m_models_manager.Remove(an_item_to_delete);
        }

        /// <summary>
        /// The item must be an EvHPhysicEntity. Its Model also leaves m_models_manager.
        /// </summary>
        internal void RemovePhysicThing(IEvEditable an_item_to_delete)
        {
            EvHPhysicEntity item_to_remove = an_item_to_delete as EvHPhysicEntity;

            m_h_physic_entities_manager.Remove(an_item_to_delete);
            m_models_manager.Remove(item_to_remove.Model);
        }

        /// <summary>
        /// Only one height map exists: a new one replaces the current one after that one is
        /// disposed. The map is kept in m_height_map rather than a manager, so Update drives it
        /// separately.
        /// </summary>
        internal EvHeightMapObject CreateHeightMap(string a_compiled_file_name, ContentManager a_content_manager, bool a_from_editor)
        {
            EvHeightMapObject heightMapObject = new EvHeightMapObject(a_compiled_file_name, a_content_manager, m_engine, a_from_editor);

            if (m_height_map != null)
            {
                m_height_map.Dispose();
            }
            m_height_map = heightMapObject;

            return heightMapObject;
        }

        /// <summary>
        /// DEBUG-only toggle for the height map. The callback dereferences m_height_map, so it
        /// expects a map to be loaded whenever the option changes.
        /// </summary>
        [System.Diagnostics.ConditionalAttribute("DEBUG")]
        private void AddHideHeightMapDebugOption()
        {
            EvDebug.EvDebugOptions.SetOption("Track.HideHeightMap", false);
            EvDebug.EvDebugOptions.SetOptionCallback("Track.HideHeightMap",
                delegate(string optionname, bool value)
                {
                    m_height_map.Visible = !EvDebug.EvDebugOptions.GetOption("Track.HideHeightMap");
                    m_height_map.Model.Visible = !EvDebug.EvDebugOptions.GetOption("Track.HideHeightMap");
                }
            );
        }

        /// <summary>
        /// Removes whichever height map is current: takes its Model out of m_models_manager,
        /// disposes the map and clears the field. With no map loaded, it does nothing.
        /// </summary>
        internal void RemoveHeightMap(IEvEditable an_item_to_delete)
        {
            if (m_height_map != null)
            {
                m_models_manager.Remove(m_height_map.Model);
                m_height_map.Dispose();
                m_height_map = null;
            }
        }

        internal void RemoveLocator(IEvEditable an_item_to_delete)
        {
            m_locators_manager.Remove(an_item_to_delete);
        }

        /// <summary>
        /// Returns null when no map has been loaded, and after Reset, RemoveHeightMap or
        /// UnloadContent.
        /// </summary>
        internal EvHeightMapObject GetHeightMap()
        {
            return m_height_map;
        }

        /// <summary>
        /// Stores only the name and the content manager; loading happens later in LoadContent or
        /// Reload. This is the only place m_content_manager is assigned.
        /// </summary>
        internal void CreateWorld(string a_world_name, ContentManager a_content)
        {
            m_file_name = a_world_name;
            m_content_manager = a_content;
        }

        /// <summary>
        /// a_create_model decides whether the block gets a model. LoadGraphicWorld passes false for
        /// hidden blocks.
        /// </summary>
        internal EvStartingBlock CreateStartingBlockObject(ContentManager a_content_manager, bool a_loaded_from_editor, bool a_create_model)
        {
            EvStartingBlock modelObject = new EvStartingBlock(m_engine, a_content_manager, a_loaded_from_editor, a_create_model);

            m_starting_block_objects_manager.Add(modelObject);
            
            return modelObject;
        }

        /// <summary>
        /// Turbo objects take no file name. The caller positions the new object through World.
        /// </summary>
        internal EvTurboObject CreateTurboObject(ContentManager a_content_manager)
        {
            EvTurboObject modelObject = new EvTurboObject(a_content_manager, m_engine);

            m_turbo_objects_manager.Add(modelObject);

            return modelObject;
        }

        internal void RemoveStartingBlock(IEvEditable an_item_to_delete)
        {
            m_starting_block_objects_manager.Remove(an_item_to_delete);
        }

        /// <summary>
        /// The item must be an EvTurboObject. Its Model is also removed from m_models_manager.
        /// </summary>
        internal void RemoveTurboObject(IEvEditable an_item_to_delete)
        {
            EvTurboObject turbo_to_remove = an_item_to_delete as EvTurboObject;

            m_turbo_objects_manager.Remove(an_item_to_delete);
            m_models_manager.Remove(turbo_to_remove.Model);
        }

        /// <summary>
        /// Releases content when the component unloads: clears the model and entity managers and
        /// disposes the height map, skybox and light.
        /// </summary>
        protected override void UnloadContent()
        {
            m_alpha_models_manager.RemoveAll();
            m_asteroid_manager.RemoveAll();
            m_background_objects_manager.RemoveAll();
            
            if (m_height_map != null)
            {                
                m_height_map.Dispose();
                m_height_map = null;
            }
            
            m_models_manager.RemoveAll();

            m_planet_manager.RemoveAll();

            if (m_skybox != null)
            {
                m_skybox.Dispose();
                m_skybox = null;
            }

            m_turbo_objects_manager.RemoveAll();
            m_avatar_objects_manager.RemoveAll();

            if (m_directional_light != null)
            {
                m_directional_light.Dispose();
            }


            base.UnloadContent();
        }

        /// <summary>
        /// Returns true as soon as any turbo's sphere, moved into world space, contains the
        /// position. Example: a sphere of radius 5 centred at the origin, on a turbo at (100, 0,
        /// 0), is tested around (100, 0, 0), so (103, 0, 0) returns true and (106, 0, 0) does not.
        /// </summary>
        internal bool CheckTrackTurboes(Vector3 a_position)
        {
            for (int i = 0; i < m_turbo_objects_manager.Count; i++)
            {
                // BoundingSphere is a struct, so shifting this local copy leaves the turbo's own
                // sphere unchanged.
                BoundingSphere bound = m_turbo_objects_manager[i].BoundingSphere;
               //Position n est pas pris en compte dans la boundingsphere --> ca ne contient pas la height map !
                bound.Center += m_turbo_objects_manager[i].Position;
                if (bound.Contains(a_position) == ContainmentType.Contains)
                {
                    return true;
                }
            }
            return false;
        }

        internal void RemoveAvatar(IEvEditable an_item_to_delete)
        {
            m_avatar_objects_manager.Remove(an_item_to_delete);
        }

        /// <summary>
        /// Without a description file, the avatar is built from the animation array alone;
        /// otherwise the file name is passed as well. The result is always registered, so it
        /// updates and draws with the other avatars.
        /// </summary>
        internal EvAvatar CreateAvatar(bool a_editor_created, string a_description_file_name, int[] a_animation_array)
        {
            EvAvatar avatar = null;

            if (a_description_file_name == null || a_description_file_name == "")
            {
                avatar = new EvAvatar(m_engine, a_animation_array);
            }
            else
            {
                avatar = new EvAvatar(m_engine, a_description_file_name, a_animation_array);
            }

            m_avatar_objects_manager.Add(avatar);

            return avatar;
        }

        /// <summary>
        /// Builds an avatar bound to a controller index and registers it.
        /// </summary>
        internal EvAvatar CreateAvatar(bool a_editor_created, PlayerIndex a_player_index, int[] a_animations_index_array)
        {
            EvAvatar avatar = new EvAvatar(m_engine, a_player_index,a_animations_index_array);
         
            m_avatar_objects_manager.Add(avatar);

            return avatar;
        }

        /// <summary>
        /// Linear search for the first block whose type and ID both match. Returns null when none
        /// does, for example when a world file has no block for that pair.
        /// </summary>
        internal EvStartingBlock GetStartingBlock(EvSharedStruct.EvStartingBlockSettings.EvStartingBlockType a_type, EvSharedStruct.EvStartingBlockSettings.EvStartingEntityBlockID a_ID)
        {
            EvStartingBlock block = null;
            for (int i = 0; i < m_starting_block_objects_manager.Count; i++)
            {
                if (m_starting_block_objects_manager[i].BlockType == a_type &&
                    m_starting_block_objects_manager[i].BlockID == a_ID)
                {
                    block = m_starting_block_objects_manager[i];
                    return block;
                }
            }
            return block;
        }

        /// <summary>
        /// Builds an avatar from raw description bytes and registers it.
        /// </summary>
        internal EvAvatar CreateAvatar(bool a_editor_created, byte[] a_avatar_description, int[] a_index_array)
        {
            EvAvatar avatar = new EvAvatar(m_engine,a_avatar_description, a_index_array);

            m_avatar_objects_manager.Add(avatar);

            return avatar;
        }

        /// <summary>
        /// Adds an avatar constructed outside this class so that it updates and draws with the
        /// others.
        /// </summary>
        internal void AddExisitingAvatar(EvAvatar evAvatar)
        {
            m_avatar_objects_manager.Add(evAvatar);
        }

        internal void RemoveAvatar(EvAvatar an_avatar)
        {
            m_avatar_objects_manager.Remove(an_avatar);
        }

        /// <summary>
        /// Matches on DescriptionFileName and returns the first match, or null when no avatar has
        /// that description file.
        /// </summary>
        internal EvAvatar FindAvatarByName(string a_name)
        {
            for (int i = 0; i < m_avatar_objects_manager.Count; i++)
            {
                if ( m_avatar_objects_manager[i].DescriptionFileName == a_name )
                {
                    return m_avatar_objects_manager[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Rotates the light by p about X, then by p_2 about Y. Save later stores the resulting
        /// LightDirection.
        /// </summary>
        internal void RotateLight(float p, float p_2)
        {
            m_directional_light.Rotate(EvSharedEnum.EvEditorAxe.X, p);
            m_directional_light.Rotate(EvSharedEnum.EvEditorAxe.Y, p_2);
            
        }

        /// <summary>
        /// Indexes straight into the locator manager, so the index must be below its Count.
        /// </summary>
        internal EvLocator GetLocator(int a_index)
        {
            return m_locators_manager[a_index];
        }

        /// <summary>
        /// Creates a physics entity from a compiled model file and registers it, so Update advances
        /// it with the others every frame.
        /// </summary>
        internal EvHPhysicEntity CreatePhysicThing(string a_compiled_file_name, ContentManager a_content_manager, bool a_from_editor)
        {
            EvHPhysicEntity physicThing = new EvHPhysicEntity(a_compiled_file_name, a_content_manager, m_engine, a_from_editor);

            m_h_physic_entities_manager.Add(physicThing);

            return physicThing;
        }
        /// <summary>
        /// Wraps an existing Henge3D rigid body instead of loading a file.
        /// </summary>
        internal EvHPhysicEntity CreatePhysicThing(Henge3D.Physics.RigidBody a_body)
        {
            EvHPhysicEntity physicThing = new EvHPhysicEntity(m_engine,a_body);

            m_h_physic_entities_manager.Add(physicThing);

            return physicThing;
        }
        /// <summary>
        /// The sum of XNA's Down (0,-1,0), Forward (0,0,-1) and Left (-1,0,0) is (-1,-1,-1), which
        /// normalises to about (-0.577, -0.577, -0.577).
        /// </summary>
        private static Vector3 m_directional_light_direction = Vector3.Normalize(Vector3.Down + Vector3.Forward + Vector3.Left) ;

        #endregion
    }
}
