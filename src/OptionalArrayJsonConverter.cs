/*
 * Lets a JSON field hold either an array or a single value. Arrays deserialize normally. Any other
 * value is first wrapped in a one-element array, and a value that deserializes to null gives an
 * empty array. Writing serializes the value unchanged.
 */
using System;
using System.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class OptionalArrayJsonConverter<T> : JsonConverter {

    public OptionalArrayJsonConverter() {
    }
    
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
        serializer.Serialize(writer, value);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
        JsonSerializer serializer) {
        if (reader.TokenType == JsonToken.StartArray) {
            return serializer.Deserialize(reader, objectType);
        }

        JArray result = new JArray();
        var token = serializer.Deserialize<JToken>(reader);
        if (token != null) {
            result.Add(token);
        }
        return result.ToObject(objectType, serializer);
    }

    public override bool CanConvert(Type objectType) {
        return objectType.IsInstanceOfType(typeof(IList));
    }
}
