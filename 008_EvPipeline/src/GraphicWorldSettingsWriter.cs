/*
 * Serializes EvGraphicWorldSettings for the content pipeline. The lighting values and the sky box
 * name are written directly, then the object lists, the mother ship, the height map and the
 * locators go through WriteObject. EvGraphicWorldSettingsReader, named by GetRuntimeReader, has to
 * read them back in this same order.
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;
using EvSharedStruct;

namespace EvPipeline
{
    [ContentTypeWriter]
    public class GraphicWorldSettingsWriter : ContentTypeWriter<EvGraphicWorldSettings>
    {
        protected override void Write(ContentWriter output, EvGraphicWorldSettings value)
        {

            output.Write(value.DIRECTIONAL_COLOR);
            output.Write(value.DIRECTIONAL_DIRECTION);
            output.Write(value.SKY_COLOR);
            output.Write(value.GROUND_COLOR);
            output.Write(value.HEMI_DIRECTION);
            output.Write(value.LIGHT_POSITION);
            output.Write(value.SKY_BOX_NAME);

            // WriteObject, unlike Write, records which type writer handled the value, so the
            // reader can rebuild these nested objects with their own readers; each of these types
            // needs a writer the pipeline can find.
            output.WriteObject(value.BACKGROUND_OBJECTS_LIST);
            output.WriteObject(value.ASTEROIDS_LIST);
            output.WriteObject(value.PLANETS_LIST);
            output.WriteObject(value.AI_SHIP_LIST);
            output.WriteObject(value.MOTHER_SHIP);
            output.WriteObject(value.HEIGHT_MAP);
            output.WriteObject(value.TURBO_OBJECTS_LIST);
            output.WriteObject(value.STARTING_BLOCK_OBJECTS_LIST);
            output.WriteObject(value.AVATAR_OBJECTS_LIST);
            output.WriteObject(value.LOCATOR_LIST);
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return typeof(EvGraphicWorldSettingsReader).AssemblyQualifiedName;
        }
    }
}
