using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

using Calvovio.EvGraphics;
using Calvovio.EvPhysics;
using Calvovio.EvInput;
using Calvovio.EvSound;
using Calvovio.EvGraphics.EvParticles;

using EvSharedStruct;

#region DOCUMENTATION EN FRANÇAIS

#endregion

namespace Calvovio.EvActors
{
    /// <summary>
    /// Classe principale de la vie d'un vaisseau
    /// </summary>
    public class EvShip : DrawableGameComponent, EvIAudioEmitter, IEvDrawableComponent
    {

        #region FIELDS DECLARATION

        protected EvEngine m_engine;

        #region Time Management

        bool m_exploded = false;
        double m_dead_time = 0.0;

        #endregion Time Management

        #region Attributes

        #region Graphics

        /// <summary>
        /// Modèle graphique du vaisseau
        /// </summary>
        EvModel m_model;

        /// <summary>
        /// Système de particules de la trainée de vapeur sur les côtés du vaisseau
        /// </summary>
        EvParticlesSystem m_leak_system;

        /// <summary>
        /// Système de particules de la destruction du vaisseau
        /// </summary>
        EvParticlesSystem m_explosion_system;

        /// <summary>
        /// Emetteur de la destruction du vaisseau
        /// </summary>
        EvParticlesEmitter m_explosion_emitter;

        #endregion Graphics

        #region Sons

        /// <summary>
        /// Objet que l'on utilise pour manipuler les sons à l'intérieur du moteur du vaisseau
        /// </summary>
        Cue m_reactor_cue = null;

        /// <summary>
        /// Objet que l'on utilise pour manipuler le son du moteur du vaisseau
        /// </summary>
        Cue m_nozzle_cue = null;

        /// <summary>
        /// Vitesse de rotation des moteurs qui sera utilisée pour les sons
        /// </summary>
        float m_engine_speed = 0.0f;

        /// <summary>
        /// Identifiant du son des réacteurs du moteur du vaisseau
        /// </summary>
        string m_engine_sound;

        /// <summary>
        /// Identifiant du son du moteur du vaisseau
        /// </summary>
        string m_nozzle_sound;

        /// <summary>
        /// Identifiant du son que produit le vaisseau lorsqu'il explose
        /// </summary>
        string m_explosion_sound;

        #endregion Sons

        #region Gestion des vies

        /// <summary>
        /// Booléen qui contient l'information sur le fait que le vaisseau est encore vivant ou pas
        /// </summary>
        bool m_alive = true;
        
        /// <summary>
        /// Réel qui contient le niveau de vie du vaisseau, lorsque les dégâts l'atteignent, le vaisseau meurt
        /// </summary>
        double m_life;

        /// <summary>
        /// Réel qui contient les dégâts accumulés par le vaisseau
        /// </summary>
        double m_damages;

        #endregion Gestion des vies

        #region Déplacement du vaisseau

        /// <summary>
        /// Boîte utilisée dans la gestion des collisions du vaisseau
        /// </summary>
        EvCollisionBox m_collision;

        /// <summary>
        /// Masse du vaisseau.
        /// </summary>
        float m_mass = 10.0f;

        /// <summary>
        /// Vitesse max autorisée par le vaisseau.
        /// </summary>
        double m_max_speed;

        /// <summary>
        /// Puissance appliquée en avant/arrière du vaisseau lorsque l'on appuie sur GoForward / GoBackward
        /// </summary>
        double m_thrust = 1.0;

        /// <summary>
        /// Coeficient multiplicatif de la rotation du vaisseau, utilisé pour rendre plus ou moins maniable le vaisseau
        /// </summary>
        float m_turning_coefficient;

        #endregion Déplacement du vaisseau

        #endregion Attributes

        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// The content manager is unused here; subclasses load their own models, sounds and
        /// particle systems and must set Model, Collision and the explosion emitter before
        /// Initialize or Update run.
        /// </summary>
        public EvShip(EvEngine an_engine, ContentManager a_content_manager)
            : base(an_engine.Game)
        {
            m_engine = an_engine;
        }

