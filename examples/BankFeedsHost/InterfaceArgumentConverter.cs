using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BankFeedsHost
{
    /// <summary>
    /// Reads an interface-typed argument into the one public class that implements it, or, where the caller is
    /// the one that hands such an object in and no class exists, into a proxy over the JSON object.
    /// </summary>
    public class InterfaceArgumentConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType.IsInterface && !typeof(System.Collections.IEnumerable).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var json = JToken.ReadFrom(reader);
            if (json.Type == JTokenType.Null)
            {
                return null;
            }

            var implementations = ServiceHost.LoadedTypes().Where(t => t.IsClass && !t.IsAbstract && objectType.IsAssignableFrom(t)).ToList();
            if (implementations.Count == 1)
            {
                return json.ToObject(implementations[0], serializer);
            }

            var proxy = DispatchProxy.Create(objectType, typeof(JsonProxy));
            ((JsonProxy)proxy).Initialise((JObject)json, serializer);
            return proxy;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Answers each property getter of an interface with the JSON object's member of that name.
    /// </summary>
    public class JsonProxy : DispatchProxy
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private JObject _json;
        private JsonSerializer _serializer;

        internal void Initialise(JObject json, JsonSerializer serializer)
        {
            _json = json;
            _serializer = serializer;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            var name = targetMethod.Name.Substring(4);
            if (targetMethod.Name.StartsWith("set_"))
            {
                _values[name] = args[0];
                return null;
            }

            if (!_values.TryGetValue(name, out var value))
            {
                var token = _json.Properties().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))?.Value;
                value = _values[name] = token == null || token.Type == JTokenType.Null
                    ? (targetMethod.ReturnType.IsValueType ? Activator.CreateInstance(targetMethod.ReturnType) : null)
                    : token.ToObject(targetMethod.ReturnType, _serializer);
            }

            return value;
        }
    }
}
