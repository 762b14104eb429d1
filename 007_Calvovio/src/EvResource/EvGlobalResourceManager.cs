/*
 * Holds the fonts and the input-prompt and widget textures that screens share, all loaded through
 * one ContentManager built from the game's services. The constructor only creates the blank
 * texture wrapper, and Initialize creates the two list-arrow wrappers. Initialize must therefore
 * run before LoadContent, which calls Load on those arrow wrappers. UnloadContent frees whatever
 * LoadContent pulled in. Several button properties check on every read whether the default
 * player's gamepad is connected, returning the pad texture if it is and a keyboard or mouse
 * texture if not.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Calvovio.EvInput;
using System.IO;
using EvSharedStruct;

namespace Calvovio.EvResource
{
  public class EvGlobalResourceManager
  {
    #region CONSTANTS
    /// <summary>
    /// Asset names without extensions; LoadContent joins each one with a folder from EvDirectories
    /// through Path.Combine before handing it to the ContentManager.
    /// </summary>
    private const string FADE_EFFECT_TEXTURE = "blank";
    private const string FONT_NAME = "font01";
    private const string SECOND_FONT_NAME = "font02";
    private const string THIRD_FONT_NAME = "font_andy";
    private const string A_BUTTON_NAME = "xboxControllerButtonA";
    private const string B_BUTTON_NAME = "xboxControllerButtonB";
    private const string X_BUTTON_NAME = "xboxControllerButtonX";
    private const string Y_BUTTON_NAME = "xboxControllerButtonY";
    private const string LEFT_THUMBSTICK_BUTTON_NAME = "xboxControllerLeftThumbstick_4";
    private const string RIGHT_THUMBSTICK_UP_DOWN_BUTTON_NAME = "xboxControllerRightThumbstick_UD";
    private const string RIGHT_THUMBSTICK_UP_BUTTON_NAME = "xboxControllerRightThumbstickUpArrow";
    private const string RIGHT_THUMBSTICK_DOWN_BUTTON_NAME = "xboxControllerRightThumbstick_D";
    private const string LEFT_THUMBSTICK_UP_DOWN_BUTTON_NAME = "xboxControllerLeftThumbstick_UD";
    private const string LEFT_THUMBSTICK_LEFT_RIGHT_BUTTON_NAME = "xboxControllerLeftThumbstick_LR";

    private const string MOUSE_MOUVE_NAME = "mouseMove";
    private const string MOUSE_WHEEL_NAME = "mouseWheel";
    private const string MOUSE_LEFT_NAME = "mouseLMB";
    private const string MOUSE_RIGHT_NAME = "mouseRMB";
    private const string MOUSE_MIDDLE_NAME = "mouseMMB";
    private const string ENTER_KEY_NAME = "keyboardENTER";
    private const string ESC_KEY_NAME = "keyboardESC";
    private const string SPACE_KEY_NAME = "keyboardSPACE";
    private const string UP_DOWN_KEY_NAME = "keyboardUPDOWN";
    private const string LEFT_RIGHT_KEY_NAME = "keyboardLEFTRIGHT";
    private const string CTRL_KEY_NAME = "keyboardCTRL";
    /// <summary>
    /// Widget assets for checkboxes and sliders, loaded as plain Texture2D from the buttons
    /// directory.
    /// </summary>
    private const string CHECK_ON_NAME = "checkbox_on";
    private const string CHECK_OFF_NAME = "checkbox_off";
    private const string SLIDER_BACKGROUND_NAME = "slider";
    private const string SLIDER_BUTTON_NAME = "ptite_boule";
    /// <summary>
    /// These two names go to EvTexture wrappers built in Initialize rather than to direct
    /// ContentManager loads.
    /// </summary>
    private const string LEFT_ARROW_LIST_BUTTON_NAME = "boxarrow_left";
    private const string RIGHT_ARROW_LIST_BUTTON_NAME = "boxarrow_right";
    #endregion

    #region FIELDS


    /// <summary>
    /// The three fonts stay null until LoadContent runs.
    /// </summary>
    private SpriteFont m_sprite_font;
    private SpriteFont m_second_font;
    private SpriteFont m_third_font;

    /// <summary>
    /// Wrapper created in the constructor from FADE_EFFECT_TEXTURE, but its texture is loaded only
    /// in LoadContent.
    /// </summary>
    private EvGraphics.EvTexture m_blank_texture;
    /// <summary>
    /// The texture fields below are null until LoadContent. The mouse and keyboard fields are
    /// loaded from the same controller asset names as the pad fields.
    /// </summary>
    private Texture2D m_A_button;
    private Texture2D m_enter_key;
    private Texture2D m_esc_key;
    private Texture2D m_space_key;
    private Texture2D m_up_down_key;

    private Texture2D m_B_button;
    private Texture2D m_X_button;
    private Texture2D m_Y_button;
    private Texture2D m_ctrl_key;
    private Texture2D m_left_right_key;

    private Texture2D m_left_thumbstick_button;
    private Texture2D m_left_thumbstick_up_down_button;
    private Texture2D m_left_thumbstick_left_right_button;

    private Texture2D m_right_thumbstick_down_button;
    private Texture2D m_right_thumbstick_up_down_button;
    private Texture2D m_right_thumbstick_up_button;

    private Texture2D m_mouse_move;
    private Texture2D m_mouse_left;
    private Texture2D m_mouse_middle;
    private Texture2D m_mouse_right;
    private Texture2D m_mouse_wheel;

    private Texture2D m_check_on;
    private Texture2D m_check_off;

    private Texture2D m_slider_background;
    private Texture2D m_slider_button;

    /// <summary>
    /// Null until Initialize runs; LoadContent dereferences both, so Initialize has to come first.
    /// </summary>
    private EvGraphics.EvTexture m_left_arrow_list_button;
    private EvGraphics.EvTexture m_right_arrow_list_button;

    /// <summary>
    /// Created lazily by the first LoadContent call, so Content returns null before that.
    /// </summary>
    private ContentManager m_content_manager;

    /// <summary>
    /// Supplies the ScreenManager used in the constructor and the Game.Services used to build the
    /// ContentManager.
    /// </summary>
    private EvEngine m_engine;
    #endregion

    #region PROPERTIES
    public ContentManager Content
    {
      get { return m_content_manager; }
    }

    public Texture2D CheckOn
    {
      get { return m_check_on; }
    }

    public Texture2D CheckOff
    {
      get { return m_check_off; }
    }

    public Texture2D SliderBackground
    {
      get { return m_slider_background; }
    }

    public Texture2D SliderButton
    {
      get { return m_slider_button; }
    }

    public EvGraphics.EvTexture LeftArrowListButton
    {
      get { return m_left_arrow_list_button; }
    }

    public EvGraphics.EvTexture RightArrowListButton
    {
      get { return m_right_arrow_list_button; }
    }

    public Texture2D CtrlKey
    {
      get { return m_ctrl_key; }
    }

    public Texture2D EnterKey
    {
      get { return m_enter_key; }
    }

    public Texture2D EscKey
    {
      get { return m_esc_key; }
    }

    public Texture2D SpaceKey
    {
      get { return m_space_key; }
    }

    public Texture2D UpDownKey
    {
      get { return m_up_down_key; }
    }

    /// <summary>
    /// Reads the connection state on every access, so the texture follows a pad being plugged in or
    /// removed. For example, a disconnected pad returns m_mouse_left. That field was loaded from
    /// A_BUTTON_NAME too, and ContentManager caches by asset name, so both branches give the same
    /// Texture2D instance.
    /// </summary>
    public Texture2D AButton
    {
      get { if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).Connected) return m_A_button; else return m_mouse_left; }
    }

    public EvGraphics.EvTexture BlankTexture
    {
      get { return m_blank_texture; }
    }

    public Texture2D BButton
    {
      // The fallback when no pad is connected is m_mouse_right, which is loaded from
      // B_BUTTON_NAME.
      get { if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).Connected) return m_B_button; else return m_mouse_right; }
    }

    public Texture2D XButton
    {
      // The fallback is m_space_key, not a mouse texture; it is loaded from X_BUTTON_NAME.
      get { if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).Connected) return m_X_button; else return m_space_key; }
    }

    public Texture2D YButton
    {
      // The fallback is m_mouse_middle, which is loaded from Y_BUTTON_NAME.
      get { if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).Connected) return m_Y_button; else return m_mouse_middle; }
    }

    /// <summary>
    /// No connection check here, unlike the up/down and left/right variants below; the pad texture
    /// is always returned.
    /// </summary>
    public Texture2D LeftThumbstickButton
    {
      get { return m_left_thumbstick_button; }
    }

    public Texture2D LeftThumbstickUpDownButton
    {
      // The fallback is m_up_down_key, which LoadContent loads from
      // LEFT_THUMBSTICK_UP_DOWN_BUTTON_NAME.
      get { if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).Connected) return m_left_thumbstick_up_down_button; else return m_up_down_key; }
    }

    public Texture2D LeftThumbstickLeftRightButton
    {
      get { if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).Connected) return m_left_thumbstick_left_right_button; else return m_left_right_key; }
    }

    /// <summary>
    /// The right-stick properties have no keyboard or mouse fallback.
    /// </summary>
    public Texture2D RightThumbstickDownButton
    {
      get { return m_right_thumbstick_down_button; }
    }

    public Texture2D RightThumbstickUpButton
    {
      get { return m_right_thumbstick_up_button; }
    }

    public Texture2D RightThumbstickUpDownButton
    {
      get { return m_right_thumbstick_up_down_button; }
    }
    public Texture2D MouseLeft
    {
      get { return m_mouse_left; }
    }

    public Texture2D MouseMiddle
    {
      get { return m_mouse_middle; }
    }

    public Texture2D MouseRight
    {
      get { return m_mouse_right; }
    }

    /// <summary>
    /// Loaded from LEFT_THUMBSTICK_BUTTON_NAME, so with caching this is the same texture as
    /// LeftThumbstickButton.
    /// </summary>
    public Texture2D MouseMove
    {
      get { return m_mouse_move; }
    }

    public Texture2D MouseWheel
    {
      get { return m_mouse_wheel; }
    }

    public SpriteFont ScreensFont
    {
      get { return m_sprite_font; }
    }

    public SpriteFont ScreensSecondFont
    {
      get { return m_second_font; }
    }

    public SpriteFont ScreensThirdFont
    {
      get { return m_third_font; }
    }
    #endregion

    #region CONSTRUCTOR
    /// <summary>
    /// Loads no content; only the engine reference and the blank wrapper are set up here. The
    /// engine's ScreenManager must already exist when this runs, because it is passed to the
    /// wrapper.
    /// </summary>
    public EvGlobalResourceManager(EvEngine an_engine)
    {
      m_engine = an_engine;
      m_blank_texture = new EvGraphics.EvTexture(FADE_EFFECT_TEXTURE, m_engine.ScreenManager);
    }
    #endregion

    #region METHODS
    /// <summary>
    /// Fills every font and texture field. Calling it a second time reuses the existing
    /// ContentManager, and since that manager caches assets the loads return the already loaded
    /// instances.
    /// </summary>
    public void LoadContent()
    {
      // Creating the manager only once lets LoadContent run again after UnloadContent; the same
      // manager then reloads the assets it had released.
      if (m_content_manager == null)
        m_content_manager = new ContentManager(m_engine.Game.Services);

      // Throws a NullReferenceException if Initialize has not yet created these wrappers.
      m_left_arrow_list_button.Load(m_content_manager);
      m_right_arrow_list_button.Load(m_content_manager);

      // The fonts come from the font directory; every texture below comes from the buttons
      // directory.
      m_sprite_font = m_content_manager.Load<SpriteFont>(Path.Combine(EvDirectories.ContentFontDirectory, FONT_NAME));
      m_second_font = m_content_manager.Load<SpriteFont>(Path.Combine(EvDirectories.ContentFontDirectory, SECOND_FONT_NAME));
      m_third_font = m_content_manager.Load<SpriteFont>(Path.Combine(EvDirectories.ContentFontDirectory, THIRD_FONT_NAME));
      // The blank wrapper is loaded through the same manager, so UnloadContent covers it as well.
      m_blank_texture.Load(m_content_manager);
      m_A_button = m_content_manager.Load<Texture2D>(Path.Combine(EvDirectories.ContentTextureButtonsDirectory, A_BUTTON_NAME));
      m_B_button = m_content_manager.Load<Texture2D>(Path.Combine(EvDirectories.ContentTextureButtonsDirectory, B_BUTTON_NAME));
      m_X_button = m_content_manager.Load<Texture2D>(Path.Combine(EvDirectories.ContentTextureButtonsDirectory, X_BUTTON_NAME));
      m_Y_button = m_content_manager.Load<Texture2D>(Path.Combine(EvDirectories.ContentTextureButtonsDirectory, Y_BUTTON_NAME));
      m_left_thumbstick_button = m_content_manager.Load<Texture2D>(Path.Combine(EvDirectories.ContentTextureButtonsDirectory, LEFT_THUMBSTICK_BUTTON_NAME));
      m_left_thumbstick_up_down_button = m_content_manager.Load<Texture2D>(Path.Combine(EvDirectories.ContentTextureButtonsDirectory, LEFT_THUMBSTICK_UP_DOWN_BUTTON_NAME));
      m_left_thumbstick_left_right_button = m_content_manager.Load<Texture2D>(Path.Combine(EvDirectories.ContentTextureButtonsDirectory, LEFT_THUMBSTICK_LEFT_RIGHT_BUTTON_NAME));
      m_right_thumbstick_up_down_button = m_content_manager.Load<Texture2D>(Path.Combine(EvDirectories.ContentTextureButtonsDirectory, RIGHT_THUMBSTICK_UP_DOWN_BUTTON_NAME));
      m_right_thumbstick_up_button = m_content_manager.Load<Texture2D>(Path.Combine(EvDirectories.ContentTextureButtonsDirectory, RIGHT_THUMBSTICK_UP_BUTTON_NAME));
      m_right_thumbstick_down_button = m_content_manager.Load<Texture2D>(Path.Combine(EvDirectories.ContentTextureButtonsDirectory, RIGHT_THUMBSTICK_DOWN_BUTTON_NAME));
      // The mouse fields reuse controller asset names: move uses the left thumbstick, wheel the
      // right up/down, and left, right and middle use A, B and Y. The cache returns the pad
      // textures loaded just above.
      m_mouse_move = m_content_manager.Load<Texture2D>(Path.Combine(EvDirectories.ContentTextureButtonsDirectory, LEFT_THUMBSTICK_BUTTON_NAME));
      m_mouse_wheel = m_content_manager.Load<Texture2D>(Path.Combine(EvDirectories.ContentTextureButtonsDirectory, RIGHT_THUMBSTICK_UP_DOWN_BUTTON_NAME));
      m_mouse_left = m_content_manager.Load<Texture2D>(Path.Combine(EvDirectories.ContentTextureButtonsDirectory, A_BUTTON_NAME));
      m_mouse_right = m_content_manager.Load<Texture2D>(Path.Combine(EvDirectories.ContentTextureButtonsDirectory, B_BUTTON_NAME));
      m_mouse_middle = m_content_manager.Load<Texture2D>(Path.Combine(EvDirectories.ContentTextureButtonsDirectory, Y_BUTTON_NAME));
      // The keyboard fields also reuse controller assets. Enter maps to A, Esc to B, space to X,
      // up/down and left/right to the left-stick images, and Ctrl to Y.
      m_enter_key = m_content_manager.Load<Texture2D>(Path.Combine(EvDirectories.ContentTextureButtonsDirectory, A_BUTTON_NAME));
      m_esc_key = m_content_manager.Load<Texture2D>(Path.Combine(EvDirectories.ContentTextureButtonsDirectory, B_BUTTON_NAME));
      m_space_key = m_content_manager.Load<Texture2D>(Path.Combine(EvDirectories.ContentTextureButtonsDirectory, X_BUTTON_NAME));
      m_up_down_key = m_content_manager.Load<Texture2D>(Path.Combine(EvDirectories.ContentTextureButtonsDirectory, LEFT_THUMBSTICK_UP_DOWN_BUTTON_NAME));
      m_left_right_key = m_content_manager.Load<Texture2D>(Path.Combine(EvDirectories.ContentTextureButtonsDirectory, LEFT_THUMBSTICK_LEFT_RIGHT_BUTTON_NAME));
      m_ctrl_key = m_content_manager.Load<Texture2D>(Path.Combine(EvDirectories.ContentTextureButtonsDirectory, Y_BUTTON_NAME));

      // Only the checkbox pair has distinct on and off assets; the choice between them is left to
      // callers through CheckOn and CheckOff.
      m_check_on = m_content_manager.Load<Texture2D>(Path.Combine(EvDirectories.ContentTextureButtonsDirectory, CHECK_ON_NAME));
      m_check_off = m_content_manager.Load<Texture2D>(Path.Combine(EvDirectories.ContentTextureButtonsDirectory, CHECK_OFF_NAME));

      m_slider_background = m_content_manager.Load<Texture2D>(Path.Combine(EvDirectories.ContentTextureButtonsDirectory, SLIDER_BACKGROUND_NAME));
      m_slider_button = m_content_manager.Load<Texture2D>(Path.Combine(EvDirectories.ContentTextureButtonsDirectory, SLIDER_BUTTON_NAME));
    }

    /// <summary>
    /// Unload disposes every asset loaded through this manager. The fields keep pointing at those
    /// disposed objects until LoadContent runs again. Calling this before the first LoadContent
    /// throws, because the manager is still null.
    /// </summary>
    internal void UnloadContent()
    {
      m_content_manager.Unload();
    }

    /// <summary>
    /// Takes its screen manager as a parameter instead of using the engine's. Calling it again
    /// replaces both wrappers with new ones, which stay unloaded until the next LoadContent.
    /// </summary>
    internal void Initialize(EvGameState.EvScreenManager a_screen_manager)
    {
      m_left_arrow_list_button = new EvGraphics.EvTexture(LEFT_ARROW_LIST_BUTTON_NAME, a_screen_manager);
      m_right_arrow_list_button = new EvGraphics.EvTexture(RIGHT_ARROW_LIST_BUTTON_NAME, a_screen_manager);
    }
    #endregion
  }
}
