// Stand-in for the engine's Transform and RectTransform (UnityEngine): hierarchy, local and world placement.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { Self }

    public class Transform : Component, IEnumerable
    {
        [SerializeField] private Vector3 m_LocalPosition;
        [SerializeField] private Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] private Vector3 m_LocalScale = Vector3.one;
        private Transform m_Parent;
        internal List<Transform> children = new List<Transform>();

        // As in the engine, a position or rotation holding NaN is refused with an error and the old value stays.
        public Vector3 localPosition { get => m_LocalPosition; set { if (Valid(value.x + value.y + value.z, "position")) m_LocalPosition = value; } }
        public Quaternion localRotation { get => m_LocalRotation; set { if (Valid(value.x + value.y + value.z + value.w, "rotation")) m_LocalRotation = value; } }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
        public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition);
            set => localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;

        public Transform parent { get => m_Parent; set => SetParent(value); }
        public Transform root => m_Parent == null ? this : m_Parent.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public void SetAsLastSibling() { if (m_Parent != null) { m_Parent.children.Remove(this); m_Parent.children.Add(this); } }
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            if (m_Parent == newParent) return;
            var (pos, rot) = (position, rotation);
            bool wasActive = gameObject.activeInHierarchy;
            m_Parent?.children.Remove(this);
            m_Parent = newParent;
            newParent?.children.Add(this);
            // Only position and rotation are restored here; Unity's SetParent with
            // worldPositionStays also changes localScale so that the world scale stays the same.
            if (worldPositionStays) { position = pos; rotation = rot; }
            if (!destroyed && wasActive != gameObject.activeInHierarchy) Lifecycle.Activation(gameObject, !wasActive);
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            var local = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
            return m_Parent == null ? local : m_Parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (m_Parent != null) p = m_Parent.InverseTransformPoint(p);
            var v = Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition);
            return new Vector3(Div(v.x, m_LocalScale.x), Div(v.y, m_LocalScale.y), Div(v.z, m_LocalScale.z));
        }

        private bool Valid(float sum, string what)
        {
            if (!float.IsNaN(sum)) return true;
            Debug.LogError("transform." + what + " assign attempt for '" + name + "' is not valid");
            return false;
        }

        private static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public void LookAt(Transform target) => LookAt(target.position);
        public void LookAt(Vector3 worldPosition)
        {
            var dir = worldPosition - position;
            if (dir != Vector3.zero) rotation = Quaternion.LookRotation(dir, Vector3.up);
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self) => localRotation = m_LocalRotation * Quaternion.AngleAxis(angle, axis);

        // A UI Graphic added to a plain object swaps its Transform for a RectTransform, keeping placement and hierarchy.
        internal RectTransform ToRectTransform()
        {
            if (this is RectTransform rt) return rt;
            rt = new RectTransform { gameObject = gameObject, m_LocalPosition = m_LocalPosition, m_LocalRotation = m_LocalRotation, m_LocalScale = m_LocalScale, m_Parent = m_Parent, children = children };
            if (m_Parent != null) m_Parent.children[m_Parent.children.IndexOf(this)] = rt;
            foreach (var child in children) child.m_Parent = rt;
            gameObject.components[0] = rt;
            destroyed = true;
            return rt;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        // Anchored position is taken relative to the parent's pivot: the offset of the local position in x and y.
        public Vector2 anchoredPosition
        {
            // Anchors, pivot and sizes play no part here; in Unity the value is the pivot's offset
            // from the anchor reference point, so it equals local x and y only when that point
            // lies at the parent's pivot.
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
    }
}
