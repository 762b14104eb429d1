/*
 * Ties a physics object to an optional render model as a game component, so the engine can update,
 * place and edit a simulated body. The physics object is handed in already built, while the
 * constructor loads the model only when a model name is given. Most setters forward straight to
 * the physics object or its JigLibX body. Each Update copies the body's current orientation and
 * position into the model's world matrix, which keeps the drawn mesh on the simulated body. The
 * editor members take the editable position from the body.
 */
using System;
using JigLibX.Physics;
using JigLibX.Collision;
using Microsoft.Xna.Framework;

using Calvovio.EvPhysics.EvJPhysics;
using Microsoft.Xna.Framework.Content;
using Calvovio.EvGraphics;
using Calvovio.EvHelpers;
using EvSharedStruct;

namespace Calvovio.EvGameEntity
{
    public class EvJPhysicEntity : DrawableGameComponent, IEvDrawableComponent, IEvEditable
    {
        /// <summary>
        /// Null when the entity was created with an empty model name; Update then skips the model,
        /// but BoundingSphere and World read it directly.
        /// </summary>
        private EvModel m_model = null;
        /// <summary>
        /// Added to the body position after the rotation is applied, so it shifts the model in
        /// world space and is not turned with the body.
        /// </summary>
        private Vector3 m_model_offset = Vector3.Zero;

        private EvJPhysicObject m_physic_object = null;

        public bool Immovable
        {
            set { m_physic_object.Immovable = value; }
        }

        public bool IsActive
        {
            get { return m_physic_object.IsActive; }
        }

        public float Mass
        {
            set { m_physic_object.Mass = value; }
        }

        public EvModel Model
        {
            get { return m_model; }
        }

        public Vector3 Offset
        {
            set { m_model_offset = value; }
        }

        internal EvJPhysicObject PhysicObject
        {
            get { return m_physic_object; }
        }

        public Vector3 Velocity
        {
            set
            {
                // The body is woken first so that the new velocity takes effect even if the body
                // had been deactivated while at rest.
                m_physic_object.Body.SetActive();
                m_physic_object.Body.Velocity = value;
            }
        }

        public EvJPhysicEntity(string a_model_name,
                                ContentManager a_content,
                                EvEngine a_engine,
                                bool a_loaded_from_editor,
                                EvJPhysicObject a_physic_object)
            : base(a_engine.Game)
        {
            m_physic_object = a_physic_object;

            // An empty name gives a physics-only entity with no model, as the bowling pin tests do
            // for their floor.
            if (a_model_name != "")
                m_model = a_engine.CreateModel(a_model_name,
                    a_content,
                    a_loaded_from_editor);
        }

        public void ApplyLocalTranslation(Vector3 a_translation)
        {
            m_physic_object.ApplyLocalTranslation(a_translation);
        }

        public void AddCollisionCB(CollisionCallbackFn a_cb)
        {
            // Adds to the skin's delegate chain, so every callback added stays subscribed
            // alongside the earlier ones.
            m_physic_object.Body.CollisionSkin.callbackFn += a_cb;
        }

        public void AddNonCollidableEntity(EvJPhysicEntity a_physic_entity)
        {
            // The other entity's skin is registered only on this entity's skin.
            m_physic_object.AddNonCollidableObject(a_physic_entity.PhysicObject);
        }

        public override void Update(GameTime gameTime)
        {
            if (m_model != null)
            {
                // Rotation and translation come from the body on every frame. For example, with
                // position (2,0,0) and offset (0,1,0), the model sits at (2,1,0) whatever the
                // body's orientation.
                m_model.World =
                    m_physic_object.Rotation
                    * Matrix.CreateTranslation(this.Position + m_model_offset);
            }
           

            base.Update(gameTime);
            
           
        }

        public void SetDeactivationTime(float a_time)
        {
            m_physic_object.Body.SetDeactivationTime(a_time);
        }

        #region IEvDrawableComponent

        public BoundingSphere BoundingSphere
        {
            get { return m_model.BoundingSphere; }
        }

        public Matrix World
        {
            get { return m_model.World; }
        }

        public void Draw(GameTime a_game_time, int a_split_screen_index)
        {

        }

        #endregion

        #region IEvEditable Membres
        /// <summary>
        /// Reads and writes go to the physics object, which moves the body and keeps its
        /// orientation.
        /// </summary>
        public Vector3 Position
        {
            get
            {
                return m_physic_object.Position;
            }
            set
            {
                m_physic_object.Position = value;
            }
        }

        public IEvEditable SelectItem(Ray cursor_ray, out float? intersection_point)
        {
            intersection_point = null;
            return null;
        }

        public EvSharedEnum.EvEditorAxe SelectAxeOfSelectedItem(Ray cursor_ray, ref Matrix a_camera_matrix, float a_scale)
        {
            return default(EvSharedEnum.EvEditorAxe);
        }

        public IEvEditable DeleteSelectedTrackPoint(IEvEditable an_item_to_delete)
        {
            return null;
        }

        public void Move(EvSharedEnum.EvEditorAxe an_axe, float mouse_move)
        {
        }

        public IEvEditable Duplicate(Ray cursor_ray)
        {
            return null;
        }

        public void Rotate(EvSharedEnum.EvEditorAxe an_axe, float mouse_move)
        {
        }

        public string Name
        {
            get { return String.Empty; }
        }

        public float Yaw
        {
            get
            {
                return 0.0f;
            }
            set
            {
            }
        }

        public float Pitch
        {
            get
            {
                return 0.0f;
            }
            set
            {
                // The value goes into the first component of EulerRotation, which that setter
                // passes as yaw, and the other two angles are set to zero.
                m_physic_object.EulerRotation = new Vector3(value, 0.0f, 0.0f);
            }
        }

        public float Roll
        {
            get
            {
                return 0.0f;
            }
            set
            {
            }
        }

        #endregion

    }
}