        #endregion

        #region PROPERTIES

        #region Gestion des vies

        public bool Alive
        {
            get { return m_alive; }
            set { m_alive = value; }
        }

        public double Life
        {
            get { return m_life; }
            set { m_life = value; }
        }

        public double Damages
        {
            get { return m_damages; }
            set 
            {
                if (value > 0.0)
                    m_damages = value;
                else
                    m_damages = 0.0;
            }
        }

        #endregion

        #region Graphics

        public EvModel Model
        {
            get { return m_model; }
            set { m_model = value; }
        }

        public BoundingSphere BoundingSphere
        {
            get { return m_model.BoundingSphere; }
        }

        public EvCollisionBox Collision
        {
            get { return m_collision; }
            set { m_collision = value; }
        }

        #endregion

        #region Déplacements du vaisseau

        public float Mass
        {
            get { return m_mass; }
            set { m_mass = value; }
        }

        public double Thrust
        {
            get { return m_thrust; }
            set { m_thrust = value; }
        }

        public double MaxSpeed
        {
            get { return m_max_speed; }
            set { m_max_speed = value; }
        }

        public float TurningCoefficient
        {
            get { return m_turning_coefficient; }
            set { m_turning_coefficient = value; }
        }

        public EvEngine Engine
        {
            get { return m_engine; }
            set { m_engine = value; }
        }

        #endregion

        #region Accesseurs aux systèmes de particules du vaisseau

        public EvParticlesSystem LeakSystem
        {
            get { return m_leak_system; }
            set { m_leak_system = value; }
        }

        public EvParticlesSystem ExplosionSystem
        {
            get { return m_explosion_system; }
            set { m_explosion_system = value; }
        }

        public EvParticlesEmitter ExplosionEmitter
        {
            set { m_explosion_emitter = value; }
        }

        #endregion

        #region SHIP'S/CAMERA'S POSITION

        public Vector3 Position
        {
            get { return m_model.Position; }
            set
            {
                m_model.Position = value;
                Collision.m_body.Position = new Vector3(value.X, value.Y, value.Z);
            }
        }

        public Vector3 Forward
        {
            get { return m_model.World.Forward; }
        }

        public Vector3 Up
        {
            get { return m_model.World.Up; }
        }

        #endregion

        #region SHIP MOVEMENT

        public Vector3 Velocity
        {
            get { return new Vector3((float)m_collision.m_body.Velocity.X, (float)m_collision.m_body.Velocity.Y, (float)m_collision.m_body.Velocity.Z); }
        }

        #endregion

        #region SOUND

        /// <summary>
        /// Identifiant du son du réacteur
        /// </summary>
        public string EngineSound
        {
            set { m_engine_sound = value; }
        }

        /// <summary>
        /// Identifiant du son de la tuyère
        /// </summary>
        public string NozzleSound
        {
            set { m_nozzle_sound = value; }
        }

        /// <summary>
        /// Identifiant du bruit de l'explosion
        /// </summary>
        public string ExplosionSound
        {
            set { m_explosion_sound = value; }
        }

        public Matrix World
        {
            get { return m_model.World; }

            set
            {
                m_model.World = value;
                m_collision.m_body.Position = new Vector3(m_model.World.Translation.X, m_model.World.Translation.Y, m_model.World.Translation.Z);
            }
        }

        /// <summary>
        /// Vitesse de rotation du moteur
        /// </summary>
        public float EngineSpeed
        {
            get { return m_engine_speed; }
        }

        #endregion

        #endregion

        #region METHODS

        public override void Initialize()
        {
            m_reactor_cue = Engine.SoundManager.Play3DCue(m_engine_sound, this);
            m_nozzle_cue = Engine.SoundManager.Play3DCue(m_nozzle_sound, this);

            base.Initialize();
        }

        protected override void LoadContent()
        {
            base.LoadContent();
        }

