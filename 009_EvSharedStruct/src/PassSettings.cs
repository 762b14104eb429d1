/*
 * A list of pass points and the content reader that loads it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace EvSharedStruct
{
    public class PassSettings
    {
        public List<Vector3> m_pass_points;
    }

    public class PassSettingsReader : ContentTypeReader<PassSettings>
    {
        protected override PassSettings Read(ContentReader input, PassSettings existingInstance)
        {
            PassSettings l_result = new PassSettings();

            // The whole list is read in one ReadObject call, which works only if the writer stored
            // it as a single object rather than as separate points.
            l_result.m_pass_points = input.ReadObject<List<Vector3>>();

            return l_result;
        }
    }
}
