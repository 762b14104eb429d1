/*
 * Holds shared constants: the gravity and force coefficients and the save-file path under the
 * title location.
 */
#region using statements

using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

#endregion

namespace Calvovio.EvHelpers
{
    public static class WipeZeroHelper
    {
        #region Constants

        public static readonly float m_gravity_coefficient = 10.0f;
        public static readonly string m_saved_data_path = Path.Combine(StorageContainer.TitleLocation, "Save.xml");
        public static readonly float m_force_coefficient = 16.0f;
        #endregion
    }
}
