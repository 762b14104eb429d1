/*
 * Writes a PassSettings as its single list of Vector3 pass points, and names PassSettingsReader to
 * load it back.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;


using EvSharedStruct;

namespace EvPipeline
{
  [ContentTypeWriter]
  public class PassSettingsWriter : ContentTypeWriter<PassSettings>
  {

    /// <summary>
    /// The whole record is one List&lt;Vector3&gt; written with WriteObject, so the reader must
    /// read back one object of that type.
    /// </summary>
    override protected void Write( ContentWriter output, PassSettings value)
    {
        //intermediate serialization

        output.WriteObject <List <Microsoft.Xna.Framework.Vector3> >  ( value.m_pass_points);
    } 


    //Get the name of the task that will handle this at runtime
    public override string GetRuntimeReader(TargetPlatform targetPlatform)
    {
            return typeof(PassSettingsReader).AssemblyQualifiedName;
    }
  }
}
