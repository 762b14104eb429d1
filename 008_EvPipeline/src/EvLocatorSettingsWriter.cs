/*
 * Writes an EvLocatorSettings as yaw, pitch, roll and then position, and names
 * EvLocatorSettingsReader as the type that reads them back in that same order.
 */
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

using EvSharedStruct;

namespace EvPipeline
{
  [ContentTypeWriter]
  public class EvLocatorSettingsWriter : ContentTypeWriter<EvLocatorSettings>
  {

    override protected void Write( ContentWriter output, EvLocatorSettings value)
    {
        // Swapping the angle order here without the reader would load yaw as pitch or roll.
        output.Write( value.YAW  );
        output.Write( value.PITCH  );
        output.Write( value.ROLL  );
        output.Write( value.POSITION  );
    } 


    //Get the name of the task that will handle this at runtime
    public override string GetRuntimeReader(TargetPlatform targetPlatform)
    {
            return typeof(EvLocatorSettingsReader).AssemblyQualifiedName;
    }
  }
}
