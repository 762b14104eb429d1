/*
 * Drives one EvSpaceGameShip with a finite state machine. The constructor binds five states
 * (wandering, chasing, fleeing, joining a pass and static) to begin, per-update and end handlers,
 * and loads the pass points from the asset pass1. On each Update, unless the engine's world is
 * paused, the current state's handler runs while the ship is alive, and the wandering state is
 * forced while it is not; the ship itself is then updated. The handlers share m_pass_points with
 * its m_current_point index, m_target and the opponent list. They switch state through
 * m_FSM.GoToState when an opponent comes within 500 units or leaves that range. The class also
 * serves the editor with picking, axis moves, rotations and deletion through the engine.
 */
#region input using
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Calvovio.EvGraphics;
using Calvovio.EvActors;
using Calvovio.EvGameEntity;
using Calvovio.EvFiniteStateMachine;
using EvSharedStruct;
#endregion input using

namespace Calvovio.EvActors
{
    /// <summary>
    /// Intelligence artificielle pour controller un vaisseau. Une intelligence artificielle comporte un modele de machine a etat fini couple avec des fonctions de gestion d'etat.
    /// Ex: en etat de patrouille, l'ennemi doit traverser les différents points de passages. quand un vaisseau adverse est a porté de vue (portion de cercle centré sur le vaisseau)
    /// l'état change pour attaque, la forme de decelera de facon a tirer sur les vaisseaux adverses.
    /// </summary>
    public class EvAIShip : DrawableGameComponent, IEvFSMObject, IEvEditable, IEvDrawableComponent
    {

        #region Attributs
        /// <summary>
        /// Moteur du jeu
        /// </summary>
        EvEngine m_engine;

        /// <summary>
        /// Vaisseau gere par l'IA
        /// </summary>
        EvSpaceGameShip m_ship;

        /// <summary>
        /// Vaisseau a aller chercher
        /// </summary>
        EvSpaceGameShip m_target;

        /// <summary>
        /// L'ensemble des vaisseaux adverses.
        /// </summary>
        List<EvSpaceGameShip> m_opponent_ships = new List<EvSpaceGameShip>();

        /// <summary>
        /// les points de passages.
        /// </summary>
        List<Vector3> m_pass_points;

        /// <summary>
        /// le point ou joindre. index du point courant de destination.
        /// </summary>
        int m_current_point;


        // la machine à état.
        EvFSMTemplate<EvAIShip> m_FSM;

        // l'état de patrouille.
        EvStateTemplate<EvAIShip> m_state_wandering;

        // l'état de pourchassement.
        EvStateTemplate<EvAIShip> m_state_chasing;
        
        // l'état fuite.
        EvStateTemplate<EvAIShip> m_state_fleeing;

        // l'état de regroupement
        EvStateTemplate<EvAIShip> m_state_joining_pass;


        // l'état statique
        EvStateTemplate<EvAIShip> m_state_static;
        
        #endregion Attributs

        #region Proprietes

        /// <summary>
        /// L'ensemble des vaisseaux du jeux
        /// </summary>
        public List<EvSpaceGameShip> AllShips
        {
            // AllShips and Opponent read the same list, but this setter only replaces it here and
            // does not pass it to the ship, unlike the Opponent setter.
            get { return m_opponent_ships; }
            set { m_opponent_ships = value; }
        }

        /// <summary>
        /// acces au vaisseau spatial.
        /// </summary>
        public EvSpaceGameShip SpaceGameShip
        {
            get { return m_ship; }
        }

        public String Side
        {
            get { return m_ship.Side; }
        }
        
        /// <summary>
        /// acces à la cible
        /// </summary>
        public EvSpaceGameShip Target
        {
            get { return m_target; }
            set { m_target = value; }
        }

        /// <summary>
        /// acces au vaisseau des adverses.
        /// </summary>
        public List<EvSpaceGameShip> Opponent
        {
            get { return m_opponent_ships; }
            set
            {
                // Gives the list to the ship as well as storing it here, so the ship and this AI's
                // nearest-opponent search both work from the new opponents.
                m_ship.Opponents = value;
                m_opponent_ships = value;
            }
        }

        #region IEvDrawableComponent Members