        /// <summary>
        /// Méthode qui s'occupe de mettre à jour les systèmes de particules rattachés au vaisseau
        /// </summary>
        /// <param name="a_game_time"></param>
        public virtual void UpdateParticles(GameTime a_game_time)
        {
        }

        #region UPDATE

        

        /// <summary>
        /// Méthode qui traite la destruction du vaisseau au bout de 2 secondes + commande la respawn exactement 5 secondes après que le vaisseau soit detruit.
        /// Elle s'occupe aussi de limiter la vitesse du vaisseau, de suivre le Moteur Physique et de mettre à jour les sons du moteur.
        /// </summary>
        /// <param name="a_game_time">GameTime du jeu</param>
        public override void Update(GameTime a_game_time)
        {
            // Speed is clamped only while alive; a dead ship keeps whatever velocity it had until
            // Respawn zeroes it.
            if (m_alive)
            {
                // The clamp keeps direction and scales length down to MaxSpeed, e.g. velocity
                // (30,0,40) with MaxSpeed 10 becomes (6,0,8).
                if (m_collision.m_body.Velocity.Length() > m_max_speed)
                {
                    Vector3 direction = m_collision.m_body.Velocity;
                    // Normalize is reached only when length exceeds MaxSpeed, so a zero vector
                    // never gets here unless MaxSpeed is negative.
                    direction.Normalize();

                    m_collision.m_body.Velocity = direction * (float)m_max_speed;
                }
            }
            else
            {
                // Death timeline in milliseconds of game time: the hull stays visible for 2000 ms,
                // then it hides, stops colliding and explodes once, and respawns after 7000 ms in
                // total.
                m_dead_time += a_game_time.ElapsedGameTime.TotalMilliseconds;

                // This branch runs on every frame after 2000 ms, so the explosion below is guarded
                // by m_exploded to fire only once per death.
                if (m_dead_time > 2000.0)
                {
                    m_model.Visible = false;
                    m_collision.Activated = false;

                    if (!m_exploded)
                    {
                        Engine.SoundManager.Play3DCue(m_explosion_sound, this);
                        // The explosion emitter is switched from the leak system to the explosion
                        // system here, and Respawn switches it back, so the same emitter serves
                        // both effects.
                        m_explosion_emitter.System = m_explosion_system;
                        m_explosion_emitter.Start(m_model.Position, a_game_time);
                        m_exploded = true;
                    }
                }

                // Respawn resets m_alive, so this branch stops running; m_dead_time is reset only
                // in Die, not here.
                if (m_dead_time > 2000.0 + 5000.0)
                {
                    Respawn();
                }
            }

            // The model follows the physics body, so movement must go through the body; setting
            // Model.World directly is overwritten on the next Update.
            Model.World = Collision.Transform;
            m_explosion_emitter.Orientation = Model.World;
            m_explosion_emitter.Update(a_game_time, Model.Position);

            #region SOUND UPDATE

            // Cue variables are touched only while alive; Die pauses both cues and the first
            // living frame after Respawn resumes them.
            if (m_reactor_cue != null && !m_reactor_cue.IsDisposed && Alive)
            {
                if (m_reactor_cue.IsPaused)
                {
                    m_reactor_cue.SetVariable("EngineSpeed", m_engine_speed);
                    m_reactor_cue.Resume();
                }
                else
                {
                    // Engine speed decays by 0.01 per frame toward a floor of 0.01, while thrust
                    // raises it by 0.02 per call, so it settles where input balances decay.
                    m_engine_speed -= 0.01f;

                    if (m_engine_speed < 0.01f)
                        m_engine_speed = 0.01f;

                    m_reactor_cue.SetVariable("EngineSpeed", m_engine_speed);
                }
            }

            // The nozzle cue only reads engine speed; the decay is applied once, in the reactor
            // branch.
            if (m_nozzle_cue != null && !m_nozzle_cue.IsDisposed && Alive)
            {
                if (m_nozzle_cue.IsPaused)
                {
                    m_nozzle_cue.SetVariable("EngineSpeed", m_engine_speed);
                    m_nozzle_cue.Resume();
                }
                else
                {
                    m_nozzle_cue.SetVariable("EngineSpeed", m_engine_speed);
                }
            }

            #endregion

            base.Update(a_game_time);
        }

