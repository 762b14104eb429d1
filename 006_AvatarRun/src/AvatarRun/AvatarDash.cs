/*
 * Runs an endless side-scrolling dash in which runners move toward negative X across platforms
 * generated ahead of them, in a beach theme (water, shark, islands, octopus) or a mountain theme
 * (fog, avalanche) picked by menus.selectedTheme. LoadContent loads every asset and then calls
 * setupNewDash, which resets the players and builds five platforms through createPlatform. Update
 * spawns islands, counts down the timed mode, moves the players, turns platforms left behind into
 * new ones ahead, and resolves hits with the shark, drinks and falling obstacles. Draw renders
 * each player's view into its own render target, sized by loadRenderTargets, then stacks the
 * targets down the back buffer and lays menus or game-over text over them. LoadPlayer reads
 * platforms[0], so it needs a dash already set up, and renderTargets must hold one target per
 * entry in players because Draw indexes both with the same k.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Highscores;
using AvatarRun;

namespace AvatarRun
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class AvatarDash : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Set in the constructor before Run calls LoadContent, so AvatarDash.game is usable from
        /// then on; this class reaches its own sound bank through it too.
        /// </summary>
        public static AvatarDash game;
        public GraphicsDeviceManager graphics;
        Model waterPlane;
        Effect waterEffect;
        /// <summary>
        /// X at which the next platform begins; it only decreases as platforms are added, because
        /// the track runs toward negative X.
        /// </summary>
        float nextPlatformStart;
        /// <summary>
        /// Kept at a constant count during play: Update removes one platform and immediately
        /// creates one for each recycle.
        /// </summary>
        public List<Platform> platforms = new List<Platform>();
        public List<Player> players = new List<Player>();
        public SpriteFont hudFont;
        public SpriteFont bigFont;
        public SpriteBatch spriteBatch;
        /// <summary>
        /// Index k holds the view of players[k]; loadRenderTargets rebuilds the whole list whenever
        /// a player joins.
        /// </summary>
        List<RenderTarget2D> renderTargets = new List<RenderTarget2D>();
        Model fog;
        Effect fogEffect;
        List<FallingObstacle> fallingObstacles = new List<FallingObstacle>();
        List<Deoderant> deoderant = new List<Deoderant>();
        public Shark shark;
        List<Texture2D> fogTextures = new List<Texture2D>();
        Effect skyEffect;
        MeshTexture beachSky;
        MeshTexture mountainSky;
        /// <summary>
        /// Set to 6.5 by setupNewDash and, each in-game frame, to 0.85 times the speed of the
        /// slowest living runner; createPlatform turns it into gap widths.
        /// </summary>
        float minSpeed = 6.0f;
        /// <summary>
        /// minLength and maxLength are platform lengths in tenths of a unit: the starting values
        /// 150 and 300 give platforms of 15.0 to 29.9 units.
        /// </summary>
        float minLength;
        float maxLength;
        public float musicVolume = 0.7f;
        public float sfxVolume = 1.0f;
        public AudioEngine audioEngine;
        public SoundBank soundBank;
        public WaveBank waveBank;
        Clouds clouds;
        public Menus menus;
        GamePadState currentGamePadState;
        GamePadState lastGamePadState;
        Effect blurEffect;
        Effect singleEffect;
        Texture2D foam;
        Texture2D waterNorm1;
        Texture2D skyPlane;
        Texture2D waterTint;
        Texture2D mountainRange;
        TextureCube skyCube;
        public Random random = new Random();
        Song beachSong;
        Song mountainSong;
        /// <summary>
        /// Theme index whose song is playing; its default 0 matches the beach song LoadContent
        /// starts.
        /// </summary>
        int currentSong;
        Octopus octopusArms;
        Avalanche avalanche;
        Texture2D darken;
        Texture2D pausedText;
        public bool paused;
        Texture2D gameOverText;
        Texture2D timesUpText;
        /// <summary>
        /// Seconds of game-over display once every runner is out; setupNewDash sets it to 2 and
        /// Draw counts it down.
        /// </summary>
        float gameOverTimer;
        MeshTexture island;
        /// <summary>
        /// Seconds left until the next background island spawns.
        /// </summary>
        float islandSpawn;
        Effect effect;
        Texture2D blackTexture;
        /// <summary>
        /// Seconds left in game type 0; setupNewDash sets it to 60.
        /// </summary>
        public float speedRunCounter;
        /// <summary>
        /// Each entry packs an island's X, Y and Z position with its spin about Z, in radians, in
        /// W.
        /// </summary>
        List<Vector4> islands = new List<Vector4>();
        /// <summary>
        /// The four pads' states from the end of the previous update, used to catch a fresh Start
        /// press while paused.
        /// </summary>
        List<GamePadState> lastStates = new List<GamePadState>();

        public AvatarDash()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            // Draw centres its text at X 640 and darkens a 1280 by 720 rectangle, so these sizes
            // and those constants go together.
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            // Off: MonoGame DesktopGL fails to create the device where the display has no
            // multisampled visual (Xvfb) instead of falling back.
            graphics.PreferMultiSampling = false;
            Components.Add(new GamerServicesComponent(this));
            Components.Add(new HighscoreComponent(this, null, "AvatarDash"));
            game = this;
            // A fixed 60 Hz step, as on the console: with a variable step a short frame after a long
            // one (a software renderer) fails the landing test in Player.findRunSurface and stops
            // the runner. Motion and timers still scale by ElapsedGameTime.
            this.IsFixedTimeStep = true;
        }

        /// <summary>
        /// Appends one platform starting at nextPlatformStart, then moves nextPlatformStart past it
        /// and a random gap; it may also place the shark in the gap, a drink above the platform or
        /// a falling obstacle on it. shrink is passed only when recycling, so platforms get shorter
        /// over a run but not during setup.
        /// </summary>
        void createPlatform(bool shrink)
        {
            // Random.Next excludes its upper bound: with 150 and 300 the length is 15.0 to 29.9.
            // minLength only decreases, so the lower bound never exceeds the upper one, which
            // Random.Next would reject.
            float length = (random.Next((int)minLength, (int)maxLength)) * 0.1f;
            Vector3 loc = Vector3.Zero;
            loc.X = nextPlatformStart;
            bool hole = false;
            // The first platform after platforms is cleared is a fixed 40-unit runway.
            if (platforms.Count == 0)
            {
                length = 40;
            }
            else if ((random.Next(100) % 10) == 1)
            {
                hole = true;
                length = 8.1f;
            }
            Platform newPlatform = new Platform(loc, length, GraphicsDevice, hole);
            if (minSpeed < 1.0f)
            {
                minSpeed = 1.0f;
            }
            // The gap is drawn in tenths from distMin, floored at 60, up to minSpeed * 10. At
            // minSpeed 6.5: distMin 16 becomes 60, range 65, gap 6.0 to 6.4; at minSpeed 20: 50
            // becomes 60, range 200, gap 6.0 to 19.9.
            int distMin = (int)(minSpeed * 2.5);
            if (distMin < 60)
            {
                distMin = 60;
            }
            int distRange = (int)(minSpeed * 10.0f);
            if (distMin < 1)
            {
                distMin = 1;
            }
            // Keeps Random.Next's upper bound above its lower one; at minSpeed 1 the range of 10
            // becomes 61, so the gap is exactly 6.0.
            if (distRange <= distMin)
            {
                distRange = distMin + 1;
            }
            float dist = (random.Next(distMin, distRange)) * 0.1f;
            // The platform spans loc.X down to loc.X - length, and the gap follows it, so
            // afterwards nextPlatformStart is where the gap ends.
            nextPlatformStart -= length + dist;

            platforms.Add(newPlatform);
            // The shark is placed only over gaps wider than 7 units, in the beach theme, while it
            // is off screen, and one time in four; nextPlatformStart + dist / 2 is the middle of
            // the gap just made.
            if (dist > 7.0f && menus.selectedTheme == 0 && shark.offScreen && random.Next(4) % 4 == 0)
            {
                shark.setPosition(new Vector3(nextPlatformStart + (dist * 0.5f),0,0));
            }

            // Each recycled platform lowers minLength by 0 to 0.9 tenths while it is above 35,
            // about 0.45 on average, so it stops just under 35, near 3.5-unit platforms.
            if (shrink && minLength > 35)
            {
                minLength -= random.Next(10) * 0.1f;
            }

            // Even values of random.Next(100) give a one-in-two chance, never on the first
            // platform; the drink sits 3.0 to 5.9 units above the surface at a point 0 to 99 % of
            // the way along the platform.
            if ((random.Next(100) % 2) == 0 && platforms.Count > 1)
            {
                float height = newPlatform.height + 3.0f + (random.Next(30) * 0.1f);
                float deoderantPos = loc.X - ((random.Next(100) * 0.01f) * length);
                Deoderant newDeoderant = new Deoderant(0, new Vector3(deoderantPos, height, 0), 3.5f);
                deoderant.Add(newDeoderant);
            }

            // A one-in-ten chance on platforms that are neither the first nor a hole; the obstacle
            // starts 15 units above the surface, 35 % to about 75 % along the platform, and comes
            // to rest 0.2 above the surface.
            if (!hole && (random.Next(100) % 10) == 0 && platforms.Count > 1)
            {
                Vector3 pos = loc;
                pos.X -= length * 0.35f + (float)(random.Next(100) * 0.01f) * length * 0.4f;
                pos.Y = newPlatform.height + 15.0f;
                FallingObstacle newObject = new FallingObstacle(menus.selectedTheme, pos, newPlatform.height + 0.2f);
                fallingObstacles.Add(newObject);
            }
        }


        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Created first because setupNewDash, called at the end of this method, reads
            // menus.selectedTheme and menus.currentScreen.
            menus = new Menus();

            spriteBatch = new SpriteBatch(GraphicsDevice);
            hudFont = Content.Load<SpriteFont>("hudFont");
            bigFont = Content.Load<SpriteFont>("bigFont");

            blurEffect = Content.Load<Effect>("FullscreenBlur");
            singleEffect = Content.Load<Effect>("DrawSingle");

            waterPlane = Content.Load<Model>("waterPlane");
            waterEffect = Content.Load<Effect>("Water");
            // Replacing the mesh part's effect makes Meshes[0].Draw use the Water shader, whose
            // parameters Draw sets each frame.
            waterPlane.Meshes[0].MeshParts[0].Effect = waterEffect;

            fogTextures.Add(Content.Load<Texture2D>("fog1"));
            fogTextures.Add(Content.Load<Texture2D>("fog2"));
            fogTextures.Add(Content.Load<Texture2D>("fog3")); 
            
            fog = Content.Load<Model>("fogPlane");
            fogEffect = Content.Load<Effect>("fogEffect");
            fog.Meshes[0].MeshParts[0].Effect = fogEffect;

            skyPlane = Content.Load<Texture2D>("skyPlane");
            mountainRange = Content.Load<Texture2D>("mountains");
            waterNorm1 = Content.Load<Texture2D>("waterNorm2");
            waterTint = Content.Load<Texture2D>("waterTint");
           
            beachSong = Content.Load<Song>("Sound/Chee Zee Beach");
            mountainSong = Content.Load<Song>("Sound/Chee Zee Cave");
            MediaPlayer.Play(beachSong);

            // Sound effects go through this XACT engine and are played by cue name through
            // soundBank.PlayCue.
            audioEngine = new AudioEngine("Content/Sound/AvatarDashSound.xgs");
            soundBank = new SoundBank(audioEngine, "Content/Sound/Sound Bank.xsb");
            waveBank = new WaveBank(audioEngine, "Content/Sound/Wave Bank.xwb");

            clouds = new Clouds(Content);

            gameOverText = Content.Load<Texture2D>("UI/gameOverText");
            timesUpText = Content.Load<Texture2D>("UI/timesUpText");
            pausedText = Content.Load<Texture2D>("UI/paused");
            darken = Content.Load<Texture2D>("UI/darken");
            blackTexture = Content.Load<Texture2D>("black");

            paused = false;

            // Both must exist before setupNewDash, which writes avalanche.basePos.
            octopusArms = new Octopus();
            avalanche = new Avalanche();

            effect = Content.Load<Effect>("RimEffect");
            Model islandModel = Content.Load<Model>("islandMesh");
            island = new MeshTexture();
            island.mesh = islandModel.Meshes[0];
            // The texture is read from the BasicEffect the content pipeline attached; the next
            // statement swaps in RimEffect, after which this cast would throw.
            island.texture = ((BasicEffect)islandModel.Meshes[0].MeshParts[0].Effect).Texture;
            island.mesh.MeshParts[0].Effect = effect;

            // Fills all four slots so Update can index lastStates by pad number from its first
            // frame.
            for (int i = 0; i < 4; i++)
            {
                lastStates.Add(GamePad.GetState((PlayerIndex)i));
            }

            skyEffect = Content.Load<Effect>("SimpleEffect");
            beachSky = new MeshTexture();
            beachSky.mesh = Content.Load<Model>("beachSky").Meshes[0];
            beachSky.mesh.MeshParts[0].Effect = skyEffect;
            beachSky.texture = skyPlane;

            mountainSky = new MeshTexture();
            mountainSky.mesh = Content.Load<Model>("mountainSky").Meshes[0];
            mountainSky.mesh.MeshParts[0].Effect = skyEffect;
            mountainSky.texture = mountainRange;

            // players is still empty here, so this call only builds platforms, resets timers and
            // prepares the shark and music.
            setupNewDash();
            // Both volumes are applied once here from the field values.
            audioEngine.GetCategory("Default").SetVolume(sfxVolume);
            MediaPlayer.Volume = musicVolume;
        }

        /// <summary>
        /// Adds one player per signed-in gamer, or a single player on pad one when none is signed
        /// in; it creates no render targets.
        /// </summary>
        void loadPlayers()
        {
            for (int i = 0; i < SignedInGamer.SignedInGamers.Count; i++)
            {
                Player newPlayer = new Player(SignedInGamer.SignedInGamers[i].PlayerIndex);
                newPlayer.LoadContent(Content);
                players.Add(newPlayer);
            }
            if (players.Count == 0)
            {
                Player newPlayer = new Player(PlayerIndex.One);
                newPlayer.LoadContent(Content);
                players.Add(newPlayer);
            }
        }

        /// <summary>
        /// Resets the run: clears pickups, obstacles and islands, puts every player back at the
        /// start, restores platform and timer settings, rebuilds five platforms, and resets the
        /// shark and music for the chosen theme.
        /// </summary>
        public void setupNewDash()
        {
            deoderant.Clear();
            fallingObstacles.Clear();
            avalanche.basePos = Vector3.Zero;
            islandSpawn = 0;
            islands.Clear();
            gameOverTimer = 2.0f;
            for (int i = 0; i < players.Count; i++)
            {
                // The camera shakes only in the mountain theme.
                if (menus.selectedTheme == 0)
                {
                    players[i].camera.shakeAmount = 0;
                }
                else
                {
                    players[i].camera.shakeAmount = 1.0f;
                }
                players[i].groundHeight = 3.5f;
                players[i].position.X = 0;
                players[i].position.Y = players[i].groundHeight + 0.15f;
                players[i].velocity = Vector3.Zero;
                players[i].score = 0;
                players[i].speed = -5.0f;
                players[i].gameOver = false;
                players[i].particleEmitters.Clear();
                players[i].sharkBit = false;
                players[i].sweatAmount = 0;
                players[i].sweatDecreaseAmount = 0;
                players[i].sweatBadAmount = 0;
                players[i].startRunning = true;
                players[i].jumpCount = 0;
                players[i].landings = 0;
                players[i].deoderant = 0;
                // The camera starts 4 units behind, 1.5 above and 5 units out from the runner;
                // cameraSpeed 0 with forceFinishMove places it there at once instead of easing.
                Vector3 camLoc = players[i].position;
                camLoc.X = camLoc.X - 4.0f;
                camLoc.Y = camLoc.Y + 1.5f;
                camLoc.Z = camLoc.Z - 5.0f;
                players[i].camera.cameraSpeed = 0.0f;
                players[i].camera.Position = camLoc;
                players[i].camera.forceFinishMove();
                players[i].animController.Play(players[i].animController.Animations[AvatarAnims.Run], 0);
            }

            // These must be set before the platforms are rebuilt, since createPlatform reads them.
            speedRunCounter = 60;
            maxLength = 300;
            minLength = 150;
            minSpeed = 6.5f;
            nextPlatformStart = 20;
            // Clearing first makes the next createPlatform call build the 40-unit runway.
            platforms.Clear();

            for (int i = 0; i < 5; i++)
            {
                // At minSpeed 6.5 every gap here is 6.0 to 6.4, so the shark test in
                // createPlatform stops at dist > 7 before reading shark, which is created only
                // below.
                createPlatform(false);
            }

            if (menus.selectedTheme == 0)
            {
                if (shark == null)
                {
                    shark = new Shark(new Vector3(100, 0, 0));
                }
                else
                {
                    shark.setPosition(new Vector3(100, 0, 0));
                }
                // The theme's starting cue plays only when a dash begins from the Stats or
                // PlayerJoin screen.
                if (menus.currentScreen == Screens.Stats || menus.currentScreen == Screens.PlayerJoin)
                {
                    soundBank.PlayCue("octopus");
                }
            }
            else if (menus.currentScreen == Screens.Stats || menus.currentScreen == Screens.PlayerJoin)
            {
                soundBank.PlayCue("crumble");
            }
            // Starts off screen at X 100, behind the start, so it cannot bite until createPlatform
            // places it over a gap.
            shark.offScreen = true;
            ScorePopup test = new ScorePopup(menus.selectedTheme, Vector3.Zero);
            // The song restarts only when the theme has changed since the last one played.
            if (currentSong != menus.selectedTheme)
            {
                if (menus.selectedTheme == 0)
                {
                    MediaPlayer.Play(beachSong);
                }
                else
                {
                    MediaPlayer.Play(mountainSong);
                }
                currentSong = menus.selectedTheme;
            }

        }

        public void setScores()
        {
            for (int i = 0; i < players.Count; i++)
            {
                // Scores are floats and are rounded to whole numbers for the high-score table, one
                // entry per player's pad.
                Highscores.HighscoreComponent.Global.SetNewScore(players[i].index, (long)Math.Round(players[i].score), "");
            }
        }

        public void gameOver(int id)
        {
            players[id].setGameOver();
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // The song is looped by hand, restarted once the play position passes its duration.
            if (currentSong == 0)
            {
                if (MediaPlayer.PlayPosition > beachSong.Duration)
                    MediaPlayer.Play(beachSong);
            }
            else
            {
                if (MediaPlayer.PlayPosition > mountainSong.Duration)
                    MediaPlayer.Play(mountainSong);
            }

            // Lets the menus advance toward the Stats screen while currentScreen is still Ingame,
            // when the branch further down would not update them.
            if (menus.targetScreen == Screens.Stats)
            {
                menus.Update(gameTime);
            }
            // While paused, all four pads are polled: a Start that is down now and was up last
            // frame resumes, and Back returns to the main menu.
            if (paused)
            {
                for (int k = 0; k < 4; k++)
                {
                    GamePadState state = GamePad.GetState((PlayerIndex)k);
                    if (state.IsButtonDown(Buttons.Start))
                    {
                        GamePadState buttonState = lastStates[k];
                        if (buttonState.IsButtonUp(Buttons.Start))
                        {
                            paused = false;
                        }
                    }
                    if (GamePad.GetState((PlayerIndex)k).IsButtonDown(Buttons.Back))
                    {
                        menus.switchTo(Screens.MainMenu);
                        menus.currentScreen = Screens.MainMenu;
                        paused = false;
                        // The menus take the held Back as the last state seen, not as a new press.
                        menus.previousStates[k] = GamePad.GetState((PlayerIndex)k);
                    }
                    // Recorded inside the paused branch because the early return below skips the
                    // recording at the end of Update.
                    lastStates[k] = GamePad.GetState((PlayerIndex)k);
                }
                // The players' own states too, or the Start that resumes would pause again at once.
                for (int i = 0; i < players.Count; i++)
                {
                    players[i].lastState = GamePad.GetState(players[i].index);
                }
                // Still paused: nothing else in the world updates this frame.
                if (paused)
                {
                    return;
                }
            }
            // Outside a run the players keep running at a fixed speed of -7.6 behind the menus.
            if (menus.currentScreen != Screens.Ingame)
            {
                menus.Update(gameTime);
                for (int i = 0; i < players.Count; i++)
                {
                    players[i].speed = -7.6f;
                    players[i].Update(gameTime);
                }
            }
            else if (!Guide.IsVisible)
            {
                if (menus.selectedTheme == 0)
                {
                    octopusArms.Update(gameTime);
                    islandSpawn -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (islandSpawn <= 0)
                    {
                        if (!players[0].gameOver)
                        {
                            // The interval is half the runner's speed magnitude in seconds: speed
                            // -10 waits 5 s. The island spawns 180 to 189 units ahead of player 0,
                            // or of player 1 once player 0 is out, 50 to 69 units deep, with a
                            // spin of 0 to 6.27 rad.
                            islandSpawn = -players[0].speed * 0.5f;
                            islands.Add(new Vector4(-random.Next(10) + players[0].position.X - 180, 0, random.Next(20) + 50, random.Next(628)*0.01f));
                        }
                        else if (players.Count > 1 && !players[1].gameOver)
                        {
                            islandSpawn = -players[1].speed * 0.5f;
                            islands.Add(new Vector4(-random.Next(10) + players[1].position.X - 180, 0, random.Next(20) + 50, random.Next(628) * 0.01f));
                        }
                    }
                }
                else if (players[0].position.X > -40)
                {
                    avalanche.Update(gameTime);
                }
                if (menus.selectedGametype == 0)
                {
                    // Game type 0 is the timed mode; once the counter has been set to 0 below it
                    // stops counting.
                    if (speedRunCounter != 0)
                    {
                        speedRunCounter -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    }
                }
                // Reached once: the counter is clamped to 0, so the cue plays a single time and
                // every runner is ended.
                if (speedRunCounter < 0 && menus.currentScreen == Screens.Ingame)
                {
                    soundBank.PlayCue("timesUp");
                    speedRunCounter = 0;
                    for (int i = 0; i < players.Count; i++)
                    {
                        gameOver(i);
                    }
                }
                clouds.Update(gameTime);
                // Speeds are negative, so the largest one is the slowest living runner: speeds -12
                // and -9 give -9 and minSpeed 7.65. With every runner out it stays -99999 and
                // minSpeed becomes 84999.15.
                float minPlayerDist = -99999;
                for (int i = 0; i < players.Count; i++)
                {
                    players[i].Update(gameTime);
                    if (!players[i].gameOver)
                    {
                        if (players[i].speed > minPlayerDist)
                        {
                            minPlayerDist = players[i].speed;
                        }
                    }
                }
                minSpeed = -minPlayerDist * 0.85f;
                if (menus.selectedTheme == 0 && shark != null)
                {
                    shark.Update(gameTime);
                }
                // Ends as the X of the rearmost living runner, the largest X since runners head
                // toward negative X; with none alive it stays at -1e10, below every platform.
                float platDist = -10000000000;
                for (int i = 0; i < players.Count; i++)
                {
                    // The shark jumps when a runner is within half its speed magnitude of the fin
                    // in X: 5 units at speed -10.
                    if (menus.selectedTheme == 0 && shark != null && Math.Abs(players[i].position.X - shark.finPos.X) < Math.Abs(5.0f * -players[i].speed / 10.0f))
                    {
                        shark.Jump(-players[i].speed);
                    }
                    if (players[i].position.X > platDist && !players[i].gameOver)
                    {
                        platDist = players[i].position.X;
                    }
                }

                // Iterates backward because platforms are removed mid-loop; the replacement is
                // appended past i, so this pass never revisits it.
                for (int i = platforms.Count - 1; i >= 0; i--)
                {
                    platforms[i].Update(gameTime);
                    // A platform whose near edge lies behind the rearmost living runner is
                    // recycled as soon as any living player's camera no longer sees it.
                    if (platforms[i].collision.Min.X > platDist)
                    {
                        for (int k = 0; k < players.Count; k++)
                        {
                            if (!players[k].gameOver && players[k].camera.Frustum.Contains(platforms[i].collision) == ContainmentType.Disjoint)
                            {
                                platforms.RemoveAt(i);
                                createPlatform(true);
                                break;
                            }
                        }
                    }
                }

                // The shark bites only while on screen.
                if (menus.selectedTheme == 0 && shark != null && !shark.offScreen)
                {
                    for (int k = 0; k < players.Count; k++)
                    {
                        if (shark.collision.Contains(players[k].collision) != ContainmentType.Disjoint)
                        {
                            players[k].bitByShark();
                        }
                    }
                }

                for (int k = 0; k < players.Count; k++)
                {
                    for (int i = deoderant.Count - 1; i >= 0; i--)
                    {
                        // A drink at a larger X than the runner has been passed; it is flagged for
                        // this player's slot once it leaves that player's view.
                        if (deoderant[i].position.X > players[k].position.X)
                        {
                            if (players[k].camera.Frustum.Contains(deoderant[i].collision) == ContainmentType.Disjoint)
                            {
                                deoderant[i].deletable[k] = true;
                            }
                        }
                        else
                        {
                            // hit[k] keeps one drink from scoring twice for the same player while
                            // it overlaps the runner over several frames.
                            if (!deoderant[i].hit[k] && deoderant[i].collision.Contains(players[k].collision) != ContainmentType.Disjoint)
                            {
                                deoderant[i].hit[k] = true;
                                players[k].score += deoderant[i].scoreValue;
                                AvatarDash.game.soundBank.PlayCue("sip");
                                players[k].deoderant++;
                                // Each drink adds 0.3 to the rate at which sweat falls and floors
                                // the current sweat at zero.
                                players[k].sweatDecreaseAmount += 0.3f;
                                if (players[k].sweatAmount < 0)
                                {
                                    players[k].sweatAmount = 0;
                                }
                                players[k].scorePopups.Add(new ScorePopup(0, deoderant[i].position));
                            }
                        }
                        deoderant[i].Update(gameTime);
                    }
                    float obstacleFallMod = 1;
                    // Above speed 20 the trigger distance grows by one 14-unit step per 5 of
                    // speed: speed -30 gives a factor of 3, so obstacles start falling 42 units
                    // ahead.
                    if (-players[k].speed > 20)
                    {
                        obstacleFallMod += ((-players[k].speed) - 20) / 5;
                    }
                    for (int i = fallingObstacles.Count - 1; i >= 0; i--)
                    {
                        float treeDist = players[k].position.X - fallingObstacles[i].position.X;
                        // falling and alreadyFell keep an obstacle from starting its fall, and its
                        // sound, more than once.
                        if (treeDist < 14.0f * obstacleFallMod && !fallingObstacles[i].falling && !fallingObstacles[i].alreadyFell)
                        {
                            fallingObstacles[i].falling = true;
                            fallingObstacles[i].playFall();
                        }
                        if (fallingObstacles[i].position.X > players[k].position.X)
                        {
                            if (players[k].camera.Frustum.Contains(fallingObstacles[i].collision) == ContainmentType.Disjoint)
                            {
                                fallingObstacles[i].deletable[k] = true;
                            }
                        }
                        else
                        {
                            // Only obstacles the runner has reached are tested; a hit stops it
                            // dead, plays the fall-down animation and ends its run, with the
                            // impact cue only while startRunning is set.
                            if (fallingObstacles[i].collision.Contains(players[k].collision) != ContainmentType.Disjoint)
                            {
                                players[k].velocity.X = 0;
                                players[k].speed = 0;
                                players[k].animController.Play(players[k].animController.Animations[AvatarAnims.FallDown], 100);
                                if (players[k].startRunning)
                                {
                                    soundBank.PlayCue("rockLand");
                                }
                                gameOver(k);
                            }
                        }
                    }
                }
                // A drink or obstacle is removed only after it has been flagged for every player
                // slot in use, 0 and, with two players, 1.
                for (int i = deoderant.Count-1; i >= 0; i--)
                {
                    if (deoderant[i].deletable[0] && (players.Count < 2 || deoderant[i].deletable[1]))
                    {
                        deoderant.RemoveAt(i);
                    }
                }
                for (int i = fallingObstacles.Count - 1; i >= 0; i--)
                {
                    if (fallingObstacles[i].deletable[0] && (players.Count < 2 || fallingObstacles[i].deletable[1]))
                    {
                        fallingObstacles.RemoveAt(i);
                    }
                    else
                    {
                        // Obstacles that stay get their one Update per frame here.
                        fallingObstacles[i].Update(gameTime);
                    }
                }
            }
            // Recorded at the end of every frame that was not left early by pausing, for the Start
            // test of the next paused frame.
            for (int i = 0; i < 4; i++)
            {
                lastStates[i] = GamePad.GetState((PlayerIndex)i);
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Every screen except Ingame, Stats, Buy and CantBuy shows only the menus; those four
            // draw the world, and the last three put the menus over it.
            if (menus.currentScreen != Screens.Ingame && menus.currentScreen != Screens.Stats && menus.currentScreen != Screens.Buy && menus.currentScreen != Screens.CantBuy)
            {
                GraphicsDevice.Clear(Color.CornflowerBlue);
                menus.Draw();
            }
            else
            {
                GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                if (menus.selectedTheme == 0)
                {
                    // Only the active theme's shader gets the time value, since only that theme
                    // draws its water or fog.
                    waterEffect.Parameters["Time"].SetValue((float)gameTime.TotalGameTime.TotalSeconds);
                    waterEffect.Parameters["LightPos"].SetValue(new Vector3(0, 1000, -100));
                }
                else
                {
                    fogEffect.Parameters["Time"].SetValue((float)gameTime.TotalGameTime.TotalSeconds);
                }

                for (int k = 0; k < players.Count; k++)
                {
                    // Once a runner is out, faded, and either at rest or below Y -15, its view is
                    // no longer redrawn; its target keeps the last image because it preserves its
                    // contents.
                    if (players[k].gameOver && players[k].gameoverFade >= 1.0f && (players[k].velocity.Y == 0 || players[k].position.Y < -15))
                    {
                        continue;
                    }
                    GraphicsDevice.SetRenderTarget(renderTargets[k]);
                    GraphicsDevice.Clear(Color.CornflowerBlue);
                    if (menus.selectedTheme == 0)
                    {
                        skyEffect.Parameters["Fade"].SetValue(1.0f);
                        // The sky follows the camera only along X, so it never scrolls out of
                        // view.
                        skyEffect.Parameters["World"].SetValue(Matrix.CreateScale(3, 3, 3) * Matrix.CreateTranslation(new Vector3(players[k].camera.Position.X, 0, 0)) * Matrix.CreateRotationX(-1.57f));
                        skyEffect.Parameters["View"].SetValue(players[k].camera.View);
                        skyEffect.Parameters["Projection"].SetValue(players[k].camera.Projection);
                        GraphicsDevice.Textures[0] = beachSky.texture;
                        beachSky.mesh.Draw();
                    }
                    else
                    {
                        skyEffect.Parameters["Fade"].SetValue(1.0f);
                        // With two players each view is 1280 by 360, an aspect of about 3.56
                        // instead of 1.78, and the mountain sky is scaled 6 instead of 3 along X
                        // and Z.
                        if (players.Count == 2)
                        {
                            skyEffect.Parameters["World"].SetValue(Matrix.CreateScale(6, 3, 6) * Matrix.CreateTranslation(new Vector3(players[k].camera.Position.X, 0, 0)) * Matrix.CreateRotationX(-1.57f));
                        }
                        else
                        {
                            skyEffect.Parameters["World"].SetValue(Matrix.CreateScale(3, 3, 3) * Matrix.CreateTranslation(new Vector3(players[k].camera.Position.X, 0, 0)) * Matrix.CreateRotationX(-1.57f));
                        }
                        skyEffect.Parameters["View"].SetValue(players[k].camera.View);
                        skyEffect.Parameters["Projection"].SetValue(players[k].camera.Projection);
                        GraphicsDevice.Textures[0] = mountainSky.texture;
                        mountainSky.mesh.Draw();
                    }
                    // Depth testing is set again so later drawing does not inherit whatever state
                    // the sky or player drawing left.
                    GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                    players[k].Draw(renderTargets[k]);
                    
                    GraphicsDevice.DepthStencilState = DepthStencilState.Default;

                    //draw island
                    if (menus.selectedTheme == 0)
                    {
                        effect.Parameters["View"].SetValue(players[k].camera.View);
                        effect.Parameters["Projection"].SetValue(players[k].camera.Projection);
                        effect.Parameters["WaterTint"].SetValue(0);
                        effect.Parameters["LightDir"].SetValue(new Vector3(0, 1, -1));
                        effect.Parameters["EyePos"].SetValue(players[k].camera.Position);
                        GraphicsDevice.Textures[0] = island.texture;
                        // Islands draw with non-premultiplied blending, and blending goes back to
                        // opaque after them.
                        GraphicsDevice.BlendState = BlendState.NonPremultiplied;
                        for (int i = 0; i < islands.Count; i++)
                        {
                            // Translation comes last, so each island spins and turns about its own
                            // origin before it is moved to its stored position.
                            effect.Parameters["World"].SetValue(Matrix.CreateScale(2,2,1) * Matrix.CreateRotationZ(islands[i].W) * Matrix.CreateRotationX(-1.57f) * Matrix.CreateTranslation(new Vector3(islands[i].X, islands[i].Y, islands[i].Z)));
                            island.mesh.Draw();
                        }
                        GraphicsDevice.BlendState = BlendState.Opaque;
                        //end draw island

                        //draw shark
                        if (shark != null)
                        {
                            shark.Draw(players[k].camera);
                        }
                        //end draw shark
                    }

                    for (int i = deoderant.Count-1; i >= 0; i--)
                    {
                        // The player slot is passed so each drink and obstacle draws for that
                        // player's view.
                        deoderant[i].Draw(players[k].camera,k);
                    }

                    for (int i = 0; i < fallingObstacles.Count; i++)
                    {
                        fallingObstacles[i].Draw(players[k].camera, k);
                    }

                    if (menus.selectedTheme == 0)
                    {
                        // The water plane, like the sky, follows the camera along X only.
                        waterEffect.Parameters["World"].SetValue(Matrix.CreateScale(7, 3, 3) * Matrix.CreateTranslation(new Vector3(players[k].camera.Position.X, 0, 0)) * Matrix.CreateRotationX(-1.57f));
                        waterEffect.Parameters["View"].SetValue(players[k].camera.View);
                        waterEffect.Parameters["Projection"].SetValue(players[k].camera.Projection);
                        waterEffect.Parameters["EyePos"].SetValue(players[k].camera.Position);
                        GraphicsDevice.Textures[0] = foam;
                        GraphicsDevice.Textures[1] = waterNorm1;
                        GraphicsDevice.Textures[2] = waterTint;
                        waterPlane.Meshes[0].Draw();
                        // Clouds appear only in single-player views.
                        if (players.Count == 1)
                        {
                            clouds.Draw(players[k].camera);
                        }
                    }
                    else
                    {
                        GraphicsDevice.BlendState = BlendState.NonPremultiplied;
                        fogEffect.Parameters["World"].SetValue(Matrix.CreateScale(7, 3, 3) * Matrix.CreateTranslation(new Vector3(players[k].camera.Position.X, 0, 0)) * Matrix.CreateRotationX(-1.57f));
                        fogEffect.Parameters["View"].SetValue(players[k].camera.View);
                        fogEffect.Parameters["Projection"].SetValue(players[k].camera.Projection);
                        if (players.Count == 2)
                        {
                            // Fog is drawn from the highest layer index down to 0, 3 layers in
                            // split screen and 6 otherwise, with the three fog textures reused in
                            // turn: layers 5 and 2 both use the third.
                            for (int i = 2; i >= 0; i--)
                            {
                                fogEffect.Parameters["layer"].SetValue(i);
                                GraphicsDevice.Textures[0] = fogTextures[i % 3];
                                fog.Meshes[0].Draw();
                            }
                        }
                        else
                        {
                            for (int i = 5; i >= 0; i--)
                            {
                                fogEffect.Parameters["layer"].SetValue(i);
                                GraphicsDevice.Textures[0] = fogTextures[i % 3];
                                fog.Meshes[0].Draw();
                            }
                        }
                    }
                    if (players[0].position.X > -40)
                    {
                        if (menus.selectedTheme == 0)
                        {
                            octopusArms.Draw(players[k].camera);
                        }
                        else
                        {
                            avalanche.Draw(players[k].camera);
                        }
                    }
                    for (int i = 0; i < players[k].scorePopups.Count; i++)
                    {
                        players[k].scorePopups[i].Draw(players[k].camera);
                    }

                    players[k].drawHud(k);

                    // X 640 centres the text across the 1280-wide view and Y takes half the target
                    // height; the times-up text replaces game over when the timed mode has run
                    // out.
                    if (players[k].gameOver && gameOverTimer > 0)
                    {
                        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                        // Every target has the same size, so target 0's size covers this view as
                        // well.
                        spriteBatch.Draw(darken, new Rectangle(0, 0, renderTargets[0].Width, renderTargets[0].Height), Color.White);
                        if (menus.selectedGametype == 0 && speedRunCounter <= 0)
                        {
                            spriteBatch.Draw(timesUpText, new Vector2(640, renderTargets[k].Height * 0.5f), null, Color.White, 0, new Vector2(timesUpText.Width, timesUpText.Height) * 0.5f, 1.0f, SpriteEffects.None, 0);
                        }
                        else
                        {
                            spriteBatch.Draw(gameOverText, new Vector2(640, renderTargets[k].Height * 0.5f), null, Color.White, 0, new Vector2(gameOverText.Width, gameOverText.Height) * 0.5f, 1.0f, SpriteEffects.None, 0);
                        }
                        spriteBatch.End();
                    }
                    if (paused && !players[k].gameOver)
                    {
                        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                        spriteBatch.Draw(darken, new Rectangle(0, 0, 1280, 720), Color.White);
                        spriteBatch.Draw(pausedText, new Vector2(640, renderTargets[k].Height * 0.5f), null, Color.White, 0, new Vector2(pausedText.Width, pausedText.Height) * 0.5f, 1.0f, SpriteEffects.None, 0);
                        spriteBatch.End();
                    }
                }
                // Everything after this draws to the back buffer.
                GraphicsDevice.SetRenderTarget(null);
                if (players.Count > 0)
                {
                    bool allGameOver = true;
                    for (int i = 0; i < players.Count; i++)
                    {
                        if (!players[i].gameOver)
                        {
                            allGameOver = false;
                        }
                    }
                    if (allGameOver)
                    {
                        // switchScreen records whether the timer was still positive before this
                        // frame's decrement, so the switch to Stats happens only on the frame it
                        // crosses zero: 0.01 s left and a 0.0167 s frame reach -0.0067 and switch
                        // once.
                        bool switchScreen = gameOverTimer > 0;
                        gameOverTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                        if (gameOverTimer > 0)
                        {
                            // While the timer runs, a full-screen game-over text is drawn over the
                            // stacked views too, unless the menus are already heading to Stats.
                            if (menus.currentScreen == Screens.Ingame && menus.targetScreen != Screens.Stats)
                            {
                                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                                spriteBatch.Draw(gameOverText, new Vector2(640, renderTargets[0].Height * 0.5f), null, Color.White, 0, new Vector2(gameOverText.Width, gameOverText.Height) * 0.5f, 1.0f, SpriteEffects.None, 0);
                                spriteBatch.End();
                            }
                        }
                        else if (switchScreen)
                        {
                            menus.switchTo(Screens.Stats);
                        }
                    }
                    spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque);
                    // The views are stacked down the screen: with two players the offset is 720 /
                    // 2 = 360, so view 1 starts halfway down.
                    Vector2 trans = new Vector2(0, graphics.PreferredBackBufferHeight / players.Count);

                    for (int i = 0; i < players.Count; i++)
                    {
                        spriteBatch.Draw(renderTargets[i], trans * i, Color.White);
                    }
                    spriteBatch.End();
                }
                if (menus.currentScreen == Screens.Stats || menus.currentScreen == Screens.Buy || menus.currentScreen == Screens.CantBuy)
                {
                    menus.Draw();
                }
            }
            base.Draw(gameTime);
        }

        /// <summary>
        /// Both lists are cleared together so player and render-target indices stay aligned.
        /// </summary>
        public void clearPlayers()
        {
            players.Clear();
            renderTargets.Clear();
        }

        public void LoadPlayer(PlayerIndex id, bool player1)
        {
            Player newPlayer = new Player(id);
            newPlayer.LoadContent(Content);
            if (player1)
            {
                // player1 puts the new player in slot 0, the slot the world logic uses for islands
                // and the avalanche.
                players.Insert(0,newPlayer);
            }
            else
            {
                players.Add(newPlayer);
            }
            // The runner starts on the top of the first platform, so a dash must already be set
            // up.
            newPlayer.groundHeight = platforms[0].getCollision(newPlayer.index).Max.Y;
            loadRenderTargets();
        }

        /// <summary>
        /// Rebuilds one render target per player, each a 1 / players.Count share of the screen
        /// height; called when a player joins or leaves.
        /// </summary>
        public void loadRenderTargets()
        {
            // With two players each target is 1280 by 360, aspect about 3.56; with one it is 1280
            // by 720, aspect about 1.78. Every player's camera receives the aspect, and the
            // targets carry 24-bit depth for the 3D scene.
            int renderTargetSize = players.Count;
            Vector2 renderTargetResolution = new Vector2(graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight);
            renderTargetResolution.Y /= renderTargetSize;
            float aspect = renderTargetResolution.X / renderTargetResolution.Y;

            renderTargets.Clear();
            for (int i = 0; i < players.Count; i++)
            {
                RenderTarget2D renderTarget = new RenderTarget2D(GraphicsDevice, (int)renderTargetResolution.X, (int)renderTargetResolution.Y, false, SurfaceFormat.Color, DepthFormat.Depth24, GraphicsDevice.PresentationParameters.MultiSampleCount, RenderTargetUsage.PreserveContents);
                players[i].UpdateAspectRatio(aspect);
                renderTargets.Add(renderTarget);
            }
        }

        /// <summary>
        /// Calls Jump on the frame A goes from released to pressed, comparing currentGamePadState
        /// with lastGamePadState.
        /// </summary>
        private void HandleAvatarInput(GameTime gameTime)
        {
            GamePadButtons newButtons = currentGamePadState.Buttons;
            if (newButtons.A == ButtonState.Pressed)
                if (lastGamePadState.Buttons.A != ButtonState.Pressed)
                    Jump();
        }

        private void Jump()
        {
        }

        static void Main(string[] args)
        {
            // The using block disposes the game once Run returns.
            using (AvatarDash game = new AvatarDash())
            {
                game.Run();
            }
        }
    }
}
