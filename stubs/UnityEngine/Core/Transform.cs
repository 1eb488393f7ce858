// Stand-in for the engine's Transform and RectTransform: the object hierarchy with local and world poses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 _position = Vector3.zero, _scale = Vector3.one;
        Quaternion _rotation = Quaternion.identity;

        public Vector3 localPosition { get => _position; set => _position = value; }
        public Quaternion localRotation { get => _rotation; set => _rotation = value; }
        public Vector3 localScale { get => _scale; set => _scale = value; }

        public Vector3 position
        {
            get => parentTransform is null ? _position : parentTransform.localToWorldMatrix.MultiplyPoint3x4(_position);
            set => _position = parentTransform is null ? value : parentTransform.worldToLocalMatrix.MultiplyPoint3x4(value);
        }

        public Quaternion rotation
        {
            get => parentTransform is null ? _rotation : parentTransform.rotation * _rotation;
            set => _rotation = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var m = Matrix4x4.TRS(_position, _rotation, _scale);
                return parentTransform is null ? m : parentTransform.localToWorldMatrix * m;
            }
        }

        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Transform parent { get => parentTransform; set => SetParent(value, true); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// This enumerates a copy of the children, so reparenting inside a foreach neither skips
        /// nor repeats a child here. Unity's enumerator walks the live child list by index.
        /// </summary>
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }
        public Vector3 InverseTransformPoint(Vector3 position) => worldToLocalMatrix.MultiplyPoint3x4(position);
        public void Rotate(Vector3 eulers) => _rotation = _rotation * Quaternion.Euler(eulers);

        public void LookAt(Transform target)
        {
            var d = target.position - position;
            if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d, Vector3.up);
        }

        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
                if ((t = t.children.FirstOrDefault(c => c.go.name == part)) is null) return null;
            return t;
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            for (var a = p; a is object; a = a.parentTransform)
                if (ReferenceEquals(a, this)) throw new InvalidOperationException($"Cannot parent '{name}' under itself.");
            var was = go.Running;
            Vector3 wp = position, ws = LossyScale();
            var wr = rotation;
            if (parentTransform is object) parentTransform.children.Remove(this);
            else go.sceneData?.roots.Remove(go);
            parentTransform = p;
            if (p is null) go.sceneData?.roots.Add(go);
            else { p.children.Add(this); go.SetScene(p.go.sceneData); }
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                var ps = p is null ? Vector3.one : p.LossyScale();
                _scale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            go.Refresh(was);
        }

        static float Div(float a, float b) => b == 0f ? a : a / b;

        Vector3 LossyScale() => parentTransform is null ? _scale : Vector3.Scale(parentTransform.LossyScale(), _scale);

        // Takes over the pose (and, when relinking, the place in the hierarchy) of another transform.
        internal void Adopt(Transform old, bool relink = true)
        {
            _position = old._position; _rotation = old._rotation; _scale = old._scale;
            if (!relink) return;
            parentTransform = old.parentTransform;
            if (parentTransform is object) parentTransform.children[parentTransform.children.IndexOf(old)] = this;
            children.AddRange(old.children);
            foreach (var c in children) c.parentTransform = this;
            old.children.Clear();
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
    }
}
