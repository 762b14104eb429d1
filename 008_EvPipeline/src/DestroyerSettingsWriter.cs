/*
 * Writes a DestroyerSettings field by field into compiled content and names
 * DestroyerSettingsReader as its runtime reader. Nothing marks where one value ends, so the reader
 * must take the same fields in the same order and with the same types. The first nine values and
 * the last four carry the same field names as in the other ship writers. Between them the
 * destroyer has its own weapon and reactor layout.
 */
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

using EvSharedStruct;

namespace EvPipeline
{
  [ContentTypeWriter]
  public class DestroyerSettingsWriter : ContentTypeWriter<DestroyerSettings>
  {

    override protected void Write( ContentWriter output, DestroyerSettings value)
    {
      //intermediate serialization
        output.Write( value.m_ship_side                     );
        output.Write( value.m_ship_life                     );
        output.Write( value.m_ship_mass                     );
        output.Write( value.m_ship_thrust                   );
        output.Write( value.m_ship_max_speed                );
        output.Write( value.m_ship_turning_coefficient      );
        output.Write( value.m_ship_main_fire_cooldown       );
        output.Write( value.m_ship_auxiliary_fire_cooldown  );
        output.Write( value.m_ship_max_rockets              );

        // Unlike the cruiser, there is a single laser and rocket, then four numbered reactors and
        // one reactor particle value.
        output.Write( value.m_ship_laser                    );
        output.Write( value.m_ship_rocket                   );
        output.Write( value.m_ship_reactor1                 );
        output.Write( value.m_ship_reactor2                 );
        output.Write( value.m_ship_reactor3                 );
        output.Write( value.m_ship_reactor4                 );
        output.Write( value.m_ship_reactor_particles        );

        output.Write( value.m_ship_inside_view              );
        output.Write( value.m_ship_near_view                );
        output.Write( value.m_ship_far_view                 );
        output.Write( value.m_ship_zoom                     );


    } 


    //Get the name of the task that will handle this at runtime
    public override string GetRuntimeReader(TargetPlatform targetPlatform)
    {
            // The loader finds the reader through this assembly-qualified name.
            return typeof(DestroyerSettingsReader).AssemblyQualifiedName;
    }
  }

}
