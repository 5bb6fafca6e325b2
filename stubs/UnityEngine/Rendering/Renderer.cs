// Stand-in for the Unity engine's Renderer: holds its sorting and material settings; draws nothing.
namespace UnityEngine
{
    /// <summary>
    /// Base of the components that draw.
    /// </summary>
    public class Renderer : Component
    {
        private Material sharedMaterialValue;

        [System.NonSerialized]
        private bool ownsMaterial;

        /// <summary>
        /// Whether the renderer draws.
        /// </summary>
        public bool enabled { get; set; } = true;

        /// <summary>
        /// Id of the sorting layer.
        /// </summary>
        public int sortingLayerID { get; set; }

        /// <summary>
        /// Order inside the sorting layer.
        /// </summary>
        public int sortingOrder { get; set; }

        /// <summary>
        /// Material shared with other renderers.
        /// </summary>
        public Material sharedMaterial
        {
            get
            {
                return this.sharedMaterialValue;
            }

            set
            {
                this.sharedMaterialValue = value;
                this.ownsMaterial = false;
            }
        }

        /// <summary>
        /// This renderer's own material: the shared one is copied on first use.
        /// </summary>
        public Material material
        {
            get
            {
                if (!this.ownsMaterial)
                {
                    this.sharedMaterialValue = this.sharedMaterialValue != null
                        ? new Material(this.sharedMaterialValue)
                        : new Material(Shader.Find("Sprites/Default"));
                    this.ownsMaterial = true;
                }

                return this.sharedMaterialValue;
            }

            set
            {
                this.sharedMaterial = value;
            }
        }
    }
}
