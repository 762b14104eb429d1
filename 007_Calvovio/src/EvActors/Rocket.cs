/*
 * Rocket projectile: a hidden rocket model with 100 damage, a 5000 ms lifetime, its own impact
 * effect and sounds, and a smoke emitter placed 3 units along the model's local negative Z axis.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Calvovio.EvGraphics.EvParticles;
using Calvovio.EvGraphics;

namespace Calvovio.EvActors
{
    public class Rocket : EvProjectile
    {
        private EvParticlesSystem m_SystemSmoke;
        private EvParticlesEmitter m_Emitter;

        public Rocket(EvEngine an_engine, String a_side, ContentManager a_content)
            :base(an_engine,a_side,a_content)
        {
            this.Engine = an_engine;
            this.Model = an_engine.CreateModel("projectiles\\rocket01",a_content) ;
            this.Damages = 100;
            this.Lifetime = 5000;
            this.Model.Visible = false;

            m_SystemSmoke = an_engine.CreateParticleSystem("smoke01", a_content);
            m_Emitter = new EvParticlesEmitter(m_SystemSmoke);

            this.ImpactSound = "rocketHit01";
            System = an_engine.CreateParticleSystem("impact02", a_content);
            this.FireSound = "rocketLaunch01";
        }

        public override void Update(GameTime a_game_time)
        {
            // The base update runs first, so the smoke follows the position after this frame's
            // move.
            base.Update(a_game_time);

            var transform_matrix = Matrix.CreateTranslation(new Vector3(0, 0, -3)) * this.Model.World;
            m_Emitter.Update(a_game_time, transform_matrix.Translation);
        }

        public override void Fire(Vector3 a_position, Vector3 a_velocity, Matrix an_orientation)
        {
            // The smoke start point uses Model.World as it is before base.Fire applies the new
            // orientation and position.
            var transform_matrix = Matrix.CreateTranslation(new Vector3(0,0,-3)) * this.Model.World;
            m_Emitter.Start(transform_matrix.Translation, new GameTime());

            base.Fire(a_position, a_velocity, an_orientation);

        }
    }
}
