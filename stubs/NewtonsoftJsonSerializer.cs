// Stand-in for Rebus' Newtonsoft JSON serialization package, which no registry here serves: the
// entities carry Newtonsoft attributes and are sent as their base classes, so a host delivers
// them with Newtonsoft and full type names. Register it with
// .Serialization(s => s.Register(c => new NewtonsoftJsonSerializer())).
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Rebus.Messages;
using Rebus.Serialization;

namespace Oblatec.Stubs
{
    public class NewtonsoftJsonSerializer : ISerializer
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All };

        public Task<TransportMessage> Serialize(Message message)
        {
            var headers = new Dictionary<string, string>(message.Headers) { [Headers.ContentType] = "application/json;charset=utf-8" };
            var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message.Body, Settings));
            return Task.FromResult(new TransportMessage(headers, body));
        }

        public Task<Message> Deserialize(TransportMessage transportMessage)
        {
            var body = JsonConvert.DeserializeObject(Encoding.UTF8.GetString(transportMessage.Body), Settings);
            return Task.FromResult(new Message(new Dictionary<string, string>(transportMessage.Headers), body));
        }
    }
}
