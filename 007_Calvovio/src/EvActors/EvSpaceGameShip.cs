using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Calvovio.EvGraphics;
using Calvovio.EvGraphics.EvParticles;
using Calvovio.EvInput;

#region DOCUMENTATION EN FRANÇAIS
/*
    Cette classe permet de définir un vaisseau utilisé pour le jeu en lui-même.
    
    Elle permet de définir une mort à ce vaisseau avec un temps de respawn spécifique pour cellui-ci.
*/
#endregion

namespace Calvovio.EvActors
{
/// <summary>
/// Classe qui définit les vaisseaux du jeu
/// </summary>
    public class EvSpaceGameShip : EvShip
    {
        #region ATTRIBUTES

        #region Nom et identifiant

        /// <summary>
        /// Booléen qui permet de savoir si le Vaisseau est le vaisseau propre au joueur
        /// </summary>
        bool m_is_player;

        /// <summary>
        /// Chaîne qui permet de savoir à quelle flote appartien le vaisseau
        /// </summary>
        string m_side;

        #endregion

        #region Tournoiement du vaisseau

        /// <summary>
        /// These rotation matrices start as identity and are scaled in place by Update whenever
        /// their coefficient is non-zero.
        /// </summary>
        Matrix m_yaw_matrix = Matrix.Identity;
        Matrix m_pitch_matrix = Matrix.Identity;
        Matrix m_roll_matrix = Matrix.Identity;

        /// <summary>
        /// Coefficient de rotation en yaw
        /// </summary>
        float m_yaw_coefficient;

        /// <summary>
        /// Coefficient de rotation en pitch
        /// </summary>
        float m_pitch_coefficient;

        /// <summary>
        /// Coefficient de rotation en roll
        /// </summary>
        float m_roll_coefficient;

        #endregion

        #region Ship's Projectiles

        /// <summary>
        /// Entier qui contient le nombre de roquettes restantes pour le vaisseau
        /// </summary>
        int m_rockets_number;

        /// <summary>
        /// Entier qui contient le nombre maximum de roquettes pour le vaisseau
        /// </summary>
        int m_max_rockets;

        #endregion

        #region Gestion de la caméra

        /// <summary>
        /// Position "Intérieur" de la camera (Permet de voir l'intérieur du vaisseau pour le vaisseau)
        /// </summary>
        Vector3 m_inside_camera_position;

        /// <summary>
        /// Position "Proche" de la camera (Permet de voir la vue en troisième personne avec la caméra près du vaisseau)
        /// </summary>
        Vector3 m_near_camera_position;

        /// <summary>
        /// Position "Loin" de la camera (Permet de réaliser un zoom afin de voir la scène de plus loin.)
        /// </summary>
        Vector3 m_far_camera_position;

        /// <summary>
        /// Position "Zoom" de la Camera (Permet de se rapprocher du vaisseau dans un mode vue en troisième personne)
        /// </summary>
        Vector3 m_zoom_position;

        #endregion


        #region Calcul d'une vibration

        /// <summary>
        /// Durée de la vibration (en ms)
        /// </summary>
        double m_time_vibrating;

        /// <summary>
        /// Temps total écoulé depuis le début de la vibration (en ms)
        /// </summary>
        double m_elapsed_time_vibrating;

        #endregion calcul d'une vibration

        #region Gestion de la réparation

        /// <summary>
        /// Double qui permet de définir le temps à partir duquel la réparation est faite automatiquement le vaisseau.
        /// </summary>
        double m_time_for_repair;

        /// <summary>
        /// Double qui permet de connaître le temps écoulé depuis la dernière réparation
        /// </summary>
        double m_elapsed_reparation_time;
        #endregion

        #region Spawn

        /// <summary>
        /// Matrice du point d'apparition du vaisseau quand il est mort.
        /// </summary>
        Matrix m_spawn_matrix;

        #endregion

        #region Trainée de particules

        EvParticlesSystem m_SystemStardust;
        EvParticlesEmitter m_EmitterWing1;
        EvParticlesEmitter m_EmitterWing2;

        #endregion

        /// <summary>
        /// Liste contenant les vaisseaux ennemis du Ship
        /// </summary>
        List<EvSpaceGameShip> m_opponent_ships;

        #endregion

        #region PROPERTIES

        #region Accesseurs aux attributs

        /// <summary>
        /// Camp du vaisseau
        /// </summary>
        public string Side
        {
            get { return m_side; }
            set { m_side = value; }
        }

        /// <summary>
        /// Nombre de roquettes maximales pour le vaisseau
        /// </summary>
        public int MaxRockets
        {
            get { return m_max_rockets; }
            set { m_max_rockets = value; }
        }

        /// <summary>
        /// Nombre de roquettes disponibles pour le vaisseau
        /// </summary>
        public int RocketsNumber
        {
            get { return m_rockets_number; }
            set { m_rockets_number = value; }
        }

