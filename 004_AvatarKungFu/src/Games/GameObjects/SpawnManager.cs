/*
 * Keeps a fixed pool of enemy and hazard NPCs and revives pooled members near the hero. A
 * per-level spawn config splits the level into distance segments, each with its own spawn period
 * and odds for type and side. The class also answers movement and combat questions for the hero
 * and for NPCs: who blocks whom, which NPC a strike hits, and which lane a crowding NPC moves to.
 * It also draws the current boss's life bar. The expected order is: construct, set Game, call
 * Initialize (content manager and pool), then LoadSpawnConfig, then per-frame Update and Draw.
 * Most methods read the shared pool, m_boss, the segment index and the spawn timer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Calvovio;
using Calvovio.EvHelpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Calvovio.EvGameEntity.EvAvatar;
using System.IO;
using AvatarKungFu.Games;

using Calvovio.EvDebug;
using Calvovio.EvGraphics.Ev2DItems;
using Microsoft.Xna.Framework.Content;
using Calvovio.EvGraphics;
using System.Xml.Serialization;
using System.Xml;
using EvSharedStruct;

namespace AvatarKungFu.Games.GameObjects
{
    /// <summary>
    /// Handle spaw of enemies
    /// </summary>
    class SpawnManager
    {
        #region Const
        /// <summary>
        /// Asset names for the boss life bar and its backing; the textures are built in the
        /// constructor and loaded in Initialize.
        /// </summary>
        public static readonly string LIFE_BAR_FILE_NAME = "Hud/NPC_life_bar";
        public static readonly string LIFE_BAR__BACK_FILE_NAME = "Hud/NPC_life_bar_font";
        /// <summary>
        /// Screen rectangles where DisplayBossLife draws the backing and the bar (the same
        /// rectangle) and the boss portrait.
        /// </summary>
        public static readonly Rectangle LIFE_BAR_RECTANGLE = new Rectangle(710, 540, 360, 65);
        public static readonly Rectangle BOSS_ICON_RECTANGLE = new Rectangle(1080, 547, 75, 75);

        public const float COLLISION_OFFSET_ON_SIDE_FACTOR = 1.2f;
        public const float COLLISON_RADIUS = 0.355f;
        public const float BIG_BOSS_PUNCH_ATTACK_RADIUS = 0.7f;
        public const float PUNCH_ATTACK_RADIUS = 0.827f;
        public const float KICK_ATTACK_RADIUS = 1.2f;
        public const float BAT_MIN_ATTACK_RADIUS = 1.182f;
        public const float BAT_MAX_ATTACK_RADIUS = 1.300f;

        public const float BULLY_MIN_ATTACK_RADIUS = 1.182f;         
        public const float BULLY_MAX_ATTACK_RADIUS = 1.300f;


        public const float KNIFE_DAMAGES = 100;
        public const float BOOMERANG_DAMAGES = 150;
        public const float PLANE_DAMAGES = 150;
        public const float SAW_DAMAGES = 25;
        public const float PIPE_DAMAGES = 0.8333333333f;  //damages/s
        public const float BASE_ATTACK_DAMAGES = 10;
        public const float BULLY_ATTACK_DAMAGES = 250;
        public const float BULLY_LOW_ATTACK_DAMAGES = 100;
        public const float BAT_ATTACK_DAMAGES = 200;
        public const float BAT_LIFE = 300;
        public const float NPC_BASE_LIFE = 1;
        public const float NPC_KNIFE_BASE_LIFE = 21;
        public const float NPC_BOOMERANG_BASE_LIFE = 500;
        public const float BULLY_DEFAULT_TOTAL_LIFE = 1000;
        public const float GEEK_DEFAULT_TOTAL_LIFE = 700;
        public const float BIG_BOSS_DEFAULT_TOTAL_LIFE = 1000;


        /// <summary>
        /// These counts set how many members of each type Initialize places in the pool, which caps
        /// how many of that type can be alive at once.
        /// </summary>
        public const int MAX_NPCS_BASE = 6;
        public const int MAX_NPCS_B_BASE = 4;
        public const int MAX_NPCS_SAW = 4;
        public const int MAX_NPCS_PIPE = 20;
        public const int MAX_NPCS_KNIFE_THROWER = 2;
        /// <summary>
        /// Limit checked by IsThereEnoughPlaceOnScreen; pipes are not counted toward it.
        /// </summary>
        public const int MAX_NPCS_ON_SCREEN = 6;
        /// <summary>
        /// Used by NPCCanGoForward to stop the boss from walking back toward the start once it is
        /// more than this far along Z from the level end.
        /// </summary>
        public const float MAX_BOSS_DISTANCE_FROM_END_TO = 77;

        /// <summary>
        /// Distance along Z from the hero at which SpawnRandomNPC places a new NPC, in front of or
        /// behind depending on the chosen side.
        /// </summary>
        public const float DEFAULT_SPAWN_DISTANCE = 8.0f; 
        /// <summary>
        /// Smallest Z gap CanNPCSpawnThisSide allows between a new pipe and a live pipe on the same
        /// side.
        /// </summary>
        public const float MIN_DISTANCE_BETWEEN_PIPE = 4.0f;

        /// <summary>
        /// Cap on live NPCs counted on one side of the hero before CanNPCSpawnThisSide refuses any
        /// spawn there.
        /// </summary>
        private const int MAX_NPCS_PER_SIDE = 3;

        /// <summary>
        /// X values of the three lanes; CheckCollisionWithAnotherNPC and the lane tests compare
        /// positions to these exactly, so NPCs must sit on these values to be recognised as in a
        /// lane.
        /// </summary>
        public const float MIDDLE_LINE_X_COORD = 0;
        public const float LEFT_LINE_X_COORD = 0.71f;
        public const float RIGHT_LINE_X_COORD = -0.71f;
        /// <summary>
        /// Update spawns the boss once the hero is within this many units of the level end, and
        /// stops random spawning within a third of it (about 2.67 units).
        /// </summary>
        private const float DISTANCE_FROM_END_TO_SPAWN_BOSS = 8;
        #endregion
        
        #region attributes & properties
        /// <summary>
        /// Spawn settings for the current level, set by LoadSpawnConfig; Update and the random-type
        /// helpers read its segment list and boss type.
        /// </summary>
        SpwanConfigSettings m_spawn_config;
        /// <summary>
        /// The pool itself: every NPC made by CreateNPC lives here for the whole session and is
        /// revived by SpawnNPC rather than reallocated.
        /// </summary>
        EvManager<NPCBase> m_NPCs_manager;
        /// <summary>
        /// When false, Update still ticks the pool and draws the boss bar but spawns nothing.
        /// </summary>
        public Boolean Enable { get; set; }
        public ContentManager ContentManager { get; private set; }
        public BaseGame Game
        {
            get
            {
                return m_game;
            }
            set
            {
                m_game = value;
            }
        }
        
        /// <summary>
        /// Index of the active segment in m_spawn_config.m_level_config; Update advances it as the
        /// hero moves, and LoadSpawnConfig and Reset set it back to 0.
        /// </summary>
        int m_current_config_index;
        #endregion

        #region fields
        EvEngine m_engine;
        BaseGame m_game;
        Calvovio.EvGraphics.Ev2DItems.EvProgressBar m_life_bar;
        EvTexture m_life_back_bar;
        /// <summary>
        /// One portrait per boss, chosen by the current level modulo 5.
        /// </summary>
        EvTexture[] m_boss_picture = new EvTexture[5];
        /// <summary>
        /// The NPC spawned as this level's boss; null until Update spawns it and again after
        /// KillEveryBody. While set, it blocks any further boss spawn.
        /// </summary>
        NPCBase m_boss;
        /// <summary>
        /// Seconds since the last successful SpawnNPC; Update adds frame time only while the hero
        /// is inside the active segment.
        /// </summary>
        float m_time_elapsed_since_last_spawn;
        
        #endregion

        #region constructor
        /// <summary>
        /// Creates the pool container and the HUD textures here, but loads none of them; Initialize
        /// must run before they can be drawn.
        /// </summary>
        public SpawnManager(EvEngine a_engine)
        {
            m_NPCs_manager = new EvManager<NPCBase>(a_engine);
            m_engine = a_engine;
            m_life_bar = new EvProgressBar(LIFE_BAR_FILE_NAME, m_engine.ScreenManager);
            m_life_bar.Direction = EvProgressBar.EvProgressBarDirection.RIGHT;
            m_life_back_bar = new EvTexture(LIFE_BAR__BACK_FILE_NAME, m_engine.ScreenManager);
            m_boss_picture[0] = new EvTexture("HUD/boss0", m_engine.ScreenManager);
            m_boss_picture[1] = new EvTexture("HUD/boss1", m_engine.ScreenManager);
            m_boss_picture[2] = new EvTexture("HUD/boss2", m_engine.ScreenManager);
            m_boss_picture[3] = new EvTexture("HUD/boss3", m_engine.ScreenManager);
            m_boss_picture[4] = new EvTexture("HUD/boss4", m_engine.ScreenManager);
        }
        #endregion

        #region private functions
        /// <summary>
        /// Compiled only in DEBUG builds. It registers a console command whose second argument is
        /// parsed as the hero's new Z, with X and Y kept. A non-numeric argument makes float.Parse
        /// throw.
        /// </summary>
        [Conditional("DEBUG")]
        private void AddDbgCmd()
        {
            EvDebugCommand.AddCommand("TeleportHero", delegate(string[] a_parameters_array)
            {

                // checking the format of the command
                switch (a_parameters_array.Length)
                {
                    case 2:

                        // moving the hero to the given position
                        m_game.Hero.Position = new Vector3(m_game.Hero.Position.X
                            , m_game.Hero.Position.Y
                            , float.Parse(a_parameters_array[1]));

                        break;

                    default:

                        EvDebugCommand.Print("Teleport the player to a position. Usage: TeleportHero <position>");
                        break;
                }

            }, "Teleport the hero to the specified position" );
            
        }
        /// <summary>
        /// Decides whether an NPC of a_type may appear at a_position. It counts live NPCs that
        /// IsThisSideOfHero places on the requested side. It returns false at once if a new pipe
        /// would be closer than 4 units in Z to a live pipe, if a new saw finds a counted NPC at X
        /// 0, or if the count reaches 3. Otherwise boss-like and special types need the side to be
        /// empty, pipes and saws are always allowed, and any other type, including
        /// NOTHING_CAN_SPAW, is refused.
        /// </summary>
        private Boolean CanNPCSpawnThisSide(float righ_or_left, Vector3 hero_pos, SpwanConfigSettings.NPCType a_type, Vector3 a_position)
        {
            int number_of_enemy = 0;
            for (int i = 0; i < m_NPCs_manager.Count; i++)
            {
                if (!m_NPCs_manager[i].IsDead && m_NPCs_manager[i].IsThisSideOfHero(righ_or_left, a_position, a_type))
                {
                    number_of_enemy++;
                    //check if 2 pipe are not to near
                    if (a_type == SpwanConfigSettings.NPCType.PIPE)
                    {
                        if (m_NPCs_manager[i].NPCType == SpwanConfigSettings.NPCType.PIPE)
                        {
                            if(Math.Abs(a_position.Z - m_NPCs_manager[i].Position.Z) < MIN_DISTANCE_BETWEEN_PIPE)
                                return false;
                        }
                    }

                    if (a_type == SpwanConfigSettings.NPCType.SAW)
                    {
                        if (m_NPCs_manager[i].Position.X == 0)
                        {
                            return false;
                        }
                    }

                    if (number_of_enemy >= MAX_NPCS_PER_SIDE)
                    {
                        return false;
                    }

                }
                
            }

            // By this point the count is below 3, because the loop has already returned false for
            // any type at 3 or more.
            switch (a_type)
            {
                case SpwanConfigSettings.NPCType.BASE:
                case SpwanConfigSettings.NPCType.BASE_B:
                
                    if (number_of_enemy >= MAX_NPCS_PER_SIDE)
                    {
                        return false;
                    }
                    break;
                case SpwanConfigSettings.NPCType.BAT:
                case SpwanConfigSettings.NPCType.BIG_BOSS:
                case SpwanConfigSettings.NPCType.BOOMERANG:
                case SpwanConfigSettings.NPCType.BULLY:
                case SpwanConfigSettings.NPCType.GEEK:
                case SpwanConfigSettings.NPCType.KNIFE_THROWER:
                    if (number_of_enemy > 0)
                        return false;

                    break;

                case SpwanConfigSettings.NPCType.PIPE:
                case SpwanConfigSettings.NPCType.SAW:
                    return true;

                default:
                    return false;
                
            }
            return true;
        }
      
        #endregion

        #region internal functions
        /// <summary>
        /// check if the player can go forward
        /// </summary>
        /// <param name="a_hero_position"></param>
        /// <param name="a_hero_direction"></param>
        /// <returns></returns>
        internal bool CanPlayerGoForward(Vector3 a_hero_position, float a_hero_direction)
        {

            Vector3 start_pos = m_game.StartLevelPosition;
            Vector3 end_position = m_game.EndLevelPosition;
            // In a level running toward +Z, stepping backward below the start Z is refused. In a
            // level running toward -Z, stepping in +Z beyond the start Z is refused.
            if (m_game.LevelDirection.Z > 0)
            {
                if (a_hero_direction < 0 && a_hero_position.Z < start_pos.Z)
                    return false;
            }
            else
            {
                if (a_hero_direction > 0 && a_hero_position.Z > start_pos.Z)
                    return false; 
            }

            for (int i = 0; i < m_NPCs_manager.Count; i++)
            {
                if (IsNPCWhithinRange(a_hero_position, a_hero_direction, m_NPCs_manager[i], LEFT_LINE_X_COORD, false))
                    return false;
            }
            return true;
        }
        /// <summary>
        /// change the position of a_npc if another NPC is at the same position
        /// </summary>
        /// <param name="a_npc"></param>
        internal void  CheckCollisionWithAnotherNPC(NPCBase a_npc)
        {
            Vector3 new_position = a_npc.Position;
            Vector3 heroToNPCVec = new_position - Game.HeroPosition;
            heroToNPCVec.Normalize();

            Boolean moveMid = true;
            Boolean moveLeft = true;
            Boolean moveRight = true;
            for (int i = 0; i < m_NPCs_manager.Count; i++)
            {
               
                // Side 1 is always passed here, and a_npc's own type is given to the side test.
                if (a_npc != m_NPCs_manager[i] && !m_NPCs_manager[i].IsDead && m_NPCs_manager[i].IsThisSideOfHero(1, new_position,a_npc.NPCType))
                {
                    if (m_NPCs_manager[i].Position.X == MIDDLE_LINE_X_COORD)
                    {
                        moveMid = false;
                    }
                    if (m_NPCs_manager[i].Position.X == LEFT_LINE_X_COORD)
                    {
                        moveLeft = false;
                    }
                    if (m_NPCs_manager[i].Position.X == RIGHT_LINE_X_COORD)
                    {
                        moveRight = false;
                    }
                }
            }

            if (moveMid)
            {
                new_position.X = MIDDLE_LINE_X_COORD;
            }
            else if (moveLeft)
            {
                new_position.X = LEFT_LINE_X_COORD;
            }
            else if (moveRight)
            {
                new_position.X = RIGHT_LINE_X_COORD;
            }
          

            a_npc.Position = new_position;
      

        }
        /// <summary>
        /// Create a npc
        /// </summary>
        /// <param name="a_type"></param>
        /// <returns>the created npc</returns>
        public NPCBase CreateNPC(SpwanConfigSettings.NPCType a_type )
        {
            NPCBase new_npc = null;
            switch (a_type)
            {
                case SpwanConfigSettings.NPCType.BASE:

                    new_npc = new NPCBase(m_engine, this);
                    break;

                case SpwanConfigSettings.NPCType.BASE_B:

                    new_npc = new NPCBaseB(m_engine, this);
                    break;
                case SpwanConfigSettings.NPCType.KNIFE_THROWER:

                    new_npc = new NPCKnifeThrower(m_engine, this);
                    break;
                case SpwanConfigSettings.NPCType.BULLY:

                    new_npc = new NPCBully(m_engine, this);
                    break;
                case SpwanConfigSettings.NPCType.BIG_BOSS:

                    new_npc = new NPCFinalBoss(m_engine, this);
                    break;
                case SpwanConfigSettings.NPCType.BAT:

                    new_npc = new NPCBat(m_engine, this);
                    break;
                case SpwanConfigSettings.NPCType.GEEK:

                    new_npc = new NPCGeek(m_engine, this);
                    break;
                case SpwanConfigSettings.NPCType.BOOMERANG:

                    new_npc = new NPCBoomerang(m_engine, this);
                    break;
                 case SpwanConfigSettings.NPCType.SAW:

                    new_npc = new NPCObject(m_engine, this);
                    break;

                case SpwanConfigSettings.NPCType.PIPE:

                    new_npc = new NPCPipeObject(m_engine, this);
                    break;
                default:

                    new_npc = new NPCBase(m_engine, this);
                    break;    
            }
            new_npc.Initialize();
            m_NPCs_manager.Add(new_npc);
            return new_npc;
        }
       /// <summary>
        /// Init the model of all npc
       /// </summary>
        public void InitModels()
        {
            for (int i = 0; i < m_NPCs_manager.Count; i++)
            {
                m_NPCs_manager[i].InitModels();
            }
        }
        public void HeroStrikes()
        {

        }
        /// <summary>
        /// Draw all the npc
        /// </summary>
        /// <param name="a_game_time"></param>
        public void Draw(GameTime a_game_time)
        {
            
            m_NPCs_manager.Draw(a_game_time, 0);
             
        }
        /// <summary>
        /// Dispay the boss lfe on the HUD
        /// </summary>
        private void DisplayBossLife()
        {
            if (m_boss != null)
            {
                m_life_back_bar.RenderOnScreen(LIFE_BAR_RECTANGLE);
                m_life_bar.ProgressStatus = m_boss.TotalLife / m_boss.StartLife;
                m_life_bar.RenderOnScreen(LIFE_BAR_RECTANGLE);
                m_boss_picture[m_game.CurrentLevel%5].RenderOnScreen(BOSS_ICON_RECTANGLE);
            }
        }
        /// <summary>
        /// init the manger
        /// </summary>
        /// <param name="provider"></param>
        public void Initialize(IServiceProvider provider)
        {
            if (ContentManager == null)
            {
                ContentManager = new ContentManager(provider, EvDirectories.ContentDirectory);

            }
            #region init pool
            for (int i = 0; i < MAX_NPCS_BASE; i++)
            {
                CreateNPC(SpwanConfigSettings.NPCType.BASE);
            }
            for (int i = 0; i < MAX_NPCS_B_BASE; i++)
            {
                CreateNPC(SpwanConfigSettings.NPCType.BASE_B);
            }
            for (int i = 0; i < MAX_NPCS_KNIFE_THROWER; i++)
            {
                CreateNPC(SpwanConfigSettings.NPCType.KNIFE_THROWER);
            }
            for (int i = 0; i < MAX_NPCS_SAW; i++)
            {
                CreateNPC(SpwanConfigSettings.NPCType.SAW);
            }
            for (int i = 0; i < MAX_NPCS_PIPE; i++)
            {
                CreateNPC(SpwanConfigSettings.NPCType.PIPE);
            }
            CreateNPC(SpwanConfigSettings.NPCType.BAT);
            CreateNPC(SpwanConfigSettings.NPCType.BOOMERANG);
            CreateNPC(SpwanConfigSettings.NPCType.BULLY);
            CreateNPC(SpwanConfigSettings.NPCType.BIG_BOSS);
            CreateNPC(SpwanConfigSettings.NPCType.GEEK);
            #endregion

            m_life_bar.Load(ContentManager);
            m_life_bar.Orientation = EvProgressBar.EvProgressBarOrientation.HORIZONTAL;
            // Starts the bar full so nothing partial shows before a boss is assigned.
            m_life_bar.ProgressStatus = 1;
            m_life_back_bar.Load(ContentManager);
            m_boss_picture[0].Load(ContentManager);
            m_boss_picture[1].Load(ContentManager);
            m_boss_picture[2].Load(ContentManager);
            m_boss_picture[3].Load(ContentManager);
            m_boss_picture[4].Load(ContentManager);
        }
        
        /// <summary>
        /// Load the config for the spawn manger
        /// </summary>
        /// <param name="a_CurrentLevel"></param>
        public void LoadSpawnConfig(int a_CurrentLevel)
        {
            int level = a_CurrentLevel;
            if (level >= 15)
            {
                level %= 5;
                level += 10;
            }
            m_current_config_index = 0;
            string complete_path = Path.Combine(EvDirectories.ContentSettingsDirectory, "level_" + level.ToString());
            // Requires Initialize to have created ContentManager first.
            m_spawn_config = ContentManager.Load<SpwanConfigSettings>(complete_path);
            m_spawn_config.Initialize();
        }
        /// <summary>
        /// test if the hero is whitin range
        /// </summary>
        /// <param name="a_position">
        /// The position of the NPC
        /// </param>
        /// <param name="a_direction">
        /// the direction of the NPC
        /// </param>
        /// <param name="a_npc">
        /// The NPC
        /// </param>
        /// <param name="a_range"></param>
        /// <returns></returns>
        public bool IsHeroWhithinRange(Vector3 a_position, float a_direction, NPCBase a_npc, float a_range)
        {
            if (Vector3.DistanceSquared(m_game.HeroPosition, a_position) < a_range * a_range + 0.001f)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Check if their is enough space to spawn a new npc
        /// </summary>
        /// <returns></returns>
        private bool IsThereEnoughPlaceOnScreen()
        {
            int nb_npc = 0;
            for (int i = 0; i < m_NPCs_manager.Count; i++)
            {
                if (!m_NPCs_manager[i].IsDead && m_NPCs_manager[i].Visible && m_NPCs_manager[i].NPCType != SpwanConfigSettings.NPCType.PIPE)
                {
                    nb_npc++;
                }
                if (nb_npc >= MAX_NPCS_ON_SCREEN)
                    return false;
            }
            return true;
        }
        /// <summary>
        /// kill all the npc on the screen
        /// </summary>
        internal void KillEveryBody()
        {
            for (int i = 0; i < m_NPCs_manager.Count; i++)
            {
                m_NPCs_manager[i].Die();
            }
            m_boss = null;
        }
        /// <summary>
        /// Check if the player strike one NPC
        /// </summary>
        /// <param name="a_start_position"></param>
        /// <param name="a_end_position"></param>
        /// <param name="a_stroke_type"></param>
        /// <param name="a_damages_amount"></param>
        /// <returns></returns>
        internal bool PlayerStrike(Vector3 a_start_position, Vector3 a_end_position, BaseGame.StrokeType a_stroke_type, Int32 a_damages_amount)
        {
            float strik_width = 0;
            switch (a_stroke_type)
            {
                case BaseGame.StrokeType.HIGH_PUNCH:
                    {
                        strik_width = 0.075f;
                        break;
                    }
                case BaseGame.StrokeType.HIGH_KICK:
                    {
                        strik_width = 0.130f;
                        break;
                    }
                case BaseGame.StrokeType.CROUCH_PUNCH:
                    {
                        strik_width = 0.075f;
                        break;
                    }
                case BaseGame.StrokeType.CROUCH_KICK:
                    {
                        strik_width = 0.130f;
                        break;
                    }
                case BaseGame.StrokeType.JUMP_PUNCH:
                    {
                        strik_width = 0.075f;
                        break;
                    }
                case BaseGame.StrokeType.JUMP_KICK:
                    {
                        strik_width = 0.130f;
                        break;
                    }
            }
            EvCapsule strik_volume = new EvCapsule(a_start_position, a_end_position, strik_width);

            for (int i = 0; i < m_NPCs_manager.Count; i++)
            {
                
                if (m_NPCs_manager[i].OnPlayerStrike(ref strik_volume, a_stroke_type, a_damages_amount))
                {
                    return true;
                }
 
            }

            return false;


        }

        /// <summary>
        /// Check if an npc is whitin the level bounds
        /// </summary>
        /// <param name="a_position"></param>
        /// <returns></returns>
        private bool IsNPCWhithinLevelBounds(ref Vector3 a_position)
        {
            Vector3 start_pos = m_game.StartLevelPosition;
            Vector3 end_position = m_game.EndLevelPosition;
            if (m_game.LevelDirection.Z > 0)
            {
                if (a_position.Z < start_pos.Z)
                    return false;
                if (a_position.Z > end_position.Z)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Check ifthe npc in whitin range
        /// </summary>
        /// <param name="a_hero_position"></param>
        /// <param name="a_hero_direction"></param>
        /// <param name="a_npc"></param>
        /// <param name="a_attack_distance"></param>
        /// <param name="a_must_be_middle_lane"> </param>
        /// <returns></returns>
        private bool IsNPCWhithinRange(Vector3 a_hero_position, float a_hero_direction, NPCBase a_npc, float a_attack_distance, Boolean a_must_be_middle_lane)
        {
            if (!a_npc.IsDead && a_npc.NPCType != SpwanConfigSettings.NPCType.PIPE && a_npc.NPCType != SpwanConfigSettings.NPCType.SAW)
            {
                float hero_to_npc_direction = a_npc.Position.Z - a_hero_position.Z;
                if ((hero_to_npc_direction <= 0 && a_hero_direction <= 0) || (hero_to_npc_direction >= 0 && a_hero_direction >= 0))
                {
                    if ((float)Math.Abs(hero_to_npc_direction) < a_attack_distance)
                    {
                        
                        if ((a_must_be_middle_lane == true && a_npc.Position.X == MIDDLE_LINE_X_COORD) || a_must_be_middle_lane == false )
                        {
                            return true;
                        }
                    }
                }


            }
            return false;
        }
        /// <summary>
        /// Check if a npc can go forward
        /// </summary>
        /// <param name="a_position"></param>
        /// <param name="a_direction"></param>
        /// <param name="a_npc"></param>
        /// <returns></returns>
        internal bool NPCCanGoForward(Vector3 a_position, float a_direction, NPCBase a_npc)
        {
            Vector3 hero_pos = m_game.HeroPosition;
            //is hero behind this npc
            float hero_to_npc_direction = hero_pos.Z - a_npc.Position.Z;
            if ((hero_to_npc_direction <= 0 && a_direction <= 0) || (hero_to_npc_direction >= 0 && a_direction >= 0))
            {
                if (Vector3.DistanceSquared(hero_pos, a_npc.Position) < a_npc.AttackRadius * a_npc.AttackRadius + 0.001f)
                {
                    return false;
                }
            }

            if (m_boss == a_npc)
            {
                hero_to_npc_direction = m_game.EndLevelPosition.Z - a_npc.Position.Z;

                // This branch only applies while the boss moves against the level direction, so it
                // can always walk back toward the end.
                if ((a_direction > 0 && m_game.LevelDirection.Z < 0) || (a_direction < 0 && m_game.LevelDirection.Z > 0))
                {
                    if ((float)Math.Abs(hero_to_npc_direction) > MAX_BOSS_DISTANCE_FROM_END_TO)
                    {
                        return false;
                    }
                }
            }

            if (m_game.LevelDirection.Z > 0 && a_direction > 0 && m_game.EndLevelPosition.Z < a_position.Z)
                return false;
            if (m_game.LevelDirection.Z < 0 && a_direction < 0 && m_game.EndLevelPosition.Z > a_position.Z)
                return false;

            return true;
        }
        /// <summary>
        /// Spawn a npc
        /// </summary>
        /// <param name="a_position"></param>
        /// <param name="a_type"></param>
        /// <returns></returns>
        internal NPCBase SpawnNPC(Vector3 a_position, SpwanConfigSettings.NPCType a_type)
        {
            for (int i = 0; i < m_NPCs_manager.Count; i++)
            {
                if (m_NPCs_manager[i].IsDead && !m_NPCs_manager[i].Visible && m_NPCs_manager[i].NPCType == a_type)
                {
                    NPCBase new_npc = m_NPCs_manager[i].Spawn(a_position);
                    m_time_elapsed_since_last_spawn = 0;
                    return new_npc;
                }
            }
            return null;
        }
        /// <summary>
        /// spawn a random npc
        /// </summary>
        internal void SpawnRandomNPC()
        {

            Vector3 hero_position = m_game.HeroPosition;
            Vector3 pos = hero_position;
            SpwanConfigSettings.NPCType type = SpwanConfigSettings.NPCType.BASE;


            type = GetTypeFromConfig();
            if (type != SpwanConfigSettings.NPCType.NOTHING_CAN_SPAW)
            {
                float side = GetSideFromConfig(type);
                pos += Vector3.UnitZ * DEFAULT_SPAWN_DISTANCE * side;


                if (CanNPCSpawnThisSide(side, hero_position, type, pos))
                {
                    if (IsNPCWhithinLevelBounds(ref pos))
                        SpawnNPC(pos, type);
                }
            }
        }
        /// <summary>
        /// Get a the type of npc ton spawn from the config
        /// </summary>
        /// <returns></returns>
        private SpwanConfigSettings.NPCType GetTypeFromConfig()
        {
            SpwanConfigSettings.NPCType type = SpwanConfigSettings.NPCType.NOTHING_CAN_SPAW;
            byte ran = EvRandom.GetRandomByte(0, 100);
           
            for (int i = 0; i < m_spawn_config.m_level_config[m_current_config_index].TypePercentages.Length; i++)
            {
                if (ran < m_spawn_config.m_level_config[m_current_config_index].TypePercentages[i])
                {
                    type = (SpwanConfigSettings.NPCType)i;
                    return type;
                }
            }
            return type;
        }
        /// <summary>
        /// Get the side of the npc from the config
        /// </summary>
        /// <param name="a_type"></param>
        /// <returns></returns>
        private int GetSideFromConfig(SpwanConfigSettings.NPCType a_type)
        {
            byte ran = EvRandom.GetRandomByte(0, 100);
            if (ran < m_spawn_config.m_level_config[m_current_config_index].SidePercentages[(int)a_type])
            {
                return -1;
            }
            else
            {
                return 1;
            } 
        }
        /// <summary>
        /// Teleport the hero to a wanted postion
        /// </summary>
        /// <param name="a_position"></param>
        public void TeleportHero(Vector3 a_position)
        {
            m_game.Hero.Position = a_position;
        }

        /// <summary>
        /// the hero look at the closest npc
        /// </summary>
        /// <returns> The closest npc </returns>
        public NPCBase HeroLookAtFirstThreath()
        {
            NPCBase closest_npc = null;
            float closest_dist = float.MaxValue;
            //find the closest one
            for (int i = 0; i < m_NPCs_manager.Count; i++)
            {
                if (!m_NPCs_manager[i].IsDead && m_NPCs_manager[i].Direction * m_game.HeroDirection < 0 && m_NPCs_manager[i].NPCType != SpwanConfigSettings.NPCType.PIPE && m_NPCs_manager[i].NPCType != SpwanConfigSettings.NPCType.SAW)
                {
                    float dist = Vector3.DistanceSquared(m_game.HeroPosition, m_NPCs_manager[i].Position);
                    if (dist < closest_dist)
                    {
                        closest_dist = dist;
                        closest_npc = m_NPCs_manager[i];
                    }
                }
            }

            if (closest_npc != null)
            {
                // The matrix from CreateLookAt is used as the hero's world after its translation
                // is replaced with the hero's position, and Yaw is then negated.
                Matrix current_rotation = Matrix.CreateLookAt(m_game.HeroPosition, closest_npc.Position, Vector3.Up);
                current_rotation.Translation = m_game.HeroPosition;
                m_game.Hero.World = current_rotation;
                m_game.Hero.Yaw = -m_game.Hero.Yaw;
            }
            return closest_npc;
        }

        /// <summary>
        /// Tells every pooled NPC, dead ones included, that a high attack has started.
        /// HeroHighAttackEnd sends the matching end notice.
        /// </summary>
        internal void HeroHighAttack(Vector3 a_hero_position, BaseGame.StrokeType a_stroke_type)
        {
            for (int i = 0; i < m_NPCs_manager.Count; i++)
            {
                    m_NPCs_manager[i].HeroHighAttackBegin(a_hero_position, a_stroke_type);
            }
        }
        internal void HeroHighAttackEnd(Vector3 a_hero_position)
        {
            for (int i = 0; i < m_NPCs_manager.Count; i++)
            {
                m_NPCs_manager[i].HeroHighAttackEnd(a_hero_position);
            }
        }

        /// <summary>
        /// Update the spawn manager
        /// </summary>
        /// <param name="a_game_time"></param>
        public void Update(GameTime a_game_time)
        {
            if (m_NPCs_manager.Enabled)
            {
                m_NPCs_manager.Update(a_game_time);
            }
            if (Enable)
            {
                //are we near the boss ?
                if (((m_game.Hero.Position.Z * m_game.LevelDirection.Z) > (m_game.EndLevelPosition.Z - DISTANCE_FROM_END_TO_SPAWN_BOSS)) && m_boss == null)
                {
                    if (CanNPCSpawnThisSide(m_game.LevelDirection.Z, m_game.EndLevelPosition, m_spawn_config.m_boss_type, m_game.EndLevelPosition))
                    {
                        m_boss = SpawnNPC(m_game.EndLevelPosition, m_spawn_config.m_boss_type);
                        if (m_boss != null)
                        {
                            // Flagged here so the NPC can act as the boss; m_boss is also what
                            // DisplayBossLife and NPCCanGoForward check.
                            m_boss.IsBoss = true;
                        }
                    }
                }
                if((m_game.Hero.Position.Z * m_game.LevelDirection.Z) < (m_game.EndLevelPosition.Z - (DISTANCE_FROM_END_TO_SPAWN_BOSS / 3)))
                {
                    // Distance travelled: the hero's Z in +Z levels, or the level length minus the
                    // hero's Z otherwise.
                    float dist = m_game.LevelDirection.Z > 0 ? m_game.Hero.Position.Z : Math.Abs(m_game.EndLevelPosition.Z - m_game.StartLevelPosition.Z) - m_game.Hero.Position.Z;
                    // Segment i covers distances between the previous segment's MaxDist (0 for the
                    // first) and its own MaxDist, both ends excluded. With MaxDist values 20 and
                    // 50, a distance of 30 at index 0 falls outside, so the index moves to 1 and
                    // the next frame spawns under segment 1.
                    float min_dist = m_current_config_index > 0 ? m_spawn_config.m_level_config[m_current_config_index - 1].MaxDist : 0;
                    if (m_spawn_config.m_level_config[m_current_config_index].MaxDist > dist && min_dist < dist)
                    {
                        m_time_elapsed_since_last_spawn += (float)a_game_time.ElapsedGameTime.TotalSeconds;
                        if (m_time_elapsed_since_last_spawn > m_spawn_config.m_level_config[m_current_config_index].SpawnPeriod && IsThereEnoughPlaceOnScreen())
                        {

                            SpawnRandomNPC();
                        }
                    }
                    else
                    {
                        // Steps one segment per frame until the hero's segment is found, wrapping
                        // to 0 after the last. The timer is not touched while stepping.
                        m_current_config_index++;
                        if (m_current_config_index >= m_spawn_config.m_level_config.Count)
                        {
                            m_current_config_index = 0;
                        }
                    }
                } 
            }
            DisplayBossLife();
        }
        /// <summary>
        /// unload the content
        /// </summary>
        public void UnloadContent()
        {
            if (ContentManager != null)
            {
                ContentManager.Unload();
                

            }
        }


        /// <summary>
        /// Compiled when either DEBUG or XBOX360 is defined. It builds four segments with MaxDist
        /// and SpawnPeriod at float.MaxValue and per-type arrays sized by the NOTHING_CAN_SPAW
        /// value, then creates an indented XML file of that name in the settings directory.
        /// </summary>
        [Conditional("DEBUG")]
        [Conditional("XBOX360")]
        public static void CreateEmptySpawnConfigFile(string a_file_name)
        {
            SpwanConfigSettings new_config = new SpwanConfigSettings();
            new_config.m_level_config = new List<SpwanConfigSettings.SpawConfig>();
            for (int i = 0; i < 4; i++)
            {
                SpwanConfigSettings.SpawConfig new_spawn_config = new SpwanConfigSettings.SpawConfig();
                new_spawn_config.MaxDist = float.MaxValue;
                new_spawn_config.SpawnPeriod = float.MaxValue;
                new_spawn_config.TypePercentages = new float[(int)(SpwanConfigSettings.NPCType.NOTHING_CAN_SPAW)];
                new_spawn_config.SidePercentages = new float[(int)(SpwanConfigSettings.NPCType.NOTHING_CAN_SPAW)];
                new_config.m_level_config.Add(new_spawn_config);
            }

            XmlWriterSettings writer_settings = new XmlWriterSettings();
            writer_settings.Indent = true;
         
            a_file_name = Path.Combine(EvDirectories.ContentSettingsDirectory, a_file_name);
            using (XmlWriter file = XmlWriter.Create(a_file_name, writer_settings))
            {
            }
        }

        /// <summary>
        /// Only restarts segment selection. The spawn timer, m_boss and the pool are left as they
        /// are.
        /// </summary>
        internal void Reset()
        {
            m_current_config_index = 0;
        }

        /// <summary>
        /// Controls whether Update ticks the pooled NPCs; spawning is governed separately by
        /// Enable.
        /// </summary>
        internal void EnableNPCsManager(bool a_value)
        {
            m_NPCs_manager.Enabled = a_value;
        }





        /// <summary>
        /// Indexes the pool in creation order. After Initialize alone, 0 to 5 are BASE, 16 to 35
        /// are pipes, and 39 is the big boss. There is no range check.
        /// </summary>
        internal EvAvatar GetNPCAvatarForCinematic(int m_index)
        {
            return m_NPCs_manager[m_index].Avatar;
        }

        #endregion
     
    }
}
