/*
 * Builds a bowling pin collision body and provides two debug scenes that drop racks of pins. The
 * pin is made of three primitives in its own local frame: a capsule along local Z, a cube of
 * top-radius size, and a sphere at the base. The test methods are compiled only in DEBUG builds.
 * Each one passes EvTestGame.Start four delegates, which construct the engine, create the ground,
 * handle gamepad input and clear the screen. Pressing A spawns another rack of pins, and pressing
 * B locks the camera.
 */
using JigLibX.Geometry;
using JigLibX.Physics;
using Microsoft.Xna.Framework;
using JigLibX.Math;
using JigLibX.Collision;
using Calvovio.EvCameras;
using Calvovio.EvGameEntity;
using Calvovio.EvGraphics;
using Microsoft.Xna.Framework.Content;
using Calvovio.EvUnitTest;
using Microsoft.Xna.Framework.Input;
using Calvovio.EvInput;
using Microsoft.Xna.Framework.Graphics;
using Calvovio.EvDebug;
using System.Diagnostics;

namespace Calvovio.EvPhysics.EvJPhysics
{
    public class EvJBowlingPin : EvJPhysicObject
    {
        const float DEFAULT_BOWLING_PIN_MASS = 0.5f;

        public EvJBowlingPin(float a_base_radius,
                        float a_top_radius,
                        float a_length,
                        Matrix a_orientation,
                        Vector3 a_position)
            : base()
        {
            // The body and skin are built here by hand instead of through InitializeBody, so
            // EnableBody is called at the end, after all primitives and the mass are in place.
            m_body = new Body();
            m_collision_skin = new CollisionSkin(m_body);

            Primitive cap_primitive = new Capsule(Vector3.Zero, Matrix.Identity,
                                    a_top_radius, a_length);
            // The corner at minus the radius on every axis centres this cube, with side twice the
            // top radius, on the skin origin.
            Primitive box = new Box(new Vector3(-a_top_radius, -a_top_radius, -a_top_radius), 
                                    Matrix.Identity, Vector3.One * a_top_radius * 2);

            // The sphere is centred one base radius along local Z, so its lowest point lies on the
            // local Z = 0 plane where the capsule starts.
            Primitive sphere_primitive = new Sphere(
                                            new Vector3(0.0f, 0.0f, a_base_radius),
                                                        a_base_radius);

           
            m_collision_skin.AddPrimitive(cap_primitive, (int)(MaterialTable.MaterialID.NotBouncyNormal));
            m_collision_skin.AddPrimitive(box, (int)(MaterialTable.MaterialID.NotBouncyNormal));
            m_collision_skin.AddPrimitive(sphere_primitive, (int)(MaterialTable.MaterialID.NotBouncyNormal));
            m_body.CollisionSkin = m_collision_skin;

            // The centre of mass returned by SetMass is not used here, so the skin is not
            // re-centred on it.
            SetMass(DEFAULT_BOWLING_PIN_MASS);

            m_body.MoveTo(a_position, a_orientation);
            // This shift along local Z comes after the mass properties were computed, so it moves
            // the collision shape relative to the body.
            m_collision_skin.ApplyLocalTransform(
                new Transform(new Vector3(0,0,-0.15f), Matrix.Identity));
            m_body.EnableBody();
        }

