/*
 * EvBowlingRoom builds one static collision body for a bowling room by copying the collision
 * meshes of five loaded assets into its own skin and then freezing itself. Each asset is loaded as
 * a temporary engine entity, its polyhedron vertices are moved by that entity's position, and the
 * entity is handed back to the engine. The static test methods each start a small interactive
 * scene through EvTestGame.Start, which takes a title and four delegates: create the engine, set
 * up the scene, handle input each update, and draw each frame. Every setup delegate reads the
 * engine variable that the first delegate assigns, so the engine delegate has to run before the
 * setup delegate.
 */
namespace AvatarBowling.Game
{
    /// <summary>
    /// A RigidBody with which objects can collide, but it cannot move.
    /// </summary>
    public class EvBowlingRoom : Henge3D.Physics.RigidBody
    {
        /// <summary>
        /// Default value for the roughness of the middle of the track.
        /// </summary>
        public const float DEFAULT_ROUGHNESS = 0.25f;

        /// <summary>
        /// Default value for the elasticity of the track.
        /// </summary>
        public const float DEFAULT_ELASTICITY = 0.5f;

        /// <summary>
        /// Default value for the roughness of the track at the end.
        /// </summary>
        public const float END_OF_TRACK_ROUGHNESS = 0.25f;

        /// <summary>
        /// Default value for the elasticity of the track at the end.
        /// </summary>
        public const float END_OF_TRACK_ELASTICITY = 0f;

        /// <summary>
        /// Distance from the end of the track where the roughness of the track reaches it's max value.
        /// </summary>
        public const float DISTANCE_BEFORE_FULL_ROUGH = 3f;


