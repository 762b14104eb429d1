/*
 * Serializes a CarSettings object field by field into the compiled content file and names
 * CarSettingsReader as the runtime type that reads it back. The stream holds no field names, so
 * the reader has to consume the values in exactly this order and with the same types; adding,
 * removing or reordering a write changes the format.
 */
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;
using EvSharedStruct;

namespace EvPipeline
{
    [ContentTypeWriter ]
    public class CarSettingsWriter : ContentTypeWriter<CarSettings>
    {

        /// <summary>
        /// Each Write call picks its overload from the field's type, so changing a field's type in
        /// CarSettings also changes the bytes written here.
        /// </summary>
        protected override void Write( ContentWriter output, CarSettings value )
        {
            output.Write( value.m_CarShapeFilePath );
            output.Write( value.m_CarMass );
            output.Write( value.m_CarMaxSpeed );
            output.Write( value.m_CarAcceleration );
            output.Write( value.m_CarTurningAngle );
            output.Write( value.m_CarGrip );
            output.Write( value.m_CarMaxThrust );
            output.Write( value.m_CarBoost );

            
            output.Write( value.m_CarEmitterReactor );
            output.Write( value.m_CarEmitterReactor2 );

            output.Write( value.m_CarReactorSystem );

            output.Write( value.m_CarFriction );
            output.Write( value.m_CarRestitution );
            output.Write( value.m_CarBoundingBox );

        }


        public override string GetRuntimeReader( TargetPlatform targetPlatform )
        {
            return typeof( CarSettingsReader ).AssemblyQualifiedName;
        }
    }
}
