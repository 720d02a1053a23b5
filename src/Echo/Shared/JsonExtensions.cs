using System;
using Newtonsoft.Json.Linq;

namespace Echo.Shared
{
    public static class JsonExtensions
    {
        public static float FloatValue(this JToken token)
        {
            return token.Value<float>();
        }

        /// <summary>
        /// Reads an enum written as its number or its name.
        /// </summary>
        public static T EnumValue<T>(this JToken token) where T : struct, Enum
        {
            return token.Type == JTokenType.Integer ? (T)Enum.ToObject(typeof(T), token.Value<int>()) : Enum.Parse<T>(token.Value<string>(), true);
        }
    }
}
