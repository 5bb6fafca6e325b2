/*
 * Every LateUpdate, scales this object so that a 1×1 quad spans cameraToCopy's orthographic view,
 * assuming a fixed 16:9 aspect.
 */
using UnityEngine;
using MelbeTiaGames.Tools;

public class SizeQuadToCamera : RBMonoBehaviour
{
    [SerializeField]
    [Tooltip("Reference to the camera's whose size will determine the size of this quad")]
    private Camera cameraToCopy;

    void LateUpdate()
    {
        float aspectRatio = 16f/9f;
        float cameraOrthoSize = (float)this.cameraToCopy.orthographicSize;
        // Orthographic size is half the view height. A size of 5 gives a scale 10 units tall and
        // 10 × 16/9 ≈ 17.78 units wide.
        float cameraOrthoSizeHorizontal = (cameraOrthoSize * 2f) * aspectRatio;

        this.transform.localScale = new Vector3(cameraOrthoSizeHorizontal * 1f, (cameraOrthoSize * 2f) * 1f,  1f);
    }
}