        public BoundingSphere BoundingSphere
        {
            get
            {
                // BoundingSphere and World forward to the ship's model, so editor and drawing code
                // act on the ship's own transform.
                return m_ship.Model.BoundingSphere;
            }
        }

        public Matrix World
        {
            get
            {
                return m_ship.Model.World;
            }
            set
            {
                m_ship.Model.World = value;
            }
        }

        #endregion
        
        #endregion Proprietes

        #region Constructor

        /// <summary>
        /// Constructeur
        /// </summary>
        public EvAIShip(EvEngine an_engine, EvSpaceGameShip a_ship)
            : base(an_engine.Game)
        {
            m_engine = an_engine;
            m_ship = a_ship;
            m_pass_points = new List<Vector3>();

            // The FSM is handed this instance so that its handlers run against it. Each Set below
            // binds a begin handler, a per-update handler that takes GameTime, an end handler and
            // a label.
            m_FSM = new EvFSMTemplate<EvAIShip>(this);


            m_state_wandering = new EvStateTemplate<EvAIShip>();
            m_state_chasing = new EvStateTemplate<EvAIShip>();
            m_state_fleeing = new EvStateTemplate<EvAIShip>();
            m_state_joining_pass = new EvStateTemplate<EvAIShip>();
            m_state_static = new EvStateTemplate<EvAIShip>();

            m_state_wandering.Set(this,
                new EvStateTemplate<EvAIShip>.PFNSTATE(BeginWanderingState),
                new EvStateTemplate<EvAIShip>.PFNSTATET(WanderingState),
                new EvStateTemplate<EvAIShip>.PFNSTATE(EndWanderingState),
                "STATE WANDERING");


            m_state_chasing.Set(this,
                new EvStateTemplate<EvAIShip>.PFNSTATE(BeginChasingState),
                new EvStateTemplate<EvAIShip>.PFNSTATET(ChasingState),
                new EvStateTemplate<EvAIShip>.PFNSTATE( EndChasingState),
                "STATE CHASING");


            m_state_fleeing.Set(this,
                new EvStateTemplate<EvAIShip>.PFNSTATE(BeginFleeingState),
                new EvStateTemplate<EvAIShip>.PFNSTATET(FleeingState),
                new EvStateTemplate<EvAIShip>.PFNSTATE(EndFleeingState),
                "STATE FLEEING");

            m_state_joining_pass.Set(this,
                new EvStateTemplate<EvAIShip>.PFNSTATE(BeginJoiningPassState),
                new EvStateTemplate<EvAIShip>.PFNSTATET(JoiningPassState),
                new EvStateTemplate<EvAIShip>.PFNSTATE(EndJoiningPassState),
                "STATE JOINING");


            m_state_static.Set(this,
                new EvStateTemplate<EvAIShip>.PFNSTATE(BeginStaticState),
                new EvStateTemplate<EvAIShip>.PFNSTATET(StaticState),
                new EvStateTemplate<EvAIShip>.PFNSTATE(EndStaticState),
                "STATE STATIC");
         
            // Pass points are loaded during construction, so the pass1 asset must be loadable
            // before any AI ship is created.
            LoadPass("pass1");
        }
        #endregion Constructor

        #region Methods

        /// <summary>
        /// Chargement d'un pass.
        /// </summary>
        /// <param Name="a_file_path">chemin de l'asset</param>
        public void LoadPass(string a_file_path)
        {
            // The asset path is the content directory, then PassSettings\, then the name. Points
            // are appended, so two calls join both passes into one loop.
            EvSharedStruct.PassSettings t_pass = m_engine.Game.Content.Load<EvSharedStruct.PassSettings>(System.IO.Path.Combine(EvSharedStruct.EvDirectories.ContentDirectory, "PassSettings\\" + a_file_path));
            m_pass_points.AddRange(t_pass.m_pass_points);
        }

        /// <summary>
        /// recuperation du prochain point à atteindre dans le pass.
        /// </summary>
        /// <returns></returns>
        public Vector3 GetNextPassPoint()
        {
            // Advances cyclically. With 4 points and index 3, (3+1)%4 = 0 wraps back to the first
            // point. An empty list makes the integer modulo throw DivideByZeroException.
            m_current_point = (m_current_point + 1) % m_pass_points.Count;
            return m_pass_points[m_current_point];
        }

