/*
 * Runs the game's front-end menus as a screen state machine. The constructor loads every menu
 * texture, font and the two theme models from the game's content, then starts on the splash
 * screen. Update is called once per frame: it animates the menu window closed and open, and while
 * the window is full size it reads gamepad input for the current screen. Draw renders the matching
 * screen. A screen change goes through switchTo, which records targetScreen and starts shrinking
 * the window; Update swaps currentScreen only once the window reaches zero size. Button presses
 * are found by comparing each pad's live state with previousStates, which Update refreshes at its
 * very end. Much of the state lives on AvatarDash.game, which this class reads and changes:
 * players, volumes, sound and the sprite batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Media;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Highscores;
using Microsoft.Xna.Framework.Media;

namespace AvatarRun
{
    /// <summary>
    /// currentScreen, targetScreen, selectedTheme, selectedGametype and previousStates are public
    /// fields, so code outside this class can read or change them directly. The rest of the menu
    /// state is private and changes only through Update and switchTo.
    /// </summary>
    public class Menus
    {
        private Texture2D background;
        private Texture2D foreground;
        /// <summary>
        /// Drawn behind every screen that shows the backdrop, rotated about its own centre.
        /// </summary>
        private Texture2D burst;
        /// <summary>
        /// Rotation of the burst in radians. Update adds 0.1 for every second of game time,
        /// whatever screen is showing.
        /// </summary>
        private float burstRot;
        private Texture2D menuWindow;
        private Texture2D helpOptionsBG;

        /// <summary>
        /// Main menu textures in their normal state. Index i here and in mainMenuButtonsH is the
        /// same button, in load order: speedrun, survival, highscores, help/options, buy now,
        /// return. Draw relies on this order when it skips the buy entry in the full game.
        /// </summary>
        private List<Texture2D> mainMenuButtonsN = new List<Texture2D>();
        /// <summary>
        /// Highlighted versions of the main menu buttons, in the same order as mainMenuButtonsN.
        /// </summary>
        private List<Texture2D> mainMenuButtonsH = new List<Texture2D>();
        private List<Texture2D> themeSelectButtonsN = new List<Texture2D>();
        private List<Texture2D> themeSelectButtonsH = new List<Texture2D>();
        /// <summary>
        /// Index 0 holds the island model and index 1 the mountain model. Each entry pairs a mesh
        /// with the texture its first part had before its effect was replaced.
        /// </summary>
        private List<List<MeshTexture>> themeSelectModels = new List<List<MeshTexture>>();
        /// <summary>
        /// Normal and highlighted textures in pairs: 0/1 for help, 2/3 for music volume, 4/5 for
        /// effects volume. Draw picks the odd index of a pair when that row is the selected one.
        /// </summary>
        private List<Texture2D> helpOptionsButtons = new List<Texture2D>();
        /// <summary>
        /// Index 0 is the normal bar and index 1 the highlighted one. The knob list below uses the
        /// same layout.
        /// </summary>
        private List<Texture2D> sliderBar = new List<Texture2D>();
        private List<Texture2D> slider = new List<Texture2D>();

        /// <summary>
        /// World matrices for the two theme models. Update rebuilds them on every ThemeSelect
        /// frame, and Draw uses them.
        /// </summary>
        private Matrix mountainWorld;
        private Matrix islandWorld;
        /// <summary>
        /// Set once in the constructor. The player-join screen reuses them for the avatars, so the
        /// avatars and the theme models share one camera.
        /// </summary>
        private Matrix View, Projection;

        /// <summary>
        /// Shared by both theme models. It replaces the BasicEffect on the first part of each mesh,
        /// and Draw sets its parameters before the meshes are drawn.
        /// </summary>
        private Effect effect;

        /// <summary>
        /// Y rotation in radians for each theme model: island at 0, mountain at 1. Both go back to
        /// 0 whenever switchTo is asked for the main menu.
        /// </summary>
        private List<float> themeSelectRotation = new List<float>();
        private Texture2D themeSelectHeader;
        private SpriteFont playerNameFont;

        private Texture2D playerHeader;
        private Texture2D pressAText;
        private Texture2D largeHighlight;
        private Texture2D barHighlight;

        private Texture2D help;
        private Texture2D cantBuy;
        private Texture2D exit;
        private SpriteFont endStatsFont;
        private Texture2D endStatsHeader;
        private Texture2D buyGameScreen;
        private Texture2D padlock;
        private Texture2D statsScreen;
        private Texture2D scoreScreen;
        private Texture2D scoreScreenOnline;
        private Texture2D scoreScreenLocal;
        private Texture2D emptyScoreScreen;

        private Texture2D confirmClearScoresScreen;

        private Texture2D winnerText;
        private Texture2D tiedText;
        /// <summary>
        /// Default pad indices. Each is overwritten with the index of the pad that claims its slot
        /// on the player-join screen.
        /// </summary>
        private PlayerIndex player1ID = PlayerIndex.One;
        private PlayerIndex player2ID = PlayerIndex.Two;

        /// <summary>
        /// Set when a pad presses accept to claim a slot on the player-join screen, and cleared
        /// when it presses back.
        /// </summary>
        private bool player1Joined, player2Joined;
        /// <summary>
        /// Set on the first Update after joining, once LoadPlayer has been called, so each joined
        /// player is loaded only once.
        /// </summary>
        private bool player1Loaded, player2Loaded;

        /// <summary>
        /// Scale of the menu window, from 0 to 1. It moves by 0.1 per Update, so a full close or
        /// open takes about ten updates. Input and screen contents are only handled at exactly 1.
        /// </summary>
        private float currentWindowSize;
        private Vector2 windowSize = new Vector2(600, 439);
        /// <summary>
        /// Screen position of the menu window's centre. Its X is also the column for the main menu
        /// buttons.
        /// </summary>
        private Vector2 windowCenter = new Vector2(640, 300);
        /// <summary>
        /// Only one of these two flags is set at a time. With neither set, the window stays at its
        /// current size.
        /// </summary>
        private bool windowShrinking;
        private bool windowIncreasing;

        /// <summary>
        /// The screen being shown. targetScreen holds the screen that switchTo asked for until the
        /// closing window reaches zero.
        /// </summary>
        public Screens currentScreen;
        public Screens targetScreen;

        /// <summary>
        /// Index of the highlighted entry. updateButtonSelection moves it, and the valid range
        /// depends on the screen: 0-1 on theme select, 0-2 on help/options, 0-4 or 0-5 on the main
        /// menu.
        /// </summary>
        private int currentButton;
        /// <summary>
        /// 0 for the island and 1 for the mountain, matching the index into themeSelectModels.
        /// </summary>
        public int selectedTheme;
        /// <summary>
        /// 0 for speedrun and 1 for survival, taken from the main menu button that was chosen.
        /// </summary>
        public int selectedGametype;

        /// <summary>
        /// Number of valid entries in scores, as returned by the highscore component on the last
        /// load.
        /// </summary>
        private int numberScores;
        /// <summary>
        /// Buffer of ten entries that the highscore component fills. Only the first numberScores
        /// entries are drawn.
        /// </summary>
        private Highscore[] scores = new Highscore[10];

        /// <summary>
        /// One stored state for each of the four pads. The check methods compare against these to
        /// find presses that are new this frame.
        /// </summary>
        public List<GamePadState> previousStates = new List<GamePadState>();

        /// <summary>
        /// Spin speed of each theme model when it is not selected. The selected model's speed is
        /// held at 1, and the other one's decays toward zero after it loses focus.
        /// </summary>
        private float islandSpeed;
        private float mountainSpeed;
        /// <summary>
        /// Set when the buy screen is reached by accepting on the stats screen. Buy then resumes a
        /// dash instead of going to the main menu, and Draw leaves out the menu backdrop.
        /// </summary>
        private bool returnToGame;
        private bool returnToMain;
        /// <summary>
        /// Set when a full-game player accepts on the stats screen. The next Update on that screen
        /// starts a new dash and clears it again.
        /// </summary>
        private bool respawn;
        /// <summary>
        /// Which highscore source was last loaded: online when true, local when false. X on the
        /// highscores screen toggles it, and it picks the header texture.
        /// </summary>
        private bool getOnlineScores;
        /// <summary>
        /// Phase for the pulsing splash text. Draw advances it by 0.05 on each call.
        /// </summary>
        private float pressScale;

        /// <summary>
        /// Tint applied to the background and foreground layers.
        /// </summary>
        private Color menuColor = Color.White;

        /// <summary>
        /// Loads all menu assets through AvatarDash.game.Content, so the game instance and its
        /// content manager must exist before a Menus is built. It also calls resetMenus, which
        /// calls clearPlayers on the game.
        /// </summary>
        public Menus()
        {
            ContentManager content = AvatarDash.game.Content;

            background = content.Load<Texture2D>("UI/background");
            foreground = content.Load<Texture2D>("UI/foreground");
            burst = content.Load<Texture2D>("UI/burst");

            // The order of these calls fixes the button indices that Update and Draw use for the
            // main menu.
            mainMenuButtonsN.Add(content.Load<Texture2D>("UI/speedrun_n"));
            mainMenuButtonsN.Add(content.Load<Texture2D>("UI/survival_n"));
            mainMenuButtonsN.Add(content.Load<Texture2D>("UI/highScores_n"));
            mainMenuButtonsN.Add(content.Load<Texture2D>("UI/helpOptions_n"));
            mainMenuButtonsN.Add(content.Load<Texture2D>("UI/buyNow_n"));
            mainMenuButtonsN.Add(content.Load<Texture2D>("UI/returnToDash_n"));

            mainMenuButtonsH.Add(content.Load<Texture2D>("UI/speedrun_h"));
            mainMenuButtonsH.Add(content.Load<Texture2D>("UI/survival_h"));
            mainMenuButtonsH.Add(content.Load<Texture2D>("UI/highScores_h"));
            mainMenuButtonsH.Add(content.Load<Texture2D>("UI/helpOptions_h"));
            mainMenuButtonsH.Add(content.Load<Texture2D>("UI/buyNow_h"));
            mainMenuButtonsH.Add(content.Load<Texture2D>("UI/returnToDash_h"));

            themeSelectButtonsN.Add(content.Load<Texture2D>("UI/fiji_n"));
            themeSelectButtonsN.Add(content.Load<Texture2D>("UI/matterhorn_n"));

            themeSelectButtonsH.Add(content.Load<Texture2D>("UI/fiji_h"));
            themeSelectButtonsH.Add(content.Load<Texture2D>("UI/matterhorn_h"));

            // Load order gives the interleaved normal/highlighted pairs that Draw indexes by row.
            helpOptionsButtons.Add(content.Load<Texture2D>("UI/help_n"));
            helpOptionsButtons.Add(content.Load<Texture2D>("UI/help_h"));            
            helpOptionsButtons.Add(content.Load<Texture2D>("UI/musicVolume_n"));
            helpOptionsButtons.Add(content.Load<Texture2D>("UI/musicVolume_h"));
            helpOptionsButtons.Add(content.Load<Texture2D>("UI/sfxVolume_n"));
            helpOptionsButtons.Add(content.Load<Texture2D>("UI/sfxVolume_h"));

            helpOptionsBG = content.Load<Texture2D>("UI/helpOptionsBG");
            slider.Add(content.Load<Texture2D>("UI/slider_n"));
            slider.Add(content.Load<Texture2D>("UI/slider_h"));
            sliderBar.Add(content.Load<Texture2D>("UI/slideBar_n"));
            sliderBar.Add(content.Load<Texture2D>("UI/slideBar_h"));

            statsScreen = content.Load<Texture2D>("UI/statsScreen");
            menuWindow = content.Load<Texture2D>("UI/menuBox");

            effect = content.Load<Effect>("RimEffect");
           
            List<MeshTexture> meshTextures = new List<MeshTexture>();
            // Each mesh's texture must be read from its BasicEffect before that effect is swapped
            // for the shared rim effect, because once it is replaced the texture can no longer be
            // reached. Draw later binds the saved texture to slot 0 before drawing each mesh. Only
            // MeshParts[0] is read and replaced, and the cast assumes that part carries a
            // BasicEffect.
            Model m = content.Load<Model>("levelIsland");
            for (int i = 0; i < m.Meshes.Count; i++)
            {
                MeshTexture mt = new MeshTexture();
                mt.mesh = m.Meshes[i];
                mt.texture = ((BasicEffect)(m.Meshes[i].MeshParts[0].Effect)).Texture;
                m.Meshes[i].MeshParts[0].Effect = effect;
                meshTextures.Add(mt);
            }
            themeSelectModels.Add(meshTextures);

            List<MeshTexture> meshTextures2 = new List<MeshTexture>();
            m = content.Load<Model>("levelMountain");
            for (int i = 0; i < m.Meshes.Count; i++)
            {
                MeshTexture mt = new MeshTexture();
                mt.mesh = m.Meshes[i];
                mt.texture = ((BasicEffect)(m.Meshes[i].MeshParts[0].Effect)).Texture;
                m.Meshes[i].MeshParts[0].Effect = effect;
                meshTextures2.Add(mt);
            }
            themeSelectModels.Add(meshTextures2);

            // One rotation per theme model, both starting facing forward.
            themeSelectRotation.Add(0);
            themeSelectRotation.Add(0);
            
            themeSelectHeader = content.Load<Texture2D>("UI/pickATheme");
            playerNameFont = content.Load<SpriteFont>("UI/uiFont");

            playerHeader = content.Load<Texture2D>("UI/pressAToJoin");
            pressAText = content.Load<Texture2D>("UI/PressAToStart");
            largeHighlight = content.Load<Texture2D>("UI/selectionBox");
            barHighlight = content.Load<Texture2D>("UI/barHighlight");

            endStatsFont = content.Load<SpriteFont>("UI/uiFont");
            endStatsHeader = content.Load<Texture2D>("UI/gameOver");
            buyGameScreen = content.Load<Texture2D>("UI/buyScreen");

            help = content.Load<Texture2D>("UI/help");
            cantBuy = content.Load<Texture2D>("UI/cantBuy");
            exit = content.Load<Texture2D>("UI/exit");

            padlock = content.Load<Texture2D>("UI/lock");

            scoreScreen = content.Load<Texture2D>("UI/highscoresScreen");
            scoreScreenOnline = content.Load<Texture2D>("UI/highscoresScreen_online");
            scoreScreenLocal = content.Load<Texture2D>("UI/highscoresScreen_local");

            confirmClearScoresScreen = content.Load<Texture2D>("UI/clearScoresConfirm");

            emptyScoreScreen = content.Load<Texture2D>("UI/highscoresScreen_empty");

            winnerText = content.Load<Texture2D>("UI/winner");
            tiedText = content.Load<Texture2D>("UI/tied");
            // resetMenus selects the main menu and starts the window opening from size 0. The next
            // line then changes the screen to Splash, so the splash screen opens with the same
            // grow animation.
            resetMenus();

            currentScreen = Screens.Splash;

            // adds all possible players to the gamepad states
            for (int i = 0; i < 4; i++)
            {
                // Seeds the stored states so that the first Update has a baseline. A button
                // already held at startup is not seen as a new press.
                previousStates.Add(GamePad.GetState((PlayerIndex)i));
            }

            // Field of view of 1.3 radians at 16:9, with near and far planes at 1 and 100. The
            // camera sits at (0, 0.3, 2) looking at the origin, which is where both the theme
            // models and the join-screen avatars are placed.
            Projection = Matrix.CreatePerspectiveFieldOfView(1.3f, 16.0f / 9.0f, 1.0f, 100.0f);
            View = Matrix.CreateLookAt(new Vector3(0, 0.3f, 2), Vector3.Zero, Vector3.UnitY);
            islandWorld = Matrix.Identity;
            mountainWorld = Matrix.Identity;
        }

        /// <summary>
        /// Sets the menus to their default values, used when resetting the game
        /// </summary>
        public void resetMenus()
        {
            // Closes the window and sets it to open again, selects the first main menu entry, and
            // restores the first theme and first game type.
            currentWindowSize = 0;
            currentButton = 0;
            currentScreen = Screens.MainMenu;
            windowShrinking = false;
            windowIncreasing = true;

            selectedTheme = 0;

            selectedGametype = 0;

            // Clears both join slots and asks the game to clear its players, so no avatar from an
            // earlier session carries over.
            player1Joined = false;
            player2Joined = false;
            player1Loaded = false;
            player2Loaded = false;
            AvatarDash.game.clearPlayers();
        }

        /// <summary>
        /// Sets the menu acordingly when switching to a new screen
        /// </summary>
        /// <param name="newScreen">The screen that the player wishes to switch to, the
        /// menus will check if the newScreen is different to the current one, and if
        /// so, begin the switch to it</param>
        public void switchTo(Screens newScreen)
        {
            // A switch to the screen already showing starts no animation. The screen-specific
            // blocks below still run, so a repeated switchTo(Highscores), for example, reloads the
            // scores without closing the window.
            if (newScreen != currentScreen)
            {
                windowShrinking = true;
                windowIncreasing = false;
                targetScreen = newScreen;

                // Each new screen opens with its first entry highlighted.
                currentButton = 0;
                
                // The click cue is not played when entering the game, because Update plays "begin"
                // once the window has closed on Ingame.
                if(newScreen != Screens.Ingame)
                    AvatarDash.game.soundBank.PlayCue("click4");
            }

            // if the player is entering player select, clear the current players
            if (newScreen == Screens.PlayerJoin)
            {
                // Entering player join clears both slots and the game's players every time, so
                // each visit starts with no one joined.
                player1Joined = false;
                player2Joined = false;
                player1Loaded = false;
                player2Loaded = false;
                AvatarDash.game.clearPlayers();
            }

            if (newScreen == Screens.MainMenu)
            {
                // Both theme models face forward again the next time theme select opens. Clearing
                // returnToGame means a later buy screen returns to the main menu.
                for(int i = 0; i < themeSelectRotation.Count; i++)
                    themeSelectRotation[i] = 0;
                returnToGame = false;
            }

            // The highscore component is disabled during play and enabled again when heading to
            // the main menu. The else branch reads targetScreen, which equals newScreen whenever
            // the guard above took effect.
            if (newScreen == Screens.Ingame)
                Highscores.HighscoreComponent.Global.Enabled = false;
            else if(targetScreen == Screens.MainMenu)
                Highscores.HighscoreComponent.Global.Enabled = true;

            // Scores are loaded at the moment of switching, from the source used last, so they are
            // ready before the window finishes reopening.
            if (newScreen == Screens.Highscores)
                updateScores(getOnlineScores);
        }

        /// <summary>
        /// Fills the shared scores buffer from either the online or the local table and stores the
        /// returned count. It remembers the choice so Draw can show the matching header and X can
        /// switch to the other table.
        /// </summary>
        public void updateScores(bool online)
        {
            if (online)
                numberScores = Highscores.HighscoreComponent.Global.GetHighscores(scores);
            else
                numberScores = Highscores.HighscoreComponent.Global.GetLocalHighscores(scores);

            getOnlineScores = online;
        }

        public void Update(GameTime gameTime)
        {
            // Burst rotation advances before any early return, so the backdrop keeps turning
            // during window transitions.
            burstRot += (float)gameTime.ElapsedGameTime.TotalSeconds * 0.1f;

            // if the current menu is currently going to be replaced, shrink the window
            // until it is replaced by the new window, as noted in switchTo(Screens)
            if (windowShrinking)
            {
                // Shrinking from 1 takes about ten updates. Because 0.1 steps in float may not
                // land exactly on 0, the test uses <= and the size is clamped. Only then does
                // currentScreen take the target and the window start growing.
                currentWindowSize -= 0.1f;
                if (currentWindowSize <= 0)
                {
                    windowIncreasing = true;
                    windowShrinking = false;
                    currentWindowSize = 0;
                    currentScreen = targetScreen;

                    // The start cue plays when the screen actually changes to Ingame, not when the
                    // switch was asked for.
                    if (currentScreen == Screens.Ingame)
                        AvatarDash.game.soundBank.PlayCue("begin");
                }
                
            }

            // if the new menu is appearing, increase the window until it is full size
            else if (windowIncreasing)
            {
                // Grows the window by the same step and clamps it at exactly 1, which the input
                // check below depends on.
                currentWindowSize += 0.1f;
                if (currentWindowSize >= 1)
                {
                    windowIncreasing = false;
                    windowShrinking = false;
                    currentWindowSize = 1;
                }
            }

            // if the window is not full size, do not carry out any menu interaction
            if (currentWindowSize < 1)
                return;

            // checks to see if the player has chosen another option from the menus
            updateButtonSelection();

            if (currentScreen == Screens.MainMenu)
            {

                // if on the main menu screen, check for the selected button
                int maxButtons = 4;
                if (Guide.IsTrialMode)
                    maxButtons = 5;

                // Wraps in both directions: moving down past the last row returns to row 0, and
                // moving up past row 0 goes to the last row.
                if (currentButton > maxButtons)
                    currentButton = 0;
                else if (currentButton < 0)
                    currentButton = maxButtons;

                // if the player pressed accept, carry out the required function from
                // accepting on the current button
                if (checkAcceptButton() != -1)
                {
                    // speedrun and survival
                    if (currentButton == 0 || currentButton == 1)
                    {
                        // Survival is locked in trial mode and sends the player to the buy screen.
                        // Otherwise the row index 0 or 1 becomes the game type.
                        if (currentButton == 1 && Guide.IsTrialMode)
                        {
                            switchTo(Screens.Buy);
                        }
                        else
                        {
                            selectedGametype = currentButton;
                            switchTo(Screens.ThemeSelect);
                        }
                    }

                    // highscores menu
                    else if (currentButton == 2)
                        switchTo(Screens.Highscores);

                    // help menu
                    else if (currentButton == 3)
                        switchTo(Screens.HelpOptions);

                    // buy now!
                    else if (currentButton == 4 && Guide.IsTrialMode)
                        switchTo(Screens.Buy);

                    // return to dash or exit
                    else if (currentButton == 4 || currentButton == 5)
                        switchTo(Screens.Exit);
                }

                // if the player pressed back, return to the splash screen
                else if (checkBackButton() != -1)
                    switchTo(Screens.Splash);
            }

            else if (currentScreen == Screens.Stats)
            {
                // Cleared on every frame of the stats screen, so only the accept path below leaves
                // it set when going to buy.
                returnToGame = false;
                // Acts on the flag set by an accept in an earlier frame. Starting the new dash is
                // delayed by one Update after setScores has been called.
                if (respawn)
                {
                    switchTo(Screens.Ingame);
                    AvatarDash.game.setupNewDash();
                    respawn = false;
                }
                if (checkAcceptButton() != -1)
                {
                    // Trial players cannot replay directly. They go to buy with returnToGame set,
                    // so buying from there resumes a dash.
                    if (Guide.IsTrialMode)
                    {
                        returnToGame = true;
                        switchTo(Screens.Buy);
                        respawn = false;
                    }
                    else
                    {
                        // Full game: scores are stored now, and the respawn flag starts the next
                        // dash on the following Update.
                        AvatarDash.game.setScores();
                        respawn = true;
                    } 
                }

                else if (checkBackButton() != -1)
                {
                    // Back goes to buy in trial mode, with returnToGame left false so buy returns
                    // to the main menu. In the full game, scores are stored and the main menu
                    // opens.
                    if (Guide.IsTrialMode)
                    {
                        switchTo(Screens.Buy);
                        respawn = false;
                    }
                    else
                    {
                        AvatarDash.game.setScores();
                        switchTo(Screens.MainMenu);
                        respawn = false;
                    }  
                }
            }

            else if (currentScreen == Screens.PlayerJoin)
            {
                // if the player pressed A to join, add them to a random available
                // avatar in the world
                int accept = checkAcceptButton();
                // Loading happens on the Update after a slot is claimed, and the Loaded flags keep
                // LoadPlayer from running again. Slot 2 is never loaded in trial mode.
                if (player1Joined && !player1Loaded)
                {
                    AvatarDash.game.LoadPlayer(player1ID, true);
                    player1Loaded = true;
                }
                if (player2Joined && !player2Loaded && !Guide.IsTrialMode)
                {
                    AvatarDash.game.LoadPlayer(player2ID, false);
                    player2Loaded = true;
                }

                if(accept != -1)
                {
                    AvatarDash.game.soundBank.PlayCue("click4");
                    // The branches are tried in order. The first accept from any pad claims slot 1
                    // with that pad's index; for example, pad Two pressing A sets player1ID to
                    // Two. A second press from the slot-1 pad starts the dash only when players
                    // exist and every avatar renderer reports IsLoaded.
                    if (!player1Joined)
                    {
                        player1ID = (PlayerIndex)accept;
                        player1Joined = true;
                    }
                    else if (player1Joined && accept == (int)player1ID && AvatarDash.game.players.Count > 0)
                    {
                        bool ok = true;
                        for (int i = 0; i < AvatarDash.game.players.Count; i++)
                        {
                            if (!AvatarDash.game.players[i].avatarRenderer.IsLoaded)
                            {
                                ok = false;
                                break;
                            }
                        }
                        if (ok)
                        {
                            AvatarDash.game.setupNewDash();
                            switchTo(Screens.Ingame);
                        }
                    }
                    else if (!player2Joined && !Guide.IsTrialMode)
                    {
                        player2ID = (PlayerIndex)accept;
                        player2Joined = true;
                    }
                    else if (player2Joined && accept == (int)player2ID && AvatarDash.game.players.Count > 0 && !Guide.IsTrialMode)
                    {
                        bool ok = true;
                        for (int i = 0; i < AvatarDash.game.players.Count; i++)
                        {
                            if (!AvatarDash.game.players[i].avatarRenderer.IsLoaded)
                            {
                                ok = false;
                                break;
                            }
                        }
                        if (ok)
                        {
                            AvatarDash.game.setupNewDash();
                            switchTo(Screens.Ingame);
                        }
                    }
                }

                // Back is checked on the same frame, using the same variable for the pad index.
                accept = checkBackButton();
                if (accept != -1)
                {
                    // leave player slot
                    if (accept == (int)player1ID && player1Joined)
                    {
                        // Leaving slot 1 removes the first player entry. Slot 2 removes the second
                        // entry, or the only one if just one exists. Both call loadRenderTargets
                        // on the game after the change and reset the slot's flags so it can be
                        // claimed again.
                        if (AvatarDash.game.players.Count > 0)
                            AvatarDash.game.players.RemoveAt(0);
                        AvatarDash.game.loadRenderTargets();
                        player1Joined = false;
                        player1Loaded = false;
                    }
                    else if (accept == (int)player2ID && player2Joined)
                    {
                        if (AvatarDash.game.players.Count >= 2)
                            AvatarDash.game.players.RemoveAt(1);
                        else if (AvatarDash.game.players.Count == 1)
                            AvatarDash.game.players.RemoveAt(0);
                        AvatarDash.game.loadRenderTargets();
                        player2Joined = false;
                        player2Loaded = false;
                    }

                    // return to theme select
                    else
                    {
                        // A back press from a pad that holds no slot returns to theme select. The
                        // Loaded flags and the game's players are cleared on the next entry to
                        // player join through switchTo.
                        switchTo(Screens.ThemeSelect);
                        player1Joined = false;
                        player2Joined = false;
                    }
                }
                    
            }

            // used when the player selects a theme
            else if (currentScreen == Screens.ThemeSelect)
            {

                // Two entries only: index 0 for the island and 1 for the mountain, wrapping in
                // both directions.
                if(currentButton > 1)
                    currentButton = 0;
                else if(currentButton < 0)
                    currentButton = 1;

                if (currentButton == 0)
                {
                    // The selected model turns at 1 radian per second and its speed is held at 1.
                    // The other model keeps turning while its speed drops by 0.05 per Update; from
                    // 1 it stops after about 20 updates.
                    islandSpeed = 1;
                    themeSelectRotation[0] += 1 * (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (mountainSpeed > 0)
                    {
                        themeSelectRotation[1] += mountainSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds;
                        mountainSpeed -= 0.05f;
                    }
                }
                else
                {
                    mountainSpeed = 1;
                    themeSelectRotation[1] += 1 * (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (islandSpeed > 0)
                    {
                        themeSelectRotation[0] += islandSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds;
                        islandSpeed -= 0.05f;
                    }
                }

                if (checkAcceptButton() != -1)
                {
                    // In trial mode only the island continues to player join, and the mountain
                    // opens the buy screen. updateButtonSelection does not move the selection on
                    // this screen in trial mode, so the index stays at the 0 set by switchTo.
                    if (Guide.IsTrialMode)
                    {
                        
                        if(currentButton == 0)
                        {
                            selectedTheme = currentButton;
                            switchTo(Screens.PlayerJoin);
                        }
                        else
                            switchTo(Screens.Buy);
                    }
                    else
                    {
                        // The chosen index becomes selectedTheme directly, matching the order of
                        // themeSelectModels.
                        selectedTheme = currentButton;
                        switchTo(Screens.PlayerJoin);
                    }
                }
                else if (checkBackButton() != -1)
                    switchTo(Screens.MainMenu);

                // Scale by 2, turn about Y, then move left or right by 0.57, applied in that order
                // under XNA's row-vector convention. The offsets match the button columns at x 504
                // and 779. The matrices are rebuilt here so Draw uses this frame's rotation.
                islandWorld = Matrix.CreateScale(2) *
                    Matrix.CreateRotationY(themeSelectRotation[0]) *
                    Matrix.CreateTranslation(new Vector3(-0.57f, 0.15f, 0));
                mountainWorld = Matrix.CreateScale(2) *
                    Matrix.CreateRotationY(themeSelectRotation[1]) *
                    Matrix.CreateTranslation(new Vector3(0.57f, 0.05f, 0));
            }

            else if (currentScreen == Screens.HelpOptions)
            {
                // Only the help row reacts to accept. The two volume rows are changed with left
                // and right inside updateButtonSelection.
                if(currentButton == 0 && checkAcceptButton() != -1)
                    switchTo(Screens.Help);
                if(checkBackButton() != -1)
                    switchTo(Screens.MainMenu);
            }

            else if (currentScreen == Screens.Help)
            {
                // Either accept or back closes the help page and returns to the options list.
                if (checkAcceptButton() != -1 || checkBackButton() != -1)
                    switchTo(Screens.HelpOptions);
            }

            else if (currentScreen == Screens.Buy)
            {
                // The returned index is the pad that pressed accept, and it is passed on as the
                // player for the marketplace.
                int accept = checkAcceptButton();
                if (accept != -1)
                {
                    try
                    {
                        // shows the market place and sets the current trial game to a full game
                        Guide.ShowMarketplace((PlayerIndex)accept);

                        // if the player was midgame when they clicked on the buy now button, 
                        // return to the game and resume the level, otherwise return to the main menu
                        if (returnToGame)
                        {
                            // Resuming after a buy from the stats screen starts a fresh dash. From
                            // any other screen, buy returns to the main menu.
                            switchTo(Screens.Ingame);
                            AvatarDash.game.setupNewDash();
                        }
                        else
                        {
                            switchTo(Screens.MainMenu);
                        }
                    }
                    catch (Exception)
                    {
                        switchTo(Screens.CantBuy);
                    }
                }
                else if(checkBackButton() != -1)
                    switchTo(Screens.MainMenu);
            }


            else if (currentScreen == Screens.Highscores)
            {
                // These three checks are separate ifs, so more than one can act in the same frame.
                // X reloads from the other source and updates getOnlineScores.
                if (checkButton(Buttons.Y) != -1)
                    switchTo(Screens.ClearScores);
                if (checkButton(Buttons.X) != -1)
                    updateScores(!getOnlineScores);
                if (checkBackButton() != -1)
                    switchTo(Screens.MainMenu);
            }

            else if (currentScreen == Screens.ClearScores)
            {
                if (checkAcceptButton() != -1)
                {
                    // After clearing, switching back to highscores reloads the now-empty list
                    // through switchTo. Back returns without clearing.
                    Highscores.HighscoreComponent.Global.ClearHighscores();
                    switchTo(Screens.Highscores);
                }
                else if (checkBackButton() != -1)
                    switchTo(Screens.Highscores);
            }

            else if (currentScreen == Screens.Exit)
            {
                // Accept asks the game to exit. Back returns to the main menu.
                if (checkAcceptButton() != -1)
                    AvatarDash.game.Exit();
                else if (checkBackButton() != -1)
                    switchTo(Screens.MainMenu);
            }
            else if (currentScreen == Screens.Splash)
            {
                if (checkAcceptButton() != -1)
                {
                    // Sets a flag on the highscore component before leaving the splash screen. The
                    // splash screen has no back handling.
                    Highscores.HighscoreComponent.Global.userWantsToLoad_ = true;
                    switchTo(Screens.MainMenu);
                }
            }
            else if (currentScreen == Screens.CantBuy)
            {
                if (checkAcceptButton() != -1 || checkBackButton() != -1)
                    switchTo(Screens.MainMenu);
            }

            // Must stay the last step of Update. Every check this frame compares against the
            // previous frame, and the next frame then compares against this one.
            for (int i = 0; i < 4; i++)
            {
                previousStates[i] = GamePad.GetState((PlayerIndex)i);
            }
            
        }

        /// <summary>
        /// Method used to check all inputs to see if any of the buttons need to be selected
        /// </summary>
        public void updateButtonSelection()
        {
            if (currentScreen == Screens.ThemeSelect)
            {
                // In trial mode the theme selection is never moved from here.
                if (Guide.IsTrialMode)
                    return;
                for (int i = 0; i < 4; i++)
                {
                    // On this screen right moves the index down and left moves it up. The continue
                    // limits each pad to one move per frame.
                    if (GamePad.GetState((PlayerIndex)i).ThumbSticks.Left.X > 0.5f &&
                        previousStates[i].ThumbSticks.Left.X < 0.5f ||
                        GamePad.GetState((PlayerIndex)i).IsButtonDown(Buttons.DPadRight) &&
                        previousStates[i].IsButtonUp(Buttons.DPadRight))
                    {
                        currentButton--;
                        continue;
                    }
                    if (GamePad.GetState((PlayerIndex)i).ThumbSticks.Left.X < -0.5f &&
                        previousStates[i].ThumbSticks.Left.X > -0.5f ||
                        GamePad.GetState((PlayerIndex)i).IsButtonDown(Buttons.DPadLeft) &&
                        previousStates[i].IsButtonUp(Buttons.DPadLeft))
                    {
                        currentButton++;
                        continue;
                    }
                }
            }
            else if (currentScreen == Screens.HelpOptions)
            {
                // Up and down move between the three rows, and the index is wrapped to 0-2 after
                // each pad so the volume check below always sees a valid row.
                for (int i = 0; i < 4; i++)
                {
                    if (GamePad.GetState((PlayerIndex)i).ThumbSticks.Left.Y > 0.5f &&
                        previousStates[i].ThumbSticks.Left.Y < 0.5f ||
                        GamePad.GetState((PlayerIndex)i).IsButtonDown(Buttons.DPadUp) &&
                        previousStates[i].IsButtonUp(Buttons.DPadUp))
                    {
                        currentButton--;
                    }
                    else if (GamePad.GetState((PlayerIndex)i).ThumbSticks.Left.Y < -0.5f &&
                        previousStates[i].ThumbSticks.Left.Y > -0.5f ||
                        GamePad.GetState((PlayerIndex)i).IsButtonDown(Buttons.DPadDown) &&
                        previousStates[i].IsButtonUp(Buttons.DPadDown))
                    {
                        currentButton++;
                    }

                    if (currentButton > 2)
                        currentButton = 0;
                    else if (currentButton < 0)
                        currentButton = 2;

                    // Row 0 is the help entry and ignores left and right. Rows 1 and 2 change the
                    // music and effects volume by one step in the direction pushed.
                    if (currentButton != 0)
                    {
                        if (GamePad.GetState((PlayerIndex)i).ThumbSticks.Left.X > 0.5f &&
                        previousStates[i].ThumbSticks.Left.X < 0.5f ||
                        GamePad.GetState((PlayerIndex)i).IsButtonDown(Buttons.DPadRight) &&
                        previousStates[i].IsButtonUp(Buttons.DPadRight))
                        {
                            if(currentButton == 1)
                                musicVolume(1);
                            else
                                sfxVolume(1);
                        }
                        else if (GamePad.GetState((PlayerIndex)i).ThumbSticks.Left.X < -0.5f &&
                            previousStates[i].ThumbSticks.Left.X > -0.5f ||
                            GamePad.GetState((PlayerIndex)i).IsButtonDown(Buttons.DPadLeft) &&
                            previousStates[i].IsButtonUp(Buttons.DPadLeft))
                        {
                            if(currentButton == 1)
                                musicVolume(-1);
                            else
                                sfxVolume(-1);
                        }
                    }
                }

                
            }

            else
            {
                // checks to see if the left thumb stick has been used, or has had the DPad pressed downwards
                for (int i = 0; i < 4; i++)
                {
                    // Every other screen uses vertical movement only. Wrapping is left to the
                    // per-screen code in Update, because only some screens use currentButton.
                    if (GamePad.GetState((PlayerIndex)i).ThumbSticks.Left.Y > 0.5f &&
                        previousStates[i].ThumbSticks.Left.Y < 0.5f ||
                        GamePad.GetState((PlayerIndex)i).IsButtonDown(Buttons.DPadUp) &&
                        previousStates[i].IsButtonUp(Buttons.DPadUp))
                    {
                        currentButton--;
                        continue;
                    }
                    if (GamePad.GetState((PlayerIndex)i).ThumbSticks.Left.Y < -0.5f &&
                        previousStates[i].ThumbSticks.Left.Y > -0.5f ||
                        GamePad.GetState((PlayerIndex)i).IsButtonDown(Buttons.DPadDown) &&
                        previousStates[i].IsButtonUp(Buttons.DPadDown))
                    {
                        currentButton++;
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Changes the effects volume by 0.1 per step and clamps it to 0-1. For example, 0.95 plus
        /// one step is 1.05, which becomes 1. The result is applied to the "Default" audio
        /// category.
        /// </summary>
        private void sfxVolume(int dir)
        {
            AvatarDash.game.sfxVolume += (0.1f * dir);
            if (AvatarDash.game.sfxVolume > 1)
                AvatarDash.game.sfxVolume = 1;
            else if (AvatarDash.game.sfxVolume < 0)
                AvatarDash.game.sfxVolume = 0;
            AvatarDash.game.audioEngine.GetCategory("Default").SetVolume(AvatarDash.game.sfxVolume);
        }

        /// <summary>
        /// Same stepping and clamping as the effects volume, applied to MediaPlayer.Volume for the
        /// music.
        /// </summary>
        private void musicVolume(int dir)
        {
            AvatarDash.game.musicVolume += (0.1f * dir);
            if (AvatarDash.game.musicVolume > 1)
                AvatarDash.game.musicVolume = 1;
            else if (AvatarDash.game.musicVolume < 0)
                AvatarDash.game.musicVolume = 0;
            MediaPlayer.Volume = AvatarDash.game.musicVolume;
        }

        /// <summary>
        /// Checks all inputs to see if a desired button has been pressed
        /// </summary>
        /// <param name="b">The button that is being checked</param>
        /// <returns>The player ID that has pressed the button, or -1 if no
        /// players pressed the button</returns>
        public int checkButton(Buttons b)
        {
            // Returns the lowest pad index whose button went down this frame. Presses on
            // higher-numbered pads in the same frame are not reported.
            for (int i = 0; i < 4; i++)
                if (GamePad.GetState((PlayerIndex)i).IsButtonDown(b))
                    if (previousStates[i].IsButtonUp(b))
                        return i;
            return -1;
        }

        /// <summary>
        /// Checks all inputs to see if the Accept button has been pressed, currently
        /// the A button and Start
        /// </summary>
        /// <returns>The player ID that has pressed an accept button, or -1 if no
        /// players pressed an accept button</returns>
        public int checkAcceptButton()
        {
            // For each pad, A is tested before Start. The first pad index with a new press of
            // either button is returned.
            for (int i = 0; i < 4; i++)
            {
                if (GamePad.GetState((PlayerIndex)i).IsButtonDown(Buttons.A))
                    if (previousStates[i].IsButtonUp(Buttons.A))
                        return i;
                if (GamePad.GetState((PlayerIndex)i).IsButtonDown(Buttons.Start))
                    if (previousStates[i].IsButtonUp(Buttons.Start))
                        return i;
            }
            return -1;
        }


        /// <summary>
        /// Checks all inputs to see if a Back button has been pressed, currently
        /// the B button or Back
        /// </summary>
        /// <returns>The player ID that has pressed a back button, or -1 if no
        /// players pressed a back button</returns>
        public int checkBackButton()
        {
            // Same search as the accept check, with B tested before Back.
            for (int i = 0; i < 4; i++)
            {
                if (GamePad.GetState((PlayerIndex)i).IsButtonDown(Buttons.B))
                    if (previousStates[i].IsButtonUp(Buttons.B))
                        return i;
                if (GamePad.GetState((PlayerIndex)i).IsButtonDown(Buttons.Back))
                    if (previousStates[i].IsButtonUp(Buttons.Back))
                        return i;
            }
            return -1;
        }

        public void Draw()
        {
            // draws the background images to the screen
            AvatarDash.game.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            // The stats screen, and the buy screen when it was reached from the stats screen, are
            // drawn without the backdrop. The burst turns about its centre (512, 512) at twice its
            // size.
            if (currentScreen != Screens.Stats)
            if(currentScreen != Screens.Buy || !returnToGame)
            {
            AvatarDash.game.spriteBatch.Draw(background, Vector2.Zero, menuColor);
            AvatarDash.game.spriteBatch.Draw(burst, new Vector2(470, 500), null, Color.White, burstRot, new Vector2(512, 512), 2, SpriteEffects.None, 0);
            AvatarDash.game.spriteBatch.Draw(foreground, Vector2.Zero, menuColor);}

            // draws the menu window
            if (currentScreen != Screens.Splash)
            {
                // The window is scaled about its own centre, so it grows and shrinks in place at
                // windowCenter.
                Vector2 windowOffset = new Vector2(menuWindow.Width * 0.5f, menuWindow.Height * 0.5f);
                AvatarDash.game.spriteBatch.Draw(menuWindow, windowCenter, null, Color.White, 0, windowOffset, currentWindowSize, SpriteEffects.None, 0);
            }
            else
            {
                // The text scale swings between 0.975 and 1.225 (1.1 ± 0.125). Its phase moves by
                // 0.05 on each Draw call rather than by elapsed time.
                pressScale += 0.05f;
                AvatarDash.game.spriteBatch.DrawString(AvatarDash.game.bigFont, "Press A To Start", new Vector2(640, 500), Color.White, 0, 
                    AvatarDash.game.bigFont.MeasureString("Press A To Start") * 0.5f, 1.1f + (float)Math.Sin(pressScale) * 0.125f, SpriteEffects.None, 0);
            }

            // if the menu window is not full size, do not draw the rest of the menu
            if (currentWindowSize < 1)
            {
                AvatarDash.game.spriteBatch.End();
                return;
            }

            // draws the menu buttons for the Main Menu screen
            if (currentScreen == Screens.MainMenu)
            {
                // The trial game draws all six buttons starting at y 150. The full game draws five
                // starting at y 170, and row 4 shows texture 5 so buy now is skipped. Rows are 65
                // pixels apart; in the full game that gives y values of 170, 235, 300, 365 and
                // 430.
                int maxButtons = mainMenuButtonsH.Count;
                int offset = 150;
                if (!Guide.IsTrialMode)
                {
                    maxButtons--;
                    offset = 170;
                }
                for (int i = 0; i < maxButtons; i++)
                {
                    int buttonToDraw = i;
                    if (i == 4 && !Guide.IsTrialMode)
                        buttonToDraw++;
                    Vector2 buttonPosition = new Vector2(windowCenter.X, offset + (i * 65));
                    Vector2 buttonOffset = new Vector2(mainMenuButtonsN[buttonToDraw].Width * 0.5f, mainMenuButtonsN[i].Height * 0.5f);
                    // The highlight compares currentButton with the row index, not the texture
                    // index, matching how Update numbers the rows.
                    if (currentButton == i)
                        AvatarDash.game.spriteBatch.Draw(mainMenuButtonsH[buttonToDraw], buttonPosition, null, Color.White, 0, buttonOffset, 1, SpriteEffects.None, 0);
                    else
                        AvatarDash.game.spriteBatch.Draw(mainMenuButtonsN[buttonToDraw], buttonPosition, null, Color.White, 0, buttonOffset, 1, SpriteEffects.None, 0);
                }
            }

            else
            {
                // the Stats screen
                if (currentScreen == Screens.Stats)
                {
                    Vector2 drawPos = windowCenter;
                    Vector2 statsOffset = new Vector2(statsScreen.Width * 0.5f, statsScreen.Height * 0.5f);
                    AvatarDash.game.spriteBatch.Draw(statsScreen, drawPos, null, Color.White, 0, statsOffset, 1, SpriteEffects.None, 0);

                    // With two players the columns sit at x 490 and 790, since each pass moves X
                    // by 300. A single player is centred at 640 and uses the larger font with
                    // 40-pixel line spacing.
                    drawPos = new Vector2(490, 175);
                    if (AvatarDash.game.players.Count == 1)
                        drawPos.X = 640;
                    float yOffset = 30;
                    // set the font to another type if there is only one player, needed so
                    // the font fits on the screen nicely
                    SpriteFont fontUsed = AvatarDash.game.hudFont;
                    if (AvatarDash.game.players.Count == 1)
                    {
                        fontUsed = AvatarDash.game.bigFont;
                        yOffset = 40;
                    }
                    for (int i = 0; i < AvatarDash.game.players.Count; i++)
                    {
                        drawPos.Y = 200;
                        Player player = AvatarDash.game.players[i];

                        string gamertag;
                        // Any exception while reading the gamertag for the player's pad index
                        // falls back to a numbered name; for example, the second player shows
                        // "Player2".
                        try
                        {
                            gamertag = SignedInGamer.SignedInGamers[player.index].Gamertag;
                        }
                        catch (Exception)
                        {
                            gamertag = "Player" + (i + 1);
                        }

                        // need the drawOffset to be half the size of the string, but I also
                        // need the offset to move down one per line of text of there will be
                        // just one character on each line, no matter what
                        statsOffset = fontUsed.MeasureString(gamertag) * 0.5f;

                        AvatarDash.game.spriteBatch.DrawString(fontUsed, gamertag, drawPos, Color.White, 0, statsOffset, 1, SpriteEffects.None, 0);

                        drawPos.Y += yOffset;

                        // The "0." format shows the score rounded to a whole number with no
                        // decimals.
                        string text = "Score:  " + player.score.ToString("0.");
                        statsOffset = fontUsed.MeasureString(text) * 0.5f;
                        AvatarDash.game.spriteBatch.DrawString(fontUsed, text, drawPos, Color.White, 0, statsOffset, 1, SpriteEffects.None, 0);
                        drawPos.Y += yOffset;

                        text = "Jumps:  " + player.jumpCount;
                        statsOffset = fontUsed.MeasureString(text) * 0.5f;
                        AvatarDash.game.spriteBatch.DrawString(fontUsed, text, drawPos, Color.White, 0, statsOffset, 1, SpriteEffects.None, 0);
                        drawPos.Y += yOffset;

                        text = "Water:  " + player.deoderant;
                        statsOffset = fontUsed.MeasureString(text) * 0.5f;
                        AvatarDash.game.spriteBatch.DrawString(fontUsed, text, drawPos, Color.White, 0, statsOffset, 1, SpriteEffects.None, 0);
                        drawPos.Y += yOffset;

                        text = "Landings:  " + player.landings;
                        statsOffset = fontUsed.MeasureString(text) * 0.5f;
                        AvatarDash.game.spriteBatch.DrawString(fontUsed, text, drawPos, Color.White, 0, statsOffset, 1, SpriteEffects.None, 0);
                        drawPos.Y += yOffset * 3;

                        drawPos.X += 300;
                    }
                    if (AvatarDash.game.players.Count > 1)
                    {
                        // The difference is player 1's score minus player 2's. If it is under 0.5
                        // either way the result is a tie. A negative value puts the winner label
                        // over the second column at x 790; for example, 300 - 450 = -150. A
                        // positive value puts it at x 490.
                        float whoWon = AvatarDash.game.players[0].score - AvatarDash.game.players[1].score;
                        if (Math.Abs(whoWon) < 0.5)
                            AvatarDash.game.spriteBatch.Draw(tiedText, new Vector2(640, 375), null, Color.White, 0, new Vector2(tiedText.Width, tiedText.Height) * 0.5f, 1, SpriteEffects.None, 0);
                        else if (whoWon < 0)
                            AvatarDash.game.spriteBatch.Draw(winnerText, new Vector2(790, 375), null, Color.White, 0, new Vector2(winnerText.Width, winnerText.Height) * 0.5f, 1, SpriteEffects.None, 0);
                        else
                            AvatarDash.game.spriteBatch.Draw(winnerText, new Vector2(490, 375), null, Color.White, 0, new Vector2(winnerText.Width, winnerText.Height) * 0.5f, 1, SpriteEffects.None, 0);
                    }
                }

                // the Buy Now screen
                else if (currentScreen == Screens.Buy)
                {
                    Vector2 pos = windowCenter;
                    Vector2 offset = new Vector2(buyGameScreen.Width * 0.5f, buyGameScreen.Height * 0.5f);
                    AvatarDash.game.spriteBatch.Draw(buyGameScreen, pos, null, Color.White, 0, offset, 1, SpriteEffects.None, 0);
                }

                // the Theme Select screen
                else if (currentScreen == Screens.ThemeSelect)
                {
                    // The header sits at the top of the window, and the two theme buttons are
                    // placed 275 pixels apart at x 504 and 779, the same columns used on the
                    // player-join screen.
                    Vector2 offset = new Vector2(themeSelectHeader.Width * 0.5f, themeSelectHeader.Height * 0.5f);
                    AvatarDash.game.spriteBatch.Draw(themeSelectHeader, new Vector2(640, 115), null, Color.White, 0, offset, 1, SpriteEffects.None, 0);

                    offset = new Vector2(themeSelectButtonsH[0].Width * 0.5f, themeSelectButtonsH[0].Height * 0.5f);
                    for(int i = 0; i < themeSelectButtonsH.Count; i++)
                    {
                        Vector2 pos = new Vector2(504, 330);
                        pos.X += i * 275;
                        if (currentButton == i)
                        {
                            AvatarDash.game.spriteBatch.Draw(themeSelectButtonsH[i], pos, null, Color.White, 0, offset, 1, SpriteEffects.None, 0);
                        }
                        else
                        {
                            AvatarDash.game.spriteBatch.Draw(themeSelectButtonsN[i], pos, null, Color.White, 0, offset, 1, SpriteEffects.None, 0);
                        }
                    }

                    // draw the 3D
                    AvatarDash.game.spriteBatch.End();
                    AvatarDash.game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;

                    // These values are shared by both models. The light comes from above and in
                    // front, and the eye position used for the rim lighting sits at (0, 0, 2).
                    effect.Parameters["View"].SetValue(View);
                    effect.Parameters["Projection"].SetValue(Projection);
                    effect.Parameters["WaterTint"].SetValue(0);
                    effect.Parameters["LightDir"].SetValue(new Vector3(0, 1, 1));
                    effect.Parameters["EyePos"].SetValue(new Vector3(0, 0, 2));

                    for (int i = 0; i < themeSelectModels[0].Count; i++)
                    {
                        // Each mesh draws with the shared effect assigned in the constructor. Its
                        // own saved texture is bound to slot 0 just before drawing.
                        effect.Parameters["World"].SetValue(islandWorld);
                        AvatarDash.game.GraphicsDevice.Textures[0] = themeSelectModels[0][i].texture;
                        themeSelectModels[0][i].mesh.Draw();
                    }

                    for (int i = 0; i < themeSelectModels[1].Count; i++)
                    {
                        effect.Parameters["World"].SetValue(mountainWorld);
                        AvatarDash.game.GraphicsDevice.Textures[0] = themeSelectModels[1][i].texture;
                        themeSelectModels[1][i].mesh.Draw();
                    }

                    // The batch is restarted so the padlock can be drawn on top of the models and
                    // the End at the bottom of Draw has a matching Begin.
                    AvatarDash.game.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

                    if (Guide.IsTrialMode)
                    {
                        // In trial mode a padlock is drawn over the mountain theme, at 60% of its
                        // size.
                        AvatarDash.game.spriteBatch.Draw(padlock, new Vector2(770, 300), null, Color.White, 0, new Vector2(padlock.Width, padlock.Height) * 0.5f, 0.6f, SpriteEffects.None, 0);
                    }

                }

                // the Player Join screen
                else if (currentScreen == Screens.PlayerJoin)
                {
                    // Two highlight frames mark the join slots at x 504 and 779.
                    Vector2 offset = new Vector2(playerHeader.Width * 0.5f, playerHeader.Height * 0.5f);
                    AvatarDash.game.spriteBatch.Draw(playerHeader, new Vector2(640, 115), null, Color.White, 0, offset, 1, SpriteEffects.None, 0);

                    offset = new Vector2(largeHighlight.Width * 0.5f, largeHighlight.Height * 0.5f);
                    Vector2 pos1 = new Vector2(504, 300);
                    AvatarDash.game.spriteBatch.Draw(largeHighlight, pos1, null, Color.White, 0, offset, 1, SpriteEffects.None, 0);
                    pos1.X += 275;
                    AvatarDash.game.spriteBatch.Draw(largeHighlight, pos1, null, Color.White, 0, offset, 1, SpriteEffects.None, 0);

                    if (player1Joined)
                    {
                        // The signed-in gamer for the claiming pad gives the name. If no gamer is
                        // signed in on that pad, a fixed "Player1" label is shown instead.
                        if (SignedInGamer.SignedInGamers[player1ID] != null)
                        {
                            AvatarDash.game.spriteBatch.DrawString(
                                playerNameFont,
                                SignedInGamer.SignedInGamers[player1ID].Gamertag,
                                new Vector2(504, 480),
                                Color.White, 0,
                                playerNameFont.MeasureString(SignedInGamer.SignedInGamers[player1ID].Gamertag) * 0.5f,
                                1, SpriteEffects.None, 0);
                        }
                        else 
                        {
                            AvatarDash.game.spriteBatch.DrawString(
                                playerNameFont,
                                "Player1",
                                new Vector2(504, 480),
                                Color.White, 0,
                                playerNameFont.MeasureString("Player1") * 0.5f,
                                1, SpriteEffects.None, 0);
                        }

                        if (AvatarDash.game.players.Count > 0 && AvatarDash.game.players[0].avatarRenderer != null)
                        {
                            // The avatar is scaled to 0.75, turned by about π to face the camera,
                            // and moved left to the first slot, using the menu camera. It draws
                            // straight to the device, while the deferred sprites queued around it
                            // are only drawn at End, so the sprites appear over it.
                            AvatarDash.game.players[0].avatarRenderer.World = Matrix.CreateScale(0.75f) * Matrix.CreateRotationY(3.14f)
                                * Matrix.CreateTranslation(new Vector3(-0.57f, -0.25f, 0));
                            AvatarDash.game.players[0].avatarRenderer.View = View;
                            AvatarDash.game.players[0].avatarRenderer.Projection = Projection;
                            AvatarDash.game.players[0].avatarRenderer.Draw(AvatarDash.game.players[0].animController.BoneTransforms,
                                AvatarDash.game.players[0].customExpression);
                        }
                    }
                    else
                    {
                        AvatarDash.game.spriteBatch.DrawString(
                                playerNameFont,
                                "Join Now!",
                                new Vector2(504, 480),
                                Color.White, 0,
                                playerNameFont.MeasureString("Join Now!") * 0.5f,
                                1, SpriteEffects.None, 0);
                    }
                    if (player2Joined)
                    {
                        // Same name lookup as slot 1, for the pad that claimed slot 2.
                        if (SignedInGamer.SignedInGamers[player2ID] != null)
                        {
                            AvatarDash.game.spriteBatch.DrawString(
                                playerNameFont,
                                SignedInGamer.SignedInGamers[player2ID].Gamertag,
                                new Vector2(779, 480),
                                Color.White, 0,
                                playerNameFont.MeasureString(SignedInGamer.SignedInGamers[player2ID].Gamertag) * 0.5f,
                                1, SpriteEffects.None, 0);
                        }
                        else
                        {
                            AvatarDash.game.spriteBatch.DrawString(
                                playerNameFont,
                                "Player2",
                                new Vector2(779, 480),
                                Color.White, 0,
                                playerNameFont.MeasureString("Player2") * 0.5f,
                                1, SpriteEffects.None, 0);
                        }

                        if (AvatarDash.game.players.Count > 1 && AvatarDash.game.players[1].avatarRenderer != null)
                        {
                            // Same placement as the first avatar, moved right to line up with the
                            // second slot.
                            AvatarDash.game.players[1].avatarRenderer.World = Matrix.CreateScale(0.75f) * Matrix.CreateRotationY(3.14f)
                                * Matrix.CreateTranslation(new Vector3(0.57f, -0.25f, 0));
                            AvatarDash.game.players[1].avatarRenderer.View = View;
                            AvatarDash.game.players[1].avatarRenderer.Projection = Projection;
                            AvatarDash.game.players[1].avatarRenderer.Draw(AvatarDash.game.players[1].animController.BoneTransforms,
                                AvatarDash.game.players[1].customExpression);
                        }
                    }
                    else
                    {
                        AvatarDash.game.spriteBatch.DrawString(
                                playerNameFont,
                                "Join Now!",
                                new Vector2(779, 480),
                                Color.White, 0,
                                playerNameFont.MeasureString("Join Now!") * 0.5f,
                                1, SpriteEffects.None, 0);
                    }

                    // The start prompt appears only when that slot's avatar renderer reports
                    // IsLoaded, which is the same condition Update checks before starting a dash.
                    if (player1Joined && AvatarDash.game.players.Count > 0 && AvatarDash.game.players[0].avatarRenderer != null
                        && AvatarDash.game.players[0].avatarRenderer.IsLoaded)
                    {
                        AvatarDash.game.spriteBatch.Draw(pressAText, new Vector2(504, 425), null, Color.White, 0,
                            new Vector2(pressAText.Width, pressAText.Height) * 0.5f, 1, SpriteEffects.None, 0);
                    }
                    if (player2Joined && AvatarDash.game.players.Count > 1 && AvatarDash.game.players[1].avatarRenderer != null
                        && AvatarDash.game.players[1].avatarRenderer.IsLoaded)
                    {
                        AvatarDash.game.spriteBatch.Draw(pressAText, new Vector2(779, 425), null, Color.White, 0,
                            new Vector2(pressAText.Width, pressAText.Height) * 0.5f, 1, SpriteEffects.None, 0);
                    }

                    if (Guide.IsTrialMode)
                    {
                        // In trial mode the second slot shows a padlock, because player 2 cannot
                        // join there.
                        AvatarDash.game.spriteBatch.Draw(padlock, new Vector2(770, 300), null, Color.White, 0, new Vector2(padlock.Width, padlock.Height) * 0.5f, 0.6f, SpriteEffects.None, 0);
                    }
                }

                else if (currentScreen == Screens.CantBuy)
                {
                    Vector2 pos = windowCenter;
                    Vector2 offset = new Vector2(buyGameScreen.Width * 0.5f, cantBuy.Height * 0.5f);
                    AvatarDash.game.spriteBatch.Draw(cantBuy, pos, null, Color.White, 0, offset, 1, SpriteEffects.None, 0);
                }

                else if (currentScreen == Screens.Exit)
                {
                    Vector2 pos = windowCenter;
                    Vector2 offset = new Vector2(buyGameScreen.Width * 0.5f, exit.Height * 0.5f);
                    AvatarDash.game.spriteBatch.Draw(exit, pos, null, Color.White, 0, offset, 1, SpriteEffects.None, 0);
                }

                else if (currentScreen == Screens.HelpOptions)
                {
                    // Rows top to bottom: the help button at y 180, the music label at 255 with
                    // its bar at 310, then the effects label at 385 with its bar at 440.
                    int startY = 180;

                    Vector2 pos = windowCenter;
                    Vector2 offset = new Vector2(helpOptionsBG.Width * 0.5f, helpOptionsBG.Height * 0.5f);
                    AvatarDash.game.spriteBatch.Draw(helpOptionsBG, pos, null, Color.White, 0, offset, 1, SpriteEffects.None, 0);

                    pos = new Vector2(windowCenter.X, startY);
                    offset = new Vector2(helpOptionsButtons[0].Width * 0.5f, helpOptionsButtons[0].Height * 0.5f);
                    if(currentButton == 0)
                        AvatarDash.game.spriteBatch.Draw(helpOptionsButtons[1], pos, null, Color.White, 0, offset, 1, SpriteEffects.None, 0);
                    else
                        AvatarDash.game.spriteBatch.Draw(helpOptionsButtons[0], pos, null, Color.White, 0, offset, 1, SpriteEffects.None, 0);

                    pos.Y += 75;

                    if (currentButton == 1)
                    {
                        AvatarDash.game.spriteBatch.Draw(helpOptionsButtons[3], pos, null, Color.White, 0, offset, 1, SpriteEffects.None, 0);
                        pos.Y += 55;

                        AvatarDash.game.spriteBatch.Draw(sliderBar[1], pos, null, Color.White, 0, offset, 1, SpriteEffects.None, 0);
                        // The knob moves from the bar's centre by 8% of the bar width plus the
                        // volume times 80% of it. For example, with a 400-pixel bar and volume
                        // 0.5, X is 640 + 160 + 32 = 832.
                        AvatarDash.game.spriteBatch.Draw(slider[1], new Vector2(pos.X + (AvatarDash.game.musicVolume * sliderBar[0].Width * 0.8f) + (sliderBar[0].Width * 0.08f), pos.Y), null, Color.White, 0, offset, 1, SpriteEffects.None, 0);
                    }
                    else
                    {
                        AvatarDash.game.spriteBatch.Draw(helpOptionsButtons[2], pos, null, Color.White, 0, offset, 1, SpriteEffects.None, 0);
                        pos.Y += 55;

                        AvatarDash.game.spriteBatch.Draw(sliderBar[0], pos, null, Color.White, 0, offset, 1, SpriteEffects.None, 0);
                        AvatarDash.game.spriteBatch.Draw(slider[0], new Vector2(pos.X + (AvatarDash.game.musicVolume * sliderBar[0].Width * 0.8f) + (sliderBar[0].Width * 0.08f), pos.Y), null, Color.White, 0, offset, 1, SpriteEffects.None, 0);
                    }

                    pos.Y += 75;

                    // The effects row uses the same layout and knob formula, driven by sfxVolume,
                    // with highlighted textures when row 2 is selected.
                    if (currentButton == 2)
                    {
                        AvatarDash.game.spriteBatch.Draw(helpOptionsButtons[5], pos, null, Color.White, 0, offset, 1, SpriteEffects.None, 0);
                        pos.Y += 55;

                        AvatarDash.game.spriteBatch.Draw(sliderBar[1], pos, null, Color.White, 0, offset, 1, SpriteEffects.None, 0);
                        AvatarDash.game.spriteBatch.Draw(slider[1], new Vector2(pos.X + (AvatarDash.game.sfxVolume * sliderBar[0].Width * 0.8f) + (sliderBar[0].Width * 0.08f), pos.Y), null, Color.White, 0, offset, 1, SpriteEffects.None, 0);
                    }
                    else
                    {
                        AvatarDash.game.spriteBatch.Draw(helpOptionsButtons[4], pos, null, Color.White, 0, offset, 1, SpriteEffects.None, 0);
                        pos.Y += 55;

                        AvatarDash.game.spriteBatch.Draw(sliderBar[0], pos, null, Color.White, 0, offset, 1, SpriteEffects.None, 0);
                        AvatarDash.game.spriteBatch.Draw(slider[0], new Vector2(pos.X + (AvatarDash.game.sfxVolume * sliderBar[0].Width * 0.8f) + (sliderBar[0].Width * 0.08f), pos.Y), null, Color.White, 0, offset, 1, SpriteEffects.None, 0);
                    }
                    
                }
                else if (currentScreen == Screens.Help)
                {
                    Vector2 pos = windowCenter;
                    Vector2 offset = new Vector2(buyGameScreen.Width * 0.5f, help.Height * 0.5f);
                    AvatarDash.game.spriteBatch.Draw(help, pos, null, Color.White, 0, offset, 1, SpriteEffects.None, 0);
                }
                else if (currentScreen == Screens.Highscores)
                {
                    // The header matches the source that was loaded. If no scores came back, the
                    // empty-table screen is drawn instead.
                    if (numberScores > 0)
                    {
                        if (getOnlineScores)
                            AvatarDash.game.spriteBatch.Draw(scoreScreenOnline, new Vector2(640, 300), null, Color.White, 0,
                                new Vector2(scoreScreen.Width, scoreScreen.Height) * 0.5f, 1, SpriteEffects.None, 0);
                        else
                            AvatarDash.game.spriteBatch.Draw(scoreScreenLocal, new Vector2(640, 300), null, Color.White, 0,
                                new Vector2(scoreScreen.Width, scoreScreen.Height) * 0.5f, 1, SpriteEffects.None, 0);
                    }
                    else
                        AvatarDash.game.spriteBatch.Draw(emptyScoreScreen, new Vector2(640, 300), null, Color.White, 0,
                            new Vector2(emptyScoreScreen.Width, emptyScoreScreen.Height) * 0.5f, 1, SpriteEffects.None, 0);

                    if (numberScores == 0)
                    {
                        AvatarDash.game.spriteBatch.DrawString(AvatarDash.game.bigFont, "No highscores yet\n       Go Dash!", 
                            new Vector2(640, 300), Color.White, 0,
                            AvatarDash.game.bigFont.MeasureString("No highscores yet\n       Go Dash!") * 0.5f,
                            1, SpriteEffects.None, 0);
                    }
                    else
                    {
                        // Each entry is drawn as the gamer name, a dash and the score, centred at
                        // x 640. Entries start at y 170 and step down by 30 pixels.
                        Vector2 pos = new Vector2(640, 170);
                        for (int i = 0; i < numberScores; i++)
                        {
                            Vector2 offset = AvatarDash.game.hudFont.MeasureString(scores[i].Gamer + " - " + scores[i].Score) * 0.5f;
                            AvatarDash.game.spriteBatch.DrawString(AvatarDash.game.hudFont,
                                scores[i].Gamer + " - " + scores[i].Score, pos, Color.White, 0, offset, 1, SpriteEffects.None, 0);
                            pos.Y += 30;
                        }
                    }
                }
                else if (currentScreen == Screens.ClearScores)
                {
                    AvatarDash.game.spriteBatch.Draw(confirmClearScoresScreen, new Vector2(640, 300), null, Color.White, 0, 
                        new Vector2(confirmClearScoresScreen.Width, confirmClearScoresScreen.Height) * 0.5f, 1, SpriteEffects.None, 0);
                }
            }
            // Ends the batch begun at the top of Draw, or the one restarted after the theme models
            // were drawn.
            AvatarDash.game.spriteBatch.End();
        }
    }
}
