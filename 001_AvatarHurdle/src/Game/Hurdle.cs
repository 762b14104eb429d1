/*
 * Models one hurdle: a mesh, a collision box placed in the world, and a three-step state that
 * moves from standing through falling to down. The event places the hurdle through TransformBox,
 * DefaultPos and ParametricPos, then asks Collide each frame and calls Fall on contact. Fall
 * starts a short quaternion animation on the caller's clock that tips the model over about
 * DefaultPos, and marks the hurdle down when the animation completes. A DEBUG-only harness shows a
 * single hurdle and lets the box be moved and resized with a gamepad.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using ZoomEngine.Animation;
using Calvovio;
using Calvovio.EvGraphics;
using Calvovio.EvInput;
using Calvovio.EvHelpers;
using Calvovio.EvCameras;
using Calvovio.EvUnitTest;
using Calvovio.EvDebug;
using EvSharedStruct;

namespace AvatarHurdle.Game
{
    class Hurdle
    {
        #region internal types
        /// <summary>
        /// Only Fall and its completion handler move a hurdle forward, UP to FALLING to DOWN; the
        /// event's placement code puts it back to UP.
        /// </summary>
        public enum HurdleState
        {
            HURDLE_STATE_UP = 0,
            HURDLE_STATE_FALLING,
            HURDLE_STATE_DOWN
        }
        #endregion //internal types

        #region members
        /// <summary>
        /// Animation length handed to the clock; the hurdle tips over almost instantly.
        /// </summary>
        private const float HURDLE_FALL_DURATION = 0.032f;
        private const float FALLEN_HURDLE_PITCH = 90f; //degree
        EvModel m_model;
        /// <summary>
        /// Public so the event can check for a standing hurdle before penalising and can reset it
        /// on placement.
        /// </summary>
        public HurdleState m_current_state;
        public Vector3 DefaultPos = Vector3.Zero;
        public float ParametricPos = 0;
        #endregion

        #region properties
        public EvModel Model
        {
            get { return m_model; }
        }
        #endregion

        #region static members
        /// <summary>
        /// Local-space box: 0.80 wide, 0.08 tall and 0.074 deep, centred 0.63 above the model
        /// origin, which covers the top bar.
        /// </summary>
        public static readonly Vector3 HURDLE_BOX_CENTER = new Vector3(0f, 0.63f, 0.165f);
        public static readonly Vector3 HURDLE_HALF_EXTENT = new Vector3(0.40f, 0.04f, 0.037f);
        public static readonly string HURDLE_FILE_NAME = "Stadium/hurdle";
        #endregion

        #region OBB
        // bounding box of the hurdle
        EvOBB m_bounding_box = new EvOBB(HURDLE_BOX_CENTER, HURDLE_HALF_EXTENT, Quaternion.Identity);
        #endregion

        #region public methods
        public Hurdle(EvEngine a_engine, ContentManager a_content_manager)
        {
            m_model = a_engine.CreateModel(HURDLE_FILE_NAME, a_content_manager);
        }

        /// <summary>
        /// Rebuilds the box from the constant local centre and extents on every call, so calling it
        /// again on restart does not stack transforms.
        /// </summary>
        public void TransformBox(Quaternion a_rotation, Vector3 a_translation)
        {
            // copy the hurdle box and transform it.
            m_bounding_box = new EvOBB(HURDLE_BOX_CENTER, HURDLE_HALF_EXTENT, Quaternion.Identity);
            m_bounding_box = m_bounding_box.Transform(a_rotation, a_translation);
        }

        internal bool Collide(ref BoundingSphere sphere)
        {
            // Counts both overlap and full containment as a hit; only a sphere wholly outside the
            // box misses.
            return (m_bounding_box.Contains(ref sphere) != ContainmentType.Disjoint);
        }

        internal void Fall(ClockManager a_clock)
        {
            // A falling or fallen hurdle ignores further calls, so one hurdle starts only one
            // animation.
            if (m_current_state == HurdleState.HURDLE_STATE_UP)
            {
                // Target orientation is the current one combined with a 90 degree pitch, so the
                // hurdle tips over in whatever direction it was placed.
                Quaternion destination = Quaternion.CreateFromRotationMatrix(m_model.World) * Quaternion.CreateFromYawPitchRoll(0, MathHelper.ToRadians(FALLEN_HURDLE_PITCH), 0);

                QuaternionFromToAnimation animation = new QuaternionFromToAnimation(a_clock);
                animation.From = Quaternion.CreateFromRotationMatrix(m_model.World);
                animation.To = destination;
                animation.Duration = HURDLE_FALL_DURATION;
                // Each animated rotation is rebuilt with DefaultPos as translation, so the hurdle
                // pivots in place rather than drifting.
                animation.Apply = v =>
                {
                    Matrix matrix = Matrix.CreateFromQuaternion(v);
                    matrix.Translation = DefaultPos;
                    Model.World = matrix;
                };
                // Snaps to the exact target on completion and only then reports the hurdle as
                // down.
                animation.Complete += (object s, EventArgs e) => 
                { 
                    Matrix matrix = Matrix.CreateFromQuaternion(destination);
                    matrix.Translation = DefaultPos;
                    Model.World = matrix;
                    m_current_state = HurdleState.HURDLE_STATE_DOWN; 
                };
                animation.Start();

                // Set right after the animation starts, so a contact on the next frame sees
                // FALLING and gets no second penalty.
                m_current_state = HurdleState.HURDLE_STATE_FALLING;
            }
        }
        #endregion //public methods

        #region debug function
        /// <summary>
        /// The Conditional attribute strips calls to these methods from non-DEBUG builds.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        internal void DrawDebug()
        {
        }

        //Debug method for hurdle tunnering (see and test hurdle bounding box)
        [System.Diagnostics.Conditional("DEBUG")]
        static public void TestDiplayHurdleWithOOB()
        {
            EvEngine engine = null;
            Hurdle hurdle = null;

            // The delegates run in order: create the engine, load the hurdle and an orbit camera
            // on it, then update each frame; the last one is empty.
            EvTestGame.Start("Test hurdle and box"
                , delegate //init (done before Initialize()
                {
                    // define what should be initialised so the test can run
                    engine = new Calvovio.EvEngine(EvTestGame.s_test_game);
                }
                , delegate //LoadContent()
                {
                    // define what should be loaded
                    hurdle = new Hurdle(engine, engine.Game.Content);

                    EvCameraData cameradata = new EvCameraData(Vector3.UnitZ * 2, hurdle.Model.Position, 0, -5, 2.0f, true);
                    engine.GetCameraManager(0).SetNextCameraState(EvCameraManager.CameraType.CAMERA_ORBIT, new GameTime(), cameradata);
                   
                }
                , delegate(GameTime a_game_time) //update
                {
                    engine.GetCameraManager(0).CurrentPlayerIndex = EvEngine.DefaultPlayerIndex;
                    engine.GetCameraManager(0).UpdateInput = true;

                    string displaystr = string.Format(" pos {0}\n half {1}\n",
                        hurdle.m_bounding_box.Center.ToString(), hurdle.m_bounding_box.HalfExtent.ToString());
                    EvDebugText.Print(displaystr);

                    // Holding the left trigger freezes camera input and moves the box centre with
                    // the sticks, scaled by frame time so the rate is per second.
                    if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).LeftTriggerPressed)
                    {
                        engine.GetCameraManager(0).UpdateInput = false;
                        hurdle.m_bounding_box.Center += EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StickLeftX * Vector3.UnitX
                            * (float)a_game_time.ElapsedGameTime.TotalSeconds;
                        hurdle.m_bounding_box.Center += EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StickLeftY * Vector3.UnitY
                            * (float)a_game_time.ElapsedGameTime.TotalSeconds;
                        hurdle.m_bounding_box.Center += EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StickRightY * Vector3.UnitZ
                            * (float)a_game_time.ElapsedGameTime.TotalSeconds;
                    }

                    // Holding the right trigger resizes the half extents the same way, with left
                    // stick X, left stick Y and right stick Y driving X, Y and Z.
                    if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).RightTriggerPressed)
                    {
                        engine.GetCameraManager(0).UpdateInput = false;
                        hurdle.m_bounding_box.HalfExtent += EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StickLeftX * Vector3.UnitX
                            * (float)a_game_time.ElapsedGameTime.TotalSeconds;
                        hurdle.m_bounding_box.HalfExtent += EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StickLeftY * Vector3.UnitY
                            * (float)a_game_time.ElapsedGameTime.TotalSeconds;
                        hurdle.m_bounding_box.HalfExtent += EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StickRightY * Vector3.UnitZ
                            * (float)a_game_time.ElapsedGameTime.TotalSeconds;
                    }
                }
                , delegate(GameTime a_game_time)
                {
                }
                );

        }       
        #endregion //debug method
    }
}
