/*
 * Asteroid placement data, a world matrix and a model file name, together with the content reader
 * that rebuilds it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace EvSharedStruct
{
    public class EvAsteroidSettings
    {
        public Matrix WORLD_MATRIX = Matrix.Identity;
        public string FILE_NAME = "";
    }

    public class EvAsteroidSettingsReader : ContentTypeReader<EvAsteroidSettings>
    {
        protected override EvAsteroidSettings Read(ContentReader input, EvAsteroidSettings existingInstance)
        {
            EvAsteroidSettings l_result = new EvAsteroidSettings();

            // The matrix must come before the string, matching the order the writer stored them
            // in.
            l_result.WORLD_MATRIX = input.ReadMatrix();
            l_result.FILE_NAME = input.ReadString();

            return l_result;
        }
    }

}