        #endregion

        #region DIE - RESPAWN METHODS

        /// <summary>
        /// Marks the ship dead and starts the death timeline that Update runs; subclasses call this
        /// last, after their own work.
        /// </summary>
        public virtual void Die(GameTime a_game_time)
        {
            m_alive = false;

            // At this point the emitter still points at the leak system, so a leak effect plays
            // during the 2000 ms before the explosion.
            m_explosion_emitter.Start(Model.Position, a_game_time);
            m_dead_time = 0.0;

            // Engine speed drops to zero so the sound and trails restart from silence after
            // respawn.
            m_engine_speed = 0.0f;

            if (m_reactor_cue != null)
                m_reactor_cue.Pause();

            if (m_nozzle_cue != null)
                m_nozzle_cue.Pause();
        }

        /// <summary>
        /// Méthode qui fait réapparaître le vaisseau 5 secondes après sa "mort"
        /// </summary>
        public virtual void Respawn()
        {
            // Damage is cleared here but life is not, so the ship comes back with full health as
            // set by its constructor.
            m_collision.m_body.Velocity = Vector3.Zero;
            m_model.Visible = true;
            m_collision.Activated = true;
            m_damages = 0.0;

            m_explosion_emitter.System = m_leak_system;

            m_alive = true;
            m_exploded = false;
        }

        #endregion

        #region MOVEMENT METHODS
        /// <summary>
        /// Méthode qui permet au vaisseau de se déplacer lentement vers l'avant.
        /// La poussée est spécifiée lors de la création du vaisseau.
        /// </summary>
        /// <param name="a_stickValue">Valeur du joystick du joueur</param>
        public virtual void GoSlowlyForward(float a_stickValue)
        {
            Vector3 direction = m_collision.GetAxisVector(2u);
            // Slow thrust is two thirds of full thrust and raises engine speed only up to half the
            // stick value.
            m_collision.m_body.AddForce(direction * a_stickValue * (float)m_thrust * (2.0f / 3.0f));
            m_collision.m_body.Activated = true;

            // mise à jour du bruit du vaisseau
            if (a_stickValue * 0.5f > m_engine_speed)
                m_engine_speed += 0.02f;
        }

        /// <summary>
        /// Méthode qui permet au vaisseau de se déplacer vers l'avant à une certaine vitesse.
        /// Cette dernière est spécifiée lors de la création du vaisseau.
        /// </summary>
        /// <param name="a_triggerValue">Valeur de la gachette du joueur</param>
        public virtual void GoForward(float a_triggerValue)
        {
            Vector3 direction = m_collision.GetAxisVector(2u);
            m_collision.m_body.AddForce(direction * a_triggerValue * (float)m_thrust );
            m_collision.m_body.Activated = true;
            
            // mise à jour du bruit du vaisseau
            if (a_triggerValue > m_engine_speed)
                m_engine_speed += 0.02f;
        }

        /// <summary>
        /// Méthode qui permet au vaisseau de se déplacer lentement vers l'arrière.
        /// La poussée est spécifiée lors de la création du vaisseau.
        /// </summary>
        /// <param name="a_stickValue">Valeur du joystick du joueur</param>
        public void GoSlowlyBackward(float a_stickValue)
        {
            Vector3 direction = m_collision.GetAxisVector(2u);

            // The force runs along the same axis as forward thrust and gets no sign flip here, so
            // direction comes only from the sign of the stick value.
            m_collision.m_body.AddForce(direction * a_stickValue * (float)m_thrust * (2.0f / 3.0f) );
            m_collision.m_body.Activated = true;
        }

