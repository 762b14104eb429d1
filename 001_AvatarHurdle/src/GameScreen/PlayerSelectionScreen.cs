/*
 * Runs the split-screen lobby where up to four pads pick an avatar, a country flag and readiness
 * before an event starts. Each slot is a PlayerConfig struct in a four-element array. The slot's
 * index is also its pad index, its viewport camera index and its index into every per-slot
 * position table. The default player starts as human, and other pads join with A or Start. Players
 * then cycle avatars, switch flags, and confirm or cancel through per-frame just-pressed checks in
 * Update, which also draws the texts. When the default player presses Start and every human has
 * confirmed, the array is handed to a new GameScreen through EvLoadingScreen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using Calvovio;
using Calvovio.EvPhysics;
using Calvovio.EvGameEntity.EvAvatar;
using Calvovio.EvGraphics;
using Calvovio.EvCameras;
using Calvovio.EvGameState;
using Calvovio.EvGameState.EvGameScreens;
using Calvovio.EvGameState.EvGameScreens.EvMenuScreens;
using Calvovio.EvGameState.EvGameScreens.EvMenuItems;
using Calvovio.EvInput;

using EvSharedStruct;
using System.IO;

namespace AvatarHurdle.GameScreen
{
    class PlayerSelectionScreen : EvGameScreen
    {

	#region player config

	/// <summary>
	/// LAST_ELEMENT is not a country. Its value equals the number of countries, which sizes
	/// m_flags_array and is the point where NextCountry wraps.
	/// </summary>
	internal enum PlayerCountry
	{
		USA,
		ENG,
		CAN,
		FRA,
		GER,
		ITA,
		JAP,
		SIN,
		SPA,
		SWE,
		LAST_ELEMENT
	}

	/// <summary>
	/// This is a struct, so code that changes a slot must go through the array element, as Update
	/// does with m_players_configs_array[i]. A copied local would change only the copy, although
	/// both copies share the same avatar object.
	/// </summary>
	internal struct PlayerConfig : IDisposable
	{
		EvAvatar m_player_avatar;

		string m_nick_name;
		PlayerCountry m_country;
		bool m_avatar_selected;

		public int m_gold_count;
		public int m_silver_count;
		public int m_bronze_count;

		public PlayerIndex m_player_index;

		bool m_is_human;

		#region GET/SET

		internal EvAvatar Avatar { get { return m_player_avatar; } }
		public bool AvatarSelected { get { return m_avatar_selected; } set { m_avatar_selected = value; } }

		internal PlayerCountry Country { get { return m_country; } set { m_country = value; } }
		internal string NickName { get { return m_nick_name; } set { m_nick_name = value; } }
		internal bool IsHuman { get { return m_is_human; } set { m_is_human = value; } }

		#endregion

		#region Procedural
		internal void Initialize(EvEngine a_engine, int a_player_number)
		{
			// The pad index, avatar and starting country all come from the slot number, so slots 0
			// to 3 start as USA, ENG, CAN and FRA.
			m_player_index = (PlayerIndex)a_player_number;
			m_player_avatar = a_engine.CreateAvatar((PlayerIndex)a_player_number);
			// Only the default pad's slot becomes human here. The other slots stay false from the
			// new struct until their pad joins.
			if (a_player_number == (int)EvEngine.DefaultPlayerIndex)
			{
				m_is_human = true;
			}
			m_nick_name = EvEngine.GetGamerTag(a_player_number);
			m_country = (PlayerCountry)a_player_number;
		}

		internal void NextAvatar()
		{
			m_player_avatar.NextRandomAvatar();
		}

		internal void GamerAvatar(PlayerIndex a_player_index)
		{
			m_player_avatar.GamerAvatar(a_player_index);
		}

		internal void NextCountry()
		{
			// Example: SWE plus one is LAST_ELEMENT, which fails the range check and wraps to USA.
			m_country = m_country + 1;
			if (m_country >= PlayerCountry.LAST_ELEMENT)
			{
				m_country = PlayerCountry.USA;
			}
		}

		internal void PreviousCountry()
		{
			// Example: USA minus one is -1, which is below USA, so it wraps to SWE, the last real
			// country.
			m_country = m_country - 1;
			if (m_country < PlayerCountry.USA)
			{
				m_country = PlayerCountry.SWE;
			}
		}

        public void Dispose()
        {
            if (m_player_avatar != null)
            {
                m_player_avatar.Dispose();
            }
            // Nulling after disposal means a second Dispose call skips the avatar, but Avatar
            // returns null from then on.
            m_player_avatar = null;
        }
		#endregion
	}

	#endregion

	const float PRESS_START_TO_JOIN_TEXT_SIZE = 0.65f;

	const float PRESS_START_TEXT_SIZE = 0.8f;

	const float X_BUTTON_SIZE = 0.7f;
	const float PRESS_X_BUTTON_TEXT_SIZE = 1.0f;

	Texture2D m_background;

	bool m_champion_ship;
	EventType m_event_type;

	// global du menu
	readonly Vector3[] AVATAR_POSITION = new Vector3[] { new Vector3(-100, 0, 0), new Vector3(0, 0, 0), new Vector3(100, 0, 0), new Vector3(200, 0, 0) };

	/// <summary>
	/// These offsets are in the avatar's local space. LoadContent and Update rotate them by the
	/// avatar's World, so each camera keeps the same view relative to the direction its avatar
	/// faces.
	/// </summary>
	readonly Vector3 CAMERA_OFFSET = new Vector3(.5f, .9f, -1.75f);
	readonly Vector3 CAMERA_TARGET_OFFSET = new Vector3(-.4f, .75f, 0);

	readonly Vector3 LIGHT_DIRECTION = new Vector3(0f, -0.5f, 0.5f);
	readonly Vector3 AVATAR_AMBIENT_COLOR = new Vector3(0.25f, 0.25f, 0.25f);
	readonly Vector3 LIGHT_COLOR = new Vector3(1.0f, 0.95f, 0.8f);

	readonly Color BACKGROUND_COLOR = new Color(1.0f, 1.0f, 1.0f);

	// Backgound
	readonly string BACKGROUND_NAME = "BGplayerSelect";

	/// <summary>
	/// Holds one texture per country, indexed by the PlayerCountry value; for example,
	/// flags\flag_USA is at index 0.
	/// </summary>
	Calvovio.EvGraphics.EvTexture[] m_flags_array = new Calvovio.EvGraphics.EvTexture[(int)PlayerCountry.LAST_ELEMENT];

	readonly string PRESS_START_TO_JOIN_TEXT = "Press A to join";
	/// <summary>
	/// The per-slot tables each have four entries, one per quadrant of the four-way split. They are
	/// indexed by slot number, so their length must match the four-element config array.
	/// </summary>
	readonly Vector2[] PRESS_START_TO_JOIN_TEXT_POSITION = new Vector2[4] { new Vector2(320, 255), new Vector2(960, 255), new Vector2(320, 615), new Vector2(960, 615) };
	readonly Color PRESS_START_TO_JOIN_COLOR = Color.Yellow;

	readonly Color NICKNAME_COLOR = Color.White;

	readonly Rectangle[] FLAG_DISPLAY_RECTANGLE = new Rectangle[4] {
		new Rectangle(360, 90, 150, 100),
		new Rectangle(1000, 90, 150, 100),
		new Rectangle(360, 450, 150, 100),
		new Rectangle(1000, 450, 150, 100)
	};

	readonly Color FLAG_COLOR = Color.Gainsboro;

	// Press start when everyone is ready
	readonly Vector2[] PRESS_START_TEXT_POSITION = new Vector2[4] { new Vector2(320, 240), new Vector2(960, 240), new Vector2(320, 600), new Vector2(960, 600) };
	/// <summary>
	/// Drawn 15 pixels above each slot's nickname line, in the default player's quadrant.
	/// </summary>
	readonly string PRESS_START_TEXT = "Press START to race!";
	readonly Color PRESS_START_COLOR = new Color(0.4f, 1f, 0.25f);

	readonly string READY_TEXT = "READY !!!";

	// PRESS X text 
	readonly string PRESS_X_BUTTON_TEXT = "";
	readonly Vector2[] PRESS_X_BUTTON_POSITION = new Vector2[4] {
		new Vector2(505,125),
		new Vector2(1145,125),
		new Vector2(505,485),
		new Vector2(1145,485),
	};

	/// <summary>
	/// DisposeAvatars sets this to null, which is why Update and Draw test it before use.
	/// </summary>
	PlayerConfig[] m_players_configs_array = new PlayerConfig[4];

    public PlayerSelectionScreen(EvEngine a_engine, EventType a_type, bool a_champion_ship)
    {
        m_engine = a_engine;
        // The four-way split is switched on at construction. Both exits in Update, backing out and
        // starting the race, set it back to None.
        m_engine.SplitScreenMode = EvEngine.EvSplitScreenMode.Viewport4;

        TransitionOnTime = TimeSpan.FromSeconds(1.0);
        TransitionOffTime = TimeSpan.FromSeconds(0.0);

		m_champion_ship = a_champion_ship;

		m_event_type = a_type;
    }

	public override void Initialize()
	{
		// player init
		for (int player_number = 0; player_number < m_players_configs_array.Length; player_number++)
		{
			// Initialize must run before LoadContent, which uses each slot's Avatar.
			m_players_configs_array[player_number] = new PlayerConfig();
			m_players_configs_array[player_number].Initialize(m_engine, player_number);
		}

		// Flags init
		for (int flag_number = 0; flag_number < (int)PlayerCountry.LAST_ELEMENT; ++flag_number)
		{
			// Only creates the textures; LoadContent loads them.
			m_flags_array[flag_number] = new EvTexture("flags\\flag_" + ((PlayerCountry)flag_number).ToString(), ScreenManager);
		}
		m_engine.LightDirection = LIGHT_DIRECTION;
		m_engine.AvatarAmbientColor = AVATAR_AMBIENT_COLOR;
		m_engine.DirectionalColor = LIGHT_COLOR;
		m_engine.DrawSplitBackground = false;
	}

	public override void LoadContent()
	{
		if (m_content == null)
		{
			// Created on the first load only, so a reload reuses the same manager.
			m_content = new ContentManager((IServiceProvider)m_engine.Game.Services);
		}

		// load flag texture
		for (int flag_number = 0; flag_number < (int)PlayerCountry.LAST_ELEMENT; ++flag_number)
		{
			m_flags_array[flag_number].Load(m_content);
		}

		for (int player_number = 0; player_number < m_players_configs_array.Length; player_number++)
		{
			m_players_configs_array[player_number].Avatar.PlayRandomStandAnimation(true);

			// Each slot's viewport camera switches to the fly camera and is aimed at that slot's
			// avatar. Update repeats the aiming every frame after moving the avatars.
			m_engine.GetCameraManager(player_number).SetNextCameraState(EvCameraManager.CameraType.FLY, new GameTime());
			EvBaseCamera player_camera = m_engine.GetCameraManager(player_number).GetCamera(EvCameraManager.CameraType.FLY);
			player_camera.Target = null;
			player_camera.TargetPosition = m_players_configs_array[player_number].Avatar.Position;
			// TransformNormal applies the avatar's rotation and scale but not its translation. The
			// offsets therefore follow the avatar's facing, while TargetPosition supplies the
			// location.
			player_camera.TargetShift = Vector3.TransformNormal(CAMERA_TARGET_OFFSET, m_players_configs_array[player_number].Avatar.World);
			player_camera.CameraOffset = Vector3.TransformNormal(CAMERA_OFFSET, m_players_configs_array[player_number].Avatar.World);
		}

		// Loaded once; a second LoadContent keeps the existing texture reference.
		if (m_background == null)
		{
			m_background = m_content.Load<Texture2D>(Path.Combine(EvDirectories.ContentTexture2DDirectory, BACKGROUND_NAME));
		}
	}

	public override void UnloadContent()
	{
		if (m_content != null)
		{
			// Unloads every asset loaded through m_content, including the flags and the
			// background.
			m_content.Unload();
		}
	}

    void DisposeAvatars()
    {
        for (int player_number = 0; player_number < m_players_configs_array.Length; player_number++)
        {
            // Each slot's Dispose releases its avatar. The array is then dropped so that later
            // frames skip all player logic.
            m_players_configs_array[player_number].Dispose();
        }
        m_players_configs_array = null;
    }
	#region menu

	public override void Update(GameTime a_game_time, bool an_other_screen_has_focus, bool a_covered_by_another_screen)
	{
		// Pour chaque joueur

		if (!an_other_screen_has_focus && !a_covered_by_another_screen)
		{
			if (m_players_configs_array != null)
			{
				for (int player_number = 0; player_number < m_players_configs_array.Length; player_number++)
				{
					// Every frame, the avatars are pinned to their slot positions, 100 units apart
					// on X, and the cameras are re-aimed to match.
					m_players_configs_array[player_number].Avatar.Position = AVATAR_POSITION[player_number];

					EvBaseCamera player_camera = m_engine.GetCameraManager(player_number).GetCamera(EvCameraManager.CameraType.FLY);
					player_camera.Target = null;
					player_camera.TargetPosition = m_players_configs_array[player_number].Avatar.Position;
					player_camera.TargetShift = Vector3.TransformNormal(CAMERA_TARGET_OFFSET, m_players_configs_array[player_number].Avatar.World);
					player_camera.CameraOffset = Vector3.TransformNormal(CAMERA_OFFSET, m_players_configs_array[player_number].Avatar.World);
				}

				for (int player_number = 0; player_number < m_players_configs_array.Length; player_number++)
				{
					// Texte en fonction de si c'est un humains
					if (m_players_configs_array[player_number].IsHuman)
					 { 
						// Si il n'as pas encore fait son choix on affiche ses options
						if (!m_players_configs_array[player_number].AvatarSelected)
						{
							#region IF PLAYER
							
							// The else-if chain handles one action per pad per frame, in this
							// priority order: right picks a random avatar, left calls GamerAvatar
							// for that pad, A confirms with a wave, X cycles the flag, and B backs
							// out.
							if (EvGamePadsManager.GetGamePad((PlayerIndex)player_number).RightJustPressed || EvGamePadsManager.GetGamePad((PlayerIndex)player_number).LeftStickRightJustPressed || EvGamePadsManager.GetGamePad((PlayerIndex)player_number).RightStickRightJustPressed)
							{
								if (!m_players_configs_array[player_number].AvatarSelected)
								{
									m_players_configs_array[player_number].NextAvatar();
									m_engine.SoundManager.Play2DCue("updown");
								}
							}
							else if (EvGamePadsManager.GetGamePad((PlayerIndex)player_number).LeftJustPressed || EvGamePadsManager.GetGamePad((PlayerIndex)player_number).LeftStickLeftJustPressed || EvGamePadsManager.GetGamePad((PlayerIndex)player_number).RightStickLeftJustPressed)
							{
								if (!m_players_configs_array[player_number].AvatarSelected)
								{
									m_players_configs_array[player_number].GamerAvatar((PlayerIndex)player_number);
									m_engine.SoundManager.Play2DCue("updown");
								}
							}
							else if (EvGamePadsManager.GetGamePad((PlayerIndex)player_number).AJustPressed)
							{
								if (!m_players_configs_array[player_number].AvatarSelected)
								{
									m_players_configs_array[player_number].AvatarSelected = true;
									m_players_configs_array[player_number].Avatar.PlayAnimation(EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.Wave1, true);
									m_engine.SoundManager.Play2DCue("confirm");
								}
							}
							else if (EvGamePadsManager.GetGamePad((PlayerIndex)player_number).XJustPressed)
							{
								m_players_configs_array[player_number].NextCountry();
								m_engine.SoundManager.Play2DCue("updown");
							}
							else if (EvGamePadsManager.GetGamePad((PlayerIndex)player_number).BJustPressed)
							{
								m_engine.SoundManager.Play2DCue("cancel");
								// A joined guest returns to the join prompt, while the default
								// player leaves the whole screen instead.
								if ((int)player_number != (int)EvEngine.DefaultPlayerIndex)
								{
									m_players_configs_array[player_number].IsHuman = false;
								}
								else
								{
                                    // After DisposeAvatars the array is null, so the method
                                    // returns at once, because continuing the loop would read
                                    // Length from null. base.Update is still called before
                                    // returning, as it is on the normal path.
                                    DisposeAvatars();
									m_engine.SplitScreenMode = EvEngine.EvSplitScreenMode.None;
									m_engine.ScreenManager.StartFadeTransitionScreen(2.0f);
									ExitScreen();
									base.Update(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen);
									return;
								}
							} 
							#endregion

							string pressX = PRESS_X_BUTTON_TEXT;
							m_engine.FontManager.DrawString(ScreenManager.GlobalResources.XButton, X_BUTTON_SIZE, ref pressX, PRESS_X_BUTTON_POSITION[player_number], Color.White, 0, PRESS_X_BUTTON_TEXT_SIZE, true);
						}
						else
						{
							// A confirmed player can only un-confirm, with B; other input is
							// ignored until then.
							if (EvGamePadsManager.GetGamePad((PlayerIndex)player_number).BJustPressed)
							{
								m_engine.SoundManager.Play2DCue("cancel");
								m_players_configs_array[player_number].AvatarSelected = false;
							}
						}
						string nickname = m_players_configs_array[player_number].NickName;
						// Joined players' nicknames use the same position and size as the join
						// prompt they replace.
						m_engine.FontManager.DrawString(ref nickname, PRESS_START_TO_JOIN_TEXT_POSITION[player_number], NICKNAME_COLOR, EvFontManager.EvFontAlignment.CenteredLowerAlign, 0, PRESS_START_TO_JOIN_TEXT_SIZE);
					}
					else
					{
						// An unjoined pad joins with Start or A. The prompt is drawn only on
						// frames without that press.
						if (EvGamePadsManager.GetGamePad((PlayerIndex)player_number).StartJustPressed || EvGamePadsManager.GetGamePad((PlayerIndex)player_number).AJustPressed)
						{
							m_engine.SoundManager.Play2DCue("confirm");
							m_players_configs_array[player_number].IsHuman = true;
						}
						else
						{
							string nickname = PRESS_START_TO_JOIN_TEXT;
							m_engine.FontManager.DrawString(ref nickname, PRESS_START_TO_JOIN_TEXT_POSITION[player_number], PRESS_START_TO_JOIN_COLOR, EvFontManager.EvFontAlignment.CenteredLowerAlign, 0, PRESS_START_TO_JOIN_TEXT_SIZE);
						}
					}
				}
			}
		}
		// Activation
		base.Update(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen);


		// Ecran pret une fois que tout les joueurs sont pret
		if (!an_other_screen_has_focus && !a_covered_by_another_screen)
		{
			if (m_players_configs_array != null)
			{
				// Players who have not joined do not count, so the default player alone, once
				// confirmed, counts as all ready.
				bool all_players_ready = true;

				// Check if everyone is ready
				for (int player_number = 0; player_number < m_players_configs_array.Length; player_number++)
				{
					if (m_players_configs_array[player_number].IsHuman && !m_players_configs_array[player_number].AvatarSelected)
					{
						all_players_ready = false;
					}
				}

				// Only the default pad's Start begins the race, and only when all_players_ready is
				// true; otherwise the press does nothing.
				if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StartJustPressed)
				{
					if (all_players_ready)
					{
						m_engine.SoundManager.Play2DCue("crowd_cheer");
						m_engine.SoundManager.StopGameMusic();

						// Split screen is turned off before the loading screen and race take over.
						m_engine.SplitScreenMode = EvEngine.EvSplitScreenMode.None;
						ScreenManager.StartFadeTransitionScreen(1.0f);

						// This is the default loading image. The switch replaces it only for
						// HIGH_JUMP and TRIPLE_JUMP, so both hurdle events keep it.
						string screen_background = "loadingscreen";
						switch (m_event_type)
						{
							case EventType.HIGH_JUMP:
								screen_background = "BGloading_h";
								break;
							case EventType.TRIPLE_JUMP:
								screen_background = "BGloading_t";
								break;
						};

						// on charge le jeux
						EvLoadingScreen.Load(m_engine, ScreenManager, true, screen_background, new GameScreen(m_engine, m_players_configs_array, m_event_type, m_champion_ship));
					}
				}
				else
				{
					// Ready labels are drawn only on frames without the default pad's Start press.
					for (int player_number = 0; player_number < m_players_configs_array.Length; player_number++)
					{
						if (m_players_configs_array[player_number].AvatarSelected)
						{
							if ((int)player_number != (int)EvEngine.DefaultPlayerIndex)
							{
								// Guests show READY once confirmed. The default player's label
								// changes to the Start prompt once every joined player has
								// confirmed.
								if (m_players_configs_array[player_number].IsHuman)
								{
									string ready_text = READY_TEXT;
									m_engine.FontManager.DrawString(ref ready_text, PRESS_START_TEXT_POSITION[player_number], PRESS_START_COLOR, EvFontManager.EvFontAlignment.CenteredCenterAlign, 0, PRESS_START_TEXT_SIZE);
								}
							}
							else
							{
								string ready_text = READY_TEXT;
								if (all_players_ready)
								{
									ready_text = PRESS_START_TEXT;
								}
								m_engine.FontManager.DrawString(ref ready_text, PRESS_START_TEXT_POSITION[player_number], PRESS_START_COLOR, EvFontManager.EvFontAlignment.CenteredCenterAlign, 0, PRESS_START_TEXT_SIZE);
							}
						}
					}
				}
			}
		}
	}

	#endregion

	#region draw
	public override void Draw(GameTime a_game_time)
	{
		// The background and flags are drawn only while this screen has focus.
		if (HasFocus == true)
		{
			m_engine.ClearScreen(BACKGROUND_COLOR);

			m_engine.SpriteBatch.Begin();
			m_engine.SpriteBatch.Draw(m_background, Vector2.Zero, BACKGROUND_COLOR);
			m_engine.SpriteBatch.End();

			if (m_players_configs_array != null)
			{
				for (int player_number = 0; player_number < m_players_configs_array.Length; player_number++)
				{
					// Each slot's flag is chosen by its Country value and drawn in that slot's
					// quadrant rectangle.
					m_flags_array[(int)m_players_configs_array[player_number].Country].RenderOnScreen(FLAG_DISPLAY_RECTANGLE[player_number], FLAG_COLOR, SpriteBlendMode.None);
				}
			}
		}
		base.Draw(a_game_time);
	}
	#endregion
}
}
