/*
 * Runs one local player's avatar through a side-scrolling run toward -X. It loads the signed-in or
 * a random avatar, applies running speed, held jumps and gravity, and lands the avatar on the
 * shared platform list, awarding edge-landing points along the way. A drop to height zero or a
 * sweat meter above 1 ends the game. Update is the per-frame step: on the in-game screen it ramps
 * speed, plays footsteps and jump animations, moves the avatar, places the camera, ages popups and
 * emitters, and updates the sweat meter. Draw renders the avatar, the platforms and a fading
 * shadow, first capturing a one-time head mugshot that drawHud shows beside the score, the time
 * and the tinted sweat bar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace AvatarRun
{
    public class Player
    {
        /// <summary>
        /// Starts 12 units up; a drop from above Y = 0 to Y &lt;= 0 ends the game in
        /// UpdateAvatarMovement.
        /// </summary>
        public Vector3 position = new Vector3(0, 12, 0);
        /// <summary>
        /// Used as acceleration.Y whenever the avatar is neither standing nor holding a jump.
        /// </summary>
        private Vector3 gravity = new Vector3(0, -62, 0);
        public bool gravityOn = true;
        private Vector3 shadowPos = new Vector3();

        /// <summary>
        /// Camera tilt about X, π/20 radians (9 degrees), baked into arcMat.
        /// </summary>
        private const float CameraDefaultArc = 0.15707964f;
        private const float CameraDefaultRotation = (float)Math.PI;
        /// <summary>
        /// Also serves as the base of the jump velocity in UpdateAvatarMovement.
        /// </summary>
        private const float CameraDefaultDistance = 12;

        float cameraArc = CameraDefaultArc;
        float cameraRotation = CameraDefaultRotation;
        float cameraDistance = CameraDefaultDistance;
        public PlayerIndex index;

        public AvatarExpression customExpression = new AvatarExpression();

        public Camera camera;

        Vector3 cameraPos;
        Matrix arcMat;
        /// <summary>
        /// Both matrices are built once in the constructor from cameraArc and cameraRotation, so
        /// changing those fields afterwards has no effect unless the matrices are rebuilt.
        /// </summary>
        Matrix rotMat;

        public List<ParticleEmitter> particleEmitters = new List<ParticleEmitter>();

        Vector3 acceleration;
        public Vector3 velocity;
        /// <summary>
        /// Height of the last platform landed on; the camera and the shadow fade measure the
        /// avatar's height above it.
        /// </summary>
        public float groundHeight;

        public bool startRunning;

        /// <summary>
        /// Seconds of jump boost left. Holding A drains it, and releasing A while airborne zeroes
        /// it. It is refilled to 0.5 only in the standing branch, so one jump lifts for at most
        /// half a second.
        /// </summary>
        float jumpPower = 0.5f;
        /// <summary>
        /// X velocity while running, negative because the run heads toward -X.
        /// </summary>
        public float speed = -5;

        public List<ScorePopup> scorePopups = new List<ScorePopup>();

        Matrix world;

        /// <summary>
        /// Set only by UpdateAspectRatio and zero until that is called.
        /// </summary>
        float cameraLeft;
        float cameraUp;

        public float score = 0;
        public int jumpCount = 0;
        public int landings = 0;
        public int deoderant = 0;
        public bool sharkBit;

        public BoundingBox collision;
        /// <summary>
        /// Meter gain per second while no decrease is pending; from 0 it takes 50 seconds to pass 1
        /// and end the game.
        /// </summary>
        float sweatRate = 0.02f;

        float footstepTime = 0;
        public float gameoverFade = 0;

        MeshTexture shadow;
        Effect shadowEffect;
        float shadowFade;
        /// <summary>
        /// Top of the platform under the avatar's X, or -100 when none is found, which sends the
        /// shadow far out of view.
        /// </summary>
        float shadowHeight;

        // Avatar
        public AvatarRenderer avatarRenderer;
        AvatarDescription avatarDescription;
        public AvatarAnimationController animController;

        float jumpRotation;
        bool leanedForward;

        Texture2D hudBackdrop;
        RenderTarget2D playerHead;

        public float sweatAmount;
        /// <summary>
        /// Horizontal scale of the sweat bar at a full meter; drawHud stretches the bar by
        /// sweatAmount * sweatMax.
        /// </summary>
        public float sweatMax = 191;
        public Texture2D sweatBar;

        /// <summary>
        /// Amount still to be taken off sweatAmount, drained gradually at sweatDecreaseRate per
        /// second in Update.
        /// </summary>
        public float sweatDecreaseAmount;
        float sweatDecreaseRate = .06f;
        /// <summary>
        /// Blend factor from 0 to 1 between the sweatGood and sweatBad tints of the bar.
        /// </summary>
        public float sweatBadAmount = 0;
        Color sweatGood = new Color((byte)55, (byte)176, (byte)255);
        Color sweatBad = Color.Red;
        float sweatBadTime = 0;
        /// <summary>
        /// The rotation of the mugshot in radians about Y axis
        /// </summary>
        float mugshotRot = 3.39f;
        Vector2 sweatOffset = new Vector2(64, 75);
        Vector3 mugPos = new Vector3(-0.0199f, -1.1896f, 0.2789f);
        Vector2 hudPos = new Vector2(128, 72);
        Vector2 mugshotPos = new Vector2(128 + 3, 75);
        Vector2 scorePos = new Vector2(128 + 64 + 100, 75 + 32);
        Vector2 timePos = new Vector2(217, 75);
        public bool mugshotDrawn = false;
        /// <summary>
        /// Set to 1 after each mugshot render and counted down in Update; renderMugshot returns
        /// early while it is above 0.
        /// </summary>
        public float mugshotTimer = 0;

        /// <summary>
        /// The pad state from the previous frame, so a Start press pauses only on the frame the
        /// button goes down.
        /// </summary>
        public GamePadState lastState;
        public bool gameOver = false;
        /// <summary>
        /// Copied from gravityOn at the end of findRunSurface, so it is true when the last surface
        /// check found nothing to stand on; a later contact then counts as a landing.
        /// </summary>
        bool inAir = false;

        /// <summary>
        /// Loads the HUD, sweat bar and shadow assets and makes the 64x64 mugshot target.
        /// PreserveContents keeps the captured head when other targets are bound. The camera is
        /// only created in LoadContent, which must therefore run before Update or Draw.
        /// </summary>
        public Player(PlayerIndex id)
        {
            index = id;
            collision = new BoundingBox();
            hudBackdrop = AvatarDash.game.Content.Load<Texture2D>("hud");
            playerHead = new RenderTarget2D(AvatarDash.game.GraphicsDevice, 64, 64, false, SurfaceFormat.Color, DepthFormat.Depth24, AvatarDash.game.GraphicsDevice.PresentationParameters.MultiSampleCount, RenderTargetUsage.PreserveContents);
            sweatBar = AvatarDash.game.Content.Load<Texture2D>("sweatBar");
            shadow = new MeshTexture();
            Model shadowModel = AvatarDash.game.Content.Load<Model>("shadowMesh");
            shadow.mesh = shadowModel.Meshes[0];
            shadow.texture = AvatarDash.game.Content.Load<Texture2D>("shadow");
            shadowEffect = AvatarDash.game.Content.Load<Effect>("SimpleEffect");
            shadow.mesh.MeshParts[0].Effect = shadowEffect;
            arcMat = Matrix.CreateRotationX(cameraArc);
            rotMat = Matrix.CreateRotationY(cameraRotation);
        }

        /// <summary>
        /// Rebuilds a box 1 unit wide in X and Z, centred on the feet. E.g. position (3, 2, 0) with
        /// avatar height 1.7 gives Min (2.5, 2, -0.5) and Max (3.5, 3.7, 0.5); 1.5 is used while no
        /// valid description exists.
        /// </summary>
        public void updateCollision()
        {
            collision.Min = position;
            collision.Max = position;

            collision.Min.X -= 0.5f;
            collision.Min.Z -= 0.5f;
            collision.Max.X += 0.5f;
            if (avatarDescription != null && avatarDescription.IsValid)
            {
                collision.Max.Y += avatarDescription.Height;
            }
            else 
            {
                collision.Max.Y += 1.5f;
            }
            collision.Max.Z += 0.5f;
        }


        /// <summary>
        /// Above 2:1, e.g. 2.4, the distance becomes 12 / 2.4 = 5 with tighter offsets; the other
        /// branch leaves cameraDistance as it is. The camera must already exist.
        /// </summary>
        public void UpdateAspectRatio(float aspect)
        {
            camera.AspectRatio = aspect;
            if (aspect > 2f)
            {
                cameraDistance = CameraDefaultDistance / (aspect);
                cameraLeft = 11f;
                cameraUp = 4f;
            }
            else
            {
                cameraUp = 5f;
                cameraLeft = 13f;
            }
        }

        /// <summary>
        /// Called from Update each frame while no renderer exists; after 3 seconds of game time
        /// without a signed-in gamer, a random avatar is used instead.
        /// </summary>
        void LoadAvatar(GameTime gameTime)
        {
            bool ret = TryToLoadUserAvatar();
            if (!ret)
            {
                if (gameTime.TotalGameTime.TotalSeconds > 3)
                {
                    LoadRandomAvatar();
                }
            }
        }

        /// <summary>
        /// Creates the camera and starts the Run animation at once, before any avatar is loaded.
        /// </summary>
        public void LoadContent(ContentManager Content)
        {
            camera = new Camera();
            camera.FarPlane = 100f;
            camera.NearPlane = 1f;
            camera.Position = new Vector3(0f, 0f, 4f);
            camera.Target = new Vector3(0f, 0f, 0f);

            world = Matrix.Identity;

            animController = new AvatarAnimationController(AvatarDash.game.Content, this, AvatarAnims.Run);
            animController.Play(animController.Animations[AvatarAnims.Run], 0);
        }

        /// <summary>
        /// Returns true whenever a gamer is signed in at this index, even if that gamer's avatar is
        /// invalid and a random one is loaded instead. Setting Projection relies on LoadContent
        /// having created the camera.
        /// </summary>
        bool TryToLoadUserAvatar()
        {
            UnloadAvatar();
            if (Gamer.SignedInGamers[index] != null)
            {
                avatarDescription = Gamer.SignedInGamers[index].Avatar;

                if (avatarDescription.IsValid)
                {
                    avatarRenderer = new AvatarRenderer(avatarDescription);
                    avatarRenderer.Projection = camera.Projection;
                }
                else
                {
                    LoadRandomAvatar();
                }
                avatarRenderer.LightDirection = new Vector3(0, 0, 1);
                
                return true;
            }
            return false;
        }

        void LoadRandomAvatar()
        {
            UnloadAvatar();

            // Generate a random avatar description and load its model
            avatarDescription = AvatarDescription.CreateRandom();
            avatarRenderer = new AvatarRenderer(avatarDescription);
            avatarRenderer.Projection = camera.Projection;
        }

        /// <summary>
        /// Clearing the reference makes Update try to load an avatar again.
        /// </summary>
        void UnloadAvatar()
        {
            if (avatarRenderer != null)
            {
                avatarRenderer.Dispose();
                avatarRenderer = null;
            }
        }

        /// <summary>
        /// THIS CHANGES THE RENDER TARGET. Reset the render target after execution of this function.
        /// </summary>
        public void renderMugshot()
        {
            // Along with the next two checks, skips the capture while the one-second cooldown runs
            // or the avatar model is not loaded yet.
            if (mugshotTimer > 0)
            {
                return;
            }
            if (avatarRenderer == null)
            {
                return;
            }
            if (!avatarRenderer.IsLoaded)
            {
                return;
            }
            // Switching to the Mugshot pose and stepping 100 ms updates BoneTransforms to that
            // pose before drawing.
            animController.Play(animController.Animations[AvatarAnims.Mugshot], 0);
            animController.Update(new TimeSpan(0, 0, 0, 0, 100));
            // Change the render target to our Mugshot
            AvatarDash.game.GraphicsDevice.SetRenderTarget(playerHead);
            AvatarDash.game.GraphicsDevice.Clear(Color.Transparent);

            //Camera settings
            Matrix view = Matrix.CreateLookAt(Vector3.UnitZ, Vector3.Zero, Vector3.UnitY);
            // A field of view of 1 radian with aspect 1 matches the square 64x64 target, seen from
            // one unit along +Z.
            Matrix projection = Matrix.CreatePerspectiveFieldOfView(1.0f, 1.0f, .1f, 100.0f);
            avatarRenderer.Projection = projection;
            avatarRenderer.View = view;
            // Moves the model by its height relative to 1.43, e.g. height 1.6 lowers it by 0.17 so
            // a taller head stays in frame; the shift accumulates in mugPos.
            mugPos.Y -= (avatarDescription.Height - 1.43f);
            avatarRenderer.World = Matrix.CreateRotationY(mugshotRot) * Matrix.CreateTranslation(mugPos);

            // Draw the avatar
            avatarRenderer.Draw(animController.BoneTransforms, customExpression);

            // Change the render target back to the backbuffer
            AvatarDash.game.GraphicsDevice.SetRenderTarget(null);
            mugshotDrawn = true;

            // Restores the gameplay camera and the Run animation so the next normal draw is
            // unaffected.
            avatarRenderer.View = camera.View;
            avatarRenderer.Projection = camera.Projection;

            animController.Play(animController.Animations[AvatarAnims.Run], 0);

            mugshotTimer = 1;
        }

        public void Update(GameTime gameTime)
        {
            // Retries every frame until LoadAvatar succeeds or the 3-second fallback applies.
            if (avatarRenderer == null)
                LoadAvatar(gameTime);
            if (sharkBit)
            {
                // While bitten, the avatar follows the shark's height instead of its own physics.
                position.Y = AvatarDash.game.shark.sharkPos.Y;
                UpdateAvatarMovement(gameTime);
            }
            // Once the fade reaches 1, every later Update returns here and nothing else moves.
            if (gameOver)
            {
                gameoverFade += 0.025f;
                if (gameoverFade >= 1)
                {
                    gameoverFade = 1;
                    return;
                }
            }
            mugshotTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Off the in-game screen only the animation and camera advance; the else branch below
            // holds all gameplay, popups, pause handling and sweat.
            if (AvatarDash.game.menus.currentScreen != Screens.Ingame)
            {
                animController.Update(gameTime.ElapsedGameTime);

                HandleCameraInput();
                camera.Update(gameTime);
            }
            else
            {
                // Speed ramps from -5 to -25 by 0.005 per frame, about 4000 frames, and the run
                // animation rate follows its magnitude.
                if (speed > -25)
                {
                    speed -= .005f;
                    animController.setRunSpeed(-speed);
                }
                // Counts footsteps while Run is either the playing animation or the blend target.
                if ((animController.targetAnimation == null && animController.CurrentAnimation.type == AvatarAnims.Run) || (animController.targetAnimation != null && animController.targetAnimation.type == AvatarAnims.Run))
                {
                    footstepTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (footstepTime <= 0)
                    {
                        AvatarDash.game.soundBank.PlayCue("step");
                        // One step per 15 animation frames, e.g. 0.5 s if the run animation plays
                        // at 30 frames per second.
                        footstepTime = (1.0f / animController.Animations[AvatarAnims.Run].FramesPerSecond) * 15;
                    }
                }
                else
                {
                    footstepTime = 0;
                }
                // Upward velocity while still in the Run animation means a jump started this
                // frame.
                if (velocity.Y > 0 && animController.CurrentAnimation.type == AvatarAnims.Run)
                {
                    animController.Play(animController.Animations[AvatarAnims.Jump], 0);
                }

                animController.Update(gameTime.ElapsedGameTime);

                UpdateAvatarMovement(gameTime);
                HandleCameraInput();

                camera.Update(gameTime);

            // Iterates backwards so RemoveAt does not skip the next popup.
            for (int i = scorePopups.Count - 1; i >= 0; i--)
            {
                scorePopups[i].Update(gameTime);
                if (scorePopups[i].fade <= 0)
                {
                    scorePopups.RemoveAt(i);
                }
            }

            GamePadState gps = GamePad.GetState(index);
            // && binds tighter than ||, so this pauses on a fresh Start press or whenever the pad
            // is disconnected.
            if (gps.IsButtonDown(Buttons.Start) && lastState.IsButtonUp(Buttons.Start) || !GamePad.GetState(index).IsConnected)
            {
                AvatarDash.game.paused = true;
            }

            for (int j = particleEmitters.Count - 1; j >= 0; j--)
            {
                particleEmitters[j].Update(gameTime);
                // Emitters more than 20 units toward +X are behind the player, who runs toward -X,
                // and are dropped.
                if (particleEmitters[j].position.X > position.X + 20)
                {
                    particleEmitters.RemoveAt(j);
                }
            }

            if (sweatDecreaseAmount > 0)
            {
                float decreaseBy = sweatDecreaseRate * (float)gameTime.ElapsedGameTime.TotalSeconds;
                // E.g. at 0.06 per second and 0.016 s per frame, 0.00096 is removed; if less is
                // pending, only the remainder is taken and the pending amount ends at 0.
                if (sweatDecreaseAmount - decreaseBy > 0)
                {
                    sweatDecreaseAmount -= decreaseBy;
                    sweatAmount -= decreaseBy;
                }
                else
                {
                    sweatAmount -= sweatDecreaseAmount;
                    sweatDecreaseAmount = 0;
                }
                if (sweatAmount < 0)
                {
                    sweatAmount = 0;
                    sweatDecreaseAmount = 0;
                }
            }
            else
            {
                sweatAmount += sweatRate * (float)gameTime.ElapsedGameTime.TotalSeconds;
            }

            // Below 0.8 the red tint fades out at 5 per second. From 0.8 up, it pulses as (sin t +
            // 1) / 2 with a period of 2π / 4.5, about 1.4 s.
            if (sweatAmount < 0.8)
            {
                sweatBadAmount -= (float)gameTime.ElapsedGameTime.TotalSeconds * 5;
                sweatBadTime = 0;
            }
            else
            {
                sweatBadTime += (float)gameTime.ElapsedGameTime.TotalSeconds * 4.5f;
                sweatBadAmount = (((float)Math.Sin(sweatBadTime)) + 1) / 2;
            }
            if (sweatBadAmount < 0)
            {
                sweatBadAmount = 0;
            }
            else if (sweatBadAmount > 1)
            {
                sweatBadAmount = 1;
            }
            // A full meter ends the game and starts the FallDown animation with a 100 blend value.
            if (sweatAmount > 1)
            {
                setGameOver();
                animController.Play(animController.Animations[AvatarAnims.FallDown], 100);
            }
            lastState = GamePad.GetState(index);
            }
        }

        /// <summary>
        /// Places the camera from the rotated offset (0, 0.3d, d), trails cameraLeft behind the
        /// avatar in X and shifts Z by -7. Height adds groundHeight, cameraUp and a share of the
        /// height above ground, e.g. ground 2, cameraUp 5, Y 4 with two players gives 2 + 5 + 0.6 *
        /// 2 = 8.2. It also refreshes the collision box on every screen.
        /// </summary>
        void HandleCameraInput()
        {
            cameraPos = new Vector3(0f, cameraDistance * 0.3f, cameraDistance);
            Vector3.Transform(ref cameraPos, ref arcMat, out cameraPos);
            Vector3.Transform(ref cameraPos, ref rotMat, out cameraPos);
            cameraPos.X += world.Translation.X - cameraLeft;
            float height = 0.3f;
            if (AvatarDash.game.players.Count > 1)
            {
                height = 0.6f;
            }
            cameraPos.Y += groundHeight + cameraUp + (float)Math.Max((position.Y - groundHeight) * height, 0f);
            cameraPos.Z -= 7;

            camera.MoveTo(cameraPos, cameraUp);

            if (avatarRenderer != null)
                avatarRenderer.View = camera.View;

            updateCollision();
        }

        /// <summary>
        /// The gameOver flag makes repeat calls do nothing; the sound plays only for a single
        /// player or once both players are out in game, past X = -4 with a non-negative speed-run
        /// counter.
        /// </summary>
        public void setGameOver()
        {
            if (!gameOver)
            {
                speed = 0;
                velocity.X = 0;

                startRunning = false;
                gameOver = true;
                gameoverFade = 0;

                if (AvatarDash.game.players.Count == 1 || (AvatarDash.game.players[0].gameOver && AvatarDash.game.players[1].gameOver && AvatarDash.game.menus.currentScreen == Screens.Ingame))
                {
                    if (position.X < -4 && AvatarDash.game.speedRunCounter >= 0)
                    {
                        AvatarDash.game.soundBank.PlayCue("gameOver");
                    }
                }
            }
        }

        void UpdateAvatarMovement(GameTime gameTime)
        {
            GamePadState gps = GamePad.GetState(index);

            // Start begins the run; velocity.X is then reapplied from speed every frame.
            if (gps.IsButtonDown(Buttons.Start))
            {
                startRunning = true;
            }
            if (startRunning)
            {
                velocity.X = speed;
            }
            findRunSurface((float)gameTime.ElapsedGameTime.TotalSeconds);

            if (GamePad.GetState(index).IsButtonDown(Buttons.A) && jumpPower > 0 && startRunning)
            {
                if (velocity.Y == 0)
                {
                    AvatarDash.game.soundBank.PlayCue("spring");
                    leanedForward = false;
                    this.jumpCount++;
                }
                jumpPower -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                acceleration.Y = 0;
                velocity.Y = CameraDefaultDistance * (jumpPower * 0.5f + 0.75f);
            }
            else if (gravityOn)
            {
                // After A is released, rising speed decays by 5% per frame on top of gravity,
                // which shortens the arc.
                if (velocity.Y > 0)
                {
                    velocity.Y *= 0.95f;
                }
                jumpPower = 0;
                acceleration.Y = gravity.Y;
            }
            else
            {
                jumpPower = 0.5f;
                acceleration.Y = 0;
                velocity.Y = 0f;
            }
            velocity += acceleration * (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Captured before the move, so the game-over check fires only on the frame the avatar
            // crosses Y = 0.
            bool wasAboveGround = position.Y > 0;
            position += velocity * (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Adds half the distance moved toward -X; Math.Min ignores motion toward +X. E.g.
            // velocity.X -10 over 0.1 s adds 0.5.
            score -= Math.Min(velocity.X * (float)gameTime.ElapsedGameTime.TotalSeconds, 0) * 0.5f;

            if (position.Y <= 0)
            {
                if (wasAboveGround)
                {
                    if (AvatarDash.game.menus.selectedTheme == 0)
                    {
                        AvatarDash.game.soundBank.PlayCue("splash");
                    }
                    else if (position.X < -4)
                    {
                        AvatarDash.game.soundBank.PlayCue("falling");
                    }
                    setGameOver();
                }
            }

            // Tilt on a jump: it first leans forward by 0.05 per frame to -0.26, then tips back
            // toward 0.18, slower while rising and faster while falling, and snaps to 0 once
            // vertical speed is 0.
            if (!leanedForward && jumpRotation > -0.26)
            {
                jumpRotation -= 0.05f;
            }
            else if (velocity.Y > 0 && jumpRotation < 0.18)
            {
                jumpRotation += 0.007f;
            }
            else if (velocity.Y < 0 && jumpRotation < 0.18)
            {
                jumpRotation += 0.015f;
            }
            else if (velocity.Y == 0 && jumpRotation != 0)
            {
                jumpRotation = 0;
            }
            if (jumpRotation <= -0.26)
            {
                leanedForward = true;
            }
            // The rotation of 1.57 about Y, a quarter turn, faces the avatar along the run; the
            // tilt is applied before it.
            world = Matrix.CreateRotationX(jumpRotation) * Matrix.CreateRotationY(1.57f) * Matrix.CreateTranslation(position);

            if (avatarRenderer != null)
            {
                avatarRenderer.View = camera.View;
                avatarRenderer.Projection = camera.Projection;

                avatarRenderer.World = world;
            }
        }

        /// <summary>
        /// Scans the platforms in order. A platform whose box contains the avatar is a landing if
        /// its top is at or below the feet plus a look-ahead of -velocity.Y * time * 1.5, e.g.
        /// falling at -20 over 0.016 s accepts a top up to 0.48 above. Otherwise the platform acts
        /// as a wall. Only the first containing platform is handled.
        /// </summary>
        void findRunSurface(float time)
        {
            shadowHeight = -100f;
            gravityOn = true;
            for (int i = 0; i < AvatarDash.game.platforms.Count; i++)
            {
                // Any platform spanning the avatar's X sets the shadow height; a later one
                // overrides it unless the loop breaks first.
                if (position.X < AvatarDash.game.platforms[i].collision.Max.X && position.X > AvatarDash.game.platforms[i].collision.Min.X)
                    shadowHeight = AvatarDash.game.platforms[i].getCollision(index).Max.Y;
                if (AvatarDash.game.platforms[i].getCollision(index).Contains(position) != ContainmentType.Disjoint)
                {
                    if (AvatarDash.game.platforms[i].getHeight(index) <= position.Y + (-velocity.Y * time * 1.5f))
                    {
                        if (inAir && !AvatarDash.game.platforms[i].collapsable)
                        {
                            //edge get
                            float dist = Math.Abs((float)(position.X - AvatarDash.game.platforms[i].getCollision(index).Max.X));
                            // Landing from the air within 1.25 of the platform's +X edge, the
                            // first edge reached when running toward -X, earns 50 points and a
                            // popup.
                            if (dist < 1.25)
                            {
                                score += 50;
                                ScorePopup p = new ScorePopup(1, position);
                                scorePopups.Add(p);
                                AvatarDash.game.soundBank.PlayCue("edge1");
                                this.landings++;
                            }
                            if (AvatarDash.game.menus.selectedTheme == 0)
                            {
                                particleEmitters.Add(new ParticleEmitter(position - Vector3.UnitX, "particle_sand", 2f, 10, .75f, true, false, 1.5f, true));
                            }
                            else
                            {
                                particleEmitters.Add(new ParticleEmitter(position - Vector3.UnitX, "particle_snow", 2f, 10, .75f, true, false, 1.5f, true));
                            }
                        }
                        position.Y = AvatarDash.game.platforms[i].getHeight(index);
                        groundHeight = AvatarDash.game.platforms[i].getHeight(index);
                        gravityOn = false;
                        if (AvatarDash.game.platforms[i].collapsable)
                            AvatarDash.game.platforms[i].Collapse(index);
                        if (inAir)
                        {
                            // Hard landings faster than -30 roll, and softer ones return to Run
                            // unless a roll is already playing.
                            if (velocity.Y < -30)
                            {
                                animController.Play(animController.Animations[AvatarAnims.Roll], 125);
                            }
                            else if (animController.CurrentAnimation.type != AvatarAnims.Roll)
                            {
                                animController.Play(animController.Animations[AvatarAnims.Run], 125);
                            }
                            inAir = false;
                        }
                        break;
                    }
                    else
                    {
                        // The avatar hit the side of the platform: the run stops and the avatar
                        // falls.
                        startRunning = false;
                        velocity.X = 0;

                        animController.Play(animController.Animations[AvatarAnims.Freefall], 150);

                        break; //Block
                    }
                }
                else
                {
                    // Outside the box, an arch collider stops the run and pushes the avatar back
                    // toward +X.
                    if (AvatarDash.game.platforms[i].hasArch && AvatarDash.game.platforms[i].archCol.Contains(position) != ContainmentType.Disjoint)
                    {
                        startRunning = false;
                        velocity.X = 1;

                        animController.Play(animController.Animations[AvatarAnims.Freefall], 150);
                    }
                }
            }
            // Records for the next frame whether any surface held the avatar.
            inAir = gravityOn;
        }

        /// <summary>
        /// Stops horizontal motion; Update then makes the avatar follow the shark's height.
        /// </summary>
        public void bitByShark()
        {
            sharkBit = true;
            velocity.X = 0f;
            speed = 0;
        }

        public void Draw(RenderTarget2D rt)
        {
            if (avatarRenderer != null)
            {
                avatarRenderer.AmbientLightColor = new Vector3(0.55f, 0.55f, 0.55f);
                avatarRenderer.LightColor = new Vector3(0.4f, 0.4f, 0.4f);
                // The first draw captures the mugshot, which switches render targets, so the
                // caller's target rt is bound again before the avatar is drawn.
                if (!mugshotDrawn)
                {
                    renderMugshot();
                    AvatarDash.game.GraphicsDevice.SetRenderTarget(rt);
                }
                avatarRenderer.Draw(animController.BoneTransforms, customExpression);
            }
            for (int i = 0; i < AvatarDash.game.platforms.Count; i++)
            {
                AvatarDash.game.platforms[i].Draw(camera, index);
            }

            shadowPos.X = position.X - 0.25f;
            shadowPos.Y = shadowHeight;
            // Fades over two units above ground, e.g. 1 on the ground, 0.5 at one unit up and 0
            // from two up. Below groundHeight by more than 0.2 gives a value above 1.1, which
            // hides the shadow.
            shadowFade = 1 - (float)Math.Min((position.Y - groundHeight), 2) / 2;
            if (shadowFade > 1.1)
            {
                shadowFade = 0;
            }
            else if (shadowFade > 1)
            {
                shadowFade = 1;
            }
            shadowEffect.Parameters["World"].SetValue(Matrix.CreateScale(2) * Matrix.CreateRotationY(3.14f) * Matrix.CreateTranslation(shadowPos));
            shadowEffect.Parameters["View"].SetValue(camera.View);
            shadowEffect.Parameters["Projection"].SetValue(camera.Projection);
            shadowEffect.Parameters["Fade"].SetValue(shadowFade * 0.75f);

            AvatarDash.game.GraphicsDevice.BlendState = BlendState.NonPremultiplied;
            // DepthRead lets the shadow be hidden by geometry without writing depth; Default is
            // restored afterwards, while the blend state is left as NonPremultiplied.
            AvatarDash.game.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
            AvatarDash.game.GraphicsDevice.Textures[0] = shadow.texture;
            shadow.mesh.Draw();
            AvatarDash.game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
        }

        public void drawHud(int idx)
        {
            AvatarDash.game.GraphicsDevice.BlendState = BlendState.NonPremultiplied;
            for (int i = 0; i < particleEmitters.Count; i++)
            {
                particleEmitters[i].Draw(camera);
            }
            Vector2 offset = Vector2.Zero;
            // In split screen, player 0's HUD moves down 200 pixels and the other player's moves
            // up 60.
            if (AvatarDash.game.players.Count > 1)
            {
                if (idx == 0)
                {
                    offset.Y = 200;
                }
                else
                {
                    offset.Y = -60;
                }
            }
            AvatarDash.game.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            AvatarDash.game.spriteBatch.Draw(hudBackdrop, hudPos + offset, Color.White);
            if (mugshotDrawn)
            {
                AvatarDash.game.spriteBatch.Draw(playerHead, mugshotPos + offset, Color.White);
            }
            AvatarDash.game.spriteBatch.DrawString(AvatarDash.game.hudFont, score.ToString("0."), scorePos + offset, Color.White);
            if (AvatarDash.game.menus.selectedGametype == (int)Gametype.SpeedRun)
            {
                string time = "Time: " + AvatarDash.game.speedRunCounter.ToString("0.##");
                AvatarDash.game.spriteBatch.DrawString(AvatarDash.game.hudFont, time, timePos + offset, Color.White);
            }
            // The bar stretches to sweatAmount * sweatMax in X, e.g. 95.5 at half the meter, and
            // its tint moves from blue to red by sweatBadAmount.
            AvatarDash.game.spriteBatch.Draw(sweatBar, hudPos + sweatOffset + offset, null, Color.Lerp(sweatGood, sweatBad, sweatBadAmount), 0, Vector2.Zero, new Vector2(sweatAmount * sweatMax, 1), SpriteEffects.None, 0f);
            AvatarDash.game.spriteBatch.End();
        }
    }
}
