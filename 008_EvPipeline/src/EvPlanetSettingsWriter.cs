/*
 * Writes an EvPlanetSettings as its world matrix followed by its file name, and names
 * EvPlanetSettingsReader to read them back in that order.
 */
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

using EvSharedStruct;

namespace EvPipeline
{
  [ContentTypeWriter]
  public class EvPlanetSettingsWriter : ContentTypeWriter<EvPlanetSettings>
  {

    override protected void Write( ContentWriter output, EvPlanetSettings value)
    {
        output.Write( value.WORLD_MATRIX  );
        output.Write( value.FILE_NAME  );
    } 


    //Get the name of the task that will handle this at runtime
    public override string GetRuntimeReader(TargetPlatform targetPlatform)
    {
            // The runtime loader finds the reader through this assembly-qualified name.
            return typeof(EvPlanetSettingsReader).AssemblyQualifiedName;
    }
  }
}
