/*
 * Converts objects to and from JSON text with DataContractJsonSerializer, using UTF-8 through a
 * memory stream in both directions.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace SbaCommon
{
    /// <summary>
    /// JSON text of [DataContract] types.
    /// </summary>
    public static class Serializer
    {
        public static string SerializeToJson(object value)
        {
            using (var stream = new MemoryStream())
            {
                // Serializes by the runtime type, so a null value throws here.
                new DataContractJsonSerializer(value.GetType()).WriteObject(stream, value);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static T DeserializeFromJson<T>(string json)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                // Text that isn't valid JSON for T makes ReadObject throw.
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            }
        }
    }
}
