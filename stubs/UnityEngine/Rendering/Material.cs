// Stand-in for the Unity engine's Material: holds its shader and the property values set on it.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A shader with its property values.
    /// </summary>
    public class Material : Object
    {
        private readonly Dictionary<string, object> properties;

        /// <summary>
        /// Makes a material using the shader.
        /// </summary>
        public Material(Shader shader)
        {
            this.shader = shader;
            this.properties = new Dictionary<string, object>();
            this.name = shader != null ? shader.name : string.Empty;
        }

        /// <summary>
        /// Makes a copy of the material.
        /// </summary>
        public Material(Material source)
        {
            this.shader = source.shader;
            this.properties = new Dictionary<string, object>(source.properties);
            this.name = source.name;
        }

        /// <summary>
        /// Shader used.
        /// </summary>
        public Shader shader { get; set; }

        /// <summary>
        /// Main colour ("_Color").
        /// </summary>
        public Color color
        {
            get { return this.GetColor("_Color"); }
            set { this.SetColor("_Color", value); }
        }

        /// <summary>
        /// Sets a colour property.
        /// </summary>
        public void SetColor(string name, Color value)
        {
            this.properties[name] = value;
        }

        /// <summary>
        /// Colour property, white when never set.
        /// </summary>
        public Color GetColor(string name)
        {
            object value;
            return this.properties.TryGetValue(name, out value) && value is Color ? (Color)value : Color.white;
        }

        /// <summary>
        /// Sets a number property.
        /// </summary>
        public void SetFloat(string name, float value)
        {
            this.properties[name] = value;
        }

        /// <summary>
        /// Sets a whole-number property.
        /// </summary>
        public void SetInt(string name, int value)
        {
            this.properties[name] = (float)value;
        }

        /// <summary>
        /// Sets a vector property.
        /// </summary>
        public void SetVector(string name, Vector4 value)
        {
            this.properties[name] = value;
        }

        /// <summary>
        /// Sets a texture property.
        /// </summary>
        public void SetTexture(string name, Texture value)
        {
            this.properties[name] = value;
        }
    }
}
