/*
 * Writes an EvSpaceGameShipSettings as world matrix, side and type, and names
 * EvSpaceGameShipSettingsReader, which must read those three values in the same order.
 */
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

using EvSharedStruct;

namespace EvPipeline
{
  [ContentTypeWriter]
  public class EvSpaceGameShipSettingsWriter : ContentTypeWriter<EvSpaceGameShipSettings>
  {

    override protected void Write( ContentWriter output, EvSpaceGameShipSettings value)
    {
        output.Write( value.WORLD_MATRIX  );
        output.Write( value.SIDE          );
        output.Write( value.TYPE          );
    } 


    //Get the name of the task that will handle this at runtime
    public override string GetRuntimeReader(TargetPlatform targetPlatform)
    {
            // The reader is resolved by its assembly-qualified name, so it need not sit in this
            // pipeline assembly.
            return typeof(EvSpaceGameShipSettingsReader).AssemblyQualifiedName;
    }
  }
}
