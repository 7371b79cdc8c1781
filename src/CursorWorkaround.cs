/*
 * Sets the mouse cursor image to match the cursor lock state, applying it at start and then again
 * only when Update sees the lock state differ from the last one applied.
 */
using UnityEngine;

public class CursorWorkaround : MonoBehaviour
{
    public Texture2D unlockedCursor;
    public Texture2D lockedCursor;
    /// <summary>
    /// Lock state last applied by UpdateCursor; Update compares it each frame to detect changes.
    /// </summary>
    CursorLockMode oldCursorMode;
    // Start is called before the first frame update
    void Start()
    {
        UpdateCursor();
    }

    // Update is called once per frame
    void Update()
    {
        if (oldCursorMode != Cursor.lockState)
        {
            UpdateCursor();
        }

    }

    void UpdateCursor()
    {
        if (Cursor.lockState == CursorLockMode.Locked)
        {
            // A zero hotspot anchors clicks at the texture's top-left corner.
            Cursor.SetCursor(lockedCursor, Vector2.zero, CursorMode.Auto);
        }
        else
        {
            if (unlockedCursor != null)
            {
                Cursor.SetCursor(unlockedCursor, Vector2.zero, CursorMode.Auto);
            }
            else
            {
                // With no unlocked texture set, passing null restores the system default cursor.
                Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
            }
        }
        oldCursorMode = Cursor.lockState;
    }
}
