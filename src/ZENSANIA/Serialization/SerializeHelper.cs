/*
 * Turns objects into text or bytes: XmlSerializer gives a value's XML for a given type as a
 * string, and SerializeHelper writes an object with BinaryFormatter and reads such bytes back.
 * Deserialize expects bytes that Serialize produced.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace ZENSANIA.Serialization
{
    public static class XmlSerializer
    {
        public static string Serialize(Type type, object value)
        {
            using (StringWriter writer = new StringWriter())
            {
                new System.Xml.Serialization.XmlSerializer(type).Serialize(writer, value);
                return writer.ToString();
            }
        }
    }

    /// <summary>
    /// Binary form of the objects that travel between the library and the server.
    /// </summary>
    public static class SerializeHelper
    {
        public static byte[] Serialize(object value)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, value);
                // ToArray copies only the bytes written, not the stream's whole internal buffer,
                // so the array's length is the exact serialized size.
                return ms.ToArray();
            }
        }

        public static object Deserialize(byte[] data)
        {
            using (MemoryStream ms = new MemoryStream(data))
            {
                // The serialized object's types must be loadable in this process, or
                // BinaryFormatter throws while reading.
                return new BinaryFormatter().Deserialize(ms);
            }
        }
    }
}
