using System.Linq;
using JigLibX.Collision;
using JigLibX.Physics;
using JigLibX.Geometry;
using JigLibX.Math;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;

using Calvovio.EvInput;
using Calvovio.EvGraphics;
using Calvovio.EvDebug;
using Calvovio.EvHelpers;
using EvSharedStruct;

using System.Diagnostics;
using Calvovio.EvCameras;

namespace Calvovio.EvPhysics.EvJPhysics
{
    /// <summary>
    /// Base for all physics shapes: owns the body, its collision skin and an optional source model.
    /// </summary>
    public abstract class EvJPhysicObject
    {
        protected Body m_body;
        protected CollisionSkin m_collision_skin ;
        protected Model m_model;

        private float m_mass = 1;

        public Body Body
        {
            get { return m_body; }
        }

        public Vector3 EulerRotation
        {
            get 
            {
                // Returns yaw, pitch, roll in the same order the setter reads them.
                Matrix m = Rotation;

                float yaw = (float)System.Math.Atan2(m.M31, m.M33);
                float pitch = (float)System.Math.Asin(MathHelper.Clamp(-m.M32, -1f, 1f));
                float roll = (float)System.Math.Atan2(m.M12, m.M22);

                return new Vector3(yaw, pitch, roll);
            }
            set
            {
                // Components are read as yaw, pitch, roll in that order.
                Rotation = Matrix.CreateFromYawPitchRoll(value.X, value.Y, value.Z);
            }
        }

        public bool Immovable 
        {
            get { return m_body.Immovable; }
            set { m_body.Immovable = value; }
        }

        public bool IsActive
        {
            get { return m_body.IsActive; }
        }

        public float Mass
        {
            get { return m_mass; }
            set 
            {
                m_mass = value;

                // Mass is treated as a density over the skin's primitives, so the resulting body
                // mass depends on their volume.
                Vector3 com = SetMass(value);

                // Move the skin so that the center of mass is at the body origin
                if (m_collision_skin != null)
                {
                    // Each call shifts the skin again, so setting Mass twice shifts it twice.
                    m_collision_skin.ApplyLocalTransform(
                        new Transform(-com, Matrix.Identity));
                }
            }
        }

        public Vector3 Position
        {
            get { return m_body.Position; }
            // MoveTo keeps the current orientation; Rotation likewise keeps the current position.
            set { m_body.MoveTo(value, m_body.Orientation); }
        }

        public Matrix Rotation
        {
            get { return m_body.Orientation; }
            set { m_body.MoveTo(m_body.Position, value); }
        }

        public Vector3 Velocity
        {
            get { return m_body.Velocity; }
            set { m_body.Velocity = value; }
        }

        public EvJPhysicObject() { }

        public EvJPhysicObject(Model a_model) 
        {
            m_model = a_model;
        }

        internal void AddNonCollidableObject(EvJPhysicObject a_physic_object)
        {
            // Both objects need skins already built, or this throws.
            m_collision_skin.NonCollidables.Add(a_physic_object.m_collision_skin);
        }

        internal void ApplyLocalTranslation(Vector3 a_translation)
        {
            m_collision_skin.ApplyLocalTransform(
                new Transform(a_translation, Matrix.Identity));
        }

        [Conditional("DEBUG")]
        public virtual void DebugDraw() 
        {
            // The wireframe is only built and transformed; nothing here draws it.
            VertexPositionColor[] wireframe = m_collision_skin.GetLocalSkinWireframe();

            if (m_body.CollisionSkin != null)
                m_body.TransformWireframe(wireframe);
        }

        /// <summary>
        /// Initializes all members of the body
        /// </summary>
        protected void InitializeBody()
        {
            m_body = new Body();

            //All bodies have a default collision skin,
            //applied as they are constructed. Bodies don’t have primitives by default,
            //but collision primitives can be added to the skin afterwards. 
            m_collision_skin = new CollisionSkin(m_body);
            // The skin must be attached before EnableBody so the body enters collision with its
            // shape.
            m_body.CollisionSkin = m_collision_skin;

            //Activating the body means that JigLibX will treat it as a PhysicsSystem object,
            //which use forces etc when they are updated.
            m_body.EnableBody();
        }

        /// <summary>
        /// Although the entity's position and orientation are defined in the
        /// collision skin instead of the physics, hence the entity's overall
        /// Motion(which is its combined physics and collision transform) will be unaffected and the
        /// Position and Orientation members of the skin will be moved accordingly.
        /// </summary>
        public void OffSetModel(Vector3 a_position_offset, Matrix a_rotation_offset)
        {
            //Physic engine can either know the actual position and orientation of the
            //entity, or that of the collision model. 
            m_collision_skin.ApplyLocalTransform(
                new Transform(a_position_offset, a_rotation_offset));
        }

        /// <summary>
        /// Changes mass and inertia of the body and returns the center of mass
        /// </summary>
        protected Vector3 SetMass(float a_mass)
        {
            //The mass of a body (i.e. how the body reacts to forces)
            //is calculated from its collision skin
            
            //Get mass properties for objects
            PrimitiveProperties primitiveProperties =
                new PrimitiveProperties(
                PrimitiveProperties.MassDistributionEnum.Solid,
                PrimitiveProperties.MassTypeEnum.Density,
                m_mass);

            float m;
            Vector3 cm;
            Matrix it, itCom;
            // it is the inertia about the body origin; itCom, about the centre of mass, is not
            // used.
            m_collision_skin.GetMassProperties(primitiveProperties, out m, out cm, out it, out itCom);

            m_body.BodyInertia = it;
            m_body.Mass = m;

            return cm;
        }
    }
}
