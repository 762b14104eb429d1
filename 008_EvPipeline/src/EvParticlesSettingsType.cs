#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;
using System.Xml.Serialization;
#endregion
#region Using Statements
using EvSharedStruct;
#endregion
namespace EvPipeline
{
    #region XML Import Types
    // These classes mirror the structures used by the shared XML file.
    public class EvParticlesSettingsContent
    {
        /// <summary>
        /// Excluded from XML import and filled in later by processing, so the source XML never sets
        /// the effect or technique.
        /// </summary>
        [ContentSerializerIgnore]
        public MaterialContent m_effect;
        [ContentSerializerIgnore]
        public string m_technique_name;
        public string TEXTURE_NAME;
        /// <summary>
        /// These defaults apply to any field the XML leaves out; for example, a file with no key
        /// times gets 0.3 and 0.7 inside a lifetime of 1.
        /// </summary>
        public int MAX_PARTICLES = 100;
        public float LIFE_TIME = 1f;
        public float LIFE_TIME_RANDOMNESS;
        public float KEY_1_TIME = 0.3f;
        public float KEY_2_TIME = 0.7f;
        public float EMITTER_VELOCITY_FACTOR = 1f;
        public float MIN_YAW;
        /// <summary>
        /// The yaw and pitch ranges default to the full circle, so by default particles leave in
        /// every direction.
        /// </summary>
        public float MAX_YAW = MathHelper.TwoPi;
        public float MIN_PITCH;
        public float MAX_PITCH = MathHelper.TwoPi;
        public float DISTANCE_FROM_EMITER_CENTER;
        public float MIN_SPEED = 1f;
        public float MAX_SPEED = 1f;
        public Vector3 ACCELERATION = Vector3.Zero;
        public Vector4 START_COLOR = Color.White.ToVector4();
        public Vector4 KEY_ONE_COLOR = Color.White.ToVector4();
        public Vector4 KEY_TWO_COLOR = Color.White.ToVector4();
        public Vector4 END_COLOR = Color.White.ToVector4();
        public float END_VELOCITY_FACTOR;
        public float MIN_START_SIZE = 10f;
        public float MAX_START_SIZE = 10f;
        public float MIN_END_SIZE = 10f;
        public float MAX_END_SIZE = 10f;
        public float MIN_ROTATE_SPEED;
        public float MAX_ROTATE_SPEED;
        public Blend SOURCE_BLEND = Blend.SourceAlpha;
        public Blend DESTINATION_BLEND = Blend.InverseSourceAlpha;
        public float PARTICLE_PERIOD = 0.1f;
        public float EMMISION_DURATION = 1f;
        public float EMMITER_LIFE_TIME = 1f;
        public bool LOOPING_EMMITER = true;
    }
    #endregion // Import Data
    #region Content Writer
    /// <summary>
    /// A Custom content writer for our particle effect.
    /// </summary>
    /// <remarks>
    /// The content writer handles the serialization of the processed data to binary. 
    /// In addition ot translating our xml based format, we also validate that key
    /// time values are organized in a logical order.
    /// </remarks>
    [ContentTypeWriter]
    class EvParticlesSettingsWriter : ContentTypeWriter<EvParticlesSettingsContent>
    {
        /// <summary>
        /// Here we write out the processed particle effect data to a binary file.
        /// </summary>
        /// <remarks>
        /// Make sure that you write out data in the same order that it is 
        /// read in the EvParticlesSettingsReader!
        /// </remarks>
        protected override void Write(ContentWriter output, EvParticlesSettingsContent value)
        {
            // Key times must stay ordered with KEY_1_TIME <= KEY_2_TIME <= LIFE_TIME; equal values
            // pass, and a violation stops the build rather than producing bad color keys at run
            // time.
            if (value.KEY_1_TIME > value.KEY_2_TIME)
                throw new InvalidContentException("KEY_1_TIME value is greater than KEY_2_TIME value");
            if (value.KEY_1_TIME > value.LIFE_TIME)
                throw new InvalidContentException("KEY_1_TIME value is greater than the particle LIFE_TIME value");
            if (value.KEY_2_TIME > value.LIFE_TIME)
                throw new InvalidContentException("KEY_2_TIME value is greater than the particle LIFE_TIME value");
            // Emission cannot outlast the emitter, so EMMISION_DURATION must be <=
            // EMMITER_LIFE_TIME.
            if (value.EMMISION_DURATION > value.EMMITER_LIFE_TIME )
                throw new InvalidContentException("EMMISION_DURATION value is greater than the EMMITER_LIFE_TIME value");

            // Only a subset of the imported fields is written, so texture name, colors, sizes,
            // rotation, acceleration, key times and LIFE_TIME_RANDOMNESS do not reach the compiled
            // file, and EvParticlesSettingsReader must match exactly this field list and order.
            output.WriteObject(value.m_effect);
            output.Write( value.m_technique_name);
            output.Write( value.MAX_PARTICLES);
            output.Write( value.LIFE_TIME );
            output.Write( value.EMITTER_VELOCITY_FACTOR );
            output.Write( value.MIN_YAW );
            output.Write( value.MAX_YAW);
            output.Write( value.MIN_PITCH );
            output.Write( value.MAX_PITCH);
            output.Write( value.DISTANCE_FROM_EMITER_CENTER );
            output.Write( value.MIN_SPEED );
            output.Write( value.MAX_SPEED );
            // Blend values are written as objects, so the reader must read them back with
            // ReadObject rather than as raw integers.
            output.WriteObject( value.SOURCE_BLEND );
            output.WriteObject( value.DESTINATION_BLEND );
            output.Write( value.PARTICLE_PERIOD );
            output.Write( value.EMMISION_DURATION );
            output.Write( value.EMMITER_LIFE_TIME );
            output.Write( value.LOOPING_EMMITER );
        }

        /// <summary>
        /// We tell the content pipeline build the writer in the game
        /// pipeline which is used to write out binary content build by
        /// this writer.
        /// </summary>
        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return typeof(EvParticlesSettingsReader).AssemblyQualifiedName;
        }
        #endregion
    }
}
