using System;
using System.IO;
using System.Xml.Serialization;
namespace Calvovio.EvSettings
{
    /// <summary>
    /// Derived classes hold public fields that XmlSerializer writes and reads; the type passed in
    /// should be the concrete subclass.
    /// </summary>
    public abstract class EvSettings
    {
        /// <summary>
        /// Very simple save method using xml, settins doesn't need any optimisation
        /// </summary>

        public void Save(string a_filename, Type a_class_type)
        {
            try
            {
                Stream l_stream = File.Create(a_filename);
                XmlSerializer l_serializer = new XmlSerializer(a_class_type);
                // Serializes this object as a_class_type, so a_class_type must be this instance's
                // type or one of its base types.
                l_serializer.Serialize(l_stream, this);
                l_stream.Close();
            }
            catch (System.Exception e)
            {
                // Every failure is swallowed, so a failed save leaves no sign of it to the caller.
                string l_error_msg = e.Message;
            }
        }

        /// <summary>
        /// Very simple load method using xml
        /// </summary>
        /// <param name="filename">file name</param>
        /// <returns>loaded settings. Return null if setting file include error</returns>
        public static object Load(string filename, Type a_class_type)
        {
            // Check to see if the save exists (no need for exception handling)
            if (File.Exists(filename))
            {
                try
                {
                    // Open the file
                    using (Stream stream = File.OpenRead(filename))
                    {
                        // Read the data from the file
                        XmlSerializer serializer = new XmlSerializer(a_class_type);
                        // Only InvalidOperationException, which XmlSerializer raises for malformed
                        // content, is caught; IO errors reach the caller.
                        object l_ret_val = serializer.Deserialize(stream);
                        // Return the old/new settings
                        return l_ret_val;
                    }
                }
                catch (InvalidOperationException e)
                {
                    // cannot be deserialized
                    string l_error_msg = e.Message;
                }
            }
            // null means either no file or unreadable content; callers then keep the defaults.
            return null;
        }
    }
}
