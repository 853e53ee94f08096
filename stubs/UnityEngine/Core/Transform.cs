// Stand-in for UnityEngine.Transform: position, rotation and scale of a GameObject, and its place in the hierarchy.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        internal Vector3 m_LocalPosition;
        Quaternion m_LocalRotation = Quaternion.identity;
        Vector3 m_LocalScale = Vector3.one;

        internal Transform() { }

        public bool hasChanged { get; set; }

        internal virtual Vector3 GetLocalPosition() => m_LocalPosition;
        internal virtual void SetLocalPosition(Vector3 value) { m_LocalPosition = value; }

        public Vector3 localPosition { get => GetLocalPosition(); set { SetLocalPosition(value); hasChanged = true; } }
        public Quaternion localRotation { get => m_LocalRotation; set { m_LocalRotation = value.normalized; hasChanged = true; } }
        public Vector3 localScale { get => m_LocalScale; set { m_LocalScale = value; hasChanged = true; } }
        public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => m_Parent == null ? localPosition : m_Parent.localToWorldMatrix.MultiplyPoint3x4(localPosition);
            set => localPosition = m_Parent == null ? value : m_Parent.worldToLocalMatrix.MultiplyPoint3x4(value);
        }

        public Quaternion rotation
        {
            get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }

        public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.TRS(localPosition, m_LocalRotation, m_LocalScale);
                return m_Parent == null ? local : m_Parent.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 TransformPoint(Vector3 position) => localToWorldMatrix.MultiplyPoint3x4(position);
        public Vector3 InverseTransformPoint(Vector3 position) => worldToLocalMatrix.MultiplyPoint3x4(position);
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        public void Translate(Vector3 translation, Space relativeTo = Space.Self)
        {
            position += relativeTo == Space.World ? translation : TransformDirection(translation);
        }

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self)
                localRotation = m_LocalRotation * q;
            else
                rotation = q * rotation;
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self)
                localRotation = m_LocalRotation * Quaternion.AngleAxis(angle, axis);
            else
                rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }

        // ---- hierarchy ----

        public Transform parent { get => m_Parent; set => SetParent(value); }

        public Transform root
        {
            get
            {
                var t = this;
                while (t.m_Parent != null)
                    t = t.m_Parent;
                return t;
            }
        }

        public int childCount => m_Children.Count;

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_Children.Count)
                throw new UnityException("Transform child out of bounds");
            return m_Children[index];
        }

        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/')) {
                t = t.m_Children.Find(c => c.name == part);
                if (t == null)
                    return null;
            }
            return t;
        }

        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t != null; t = t.m_Parent)
                if (t == parent)
                    return true;
            return false;
        }

        /// <summary>
        /// A root transform always reports 0 here, while Unity gives it its index among the scene's
        /// root objects.
        /// </summary>
        public int GetSiblingIndex() => m_Parent == null ? 0 : m_Parent.m_Children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            // A root transform keeps its place here, where Unity would reorder it among the
            // scene's roots.
            if (m_Parent == null)
                return;
            var siblings = m_Parent.m_Children;
            siblings.Remove(this);
            siblings.Insert(Mathf.Clamp(index, 0, siblings.Count), this);
            Messages.Notify(m_Parent.m_GameObject, "OnTransformChildrenChanged");
        }

        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        public void DetachChildren()
        {
            foreach (var child in m_Children.ToArray())
                child.SetParent(null);
        }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == m_Parent)
                return;
            if (parent != null && parent.IsChildOf(this)) {
                Debug.LogError("Cannot set the parent of '" + name + "': it would create a loop in the hierarchy.");
                return;
            }
            var wasActive = m_GameObject.activeInHierarchy;
            var oldParent = m_Parent;
            NotifyTree("OnBeforeTransformParentChanged");
            SetParentQuiet(parent, worldPositionStays);
            NotifyTree("OnTransformParentChanged");
            if (oldParent != null)
                Messages.Notify(oldParent.m_GameObject, "OnTransformChildrenChanged");
            if (parent != null)
                Messages.Notify(parent.m_GameObject, "OnTransformChildrenChanged");
            var nowActive = m_GameObject.activeInHierarchy;
            if (wasActive && !nowActive)
                m_GameObject.Deactivate();
            else if (!wasActive && nowActive)
                m_GameObject.Activate();
        }

        internal void SetParentQuiet(Transform parent, bool worldPositionStays)
        {
            var worldPos = position;
            var worldRot = rotation;
            var worldScale = lossyScale;
            DetachFromParent();
            m_Parent = parent;
            if (parent != null)
                parent.m_Children.Add(this);
            if (worldPositionStays) {
                rotation = worldRot;
                var ps = parent == null ? Vector3.one : parent.lossyScale;
                localScale = new Vector3(ps.x != 0f ? worldScale.x / ps.x : 0f, ps.y != 0f ? worldScale.y / ps.y : 0f, ps.z != 0f ? worldScale.z / ps.z : 0f);
                position = worldPos;
            }
            hasChanged = true;
        }

        internal void DetachFromParent()
        {
            m_Parent?.m_Children.Remove(this);
            m_Parent = null;
        }

        void NotifyTree(string message)
        {
            foreach (var t in m_GameObject.GetComponentsInChildren<Transform>(true))
                Messages.Notify(t.m_GameObject, message);
        }

        /// <summary>
        /// Enumerates a copy of the children, so reparenting during a foreach neither skips nor
        /// repeats entries. Unity's enumerator reads the live child list by index.
        /// </summary>
        public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();

        // ---- Instantiate / AddComponent<RectTransform> support ----

        internal virtual Transform CloneTransform()
        {
            var t = new Transform();
            t.CopyLocal(this);
            return t;
        }

        internal void CopyLocal(Transform source)
        {
            m_LocalPosition = source.m_LocalPosition;
            m_LocalRotation = source.m_LocalRotation;
            m_LocalScale = source.m_LocalScale;
            hideFlags = source.hideFlags;
        }

        // This transform replaces 'old' on its GameObject (a Transform becoming a RectTransform).
        internal void TakeOver(Transform old)
        {
            m_Parent = old.m_Parent;
            if (m_Parent != null)
                m_Parent.m_Children[m_Parent.m_Children.IndexOf(old)] = this;
            foreach (var child in old.m_Children) {
                child.m_Parent = this;
                m_Children.Add(child);
            }
            old.m_Children.Clear();
            old.m_Parent = null;
            m_LocalRotation = old.m_LocalRotation;
            m_LocalScale = old.m_LocalScale;
            localPosition = old.m_LocalPosition;
        }
    }
}
