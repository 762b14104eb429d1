/*
 * Links the default player's gamepad to one space ship and its camera, and refreshes a HUD every
 * frame. The constructor marks the ship as the player's and registers two states with a finite
 * state machine. Each state has begin, per-frame and end callbacks. StateInitial sends the machine
 * to the Newtonian state, whose per-frame handler turns pad input into ship movement, weapon,
 * camera and look calls. All camera methods share m_camera_mode and m_zoom and act on camera
 * manager 0. Initialize must run after construction, so the camera targets the ship model and the
 * HUD is loaded.
 */
using Calvovio.EvCameras;
using Calvovio.EvFiniteStateMachine;
using Calvovio.EvGameEntity;
using Calvovio.EvInput;
using Calvovio.EvGraphics.Ev2DItems;
using Microsoft.Xna.Framework;

namespace Calvovio.EvActors
{
    public class PlayableShip : IEvFSMObject
	{
        /// <summary>
        /// The member values 0, 1 and 2 are compared against m_camera_mode through int casts, so
        /// their order sets the toggle cycle.
        /// </summary>
        enum CAMERA_POSITION
        {
            INSIDE_CAMERA,
            NEAR_CAMERA,
            FAR_CAMERA
        };

		private EvEngine					m_engine;
		private EvSpaceGameShip				m_ship;
        private SpaceGameHUD				m_HUD;
		private EvFSMTemplate<PlayableShip>	m_FSM;
		private EvStateTemplate<PlayableShip>	m_newtonianGameplayState;
		private EvStateTemplate<PlayableShip>	m_simplifiedGameplayState;
        /// <summary>
        /// Starts at 0. Initialize calls ToggleCamera, which increments before applying, so the
        /// first view used is NEAR_CAMERA (1), not INSIDE_CAMERA.
        /// </summary>
        private int m_camera_mode;
        private bool m_zoom;
		
		public PlayableShip(EvEngine an_m_engine, EvSpaceGameShip a_ship)
		{
			m_engine = an_m_engine;
			m_ship = a_ship;
			m_ship.IsPlayer = true;

			// The machine is given this object as its owner, and the state callbacks below are
			// bound to this object's methods.
			m_FSM = new EvFSMTemplate<PlayableShip>(this);
			m_newtonianGameplayState = new EvStateTemplate<PlayableShip>();
			m_simplifiedGameplayState = new EvStateTemplate<PlayableShip>();

			// Set binds the begin callback, the per-frame callback (the PFNSTATET form, which
			// takes GameTime), the end callback and a display name.
			m_newtonianGameplayState.Set(this,new EvStateTemplate<PlayableShip>.PFNSTATE(BeginNewtonianState),new EvStateTemplate<PlayableShip>.PFNSTATET(NewtonianState),new EvStateTemplate<PlayableShip>.PFNSTATE(EndNewtonianState),"NEWTON STATE");
			m_simplifiedGameplayState.Set(this,new EvStateTemplate<PlayableShip>.PFNSTATE(BeginSimplifiedState),new EvStateTemplate<PlayableShip>.PFNSTATET(SimplifiedState),new EvStateTemplate<PlayableShip>.PFNSTATE(EndSimplifiedState),"SIMPLIFIED STATE");
            m_HUD = new SpaceGameHUD(m_engine);
		}

        public void Initialize()
        { 
		    Calvovio.EvCameras.EvCameraManager camM = m_engine.GetCameraManager(0);

            // A fresh GameTime is passed because Initialize has no frame time of its own.
            camM.SetNextCameraState(Calvovio.EvCameras.EvCameraManager.CameraType.CAMERA_MODE_FPS, new GameTime());
            camM.Target = m_ship.Model;
            // Moves m_camera_mode from its starting value 0 to 1 and applies the near offsets.
            ToggleCamera();
            m_HUD.Load();
        }

		public void Load()
		{
		}

