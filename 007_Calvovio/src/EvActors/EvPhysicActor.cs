/*
 * Ties a model to a rigid body: each Update copies the body's transform into the model's World
 * matrix, so the model is drawn where the physics places it.
 */
using Calvovio.EvGraphics;
using Calvovio.EvPhysics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace Calvovio.EvActors
{
    internal class EvPhysicActor
    {
        private EvModel m_model;
        private EvRigidBody m_rigid_body;
        
        public EvModel Model
        {
            get { return m_model; }
            set { m_model = value; }
        }

        public EvRigidBody RigidBody
        {
            get { return m_rigid_body; }
            set { m_rigid_body = value; }
        }

        private EvPhysicActor(string a_model_name, ContentManager a_content, EvEngine an_engine)
        {
            an_engine.CreateModel(a_model_name, a_content);
        }

        public void Update(GameTime a_gameTime)
        {
            // Both Model and RigidBody must be set before the first Update; data flows one way
            // only, from physics to graphics.
            m_model.World = m_rigid_body.Transform;
        }
    }
}
