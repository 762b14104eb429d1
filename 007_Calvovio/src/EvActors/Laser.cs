/*
 * Defines laser projectiles on top of EvProjectile. Laser sets the engine, the impact sound cue
 * and an impact particle system for every laser. LittleLaser, MediumLaser and BigLaser each choose
 * a side-specific alpha model, a damage value, a lifetime and a fire sound. The Update and Fire
 * overrides only forward to the base class, so flight and hit handling come from EvProjectile.
 * Base constructors run first, so each subclass sets its values after Laser's.
 */
using Microsoft.Xna.Framework;
using Calvovio.EvGameEntity;
using Calvovio.EvParticles;

namespace Calvovio.EvActors
{
    public class Laser : EvProjectile
    {
        public Laser(EvEngine an_engine, string a_side, Microsoft.Xna.Framework.Content.ContentManager a_content)
            : base(an_engine, a_side, a_content)
        {
            Engine = an_engine;
            ImpactSound = "laserHit01";
            // Each laser instance gets its own particle system from "impact01", loaded through the
            // content manager passed to the constructor.
            System = an_engine.CreateParticleSystem("impact01", a_content);
        }

        public override void Update(GameTime a_game_time)
        {
            base.Update(a_game_time);
        }
        /// <summary>
        /// Forwards unchanged, so a laser fires exactly as an EvProjectile does; this override is
        /// where laser-specific firing would go.
        /// </summary>
        public override void Fire(Vector3 a_position, Vector3 a_velocity, Matrix an_orientation)
        {
            base.Fire(a_position, a_velocity, an_orientation);
        }
    }

    public class LittleLaser : Laser
    {
        public LittleLaser(EvEngine an_engine, string a_side, Microsoft.Xna.Framework.Content.ContentManager a_content)
            : base(an_engine, a_side, a_content)
        {
            // The side test is an exact, case-sensitive string match: only "Red" gets laser01, and
            // every other value gets the B model. The same rule holds in MediumLaser and BigLaser.
            if (a_side == "Red")
            {
                Model = an_engine.CreateAlphaModel(@"projectiles\laser01", a_content);
            }
            else
            {
                Model = an_engine.CreateAlphaModel(@"projectiles\laser01B", a_content);
            }
            // The model is created hidden; nothing in this constructor makes it visible.
            Model.Visible = false;
            // Damage rises across the three sizes, 2, 15 and 25, while Lifetime stays at 2000 for
            // all of them, so only damage, model and fire sound tell them apart.
            Damages = 2;
            Lifetime = 2000;
            FireSound = "laser01";
        }

        public override void Fire(Vector3 a_position, Vector3 a_velocity, Matrix an_orientation)
        {
            base.Fire(a_position, a_velocity, an_orientation);
        }
    }

    public class MediumLaser : Laser
    {
        public MediumLaser(EvEngine an_engine, string a_side, Microsoft.Xna.Framework.Content.ContentManager a_content)
            : base(an_engine, a_side, a_content)
        {
            if (a_side == "Red")
            {
                Model = an_engine.CreateAlphaModel(@"projectiles\laser02", a_content);
            }
            else
            {
                Model = an_engine.CreateAlphaModel(@"projectiles\laser02B", a_content);
            }
            Model.Visible = false;
            Damages = 15;
            Lifetime = 2000;
            FireSound = "laser02";
        }
        public override void Fire(Vector3 a_position, Vector3 a_velocity, Matrix an_orientation)
        {
            base.Fire(a_position, a_velocity, an_orientation);
        }
    }

    public class BigLaser : Laser
    {
        public BigLaser(EvEngine an_engine, string a_side, Microsoft.Xna.Framework.Content.ContentManager a_content)
            : base(an_engine, a_side, a_content)
        {
            if (a_side == "Red")
            {
                Model = an_engine.CreateAlphaModel(@"projectiles\laser03", a_content);
            }
            else
            {
                Model = an_engine.CreateAlphaModel(@"projectiles\laser03B", a_content);
            }
            Model.Visible = false;
            Damages = 25;
            Lifetime = 2000;
            FireSound = "laser03";
        }

        public override void Fire(Vector3 a_position, Vector3 a_velocity, Matrix an_orientation)
        {
            base.Fire(a_position, a_velocity, an_orientation);
        }
    }
}
