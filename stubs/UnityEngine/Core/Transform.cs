// Stand-in for Unity's Transform and RectTransform (skeleton: members are filled in by the core runtime).
using System;
using System.Collections;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        public Vector3 position { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public Vector3 localPosition { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public Quaternion rotation { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public Quaternion localRotation { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public Vector3 eulerAngles { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public Vector3 localEulerAngles { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public Vector3 localScale { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public Vector3 lossyScale { get { throw new NotImplementedException(); } }
        public Vector3 forward { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public Vector3 right { get { throw new NotImplementedException(); } }
        public Vector3 up { get { throw new NotImplementedException(); } }
        public Transform parent { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public Transform root { get { throw new NotImplementedException(); } }
        public int childCount { get { throw new NotImplementedException(); } }

        public void SetParent(Transform parent) { throw new NotImplementedException(); }
        public void SetParent(Transform parent, bool worldPositionStays) { throw new NotImplementedException(); }
        public Transform GetChild(int index) { throw new NotImplementedException(); }
        public Transform Find(string n) { throw new NotImplementedException(); }
        public int GetSiblingIndex() { throw new NotImplementedException(); }
        public void SetSiblingIndex(int index) { throw new NotImplementedException(); }
        public void SetAsFirstSibling() { throw new NotImplementedException(); }
        public void SetAsLastSibling() { throw new NotImplementedException(); }
        public void DetachChildren() { throw new NotImplementedException(); }
        public bool IsChildOf(Transform parent) { throw new NotImplementedException(); }

        public Vector3 TransformPoint(Vector3 position) { throw new NotImplementedException(); }
        public Vector3 InverseTransformPoint(Vector3 position) { throw new NotImplementedException(); }
        public Vector3 TransformDirection(Vector3 direction) { throw new NotImplementedException(); }
        public void Translate(Vector3 translation, Space relativeTo) { throw new NotImplementedException(); }
        public void Rotate(Vector3 eulers, Space relativeTo) { throw new NotImplementedException(); }
        public void Rotate(Vector3 axis, float angle) { throw new NotImplementedException(); }
        public void LookAt(Transform target) { throw new NotImplementedException(); }
        public void LookAt(Vector3 worldPosition) { throw new NotImplementedException(); }

        public IEnumerator GetEnumerator() { throw new NotImplementedException(); }
    }

    public sealed class RectTransform : Transform
    {
        public Rect rect { get { throw new NotImplementedException(); } }
        public Vector2 anchoredPosition { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public Vector2 anchorMin { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public Vector2 anchorMax { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public Vector2 offsetMin { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public Vector2 offsetMax { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public Vector2 sizeDelta { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public Vector2 pivot { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public void GetWorldCorners(Vector3[] fourCornersArray) { throw new NotImplementedException(); }
    }
}
