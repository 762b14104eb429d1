/*
 * Links a Henge3D rigid body to an optional EvModel and copies the body's pose onto the model on
 * each update. The name-based constructor loads a model; Initialize then builds the body from the
 * RigidBodyModel the content pipeline stored in the model's Tag. The other constructor takes an
 * existing body and has no model, so the model work is skipped. Initialize adds the body to the
 * engine's PhysicThingManager on both paths. For the editor, Position reads and moves the body,
 * not the model.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using ZoomEngine.Animation;
using Calvovio.EvGraphics;
using Calvovio.EvCameras;
using Calvovio.EvInput;
using Henge3D.Physics;
using Henge3D;
using Production = System.Boolean;
using Calvovio.EvDebug;
using EvSharedStruct;
using static EvSharedStruct.EvSharedEnum;

namespace Calvovio.EvGameEntity
{
    public class EvHPhysicEntity : DrawableGameComponent,
        IEvDrawableComponent,
        IEvEditable
    {
        #region Public properties

        public bool IsActive
        {
            // Reads the body directly. With the model constructor, the body exists only after
            // Initialize, so this property and PhysicThing need Initialize first.
            get { return m_physic_object.IsActive; }
        }

        public RigidBody PhysicThing
        {
            get { return m_physic_object; }
        }

        public EvModel Model
        {
            get { return m_model; }
            set { m_model = value; }
        }

        /// <summary>
        /// Write-only. When a model exists, Initialize replaces any value set here with the model's
        /// root translation.
        /// </summary>
        public Vector3 Offset
        {
            set { m_model_offset = value; }
        }

        #endregion

        #region Private members

        private EvModel m_model;
        private Vector3 m_model_offset;
        private RigidBody m_physic_object;
        private EvEngine m_engine;
        #endregion

        #region Constructors

        public EvHPhysicEntity(string a_model_name, ContentManager a_content, EvEngine a_engine, bool a_loaded_from_editor)
            : base(a_engine.Game)
        {
            m_engine = a_engine;
            // An empty name creates no model, and Update and Initialize then skip all model
            // handling.
            if (a_model_name != "")
            {
                m_model = a_engine.CreateModel(a_model_name, a_content, a_loaded_from_editor);
            }
        }

        public EvHPhysicEntity(EvEngine a_engine, RigidBody a_physic_object)
            : base(a_engine.Game)
        {
            m_engine = a_engine;
            // The body is taken as given; Initialize only registers it, since there is no model to
            // build one from.
            m_physic_object = a_physic_object;
        }

        #endregion

        #region Public methods
 
        public override void Initialize()
        {
            if (m_model != null)
            {
                // The cast requires the model's Tag to hold a Henge3D RigidBodyModel; any other
                // Tag type throws an InvalidCastException.
                m_physic_object = new RigidBody((Henge3D.Pipeline.RigidBodyModel)m_model.Model.Tag);
                // The root bone translation becomes the offset between the body origin and the
                // model, used by Update each frame.
                m_model_offset = Model.Model.Root.Transform.Translation;
                m_model.Visible = ((Henge3D.Pipeline.RigidBodyModel)m_model.Model.Tag).Visible;
                // The body is placed at the negated root translation. With a root translation of
                // (0,2,0), the body sits at (0,-2,0); Update then adds the offset back, and the
                // model position comes out at (0,0,0).
                m_physic_object.SetWorld(-Model.Model.Root.Transform.Translation);
            }
            // Registration happens whether the body came from the model or was passed in.
            m_engine.PhysicThingManager.Add(m_physic_object);
            base.Initialize();
        }


        public override void Update(GameTime gameTime)
        {
            if (m_model != null)
            {
                Vector3 offset;
                Quaternion orientation = m_physic_object.Orientation;
                // The offset is rotated by the body's orientation, so the model keeps the same
                // relative placement when the body turns.
                Vector3.Transform(ref m_model_offset, ref orientation, out offset);
                // Rotation is applied before translation, so World holds the body's pose with no
                // offset in it.
                m_model.World =
                    Matrix.CreateFromQuaternion(m_physic_object.Orientation) *
                    Matrix.CreateTranslation(m_physic_object.Position);
                // Position differs from World.Translation by the rotated offset. In the Initialize
                // example, World translation (0,-2,0) plus offset (0,2,0) gives (0,0,0).
                m_model.Position = m_model.World.Translation + offset;
            }
            base.Update(gameTime);
        }

        public void SetDeactivationTime(float a_time)
        {
            
        }
        #endregion

        #region IGameComponent Members

        /// <summary>
        /// This property and World pass through to the model, so they need an entity built with a
        /// model name.
        /// </summary>
        public BoundingSphere BoundingSphere
        {
            get { return m_model.BoundingSphere; }
        }

        public Matrix World
        {
            get { return m_model.World; }
        }

        #endregion

        #region DrawableGameComponent Members

        public void Draw(GameTime a_game_time, int a_split_screen_index)
        {
        }

        /// <summary>
        /// Calls to DebugDraw are compiled only in builds that define DEBUG, and the body runs only
        /// while the Physic.ShowCollisionSkin option is on.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        void DebugDraw()
        {
            if (EvDebugOptions.GetOption("Physic.ShowCollisionSkin"))
            {
                foreach (Part part in m_physic_object.Skin.Parts)
                {
                    // For capsule parts, every contact constraint on the body is checked, and each
                    // of its active contact points is visited.
                    if (part is CapsulePart)
                    {
                        foreach (Constraint constraint in m_physic_object.Contacts)
                        {
                            // Cast the constraint to a contact constraint:
                            if (constraint is ContactConstraint)
                            {
                                var contact_constraint = constraint as ContactConstraint;

                                // Loop through any active contact points
                                for (int cn = 0; cn < contact_constraint.Count; cn++)
                                {
                                    // Extract the data about the contact point
                                    ContactPoint point = contact_constraint.Points[cn];

                                    Vector3.Transform(point.OffsetA, m_model.World);

                                    var penetration_position = point.PositionImpulse;
                                }
                            }
                        }
                    }
                    if (part is MeshPart)
                    {
                        var mesh_part = part as MeshPart;
                        // GetLength(0) gives the triangle count; each triangle holds three indexes
                        // into Mesh.Body.
                        var items = mesh_part.Mesh.Triangles.GetLength(0);

                        for (int i = 0; i < items; ++i)
                        {
                            Vector3 a = mesh_part.Mesh.Body[mesh_part.Mesh.Triangles[i][0]];
                            Vector3 b = mesh_part.Mesh.Body[mesh_part.Mesh.Triangles[i][1]];
                            Vector3 c = mesh_part.Mesh.Body[mesh_part.Mesh.Triangles[i][2]];

                            // The triangle's centroid is the mean of its three corners.
                            Vector3 center = (a + b + c) / 3f;

                            EvDebugOptions.GetOption("Physic.ShowCollisionMeshNormal");
                        }

                        for (int i = 0; i < mesh_part.Mesh.Nodes.Length; ++i)
                        {
                        }
                    }
                    if (part is PolyhedronPart)
                    {
                        var polyhedron_part = part as PolyhedronPart;
                        int num = polyhedron_part.FaceCount;

                        for (int i = 0; i < num; ++i)
                        {
                            // Face returns a face's vertex indexes, and World fills each point by
                            // ref with that vertex's world position. Faces may have three or four
                            // vertices, so the fourth is read only for quads.
                            int[] indexes = polyhedron_part.Face(i);
                            Vector3 p1 = new Vector3();
                            Vector3 p2 = new Vector3();
                            Vector3 p3 = new Vector3();
                            Vector3 p4 = new Vector3();

                            polyhedron_part.World(indexes[0], ref p1);
                            polyhedron_part.World(indexes[1], ref p2);
                            polyhedron_part.World(indexes[2], ref p3);
                            if (polyhedron_part.Face(i).Length == 4)
                            {
                                polyhedron_part.World(indexes[3], ref p4);
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region IEditable members

        /// <summary>
        /// The setter moves the body, not the model; the model follows on the next Update.
        /// </summary>
        public Vector3 Position
        {
            get { return m_physic_object.Position; }
            set { m_physic_object.SetWorld(value); }
        }
        
        public IEvEditable SelectItem(Ray cursor_ray, out float? intersection_point)
        {
            throw new NotImplementedException();
        }

        public EvEditorAxe SelectAxeOfSelectedItem(Ray cursor_ray, ref Matrix a_camera_matrix, float a_scale)
        {
            throw new NotImplementedException();
        }

        public IEvEditable DeleteSelectedTrackPoint(IEvEditable an_item_to_delete)
        {
            throw new NotImplementedException();
        }

        public void Move(EvEditorAxe an_axe, float mouse_move)
        {
            throw new NotImplementedException();
        }


        public IEvEditable Duplicate(Ray cursor_ray)
        {
            throw new NotImplementedException();
        }


        public void Rotate(EvEditorAxe an_axe, float mouse_move)
        {
            throw new NotImplementedException();
        }


        public string Name
        {
            get
            {
                throw new NotImplementedException();
            }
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
                ;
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


        #endregion


        public void ResetCounters() { }

    }
}
