/*
 * Saves any object graph to a binary file and reads it back, both with paths relative to the
 * folder holding the executing assembly. Serialize and Deserialize each build a fresh
 * BinaryFormatter and use it inside one using block. On reading, every type named in the stream
 * passes through the nested binder first, so a graph can only come back from types the binder
 * allows.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Formatters;
using System.Reflection;

namespace BinarySerialization
{
    public static class BinarySerializer
    {
        public static void Serialize(Object obj, string filePath)
        {
            IFormatter formatter = new BinaryFormatter();
            // FileMode.Create overwrites an existing file of the same name or creates a new one.
            using (Stream stream = new FileStream(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + Path.DirectorySeparatorChar + filePath, FileMode.Create))
            {
                formatter.Serialize(stream, obj);
            }
        }

        public static Object Deserialize(string filePath)
        {
            IFormatter formatter = new BinaryFormatter();
            formatter.Binder = new GameTypesBinder();
            // FileMode.Open requires the file to exist; a missing file throws before any
            // deserializing starts.
            using (Stream stream = new FileStream(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + Path.DirectorySeparatorChar + filePath, FileMode.Open))
            {
                return formatter.Deserialize(stream);
            }
        }

        /// <summary>
        /// Lets a file name only the game's own types, the framework's (such as Vector3), primitives, strings
        /// and arrays of them, so a changed file can't make other types.
        /// </summary>
        private sealed class GameTypesBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Passing false makes an unresolvable name return null instead of throwing, so the
                // next check can raise its own SerializationException.
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null)
                {
                    throw new SerializationException("Unknown type: " + typeName);
                }
                Type elementType = type;
                // Arrays are unwrapped down to their element type, so Vector3[][] is checked as
                // Vector3. Generic types are not unwrapped: List<int> is judged by its own
                // assembly, not by int, and is therefore rejected.
                while (elementType.HasElementType)
                {
                    elementType = elementType.GetElementType();
                }
                if (elementType.Assembly == typeof(BinarySerializer).Assembly
                    || elementType.Assembly == Assembly.GetEntryAssembly()
                    || elementType.Assembly == typeof(Microsoft.Xna.Framework.Vector3).Assembly
                    || elementType.IsPrimitive
                    || elementType == typeof(string))
                {
                    return type;
                }
                throw new SerializationException("Type not allowed: " + typeName);
            }
        }
    }
}