		public void ToggleCamera()
		{
            // Cycles 0, 1, 2, 0. For example, from FAR (2), (2+1)%3 = 0 selects INSIDE.
            m_camera_mode = (m_camera_mode + 1) % 3;

            switch (m_camera_mode)
            {
                case (int)CAMERA_POSITION.INSIDE_CAMERA:
                    m_engine.GetCameraManager(0).CameraOffset = m_ship.InsideCameraPosition;
                    // Each target shift keeps the Y of its camera offset, so the aim point sits
                    // level with the camera. The inside view aims 100 forward in Z, while the
                    // outer views use 1.
                    m_engine.GetCameraManager(0).TargetShift = new Vector3(0, m_ship.InsideCameraPosition.Y, 100);
                    break;
                case (int)CAMERA_POSITION.NEAR_CAMERA:
                    m_engine.GetCameraManager(0).CameraOffset = m_ship.NearCameraPosition;
                    m_engine.GetCameraManager(0).TargetShift = new Vector3(0, m_ship.NearCameraPosition.Y, 1);
                    break;
                case (int)CAMERA_POSITION.FAR_CAMERA:
                    m_engine.GetCameraManager(0).CameraOffset = m_ship.FarCameraPosition;
                    m_engine.GetCameraManager(0).TargetShift = new Vector3(0, m_ship.FarCameraPosition.Y, 1);
                    break;
                default:
                    break;
            }
		}

        public void ToggleZoom()
        {
            if (m_zoom)
            {
                // The decrement is undone by the increment inside ToggleCamera, so the view that
                // was in place before zooming comes back. From mode 0, C#'s remainder gives
                // (0-1)%3 = -1, and ToggleCamera turns it back into 0.
                m_camera_mode = (m_camera_mode - 1) % 3;
                ToggleCamera();
                m_zoom = false;
            }
            else
            {
                // Zooming leaves m_camera_mode unchanged, which is what lets the branch above
                // restore the earlier view.
                m_engine.GetCameraManager(0).CameraOffset = m_ship.ZoomPosition;
                m_engine.GetCameraManager(0).TargetShift = new Vector3(0,m_ship.ZoomPosition.Y , m_ship.ZoomPosition.Z + 1);
                m_zoom = true;
            }
        }

        /// <summary>
        /// Acts only in the near and far views; in the inside view the look methods do nothing. It
        /// swaps the X and Z of the stored camera position to move the camera to one side, and aims
        /// along +X.
        /// </summary>
        public void LookRight()
        {
            if (m_camera_mode == (int)CAMERA_POSITION.NEAR_CAMERA)
            {
                m_engine.GetCameraManager(0).SmoothMove(new Vector3(m_ship.NearCameraPosition.Z, m_ship.NearCameraPosition.Y, m_ship.NearCameraPosition.X));
                m_engine.GetCameraManager(0).TargetShift = new Vector3(1, m_ship.NearCameraPosition.Y, 0);
            }
            else if (m_camera_mode == (int)CAMERA_POSITION.FAR_CAMERA)
            {
                m_engine.GetCameraManager(0).SmoothMove(new Vector3(m_ship.FarCameraPosition.Z, m_ship.FarCameraPosition.Y, m_ship.FarCameraPosition.X));
                m_engine.GetCameraManager(0).TargetShift = new Vector3(1, m_ship.FarCameraPosition.Y, 0);
            }
        }

