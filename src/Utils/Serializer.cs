using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Utils
{
    /// <summary>
    /// Reads and writes objects as XML (XmlSerializer), plain or in the profile files' byte
    /// encoding. Load methods throw when the file is missing or the data does not parse; the
    /// callers catch that and fall back to defaults.
    /// </summary>
    public static class Serializer
    {
        public enum EncryptionType
        {
            /// <summary>
            /// Plain UTF-8 XML.
            /// </summary>
            None,

            /// <summary>
            /// The UTF-8 XML (no BOM) with byte i XOR-ed with (0x5A + 31 * i) mod 256. The rule is
            /// its own reverse.
            /// </summary>
            Byte
        }

        private static readonly Encoding Utf8 = new UTF8Encoding(false);

        public static T Load<T>(string file, EncryptionType encryption)
        {
            return Deserialize<T>(Encode(File.ReadAllBytes(file), encryption));
        }

        /// <summary>
        /// Writes the file; a missing folder is created.
        /// </summary>
        public static void Save<T>(T obj, string file, EncryptionType encryption)
        {
            var directory = Path.GetDirectoryName(file);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            File.WriteAllBytes(file, Encode(Serialize(obj), encryption));
        }

        /// <summary>
        /// For Byte the text holds one encoded byte per character (code points 0-255).
        /// </summary>
        public static T LoadFromText<T>(string text, EncryptionType encryption)
        {
            if (encryption == EncryptionType.None)
            {
                using (var reader = new StringReader(text))
                {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                }
            }
            return Deserialize<T>(Encode(Encoding.Latin1.GetBytes(text), encryption));
        }

        /// <summary>
        /// Bytes in the Byte encoding, as the config server sends them.
        /// </summary>
        public static T LoadFromBinary<T>(byte[] data)
        {
            return Deserialize<T>(Encode(data, EncryptionType.Byte));
        }

        private static byte[] Serialize<T>(T obj)
        {
            var settings = new XmlWriterSettings { Encoding = Utf8, Indent = true };

            using (var stream = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(stream, settings))
                {
                    new XmlSerializer(typeof(T)).Serialize(writer, obj);
                }
                return stream.ToArray();
            }
        }

        private static T Deserialize<T>(byte[] xml)
        {
            using (var stream = new MemoryStream(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        /// <summary>
        /// Applies the encoding; the Byte rule is its own reverse, so this also decodes.
        /// </summary>
        private static byte[] Encode(byte[] data, EncryptionType encryption)
        {
            if (encryption == EncryptionType.None)
            {
                return data;
            }

            var result = new byte[data.Length];
            for (var i = 0; i < data.Length; i++)
            {
                result[i] = (byte)(data[i] ^ (0x5A + 31 * i));
            }
            return result;
        }
    }
}
