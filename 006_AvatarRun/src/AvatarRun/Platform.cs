/*
 * Builds and draws the ground pieces a runner lands on, in two kinds: fixed platforms made of a
 * left end, a stretched middle and a row of props, sometimes with an arch, and collapsable planks
 * that sink separately for each of four players. The first Platform constructed loads every shared
 * model and effect into static fields, and later platforms reuse them. The constructor places each
 * piece with world matrices that end in a rotation of about -90° around X, which turns the
 * pre-rotation Z into world height, and builds the collision box used by getCollision and by the
 * culling in Draw. For collapsable platforms each PlayerIndex has its own CollapseState: Collapse
 * starts the sinking, Update lowers it each frame, and getHeight, getCollision and Draw read the
 * state of the asking player. The theme chosen in the menus picks beach or mountain meshes, both
 * when building and on every draw.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace AvatarRun
{
    /// <summary>
    /// Holds one player's view of a collapsable plank, so one player can make it sink while it
    /// stays whole for the others.
    /// </summary>
    public class CollapseState
    {
        /// <summary>
        /// Set by Platform.Collapse; while true, Platform.Update moves position and the collision
        /// top down every frame.
        /// </summary>
        public bool collapsing;
        /// <summary>
        /// Translation fed to collapseWorld before the X rotation, so Z here is the plank's world
        /// height and Y becomes a sideways shake.
        /// </summary>
        public Vector3 position;
        /// <summary>
        /// Starts as a copy of the platform's shared box, and Update then lowers its Max.Y.
        /// </summary>
        public BoundingBox collision;
        /// <summary>
        /// Rebuilt by Update from position whenever collapsing is true, and used by Draw as the
        /// World matrix for this player.
        /// </summary>
        public Matrix collapseWorld;
        public float collapseHeight;

    }

    /// <summary>
    /// One platform piece. Models and effects are static and shared, while matrices, props and
    /// collision data belong to each instance.
    /// </summary>
    public class Platform
    {
        private Vector3 position;
        /// <summary>
        /// Also acts as the flag for the one-time content load: it is null only until the first
        /// constructor runs.
        /// </summary>
        static BasicEffect debugEffect = null;
        static Random rand = new Random();
        /// <summary>
        /// Five beach props from "deco1" to "deco5", read by list position, so index 0 holds
        /// "deco1" and index 4 holds "deco5".
        /// </summary>
        static List<MeshTexture> decoModels = new List<MeshTexture>();
        static List<MeshTexture> mountainDecoModels = new List<MeshTexture>();

        public BoundingBox collision;
        Microsoft.Xna.Framework.Graphics.VertexDeclaration vertDec;
        /// <summary>
        /// Only entries 36 to 43 are filled, and only when an arch is made.
        /// </summary>
        VertexPositionColor[] verts = new VertexPositionColor[44];
        VertexBuffer buffer;
        int shapeTriangles;
        static Effect effect;
        static Effect depthEffect;
        static MeshTexture leftEndBeach, middleBeach, rightEndBeach,  
                           arch, snowArch, leftEndMountain, middleMountain, rightEndMountain;
        float decoStartPos;
        /// <summary>
        /// Per-prop index into decoModels or mountainDecoModels, in step with decoWorld.
        /// </summary>
        List<int> decoIdx = new List<int>();
        /// <summary>
        /// World matrix of each prop, same order and count as decoIdx.
        /// </summary>
        List<Matrix> decoWorld = new List<Matrix>();
        Matrix leftWorld, midWorld, rightWorld;
        /// <summary>
        /// Set by the constructor for about one in ten platforms that are not the first; Draw then
        /// also draws the arch mesh.
        /// </summary>
        public bool hasArch;
        public BoundingBox archCol;
        Matrix archWorld;
        /// <summary>
        /// Height rise used for this platform: 5 for a plank, 3 for the first fixed platform, and 2
        /// to 5 for the others.
        /// </summary>
        public float height;

        /// <summary>
        /// Chooses which branch the constructor takes and which rules getHeight, getCollision and
        /// Draw follow.
        /// </summary>
        public bool collapsable;
        static MeshTexture woodPlat, ropeBridge;
        /// <summary>
        /// Initial plank matrix, used by Draw when the asking player has no entry in collapseState.
        /// </summary>
        Matrix woodPlatWorld;
        /// <summary>
        /// Filled only for collapsable platforms, with one entry for each of PlayerIndex One to
        /// Four. It is empty otherwise.
        /// </summary>
        public Dictionary<PlayerIndex, CollapseState> collapseState = new Dictionary<PlayerIndex, CollapseState>();

        /// <summary>
        /// Places the platform at pos with the given length, loads shared content on the first
        /// call, and builds matrices, props and collision. It reads AvatarDash.game.platforms.Count
        /// and the selected theme, so those must be ready before any platform is made.
        /// </summary>
        public Platform(Vector3 pos, float length, Microsoft.Xna.Framework.Graphics.GraphicsDevice graphics, 
                        bool collapse)
        {
            // Runs only once per process: every later platform reuses the statics loaded here.
            if (debugEffect == null)
            {
                effect = AvatarDash.game.Content.Load<Effect>("RimEffect");
                depthEffect = AvatarDash.game.Content.Load<Effect>("Depth");

                debugEffect = new Microsoft.Xna.Framework.Graphics.BasicEffect(graphics);
                debugEffect.World = Microsoft.Xna.Framework.Matrix.Identity;

                // Loop bounds 1 to 5 load the five numbered prop models, which are stored at list
                // indices 0 to 4.
                for (int i = 1; i < 6; i++)
                {
                    Model model = AvatarDash.game.Content.Load<Model>("deco" + i);
                    MeshTexture decoModel = new MeshTexture();
                    decoModel.mesh = model.Meshes[0];
                    decoModel.texture = ((BasicEffect)(model.Meshes[0].Effects[0])).Texture;
                    // Every mesh swaps its built-in BasicEffect for the shared rim effect, but its
                    // texture is taken first so Draw can still bind it.
                    decoModel.mesh.MeshParts[0].Effect = effect;

                    decoModels.Add(decoModel);
                }

                for (int i = 1; i < 6; i++)
                {
                    Model model = AvatarDash.game.Content.Load<Model>("winterDeco" + i);
                    MeshTexture decoModel = new MeshTexture();
                    decoModel.mesh = model.Meshes[0];
                    decoModel.texture = ((BasicEffect)(model.Meshes[0].Effects[0])).Texture;
                    decoModel.mesh.MeshParts[0].Effect = effect;

                    mountainDecoModels.Add(decoModel);
                }


                leftEndBeach = new MeshTexture();
                rightEndBeach = new MeshTexture();
                middleBeach = new MeshTexture();

                leftEndMountain = new MeshTexture();
                rightEndMountain = new MeshTexture();
                middleMountain = new MeshTexture();

                Model tempModel = AvatarDash.game.Content.Load<Model>("sandLeftEnd");
                leftEndBeach.mesh = tempModel.Meshes[0];
                leftEndBeach.texture = ((BasicEffect)(tempModel.Meshes[0].Effects[0])).Texture;

                tempModel = AvatarDash.game.Content.Load<Model>("sandRightEnd");
                rightEndBeach.mesh = tempModel.Meshes[0];
                rightEndBeach.texture = ((BasicEffect)(tempModel.Meshes[0].Effects[0])).Texture;

                tempModel = AvatarDash.game.Content.Load<Model>("sandMiddle");
                middleBeach.mesh = tempModel.Meshes[0];
                middleBeach.texture = ((BasicEffect)(tempModel.Meshes[0].Effects[0])).Texture;

                tempModel = AvatarDash.game.Content.Load<Model>("mountainLeftEdge");
                leftEndMountain.mesh = tempModel.Meshes[0];
                leftEndMountain.texture = ((BasicEffect)(tempModel.Meshes[0].Effects[0])).Texture;

                tempModel = AvatarDash.game.Content.Load<Model>("mountainRightEdge");
                rightEndMountain.mesh = tempModel.Meshes[0];
                rightEndMountain.texture = ((BasicEffect)(tempModel.Meshes[0].Effects[0])).Texture;

                tempModel = AvatarDash.game.Content.Load<Model>("mountainCenter");
                middleMountain.mesh = tempModel.Meshes[0];
                middleMountain.texture = ((BasicEffect)(tempModel.Meshes[0].Effects[0])).Texture;
                    
                leftEndBeach.mesh.MeshParts[0].Effect = effect;
                rightEndBeach.mesh.MeshParts[0].Effect = effect;
                middleBeach.mesh.MeshParts[0].Effect = effect;
                leftEndMountain.mesh.MeshParts[0].Effect = effect;
                rightEndMountain.mesh.MeshParts[0].Effect = effect;
                middleMountain.mesh.MeshParts[0].Effect = effect;

                tempModel = AvatarDash.game.Content.Load<Model>("arch");
                arch = new MeshTexture();
                arch.mesh = tempModel.Meshes[0];
                arch.texture = ((BasicEffect)(tempModel.Meshes[0].Effects[0])).Texture;
                arch.mesh.MeshParts[0].Effect = effect;

                tempModel = AvatarDash.game.Content.Load<Model>("snowArch");
                snowArch = new MeshTexture();
                snowArch.mesh = tempModel.Meshes[0];
                snowArch.texture = ((BasicEffect)(tempModel.Meshes[0].Effects[0])).Texture;
                snowArch.mesh.MeshParts[0].Effect = effect;

                tempModel = AvatarDash.game.Content.Load<Model>("woodPlat");
                woodPlat = new MeshTexture();
                woodPlat.mesh = tempModel.Meshes[0];
                woodPlat.texture = ((BasicEffect)(tempModel.Meshes[0].Effects[0])).Texture;
                woodPlat.mesh.MeshParts[0].Effect = effect;
                

                tempModel = AvatarDash.game.Content.Load<Model>("ropeBridge");
                ropeBridge = new MeshTexture();
                ropeBridge.mesh = tempModel.Meshes[0];
                ropeBridge.texture = ((BasicEffect)(tempModel.Meshes[0].Effects[0])).Texture;
                ropeBridge.mesh.MeshParts[0].Effect = effect;
            }

            // A collapsable plank gets fixed height 5 and four separate per-player states. It
            // makes no props or arch.
            if (collapse)
            {
                position = pos;
                collapsable = true;
                height = 5;
                CollapseState state = new CollapseState();
                state.collapsing = false;
                state.collapseHeight = height;
                // The plank sits 5 above pos in Z, which the X rotation turns into world height,
                // and 0.25 back along X. With pos (10,0,0) it is at (9.75,0,5).
                Vector3 pos2 = position;
                pos2.Z += height;
                pos2.X -= 0.25f;
                state.position = pos2;

                // Scale 2, then translate, then rotate about -90° around X. In XNA's row-vector
                // order the rotation maps pre-rotation Z to world Y.
                state.collapseWorld = Matrix.CreateScale(new Vector3(2f, 2f, 2f)) *
                            Matrix.CreateTranslation(pos2) * Matrix.CreateRotationX(-1.57f);
                // A copy of the state object is added under each of the four player keys.
                for (int i = 0; i < 4; i++)
                {
                    CollapseState playerState = new CollapseState();
                    playerState.collapsing = state.collapsing;
                    playerState.position = state.position;
                    playerState.collapseHeight = state.collapseHeight;
                    playerState.collapseWorld = state.collapseWorld;
                    collapseState.Add((PlayerIndex)i, playerState);
                }
                
                // Kept as a fallback World matrix for Draw.
                woodPlatWorld = state.collapseWorld;
            }
            else
            {
                // The first platform in the level is fixed at height 3. Later ones use
                // rand.Next(4) in 0..3 minus 2, giving heights 2, 3, 4 or 5.
                if (AvatarDash.game.platforms.Count == 0)
                    height = 3;
                else
                    height = 4 + (float)(rand.Next(4) - 2);
                position = pos;
                position.Z += height;

                float baseLength = length;
                float platformLength = baseLength;

                
                // The mesh kept in leftWorld sits length + 0.75 behind position on X, while
                // rightWorld sits at position. With length 10 the two ends are 10.75 apart.
                Vector3 rightPos = position - new Vector3(platformLength + 0.75f, 0, 0);
                leftWorld = Matrix.CreateScale(new Vector3(3f, 3, 3)) *
                        Matrix.CreateTranslation(rightPos) * Matrix.CreateRotationX(-1.57f);

                Vector3 leftPos = position;
                rightWorld = Matrix.CreateScale(new Vector3(3f, 3, 3)) *
                        Matrix.CreateTranslation(leftPos) * Matrix.CreateRotationX(-1.57f);

                // The middle piece starts 0.75 behind position and is stretched along X to span
                // the gap between the ends.
                Vector3 mid = position - new Vector3(0.75f, 0, 0);
                if (AvatarDash.game.menus.selectedTheme == 0)
                {
                    // Beach middle mesh is scaled by the full length. The mountain middle mesh is
                    // scaled by a fifth of it, so length 10 gives scale 2.
                    midWorld = Matrix.CreateScale(new Vector3(platformLength, 3f, 3)) *
                        Matrix.CreateTranslation(mid) * Matrix.CreateRotationX(-1.57f);
                }
                else
                {
                    midWorld = Matrix.CreateScale(new Vector3(platformLength * 0.2f, 3f, 3)) *
                        Matrix.CreateTranslation(mid) * Matrix.CreateRotationX(-1.57f);
                }
                

                float decoModelLength = 3f;
                // One prop for every whole 3 units of length: length 10 gives floor(10/3) = 3
                // props and length 2 gives none.
                int decoPieces = (int)Math.Floor(baseLength / decoModelLength);
                bool hasWinterBoulder = false;
                for (int i = 0; i < decoPieces; i++)
                {
                    // Props are centred in their 3-unit slots going back from position: slot i is
                    // at X - (3i + 1.5), raised 1.5 in Y.
                    Vector3 decoWorldPos = position - new Vector3(i * decoModelLength + 0.5f * decoModelLength, 0f, 0f) 
                                            + new Vector3(0, decoModelLength * 0.5f, 0);

                    // Draws a prop index from 0 to 3.
                    int rIdx = rand.Next(0, 4);
                    if (rIdx > 4)
                    {
                        if (hasWinterBoulder)
                            rIdx = rand.Next(0, 3);
                        hasWinterBoulder = true;
                    }

                    // A repeat of the previous prop is bumped up by one, so neighbours differ. A
                    // repeated 3 becomes 4, the only way the fifth model is chosen.
                    if (decoIdx.Count > 0 && rIdx == decoIdx[decoIdx.Count-1])
                    {
                        rIdx = rIdx + 1;
                        if (rIdx > 6)
                            rIdx = 1;
                    }
                    decoIdx.Add(rIdx);
                    Matrix decoModelWorld = Matrix.CreateScale(decoModelLength) *
                        Matrix.CreateTranslation(decoWorldPos) * Matrix.CreateRotationX(-1.57f);
                    // M43 is the world Z translation after rotation. Zeroing it puts every prop at
                    // world depth 0 whatever its pre-rotation Y was.
                    decoModelWorld.M43 = 0;
                    decoWorld.Add(decoModelWorld);
                }

                if (AvatarDash.game.platforms.Count > 0)
                {
                    // rand.Next(1000) gives 0 to 999, and 100 of those values end in 1, so an arch
                    // appears with a 10% chance and never on the first platform.
                    int roll = rand.Next(1000);
                    if(roll % 10 == 1)
                    {
                        hasArch = true;
                        // The arch mesh is drawn 2 back on X and 2 on Y from the platform
                        // position.
                        Vector3 archPos = position - new Vector3(2, 2, 0);
                        archWorld = Matrix.CreateScale(3f) *
                                    Matrix.CreateTranslation(archPos) * Matrix.CreateRotationX(-1.57f);
                        archPos = position;
                        archPos.Y = archPos.Y + height;
                        archPos.Z = archPos.Z - 3f;
                        // The arch hit box is built from offsets added to a point shifted by
                        // height on Y and by -3 on Z.
                        Vector3 archMin = new Vector3(-0.7f, 3.2f, -4.8f) + archPos;
                        Vector3 archMax = new Vector3(0.1f, 4, 2.6f) + archPos;
                        archCol = new BoundingBox(archMin, archMax);
                        // These eight entries are four segment end pairs that trace the rectangle
                        // of the arch box's min-X face.
                        verts[36] = new VertexPositionColor(new Vector3(archMin.X, archMin.Y, archMin.Z), Color.White);
                        verts[37] = new VertexPositionColor(new Vector3(archMin.X, archMin.Y, archMax.Z), Color.White);
                        verts[38] = new VertexPositionColor(new Vector3(archMin.X, archMin.Y, archMax.Z), Color.White);
                        verts[39] = new VertexPositionColor(new Vector3(archMin.X, archMax.Y, archMax.Z), Color.White);
                        verts[40] = new VertexPositionColor(new Vector3(archMin.X, archMax.Y, archMax.Z), Color.White);
                        verts[41] = new VertexPositionColor(new Vector3(archMin.X, archMax.Y, archMin.Z), Color.White);
                        verts[42] = new VertexPositionColor(new Vector3(archMin.X, archMax.Y, archMin.Z), Color.White);
                        verts[43] = new VertexPositionColor(new Vector3(archMin.X, archMin.Y, archMin.Z), Color.White);
                    }
                }
            }

            // From here position is rebuilt from the original pos with height added on Y, not Z,
            // and it is the basis for the world-space collision box.
            pos.Y += height;
            position = pos;

            // Box size per axis: X spans length + 0.5, Y uses height, and Z uses 4. The factors
            // below multiply these per component.
            Vector3 platformSize = new Vector3(length + 0.5f, height, 4);

            // Moves the reference point 4 back on Z before the corners are computed.
            position.Z -= platformSize.Z;

            Microsoft.Xna.Framework.Color color = Microsoft.Xna.Framework.Color.White;
            Microsoft.Xna.Framework.Color colorWhite = Microsoft.Xna.Framework.Color.Gray;

            // The two corners used are minB and minBB. With pos (0,0,0), length 10 and height 4,
            // position is (0,4,-4), minB is (-10.5,-56,-20) and minBB is (0,4,12).
            Vector3 minA = (position + new Vector3(-1f, 0, -4) * platformSize);
            Vector3 minB = (position + new Vector3(-1f, -15, -4) * platformSize);
            Vector3 maxA = (position + new Vector3(0f, 0, -4) * platformSize);
            Vector3 maxB = (position + new Vector3(0, -15, -4) * platformSize);

            Vector3 minAA = (position + new Vector3(-1f, 0, 4f) * platformSize);
            Vector3 minBB = (position + new Vector3(0, 0, 4f) * platformSize);

            Vector3 minC = (position + new Vector3(-1f, -15, 4f) * platformSize);
            Vector3 maxC = (position + new Vector3(0, -15, 4) * platformSize);
            
            // A plank's box is widened 0.5 further back on X. Using the example above it spans X
            // -11 to 0.
            if (collapsable)
            {
                minB.X -= 0.5f;
                collision = new BoundingBox(minB, minBB);
            }
            else
            {

                // A fixed platform's box reaches 2 further back and 0.25 further forward. In the
                // example it spans X -12.5 to 0.25.
                minB.X -= 2f;
                minBB.X += 0.25f;
                collision = new BoundingBox(minB, minBB);
            }
            // Each player state gets its own copy of the box, since BoundingBox is a struct.
            // Update can then lower one player's box without touching the others.
            if (collapsable)
            {
                for (int i = 0; i < 4; i++)
                    collapseState[(PlayerIndex)i].collision = collision;
            }
        }

        /// <summary>
        /// For a plank, returns the player's current plank Z, which drops while collapsing.
        /// Otherwise it returns the stored height rise.
        /// </summary>
        public float getHeight(Microsoft.Xna.Framework.PlayerIndex id)
        {
            if (collapsable && collapseState.ContainsKey(id))
                return collapseState[id].position.Z;
            else
                return height;
        }

        /// <summary>
        /// For a plank, returns the player's own sinking box. Otherwise it returns the shared
        /// platform box.
        /// </summary>
        public BoundingBox getCollision(PlayerIndex id)
        {
            if(collapsable && collapseState.ContainsKey(id))
                return collapseState[id].collision;
            else
                return collision;    
        }

        /// <summary>
        /// Advances every collapsing per-player plank. States not yet collapsing and fixed
        /// platforms are left unchanged.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            for (int i = 0; i < 4; i++)
            {
                if (collapseState.ContainsKey((PlayerIndex)i))
                {
                    if (collapseState[(PlayerIndex)i].collapsing)
                    {
                        // Sinks at 0.5 units per second: at 60 frames per second that is about
                        // 0.0083 per frame, and 1 unit every 2 seconds.
                        collapseState[(PlayerIndex)i].position.Z -= 0.5f * (float)gameTime.ElapsedGameTime.TotalSeconds;
                        // Shakes the plank along pre-rotation Y within ±0.15, using a sine whose
                        // frequency itself varies with time and the plank's X.
                        collapseState[(PlayerIndex)i].position.Y = 0.15f *
                        (float)Math.Sin((float)gameTime.TotalGameTime.TotalSeconds * 25f *
                        Math.Cos(collapseState[(PlayerIndex)i].position.X + (float)gameTime.TotalGameTime.TotalSeconds * 20f));

                        // Rebuilds the matrix in the same scale, translate, rotate order as the
                        // constructor, so the drawn plank follows the new position.
                        collapseState[(PlayerIndex)i].collapseWorld = Matrix.CreateScale(new Vector3(2f, 2f, 2f)) *
                                        Matrix.CreateTranslation(collapseState[(PlayerIndex)i].position) * Matrix.CreateRotationX(-1.57f);
                        // Sets the box top to the sinking plank Z, so a runner's landing surface
                        // drops with the plank.
                        BoundingBox newBox = collapseState[(PlayerIndex)i].collision;
                        Vector3 max = newBox.Max;
                        max.Y = collapseState[(PlayerIndex)i].position.Z;
                        newBox.Max = max;
                        collapseState[(PlayerIndex)i].collision = newBox;
                    }
                }
            }
        }

        /// <summary>
        /// Starts the sinking for one player and plays the "crumble" cue. The id must be a key in
        /// collapseState, or the dictionary indexer throws KeyNotFoundException, as it does on any
        /// fixed platform.
        /// </summary>
        public void Collapse(PlayerIndex id)
        {
            collapseState[id].collapsing = true;
            AvatarDash.game.soundBank.PlayCue("crumble");
        }

        /// <summary>
        /// Draws the platform as seen by one player's camera. The shared effect's World is set
        /// before each mesh draw because all meshes share that effect.
        /// </summary>
        public void Draw(Camera camera, PlayerIndex id)
        {
            // Culling uses the shared box, not the player's sinking box.
            if (camera.Frustum.Contains(collision) == ContainmentType.Disjoint)
                return;
            AvatarDash.game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            // Planks draw one mesh, a wooden plank for theme 0 and a rope bridge otherwise. They
            // skip props and arches.
            if (collapsable)
            {
                effect.Parameters["Projection"].SetValue(camera.Projection);
                effect.Parameters["View"].SetValue(camera.View);
                effect.Parameters["EyePos"].SetValue(camera.Position);
                effect.Parameters["LightDir"].SetValue(new Vector3(0, 1, -1));
                if (AvatarDash.game.menus.selectedTheme == 0)
                {
                    effect.Parameters["WaterTint"].SetValue(1f);
                    effect.Parameters["FogTint"].SetValue(0f);
                }
                else
                {
                    effect.Parameters["WaterTint"].SetValue(0f);
                    effect.Parameters["FogTint"].SetValue(1f);
                }

                // Uses the player's own collapse matrix when present, otherwise the initial plank
                // matrix.
                bool shouldReset = false;
                if (collapseState.ContainsKey(id))
                {
                    shouldReset = true;
                    effect.Parameters["World"].SetValue(collapseState[id].collapseWorld);
                }

                if (!shouldReset)
                    effect.Parameters["World"].SetValue(woodPlatWorld);

                switch (AvatarDash.game.menus.selectedTheme)
                {
                    case 0:
                        AvatarDash.game.GraphicsDevice.Textures[0] = woodPlat.texture;
                        woodPlat.mesh.Draw();
                        break;
                    default:
                        AvatarDash.game.GraphicsDevice.Textures[0] = ropeBridge.texture;
                        ropeBridge.mesh.Draw();
                        break;
                }
            }
            else
            {
                // Only the beach meshes are reassigned here. The mountain meshes keep the effect
                // set at load time.
                leftEndBeach.mesh.MeshParts[0].Effect = effect;
                rightEndBeach.mesh.MeshParts[0].Effect = effect;
                middleBeach.mesh.MeshParts[0].Effect = effect;
                effect.Parameters["Projection"].SetValue(camera.Projection);
                effect.Parameters["View"].SetValue(camera.View);
                effect.Parameters["EyePos"].SetValue(camera.Position);
                effect.Parameters["LightDir"].SetValue(new Vector3(0, 1, -1));
                if (AvatarDash.game.menus.selectedTheme == 0)
                {
                    effect.Parameters["WaterTint"].SetValue(1f);
                    effect.Parameters["FogTint"].SetValue(0f);
                }
                else
                {
                    effect.Parameters["WaterTint"].SetValue(0f);
                    effect.Parameters["FogTint"].SetValue(1f);
                }
                // leftWorld goes on before the theme split, so both left-end meshes are drawn with
                // it.
                effect.Parameters["World"].SetValue(leftWorld);
                if (AvatarDash.game.menus.selectedTheme == 0)
                {
                    AvatarDash.game.GraphicsDevice.Textures[0] = leftEndBeach.texture;
                    leftEndBeach.mesh.Draw();

                    effect.Parameters["World"].SetValue(rightWorld);
                    AvatarDash.game.GraphicsDevice.Textures[0] = rightEndBeach.texture;
                    rightEndBeach.mesh.Draw();

                    effect.Parameters["World"].SetValue(midWorld);
                    AvatarDash.game.GraphicsDevice.Textures[0] = middleBeach.texture;
                    middleBeach.mesh.Draw();
                }
                else
                {
                    AvatarDash.game.GraphicsDevice.Textures[0] = leftEndMountain.texture;
                    leftEndMountain.mesh.Draw();

                    effect.Parameters["World"].SetValue(rightWorld);
                    AvatarDash.game.GraphicsDevice.Textures[0] = rightEndMountain.texture;
                    rightEndMountain.mesh.Draw();

                    effect.Parameters["World"].SetValue(midWorld);
                    AvatarDash.game.GraphicsDevice.Textures[0] = middleMountain.texture;
                    middleMountain.mesh.Draw();
                }

                // Beach props are drawn from decoModels and mountain props from mountainDecoModels
                // with the same indices.
                if (AvatarDash.game.menus.selectedTheme == 0)
                {
                    for (int i = 0; i < decoIdx.Count; i++)
                    {
                        // Props at index 1 and 3, loaded as "deco2" and "deco4", are lifted 0.5
                        // along their own Y axis before the world matrix, so the scale of 3
                        // applies to the lift as well. Index 4 is lifted 0.17.
                        if (decoIdx[i] == 1 || decoIdx[i] == 3)
                        {
                            effect.Parameters["World"].SetValue(Matrix.CreateTranslation(Vector3.UnitY * 0.5f) *
                                                                decoWorld[i]);
                        }
                        else if (decoIdx[i] == 4)
                        {
                            effect.Parameters["World"].SetValue(Matrix.CreateTranslation(Vector3.UnitY * 0.17f) *
                                                                decoWorld[i]);
                        }
                        else
                        {
                            effect.Parameters["World"].SetValue(decoWorld[i]);
                        }
                        AvatarDash.game.GraphicsDevice.Textures[0] = decoModels[decoIdx[i]].texture;
                        decoModels[decoIdx[i]].mesh.Draw();
                    }
                }
                else
                {
                    // Mountain props use their world matrices without any extra offset.
                    for (int i = 0; i < decoIdx.Count; i++)
                    {
                        effect.Parameters["World"].SetValue(decoWorld[i]);

                        AvatarDash.game.GraphicsDevice.Textures[0] = mountainDecoModels[decoIdx[i]].texture;
                        mountainDecoModels[decoIdx[i]].mesh.Draw();
                    }
                }

                // The arch matrix is drawn with the arch mesh for theme 0 and the snow arch mesh
                // otherwise.
                if (hasArch)
                {
                    effect.Parameters["World"].SetValue(archWorld);
                    switch (AvatarDash.game.menus.selectedTheme)
                    {
                        case 0:
                            AvatarDash.game.GraphicsDevice.Textures[0] = arch.texture;
                            arch.mesh.Draw();
                            break;
                        default:
                            AvatarDash.game.GraphicsDevice.Textures[0] = snowArch.texture;
                            snowArch.mesh.Draw();
                            break;
                    }
                }

            }
        }



    }
}
