using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Calvovio.EvHelpers;


namespace Calvovio.EvPhysics
{
    /// <summary>
    /// Base for every collision shape: ties one rigid body to friction, restitution, a type tag and
    /// two collision callbacks, and caches the world transform used by collision tests.
    /// </summary>
    public class EvCollisionPrimitive : IDisposable
    {
        public enum CollisionPrimitiveID {NO_ID = 0, GUARD_RAILS_ID = 1, ROAD_ID = 2};

        public delegate void OnCollideAgainstPlaneCB( EvCollisionPlane a_colliding_plane, Vector3 a_contact_point, Vector3 a_contact_normal, GameTime a_game_time );
        public delegate void OnCollideAgainstBoxCB( EvCollisionBox a_colliding_box, Vector3 a_contact_point, Vector3 a_contact_normal, GameTime a_game_time );

        private OnCollideAgainstPlaneCB m_on_collide_against_plane;
        private OnCollideAgainstBoxCB m_on_collide_against_box;

        #region GETTERS_AND_SETTERS
        public EvCollisionPrimitive.OnCollideAgainstPlaneCB OnCollideAgainstPlane
        {
            get { return m_on_collide_against_plane; }
            // The setter adds to the delegate rather than replacing it, so each assignment
            // subscribes one more handler; assigning null leaves earlier handlers in place.
            set { m_on_collide_against_plane += value; }
        }

        public EvCollisionPrimitive.OnCollideAgainstBoxCB OnCollideAngainstBox
        {
            get { return m_on_collide_against_box; }
            // Same additive behaviour as the plane callback: assigning a handler twice makes it
            // run twice per contact.
            set { m_on_collide_against_box += value; }
        }

        // Needs to recalculate it at the beginning of each physics update
        protected Matrix m_transform;

        // For simplicity purposes this variable was made public...
        public Matrix m_offset = Matrix.Identity;

        // This rigid-body that this collision primitive is representing...
        public EvRigidBody m_body;

        /// <summary>
        /// Reads and writes straight through to the body, so this throws if no body has been
        /// attached yet.
        /// </summary>
        public bool Activated
        {
            get { return m_body.Activated; }
            set { m_body.Activated = value; }
        }

        // This collision-primitive's ID of its type...
        protected CollisionPrimitiveID m_collision_id;
        public CollisionPrimitiveID CollisionID
        {
            get { return m_collision_id; }
            set { m_collision_id = value; }
        }

        // Holds the friction of the primitive
        protected float m_friction;
        public float Friction
        {
            get { return m_friction; }
            set { m_friction = value; }
        }

        // Holds the restitution of the primitive
        protected float m_restitution;
        public float Restitution
        {
            get { return m_restitution; }
            set { m_restitution = value; }
        }

        #endregion GETTERS_AND_SETTERS

        // Calculates the world transform from the body transform and the offset
        public void CalculateInternals()
        {
            // Offset first, then the body transform, so the offset is applied in the body's local
            // space before the body transform; swapping the order gives a different world
            // transform for any non-identity offset.
            m_transform = m_offset * m_body.Transform;
        }

        // Activates a rigid body by setting its acceleration and velocity from outside
        public void Activate(Vector3 an_acceleration, Vector3 a_speed)
        {
            // Acceleration is replaced outright but the speed is added to whatever velocity the
            // body already has.
            m_body.Acceleration = an_acceleration;
            m_body.AddVelocity(a_speed);
            this.Activated = true;
        }

        public void Dispose()
        {
            
        }

        #region DIRECTION_VECTORS

        // Get individual vectors based on an index (0 = right, 1 = up, 2 = backward, 3 = translation/position)
        public Vector3 GetAxisVector(uint i)
        {
            // Only 0 to 3 are valid; any other index throws.
            switch (i)
            {
                case 0: return m_transform.Right;
                case 1: return m_transform.Up;
                case 2: return m_transform.Backward;
                case 3: return m_transform.Translation;
                default: throw new IndexOutOfRangeException();
            }
        }

        public Matrix Transform { get { return m_transform; } }

        public Vector3 Right { get { return m_transform.Right; } }

        public Vector3 Up { get { return m_transform.Up; } }

        public Vector3 Forward { get { return m_transform.Forward; } }

        #endregion DIRECTION_VECTORS

        internal void ExecuteOnCollideAgainstPlaneCB( EvCollisionPlane a_colliding_plane, Vector3 a_collision_point, Vector3 a_collision_normal, GameTime a_game_time )
        {
            // Nothing happens when no handler is subscribed.
            if ( m_on_collide_against_plane != null )
            {
                m_on_collide_against_plane( a_colliding_plane, a_collision_point, a_collision_normal, a_game_time );
            }
        }

        internal void ExecuteOnCollideAgainstBoxCB( EvCollisionBox a_colliding_box, Vector3 a_collision_point, Vector3 a_collision_normal, GameTime a_game_time )
        {
            if ( m_on_collide_against_box != null )
            {
                m_on_collide_against_box( a_colliding_box, a_collision_point, a_collision_normal, a_game_time );
            }
        }

        /// <summary>
        /// Calls to this method are dropped entirely from builds without DEBUG, so nothing in it
        /// can be relied on in release.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public virtual void RenderDebug(bool a_fill_mode)
        {
            throw new NotImplementedException();
        }

        // Sets the inertia tensor based on a cylinder
        public void SetCylinderInertiaTensor(float a_radius, float a_length, float a_mass)
        {
            // get the inertia tensor components
            float lValue1 = (0.25f * a_mass * (a_radius * a_radius)) + ((1.0f / 12.0f) * a_mass * (a_length * a_length));
            // Along the cylinder's own axis (z) the moment is half m r squared; the x and y values
            // above add the length term. Example: mass 2, radius 1, length 3 gives 0.25*2*1 +
            // 2*9/12 = 2.0 for x and y, and 1.0 for z.
            float lValue2 = 0.5f * a_mass * (a_radius * a_radius);

            // set the matrix
            SetInertiaTensor(lValue1, lValue1, lValue2);
        }

        public void SetInertiaTensor(float a_ix, float a_iy, float a_iz)
        {
            Matrix lMatrix;
            // Only the diagonal is filled, so the tensor assumes the shape's local axes are its
            // principal axes.
            EvMathHelper.SetInertiaTensorCoeffs(out lMatrix, a_ix, a_iy, a_iz);
            this.m_body.InertiaTensor = lMatrix;
        }

        public virtual float GetVolume()
        {
            // Subclasses that do not override this throw when asked for a volume.
            throw new NotImplementedException();
        }

        internal void ClearForcesAndTorques()
        {
            m_body.ClearForcesAndTorques();
        }
    }
}
