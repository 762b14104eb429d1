/*
 * Writes an EvTurboSettings as nothing but its world matrix, and names EvTurboSettingsReader as
 * the runtime type that reads it.
 */
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

using EvSharedStruct;

namespace EvPipeline
{
  [ContentTypeWriter]
  public class EvTurboSettingsWriter : ContentTypeWriter<EvTurboSettings>
  {

    override protected void Write( ContentWriter output, EvTurboSettings value)
    {
        output.Write( value.WORLD_MATRIX  );
    } 


    //Get the name of the task that will handle this at runtime
    public override string GetRuntimeReader(TargetPlatform targetPlatform)
    {
      // The loader looks up the reader by this assembly-qualified name.
      return typeof(EvTurboSettingsReader).AssemblyQualifiedName;
    }
  }
}