        /// <summary>
        /// Mirror of LookRight: the negated Z becomes X, which puts the camera on the other side,
        /// and the aim runs along -X.
        /// </summary>
        public void LookLeft()
        {
            if (m_camera_mode == (int)CAMERA_POSITION.NEAR_CAMERA)
            {
                m_engine.GetCameraManager(0).SmoothMove(new Vector3(-m_ship.NearCameraPosition.Z, m_ship.NearCameraPosition.Y, m_ship.NearCameraPosition.X));
                m_engine.GetCameraManager(0).TargetShift = new Vector3(-1, m_ship.NearCameraPosition.Y, 0);
            }
            else if (m_camera_mode == (int)CAMERA_POSITION.FAR_CAMERA)
            {
                m_engine.GetCameraManager(0).SmoothMove(new Vector3(-m_ship.FarCameraPosition.Z, m_ship.FarCameraPosition.Y, m_ship.FarCameraPosition.X));
                m_engine.GetCameraManager(0).TargetShift = new Vector3(-1, m_ship.FarCameraPosition.Y, 0);
            }
        }
        /// <summary>
        /// Keeps X and Y and negates Z, so the camera moves to the opposite end, aiming along -Z.
        /// </summary>
        public void LookBehind()
        {
            if (m_camera_mode == (int)CAMERA_POSITION.NEAR_CAMERA)
            {
                m_engine.GetCameraManager(0).SmoothMove(new Vector3(m_ship.NearCameraPosition.X, m_ship.NearCameraPosition.Y, -m_ship.NearCameraPosition.Z));
                m_engine.GetCameraManager(0).TargetShift = new Vector3(0, m_ship.NearCameraPosition.Y, -1);
            }
            else if (m_camera_mode == (int)CAMERA_POSITION.FAR_CAMERA)
            {
                m_engine.GetCameraManager(0).SmoothMove(new Vector3(m_ship.FarCameraPosition.X, m_ship.FarCameraPosition.Y, -m_ship.FarCameraPosition.Z));
                m_engine.GetCameraManager(0).TargetShift = new Vector3(0, m_ship.FarCameraPosition.Y, -1);
            }
        }
        /// <summary>
        /// Restores the same offset and +Z target shift that ToggleCamera sets for the near and far
        /// views, undoing any side or rear look.
        /// </summary>
        public void LookFront()
        {
            if (m_camera_mode == (int)CAMERA_POSITION.NEAR_CAMERA)
            {
                m_engine.GetCameraManager(0).SmoothMove(new Vector3(m_ship.NearCameraPosition.X, m_ship.NearCameraPosition.Y, m_ship.NearCameraPosition.Z));
                m_engine.GetCameraManager(0).TargetShift = new Vector3(0, m_ship.NearCameraPosition.Y, 1);
            }
            else if (m_camera_mode == (int)CAMERA_POSITION.FAR_CAMERA)
            {
                m_engine.GetCameraManager(0).SmoothMove(new Vector3(m_ship.FarCameraPosition.X, m_ship.FarCameraPosition.Y, m_ship.FarCameraPosition.Z));
                m_engine.GetCameraManager(0).TargetShift = new Vector3(0, m_ship.FarCameraPosition.Y, 1);
            }
        }

		public void BeginNewtonianState()
		{
			System.Console.WriteLine("Begin newtonian state");
		}

		public void NewtonianState(GameTime a_GameTime)
		{
			// The whole handler does nothing while the ship is dead or the world is paused, so no
			// input is read in those frames.
			if(m_ship.Alive&&!(m_engine.PauseWorld))
			{
				
				// Game play 
				

                if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).BJustPressed)
                {
                    // The brake sound plays only on the frame B is first pressed, while braking
                    // below goes on every frame B is held.
                    m_engine.SoundManager.Play3DCue("brake", m_ship);
                }

