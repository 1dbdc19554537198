using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ALLATO.Common
{
    /// <summary>
    /// Writes a <see cref="ColorRGB"/> for System.Text.Json as an object of its three channels,
    /// <c>{"R":r,"G":g,"B":b}</c>, and reads it back.
    /// </summary>
    public class ColorRGBJsonConverter : JsonConverter<ColorRGB>
    {
        public override ColorRGB Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException("A ColorRGB is an object.");
            }

            // A channel missing from the JSON stays 0.
            float r = 0, g = 0, b = 0;
            // The loop stops on the closing EndObject, where a converter's Read must leave the
            // reader.
            while (reader.Read() && reader.TokenType != JsonTokenType.EndObject)
            {
                // Each property value must be a number, since GetSingle throws on anything else.
                string name = reader.GetString();
                reader.Read();
                float value = reader.GetSingle();
                // Names are case-sensitive. "r" or any other name is read and ignored.
                switch (name)
                {
                    case "R": r = value; break;
                    case "G": g = value; break;
                    case "B": b = value; break;
                }
            }

            return new ColorRGB(r, g, b);
        }

        public override void Write(Utf8JsonWriter writer, ColorRGB value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            writer.WriteNumber("R", value.R);
            writer.WriteNumber("G", value.G);
            writer.WriteNumber("B", value.B);
            writer.WriteEndObject();
        }
    }
}
