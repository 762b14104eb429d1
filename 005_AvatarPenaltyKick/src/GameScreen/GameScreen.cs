/*
 * Runs one penalty match as a screen: the constructor keeps the engine, the player configurations
 * and the match type, LoadContent builds the matching game object on the screen's own content
 * manager, and Update drives that game only while the screen has focus and is not covered.
 * UnloadContent disposes the match, clears engine world, animation and physics state, then
 * releases the content. The static animation-name table is shared with the keeper, which picks
 * entries by index.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Calvovio.EvHelpers;
using Calvovio;
using Calvovio.EvGameState;
using static Calvovio.EvEngine;
using Calvovio.EvPhysics;
using Calvovio.EvGameEntity;
using Calvovio.EvGameEntity.EvAvatar;
using AvatarPenaltyKick.Game;
using AvatarPenaltyKick.Entity;
#endregion

namespace AvatarPenaltyKick.GameScreen
{
  class GameScreen : EvGameScreen
  {
    #region Fields
    public const float DEFAULT_BLENDING_TIME = 0.1F;
    /// <summary>
    /// Order matters: GoalKeeper reads entries by position, 3 as the idle played when a dive ends
    /// and 4 to 19 as the dive clips chosen from the stick zone, so inserting or reordering names
    /// changes which clip each zone plays.
    /// </summary>
    public static readonly string[] PENALTY_KICK_ANIMATION_NAME = new string[]
        {
            "shoot",
            "idle_shoot_1",
            "idle_shoot_2",
            "gardien_idle",
            "gardien_m",
            "gardien_m_h_1",
            "gardien_m_h_2",
            "gardien_g_1",
            "gardien_g_2",
            "gardien_d_1",
            "gardien_d_2",
            "gardien_g_h_1",
            "gardien_g_h_2",
            "gardien_d_h_1",
            "gardien_d_h_2",
            "gardien_d_b_1",
            "gardien_d_b_2",
            "gardien_g_b_1",
            "gardien_g_b_2",
            "gardien_m_b"
        };
    
    private PlayerSelectionScreen.PlayerConfig[] m_player_config_array;
    private GameType m_event_type;
    private PenaltyKickGame m_game;
    #endregion

    #region Properties
    public PlayerSelectionScreen.PlayerConfig[] PlayerConfigArray
    {
        get { return m_player_config_array; }
    }
    #endregion

    #region Initialization
    public GameScreen( EvEngine an_engine, PlayerSelectionScreen.PlayerConfig[] a_player_config_array, GameType a_type)
    {
        m_engine = an_engine;
        m_player_config_array = a_player_config_array;
        m_event_type = a_type;

      // Zero seconds of on-transition, so the screen spends no transition time before the match
      // appears.
      this.TransitionOnTime = TimeSpan.FromSeconds( 0 );
    }

    public override void Initialize()
    {
        // The high-score component is switched off for the match; nothing in this screen turns it
        // back on.
        m_engine.GetHighScoreComponent().Enabled = false;
      
      
        base.Initialize();
    }

    public override void LoadContent()
    {
      // Create our own content manager to load content. When we exit the screen, this will be 
      // unloaded.
      if (m_content == null)
        m_content = new ContentManager(
          ScreenManager.Game.Services,
          EvSharedStruct.EvDirectories.ContentDirectory);


      // The game is built only once; a second LoadContent keeps the existing match and just calls
      // Initialize on it again. IN_A_ROW gets a StreakPenaltyGame, which is held through the
      // PenaltyKickGame field.
      if (m_game == null)
      {
          switch (m_event_type)
          {
              case GameType.PENALTY_SESSION:
                  m_game = new PenaltyKickGame( m_engine, m_content, this);
                  break;
              case GameType.IN_A_ROW:
                  m_game = new StreakPenaltyGame( m_engine, m_content, this);
                  break;
          }
      }

      m_game.Initialize();



      base.LoadContent();
    }


    public override void UnloadContent()
    {
      // World, animation and physics state are cleared before the content manager unloads the
      // assets they may refer to. The match is disposed here, on the game thread: left to the
      // finalizer, its UnloadContent would reset the world of a later match.
      m_game.Dispose();
      m_engine.ResetGameWorld();
      this.m_engine.ClearAnimationsDictionary();
      this.m_engine.ClearPhysicWorld();

      // Dispose all resources from m_content
      if (m_content != null)
      {
        m_content.Unload();
        m_content = null;
      }

      base.UnloadContent();
    }
    #endregion

    #region Update
    public override void Update(GameTime a_game_time, bool an_other_screen_has_focus, bool a_covered_by_another_screen)
    {
      // Both flags must be false, so while the pause menu or any other screen has focus or covers
      // this one, the match neither reads input nor advances; base.Update still runs every frame.
      if (!an_other_screen_has_focus & !a_covered_by_another_screen)
      {
          m_game.Update(a_game_time);
      }

      base.Update(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen);
    }
    #endregion
  }
}