        /// <summary>
        /// Méthode qui permet au vaisseau de se déplacer vers l'arrière à une certaine vitesse.
        /// Cette dernière est spécifiée lors de la création du vaisseau.
        /// </summary>
        /// <param name="a_triggerValue">Valeur de la gachette du joueur</param>
        public void GoBackward(float a_triggerValue)
        {
            Vector3 direction = m_collision.GetAxisVector(2u);
            // Backward thrust is the forward force negated; unlike forward thrust it leaves engine
            // speed unchanged.
            m_collision.m_body.AddForce(direction * a_triggerValue * (float)m_thrust * (-1) );
            m_collision.m_body.Activated = true;
        }

        /// <summary>
        /// Méthode qui provoque un freinage du vaisseau
        /// </summary>
        public void Brake()
        {
            // Each call keeps 98% of velocity, so about 34 calls halve the speed.
            m_collision.m_body.Velocity *= 0.98f;
        }

        /// <summary>
        /// Méthode qui permet d'effectuer un mouvement latéral au vaisseau.
        /// </summary>
        /// <param name="a_stickValue">Valeur du joystick : son signe donne le côté du mouvement</param>
        public void Straff(float a_stickValue)
        {
            Vector3 direction = m_collision.GetAxisVector(0u);

            m_collision.m_body.AddForce(direction * a_stickValue * (float)m_thrust );
            m_collision.m_body.Activated = true;
        }

        /// <summary>
        /// Méthode qui permet au vaisseau de tourner à gauche ou à droite
        /// </summary>
        /// <param name="a_stickValue">Valeur du joystick : son signe donne le sens de la rotation</param>
        public void Yaw(float a_stickValue)
        {
            // One call at full stick and coefficient 1 turns by pi/64, about 2.8 degrees; the yaw
            // angle is negated, unlike pitch and roll.
            Matrix yaw_matrix = Matrix.CreateRotationY(-a_stickValue * m_turning_coefficient * (float)Math.PI / 64);
            Quaternion yaw_quaternion = Quaternion.CreateFromRotationMatrix(yaw_matrix);

            // The rotation is multiplied onto the body orientation, so it applies around the
            // ship's own axis.
            m_collision.m_body.Orientation *= yaw_quaternion;
            m_collision.m_body.Activated = true;
        }

        /// <summary>
        /// Méthode qui permet d'orienter le vaisseau vers le haut et vers le bas
        /// </summary>
        /// <param name="a_stickValue">Valeur du joystick : son signe donne le sens de la rotation</param>
        public void Pitch(float a_stickValue)
        {
            Matrix pitch_matrix = Matrix.CreateRotationX(a_stickValue * m_turning_coefficient * (float)Math.PI / 64);
            Quaternion pitch_quaternion = Quaternion.CreateFromRotationMatrix(pitch_matrix);

            m_collision.m_body.Orientation *= pitch_quaternion;
            m_collision.m_body.Activated = true;
        }

        /// <summary>
        /// Méthode qui permet au vaisseau de rouler
        /// </summary>
        /// <param name="a_direction">Valeur du joystick : son signe donne le sens du roulis</param>
        public void Roll(float a_direction)
        {
            Matrix roll_matrix = Matrix.CreateRotationZ(a_direction * m_turning_coefficient * (float)Math.PI / 64);
            Quaternion roll_quaternion = Quaternion.CreateFromRotationMatrix(roll_matrix);

            m_collision.m_body.Orientation *= roll_quaternion;
            m_collision.m_body.Activated = true;
        }

        #endregion

        #region Change Damages - Lose Life

        /// <summary>
        /// Méthode qui ajoute des dégâts au vaisseau
        /// </summary>
        /// <param name="amount">Montant des dégâts</param>
        public virtual void GetDamages(double amount, GameTime a_game_time)
        {
            // Damage piles up with no upper limit; the ship dies once the total reaches Life, and
            // a dead ship hit again does not call Die again.
            m_damages += amount;

            if (m_alive && m_damages >= m_life)
                Die(a_game_time);
        }

        #endregion

        #region DRAWABLE METHODS

        public void Draw(GameTime a_game_time, int a_split_screen_index)
        {
        }

        #endregion

        public void ResetCounters()
        {
        }

        #endregion
    }
}