                // Only one thrust command runs per frame, in this priority: B, then left trigger,
                // then left shoulder, then left stick Y. With B held and the trigger pulled, only
                // Brake runs.
                if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).BPressed)
                {
                    m_ship.Brake();
                }
				else if(EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).LeftTriggerPressed)
				{
                    m_ship.GoForward(EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).LeftTriggerValue);
					// ElapsedReparationTime is set to 0 on every thrust, steering and firing
					// input. Brake, camera and look inputs leave it alone.
					m_ship.ElapsedReparationTime = 0;
				}
				else if(EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).LeftShoulderPressed)
				{
					m_ship.GoBackward(1f);
					m_ship.ElapsedReparationTime =0;
				}
				else if(EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StickLeftY>0.0f)
				{
					m_ship.GoSlowlyForward(EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StickLeftY);
					m_ship.ElapsedReparationTime = 0;
				}
				else if(EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StickLeftY<0.0f)
				{
					// The negative stick value is passed as is, so GoSlowlyBackward gets a value
					// below zero.
					m_ship.GoSlowlyBackward(EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StickLeftY);
					m_ship.ElapsedReparationTime = 0;
				}

				// Yaw, roll and pitch are checked independently of each other and of thrust, so
				// all of them can apply in the same frame.
				if(EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StickLeftX!=0.0f)
				{
					m_ship.Yaw(EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StickLeftX);
					m_ship.ElapsedReparationTime = 0;
				}

				if(EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StickRightX!=0.0f)
				{
					m_ship.Roll(EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StickRightX);
					m_ship.ElapsedReparationTime = 0;
				}

				if(EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StickRightY !=0.0f)
				{
					m_ship.Pitch(EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StickRightY);
					m_ship.ElapsedReparationTime = 0;
				}

                if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).BackJustPressed)
                {
                    ToggleCamera();
                }

                if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).RightStickJustPressed)
                {
                    ToggleZoom();
                }
                // Both fire checks test held state, not a fresh press, so the ship's fire methods
                // are called every frame the button stays down.
                if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).RightShoulderPressed)
                {
                    m_ship.AuxiliaryFire();
                    m_ship.ElapsedReparationTime = 0;
                }
                if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).RightTriggerPressed)
                {
                    m_ship.MainFire();
                    m_ship.ElapsedReparationTime = 0;
                }
                // Only one look direction is handled per frame: left d-pad, then right, then down.
                // Left calls LookRight and right calls LookLeft.
                if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).LeftJustPressed)
                {
                    LookRight();
                }
                else if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).RightJustPressed)
                {
                    LookLeft();
                }
                else if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).DownJustPressed)
                {
                    LookBehind();
                }

                // Releasing any of the three d-pad directions returns the camera to the front
                // view.
                if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).LeftJustReleased ||
                    EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).RightJustReleased ||
                    EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).DownJustReleased)
                {
                    LookFront();
                }
			}
		}

        public void EndNewtonianState()
		{
			System.Console.WriteLine("End newtonian state");
		}
		
        public void BeginSimplifiedState()
		{
			System.Console.WriteLine("Begin simplified state");
		}
		
        public void SimplifiedState(GameTime a_GameTime)
		{
		}
		
        public void EndSimplifiedState()
		{
			System.Console.WriteLine("End simplified state");
		}
		
        /// <summary>
        /// The machine's starting callback; it immediately switches to the Newtonian state, so that
        /// state's begin callback runs before its per-frame handler.
        /// </summary>
        public void StateInitial(GameTime a_GameTime)
		{
			// Begin at first in newtonian gameplay state
			m_FSM.GoToState(m_newtonianGameplayState);
		}

        public void UpdateHUD()
        {
            // The life bar shows Life minus Damages over Life; an undamaged ship reads 1.
            m_HUD.LifeBar.ProgressStatus = (float)((m_ship.Life - m_ship.Damages) / m_ship.Life);
            m_HUD.RocketBar.ProgressStatus = (float)m_ship.RocketCooldown;
            // Speed is the rigid body's velocity length over MaxSpeed; nothing here clamps it, so
            // a speed above MaxSpeed gives a value above 1.
            m_HUD.SpeedBar.ProgressStatus = (float)(m_ship.Collision.m_body.Velocity.Length() / m_ship.MaxSpeed);
            m_HUD.RocketsNumber = m_ship.RocketsNumber;
        }

        public void Update(GameTime a_game_time)
        {
            // The machine runs first so this frame's input reaches the ship before m_ship.Update.
            // The HUD then reads the updated ship and is drawn last.
            m_FSM.Update(a_game_time);
            m_ship.Update(a_game_time);
            UpdateHUD();
            m_HUD.Draw(a_game_time);
        }

	}
}
