// Stand-in for the Unity engine: the object hierarchy and its transform math. Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        Transform above;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent => above;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
                if ((t = t.children.FirstOrDefault(c => c.name == part)) is null) return null;
            return t;
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 p = worldPositionStays ? position : default;
            Quaternion r = worldPositionStays ? rotation : default;
            Detach();
            above = parent;
            if (parent is null) { if (!gameObject.destroyed) Host.roots.Add(gameObject); }
            else parent.children.Add(this);
            // World scale is not kept here: localScale is left as it was, unlike Unity, which also
            // changes localScale when worldPositionStays is true.
            if (worldPositionStays)
            {
                position = p;
                rotation = r;
            }
            Host.Changed();
        }

        internal void Detach()
        {
            if (above is null) Host.roots.Remove(gameObject);
            else above.children.Remove(this);
            above = null;
        }

        public void DetachChildren()
        {
            foreach (Transform child in children.ToArray()) child.SetParent(null, true);
        }

        internal bool IsChildOf(Transform t)
        {
            for (Transform x = this; x is not null; x = x.above)
                if (ReferenceEquals(x, t)) return true;
            return false;
        }

        public Vector3 position
        {
            get => above is null ? localPosition : above.TransformPoint(localPosition);
            set => localPosition = above is null ? value : above.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => above is null ? localRotation : above.rotation * localRotation;
            set => localRotation = above is null ? value : Quaternion.Inverse(above.rotation) * value;
        }

        public Vector3 eulerAngles => rotation.eulerAngles;

        public Vector3 localEulerAngles
        {
            get => localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value.x, value.y, value.z);
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * new Vector3(1, 0, 0);
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = localPosition + localRotation * new Vector3(p.x * localScale.x, p.y * localScale.y, p.z * localScale.z);
            return above is null ? v : above.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(localRotation) * ((above is null ? p : above.InverseTransformPoint(p)) - localPosition);
            return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
        }

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

        public void Rotate(float xAngle, float yAngle, float zAngle)
            => localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);

        public void LookAt(Vector3 target)
        {
            Vector3 d = target - position;
            rotation = Quaternion.Euler(-MathF.Atan2(d.y, MathF.Sqrt(d.x * d.x + d.z * d.z)) * Mathf.Rad2Deg, MathF.Atan2(d.x, d.z) * Mathf.Rad2Deg, 0);
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Vector3 origin = TransformPoint(Vector3.zero);
                return new Matrix4x4(TransformPoint(new Vector3(1, 0, 0)) - origin, TransformPoint(Vector3.up) - origin, TransformPoint(Vector3.forward) - origin, origin);
            }
        }
    }

    // An affine matrix: the images of the three axes and of the origin (the fourth row is 0 0 0 1).
    public struct Matrix4x4
    {
        internal Vector3 column0, column1, column2, column3;

        internal Matrix4x4(Vector3 column0, Vector3 column1, Vector3 column2, Vector3 column3)
        {
            this.column0 = column0;
            this.column1 = column1;
            this.column2 = column2;
            this.column3 = column3;
        }
    }
}
