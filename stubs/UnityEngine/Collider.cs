// Stand-in for the Unity engine (stubs/UnityEngine): Collider, BoxCollider, TerrainCollider and the Rigidbody type.
using System;

namespace UnityEngine
{
    // Not a Behaviour in Unity, but it can be switched off the same way.
    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] bool m_IsTrigger;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }

        public virtual Vector3 ClosestPoint(Vector3 position)
        {
            return position;
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center = Vector3.zero;
        [SerializeField] Vector3 m_Size = Vector3.one;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Size; set => m_Size = value; }

        // The point itself when it is inside the box, else the nearest point on its surface.
        public override Vector3 ClosestPoint(Vector3 position)
        {
            Box box = GetBox();
            Vector3 local = box.ToLocal(position);
            return box.Contains(local) ? position : box.ToWorld(box.Clamp(local));
        }

        internal Box GetBox()
        {
            Vector3 scale = transform.LossyScale;
            Box box;
            box.center = transform.TransformPoint(m_Center);
            box.rotation = transform.rotation;
            box.inverse = Quaternion.Inverse(box.rotation);
            box.half = new Vector3(Math.Abs(m_Size.x * scale.x), Math.Abs(m_Size.y * scale.y), Math.Abs(m_Size.z * scale.z)) * 0.5f;
            return box;
        }
    }

    // A box collider's box in the world, taken once per query: centre, turn, and half extents in world units (size / 2
    // scaled by the lossy scale). Its maths is done in the box's own turned frame ("local"), in world units, so that
    // distances stay true under a non-uniform scale.
    internal struct Box
    {
        internal Vector3 center;
        internal Quaternion rotation;
        internal Quaternion inverse;
        internal Vector3 half;

        internal Vector3 ToLocal(Vector3 point)
        {
            return inverse * (point - center);
        }

        internal Vector3 ToWorld(Vector3 local)
        {
            return center + rotation * local;
        }

        internal bool Contains(Vector3 local)
        {
            return Math.Abs(local.x) <= half.x && Math.Abs(local.y) <= half.y && Math.Abs(local.z) <= half.z;
        }

        internal Vector3 Clamp(Vector3 local)
        {
            return new Vector3(Math.Clamp(local.x, -half.x, half.x), Math.Clamp(local.y, -half.y, half.y), Math.Clamp(local.z, -half.z, half.z));
        }

        internal Vector3 ClosestPoint(Vector3 point)
        {
            return ToWorld(Clamp(ToLocal(point)));
        }

        // The world direction of a local axis (0 x, 1 y, 2 z) times sign.
        internal Vector3 Axis(int axis, float sign)
        {
            Vector3 local = Vector3.zero;
            if (axis == 0) local.x = sign;
            else if (axis == 1) local.y = sign;
            else local.z = sign;
            return rotation * local;
        }

        internal static float Get(Vector3 v, int axis)
        {
            return axis == 0 ? v.x : axis == 1 ? v.y : v.z;
        }

        // Where the segment start..end enters the box, as a fraction t of the way (0 to 1), with the face normal.
        // A segment that starts inside the box does not enter it.
        internal bool Intersect(Vector3 start, Vector3 end, out float t, out Vector3 normal)
        {
            Vector3 origin = ToLocal(start);
            Vector3 direction = inverse * (end - start);
            float enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;
            int enterAxis = 0;
            float enterSign = 1f;
            for (int i = 0; i < 3; i++)
            {
                float o = Get(origin, i);
                float d = Get(direction, i);
                float h = Get(half, i);
                if (Math.Abs(d) < 1e-9f)
                {
                    if (Math.Abs(o) > h)
                    {
                        t = 0f;
                        normal = Vector3.zero;
                        return false;
                    }
                    continue;
                }
                float t1 = (-h - o) / d;
                float t2 = (h - o) / d;
                if (Math.Min(t1, t2) > enter)
                {
                    enter = Math.Min(t1, t2);
                    enterAxis = i;
                    enterSign = d > 0f ? -1f : 1f;
                }
                exit = Math.Min(exit, Math.Max(t1, t2));
            }
            t = enter;
            normal = Axis(enterAxis, enterSign);
            return enter >= 0f && enter <= 1f && enter <= exit;
        }
    }

    public class TerrainCollider : Collider
    {
    }

    public class Rigidbody : Component
    {
    }
}
