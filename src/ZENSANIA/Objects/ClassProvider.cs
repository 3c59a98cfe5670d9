using System;

namespace ZENSANIA.Objects
{
    public static class ClassProvider
    {
        /// <summary>
        /// Reads "[FullName,AssemblyName]" and assembly-qualified names; throws when no such type
        /// can be loaded.
        /// </summary>
        public static Type GetType(string name)
        {
            if (name.StartsWith("[") && name.EndsWith("]"))
                name = name.Substring(1, name.Length - 2);
            return Type.GetType(name, true);
        }
    }
}
