// Stand-in for the Unity engine's Transform: the hierarchy and the local/world position, rotation and scale maths.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Position, rotation and scale of a GameObject, and its place in the hierarchy.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        private readonly List<Transform> children = new List<Transform>();

        private Transform parentTransform;

        private Vector3 localPositionValue = Vector3.zero;

        private Quaternion localRotationValue = Quaternion.identity;

        private Vector3 localScaleValue = Vector3.one;

        /// <summary>Creates a Transform; the engine attaches it to a GameObject.</summary>
        protected Transform()
        {
        }

        /// <summary>The position relative to the parent.</summary>
        public Vector3 localPosition
        {
            get { return this.localPositionValue; }
            set { this.localPositionValue = value; }
        }

        /// <summary>The rotation relative to the parent.</summary>
        public Quaternion localRotation
        {
            get { return this.localRotationValue; }
            set { this.localRotationValue = value; }
        }

        /// <summary>The scale relative to the parent.</summary>
        public Vector3 localScale
        {
            get { return this.localScaleValue; }
            set { this.localScaleValue = value; }
        }

        /// <summary>The position in world space.</summary>
        public Vector3 position
        {
            get
            {
                return this.parentTransform == null ? this.localPositionValue : this.parentTransform.TransformPoint(this.localPositionValue);
            }

            set
            {
                this.localPositionValue = this.parentTransform == null ? value : this.parentTransform.InverseTransformPoint(value);
            }
        }

        /// <summary>The rotation in world space.</summary>
        public Quaternion rotation
        {
            get
            {
                return this.parentTransform == null ? this.localRotationValue : this.parentTransform.rotation * this.localRotationValue;
            }

            set
            {
                this.localRotationValue = this.parentTransform == null ? value : Quaternion.Inverse(this.parentTransform.rotation) * value;
            }
        }

        /// <summary>The world rotation as Euler angles in degrees.</summary>
        public Vector3 eulerAngles
        {
            get { return this.rotation.eulerAngles; }
            set { this.rotation = Quaternion.Euler(value); }
        }

        /// <summary>The world scale (the product of the local scales up the hierarchy).</summary>
        public Vector3 lossyScale
        {
            get
            {
                return this.parentTransform == null ? this.localScaleValue : Vector3.Scale(this.parentTransform.lossyScale, this.localScaleValue);
            }
        }

        /// <summary>The parent (setting it keeps the world placement).</summary>
        public Transform parent
        {
            get { return this.parentTransform; }
            set { this.SetParent(value, true); }
        }

        /// <summary>The topmost Transform of the hierarchy.</summary>
        public Transform root
        {
            get
            {
                Transform current = this;
                while (current.parentTransform != null)
                {
                    current = current.parentTransform;
                }

                return current;
            }
        }

        /// <summary>The number of children.</summary>
        public int childCount
        {
            get { return this.children.Count; }
        }

        internal Transform ParentTransform
        {
            get { return this.parentTransform; }
        }

        internal List<Transform> Children
        {
            get { return this.children; }
        }

        /// <summary>Sets the parent, keeping the world placement.</summary>
        public void SetParent(Transform parent)
        {
            this.SetParent(parent, true);
        }

        /// <summary>Sets the parent; with <paramref name="worldPositionStays"/> the world placement is kept, else the local one.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, this.parentTransform))
            {
                return;
            }

            Vector3 worldPosition = this.position;
            Quaternion worldRotation = this.rotation;
            Vector3 worldScale = this.lossyScale;
            bool wasActive = this.gameObject.activeInHierarchy;
            if (this.parentTransform != null)
            {
                this.gameObject.SceneData = this.gameObject.SceneData;
                this.parentTransform.children.Remove(this);
            }

            this.parentTransform = parent;
            if (parent != null)
            {
                parent.children.Add(this);
            }

            if (worldPositionStays)
            {
                this.position = worldPosition;
                this.rotation = worldRotation;
                Vector3 parentScale = parent == null ? Vector3.one : parent.lossyScale;
                this.localScaleValue = new Vector3(
                    Transform.Divide(worldScale.x, parentScale.x),
                    Transform.Divide(worldScale.y, parentScale.y),
                    Transform.Divide(worldScale.z, parentScale.z));
            }

            bool isActive = this.gameObject.activeInHierarchy;
            if (wasActive && !isActive)
            {
                this.gameObject.Deactivate();
            }
            else if (!wasActive && isActive)
            {
                this.gameObject.Activate();
            }
        }

        /// <summary>Sets the world position and rotation.</summary>
        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        /// <summary>Moves by <paramref name="translation"/> along the local axes.</summary>
        public void Translate(Vector3 translation)
        {
            this.position += this.rotation * translation;
        }

        /// <summary>Rotates by Euler angles in degrees about the local axes.</summary>
        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            this.localRotationValue = this.localRotationValue * Quaternion.Euler(xAngle, yAngle, zAngle);
        }

        /// <summary>Converts a point from local to world space.</summary>
        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 inParent = this.localPositionValue + (this.localRotationValue * Vector3.Scale(position, this.localScaleValue));
            return this.parentTransform == null ? inParent : this.parentTransform.TransformPoint(inParent);
        }

        /// <summary>Converts a point from world to local space.</summary>
        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 inParent = this.parentTransform == null ? position : this.parentTransform.InverseTransformPoint(position);
            Vector3 unrotated = Quaternion.Inverse(this.localRotationValue) * (inParent - this.localPositionValue);
            return new Vector3(
                Transform.Divide(unrotated.x, this.localScaleValue.x),
                Transform.Divide(unrotated.y, this.localScaleValue.y),
                Transform.Divide(unrotated.z, this.localScaleValue.z));
        }

        /// <summary>Returns the child at <paramref name="index"/>.</summary>
        public Transform GetChild(int index)
        {
            return this.children[index];
        }

        /// <summary>Moves this Transform to <paramref name="index"/> among its siblings.</summary>
        public void SetSiblingIndex(int index)
        {
            if (this.parentTransform == null)
            {
                return;
            }

            List<Transform> siblings = this.parentTransform.children;
            siblings.Remove(this);
            siblings.Insert(Mathf.Clamp(index, 0, siblings.Count), this);
        }

        /// <summary>Finds a child by name, or a descendant by a path of names separated by '/'.</summary>
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }

                if (next == null)
                {
                    return null;
                }

                current = next;
            }

            return current;
        }

        /// <summary>Enumerates the children.</summary>
        public IEnumerator GetEnumerator()
        {
            return this.children.ToArray().GetEnumerator();
        }

        /// <summary>Takes the place of this Transform in the hierarchy (used when a RectTransform replaces it).</summary>
        internal void ReplaceWith(Transform replacement)
        {
            replacement.localPositionValue = this.localPositionValue;
            replacement.localRotationValue = this.localRotationValue;
            replacement.localScaleValue = this.localScaleValue;
            replacement.parentTransform = this.parentTransform;
            if (this.parentTransform != null)
            {
                int index = this.parentTransform.children.IndexOf(this);
                this.parentTransform.children[index] = replacement;
            }

            foreach (Transform child in this.children)
            {
                child.parentTransform = replacement;
                replacement.children.Add(child);
            }

            this.children.Clear();
            this.parentTransform = null;
        }

        /// <summary>Removes this Transform from its parent's children (when it is destroyed).</summary>
        internal void DetachFromParent()
        {
            if (this.parentTransform != null)
            {
                this.gameObject.SceneData = this.gameObject.SceneData;
                this.parentTransform.children.Remove(this);
                this.parentTransform = null;
            }
        }

        private static float Divide(float value, float by)
        {
            return by == 0f ? 0f : value / by;
        }
    }
}
