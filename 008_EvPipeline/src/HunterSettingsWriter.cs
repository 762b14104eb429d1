/*
 * Writes a HunterSettings into compiled content as a flat, unlabeled run of values and names
 * HunterSettingsReader to read it back. The reader must take the same fields, with the same types,
 * in this exact order. Any change here needs the same change there.
 */
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

using EvSharedStruct;

namespace EvPipeline
{
  [ContentTypeWriter]
  public class HunterSettingsWriter : ContentTypeWriter<HunterSettings>
  {

    override protected void Write( ContentWriter output, HunterSettings value)
    {
        output.Write( value.m_ship_side                     );
        output.Write( value.m_ship_life                     );
        output.Write( value.m_ship_mass                     );
        output.Write( value.m_ship_thrust                   );
        output.Write( value.m_ship_max_speed                );
        output.Write( value.m_ship_turning_coefficient      );
        output.Write( value.m_ship_main_fire_cooldown       );
        output.Write( value.m_ship_auxiliary_fire_cooldown  );
        output.Write( value.m_ship_max_rockets              );

        // Between the shared flight values and the views come two lasers, two rockets, one reactor
        // and its particle value, in that order.
        output.Write( value.m_ship_laser1                   );
        output.Write( value.m_ship_laser2                   );
        output.Write( value.m_ship_rocket1                  );
        output.Write( value.m_ship_rocket2                  );
        output.Write( value.m_ship_reactor                  );
        output.Write( value.m_ship_reactor_particles        );


        output.Write( value.m_ship_inside_view              );
        output.Write( value.m_ship_near_view                );
        output.Write( value.m_ship_far_view                 );
        output.Write( value.m_ship_zoom                     );
    } 


    //Get the name of the task that will handle this at runtime
    public override string GetRuntimeReader(TargetPlatform targetPlatform)
    {
            // The loader locates the reader through this assembly-qualified name.
            return typeof(HunterSettingsReader).AssemblyQualifiedName;
    }
  }

}