        /// <summary>
        /// Position à l'intérieur du vaisseau où se trouvera la caméra
        /// </summary>
        public Vector3 InsideCameraPosition
        {
            get { return m_inside_camera_position; }
            set { m_inside_camera_position = value; }
        }

        /// <summary>
        /// Position proche du vaisseau où se trouvera la caméra en troisième personne
        /// </summary>
        public Vector3 NearCameraPosition
        {
            get { return m_near_camera_position; }
            set { m_near_camera_position = value; }
        }

        /// <summary>
        /// Position éloignée du vaisseau où se trouvera la caméra en troisième personne
        /// </summary>
        public Vector3 FarCameraPosition
        {
            get { return m_far_camera_position; }
            set { m_far_camera_position = value; }
        }

        /// <summary>
        /// Position de zoom du vaisseau où se trouvera la caméra en troisième personne
        /// </summary>
        public Vector3 ZoomPosition
        {
            get { return m_zoom_position; }
            set { m_zoom_position = value; }
        }

        /// <summary>
        /// Methode permettement de connaître la liste des cibles du vaisseau
        /// </summary>
        public virtual List<EvSpaceGameShip> Opponents
        {
            get { return m_opponent_ships; }
            set { m_opponent_ships = value; }
        }

        /// <summary>
        /// Accesseur pour visualiser si le vaisseau est le vaisseau du joueur
        /// </summary>
        public bool IsPlayer
        {
            get { return m_is_player; }
            set { m_is_player = value; }
        }

        /// <summary>
        /// Propriété permettant d'initialiser le temps de réparation du vaisseau
        /// </summary>
        public double TimeForRepair
        {
            set { m_time_for_repair = value; }
        }

        /// <summary>
        /// Propriété permettant d'initialiser le temps écoulé depuis la dernière réparation du vaisseau
        /// </summary>
        public double ElapsedReparationTime
        {
            set { m_elapsed_reparation_time = value; }
        }

        /// <summary>
        /// Propriété permettant de connaître le temps depuis le dernier tir de fusée (en %)
        /// </summary>
        public virtual double RocketCooldown
        {
            get { return 0.0; }
        }

        /// <summary>
        /// Emplacement de départ du vaisseau
        /// </summary>
        public Matrix SpawnMatrix
        {
            get { return m_spawn_matrix; }
            set { m_spawn_matrix = value; }
        }

        #endregion

        #endregion

        #region CONSTRUCTOR

        public EvSpaceGameShip(EvEngine an_engine, ContentManager a_content_manager)
            : base(an_engine, a_content_manager)
        {
            // Both wing emitters share one stardust particle system.
            m_SystemStardust = Engine.CreateParticleSystem("car_trail01", a_content_manager);
            m_EmitterWing1 = new EvParticlesEmitter(m_SystemStardust);
            m_EmitterWing2 = new EvParticlesEmitter(m_SystemStardust);
            
            m_opponent_ships = new List<EvSpaceGameShip>();
        }

        #endregion

        #region METHODS

        #region Initialize - LoadContent - UpdateParticles - Update - Draw

        public override void Initialize()
        {
            // Emitters start at fixed offsets of 4 units to each side and 5 units along -Z from
            // the ship, transformed by its current world matrix.
            m_EmitterWing1.Orientation = Model.World;
            Matrix world_matrix = Matrix.CreateTranslation(new Vector3(-4, 0, -5)) * Model.World;
            m_EmitterWing1.Start(world_matrix.Translation, new GameTime());


            m_EmitterWing2.Orientation = Model.World;
            world_matrix = Matrix.CreateTranslation(new Vector3(4, 0, -5)) * Model.World;
            m_EmitterWing2.Start(world_matrix.Translation, new GameTime());

            base.Initialize();
        }

        protected override void LoadContent()
        {
            base.LoadContent();
        }

        public override void UpdateParticles(GameTime a_game_time)
        {
           
            // Only visible if the velocity != 0.0

            if (Collision.m_body.Velocity.Length() > 0.0)
            {
                Matrix mat = Matrix.CreateTranslation(new Vector3(-4, 0, -5)) * Model.World;
                m_EmitterWing1.Update(a_game_time, mat.Translation);

                mat = Matrix.CreateTranslation(new Vector3(4, 0, -5)) * Model.World;
                m_EmitterWing2.Update(a_game_time, mat.Translation);
            }
            
        }

