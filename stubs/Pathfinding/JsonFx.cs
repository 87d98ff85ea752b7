// Stand-in for the JsonFx bundled with A* Pathfinding (Pathfinding.Serialization.JsonFx), handing on to Newtonsoft.Json.
using System.Text;
using Newtonsoft.Json;

namespace Pathfinding.Serialization.JsonFx
{
    public static class JsonReader
    {
        public static T Deserialize<T>(string value)
        {
            return JsonConvert.DeserializeObject<T>(value);
        }
    }

    public sealed class JsonWriter
    {
        private readonly StringBuilder _output;

        public JsonWriter(StringBuilder output)
        {
            _output = output;
        }

        public void Write(object value)
        {
            _output.Append(JsonConvert.SerializeObject(value));
        }
    }
}