        /// <summary>
        /// recuperation du point de passage le plus proche
        /// </summary>
        /// <returns></returns>
        public Vector3 GetNearestPassPoint()
        {
            // 1e9 stands in for infinity. With no points, or every point farther than that, the
            // result is Vector3.Zero, and ties keep the earlier point. Only the point is returned;
            // m_current_point is left as it was.
            float t_nearest = 1e+09f;
            float t_distance;
            Vector3 t_pos = Vector3.Zero;

            foreach (Vector3 checkpoint in m_pass_points)
            {
                t_distance = (m_ship.Model.Position - checkpoint).Length();
                if (t_distance < t_nearest)
                {
                    t_nearest = t_distance;
                    t_pos = checkpoint;
                }
            }
            return t_pos;
        }

        /// <summary>
        /// recuperation du vaisseau des adverses le plus proche
        /// </summary>
        /// <returns></returns>
        public EvSpaceGameShip GetNearestOpponent()
        {
            // Dead ships are skipped, and the result is null when no opponent is alive, which is
            // why every caller checks for null.
            float t_nearest = 1e+09f;
            float t_distance;
            EvSpaceGameShip t_vaisseau = null;

            foreach (EvSpaceGameShip ship in m_opponent_ships)
            {
                if(ship.Alive)
                {
                    t_distance = (m_ship.Model.Position - ship.Model.Position).Length();
                    if (t_distance < t_nearest)
                    {
                        t_nearest = t_distance;
                        t_vaisseau = ship;
                    }
                }
            }
            return t_vaisseau;
        }

        /// <summary>
        /// Renvois si un vaisseau passée en parametre est à portée de tir.
        /// </summary>
        /// <param Name="a_ship"></param>
        /// <returns>vrai si à portée</returns>
        public bool IsInViewCone(EvSpaceGameShip a_ship)
        {
            return false;
        }

        /// <summary>
        /// recupere les vaisseaux a portée de tir.
        /// </summary>
        /// <returns></returns>
        public List<EvSpaceGameShip> GetInViewCone()
        {
            // A new list is built on each call, holding the opponents for which IsInViewCone
            // returns true.
            List<EvSpaceGameShip> t_res = new List<EvSpaceGameShip>();
            foreach (EvSpaceGameShip ship in m_opponent_ships)
            {
                if (IsInViewCone(ship))
                {
                    t_res.Add(ship);
                }
            }

            return t_res;
        }

        /// <summary>
        /// oriente le vaisseau vers une position donnée.
        /// </summary>
        /// <param Name="a_position"></param>
        public void FaceToTarget( Vector3 a_position)
        {
            Vector3 distanceToTarget = a_position - m_ship.Model.Position;

            // Skips a target at the ship's own position, since normalizing a zero vector would
            // give NaN components.
            if (distanceToTarget != Vector3.Zero)
            {
                // The ship's Backward axis is the one turned toward the target. CreateWorld below
                // receives the reversed direction as forward, so its Backward points at the
                // target.
                Vector3 backward = m_ship.Model.World.Backward;
                distanceToTarget.Normalize();
                backward.Normalize();

                float forward = Vector3.Dot(distanceToTarget, backward);
                // Clamping keeps float rounding from pushing the dot product just past ±1, where
                // Math.Acos returns NaN.
                if (forward > 1.0f) forward = 1.0f;
                else if (forward < -1.0f) forward = -1.0f;
                double angleBetweenV2 = Math.Acos(forward);

                float dotResultDTAndBackward = Vector3.Dot(distanceToTarget, backward);

                // Caps the turn per call at TurningCoefficient × π/64 radians. For example, a
                // coefficient of 2 gives π/32 ≈ 0.098 rad.
                float maxAngle = m_ship.TurningCoefficient * (float)Math.PI / 64.0f;
                float interpolationValue;
                // Inside the cap the slerp goes all the way to the target orientation. Otherwise
                // it moves by the fraction cap/angle: 0.098 / 0.5 rad ≈ 0.2, so the ship turns
                // about 0.098 rad this call.
                if (angleBetweenV2 <= maxAngle)
                {
                    interpolationValue = 1;
                }
                else
                {
                    interpolationValue = (float)(maxAngle / angleBetweenV2);
                }

                // Axe de rotation : cross product
                Vector3 crossDTAndBackward = Vector3.Cross(distanceToTarget, backward);
                crossDTAndBackward.Normalize();
                if (crossDTAndBackward != Vector3.Zero)
                    crossDTAndBackward.Y = 1.0f;

                // The wanted orientation is built as a full world matrix at the ship's position,
                // keeping its current Up, and only the rotation is taken from it.
                Matrix another_backward = Matrix.CreateWorld(m_ship.Model.Position, -distanceToTarget, m_ship.Model.World.Up);
                Quaternion another_rotation = Quaternion.CreateFromRotationMatrix(another_backward);

                // Interpolates from the physics body's orientation rather than the model's, writes
                // the result back to the body, then marks the body Activated.
                another_rotation = Quaternion.Slerp(m_ship.Collision.m_body.Orientation, another_rotation, interpolationValue);

                m_ship.Collision.m_body.Orientation = another_rotation;
                m_ship.Collision.m_body.Activated = true;               
                
            }
        }

