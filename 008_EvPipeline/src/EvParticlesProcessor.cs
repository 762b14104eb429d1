/*
 * Turns a particle-system settings asset into one that carries a compiled material. Process builds
 * an effect material around the ParticlesSystem.fx shader and the asset's particle texture. It
 * stores the timing, color, rotation and size settings as named opaque data and picks a technique
 * name from the rotation speeds. It then hands the material to EngineMaterialProcessor. The
 * compiled material and the technique name are written back onto the same input object, which is
 * returned.
 */
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using System.IO;
using System.Diagnostics;
using Microsoft.Xna.Framework;

namespace EvPipeline
{
    // This is the custom build processor. 
    // This class has the logic to compile the file to a binary xnb file 
    [ContentProcessor(DisplayName = "Particles - Calvovio particles processor")]
    internal class EvParticlesProcessor
                        : ContentProcessor<EvParticlesSettingsContent, EvParticlesSettingsContent>
    {
        #region Private Attributes

        /// <summary>
        /// Resolved once, from the EV_ENGINE environment variable; if that variable is
        /// unset, Path.Combine gets null and the static initialization fails.
        /// </summary>
        static readonly string SHADER_PATH = Path.Combine(System.Environment.GetEnvironmentVariable("EV_ENGINE"), "Content/Shaders/");

        #endregion

        public override EvParticlesSettingsContent Process
                                (EvParticlesSettingsContent input, ContentProcessorContext context)
        {
            EffectMaterialContent mat_effect = new EffectMaterialContent();
            // The shader is taken from under the EV_ENGINE folder, not from the content project.
            mat_effect.Effect = new ExternalReference<EffectContent>(Path.Combine(SHADER_PATH, @"ParticlesSystem.fx"));

            Trace.WriteLine("EvParticlesProcessor");
            Trace.WriteLine("");
            Trace.WriteLine("Shader");
            Trace.WriteLine(Path.GetFullPath(@"Shaders/ParticlesSystem.fx").ToString());
            Trace.WriteLine("Texture");
            Trace.WriteLine(Path.Combine(@"Textures\particles", input.TEXTURE_NAME + @".png").ToString());

            // The texture is bound under the name ParticleTexture; for a TEXTURE_NAME of smoke the
            // path is Textures\particles\smoke.png.
            mat_effect.Textures["ParticleTexture"] = new ExternalReference<TextureContent>(Path.Combine(@"Textures\particles", input.TEXTURE_NAME + @".png"));


            // effective variables 
            mat_effect.OpaqueData.Add("KeyOneTime", input.KEY_1_TIME);
            mat_effect.OpaqueData.Add("KeyTwoTime", input.KEY_2_TIME);

            // Only Life is cast to float; every other value is added with its settings field's own
            // type.
            mat_effect.OpaqueData.Add("Life"          , (float)input.LIFE_TIME);
            mat_effect.OpaqueData.Add("LifeRandomness", input.LIFE_TIME_RANDOMNESS);
            mat_effect.OpaqueData.Add("Acceleration"  , input.ACCELERATION);
            mat_effect.OpaqueData.Add("EndVelocity"   , input.END_VELOCITY_FACTOR);

            mat_effect.OpaqueData.Add("StartColor", input.START_COLOR);
            mat_effect.OpaqueData.Add("KeyOneColor", input.KEY_ONE_COLOR);
            mat_effect.OpaqueData.Add("KeyTwoColor", input.KEY_TWO_COLOR);
            mat_effect.OpaqueData.Add("EndColor",input.END_COLOR);

            // Each range is packed into a Vector2 with the minimum in X and the maximum in Y, so
            // speeds -1 and 2 give (-1, 2).
            mat_effect.OpaqueData.Add("RotateSpeedMinMax", new Vector2(input.MIN_ROTATE_SPEED,input.MAX_ROTATE_SPEED));
            mat_effect.OpaqueData.Add("StartSizeMinMax"  , new Vector2(input.MIN_START_SIZE  ,input.MAX_START_SIZE  ));
            mat_effect.OpaqueData.Add("EndSizeMinMax"    , new Vector2(input.MIN_END_SIZE    ,input.MAX_END_SIZE    ));

            // I test values to determine rotate or not
            if ((input.MIN_ROTATE_SPEED == 0) && (input.MAX_ROTATE_SPEED == 0))
            {
                // Reached only when both speeds are exactly 0; a range of 0 to 0.5, or -1 to 0,
                // still selects DoesRotate.
                input.m_technique_name = "DoesNotRotate";
            }
            else
            {
                input.m_technique_name = "DoesRotate";
            }

            //Chain to the response processor
            input.m_effect = context.Convert<MaterialContent, MaterialContent>(mat_effect, "EngineMaterialProcessor");

            return input;            
        }
    }
}
