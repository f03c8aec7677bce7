/*
 * Both directions use one static settings object, so the ignore rule also applies when reading:
 * ignored members are not set from incoming JSON.
 */
using System;
using System.Reflection;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using VALRELIO.Runtime.Serialization.Label;

namespace VALRELIO.Runtime.Serialization.Json
{
    /// <summary>
    /// JSON 序列化：不写标有 [SerializerIgnore] 的属性，不写回到正在写的对象的引用
    /// </summary>
    public static class JSONHelper
    {
        /// <summary>
        /// A single resolver instance serves every call, letting Json.NET reuse the contracts it
        /// builds for each type.
        /// </summary>
        private static readonly JsonSerializerSettings _settings = new JsonSerializerSettings
        {
            ContractResolver = new SerializerIgnoreContractResolver(),
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        public static string SerializeToJsonString(object obj)
        {
            return JsonConvert.SerializeObject(obj, _settings);
        }

        public static T DeserializeToObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, _settings);
        }

        private class SerializerIgnoreContractResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                // The base contract is built first and only Ignored is switched on, so naming and
                // converters stay as Json.NET derived them.
                if (member.IsDefined(typeof(SerializerIgnoreAttribute), true)) property.Ignored = true;
                return property;
            }
        }
    }
}
