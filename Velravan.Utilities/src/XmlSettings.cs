/*
 * Writes an object of type T to an XML file with XmlSerializer and reads it back. Saving replaces
 * any existing file.
 */
using System.IO;
using System.Xml.Serialization;

namespace Velravan.Utilities {
    /// <summary>
    /// Reads and writes settings objects as XML.
    /// </summary>
    public static class XmlSettings {
        public static T loadXml<T>(string file) {
            using (FileStream fs = File.OpenRead(file)) {
                return (T)new XmlSerializer(typeof(T)).Deserialize(fs);
            }
        }

        public static void saveXml<T>(T obj, string file) {
            // The full path is resolved first, so a bare file name yields the current folder. That
            // folder is created if it is missing.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
            using (FileStream fs = File.Create(file)) {
                new XmlSerializer(typeof(T)).Serialize(fs, obj);
            }
        }
    }
}