        /// <summary>
        /// Initialize the bowling room to play the game.
        /// </summary>
        /// <param name="a_engine">The engine to use</param>
        /// <param name="a_content">the content's managers.</param>
        public EvBowlingRoom(Calvovio.EvEngine a_engine, Microsoft.Xna.Framework.Content.ContentManager a_content)
        {
            // Holds each temporary entity in turn while its geometry is copied, then holds the
            // wrapper returned for the room itself.
            Calvovio.EvGameEntity.EvHPhysicEntity physic_thing;

            // Add bowling lane
            physic_thing = a_engine.CreatePhysicThing("col_test_piste", a_engine.Game.Content, false);
            // Each part of the loaded skin is treated as a polyhedron, and its vertices are copied
            // into world space so the merged body can sit at the origin.
            foreach (Henge3D.Part part in physic_thing.PhysicThing.Skin.Parts)
            {
                Henge3D.PolyhedronPart polyhedron = part as Henge3D.PolyhedronPart;
                // The destination array must match the source length, because the array overload
                // of Vector3.Transform writes one output vertex for each input vertex.
                Microsoft.Xna.Framework.Vector3[] bodies = new Microsoft.Xna.Framework.Vector3[polyhedron.Bodies.Length];
                // Only the entity's position is baked into the vertices, through a pure
                // translation matrix.
                Microsoft.Xna.Framework.Matrix translation = Microsoft.Xna.Framework.Matrix.CreateTranslation(physic_thing.Position);
                // Writes the translated vertices into the bodies array and leaves the loaded
                // part's own vertex array as it was.
                Microsoft.Xna.Framework.Vector3.Transform(polyhedron.Bodies, ref translation, bodies);
                // The translated vertices are paired with the original face list, compiled into a
                // polyhedron, and added to this body's skin as a composition part.
                Skin.Add(new Henge3D.CompiledPolyhedron(bodies, polyhedron.Faces).ToCompositionPart());
            }
            // The temporary entity goes back to the engine once its geometry has been copied into
            // this body's skin.
            a_engine.RemovePhysicThing(physic_thing);

            // bottom room
            physic_thing = a_engine.CreatePhysicThing("col_test_dessous", a_engine.Game.Content, false);
            foreach (Henge3D.Part part in physic_thing.PhysicThing.Skin.Parts)
            {
                Henge3D.PolyhedronPart polyhedron = part as Henge3D.PolyhedronPart;
                Microsoft.Xna.Framework.Vector3[] bodies = new Microsoft.Xna.Framework.Vector3[polyhedron.Bodies.Length];
                Microsoft.Xna.Framework.Matrix translation = Microsoft.Xna.Framework.Matrix.CreateTranslation(physic_thing.Position);
                Microsoft.Xna.Framework.Vector3.Transform(polyhedron.Bodies, ref translation, bodies);
                Skin.Add(new Henge3D.CompiledPolyhedron(bodies, polyhedron.Faces).ToCompositionPart());
            }
            a_engine.RemovePhysicThing(physic_thing);

            // Right room
            physic_thing = a_engine.CreatePhysicThing("col_test_droite", a_engine.Game.Content, false);
            foreach (Henge3D.Part part in physic_thing.PhysicThing.Skin.Parts)
            {
                Henge3D.PolyhedronPart polyhedron = part as Henge3D.PolyhedronPart;
                Microsoft.Xna.Framework.Vector3[] bodies = new Microsoft.Xna.Framework.Vector3[polyhedron.Bodies.Length];
                Microsoft.Xna.Framework.Matrix translation = Microsoft.Xna.Framework.Matrix.CreateTranslation(physic_thing.Position);
                Microsoft.Xna.Framework.Vector3.Transform(polyhedron.Bodies, ref translation, bodies);
                Skin.Add(new Henge3D.CompiledPolyhedron(bodies, polyhedron.Faces).ToCompositionPart());
            }
            a_engine.RemovePhysicThing(physic_thing);

            // Background room
            physic_thing = a_engine.CreatePhysicThing("col_test_fond", a_engine.Game.Content, false);
            foreach (Henge3D.Part part in physic_thing.PhysicThing.Skin.Parts)
            {
                Henge3D.PolyhedronPart polyhedron = part as Henge3D.PolyhedronPart;
                Microsoft.Xna.Framework.Vector3[] bodies = new Microsoft.Xna.Framework.Vector3[polyhedron.Bodies.Length];
                Microsoft.Xna.Framework.Matrix translation = Microsoft.Xna.Framework.Matrix.CreateTranslation(physic_thing.Position);
                Microsoft.Xna.Framework.Vector3.Transform(polyhedron.Bodies, ref translation, bodies);
                Skin.Add(new Henge3D.CompiledPolyhedron(bodies, polyhedron.Faces).ToCompositionPart());
            }
            a_engine.RemovePhysicThing(physic_thing);

            // Left room
            physic_thing = a_engine.CreatePhysicThing("col_test_gauche", a_engine.Game.Content, false);
            foreach (Henge3D.Part part in physic_thing.PhysicThing.Skin.Parts)
            {
                Henge3D.PolyhedronPart polyhedron = part as Henge3D.PolyhedronPart;
                Microsoft.Xna.Framework.Vector3[] bodies = new Microsoft.Xna.Framework.Vector3[polyhedron.Bodies.Length];
                Microsoft.Xna.Framework.Matrix translation = Microsoft.Xna.Framework.Matrix.CreateTranslation(physic_thing.Position);
                Microsoft.Xna.Framework.Vector3.Transform(polyhedron.Bodies, ref translation, bodies);
                Skin.Add(new Henge3D.CompiledPolyhedron(bodies, polyhedron.Faces).ToCompositionPart());
            }
            a_engine.RemovePhysicThing(physic_thing);

            // Set after all parts are added, with elasticity passed first and roughness second
            // (0.5 and 0.25 here).
            Skin.DefaultMaterial = new Henge3D.Physics.Material(DEFAULT_ELASTICITY, DEFAULT_ROUGHNESS);

            // Registers this body with the engine only after its skin is complete.
            physic_thing = a_engine.CreatePhysicThing(this);
            // The vertices already hold world positions, so placing the body at the origin keeps
            // every part where its asset had it.
            SetWorld(Microsoft.Xna.Framework.Vector3.Zero);
            // Freezing makes the body one that objects collide with but that does not move, as the
            // class summary describes.
            Freeze();
        }