        /// <summary>
        /// Méthode qui amortit les rotations du vaisseau, arrête la vibration de la manette du joueur
        /// et répare automatiquement le vaisseau.
        /// </summary>
        /// <param name="a_game_time">GameTime du jeu</param>
        public override void Update(GameTime a_game_time)
        {
            // Each frame divides the rotation coefficients by 1.3 and sets them to zero below
            // 0.05, e.g. 1.0 reaches zero after about 12 frames.
            m_yaw_coefficient /= 1.3f;
            m_pitch_coefficient /= 1.3f;
            m_roll_coefficient /= 1.3f;

            if (m_yaw_coefficient < 0.05f)
                m_yaw_coefficient = 0.0f;

            if (m_pitch_coefficient < 0.05f)
                m_pitch_coefficient = 0.0f;

            if (m_roll_coefficient < 0.05f)
                m_roll_coefficient = 0.0f;

            Quaternion action_quaterion;

            if (m_yaw_coefficient != 0.0f)
            {
                // Scaling the matrix by the coefficient compounds from frame to frame.
                m_yaw_matrix *= m_yaw_coefficient;
                action_quaterion = Quaternion.CreateFromRotationMatrix(m_yaw_matrix);
                Collision.m_body.Orientation *= action_quaterion;
            }

            if (m_pitch_coefficient != 0.0f)
            {
                m_pitch_matrix *= m_pitch_coefficient;
                action_quaterion = Quaternion.CreateFromRotationMatrix(m_pitch_matrix);
                Collision.m_body.Orientation *= action_quaterion;
            }

            if (m_roll_coefficient != 0.0f)
            {
                m_roll_matrix *= m_roll_coefficient;
                action_quaterion = Quaternion.CreateFromRotationMatrix(m_roll_matrix);
                Collision.m_body.Orientation *= action_quaterion;
            }

            if (IsPlayer)
            {
                // Vibration has no other timer; it is stopped only here, on the first frame after
                // its duration has passed.
                m_elapsed_time_vibrating += a_game_time.ElapsedGameTime.TotalMilliseconds;

                if (m_elapsed_time_vibrating > m_time_vibrating)
                {
                    EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).SetVibration(0.0f, 0.0f, 0.0f);
                }
            }

            // Repair counts time even while dead, but damage only drops while alive; the Damages
            // setter keeps the value from going below zero.
            m_elapsed_reparation_time += a_game_time.ElapsedGameTime.TotalMilliseconds;

            // A repair time of zero or less turns self-repair off.
            if ((m_time_for_repair > 0.0) && (m_elapsed_reparation_time > m_time_for_repair) && Alive)
            {
                Damages -= 1.0;

                m_elapsed_reparation_time = 0.0;
            }

            base.Update(a_game_time);
        }

        #endregion

        #region MOVEMENT METHODS

        /// <summary>
        /// Méthode qui permet au vaisseau de se déplacer vers l'avant à une certaine vitesse.
        /// Cette dernière est spécifiée lors de la création du vaisseau.
        /// </summary>
        /// <param name="a_triggerValue">Valeur de la gachette que le joueur appuie</param>
        public override void GoForward(float a_triggerValue)
        {
            base.GoForward(a_triggerValue);
        }

        #endregion

        #region Change Damage - Lose Life

        public override void Die(GameTime a_game_time)
        {
            if (IsPlayer)
            {
                // Death vibration lasts 3000 ms and overrides any hit vibration still running.
                m_time_vibrating = 3.0 * 1000.0;
                m_elapsed_time_vibrating = 0.0;
                EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).SetVibration(1.0f, 0.5f, 1.0f);
            }

            base.Die(a_game_time);
        }

        /// <summary>
        /// Méthode qui replace le vaisseau à sa position initiale après 5 secondes de sa "mort"
        /// </summary>
        public override void Respawn()
        {
            // The spawn pose is written to the physics body before base.Respawn; the model picks
            // it up from the body in the next Update.
            m_rockets_number = m_max_rockets;

            Collision.m_body.Orientation = Quaternion.CreateFromRotationMatrix(m_spawn_matrix);
            Collision.m_body.Position = m_spawn_matrix.Translation;

            base.Respawn();
        }

        #endregion

        #region Utilisation des Armes

        /// <summary>
        /// Méthode permettant d'utiliser les armes primaires du vaisseau
        /// </summary>
        public virtual void MainFire()
        {
        }

        /// <summary>
        /// Méthode permettant d'utiliser les armes secondaires du vaisseau
        /// </summary>
        public virtual void AuxiliaryFire()
        {
        }

        #endregion

        #region Change Damages - Lose Life

        /// <summary>
        /// Méthode qui ajoute des dégâts au vaisseau
        /// </summary>
        /// <param name="amount">Montant des dégâts</param>
        public override void GetDamages(double amount, GameTime a_game_time)
        {
            // A hit vibrates for 500 ms, and only while alive, so a hit on a wreck does not cut
            // short the longer death vibration.
            if (IsPlayer && Alive)
            {
                m_time_vibrating = 0.5 * 1000.0;
                m_elapsed_time_vibrating = 0.0;
                EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).SetVibration(0.0f, 0.5f, 1.0f);
            }

            base.GetDamages(amount, a_game_time);
        }

        #endregion

        #endregion
    }
}
