using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;

namespace GameEngine.Xml
{
    /// <summary>
    /// Used for reflecting all the currently active registered nodes.
    /// </summary>
    public static class NodeReflector
    {
        static List<Type> nodeTypes;

        /// <summary>
        /// Gets all registered nodes 
        /// </summary>
        /// <returns>the node type list</returns>
        public static IEnumerable<Type> GetNodeTypes()
        {
            if (nodeTypes == null)
                GenerateNodeTypes();
            return nodeTypes;
        }

        /// <summary>
        /// Gets all registered nodes that inherit from the given node type
        /// </summary>
        /// <param name="subClass">to check for inheritance on</param>
        /// <returns>a list of nodes that inherits from the given subClass</returns>
        public static IEnumerable<Type> GetNodeTypes(Type subClass)
        {
            if (nodeTypes == null)
                GenerateNodeTypes();
            return from x in nodeTypes where x == subClass || x.IsSubclassOf(subClass) select x;
        }

        /// <summary>
        /// Gets the Node Type from the name
        /// </summary>
        /// <param name="name">The name of the Node</param>
        /// <returns>Node Type with the given name</returns>
        public static Type GetType(string name)
        {
            foreach (Type t in GetNodeTypes())
                if (t.Name == name)
                    return t;
            return null;
        }

        /// <summary>
        /// Tries to instantiate the given node and name it with the given name
        /// </summary>
        /// <param name="type">The node-type to instantiate</param>
        /// <param name="name">The name of the node</param>
        /// <param name="n">The new node</param>
        /// <returns>true if, and only if, the instantiation succeeds</returns>
        public static bool TryInstantiate(string type, string name, out SceneNode n)
        {
            Type t = GetType(type);
            n = null;
            if (t == null)
                return false;

            n = InstanciateNode(t, name) as SceneNode;

            return n != null;
        }

        /// <summary>
        /// Instantiates the given node with the given name
        /// </summary>
        /// <param name="t">The type of node</param>
        /// <param name="name">The name to give the new node</param>
        /// <returns>The new node, or null when the type is abstract or has no constructor taking a name</returns>
        public static object InstanciateNode(Type t, string name)
        {
            ConstructorInfo ci = t.GetConstructor(new Type[] { typeof(string) });
            if (ci == null || t.IsAbstract)
                return null;
            return ci.Invoke(new object[] { name });
        }

        /// <summary>
        /// Generates the node type lists from checking all the current assemblies
        /// </summary>
        private static void GenerateNodeTypes()
        {
            nodeTypes = new List<Type>();
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    foreach (Type t in asm.GetTypes())
                    {
                        if (t == typeof(SceneNode) || t.IsSubclassOf(typeof(SceneNode)))
                            nodeTypes.Add(t);
                    }
                }
                catch (Exception)
                { // Not everything needs to load - ok
                }
            }
        }
    }
}
