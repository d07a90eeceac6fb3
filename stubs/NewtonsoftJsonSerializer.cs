// Stand-in for SocketIOClient.Newtonsoft.Json: an IJsonSerializer over Newtonsoft.Json, so the
// payload classes' public fields are filled. Binary attachments are not handled.
using System.Collections.Generic;
using Newtonsoft.Json;
using SocketIOClient.JsonSerializer;

namespace SocketIOClient.Newtonsoft.Json
{
    public class NewtonsoftJsonSerializer : IJsonSerializer
    {
        public JsonSerializeResult Serialize(object[] data)
        {
            return new JsonSerializeResult { Json = JsonConvert.SerializeObject(data), Bytes = new List<byte[]>() };
        }

        public T Deserialize<T>(string json) => JsonConvert.DeserializeObject<T>(json);

        public T Deserialize<T>(string json, IList<byte[]> incomingBytes) => JsonConvert.DeserializeObject<T>(json);
    }
}
