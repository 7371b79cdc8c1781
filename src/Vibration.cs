/*
 * Reads the vibration setting from PlayerPrefs on Start into a static flag that defaults to on.
 */
using UnityEngine;

public class Vibration : MonoBehaviour
{
    static float vibrationRate = 0;
    public static bool vibrationOn = true;
    private void Start() {
        vibrationOn = PlayerPrefs.GetInt("Vibration", 1) == 1;
    }
}
