// Stand-in for UnityEngine.JsonUtility, handed on to Newtonsoft.Json: public and [SerializeField] fields only, as Unity serialises them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldResolver(),
            Converters = { new AssetConverter() },
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
            => obj == null ? string.Empty : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings);

        /// <summary>
        /// For a ScriptableObject type, the converter creates and fills a new instance here.
        /// Unity's FromJson instead rejects types derived from UnityEngine.Object, such as
        /// MonoBehaviour and ScriptableObject, with an ArgumentException and wants
        /// FromJsonOverwrite.
        /// </summary>
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, Settings);

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
            => JsonSerializer.Create(Settings).Populate(new JsonTextReader(new System.IO.StringReader(json)), objectToOverwrite);

        private sealed class UnityFieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                for (Type t = objectType; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                {
                    // Field types are not checked for [Serializable], and ScriptableObject fields
                    // are written inline. Unity skips fields of custom classes that are not
                    // serializable and writes any UnityEngine.Object reference as an instanceID
                    // entry.
                    members.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => !f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                                    && !typeof(Delegate).IsAssignableFrom(f.FieldType)
                                    && (!typeof(Object).IsAssignableFrom(f.FieldType) || typeof(ScriptableObject).IsAssignableFrom(f.FieldType))));
                }

                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                return property;
            }
        }

        /// <summary>An asset written inline (such as a settings ScriptableObject) is created when read.</summary>
        private sealed class AssetConverter : JsonConverter
        {
            public override bool CanWrite => false;

            public override bool CanConvert(Type objectType) => typeof(ScriptableObject).IsAssignableFrom(objectType);

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null) return null;
                object asset = existingValue ?? ScriptableObject.CreateInstance(objectType);
                serializer.Populate(JObject.Load(reader).CreateReader(), asset);
                return asset;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
        }
    }
}
