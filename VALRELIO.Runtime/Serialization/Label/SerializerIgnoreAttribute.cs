using System;

namespace VALRELIO.Runtime.Serialization.Label
{
    /// <summary>
    /// 序列化时忽略该属性
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class SerializerIgnoreAttribute : Attribute
    {
    }
}
