using System;

namespace FIX.Zendano
{
    /// <summary>
    /// Inspector hint: the int field picks an entry of the named enum type by index.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class TypeByIndexAttribute : Attribute
    {
        public readonly string TypeName;

        public TypeByIndexAttribute(string typeName)
        {
            TypeName = typeName;
        }
    }
}