        /// <summary>
        /// Call this method to test the class EvBowlingRoom
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public static void TestPhysicBolwingRoom()
        {
            // These locals start as null and are captured by the delegates below; they get their
            // values only when Start runs those delegates.
            EvBowlingRoom room = null;
            Calvovio.EvEngine engine = null;

            // The static title is set before Start, which also receives it as its first argument.
            Calvovio.EvEngine.GameTitle = "Test bowling room";

            Calvovio.EvGameEntity.EvHPhysicEntity physic_thing = null;
            // Spacing between neighbouring pin positions; along x, pins in a row are two intervals
            // apart.
            float pin_interval = 0.15f;
            // An impulse of 10.07 along negative z sends the ball from z = 4 toward the pins near
            // z = -13.
            Microsoft.Xna.Framework.Vector3 impulse = Microsoft.Xna.Framework.Vector3.UnitZ * -10.07f;
            Microsoft.Xna.Framework.Vector3 offset = Microsoft.Xna.Framework.Vector3.Zero;

            // The arguments are the title, engine creation, scene setup (building the room),
            // per-update input handling, and per-frame drawing.
            Calvovio.EvUnitTest.EvTestGame.Start(Calvovio.EvEngine.GameTitle
                , () => { engine = new Calvovio.EvEngine(Calvovio.EvUnitTest.EvTestGame.s_test_game); }
                , () => { room = new EvBowlingRoom(engine, engine.Game.Content); }
                , delegate(Microsoft.Xna.Framework.GameTime a_game_time)
                {// Input
                    if (Calvovio.EvInput.EvGamePadsManager.GetGamePad(Calvovio.EvEngine.DefaultPlayerIndex).AJustPressed)
                    {// Draw the quilles
                        // Rows i = 1 to 4 hold i pins each, which makes 1 + 2 + 3 + 4 = 10 pins in
                        // a triangle.
                        for (int i = 1; i < 5; ++i)
                        {
                            for (int j = 0; j < i; ++j)
                            {
                                // Every press of A adds a full new set of pins; earlier sets stay,
                                // and physic_thing keeps only the last pin made.
                                physic_thing = engine.CreatePhysicThing("quille", engine.Game.Content, false);
                                // Row i steps back by (i - 1) intervals in z and is centred on x =
                                // -1.07. For example, i = 3 gives base x = -0.30 + j * 0.30 for j
                                // = 0..2, so x is -1.37, -1.07 and -0.77, all at z = -13.30.
                                physic_thing.Position = new Microsoft.Xna.Framework.Vector3(((i - 1) * -pin_interval + j * pin_interval * 2f), 0f, (i - 1) * -pin_interval) + new Microsoft.Xna.Framework.Vector3(-1.07f, 0.1f, -13f);
                            }
                        }
                    }
                    if (Calvovio.EvInput.EvGamePadsManager.GetGamePad(Calvovio.EvEngine.DefaultPlayerIndex).BJustPressed)
                    {// Draw the boule
                        // The ball is created at (-1, 1, 4), one unit above the origin and behind
                        // the pins along z.
                        physic_thing = engine.CreatePhysicThing("boule_01", engine.Game.Content, false);
                        physic_thing.Position = new Microsoft.Xna.Framework.Vector3(-1f, 1f, 4f);
                        // Offset is a captured variable passed by reference, so it is reset before
                        // each call.
                        offset = Microsoft.Xna.Framework.Vector3.Zero;
                        physic_thing.PhysicThing.ApplyImpulse(ref impulse, ref offset);
                    }
                    if (Calvovio.EvInput.EvGamePadsManager.GetGamePad(Calvovio.EvEngine.DefaultPlayerIndex).YJustPressed)
                    {
                        // Y empties the engine's physic-thing manager and then builds a fresh
                        // room, so the scene starts over with only a new room in it.
                        engine.PhysicThingManager.Clear();
                        room = new EvBowlingRoom(engine, engine.Game.Content);
                    }
                    // Back ends the test game.
                    if (Calvovio.EvInput.EvGamePadsManager.GetGamePad(Calvovio.EvEngine.DefaultPlayerIndex).BackJustPressed)
                    { engine.Game.Exit(); }
                }
                , delegate(Microsoft.Xna.Framework.GameTime a_game_time)
                {// rendering stuff
                    // The draw delegate only clears the screen.
                    engine.ClearScreen(Microsoft.Xna.Framework.Color.CornflowerBlue);
                }
            );
        }

