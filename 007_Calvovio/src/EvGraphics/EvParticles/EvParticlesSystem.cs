using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using EvSharedStruct;

namespace Calvovio.EvGraphics.EvParticles
{
    /// <summary>
    /// A particle system loaded from Content/particles/&lt;name&gt; (EvParticlesSettings). Emitters
    /// create the particles; the system moves them on the CPU and draws each one as a quad facing
    /// the camera of the split view, with the settings' effect and blend.
    /// The effect's vertex input is POSITION0, COLOR0, TEXCOORD0 (world-space corners); it is given
    /// World, View and Projection, and the parameters the particle processor stored in it
    /// (Life, LifeRandomness, Acceleration, EndVelocity, Start/KeyOne/KeyTwo/EndColor,
    /// KeyOneTime, KeyTwoTime, StartSizeMinMax, EndSizeMinMax, RotateSpeedMinMax) shape the particles.
    /// </summary>
    public class EvParticlesSystem : DrawableGameComponent
    {
        #region Nested Types

        /// <summary>
        /// One live particle.
        /// </summary>
        private struct EvParticle
        {
            public Vector3 m_position;
            public Vector3 m_velocity;
            public float m_age;
            public float m_life;
            public float m_start_size;
            public float m_end_size;
            public float m_rotation;
            public float m_rotate_speed;
        }

        #endregion

        #region Fields

        private ContentManager m_content;
        private string m_file_name;
        private EvParticlesSettings m_settings;
        private BlendState m_blend_state;
        private Random m_random = new Random();

        private EvParticle[] m_particles;
        private int m_particles_count;
        private VertexPositionColorTexture[] m_vertices;
        private short[] m_indices;

        // Values read from the effect (processor opaque data), with defaults when absent.
        private float m_life_randomness;
        private Vector3 m_acceleration = Vector3.Zero;
        private float m_end_velocity = 1f;
        private Vector4 m_start_color = Vector4.One;
        private Vector4 m_key_one_color = Vector4.One;
        private Vector4 m_key_two_color = Vector4.One;
        private Vector4 m_end_color = Vector4.One;
        private float m_key_one_time = 0.3f;
        private float m_key_two_time = 0.7f;
        private Vector2 m_start_size = new Vector2(10f, 10f);
        private Vector2 m_end_size = new Vector2(10f, 10f);
        private Vector2 m_rotate_speed = Vector2.Zero;

        #endregion

        #region Properties

        /// <summary>
        /// Time between two particles of an emitter, in seconds.
        /// </summary>
        public float Period
        {
            get { return m_settings != null ? m_settings.m_particle_period : 0f; }
        }

        /// <summary>
        /// Whether an emitter starts a new cycle once EmmiterLifeTime has passed.
        /// </summary>
        public bool IsEmmiterLooping
        {
            get { return m_settings != null && m_settings.m_loop; }
        }

        /// <summary>
        /// Length of one emitter cycle, in seconds.
        /// </summary>
        public float EmmiterLifeTime
        {
            get { return m_settings != null ? m_settings.m_emmiter_life_cycle : 0f; }
        }

