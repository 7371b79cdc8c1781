// Stand-in for the Unity engine (stubs/UnityEngine): CharacterController, an upright capsule pushed out of box colliders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // Move is plain: the motion is taken in steps of at most half the radius, so that a fast move does not pass through
    // a box; after each step the capsule is pushed out of every enabled, non-trigger box collider it overlaps, up to a
    // few rounds. The capsule stands upright in the world around transform.position + center; the transform's turn
    // and scale are not applied. slopeLimit, stepOffset and skinWidth are kept but not used.
    public class CharacterController : Collider
    {
        // A push whose normal has y above this counts as ground (a surface up to 60 degrees steep), one below minus
        // this as a ceiling, any other as a side.
        const float Facing = 0.5f;
        const int Rounds = 4;
        const int MaxSteps = 200;

        [SerializeField] Vector3 m_Center = Vector3.zero;
        [SerializeField] float m_Radius = 0.5f;
        [SerializeField] float m_Height = 2f;
        [SerializeField] float m_SlopeLimit = 45f;
        [SerializeField] float m_StepOffset = 0.3f;
        [SerializeField] float m_SkinWidth = 0.08f;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public float radius { get => m_Radius; set => m_Radius = value; }
        public float height { get => m_Height; set => m_Height = value; }
        public float slopeLimit { get => m_SlopeLimit; set => m_SlopeLimit = value; }
        public float stepOffset { get => m_StepOffset; set => m_StepOffset = value; }
        public float skinWidth { get => m_SkinWidth; set => m_SkinWidth = value; }

        // Moves by motion and returns where it was pushed from. OnControllerColliderHit goes to the behaviours on this
        // object once per box touched, with the last contact on it, after the move.
        public CollisionFlags Move(Vector3 motion)
        {
            if (!enabled)
            {
                return CollisionFlags.None;
            }
            List<BoxCollider> colliders = new List<BoxCollider>();
            List<Box> boxes = new List<Box>();
            foreach (BoxCollider box in FindObjectsOfType<BoxCollider>())
            {
                if (box.enabled && !box.isTrigger && box.gameObject != gameObject)
                {
                    colliders.Add(box);
                    boxes.Add(box.GetBox());
                }
            }
            ControllerColliderHit[] last = new ControllerColliderHit[boxes.Count];
            List<int> touched = new List<int>();
            CollisionFlags flags = CollisionFlags.None;
            int steps = Math.Min(MaxSteps, Math.Max(1, (int)Math.Ceiling(motion.magnitude / Math.Max(m_Radius * 0.5f, 0.01f))));
            for (int step = 0; step < steps; step++)
            {
                transform.position += motion / steps;
                for (int round = 0; round < Rounds; round++)
                {
                    bool pushed = false;
                    for (int i = 0; i < boxes.Count; i++)
                    {
                        if (!Overlap(boxes[i], out Vector3 normal, out Vector3 point, out float depth))
                        {
                            continue;
                        }
                        transform.position += normal * depth;
                        pushed = true;
                        flags |= normal.y > Facing ? CollisionFlags.CollidedBelow
                            : normal.y < -Facing ? CollisionFlags.CollidedAbove : CollisionFlags.CollidedSides;
                        if (last[i] == null)
                        {
                            touched.Add(i);
                        }
                        last[i] = new ControllerColliderHit(this, colliders[i], point, normal);
                    }
                    if (!pushed)
                    {
                        break;
                    }
                }
            }
            foreach (int i in touched)
            {
                Engine.SendMessage(gameObject, "OnControllerColliderHit", last[i]);
            }
            return flags;
        }

        // Whether the capsule overlaps the box; if so, the way out (the box's surface normal at the contact), the
        // contact point on the box and how far to go.
        bool Overlap(Box box, out Vector3 normal, out Vector3 point, out float depth)
        {
            Vector3 middle = transform.position + m_Center;
            Vector3 axis = new Vector3(0f, Math.Max(0f, m_Height * 0.5f - m_Radius), 0f);
            Vector3 bottom = middle - axis;
            Vector3 top = middle + axis;

            // The nearest points of the capsule's segment and of the box, found by projecting back and forth.
            Vector3 onSegment = OnSegment(box.center, bottom, top);
            Vector3 onBox = box.ClosestPoint(onSegment);
            for (int i = 0; i < 16; i++)
            {
                Vector3 next = OnSegment(onBox, bottom, top);
                bool settled = (next - onSegment).sqrMagnitude < 1e-12f;
                onSegment = next;
                onBox = box.ClosestPoint(onSegment);
                if (settled)
                {
                    break;
                }
            }
            Vector3 gap = onSegment - onBox;
            float distance = gap.magnitude;
            if (distance > 1e-5f)
            {
                normal = gap / distance;
                point = onBox;
                depth = m_Radius - distance;
                return depth > 1e-5f;
            }

            // The segment passes through the box: out through the face that needs the shortest push.
            Vector3 localBottom = box.ToLocal(bottom);
            Vector3 localTop = box.ToLocal(top);
            depth = float.MaxValue;
            normal = Vector3.up;
            point = onBox;
            for (int i = 0; i < 3; i++)
            {
                for (int sign = -1; sign <= 1; sign += 2)
                {
                    float b = sign * Box.Get(localBottom, i);
                    float t = sign * Box.Get(localTop, i);
                    float push = Box.Get(box.half, i) - Math.Min(b, t) + m_Radius;
                    if (push < depth)
                    {
                        depth = push;
                        normal = box.Axis(i, sign);
                        Vector3 deepest = box.Clamp(b <= t ? localBottom : localTop);
                        if (i == 0) deepest.x = sign * box.half.x;
                        else if (i == 1) deepest.y = sign * box.half.y;
                        else deepest.z = sign * box.half.z;
                        point = box.ToWorld(deepest);
                    }
                }
            }
            return true;
        }

        static Vector3 OnSegment(Vector3 point, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float lengthSquared = ab.sqrMagnitude;
            if (lengthSquared < 1e-12f)
            {
                return a;
            }
            return a + ab * Math.Clamp(Vector3.Dot(point - a, ab) / lengthSquared, 0f, 1f);
        }
    }
}