        /// <summary>
        /// Call this method to test the class EvBowlingPin
        /// </summary>
        public static void TestPhysicBowlingPin()
        {
            Calvovio.EvEngine engine = null;

            // Pin test: the room is replaced by a flat ground plane, and the setup delegate builds
            // that plane.
            Calvovio.EvEngine.GameTitle = "Test bowling pin";

            Calvovio.EvGameEntity.EvHPhysicEntity bowling_pin = null;
            float pin_interval = 0.15f;
            // A tenth of the impulse used in the room test, 1.07 along negative z.
            Microsoft.Xna.Framework.Vector3 impulse = Microsoft.Xna.Framework.Vector3.UnitZ * -1.07f;
            Microsoft.Xna.Framework.Vector3 offset = Microsoft.Xna.Framework.Vector3.Zero;

            Calvovio.EvUnitTest.EvTestGame.Start(Calvovio.EvEngine.GameTitle
                , () => { engine = new Calvovio.EvEngine(Calvovio.EvUnitTest.EvTestGame.s_test_game); }
                , delegate()
                {
                    // The ground is a bare rigid body whose skin is a plane through the origin
                    // with normal +Y.
                    Henge3D.Physics.RigidBody ground = new Henge3D.Physics.RigidBody();
                    ground.Skin.Add(new Henge3D.PlanePart(new Microsoft.Xna.Framework.Vector3(0f, 0f, 0f), Microsoft.Xna.Framework.Vector3.UnitY));
                    // Elasticity 1 and roughness 0.5, in the same argument order as the room's
                    // material.
                    ground.Skin.DefaultMaterial = new Henge3D.Physics.Material(1f, 0.5f);
                    ground.SetWorld(1f, Microsoft.Xna.Framework.Vector3.Zero, Microsoft.Xna.Framework.Quaternion.Identity);
                    // The ground is a plain RigidBody and not a loaded entity, so it goes straight
                    // into the physic-thing manager.
                    engine.PhysicThingManager.Add(ground);
                }
                , delegate(Microsoft.Xna.Framework.GameTime a_game_time)
                {// Input
                    // A places the same ten-pin triangle as in the room test, with the same
                    // coordinates.
                    if (Calvovio.EvInput.EvGamePadsManager.GetGamePad(Calvovio.EvEngine.DefaultPlayerIndex).AJustPressed)
                    {// Draw the quilles
                        for (int i = 1; i < 5; ++i)
                        {
                            for (int j = 0; j < i; ++j)
                            {
                                // Each pin is a new entity from the pin asset; bowling_pin ends up
                                // referring to the last one created.
                                bowling_pin = engine.CreatePhysicThing("quille", engine.Game.Content, false);
                                bowling_pin.Position = new Microsoft.Xna.Framework.Vector3(((i - 1) * -pin_interval + j * pin_interval * 2f), 0f, (i - 1) * -pin_interval) + new Microsoft.Xna.Framework.Vector3(-1.07f, 0.1f, -13f);
                            }
                        }
                    }
                    if (Calvovio.EvInput.EvGamePadsManager.GetGamePad(Calvovio.EvEngine.DefaultPlayerIndex).BJustPressed)
                    {// Draw the boule
                        // Each press of B creates a separate ball that is local to this handler.
                        Calvovio.EvGameEntity.EvHPhysicEntity bowling_ball = engine.CreatePhysicThing("boule_01", engine.Game.Content, false);
                        bowling_ball.Position = new Microsoft.Xna.Framework.Vector3(-1f, 1f, 4f);
                        offset = Microsoft.Xna.Framework.Vector3.Zero;
                        // Pushes the new ball along negative z with the 1.07 impulse and a zero
                        // offset.
                        bowling_ball.PhysicThing.ApplyImpulse(ref impulse, ref offset);
                    }

                    // Back ends the test game.
                    if (Calvovio.EvInput.EvGamePadsManager.GetGamePad(Calvovio.EvEngine.DefaultPlayerIndex).BackJustPressed)
                    { engine.Game.Exit(); }
                }
                , delegate(Microsoft.Xna.Framework.GameTime a_game_time)
                {// rendering stuff
                    // Only clears the screen.
                    engine.ClearScreen(Microsoft.Xna.Framework.Color.CornflowerBlue);
                }
            );
        }

