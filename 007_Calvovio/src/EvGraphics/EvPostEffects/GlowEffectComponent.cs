/*
 * Adds a bloom-style glow over the finished frame. BeginScene redirects scene drawing into a
 * full-size target. Draw then runs four sprite passes: it extracts bright parts into a half-size
 * target, blurs them horizontally into a second half-size target, blurs them vertically back into
 * the first, and combines the result with the original scene on the back buffer. LoadContent loads
 * the four effects, creates the targets and applies settings from glow_settings.xml or defaults.
 * Conditionally compiled helpers toggle single passes or tune the effect parameters from the
 * keyboard.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Calvovio.EvDebug;
using Calvovio.EvInput;
using EvSharedStruct;
using Calvovio.EvSettings;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Calvovio.EvGraphics.EvPostEffects
{
    public class GlowEffectComponent : DrawableGameComponent
    {
        /// <summary>
        /// Back-buffer-sized copy of the scene. The extract pass reads it, and the combine pass
        /// samples it again from texture slot 1; it is the only target that reports ContentLost.
        /// </summary>
        RenderTarget2D m_resolve_target;
        /// <summary>
        /// Half-size ping-pong pair. Extract writes the first, the horizontal blur writes the
        /// second, and the vertical blur writes back into the first, which combine then draws.
        /// </summary>
        RenderTarget2D m_first_render_target;
        RenderTarget2D m_second_render_target;

        Effect m_extract_glow_effect;
        Effect m_combine_glow_effect;
        SpriteBatch m_scene_sprite_batch;

        Effect m_horizontal_gaussian_blur_effect;
        Effect m_vertical_gaussian_blur_effect;

        // On from the start like the two passes below: the engine sets Visible on a component that
        // is visible already, so OnVisibleChanged never turns these on.
        bool m_render_extract_glow = true;
        bool m_render_horizontal = true;
        bool m_render_vertical = true;
        bool m_draw_final_glow = true;
        /// <summary>
        /// Mirrors which extract technique is active (index 1 when true, 0 otherwise) so
        /// SaveSettings can write it back.
        /// </summary>
        bool m_use_white_effect = false;

        EvGlowEffectSettings m_glow_settings;

        /// <summary>
        /// Spread of the Gaussian used by ComputeGaussian; SetSettings replaces it with
        /// GAUSSIAN_THETA, and a change reaches the blur only when SetSettings recomputes the
        /// weights.
        /// </summary>
        float m_theta = 8.0f;
        /// <summary>
        /// Step for the keyboard tuning in DebugEditGlow: 0.05 per press, or 0.005 while
        /// LeftControl is held.
        /// </summary>
        float m_tune_step = 0.05f;

        Vector2 m_debug_draw_position = new Vector2(200, 200);

        bool m_debug_draw_value = false;

        public GlowEffectComponent(Game game)
            : base(game)
        {
        }

        protected override void OnVisibleChanged(object sender, EventArgs args)
        {
            base.OnVisibleChanged(sender, args);
            // Showing the component again re-enables all four passes, so a pass switched off
            // through the debug options does not stay off after the glow is hidden and shown.
            if(Visible == true)
            {
                m_render_extract_glow = true;
                m_draw_final_glow = true;
                m_render_horizontal = true;
                m_render_vertical = true;
            }
        }

        /// <summary>
        /// Sends the scene drawing into the scene target, which the glow reads in Draw. The engine
        /// calls it before it draws the frame; nothing changes while the glow is off.
        /// </summary>
        public void BeginScene()
        {
            // While hidden, or without all three targets, the render target is left as it was, so
            // the scene goes where it was already going and Draw does nothing.
            if (Visible == true && m_first_render_target != null && m_second_render_target != null && m_resolve_target != null)
            {
                GraphicsDevice.SetRenderTarget(m_resolve_target);
            }
        }

        /// <summary>
        /// Runs four passes per frame: take the scene, extract bright areas into the first
        /// target, blur horizontally into the second, blur vertically back into the first, then
        /// combine onto the back buffer.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (Visible == true)
            {
                if (m_first_render_target != null && m_second_render_target != null && m_resolve_target != null)
                {

                    // The scene was drawn into its own target (BeginScene) because the combine pass
                    // still needs the original scene.
                    GraphicsDevice.SetRenderTarget(null);

                    // Each pass reads the target the previous pass wrote, so these calls must stay
                    // in this order.
                    ExtractGlow();
                    ApplyHorizontalBlur();
                    ApplyVerticalBlur();
                    CombineGlowAndBlur();
                }
            }
        }

        private void CombineGlowAndBlur()
        {
            GraphicsDevice.SetRenderTarget(null);
            // SpriteBatch puts the sprite texture in slot 0, so the blurred glow arrives there
            // while the combine effect reads the unblurred scene from slot 1. Unbinding the render
            // target first lets the scene target be bound as a texture.
            GraphicsDevice.Textures[1] = m_resolve_target;

            // The effect given to Begin is applied to the sprites, and only while the flag is on.
            m_scene_sprite_batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, null, null, null, m_draw_final_glow == true ? m_combine_glow_effect : null);
            
            // The half-size glow is stretched to the full scene size, e.g. 640x360 to 1280x720.
            // With the combine effect off, only this stretched, blurred glow reaches the screen.
            m_scene_sprite_batch.Draw(m_first_render_target, new Rectangle(0, 0, m_resolve_target.Width, m_resolve_target.Height), Color.White);

            m_scene_sprite_batch.End();
        }

        /// <summary>
        /// Calls are dropped unless DEBUG is defined. Registers a toggle for each pass plus
        /// "Glow.Activated", and each callback writes the new value straight into its field.
        /// </summary>
        [Conditional("DEBUG")]
        private void AddDebugOptions()
        {
            m_render_extract_glow = true;
            m_render_horizontal = true;
            m_render_vertical = true;
            m_draw_final_glow = true;

            EvDebugOptions.SetOption("Glow.RenderExtractScene", m_render_extract_glow );
            EvDebugOptions.SetOptionCallback("Glow.RenderExtractScene", delegate(string an_option, bool a_new_value)
            {
                m_render_extract_glow = a_new_value;
            });
            
            EvDebugOptions.SetOption("Glow.RenderHorizontal", m_render_horizontal);
            EvDebugOptions.SetOptionCallback("Glow.RenderHorizontal", delegate(string an_option, bool a_new_value)
            {
                m_render_horizontal = a_new_value;
            });
            
            EvDebugOptions.SetOption("Glow.RenderVertical", m_render_vertical);
            EvDebugOptions.SetOptionCallback("Glow.RenderVertical", delegate(string an_option, bool a_new_value)
            {
                m_render_vertical = a_new_value;
            });
            
            EvDebugOptions.SetOption("Glow.RenderCombinePostEffect", m_draw_final_glow);
            EvDebugOptions.SetOptionCallback("Glow.RenderCombinePostEffect", delegate(string an_option, bool a_new_value)
            {
                m_draw_final_glow = a_new_value;
            });

            EvDebugOptions.SetOption("Glow.Activated", Visible);
            EvDebugOptions.SetOptionCallback("Glow.Activated", delegate(string an_option, bool a_new_value)
            {
                // Setting Visible also runs OnVisibleChanged. The branches below then set all four
                // flags to match and write them back, so the option values agree with the fields.
                Visible = a_new_value;
                
                if (Visible == true)
                {
                    m_render_extract_glow = true;
                    m_render_horizontal = true;
                    m_render_vertical = true;
                    m_draw_final_glow = true;

                    EvDebugOptions.SetOption("Glow.RenderExtractScene", m_render_extract_glow);
                    EvDebugOptions.SetOption("Glow.RenderHorizontal", m_render_horizontal);
                    EvDebugOptions.SetOption("Glow.RenderVertical", m_render_vertical);
                    EvDebugOptions.SetOption("Glow.RenderCombinePostEffect", m_draw_final_glow);
                }
                else
                {
                    m_render_extract_glow = false;
                    m_render_horizontal = false;
                    m_render_vertical = false;
                    m_draw_final_glow = false;

                    EvDebugOptions.SetOption("Glow.RenderExtractScene", m_render_extract_glow);
                    EvDebugOptions.SetOption("Glow.RenderHorizontal", m_render_horizontal);
                    EvDebugOptions.SetOption("Glow.RenderVertical", m_render_vertical);
                    EvDebugOptions.SetOption("Glow.RenderCombinePostEffect", m_draw_final_glow);
                }
            });
        } 

        private void ApplyVerticalBlur()
        {
            GraphicsDevice.SetRenderTarget(m_first_render_target);

            // The opaque blend overwrites the whole target. With the flag off, no effect is passed
            // and the pass is a plain copy, which combine still reads.
            m_scene_sprite_batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, null, null, null, m_render_vertical == true ? m_vertical_gaussian_blur_effect : null);

            m_scene_sprite_batch.Draw(m_second_render_target, new Rectangle(0, 0, m_second_render_target.Width, m_second_render_target.Height), Color.White);

            m_scene_sprite_batch.End();
        }

        private void ApplyHorizontalBlur()
        {
            GraphicsDevice.SetRenderTarget(m_second_render_target);

            // Same pattern as the vertical pass, but reading the first target into the second.
            // Both targets share the half size, so the copy is one to one.
            m_scene_sprite_batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, null, null, null, m_render_horizontal == true ? m_horizontal_gaussian_blur_effect : null);

            m_scene_sprite_batch.Draw(m_first_render_target, new Rectangle(0, 0, m_first_render_target.Width, m_first_render_target.Height), Color.White);

            m_scene_sprite_batch.End();
        }

        private void ExtractGlow()
        {
            GraphicsDevice.SetRenderTarget(m_first_render_target);

            m_scene_sprite_batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, null, null, null, m_render_extract_glow == true ? m_extract_glow_effect : null);
            
            // Drawing the full-size scene into the half-size rectangle also downsamples it, e.g.
            // 1280x720 into 640x360. With the flag off, the scene is copied without the extract
            // effect.
            m_scene_sprite_batch.Draw(m_resolve_target, new Rectangle(0, 0, m_first_render_target.Width, m_first_render_target.Height), Color.White);
            
            m_scene_sprite_batch.End();
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent()
        {
            // Order matters. The effects must exist before SetSettings writes their parameters,
            // and CreatesTargets must run before it because the blur offsets divide by the first
            // target's width and height.
            m_scene_sprite_batch = new SpriteBatch(GraphicsDevice);
            m_extract_glow_effect = Game.Content.Load<Effect>(Path.Combine(EvDirectories.ContentShaderDirectory, "ExtractGlow"));
            m_combine_glow_effect = Game.Content.Load<Effect>(Path.Combine(EvDirectories.ContentShaderDirectory, "CombineGlow"));
            m_horizontal_gaussian_blur_effect = Game.Content.Load<Effect>(Path.Combine(EvDirectories.ContentShaderDirectory, "GaussianBlur"));
            m_vertical_gaussian_blur_effect = Game.Content.Load<Effect>(Path.Combine(EvDirectories.ContentShaderDirectory, "VerticalGaussianBlur"));

            CreatesTargets();

            m_glow_settings = (EvGlowEffectSettings)(EvSettings.EvSettings.Load(Path.Combine(EvDirectories.ContentDirectory, "glow_settings.xml"), typeof(EvGlowEffectSettings)));
            // A null result from loading falls back to a default settings object, so SetSettings
            // below gets a non-null argument.
            if (m_glow_settings == null)
            { 
                m_glow_settings = new EvGlowEffectSettings();
            }
            SetSettings(m_glow_settings);
        }

        /// <summary>
        /// Only save settings into the files with GENERATE_SETTINGS flag
        /// </summary>
        /// <param name="a_file_name">Which file_name to save</param>

        [Conditional("GENERATE_SETTINGS")]
        public void SaveSettings(string a_file_name)
        {
            // Calls are dropped unless GENERATE_SETTINGS is defined. Reads the current values back
            // from the effects and m_theta into the loaded settings object itself, then saves that
            // object under the given name.
            EvGlowEffectSettings t_glow_settings = m_glow_settings;

            t_glow_settings.USE_WHITE_EFFECT = m_use_white_effect;
            t_glow_settings.THRESHOLD = m_extract_glow_effect.Parameters["Threshold"].GetValueSingle();
            t_glow_settings.GAUSSIAN_THETA = m_theta;

            t_glow_settings.GLOW_INTENSITY = m_combine_glow_effect.Parameters["GlowIntensity"].GetValueSingle();
            t_glow_settings.BASE_INTENSITY = m_combine_glow_effect.Parameters["BaseIntensity"].GetValueSingle();
            t_glow_settings.GLOW_SATURATION = m_combine_glow_effect.Parameters["GlowSaturation"].GetValueSingle();
            t_glow_settings.BASE_SATURATION = m_combine_glow_effect.Parameters["BaseSaturation"].GetValueSingle();

            t_glow_settings.Save(a_file_name, typeof(EvGlowEffectSettings));
            
        }

        public void SetSettings(EvGlowEffectSettings a_settings)
        {  
          // The white variant uses technique index 1 and the other uses index 0; the W key in
          // DebugEditGlow makes the same choice.
          if(a_settings.USE_WHITE_EFFECT == true)
          {
            m_extract_glow_effect.CurrentTechnique = m_extract_glow_effect.Techniques[1];
          }
          else
          {
            m_extract_glow_effect.CurrentTechnique = m_extract_glow_effect.Techniques[0];
          }
          m_use_white_effect = a_settings.USE_WHITE_EFFECT;

          m_extract_glow_effect.Parameters["Threshold"].SetValue(a_settings.THRESHOLD);
          m_theta = a_settings.GAUSSIAN_THETA;

          m_combine_glow_effect.Parameters["GlowIntensity"].SetValue(a_settings.GLOW_INTENSITY);
          m_combine_glow_effect.Parameters["BaseIntensity"].SetValue(a_settings.BASE_INTENSITY);
          m_combine_glow_effect.Parameters["GlowSaturation"].SetValue(a_settings.GLOW_SATURATION);
          m_combine_glow_effect.Parameters["BaseSaturation"].SetValue(a_settings.BASE_SATURATION);

          // One texel of the half-size target along one axis, e.g. 1/640 horizontally and 1/360
          // vertically for a 1280x720 back buffer. The other component is 0, so each blur samples
          // along a single axis.
          float t_dx = 1.0f / m_first_render_target.Width;
          float t_dy = 0.0f;
          ComputeGaussianWeightsAndOffsetFilter(t_dx , t_dy, m_horizontal_gaussian_blur_effect);
          
          t_dx = 0.0f;
          t_dy = 1.0f / m_first_render_target.Height;
          ComputeGaussianWeightsAndOffsetFilter(t_dx, t_dy, m_vertical_gaussian_blur_effect);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        /// <summary>
        /// Calls are dropped unless GENERATE_SETTINGS is defined. Each key press steps one value up
        /// or down by m_tune_step, scaled by 0.1 while LeftControl is held.
        /// </summary>
        [Conditional("GENERATE_SETTINGS")]
        private void DebugEditGlow()
        {
          if (EvKeyboard.IsJustPressed(Keys.W) == true)
          {
            m_use_white_effect = !m_use_white_effect;
            if (m_use_white_effect == true)
            {
              m_extract_glow_effect.CurrentTechnique = m_extract_glow_effect.Techniques[1];
            }
            else
            {
              m_extract_glow_effect.CurrentTechnique = m_extract_glow_effect.Techniques[0];
            }
          }

          float t_step_multiplier = 1f;
            if (EvKeyboard.IsPressed(Keys.LeftControl) == true)
            {
                t_step_multiplier = 0.1f;
            }

          // Threshold is clamped to 0..1 in both directions. Theta, the intensities and the
          // saturations stop at 0 on the way down but have no upper bound.
          if (EvKeyboard.IsJustPressed(Keys.Multiply) == true)
          {
            float t_value = m_extract_glow_effect.Parameters["Threshold"].GetValueSingle();
            t_value += m_tune_step * t_step_multiplier;
            m_extract_glow_effect.Parameters["Threshold"].SetValue(MathHelper.Min(t_value, 1f));
          }

          if (EvKeyboard.IsJustPressed(Keys.Divide) == true)
          {
            float t_value = m_extract_glow_effect.Parameters["Threshold"].GetValueSingle();
            t_value -= m_tune_step * t_step_multiplier;
            m_extract_glow_effect.Parameters["Threshold"].SetValue(MathHelper.Max(t_value, 0f));
          }

          if (EvKeyboard.IsJustPressed(Keys.Add) == true)
          {
            // This changes only the field; the blur weights keep the old theta until SetSettings
            // recomputes them.
            m_theta += m_tune_step * t_step_multiplier;
          }

          if (EvKeyboard.IsJustPressed(Keys.Subtract) == true)
          {
            m_theta -= m_tune_step * t_step_multiplier;
            m_theta = MathHelper.Max(0, m_theta);
          }


          if (EvKeyboard.IsJustPressed(Keys.NumPad7) == true)
          {
            float t_value = m_combine_glow_effect.Parameters["GlowIntensity"].GetValueSingle();
            t_value -= m_tune_step * t_step_multiplier;
            m_combine_glow_effect.Parameters["GlowIntensity"].SetValue(MathHelper.Max(0, t_value));
          }

          if (EvKeyboard.IsJustPressed(Keys.NumPad8) == true)
          {
            float t_value = m_combine_glow_effect.Parameters["GlowIntensity"].GetValueSingle();
            t_value += m_tune_step * t_step_multiplier;
            m_combine_glow_effect.Parameters["GlowIntensity"].SetValue(t_value);
          }

          if (EvKeyboard.IsJustPressed(Keys.NumPad4) == true)
          {
            float t_value = m_combine_glow_effect.Parameters["BaseIntensity"].GetValueSingle();
            t_value -= m_tune_step * t_step_multiplier;
            m_combine_glow_effect.Parameters["BaseIntensity"].SetValue(MathHelper.Max(0, t_value));
          }

          if (EvKeyboard.IsJustPressed(Keys.NumPad5) == true)
          {
            float t_value = m_combine_glow_effect.Parameters["BaseIntensity"].GetValueSingle();
            t_value += m_tune_step * t_step_multiplier;
            m_combine_glow_effect.Parameters["BaseIntensity"].SetValue(t_value);
          }

          if (EvKeyboard.IsJustPressed(Keys.NumPad1) == true)
          {
            float t_value = m_combine_glow_effect.Parameters["GlowSaturation"].GetValueSingle();
            t_value -= m_tune_step * t_step_multiplier;
            m_combine_glow_effect.Parameters["GlowSaturation"].SetValue(MathHelper.Max(0, t_value));
          }

          if (EvKeyboard.IsJustPressed(Keys.NumPad2) == true)
          {
            float t_value = m_combine_glow_effect.Parameters["GlowSaturation"].GetValueSingle();
            t_value += m_tune_step * t_step_multiplier;
            m_combine_glow_effect.Parameters["GlowSaturation"].SetValue(t_value);
          }

          if (EvKeyboard.IsJustPressed(Keys.NumPad0) == true)
          {
            float t_value = m_combine_glow_effect.Parameters["BaseSaturation"].GetValueSingle();
            t_value -= m_tune_step * t_step_multiplier;
            m_combine_glow_effect.Parameters["BaseSaturation"].SetValue(MathHelper.Max(0, t_value));
          }

          if (EvKeyboard.IsJustPressed(Keys.Decimal) == true)
          {
            float t_value = m_combine_glow_effect.Parameters["BaseSaturation"].GetValueSingle();
            t_value += m_tune_step * t_step_multiplier;
            m_combine_glow_effect.Parameters["BaseSaturation"].SetValue(t_value);
          }
        }

        /// <summary>
        /// Only the targets and the sprite batch created by this class are disposed here; the
        /// effects come from Game.Content.
        /// </summary>
        protected override void UnloadContent()
        {
            if (m_first_render_target != null)
            {
                m_first_render_target.Dispose();
            }
            if (m_second_render_target != null)
            {
                m_second_render_target.Dispose();
            }
            if (m_resolve_target != null)
            {
                m_resolve_target.Dispose();
            }
            if(m_scene_sprite_batch != null)
            {
                m_scene_sprite_batch.Dispose();
            }
        }

        private float ComputeGaussian(float n)
        {
            // Gives the Gaussian weight for a distance of n samples. With m_theta 8, n=0 gives
            // 1/sqrt(2π·8) ≈ 0.141, and n=1 scales that by exp(-1/128) ≈ 0.992. After
            // normalization, only the ratios between weights matter.
            return (float)((1.0 / Math.Sqrt(2 * Math.PI * m_theta)) * Math.Exp(-(n * n) / (2 * m_theta * m_theta)));
        }

        private void ComputeGaussianWeightsAndOffsetFilter(float dx, float dy, Effect an_effect)
        {
            EffectParameter t_sample_weights_parameter = an_effect.Parameters["SampleWeights"];
            EffectParameter t_sample_offsets_parameter = an_effect.Parameters["SampleOffsets"];

            // The tap count comes from the array size declared in the effect, so the shader
            // decides how many samples each blur takes.
            int t_sample_count = t_sample_weights_parameter.Elements.Count;

            float[] t_sample_weights = new float[t_sample_count];
            Vector2[] t_sample_offsets = new Vector2[t_sample_count];

            t_sample_weights[0] = ComputeGaussian(0);
            t_sample_offsets[0] = new Vector2(0);

            float t_total_weight = t_sample_weights[0];

            // Slot 0 is the centre tap, and each loop step fills a pair of slots with the same
            // weight at opposite offsets. For 15 samples there are seven pairs, slots 1..14, at
            // ±1.5, ±3.5 … ±13.5 texels, weighted ComputeGaussian(1) to ComputeGaussian(7).
            for (int i = 0; i < t_sample_count / 2; i++)
            {
                float tmp_weight = ComputeGaussian(i + 1);

                t_sample_weights[i * 2 + 1] = tmp_weight;
                t_sample_weights[i * 2 + 2] = tmp_weight;

                t_total_weight += tmp_weight * 2;

                float t_sample_offset = i * 2 + 1.5f;
                Vector2 t_sample_delta = new Vector2(dx, dy) * t_sample_offset;

                t_sample_offsets[i * 2 + 1] = t_sample_delta;
                t_sample_offsets[i * 2 + 2] = -t_sample_delta;
            }

            // Normalize the list of sample weightings, so they will always sum to one.
            for (int i = 0; i < t_sample_weights.Length; i++)
            {
                t_sample_weights[i] /= t_total_weight;
            }

            // Tell the effect about our new filter settings.
            t_sample_weights_parameter.SetValue(t_sample_weights);
            t_sample_offsets_parameter.SetValue(t_sample_offsets);
        }


        void OnContentLost(object a_sender, EventArgs an_events_arg)
        {
            // Only the scene target subscribes to ContentLost. On loss, it is disposed and
            // CreatesTargets builds all three targets again at the current back buffer size,
            // subscribing the new scene target.
            if(a_sender == m_resolve_target)
            {
                m_resolve_target.Dispose();
                CreatesTargets();
            }
        }

       
        private void CreatesTargets()
        {
            PresentationParameters t_pp = GraphicsDevice.PresentationParameters;
            // The scene target matches the back buffer in size, format, depth format and
            // multisample count, so redirected scene drawing behaves as it would on the back
            // buffer. With DiscardContents, contents are not kept across target switches, so each
            // pass writes its target before the next pass reads it in the same frame.
            m_resolve_target = new RenderTarget2D(GraphicsDevice, t_pp.BackBufferWidth, t_pp.BackBufferHeight, false, t_pp.BackBufferFormat, t_pp.DepthStencilFormat, t_pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
            m_resolve_target.ContentLost += OnContentLost;
            // Uses half the back buffer on each axis by integer division, e.g. 1281x721 gives
            // 640x360. There is no depth buffer, since these targets only receive sprite passes.
            m_first_render_target = new RenderTarget2D(GraphicsDevice, t_pp.BackBufferWidth / 2, t_pp.BackBufferHeight / 2, false, t_pp.BackBufferFormat, DepthFormat.None, t_pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
            m_second_render_target = new RenderTarget2D(GraphicsDevice, t_pp.BackBufferWidth / 2, t_pp.BackBufferHeight / 2, false, t_pp.BackBufferFormat, DepthFormat.None, t_pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
      }
    }
}