        [Conditional("DEBUG")]
        public static void TestPin()
        {
            EvEngine engine = null;

            EvEngine.GameTitle = "Bowling Pin Test";
            EvTestGame.Start(
                "Bowling Pin Test",
                () =>
                {
                    engine = new EvEngine(EvTestGame.s_test_game);
                },
                () =>
                {
                    // The empty model name gives a floor with no model, made from the infinite y =
                    // 0 plane.
                    engine.CreatePhysicEntity(
                        "",
                        engine.Game.Content,
                        false,
                        new EvJPlaneObject()

                        );
                },
                (GameTime a_game_time) =>
                {
                    if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).AJustPressed)
                    {
                        // The inner loop starts at x and ends before 4, giving 4, 3, 2, 1 and 0
                        // pins per row, so 10 pins per press arranged in a triangle. Repeated
                        // presses add another full rack each time.
                        for (int x = 0; x < 5; ++x)
                        {
                            for (int z = x; z < 4; ++z)
                            {
                                EvJPhysicEntity e = engine.CreatePhysicEntity(
                                "quille",
                                engine.Game.Content,
                                false,
                                new EvJBowlingPin(
                                0.06595f, 
                                0.035f, 
                                0.3f, 
                                Matrix.CreateRotationX(-MathHelper.PiOver2) *
                                Matrix.CreateRotationY(z * x),
                                new Vector3(x/5.0f, 0, z/5.0f)));
                                // Each pin gets its own deactivation time.
                                e.SetDeactivationTime(5.0f);
                            }
                        }
                    }
                    if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).BJustPressed)
                    {

                        EvCameraData camera_data = new EvCameraData(
                            Vector3.Zero, // offset
                            new Vector3(0, 2.0f, 0), // look at
                            0, // yaw
                            0, // pitch
                            10, // distance
                            true // automatic
                            );

                        engine.GetCameraManager(0).SetNextCameraState(
                            EvCameraManager.CameraType.LOCK_CAMERA,
                            a_game_time,
                            camera_data);
                    }
                },
                (GameTime a_game_time) =>
                {
                    
                    engine.ClearScreen(Color.Black);
                }
                );
        }

        [Conditional("DEBUG")]
        public static void TestPinWithCollisionMesh()
        {
            // Pins spawn at this height above the mesh, so they drop onto it.
            float pin_Y_pos = 0.35f;
            EvEngine engine = null;

            EvEngine.GameTitle = "Bowling Pin VS Collision Mesh Test";

            Model collision_mesh = null;
            EvJPhysicEntity physic = null;

            EvTestGame.Start(
                "Bowling Pin VS Collision Mesh Test",
                () =>
                {
                    engine = new EvEngine(EvTestGame.s_test_game);
                },
                () =>
                {
                    EvDebugOptions.SetOption("Camera.Debug", true);

                    // The loaded model is used only as collision geometry. The entity itself is
                    // created with an empty model name.
                    collision_mesh = engine.Game.Content.Load<Model>(@"Content/Models/piste_col");

                    engine.CreatePhysicEntity(
                        "",
                        engine.Game.Content,
                        false,
                        new EvJTriangleMeshObject(collision_mesh, Matrix.Identity, Vector3.Zero));
                },
                (GameTime a_game_time) =>
                {
                    if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).AJustPressed)
                    {
                        for (int x = 0; x < 5; ++x)
                        {
                            for (int z = x; z < 4; ++z)
                            {
                                physic = engine.CreatePhysicEntity(
                                "quille",
                                engine.Game.Content,
                                false,
                                new EvJBowlingPin(
                                0.06595f, 
                                0.035f, 
                                0.3f, 
                                Matrix.CreateRotationX(-MathHelper.PiOver2) *
                                Matrix.CreateRotationY(z * x),
                           new Vector3(x / 5.0f + 1, pin_Y_pos, z / 5.0f)));
                                physic.SetDeactivationTime(5.0f);
                            }
                        }
                    }
                    if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).BJustPressed)
                    {

                        EvCameraData camera_data = new EvCameraData(
                            Vector3.Zero, // offset
                            physic != null ? physic.Position : Vector3.Zero, // look at
                            0, // yaw
                            MathHelper.PiOver2, // pitch
                            10, // distance
                            true // automatic
                            );

                        engine.GetCameraManager(0).SetNextCameraState(
                            EvCameraManager.CameraType.LOCK_CAMERA,
                            a_game_time,
                            camera_data);
                    }
                },
                (GameTime a_game_time) =>
                {
                    
                    engine.ClearScreen(Color.Black);
                }
                );
        }
    }
}
