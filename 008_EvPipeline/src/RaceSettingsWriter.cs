/*
 * Writes a RaceSettings as file name, skybox, lap count, checkpoint count and race name, and names
 * RaceSettingsReader, which must read them in that same order.
 */
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;


using EvSharedStruct;

namespace EvPipeline
{
  [ContentTypeWriter]
  public class RaceSettingsWriter : ContentTypeWriter<RaceSettings>
  {

    override protected void Write( ContentWriter output, RaceSettings value)
    {
        // No field is labeled in the output, so moving any of these five writes shifts what the
        // reader gets.
        output.Write( value.m_RaceFileName  );
        output.Write( value.m_RaceSkybox    );
        output.Write( value.m_RaceNbLap     );
        output.Write( value.m_RaceNbCheckpoints  );
        output.Write( value.Race_Name       );
    } 


    //Get the name of the task that will handle this at runtime
    public override string GetRuntimeReader(TargetPlatform targetPlatform)
    {
            return typeof(RaceSettingsReader).AssemblyQualifiedName;
    }
  }
}
