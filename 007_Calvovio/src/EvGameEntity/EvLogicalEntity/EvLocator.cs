/*
 * Represents a placeable editor object that has a position and yaw, pitch and roll angles, and
 * that the editor can pick, move, rotate, duplicate and delete. Picking tests the cursor ray
 * against a fixed sphere of radius 1 around the position. Moving, rotating and axis picking are
 * passed to EvMiscEditorHelpers, and creation and removal go through the engine. World builds the
 * rotation from the three angles and then translates it to the position. Draw only calls a method
 * that is compiled in when EV_EDITOR is defined, and that method's body is empty.
 */
using System.Diagnostics;
using Microsoft.Xna.Framework;
using EvSharedStruct;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Calvovio.EvGraphics;
using Calvovio.EvInput;

namespace Calvovio.EvGameEntity.EvLogicalEntity
{
    public class EvLocator : DrawableGameComponent, IEvEditable, IEvDrawableComponent
    {
        private const float LOCATOR_BOUNDING_SPHERE_RADIUS = 1.0f;
        private const string NAME = "Locator_";

        private Vector3 m_position;
        private Vector3 m_euler_angle;

        private EvEngine m_engine;

        /// <summary>
        /// Shared by all locators and incremented by each constructor; Name appends its current
        /// value to the prefix.
        /// </summary>
        private static int m_id_number;

        public EvLocator(EvEngine a_engine)
            : base(a_engine.Game)
        {
            m_engine = a_engine;
            m_id_number++;
        }

        public Vector3 Position
        {
            get { return m_position; }
            set { m_position = value; }
        }

        /// <summary>
        /// Returns this locator when the ray hits the radius-1 sphere around Position and null
        /// otherwise; intersection_point receives the hit distance along the ray, or null on a
        /// miss.
        /// </summary>
        public IEvEditable SelectItem(Ray cursor_ray, out float? intersection_point)
        {
            BoundingSphere bounding_sphere = new BoundingSphere(this.Position,
                                                            LOCATOR_BOUNDING_SPHERE_RADIUS);
            intersection_point = bounding_sphere.Intersects(cursor_ray);

            if (intersection_point != null)
            {
                return this;
            }
            return null;
        }


        /// <summary>
        /// Axis picking is delegated to the shared helper with this item and the scale.
        /// </summary>
        public EvSharedEnum.EvEditorAxe SelectAxeOfSelectedItem(Ray cursor_ray, ref Matrix a_camera_matrix, float a_scale)
        {
            return EvMiscEditorHelpers.SelectAxeOfSelectedItem(cursor_ray, this, a_scale);

        }


        /// <summary>
        /// Removes the item it is given, which need not be this locator, through the engine and
        /// hands the same item back.
        /// </summary>
        public IEvEditable DeleteSelectedTrackPoint(IEvEditable an_item_to_delete)
        {
            m_engine.RemoveLocator(an_item_to_delete);
            return an_item_to_delete;
        }


        public void Move(EvSharedEnum.EvEditorAxe an_axe, float mouse_move)
        {

            EvMiscEditorHelpers.MoveSelectedItemAccordingSelectedAxe(an_axe, mouse_move, this,
                                                      EvEngine.MoveObjectInEditorSpeed);
        }

        /// <summary>
        /// Places the copy where the cursor ray meets the ground plane y = 0. For example, a ray
        /// from (0,10,0) pointing straight down hits at distance 10, giving the point (0,0,0). If
        /// the ray never reaches the plane, no locator is created and null is returned.
        /// </summary>
        public IEvEditable Duplicate(Ray a_cursor_ray)
        {
            Plane plane = new Plane(Vector3.Up, 0.0f);

            float? intersection_distance = a_cursor_ray.Intersects(plane);
            Vector3 intersection_point = new Vector3();

            if (intersection_distance != null)
            {
                intersection_point = a_cursor_ray.Position +
                                     intersection_distance.Value * a_cursor_ray.Direction;

                EvLocator locator = m_engine.CreateLocator(base.Game.Content, true);
                locator.Position = intersection_point;

                // The copy takes this locator's angles but not its position.
                locator.Yaw = m_euler_angle.X;
                locator.Pitch = m_euler_angle.Y;
                locator.Roll = m_euler_angle.Z;

                return locator;
            }
            return null;
        }
        
        public void Rotate(EvSharedEnum.EvEditorAxe an_axe, float a_mouse_move)
        {
            EvMiscEditorHelpers.RotateSelectedItemAccordingSelectedAxe(an_axe, a_mouse_move, this);
        }
        


        //For EvEditable

        public string Name
        {
            get { return NAME + m_id_number.ToString(); }
        }

        public float Yaw
        {
            get { return m_euler_angle.X; }
            set { m_euler_angle.X = value; }
        }

        public float Pitch
        {
            get { return m_euler_angle.Y; }
            set { m_euler_angle.Y = value; }
        }

        public float Roll
        {
            get { return m_euler_angle.Z; }
            set { m_euler_angle.Z = value; }
        }



        public BoundingSphere BoundingSphere
        {
            get { return new BoundingSphere(m_position,
                                            LOCATOR_BOUNDING_SPHERE_RADIUS);}
        }


        public Matrix World
        {
            get
            {
                // Rotation comes before translation, so the locator turns about its own position
                // rather than about the world origin.
                return Matrix.CreateFromYawPitchRoll(m_euler_angle.X, m_euler_angle.Y, m_euler_angle.Z)
                           * Matrix.CreateTranslation(m_position);
            }
        }

        /// <summary>
        /// Draws the locator.
        /// </summary>
        public void Draw(GameTime a_game_time, int a_split_screen_index)
        {
            EditorDebugDraw();
        }

        /// <summary>
        /// Calls to this method are dropped at compile time unless EV_EDITOR is defined.
        /// </summary>
        [Conditional("EV_EDITOR")]
        private void EditorDebugDraw()
        {
        }

        public void ResetCounters()
        {
        }
    }
}
