/*
 * Window, font-spacing, editor-panel and editor-speed settings. The initializer defaults apply
 * only to instances built directly. EvEngineSettingsReader overwrites every field when it loads
 * one.
 */
namespace EvSharedStruct
{
    public class EvEngineSettings
    {
        public bool m_full_screen;

        public int X_POS = 100;
        public int Y_POS = 100;
        public int GAME_WIDTH = 200;
        public int GAME_HEIGHT = 600;

        public float FONT_0_SPACING;
        public float FONT_1_SPACING;

        public int EDITOR_POS_X;
        public int EDITOR_POS_Y;

        public int OPTION_POS_X;
        public int OPTION_POS_Y;

        public int COMMAND_POS_X;
        public int COMMAND_POS_Y;

        public int PROPERTY_POS_X;
        public int PROPERTY_POS_Y;

        public int TREE_VIEW_POS_X;
        public int TREE_VIEW_POS_Y;

        /// <summary>
        /// Both editor speeds default to 1.0, for instances built without the reader.
        /// </summary>
        public float EDITOR_CAMERA_SPEED = 1.0f;
        public float EDITOR_MOVE_OBJECT_SPEED = 1.0f;
    }
}
