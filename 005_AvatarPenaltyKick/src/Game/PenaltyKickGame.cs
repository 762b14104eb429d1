/*
 * Runs a two-player penalty shootout as a drawable game component driven by a three-state machine:
 * shoot, show result, and podium. LoadContent loads the world, HUD textures and animations, then
 * builds the physical goal (posts, nets, keeper box) and a logical goal box and miss plane from
 * world locators; it must run before any state touches the ball or players. Each Update runs the
 * state machine unless paused and draws the score HUD. In the shoot state a kick arrives through
 * ShootInBall, which nothing in this class calls, and CheckBallInGoal then settles goal or miss,
 * after which the result state records it, waits for a button and either hands the next kick to
 * the other player or ends on the podium. The kick counter, both scores and the shooter index are
 * shared by all three states.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Calvovio;
using Calvovio.EvFiniteStateMachine;
using AvatarPenaltyKick.GameScreen;
using Calvovio.EvInput;
using Calvovio.EvGameEntity;
using Calvovio.EvGameEntity.EvLogicalEntity;
using AvatarPenaltyKick.Entity;
using Calvovio.EvGraphics;
using Calvovio.EvGameState;
using Calvovio.EvHelpers;
using Calvovio.EvGameEntity.EvAvatar;
using Calvovio.EvGameState.EvGameScreens;
using JigLibX.Collision;
using Calvovio.EvCameras;
using Calvovio.EvGraphics.EvParticles;

namespace AvatarPenaltyKick.Game
{
    /// <summary>
    /// Implements IEvFSMObject so that m_FSM, created with this instance, drives the
    /// Begin/Update/End methods bound in the constructor; the virtual members let a subclass change
    /// scoring, transitions and displays.
    /// </summary>
    class PenaltyKickGame : DrawableGameComponent, IEvFSMObject
    {
        #region Constants and Readonly

        /// <summary>
        /// Top-left screen pixel of the goal banner; its width and height come from the loaded
        /// texture in DisplayGoalScored.
        /// </summary>
        private static readonly Point DISPLAY_GOAL_POS = new Point(450, 400);
        private static readonly String GRAPHIC_WORLD_NAME = "AvatarPenaltyKick";
        private static readonly String SOCCER_BALL_NAME = "Soccer_ball";

        /// <summary>
        /// This and CAMERA_SHOOTER_TARGET_SHIFT are handed to camera manager 0 in
        /// SetCameraOnShooter, together with the shooter's position as the focus target.
        /// </summary>
        private static readonly Vector3 CAMERA_SHOOTER_OFFSET =
            new Vector3(0.0f, 1.95f, 3.77f);

        private static readonly Vector3 CAMERA_SHOOTER_TARGET_SHIFT =
            new Vector3(0.0f, 1.0f, -10.0f);

        /// <summary>
        /// Side net box sizes: X is the thin net width, Y the post height and Z the depth behind
        /// the goal line, i.e. 0.1 × 2.44 × 1.7. The consts it reads are compile-time values, so
        /// the textual order of these fields does not matter.
        /// </summary>
        private static readonly Vector3 SIDE_NET_LENGTHS = 
            new Vector3(PenaltyKickGame.NET_WITDH,
                        PenaltyKickGame.GOAL_POST_LENGTH, 
                        PenaltyKickGame.SIDE_NET_DEPTH);

        /// <summary>
        /// Back net box: crossbar width along X, post height along Y and thin along Z, 7.5 × 2.44 ×
        /// 0.1.
        /// </summary>
        private static readonly Vector3 BACK_NET_LENGTHS =
            new Vector3(PenaltyKickGame.TRANSVERSAL_LENGTH,
                        PenaltyKickGame.GOAL_POST_LENGTH,
                        PenaltyKickGame.NET_WITDH);

        /// <summary>
        /// Top net box: crossbar width along X, thin along Y and net depth along Z, 7.5 × 0.1 ×
        /// 1.7.
        /// </summary>
        private static readonly Vector3 TOP_NET_LENGTHS =
            new Vector3(PenaltyKickGame.TRANSVERSAL_LENGTH,
                        PenaltyKickGame.NET_WITDH,
                        PenaltyKickGame.SIDE_NET_DEPTH);

        #endregion

        #region Textures names

        /// <summary>
        /// HUD asset names, passed to EvTexture here and loaded through the content manager in
        /// LoadContent.
        /// </summary>
        private static readonly String GOAL_SCORED_TEXTURE_NAME = "HUD\\goal";
        private static readonly String PENALTY_LEFT_TEXTURE_NAME = "HUD\\Ball_neutre";
        private static readonly String PENALTY_SCORED_TEXTURE_NAME = "HUD\\Ball_good";
        private static readonly String PENALTY_MISSED_TEXTURE_NAME = "HUD\\Ball_bad";
        /// <summary>
        /// Name given to CreateParticleSystem; the resulting system feeds the emitter that trails
        /// the kicked ball.
        /// </summary>
        private static readonly String PARTICLES_SYSTEM_NAME = "smoke01";

        #endregion

        #region Constants/readonly values for external access

        /// <summary>
        /// PRESS_A_POS and PRESS_A_BUTTON_POS share one screen point; DisplayPressAToContinue draws
        /// the word "press " at the first and the button-icon call with " to continue" at the
        /// second.
        /// </summary>
        public static readonly Vector2 PRESS_A_POS = new Vector2(540.0f, 550.0f);
        public static readonly Vector2 PRESS_A_BUTTON_POS = new Vector2(540.0f, 550.0f);
        protected static readonly Vector2 END_OF_GAME_POS = new Vector2(600.0f, 240.0f);
        /// <summary>
        /// Row anchors for the HUD, index 0 for player 0 and index 1 for player 1, 70 pixels apart;
        /// each icon row starts 5 pixels above the same player's name position.
        /// </summary>
        protected static readonly Vector2[] SCORE_POSITION = new Vector2[] { new Vector2(100.0f, 80.0f), new Vector2(100.0f, 150.0f) };
        protected static readonly Vector2[] SCORE_ICON_POSITION = new Vector2[] { new Vector2(100.0f, 75.0f), new Vector2(100.0f, 145.0f) };

        #endregion

        #region Steps

        /// <summary>
        /// State machine and its three states; each state is bound to this instance's
        /// Begin/Update/End methods in the constructor and entered with m_FSM.GoToState.
        /// </summary>
        protected EvFSMTemplate<PenaltyKickGame> m_FSM;
        protected EvStateTemplate<PenaltyKickGame> m_shoot_state;
        private EvStateTemplate<PenaltyKickGame> m_display_result_state;
        protected EvStateTemplate<PenaltyKickGame> m_podium_state;

        #endregion

        #region States

        /// <summary>
        /// Starting value of m_time_fade_effect in DisplayResultStateBegin, so the goal banner
        /// fades in over one second.
        /// </summary>
        protected const float FADE_DURATION_BETWEEN_SHOOTER_CHANGE = 1.0f;

        #endregion

        #region Constants

        /// <summary>
        /// Regulation kicks for both players together, alternating, so five each; it sizes
        /// m_shots_state and is the threshold after which the match can end or go on in
        /// sudden-death pairs.
        /// </summary>
        private const int MAX_PENALTY_SHOTS_COUNT = 10;
        /// <summary>
        /// Physical ball radius and mass; the mass is reapplied on every reset in
        /// SetPlayersStartPosition.
        /// </summary>
        private const float BALL_RADIUS = 0.11f;
        private const float SOCCER_BALL_MASS = 0.45f;
        /// <summary>
        /// Goal geometry: posts are cylinders of this radius and length, the crossbar spans
        /// TRANSVERSAL_LENGTH, and the nets are NET_WITDH-thick boxes SIDE_NET_DEPTH deep.
        /// </summary>
        private const float GOAL_POST_RADIUS = 0.1f;
        private const float GOAL_POST_LENGTH = 2.44f;
        private const float TRANSVERSAL_LENGTH = 7.5f;
        private const float SIDE_NET_DEPTH = 1.7f;
        private const float NET_WITDH = 0.1f;
        private const float TIME_TO_FADE = 1.0f;
        /// <summary>
        /// Seconds a result or the podium stays on screen before a button press is accepted; on the
        /// result screen the prompt also waits for it.
        /// </summary>
        private const float MIN_TIME_GOAL_DISPLAYED_BEFORE_DISPLAY_PUSH_A = 3.0f;

        #endregion

        #region Avatar size

        /// <summary>
        /// Side lengths of the keeper's collision box created in CreatePhysics and passed to
        /// GoalKeeper.
        /// </summary>
        private static Vector3 AVATAR_BOX_SIDE_LENGTHS = new Vector3(1.0f, 1.5f, 0.5f);

        #endregion

        #region Attribute

        #region EvJPhysics attribute

        /// <summary>
        /// Ball and ground plane bodies, created in CreatePhysics; the ball is repositioned every
        /// turn and its position drives the goal checks and the particle emitter.
        /// </summary>
        private EvJPhysicEntity m_soccer_ball;
        private EvJPhysicEntity m_plane_object;

        #endregion

        #region Engine related

        protected ContentManager m_content_manager;
        protected EvEngine m_engine;

        #endregion

        #region GameObjects

        /// <summary>
        /// Per-kick HUD icon state; NEUTRAL is the zero value, so freshly created arrays show every
        /// kick as not yet taken.
        /// </summary>
        private enum PenaltyShotState
        {
            NEUTRAL,
            SCORED,
            MISSED
        }

        /// <summary>
        /// The same shooter and keeper objects serve both players; ShootStateBegin hands each the
        /// avatar and player index of whoever takes that role this turn.
        /// </summary>
        protected PenaltyShooter m_penalty_shooter;
        protected GoalKeeper m_goal_keeper;

        //Shooter order
        protected int m_current_shooter_index;

        //Scores for each player
        protected int[] m_scores = new int[2];
        /// <summary>
        /// Outcome of each regulation kick, indexed by m_shots_count - 1; even indices belong to
        /// player 0 and odd ones to player 1 because the shooter alternates starting with player 0.
        /// </summary>
        private PenaltyShotState[] m_shots_state = new PenaltyShotState[MAX_PENALTY_SHOTS_COUNT];
        /// <summary>
        /// Outcome of the current sudden-death pair, slot (m_shots_count - 1) % 2: player 0 for
        /// kicks 11, 13, … and player 1 for kicks 12, 14, …; both slots are cleared after each
        /// completed pair.
        /// </summary>
        private PenaltyShotState[] m_extra_shots_state = new PenaltyShotState[2];

        protected GameScreen.GameScreen m_game_screen;

        /// <summary>
        /// Player names, avatars, countries and human/AI flags, read through the owning game screen
        /// and indexed 0 or 1.
        /// </summary>
        public PlayerSelectionScreen.PlayerConfig[] PlayerConfigArray
        {
            get { return m_game_screen.PlayerConfigArray; }
        }

        #endregion

        #region Logical Objects
        
        /// <summary>
        /// Logical goal volume and miss plane, used only by CheckBallInGoal and built from locators
        /// 1 and 2 in CreateLogicalGameObjects.
        /// </summary>
        private BoundingBox m_goal_box;
        private Plane m_out_of_bound_plane;

        #endregion

        /// <summary>
        /// Set by ShootInBall and cleared in ShootStateBegin; while set, further kicks are ignored
        /// and the goal check runs every frame.
        /// </summary>
        protected bool m_ball_shooted;

        /// <summary>
        /// Turn outcome written by CheckBallInGoal and read by the result state; both are cleared
        /// at the start of each shoot state.
        /// </summary>
        protected bool m_scored;
        protected bool m_missed;

        /// <summary>
        /// Kicks taken in the whole match, incremented in ShootInBall before the outcome is known,
        /// so during the result state the current kick's index is m_shots_count - 1.
        /// </summary>
        private int m_shots_count;

        /// <summary>
        /// Result-screen timers: the first counts down from one second for the banner fade, the
        /// second counts up and gates the continue prompt; the podium reuses the second.
        /// </summary>
        private float m_time_fade_effect;
        private float m_goal_scored_time_displayed;

        #endregion

        #region Textures and Batches

        //Texture for out display
        private EvTexture m_goal_texture;
        /// <summary>
        /// Not-yet-taken icon; its texture size also sets the size and spacing of every shot icon,
        /// whatever state the icon shows.
        /// </summary>
        protected EvTexture m_penalty_left;
        private EvTexture m_penalty_scored;
        private EvTexture m_penalty_missed;
        /// <summary>
        /// Particle system and emitter: started at the ball when it is kicked, stopped when the
        /// result is shown, and updated each frame at the ball's position.
        /// </summary>
        private EvParticlesSystem m_particles_system;
        private EvParticlesEmitter m_particles_emitter;

        #endregion



        #region Constructor

        /// <summary>
        /// Only creates objects here: states, world, textures and particle system. Their content is
        /// loaded later in LoadContent, and the physics bodies and players the states use do not
        /// exist until then.
        /// </summary>
        public PenaltyKickGame(EvEngine a_engine,
                               ContentManager a_content_manager,
                               GameScreen.GameScreen a_game_screen) : base(a_engine.Game)
        {
            //State Machine creation
            m_FSM = new EvFSMTemplate<PenaltyKickGame>(this);

            m_shoot_state = new EvStateTemplate<PenaltyKickGame>();
            m_shoot_state.Set(this, ShootStateBegin, ShootStateUpdate, ShootStateEnd);

            m_display_result_state = new EvStateTemplate<PenaltyKickGame>();
            m_display_result_state.Set(this, DisplayResultStateBegin, DisplayResultStateUpdate, DisplayResultStateEnd);

            m_podium_state = new EvStateTemplate<PenaltyKickGame>();
            m_podium_state.Set(this, PodiumStateBegin, PodiumStateUpdate, PodiumStateEnd);

            m_content_manager = a_content_manager;
            m_engine = a_engine;
            m_game_screen = a_game_screen;

            // Registers the graphic world by name; its content is loaded in LoadContent through
            // m_engine.LoadWorld.
            m_engine.CreateWorld(GRAPHIC_WORLD_NAME, a_content_manager);

            m_goal_texture = new EvTexture(GOAL_SCORED_TEXTURE_NAME, a_game_screen.ScreenManager);
            m_penalty_left = new EvTexture(PENALTY_LEFT_TEXTURE_NAME, a_game_screen.ScreenManager);
            m_penalty_scored = new EvTexture(PENALTY_SCORED_TEXTURE_NAME, a_game_screen.ScreenManager);
            m_penalty_missed = new EvTexture(PENALTY_MISSED_TEXTURE_NAME, a_game_screen.ScreenManager);
            m_particles_system = m_engine.CreateParticleSystem(PARTICLES_SYSTEM_NAME, a_content_manager);
            m_particles_emitter = new EvParticlesEmitter(m_particles_system);
        }

        #endregion 

        #region Logical Method

        /// <summary>
        /// Runs every frame after a kick. A goal needs the whole ball sphere inside the goal box; a
        /// miss needs the ball entirely past the plane or no longer active. If neither holds,
        /// nothing changes and the same test runs again next frame.
        /// </summary>
        private void CheckBallInGoal()
        {
            BoundingSphere ball_sphere = m_soccer_ball.BoundingSphere;
            // The sphere's centre is replaced by the ball's current position, so the tests use
            // where the ball is this frame.
            ball_sphere.Center = m_soccer_ball.Position;

            ContainmentType ball_goal_containment;
            m_goal_box.Contains(
                ref ball_sphere,
                out ball_goal_containment);

            // Only full containment counts; a ball that merely overlaps the box edge, such as one
            // still crossing the line, is not yet a goal.
            if (ball_goal_containment == ContainmentType.Contains)
            {
                m_scored = true;
                m_missed = false;
                BallChecked(true);
            }
            else
            {
                PlaneIntersectionType intersect_type;
                m_out_of_bound_plane.Intersects(
                    ref ball_sphere,
                    out intersect_type);

                // With locator 2 on the +X side of locator 1, as the crossbar placement in
                // CreatePhysics implies, the plane normal from the cross product of its two edges
                // points along -Z, so Front means the whole ball is more than 2.7 units behind the
                // goal line, beyond the 1.7-deep net. An inactive ball counts as a miss wherever
                // it is.
                if ((m_soccer_ball.IsActive && intersect_type == PlaneIntersectionType.Front) 
                    || !m_soccer_ball.IsActive)
                {
                    m_scored = false;
                    m_missed = true;
                    BallChecked(false);
                }
            }
        }

        /// <summary>
        /// The base behaviour moves to the result state whatever the outcome; leaving the shoot
        /// state is what stops CheckBallInGoal from running again for this kick. Overrides receive
        /// true for a goal and false for a miss.
        /// </summary>
        protected virtual void BallChecked(bool a_goal)
        {
            m_FSM.GoToState(m_display_result_state);
        }

        #endregion

        #region Init Methods

        /// <summary>
        /// Registers every pair among the ground plane, three posts, four nets and keeper box as
        /// non-colliding, each pair once from the entity listed earlier: 8 + 7 + … + 1 = 36 calls.
        /// The ball is left out, so it still collides with all of them.
        /// </summary>
        private void CreateCollisionExclusionList
            (EvJPhysicEntity left_goal_post,
             EvJPhysicEntity right_goal_post,
             EvJPhysicEntity horizontal_goal_post,
             EvJPhysicEntity left_net,
             EvJPhysicEntity right_net,
             EvJPhysicEntity back_net,
             EvJPhysicEntity top_net,
             EvJPhysicEntity goal)
        {
            m_plane_object.AddNonCollidableEntity(left_goal_post);
            m_plane_object.AddNonCollidableEntity(right_goal_post);
            m_plane_object.AddNonCollidableEntity(horizontal_goal_post);
            m_plane_object.AddNonCollidableEntity(left_net);
            m_plane_object.AddNonCollidableEntity(right_net);
            m_plane_object.AddNonCollidableEntity(back_net);
            m_plane_object.AddNonCollidableEntity(top_net);
            m_plane_object.AddNonCollidableEntity(goal);

            left_goal_post.AddNonCollidableEntity(right_goal_post);
            left_goal_post.AddNonCollidableEntity(horizontal_goal_post);
            left_goal_post.AddNonCollidableEntity(left_net);
            left_goal_post.AddNonCollidableEntity(right_net);
            left_goal_post.AddNonCollidableEntity(back_net);
            left_goal_post.AddNonCollidableEntity(top_net);
            left_goal_post.AddNonCollidableEntity(goal);

            right_goal_post.AddNonCollidableEntity(horizontal_goal_post);
            right_goal_post.AddNonCollidableEntity(left_net);
            right_goal_post.AddNonCollidableEntity(right_net);
            right_goal_post.AddNonCollidableEntity(back_net);
            right_goal_post.AddNonCollidableEntity(top_net);
            right_goal_post.AddNonCollidableEntity(goal);

            horizontal_goal_post.AddNonCollidableEntity(left_net);
            horizontal_goal_post.AddNonCollidableEntity(right_net);
            horizontal_goal_post.AddNonCollidableEntity(back_net);
            horizontal_goal_post.AddNonCollidableEntity(top_net);
            horizontal_goal_post.AddNonCollidableEntity(goal);

            left_net.AddNonCollidableEntity(right_net);
            left_net.AddNonCollidableEntity(back_net);
            left_net.AddNonCollidableEntity(top_net);
            left_net.AddNonCollidableEntity(goal);

            right_net.AddNonCollidableEntity(back_net);
            right_net.AddNonCollidableEntity(top_net);
            right_net.AddNonCollidableEntity(goal);

            back_net.AddNonCollidableEntity(top_net);
            back_net.AddNonCollidableEntity(goal);

            top_net.AddNonCollidableEntity(goal);
        }

        /// <summary>
        /// Example with locator 1 at the origin and locator 2 at (7.5, 0, 0): the goal box spans
        /// (0, -1, -1.7) to (7.5, 2.44, 0), reaching one unit below ground so a ball resting on the
        /// ground can still be fully inside, and the plane passes through z = -2.7. BoundingBox
        /// takes min and max corners, so locator 1 must not exceed locator 2 on X.
        /// </summary>
        private void CreateLogicalGameObjects()
        {
            //Create Logical Objects for checking purpase
            m_goal_box = new BoundingBox(
                m_engine.GetLocator(1).Position - PenaltyKickGame.SIDE_NET_DEPTH * Vector3.UnitZ
                    - Vector3.UnitY,
                m_engine.GetLocator(2).Position + PenaltyKickGame.GOAL_POST_LENGTH * Vector3.UnitY);

            m_out_of_bound_plane = new Plane(
                m_engine.GetLocator(1).Position - 2.7f * Vector3.UnitZ,
                m_engine.GetLocator(1).Position + PenaltyKickGame.GOAL_POST_LENGTH * Vector3.UnitY - 2.7f * Vector3.UnitZ,
                m_engine.GetLocator(2).Position - 2.7f * Vector3.UnitZ);
        }

        /// <summary>
        /// Builds all physical bodies from locators 1 and 2 (the post bases), wires the post and
        /// keeper sound callbacks, and finally creates the shooter and keeper objects, which
        /// therefore exist only after LoadContent.
        /// </summary>
        private void CreatePhysics()
        {
            //Create Physic engine
            m_soccer_ball = m_engine.CreatePhysicEntity
                (SOCCER_BALL_NAME,
                 m_content_manager,
                 false,
                 new Calvovio.EvPhysics.EvJPhysics.EvJSphereObject(BALL_RADIUS));

            m_plane_object = m_engine.CreatePhysicEntity
                (String.Empty,
                 m_content_manager,
                 false,
                 new Calvovio.EvPhysics.EvJPhysics.EvJPlaneObject());

            //LeftPost
            EvJPhysicEntity left_goal_post = m_engine.CreatePhysicEntity
                (String.Empty,
                 m_content_manager,
                 false,
                 new Calvovio.EvPhysics.EvJPhysics.EvJCylinderObject
                         (GOAL_POST_RADIUS,
                          GOAL_POST_LENGTH,
                          m_engine.GetLocator(1).Position + (GOAL_POST_LENGTH / 2.0f) * Vector3.UnitY));

            // Immovable, so a ball hitting the post cannot push it; the callback plays the post
            // sound.
            left_goal_post.Immovable = true;
            left_goal_post.AddCollisionCB(HitPostCB);

            //RightPost
            EvJPhysicEntity right_goal_post = m_engine.CreatePhysicEntity
                (String.Empty,
                 m_content_manager,
                 false,
                 new Calvovio.EvPhysics.EvJPhysics.EvJCylinderObject
                         (GOAL_POST_RADIUS,
                          GOAL_POST_LENGTH,
                          m_engine.GetLocator(2).Position + (GOAL_POST_LENGTH / 2.0f) * Vector3.UnitY));

            right_goal_post.Immovable = true;
            right_goal_post.AddCollisionCB(HitPostCB);

            //Transversal
            EvJPhysicEntity horizontal_goal_post = m_engine.CreatePhysicEntity
                (String.Empty,
                 m_content_manager,
                 false,
                 new Calvovio.EvPhysics.EvJPhysics.EvJCylinderObject
                         (GOAL_POST_RADIUS,
                          TRANSVERSAL_LENGTH,
                          m_engine.GetLocator(1).Position
                               + (GOAL_POST_LENGTH - GOAL_POST_RADIUS / 2.0f) * Vector3.UnitY
                               + (TRANSVERSAL_LENGTH / 2.0f + GOAL_POST_RADIUS / 2.0f) * Vector3.UnitX));

            // The centre computed above is locator 1 + (3.8, 2.39, 0): half the crossbar length
            // plus half a post radius along X, and the post length minus half a radius in height.
            // A pitch of π/2 turns the cylinder away from the upright pose the posts keep.
            horizontal_goal_post.Pitch = MathHelper.PiOver2;
            horizontal_goal_post.Immovable = true;
            horizontal_goal_post.AddCollisionCB(HitPostCB);

            //left net
            Vector3 net_position = m_engine.GetLocator(1).Position
                                        - PenaltyKickGame.SIDE_NET_LENGTHS.Z * Vector3.UnitZ;

            // Trace for the left net: locator 1 - 1.7 Z, plus half the box (0.05, 1.22, 0.85),
            // minus 0.05 on X and Z, gives locator 1 + (0, 1.22, -0.9), centring the 0.1-thick net
            // on the post line and spanning depth -1.75 to -0.05.
            net_position += PenaltyKickGame.SIDE_NET_LENGTHS / 2.0f;
            net_position -= (GOAL_POST_RADIUS / 2.0f) * Vector3.UnitX;
            net_position -= (GOAL_POST_RADIUS / 2.0f) * Vector3.UnitZ;
            EvJPhysicEntity left_net = m_engine.CreatePhysicEntity
                (String.Empty,
                 m_content_manager,
                 false,
                 new Calvovio.EvPhysics.EvJPhysics.EvJBoxObject(SIDE_NET_LENGTHS, Matrix.Identity, net_position));

            left_net.Immovable = true;

            //right net
            net_position = m_engine.GetLocator(2).Position
                                        - PenaltyKickGame.SIDE_NET_LENGTHS.Z * Vector3.UnitZ;

            // Same offsets as the left net, applied from locator 2.
            net_position += PenaltyKickGame.SIDE_NET_LENGTHS / 2.0f;
            net_position -= (GOAL_POST_RADIUS / 2.0f) * Vector3.UnitX;
            net_position -= (GOAL_POST_RADIUS / 2.0f) * Vector3.UnitZ;
            EvJPhysicEntity right_net = m_engine.CreatePhysicEntity
                (String.Empty,
                 m_content_manager,
                 false,
                 new Calvovio.EvPhysics.EvJPhysics.EvJBoxObject(SIDE_NET_LENGTHS, Matrix.Identity, net_position));

            right_net.Immovable = true;

            //back net
            net_position = m_engine.GetLocator(1).Position
                                    - PenaltyKickGame.SIDE_NET_LENGTHS.Z * Vector3.UnitZ;

            // Centre is locator 1 + (3.75, 1.22, -1.65), so the thin back wall spans depth -1.7 to
            // -1.6 and runs 7.5 along X from the left post.
            net_position += PenaltyKickGame.BACK_NET_LENGTHS / 2.0f;
            EvJPhysicEntity back_net = m_engine.CreatePhysicEntity
                (String.Empty,
                 m_content_manager,
                 false,
                 new Calvovio.EvPhysics.EvJPhysics.EvJBoxObject(BACK_NET_LENGTHS, Matrix.Identity, net_position));

            back_net.Immovable = true;

            //top net
            net_position = m_engine.GetLocator(1).Position - (PenaltyKickGame.SIDE_NET_DEPTH / 2.0f) * Vector3.UnitZ
                            + (GOAL_POST_LENGTH - GOAL_POST_RADIUS / 2.0f) * Vector3.UnitY
                            + (TRANSVERSAL_LENGTH / 2.0f + GOAL_POST_RADIUS / 2.0f) * Vector3.UnitX;

            // The centre ends at locator 1 + (3.8, 2.39, -0.9): the crossbar's X and height, and
            // the side nets' depth centre.
            net_position -= (GOAL_POST_RADIUS / 2.0f) * Vector3.UnitZ;
            EvJPhysicEntity top_net = m_engine.CreatePhysicEntity
                (String.Empty,
                 m_content_manager,
                 false,
                 new Calvovio.EvPhysics.EvJPhysics.EvJBoxObject(TOP_NET_LENGTHS, Matrix.Identity, net_position));

            top_net.Immovable = true;
            
            // Keeper collision box, made without content and at the origin; GoalKeeper receives it
            // below, and HitKeeperCB plays the catch sound on its contacts.
            EvJPhysicEntity goal = m_engine.CreatePhysicEntity
                (String.Empty,
                 null,
                 false,
                 new Calvovio.EvPhysics.EvJPhysics.EvJBoxObject
                    (AVATAR_BOX_SIDE_LENGTHS,
                     Matrix.Identity,
                     Vector3.Zero));

            // Raised by half its 1.5 height plus 0.1, i.e. 0.85, so the box's base sits 0.1 above
            // its local origin.
            goal.ApplyLocalTranslation((AVATAR_BOX_SIDE_LENGTHS.Y / 2.0f + 0.1f) * Vector3.UnitY);
            goal.AddCollisionCB(HitKeeperCB);

            // Runs once all nine static goal and keeper bodies exist, so they ignore one another
            // while the ball still hits them.
            CreateCollisionExclusionList(
                left_goal_post,
                right_goal_post,
                horizontal_goal_post,
                left_net,
                right_net,
                back_net,
                top_net,
                goal);

            //Create our two player
            m_penalty_shooter = new PenaltyShooter(m_engine, this);
            m_goal_keeper = new GoalKeeper(m_engine, this, goal);
        }

        [System.Diagnostics.Conditional("DEBUG")]
        private void DebugDisplayLogicalBallAndGoal()
        {
        }

        /// <summary>
        /// Compiled only in DEBUG builds, with calls to it removed otherwise; pressing Y on the
        /// default pad puts players and ball back at their start positions.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void DebugResetBall()
        {
            if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).YJustPressed)
            {
                //Reset ball
                SetPlayersStartPosition();
            }
        }

        private void DisplayMissedGoal()
        {
        }

        /// <summary>
        /// Draws the continue prompt in two calls at the same point: plain text, then the A button
        /// resource followed by " to continue". The result state shows it only after three seconds;
        /// the podium draws it from its first frame.
        /// </summary>
        protected void DisplayPressAToContinue()
        {
            String message = "press ";
            m_engine.FontManager.DrawString(ref message, PRESS_A_POS, Color.White, EvFontManager.EvFontAlignment.Left, 0, 1.0f);
            message = " to continue";
            m_engine.FontManager.DrawString(m_engine.GlobalResourceManager.AButton, 1.0f, ref message, PRESS_A_BUTTON_POS, Color.White, 0, 1.0f, true);
        }

        /// <summary>
        /// Draws the goal banner at its native size, fading in while m_time_fade_effect is
        /// positive.
        /// </summary>
        private void DisplayGoalScored()
        {
            Color tmp_color = Color.White;

            if (m_time_fade_effect >= 0.0f)
            {
                // m_time_fade_effect falls from 1.0 to 0 over the first second, so alpha rises
                // from 0 to 255: with 0.5 s left it is (1 - 0.5) × 255 = 127.5, truncated to 127.
                // Once the timer goes negative this branch is skipped and the banner stays fully
                // opaque white.
                tmp_color.A = (byte)((1 - m_time_fade_effect) * 255);
            }

            Rectangle tmp_rect = new Rectangle(
                                    DISPLAY_GOAL_POS.X,
                                    DISPLAY_GOAL_POS.Y,
                                    m_goal_texture.XnaTexture.Width,
                                    m_goal_texture.XnaTexture.Height);

            m_goal_texture.RenderOnScreen(tmp_rect, tmp_color, SpriteBlendMode.AlphaBlend);
        }

        /// <summary>
        /// Runs once per kick after CheckBallInGoal settles it. Credits the current shooter on a
        /// goal, stops the ball trail, records the outcome in the regulation or sudden-death icons,
        /// and plays victory or defeat animations, with a cheer only on a goal.
        /// </summary>
        protected virtual void DisplayResultStateBegin()
        {
            m_time_fade_effect = FADE_DURATION_BETWEEN_SHOOTER_CHANGE;
            m_goal_scored_time_displayed = 0.0f;
            
            if (m_scored)
            {
                m_scores[m_current_shooter_index]++;
            }

            m_particles_emitter.Stop();

            // Kicks 1–10 give indices 0–9 in m_shots_state; from kick 11 the index reaches 10 and
            // the extra slots are used, kick 11 going to slot 0 and kick 12 to slot 1.
            if (m_shots_count - 1 < MAX_PENALTY_SHOTS_COUNT)
            {
                if (m_scored)
                {
                    m_shots_state[(m_shots_count - 1)] = PenaltyShotState.SCORED;
                    m_penalty_shooter.PlayVictoryAnimation();
                    m_goal_keeper.PlayDefeatedAnimation();
                    m_engine.SoundManager.Play2DCue("crowd_cheer");

                }
                else
                {
                    m_shots_state[(m_shots_count - 1)] = PenaltyShotState.MISSED;
                    m_penalty_shooter.PlayDefeatedAnimation();
                    m_goal_keeper.PlayVictoryAnimation();
                }
            }
            else
            {
                if (m_scored)
                {
                    m_extra_shots_state[(m_shots_count - 1) % 2] = PenaltyShotState.SCORED;
                    m_penalty_shooter.PlayVictoryAnimation();
                    m_goal_keeper.PlayDefeatedAnimation();
                    m_engine.SoundManager.Play2DCue("crowd_cheer");
                }
                else
                {
                    m_extra_shots_state[(m_shots_count - 1) % 2] = PenaltyShotState.MISSED;
                    m_penalty_shooter.PlayDefeatedAnimation();
                    m_goal_keeper.PlayVictoryAnimation();
                }
            }
        }

        /// <summary>
        /// Redraws the banner every frame from the timers; after three seconds it shows the prompt,
        /// and any top button advances through SetNextState.
        /// </summary>
        protected virtual void DisplayResultStateUpdate(GameTime a_game_time)
        {
            m_time_fade_effect -= (float)a_game_time.ElapsedGameTime.TotalSeconds;
            m_goal_scored_time_displayed += (float)a_game_time.ElapsedGameTime.TotalSeconds;

            //Display Goal!
            if (m_scored)
            {
                DisplayGoalScored();
            }
            //Display Missgoal
            else if(m_missed)
            {
                DisplayMissedGoal();
            }

            //Display Press A to continue
            if (m_goal_scored_time_displayed > MIN_TIME_GOAL_DISPLAYED_BEFORE_DISPLAY_PUSH_A)
            {
                //Display Press A To Continue
                DisplayPressAToContinue();

                //Check if one present Button A/Start
                if (EvGamePadsManager.AnyOnePressAnyTopButtons())
                {
                    SetNextState();
                }
            }
        }

        /// <summary>
        /// Ends the match only when at least ten kicks are done, both players have kicked equally
        /// often (even count) and the scores differ. After 10 kicks at 3–2 it goes to the podium;
        /// at 3–3 play continues, kick 11 never ends it, and kick 12 at 4–3 does. A lead that
        /// cannot be caught, such as 3–0 after six kicks, still plays on.
        /// </summary>
        protected virtual void SetNextState()
        {
            if (m_shots_count >= MAX_PENALTY_SHOTS_COUNT && m_shots_count % 2 == 0 && m_scores[0] != m_scores[1])
            {
                // The podium starts behind a one-second fade; the shoot state starts its own fade
                // in ShootStateBegin.
                m_engine.ScreenManager.StartFadeTransitionScreen(1.0f);
                m_FSM.GoToState(m_podium_state);
            }
            else
            {
                m_FSM.GoToState(m_shoot_state);
            }
        }

        /// <summary>
        /// Hands the next kick to the other player by toggling between 0 and 1.
        /// </summary>
        protected virtual void DisplayResultStateEnd()
        {
            //Switch next shooter index on
            m_current_shooter_index++;

            if (m_current_shooter_index > 1)
            {
                m_current_shooter_index = 0;
            }

            // After kicks 12, 14, … a sudden-death pair is complete, so both extra icons return to
            // neutral for the next pair.
            if (m_shots_count - 1 >= MAX_PENALTY_SHOTS_COUNT && m_shots_count % 2 == 0)
            {
                m_extra_shots_state[0] = PenaltyShotState.NEUTRAL;
                m_extra_shots_state[1] = PenaltyShotState.NEUTRAL;
            }
        }


        /// <summary>
        /// Poses the players, plays the winner's anthem and restarts the display timer that gates
        /// leaving the podium.
        /// </summary>
        protected virtual void PodiumStateBegin()
        {
            SetPodiumPosition();
            
            PlayNationalAnthem();

            m_goal_scored_time_displayed = 0.0f;
        }

        /// <summary>
        /// The podium is reached only after an even kick count, and even-numbered kicks are taken
        /// by player 1, so m_penalty_shooter still carries player 1 and m_goal_keeper player 0.
        /// Hence the shooter celebrates when player 1 leads; ties never reach here, so the else
        /// branch is a player 0 win.
        /// </summary>
        protected virtual void SetPodiumPosition()
        {
            // Both players stand one unit either side of locator 0 along X.
            m_penalty_shooter.Position =
                m_engine.GetLocator(0).Position - Vector3.UnitX * 1.0f;
            m_goal_keeper.Position =
                m_engine.GetLocator(0).Position + Vector3.UnitX * 1.0f;

            m_penalty_shooter.Avatar.Yaw = 180.0f;
            m_goal_keeper.Avatar.Yaw = 180.0f;

            //VictoryAnimation
            if (m_scores[0] < m_scores[1])
            {
                m_penalty_shooter.PlayVictoryAnimation();
                m_goal_keeper.PlayDefeatedAnimation();
            }
            else
            {
                m_penalty_shooter.PlayDefeatedAnimation();
                m_goal_keeper.PlayVictoryAnimation();
            }
        }

        /// <summary>
        /// Draws the final score each frame; after three seconds any top button stops the music,
        /// fades out and loads the main menu through the loading screen.
        /// </summary>
        protected virtual void PodiumStateUpdate(GameTime a_game_time)
        {
            m_goal_scored_time_displayed += (float)a_game_time.ElapsedGameTime.TotalSeconds;
            DisplayPodiumScore();

            //If anyone presses A get back to the main menu
            if (m_goal_scored_time_displayed > MIN_TIME_GOAL_DISPLAYED_BEFORE_DISPLAY_PUSH_A &&
                EvGamePadsManager.AnyOnePressAnyTopButtons())
            {
                m_engine.SoundManager.StopGameMusic();
                m_engine.ScreenManager.StartFadeTransitionScreen(1.0f);
                EvLoadingScreen.Load(m_engine, m_engine.ScreenManager, true, null, new MainMenuScreen(string.Empty, m_engine));
            }
        }

        /// <summary>
        /// The winner is player 1 only when strictly ahead, otherwise player 0; the score is always
        /// printed in player order, e.g. "Name won! 4 : 3".
        /// </summary>
        protected virtual void DisplayPodiumScore()
        {
            int player_id = 0;

            if (m_scores[1] > m_scores[0])
            {
                player_id = 1;
            }

            String message = String.Format(
                "{0} won! {1} : {2}",
                m_game_screen.PlayerConfigArray[player_id].NickName,
                m_scores[0].ToString(),
                m_scores[1].ToString());

            m_engine.FontManager.DrawString(ref message, END_OF_GAME_POS, Color.Goldenrod, EvFontManager.EvFontAlignment.Center, 0, 1.0f);

            DisplayPressAToContinue();
        }

        protected virtual void PodiumStateEnd()
        {
        }

        /// <summary>
        /// Called every Update, including while paused. Each row shows five icons: the loop visits
        /// kicks 0, 2, 4, 6, 8, with player 0 reading those indices and player 1 the following odd
        /// ones.
        /// </summary>
        protected virtual void DisplayScore()
        {
            //FIRST PLAYER
            //NAME
            String player_name = m_game_screen.PlayerConfigArray[0].NickName;
            m_engine.FontManager.DrawString(ref player_name, SCORE_POSITION[0], 0, 0.5f);

            //ICONS
            //Pre-compute local Rectangle boundary for faster drawing
            Vector2 temp_icon_pos = SCORE_ICON_POSITION[0];
            for (int i = 0; i < MAX_PENALTY_SHOTS_COUNT; i += 2)
            {
                // Icons are drawn at half texture size; the X offset is i × width / 4 and i grows
                // by 2, so each icon sits half a width after the previous. With a 64-pixel
                // texture, icons 32 wide sit at X 100, 132, 164, 196, 228.
                Rectangle temp_rect = new Rectangle(
                        (int)(temp_icon_pos.X + i * m_penalty_left.XnaTexture.Width / 4),
                        (int)temp_icon_pos.Y,
                        m_penalty_left.XnaTexture.Width / 2,
                        m_penalty_left.XnaTexture.Height / 2);

                //Display Called Method
                switch (m_shots_state[i])
                {
                    case PenaltyShotState.NEUTRAL:
                        {
                            m_penalty_left.RenderOnScreen(temp_rect, Color.White, SpriteBlendMode.None);
                            break;
                        }
                    case PenaltyShotState.MISSED:
                        {
                            m_penalty_missed.RenderOnScreen(temp_rect, Color.White, SpriteBlendMode.None);
                            break;
                        }
                    case PenaltyShotState.SCORED:
                        {
                            m_penalty_scored.RenderOnScreen(temp_rect, Color.White, SpriteBlendMode.None);
                            break;
                        }
                }
            }

            //SECOND PLAYER
            //NAME
            player_name = m_game_screen.PlayerConfigArray[1].NickName;
            m_engine.FontManager.DrawString(ref player_name, SCORE_POSITION[1], 0, 0.5f);

            //ICONS
            //Pre-compute local Rectangle boundary for faster drawing
            temp_icon_pos = SCORE_ICON_POSITION[1];
            for (int i = 0; i < MAX_PENALTY_SHOTS_COUNT; i += 2)
            {
                // Same layout as player 0's row, on the second row at SCORE_ICON_POSITION[1].
                Rectangle temp_rect = new Rectangle(
                        (int)(temp_icon_pos.X + i * m_penalty_left.XnaTexture.Width / 4),
                        (int)temp_icon_pos.Y,
                        m_penalty_left.XnaTexture.Width / 2,
                        m_penalty_left.XnaTexture.Height / 2);

                //Display Called Method
                switch (m_shots_state[i + 1])
                {
                    case PenaltyShotState.NEUTRAL:
                        {
                            m_penalty_left.RenderOnScreen(temp_rect, Color.White, SpriteBlendMode.None);
                            break;
                        }
                    case PenaltyShotState.MISSED:
                        {
                            m_penalty_missed.RenderOnScreen(temp_rect, Color.White, SpriteBlendMode.None);
                            break;
                        }
                    case PenaltyShotState.SCORED:
                        {
                            m_penalty_scored.RenderOnScreen(temp_rect, Color.White, SpriteBlendMode.None);
                            break;
                        }
                }
            }

            //EXTRA SHOOTER
            temp_icon_pos = SCORE_ICON_POSITION[0];
            // Appears from the moment kick 11 is taken, since m_shots_count rises at the kick; it
            // sits at offset i = 10, right after the five regulation icons, i.e. X 260 with a
            // 64-pixel texture.
            if (m_shots_count - 1 >= MAX_PENALTY_SHOTS_COUNT)
            {
                Rectangle temp_rect = new Rectangle(
                        (int)(temp_icon_pos.X + MAX_PENALTY_SHOTS_COUNT * m_penalty_left.XnaTexture.Width / 4),
                        (int)temp_icon_pos.Y,
                        m_penalty_left.XnaTexture.Width / 2,
                        m_penalty_left.XnaTexture.Height / 2);

                //Display Called Method
                switch (m_extra_shots_state[0])
                {
                    case PenaltyShotState.NEUTRAL:
                        {
                            m_penalty_left.RenderOnScreen(temp_rect, Color.White, SpriteBlendMode.None);
                            break;
                        }
                    case PenaltyShotState.MISSED:
                        {
                            m_penalty_missed.RenderOnScreen(temp_rect, Color.White, SpriteBlendMode.None);
                            break;
                        }
                    case PenaltyShotState.SCORED:
                        {
                            m_penalty_scored.RenderOnScreen(temp_rect, Color.White, SpriteBlendMode.None);
                            break;
                        }
                }
            }

            //EXTRA SHOOTER
            temp_icon_pos = SCORE_ICON_POSITION[1];
            // Player 1's sudden-death icon, at the same X on the second row.
            if (m_shots_count - 1 >= MAX_PENALTY_SHOTS_COUNT)
            {
                Rectangle temp_rect = new Rectangle(
                        (int)(temp_icon_pos.X + MAX_PENALTY_SHOTS_COUNT * m_penalty_left.XnaTexture.Width / 4),
                        (int)temp_icon_pos.Y,
                        m_penalty_left.XnaTexture.Width / 2,
                        m_penalty_left.XnaTexture.Height / 2);

                //Display Called Method
                switch (m_extra_shots_state[1])
                {
                    case PenaltyShotState.NEUTRAL:
                        {
                            m_penalty_left.RenderOnScreen(temp_rect, Color.White, SpriteBlendMode.None);
                            break;
                        }
                    case PenaltyShotState.MISSED:
                        {
                            m_penalty_missed.RenderOnScreen(temp_rect, Color.White, SpriteBlendMode.None);
                            break;
                        }
                    case PenaltyShotState.SCORED:
                        {
                            m_penalty_scored.RenderOnScreen(temp_rect, Color.White, SpriteBlendMode.None);
                            break;
                        }
                }
            }
        }


        #endregion

        #region DrawableObject methods

        /// <summary>
        /// Order: world, HUD textures and particle system, every kick animation, then physics and
        /// the logical goal. The shooter and keeper objects are created inside CreatePhysics, so
        /// the states that use them need this to have run.
        /// </summary>
        protected override void LoadContent()
        {
            //Load textures
            m_engine.LoadWorld();
            m_goal_texture.Load(m_content_manager);
            m_penalty_left.Load(m_content_manager);
            m_penalty_missed.Load(m_content_manager);
            m_penalty_scored.Load(m_content_manager);
            m_particles_system.Initialize();

            //Needed animations
            for (int i = 0; i < GameScreen.GameScreen.PENALTY_KICK_ANIMATION_NAME.Length; i++)
            {
                m_engine.LoadAnimation(GameScreen.GameScreen.PENALTY_KICK_ANIMATION_NAME[i], m_content_manager);
            }

            CreatePhysics();
            CreateLogicalGameObjects();
            base.LoadContent();
        }

        /// <summary>
        /// The cue name is "anthem_" followed by the winner's Country as text; player 0 is chosen
        /// only when strictly ahead, and the podium is never reached on a tie.
        /// </summary>
        private void PlayNationalAnthem()
        {
            String anthem_name = "anthem_";
            anthem_name += m_scores[0] > m_scores[1] ? 
                m_game_screen.PlayerConfigArray[0].Country.ToString() 
                : m_game_screen.PlayerConfigArray[1].Country.ToString();

            m_engine.SoundManager.Play2DCue(anthem_name);
        }

        /// <summary>
        /// Switches camera manager 0 to FOCUS and clears Target, giving a fixed TargetPosition
        /// taken from the shooter's current position; ShootStateBegin calls it after
        /// SetPlayersStartPosition so that position is the start spot.
        /// </summary>
        protected void SetCameraOnShooter()
        {
            m_engine.GetCameraManager(0).SetNextCameraState(
                    EvCameraManager.CameraType.FOCUS,
                    new GameTime());

            m_engine.GetCameraManager(0).Target = null;
            m_engine.GetCameraManager(0).TargetPosition = m_penalty_shooter.Position;
            m_engine.GetCameraManager(0).TargetShift = CAMERA_SHOOTER_TARGET_SHIFT;
            m_engine.GetCameraManager(0).CameraOffset = CAMERA_SHOOTER_OFFSET;
        }

        /// <summary>
        /// Resets a turn: shooter at locator 0 with yaw 0, ball 0.5 above that point with its mass
        /// reapplied, keeper at locator 3 with that locator's yaw, each starting animation 1 or 3
        /// of PENALTY_KICK_ANIMATION_NAME; the goal flag is cleared too.
        /// </summary>
        protected void SetPlayersStartPosition()
        {
            EvLocator tmp_locator = m_engine.GetLocator(0);
            m_penalty_shooter.Avatar.Yaw = 0;
            m_penalty_shooter.Position = tmp_locator.Position;
            m_penalty_shooter.Avatar.PlayAnimation(GameScreen.GameScreen.PENALTY_KICK_ANIMATION_NAME[1], true, 0.1f);

            //Replace Ball
            m_soccer_ball.Position = tmp_locator.Position + Vector3.UnitY * 0.5f;
            m_soccer_ball.Mass = SOCCER_BALL_MASS;

            tmp_locator = m_engine.GetLocator(3);
            m_goal_keeper.Avatar.Yaw = tmp_locator.Yaw;
            m_goal_keeper.Position = tmp_locator.Position;
            m_goal_keeper.Avatar.PlayAnimation(GameScreen.GameScreen.PENALTY_KICK_ANIMATION_NAME[3], true, 0.1f);

            m_scored = false;
        }

        /// <summary>
        /// Resets the engine's game world and animation dictionary and disposes the particle
        /// system, undoing what LoadContent set up.
        /// </summary>
        protected override void UnloadContent()
        {
            m_engine.ResetGameWorld();
            m_engine.ClearAnimationsDictionary();
            m_particles_system.Dispose();
            base.UnloadContent();
        }

        #endregion

        #region Draw and Update methods

        /// <summary>
        /// A Start press on the default pad while running pauses the world, pushes a PauseScreen
        /// and returns before the HUD is drawn that frame. While paused the state machine is
        /// skipped but the score HUD and ball trail still update.
        /// </summary>
        public override void Update(GameTime a_game_time)
        {
            if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StartJustPressed && m_engine.PauseWorld == false)
            {
                m_engine.PauseWorld = true;
                m_game_screen.ScreenManager.AddScreen(new PauseScreen(m_engine));
                return;
            }
            else 
            {
                if (!m_engine.PauseWorld)
                {
                    m_FSM.Update(a_game_time);
                }
            }

            DisplayScore();
            m_particles_emitter.Update(a_game_time, m_soccer_ball.Position);
        }

        #endregion

        #region IEvFSMObject Members
        
        /// <summary>
        /// Assigns roles: the current shooter index kicks and the other index (0 ↔ 1) keeps goal.
        /// Positions and camera are reset behind a one-second fade, then the turn flags are cleared
        /// so a new kick is accepted.
        /// </summary>
        protected virtual void ShootStateBegin()
        {
            //Set player
            m_penalty_shooter.SetPlayer(
                m_current_shooter_index,
                m_game_screen.PlayerConfigArray[m_current_shooter_index].Avatar,
                m_game_screen.PlayerConfigArray[m_current_shooter_index].IsHuman);

            m_goal_keeper.SetPlayer(
                (m_current_shooter_index == 0? 1 : 0),
                m_game_screen.PlayerConfigArray[m_current_shooter_index == 0? 1 : 0].Avatar,
                m_game_screen.PlayerConfigArray[m_current_shooter_index == 0? 1 : 0].IsHuman);
            
            m_engine.ScreenManager.StartFadeTransitionScreen(1.0f);
            SetPlayersStartPosition();
            SetCameraOnShooter();

            //Variables
            m_missed = false;
            m_scored = false;
            m_ball_shooted = false;
        }

        /// <summary>
        /// Players update every frame; the goal check runs only once a kick has been taken.
        /// </summary>
        protected virtual void ShootStateUpdate(GameTime a_game_time)
        {
            //Avatar update
            m_penalty_shooter.Update(a_game_time);
            m_goal_keeper.Update(a_game_time);

            //if ball is Shoot in update then check goal
            if (m_ball_shooted)
            {
                CheckBallInGoal();
            }
        }

        protected virtual void ShootStateEnd()
        {
        }

        /// <summary>
        /// Entry point of the state machine: play begins in the shoot state, and since the shooter
        /// index starts at 0, player 0 kicks first.
        /// </summary>
        public virtual void StateInitial(GameTime a_GameTime)
        {
            m_FSM.GoToState(m_shoot_state);
        }

        #endregion

        #region Collision

        /// <summary>
        /// Accepts one kick per turn; later calls are ignored until ShootStateBegin clears
        /// m_ball_shooted. Starts the ball trail, plays the kick sound, sets the ball's velocity
        /// and counts the kick. A computer keeper reacts at once with a random direction in [-1, 1]
        /// on each axis, choosing LongJump or Jump by whether EvRandom.GetRandomByte(0, 2) returns
        /// 0; the direction does not depend on shoot_speed.
        /// </summary>
        internal void ShootInBall(Vector3 shoot_speed)
        {
            if (!m_ball_shooted)
            {
                m_particles_emitter.Start(m_soccer_ball.Position, new GameTime());
                m_engine.SoundManager.Play2DCue("soccer_ball_hit");

                m_soccer_ball.Velocity = shoot_speed;
                m_ball_shooted = true;
                m_shots_count++;

                if (!m_goal_keeper.IsHuman)
                {
                    float normalized_realite_x = EvRandom.GetRandomFloat(-1, 1);
                    float normalized_realite_y = EvRandom.GetRandomFloat(-1, 1);

                    if (EvRandom.GetRandomByte(0, 2) == 0)
                    {
                        m_goal_keeper.LongJump(normalized_realite_x, normalized_realite_y);
                    }
                    else
                    {
                        m_goal_keeper.Jump(normalized_realite_x, normalized_realite_y);
                    }
                }
            }
        }

        /// <summary>
        /// Plays the post sound for any contact the posts report, whatever the other skin is, and
        /// returns true.
        /// </summary>
        public bool HitPostCB(CollisionSkin skin0, CollisionSkin skin1)
        {
            m_engine.SoundManager.Play2DCue("soccer_ball_post");
            return true;
        }

        /// <summary>
        /// Plays the catch sound for any contact reported by the keeper box, and returns true.
        /// </summary>
        public bool HitKeeperCB(CollisionSkin skin0, CollisionSkin skin1)
        {
            m_engine.SoundManager.Play2DCue("soccer_ball_catch");
            return true;
        }

        #endregion
    }
}
