/*
 * Converts License objects, or any other type, to and from XML with XmlSerializer. Every Save in
 * Serializer ends in the Stream overload, and every Load ends in the Stream overload. File, byte
 * array and string inputs are first wrapped in a FileStream or MemoryStream. License carries two
 * strings, LicenseTerms and Signature, and its Save and Load methods forward to Serializer.
 */
using System.Text;
using System.IO;
using System.Xml.Serialization;

namespace SemanticSearch.TreeRefiner
{
    static class Serializer
    {
        static XmlSerializer getSerializer<T>()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            return serializer;
        }

        public static void Save<T>(T o, string fileName)
        {
            // FileMode.Create overwrites an existing file, truncating it before writing.
            using (FileStream fs = System.IO.File.Open(fileName, FileMode.Create))
            {
                Save(o, fs);
            }
        }

        public static void Save<T>(T o, Stream stream)
        {
            getSerializer<T>().Serialize(stream, o);
        }

        public static byte[] Save<T>(T o)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                Save(o, ms);
                // ToArray copies the buffer out before the using block disposes the MemoryStream.
                return ms.ToArray();
            }
        }

        public static string Save<T>(T o, System.Text.Encoding encoding)
        {
            return encoding.GetString(Save(o));
        }

        public static T Load<T>(Stream stream)
        {
            return (T)getSerializer<T>().Deserialize(stream);
        }

        public static License Load(string xmldata)
        {
            return Serializer.Load<License>(xmldata);
        }

        public static T Load<T>(FileInfo file)
        {
            // FileMode.Open requires the file to exist and throws otherwise.
            using (FileStream fs = file.Open(FileMode.Open))
            {                
                return Load<T>(fs);
            }
        }

        public static T Load<T>(byte[] data)
        {
            using (MemoryStream ms = new MemoryStream(data))
            {
                return Load<T>(ms);
            }
        }

        public static T Load<T>(string data)
        {
            // The string is converted to bytes with ASCII, so any non-ASCII character becomes '?'
            // before the XML is parsed.
            return Load<T>(System.Text.ASCIIEncoding.ASCII.GetBytes(data));
        }

    }

    public class License
    {
        public string LicenseTerms { get; set; }
        public string Signature { get; set; }

        public void Save(string fileName)
        {
            Serializer.Save(this, fileName);
        }
        public void Save(System.IO.Stream stream)
        {
            Serializer.Save(this, stream);
        }
        public static License Load(string xmldata)
        {
            return Serializer.Load<License>(xmldata);
        }

        public static License Load(System.IO.Stream data)
        {
            return Serializer.Load<License>(data);
        }
    }
}
