using UnityEngine;

public class MainMenu : MonoBehaviour {

    public CanvasGroup canvasGroup;

    // Start is called before the first frame update
    void Start()
    {
        canvasGroup.alpha = 0;
    }

    // Update is called once per frame
    void Update()
    {
        // The menu stays hidden for one second, then eases in, stopping at 0.99 alpha.
        if (Time.timeSinceLevelLoad > 1 && canvasGroup.alpha < 0.99f)
            canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 1, Time.deltaTime * 3);
    }
}
