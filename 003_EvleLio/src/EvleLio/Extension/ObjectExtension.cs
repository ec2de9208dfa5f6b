using Newtonsoft.Json;
using System;

namespace EvleLio.Extension
{
    /// <summary>
    /// Extension methods for objects.
    /// </summary>
    public static class ObjectExtension
    {
        /// <summary>
        /// Object Mapping Json Into Display model Object
        /// </summary>
        public static T ObjectMapping<T>(this object value)
        {
            // Maps by round-tripping through JSON, so only public properties with matching names
            // copy across and the result is a deep copy; indenting only costs size.
            string json = JsonConvert.SerializeObject(value, Formatting.Indented, new JsonSerializerSettings()
            {
                Formatting = Newtonsoft.Json.Formatting.Indented
            });
            // A null value serializes to "null", so T comes back as its default.
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
