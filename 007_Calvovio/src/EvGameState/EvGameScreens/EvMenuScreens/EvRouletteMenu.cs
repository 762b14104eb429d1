/*
 * A scrolling menu screen that draws the selected entry at a fixed point, with its neighbours
 * above and below shrinking, fading and shifting left the further they are from it. UpdateInput
 * moves the selection one step at a time. Each move starts a timer that Draw counts down and also
 * uses as a fade value for the items. Holding up or down makes each following step 10% shorter.
 * Update copies layout settings into every roulette item on each frame, and Initialize must run
 * before LoadContent so that the selection texture exists when content is loaded.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Calvovio.EvGameState.EvGameScreens.EvMenuItems;
using Microsoft.Xna.Framework.Graphics;
using Calvovio.EvGraphics;
using Microsoft.Xna.Framework.Content;

namespace Calvovio.EvGameState.EvGameScreens.EvMenuScreens
{
	/// <summary>
	/// A menu consisting of a menu title and a list of entries of item menus.
	/// </summary>
	public abstract class EvRouletteMenu : EvMenuScreen
	{
		/// <summary>
		/// Length in seconds of a selection step when no direction is held;
		/// current_starting_transition_time returns to this value once the keys are released.
		/// </summary>
		float max_transition_time = 0.27f;
		/// <summary>
		/// Number of entries drawn on each side of the selected one; the pad, colour and size steps
		/// in Draw all divide by it, so it must not be zero.
		/// </summary>
		int half_max_visible_entries = 5;
		/// <summary>
		/// Total leftward shift in pixels, spread over half_max_visible_entries steps by integer
		/// division: 100 and 5 give 20 px per step, while 100 and 6 give 16.
		/// </summary>
		int selected_entry_pad = 100;
		/// <summary>
		/// Length of the next step; it drops by 10% for each step while a direction stays held,
		/// e.g. 0.27, 0.243, 0.2187.
		/// </summary>
		float current_starting_transition_time = 0.27f;
		/// <summary>
		/// Seconds left in the current step; Draw lowers it on every focused frame. A move is
		/// accepted only once UpdateInput has seen it go below zero and set it back to exactly 0.
		/// It starts at 0, so the first press moves at once.
		/// </summary>
		float m_transition_time;
		/// <summary>
		/// Content name of the background drawn behind the selected entry; null means no
		/// background.
		/// </summary>
		string select_text_name;
		EvTexture selection_texture;
		
		/// <summary>
		/// Defaults to true, in which case Draw shows only the selected entry, with no selector
		/// background and no navigation buttons.
		/// </summary>
		internal bool DrawOnlyOne { get => draw_only_one; set => draw_only_one = value; }
		public Rectangle EntryRect { get => entry_rect; set => entry_rect = value; }
		public bool AutoSize { set=> m_auto_size = value; }
		
		Point selection_texture_offset = Point.Zero;
		public Point BackgroundSize { set=> background_size = value; }

        protected int SelectedEntryPad { set => selected_entry_pad = value; }
        /// <summary>
        /// Stores one more than the given value, so setting 4 shows up to 5 entries on each side of
        /// the selection.
        /// </summary>
        public int HalfMaxEntries { set => half_max_visible_entries = value+1; }
		public float MaxTransitionTime { set => max_transition_time = value; }
		public Point SelectionTextureOffset { set => selection_texture_offset = value; }
		/// <summary>
		/// Left at zero, the selector rectangle has no size until BackgroundSize is set.
		/// </summary>
		Point background_size = Point.Zero;
		bool m_auto_size = true;
		
		private bool draw_only_one=true;
        private Rectangle entry_rect = Rectangle.Empty;

        /// <summary>
        /// Constructor.
        /// </summary>
        public EvRouletteMenu(String a_menu_title, String a_select_background_name, EvEngine an_engine)
			:base(a_menu_title, an_engine)
		{
			// The screen fades in over one second and disappears at once when it leaves.
			TransitionOnTime = TimeSpan.FromSeconds(1.0);
			TransitionOffTime = TimeSpan.FromSeconds(0.0);

			select_text_name = a_select_background_name;
		}

        public override void Update(GameTime a_game_time, bool an_other_screen_has_focus, bool a_covered_by_another_screen)
        {
			// These settings are pushed again on every frame, so a change made through AutoSize or
			// EntryRect reaches the items on the next Update; entries of another type are left
			// untouched.
			foreach(EvMenuItem item in MenuEntries)
			{
				EvRouletteMenuItem mitem = item as EvRouletteMenuItem;
				if (mitem != null)
				{
					mitem.AutoSize = m_auto_size;
					mitem.EntryRect = entry_rect;
				}
			}
            base.Update(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen);
        }

        #region Handle input

        /// <summary>
        /// overloads
        /// </summary>
        /// <param name="an_input_state"></param>
        public override void UpdateInput(EvGameScreenInputState an_input_state)
		{
			// Once the running step's timer has passed zero, it is set back to 0 so that
			// TransitionUp and TransitionDown accept a move. If a direction is still held, the
			// next step is 10% shorter, which speeds up scrolling; otherwise the step length
			// returns to max_transition_time.
			if (m_transition_time < 0f)
			{
				m_transition_time = 0f;
				if (an_input_state.MenuDownPressed ||an_input_state.MenuUpPressed)
					current_starting_transition_time *= 0.9f;
				else
					current_starting_transition_time = max_transition_time;
			}

			// Only one action is taken per call: up wins over down, and select or cancel are
			// ignored while a direction is pressed.
			if (an_input_state.MenuUpPressed)
			{
				TransitionUp();
			}
			else if (an_input_state.MenuDownPressed)
			{
				TransitionDown();
			}
			
			else if (an_input_state.MenuSelect)
			{
				OnSelectEntry();
			}
			else if (an_input_state.MenuCancel)
			{
				Engine.SoundManager.Play2DCue("cancel");
				OnCancel();
			}
		}

		#endregion

		#region Initialization

		public override void Initialize()
		{
			base.Initialize();
			
			// Without a background name no texture is created, and DrawMenuSelector then draws
			// nothing.
			if (select_text_name != null)
			{
				selection_texture = new EvTexture((select_text_name).ToString(), ScreenManager);
			}
			// Sets the step length back to its base value, so a value set through
			// MaxTransitionTime before Initialize takes effect.
			current_starting_transition_time = max_transition_time;
		}


		public override void LoadContent()
		{
			// The ContentManager is created once and reused on later loads; UnloadContent frees
			// everything it loaded.
			if (m_content == null)
			{
				m_content = new ContentManager(ScreenManager.Game.Services);
			}

			if (selection_texture != null)
				selection_texture.Load(m_content);

			// The foreach casts every entry to EvRouletteMenuItem, so by the time content loads
			// the list may hold only that item type or nulls.
			foreach (EvRouletteMenuItem entry in MenuEntries)
			{
				if(entry != null)
					entry.LoadContent(this);
			}
		}

		public override void UnloadContent()
		{
			if (m_content != null)
			{
				m_content.Unload();
			}
		}
		#endregion


		#region Navigation

		/// <summary>
		/// Handler for when the user has chosen a new selected entry.
		/// </summary>
		void TransitionDown()
		{
			// Moves only when no step is running. At the last entry the index stays put and no
			// sound plays.
			if (m_transition_time == 0f)
			{
				m_transition_time = current_starting_transition_time;
				m_selected_entry++;

				if (m_selected_entry >= MenuEntries.Count)
				{
					m_selected_entry = MenuEntries.Count - 1;
				}
				else
				{
					Engine.SoundManager.Play2DCue("updown");
				}
			}
		}

		/// <summary>
		/// Same as TransitionDown in the other direction: at index 0 the index is clamped and the
		/// sound is skipped.
		/// </summary>
		void TransitionUp()
		{
			if (m_transition_time == 0f)
			{
				m_transition_time = current_starting_transition_time;
				m_selected_entry--;

				if (m_selected_entry < 0)
				{
					m_selected_entry = 0;
				}
				else
				{
					Engine.SoundManager.Play2DCue("updown");
				}
			}
		}
		#endregion


		#region Draw

		/// <summary>
		/// Rendering of the screen should not occur here giev the fact
		/// That you dont know draw order. Hence you should override the base class
		/// Draw method and add your fonts and rendering inside the begin end of the baseclass
		/// </summary>
		/// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
		{
			// Both the drawing and the step countdown happen only while the screen has focus, so
			// the timer pauses at any other time.
			if (HasFocus)
			{
				m_total_width = 0;

				m_transition_time -= (float)gameTime.ElapsedGameTime.TotalSeconds;
				// Fraction of the step that is left: 1 right after a move, falling to 0. For
				// example, 0.135 s left of 0.27 gives 0.5; each drawn item receives it through
				// UpdateTransition.
				float transition_alpha = m_transition_time / current_starting_transition_time;
				transition_alpha = MathHelper.Clamp(transition_alpha, 0f, 1f);

				Vector2 original_position = new Vector2(MenuPositionX, MenuPositionY);
				original_position = SlideMenuHorizontally(original_position);
				Vector2 local_position = original_position;

				if (!draw_only_one)
				{
					DrawMenuSelector(original_position);

					// Entries above the selection: the distance starts at 1 for the nearest one
					// and goes up to half_max_visible_entries, and the loop stops at list index 0.
					int current_entry_index = 1;
					for (int i = SelectedEntryIndex - 1; i >= SelectedEntryIndex - half_max_visible_entries && i >= 0; i--)
					{
						bool selected = IsActive && (i == SelectedEntryIndex);
						EvRouletteMenuItem my_item = MenuEntries[i] as EvRouletteMenuItem;

						if (my_item != null)
						{
							my_item.CurrentColor = ComputeColor(current_entry_index, my_item.SelectedEntryColor, my_item.UnselectedEntryColor);
							my_item.EntryScale = ComputeSize(current_entry_index);
							// Each step away moves the entry further left; with the defaults,
							// distance 3 gives 100 / 5 * 3 = 60 px.
							local_position.X = original_position.X - selected_entry_pad / half_max_visible_entries * current_entry_index;
							
							// Y moves up by this item's own height plus spacing before it is
							// drawn, so entries stack upward from the selected entry's position.
							local_position.Y = local_position.Y - (my_item.GetHeight(this) + my_item.YSpaceBetweenEntries);
							my_item.UpdateTransition(transition_alpha);
							my_item.Draw(this, local_position, selected, gameTime);

							// m_total_width ends up as the widest EntryRect among the entries
							// drawn this frame.
							if (m_total_width < (my_item as EvRouletteMenuItem).EntryRect.Width)
							{
								m_total_width = (my_item as EvRouletteMenuItem).EntryRect.Width;
							}
						}
						current_entry_index++;
					}

					// Back at the selected entry's Y, this loop draws the selection (distance 0)
					// and up to half_max_visible_entries entries below it, moving Y down after
					// each one.
					local_position.Y = original_position.Y;
					current_entry_index = 0;
					for (int i = SelectedEntryIndex; i <= half_max_visible_entries + SelectedEntryIndex && i < MenuEntries.Count; i++)
					{
						bool selected = IsActive && (i == SelectedEntryIndex);
						EvRouletteMenuItem my_item = MenuEntries[i] as EvRouletteMenuItem;
						if (my_item != null)
						{
							my_item.CurrentColor = ComputeColor(current_entry_index, my_item.SelectedEntryColor, my_item.UnselectedEntryColor);
							my_item.EntryScale = ComputeSize(current_entry_index);
							local_position.X = original_position.X - selected_entry_pad / half_max_visible_entries * current_entry_index;
							
							my_item.Draw(this, local_position, selected, gameTime);
							my_item.UpdateTransition(transition_alpha);
							local_position.Y = local_position.Y + (my_item.GetHeight(this) + my_item.YSpaceBetweenEntries);

							if (m_total_width < my_item.EntryRect.Width)
							{
								m_total_width = my_item.EntryRect.Width;
							}
						}
						current_entry_index++;
					}
				}
				else
				{
					// In single-entry mode the colour blend and the horizontal shift use the
					// entry's list index instead of a distance, and the scale stays at 1. For
					// example, index 2 with 5 visible entries puts the colour 40% of the way to
					// unselected and shifts it 40 px left.
					EvRouletteMenuItem my_item = MenuEntries[SelectedEntryIndex] as EvRouletteMenuItem;
					if (my_item != null)
					{
						my_item.CurrentColor = ComputeColor(SelectedEntryIndex, my_item.SelectedEntryColor, my_item.UnselectedEntryColor);
						my_item.EntryScale = ComputeSize(0);
						local_position.X = original_position.X - selected_entry_pad / half_max_visible_entries * SelectedEntryIndex;

						my_item.UpdateTransition(transition_alpha);
						my_item.Draw(this, local_position, IsActive, gameTime);

						if (m_total_width < (my_item as EvRouletteMenuItem).EntryRect.Width)
						{
							m_total_width = (my_item as EvRouletteMenuItem).EntryRect.Width;
						}
					}
				}

				// Draw the menu title.
				if (!draw_only_one)
					DrawNavigationButtons(true);

				DrawMenuTitle();
			}
		}

		/// <summary>
		/// Background behind the central choice
		/// </summary>
		/// <param name="position"></param>
		private void DrawMenuSelector(Vector2 position)
		{
			if (selection_texture != null)
			{
				// The rectangle's right edge sits at position.X plus the offset, so the background
				// extends leftward from the menu point. Its alpha follows the screen's
				// TransitionAlpha, not the step fade.
				Rectangle dest = new Rectangle((int)position.X - background_size.X + selection_texture_offset.X, (int)position.Y + selection_texture_offset.Y, background_size.X, background_size.Y);
				selection_texture.RenderOnScreen(dest, new Color(Color.White, TransitionAlpha), SpriteBlendMode.AlphaBlend);
			}
		}

		/// <summary>
		/// Items dont have the same alpha et colors
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		private Vector4 ComputeColor(int index, Color a_final_color, Color a_start_color)
		{
			// Blends from the selected colour toward the unselected one by distance /
			// half_max_visible_entries. Distance 0 gives the selected colour and distance
			// half_max_visible_entries gives the unselected one; with 5, distance 2 lands 40% of
			// the way.
			Vector4 color = Vector4.Lerp(a_final_color.ToVector4(), a_start_color.ToVector4(), 1f / half_max_visible_entries * index);

            return color;
		}

		/// <summary>
		/// There fonts are smaller
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		private float ComputeSize(int index)
		{
			// Computes 1 - distance / (half_max_visible_entries + 1). With 5, distance 0 gives 1,
			// distance 3 gives 0.5 and distance 5 gives about 0.17, so a visible entry never
			// reaches zero scale.
			float final_size = 1f - (1f / (half_max_visible_entries + 1)) * index;
			
			return final_size;
		}

		#endregion
	}
}
