/*
 * Draws environment shadows by handing a world heightmap and a screen heightmap, as textures, to a
 * per-component copy of a shadow material shown on a generated quad. RenderForHeightmaps first
 * frees whatever an earlier call made, then builds the material and textures and sizes the quad to
 * the screen heightmap. This component owns the material copy and both textures, and destroys them
 * on the next render or when it is destroyed.
 */
using MelbeTiaGames.Tools;
using UnityEngine;

public class EnvironmentShadows : RBMonoBehaviour
{
    [SerializeField]
    private Material environmentShadowMaterial;
    private Material EnvironmentShadowMaterial 
    { 
        get { return this.environmentShadowMaterial; } 
    }

    private Material materialInstance;
    private Texture2D heightmapTexture;
    private Texture2D screenHeightmapTexture;

    public void RenderForHeightmaps(HeightMap heightmap, ScreenHeightmap screenHeightmap)
    {
        this.CleanupAssets();

        // A copy is made so that setting the textures below changes only this component's material
        // and not the shared asset.
        this.materialInstance = new Material(EnvironmentShadowMaterial);

        this.heightmapTexture = heightmap.GenerateTexture();
        this.screenHeightmapTexture = screenHeightmap.GenerateTexture();
        this.materialInstance.SetTexture("_Heightmap", this.heightmapTexture);
        this.materialInstance.SetTexture("_ScreenHeightmap", this.screenHeightmapTexture);

        // The renderer is added if missing and placed on a fixed sorting layer given by its ID.
        MeshRenderer renderer = this.GetOrAddComponent<MeshRenderer>();
        renderer.material = this.materialInstance;
        renderer.sortingLayerID = -413221549;

        this.ResizeForTexture(this.screenHeightmapTexture);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        this.CleanupAssets();
    }

    /// <summary>
    /// DestroyImmediate is used because, unlike Destroy, it also works outside play mode.
    /// </summary>
    private void CleanupAssets()
    {
        if (this.materialInstance != null)
        {
            Object.DestroyImmediate(this.materialInstance);
        }

        if (this.heightmapTexture != null)
        {
            Object.DestroyImmediate(this.heightmapTexture);
        }

        if (this.screenHeightmapTexture != null)
        {
            Object.DestroyImmediate(this.screenHeightmapTexture);
        }
    }

    /// <summary>
    /// The quad spans the texture in local units, one per pixel, so a 320 by 180 texture gives a
    /// quad from (0,0) to (320,180).
    /// </summary>
    private void ResizeForTexture(Texture2D texture)
    {
        MeshFilter filter = this.GetOrAddComponent<MeshFilter>();
        filter.mesh = this.CreateQuad(texture.width, texture.height);
        this.transform.localPosition.Set(texture.width / 2.0f, texture.height / 2.0f, 0.0f);
    }

    /// <summary>
    /// Vertices 0 to 3 are the bottom-left, bottom-right, top-left and top-right corners. Both
    /// triangles wind clockwise when seen from negative z, which matches the -forward normals, and
    /// the UVs stretch the whole texture across the quad.
    /// </summary>
    private Mesh CreateQuad(float width, float height)
    {
        Mesh mesh = new Mesh();

        Vector3[] vertices = new Vector3[4]
        {
            new Vector3(0, 0, 0),
            new Vector3(width, 0, 0),
            new Vector3(0, height, 0),
            new Vector3(width, height, 0)
        };
        mesh.vertices = vertices;

        int[] tris = new int[6]
        {
            0, 2, 1,
            2, 3, 1
        };

        mesh.triangles = tris;

        Vector3[] normals = new Vector3[4]
        {
            -Vector3.forward,
            -Vector3.forward,
            -Vector3.forward,
            -Vector3.forward
        };
        mesh.normals = normals;

        Vector2[] uv = new Vector2[4]
        {
            new Vector2(0, 0),
            new Vector2(1, 0),
            new Vector2(0, 1),
            new Vector2(1, 1)
        };
        mesh.uv = uv;

        return mesh;
    }
}