        /// <summary>
        /// Call this method to test the class EvBowlingBall, placing the ball on a plane
        /// </summary>
        public static void TestPhysicBowlingBallOnPlane()
        {
            Calvovio.EvEngine engine = null;

            // Ball-on-plane test: the same plane ground as the pin test, with no pins, and a 10.07
            // impulse on each ball.
            Calvovio.EvEngine.GameTitle = "Test bowling ball on plane";

            Microsoft.Xna.Framework.Vector3 impulse = Microsoft.Xna.Framework.Vector3.UnitZ * -10.07f;
            Microsoft.Xna.Framework.Vector3 offset = Microsoft.Xna.Framework.Vector3.Zero;

            Calvovio.EvUnitTest.EvTestGame.Start(Calvovio.EvEngine.GameTitle
                , () => { engine = new Calvovio.EvEngine(Calvovio.EvUnitTest.EvTestGame.s_test_game); }
                , delegate()
                {
                    // The ground is built the same way as in the pin test: a +Y plane through the
                    // origin with elasticity 1 and roughness 0.5.
                    Henge3D.Physics.RigidBody ground = new Henge3D.Physics.RigidBody();
                    ground.Skin.Add(new Henge3D.PlanePart(new Microsoft.Xna.Framework.Vector3(0f, 0f, 0f), Microsoft.Xna.Framework.Vector3.UnitY));
                    ground.Skin.DefaultMaterial = new Henge3D.Physics.Material(1f, 0.5f);
                    ground.SetWorld(1f, Microsoft.Xna.Framework.Vector3.Zero, Microsoft.Xna.Framework.Quaternion.Identity);
                    engine.PhysicThingManager.Add(ground);
                }
                , delegate(Microsoft.Xna.Framework.GameTime a_game_time)
                {// Input
                    // Only the ball can be spawned here; there is no handler for A or Y.
                    if (Calvovio.EvInput.EvGamePadsManager.GetGamePad(Calvovio.EvEngine.DefaultPlayerIndex).BJustPressed)
                    {// Draw the boule
                        Calvovio.EvGameEntity.EvHPhysicEntity bowling_ball = engine.CreatePhysicThing("boule_01", engine.Game.Content, false);
                        bowling_ball.Position = new Microsoft.Xna.Framework.Vector3(-1f, 1f, 4f);
                        offset = new Microsoft.Xna.Framework.Vector3(-1f, 1f, 4f);
                        offset = Microsoft.Xna.Framework.Vector3.Zero;
                        // The impulse is applied with the offset that was just set to zero.
                        bowling_ball.PhysicThing.ApplyImpulse(ref impulse, ref offset);
                    }

                    // Back ends the test game.
                    if (Calvovio.EvInput.EvGamePadsManager.GetGamePad(Calvovio.EvEngine.DefaultPlayerIndex).BackJustPressed)
                    { engine.Game.Exit(); }
                }
                , delegate(Microsoft.Xna.Framework.GameTime a_game_time)
                {// rendering stuff
                    // Only clears the screen.
                    engine.ClearScreen(Microsoft.Xna.Framework.Color.CornflowerBlue);
                }
            );
        }

