/*
 * Holds one billboard particle: its quad and position, its velocity, and a scale that starts at 1
 * and that the emitter lowers to fade or shrink it.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace AvatarRun
{
    public class Particle
    {
        public Quad quad;
        public float scale;
        public Vector3 velocity;
        public bool fade;
        public bool shrink;

        public Particle(Vector3 pos, Vector3 vel, float size, bool fade, bool shrink)
        {
            quad = new Quad(pos, size);
            scale = 1;
            velocity = vel;
            this.fade = fade;
            this.shrink = shrink;
        }
    }
}
