/*
 * Drives a four-slot choice wheel. Each frame it merges menu and movement input into a step
 * direction, then moves the selected index with a repeat delay and wraparound. It then fades the
 * slot images and labels according to whether the main player entity holds each slot's emotion.
 * SetEmotions supplies the emotion for each slot, and alpha both gates input and scales every
 * colour. UpdateColors must run before the skip loop in Update because it recomputes
 * canSelectSomething, which is what lets that loop stop.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class ChoiceSelector : MonoBehaviour
{
    private float selectionAngle;
    public Image[] images;
    public Text[] texts;
    private RectTransform selectorTransform;
    /// <summary>
    /// Latest stick values pushed in through UpdateMenuInput and UpdateMoveInput; Update sums them
    /// into one direction.
    /// </summary>
    private Vector2 menuInput;
    private Vector2 moveInput;

    /// <summary>
    /// Number of active slots; UpdateColors styles at most four, and slots at or past this count
    /// fade to the disabled colour.
    /// </summary>
    public int selectionsNumber = 4;

    /// <summary>
    /// Overall visibility of the wheel; it scales every image and text alpha, and input only moves
    /// the selection while it is above 0.9.
    /// </summary>
    [HideInInspector]
    public float alpha = 0.0f;

    [HideInInspector]
    public int selectedButton;

    /// <summary>
    /// Emotion required by each slot, indexed like images and texts; a None entry makes its slot
    /// always available.
    /// </summary>
    private Emotion.types[] emotions;

    /// <summary>
    /// Recomputed by each UpdateColors call; true when at least one slot below selectionsNumber and
    /// below four is available.
    /// </summary>
    [HideInInspector]
    public bool canSelectSomething;

    private void Awake()
    {
        alpha = 0.0f;
    }

    public void UpdateMenuInput(Vector2 i)
    {
        menuInput = i;
    }

    public void UpdateMoveInput(Vector2 i)
    {
        moveInput = i;
    }

    /// <summary>
    /// Seconds the stick has been held since the last step; set to 999 on release so the next push
    /// steps at once.
    /// </summary>
    float time;
    private void Update()
    {

        // Y is negated, so pushing down gives a positive y and moves to the next slot.
        Vector2 input = new Vector2(menuInput.x + moveInput.x, (menuInput.y + moveInput.y) * -1);

        if (input.magnitude > 0.3 && alpha > 0.9f)
        {
            time += Time.deltaTime;

            // Repeat delay: a held stick steps once immediately (time was 999) and then once every
            // 0.3 s, so a 1 s hold at 60 fps yields about four steps.
            if (time > 0.3)
            {
                if (input.y > 0)
                {
                    selectedButton++;
                }
                else
                {
                    selectedButton--;
                }

                // Wraps around, so stepping past the last slot returns to 0 and stepping below 0
                // goes to selectionsNumber - 1.
                if (selectedButton >= selectionsNumber)
                {
                    selectedButton = 0;
                }
                else if (selectedButton < 0)
                {
                    selectedButton = selectionsNumber - 1;
                }

                time = 0;
            }
        }
        else
        {
            time = 999;
        }

        UpdateColors();

        // Skips unavailable slots, stepping up while the stick points down and stepping down
        // otherwise, including when idle; canSelectSomething guarantees an available slot exists,
        // so the loop ends.
        while (canSelectSomething && !CheckEmotion(selectedButton))
        {
            if (input.y > 0 && input.magnitude > 0.2)
            {
                selectedButton++;
            }
            else
            {
                selectedButton--;
            }

            if (selectedButton >= selectionsNumber)
            {
                selectedButton = 0;
            }
            else if (selectedButton < 0)
            {
                selectedButton = selectionsNumber - 1;
            }
        }
    }


    /// <summary>
    /// Slots 0 to 3 are read through CheckEmotion on every UpdateColors call, so the array needs at
    /// least four entries.
    /// </summary>
    public void SetEmotions(Emotion.types[] list)
    {
        emotions = list;
    }

    void UpdateColors()
    {
        if (emotions == null)
        {
            // Fallback so CheckEmotion can index slots 0 to 3 before SetEmotions is called; each
            // entry holds the enum's default value.
            emotions = new Emotion.types[4];
        }

        // A label keeps full alpha when its slot is available and drops to half alpha otherwise;
        // all four labels update whatever selectionsNumber is.
        texts[0].color = new Color(texts[0].color.r, texts[0].color.g, texts[0].color.b, ((CheckEmotion(0)) ? alpha : alpha*0.5f));
        texts[1].color = new Color(texts[1].color.r, texts[1].color.g, texts[1].color.b, ((CheckEmotion(1)) ? alpha : alpha * 0.5f));
        texts[2].color = new Color(texts[2].color.r, texts[2].color.g, texts[2].color.b, ((CheckEmotion(2)) ? alpha : alpha * 0.5f));
        texts[3].color = new Color(texts[3].color.r, texts[3].color.g, texts[3].color.b, ((CheckEmotion(3)) ? alpha : alpha * 0.5f));

        Color selectedColor = new Color(1, 1, 1, 0.8f * alpha);
        Color unselectedColor = new Color(0.22f, 0.22f, 0.22f, 0.22f * alpha);
        // The unavailable and disabled targets have zero alpha, so those slots fade out
        // completely.
        Color unavailableColorFade = new Color(0.15f, 0.15f, 0.15f, 0 * alpha);
        Color disabledColor = new Color(0.22f, 0.22f, 0.22f, 0 * alpha);

        canSelectSomething = false;
        if (selectionsNumber > 0)
        {
            if (!CheckEmotion(0))
            {
                // Each image closes Time.deltaTime * 7 of the remaining gap to its target per
                // frame, about 12% at 60 fps, which gives a smooth fade instead of a jump.
                images[0].color = Color.Lerp(images[0].color, unavailableColorFade, Time.deltaTime * 7);
            }
            else if (selectedButton == 0)
            {
                images[0].color = Color.Lerp(images[0].color, selectedColor, Time.deltaTime * 7);
                canSelectSomething = true;
            }
            else
            {
                images[0].color = Color.Lerp(images[0].color, unselectedColor, Time.deltaTime * 7);
                canSelectSomething = true;
            }
        }
        else
        {
            images[0].color = Color.Lerp(images[0].color, disabledColor, Time.deltaTime * 7);
        }

        if (selectionsNumber > 1)
        {
            if (!CheckEmotion(1))
            {
                images[1].color = Color.Lerp(images[1].color, unavailableColorFade, Time.deltaTime * 7);
            }
            else if (selectedButton == 1)
            {
                images[1].color = Color.Lerp(images[1].color, selectedColor, Time.deltaTime * 7);
                canSelectSomething = true;
            }
            else
            {
                images[1].color = Color.Lerp(images[1].color, unselectedColor, Time.deltaTime * 7);
                canSelectSomething = true;
            }
        }
        else
        {
            images[1].color = Color.Lerp(images[1].color, disabledColor, Time.deltaTime * 7);
        }

        if (selectionsNumber > 2)
        {
            if (!CheckEmotion(2))
            {
                images[2].color = Color.Lerp(images[2].color, unavailableColorFade, Time.deltaTime * 7);
            }
            else if (selectedButton == 2)
            {
                images[2].color = Color.Lerp(images[2].color, selectedColor, Time.deltaTime * 7);
                canSelectSomething = true;
            }
            else
            {
                images[2].color = Color.Lerp(images[2].color, unselectedColor, Time.deltaTime * 7);
                canSelectSomething = true;
            }
        }
        else
        {
            images[2].color = Color.Lerp(images[2].color, disabledColor, Time.deltaTime * 7);
        }

        if (selectionsNumber > 3)
        {
            if (!CheckEmotion(3))
            {
                images[3].color = Color.Lerp(images[3].color, unavailableColorFade, Time.deltaTime * 7);
            }
            else if (selectedButton == 3)
            {
                images[3].color = Color.Lerp(images[3].color, selectedColor, Time.deltaTime * 7);
                canSelectSomething = true;
            }
            else
            {
                images[3].color = Color.Lerp(images[3].color, unselectedColor, Time.deltaTime * 7);
                canSelectSomething = true;
            }
        }
        else
        {
            images[3].color = Color.Lerp(images[3].color, disabledColor, Time.deltaTime * 7);
        }
    }

    /// <summary>
    /// Refreshes colours as soon as the wheel is enabled; ThirdPersonController.main must already
    /// be set because CheckEmotion reads it.
    /// </summary>
    public void OnEnable()
    {
        UpdateColors();
    }

    Entity mainEntity;
    /// <summary>
    /// Looks up the player entity once and caches it; a slot is available when its emotion is None
    /// or the entity's emotions contain it.
    /// </summary>
    public bool CheckEmotion(int index)
    {
        if(mainEntity == null)
        {
            mainEntity = ThirdPersonController.main.entity;
        }

        if(emotions[index] == Emotion.types.None)
        {
            return true;
        }

        return mainEntity.emotions.Contains(emotions[index]);
    }
}
