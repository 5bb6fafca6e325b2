// Replaces ProCamera2D's ProCamera2D (Com.LuisPedroFonseca.ProCamera2D): the 2D camera that follows its targets.
using System.Collections.Generic;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    /// <summary>
    /// The camera controller. Each LateUpdate it moves its object (keeping z) to the influence-weighted centre of
    /// its targets, or to the target of a playing cinematic, kept inside the numeric boundaries when they are in
    /// use. It moves there at once: influence transitions and smoothing are not simulated.
    /// </summary>
    public class ProCamera2D : MonoBehaviour
    {
        /// <summary>The transforms the camera follows.</summary>
        public List<CameraTarget> CameraTargets = new List<CameraTarget>();

        /// <summary>Centres on the targets when the camera starts.</summary>
        public bool CenterTargetOnStart;

        /// <summary>Whether the camera keeps moving while the game's time scale is zero.</summary>
        public bool IgnoreTimeScale;

        /// <summary>Set by a playing cinematic: the camera looks at it instead of its targets.</summary>
        internal Transform cinematicFocus;

        private static ProCamera2D instance;

        /// <summary>
        /// The camera in the scene; throws <see cref="UnityException"/> when there is none.
        /// </summary>
        public static ProCamera2D Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<ProCamera2D>();
                    if (instance == null)
                    {
                        throw new UnityException("There is no ProCamera2D in the scene.");
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Whether a camera exists in the scene.
        /// </summary>
        public static bool Exists => instance != null || FindObjectOfType<ProCamera2D>() != null;

        /// <summary>
        /// The engine camera on this object.
        /// </summary>
        public Camera GameCamera => this.GetComponent<Camera>();

        /// <summary>
        /// Width and height of the orthographic view in world units (the camera fills the screen).
        /// </summary>
        public Vector2 ScreenSizeInWorldCoordinates
        {
            get
            {
                Camera camera = this.GameCamera;
                if (camera == null)
                {
                    return Vector2.zero;
                }

                float height = camera.orthographicSize * 2f;
                return new Vector2(height * Screen.width / Screen.height, height);
            }
        }

        /// <summary>
        /// Starts following <paramref name="targetTransform"/> with the given horizontal and vertical influence.
        /// </summary>
        public CameraTarget AddCameraTarget(Transform targetTransform, float targetInfluenceH = 1f, float targetInfluenceV = 1f, float duration = 0f)
        {
            var target = new CameraTarget
            {
                TargetTransform = targetTransform,
                TargetInfluenceH = targetInfluenceH,
                TargetInfluenceV = targetInfluenceV,
            };
            this.CameraTargets.Add(target);
            return target;
        }

        /// <summary>
        /// Stops following <paramref name="targetTransform"/>.
        /// </summary>
        public void RemoveCameraTarget(Transform targetTransform, float duration = 0f)
        {
            this.CameraTargets.RemoveAll(t => t.TargetTransform == targetTransform);
        }

        /// <summary>
        /// Stops following every target.
        /// </summary>
        public void RemoveAllCameraTargets(float duration = 0f)
        {
            this.CameraTargets.Clear();
        }

        /// <summary>
        /// The target entry of <paramref name="targetTransform"/>, or null.
        /// </summary>
        public CameraTarget GetCameraTarget(Transform targetTransform)
        {
            return this.CameraTargets.Find(t => t.TargetTransform == targetTransform);
        }

        /// <summary>
        /// Puts the camera at <paramref name="cameraPos"/> (x and y; z is kept).
        /// </summary>
        public void MoveCameraInstantlyToPosition(Vector2 cameraPos)
        {
            this.transform.position = new Vector3(cameraPos.x, cameraPos.y, this.transform.position.z);
        }

        /// <summary>
        /// Puts the camera on its targets now.
        /// </summary>
        public void CenterOnTargets()
        {
            Vector3 position = this.transform.position;
            Vector2 goal = new Vector2(position.x, position.y);
            if (this.cinematicFocus != null)
            {
                goal = this.cinematicFocus.position;
            }
            else
            {
                float sumH = 0f;
                float sumV = 0f;
                Vector2 weighted = Vector2.zero;
                foreach (CameraTarget target in this.CameraTargets)
                {
                    if (target.TargetTransform == null)
                    {
                        continue;
                    }

                    Vector3 p = target.TargetTransform.position;
                    weighted.x += p.x * target.TargetInfluenceH;
                    weighted.y += p.y * target.TargetInfluenceV;
                    sumH += target.TargetInfluenceH;
                    sumV += target.TargetInfluenceV;
                }

                goal.x = sumH > 0f ? weighted.x / sumH : goal.x;
                goal.y = sumV > 0f ? weighted.y / sumV : goal.y;
            }

            ProCamera2DNumericBoundaries boundaries = this.GetComponent<ProCamera2DNumericBoundaries>();
            if (boundaries != null)
            {
                goal = boundaries.Clamp(goal, this.ScreenSizeInWorldCoordinates);
            }

            this.MoveCameraInstantlyToPosition(goal);
        }

        private void Start()
        {
            if (this.CenterTargetOnStart)
            {
                this.CenterOnTargets();
            }
        }

        private void LateUpdate()
        {
            this.CenterOnTargets();
        }
    }
}
