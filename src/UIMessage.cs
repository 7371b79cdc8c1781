/*
 * Shows a title and text that slide in from the right and then fly off to the left while fading,
 * after which the object destroys itself. Its clock runs at 0.6 of unscaled time, so the exit
 * starts at 2.7 (about 4.5 real seconds), and destruction comes at 6 (10 real seconds), even while
 * the game is paused.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMessage : MonoBehaviour
{
    private float screenWidth = 1300;
    private float time;

    public string title = "";
    public string text = "Empty message";

    public CanvasGroup background;
    public Text titleRenderer;
    public Text textRenderer;

    public bool randomHeight;

    public void Start()
    {
        time = 0;
        
        // Each message gets a random depth between 3 and 5, and optionally a random height between
        // 20 and 170.
        var randomZ = Random.Range(3f, 5f);
        
        if (randomHeight)
        {
            transform.localPosition = new Vector3(screenWidth, Random.Range(20f, 170f), randomZ);
        }
        else
        {
            transform.localPosition = new Vector3(screenWidth, transform.localPosition.y, randomZ);
        }

        titleRenderer.text = title;
        textRenderer.text = text;
    }

    public void Update()
    {
        // Eases x from 1300 toward 650 at a rate of 5 per unscaled second.
        if (transform.localPosition.x > 0.01f)
        {
            transform.localPosition = new Vector3(
                Mathf.Lerp(transform.localPosition.x, screenWidth / 2f, Time.unscaledDeltaTime * 5f),
                transform.localPosition.y,
                transform.localPosition.z);
        }

        // The left shift grows with the square of elapsed time. At time 2.9, calc is 6, so x moves
        // 36 units that frame; text alpha is 0.1 and background alpha is 0.3. Text alpha reaches 0
        // at 2.95 and background alpha at 3.2.
        if (time > 2.7 && time < 6)
        {
            var calc = (time - 2.7f) * 30;
            transform.position = new Vector3(transform.position.x - calc * calc, transform.position.y,
                transform.position.z);
            textRenderer.color = new Color(textRenderer.color.r, textRenderer.color.g, textRenderer.color.b,
                0.5f - ((time - 2.7f) * 2));
            background.alpha = 0.5f - (time - 2.7f);
        }
        else if (time >= 6)
        {
            enabled = false;
            Destroy(gameObject);
        }
        time += Time.unscaledDeltaTime * 0.6f;
    }
}
