// Stand-in for Unity: JsonUtility and Resources.Load, handed on to Newtonsoft.Json with Unity's
// rules: public and [SerializeField] fields of [Serializable] types, no properties, enums as
// numbers, ISerializationCallbackReceiver. Resources.Load<T>(path) reads Resources/<path>.json
// beside the game assembly into a new ScriptableObject; nested objects of ScriptableObject fields
// become ScriptableObjects too, and a Texture2D field written as {"name": ...} a blank Texture2D of
// that name (placeholder art). Other Unity object references (art, sound) are left null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            Converters = { new ScriptableObjectConverter() },
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint) =>
            JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings);

        /// <summary>
        /// Through ScriptableObjectConverter, FromJson here can build a ScriptableObject. Unity's
        /// JsonUtility refuses this and needs FromJsonOverwrite for Unity objects. Newtonsoft also
        /// accepts top-level arrays and lists, which JsonUtility does not.
        /// </summary>
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, Settings);
    }

    internal sealed class UnityContractResolver : DefaultContractResolver
    {
        protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
            Object.SerializedFields(objectType)
                .Where(f => !typeof(Object).IsAssignableFrom(f.FieldType) || typeof(ScriptableObject).IsAssignableFrom(f.FieldType) || f.FieldType == typeof(Texture2D))
                .Where(f => !IsUnityObjectList(f.FieldType) || typeof(ScriptableObject).IsAssignableFrom(ElementType(f.FieldType)))
                .Cast<MemberInfo>().ToList();

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            property.Readable = property.Writable = true;
            return property;
        }

        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            JsonObjectContract contract = base.CreateObjectContract(objectType);
            if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
            {
                contract.OnSerializingCallbacks.Add((o, _) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                contract.OnDeserializedCallbacks.Add((o, _) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
            }
            return contract;
        }

        private static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : t.IsGenericType ? t.GetGenericArguments()[0] : null;

        private static bool IsUnityObjectList(Type t)
        {
            Type e = ElementType(t);
            return e != null && typeof(Object).IsAssignableFrom(e);
        }
    }

    internal sealed class ScriptableObjectConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => typeof(ScriptableObject).IsAssignableFrom(objectType) || objectType == typeof(Texture2D);

        public override bool CanWrite => false;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            JObject data = JObject.Load(reader);
            if (objectType == typeof(Texture2D)) return new Texture2D { name = (string)data["name"] };
            ScriptableObject so = ScriptableObject.CreateUnloaded(objectType);
            if (data["name"] != null) so.name = (string)data["name"];
            serializer.Populate(data.CreateReader(), so);
            so.Loaded();
            return so;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
    }

    public static class Resources
    {
        /// <summary>
        /// Each call builds a fresh asset, so two loads of one path give separate objects that
        /// don't share changes. Unity returns the same loaded asset each time.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
            if (!File.Exists(file) || !typeof(ScriptableObject).IsAssignableFrom(typeof(T))) return null;
            ScriptableObject asset = ScriptableObject.CreateUnloaded(typeof(T));
            asset.name = Path.GetFileName(path);
            JsonConvert.PopulateObject(File.ReadAllText(file), asset, JsonUtility.Settings);
            asset.Loaded();
            return (T)(Object)asset;
        }
    }
}
