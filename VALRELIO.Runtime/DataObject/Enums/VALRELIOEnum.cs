/*
 * Enum value made of a type name and a string value. Outside this assembly it can only be created
 * through EnumFactory, because the constructor is internal.
 */
using System;
using System.Linq;

namespace VALRELIO.Runtime.DataObject.Enums
{
    /// <summary>
    /// 枚举值：枚举类型名和值；组合枚举的值以逗号连接
    /// </summary>
    [Serializable]
    public class VALRELIOEnum
    {
        internal VALRELIOEnum(string typeName, string value)
        {
            TypeName = typeName;
            Value = value;
        }

        public string TypeName { get; private set; }

        public string Value { get; private set; }

        public bool IsComposite
        {
            get { return Value.IndexOf(',') >= 0; }
        }

        public VALRELIOEnum[] ToArray()
        {
            // Example: value "A,B" yields two enums, A and B, with the same type name; a plain
            // value yields a one-element array.
            return Value.Split(',').Select(v => new VALRELIOEnum(TypeName, v)).ToArray();
        }

        public override bool Equals(object obj)
        {
            VALRELIOEnum other = obj as VALRELIOEnum;
            return other != null && other.TypeName == TypeName && other.Value == Value;
        }

        public override int GetHashCode()
        {
            // Hashing the value alone stays consistent with Equals, which also compares the type
            // name.
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            return Value;
        }
    }

    public static class EnumFactory
    {
        public static VALRELIOEnum ValueOf(string typeName, string value)
        {
            // Null or empty values give null rather than an enum.
            return string.IsNullOrEmpty(value) ? null : new VALRELIOEnum(typeName, value);
        }
    }
}
