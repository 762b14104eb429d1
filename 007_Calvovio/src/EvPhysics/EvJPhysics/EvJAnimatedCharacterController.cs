/*
 * Drives a physics body from an animated avatar's motion, so the body follows the animation
 * instead of being pushed by forces. As a JigLibX controller, UpdateController runs with each
 * physics step. Each call turns the avatar's movement since the previous step into a velocity.
 * Initialize must run before the first update because it supplies the body, and the Avatar setter
 * must run before UseRootBone because that setter reads the avatar.
 */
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

using Calvovio.EvDebug;
using Calvovio.EvGameEntity;
using Calvovio.EvGameEntity.EvAvatar;
using Calvovio.EvInput;
using Calvovio.EvHelpers;
using Calvovio.EvGraphics;
using EvSharedStruct;

namespace Calvovio.EvPhysics.EvJPhysics
{
    /// <summary>
    /// Character controller that use animation for the movements.
    /// </summary>
    public class EvJAnimatedCharacterController : Controller
    {
        private Body m_body;
        private EvAvatar m_avatar;
        /// <summary>
        /// Avatar position seen in the previous step. It is the reference the next step's movement
        /// is measured from.
        /// </summary>
        private Vector3 m_old_pos;

        private bool m_use_root_bone;
        public bool UseRootBone
        {
            set
            {
                // Switching the source also resets m_old_pos from that same source, so the next
                // step doesn't see one large jump between the two sources.
                m_use_root_bone = value;

                // Update the old position to the correct "start"
                if (m_use_root_bone)
                    m_old_pos = m_avatar.RootBonePosition;
                else
                    m_old_pos = m_avatar.Position;
            }
        }

        public EvJAnimatedCharacterController()
            : base()
        {
            
        }

        public EvAvatar Avatar
        {
            set
            {
                m_avatar = value;
                // The root bone is always used as the start here, whatever the mode. Setting
                // UseRootBone afterwards re-seeds the start from the chosen source.
                m_old_pos = m_avatar.RootBonePosition;
            }
        }

        /// <summary>
        /// Initialize the animated character controller
        /// </summary>
        /// <param name="a_physic_entity">physic entity whose body follows the avatar</param>
        public void Initialize(EvJPhysicEntity a_physic_entity)
        {
            EnableController();
            m_body = a_physic_entity.PhysicObject.Body;
            // With gravity turned off and velocity overwritten on every step, the body's motion
            // comes from the animation.
            m_body.Mass = 100.0f;

            m_body.ApplyGravity = false;
        }

        public override void UpdateController(float dt)
        {
            if (m_avatar != null)
            {
                // The body is woken on each step so that a deactivated body still takes the new
                // velocity.
                if (!m_body.IsActive)
                    m_body.SetActive();

                // Calculate movement
                
                Vector3 new_pos;
                if (m_use_root_bone)
                    new_pos = m_avatar.RootBonePosition;
                else
                    new_pos = m_avatar.Position;

                Vector3 movement = new_pos - m_old_pos;
                // Root-bone positions are in the avatar's own frame: the body moves by their world offset.
                if (m_use_root_bone)
                    movement = Vector3.TransformNormal(movement, m_avatar.World);

                // Dividing by the step length makes the body cover the animated displacement
                // within this step. For example, 0.02 units of movement over a 0.004 s step gives
                // 5 units per second.
                Vector3 velocity = movement / dt;

                m_body.Velocity = velocity;

                // Forcing the identity orientation keeps collisions from tipping or spinning the
                // body.
                m_body.Orientation = Matrix.Identity; // No rotation

                m_old_pos = new_pos;
            }
        }
    }
}
