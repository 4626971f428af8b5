using System;
using System.Reflection;

namespace Zalvazo.Helpers
{
    public static class Reflection
    {
        /// <summary>
        /// Loads the assembly and returns a new instance of its first class that implements the
        /// interface with this name, or null if it has none.
        /// </summary>
        public static object GrabInterface(string dllPath, string interfaceName)
        {
            Assembly assembly = Assembly.LoadFrom(dllPath);

            foreach (Type type in assembly.GetTypes())
            {
                if (type.IsClass && !type.IsAbstract && type.GetInterface(interfaceName) != null)
                {
                    return Activator.CreateInstance(type);
                }
            }

            return null;
        }
    }
}
