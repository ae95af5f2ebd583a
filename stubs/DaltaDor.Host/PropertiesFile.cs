// Stand-in for the phone's storage of Application.Properties: a JSON file, so the score and
// statistics last between runs. Whole numbers come back as int (long when too big), other
// numbers as double, true/false as bool, text as string.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace DaltaDor.Host
{
    public class PropertiesFile : IDeserializer
    {
        private readonly string _path;

        public PropertiesFile(string path)
        {
            _path = path;
        }

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            var properties = new Dictionary<string, object>();
            try
            {
                using (var document = JsonDocument.Parse(File.ReadAllText(_path)))
                {
                    foreach (var property in document.RootElement.EnumerateObject())
                        properties[property.Name] = ToValue(property.Value);
                }
            }
            catch (Exception)
            {
                // A missing or unreadable file is a first run: no properties yet.
                properties.Clear();
            }
            return Task.FromResult<IDictionary<string, object>>(properties);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            var directory = Path.GetDirectoryName(Path.GetFullPath(_path));
            Directory.CreateDirectory(directory);
            var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
            {
                writer.WriteStartObject();
                foreach (var pair in new Dictionary<string, object>(properties))
                {
                    writer.WritePropertyName(pair.Key);
                    if (pair.Value is double || pair.Value is float)
                    {
                        // A decimal point keeps 5.0 a double when it is read back.
                        var text = Convert.ToDouble(pair.Value).ToString("R", CultureInfo.InvariantCulture);
                        writer.WriteRawValue(text.Contains('.') || text.Contains('E') ? text : text + ".0");
                    }
                    else
                        JsonSerializer.Serialize(writer, pair.Value);
                }
                writer.WriteEndObject();
            }
            // Written beside the file and then moved over it, so a broken write leaves the old file.
            var temporary = _path + ".tmp";
            File.WriteAllBytes(temporary, stream.ToArray());
            File.Move(temporary, _path, true);
            return Task.CompletedTask;
        }

        private static object ToValue(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Number:
                    return element.TryGetInt32(out var number) ? number
                         : element.TryGetInt64(out var longNumber) ? longNumber
                         : (object)element.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                case JsonValueKind.String: return element.GetString();
                case JsonValueKind.Null: return null;
                default: return element.GetRawText();
            }
        }
    }
}
