// Stand-in for the Unity engine's Shader: a named handle; nothing is compiled or drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A named shader.
    /// </summary>
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> ByName = new Dictionary<string, Shader>();

        private Shader()
        {
        }

        /// <summary>
        /// The shader of the name (one instance per name).
        /// </summary>
        public static Shader Find(string name)
        {
            Shader shader;
            if (!Shader.ByName.TryGetValue(name, out shader))
            {
                shader = new Shader { name = name };
                Shader.ByName[name] = shader;
            }

            return shader;
        }
    }
}
