// Stand-in for the Unity engine: Transform and RectTransform, a real parent/child hierarchy with
// local and world position, rotation and scale. Plain: written from the game's callers.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps a parent/child tree of transforms and gets world position, rotation and scale by
    /// composing each local pose up the parent chain, with re-parenting able to keep the world
    /// pose.
    /// </summary>
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;
        private Vector3 localPos;
        private Quaternion localRot = Quaternion.identity;
        private Vector3 localScl = Vector3.one;

        internal Transform() { }

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value);
        }

        public Transform root => parentTransform == null ? this : parentTransform.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Quaternion localRotation { get => localRot; set => localRot = value; }
        public Vector3 localScale { get => localScl; set => localScl = value; }

        public Vector3 position
        {
            get => parentTransform == null ? localPos : parentTransform.TransformPoint(localPos);
            set => localPos = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRot : parentTransform.rotation * localRot;
            set => localRot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRot = Quaternion.Euler(value); }

        public Vector3 lossyScale => parentTransform == null ? localScl : Vector3.Scale(parentTransform.lossyScale, localScl);

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 inParent = localPos + localRot * Vector3.Scale(localScl, point);
            return parentTransform == null ? inParent : parentTransform.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 inParent = parentTransform == null ? point : parentTransform.InverseTransformPoint(point);
            return Vector3.Scale(Inverse(localScl), Quaternion.Inverse(localRot) * (inParent - localPos));
        }

        public Vector3 InverseTransformVector(Vector3 vector)
        {
            Vector3 inParent = parentTransform == null ? vector : parentTransform.InverseTransformVector(vector);
            return Vector3.Scale(Inverse(localScl), Quaternion.Inverse(localRot) * inParent);
        }

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        private static Vector3 Inverse(Vector3 scale) =>
            new Vector3(scale.x == 0f ? 0f : 1f / scale.x, scale.y == 0f ? 0f : 1f / scale.y, scale.z == 0f ? 0f : 1f / scale.z);

        /// <summary>
        /// relativeTo is ignored and the move always follows this transform's own axes, while Unity
        /// moves along world axes for Space.World.
        /// </summary>
        public void Translate(Vector3 translation, Space relativeTo = Space.Self)
        {
            position += TransformDirection(translation);
        }

        /// <summary>
        /// relativeTo is ignored and the turn is always local, while Unity turns about world axes
        /// for Space.World.
        /// </summary>
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self)
        {
            Quaternion turn = Quaternion.Euler(xAngle, yAngle, zAngle);
            localRot = localRot * turn;
        }

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        /// <summary>Re-parents, keeping the world pose when asked, and sends the activation messages a move causes.</summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            bool wasActive = gameObject.activeInHierarchy;
            bool wasLive = gameObject.IsLive;
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;
            SetParentSilently(newParent);
            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                localScl = newParent == null ? worldScale : Vector3.Scale(worldScale, Inverse(newParent.lossyScale));
            }
            if (wasLive && gameObject.IsLive && wasActive != gameObject.activeInHierarchy)
                Messages.ActivationChanged(gameObject, !wasActive);
        }

        internal void SetParentSilently(Transform newParent)
        {
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
        }

        internal void CopyLocal(Transform source)
        {
            localPos = source.localPos;
            localRot = source.localRot;
            localScl = source.localScl;
            if (this is RectTransform rect && source is RectTransform from) rect.CopyRect(from);
        }

        /// <summary>Takes the place of another transform in the hierarchy (a UI object's RectTransform).</summary>
        internal void TakeOver(Transform old)
        {
            CopyLocal(old);
            parentTransform = old.parentTransform;
            if (parentTransform != null) parentTransform.children[parentTransform.children.IndexOf(old)] = this;
            foreach (Transform child in old.children)
            {
                child.parentTransform = this;
                children.Add(child);
            }
            old.destroyed = true;
        }
    }

    /// <summary>A UI object's transform; its layout values are kept, nothing is laid out.</summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        /// <summary>
        /// Here offsetMin and offsetMax are stored on their own, while Unity derives them from
        /// anchors, pivot, anchoredPosition and sizeDelta and changes those values when they are
        /// set.
        /// </summary>
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }

        internal void CopyRect(RectTransform from)
        {
            anchorMin = from.anchorMin;
            anchorMax = from.anchorMax;
            pivot = from.pivot;
            anchoredPosition = from.anchoredPosition;
            sizeDelta = from.sizeDelta;
            offsetMin = from.offsetMin;
            offsetMax = from.offsetMax;
        }
    }
}