       public void BeginStaticState()
        {
        }

       public void StaticState(GameTime a_GameTime)
        {
            // The static state only brakes while the body still has a nonzero velocity; its begin
            // and end handlers do nothing.
            if(m_ship.Collision.m_body.Velocity!=Vector3.Zero) m_ship.Brake();
        }

       public void EndStaticState()
        {
        }

        public void BeginWanderingState()
        {
            GetNearestPassPoint();
        }

        public void WanderingState(GameTime a_GameTime)
        {
            // test si le point de passage est atteind
            if ((m_pass_points[m_current_point] - m_ship.Model.Position).Length() < 1.0f)
            {
                // Arrival means coming within 1 unit of the current point. The index then
                // advances, wrapping at the end, and steering aims at the new point in the same
                // update.
                GetNextPassPoint();
            }

            // mise a jour de l'orientation du vaisseau.
            FaceToTarget(m_pass_points[m_current_point]);
            // avance le vaisseau.
            m_ship.GoForward(1.0f);

            // on teste un vaissea a portée de tir.
            EvSpaceGameShip t_nearest = GetNearestOpponent();
            if (t_nearest != null)
            {
                // 500 units is the detection range used by every moving state.
                if ((t_nearest.Model.Position - m_ship.Model.Position).Length() < 500.0f)
                {
                    m_target = t_nearest;
                    // Flees only when Damages exceeds three quarters of Life and the opponent has
                    // fewer Damages. With Life 100 and Damages 80 > 75, an opponent at 20 leads to
                    // fleeing, while one at 90 leads to chasing. m_target is set before either
                    // switch.
                    if (m_ship.Damages > m_ship.Life * 3d / 4d && t_nearest.Damages < m_ship.Damages)
                        m_FSM.GoToState(m_state_fleeing);
                    else
                        m_FSM.GoToState(m_state_chasing);
                }
            }
        }

        public void EndWanderingState()
        {

        }

        public void BeginChasingState()
        {

        }

        /// <summary>
        /// Each update steers toward m_target, moves forward and calls both fire methods. It relies
        /// on m_target having been set by the state that switched here.
        /// </summary>
        public void ChasingState(GameTime a_GameTime)
        {
            // mise a jour de l'orientation du vaisseau.
            FaceToTarget(m_target.Model.Position);

            // avance le vaisseau.
            m_ship.GoForward(1.0f);

            // on fait feu
            m_ship.MainFire();
            m_ship.AuxiliaryFire();

            EvSpaceGameShip t_nearest = GetNearestOpponent();
            // The range test uses the nearest living opponent, which need not be m_target.
            if (t_nearest != null && (t_nearest.Model.Position - m_ship.Model.Position).Length() < 500.0f)
            {
                // While chasing, the flee threshold drops to half of Life. With Life 100 and
                // Damages 60, an opponent with 30 Damages in range makes the ship flee from that
                // opponent.
                if (m_ship.Damages > m_ship.Life / 2d && t_nearest.Damages < m_ship.Damages)
                {
                    m_target = t_nearest;
                    m_FSM.GoToState(m_state_fleeing);
                }
                else if (!m_target.Alive)
                {
                    // A dead target is replaced by the nearest living opponent, and the chase goes
                    // on.
                    m_target = t_nearest;
                }
            }
            else
            {
                // With no living opponent within 500 units, the ship goes back to wandering.
                m_FSM.GoToState(m_state_wandering);
            }
        }