        /// <summary>
        /// Part of a cycle during which the emitter emits, in seconds.
        /// </summary>
        public float EmmisionDuration
        {
            get { return m_settings != null ? m_settings.m_emmission_duration : 0f; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The settings are loaded when the system is initialized.
        /// </summary>
        public EvParticlesSystem(Game a_game, ContentManager a_content_manager, string a_file_name)
            : base(a_game)
        {
            m_content = a_content_manager;
            m_file_name = a_file_name;
            DrawOrder = EvEngine.PARTICLES_SYSTEM_DRAW_ORDER;
        }

        #endregion

        #region Loading

        /// <summary>
        /// Loads the settings and sizes the particle buffers from them.
        /// </summary>
        protected override void LoadContent()
        {
            m_settings = m_content.Load<EvParticlesSettings>(Path.Combine(EvDirectories.ContentParticlesDirectory, m_file_name.Replace('\\', '/')));

            m_blend_state = new BlendState();
            m_blend_state.ColorSourceBlend = m_settings.m_source_blend;
            m_blend_state.AlphaSourceBlend = m_settings.m_source_blend;
            m_blend_state.ColorDestinationBlend = m_settings.m_destination_blend;
            m_blend_state.AlphaDestinationBlend = m_settings.m_destination_blend;

            int max_count = Math.Max(1, m_settings.m_max_particles_count);
            m_particles = new EvParticle[max_count];
            m_vertices = new VertexPositionColorTexture[max_count * 4];
            m_indices = new short[max_count * 6];
            for (int i = 0; i < max_count; i++)
            {
                m_indices[i * 6 + 0] = (short)(i * 4 + 0);
                m_indices[i * 6 + 1] = (short)(i * 4 + 1);
                m_indices[i * 6 + 2] = (short)(i * 4 + 2);
                m_indices[i * 6 + 3] = (short)(i * 4 + 0);
                m_indices[i * 6 + 4] = (short)(i * 4 + 2);
                m_indices[i * 6 + 5] = (short)(i * 4 + 3);
            }

            ReadEffectParameters();

            base.LoadContent();
        }

        /// <summary>
        /// Takes the particle shape values the particle processor stored in the effect.
        /// </summary>
        private void ReadEffectParameters()
        {
            Effect effect = m_settings.m_effect;
            if (effect == null)
            {
                return;
            }
            m_life_randomness = ReadFloat(effect, "LifeRandomness", m_life_randomness);
            m_end_velocity = ReadFloat(effect, "EndVelocity", m_end_velocity);
            m_key_one_time = ReadFloat(effect, "KeyOneTime", m_key_one_time);
            m_key_two_time = ReadFloat(effect, "KeyTwoTime", m_key_two_time);
            m_acceleration = ReadVector3(effect, "Acceleration", m_acceleration);
            m_start_color = ReadVector4(effect, "StartColor", m_start_color);
            m_key_one_color = ReadVector4(effect, "KeyOneColor", m_key_one_color);
            m_key_two_color = ReadVector4(effect, "KeyTwoColor", m_key_two_color);
            m_end_color = ReadVector4(effect, "EndColor", m_end_color);
            m_start_size = ReadVector2(effect, "StartSizeMinMax", m_start_size);
            m_end_size = ReadVector2(effect, "EndSizeMinMax", m_end_size);
            m_rotate_speed = ReadVector2(effect, "RotateSpeedMinMax", m_rotate_speed);
        }

        private static float ReadFloat(Effect a_effect, string a_name, float a_default)
        {
            EffectParameter parameter = a_effect.Parameters[a_name];
            return parameter != null ? parameter.GetValueSingle() : a_default;
        }

        private static Vector2 ReadVector2(Effect a_effect, string a_name, Vector2 a_default)
        {
            EffectParameter parameter = a_effect.Parameters[a_name];
            return parameter != null ? parameter.GetValueVector2() : a_default;
        }

        private static Vector3 ReadVector3(Effect a_effect, string a_name, Vector3 a_default)
        {
            EffectParameter parameter = a_effect.Parameters[a_name];
            return parameter != null ? parameter.GetValueVector3() : a_default;
        }

        private static Vector4 ReadVector4(Effect a_effect, string a_name, Vector4 a_default)
        {
            EffectParameter parameter = a_effect.Parameters[a_name];
            return parameter != null ? parameter.GetValueVector4() : a_default;
        }

        #endregion

        #region Emission and Update

        /// <summary>
        /// Emits one particle at a_position: its direction is drawn in the settings' yaw and pitch
        /// ranges and turned by a_orientation, its speed in the speed range, and it inherits
        /// a_velocity (the emitter's) scaled by the emitter velocity factor.
        /// A full buffer drops the particle.
        /// </summary>
        public void CreateParticle(Vector3 a_position, Vector3 a_velocity, Matrix a_orientation)
        {
            if (m_settings == null || m_particles_count >= m_particles.Length)
            {
                return;
            }

            float yaw = RandomRange(m_settings.m_min_yaw, m_settings.m_max_yaw);
            float pitch = RandomRange(m_settings.m_min_pitch, m_settings.m_max_pitch);
            Vector3 direction = Vector3.TransformNormal(Vector3.Up, Matrix.CreateFromYawPitchRoll(yaw, pitch, 0f) * a_orientation);
            float speed = RandomRange(m_settings.m_min_speed, m_settings.m_max_speed);

            EvParticle particle = new EvParticle();
            particle.m_position = a_position + direction * m_settings.m_distance_from_point_of_emission;
            particle.m_velocity = direction * speed + a_velocity * m_settings.m_emitter_velocity;
            particle.m_age = 0f;
            particle.m_life = (float)m_settings.m_life.TotalSeconds * (1f + m_life_randomness * (float)(m_random.NextDouble() - 0.5) * 2f);
            if (particle.m_life <= 0f)
            {
                particle.m_life = 0.01f;
            }
            particle.m_start_size = RandomRange(m_start_size.X, m_start_size.Y);
            particle.m_end_size = RandomRange(m_end_size.X, m_end_size.Y);
            particle.m_rotation = RandomRange(0f, MathHelper.TwoPi);
            particle.m_rotate_speed = RandomRange(m_rotate_speed.X, m_rotate_speed.Y);

            m_particles[m_particles_count] = particle;
            m_particles_count++;
        }

        private float RandomRange(float a_min, float a_max)
        {
            return a_min + (float)m_random.NextDouble() * (a_max - a_min);
        }

        /// <summary>
        /// Ages, accelerates and moves the particles, and drops the dead ones.
        /// The velocity slows down to EndVelocity times its start value over a particle's life.
        /// </summary>
        public override void Update(GameTime a_game_time)
        {
            float elapsed = (float)a_game_time.ElapsedGameTime.TotalSeconds;
            int i = 0;
            while (i < m_particles_count)
            {
                EvParticle particle = m_particles[i];
                particle.m_age += elapsed;
                if (particle.m_age >= particle.m_life)
                {
                    m_particles_count--;
                    m_particles[i] = m_particles[m_particles_count];
                    continue;
                }
                float velocity_factor = 1f;
                if (elapsed > 0f)
                {
                    float life_ratio_before = (particle.m_age - elapsed) / particle.m_life;
                    float life_ratio = particle.m_age / particle.m_life;
                    float factor_before = MathHelper.Lerp(1f, m_end_velocity, MathHelper.Clamp(life_ratio_before, 0f, 1f));
                    float factor_now = MathHelper.Lerp(1f, m_end_velocity, life_ratio);
                    velocity_factor = factor_before != 0f ? factor_now / factor_before : 0f;
                }
                particle.m_velocity = particle.m_velocity * velocity_factor + m_acceleration * elapsed;
                particle.m_position += particle.m_velocity * elapsed;
                particle.m_rotation += particle.m_rotate_speed * elapsed;
                m_particles[i] = particle;
                i++;
            }

            base.Update(a_game_time);
        }

        #endregion

        #region Draw

        /// <summary>
        /// Colour of a particle at a ratio of its life, through the start, key one, key two and end
        /// colours.
        /// </summary>
        private Vector4 ColorAt(float a_life_ratio)
        {
            float key_one = MathHelper.Clamp(m_key_one_time, 0f, 1f);
            float key_two = MathHelper.Clamp(m_key_two_time, key_one, 1f);
            if (a_life_ratio < key_one)
            {
                return Vector4.Lerp(m_start_color, m_key_one_color, key_one > 0f ? a_life_ratio / key_one : 1f);
            }
            if (a_life_ratio < key_two)
            {
                return Vector4.Lerp(m_key_one_color, m_key_two_color, (a_life_ratio - key_one) / (key_two - key_one));
            }
            return Vector4.Lerp(m_key_two_color, m_end_color, key_two < 1f ? (a_life_ratio - key_two) / (1f - key_two) : 1f);
        }

        /// <summary>
        /// Draws the particles as quads facing the camera of the split view.
        /// </summary>
        public void Draw(GameTime a_game_time, int a_split_screen_index)
        {
            if (m_settings == null || m_settings.m_effect == null || m_particles_count == 0)
            {
                return;
            }

            Matrix view = EvEngine.GetViewMatrix(a_split_screen_index);
            Matrix projection = EvEngine.ProjectionMatrix;
            Matrix camera_world = Matrix.Invert(view);
            Vector3 camera_right = camera_world.Right;
            Vector3 camera_up = camera_world.Up;

            for (int i = 0; i < m_particles_count; i++)
            {
                EvParticle particle = m_particles[i];
                float life_ratio = particle.m_age / particle.m_life;
                float half_size = MathHelper.Lerp(particle.m_start_size, particle.m_end_size, life_ratio) * 0.5f;
                Color color = new Color(ColorAt(life_ratio));

                float cos = (float)Math.Cos(particle.m_rotation);
                float sin = (float)Math.Sin(particle.m_rotation);
                Vector3 right = (camera_right * cos + camera_up * sin) * half_size;
                Vector3 up = (camera_up * cos - camera_right * sin) * half_size;

                int v = i * 4;
                m_vertices[v + 0] = new VertexPositionColorTexture(particle.m_position - right + up, color, new Vector2(0f, 0f));
                m_vertices[v + 1] = new VertexPositionColorTexture(particle.m_position + right + up, color, new Vector2(1f, 0f));
                m_vertices[v + 2] = new VertexPositionColorTexture(particle.m_position + right - up, color, new Vector2(1f, 1f));
                m_vertices[v + 3] = new VertexPositionColorTexture(particle.m_position - right - up, color, new Vector2(0f, 1f));
            }

            Effect effect = m_settings.m_effect;
            SetParameter(effect, "World", Matrix.Identity);
            SetParameter(effect, "View", view);
            SetParameter(effect, "Projection", projection);
            if (m_settings.m_technique_name != null && effect.Techniques[m_settings.m_technique_name] != null)
            {
                effect.CurrentTechnique = effect.Techniques[m_settings.m_technique_name];
            }

            GraphicsDevice.BlendState = m_blend_state;
            GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
            GraphicsDevice.RasterizerState = RasterizerState.CullNone;

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, m_vertices, 0, m_particles_count * 4, m_indices, 0, m_particles_count * 2);
            }

            GraphicsDevice.BlendState = BlendState.Opaque;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
        }

        private static void SetParameter(Effect a_effect, string a_name, Matrix a_value)
        {
            EffectParameter parameter = a_effect.Parameters[a_name];
            if (parameter != null)
            {
                parameter.SetValue(a_value);
            }
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Releases the blend state; the settings and their effect belong to the content manager,
        /// which may share them with other systems of the same name.
        /// </summary>
        protected override void Dispose(bool a_disposing)
        {
            if (m_blend_state != null)
            {
                m_blend_state.Dispose();
                m_blend_state = null;
            }
            base.Dispose(a_disposing);
        }

        #endregion
    }
}
