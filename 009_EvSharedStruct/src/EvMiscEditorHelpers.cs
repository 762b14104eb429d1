using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace EvSharedStruct
{
    /// <summary>
    /// Contains helpers used by editor...
    /// </summary>
    public class EvMiscEditorHelpers
    {
        /// <summary>
        /// Zoom factor growing with the distance between camera and point
        /// </summary>
        /// <param name="a_point_position"></param>
        /// <param name="a_camera_position"></param>
        /// <param name="a_scale"></param>
        /// <returns></returns>
        public static float CalculateZoomFactor(Vector3 a_point_position, Vector3 a_camera_position, float a_scale)
        {
            // Grows linearly with distance: a scale of 2 at distance 50 gives 2 * 50 / 10 = 10.
            return a_scale * Vector3.Distance(a_camera_position, a_point_position) / 10;
        }

        /// <summary>
        /// Axe of the selected item under the cursor, always no axe
        /// </summary>
        /// <param name="cursor_ray"></param>
        /// <param name="an_item"></param>
        /// <param name="a_scale"></param>
        /// <returns></returns>
        public static EvSharedEnum.EvEditorAxe SelectAxeOfSelectedItem(Ray cursor_ray, IEvEditable an_item, float a_scale)
        {
            // Always returns NO_AXE whatever the ray or item, so no axis can be picked through
            // this helper.
            return EvSharedEnum.EvEditorAxe.NO_AXE;
        }

        /// <summary>
        /// Move the selected item along an axe, does nothing
        /// </summary>
        /// <param name="an_axe"></param>
        /// <param name="mouse_move"></param>
        /// <param name="a_item"></param>
        /// <param name="a_speed_factor"></param>
        public static void MoveSelectedItemAccordingSelectedAxe(EvSharedEnum.EvEditorAxe an_axe, float mouse_move, IEvEditable a_item, float a_speed_factor)
        {
        }

        /// <summary>
        /// Rotate the selected item around an axe, does nothing
        /// </summary>
        /// <param name="an_axe"></param>
        /// <param name="mouse_move"></param>
        /// <param name="a_item"></param>
        public static void RotateSelectedItemAccordingSelectedAxe(EvSharedEnum.EvEditorAxe an_axe, float mouse_move, IEvEditable a_item)
        {
        }
    }
}
