// Stand-in for UnityEngine's Rect, Bounds and Ray: real geometry, only the members the project and the other stand-ins call.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Rect
    {
        private float xMinValue;
        private float yMinValue;
        private float widthValue;
        private float heightValue;

        public Rect(float x, float y, float width, float height)
        {
            xMinValue = x;
            yMinValue = y;
            widthValue = width;
            heightValue = height;
        }

        public float x
        {
            get => xMinValue;
            set => xMinValue = value;
        }

        public float y
        {
            get => yMinValue;
            set => yMinValue = value;
        }

        public float width
        {
            get => widthValue;
            set => widthValue = value;
        }

        public float height
        {
            get => heightValue;
            set => heightValue = value;
        }

    }

    [Serializable]
    public struct Bounds
    {
        private Vector3 centerValue;
        private Vector3 extentsValue;

        public Bounds(Vector3 center, Vector3 size)
        {
            centerValue = center;
            extentsValue = size * 0.5f;
        }

        public Vector3 center
        {
            get => centerValue;
            set => centerValue = value;
        }

        public Vector3 extents
        {
            get => extentsValue;
            set => extentsValue = value;
        }

        public Vector3 size
        {
            get => extentsValue * 2f;
            set => extentsValue = value * 0.5f;
        }

        public Vector3 min => centerValue - extentsValue;

        public Vector3 max => centerValue + extentsValue;

        public void Expand(Vector3 amount)
        {
            extentsValue += amount * 0.5f;
        }

        public bool Contains(Vector3 point)
        {
            var lo = min;
            var hi = max;
            return point.x >= lo.x && point.x <= hi.x &&
                   point.y >= lo.y && point.y <= hi.y &&
                   point.z >= lo.z && point.z <= hi.z;
        }

        public void Encapsulate(Vector3 point)
        {
            var lo = min;
            var hi = max;
            SetMinMax(
                new Vector3(Math.Min(lo.x, point.x), Math.Min(lo.y, point.y), Math.Min(lo.z, point.z)),
                new Vector3(Math.Max(hi.x, point.x), Math.Max(hi.y, point.y), Math.Max(hi.z, point.z)));
        }


        private void SetMinMax(Vector3 lo, Vector3 hi)
        {
            extentsValue = (hi - lo) * 0.5f;
            centerValue = lo + extentsValue;
        }
    }

    [Serializable]
    public struct Ray
    {
        private Vector3 originValue;
        private Vector3 directionValue;

        public Ray(Vector3 origin, Vector3 direction)
        {
            originValue = origin;
            directionValue = direction.normalized;
        }

        public Vector3 origin
        {
            get => originValue;
            set => originValue = value;
        }

        public Vector3 direction
        {
            get => directionValue;
            set => directionValue = value.normalized;
        }

        public Vector3 GetPoint(float distance) => originValue + directionValue * distance;

    }
}