        public void EndChasingState()
        {
        }

        public void BeginFleeingState()
        {
        }

        public void FleeingState(GameTime a_GameTime)
        {
            // mise a jour de l'orientation du vaisseau.
            Vector3 t_targetOtherWay = m_ship.Model.Position - (m_target.Model.Position - m_ship.Model.Position);
            // The aim point mirrors the target through the ship. A ship at (0,0,0) with a target
            // at (10,0,0) aims at (-10,0,0), so FaceToTarget turns it straight away.
            FaceToTarget(t_targetOtherWay);
                      
            // avance le vaisseau.
            m_ship.GoForward(1.0f);
            
            EvSpaceGameShip t_nearest = GetNearestOpponent();
            // Fleeing lasts while any living opponent is within range, and there is no path back
            // to chasing from here. Leaving range always leads to wandering, and the target only
            // changes when the damage condition holds.
            if (t_nearest != null && (t_nearest.Model.Position - m_ship.Model.Position).Length() < 500.0f)
            {
                if (m_ship.Damages > m_ship.Life / 2d && t_nearest.Damages < m_ship.Damages)
                {
                    m_target = t_nearest;
                }
            }
            else
            {
                m_FSM.GoToState(m_state_wandering);
            }
        }

        public void EndFleeingState()
        {
        }

        public void BeginJoiningPassState()
        {
            GetNearestPassPoint();
        }

        public void JoiningPassState(GameTime a_GameTime)
        {
            // test si le point de passage est atteind
            if ((m_pass_points[m_current_point] - m_ship.Model.Position).Length() < 1.0f)
            {
                // Unlike wandering, reaching the point ends this state instead of moving on to the
                // next point.
                m_FSM.GoToState(m_state_wandering);
            }
            else
            {
                // mise a jour de l'orientation du vaisseau.
                FaceToTarget(m_pass_points[m_current_point]);
                // avance le vaisseau.
                m_ship.GoForward(1.0f);
            }

            // on teste un vaissea a portée de tir.
            EvSpaceGameShip t_nearest = GetNearestOpponent();
            if (t_nearest != null)
            {
                if ((t_nearest.Model.Position - m_ship.Model.Position).Length() < 500.0f)
                {
                    m_target = t_nearest;
                    // Uses the half-Life flee threshold, as chasing does, rather than the
                    // three-quarter threshold used while wandering.
                    if (m_ship.Damages > m_ship.Life / 2d && t_nearest.Damages < m_ship.Damages)
                        m_FSM.GoToState(m_state_fleeing);
                    else
                        m_FSM.GoToState(m_state_chasing);                   
                }
            }
        }

        public void EndJoiningPassState()
        {
        }
      
        public void StateInitial(GameTime a_GameTime)
        {
            // Puts the FSM into the wandering state.
            this.m_FSM.GoToState(m_state_wandering);
        }
        #endregion Methods
		
        #region Updates
        public override void Update( GameTime a_game_time )
        {
            // While the world is paused, neither the FSM nor the ship is updated.
            if (!m_engine.PauseWorld)
            {
                if (m_ship.Alive)
                {
                    m_FSM.Update(a_game_time);
                }
                else 
                {
                    // A dead ship is held in wandering, so the FSM resumes from wandering once the
                    // ship is alive again.
                    m_FSM.GoToState(m_state_wandering);
                }
                // The ship is updated whether it is alive or dead.
                m_ship.Update(a_game_time);
                base.Update(a_game_time);
            }
        }

        public Vector3 Position
        {
            get
            {
                return m_ship.Position;
            }
            set
            {
                m_ship.Position = value;
            }
        }

