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
            using (Stream stream = new FileStream(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + Path.DirectorySeparatorChar + filePath, FileMode.Create))
            {
                formatter.Serialize(stream, obj);
            }
        }

        public static Object Deserialize(string filePath)
        {
            IFormatter formatter = new BinaryFormatter();
            using (Stream stream = new FileStream(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + Path.DirectorySeparatorChar + filePath, FileMode.Open))
            {
                return formatter.Deserialize(stream);
            }
        }
    }
}
