// Stand-in for Java.Lang.Class (Mono.Android): the class of a .NET type; its name is the .NET
// full name, which is how the device finds classes by name (e.g. Fragment.Instantiate).
using System;

namespace Java.Lang
{
    public sealed class Class : Object
    {
        private readonly Type type;

        private Class(Type type)
        {
            this.type = type;
        }

        public static Class FromType(Type type)
        {
            return new Class(type);
        }

        public string Name { get { return type.FullName; } }
    }
}
