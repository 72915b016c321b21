// Stand-in for the Unity engine (Transform, RectTransform): the hierarchy and plain TRS values; no layout is solved.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        Transform parentTr;
        internal readonly List<Transform> Children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => parentTr; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.parentTr != null) t = t.parentTr; return t; } }
        public int childCount => Children.Count;
        public Transform GetChild(int index) => Children[index];
        public IEnumerator GetEnumerator() => Children.ToArray().GetEnumerator();
        public void SetSiblingIndex(int index)
        {
            // A transform with no parent is left where it is in this stub. Unity would reorder it
            // among its scene's root objects.
            if (parentTr == null) return;
            parentTr.Children.Remove(this);
            parentTr.Children.Insert(Mathf.Clamp(index, 0, parentTr.Children.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public void SetParent(Transform newParent) => SetParent(newParent, true);
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == parentTr) return;
            var pos = position; var rot = rotation;
            bool wasActive = gameObject != null && gameObject.activeInHierarchy;
            parentTr?.Children.Remove(this);
            parentTr = newParent;
            newParent?.Children.Add(this);
            if (newParent != null && gameObject != null) gameObject.sceneName = newParent.gameObject.sceneName;
            if (worldPositionStays) { position = pos; rotation = rot; }
            if (gameObject != null && !gameObject.destroyed)
            {
                bool now = gameObject.activeInHierarchy;
                if (now != wasActive) gameObject.SetHierarchyActive(now);
            }
        }

        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.Children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        internal void CopyLocal(Transform other)
        {
            localPosition = other.localPosition; localRotation = other.localRotation; localScale = other.localScale;
            if (this is RectTransform r && other is RectTransform o)
            {
                r.anchoredPosition = o.anchoredPosition; r.sizeDelta = o.sizeDelta; r.anchorMin = o.anchorMin;
                r.anchorMax = o.anchorMax; r.pivot = o.pivot;
            }
        }

        public Quaternion rotation
        {
            get => parentTr == null ? localRotation : parentTr.rotation * localRotation;
            set => localRotation = parentTr == null ? value : Quaternion.Inverse(parentTr.rotation) * value;
        }
        public Vector3 position
        {
            get => parentTr == null ? localPosition : parentTr.TransformPoint(localPosition);
            set => localPosition = parentTr == null ? value : parentTr.InverseTransformPoint(value);
        }
        public Vector3 lossyScale => parentTr == null ? localScale : Vector3.Scale(parentTr.lossyScale, localScale);
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value, Vector3.up); }
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = localRotation * Vector3.Scale(localScale, p) + localPosition;
            return parentTr == null ? v : parentTr.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var local = parentTr == null ? p : parentTr.InverseTransformPoint(p);
            var v = Quaternion.Inverse(localRotation) * (local - localPosition);
            return new Vector3(Div(v.x, localScale.x), Div(v.y, localScale.y), Div(v.z, localScale.z));
        }
        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public void Rotate(Vector3 euler) => localRotation = localRotation * Quaternion.Euler(euler);
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Vector3 worldPosition) { var d = worldPosition - position; if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, Vector3.up); }
        public void LookAt(Transform target) => LookAt(target.position);
    }

    public sealed class RectTransform : Transform
    {
        /// <summary>
        /// In this stub anchoredPosition is just localPosition's x and y. In Unity it is measured
        /// from the anchor reference point, so the two differ unless that point sits at the
        /// parent's pivot.
        /// </summary>
        public Vector2 anchoredPosition { get => new Vector2(localPosition.x, localPosition.y); set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 offsetMin { get => anchoredPosition - Vector2.Scale(sizeDelta, pivot); set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); } }
        public Vector2 offsetMax { get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); } }
        /// <summary>
        /// The rect comes from sizeDelta and pivot alone. Unity adds the parent's size times
        /// (anchorMax - anchorMin), so stretched anchors give a larger rect there. With the
        /// defaults, sizeDelta (100, 100) and pivot (0.5, 0.5), it runs from (-50, -50) to (50,
        /// 50).
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y);

        public void GetWorldCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }
    }
}
