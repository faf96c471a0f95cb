using System.IO;
using System.Xml.Serialization;

namespace Seldavex.Lordevan.Atlas
{
    /// <summary>
    /// Turns the program's records into the XML text the host database platform keeps for them.
    /// </summary>
    internal static class XmlText
    {
        public static string Serialize(XmlSerializer serializer, object item)
        {
            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer, item);
                return writer.ToString();
            }
        }

        public static T Deserialize<T>(XmlSerializer serializer, string text)
        {
            using (var reader = new StringReader(text))
            {
                return (T)serializer.Deserialize(reader);
            }
        }
    }
}
