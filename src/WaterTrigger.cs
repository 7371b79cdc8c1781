/*
 * Defines an axis-aligned box of water offset from the object, records its top height and tests
 * whether points lie inside it.
 */
using UnityEngine;

public class WaterTrigger : MonoBehaviour
{
    public Color waterColor = new Color(0, 0.7f, 1);
    /// <summary>
    /// triggerSize holds half-extents: the box spans center minus to center plus triggerSize on
    /// each axis, as the doubled gizmo size shows.
    /// </summary>
    public Vector3 triggerSize = new Vector3(10, 2, 10), offset = new Vector3(0, -2, 0);
    [HideInInspector]
    public float height;
    public bool canSwim = true;
    
    public void Start()
    {
        Vector3 center = transform.position + offset;
        // Top surface, fixed at Start: with the object at y 0 and the default offset and size,
        // center.y is -2 and height is 0.
        height = center.y + triggerSize.y;
    }
    
    public bool Inside(Vector3 interactorPosition)
    {
        Vector3 center = transform.position + offset;
        // The bounds are strict, so a point exactly on a face counts as outside, and nothing is
        // inside while canSwim is off.
        if (canSwim && interactorPosition.x > center.x - triggerSize.x && interactorPosition.x < center.x + triggerSize.x && interactorPosition.y > center.y - triggerSize.y && interactorPosition.y < center.y + triggerSize.y && interactorPosition.z > center.z - triggerSize.z && interactorPosition.z < center.z + triggerSize.z)
            return true;
        else
            return false;
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.DrawWireCube(transform.position + offset, triggerSize * 2);
    }
}
