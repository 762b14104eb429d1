/*
 * Writes WipeZeroSettings as three nested objects (race info, championship info and car info),
 * each through WriteObject so that its own writer serializes it. WipeZeroSettingsReader, returned
 * by GetRuntimeReader, has to read them in the same order.
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;
using EvPipeline;
using EvSharedStruct;

namespace EvPipeline
{
    [ContentTypeWriter]
    public class WipeZeroSettingsWriter : ContentTypeWriter<WipeZeroSettings>
    {
        protected override void Write(ContentWriter output, WipeZeroSettings value)
        {
            output.WriteObject( value.m_races_info );
            output.WriteObject( value.m_championship_info );
            output.WriteObject( value.m_car_info );
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return typeof ( WipeZeroSettingsReader ).AssemblyQualifiedName;
        }
    }
}
