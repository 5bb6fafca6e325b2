/*
 * Renders a worldmap into a RawImage. While enabled, SetTargetWorldmap spawns an orthographic
 * camera that sees only the BlueprintWorldmapFade layer. The camera draws into a RenderTexture
 * sized to the worldmap in pixels, and disabling the component destroys that camera.
 */
using UnityEngine;
using UnityEngine.UI;
using Prime31.UtilityKit;
using MelbeTiaGames.Tools;

/// <summary>
/// Controls the appearance and size of a worldmap render texture.
/// </summary>
[RequireComponent(typeof(RawImage))]
public class WorldmapRenderTexture : RBMonoBehaviour
{	
	private Worldmap targetWorldmap;
	private RawImage rawImage;

	private GameObject renderCameraObject;

	private RawImage RawImage
	{
		get
		{
			if (this.rawImage == null)
			{
				this.rawImage = this.GetExpectedComponent<RawImage>();
			}

			return this.rawImage;
		}
	}

	public void SetTargetWorldmap(Worldmap worldmap)
	{
		this.targetWorldmap = worldmap;
		// When disabled, the target is only stored and no camera is made here.
		if (this.enabled)
		{
			this.ShowWorldMap(worldmap);
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		this.HideWorldmap();
	}

	private void ShowWorldMap(Worldmap worldmap)
	{
		// A worldmap with zero width or height gets no camera or texture.
		if (worldmap.Width <= 0 || worldmap.Height <= 0)
		{
			return;
		}

		GameObject cameraObject = new GameObject("WorldmapRenderCamera");
		this.renderCameraObject = cameraObject;
		Camera renderCamera = cameraObject.AddComponent<Camera>();
		renderCamera.cullingMask = Constants.Layers.onlyIncluding(GameLayers.BlueprintWorldmapFade);
		// Orthographic size is half the view height, so the view spans exactly worldmap.Height
		// units. For example, a 240x192 map gives size 96, with the camera at the map origin plus
		// (120, 96) and one unit back along -z, facing the map.
		renderCamera.orthographicSize = worldmap.Height / 2.0f;
		renderCamera.orthographic = true;
		cameraObject.transform.position = worldmap.transform.position + (Vector3Int)new Vector3Int(worldmap.Width / 2, worldmap.Height / 2, 0) + -Vector3.forward;

		RenderTexture renderTexture = new RenderTexture(worldmap.Width, worldmap.Height, 0, RenderTextureFormat.ARGB32);
		renderTexture.filterMode = FilterMode.Point;
		renderTexture.useMipMap = false;
		renderCamera.targetTexture = renderTexture;
		this.RawImage.texture = renderTexture;
		this.RawImage.SetNativeSize();
	}

	private void HideWorldmap()
	{
		Destroy(this.renderCameraObject);
		this.renderCameraObject = null;
	}
}
