/*
 * Loads XML text from Unity resources or from the data folder and parses it, either into an
 * XmlDocument or, through XmlSerializer, into a typed object.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

namespace Unity3dAzure.StorageServices
{
    public class XMLHelper
    {
        public static XmlDocument LoadResourceDocument(string filename)
        {
            string text = LoadResourceText(filename);
            XmlDocument doc = new XmlDocument();
            // With no resolver, external entities and DTDs that the text references are not
            // fetched.
            doc.XmlResolver = null;
            doc.LoadXml(text);
            return doc;
        }
 
        public static string LoadResourceText(string filename)
        {
            // Resources.Load returns null for an unknown name, and reading .text then throws
            // NullReferenceException.
            TextAsset txt = (TextAsset)Resources.Load(filename);
            return txt.text;
        }

        public static string LoadAsset(string filepath, string extension = ".xml")
        {
            string path = Path.Combine(Application.dataPath, filepath + extension);

            return File.ReadAllText(path);
        }

        public static T FromXml<T>(string xml) where T : class
        {
            var serializer = new XmlSerializer(typeof(T));

            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
            using (var reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
            {
                // Returns null when the deserialized object is not a T.
                return serializer.Deserialize(reader) as T;
            }
        }
    }
}
