/*
 * Writes a MotherShipSettings as side, life and main fire cooldown, then four lists of laser
 * positions in the order up, down, left and right. It names MotherShipSettingsReader as its
 * runtime reader.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

using EvSharedStruct;

namespace EvPipeline
{
  [ContentTypeWriter]
  public class MotherShipSettingsWriter : ContentTypeWriter<MotherShipSettings>
  {

    override protected void Write( ContentWriter output, MotherShipSettings value)
    {
      output.Write( value.m_ship_side              );
      output.Write( value.m_ship_life              );
      output.Write( value.m_ship_main_fire_cooldown);
      // The lists go through WriteObject so each can hold any number of Vector3 points. The reader
      // must read four List<Vector3> objects back in this same up, down, left, right order.
      output.WriteObject <List <Microsoft.Xna.Framework.Vector3> >  ( value.m_ship_up_lasers   );
      output.WriteObject <List <Microsoft.Xna.Framework.Vector3> >  ( value.m_ship_down_lasers );
      output.WriteObject <List <Microsoft.Xna.Framework.Vector3> >  ( value.m_ship_left_lasers );
      output.WriteObject <List <Microsoft.Xna.Framework.Vector3> >  ( value.m_ship_right_lasers);
    } 


    //Get the name of the task that will handle this at runtime
    public override string GetRuntimeReader(TargetPlatform targetPlatform)
    {
            return typeof(MotherShipSettingsReader).AssemblyQualifiedName;
    }
  }

}
