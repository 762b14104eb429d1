/*
 * A menu entry that draws its text over a background texture, with size, position and color
 * blended between a remembered old state and the current one. UpdateTransition writes the blended
 * values that Draw, GetHeight and GetItemSize read; until it first runs, m_transition_scale is 0,
 * so sizes and font scale are zero. Initialize creates the texture that LoadContent then loads, so
 * it must run first.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Calvovio;
using Calvovio.EvGameState.EvGameScreens.EvMenuScreens;
using Calvovio.EvGraphics;

namespace Calvovio.EvGameState.EvGameScreens.EvMenuItems
{
   public class EvRouletteMenuItem : EvMenuItem
   {
      /// <summary>
      /// Inflate adds the amount to each side, so a 200-wide item gains 5 per side and becomes 210
      /// wide.
      /// </summary>
      private float m_background_inflate_factor = 0.025f;  /// increase by 5% the original width and height
      private Point m_background_offset = Point.Zero;
      private EvTexture m_background;
      private string m_background_name;
      private float m_entry_scale = 1f;
      private Vector4 m_current_color = Color.White.ToVector4();
      private Vector4 m_transition_color = Color.Transparent.ToVector4();
      private Vector4 m_old_color = Color.Transparent.ToVector4();
      private float m_transition_scale;
      private float m_old_scale;
      private float m_Y_space_between_entries = 10f;
      private bool m_auto_size = true;
      private Vector2 m_offset = Vector2.Zero;
      private Vector2 m_old_pos = Vector2.Zero;

      public float BackgroundInflateFactor
      {
         set
         {
            m_background_inflate_factor = value;
         }
      }
      public Point BackgroundOffset
      {
         set
         {
            m_background_offset = value;
         }
      }
      internal Vector4 CurrentColor
      {
         get
         {
            return m_current_color;
         }
         set
         {
            m_current_color = value;
         }
      }

      internal bool AutoSize
      {
         get
         {
            return m_auto_size;
         }
         set
         {
            m_auto_size = value;
         }
      }
      public Rectangle EntryRect
      {
         get
         {
            return m_entry_rect;
         }
         set
         {
            m_entry_rect = value;
         }
      }
      public float EntryScale
      {
         get
         {
            return m_entry_scale;
         }
         set
         {
            m_entry_scale = value;
         }
      }
      public float YSpaceBetweenEntries
      {
         get
         {
            return m_Y_space_between_entries;
         }
         set
         {
            m_Y_space_between_entries = value;
         }
      }

      public EvRouletteMenuItem( string a_text, string a_state_bar_text,string a_background_name )
         : base( a_text, a_state_bar_text )
      {
         m_background_name = a_background_name;
      }
      public override void Draw( EvMenuScreen a_screen, Vector2 a_position,bool an_is_selected, GameTime a_game_time )
      {
         // Item and background alpha is the smaller of the blended color's alpha and the screen's
         // TransitionAlpha; for example W 0.5 gives 127, and with TransitionAlpha 200 the value
         // 127 is used.
         byte color_alpha = (byte)(m_transition_color.W * 255);
         Color background_color = new Color( Color.White ,(byte)( color_alpha< a_screen.TransitionAlpha ? color_alpha : a_screen.TransitionAlpha));
         if( m_background != null )
         {
            Rectangle background_rect;
            if(m_auto_size)
            {
               background_rect = new Rectangle( (int)m_offset.X, (int)m_offset.Y, (int)GetItemSize(a_screen).X, (int)GetHeight(a_screen) );
               // Inflate moves the top-left up and left by the inflate amount, and the Offset
               // below adds the same amount back. For example, x 100 and width 200 become x 95 and
               // width 210, then x returns to 100. The box therefore grows only right and down,
               // then shifts by BackgroundOffset scaled by EntryScale.
               background_rect.Inflate( (int)((float)GetItemSize(a_screen).X * m_background_inflate_factor),(int)(GetHeight( a_screen ) * m_background_inflate_factor ) );
               background_rect.Offset( (int)((float)GetItemSize( a_screen ).X* m_background_inflate_factor )+(int)(m_background_offset.X * m_entry_scale),
                                     (int)((float)GetHeight( a_screen ) * m_background_inflate_factor)+ (int)(m_background_offset.Y * m_entry_scale));
            }
            else
            {
               // Without auto size, the width comes from EntryRect scaled by the blended scale
               // rather than from the measured text, while the height still follows the text.
               background_rect = new Rectangle((int)m_offset.X, (int)m_offset.Y, (int)(m_entry_rect.Width * m_transition_scale), (int)GetHeight(a_screen));
               background_rect.Inflate((int)(m_entry_rect.Width * m_transition_scale * m_background_inflate_factor), (int)(GetHeight(a_screen) * m_background_inflate_factor));
               background_rect.Offset( (int)(m_entry_rect.Width* m_transition_scale* m_background_inflate_factor)+(int)(m_background_offset.X * m_entry_scale), 
                                       (int)(GetHeight( a_screen ) * m_background_inflate_factor)+(int)(m_background_offset.Y * m_entry_scale));
            }
            m_background.RenderOnScreen( background_rect, background_color, SpriteBlendMode.AlphaBlend );
          }
         Color item_color = new Color( m_transition_color.X, m_transition_color.Y, m_transition_color.Z ,(color_alpha<a_screen.TransitionAlpha? color_alpha:a_screen.TransitionAlpha)/255f);
         // Text is drawn at the blended m_offset, not at a_position, which is only stored. The
         // font size is multiplied by the blended scale.
         a_screen.ScreenManager.FontManager.DrawString( Text, m_offset, item_color, EvFontManager.EvFontAlignment.TopLeft, 0 ,m_font_size* m_transition_scale);
         m_position = a_position;
         // The state-bar text fades only with the screen's TransitionAlpha, not with the item's
         // blended color.
         item_color = new Color( m_state_bar_font_color.R,m_state_bar_font_color.G, m_state_bar_font_color.B, a_screen.TransitionAlpha );
         if( an_is_selected && m_state_bar_text != null )
         {
            this.DrawStateText( a_screen ,item_color);
         }
      }
      public override float GetHeight( EvMenuScreen a_screen )
      {
         // Scaled by the blended scale, so the height shrinks and grows with the transition.
         return base.GetHeight( a_screen )* m_transition_scale;
      }
      public override Vector2 GetItemSize( EvMenuScreen a_screen )
      {
         return base.GetItemSize( a_screen ) * m_transition_scale;
      }
      internal override void Initialize( EvMenuScreen a_screen )
      {
         m_background = new EvTexture( m_background_name,a_screen.ScreenManager );
      }
      internal override void LoadContent( EvMenuScreen a_screen )
      {
         m_background.Load(a_screen.Content);
      }
      /// <summary>
      /// a_transition_time is the Lerp weight, where 0 gives the current values and 1 gives the old
      /// ones. For example, with EntryScale 1, old scale 0.5 and time 0.25, the scale is 1 + (0.5 −
      /// 1) × 0.25 = 0.875. Each current value is read from Position, EntryScale and CurrentColor.
      /// </summary>
      internal void UpdateTransition( float a_transition_time )
      {
         if( a_transition_time > 0 )
         {
            m_transition_scale = MathHelper.Lerp( m_entry_scale, m_old_scale, a_transition_time );
            m_offset = Vector2.Lerp(Position, m_old_pos, a_transition_time );
            m_transition_color = Vector4.Lerp(CurrentColor, m_old_color, a_transition_time);
         }
         else
         {
            // At a time of zero or less, the current values are copied into the old ones. The next
            // transition then starts from this state.
            m_offset = Position;
            m_old_pos = Position;

            m_transition_scale = m_entry_scale;
            m_old_scale = m_entry_scale;
            
            m_transition_color = CurrentColor;
            m_old_color = m_transition_color;
         }
      }
   }
}
