/*
 * Writes the engine's EvEngineSettings as one flat sequence and names EvEngineSettingsReader to
 * read it back. The sequence holds the full-screen flag, the font spacings, the window and editor
 * panel positions, and the editor speeds. The reader must consume them in the same order, since
 * nothing in the output labels a value.
 */
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

using EvSharedStruct;

namespace EvPipeline
{
  [ContentTypeWriter]
  public class EvEngineSettingsWriter : ContentTypeWriter<EvEngineSettings>
  {

    override protected void Write( ContentWriter output, EvEngineSettings value)
    {
      output.Write( value.m_full_screen           );
      output.Write( value.FONT_0_SPACING          );
      output.Write( value.FONT_1_SPACING          );
      // Each position is written as its X value then its Y value, and the game size as width then
      // height.
      output.Write( value.X_POS                   );
      output.Write( value.Y_POS                   );
      output.Write( value.GAME_WIDTH              );
      output.Write( value.GAME_HEIGHT             );
      output.Write( value.EDITOR_POS_X            );
      output.Write( value.EDITOR_POS_Y            );
      output.Write( value.OPTION_POS_X            );
      output.Write( value.OPTION_POS_Y            );
      output.Write( value.COMMAND_POS_X           );
      output.Write( value.COMMAND_POS_Y           );
      output.Write( value.PROPERTY_POS_X          );
      output.Write( value.PROPERTY_POS_Y          );
      output.Write( value.TREE_VIEW_POS_X         );
      output.Write( value.TREE_VIEW_POS_Y         );
                                                    
      // The two editor speeds are the last values written.
      output.Write( value.EDITOR_CAMERA_SPEED     );
      output.Write( value.EDITOR_MOVE_OBJECT_SPEED);
    } 


    //Get the name of the task that will handle this at runtime
    public override string GetRuntimeReader(TargetPlatform targetPlatform)
    {
            // The loader resolves the reader from this assembly-qualified name.
            return typeof(EvEngineSettingsReader).AssemblyQualifiedName;
    }
  }

}