        public IEvEditable SelectItem(Ray cursor_ray, out float? intersection_point)
        {
            // Picking: the bounding sphere is moved by the ship's world matrix and intersected
            // with the cursor ray. The hit distance goes to intersection_point, and a miss returns
            // null.
            BoundingSphere temp_sphere = m_ship.BoundingSphere.Transform(m_ship.World);
            intersection_point = temp_sphere.Intersects(cursor_ray);

            if (intersection_point != null)
            {
                return this;
            }

            return null;
        }

        public EvSharedEnum.EvEditorAxe SelectAxeOfSelectedItem(Ray cursor_ray, ref Matrix a_camera_matrix, float a_scale)
        {
            return EvMiscEditorHelpers.SelectAxeOfSelectedItem(cursor_ray, this, a_scale);
        }

        public void Move(EvSharedEnum.EvEditorAxe an_axe, float mouse_move)
        {
            Vector3 axe = Vector3.Zero;
            switch (an_axe)
            {
                // An axis other than X, Y or Z leaves the vector at zero, so nothing moves. The
                // distance moved is mouse_move × MoveObjectInEditorSpeed.
                case EvSharedEnum.EvEditorAxe.X: axe = Vector3.UnitX;
                    break;
                case EvSharedEnum.EvEditorAxe.Y: axe = Vector3.UnitY;
                    break;
                case EvSharedEnum.EvEditorAxe.Z: axe = Vector3.UnitZ;
                    break;
            }

            this.Position += axe * mouse_move * EvEngine.MoveObjectInEditorSpeed;
        }

        public void Rotate(EvSharedEnum.EvEditorAxe an_axe, float mouse_move)
        {
            switch (an_axe)
            {
                // The X editor axis drives yaw, Y drives pitch and Z drives roll. Each rotation is
                // multiplied onto the right of the current World, which the setter writes to the
                // ship's model.
                case EvSharedEnum.EvEditorAxe.X: this.World *= Matrix.CreateFromYawPitchRoll(mouse_move, 0, 0);
                    break;
                case EvSharedEnum.EvEditorAxe.Y: this.World *= Matrix.CreateFromYawPitchRoll(0, mouse_move, 0);
                    break;
                case EvSharedEnum.EvEditorAxe.Z: this.World *= Matrix.CreateFromYawPitchRoll(0, 0, mouse_move);
                    break;
            }
        }

        public IEvEditable DeleteSelectedTrackPoint(IEvEditable an_item_to_delete)
        {
            // The engine removes the given item, which is then returned to the caller.
            this.m_engine.RemoveAIShip(an_item_to_delete);
            return an_item_to_delete;
        }

         public override void Initialize()
        {
            // The ship is initialized before the component's own base initialization.
            m_ship.Initialize();
            base.Initialize();
        }

         internal void RemoveFromOpponentList(EvSpaceGameShip ship)
         {
             // Builds a new list without the ship, comparing by reference through object casts
             // that bypass any == overload, so every occurrence is dropped. It is assigned through
             // Opponent so the ship gets the new list too, and the old list object stays
             // unchanged.
             List<EvSpaceGameShip> temp_list = new List<EvSpaceGameShip>();
             for (int i = 0; i < m_opponent_ships.Count; i++)
                 if ((object)m_opponent_ships[i] != (object)ship)
                     temp_list.Add(m_opponent_ships[i]);
             Opponent = temp_list;
         }

         public IEvEditable Duplicate(Ray cursor_ray)
         {
             throw new NotImplementedException();
         }

         public string Name
         {
             // The editor name is the ship model's name.
             get { return m_ship.Model.Name; }
         }

         public void Draw(GameTime a_game_time, int a_split_screen_index)
         {

         }

         public float Yaw
         {
             get
             {
                 throw new NotImplementedException();
             }
             set
             {
                 throw new NotImplementedException();
             }
         }

         public float Pitch
         {
             get
             {
                 throw new NotImplementedException();
             }
             set
             {
                 throw new NotImplementedException();
             }
         }

         public float Roll
         {
             get
             {
                 throw new NotImplementedException();
             }
             set
             {
                 throw new NotImplementedException();
             }
         }


         public void ResetCounters()
         {
         }
#endregion Updates


    }
}
