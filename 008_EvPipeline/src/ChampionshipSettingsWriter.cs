/*
 * Writes a ChampionshipSettings into compiled content as its list of race names, and names the
 * reader type that loads it back at runtime.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;


using EvSharedStruct;

namespace EvPipeline
{
  [ContentTypeWriter]
  public class ChampionshipSettingsWriter : ContentTypeWriter<ChampionshipSettings>
  {

    override protected void Write( ContentWriter output, ChampionshipSettings value)
    {
        //intermediate serialization
        output.WriteObject<List<String>>( value.m_ChampionshipRacesNames  );

    } 


    //Get the name of the task that will handle this at runtime
    public override string GetRuntimeReader(TargetPlatform targetPlatform)
    {
            // The runtime loader finds ChampionshipSettingsReader through this assembly-qualified
            // name.
            return typeof(ChampionshipSettingsReader).AssemblyQualifiedName;
    }
  }

}
