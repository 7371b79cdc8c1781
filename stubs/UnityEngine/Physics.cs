// Stand-in for the Unity engine (stubs/UnityEngine): plain physics queries (Linecast, OverlapSphere) and their types.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        Above = 2,
        Below = 4,
        CollidedSides = 1,
        CollidedAbove = 2,
        CollidedBelow = 4
    }

    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
    }

    // What CharacterController.Move sends with OnControllerColliderHit for each box it was pushed out of.
    public class ControllerColliderHit
    {
        internal ControllerColliderHit(CharacterController controller, Collider collider, Vector3 point, Vector3 normal)
        {
            this.controller = controller;
            this.collider = collider;
            gameObject = collider.gameObject;
            this.point = point;
            this.normal = normal;
        }

        public CharacterController controller { get; }
        public Collider collider { get; }
        public GameObject gameObject { get; }
        public Vector3 point { get; }
        public Vector3 normal { get; }
    }

    // The queries see only enabled box colliders on active objects. Triggers count unless asked to be ignored
    // (Unity's queriesHitTriggers is true by default).
    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask)
        {
            return Linecast(start, end, out RaycastHit hit, layerMask);
        }

        // The box nearest to start that the segment enters; a box that holds start is not seen.
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            float best = float.MaxValue;
            foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>())
            {
                if (!box.enabled || !InMask(box, layerMask))
                {
                    continue;
                }
                if (box.GetBox().Intersect(start, end, out float t, out Vector3 normal) && t < best)
                {
                    best = t;
                    found = true;
                    hitInfo.point = start + (end - start) * t;
                    hitInfo.normal = normal;
                    hitInfo.distance = (end - start).magnitude * t;
                    hitInfo.collider = box;
                }
            }
            return found;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            List<Collider> found = new List<Collider>();
            foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>())
            {
                if (!box.enabled || !InMask(box, layerMask))
                {
                    continue;
                }
                if (box.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore)
                {
                    continue;
                }
                if ((box.ClosestPoint(position) - position).sqrMagnitude <= radius * radius)
                {
                    found.Add(box);
                }
            }
            return found.ToArray();
        }

        static bool InMask(Collider collider, int layerMask)
        {
            return (layerMask & (1 << collider.gameObject.layer)) != 0;
        }
    }
}