        /// <summary>
        /// Call this method to test the class EvBowlingBall, placing the ball on a polyhedron
        /// </summary>
        public static void TestPhysicBowlingBallOnPolyhedron()
        {
            Calvovio.EvEngine engine = null;

            // Ball-on-polyhedron test: the ground is one of the room's collision assets, loaded on
            // its own.
            Calvovio.EvEngine.GameTitle = "Test bowling ball on polyhedron";

            Microsoft.Xna.Framework.Vector3 impulse = Microsoft.Xna.Framework.Vector3.UnitZ * -10.07f;
            Microsoft.Xna.Framework.Vector3 offset = Microsoft.Xna.Framework.Vector3.Zero;

            Calvovio.EvUnitTest.EvTestGame.Start(Calvovio.EvEngine.GameTitle
                , () => { engine = new Calvovio.EvEngine(Calvovio.EvUnitTest.EvTestGame.s_test_game); }
                , delegate()
                {
                    // Loads the lower-room collision asset as a normal entity, with its own
                    // position and without merging it into a room body.
                    Calvovio.EvGameEntity.EvHPhysicEntity ground = engine.CreatePhysicThing("col_test_dessous", engine.Game.Content, false);
                    // Freezing the loaded ground keeps it from moving when balls land on it.
                    ground.PhysicThing.Freeze();
                }
                , delegate(Microsoft.Xna.Framework.GameTime a_game_time)
                {// Input

                    // Spawns a ball at (-1, 1, 4) and pushes it along negative z with an impulse
                    // of 10.07.
                    if (Calvovio.EvInput.EvGamePadsManager.GetGamePad(Calvovio.EvEngine.DefaultPlayerIndex).BJustPressed)
                    {// Draw the boule
                        Calvovio.EvGameEntity.EvHPhysicEntity bowling_ball = engine.CreatePhysicThing("boule_01", engine.Game.Content, false);
                        bowling_ball.Position = new Microsoft.Xna.Framework.Vector3(-1f, 1f, 4f);
                        offset = new Microsoft.Xna.Framework.Vector3(-1f, 1f, 4f);
                        offset = Microsoft.Xna.Framework.Vector3.Zero;
                        bowling_ball.PhysicThing.ApplyImpulse(ref impulse, ref offset);
                    }

                    // Back ends the test game.
                    if (Calvovio.EvInput.EvGamePadsManager.GetGamePad(Calvovio.EvEngine.DefaultPlayerIndex).BackJustPressed)
                    { engine.Game.Exit(); }
                }
                , delegate(Microsoft.Xna.Framework.GameTime a_game_time)
                {// rendering stuff
                    // Only clears the screen.
                    engine.ClearScreen(Microsoft.Xna.Framework.Color.CornflowerBlue);
                }
            );
        }

        /// <summary>
        /// Call this method to test the class EvBowlingBall in the bowling room, and other stuffs
        /// </summary>
        public static void TestPhysicBolwingBallInBowlingRoom()
        {
            // Ball-in-room test: builds the full merged room during setup, then lets B spawn balls
            // into it.
            EvBowlingRoom room = null;

            Calvovio.EvEngine engine = null;

            Calvovio.EvEngine.GameTitle = "Test bowling ball in bowling room";

            Calvovio.EvGameEntity.EvHPhysicEntity physic_thing = null;
            // A gentler push than in the room test, 1.07 along negative z.
            Microsoft.Xna.Framework.Vector3 impulse = Microsoft.Xna.Framework.Vector3.UnitZ * -1.07f;
            Microsoft.Xna.Framework.Vector3 offset = Microsoft.Xna.Framework.Vector3.Zero;

            Calvovio.EvUnitTest.EvTestGame.Start(Calvovio.EvEngine.GameTitle
                , () => { engine = new Calvovio.EvEngine(Calvovio.EvUnitTest.EvTestGame.s_test_game); }
                , () => { room = new EvBowlingRoom(engine, engine.Game.Content); }
                , delegate(Microsoft.Xna.Framework.GameTime a_game_time)
                {// Input
                    // Each press of B adds a new ball; physic_thing refers only to the latest one.
                    if (Calvovio.EvInput.EvGamePadsManager.GetGamePad(Calvovio.EvEngine.DefaultPlayerIndex).BJustPressed)
                    {// Draw the boule
                        physic_thing = engine.CreatePhysicThing("boule_01", engine.Game.Content, false);
                        physic_thing.Position = new Microsoft.Xna.Framework.Vector3(-1f, 1f, 4f);
                        offset = Microsoft.Xna.Framework.Vector3.Zero;
                        // Offset is reset to zero just before it is passed by reference.
                        physic_thing.PhysicThing.ApplyImpulse(ref impulse, ref offset);
                    }
                    // Back ends the test game.
                    if (Calvovio.EvInput.EvGamePadsManager.GetGamePad(Calvovio.EvEngine.DefaultPlayerIndex).BackJustPressed)
                    { engine.Game.Exit(); }
                }
                , delegate(Microsoft.Xna.Framework.GameTime a_game_time)
                {// rendering stuff
                    // Only clears the screen.
                    engine.ClearScreen(Microsoft.Xna.Framework.Color.CornflowerBlue);
                }
            );
        }
    }
}
