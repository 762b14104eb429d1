/*
 * Wraps an XNA Model as a Henge3D rigid body and, in DEBUG builds, provides a manual test scene
 * for the physics. The body's shape comes from the RigidBodyModel stored in model.Tag, and the
 * model's absolute bone transforms are cached once at construction. TestPhysic starts a test game
 * that builds an engine and freezes five scene pieces. It then spawns pins or an impulsed ball
 * when gamepad buttons are pressed.
 */
using Microsoft.Xna.Framework;

using Henge3D;

using Henge3D.Physics;

using Henge3D.Pipeline;

using Microsoft.Xna.Framework.Graphics;

using Calvovio.EvGameEntity;

using Microsoft.Xna.Framework.Content;

using Calvovio.EvUnitTest;

using Calvovio.EvInput;

namespace Calvovio.EvPhysics.EvHPhysics
{
    public class SolidThing : RigidBody
    {
        private Model _model;
        private Matrix[] _meshTransforms;

        /// <summary>
        /// Chains to the three-argument constructor with isColorRandom set to true.
        /// </summary>
        public SolidThing(Game game, Model model) : this(game, model, true)
        {
        }

        /// <summary>
        /// model.Tag must hold a RigidBodyModel; a Tag of another type makes the cast throw
        /// InvalidCastException before the body is built.
        /// </summary>
        public SolidThing(Game game, Model model, bool isColorRandom) : base((RigidBodyModel)model.Tag)
        {
            _model = model;
            _meshTransforms = new Matrix[_model.Bones.Count];
            // Holds one matrix per bone, copied once, so later changes to the model's bones are
            // not reflected here.
            _model.CopyAbsoluteBoneTransformsTo(_meshTransforms);
        }

        /// <summary>
        /// Conditional("DEBUG") removes calls to TestPhysic from any build where DEBUG is not
        /// defined.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public static void TestPhysic()
        {
            // These locals are captured by the anonymous delegates, so the engine created in the
            // first delegate is visible to the later ones.
            EvEngine a_calvovio_engine = null;
            EvEngine.GameTitle = "Test physic";
            EvHPhysicEntity t_physic_thing = null;
            Vector3 t_impulse = Vector3.UnitZ * -0.5f;
            Vector3 t_offset = Vector3.Zero;

            EvTestGame.Start("Test physic",
                new EvTestGame.EvInitDelegate(delegate()
                {
                    a_calvovio_engine = new EvEngine(EvTestGame.s_test_game);
                }),
                new EvTestGame.EvInitDelegate(delegate()
                {
                    // The five collision pieces are created and frozen; t_physic_thing only ever
                    // holds the most recent one.
                    t_physic_thing = a_calvovio_engine.CreatePhysicThing("col_test_piste", a_calvovio_engine.Game.Content, false);
                    t_physic_thing.PhysicThing.Freeze();
                    t_physic_thing = a_calvovio_engine.CreatePhysicThing("col_test_dessous", a_calvovio_engine.Game.Content, false);
                    t_physic_thing.PhysicThing.Freeze();
                    t_physic_thing = a_calvovio_engine.CreatePhysicThing("col_test_droite", a_calvovio_engine.Game.Content, false);
                    t_physic_thing.PhysicThing.Freeze();
                    t_physic_thing = a_calvovio_engine.CreatePhysicThing("col_test_gauche", a_calvovio_engine.Game.Content, false);
                    t_physic_thing.PhysicThing.Freeze();
                    t_physic_thing = a_calvovio_engine.CreatePhysicThing("col_test_fond", a_calvovio_engine.Game.Content, false);
                    t_physic_thing.PhysicThing.Freeze();
                }),
                new EvTestGame.EvUpdateDrawDelegate(delegate(GameTime a_game_time)
                {
                    if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).AJustPressed)
                    {
                        // i runs 0..4 and j runs from i to 3, giving 4+3+2+1+0 = 10 pins per
                        // press. For example, i=1, j=2 places a pin at (-0.8, 1, 0.4).
                        for (int i = 0; i < 5; i++)
                        {
                            for (int j = i; j < 4; j++)
                            {
                                t_physic_thing = a_calvovio_engine.CreatePhysicThing("quille", a_calvovio_engine.Game.Content, false);
                                t_physic_thing.Position = new Vector3(i / 5f - 1f, 1f, j / 5f);
                            }
                        }
                    }
                    if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).BJustPressed)
                    {
                        t_physic_thing = a_calvovio_engine.CreatePhysicThing("boule_01", a_calvovio_engine.Game.Content, false);
                        t_physic_thing.Position = new Vector3(-1f, 2f, 4f);
                        // Pushes the new ball with an impulse of -0.5 along Z, applied with a zero
                        // offset.
                        t_physic_thing.PhysicThing.ApplyImpulse(ref t_impulse, ref t_offset);
                    }
                    if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).BackJustPressed)
                    {
                        // Back ends the test by exiting the game.
                        a_calvovio_engine.Game.Exit();
                    }
                }),
                new EvTestGame.EvUpdateDrawDelegate(delegate(GameTime a_game_time)
                {
                    // The draw delegate only clears the screen to CornflowerBlue.
                    a_calvovio_engine.ClearScreen(Color.CornflowerBlue);
                }));
        }
    }
}
