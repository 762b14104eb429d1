// Stand-in for Microsoft.Xna.Framework.Storage (Xbox-only XNA namespace, not in MonoGame): see README.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    /// <summary>
    /// A storage device (XNA 3.1 API): always connected, its containers are folders under the
    /// user's local application data.
    /// </summary>
    public sealed class StorageDevice
    {
        #region Construction
        /// <summary>
        /// Devices come from Guide.EndShowStorageDeviceSelector.
        /// </summary>
        internal StorageDevice()
        {
        }
        #endregion

        #region Members
        /// <summary>
        /// Always true.
        /// </summary>
        public bool IsConnected
        {
            get { return true; }
        }

        /// <summary>
        /// Opens the folder of a title (created when missing) under the user's local application data.
        /// </summary>
        public StorageContainer OpenContainer(string a_title_name)
        {
            string l_root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            string l_path = System.IO.Path.Combine(l_root, a_title_name);
            Directory.CreateDirectory(l_path);
            return new StorageContainer(l_path);
        }
        #endregion
    }

    /// <summary>
    /// A title's storage folder (XNA 3.1 API).
    /// </summary>
    public class StorageContainer : IDisposable
    {
        #region Fields
        private string m_path;
        #endregion

        #region Construction
        /// <summary>
        /// Containers come from StorageDevice.OpenContainer.
        /// </summary>
        internal StorageContainer(string a_path)
        {
            m_path = a_path;
        }
        #endregion

        #region Members
        /// <summary>
        /// The program's folder.
        /// </summary>
        public static string TitleLocation
        {
            get { return AppContext.BaseDirectory; }
        }

        /// <summary>
        /// The container's folder.
        /// </summary>
        public string Path
        {
            get { return m_path; }
        }

        /// <summary>
        /// Closes the container; files are written directly, so there is nothing to flush.
        /// </summary>
        public void Dispose()
        {
        }
        #endregion
    }
}
