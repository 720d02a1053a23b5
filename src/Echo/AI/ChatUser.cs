/*
 * Identifies a chat participant by name, text colour and player-or-AI type. Equality depends on
 * the name alone, and the factory methods pick the default colour for each type. A nested JSON
 * converter writes the colour as an r/g/b/a object and the type as an integer, and reads the same
 * shape back.
 */
using System;
using Echo.Shared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.AI
{
    [Serializable]
    public class ChatUser : IEquatable<ChatUser>
    {
        public string userName;
        /// <summary>
        /// The AI factory replaces this initial value with the AI colour.
        /// </summary>
        public Color textColor = AIChatSystem.DefaultPlayerTextColor;
        public ChatUserType userType;

        public bool Equals(ChatUser other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Colour and type are ignored, so two users with the same name but different types are
            // equal.
            return userName == other.userName;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact runtime type is required, so an instance of a subclass never equals a
            // plain ChatUser here.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((ChatUser)obj);
        }

        public static ChatUser Player(string userName)
        {
            return new ChatUser
            {
                userName = userName,
                textColor = AIChatSystem.DefaultPlayerTextColor,
                userType = ChatUserType.PLAYER
            };
        }

        public static ChatUser AI(string userName)
        {
            return new ChatUser
            {
                userName = userName,
                textColor = AIChatSystem.DefaultAITextColor,
                userType = ChatUserType.AI
            };
        }

        public override int GetHashCode()
        {
            // Hashes only the name, matching Equals; a null name hashes to 0.
            return userName?.GetHashCode() ?? 0;
        }

        public static bool operator ==(ChatUser left, ChatUser right)
        {
            // Calls the static object.Equals, which handles null on either side and then uses the
            // overridden Equals.
            return Equals(left, right);
        }

        public static bool operator !=(ChatUser left, ChatUser right)
        {
            return !Equals(left, right);
        }

        public static readonly Converter JsonConverter = new();
        public class Converter : JsonConverter<ChatUser>
        {
            public override void WriteJson(JsonWriter writer, ChatUser value, JsonSerializer serializer)
            {
                // value == null goes through the overloaded operator and so reaches the same null
                // handling.
                if (value == null)
                {
                    writer.WriteNull();
                    return;
                }

                writer.WriteStartObject();
                writer.WritePropertyName(nameof(userName));
                writer.WriteValue(value.userName);
                writer.WritePropertyName(nameof(textColor));
                writer.WriteStartObject();
                writer.WritePropertyName("r");
                writer.WriteValue(value.textColor.r);
                writer.WritePropertyName("g");
                writer.WriteValue(value.textColor.g);
                writer.WritePropertyName("b");
                writer.WriteValue(value.textColor.b);
                writer.WritePropertyName("a");
                writer.WriteValue(value.textColor.a);
                writer.WriteEndObject();
                writer.WritePropertyName(nameof(userType));
                // The enum is written as its integer value, so the stored number depends on the
                // order of ChatUserType members.
                writer.WriteValue((int)value.userType);
                writer.WriteEndObject();
            }

            public override ChatUser ReadJson(JsonReader reader, Type objectType, ChatUser existingValue,
                bool hasExistingValue, JsonSerializer serializer)
            {
                // A JSON null token reads back as null, mirroring WriteJson.
                if (reader.TokenType == JsonToken.Null)
                {
                    return null;
                }

                var jobj = JObject.Load(reader);
                // A null or missing userName reads back as null. A missing textColor throws instead
                // of falling back to a default.
                var userName = (string)jobj["userName"];
                var colorJObject = (JObject)jobj["textColor"];
                // Reads the same four colour keys that WriteJson writes.
                var r = colorJObject["r"].FloatValue();
                var g = colorJObject["g"].FloatValue();
                var b = colorJObject["b"].FloatValue();
                var a = colorJObject["a"].FloatValue();
                var textColor = new Color(r, g, b, a);
                var userType = jobj["userType"].EnumValue<ChatUserType>();
                return new ChatUser
                {
                    userName = userName,
                    textColor = textColor,
                    userType = userType
                };
            }
        }
    }
}
