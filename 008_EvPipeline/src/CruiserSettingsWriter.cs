/*
 * Writes every field of a CruiserSettings into compiled content, one after another, and points the
 * runtime at CruiserSettingsReader to load it. The output carries no field names or markers. The
 * reader must therefore read the same fields, with the same types, in exactly this order. Adding,
 * removing or reordering a Write here without the same change in the reader shifts every later
 * value.
 */
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

using EvSharedStruct;

namespace EvPipeline
{
  [ContentTypeWriter]
  public class CruiserSettingsWriter : ContentTypeWriter<CruiserSettings>
  {

    /// <summary>
    /// Each Write call picks the ContentWriter overload for that field's type, so changing a
    /// field's type in EvSharedStruct changes what the reader has to read.
    /// </summary>
    override protected void Write( ContentWriter output, CruiserSettings value)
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

        // The lasers follow the shared values: one main laser, then four left and four right in
        // numbered order.
        output.Write( value.m_ship_main_laser               );

        output.Write( value.m_ship_left_laser1              );
        output.Write( value.m_ship_left_laser2              );
        output.Write( value.m_ship_left_laser3              );
        output.Write( value.m_ship_left_laser4              );

        output.Write( value.m_ship_right_laser1             );
        output.Write( value.m_ship_right_laser2             );
        output.Write( value.m_ship_right_laser3             );
        output.Write( value.m_ship_right_laser4             );

        output.Write( value.m_ship_rocket                   );

        // One big reactor and two little ones come next, followed by a trail value for each
        // reactor size.
        output.Write( value.m_ship_big_reactor              );
        output.Write( value.m_ship_little_reactor1          );
        output.Write( value.m_ship_little_reactor2          );

        output.Write( value.m_ship_big_reactor_trail_system );
        output.Write( value.m_ship_little_reactor_trail_system);

        // The three views and the zoom are the last values written for a cruiser.
        output.Write( value.m_ship_inside_view              );
        output.Write( value.m_ship_near_view                );
        output.Write( value.m_ship_far_view                 );
        output.Write( value.m_ship_zoom                     );


    } 


    //Get the name of the task that will handle this at runtime
    public override string GetRuntimeReader(TargetPlatform targetPlatform)
    {
            // An assembly-qualified name lets the loader locate the reader even when it lives in a
            // different assembly from this pipeline.
            return typeof(CruiserSettingsReader).AssemblyQualifiedName;
    }
  }

}
