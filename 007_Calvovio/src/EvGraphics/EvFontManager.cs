/*
 * Queues text draw requests as pooled records during a frame and draws them all in Draw with one
 * sprite batch. Screen-space texts are laid out in a 1280×720 space and scaled to the actual game
 * size. Timed texts carry a world position that is projected through camera 0 each frame, rises
 * slowly, and is removed and pooled once its time runs out. Fonts come from the global resource
 * manager into a static three-slot array indexed by FontIndex, so Load or LoadContent must run
 * before the font-checking DrawString overloads queue anything. Draw never removes screen-space
 * entries; Clear is what returns them to the pool.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Calvovio.EvMemory;
using ZoomEngine.Animation;

namespace Calvovio.EvGraphics
{
    public class EvFontManager : DrawableGameComponent
    {
        /// <summary>
        /// Values are indexes into m_sprite_font: slots 0, 1 and 2 receive the screen font, the
        /// second font and the third font, in that order, when fonts load.
        /// </summary>
        public enum FontIndex
        {
            GAME_FONT = 0,
            SYSTEM_FONT,
            SPECIAL_FONT
        }
        #region Constants
        /// <summary>
        /// Each anchor names the point of the text's measured box that is placed on the requested
        /// position, and DrawString shifts the position by the scaled size to get there. Because
        /// the aliases below share values with these nine names, the switch needs cases only for
        /// the nine.
        /// </summary>
        public enum EvFontAlignment
        {
            TopLeft,
            MiddleLeft,
            BottomLeft,
            TopMiddle,
            Center,
            BottomMiddle,
            TopRight,
            MiddleRight,
            BottomRight,

            // Names the games use for the same anchors.
            NONE = TopLeft,
            Default = TopLeft,
            Left = TopLeft,
            LEFT = TopLeft,
            UpperLeft = TopLeft,
            Bottom_Left = BottomLeft,
            Right = TopRight,
            RIGHT = TopRight,
            RightTop = TopRight,
            CenteredTop = TopMiddle,
            CENTER = Center,
            Centered = Center,
            CENTER_ALIGN = Center,
            CenteredCenterAlign = Center,
            HORIZONTAL_CENTER_VERTICAL_CENTER = Center,
            Middle = Center,
            CENTERED_2 = Center,
            CENTERED_3 = Center,
            CenteredLowerAlign = BottomMiddle,
            HORIZONTAL_CENTER_VERTICAL_BOTTOM = BottomMiddle,
        }

        /// <summary>
        /// Used twice: as the upward speed, in world units per second, of timed text in Draw, and
        /// as the height of the animation's end point above its start.
        /// </summary>
        private const float TEXT_ANIMATION_SPEED = 1.0f;
        #endregion

        #region Fields
        /// <summary>
        /// Static, so every instance shares the same three fonts, and unloading or disposing any
        /// instance empties the slots for all of them.
        /// </summary>
        private static Microsoft.Xna.Framework.Graphics.SpriteFont[] m_sprite_font = new Microsoft.Xna.Framework.Graphics.SpriteFont[3];
        private EvEngine m_engine;

        /// <summary>
        /// Screen-space records queued since the last Clear; Draw reads but never removes them.
        /// </summary>
        private List<EvTextToRender> m_texts_to_render_list = new List<EvTextToRender>();
        /// <summary>
        /// World-space timed records kept across frames until their remaining time drops below
        /// zero.
        /// </summary>
        private List<EvTextToRender> m_texts_to_render_timed_list = new List<EvTextToRender>();
        /// <summary>
        /// Per-frame copy of the timed list, so Draw can remove expired records from the real list
        /// while looping over this one.
        /// </summary>
        private List<EvTextToRender> m_texts_to_render_timed_to_update_list = new List<EvTextToRender>();

        /// <summary>
        /// Static pool shared by every instance; records go back to it in Clear and when timed
        /// texts expire.
        /// </summary>
        private static EvPool<EvTextToRender> m_text_to_render_pool = new EvPool<EvTextToRender>(100);
        #endregion

        #region Properties
        public int Height
        {
           // Line spacing of font slot 0 at size 1; reading it before fonts load dereferences an
           // empty slot.
           get { return m_sprite_font[0].LineSpacing; }
        }

        public int SecondHeight
        {
            get { return m_sprite_font[1].LineSpacing; }
        }

        public float Spacing 
        { 
            set 
            {
                // Writes Spacing on the shared SpriteFont itself, so every later draw and
                // measurement with font 0 uses it; LoadContent sets it from the settings.
                m_sprite_font[0].Spacing = value;
            }

            get 
            {
                return m_sprite_font[0].Spacing;
            }
        }

        public float SecondSpacing
        {
            set
            {
                m_sprite_font[1].Spacing = value;
            }

            get
            {
                return m_sprite_font[1].Spacing;
            }
        }

        #endregion

        #region Constructors Methods
        public EvFontManager(EvEngine an_engine)
            : base(an_engine.Game)
        {
            m_engine = an_engine;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns every queued screen-space record to the pool and empties the list, while timed
        /// texts are kept. Because Draw never drops these entries, skipping this call makes the
        /// same texts draw again and the list keep growing.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < m_texts_to_render_list.Count; i++)
            {
                m_text_to_render_pool.Return(m_texts_to_render_list[i]);
            }

            m_texts_to_render_list.Clear();
        }
        #endregion

        #region DrawableGameComponent Methods
        /// <summary>
        /// Empties both lists without returning their records to the pool, and nulls the static
        /// font slots shared with any other instance.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (m_texts_to_render_list != null)
            {
                m_texts_to_render_list.Clear();
            }
            if (m_texts_to_render_timed_list != null)
            {
                m_texts_to_render_timed_list.Clear();
            }
            if(m_sprite_font != null)
            {
                m_sprite_font[0] = null;
                m_sprite_font[1] = null;
                m_sprite_font[2] = null;
            }
 	        base.Dispose(disposing);
        }

        /// <summary>
        /// After this the font slots are null, so the overloads that check fonts return without
        /// queuing.
        /// </summary>
        protected override void UnloadContent()
        {
            if(m_sprite_font != null)
            {
                m_sprite_font[0] = null;
                m_sprite_font[1] = null;
                m_sprite_font[2] = null;
            }
            base.UnloadContent();
        }


        #region DrawString with the text by reference

        // The games pass their texts by reference; these forward to the overloads below.

        /// <summary>
        /// White text in the game font at size 1, its bottom-left corner on a_position.
        /// </summary>
        public void DrawString(ref string a_text, Vector2 a_position)
        {
            DrawString(a_text, a_position, Color.White, EvFontAlignment.BottomLeft, (int)FontIndex.GAME_FONT, 1.0f);
        }

        public void DrawString(ref string a_text, Vector2 a_position, int a_font_index)
        {
            DrawString(a_text, a_position, a_font_index);
        }

        public void DrawString(ref string a_text, Vector2 a_position, int a_font_index, float a_size)
        {
            DrawString(a_text, a_position, a_font_index, a_size);
        }

        public void DrawString(ref string a_text, Vector2 a_position, Color a_color, EvFontAlignment an_alignment, int a_font_index, float a_font_size)
        {
            DrawString(a_text, a_position, a_color, an_alignment, a_font_index, a_font_size);
        }

        public void DrawString(ref string a_text, Vector2 a_position, Color a_color, EvFontAlignment an_alignment, int a_font_index, float a_font_size, float a_rotation)
        {
            DrawString(a_text, a_position, a_color, an_alignment, a_font_index, a_font_size, a_rotation);
        }

        public void DrawString(Texture2D a_sprite, float a_sprite_scale, ref string a_text, Vector2 a_position, Color a_color, int a_font_index, float a_font_size, bool a_left_align)
        {
            DrawString(a_sprite, a_sprite_scale, a_text, a_position, a_color, a_font_index, a_font_size, a_left_align);
        }

        public void DrawString(Texture2D a_sprite, float a_sprite_scale, ref string a_text, Vector2 a_position, Color a_color, int a_font_index, float a_font_size)
        {
            DrawString(a_sprite, a_sprite_scale, a_text, a_position, a_color, a_font_index, a_font_size);
        }

        #endregion

        public void DrawString(string a_text, Vector2 a_position, int a_font_index)
        {
            DrawString(a_text, a_position, Color.White, EvFontAlignment.BottomLeft, a_font_index, 1.0f);
        }

        public void DrawString(string a_text, Vector2 a_position, int a_font_index, float a_size)
        {
            DrawString(a_text, a_position, Color.White, EvFontAlignment.BottomLeft, a_font_index, a_size);
        }

        public void DrawString(string a_text, Vector2 a_position, Color a_color, EvFontAlignment an_alignment, int a_font_index, float a_font_size)
        {
            // Nothing is queued while any font slot is empty, for example before LoadContent or
            // after UnloadContent.
            if(m_sprite_font == null || m_sprite_font[0] == null || m_sprite_font[1] == null || m_sprite_font[2] == null)
            {
                return;
            }
            Vector2 size = Vector2.Zero;
            // TopLeft, and aliases such as Left and NONE that equal it, needs no shift, so
            // measuring is skipped and size stays zero.
            if (an_alignment != EvFontAlignment.TopLeft)
            {
                size = m_sprite_font[a_font_index].MeasureString(a_text);
                // Measured at size 1 and scaled to match the scale Draw uses: text measuring
                // 100×30 at size 0.5 becomes 50×15, so Center at (640, 360) moves the top-left to
                // (615, 352.5).
                size *= a_font_size;
            }

            // TopLeft has no case and keeps the position unchanged.
            switch (an_alignment)
            {
                case EvFontAlignment.MiddleLeft:
                    a_position.Y = a_position.Y - size.Y / 2;
                    break;
                case EvFontAlignment.BottomLeft:
                    a_position.Y = a_position.Y - size.Y;
                    break;
                case EvFontAlignment.TopMiddle:
                    a_position.X = a_position.X - size.X / 2;
                    break;
                case EvFontAlignment.Center:
                    a_position.X = a_position.X - size.X / 2;
                    a_position.Y = a_position.Y - size.Y / 2;
                    break;
                case EvFontAlignment.BottomMiddle:
                    a_position.X = a_position.X - size.X / 2;
                    a_position.Y = a_position.Y - size.Y;
                    break;
                case EvFontAlignment.TopRight:
                    a_position.X = a_position.X - size.X;
                    break;
                case EvFontAlignment.MiddleRight:
                    a_position.X = a_position.X - size.X;
                    a_position.Y = a_position.Y - size.Y/2;
                    break;
                case EvFontAlignment.BottomRight:
                    a_position.X = a_position.X - size.X;
                    a_position.Y = a_position.Y - size.Y;
                    break;
            }

            // Pooled records keep old values, so each SetParameters overload resets the fields it
            // does not take, such as the sprite and the rotation.
            EvTextToRender text_to_render = m_text_to_render_pool.Fetch();
            text_to_render.SetParameters(a_position, a_text, a_color, a_font_index, a_font_size);
            m_texts_to_render_list.Add(text_to_render);
        }

        /// <summary>
        /// Same layout as the overload above, plus a rotation. The alignment shift uses the
        /// unrotated box, and Draw rotates about the shifted top-left corner, so the text pivots
        /// there.
        /// </summary>
        public void DrawString(string a_text, Vector2 a_position, Color a_color, EvFontAlignment an_alignment, int a_font_index, float a_font_size, float a_rotation)
        {
            if (m_sprite_font == null || m_sprite_font[0] == null || m_sprite_font[1] == null)
            {
                return;
            }
            Vector2 size = Vector2.Zero;
            if (an_alignment != EvFontAlignment.TopLeft)
            {
                size = m_sprite_font[a_font_index].MeasureString(a_text);
                size *= a_font_size;
            }

            switch (an_alignment)
            {
                case EvFontAlignment.MiddleLeft:
                    a_position.Y = a_position.Y - size.Y / 2;
                    break;
                case EvFontAlignment.BottomLeft:
                    a_position.Y = a_position.Y - size.Y;
                    break;
                case EvFontAlignment.TopMiddle:
                    a_position.X = a_position.X - size.X / 2;
                    break;
                case EvFontAlignment.Center:
                    a_position.X = a_position.X - size.X / 2;
                    a_position.Y = a_position.Y - size.Y / 2;
                    break;
                case EvFontAlignment.BottomMiddle:
                    a_position.X = a_position.X - size.X / 2;
                    a_position.Y = a_position.Y - size.Y;
                    break;
                case EvFontAlignment.TopRight:
                    a_position.X = a_position.X - size.X;
                    break;
                case EvFontAlignment.MiddleRight:
                    a_position.X = a_position.X - size.X;
                    a_position.Y = a_position.Y - size.Y / 2;
                    break;
                case EvFontAlignment.BottomRight:
                    a_position.X = a_position.X - size.X;
                    a_position.Y = a_position.Y - size.Y;
                    break;
            }

            EvTextToRender text_to_render = m_text_to_render_pool.Fetch();
            text_to_render.SetParameters(a_position, a_text, a_color, a_font_index, a_font_size, a_rotation);
            m_texts_to_render_list.Add(text_to_render);
        }

        /// <summary>
        /// Text paired with a sprite and no alignment measuring. Draw places the sprite at the
        /// position and starts the text after the sprite's scaled width when a_left_align is true;
        /// otherwise the text ends at the position and the sprite starts there.
        /// </summary>
        public void DrawString(Texture2D a_sprite, float a_sprite_scale, string a_text, Vector2 a_position, Color a_color, int a_font_index, float a_font_size, bool a_left_align)
        {
            EvTextToRender text_to_render = m_text_to_render_pool.Fetch();
            text_to_render.SetParameters(a_position, a_sprite_scale, a_text, a_color, a_font_index, a_font_size, a_sprite, a_left_align);
            m_texts_to_render_list.Add(text_to_render);
        }

        /// <summary>
        /// Same as the overload above with left alignment always on.
        /// </summary>
        public void DrawString(Texture2D a_sprite, float a_sprite_scale, string a_text, Vector2 a_position, Color a_color, int a_font_index, float a_font_size)
        {
            EvTextToRender text_to_render = m_text_to_render_pool.Fetch();
            text_to_render.SetParameters(a_position, a_sprite_scale, a_text, a_color, a_font_index, a_font_size, a_sprite, true);
            m_texts_to_render_list.Add(text_to_render);
        }

        /// <summary>
        /// Queues world-space text that lives a_time seconds. Draw projects it each frame with
        /// camera 0's view and the engine projection, so its screen spot follows the camera.
        /// </summary>
        public void DrawString(string a_text, Vector3 a_position, Color a_color, EvFontAlignment an_alignment, int a_font_index, float a_font_size, float a_rotation, ref Matrix a_render_matrix, float a_time)
        {
            EvTextToRender text_to_render = m_text_to_render_pool.Fetch();
            text_to_render.SetParameters(a_position, a_text, a_color, a_font_index, a_font_size, a_rotation, a_time, m_engine.ClockManager());
            m_texts_to_render_timed_list.Add(text_to_render);
        }

        /// <summary>
        /// Transforms the point to clip space, divides by W, maps X and Y from -1..1 to 0..1 with Y
        /// flipped so up is toward the top of the screen, and scales to pixels. Clip-space (0, 0)
        /// gives (640, 360) on a 1280×720 screen; Y = 1 gives row 0. W is returned unchanged.
        /// </summary>
        private static Vector4 Compute2DPosition(ref Vector3 a_position, ref Matrix a_render_matrix, float a_width, float a_height)
        {
            Vector4 v = new Vector4(a_position, 1);

            Vector4.Transform(ref v, ref a_render_matrix, out v);
            v.X = v.X * 0.5f / v.W + 0.5f;
            v.Y = 1.0f - (v.Y * (0.5f) / v.W + 0.5f);

            v.X = v.X * a_width;
            v.Y = v.Y * a_height;

            return v;
        }

        /// <summary>
        /// If the resource manager is null the slots stay empty and the checked draws drop their
        /// requests. Spacing is applied to fonts 0 and 1 only.
        /// </summary>
        protected override void LoadContent()
        {
            base.LoadContent();
            if (m_engine.GlobalResourceManager != null)
            {
                m_sprite_font[0] = m_engine.GlobalResourceManager.ScreensFont;
                m_sprite_font[1] = m_engine.GlobalResourceManager.ScreensSecondFont;
                m_sprite_font[2] = m_engine.GlobalResourceManager.ScreensThirdFont;
                Spacing = m_engine.Settings.FONT_0_SPACING;
                SecondSpacing = m_engine.Settings.FONT_1_SPACING;
            }
        }

        /// <summary>
        /// Runs the same font lookup and spacing as LoadContent, for callers outside the
        /// component's content cycle.
        /// </summary>
        internal void Load()
        {
            if (m_engine.GlobalResourceManager != null)
            {
                m_sprite_font[0] = m_engine.GlobalResourceManager.ScreensFont;
                m_sprite_font[1] = m_engine.GlobalResourceManager.ScreensSecondFont;
                m_sprite_font[2] = m_engine.GlobalResourceManager.ScreensThirdFont;
                Spacing = m_engine.Settings.FONT_0_SPACING;
                SecondSpacing = m_engine.Settings.FONT_1_SPACING;
            }
        }

        public Vector2 MeasureString(string a_text)
        {
            // Size at scale 1 with the current Spacing; callers multiply by their own font size.
            return m_sprite_font[0].MeasureString(a_text);
        }

        public Vector2 MeasureSecondFontString(string a_text)
        {
            return m_sprite_font[1].MeasureString(a_text);
        }

        public override void Draw(GameTime gameTime)
        {
            // Without a sprite batch nothing is drawn, and the timed texts do not age.
            if (m_engine.SpriteBatch != null)
            {
                // Positions are authored in 1280×720 space: on a 1920×1080 game the scale is 1.5,
                // so (640, 360) lands at (960, 540).
                Matrix scale_matrix = Matrix.CreateScale(new Vector3(m_engine.GameWidth / 1280.0f,
                    m_engine.GameHeight / 720.0f, 1.0f));
                m_engine.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null, scale_matrix);

                foreach (EvTextToRender text_to_render in m_texts_to_render_list)
                {
                    // Text with no sprite is drawn with its stored rotation about its top-left
                    // corner.
                    if (text_to_render.m_sprite == null)
                    {
                        m_engine.SpriteBatch.DrawString(
                           m_sprite_font[text_to_render.m_font_index],
                           text_to_render.m_text,
                           text_to_render.m_position,
                           text_to_render.m_color,
                           text_to_render.m_rotation,
                           Vector2.Zero,
                           text_to_render.m_font_size,
                           SpriteEffects.None,
                           0.0f);
                    }
                    else
                    {
                        if (text_to_render.m_left_align)
                        {
                            Vector2 position = text_to_render.m_position;
                            // Sprite size is scaled and cut to whole pixels: a 32-pixel sprite at
                            // scale 0.75 is 24 wide, so the text starts 24 pixels to the right.
                            Rectangle sprite_rectangle = new Rectangle((int)text_to_render.m_position.X, (int)text_to_render.m_position.Y, (int)(text_to_render.m_sprite.Width * text_to_render.m_sprite_scale), (int)(text_to_render.m_sprite.Height * text_to_render.m_sprite_scale));
                            position.X += sprite_rectangle.Width;
                            m_engine.SpriteBatch.DrawString(
                                m_sprite_font[text_to_render.m_font_index],
                                text_to_render.m_text,
                                position,
                                text_to_render.m_color,
                                0.0f,
                                Vector2.Zero,
                                text_to_render.m_font_size,
                                SpriteEffects.None,
                                0.0f);
                            // The sprite keeps its own colours and takes only the text's alpha, so
                            // it fades with the text.
                            Color sprite_color = new Color(255, 255, 255, (int)text_to_render.m_color.A);
                            m_engine.SpriteBatch.Draw(
                                text_to_render.m_sprite,
                                sprite_rectangle,
                                sprite_color);
                        }
                        else
                        {
                            Vector2 position = text_to_render.m_position;
                            // Measured at size 1, then scaled, so the text's right edge lands on
                            // the position: a width of 200 at size 0.5 moves the start 100 pixels
                            // left.
                            Vector2 size = m_sprite_font[text_to_render.m_font_index].MeasureString(text_to_render.m_text);
                            // Like the left-align path, this text is drawn with its size and
                            // without rotation.
                            position.X -= size.X * text_to_render.m_font_size;
                            m_engine.SpriteBatch.DrawString(
                                m_sprite_font[text_to_render.m_font_index],
                                text_to_render.m_text,
                                position,
                                text_to_render.m_color,
                                0.0f,
                                Vector2.Zero,
                                text_to_render.m_font_size,
                                SpriteEffects.None,
                                0.0f);
                            position = text_to_render.m_position;
                            // The sprite starts at the position horizontally. Its top is lowered
                            // by (half the scaled text height minus the scaled sprite height) ×
                            // font size / 2: text height 40, size 1 and a 16-pixel sprite give (20
                            // − 16) / 2 = 2 pixels.
                            Rectangle sprite_rectangle = new Rectangle((int)position.X, (int)(position.Y + ((size.Y * text_to_render.m_font_size / 2.0f - (text_to_render.m_sprite.Height * text_to_render.m_sprite_scale)) * text_to_render.m_font_size) / 2), (int)(text_to_render.m_sprite.Width * text_to_render.m_sprite_scale), (int)(text_to_render.m_sprite.Height * text_to_render.m_sprite_scale));
                            Color sprite_color = new Color(255, 255, 255, (int)text_to_render.m_color.A);
                            m_engine.SpriteBatch.Draw(
                                text_to_render.m_sprite,
                                sprite_rectangle,
                                sprite_color);
                        }
                    }
                }
                // The first batch must end before the timed pass. That pass begins with default
                // settings and no scale matrix, because Compute2DPosition already yields real
                // pixels from GameWidth and GameHeight.
                m_engine.SpriteBatch.End();
                m_texts_to_render_timed_to_update_list.Clear();
                foreach (EvTextToRender etr in m_texts_to_render_timed_list)
                    m_texts_to_render_timed_to_update_list.Add(etr);
                m_engine.SpriteBatch.Begin();

                for (int i = 0; i < m_texts_to_render_timed_to_update_list.Count; i++)
                {
                    // Rebuilt for every record from camera 0's view and the engine projection.
                    Matrix loc_view_matrix = EvEngine.GetViewMatrix(0) * EvEngine.GetProjectionMatrix();
                    Vector4 loc_position = EvFontManager.Compute2DPosition(ref m_texts_to_render_timed_to_update_list[i].m_final_3d_position, ref loc_view_matrix, m_engine.GameWidth, m_engine.GameHeight);
                    // The rise is applied after projecting, so this frame draws last frame's
                    // height; at 60 frames per second it climbs 1/60 unit per frame.
                    m_texts_to_render_timed_to_update_list[i].m_final_3d_position.Y += (float)gameTime.ElapsedGameTime.TotalSeconds * TEXT_ANIMATION_SPEED;

                    m_engine.SpriteBatch.DrawString(
                        m_sprite_font[m_texts_to_render_timed_to_update_list[i].m_font_index],
                        m_texts_to_render_timed_to_update_list[i].m_text,
                        new Vector2(loc_position.X, loc_position.Y),
                        m_texts_to_render_timed_to_update_list[i].m_color,
                        m_texts_to_render_timed_to_update_list[i].m_rotation,
                        Vector2.Zero,
                        m_texts_to_render_timed_to_update_list[i].m_font_size,
                        SpriteEffects.None,
                        0.0f);
                    // Aged after drawing, so each timed text is drawn at least once. It is removed
                    // on the first frame its remaining time goes below zero; with a_time 2 that is
                    // after about two seconds of frames.
                    m_texts_to_render_timed_to_update_list[i].m_remaining_time -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (m_texts_to_render_timed_to_update_list[i].m_remaining_time < 0.0f)
                    {
                        m_texts_to_render_timed_list.Remove(m_texts_to_render_timed_to_update_list[i]);
                        m_text_to_render_pool.Return(m_texts_to_render_timed_to_update_list[i]);
                    }
                }
                m_engine.SpriteBatch.End();
            }
        }

        /// <summary>
        /// Pooled draw record with public fields that Draw reads directly. The same record type
        /// serves plain, sprite and timed world-space text, and each SetParameters overload fills
        /// only the fields its kind needs.
        /// </summary>
        internal class EvTextToRender
        {
            #region Internal Fields
            public Vector2 m_position;
            public Vector3FromToAnimation m_3d_position;
            public Vector3 m_final_3d_position;
            public string m_text;
            public Color m_color;
            public int m_font_index;
            public float m_font_size;
            public Texture2D m_sprite;
            public float m_sprite_scale;
            public float m_rotation;
            public float m_remaining_time;
            /// <summary>
            /// Only the sprite overload writes this field; Draw reads it only when a sprite is set.
            /// </summary>
            public bool m_left_align = true;
            #endregion

            #region Methods
            public void SetParameters(Vector2 a_position, string a_text, Color a_color, int a_font_index, float a_font_size)
            {
                m_position.X = a_position.X;
                m_position.Y = a_position.Y;
                m_text = a_text;
                m_color = a_color;
                m_font_index = a_font_index;
                m_font_size = a_font_size;
                m_sprite = null;
                m_rotation = 0.0f;
            }

            public void SetParameters(Vector2 a_position, float a_sprite_scale, string a_text, Color a_color, int a_font_index, float a_font_size, Texture2D a_sprite, bool a_left_align)
            {
                m_position.X = a_position.X;
                m_position.Y = a_position.Y;
                m_text = a_text;
                m_color = a_color;
                m_font_index = a_font_index;
                m_font_size = a_font_size;
                m_sprite = a_sprite;
                m_sprite_scale = a_sprite_scale;
                m_left_align = a_left_align;
                m_rotation = 0.0f;
            }

            public void SetParameters(Vector2 a_position, string a_text, Color a_color, int a_font_index, float a_font_size, float a_rotation)
            {
                m_position.X = a_position.X;
                m_position.Y = a_position.Y;
                m_text = a_text;
                m_color = a_color;
                m_font_index = a_font_index;
                m_font_size = a_font_size;
                m_sprite = null;
                m_rotation = a_rotation;
            }

            /// <summary>
            /// Each pooled record creates its animation once and reuses it; on reuse the animation
            /// is stopped before being retargeted. The Apply callback is bound once to this record
            /// and writes m_final_3d_position, which Draw also moves upward.
            /// </summary>
            public void SetParameters(Vector3 a_position, string a_text, Color a_color, int a_font_index, float a_font_size, float a_rotation, float a_time, ClockManager a_clock)
            {
                if (m_3d_position == null)
                {
                    m_3d_position = new Vector3FromToAnimation(a_clock)
                    {
                        From = a_position,
                        To = a_position + Vector3.UnitY * TEXT_ANIMATION_SPEED,
                        BeginOffset = 0,
                        Duration = a_time,
                        Apply = v => { m_final_3d_position = v; }
                    };
                }
                else
                {
                    m_3d_position.Stop();
                    m_3d_position.From = a_position;
                    m_3d_position.To = a_position + Vector3.UnitY * TEXT_ANIMATION_SPEED;
                    m_3d_position.BeginOffset = 0;
                    m_3d_position.Duration = a_time;
                }
                // Drawing starts from the given point, whatever state the animation is in.
                m_final_3d_position = a_position;
                m_text = a_text;
                m_color = a_color;
                m_font_index = a_font_index;
                m_font_size = a_font_size;
                m_sprite = null;
                m_rotation = a_rotation;
                // The same time drives both the animation duration and the expiry countdown in
                // Draw.
                m_remaining_time = a_time;
            }
            #endregion
        }
        #endregion
    }
}
